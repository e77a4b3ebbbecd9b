/*
 * Holds one department's display row: counts as integers, rates, ratings and cost as preformatted
 * text, and a score as text, a width and a brush.
 */
namespace Work_Hub.Training.Training4;

public class DeptEffRow
{
    public string dept_name { get; set; } = "";
    public int courses { get; set; }
    public string completion_pct { get; set; } = "";
    public string mgr_rating { get; set; } = "";
    public string emp_rating { get; set; } = "";
    public string cost_per { get; set; } = "";
    public int emps { get; set; }
    public string score_display { get; set; } = "";
    public double score_width { get; set; }
    /// <summary>
    /// Defaults to the shared gray WPF brush until another color is assigned.
    /// </summary>
    public System.Windows.Media.SolidColorBrush score_color { get; set; } = System.Windows.Media.Brushes.Gray;
}

/*
 * Plain data row for one department: course and employee counts, total cost, preformatted display
 * strings, and a bar width and brush, none of which it computes itself.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Work_Hub.Training.Training4;

public class DeptCostRow
{
    public string dept_name { get; set; } = "";
    public int courses { get; set; }
    public int emps { get; set; }
    public decimal cost { get; set; }
    public double bar_width { get; set; }
    public string cost_display { get; set; } = "";
    public string avg_display { get; set; } = "";
    public string pct_display { get; set; } = "";
    /// <summary>
    /// Rows show a gray bar until a caller assigns another brush.
    /// </summary>
    public SolidColorBrush bar_color { get; set; } = Brushes.Gray;
}

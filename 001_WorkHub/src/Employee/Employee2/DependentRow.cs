using System.Windows.Media;
namespace Work_Hub.Employee.Employee2 {
/// <summary>
/// Holds one dependent's values as flat settable properties. Text fields start empty rather than
/// null, and nothing in this class keeps the display strings in step with relationship or
/// is_insured.
/// </summary>
public class DependentRow {
    public int    dep_code { get; set; }
    public string emp_name { get; set; } = "";
    public string full_name_ar { get; set; } = "";
    public string relationship { get; set; } = "";
    public string relationship_display { get; set; } = "";
    public string gender_display { get; set; } = "";
    public string age_display { get; set; } = "";
    public string national_id { get; set; } = "";
    public bool   is_insured { get; set; }
    public string ins_display { get; set; } = "";
    /// <summary>
    /// Both defaults are WPF's shared, frozen Brushes instances, so assign a new brush rather than
    /// changing the Color of these.
    /// </summary>
    public SolidColorBrush ins_bg { get; set; } = Brushes.Gray;
    public SolidColorBrush ins_fg { get; set; } = Brushes.White;
}
}

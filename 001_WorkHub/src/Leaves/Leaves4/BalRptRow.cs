/*
 * Holds one leave balance report row, pairing text fields for display with numeric values and WPF
 * brushes for styling the row.
 */
using System.Windows.Media;

namespace Work_Hub.Leaves.Leaves4;

public class BalRptRow
{
    public string emp_no { get; set; } = "";
    public string emp_name { get; set; } = "";
    public string dept_name { get; set; } = "";
    public string leave_type { get; set; } = "";
    public string entitled { get; set; } = "";
    /// <summary>
    /// Numeric counterpart of entitled. Strings default to empty and decimals to zero, so an unset
    /// row shows blanks but adds up as zero.
    /// </summary>
    public decimal ent_v { get; set; }
    public string carried { get; set; } = "";
    public string adjustment { get; set; } = "";
    public string total_available { get; set; } = "";
    public decimal total_v { get; set; }
    public string taken { get; set; } = "";
    public decimal tak_v { get; set; }
    public string pending { get; set; } = "";
    public decimal pen_v { get; set; }
    public string remaining { get; set; } = "";
    public decimal rem_v { get; set; }
    public string util_pct { get; set; } = "";
    public double util_v { get; set; }
    public double util_bar { get; set; }
    /// <summary>
    /// The defaults leave a row unstyled (transparent background, black text, gray utilization
    /// color) and never null.
    /// </summary>
    public SolidColorBrush remain_bg { get; set; } = Brushes.Transparent;
    public SolidColorBrush remain_fg { get; set; } = Brushes.Black;
    public SolidColorBrush util_color { get; set; } = Brushes.Gray;

    /// <summary>
    /// Ids sit beside the display names and also default to empty, not null.
    /// </summary>
    public string dept_id { get; set; } = "";
    public string subsidiary_id { get; set; } = "";
    public string subsidiary_name { get; set; } = "";
}

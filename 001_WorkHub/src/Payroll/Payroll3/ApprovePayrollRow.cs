/*
 * Holds one employee's payroll figures for an approval list, with payment status carried both as
 * raw text and as display text plus WPF background and foreground brushes.
 */
using System.Windows.Media;

namespace Work_Hub.Payroll.Payroll3;


public class ApprovePayrollRow
{
    /// <summary>
    /// Starts as null despite the non-nullable type, so it must be assigned before being read.
    /// </summary>
    public string Id { get; set; } = null!;
    public string emp_id { get; set; } = "";
    public string emp_code { get; set; } = "";
    public string emp_name { get; set; } = "";

    public string payment_status { get; set; } = "";

    public string status_display { get; set; } = "";
    /// <summary>
    /// Until set, the status shows as white on gray.
    /// </summary>
    public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
    public SolidColorBrush status_fg { get; set; } = Brushes.White;
    public decimal basic_salary { get; set; }
    public decimal net_salary { get; set; }
    public string subsidiary_id { get; set; } = "";
    public string subsidiary_name { get; set; } = "";
}

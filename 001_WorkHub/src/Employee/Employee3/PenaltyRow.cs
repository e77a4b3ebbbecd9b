/*
 * Holds one penalty record: raw values such as the date, deduction amount and payroll flag sit
 * beside ready-made text and WPF brushes for showing them.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Employee.Employee3;

public class PenaltyRow
{
    public int Id { get; set; }
    public string penalty_code { get; set; } = "";
    /// <summary>
    /// Nullable, so a row may have no penalty date.
    /// </summary>
    public DateTime? penalty_date { get; set; }
    public string emp_name { get; set; } = "";
    public string project_name { get; set; } = "";
    public string penalty_type { get; set; } = "";
    public string type_display { get; set; } = "";
    /// <summary>
    /// Until set, the type badge uses the gray background and white foreground.
    /// </summary>
    public SolidColorBrush type_bg { get; set; } = Brushes.Gray;
    public SolidColorBrush type_fg { get; set; } = Brushes.White;
    public decimal deduction_amount { get; set; }
    public string deduction_display { get; set; } = "";
    public bool applied_to_payroll { get; set; }
    public string payroll_display { get; set; } = "";
}

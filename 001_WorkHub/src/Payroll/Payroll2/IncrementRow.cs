/*
 * Holds one employee's salary increment as plain settable properties, pairing raw amounts and
 * dates with text and brush fields that show status and percentage.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Payroll.Payroll2;

public class IncrementRow
{
    public int                Id              { get; set; }
    /// <summary>
    /// Unlike the other string fields, emp_id has no default, so it starts as null.
    /// </summary>
    public string             emp_id          { get; set; }
    public string             emp_code        { get; set; } = "";
    public string             emp_name        { get; set; } = "";
    public string             increment_code  { get; set; } = "";
    public string             increment_type  { get; set; } = "";
    public decimal            old_basic_salary { get; set; }
    public decimal            increment_amount { get; set; }
    public decimal            increment_pct   { get; set; }
    /// <summary>
    /// Percentage as text, set apart from increment_pct; nothing here keeps the two in step.
    /// </summary>
    public string             pct_display     { get; set; } = "";
    public decimal            new_basic_salary { get; set; }
    public DateTime?          effective_date  { get; set; }
    public string             reason          { get; set; } = "";
    public string             status_display  { get; set; } = "";
    /// <summary>
    /// Status colors start as a gray background with white text until they are set.
    /// </summary>
    public SolidColorBrush    status_bg       { get; set; } = Brushes.Gray;
    public SolidColorBrush    status_fg       { get; set; } = Brushes.White;
    public bool               is_approved     { get; set; }
}

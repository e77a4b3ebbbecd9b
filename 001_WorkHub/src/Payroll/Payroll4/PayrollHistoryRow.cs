/*
 * Plain data holder with integer keys, a year and month, decimal amounts and string labels; it has
 * no logic, so any relation among the amounts is kept by whatever code fills it.
 */
namespace Work_Hub.Payroll.Payroll4;
public class PayrollHistoryRow
{
    public int    Id               { get; set; }
    public int    pay_period_id    { get; set; }
    public int    emp_int_id       { get; set; }
    public int    pay_year         { get; set; }
    public int    pay_month        { get; set; }
    /// <summary>
    /// Unset decimal amounts read as zero.
    /// </summary>
    public decimal basic_salary    { get; set; }
    public decimal total_allowances { get; set; }
    public decimal overtime_amount  { get; set; }
    public decimal gross_salary     { get; set; }
    public decimal all_deductions   { get; set; }
    public decimal penalty_deduction { get; set; }
    public decimal absence_deduction { get; set; }
    public decimal net_salary       { get; set; }
    /// <summary>
    /// String properties start as empty strings, so they are not null on a new instance unless null
    /// is later assigned.
    /// </summary>
    public string  emp_id           { get; set; } = "";
    public string  period_name      { get; set; } = "";
    public string  emp_code         { get; set; } = "";
    public string  emp_name         { get; set; } = "";
    public string  pay_month_display { get; set; } = "";
}

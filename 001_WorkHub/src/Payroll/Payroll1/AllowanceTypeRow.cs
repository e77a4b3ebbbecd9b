/*
 * Holds one allowance type as a plain mutable record with no logic: strings start empty rather
 * than null, and numbers and flags start at zero and false.
 */
namespace Work_Hub.Payroll.Payroll1;
public class AllowanceTypeRow
{
    public int Id { get; set; }
    public string code         { get; set; } = "";
    public string aname        { get; set; } = "";
    public string ename        { get; set; } = "";
    public string calc_method  { get; set; } = "";
    public string calc_display { get; set; } = "";
    public decimal default_value { get; set; }
    public decimal max_value     { get; set; }
    public bool    is_taxable            { get; set; }
    public bool    is_attendance_dependent { get; set; }
    public bool    is_active             { get; set; }
    /// <summary>
    /// Nothing here keeps these icon strings in step with the matching flags above, so whoever
    /// fills a row must set both.
    /// </summary>
    public string  taxable_icon          { get; set; } = "";
    public string  attendance_icon       { get; set; } = "";
    public string  active_icon           { get; set; } = "";
}

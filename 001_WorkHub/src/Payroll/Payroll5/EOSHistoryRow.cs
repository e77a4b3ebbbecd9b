/*
 * Plain data row for one employee calculation record, with settable properties and no behavior;
 * strings default to empty rather than null.
 */
using System;

namespace Work_Hub.Payroll.Payroll5;
public class EOSHistoryRow {
    public int Id { get; set; }
    public string calc_code { get; set; } = "";
    public DateTime? calc_date { get; set; }
    public string emp_code { get; set; } = "";
    public string emp_name { get; set; } = "";
    public decimal service_years_num { get; set; }
    /// <summary>
    /// Nothing here keeps this text in step with service_years_num.
    /// </summary>
    public string service_years_display { get; set; } = "";
    public decimal eos_amount { get; set; }
    public decimal net_settlement { get; set; }
    public string status { get; set; } = "";
    public string status_display { get; set; } = "";
    public string law_country { get; set; } = "";
}

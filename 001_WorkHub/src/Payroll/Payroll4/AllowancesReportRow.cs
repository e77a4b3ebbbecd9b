/*
 * A plain row shape for an allowances report that pairs an employee's identity with one
 * allowance's amount, percentage and active state, plus subsidiary fields; every string property
 * starts as an empty string rather than null.
 */
using System.Windows;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;
using Stimulsoft.Report;

namespace Work_Hub.Payroll.Payroll4
{
    public class AllowancesReportRow
    {
        public int Id { get; set; }
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string allowance_name { get; set; } = "";
        public decimal amount { get; set; }
        public decimal percentage { get; set; }
        public string calc_display { get; set; } = "";
        public bool is_active { get; set; }
        public string active_icon { get; set; } = "";
        public string subsidiary_id { get; set; } = "";
        public string subsidiary_name { get; set; } = "";
    }
}

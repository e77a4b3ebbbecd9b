/*
 * Holds one employee allowance record as plain settable properties with no logic, so whatever code
 * fills a row decides every value.
 */
using System;
using System.Windows;

namespace Work_Hub.Payroll.Payroll2
{
    public class EmpAllowanceRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Each string property starts as an empty string rather than null, so an unset one reads
        /// as "".
        /// </summary>
        public string code { get; set; } = "";
        public string emp_id { get; set; } = "";
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public int allowance_type_id { get; set; }
        public string allowance_name { get; set; } = "";
        public string calc_method { get; set; } = "";
        public string calc_display { get; set; } = "";
        public decimal amount { get; set; }
        public decimal percentage { get; set; }
        /// <summary>
        /// Both dates are nullable, so either may hold no value.
        /// </summary>
        public DateTime? effective_from { get; set; }
        public DateTime? effective_to { get; set; }
        public bool is_recurring { get; set; }
        public bool is_active { get; set; }
        public string active_icon { get; set; } = "";
        public string recurring_icon { get; set; } = "";
    }
}

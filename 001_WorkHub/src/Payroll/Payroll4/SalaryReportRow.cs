/*
 * Carries one employee's salary figures for a single report row, as plain settable properties with
 * money amounts held as decimals.
 */
namespace Work_Hub.Payroll.Payroll4
{
    public class SalaryReportRow
    {
        public int Id { get; set; }
        /// <summary>
        /// The text properties start as empty strings, so a row built without them reads as blank
        /// rather than null.
        /// </summary>
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string subsidiary_id { get; set; } = "";
        public string subsidiary_name { get; set; } = "";
        public decimal basic_salary { get; set; }
        public decimal total_allowances { get; set; }
        public decimal overtime_amount { get; set; }
        public decimal gross_salary { get; set; }
        public decimal total_deductions { get; set; }
        public decimal penalty_deduction { get; set; }
        public decimal net_salary { get; set; }
    }
}

/*
 * Holds one department's payroll summary: its employee count and summed basic, allowance,
 * overtime, deduction, penalty and net amounts, all settable.
 */
namespace Work_Hub.Payroll.Payroll4
{
    public class DeptPayrollRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Starts as an empty string, so a new row never has a null department name.
        /// </summary>
        public string dept_name { get; set; } = "";
        public int emp_count { get; set; }
        public decimal total_basic { get; set; }
        public decimal total_allow { get; set; }
        public decimal total_overtime { get; set; }
        public decimal total_deduct { get; set; }
        public decimal total_penalty { get; set; }
        public decimal total_net { get; set; }
    }
}

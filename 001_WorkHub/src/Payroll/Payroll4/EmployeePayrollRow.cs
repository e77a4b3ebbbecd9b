/*
 * Holds one employee's pay figures for a named period as plain settable properties; nothing here
 * calculates, checks or links one amount to another.
 */
namespace Work_Hub.Payroll.Payroll4
{
    public class EmployeePayrollRow
    {
        public int Id { get; set; }
        public string period_name { get; set; } = "";
        public decimal basic_salary { get; set; }
        public decimal total_allowances { get; set; }
        public decimal overtime_amount { get; set; }
        public decimal total_deductions { get; set; }
        public decimal penalty_deduction { get; set; }
        public decimal net_salary { get; set; }
    }
}

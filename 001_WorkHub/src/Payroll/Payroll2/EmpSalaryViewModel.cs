/*
 * Holds one employee's salary record as a flat row: identity, department, salary structure,
 * individual pay amounts with their totals, and a status with display text and colours.
 */
using System.Windows.Media;
namespace Work_Hub.Payroll.Payroll2
{
    public class EmpSalaryRow
    {
        public int Id { get; set; }
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public int dept_id { get; set; }
        public string dept_name { get; set; } = "";

        public int structure_id { get; set; }
        public string structure_name { get; set; } = "";
        public decimal basic_salary { get; set; }
        public decimal housing_allowance { get; set; }
        public decimal transport_allowance { get; set; }
        public decimal phone_allowance { get; set; }
        public decimal other_allowance { get; set; }
        /// <summary>
        /// The totals are stored as assigned; setting an individual amount above does not recompute
        /// them.
        /// </summary>
        public decimal total_allowances { get; set; }
        public decimal total_salary { get; set; }
        public bool is_current { get; set; }
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        /// <summary>
        /// Until a caller assigns status brushes, the row shows gray with white text; these
        /// predefined WPF brushes are frozen, so they can't be changed in place.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
    }
}

/*
 * Plain settable data holder for one contract: its dates, salary and text fields, plus a status
 * label and WPF brushes for coloring that status.
 */
using System.Windows.Media;

namespace Work_Hub.Employee.Employee2
{
    public class ContractRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Null when no start date is set.
        /// </summary>
        public System.Nullable<System.DateTime> start_date { get; set; }
        public System.Nullable<System.DateTime> end_date { get; set; }
        public decimal total_salary { get; set; }
        /// <summary>
        /// Text fields start as empty strings, not null.
        /// </summary>
        public string contract_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string project_name { get; set; } = "";
        public string contract_type_display { get; set; } = "";
        public string contract_status { get; set; } = "";
        public string status_display { get; set; } = "";
        /// <summary>
        /// The status shows white on gray unless other brushes are assigned.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
    }
}

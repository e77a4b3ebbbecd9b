/*
 * Holds one employee's display data as a settable row; every text field starts as an empty string
 * and every brush starts as gray background with white foreground, so unset values are never null.
 */
using System.Windows.Media;

namespace Work_Hub.Employee.Employee4
{
    public class HousingEmpRow
    {
        public string emp_code { get; set; } = "";
        public string full_name { get; set; } = "";
        public string initials { get; set; } = "";
        public string job_title { get; set; } = "";
        public string dept_name { get; set; } = "";
        public string et { get; set; } = "";
        public string acc { get; set; } = "";
        public string location { get; set; } = "";
        public string et_text { get; set; } = "";
        public string ac_text { get; set; } = "";
        public string location_text { get; set; } = "";
        /// <summary>
        /// These defaults are shared frozen WPF brushes, so new rows reference the same instances
        /// until replaced.
        /// </summary>
        public SolidColorBrush et_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush et_fg { get; set; } = Brushes.White;
        public SolidColorBrush ac_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush ac_fg { get; set; } = Brushes.White;
    }
}

/*
 * Holds one employee's display fields, status badge brushes and department fields as a plain
 * settable row with no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace Work_Hub.Employee.Employee4
{
    public class DeptEmpRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Strings start empty rather than null, so an unfilled row still reads as "".
        /// </summary>
        public string emp_code { get; set; } = "";
        public string full_name { get; set; } = "";
        public string initials { get; set; } = "";
        public string job_title { get; set; } = "";
        public string mobile { get; set; } = "";
        public string status_text { get; set; } = "";
        /// <summary>
        /// The badge uses the frozen shared Gray and White brushes until a caller replaces them.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
        public bool is_active { get; set; }
        public string dept_code { get; set; } = "";
        public string dept_name { get; set; } = "";
        public string subsidiary_id { get; set; } = "";
        public bool no_dept { get; set; } = false;
    }
}

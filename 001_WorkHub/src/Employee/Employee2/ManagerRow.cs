/*
 * Plain data row for a grid of managers, holding the employee, a level with its display text and
 * colours, five permission flags and an icon string for each flag.
 */
using System.Windows.Media;
namespace Work_Hub.Employee.Employee2
{
    public class ManagerRow
    {
        public int Id { get; set; }
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string manager_level { get; set; } = "";
        public string level_display { get; set; } = "";
        /// <summary>
        /// The level brushes default to gray background and white text until the filling code sets
        /// them.
        /// </summary>
        public SolidColorBrush level_bg { get; set; } = System.Windows.Media.Brushes.Gray;
        public SolidColorBrush level_fg { get; set; } = System.Windows.Media.Brushes.White;
        public bool can_view_all { get; set; }
        public bool can_reports { get; set; }
        public bool can_leave { get; set; }
        public bool can_device { get; set; }
        public bool can_location { get; set; }
        public string icon_view_all { get; set; } = "";
        public string icon_reports { get; set; } = "";
        public string icon_leave { get; set; } = "";
        public string icon_device { get; set; } = "";
        public string icon_location { get; set; } = "";
    }
}

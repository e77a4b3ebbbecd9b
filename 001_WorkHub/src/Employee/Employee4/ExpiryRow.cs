/*
 * Carries one row of values as settable properties with display-ready defaults, and holds no logic
 * of its own.
 */
using System.Windows.Media;

namespace Work_Hub.Employee.Employee4
{
    public class ExpiryRow
    {
        /// <summary>
        /// Unlike the strings below, Id has no default and stays null until set.
        /// </summary>
        public string Id { get; set; }
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string department { get; set; } = "";
        public string subsidiary_name { get; set; } = "";
        public string subsidiary_id { get; set; } = "";
        public System.DateTime? start_date { get; set; }
        public System.DateTime? end_date { get; set; }
        public int days_left { get; set; }
        public string days_display { get; set; } = "";
        public string urgency_icon { get; set; } = "";
        public string zone { get; set; } = "";
        /// <summary>
        /// The defaults are shared, frozen WPF brushes, so assign a new brush instead of changing
        /// their Color.
        /// </summary>
        public SolidColorBrush zone_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush zone_fg { get; set; } = Brushes.White;
    }
}

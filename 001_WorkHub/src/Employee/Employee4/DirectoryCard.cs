/*
 * Plain settable properties hold one employee's directory data plus WPF-bindable display values;
 * nothing here derives or links them, so whoever fills a card must set the display fields to match
 * the raw ones.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Employee.Employee4
{
    /// <summary>
    /// View model for a single employee card in the Directory.
    /// </summary>
    public class DirectoryCard
    {
        // Raw fields
        public int Id { get; set; }
        /// <summary>
        /// Every string property starts as an empty string, so a card that is only partly filled
        /// still binds without null text.
        /// </summary>
        public string emp_code { get; set; } = "";
        public bool is_active { get; set; }
        public string full_name { get; set; } = "";
        public string initials { get; set; } = "";
        public string job_title { get; set; } = "";
        public string department { get; set; } = "";
        public string subsidiary_name { get; set; } = "";
        public string subsidiary_id { get; set; } = "";
        public string mobile { get; set; } = "";
        public string email { get; set; } = "";

        // UI properties
        public Visibility sub_visibility { get; set; } = Visibility.Collapsed;
        public string status_text { get; set; } = "";
        /// <summary>
        /// Status brushes default to WPF's shared Brushes instances, which are frozen, so assign a
        /// new brush rather than changing one's Color.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
        public SolidColorBrush status_color { get; set; } = Brushes.Gray;

        // Detail fields
        public string dept_code { get; set; } = "";
        public string project_code { get; set; } = "";
        public string project_name { get; set; } = "";
        public string job_code { get; set; } = "";
        public string sponsor_code { get; set; } = "";
        public string sponsor_name { get; set; } = "";
        public string pay_category { get; set; } = "";
    }
}

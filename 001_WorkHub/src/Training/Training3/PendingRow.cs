/*
 * Holds one pending request as a flat row, with text already formatted for display, a background
 * and foreground brush for priority, and numeric values kept beside their text forms.
 */
namespace Work_Hub.Training.Training3
{
    public class PendingRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Text properties start as empty strings, so an unset field is blank rather than null.
        /// </summary>
        public string request_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string dept_name { get; set; } = "";
        public string course_name { get; set; } = "";
        public string cost_display { get; set; } = "";
        public string request_date { get; set; } = "";
        public string days_waiting { get; set; } = "";
        public string priority_raw { get; set; } = "";
        public string priority_display { get; set; } = "";
        /// <summary>
        /// The default brushes are shared, frozen WPF instances, so give a row a new brush instead
        /// of changing their Color.
        /// </summary>
        public System.Windows.Media.SolidColorBrush priority_bg { get; set; } =
            System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush priority_fg { get; set; } =
            System.Windows.Media.Brushes.White;

        public int days_val { get; set; } = 0;
        public decimal estimated_cost { get; set; } = 0;
        public int dept_id { get; set; } = 0;
    }
}

/*
 * Holds one job posting's data as settable properties, pairing names with codes and carrying
 * ready-made display text and a status badge's background and foreground brushes.
 */
using System.Windows.Media;

namespace Work_Hub.Recruitment.Recruitment2
{
    public class PostingRow
    {
        /// <summary>
        /// Every string property starts as an empty string, so a new row has no null text.
        /// </summary>
        public string posting_code { get; set; } = "";
        public string job_title { get; set; } = "";
        public string category_name { get; set; } = "";
        public string category_code { get; set; } = "";
        public string dept_name { get; set; } = "";
        public string dept_code { get; set; } = "";
        public string emp_type_name { get; set; } = "";
        public string emp_type_code { get; set; } = "";
        public string salary_display { get; set; } = "";
        public string date_range { get; set; } = "";
        public int vacancies { get; set; }
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        public int total_applications { get; set; }
        /// <summary>
        /// Until set, the status badge uses gray with white text; both defaults are the shared
        /// brushes from the Brushes class.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
    }
}

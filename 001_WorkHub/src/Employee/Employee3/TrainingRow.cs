/*
 * Holds one training record as plain settable properties, pairing display text with raw values and
 * WPF brushes; it has no logic, so whatever fills it sets every value.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Work_Hub.Employee.Employee3
{
    // ── Training Row ──────────────────────────────────────────────────────────────
    public class TrainingRow
    {
        public int    Id              { get; set; }
        public string emp_id          { get; set; } = "";
        public string emp_name        { get; set; } = "";
        public string course_name     { get; set; } = "";
        public string category_name   { get; set; } = "";
        public string provider_name   { get; set; } = "";
        public string course_date_display { get; set; } = "";
        public string total_hours     { get; set; } = "";
        public bool   has_cert        { get; set; }
        public bool   passed          { get; set; }
        /// <summary>
        /// The score is kept twice, as text here and as a number in score_val, and nothing in this
        /// class keeps the two in step.
        /// </summary>
        public string score_display   { get; set; } = "";
        public double score_val       { get; set; }
        /// <summary>
        /// Brush defaults mean an unfilled row shows a gray score and a gray status with white
        /// text.
        /// </summary>
        public SolidColorBrush score_color { get; set; } = Brushes.Gray;
        public string status_display  { get; set; } = "";
        public string cert_icon       { get; set; } = "";
        /// <summary>
        /// Nothing here derives status_display from this raw value or the reverse.
        /// </summary>
        public string status_raw         { get; set; } = "";
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
        public int course_year   { get; set; }
        public int category_id   { get; set; }
    }
}

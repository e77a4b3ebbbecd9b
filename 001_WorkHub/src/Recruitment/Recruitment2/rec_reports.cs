/*
 * Two plain data holders with no logic of their own, one for a chart bar and one for a ranked row
 * of job postings. Every width, percentage text and brush must be filled in by the caller, and the
 * text fields start empty rather than null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub;

namespace Work_Hub.Recruitment.Recruitment2
{
    public class ChartBar
    {
        public string label        { get; set; } = "";
        public int    count        { get; set; }
        public double bar_width    { get; set; }
        public double bar_height   { get; set; }
        public string pct_display  { get; set; } = "";
        /// <summary>
        /// This defaults to the shared Brushes.Gray, which WPF freezes, so assign a new brush
        /// instead of changing this one's Color.
        /// </summary>
        public SolidColorBrush color { get; set; } = Brushes.Gray;
    }

    public class TopPostingRow
    {
        public int    rank          { get; set; }
        public string job_title     { get; set; } = "";
        public string dept          { get; set; } = "";
        public int    vacancies     { get; set; }
        public int    apps          { get; set; }
        public string rate_display  { get; set; } = "";
        public double rate_bar      { get; set; }
        public SolidColorBrush rate_color { get; set; } = Brushes.Gray;
        public string status_display { get; set; } = "";
        /// <summary>
        /// Until status is set, a row shows white on gray.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
    }
}

/*
 * Holds one course's display data as settable text and number properties that callers fill in.
 * Five read-only star brushes are computed from rating each time they are read, and the status
 * brushes start gray and white until assigned.
 */
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Training.Training2
{
    #region CourseRow
    public class CourseRow
    {
        public int course_year { get; set; }
        public string course_code { get; set; } = "";
        public string course_name { get; set; } = "";
        public string category_name { get; set; } = "";
        public string provider_name { get; set; } = "";
        public string trainer_name { get; set; } = "";
        public string date_range { get; set; } = "";
        public string hours_display { get; set; } = "";
        public string enroll_display { get; set; } = "";
        public int enrolled_count { get; set; }
        public int max_participants { get; set; }
        public string status_raw { get; set; } = "";
        public string status_display { get; set; } = "";
        public string category_code { get; set; } = "";
        public int rating { get; set; }

        /// <summary>
        /// These are static, so every row returns the same two brush instances instead of
        /// allocating its own.
        /// </summary>
        private static readonly SolidColorBrush _goldBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F59E0B"));
        private static readonly SolidColorBrush _grayBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));

        /// <summary>
        /// Star n is gold when rating is at least n: rating 3 gives gold stars 1–3 and gray stars
        /// 4–5, rating 0 or less gives all gray, and above 5 gives all gold.
        /// </summary>
        public SolidColorBrush star1_color { get { return rating >= 1 ? _goldBrush : _grayBrush; } }
        public SolidColorBrush star2_color { get { return rating >= 2 ? _goldBrush : _grayBrush; } }
        public SolidColorBrush star3_color { get { return rating >= 3 ? _goldBrush : _grayBrush; } }
        public SolidColorBrush star4_color { get { return rating >= 4 ? _goldBrush : _grayBrush; } }
        public SolidColorBrush star5_color { get { return rating >= 5 ? _goldBrush : _grayBrush; } }

        /// <summary>
        /// Callers replace this background and foreground pair with status-specific brushes.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
    }
    #endregion
}

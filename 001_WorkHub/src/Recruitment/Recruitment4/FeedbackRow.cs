/*
 * Holds one interview feedback entry as plain settable properties; text fields start empty and
 * color fields start as gray or white brushes, so a partly filled entry still has non-null text
 * and brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Work_Hub.Recruitment.Recruitment4
{
    public class FeedbackRow
    {
        public string interview_code { get; set; } = "";
        public string candidate_name { get; set; } = "";
        public string candidate_code { get; set; } = "";
        public string interview_date { get; set; } = "";
        public string type_display { get; set; } = "";
        public string evaluator_name { get; set; } = "";
        /// <summary>
        /// The score is held twice, as text here and as a number in total_pct_num; nothing keeps
        /// them in step, so set both together.
        /// </summary>
        public string total_pct { get; set; } = "";
        public double total_pct_num { get; set; }
        /// <summary>
        /// These defaults are shared frozen WPF brushes, so assign a new brush instead of changing
        /// their Color.
        /// </summary>
        public SolidColorBrush score_bar_color { get; set; } = Brushes.Gray;
        public double score_bar_width { get; set; }
        public string grade { get; set; } = "";
        public SolidColorBrush grade_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush grade_fg { get; set; } = Brushes.White;
        public int overall_rating { get; set; }
        public string recommendation { get; set; } = "";
        public string rec_display { get; set; } = "";
        public SolidColorBrush rec_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush rec_fg { get; set; } = Brushes.White;
        public string rating_stars { get; set; } = "";
        public string strengths { get; set; } = "";
        public string weaknesses { get; set; } = "";
    }
}

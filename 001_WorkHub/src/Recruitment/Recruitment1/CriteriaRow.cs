/*
 * Carries one criterion's stored values plus precomputed display text, brushes and bar width for a
 * WPF view to bind.
 */
using System.Windows.Media;

namespace Work_Hub.Recruitment.Recruitment1 {
    public class CriteriaRow {
        public string code          { get; set; } = "";
        public string criteria_name { get; set; } = "";
        public string aname         { get; set; } = "";
        public string ename         { get; set; } = "";
        public int    max_score     { get; set; }

        /// <summary>
        /// Nothing here derives the display fields from weight; unless set, they stay empty, gray
        /// and zero.
        /// </summary>
        public decimal weight { get; set; }
        public string  weight_display { get; set; } = "";
        public SolidColorBrush weight_color { get; set; } = Brushes.Gray;
        public double weight_bar_width { get; set; }

        /// <summary>
        /// Likewise, the active fields show empty white text on gray unless set.
        /// </summary>
        public bool   is_active { get; set; }
        public string active_display { get; set; } = "";
        public SolidColorBrush active_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush active_fg { get; set; } = Brushes.White;
    }
}

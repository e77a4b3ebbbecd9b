/*
 * Holds one email template as a plain data row: its stored fields alongside display-ready text and
 * WPF brushes for an active badge and a type badge.
 */
using System.Windows.Media;

namespace Work_Hub.Recruitment.Recruitment1
{
    public class EmailTmplRow
    {
        public string code { get; set; } = "";
        public string template_name { get; set; } = "";
        public string template_type { get; set; } = "";
        public string type_display { get; set; } = "";
        public string subject { get; set; } = "";
        public string body_html { get; set; } = "";
        public string body_preview { get; set; } = "";
        public bool is_active { get; set; }
        public string active_display { get; set; } = "";
        /// <summary>
        /// Badge brushes start as gray background with white text, so a row shows neutral colours
        /// until a caller assigns others.
        /// </summary>
        public SolidColorBrush active_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush active_fg { get; set; } = Brushes.White;
        public SolidColorBrush type_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush type_fg { get; set; } = Brushes.White;
    }
}

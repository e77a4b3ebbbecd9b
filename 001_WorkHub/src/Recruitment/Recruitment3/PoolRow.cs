/*
 * Holds one candidate's pool entry as settable properties, pairing raw values with display text
 * and brushes; strings start empty and brushes start gray on white, so no member is null until
 * assigned.
 */
using System.Windows.Media;

namespace Work_Hub.Recruitment.Recruitment3
{
    public class PoolRow
    {
        public string candidate_code { get; set; } = "";
        public string full_name { get; set; } = "";
        public string email { get; set; } = "";

        /// <summary>
        /// Each raw value and its display twin are set separately, and nothing here keeps them in
        /// step.
        /// </summary>
        public int rating { get; set; }
        public string rating_stars { get; set; } = "";

        public int experience_years { get; set; }
        public string exp_display { get; set; } = "";

        public string qualification_id { get; set; } = "";
        public string qual_display { get; set; } = "";
        /// <summary>
        /// WPF's shared Brushes are frozen, so replace these with a new brush rather than changing
        /// their Color.
        /// </summary>
        public SolidColorBrush qual_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush qual_fg { get; set; } = Brushes.White;

        public string skills { get; set; } = "";
        public string skills_preview { get; set; } = "";

        public string source { get; set; } = "";
        public string source_display { get; set; } = "";
        public SolidColorBrush source_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush source_fg { get; set; } = Brushes.White;

        public string cv_path { get; set; } = "";
        public string cv_icon { get; set; } = "";

        public string status { get; set; } = "";
    }
}

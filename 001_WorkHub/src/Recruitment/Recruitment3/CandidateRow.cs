/*
 * Holds one candidate's fields as plain settable properties, pairing raw values with display text
 * and brushes; strings start empty and brushes start as gray background on white foreground.
 */
using Microsoft.Web.WebView2.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Recruitment;

namespace Work_Hub.Recruitment.Recruitment3
{
    public class CandidateRow
    {
        public string candidate_code { get; set; } = "";
        public string full_name { get; set; } = "";
        public string email { get; set; } = "";
        public string phone { get; set; } = "";
        public string mobile { get; set; } = "";
        public string source { get; set; } = "";
        /// <summary>
        /// Nothing here derives source_display or the source brushes from source; each is set
        /// separately and keeps its value if source later changes.
        /// </summary>
        public string source_display { get; set; } = "";
        /// <summary>
        /// Brushes.Gray and Brushes.White are frozen shared WPF brushes, so assign a new brush
        /// rather than changing the default's Color.
        /// </summary>
        public SolidColorBrush source_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush source_fg { get; set; } = Brushes.White;
        public int rating { get; set; }
        public string rating_stars { get; set; } = "";
        public int experience_years { get; set; }
        public string exp_display { get; set; } = "";
        public string faculty { get; set; } = "";
        /// <summary>
        /// Kept as a string, so an unknown year can stay empty instead of zero.
        /// </summary>
        public string grad_year { get; set; } = "";
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
        public string cv_path { get; set; } = "";
        public string cv_icon { get; set; } = "";
        public string cv_tooltip { get; set; } = "";
    }
}

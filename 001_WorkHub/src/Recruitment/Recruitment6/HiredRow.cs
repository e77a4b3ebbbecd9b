/*
 * Carries one hired candidate's values, keeping the raw day count beside display-ready text,
 * brushes and a star string so presentation code needs no conversion.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Color = System.Windows.Media.Color;
using Stimulsoft.Report;
using UserControl = System.Windows.Controls.UserControl;

namespace Work_Hub.Recruitment.Recruitment6
{
    public class HiredRow
    {
        /// <summary>
        /// Strings start empty rather than null.
        /// </summary>
        public string name { get; set; } = "";
        public int days { get; set; }
        public string source { get; set; } = "";
        public string created_date { get; set; } = "";
        public string hired_date { get; set; } = "";
        public string days_display { get; set; } = "";
        /// <summary>
        /// Brushes default to white on gray, so a row whose colors are never set still shows a
        /// visible color pair.
        /// </summary>
        public SolidColorBrush days_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush days_fg { get; set; } = Brushes.White;
        public string rating_stars { get; set; } = "";
    }
}

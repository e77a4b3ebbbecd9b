/*
 * Holds one row of per-source counts, colour brushes and ready-made display text, with no logic of
 * its own; the rate and rating strings are never derived from the counts here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace Work_Hub.Recruitment.Recruitment6
{
    // ==========================================
    // ROW MODEL FOR SOURCE EFFECTIVENESS GRID
    // ==========================================
    public class SourceRow
    {
        public string source { get; set; } = "";
        public int total { get; set; }
        public int hired { get; set; }
        public int interviewed { get; set; }
        public int offered { get; set; }
        public int rejected { get; set; }
        /// <summary>
        /// These defaults are WPF's shared frozen brushes, so assign a new brush instead of
        /// changing their Color.
        /// </summary>
        public SolidColorBrush src_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush src_fg { get; set; } = Brushes.White;
        /// <summary>
        /// Plain text, so it is not updated when the counts change.
        /// </summary>
        public string conv_rate { get; set; } = "0%";
        public string avg_rating { get; set; } = "—";
    }
}

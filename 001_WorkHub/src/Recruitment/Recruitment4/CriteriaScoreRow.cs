using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Work_Hub.Recruitment.Recruitment4
{
    /// <summary>
    /// Row reference captured while building the dynamic criteria score form.
    /// </summary>
    public class CriteriaScoreRow
    {
        public string criteria_code { get; set; } = "";
        public string criteria_name { get; set; } = "";
        public int max_score { get; set; } = 10;
        public double weight { get; set; } = 1.0;
        /// <summary>
        /// These control references start null and stay so until assigned, so callers must
        /// null-check them before reading.
        /// </summary>
        public TextBox? txtScore { get; set; }
        public TextBox? txtComment { get; set; }
        public TextBlock? txtWeighted { get; set; }
    }
}

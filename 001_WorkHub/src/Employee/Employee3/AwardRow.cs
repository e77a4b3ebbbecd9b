/*
 * Holds one award's data next to its display values (type label, brushes, amount text); nothing
 * here links those display values to award_type or amount, so each must be set on its own.
 */
using System;

namespace Work_Hub.Employee.Employee3
{
    public class AwardRow
    {
        public int Id { get; set; }
        public string award_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string project_name { get; set; } = "";
        /// <summary>
        /// Nullable, so a row can carry no award date.
        /// </summary>
        public DateTime? award_date { get; set; }
        public string award_name { get; set; } = "";
        public string award_type { get; set; } = "";
        public string type_display { get; set; } = "";
        /// <summary>
        /// Until assigned, the type badge shows white text on gray.
        /// </summary>
        public System.Windows.Media.SolidColorBrush type_bg { get; set; }
            = System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush type_fg { get; set; }
            = System.Windows.Media.Brushes.White;
        public decimal amount { get; set; }
        public string amount_display { get; set; } = "UNIFIED_";
    }
}

/*
 * Holds one emergency-contact record as plain settable properties, pairing raw values such as
 * relationship and is_primary with display text and brushes that callers fill in.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Employee.Employee2
{
    public class EmergencyRow
    {
        public int Id { get; set; }
        public string emp_name { get; set; } = "";
        public int contact_code { get; set; }
        public string? contact_name { get; set; } = "";
        public string? relationship { get; set; } = "";
        public string? relationship_display { get; set; } = "";
        public string? mobile { get; set; } = "";
        public string? phone { get; set; } = "";
        public bool is_primary { get; set; }
        /// <summary>
        /// Nothing in this class keeps primary_display, primary_bg or primary_fg in step with
        /// is_primary, so code that sets one must set the others.
        /// </summary>
        public string primary_display { get; set; } = "";
        public SolidColorBrush primary_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush primary_fg { get; set; } = Brushes.White;
    }
}

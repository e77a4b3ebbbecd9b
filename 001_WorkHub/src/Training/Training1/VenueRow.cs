/*
 * Carries one venue's data as plain settable properties, with raw fields beside display-ready text
 * and WPF type-badge brushes.
 */
using System.Data.SqlClient;
using System.Windows;

namespace Work_Hub.Training.Training1
{
    public class VenueRow
    {
        public int Id { get; set; }
        public string code { get; set; } = "";
        public string aname { get; set; } = "";
        public string ename { get; set; } = "";
        public string display_name { get; set; } = "";
        public string venue_type { get; set; } = "";
        public string type_display { get; set; } = "";
        public int capacity { get; set; }
        public bool has_projector { get; set; }
        public bool has_internet { get; set; }
        public string address { get; set; } = "";
        /// <summary>
        /// A separate string; nothing here keeps it in step with capacity, so whoever sets one must
        /// update both.
        /// </summary>
        public string capacity_display { get; set; } = "";
        public string contact_phone { get; set; } = "";
        public string facilities_icons { get; set; } = "";
        public bool is_active { get; set; }
        public string active_icon { get; set; } = "";
        /// <summary>
        /// Brushes.Gray is a shared frozen brush: assign a new brush instead of changing its Color,
        /// which would throw.
        /// </summary>
        public System.Windows.Media.SolidColorBrush type_bg { get; set; } = System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush type_fg { get; set; } = System.Windows.Media.Brushes.White;
    }
}

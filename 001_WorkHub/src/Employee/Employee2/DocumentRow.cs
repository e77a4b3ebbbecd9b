/*
 * Holds one document record as plain properties, pairing raw values with ready-to-show text and
 * WPF brushes; nothing here derives one from the other.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Employee.Employee2
{
    public class DocumentRow
    {
        public int Id { get; set; }
        public string emp_id { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string doc_type { get; set; } = "";
        public string doc_type_display { get; set; } = "";
        public string doc_name { get; set; } = "";
        public string doc_number { get; set; } = "";
        public int doc_code { get; set; }
        public DateTime? expiry_date { get; set; }
        public string status_display { get; set; } = "";
        /// <summary>
        /// Defaults are the shared, frozen Brushes instances, so replace the brush rather than
        /// changing its Color.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
        public string file_path { get; set; } = "";
        public bool from_file { get; set; }
        public string verified_icon { get; set; } = "";
        /// <summary>
        /// int.MaxValue rather than zero means an unset row compares later than any real day count.
        /// </summary>
        public int expiry_days { get; set; } = int.MaxValue;
    }
}

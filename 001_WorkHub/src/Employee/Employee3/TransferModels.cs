using System;

namespace Work_Hub.Employee.Employee3
{
    /// <summary>
    /// Holds one transfer record as flat fields for display; the text fields start as empty
    /// strings, so they are never null unless something assigns null.
    /// </summary>
    public class TransferRow
    {
        public int Id { get; set; }
        public string transfer_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        /// <summary>
        /// Nullable, so a row can have no transfer date.
        /// </summary>
        public DateTime? transfer_date { get; set; }
        public string type_display { get; set; } = "";
        public string old_dept { get; set; } = "";
        public string new_dept { get; set; } = "";
        public string old_project { get; set; } = "";
        public string new_project { get; set; } = "";
        public bool is_assignment { get; set; }
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        /// <summary>
        /// Until something assigns status colours, each row shows gray with white text.
        /// </summary>
        public System.Windows.Media.SolidColorBrush status_bg { get; set; } = System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush status_fg { get; set; } = System.Windows.Media.Brushes.White;
    }
}

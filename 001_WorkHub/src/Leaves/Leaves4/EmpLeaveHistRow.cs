/*
 * Holds one leave request as ready-formatted text plus status badge colours, a flat settable row
 * suited to WPF data binding; nothing here parses or checks values.
 */
using System.Windows.Media;

namespace Work_Hub.Leaves.Leaves4
{
    public class EmpLeaveHistRow
    {
        public string request_code    { get; set; } = "";
        public string leave_type      { get; set; } = "";
        public string start_display   { get; set; } = "";
        public string end_display     { get; set; } = "";
        /// <summary>
        /// Kept as text, so sorting compares characters rather than numbers.
        /// </summary>
        public string total_days      { get; set; } = "";
        public string status_display  { get; set; } = "";
        /// <summary>
        /// Gray on black until a caller sets both brushes.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.Black;
        public string reason          { get; set; } = "";
        public string return_display  { get; set; } = "";
    }
}

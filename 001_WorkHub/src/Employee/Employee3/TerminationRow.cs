/*
 * Holds one termination record as a flat row, pairing raw values with display text and WPF brushes
 * so a view can bind the display fields directly.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Employee.Employee3
{
    public class TerminationRow
    {
        public int Id { get; set; }
        public string term_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string termination_type { get; set; } = "";
        public string type_display { get; set; } = "";
        /// <summary>
        /// Defaults are the shared WPF Gray and White brushes, which are frozen, so assign a new
        /// brush rather than changing their Color.
        /// </summary>
        public SolidColorBrush type_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush type_fg { get; set; } = Brushes.White;
        /// <summary>
        /// Nullable so a row can lack either date.
        /// </summary>
        public DateTime? termination_date { get; set; }
        public DateTime? last_working_day { get; set; }
        public decimal total_settlement { get; set; }
        /// <summary>
        /// Nothing here keeps settle_display and clear_display in step with total_settlement and
        /// clearance, so set each pair together.
        /// </summary>
        public string settle_display { get; set; } = "";
        public bool clearance { get; set; }
        public string clear_display { get; set; } = "";
        public string emp_id { get; set; } = "";
        public string project_name { get; set; } = "";
        public bool from_employee { get; set; }
    }
}

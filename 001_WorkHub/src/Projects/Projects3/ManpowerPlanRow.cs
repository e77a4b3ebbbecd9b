/*
 * Holds one manpower plan line for display: the position, planned and assigned headcount, budgeted
 * amounts, contract text and a status with its colours.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects3
{
    public class ManpowerPlanRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Text fields start as empty strings, so they are not null unless a caller sets them to
        /// null.
        /// </summary>
        public string position_code { get; set; } = "";
        public string position_desc { get; set; } = "";
        public string job_title_name { get; set; } = "";
        public int headcount { get; set; }
        public int assigned_count { get; set; }
        public decimal budgeted_salary { get; set; }
        public decimal budgeted_allowances { get; set; }
        public decimal budgeted_total { get; set; }
        public decimal budgeted_allow_total { get; set; }
        public decimal budgeted_ot { get; set; }
        public decimal budgeted_line_total { get; set; }
        public string contract_display { get; set; } = "";
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        /// <summary>
        /// Defaults are WPF's shared frozen gray and white brushes; assign a new brush rather than
        /// changing their Color.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
    }
}

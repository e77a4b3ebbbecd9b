/*
 * Holds one row of values as settable properties with no logic of its own; several values appear
 * both raw (decimal, nullable date, action) and as preformatted text, plus two brushes for
 * colouring.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using Work_Hub;

namespace Work_Hub.Leaves.Leaves3
{
    public class AdjRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Strings start empty, so unset ones read as "" rather than null.
        /// </summary>
        public string Code { get; set; } = "";
        public string adj_date_display { get; set; } = "";
        public int year { get; set; }
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string leave_type_code { get; set; } = "";
        public string leave_type { get; set; } = "";
        public string action { get; set; } = "";
        public string action_display { get; set; } = "";
        public decimal days { get; set; }
        public string days_display { get; set; } = "";
        public string reason { get; set; } = "";
        public string reason_short { get; set; } = "";
        public string notes { get; set; } = "";
        /// <summary>
        /// Unassigned rows show gray background, black text.
        /// </summary>
        public SolidColorBrush action_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush action_fg { get; set; } = Brushes.Black;
        /// <summary>
        /// Nullable, so a row may lack a date.
        /// </summary>
        public DateTime? adj_date { get; set; }
    }
}

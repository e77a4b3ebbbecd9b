/*
 * Holds one row of leave-return data as plain settable properties: preformatted strings and
 * brushes for display, and raw ids and nullable dates kept alongside them. The only logic is
 * RefCode, which picks a code based on where the row came from.
 */
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace Work_Hub.Leaves.Leaves2 {
    public class ReturnRow {

        public int Id { get; set; }
        public string request_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string leave_type { get; set; } = "";
        public string start_display { get; set; } = "";
        public string end_display { get; set; } = "";
        public string total_days { get; set; } = "";
        public string expected_return { get; set; } = "";
        public string actual_return { get; set; } = "";
        public string return_status { get; set; } = "";
        /// <summary>
        /// Defaults to gray text on black so a row with no status colors set still renders.
        /// </summary>
        public System.Windows.Media.SolidColorBrush return_bg { get; set; } = System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush return_fg { get; set; } = System.Windows.Media.Brushes.Black;

        public string emp_id { get; set; } = ""; 
        public string leave_type_id { get; set; } = "";
        /// <summary>
        /// Nullable, so a missing start, end or actual return date stays null. Nothing here derives
        /// the display strings from these dates.
        /// </summary>
        public DateTime? end_date { get; set; }
        public DateTime? actual_return_date { get; set; }
        public DateTime? start_date { get; set; }

        public string hist_code { get; set; } = "";
        public bool FromHistory { get; set; }
        /// <summary>
        /// Returns hist_code when FromHistory is true and request_code otherwise. Both codes
        /// default to "", so an unset code yields "".
        /// </summary>
        public string RefCode => FromHistory ? hist_code : request_code;

        public string rj_code { get; set; } = "";
        public string rj_state { get; set; } = "";
        public DateTime? rj_date { get; set; }
        public string rj_approvers { get; set; } = "";
        public string rj_display { get; set; } = "";
    }
}

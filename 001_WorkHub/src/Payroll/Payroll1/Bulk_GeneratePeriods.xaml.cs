/*
 * Holds one pay period as plain settable properties, pairing raw values such as period_type and
 * status with display text and brushes for showing them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data.SqlClient;

namespace Work_Hub.Payroll.Payroll1 {
    public class PayPeriodRow {
        public int Id { get; set; }
        /// <summary>
        /// Text properties start empty rather than null, so an unfilled row still shows blank text.
        /// </summary>
        public string code { get; set; } = "";
        public int pay_year { get; set; }
        public int pay_month { get; set; }
        public string period_name { get; set; } = "";
        public string aname { get; set; } = "";
        public string ename { get; set; } = "";
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? pay_date { get; set; }
        public string period_type { get; set; } = "";
        public string type_display { get; set; } = "";
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        /// <summary>
        /// Gray with white text applies until both status brushes are set.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
    }
}

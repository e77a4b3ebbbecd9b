/*
 * Holds one employee's birthday entry as a plain mutable record. Raw values such as the birth
 * date, age and day count sit beside display strings, zone colours and wish flags, and nothing
 * here computes or checks them.
 */
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Stimulsoft.Report.Export;

namespace Work_Hub.Employee.Employee4
{
    public class BirthdayRow
    {
        public int Id { get; set; }
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string department { get; set; } = "";
        public string subsidiary_name { get; set; } = "";
        public string subsidiary_id { get; set; } = "";
        /// <summary>
        /// Nullable, so a row can lack a birth date; the int fields beside it then stay 0 unless
        /// set.
        /// </summary>
        public DateTime? birth_date { get; set; }
        public string birth_display { get; set; } = "";
        public int age { get; set; }
        public string age_display { get; set; } = "";
        public int days_until { get; set; }
        public string days_display { get; set; } = "";
        public int birth_month { get; set; }
        public string icon { get; set; } = "";
        public string zone { get; set; } = "";
        /// <summary>
        /// These defaults come from the shared, frozen WPF Brushes, so change a colour by assigning
        /// a new brush rather than editing this one.
        /// </summary>
        public SolidColorBrush zone_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush zone_fg { get; set; } = Brushes.White;
        public string name_ar { get; set; } = "";
        public string name_en { get; set; } = "";
        public int wish_year { get; set; }
        /// <summary>
        /// Nothing here ties wish_sent to can_send or wish_year, so whoever fills the row must keep
        /// them consistent.
        /// </summary>
        public bool wish_sent { get; set; }
        public bool can_send { get; set; }
        public bool is_selected { get; set; }
        public bool can_select { get; set; }
        public string wish_icon { get; set; } = "🎉";
        public string wish_tip { get; set; } = "";
    }
}

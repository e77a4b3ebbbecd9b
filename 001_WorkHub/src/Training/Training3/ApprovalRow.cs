/*
 * Holds one training request's approval data as settable properties, pairing raw values such as
 * the cost and status with their display strings and colour brushes.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Attendance;
using Work_Hub.Training.Training1;

namespace Work_Hub.Training.Training3
{
    public class ApprovalRow
    {
        public int Id { get; set; }
        public string request_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string dept_name { get; set; } = "";
        public string course_name { get; set; } = "";
        /// <summary>
        /// Stored apart from cost_display and status_raw apart from status_display; nothing here
        /// keeps each pair in step, so whoever sets one must set the other.
        /// </summary>
        public decimal estimated_cost { get; set; }
        public string cost_display { get; set; } = "";
        public string request_date { get; set; } = "";
        public string approved_date { get; set; } = "";
        public string approver_name { get; set; } = "";
        public string status_raw { get; set; } = "";
        public string status_display { get; set; } = "";
        /// <summary>
        /// Grey background with white text until a status colour is assigned; Brushes members are
        /// shared frozen instances, so replace the brush rather than changing its Color.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
        public int approver_id { get; set; }
        public int dept_id { get; set; }
    }
}

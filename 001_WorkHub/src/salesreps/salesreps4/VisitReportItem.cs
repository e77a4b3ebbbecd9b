/*
 * Holds one sales-rep visit row, with raw fields set by the caller and read-only display strings
 * and brushes computed from them on every read. Status drives three parallel switches, a label, a
 * background brush and a text brush, so a new status value must be added to all three. The label
 * language comes from a static value that all items share.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Web.WebView2.Core;

namespace Work_Hub.salesreps.salesreps4
{
    public class VisitReportItem : INotifyPropertyChanged
    {
        public string        Code        { get; set; } = "";
        public string        RepName     { get; set; } = "";
        public string        ClientName  { get; set; } = "";
        public DateTime      VisitDate   { get; set; }
        public string        VisitDateDisplay => VisitDate.ToString("yyyy-MM-dd");
        public TimeSpan?     CheckIn     { get; set; }
        /// <summary>
        /// The colon must be escaped in a TimeSpan custom format; for example 9h05m gives "09:05",
        /// and null gives a dash.
        /// </summary>
        public string        CheckInDisplay => CheckIn?.ToString("hh\\:mm") ?? "—";
        public TimeSpan?     CheckOut    { get; set; }
        public string        CheckOutDisplay => CheckOut?.ToString("hh\\:mm") ?? "—";
        public int           DurationMinutes { get; set; }
        /// <summary>
        /// Zero or negative minutes show a dash.
        /// </summary>
        public string        DurationDisplay => DurationMinutes > 0 ? $"{DurationMinutes}" : "—";
        public string        VisitTypeName   { get; set; } = "";
        public int           TasksTotal  { get; set; }
        public int           TasksDone   { get; set; }
        /// <summary>
        /// For example, 3 done of 5 gives "3/5"; a total of 0 shows a dash even if TasksDone is
        /// nonzero.
        /// </summary>
        public string        TasksDisplay => TasksTotal > 0 ? $"{TasksDone}/{TasksTotal}" : "—";
        public string        SubsidiaryName { get; set; } = "";
        public string        VisitStatus { get; set; } = "";     // raw: Completed/Planned/…
        /// <summary>
        /// Read once from App.Language when the type initializes; 0 selects Arabic labels and any
        /// other value selects English.
        /// </summary>
        private static int _lang = App.Language;
        public static void SetLanguage(int lang) { _lang = lang; }
        public string StatusDisplay
        {
            get => VisitStatus switch
            {
                "Completed"  => _lang == 0 ? "✅ مكتملة"  : "✅ Completed",
                "InProgress" => _lang == 0 ? "🔄 جارية"   : "🔄 In Progress",
                "Planned"    => _lang == 0 ? "📋 مخططة"   : "📋 Planned",
                "Cancelled"  => _lang == 0 ? "❌ ملغية"   : "❌ Cancelled",
                _            => VisitStatus
            };
        }
        public string        Notes       { get; set; } = "";
        /// <summary>
        /// Pairs with StatusTextBrush: light background and dark text of the same hue per status,
        /// slate for anything else.
        /// </summary>
        public SolidColorBrush StatusBrush => VisitStatus switch
        {
            "Completed"  => TB("#DCFCE7"),
            "InProgress" => TB("#DBEAFE"),
            "Planned"    => TB("#FEF3C7"),
            "Cancelled"  => TB("#FEE2E2"),
            _            => TB("#F1F5F9")
        };
        public SolidColorBrush StatusTextBrush => VisitStatus switch
        {
            "Completed"  => TB("#166534"),
            "InProgress" => TB("#1E40AF"),
            "Planned"    => TB("#92400E"),
            "Cancelled"  => TB("#991B1B"),
            _            => TB("#475569")
        };
        /// <summary>
        /// Parses the hex string and builds a new brush on each call, so every getter read
        /// allocates one.
        /// </summary>
        private static SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}

/*
 * Holds one employee's attendance for a single day and turns its raw values into text and brushes
 * that a WPF view can bind to. Missing times and zero hours show a dash, while zero late or early
 * minutes show blank text. Only setting Status raises change notifications, and it raises them for
 * the three status-derived properties rather than for Status itself. Other setters notify nothing,
 * so their values should be set before binding. The language of the status text comes from a
 * static value shared by every record.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Attendance.Attendance1
{
    public class EmpDayRecord : INotifyPropertyChanged
    {
        public DateTime RecordDate { get; set; }
        public string DateDisplay => RecordDate.ToString("yyyy-MM-dd");

        public DateTime? CheckIn { get; set; }
        public string CheckInDisplay => CheckIn?.ToString("HH:mm") ?? "—";

        public DateTime? CheckOut { get; set; }
        public string CheckOutDisplay => CheckOut?.ToString("HH:mm") ?? "—";

        public decimal WorkHours { get; set; }
        /// <summary>
        /// Zero or negative hours both show a dash; for example, 7.5 shows as "7.50".
        /// </summary>
        public string WorkHoursDisplay => WorkHours > 0 ? WorkHours.ToString("F2") : "—";

        public decimal OTHours { get; set; }
        public string OTDisplay => OTHours > 0 ? OTHours.ToString("F2") : "—";

        public int LateMinutes { get; set; }
        public string LateMinutesDisplay => LateMinutes > 0 ? LateMinutes.ToString() : "";

        public int EarlyMinutes { get; set; }
        public string EarlyMinutesDisplay => EarlyMinutes > 0 ? EarlyMinutes.ToString() : "";

        public string DayName { get; set; } = "";

        private string _status = "";
        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                OnP(nameof(StatusDisplay));
                OnP(nameof(StatusBrush));
                OnP(nameof(StatusTextBrush));
            }
        }

        /// <summary>
        /// This is read once, when the class is first used. SetLanguage changes it for all records
        /// but raises no notification, so existing bindings keep their old text until Status is set
        /// again.
        /// </summary>
        private static int _lang = Work_Hub.App.Language;
        public static void SetLanguage(int lang) => _lang = lang;
        /// <summary>
        /// Language 0 gives Arabic labels and any other value gives English; an unrecognised status
        /// is shown as its raw string.
        /// </summary>
        public string StatusDisplay => _lang == 0
            ? _status switch { "Present"=>"✅ حاضر","Absent"=>"❌ غائب","Late"=>"⚠️ متأخر","OnLeave"=>"📋 إجازة","Holiday"=>"🎉 عطلة","HalfDay"=>"🕐 نصف يوم","Weekend"=>"⬜ عطلة أسبوعية",_=>_status }
            : _status switch { "Present"=>"✅ Present","Absent"=>"❌ Absent","Late"=>"⚠️ Late","OnLeave"=>"📋 Leave","Holiday"=>"🎉 Holiday","HalfDay"=>"🕐 Half Day","Weekend"=>"⬜ Weekend",_=>_status };

        public SolidColorBrush StatusBrush => _status switch
        {
            "Present" => TB("#DCFCE7"), "Absent" => TB("#FEE2E2"),
            "Late"    => TB("#FEF3C7"), "OnLeave"=> TB("#DBEAFE"),
            "Holiday" => TB("#F3E8FF"), "HalfDay"=> TB("#FFEDD5"),
            "Weekend" => TB("#F1F5F9"), _         => TB("#F1F5F9")
        };

        /// <summary>
        /// An unrecognised status shares Weekend's background but gets a darker slate text colour.
        /// </summary>
        public SolidColorBrush StatusTextBrush => _status switch
        {
            "Present" => TB("#166534"), "Absent"  => TB("#991B1B"),
            "Late"    => TB("#92400E"), "OnLeave" => TB("#1E40AF"),
            "Holiday" => TB("#6B21A8"), "HalfDay" => TB("#9A3412"),
            "Weekend" => TB("#64748B"), _          => TB("#475569")
        };

        /// <summary>
        /// A new brush is built on every property read, and ConvertFromString throws on a malformed
        /// hex string.
        /// </summary>
        private static SolidColorBrush TB(string hex) =>
            new((Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        public string Method { get; set; } = "";
        public string Notes  { get; set; } = "";

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnP(string n) => PropertyChanged?.Invoke(this, new(n));
    }
}

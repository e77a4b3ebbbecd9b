/*
 * Holds one employee's attendance row for a daily report and turns its raw values into display
 * text and status colors for data binding. Time, hour and status text is computed on each read
 * from the stored fields. The display language comes from a static setting shared by all rows.
 * Only Status raises change notices.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using Work_Hub.Attendance.Attendance2;

namespace Work_Hub.Attendance.Attendance4
{
    public class DailyReportItem : INotifyPropertyChanged
    {
        public string  EmpId           { get; set; } = "";
        public string  EmpCode         { get; set; } = "";
        public string  EmpName         { get; set; } = "";
        public string  DeptName        { get; set; } = "";
        public string  ShiftName       { get; set; } = "";
        public int?    SubsidiaryId    { get; set; }
        public string  SubsidiaryName  { get; set; } = "";
        public DateTime AttDate        { get; set; } = DateTime.Today;
        public DateTime? CheckIn       { get; set; }
        /// <summary>
        /// A missing check-in shows the placeholder; otherwise DailyAttendanceItem.ExtendedClock
        /// formats the time and also receives AttDate.
        /// </summary>
        public string    CheckInDisplay  => CheckIn.HasValue
            ? DailyAttendanceItem.ExtendedClock(CheckIn, AttDate)
            : "\u2014";

        public DateTime? CheckOut      { get; set; }
        public string    CheckOutDisplay => CheckOut.HasValue
            ? DailyAttendanceItem.ExtendedClock(CheckOut, AttDate)
            : "\u2014";
        public decimal WorkHours { get; set; } = 0;
        /// <summary>
        /// Zero or negative hours show the placeholder; 7.5 renders as "7.50" through the F2
        /// format.
        /// </summary>
        public string  WorkHoursDisplay => WorkHours > 0 ? WorkHours.ToString("F2") : "\u2014";

        public decimal OTHours { get; set; } = 0;
        public string  OTHoursDisplay => OTHours > 0 ? OTHours.ToString("F2") : "\u2014";
        public int  LateMinutes  { get; set; } = 0;
        public int  EarlyMinutes { get; set; } = 0;
        public string CheckInMethod { get; set; } = "";

        public string Notes { get; set; } = "";
        /// <summary>
        /// Defaults to Absent, so a row with no status assigned displays and colors as absent.
        /// </summary>
        string _status = "Absent";
        public string Status
        {
            get => _status;
            // Notifies Status and its three derived properties together, so bound text and both
            // brushes refresh at once.
            set { _status = value;
                OnP(nameof(Status)); OnP(nameof(StatusDisplay));
                OnP(nameof(StatusBrush)); OnP(nameof(StatusTextBrush)); }
        }

        /// <summary>
        /// Read once from App.Language when the type is first used. SetLanguage changes it for
        /// every row without notifying, so bound text updates only when it is read again, for
        /// example after Status is set.
        /// </summary>
        static int _lang = App.Language;
        public static void SetLanguage(int lang) => _lang = lang;

        /// <summary>
        /// Language 0 picks the first table and any other value picks the second; a status outside
        /// the eight known values shows as its raw text.
        /// </summary>
        public string StatusDisplay => _lang == 0 ? _status switch
        {
            "Present" => "\u2705 \u062d\u0627\u0636\u0631",
            "Absent"  => "\u274c \u063a\u0627\u0626\u0628",
            "Late"    => "\u26A0\uFE0F \u0645\u062a\u0623\u062e\u0631",
            "OnLeave" => "\U0001F4CB \u0625\u062c\u0627\u0632\u0629",
            "Holiday" => "\U0001F389 \u0639\u0637\u0644\u0629 \u0631\u0633\u0645\u064a\u0629",
            "OffDay"  => "\U0001F6CC \u0631\u0627\u062d\u0629",
            "HalfDay" => "\U0001F550 \u0646\u0635\u0641 \u064a\u0648\u0645",
            "NotYet"  => "\u23F3 \u0644\u0645 \u064a\u062d\u0636\u0631 \u0628\u0639\u062f",
            _         => _status
        } : _status switch
        {
            "Present" => "\u2705 Present",
            "Absent"  => "\u274c Absent",
            "Late"    => "\u26A0\uFE0F Late",
            "OnLeave" => "\U0001F4CB Leave",
            "Holiday" => "\U0001F389 Holiday",
            "OffDay"  => "\U0001F6CC Off Day",
            "HalfDay" => "\U0001F550 Half Day",
            "NotYet"  => "\u23F3 Not checked in yet",
            _         => _status
        };

        /// <summary>
        /// Unknown statuses get a neutral default background; StatusTextBrush pairs each status
        /// with its own foreground.
        /// </summary>
        public SolidColorBrush StatusBrush => _status switch
        {
            "Present" => TB("#DCFCE7"), "Absent"  => TB("#FEE2E2"),
            "Late"    => TB("#FEF3C7"), "OnLeave" => TB("#DBEAFE"),
            "Holiday" => TB("#F3E8FF"), "OffDay"  => TB("#E2E8F0"),
            "HalfDay" => TB("#FFEDD5"), "NotYet"  => TB("#FEF9C3"),
            _         => TB("#F1F5F9")
        };

        public SolidColorBrush StatusTextBrush => _status switch
        {
            "Present" => TB("#166534"), "Absent"  => TB("#991B1B"),
            "Late"    => TB("#92400E"), "OnLeave" => TB("#1E40AF"),
            "Holiday" => TB("#6B21A8"), "OffDay"  => TB("#334155"),
            "HalfDay" => TB("#9A3412"), "NotYet"  => TB("#854D0E"),
            _         => TB("#475569")
        };

        /// <summary>
        /// Parses the hex string and builds a new brush on every call, so each read of either brush
        /// property returns a fresh instance.
        /// </summary>
        static SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        public event PropertyChangedEventHandler PropertyChanged;
        void OnP(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}

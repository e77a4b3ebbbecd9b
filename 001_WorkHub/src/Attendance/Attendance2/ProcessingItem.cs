/*
 * A WPF-bindable attendance row for one employee on one date, holding raw punch times, shift
 * settings and calculated results. Nothing in the class computes the Calc values; callers assign
 * them, and the display and brush properties derive text and colours from them on every read. Only
 * IsSelected and ProcessingNotes raise PropertyChanged, so other derived displays show whatever
 * values held when a binding last read them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace Work_Hub.Attendance.Attendance2
{
    public class ProcessingItem : INotifyPropertyChanged
    {
        public int DbId { get; set; }
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public string DeptName { get; set; } = "";
        public DateTime AttDate { get; set; }
        public DateTime? CheckInTime { get; set; }
        public DateTime? CheckOutTime { get; set; }
        public DateTime? Punch2 { get; set; }
        public DateTime? Punch3 { get; set; }
        public DateTime? Punch4 { get; set; }
        public DateTime? Punch5 { get; set; }
        /// <summary>
        /// Joins only the punches that have values, in order Punch2 to Punch5. For example, Punch2
        /// 12:00 and Punch4 12:30 give "12:00 · 12:30", and no punches give an empty string.
        /// </summary>
        public string BreakDisplay
        {
            get
            {
                var parts = new[] { Punch2, Punch3, Punch4, Punch5 }
                    .Where(p => p.HasValue)
                    .Select(p => p!.Value.ToString("HH:mm"));
                return string.Join(" · ", parts);
            }
        }
        public int ShiftId { get; set; }
        public TimeSpan? ShiftStart { get; set; }
        public TimeSpan? ShiftEnd { get; set; }
        public int BreakMin { get; set; }
        public int GraceInMin { get; set; }
        public int GraceOutMin { get; set; }
        public decimal ShiftHours { get; set; } = 8;
        public decimal HourlyRate { get; set; }
        public decimal OTMultiplier { get; set; } = 1.5m;
        public string OTType { get; set; } = "Normal";
        public bool IsScheduledOff { get; set; }
        public decimal CalcWorkHours { get; set; }
        public int CalcLateMinutes { get; set; }
        public int CalcEarlyMinutes { get; set; }
        public decimal CalcOvertimeHours { get; set; }
        public decimal CalcOTAmount { get; set; }
        public string CalcStatus { get; set; } = "Present";
        public string AttDateDisplay => AttDate.ToString("yyyy-MM-dd");
        public string CheckInDisplay => CheckInTime?.ToString("HH:mm") ?? "—";
        public string CheckOutDisplay => CheckOutTime?.ToString("HH:mm") ?? "—";
        /// <summary>
        /// Shows a fallback label unless both shift bounds are set. For example, 08:00 and 17:00
        /// give "08:00 - 17:00".
        /// </summary>
        public string ShiftDisplay => ShiftStart != null && ShiftEnd != null
            ? $"{ShiftStart:hh\\:mm} - {ShiftEnd:hh\\:mm}" : $"افتراضي 8س";

        private string _processingNotes = "";
        public string ProcessingNotes
        {
            get => _processingNotes;
            set
            {
                _processingNotes = value;
                OnP(nameof(ProcessingNotes));
            }
        }

        /// <summary>
        /// Any status other than the five listed is shown as its raw string.
        /// </summary>
        public string StatusDisplay => CalcStatus switch
        {
            "Present" => "🟢 جاهز",
            "Late" => "🟡 متأخر",
            "Absent" => "🔴 غائب",
            "HalfDay" => "🟠 نصف يوم",
            "Incomplete" => "⚠ ناقص",
            _ => CalcStatus,
        };

        /// <summary>
        /// Each read builds a new brush, and unknown statuses get the neutral last colour.
        /// </summary>
        public SolidColorBrush StatusBrush => CalcStatus switch
        {
            "Present" => TB("#DCFCE7"),
            "Late" => TB("#FEF3C7"),
            "Absent" => TB("#FEE2E2"),
            "HalfDay" => TB("#FFEDD5"),
            "Incomplete" => TB("#FEE2E2"),
            _ => TB("#F1F5F9"),
        };

        public SolidColorBrush StatusTextBrush => CalcStatus switch
        {
            "Present" => TB("#166534"),
            "Late" => TB("#92400E"),
            "Absent" => TB("#991B1B"),
            "HalfDay" => TB("#9A3412"),
            "Incomplete" => TB("#991B1B"),
            _ => TB("#475569"),
        };

        /// <summary>
        /// ColorConverter throws if the string is not a recognisable colour, so every value passed
        /// here must be a valid hex literal.
        /// </summary>
        private static SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Starts true, so every new row begins selected until the user clears it.
        /// </summary>
        private bool _isSelected = true;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnP(nameof(IsSelected));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnP(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}

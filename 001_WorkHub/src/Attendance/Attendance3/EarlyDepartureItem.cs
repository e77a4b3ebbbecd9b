/*
 * A bindable early-departure record whose deduction follows its minutes and excuse flag. Setting
 * EarlyMinutes derives Severity, and Severity drives the display text and brushes, then
 * DeductionMinutes. Setting IsExcused recomputes only the deduction. Each setter raises
 * PropertyChanged so that bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

#nullable enable
namespace Work_Hub.Attendance.Attendance3
{
    public class EarlyDepartureItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances. SetLanguage changes what SeverityDisplay returns, but bound
        /// views are not notified until Severity is set again.
        /// </summary>
        static int _lang = App.Language;
        public static void SetLanguage(int lang) => _lang = lang;
        public int DbId { get; set; }
        public bool IsUnprocessed { get; set; }
        public int? SubsidiaryId { get; set; }
        public string EmpId { get; set; } = "";
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public string DeptName { get; set; } = "";
        public string SubsidiaryName { get; set; } = "";
        public DateTime EarlyDate { get; set; } = DateTime.Today;
        public string ShiftEndDisplay { get; set; } = "";
        public string CheckOutDisplay { get; set; } = "";
        private int _earlyMinutes;
        /// <summary>
        /// CalcSeverity must run before CalcDeduction because the deduction reads the new
        /// _severity.
        /// </summary>
        public int EarlyMinutes { get => _earlyMinutes; set { _earlyMinutes = value; OnP("EarlyMinutes"); CalcSeverity(); CalcDeduction(); } }
        private string _severity = "Minor";
        public string Severity { get => _severity; set { _severity = value; OnP("Severity"); OnP("SeverityDisplay"); OnP("SeverityBrush"); OnP("SeverityTextBrush"); } }
        public string SeverityDisplay => _lang == (int)LanguageC.arabic ? _severity switch { "Minor" => "🟢 بسيط", "Moderate" => "🟡 متوسط", "Severe" => "🟠 شديد", "Critical" => "🔴 خطير", _ => _severity } : _severity switch { "Minor" => "🟢 Minor", "Moderate" => "🟡 Moderate", "Severe" => "🟠 Severe", "Critical" => "🔴 Critical", _ => _severity };
        public SolidColorBrush SeverityBrush => _severity switch { "Minor" => TB("#DCFCE7"), "Moderate" => TB("#FEF3C7"), "Severe" => TB("#FFEDD5"), "Critical" => TB("#FEE2E2"), _ => TB("#F1F5F9") };
        public SolidColorBrush SeverityTextBrush => _severity switch { "Minor" => TB("#166534"), "Moderate" => TB("#92400E"), "Severe" => TB("#9A3412"), "Critical" => TB("#991B1B"), _ => TB("#475569") };
        /// <summary>
        /// Thresholds: below 10 is Minor, 10–30 Moderate, 31–60 Severe, above 60 Critical. For
        /// example, 30 gives Moderate and 31 gives Severe.
        /// </summary>
        void CalcSeverity() { Severity = _earlyMinutes switch { < 10 => "Minor", <= 30 => "Moderate", <= 60 => "Severe", _ => "Critical" }; }
        private bool _isExcused;
        public bool IsExcused { get => _isExcused; set { _isExcused = value; OnP("IsExcused"); CalcDeduction(); } }
        public string Reason { get => _reason; set { _reason = value; OnP("Reason"); } }
        private string _reason = "";
        private int _deductionMinutes;
        public int DeductionMinutes { get => _deductionMinutes; set { _deductionMinutes = value; OnP("DeductionMinutes"); } }
        private string _notes = "";
        public string Notes { get => _notes; set { _notes = value; OnP("Notes"); } }
        /// <summary>
        /// Examples: 20 minutes gives 20, 45 minutes (Severe) gives 67 because 67.5 is truncated,
        /// 90 minutes (Critical) gives 180, and an excused item gives 0. A value set directly on
        /// DeductionMinutes is overwritten the next time EarlyMinutes or IsExcused changes.
        /// </summary>
        void CalcDeduction() { if (_isExcused) { DeductionMinutes = 0; return; } DeductionMinutes = _severity switch { "Minor" => 0, "Moderate" => _earlyMinutes, "Severe" => (int)(_earlyMinutes * 1.5), "Critical" => _earlyMinutes * 2, _ => _earlyMinutes }; }
        /// <summary>
        /// Builds a new brush on each call, so every getter access returns a fresh instance.
        /// </summary>
        static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
        public event PropertyChangedEventHandler? PropertyChanged;
        void OnP(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
#nullable restore

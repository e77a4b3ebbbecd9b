/*
 * Holds one late-arrival row for a WPF grid and derives its severity band, deduction and cell
 * colours from the minutes late. Assigning LateMinutes runs CalcSeverity and then CalcDeduction.
 * The Severity setter raises change notices for the display text and both brushes, so bound cells
 * refresh together. IsExcused also reruns the deduction, but assigning Severity directly leaves
 * DeductionMinutes as it was. The language used for labels is a static field shared by every
 * instance.
 */
using System;

namespace Work_Hub.Attendance.Attendance3
{
    // ═══════════════════════════════════════════════════
    // LateArrivalItem — نموذج العرض + التعديل في الواجهة
    // - SeverityDisplay يعرض أيقونة مع الدرجة
    // - SeverityBrush يحدد لون خلفية الخلية حسب الدرجة
    // - SeverityTextBrush يحدد لون نص الخلية حسب الدرجة
    // - الترجمة موحدة: App.Language
    // ═══════════════════════════════════════════════════
    public class LateArrivalItem : System.ComponentModel.INotifyPropertyChanged
    {
        // اللغة — موحدة: نقرأ مباشرة من App.Language (0=عربي, 1=إنجليزي)
        private static int _lang = App.Language;

        /// <summary>
        /// Changes the labels for all instances at once. Rows already shown get no change notice
        /// from this, so SeverityDisplay shows the new language only when it is next read.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;

        // ── DB id ──
        public int DbId { get; set; }
        public bool IsUnprocessed { get; set; }
        public int? SubsidiaryId { get; set; }

        public string EmpId { get; set; } = "";
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public string DeptName { get; set; } = "";
        public string SubsidiaryName { get; set; } = "";
        public DateTime LateDate { get; set; } = DateTime.Today;
        public string ShiftStartDisplay { get; set; } = "";
        public string CheckInDisplay { get; set; } = "";

        // ── read-write ──
        private int _lateMinutes;
        /// <summary>
        /// Severity is computed before the deduction because CalcDeduction switches on the band
        /// that was just set.
        /// </summary>
        public int LateMinutes
        {
            get => _lateMinutes;
            set { _lateMinutes = value; OnP(nameof(LateMinutes)); CalcSeverity(); CalcDeduction(); }
        }

        private string _severity = "Minor";
        public string Severity
        {
            get => _severity;
            set { _severity = value; OnP(nameof(Severity)); OnP(nameof(SeverityDisplay)); OnP(nameof(SeverityBrush)); OnP(nameof(SeverityTextBrush)); }
        }

        /// <summary>عرض الدرجة مع أيقونة ملونة — تستخدم App.Language</summary>
        public string SeverityDisplay
        {
            get
            {
                string icon, label;
                // Any string outside the four known bands is returned unchanged, with no icon and
                // no translation.
                switch (_severity)
                {
                    case "Minor": icon = "\U0001F7E2"; label = _lang == 0 ? "بسيط" : "Minor"; break;
                    case "Moderate": icon = "\U0001F7E1"; label = _lang == 0 ? "متوسط" : "Moderate"; break;
                    case "Severe": icon = "\U0001F7E0"; label = _lang == 0 ? "شديد" : "Severe"; break;
                    case "Critical": icon = "\U0001F534"; label = _lang == 0 ? "خطير" : "Critical"; break;
                    default: return _severity;
                }
                return $"{icon} {label}";
            }
        }

        /// <summary>لون خلفية الخلية</summary>
        public System.Windows.Media.SolidColorBrush SeverityBrush
        {
            get
            {
                switch (_severity)
                {
                    case "Minor": return TB("#DCFCE7");
                    case "Moderate": return TB("#FEF3C7");
                    case "Severe": return TB("#FFEDD5");
                    case "Critical": return TB("#FEE2E2");
                    // Unknown bands get a neutral background; the text brush below falls back the
                    // same way.
                    default: return TB("#F1F5F9");
                }
            }
        }

        /// <summary>لون نص الخلية — يتماشى مع مؤشر الدرجة</summary>
        public System.Windows.Media.SolidColorBrush SeverityTextBrush
        {
            get
            {
                switch (_severity)
                {
                    case "Minor": return TB("#166534");
                    case "Moderate": return TB("#92400E");
                    case "Severe": return TB("#9A3412");
                    case "Critical": return TB("#991B1B");
                    default: return TB("#475569");
                }
            }
        }

        private bool _isExcused;
        /// <summary>
        /// Clearing the excuse recomputes the deduction from the current band and minutes, so the
        /// earlier value need not be restored by hand.
        /// </summary>
        public bool IsExcused
        {
            get => _isExcused;
            set { _isExcused = value; OnP(nameof(IsExcused)); CalcDeduction(); }
        }

        private string _reason = "";
        public string Reason
        {
            get => _reason;
            set { _reason = value; OnP(nameof(Reason)); }
        }

        private int _deductionMinutes;
        /// <summary>
        /// A value written here directly lasts only until LateMinutes or IsExcused next changes,
        /// which overwrites it.
        /// </summary>
        public int DeductionMinutes
        {
            get => _deductionMinutes;
            set { _deductionMinutes = value; OnP(nameof(DeductionMinutes)); }
        }

        private string _notes = "";
        public string Notes
        {
            get => _notes;
            set { _notes = value; OnP(nameof(Notes)); }
        }

        private void CalcSeverity()
        {
            // Bounds are inclusive: 5 minutes is Minor, 6 to 15 is Moderate, 16 to 30 is Severe,
            // and 31 or more is Critical; zero or negative values also fall into Minor.
            Severity = LateMinutes <= 5 ? "Minor"
                     : LateMinutes <= 15 ? "Moderate"
                     : LateMinutes <= 30 ? "Severe"
                     : "Critical";
        }

        private void CalcDeduction()
        {
            if (IsExcused) { DeductionMinutes = 0; return; }
            // For example, 17 minutes is Severe, and 17 × 1.5 = 25.5 is truncated by the cast to
            // 25. 40 minutes is Critical, giving 80. Minor always gives no deduction, and an
            // unknown band deducts the raw minutes.
            DeductionMinutes = Severity switch
            {
                "Minor"    => 0,
                "Moderate" => LateMinutes,
                "Severe"   => (int)(LateMinutes * 1.5),
                "Critical" => LateMinutes * 2,
                _          => LateMinutes,
            };
        }

        // ── helper: create SolidColorBrush from hex ──
        private static System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)
                System.Windows.Media.ColorConverter.ConvertFromString(hex));

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raised on every assignment, even when the new value equals the old one, so bindings may
        /// refresh without a real change.
        /// </summary>
        private void OnP(string n) => PropertyChanged?.Invoke(this,
            new System.ComponentModel.PropertyChangedEventArgs(n));
    }
}

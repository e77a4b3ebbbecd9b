using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>One employee in the absence report: absent work days in the period and their pattern.
    /// Level: 0-1 normal, 2 warning, 3-4 alert, 5+ critical (the page's legend).</summary>
    public class AbsenceEmpSummary
    {
        /// <summary>
        /// Static language flag shared by every instance. Set it before the display properties are
        /// bound.
        /// </summary>
        private static int _lang;
        public static void SetLanguage(int lang) => _lang = lang;

        public string EmpId { get; set; } = "";
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public string DeptName { get; set; } = "";
        public int? SubsidiaryId { get; set; }
        public string SubsidiaryName { get; set; } = "";

        public int AbsentDays { get; set; }
        public int WorkDays { get; set; }
        public DateTime FirstAbsence { get; set; }
        public DateTime LastAbsence { get; set; }
        public List<DateTime> AbsentDatesList { get; set; } = new();
        public int MaxConsecutive { get; set; }

        /// <summary>
        /// Example: 3 absent days out of 20 work days gives 15.0. Zero work days gives 0 instead of
        /// dividing by zero.
        /// </summary>
        public decimal AbsenceRate => WorkDays > 0 ? Math.Round((decimal)AbsentDays / WorkDays * 100m, 1) : 0m;
        public string AbsenceRateDisplay => $"{AbsenceRate}%";
        /// <summary>
        /// Colour bands by rate: 20 and above, 10 and above, 5 and above, otherwise green.
        /// </summary>
        public SolidColorBrush AbsenceRateBackground => TB(AbsenceRate >= 20 ? "#FEE2E2" : AbsenceRate >= 10 ? "#FFEDD5" : AbsenceRate >= 5 ? "#FEF3C7" : "#DCFCE7");
        public SolidColorBrush AbsenceRateForeground => TB(AbsenceRate >= 20 ? "#991B1B" : AbsenceRate >= 10 ? "#9A3412" : AbsenceRate >= 5 ? "#92400E" : "#166534");

        /// <summary>
        /// A default DateTime means no absence was recorded, so a dash is shown.
        /// </summary>
        public string FirstAbsenceDisplay => FirstAbsence == default ? "—" : FirstAbsence.ToString("yyyy-MM-dd");
        public string LastAbsenceDisplay => LastAbsence == default ? "—" : LastAbsence.ToString("yyyy-MM-dd");
        public string MaxConsecutiveDisplay => MaxConsecutive <= 0 ? "—" : MaxConsecutive + (_lang == 0 ? " يوم" : " d");
        /// <summary>
        /// Shows at most 10 dates. With 13 dates it lists the first 10 followed by " … (+3)".
        /// </summary>
        public string AbsentDatesPreview => string.Join(", ", AbsentDatesList.Take(10).Select(d => d.ToString("MM/dd")))
                                            + (AbsentDatesList.Count > 10 ? $" … (+{AbsentDatesList.Count - 10})" : "");

        /// <summary>
        /// Maps absent days to a level: 0–1 days gives 0, 2 days gives 1, 3–4 days gives 2, and 5
        /// or more gives 3.
        /// </summary>
        private int Level => AbsentDays >= 5 ? 3 : AbsentDays >= 3 ? 2 : AbsentDays == 2 ? 1 : 0;
        public string SeverityDisplay => _lang == 0
            ? Level switch { 3 => "🔴 خطير", 2 => "🟠 تحذير", 1 => "🟡 تنبيه", _ => "🟢 عادي" }
            : Level switch { 3 => "🔴 Critical", 2 => "🟠 Alert", 1 => "🟡 Warning", _ => "🟢 Normal" };
        public SolidColorBrush SeverityBackground => TB(Level switch { 3 => "#FEE2E2", 2 => "#FFEDD5", 1 => "#FEF3C7", _ => "#DCFCE7" });
        public SolidColorBrush SeverityForeground => TB(Level switch { 3 => "#991B1B", 2 => "#9A3412", 1 => "#92400E", _ => "#166534" });

        private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
    }
}

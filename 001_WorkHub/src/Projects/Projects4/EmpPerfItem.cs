/*
 * Holds one employee's task and hour totals and works out from them the percent, text, bar width
 * and brushes that a table row binds to. The counts are plain settable values. Every derived
 * property is computed again on each read, most of them from CompletionRate, so each read reflects
 * the counts at that moment. The language of the grade labels is a static value shared by all rows
 * and set through SetLanguage.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects4
{
    /// <summary>
    /// Row ViewModel of the employee performance table in
    /// EmployeesPerformanceReportPage (TB() brush helper, SetLanguage,
    /// derived viz properties).
    /// </summary>
    public class EmpPerfItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public int ProjectsCount { get; set; }
        public int TasksTotal { get; set; }
        public int TasksDone { get; set; }
        public int TasksWorking { get; set; }
        public int TasksOverdue { get; set; }
        public decimal EstHours { get; set; }
        public decimal ActHours { get; set; }
        public int AvgCompletion { get; set; }

        /// <summary>
        /// This changes every instance at once because _lang is static. Only 0 selects the Arabic
        /// labels; any other value gives English.
        /// </summary>
        public static void SetLanguage(int lang)
        {
            _lang = lang;
        }

        // ---- Completion-rate viz ----

        public decimal CompletionRate => TasksTotal > 0 ? decimal.Round((decimal)TasksDone / TasksTotal * 100m, 0) : 0;

        /// <summary>
        /// CompletionRate divides done by total as a whole percent, so 7 of 9 tasks gives 77.77…,
        /// which rounds to 78. With zero tasks the rate is 0, and this shows a dash instead of 0%.
        /// </summary>
        public string CompletionRateDisplay => TasksTotal > 0 ? $"{CompletionRate}%" : "—";

        /// <summary>
        /// Bands are tested top-down, so a rate of 78 misses &gt;= 90 and takes the &gt;= 70
        /// background. Anything under 50 falls to the last brush.
        /// </summary>
        public SolidColorBrush CompletionRateBrush => CompletionRate switch
        {
            >= 90m => TB("#DCFCE7"),
            >= 70m => TB("#DBEAFE"),
            >= 50m => TB("#FEF3C7"),
            _ => TB("#FEE2E2"),
        };

        /// <summary>
        /// Uses the same bands as the background above, so text and fill always change together.
        /// </summary>
        public SolidColorBrush CompletionRateTextBrush => CompletionRate switch
        {
            >= 90m => TB("#166534"),
            >= 70m => TB("#1E40AF"),
            >= 50m => TB("#92400E"),
            _ => TB("#991B1B"),
        };

        // ---- Hours formatting ----

        public string HoursDisplay => EstHours > 0
            ? $"{ActHours:F0}/{EstHours:F0}"
            : ActHours > 0 ? $"{ActHours:F0}h" : "—";

        /// <summary>
        /// AvgCompletion is shown as is, with no clamp. AvgWidth scales it by 0.8, so 100 gives 80
        /// and 50 gives 40.
        /// </summary>
        public string AvgCompletionDisplay => $"{AvgCompletion}%";

        // ---- Average bar (max ~80px at 100%) ----

        public double AvgWidth => AvgCompletion * 0.8;

        /// <summary>
        /// These bands follow AvgCompletion, not CompletionRate, and use their own thresholds of
        /// 80, 50 and 25.
        /// </summary>
        public SolidColorBrush AvgBrush => AvgCompletion switch
        {
            >= 80 => TB("#22C55E"),
            >= 50 => TB("#F59E0B"),
            >= 25 => TB("#F97316"),
            _ => TB("#EF4444"),
        };

        // ---- Grade badge ----

        public string GradeDisplay => CompletionRate switch
        {
            >= 90m when TasksOverdue == 0 => _lang == 0 ? "⭐ ممتاز" : "⭐ Excellent",
            >= 70m => _lang == 0 ? "🟢 جيد" : "🟢 Good",
            >= 50m => _lang == 0 ? "🟡 مقبول" : "🟡 Fair",
            _ => _lang == 0 ? "🔴 ضعيف" : "🔴 Poor",
        };

        /// <summary>
        /// Follows the same guard as GradeDisplay: a rate of 95 with 2 overdue tasks fails the
        /// guard and gets the &gt;= 70 colors.
        /// </summary>
        public SolidColorBrush GradeBrush => CompletionRate switch
        {
            >= 90m when TasksOverdue == 0 => TB("#FEF3C7"),
            >= 70m => TB("#DCFCE7"),
            >= 50m => TB("#DBEAFE"),
            _ => TB("#FEE2E2"),
        };

        public SolidColorBrush GradeTextBrush => CompletionRate switch
        {
            >= 90m when TasksOverdue == 0 => TB("#92400E"),
            >= 70m => TB("#166534"),
            >= 50m => TB("#1E40AF"),
            _ => TB("#991B1B"),
        };

        // ---- helpers ----

        private static SolidColorBrush TB(string hex)
        {
            // Parses the hex text into a new brush on each call, so every property read allocates
            // a fresh brush.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)!);
        }

        /// <summary>
        /// Read from App.Language once, when the type is first used. SetLanguage replaces it later.
        /// </summary>
        private static int _lang = App.Language;
    }
}

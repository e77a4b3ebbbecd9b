/*
 * Holds one evaluation row for a sales rep. Six integer scores are summed into a total, and that
 * total drives a grade label in Arabic or English plus matching background and text brushes.
 * Language is a static setting shared by every row, so it should be set before the display
 * properties are read.
 */
using System.ComponentModel;

namespace Work_Hub.salesreps.salesreps4
{
    /// <summary>
    /// دلتا 180: EvalReportItem — صف في دليل التقييمات
    /// </summary>
    public class EvalReportItem : INotifyPropertyChanged
    {
        public int    EvalMonth         { get; set; }
        public int    EvalYear          { get; set; }
        /// <summary>
        /// The month is zero-padded to two digits, so month 3 shows as ".../03".
        /// </summary>
        public string PeriodDisplay     => $"{EvalYear}/{EvalMonth:D2}";
        public int    Commitment        { get; set; }
        public int    VisitScore        { get; set; }
        public int    AchievementScore  { get; set; }
        public int    Communication     { get; set; }
        public int    Appearance        { get; set; }
        public int    Knowledge         { get; set; }

        /// <summary>
        /// Recomputed on every read. With scores 9, 8, 10, 7, 8, 9 the total is 51.
        /// </summary>
        public int    Total             => Commitment + VisitScore + AchievementScore + Communication + Appearance + Knowledge;
        public string TotalDisplay      => $"{Total}/60";

        /// <summary>
        /// دلتا 187: تحديد لغة العرض
        /// </summary>
        // 0 = عربي، 1 = إنجليزي
        private static int _lang = App.Language;
        /// <summary>
        /// _lang starts from App.Language when the type is first initialized, and this setter
        /// changes it for all rows at once; 0 selects Arabic and any other value selects English.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;

        /// <summary>
        /// Bands are checked from the top down: 51 gives Excellent, 45 Very Good, 30 Good and 29
        /// Poor.
        /// </summary>
        public string GradeDisplay => Total >= 50
            ? (_lang == 0 ? "⭐ ممتاز" : "⭐ Excellent")
            : Total >= 40 ? (_lang == 0 ? "🟢 جيد جداً" : "🟢 Very Good")
            : Total >= 30 ? (_lang == 0 ? "🟡 جيد"       : "🟡 Good")
            : (_lang == 0 ? "🔴 ضعيف" : "🔴 Poor");

        /// <summary>
        /// Uses the same bands as GradeDisplay, so the colours match the label.
        /// </summary>
        public System.Windows.Media.SolidColorBrush TotalBrush => Total >= 50
            ? TB("#FEF3C7")   // ذهبي — ممتاز
            : Total >= 40 ? TB("#DCFCE7")   // أخضر — جيد جداً
            : Total >= 30 ? TB("#DBEAFE")   // أزرق — جيد
            : TB("#FEE2E2");  // أحمر — ضعيف

        public System.Windows.Media.SolidColorBrush TotalTextBrush => Total >= 50
            ? TB("#92400E") : Total >= 40 ? TB("#166534")
            : Total >= 30 ? TB("#1E40AF") : TB("#991B1B");

        public System.Windows.Media.SolidColorBrush GradeBrush     => TotalBrush;
        public System.Windows.Media.SolidColorBrush GradeTextBrush => TotalTextBrush;

        /// <summary>
        /// Parses the hex string and builds a new brush on each call.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        public event PropertyChangedEventHandler? PropertyChanged;

        // ── دلتا 191: الاسم الرباعي + اسم الإقليم وقت التقييم ──
        public string RepName          { get; set; } = "";
        public string TerritoryName    { get; set; } = "";
        public string SubsidiaryName   { get; set; } = "";
    }
}

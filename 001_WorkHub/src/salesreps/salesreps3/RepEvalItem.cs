/*
 * Holds one sales rep's monthly evaluation scores and derives from them a total, a grade label and
 * matching background and text brushes for display. The grade and both brushes use the same
 * thresholds on Total (50, 40, 30), so changing one band means changing all three. The label
 * language comes from one static field shared by every instance.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps3;

/// <summary>
/// Evaluation item for Sales Rep.
/// Score categories (total 60):
///   Commitment, VisitScore, AchievementScore,
///   Communication, Appearance, Knowledge
/// </summary>
public class RepEvalItem : INotifyPropertyChanged
{
    // ── DB ───────────────────────────────────────────────────
    public int    DbId            { get; set; }
    public string RepId           { get; set; } = "";
    public string RepName         { get; set; } = "";
    public string SubsidiaryName  { get; set; } = "";
    public int    EvalYear        { get; set; }
    public int    EvalMonth       { get; set; }
    /// <summary>
    /// The month is zero-padded, so month 3 shows as "03" after the slash.
    /// </summary>
    public string PeriodDisplay   => $"{EvalYear}/{EvalMonth:D2}";

    /// <summary>
    /// This is static, so it switches the grade text for every item at once; any value other than 0
    /// gives English.
    /// </summary>
    public static void SetLanguage(int lang) => _lang = lang;

    // ── الدرجات ──
    public int Commitment   { get; set; }
    public int VisitScore   { get; set; }
    public int AchievementScore { get; set; }
    public int Communication{ get; set; }
    public int Appearance   { get; set; }
    public int Knowledge    { get; set; }
    /// <summary>
    /// With scores 9, 10, 8, 7, 9 and 8, Total is 51, TotalDisplay shows "51/60" and the grade is
    /// Excellent.
    /// </summary>
    public int Total        => Commitment + VisitScore + AchievementScore + Communication + Appearance + Knowledge;
    public string TotalDisplay => $"{Total}/60";

    public string Notes { get; set; } = "";

    // ── تقدير ─────────────────────────────────────────────────
    // يعتمد على Total و _lang
    public string GradeDisplay => Total switch
    {
        >= 50 => _lang == 0 ? "⭐ ممتاز"   : "⭐ Excellent",
        >= 40 => _lang == 0 ? "🟢 جيد جداً" : "🟢 Very Good",
        >= 30 => _lang == 0 ? "🟡 جيد"      : "🟡 Good",
        _     => _lang == 0 ? "🔴 ضعيف"     : "🔴 Poor",
    };

    /// <summary>
    /// The bands are 50 and up, 40–49, 30–39, and below 30.
    /// </summary>
    public SolidColorBrush TotalBrush =>
        Total >= 50 ? TB("#FEF3C7") :
        Total >= 40 ? TB("#DCFCE7") :
        Total >= 30 ? TB("#DBEAFE") :
                      TB("#FEE2E2");

    public SolidColorBrush TotalTextBrush =>
        Total >= 50 ? TB("#92400E") :
        Total >= 40 ? TB("#166534") :
        Total >= 30 ? TB("#1E40AF") :
                      TB("#991B1B");

    // توافق مع الكود القديم
    public SolidColorBrush GradeBrush     => TotalBrush;
    public SolidColorBrush GradeTextBrush => TotalTextBrush;

    /// <summary>
    /// This builds a new brush from the hex string on every property read.
    /// </summary>
    private static SolidColorBrush TB(string hex) =>
        new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// This is read from App.Language when the class is first used, and SetLanguage replaces it
    /// after that.
    /// </summary>
    private static int _lang = App.Language;

    public event PropertyChangedEventHandler? PropertyChanged;
}

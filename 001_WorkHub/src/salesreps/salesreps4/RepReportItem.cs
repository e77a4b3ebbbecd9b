/*
 * Holds one sales rep's report row: identity, visit, task, target and evaluation figures, plus
 * display strings and cell brushes derived from them on every read. Display text is Arabic when
 * the shared language code is 0 and English otherwise. AchieveRate drives both achievement
 * brushes, so any change to its formula also changes their colors. PropertyChanged is declared,
 * but no setter here raises it, so bound views only see new values when they re-read them.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps4;

/// <summary>مندوب (مدير فئة) + أعمدة محسوبة من الزيارات والمهام والتقييم</summary>
public class RepReportItem : INotifyPropertyChanged
{
    /// <summary>
    /// Static, so one language code is shared by every item; it is read from App.Language once,
    /// when the type is first initialized.
    /// </summary>
    private static int _lang = App.Language;


    /// <summary>
    /// Switches the language for all items at once; values already bound are not refreshed here.
    /// </summary>
    public static void SetLanguage(int lang) { _lang = lang; }
    // ── هوية المندوب ──
    public string  EmpCode        { get; set; } = "";
    public string  RepName        { get; set; } = "";
    public string  TerritoryName  { get; set; } = "";
    public string  SubsidiaryId   { get; set; } = "";
    public string  SubsidiaryName { get; set; } = "";
    public string  RepType        { get; set; } = "";
    public string  RepTypeDisplay
    {
        get
        {
            // Unknown rep types, including the empty default, are shown unchanged.
            return RepType switch
            {
                "Field"      => _lang == 0 ? "ميداني" : "Field",
                "Telesales"  => _lang == 0 ? "هاتفي"  : "Telesales",
                "Hybrid"     => _lang == 0 ? "مختلط" : "Hybrid",
                _            => RepType
            };
        }
    }

    // ── الزيارات والعملاء ──
    public int ClientsCount    { get; set; }
    public int VisitsCount     { get; set; }
    public int CompletedVisits { get; set; }
    public int AvgDuration     { get; set; }
    /// <summary>
    /// Zero or negative durations show a dash; the unit suffix stays Arabic in both languages.
    /// </summary>
    public string AvgDurationDisplay => AvgDuration > 0 ? $"{AvgDuration} د" : "—";


    //  ── مهام الزيارة ──
    //    TasksTotal  = مهام مرتبطة بزيارات هذا المندوب
    //    TasksDone   = منها المُنفّذة
    public int TasksTotal { get; set; }
    public int TasksDone  { get; set; }
    public string TasksDoneDisplay => TasksTotal > 0 ? $"{TasksDone}/{TasksTotal}" : "—";

    // ── معدل الإنجاز: VisitsCount / TargetVisits ──
    // المعادلة: الزيارات الفعلية ÷ الهدف
    // ≥100% = 🥇 | ≥75% = 🥈 | ≥50% = 🥉 | <50% = 🔴 | 0 = —
    public int TargetVisits { get; set; }

    public decimal AchieveRate
    {
        get
        {
            // A missing or non-positive target yields 0 instead of dividing by zero.
            if (TargetVisits <= 0) return 0;
            // The cast to decimal avoids integer division, so 7 visits against a target of 9 gives
            // 77.78, which rounds to 78. Math.Round on decimal defaults to banker's rounding, so 1
            // visit against 8 gives 12.5, which rounds to 12.
            return Math.Round((decimal)VisitsCount / TargetVisits * 100m, 0);
        }
    }

    /// <summary>
    /// The rate is not capped, so it can show values above 100%.
    /// </summary>
    public string AchieveDisplay => TargetVisits > 0 ? $"{AchieveRate}%" : "—";

    // ── التقييم: EvalTotal من 60 ──
    public int EvalTotal { get; set; }

    public string EvalDisplay => EvalTotal > 0
        ? $"{EvalTotal}/60"
        : "—";

    // ══════════════════════════════════════════════════════════════════════════
    //  ألوان الخلايا (UI-only — لا تُحفظ في الداتابيز)
    // ══════════════════════════════════════════════════════════════════════════
    //  ألوان معدل الإنجاز:
    //    🥇 ≥ 100%   ← أخضر
    //    🥈 75-99    ← أصيفر
    //    🥉 50-74    ← برتقالي
    //    🔴 < 50     ← أحمر
    // ══════════════════════════════════════════════════════════════════════════
    public SolidColorBrush AchieveBrush
    {
        get
        {
            var  r  = AchieveRate;
            // With no target the rate is 0, so the cell is tinted red even though AchieveDisplay
            // shows a dash.
            if   (r >= 100m)  return TB("#DCFCE7"); // 🥇 أخضر فاتح (متقدم)
            if   (r >=  75m)  return TB("#FEF3C7"); // 🥈 أصيفر
            if   (r >=  50m)  return TB("#FFEDD5"); // 🥉 برتقالي
            return                    TB("#FEE2E2"); // 🔴 أحمر (ضعيف)
        }
    }

    public SolidColorBrush AchieveTextBrush
    {
        get
        {
            var r = AchieveRate;
            if (r >= 100m) return TB("#166534"); // 🥇 أخضر داكن
            if (r >=  75m) return TB("#92400E"); // 🥈 أصيفر داكن — مقروء على الأصيفر الفاتح
            if (r >=  50m) return TB("#9A3412"); // 🥉 برتقالي داكن
            return                TB("#991B1B"); // 🔴 أحمر داكن
        }
    }

    public SolidColorBrush EvalBrush
    {
        get
        {
            var t = EvalTotal;
            if (t >= 50) return TB("#FEF3C7"); // 🥇
            if (t >= 40) return TB("#DCFCE7"); // 🥈
            if (t >= 30) return TB("#DBEAFE"); // 🥉
            if (t  > 0)  return TB("#FEE2E2"); // 🔴
            // EvalTotal is 0 or negative, meaning no evaluation, so the cell gets a neutral grey.
            return             TB("#F1F5F9");  // لا بيانات
        }
    }

    public SolidColorBrush EvalTextBrush
    {
        get
        {
            var t = EvalTotal;
            if (t >= 50) return TB("#92400E");
            if (t >= 40) return TB("#166534");
            if (t >= 30) return TB("#1E40AF");
            if (t  > 0)  return TB("#991B1B");
            return              TB("#94A3B8");
        }
    }

    /// <summary>
    /// Each getter call parses the hex string and allocates a new brush.
    /// </summary>
    private static SolidColorBrush TB(string hex)
        => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

    public event PropertyChangedEventHandler? PropertyChanged;
}

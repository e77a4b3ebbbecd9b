using System;
using Work_Hub.Data;

namespace Work_Hub.Services;

/// <summary>
/// القفلة الداخلية لتواريخ البصمة (اختيارية):
///   cutoff_day &gt; 0 → المفكرة تسجّل بصمة آخر الشهر حتى اليوم cutoff_day من آخر شهر
///                     (مثال: 28 → البصمة حتى 5-28 ضمنيًا)،
///   cutoff_day = 0  → «تالي الشهر» بدون قفلة — الوضع الافتراضي.
/// أول تشغيل بالقفلة يختم هذا المفتاح بالشهر المعروض ⇒ القفلة تنطبق على هذا الشهر
/// وما بعده فقط، والشهور السابقة تفضل بنطاقها الأصلي.
/// </summary>
public static class PayrollCutoff
{
    /// القيمة عند الختم: YYYY-MM (أول شهر اتطبّقت عليه القفلة).
    public const string SinceKey = "payroll_cutoff_since";

    /// قفلة اليوم من الإعدادات (0 = تالي الشهر، الافتراضي)
    public static int Day()
    {
        // Any failure reading the setting falls back to 0, meaning no cutoff, so callers never see
        // an exception from here.
        try
        {
            // Only the newest settings row, by highest Id, is read.
            int d = DatabaseHelper.ExecuteScalar<int>(
                "SELECT TOP 1 ISNULL(payroll_cutoff_day, 0) FROM regional_settings ORDER BY Id DESC");
            // Values outside 1..28 count as 0. Capping at 28 means every month, February included,
            // has the cutoff day.
            return d >= 1 && d <= 28 ? d : 0;
        }
        catch { return 0; }
    }

    /// <summary>
    /// نافذة بصمات الشهر (year-month) المطلوب عرضه:
    ///  - الشهر المختوم نفسه = النافذة العادية (cutoff يوم الشهر)،
    ///    مع فرض أن البداية لا تسبق بداية الفترة الممرَّرة،
    ///  - شهر أحدث من المختوم = النافذة العادية،
    ///  - شهر سابق للمختوم = النطاق المُمرَّر كما هو،
    ///  - لا قفلة أو لا ختم بعد = النطاق المُمرَّر كما هو.
    /// markStart=true تختم العلامة أول مرة بالشهر المعروض.
    /// </summary>
    public static (DateTime from, DateTime to) AttendanceWindow(int year, int month,
                                                                DateTime periodFrom, DateTime periodTo,
                                                                bool markStart = false,
                                                                SyncService? sync = null)
    {
        int day = Day();
        if (day <= 0 || year <= 0 || month is < 1 or > 12) return (periodFrom, periodTo);
        string ym = $"{year:D4}-{month:D2}";
        string mark = (GridColumnLayout.GetCompany(SinceKey) ?? "").Trim();
        // A mark that is not exactly seven characters (YYYY-MM) counts as "not stamped yet".
        if (mark.Length != 7)
        {
            // Without markStart the first cutoff month is never stamped, so a read-only caller
            // cannot start the cutoff by accident.
            if (!markStart) return (periodFrom, periodTo);
            GridColumnLayout.SetCompany(SinceKey, ym, sync, out _);   // بداية القفلة
            mark = ym;
        }
        // شهر سابق للمختوم ⇒ النطاق الممرَّر، شهر أحدث أو مساوٍ ⇒ العادي
        if (string.CompareOrdinal(ym, mark) < 0) return (periodFrom, periodTo);
        var (from, to) = Range(year, month, day);
        // الشهر المختوم بالذات: البداية لا تسبق بداية الفترة
        if (ym == mark && periodFrom > from) from = periodFrom;
        return (from, to);
    }

    /// <summary>
    /// نطاق البصمة لشهر رواتب فيه «قفلة» عند اليوم <paramref name="cutoff"/>:
    /// من اليوم التالي للقفلة في الشهر السابق حتى يوم القفلة من هذا الشهر
    /// (مثال: 28 يونيو → البصمة 29 مايو … 28 يونيو).
    /// cutoff = 0/خارج المدى ⇒ «تالي الشهر»: من 1 الشهر حتى آخر الشهر.
    /// النطاق تقريبي: لا يعرف تواريخ الفترات.
    /// </summary>
    public static (DateTime from, DateTime to) Range(int year, int month, int cutoff)
    {
        // Throws for an invalid year or month, so callers must validate first.
        DateTime mStart = new(year, month, 1);
        if (cutoff is < 1 or > 28)
            return (mStart, mStart.AddMonths(1).AddDays(-1));
        // Example: June 2024 with cutoff 28 gives May 1 + 28 days = May 29, through June 28. With
        // cutoff 0 it gives June 1 to June 30.
        return (mStart.AddMonths(-1).AddDays(cutoff), new DateTime(year, month, cutoff));
    }
}

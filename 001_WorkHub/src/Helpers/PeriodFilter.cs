using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Work_Hub;

namespace Work_Hub.Helpers;

/// <summary>
/// فلتر فترة سريع للشاشات التحليلية: قائمة فترات منسدلة + "بين تاريخين" بتقويم يدوي (من/إلى بـ DatePicker).
/// • الفترة تُحسب وقت التطبيق بحسب التاريخ الحالي (خيار "اليوم" يصبح صالحًا تلقائيًا في يوم جديد).
/// • الفترات السنوية مولّدة ١٠ سنوات إلى الخلف — تغني عن كتابة سنة يدويًا.
/// • المستدعي مسؤول تصفية بياناته بالفترة المعادة (InRange) وإظهار التسمية Caption وتفعيل/تعطيل مربعي DatePicker على mode === Custom.
/// • التخزين على ComboBoxItem.Tag كنصوص ثابتة — لا تتغير حتى لو تغيّر التاريخ لاحقًا.
/// </summary>
public static class PeriodFilter
{
    public const string All       = "All";
    public const string Today     = "Today";
    public const string Yesterday = "Yesterday";
    public const string ThisMonth = "ThisMonth";
    public const string LastMonth = "LastMonth";
    public const string ThisYear  = "ThisYear";
    public const string LastYear  = "LastYear";
    public const string Custom    = "Custom";

    /// <summary>نص الـ Tag لفترة سنة بعينها — الشكل «Y:&lt;سنة&gt;» (مثل Y:2024).</summary>
    public const string YearPrefix = "Y:";
    private const int YearsBack = 10;

    /// <summary>يملأ القائمة بالفترات الثابتة + السنوات. يحافظ على اختيار سابق (أول عنصر، غالبًا "كل الفترات"، عند أول تحميل).</summary>
    public static void Fill(ComboBox cmb, int language)
    {
        var fixedOptions = new List<(string tag, string ar, string en)>
        {
            (All,       "كل الفترات",  "All periods"),
            (Today,     "اليوم",       "Today"),
            (Yesterday, "أمس",         "Yesterday"),
            (ThisMonth, "هذا الشهر",   "This month"),
            (LastMonth, "الشهر الماضى", "Last month"),
            (ThisYear,  "هذه السنة",   "This year"),
            (LastYear,  "السنة الماضية", "Last year"),
            (Custom,    "بين تاريخين",  "Between dates")
        };

        var years = new List<(string tag, string ar, string en)>();
        var curYear = DateTime.Today.Year;
        // The list runs from the current year backwards, ten entries. For example, in 2025 it
        // covers 2025 down to 2016.
        for (int y = curYear; y > curYear - YearsBack; y--)
            years.Add(($"{YearPrefix}{y}", $"سنة {y}", $"Year {y}"));

        // The selection is restored by position, not by tag, because the list is rebuilt in the
        // same order.
        var currentIndex = cmb.SelectedIndex < 0 ? 0 : cmb.SelectedIndex;
        cmb.Items.Clear();
        foreach (var o in fixedOptions)
            cmb.Items.Add(new ComboBoxItem { Tag = o.tag, Content = language == 0 ? o.ar : o.en });
        foreach (var y in years)
            cmb.Items.Add(new ComboBoxItem { Tag = y.tag, Content = language == 0 ? y.ar : y.en });
        cmb.SelectedIndex = currentIndex;
    }

    /// <summary>
    /// If nothing is selected, or the item has no Tag, the result is treated as All.
    /// </summary>
    public static string Tag(ComboBox cmb) => (cmb.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? All;

    /// <summary>الفترة المحددة. null على جانب يعني مفتوح من ذلك الجانب. "بين تاريخين" يأخذ من DatePicker من/إلى.</summary>
    public static (DateTime? from, DateTime? to) Range(ComboBox cmb, DatePicker dpFrom, DatePicker dpTo)
    {
        var t = Tag(cmb);
        var today = DateTime.Today;
        var monthStart = new DateTime(today.Year, today.Month, 1);

        // فترة سنة بعينها (Y:2026)
        if (t.StartsWith(YearPrefix) && int.TryParse(t.AsSpan(YearPrefix.Length), out var y) && y >= 1 && y <= 9999)
            return (new DateTime(y, 1, 1), new DateTime(y, 12, 31));

        return t switch
        {
            Today     => (today, today),
            Yesterday => (today.AddDays(-1), today.AddDays(-1)),
            ThisMonth => (monthStart, monthStart.AddMonths(1).AddDays(-1)),
            LastMonth => (monthStart.AddMonths(-1), monthStart.AddDays(-1)),
            ThisYear  => (new DateTime(today.Year, 1, 1), new DateTime(today.Year, 12, 31)),
            LastYear  => (new DateTime(today.Year - 1, 1, 1), new DateTime(today.Year - 1, 12, 31)),
            Custom    => (dpFrom.SelectedDate?.Date, dpTo.SelectedDate?.Date),
            _         => (null, null)
        };
    }

    public static bool InRange(DateTime? d, (DateTime? from, DateTime? to) r)
    {
        if (r.from == null && r.to == null) return true; // مفتوحة تماماً
        if (d == null) return false;                     // محددة لكن هذا السجل بلا تاريخ
        // Only the date is compared, and both ends are inclusive. For example, 2024-03-31 23:00
        // passes when the end is 2024-03-31.
        var dd = d.Value.Date;
        if (r.from != null && dd < r.from.Value) return false;
        if (r.to != null && dd > r.to.Value) return false;
        return true;
    }

    public static string Caption((DateTime? from, DateTime? to) r, int language)
    {
        if (r.from == null && r.to == null)
            return language == 0 ? "الفترة: الكل" : "Period: All";
        // An open side is shown as "…".
        var a = r.from?.ToString("yyyy-MM-dd") ?? "…";
        var b = r.to?.ToString("yyyy-MM-dd") ?? "…";
        return language == 0 ? $"الفترة: من {a} إلى {b}" : $"Period: {a} to {b}";
    }
}

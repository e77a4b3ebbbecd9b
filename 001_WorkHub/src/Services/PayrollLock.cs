using System;
using System.Collections.Generic;
using System.Linq;
using Work_Hub.Data;
using Work_Hub.Tools;

namespace Work_Hub.Services;

/// <summary>
/// قفل الفترة: عند تفعيل المفتاح 'payroll_lock_enforce' على مستوى الشركة تصير فترات
/// الرواتب المقفولة (pay_periods.period_status = 'Closed') مقفولة: أي إضافة أو تعديل أو حذف
/// بتاريخ داخل فترة مقفولة يُرفض بتنبيه «الفترة مقفولة»، وأيام الحضور داخلها تظهر مقفولة.
/// التعديل فيها يكون بعد فك قفل الفترة من «معالجة الرواتب» (الوضع الافتراضي: OFF).
/// </summary>
public static class PayrollLock
{
    public const string Key = "payroll_lock_enforce";

    public static bool Enabled()
    {
        // Only the exact value "1" turns the lock on. A read failure counts as off.
        try { return (GridColumnLayout.GetCompany(Key) ?? "").Trim() == "1"; }
        catch { return false; }
    }

    /// <summary>
    /// Switching off writes null, not "0". Enabled treats anything other than "1" as off either
    /// way.
    /// </summary>
    public static bool Save(bool on, SyncService sync, out string err)
        => GridColumnLayout.SetCompany(Key, on ? "1" : null, sync, out err);

    public sealed class Range
    {
        public DateTime From, To;
        public string Name = "";
        /// <summary>
        /// Compares dates only. From and To are built from .Date values, so a whole To day is
        /// included.
        /// </summary>
        public bool Contains(DateTime d) => d.Date >= From && d.Date <= To;
    }

    /// <summary>فترات مقفولة من pay_periods — موسّعة بنافذة البصمة لو فيه قفلة يوم</summary>
    public static List<Range> ClosedRanges()
    {
        var list = new List<Range>();
        if (!Enabled()) return list;
        try
        {
            // Language 0 reads the Arabic name. An empty or null localized name falls back to
            // aname.
            string nameCol = App.Language == 0 ? "aname" : "ename";
            var dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT pay_year, pay_month, start_date, end_date, ISNULL(NULLIF({nameCol}, N''), aname) AS nm
                    FROM pay_periods WHERE period_status = N'Closed'");
            foreach (System.Data.DataRow r in dt.Rows)
            {
                int py = r["pay_year"] == DBNull.Value ? 0 : Convert.ToInt32(r["pay_year"]);
                int pm = r["pay_month"] == DBNull.Value ? 0 : Convert.ToInt32(r["pay_month"]);
                DateTime? f = r["start_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["start_date"]).Date;
                DateTime? t = r["end_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["end_date"]).Date;
                // A missing start_date is replaced by the whole calendar month from pay_year and
                // pay_month. Rows with no usable dates are skipped.
                if (f == null && py > 1900 && pm is >= 1 and <= 12)
                {
                    f = new DateTime(py, pm, 1);
                    t = f.Value.AddMonths(1).AddDays(-1);   // اشتقاق من السنة/الشهر عند غياب start/end
                }
                if (f != null && t != null)
                {
                    string nm = r["nm"]?.ToString() ?? $"{py}-{pm:D2}";
                    DateTime from = f.Value, to = t.Value;
                    if (py > 1900 && pm is >= 1 and <= 12)
                    {
                        try
                        {
                            // markStart is false here, so building lock ranges never stamps the
                            // cutoff start month.
                            var (wFrom, wTo) = PayrollCutoff.AttendanceWindow(py, pm, from, to);
                            // The cutoff window can only widen the stored period, never narrow it.
                            // A failure keeps the period's own dates.
                            if (wFrom.Date < from) from = wFrom.Date;
                            if (wTo.Date > to) to = wTo.Date;
                        }
                        catch { }
                    }
                    list.Add(new Range { From = from, To = to, Name = nm });
                }
            }
        }
        catch { }
        // Any query failure leaves the list empty, so no date is treated as locked.
        return list;
    }

    public static Range? Hit(DateTime from, DateTime to, List<Range>? ranges = null)
    {
        // Pass a preloaded list when checking many spans to avoid one query per call.
        ranges ??= ClosedRanges();
        // Overlap test with inclusive ends, e.g. 05-28..06-02 hits a 06-01..06-30 period. The
        // first match in query order is returned.
        return ranges.FirstOrDefault(r => from.Date <= r.To && to.Date >= r.From);
    }

    /// أيام التقويم المغطّاة بفترة مقفولة ضمن [من؛إلى]
    public static HashSet<DateTime> LockedDays(DateTime from, DateTime to)
    {
        var set = new HashSet<DateTime>();
        var ranges = ClosedRanges();
        if (ranges.Count == 0) return set;
        // Ranges are read once, not per day. from after to yields an empty set.
        for (var d = from.Date; d <= to.Date; d = d.AddDays(1))
            if (ranges.Any(r => r.Contains(d))) set.Add(d);
        return set;
    }

    /// رسالة التنبيه بالعربي أو الإنجليزي
    public static string Message(Range r, bool ar)
        => ar
            ? $"🔒 التاريخ يقع في فترة رواتب مقفلة ({r.Name}: {r.From:yyyy-MM-dd} ← {r.To:yyyy-MM-dd}).\nلا يمكن الإضافة أو التعديل أو الحذف فيها. فُكّ قفل الفترة من «معالجة الرواتب» أولاً إن لزم التعديل."
            : $"🔒 The date falls in a locked payroll period ({r.Name}: {r.From:yyyy-MM-dd} → {r.To:yyyy-MM-dd}).\nAdding, editing or deleting is not allowed there. Unlock the period from «Process Payroll» first if a change is needed.";

    /// الحراسة الموحّدة: true ⇒ مسموح؛ false ⇒ مقفول (+ تنبيه)
    public static bool Allow(DateTime date) => Allow(date, date);
    public static bool Allow(DateTime from, DateTime to)
    {
        var hit = Hit(from, to);
        if (hit == null) return true;
        // A failure to show the message still returns false, so the block holds without a UI.
        try { msgs.Show(Message(hit, App.Language == 0)); } catch { /* تحت الاختبار بدون UI */ }
        return false;
    }
}

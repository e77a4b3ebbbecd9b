/*
 * Runs the master-database migrations in batches of four, and holds the periodic attendance and
 * overtime maintenance passes that the sync cycle calls one after another: attendance repair,
 * removal of duplicate processing overtime, automatic overtime calculation, auto-approval, then
 * pricing. Each pass reads local rows through RawDb and writes them back with SQL built as text.
 * For every row it changes, it queues a matching change through QueueRecurringChange so the edit
 * reaches the server. It then logs a count and raises OnDataUpdated. The four scheduled passes
 * keep their own last-run stamps and run at most once per 10 minutes. PriceMobileOvertime skips
 * that limit when called with allSources, and reports its unpriced rows through the LastOt*
 * properties.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Work_Hub.Attendance;
using Work_Hub.Attendance.Attendance2;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Helpers;

public partial class SyncEngine : IDisposable
{
    // Runs the master migrations in batches of four. When a batch fails, each
    // statement of it is retried on its own. True if any statement succeeded.
    private async Task<bool> EnsureMasterSchemaAsync()
    {
        // Stays false only when no statement in any batch succeeded, so an empty MasterMigrations
        // array also returns false.
        bool reached = false;
        // The step of four matches the four SQL slots of ExecuteAsync; for example, 10 migrations
        // run as batches of 4, 4 and 2.
        for (int i = 0; i < MasterMigrations.Length; i += 4)
        {
            // The last chunk may hold fewer than four statements; its missing slots are sent below
            // as empty strings.
            string[] chunk = MasterMigrations.Skip(i).Take(4).ToArray();
            try
            {
                // The whole batch goes in one call; only the success flag of the returned tuple is
                // used.
                var (ok, _) = await MasterDb.ExecuteAsync(chunk[0],
                    chunk.Length > 1 ? chunk[1] : "",
                    chunk.Length > 2 ? chunk[2] : "",
                    chunk.Length > 3 ? chunk[3] : "");
                if (ok)
                {
                    reached = true;
                    continue;
                }
                // Retrying each statement alone keeps one failing statement from blocking the
                // others in its batch.
                foreach (string sql in chunk)
                {
                    var (done, _) = await MasterDb.ExecuteAsync(sql, "", "", "");
                    if (done) reached = true;
                }
            }
            catch { /* a failing batch does not stop the remaining ones */ }
        }
        // True does not mean every migration succeeded, only that at least one did.
        return reached;
    }

    // ── Attendance integrity sanitizer ────────────────────────────────────
    // Every 10 minutes, repairs three kinds of bad attendance rows locally and
    // queues each repair for sync:
    //   (1) A Mobile check-out far beyond the shift (over 16 h, or the shift
    //       length + 7 h) without a confirmed check-out note: the check-out is
    //       cleared and a note asks the accountant to enter it.
    //   (2) A check-out earlier than the check-in (overnight shift): the
    //       check-out and earlier punches move to the next day; hours are
    //       filled when missing.
    //   (3) A Manual row with check-in and check-out but zero work hours that
    //       is not Absent, OnLeave or Holiday: the hours are computed.
    // (1) and (2) scan the last 45 days, (3) the last 120 days.
    private void SanitizeAttendanceRows()
    {
        // Renders a DateTime as a quoted invariant-culture literal for the inline SQL below, or an
        // unquoted NULL when there is no value.
        string Sql(DateTime? i) => i.HasValue ? $"'{i.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}'" : "NULL";
        // Counterpart of Sql for queued changes: the same text without quotes, or CLEAR_MARKER
        // where the column becomes null.
        object Val(DateTime? ai) => ai.HasValue ? (object)ai.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                                                : CLEAR_MARKER;

        // The stamp is set before the work, so a run that throws still waits the full 10 minutes
        // before the next try.
        if ((DateTime.Now - _lastAttSanitize).TotalMinutes < 10) return;
        _lastAttSanitize = DateTime.Now;
        // These counters drive the summary log and the OnDataUpdated count at the end.
        int unmarked = 0, spans = 0, zeroed = 0;
        // One try covers all three passes, so an exception in pass (1) skips passes (2) and (3)
        // until the next run; counts made so far are still reported.
        try
        {
            // (1) Forgotten Mobile check-out.
            foreach (DataRow r in RawDb.ExecuteQuery(@"
SELECT d.emp_id, CONVERT(VARCHAR(10), d.attendance_date, 120) AS att_date
  FROM daily_attendance d
  LEFT JOIN employees e   ON e.emp_code = d.emp_id
  LEFT JOIN work_shifts s ON s.code = COALESCE(NULLIF(d.shift_id, 0), e.shift_id)
 WHERE d.attendance_date >= DATEADD(day, -45, CAST(GETDATE() AS DATE))
   AND d.check_in IS NOT NULL AND d.check_out IS NOT NULL
   AND d.check_out_method = N'Mobile'
   AND CHARINDEX(N'[Confirmed check-out]', ISNULL(d.notes, N'')) = 0   -- #116/#117: الموظف أكّد الانصراف من وردية طويلة
   AND DATEDIFF(minute, d.check_in, d.check_out) >
       CASE WHEN s.start_time IS NULL OR s.end_time IS NULL THEN 960
            ELSE (SELECT MAX(v) FROM (VALUES (960),
                    ((CASE WHEN DATEDIFF(minute, s.start_time, s.end_time) <= 0
                           THEN DATEDIFF(minute, s.start_time, s.end_time) + 1440
                           ELSE DATEDIFF(minute, s.start_time, s.end_time) END) + 420)) x(v)) END").Rows)
            {
                // The selection uses the row's shift, or the employee's shift when the row's shift
                // is 0. The limit is 960 minutes, or the shift length plus 420 when that is
                // larger. A 07:00–19:00 shift gives 720 + 420 = 1140 minutes. A 22:00–06:00 shift
                // gives −960 + 1440 = 480, plus 420 = 900, so 960 applies.
                string emp = r["emp_id"]?.ToString() ?? "";
                string att = r["att_date"]?.ToString() ?? "";
                // Employee and date form the key of both the UPDATE and the queued change, so a
                // row missing either is skipped.
                if (emp.Length == 0 || att.Length == 0) continue;
                // Only the SQL text uses empL; the queued change carries the raw emp value.
                string empL = SafeLocal(emp);
                // The UPDATE repeats the Mobile and confirmation checks, so a row edited in the
                // meantime is left alone. The note is appended and the whole field is cut to 300
                // characters.
                RawDb.ExecuteNonQuery($@"
UPDATE daily_attendance
   SET check_out = NULL, check_out_method = NULL, punch4 = NULL,
       work_hours = 0, overtime_hours = 0, early_leave_minutes = 0,
       notes = LEFT(LTRIM(ISNULL(notes, N'') + N' {ATT_NOTE_FORGOT}'), 300)
 WHERE emp_id = N'{empL}' AND attendance_date = '{att}'
   AND check_out IS NOT NULL AND check_out_method = N'Mobile'
   AND CHARINDEX(N'[Confirmed check-out]', ISNULL(notes, N'')) = 0");
                // The queued change carries the key and the cleared columns only; the appended
                // note is not part of it.
                QueueRecurringChange("daily_attendance", "UPDATE", new Dictionary<string, object?>
                {
                    ["emp_id"] = emp, ["attendance_date"] = att,
                    ["check_out"] = CLEAR_MARKER, ["check_out_method"] = CLEAR_MARKER,
                    ["punch4"] = CLEAR_MARKER, ["work_hours"] = 0,
                    ["overtime_hours"] = 0, ["early_leave_minutes"] = 0,
                });
                unmarked++;
            }

            // (2) Overnight check-out stored on the check-in day.
            foreach (DataRow r in RawDb.ExecuteQuery(@"
SELECT emp_id, CONVERT(VARCHAR(10), attendance_date, 120) AS att_date,
       check_in, check_out, punch2, punch3, punch4, ISNULL(work_hours, 0) AS work_hours
  FROM daily_attendance
 WHERE attendance_date >= DATEADD(day, -45, CAST(GETDATE() AS DATE))
   AND check_in IS NOT NULL AND check_out IS NOT NULL
   AND check_out < check_in").Rows)
            {
                // Pass (2) repeats the key checks of pass (1).
                string emp = r["emp_id"]?.ToString() ?? "";
                string att = r["att_date"]?.ToString() ?? "";
                if (emp.Length == 0 || att.Length == 0) continue;
                // A DBNull or non-DateTime value in either column skips the row.
                if (r["check_in"] is not DateTime inAt || r["check_out"] is not DateTime outAt) continue;
                // Example: check-in at 22:00 and check-out at 06:00 on the same date become a
                // check-out at 06:00 the next day, an 8-hour span.
                DateTime candOut = outAt.AddDays(1);
                if (candOut <= inAt) continue;                     // overnight span <= 0
                // Example: check-in at 08:00 and check-out at 05:00 would become a 21-hour span,
                // so the row is skipped.
                if ((candOut - inAt).TotalHours > 20) continue;    // still nonsense

                // Middle punches before the check-in belong to the next day.
                // Two equal punches at midnight are empty slots and are cleared.
                DateTime? p2 = r["punch2"] as DateTime?;
                DateTime? p3 = r["punch3"] as DateTime?;

                // Both middle punches equal and exactly at 00:00 count as empty slots and are
                // cleared.
                bool slotsInvalid = p2.HasValue && p3.HasValue && p2.Value == p3.Value && p2.Value.TimeOfDay == TimeSpan.Zero;
                // Example: check-in at 22:00 and punch2 at 01:00 on the same date move punch2 to
                // 01:00 the next day; a punch after the check-in stays.
                DateTime? p2n = slotsInvalid ? null : (p2.HasValue && p2.Value < inAt ? p2.Value.AddDays(1) : p2);
                DateTime? p3n = slotsInvalid ? null : (p3.HasValue && p3.Value < inAt ? p3.Value.AddDays(1) : p3);
                DateTime? p4 = r["punch4"] as DateTime?;
                // punch4 moves only when it equals the old check-out exactly; any other punch4 is
                // kept unchanged.
                DateTime? p4n = p4 == outAt ? candOut : p4;        // closing punch moves with the check-out
                // Hours are filled only when missing: gross minus the middle-break gap.
                decimal hours = Convert.ToDecimal(r["work_hours"]);
                // Existing positive hours are kept; only zero or missing hours are computed.
                if (hours <= 0)
                {
                    // Example: 22:00 to 06:00 the next day is 8 h; with punch2 at 01:00 and punch3
                    // at 01:30 the break is subtracted, giving 7.5 h.
                    double hrs = (candOut - inAt).TotalHours;
                    if (p2n.HasValue && p3n.HasValue && p3n.Value > p2n.Value)
                        hrs -= (p3n.Value - p2n.Value).TotalHours;
                    // A break longer than the span clamps the hours to 0 instead of going
                    // negative.
                    hours = Math.Round((decimal)Math.Max(0, hrs), 2);
                }

                string empL = SafeLocal(emp);
                // Invariant culture keeps a dot as the decimal separator inside the SQL.
                string hoursSql = hours.ToString(CultureInfo.InvariantCulture);
                // The WHERE keeps check_out < check_in, so a row already moved by an earlier run
                // or another writer is not shifted again.
                RawDb.ExecuteNonQuery($@"
UPDATE daily_attendance
   SET check_out = {Sql(candOut)}, punch2 = {Sql(p2n)}, punch3 = {Sql(p3n)}, punch4 = {Sql(p4n)},
       work_hours = {hoursSql}
 WHERE emp_id = N'{empL}' AND attendance_date = '{att}' AND check_out < check_in");
                // Val turns cleared punches into CLEAR_MARKER, so emptied midnight slots are
                // cleared in the queued change too.
                QueueRecurringChange("daily_attendance", "UPDATE", new Dictionary<string, object?>
                {
                    ["emp_id"] = emp, ["attendance_date"] = att,
                    ["check_out"] = Val(candOut), ["punch2"] = Val(p2n), ["punch3"] = Val(p3n),
                    ["punch4"] = Val(p4n), ["work_hours"] = hours,
                });
                spans++;
            }

            // (3) Manual entry with check-in and check-out but zero hours;
            //     the hours are computed minus the middle-break gap.
            foreach (DataRow r in RawDb.ExecuteQuery(@"
SELECT emp_id, CONVERT(VARCHAR(10), attendance_date, 120) AS att_date,
       check_in, check_out, punch2, punch3
  FROM daily_attendance
 WHERE attendance_date >= DATEADD(day, -120, CAST(GETDATE() AS DATE))
   AND check_in IS NOT NULL AND check_out IS NOT NULL
   AND check_out > check_in
   AND DATEDIFF(minute, check_in, check_out) <= 1200
   AND check_in_method = N'Manual'
   AND ISNULL(work_hours, 0) = 0
   AND ISNULL(status, N'Present') NOT IN (N'Absent', N'OnLeave', N'Holiday')").Rows)
            {
                // The selection caps the span at 1200 minutes (20 h), the same cap as pass (2),
                // and skips Absent, OnLeave and Holiday rows; a null status counts as Present.
                string emp = r["emp_id"]?.ToString() ?? "";
                string att = r["att_date"]?.ToString() ?? "";
                if (emp.Length == 0 || att.Length == 0) continue;
                if (r["check_in"] is not DateTime inAt || r["check_out"] is not DateTime outAt) continue;
                DateTime? p2 = r["punch2"] as DateTime?;
                DateTime? p3 = r["punch3"] as DateTime?;
                // Example: 08:00 to 17:00 with punch2 at 12:00 and punch3 at 13:00 gives 9 − 1 = 8
                // h.
                double hrs = (outAt - inAt).TotalHours;
                if (p2.HasValue && p3.HasValue && p3.Value > p2.Value)
                    hrs -= (p3.Value - p2.Value).TotalHours;
                decimal hours = Math.Round((decimal)Math.Max(0, hrs), 2);
                // When the break equals or exceeds the span, the hours stay 0 and the row is
                // selected again on the next run.
                if (hours <= 0) continue;
                string hoursSql = hours.ToString(CultureInfo.InvariantCulture);
                // The UPDATE repeats the Manual and zero-hours checks; the change is queued below
                // only when a row was actually updated.
                int n = RawDb.ExecuteNonQuery($@"
UPDATE daily_attendance SET work_hours = {hoursSql}
 WHERE emp_id = N'{SafeLocal(emp)}' AND attendance_date = '{att}'
   AND check_in_method = N'Manual' AND ISNULL(work_hours, 0) = 0");
                if (n > 0)
                {
                    QueueRecurringChange("daily_attendance", "UPDATE", new Dictionary<string, object?>
                    {
                        ["emp_id"] = emp, ["attendance_date"] = att, ["work_hours"] = hours,
                    });
                    zeroed++;
                }
            }
        }
        catch (Exception ex) { LogSync("AttSanitize", Trim(ex.Message), "ERROR"); }

        // Logging and the event happen only when at least one repair was counted; OnDataUpdated
        // receives the total of the three counts.
        if (unmarked + spans + zeroed > 0)
        {
            LogSync("AttSanitize", $"تصحيح الحضور: انصراف منسىّ فُرِّغ {unmarked} · انصراف ليلى نُقل لليوم التالى {spans} · ساعات إدخال يدوى حُسبت {zeroed}", "INFO");
            OnDataUpdated?.Invoke("daily_attendance", unmarked + spans + zeroed);
        }
    }

    // ── مسح إضافى المعالجة المكرَّر ─────────────────────────────────────
    // Every 10 minutes, deletes overtime rows created by the processing page
    // that duplicate another one for the same employee and day (kept in order:
    // applied to payroll, approved, newest), and processing rows for a day that
    // already has a manual entry. Rows applied to payroll are never deleted.
    private void DedupeProcessingOvertime()
    {
        // Same 10-minute throttle as the attendance pass, with its own stamp.
        if ((DateTime.Now - _lastOtDedupe).TotalMinutes < 10) return;
        _lastOtDedupe = DateTime.Now;
        // Nothing is deleted in read-only mode.
        if (ReadOnlyGate.Enabled) return;
        int removed = 0;
        try
        {
            // Rows written by the processing page, recognised by their reason text.
            string keepRe = "(reason LIKE N'%معالجة تلقائية%' OR reason LIKE N'Auto-processed%' " +
                "OR reason LIKE N'ترحيل من شاشة المعالجة%' OR reason LIKE N'Posted from processing page%')";
            // Rows are ranked per employee and calendar day: applied to payroll first, then
            // Approved, then the highest Id. Rank 1 is kept and the rest are deleted unless
            // applied. Example: Id 10 Approved, Ids 11 and 12 Pending ranks as 10, 12, 11, so 11
            // and 12 go. Flags are compared as lowercase text, so both 1 and 'true' count.
            var diag = RawDb.ExecuteQuery($@"
;WITH p AS (
    SELECT Id, ot_code,
           CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), applied_to_payroll)), '0') IN ('1','true') THEN 1 ELSE 0 END AS applied,
           ROW_NUMBER() OVER (
               PARTITION BY emp_id, CAST(ot_date AS DATE)
               ORDER BY CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), applied_to_payroll)), '0') IN ('1','true') THEN 0 ELSE 1 END,
                        CASE WHEN ISNULL(status, N'') = N'Approved' THEN 0 ELSE 1 END,
                        Id DESC) AS rn
      FROM overtime_entries
     WHERE {keepRe}
       AND ISNULL(status, N'') <> N'Rejected'
       AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
       AND ot_date >= DATEADD(DAY, -120, CAST(GETDATE() AS DATE))
       AND ot_code IS NOT NULL AND LTRIM(RTRIM(ot_code)) <> ''
)
SELECT Id, ot_code FROM p WHERE rn > 1 AND applied = 0");
            // Plus processing rows for a day that already has a manual entry.
            var diag2 = RawDb.ExecuteQuery($@"
SELECT p.Id, p.ot_code
  FROM overtime_entries p
 WHERE {keepRe}
   AND ISNULL(LOWER(CONVERT(VARCHAR(10), p.applied_to_payroll)), '0') NOT IN ('1','true')
   AND ISNULL(LOWER(CONVERT(VARCHAR(10), p.is_deleted)), '0') NOT IN ('1','true')
   AND p.ot_date >= DATEADD(DAY, -120, CAST(GETDATE() AS DATE))
   AND p.ot_code IS NOT NULL AND LTRIM(RTRIM(p.ot_code)) <> ''
   AND {AttendanceProcessingPage.ManualOtExistsSql("p.emp_id", "CAST(p.ot_date AS DATE)")}");
            // When an Id appears in both sets, its second DELETE finds nothing and is not counted.
            diag.Merge(diag2);
            foreach (DataRow r in diag.Rows)
            {
                string code = r["ot_code"]?.ToString()?.Trim() ?? "";
                long id = Convert.ToInt64(r["Id"]);
                // Rows with a blank code are skipped even though both queries already exclude
                // them.
                if (code.Length == 0) continue;
                // Delete by Id, never a row applied to payroll.
                if (RawDb.ExecuteNonQuery($@"
DELETE FROM overtime_entries
 WHERE Id = {id}
   AND ISNULL(LOWER(CONVERT(VARCHAR(10), applied_to_payroll)), '0') NOT IN ('1','true')") > 0)
                {
                    removed++;
                    // The deletion is synced only when no row with this code remains.
                    bool stillExists = RawDb.ExecuteQuery($"SELECT TOP 1 1 FROM overtime_entries WHERE ot_code = N'{SafeLocal(code)}'").Rows.Count > 0;
                    // Several rows can share one ot_code, and the queued DELETE identifies rows by
                    // code alone. So it is queued only after the last local row with that code is
                    // gone.
                    if (!stillExists)
                        QueueRecurringChange("overtime_entries", "DELETE", new Dictionary<string, object?>
                        {
                            ["ot_code"] = code,
                        });
                }
            }
        }
        catch (Exception ex) { LogSync("OtDedupe", Trim(ex.Message), "ERROR"); }
        if (removed > 0)
        {
            LogSync("OtDedupe", $"حذف إضافى معالجة مكرَّر: {removed}", "INFO");
            // OnDataUpdated receives the number of rows deleted locally, not the number of changes
            // queued.
            OnDataUpdated?.Invoke("overtime_entries", removed);
        }
    }

    /// <summary>
    /// Every 10 minutes, approves up to 500 pending overtime rows whose type has
    /// an active rule that needs no approval.
    /// </summary>
    private void AutoApproveOvertime()
    {
        // Same 10-minute throttle, with its own stamp.
        if ((DateTime.Now - _lastOtAutoApprove).TotalMinutes < 10) return;
        _lastOtAutoApprove = DateTime.Now;
        int n = 0;
        try
        {
            // A null status counts as Pending and a blank ot_type as Normal. A null
            // requires_approval counts as requiring approval, and a null is_active as active. TOP
            // 500 caps one run; the remainder is handled on later runs.
            var pending = RawDb.ExecuteQuery(@"
SELECT TOP 500 oe.ot_code
  FROM overtime_entries oe
 WHERE ISNULL(oe.status, N'Pending') = N'Pending'
   AND oe.ot_code IS NOT NULL
   AND EXISTS (SELECT 1 FROM overtime_rules r
                WHERE r.ot_type = ISNULL(NULLIF(oe.ot_type, N''), N'Normal')
                  AND ISNULL(LOWER(CONVERT(VARCHAR(10), r.requires_approval)), '1') NOT IN ('1','true')
                  AND ISNULL(LOWER(CONVERT(VARCHAR(10), r.is_active)), '1') IN ('1','true'))");
            // One timestamp for the whole run, written both locally and in each queued change, so
            // both sides hold the same text.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            foreach (DataRow r in pending.Rows)
            {
                string code = r["ot_code"]?.ToString() ?? "";
                if (code.Length == 0) continue;
                // The WHERE repeats the Pending check, so a row approved or rejected since the
                // SELECT is not touched and not queued.
                int u = RawDb.ExecuteNonQuery($@"
UPDATE overtime_entries
   SET status = N'Approved', approval_date = '{now}'
 WHERE ot_code = N'{SafeLocal(code)}' AND ISNULL(status, N'Pending') = N'Pending'");
                if (u > 0)
                {
                    QueueRecurringChange("overtime_entries", "UPDATE", new Dictionary<string, object?>
                    {
                        ["ot_code"] = code, ["status"] = "Approved", ["approval_date"] = now,
                    });
                    n++;
                }
            }
        }
        catch (Exception ex) { LogSync("OtAutoApprove", Trim(ex.Message), "ERROR"); }
        if (n > 0)
        {
            LogSync("OtAutoApprove", $"اعتماد تلقائى لإضافى لا يحتاج موافقة: {n}", "INFO");
            OnDataUpdated?.Invoke("overtime_entries", n);
        }
    }

    // ── حساب الإضافي تلقائيا ─────────────────────────────────
    // Every 10 minutes, when automatic overtime is enabled, processes overtime
    // from the start of the previous month up to yesterday.
    private void AutoCalculateOvertime()
    {
        if ((DateTime.Now - _lastOtAutoCalc).TotalMinutes < 10) return;
        _lastOtAutoCalc = DateTime.Now;
        try
        {
            // The setting is checked after the stamp is set, so turning it on takes effect within
            // the next 10 minutes.
            if (!OvertimeSettings.AutoEnabled) return;
            int n;
            DateTime today = DateTime.Today;
            // Example: on day 15 of a month, first is day 1 of that month, last is day 1 of the
            // previous month, and the range runs up to day 14 of the current month.
            DateTime first = new DateTime(today.Year, today.Month, 1);
            DateTime last = first.AddMonths(-1); // بداية الشهر السابق
            DateTime from = today;
            // The range always ends yesterday, so today's attendance is not processed.
            n = AutoOvertimeProcessor.Run(last, from.AddDays(-1));
            if (n > 0)
            {
                LogSync("OtAutoCalc", $"حساب إضافى تلقائى: {n} صف", "INFO");
                OnDataUpdated?.Invoke("overtime_entries", n);
            }
        }
        catch (Exception ex) { LogSync("OtAutoCalc", Trim(ex.Message), "ERROR"); }
    }

    // Results of the last pricing pass.
    internal int LastOtUnpricedRows { get; private set; }
    /// <summary>
    /// The number of distinct employees among unpriced rows; it is set after the loop, even when an
    /// exception ended it.
    /// </summary>
    internal int LastOtUnpricedEmps { get; private set; }
    /// <summary>
    /// True when at least one unpriced row had a basic salary but no daily shift hours.
    /// </summary>
    internal bool LastOtNoDailyHours { get; private set; }
    /// <summary>
    /// True when at least one unpriced row had no basic salary; both flags can be set by different
    /// rows.
    /// </summary>
    internal bool LastOtNoBasic { get; private set; }

    /// <summary>
    /// Prices overtime rows without a rate or amount that are not applied to
    /// payroll and not rejected. By default only mobile entries (OTM-), at most
    /// every 10 minutes; with allSources every source, optionally limited to a
    /// date range. Hourly rate: the employee's own rate, else the fixed rate from
    /// the regional settings, else basic salary / 30 / daily shift hours.
    /// </summary>
    internal int PriceMobileOvertime(bool allSources = false, string? dateFrom = null, string? dateTo = null)
    {
        // The throttle applies only in the default mode; allSources calls always run and leave
        // _lastOtPricing unchanged.
        if (!allSources)
        {
            var e = DateTime.Now - _lastOtPricing;
            if (e.TotalMinutes < 10) return 0;
            _lastOtPricing = DateTime.Now;
        }
        // The default mode selects only codes starting with OTM-.
        string sourcePred = allSources ? "1 = 1" : "oe.ot_code LIKE N'OTM-%'";
        // The date filter applies only with allSources and both ends given; dateTo is inclusive
        // through the "< next day" bound.
        string datePred = allSources && !string.IsNullOrEmpty(dateFrom) && !string.IsNullOrEmpty(dateTo)
            ? $"oe.ot_date >= '{SafeLocal(dateFrom)}' AND oe.ot_date < DATEADD(DAY, 1, '{SafeLocal(dateTo)}')"
            : "1 = 1";
        // The results are reset on every call that passes the throttle, so they describe this call
        // only, including the early return when nothing matches.
        int fixedN = 0;
        LastOtUnpricedRows = 0;
        LastOtUnpricedEmps = 0;
        LastOtNoDailyHours = false;
        LastOtNoBasic = false;
        LastOtPricingError = "";
        var unpricedEmps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            // At most 200 rows in the default mode, 20000 with allSources. The basic salary is the
            // sum of the active type-1 allowances, else the current nonzero employee_salaries
            // basic, else the employees basic, else 0. Rows missing a rate or an amount are chosen
            // when their hours exceed 0.
            DataTable src = RawDb.ExecuteQuery($@"
SELECT TOP {(allSources ? 20000 : 200)} oe.ot_code, oe.emp_id, ISNULL(oe.total_hours, 0) AS hrs,
       ISNULL(NULLIF(oe.ot_type, N''), N'Normal') AS ot_type,
       -- نفس أولوية الأساسى فى المسير: بدل نوع 1 ← employee_salaries ← employees
       ISNULL(NULLIF((SELECT SUM(ea.amount) FROM employee_allowances ea
                       WHERE ea.emp_id = oe.emp_id AND ea.allowance_type_id = 1
                         AND ISNULL(ea.is_active, 1) = 1 AND ISNULL(ea.is_deleted, 0) = 0), 0),
              ISNULL(NULLIF(es.basic_salary, 0), ISNULL(e.basic_salary, 0))) AS basic_salary,
       ws.start_time, ws.end_time, ISNULL(ws.break_duration_min, 0) AS break_min
  FROM overtime_entries oe
  LEFT JOIN employees e   ON e.emp_code = oe.emp_id
  LEFT JOIN employee_salaries es ON es.emp_id = oe.emp_id AND es.is_current = 1
  LEFT JOIN work_shifts ws ON ws.code = e.shift_id
 WHERE {sourcePred} AND {datePred}
   AND ISNULL(oe.applied_to_payroll, 0) = 0
   AND ISNULL(oe.status, N'Pending') <> N'Rejected'
   AND (oe.ot_amount IS NULL OR ISNULL(oe.hourly_rate, 0) = 0 OR ISNULL(oe.ot_amount, 0) = 0)
   AND ISNULL(oe.total_hours, 0) > 0");
            // Returning here skips OnDataUpdated and leaves LastOtUnpricedEmps at 0.
            if (src.Rows.Count == 0) return 0;

            bool fixedMethod = false;
            decimal fixedRate = 0m;
            try
            {
                DataTable rs = RawDb.ExecuteQuery("SELECT TOP 1 ISNULL(ot_rate_method, 'calculated') AS method,\n                                                                  ISNULL(ot_fixed_rate, 0) AS rate FROM regional_settings");
                if (rs.Rows.Count > 0)
                {
                    // Only a method equal to "fixed", case-insensitive, selects the fixed rate; a
                    // missing settings row leaves the calculated method.
                    fixedMethod = (rs.Rows[0]["method"]?.ToString() ?? "").Trim().Equals("fixed", StringComparison.OrdinalIgnoreCase);
                    fixedRate = Convert.ToDecimal(rs.Rows[0]["rate"]);
                }
            }
            catch { /* no settings: the rate is calculated */ }

            // Employee codes are trimmed and blank ones skipped; a repeated code keeps the last
            // value read.
            var empRate = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (DataRow er in RawDb.ExecuteQuery("SELECT emp_code, ISNULL(hourly_rate, 0) AS hr FROM employees").Rows)
                {
                    string c = er["emp_code"]?.ToString()?.Trim() ?? "";
                    if (c.Length > 0) empRate[c] = Convert.ToDecimal(er["hr"]);
                }
            }
            catch { /* no per-employee rates */ }

            Dictionary<string, decimal> mult = new(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (DataRow rr in RawDb.ExecuteQuery("SELECT ot_type, multiplier FROM overtime_rules\n                        WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')").Rows)
                {
                    string t = rr["ot_type"]?.ToString()?.Trim() ?? "";
                    // The first active rule read for a type wins, and a null multiplier is
                    // ignored, so that type falls back to the default.
                    if (t.Length > 0 && rr["multiplier"] != DBNull.Value && !mult.ContainsKey(t))
                        mult[t] = Convert.ToDecimal(rr["multiplier"]);
                }
            }
            catch { /* no rules: the default multiplier applies */ }

            foreach (DataRow r in src.Rows)
            {
                string code = r["ot_code"]?.ToString() ?? "";
                // emp is trimmed so it matches the trimmed keys of empRate.
                string emp = r["emp_id"]?.ToString()?.Trim() ?? "";
                if (code.Length == 0) continue;

                decimal hrs = Convert.ToDecimal(r["hrs"]);
                string otType = r["ot_type"]?.ToString()?.Trim() ?? "Normal";

                // Daily hours from the employee's shift, less the break.
                decimal dailyHours = 0m;
                if (r["start_time"] is TimeSpan s && r["end_time"] is TimeSpan e)
                {
                    // Example: 22:00 to 06:00 gives −16 h, plus 24 = 8 h; a 60-minute break leaves
                    // 7 h. If the break is as long as the shift, the gross hours are used.
                    TimeSpan span = e - s;
                    if (span.TotalHours < 0) span = span.Add(TimeSpan.FromHours(24));
                    decimal gross = (decimal)span.TotalHours;
                    decimal brk = Convert.ToInt32(r["break_min"]) / 60m;
                    decimal net = gross - brk;
                    dailyHours = net > 0 ? net : gross;
                }
                dailyHours = StandardHours.Apply(dailyHours);

                decimal basic = Convert.ToDecimal(r["basic_salary"]);
                decimal hourly = 0m;
                // Example: with no own or fixed rate, a basic of 3000 and 8 daily hours give 3000
                // / 30 / 8 = 12.5 per hour.
                if (empRate.TryGetValue(emp, out decimal rate) && rate > 0) hourly = rate;
                else if (fixedMethod && fixedRate > 0) hourly = fixedRate;
                else if (basic > 0 && dailyHours > 0) hourly = Math.Round(basic / 30m / dailyHours, 4);
                // An unpriced row sets only one flag, and NoBasic takes precedence; the row stays
                // unpriced and is selected again on later calls.
                if (hourly <= 0)
                {
                    LastOtUnpricedRows++;
                    unpricedEmps.Add(emp);
                    if (basic <= 0) LastOtNoBasic = true;
                    else if (dailyHours <= 0) LastOtNoDailyHours = true;
                    continue;
                }

                // Without an active rule for the type the multiplier is 1.5.
                decimal multi = mult.TryGetValue(otType, out decimal m) ? m : 1.5m;
                // Example: 2 h × 1.5 × 12.5 = 37.50.
                decimal amount = Math.Round(hrs * multi * hourly, 2);
                CultureInfo ci = CultureInfo.InvariantCulture;
                // Every row with this code that is not applied to payroll is updated, and the
                // change is queued only when at least one was.
                int n = RawDb.ExecuteNonQuery($@"
UPDATE overtime_entries
   SET hourly_rate = {hourly.ToString(ci)}, multiplier = {multi.ToString(ci)}, ot_amount = {amount.ToString(ci)}
 WHERE ot_code = N'{SafeLocal(code)}' AND ISNULL(applied_to_payroll, 0) = 0");
                if (n > 0)
                {
                    QueueRecurringChange("overtime_entries", "UPDATE", new Dictionary<string, object?>
                    {
                        ["ot_code"] = code,
                        ["hourly_rate"] = hourly,
                        ["multiplier"] = multi,
                        ["ot_amount"] = amount,
                    });
                    fixedN++;
                }
            }
        }
        catch (Exception ex) { LastOtPricingError = ex.Message; LogSync("OtMobilePricing", Trim(ex.Message), "ERROR"); }

        // Set outside the try, so the count also holds after an exception.
        LastOtUnpricedEmps = unpricedEmps.Count;
        if (fixedN > 0)
        {
            LogSync("OtMobilePricing", $"تسعير إضافى غير مسعَّر: {fixedN}", "INFO");
            OnDataUpdated?.Invoke("overtime_entries", fixedN);
        }
        // The count of codes priced in this call; 0 also when the throttle or the empty query
        // returned early.
        return fixedN;
    }
}

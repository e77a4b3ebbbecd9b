using System;
using System.Collections.Generic;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// "راحة بين الغياب" — a non-working day on which the employee has no trace at all
    /// (free day) counts in the absence number if the SAME employee was unjustifiably
    /// absent on the nearest working day BEFORE and AFTER it, both inside the window.
    /// <list type="bullet">
    ///   <item>"unjustifiably absent" ≡ a real <c>absences</c> row that is not excused,
    ///         OR a <c>daily_attendance</c> "Absent" mark with a SHEET reason unless an approved
    ///         leave request or a present status covers the day, OR — with no attendance
    ///         machine — a day without any <c>daily_attendance</c> row.</item>
    ///   <item>Approved leave requests, present marks, sheet V/E marks and filed
    ///         leave info do NOT count as absences — those days are justified.</item>
    /// </list>
    /// </summary>
    public sealed class RestBetweenAbsences
    {
        // ── per-emp day sets, loaded once per window ──────────────────────────
        private readonly HashSet<(string, DateTime)> _abs = new HashSet<(string, DateTime)>();
        private readonly HashSet<(string, DateTime)> _present = new HashSet<(string, DateTime)>();
        private readonly HashSet<(string, DateTime)> _sheetAbs = new HashSet<(string, DateTime)>();   // Absent + SHEET reason
        private readonly HashSet<(string, DateTime)> _sheetLv = new HashSet<(string, DateTime)>();    // Sheet:V / Sheet:E
        private readonly HashSet<(string, DateTime)> _anyAtt = new HashSet<(string, DateTime)>();     // any daily_attendance row
        private readonly Dictionary<string, List<(DateTime, DateTime)>> _leave
            = new Dictionary<string, List<(DateTime, DateTime)>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<(DateTime, DateTime)>> _info
            = new Dictionary<string, List<(DateTime, DateTime)>>(StringComparer.OrdinalIgnoreCase);

        private DateTime _from, _to;

        private static string Up(object o) => (o?.ToString() ?? "").Trim().ToUpperInvariant();
        /// <summary>
        /// Values are cut to the date so that set lookups match on day alone.
        /// </summary>
        private static DateTime? Dt(object o) => o == null || o == DBNull.Value
            ? (DateTime?)null : Convert.ToDateTime(o, System.Globalization.CultureInfo.InvariantCulture).Date;

        public static bool Enabled()
        {
            try
            {
                // Only the newest regional_settings row is read. Only '1' or 'true' enable the
                // rule, and NULL means off.
                return DatabaseHelper.ExecuteScalar<int>(
                    @"SELECT TOP 1 CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), rest_between_absences)), '0') IN ('1','true') THEN 1 ELSE 0 END
                                                           FROM regional_settings ORDER BY Id DESC") == 1;
            }
            catch { return false; }
        }

        /// <summary>
        /// lrEnd is inserted into the SQL as an expression giving a leave request's end date. Date
        /// ranges are loaded when they overlap the window, not only when they lie inside it.
        /// </summary>
        public static RestBetweenAbsences Load(DateTime from, DateTime to, string lrEnd, bool hasLeaveInfo)
        {
            string f = from.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            string t = to.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var x = new RestBetweenAbsences { _from = from.Date, _to = to.Date };

            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $@"SELECT emp_id, CAST(absence_date AS DATE) AS d FROM absences
                        WHERE is_excused = 0 AND CAST(absence_date AS DATE) BETWEEN '{f}' AND '{t}'").Rows)
            { var d = Dt(r["d"]); if (d.HasValue) x._abs.Add((Up(r["emp_id"]), d.Value)); }

            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $@"SELECT lr.emp_id, CAST(lr.start_date AS DATE) AS s, {lrEnd} AS e FROM leave_requests lr
                        WHERE lr.status = N'Approved' AND lr.start_date IS NOT NULL AND CAST(lr.start_date AS DATE) <= '{t}' AND {lrEnd} >= '{f}'").Rows)
                Add(x._leave, r["emp_id"], r["s"], r["e"]);

            if (hasLeaveInfo)
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $@"SELECT emp_code, CAST(leave_from AS DATE) AS s, CAST(leave_to AS DATE) AS e FROM employee_leave_info
                            WHERE leave_from IS NOT NULL AND leave_to IS NOT NULL AND CAST(leave_from AS DATE) <= '{t}' AND CAST(leave_to AS DATE) >= '{f}'").Rows)
                    Add(x._info, r["emp_code"], r["s"], r["e"]);

            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $@"SELECT emp_id, CAST(attendance_date AS DATE) AS d, ISNULL(status, N'') AS st, ISNULL(manual_reason, N'') AS mr
                        FROM daily_attendance WHERE CAST(attendance_date AS DATE) BETWEEN '{f}' AND '{t}'").Rows)
            {
                var d = Dt(r["d"]); if (!d.HasValue) continue;
                var day = (Up(r["emp_id"]), d.Value);
                string st = (r["st"]?.ToString() ?? "").Trim();
                string mr = (r["mr"]?.ToString() ?? "").Trim();
                x._anyAtt.Add(day);
                if (st == "Present" || st == "Late" || st == "EarlyLeave") x._present.Add(day);
                // Any reason starting with "SHEET" marks a sheet absence, but only when the status
                // is "Absent". One row can land in several sets.
                if (st == "Absent" && mr.StartsWith("SHEET", StringComparison.OrdinalIgnoreCase)) x._sheetAbs.Add(day);
                if (mr.Equals("SHEET:V", StringComparison.OrdinalIgnoreCase) || mr.Equals("SHEET:E", StringComparison.OrdinalIgnoreCase)) x._sheetLv.Add(day);
            }
            return x;
        }

        private static void Add(Dictionary<string, List<(DateTime, DateTime)>> d, object emp, object s, object e)
        {
            // Ranges with a missing start or end are dropped rather than treated as open-ended.
            var a = Dt(s); var b = Dt(e); if (a == null || b == null) return;
            string k = Up(emp);
            if (!d.TryGetValue(k, out var l)) d[k] = l = new List<(DateTime, DateTime)>();
            l.Add((a.Value, b.Value));
        }

        private static bool In(Dictionary<string, List<(DateTime, DateTime)>> d, string emp, DateTime day)
        {
            if (!d.TryGetValue(emp, out var l)) return false;
            foreach (var (a, b) in l) if (day >= a && day <= b) return true;
            return false;
        }

        /// <summary>Unjustifiably-absent day for <paramref name="e"/> (upper-case): real absence, or
        /// sheet absence mark not covered by an approved leave request or a present status, or — with
        /// no attendance machine — no attendance row at all. Justification corrections (filed leave,
        /// leave_requests, present marks, sheet V/E) do NOT make it absent.</summary>
        private bool Absent(string e, DateTime d, bool noAttAbsent)
        {
            var k = (e, d);
            if (_abs.Contains(k)) return true;
            // Order matters: a real unexcused absence wins over any leave, but an approved leave
            // request or a present mark clears a sheet absence. Filed leave info is checked only
            // after the sheet absence, so it never clears a sheet "Absent" mark.
            if (In(_leave, e, d) || _present.Contains(k)) return false;
            if (_sheetAbs.Contains(k)) return true;
            if (_sheetLv.Contains(k) || In(_info, e, d)) return false;
            // Only with noAttAbsent does a day with no daily_attendance row at all count as
            // absent. A row with any status prevents this.
            return noAttAbsent && !_anyAtt.Contains(k);
        }

        /// <summary>Day without any trace for the employee: neither absent, present, sheet-marked
        /// nor covered by a leave request or filed leave info.</summary>
        private bool Free(string e, DateTime d)
        {
            var k = (e, d);
            // _anyAtt is not checked here, so a day whose only trace is an attendance row with
            // some other status still counts as free.
            return !_abs.Contains(k) && !_present.Contains(k) && !_sheetAbs.Contains(k)
                && !_sheetLv.Contains(k) && !In(_leave, e, d) && !In(_info, e, d);
        }

        /// <summary>Rest-between-absences count for one employee over the loaded window.
        /// <paramref name="isWorkday"/>: workday predicate per employee and day.
        /// Candidate = free day that is not a workday.</summary>
        public int Count(string empCode, Func<string, DateTime, bool> isWorkday, DateTime hire, DateTime term, bool noAttAbsent)
        {
            string e = Up(empCode);
            // The window is clipped to hire..term. If term falls before hire or the window start,
            // the loop never runs and the result is 0.
            DateTime from = hire > _from ? hire.Date : _from;
            DateTime to = term < _to ? term.Date : _to;
            // Capping at yesterday also stops a rest day from counting while its next working day
            // is still unfinished.
            var lastFinished = DateTime.Today.AddDays(-1); // today never confirms an absent day
            if (lastFinished < to) to = lastFinished;

            int count = 0;
            for (DateTime d = from; d <= to; d = d.AddDays(1))
            {
                // isWorkday receives empCode as passed, while the day sets use the upper-cased key
                // e.
                if (isWorkday(empCode, d)) continue;          // working day — not a rest day
                if (!Free(e, d)) continue;                    // absent / present / leave day

                // nearest working day before and after the rest day
                var start = d.AddDays(-1);
                while (start >= from && !isWorkday(empCode, start)) start = start.AddDays(-1);
                var end = d.AddDays(1);
                while (end <= to && !isWorkday(empCode, end)) end = end.AddDays(1);
                // Both neighbours must fall inside the clipped window. A rest day at either edge
                // is skipped, not counted. Example: Fri and Sat are non-working and Thu and Sun
                // are absent. Fri and Sat each count, giving 2.
                if (start < from || end > to) continue;

                if (Absent(e, start, noAttAbsent) && Absent(e, end, noAttAbsent))
                    count++;
            }
            return count;
        }
    }
}

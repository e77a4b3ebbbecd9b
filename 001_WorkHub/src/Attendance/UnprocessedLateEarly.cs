/*
 * Recomputes late arrivals or early departures for a date range directly from daily attendance
 * punches. Load first reads shift times with their grace minutes, each employee's schedule and
 * daily shift, weekly off-day flags and approved permissions into in-memory maps. It then queries
 * punches not yet recorded in the processed table. For each punch it resolves the off day and the
 * shift, skips excused or non-working days, and measures minutes beyond grace. InSeverity narrows
 * results by a minutes range, and Marker supplies the text that labels them as unprocessed.
 */
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Attendance;

/// <summary>
/// Calculates late arrivals and early departures straight from the punches — for a date
/// range, regardless of whether «معالجة بيانات الحضور» has been run. Mirrors the
/// stored-procedure logic (grace + schedule/override) so the numbers line up.
/// </summary>
public static class UnprocessedLateEarly
{
    /// <summary>
    /// Ordered to match DayOfWeek, where Sunday is 0, so (int)date.DayOfWeek indexes these columns
    /// and every seven-slot array built from them.
    /// </summary>
    private static readonly string[] DayCols =
        { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };

    /// <summary>
    /// Minutes holds the full raw lateness or earliness, grace included, and is always above the
    /// shift's grace because smaller values are dropped.
    /// </summary>
    public sealed class Row
    {
        public string EmpCode = "", EmpName = "", DeptName = "", SubName = "";
        public int? SubId;
        public DateTime Date;
        public DateTime Punch;
        public TimeSpan ShiftTime;
        public int Minutes;
    }

    /// <summary>
    /// early compares check-out with shift end; otherwise check-in is compared with shift start. A
    /// deptId of 0 or less, or an empty subsidiaryId, applies no filter. Any exception returns the
    /// rows collected so far, possibly none.
    /// </summary>
    public static List<Row> Load(bool early, DateTime from, DateTime to, int deptId, string subsidiaryId, bool hasSubCol, int lang)
    {
        var rows = new List<Row>();
        try
        {
            // shifts: code → (start, end, graceIn, graceOut)
            var shifts = new Dictionary<int, (TimeSpan s, TimeSpan e, int gi, int go)>();
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                         "SELECT code, start_time, end_time, ISNULL(grace_in_min,0) AS gi, ISNULL(grace_out_min,0) AS go2 FROM work_shifts").Rows)
            {
                // Shifts lacking a code or either time are left out, so days resolving to them
                // produce no row.
                if (r["code"] == DBNull.Value || r["start_time"] == DBNull.Value || r["end_time"] == DBNull.Value) continue;
                try { shifts[Convert.ToInt32(r["code"])] = ((TimeSpan)r["start_time"], (TimeSpan)r["end_time"], Convert.ToInt32(r["gi"]), Convert.ToInt32(r["go2"])); }
                catch { /* malformed shift row — skip */ }
            }

            // employee → (scheduleId, dailyShiftId)
            var empMap = new Dictionary<string, (int sched, int shift)>(StringComparer.OrdinalIgnoreCase);
            // Probed first so the employee query still runs without a schedule_id column; every
            // employee then gets schedule 0, meaning none.
            bool hasSched = DatabaseHelper.ExecuteQuery(
                "SELECT TOP 1 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='schedule_id'").Rows.Count > 0;
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                         "SELECT emp_code, " + (hasSched ? "ISNULL(schedule_id,0)" : "0") + " AS sched, ISNULL(shift_id,0) AS shift FROM employees").Rows)
            {
                var k = r["emp_code"]?.ToString()?.Trim() ?? ""; if (k.Length == 0) continue;
                // A failed parse leaves 0, which the resolution below treats as no schedule or no
                // shift.
                int.TryParse(r["sched"]?.ToString(), out var sc);
                int.TryParse(r["shift"]?.ToString(), out var sf);
                empMap[k] = (sc, sf);
            }

            // schedule → day[0..6] = (shift, off)
            var schedDays = new Dictionary<int, (int[] shift, bool[] off)>();
            // If this read fails, no schedule contributes off days or weekday shifts, and only the
            // attendance row's shift and the daily shift remain.
            try
            {
                var cols = string.Join(", ", DayCols.Select(d => $"ISNULL({d}_shift_id,0) AS {d}_s, {d}_off AS {d}_o"));
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT code, {cols} FROM work_schedules").Rows)
                {
                    if (r["code"] == DBNull.Value) continue;
                    var shifts7 = new int[7]; var off7 = new bool[7];
                    for (int i = 0; i < 7; i++) { int.TryParse(r[DayCols[i] + "_s"]?.ToString(), out shifts7[i]); off7[i] = B(r[DayCols[i] + "_o"]); }
                    schedDays[Convert.ToInt32(r["code"])] = (shifts7, off7);
                }
            }
            catch { /* schedule table/columns missing — daily shift only */ }

            // per-employee day-off override
            var offOverride = new Dictionary<string, bool[]>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var cols = string.Join(", ", DayCols.Select(d => $"{d}_off AS {d}_o"));
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT emp_code, {cols} FROM employee_off_days").Rows)
                {
                    var k = r["emp_code"]?.ToString()?.Trim() ?? ""; if (k.Length == 0) continue;
                    var off7 = new bool[7];
                    for (int i = 0; i < 7; i++) off7[i] = B(r[DayCols[i] + "_o"]);
                    offOverride[k] = off7;
                }
            }
            catch { /* no overrides table — schedule/daily decides */ }

            // approved permissions in range — a day excused by a permission is excluded
            var permSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // Each key joins employee, date and permission type with '|'. Date style 23 gives
                // yyyy-MM-dd, the same format used in the EarlyLeave and LateArrival lookups
                // below.
                var pRows = DatabaseHelper.ExecuteQuery(
                    $@"SELECT emp_id, CONVERT(varchar(10), permission_date, 23) AS pdate, permission_type
                        FROM attendance_permissions WHERE status = 'Approved'
                          AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                          AND permission_date BETWEEN '{from:yyyy-MM-dd}' AND '{to:yyyy-MM-dd}'");
                foreach (DataRow r in pRows.Rows)
                    permSet.Add($"{r["emp_id"]?.ToString()?.Trim()}|{r["pdate"]}|{r["permission_type"]?.ToString()?.Trim()}");
            }
            catch { /* permissions table missing — no permission exclusion */ }

            string nameCol = lang == 0 ? "aname" : "ename";
            string punchCol = early ? "da.check_out" : "da.check_in";
            string procTable = early ? "early_departures" : "late_arrivals";
            string procDate  = early ? "early_date" : "late_date";
            string subCols = hasSubCol ? ", e.subsidiary_id, ISNULL(sub." + nameCol + ", ISNULL(sub.aname, '')) AS subsidiary_name" : ", NULL AS subsidiary_id, '' AS subsidiary_name";
            string subJoin = hasSubCol ? "LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code" : "";

            // NOT EXISTS leaves out days already present in the processed table, so these rows
            // never duplicate recorded results.
            string q = $@"SELECT da.emp_id, da.attendance_date, {punchCol} AS punch, ISNULL(da.shift_id, 0) AS shift_id, ISNULL(da.status, N'') AS status,
                           e.emp_code, ISNULL(e.full_name_{(lang == 0 ? "ar" : "en")}, e.full_name_en) AS emp_name,
                           ISNULL(dp.{nameCol}, '') AS dept_name {subCols}
                    FROM daily_attendance da
                    INNER JOIN employees e ON da.emp_id = e.emp_code
                    LEFT JOIN departments dp ON e.dept_id = dp.code
                    {subJoin}
                    WHERE da.attendance_date BETWEEN '{from:yyyy-MM-dd}' AND '{to:yyyy-MM-dd}'
                      AND {punchCol} IS NOT NULL
                      AND NOT EXISTS (SELECT 1 FROM {procTable} x WHERE x.emp_id = da.emp_id AND x.{procDate} = da.attendance_date)";
            if (deptId > 0) q += $" AND e.dept_id = {deptId}";
            if (hasSubCol && !string.IsNullOrEmpty(subsidiaryId)) q += " AND e.subsidiary_id = '" + DatabaseHelper.SafeString(subsidiaryId) + "'";

            foreach (DataRow r in DatabaseHelper.ExecuteQuery(q).Rows)
            {
                var empCode = r["emp_id"]?.ToString()?.Trim() ?? "";
                if (empCode.Length == 0 || r["punch"] == DBNull.Value) continue;
                var status = r["status"]?.ToString()?.Trim() ?? "";
                // These statuses mean the day was not worked on schedule, so no lateness or
                // earliness is measured.
                if (status == "Holiday" || status == "OnLeave" || status == "Absent") continue;

                var ld = Convert.ToDateTime(r["attendance_date"]).Date;
                var punch = Convert.ToDateTime(r["punch"]);
                int dowIdx = (int)ld.DayOfWeek;

                // effective off day: override first, then schedule, then daily shift
                bool offDay;
                // An override decides alone and can even mark a scheduled off day as working. A
                // schedule can only turn a day off. Example: override false for Friday with the
                // schedule off on Friday gives a working day.
                if (offOverride.TryGetValue(empCode, out var ov)) offDay = ov[dowIdx];
                else if (empMap.TryGetValue(empCode, out var em) && em.sched > 0 && schedDays.TryGetValue(em.sched, out var sd) && sd.off[dowIdx]) offDay = true;
                else offDay = false; // OFF can't come from the shift table

                // Shift precedence is the attendance row's shift, then the schedule's shift for
                // that weekday, then the employee's daily shift. If none maps to a loaded shift,
                // the day is skipped.
                int shiftId = Convert.ToInt32(r["shift_id"]);
                if (shiftId <= 0 && empMap.TryGetValue(empCode, out var em2))
                {
                    if (em2.sched > 0 && schedDays.TryGetValue(em2.sched, out var sd2) && sd2.shift[dowIdx] > 0)
                        shiftId = sd2.shift[dowIdx];
                    if (shiftId <= 0) shiftId = em2.shift;
                }
                if (offDay || shiftId <= 0 || !shifts.TryGetValue(shiftId, out var sh)) continue;

                int minutes;
                if (early)
                {
                    if (permSet.Contains($"{empCode}|{ld:yyyy-MM-dd}|EarlyLeave")) continue; // excused by permission
                    // A shift ending at or before its start crosses midnight, and a check-out
                    // dated after the attendance day is skipped as well. Early departure is
                    // therefore measured only within the same calendar day.
                    if (sh.e <= sh.s || punch.Date > ld) continue; // night shift → check-out lands next day
                    var diff = sh.e - punch.TimeOfDay;
                    // Partial minutes round up. Example: end 17:00 with check-out 16:41:30 gives
                    // 18.5, so 19. With grace 10 the result is 19 minutes early; with grace 20 it
                    // is dropped.
                    int raw = diff.TotalMinutes > 0 ? (int)Math.Ceiling(diff.TotalMinutes) : 0;
                    minutes = raw > sh.go ? raw : 0;
                }
                else
                {
                    if (permSet.Contains($"{empCode}|{ld:yyyy-MM-dd}|LateArrival")) continue; // excused by permission
                    // Only time of day is compared. Example: start 08:00 with check-in 08:12:10
                    // gives about 12.2, so 13. With grace 15 that becomes 0 and the row is
                    // skipped.
                    var diff = punch.TimeOfDay - sh.s;
                    int raw = diff.TotalMinutes > 0 ? (int)Math.Ceiling(diff.TotalMinutes) : 0;
                    minutes = raw > sh.gi ? raw : 0;
                }
                if (minutes <= 0) continue;

                rows.Add(new Row
                {
                    EmpCode = r["emp_code"]?.ToString()?.Trim() ?? empCode,
                    EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                    DeptName = r["dept_name"]?.ToString()?.Trim() ?? "",
                    SubId = int.TryParse(r["subsidiary_id"]?.ToString(), out var sid) ? sid : (int?)null,
                    SubName = r["subsidiary_name"]?.ToString()?.Trim() ?? "",
                    Date = ld,
                    Punch = punch,
                    ShiftTime = early ? sh.e : sh.s,
                    Minutes = minutes
                });
            }
        }
        catch { /* best-effort */ }
        return rows;
    }

    /// <summary>
    /// Reads off-day flags stored either as bool or as text; only "1", "true" and "True" count as
    /// set, and null or DBNull reads as false.
    /// </summary>
    private static bool B(object? v)
    {
        if (v == null || v == DBNull.Value) return false;
        if (v is bool bb) return bb;
        var s = v.ToString()?.Trim();
        return s == "1" || s == "true" || s == "True";
    }

    /// <summary>Severity filter ("15-30") against a minutes value.</summary>
    public static bool InSeverity(string? severityFilter, int minutes)
    {
        // An empty filter, or anything that is not exactly two integers around one dash, accepts
        // every value. Otherwise the bounds are inclusive, so "15-30" accepts 15 and 30 but
        // rejects 31.
        if (string.IsNullOrEmpty(severityFilter)) return true;
        var parts = severityFilter.Split('-');
        return !(parts.Length == 2 && int.TryParse(parts[0], out int lo) && int.TryParse(parts[1], out int hi)) || (minutes >= lo && minutes <= hi);
    }

    /// <summary>The "this screen recalculated" marker, so it's never mistaken for a processed result.</summary>
    public static string Marker(int lang) => lang == 0
        ? "⏳ غير معالَج — محسوب من الحضور (يُسجَّل بعد «معالجة بيانات الحضور»)"
        : "⏳ Not processed — calculated from attendance (recorded after Attendance Processing)";
}

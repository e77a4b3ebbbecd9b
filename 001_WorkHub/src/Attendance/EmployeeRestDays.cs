using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Work_Hub.Data;

namespace Work_Hub.Attendance
{
    /// <summary>Employee rest days — built from the work schedules' off-day columns,
    /// each employee's schedule and custom employee offdays, falling back to the
    /// default weekend.</summary>
    public sealed class EmployeeRestDays
    {
        /// <summary>
        /// The index matches DayOfWeek (Sunday = 0). Column names are built from these, e.g.
        /// "sunday_off".
        /// </summary>
        private static readonly string[] Days = { "sunday","monday","tuesday","wednesday","thursday","friday","saturday" };

        private readonly System.Collections.Generic.HashSet<int> _globalDows;
        // This employee's offdays — assigned individually; when present they are the authority.
        private readonly Dictionary<string, bool[]> _custom = new Dictionary<string, bool[]>(StringComparer.OrdinalIgnoreCase);
        // employee ⇢ their work schedule id (employees.schedule_id)
        private readonly Dictionary<string, int> _empSched = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // schedule ⇢ its off days
        private readonly Dictionary<int, bool[]> _sched = new Dictionary<int, bool[]>();
        // Are there real schedules (more than the default)? If not, the default weekend is used
        private bool _useGlobal = true;

        private EmployeeRestDays(System.Collections.Generic.HashSet<int> globalDows) { _globalDows = globalDows ?? new System.Collections.Generic.HashSet<int>(); }

        private static bool Bit(object v)
        {
            if (v == null || v == System.DBNull.Value) return false;
            if (v is bool b) return b;
            var s = (v.ToString() ?? "").Trim().ToLowerInvariant();
            // Only "1" or "true" count as off; any other text is a working day.
            return s == "1" || s == "true";
        }

        public static EmployeeRestDays Load(System.Collections.Generic.HashSet<int> globalWeekendDows)
        {
            var obj = new EmployeeRestDays(globalWeekendDows);
            var cols = string.Join(", ", Days.Select(d => d + "_off"));
            try
            {
                foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery("SELECT code, " + cols + " FROM work_schedules").Rows)
                {
                    // Rows with no code are skipped. A non-numeric code throws, which ends
                    // schedule loading at that row and keeps the schedules read so far.
                    if (r["code"] == System.DBNull.Value) continue;
                    var bits = new bool[7];
                    for (int i = 0; i < 7; i++) bits[i] = Bit(r[Days[i] + "_off"]);
                    obj._sched[System.Convert.ToInt32(r["code"])] = bits;
                }
            }
            catch { /* missing column — fallback to the default weekend */ }
            // With zero or one schedule the default weekend applies. With two or more, an employee
            // with no custom days and no known schedule gets no rest days at all.
            obj._useGlobal = obj._sched.Count <= 1;
            // Employee's schedule (if the employees.schedule_id column exists)
            try
            {
                // Checking for the column first means a missing column simply leaves no
                // per-employee schedules.
                if (DatabaseHelper.ExecuteQuery("SELECT TOP 1 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='schedule_id'").Rows.Count > 0)
                    foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery("SELECT emp_code, ISNULL(schedule_id,0) AS s FROM employees").Rows)
                    {
                        var e = r["emp_code"]?.ToString()?.Trim() ?? "";
                        if (e.Length == 0) continue;
                        // A schedule id of 0 (which includes NULL, via ISNULL) or an unparseable
                        // id means no schedule.
                        if (int.TryParse(r["s"]?.ToString(), out var sid) && sid > 0) obj._empSched[e] = sid;
                    }
            }
            catch { /* no schedule — default weekend */ }
            try
            {
                foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery("SELECT emp_code, " + cols + " FROM employee_off_days").Rows)
                {
                    var e = r["emp_code"]?.ToString()?.Trim() ?? "";
                    if (e.Length == 0) continue;
                    var bits = new bool[7];
                    for (int i = 0; i < 7; i++) bits[i] = Bit(r[Days[i] + "_off"]);
                    // A later row for the same employee replaces an earlier one.
                    obj._custom[e] = bits;
                }
            }
            catch { /* table missing — fallback to the default */ }
            return obj;
        }

        /// <summary>Is this day an offday for this employee?
        /// Priority: their own offdays ⇢ their schedule ⇢ the main weekend in the settings.</summary>
        public bool IsRest(string empCode, System.DateTime date)
        {
            int d = (int)date.DayOfWeek;  // Sunday=0 … Saturday=6
            // Custom days win outright. An all-false row means the employee has no rest days.
            if (_custom.TryGetValue(empCode ?? "", out var c)) return c[d];
            // A schedule id with no loaded schedule falls through to the default weekend.
            if (_empSched.TryGetValue(empCode ?? "", out var sid) && _sched.TryGetValue(sid, out var b)) return b[d];
            return _useGlobal && _globalDows.Contains(d);
        }
    }
}

/*
 * Releases people from manpower assignments once their last working day has passed. EndDue first
 * runs DeactivateDue, which copies each employee's latest termination onto the employee row and
 * sets is_active to 0. It then ends Active assignments in a termination pass and, when
 * ProjectDaySource.ReleaseOnProjectEnd() is true, a project-end pass. Both passes add the plan
 * codes they touch to one shared set, which RecalcPlans then uses to mark each plan Filled or
 * Open. Each changed row is sent to the SyncService tracker. EndDueThrottled limits runs to one
 * per ten minutes per process through static state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    // Manpower leavers: anyone with ACTIVE manpower assignments whose effective
    // last working day has passed gets released automatically:
    //   effective LWD = latest termination last_working_day → termination_date
    //                   → project end (when the project day source releases on it)
    //   → assignment Ended + plan status recomputed.
    public static class ManpowerLeavers
    {
        /// <summary>
        /// Start time of the last throttled run; MinValue lets the first call through.
        /// </summary>
        private static DateTime _last = DateTime.MinValue;
        /// <summary>
        /// Guards the check-and-set of _last so two concurrent callers cannot both pass inside the
        /// same window; the run itself happens outside the lock.
        /// </summary>
        private static readonly object _lock = new();

        // Once per 10 min.
        public static int EndDueThrottled(SyncService sync)
        {
            lock (_lock)
            {
                // The stamp is set before the run, so the window counts from the attempt whatever
                // its outcome. A skipped call returns 0, the same as a run that ended nothing.
                if (DateTime.Now - _last < TimeSpan.FromMinutes(10)) return 0;
                _last = DateTime.Now;
            }
            return EndDue(sync);
        }

        public static int EndDue(SyncService sync)
        {
            int n = 0;
            // The deactivation count is not added to n, so EndDue returns only the number of
            // assignments it ended.
            DeactivateDue(sync);   // employee-level gate first: is_active=0
            // The query takes each employee's latest termination (last_working_day, else
            // termination_date; ties go to the highest Id). With no termination row, it falls back
            // to employees.termination_date only for inactive employees. The assignment qualifies
            // when that date is strictly before today and the assignment did not start after it: a
            // last day of yesterday qualifies, today does not.
            try
            {
                // Pass 1 — employee termination: active assignment whose effective
                // last working day has passed goes Ended.
                string sql = @"
                    WITH lwd AS (
                        SELECT t.emp_id, CAST(ISNULL(t.last_working_day, t.termination_date) AS DATE) AS d,
                               ROW_NUMBER() OVER (PARTITION BY t.emp_id ORDER BY ISNULL(t.last_working_day, t.termination_date) DESC, t.Id DESC) AS rn
                          FROM terminations t
                         WHERE ISNULL(t.last_working_day, t.termination_date) IS NOT NULL)
                    SELECT a.Id, a.plan_code, a.emp_code, ISNULL(l.d, CAST(e.termination_date AS DATE)) AS lwd
                      FROM project_manpower_assign a
                      JOIN employees e ON e.emp_code = a.emp_code
                      LEFT JOIN lwd l ON l.emp_id = a.emp_code AND l.rn = 1
                     WHERE ISNULL(a.is_deleted, 0) = 0 AND a.status = N'Active'
                       AND ISNULL(l.d, CASE WHEN ISNULL(e.is_active, 1) = 0 THEN CAST(e.termination_date AS DATE) END) < CAST(GETDATE() AS DATE)
                       AND (a.start_date IS NULL OR CAST(a.start_date AS DATE) <= ISNULL(l.d, CAST(e.termination_date AS DATE)))";
                // Case-insensitive and shared by both passes, so a plan touched twice is
                // recalculated once.
                var plans2 = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                n += Close(DatabaseHelper.ExecuteQuery(sql), "انتهاء الخدمة — آخر يوم عمل", plans2, sync);

                // Pass 2 — project end, only when the day source says so.
                if (ProjectDaySource.ReleaseOnProjectEnd())
                {
                    // The project's last day is actual_end_date, else end_date. Assignments
                    // already ended in pass 1 no longer match status Active, so they are not ended
                    // again.
                    string proj = @"
                        SELECT a.Id, a.plan_code, a.emp_code, CAST(ISNULL(p.actual_end_date, p.end_date) AS DATE) AS lwd
                          FROM project_manpower_assign a
                          JOIN projects p ON p.code = a.project_code
                         WHERE ISNULL(a.is_deleted, 0) = 0 AND a.status = N'Active' AND ISNULL(p.is_deleted, 0) = 0
                           AND ISNULL(p.actual_end_date, p.end_date) IS NOT NULL
                           AND CAST(ISNULL(p.actual_end_date, p.end_date) AS DATE) < CAST(GETDATE() AS DATE)
                           AND (a.start_date IS NULL OR CAST(a.start_date AS DATE) <= CAST(ISNULL(p.actual_end_date, p.end_date) AS DATE))";
                    n += Close(DatabaseHelper.ExecuteQuery(proj), "انتهاء المشروع", plans2, sync);
                }

                // free-up rollup — status recomputed from active headcount
                RecalcPlans(plans2, sync);
            }
            catch { }
            // If the outer block throws, the count reached so far is returned.
            return n;
        }

        /// <summary>
        /// Handles employees who are still active and whose latest termination falls before today,
        /// within the last 60 days and not before hire_date. For each one it copies termination
        /// type, date and reason onto the employee and sets is_active to 0. Older terminations and
        /// ones predating a rehire are left alone. Returns how many rows changed.
        /// </summary>
        public static int DeactivateDue(SyncService sync)
        {
            int n = 0;
            try
            {
                DataTable tt = DatabaseHelper.ExecuteQuery(@"
                    WITH lt AS (
                        SELECT t.emp_id, t.termination_type, t.termination_date, t.reason,
                               CAST(ISNULL(t.last_working_day, t.termination_date) AS DATE) AS lwd,
                               ROW_NUMBER() OVER (PARTITION BY t.emp_id ORDER BY ISNULL(t.last_working_day, t.termination_date) DESC, t.Id DESC) AS rn
                          FROM terminations t
                         WHERE ISNULL(t.last_working_day, t.termination_date) IS NOT NULL)
                    SELECT e.emp_code, ISNULL(lt.termination_type, N'') AS ttype, lt.termination_date, ISNULL(lt.reason, N'') AS reason
                      FROM lt
                      JOIN employees e ON e.emp_code = lt.emp_id
                     WHERE lt.rn = 1
                       AND ISNULL(e.is_active, 1) = 1
                       AND lt.lwd < CAST(GETDATE() AS DATE)
                       AND lt.lwd >= DATEADD(DAY, -60, CAST(GETDATE() AS DATE))
                       AND (e.hire_date IS NULL OR lt.lwd >= CAST(e.hire_date AS DATE))");
                foreach (DataRow dr in tt.Rows)
                {
                    try
                    {
                        // Blank employee codes are skipped.
                        var emp = dr["emp_code"]?.ToString()?.Trim() ?? "";
                        if (emp.Length == 0) continue;
                        // Single quotes are doubled because these values are spliced into SQL
                        // string literals.
                        var empEsc = emp.Replace("'", "''");
                        var ty = (dr["ttype"]?.ToString() ?? "").Replace("'", "''");
                        var rsn = (dr["reason"]?.ToString() ?? "").Replace("'", "''");
                        // termination_date becomes an invariant yyyy-MM-dd literal, or NULL when
                        // the record only had last_working_day.
                        var tdLit = dr["termination_date"] == DBNull.Value ? "NULL" : $"'{Convert.ToDateTime(dr["termination_date"]).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'";
                        // Repeating the is_active = 1 condition makes d 0 when the employee was
                        // already deactivated, so that row is neither counted nor tracked.
                        var d = DatabaseHelper.ExecuteNonQuery($@"UPDATE employees SET emp_status = N'{ty}', termination_date = {tdLit}, termination_reason = N'{rsn}', is_active = 0
                            WHERE emp_code = N'{empEsc}' AND ISNULL(is_active, 1) = 1");
                        if (d > 0)
                        {
                            n += 1;
                            if (sync != null)
                            {
                                // The tracked row carries the unescaped values, with an empty
                                // string for a missing date. The same object is passed as both
                                // keys and data, with recordId 0.
                                var row = new { emp_code = emp, emp_status = (dr["ttype"]?.ToString() ?? ""), termination_date = (dr["termination_date"] == DBNull.Value ? "" : System.Convert.ToDateTime(dr["termination_date"]).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)), termination_reason = (dr["reason"]?.ToString() ?? ""), is_active = false };
                                sync.TrackUpdate("employees", 0, row, row);
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
            return n;
        }

        /// <summary>
        /// Ends each selected assignment with end_date set to its lwd. The status = Active guard
        /// gives d = 0 for a row ended between the select and the update, which is then not
        /// counted, pushed or added to plans.
        /// </summary>
        private static int Close(DataTable dt, string reason, HashSet<string> plans, SyncService sync)
        {
            int n = 0;
            if (dt == null) return 0;
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    int id = Convert.ToInt32(dr["Id"]);
                    // A row with no lwd is left Active.
                    if (dr["lwd"] == DBNull.Value) continue;
                    DateTime lwd = Convert.ToDateTime(dr["lwd"]);
                    var lwdSql = lwd.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    // Appended to the existing notes, or to an empty string when notes is null, as
                    // " | reason dd-MM-yyyy"; end_date itself is stored as yyyy-MM-dd.
                    string note = $" | {reason} {lwd:dd-MM-yyyy}";
                    var d = DatabaseHelper.ExecuteNonQuery($@"UPDATE project_manpower_assign
                            SET status = N'Ended', end_date = '{lwdSql}', notes = ISNULL(notes, N'') + N'{note}', modified_date = GETDATE()
                            WHERE Id = {id} AND status = N'Active'");
                    if (d > 0)
                    {
                        n += 1;
                        PushRow(sync, "project_manpower_assign", $"Id = {id}", new { Id = id }, id);
                        // A blank plan code may be added here; RecalcPlans skips it.
                        plans.Add(dr["plan_code"]?.ToString()?.Trim() ?? "");
                    }
                }
                catch { }
            }
            return n;
        }

        /// <summary>
        /// Matches assignment plan_code to plan position_code. A plan is Filled when its active,
        /// undeleted assignments reach its headcount and Open otherwise: headcount 3 with 2 left
        /// Active gives Open. A null headcount counts as 0, which always gives Filled. Cancelled
        /// plans keep their status.
        /// </summary>
        private static void RecalcPlans(HashSet<string> plans, SyncService sync)
        {
            foreach (var plan in plans)
            {
                if (plan.Length == 0) continue;
                var pe = plan.Replace("'", "''");
                try
                {
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE project_manpower_plan
                            SET status = CASE WHEN (SELECT COUNT(*) FROM project_manpower_assign WHERE plan_code = N'{pe}'
                                                   AND ISNULL(is_deleted,0) = 0 AND status = N'Active') >= ISNULL(headcount, 0)
                                              THEN N'Filled' ELSE N'Open' END, modified_date = GETDATE()
                            WHERE position_code = N'{pe}' AND ISNULL(status, N'') <> N'Cancelled'");
                    // Keyed by position_code with recordId 0; PushRow reads TOP 1, so only one row
                    // is pushed if several plans share the code.
                    PushRow(sync, "project_manpower_plan", "position_code = N'" + pe + "'", new { position_code = plan }, 0);
                }
                catch { }
            }
        }

        // Pushes the row's current columns to the sync tracker.
        private static void PushRow(SyncService sync, string table, string where, object keys, int recordId)
        {
            // Without a tracker nothing is read.
            if (sync == null) return;
            try
            {
                // table and where are used as given; the callers escape the values inside where.
                DataTable t = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM " + table + " WHERE " + where);
                if (t == null || t.Rows.Count == 0) return;
                DataRow r = t.Rows[0];
                var data = new Dictionary<string, object?>();
                foreach (DataColumn c in t.Columns)
                {
                    var n = c.ColumnName;
                    // Columns named Id, Iding and pc_nm are left out of the data; identity travels
                    // in keys instead.
                    if (n.Equals("Id", StringComparison.OrdinalIgnoreCase) ||
                        n.Equals("Iding", StringComparison.OrdinalIgnoreCase) ||
                        n.Equals("pc_nm", StringComparison.OrdinalIgnoreCase)) continue;
                    // DBNull becomes a null entry.
                    data[n] = r[c] == DBNull.Value ? null : r[c];
                }
                sync.TrackUpdate(table, recordId, keys, data);
            }
            catch { }
        }
    }
}

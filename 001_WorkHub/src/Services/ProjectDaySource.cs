using System;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// مصدر اليوم لبند حضور — موقع عمل الموظّف ولا تعيين المشروع.
    /// الإعدادات في regional_settings (project_by_assignment / release_on_project_end).
    /// </summary>
    public static class ProjectDaySource
    {
        // العامّ: تعيينات المشاريع هي مصدر اليوم (regional_settings.project_by_assignment).
        public static bool ByAssignment() => Flag("project_by_assignment");
        // تحرير الموظّف عند نهاية المشروع (regional_settings.release_on_project_end).
        public static bool ReleaseOnProjectEnd() => Flag("release_on_project_end");

        /// <summary>
        /// ينقل موقع عمل الموظّف تلقائياً لموقع المشروع المعيّن عليه لو موقعه الحالي
        /// مش تابع للمشروع ده ومالوش مواقع صريحة في employee_sites.
        /// الأولوية: موقع المشروع اللي فيه إحداثيّات.
        /// بيرجّع الموقع المثبّت أو 0 لو متثبّتش.
        /// </summary>
        public static int FollowSite(string empCode, string projectCode, SyncService? sync)
        {
            // Any failure returns 0, the same as "not moved".
            try
            {
                if (string.IsNullOrWhiteSpace(empCode) || string.IsNullOrWhiteSpace(projectCode)) return 0;
                if (!ByAssignment()) return 0;
                // Quotes are doubled because the values are embedded directly in SQL string
                // literals.
                string e = empCode.Trim().Replace("'", "''");
                string p = projectCode.Trim().Replace("'", "''");
                // مشروع موقع العمل الحالي
                var curObj = DatabaseHelper.ExecuteScalar<string>(
                    $@"SELECT TOP 1 ISNULL(w.project_code, N'') FROM employees e
                    LEFT JOIN work_locations w ON CONVERT(NVARCHAR(20), w.code) = CONVERT(NVARCHAR(20), e.work_location_id)
                    WHERE e.emp_code = N'{e}'");
                // A missing employee or a location with no project yields "", which never equals
                // the non-blank project, so the move proceeds.
                string cur = (curObj ?? "").Trim();
                // موقعه الحالي تابع للمشروع نفسه — مفيش داعي للتحريك.
                if (string.Equals(cur, projectCode.Trim(), StringComparison.OrdinalIgnoreCase)) return 0;
                // موظّف عنده مواقع صريحة — ماحرّكوش.
                try
                {
                    // Only a positive count blocks the move; if this check throws, the move still
                    // goes ahead.
                    if (DatabaseHelper.ExecuteScalar<int>(
                        $"SELECT COUNT(*) FROM employee_sites WHERE emp_code = N'{e}' AND ISNULL(is_deleted, 0) = 0") > 0) return 0;
                }
                catch { }
                // Prefers a location whose latitude and longitude are both nonzero, then the
                // lowest code; a NULL is_active counts as active.
                int loc = DatabaseHelper.ExecuteScalar<int>(
                    $@"SELECT TOP 1 code FROM work_locations
                    WHERE project_code = N'{p}' AND ISNULL(is_active, 1) = 1
                    ORDER BY CASE WHEN ISNULL(latitude, 0) <> 0 AND ISNULL(longitude, 0) <> 0 THEN 0 ELSE 1 END, code");
                // Zero or below means no usable location, and the employee is left untouched.
                if (loc <= 0) return 0;
                DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET work_location_id = {loc} WHERE emp_code = N'{e}'");
                // Records the change only when a sync service is given.
                sync?.TrackUpdate("employees", 0, new { emp_code = empCode.Trim() }, new { emp_code = empCode.Trim(), work_location_id = loc });
                return loc;
            }
            catch { return 0; }
        }

        /// <summary>
        /// هل عند الموظّف مواقع صريحة في employee_sites.
        /// </summary>
        public static bool HasSites(string empCode)
        {
            try
            {
                return DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT COUNT(*) FROM employee_sites WHERE emp_code = N'{(empCode ?? "").Trim().Replace("'", "''")}' AND ISNULL(is_deleted, 0) = 0") > 0;
            }
            catch { return false; }
        }

        // بيحطّ موقع عمل على الموظّف صراحةً.
        public static void SetSite(string empCode, int site, SyncService? sync)
        {
            string e = (empCode ?? "").Trim();
            // A blank code or a non-positive site is silently ignored.
            if (e.Length == 0 || site <= 0) return;
            DatabaseHelper.ExecuteNonQuery(
                $"UPDATE employees SET work_location_id = {site} WHERE emp_code = N'{e.Replace("'", "''")}'");
            sync?.TrackUpdate("employees", 0, new { emp_code = e }, new { emp_code = e, work_location_id = site });
        }

        private static bool Flag(string col)
        {
            try
            {
                // Reads the newest settings row by Id; only '1' or 'true' (any case) is on, while
                // NULL, no row or an error means off.
                return DatabaseHelper.ExecuteScalar<int>(
                    $@"SELECT TOP 1 CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), {col})), '0') IN ('1','true') THEN 1 ELSE 0 END
                       FROM regional_settings ORDER BY Id DESC") == 1;
            }
            catch { return false; }
        }

        // تحميل تعيينات المشاريع (النشطة والمنقولة والمنتهية) مرّة واحدة — اختيارياً لمشروع واحد.
        public static AssignRanges Load(string project = "")
        {
            var r = new AssignRanges();
            // If reading fails partway, the rows added so far are still returned.
            try
            {
                // An empty project loads every project's assignments.
                string f = string.IsNullOrEmpty(project) ? "" : " AND project_code = N'" + project.Replace("'", "''") + "'";
                foreach (DataRow x in DatabaseHelper.ExecuteQuery(
                    $@"SELECT emp_code, project_code, start_date, end_date FROM project_manpower_assign
                    WHERE ISNULL(is_deleted,0) = 0 AND ISNULL(status, N'') IN (N'Active', N'Transferred', N'Ended'){f}").Rows)
                    r.Add(x["emp_code"]?.ToString() ?? "", x["project_code"]?.ToString() ?? "",
                          x["start_date"] != DBNull.Value ? Convert.ToDateTime(x["start_date"]) : null,
                          x["end_date"]   != DBNull.Value ? Convert.ToDateTime(x["end_date"])   : null);
            }
            catch { }
            return r;
        }
    }
}

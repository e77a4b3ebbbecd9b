using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    public static class UserProjectScope
    {
        /// <summary>Prefix of a user's allowed-scope individual encoded as PROJ:&lt;code&gt;.</summary>
        public const string ProjPrefix = "PROJ:";
        public const string ManpowerEditKey = "MANPOWER_EDIT";

        /// <summary>
        /// Per-thread nesting depth; Apply leaves SQL untouched while it is above zero, and a
        /// Bypass on one thread does not affect another.
        /// </summary>
        [ThreadStatic] private static int _bypass;
        public static IDisposable Bypass() => new BypassToken();
        private sealed class BypassToken : IDisposable
        {
            private bool _done;
            public BypassToken() { _bypass++; }
            /// <summary>
            /// Repeated Dispose decrements only once, so the depth cannot go negative.
            /// </summary>
            public void Dispose() { if (_done) return; _done = true; _bypass--; }
        }

        /// <summary>Project codes allowed for the current user. Empty = unrestricted.</summary>
        public static IReadOnlyList<string> Projects => PermissionGate.AllowedProjects;
        public static bool Restricted => Projects.Count > 0;

        private static readonly object _gate = new object();
        /// <summary>
        /// Cache: _projKey is the project set it was built for, and the other two hold the SQL
        /// literal lists.
        /// </summary>
        private static string _projKey = "", _projList = "", _empList = "";
        /// <summary>
        /// MinValue forces the next Refresh to query.
        /// </summary>
        private static DateTime _empAt = DateTime.MinValue;

        // Tables that carry the employee column (clause says WHERE CONVERT(NVARCHAR(50), <column>) IN <allowed employees>).
        private static readonly Dictionary<string, string> _empTables = new(StringComparer.OrdinalIgnoreCase)
        {
            ["employees"] = "emp_code", ["daily_attendance"] = "emp_id", ["overtime_entries"] = "emp_id",
            ["leave_requests"] = "emp_id", ["absences"] = "emp_id", ["late_arrivals"] = "emp_id",
            ["early_departures"] = "emp_id", ["attendance_permissions"] = "emp_id", ["attendance_location_moves"] = "emp_id",
            ["attendance_remarks"] = "emp_code", ["attendance_presence_gap"] = "emp_code", ["employee_off_days"] = "emp_code",
            ["employee_sites"] = "emp_code", ["employee_extra_sites"] = "emp_code",
            ["payslips"] = "emp_id", ["salary_advances"] = "emp_id", ["loans"] = "emp_id", ["bonuses"] = "emp_id",
            ["penalties"] = "emp_id", ["awards"] = "emp_id", ["warnings"] = "emp_id", ["employee_allowances"] = "emp_id",
            ["employee_deductions"] = "emp_id", ["salary_increments"] = "emp_id", ["employee_documents"] = "emp_id",
            ["employee_assets"] = "emp_id", ["dependents"] = "emp_id", ["employment_contracts"] = "emp_id",
            ["promotions"] = "emp_id", ["transfers"] = "emp_id", ["terminations"] = "emp_id",
            ["end_of_service"] = "emp_id", ["eos_advances"] = "emp_id", ["eos_calculations"] = "emp_code",
            ["leave_settlements"] = "emp_code", ["leave_encashment"] = "emp_id",
            ["employee_requests"] = "emp_id", ["general_requests"] = "emp_id", ["letter_requests"] = "emp_id", ["travel_requests"] = "emp_id",
        };
        // Tables that carry a project column (clause says WHERE CONVERT(NVARCHAR(50), <column>) IN <allowed projects>).
        private static readonly Dictionary<string, string> _projTables = new(StringComparer.OrdinalIgnoreCase)
        {
            ["projects"] = "code", ["work_locations"] = "project_code",
            ["project_manpower_plan"] = "project_code", ["project_manpower_assign"] = "project_code",
        };

        /// <summary>
        /// Each value becomes an N-quoted literal with quotes doubled, and null becomes N''.
        /// ["A1","O'B"] gives N'A1',N'O''B'. An empty input gives "".
        /// </summary>
        private static string Lit(IEnumerable<string> xs) => string.Join(",", System.Linq.Enumerable.Select(xs, x => "N'" + (x ?? "").Replace("'", "''") + "'"));

        /// <summary>Manpower EDIT level: may change the project BUDGET or the employee's ASSIGNMENT/site.
        /// Returns true (after warning the user) when the edit is not allowed.</summary>
        public static bool BlockManpowerEdit(int lang)
        {
            if (PermissionGate.CanEditManpower) return false;
            MessageBox.Show(lang == 0
                ? "لا تملك صلاحية تعديل البدجيت أو تسكين العمالة؛ تُمنح من إدارة المستخدمين."
                : "You are not allowed to change the budget or the manpower assignment; it is granted from Users Management.",
                lang == 0 ? "غير مسموح" : "Not allowed", MessageBoxButton.OK, MessageBoxImage.Warning);
            return true;
        }

        /// <summary>Call after maintaining the grant so the allowed sets refresh immediately.</summary>
        public static void Invalidate() { lock (_gate) _empAt = DateTime.MinValue; }

        /// <summary>Blocks a company-wide operation when the user is project-limited.</summary>
        public static bool BlockCompanyWide(int lang)
        {
            if (!Restricted) return false;
            MessageBox.Show(lang == 0
                ? "هذه العملية تشمل الشركة كلها، وحسابك مقيَّد بمشاريع محددة؛ يقوم بها مستخدم غير مقيَّد."
                : "This operation covers the whole company and your account is limited to specific projects; an unrestricted user must perform it.",
                lang == 0 ? "غير مسموح" : "Not allowed", MessageBoxButton.OK, MessageBoxImage.Warning);
            return true;
        }

        /// <summary>Re-reads the allowed code sets when the user's projects change or every 60s
        /// (new employees/plan entries appear). Read queries run bypassed so no predicate applies to them.</summary>
        private static void Refresh()
        {
            var projs = Projects;
            var key = string.Join("|", projs);
            // The check runs under the lock but the query does not, so two callers may both query;
            // the last one to finish stores its result.
            lock (_gate) { if (key == _projKey && (DateTime.Now - _empAt).TotalSeconds < 60) return; }
            var projIn = Lit(projs);
            var emps = new List<string>();
            try
            {
                // The query reads employees and project_manpower_assign, which are scoped tables;
                // under Bypass, Apply returns it unchanged.
                using (Bypass())
                {
                    // An employee counts when assigned to an allowed project, OR when they carry NO
                    // active assignment at all and their home site sits inside an allowed project.
                    var dt = DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code FROM employees e
 WHERE e.emp_code IN (SELECT pa.emp_code FROM project_manpower_assign pa
                       WHERE pa.project_code IN ({projIn}) AND ISNULL(pa.is_deleted, 0) = 0 AND ISNULL(pa.status, N'') = N'Active')
    OR (NOT EXISTS (SELECT 1 FROM project_manpower_assign pa2
                     WHERE pa2.emp_code = e.emp_code AND ISNULL(pa2.is_deleted, 0) = 0 AND ISNULL(pa2.status, N'') = N'Active')
        AND CONVERT(NVARCHAR(50), e.work_location_id) IN (SELECT CONVERT(NVARCHAR(50), w.code) FROM work_locations w WHERE w.project_code IN ({projIn})))");
                    foreach (DataRow r in dt.Rows) { var c = r["emp_code"]?.ToString()?.Trim() ?? ""; if (c.Length > 0) emps.Add(c); }
                }
            }
            catch { }
            // A failed query still stores an empty employee list and resets the 60 s timer, so
            // employee-scoped reads return no rows until the next refresh.
            lock (_gate) { _projKey = key; _projList = projIn; _empList = Lit(emps); _empAt = DateTime.Now; }
        }

        private static Regex _tableRx;
        private static Regex TableRx()
        {
            if (_tableRx != null) return _tableRx;
            // The lookahead in the pattern rejects longer names, so "employees" cannot match
            // inside a name such as "employees_x".
            var names = string.Join("|", System.Linq.Enumerable.Select(System.Linq.Enumerable.Concat(_empTables.Keys, _projTables.Keys), Regex.Escape));
            _tableRx = new Regex(
                // FROM/JOIN <table> [AS] [alias] — the table is matched only when discrete, and any alias
                // is captured and re-added so qualified column references keep working inside the subquery.
                @"\b(FROM|JOIN)\s+(?:dbo\.)?\[?(" + names + @")\]?(?![\w\.\(])(?:\s+(?:AS\s+)?(?!(?:" + _kw + @")\b)([A-Za-z_][\w]*))?",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            return _tableRx;
        }

        public static string Apply(string sql)
        {
            try
            {
                if (_bypass > 0 || string.IsNullOrEmpty(sql) || !Restricted) return sql;
                if (_write.IsMatch(sql)) return sql;                 // writes by id: never filtered (no data leak)
                if (_single.IsMatch(sql)) return sql;                // lookup of specific row(s) by code/id: never filtered — would return EMPTY and break silent SELECT-by-key calls (late/OT/gap detect, compute, save)
                var rx = TableRx();
                // A statement that touches no scoped table skips Refresh and its query.
                if (!rx.IsMatch(sql)) return sql;
                Refresh();
                string empIn, projs;
                lock (_gate) { empIn = _empList; projs = _projList; }
                // An empty employee list would make "IN ()", which is invalid SQL. This
                // placeholder literal keeps it valid and lets through only rows whose code equals
                // it.
                var empEmpIn = empIn.Length > 0 ? empIn : "N'\u0001'";
                return rx.Replace(sql, m =>
                {
                    var pre = m.Groups[1].Value;
                    var table = m.Groups[2].Value;
                    // Without an alias, the table name is used as the alias, so references like
                    // employees.emp_code still resolve. "FROM dbo.employees e" becomes "FROM
                    // (SELECT * FROM employees WHERE ...) AS e".
                    var alias = m.Groups[3].Success ? m.Groups[3].Value : table;
                    string pred = _empTables.TryGetValue(table, out var ecol)
                        ? $"CONVERT(NVARCHAR(50), {ecol}) IN ({empEmpIn})"
                        : $"CONVERT(NVARCHAR(50), {_projTables[table]}) IN ({projs})";
                    return $"{pre} (SELECT * FROM {table} WHERE {pred}) AS {alias}";
                });
            }
            catch { return sql; }
        }

        // Anything that writes is left untouched (writes go by id; no data is exposed by them).
        private static readonly Regex _write = new(@"\b(INSERT\s+INTO|UPDATE\s+[\w\.\[\]]+\s+SET|DELETE\s+FROM|MERGE\s+|ALTER\s+TABLE|CREATE\s+|DROP\s+|TRUNCATE\s+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Single-row lookup by key/id — NEVER filtered. Covers code/Id lookups (MAX(...code), *_code, *_id)
        // and the column=value WHERE used by the silent late/OT/permission/assignment/gap detection: if these
        // were scoped they would return EMPTY and wrongly recompute/delete an unrelated record every save.
        private static readonly Regex _single = new(
            @"(\bMAX\s*\(\s*(\w+\s*\(\s*)*[\w\.]*(code|Id)\b)|(\b(\w+\.)?(emp_code|emp_id|employee_code|code|id|ot_code|request_code|leave_code|position_code|ee_no)\s*=\s*(N?'|@|\d))",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Words that must not be captured as an alias, so "FROM employees WHERE" keeps WHERE as a
        /// keyword. It is read only when TableRx first runs, so it is declared after the patterns.
        /// </summary>
        private static readonly string _kw = "WHERE|ON|INNER|LEFT|RIGHT|FULL|CROSS|OUTER|JOIN|ORDER|GROUP|HAVING|UNION|WITH|OPTION|EXCEPT|INTERSECT|FOR|PIVOT|UNPIVOT";
    }
}

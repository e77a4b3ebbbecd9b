/*
 * Builds and reads a shared project-plus-location filter for report screens. Init fills two combo
 * boxes from the projects and active work_locations tables and keeps each location list in a
 * static dictionary keyed by its combo. It then refills the locations through FillLocations
 * whenever the project selection changes. Project and Location read the choices back, with an
 * empty code or 0 meaning all. Caption turns them into a title line, and Cond turns them into an
 * SQL fragment that starts with AND and is appended to the caller's employee query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Work_Hub.Data;

namespace Work_Hub.Helpers
{
    /// <summary>
    /// فلتر موحّد — مشروع + موقع — لجميع التقارير والتحليلات.
    /// الموقع ينتمي إلى مشروع واحد (work_locations.project_code)، فقائمة المواقع تتصفّى بالمشروع المختار.
    /// ناتج ProjLocFilter.Cond: تعيين مشروع للعامل (project_manpower_assign) مع تراجع لموقع العمل.
    /// </summary>
    public static class ProjLocFilter
    {
        // مواقع كل فلتر مع مشروعها لنقدر نصفّي المواقع ديناميكياً
        private static readonly Dictionary<ComboBox, List<Loc>> _locs = new();

        /// <summary>يملأ الفلترين ويضع "— الكل —" في أعلى كل منهما، ثم يربطهما:
        /// المواقع تقتصر على مواقع المشروع المختار.</summary>
        public static void Init(ComboBox cmbProject, ComboBox cmbLocation,
                                TextBlock lblProject, TextBlock lblLocation, int lang)
        {
            bool ar = lang == 0;
            if (lblProject != null) lblProject.Text = ar ? "🏗️ المشروع:" : "🏗️ Project:";
            if (lblLocation != null) lblLocation.Text = ar ? "📍 الموقع:" : "📍 Location:";
            string all = ar ? "— الكل —" : "— All —";
            // Any language other than 0 reads ename; the queries below fall back to aname when the
            // chosen column is NULL or empty.
            string nameCol = ar ? "aname" : "ename";

            try
            {
                // The leading item has Id "", which Project reads as no project filter.
                var projs = new List<LookupOption> { new() { Id = "", Name = all } };
                // Rows whose is_deleted, read as text, is 1 or true are left out; NULL counts as
                // not deleted.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, ISNULL(NULLIF({nameCol}, N''), aname) AS n FROM projects
                         WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY code");
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    var code = r["code"]?.ToString()?.Trim() ?? "";
                    // Rows with a blank code are skipped, so no second "all" entry can appear.
                    if (code.Length > 0) projs.Add(new() { Id = code, Name = $"{code} — {r["n"]}" });
                }
                cmbProject.DisplayMemberPath = "Name"; cmbProject.SelectedValuePath = "Id";
                cmbProject.ItemsSource = projs; cmbProject.SelectedIndex = 0;

                var locs = new List<Loc>();
                foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, ISNULL(NULLIF({nameCol}, N''), aname) AS n, ISNULL(project_code, N'') AS p
                         FROM work_locations WHERE ISNULL(is_active, 1) = 1 ORDER BY code").Rows)
                    locs.Add(new Loc { Code = r["code"]?.ToString() ?? "", Name = r["n"]?.ToString() ?? "", Proj = r["p"]?.ToString()?.Trim() ?? "" });
                // The list is stored under the location combo so that the SelectionChanged handler
                // can filter it later without querying again; calling Init again for the same
                // combo replaces it.
                _locs[cmbLocation] = locs;
                FillLocations(cmbLocation, "", all);

                // اختيار مشروع ⇒ مواقعه فقط
                cmbProject.SelectionChanged += (s, e) =>
                {
                    // SelectedItem can be null while the project list is being replaced, and in
                    // that case the locations are left unchanged.
                    if (cmbProject.SelectedItem is LookupOption)
                        FillLocations(cmbLocation, Project(cmbProject), all);
                };
            }
            catch { }

            // This sits in its own try, so a failure here does not undo the filling done above.
            try { ComboSearch.Attach(cmbProject); ComboSearch.Attach(cmbLocation); } catch { }
        }

        private static void FillLocations(ComboBox cmb, string proj, string all)
        {
            // If Init never ran for this combo, the combo is left as it is.
            if (!_locs.TryGetValue(cmb, out var locs)) return;
            var list = new List<LookupOption> { new() { Id = "", Name = all } };
            foreach (var x in locs.Where(x => proj.Length == 0 || string.Equals(x.Proj, proj, StringComparison.OrdinalIgnoreCase)))
                list.Add(new() { Id = x.Code, Name = x.Name + "  [" + x.Code + "]" + (proj.Length == 0 && x.Proj.Length > 0 ? "  · " + x.Proj : "") });
            cmb.DisplayMemberPath = "Name"; cmb.SelectedValuePath = "Id";
            // Selecting index 0 resets the choice to "all" after every project change.
            cmb.ItemsSource = list; cmb.SelectedIndex = 0;
        }

        private sealed class Loc { public string Code = "", Name = "", Proj = ""; }

        /// <summary>كود المشروع المختار ("" = الكل).</summary>
        public static string Project(ComboBox cmb)
            => (cmb?.SelectedItem as LookupOption)?.Id?.ToString()?.Trim() ?? "";

        /// <summary>كود الموقع المختار (0 = الكل).</summary>
        public static int Location(ComboBox cmb)
            => int.TryParse((cmb?.SelectedItem as LookupOption)?.Id?.ToString(), out var v) ? v : 0;

        /// <summary>تسمية للفلتر المُطبّق (للعناوين/الطباعة).</summary>
        public static string Caption(ComboBox cmbProject, ComboBox cmbLocation, int lang)
        {
            var parts = new List<string>();
            // When both are set, the result reads like "Project: P1 — Name · Location: Gate A
            // [5]"; when neither is set, the result is an empty string.
            if (Project(cmbProject).Length > 0)
                parts.Add((lang == 0 ? "المشروع: " : "Project: ") + (cmbProject.SelectedItem as LookupOption)?.Name);
            if (Location(cmbLocation) > 0)
                parts.Add((lang == 0 ? "الموقع: " : "Location: ") + (cmbLocation.SelectedItem as LookupOption)?.Name);
            return string.Join(" · ", parts);
        }

        /// <summary>شرط SQL يبدأ بـ AND (فارغ إن لم يُختر مشروع ولا موقع).
        /// المشروع: تعيين فعّال في فترة التقرير (project_manpower_assign) أو بلا تعيينات وموقع عمله على المشروع.
        /// الموقع: موقع العمل + تسجيل على الموقع (employee_sites إن وُجد) + موقع تسجيل الحضور الفعلي في الفترة.
        /// alias = اسم جدول الموظفين في الاستعلام الأم ("" = employees).</summary>
        public static string Cond(ComboBox cmbProject, ComboBox cmbLocation,
                                  string from, string to, string alias = "e")
        {
            string proj = Project(cmbProject);
            int loc = Location(cmbLocation);
            // An empty alias means the parent query names the table employees directly.
            string a = string.IsNullOrEmpty(alias) ? "employees" : alias;
            // Apostrophes are removed from the dates because they are placed inside '...' literals
            // below.
            string f = (from ?? "").Replace("'", ""), t = (to ?? "").Replace("'", "");
            string s = "";
            if (proj.Length > 0)
            {
                // Single quotes in the project code are doubled so it stays inside the N'...'
                // literal.
                string p = proj.Replace("'", "''");
                // An employee matches if an undeleted Active, Transferred or Ended assignment to
                // the project overlaps [from, to]. An employee with no undeleted assignments at
                // all matches instead when their work location belongs to the project.
                s += $@" AND ({a}.emp_code IN (SELECT pa.emp_code FROM project_manpower_assign pa
                                  WHERE pa.project_code = N'{p}' AND ISNULL(pa.is_deleted, 0) = 0 AND ISNULL(pa.status, N'') IN (N'Active', N'Transferred', N'Ended')
                                    AND (pa.start_date IS NULL OR pa.start_date <= '{t}') AND (pa.end_date IS NULL OR pa.end_date >= '{f}'))
                          OR (NOT EXISTS (SELECT 1 FROM project_manpower_assign pa2 WHERE pa2.emp_code = {a}.emp_code AND ISNULL(pa2.is_deleted, 0) = 0)
                              AND CONVERT(NVARCHAR(20), {a}.work_location_id) IN (SELECT CONVERT(NVARCHAR(20), w.code) FROM work_locations w WHERE w.project_code = N'{p}')))";
            }
            if (loc > 0)
            {
                bool siteTable = false;
                // This checks on every call whether the employee_sites table exists; if the check
                // fails, that branch is left out.
                try { siteTable = DatabaseHelper.ExecuteScalar<int>("SELECT CASE WHEN OBJECT_ID(N'employee_sites') IS NULL THEN 0 ELSE 1 END") == 1; }
                catch { }
                // An employee matches if their work location is the site, or they are registered
                // there, or they checked in there on any attendance date within the period.
                s += $@" AND (CONVERT(NVARCHAR(20), {a}.work_location_id) = N'{loc}'"
                   + (siteTable ? $" OR {a}.emp_code IN (SELECT es.emp_code FROM employee_sites es WHERE es.location_code = {loc} AND ISNULL(es.is_deleted, 0) = 0)" : "")
                   + $@" OR {a}.emp_code IN (SELECT da.emp_id FROM daily_attendance da WHERE CONVERT(NVARCHAR(20), da.check_in_location_id) = N'{loc}'
                                               AND da.attendance_date BETWEEN '{f}' AND '{t}'))";
            }
            return s;
        }
    }
}

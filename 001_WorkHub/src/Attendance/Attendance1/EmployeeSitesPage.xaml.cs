/*
 * Lets an attendance screen decide, per employee, which work locations he may check in at, stored
 * as soft-deletable rows of employee_sites. LoadAll reads projects, locations, departments and
 * employees into Pick lists once. The filter methods then only narrow what the lists show and
 * refresh the grid of current rows. Three paths write: Apply adds or removes the ticked sites for
 * the ticked employees, the Excel import replaces each listed employee's whole set, and one grid
 * row's button removes a single site. All three go through Upsert, and adding paths also call
 * SyncProfileSite so the employee's profile location stays one of his sites.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>
    /// Employee check-in sites.
    /// An employee with sites set in employee_sites checks in ONLY at those sites; with none
    /// set he falls back to every site of his assigned project. This screen assigns that split
    /// per employee in bulk, and imports it from Excel.
    /// </summary>
    public partial class EmployeeSitesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language 0 selects the Arabic texts and the aname / full_name_ar columns throughout; any
        /// other value uses the English ones.
        /// </summary>
        private bool Ar => _language == 0;
        private const string TABLE = "employee_sites";
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or the constructor throws; writes then
        /// still reach the database but are not tracked for sync.
        /// </summary>
        private SyncService _sync;

        /// <summary>
        /// Both lists are rebuilt by LoadAll; ticks live on the Pick objects, so a reload clears
        /// every selection.
        /// </summary>
        private List<Pick> _emps = new();
        private List<Pick> _locs = new();
        /// <summary>
        /// Case-insensitive lookup from location code to its Pick, used for display names and to
        /// check that a numeric Excel cell is a real location; a repeated code keeps the last row
        /// read.
        /// </summary>
        private Dictionary<string, Pick> _locByCode = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The employees that pass the current filters; "select all" and the current-sites grid
        /// work on this subset, while Apply uses every ticked employee in _emps.
        /// </summary>
        private List<Pick> _shownEmps = new();
        /// <summary>
        /// Blocks the filter methods while combos are being filled, since clearing and adding items
        /// raises SelectionChanged before the lists are ready.
        /// </summary>
        private bool _ready;

        /// <summary>
        /// One row of either tick list: employees use DeptId and ProjectCode as their assigned
        /// project, locations use HasCoords and ProjectCode as their owning project.
        /// </summary>
        public sealed class Pick : INotifyPropertyChanged
        {
            public string Code { get; set; } = "";
            public string Display { get; set; } = "";
            /// <summary>
            /// Lowercased concatenation of code, number or project and name, matched with Contains
            /// against the lowercased search text.
            /// </summary>
            public string Search { get; set; } = "";
            public string ProjectCode { get; set; } = "";        // employee: assigned project
            public string DeptId { get; set; } = "";            // employee
            public bool HasCoords { get; set; }                  // location
            private bool _sel;
            public bool Selected
            {
                get => _sel;
                // Raising the change lets bound checkboxes update when code sets Selected, as
                // ChkAllEmps_Click does.
                set { _sel = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected))); }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// One active employee_sites row for the grid; despite its names, ProjectCode holds the
        /// location code and ProjectName the location's display text.
        /// </summary>
        public sealed class CurRow
        {
            public string EmpCode { get; set; } = "";
            public string EmpNo { get; set; } = "";
            public string EmpName { get; set; } = "";
            public string ProjectCode { get; set; } = "";
            public string ProjectName { get; set; } = "";
        }

        public EmployeeSitesPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // Without access the page is closed and nothing below runs, so _ready stays false and
            // every filter call does nothing.
            if (!PermissionGate.RequireAccess(this, "attendance", autoClose: true)) return;

            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            LoadAll();
            // _ready is set only after LoadAll so the two filter calls after it run once, on
            // complete lists.
            _ready = true;
            ApplyEmpFilter();
            ApplyLocFilter();

            // Attached after LoadAll has filled the department combo.
            try { Helpers.ComboSearch.Attach(cmbFDept); } catch { }

            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "attendance");
        }

        /// <summary>
        /// Builds a SQL predicate that treats a NULL is_deleted as '0' and rejects '1' or 'true' in
        /// any case; the prefix is a table alias with its dot, e.g. NotDel("pa.") tests
        /// pa.is_deleted.
        /// </summary>
        private static string NotDel(string a = "") => $"ISNULL(LOWER(CONVERT(VARCHAR(10), {a}is_deleted)), '0') NOT IN ('1','true')";

        #region Loading

        /// <summary>
        /// Fills all lists and combos from the database; any failure stops the load at that point
        /// and is shown as a red status.
        /// </summary>
        private void LoadAll()
        {
            try
            {
                var nmCol = Ar ? "aname" : "ename";

                // Projects (for the employee project filter).
                var pRows = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL(NULLIF({nmCol}, ''), aname) AS nm FROM projects WHERE {NotDel()} ORDER BY code");
                // Project code to display name, used only to label the two project combos.
                var projNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // The chosen-language name falls back to aname in SQL when empty, so nm is never
                // blank just because of language.
                foreach (DataRow r in pRows.Rows) projNames[r["code"]?.ToString() ?? ""] = r["nm"]?.ToString() ?? "";

                // Locations.
                var lRows = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, ISNULL(NULLIF({nmCol}, ''), aname) AS nm, ISNULL(project_code, N'') AS proj,
                        CASE WHEN ISNULL(latitude, 0) <> 0 AND ISNULL(longitude, 0) <> 0 THEN 1 ELSE 0 END AS hasc
                    FROM work_locations WHERE ISNULL(is_active, 1) = 1 ORDER BY code");
                _locs = new();
                _locByCode.Clear();
                foreach (DataRow r in lRows.Rows)
                {
                    string code = r["code"]?.ToString() ?? "";
                    string nm = r["nm"]?.ToString() ?? "";
                    string proj = r["proj"]?.ToString() ?? "";
                    // hasc is 1 only when both latitude and longitude are non-zero, so a site with
                    // one coordinate still counts as having none.
                    bool hasc = Convert.ToInt32(r["hasc"]) == 1;
                    var p = new Pick
                    {
                        Code = code, ProjectCode = proj, HasCoords = hasc,
                        Display = nm + "  [" + code + "]" + (proj.Length > 0 ? "  · " + proj : "")
                                + (hasc ? "" : (Ar ? "  ⚠ بلا إحداثيات" : "  ⚠ no coordinates")),
                        Search = $"{code} {nm} {proj}".ToLowerInvariant()
                    };
                    _locs.Add(p);
                    _locByCode[code] = p;
                }

                // Project filter for locations.
                cmbLocProject.Items.Clear();
                cmbLocProject.Items.Add(new ComboBoxItem { Content = Ar ? "مواقع كل المشاريع" : "Sites of all projects", Tag = "*" });
                // The site filter lists only projects that own at least one active location, not
                // every project.
                foreach (var code in _locs.Select(x => x.ProjectCode).Where(x => x.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(x => x))
                    cmbLocProject.Items.Add(new ComboBoxItem
                    {
                        Content = projNames.TryGetValue(code, out var n) ? $"{code} — {n}" : code,
                        Tag = code
                    });
                // Tag "*" on the first item means no filter in ApplyEmpFilter and ApplyLocFilter.
                cmbLocProject.SelectedIndex = 0;

                cmbFProject.Items.Clear();
                cmbFProject.Items.Add(new ComboBoxItem { Content = Ar ? "كل المشاريع" : "All projects", Tag = "*" });
                foreach (var kv in projNames.OrderBy(k => k.Key))
                    cmbFProject.Items.Add(new ComboBoxItem { Content = kv.Key + " — " + kv.Value, Tag = kv.Key });
                cmbFProject.SelectedIndex = 0;

                // Departments.
                var dnm = Ar ? "aname" : "ename";
                var dRows = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(NULLIF({dnm}, ''), aname) AS nm FROM departments ORDER BY nm");
                cmbFDept.Items.Clear();
                cmbFDept.Items.Add(new ComboBoxItem { Content = Ar ? "كل الأقسام" : "All departments", Tag = "*" });
                foreach (DataRow r in dRows.Rows)
                    cmbFDept.Items.Add(new ComboBoxItem { Content = r["nm"]?.ToString(), Tag = r["code"]?.ToString() });
                cmbFDept.SelectedIndex = 0;

                // Employees — with their assigned project, which is the split default.
                var enm = Ar ? "full_name_ar" : "full_name_en";
                // An employee's project is his most recent Active, non-deleted manpower assignment
                // by start_date, or empty when he has none; inactive, terminated and resigned
                // employees are left out.
                var eRows = DatabaseHelper.ExecuteQuery(
                    $@"SELECT e.emp_code, ISNULL(e.ee_no,'') AS ee_no, ISNULL(NULLIF(e.{enm},''), ISNULL(e.full_name_en, e.full_name_ar)) AS nm,
                        ISNULL(CONVERT(NVARCHAR(20), e.dept_id), '') AS dept_id,
                        ISNULL((SELECT TOP 1 pa.project_code FROM project_manpower_assign pa
                                 WHERE pa.emp_code = e.emp_code AND pa.status = 'Active' AND {NotDel("pa.")} ORDER BY pa.start_date DESC), '') AS proj
                    FROM employees e
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)), '1') IN ('1','true') AND {NotDel("e.")}
                      AND ISNULL(e.emp_status, '') NOT IN ('Terminated','Resigned')
                    ORDER BY nm");
                _emps = new List<Pick>();
                foreach (DataRow r in eRows.Rows)
                {
                    var code = r["emp_code"]?.ToString() ?? "";
                    var no = r["ee_no"]?.ToString() ?? "";
                    var nm = r["nm"]?.ToString() ?? "";
                    var proj = r["proj"]?.ToString() ?? "";
                    // The employee number is shown when present, otherwise the code; LoadCurrent
                    // and the template split this text back at " — ".
                    string shown = no.Length > 0 ? no : code;
                    _emps.Add(new Pick
                    {
                        Code = code,
                        ProjectCode = proj,
                        Display = shown + " — " + nm,
                        Search = $"{code} {no} {nm}".ToLowerInvariant(),
                        DeptId = r["dept_id"]?.ToString() ?? ""
                    });
                }
                UpdateStatus(Ar ? $"تم تحميل {_emps.Count:N0} موظف و {_locs.Count:N0} موقع" : $"Loaded {_emps.Count:N0} employees and {_locs.Count:N0} sites", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Narrows the employee list by project, department and text together; each call also
        /// requeries the current-sites grid.
        /// </summary>
        private void ApplyEmpFilter()
        {
            if (!_ready) return;
            var proj = (cmbFProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "*";
            var dept = (cmbFDept.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "*";
            var q = (txtEmpSearch.Text ?? "").Trim().ToLowerInvariant();

            _shownEmps = _emps.Where(x =>
                (proj == "*" || string.Equals(x.ProjectCode, proj, StringComparison.OrdinalIgnoreCase)) &&
                (dept == "*" || x.DeptId == dept) &&
                (q.Length == 0 || x.Search.Contains(q))).ToList();

            lstEmps.ItemsSource = _shownEmps;
            // The header checkbox shows ticked only when every shown employee is ticked; an empty
            // list leaves it clear.
            chkAllEmps.IsChecked = _shownEmps.Count > 0 && _shownEmps.All(x => x.Selected);
            UpdateEmpCount();
            LoadCurrent();
            // Choosing an employee project also moves the site filter to that project, which
            // raises LocFilter_Changed and re-filters the sites; a project with no locations has
            // no matching item, so the site filter stays as it was.
            if (proj != "*")
                foreach (ComboBoxItem it in cmbLocProject.Items)
                    if (string.Equals(it.Tag?.ToString(), proj, StringComparison.OrdinalIgnoreCase)) { cmbLocProject.SelectedItem = it; break; }
        }

        private void UpdateEmpCount()
        {
            // Counts ticks over all employees, including hidden ones, since filtering never clears
            // a tick.
            int sel = _emps.Count(x => x.Selected);
            txtEmpCount.Text = Ar ? $"المعروض {_shownEmps.Count:N0} · المحدد {sel:N0}" : $"Shown {_shownEmps.Count:N0} · Selected {sel:N0}";
        }

        private void ApplyLocFilter()
        {
            if (!_ready) return;
            var proj = (cmbLocProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "*";
            var q = (txtProjSearch.Text ?? "").Trim().ToLowerInvariant();
            // Because && binds tighter than ||, a ticked site stays listed whatever the filters,
            // so a tick is never hidden from the user.
            lstProjects.ItemsSource = _locs.Where(x => x.Selected ||
                (proj == "*" || string.Equals(x.ProjectCode, proj, StringComparison.OrdinalIgnoreCase)) &&
                (q.Length == 0 || x.Search.Contains(q))).ToList();
        }

        /// <summary>
        /// Falls back to the bare code for a location that is inactive or no longer loaded.
        /// </summary>
        private string LocName(string code) => _locByCode.TryGetValue(code, out var p) ? p.Display : code;

        /// <summary>
        /// Shows the active employee_sites rows of the employees currently shown, reading the whole
        /// table and filtering in memory.
        /// </summary>
        private void LoadCurrent()
        {
            try
            {
                var shownCodes = new HashSet<string>(_shownEmps.Select(x => x.Code), StringComparer.OrdinalIgnoreCase);
                // ToDictionary throws on a repeated employee code, which the catch turns into a
                // red status.
                var byCode = _emps.ToDictionary(x => x.Code, x => x, StringComparer.OrdinalIgnoreCase);
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, location_code FROM {TABLE} WHERE {NotDel()} ORDER BY emp_code, location_code");
                var rows = new List<CurRow>();
                foreach (DataRow r in dt.Rows)
                {
                    var ec = r["emp_code"]?.ToString() ?? "";
                    var lc = r["location_code"]?.ToString() ?? "";
                    if (!shownCodes.Contains(ec)) continue;
                    var disp = byCode.TryGetValue(ec, out var p) ? p.Display : ec;
                    // Splits the display text built in LoadAll, e.g. "1043 — Ali" gives number
                    // "1043" and name "Ali"; with no separator the code and whole text are used.
                    int dash = disp.IndexOf(" — ", StringComparison.Ordinal);
                    rows.Add(new CurRow
                    {
                        EmpCode = ec,
                        EmpNo = dash > 0 ? disp.Substring(0, dash) : ec,
                        EmpName = dash > 0 ? disp.Substring(dash + 3) : disp,
                        ProjectCode = lc,
                        ProjectName = LocName(lc)
                    });
                }
                dgCurrent.ItemsSource = rows;
                lblCurrent.Text = Ar ? $"المواقع الحالية للموظفين المعروضين ({rows.Count:N0})" : $"Current sites for the shown employees ({rows.Count:N0})";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Write

        /// <summary>
        /// One row per (employee, site), tracked through SyncService.
        /// Returns true when a row was added or flipped.
        /// </summary>
        private bool Upsert(string emp, int loc, bool deleted)
        {
            // The lookup ignores is_deleted on purpose, so a soft-deleted pair is found and
            // revived instead of inserted again.
            var exists = DatabaseHelper.ExecuteQuery(
                $"SELECT TOP 1 Id, ISNULL(CONVERT(INT, is_deleted), 0) AS d FROM {TABLE} WHERE emp_code = @e AND location_code = @l",
                new System.Data.SqlClient.SqlParameter("@e", emp),
                new System.Data.SqlClient.SqlParameter("@l", loc));
            bool had = exists.Rows.Count > 0;

            // Removing a pair that never existed is a no-op.
            if (deleted && !had) return false;
            // A row already in the wanted state, e.g. d = 0 when adding, changes nothing and
            // returns false, so callers' counts show only real changes.
            if (had && Convert.ToInt32(exists.Rows[0]["d"]) == (deleted ? 1 : 0)) return false;

            if (had)
            {
                // Flips the soft-delete flag in place, e.g. a row with d = 1 being added again
                // gets is_deleted = 0.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE} SET is_deleted = @d, pc_nm = @pc WHERE emp_code = @e AND location_code = @l",
                    new System.Data.SqlClient.SqlParameter("@d", deleted),
                    new System.Data.SqlClient.SqlParameter("@pc", Environment.MachineName),
                    new System.Data.SqlClient.SqlParameter("@e", emp),
                    new System.Data.SqlClient.SqlParameter("@l", loc));
            }
            else
            {
                // Reached only when adding, since the deleted-and-missing case returned above, so
                // new rows always start undeleted.
                DatabaseHelper.ExecuteNonQuery(
                    $"INSERT INTO {TABLE} (emp_code, location_code, is_deleted, company_id, Iding, pc_nm) VALUES (@e, @l, 0, @c, @u, @pc)",
                    new System.Data.SqlClient.SqlParameter("@e", emp),
                    new System.Data.SqlClient.SqlParameter("@l", loc),
                    new System.Data.SqlClient.SqlParameter("@c", App.CompanyId),
                    new System.Data.SqlClient.SqlParameter("@u", App.UserCode),
                    new System.Data.SqlClient.SqlParameter("@pc", Environment.MachineName));
            }

            if (_sync != null)
            {
                // The same anonymous object serves as key and values for the sync call, carrying
                // the new is_deleted state.
                var key = new { emp_code = emp, location_code = loc, is_deleted = deleted };
                if (had) _sync.TrackUpdate(TABLE, 0, key, key);
                else _sync.TrackInsert(TABLE, 0, key);
            }
            return true;
        }

        /// <summary>
        /// Keeps employees.work_location_id in step with the employee's sites. When it is not
        /// already one of them, it is set to his first site, preferring sites that have coordinates.
        /// </summary>
        private void SyncProfileSite(string emp)
        {
            // Any failure here is swallowed, so the site rows already written stay in place even
            // if the profile field is not updated.
            try
            {
                // Sites with both coordinates sort first, then by code; for sites 7 without
                // coordinates and 12 with, the order is 12, 7.
                var rows = DatabaseHelper.ExecuteQuery(
                    $@"SELECT s.location_code FROM {TABLE} s LEFT JOIN work_locations w ON w.code = s.location_code
                    WHERE s.emp_code = @e AND {NotDel("s.")}
                    ORDER BY CASE WHEN ISNULL(w.latitude, 0) <> 0 AND ISNULL(w.longitude, 0) <> 0 THEN 0 ELSE 1 END, s.location_code",
                    new System.Data.SqlClient.SqlParameter("@e", emp));
                // An employee with no active sites keeps whatever work_location_id he has.
                if (rows.Rows.Count == 0) return;
                var set = rows.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["location_code"])).ToList();

                var curRows = DatabaseHelper.ExecuteQuery("SELECT TOP 1 ISNULL(work_location_id, 0) AS wl FROM employees WHERE emp_code = @e",
                    new System.Data.SqlClient.SqlParameter("@e", emp));
                int cur = curRows.Rows.Count > 0 ? Convert.ToInt32(curRows.Rows[0]["wl"]) : 0;
                // If the profile points at any listed site, even one without coordinates, it is
                // left alone.
                if (set.Contains(cur)) return;   // already on one of them

                // With the order above the profile becomes site 12 when the current value is, say,
                // 0 or some unlisted site.
                int first = set[0];
                DatabaseHelper.ExecuteNonQuery("UPDATE employees SET work_location_id = @w WHERE emp_code = @e",
                    new System.Data.SqlClient.SqlParameter("@w", first),
                    new System.Data.SqlClient.SqlParameter("@e", emp));
                _sync?.TrackUpdate("employees", 0, new { emp_code = emp }, new { emp_code = emp, work_location_id = first });
            }
            catch { }
        }

        #endregion

        #region Bulk apply

        /// <summary>Adds or removes the tick-listed sites for every ticked employee.</summary>
        private void Apply(bool remove)
        {
            if (!PermissionGate.CanEdit("attendance")) { msgs.Show(Ar ? "ليست لديك صلاحية التعديل" : "You do not have edit permission"); return; }

            // Uses ticks over the full lists, so employees and sites hidden by the filters are
            // included too.
            var emps = _emps.Where(x => x.Selected).ToList();
            var locs = _locs.Where(x => x.Selected).ToList();
            if (emps.Count == 0) { msgs.Show(Ar ? "حدد موظفاً واحداً على الأقل" : "Select at least one employee"); return; }
            if (locs.Count == 0) { msgs.Show(Ar ? "حدد موقعاً واحداً على الأقل" : "Select at least one site"); return; }

            string names = string.Join("\n", locs.Select(p => p.Display));
            // The confirmation lists every ticked site's display text so the user sees exactly
            // what is written.
            if (!msk_ask.Show(remove
                ? (Ar ? $"إزالة {locs.Count} موقع من {emps.Count:N0} موظف؟\n\n{names}"
                      : $"Remove {locs.Count} site(s) from {emps.Count:N0} employee(s)?\n\n{names}")
                : (Ar ? $"تحديد {locs.Count} موقع لـ {emps.Count:N0} موظف؟ يبصمون منها وحدها.\n\n{names}"
                      : $"Set {locs.Count} site(s) for {emps.Count:N0} employee(s)? They will check in only there.\n\n{names}")))
                return;

            int rows = 0;
            try
            {
                foreach (var emp in emps)
                {
                    foreach (var loc in locs)
                    {
                        // Location codes that are not whole numbers are skipped, since the table
                        // keys sites by int.
                        if (!int.TryParse(loc.Code, out int lc)) continue;
                        // rows counts only pairs actually added or flipped, so re-adding existing
                        // sites reports 0.
                        if (Upsert(emp.Code, lc, remove)) rows++;
                    }
                    // Only adding updates the profile location; removing sites leaves
                    // work_location_id as it is.
                    if (!remove) SyncProfileSite(emp.Code);
                }
                UpdateStatus(remove
                    ? (Ar ? $"تمت إزالة {rows:N0} موقع ✓" : $"{rows:N0} site(s) removed ✓")
                    : (Ar ? $"تمت إضافة {rows:N0} موقع ✓ — تصل للتطبيق مع المزامنة" : $"{rows:N0} site(s) added ✓ — reaches the app with sync"), true);
                try { ActivityLog.Add(remove ? "DELETE" : "UPDATE", TABLE, string.Join(",", locs.Select(p => p.Code)), $"{emps.Count} employees", ""); } catch { }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            // Runs even after a failure so the grid reflects whatever was written before the
            // error.
            LoadCurrent();
        }

        #endregion

        #region Excel

        /// <summary>
        /// Writes a sample workbook whose headers are among the aliases BtnImport_Click looks for,
        /// so a filled template imports as is.
        /// </summary>
        private void BtnTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", FileName = "WorkHub_Employee_Sites_Template.xlsx" };
                if (dlg.ShowDialog() != true) return;

                // A few samples: the first employee gets two sites, to show several rows per person.
                var rows = new List<string[]>();
                var sampleEmp = _emps.FirstOrDefault();
                // Samples use sites with coordinates only; with fewer than two such sites the
                // second row is left out, and with no employee or site the sheet has only headers.
                var sampleLoc = _locs.FirstOrDefault(x => x.HasCoords);
                var sampleLoc2 = _locs.Where(x => x.HasCoords).Skip(1).FirstOrDefault();
                if (sampleEmp != null && sampleLoc != null)
                {
                    // Recovers the number and name from the "number — name" display text; a
                    // display without the separator gives an empty name.
                    var n = sampleEmp.Display.Split(" — ")[0];
                    var nm = sampleEmp.Display.Contains(" — ") ? sampleEmp.Display.Split(" — ")[1] : "";
                    rows.Add(new[] { n, nm, sampleLoc.ProjectCode, LocPlain(sampleLoc) });
                    if (sampleLoc2 != null) rows.Add(new[] { n, nm, sampleLoc2.ProjectCode, LocPlain(sampleLoc2) });
                }

                ExcelImportHelper.WriteTemplate(dlg.FileName, new[] { ("Sites",
                    new[] { "Employee No", "Employee Name (reference)", "Project", "Location" },
                    rows) });

                UpdateStatus(Ar ? "تم حفظ القالب — صف لكل موقع؛ الموظف ذو الموقعين يُكتب فى صفين" : "Template saved — one row per site; an employee with two sites takes two rows", true);
                // Opening the saved file in its default program is best effort; a failure there
                // does not change the saved status.
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); } catch { }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>'Riyadh [2]' lists as just "Riyadh"; keep it matchable back.</summary>
        private static string LocPlain(Pick l)
        {
            // For "Riyadh  [2]  · P1" the index points at "  [", giving "Riyadh"; when the name is
            // empty the index is 0 and the code is returned instead.
            int i = l.Display.IndexOf("  [", StringComparison.Ordinal);
            return i > 0 ? l.Display.Substring(0, i) : l.Code;
        }

        /// <summary>Resolves a sheet cell to a location code: numeric code, else name prefixed by project.</summary>
        private int ResolveLoc(string v, string proj, Dictionary<string, List<(int code, string proj, int lang)>> byName)
        {
            // Returns 0 for empty or unknown input, which the import treats as not found.
            v = (v ?? "").Trim();
            if (v.Length == 0) return 0;
            // A number counts as a code only when it matches a loaded code text exactly, so "012"
            // is not taken as 12 and is tried as a name instead.
            if (int.TryParse(v, out int n) && _locByCode.ContainsKey(v)) return n;
            if (!byName.TryGetValue(v.ToLowerInvariant(), out var ms) || ms.Count == 0) return 0;
            // Same project first, then the Arabic/English column it came from, then lowest code.
            return ms.OrderBy(x => proj.Length > 0 && string.Equals(x.proj, proj, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                     .ThenBy(x => x.lang)
                     .ThenBy(x => x.code).First().code;
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionGate.CanEdit("attendance")) { msgs.Show(Ar ? "ليست لديك صلاحية التعديل" : "You do not have edit permission"); return; }
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
            if (dlg.ShowDialog() != true) return;

            try
            {
                var sheets = ExcelImportHelper.ReadWorkbook(dlg.FileName);

                // Resolution maps: employee number or code -> emp_code; location code or name -> code.
                var empByKey = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Unlike LoadAll this does not filter on is_active or emp_status, so employees
                // hidden from the lists can still be imported.
                var eRows = DatabaseHelper.ExecuteQuery($"SELECT emp_code, ISNULL(ee_no, '') AS ee_no FROM employees WHERE {NotDel()}");
                foreach (DataRow r in eRows.Rows)
                {
                    var c = r["emp_code"]?.ToString()?.Trim() ?? "";
                    var no = r["ee_no"]?.ToString()?.Trim() ?? "";
                    // Codes always map to themselves and overwrite any number added earlier with
                    // the same text, so a code wins over another employee's number.
                    if (c.Length > 0) empByKey[c] = c;
                    // A number is added only when it is not already a key, so between two
                    // employees with the same number the first one read keeps it.
                    if (no.Length > 0 && !empByKey.ContainsKey(no)) empByKey[no] = c;
                }
                // Keys are trimmed lowercased names, so matching is case-insensitive even with the
                // default comparer.
                var locByName = new Dictionary<string, List<(int code, string proj, int lang)>>();
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    "SELECT code, ISNULL(aname, N'') AS an, ISNULL(ename, N'') AS en, ISNULL(project_code, N'') AS pr FROM work_locations WHERE ISNULL(is_active, 1) = 1").Rows)
                {
                    int code = Convert.ToInt32(r["code"]);
                    var pr = r["pr"]?.ToString() ?? "";
                    // Both languages resolve, so the usual receipt — an English sheet from an
                    // English machine — does not need its names translated first.
                    foreach (var (nm, lang) in new[] { (r["an"]?.ToString() ?? "", 0), (r["en"]?.ToString() ?? "", 1) })
                    {
                        var k = nm.Trim().ToLowerInvariant();
                        if (k.Length == 0) continue;
                        if (!locByName.TryGetValue(k, out var list)) locByName[k] = list = new();
                        list.Add((code, pr, lang));
                    }
                }

                // Per employee, the distinct site codes the file asks for, in file order.
                var want = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);   // emp_code -> sites
                var resultMsgs = new List<string>();
                int rows = 0;

                foreach (var sh in sheets)
                {
                    // Row 0 is taken as the header, so a sheet needs at least one data row after
                    // it.
                    if (sh.Rows.Count < 2) continue;
                    var hdr = sh.Header;
                    int cEmp = ExcelImportHelper.Col(hdr, "Employee No", "EE No", "Emp No", "Employee #", "Emp Code", "Employee Code", "Code", "رقم الموظف", "الرقم الوظيفى", "الرقم الوظيفي", "كود الموظف");
                    int cLoc = ExcelImportHelper.Col(hdr, "Location", "Site", "Location Map", "الموقع", "موقع العمل");
                    int cProj = ExcelImportHelper.Col(hdr, "Project", "Project No", "Project Code", "المشروع");
                    // Sheets lacking either column are skipped silently; the project column is
                    // optional.
                    if (cEmp < 0 || cLoc < 0) continue;   // not a sites sheet

                    for (int r = 1; r < sh.Rows.Count; r++)
                    {
                        var f = sh.Rows[r];
                        if (ExcelImportHelper.IsBlank(f)) continue;
                        var empRaw = ExcelImportHelper.Cell(f, cEmp);
                        var locRaw = ExcelImportHelper.Cell(f, cLoc);
                        var proj = ExcelImportHelper.Cell(f, cProj);
                        // Rows with both key cells empty are not counted, so rows stays 0 when no
                        // sheet had usable rows.
                        if (empRaw.Length == 0 && locRaw.Length == 0) continue;
                        rows++;

                        if (!empByKey.TryGetValue(empRaw, out var empCode))
                        { resultMsgs.Add(Ar ? $"[{sh.Name} {r+1}] الموظف غير موجود: {empRaw}" : $"[{sh.Name} {r+1}] Employee not found: {empRaw}"); continue; }
                        int loc = ResolveLoc(locRaw, proj, locByName);
                        if (loc <= 0)
                        { resultMsgs.Add(Ar ? $"[{sh.Name} {r+1}] الموقع غير موجود: {locRaw}" : $"[{sh.Name} {r+1}] Site not found: {locRaw}"); continue; }

                        if (!want.TryGetValue(empCode, out var set)) want[empCode] = set = new List<int>();
                        // The same site listed twice for one employee is kept once.
                        if (!set.Contains(loc)) set.Add(loc);
                    }
                }

                if (rows == 0) { msgs.Show(Ar ? "لم يُعثر على عمودى «رقم الموظف» و«الموقع» فى الملف." : "The file has no \"Employee No\" and \"Location\" columns."); return; }
                // When every row failed, up to 30 problems are shown and nothing is written.
                if (want.Count == 0) { msgs.Show(string.Join("\n", resultMsgs.Take(30))); return; }

                // Replace each listed employee's sites wholesale with what the file says —
                // otherwise importing a corrected list would leave the wrong site active next to the right one.
                int totalSites = want.Sum(x => x.Value.Count);
                if (!msk_ask.Show(Ar
                    ? $"سيُحدَّد {totalSites:N0} موقع لـ {want.Count:N0} موظف — وتُستبدل مواقعهم الحالية بما فى الملف." + (resultMsgs.Count > 0 ? $"\n\n⚠ {resultMsgs.Count:N0} صف به مشكلة سيُتجاهل." : "") + "\n\nمتابعة؟"
                    : $"{totalSites:N0} site(s) will be set for {want.Count:N0} employee(s) — their current sites are replaced by the file." + (resultMsgs.Count > 0 ? $"\n\n⚠ {resultMsgs.Count:N0} row(s) with problems will be skipped." : "") + "\n\nContinue?")) return;

                // Example: current sites {3, 5} and file {5, 9} remove 3, leave 5 unchanged and
                // add 9, giving added 1 and removed 1.
                int added = 0, removed = 0;
                // Only employees named in the file are touched; everyone else keeps his current
                // sites.
                foreach (var kv in want)
                {
                    // Drop what is no longer listed.
                    var cur = DatabaseHelper.ExecuteQuery(
                        $"SELECT location_code FROM {TABLE} WHERE emp_code = @e AND {NotDel()}",
                        new System.Data.SqlClient.SqlParameter("@e", kv.Key));
                    // Removals run before additions, and SyncProfileSite runs after both so it
                    // sees the final set.
                    foreach (DataRow dr in cur.Rows)
                    {
                        int lc = Convert.ToInt32(dr["location_code"]);
                        if (kv.Value.Contains(lc)) continue;
                        if (Upsert(kv.Key, lc, true)) removed++;
                    }
                    foreach (var lc in kv.Value) if (Upsert(kv.Key, lc, false)) added++;
                    SyncProfileSite(kv.Key);
                }

                try { ActivityLog.Add("IMPORT", TABLE, System.IO.Path.GetFileName(dlg.FileName), $"{want.Count} employees", ""); } catch { }
                UpdateStatus(Ar ? $"تم الاستيراد ✓ — {want.Count:N0} موظف · {added:N0} موقع مضاف · {removed:N0} مُزال" : $"Imported ✓ — {want.Count:N0} employees · {added:N0} added · {removed:N0} removed", true);

                // Problem rows are shown after a successful import, capped at 40 lines with an
                // ellipsis after them.
                if (resultMsgs.Count > 0)
                    msgs.Show((Ar ? $"صفوف لم تُستورد ({resultMsgs.Count:N0}):\n\n" : $"Rows not imported ({resultMsgs.Count:N0}):\n\n") + string.Join("\n", resultMsgs.Take(40)) + (resultMsgs.Count > 40 ? "\n…" : ""));
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            // Refreshes the grid in every outcome, including a cancelled confirmation or an error.
            LoadCurrent();
        }

        #endregion

        #region Events

        private void BtnAdd_Click(object sender, RoutedEventArgs e) => Apply(false);
        private void BtnRemove_Click(object sender, RoutedEventArgs e) => Apply(true);

        /// <summary>Removes one row's site from its employee.</summary>
        private void BtnDeleteOne_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionGate.CanEdit("attendance")) return;
            // The grid row's button carries its CurRow in Tag; any other sender is ignored.
            if ((sender as Button)?.Tag is not CurRow r) return;
            if (!msk_ask.Show(Ar ? $"إزالة «{r.ProjectName}» من {r.EmpName}؟" : $"Remove \"{r.ProjectName}\" from {r.EmpName}?")) return;
            // The removal skips SyncProfileSite, so the profile location is not adjusted here.
            try { if (int.TryParse(r.ProjectCode, out int lc)) Upsert(r.EmpCode, lc, true); UpdateStatus(Ar ? "تمت الإزالة ✓" : "Removed ✓", true); }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            LoadCurrent();
        }

        private void EmpFilter_Changed(object sender, SelectionChangedEventArgs e) => ApplyEmpFilter();
        private void LocFilter_Changed(object sender, SelectionChangedEventArgs e) => ApplyLocFilter();
        private void EmpSearch_Changed(object sender, TextChangedEventArgs e) => ApplyEmpFilter();
        private void ProjSearch_Changed(object sender, TextChangedEventArgs e) => ApplyLocFilter();

        private void ChkAllEmps_Click(object sender, RoutedEventArgs e)
        {
            bool on = chkAllEmps.IsChecked == true;
            // Only the shown employees are ticked or cleared; ticks on hidden employees stay as
            // they were.
            foreach (var x in _shownEmps) x.Selected = on;
            UpdateEmpCount();
        }

        /// <summary>Per row, so clicking the checkbox alone keeps the count right.</summary>
        private void EmpCheck_Click(object sender, RoutedEventArgs e) => UpdateEmpCount();
        /// <summary>
        /// _ready is cleared during the reload so combo events fired by LoadAll do not filter
        /// half-built lists; ticks are lost because new Pick objects replace the old.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) { _ready = false; LoadAll(); _ready = true; ApplyEmpFilter(); ApplyLocFilter(); }

        #endregion

        #region Chrome / theme / language

        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => Windows.ScreenHelp.Show(this);
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop host the page is closed through it; otherwise it is removed from
            // its content parent.
            if (Window.GetWindow(this) is desktop desktop) desktop.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status text and colour below are still set.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for success, red for failure.
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Swaps the page-level brush resources and the grid background together, so both themes
        /// set the same four keys.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
            }
        }

        private void ApplyLanguage()
        {
            // Arabic mirrors the whole page right to left.
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = Ar ? "مواقع بصمة الموظف" : "Employee Check-in Sites";
            txtPageSubtitle.Text = Ar ? "تحديد المواقع التى يبصم منها كل موظف" : "Set the sites each employee checks in at";
            lblEmpHeader.Text = Ar ? "١) اختر الموظفين" : "1) Select employees";
            lblFProject.Text = Ar ? "مشروع التسكين:" : "Assigned project:";
            lblFDept.Text = Ar ? "القسم:" : "Department:";
            txtEmpSearch.ToolTip = Ar ? "بحث بالاسم أو الرقم" : "Search by name or number";
            chkAllEmps.Content = Ar ? "تحديد الكل (المعروضون)" : "Select all (shown)";
            lblProjHeader.Text = Ar ? "٢) اختر المواقع" : "2) Select the sites";
            txtProjSearch.ToolTip = Ar ? "بحث فى المواقع" : "Search sites";
            btnAdd.Content = Ar ? "➕ إضافة المواقع للمحددين" : "➕ Add sites to selected";
            btnRemove.Content = Ar ? "➖ إزالة المواقع من المحددين" : "➖ Remove sites from selected";
            btnImport.Content = Ar ? "📥 استيراد من Excel" : "📥 Import from Excel";
            btnTemplate.Content = Ar ? "📄 القالب" : "📄 Template";
            txtHint.Text = Ar
                ? "الموظف الذى حُدِّدت له مواقع يبصم منها وحدها بدل كل مواقع مشروعه. بلا مواقع ⇒ مواقع مشروعه. «البصمة من أى موقع» فى ملف الموظف تغلب هذا الإعداد. الاستيراد: صف لكل موقع، ويحلّ محل مواقع كل موظف فى الملف."
                : "An employee with sites set here checks in only at those sites instead of all his project's sites. No sites ⇒ his project's sites. \"Check-in from any site\" on the employee file overrides this. Import: one row per site; replaces each listed employee's sites.";
            colNo.Header = Ar ? "رقم الموظف" : "EE No";
            colName.Header = Ar ? "الاسم" : "Name";
            colProject.Header = Ar ? "الموقع" : "Site";
            txtStatus.Text = Ar ? "جاهز" : "Ready";
        }

        #endregion
    }
}

/*
 * Lets the user assign one employee to a planned position in a project and records it as an active
 * row in project_manpower_assign. The constructor loads the project's positions, work sites and
 * active employees into cached lists and dropdowns. Picking an employee fills his job title, pay
 * and current project, pre-fills salary and allowances, and re-sorts positions so those matching
 * his job title come first. Saving checks for an active assignment in another project, asks before
 * moving him between positions or over-filling a full one, then inserts the row. It then sets his
 * site, refreshes position statuses and hands each change to the optional sync service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Controls;
using Work_Hub.Helpers;

namespace Work_Hub.Projects.Projects3
{
    public partial class ManpowerAssignWindow : Window
    {
        /// <summary>
        /// UI language selector: 0 gives the Arabic, right-to-left texts; any other value gives
        /// English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Stored from the constructor but not read by any method shown; saving inserts a new row
        /// whatever its value.
        /// </summary>
        private int _editId;
        private bool _isDarkMode;
        /// <summary>
        /// Every query filters on this code after doubling its single quotes, so a code containing
        /// an apostrophe still matches.
        /// </summary>
        private string _projectCode;
        /// <summary>
        /// Stays null when no connection string is configured or the service constructor throws;
        /// every sync step checks for null and is skipped, so changes then stay local.
        /// </summary>
        private Services.SyncService? _syncService;
        /// <summary>
        /// Read once at construction; it suppresses budget figures in the position list, the budget
        /// comparison line and the employee's pay summary.
        /// </summary>
        private bool _hideAmounts;
        /// <summary>
        /// Converted to text and matched against the site dropdown tags, so 0 selects the first
        /// entry unless a site's code is "0". Any value above 0 also stops the employee's own site
        /// from being pre-selected.
        /// </summary>
        private readonly int _presetSite;   // 0 = auto from the employee
        private bool _hasProjectSites;
        private bool _empHasSites;          // selected employee has personal check-in sites

        /// <summary>
        /// The order matters: texts and theme come first, then positions, sites and employees load
        /// before the change handlers are wired, so the first loads do not fire them.
        /// </summary>
        public ManpowerAssignWindow(string projectCode, int editId = 0, int language = 0, int presetSite = 0)
        {
            InitializeComponent();
            _projectCode = projectCode;
            _editId = editId;
            _language = language;
            _presetSite = presetSite;
            _isDarkMode = App.IsDarkMode;
            // A failure here is swallowed on purpose so the window still opens and works without
            // syncing.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }
            _hideAmounts = Services.PermissionGate.HideAmounts;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Positions load before employees because the match ranking and the vacancy count both
            // read _plans.
            LoadPositions();
            LoadSites();
            LoadEmployees();
            // Selecting a position recomputes the budget comparison; UpdatePosInfo hides it until
            // an employee is chosen.
            cmbPosition.SelectionChanged += (s, e) => UpdatePosInfo();
            // Live-search the positions: typing filters the dropdown by title or code.
            txtPosSearch.ToolTip = _language == 0
                ? "اكتب جزءاً من اسم الوظيفة أو كودها"
                : "Type part of the position name or code";
            // Each keystroke rebuilds the list from _plans with autoPick false, so the previously
            // selected position stays selected if it still passes the filter.
            txtPosSearch.TextChanged += (s, e) =>
            {
                RenderPositions(false);
                // Open the dropdown when the search has matches so the user sees them
                if (txtPosSearch.Text.Trim().Length > 0 && cmbPosition.Items.Count > 0)
                    cmbPosition.IsDropDownOpen = true;
            };
            // Typing a salary or allowance refreshes the budget comparison live; unparsable text
            // counts as 0 there.
            txtSalary.TextChanged += (s, e) => UpdatePosInfo();
            txtAllowances.TextChanged += (s, e) => UpdatePosInfo();
            // Respect the role's "don't show me the money" option: the salary / allowance
            // row is the budget breakdown — hide the whole row, not just the typed amounts.
            if (Services.PermissionGate.HideAmounts)
            {
                // Walks two logical parents up from the salary label and collapses that element,
                // hiding the label together with its sibling inputs. If the tree is shallower,
                // nothing is hidden.
                if (LogicalTreeHelper.GetParent(lblSalary) is FrameworkElement host &&
                    LogicalTreeHelper.GetParent(host) is FrameworkElement rowHost)
                    rowHost.Visibility = Visibility.Collapsed;
            }

            // Applied on Loaded rather than in the constructor so the gate sees the fully built
            // control tree.
            this.Loaded += (s, e) => Services.PermissionGate.ApplyToForm(this, "projects", false);   // view-only when the role lacks edit
        }

        /// <summary>
        /// Each position's assigned figure counts active, non-deleted assignment rows whose
        /// plan_code equals the position code. Headcount and budget fall back to 0 when null.
        /// </summary>
        private void LoadPositions()
        {
            try
            {
                // The quote-doubled code is embedded directly in the SQL literal.
                string safe = _projectCode.Replace("'", "''");
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    "SELECT p.position_code, p.position_desc, ISNULL(p.headcount, 0) AS headcount,\n" +
                    "                    ISNULL(CONVERT(NVARCHAR(50), p.job_title_id), '') AS job_title_id, ISNULL(p.budgeted_total, 0) AS budgeted_total,\n" +
                    "                    (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.plan_code = p.position_code AND a.is_deleted=0 AND a.status='Active') AS assigned\n" +
                    "                    FROM project_manpower_plan p WHERE p.project_code=N'" + safe + "' AND p.is_deleted=0 ORDER BY p.position_code");
                // The list is cleared only after the query returns, so a failed query leaves the
                // earlier cache in place. A conversion error part way through the loop leaves a
                // partial list, because the catch swallows it.
                _plans.Clear();
                foreach (DataRow r in dt.Rows)
                    _plans.Add((r["position_code"]?.ToString() ?? "", r["position_desc"]?.ToString()?.Trim() ?? "",
                                r["job_title_id"]?.ToString()?.Trim() ?? "",
                                Convert.ToDecimal(r["budgeted_total"]), Convert.ToInt32(r["headcount"]), Convert.ToInt32(r["assigned"])));
                // Positions are rendered without auto-pick because no employee is chosen yet.
                RenderPositions(false);
            }
            catch { }
        }

        /// <summary>Load the positions into the dropdown, filtered by the search box and
        /// optionally moving the positions that match the employee's job title to the top.
        /// Full positions stay listed — over-staffing is allowed, but with a confirmation.</summary>
        private void RenderPositions(bool autoPick)
        {
            // The current selection's code is captured before the items are cleared, so a refilter
            // can restore it.
            string prev = (cmbPosition.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            bool en = _language != 0;
            cmbPosition.Items.Clear();
            string q = txtPosSearch?.Text?.Trim() ?? "";
            // Each plan keeps its original index i. Matching positions sort first, and ties keep
            // the database order. The search is a case-insensitive substring test on code or
            // description; an empty box shows every position.
            var rows = _plans.Select((p, i) => (p, i, match: Matches(p.code, p.desc, p.jt)))
                .Where(x => q.Length == 0
                    || x.p.code.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || x.p.desc.Contains(q, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.match ? 1 : 0).ThenBy(x => x.i).ToList();

            // Holds the first vacant matching position when autoPick is set; an empty string means
            // none was found.
            string auto = "";
            foreach (var (p, _, match) in rows)
            {
                // Remaining can be negative after over-assignment. For example, headcount 3 with 4
                // assigned gives -1, which is still shown as full.
                int remaining = p.headcount - p.assigned;
                string b = _hideAmounts ? "" : (en ? $"   ·   Budget {p.budget:N0}" : $"   ·   الميزانية {p.budget:N0}");
                string f = remaining > 0 ? "" : (en ? "   · full" : "   · مكتملة");
                // Example label: "✔ P01 — Site Engineer (2/3)   ·   Budget 5,000". The tick and
                // bold weight mark a job-title match.
                string label = (match ? "✔ " : "") + p.code + " — " + p.desc + " (" + p.assigned + "/" + p.headcount + ")" + b + f;
                var item = new ComboBoxItem { Content = label, Tag = p.code, FontWeight = match ? FontWeights.SemiBold : FontWeights.Normal };
                if (remaining <= 0) item.Foreground = System.Windows.Media.Brushes.Gray;   // muted, still selectable
                cmbPosition.Items.Add(item);
                if (autoPick && match && remaining > 0 && auto.Length == 0) auto = p.code;             // first VACANT match
            }

            // Priority order: the auto-picked vacant match, then the previous selection, then the
            // first vacant position, then the first item. With an empty list the index stays -1
            // and nothing is selected.
            string preferred = auto.Length > 0 ? auto : prev;
            int idx = -1;
            for (int i = 0; i < cmbPosition.Items.Count; i++)
                if (cmbPosition.Items[i] is ComboBoxItem cbi && (cbi.Tag?.ToString() ?? "") == preferred && cbi.IsEnabled) { idx = i; break; }
            // The vacancy check reads _plans rather than the label, so it follows headcount minus
            // assigned.
            if (idx < 0)
                for (int i = 0; i < cmbPosition.Items.Count; i++)
                    if (cmbPosition.Items[i] is ComboBoxItem cbi && cbi.Tag?.ToString() is string c && _plans.Any(pp => pp.code == c && pp.headcount - pp.assigned > 0)) { idx = i; break; }
            // Falls back to a full position only when every listed position is full.
            if (idx < 0 && cmbPosition.Items.Count > 0) idx = 0;
            // Setting SelectedIndex can raise SelectionChanged, and UpdatePosInfo is called again
            // directly, so the info line is correct even when the index did not change.
            cmbPosition.SelectedIndex = idx;
            UpdatePosInfo();
        }

        /// <summary>Show the selected position's budget next to the salary/allowance being
        /// saved, so an over-budget assignment is obvious (a warning — never a block).</summary>
        private void UpdatePosInfo()
        {
            // Guards against calls made while the window's controls are still being created,
            // before this text block exists.
            if (txtPosInfo == null) return;
            string code = (cmbPosition.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            var p = _plans.FirstOrDefault(x => x.code == code);
            // The tuple default has a null code, which means the selected tag is not in _plans.
            // The line is hidden then, and also when amounts are hidden or no employee is
            // selected.
            if (_hideAmounts || code.Length == 0 || p.code == null || string.IsNullOrEmpty(_selectedEmpId))
            { txtPosInfo.Visibility = Visibility.Collapsed; return; }
            decimal.TryParse(txtSalary.Text?.Trim(), out decimal sal);
            decimal.TryParse(txtAllowances.Text?.Trim(), out decimal alw);
            // Example: budget 5,000 against salary 4,000 plus allowances 500 gives diff 500, shown
            // as "Saving 500" in green. Salary 5,200 with no allowances gives -200, shown as
            // "Exceeds by 200" in red.
            decimal diff = p.budget - (sal + alw);
            bool en = _language != 0;
            string rel = diff > 0 ? (en ? $"Saving {diff:N0}" : $"وفر {diff:N0}")
                       : diff < 0 ? (en ? $"Exceeds by {Math.Abs(diff):N0}" : $"تجاوز {Math.Abs(diff):N0}")
                       : (en ? "Matches the budget" : "مطابق للميزانية");
            txtPosInfo.Text = en
                ? $"Position budget: {p.budget:N0}   ·   Actual: {sal + alw:N0}   ·   {rel}"
                : $"ميزانية الوظيفة: {p.budget:N0}   ·   الفعلى: {sal + alw:N0}   ·   {rel}";
            txtPosInfo.Foreground = TB(diff >= 0 ? "#15803D" : "#B91C1C");   // over budget = red, at/under = green
            txtPosInfo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Lists only the project's active work locations. A null is_active counts as active, as do
        /// the values 1 and true in any letter case.
        /// </summary>
        private void LoadSites()
        {
            bool en = _language == 0;
            cmbSite.Items.Clear();
            try
            {
                // Despite its name, en is true for language 0, which picks the aname column and
                // the first text of each pair below. The name falls back to aname when the chosen
                // column is empty.
                string nm = en ? "aname" : "ename";
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL(NULLIF({nm},''), ISNULL(aname,'')) AS nm FROM work_locations\n" +
                    $"                    WHERE project_code = N'{_projectCode.Replace("'", "''")}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY code");
                // A leading item with an empty tag is always added. Its text depends on whether
                // the project has sites, and it means "no site chosen" when saving.
                _hasProjectSites = dt.Rows.Count > 0;
                cmbSite.Items.Add(new ComboBoxItem
                {
                    Content = _hasProjectSites
                        ? (en ? "— بدون تحديد —" : "— Not specified —")
                        : (en ? "— لا مواقع للمشروع (يبقى موقع الموظف كما هو) —" : "— No sites for this project (keep current) —"),
                    Tag = ""
                });
                foreach (DataRow r in dt.Rows)
                    cmbSite.Items.Add(new ComboBoxItem
                    {
                        Content = r["nm"]?.ToString() ?? "",
                        Tag = r["code"]?.ToString() ?? ""
                    });
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
            // With no project sites the dropdown is disabled, leaving only the empty-tag entry, so
            // saving takes the follow-site branch.
            cmbSite.IsEnabled = _hasProjectSites;
            // Runs even after a load error, so the first entry is selected whenever any items
            // exist.
            SelectSite(_presetSite.ToString());
        }

        private void SelectSite(string code)
        {
            // Defaults to the first entry (the no-site item) when no tag equals the code.
            int idx = 0;
            for (int i = 0; i < cmbSite.Items.Count; i++)
                if (cmbSite.Items[i] is ComboBoxItem cbi && (cbi.Tag?.ToString() ?? "") == code) { idx = i; break; }
            if (cmbSite.Items.Count > 0) cmbSite.SelectedIndex = idx;
        }

        /// <summary>When the chosen employee already has personal sites (attendance sites only),
        /// choosing an assignment site must not overwrite them — show that below the field.</summary>
        private void UpdateSiteForEmployee()
        {
            bool en = _language == 0;
            // Recomputed on every employee selection; an empty selection clears the flag and
            // re-enables the dropdown when the project has sites.
            _empHasSites = _selectedEmpId.Length > 0 && Services.ProjectDaySource.HasSites(_selectedEmpId);
            // Disabling the dropdown stops the user from choosing a site, and saving also ignores
            // the selection while this flag is set.
            cmbSite.IsEnabled = _hasProjectSites && !_empHasSites;
            txtSiteHint.Visibility = _empHasSites ? Visibility.Visible : Visibility.Collapsed;
            txtSiteHint.Text = en
                ? "لهذا الموظف مواقع بصمة محددة، وتُعدَّل من شاشة «مواقع بصمة الموظف»."
                : "This employee has specific check-in sites; change them in «Employee Check-in Sites».";
            // Pre-select his own assigned site (only when no particular site was requested).
            if (_presetSite > 0 || _selectedEmpId.Length == 0) return;
            try
            {
                // Reads the employee's current work_location_id as text. If it is null or matches
                // no tag, SelectSite falls back to the first entry; any error is ignored and the
                // current selection is kept.
                string cur = DatabaseHelper.ExecuteScalar<string>(
                    $"SELECT ISNULL(CONVERT(NVARCHAR(20), work_location_id), '') FROM employees WHERE emp_code = N'{_selectedEmpId.Replace("'", "''")}'") ?? "";
                SelectSite(cur.Trim());
            }
            catch { }
        }

        /// <summary>
        /// Maps employee code to the "badge — name" text shown in the picker. It is rebuilt on each
        /// employee load.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();
        /// <summary>
        /// Position cache shared by rendering, matching, the budget line and the save-time checks;
        /// assigned reflects the moment of loading and is not refreshed after a save.
        /// </summary>
        private readonly List<(string code, string desc, string jt, decimal budget, int headcount, int assigned)> _plans = new();
        /// <summary>
        /// Empty means no employee is chosen; the budget line, site pre-selection and saving all
        /// test this.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Both job-title fields are reset on every selection and refilled from the database, so
        /// Matches only sees the current employee's title.
        /// </summary>
        private string _empJt = "";       // employee's job title code
        private string _empJtName = "";   // employee's job title name (for matching the position description)

        /// <summary>
        /// Only active employees are listed, sorted by the name column of the current language. A
        /// null English name falls back to the Arabic one.
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                string col = _language == 0 ? "full_name_ar" : "full_name_en";
                // This query goes through Services.RawDb, while the rest of the window uses
                // DatabaseHelper.
                DataTable dt = Services.RawDb.ExecuteQuery($"SELECT emp_code, ISNULL({col}, full_name_ar) AS ename FROM employees WHERE  is_active=1 ORDER BY {col}");
                foreach (DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString() ?? "";
                    string name = r["ename"]?.ToString() ?? "";
                    // Prefers the cached badge number for display, and falls back to the employee
                    // code when the badge is empty. The picker's value is always the code.
                    string badge = EmployeeNoCache.Get(code);
                    string display = $"{(badge.Length > 0 ? badge : code)} — {name}";
                    _empNames[code] = display;
                    searchEmployee.AddItem(display, code);
                }
            }
            catch { }
        }
        /// <summary>
        /// Opens the popup and then the search control inside it, so the list shows at once on
        /// click.
        /// </summary>
        private void EmployeePicker_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>
        /// An empty code resets the picker text, collapses the info panel and re-renders positions
        /// in plain order, because the job-title fields have just been cleared.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            _selectedEmpId = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : e.Name;
            popupEmployee.IsOpen = false;
            // Cleared before the site update and the queries, so a failed lookup leaves no title
            // from the previous employee.
            _empJt = ""; _empJtName = "";
            UpdateSiteForEmployee();
            if (string.IsNullOrEmpty(_selectedEmpId)) { brdEmpInfo.Visibility = Visibility.Collapsed; RenderPositions(false); return; }

            // Employee's job title + department + salary (to size up the fit) and where he already works.
            bool en = _language == 0;
            string safe = _selectedEmpId.Replace("'", "''");
            string dept = "", otherProj = "", curPlan = "";
            try
            {
                // As in LoadSites, en is true for language 0 and selects the aname columns,
                // falling back to aname when the chosen name is empty.
                string jn = en ? "aname" : "ename", dn = en ? "aname" : "ename";
                DataTable d = DatabaseHelper.ExecuteQuery($@"SELECT ISNULL(CONVERT(NVARCHAR(50), e.job_title_id), '') AS jt,
                        ISNULL(NULLIF(j.{jn}, ''), ISNULL(j.aname, '')) AS jt_name, ISNULL(NULLIF(d.{dn}, ''), ISNULL(d.aname, '')) AS dept
                    FROM employees e LEFT JOIN job_titles j ON j.code = e.job_title_id LEFT JOIN departments d ON d.code = e.dept_id
                    WHERE e.emp_code = N'{safe}'");
                if (d.Rows.Count > 0) { _empJt = d.Rows[0]["jt"]?.ToString()?.Trim() ?? ""; _empJtName = d.Rows[0]["jt_name"]?.ToString()?.Trim() ?? ""; dept = d.Rows[0]["dept"]?.ToString()?.Trim() ?? ""; }
                // Takes one active assignment, preferring a row in this project and then the
                // latest start date. The info panel can therefore say he is already here rather
                // than elsewhere.
                DataTable o = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 project_code, plan_code FROM project_manpower_assign WHERE emp_code = N'{safe}' AND status = 'Active' AND is_deleted = 0 ORDER BY CASE WHEN project_code = N'{_projectCode.Replace("'", "''")}' THEN 0 ELSE 1 END, start_date DESC");
                if (o.Rows.Count > 0) { otherProj = o.Rows[0]["project_code"]?.ToString()?.Trim() ?? ""; curPlan = o.Rows[0]["plan_code"]?.ToString()?.Trim() ?? ""; }
            }
            catch { }

            // Pre-fill the actual salary (latest record, else the master one) and allowances,
            // so HR can see what he currently gets and change it if it differs for this project.
            decimal sal = 0, alw = 0;
            try
            {
                // The newest current salary record wins. If it is missing, null or zero, the
                // employee's master basic_salary is read instead.
                DataTable s = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 basic_salary FROM employee_salaries WHERE emp_id=N'" + safe + "' AND is_current=1 ORDER BY effective_date DESC");
                if (s.Rows.Count > 0 && s.Rows[0]["basic_salary"] != DBNull.Value) sal = Convert.ToDecimal(s.Rows[0]["basic_salary"]);
            }
            catch { }
            // A genuine zero salary also triggers this fallback, because zero cannot be told apart
            // from "not found".
            if (sal == 0)
                try
                {
                    DataTable s = DatabaseHelper.ExecuteQuery("SELECT basic_salary FROM employees WHERE emp_code=N'" + safe + "'");
                    if (s.Rows.Count > 0 && s.Rows[0]["basic_salary"] != DBNull.Value) sal = Convert.ToDecimal(s.Rows[0]["basic_salary"]);
                }
                catch { }
            try
            {
                // Sums active, non-deleted allowances. Null is_active counts as active and null
                // is_deleted as not deleted, so legacy rows are included. Type 1 is excluded so
                // the basic salary is not counted twice.
                DataTable s = DatabaseHelper.ExecuteQuery("SELECT ISNULL(SUM(amount),0) AS alw FROM employee_allowances WHERE emp_id=N'" + safe + "' " +
                                                          "AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') " +
                                                          "AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') " +
                                                          "AND ISNULL(allowance_type_id,0) <> 1");   // 1 = basic salary, counted above
                if (s.Rows.Count > 0 && s.Rows[0]["alw"] != DBNull.Value) alw = Convert.ToDecimal(s.Rows[0]["alw"]);
            }
            catch { }
            // "0.##" drops trailing zeros, so 4500.50 shows as 4500.5 and 0 shows as 0. Setting
            // the text fires the handlers that refresh the budget line.
            txtSalary.Text = sal.ToString("0.##");
            txtAllowances.Text = alw.ToString("0.##");

            var lines = new List<string>();
            lines.Add((en ? "المسمى الوظيفى: " : "Job title: ")
                + (_empJtName.Length > 0 ? _empJtName : (en ? "غير محدد" : "Not set"))
                + (dept.Length > 0 ? (en ? "   ·   القسم: " : "   ·   Department: ") + dept : ""));
            if (!_hideAmounts)
                lines.Add(en ? $"الراتب: {sal:N0}   ·   البدلات: {alw:N0}   ·   الإجمالى: {sal + alw:N0}"
                             : $"Salary: {sal:N0}   ·   Allowances: {alw:N0}   ·   Total: {sal + alw:N0}");
            if (otherProj.Length > 0)
            {
                if (string.Equals(otherProj, _projectCode, StringComparison.OrdinalIgnoreCase))
                {
                    // Shows the position's description from _plans, or the raw plan code when the
                    // position is not in the cache.
                    string myPos = _plans.FirstOrDefault(pp => pp.code == curPlan).desc ?? curPlan;
                    lines.Add(en ? $"📌 معيّن حالياً فى هذا المشروع على «{myPos}» — اختيار وظيفة أخرى ينقله إليها (بعد التأكيد)"
                                 : $"📌 Currently in this project as \"{myPos}\" — choosing another position moves him (after confirmation)");
                }
                else lines.Add(en ? "⚠️ معيّن حالياً فى المشروع " + otherProj : "⚠️ Currently assigned to project " + otherProj);
            }

            // Matching positions are listed first and marked ✔, so HR can see the fit at a glance.
            int match = _plans.Count(p => Matches(p.code, p.desc, p.jt) && p.headcount - p.assigned > 0);
            // The count uses the same Matches test as the list but counts only positions with
            // remaining headcount, so it can be lower than the number of ticked items.
            lines.Add(match > 0 ? (en ? $"✔ {match} وظيفة شاغرة مطابقة لمسماه — تظهر أولاً فى القائمة" : $"✔ {match} vacant position(s) match the job title — listed first")
                               : (en ? "لا توجد وظيفة شاغرة بنفس المسمى — اختر الأنسب من القائمة" : "No vacant position with the same job title — choose the closest one"));
            txtEmpInfo.Text = string.Join("\n", lines);
            brdEmpInfo.Visibility = Visibility.Visible;

            RenderPositions(true);   // auto-select the first VACANT match (full ones stay listed below it)
        }

        /// <summary>Does this position's attached job title match the employee's job title
        /// (exactly), or contain the employee's job-title name?</summary>
        private bool Matches(string code, string desc, string jt)
        {
            // A title-id match wins on its own. Both ids must be non-empty so two blank ids never
            // match.
            if (_empJt.Length > 0 && jt.Length > 0 && string.Equals(jt, _empJt, StringComparison.OrdinalIgnoreCase)) return true;
            // Name matching needs at least three characters on both sides, so very short titles or
            // descriptions cannot match by accident.
            if (_empJtName.Length < 3 || desc.Length < 3) return false;
            // The substring test runs both ways and ignores case. For example, title "Engineer"
            // matches description "Site Engineer", and description "Driver" matches title "Heavy
            // Driver".
            return desc.IndexOf(_empJtName, StringComparison.OrdinalIgnoreCase) >= 0 || _empJtName.IndexOf(desc, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        /// <summary>
        /// Closing the search closes the popup too, so the picker text is never left behind an open
        /// popup.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        /// <summary>
        /// Save order: validate, check other projects, handle a move or a full position, insert,
        /// set the site, sync the insert, mark the target Filled, reopen the old position. Any
        /// exception is shown, and the window stays open.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // The add permission is checked here even if the form is otherwise editable.
            if (!Services.PermissionGate.CanAdd("projects")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string planCode = "";
                if (cmbPosition.SelectedItem is ComboBoxItem planCb)
                    planCode = planCb.Tag?.ToString() ?? "";

                // The position is validated before the employee; each failure shows a message and
                // returns without any database change.
                if (string.IsNullOrEmpty(planCode))
                {
                    msgs.Show(_language != 0 ? "Select position" : "اختر الوظيفة");
                    return;
                }

                string safePlan = planCode.Replace("'", "''");
                string empCode = _selectedEmpId.Trim();

                if (string.IsNullOrEmpty(empCode))
                {
                    msgs.Show(_language != 0 ? "Select employee" : "اختر الموظف");
                    return;
                }

                // Unparsable salary or allowance text is saved as 0, and total is their sum.
                decimal.TryParse(txtSalary.Text?.Trim(), out decimal salary);

                decimal.TryParse(txtAllowances.Text?.Trim(), out decimal allowances);

                decimal total = salary + allowances;

                DateTime? startDate = dpStart.SelectedDate;
                string notes = txtNotes.Text?.Trim().Replace("'", "''") ?? "";

                // An employee is on one project at a time — if he's already assigned
                // to another project, stop.
                string safeE = empCode.Replace("'", "''");
                // Looks only at active, non-deleted rows in other projects. Moving between
                // projects goes through the transfer action, so saving stops here.
                DataTable curP = DatabaseHelper.ExecuteQuery(
                    $@"SELECT TOP 1 a.project_code, ISNULL(p.position_desc, a.plan_code) AS pos
                    FROM project_manpower_assign a LEFT JOIN project_manpower_plan p ON p.position_code = a.plan_code
                    WHERE a.emp_code=N'{safeE}' AND a.project_code<>N'{_projectCode.Replace("'", "''")}' AND a.status='Active' AND a.is_deleted=0
                    ORDER BY a.start_date DESC");
                if (curP.Rows.Count > 0)
                {
                    string cp = curP.Rows[0]["project_code"]?.ToString() ?? "";
                    string posN = curP.Rows[0]["pos"]?.ToString() ?? "";
                    msgs.Show(_language != 0
                        ? $"This employee is currently assigned to project \"{cp}\" (position: {posN}).\n\n" +
                          $"An employee cannot be assigned to two projects. To move him, use the \"Transfer\" button on his row in project \"{cp}\"."
                        : $"هذا الموظف معيَّن حالياً على المشروع «{cp}» (الوظيفة: {posN}).\n\n" +
                          $"لا يُعيَّن الموظف على مشروعين. لنقله استخدم زر «نقل» من سطره فى المشروع «{cp}».");
                    return;
                }

                // If this employee is already assigned to ANOTHER position in this project,
                // ASK before moving him. "Move" replaces the old assignment
                // row — he leaves the old position; his personnel profile is untouched.
                DataTable existing = DatabaseHelper.ExecuteQuery(
                    $@"SELECT Id, plan_code FROM project_manpower_assign WHERE project_code=N'{_projectCode.Replace("'", "''")}' AND emp_code=N'{safeE}' AND status='Active' AND is_deleted=0");
                string movedFrom = "";
                // Reads only the first active row for this employee in this project.
                if (existing.Rows.Count > 0)
                {
                    string oldPlan = existing.Rows[0]["plan_code"]?.ToString() ?? "";
                    // Re-assigning to the same position is refused before any change is made.
                    if (string.Equals(oldPlan, planCode, StringComparison.OrdinalIgnoreCase)) { msgs.Show(_language != 0 ? "Employee is already assigned to this position" : "هذا الموظف معيّن بالفعل على هذه الوظيفة"); return; }
                    string oldName = _plans.FirstOrDefault(pp => pp.code == oldPlan).desc ?? oldPlan;
                    // A cancelled prompt returns with nothing changed. On confirmation the old row
                    // is soft-deleted before the new one is inserted.
                    if (!msk_ask.Show(_language != 0
                            ? $"The employee is currently assigned to \"{oldName}\".\n\nMove him to the selected position? (his old assignment is removed and that slot becomes vacant)"
                            : $"الموظف معيّن حالياً على «{oldName}».\n\nنقله إلى الوظيفة المختارة؟ (يُحذف تعيينه القديم وتصبح خانته شاغرة)",
                            _language != 0 ? "Yes — move" : "نعم — نقل", _language != 0 ? "Cancel" : "إلغاء"))
                        return;
                    // remove the old assignment row — an employee can't be staffed in two positions at once
                    int existingId = Convert.ToInt32(existing.Rows[0]["Id"]);
                    // The row is soft-deleted with the current user as modifier; it stays in the
                    // table.
                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE project_manpower_assign SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE Id={existingId}");
                    // Sync the REMOVAL to the remote — a local-only delete would make
                    // the next download resurrect the old row.
                    if (_syncService != null)
                    {
                        // The row is re-read after the update so the sync payload carries its
                        // stored values, including is_deleted = 1.
                        DataTable cur = DatabaseHelper.ExecuteQuery($"SELECT * FROM project_manpower_assign WHERE Id={existingId}");
                        if (cur.Rows.Count > 0)
                        {
                            var updated = new Dictionary<string, object?>();
                            // Id, Iding and pc_nm are left out of the payload; a DBNull value
                            // becomes null.
                            foreach (DataColumn col in cur.Columns)
                                if (!col.ColumnName.Equals("Id", StringComparison.OrdinalIgnoreCase)
                                    && !col.ColumnName.Equals("Iding", StringComparison.OrdinalIgnoreCase)
                                    && !col.ColumnName.Equals("pc_nm", StringComparison.OrdinalIgnoreCase))
                                    updated[col.ColumnName] = cur.Rows[0][col] != DBNull.Value ? cur.Rows[0][col] : null;
                            _syncService.TrackUpdate("project_manpower_assign", existingId, new { Id = existingId }, updated);
                        }
                    }
                    movedFrom = oldPlan;
                }
                else
                {
                    // No previous assignment in this project — but the position itself
                    // may be full: confirm once before adding another.
                    var tgt = _plans.FirstOrDefault(pp => pp.code == planCode);
                    // The full check uses the cached counts. A position missing from _plans skips
                    // the prompt, and the user can choose to over-assign.
                    if (tgt.code != null && (tgt.headcount - tgt.assigned) <= 0
                        && !msk_ask.Show(_language != 0
                            ? $"\"{tgt.desc}\" is full ({tgt.assigned}/{tgt.headcount}).\n\nAssigning here exceeds the planned headcount — continue?"
                            : $"وظيفة «{tgt.desc}» مكتملة ({tgt.assigned}/{tgt.headcount}).\n\nالتعيين فيها زيادة على العدد المخطّط — متابعة؟",
                            _language != 0 ? "Yes — assign" : "نعم — تعيين", _language != 0 ? "Cancel" : "إلغاء"))
                        return;
                }

                // A missing date becomes SQL NULL; otherwise it is written as a yyyy-MM-dd
                // literal.
                string startDateSql = startDate.HasValue ? $"'{startDate.Value:yyyy-MM-dd}'" : "NULL";

                // Link synchronously — this row is immediately read back below for sync
                // tracking, so the server-side identity must already be in place.
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO project_manpower_assign (plan_code, project_code, emp_code, actual_salary, actual_allowances, actual_total,
                    start_date, status, notes, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{safePlan}', N'{_projectCode.Replace("'", "''")}', N'{safeE}', {salary}, {allowances}, {total},
                    {startDateSql}, N'Active', N'{notes}',
                    {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                // The employee's visiting site. The picker explicitly asks for the project
                // site, so it counts as an explicit decision — EXCEPT when the employee has
                // personal attendance sites, which must not be overwritten.
                var siteCb = cmbSite.SelectedItem as ComboBoxItem;
                // Site tags that are empty or non-numeric count as 0 and go to the follow-site
                // branch.
                int siteId = int.TryParse(siteCb?.Tag?.ToString(), out var sid) ? sid : 0;
                // An employee with personal check-in sites always takes the follow-site branch,
                // whatever site is shown in the dropdown.
                if (siteId > 0 && !_empHasSites)
                    Services.ProjectDaySource.SetSite(empCode, siteId, _syncService);
                else
                    // "no site selected" = the employee FOLLOWS his assigned site — a stale
                    // explicit site from before would keep him on the old project's site.
                    Services.ProjectDaySource.FollowSite(empCode, _projectCode, _syncService);

                if (_syncService != null)
                {
                    // The row just inserted is found again as the newest active row for this
                    // employee and project, by highest Id. Its Id is the key the sync tracker
                    // records.
                    var rows = DatabaseHelper.ExecuteQuery(
                        $@"SELECT TOP 1 * FROM project_manpower_assign WHERE project_code=N'{_projectCode.Replace("'", "''")}' AND emp_code=N'{safeE}' AND status='Active' AND is_deleted=0 ORDER BY Id DESC");
                    if (rows != null && rows.Rows.Count > 0)
                    {
                        var dataRow = rows.Rows[0]; int empId = Convert.ToInt32(dataRow["Id"]);
                        // Despite its name, empId holds the assignment row's Id, not the
                        // employee's.
                        var newInfo = new { plan_code = dataRow["plan_code"], project_code = dataRow["project_code"], emp_code = dataRow["emp_code"], actual_salary = dataRow["actual_salary"], actual_allowances = dataRow["actual_allowances"], actual_total = dataRow["actual_total"], start_date = dataRow["start_date"], end_date = dataRow["end_date"], status = dataRow["status"], transfer_to_project = dataRow["transfer_to_project"], transfer_date = dataRow["transfer_date"], notes = dataRow["notes"], is_deleted = dataRow["is_deleted"], company_id = dataRow["company_id"] };
                        _syncService.TrackInsert("project_manpower_assign", empId, newInfo);
                    }
                }

                // assigned count is recounted: if the position is now full, the job is filled
                DataTable cntDt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT headcount, (SELECT COUNT(*) FROM project_manpower_assign WHERE plan_code = N'{safePlan}' AND is_deleted=0 AND status='Active') AS assigned FROM project_manpower_plan WHERE position_code = N'{safePlan}'");
                // The count now includes the new row. For example, headcount 2 with 2 active rows
                // marks the position Filled. A position missing from the plan table is left as it
                // is.
                if (cntDt.Rows.Count > 0)
                {
                    int headcount = Convert.ToInt32(cntDt.Rows[0]["headcount"]);
                    int assCount = Convert.ToInt32(cntDt.Rows[0]["assigned"]);
                    // A position that is not yet full keeps its current status; this step never
                    // sets Open.
                    if (assCount >= headcount)
                    {
                        // Only the target position's status and modified date change.
                        DatabaseHelper.ExecuteNonQuery($"UPDATE project_manpower_plan SET status='Filled', modified_date=GETDATE() WHERE position_code = N'{safePlan}'");
                        if (_syncService != null)
                        {
                            var planDt = DatabaseHelper.ExecuteQuery($"SELECT * FROM project_manpower_plan WHERE position_code = N'{safePlan}'");
                            if (planDt != null && planDt.Rows.Count > 0)
                            {
                                var planRow = planDt.Rows[0]; int planId = Convert.ToInt32(planRow["Id"]);
                                var planInfo = new { project_code = planRow["project_code"], position_code = planRow["position_code"], job_title_id = planRow["job_title_id"], position_desc = planRow["position_desc"], headcount = planRow["headcount"], budgeted_salary = planRow["budgeted_salary"], budgeted_allowances = planRow["budgeted_allowances"], budgeted_total = planRow["budgeted_total"], priority = planRow["priority"], required_from = planRow["required_from"], required_to = planRow["required_to"], status = planRow["status"], notes = planRow["notes"], is_deleted = planRow["is_deleted"], company_id = planRow["company_id"] };
                                // The plan update is keyed by position_code, not Id, in the sync
                                // payload.
                                _syncService.TrackUpdate("project_manpower_plan", planId, new { position_code = planRow["position_code"] }, planInfo);
                            }
                        }
                    }
                }

                // The old position's occupancy went DOWN — reopen it if it dropped below
                // its headcount (otherwise it stays 'Filled' with a hole nobody fills).
                if (movedFrom.Length > 0)
                {
                    try
                    {
                        string safeOld = movedFrom.Replace("'", "''");
                        // Recounts the old position in SQL. Fewer active rows than headcount sets
                        // Open, otherwise Filled, and a null headcount counts as 0.
                        DatabaseHelper.ExecuteNonQuery(
                            $@"UPDATE project_manpower_plan SET status = CASE WHEN (SELECT COUNT(*) FROM project_manpower_assign WHERE plan_code=N'{safeOld}' AND is_deleted=0 AND status='Active') >= ISNULL(headcount,0) THEN N'Filled' ELSE N'Open' END,
                            modified_date=GETDATE() WHERE position_code=N'{safeOld}'");
                        if (_syncService != null)
                        {
                            var pDt = DatabaseHelper.ExecuteQuery($"SELECT * FROM project_manpower_plan WHERE position_code=N'{safeOld}'");
                            if (pDt.Rows.Count > 0)
                            {
                                // The payload is built the same way as for the removed assignment:
                                // all columns except Id, Iding and pc_nm, with DBNull turned into
                                // null.
                                var oldInfo = new Dictionary<string, object?>();
                                foreach (DataColumn col in pDt.Columns)
                                    if (!col.ColumnName.Equals("Id", StringComparison.OrdinalIgnoreCase)
                                        && !col.ColumnName.Equals("Iding", StringComparison.OrdinalIgnoreCase)
                                        && !col.ColumnName.Equals("pc_nm", StringComparison.OrdinalIgnoreCase))
                                        oldInfo[col.ColumnName] = pDt.Rows[0][col] != DBNull.Value ? pDt.Rows[0][col] : null;
                                _syncService.TrackUpdate("project_manpower_plan", Convert.ToInt32(pDt.Rows[0]["Id"]),
                                                         new { position_code = pDt.Rows[0]["position_code"] }, oldInfo);
                            }
                        }
                    }
                    catch { }
                }

                // A true dialog result lets the caller know an assignment was saved.
                DialogResult = true;
                Close();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }
        /// <summary>
        /// A false dialog result means nothing was saved by this window.
        /// </summary>
        private void BtnCancel_Click(object s, RoutedEventArgs e) { DialogResult = false; Close(); }

        /// <summary>
        /// Replaces the window-level brush resources by key, so bound elements restyle at once. The
        /// search control gets the same theme when it exists.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["LabelBrush"] = TB("#94A3B8");
                Resources["ValueBrush"] = TB("#E2E8F0");
                Resources["InputBgBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["LabelBrush"] = TB("#475569");
                Resources["ValueBrush"] = TB("#1E293B");
                Resources["InputBgBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Parses a colour string into a new brush each call; an invalid string throws from the
        /// converter.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Language 0 gives right-to-left layout and Arabic texts; any other value gives English
        /// left-to-right.
        /// </summary>
        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtTitle.Text = isAr ? "تعيين موظف" : "Assign Employee";
            txtSubtitle.Text = isAr ? "المشروع: " + _projectCode : "Project: " + _projectCode;
            lblPosition.Text = isAr ? "الوظيفة *  (اكتب فى المربع للبحث — المكتملة تُعيَّن زيادةً بتأكيد)"
                                    : "Position *  (type in the box to search — full positions can be over-assigned with confirmation)";
            lblEmployee.Text = isAr ? "الموظف *" : "Employee *";
            // The employee placeholder is only written when nothing is selected, so re-applying
            // the language keeps a chosen employee's name.
            if (string.IsNullOrEmpty(_selectedEmpId))
                txtEmployee.Text = isAr ? "— اختر الموظف —" : "— Select employee —";
            lblSalary.Text = isAr ? "الراتب الفعلي" : "Actual Salary";
            lblAllowances.Text = isAr ? "البدلات الفعلية" : "Actual Allowances";
            lblSite.Text = isAr ? "موقع العمل" : "Work Site";
            lblStartDate.Text = isAr ? "تاريخ البداية *" : "Start Date *";
            lblNotes.Text = isAr ? "ملاحظات" : "Notes";
            btnSave.Content = isAr ? "👷 تعيين" : "👷 Assign";
            btnCancel.Content = isAr ? "إلغاء" : "Cancel";
        }
    }
}

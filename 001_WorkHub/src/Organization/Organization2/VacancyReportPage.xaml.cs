/*
 * Builds a vacancy report of positions from two sources: org chart nodes and one manager post per
 * active department, both read through DatabaseHelper. The constructor checks report access, then
 * applies language and theme and fills the three filter combo boxes. GenerateReport rebuilds
 * _allData from both queries and hands off to ApplyFilters. ApplyFilters narrows _allData into
 * _filteredData, binds the grid and fills the summary cards. PrintReport copies _filteredData into
 * static App report fields and opens a modal preview, so a report must be generated before it can
 * print anything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Windows;

namespace Work_Hub.Organization.Organization2
{
    public partial class VacancyReportPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Copied once from App.Language at construction and never refreshed. A value of 0 selects
        /// Arabic names, columns and right-to-left layout; any other value selects English.
        /// Queries, labels and the Source text are all produced in this language.
        /// </summary>
        private int _language;
        /// <summary>
        /// Kept in step by ApplyTheme and passed on to the help window and the print preview so
        /// they match this page.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Every row from both sources produced by the last GenerateReport run; it is cleared at
        /// the start of each run.
        /// </summary>
        private List<VacancyRow> _allData = new();
        /// <summary>
        /// The rows shown in the grid and printed. ApplyFilters replaces this list rather than
        /// editing it, and it stays empty until a report is generated, which PrintReport checks.
        /// </summary>
        private List<VacancyRow> _filteredData = new();

        public VacancyReportPage()
        {
            InitializeComponent();
            // If access is refused, construction stops here, so none of the language, theme or
            // filter setup below runs.
            if (!Services.PermissionGate.RequireReportAccess(this, "organization", true)) return;
            // Button permissions are applied on Loaded, once the control's visual tree and buttons
            // exist.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "organization");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadFilters();
            // The grid starts empty; the empty-state panel stays up until a report is generated.
            emptyState.Visibility = Visibility.Visible;
        }

        // ═══════════════════════════════════════════
        // FILTERS
        // ═══════════════════════════════════════════
        private void LoadFilters()
        {
            try
            {
                // The column name comes from one of two fixed literals, which is why it can be
                // placed straight into the SQL text.
                string nameField = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nameField} as dept_name \r\n                    FROM departments WHERE  is_active = 1 ORDER BY {nameField}");
                cmbDepartment.Items.Clear();
                // ApplyFilters treats any department Tag not greater than 0 as no filter, so this
                // entry means all departments.
                cmbDepartment.Items.Add(new ComboBoxItem { Content = _language == 0 ? "— جميع الأقسام —" : "— All Departments —", Tag = 0 });
                // Tag carries the department code, but ApplyFilters only uses it to decide whether
                // to filter; the match itself is done on the displayed name in Content.
                foreach (DataRow row in dt.Rows) cmbDepartment.Items.Add(new ComboBoxItem { Content = row["dept_name"]?.ToString() ?? "", Tag = Convert.ToInt32(row["code"]) });
                cmbDepartment.SelectedIndex = 0;

                cmbLevel.Items.Clear();
                // Tag -1 means all levels; tags 0 to 4 match the node_level values that
                // GetLevelName labels.
                cmbLevel.Items.Add(new ComboBoxItem { Content = _language == 0 ? "— جميع المستويات —" : "— All Levels —", Tag = -1 });
                cmbLevel.Items.Add(new ComboBoxItem { Content = _language == 0 ? "👑 إدارة عليا" : "👑 Executive", Tag = 0 });
                cmbLevel.Items.Add(new ComboBoxItem { Content = _language == 0 ? "🏢 إدارة" : "🏢 Department", Tag = 1 });
                cmbLevel.Items.Add(new ComboBoxItem { Content = _language == 0 ? "📂 قسم" : "📂 Division", Tag = 2 });
                cmbLevel.Items.Add(new ComboBoxItem { Content = _language == 0 ? "📋 شعبة" : "📋 Section", Tag = 3 });
                cmbLevel.Items.Add(new ComboBoxItem { Content = _language == 0 ? "👤 وحدة" : "👤 Unit", Tag = 4 });
                cmbLevel.SelectedIndex = 0;

                cmbSource.Items.Clear();
                // These string tags are compared literally in ApplyFilters; any other tag behaves
                // like "all".
                cmbSource.Items.Add(new ComboBoxItem { Content = _language == 0 ? "— الكل —" : "— All —", Tag = "all" });
                cmbSource.Items.Add(new ComboBoxItem { Content = _language == 0 ? "🏛️ الهيكل التنظيمي" : "🏛️ Org Chart", Tag = "org" });
                cmbSource.Items.Add(new ComboBoxItem { Content = _language == 0 ? "🏢 الأقسام" : "🏢 Departments", Tag = "dept" });
                cmbSource.SelectedIndex = 0;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ═══════════════════════════════════════════
        // GENERATE
        // ═══════════════════════════════════════════
        private void GenerateReport()
        {
            try
            {
                string nameField = _language == 0 ? "aname" : "ename";
                string empNameField = _language == 0 ? "full_name_ar" : "full_name_en";
                // Cleared before both queries so that regenerating does not append duplicates.
                _allData.Clear();

                // 🔹 1) Org Chart positions
                var orgDt = DatabaseHelper.ExecuteQuery(@"
                    SELECT o.Id, o.node_code, o.parent_code, o.position_title, o.node_level, o.parent_id, o.emp_id,
                        e." + empNameField + @" as emp_name, d." + nameField + @" as dept_name
                    FROM org_chart o
                    LEFT JOIN employees e ON o.emp_id = e.emp_code AND e.is_active = 1
                    LEFT JOIN departments d ON e.dept_id = d.code
                    
                    ORDER BY o.node_level, o.sort_order");

                // Position titles by Id and by node_code for parent lookup
                var posNameById = new Dictionary<int, string>();
                // Maps Id to title for parent_id lookups; if an Id repeats, the last row wins.
                foreach (DataRow r in orgDt.Rows) posNameById[Convert.ToInt32(r["Id"])] = r["position_title"]?.ToString() ?? "";
                var posNameByCode = new Dictionary<int, string>();
                // Rows with a null node_code are skipped; ParentTitle resolves parent_code through
                // this map.
                foreach (DataRow r in orgDt.Rows) if (r["node_code"] != DBNull.Value) posNameByCode[Convert.ToInt32(r["node_code"])] = r["position_title"]?.ToString() ?? "";
                // Department of a position: its occupant's department, else the nearest parent position's
                var rowById = orgDt.Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r["Id"]));
                // Holds whole rows rather than titles so DeptOf can keep walking upward through
                // parents.
                var rowByCode = new Dictionary<int, DataRow>();
                foreach (DataRow r in orgDt.Rows) if (r["node_code"] != DBNull.Value) rowByCode[Convert.ToInt32(r["node_code"])] = r;
                // Returns the first non-empty dept_name found on the node or its ancestors, or "—"
                // if none has one. For example, an empty unit whose parent (code 12) is held by a
                // Finance employee yields "Finance".
                string DeptOf(DataRow n)
                {
                    // The 50-hop cap guarantees the walk ends even if parent links form a loop.
                    for (int hop = 0; n != null && hop < 50; hop++)
                    {
                        string d = n["dept_name"]?.ToString() ?? "";
                        if (d.Length > 0) return d;
                        // Null or non-positive parent codes and ids count as "no parent".
                        int pc = n["parent_code"] != DBNull.Value ? Convert.ToInt32(n["parent_code"]) : 0;
                        int pid = n["parent_id"] != DBNull.Value ? Convert.ToInt32(n["parent_id"]) : 0;
                        // A positive parent_code takes precedence. If that code is not in
                        // rowByCode, the result is null and the walk ends, even when parent_id is
                        // set.
                        n = pc > 0 ? rowByCode.GetValueOrDefault(pc) : pid > 0 ? rowById.GetValueOrDefault(pid) : null;
                    }
                    return "—";
                }

                foreach (DataRow r in orgDt.Rows)
                {
                    // The employee join only matches active employees. A position whose emp_id
                    // points at an inactive employee therefore gets no name and is counted as
                    // vacant.
                    string empId = r["emp_id"] != DBNull.Value ? r["emp_id"].ToString() ?? "" : "";
                    string empName = r["emp_name"]?.ToString() ?? "";
                    bool isVacant = string.IsNullOrEmpty(empId) || string.IsNullOrEmpty(empName);
                    var parentId = r["parent_id"] != DBNull.Value ? Convert.ToInt32(r["parent_id"]) : 0;
                    // A null node_level becomes 0 and is labelled with the top level.
                    var lvl = r["node_level"] != DBNull.Value ? Convert.ToInt32(r["node_level"]) : 0;
                    // ParentTitle uses the same precedence as DeptOf. A positive parent_code is
                    // looked up by code and gives "—" if unknown; otherwise a known positive
                    // parent_id gives that title. Any other case also gives "—".
                    _allData.Add(new VacancyRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        PositionTitle = r["position_title"]?.ToString() ?? "",
                        Level = lvl,
                        LevelName = GetLevelName(lvl),
                        DeptName = DeptOf(r),
                        ParentTitle = (r["parent_code"] != DBNull.Value && Convert.ToInt32(r["parent_code"]) > 0)
                            ? (posNameByCode.TryGetValue(Convert.ToInt32(r["parent_code"]), out var _pn) ? _pn : "—")
                            : (parentId > 0 && posNameById.ContainsKey(parentId) ? posNameById[parentId] : "—"),
                        EmpName = empName,
                        IsVacant = isVacant,
                        Status = isVacant ? (_language == 0 ? "🔴 شاغر" : "🔴 Vacant") : (_language == 0 ? "🟢 مشغول" : "🟢 Occupied"),
                        Source = _language == 0 ? "الهيكل التنظيمي" : "Org Chart"
                    });
                }

                // 🔹 2) Departments (from departments table)
                var deptDt = DatabaseHelper.ExecuteQuery($@"
    SELECT d.code, d.{nameField} as dept_name,
        mgr.{empNameField} as mgr_name,
        mgr.emp_code as mgr_code
    FROM departments d
    -- ✅ مدير القسم المسجَّل (manager_emp_id) أولاً، وإلا أول موظف نشط فى القسم من غير مدير —
    --    كان LEFT JOIN بيرجّع صف لكل موظف من غير مدير فالقسم يتكرر
    OUTER APPLY (SELECT TOP 1 m.emp_code, m.{empNameField}
                 FROM employees m
                 WHERE m.dept_id = d.code AND m.is_active = 1
                   AND (m.emp_code = d.manager_emp_id OR m.manager_id IS NULL OR m.manager_id = '' OR m.manager_id = m.emp_code)
                 ORDER BY CASE WHEN m.emp_code = d.manager_emp_id THEN 0 ELSE 1 END, m.emp_code) mgr
    WHERE d.is_active = 1
    ORDER BY d.{nameField}");
                // OUTER APPLY with TOP 1 returns exactly one row per active department. Each
                // department becomes one level-1 manager position.
                foreach (DataRow r in deptDt.Rows)
                {
                    string mgrCode = r["mgr_code"] != DBNull.Value ? r["mgr_code"].ToString() ?? "" : "";
                    string mgrName = r["mgr_name"]?.ToString() ?? "";
                    // Vacant when OUTER APPLY found no qualifying employee, which leaves both
                    // manager columns null.
                    bool isVacant = string.IsNullOrEmpty(mgrCode) || string.IsNullOrEmpty(mgrName);
                    string deptName = r["dept_name"]?.ToString() ?? "";
                    // For example, department code 7 becomes Id 100007, keeping these rows apart
                    // from org chart Ids below 100000.
                    _allData.Add(new VacancyRow
                    {
                        Id = Convert.ToInt32(r["code"]) + 100000, // Offset to avoid ID collision
                        PositionTitle = _language == 0 ? "مدير " + deptName : deptName + " Manager",
                        Level = 1,
                        LevelName = GetLevelName(1),
                        DeptName = deptName,
                        ParentTitle = "—",
                        EmpName = mgrName,
                        IsVacant = isVacant,
                        Status = isVacant ? (_language == 0 ? "🔴 شاغر" : "🔴 Vacant") : (_language == 0 ? "🟢 مشغول" : "🟢 Occupied"),
                        Source = _language == 0 ? "الأقسام" : "Departments"
                    });
                }

                // Filters run straight away with whatever the combo boxes currently hold. The
                // status counts below are therefore for the filtered rows, not for all rows.
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم إنشاء التقرير: {_filteredData.Count(r => r.IsVacant)} شاغر من {_filteredData.Count} منصب" : $"Report generated: {_filteredData.Count(r => r.IsVacant)} vacant of {_filteredData.Count} positions", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void ApplyFilters()
        {
            // Works on a copy, so filtering never changes _allData and a later filter change can
            // start from the full set again.
            _filteredData = new List<VacancyRow>(_allData);

            if (cmbDepartment.SelectedItem is ComboBoxItem deptItem && Convert.ToInt32(deptItem.Tag) > 0)
            {
                string deptName = deptItem.Content?.ToString() ?? "";
                // Matches on the displayed department name against either DeptName or ParentTitle.
                // This also keeps org rows whose parent position title happens to equal the
                // department name.
                _filteredData = _filteredData.Where(r => r.DeptName == deptName || r.ParentTitle == deptName).ToList();
            }

            // The -1 "all levels" tag fails this test, so no level filter is applied for it.
            if (cmbLevel.SelectedItem is ComboBoxItem lvlItem && Convert.ToInt32(lvlItem.Tag) >= 0)
            {
                int lvl = Convert.ToInt32(lvlItem.Tag);
                _filteredData = _filteredData.Where(r => r.Level == lvl).ToList();
            }

            if (cmbSource.SelectedItem is ComboBoxItem srcItem)
            {
                string src = srcItem.Tag?.ToString() ?? "all";
                // Source is matched by substring in both languages, because its text was written
                // in whatever language was active at generation.
                if (src == "org") _filteredData = _filteredData.Where(r => r.Source.Contains("الهيكل") || r.Source.Contains("Org")).ToList();
                else if (src == "dept") _filteredData = _filteredData.Where(r => r.Source.Contains("الأقسام") || r.Source.Contains("Departments")).ToList();
            }

            // Sort: vacancies first, then by level
            _filteredData = _filteredData.OrderByDescending(r => r.IsVacant).ThenBy(r => r.Level).ThenBy(r => r.PositionTitle).ToList();

            // Setting ItemsSource to null first makes the grid rebuild its rows from the new list.
            dgReport.ItemsSource = null;
            dgReport.ItemsSource = _filteredData;

            int total = _filteredData.Count;
            int filled = _filteredData.Count(r => !r.IsVacant);
            int vacant = _filteredData.Count(r => r.IsVacant);
            // For example, 3 vacant of 8 gives 37.5 and is shown as "37.5%". An empty result gives
            // 0 instead of dividing by zero.
            double rate = total > 0 ? (vacant / (double)total) * 100 : 0;

            txtSumm1Val.Text = total.ToString();
            txtSumm2Val.Text = filled.ToString();
            txtSumm3Val.Text = vacant.ToString();
            txtSumm4Val.Text = $"{rate:F1}%";
            txtTotalVacancies.Text = vacant.ToString();

            // Most vacant by department
            var mostVacant = _filteredData.Where(r => r.IsVacant).GroupBy(r => r.DeptName != "—" ? r.DeptName : r.ParentTitle).OrderByDescending(g => g.Count()).FirstOrDefault();
            // Vacant rows are grouped by DeptName, or by ParentTitle when DeptName is "—". Because
            // OrderByDescending is stable, a tie goes to the group met first in the sorted list. A
            // result looks like "Finance (4)".
            txtSumm5Val.Text = mostVacant != null ? $"{mostVacant.Key} ({mostVacant.Count()})" : "—";

            // With filters that exclude everything, the empty state returns even after a
            // successful generation.
            emptyState.Visibility = _filteredData.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            txtRowCount.Text = _language == 0 ? $"{_filteredData.Count} منصب" : $"{_filteredData.Count} positions";
        }

        /// <summary>
        /// Levels outside 0 to 4 get a numbered label, for example 7 becomes "Level 7" in English.
        /// </summary>
        private string GetLevelName(int level) => _language == 0 ? level switch { 0 => "إدارة عليا", 1 => "إدارة", 2 => "قسم", 3 => "شعبة", 4 => "وحدة", _ => $"مستوى {level}" } : level switch { 0 => "Executive", 1 => "Department", 2 => "Division", 3 => "Section", 4 => "Unit", _ => $"Level {level}" };

        // ═══════════════════════════════════════════
        // PRINT
        // ═══════════════════════════════════════════
        private void PrintReport()
        {
            // Printing reads only _filteredData, so nothing can be printed before GenerateReport
            // has filled it.
            if (_filteredData.Count == 0) { Tools.msgs.Show(_language == 0 ? "لا توجد بيانات للطباعة. اضغط 'إنشاء التقرير' أولاً" : "No data to print. Click 'Generate' first"); return; }
            try
            {
                // The preview reads its layout and data from static App fields. Those fields keep
                // values from any earlier report, so each group is reset before being filled.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                // Resets entries 0 through 20 of the secondary column arrays.
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                App.doc_orin = "2";

                int vacancies = _filteredData.Count(r => r.IsVacant);
                int total = _filteredData.Count;
                // Uses the same vacancy-rate calculation as the on-screen summary, so both show
                // the same percentage.
                App.rep_sub_hed1 = _language == 0 ? $"إجمالي المناصب: {total} | مشغولة: {total - vacancies} | شاغرة: {vacancies} | نسبة الشغور: {(total > 0 ? vacancies / (double)total * 100 : 0):F1}%" : $"Total: {total} | Occupied: {total - vacancies} | Vacant: {vacancies} | Rate: {(total > 0 ? vacancies / (double)total * 100 : 0):F1}%";

                // Only six columns get widths; columns 7 to 26 are zeroed further down.
                App.rep_cols_w[1] = 6; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 6; App.rep_cols_w[5] = 4; App.rep_cols_w[6] = 4;
                // Headers are copied from the grid columns, so the printout uses the language set
                // by ApplyLanguage.
                App.rep_cols[1] = colPosition.Header?.ToString() ?? ""; App.rep_cols[2] = colLevel.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept.Header?.ToString() ?? ""; App.rep_cols[4] = colParent.Header?.ToString() ?? "";
                App.rep_cols[5] = colStatus.Header?.ToString() ?? ""; App.rep_cols[6] = colSource.Header?.ToString() ?? "";

                // The arrays are one slot longer than the data; the loop below never fills the
                // final slot.
                int rowCount = _filteredData.Count + 1;
                // Every data, signature and last-row array is reallocated, so nothing from a
                // previous report remains, although only data1 to data6 are filled here.
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount]; App.data4 = new string[rowCount];
                App.data5 = new string[rowCount]; App.data6 = new string[rowCount]; App.data7 = new string[rowCount]; App.data8 = new string[rowCount];
                App.data9 = new string[rowCount]; App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount];
                App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount]; App.data16 = new string[rowCount];
                App.data17 = new string[rowCount]; App.data18 = new string[rowCount]; App.data19 = new string[rowCount]; App.data20 = new string[rowCount];
                App.data21 = new string[rowCount]; App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount];
                App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount]; App.datasignature3 = new string[rowCount];
                App.datasignature4 = new string[rowCount]; App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount];
                App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount]; App.datasignature9 = new string[rowCount];
                App.datasignature10 = new string[rowCount]; App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount];
                App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];
                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount]; App.datalast3 = new string[rowCount]; App.datalast4 = new string[rowCount];
                App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount]; App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount];
                App.datalast9 = new string[rowCount]; App.datalast10 = new string[rowCount]; App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount];
                App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];
                // Unset entries stay at the default Color value; only vacant rows get a colour
                // assigned below.
                App.data_back_color = new System.Drawing.Color[rowCount];
                App.data_Fore_color = new System.Drawing.Color[rowCount];

                for (int i = 0; i < _filteredData.Count; i++)
                {
                    var row = _filteredData[i];
                    App.data1[i] = row.PositionTitle; App.data2[i] = row.LevelName; App.data3[i] = row.DeptName;
                    App.data4[i] = row.ParentTitle;
                    // The printed status is plain text without the emoji used in the grid's Status
                    // column.
                    App.data5[i] = row.IsVacant ? (_language == 0 ? "شاغر" : "Vacant") : (_language == 0 ? "مشغول" : "Occupied");
                    App.data6[i] = row.Source;
                    // Vacant rows get a light red background in the printout; occupied rows keep
                    // the default.
                    if (row.IsVacant) App.data_back_color[i] = System.Drawing.Color.FromArgb(254, 226, 226);
                }
                // Columns 7 through 26 get zero width so that only the six filled columns take
                // space.
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.ReportName = txtPageTitle.Text;
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview is closed; any exception during setup is
                // shown in the status bar.
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ═══════════════════════════════════════════
        // CLICk HANDLERS
        // ═══════════════════════════════════════════
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();
        private void BtnPrint_Click(object s, RoutedEventArgs e) => PrintReport();
        /// <summary>
        /// Reloading the filters resets every combo box to its "all" entry, so a refresh discards
        /// the current filter choices before regenerating.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadFilters(); GenerateReport(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new VacancyReportHelpWindow(_language);
            // Failure to find or set an owner window is ignored, and the help dialog is still
            // shown.
            try { w.Owner = System.Windows.Window.GetWindow(this); } catch { }
            w.ApplyTheme(_isDarkMode);
            w.ShowDialog();
        }
        /// <summary>
        /// Only hides this control; its data and filters are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When hosted in a desktop window, that window closes the page. Otherwise the page
            // detaches itself from a ContentControl parent. In any other host nothing happens.
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// ok chooses a green or red indicator. A failing toast is swallowed so the status text and
        /// indicator are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // Toast notification
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ═══════════════════════════════════════════
        // THEME + LANGUAGE
        // ═══════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Brushes are written into this control's own Resources under fixed keys, replacing
            // the previous theme's entries.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A"); Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8"); Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0"); Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B"); Resources["ValueForegroundBrush"] = ToBrush("#1E293B"); Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
            // The five summary cards get their background set directly as well as through the
            // resource keys.
            var c = _isDarkMode ? ToBrush("#1E293B") : Brushes.White;
            summCard1.Background = c; summCard2.Background = c; summCard3.Background = c; summCard4.Background = c; summCard5.Background = c;
        }

        /// <summary>
        /// ColorConverter.ConvertFromString throws on text it cannot parse; every call here passes
        /// a constant hex string.
        /// </summary>
        private SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Besides the labels, this sets the grid column headers that PrintReport later copies into
        /// the printout. It also sets the flow direction for the whole page.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير الشواغر"; txtSubTitle.Text = "المناصب الشاغرة في الهيكل التنظيمي";
                lblDept.Text = "📂 القسم:"; lblLevel.Text = "📊 المستوى:"; lblSource.Text = "📌 المصدر:";
                txtGenerate.Text = "إنشاء التقرير"; txtPrintBtn.Text = "طباعة";
                lblSumm1.Text = "إجمالي المناصب"; lblSumm2.Text = "مشغولة"; lblSumm3.Text = "شاغرة"; lblSumm4.Text = "نسبة الشغور"; lblSumm5.Text = "الأكثر شغوراً";
                colPosition.Header = "المسمى الوظيفي"; colLevel.Header = "المستوى"; colDept.Header = "القسم / الإدارة"; colParent.Header = "يتبع"; colStatus.Header = "الحالة"; colSource.Header = "المصدر";
                txtEmptyTitle.Text = "لا توجد بيانات"; txtEmptyHint.Text = "اضغط 'إنشاء التقرير' لعرض الشواغر";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Vacancy Report"; txtSubTitle.Text = "Vacant positions in the organization";
                lblDept.Text = "📂 Department:"; lblLevel.Text = "📊 Level:"; lblSource.Text = "📌 Source:";
                txtGenerate.Text = "Generate Report"; txtPrintBtn.Text = "Print";
                lblSumm1.Text = "Total Positions"; lblSumm2.Text = "Occupied"; lblSumm3.Text = "Vacant"; lblSumm4.Text = "Vacancy Rate"; lblSumm5.Text = "Most Vacant";
                colPosition.Header = "Position Title"; colLevel.Header = "Level"; colDept.Header = "Department"; colParent.Header = "Reports To"; colStatus.Header = "Status"; colSource.Header = "Source";
                txtEmptyTitle.Text = "No data available"; txtEmptyHint.Text = "Click 'Generate Report' to view vacancies";
                txtStatus.Text = "Ready";
            }
        }
    }

}

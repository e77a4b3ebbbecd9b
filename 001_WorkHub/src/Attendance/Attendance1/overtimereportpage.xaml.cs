/*
 * Builds a per-employee overtime summary for a date range and shows it in a grid with totals, and
 * can also send it to a print preview. The constructor fills the filters, binds the grid, runs the
 * first report and only then sets _isLoaded, so later subsidiary changes trigger a reload. Each
 * report run queries overtime_entries joined to employees and departments, and to subsidiaries
 * only when INFORMATION_SCHEMA shows the table and the employee column exist. The rows are folded
 * into one OTEmpSummary per employee. Overlapping report requests are merged: a request made
 * during a run reuses that run's task and forces one more pass. Printing copies the grid's rows
 * and captions into static App report fields before opening the preview window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Attendance.Attendance1
{
    public partial class OvertimeReportPage : UserControl, IThemeable
    {
        private int _language;
        private bool _isDarkMode;
        private bool _isLoaded;
        /// <summary>
        /// True only when more than one real subsidiary was loaded, not counting the "All" entry;
        /// it controls whether the subsidiary filter, column and print caption are shown.
        /// </summary>
        private bool _hasMultipleSubs;
        /// <summary>
        /// Bound to the grid once in the constructor and then cleared and refilled on each run, so
        /// the grid updates without being rebound.
        /// </summary>
        private ObservableCollection<OTEmpSummary> _items = new ObservableCollection<OTEmpSummary>();
        /// <summary>
        /// An empty string means no subsidiary filter; it is set from the combo's selected Id.
        /// </summary>
        private string _filterSubsidiaryId = "";

        public OvertimeReportPage()
        {
            InitializeComponent();
            // Any exception from the project/location helper is ignored so the page still builds.
            try
            {
                Work_Hub.Helpers.ProjLocFilter.Init(cmbProjectF, cmbLocationF, lblProjF, lblLocF, App.Language);
            }
            catch { }
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // If access is denied the constructor returns here, leaving the filters empty, the
            // grid unbound and _isLoaded false.
            if (!PermissionGate.RequireReportAccess(this, "attendance", true)) return;
            // Default range runs from the first of the current month to today; on the 17th, for
            // example, it covers the 1st to the 17th.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // Subsidiaries load before departments because LoadFilters reads _filterSubsidiaryId;
            // selecting index 0 here raises SelectionChanged, which sets the id to "" but does not
            // reload because _isLoaded is still false.
            LoadSubsidiariesFilter();
            LoadFilters(); ApplyLanguage(); ApplyTheme(_isDarkMode);
            // The grid is bound before the first run so that items added by GenerateReportCore
            // show up directly.
            dgReport.ItemsSource = _items;
            GenerateReport();
            // Set last so that selection events raised during setup do not start extra reloads.
            _isLoaded = true;
        }

        /// <summary>
        /// Fills the subsidiary combo with an "All" entry (Id "") followed by active subsidiaries,
        /// and hides the filter and grid column unless there are several to choose from.
        /// </summary>
        private void LoadSubsidiariesFilter()
        {
            try
            {
                var subs = new System.Collections.Generic.List<LookupOption>();
                subs.Add(new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" });
                // If the subsidiaries table does not exist, only "All" is listed and
                // _hasMultipleSubs stays false.
                if (DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'").Rows.Count > 0)
                {
                    string nameCol = _language == 0 ? "aname" : "ename";
                    // A null is_active counts as active through the '1' default, and '1' or 'true'
                    // in any letter case also count as active; a null localized name falls back to
                    // aname.
                    var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, aname) AS sub_name FROM subsidiaries WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')) ORDER BY {nameCol}");
                    foreach (DataRow r in dt.Rows)
                        subs.Add(new LookupOption { Id = r["code"]?.ToString()?.Trim() ?? "", Name = r["sub_name"]?.ToString()?.Trim() ?? "" });
                    // One is subtracted for the "All" entry. With a single subsidiary the list
                    // holds 2 entries, 2 - 1 = 1 is not above 1, and the filter stays hidden.
                    _hasMultipleSubs = subs.Count - 1 > 1;
                }
                cmbSubsidiary.ItemsSource = subs;
                cmbSubsidiary.DisplayMemberPath = "Name";
                cmbSubsidiary.SelectedValuePath = "Id";
                cmbSubsidiary.SelectedIndex = 0;
                var vis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = vis;
                cmbSubsidiary.Visibility = vis;
                subSpacer.Visibility = vis;
                colSubsidiary.Visibility = vis;
            }
            catch { _hasMultipleSubs = false; lblFilterSubsidiary.Visibility = Visibility.Collapsed; cmbSubsidiary.Visibility = Visibility.Collapsed; subSpacer.Visibility = Visibility.Collapsed; colSubsidiary.Visibility = Visibility.Collapsed; }
        }

        /// <summary>
        /// SelectedValue is a string only while an item is selected, so a cleared selection leaves
        /// the previous filter in place.
        /// </summary>
        private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbSubsidiary.SelectedValue is string sid)
                _filterSubsidiaryId = sid;
            // Departments are reloaded first because their list depends on the chosen subsidiary,
            // and then the report runs again.
            if (_isLoaded) { LoadFilters(); GenerateReport(); }
        }

        /// <summary>
        /// Fills the department combo (integer Id, 0 = All) and the overtime type combo (string Id,
        /// "" = All).
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                var depts = new System.Collections.Generic.List<LookupOption>();
                depts.Add(new LookupOption { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" });
                string dnC = _language == 0 ? "aname" : "ename";
                string deptSql = $"SELECT code, {dnC} AS dname FROM departments WHERE is_active=1";
                // Departments are limited by subsidiary only when one is selected and departments
                // has a subsidiary_id column; departments with a null subsidiary_id are kept in
                // the list.
                if (!string.IsNullOrEmpty(_filterSubsidiaryId) &&
                    DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'").Rows.Count > 0)
                    deptSql += $" AND (subsidiary_id = '{_filterSubsidiaryId.Replace("'", "''")}' OR subsidiary_id IS NULL)";
                deptSql += $" ORDER BY {dnC}";
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(deptSql).Rows)
                    depts.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["dname"]?.ToString()?.Trim() ?? "" });
                cmbDepartment.ItemsSource = depts; cmbDepartment.DisplayMemberPath = "Name"; cmbDepartment.SelectedValuePath = "Id"; cmbDepartment.SelectedIndex = 0;
            }
            catch { }
            // The type list is built outside the try, so it is filled even when the department
            // query fails.
            var ts = new System.Collections.Generic.List<LookupOption>();
            ts.Add(new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" });
            // These Ids match the ot_type values in the report switch. The multipliers are label
            // text only, and the report's cost comes from the stored ot_amount.
            ts.Add(new LookupOption { Id = "Normal", Name = _language == 0 ? "📊 عادي (×1.5)" : "📊 Normal (×1.5)" });
            ts.Add(new LookupOption { Id = "Holiday", Name = _language == 0 ? "🎉 عطلة (×2.0)" : "🎉 Holiday (×2.0)" });
            ts.Add(new LookupOption { Id = "Night", Name = _language == 0 ? "🌙 ليلي (×1.5)" : "🌙 Night (×1.5)" });
            ts.Add(new LookupOption { Id = "Emergency", Name = _language == 0 ? "🚨 طوارئ (×2.5)" : "🚨 Emergency (×2.5)" });
            cmbOTType.ItemsSource = ts; cmbOTType.DisplayMemberPath = "Name"; cmbOTType.SelectedValuePath = "Id"; cmbOTType.SelectedIndex = 0;
        }

        /// <summary>
        /// Fire-and-forget wrapper for handlers and the constructor; any exception from the run is
        /// discarded.
        /// </summary>
        private async void GenerateReport()
        {
            try { await GenerateReportAsync(); } catch (Exception) { }
        }

        // Background task management for generate report
        private System.Threading.Tasks.Task? _bgRunGenerateReport = null;
        private bool _bgAgainGenerateReport = false;

        /// <summary>
        /// Returns the running task when one is in progress and sets the rerun flag, so three
        /// clicks during one run cause a single extra pass, not three.
        /// </summary>
        private System.Threading.Tasks.Task GenerateReportAsync()
        {
            if (_bgRunGenerateReport != null && !_bgRunGenerateReport.IsCompleted)
            {
                _bgAgainGenerateReport = true;
                return _bgRunGenerateReport;
            }
            return _bgRunGenerateReport = GenerateReportLoop();
        }

        private async System.Threading.Tasks.Task GenerateReportLoop()
        {
            // The busy cursor covers every pass in the loop and is reset in finally, even when a
            // pass throws.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting; try
            {
                // The flag is cleared before each pass, so only a request that arrives during this
                // pass causes another one.
                do { _bgAgainGenerateReport = false; await GenerateReportCore(); }
                while (_bgAgainGenerateReport);
            }
            finally { System.Windows.Input.Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// Runs one report pass: reads the filters, builds and runs the query, groups the rows per
        /// employee, then refreshes the dashboard and status.
        /// </summary>
        private async System.Threading.Tasks.Task GenerateReportCore()
        {
            // Cleared before the try, so a failed query leaves the grid empty and not showing
            // stale rows.
            _items.Clear();
            try
            {
                // Unparseable text falls back to one month before today for the start and to today
                // for the end; both are reformatted as yyyy-MM-dd for the SQL literal.
                string dateFrom = DateTime.TryParse(dpDateFrom.Text, out var d1) ? d1.ToString("yyyy-MM-dd") : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                string dateTo = DateTime.TryParse(dpDateTo.Text, out var d2) ? d2.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                // The "All" entry (0) or a missing selection leaves out the department condition
                // below.
                int deptId = cmbDepartment.SelectedValue is int dv ? dv : 0;
                string otType = cmbOTType.SelectedValue?.ToString() ?? "";
                bool hasSubCol = false;
                try
                {
                    var chk = await Work_Hub.Data.DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                    var chk2 = await Work_Hub.Data.DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'");
                    // Subsidiary data is used only when both the employee column and the table
                    // exist; if either check fails, hasSubCol stays false.
                    hasSubCol = chk.Rows.Count > 0 && chk2.Rows.Count > 0;
                }
                catch { }
                string nameC = _language == 0 ? "aname" : "ename";
                // Without subsidiary support, NULL and '' are selected under the same aliases so
                // the row-reading code always finds both columns.
                string subSel = hasSubCol ? $", e.subsidiary_id, ISNULL(sub.{nameC}, ISNULL(sub.aname, '')) AS subsidiary_name" : ", NULL AS subsidiary_id, '' AS subsidiary_name";
                string subJoin = hasSubCol ? "LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code" : "";
                // Employees and departments are LEFT JOINed, so an entry without a matching
                // employee still returns, with empty employee fields; BETWEEN includes both end
                // dates.
                string sql = $@"SELECT o.emp_id, o.ot_type, o.total_hours, o.status,
                    ISNULL(o.multiplier, 0) AS multiplier, ISNULL(o.hourly_rate, 0) AS hourly_rate,
                    ISNULL(o.ot_amount, 0) AS ot_amount,
                    e.emp_code, ISNULL(e.full_name_{(_language == 0 ? "ar" : "en")}, e.full_name_en) AS emp_name,
                    ISNULL(dp.{(_language == 0 ? "aname" : "ename")}, '') AS dept_name
                    {subSel}
                FROM overtime_entries o
                LEFT JOIN employees e ON o.emp_id = e.emp_code
                LEFT JOIN departments dp ON e.dept_id = dp.code
                {subJoin}
                WHERE o.ot_date BETWEEN '{dateFrom}' AND '{dateTo}'";
                // Filtering on e.dept_id removes entries that have no matching employee, because
                // their dept_id is null.
                if (deptId > 0) sql += $" AND e.dept_id={deptId}";
                sql += Work_Hub.Helpers.ProjLocFilter.Cond(cmbProjectF, cmbLocationF, dateFrom, dateTo, "e");
                // The N prefix makes the literal Unicode, and single quotes are doubled inside it.
                if (!string.IsNullOrEmpty(otType)) sql += $" AND o.ot_type=N'{otType.Replace("'", "''")}'";
                // A chosen subsidiary is ignored when the schema lacks subsidiary support.
                if (!string.IsNullOrEmpty(_filterSubsidiaryId) && hasSubCol)
                    sql += $" AND e.subsidiary_id = '{_filterSubsidiaryId.Replace("'", "''")}'";
                // Rows come back sorted by employee code, so employees are first seen in that
                // order.
                sql += " ORDER BY e.emp_code";
                var dt = await DatabaseHelper.ExecuteQueryBg(sql);
                // empMap holds one summary per trimmed emp_id; topDayMap holds the largest single
                // entry's hours for each employee.
                var empMap = new Dictionary<string, OTEmpSummary>();
                var topDayMap = new Dictionary<string, decimal>();
                foreach (DataRow r in dt.Rows)
                {
                    string empId = r["emp_id"]?.ToString()?.Trim() ?? "";
                    // Rows with a blank emp_id are skipped and counted nowhere.
                    if (string.IsNullOrEmpty(empId)) continue;
                    if (!empMap.ContainsKey(empId))
                        empMap[empId] = new OTEmpSummary
                        {
                            EmpId = empId,
                            EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "",
                            EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                            DeptName = r["dept_name"]?.ToString()?.Trim() ?? "",
                            SubsidiaryId = int.TryParse(r.Table.Columns.Contains("subsidiary_id") ? r["subsidiary_id"]?.ToString() : null, out int sid) ? sid : (int?)null,
                            SubsidiaryName = r.Table.Columns.Contains("subsidiary_name") ? r["subsidiary_name"]?.ToString()?.Trim() ?? "" : "",
                        };
                    var e = empMap[empId];
                    // Null hours or amounts count as 0 but still add to the entry count.
                    decimal hrs = r["total_hours"] != DBNull.Value ? Convert.ToDecimal(r["total_hours"]) : 0;
                    decimal amt = r["ot_amount"] != DBNull.Value ? Convert.ToDecimal(r["ot_amount"]) : 0;
                    // A null type is treated as Normal, and the default branch also adds any
                    // unrecognised type to the normal hours.
                    var type = r["ot_type"]?.ToString()?.Trim() ?? "Normal";
                    var status = r["status"]?.ToString()?.Trim() ?? "";
                    e.Entries++;
                    e.TotalCost += amt;
                    switch (type) { case "Normal": e.NormalHrs += hrs; break; case "Holiday": e.HolidayHrs += hrs; break; case "Night": e.NightHrs += hrs; break; case "Emergency": e.EmergencyHrs += hrs; break; default: e.NormalHrs += hrs; break; }
                    // Only the exact string "Approved" counts as approved; "approved", an empty
                    // string or any other status counts as pending.
                    if (status == "Approved") e.ApprovedEntries++; else e.PendingEntries++;
                    // Keeps the maximum of single rows, not a daily sum: two entries of 3h and 4h
                    // on the same day give 4.
                    if (!topDayMap.ContainsKey(empId) || hrs > topDayMap[empId]) topDayMap[empId] = hrs;
                }
                // The largest single-entry value is copied onto each summary before it is added to
                // the bound collection.
                foreach (var kvp in empMap) { kvp.Value.TopDayHours = topDayMap.ContainsKey(kvp.Key) ? topDayMap[kvp.Key] : 0; _items.Add(kvp.Value); }
                UpdateDashboard();
                UpdateStatus(_language == 0 ? "تم إنشاء التقرير" : "Report generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Totals are summed from the grouped summaries, so rows skipped for a blank emp_id are not
        /// counted. Hours use one decimal place and cost is rounded to a whole number.
        /// </summary>
        private void UpdateDashboard()
        {
            txtTotalEmp.Text = _items.Count.ToString();
            txtTotalEntries.Text = _items.Sum(x => x.Entries).ToString();
            txtTotalHours.Text = _items.Sum(x => x.TotalHours).ToString("F1");
            txtApproved.Text = _items.Sum(x => x.ApprovedEntries).ToString();
            txtTotalCost.Text = _items.Sum(x => x.TotalCost).ToString("F0");
            txtNormalHrs.Text = _items.Sum(x => x.NormalHrs).ToString("F1");
            txtHolidayHrs.Text = _items.Sum(x => x.HolidayHrs).ToString("F1");
            txtNightHrs.Text = _items.Sum(x => x.NightHrs).ToString("F1");
            txtEmergencyHrs.Text = _items.Sum(x => x.EmergencyHrs).ToString("F1");
            txtRecordsCount.Text = _language == 0 ? $"{_items.Count} موظف" : $"{_items.Count} employees";
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        /// <summary>
        /// Refuses to print an empty report, then fills the static App report fields with captions,
        /// column layout and row data, and opens the preview only after all of them are set.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblTotalEmp.Text}: {txtTotalEmp.Text} | {lblTotalHours.Text}: {txtTotalHours.Text} | {lblApproved.Text}: {txtApproved.Text} | {lblTotalCost.Text}: {txtTotalCost.Text}";
                App.rep_sub_hed2 = $"{lblNormalHrs.Text}: {txtNormalHrs.Text} | {lblHolidayHrs.Text}: {txtHolidayHrs.Text} | {lblNightHrs.Text}: {txtNightHrs.Text} | {lblEmergencyHrs.Text}: {txtEmergencyHrs.Text}";
                // The subsidiary caption is added only when a specific subsidiary is selected and
                // the selector is visible; otherwise it is cleared so an earlier caption does not
                // carry over.
                if (!string.IsNullOrEmpty(_filterSubsidiaryId) && _hasMultipleSubs)
                {
                    var selSub = cmbSubsidiary.SelectedItem as LookupOption;
                    string subName = selSub?.Name ?? "";
                    App.rep_sub_hed3 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + subName;
                }
                else
                {
                    App.rep_sub_hed3 = "";
                }
                App.rep_sub_hed4 = Work_Hub.Helpers.ProjLocFilter.Caption(cmbProjectF, cmbLocationF, _language);
                // Resets the shared layout arrays left from any earlier report before this
                // report's nine columns are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                App.doc_orin = "2";
                // Widths 1–9 line up with the nine headers below: the emergency, entries, pending
                // and top-day grid columns are not printed.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 2.5; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 4; App.rep_cols_w[8] = 2.5; App.rep_cols_w[9] = 2.5;
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept.Header?.ToString() ?? "";
                App.rep_cols[4] = colNormalHrs.Header?.ToString() ?? "";
                App.rep_cols[5] = colHolidayHrs.Header?.ToString() ?? "";
                App.rep_cols[6] = colNightHrs.Header?.ToString() ?? "";
                App.rep_cols[7] = colTotalHrs.Header?.ToString() ?? "";
                App.rep_cols[8] = colApproved.Header?.ToString() ?? "";
                App.rep_cols[9] = colTotalCost.Header?.ToString() ?? "";
                // Columns 10–26 are zeroed so nothing from an earlier report appears in them.
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Every data array gets one slot more than the row count, and all of them are
                // reallocated so values from an earlier report do not remain.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n];
                App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                // Only data1–data9 are filled; data8 shows approved over total entries, for
                // example "3/5".
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].EmpCode; App.data2[i] = _items[i].EmpName; App.data3[i] = _items[i].DeptName;
                    App.data4[i] = _items[i].NormalHrsDisplay; App.data5[i] = _items[i].HolidayHrsDisplay; App.data6[i] = _items[i].NightHrsDisplay;
                    App.data7[i] = _items[i].TotalHoursDisplay; App.data8[i] = $"{_items[i].ApprovedEntries}/{_items[i].Entries}"; App.data9[i] = _items[i].TotalCostDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is shown modally, so the print handler does not return until it
                // closes.
                var pp = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text) { };
                pp.ApplyTheme(_isDarkMode);
                pp.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Opens the help window modally in the current language and theme, owned by the page's
        /// host window.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Work_Hub.Windows.OvertimeReportHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this) as Window;
            w.ShowDialog();
        }

        /// <summary>
        /// Only hides the page; its state and data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop window the page is closed through that window; otherwise it is
        /// detached from its parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored so the status text and the green or red indicator are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #region Theme & Language
        /// <summary>
        /// Replaces the brushes in the page's own resource dictionary and refreshes the grid so
        /// existing rows are recreated with the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
            }
            dgReport.Items.Refresh();
        }
        /// <summary>
        /// Returns a new brush parsed from a hex string on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Language 0 selects Arabic with right-to-left layout, and any other value selects
        /// English. The grid headers set here are also the column titles that printing copies.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير العمل الإضافي"; txtPageSubtitle.Text = "تقرير شامل لساعات العمل الإضافي"; lblGridTitle.Text = "ملخص العمل الإضافي لكل موظف";
                txtStatus.Text = "جاهز"; lblFilterSubsidiary.Text = "🏢 الشركة:"; lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:"; lblDept.Text = "🏷️ القسم:"; lblOTType.Text = "🔥 النوع:";
                txtGenerateBtn.Text = "إنشاء"; txtPrintBtn.Text = "طباعة";
                lblTotalEmp.Text = "موظفين بإضافي"; lblTotalEntries.Text = "سجلات إضافي"; lblTotalHours.Text = "إجمالي الساعات"; lblApproved.Text = "معتمد"; lblTotalCost.Text = "التكلفة الإجمالية";
                lblNormalHrs.Text = "عادي (×1.5)"; lblHolidayHrs.Text = "عطلة (×2.0)"; lblNightHrs.Text = "ليلي (×1.5)"; lblEmergencyHrs.Text = "طوارئ (×2.5)";
                colEmpCode.Header = "كود"; colEmpName.Header = "اسم الموظف"; colSubsidiary.Header = "الشركة"; colDept.Header = "القسم"; colEntries.Header = "السجلات";
                colNormalHrs.Header = "عادي"; colHolidayHrs.Header = "عطلة"; colNightHrs.Header = "ليلي"; colEmergencyHrs.Header = "طوارئ"; colTotalHrs.Header = "إجمالي (س)";
                colApproved.Header = "معتمد"; colPending.Header = "معلق"; colTotalCost.Header = "التكلفة"; colTopOT.Header = "أعلى يوم";
                txtHint.Text = "💡 عادي=×1.5 | عطلة=×2.0 | ليلي=×1.5 | طوارئ=×2.5";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Overtime Report"; txtPageSubtitle.Text = "Comprehensive overtime hours report"; lblGridTitle.Text = "Overtime Summary per Employee";
                txtStatus.Text = "Ready"; lblFilterSubsidiary.Text = "🏢 Subsidiary:"; lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:"; lblDept.Text = "🏷️ Dept:"; lblOTType.Text = "🔥 Type:";
                txtGenerateBtn.Text = "Generate"; txtPrintBtn.Text = "Print";
                lblTotalEmp.Text = "Employees w/ OT"; lblTotalEntries.Text = "OT Entries"; lblTotalHours.Text = "Total Hours"; lblApproved.Text = "Approved"; lblTotalCost.Text = "Total Cost";
                lblNormalHrs.Text = "Normal (×1.5)"; lblHolidayHrs.Text = "Holiday (×2.0)"; lblNightHrs.Text = "Night (×1.5)"; lblEmergencyHrs.Text = "Emergency (×2.5)";
                colEmpCode.Header = "Code"; colEmpName.Header = "Employee"; colSubsidiary.Header = "Subsidiary"; colDept.Header = "Dept"; colEntries.Header = "Entries";
                colNormalHrs.Header = "Normal"; colHolidayHrs.Header = "Holiday"; colNightHrs.Header = "Night"; colEmergencyHrs.Header = "Emerg."; colTotalHrs.Header = "Total(h)";
                colApproved.Header = "Appr."; colPending.Header = "Pend."; colTotalCost.Header = "Cost"; colTopOT.Header = "Top Day";
                txtHint.Text = "💡 Normal=×1.5 | Holiday=×2.0 | Night=×1.5 | Emergency=×2.5";
            }
        }
        #endregion
    }
}

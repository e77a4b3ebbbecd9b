/*
 * Builds a per-employee attendance summary for one department over a date range and shows it in a
 * grid, with department-wide totals and best/worst cards. The constructor fills the subsidiary,
 * department and weekend filters, and choosing a department triggers a report run. The department
 * list is filtered by the chosen subsidiary. Report runs are serialised, so overlapping triggers
 * fold into one more pass. Each pass counts working days from the weekend set and public holidays,
 * then merges grouped attendance, deduction and leave queries into DeptEmpSummary rows. Printing
 * copies the finished rows and the on-screen labels into App-level report fields that
 * PrintPreviewWindow reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance1
{
    public partial class DepartmentReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language code: 0 selects right-to-left layout, the aname and full_name_ar columns, and
        /// the language-0 texts; any other value uses the ename columns and English texts.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays false until the constructor finishes, so subsidiary selection changes raised while
        /// filters are first filled do not reload departments a second time.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// True only when at least two active subsidiaries exist; it controls the subsidiary
        /// filter's visibility, the subsidiary lookup per report and the extra print header line.
        /// </summary>
        private bool _hasMultipleSubs = false;
        /// <summary>
        /// Grid source; it is cleared and refilled in place on each report run, so the DataGrid
        /// binding set once in the constructor stays valid.
        /// </summary>
        private readonly ObservableCollection<DeptEmpSummary> _items = new ObservableCollection<DeptEmpSummary>();
        /// <summary>
        /// Holds DayOfWeek numbers (Sunday = 0); the default 5 and 6 are Friday and Saturday, used
        /// until LoadWeekends finds an active work schedule.
        /// </summary>
        private HashSet<int> _weekendDows = new HashSet<int> { 5, 6 };
        /// <summary>
        /// Empty string means "all subsidiaries" and adds no department filter.
        /// </summary>
        private string _filterSubsidiaryId = "";

        public DepartmentReportPage()
        {
            InitializeComponent();

            // Project/location filter setup failures are swallowed so the rest of the page still
            // builds.
            try { Helpers.ProjLocFilter.Init(cmbProjectF, cmbLocationF, lblProjF, lblLocF, App.Language); } catch { }

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // Page-access gate — this is a report page.
            if (!PermissionGate.RequireReportAccess(this, "attendance", autoClose: true)) return;

            // Default period runs from the first day of the current month to today, in the
            // yyyy-MM-dd form that GenerateReportCore parses back.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            // Subsidiaries load first because LoadDepartments reads _filterSubsidiaryId; setting
            // the department's SelectedIndex can then start the first report.
            LoadSubsidiariesFilter();
            LoadDepartments();
            LoadWeekends();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The grid is bound only after the filters load; GenerateReportCore fills _items
            // directly, so rows appear either way.
            dgReport.ItemsSource = _items;
            _isLoaded = true;
        }

        /// <summary>
        /// Fills the subsidiary combo with an "All" entry (Id "") followed by active subsidiaries,
        /// and only when a table named subsidiaries exists.
        /// </summary>
        private void LoadSubsidiariesFilter()
        {
            try
            {
                var list = new List<LookupOption>();
                // The "All" entry sits at index 0, so selecting index 0 below leaves the
                // department list unfiltered.
                list.Add(new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" });
                var dt = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'");
                if (dt.Rows.Count > 0)
                {
                    string nameCol = _language == 0 ? "aname" : "ename";
                    // The name falls back to aname when the language column is null; is_active
                    // passes as '1', 'true' or NULL, since NULL is mapped to '1'.
                    var subDt = DatabaseHelper.ExecuteQuery($@"SELECT code, ISNULL({nameCol}, aname) AS sub_name
                           FROM subsidiaries
                           WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))
                           ORDER BY {nameCol}");
                    foreach (DataRow row in subDt.Rows)
                        list.Add(new LookupOption { Id = row["code"]?.ToString()?.Trim() ?? "", Name = row["sub_name"]?.ToString()?.Trim() ?? "" });
                    // The count excludes the "All" entry: one subsidiary gives list.Count 2, so
                    // this is false and the filter stays hidden.
                    _hasMultipleSubs = (list.Count - 1) > 1;
                }
                cmbSubsidiary.ItemsSource = list;
                cmbSubsidiary.DisplayMemberPath = "Name";
                cmbSubsidiary.SelectedValuePath = "Id";
                cmbSubsidiary.SelectedIndex = 0;
                Visibility vis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = vis;
                cmbSubsidiary.Visibility = vis;
                subSpacer.Visibility = vis;
            }
            catch { _hasMultipleSubs = false; lblFilterSubsidiary.Visibility = Visibility.Collapsed; cmbSubsidiary.Visibility = Visibility.Collapsed; subSpacer.Visibility = Visibility.Collapsed; }
        }

        /// <summary>
        /// Stores the chosen subsidiary code and refreshes departments; the "All" entry stores ""
        /// and removes the filter.
        /// </summary>
        private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbSubsidiary.SelectedValue is string id) _filterSubsidiaryId = id;
            if (_isLoaded) LoadDepartments();
        }

        /// <summary>
        /// Rebuilds the active-department list for the current subsidiary and selects the first
        /// one, which in turn starts a report through CmbDepartment_SelectionChanged.
        /// </summary>
        private void LoadDepartments()
        {
            try
            {
                var depts = new List<LookupOption>();
                string nameCol = _language == 0 ? "aname" : "ename";
                var sql = $"SELECT code, {nameCol} AS dname FROM departments WHERE is_active=1";
                if (_filterSubsidiaryId != "")
                {
                    // The subsidiary condition is added only if departments has a subsidiary_id
                    // column; without it the full list is shown whatever the choice.
                    var chkCol = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'");
                    // Departments with no subsidiary are kept under every subsidiary choice, and
                    // apostrophes in the code are doubled before it goes into the SQL text.
                    if (chkCol.Rows.Count > 0) sql += $" AND (subsidiary_id = '{_filterSubsidiaryId.Replace("'", "''")}' OR subsidiary_id IS NULL)";
                }
                sql += $" ORDER BY {nameCol}";
                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow row in dt.Rows)
                    depts.Add(new LookupOption { Id = Convert.ToInt32(row["code"]), Name = row["dname"]?.ToString()?.Trim() ?? "" });
                cmbDepartment.ItemsSource = depts;
                cmbDepartment.DisplayMemberPath = "Name";
                cmbDepartment.SelectedValuePath = "Id";
                if (depts.Count > 0) cmbDepartment.SelectedIndex = 0;
                else { _items.Clear(); ResetCards(); UpdateStatus(_language == 0 ? "لا توجد أقسام في الشركة المختارة" : "No departments in selected subsidiary", false); }
            }
            catch { }
        }

        /// <summary>
        /// Replaces the default weekend set with the off-days of the first active work schedule;
        /// with no row or on error, the Friday/Saturday default stays.
        /// </summary>
        private void LoadWeekends()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery("SELECT TOP 1 sunday_off,monday_off,tuesday_off,wednesday_off,thursday_off,friday_off,saturday_off FROM work_schedules WHERE is_active=1");
                if (dt.Rows.Count > 0)
                {
                    _weekendDows.Clear();
                    var r = dt.Rows[0];
                    // The column order matches DayOfWeek numbering, so index i is the day number
                    // stored. Example: only friday_off true gives the set {5}.
                    var cols = new[] { "sunday_off", "monday_off", "tuesday_off", "wednesday_off", "thursday_off", "friday_off", "saturday_off" };
                    for (int i = 0; i < 7; i++) if (r[cols[i]] != DBNull.Value && Convert.ToBoolean(r[cols[i]])) _weekendDows.Add(i);
                }
            }
            catch { }
        }

        private void CmbDepartment_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Clearing the list or replacing ItemsSource can leave SelectedValue null; the int
            // check skips a report in that case.
            if (cmbDepartment.SelectedValue is int) GenerateReport();
        }

        // Serialised background generation — stops overlap when handlers re-fire
        // during an in-flight refresh. Pending requests collapse into one extra
        // pass after the current one completes, so the latest filter state wins.
        private System.Threading.Tasks.Task? _bgRunGenerateReport;
        private bool _bgAgainGenerateReport;

        /// <summary>
        /// Fire-and-forget entry point for event handlers; exceptions from the run are swallowed
        /// here so they never reach the dispatcher.
        /// </summary>
        private async void GenerateReport()
        {
            try { await GenerateReportAsync(); }
            catch (System.Exception) { }
        }

        /// <summary>
        /// While a run is active, a new request only sets the repeat flag and returns the running
        /// task; otherwise it starts a new loop and stores it.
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
            // The busy cursor covers every repeated pass and is cleared in finally even if a pass
            // throws.
            Mouse.OverrideCursor = Cursors.AppStarting;
            try
            {
                do
                {
                    _bgAgainGenerateReport = false;   // must re-check after every await
                    await GenerateReportCore();
                }
                while (_bgAgainGenerateReport);        // picks up changes made mid-run
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Produces the report in stages. Each later query is limited to the employee list and the
        /// date range, and the in-memory maps are joined per employee at the end.
        /// </summary>
        private async System.Threading.Tasks.Task GenerateReportCore()
        {
            // Clearing first means an invalid department selection or a failure leaves an empty
            // grid and placeholder cards, not stale data.
            _items.Clear();
            ResetCards();
            if (!(cmbDepartment.SelectedValue is int deptId)) return;
            try
            {
                // Unparseable dates fall back to one month ago for the start and today for the
                // end; both are normalised to yyyy-MM-dd for the SQL literals.
                string dateFrom = DateTime.TryParse(dpDateFrom.Text, out DateTime df) ? df.ToString("yyyy-MM-dd") : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                string dateTo = DateTime.TryParse(dpDateTo.Text, out DateTime dt) ? dt.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                DateTime dtFrom = DateTime.Parse(dateFrom), dtTo = DateTime.Parse(dateTo);
                string deptName = ((LookupOption)cmbDepartment.SelectedItem).Name;
                txtDeptName.Text = deptName;
                txtPeriod.Text = $"{dateFrom} → {dateTo}";
                // The subsidiary caption is hidden again on each run and shown only when a
                // non-blank name is found below.
                txtDeptSubsidiary.Visibility = Visibility.Collapsed; txtDeptSubsidiary.Text = "";
                if (_hasMultipleSubs)
                {
                    try
                    {
                        var chkCol = await DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'");
                        if (chkCol.Rows.Count > 0)
                        {
                            string nameCol = _language == 0 ? "aname" : "ename";
                            // The LEFT JOIN with ISNULL yields an empty string when the department
                            // has no subsidiary, so the caption stays hidden.
                            string? subName = DatabaseHelper.ExecuteScalar<string>($@"
                                SELECT ISNULL(s.{nameCol}, ISNULL(s.aname, '')) 
                                FROM departments d 
                                LEFT JOIN subsidiaries s ON d.subsidiary_id = s.code
                                WHERE d.code = {deptId}");
                            if (!string.IsNullOrWhiteSpace(subName)) { txtDeptSubsidiary.Text = "🏢 " + subName; txtDeptSubsidiary.Visibility = Visibility.Visible; }
                        }
                    }
                    catch { }
                }
                var holidays = new HashSet<DateTime>();
                try
                {
                    // Fetches holidays that overlap the period, and the loop expands each one into
                    // single dates. Example: 3rd to 5th adds three dates, even if they fall
                    // outside the period.
                    var holDt = await DatabaseHelper.ExecuteQueryBg($"SELECT start_date,end_date FROM public_holidays WHERE start_date<='{dateTo}' AND end_date>='{dateFrom}' ");
                    foreach (DataRow hr in holDt.Rows) { DateTime hs = Convert.ToDateTime(hr["start_date"]), he = Convert.ToDateTime(hr["end_date"]); for (DateTime d = hs; d <= he; d = d.AddDays(1)) holidays.Add(d.Date); }
                }
                catch { }
                int workDays = 0;
                // Counts days from start to end, stopping at today, and skips weekend and holiday
                // dates. Example: Monday to Sunday with weekends {5,6} and no holidays gives 5.
                for (DateTime d = dtFrom; d <= dtTo && d <= DateTime.Today; d = d.AddDays(1)) if (!_weekendDows.Contains((int)d.DayOfWeek) && !holidays.Contains(d.Date)) workDays++;
                txtWorkDays.Text = workDays.ToString();
                string ar = _language == 0 ? "ar" : "en";
                // Lists active employees of the department; the name falls back to full_name_en
                // when the language column is null, and the project/location filter may add more
                // conditions.
                var empDt = await DatabaseHelper.ExecuteQueryBg($"SELECT emp_code, ISNULL(full_name_{ar},full_name_en) AS ename FROM employees WHERE dept_id={deptId} AND is_active=1 AND emp_status='Active'{Helpers.ProjLocFilter.Cond(cmbProjectF, cmbLocationF, dateFrom, dateTo)} ORDER BY emp_code");
                txtDeptEmpCount.Text = empDt.Rows.Count.ToString();
                var empCodes = new List<string>();
                foreach (DataRow r in empDt.Rows) empCodes.Add("'" + r["emp_code"]?.ToString()?.Trim()?.Replace("'", "''") + "'");
                // Employee codes are quoted with doubled apostrophes; an empty department uses a
                // single placeholder literal so the IN lists below are never empty.
                string empCodesIn = empCodes.Count > 0 ? string.Join(",", empCodes) : "'__NONE__'";
                // One row per employee and status, each carrying the day count and summed hours,
                // overtime, late minutes and early-leave minutes.
                var evDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT emp_id, status, COUNT(*) AS cnt, 
                    SUM(ISNULL(work_hours,0)) AS hrs, SUM(ISNULL(overtime_hours,0)) AS ot, 
                    SUM(ISNULL(late_minutes,0)) AS lat, SUM(ISNULL(early_leave_minutes,0)) AS ear 
                    FROM daily_attendance WHERE attendance_date BETWEEN '{dateFrom}' AND '{dateTo}' 
                    AND emp_id IN ({empCodesIn}) GROUP BY emp_id, status");
                // Maps employee code to status to aggregates; a repeated status for the same
                // employee overwrites the earlier entry.
                var attMap = new Dictionary<string, Dictionary<string, (int cnt, decimal hrs, decimal ot, int lat, int ear)>>();
                foreach (DataRow r in evDt.Rows)
                {
                    string eid = r["emp_id"]?.ToString()?.Trim() ?? "", st = r["status"]?.ToString()?.Trim() ?? "";
                    if (!attMap.ContainsKey(eid)) attMap[eid] = new Dictionary<string, (int, decimal, decimal, int, int)>();
                    attMap[eid][st] = (Convert.ToInt32(r["cnt"]), Convert.ToDecimal(r["hrs"]), Convert.ToDecimal(r["ot"]), Convert.ToInt32(r["lat"]), Convert.ToInt32(r["ear"]));
                }
                var dedMap = new Dictionary<string, int>();
                try
                {
                    // Late-arrival deductions per employee. Each deduction query has its own try,
                    // so a failing one only drops its part of the total.
                    var dedDt = await DatabaseHelper.ExecuteQueryBg($"SELECT emp_id, SUM(deduction_minutes) AS v FROM late_arrivals WHERE late_date BETWEEN '{dateFrom}' AND '{dateTo}' AND emp_id IN ({empCodesIn}) GROUP BY emp_id");
                    foreach (DataRow r in dedDt.Rows) { string eid = r["emp_id"]?.ToString()?.Trim() ?? ""; dedMap[eid] = Convert.ToInt32(r["v"]); }
                }
                catch { }
                try
                {
                    var depDt = await DatabaseHelper.ExecuteQueryBg($"SELECT emp_id, SUM(deduction_minutes) AS v FROM early_departures WHERE early_date BETWEEN '{dateFrom}' AND '{dateTo}' AND emp_id IN ({empCodesIn}) GROUP BY emp_id");
                    // Early-departure deductions are added to any late deductions. Example: 30
                    // late plus 15 early gives 45 minutes.
                    foreach (DataRow r in depDt.Rows) { string eid = r["emp_id"]?.ToString()?.Trim() ?? ""; int v = Convert.ToInt32(r["v"]); dedMap[eid] = dedMap.ContainsKey(eid) ? dedMap[eid] + v : v; }
                }
                catch { }
                var leaveMap = new Dictionary<string, int>();
                try
                {
                    // Leave that overlaps the period counts if it is approved or has an
                    // actual_return, whatever its status.
                    var lvDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT emp_id, start_date, end_date FROM leave_requests 
                        WHERE start_date <= '{dateTo}' AND end_date >= '{dateFrom}' 
                        AND (status = 'Approved' OR actual_return IS NOT NULL)
                        AND emp_id IN ({empCodesIn})");
                    foreach (DataRow r in lvDt.Rows)
                    {
                        string eid = r["emp_id"]?.ToString()?.Trim() ?? "";
                        DateTime ls = Convert.ToDateTime(r["start_date"]).Date, le = Convert.ToDateTime(r["end_date"]).Date;
                        int c = 0;
                        // Counts leave working days clipped to the later of its start and the
                        // period start, and to the earliest of its end, the period end and today.
                        // Example: leave 28th–3rd over a period from the 1st counts only the
                        // working days among the 1st–3rd.
                        for (DateTime d = ls < dtFrom ? dtFrom : ls; d <= le && d <= dtTo && d <= DateTime.Today; d = d.AddDays(1)) if (!_weekendDows.Contains((int)d.DayOfWeek) && !holidays.Contains(d.Date)) c++;
                        // Several leave requests for one employee add up; the sum is used only for
                        // employees with no attendance rows.
                        leaveMap[eid] = (leaveMap.ContainsKey(eid) ? leaveMap[eid] : 0) + c;
                    }
                }
                catch { }
                foreach (DataRow emp in empDt.Rows)
                {
                    string eid = emp["emp_code"]?.ToString()?.Trim() ?? "";
                    // WorkingDays is the same department-wide count for every employee, and
                    // deductions default to 0 when the employee has none.
                    var s = new DeptEmpSummary { EmpId = eid, EmpCode = eid, EmpName = emp["ename"]?.ToString()?.Trim() ?? "", WorkingDays = workDays, TotalDeductionMinutes = dedMap.ContainsKey(eid) ? dedMap[eid] : 0 };
                    if (attMap.ContainsKey(eid))
                    {
                        var evMap = attMap[eid];
                        int present = 0, late = 0, leaveStatus = 0 ; decimal hrs = 0, ot = 0; int lm = 0, em = 0;
                        // Present and HalfDay both count as present days; statuses other than
                        // Present, HalfDay, Late and OnLeave add no day count, but their hours and
                        // minutes are still summed.
                        foreach (var kv in evMap) { switch (kv.Key) { case "Present": case "HalfDay": present += kv.Value.cnt; break; case "Late": late += kv.Value.cnt; break; case "OnLeave": leaveStatus += kv.Value.cnt; break; } hrs += kv.Value.hrs; ot += kv.Value.ot; lm += kv.Value.lat; em += kv.Value.ear; }
                        s.PresentDays = present; s.LateDays = late; s.LeaveDays = leaveStatus;
                        // Absence is what remains of the working days, floored at 0. Example: 20
                        // days, 15 present, 2 late, 1 leave gives 2 absent.
                        s.AbsentDays = Math.Max(0, workDays - present - late - leaveStatus);
                        s.TotalWorkHours = hrs; s.TotalOT = ot; s.TotalLateMinutes = lm; s.TotalEarlyMinutes = em;
                    }
                    else { int il = leaveMap.ContainsKey(eid) ? leaveMap[eid] : 0; s.LeaveDays = Math.Min(il, workDays); s.AbsentDays = Math.Max(0, workDays - s.LeaveDays); }
                    _items.Add(s);
                }
                // Ranks by Rate, then work hours, both descending; the list holds the same objects
                // as _items, so the ranks appear in the grid.
                var ranked = _items.OrderByDescending(x => x.Rate).ThenByDescending(x => x.TotalWorkHours).ToList();
                for (int i = 0; i < ranked.Count; i++) ranked[i].Rank = i + 1;
                // Best is the first ranked row and worst the last; with a single employee both
                // cards name the same person.
                if (ranked.Count > 0) { txtBestEmp.Text = $"🏆 {ranked.First().EmpName} ({ranked.First().RateDisplay})"; txtWorstEmp.Text = $"⚠️ {ranked.Last().EmpName} ({ranked.Last().RateDisplay})"; }
                txtTotalPresent.Text = _items.Sum(x => x.PresentDays).ToString();
                txtTotalAbsent.Text = _items.Sum(x => x.AbsentDays).ToString();
                txtTotalLate.Text = _items.Sum(x => x.LateDays).ToString();
                txtTotalLeave.Text = _items.Sum(x => x.LeaveDays).ToString();
                txtTotalHours.Text = _items.Sum(x => x.TotalWorkHours).ToString("F0");
                txtTotalOT.Text = _items.Sum(x => x.TotalOT).ToString("F1");
                txtTotalLateMins.Text = _items.Sum(x => x.TotalLateMinutes).ToString();
                txtTotalEarlyMins.Text = _items.Sum(x => x.TotalEarlyMinutes).ToString();
                txtTotalDeductions.Text = _items.Sum(x => x.TotalDeductionMinutes).ToString();
                // The average is the mean of the per-employee Rate values, shown with one decimal;
                // an empty department shows 0%.
                txtAvgRate.Text = _items.Count > 0 ? $"{_items.Average(x => x.Rate):F1}%" : "0%";
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} موظف" : $"{_items.Count} employees";
                UpdateStatus(_language == 0 ? $"تم إنشاء تقرير {deptName}" : $"Report generated for {deptName}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Restores every summary card to its placeholder so a cleared or failed report shows no
        /// leftover figures.
        /// </summary>
        private void ResetCards()
        {
            txtDeptName.Text = "—"; txtDeptSubsidiary.Text = ""; txtDeptSubsidiary.Visibility = Visibility.Collapsed;
            txtDeptEmpCount.Text = "0"; txtPeriod.Text = "—"; txtWorkDays.Text = "0";
            txtTotalPresent.Text = "0"; txtTotalAbsent.Text = "0"; txtTotalLate.Text = "0"; txtTotalLeave.Text = "0";
            txtAvgRate.Text = "0%"; txtTotalHours.Text = "0"; txtTotalOT.Text = "0";
            txtTotalLateMins.Text = "0"; txtTotalEarlyMins.Text = "0"; txtTotalDeductions.Text = "0";
            txtBestEmp.Text = "—"; txtWorstEmp.Text = "—";
        }

        /// <summary>
        /// Manual regeneration uses the same serialised path, so it picks up date edits that no
        /// selection event triggers.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        /// <summary>
        /// Copies the report into App-level fields that PrintPreviewWindow reads. Headers and
        /// column titles come from the current label texts, so the printout follows the screen
        /// language.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text + " - " + txtDeptName.Text;
                App.rep_sub_hed1 = $"{txtPeriod.Text} | {lblTotalPresent.Text}: {txtTotalPresent.Text} | {lblTotalAbsent.Text}: {txtTotalAbsent.Text} | {lblAvgRate.Text}: {txtAvgRate.Text}";
                App.rep_sub_hed2 = $"{lblTotalHours.Text}: {txtTotalHours.Text} | {lblTotalOT.Text}: {txtTotalOT.Text}";
                // The subsidiary line is printed only when the caption is showing, with the icon
                // prefix added in GenerateReportCore removed.
                if (_hasMultipleSubs && txtDeptSubsidiary.Visibility == Visibility.Visible)
                    App.rep_sub_hed3 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + txtDeptSubsidiary.Text.Replace("🏢 ", "");
                else App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = Work_Hub.Helpers.ProjLocFilter.Caption(cmbProjectF, cmbLocationF, _language);
                // Resets column settings left by other reports before this report's nine columns
                // are set; column 2 (employee name) gets twice the width of the others.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0.0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0.0; App.ssrep_cols_h[i] = -30.0; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0.0; App.rep_cols_wl[i] = 0.0; App.rep_cols_l2[i] = 0.0; App.rep_cols_wl2[i] = 0.0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0.0;
                App.doc_orin = "1";
                App.rep_cols_w[1] = 2.0; App.rep_cols_w[2] = 4.0; App.rep_cols_w[3] = 2.0; App.rep_cols_w[4] = 2.0; App.rep_cols_w[5] = 2.0;
                App.rep_cols_w[6] = 2.0; App.rep_cols_w[7] = 2.0; App.rep_cols_w[8] = 2.0; App.rep_cols_w[9] = 2.0;
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colPresent.Header?.ToString() ?? "";
                App.rep_cols[4] = colAbsent.Header?.ToString() ?? "";
                App.rep_cols[5] = colLate.Header?.ToString() ?? "";
                App.rep_cols[6] = colWorkHrs.Header?.ToString() ?? "";
                App.rep_cols[7] = colRate.Header?.ToString() ?? "";
                App.rep_cols[8] = colDeductions.Header?.ToString() ?? "";
                App.rep_cols[9] = colRank.Header?.ToString() ?? "";
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10.0; App.rep_cols_w[i] = 0.0; }
                // Arrays get one slot more than the row count; only data1–data9 are filled, and
                // the other data, signature and last-row arrays stay empty.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
                App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n];
                App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n];
                App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                // Rows are copied in grid order; Leave, OT and minute columns from the grid are
                // not part of the printout.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].EmpCode; App.data2[i] = _items[i].EmpName;
                    App.data3[i] = _items[i].PresentDays.ToString(); App.data4[i] = _items[i].AbsentDays.ToString();
                    App.data5[i] = _items[i].LateDays.ToString(); App.data6[i] = _items[i].TotalWorkHoursDisplay;
                    App.data7[i] = _items[i].RateDisplay; App.data8[i] = _items[i].DeductionMinutesDisplay;
                    App.data9[i] = _items[i].Rank.ToString();
                }
                App.ReportName = txtPageTitle.Text;
                var pvw = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pvw.ApplyTheme(_isDarkMode); pvw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The help window is owned by the page's window and themed to match before it opens
        /// modally.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e) { var w = new Windows.DepartmentReportHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog(); }
        /// <summary>
        /// Minimize only collapses the control; its state and loaded report stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop host window the host closes the page; otherwise the control
            // detaches itself from its ContentControl parent.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows a message both as a toast and in the status bar; ok selects one of two indicator
        /// colours, and toast failures are ignored so the status bar still updates.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the page brush resources by key for dark or light mode, then refreshes the grid so
        /// existing rows pick up the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
            }
            dgReport.Items.Refresh();
        }
        /// <summary>
        /// Parses a hex colour string into a new brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets layout direction, labels and column headers for the current language; the column
        /// headers set here are copied into print headers by BtnPrint_Click.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير حضور القسم"; txtPageSubtitle.Text = "تقرير تفصيلي لأداء قسم محدد"; lblGridTitle.Text = "ملخص حضور موظفي القسم"; txtStatus.Text = "جاهز";
                lblFilterSubsidiary.Text = "🏢 الشركة:";
                lblDept.Text = "🏷️ القسم:"; lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:";
                txtGenerateBtn.Text = "إنشاء التقرير"; txtPrintBtn.Text = "طباعة";
                lblInfoEmpCount.Text = "عدد الموظفين:"; lblInfoPeriod.Text = "الفترة:"; lblInfoWorkDays.Text = "أيام العمل:";
                lblTotalPresent.Text = "أيام حضور"; lblTotalAbsent.Text = "أيام غياب"; lblTotalLate.Text = "أيام تأخير"; lblTotalLeave.Text = "أيام إجازة";
                lblAvgRate.Text = "متوسط الحضور"; lblTotalHours.Text = "ساعات العمل"; lblTotalOT.Text = "ساعات إضافية";
                lblTotalLateMins.Text = "دقائق تأخير"; lblTotalEarlyMins.Text = "دقائق مبكر"; lblTotalDeductions.Text = "خصم (دقائق)";
                lblBestEmp.Text = "الأفضل حضوراً"; lblWorstEmp.Text = "الأقل حضوراً";
                colEmpCode.Header = "كود"; colEmpName.Header = "اسم الموظف"; colPresent.Header = "حضور"; colAbsent.Header = "غياب";
                colLate.Header = "تأخير"; colLeave.Header = "إجازة"; colWorkHrs.Header = "ساعات"; colOTHrs.Header = "إضافي";
                colLateMins.Header = "تأخير (د)"; colEarlyMins.Header = "مبكر (د)"; colRate.Header = "نسبة";
                colDeductions.Header = "خصم (د)"; colRank.Header = "ترتيب";
                txtHint.Text = "💡 اختر القسم والفترة ثم 'إنشاء التقرير'";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Department Report"; txtPageSubtitle.Text = "Detailed department attendance report"; lblGridTitle.Text = "Department Employee Summary"; txtStatus.Text = "Ready";
                lblFilterSubsidiary.Text = "🏢 Subsidiary:";
                lblDept.Text = "🏷️ Dept:"; lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:";
                txtGenerateBtn.Text = "Generate"; txtPrintBtn.Text = "Print";
                lblInfoEmpCount.Text = "Employees:"; lblInfoPeriod.Text = "Period:"; lblInfoWorkDays.Text = "Work Days:";
                lblTotalPresent.Text = "Present"; lblTotalAbsent.Text = "Absent"; lblTotalLate.Text = "Late"; lblTotalLeave.Text = "Leave";
                lblAvgRate.Text = "Avg Rate"; lblTotalHours.Text = "Work Hours"; lblTotalOT.Text = "Overtime";
                lblTotalLateMins.Text = "Late Min"; lblTotalEarlyMins.Text = "Early Min"; lblTotalDeductions.Text = "Deduct (min)";
                lblBestEmp.Text = "Best"; lblWorstEmp.Text = "Worst";
                colEmpCode.Header = "Code"; colEmpName.Header = "Employee"; colPresent.Header = "Present"; colAbsent.Header = "Absent";
                colLate.Header = "Late"; colLeave.Header = "Leave"; colWorkHrs.Header = "Hours"; colOTHrs.Header = "OT";
                colLateMins.Header = "Late(m)"; colEarlyMins.Header = "Early(m)"; colRate.Header = "Rate"; colDeductions.Header = "Deduct(m)"; colRank.Header = "Rank";
                txtHint.Text = "💡 Select dept & period then 'Generate'";
            }
        }
    }
}

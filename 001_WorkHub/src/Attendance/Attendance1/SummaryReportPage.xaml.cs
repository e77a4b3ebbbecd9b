/*
 * Builds an executive attendance summary per department for a date range, optionally narrowed to
 * one subsidiary and to a project or location. The constructor sets the default range, loads the
 * subsidiary list and weekend days, applies language and theme, binds the grid to `_items` and
 * starts the first report. Every report request goes through a single-run loop, so a request that
 * arrives during a run causes one more pass instead of a second overlapping run. Each pass runs
 * several grouped queries, merges them per department into `DeptSummaryItem` rows, sorts them,
 * fills the KPI text blocks and the top-employee lines. Printing copies the grid rows into static
 * `App` arrays and opens a preview window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Controls;
using Work_Hub.Services;

namespace Work_Hub.Attendance.Attendance1
{
    public partial class SummaryReportPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// 0 selects Arabic captions and the `aname`/`full_name_ar` columns; any other value
        /// selects English. It is copied from `App.Language` once, in the constructor.
        /// </summary>
        private int _language = 0;
        private bool _isDarkMode = false;
        private bool _isLoaded = false;
        /// <summary>
        /// Bound to `dgReport` as its `ItemsSource`. Each report pass clears and refills it, and
        /// printing reads from it, so its contents always belong to the last completed pass.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<DeptSummaryItem> _items = new();
        /// <summary>
        /// Holds `DayOfWeek` numbers, where Sunday is 0, so the default `{5, 6}` means Friday and
        /// Saturday. `LoadWeekends` replaces it only when an active work schedule row is found.
        /// </summary>
        private HashSet<int> _weekendDows = new HashSet<int> { 5, 6 };

        public SummaryReportPage()
        {
            InitializeComponent();
            // Runs before `_language` is assigned, so it reads `App.Language` directly. Any
            // failure here is ignored and the page still loads.
            try { ProjLocFilter.Init(cmbProjectF, cmbLocationF, lblProjF, lblLocF, App.Language); } catch { }
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is denied the constructor stops here. The dates are never defaulted, the
            // grid is never bound and `_isLoaded` stays false, so later selection changes do not
            // regenerate the report.
            if (!PermissionGate.RequireReportAccess(this, "attendance", true)) return;
            // The default range runs from the first day of the current month to today, written as
            // yyyy-MM-dd text that `GenerateReportCore` parses back.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // This sets `cmbSubsidiary.SelectedIndex` to 0. Any selection event raised by that
            // finds `_isLoaded` still false, so it does not start a report.
            LoadSubsidiariesFilter();
            LoadWeekends(); ApplyLanguage(); ApplyTheme(_isDarkMode);
            // `_isLoaded` is set only after the first `GenerateReport` call, so that call is the
            // only report started during construction.
            dgReport.ItemsSource = _items; GenerateReport(); _isLoaded = true;
        }

        // multi-subsidiary scope for this report
        private string _filterSubsidiaryId = ""; // "" = All subsidiaries
        /// <summary>
        /// True only when at least two active subsidiary rows exist. It decides whether the
        /// subsidiary picker is shown and whether the printed caption names the chosen subsidiary.
        /// </summary>
        private bool _hasMultipleSubs = false;
        private void LoadSubsidiariesFilter()
        {
            try
            {
                var list = new System.Collections.Generic.List<LookupOption>();
                // The first option has an empty Id, which the report code treats as "all
                // subsidiaries".
                list.Add(new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" });
                // If the subsidiaries table does not exist, the list holds only the "All" option
                // and `_hasMultipleSubs` stays false, so the picker is hidden.
                bool hasTable = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'").Rows.Count > 0;
                if (hasTable)
                {
                    // `nc` chooses the localized name column. The `ISNULL` in the query falls back
                    // to `aname` when the English name is null.
                    string nc = _language == 0 ? "aname" : "ename";
                    var dt = DatabaseHelper.ExecuteQuery("SELECT code, ISNULL(" + nc + ", aname) AS sub_name\r\n " +
                        "                          FROM subsidiaries\r\n " +
                        "                          WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))\r\n " +
                        "                          ORDER BY " + nc);
                    foreach (DataRow r in dt.Rows)
                        list.Add(new LookupOption { Id = r["code"]?.ToString()?.Trim() ?? "", Name = r["sub_name"]?.ToString()?.Trim() ?? "" });
                    // One is subtracted to leave out the "All" entry. For example, two
                    // subsidiaries give a count of 3, and 3 − 1 = 2 > 1 is true.
                    _hasMultipleSubs = (list.Count - 1) > 1;
                }
                cmbSubsidiary.ItemsSource = list;
                cmbSubsidiary.DisplayMemberPath = "Name";
                cmbSubsidiary.SelectedValuePath = "Id";
                cmbSubsidiary.SelectedIndex = 0;
                var vis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = vis;
                cmbSubsidiary.Visibility = vis;
            }
            catch { _hasMultipleSubs = false; lblFilterSubsidiary.Visibility = Visibility.Collapsed; cmbSubsidiary.Visibility = Visibility.Collapsed; }
        }
        private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null or non-string `SelectedValue` leaves the previous id in place rather than
            // resetting it to "all".
            if (cmbSubsidiary.SelectedValue is string v) _filterSubsidiaryId = v;
            if (_isLoaded) GenerateReport();
        }

        /// <summary>
        /// This check runs on every report pass. When it returns false, including when the query
        /// fails, employee-scoped queries ignore the subsidiary filter entirely.
        /// </summary>
        private bool HasEmpSubsidiaryCol()
        {
            try { return DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'").Rows.Count > 0; }
            catch { return false; }
        }

        /// <summary>
        /// Reads the first active `work_schedules` row. The column array starts with Sunday, so the
        /// index `i` equals the matching `DayOfWeek` value. With no row, or on a query failure, the
        /// Friday/Saturday default stays. A row whose flags are all false or null leaves the set
        /// empty, and then every day counts as a working day.
        /// </summary>
        private void LoadWeekends()
        {
            try
            {
                var wDt = DatabaseHelper.ExecuteQuery("SELECT TOP 1 sunday_off,monday_off,tuesday_off,wednesday_off,thursday_off,friday_off,saturday_off FROM work_schedules WHERE is_active=1");
                if (wDt.Rows.Count > 0)
                {
                    _weekendDows.Clear();
                    var r = wDt.Rows[0];
                    string[] cols = { "sunday_off", "monday_off", "tuesday_off", "wednesday_off", "thursday_off", "friday_off", "saturday_off" };
                    for (int i = 0; i < 7; i++)
                        if (r[cols[i]] != DBNull.Value && Convert.ToBoolean(r[cols[i]]))
                            _weekendDows.Add(i);
                }
            }
            catch { }
        }

        /// <summary>
        /// This `async void` wrapper lets event handlers start a report without awaiting it.
        /// Exceptions are discarded here because `GenerateReportCore` reports its own failures
        /// through `UpdateStatus`.
        /// </summary>
        private async void GenerateReport()
        {
            try
            {
                await GenerateReportAsync();
            }
            catch (Exception) { /* Error shown in status */ }
        }

        // ── خيط خلفي لاحق لـ GenerateReport: تغيير الفلتر/الفترة لا يترك نتيجة قديمة،
        // والنتائج المتسابقة لا تتداخل. ──
        private Task _bgRunGenerateReport = null;
        /// <summary>
        /// Set when a request arrives while a run is active. However many requests arrive during
        /// one pass, they collapse into a single extra pass.
        /// </summary>
        private bool _bgAgainGenerateReport = false;

        private Task GenerateReportAsync()
        {
            // While a run is active, a new request only raises the flag and returns the running
            // task. For example, three clicks during one pass lead to exactly one more pass, which
            // reads the filters as they stand at that moment.
            if (_bgRunGenerateReport != null && !_bgRunGenerateReport.IsCompleted) { _bgAgainGenerateReport = true; return _bgRunGenerateReport; }
            return _bgRunGenerateReport = GenerateReportLoop();
        }

        private async Task GenerateReportLoop()
        {
            // The busy cursor covers the whole loop, including any reruns. The `finally` block
            // restores it even when a pass throws.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;
            try
            {
                // The flag is cleared before each pass, so a request that arrives during the pass
                // triggers another iteration.
                do { _bgAgainGenerateReport = false; await GenerateReportCore(); }
                while (_bgAgainGenerateReport);
            }
            finally { System.Windows.Input.Mouse.OverrideCursor = null; }
        }

        private async Task GenerateReportCore()
        {
            // Clearing happens before any query, so the grid stays empty while data loads and
            // remains empty if the pass fails.
            _items.Clear();
            try
            {
                // An unparseable From date falls back to one month before today, and an
                // unparseable To date falls back to today. Both are normalized to yyyy-MM-dd
                // because they are embedded directly as SQL date literals.
                string dateFrom = DateTime.TryParse(dpDateFrom.Text, out DateTime dd1) ? dd1.ToString("yyyy-MM-dd") : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                string dateTo = DateTime.TryParse(dpDateTo.Text, out DateTime dd2) ? dd2.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                DateTime dtFrom = DateTime.Parse(dateFrom); DateTime dtTo = DateTime.Parse(dateTo);
                bool hasSubCol = HasEmpSubsidiaryCol();
                // The subsidiary condition is added only when a specific subsidiary is chosen and
                // `employees` has a `subsidiary_id` column. The project/location condition from
                // `ProjLocFilter.Cond` is appended in either case.
                bool useSubFilter = _filterSubsidiaryId != "" && hasSubCol;
                // employee-scoped queries join employees as "e"
                string subFilterE = (useSubFilter ? " AND e.subsidiary_id = '" + _filterSubsidiaryId.Replace("'", "''") + "'" : "")
                                  + ProjLocFilter.Cond(cmbProjectF, cmbLocationF, dateFrom, dateTo, "e");

                // Each holiday range that overlaps the period is expanded day by day; for example,
                // a holiday from the 10th to the 12th adds the 10th, 11th and 12th. If the query
                // fails, the set stays empty. This set and the weekend set then decide which days
                // count as working days, from `dtFrom` up to the earlier of `dtTo` and today. For
                // example, a past Monday-to-Sunday week with a Friday/Saturday weekend and no
                // holidays gives 5. A From date after the To date, or a range entirely in the
                // future, gives 0.
                var holidays = new HashSet<DateTime>();
                try
                {
                    var phDt = await DatabaseHelper.ExecuteQueryBg($"SELECT start_date,end_date FROM public_holidays WHERE start_date<='{dateTo}' AND end_date>='{dateFrom}' ");
                    foreach (DataRow r in phDt.Rows) { DateTime ps = Convert.ToDateTime(r["start_date"]), pe = Convert.ToDateTime(r["end_date"]); for (DateTime d = ps; d <= pe; d = d.AddDays(1)) holidays.Add(d.Date); }
                }
                catch { }

                // Count working days
                int workDays = 0; for (DateTime d = dtFrom; d <= dtTo && d <= DateTime.Today; d = d.AddDays(1)) if (!_weekendDows.Contains((int)d.DayOfWeek) && !holidays.Contains(d.Date)) workDays++;

                // `nc` selects the localized department name column and is also used for the
                // `ORDER BY` clause.
                string nc = _language == 0 ? "aname" : "ename";
                // departments may not have subsidiary_id — filter defensively
                string deptSql = $"SELECT code, {nc} AS dname FROM departments WHERE is_active=1";
                // When a subsidiary is chosen and `departments` has a `subsidiary_id` column,
                // departments with a null `subsidiary_id` are kept in every subsidiary's view. If
                // the column check fails, departments are not filtered at all.
                if (_filterSubsidiaryId != "")
                {
                    try
                    {
                        if ((await DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'")).Rows.Count > 0)
                            deptSql += " AND (subsidiary_id = '" + _filterSubsidiaryId.Replace("'", "''") + "' OR subsidiary_id IS NULL)";
                    }
                    catch { }
                }
                // This name order is only provisional, because the rows are re-sorted by
                // attendance rate after they are built.
                deptSql += $" ORDER BY {nc}";
                var deptDt = await DatabaseHelper.ExecuteQueryBg(deptSql);

                // Employee counts per department
                var empCnt = new Dictionary<int, int>();
                // Only employees that are active and have the status 'Active' are counted. Rows
                // with a null department are dropped in the loop that follows.
                var empDt = await DatabaseHelper.ExecuteQueryBg($"SELECT e.dept_id, COUNT(*) AS cnt FROM employees e WHERE e.is_active=1 AND e.emp_status='Active'{subFilterE} GROUP BY e.dept_id");
                foreach (DataRow r in empDt.Rows) if (r["dept_id"] != DBNull.Value) empCnt[Convert.ToInt32(r["dept_id"])] = Convert.ToInt32(r["cnt"]);

                // Attendance stats per department
                var attStatsDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT e.dept_id, da.status, COUNT(*) AS cnt, 
                    SUM(ISNULL(da.work_hours,0)) AS hrs, SUM(ISNULL(da.overtime_hours,0)) AS ot, 
                    SUM(ISNULL(da.late_minutes,0)) AS lat, SUM(ISNULL(da.early_leave_minutes,0)) AS ear 
                    FROM daily_attendance da JOIN employees e ON da.emp_id=e.emp_code 
                    WHERE da.attendance_date BETWEEN '{dateFrom}' AND '{dateTo}'{subFilterE} GROUP BY e.dept_id, da.status");

                // Keyed first by department and then by trimmed status, with a null status stored
                // as "". Each entry holds the row count and the summed work hours, overtime hours,
                // late minutes and early-leave minutes for that pair. The underlying query does
                // not filter employees by active flag.
                var attMap = new Dictionary<int, Dictionary<string, (int cnt, decimal hrs, decimal ot, int lat, int ear)>>();
                foreach (DataRow r in attStatsDt.Rows) { if (r["dept_id"] == DBNull.Value) continue; int did = Convert.ToInt32(r["dept_id"]); string stat = r["status"]?.ToString()?.Trim() ?? ""; if (!attMap.ContainsKey(did)) attMap[did] = new(); attMap[did][stat] = (Convert.ToInt32(r["cnt"]), Convert.ToDecimal(r["hrs"]), Convert.ToDecimal(r["ot"]), Convert.ToInt32(r["lat"]), Convert.ToInt32(r["ear"])); }

                // Leave stats
                var leaveMap = new Dictionary<int, int>();
                try
                {
                    // A leave request is included when it overlaps the range and is either
                    // approved or has an `actual_return` value. If the query fails, `leaveMap`
                    // stays empty.
                    var lvDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT e.dept_id, lr.start_date, lr.end_date 
                        FROM leave_requests lr JOIN employees e ON lr.emp_id=e.emp_code 
                        WHERE lr.start_date<='{dateTo}' AND lr.end_date>='{dateFrom}' 
                        AND (lr.status='Approved' OR lr.actual_return IS NOT NULL){subFilterE}");
                    foreach (DataRow r in lvDt.Rows)
                    {
                        if (r["dept_id"] == DBNull.Value) continue; int did = Convert.ToInt32(r["dept_id"]);
                        DateTime ls = Convert.ToDateTime(r["start_date"]).Date, le = Convert.ToDateTime(r["end_date"]).Date;
                        int c = 0;
                        // Each leave is clipped to the report range and to today, and weekends and
                        // holidays are skipped. For example, a leave from the 28th to the 3rd in a
                        // range starting on the 1st counts only the working days from the 1st to
                        // the 3rd. Overlapping requests are each counted.
                        for (DateTime d = ls < dtFrom ? dtFrom : ls; d <= le && d <= dtTo && d <= DateTime.Today; d = d.AddDays(1)) if (!_weekendDows.Contains((int)d.DayOfWeek) && !holidays.Contains(d.Date)) c++;
                        // Leave days are summed per department across all of that department's
                        // requests.
                        leaveMap[did] = (leaveMap.ContainsKey(did) ? leaveMap[did] : 0) + c;
                    }
                }
                catch { }

                // Late + Early minutes (deduction) per department
                var dedMap = new Dictionary<int, int>();
                try
                {
                    // Late-arrival deduction minutes are summed per department. If the query
                    // fails, this part is skipped and the early-departure minutes are still
                    // collected.
                    var lateDt = await DatabaseHelper.ExecuteQueryBg($"SELECT e.dept_id, SUM(la.deduction_minutes) AS v FROM late_arrivals la JOIN employees e ON la.emp_id=e.emp_code WHERE la.late_date BETWEEN '{dateFrom}' AND '{dateTo}'{subFilterE} GROUP BY e.dept_id");
                    foreach (DataRow r in lateDt.Rows) if (r["dept_id"] != DBNull.Value) dedMap[Convert.ToInt32(r["dept_id"])] = Convert.ToInt32(r["v"]);
                }
                catch { }
                try
                {
                    var earlyDt = await DatabaseHelper.ExecuteQueryBg($"SELECT e.dept_id, SUM(ed.deduction_minutes) AS v FROM early_departures ed JOIN employees e ON ed.emp_id=e.emp_code WHERE ed.early_date BETWEEN '{dateFrom}' AND '{dateTo}'{subFilterE} GROUP BY e.dept_id");
                    // Early-departure minutes are added to the late value for the same department,
                    // so a department with only early departures gets just that value.
                    foreach (DataRow r in earlyDt.Rows) { if (r["dept_id"] == DBNull.Value) continue; int did = Convert.ToInt32(r["dept_id"]); int v = Convert.ToInt32(r["v"]); dedMap[did] = dedMap.ContainsKey(did) ? dedMap[did] + v : v; }
                }
                catch { }

                // OT cost per department
                var otCostMap = new Dictionary<int, decimal>();
                try
                {
                    // Overtime amounts are summed per department, with a null `ot_amount` counted
                    // as zero.
                    var otDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT e.dept_id, SUM(ISNULL(oe.ot_amount,0)) AS amt 
                        FROM overtime_entries oe JOIN employees e ON oe.emp_id=e.emp_code 
                        WHERE oe.ot_date BETWEEN '{dateFrom}' AND '{dateTo}'{subFilterE} 
                        GROUP BY e.dept_id");
                    foreach (DataRow r in otDt.Rows)
                        if (r["dept_id"] != DBNull.Value) otCostMap[Convert.ToInt32(r["dept_id"])] = Convert.ToDecimal(r["amt"]);
                }
                catch { }

                // One item is built per department row. Any value missing from a map defaults to
                // 0. `WorkingDays` is the same page-wide count for every department.
                foreach (DataRow r in deptDt.Rows)
                {
                    int did = Convert.ToInt32(r["code"]);
                    var item = new DeptSummaryItem
                    {
                        DeptId = did,
                        DeptName = r["dname"]?.ToString()?.Trim() ?? "",
                        EmpCount = empCnt.ContainsKey(did) ? empCnt[did] : 0,
                        WorkingDays = workDays,
                        TotalDeductionMins = dedMap.ContainsKey(did) ? dedMap[did] : 0,
                        OTCost = otCostMap.ContainsKey(did) ? otCostMap[did] : 0
                    };

                    // Departments with attendance rows take this path. Departments without any
                    // take the `else` path, where absence is simply the expected days minus leave.
                    if (attMap.ContainsKey(did))
                    {
                        var dm = attMap[did];
                        int present = 0, late = 0, leaveFromAtt = 0;
                        decimal wh = 0, ot = 0;
                        int totalLate = 0, totalEarly = 0;
                        foreach (var kv in dm)
                        {
                            switch (kv.Key)
                            {
                                // Both Present and HalfDay add a full day to `PresentDays`, and
                                // Late is counted separately. Every other status contributes only
                                // to the hour and minute totals accumulated below.
                                case "Present": case "HalfDay": present += kv.Value.cnt; break;
                                case "Late": late += kv.Value.cnt; break;
                                case "OnLeave": leaveFromAtt += kv.Value.cnt; break;
                            }
                            // Hours and minutes are summed over every status, not only the three
                            // matched by the `switch`.
                            wh += kv.Value.hrs; ot += kv.Value.ot; totalLate += kv.Value.lat; totalEarly += kv.Value.ear;
                        }
                        item.PresentDays = present; item.LateDays = late;
                        // The OnLeave attendance count takes priority. Leave requests are used
                        // only when the department has no OnLeave rows.
                        item.LeaveDays = leaveFromAtt > 0 ? leaveFromAtt : (leaveMap.ContainsKey(did) ? leaveMap[did] : 0);
                        // Absent days are expected days minus recorded days, clamped at 0. For
                        // example, 10 employees × 20 working days = 200; with 150 present, 20 late
                        // and 10 on leave, absent is 200 − 150 − 20 − 10 = 20.
                        item.AbsentDays = Math.Max(0, item.EmpCount * workDays - present - late - item.LeaveDays);
                        item.WorkHours = wh; item.OTHours = ot; item.TotalLateMins = totalLate; item.TotalEarlyMins = totalEarly;
                    }
                    else { item.LeaveDays = leaveMap.ContainsKey(did) ? leaveMap[did] : 0; item.AbsentDays = Math.Max(0, item.EmpCount * workDays - item.LeaveDays); }

                    // A department with no counted active employees is left out of the grid even
                    // when it has attendance rows.
                    if (item.EmpCount > 0) _items.Add(item);
                }

                // Sort by attendance rate descending
                var sorted = _items.OrderByDescending(x => x.AttRate).ToList();
                // Clearing and re-adding puts the `ObservableCollection`, and so the grid, in
                // `AttRate` order, which is the property of `DeptSummaryItem`.
                _items.Clear(); foreach (var s in sorted) _items.Add(s);

                // KPIs
                int tEmp = _items.Sum(x => x.EmpCount);
                int tPresent = _items.Sum(x => x.PresentDays);
                int tAbsent = _items.Sum(x => x.AbsentDays);
                int tLate = _items.Sum(x => x.LateDays);
                int tLeave = _items.Sum(x => x.LeaveDays);
                // Expected person-days are all counted employees multiplied by the working days.
                int expectedDays = tEmp * workDays;
                // The rate counts present plus late days against the expected days. For example,
                // (150 + 20) / 200 × 100 = 85.0. Zero expected days gives 0 instead of dividing by
                // zero.
                decimal attRateOverall = expectedDays > 0 ? Math.Round((decimal)(tPresent + tLate) / expectedDays * 100, 1) : 0;
                decimal absRateOverall = expectedDays > 0 ? Math.Round((decimal)tAbsent / expectedDays * 100, 1) : 0;
                decimal tOT = _items.Sum(x => x.OTCost);
                int tDeduct = _items.Sum(x => x.TotalDeductionMins);

                // The overtime cost total shown in the cost KPI is the sum of the department
                // overtime costs.
                decimal otCost = tOT;

                txtTotalEmp.Text = tEmp.ToString();
                txtWorkDays.Text = workDays.ToString();
                txtAttRate.Text = $"{attRateOverall}%";
                txtAbsRate.Text = $"{absRateOverall}%";
                txtTotalHours.Text = _items.Sum(x => x.WorkHours).ToString("F0");
                txtLateDays.Text = tLate.ToString();
                txtLateMins.Text = _items.Sum(x => x.TotalLateMins).ToString();
                txtEarlyMins.Text = _items.Sum(x => x.TotalEarlyMins).ToString();
                txtOTHours.Text = _items.Sum(x => x.OTHours).ToString("F1");
                txtLeaveDays.Text = tLeave.ToString();
                txtDeductions.Text = tDeduct.ToString();
                txtTotalCost.Text = otCost.ToString("F0");

                // Best & Worst & Top OT & Top Absent
                try
                {
                    // `emcol` selects the `full_name_ar` or `full_name_en` column. The queries
                    // fall back to `full_name_en` when the chosen one is null.
                    string emcol = _language == 0 ? "ar" : "en";
                    // Built the same way as `subFilterE`, so the top-employee lines honour the
                    // same subsidiary and project/location scope.
                    string topSubFilter = (useSubFilter ? " AND e.subsidiary_id = '" + _filterSubsidiaryId.Replace("'", "''") + "'" : "")
                                        + ProjLocFilter.Cond(cmbProjectF, cmbLocationF, dateFrom, dateTo, "e");
                    // Counts days with status Present, Late, HalfDay or Holiday per active
                    // employee and takes the highest. When counts tie, SQL Server decides which
                    // row comes first.
                    var bestDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT TOP 1 e.emp_code, ISNULL(e.full_name_{emcol},e.full_name_en) AS nm, COUNT(*) AS cnt FROM daily_attendance da JOIN employees e ON da.emp_id=e.emp_code WHERE da.attendance_date BETWEEN '{dateFrom}' AND '{dateTo}' AND da.status IN ('Present','Late','HalfDay','Holiday') AND e.is_active=1{topSubFilter} GROUP BY e.emp_code,e.full_name_{emcol},e.full_name_en ORDER BY cnt DESC");
                    txtBestAtt.Text = bestDt.Rows.Count > 0 ? $"{bestDt.Rows[0]["nm"]?.ToString()?.Trim()} ({bestDt.Rows[0]["cnt"]}{(_language == 0 ? "ي" : "d")})" : "—";
                    // Uses the same count in ascending order. Because it is an inner join, only
                    // employees with at least one counted row can appear, so someone with none is
                    // not picked as worst.
                    var worstDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT TOP 1 e.emp_code, ISNULL(e.full_name_{emcol},e.full_name_en) AS nm, COUNT(*) AS cnt FROM daily_attendance da JOIN employees e ON da.emp_id=e.emp_code WHERE da.attendance_date BETWEEN '{dateFrom}' AND '{dateTo}' AND da.status IN ('Present','Late','HalfDay','Holiday') AND e.is_active=1{topSubFilter} GROUP BY e.emp_code,e.full_name_{emcol},e.full_name_en ORDER BY cnt ASC");
                    txtWorstAtt.Text = worstDt.Rows.Count > 0 ? $"{worstDt.Rows[0]["nm"]?.ToString()?.Trim()} ({worstDt.Rows[0]["cnt"]}{(_language == 0 ? "ي" : "d")})" : "—";
                    // Overtime hours are summed per employee name and the top one is shown with
                    // one decimal. Employees who share a name are merged into one total.
                    var topOTDt = await DatabaseHelper.ExecuteQueryBg($"SELECT TOP 1 ISNULL(e.full_name_{emcol},e.full_name_en) AS nm, SUM(oe.total_hours) AS hrs FROM overtime_entries oe JOIN employees e ON oe.emp_id=e.emp_code WHERE oe.ot_date BETWEEN '{dateFrom}' AND '{dateTo}'{topSubFilter} GROUP BY e.full_name_{emcol},e.full_name_en ORDER BY hrs DESC");
                    txtTopOT.Text = topOTDt.Rows.Count > 0 ? $"{topOTDt.Rows[0]["nm"]?.ToString()?.Trim()} ({Convert.ToDecimal(topOTDt.Rows[0]["hrs"]):F1}h)" : "—";
                    // The `LEFT JOIN` gives employees with no counted rows a count of 0, because
                    // `COUNT(da.Id)` counts only matched rows. Grouping is by name, so employees
                    // who share a name are combined.
                    var topAbDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT TOP 1 ISNULL(e.full_name_{emcol},e.full_name_en) AS nm, COUNT(da.Id) AS cnt FROM employees e LEFT JOIN daily_attendance da ON e.emp_code=da.emp_id AND da.attendance_date BETWEEN '{dateFrom}' AND '{dateTo}' AND da.status IN ('Present','Late','HalfDay','Holiday') WHERE e.is_active=1 AND e.emp_status='Active'{topSubFilter} GROUP BY e.full_name_{emcol},e.full_name_en ORDER BY cnt ASC");
                    if (topAbDt.Rows.Count > 0)
                    {
                        // Absent days here are the page's working-day count minus that employee's
                        // counted days. For example, 22 − 18 = 4.
                        int absDays = workDays - Convert.ToInt32(topAbDt.Rows[0]["cnt"]);
                        txtTopAbsent.Text = $"{topAbDt.Rows[0]["nm"]?.ToString()?.Trim()} ({absDays}{(_language == 0 ? "ي" : "d")})";
                    }
                    else txtTopAbsent.Text = "—";
                }
                catch { }

                // The caption reports how many departments remain in the grid after empty
                // departments were dropped.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} قسم" : $"{_items.Count} departments";
                UpdateStatus(_language == 0 ? "تم إنشاء الملخص التنفيذي" : "Executive summary generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Routes through the same single-run loop, so repeated clicks during a run cause at most
        /// one extra pass.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing needs at least one department row from the last report pass.
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // The print preview reads its title, subtitles, columns and row data from static
                // `App` fields, so they are all filled here before the window opens.
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitles repeat the current KPI labels and values, in the current language.
                App.rep_sub_hed1 = $"{lblAttRate.Text}: {txtAttRate.Text} | {lblAbsRate.Text}: {txtAbsRate.Text} | {lblTotalEmp.Text}: {txtTotalEmp.Text}";
                App.rep_sub_hed2 = $"{lblOTHours.Text}: {txtOTHours.Text} | {lblDeductions.Text}: {txtDeductions.Text} | {lblTotalCost.Text}: {txtTotalCost.Text}";
                // subsidiary filter caption (only when multiple subsidiaries and a specific one is chosen)
                if (_filterSubsidiaryId != "" && _hasMultipleSubs)
                {
                    // The caption uses the selected item's display name rather than its code.
                    string subName = (cmbSubsidiary.SelectedItem as LookupOption)?.Name ?? "";
                    App.rep_sub_hed3 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + subName;
                }
                else
                    App.rep_sub_hed3 = "";
                // The project/location caption comes from `ProjLocFilter`, based on the current
                // combo selections.
                App.rep_sub_hed4 = Helpers.ProjLocFilter.Caption(cmbProjectF, cmbLocationF, _language);
                // Column width, header and grouping arrays are reset before this report's nine
                // columns are set, so settings left by other printed reports do not carry over.
                for (int c = 1; c <= 9; c++) App.rep_cols_w[c] = 0;
                for (int c = 0; c <= 20; c++) { App.ssrep_cols_w[c] = 0; App.ssrep_cols_h[c] = -30; App.srep_cols[c] = ""; }
                for (int g = 0; g <= 2; g++) { App.rep_cols_l[g] = App.rep_cols_wl[g] = App.rep_cols_l2[g] = App.rep_cols_wl2[g] = 0; }
                for (int c = 1; c <= 9; c++) App.rep_cols_h[c] = 0;

                App.doc_orin = "1";
                // The department column gets a width of 4 and the other eight columns get 2 each.
                App.rep_cols_w[1] = 4; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;
                // Headers are taken from the grid columns, so they follow the current language.
                // The late, leave and minute columns of the grid are not printed.
                App.rep_cols[1] = colDept.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpCount.Header?.ToString() ?? ""; App.rep_cols[3] = colPresentDays.Header?.ToString() ?? ""; App.rep_cols[4] = colAbsentDays.Header?.ToString() ?? ""; App.rep_cols[5] = colWorkHrs.Header?.ToString() ?? "";
                App.rep_cols[6] = colOTHrs.Header?.ToString() ?? ""; App.rep_cols[7] = colAttRate.Header?.ToString() ?? ""; App.rep_cols[8] = colDedAmt.Header?.ToString() ?? ""; App.rep_cols[9] = colOTCost.Header?.ToString() ?? "";

                // Columns 10 through 26 are set to zero width.
                for (int c = 10; c <= 26; c++) { App.rep_cols_h[c] = -10; App.rep_cols_w[c] = 0; }
                // Each array has one more element than there are rows, and that last element is
                // left null.
                int rowCount = _items.Count + 1;
                // Fresh arrays replace any data from previously printed reports.
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount]; App.data4 = new string[rowCount]; App.data5 = new string[rowCount]; App.data6 = new string[rowCount]; App.data7 = new string[rowCount]; App.data8 = new string[rowCount]; App.data9 = new string[rowCount]; App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount]; App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount]; App.data16 = new string[rowCount]; App.data17 = new string[rowCount]; App.data18 = new string[rowCount]; App.data19 = new string[rowCount]; App.data20 = new string[rowCount]; App.data21 = new string[rowCount]; App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount]; App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount]; App.datasignature3 = new string[rowCount]; App.datasignature4 = new string[rowCount]; App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount]; App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount]; App.datasignature9 = new string[rowCount]; App.datasignature10 = new string[rowCount]; App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount]; App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];
                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount]; App.datalast3 = new string[rowCount]; App.datalast4 = new string[rowCount]; App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount]; App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount]; App.datalast9 = new string[rowCount]; App.datalast10 = new string[rowCount]; App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount]; App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];
                App.data_back_color = new System.Drawing.Color[rowCount]; App.data_Fore_color = new System.Drawing.Color[rowCount];

                // The preformatted display properties of `DeptSummaryItem` are used, so the
                // printout matches the grid text.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].DeptName;
                    App.data2[i] = _items[i].EmpCount.ToString();
                    App.data3[i] = _items[i].PresentDays.ToString();
                    App.data4[i] = _items[i].AbsentDays.ToString();
                    App.data5[i] = _items[i].WorkHoursDisplay;
                    App.data6[i] = _items[i].OTHoursDisplay;
                    App.data7[i] = _items[i].AttRateDisplay;
                    App.data8[i] = _items[i].DeductionMinsDisplay;
                    App.data9[i] = _items[i].OTCostDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is shown modally, so the `App` fields stay as set here while it is
                // open.
                var win = new Tools.PrintPreviewWindow(("Store_code"), txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The help window is modal and owned by the window hosting this page, with the current
        /// language and theme passed in.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e) { var w = new Windows.SummaryReportHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog(); }
        /// <summary>
        /// Minimizing only collapses the page; it keeps its state and data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the `desktop` window the page is closed through that window. Otherwise, it
        /// detaches itself from a `ContentControl` parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl c) c.Content = null; }

        /// <summary>
        /// A failed toast is ignored; the status text and the green or red indicator are always
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }
        /// <summary>
        /// Swaps the page-level resource brushes that the XAML uses, then refreshes the grid so
        /// existing rows repaint with the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = T("#0F172A"); Resources["PageBackgroundBrush"] = T("#0F172A"); Resources["CardBackgroundBrush"] = T("#1E293B"); Resources["GridHeaderBrush"] = T("#334155"); Resources["LabelForegroundBrush"] = T("#94A3B8"); Resources["ValueForegroundBrush"] = T("#E2E8F0");
                Resources["GridRowBrush"] = T("#1E293B"); Resources["GridAltRowBrush"] = T("#273548"); Resources["GridTextBrush"] = T("#E2E8F0");
            }
            else
            {
                mainGrid.Background = T("#F1F5F9"); Resources["PageBackgroundBrush"] = T("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = T("#475569"); Resources["LabelForegroundBrush"] = T("#64748B"); Resources["ValueForegroundBrush"] = T("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = T("#F8FAFC"); Resources["GridTextBrush"] = T("#1E293B");
            }
            dgReport.Items.Refresh();
        }
        /// <summary>
        /// `T` creates a new brush from hex text each time it is called.
        /// </summary>
        private SolidColorBrush T(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Arabic switches the page to right-to-left and sets every caption and column header.
        /// Printing reuses these headers, so they must be set before a print.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) { FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "الملخص التنفيذي للحضور"; txtPageSubtitle.Text = "نظرة شاملة على أداء الحضور"; lblGridTitle.Text = "مقارنة أداء الأقسام"; txtStatus.Text = "جاهز"; 
              lblFilterSubsidiary.Text = "🏢 الشركة:"; lblDateFrom.Text = "📅 من:";
              lblDateTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "إنشاء"; txtPrintBtn.Text = "طباعة"; lblTotalEmp.Text = "الموظفين"; lblWorkDays.Text = "أيام العمل"; lblAttRate.Text = "نسبة الحضور"; lblAbsRate.Text = "نسبة الغياب"; lblTotalHours.Text = "ساعات العمل"; lblLateDays.Text = "تأخير"; lblLateMins.Text = "دقائق تأخير"; lblEarlyMins.Text = "دقائق مبكر"; lblOTHours.Text = "إضافي"; lblLeaveDays.Text = "إجازة"; lblDeductions.Text = "خصم (دقائق)"; lblTotalCost.Text = "تكلفة الإضافي"; lblBestAtt.Text = "أفضل حضور"; lblWorstAtt.Text = "أقل حضور"; lblTopOT.Text = "أكثر إضافي"; lblTopAbsent.Text = "أكثر غياب";
                colDept.Header = "القسم"; colEmpCount.Header = "الموظفين"; colPresentDays.Header = "حضور"; colAbsentDays.Header = "غياب"; colLateDays.Header = "تأخير"; colLeaveDays.Header = "إجازة"; colWorkHrs.Header = "ساعات"; colOTHrs.Header = "إضافي"; colTotalLateMins.Header = "تأخير (د)"; colTotalEarlyMins.Header = "مبكر (د)"; colAttRate.Header = "نسبة"; colDedAmt.Header = "خصم (د)"; colOTCost.Header = "تكلفة الإضافي"; txtHint.Text = "💡 ملخص تنفيذي شامل | مقارنة الأقسام"; }
            else { FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Executive Summary"; txtPageSubtitle.Text = "Comprehensive attendance overview"; lblGridTitle.Text = "Department Comparison"; txtStatus.Text = "Ready"; 
              lblFilterSubsidiary.Text = "🏢 Subsidiary:"; lblDateFrom.Text = "📅 From:";
              lblDateTo.Text = "📅 To:"; txtGenerateBtn.Text = "Generate"; txtPrintBtn.Text = "Print"; lblTotalEmp.Text = "Employees"; lblWorkDays.Text = "Work Days"; lblAttRate.Text = "Att. Rate"; lblAbsRate.Text = "Abs. Rate"; lblTotalHours.Text = "Hours"; lblLateDays.Text = "Late"; lblLateMins.Text = "Late Min"; lblEarlyMins.Text = "Early Min"; lblOTHours.Text = "OT"; lblLeaveDays.Text = "Leave"; lblDeductions.Text = "Deduct (min)"; lblTotalCost.Text = "OT Cost"; lblBestAtt.Text = "Best"; lblWorstAtt.Text = "Worst"; lblTopOT.Text = "Most OT"; lblTopAbsent.Text = "Most Absent";
                colDept.Header = "Department"; colEmpCount.Header = "Emps"; colPresentDays.Header = "Present"; colAbsentDays.Header = "Absent"; colLateDays.Header = "Late"; colLeaveDays.Header = "Leave"; colWorkHrs.Header = "Hours"; colOTHrs.Header = "OT"; colTotalLateMins.Header = "Late(m)"; colTotalEarlyMins.Header = "Early(m)"; colAttRate.Header = "Rate"; colDedAmt.Header = "Deduct(m)"; colOTCost.Header = "OT Cost"; txtHint.Text = "💡 Executive summary | Department comparison"; }
        }
    }
}

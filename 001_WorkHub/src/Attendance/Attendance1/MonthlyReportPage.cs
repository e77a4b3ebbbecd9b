/*
 * Builds a month-by-month attendance summary for active employees, shows it in a grid with totals
 * cards, and can send it to a print preview. The constructor checks report access, fills the
 * subsidiary and department filters, and then runs the first report. Each report run reads the
 * month's work schedule, public holidays, employees, grouped attendance rows, deduction minutes
 * and approved leave, then builds one MonthlyReportItem per employee. Filter changes, month
 * navigation and the Generate button all go through GenerateReport, which merges overlapping
 * requests into at most one extra run. Printing copies the grid rows into App's shared report
 * buffers before the preview window opens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Attendance.Attendance1;

// ═══════════════════════════════════════════════════════════
// MonthlyReportPage - شاشة التقرير الشهري المنفصلة (3.12)
// ═══════════════════════════════════════════════════════════

public partial class MonthlyReportPage : UserControl, IThemeable
{
    /// <summary>
    /// _currentYear and _currentMonth hold the month being shown; the navigation buttons change
    /// them and GenerateReportCore reads them. _language 0 means Arabic and right-to-left, and any
    /// other value means English.
    /// </summary>
    private int _language, _currentYear, _currentMonth;
    /// <summary>
    /// _isLoaded stays false until the first report has run, so selection events raised while the
    /// filters are being filled do not start extra reports.
    /// </summary>
    private bool _isDarkMode, _isLoaded, _hasMultipleSubs;
    /// <summary>
    /// Bound once to dgReport as its ItemsSource, so clearing or adding items updates the grid
    /// directly with no rebinding.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<MonthlyReportItem> _items = new();
    /// <summary>
    /// An empty string means "all subsidiaries"; otherwise it holds the selected subsidiary code,
    /// and it filters both the department list and the employee query.
    /// </summary>
    private string _filterSubsidiaryId = "";

    public MonthlyReportPage()
    {
        InitializeComponent();
        // Wrapped in its own try so a failure in the project/location filter setup does not stop
        // the rest of the page from loading.
        try { Helpers.ProjLocFilter.Init(cmbProjectF, cmbLocationF, lblProjF, lblLocF, App.Language); } catch { }
        _language = App.Language;
        _isDarkMode = App.IsDarkMode;
        // If access is denied, the constructor stops here, so the filters, grid binding and first
        // report are skipped and _isLoaded stays false.
        if (!Services.PermissionGate.RequireReportAccess(this, "attendance","MonthlyAttendanceReportForm", true)) return;
        _currentYear = DateTime.Today.Year;
        _currentMonth = DateTime.Today.Month;
        // Subsidiaries load before departments because LoadDepartments filters by
        // _filterSubsidiaryId, which the subsidiary selection sets.
        LoadSubsidiariesFilter();
        LoadDepartments();
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
        dgReport.ItemsSource = _items;
        // _isLoaded is set only after the first report, so later filter changes regenerate the
        // report and the ones raised during setup do not.
        GenerateReport(); _isLoaded = true;
    }

    /// <summary>
    /// Fills the subsidiary combo with an "All" entry plus the active subsidiaries, and shows the
    /// filter, its spacer and the grid column only when more than one subsidiary exists.
    /// </summary>
    private void LoadSubsidiariesFilter()
    {
        try
        {
            var subs = new List<LookupOption>();
            // The "All" entry has an empty Id, which matches the empty-string meaning of
            // _filterSubsidiaryId.
            subs.Add(new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" });
            // The subsidiaries table may not exist; in that case the list keeps only the "All"
            // entry and _hasMultipleSubs stays false.
            if (DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'").Rows.Count > 0)
            {
                var nameCol = _language == 0 ? "aname" : "ename";
                // A null is_active counts as active, and both a bit value of 1 and the text "true"
                // pass. When the localized name is null, the Arabic name is used instead.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT code, ISNULL({nameCol}, aname) AS sub_name
                           FROM subsidiaries
                           WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))
                           ORDER BY {nameCol}");
                foreach (DataRow r in dt.Rows)
                    subs.Add(new LookupOption { Id = r["code"]?.ToString()?.Trim() ?? "", Name = r["sub_name"]?.ToString()?.Trim() ?? "" });
                // The count leaves out the "All" entry. For example, two subsidiaries give Count
                // 3, and 3 - 1 = 2 > 1 shows the filter; a single subsidiary hides it.
                _hasMultipleSubs = subs.Count - 1 > 1;
            }
            cmbSubsidiary.ItemsSource = subs;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            // Selecting index 0 raises CmbSubsidiary_SelectionChanged, which resets the filter to
            // "" but does not regenerate while _isLoaded is false.
            cmbSubsidiary.SelectedIndex = 0;
            var vis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis;
            cmbSubsidiary.Visibility = vis;
            subSpacer.Visibility = vis; // ✅ الفاصل
            colSubsidiary.Visibility = vis;
        }
        catch
        {
            // On any database error the page falls back to the single-subsidiary layout, with
            // every subsidiary control hidden.
            _hasMultipleSubs = false;
            lblFilterSubsidiary.Visibility = Visibility.Collapsed;
            cmbSubsidiary.Visibility = Visibility.Collapsed;
            subSpacer.Visibility = Visibility.Collapsed;
            colSubsidiary.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// SelectedValue is a string here because subsidiary Ids are string codes; department Ids are
    /// ints.
    /// </summary>
    private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbSubsidiary.SelectedValue is string sid) _filterSubsidiaryId = sid;
        // After a subsidiary change the department list is reloaded first, so the report runs with
        // departments that match the new subsidiary. Reloading resets the department to "All".
        if (_isLoaded) { LoadDepartments(); GenerateReport(); }
    }

    /// <summary>
    /// Rebuilds the department combo with an "All" entry whose Id is 0, then the active
    /// departments, sorted by the localized name.
    /// </summary>
    private void LoadDepartments()
    {
        try
        {
            var deps = new List<LookupOption> { new LookupOption { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" } };
            var nameCol = _language == 0 ? "aname" : "ename";
            var depSql = $"SELECT code, {nameCol} AS dname FROM departments WHERE is_active = 1";
            // The subsidiary condition is added only when a specific subsidiary is chosen and
            // departments has a subsidiary_id column. Departments with no subsidiary still appear
            // under every subsidiary.
            if (_filterSubsidiaryId != "" && DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'").Rows.Count > 0)
                depSql += $" AND (subsidiary_id = '{_filterSubsidiaryId.Replace("'", "''")}' OR subsidiary_id IS NULL)";
            depSql += $" ORDER BY {nameCol}";
            var dt = DatabaseHelper.ExecuteQuery(depSql);
            foreach (DataRow r in dt.Rows)
                deps.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["dname"]?.ToString()?.Trim() ?? "" });
            cmbDepartment.ItemsSource = deps;
            cmbDepartment.DisplayMemberPath = "Name";
            cmbDepartment.SelectedValuePath = "Id";
            cmbDepartment.SelectedIndex = 0;
        }
        catch { }
    }

    /// <summary>
    /// Fire-and-forget entry point for UI events. Exceptions from the run are swallowed so an async
    /// void method cannot crash the dispatcher.
    /// </summary>
    private async void GenerateReport() { try { await GenerateReportAsync(); } catch { } }

    // EXT-BG3: تشغيل/إعادة تشغيل تقرير الحضور الشهري في الخلفية بطلبات متتابعة.
    private System.Threading.Tasks.Task? _bgRunGenerateReport;
    /// <summary>
    /// Set when a report is requested while one is already running; GenerateReportLoop then runs
    /// GenerateReportCore once more.
    /// </summary>
    private bool _bgAgainGenerateReport;
    /// <summary>
    /// If a run is in progress, it only marks that another pass is needed and returns the running
    /// task. Several requests during one run therefore lead to a single rerun that uses the latest
    /// filter and month values.
    /// </summary>
    private System.Threading.Tasks.Task GenerateReportAsync()
    {
        if (_bgRunGenerateReport != null && !_bgRunGenerateReport.IsCompleted) { _bgAgainGenerateReport = true; return _bgRunGenerateReport; }
        // The new loop task is stored so later calls can tell whether a run is still active.
        return _bgRunGenerateReport = GenerateReportLoop();
    }
    private async System.Threading.Tasks.Task GenerateReportLoop()
    {
        // مؤشر الانتظار عند البدء في الإنشاء.
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;
        try
        {
            // The flag is cleared before each pass, so only requests that arrive during that pass
            // cause another loop.
            do { _bgAgainGenerateReport = false; await GenerateReportCore(); }
            while (_bgAgainGenerateReport);
        }
        finally
        {
            // إنهاء/إلغاء مؤشر الانتظار عند نهاية الإنشاء.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }
    /// <summary>
    /// Clears the grid, computes the month's working days, then loads and merges the data queries
    /// into one row per employee. Any uncaught error shows its message in the status bar.
    /// </summary>
    private async System.Threading.Tasks.Task GenerateReportCore()
    {
        // Cleared before the try, so a failed run leaves an empty grid rather than rows from the
        // previous month.
        _items.Clear();
        try
        {
            UpdateMonthDisplay();
            // Falls back to 0 ("all departments") when nothing is selected or the value is not an
            // int.
            int deptId = cmbDepartment.SelectedValue is int v ? v : 0;
            int daysInMonth = DateTime.DaysInMonth(_currentYear, _currentMonth);
            string monthStart = $"{_currentYear}-{_currentMonth:D2}-01";
            string monthEnd = $"{_currentYear}-{_currentMonth:D2}-{daysInMonth:D2}";

            // EXT-BG2: حساب أيام العمل (أيام العطل من جدول العمل) داخل الخلفية.
            var weekendDows = new HashSet<int> { 5, 6 }; // Default: Fri, Sat.
            try
            {
                var wsDt = await Data.DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 sunday_off,monday_off,tuesday_off,wednesday_off,thursday_off,friday_off,saturday_off FROM work_schedules WHERE is_active=1");
                if (wsDt.Rows.Count > 0)
                {
                    weekendDows.Clear();
                    var wsRow = wsDt.Rows[0];
                    // The column order starts at Sunday so that index i equals the matching
                    // DayOfWeek value.
                    string[] dayCols = {"sunday_off","monday_off","tuesday_off","wednesday_off","thursday_off","friday_off","saturday_off"};
                    for (int i = 0; i < 7; i++)
                        if (wsRow[dayCols[i]] != DBNull.Value && Convert.ToBoolean(wsRow[dayCols[i]])) weekendDows.Add(i);
                }
            }
            catch { }
            // EXT-BG2: أيام العطل الرسمية التي تقع داخل الشهر المحدد.
            var holidayDays = new HashSet<int>();
            try
            {
                // Selects every holiday range that overlaps the month, including ranges that start
                // before it or end after it.
                var hDt = await Data.DatabaseHelper.ExecuteQueryBg($@"SELECT start_date, end_date FROM public_holidays WHERE start_date<='{monthEnd}' AND end_date>='{monthStart}' ");
                foreach (DataRow hr in hDt.Rows)
                {
                    var s = Convert.ToDateTime(hr["start_date"]); var en = Convert.ToDateTime(hr["end_date"]);
                    for (var cd = s; cd <= en; cd = cd.AddDays(1))
                        if (cd.Month == _currentMonth && cd.Year == _currentYear) holidayDays.Add(cd.Day);
                }
            }
            catch { }
            // Counts the non-weekend, non-holiday days from the 1st up to today. For example, if
            // today is the 10th and Fri/Sat are off, with three weekend days and one weekday
            // holiday so far, the count is 6. A future month gives 0.
            int workingDays = 0;
            for (int d = 1; d <= daysInMonth; d++)
            {
                var dt = new DateTime(_currentYear, _currentMonth, d);
                // Days after today are not counted, so the current month counts only the days that
                // have passed.
                if (dt > DateTime.Today) break;
                if (!weekendDows.Contains((int)dt.DayOfWeek) && !holidayDays.Contains(d)) workingDays++;
            }

            // EXT-BG2: قراءات DB أثناء تحميل تقرير الحضور الشهري.
            bool hasSubCol = false;
            try
            {
                var chk = await Data.DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                var chk2 = await Data.DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'");
                // Subsidiary data is joined only when both the employees.subsidiary_id column and
                // the subsidiaries table exist; otherwise the query returns empty subsidiary
                // placeholders.
                hasSubCol = chk.Rows.Count > 0 && chk2.Rows.Count > 0;
            }
            catch { }
            var fnLang = _language == 0 ? "ar" : "en";
            var subNameCol = _language == 0 ? "aname" : "ename";
            // When the localized subsidiary name is null, the Arabic name is used, then an empty
            // string.
            string subSel = hasSubCol ? $", e.subsidiary_id, ISNULL(sub.{subNameCol}, ISNULL(sub.aname, '')) AS subsidiary_name" : ", NULL AS subsidiary_id, '' AS subsidiary_name";
            string subJoin = hasSubCol ? "LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code" : "";
            string sql = $@"SELECT e.emp_code, ISNULL(e.full_name_{fnLang}, e.full_name_en) AS emp_name,
                    ISNULL(dp.{subNameCol}, '') AS dept_name
                    {subSel}
                FROM employees e 
                LEFT JOIN departments dp ON e.dept_id = dp.code
                {subJoin}
                WHERE e.is_active=1 AND e.emp_status='Active'";
            if (deptId > 0) sql += $" AND e.dept_id={deptId}";
            // Adds the project/location condition for the month range on the employee alias "e".
            sql += Helpers.ProjLocFilter.Cond(cmbProjectF, cmbLocationF, monthStart, monthEnd, "e");
            if (_filterSubsidiaryId != "" && hasSubCol) sql += " AND e.subsidiary_id = '" + _filterSubsidiaryId.Replace("'", "''") + "'";
            sql += " ORDER BY e.emp_code";
            var empDt = await DatabaseHelper.ExecuteQueryBg(sql);

            var empCodes = new List<string>();
            // Builds a quoted, comma-separated list of employee codes for the IN clauses of the
            // queries that follow.
            foreach (DataRow r in empDt.Rows) empCodes.Add($"'{r["emp_code"]?.ToString()?.Trim()?.Replace("'", "''")}'");
            // Keeps the IN list non-empty when no employees match, so the following queries still
            // run with valid syntax.
            var empCodesIn = empCodes.Count > 0 ? string.Join(",", empCodes) : "'__NONE__'";

            // Returns one row per employee and status, with the day count and the summed hours,
            // overtime, late and early-leave minutes for the month.
            var sql2 = $@"SELECT emp_id, status, COUNT(*) AS cnt, 
                    SUM(ISNULL(work_hours,0)) AS tot_hrs, SUM(ISNULL(overtime_hours,0)) AS tot_ot,
                    SUM(ISNULL(late_minutes,0)) AS tot_late, SUM(ISNULL(early_leave_minutes,0)) AS tot_early
                FROM daily_attendance WHERE attendance_date BETWEEN '{monthStart}' AND '{monthEnd}'
                AND emp_id IN ({empCodesIn}) GROUP BY emp_id, status";
            var attDt = await DatabaseHelper.ExecuteQueryBg(sql2);

            // Maps each employee code to its per-status totals; the employee loop below reads
            // these totals.
            var attMap = new Dictionary<string, Dictionary<string, (int cnt, decimal hrs, decimal ot, int late, int early)>>();
            foreach (DataRow r in attDt.Rows)
            {
                var eid = r["emp_id"]?.ToString()?.Trim() ?? ""; var st = r["status"]?.ToString()?.Trim() ?? "";
                if (!attMap.ContainsKey(eid)) attMap[eid] = new Dictionary<string, (int, decimal, decimal, int, int)>();
                attMap[eid][st] = (Convert.ToInt32(r["cnt"]), Convert.ToDecimal(r["tot_hrs"]), Convert.ToDecimal(r["tot_ot"]), Convert.ToInt32(r["tot_late"]), Convert.ToInt32(r["tot_early"]));
            }

            // Each employee's deduction minutes are the late-arrival total plus the
            // early-departure total; either query can fail on its own without stopping the report.
            var dedMap = new Dictionary<string, int>();
            try
            {
                var laDt = await DatabaseHelper.ExecuteQueryBg($"SELECT emp_id, SUM(deduction_minutes) AS ded FROM late_arrivals WHERE late_date BETWEEN '{monthStart}' AND '{monthEnd}' AND emp_id IN ({empCodesIn}) GROUP BY emp_id");
                foreach (DataRow r in laDt.Rows) { var eid = r["emp_id"]?.ToString()?.Trim() ?? ""; dedMap[eid] = Convert.ToInt32(r["ded"]); }
            }
            catch { }
            try
            {
                var edDt = await DatabaseHelper.ExecuteQueryBg($"SELECT emp_id, SUM(deduction_minutes) AS ded FROM early_departures WHERE early_date BETWEEN '{monthStart}' AND '{monthEnd}' AND emp_id IN ({empCodesIn}) GROUP BY emp_id");
                // Adds to any late-arrival minutes already stored for the employee, or starts a
                // new entry.
                foreach (DataRow r in edDt.Rows) { var eid = r["emp_id"]?.ToString()?.Trim() ?? ""; var dedMin = Convert.ToInt32(r["ded"]); dedMap[eid] = dedMap.ContainsKey(eid) ? dedMap[eid] + dedMin : dedMin; }
            }
            catch { }

            var leaveMap = new Dictionary<string, int>();
            try
            {
                // Leave that is approved, or that has an actual return recorded, and that overlaps
                // the month.
                var lvDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT emp_id, start_date, end_date FROM leave_requests 
                        WHERE start_date <= '{monthEnd}' AND end_date >= '{monthStart}'
                        AND (status = 'Approved' OR actual_return IS NOT NULL)
                        AND emp_id IN ({empCodesIn})");
                var mFirst = new DateTime(_currentYear, _currentMonth, 1);
                foreach (DataRow r in lvDt.Rows)
                {
                    var eid = r["emp_id"]?.ToString()?.Trim() ?? "";
                    DateTime ls = Convert.ToDateTime(r["start_date"]).Date, le = Convert.ToDateTime(r["end_date"]).Date;
                    int c = 0;
                    // Starts at the later of the leave start and the 1st of the month, and stops
                    // at the leave end, the month end or today. Weekends and holidays are skipped,
                    // so the result counts only working days.
                    for (var d = ls < mFirst ? mFirst : ls; d <= le && d.Month == _currentMonth && d <= DateTime.Today; d = d.AddDays(1)) if (!weekendDows.Contains((int)d.DayOfWeek) && !holidayDays.Contains(d.Day)) c++;
                    // One employee can have several leave requests in the month, so their day
                    // counts are added together.
                    leaveMap[eid] = (leaveMap.ContainsKey(eid) ? leaveMap[eid] : 0) + c;
                }
            }
            catch { }
            foreach (DataRow r in empDt.Rows)
            {
                string eid = r["emp_code"]?.ToString()?.Trim() ?? "";
                var item = new MonthlyReportItem { EmpId = eid, EmpCode = eid };
                var fn = r["emp_name"]?.ToString()?.Trim() ?? "";
                item.EmpName = fn;
                item.DeptName = r["dept_name"]?.ToString()?.Trim() ?? "";
                // Stays null when the subsidiary value is missing or not an integer.
                item.SubsidiaryId = r.Table.Columns.Contains("subsidiary_id") ? (int.TryParse(r["subsidiary_id"]?.ToString(), out var sidVal) ? sidVal : (int?)null) : null;
                item.SubsidiaryName = r.Table.Columns.Contains("subsidiary_name") ? r["subsidiary_name"]?.ToString()?.Trim() ?? "" : "";
                // Every employee gets the same month-wide working-day count; no per-employee
                // calendar is applied.
                item.WorkingDays = workingDays;
                item.TotalDeductionMinutes = dedMap.ContainsKey(eid) ? dedMap[eid] : 0;
                if (attMap.ContainsKey(eid))
                {
                    var emp = attMap[eid];
                    int present = 0, late = 0, leave = 0, holiday = 0; decimal hrs = 0, ot = 0; int lm = 0, em = 0;
                    foreach (var kv in emp)
                    {
                        // HalfDay counts as a present day. Holiday is counted on its own and is
                        // not subtracted from the working days below.
                        switch (kv.Key) { case "Present": case "HalfDay": present += kv.Value.cnt; break; case "Late": late += kv.Value.cnt; break; case "OnLeave": leave += kv.Value.cnt; break; }
                        if (kv.Key == "Holiday") holiday += kv.Value.cnt;
                        // Hours and minutes are summed over all statuses, not only the ones
                        // counted as days.
                        hrs += kv.Value.hrs; ot += kv.Value.ot; lm += kv.Value.late; em += kv.Value.early;
                    }
                    item.PresentDays = present; item.LateDays = late; item.LeaveDays = leave; item.HolidayDays = holiday;
                    // Clamped at zero. For example, 20 working days with 15 present, 2 late and 1
                    // on leave gives 2 absent; counts above 20 give 0 rather than a negative
                    // number.
                    item.AbsentDays = Math.Max(0, workingDays - present - late - leave);
                    item.TotalWorkHours = hrs; item.TotalOTHours = ot; item.TotalLateMinutes = lm; item.TotalEarlyMinutes = em;
                }
                else
                {
                    // Used only for employees with no attendance rows. Their approved leave days,
                    // capped at the working days, count as leave, and the remaining working days
                    // count as absent.
                    int lvD = leaveMap.ContainsKey(eid) ? leaveMap[eid] : 0;
                    item.LeaveDays = Math.Min(lvD, workingDays); item.AbsentDays = Math.Max(0, workingDays - item.LeaveDays);
                }
                _items.Add(item);
            }
            UpdateDashboard(workingDays);
            UpdateStatus(_language == 0 ? "تم إنشاء التقرير الشهري" : "Monthly report generated", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Fills the summary cards by summing the columns of the current grid rows.
    /// </summary>
    private void UpdateDashboard(int workingDays)
    {
        txtTotalEmp.Text = _items.Count.ToString();
        txtWorkDays.Text = workingDays.ToString();
        txtTotalHours.Text = _items.Sum(x => x.TotalWorkHours).ToString("F0");
        txtTotalOT.Text = _items.Sum(x => x.TotalOTHours).ToString("F1");
        txtTotalLateMins.Text = _items.Sum(x => x.TotalLateMinutes).ToString();
        txtTotalAbsent.Text = _items.Sum(x => x.AbsentDays).ToString();
        txtTotalLeave.Text = _items.Sum(x => x.LeaveDays).ToString();
        txtTotalEarlyMins.Text = _items.Sum(x => x.TotalEarlyMinutes).ToString();
        txtTotalDeductions.Text = _items.Sum(x => x.TotalDeductionMinutes).ToString();
        // The average is taken only when rows exist, because Average throws on an empty sequence.
        txtAvgRate.Text = _items.Count > 0 ? $"{_items.Average(x => x.AttendanceRate):F1}%" : "0%";
        txtRecordsCount.Text = _language == 0 ? $"{_items.Count} موظف" : $"{_items.Count} employees";
    }

    /// <summary>
    /// Going back from January wraps to December of the previous year before the report
    /// regenerates.
    /// </summary>
    private void BtnPrevMonth_Click(object s, RoutedEventArgs e) { _currentMonth--; if (_currentMonth < 1) { _currentMonth = 12; _currentYear--; } GenerateReport(); }
    /// <summary>
    /// Going forward from December wraps to January of the next year.
    /// </summary>
    private void BtnNextMonth_Click(object s, RoutedEventArgs e) { _currentMonth++; if (_currentMonth > 12) { _currentMonth = 1; _currentYear++; } GenerateReport(); }
    private void BtnToday_Click(object s, RoutedEventArgs e) { _currentYear = DateTime.Today.Year; _currentMonth = DateTime.Today.Month; GenerateReport(); }
    private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

    private void UpdateMonthDisplay()
    {
        // Index 0 is empty, so the month number 1–12 can index the arrays directly.
        string[] mAr = { "", "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو", "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر" };
        string[] mEn = { "", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        txtCurrentMonth.Text = _language == 0 ? $"{mAr[_currentMonth]} {_currentYear}" : $"{mEn[_currentMonth]} {_currentYear}";
    }
    /// <summary>
    /// Copies the visible report into App's static report fields and opens the print preview. With
    /// no rows, it only shows a status message.
    /// </summary>
    private void BtnPrint_Click(object s, RoutedEventArgs e)
    {
        try
        {
            if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
            App.rep_hed1 = txtPageTitle.Text + " - " + txtCurrentMonth.Text;
            // The subheader repeats the employee count, working days and average rate as shown on
            // the dashboard, with their localized labels.
            App.rep_sub_hed1 = $"{lblTotalEmp.Text}: {txtTotalEmp.Text} | {lblWorkDays.Text}: {txtWorkDays.Text} | {lblAvgRate.Text}: {txtAvgRate.Text}";
            App.rep_sub_hed2 = "";
            // The subsidiary line is printed only when a specific subsidiary is chosen and the
            // subsidiary filter is visible.
            if (_filterSubsidiaryId != "" && _hasMultipleSubs) {
                var subName = (cmbSubsidiary.SelectedItem as LookupOption)?.Name ?? "";
                App.rep_sub_hed3 = $"{(_language == 0 ? "الشركة: " : "Subsidiary: ")}{subName}"; }
            else App.rep_sub_hed3 = "";
            App.rep_sub_hed4 = Helpers.ProjLocFilter.Caption(cmbProjectF, cmbLocationF, _language); // 3.12 سطر الفلاتر
            // Resets the shared column and layout buffers first, so settings left by another
            // report do not carry into this one.
            for (int wi = 1; wi <= 9; wi++) App.rep_cols_w[wi] = 0;
            for (int wi = 0; wi <= 20; wi++) { App.ssrep_cols_w[wi] = 0; App.ssrep_cols_h[wi] = -30; App.srep_cols[wi] = ""; }
            for (int wi = 0; wi <= 2; wi++)
            {
                App.rep_cols_l[wi] = 0; App.rep_cols_wl[wi] = 0;
                App.rep_cols_l2[wi] = 0; App.rep_cols_wl2[wi] = 0;
            }
            for (int wi = 1; wi <= 9; wi++) App.rep_cols_h[wi] = 0;
            App.doc_orin = "2";
            // Nine printed columns are given widths, in the same order as the headers and data
            // arrays filled below.
            App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 8; App.rep_cols_w[3] = 4.5;
            App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
            App.rep_cols_w[7] = 4.5; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;
            // Headers come from the grid columns, so the printout follows the language set by
            // ApplyLanguage.
            App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
            App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
            App.rep_cols[3] = colDept.Header?.ToString() ?? "";
            App.rep_cols[4] = colPresent.Header?.ToString() ?? "";
            App.rep_cols[5] = colAbsent.Header?.ToString() ?? "";
            App.rep_cols[6] = colLate.Header?.ToString() ?? "";
            App.rep_cols[7] = colWorkHrs.Header?.ToString() ?? "";
            App.rep_cols[8] = colRate.Header?.ToString() ?? "";
            App.rep_cols[9] = colDeductions.Header?.ToString() ?? "";
            for (int hi = 10; hi <= 26; hi++) App.rep_cols_h[hi] = -10;
            for (int wi = 10; wi <= 26; wi++) App.rep_cols_w[wi] = 0;
            // Every buffer is sized to the row count plus one.
            int rc = _items.Count + 1;
            App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc];
            App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
            App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc];
            App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
            App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
            App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
            App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc];
            App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
            App.data25 = new string[rc]; App.data26 = new string[rc];
            App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
            App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
            App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
            App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
            App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
            App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
            App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
            App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
            App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
            App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
            App.data_back_color = new System.Drawing.Color[rc];
            App.data_Fore_color = new System.Drawing.Color[rc];
            // Only data1 to data9 are filled; the other arrays stay allocated but empty.
            for (int i = 0; i < _items.Count; i++)
            {
                App.data1[i] = _items[i].EmpCode; App.data2[i] = _items[i].EmpName; App.data3[i] = _items[i].DeptName;
                App.data4[i] = _items[i].PresentDays.ToString(); App.data5[i] = _items[i].AbsentDays.ToString(); App.data6[i] = _items[i].LateDays.ToString();
                App.data7[i] = _items[i].TotalWorkHoursDisplay; App.data8[i] = _items[i].AttendanceRateDisplay; App.data9[i] = _items[i].DeductionMinutesDisplay;
            }
            App.ReportName = txtPageTitle.Text;
            var pw = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Opens the help window as a modal dialog owned by this page's window, in the current language
    /// and theme.
    /// </summary>
    private void BtnHelp_Click(object s, RoutedEventArgs e)
    {
        var hw = new Work_Hub.Windows.MonthlyReportHelpWindow(_language);
        hw.ApplyTheme(_isDarkMode); hw.Owner = Window.GetWindow(this); hw.ShowDialog();
    }
    /// <summary>
    /// Minimize only hides the page; its state and loaded report stay in memory.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
    /// <summary>
    /// Inside the main desktop window, that window closes the page; otherwise the page clears
    /// itself from its ContentControl host.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

    /// <summary>
    /// The toast is wrapped in try so a toast failure does not prevent the status text and
    /// indicator update. The indicator shows one colour for success and another for failure.
    /// </summary>
    private void UpdateStatus(string msg, bool ok) { try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

    /// <summary>
    /// Swaps the page-level resource brushes and background for the chosen theme, then refreshes
    /// the grid items so the rows are redrawn.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); }
        else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); }
        dgReport.Items.Refresh();
    }
    /// <summary>
    /// Turns a hex colour string into a new solid brush.
    /// </summary>
    private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Sets flow direction and every label and column header for the current language. The column
    /// headers set here are the ones BtnPrint_Click later copies into the printout.
    /// </summary>
    private void ApplyLanguage()
    {
        if (_language == 0)
        {
            FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "التقرير الشهري للحضور"; txtPageSubtitle.Text = "ملخص شامل لحضور الموظفين خلال الشهر";
            lblGridTitle.Text = "ملخص الحضور الشهري"; txtStatus.Text = "جاهز"; lblFilterSubsidiary.Text = "🏢 الشركة:"; lblDept.Text = "🏷️ القسم:";
            txtGenerateBtn.Text = "إنشاء التقرير"; txtPrintBtn.Text = "طباعة";
            lblTotalEmp.Text = "الموظفين"; lblWorkDays.Text = "أيام العمل"; lblTotalHours.Text = "ساعات العمل"; lblTotalOT.Text = "إضافي"; lblTotalLateMins.Text = "دقائق تأخير";
            lblAvgRate.Text = "متوسط الحضور"; lblTotalAbsent.Text = "إجمالي الغياب"; lblTotalLeave.Text = "إجمالي الإجازات"; lblTotalEarlyMins.Text = "دقائق مبكر"; lblTotalDeductions.Text = "خصم (دقائق)";
            colEmpCode.Header = "كود"; colEmpName.Header = "اسم الموظف"; colSubsidiary.Header = "الشركة"; colDept.Header = "القسم"; colPresent.Header = "حضور"; colAbsent.Header = "غياب"; colLate.Header = "تأخير"; colLeave.Header = "إجازة";
            colWorkHrs.Header = "ساعات"; colOTHrs.Header = "إضافي"; colLateMins.Header = "تأخير (د)"; colEarlyMins.Header = "مبكر (د)"; colRate.Header = "نسبة"; colDeductions.Header = "خصم (د)";
            txtHint.Text = "💡 ◀ ▶ للتنقل بين الأشهر | 📍 الشهر الحالي";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Monthly Report"; txtPageSubtitle.Text = "Monthly employee attendance summary";
            lblGridTitle.Text = "Monthly Summary"; txtStatus.Text = "Ready"; lblFilterSubsidiary.Text = "🏢 Subsidiary:"; lblDept.Text = "🏷️ Dept:";
            txtGenerateBtn.Text = "Generate"; txtPrintBtn.Text = "Print";
            lblTotalEmp.Text = "Employees"; lblWorkDays.Text = "Work Days"; lblTotalHours.Text = "Hours"; lblTotalOT.Text = "OT"; lblTotalLateMins.Text = "Late Min";
            lblAvgRate.Text = "Avg Rate"; lblTotalAbsent.Text = "Absent"; lblTotalLeave.Text = "Leave"; lblTotalEarlyMins.Text = "Early Min"; lblTotalDeductions.Text = "Deduct (min)";
            colEmpCode.Header = "Code"; colEmpName.Header = "Employee"; colSubsidiary.Header = "Subsidiary"; colDept.Header = "Dept"; colPresent.Header = "Present"; colAbsent.Header = "Absent"; colLate.Header = "Late"; colLeave.Header = "Leave";
            colWorkHrs.Header = "Hours"; colOTHrs.Header = "OT"; colLateMins.Header = "Late(m)"; colEarlyMins.Header = "Early(m)"; colRate.Header = "Rate"; colDeductions.Header = "Deduct(m)";
            txtHint.Text = "💡 ◀ ▶ navigate months | 📍 current month";
        }
    }
}

/*
 * Builds an absence report for active employees over a date range and shows it in a grid, with
 * summary cards and a print export. The constructor checks report access, then fills the
 * subsidiary and department filters, loads weekend days, applies language and theme, and starts
 * the first report run. Each run reads holidays, attendance, approved leave and explicit absence
 * rows. It counts each employee's absent work days as the work days with no attendance or leave,
 * plus recorded absences on work days. Report runs go through a single task: a request made while
 * one is running marks it to run again rather than starting a second. Printing copies the finished
 * rows and captions into static fields on App, which PrintPreviewWindow then displays.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Attendance.Attendance1
{
    public partial class AbsenceReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects the Arabic texts and right-to-left layout in ApplyLanguage and
        /// LoadSubsidiariesFilter; any other value gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private bool _isLoaded = false;
        /// <summary>
        /// True only when at least two real subsidiaries exist; it controls whether the subsidiary
        /// filter and column are shown and whether printing adds a subsidiary caption.
        /// </summary>
        private bool _hasMultipleSubs = false;
        /// <summary>
        /// The report task currently running, if any; GenerateReportAsync hands it back to callers
        /// instead of starting a parallel run.
        /// </summary>
        private Task _bgRunGenerateReport;
        /// <summary>
        /// Set when a report is requested during a run, so GenerateReportLoop goes round once more
        /// with the latest filter values.
        /// </summary>
        private bool _bgAgainGenerateReport;
        private ObservableCollection<AbsenceEmpSummary> _items
            = new();
        /// <summary>
        /// DayOfWeek numbers counted as days off (Sunday is 0), so the default 5 and 6 means Friday
        /// and Saturday; LoadWeekends replaces them from the active work schedule.
        /// </summary>
        private HashSet<int> _weekendDows = new() { 5, 6 };
        /// <summary>
        /// Empty string means no subsidiary filter; otherwise it holds the subsidiary code,
        /// matching the "All" entry's Id of "".
        /// </summary>
        private string _filterSubsidiaryId = "";

        public AbsenceReportPage()
        {
            InitializeComponent();
            // Project and location filter setup errors are ignored, so the page still opens
            // without those filters.
            try { Helpers.ProjLocFilter.Init(cmbProjectF,cmbLocationF,lblProjF,lblLocF,App.Language); } catch {}
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // On failure the constructor stops here, so no filters are loaded, no report runs and
            // _isLoaded stays false.
            if (!PermissionGate.RequireReportAccess(this, "attendance", true)) return;
            AbsenceEmpSummary.SetLanguage(_language);

            // The default range runs from the first of the current month to today.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year,
                DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // The subsidiary filter must load before LoadFilters, because LoadFilters reads
            // _filterSubsidiaryId to restrict departments.
            LoadSubsidiariesFilter();
            LoadFilters();
            LoadWeekends();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The grid is bound once to the same collection; each report run clears and refills it
            // rather than replacing it.
            dgReport.ItemsSource = _items;
            GenerateReport();
            // Set last, so selection changes fired while the filters are filled in above do not
            // trigger extra reloads.
            _isLoaded = true;
        }

        // ══════════════════════════════
        // FILTERS
        // ══════════════════════════════
        private void LoadSubsidiariesFilter()
        {
            try
            {
                // The first entry, with Id "", stands for all subsidiaries and stays selected by
                // default.
                var subs = new List<LookupOption>();
                subs.Add(new LookupOption
                {
                    Id = "",
                    Name = _language == 0 ? "— الكل —" : "— All —"
                });

                // Subsidiaries are only queried when the table exists; otherwise the list keeps
                // just the "All" entry and the filter is hidden.
                var tblCheck = DatabaseHelper.ExecuteQuery(@"
                    SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES
                    WHERE TABLE_NAME = 'subsidiaries'");
                if (tblCheck.Rows.Count > 0)
                {
                    string col = _language == 0 ? "aname" : "ename";
                    // The is_active check accepts 1, 'true' or NULL by lowering and defaulting the
                    // text form; names fall back to aname when the English name is null.
                    var dt = DatabaseHelper.ExecuteQuery($@"SELECT code, ISNULL({col}, aname) AS sub_name 
                           FROM subsidiaries 
                           WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')) 
                           ORDER BY {col}");
                    foreach (DataRow dr in dt.Rows)
                        subs.Add(new LookupOption
                        {
                            Id = dr["code"]?.ToString()?.Trim() ?? "",
                            Name = dr["sub_name"]?.ToString()?.Trim() ?? ""
                        });
                    // The "All" entry is subtracted, so for example 2 subsidiary rows give Count
                    // 3, then 3 - 1 = 2 > 1, which is true; a single subsidiary keeps the filter
                    // hidden.
                    _hasMultipleSubs = subs.Count - 1 > 1;
                }

                cmbSubsidiary.ItemsSource = subs;
                cmbSubsidiary.DisplayMemberPath = "Name";
                cmbSubsidiary.SelectedValuePath = "Id";
                cmbSubsidiary.SelectedIndex = 0;

                // The label, combo, spacer and grid column are shown or hidden together, so the
                // layout stays consistent.
                var vis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = vis;
                cmbSubsidiary.Visibility = vis;
                subSpacer.Visibility = vis;
                colSubsidiary.Visibility = vis;
            }
            catch
            {
                // Any failure hides every subsidiary control, so the report works as if there were
                // only one subsidiary.
                _hasMultipleSubs = false;
                lblFilterSubsidiary.Visibility = Visibility.Collapsed;
                cmbSubsidiary.Visibility = Visibility.Collapsed;
                subSpacer.Visibility = Visibility.Collapsed;
                colSubsidiary.Visibility = Visibility.Collapsed;
            }
        }

        private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a string value is taken; a null SelectedValue leaves the previous filter in
            // place.
            if (cmbSubsidiary.SelectedValue is string subId)
                _filterSubsidiaryId = subId;
            // Once loaded, the department list is rebuilt for the new subsidiary (which resets it
            // to "All"), and then the report is regenerated.
            if (_isLoaded)
            {
                LoadFilters();
                GenerateReport();
            }
        }

        private void LoadFilters()
        {
            try
            {
                // Department Ids are ints, and 0 means all departments; GenerateReportCore only
                // filters when the value is greater than 0.
                var depts = new List<LookupOption>
                {
                    new LookupOption { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" }
                };
                string dCol = _language == 0 ? "aname" : "ename";

                var deptQuery = $"SELECT code, {dCol} AS dname FROM departments WHERE is_active=1";

                // The subsidiary restriction is applied only when a subsidiary is chosen and
                // departments actually have a subsidiary_id column.
                if (_filterSubsidiaryId != "")
                {
                    var deptColCheck = DatabaseHelper.ExecuteQuery(@"
                        SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS
                        WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'");
                    // Departments with no subsidiary stay visible under every subsidiary; single
                    // quotes are doubled so the code stays a valid SQL literal.
                    if (deptColCheck.Rows.Count > 0)
                        deptQuery += $" AND (subsidiary_id = '{_filterSubsidiaryId.Replace("'", "''")}' OR subsidiary_id IS NULL)";
                }

                // ORDER BY is appended last so it follows any WHERE condition added above.
                deptQuery += $" ORDER BY {dCol}";

                var dDt = DatabaseHelper.ExecuteQuery(deptQuery);
                foreach (DataRow dr in dDt.Rows)
                    depts.Add(new LookupOption
                    {
                        Id = Convert.ToInt32(dr["code"]),
                        Name = dr["dname"]?.ToString()?.Trim() ?? ""
                    });
                cmbDepartment.ItemsSource = depts;
                cmbDepartment.DisplayMemberPath = "Name";
                cmbDepartment.SelectedValuePath = "Id";
                cmbDepartment.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Reads the first active work schedule and turns its seven day-off flags into DayOfWeek
        /// numbers.
        /// </summary>
        private void LoadWeekends()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT TOP 1 sunday_off,monday_off,tuesday_off,wednesday_off,
                            thursday_off,friday_off,saturday_off FROM work_schedules WHERE is_active=1");
                if (dt.Rows.Count > 0)
                {
                    // The defaults are cleared only once a schedule row exists, so a schedule with
                    // no flags set means no weekend days at all.
                    _weekendDows.Clear();
                    var dr = dt.Rows[0];
                    var cols = new[] { "sunday_off","monday_off","tuesday_off","wednesday_off","thursday_off","friday_off","saturday_off" };
                    // The index matches DayOfWeek because the columns are listed from Sunday (0)
                    // to Saturday (6); a NULL flag counts as a working day.
                    for (int i = 0; i < 7; i++)
                        if (dr[cols[i]] != DBNull.Value && Convert.ToBoolean(dr[cols[i]]))
                            _weekendDows.Add(i);
                }
            }
            catch { }
        }

        // ══════════════════════════════
        // REPORT
        // ══════════════════════════════
        private async void GenerateReport()
        {
            // Fire-and-forget entry point for buttons and filters; exceptions that escape the run
            // are swallowed here.
            try
            {
                await GenerateReportAsync();
            }
            catch (Exception) { }
        }

        private Task GenerateReportAsync()
        {
            // While a run is in progress, the request only sets the rerun flag and returns the
            // same task, so many clicks during one run lead to at most one extra pass.
            if (_bgRunGenerateReport != null && !_bgRunGenerateReport.IsCompleted)
            {
                _bgAgainGenerateReport = true;
                return _bgRunGenerateReport;
            }
            // The new loop task is stored before it is returned, so later calls can see that it is
            // still running.
            return _bgRunGenerateReport = GenerateReportLoop();
        }

        private async Task GenerateReportLoop()
        {
            // The busy cursor covers every pass of the loop and is reset in finally, even if a
            // pass throws.
            Mouse.OverrideCursor = Cursors.AppStarting;
            try
            {
                do
                {
                    // The flag is cleared before each pass, so only requests made during this pass
                    // cause another one.
                    _bgAgainGenerateReport = false;
                    await GenerateReportCore();
                } while (_bgAgainGenerateReport);
            }
            finally { Mouse.OverrideCursor = null; }
        }

        private async Task GenerateReportCore()
        {
            // The grid empties at once when a run starts, before any query is made.
            _items.Clear();
            try
            {
                // An unparseable From falls back to one month before today, and an unparseable To
                // falls back to today.
                DateTime ds = DateTime.TryParse(dpDateFrom.Text, out var d1) ? d1 : DateTime.Today.AddMonths(-1);
                DateTime de = DateTime.TryParse(dpDateTo.Text, out var d2) ? d2 : DateTime.Today;
                string dateFrom = ds.ToString("yyyy-MM-dd");
                string dateTo = de.ToString("yyyy-MM-dd");
                // Round-tripping through the yyyy-MM-dd string drops any time part, so the day
                // loops below start at midnight.
                DateTime dtFrom = DateTime.Parse(dateFrom);
                DateTime dtTo = DateTime.Parse(dateTo);
                // 0 means no department filter.
                int deptId = cmbDepartment.SelectedValue is int did ? did : 0;

                // Holidays
                var holidays = new HashSet<DateTime>();
                // Each holiday range that overlaps the report window is expanded day by day into a
                // set; if the query fails the set stays empty and holidays count as work days.
                try
                {
                    var hDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT start_date, end_date FROM public_holidays 
                          WHERE start_date<='{dateTo}' AND end_date>='{dateFrom}'  ");
                    foreach (DataRow hr in hDt.Rows)
                    {
                        var hs = Convert.ToDateTime(hr["start_date"]);
                        var he = Convert.ToDateTime(hr["end_date"]);
                        for (var hd = hs; hd <= he; hd = hd.AddDays(1)) holidays.Add(hd.Date);
                    }
                }
                catch { }

                // Work days list (excluding weekends and holidays, only up to today)
                var workDaysList = new List<DateTime>();
                // Days after today are never counted. For example, a range from the 1st to the
                // 30th with today being the 10th, and Friday and Saturday off, lists only the
                // non-holiday Sundays to Thursdays up to the 10th. If From is after To the list is
                // empty.
                for (var d = dtFrom; d <= dtTo && d <= DateTime.Today; d = d.AddDays(1))
                {
                    if (!_weekendDows.Contains((int)d.DayOfWeek) && !holidays.Contains(d.Date))
                        workDaysList.Add(d.Date);
                }
                int totalWorkDays = workDaysList.Count;

                // Column checks
                bool hasSubCol = false;
                // The subsidiary join is used only when both the employees column and the
                // subsidiaries table exist.
                try
                {
                    var chk = await DatabaseHelper.ExecuteQueryBg(@"SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                    var tblCheck = await DatabaseHelper.ExecuteQueryBg(@"SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'");
                    hasSubCol = chk.Rows.Count > 0 && tblCheck.Rows.Count > 0;
                }
                catch { }

                // Get all employees
                string d1Col = _language == 0 ? "ar" : "en";
                string dCol = _language == 0 ? "aname" : "ename";
                // Without subsidiaries, placeholder columns keep the result shape the same, so the
                // row-reading code below needs no branch.
                string subSelect = hasSubCol
                    ? ", e.subsidiary_id, ISNULL(sub." + dCol + ", ISNULL(sub.aname, '')) AS subsidiary_name"
                    : ", NULL AS subsidiary_id, '' AS subsidiary_name";
                string subJoin = hasSubCol
                    ? "LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code"
                    : "";

                // The name falls back to full_name_en when the Arabic name is null; only employees
                // that are active and whose status is 'Active' are listed.
                string empQuery = $@"SELECT e.emp_code, ISNULL(e.full_name_{d1Col}, e.full_name_en) AS ename, 
                    ISNULL(dp.{dCol},'') AS dname 
                    {subSelect}
                    FROM employees e 
                    LEFT JOIN departments dp ON e.dept_id=dp.code 
                    {subJoin}
                    WHERE e.is_active=1 AND e.emp_status='Active'";
                // The project/location condition from ProjLocFilter is appended for the same date
                // range, using the employees alias e.
                if (deptId > 0) empQuery += $" AND e.dept_id={deptId}";
                    empQuery += Helpers.ProjLocFilter.Cond(cmbProjectF,cmbLocationF,dateFrom,dateTo,"e");
                // The subsidiary condition is skipped when the schema has no subsidiary column,
                // even if a subsidiary is selected.
                if (_filterSubsidiaryId != "" && hasSubCol)
                    empQuery += " AND e.subsidiary_id = '" + _filterSubsidiaryId.Replace("'", "''") + "'";
                empQuery += " ORDER BY e.emp_code";

                var empDt = await DatabaseHelper.ExecuteQueryBg(empQuery);

                // Attendance records
                var attDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT emp_id, attendance_date FROM daily_attendance 
                    WHERE attendance_date BETWEEN '{dateFrom}' AND '{dateTo}' 
                    AND status IN ('Present','Late','HalfDay','Holiday')");
                // Maps each employee code to the days with a Present, Late, HalfDay or Holiday
                // status; rows with an empty emp_id are skipped.
                var attMap = new Dictionary<string, HashSet<DateTime>>();
                foreach (DataRow ar in attDt.Rows)
                {
                    string eid = ar["emp_id"]?.ToString()?.Trim() ?? "";
                    if (string.IsNullOrEmpty(eid)) continue;
                    if (!attMap.ContainsKey(eid)) attMap[eid] = new HashSet<DateTime>();
                    attMap[eid].Add(Convert.ToDateTime(ar["attendance_date"]).Date);
                }

                // Leave records
                var leaveDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT emp_id, start_date, end_date FROM leave_requests 
                    WHERE start_date <= '{dateTo}' AND end_date >= '{dateFrom}'
                    AND (status = 'Approved' OR actual_return IS NOT NULL)");
                // Leave counts when it is approved or has a recorded actual return; each leave
                // span is expanded over every calendar day, weekends included.
                var leaveMap = new Dictionary<string, HashSet<DateTime>>();
                foreach (DataRow lr in leaveDt.Rows)
                {
                    string eid = lr["emp_id"]?.ToString()?.Trim() ?? "";
                    if (string.IsNullOrEmpty(eid)) continue;
                    if (!leaveMap.ContainsKey(eid)) leaveMap[eid] = new HashSet<DateTime>();
                    var ls = Convert.ToDateTime(lr["start_date"]);
                    var le = Convert.ToDateTime(lr["end_date"]);
                    for (var ld = ls; ld <= le; ld = ld.AddDays(1)) leaveMap[eid].Add(ld.Date);
                }

                // Absence records (explicit)
                var absDt2 = await DatabaseHelper.ExecuteQueryBg($@"SELECT emp_id, absence_date, absence_type, is_excused 
                    FROM absences WHERE absence_date BETWEEN '{dateFrom}' AND '{dateTo}'");
                // Explicit absence rows are grouped by employee; a null type becomes "FullDay" and
                // a null excused flag becomes false.
                var absMap = new Dictionary<string, List<(DateTime date, string type, bool exc)>>();
                foreach (DataRow abr in absDt2.Rows)
                {
                    string eid = abr["emp_id"]?.ToString()?.Trim() ?? "";
                    if (string.IsNullOrEmpty(eid)) continue;
                    if (!absMap.ContainsKey(eid)) absMap[eid] = new List<(DateTime, string, bool)>();
                    absMap[eid].Add((Convert.ToDateTime(abr["absence_date"]).Date,
                        abr["absence_type"]?.ToString() ?? "FullDay",
                        abr["is_excused"] != DBNull.Value && Convert.ToBoolean(abr["is_excused"])));
                }

                // Running totals for the summary cards; they count only employees who have at
                // least one absent day.
                int empWithAbs = 0, totalAbsDays = 0;
                foreach (DataRow er in empDt.Rows)
                {
                    string empId = er["emp_code"]?.ToString()?.Trim() ?? "";
                    // Employees with no attendance or leave rows get empty sets, so every work day
                    // in the range counts as absent for them.
                    var presentDates = attMap.ContainsKey(empId) ? attMap[empId] : new HashSet<DateTime>();
                    var leaveDates = leaveMap.ContainsKey(empId) ? leaveMap[empId] : new HashSet<DateTime>();

                    // Absent = work days without attendance AND without approved leave
                    var absentDates = workDaysList
                        .Where(wd => !presentDates.Contains(wd) && !leaveDates.Contains(wd))
                        .OrderBy(x => x)
                        .ToList();

                    // Add explicit absences from absence table
                    if (absMap.ContainsKey(empId))
                    {
                        // A recorded absence on a work day is added even when attendance or leave
                        // covers that day, so it overrides them; absences on weekends, holidays or
                        // future days are ignored.
                        foreach (var ab in absMap[empId])
                        {
                            if (!absentDates.Contains(ab.date) && workDaysList.Contains(ab.date))
                                absentDates.Add(ab.date);
                        }
                        // Re-sorting keeps the dates ascending, which FirstAbsence, LastAbsence
                        // and CalcMaxConsecutive rely on.
                        absentDates = absentDates.Distinct().OrderBy(x => x).ToList();
                    }

                    // Employees with no absent days are left out of the grid but still count in
                    // empTotal for perfect attendance and the rate.
                    if (absentDates.Count == 0) continue;

                    // SubsidiaryId becomes null when the value is NULL or not an integer: the
                    // placeholder NULL gives an empty string, which fails TryParse.
                    var item = new AbsenceEmpSummary
                    {
                        EmpId = empId,
                        EmpCode = empId,
                        EmpName = er["ename"]?.ToString()?.Trim() ?? "",
                        DeptName = er["dname"]?.ToString()?.Trim() ?? "",
                        SubsidiaryId = er.Table.Columns.Contains("subsidiary_id") ? (int.TryParse(er["subsidiary_id"]?.ToString(), out var subId) ? subId : (int?)null) : (int?)null,
                        SubsidiaryName = er.Table.Columns.Contains("subsidiary_name") ? er["subsidiary_name"]?.ToString()?.Trim() ?? "" : "",

                        AbsentDays = absentDates.Count,
                        WorkDays = totalWorkDays,
                        FirstAbsence = absentDates.FirstOrDefault(),
                        LastAbsence = absentDates.LastOrDefault(),
                        AbsentDatesList = absentDates,
                        MaxConsecutive = CalcMaxConsecutive(absentDates)
                    };
                    _items.Add(item);
                    empWithAbs++;
                    totalAbsDays += absentDates.Count;
                }

                // Sort by absent days desc
                var sorted = _items.OrderByDescending(x => x.AbsentDays).ToList();
                // The collection is refilled in the new order rather than replaced, because the
                // grid is bound to this instance. LINQ ordering is stable, so ties keep the
                // emp_code order.
                _items.Clear();
                foreach (var i in sorted) _items.Add(i);

                // Summary cards
                int empTotal = empDt.Rows.Count;
                // Employees in the query with no absent days are counted as having perfect
                // attendance.
                int empPerfect = empTotal - empWithAbs;
                txtTotalAbsentDays.Text = totalAbsDays.ToString();
                txtEmpWithAbsence.Text = empWithAbs.ToString();
                // Average per absent employee, for example 15 days over 3 employees gives 5.0;
                // with no absent employees the card shows "0".
                txtAvgAbsence.Text = empWithAbs > 0 ? Math.Round((decimal)totalAbsDays / empWithAbs, 1).ToString("F1") : "0";
                txtWorkDays.Text = totalWorkDays.ToString();
                // The rate is absent days over all employee-work-days. For example, 15 / (10 × 20)
                // × 100 = 7.5%; it is 0 when there are no employees or no work days.
                decimal absRate = empTotal > 0 && totalWorkDays > 0 ? Math.Round((decimal)totalAbsDays / (empTotal * totalWorkDays) * 100, 1) : 0;
                txtAbsenceRate.Text = $"{absRate}%";

                // The thresholds match the card labels: 3 or more absent days, and a run of 2 or
                // more by CalcMaxConsecutive's rule.
                int highAbs = _items.Count(x => x.AbsentDays >= 3);
                int consec = _items.Count(x => x.MaxConsecutive >= 2);
                string empLbl = _language == 0 ? "موظف" : "emp";
                txtHighAbsence.Text = $"{highAbs} {empLbl}";
                txtConsecutive.Text = $"{consec} {empLbl}";
                txtPerfect.Text = $"{empPerfect} {empLbl}";
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} موظف" : $"{_items.Count} employees";
                UpdateStatus(_language == 0 ? "تم إنشاء التقرير" : "Report generated", true);
            }
            catch (Exception ex)
            {
                // Any failure ends the run with its message in the status bar; rows added before
                // the error stay in the grid.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Returns the longest run of absent dates, where dates up to 3 days apart still extend the
        /// run so a weekend gap does not break it. Expects the dates in ascending order.
        /// </summary>
        private int CalcMaxConsecutive(List<DateTime> dates)
        {
            // An empty list gives 0 and a single date gives 1.
            if (dates.Count <= 1) return dates.Count;
            int max = 1, cur = 1;
            for (int i = 1; i < dates.Count; i++)
            {
                // Consider consecutive if within 3 days (Fri-Sun or weekend gap)
                var gap = (dates[i] - dates[i - 1]).Days;
                // For example, the 1st, 2nd and 6th give gaps of 1 and 4, so cur goes 2 then back
                // to 1, and the result is 2.
                if (gap <= 3) cur++;
                else cur = 1;
                if (cur > max) max = cur;
            }
            return max;
        }

        /// <summary>
        /// Goes through GenerateReport, so clicking during a run only schedules a rerun.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing with no rows only shows a status message.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The headers are taken from the on-screen title and the summary card label and
                // value texts, so they follow the current language.
                Work_Hub.App.rep_hed1 = txtPageTitle.Text;
                Work_Hub.App.rep_sub_hed1 = $"{lblTotalAbsentDays.Text}: {txtTotalAbsentDays.Text} | {lblEmpWithAbsence.Text}: {txtEmpWithAbsence.Text} | {lblAbsenceRate.Text}: {txtAbsenceRate.Text}";
                Work_Hub.App.rep_sub_hed2 = $"{lblHighAbsence.Text}: {txtHighAbsence.Text} | {lblConsecutive.Text}: {txtConsecutive.Text} | {lblPerfect.Text}: {txtPerfect.Text}";
                // The subsidiary caption appears only when a specific subsidiary is chosen and the
                // filter is visible; otherwise it is cleared so a previous value is not reused.
                if (_filterSubsidiaryId != "" && _hasMultipleSubs)
                {
                    string subName = (cmbSubsidiary.SelectedItem as LookupOption)?.Name ?? "";
                    Work_Hub.App.rep_sub_hed3 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + subName;
                }
                else Work_Hub.App.rep_sub_hed3 = "";
                Work_Hub.App.rep_sub_hed4=Helpers.ProjLocFilter.Caption(cmbProjectF,cmbLocationF,_language);

                // Resets the shared layout arrays on App, so widths, headers and labels from a
                // previously printed report do not carry over.
                for (int i = 1; i <= 9; i++) Work_Hub.App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { Work_Hub.App.ssrep_cols_w[i] = 0; Work_Hub.App.ssrep_cols_h[i] = -30; Work_Hub.App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { Work_Hub.App.rep_cols_l[i] = 0; Work_Hub.App.rep_cols_wl[i] = 0; Work_Hub.App.rep_cols_l2[i] = 0; Work_Hub.App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) Work_Hub.App.rep_cols_h[i] = 0;

                // Nine printed columns with these relative widths; the work-days and subsidiary
                // grid columns are not exported.
                Work_Hub.App.doc_orin = "2";
                Work_Hub.App.rep_cols_w[1] = 2;
                Work_Hub.App.rep_cols_w[2] = 6;
                Work_Hub.App.rep_cols_w[3] = 4;
                Work_Hub.App.rep_cols_w[4] = 2;
                Work_Hub.App.rep_cols_w[5] = 2;
                Work_Hub.App.rep_cols_w[6] = 2;
                Work_Hub.App.rep_cols_w[7] = 3;
                Work_Hub.App.rep_cols_w[8] = 2;
                Work_Hub.App.rep_cols_w[9] = 6;

                // The printed column titles reuse the grid headers, so they match the current
                // language.
                Work_Hub.App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
                Work_Hub.App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                Work_Hub.App.rep_cols[3] = colDept.Header?.ToString() ?? "";
                Work_Hub.App.rep_cols[4] = colAbsentDays.Header?.ToString() ?? "";
                Work_Hub.App.rep_cols[5] = colAbsenceRate.Header?.ToString() ?? "";
                Work_Hub.App.rep_cols[6] = colMaxConsecutive.Header?.ToString() ?? "";
                Work_Hub.App.rep_cols[7] = $"{colFirstAbsence.Header} / {colLastAbsence.Header}";
                Work_Hub.App.rep_cols[8] = colSeverity.Header?.ToString() ?? "";
                Work_Hub.App.rep_cols[9] = colAbsentDates.Header?.ToString() ?? "";

                // Reset unused rep_cols_w/h that may have stale values
                for (int i = 10; i <= 26; i++) { Work_Hub.App.rep_cols_h[i] = -10; Work_Hub.App.rep_cols_w[i] = 0; }

                // The data arrays are sized one larger than the row count; only the first
                // _items.Count entries are filled.
                int rc = _items.Count + 1;
                Work_Hub.App.data1=new string[rc]; Work_Hub.App.data2=new string[rc]; Work_Hub.App.data3=new string[rc];
                Work_Hub.App.data4=new string[rc]; Work_Hub.App.data5=new string[rc]; Work_Hub.App.data6=new string[rc];
                Work_Hub.App.data7=new string[rc]; Work_Hub.App.data8=new string[rc]; Work_Hub.App.data9=new string[rc];
                Work_Hub.App.data10=new string[rc]; Work_Hub.App.data11=new string[rc]; Work_Hub.App.data12=new string[rc];
                Work_Hub.App.data13=new string[rc]; Work_Hub.App.data14=new string[rc]; Work_Hub.App.data15=new string[rc];
                Work_Hub.App.data16=new string[rc]; Work_Hub.App.data17=new string[rc]; Work_Hub.App.data18=new string[rc];
                Work_Hub.App.data19=new string[rc]; Work_Hub.App.data20=new string[rc]; Work_Hub.App.data21=new string[rc];
                Work_Hub.App.data22=new string[rc]; Work_Hub.App.data23=new string[rc]; Work_Hub.App.data24=new string[rc];
                Work_Hub.App.data25=new string[rc]; Work_Hub.App.data26=new string[rc];
                Work_Hub.App.datasignature1=new string[rc]; Work_Hub.App.datasignature2=new string[rc]; Work_Hub.App.datasignature3=new string[rc];
                Work_Hub.App.datasignature4=new string[rc]; Work_Hub.App.datasignature5=new string[rc]; Work_Hub.App.datasignature6=new string[rc];
                Work_Hub.App.datasignature7=new string[rc]; Work_Hub.App.datasignature8=new string[rc]; Work_Hub.App.datasignature9=new string[rc];
                Work_Hub.App.datasignature10=new string[rc]; Work_Hub.App.datasignature11=new string[rc]; Work_Hub.App.datasignature12=new string[rc];
                Work_Hub.App.datasignature13=new string[rc]; Work_Hub.App.datasignature14=new string[rc];
                Work_Hub.App.datalast1=new string[rc]; Work_Hub.App.datalast2=new string[rc]; Work_Hub.App.datalast3=new string[rc];
                Work_Hub.App.datalast4=new string[rc]; Work_Hub.App.datalast5=new string[rc]; Work_Hub.App.datalast6=new string[rc];
                Work_Hub.App.datalast7=new string[rc]; Work_Hub.App.datalast8=new string[rc]; Work_Hub.App.datalast9=new string[rc];
                Work_Hub.App.datalast10=new string[rc]; Work_Hub.App.datalast11=new string[rc]; Work_Hub.App.datalast12=new string[rc];
                Work_Hub.App.datalast13=new string[rc]; Work_Hub.App.datalast14=new string[rc];
                Work_Hub.App.data_back_color=new System.Drawing.Color[rc]; Work_Hub.App.data_Fore_color=new System.Drawing.Color[rc];

                // Rows are copied in the grid's current order, sorted by absent days.
                for (int ri = 0; ri < _items.Count; ri++)
                {
                    Work_Hub.App.data1[ri] = _items[ri].EmpCode;
                    Work_Hub.App.data2[ri] = _items[ri].EmpName;
                    Work_Hub.App.data3[ri] = _items[ri].DeptName;
                    Work_Hub.App.data4[ri] = _items[ri].AbsentDays.ToString();
                    Work_Hub.App.data5[ri] = _items[ri].AbsenceRateDisplay;
                    Work_Hub.App.data6[ri] = _items[ri].MaxConsecutiveDisplay;
                    Work_Hub.App.data7[ri] = _items[ri].FirstAbsenceDisplay + " / " + _items[ri].LastAbsenceDisplay;
                    Work_Hub.App.data8[ri] = _items[ri].SeverityDisplay;
                    Work_Hub.App.data9[ri] = _items[ri].AbsentDatesPreview;
                }
                Work_Hub.App.ReportName = txtPageTitle.Text;
                // The preview reads the App fields set above, so they must all be assigned before
                // this window is created.
                var pv = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode);
                pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Opens the help window modally, owned by the page's window and in the current language
        /// and theme.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var h = new Work_Hub.Windows.AbsenceReportHelpWindow(_language);
            h.ApplyTheme(_isDarkMode);
            h.Owner = Window.GetWindow(this);
            h.ShowDialog();
        }
        /// <summary>
        /// Only hides the page; its state and report data remain.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop window the page asks it to close the current page; otherwise it
        /// detaches itself from a hosting ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (Parent is ContentControl pc) pc.Content = null;
        }

        /// <summary>
        /// Shows a message both as a toast and in the status bar, with a green indicator for
        /// success and red for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored so the status bar is still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ══════════════════════════════
        // THEME
        // ══════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Swaps page-level brush resources that the layout looks up by key, then refreshes the
            // grid so its rows are redrawn with the new brushes.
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
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
            }
            // Without the refresh, rows already rendered may keep the old theme colours.
            dgReport.Items.Refresh();
        }
        /// <summary>
        /// Builds a solid brush from a hex colour string.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every visible text and grid header for the current language; printing later copies
        /// these headers, so this must run before a print.
        /// </summary>
        private void ApplyLanguage()
        {
            // Arabic uses right-to-left flow for the whole page; the else branch restores
            // left-to-right for English.
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير الغياب"; txtPageSubtitle.Text = "تقرير شامل لغياب الموظفين وتحليل الأنماط";
                lblGridTitle.Text = "تفاصيل غياب الموظفين"; txtStatus.Text = "جاهز";
                lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:"; lblDept.Text = "🏷️ القسم:";
                lblFilterSubsidiary.Text = "🏢 الشركة:";
                txtGenerateBtn.Text = "إنشاء"; txtPrintBtn.Text = "طباعة";
                lblTotalAbsentDays.Text = "إجمالي أيام الغياب"; lblEmpWithAbsence.Text = "موظفين غائبين"; lblAvgAbsence.Text = "متوسط الغياب/موظف";
                lblWorkDays.Text = "أيام العمل"; lblAbsenceRate.Text = "نسبة الغياب";
                lblHighAbsence.Text = "غياب مرتفع (3+ أيام)"; lblConsecutive.Text = "غياب متتالي (2+ أيام)"; lblPerfect.Text = "حضور كامل (0 غياب)";
                colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف"; colDept.Header = "القسم";
                colSubsidiary.Header = "الشركة";
                colAbsentDays.Header = "أيام الغياب"; colWorkDays.Header = "أيام العمل"; colAbsenceRate.Header = "نسبة الغياب";
                colMaxConsecutive.Header = "أطول متتالي"; colFirstAbsence.Header = "أول غياب"; colLastAbsence.Header = "آخر غياب";
                colSeverity.Header = "المستوى"; colAbsentDates.Header = "تواريخ الغياب";
                txtHint.Text = "💡 🟢 عادي (0-1) | 🟡 تنبيه (2) | 🟠 تحذير (3-4) | 🔴 خطير (5+) | الغياب = أيام عمل بدون حضور أو إجازة";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Absence Report"; txtPageSubtitle.Text = "Comprehensive absence tracking and analysis";
                lblGridTitle.Text = "Employee Absence Details"; txtStatus.Text = "Ready";
                lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:"; lblDept.Text = "🏷️ Dept:";
                lblFilterSubsidiary.Text = "🏢 Subsidiary:";
                txtGenerateBtn.Text = "Generate"; txtPrintBtn.Text = "Print";
                lblTotalAbsentDays.Text = "Total Absent Days"; lblEmpWithAbsence.Text = "Employees Absent"; lblAvgAbsence.Text = "Avg Absence/Emp";
                lblWorkDays.Text = "Work Days"; lblAbsenceRate.Text = "Absence Rate";
                lblHighAbsence.Text = "High Absence (3+)"; lblConsecutive.Text = "Consecutive (2+)"; lblPerfect.Text = "Perfect Attendance";
                colEmpCode.Header = "Code"; colEmpName.Header = "Employee"; colDept.Header = "Department";
                colSubsidiary.Header = "Subsidiary";
                colAbsentDays.Header = "Absent"; colWorkDays.Header = "Work Days"; colAbsenceRate.Header = "Absence %";
                colMaxConsecutive.Header = "Max Consec."; colFirstAbsence.Header = "First"; colLastAbsence.Header = "Last";
                colSeverity.Header = "Severity"; colAbsentDates.Header = "Absent Dates";
                txtHint.Text = "💡 🟢 Normal(0-1) | 🟡 Warning(2) | 🟠 Alert(3-4) | 🔴 Critical(5+) | Absent = work days without attendance or leave";
            }
        }
    }
}

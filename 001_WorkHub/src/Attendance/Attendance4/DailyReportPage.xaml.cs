/*
 * Builds a one-day attendance roster and shows it in the grid. It fills the subsidiary and
 * department filters, then for the chosen date queries active employees, that day's attendance
 * rows, approved leave, public holidays and off-day settings, and gives each employee one status
 * in _items, the collection bound to the grid. Every trigger (constructor, date change, subsidiary
 * change, Generate button) goes through GenerateReport into GenerateReportAsync, which merges
 * overlapping requests into one running loop. After each successful build UpdateDashboard turns
 * _items into summary counters. BtnPrint_Click copies _items into App's shared report arrays and
 * opens a print preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Attendance.Attendance4
{
    public partial class DailyReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// The one collection bound to dgReport. GenerateReportCore clears and refills it, and
        /// UpdateDashboard and the print handler only read it.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<DailyReportItem> _items = new();
        /// <summary>
        /// An empty string means no subsidiary filter. It matches the Id of the "All" entry in the
        /// subsidiary combo.
        /// </summary>
        private string _filterSubsidiaryId = "";
        /// <summary>
        /// Holds the yyyy-MM-dd date of the last build. The print handler compares it with the date
        /// picker to decide whether to rebuild first.
        /// </summary>
        private string _generatedDate = "";
        private int    _language;
        private bool   _isDarkMode;
        /// <summary>
        /// Stays false until the first build has finished, so change handlers fired during setup
        /// don't start extra builds.
        /// </summary>
        private bool   _isLoaded;
        /// <summary>
        /// True only when the subsidiaries table exists and returns two or more active rows. It
        /// controls whether the subsidiary filter and grid column are shown.
        /// </summary>
        private bool   _hasMultipleSubs;

        public DailyReportPage()
        {
            InitializeComponent();
            // A failure while setting up the project/location filter is ignored, so the rest of
            // the page still loads.
            try { Work_Hub.Helpers.ProjLocFilter.Init(cmbProjectF, cmbLocationF, lblProjF, lblLocF, App.Language); } catch { }
            _language  = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When access is refused the constructor stops here. Filters, language, theme,
            // ItemsSource and the first build are all skipped, and _isLoaded stays false.
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "attendance", "DailyAttendanceReportForm", true)) return;

            // Sets the item language before any DailyReportItem is created for this page.
            DailyReportItem.SetLanguage(_language);
            // The date defaults to today as yyyy-MM-dd text, which GenerateReportCore parses back.
            dpReportDate.Text = System.DateTime.Today.ToString("yyyy-MM-dd");
            // Subsidiaries are loaded before departments because LoadDepartments reads
            // _filterSubsidiaryId, which the subsidiary selection sets.
            LoadSubsidiariesFilter();
            LoadDepartments();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgReport.ItemsSource = _items;
            // The first build runs while _isLoaded is still false. The date handler is attached
            // only after it, so setting the date above never causes a second build.
            GenerateReport(); // Auto-generate on load
            _isLoaded = true;
            dpReportDate.DateChanged += (_, _) => { if (_isLoaded) GenerateReport(); };
        }

        // ── Subsidiary Filter ──
        private void LoadSubsidiariesFilter()
        {
            // Any failure while loading leaves _hasMultipleSubs false and collapses the subsidiary
            // label, combo, spacer and grid column.
            try
            {
                // The first entry, with an empty Id, stands for "All". Its Id equals the empty
                // no-filter value of _filterSubsidiaryId.
                var items = new List<LookupOption> { new() { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" } };
                // Checking for the table lets the page run against a database without
                // subsidiaries. In that case the list holds only "All" and the controls are
                // hidden.
                var check = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'");
                if (check.Rows.Count > 0)
                {
                    // Language 0 reads aname; any other language reads ename, and the query falls
                    // back to aname when ename is NULL.
                    string nameCol = _language == 0 ? "aname" : "ename";
                    // is_active is turned into lowercase text so both a bit 1 and the text 'true'
                    // pass. A NULL is_active counts as active through the '1' default.
                    var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, aname) AS sub_name \n                           FROM subsidiaries \n                           WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')) \n                           ORDER BY {nameCol}");
                    foreach (DataRow r in dt.Rows)
                        items.Add(new LookupOption { Id = r["code"]?.ToString()?.Trim() ?? "", Name = r["sub_name"]?.ToString()?.Trim() ?? "" });
                    // The "All" entry is not counted. Example: All plus two subsidiaries gives 3 -
                    // 1 = 2 > 1, so the filter is shown; All plus one subsidiary gives 1, so it
                    // stays hidden.
                    _hasMultipleSubs = items.Count - 1 > 1;
                }
                cmbSubsidiary.ItemsSource = items;
                cmbSubsidiary.DisplayMemberPath = "Name";
                cmbSubsidiary.SelectedValuePath = "Id";
                cmbSubsidiary.SelectedIndex = 0;

                // The label, combo, spacer and grid column are shown or hidden together.
                Visibility subVis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = subVis;
                cmbSubsidiary.Visibility = subVis;
                subSpacer.Visibility = subVis;
                colSubsidiary.Visibility = subVis;
            }
            catch
            { 
                _hasMultipleSubs = false;
                lblFilterSubsidiary.Visibility = Visibility.Collapsed;
                cmbSubsidiary.Visibility = Visibility.Collapsed;
                subSpacer.Visibility = Visibility.Collapsed;
                colSubsidiary.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A selected value that isn't a string leaves the previous filter in place. Once loaded, a
        /// change reloads departments, which puts the department combo back on "All", and then
        /// rebuilds the report.
        /// </summary>
        private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e) { if (cmbSubsidiary.SelectedValue is string v) _filterSubsidiaryId = v; if (_isLoaded) { LoadDepartments(); GenerateReport(); } }
        private void LoadDepartments()
        {
            try
            {
                // Department Ids are ints. Id 0 means "All", which GenerateReportCore treats as no
                // department condition through its deptId > 0 check.
                var items = new List<LookupOption> { new() { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" } };
                string nc = _language == 0 ? "aname" : "ename";
                string q  = $"SELECT code, {nc} AS dname FROM departments WHERE is_active = 1";
                // The subsidiary condition is added only when a subsidiary is chosen and
                // departments has a subsidiary_id column. Departments with a NULL subsidiary_id
                // stay in every filtered list.
                if (_filterSubsidiaryId != "" && DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'").Rows.Count > 0)
                    q += $" AND (subsidiary_id = '{_filterSubsidiaryId.Replace("'", "''")}' OR subsidiary_id IS NULL)";
                q += $" ORDER BY {nc}";
                var dt = DatabaseHelper.ExecuteQuery(q);
                // A code that Convert.ToInt32 can't convert throws. The catch below then skips the
                // combo assignment, so the old list stays.
                foreach (DataRow r in dt.Rows) items.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["dname"]?.ToString()?.Trim() ?? "" });
                cmbDepartment.ItemsSource = items;
                cmbDepartment.DisplayMemberPath = "Name";
                cmbDepartment.SelectedValuePath = "Id";
                cmbDepartment.SelectedIndex = 0;
            }
            catch { }
        }

        // ── Generate ──
        private async void GenerateReport() { try { await GenerateReportAsync(); } catch (Exception) { } }
        /// <summary>
        /// The task of the build loop now running, shared by every caller of GenerateReportAsync.
        /// </summary>
        private System.Threading.Tasks.Task? _bgRunGenerateReport;
        /// <summary>
        /// Set when a build is requested while one is running; the loop reads it to decide whether
        /// to run another pass.
        /// </summary>
        private bool _bgAgainGenerateReport;

        /// <summary>
        /// Merges overlapping requests. Example: the date changes during a build, so the flag is
        /// set and the running task is returned; when the current pass ends, the loop runs one more
        /// pass with the current filters. Three requests during one pass still give only one extra
        /// pass.
        /// </summary>
        private System.Threading.Tasks.Task GenerateReportAsync()
        {
            if (_bgRunGenerateReport is { IsCompleted: false })
            {
                _bgAgainGenerateReport = true;
                return _bgRunGenerateReport;
            }
            return _bgRunGenerateReport = GenerateReportLoop();
        }

        /// <summary>
        /// The busy cursor covers every pass of the loop. The finally block clears it even when a
        /// pass throws.
        /// </summary>
        private async System.Threading.Tasks.Task GenerateReportLoop()
        {
            Mouse.OverrideCursor = Cursors.AppStarting;
            try
            {
                do
                {
                    // The flag is cleared before each pass, so only requests that arrive during
                    // this pass cause another one.
                    _bgAgainGenerateReport = false;
                    await GenerateReportCore();
                }
                while (_bgAgainGenerateReport);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Builds the roster for one date. Its steps are schema checks, employee query, day data,
        /// off-day rules, then one status per employee.
        /// </summary>
        private async System.Threading.Tasks.Task GenerateReportCore()
        {
            // The list is cleared outside the try. If the pass then fails, the grid is empty while
            // the counters keep their previous values, because UpdateDashboard runs only on
            // success.
            _items.Clear();
            try
            {
                // Date text that can't be parsed falls back to today. The normalized string is
                // used in every SQL date literal and saved for printing.
                string reportDate = System.DateTime.TryParse(dpReportDate.Text, out var d) ? d.ToString("yyyy-MM-dd") : System.DateTime.Today.ToString("yyyy-MM-dd");
                _generatedDate = reportDate;
                var rDate = System.DateTime.Parse(reportDate);

                // A non-int selection and the "All" entry both give 0, which means no department
                // condition.
                int deptId = cmbDepartment.SelectedValue is int v ? v : 0;

                // Check if subsidiary_id column exists in employees
                bool hasSubCol = false;
                // The subsidiary columns and join are used only when employees has subsidiary_id
                // and the subsidiaries table exists. If either check fails, both are left out.
                try {
                    var chk = await DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                    // Also check subsidiaries table exists
                    var chk2 = await DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'");
                    hasSubCol = chk.Rows.Count > 0 && chk2.Rows.Count > 0;
                } catch { }

                // Get employees with subsidiary
                string nc = _language == 0 ? "ar" : "en";
                string sn = _language == 0 ? "aname" : "ename";
                // Without the subsidiary column, placeholder columns with the same names are
                // selected, so reading the rows works the same either way.
                string subSelect = hasSubCol ? $", e.subsidiary_id, ISNULL(sub.{sn}, ISNULL(sub.aname, '')) AS subsidiary_name" : ", NULL AS subsidiary_id, '' AS subsidiary_name";
                string subJoin = hasSubCol ? "LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code" : "";

                bool hasSchedCol = false;
                // schedule_id is optional. When the column is missing every employee gets 0, which
                // the off-day logic treats as no schedule.
                try { var chk3 = await DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='schedule_id'"); hasSchedCol = chk3.Rows.Count > 0; } catch { }
                string schedSel = hasSchedCol ? ", ISNULL(e.schedule_id, 0) AS schedule_id" : ", 0 AS schedule_id";
                string empQuery = $"SELECT e.emp_code, \n                    ISNULL(e.full_name_{nc}, e.full_name_en) AS emp_name,\n                    ISNULL(dp.{sn}, '') AS dept_name,\n                    ISNULL(ws.{sn}, '') AS shift_name\n                    {schedSel}\n                    {subSelect}\n                FROM employees e\n                LEFT JOIN departments dp ON e.dept_id = dp.code\n                LEFT JOIN work_shifts ws ON e.shift_id = ws.code\n                {subJoin}\n                WHERE e.is_active = 1 AND e.emp_status = 'Active'";
                // deptId is an int, so it goes into the SQL text without quoting.
                if (deptId > 0) empQuery += $" AND e.dept_id = {deptId}";
                // Adds the condition that ProjLocFilter.Cond builds from the project and location
                // combos for the one-day range, on employee alias e.
                empQuery += Work_Hub.Helpers.ProjLocFilter.Cond(cmbProjectF, cmbLocationF, reportDate, reportDate, "e");
                if (_filterSubsidiaryId != "" && hasSubCol)
                    empQuery += $" AND e.subsidiary_id = '{_filterSubsidiaryId.Replace("'", "''")}'";
                empQuery += " ORDER BY e.emp_code";

                // Rows come back ordered by emp_code, and that order is the grid order.
                var empDt = await DatabaseHelper.ExecuteQueryBg(empQuery);

                // Get attendance — same date
                var attDt = await DatabaseHelper.ExecuteQueryBg($"SELECT emp_id, check_in, check_out, work_hours, overtime_hours,\n                       late_minutes, early_leave_minutes, status, check_in_method, notes\n                FROM daily_attendance WHERE attendance_date = '{reportDate}'");

                // Site moves for the one report date, looked up below with SiteMoves.Key(employee,
                // date).
                Dictionary<string, List<SiteMoves.Move>> siteMoves = SiteMoves.Load(rDate, rDate);

                // Maps emp_id to its attendance row. If one employee has several rows, the last
                // one read overwrites the others.
                var attMap = new Dictionary<string, DataRow>();
                foreach (DataRow r in attDt.Rows)
                {
                    string eid = r["emp_id"]?.ToString()?.Trim() ?? "";
                    if (!string.IsNullOrEmpty(eid)) attMap[eid] = r;
                }

                // Get approved leave — employees on leave on the report date
                var leaveSet = new HashSet<string>();
                // Counts approved leave, or any leave with actual_return set, that covers the
                // date. If the query fails the set stays empty and nobody is marked OnLeave.
                try
                {
                    var leaveDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT emp_id FROM leave_requests 
                        WHERE '{reportDate}' BETWEEN start_date AND end_date 
                        AND (status = 'Approved' OR actual_return IS NOT NULL)");
                    foreach (DataRow r in leaveDt.Rows)
                    {
                        string eid = r["emp_id"]?.ToString()?.Trim() ?? "";
                        if (!string.IsNullOrEmpty(eid)) leaveSet.Add(eid);
                    }
                }
                catch { }

                // Check if this date is a public holiday
                bool isHoliday = false;
                try
                {
                    var holDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT COUNT(*) AS cnt FROM public_holidays WHERE '{reportDate}' BETWEEN start_date AND end_date ");
                    // Any public_holidays range covering the date makes the whole day a holiday
                    // for every employee without an attendance row.
                    if (holDt.Rows.Count > 0 && Convert.ToInt32(holDt.Rows[0]["cnt"]) > 0) isHoliday = true;
                }
                catch { }

                // Check if this date is generally a weekend (first active schedule)
                bool isWeekend = false;
                // DayOfWeek runs from Sunday = 0 to Saturday = 6, matching the order of the *_off
                // column names. Example: a Friday gives 5 and reads friday_off.
                int dow = (int)rDate.DayOfWeek;
                try
                {
                    // TOP 1 without ORDER BY takes whichever active schedule row the server
                    // returns first. When no active row exists, or the query fails, Friday and
                    // Saturday (5 and 6) count as the weekend.
                    var schedDt = await DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 sunday_off,monday_off,tuesday_off,wednesday_off,thursday_off,friday_off,saturday_off FROM work_schedules WHERE is_active = 1");
                    if (schedDt.Rows.Count > 0)
                    {
                        var row = schedDt.Rows[0];
                        var dayCols = new[] { "sunday_off","monday_off","tuesday_off","wednesday_off","thursday_off","friday_off","saturday_off" };
                        // A NULL off flag counts as a working day.
                        isWeekend = row[dayCols[dow]] != DBNull.Value && Convert.ToBoolean(row[dayCols[dow]]);
                    }
                    else
                        isWeekend = (dow == 5 || dow == 6); // fallback Fri+Sat
                }
                catch { isWeekend = (dow == 5 || dow == 6); }

                // ── Per-employee off day logic ──
                // For each weekday: employee_off_days.Yes(off) > employee_off_days.No(on) > schedule > fallback.
                string offCol = new[] { "sunday_off","monday_off","tuesday_off","wednesday_off","thursday_off","friday_off","saturday_off" }[dow];

                // 1) Build per-employee override: is_off (1=force off, 0=force on)
                var customOff = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                // Per-employee overrides, with keys compared case-insensitively. True forces an
                // off day and false forces a working day, whatever the schedule says.
                try
                {
                    var eodDt = await DatabaseHelper.ExecuteQueryBg($"SELECT emp_code, ISNULL({offCol}, 0) AS is_off FROM employee_off_days");
                    foreach (DataRow r in eodDt.Rows) { string c = r["emp_code"]?.ToString()?.Trim() ?? ""; if (c.Length > 0) customOff[c] = r["is_off"] != DBNull.Value && Convert.ToBoolean(r["is_off"]); }
                }
                catch { }

                // 2) Fallback: work_schedules per schedule_id
                var scheduleOff = new Dictionary<int, bool>();
                try
                {
                    // Off flag for every schedule code on this weekday, used when an employee has
                    // no override.
                    var wsDt = await DatabaseHelper.ExecuteQueryBg($"SELECT code, ISNULL({offCol}, 0) AS is_off FROM work_schedules");
                    foreach (DataRow r in wsDt.Rows) { if (r["code"] != DBNull.Value) scheduleOff[Convert.ToInt32(r["code"])] = r["is_off"] != DBNull.Value && Convert.ToBoolean(r["is_off"]); }
                }
                catch { }

                // Each employee gets exactly one item, whether or not there is an attendance row
                // for the date.
                foreach (DataRow r in empDt.Rows)
                {
                    string eid = r["emp_code"]?.ToString()?.Trim() ?? "";
                    // EmpId and EmpCode both hold emp_code. This value is matched against
                    // attendance emp_id, leave emp_id and off-day emp_code.
                    var item = new DailyReportItem
                    {
                        EmpId = eid,
                        EmpCode = eid,
                        EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                        DeptName = r["dept_name"]?.ToString()?.Trim() ?? "",
                        ShiftName = r["shift_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryId = (r.Table.Columns.Contains("subsidiary_id") && int.TryParse(r["subsidiary_id"]?.ToString(), out int sId)) ? sId : null,
                        SubsidiaryName = r.Table.Columns.Contains("subsidiary_name") ? (r["subsidiary_name"]?.ToString()?.Trim() ?? "") : "",
                        AttDate = rDate
                    };

                    // Resolve off day: custom > schedule > fallback
                    int sId2 = int.TryParse(r["schedule_id"]?.ToString(), out int sid) ? sid : 0;
                    // Order of precedence: override first, then the employee's schedule, then the
                    // general weekend flag.
                    bool hasCustom   = customOff.TryGetValue(eid, out bool customIsOff);
                    bool hasSched    = sId2 > 0 && scheduleOff.ContainsKey(sId2);
                    // Only when more than one schedule exists does an unmatched employee get no
                    // off day plus a warning. Example: with one schedule row, an employee with
                    // neither override nor schedule falls back to isWeekend with no warning; with
                    // two rows, the day counts as a working day and the note is added.
                    bool noSchedAssigned = !hasCustom && !hasSched && scheduleOff.Count > 1; // schedules exist but employee has none
                    bool effIsOffDay = hasCustom ? customIsOff
                                     : hasSched  ? scheduleOff[sId2]
                                     : noSchedAssigned ? false  // no schedule → don't guess
                                     : isWeekend;

                    // A recorded attendance row wins and keeps its stored status. Without one the
                    // status is Holiday, then OnLeave, then OffDay, then Absent for a past date,
                    // NotYet for today, or empty for a future date.
                    if (attMap.ContainsKey(eid))
                    {
                        var ar = attMap[eid];
                        item.CheckIn = ar["check_in"] != DBNull.Value ? Convert.ToDateTime(ar["check_in"]) : (DateTime?)null;
                        item.CheckOut = ar["check_out"] != DBNull.Value ? Convert.ToDateTime(ar["check_out"]) : (DateTime?)null;
                        item.WorkHours = ar["work_hours"] != DBNull.Value ? Convert.ToDecimal(ar["work_hours"]) : 0;
                        item.OTHours = ar["overtime_hours"] != DBNull.Value ? Convert.ToDecimal(ar["overtime_hours"]) : 0;
                        item.LateMinutes = ar["late_minutes"] != DBNull.Value ? Convert.ToInt32(ar["late_minutes"]) : 0;
                        item.EarlyMinutes = ar["early_leave_minutes"] != DBNull.Value ? Convert.ToInt32(ar["early_leave_minutes"]) : 0;
                        item.Status = ar["status"]?.ToString()?.Trim() ?? "Present";
                        item.CheckInMethod = ar["check_in_method"]?.ToString()?.Trim() ?? "";
                        item.Notes = ar["notes"]?.ToString()?.Trim() ?? "";
                        // Site-move summaries are added to the notes with a " · " separator, and
                        // only when the summary isn't empty.
                        if (siteMoves.TryGetValue(SiteMoves.Key(eid, rDate), out var _moves))
                        {
                            string mv = SiteMoves.Summary(SiteMoves.BuildSegments(item.CheckIn, item.CheckOut, null, "", _moves), _language);
                            if (mv.Length > 0) item.Notes = (item.Notes.Length > 0 ? item.Notes + " · " : "") + "📍 " + mv;
                        }

                        // وردية أطول من 16 ساعة — شكّ بسجل فات نسيانه.
                        if (item.CheckIn.HasValue && item.CheckOut.HasValue && (item.CheckOut.Value - item.CheckIn.Value).TotalHours >= 16)
                        {
                            // The warning is added when check-out minus check-in is 16 hours or
                            // more. Example: 06:00 to 22:30 is 16.5 hours, so it is added.
                            string warn = _language == 0 ? "⚠️ وردية أطول من 16 ساعة — راجع الحضور والانصراف" : "⚠️ Shift longer than 16 hours — review check-in/out";
                            item.Notes = item.Notes.Length > 0 ? item.Notes + " · " + warn : warn;
                        }
                    }
                    else if (isHoliday)
                        item.Status = "Holiday";
                    else if (leaveSet.Contains(eid))
                        item.Status = "OnLeave";
                    else if (effIsOffDay)
                        item.Status = "OffDay";
                    else if (rDate.Date < System.DateTime.Today)
                        item.Status = "Absent";
                    else if (rDate.Date == System.DateTime.Today)
                        item.Status = "NotYet";
                    else
                        item.Status = "";

                    // The missing-schedule warning is added whatever status was chosen, including
                    // for employees with attendance rows.
                    if (noSchedAssigned)
                    {
                        string nsWarn = _language == 0 ? "⚠️ لم يُحدَّد جدول دوام" : "⚠️ No work schedule assigned";
                        item.Notes = string.IsNullOrEmpty(item.Notes) ? nsWarn : item.Notes + " · " + nsWarn;
                    }

                    // Adding to the bound collection updates the grid row by row.
                    _items.Add(item);
                }

                // Update dashboard
                UpdateDashboard();
                // The success status is shown only after all items and counters are in place.
                UpdateStatus(_language == 0 ? $"تم إنشاء تقرير {reportDate}" : $"Report generated for {reportDate}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// All figures are computed from _items alone. Statuses are compared as exact strings.
        /// </summary>
        private void UpdateDashboard()
        {
            int total = _items.Count;
            // Present includes HalfDay but not Late; Late is counted on its own, and both are
            // added together as attended below.
            int present = _items.Count(x => x.Status == "Present" || x.Status == "HalfDay");
            int absent = _items.Count(x => x.Status == "Absent");
            int late = _items.Count(x => x.Status == "Late");
            int onLeave = _items.Count(x => x.Status == "OnLeave");
            decimal totalHrs = _items.Sum(x => x.WorkHours);
            decimal totalOT = _items.Sum(x => x.OTHours);
            int totalLateMins = _items.Sum(x => x.LateMinutes);
            int totalEarlyMins = _items.Sum(x => x.EarlyMinutes);
            int attended = present + late;
            int offDay = _items.Count(x => x.Status == "OffDay");
            // Holiday, OnLeave and OffDay rows are left out of the working-day base. Absent,
            // NotYet and any other status stay in it.
            int workingDays = total - _items.Count(x => x.Status == "Holiday" || x.Status == "OnLeave" || x.Status == "OffDay");
            // Example: 20 employees with 2 OnLeave and 3 OffDay give 15 working days; 10 present
            // plus 2 late gives 12 / 15 * 100 = 80.0. When there are no working days the rate is
            // 0.
            decimal rate = workingDays > 0 ? Math.Round((decimal)attended / workingDays * 100, 1) : 0;

            txtTotalEmp.Text = total.ToString();
            txtPresent.Text = present.ToString();
            txtAbsent.Text = absent.ToString();
            txtLate.Text = late.ToString();
            txtOnLeave.Text = onLeave.ToString();
            txtAttRate.Text = $"{rate}%";
            txtTotalHours.Text = totalHrs.ToString("F1");
            txtTotalOT.Text = totalOT.ToString("F1");
            txtTotalLateMins.Text = totalLateMins.ToString();
            txtTotalEarlyMins.Text = totalEarlyMins.ToString();
            // The off-day part is added to the record count only when at least one employee has an
            // off day.
            txtRecordsCount.Text = _language == 0 ? $"{total} موظف" + (offDay > 0 ? $" · {offDay} فى يوم راحة" : "") : $"{total} employees" + (offDay > 0 ? $" · {offDay} on off day" : "");
        }

        // ── Button Handlers ──
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        /// <summary>
        /// Prints the last built roster through the shared App report fields, rebuilding first if
        /// the date was changed.
        /// </summary>
        private async void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Auto-generate if date changed since last generation
                string curDate = System.DateTime.TryParse(dpReportDate.Text, out var pd) ? pd.ToString("yyyy-MM-dd") : System.DateTime.Today.ToString("yyyy-MM-dd");
                // Awaiting makes the print use fresh items. If a build is already running, this
                // awaits that running task, including any extra pass it runs.
                if (curDate != _generatedDate) await GenerateReportAsync();
                // Printing stops here when the build returned no employees.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The header uses the date that was built, not the picker text.
                string reportDate = _generatedDate;
                App.rep_hed1 = txtPageTitle.Text + " - " + reportDate;
                App.rep_sub_hed1 = $"{lblPresent.Text}: {txtPresent.Text} | {lblAbsent.Text}: {txtAbsent.Text} | {lblLate.Text}: {txtLate.Text} | {lblAttRate.Text}: {txtAttRate.Text}";
                App.rep_sub_hed2 = "";
                // The subsidiary line is printed only when a subsidiary is chosen and the filter
                // is shown.
                if (_filterSubsidiaryId != "" && _hasMultipleSubs)
                {
                    string subName = (cmbSubsidiary.SelectedItem as LookupOption)?.Name ?? "";
                    App.rep_sub_hed3 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + subName;
                }
                else
                {
                    App.rep_sub_hed3 = "";
                }
                App.rep_sub_hed4 = Work_Hub.Helpers.ProjLocFilter.Caption(cmbProjectF, cmbLocationF, _language);

                // Reset previous report's column settings
                for (int ci = 1; ci <= 9; ci++) App.rep_cols_w[ci] = 0;
                // Clears shared App report settings that an earlier report may have left set.
                for (int ci = 0; ci <= 20; ci++) { App.ssrep_cols_w[ci] = 0; App.ssrep_cols_h[ci] = -30; App.srep_cols[ci] = ""; }
                for (int ci = 0; ci <= 2; ci++) { App.rep_cols_l[ci] = 0; App.rep_cols_wl[ci] = 0; App.rep_cols_l2[ci] = 0; App.rep_cols_wl2[ci] = 0; }
                for (int ci = 1; ci <= 9; ci++) App.rep_cols_h[ci] = 0;

                // Nine printed columns are set up. Indexes 1 to 9 get widths and take their
                // headers from the grid columns, and check-in and check-out share one column.
                App.doc_orin = "2"; App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 6;
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept.Header?.ToString() ?? ""; App.rep_cols[4] = colCheckIn.Header + " / " + colCheckOut.Header;
                App.rep_cols[5] = colWorkHrs.Header?.ToString() ?? ""; App.rep_cols[6] = colLateMins.Header?.ToString() ?? "";
                App.rep_cols[7] = colEarlyMins.Header?.ToString() ?? "";
                App.rep_cols[8] = colStatus.Header?.ToString() ?? ""; App.rep_cols[9] = colNotes.Header?.ToString() ?? "";
                // Columns 10 to 26 get zero width, so values left over from another report don't
                // print.
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every array is one element longer than the item count, so its last element stays
                // null.
                int rowCount = _items.Count + 1;
                // All data, signature and last arrays are reallocated, which drops earlier
                // contents. Only data1 to data9 are filled below.
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount];
                App.data4 = new string[rowCount]; App.data5 = new string[rowCount]; App.data6 = new string[rowCount];
                App.data7 = new string[rowCount]; App.data8 = new string[rowCount]; App.data9 = new string[rowCount];
                App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount];
                App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount];
                App.data16 = new string[rowCount]; App.data17 = new string[rowCount]; App.data18 = new string[rowCount];
                App.data19 = new string[rowCount]; App.data20 = new string[rowCount]; App.data21 = new string[rowCount];
                App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount];
                App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount]; App.datasignature3 = new string[rowCount];
                App.datasignature4 = new string[rowCount]; App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount];
                App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount]; App.datasignature9 = new string[rowCount];
                App.datasignature10 = new string[rowCount]; App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount];
                App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];
                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount]; App.datalast3 = new string[rowCount];
                App.datalast4 = new string[rowCount]; App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount];
                App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount]; App.datalast9 = new string[rowCount];
                App.datalast10 = new string[rowCount]; App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount];
                App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];
                App.data_back_color = new System.Drawing.Color[rowCount]; App.data_Fore_color = new System.Drawing.Color[rowCount];

                for (int ri = 0; ri < _items.Count; ri++)
                {
                    App.data1[ri] = _items[ri].EmpCode; App.data2[ri] = _items[ri].EmpName; App.data3[ri] = _items[ri].DeptName;
                    App.data4[ri] = _items[ri].CheckInDisplay + " / " + _items[ri].CheckOutDisplay;
                    // Zero late or early minutes print as blank cells.
                    App.data5[ri] = _items[ri].WorkHoursDisplay; App.data6[ri] = _items[ri].LateMinutes > 0 ? _items[ri].LateMinutes.ToString() : "";
                    App.data7[ri] = _items[ri].EarlyMinutes > 0 ? _items[ri].EarlyMinutes.ToString() : "";
                    App.data8[ri] = _items[ri].StatusDisplay; App.data9[ri] = _items[ri].Notes;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview opens as a modal window in the page's current theme.
                var pw = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The help window is owned by the host window, so it stays on top of it while open.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e) { var h = new Windows.DailyReportHelpWindow(_language); h.ApplyTheme(_isDarkMode); h.Owner = Window.GetWindow(this); h.ShowDialog(); }
        /// <summary>
        /// Minimize only collapses this control; it stays alive with its data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // In a desktop host the window closes the page. Otherwise the control detaches itself
            // from a ContentControl parent; in any other host nothing happens.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl c) c.Content = null;
        }

        /// <summary>
        /// A failed toast is ignored. The status text and indicator dot are always set, green for
        /// success and red for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        /// <summary>
        /// Writes the brush resources on this control for the chosen theme, then refreshes the grid
        /// so its rows are redrawn.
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
        /// Makes a new brush from a hex string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Language 0 gives right-to-left Arabic text; any other value gives left-to-right English.
        /// The column headers set here are also copied into printed reports.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "التقرير اليومي للحضور"; txtPageSubtitle.Text = "ملخص شامل لحالة الحضور اليومية";
                lblGridTitle.Text = "تفاصيل حضور الموظفين"; txtStatus.Text = "جاهز";
                lblDate.Text = "📅 التاريخ:"; lblDept.Text = "🏷️ القسم:"; lblFilterSubsidiary.Text = "🏢 الشركة:";
                txtGenerateBtn.Text = "إنشاء التقرير"; txtPrintBtn.Text = "طباعة";
                lblTotalEmp.Text = "إجمالي الموظفين"; lblPresent.Text = "حاضر"; lblAbsent.Text = "غائب";
                lblLate.Text = "متأخر"; lblOnLeave.Text = "إجازة"; lblAttRate.Text = "نسبة الحضور";
                lblTotalHours.Text = "ساعات العمل"; lblTotalOT.Text = "ساعات إضافية";
                lblTotalLateMins.Text = "دقائق تأخير"; lblTotalEarlyMins.Text = "دقائق انصراف مبكر";
                colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف"; colDept.Header = "القسم"; colSubsidiary.Header = "الشركة"; colShift.Header = "الوردية";
                colCheckIn.Header = "الحضور"; colCheckOut.Header = "الانصراف"; colWorkHrs.Header = "ساعات العمل";
                colOTHrs.Header = "إضافي"; colLateMins.Header = "تأخير (د)"; colEarlyMins.Header = "مبكر (د)";
                colStatus.Header = "الحالة"; colMethod.Header = "الطريقة"; colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 اختر التاريخ والقسم ثم اضغط 'إنشاء التقرير'";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Daily Attendance Report"; txtPageSubtitle.Text = "Comprehensive daily attendance summary";
                lblGridTitle.Text = "Employee Attendance Details"; txtStatus.Text = "Ready";
                lblDate.Text = "📅 Date:"; lblDept.Text = "🏷️ Dept:"; lblFilterSubsidiary.Text = "🏢 Subsidiary:";
                txtGenerateBtn.Text = "Generate"; txtPrintBtn.Text = "Print";
                lblTotalEmp.Text = "Total Employees"; lblPresent.Text = "Present"; lblAbsent.Text = "Absent";
                lblLate.Text = "Late"; lblOnLeave.Text = "On Leave"; lblAttRate.Text = "Attendance Rate";
                lblTotalHours.Text = "Work Hours"; lblTotalOT.Text = "Overtime";
                lblTotalLateMins.Text = "Late Minutes"; lblTotalEarlyMins.Text = "Early Leave Min";
                colEmpCode.Header = "Code"; colEmpName.Header = "Employee"; colDept.Header = "Department"; colSubsidiary.Header = "Subsidiary"; colShift.Header = "Shift";
                colCheckIn.Header = "In"; colCheckOut.Header = "Out"; colWorkHrs.Header = "Work Hrs";
                colOTHrs.Header = "OT"; colLateMins.Header = "Late (m)"; colEarlyMins.Header = "Early (m)";
                colStatus.Header = "Status"; colMethod.Header = "Method"; colNotes.Header = "Notes";
                txtHint.Text = "💡 Select date & dept then click 'Generate'";
            }
        }
    }
}

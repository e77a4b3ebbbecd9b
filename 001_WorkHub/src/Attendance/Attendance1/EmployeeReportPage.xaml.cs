/*
 * Builds a day-by-day attendance report for one employee over a chosen date range and sends it to
 * a print preview. The constructor loads the active employees and the weekly days off, then sets
 * the language and theme. Choosing an employee, or pressing Generate, runs GenerateReport, which
 * rebuilds `_items` and the summary cards. GenerateReport reads the employee's details, public
 * holidays, approved leave, attendance rows and deduction totals. Printing reads the grid's column
 * headers and the items that GenerateReport last built, and copies them into application-wide
 * report fields before the preview window opens.
 */
using Microsoft.Win32;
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
using Work_Hub.Services;

namespace Work_Hub.Attendance.Attendance1
{
    public partial class EmployeeReportPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Language code read from App at construction: 0 selects Arabic text and right-to-left
        /// layout, and any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Employee code that GenerateReport reports on. An empty string means no employee is
        /// chosen, and GenerateReport then stops after clearing the grid and the cards.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// The grid is bound to this one collection once, in the constructor, so GenerateReport
        /// clears and refills it in place rather than replacing it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<EmpDayRecord> _items
            = new System.Collections.ObjectModel.ObservableCollection<EmpDayRecord>();

        /// <summary>
        /// Each pair holds an employee code and the display text "code - name" shown in the picker.
        /// </summary>
        private List<KeyValuePair<string, string>> _empList
            = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Days of the week, numbered as DayOfWeek numbers them (Sunday = 0), that count as
        /// weekend. Friday (5) and Saturday (6) remain in use unless LoadWeekends finds an active
        /// schedule.
        /// </summary>
        private HashSet<int> _weekendDows = new HashSet<int> { 5, 6 };
        /// <summary>
        /// Public holiday dates, expanded to one entry per day. GenerateReport refills this set on
        /// every run.
        /// </summary>
        private HashSet<DateTime> _holidays = new HashSet<DateTime>();

        /// <summary>
        /// Sets up the page in a fixed order: language, default dates, employees, weekends, texts,
        /// theme, then grid binding.
        /// </summary>
        public EmployeeReportPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If the permission gate refuses, nothing below runs: no employees or weekends are
            // loaded, the texts keep their markup defaults, and the grid is never bound.
            if (!PermissionGate.RequireReportAccess(this, "attendance", true)) return;
            // Set before any EmpDayRecord is created, so that the display properties of each
            // record use the page's language.
            EmpDayRecord.SetLanguage(_language);
            // The default range starts on the first day of the current month. For example, if
            // today is the 17th, the range runs from the 1st through the 17th.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            LoadEmployees();
            LoadWeekends();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Bound last, after the employee list and weekends are loaded. No report is generated
            // here, even though the first employee is preselected.
            dgReport.ItemsSource = _items;
        }

        /// <summary>
        /// Fills the search picker and `_empList` with active employees, ordered by code. Any
        /// database error is swallowed, which can leave the list empty or partly filled.
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                _empList.Clear();
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                // The Arabic name column is used for language 0. If that name is NULL in the
                // table, the SQL ISNULL falls back to the English name.
                string nf = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT emp_code, ISNULL(" + nf + ", full_name_en) AS ename FROM employees WHERE is_active=1 AND emp_status='Active' ORDER BY emp_code");
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    // Builds the display text, for example "E001 - Ahmed". The code also goes to
                    // the picker as the item's key.
                    string name = code + " - " + r["ename"]?.ToString()?.Trim();
                    _empList.Add(new KeyValuePair<string, string>(code, name));
                    searchEmployee.AddItem(name, code);
                }
                // Preselects the first employee so that Generate works right away, but does not
                // run the report.
                if (_empList.Count > 0) { _selectedEmpId = _empList[0].Key; txtEmployee.Text = _empList[0].Value; }
            }
            catch { }
        }

        /// <summary>
        /// Replaces the default weekend days with the flags from the first active work schedule
        /// returned. If no row comes back, or the query fails, the Friday/Saturday defaults stay.
        /// </summary>
        private void LoadWeekends()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 sunday_off,monday_off,tuesday_off,wednesday_off,thursday_off,friday_off,saturday_off FROM work_schedules WHERE is_active=1");
                if (dt.Rows.Count > 0)
                {
                    // Cleared only once a row exists. A schedule whose flags are all false or NULL
                    // therefore leaves no weekend days at all.
                    _weekendDows.Clear();
                    var r = dt.Rows[0];
                    var days = new[] { "sunday_off", "monday_off", "tuesday_off", "wednesday_off", "thursday_off", "friday_off", "saturday_off" };
                    // The column array is ordered Sunday to Saturday, so index i equals the
                    // DayOfWeek number. For example, friday_off = 1 adds 5.
                    for (int i = 0; i < 7; i++)
                        if (r[days[i]] != DBNull.Value && Convert.ToBoolean(r[days[i]])) _weekendDows.Add(i);
                }
            }
            catch { }
        }

        // ─ Employee picker (SearchControl popup)

        private void EmployeePicker_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the popup before opening the search control inside it.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }
        /// <summary>
        /// An empty code shows the placeholder text and skips the report. A non-empty code shows
        /// the chosen name and generates the report at once.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, Work_Hub.Controls.SearchItemSelectedEventArgs e)
        {
            _selectedEmpId = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —") : e.Name;
            popupEmployee.IsOpen = false;
            if (!string.IsNullOrEmpty(_selectedEmpId)) GenerateReport();
        }
        /// <summary>
        /// Closing the search without choosing anything only hides the popup and keeps the current
        /// selection.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, EventArgs e) { popupEmployee.IsOpen = false; }

        /// <summary>
        /// Clears the grid and cards, then builds one EmpDayRecord per calendar day from the start
        /// date to the end date inclusive. It then computes the summary cards and the deduction
        /// total. Any failure outside the inner try blocks ends the run and shows the exception
        /// message as a red status.
        /// </summary>
        private void GenerateReport()
        {
            _items.Clear();
            ResetCards();
            string empId = _selectedEmpId;
            if (string.IsNullOrEmpty(empId)) return;

            try
            {
                // Text that cannot be parsed falls back to one month before today for the start,
                // and to today for the end. Both values are normalised to yyyy-MM-dd before they
                // go into the SQL text.
                string dateFrom = DateTime.TryParse(dpDateFrom.Text, out var df) ? df.ToString("yyyy-MM-dd") : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                string dateTo = DateTime.TryParse(dpDateTo.Text, out var dt) ? dt.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                // If the start date is after the end date, the day loop never runs. The grid then
                // stays empty and the rate shows 0%.
                DateTime sd = DateTime.Parse(dateFrom), ed = DateTime.Parse(dateTo);
                string lng = _language == 0 ? "ar" : "en", aFld = _language == 0 ? "aname" : "ename";

                // بيانات الموظف — using DataTable
                var empDt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT e.emp_code, ISNULL(e.full_name_{lng}, e.full_name_en) AS ename,
                    ISNULL(dp.{aFld}, '') AS dname, ISNULL(ws.{aFld},'') AS sname, ISNULL(e.job_title_id,'') AS jtitle
                FROM employees e LEFT JOIN departments dp ON e.dept_id=dp.code LEFT JOIN work_shifts ws ON e.shift_id=ws.code
                WHERE e.emp_code='{empId.Replace("'", "''")}'");
                // If no employee row is found, the info cards keep the "—" values that ResetCards
                // set.
                if (empDt.Rows.Count > 0)
                {
                    var r = empDt.Rows[0];
                    txtEmpName.Text = r["ename"]?.ToString()?.Trim() ?? "—";
                    txtEmpCode.Text = r["emp_code"]?.ToString()?.Trim() ?? "—";
                    txtEmpDept.Text = r["dname"]?.ToString()?.Trim() ?? "—";
                    txtEmpShift.Text = r["sname"]?.ToString()?.Trim() ?? "—";
                    txtEmpPosition.Text = r["jtitle"]?.ToString()?.Trim() ?? "—";
                }
                txtPeriod.Text = $"{dateFrom} → {dateTo}";

                // العطل الرسمية — public holidays within the date range
                _holidays.Clear();
                try
                {
                    // Selects holidays that overlap the range, then adds every day of each
                    // holiday. Days outside the range may be added too, but the loop never asks
                    // about them.
                    var hdt = DatabaseHelper.ExecuteQuery(
                        $"SELECT start_date, end_date FROM public_holidays WHERE start_date<='{dateTo}' AND end_date>='{dateFrom}' ");
                    foreach (System.Data.DataRow hr in hdt.Rows)
                    {
                        DateTime hs2 = Convert.ToDateTime(hr["start_date"]), he2 = Convert.ToDateTime(hr["end_date"]);
                        for (var d = hs2; d <= he2; d = d.AddDays(1)) _holidays.Add(d.Date);
                    }
                }
                catch { }

                // Despite its name, this set holds the employee's leave days: approved requests,
                // or requests with a recorded actual return. A failed query leaves it empty.
                HashSet<DateTime> holidays = new HashSet<DateTime>();
                try
                {
                    var hlDt = DatabaseHelper.ExecuteQuery($@"SELECT start_date, end_date FROM leave_requests 
                        WHERE emp_id = '{empId.Replace("'", "''")}' AND start_date <= '{dateTo}' AND end_date >= '{dateFrom}'
                        AND (status = 'Approved' OR actual_return IS NOT NULL)");
                    foreach (System.Data.DataRow hr in hlDt.Rows)
                    {
                        DateTime s = Convert.ToDateTime(hr["start_date"]), e = Convert.ToDateTime(hr["end_date"]);
                        for (DateTime d = s; d <= e; d = d.AddDays(1)) holidays.Add(d.Date);
                    }
                }
                catch { }

                // سجلات الحضور — full range
                var attDt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT attendance_date, check_in, check_out, work_hours, overtime_hours,
                    late_minutes, early_leave_minutes, status, check_in_method, notes
                FROM daily_attendance WHERE emp_id='{empId.Replace("'", "''")}' AND attendance_date BETWEEN '{dateFrom}' AND '{dateTo}' ORDER BY attendance_date");
                // Indexes attendance rows by date. If one date has more than one row, the later
                // row in date order replaces the earlier one.
                var attMap = new Dictionary<DateTime, System.Data.DataRow>();
                foreach (System.Data.DataRow r in attDt.Rows) attMap[Convert.ToDateTime(r["attendance_date"]).Date] = r;

                var arD = new[] { "الأحد", "الإثنين", "الثلاثاء", "الأربعاء", "الخميس", "الجمعة", "السبت" };
                var enD = new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
                int workDays = 0;

                // Decides each day's status in priority order: an attendance row wins, then public
                // holiday, then weekend, then leave, then absent. Absent applies only to days up
                // to today. A future day with no row matches no branch and is not counted in
                // workDays.
                for (DateTime d = sd; d <= ed; d = d.AddDays(1))
                {
                    // DayOfWeek is cast to an index into the weekday name arrays, which run from
                    // Sunday at index 0.
                    var rec = new EmpDayRecord { RecordDate = d, DayName = _language == 0 ? arD[(int)d.DayOfWeek] : enD[(int)d.DayOfWeek] };
                    bool isWeekend = _weekendDows.Contains((int)d.DayOfWeek);
                    bool isHoliday = _holidays.Contains(d.Date);

                    if (attMap.ContainsKey(d.Date))
                    {
                        var r = attMap[d.Date];
                        rec.CheckIn = r["check_in"] == DBNull.Value ? null : (DateTime?)Convert.ToDateTime(r["check_in"]);
                        rec.CheckOut = r["check_out"] == DBNull.Value ? null : (DateTime?)Convert.ToDateTime(r["check_out"]);
                        rec.WorkHours = r["work_hours"] != DBNull.Value ? Convert.ToDecimal(r["work_hours"]) : 0;
                        rec.OTHours = r["overtime_hours"] != DBNull.Value ? Convert.ToDecimal(r["overtime_hours"]) : 0;
                        rec.LateMinutes = r["late_minutes"] != DBNull.Value ? Convert.ToInt32(r["late_minutes"]) : 0;
                        rec.EarlyMinutes = r["early_leave_minutes"] != DBNull.Value ? Convert.ToInt32(r["early_leave_minutes"]) : 0;
                        // A NULL status column becomes "Present". Any other text, such as "Late",
                        // is kept as stored and drives the counts below.
                        rec.Status = r["status"]?.ToString()?.Trim() ?? "Present";
                        rec.Method = r["check_in_method"]?.ToString()?.Trim() ?? "";
                        rec.Notes = r["notes"]?.ToString()?.Trim() ?? "";
                        // A day with an attendance row counts toward workDays only when it is
                        // neither a weekend nor a public holiday.
                        if (!isWeekend && !isHoliday) workDays++;
                    }
                    else if (isHoliday) { rec.Status = "Holiday"; }
                    else if (isWeekend) { rec.Status = "Weekend"; }
                    else if (holidays.Contains(d.Date)) { rec.Status = "OnLeave"; workDays++; }
                    else if (d.Date <= DateTime.Today) { rec.Status = "Absent"; workDays++; }
                    _items.Add(rec);
                }

                // ─ ملخص الحضور
                int present = _items.Count(x => x.Status == "Present" || x.Status == "HalfDay");
                int absent = _items.Count(x => x.Status == "Absent");
                int lateCount = _items.Count(x => x.Status == "Late");
                int leave = _items.Count(x => x.Status == "OnLeave");
                decimal totalHours = _items.Sum(x => x.WorkHours);
                decimal totalOT = _items.Sum(x => x.OTHours);
                int totalLate = _items.Sum(x => x.LateMinutes);
                int totalEarly = _items.Sum(x => x.EarlyMinutes);
                // The rate is (present + late) divided by workDays, as a percentage rounded to one
                // decimal. For example, 18 present and 2 late over 22 working days gives 20 / 22 ×
                // 100 = 90.9.
                decimal rate = workDays > 0 ? Math.Round((decimal)(present + lateCount) / workDays * 100, 1) : 0;

                txtPresent.Text = present.ToString();
                txtAbsent.Text = absent.ToString();
                txtLate.Text = lateCount.ToString();
                txtLeave.Text = leave.ToString();
                txtAttRate.Text = $"{rate}%";
                txtWorkHours.Text = totalHours.ToString("F1");
                txtOTHours.Text = totalOT.ToString("F1");
                txtLateMins.Text = totalLate.ToString();
                txtEarlyMins.Text = totalEarly.ToString();

                // خصومات
                int totalDeductMins = 0;
                try
                {
                    // SUM returns NULL when no rows match, so the DBNull check leaves the total
                    // unchanged. A failed query also adds nothing.
                    var ldt = DatabaseHelper.ExecuteQuery(
                        $"SELECT SUM(deduction_minutes) AS v FROM late_arrivals WHERE emp_id='{empId.Replace("'", "''")}' AND late_date BETWEEN '{dateFrom}' AND '{dateTo}'");
                    if (ldt.Rows.Count > 0 && ldt.Rows[0]["v"] != DBNull.Value)
                        totalDeductMins += Convert.ToInt32(ldt.Rows[0]["v"]);
                }
                catch { }
                try
                {
                    var eldt = DatabaseHelper.ExecuteQuery(
                        $"SELECT SUM(deduction_minutes) AS v FROM early_departures WHERE emp_id='{empId.Replace("'", "''")}' AND early_date BETWEEN '{dateFrom}' AND '{dateTo}'");
                    if (eldt.Rows.Count > 0 && eldt.Rows[0]["v"] != DBNull.Value)
                        totalDeductMins += Convert.ToInt32(eldt.Rows[0]["v"]);
                }
                catch { }
                // Only a positive total is shown as is. Zero, or a negative sum, displays as "0".
                txtDeductions.Text = totalDeductMins > 0 ? totalDeductMins.ToString() : "0";
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} يوم" : $"{_items.Count} days";
                UpdateStatus(_language == 0 ? "تم إنشاء تقرير " + txtEmpName.Text :
                             "Report generated for " + txtEmpName.Text, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Puts every info and summary card back to its empty value, so that a run that stops early
        /// does not show the previous employee's figures.
        /// </summary>
        private void ResetCards()
        {
            txtEmpName.Text = "—";
            txtEmpCode.Text = "—";
            txtEmpDept.Text = "—";
            txtEmpShift.Text = "—";
            txtEmpPosition.Text = "—";
            txtPeriod.Text = "—";
            txtPresent.Text = "0";
            txtAbsent.Text = "0";
            txtLate.Text = "0";
            txtLeave.Text = "0";
            txtAttRate.Text = "0%";
            txtWorkHours.Text = "0";
            txtOTHours.Text = "0";
            txtLateMins.Text = "0";
            txtEarlyMins.Text = "0";
            txtDeductions.Text = "0";
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        /// <summary>
        /// Copies the header texts, the summary lines and the eight printed columns of every day
        /// into the application-wide report fields. It then opens the print preview as a modal
        /// dialog. With no items, it shows a red status and stops.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The header and sub-headers reuse the on-screen labels and card values, so the
                // printout follows the current language and the last generated report.
                App.rep_hed1 = $"{txtPageTitle.Text} - {txtEmpName.Text} ({txtEmpCode.Text})";
                App.rep_sub_hed1 = $"{lblPresent.Text}: {txtPresent.Text} | {lblAbsent.Text}: {txtAbsent.Text} | {lblLate.Text}: {txtLate.Text} | {lblAttRate.Text}: {txtAttRate.Text}";
                App.rep_sub_hed2 = $"{txtPeriod.Text} | {lblWorkHours.Text}: {txtWorkHours.Text} | {lblOTHours.Text}: {txtOTHours.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets the shared width, height and header arrays before filling them, so that
                // values left over from another report do not carry into this one.
                for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 8; i++) { App.rep_cols_h[i] = 0; }

                App.doc_orin = "1";
                // Eight visible columns: seven with width 2, and the notes column with width 6.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 6;
                App.rep_cols[1] = colDate.Header?.ToString() ?? "";
                App.rep_cols[2] = colDayName.Header?.ToString() ?? "";
                // Check-in and check-out share one printed column, and their headers are joined
                // with " / ".
                App.rep_cols[3] = $"{colCheckIn.Header} / {colCheckOut.Header}";
                App.rep_cols[4] = colWorkHrs.Header?.ToString() ?? "";
                App.rep_cols[5] = colLateMins.Header?.ToString() ?? "";
                App.rep_cols[6] = colEarlyMins.Header?.ToString() ?? "";
                App.rep_cols[7] = colStatus.Header?.ToString() ?? "";
                App.rep_cols[8] = colNotes.Header?.ToString() ?? "";
                // Columns 9 to 26 get zero width, so only the first eight appear.
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every shared data array gets one more slot than there are items, and only the
                // first _items.Count slots are filled below.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n];
                App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n];
                App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n];
                App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n];
                App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n];
                App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].DateDisplay;
                    App.data2[i] = _items[i].DayName;
                    App.data3[i] = _items[i].CheckInDisplay + " / " + _items[i].CheckOutDisplay;
                    App.data4[i] = _items[i].WorkHoursDisplay;
                    App.data5[i] = _items[i].LateMinutesDisplay;
                    App.data6[i] = _items[i].EarlyMinutesDisplay;
                    App.data7[i] = _items[i].StatusDisplay;
                    App.data8[i] = _items[i].Notes;
                }

                App.ReportName = txtPageTitle.Text;
                var wnd = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                wnd.ApplyTheme(_isDarkMode)
; wnd.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ─── Help ──────────────────────────────────────────────────────────────
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var win = new Work_Hub.Windows.EmployeeReportHelpWindow(_language)
; win.ApplyTheme(_isDarkMode); win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        // ─── Window Chrome ─────────────────────────────────────────────────────
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Inside the desktop host window, the host closes the page. Otherwise, the page removes
        /// itself by clearing its parent's content.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(this) as desktop;
            if (parentWindow != null) { parentWindow.CloseCurrentPage(); return; }
            if (Parent is ContentControl parent) parent.Content = null;
        }

        /// <summary>
        /// Shows the message both as a toast and in the status bar, with a green dot for success
        /// and a red dot for failure. A failed toast is ignored, so the status bar is still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ── IThemeable ────────────────────────────────────────────────────────
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so that the popup picker and the help and preview windows opened later use
            // the same theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Replaces the page-level brush resources that the markup refers to by key, so
                // that every element using them switches theme.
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
            // Refreshes the grid so that existing rows are re-rendered with the new brushes.
            dgReport.Items.Refresh();
            searchEmployee?.ApplyTheme(isDarkMode);
        }
        /// <summary>
        /// Creates a new brush from a hex colour string on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ── Language ──────────────────────────────────────────────────────────
        private void ApplyLanguage()
        {
            // Sets every fixed label, button and column header for the language. The column
            // headers set here are also the headers that BtnPrint_Click copies into the printed
            // report.
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير حضور الموظف"; txtPageSubtitle.Text = "تقرير تفصيلي لحضور موظف محدد";
                lblGridTitle.Text = "السجل اليومي التفصيلي"; txtStatus.Text = "جاهز";
                lblEmployee.Text = "👤 الموظف:"; lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:";
                txtGenerateBtn.Text = "إنشاء التقرير"; txtPrintBtn.Text = "طباعة";
                lblInfoCode.Text = "الكود:"; lblInfoDept.Text = "القسم:"; lblInfoShift.Text = "الوردية:";
                lblInfoPosition.Text = "المنصب:"; lblInfoPeriod.Text = "الفترة:";
                lblPresent.Text = "حضور"; lblAbsent.Text = "غياب"; lblLate.Text = "تأخير"; lblLeave.Text = "إجازة";
                lblAttRate.Text = "نسبة الحضور"; lblWorkHours.Text = "ساعات العمل"; lblOTHours.Text = "إضافي";
                lblLateMins.Text = "د. تأخير"; lblEarlyMins.Text = "د. مبكر"; lblDeductions.Text = "خصم (دقائق)";
                colDate.Header = "التاريخ"; colDayName.Header = "اليوم"; colCheckIn.Header = "الحضور"; colCheckOut.Header = "الانصراف";
                colWorkHrs.Header = "ساعات"; colOTHrs.Header = "إضافي"; colLateMins.Header = "تأخير (د)"; colEarlyMins.Header = "مبكر (د)";
                colStatus.Header = "الحالة"; colMethod.Header = "الطريقة"; colNotes.Header = "ملاحظات";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employee Report"; txtPageSubtitle.Text = "Detailed employee attendance report";
                lblGridTitle.Text = "Daily Breakdown"; txtStatus.Text = "Ready";
                lblEmployee.Text = "👤 Employee:"; lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:";
                txtGenerateBtn.Text = "Generate"; txtPrintBtn.Text = "Print";
                lblInfoCode.Text = "Code:"; lblInfoDept.Text = "Dept:"; lblInfoShift.Text = "Shift:"; lblInfoPosition.Text = "Position:"; lblInfoPeriod.Text = "Period:";
                lblPresent.Text = "Present"; lblAbsent.Text = "Absent"; lblLate.Text = "Late"; lblLeave.Text = "Leave";
                lblAttRate.Text = "Rate"; lblWorkHours.Text = "Work Hrs"; lblOTHours.Text = "OT"; lblLateMins.Text = "Late Min"; lblEarlyMins.Text = "Early Min"; lblDeductions.Text = "Deduct (min)";
                colDate.Header = "Date"; colDayName.Header = "Day"; colCheckIn.Header = "In"; colCheckOut.Header = "Out";
                colWorkHrs.Header = "Hours"; colOTHrs.Header = "OT"; colLateMins.Header = "Late(m)"; colEarlyMins.Header = "Early(m)";
                colStatus.Header = "Status"; colMethod.Header = "Method"; colNotes.Header = "Notes";
            }
        }
    }
}

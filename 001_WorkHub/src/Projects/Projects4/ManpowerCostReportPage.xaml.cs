/*
 * Builds a monthly manpower cost comparison for one project. For each planned position it shows a
 * budget figure, an estimated figure from active assignments, and an actual figure from payslips
 * weighted by attendance. A change of project or month calls LoadData, which goes through a
 * single-flight loader that runs once more if another request came in during a run. LoadDataCore
 * queries the plan, the project's work locations, payslips and attendance, and turns each
 * employee's attendance into share-weighted day-equivalents. It prices these at net salary ÷ 30
 * and sums them per plan code into _allRows, which the totals, printing and CSV export then read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Attendance;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Windows;
using Work_Hub.Interfaces;
namespace Work_Hub.Projects.Projects4
{

    public partial class ManpowerCostReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic texts, the aname column and right-to-left layout; any other value
        /// selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Holds the rows of the last completed load. The grid, totals, print and export share this
        /// one list, and each load clears and refills it in place.
        /// </summary>
        private List<ManpowerCostRow> _allRows = new();
        /// <summary>
        /// Stays empty until a project item is selected; while empty, LoadDataCore returns without
        /// querying.
        /// </summary>
        private string _selectedProjectCode = "";
        /// <summary>
        /// Starts as today's year and month. CmbMonth_Changed then overwrites both from the
        /// selected item's tag.
        /// </summary>
        private int _selectedYear;
        private int _selectedMonth;

        public ManpowerCostReportPage()
        {
            InitializeComponent();
            // If report access is refused, the constructor stops here. Language, theme and both
            // combos are then never set up.
            if (!PermissionGate.RequireReportAccess(this, "projects", true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Year and month must be set before LoadMonths, which puts the year into every item
            // and uses the month for the first selection.
            _selectedYear = DateTime.Today.Year;
            _selectedMonth = DateTime.Today.Month;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Both loaders set SelectedIndex, so when the selection handlers are attached each one
            // can request a load. The single-flight loader folds overlapping requests together.
            LoadProjects();
            LoadMonths();
        }

        private void LoadProjects()
        {
            try
            {
                // The name column follows the language, and ISNULL falls back to aname where that
                // column is null. Ordering still uses the chosen column.
                string nameCol = _language == 0 ? "aname" : "ename";
                // Each item shows "code — name" and keeps the bare code in Tag, which
                // CmbProject_Changed copies into _selectedProjectCode.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, aname) AS pname FROM projects WHERE  is_deleted=0 ORDER BY {nameCol}");
                foreach (DataRow row in dt.Rows)
                    cmbProject.Items.Add(new ComboBoxItem
                    {
                        Content = $"{row["code"]} — {row["pname"]}",
                        Tag = row["code"]?.ToString() ?? ""
                    });
                // Selecting the first project starts a load without user action. With no projects,
                // nothing is selected and no load starts.
                if (cmbProject.Items.Count > 0) cmbProject.SelectedIndex = 0;
            }
            catch { }
        }

        private void LoadMonths()
        {
            // Offers the twelve months of the starting year only; there is no way to choose
            // another year.
            for (int m = 1; m <= 12; m++)
            {
                // Arabic month names come from the "ar" culture, the others from the invariant
                // culture.
                string monthName = _language == 0
                    ? new System.Globalization.CultureInfo("ar").DateTimeFormat.GetMonthName(m)
                    : System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m);
                // Tag is the year, a dash and a two-digit month (m:D2 turns 3 into "03").
                // CmbMonth_Changed splits this back into the two fields.
                cmbMonth.Items.Add(new ComboBoxItem
                {
                    Content = $"{monthName} {_selectedYear}",
                    Tag = $"{_selectedYear}-{m:D2}"
                });
            }
            // Months are 1-based and combo indexes 0-based, so month 3 selects index 2.
            cmbMonth.SelectedIndex = _selectedMonth - 1;
        }

        private void CmbProject_Changed(object s, SelectionChangedEventArgs e)
        {
            // A cleared selection (null) or a non-ComboBoxItem is ignored, and no load starts.
            if (cmbProject.SelectedItem is ComboBoxItem item)
            {
                _selectedProjectCode = item.Tag?.ToString() ?? "";
                LoadData();
            }
        }

        private void CmbMonth_Changed(object s, SelectionChangedEventArgs e)
        {
            // Splits the tag into year and month. A part that fails to parse sets its field to 0,
            // and the DateTime built from it in LoadDataCore then throws; that error ends up in
            // the status bar.
            if (cmbMonth.SelectedItem is ComboBoxItem item && item.Tag is string tag)
            {
                var parts = tag.Split('-');
                if (parts.Length == 2)
                {
                    int.TryParse(parts[0], out _selectedYear);
                    int.TryParse(parts[1], out _selectedMonth);
                }
                // Runs even if the tag does not split into two parts, and then reuses the previous
                // year and month.
                LoadData();
            }
        }

        /// <summary>
        /// An async void entry point lets event handlers start a load. Any exception that escapes
        /// the loader is dropped here, since LoadDataCore reports its own errors to the status bar.
        /// </summary>
        private async void LoadData()
        {
            try { await LoadDataAsync(); }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The running load, if any; LoadDataAsync compares against it to avoid starting a second
        /// one.
        /// </summary>
        private Task? _bgRunLoadData;
        /// <summary>
        /// Set when a load is requested during a run, so the loop makes one more pass with the
        /// latest project and month.
        /// </summary>
        private bool _bgAgainLoadData;

        private Task LoadDataAsync()
        {
            // A request during a running load returns the running task and marks a rerun. Several
            // requests during one pass fold into a single extra pass.
            if (_bgRunLoadData != null && !_bgRunLoadData.IsCompleted) { _bgAgainLoadData = true; return _bgRunLoadData; }
            return _bgRunLoadData = LoadDataLoop();
        }
        private async Task LoadDataLoop()
        {
            // The busy cursor covers every pass, and finally resets it even if a pass throws.
            Mouse.OverrideCursor = Cursors.AppStarting;
            // The flag is cleared before each pass, so only requests that arrive during that pass
            // cause another one.
            try { do { _bgAgainLoadData = false; await LoadDataCore(); } while (_bgAgainLoadData); }
            finally { Mouse.OverrideCursor = null; }
        }
        private async Task LoadDataCore()
        {
            try
            {
                // With no project, nothing is queried and the grid keeps what it showed before.
                if (string.IsNullOrEmpty(_selectedProjectCode)) return;

                // Doubles single quotes so the code can sit inside the N'...' literals of the
                // queries that follow. The plan query returns one row per position, with the count
                // and summed actual_total of its active assignments.
                string sc = _selectedProjectCode.Replace("'", "''");
                // Ensure work_locations.project_code exists so we can detect project locations
                try { DatabaseHelper.ExecuteNonQuery("IF COL_LENGTH('work_locations','project_code') IS NULL ALTER TABLE work_locations ADD project_code NVARCHAR(20) NULL;"); } catch { }

                // Plan with assignment counts
                DataTable dt = await DatabaseHelper.ExecuteQueryBg($@"SELECT p.position_code, p.position_desc, p.headcount, p.budgeted_total,
                    (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.plan_code = p.position_code AND a.is_deleted=0 AND a.status='Active') AS assigned_count,
                    (SELECT ISNULL(SUM(a.actual_total),0) FROM project_manpower_assign a WHERE a.plan_code = p.position_code AND a.is_deleted=0 AND a.status='Active') AS assigned_cost
                    FROM project_manpower_plan p WHERE p.project_code=N'{sc}' AND p.is_deleted=0 ORDER BY p.position_code");

                // Attendance day-equivalents per employee (share-weighted):
                // hours = work_hours ÷ shift hours, weighted by the project share of that day (0..1)
                var dayUnits = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                // Inclusive month bounds: day 1 up to DaysInMonth, so month 2 of a leap year ends
                // on day 29. They are formatted yyyy-MM-dd for the BETWEEN filter on
                // attendance_date.
                DateTime mStart0 = new DateTime(_selectedYear, _selectedMonth, 1);
                string mStart = mStart0.ToString("yyyy-MM-dd");
                string mEnd = new DateTime(_selectedYear, _selectedMonth, DateTime.DaysInMonth(_selectedYear, _selectedMonth)).ToString("yyyy-MM-dd");

                // Project work locations
                var projLocs = new HashSet<int>();
                // These location codes decide attendance share whenever assignment ranges and site
                // moves give no answer.
                var lt = await DatabaseHelper.ExecuteQueryBg($"SELECT code FROM work_locations WHERE project_code = N'{sc}' AND code IS NOT NULL");
                foreach (DataRow lr in lt.Rows) projLocs.Add(Convert.ToInt32(lr["code"]));

                // Returns one row per active assignment and matching payslip of the selected pay
                // year and month. An employee with no payslip gets no row and no actual cost. One
                // with two payslips in the period gets two rows, each priced with the same
                // day-equivalents.
                DataTable salDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT a.plan_code, a.emp_code, ps.net_salary
                    FROM project_manpower_assign a
                    INNER JOIN payslips ps ON a.emp_code = ps.emp_id
                    INNER JOIN pay_periods pp ON ps.pay_period_id = pp.code
                    WHERE a.project_code=N'{sc}' AND a.is_deleted=0 AND a.status='Active'
                    AND pp.pay_year={_selectedYear} AND pp.pay_month={_selectedMonth}");

                // In assignment mode, a day counts by whether the employee's assignment range
                // covers it. Otherwise asgRanges stays null and is never read.
                bool byAsg = ProjectDaySource.ByAssignment();
                AssignRanges? asgRanges = byAsg ? ProjectDaySource.Load(_selectedProjectCode) : null;

                // Reads attendance only if days can be attributed (project locations exist or
                // assignment mode is on) and payslips exist. Otherwise dayUnits stays empty and
                // every actual cost is zero.
                if ((projLocs.Count > 0 || byAsg) && salDt.Rows.Count > 0)
                {
                    // Attendance day-equivalents (share-weighted by project share of the day)
                    var monthMoves = SiteMoves.Load(new DateTime(_selectedYear, _selectedMonth, 1),
                                                    new DateTime(_selectedYear, _selectedMonth,
                                                        DateTime.DaysInMonth(_selectedYear, _selectedMonth)));
                    // shift_hours is the shift length in minutes, plus 1440 when the end is before
                    // the start, divided by 60, minus the break. For example, 22:00–06:00 gives
                    // -480 + 1440 = 960 minutes, which is 16 hours, minus a 60-minute break gives
                    // 15 hours. Rows without a matching shift get NULL here.
                    DataTable aDt = await DatabaseHelper.ExecuteQueryBg($@"SELECT da.emp_id, da.attendance_date, da.check_in, da.check_out,
                            da.check_in_location_id, da.work_hours,
                            (CASE WHEN ws.end_time >= ws.start_time
                                  THEN DATEDIFF(MINUTE, ws.start_time, ws.end_time)
                                  ELSE DATEDIFF(MINUTE, ws.start_time, ws.end_time) + 1440 END) / 60.0
                              - ISNULL(ws.break_duration_min,0) / 60.0 AS shift_hours
                        FROM daily_attendance da
                        LEFT JOIN work_shifts ws ON da.shift_id = ws.code
                        WHERE da.attendance_date BETWEEN '{mStart}' AND '{mEnd}'
                          AND da.emp_id IN (SELECT a.emp_code FROM project_manpower_assign a
                                             WHERE a.project_code=N'{sc}' AND a.is_deleted=0 AND a.status='Active')");
                    foreach (DataRow r in aDt.Rows)
                    {
                        // Days missing worked hours or a shift cannot be converted to
                        // day-equivalents and add nothing.
                        if (r["work_hours"] == DBNull.Value || r["shift_hours"] == DBNull.Value) continue;
                        double wh = Convert.ToDouble(r["work_hours"]);
                        double sh = Convert.ToDouble(r["shift_hours"]);
                        // A shift of zero length would divide by zero, so such days are skipped.
                        if (sh == 0) continue;
                        // The ID is trimmed to match the trimmed emp_code of payslip rows, and
                        // dayUnits compares keys without case.
                        string emp = r["emp_id"]?.ToString()?.Trim() ?? "";
                        DateTime dDate = Convert.ToDateTime(r["attendance_date"]);
                        int? chk = r["check_in_location_id"] != DBNull.Value ? Convert.ToInt32(r["check_in_location_id"]) : (int?)null;

                        // Share is settled in up to three steps, and the first non-null result
                        // wins. In assignment mode it is always 1 or 0, so the later steps never
                        // run.
                        double? share = byAsg ? (asgRanges!.Covers(emp, _selectedProjectCode!, dDate) ? 1.0 : 0.0) : (double?)null;
                        // Without assignment mode, a day with site moves is split into segments
                        // from check-in and check-out, and SiteMoves.Share weighs the segments
                        // whose location belongs to the project.
                        if (share == null && monthMoves.TryGetValue(SiteMoves.Key(emp, dDate), out var rows))
                        {
                            var segs = SiteMoves.BuildSegments(
                                r["check_in"] != DBNull.Value ? Convert.ToDateTime(r["check_in"]) : (DateTime?)null,
                                r["check_out"] != DBNull.Value ? Convert.ToDateTime(r["check_out"]) : (DateTime?)null,
                                null, "", rows);
                            share = SiteMoves.Share(segs, id => id != null && projLocs.Contains(id.Value));
                        }
                        // Last fallback: the whole day counts when the check-in location belongs
                        // to the project. A missing or other location counts for nothing.
                        if (share == null)
                            share = (chk != null && projLocs.Contains(chk.Value)) ? 1.0 : 0.0;

                        // Zero-share days are skipped, so employees with no project days never get
                        // a dictionary entry.
                        if (share > 0)
                        {
                            // A missing employee starts at 0. For example, 6 worked hours on an
                            // 8-hour shift at share 0.5 adds 6 ÷ 8 × 0.5 = 0.375 day-equivalents.
                            dayUnits.TryGetValue(emp, out double cur2);
                            dayUnits[emp] = cur2 + (wh / sh) * share.Value;
                        }
                    }
                }

                // Calculate actual cost per plan_code: (salary ÷ 30) × attendance day-equivalents
                var actualCostMap = new Dictionary<string, decimal>();
                // Each payslip row adds its employee's salary ÷ 30 × day-equivalents to its plan
                // code. For example, 3000 with 12.5 units gives 100 × 12.5 = 1250. The divisor
                // stays 30 whatever the month's length.
                foreach (DataRow row in salDt.Rows)
                {
                    string planCode = row["plan_code"]?.ToString() ?? "";
                    string empCode = row["emp_code"]?.ToString()?.Trim() ?? "";
                    // A null net salary counts as 0, so that row adds no cost.
                    decimal salary = row["net_salary"] != DBNull.Value ? Convert.ToDecimal(row["net_salary"]) : 0m;
                    // Employees with no counted attendance have 0 units. The double total becomes
                    // decimal for the money sums.
                    decimal units = dayUnits.TryGetValue(empCode, out double u) ? (decimal)u : 0m;
                    decimal dailyCost = salary / 30m * units;
                    actualCostMap.TryGetValue(planCode, out decimal existing);
                    actualCostMap[planCode] = existing + dailyCost;
                }

                // Refilling the same list means the grid needs the rebind done after the loop to
                // show the new rows.
                _allRows.Clear();
                // Every plan position gets a row, even with no assignments or payslips; its
                // missing figures come out as 0.
                foreach (DataRow row in dt.Rows)
                {
                    string planCode = row["position_code"]?.ToString() ?? "";
                    // The budget is budgeted_total × headcount, so 2000 × 3 gives 6000. A null
                    // headcount makes Convert.ToInt32 throw, and the catch below then shows the
                    // message.
                    int hc = Convert.ToInt32(row["headcount"]);
                    decimal budgetCost = (row["budgeted_total"] != DBNull.Value ? Convert.ToDecimal(row["budgeted_total"]) : 0m) * hc;
                    // The assigned cost is the summed actual_total of active assignments; the
                    // query already turns an empty sum into 0.
                    decimal assignedCost = row["assigned_cost"] != DBNull.Value ? Convert.ToDecimal(row["assigned_cost"]) : 0m;
                    // Plan codes with no payslip rows get an actual cost of 0.
                    decimal actualCost = actualCostMap.ContainsKey(planCode) ? actualCostMap[planCode] : 0m;

                    // A positive var_budget_assigned means assignments cost less than budget. A
                    // positive var_assigned_actual means the actual cost came in below the
                    // estimate.
                    _allRows.Add(new ManpowerCostRow
                    {
                        plan_code = planCode,
                        position_desc = row["position_desc"]?.ToString()?.Trim() ?? "",
                        headcount = hc,
                        assigned_count = Convert.ToInt32(row["assigned_count"]),
                        budget_cost = budgetCost,
                        assigned_cost = assignedCost,
                        actual_cost = actualCost,
                        var_budget_assigned = budgetCost - assignedCost,
                        var_assigned_actual = assignedCost - actualCost
                    });
                }

                // Setting null first makes the grid rebind. Assigning the same list instance again
                // would not refresh it.
                dgMain.ItemsSource = null;
                dgMain.ItemsSource = _allRows;
                UpdateStats();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} وظيفة" : $"Loaded {_allRows.Count} positions", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateStats()
        {
            // Variances are taken from the totals, which gives the same result as adding up the
            // row variances.
            decimal totalBudget = _allRows.Sum(r => r.budget_cost);
            decimal totalAssigned = _allRows.Sum(r => r.assigned_cost);
            decimal totalActual = _allRows.Sum(r => r.actual_cost);
            decimal varBudgAssigned = totalBudget - totalAssigned;
            decimal varAssignedActual = totalAssigned - totalActual;

            // N0 rounds to whole numbers with the current culture's group separators, the same as
            // the printed cells.
            txtStat0.Text = totalBudget.ToString("N0");
            txtStat1.Text = totalAssigned.ToString("N0");
            txtStat2.Text = totalActual.ToString("N0");
            txtStat3.Text = varBudgAssigned.ToString("N0");
            txtStat4.Text = varAssignedActual.ToString("N0");

            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} وظيفة" : $"{_allRows.Count} positions";
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Prints nothing when the last load gave no rows, or when no load has finished
                // yet.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The preview window reads titles, column settings and data from static App
                // fields, so all of them must be filled before it opens.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text}";
                App.rep_sub_hed2 = $"{lblStat3.Text}: {txtStat3.Text} | {lblStat4.Text}: {txtStat4.Text}";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Sets fixed values in every column slot array, so settings left there by another
                // report are overwritten. Only slots 1 to 8 get widths below.
                for (int i = 1; i <= 8; i++) { App.rep_cols_w[i] = 0; App.rep_cols_h[i] = 0; }
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                App.doc_orin = "2";
                // The description column gets width 8, and the seven numeric columns get 3 each.
                App.rep_cols_w[1] = 8; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3;

                // Headings come from the grid columns, so the printout follows the language set by
                // ApplyLanguage.
                App.rep_cols[1] = colDesc.Header?.ToString() ?? "";
                App.rep_cols[2] = colHC.Header?.ToString() ?? "";
                App.rep_cols[3] = colAssigned.Header?.ToString() ?? "";
                App.rep_cols[4] = colBudgetCost.Header?.ToString() ?? "";
                App.rep_cols[5] = colAssignedCost.Header?.ToString() ?? "";
                App.rep_cols[6] = colActualCost.Header?.ToString() ?? "";
                App.rep_cols[7] = colVar1.Header?.ToString() ?? "";
                App.rep_cols[8] = colVar2.Header?.ToString() ?? "";

                // Each array has one element more than the row count, and the last one stays null.
                // The data, signature and last arrays are all replaced so no values from an
                // earlier report remain.
                int n = _allRows.Count + 1;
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
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n];
                App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n];
                App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];

                // Only data1 to data8 are filled, in the same column order as the headings above.
                for (int i = 0; i < _allRows.Count; i++)
                {
                    App.data1[i] = _allRows[i].position_desc;
                    App.data2[i] = _allRows[i].headcount.ToString();
                    App.data3[i] = _allRows[i].assigned_count.ToString();
                    App.data4[i] = _allRows[i].budget_cost.ToString("N0");
                    App.data5[i] = _allRows[i].assigned_cost.ToString("N0");
                    App.data6[i] = _allRows[i].actual_cost.ToString("N0");
                    App.data7[i] = _allRows[i].var_budget_assigned.ToString("N0");
                    App.data8[i] = _allRows[i].var_assigned_actual.ToString("N0");
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes.
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Exports nothing when the last load gave no rows.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                var lines = new System.Text.StringBuilder();
                // The header row is English whatever the UI language.
                lines.AppendLine("Position,Headcount,Assigned,Budget,Assigned Cost,Actual,Var1,Var2");
                foreach (var r in _allRows)
                    lines.AppendLine($"\"{DatabaseHelper.SafeString(r.position_desc)}\",{r.headcount},{r.assigned_count},{r.budget_cost},{r.assigned_cost},{r.actual_cost},{r.var_budget_assigned},{r.var_assigned_actual}");

                // The name carries the project code, year and two-digit month, and the file goes
                // to the Desktop. WriteAllText replaces any existing file of the same name.
                string fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"ManpowerCostReport_{_selectedProjectCode}_{_selectedYear}{_selectedMonth:D2}.csv");
                // Encoding.UTF8 makes WriteAllText write a byte order mark before the text.
                System.IO.File.WriteAllText(fileName, lines.ToString(), System.Text.Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + fileName : "✅ Exported: " + fileName, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Refresh goes through the same single-flight loader, so clicking during a load only
        /// queues one rerun.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the current language and theme and is owned by the hosting
            // window.
            var helpWin = new ManpowerCostHelpWindow(_language);
            helpWin.ApplyTheme(_isDarkMode);
            helpWin.Owner = Window.GetWindow(this);
            helpWin.ShowDialog();
        }

        /// <summary>
        /// Only hides the control; its rows and selections stay for when it is shown again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Closes through the desktop host when the page sits in one. Otherwise it clears the
            // parent ContentControl, if there is one.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and indicator still update. The indicator
        /// is green for ok and red otherwise.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the named brushes in the page's resource dictionary for the chosen mode, then
        /// refreshes the grid items so the rows are regenerated. The constructor calls it, and it
        /// is also public through IThemeable.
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
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#312E81");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The filter card's background is set directly, besides the resource brushes.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex string on each call.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction and every visible text for the language. The constructor runs it
        /// first, and print later copies the column headers it sets.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير تكاليف العمالة";
                txtPageSubtitle.Text = "مقارنة: التكلفة التقديرية ← المقدّرة (بالتعيين) ← الفعلية (بالحضور)";
                lblProject.Text = "🏗️ المشروع:"; lblMonth.Text = "📅 الشهر:";
                txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblStat0.Text = "التكلفة التقديرية"; lblStat1.Text = "التكلفة المقدّرة"; lblStat2.Text = "التكلفة الفعلية";
                lblStat3.Text = "فرق (تقديري-مقدّر)"; lblStat4.Text = "فرق (مقدّر-فعلي)";
                lblGridTitle.Text = "مقارنة التكاليف حسب الوظيفة";
                colDesc.Header = "الوظيفة"; colHC.Header = "العدد"; colAssigned.Header = "معيّن";
                colBudgetCost.Header = "التقديري"; colAssignedCost.Header = "المقدّر"; colActualCost.Header = "الفعلي";
                colVar1.Header = "فرق1"; colVar2.Header = "فرق2";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 تقديري = الميزانية | مقدّر = رواتب الموظفين المعيّنين | فعلي = (الراتب÷30) × أيام-الحضور-المعادلة في مواقع المشروع (بالساعات حسب الوردية)";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Manpower Cost Report";
                txtPageSubtitle.Text = "Compare: Budget → Estimated (by assignment) → Actual (by payroll)";
                lblProject.Text = "🏗️ Project:"; lblMonth.Text = "📅 Month:";
                txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblStat0.Text = "Budget Cost"; lblStat1.Text = "Estimated Cost"; lblStat2.Text = "Actual Cost";
                lblStat3.Text = "Var (Budget-Est)"; lblStat4.Text = "Var (Est-Actual)";
                lblGridTitle.Text = "Cost Comparison by Position";
                colDesc.Header = "Position"; colHC.Header = "HC"; colAssigned.Header = "Asgn";
                colBudgetCost.Header = "Budget"; colAssignedCost.Header = "Estimated"; colActualCost.Header = "Actual";
                colVar1.Header = "Var1"; colVar2.Header = "Var2";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 Budget = planned cost | Estimated = assigned employees' salaries | Actual = (salary/30) × attendance day-equivalents at project locations (hours ÷ shift hours)";
            }
        }
    }
}

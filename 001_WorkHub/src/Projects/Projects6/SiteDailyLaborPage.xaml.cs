/*
 * Records, lists, edits, soft-deletes and prints daily site labor entries stored in the
 * site_daily_labor table. The constructor checks access, then fills the lookup lists, applies
 * language and theme, binds the grid to _items, sets a default 30-day filter, loads data and
 * resets the form. Loads go through a latest-wins loop that refills _items and then the dashboard
 * totals. Selecting a grid row copies it into the form and sets _editId, and that value decides
 * whether Save runs an UPDATE or an INSERT. Print copies the loaded rows into shared App report
 * fields before opening the preview window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Controls;
using Work_Hub.Tools;
using Work_Hub.Windows;
using Media = System.Windows.Media;

namespace Work_Hub.Projects.Projects6
{
    public partial class SiteDailyLaborPage : UserControl, IThemeable
    {
        #region Constants
        /// <summary>
        /// Every query on this page uses this table, as do code generation and sync tracking.
        /// </summary>
        private const string TABLE_NAME = "site_daily_labor";
        /// <summary>
        /// Feature key that PermissionGate and FeatureGate check, always with the "projects"
        /// module, for access, add, edit and delete rights.
        /// </summary>
        private const string FEATURE = "site_management";
        #endregion

        #region Fields
        /// <summary>
        /// Read from App once, in the constructor. A value of 0 selects Arabic text, Arabic name
        /// columns and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or when construction throws, so each
        /// tracking call checks it for null first.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Task of the load loop that is running now. LoadDataAsync uses it to tell whether a load
        /// is still in progress.
        /// </summary>
        private System.Threading.Tasks.Task? _bgRunLoadData;
        /// <summary>
        /// Set when a reload is asked for during a running load. The loop clears it before each
        /// pass and runs another pass if it was set again.
        /// </summary>
        private bool _bgAgainLoadData;
        /// <summary>
        /// Backing collection for the grid. It is cleared and refilled on every load, and both the
        /// dashboard and Print read from it.
        /// </summary>
        private readonly ObservableCollection<DailyLaborItem> _items = new ObservableCollection<DailyLaborItem>();
        /// <summary>
        /// Code of the record loaded into the form, or empty for a new record. Save uses it to
        /// choose UPDATE or INSERT, and Delete does nothing while it is empty.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Kept as a field because the employee picker is a search popup plus a text box, not a
        /// combo with a SelectedValue.
        /// </summary>
        private string _selectedEmpCode = "";
        /// <summary>
        /// Maps each employee code to its "code - name" text. LoadCombos fills it, and SetEmployee
        /// uses it to show a name for a stored code.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> _empNames =
            new System.Collections.Generic.Dictionary<string, string>();
        #endregion

        #region Constructor
        public SiteDailyLaborPage()
        {
            InitializeComponent();
            // When access is refused, the constructor returns here and skips lookups, grid binding
            // and loading.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied on Loaded, once the buttons exist in the visual tree.
            Loaded += (_, __) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Passes the language to DailyLaborItem before any item is created.
            DailyLaborItem.SetLanguage(_language);

            // A failure here only leaves sync tracking off; saving and loading still work without
            // it.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            // Must run before ApplyLanguage, which calls SetEmployee and needs _empNames already
            // filled to show a name.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Bound before loading, so rows added to _items appear in the grid as they arrive.
            dgData.ItemsSource = _items;

            // The default range runs from 30 days ago to today. LoadDataCore parses these texts
            // back with DateTime.TryParse.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // LoadData is async void and is not awaited, so the form reset on the next line runs
            // while the load may still be pending.
            LoadData();
            // Null sender and arguments are fine here, because the handler reads neither.
            BtnNew_Click(null!, null!);
        }
        #endregion

        #region Load Combos
        private void LoadCombos()
        {
            // Name column for projects and measurement units; employee queries use their own
            // full_name columns.
            string nameCol = _language == 0 ? "aname" : "ename";

            try
            {
                // Projects
                var prjList = new System.Collections.Generic.List<KeyValuePair<string, string>>();
                // ISNULL falls back to the English name when the chosen-language name is null. The
                // key is the trimmed code and the text is "code - name", newest codes first.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    prjList.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", $"{r["code"]?.ToString()?.Trim()} - {r["pname"]?.ToString()?.Trim()}"));
                // Each combo gets its own list instance, because the filter combo needs an extra
                // leading entry.
                cmbProject.ItemsSource = new System.Collections.Generic.List<KeyValuePair<string, string>>(prjList);
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";

                // The empty-key "All" entry is recognised in LoadDataCore as meaning no project
                // condition.
                var filterList = new System.Collections.Generic.List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                filterList.AddRange(prjList);
                cmbFilterProject.ItemsSource = filterList;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            // Employees
            try
            {
                // Each lookup has its own try, so one failed query leaves the other lists loaded.
                string nc = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT emp_code, ISNULL({nc}, full_name_en) AS ename
FROM employees WHERE is_active=1 ORDER BY emp_code");
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                // Clears both the control and the name map, so reloading does not duplicate
                // entries.
                searchEmployee.Clear();
                _empNames.Clear();
                // The empty code stands for "no employee", and SetEmployee displays it as None.
                searchEmployee.AddItem(_language == 0 ? "— بدون —" : "— None —", "");
                foreach (DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    string display = code + " - " + r["ename"]?.ToString()?.Trim();
                    // Uses the indexer, so a repeated code overwrites the earlier entry instead of
                    // throwing.
                    _empNames[code] = display;
                    searchEmployee.AddItem(display, code);
                }
            }
            catch { }
            // Outside the try, so the picker text is refreshed even when the employee query fails.
            SetEmployee(_selectedEmpCode);

            // Supervisors (project engineers)
            try
            {
                string empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Supervisors are active employees with an active, undeleted project_engineers
                // row. Codes are trimmed on both sides of the join, so padding differences still
                // match.
                var dt3 = DatabaseHelper.ExecuteQuery(
                    $@"
SELECT e.emp_code, ISNULL(e.{empNameCol}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // The leading empty-key entry makes index 0 mean "no supervisor", which the reset
                // selects.
                var supList = new System.Collections.Generic.List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —")
                };
                foreach (DataRow r in dt3.Rows)
                    supList.Add(new KeyValuePair<string, string>(r["emp_code"]?.ToString()?.Trim() ?? "", $"{r["emp_code"]?.ToString()?.Trim()} - {r["ename"]?.ToString()?.Trim()}"));
                cmbSupervisor.ItemsSource = new System.Collections.Generic.List<KeyValuePair<string, string>>(supList);
                cmbSupervisor.DisplayMemberPath = "Value";
                cmbSupervisor.SelectedValuePath = "Key";
                cmbSupervisor.SelectedIndex = 0;
            }
            catch { }

            // Measurement units
            try
            {
                var utList = new System.Collections.Generic.List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —")
                };
                // Units are ordered by sort_order and show only the name, without the code.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS uname FROM measurement_units WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order").Rows)
                    utList.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["uname"]?.ToString()?.Trim() ?? ""));
                cmbUnit.ItemsSource = utList;
                cmbUnit.DisplayMemberPath = "Value";
                cmbUnit.SelectedValuePath = "Key";
                cmbUnit.SelectedIndex = 0;
            }
            catch { }
        }
        #endregion

        #region Employee Picker
        /// <summary>
        /// A null code becomes empty and shows None. A known code shows its "code - name" text. An
        /// unknown code, such as an inactive employee on an old record, shows the raw code.
        /// </summary>
        private void SetEmployee(string code)
        {
            _selectedEmpCode = code ?? "";
            if (string.IsNullOrEmpty(_selectedEmpCode))
                txtEmployee.Text = _language == 0 ? "— بدون —" : "— None —";
            else
                txtEmployee.Text = _empNames.TryGetValue(_selectedEmpCode, out var n) && !string.IsNullOrEmpty(n) ? n : _selectedEmpCode;
        }

        /// <summary>
        /// Opens the popup and then starts the search control inside it.
        /// </summary>
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>
        /// A null code from the search is treated as no employee.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }

        /// <summary>
        /// Closes the popup without changing the chosen employee.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, System.EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }
        #endregion

        #region Load Data
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Fire-and-forget wrapper for the constructor and event handlers. LoadDataCore reports its
        /// own errors, and anything else escaping is swallowed here.
        /// </summary>
        private async void LoadData()
        {
            try { await LoadDataAsync(); }
            catch (Exception) { }
        }

        // latest-wins: a reload requested while one is running is folded into a single rerun
        private System.Threading.Tasks.Task LoadDataAsync()
        {
            // While a load runs, the request is only flagged, and the caller gets the running
            // task, which will include the extra pass.
            if (_bgRunLoadData != null && !_bgRunLoadData.IsCompleted)
            {
                _bgAgainLoadData = true;
                return _bgRunLoadData;
            }
            // Stores the new loop task so later calls can see that it is running.
            return _bgRunLoadData = LoadDataLoop();
        }

        /// <summary>
        /// If three reloads are asked for during one pass, the flag is simply set three times, so
        /// just one extra pass follows.
        /// </summary>
        private async System.Threading.Tasks.Task LoadDataLoop()
        {
            // The busy cursor is cleared in finally, even if a pass throws.
            Mouse.OverrideCursor = Cursors.AppStarting;
            try
            {
                do
                {
                    _bgAgainLoadData = false;
                    await LoadDataCore();
                } while (_bgAgainLoadData);
            }
            finally { Mouse.OverrideCursor = null; }
        }

        /// <summary>
        /// The grid is emptied first, so a failed query leaves an empty grid and an error in the
        /// status bar.
        /// </summary>
        private async System.Threading.Tasks.Task LoadDataCore()
        {
            _items.Clear();
            try
            {
                string pName = _language == 0 ? "aname" : "ename";
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // An empty value, from the "All" entry or no selection, adds no project condition.
                string filterProject = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                string where = "WHERE l.is_deleted=0";
                if (!string.IsNullOrEmpty(filterProject))
                    where += $" AND LTRIM(RTRIM(l.project_code)) = N'{DatabaseHelper.SafeString(filterProject)}'";
                // A date text that does not parse drops that bound. Both bounds are inclusive and
                // formatted as yyyy-MM-dd.
                if (DateTime.TryParse(dpFrom.Text, out var f))
                    where += $" AND l.entry_date >= '{f:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out var t))
                    where += $" AND l.entry_date <= '{t:yyyy-MM-dd}'";

                // The LEFT JOINs keep labor rows whose project, employee, supervisor or unit no
                // longer matches, and their names come back as empty text. Rows are ordered newest
                // date first, then by Id descending.
                var dr = Work_Hub.Data.DatabaseHelper.ExecuteQueryBg($@"
SELECT l.*, ISNULL(p.{pName}, p.ename) AS prj_name,
       ISNULL(e.{nameCol}, e.full_name_en) AS emp_name,
       ISNULL(sv.{nameCol}, sv.full_name_en) AS sup_name,
       ISNULL(u.{pName}, u.ename) AS unit_name
FROM {TABLE_NAME} l
LEFT JOIN projects p ON LTRIM(RTRIM(l.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(l.emp_code)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN employees sv ON LTRIM(RTRIM(l.supervisor)) = LTRIM(RTRIM(sv.emp_code))
LEFT JOIN measurement_units u ON LTRIM(RTRIM(l.unit_code)) = LTRIM(RTRIM(u.code))
{where} ORDER BY l.entry_date DESC, l.Id DESC");
                // The background query task is awaited here, and its rows are added on the
                // continuation.
                foreach (DataRow r in (await dr).Rows)
                {
                    // Null columns become empty strings or 0, except EntryDate, which stays null
                    // so the date can show as blank.
                    _items.Add(new DailyLaborItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        EntryDate = r["entry_date"] == DBNull.Value ? null : Convert.ToDateTime(r["entry_date"]),
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        ReportCode = r["report_code"]?.ToString()?.Trim() ?? "",
                        EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "",
                        EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                        LaborCategory = r["labor_category"]?.ToString()?.Trim() ?? "",
                        Trade = r["trade"]?.ToString()?.Trim() ?? "",
                        Supervisor = r["supervisor"]?.ToString()?.Trim() ?? "",
                        SupervisorName = r["sup_name"]?.ToString()?.Trim() ?? "",
                        WorkersCount = r["workers_count"] != DBNull.Value ? Convert.ToInt32(r["workers_count"]) : 0,
                        RegularHours = r["regular_hours"] != DBNull.Value ? Convert.ToDecimal(r["regular_hours"]) : 0,
                        OvertimeHours = r["overtime_hours"] != DBNull.Value ? Convert.ToDecimal(r["overtime_hours"]) : 0,
                        HourlyRate = r["hourly_rate"] != DBNull.Value ? Convert.ToDecimal(r["hourly_rate"]) : 0,
                        DailyCost = r["daily_cost"] != DBNull.Value ? Convert.ToDecimal(r["daily_cost"]) : 0,
                        ActivityCode = r["activity_code"]?.ToString()?.Trim() ?? "",
                        QtyDone = r["qty_done"] != DBNull.Value ? Convert.ToDecimal(r["qty_done"]) : 0,
                        UnitCode = r["unit_code"]?.ToString()?.Trim() ?? "",
                        UnitName = r["unit_name"]?.ToString()?.Trim() ?? "",
                        Productivity = r["productivity"] != DBNull.Value ? Convert.ToDecimal(r["productivity"]) : 0,
                        Notes = r["notes"]?.ToString()?.Trim() ?? "",
                        IsDeleted = DatabaseHelper.ToBool(r["is_deleted"], false)
                    });
                }
                // Totals are computed once, after every row is added.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} سجل" : $"{_items.Count} records";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        #region Dashboard
        /// <summary>
        /// Total hours is regular plus overtime, with no 1.5 weighting. The Count check avoids
        /// calling Average on an empty sequence, which would throw. For example, productivities 2
        /// and 4 give "3.00".
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtTotalWorkers.Text = _items.Sum(x => x.WorkersCount).ToString("N0");
            txtTotalHours.Text = _items.Sum(x => x.RegularHours + x.OvertimeHours).ToString("N1");
            txtTotalCost.Text = _items.Sum(x => x.DailyCost).ToString("N2");
            txtAvgProductivity.Text = _items.Count > 0 ? _items.Average(x => x.Productivity).ToString("N2") : "0";
        }
        #endregion

        #region Auto calc
        /// <summary>
        /// Empty, null or unparsable text becomes 0, parsed with the current culture.
        /// </summary>
        private static decimal Num(string? t) => decimal.TryParse((t ?? "").Trim(), out var v) ? v : 0;
        private static int NumI(string? t) => int.TryParse((t ?? "").Trim(), out var v) ? v : 0;

        /// <summary>
        /// Handles text changes in the amount boxes. The null checks cover events that fire during
        /// InitializeComponent, before later controls are assigned. Example: 8 regular hours, 2
        /// overtime, rate 10 and 5 workers give (8 + 2 × 1.5) × 10 × 5 = 550.00, and a quantity of
        /// 50 over 10 total hours gives 5.000.
        /// </summary>
        private void Amount_Changed(object s, TextChangedEventArgs e)
        {
            if (txtDailyCost == null || txtProductivity == null) return;
            try
            {
                decimal reg = Num(txtRegHours?.Text), ot = Num(txtOtHours?.Text), rate = Num(txtRate?.Text);
                int workers = NumI(txtWorkers?.Text);
                decimal cost = (reg + ot * 1.5m) * rate * workers;
                txtDailyCost.Text = cost.ToString("N2");

                decimal totalHrs = reg + ot;
                decimal qty = Num(txtQtyDone?.Text);
                // With zero total hours, productivity is shown as 0 instead of dividing by zero.
                txtProductivity.Text = (totalHrs > 0 ? qty / totalHrs : 0m).ToString("N3");
            }
            catch { }
        }
        #endregion

        #region Save / New / Delete
        /// <summary>
        /// The edit or add right is checked depending on whether a record is loaded, and
        /// FeatureGate is consulted only for new records.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool isEdit = !string.IsNullOrEmpty(_editId);
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE)
                       : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out string _elMsg)) { msgs.Show(_elMsg); return; }
            try
            {
                string prj = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // A project is required; the reset clears it, so a new record cannot be saved
                // until one is chosen.
                if (string.IsNullOrEmpty(prj)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

                string empCode = _selectedEmpCode.Trim();
                string sup = cmbSupervisor.SelectedValue?.ToString()?.Trim() ?? "";
                string unit = cmbUnit.SelectedValue?.ToString()?.Trim() ?? "";
                int workers = NumI(txtWorkers.Text);
                decimal rh = Num(txtRegHours.Text), ot = Num(txtOtHours.Text), rate = Num(txtRate.Text);
                // Cost and productivity are recomputed from the inputs with the same formula as
                // Amount_Changed; the displayed cost and productivity texts are never read.
                decimal cost = (rh + ot * 1.5m) * rate * workers;
                decimal qty = Num(txtQtyDone.Text);
                decimal totalHrs = rh + ot;
                decimal prod = totalHrs > 0 ? qty / totalHrs : 0;
                // The SafeString-wrapped text goes into the SQL, while the sync objects below get
                // the plain trimmed text.
                string category = DatabaseHelper.SafeString(txtCategory.Text?.Trim() ?? "");
                string trade = DatabaseHelper.SafeString(txtTrade.Text?.Trim() ?? "");
                string activity = DatabaseHelper.SafeString(txtActivity.Text?.Trim() ?? "");
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                // An unparsable date is written as SQL NULL.
                string datePart = DateTime.TryParse(dpDate.Text, out var ed) ? $"'{ed:yyyy-MM-dd}'" : "NULL";

                if (isEdit)
                {
                    // Decimals are formatted with InvariantCulture, so the SQL always gets '.' as
                    // the decimal separator whatever the UI culture. The row is matched by its
                    // code.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET entry_date={datePart}, project_code=N'{DatabaseHelper.SafeString(prj)}',
                        emp_code=N'{DatabaseHelper.SafeString(empCode)}', labor_category=N'{category}', trade=N'{trade}',
                        supervisor=N'{DatabaseHelper.SafeString(sup)}', workers_count={workers},
                        regular_hours={rh.ToString(System.Globalization.CultureInfo.InvariantCulture)}, overtime_hours={ot.ToString(System.Globalization.CultureInfo.InvariantCulture)}, hourly_rate={rate.ToString(System.Globalization.CultureInfo.InvariantCulture)}, daily_cost={cost.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        activity_code=N'{activity}', qty_done={qty.ToString(System.Globalization.CultureInfo.InvariantCulture)}, unit_code=N'{DatabaseHelper.SafeString(unit)}',
                        productivity={prod.ToString(System.Globalization.CultureInfo.InvariantCulture)}, notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // When sync is on, the update is recorded with the values just written.
                    if (_syncService != null)
                    { var old = new { code = _editId, project_code = prj, emp_code = empCode, labor_category = txtCategory.Text?.Trim() ?? "", trade = txtTrade.Text?.Trim() ?? "", supervisor = sup, workers_count = workers, regular_hours = rh, overtime_hours = ot, hourly_rate = rate, daily_cost = cost, activity_code = txtActivity.Text?.Trim() ?? "", qty_done = qty, unit_code = unit, productivity = prod, notes = txtNotes.Text?.Trim() ?? "" };
                      _syncService.TrackUpdate(TABLE_NAME, 0, old, old); }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The helper is given the DL- prefix and the INSERT that uses @code. Its
                    // returned code is shown in the status bar and tracked. report_code is
                    // inserted empty.
                    string cd = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "DL-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, entry_date, project_code, report_code, emp_code, labor_category, trade, supervisor,
                         workers_count, regular_hours, overtime_hours, hourly_rate, daily_cost, activity_code,
                         qty_done, unit_code, productivity, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {datePart}, N'{DatabaseHelper.SafeString(prj)}', N'', N'{DatabaseHelper.SafeString(empCode)}', N'{category}', N'{trade}', N'{DatabaseHelper.SafeString(sup)}',
                         {workers}, {rh.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {ot.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {rate.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {cost.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{activity}',
                         {qty.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{DatabaseHelper.SafeString(unit)}', {prod.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{notes}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    { var nw = new { code = cd, project_code = prj, emp_code = empCode, labor_category = txtCategory.Text?.Trim() ?? "", trade = txtTrade.Text?.Trim() ?? "", supervisor = sup, workers_count = workers, regular_hours = rh, overtime_hours = ot, hourly_rate = rate, daily_cost = cost, activity_code = txtActivity.Text?.Trim() ?? "", qty_done = qty, unit_code = unit, productivity = prod, notes = txtNotes.Text?.Trim() ?? "", is_deleted = false };
                      _syncService.TrackInsert(TABLE_NAME, 0, nw); }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + cd : "✅ Saved: " + cd, true);
                }
                // The reload is not awaited, so the form is cleared right away.
                LoadData(); BtnNew_Click(null!, null!);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Setting the amount texts fires Amount_Changed, and the explicit cost and productivity
        /// texts set afterwards give the final display. Clearing _editId makes the next Save an
        /// insert.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            cmbProject.SelectedIndex = -1;
            SetEmployee("");
            // The Count checks cover a lookup query that failed and left its combo empty.
            if (cmbSupervisor.Items.Count > 0) cmbSupervisor.SelectedIndex = 0;
            if (cmbUnit.Items.Count > 0) cmbUnit.SelectedIndex = 0;
            txtCategory.Text = ""; txtTrade.Text = ""; txtActivity.Text = ""; txtNotes.Text = "";
            txtWorkers.Text = "0"; txtRegHours.Text = "0"; txtOtHours.Text = "0"; txtRate.Text = "0"; txtQtyDone.Text = "0";
            txtDailyCost.Text = "0.00"; txtProductivity.Text = "0.000";
            dpDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            cmbProject.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Does nothing until a row has been selected.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا السجل؟" : "Delete this record?")) return;
            try
            {
                // Soft delete. LoadDataCore filters on is_deleted=0, so the row drops out of the
                // grid on reload.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                { var old = new { code = _editId, is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, old, old); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null!, null!);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// When _items is cleared during a reload, selection becomes null and the pattern match
        /// skips, so the form keeps its values.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is DailyLaborItem item)
            {
                _editId = item.Code; txtCode.Text = item.Code;
                cmbProject.SelectedValue = item.ProjectCode;
                SetEmployee(item.EmpCode ?? "");
                cmbSupervisor.SelectedValue = item.Supervisor;
                cmbUnit.SelectedValue = item.UnitCode;
                txtCategory.Text = item.LaborCategory;
                txtTrade.Text = item.Trade;
                txtActivity.Text = item.ActivityCode;
                txtNotes.Text = item.Notes;
                txtWorkers.Text = item.WorkersCount.ToString();
                // Setting these texts fires Amount_Changed, but the stored cost and productivity
                // set just after overwrite what it computed.
                txtRegHours.Text = item.RegularHours.ToString("F2");
                txtOtHours.Text = item.OvertimeHours.ToString("F2");
                txtRate.Text = item.HourlyRate.ToString("F2");
                txtQtyDone.Text = item.QtyDone.ToString("F3");
                txtDailyCost.Text = item.DailyCost.ToString("N2");
                txtProductivity.Text = item.Productivity.ToString("N3");
                // A null date gives an empty text, which Save turns into SQL NULL.
                dpDate.Text = item.EntryDate?.ToString("yyyy-MM-dd") ?? "";
            }
        }
        #endregion

        #region Print

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing an empty list only shows a status message.
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }
                // The report header is passed through static App fields that the preview window
                // reads.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblTotalWorkers.Text}: {txtTotalWorkers.Text} | {lblTotalCost.Text}: {txtTotalCost.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Shared layout arrays are reset before setting this report's values, so settings
                // left by another report do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int col = 0; col <= 20; col++) { App.ssrep_cols_w[col] = 0; App.ssrep_cols_h[col] = -30; App.srep_cols[col] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Width weights for the nine printed columns, in the same order as the headers
                // below.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5;
                App.rep_cols_w[4] = 6; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 3;
                App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 3;
                // Headers come from the grid columns, so they follow the current language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colCategory.Header?.ToString() ?? "";
                App.rep_cols[5] = colWorkers.Header?.ToString() ?? "";
                App.rep_cols[6] = colRegHours.Header?.ToString() ?? "";
                App.rep_cols[7] = colOtHours.Header?.ToString() ?? "";
                App.rep_cols[8] = colDailyCost.Header?.ToString() ?? "";
                App.rep_cols[9] = colQty.Header?.ToString() ?? "";
                // Each array holds one slot more than the row count, and the last slot is left
                // null.
                int n = _items.Count + 1;
                // All shared data, signature and last-row arrays are reallocated, but only data1
                // to data9 are filled below.
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n];
                App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n];
                App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n];
                App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n];
                App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n];
                App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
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
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];
                // Rows are copied in grid order, using the same display texts the item exposes.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].DateDisplay;
                    App.data3[i] = _items[i].ProjectName;
                    App.data4[i] = _items[i].CategoryTradeDisplay;
                    App.data5[i] = _items[i].WorkersCount.ToString();
                    App.data6[i] = _items[i].RegularHours.ToString("N2");
                    App.data7[i] = _items[i].OvertimeHours.ToString("N2");
                    App.data8[i] = _items[i].DailyCost.ToString("N2");
                    App.data9[i] = _items[i].QtyUnitDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview is closed.
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Navigation
        /// <summary>
        /// Only hides the page, so its state is kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, "SiteDailyLaborPage", _language);

        /// <summary>
        /// Inside the desktop window, that window closes the page; otherwise the page detaches
        /// itself from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// A failing toast is swallowed, so the status text and indicator are still updated. The
        /// indicator gets one fill for success and another for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new Media.SolidColorBrush(
                (Media.Color)Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the page's resource brushes by key for either mode, then refreshes the grid
        /// rows and re-themes the employee search control.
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
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Media.Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Media.Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Media.Brushes.White;
            dgData.Items.Refresh();
            searchEmployee?.ApplyTheme(isDarkMode);
        }
        /// <summary>
        /// Creates a new brush on every call.
        /// </summary>
        private Media.SolidColorBrush TB(string hex) => new Media.SolidColorBrush((Media.Color)Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// The column headers and the total-workers and total-cost labels set here also become the
        /// printed report headers and subheader.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "العمالة اليومية"; txtPageSubtitle.Text = "تسجيل العمالة اليومية والساعات والتكلفة والإنتاجية";
                lblGridTitle.Text = "سجلات العمالة اليومية"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 السجل:"; lblProject.Text = "📁 المشروع *:"; lblDate.Text = "📅 التاريخ:"; lblEmployee.Text = "👤 الموظف:";
                lblCategory.Text = "🏷\uFE0F الفئة:"; lblTrade.Text = "🔧 المهنة:"; lblSupervisor.Text = "👨\u200D💼 المشرف:";
                lblWorkers.Text = "👷 العمال:"; lblRegHours.Text = "⏱\uFE0F ساعات عادية:"; lblOtHours.Text = "⏰ ساعات إضافية:";
                lblRate.Text = "💰 سعر الساعة:"; lblDailyCost.Text = "🧾 التكلفة اليومية:"; lblQtyDone.Text = "📦 الكمية المنفذة:";
                lblUnit.Text = "📏 الوحدة:"; lblProductivity.Text = "📈 الإنتاجية:"; lblActivity.Text = "🧩 النشاط:"; lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد السجلات"; lblTotalWorkers.Text = "إجمالي العمال"; lblTotalHours.Text = "إجمالي الساعات";
                lblTotalCost.Text = "إجمالي التكلفة"; lblAvgProductivity.Text = "متوسط الإنتاجية";
                colCode.Header = "السجل"; colDate.Header = "التاريخ"; colProject.Header = "المشروع"; colCategory.Header = "الفئة / المهنة";
                colWorkers.Header = "العمال"; colRegHours.Header = "ساعات عادية"; colOtHours.Header = "ساعات إضافية";
                colDailyCost.Header = "التكلفة اليومية"; colQty.Header = "الكمية المنفذة";
                txtHint.Text = "💡 التكلفة اليومية تُحسب تلقائياً: (عادية + إضافية × 1.5) × سعر الساعة × عدد العمال";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Site Daily Labor"; txtPageSubtitle.Text = "Daily manpower log with hours, cost and productivity";
                lblGridTitle.Text = "Daily Labor Records"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Record:"; lblProject.Text = "📁 Project *:"; lblDate.Text = "📅 Date:"; lblEmployee.Text = "👤 Employee:";
                lblCategory.Text = "🏷\uFE0F Category:"; lblTrade.Text = "🔧 Trade:"; lblSupervisor.Text = "👨\u200D💼 Supervisor:";
                lblWorkers.Text = "👷 Workers:"; lblRegHours.Text = "⏱\uFE0F Regular Hrs:"; lblOtHours.Text = "⏰ Overtime Hrs:";
                lblRate.Text = "💰 Hourly Rate:"; lblDailyCost.Text = "🧾 Daily Cost:"; lblQtyDone.Text = "📦 Qty Done:";
                lblUnit.Text = "📏 Unit:"; lblProductivity.Text = "📈 Productivity:"; lblActivity.Text = "🧩 Activity:"; lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Records"; lblTotalWorkers.Text = "Total Workers"; lblTotalHours.Text = "Total Hours";
                lblTotalCost.Text = "Total Cost"; lblAvgProductivity.Text = "Avg Productivity";
                colCode.Header = "Record"; colDate.Header = "Date"; colProject.Header = "Project"; colCategory.Header = "Category / Trade";
                colWorkers.Header = "Workers"; colRegHours.Header = "Regular Hrs"; colOtHours.Header = "Overtime Hrs";
                colDailyCost.Header = "Daily Cost"; colQty.Header = "Qty Done";
                txtHint.Text = "💡 Daily cost is auto-calculated: (regular + overtime × 1.5) × hourly rate × workers";
            }

            // Re-shows the employee text, because the None label depends on the language.
            if (searchEmployee != null) searchEmployee.Language = _language;
            SetEmployee(_selectedEmpCode);
        }
        #endregion
    }
}

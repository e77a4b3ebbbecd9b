/*
 * Shows and maintains site daily reports stored in site_daily_reports, with a form for one report
 * and a filtered grid of many. The constructor checks screen access and fills the project,
 * engineer, weather and status combos. It then loads the grid for the last 30 days and resets the
 * form to a new report. Choosing a grid row copies that report into the form and sets _editId,
 * which makes Save run an UPDATE instead of an INSERT and lets Delete and Attachments act on that
 * report. After each save or delete the grid is reloaded and the form cleared, and each write is
 * also passed to SyncService when one was created. Printing copies the loaded rows into shared App
 * report fields and opens a print preview.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Services;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects6
{
    /// <summary>
    /// التقرير اليومي للموقع.
    /// </summary>
    public partial class SiteDailyReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table used by every query here, by the sequential code generator and by the sync
        /// tracking calls.
        /// </summary>
        private const string TABLE_NAME = "site_daily_reports";
        /// <summary>
        /// Feature key passed, together with the "projects" module, to PermissionGate, FeatureGate
        /// and the attachments window.
        /// </summary>
        private const string FEATURE = "site_management";

        /// <summary>
        /// 0 selects Arabic texts, right-to-left layout and the Arabic name columns; any other
        /// value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or the constructor throws; each write checks for
        /// null before tracking, so the page still works without sync.
        /// </summary>
        private Services.SyncService _syncService;
        /// <summary>
        /// Grid source, cleared and refilled by LoadData and also read by the dashboard counters
        /// and by printing.
        /// </summary>
        private readonly ObservableCollection<DailyReportItem> _items = new();
        /// <summary>
        /// Code of the report being edited; an empty string means the form holds a new, unsaved
        /// report, which decides the save mode and makes Delete do nothing.
        /// </summary>
        private string _editId = "";

        public SiteDailyReportPage()
        {
            InitializeComponent();
            // When access is denied the constructor returns here, so no combos, data or theme are
            // loaded and the page stays empty.
            if (!Services.PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied each time the page raises Loaded, once its buttons
            // are in the visual tree.
            this.Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            DailyReportItem.SetLanguage(_language);

            // Any error while creating the sync service is ignored, leaving _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }

            // Combos must be filled before LoadData reads cmbFilterProject and before BtnNew_Click
            // resets the form combos; ApplyLanguage also sets the grid headers that printing
            // reuses.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;

            // Default filter covers the 30 days before today through today, written as yyyy-MM-dd
            // so DateTime.TryParse in LoadData reads them back.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            LoadData();
            // Called with null arguments only to put the form into the new-report state.
            BtnNew_Click(null, null);
        }

        // ==================== Combos ====================
        private void LoadCombos()
        {
            // Picks the Arabic or English name column; the queries use ISNULL to fall back to
            // ename when the chosen column is null.
            string nameCol = _language == 0 ? "aname" : "ename";

            try
            {
                // One list of projects feeds both the form combo and the filter combo.
                var prjList = new List<KeyValuePair<string, string>>();
                var prjTable = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                foreach (DataRow row in prjTable.Rows)
                    prjList.Add(new KeyValuePair<string, string>(row["code"]?.ToString()?.Trim() ?? "", $"{row["code"]?.ToString()?.Trim()} - {row["pname"]?.ToString()?.Trim()}"));

                // The form combo gets its own copy, while the filter list below adds a leading
                // entry ahead of the same projects.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(prjList);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";

                // The empty key of this first entry means LoadData applies no project filter.
                var filterList = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                filterList.AddRange(prjList);
                cmbFilterProject.ItemsSource = filterList;
                cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            try
            {
                string empCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only active, non-deleted project_engineers rows joined to active employees are
                // listed, with employee codes compared after trimming spaces on both sides.
                var empTable = DatabaseHelper.ExecuteQuery(@"
SELECT e.emp_code, ISNULL(e." + empCol + @", e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // The empty key of the "None" entry is what gets saved as site_engineer when no
                // engineer is chosen.
                var empList = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow row in empTable.Rows) empList.Add(new KeyValuePair<string, string>(row["emp_code"]?.ToString()?.Trim() ?? "", $"{row["emp_code"]?.ToString()?.Trim()} - {row["ename"]?.ToString()?.Trim()}"));
                cmbEngineer.ItemsSource = empList; cmbEngineer.DisplayMemberPath = "Value"; cmbEngineer.SelectedValuePath = "Key"; cmbEngineer.SelectedIndex = 0;
            }
            catch { }

            try
            {
                // Only active, non-deleted weather types are listed, in sort_order order.
                var wTable = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS wname FROM site_weather_types WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order");
                var wList = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow row in wTable.Rows) wList.Add(new KeyValuePair<string, string>(row["code"]?.ToString()?.Trim() ?? "", row["wname"]?.ToString()?.Trim() ?? ""));
                cmbWeather.ItemsSource = wList; cmbWeather.DisplayMemberPath = "Value"; cmbWeather.SelectedValuePath = "Key"; cmbWeather.SelectedIndex = 0;
            }
            catch { }

            // Status entries are built in code, so this combo is filled even when every query
            // above fails.
            BuildStatusCombo();
        }

        private void BuildStatusCombo()
        {
            // Keys are the values stored in report_status and counted by the dashboard; only the
            // display text changes with the language.
            var list = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Draft",    _language == 0 ? "مسودة"  : "Draft"),
                new KeyValuePair<string, string>("Submitted",_language == 0 ? "مرفوع" : "Submitted"),
                new KeyValuePair<string, string>("Approved", _language == 0 ? "معتمد" : "Approved"),
            };
            cmbStatus.ItemsSource = list; cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key"; cmbStatus.SelectedIndex = 0;
        }

        // ==================== Data ====================
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds _items from the database using the filter combo and the two date boxes, then
        /// refreshes the counters; any query error is shown in the status bar.
        /// </summary>
        private void LoadData()
        {
            // Cleared before the try, so after a failed query the grid stays empty rather than
            // showing the previous rows.
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string empCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // An empty selection or the "All" entry gives an empty string, meaning every
                // project.
                string filterPrj = (cmbFilterProject.SelectedValue as string)?.Trim() ?? "";
                string whereClause = "WHERE r.is_deleted=0";
                // Project codes are compared after trimming both sides, matching how the combo
                // keys were trimmed.
                if (!string.IsNullOrEmpty(filterPrj)) whereClause += " AND LTRIM(RTRIM(r.project_code)) = N'" + DatabaseHelper.SafeString(filterPrj) + "'";
                // A date box that does not parse adds no bound, so that side of the range is open;
                // both bounds are inclusive, and with an empty From and a valid To only reports up
                // to To are shown.
                if (DateTime.TryParse(dpFrom.Text, out DateTime fromDate)) whereClause += $" AND r.report_date >= '{fromDate:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out DateTime toDate)) whereClause += $" AND r.report_date <= '{toDate:yyyy-MM-dd}'";

                // LEFT JOINs keep reports whose project, engineer or weather code has no match,
                // leaving that name empty; rows are ordered newest date first, then higher Id
                // first within a day.
                var query = $@"
SELECT r.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(e.{empCol}, e.full_name_en) AS eng_name,
       ISNULL(w.{nameCol}, w.ename) AS weather_name
FROM {TABLE_NAME} r
LEFT JOIN projects p ON LTRIM(RTRIM(r.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON r.site_engineer = e.emp_code
LEFT JOIN site_weather_types w ON LTRIM(RTRIM(r.weather_code)) = LTRIM(RTRIM(w.code))
{whereClause} ORDER BY r.report_date DESC, r.Id DESC";
                var table = DatabaseHelper.ExecuteQuery(query);

                foreach (DataRow row in table.Rows)
                {
                    // Null numeric columns become 0 and a null report_date stays null, so the form
                    // later shows an empty date for it.
                    _items.Add(new DailyReportItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        ReportDate = row["report_date"] != DBNull.Value ? Convert.ToDateTime(row["report_date"]) : null,
                        ProjectCode = row["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = row["prj_name"]?.ToString()?.Trim() ?? "",
                        EngineerCode = row["site_engineer"]?.ToString()?.Trim() ?? "",
                        EngineerName = row["eng_name"]?.ToString()?.Trim() ?? "",
                        WeatherCode = row["weather_code"]?.ToString()?.Trim() ?? "",
                        WeatherName = row["weather_name"]?.ToString()?.Trim() ?? "",
                        Temperature = row["temperature"] != DBNull.Value ? Convert.ToDecimal(row["temperature"]) : 0,
                        WorksDone = row["works_done"]?.ToString()?.Trim() ?? "",
                        WorksPlanned = row["works_planned"]?.ToString()?.Trim() ?? "",
                        WorkersCount = row["workers_count"] != DBNull.Value ? Convert.ToInt32(row["workers_count"]) : 0,
                        EquipmentCount = row["equipment_count"] != DBNull.Value ? Convert.ToInt32(row["equipment_count"]) : 0,
                        MaterialsReceived = row["materials_received"]?.ToString()?.Trim() ?? "",
                        Obstacles = row["obstacles"]?.ToString()?.Trim() ?? "",
                        ConsultantNotes = row["consultant_notes"]?.ToString()?.Trim() ?? "",
                        SafetyIncidents = row["safety_incidents"]?.ToString()?.Trim() ?? "",
                        DailyProgressPct = row["daily_progress_pct"] != DBNull.Value ? Convert.ToDecimal(row["daily_progress_pct"]) : 0,
                        Status = row["report_status"]?.ToString()?.Trim() ?? "Draft"
                    });
                }

                // Counters are computed only after all rows have been added.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} تقرير" : $"{_items.Count} reports";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the five dashboard counters from the rows currently in _items, not from the whole
        /// table.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            // Averages are rounded to a whole number with Math.Round, which rounds halves to even:
            // workers 10 and 15 average 12.5 and show 12. With no rows "0" is shown, since Average
            // throws on an empty sequence.
            txtAvgWorkers.Text = _items.Count > 0 ? Math.Round(_items.Average(x => (double)x.WorkersCount)).ToString("F0") : "0";
            txtAvgEquip.Text = _items.Count > 0 ? Math.Round(_items.Average(x => (double)x.EquipmentCount)).ToString("F0") : "0";
            txtDraft.Text = _items.Count(x => x.Status == "Draft").ToString();
            // A report counts as having obstacles when its Obstacles text is not blank.
            txtWithObstacles.Text = _items.Count(x => !string.IsNullOrWhiteSpace(x.Obstacles)).ToString();
        }

        /// <summary>
        /// Turns blank or unparsable text into 0 using the current culture; " 12.5 " gives 12.5 and
        /// "abc" gives 0. NumI does the same for whole numbers.
        /// </summary>
        private static decimal Num(string t) => decimal.TryParse((t ?? "").Trim(), out decimal v) ? v : 0m;
        private static int NumI(string t) => int.TryParse((t ?? "").Trim(), out int v) ? v : 0;

        // ==================== CRUD ====================
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // The mode comes only from _editId, which is set by selecting a grid row and cleared
            // by BtnNew_Click.
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Editing requires the edit permission and adding requires the add permission; without
            // it nothing is written.
            if (isEdit ? !Services.PermissionGate.CanEditScreen("projects", FEATURE) : !Services.PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // FeatureGate is checked only for new reports and its own message is shown as given.
            if (!isEdit && !Services.FeatureGate.CanPerformAction(FEATURE, _language, out string limMsg)) { msgs.Show(limMsg); return; }

            try
            {
                string prjCode = (cmbProject.SelectedValue as string)?.Trim() ?? "";
                // The project is the only required field; every other input has a default.
                if (string.IsNullOrEmpty(prjCode)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

                string engCode = (cmbEngineer.SelectedValue as string)?.Trim() ?? "";
                string wcode = (cmbWeather.SelectedValue as string)?.Trim() ?? "";
                // Falls back to "Draft" when no status is selected.
                string status = (cmbStatus.SelectedValue as string)?.Trim() ?? "Draft";
                // Invalid numbers are saved as 0 without warning.
                decimal temp = Num(txtTemp.Text), progress = Num(txtProgress.Text);
                int workers = NumI(txtWorkers.Text), equip = NumI(txtEquip.Text);

                string done = txtWorksDone.Text?.Trim() ?? "";
                string planned = txtWorksPlanned.Text?.Trim() ?? "";
                string mats = txtMaterials.Text?.Trim() ?? "";
                string obst = txtObstacles.Text?.Trim() ?? "";
                string cons = txtConsultant.Text?.Trim() ?? "";
                string safety = txtSafety.Text?.Trim() ?? "";

                // A parsed date is written as a quoted yyyy-MM-dd literal and an unparsable one as
                // SQL NULL; reportDate carries the same choice into the sync payload.
                string dateVal = DateTime.TryParse(dpDate.Text, out DateTime dt) ? $"'{dt:yyyy-MM-dd}'" : "NULL";
                // dt is only used when the date parsed, since dateVal is "NULL" otherwise.
                DateTime? reportDate = dateVal == "NULL" ? null : dt;

                if (isEdit)
                {
                    // Decimals are formatted with the invariant culture so the SQL text always
                    // uses "." as the decimal point, e.g. 31.5 rather than 31,5; the row is
                    // matched by its code, not its Id.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET report_date={dateVal}, project_code=N'{DatabaseHelper.SafeString(prjCode)}',
                        site_engineer=N'{DatabaseHelper.SafeString(engCode)}', weather_code=N'{DatabaseHelper.SafeString(wcode)}', temperature={temp.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        works_done=N'{DatabaseHelper.SafeString(done)}', works_planned=N'{DatabaseHelper.SafeString(planned)}',
                        workers_count={workers}, equipment_count={equip},
                        materials_received=N'{DatabaseHelper.SafeString(mats)}', obstacles=N'{DatabaseHelper.SafeString(obst)}',
                        consultant_notes=N'{DatabaseHelper.SafeString(cons)}', safety_incidents=N'{DatabaseHelper.SafeString(safety)}',
                        daily_progress_pct={progress.ToString(System.Globalization.CultureInfo.InvariantCulture)}, report_status=N'{DatabaseHelper.SafeString(status)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // Tracking runs only after the UPDATE returns; if it throws, the catch shows
                    // the error and nothing is tracked.
                    if (_syncService != null)
                        _syncService.TrackUpdate(TABLE_NAME, 0, new
                        {
                            code = _editId,
                            report_date = reportDate,
                            project_code = prjCode,
                            site_engineer = engCode,
                            weather_code = wcode,
                            temperature = temp,
                            works_done = done,
                            works_planned = planned,
                            workers_count = workers,
                            equipment_count = equip,
                            materials_received = mats,
                            obstacles = obst,
                            consultant_notes = cons,
                            safety_incidents = safety,
                            daily_progress_pct = progress,
                            report_status = status
                        }, new
                        {
                            code = _editId,
                            report_date = reportDate,
                            project_code = prjCode,
                            site_engineer = engCode,
                            weather_code = wcode,
                            temperature = temp,
                            works_done = done,
                            works_planned = planned,
                            workers_count = workers,
                            equipment_count = equip,
                            materials_received = mats,
                            obstacles = obst,
                            consultant_notes = cons,
                            safety_incidents = safety,
                            daily_progress_pct = progress,
                            report_status = status
                        });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The INSERT holds an @code placeholder that GenerateSequentialCode fills with
                    // a new "DR-" code, and the code it returns is used for sync and the status
                    // message.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "DR-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, report_date, project_code, site_engineer, weather_code, temperature, works_done, works_planned,
                         workers_count, equipment_count, materials_received, obstacles, consultant_notes, safety_incidents,
                         daily_progress_pct, report_status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {dateVal}, N'{DatabaseHelper.SafeString(prjCode)}', N'{DatabaseHelper.SafeString(engCode)}', N'{DatabaseHelper.SafeString(wcode)}', {temp.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{DatabaseHelper.SafeString(done)}', N'{DatabaseHelper.SafeString(planned)}',
                         {workers}, {equip}, N'{DatabaseHelper.SafeString(mats)}', N'{DatabaseHelper.SafeString(obst)}', N'{DatabaseHelper.SafeString(cons)}', N'{DatabaseHelper.SafeString(safety)}',
                         {progress.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{DatabaseHelper.SafeString(status)}', N'', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // The new report is tracked with its generated code and is_deleted set to
                    // false.
                    if (_syncService != null)
                        _syncService.TrackInsert(TABLE_NAME, 0, new
                        {
                            code = newCode,
                            report_date = reportDate,
                            project_code = prjCode,
                            site_engineer = engCode,
                            weather_code = wcode,
                            temperature = temp,
                            works_done = done,
                            works_planned = planned,
                            workers_count = workers,
                            equipment_count = equip,
                            materials_received = mats,
                            obstacles = obst,
                            consultant_notes = cons,
                            safety_incidents = safety,
                            daily_progress_pct = progress,
                            report_status = status,
                            is_deleted = false
                        });
                    UpdateStatus(_language == 0 ? $"✅ تم الحفظ: {newCode}" : $"✅ Saved: {newCode}", true);
                }
                // Clearing the form after a save means the next save inserts a new report unless a
                // row is chosen again.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Clearing _editId makes the next save an insert, and the code box shows a placeholder
        /// until the database assigns a code.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = ""; txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // The project is left unselected so the user must pick one, while the other combos go
            // back to their first entry, such as "None" or "Draft", when they have items.
            cmbProject.SelectedIndex = -1;
            if (cmbEngineer.Items.Count > 0) cmbEngineer.SelectedIndex = 0;
            if (cmbWeather.Items.Count > 0) cmbWeather.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtTemp.Text = "0"; txtWorkers.Text = "0"; txtEquip.Text = "0"; txtProgress.Text = "0";
            txtWorksDone.Text = ""; txtWorksPlanned.Text = ""; txtMaterials.Text = "";
            txtObstacles.Text = ""; txtConsultant.Text = ""; txtSafety.Text = "";
            // The report date defaults to today.
            dpDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            cmbProject.Focus();
        }

        /// <summary>
        /// Attachments are keyed by _editId, which is an empty string while the form holds an
        /// unsaved report.
        /// </summary>
        private void BtnAttach_Click(object s, RoutedEventArgs e)
            => AttachmentsWindow.ShowFor(this, "DailyReport", _editId, "", _language, _isDarkMode, "projects", FEATURE);

        /// <summary>
        /// Marks the selected report as deleted after a permission check and a confirmation, then
        /// reloads and clears the form.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no report selected the button does nothing and shows no message.
            if (_editId == "") return;
            if (!Services.PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا التقرير؟" : "Delete this report?")) return;
            try
            {
                // A soft delete: the row stays in the table with is_deleted=1, and LoadData's
                // filter hides it from then on.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                    _syncService.TrackUpdate(TABLE_NAME, 0, new { code = _editId, is_deleted = true }, new { code = _editId, is_deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the chosen row into the form and sets _editId, so a following save updates this
        /// report and Delete and Attachments act on it.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is DailyReportItem i)
            {
                _editId = i.Code; txtCode.Text = i.Code;
                cmbProject.SelectedValue = i.ProjectCode;
                cmbEngineer.SelectedValue = i.EngineerCode;
                cmbWeather.SelectedValue = i.WeatherCode;
                cmbStatus.SelectedValue = i.Status;
                // Shown with one decimal, e.g. 31.27 shows as 31.3, so saving again stores the
                // rounded value.
                txtTemp.Text = i.Temperature.ToString("F1");
                txtWorkers.Text = i.WorkersCount.ToString();
                txtEquip.Text = i.EquipmentCount.ToString();
                txtProgress.Text = i.DailyProgressPct.ToString("F1");
                txtWorksDone.Text = i.WorksDone;
                txtWorksPlanned.Text = i.WorksPlanned;
                txtMaterials.Text = i.MaterialsReceived;
                txtObstacles.Text = i.Obstacles;
                txtConsultant.Text = i.ConsultantNotes;
                txtSafety.Text = i.SafetyIncidents;
                // A report without a date shows an empty box, which saves back as NULL.
                dpDate.Text = i.ReportDate?.ToString("yyyy-MM-dd") ?? "";
            }
        }

        /// <summary>
        /// Fills the shared App report fields from the rows in _items and opens a modal print
        /// preview.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Nothing is printed when the grid is empty.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // Title and subtitle are taken from the page texts, so they follow the current
                // language and counters.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblAvgWorkers.Text}: {txtAvgWorkers.Text} | {lblAvgEquip.Text}: {txtAvgEquip.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Column widths, heights and labels are reset to fixed values first, so values
                // left in these shared arrays by an earlier print do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                // Width values for report columns 1 to 9, one for each header set below.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5;
                App.rep_cols_w[4] = 4; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 7; App.rep_cols_w[9] = 3;

                // Headers come from the grid columns, which ApplyLanguage has already set in the
                // current language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? ""; App.rep_cols[4] = colEngineer.Header?.ToString() ?? "";
                App.rep_cols[5] = colWeather.Header?.ToString() ?? ""; App.rep_cols[6] = colWorkers.Header?.ToString() ?? "";
                App.rep_cols[7] = colEquip.Header?.ToString() ?? ""; App.rep_cols[8] = colWorks.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";

                // Every data array gets one slot more than the number of rows, and the extra slot
                // stays null; arrays from data10 up, the signature arrays and the datalast arrays
                // are allocated but not filled here.
                int cnt = _items.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt];
                App.data4 = new string[cnt]; App.data5 = new string[cnt]; App.data6 = new string[cnt];
                App.data7 = new string[cnt]; App.data8 = new string[cnt]; App.data9 = new string[cnt];
                App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
                App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt];
                App.data16 = new string[cnt]; App.data17 = new string[cnt]; App.data18 = new string[cnt];
                App.data19 = new string[cnt]; App.data20 = new string[cnt]; App.data21 = new string[cnt];
                App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
                App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt];
                App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt];
                App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt]; App.datasignature9 = new string[cnt];
                App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt];
                App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt];
                App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt];
                App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
                App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];

                // Only data1 to data9 are filled, in the same order as the headers: code, date,
                // project, engineer, weather, workers, equipment, works done and status.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].DateDisplay; App.data3[i] = _items[i].ProjectName;
                    App.data4[i] = _items[i].EngineerName; App.data5[i] = _items[i].WeatherName; App.data6[i] = _items[i].WorkersCount.ToString();
                    App.data7[i] = _items[i].EquipmentCount.ToString(); App.data8[i] = _items[i].WorksDone; App.data9[i] = _items[i].StatusDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview opens modally with the page's current theme.
                var ps = new PrintPreviewWindow("Store_code", txtPageTitle.Text); ps.ApplyTheme(_isDarkMode); ps.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its form, filter and loaded rows stay as they were.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, nameof(SiteDailyReportPage), _language);
        /// <summary>
        /// Asks the hosting desktop window to close the current page, or else detaches the page
        /// from a parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this) as desktop;
            if (win != null) win.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows a message as a toast and in the status bar, with a green or red indicator
        /// depending on ok.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // Toast errors are ignored so the status text and indicator below are still updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ==================== Theme ====================
        public void ApplyTheme(bool isDarkMode)
        {
            // Swaps the brushes stored in this page's own Resources under fixed keys, so elements
            // that look up those keys get the dark or light colors.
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
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // The grid is refreshed so its rows are redrawn with the new brushes.
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Builds a new brush from a hex color string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ==================== Language ====================
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "التقرير اليومي للموقع";
                txtPageSubtitle.Text = "تسجيل يومي لأعمال الموقع والعمالة والمعدات والعوائق";
                lblGridTitle.Text = "التقارير اليومية"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 التقرير:"; lblProject.Text = "📁 المشروع *:"; lblDate.Text = "📅 التاريخ:";
                lblEngineer.Text = "👨‍💼 مهندس الموقع:"; lblWeather.Text = "🌤️ الطقس:"; lblTemp.Text = "🌡️ الحرارة:";
                lblWorkers.Text = "👷 العمال:"; lblEquip.Text = "🚜 المعدات:"; lblProgress.Text = "📈 الإنجاز %:"; lblStatus.Text = "🚦 الحالة:";
                lblWorksDone.Text = "✅ الأعمال المنجزة:"; lblWorksPlanned.Text = "📅 المخطط غداً:"; lblMaterials.Text = "📦 المواد:";
                lblObstacles.Text = "⛔ العوائق:"; lblConsultant.Text = "📝 الاستشاري:"; lblSafety.Text = "🦺 السلامة:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد التقارير"; lblAvgWorkers.Text = "متوسط العمالة"; lblAvgEquip.Text = "متوسط المعدات";
                lblDraft.Text = "مسودة"; lblWithObstacles.Text = "أيام بها عوائق";
                // Grid headers set here are also copied into the printed report by BtnPrint_Click.
                colCode.Header = "التقرير"; colDate.Header = "التاريخ"; colProject.Header = "المشروع"; colEngineer.Header = "المهندس";
                colWeather.Header = "الطقس"; colWorkers.Header = "العمال"; colEquip.Header = "المعدات"; colWorks.Header = "الأعمال المنجزة"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 التقرير اليومي هو الأساس — منه تُبنى تكاليف العمالة والمعدات ومؤشرات الموقع";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Site Daily Report";
                txtPageSubtitle.Text = "Daily log of site works, manpower, equipment and obstacles";
                lblGridTitle.Text = "Daily Reports"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Report:"; lblProject.Text = "📁 Project *:"; lblDate.Text = "📅 Date:";
                lblEngineer.Text = "👨‍💼 Site Engineer:"; lblWeather.Text = "🌤️ Weather:"; lblTemp.Text = "🌡️ Temp:";
                lblWorkers.Text = "👷 Workers:"; lblEquip.Text = "🚜 Equipment:"; lblProgress.Text = "📈 Progress %:"; lblStatus.Text = "🚦 Status:";
                lblWorksDone.Text = "✅ Works Done:"; lblWorksPlanned.Text = "📅 Planned Tomorrow:"; lblMaterials.Text = "📦 Materials:";
                lblObstacles.Text = "⛔ Obstacles:"; lblConsultant.Text = "📝 Consultant:"; lblSafety.Text = "🦺 Safety:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Reports"; lblAvgWorkers.Text = "Avg Manpower"; lblAvgEquip.Text = "Avg Equipment";
                lblDraft.Text = "Draft"; lblWithObstacles.Text = "Days w/ Obstacles";
                colCode.Header = "Report"; colDate.Header = "Date"; colProject.Header = "Project"; colEngineer.Header = "Engineer";
                colWeather.Header = "Weather"; colWorkers.Header = "Workers"; colEquip.Header = "Equipment"; colWorks.Header = "Works Done"; colStatus.Header = "Status";
                txtHint.Text = "💡 The daily report is the foundation — manpower/equipment costs and site KPIs are built from it";
            }
        }
    }
}

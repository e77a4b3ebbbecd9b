/*
 * Lists, adds, edits, soft-deletes and prints project schedule milestones in a WPF page, reading
 * and writing the schedule_milestones table with SQL text built in code. The constructor fills the
 * lookup combos first, then sets a default planned-date window from 30 days ago to 365 days ahead,
 * loads matching rows into the grid collection and clears the form. The _editId field ties the
 * steps together: selecting a grid row sets it so Save updates that record, while New, Save and
 * Delete clear it so the next Save inserts. When a sync service exists, each write is also
 * reported to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects7
{
    public partial class ScheduleMilestonesPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Table name shared by every query, the soft delete and each sync call.
        /// </summary>
        private const string TABLE_NAME = "schedule_milestones";
        /// <summary>
        /// Feature key passed to every permission and feature-limit check on this page.
        /// </summary>
        private const string FEATURE = "planning";
        /// <summary>
        /// Value 0 selects the Arabic texts and name columns, with right-to-left layout; any other
        /// value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound to the grid in the constructor; LoadData clears and refills it in place, so the
        /// binding stays the same and the dashboard and print read from it.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<MilestoneItem> _items
            = new System.Collections.ObjectModel.ObservableCollection<MilestoneItem>();
        /// <summary>
        /// Code of the record in the form; empty means Save inserts a new row, non-empty means Save
        /// updates the row with this code.
        /// </summary>
        private string _editId = "";
        private SyncService _syncService;

        public ScheduleMilestonesPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so no combos, data, date handlers
            // or defaults are set up.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied on Loaded, after the visual tree exists.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Runs before LoadData creates any MilestoneItem.
            MilestoneItem.SetLanguage(_language);

            // Any failure leaves _syncService null, and every later write checks for null and
            // skips tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Combos are filled before LoadData because the filter combo's selected value decides
            // the project condition.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            dgData.ItemsSource = _items;
            // The filter dates are set before LoadData so the first load already uses this window.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.AddDays(365).ToString("yyyy-MM-dd");

            // The last argument makes the handler run even when an inner element has already
            // marked TextChanged as handled, so typing or picking a date always recomputes the
            // deviation.
            dpPlannedDate.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(Dates_Changed), true);
            dpActualDate.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(Dates_Changed), true);

            LoadData();
            // Resets the form to a new record; it needs the responsible and status combos already
            // filled.
            BtnNew_Click(null, null);
        }

        #region Combos

        /// <summary>
        /// Fills the project, filter-project and responsible combos from the database, then the
        /// fixed status list. Each query sits in its own try, so a failure leaves only that combo
        /// empty.
        /// </summary>
        private void LoadCombos()
        {
            // ISNULL falls back to the English name when the chosen-language name is null.
            string nameCol = _language == 0 ? "aname" : "ename";

            try
            {
                var projects = new List<KeyValuePair<string, string>>();
                var dtP = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                foreach (DataRow row in dtP.Rows)
                    projects.Add(new KeyValuePair<string, string>(row["code"]?.ToString()?.Trim() ?? "",
                        row["code"]?.ToString()?.Trim() + " - " + row["pname"]?.ToString()?.Trim()));
                // A separate list, so the "All" entry added below only appears in the filter
                // combo.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(projects);
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";

                // The empty key means "no project filter" to LoadData.
                var projectFilter = new List<KeyValuePair<string, string>>
                    { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                projectFilter.AddRange(projects);
                cmbFilterProject.ItemsSource = projectFilter;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            // المسؤول — مهندسو المشاريع
            try
            {
                string fullCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only active, non-deleted engineers who match an active employee are listed;
                // codes are trimmed on both sides so padding in either table does not stop a
                // match.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{fullCol}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // The empty "None" key is saved as an empty responsible code.
                var resp = new List<KeyValuePair<string, string>>
                    { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow row in dt.Rows)
                    resp.Add(new KeyValuePair<string, string>(row["emp_code"]?.ToString()?.Trim() ?? "",
                        row["emp_code"]?.ToString()?.Trim() + " - " + row["ename"]?.ToString()?.Trim()));
                cmbResponsible.ItemsSource = resp;
                cmbResponsible.DisplayMemberPath = "Value";
                cmbResponsible.SelectedValuePath = "Key";
                cmbResponsible.SelectedIndex = 0;
            }
            catch { }

            BuildStatusCombo();
        }

        /// <summary>
        /// Keys are what is stored in milestone_status; UpdateDashboard counts rows by the
        /// "Achieved" and "Missed" keys, and LoadData maps a blank status to "NotStarted".
        /// </summary>
        private void BuildStatusCombo()
        {
            var list = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("NotStarted", _language == 0 ? "لم يبدأ" : "Not Started"),
                new KeyValuePair<string, string>("InProgress", _language == 0 ? "قيد التنفيذ" : "In Progress"),
                new KeyValuePair<string, string>("Achieved", _language == 0 ? "تم تحقيقه" : "Achieved"),
                new KeyValuePair<string, string>("Missed", _language == 0 ? "فائت" : "Missed"),
            };
            cmbStatus.ItemsSource = list;
            cmbStatus.DisplayMemberPath = "Value";
            cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }

        #endregion

        #region Load Data

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Clears the grid first, so a failed query leaves it empty with the error shown in the
        /// status bar.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // A null selection, for example after the project query failed, becomes empty and
                // applies no project condition.
                string selProj = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";

                string where = "WHERE m.is_deleted=0";
                // The project code is compared trimmed, so stored codes with spaces still match.
                if (!string.IsNullOrEmpty(selProj))
                    where += $" AND LTRIM(RTRIM(m.project_code)) = N'{DatabaseHelper.SafeString(selProj)}'";
                // Each date bound is added only if its text parses; rows with a null planned date
                // fail either comparison and are left out whenever a bound is present.
                if (DateTime.TryParse(dpFrom.Text, out DateTime df)) where += $" AND m.planned_date >= '{df:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out DateTime dt)) where += $" AND m.planned_date <= '{dt:yyyy-MM-dd}'";

                // LEFT JOINs keep milestones whose project or responsible code has no match; their
                // display names then come back empty.
                var dtM = DatabaseHelper.ExecuteQuery($@"
SELECT m.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(e.{empNameCol}, e.full_name_en) AS resp_name
FROM {TABLE_NAME} m
LEFT JOIN projects p ON LTRIM(RTRIM(m.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(m.responsible)) = LTRIM(RTRIM(e.emp_code))
{where} ORDER BY m.planned_date, m.Id");

                // DeviationDays is the value stored at the last save; it is not recomputed against
                // today here.
                foreach (DataRow row in dtM.Rows)
                {
                    _items.Add(new MilestoneItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        ProjectCode = row["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = row["prj_name"]?.ToString()?.Trim() ?? "",
                        MilestoneName = row["milestone_name"]?.ToString()?.Trim() ?? "",
                        PlannedDate = row["planned_date"] == DBNull.Value ? null : Convert.ToDateTime(row["planned_date"]),
                        ActualDate = row["actual_date"] == DBNull.Value ? null : Convert.ToDateTime(row["actual_date"]),
                        DeviationDays = row["deviation_days"] != DBNull.Value ? Convert.ToInt32(row["deviation_days"]) : 0,
                        ResponsibleCode = row["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = row["resp_name"]?.ToString()?.Trim() ?? "",
                        Status = string.IsNullOrWhiteSpace(row["milestone_status"]?.ToString()) ? "NotStarted" : row["milestone_status"].ToString().Trim(),
                        IsContractual = DatabaseHelper.ToBool(row["is_contractual"], false),
                        Notes = row["notes"]?.ToString()?.Trim() ?? "",
                    });
                }

                // The dashboard is refreshed only after every row is added, so counts match the
                // grid.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} معلم" : $"{_items.Count} milestones";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Summarises the loaded rows. Example: deviations 2, 3 and 0 give an average of 5 / 3,
        /// shown as "1.7".
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtAchieved.Text = _items.Count(x => x.Status == "Achieved").ToString();
            txtMissed.Text = _items.Count(x => x.Status == "Missed").ToString();
            txtContractual.Text = _items.Count(x => x.IsContractual).ToString();
            // Average throws on an empty sequence, so an empty list shows "0" instead.
            txtAvgDev.Text = _items.Count > 0
                ? _items.Average(x => x.DeviationDays).ToString("F1", CultureInfo.InvariantCulture) : "0";
        }

        /// <summary>
        /// Parses an integer, first with invariant culture and any number style, then with the
        /// current culture; text that fits neither, or null, gives 0. Example: " 12 " gives 12,
        /// "abc" gives 0.
        /// </summary>
        private static int NumI(string t)
        {
            string s = (t ?? "").Trim();
            if (int.TryParse(s, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out int v)) return v;
            return int.TryParse(s, out v) ? v : 0;
        }

        private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);

        /// <summary>الانحراف = (الفعلي − المخطط) بالأيام. موجب = تأخير.</summary>
        private void Dates_Changed(object sender, TextChangedEventArgs e)
        {
            // Also called directly with null arguments, so it checks only the controls it reads.
            if (dpPlannedDate == null || dpActualDate == null || txtDeviationDays == null) return;
            try
            {
                int dev = 0;
                // Without a parseable planned date the deviation stays 0.
                if (DateTime.TryParse(dpPlannedDate.Text, out DateTime plan))
                {
                    // Actual date present: actual minus planned; planned on the 1st and actual on
                    // the 11th gives 10, and an early finish gives a negative value.
                    if (DateTime.TryParse(dpActualDate.Text, out DateTime act))
                        dev = (act.Date - plan.Date).Days;
                    else if (DateTime.Today > plan.Date)
                        dev = (DateTime.Today - plan.Date).Days;
                }
                txtDeviationDays.Text = dev.ToString(CultureInfo.InvariantCulture);
            }
            catch { }
        }

        #endregion

        #region Save/Delete

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Recomputes the deviation from the current dates so the saved value matches them.
            Dates_Changed(null, null);

            // Update or insert is decided only by whether a record was selected.
            bool _isUpdate = !string.IsNullOrEmpty(_editId);
            if (_isUpdate ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            if (!_isUpdate)
            {
                // The feature limit is checked only for new records; edits skip it.
                if (!FeatureGate.CanPerformAction(FEATURE, _language, out string _limitMsg)) { msgs.Show(_limitMsg); return; }
            }

            try
            {
                string prj = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(prj)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

                string name = txtMilestoneName.Text?.Trim() ?? "";
                if (string.IsNullOrEmpty(name)) { msgs.Show(_language == 0 ? "يرجى إدخال اسم المعلم" : "Enter the milestone name"); return; }

                // Responsible and status are escaped once here and placed straight into the SQL
                // below.
                string resp = DatabaseHelper.SafeString(cmbResponsible.SelectedValue?.ToString()?.Trim() ?? "");
                string stat = DatabaseHelper.SafeString(cmbStatus.SelectedValue?.ToString()?.Trim() ?? "NotStarted");
                string notes = txtNotes.Text?.Trim() ?? "";
                int devD = NumI(txtDeviationDays.Text);
                bool contrac = chkContractual.IsChecked == true;

                string planSql, actSql;
                // A date that does not parse is written as SQL NULL rather than rejected.
                if (DateTime.TryParse(dpPlannedDate.Text, out DateTime pl)) planSql = $"'{pl:yyyy-MM-dd}'"; else planSql = "NULL";
                if (DateTime.TryParse(dpActualDate.Text, out DateTime ac)) actSql = $"'{ac:yyyy-MM-dd}'"; else actSql = "NULL";

                if (_isUpdate)
                {
                    // The row is located by its code, not its numeric Id.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET project_code=N'{DatabaseHelper.SafeString(prj)}',
                        milestone_name=N'{DatabaseHelper.SafeString(name)}', planned_date={planSql}, actual_date={actSql}, deviation_days={devD},
                        responsible=N'{resp}', milestone_status=N'{stat}', is_contractual={(contrac ? 1 : 0)},
                        notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");

                    if (_syncService != null)
                    {
                        var rec = new { code = _editId, project_code = prj, milestone_name = name, deviation_days = devD,
                            responsible = resp, milestone_status = stat, is_contractual = contrac, notes = notes };
                        _syncService.TrackUpdate(TABLE_NAME, 0, rec, rec);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The SQL uses an @code placeholder; the code returned here is shown in the
                    // status message and sent to sync.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "MS-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, project_code, milestone_name, planned_date, actual_date, deviation_days,
                         responsible, milestone_status, is_contractual,
                         notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(prj)}', N'{DatabaseHelper.SafeString(name)}', {planSql}, {actSql}, {devD},
                         N'{resp}', N'{stat}', {(contrac ? 1 : 0)},
                         N'{DatabaseHelper.SafeString(notes)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')", 0, null);

                    if (_syncService != null)
                    {
                        var rec = new { code = code, project_code = prj, milestone_name = name, deviation_days = devD,
                            responsible = resp, milestone_status = stat, is_contractual = contrac, notes = notes, is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, rec);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }

                // Reload and reset clear _editId, so pressing Save again inserts a new record
                // instead of updating this one.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Puts the form in insert mode with defaults; with today's planned date and no actual date
        /// the deviation comes out 0.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // No project is preselected, so Save stops at the project check until one is chosen.
            cmbProject.SelectedIndex = -1;
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtMilestoneName.Text = "";
            txtNotes.Text = "";
            txtDeviationDays.Text = "0";
            chkContractual.IsChecked = false;
            dpPlannedDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpActualDate.Text = "";
            Dates_Changed(null, null);
            cmbProject.Focus();
        }

        /// <summary>
        /// Does nothing unless a record is selected; otherwise checks delete permission and asks
        /// for confirmation first.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا المعلم؟" : "Delete this milestone?")) return;
            try
            {
                // A soft delete: the row stays in the table and disappears from the grid because
                // LoadData reads only is_deleted=0 rows.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null) { var rec = new { code = _editId, is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, rec, rec); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Loads the selected row into the form and switches Save to update mode. When LoadData
        /// clears the grid the selection is no longer a MilestoneItem and nothing changes.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is MilestoneItem item)
            {
                _editId = item.Code;
                txtCode.Text = item.Code;
                cmbProject.SelectedValue = item.ProjectCode;
                cmbResponsible.SelectedValue = item.ResponsibleCode;
                cmbStatus.SelectedValue = item.Status;
                txtMilestoneName.Text = item.MilestoneName;
                txtNotes.Text = item.Notes;
                chkContractual.IsChecked = item.IsContractual;
                dpPlannedDate.Text = item.PlannedDate?.ToString("yyyy-MM-dd") ?? "";
                dpActualDate.Text = item.ActualDate?.ToString("yyyy-MM-dd") ?? "";
                // The stored deviation is shown first; the next call replaces it whenever a
                // planned date parses, so a stored 3 with no actual date and a planned date 10
                // days ago shows 10.
                txtDeviationDays.Text = item.DeviationDays.ToString(CultureInfo.InvariantCulture);
                Dates_Changed(null, null);
            }
        }

        #endregion

        #region Print

        /// <summary>
        /// Copies the grid rows and the column headers into the shared App report fields, then
        /// opens the print preview as a modal dialog.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle reuses the record count and the dashboard labels and values
                // currently on screen.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblAchieved.Text}: {txtAchieved.Text} | {lblMissed.Text}: {txtMissed.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Report column settings are reset before the nine used columns are set below.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 7; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 4; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;

                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colProject.Header?.ToString() ?? "";
                App.rep_cols[3] = colName.Header?.ToString() ?? "";
                App.rep_cols[4] = colPlanned.Header?.ToString() ?? "";
                App.rep_cols[5] = colActual.Header?.ToString() ?? "";
                App.rep_cols[6] = colDeviation.Header?.ToString() ?? "";
                App.rep_cols[7] = colResponsible.Header?.ToString() ?? "";
                App.rep_cols[8] = colContractual.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";

                // Every array gets one slot more than the row count; only the first nine data
                // arrays are filled, and the rest stay null.
                int cnt = _items.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt]; App.data4 = new string[cnt];
                App.data5 = new string[cnt]; App.data6 = new string[cnt]; App.data7 = new string[cnt]; App.data8 = new string[cnt];
                App.data9 = new string[cnt]; App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
                App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt]; App.data16 = new string[cnt];
                App.data17 = new string[cnt]; App.data18 = new string[cnt]; App.data19 = new string[cnt]; App.data20 = new string[cnt];
                App.data21 = new string[cnt]; App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
                App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt];
                App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt];
                App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt]; App.datasignature9 = new string[cnt];
                App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt]; App.datalast4 = new string[cnt];
                App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt]; App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt];
                App.datalast9 = new string[cnt]; App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
                App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];

                // Rows are printed in grid order, with the item's display texts for dates,
                // contractual flag and status.
                for (int r = 0; r < _items.Count; r++)
                {
                    var it = _items[r];
                    App.data1[r] = it.Code; App.data2[r] = it.ProjectName; App.data3[r] = it.MilestoneName;
                    App.data4[r] = it.PlannedDateDisplay; App.data5[r] = it.ActualDateDisplay; App.data6[r] = it.DeviationDays.ToString();
                    App.data7[r] = it.ResponsibleName; App.data8[r] = it.ContractualDisplay; App.data9[r] = it.StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                var printWindow = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                printWindow.ApplyTheme(_isDarkMode);
                printWindow.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Window Controls

        /// <summary>
        /// Hides the page without closing it.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => Windows.ProjectsHelp.Show(this, "ScheduleMilestonesPage", _language);
        /// <summary>
        /// Closes through the desktop window when hosted there; otherwise detaches the page from
        /// its parent content control.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop deskWindow) deskWindow.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A failing toast is ignored so the status text and the green or red indicator are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the brush entries in this page's own resources for the chosen mode; the form
        /// card is set directly, and the grid rows are regenerated so they take the new brushes.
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
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Creates a new brush from a hex colour string each time it is called.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets layout direction and every visible text for the language read at construction. The
        /// column headers set here are also the column titles in the printed report.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "المعالم الرئيسية";
                txtPageSubtitle.Text = "متابعة معالم المشروع التعاقدية والتخطيطية وانحرافاتها";
                lblGridTitle.Text = "معالم المشروع";
                txtStatus.Text = "جاهز";

                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:";
                txtGenerateBtn.Text = "تحميل";

                lblCode.Text = "🔢 الكود:"; lblProject.Text = "📁 المشروع *:"; lblMilestone.Text = "🎯 اسم المعلم *:";
                lblPlannedDate.Text = "📅 تاريخ مخطط:"; lblActualDate.Text = "✅ تاريخ فعلي:";
                lblDeviation.Text = "📉 الانحراف (يوم):"; lblResponsible.Text = "👤 المسؤول:";
                lblStatus.Text = "🚦 الحالة:"; chkContractual.Content = "التزام تعاقدي"; lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";

                lblCount.Text = "عدد المعالم"; lblAchieved.Text = "تم تحقيقه"; lblMissed.Text = "فائت";
                lblContractual.Text = "التزامات تعاقدية"; lblAvgDev.Text = "متوسط الانحراف (يوم)";

                colCode.Header = "الكود"; colProject.Header = "المشروع"; colName.Header = "اسم المعلم";
                colPlanned.Header = "تاريخ مخطط"; colActual.Header = "تاريخ فعلي"; colDeviation.Header = "الانحراف (يوم)";
                colResponsible.Header = "المسؤول"; colContractual.Header = "تعاقدي"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 الانحراف بالأيام يُحسب تلقائياً — القيمة الموجبة تعني تأخيراً عن التاريخ المخطط";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Schedule Milestones";
                txtPageSubtitle.Text = "Track contractual and planning milestones and their deviations";
                lblGridTitle.Text = "Project Milestones";
                txtStatus.Text = "Ready";

                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:";
                txtGenerateBtn.Text = "Load";

                lblCode.Text = "🔢 Code:"; lblProject.Text = "📁 Project *:"; lblMilestone.Text = "🎯 Milestone Name *:";
                lblPlannedDate.Text = "📅 Planned Date:"; lblActualDate.Text = "✅ Actual Date:";
                lblDeviation.Text = "📉 Deviation (d):"; lblResponsible.Text = "👤 Responsible:";
                lblStatus.Text = "🚦 Status:"; chkContractual.Content = "Contractual"; lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";

                lblCount.Text = "Milestones"; lblAchieved.Text = "Achieved"; lblMissed.Text = "Missed";
                lblContractual.Text = "Contractual"; lblAvgDev.Text = "Avg Deviation (d)";

                colCode.Header = "Code"; colProject.Header = "Project"; colName.Header = "Milestone Name";
                colPlanned.Header = "Planned Date"; colActual.Header = "Actual Date"; colDeviation.Header = "Deviation (d)";
                colResponsible.Header = "Responsible"; colContractual.Header = "Contractual"; colStatus.Header = "Status";
                txtHint.Text = "💡 Deviation days are calculated automatically — a positive value means late against the planned date";
            }
        }

        #endregion
    }
}

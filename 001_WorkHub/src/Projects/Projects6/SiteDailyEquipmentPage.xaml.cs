/*
 * Keeps a daily log of site equipment: hours worked and idle, hourly rate, cost, status, operator
 * and responsible engineer per project and date. The constructor checks page access, fills the
 * lookup combos, sets a default 30-day filter, loads matching rows into an observable collection
 * bound to the grid, and puts the form in new-entry mode. Picking a grid row copies it into the
 * form and stores its code in `_editId`. Save and Delete branch on that field, write to the
 * `site_daily_equipment` table, tell the optional sync service, and then reload the grid and reset
 * the form. Print copies the loaded rows into shared `App` report arrays and opens a preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects6
{
    public partial class SiteDailyEquipmentPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index read once from `App`; 0 selects the Arabic texts and right-to-left
        /// layout, and any other value selects English and the English name columns.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Backing list for the grid, cleared and refilled only by `LoadData`. The dashboard totals
        /// and the print export both read from it, so they always match what the grid shows.
        /// </summary>
        private readonly ObservableCollection<DailyEquipmentItem> _items = new();
        /// <summary>
        /// Code of the row being edited; empty means new-entry mode. `BtnSave_Click` updates when
        /// it is set and inserts when it is empty, and `BtnDelete_Click` does nothing while it is
        /// empty.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when there is no connection string or the service constructor throws, so
        /// every tracking call below checks it first.
        /// </summary>
        private Work_Hub.Services.SyncService? _syncService;
        private const string TABLE_NAME = "site_daily_equipment";
        private const string FEATURE = "site_management";

        public SiteDailyEquipmentPage()
        {
            // Must run before the permission gate and every later step, because they all touch
            // named controls created by the XAML.
            InitializeComponent();
            // صلاحية: Ts5.4i — قفل الصفحة
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "projects", FEATURE, autoClose: true)) return;
            // صلاحية: Ts5.5 — تطبيق الصلاحيات على الأزرار تلقائياً
            Loaded += (_, __) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Called before `LoadData` creates any items.
            DailyEquipmentItem.SetLanguage(_language);
            // Any failure is swallowed and leaves `_syncService` null, so saving still works
            // without sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Work_Hub.Services.SyncService(App.dbConns); } catch { }
            // The combos must be filled before `LoadData`, which reads the filter combo's selected
            // value. They must also be filled before `BtnNew_Click`, which selects the first entry
            // of the status and responsible combos.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;

            // Default range is the thirty days before today through today. Both ends are inclusive
            // because `LoadData` compares with `>=` and `<=`.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            LoadData();
            // Called with null arguments only to reset the form into new-entry mode.
            BtnNew_Click(null, null);
        }

        // ==================== LOAD ====================
        private void LoadCombos()
        {
            // Each lookup has its own try block, so a failing query leaves only that combo empty
            // and the others still load.
            try
            {
                // Chooses the Arabic or English name column. `ISNULL` falls back to `ename` when
                // the chosen column is null.
                string pn = _language == 0 ? "aname" : "ename";
                // المشروعات
                var projs = new List<KeyValuePair<string, string>>();
                // Projects come newest code first because of `ORDER BY code DESC`.
                var dtP = DatabaseHelper.ExecuteQuery("SELECT code, ISNULL(" + pn + ", ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                foreach (System.Data.DataRow r in dtP.Rows)
                    projs.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                // Gets its own copy of the list, so adding the "All" entry to the filter list
                // below does not change this combo.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(projs);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";
                // The empty key stands for "All"; `LoadData` skips the project condition when it
                // reads an empty value.
                var filt = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— الكل —" : "— All —") };
                filt.AddRange(projs);
                cmbFilterProject.ItemsSource = filt; cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }
            try
            {
                // المسؤول = مهندس المشروع
                string n = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only active assignments of active employees are listed. Codes are trimmed on
                // both sides so padded values still match.
                var dtR = DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{n}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // The leading empty key means no responsible person, and it is stored as an empty
                // string on save.
                var resps = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (System.Data.DataRow r in dtR.Rows)
                    resps.Add(new KeyValuePair<string, string>(r["emp_code"]?.ToString()?.Trim() ?? "", r["emp_code"]?.ToString()?.Trim() + " - " + r["ename"]?.ToString()?.Trim()));
                cmbResponsible.ItemsSource = resps; cmbResponsible.DisplayMemberPath = "Value"; cmbResponsible.SelectedValuePath = "Key";
                cmbResponsible.SelectedIndex = 0;
            }
            catch { }
            try
            {
                // حالات المعدة
                string pn = _language == 0 ? "aname" : "ename";
                // Statuses appear in `sort_order` order, after an empty "None" entry.
                var dt = DatabaseHelper.ExecuteQuery("SELECT code, ISNULL(" + pn + ", ename) AS sname FROM site_equipment_statuses WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order");
                var list = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (System.Data.DataRow r in dt.Rows)
                    list.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["sname"]?.ToString()?.Trim() ?? ""));
                cmbStatus.ItemsSource = list; cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key";
                cmbStatus.SelectedIndex = 0;
            }
            catch { }
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds the grid rows from the database using the current project and date filters. It
        /// then recalculates the dashboard totals and the record count.
        /// </summary>
        private void LoadData()
        {
            // Cleared before the try block, so a failed query leaves an empty grid and the error
            // appears in the status bar.
            _items.Clear();
            try
            {
                string pn = _language == 0 ? "aname" : "ename";
                string rn = _language == 0 ? "full_name_ar" : "full_name_en";
                // Empty when "All" is selected or nothing is selected, which turns the project
                // filter off.
                string prj = (cmbFilterProject.SelectedValue)?.ToString()?.Trim() ?? "";
                string where = "WHERE q.is_deleted=0";
                // Compares trimmed project codes, so a stored value with spaces still matches the
                // trimmed key from the combo.
                if (!string.IsNullOrEmpty(prj)) where += " AND LTRIM(RTRIM(q.project_code)) = N'" + DatabaseHelper.SafeString(prj) + "'";
                // A date box that does not parse adds no bound. A blank From box, for example,
                // leaves only the upper limit.
                if (DateTime.TryParse(dpFrom.Text, out var df)) where += $" AND q.entry_date >= '{df:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out var dt2)) where += $" AND q.entry_date <= '{dt2:yyyy-MM-dd}'";

                // `LEFT JOIN`s keep rows whose project, status or employee has no match; the
                // missing names come back null and become empty strings below. Rows are ordered
                // newest date first, with `Id` breaking ties.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT q.*, ISNULL(p.{pn}, p.ename) AS prj_name,
       ISNULL(st.{pn}, st.ename) AS status_name, st.color AS status_color,
       ISNULL(e.{rn}, e.full_name_en) AS resp_name
FROM {TABLE_NAME} q
LEFT JOIN projects p ON LTRIM(RTRIM(q.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN site_equipment_statuses st ON LTRIM(RTRIM(q.status_code)) = LTRIM(RTRIM(st.code))
LEFT JOIN employees e ON LTRIM(RTRIM(q.responsible)) = LTRIM(RTRIM(e.emp_code))
{where} ORDER BY q.entry_date DESC, q.Id DESC");
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    // Null numeric columns become 0 and a null `entry_date` stays null, so the
                    // sums and formatting below never see `DBNull`.
                    _items.Add(new DailyEquipmentItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        EntryDate = r["entry_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["entry_date"]),
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        ReportCode = r["report_code"]?.ToString()?.Trim() ?? "",
                        EquipmentCode = r["equipment_code"]?.ToString()?.Trim() ?? "",
                        EquipmentName = r["equipment_name"]?.ToString()?.Trim() ?? "",
                        StatusCode = r["status_code"]?.ToString()?.Trim() ?? "",
                        StatusName = r["status_name"]?.ToString()?.Trim() ?? "",
                        StatusColor = r["status_color"]?.ToString()?.Trim() ?? "",
                        OperatorName = r["operator_name"]?.ToString()?.Trim() ?? "",
                        WorkingHours = r["working_hours"] != DBNull.Value ? Convert.ToDecimal(r["working_hours"]) : 0,
                        IdleHours = r["idle_hours"] != DBNull.Value ? Convert.ToDecimal(r["idle_hours"]) : 0,
                        HourlyRate = r["hourly_rate"] != DBNull.Value ? Convert.ToDecimal(r["hourly_rate"]) : 0,
                        OperatingCost = r["operating_cost"] != DBNull.Value ? Convert.ToDecimal(r["operating_cost"]) : 0,
                        BreakdownReason = r["breakdown_reason"]?.ToString()?.Trim() ?? "",
                        ActionTaken = r["action_taken"]?.ToString()?.Trim() ?? "",
                        Responsible = r["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = r["resp_name"]?.ToString()?.Trim() ?? "",
                        Notes = r["notes"]?.ToString()?.Trim() ?? "",
                        IsDeleted = DatabaseHelper.ToBool(r["is_deleted"], false)
                    });
                }
                // Runs only after the whole collection is filled, so the totals cover exactly the
                // loaded rows.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} سجل" : $"{_items.Count} records";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Summarises the loaded rows in the dashboard cards. "Breakdowns" counts rows with idle
        /// hours above zero, whatever their status: rows with idle hours 0, 2 and 1.5 show 2
        /// breakdowns and 3.5 idle hours.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtWorkHoursTotal.Text = _items.Sum(x => x.WorkingHours).ToString("N1");
            txtIdleHoursTotal.Text = _items.Sum(x => x.IdleHours).ToString("N1");
            txtTotalCost.Text = _items.Sum(x => x.OperatingCost).ToString("N2");
            txtBreakdowns.Text = _items.Count(x => x.IdleHours > 0).ToString();
        }

        // ==================== FORM ====================
        private static decimal Num(string? t) => decimal.TryParse((t ?? "").Trim(), out var d) ? d : 0;
        /// <summary>
        /// Integer counterpart of `Num`, also returning 0 when parsing fails.
        /// </summary>
        private static int NumI(string? t) => int.TryParse((t ?? "").Trim(), out var i) ? i : 0;
        /// <summary>
        /// Live preview of operating cost while hours or rate are typed, for example 7.5 × 120
        /// shows 900.00. Idle hours do not enter the cost.
        /// </summary>
        private void Amount_Changed(object s, TextChangedEventArgs e)
        {
            // `TextChanged` may fire while the XAML is still loading, before `txtOperatingCost`
            // exists, so this returns early in that case.
            if (txtOperatingCost == null) return;
            try
            {
                decimal hrs = Num(txtWorkHours?.Text), rate = Num(txtRate?.Text);
                txtOperatingCost.Text = (hrs * rate).ToString("N2");
            }
            catch { }
        }

        /// <summary>
        /// Validates permission and input, then updates or inserts one log row. After that it
        /// reloads the grid and clears the form.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // صلاحية: Ts5.4
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Editing needs the edit permission and a new row needs the add permission, both for
            // the same screen key.
            if (isEdit ? !Work_Hub.Services.PermissionGate.CanEditScreen("projects", FEATURE) : !Work_Hub.Services.PermissionGate.CanAddScreen("projects", FEATURE))
            {
                Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            if (!isEdit)
            {
                // The usage limit check applies only to inserts; updates skip it.
                if (!Work_Hub.Services.FeatureGate.CanPerformAction(FEATURE, _language, out var limitMsg))
                {
                    Work_Hub.Tools.msgs.Show(limitMsg);
                    return;
                }
            }
            try
            {
                string prjCode = (cmbProject.SelectedValue)?.ToString()?.Trim() ?? "";
                // The project is the only required field. Empty status and responsible codes are
                // saved as empty strings.
                if (string.IsNullOrEmpty(prjCode)) { Work_Hub.Tools.msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }
                string statusCode = (cmbStatus.SelectedValue)?.ToString()?.Trim() ?? "";
                string responsible = (cmbResponsible.SelectedValue)?.ToString()?.Trim() ?? "";
                decimal hrs = Num(txtWorkHours.Text), idle = Num(txtIdleHours.Text), rate = Num(txtRate.Text);
                // Cost is recalculated here from hours and rate rather than read from the cost
                // box. For example, 8 hours at 50 gives 400 whatever the box shows.
                decimal cost = hrs * rate;
                string equipCode = txtEquipCode.Text?.Trim() ?? "";
                string equipName = txtEquipName.Text?.Trim() ?? "";
                string opName = txtOperator.Text?.Trim() ?? "";
                string breakdown = txtBreakdown.Text?.Trim() ?? "";
                string action = txtAction.Text?.Trim() ?? "";
                string notes = txtNotes.Text?.Trim() ?? "";
                // A date that parses is written as a quoted yyyy-MM-dd literal; otherwise the
                // column is set to SQL `NULL`.
                string dateSql = DateTime.TryParse(dpDate.Text, out var ed) ? $"'{ed:yyyy-MM-dd}'" : "NULL";
                if (!string.IsNullOrEmpty(_editId))
                {
                    // The row is matched by its code, not by `Id`. Numbers are formatted with the
                    // invariant culture so the decimal separator in the SQL is always a point.
                    // `report_code` is not changed by an edit.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET entry_date={dateSql}, project_code=N'{DatabaseHelper.SafeString(prjCode)}',
                        equipment_code=N'{DatabaseHelper.SafeString(equipCode)}', equipment_name=N'{DatabaseHelper.SafeString(equipName)}', status_code=N'{DatabaseHelper.SafeString(statusCode)}',
                        operator_name=N'{DatabaseHelper.SafeString(opName)}', working_hours={hrs.ToString(System.Globalization.CultureInfo.InvariantCulture)}, idle_hours={idle.ToString(System.Globalization.CultureInfo.InvariantCulture)}, hourly_rate={rate.ToString(System.Globalization.CultureInfo.InvariantCulture)}, operating_cost={cost.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        breakdown_reason=N'{DatabaseHelper.SafeString(breakdown)}', action_taken=N'{DatabaseHelper.SafeString(action)}', responsible=N'{DatabaseHelper.SafeString(responsible)}',
                        notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // Passes the saved field values to the sync service under the row code.
                    if (_syncService != null) _syncService.TrackUpdate(TABLE_NAME, 0,
                        new { code = _editId, project_code = prjCode, equipment_code = equipCode, equipment_name = equipName, status_code = statusCode, operator_name = opName, working_hours = hrs, idle_hours = idle, hourly_rate = rate, operating_cost = cost, breakdown_reason = breakdown, action_taken = action, responsible, notes },
                        new { code = _editId, project_code = prjCode, equipment_code = equipCode, equipment_name = equipName, status_code = statusCode, operator_name = opName, working_hours = hrs, idle_hours = idle, hourly_rate = rate, operating_cost = cost, breakdown_reason = breakdown, action_taken = action, responsible, notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // Hands the generator the table, code column, the "DE-" prefix, the value 4
                    // and an `INSERT` with an `@code` placeholder. The returned code is reported
                    // to the user and sent to the sync service. New rows get an empty
                    // `report_code`, `is_deleted` 0, the company and user from `App`, and this
                    // machine's name.
                    var newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "DE-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, entry_date, project_code, report_code, equipment_code, equipment_name, status_code, operator_name,
                         working_hours, idle_hours, hourly_rate, operating_cost, breakdown_reason, action_taken, responsible,
                         notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {dateSql}, N'{DatabaseHelper.SafeString(prjCode)}', N'', N'{DatabaseHelper.SafeString(equipCode)}', N'{DatabaseHelper.SafeString(equipName)}', N'{DatabaseHelper.SafeString(statusCode)}', N'{DatabaseHelper.SafeString(opName)}',
                         {hrs.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {idle.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {rate.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {cost.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{DatabaseHelper.SafeString(breakdown)}', N'{DatabaseHelper.SafeString(action)}', N'{DatabaseHelper.SafeString(responsible)}',
                         N'{DatabaseHelper.SafeString(notes)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null) _syncService.TrackInsert(TABLE_NAME, 0,
                        new { code = newCode, project_code = prjCode, equipment_code = equipCode, equipment_name = equipName, status_code = statusCode, operator_name = opName, working_hours = hrs, idle_hours = idle, hourly_rate = rate, operating_cost = cost, breakdown_reason = breakdown, action_taken = action, responsible, notes, is_deleted = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Reloading shows the saved row and clears the grid, and the reset puts the form
                // back into new-entry mode.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Clears `_editId` and every input so the next save inserts. Setting the hours and rate to
        /// "0" fires `Amount_Changed`, and the cost box is then set to 0.00 explicitly.
        /// </summary>
        private void BtnNew_Click(object? sender, RoutedEventArgs? e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // Index -1 leaves no project selected, so a save without choosing one is rejected.
            cmbProject.SelectedIndex = -1;
            // The item count checks guard against combos whose lookup query failed and stayed
            // empty.
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            txtEquipCode.Text = "";
            txtEquipName.Text = "";
            txtOperator.Text = "";
            txtBreakdown.Text = "";
            txtAction.Text = "";
            txtNotes.Text = "";
            txtWorkHours.Text = "0";
            txtIdleHours.Text = "0";
            txtRate.Text = "0";
            txtOperatingCost.Text = "0.00";
            dpDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            cmbProject.Focus();
        }

        /// <summary>
        /// Soft-deletes the selected row after checking permission and asking for confirmation. The
        /// row stays in the table, and `LoadData` hides it through `is_deleted=0`.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_editId)) return;
            // صلاحية: Ts5.4
            if (!Work_Hub.Services.PermissionGate.CanDeleteScreen("projects", FEATURE))
            {
                Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا السجل؟" : "Delete this record?")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                // Reports only the code and the deleted flag to the sync service.
                if (_syncService != null) _syncService.TrackUpdate(TABLE_NAME, 0, new { code = _editId, is_deleted = true }, new { code = _editId, is_deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and enters edit mode. When `LoadData` clears the
        /// collection the selection becomes null, the type check fails, and the form is left as it
        /// is.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is DailyEquipmentItem item)
            {
                _editId = item.Code;
                txtCode.Text = item.Code;
                cmbProject.SelectedValue = item.ProjectCode;
                cmbStatus.SelectedValue = item.StatusCode;
                cmbResponsible.SelectedValue = item.Responsible;
                txtEquipCode.Text = item.EquipmentCode;
                txtEquipName.Text = item.EquipmentName;
                txtOperator.Text = item.OperatorName;
                txtBreakdown.Text = item.BreakdownReason;
                txtAction.Text = item.ActionTaken;
                txtNotes.Text = item.Notes;
                // Each of these assignments fires `Amount_Changed`, which recalculates the cost
                // from hours × rate. The stored cost is written after them so it is the value
                // shown.
                txtWorkHours.Text = item.WorkingHours.ToString("F2");
                txtIdleHours.Text = item.IdleHours.ToString("F2");
                txtRate.Text = item.HourlyRate.ToString("F2");
                txtOperatingCost.Text = item.OperatingCost.ToString("N2");
                // A null entry date leaves the date box empty, which a later save turns into
                // `NULL`.
                dpDate.Text = item.EntryDate?.ToString("yyyy-MM-dd") ?? "";
            }
        }

        // ==================== PRINT ====================
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Fills the report globals in `App` from the loaded rows and opens a modal preview
            // window.
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // Header and subtitle come from the page title and the dashboard texts currently
                // shown.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblWorkHoursTotal.Text}: {txtWorkHoursTotal.Text} | {lblTotalCost.Text}: {txtTotalCost.Text}";
                App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";
                // Resets the shared layout arrays before setting this report's nine columns, so
                // settings from an earlier report are not carried over.
                for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) { App.rep_cols_h[i] = 0; }
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Column widths for slots 1 to 9, in the same order as the headers and data arrays
                // filled below.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 6;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 3;
                // Column titles are read from the grid headers, so they follow the language set in
                // `ApplyLanguage`.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? ""; App.rep_cols[4] = colEquipName.Header?.ToString() ?? "";
                App.rep_cols[5] = colStatus.Header?.ToString() ?? ""; App.rep_cols[6] = colOperator.Header?.ToString() ?? "";
                App.rep_cols[7] = colWorkHours.Header?.ToString() ?? ""; App.rep_cols[8] = colIdleHours.Header?.ToString() ?? "";
                App.rep_cols[9] = colCost.Header?.ToString() ?? "";
                // Arrays get one more slot than there are items, and that last slot is left null.
                // For example, 5 items give arrays of length 6 with slots 0 to 4 filled.
                int rows = _items.Count + 1;
                // Every data, signature and last-row array is replaced with a fresh one of this
                // length, so no values remain from an earlier report even though only `data1` to
                // `data9` are filled.
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows]; App.data4 = new string[rows]; App.data5 = new string[rows]; App.data6 = new string[rows]; App.data7 = new string[rows]; App.data8 = new string[rows]; App.data9 = new string[rows]; App.data10 = new string[rows];
                App.data11 = new string[rows]; App.data12 = new string[rows]; App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows]; App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows]; App.data19 = new string[rows]; App.data20 = new string[rows];
                App.data21 = new string[rows]; App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows]; App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows]; App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows]; App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows]; App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows]; App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows];
                App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows]; App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows]; App.datalast4 = new string[rows]; App.datalast5 = new string[rows]; App.datalast6 = new string[rows]; App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows]; App.datalast10 = new string[rows];
                App.datalast11 = new string[rows]; App.datalast12 = new string[rows]; App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows]; App.data_Fore_color = new System.Drawing.Color[rows];
                // Each row fills the nine column arrays at the same index. The numbers use N2, so
                // the printed totals match the grid formatting.
                for (int ii = 0; ii < _items.Count; ii++)
                {
                    App.data1[ii] = _items[ii].Code; App.data2[ii] = _items[ii].DateDisplay;
                    App.data3[ii] = _items[ii].ProjectName; App.data4[ii] = _items[ii].EquipmentName;
                    App.data5[ii] = _items[ii].StatusName; App.data6[ii] = _items[ii].OperatorName;
                    App.data7[ii] = _items[ii].WorkingHours.ToString("N2"); App.data8[ii] = _items[ii].IdleHours.ToString("N2");
                    App.data9[ii] = _items[ii].OperatingCost.ToString("N2");
                }
                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its state and loaded rows stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Hidden;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => Work_Hub.Windows.ProjectsHelp.Show(this, "SiteDailyEquipmentPage", _language);
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the `desktop` window the host closes the page. Otherwise the page removes
            // itself by clearing its parent's content.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl c) c.Content = null;
        }

        /// <summary>
        /// Shows a toast and updates the status bar text and indicator, green for success and red
        /// for failure. A toast that throws is ignored, so the status bar is still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #region Theme
        /// <summary>
        /// Writes the brushes for both modes into the page's own resource dictionary under fixed
        /// keys, sets the grid and form backgrounds directly, and refreshes the grid so existing
        /// rows redraw.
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
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The form card gets the same colour as `CardBackgroundBrush` for the active mode.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Builds a new brush from a hex colour string each time it is called.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
        #endregion

        #region Language
        /// <summary>
        /// Sets every label, button text and grid header for the chosen language, along with the
        /// flow direction. The grid headers set here also become the printed column titles.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "المعدات اليومية"; txtPageSubtitle.Text = "تسجيل ساعات تشغيل المعدات والتعطل والتكلفة";
                lblGridTitle.Text = "سجلات المعدات اليومية"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 السجل:"; lblProject.Text = "📁 المشروع *:"; lblDate.Text = "📅 التاريخ:";
                lblEquipCode.Text = "🏷️ كود المعدة:"; lblEquipName.Text = "🚜 اسم المعدة:"; lblStatus.Text = "🚦 الحالة:";
                lblOperator.Text = "👨‍🔧 المشغل:"; lblResponsible.Text = "👨‍💼 المسؤول:";
                lblWorkHours.Text = "⏱️ ساعات التشغيل:"; lblIdleHours.Text = "⏸️ ساعات التعطل:"; lblRate.Text = "💰 سعر الساعة:"; lblOperatingCost.Text = "🧾 تكلفة التشغيل:";
                lblBreakdown.Text = "⛔ سبب العطل:"; lblAction.Text = "🛠️ الإجراء المتخذ:"; lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد السجلات"; lblWorkHoursTotal.Text = "ساعات التشغيل"; lblIdleHoursTotal.Text = "ساعات التعطل"; lblTotalCost.Text = "إجمالي التكلفة"; lblBreakdowns.Text = "سجلات بها تعطل";
                colCode.Header = "السجل"; colDate.Header = "التاريخ"; colProject.Header = "المشروع"; colEquipName.Header = "المعدة";
                colStatus.Header = "الحالة"; colOperator.Header = "المشغل"; colWorkHours.Header = "ساعات التشغيل"; colIdleHours.Header = "ساعات التعطل"; colCost.Header = "تكلفة التشغيل";
                txtHint.Text = "💡 تكلفة التشغيل تُحسب تلقائياً: ساعات التشغيل × سعر الساعة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Site Daily Equipment"; txtPageSubtitle.Text = "Daily equipment log: operating hours, downtime and cost";
                lblGridTitle.Text = "Daily Equipment Records"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Record:"; lblProject.Text = "📁 Project *:"; lblDate.Text = "📅 Date:";
                lblEquipCode.Text = "🏷️ Equip. Code:"; lblEquipName.Text = "🚜 Equip. Name:"; lblStatus.Text = "🚦 Status:";
                lblOperator.Text = "👨‍🔧 Operator:"; lblResponsible.Text = "👨‍💼 Responsible:";
                lblWorkHours.Text = "⏱️ Working Hrs:"; lblIdleHours.Text = "⏸️ Idle Hrs:"; lblRate.Text = "💰 Hourly Rate:"; lblOperatingCost.Text = "🧾 Operating Cost:";
                lblBreakdown.Text = "⛔ Breakdown Reason:"; lblAction.Text = "🛠️ Action Taken:"; lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Records"; lblWorkHoursTotal.Text = "Working Hours"; lblIdleHoursTotal.Text = "Idle Hours"; lblTotalCost.Text = "Total Cost"; lblBreakdowns.Text = "Entries w/ Downtime";
                colCode.Header = "Record"; colDate.Header = "Date"; colProject.Header = "Project"; colEquipName.Header = "Equipment";
                colStatus.Header = "Status"; colOperator.Header = "Operator"; colWorkHours.Header = "Working Hrs"; colIdleHours.Header = "Idle Hrs"; colCost.Header = "Operating Cost";
                txtHint.Text = "💡 Operating cost is auto-calculated: working hours × hourly rate";
            }
        }
        #endregion
    }
}

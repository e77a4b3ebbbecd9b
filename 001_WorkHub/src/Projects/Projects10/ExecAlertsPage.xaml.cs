/*
 * Runs the executive alerts screen for projects. It shows a grid of alerts filtered by project and
 * date range, with a form to add, edit or soft-delete one alert, summary counters and a printed
 * report. An automatic scan reads other project tables and raises alerts from them. The combos are
 * filled first; LoadData then refills the bound collection, and UpdateDashboard counts what it
 * holds. The form switches between insert and update through _editId, which grid selection sets
 * and BtnNew_Click clears. Each write is sent as built SQL text and, when a SyncService was
 * created, is also recorded on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects10
{
    /// <summary>
    /// Executive alerts — the risks and deviations that need a decision.
    /// </summary>
    public partial class ExecAlertsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Every alert query, insert, update and sync call targets this table name.
        /// </summary>
        private const string TABLE_NAME = "exec_alerts";
        /// <summary>
        /// Feature key passed to both PermissionGate and FeatureGate, so screen rights and plan
        /// limits are checked against the same entry.
        /// </summary>
        private const string FEATURE = "exec_dashboard";
        /// <summary>
        /// A value of 0 selects the Arabic texts, the aname and full_name_ar columns and
        /// right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Code of the alert currently loaded in the form. Empty means Save inserts a new alert and
        /// Delete does nothing; a non-empty value makes Save update the row with this code.
        /// </summary>
        private string _editId = "";
        private string _topPriority = "";
        /// <summary>
        /// Bound to the grid, and cleared and refilled by LoadData. The dashboard counters and the
        /// printout therefore cover only the rows that pass the current filter.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<ExecAlertRow> _items = new();
        /// <summary>
        /// Stays null when there is no connection string or construction throws; each write checks
        /// for null before tracking.
        /// </summary>
        private SyncService? _syncService;

        public ExecAlertsPage()
        {
            InitializeComponent();
            // صلاحية الشاشة والأزرار — الصفحات المفتوحة تُقفل دائماً عن غير المصرّح له
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // When RequireAccess fails the constructor has already returned, so no combos, data or
            // form defaults are set up. Otherwise button rights are applied each time the page
            // raises Loaded.
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The row type gets the language before any rows are built in LoadData.
            ExecAlertRow.SetLanguage(_language);

            // A failure to create the sync service is swallowed; the page then saves without
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Combos must exist before LoadData reads the project filter and before BtnNew_Click
            // selects index 0 on each form combo.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // Binding before the first load means every later Clear and Add on _items shows in the
            // grid without rebinding.
            dgData.ItemsSource = _items;
            // The default range runs from 90 days before today through today. Both ends are
            // written as yyyy-MM-dd text, which LoadData reads back with DateTime.TryParse.
            dpFrom.Text = DateTime.Today.AddDays(-90).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            LoadData();
            // Ends construction in new-record mode with an empty form and today's alert date.
            BtnNew_Click(null, null);
        }

        // ===== LOADS =====

        private void LoadCombos()
        {
            // Picks the localized name column. Each query wraps it in ISNULL so a missing Arabic
            // name falls back to the English one.
            string pName = _language == 0 ? "aname" : "ename";
            try
            {
                // Projects are listed newest code first, because codes are sorted descending.
                var pRows = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({pName}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                // Each entry keeps the project code as Key and "code - name" as Value. The leading
                // entry has an empty key, so choosing it saves an alert with no project.
                var list = new List<KeyValuePair<string, string>>
                { new("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in pRows.Rows)
                    list.Add(new(r["code"]?.ToString()?.Trim() ?? "",
                        r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                // cmbProject gets its own copy of the list, while fList below is built from the
                // original list.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(list);
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";
                cmbProject.SelectedIndex = 0;

                // فلتر المشروع بدون العنصر الفارغ من النموذج
                var fList = new List<KeyValuePair<string, string>>
                { new("", _language == 0 ? "— الكل —" : "— All —") };
                // Starting at 1 skips the form's None entry, so in the filter the empty key means
                // All and LoadData adds no project condition.
                for (int i = 1; i < list.Count; i++) fList.Add(list[i]);
                cmbFilterProject.ItemsSource = fList;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            try
            {
                // Rows come in sort_order, so the first row read here becomes _topPriority.
                var prRows = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({pName}, ename) AS prname, color FROM task_priorities WHERE is_deleted=0 ORDER BY sort_order");
                var pList = new List<KeyValuePair<string, string>>
                { new("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in prRows.Rows)
                    pList.Add(new(r["code"]?.ToString()?.Trim() ?? "",
                        r["prname"]?.ToString()?.Trim() ?? ""));

                // With no priority rows _topPriority stays empty, the Top Priority counter shows 0
                // and auto alerts get an empty priority.
                if (prRows.Rows.Count > 0)
                    _topPriority = prRows.Rows[0]["code"]?.ToString()?.Trim() ?? "";

                cmbPriority.ItemsSource = pList;
                cmbPriority.DisplayMemberPath = "Value";
                cmbPriority.SelectedValuePath = "Key";
                cmbPriority.SelectedIndex = 0;
            }
            catch { }

            try
            {
                string eName = _language == 0 ? "full_name_ar" : "full_name_en";
                // Lists only engineers active in both project_engineers and employees. The codes
                // are compared after trimming, so padded codes still match.
                var engRows = DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{eName}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                var eList = new List<KeyValuePair<string, string>>
                { new("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in engRows.Rows)
                    eList.Add(new(r["emp_code"]?.ToString()?.Trim() ?? "",
                        r["emp_code"]?.ToString()?.Trim() + " - " + r["ename"]?.ToString()?.Trim()));
                cmbResponsible.ItemsSource = eList;
                cmbResponsible.DisplayMemberPath = "Value";
                cmbResponsible.SelectedValuePath = "Key";
                cmbResponsible.SelectedIndex = 0;
            }
            catch { }

            // Type and status lists are fixed in code rather than read from the database, so these
            // two combos always have items even when every query above fails.
            BuildTypeCombo();
            BuildStatusCombo();
        }

        private void BuildTypeCombo()
        {
            // The Key is what is stored in alert_type and the Value is only shown. The auto scan
            // writes the same keys: Collection, Financial, Schedule, Quality, Safety and Supply.
            var items = new List<KeyValuePair<string, string>>
            {
                new("Financial",  _language == 0 ? "مالي"   : "Financial"),
                new("Schedule",   _language == 0 ? "زمني"   : "Schedule"),
                new("Collection", _language == 0 ? "تحصيل"  : "Collection"),
                new("Supply",     _language == 0 ? "توريد"  : "Supply"),
                new("Quality",    _language == 0 ? "جودة"   : "Quality"),
                new("Safety",     _language == 0 ? "سلامة"  : "Safety")
            };
            cmbAlertType.ItemsSource = items;
            cmbAlertType.DisplayMemberPath = "Value";
            cmbAlertType.SelectedValuePath = "Key";
            cmbAlertType.SelectedIndex = 0;
        }

        private void BuildStatusCombo()
        {
            // UpdateDashboard compares status against the literal keys Open and Closed, so an
            // InProgress alert counts toward neither of those counters.
            var items = new List<KeyValuePair<string, string>>
            {
                new("Open",       _language == 0 ? "مفتوح"        : "Open"),
                new("InProgress", _language == 0 ? "قيد المعالجة" : "InProgress"),
                new("Closed",     _language == 0 ? "مغلق"         : "Closed")
            };
            cmbAlertStatus.ItemsSource = items;
            cmbAlertStatus.DisplayMemberPath = "Value";
            cmbAlertStatus.SelectedValuePath = "Key";
            cmbAlertStatus.SelectedIndex = 0;
        }

        // ===== EVENTS =====

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds _items from the database using the filter controls, then refreshes counters and
        /// the record count. Any exception leaves the list empty and shows the message in the
        /// status bar.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                string pName = _language == 0 ? "aname" : "ename";
                string eName = _language == 0 ? "full_name_ar" : "full_name_en";
                // An empty selection, either the All entry or no items at all, means no project
                // condition.
                var prj = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";

                string filter = "WHERE r.is_deleted=0";
                if (!string.IsNullOrEmpty(prj))
                    filter += $" AND LTRIM(RTRIM(r.project_code)) = N'{DatabaseHelper.SafeString(prj)}'";
                // Each date bound is added only when its text parses. Clearing both pickers loads
                // alerts of any date.
                if (DateTime.TryParse(dpFrom.Text, out var fr))
                    filter += $" AND r.alert_date >= '{fr:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out var to))
                    filter += $" AND r.alert_date <= '{to:yyyy-MM-dd}'";

                // The left joins keep alerts whose project, responsible or priority code no longer
                // matches a row; their names then come back empty. Results are newest alert date
                // first, and ties go by descending Id.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT r.*, ISNULL(p.{pName}, p.ename) AS prj_name,
       ISNULL(e.{eName}, e.full_name_en) AS resp_name,
       ISNULL(t.{pName}, t.ename) AS pri_name, t.color AS pri_color
FROM {TABLE_NAME} r
LEFT JOIN projects p ON LTRIM(RTRIM(r.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(r.responsible)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN task_priorities t ON LTRIM(RTRIM(r.priority_code)) = LTRIM(RTRIM(t.code))
{filter} ORDER BY r.alert_date DESC, r.Id DESC");

                foreach (DataRow r in dt.Rows)
                {
                    // Each date column is checked for DBNull before conversion, so a missing date
                    // becomes null rather than throwing.
                    _items.Add(new ExecAlertRow
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        AlertDate = r["alert_date"] != DBNull.Value
                            ? Convert.ToDateTime(r["alert_date"]) : (DateTime?)null,
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        AlertType = r["alert_type"]?.ToString()?.Trim() ?? "",
                        Description = r["description"]?.ToString()?.Trim() ?? "",
                        PriorityCode = r["priority_code"]?.ToString()?.Trim() ?? "",
                        PriorityName = r["pri_name"]?.ToString()?.Trim() ?? "",
                        PriorityColor = r["pri_color"]?.ToString()?.Trim() ?? "#64748B",
                        Responsible = r["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = r["resp_name"]?.ToString()?.Trim() ?? "",
                        RequiredAction = r["required_action"]?.ToString()?.Trim() ?? "",
                        DueDate = r["due_date"] != DBNull.Value
                            ? Convert.ToDateTime(r["due_date"]) : (DateTime?)null,
                        CloseDate = r["close_date"] != DBNull.Value
                            ? Convert.ToDateTime(r["close_date"]) : (DateTime?)null,
                        Status = r["alert_status"]?.ToString()?.Trim() ?? "Open",
                        IsAuto = DatabaseHelper.ToBool(r["is_auto"], false),
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                // Counters are computed from the freshly filled list, so they always match the
                // grid.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} تنبيه" : $"{_items.Count} alerts";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Counts over the loaded rows only. For example, 5 rows with statuses Open, Open,
        /// InProgress, Closed and Closed show Total 5, Open 2 and Closed 2.
        /// </summary>
        private void UpdateDashboard()
        {
            txtTotal.Text = _items.Count.ToString();
            txtOpen.Text = _items.Count(x => x.Status == "Open").ToString();
            // An alert is overdue when its due date is before today and it is not Closed. An
            // InProgress alert due yesterday counts; one due today does not.
            txtOverdue.Text = _items.Count(x => x.DueDate.HasValue
                && x.DueDate.Value.Date < DateTime.Today
                && x.Status != "Closed").ToString();
            // Counts rows whose priority equals the first priority by sort_order, or 0 when no
            // priority exists.
            txtCritical.Text = string.IsNullOrEmpty(_topPriority)
                ? "0" : _items.Count(x => x.PriorityCode == _topPriority).ToString();
            txtClosed.Text = _items.Count(x => x.Status == "Closed").ToString();
        }

        private static string Inv(decimal d)
            => d.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns 0 for null, DBNull or any value Convert cannot turn into a decimal, so a bad
        /// amount never stops a scan.
        /// </summary>
        private static decimal Dec(object? o)
        {
            if (o == null || o == DBNull.Value) return 0m;
            try { return Convert.ToDecimal(o, System.Globalization.CultureInfo.InvariantCulture); }
            catch { return 0m; }
        }

        // ===== SAVE / NEW / DELETE / PRINT =====

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // The same button inserts or updates depending on whether a row was selected. Edit
            // rights are checked for updates and add rights for inserts.
            bool isEdit = !string.IsNullOrEmpty(_editId);
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE)
                       : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }

            // The plan limit check applies only to new alerts; editing an existing one is not
            // limited.
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out var limitErr))
            { msgs.Show(limitErr); return; }
            try
            {
                // The description is trimmed and escaped before the empty check, so a description
                // made only of spaces is rejected.
                string desc = DatabaseHelper.SafeString(txtDescription.Text?.Trim() ?? "");
                if (string.IsNullOrEmpty(desc))
                {
                    msgs.Show(_language == 0 ? "يرجى إدخال وصف التنبيه" : "Enter the alert description");
                    return;
                }
                string prj = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // These fallbacks apply when a combo has no selection. Type then saves as
                // Financial, status as Open, and project, priority and responsible as empty text.
                string aType = cmbAlertType.SelectedValue?.ToString()?.Trim() ?? "Financial";
                string pri = cmbPriority.SelectedValue?.ToString()?.Trim() ?? "";
                string resp = cmbResponsible.SelectedValue?.ToString()?.Trim() ?? "";
                string status = cmbAlertStatus.SelectedValue?.ToString()?.Trim() ?? "Open";
                string action = DatabaseHelper.SafeString(txtRequiredAction.Text?.Trim() ?? "");
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                // Each date becomes a quoted yyyy-MM-dd literal, or the unquoted word NULL when
                // the picker text does not parse. An empty due or close date is therefore stored
                // as NULL.
                string adDate = DateTime.TryParse(dpAlertDate.Text, out var d1)
                    ? $"'{d1:yyyy-MM-dd}'" : "NULL";
                string dueDate = DateTime.TryParse(dpDueDate.Text, out var d2)
                    ? $"'{d2:yyyy-MM-dd}'" : "NULL";
                string clsDate = DateTime.TryParse(dpCloseDate.Text, out var d3)
                    ? $"'{d3:yyyy-MM-dd}'" : "NULL";

                if (isEdit)
                {
                    // Rows are matched on the alert code rather than on Id. The modifier is
                    // recorded from App.UserCode, with the server time.
                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE {TABLE_NAME} SET alert_date={adDate}, project_code=N'{DatabaseHelper.SafeString(prj)}',
                        alert_type=N'{DatabaseHelper.SafeString(aType)}', description=N'{desc}',
                        priority_code=N'{DatabaseHelper.SafeString(pri)}', responsible=N'{DatabaseHelper.SafeString(resp)}',
                        required_action=N'{action}', due_date={dueDate}, close_date={clsDate},
                        alert_status=N'{DatabaseHelper.SafeString(status)}', notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        // The sync record carries the code and text fields only; the date columns
                        // written above are not included in it.
                        var pkUpd = new { code = _editId, project_code = prj, alert_type = aType,
                            description = desc, priority_code = pri, responsible = resp,
                            required_action = action, alert_status = status, notes };
                        _syncService.TrackUpdate(TABLE_NAME, 0, pkUpd, pkUpd);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The sequential code with prefix AL- is generated together with the insert,
                    // whose text carries an @code placeholder. The returned code is what the
                    // status message shows and what is tracked.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "AL-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, alert_date, project_code, alert_type, description, priority_code, responsible, required_action,
                         due_date, close_date, alert_status, is_auto, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {adDate}, N'{DatabaseHelper.SafeString(prj)}', N'{DatabaseHelper.SafeString(aType)}', N'{desc}',
                         N'{DatabaseHelper.SafeString(pri)}', N'{DatabaseHelper.SafeString(resp)}', N'{action}',
                         {dueDate}, {clsDate}, N'{DatabaseHelper.SafeString(status)}', 0, N'{notes}',
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        var pkIns = new { code, project_code = prj, alert_type = aType,
                            description = desc, priority_code = pri, responsible = resp,
                            required_action = action, alert_status = status,
                            is_auto = false, notes, is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, pkIns);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }
                // Reloading and then resetting the form clears _editId, so the next Save is an
                // insert unless a row is selected again.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns the form to new-record mode. Clearing _editId here is what turns Save back into
        /// an insert.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // Each combo is reset only when it has items, because a failed lookup query in
            // LoadCombos leaves its combo empty.
            if (cmbProject.Items.Count > 0) cmbProject.SelectedIndex = 0;
            if (cmbAlertType.Items.Count > 0) cmbAlertType.SelectedIndex = 0;
            if (cmbPriority.Items.Count > 0) cmbPriority.SelectedIndex = 0;
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            if (cmbAlertStatus.Items.Count > 0) cmbAlertStatus.SelectedIndex = 0;
            txtDescription.Text = "";
            txtRequiredAction.Text = "";
            txtNotes.Text = "";
            // The alert date defaults to today; due and close dates are left blank so Save writes
            // NULL for them.
            dpAlertDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpDueDate.Text = "";
            dpCloseDate.Text = "";
            txtDescription.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With nothing selected there is no code to delete.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا التنبيه؟" : "Delete this alert?")) return;
            try
            {
                // Deletion is soft: the row stays with is_deleted set to 1. LoadData filters on
                // is_deleted=0, so the alert drops out of the grid and the counters.
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    var pkDel = new { code = _editId, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, pkDel, pkDel);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Loads the selected alert into the form and sets _editId, switching Save to update mode.
        /// When the grid is cleared during LoadData the selection is not a row, so nothing changes.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is not ExecAlertRow row) return;
            _editId = row.Code;
            txtCode.Text = row.Code;
            // If a stored code is no longer among a combo's items, that combo ends with no
            // selection, and Save then uses the fallback value for that field.
            cmbProject.SelectedValue = row.ProjectCode;
            cmbAlertType.SelectedValue = row.AlertType;
            cmbPriority.SelectedValue = row.PriorityCode;
            cmbResponsible.SelectedValue = row.Responsible;
            cmbAlertStatus.SelectedValue = row.Status;
            txtDescription.Text = row.Description;
            txtRequiredAction.Text = row.RequiredAction;
            txtNotes.Text = row.Notes;
            dpAlertDate.Text = row.AlertDate?.ToString("yyyy-MM-dd") ?? "";
            dpDueDate.Text = row.DueDate?.ToString("yyyy-MM-dd") ?? "";
            dpCloseDate.Text = row.CloseDate?.ToString("yyyy-MM-dd") ?? "";
        }

        // ===== AUTO GENERATION =====
        // Scans the existing data and raises a dated alert for each problem found.
        // An open alert with the same project, type and description is not raised again.

        private void BtnAutoGenerate_Click(object s, RoutedEventArgs e)
        {
            // Auto generation inserts rows, so it needs add rights and passes the same plan limit
            // check as a manual insert.
            if (!PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // حد الخطة — التوليد التلقائي عملية إضافة
            if (!FeatureGate.CanPerformAction(FEATURE, _language, out var limitErr))
            { msgs.Show(limitErr); return; }
            int generated = 0;
            // The set compares case-insensitively, so keys that differ only in letter case count
            // as the same alert.
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string today = DateTime.Today.ToString("yyyy-MM-dd");

            // مفاتيح التنبيهات المفتوحة القائمة حتى لا يتكرر نفس التنبيه
            try
            {
                // A NULL status counts as Open here. Alerts that are InProgress or Closed do not
                // block a new alert with the same key.
                var ex = DatabaseHelper.ExecuteQuery(
                    $"SELECT project_code, alert_type, description FROM {TABLE_NAME} WHERE is_deleted=0 " +
                    "AND ISNULL(alert_status,N'Open')=N'Open'");
                // Every row contributes a key, and an empty string stands in for a NULL project,
                // type or description.
                foreach (DataRow r in ex.Rows)
                    existing.Add(DupKey(r["project_code"]?.ToString() ?? "",
                        r["alert_type"]?.ToString() ?? "", r["description"]?.ToString() ?? ""));
            }
            catch { }

            // 1. Receivables not collected past the due date.
            try
            {
                // Sums the unpaid remainder per project over receivables that are past their due
                // date and still have something left to collect.
                var ov = DatabaseHelper.ExecuteQuery($@"
SELECT project_code, ISNULL(SUM(remaining),0) AS rem FROM project_receivables
WHERE is_deleted=0 AND remaining > 0 AND due_date < '{today}'
GROUP BY project_code");
                foreach (DataRow r in ov.Rows)
                {
                    string prj = r["project_code"]?.ToString()?.Trim() ?? "";
                    decimal amt = Dec(r["rem"]);
                    // Amounts use N2 with the invariant culture, so 12345.6 is written 12,345.60
                    // in both languages. Because the amount is part of the description, a changed
                    // amount gives a new key and raises a fresh alert.
                    string info = _language == 0
                        ? $"المشروع {prj}: مستحقات متأخرة بقيمة {amt.ToString("N2", System.Globalization.CultureInfo.InvariantCulture)} لم تُحصّل"
                        : $"Project {prj}: overdue receivables of {amt.ToString("N2", System.Globalization.CultureInfo.InvariantCulture)} not collected";
                    if (InsertAuto(prj, "Collection", info, existing)) generated++;
                }
            }
            catch { }

            // 2. Cost dimensions over budget — only where a budget was entered.
            try
            {
                // The per-row condition keeps only items that are over budget, so the sums cover
                // overrunning items alone.
                var ov = DatabaseHelper.ExecuteQuery(@"
SELECT project_code, ISNULL(SUM(actual_amount),0) AS act, ISNULL(SUM(budget_amount),0) AS bud
FROM cost_budget_items
WHERE is_deleted=0 AND budget_amount > 0 AND actual_amount > budget_amount
GROUP BY project_code");
                foreach (DataRow r in ov.Rows)
                {
                    string prj = r["project_code"]?.ToString()?.Trim() ?? "";
                    decimal act = Dec(r["act"]);
                    decimal bud = Dec(r["bud"]);
                    // For example, an item with actual 120 against budget 100 is included, while
                    // one with actual 50 against budget 80 is filtered out. The alert then reports
                    // an overrun of 20.00.
                    decimal over = act - bud;
                    string info = _language == 0
                        ? "المشروع " + prj + ": تجاوز الميزانية بمقدار " + over.ToString("N2", System.Globalization.CultureInfo.InvariantCulture)
                        : "Project " + prj + ": budget exceeded by " + over.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
                    if (InsertAuto(prj, "Financial", info, existing)) generated++;
                }
            }
            catch { }

            // 3. Behind schedule: delayed activities or actual progress more than 10 points behind plan.
            try
            {
                // An activity counts when its status is Delayed or when planned minus actual
                // percent exceeds 10. Planned 60 against actual 45 gives 15 and counts; planned 55
                // against actual 45 gives exactly 10 and does not.
                var ov = DatabaseHelper.ExecuteQuery(@"
SELECT project_code, COUNT(*) AS cnt FROM schedule_activities
WHERE is_deleted=0 AND (ISNULL(activity_status,N'') = N'Delayed' OR (ISNULL(planned_pct,0) - ISNULL(actual_pct,0)) > 10)
GROUP BY project_code");
                foreach (DataRow r in ov.Rows)
                {
                    string prj = r["project_code"]?.ToString()?.Trim() ?? "";
                    // The count appears in the description, so a change in the number of late
                    // activities gives a new key and a new alert.
                    int cnt = r["cnt"] != DBNull.Value ? Convert.ToInt32(r["cnt"]) : 0;
                    string info = _language == 0
                        ? $"المشروع {prj}: {cnt} نشاط متأخر أو بانحراف يتجاوز 10%"
                        : $"Project {prj}: {cnt} activities delayed or deviating by more than 10%";
                    if (InsertAuto(prj, "Schedule", info, existing)) generated++;
                }
            }
            catch { }

            // 4. Overdue non-conformance — quality risk not closed.
            try
            {
                // Counts NCR rows still Open whose due date is before today, one group per
                // project.
                var ov = DatabaseHelper.ExecuteQuery($@"
SELECT project_code, COUNT(*) AS cnt FROM site_ncr
WHERE is_deleted=0 AND ISNULL(ncr_status,N'')=N'Open' AND due_date < '{today}'
GROUP BY project_code");
                foreach (DataRow r in ov.Rows)
                {
                    string prj = r["project_code"]?.ToString()?.Trim() ?? "";
                    int cnt = r["cnt"] != DBNull.Value ? Convert.ToInt32(r["cnt"]) : 0;
                    string info = _language == 0
                        ? $"المشروع {prj}: {cnt} تقرير عدم مطابقة مفتوح ومتأخر"
                        : $"Project {prj}: {cnt} open overdue non-conformance reports";
                    if (InsertAuto(prj, "Quality", info, existing)) generated++;
                }
            }
            catch { }

            // 5. Overdue safety — HSE item not closed past its due date.
            try
            {
                // Same pattern for safety records: still Open and due before today.
                var ov = DatabaseHelper.ExecuteQuery($@"
SELECT project_code, COUNT(*) AS cnt FROM site_safety
WHERE is_deleted=0 AND ISNULL(safety_status,N'')=N'Open' AND due_date < '{today}'
GROUP BY project_code");
                foreach (DataRow r in ov.Rows)
                {
                    string prj = r["project_code"]?.ToString()?.Trim() ?? "";
                    int cnt = r["cnt"] != DBNull.Value ? Convert.ToInt32(r["cnt"]) : 0;
                    string info = _language == 0
                        ? $"المشروع {prj}: {cnt} سجل سلامة مفتوح ومتأخر"
                        : $"Project {prj}: {cnt} open overdue safety records";
                    if (InsertAuto(prj, "Safety", info, existing)) generated++;
                }
            }
            catch { }

            // 6. Late supply — purchase order past its expected delivery while still open.
            try
            {
                // Commitments count when they are still Open and their expected date is before
                // today.
                var ov = DatabaseHelper.ExecuteQuery($@"
SELECT project_code, COUNT(*) AS cnt FROM cost_commitments
WHERE is_deleted=0 AND ISNULL(po_status,N'')=N'Open' AND expected_date < '{today}'
GROUP BY project_code");
                foreach (DataRow r in ov.Rows)
                {
                    string prj = r["project_code"]?.ToString()?.Trim() ?? "";
                    int cnt = r["cnt"] != DBNull.Value ? Convert.ToInt32(r["cnt"]) : 0;
                    string info = _language == 0
                        ? $"المشروع {prj}: {cnt} أمر شراء تجاوز تاريخ التوريد المتوقع"
                        : $"Project {prj}: {cnt} purchase orders past the expected delivery date";
                    if (InsertAuto(prj, "Supply", info, existing)) generated++;
                }
            }
            catch { }

            // Each of the six checks sits in its own try, so a failing query silently skips only
            // that check. The message reports only the inserts that succeeded.
            msgs.Show(_language == 0
                ? $"✅ تم توليد {generated} تنبيه"
                : $"✅ {generated} alerts generated");
            LoadData();
            BtnNew_Click(null, null);
        }

        /// <summary>
        /// Builds the duplicate key from the trimmed project, type and description joined by a
        /// vertical bar, for example P1|Safety|text.
        /// </summary>
        private static string DupKey(string prj, string type, string desc)
            => $"{prj.Trim()}|{type.Trim()}|{desc.Trim()}";

        /// <summary>
        /// Inserts one open automatic alert unless its key is already known. Returns true only when
        /// the insert went through, and callers use that to count generated alerts.
        /// </summary>
        private bool InsertAuto(string prj, string atype, string desc, HashSet<string> existing)
        {
            try
            {
                string key = DupKey(prj, atype, desc);
                // A project with the same type and the same description text that is still open is
                // skipped. The text is language-dependent, so a scan run in the other language
                // produces different keys.
                if (existing.Contains(key)) return false;

                string safeDesc = DatabaseHelper.SafeString(desc);
                string safePrj = DatabaseHelper.SafeString(prj);
                // Every auto alert gets the top priority, which is empty when no priority exists.
                string safePri = DatabaseHelper.SafeString(_topPriority);
                string toDay = DateTime.Today.ToString("yyyy-MM-dd");

                // The alert is dated today, marked Open with is_auto set to 1, and has no
                // responsible person, required action, due date or close date.
                string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "AL-", 4,
                    $@"INSERT INTO {TABLE_NAME}
                    (code, alert_date, project_code, alert_type, description, priority_code, responsible, required_action,
                     due_date, close_date, alert_status, is_auto, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (@code, '{toDay}', N'{safePrj}', N'{DatabaseHelper.SafeString(atype)}', N'{safeDesc}',
                     N'{safePri}', N'', N'', NULL, NULL, N'Open', 1, N'',
                     0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                if (_syncService != null)
                {
                    var pkIns = new { code, project_code = prj, alert_type = atype,
                        description = safeDesc, priority_code = _topPriority, alert_status = "Open",
                        is_auto = true, is_deleted = false };
                    _syncService.TrackInsert(TABLE_NAME, 0, pkIns);
                }
                // The key is added after a successful insert, so a repeated row later in the same
                // scan is not inserted twice.
                existing.Add(key);
                return true;
            }
            catch { return false; }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty list stops here, so the preview never opens without rows.
                if (_items.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The sub-header repeats the record count and the current Open and Overdue
                // counters, in the page language.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblOpen.Text}: {txtOpen.Text} | {lblOverdue.Text}: {txtOverdue.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Column widths, headers and positions are shared App fields. Each slot is reset
                // before this page sets its own nine columns, so no earlier values remain in the
                // slots this report does not use.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++)
                { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // The nine widths are relative sizes, with the description column the widest at 8.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 8; App.rep_cols_w[6] = 3;
                App.rep_cols_w[7] = 4; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 3;

                // Report headers are taken from the grid column headers, which ApplyLanguage has
                // already localized.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colType.Header?.ToString() ?? "";
                App.rep_cols[5] = colDesc.Header?.ToString() ?? "";
                App.rep_cols[6] = colPriority.Header?.ToString() ?? "";
                App.rep_cols[7] = colResponsible.Header?.ToString() ?? "";
                App.rep_cols[8] = colDue.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";

                // Each data array holds one slot more than the rows. Only data1 to data9 are
                // filled; the extra slot and the remaining arrays keep null entries.
                int rows = _items.Count + 1;
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows];
                App.data4 = new string[rows]; App.data5 = new string[rows]; App.data6 = new string[rows];
                App.data7 = new string[rows]; App.data8 = new string[rows]; App.data9 = new string[rows];
                App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows]; App.data21 = new string[rows];
                App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows];
                App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows];
                App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows];
                App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows];
                App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows];
                App.datalast3 = new string[rows]; App.datalast4 = new string[rows];
                App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows];
                App.datalast9 = new string[rows]; App.datalast10 = new string[rows];
                App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                // The color arrays are sized to match but not filled here, so every row keeps the
                // default color value.
                App.data_back_color = new System.Drawing.Color[rows];
                App.data_Fore_color = new System.Drawing.Color[rows];

                // Display properties are used for dates, type and status, so the printout shows
                // the same text as the grid rather than the stored keys.
                for (int i = 0; i < _items.Count; i++)
                {
                    var r = _items[i];
                    App.data1[i] = r.Code;
                    App.data2[i] = r.AlertDateDisplay;
                    App.data3[i] = r.ProjectName;
                    App.data4[i] = r.AlertTypeDisplay;
                    App.data5[i] = r.Description;
                    App.data6[i] = r.PriorityName;
                    App.data7[i] = r.ResponsibleName;
                    App.data8[i] = r.DueDateDisplay;
                    App.data9[i] = r.StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes, and the App fields set above are
                // what the preview reads.
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Collapsing only hides the page; its fields, form contents and loaded rows stay as they
        /// were.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object s, RoutedEventArgs e)
            => Windows.ProjectsHelp.Show(this, nameof(ExecAlertsPage), _language);

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through that window; otherwise it is
            // detached from a ContentControl parent. In any other host nothing happens.
            if (Window.GetWindow(this) is desktop m) m.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failure while showing the toast is ignored, so the status text and indicator are
            // still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator turns green for success and red for failure.
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ===== THEME & LANGUAGE =====

        public void ApplyTheme(bool isDarkMode)
        {
            // Replaces the brushes stored under these keys in the page's own resources, and sets
            // the main grid background directly.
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
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The form card background is set directly as well, matching the card brush of the
            // chosen theme.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // Refreshing the items makes the grid render its rows again after the brushes change.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Turns a hex color text into a new solid brush on each call; an invalid text throws from
        /// ColorConverter.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Sets every visible label, button text and column header in one language. The column
            // headers also become the print headers.
            if (_language == 0)
            {
                // Arabic lays the whole page out right to left; English switches it back to left
                // to right.
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "التنبيهات التنفيذية";
                txtPageSubtitle.Text = "متابعة المخاطر والانحرافات التي تحتاج قراراً إدارياً";
                lblGridTitle.Text = "سجل التنبيهات"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:";
                txtGenerateBtn.Text = "تحميل"; txtAutoGenerateBtn.Text = "توليد تنبيهات تلقائية";
                lblCode.Text = "🔢 التنبيه:"; lblProject.Text = "📁 المشروع:";
                lblAlertDate.Text = "📅 التاريخ:"; lblAlertType.Text = "🏷️ نوع التنبيه:";
                lblPriority.Text = "🔺 الأولوية:"; lblResponsible.Text = "👤 المسؤول:";
                lblDueDate.Text = "📅 الاستحقاق:"; lblCloseDate.Text = "✅ الإغلاق:";
                lblStatus.Text = "🚦 الحالة:"; lblDescription.Text = "📝 الوصف:";
                lblRequiredAction.Text = "🛠️ الإجراء المطلوب:"; lblNotes.Text = "🗒️ ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblTotal.Text = "إجمالي التنبيهات"; lblOpen.Text = "مفتوح";
                lblOverdue.Text = "متأخر"; lblCritical.Text = "أولوية قصوى"; lblClosed.Text = "مغلق";
                colCode.Header = "التنبيه"; colDate.Header = "التاريخ"; colProject.Header = "المشروع";
                colType.Header = "النوع"; colDesc.Header = "الوصف"; colPriority.Header = "الأولوية";
                colResponsible.Header = "المسؤول"; colDue.Header = "الاستحقاق"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 التوليد التلقائي يفحص التحصيل والتكاليف والبرنامج الزمني والجودة والسلامة والتوريد";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Executive Alerts";
                txtPageSubtitle.Text = "Track risks and deviations that need a management decision";
                lblGridTitle.Text = "Alerts Log"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:";
                txtGenerateBtn.Text = "Load"; txtAutoGenerateBtn.Text = "Auto-generate alerts";
                lblCode.Text = "🔢 Alert:"; lblProject.Text = "📁 Project:";
                lblAlertDate.Text = "📅 Date:"; lblAlertType.Text = "🏷️ Alert Type:";
                lblPriority.Text = "🔺 Priority:"; lblResponsible.Text = "👤 Responsible:";
                lblDueDate.Text = "📅 Due:"; lblCloseDate.Text = "✅ Closed:";
                lblStatus.Text = "🚦 Status:"; lblDescription.Text = "📝 Description:";
                lblRequiredAction.Text = "🛠️ Required Action:"; lblNotes.Text = "🗒️ Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblTotal.Text = "Total Alerts"; lblOpen.Text = "Open";
                lblOverdue.Text = "Overdue"; lblCritical.Text = "Top Priority"; lblClosed.Text = "Closed";
                colCode.Header = "Alert"; colDate.Header = "Date"; colProject.Header = "Project";
                colType.Header = "Type"; colDesc.Header = "Description"; colPriority.Header = "Priority";
                colResponsible.Header = "Responsible"; colDue.Header = "Due"; colStatus.Header = "Status";
                txtHint.Text = "💡 Auto-generation scans collections, costs, schedule, quality, safety and supply";
            }
        }
    }
}

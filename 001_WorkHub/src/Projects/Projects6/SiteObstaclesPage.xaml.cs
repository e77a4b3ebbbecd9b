/*
 * Provides a page for logging site obstacles, backed by the site_obstacles table, with a
 * filterable grid, an edit form, summary counters and a printable report. The constructor checks
 * permissions, fills the lookup combos, applies language and theme, loads the last 30 days of rows
 * and resets the form. LoadData fills the shared _items collection, which drives the grid, the
 * dashboard counters and the print arrays. _editId links grid selection to the form: when it is
 * empty, Save inserts a new row; otherwise Save and Delete act on that code. Every write reloads
 * the grid and resets the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects6
{
    public partial class SiteObstaclesPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Table name used in every SELECT, UPDATE and INSERT here, and passed to the sync tracker
        /// as the table key.
        /// </summary>
        private const string TABLE_NAME = "site_obstacles";
        /// <summary>
        /// Feature key passed to PermissionGate, FeatureGate and the attachments window, so all
        /// gates on this page check the same feature.
        /// </summary>
        private const string FEATURE = "quality_safety";

        /// <summary>
        /// Zero selects Arabic text, right-to-left layout and the Arabic name columns; any other
        /// value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction throws, so every sync call
        /// below checks for null first.
        /// </summary>
        private Work_Hub.Services.SyncService _syncService;
        /// <summary>
        /// Bound to the grid in the constructor; UpdateDashboard, the record count and the print
        /// report all read from this collection.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<ObstacleItem> _items =
            new System.Collections.ObjectModel.ObservableCollection<ObstacleItem>();
        /// <summary>
        /// Empty means the form holds a new, unsaved obstacle. Otherwise it holds the code of the
        /// row picked in the grid, and that code is the key for UPDATE, soft delete and
        /// attachments.
        /// </summary>
        private string _editId = "";

        public SiteObstaclesPage()
        {
            InitializeComponent();
            // When access is denied the constructor stops here, so no combos, data or event
            // handlers are set up.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE)) return;
            // Runs on Loaded, after the buttons exist in the visual tree, so button-level
            // permissions can be applied to them.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Sets the language on ObstacleItem before any items are created from rows.
            ObstacleItem.SetLanguage(_language);

            // A failure to build the sync service is swallowed, which leaves it null, and the page
            // still works against the database alone.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Work_Hub.Services.SyncService(App.dbConns); } catch { }

            // Combos must be filled before LoadData reads the project filter and before
            // BtnNew_Click sets default indexes.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Binding the ObservableCollection once means later Clear and Add calls update the
            // grid without rebinding.
            dgData.ItemsSource = _items;

            // The delay is recalculated when a date picker loses focus, not on every keystroke.
            dpImpactStart.LostFocus += Dates_Changed;
            dpImpactEnd.LostFocus += Dates_Changed;

            // The default filter window runs from 30 days ago to today, inclusive. LoadData parses
            // these texts back into dates.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            LoadData();
            // Called with null arguments to put the form into new-record mode after the first
            // load.
            BtnNew_Click(null, null);
        }

        // ==================== COMBOS ====================
        private void LoadCombos()
        {
            // The Arabic name column is used when _language is 0. The ISNULL in each query falls
            // back to ename, so rows without a localized name still show text.
            string nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                // Key is the trimmed project code, which is saved and filtered on. Value is "code
                // - name" for display.
                var pList = new List<KeyValuePair<string, string>>();
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    pList.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "",
                        r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                // Each combo gets its own list copy because the filter combo gets an extra "All"
                // entry that the form combo must not have.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(pList);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";

                // The leading entry has an empty key, which LoadData reads as "no project filter".
                var filterList = new List<KeyValuePair<string, string>>
                { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                filterList.AddRange(pList);
                cmbFilterProject.ItemsSource = filterList;
                cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            // owners — project engineers
            try
            {
                string engCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Codes are compared after LTRIM/RTRIM, so padded codes in either table still
                // match. Only active, non-deleted engineers who are also active employees are
                // listed.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{engCol}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // An empty key stands for no internal owner and is saved as an empty string.
                var list = new List<KeyValuePair<string, string>>
                { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in dt.Rows)
                    list.Add(new KeyValuePair<string, string>(r["emp_code"]?.ToString()?.Trim() ?? "",
                        r["emp_code"]?.ToString()?.Trim() + " - " + r["ename"]?.ToString()?.Trim()));
                cmbOwner.ItemsSource = list;
                cmbOwner.DisplayMemberPath = "Value"; cmbOwner.SelectedValuePath = "Key";
                cmbOwner.SelectedIndex = 0;
            }
            catch { }

            // categories
            try
            {
                // Categories are listed in sort_order. Unlike projects, the display text is the
                // name only, without the code.
                var list = new List<KeyValuePair<string, string>>
                { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS gname FROM site_obstacle_categories WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order").Rows)
                    list.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "",
                        r["gname"]?.ToString()?.Trim() ?? ""));
                cmbCategory.ItemsSource = list;
                cmbCategory.DisplayMemberPath = "Value"; cmbCategory.SelectedValuePath = "Key";
                cmbCategory.SelectedIndex = 0;
            }
            catch { }

            BuildStatusCombo();
        }

        /// <summary>
        /// The keys are the values stored in obstacle_status. UpdateDashboard compares against
        /// "Open" and "Closed", so those keys must stay exactly as they are. The first entry,
        /// "Open", is the default for new records.
        /// </summary>
        private void BuildStatusCombo()
        {
            var statuses = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Open",       _language == 0 ? "مفتوح" : "Open"),
                new KeyValuePair<string, string>("InProgress", _language == 0 ? "قيد المعالجة" : "In Progress"),
                new KeyValuePair<string, string>("Closed",     _language == 0 ? "مغلق" : "Closed"),
                new KeyValuePair<string, string>("Escalated",  _language == 0 ? "مُصعّد" : "Escalated")
            };
            cmbStatus.ItemsSource = statuses;
            cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// Reloads the grid using the current project filter and date range.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) { LoadData(); }

        private void LoadData()
        {
            // The collection is cleared before the query, so when the query fails the grid and
            // counters show no rows rather than stale ones.
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string engCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // An empty value, from the "All" entry or no selection, adds no project condition.
                string f = (cmbFilterProject.SelectedValue?.ToString()?.Trim()) ?? "";
                string where = "WHERE o.is_deleted=0";
                if (!string.IsNullOrEmpty(f))
                    where += " AND LTRIM(RTRIM(o.project_code)) = N'" + DatabaseHelper.SafeString(f) + "'";
                // Each date bound is added only if its text parses, and both bounds are inclusive.
                // For example, From of 30 days ago and To of today gives log_date between those
                // two days, both included.
                if (DateTime.TryParse(dpFrom.Text, out DateTime fd))
                    where += $" AND o.log_date >= '{fd:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out DateTime td))
                    where += $" AND o.log_date <= '{td:yyyy-MM-dd}'";

                // LEFT JOINs keep obstacles whose project, owner or category has no matching row;
                // their display names then come back empty. Rows are sorted by log date, newest
                // first, and by Id descending among rows of the same day.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT o.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(e.{engCol}, e.full_name_en) AS own_name,
       ISNULL(g.{nameCol}, g.ename) AS cat_name, g.color AS cat_color
FROM {TABLE_NAME} o
LEFT JOIN projects p ON LTRIM(RTRIM(o.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(o.internal_owner)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN site_obstacle_categories g ON LTRIM(RTRIM(o.category_code)) = LTRIM(RTRIM(g.code))
{where} ORDER BY o.log_date DESC, o.Id DESC");

                foreach (DataRow r in dt.Rows)
                {
                    // Nullable date columns stay null when DBNull, and numeric columns become 0.
                    // Id is converted directly, so it must be non-null.
                    _items.Add(new ObstacleItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        LogDate = r["log_date"] != DBNull.Value ? Convert.ToDateTime(r["log_date"]) : (DateTime?)null,
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        CategoryCode = r["category_code"]?.ToString()?.Trim() ?? "",
                        CategoryName = r["cat_name"]?.ToString()?.Trim() ?? "",
                        CategoryColor = r["cat_color"]?.ToString()?.Trim() ?? "#64748B",
                        Description = r["description"]?.ToString()?.Trim() ?? "",
                        AffectedActivity = r["affected_activity"]?.ToString()?.Trim() ?? "",
                        ImpactStart = r["impact_start"] != DBNull.Value ? Convert.ToDateTime(r["impact_start"]) : (DateTime?)null,
                        ImpactEnd = r["impact_end"] != DBNull.Value ? Convert.ToDateTime(r["impact_end"]) : (DateTime?)null,
                        DelayDays = r["delay_days"] != DBNull.Value ? Convert.ToInt32(r["delay_days"]) : 0,
                        EstimatedCost = r["estimated_cost"] != DBNull.Value ? Convert.ToDecimal(r["estimated_cost"]) : 0,
                        LiableParty = r["liable_party"]?.ToString()?.Trim() ?? "",
                        InternalOwner = r["internal_owner"]?.ToString()?.Trim() ?? "",
                        OwnerName = r["own_name"]?.ToString()?.Trim() ?? "",
                        RequiredAction = r["required_action"]?.ToString()?.Trim() ?? "",
                        DueDate = r["due_date"] != DBNull.Value ? Convert.ToDateTime(r["due_date"]) : (DateTime?)null,
                        CloseDate = r["close_date"] != DBNull.Value ? Convert.ToDateTime(r["close_date"]) : (DateTime?)null,
                        Status = r["obstacle_status"]?.ToString()?.Trim() ?? "Open",
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                // Counters are refreshed only after all rows are added, so they match the grid.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} عائق" : $"{_items.Count} obstacles";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// All counters are computed from _items, so they reflect only the rows that passed the
        /// current filter.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtOpen.Text = _items.Count(x => x.Status == "Open").ToString();
            txtTotalDelay.Text = _items.Sum(x => x.DelayDays).ToString();
            txtTotalCost.Text = _items.Sum(x => x.EstimatedCost).ToString("N2");
            // A row counts as overdue when its due date is before today and its status is not
            // Closed. A row due yesterday with status Escalated counts; a row due today does not.
            txtOverdue.Text = _items.Count(x => x.DueDate.HasValue && x.DueDate.Value.Date < DateTime.Today && x.Status != "Closed").ToString();
        }

        /// <summary>
        /// First parses with the invariant culture and NumberStyles.Any, then with the current
        /// culture, and returns 0 if both fail. For example, "1,234.50" parses to 1234.50 on the
        /// first try.
        /// </summary>
        private static decimal Num(string t)
        {
            if (!decimal.TryParse((t ?? "").Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal v))
                if (!decimal.TryParse((t ?? "").Trim(), out v)) return 0;
            return v;
        }
        /// <summary>
        /// Uses current-culture integer parsing and returns 0 for empty or invalid text.
        /// </summary>
        private static int NumI(string t) { return int.TryParse((t ?? "").Trim(), out int v) ? v : 0; }
        /// <summary>
        /// Formats with the invariant culture so the SQL literal always uses "." as the decimal
        /// separator, whatever the user's culture.
        /// </summary>
        private static string Inv(decimal v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);

        private void Dates_Changed(object s, RoutedEventArgs e) { RecalcDelay(); }
        /// <summary>
        /// Counts days inclusively: a start on the 3rd and an end on the 5th gives 5 - 3 + 1 = 3.
        /// The result is 0 if either date fails to parse or the end is before the start.
        /// </summary>
        private void RecalcDelay()
        {
            int d = 0;
            if (DateTime.TryParse(dpImpactStart.Text, out DateTime a) && DateTime.TryParse(dpImpactEnd.Text, out DateTime b) && b.Date >= a.Date)
                d = (int)(b.Date - a.Date).TotalDays + 1;
            txtDelayDays.Text = d.ToString();
        }

        // ==================== CRUD ====================
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // The permission checked depends on the mode: edit rights when a record is loaded, add
            // rights otherwise.
            bool isEdit = !string.IsNullOrEmpty(_editId);
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            string limitMsg;
            // FeatureGate limits only new records; updates skip it.
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out limitMsg)) { msgs.Show(limitMsg); return; }

            try
            {
                string project = (cmbProject.SelectedValue?.ToString()?.Trim()) ?? "";
                // A project is the only required field; the method stops with a message before
                // anything is written.
                if (string.IsNullOrEmpty(project))
                { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

                // Recalculating here makes the saved delay come from the impact dates, overriding
                // any number typed into the delay box.
                RecalcDelay();
                string category = (cmbCategory.SelectedValue?.ToString()?.Trim()) ?? "";
                string owner = (cmbOwner.SelectedValue?.ToString()?.Trim()) ?? "";
                string status = (cmbStatus.SelectedValue?.ToString()?.Trim()) ?? "Open";
                int delayDays = NumI(txtDelayDays.Text);
                decimal cost = Num(txtCost.Text);

                string descVal = txtDescription.Text?.Trim() ?? "";
                string actVal = txtActivity.Text?.Trim() ?? "";
                string liableVal = txtLiable.Text?.Trim() ?? "";
                string actionVal = txtAction.Text?.Trim() ?? "";
                string notesVal = txtNotes.Text?.Trim() ?? "";
                // Each date is written either as a quoted yyyy-MM-dd literal or as bare NULL, so
                // an empty or unparseable picker clears that column.
                string logDateVal = DateTime.TryParse(dpLogDate.Text, out DateTime ld) ? $"'{ld:yyyy-MM-dd}'" : "NULL";
                string startVal = DateTime.TryParse(dpImpactStart.Text, out DateTime isd) ? $"'{isd:yyyy-MM-dd}'" : "NULL";
                string endVal = DateTime.TryParse(dpImpactEnd.Text, out DateTime ied) ? $"'{ied:yyyy-MM-dd}'" : "NULL";
                string dueVal = DateTime.TryParse(dpDueDate.Text, out DateTime dd) ? $"'{dd:yyyy-MM-dd}'" : "NULL";
                string closeVal = DateTime.TryParse(dpCloseDate.Text, out DateTime cd) ? $"'{cd:yyyy-MM-dd}'" : "NULL";

                if (isEdit)
                {
                    // Updates the row matching _editId and stamps modified_by and modified_date.
                    // The code and creation fields are left unchanged.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET log_date={logDateVal}, project_code=N'{DatabaseHelper.SafeString(project)}',
                        category_code=N'{DatabaseHelper.SafeString(category)}', description=N'{DatabaseHelper.SafeString(descVal)}', affected_activity=N'{DatabaseHelper.SafeString(actVal)}',
                        impact_start={startVal}, impact_end={endVal}, delay_days={delayDays}, estimated_cost={Inv(cost)},
                        liable_party=N'{DatabaseHelper.SafeString(liableVal)}', internal_owner=N'{DatabaseHelper.SafeString(owner)}',
                        required_action=N'{DatabaseHelper.SafeString(actionVal)}', due_date={dueVal}, close_date={closeVal},
                        obstacle_status=N'{DatabaseHelper.SafeString(status)}', notes=N'{DatabaseHelper.SafeString(notesVal)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");

                    if (_syncService != null)
                    {
                        // The same anonymous object is passed as both arguments of TrackUpdate. It
                        // carries the text and number fields but none of the dates.
                        var ro = new { code = _editId, project_code = project, category_code = category, description = descVal,
                            affected_activity = actVal, delay_days = delayDays, estimated_cost = cost,
                            liable_party = liableVal, internal_owner = owner, required_action = actionVal,
                            obstacle_status = status, notes = notesVal };
                        _syncService.TrackUpdate(TABLE_NAME, 0, ro, ro);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The insert text carries an @code placeholder and uses the "OB-" prefix with
                    // 4 as arguments. The return value is treated as the new record's code: it is
                    // shown in the status and sent to sync.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "OB-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, log_date, project_code, category_code, description, affected_activity, impact_start, impact_end,
                         delay_days, estimated_cost, liable_party, internal_owner, required_action, due_date, close_date,
                         obstacle_status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {logDateVal}, N'{DatabaseHelper.SafeString(project)}', N'{DatabaseHelper.SafeString(category)}', N'{DatabaseHelper.SafeString(descVal)}', N'{DatabaseHelper.SafeString(actVal)}', {startVal}, {endVal},
                         {delayDays}, {Inv(cost)}, N'{DatabaseHelper.SafeString(liableVal)}', N'{DatabaseHelper.SafeString(owner)}', N'{DatabaseHelper.SafeString(actionVal)}', {dueVal}, {closeVal},
                         N'{DatabaseHelper.SafeString(status)}', N'{DatabaseHelper.SafeString(notesVal)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        var ri = new { code = newCode, project_code = project, category_code = category, description = descVal,
                            affected_activity = actVal, delay_days = delayDays, estimated_cost = cost,
                            liable_party = liableVal, internal_owner = owner, required_action = actionVal,
                            obstacle_status = status, notes = notesVal, is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, ri);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // The grid is reloaded so the saved row appears, and the form is reset so the next
                // Save inserts instead of updating the same row again.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Also used as the reset step after save, delete and startup, which is why it takes null
        /// sender and args.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing the code switches Save to insert mode and disables Delete.
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // The project is set to no selection, so the user must pick one before Save passes its
            // check. The other combos go to their first entry: None for owner and category, Open
            // for status.
            cmbProject.SelectedIndex = -1;
            if (cmbCategory.Items.Count > 0) cmbCategory.SelectedIndex = 0;
            if (cmbOwner.Items.Count > 0) cmbOwner.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtDescription.Text = ""; txtActivity.Text = ""; txtAction.Text = "";
            txtLiable.Text = ""; txtNotes.Text = ""; txtCost.Text = "0"; txtDelayDays.Text = "0";
            dpLogDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpImpactStart.Text = ""; dpImpactEnd.Text = ""; dpDueDate.Text = ""; dpCloseDate.Text = "";
            cmbProject.Focus();
        }

        private void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            // Passes _editId, which is empty for an unsaved record.
            AttachmentsWindow.ShowFor(this, "Obstacle", _editId, "",
                _language, _isDarkMode, "projects", FEATURE);
        }

        /// <summary>
        /// Deletion is soft: is_deleted is set to 1. LoadData filters on is_deleted=0, so the row
        /// disappears on reload but stays in the table.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no selected record there is nothing to delete, and the method returns silently.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // Returns without any change when the user declines the confirmation.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا العائق؟" : "Delete this obstacle?")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    // Only the code and the deleted flag are sent to sync.
                    var ro = new { code = _editId, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, ro, ro);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The pattern match also ignores a null selection, such as when LoadData clears the
        /// collection, so the form keeps its contents.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is ObstacleItem item)
            {
                // Setting _editId here switches Save into update mode for this row's code.
                _editId = item.Code;
                txtCode.Text = item.Code;
                cmbProject.SelectedValue = item.ProjectCode;
                cmbCategory.SelectedValue = item.CategoryCode;
                cmbOwner.SelectedValue = item.InternalOwner;
                cmbStatus.SelectedValue = item.Status;
                txtDescription.Text = item.Description;
                txtActivity.Text = item.AffectedActivity;
                txtAction.Text = item.RequiredAction;
                txtLiable.Text = item.LiableParty;
                txtNotes.Text = item.Notes;
                // Cost is shown with two decimals; Num parses it back on save.
                txtCost.Text = item.EstimatedCost.ToString("F2");
                dpLogDate.Text = item.LogDate?.ToString("yyyy-MM-dd") ?? "";
                dpImpactStart.Text = item.ImpactStart?.ToString("yyyy-MM-dd") ?? "";
                dpImpactEnd.Text = item.ImpactEnd?.ToString("yyyy-MM-dd") ?? "";
                dpDueDate.Text = item.DueDate?.ToString("yyyy-MM-dd") ?? "";
                dpCloseDate.Text = item.CloseDate?.ToString("yyyy-MM-dd") ?? "";
                // The delay box is refilled from the impact dates rather than from the stored
                // DelayDays, matching what Save will write.
                RecalcDelay();
            }
        }

        /// <summary>
        /// Hands data to the report through App static fields, which PrintPreviewWindow reads. All
        /// of them must be set before the window is created.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty grid shows a failure status and opens no preview.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The subheader reuses the dashboard label and value texts, so it reflects the
                // most recent LoadData.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblOpen.Text}: {txtOpen.Text} | {lblTotalDelay.Text}: {txtTotalDelay.Text} | {lblTotalCost.Text}: {txtTotalCost.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Clears widths, headers and label slots that another report may have set, before
                // this page sets its own nine columns.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 7;
                App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 3;

                // Column titles come from the grid headers that ApplyLanguage set, so the report
                // follows the page language. The owner and due-date columns are not printed.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colCategory.Header?.ToString() ?? "";
                App.rep_cols[5] = colDesc.Header?.ToString() ?? "";
                App.rep_cols[6] = colActivity.Header?.ToString() ?? "";
                App.rep_cols[7] = colDelay.Header?.ToString() ?? "";
                App.rep_cols[8] = colCost.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";

                // Every data array is sized n + 1 and recreated on each print. Only data1 to data9
                // receive values; the rest stay null.
                int n = _items.Count;
                App.data1 = new string[n + 1]; App.data2 = new string[n + 1]; App.data3 = new string[n + 1];
                App.data4 = new string[n + 1]; App.data5 = new string[n + 1]; App.data6 = new string[n + 1];
                App.data7 = new string[n + 1]; App.data8 = new string[n + 1]; App.data9 = new string[n + 1];
                App.data10 = new string[n + 1]; App.data11 = new string[n + 1]; App.data12 = new string[n + 1];
                App.data13 = new string[n + 1]; App.data14 = new string[n + 1]; App.data15 = new string[n + 1];
                App.data16 = new string[n + 1]; App.data17 = new string[n + 1]; App.data18 = new string[n + 1];
                App.data19 = new string[n + 1]; App.data20 = new string[n + 1]; App.data21 = new string[n + 1];
                App.data22 = new string[n + 1]; App.data23 = new string[n + 1]; App.data24 = new string[n + 1];
                App.data25 = new string[n + 1]; App.data26 = new string[n + 1];
                App.datasignature1 = new string[n + 1]; App.datasignature2 = new string[n + 1]; App.datasignature3 = new string[n + 1];
                App.datasignature4 = new string[n + 1]; App.datasignature5 = new string[n + 1]; App.datasignature6 = new string[n + 1];
                App.datasignature7 = new string[n + 1]; App.datasignature8 = new string[n + 1]; App.datasignature9 = new string[n + 1];
                App.datasignature10 = new string[n + 1]; App.datasignature11 = new string[n + 1]; App.datasignature12 = new string[n + 1];
                App.datasignature13 = new string[n + 1]; App.datasignature14 = new string[n + 1];
                App.datalast1 = new string[n + 1]; App.datalast2 = new string[n + 1]; App.datalast3 = new string[n + 1];
                App.datalast4 = new string[n + 1]; App.datalast5 = new string[n + 1]; App.datalast6 = new string[n + 1];
                App.datalast7 = new string[n + 1]; App.datalast8 = new string[n + 1]; App.datalast9 = new string[n + 1];
                App.datalast10 = new string[n + 1]; App.datalast11 = new string[n + 1]; App.datalast12 = new string[n + 1];
                App.datalast13 = new string[n + 1]; App.datalast14 = new string[n + 1];
                App.data_back_color = new System.Drawing.Color[n + 1];
                App.data_Fore_color = new System.Drawing.Color[n + 1];

                for (int i = 0; i < n; i++)
                {
                    // Items are printed in the current grid order: newest log date first.
                    var it = _items[i];
                    App.data1[i] = it.Code;
                    App.data2[i] = it.LogDateDisplay;
                    App.data3[i] = it.ProjectName;
                    App.data4[i] = it.CategoryName;
                    App.data5[i] = it.Description;
                    App.data6[i] = it.AffectedActivity;
                    App.data7[i] = it.DelayDays.ToString();
                    App.data8[i] = it.CostDisplay;
                    App.data9[i] = it.StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                var prev = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                prev.ApplyTheme(_isDarkMode);
                prev.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its fields and loaded data are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }

        private void BtnHelp_Click(object s, RoutedEventArgs e) { ProjectsHelp.Show(this, "SiteObstaclesPage", _language); }

        /// <summary>
        /// When the page sits in the desktop window, that window closes it; otherwise the page
        /// detaches itself from a ContentControl parent. In any other host, nothing happens.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop desktop) desktop.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast errors are swallowed, so the status text and indicator below are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator takes one of two fixed colors, depending on whether the message
            // reports success or failure.
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Part of IThemeable, so it can be called from outside after construction. It stores the
        /// mode, which the print preview and attachments window reuse.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // These brushes are replaced by key in the page's own Resources, so elements that
                // reference these keys dynamically pick up the new values.
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // Refresh makes existing grid rows re-render with the new brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Creates a new brush on every call. ColorConverter throws when the text is not a valid
        /// color.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction, labels and grid column headers for the current language. The
        /// headers also become the printed column titles, so this must run before printing.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic uses right-to-left layout for the whole page.
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "عوائق الموقع"; txtPageSubtitle.Text = "تسجيل ومتابعة العوائق وأثرها على التنفيذ والتأخير والتكلفة";
                lblGridTitle.Text = "سجل العوائق"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 العائق:"; lblProject.Text = "📁 المشروع *:"; lblLogDate.Text = "📅 تاريخ التسجيل:";
                lblCategory.Text = "🏷️ التصنيف:"; lblActivity.Text = "🔧 النشاط المتأثر:"; lblImpactStart.Text = "⏱️ بداية التأثير:";
                lblImpactEnd.Text = "⏱️ نهاية التأثير:"; lblDelayDays.Text = "📉 أيام التأخير:"; lblCost.Text = "💰 التكلفة التقديرية:";
                lblStatus.Text = "🚦 الحالة:"; lblDescription.Text = "📝 وصف العائق:"; lblAction.Text = "🛠️ الإجراء المطلوب:";
                lblLiable.Text = "⚖️ الطرف المسؤول:"; lblOwner.Text = "👨‍💼 المسؤول الداخلي:"; lblDueDate.Text = "📆 الاستحقاق:";
                lblCloseDate.Text = "✅ الإغلاق:"; lblNotes.Text = "🗒️ ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد العوائق"; lblOpen.Text = "مفتوحة"; lblTotalDelay.Text = "إجمالي أيام التأخير";
                lblTotalCost.Text = "إجمالي التكلفة"; lblOverdue.Text = "متأخرة عن الاستحقاق";
                colCode.Header = "العائق"; colDate.Header = "التاريخ"; colProject.Header = "المشروع"; colCategory.Header = "التصنيف";
                colDesc.Header = "الوصف"; colActivity.Header = "النشاط المتأثر"; colDelay.Header = "أيام التأخير"; colCost.Header = "التكلفة";
                colOwner.Header = "المسؤول"; colDue.Header = "الاستحقاق"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 أيام التأخير تُحسب تلقائياً من بداية ونهاية التأثير — وثّق العائق فور حدوثه لدعم المطالبات";
            }
            else
            {
                // Any language value other than 0 gets the English texts and left-to-right layout.
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Site Obstacles"; txtPageSubtitle.Text = "Log and track obstacles with their impact on execution, delay and cost";
                lblGridTitle.Text = "Obstacles Log"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Obstacle:"; lblProject.Text = "📁 Project *:"; lblLogDate.Text = "📅 Log Date:";
                lblCategory.Text = "🏷️ Category:"; lblActivity.Text = "🔧 Affected Activity:"; lblImpactStart.Text = "⏱️ Impact Start:";
                lblImpactEnd.Text = "⏱️ Impact End:"; lblDelayDays.Text = "📉 Delay Days:"; lblCost.Text = "💰 Estimated Cost:";
                lblStatus.Text = "🚦 Status:"; lblDescription.Text = "📝 Description:"; lblAction.Text = "🛠️ Required Action:";
                lblLiable.Text = "⚖️ Liable Party:"; lblOwner.Text = "👨‍💼 Internal Owner:"; lblDueDate.Text = "📆 Due Date:";
                lblCloseDate.Text = "✅ Close Date:"; lblNotes.Text = "🗒️ Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Obstacles"; lblOpen.Text = "Open"; lblTotalDelay.Text = "Total Delay Days";
                lblTotalCost.Text = "Total Cost"; lblOverdue.Text = "Overdue";
                colCode.Header = "Obstacle"; colDate.Header = "Date"; colProject.Header = "Project"; colCategory.Header = "Category";
                colDesc.Header = "Description"; colActivity.Header = "Affected Activity"; colDelay.Header = "Delay Days"; colCost.Header = "Cost";
                colOwner.Header = "Owner"; colDue.Header = "Due Date"; colStatus.Header = "Status";
                txtHint.Text = "💡 Delay days are auto-calculated from impact start/end — log obstacles immediately to support claims";
            }
        }
    }
}

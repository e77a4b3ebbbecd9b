/*
 * Keeps a list of consultant site-visit observations in the site_consultant_visits table. The page
 * loads the list, filtered by project and visit-date range, into an observable collection bound to
 * a grid, and edits one record at a time through a form. Selecting a grid row copies its values
 * into the form and stores the row's code in _editId. Saving then either updates that code or
 * inserts a new row under a generated "CV-" code, and afterwards reloads the list and clears the
 * form. Delete only sets is_deleted, and every write is also reported to an optional SyncService.
 * Printing copies the loaded rows into App's shared report arrays and opens a preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects6
{
    public partial class SiteConsultantVisitsPage : UserControl, IThemeable
    {
        /// <summary>ملاحظات زيارات الاستشاري — ملاحظة لكل نشاط، كل واحدة بمسؤول واستحقاق.</summary>

        private const string TABLE_NAME = "site_consultant_visits";
        /// <summary>
        /// Permission and feature key shared by PermissionGate, FeatureGate and AttachmentsWindow,
        /// so every gate on this page checks the same screen.
        /// </summary>
        private const string FEATURE = "site_management";
        /// <summary>
        /// Bound to dgData once in the constructor and refilled in place by LoadData; the dashboard
        /// counters and the print export both read from this collection rather than from the
        /// database.
        /// </summary>
        private readonly ObservableCollection<ConsultantVisitItem> _items = new();
        /// <summary>
        /// 0 selects Arabic (aname and full_name_ar columns, right-to-left layout); any other value
        /// selects the English columns and labels.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Empty means the form holds a new record, so Save inserts and Delete does nothing;
        /// otherwise it holds the code of the selected row, which is the key for UPDATE, soft
        /// delete and attachments.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when no connection string is set or the constructor throws; every use is
        /// null-conditional, so saving and deleting still work without change tracking.
        /// </summary>
        private SyncService? _syncService;

        public SiteConsultantVisitsPage()
        {
            InitializeComponent();
            // When access is denied the constructor stops here, so combos, grid binding, date
            // handlers and data loading are never set up.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE))
                return;
            // Button permissions are applied on Loaded, once the buttons exist in the visual tree,
            // not during construction.
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Set before LoadData builds any items, so every item created later uses this
            // language.
            ConsultantVisitItem.SetLanguage(_language);
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // Combos must be filled before LoadData, which reads cmbFilterProject.SelectedValue;
            // index 0 there is the empty-key "All" entry, so the first load has no project filter.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            // Leaving either the due or close date picker recalculates the delay-days box.
            dpDueDate.LostFocus += Dates_Changed;
            dpCloseDate.LostFocus += Dates_Changed;
            // The default filter window runs from 30 days before today up to today, both ends
            // included by LoadData's >= and <= conditions.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            LoadData();
            // Called with null sender and args only to reset the form into new-record mode.
            BtnNew_Click(null, null);
        }

        /// <summary>
        /// Each lookup sits in its own try block, so a failing query leaves only that combo empty
        /// while the others still load.
        /// </summary>
        private void LoadCombos()
        {
            // Chooses the Arabic or English name column; the query's ISNULL falls back to ename
            // when the Arabic name is null.
            string pn = _language == 0 ? "aname" : "ename";
            try
            {
                var prjs = new List<KeyValuePair<string, string>>();
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({pn}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    prjs.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                // The edit combo gets its own copy of the list without the "All" entry, so a
                // record can never be saved with an empty project through a selected item.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(prjs);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";
                // The filter list starts with an empty-key "All" entry, which LoadData treats as
                // no project condition.
                var fprj = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— الكل —" : "— All —") };
                fprj.AddRange(prjs);
                cmbFilterProject.ItemsSource = fprj; cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key"; cmbFilterProject.SelectedIndex = 0;
            }
            catch { }
            try
            {
                string en = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only active, non-deleted project engineers who are also active employees are
                // offered; codes are trimmed on both sides of the join so padded values still
                // match.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{en}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // The leading "None" entry has an empty key, so saving with it selected stores an
                // empty responsible code.
                var es = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in dt.Rows) es.Add(new KeyValuePair<string, string>(r["emp_code"]?.ToString()?.Trim() ?? "", r["emp_code"]?.ToString()?.Trim() + " - " + r["ename"]?.ToString()?.Trim()));
                cmbResponsible.ItemsSource = es; cmbResponsible.DisplayMemberPath = "Value"; cmbResponsible.SelectedValuePath = "Key"; cmbResponsible.SelectedIndex = 0;
            }
            catch { }
            try
            {
                var pri = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
                // Priorities appear in sort_order, and each gets an empty-key "None" entry in
                // front of it.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT code, aname, ename, color FROM task_priorities WHERE is_deleted=0 ORDER BY sort_order").Rows)
                {
                    string name = _language == 0 ? (r["aname"]?.ToString()?.Trim() ?? "") : (r["ename"]?.ToString()?.Trim() ?? "");
                    // Falls back to the English name when the chosen language's name is blank.
                    if (string.IsNullOrEmpty(name)) name = r["ename"]?.ToString()?.Trim() ?? "";
                    pri.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", name));
                }
                cmbPriority.ItemsSource = pri; cmbPriority.DisplayMemberPath = "Value"; cmbPriority.SelectedValuePath = "Key"; cmbPriority.SelectedIndex = 0;
            }
            catch { }
            BuildStatusCombo();
        }

        /// <summary>
        /// The keys Open, InProgress and Closed are what gets stored in visit_status.
        /// UpdateDashboard compares against the literal "Open" and "Closed", so renaming a key
        /// changes those counts.
        /// </summary>
        private void BuildStatusCombo()
        {
            var sl = new List<KeyValuePair<string, string>>
            {
                new("Open", _language == 0 ? "مفتوح" : "Open"),
                new("InProgress", _language == 0 ? "قيد التنفيذ" : "In Progress"),
                new("Closed", _language == 0 ? "مغلق" : "Closed")
            };
            cmbStatus.ItemsSource = sl; cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key"; cmbStatus.SelectedIndex = 0;
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds _items from the database using the current filter controls, then refreshes the
        /// dashboard and the record count. Any exception is shown in the status bar and leaves
        /// whatever items were added before it failed.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                string pn = _language == 0 ? "aname" : "ename";
                string en = _language == 0 ? "full_name_ar" : "full_name_en";
                string pf = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                string cond = "WHERE m.is_deleted=0";
                // The project filter compares trimmed codes; the value goes through
                // DatabaseHelper.SafeString before being placed in the N'...' literal.
                if (!string.IsNullOrEmpty(pf)) cond += " AND LTRIM(RTRIM(m.project_code)) = N'" + DatabaseHelper.SafeString(pf) + "'";
                // A date box whose text does not parse drops that bound, so clearing both boxes
                // loads all non-deleted rows.
                if (DateTime.TryParse(dpFrom.Text, out DateTime df)) cond += $" AND m.visit_date >= '{df:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out DateTime dt)) cond += $" AND m.visit_date <= '{dt:yyyy-MM-dd}'";
                // LEFT JOINs keep observations whose project, responsible or priority code has no
                // match; the joined names are then null and become empty strings below. Rows come
                // newest visit first, and Id breaks ties.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
SELECT m.*, ISNULL(p.{pn}, p.ename) AS prj_name,
       ISNULL(e.{en}, e.full_name_en) AS resp_name,
       ISNULL(r.{pn}, r.ename) AS pri_name, r.color AS pri_color
FROM {TABLE_NAME} m
LEFT JOIN projects p ON LTRIM(RTRIM(m.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(m.responsible)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN task_priorities r ON LTRIM(RTRIM(m.priority_code)) = LTRIM(RTRIM(r.code))
{cond} ORDER BY m.visit_date DESC, m.Id DESC").Rows)
                {
                    // Null dates stay null, and a missing delay or completion becomes 0. A null
                    // status becomes "Open" and a null priority color gets a fixed default, so
                    // every item has usable display values.
                    _items.Add(new ConsultantVisitItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        VisitDate = r["visit_date"] == DBNull.Value ? null : Convert.ToDateTime(r["visit_date"]),
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        ConsultantFirm = r["consultant_firm"]?.ToString()?.Trim() ?? "",
                        Observation = r["observation"]?.ToString()?.Trim() ?? "",
                        VisitorName = r["visitor_name"]?.ToString()?.Trim() ?? "",
                        VisitorRole = r["visitor_role"]?.ToString()?.Trim() ?? "",
                        VisitScope = r["visit_scope"]?.ToString()?.Trim() ?? "",
                        RequiredAction = r["required_action"]?.ToString()?.Trim() ?? "",
                        Responsible = r["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = r["resp_name"]?.ToString()?.Trim() ?? "",
                        PriorityCode = r["priority_code"]?.ToString()?.Trim() ?? "",
                        PriorityName = r["pri_name"]?.ToString()?.Trim() ?? "",
                        PriorityColor = r["pri_color"]?.ToString()?.Trim() ?? "#64748B",
                        DueDate = r["due_date"] == DBNull.Value ? null : Convert.ToDateTime(r["due_date"]),
                        CloseDate = r["close_date"] == DBNull.Value ? null : Convert.ToDateTime(r["close_date"]),
                        Status = r["visit_status"]?.ToString()?.Trim() ?? "Open",
                        DelayDays = r["delay_days"] != DBNull.Value ? Convert.ToInt32(r["delay_days"]) : 0,
                        CompletionPct = r["completion_pct"] != DBNull.Value ? Convert.ToDecimal(r["completion_pct"]) : 0,
                        Reference = r["reference"]?.ToString()?.Trim() ?? "",
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} ملاحظة" : $"{_items.Count} observations";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Counters come from the loaded rows only, so they follow the current filter. Overdue
        /// means a due date before today on a record that is not Closed; an InProgress item due
        /// yesterday counts as overdue as well as being left out of the Open count.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtOpen.Text = _items.Count(x => x.Status == "Open").ToString();
            txtOverdue.Text = _items.Count(x => x.DueDate.HasValue && x.DueDate.Value.Date < DateTime.Today && x.Status != "Closed").ToString();
            // The average is guarded against an empty list and rounded with Math.Round's default
            // half-to-even rule: completions of 40 and 45 average 42.5 and show as 42.
            txtAvgPct.Text = _items.Count > 0 ? Math.Round(_items.Average(x => (double)x.CompletionPct)).ToString("F0") : "0";
            txtClosed.Text = _items.Count(x => x.Status == "Closed").ToString();
        }

        // ===== حفظ =====
        private static decimal Num(string t) { if (!decimal.TryParse((t ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal v)) decimal.TryParse((t ?? "").Trim(), out v); return v; }
        /// <summary>
        /// Text that is blank or not an integer yields 0.
        /// </summary>
        private static int NumI(string t) => int.TryParse((t ?? "").Trim(), out int v) ? v : 0;
        /// <summary>
        /// Writes decimals with a dot separator whatever the user's culture, so the number reads
        /// correctly inside SQL text.
        /// </summary>
        private static string Inv(decimal v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>يحسب أيام التأخير تلقائياً من الإغلاق (أو تاريخ اليوم عند التأخر) مقابل الاستحقاق.</summary>
        private void Dates_Changed(object? s, RoutedEventArgs e) => RecalcDelay();

        /// <summary>
        /// Worked cases: due 10th and closed 14th gives 4; closed on or before the due date gives
        /// 0; no close date and today past due gives the days since due; no parsable due date gives
        /// 0.
        /// </summary>
        private void RecalcDelay()
        {
            int delay = 0;
            bool dueOk = DateTime.TryParse(dpDueDate.Text, out DateTime due);
            bool closeOk = DateTime.TryParse(dpCloseDate.Text, out DateTime closeDt);
            if (dueOk && closeOk)
            {
                // Only the date parts are compared, so times of day never add or remove a day.
                if (closeDt.Date > due.Date) delay = (closeDt.Date - due.Date).Days;
            }
            else if (dueOk && !closeOk && DateTime.Today > due.Date)
            {
                delay = (DateTime.Today - due.Date).Days;
            }
            txtDelayDays.Text = delay.ToString();
        }

        /// <summary>
        /// Validates permissions and the project, builds SQL literals from the form, then either
        /// updates the record named by _editId or inserts a new one. Afterwards it reloads the grid
        /// and resets the form.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // A new record needs add permission and an existing one needs edit permission; the
            // choice depends only on whether _editId is empty.
            if (string.IsNullOrEmpty(_editId) ? !PermissionGate.CanAddScreen("projects", FEATURE) : !PermissionGate.CanEditScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature gate is checked only for inserts, so edits to existing records go ahead
            // even when it would refuse.
            if (string.IsNullOrEmpty(_editId) && !FeatureGate.CanPerformAction(FEATURE, _language, out var reason)) { msgs.Show(reason); return; }
            try
            {
                string project = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(project)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }
                // Recomputes delay before it is read from txtDelayDays below, so the stored value
                // matches the dates even if no date picker lost focus after its last change.
                RecalcDelay();
                // Each date is parsed twice: once into a quoted SQL literal or the bare word NULL
                // for the statement, and once into a plain yyyy-MM-dd string or empty text for the
                // sync payload.
                string visitDate = DateTime.TryParse(dpVisitDate.Text, out DateTime vd) ? $"'{vd:yyyy-MM-dd}'" : "NULL";
                string vdText = DateTime.TryParse(dpVisitDate.Text, out DateTime vd2) ? vd2.ToString("yyyy-MM-dd") : "";
                string firm = txtFirm.Text?.Trim() ?? "";
                string obs = txtObservation.Text?.Trim() ?? "";
                string visitor = txtVisitor.Text?.Trim() ?? "";
                string vrole = txtVisitorRole.Text?.Trim() ?? "";
                string scope = txtScope.Text?.Trim() ?? "";
                string action = txtAction.Text?.Trim() ?? "";
                string resp = cmbResponsible.SelectedValue?.ToString()?.Trim() ?? "";
                string pri = cmbPriority.SelectedValue?.ToString()?.Trim() ?? "";
                string due = DateTime.TryParse(dpDueDate.Text, out DateTime dd) ? dd.ToString("yyyy-MM-dd") : "";
                string cd = DateTime.TryParse(dpCloseDate.Text, out DateTime cdd) ? cdd.ToString("yyyy-MM-dd") : "";
                string dueDb = DateTime.TryParse(dpDueDate.Text, out DateTime dd2) ? $"'{dd2:yyyy-MM-dd}'" : "NULL";
                string cdDb = DateTime.TryParse(dpCloseDate.Text, out DateTime cdd2) ? $"'{cdd2:yyyy-MM-dd}'" : "NULL";
                string status = cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Open";
                int delay = NumI(txtDelayDays.Text);
                // Num tries invariant-culture parsing, then the current culture, and otherwise
                // gives 0; the result is clamped to 0–100, so "150" is stored as 100 and "-5" as
                // 0.
                decimal pct = Num(txtPct.Text); if (pct < 0) pct = 0; if (pct > 100) pct = 100;
                string reference = txtReference.Text?.Trim() ?? "";
                string notes = txtNotes.Text?.Trim() ?? "";

                // Edit path: the row is found by its code, not by its numeric Id.
                if (!string.IsNullOrEmpty(_editId))
                {
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET visit_date={visitDate}, project_code=N'{DatabaseHelper.SafeString(project)}',
                        consultant_firm=N'{DatabaseHelper.SafeString(firm)}', observation=N'{DatabaseHelper.SafeString(obs)}',
                        visitor_name=N'{DatabaseHelper.SafeString(visitor)}', visitor_role=N'{DatabaseHelper.SafeString(vrole)}', visit_scope=N'{DatabaseHelper.SafeString(scope)}', required_action=N'{DatabaseHelper.SafeString(action)}',
                        responsible=N'{DatabaseHelper.SafeString(resp)}', priority_code=N'{DatabaseHelper.SafeString(pri)}',
                        due_date={dueDb}, close_date={cdDb}, visit_status=N'{DatabaseHelper.SafeString(status)}',
                        delay_days={delay}, completion_pct={Inv(pct)}, reference=N'{DatabaseHelper.SafeString(reference)}', notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // Both object arguments carry the same field set, with Id holding the record
                    // code string rather than the numeric database Id.
                    _syncService?.TrackUpdate(TABLE_NAME, 0, new { Id = _editId, visitDate = vdText, due, cd, projectCode = project, consultantFirm = firm, visitorName = visitor, visitorRole = vrole, visitScope = scope, observation = obs, requiredAction = action, responsible = resp, priorityCode = pri, status, delayDays = delay, completionPct = pct, reference, notes },
                        new { Id = _editId, visitDate = vdText, due, cd, projectCode = project, consultantFirm = firm, visitorName = visitor, visitorRole = vrole, visitScope = scope, observation = obs, requiredAction = action, responsible = resp, priorityCode = pri, status, delayDays = delay, completionPct = pct, reference, notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // Insert path: GenerateSequentialCode receives the prefix "CV-", the number 4
                    // and an INSERT whose code value is the @code parameter. Its return value is
                    // used as the new record's code in the sync call and in the status message.
                    string newId = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "CV-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, visit_date, project_code, consultant_firm, visitor_name, visitor_role, visit_scope, observation, required_action, responsible, priority_code,
                         due_date, close_date, visit_status, delay_days, completion_pct, reference, notes,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {visitDate}, N'{DatabaseHelper.SafeString(project)}', N'{DatabaseHelper.SafeString(firm)}', N'{DatabaseHelper.SafeString(visitor)}', N'{DatabaseHelper.SafeString(vrole)}', N'{DatabaseHelper.SafeString(scope)}', N'{DatabaseHelper.SafeString(obs)}', N'{DatabaseHelper.SafeString(action)}', N'{DatabaseHelper.SafeString(resp)}', N'{DatabaseHelper.SafeString(pri)}',
                         {dueDb}, {cdDb}, N'{DatabaseHelper.SafeString(status)}', {delay}, {Inv(pct)}, N'{DatabaseHelper.SafeString(reference)}', N'{DatabaseHelper.SafeString(notes)}',
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    _syncService?.TrackInsert(TABLE_NAME, 0, new { Id = newId, visitDate = vdText, due, cd, projectCode = project, consultantFirm = firm, visitorName = visitor, visitorRole = vrole, visitScope = scope, observation = obs, requiredAction = action, responsible = resp, priorityCode = pri, status, delayDays = delay, completionPct = pct, reference, notes, isDeleted = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newId : "✅ Saved: " + newId, true);
                }
                // Reloading first shows the saved row in the grid; the reset then clears _editId,
                // so the next Save inserts instead of overwriting this record.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns the form to new-record mode. Project is left unselected so the user must pick
        /// one, and the other combos go back to their first entry, which is None for responsible
        /// and priority and Open for status.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = ""; txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            cmbProject.SelectedIndex = -1;
            txtFirm.Text = "";
            // The count checks keep these lines from failing when a lookup query failed and its
            // combo has no items.
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            if (cmbPriority.Items.Count > 0) cmbPriority.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtObservation.Text = ""; txtReference.Text = ""; txtNotes.Text = "";
            txtVisitor.Text = ""; txtVisitorRole.Text = ""; txtScope.Text = ""; txtAction.Text = "";
            // Delay is reset to 0 because due and close dates are cleared below and RecalcDelay is
            // not called here.
            txtDelayDays.Text = "0"; txtPct.Text = "0";
            dpVisitDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpDueDate.Text = ""; dpCloseDate.Text = "";
            cmbProject.Focus();
        }

        /// <summary>
        /// In new-record mode _editId is empty, so the attachments window receives an empty record
        /// key.
        /// </summary>
        private void BtnAttach_Click(object s, RoutedEventArgs e)
            => AttachmentsWindow.ShowFor(this, "ConsultantVisit", _editId, "", _language, _isDarkMode, "projects", FEATURE);

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing happens without a selected record.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذه الملاحظة؟" : "Delete this observation?")) return;
            try
            {
                // Soft delete: the row stays in the table but disappears from the list, because
                // LoadData filters on is_deleted=0.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                _syncService?.TrackUpdate(TABLE_NAME, 0, new { Id = _editId, isDeleted = true }, new { Id = _editId, isDeleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// A cleared selection, such as during LoadData's _items.Clear, makes SelectedItem null,
        /// and the pattern check returns without touching the form.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is not ConsultantVisitItem x) return;
            _editId = x.Code;
            txtCode.Text = x.Code;
            // Combos are matched by key; a stored code that is not in a combo's list leaves that
            // combo with no matching entry selected.
            cmbProject.SelectedValue = x.ProjectCode;
            txtFirm.Text = x.ConsultantFirm;
            cmbResponsible.SelectedValue = x.Responsible;
            cmbPriority.SelectedValue = x.PriorityCode;
            cmbStatus.SelectedValue = x.Status;
            txtObservation.Text = x.Observation;
            txtReference.Text = x.Reference;
            txtNotes.Text = x.Notes;
            txtVisitor.Text = x.VisitorName;
            txtVisitorRole.Text = x.VisitorRole;
            txtScope.Text = x.VisitScope;
            txtAction.Text = x.RequiredAction;
            // The completion box shows a whole number, for example 62.4 appears as "62".
            txtPct.Text = x.CompletionPct.ToString("F0");
            dpVisitDate.Text = x.VisitDate?.ToString("yyyy-MM-dd") ?? "";
            dpDueDate.Text = x.DueDate?.ToString("yyyy-MM-dd") ?? "";
            dpCloseDate.Text = x.CloseDate?.ToString("yyyy-MM-dd") ?? "";
            // Delay is recomputed from the dates instead of using the stored DelayDays, so an open
            // item past due shows a count that grows with today's date.
            RecalcDelay();
        }

        /// <summary>
        /// Copies the loaded rows into App's static report fields and opens a modal print preview;
        /// with no rows it only shows a status message.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblOpen.Text}: {txtOpen.Text} | {lblOverdue.Text}: {txtOverdue.Text} | {lblAvgPct.Text}: {txtAvgPct.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Shared report settings are reset first, so column setup left by another report
                // does not carry into this one.
                for (int j = 1; j <= 9; j++) App.rep_cols_w[j] = 0;
                for (int j = 0; j <= 20; j++) { App.ssrep_cols_w[j] = 0; App.ssrep_cols_h[j] = -30; App.srep_cols[j] = ""; }
                for (int j = 0; j <= 2; j++) { App.rep_cols_l[j] = 0; App.rep_cols_wl[j] = 0; App.rep_cols_l2[j] = 0; App.rep_cols_wl2[j] = 0; }
                for (int j = 1; j <= 9; j++) App.rep_cols_h[j] = 0;
                for (int j = 10; j <= 26; j++) { App.rep_cols_h[j] = -10; App.rep_cols_w[j] = 0; }
                App.doc_orin = "2";
                // Nine printed columns get the width values shown here; the observation column has
                // the largest value, 8.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 8; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;
                // Headers come from the grid columns, so the printout follows whatever language
                // ApplyLanguage set.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? ""; App.rep_cols[4] = colFirm.Header?.ToString() ?? "";
                App.rep_cols[5] = colObservation.Header?.ToString() ?? ""; App.rep_cols[6] = colResponsible.Header?.ToString() ?? "";
                App.rep_cols[7] = colDue.Header?.ToString() ?? ""; App.rep_cols[8] = colDelay.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";
                // Every array gets one slot more than the item count; only the first Count slots
                // of data1–data9 are filled, and the other arrays are allocated empty.
                int rc = _items.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc]; App.data5 = new string[rc];
                App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc]; App.data10 = new string[rc];
                App.data11 = new string[rc]; App.data12 = new string[rc]; App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc];
                App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc]; App.data25 = new string[rc];
                App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc]; App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc]; App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc]; App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc]; App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc]; App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc]; App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc]; App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc]; App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];
                for (int i = 0; i < _items.Count; i++)
                {
                    // The row order matches the grid's current collection, which LoadData sorted
                    // newest visit first.
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].VisitDateDisplay; App.data3[i] = _items[i].ProjectName;
                    App.data4[i] = _items[i].ConsultantFirm; App.data5[i] = _items[i].Observation; App.data6[i] = _items[i].ResponsibleName;
                    App.data7[i] = _items[i].DueDateDisplay; App.data8[i] = _items[i].DelayDays.ToString(); App.data9[i] = _items[i].StatusDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                var pv = new PrintPreviewWindow("Store_code", txtPageTitle.Text); pv.ApplyTheme(_isDarkMode); pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides this control; it stays in memory with its data and form state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, "SiteConsultantVisitsPage", _language);

        /// <summary>
        /// Inside the desktop window the page asks that window to close it; otherwise it removes
        /// itself from its parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mw) { mw.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and the indicator color are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ===== الثيم / اللغة =====
        public void ApplyTheme(bool isDarkMode)
        {
            // Public as part of IThemeable, so the host can call it again later; it replaces the
            // page resource brushes used by the XAML for the chosen mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshing the grid redraws the existing rows so they pick up the new row and text
            // brushes.
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Builds a new brush from a hex color string; a malformed string throws from
        /// ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) { var c = (Color)ColorConverter.ConvertFromString(hex); return new SolidColorBrush(c); }

        /// <summary>
        /// Sets the page direction, labels, buttons and grid headers for the constructor's
        /// language. The combo entries get their own language text in LoadCombos and
        /// BuildStatusCombo.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic mode flips the whole page to right-to-left, which also mirrors the grid's
                // column order.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "زيارات الاستشاري"; txtPageSubtitle.Text = "تسجيل زيارات الاستشاري وملاحظاته ومتابعة تنفيذها بالمسؤول والاستحقاق";
                lblGridTitle.Text = "ملاحظات الزيارات"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 الملاحظة:"; lblProject.Text = "📁 المشروع *:"; lblVisitDate.Text = "📅 تاريخ الزيارة:"; lblFirm.Text = "🏢 جهة الاستشاري:";
                lblVisitor.Text = "👤 اسم الزائر:"; lblVisitorRole.Text = "🎓 صفته:"; lblScope.Text = "🎯 نطاق الزيارة:"; lblAction.Text = "🛠️ الإجراء المطلوب:";
                lblResponsible.Text = "👨‍💼 المسؤول:"; lblPriority.Text = "🔥 الأولوية:"; lblDueDate.Text = "📆 الاستحقاق:"; lblCloseDate.Text = "✅ الإغلاق:";
                lblDelayDays.Text = "📉 أيام التأخير:"; lblPct.Text = "📈 الإنجاز %:"; lblObservation.Text = "📝 الملاحظة / التوجيه:"; lblNotes.Text = "🗒️ ملاحظات:";
                lblStatus.Text = "🚦 الحالة:"; lblReference.Text = "🔗 المرجع:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد الملاحظات"; lblOpen.Text = "مفتوحة"; lblOverdue.Text = "متأخرة"; lblAvgPct.Text = "متوسط الإنجاز %"; lblClosed.Text = "مغلقة";
                colCode.Header = "الملاحظة"; colDate.Header = "تاريخ الزيارة"; colProject.Header = "المشروع"; colFirm.Header = "جهة الاستشاري";
                colObservation.Header = "الملاحظة / التوجيه"; colResponsible.Header = "المسؤول"; colPriority.Header = "الأولوية"; colDue.Header = "الاستحقاق";
                colDelay.Header = "أيام التأخير"; colPct.Header = "الإنجاز %"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 كل ملاحظة سطر مستقل بمسؤول واستحقاق — أيام التأخير تُحسب تلقائياً، ومحضر الزيارة يُرفق من زر المرفقات";
            }
            else
            {
                // Any language value other than 0 takes this English, left-to-right branch.
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Consultant Visits"; txtPageSubtitle.Text = "Log consultant site visits and observations, and track them by owner and due date";
                lblGridTitle.Text = "Visit Observations"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Observation:"; lblProject.Text = "📁 Project *:"; lblVisitDate.Text = "📅 Visit Date:"; lblFirm.Text = "🏢 Consultant Firm:";
                lblVisitor.Text = "👤 Visitor:"; lblVisitorRole.Text = "🎓 Role:"; lblScope.Text = "🎯 Visit Scope:"; lblAction.Text = "🛠️ Required Action:";
                lblResponsible.Text = "👨‍💼 Responsible:"; lblPriority.Text = "🔥 Priority:"; lblDueDate.Text = "📆 Due Date:"; lblCloseDate.Text = "✅ Close Date:";
                lblDelayDays.Text = "📉 Delay Days:"; lblPct.Text = "📈 Completion %:"; lblObservation.Text = "📝 Observation / Instruction:"; lblNotes.Text = "🗒️ Notes:";
                lblStatus.Text = "🚦 Status:"; lblReference.Text = "🔗 Reference:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Observations"; lblOpen.Text = "Open"; lblOverdue.Text = "Overdue"; lblAvgPct.Text = "Avg Completion %"; lblClosed.Text = "Closed";
                colCode.Header = "Observation"; colDate.Header = "Visit Date"; colProject.Header = "Project"; colFirm.Header = "Consultant Firm";
                colObservation.Header = "Observation / Instruction"; colResponsible.Header = "Responsible"; colPriority.Header = "Priority"; colDue.Header = "Due Date";
                colDelay.Header = "Delay Days"; colPct.Header = "Completion %"; colStatus.Header = "Status";
                txtHint.Text = "💡 Each observation is its own row with an owner and due date — delay days are auto-calculated; attach the signed visit report from the Attachments button";
            }
        }
    }
}

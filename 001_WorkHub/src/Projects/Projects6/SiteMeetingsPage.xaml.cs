/*
 * Hosts a page for logging meeting decisions and tracking their execution: each record ties a
 * decision to a project, meeting type, responsible engineer, priority, due and close dates, delay
 * days and completion percentage. The constructor checks access, fills the lookup combo boxes from
 * the database, and applies language and theme. It then loads the filtered list into the grid and
 * clears the form. Selecting a grid row copies it into the form and stores its code in _editId,
 * which switches Save from insert to update. Save, delete and reload share the same _items
 * collection, the dashboard counters and the status bar, and print copies _items into the shared
 * App report buffers.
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
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects6
{
    /// <summary>محاضر وقرارات الاجتماعات — سجل قرارات الاجتماعات مع المسؤول والاستحقاق والإنجاز</summary>
    public partial class SiteMeetingsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index taken from App at construction; 0 selects Arabic names, texts and
        /// right-to-left layout, any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or its construction throws; every tracking
        /// call checks for null, so saves and deletes still run without it.
        /// </summary>
        private Services.SyncService _syncService;

        /// <summary>
        /// Backing list bound to the grid, so clearing or adding items updates the rows directly;
        /// the dashboard and the print routine read from it too.
        /// </summary>
        private readonly ObservableCollection<MeetingDecisionItem> _items = new();
        /// <summary>
        /// Empty string means the form holds a new record; otherwise it holds the code of the grid
        /// row being edited, and Save, Delete and attachments key on it.
        /// </summary>
        private string _editId = "";
        private const string TABLE_NAME = "site_meetings";
        /// <summary>
        /// Feature key passed to every permission and feature-limit check on this page, always
        /// under the "projects" module.
        /// </summary>
        private const string FEATURE = "site_management";

        public SiteMeetingsPage()
        {
            InitializeComponent();
            // When access is denied, the constructor stops here, so no lists are loaded, no
            // handlers are attached and no data is queried.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied on Loaded rather than here, after the visual tree
            // exists, so the gate can reach the buttons.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Gives the item class the page language before LoadData builds any items.
            MeetingDecisionItem.SetLanguage(_language);

            // A failure while creating the sync service is swallowed on purpose so that the page
            // still opens and works against the local database.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }

            // Combo boxes are filled before the grid loads, because LoadData reads the project
            // filter's selected value.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Binding once to the observable collection means later Clear/Add calls refresh the
            // grid without rebinding.
            dgData.ItemsSource = _items;

            // The delay is recomputed when focus leaves the due or close date picker, so
            // txtDelayDays follows the dates as they are typed.
            dpDueDate.LostFocus += Dates_Changed;
            dpCloseDate.LostFocus += Dates_Changed;

            // The default filter covers the last 30 days up to today inclusive: if today is day D,
            // rows with meeting dates from D-30 to D are loaded.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            LoadData();
            // Starts in new-record mode with an empty form, the same state Save and Delete return
            // to.
            BtnNew_Click(null, null);
        }

        #region Combos
        /// <summary>
        /// Each lookup list is built in its own try block, so a failing query leaves only that
        /// combo box empty while the others still load.
        /// </summary>
        private void LoadCombos()
        {
            // Arabic mode reads the aname column; the SQL ISNULL then falls back to ename when the
            // Arabic name is null.
            string nameCol = _language == 0 ? "aname" : "ename";

            try
            {
                var prj = new List<KeyValuePair<string, string>>();
                // Projects are listed newest code first; the key is the trimmed code and the
                // display text is "code - name".
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                foreach (DataRow r in dt.Rows)
                    prj.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", $"{r["code"]?.ToString()?.Trim()} - {r["pname"]?.ToString()?.Trim()}"));
                // The entry form's project list has no blank entry, which makes an explicit
                // project choice necessary; Save rejects an empty selection.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(prj);
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";

                // The filter list starts with an "All" entry whose empty key LoadData reads as "no
                // project filter".
                var filter = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                filter.AddRange(prj);
                cmbFilterProject.ItemsSource = filter;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            // المسؤول — مهندسي الموقع
            try
            {
                string fullCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only engineers active both in project_engineers and in employees are offered;
                // codes are trimmed on both sides of the join so padded codes still match.
                var engDt = DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{fullCol}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // A "None" entry with an empty key comes first, so a decision can be saved with no
                // responsible engineer.
                var engines = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in engDt.Rows)
                    engines.Add(new KeyValuePair<string, string>(r["emp_code"]?.ToString()?.Trim() ?? "", $"{r["emp_code"]?.ToString()?.Trim()} - {r["ename"]?.ToString()?.Trim()}"));
                cmbResponsible.ItemsSource = engines;
                cmbResponsible.DisplayMemberPath = "Value";
                cmbResponsible.SelectedValuePath = "Key";
                cmbResponsible.SelectedIndex = 0;
            }
            catch { }

            // نوع الاجتماع
            try
            {
                var types = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                // Meeting types come from active, non-deleted rows ordered by sort_order, again
                // with a leading "None" entry.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS tname FROM site_meeting_types WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in dt.Rows)
                    types.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["tname"]?.ToString()?.Trim() ?? ""));
                cmbType.ItemsSource = types;
                cmbType.DisplayMemberPath = "Value";
                cmbType.SelectedValuePath = "Key";
                cmbType.SelectedIndex = 0;
            }
            catch { }

            // الأولوية
            try
            {
                // The priority list is built the same way, with "None" first and the rest in
                // sort_order.
                var pri = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                var dt = DatabaseHelper.ExecuteQuery("SELECT code, aname, ename, color FROM task_priorities WHERE is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in dt.Rows)
                {
                    string label = _language == 0 ? r["aname"]?.ToString()?.Trim() ?? "" : r["ename"]?.ToString()?.Trim() ?? "";
                    // If the Arabic label is empty, the English name is used, so no priority shows
                    // up as a blank entry.
                    if (string.IsNullOrEmpty(label)) label = r["ename"]?.ToString()?.Trim() ?? "";
                    pri.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", label));
                }
                cmbPriority.ItemsSource = pri;
                cmbPriority.DisplayMemberPath = "Value";
                cmbPriority.SelectedValuePath = "Key";
                cmbPriority.SelectedIndex = 0;
            }
            catch { }

            // Status values are fixed in code and not read from a table.
            BuildStatusCombo();
        }

        private void BuildStatusCombo()
        {
            // The keys Open, InProgress and Closed are the values stored in meeting_status; the
            // dashboard compares against "Open" and "Closed", so InProgress rows count in neither
            // of those two tiles.
            var status = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Open", _language == 0 ? "مفتوح" : "Open"),
                new KeyValuePair<string, string>("InProgress", _language == 0 ? "قيد التنفيذ" : "In Progress"),
                new KeyValuePair<string, string>("Closed", _language == 0 ? "مغلق" : "Closed")
            };
            cmbStatus.ItemsSource = status;
            cmbStatus.DisplayMemberPath = "Value";
            cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }
        #endregion

        /// <summary>
        /// Reloads using whatever project and date range the filter controls hold at click time.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds _items from site_meetings using the current filter, joins in display names for
        /// project, responsible, type and priority, then refreshes the counters.
        /// </summary>
        private void LoadData()
        {
            // Cleared before the query, so when the query throws, the grid is left empty and only
            // the status bar shows the error.
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string fullCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // An empty key, from the "All" entry or from no selection, adds no project
                // condition.
                string prj = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                string where = "WHERE m.is_deleted=0";
                if (!string.IsNullOrEmpty(prj)) where += $" AND LTRIM(RTRIM(m.project_code)) = N'{DatabaseHelper.SafeString(prj)}'";
                // Both date bounds are inclusive, and a bound whose text does not parse as a date
                // is simply left out of the WHERE clause.
                if (DateTime.TryParse(dpFrom.Text, out DateTime fromDate)) where += $" AND m.meeting_date >= '{fromDate:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out DateTime toDate)) where += $" AND m.meeting_date <= '{toDate:yyyy-MM-dd}'";

                // LEFT JOINs keep decisions whose project, employee, type or priority code has no
                // match; their display names then come back as empty strings. Rows are ordered
                // newest meeting first, then by descending Id within the same date.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT m.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(e.{fullCol}, e.full_name_en) AS resp_name,
       ISNULL(t.{nameCol}, t.ename) AS type_name,
       ISNULL(r.{nameCol}, r.ename) AS pri_name, r.color AS pri_color
FROM {TABLE_NAME} m
LEFT JOIN projects p ON LTRIM(RTRIM(m.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(m.responsible)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN site_meeting_types t ON LTRIM(RTRIM(m.meeting_type)) = LTRIM(RTRIM(t.code))
LEFT JOIN task_priorities r ON LTRIM(RTRIM(m.priority_code)) = LTRIM(RTRIM(r.code))
{where} ORDER BY m.meeting_date DESC, m.Id DESC");

                // Null text columns come back as DBNull, whose ToString gives an empty string;
                // nullable dates stay null, and delay and completion default to 0.
                foreach (DataRow r in dt.Rows)
                {
                    _items.Add(new MeetingDecisionItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        MeetingDate = r["meeting_date"] != DBNull.Value ? Convert.ToDateTime(r["meeting_date"]) : null,
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        MeetingType = r["meeting_type"]?.ToString()?.Trim() ?? "",
                        TypeName = r["type_name"]?.ToString()?.Trim() ?? "",
                        SubjectDecision = r["subject_decision"]?.ToString()?.Trim() ?? "",
                        Responsible = r["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = r["resp_name"]?.ToString()?.Trim() ?? "",
                        PriorityCode = r["priority_code"]?.ToString()?.Trim() ?? "",
                        PriorityName = r["pri_name"]?.ToString()?.Trim() ?? "",
                        PriorityColor = r["pri_color"]?.ToString()?.Trim() ?? "#64748B",
                        DueDate = r["due_date"] != DBNull.Value ? Convert.ToDateTime(r["due_date"]) : null,
                        CloseDate = r["close_date"] != DBNull.Value ? Convert.ToDateTime(r["close_date"]) : null,
                        Status = r["meeting_status"]?.ToString()?.Trim() ?? "Open",
                        DelayDays = r["delay_days"] != DBNull.Value ? Convert.ToInt32(r["delay_days"]) : 0,
                        CompletionPct = r["completion_pct"] != DBNull.Value ? Convert.ToDecimal(r["completion_pct"]) : 0,
                        Reference = r["reference"]?.ToString()?.Trim() ?? "",
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });
                }

                // Counters are updated only after a successful load, from the same _items the grid
                // shows.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} قرار" : $"{_items.Count} decisions";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Computes the dashboard tiles from the loaded rows, so they reflect the current filter
        /// and not the whole table.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtOpen.Text = _items.Count(x => x.Status == "Open").ToString();
            // A decision is overdue when its due date is before today and its status is anything
            // other than Closed; one due yesterday and still InProgress counts, one due today does
            // not.
            txtOverdue.Text = _items.Count(x => x.DueDate.HasValue && x.DueDate.Value.Date < DateTime.Today && x.Status != "Closed").ToString();
            // The empty case returns "0" because Average throws on an empty sequence. Math.Round
            // uses banker's rounding, so 40 and 65 average to 52.5 and display as 52.
            txtAvgPct.Text = _items.Count > 0 ? Math.Round(_items.Average(x => (double)x.CompletionPct)).ToString("F0") : "0";
            txtClosed.Text = _items.Count(x => x.Status == "Closed").ToString();
        }

        /// <summary>
        /// Tries invariant culture first, so "12.5" parses as 12.5 on any machine, then the current
        /// culture, and returns 0 for null, blank or unparseable text.
        /// </summary>
        private static decimal Num(string t)
        {
            if (decimal.TryParse((t ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal v)) return v;
            if (decimal.TryParse((t ?? "").Trim(), out v)) return v;
            return 0m;
        }
        /// <summary>
        /// Blank or non-integer text gives 0, which is also what the form shows by default.
        /// </summary>
        private static int NumI(string t) => int.TryParse((t ?? "").Trim(), out int v) ? v : 0;
        /// <summary>
        /// Formats with a dot decimal separator so that the value can be placed directly into SQL
        /// text regardless of the machine's culture.
        /// </summary>
        private static string Inv(decimal v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Wired to LostFocus of the due and close date pickers in the constructor.
        /// </summary>
        private void Dates_Changed(object s, RoutedEventArgs e) => RecalcDelay();

        /// <summary>أيام التأخير = مرور تاريخ الاستحقاق بدون إغلاق (تُحسب تلقائياً)</summary>
        private void RecalcDelay()
        {
            // With both dates set, delay is the number of days closed after due (closed 4 days
            // late gives 4, on time or early gives 0). With only a due date that has passed, it
            // counts up to today. Without a due date it stays 0.
            int delay = 0;
            bool hasDue = DateTime.TryParse(dpDueDate.Text, out DateTime due);
            bool hasClose = DateTime.TryParse(dpCloseDate.Text, out DateTime close);

            if (hasDue && hasClose)
            {
                if (close.Date > due.Date) delay = (close.Date - due.Date).Days;
            }
            else if (hasDue && !hasClose && DateTime.Today > due.Date)
            {
                // For an open decision due 3 days ago this gives 3, and it grows every day until a
                // close date is entered.
                delay = (DateTime.Today - due.Date).Days;
            }
            txtDelayDays.Text = delay.ToString();
        }

        /// <summary>
        /// Inserts a new decision or updates the one in _editId, records the change for sync, then
        /// reloads the grid and resets the form.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Editing needs edit permission and adding needs add permission, both checked against
            // the same screen feature.
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature limit is checked only for new records; editing an existing one is not
            // counted against it.
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out string limitMsg)) { msgs.Show(limitMsg); return; }

            try
            {
                string prj = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // A project is the only required field; every other combo box may stay on its
                // empty "None" key.
                if (string.IsNullOrEmpty(prj)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

                // Recomputed here so the stored delay matches the current dates even if focus
                // never left a date picker after it was changed.
                RecalcDelay();
                string type = cmbType.SelectedValue?.ToString()?.Trim() ?? "";
                string resp = cmbResponsible.SelectedValue?.ToString()?.Trim() ?? "";
                string pri = cmbPriority.SelectedValue?.ToString()?.Trim() ?? "";
                string status = cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Open";
                int delay = NumI(txtDelayDays.Text);
                // Completion is clamped to 0–100, so "150" is saved as 100 and "-5" as 0.
                decimal pct = Num(txtPct.Text); if (pct < 0) pct = 0; if (pct > 100) pct = 100;
                string subject = txtSubject.Text?.Trim() ?? "";
                string reference = txtReference.Text?.Trim() ?? "";
                string notes = txtNotes.Text?.Trim() ?? "";

                // Each date becomes either a quoted yyyy-MM-dd literal or the bare word NULL,
                // ready to drop into the SQL text unchanged.
                string mDate = DateTime.TryParse(dpMeetingDate.Text, out DateTime md) ? $"'{md:yyyy-MM-dd}'" : "NULL";
                string dDate = DateTime.TryParse(dpDueDate.Text, out DateTime dd) ? $"'{dd:yyyy-MM-dd}'" : "NULL";
                string cDate = DateTime.TryParse(dpCloseDate.Text, out DateTime cd) ? $"'{cd:yyyy-MM-dd}'" : "NULL";

                // The update matches on the decision code, not on the numeric Id.
                if (isEdit)
                {
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET meeting_date={mDate}, project_code=N'{DatabaseHelper.SafeString(prj)}',
                        meeting_type=N'{DatabaseHelper.SafeString(type)}', subject_decision=N'{DatabaseHelper.SafeString(subject)}',
                        responsible=N'{DatabaseHelper.SafeString(resp)}', priority_code=N'{DatabaseHelper.SafeString(pri)}',
                        due_date={dDate}, close_date={cDate}, meeting_status=N'{DatabaseHelper.SafeString(status)}',
                        delay_days={delay}, completion_pct={Inv(pct)}, reference=N'{DatabaseHelper.SafeString(reference)}', notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // Only the editable text and number fields go into the sync payload; the date
                    // columns are not part of it.
                    if (_syncService != null)
                    {
                        var data = new { code = _editId, project_code = prj, meeting_type = type, subject_decision = subject, responsible = resp, priority_code = pri, meeting_status = status, delay_days = delay, completion_pct = pct, reference, notes };
                        _syncService.TrackUpdate(TABLE_NAME, 0, data, data);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode is given the table, the code column, the "MN-"
                    // prefix, a width of 4 and the INSERT text with an @code placeholder, and it
                    // returns the code used; that code then goes into the sync record and the
                    // status message.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "MN-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, meeting_date, project_code, meeting_type, subject_decision, responsible, priority_code,
                         due_date, close_date, meeting_status, delay_days, completion_pct, reference, notes,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {mDate}, N'{DatabaseHelper.SafeString(prj)}', N'{DatabaseHelper.SafeString(type)}', N'{DatabaseHelper.SafeString(subject)}', N'{DatabaseHelper.SafeString(resp)}', N'{DatabaseHelper.SafeString(pri)}',
                         {dDate}, {cDate}, N'{DatabaseHelper.SafeString(status)}', {delay}, {Inv(pct)}, N'{DatabaseHelper.SafeString(reference)}', N'{DatabaseHelper.SafeString(notes)}',
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        var data = new { code, project_code = prj, meeting_type = type, subject_decision = subject, responsible = resp, priority_code = pri, meeting_status = status, delay_days = delay, completion_pct = pct, reference, notes, is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, data);
                    }
                    UpdateStatus(_language == 0 ? $"✅ تم الحفظ: {code}" : $"✅ Saved: {code}", true);
                }
                // Reloading after the save brings the new or changed row in with its joined names;
                // BtnNew_Click then leaves edit mode.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Resets the form to new-record mode; also called with null arguments from the
        /// constructor, Save and Delete.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing _editId is what turns the next Save into an insert and makes Delete do
            // nothing.
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // The project is deselected instead of set to a default, so each new decision needs an
            // explicit project choice before Save accepts it.
            cmbProject.SelectedIndex = -1;
            if (cmbType.Items.Count > 0) cmbType.SelectedIndex = 0;
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            if (cmbPriority.Items.Count > 0) cmbPriority.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtSubject.Text = ""; txtReference.Text = ""; txtNotes.Text = "";
            txtDelayDays.Text = "0"; txtPct.Text = "0";
            // The meeting date defaults to today while the due and close dates start empty, which
            // keeps the delay at 0 until a due date is entered.
            dpMeetingDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpDueDate.Text = ""; dpCloseDate.Text = "";
            cmbProject.Focus();
        }

        /// <summary>
        /// Opens attachments keyed on the current decision code; in new-record mode _editId is an
        /// empty string.
        /// </summary>
        private void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            Windows.AttachmentsWindow.ShowFor(this, "Meeting", _editId, "", _language, _isDarkMode, "projects", FEATURE);
        }

        /// <summary>
        /// Soft-deletes the selected decision by setting is_deleted; LoadData filters on
        /// is_deleted=0, so the row drops out of the grid after the reload.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Returns silently in new-record mode, before the permission check or the confirmation
            // prompt.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا القرار؟" : "Delete this decision?")) return;

            try
            {
                // The row is kept and only flagged, together with who changed it and when.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    var data = new { code = _editId, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, data, data);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected grid row into the form and puts the page in edit mode for that row's
        /// code.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Returns without touching the form when nothing is selected, for example after the
            // collection is cleared on reload.
            if (dgData.SelectedItem is not MeetingDecisionItem item) return;
            // Setting _editId here makes Save update this record and lets Delete and attachments
            // act on it.
            _editId = item.Code;
            txtCode.Text = item.Code;
            cmbProject.SelectedValue = item.ProjectCode;
            cmbType.SelectedValue = item.MeetingType;
            cmbResponsible.SelectedValue = item.Responsible;
            cmbPriority.SelectedValue = item.PriorityCode;
            cmbStatus.SelectedValue = item.Status;
            txtSubject.Text = item.SubjectDecision;
            txtReference.Text = item.Reference;
            txtNotes.Text = item.Notes;
            // Completion is shown with no decimals, so a stored 37.5 appears as "38" (F0 rounds
            // half away from zero) and would be saved as 38 if the form is saved again.
            txtPct.Text = item.CompletionPct.ToString("F0");
            dpMeetingDate.Text = item.MeetingDate?.ToString("yyyy-MM-dd") ?? "";
            dpDueDate.Text = item.DueDate?.ToString("yyyy-MM-dd") ?? "";
            dpCloseDate.Text = item.CloseDate?.ToString("yyyy-MM-dd") ?? "";
            // The delay is recomputed from the dates and today rather than taken from the stored
            // delay_days, so an open overdue row shows its current delay.
            RecalcDelay();
        }

        /// <summary>
        /// Fills the shared App report fields with the current grid rows and opens the print
        /// preview; only the rows loaded under the current filter are printed.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing an empty list shows a message and opens no preview.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The subtitle repeats the dashboard tiles using their current labels and values,
                // so it matches what the page shows.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblOpen.Text}: {txtOpen.Text} | {lblOverdue.Text}: {txtOverdue.Text} | {lblAvgPct.Text}: {txtAvgPct.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // All column widths, heights, labels and side tables in the shared App buffers are
                // reset first, so settings left by another report do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                // Nine columns get relative widths, with the subject column (5) given the widest
                // share.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 8; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;

                // Printed headers are taken from the grid columns, so they follow the language
                // that ApplyLanguage set.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colType.Header?.ToString() ?? "";
                App.rep_cols[5] = colSubject.Header?.ToString() ?? "";
                App.rep_cols[6] = colResponsible.Header?.ToString() ?? "";
                App.rep_cols[7] = colDue.Header?.ToString() ?? "";
                App.rep_cols[8] = colDelay.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";

                // Every data array is allocated with one slot more than the item count; only
                // indexes 0 to Count-1 are filled below.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n];
                App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n];
                App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n];
                App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n];
                App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n];
                App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

                // Only data1 to data9 are filled, one per printed column, in the same order as the
                // headers above.
                for (int i = 0; i < _items.Count; i++)
                {
                    var x = _items[i];
                    App.data1[i] = x.Code; App.data2[i] = x.MeetingDateDisplay; App.data3[i] = x.ProjectName;
                    App.data4[i] = x.TypeName; App.data5[i] = x.SubjectDecision; App.data6[i] = x.ResponsibleName;
                    App.data7[i] = x.DueDateDisplay; App.data8[i] = x.DelayDays.ToString(); App.data9[i] = x.StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview window reads from the App buffers filled above and is shown modally,
                // so the buffers stay as set until it closes.
                var wpv = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                wpv.ApplyTheme(_isDarkMode);
                wpv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the control; its loaded data and form state remain.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            Windows.ProjectsHelp.Show(this, "SiteMeetingsPage", _language);
        }

        /// <summary>
        /// Inside the main desktop window the page asks that window to close it; otherwise it
        /// removes itself from its ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Reports a message both as a floating toast and in the bottom status bar, with a green
        /// dot for success and red for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // تنبيه عائم
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            // الشريط السفلي (يبقى كبديل دائم)
            txtStatus.Text = msg;
            // The status bar is updated even when the toast throws, since that failure is
            // swallowed just above.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #region Theme
        /// <summary>
        /// Switches between the dark and light palettes by replacing the named brushes in the
        /// page's resource dictionary and setting a few backgrounds directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Each call builds new brushes from hex strings through TB.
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
            // The form card's background is set here for both palettes, in addition to
            // CardBackgroundBrush.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshing the grid items regenerates the rows so they redraw with the new row and
            // text brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Converts a "#RRGGBB" string to a new solid brush; ColorConverter throws on text it
        /// cannot parse.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
        #endregion

        #region Language
        /// <summary>
        /// Sets every label, button caption and grid header for the current language; print later
        /// reuses these column headers and dashboard labels.
        /// </summary>
        private void ApplyLanguage()
        {
            // Arabic also switches the whole page to right-to-left layout; English restores
            // left-to-right.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "محاضر وقرارات الاجتماعات";
                txtPageSubtitle.Text = "تسجيل قرارات الاجتماعات ومتابعة تنفيذها بالمسؤول والاستحقاق ونسبة الإنجاز";
                lblGridTitle.Text = "قرارات الاجتماعات";
                txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 القرار:"; lblProject.Text = "📁 المشروع *:"; lblMeetingDate.Text = "📅 تاريخ الاجتماع:";
                lblType.Text = "🏷️ نوع الاجتماع:"; lblResponsible.Text = "👨‍💼 المسؤول:"; lblPriority.Text = "🔥 الأولوية:";
                lblDueDate.Text = "📆 الاستحقاق:"; lblCloseDate.Text = "✅ الإغلاق:"; lblDelayDays.Text = "📉 أيام التأخير:"; lblPct.Text = "📈 الإنجاز %:";
                lblSubject.Text = "📝 الموضوع / القرار:"; lblNotes.Text = "🗒️ ملاحظات:"; lblStatus.Text = "🚦 الحالة:"; lblReference.Text = "🔗 المرجع:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد القرارات"; lblOpen.Text = "مفتوحة"; lblOverdue.Text = "متأخرة"; lblAvgPct.Text = "متوسط الإنجاز %"; lblClosed.Text = "مغلقة";
                colCode.Header = "القرار"; colDate.Header = "تاريخ الاجتماع"; colProject.Header = "المشروع"; colType.Header = "نوع الاجتماع";
                colSubject.Header = "الموضوع / القرار"; colResponsible.Header = "المسؤول"; colPriority.Header = "الأولوية"; colDue.Header = "الاستحقاق";
                colDelay.Header = "أيام التأخير"; colPct.Header = "الإنجاز %"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 القرار بلا مسؤول وتاريخ استحقاق لا يُنفّذ — أيام التأخير تُحسب تلقائياً";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Meeting Minutes & Decisions";
                txtPageSubtitle.Text = "Log meeting decisions and track execution by owner, due date and completion";
                lblGridTitle.Text = "Meeting Decisions";
                txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Decision:"; lblProject.Text = "📁 Project *:"; lblMeetingDate.Text = "📅 Meeting Date:";
                lblType.Text = "🏷️ Meeting Type:"; lblResponsible.Text = "👨‍💼 Responsible:"; lblPriority.Text = "🔥 Priority:";
                lblDueDate.Text = "📆 Due Date:"; lblCloseDate.Text = "✅ Close Date:"; lblDelayDays.Text = "📉 Delay Days:"; lblPct.Text = "📈 Completion %:";
                lblSubject.Text = "📝 Subject / Decision:"; lblNotes.Text = "🗒️ Notes:"; lblStatus.Text = "🚦 Status:"; lblReference.Text = "🔗 Reference:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Decisions"; lblOpen.Text = "Open"; lblOverdue.Text = "Overdue"; lblAvgPct.Text = "Avg Completion %"; lblClosed.Text = "Closed";
                colCode.Header = "Decision"; colDate.Header = "Meeting Date"; colProject.Header = "Project"; colType.Header = "Meeting Type";
                colSubject.Header = "Subject / Decision"; colResponsible.Header = "Responsible"; colPriority.Header = "Priority"; colDue.Header = "Due Date";
                colDelay.Header = "Delay Days"; colPct.Header = "Completion %"; colStatus.Header = "Status";
                txtHint.Text = "💡 A decision without an owner and a due date never gets done — delay days are auto-calculated";
            }
        }
        #endregion
    }
}

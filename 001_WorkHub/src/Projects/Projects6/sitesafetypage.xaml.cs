/*
 * Runs a page for recording site safety entries (observations, near misses, incidents and
 * violations) per project, stored in the site_safety table. The constructor checks access and
 * fills the lookup combos. It then applies language and theme, sets a default date filter, loads
 * the grid and leaves the form in new-record mode. _items backs the grid, the dashboard counters
 * and the print arrays. _editId is set by grid selection and cleared by New, and it decides
 * whether Save updates or inserts and which record Delete and Attachments target. After each
 * write, Save and Delete report the change to SyncService when one exists, then reload and reset
 * the form.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Work_Hub.Data;
using Work_Hub.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects6
{
    public partial class SiteSafetyPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table used in every query here, in the sync tracking calls and as the table given to the
        /// sequential code generator.
        /// </summary>
        private const string TABLE_NAME = "site_safety";
        /// <summary>
        /// Feature key passed with "projects" to every permission check, to the feature gate on
        /// inserts and to the attachments window.
        /// </summary>
        private const string FEATURE    = "quality_safety";
        /// <summary>
        /// 0 selects Arabic texts and the aname / full_name_ar columns; any other value selects
        /// English texts and columns.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws, and every tracking call
        /// uses ?., so saving still works without it.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Bound to the grid in the constructor and refilled in place by LoadData, so the same
        /// instance stays bound; UpdateDashboard and BtnPrint_Click read from it.
        /// </summary>
        private readonly ObservableCollection<SafetyItem> _items = new();
        /// <summary>
        /// Code of the record loaded into the form; empty means a new record. Save uses it to
        /// choose UPDATE or INSERT, Delete does nothing while it is empty, and Attachments receives
        /// it as is.
        /// </summary>
        private string _editId = "";

        public SiteSafetyPage()
        {
            InitializeComponent();
            // On denied access the constructor returns here, so no combos, data, theme or date
            // handlers are set up for this instance.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied once the control is loaded, not during construction.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Called before LoadData creates any SafetyItem.
            SafetyItem.SetLanguage(_language);

            // Any failure is swallowed, so the page runs with _syncService left null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Order matters: the date handlers are wired before BtnNew_Click sets the date texts,
            // and LoadCombos runs before LoadData, which reads cmbFilterProject.SelectedValue.
            WireDateEvents();
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            // Default filter covers the last 30 days through today, both ends inclusive in
            // LoadData.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            LoadData();
            // Leaves the form empty in new-record mode with default dates and a computed delay.
            BtnNew_Click(null, null);
        }

        private void WireDateEvents()
        {
            try
            {
                // Adding the handler with handledEventsToo set to true makes Dates_Changed run for
                // TextChanged events bubbling out of the date controls, even when an inner element
                // already marked them handled.
                var ev = TextBoxBase.TextChangedEvent;
                dpDueDate.AddHandler(ev, new TextChangedEventHandler(Dates_Changed), true);
                dpCloseDate.AddHandler(ev, new TextChangedEventHandler(Dates_Changed), true);
            }
            catch { }
        }

        #region Combos & Data

        /// <summary>
        /// Each database lookup has its own try block, so a failed query leaves only that combo
        /// empty and the rest still load; the two fixed lists are built at the end.
        /// </summary>
        private void LoadCombos()
        {
            string nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                // ISNULL falls back to the English name when the localized name is null, and codes
                // are listed highest first.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                var lst = new List<KeyValuePair<string, string>>();
                // Each entry keys on the trimmed project code and displays "code - name", so
                // SelectedValue yields the code that is saved in project_code.
                foreach (DataRow r in dt.Rows)
                    lst.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                // The entry form gets its own copy of the list, so adding the "All" entry below
                // does not appear in it.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(lst);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";

                // The empty key means "no project filter": LoadData only adds a project condition
                // when the selected value is non-empty.
                var all = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                all.AddRange(lst);
                cmbFilterProject.ItemsSource = all;
                cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key";
                // Index 0 is the "All" entry, so the first LoadData is not filtered by project.
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            try
            {
                string rNm = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only engineers active in project_engineers whose employee row is also active are
                // offered; the join compares trimmed codes so surrounding spaces do not break the
                // match.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{rNm}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // The leading empty-key entry makes a responsible person optional; choosing it
                // saves an empty string.
                var lst = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in dt.Rows)
                    lst.Add(new KeyValuePair<string, string>(r["emp_code"]?.ToString()?.Trim() ?? "", r["emp_code"]?.ToString()?.Trim() + " - " + r["ename"]?.ToString()?.Trim()));
                cmbResponsible.ItemsSource = lst; cmbResponsible.DisplayMemberPath = "Value"; cmbResponsible.SelectedValuePath = "Key";
                cmbResponsible.SelectedIndex = 0;
            }
            catch { }

            // الخطورة من task_priorities
            try
            {
                var lst = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                // Severity choices come from task_priorities in sort_order; the keys are priority
                // codes saved in severity_code, and LoadData joins back on them to get name and
                // color.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS sname, color FROM task_priorities WHERE is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in dt.Rows)
                    lst.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["sname"]?.ToString()?.Trim() ?? ""));
                cmbSeverity.ItemsSource = lst;
                cmbSeverity.DisplayMemberPath = "Value"; cmbSeverity.SelectedValuePath = "Key";
                cmbSeverity.SelectedIndex = 0;
            }
            catch { }

            BuildRecordTypeCombo();
            BuildStatusCombo();
        }

        /// <summary>
        /// The keys are the fixed English values stored in record_type; UpdateDashboard counts
        /// incidents by comparing against "Incident".
        /// </summary>
        private void BuildRecordTypeCombo()
        {
            var items = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Observation", _language == 0 ? "ملاحظة" : "Observation"),
                new KeyValuePair<string, string>("NearMiss", _language == 0 ? "حادث وشيك" : "Near Miss"),
                new KeyValuePair<string, string>("Incident", _language == 0 ? "حادث" : "Incident"),
                new KeyValuePair<string, string>("Violation", _language == 0 ? "مخالفة" : "Violation")
            };
            cmbRecordType.ItemsSource = items;
            cmbRecordType.DisplayMemberPath = "Value"; cmbRecordType.SelectedValuePath = "Key";
            cmbRecordType.SelectedIndex = 0;
        }

        /// <summary>
        /// The keys are the values stored in safety_status; UpdateDashboard compares against "Open"
        /// and "Closed", so they must not change without updating it.
        /// </summary>
        private void BuildStatusCombo()
        {
            var items = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Open", _language == 0 ? "مفتوح" : "Open"),
                new KeyValuePair<string, string>("InProgress", _language == 0 ? "قيد المعالجة" : "In Progress"),
                new KeyValuePair<string, string>("Closed", _language == 0 ? "مغلق" : "Closed")
            };
            cmbStatus.ItemsSource = items;
            cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) { LoadData(); }

        /// <summary>
        /// The grid is cleared first, so on a query failure it stays empty or holds only the rows
        /// added before the error, and the error shows in the status bar.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string rNm = _language == 0 ? "full_name_ar" : "full_name_en";
                // An empty or null selection gives "", which means no project condition.
                string fPrj = (cmbFilterProject.SelectedValue as string)?.Trim() ?? "";
                string extra = "WHERE r.is_deleted=0";
                if (!string.IsNullOrEmpty(fPrj)) extra += " AND LTRIM(RTRIM(r.project_code)) = N'" + DatabaseHelper.SafeString(fPrj) + "'";
                // A date box that does not parse adds no bound; both bounds are inclusive and are
                // written as yyyy-MM-dd literals.
                if (DateTime.TryParse(dpFrom.Text, out DateTime fd)) extra += $" AND r.safety_date >= '{fd:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out DateTime td)) extra += $" AND r.safety_date <= '{td:yyyy-MM-dd}'";

                // LEFT JOINs keep records whose project, responsible or severity has no match; for
                // those the joined names come back empty, and each name falls back to English when
                // the localized column is null.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT r.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(e.{rNm}, e.full_name_en) AS resp_name,
       ISNULL(s.{nameCol}, s.ename) AS sev_name, s.color AS sev_color
FROM {TABLE_NAME} r
LEFT JOIN projects p ON LTRIM(RTRIM(r.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(r.responsible)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN task_priorities s ON LTRIM(RTRIM(r.severity_code)) = LTRIM(RTRIM(s.code))
{extra} ORDER BY r.safety_date DESC, r.Id DESC");

                // Database NULL dates become null on the item, and a NULL delay_days becomes 0.
                foreach (DataRow row in dt.Rows)
                    _items.Add(new SafetyItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        SafetyDate = row["safety_date"] != DBNull.Value ? Convert.ToDateTime(row["safety_date"]) : null,
                        ProjectCode = row["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = row["prj_name"]?.ToString()?.Trim() ?? "",
                        RecordType = row["record_type"]?.ToString()?.Trim() ?? "",
                        Location = row["location"]?.ToString()?.Trim() ?? "",
                        Description = row["description"]?.ToString()?.Trim() ?? "",
                        SeverityCode = row["severity_code"]?.ToString()?.Trim() ?? "",
                        SeverityName = row["sev_name"]?.ToString()?.Trim() ?? "",
                        SeverityColor = string.IsNullOrWhiteSpace(row["sev_color"]?.ToString()) ? "#64748B" : row["sev_color"].ToString().Trim(),
                        PersonInvolved = row["person_involved"]?.ToString()?.Trim() ?? "",
                        ImmediateAction = row["immediate_action"]?.ToString()?.Trim() ?? "",
                        CorrectiveAction = row["corrective_action"]?.ToString()?.Trim() ?? "",
                        ResponsibleCode = row["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = row["resp_name"]?.ToString()?.Trim() ?? "",
                        DueDate = row["due_date"] != DBNull.Value ? Convert.ToDateTime(row["due_date"]) : null,
                        CloseDate = row["close_date"] != DBNull.Value ? Convert.ToDateTime(row["close_date"]) : null,
                        DelayDays = row["delay_days"] != DBNull.Value ? Convert.ToInt32(row["delay_days"]) : 0,
                        Notes = row["notes"]?.ToString()?.Trim() ?? "",
                        Status = row["safety_status"]?.ToString()?.Trim() ?? "Open"
                    });

                // Counters and the record count are refreshed only after every row has loaded
                // without error.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} سجل" : $"{_items.Count} records";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// All counters cover only the loaded, filtered items. Overdue means not Closed with a due
        /// date before today. The average delay is rounded with Math.Round's default to-even rule,
        /// so delays of 1 and 4 average 2.5 and show "2", while 1, 2 and 4 average 2.33 and also
        /// show "2".
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtOpen.Text = _items.Count(x => x.Status == "Open").ToString();
            txtIncidents.Text = _items.Count(x => x.RecordType == "Incident").ToString();
            txtOverdue.Text = _items.Count(x => x.Status != "Closed" && x.DueDate.HasValue && x.DueDate.Value.Date < DateTime.Today).ToString();
            txtAvgDelay.Text = _items.Count > 0 ? Math.Round(_items.Average(x => (double)x.DelayDays)).ToString("F0") : "0";
        }

        /// <summary>
        /// Returns 0 for null, blank or non-numeric text instead of throwing.
        /// </summary>
        private static decimal Num(string t) { return decimal.TryParse((t ?? "").Trim(), out decimal d) ? d : 0m; }
        /// <summary>
        /// Same as Num for integers; Save uses it to read the delay box, so unreadable text is
        /// saved as 0.
        /// </summary>
        private static int NumI(string t) { return int.TryParse((t ?? "").Trim(), out int d) ? d : 0; }

        // احتساب أيام التأخير تلقائياً من تاريخ الاستحقاق والإغلاق
        private void Dates_Changed(object sender, TextChangedEventArgs e)
        {
            // With no close date, the delay runs to today. Example: due on day D and closed on D+5
            // gives 5; still open with today at D+3 gives 3; closed before or on the due date
            // gives 0.
            try
            {
                // Guards against any of the three controls not existing yet, for example when a
                // date text change fires this handler before all named elements are set.
                if (txtDelayDays == null || dpDueDate == null || dpCloseDate == null) return;
                // Without a readable due date the delay is always 0.
                if (!DateTime.TryParse(dpDueDate.Text, out DateTime due)) { txtDelayDays.Text = "0"; return; }
                int delay = 0;
                if (DateTime.TryParse(dpCloseDate.Text, out DateTime cl))
                {
                    // Only the calendar day counts, so times of day never add a partial day.
                    if (cl.Date > due.Date) delay = (int)(cl.Date - due.Date).TotalDays;
                }
                else
                {
                    if (DateTime.Today > due.Date) delay = (int)(DateTime.Today - due.Date).TotalDays;
                }
                // Keeps the shown value from going below zero.
                if (delay < 0) delay = 0;
                txtDelayDays.Text = delay.ToString();
            }
            catch { }
        }
        #endregion

        #region Save

        /// <summary>
        /// Runs the access checks first, then requires a project, then writes the record and
        /// finally reloads and resets the form.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool editing = !string.IsNullOrEmpty(_editId);
            // Updating needs edit permission and inserting needs add permission on the same
            // feature.
            if (editing ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature gate applies only to new records and supplies its own message when it
            // refuses.
            if (!editing && !FeatureGate.CanPerformAction(FEATURE, _language, out string _fgMsg)) { msgs.Show(_fgMsg); return; }
            try
            {
                string projCode = (cmbProject.SelectedValue as string)?.Trim() ?? "";
                if (string.IsNullOrEmpty(projCode))
                { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

                // Recomputes the delay right before saving, so for open records the stored
                // delay_days counts up to today rather than to when the form was loaded.
                Dates_Changed(null, null);
                string recType = (cmbRecordType.SelectedValue as string)?.Trim() ?? "";
                string severity = (cmbSeverity.SelectedValue as string)?.Trim() ?? "";
                string resp = (cmbResponsible.SelectedValue as string)?.Trim() ?? "";
                // An empty status selection is saved as an empty string; "Open" applies only when
                // SelectedValue is not a string.
                string status = (cmbStatus.SelectedValue as string)?.Trim() ?? "Open";
                int delayDays = NumI(txtDelayDays.Text);

                string location = txtLocation.Text?.Trim() ?? "";
                string description = txtDescription.Text?.Trim() ?? "";
                string person = txtPerson.Text?.Trim() ?? "";
                string immediate = txtImmediate.Text?.Trim() ?? "";
                string corrective = txtCorrective.Text?.Trim() ?? "";
                string notes = txtNotes.Text?.Trim() ?? "";

                // Each date becomes a quoted yyyy-MM-dd literal, or the bare word NULL when its
                // box does not parse, and is put straight into the SQL text.
                string sfDate = DateTime.TryParse(dpSafetyDate.Text, out var d1) ? $"'{d1:yyyy-MM-dd}'" : "NULL";
                string dueDate = DateTime.TryParse(dpDueDate.Text, out var d2) ? $"'{d2:yyyy-MM-dd}'" : "NULL";
                string clDate = DateTime.TryParse(dpCloseDate.Text, out var d3) ? $"'{d3:yyyy-MM-dd}'" : "NULL";

                if (editing)
                {
                    // The row is matched by its code, not by Id, and modified_by and modified_date
                    // are stamped on each update.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET safety_date={sfDate}, project_code=N'{DatabaseHelper.SafeString(projCode)}',
                        record_type=N'{DatabaseHelper.SafeString(recType)}', location=N'{DatabaseHelper.SafeString(location)}', description=N'{DatabaseHelper.SafeString(description)}',
                        severity_code=N'{DatabaseHelper.SafeString(severity)}', person_involved=N'{DatabaseHelper.SafeString(person)}',
                        immediate_action=N'{DatabaseHelper.SafeString(immediate)}', corrective_action=N'{DatabaseHelper.SafeString(corrective)}',
                        responsible=N'{DatabaseHelper.SafeString(resp)}', due_date={dueDate}, close_date={clDate},
                        safety_status=N'{DatabaseHelper.SafeString(status)}', delay_days={delayDays}, notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // Reports the saved field values keyed by the record code to the sync service
                    // when one exists.
                    _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = _editId, projCode, recType, location, description, severity, person, immediate, corrective, resp, status, delayDays, notes }, new { code = _editId, projCode, recType, location, description, severity, person, immediate, corrective, resp, status, delayDays, notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The insert text carries an @code placeholder; the generator is given the
                    // table, the code column, the "SF-" prefix and 4, and the code it returns is
                    // tracked and shown in the status.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "SF-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, safety_date, project_code, record_type, location, description, severity_code, person_involved,
                         immediate_action, corrective_action, responsible, due_date, close_date, safety_status, delay_days,
                         notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {sfDate}, N'{DatabaseHelper.SafeString(projCode)}', N'{DatabaseHelper.SafeString(recType)}', N'{DatabaseHelper.SafeString(location)}', N'{DatabaseHelper.SafeString(description)}', N'{DatabaseHelper.SafeString(severity)}', N'{DatabaseHelper.SafeString(person)}',
                         N'{DatabaseHelper.SafeString(immediate)}', N'{DatabaseHelper.SafeString(corrective)}', N'{DatabaseHelper.SafeString(resp)}', {dueDate}, {clDate}, N'{DatabaseHelper.SafeString(status)}', {delayDays},
                         N'{DatabaseHelper.SafeString(notes)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // Inserts are tracked with isDel false, matching the is_deleted=0 written to
                    // the table.
                    _syncService?.TrackInsert(TABLE_NAME, 0, new { code = newCode, projCode, recType, location, description, severity, person, immediate, corrective, resp, status, delayDays, notes, isDel = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }

                // The reload uses the current filters, so a saved record outside the chosen
                // project or date range is not shown in the grid afterwards.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region New / Delete / Select

        /// <summary>
        /// Puts the form into new-record mode; clearing _editId is what makes the next Save insert.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // No project is preselected, so Save refuses until the user picks one.
            cmbProject.SelectedIndex = -1;
            // The other combos return to their first entry: the first record type, "None" for
            // severity and responsible, and "Open" status.
            if (cmbRecordType.Items.Count > 0) cmbRecordType.SelectedIndex = 0;
            if (cmbSeverity.Items.Count > 0) cmbSeverity.SelectedIndex = 0;
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtLocation.Text = "";
            txtDescription.Text = "";
            txtPerson.Text = "";
            txtImmediate.Text = "";
            txtCorrective.Text = "";
            txtNotes.Text = "";
            txtDelayDays.Text = "0";
            dpSafetyDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // Due date defaults to a week ahead, so the delay recomputed below starts at 0.
            dpDueDate.Text = DateTime.Today.AddDays(7).ToString("yyyy-MM-dd");
            dpCloseDate.Text = "";
            Dates_Changed(null, null);
            cmbProject.Focus();
        }

        private void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            // For a new record _editId is empty and is passed as is.
            AttachmentsWindow.ShowFor(this, "Safety", _editId, "", _language, _isDarkMode, "projects", FEATURE);
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing happens until a record has been selected from the grid.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The user must confirm before anything is written.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف سجل السلامة؟" : "Delete this safety record?")) return;
            try
            {
                // Soft delete: the row stays with is_deleted=1, which LoadData filters out.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = _editId, isDel = true }, new { code = _editId, isDel = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected item into the form and makes it the edit target; a code that is not
        /// in a combo's list leaves that combo without a matching selection.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is SafetyItem item)
            {
                _editId = item.Code;
                txtCode.Text = item.Code;
                cmbProject.SelectedValue = item.ProjectCode;
                cmbRecordType.SelectedValue = item.RecordType;
                cmbSeverity.SelectedValue = item.SeverityCode;
                cmbResponsible.SelectedValue = item.ResponsibleCode;
                cmbStatus.SelectedValue = item.Status;
                txtLocation.Text = item.Location;
                txtDescription.Text = item.Description;
                txtPerson.Text = item.PersonInvolved;
                txtImmediate.Text = item.ImmediateAction;
                txtCorrective.Text = item.CorrectiveAction;
                txtNotes.Text = item.Notes;
                dpSafetyDate.Text = item.SafetyDate?.ToString("yyyy-MM-dd") ?? "";
                dpDueDate.Text = item.DueDate?.ToString("yyyy-MM-dd") ?? "";
                dpCloseDate.Text = item.CloseDate?.ToString("yyyy-MM-dd") ?? "";
                // For open records the delay is recomputed up to today, so the box can differ from
                // the DelayDays value stored with the record.
                Dates_Changed(null, null);
            }
        }
        #endregion

        #region Print / Nav

        /// <summary>
        /// Fills the shared App report fields from the loaded items and the current labels, then
        /// opens the print preview, which reads those fields.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Nothing is printed when the grid is empty; only a status message is shown.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The subtitle reuses the on-screen counters and labels, so it reflects the last
                // load and language.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblIncidents.Text}: {txtIncidents.Text} | {lblOverdue.Text}: {txtOverdue.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Resets the shared report settings before filling them, so values left by another
                // page's report do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Relative widths for the nine printed columns, summing to 31; indices 1 to 9
                // match the headers below.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 6; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 4; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 2;
                // Headers are read from the grid columns, which ApplyLanguage has already set to
                // the current language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colType.Header?.ToString() ?? "";
                App.rep_cols[5] = colLocation.Header?.ToString() ?? "";
                App.rep_cols[6] = colSeverity.Header?.ToString() ?? "";
                App.rep_cols[7] = colPerson.Header?.ToString() ?? "";
                App.rep_cols[8] = colDueDate.Header?.ToString() ?? "";
                App.rep_cols[9] = colDelay.Header?.ToString() ?? "";
                // Every data, signature and "last" array is replaced with a new array sized count
                // + 1, so no rows from an earlier report remain.
                int cnt = _items.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt]; App.data4 = new string[cnt]; App.data5 = new string[cnt];
                App.data6 = new string[cnt]; App.data7 = new string[cnt]; App.data8 = new string[cnt]; App.data9 = new string[cnt]; App.data10 = new string[cnt];
                App.data11 = new string[cnt]; App.data12 = new string[cnt]; App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt];
                App.data16 = new string[cnt]; App.data17 = new string[cnt]; App.data18 = new string[cnt]; App.data19 = new string[cnt];
                App.data20 = new string[cnt]; App.data21 = new string[cnt]; App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
                App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt]; App.datasignature4 = new string[cnt];
                App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt]; App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt];
                App.datasignature9 = new string[cnt]; App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt]; App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt];
                App.datalast6 = new string[cnt]; App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt]; App.datalast10 = new string[cnt];
                App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt]; App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];

                // Only data1 to data9 are filled, in the same order as the headers; the delay is
                // printed as a plain integer.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].DateDisplay;
                    App.data3[i] = _items[i].ProjectName;
                    App.data4[i] = _items[i].RecordTypeDisplay;
                    App.data5[i] = _items[i].Location;
                    App.data6[i] = _items[i].SeverityName;
                    App.data7[i] = _items[i].PersonInvolved;
                    App.data8[i] = _items[i].DueDateDisplay;
                    App.data9[i] = _items[i].DelayDays.ToString();
                }

                App.ReportName = txtPageTitle.Text;
                // The dialog blocks until closed, so the App fields stay as set here while it
                // reads them.
                var prev = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                prev.ApplyTheme(_isDarkMode);
                prev.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; it stays in memory and keeps its state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        /// <summary>
        /// Help text is looked up under the "SiteSafetyPage" key in the current language.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e) { ProjectsHelp.Show(this, "SiteSafetyPage", _language); }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When hosted in the desktop window, that window closes the page; otherwise a parent
            // ContentControl simply drops it.
            var window = Window.GetWindow(this) as desktop;
            if (window != null) { window.CloseCurrentPage(); return; }
            if (Parent is ContentControl contentControl) contentControl.Content = null;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Toast failures are ignored, but the status text and the green or red indicator are
        /// always updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Part of IThemeable, so the host can switch themes later; brushes are replaced by key in
        /// this control's Resources, and the grid is refreshed so existing rows are redrawn.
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
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The form card is set directly as well as through the CardBackgroundBrush resource.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex color string on each call.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets flow direction and every text on the page in one pass; the column headers set here
        /// are also the headers printed by BtnPrint_Click.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic switches the whole control to right-to-left layout.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "سجل السلامة والصحة المهنية"; txtPageSubtitle.Text = "تسجيل الملاحظات والحوادث والمخالفات ومتابعة إجراءات المعالجة";
                lblGridTitle.Text = "سجلات السلامة"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 السجل:"; lblProject.Text = "📁 المشروع *:"; lblSafetyDate.Text = "📅 التاريخ:"; lblRecordType.Text = "🏷️ نوع السجل:"; lblSeverity.Text = "🔥 الخطورة:";
                lblLocation.Text = "📍 الموقع:"; lblPerson.Text = "👤 الشخص المعني:"; lblResponsible.Text = "👨‍💼 المسؤول:"; lblStatus.Text = "🚦 الحالة:";
                lblDescription.Text = "📝 الوصف:"; lblImmediate.Text = "⚡ الإجراء الفوري:"; lblCorrective.Text = "🛠️ الإجراء التصحيحي:";
                lblDueDate.Text = "⏰ الاستحقاق:"; lblCloseDate.Text = "✅ الإغلاق:"; lblDelayDays.Text = "⏳ التأخير:"; lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد السجلات"; lblOpen.Text = "مفتوحة"; lblIncidents.Text = "الحوادث"; lblOverdue.Text = "متأخرة"; lblAvgDelay.Text = "متوسط التأخير";
                colCode.Header = "السجل"; colDate.Header = "التاريخ"; colProject.Header = "المشروع"; colType.Header = "نوع السجل";
                colLocation.Header = "الموقع"; colSeverity.Header = "الخطورة"; colPerson.Header = "الشخص المعني"; colResponsible.Header = "المسؤول";
                colDueDate.Header = "الاستحقاق"; colDelay.Header = "أيام التأخير"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 الحادث الوشيك اليوم هو حادث حقيقي غداً — سجّل الملاحظة وعالجها فوراً";
            }
            else
            {
                // Any language value other than 0 gets the English texts and left-to-right layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Site Safety (HSE)"; txtPageSubtitle.Text = "Log observations, near misses, incidents and violations with corrective actions";
                lblGridTitle.Text = "Safety Records"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Record:"; lblProject.Text = "📁 Project *:"; lblSafetyDate.Text = "📅 Date:"; lblRecordType.Text = "🏷️ Record Type:"; lblSeverity.Text = "🔥 Severity:";
                lblLocation.Text = "📍 Location:"; lblPerson.Text = "👤 Person Involved:"; lblResponsible.Text = "👨‍💼 Responsible:"; lblStatus.Text = "🚦 Status:";
                lblDescription.Text = "📝 Description:"; lblImmediate.Text = "⚡ Immediate Action:"; lblCorrective.Text = "🛠️ Corrective Action:";
                lblDueDate.Text = "⏰ Due:"; lblCloseDate.Text = "✅ Closed:"; lblDelayDays.Text = "⏳ Delay:"; lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Records"; lblOpen.Text = "Open"; lblIncidents.Text = "Incidents"; lblOverdue.Text = "Overdue"; lblAvgDelay.Text = "Avg Delay";
                colCode.Header = "Record"; colDate.Header = "Date"; colProject.Header = "Project"; colType.Header = "Record Type";
                colLocation.Header = "Location"; colSeverity.Header = "Severity"; colPerson.Header = "Person Involved"; colResponsible.Header = "Responsible";
                colDueDate.Header = "Due Date"; colDelay.Header = "Delay Days"; colStatus.Header = "Status";
                txtHint.Text = "💡 Today's near miss is tomorrow's incident — log it and act immediately";
            }
        }
        #endregion
    }
}

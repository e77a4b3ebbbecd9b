/*
 * Lists, adds, edits and soft-deletes site non-conformance records stored in the site_ncr table,
 * with a filterable grid, an entry form, dashboard totals and a printable report. The constructor
 * checks access, fills the lookup combos, applies language and theme, binds the grid to _items,
 * sets a 30-day date filter, loads the records and resets the form. LoadData builds a WHERE clause
 * from the filter controls, joins project, employee and priority names, and refills _items, which
 * both the dashboard and printing read. Selecting a grid row copies it into the form and sets
 * _editId, which switches Save from INSERT to UPDATE and gives Delete and Attach a key. When a
 * SyncService exists, every write is also reported to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects6
{
    // =====================================================
    // Site Non-Conformance (NCR) — الجدول site_ncr
    // =====================================================
    public partial class SiteNcrPage : UserControl, IThemeable
    {
        /// <summary>
        /// Interpolated into every SELECT, UPDATE and INSERT here and passed to the sync tracker
        /// and the sequential-code generator, so changing it moves all of them together.
        /// </summary>
        private const string TABLE_NAME = "site_ncr";
        /// <summary>
        /// Feature key used with the "projects" module in every permission and feature-limit check,
        /// and passed to the attachments window.
        /// </summary>
        private const string FEATURE = "quality_safety";

        /// <summary>
        /// 0 selects Arabic labels and the Arabic name columns (aname, full_name_ar); any other
        /// value selects English text and columns.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or the constructor throws; every Track
        /// call below checks for null, so the page still works without sync.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Bound to the grid once in the constructor; LoadData clears and refills this same
        /// instance, so the binding never has to be reassigned.
        /// </summary>
        private readonly ObservableCollection<NcrItem> _items = new();
        /// <summary>
        /// Code of the record shown in the form; empty means a new record. Save, Delete and Attach
        /// all read it.
        /// </summary>
        private string _editId = "";

        public SiteNcrPage()
        {
            InitializeComponent();

            // When access is refused, the constructor stops here, leaving the page with no combos,
            // data, theme or button permissions.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true))
                return;
            // Button permissions are applied each time the page raises Loaded, rather than at this
            // point in the constructor.
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Passes the page language to NcrItem before LoadData creates any items.
            NcrItem.SetLanguage(_language);

            // Any failure while creating the sync service is ignored; the page continues with
            // _syncService null and writes only to the database.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Must run before BtnNew_Click and row selection set the date texts, so that editing
            // dates keeps the close-days box current.
            WireDateEvents();
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;

            // Default filter runs from 30 days before today up to today; LoadData uses >= and <=,
            // so both end dates are included.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            // Runs after the filter dates are set, so the first load already uses the 30-day range
            // and the "All" project entry.
            LoadData();
            // Arguments are null because BtnNew_Click does not read them; the form starts in
            // new-record mode.
            BtnNew_Click(null, null);
        }

        // =========================================================
        // تهيئة + قوائم مرجعية
        // =========================================================
        private void WireDateEvents()
        {
            try
            {
                // The final true (handledEventsToo) makes the handler fire even when the date
                // control marks TextChanged as handled.
                dpNcrDate.AddHandler(TextBox.TextChangedEvent,
                    new TextChangedEventHandler(Dates_Changed), true);
                dpCloseDate.AddHandler(TextBox.TextChangedEvent,
                    new TextChangedEventHandler(Dates_Changed), true);
            }
            catch { }
        }

        private void LoadCombos()
        {
            // Localized name column; each query wraps it in ISNULL(..., ename), so a row with no
            // Arabic name shows the English one.
            string nameCol = _language == 0 ? "aname" : "ename";

            // المشاريع — مع فلتر "الكل"
            try
            {
                // Kept in a separate list so the same project rows can feed both the entry combo
                // and the filter combo.
                var projRows = new List<KeyValuePair<string, string>>();
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                foreach (DataRow r in dt.Rows)
                {
                    // Codes are trimmed because they become combo keys that are later compared
                    // with trimmed project_code values.
                    string code = r["code"]?.ToString()?.Trim() ?? "";
                    projRows.Add(new KeyValuePair<string, string>(code, code + " - " + (r["pname"]?.ToString()?.Trim() ?? "")));
                }
                // A new copy is assigned, so the entry combo does not share a list instance with
                // the filter combo, which receives an extra "All" row.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(projRows);
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";

                // The empty-key "All" row comes first; LoadData treats an empty SelectedValue as
                // "no project condition".
                var filterRows = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —")
                };
                filterRows.AddRange(projRows);
                cmbFilterProject.ItemsSource = filterRows;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                // Starts on "All" so the first load is not limited to one project.
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            // مهندسو المشاريع (للمسؤول)
            try
            {
                // Localized employee name column, falling back to full_name_en in the query.
                string empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only engineers active in both project_engineers and employees are offered; the
                // join trims both codes so stray spaces do not prevent a match.
                var engs = DatabaseHelper.ExecuteQuery(
                    $@"
SELECT e.emp_code, ISNULL(e.{empNameCol}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // The empty-key "None" row lets a record be saved with no responsible person; Save
                // then stores an empty string.
                var engRows = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —")
                };
                foreach (DataRow r in engs.Rows)
                {
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    engRows.Add(new KeyValuePair<string, string>(code, code + " - " + (r["ename"]?.ToString()?.Trim() ?? "")));
                }
                cmbResponsible.ItemsSource = engRows;
                cmbResponsible.DisplayMemberPath = "Value";
                cmbResponsible.SelectedValuePath = "Key";
                cmbResponsible.SelectedIndex = 0;
            }
            catch { }

            // أولويات المهام — بما فيها اللون (color) لرسم الخطورة
            try
            {
                // Severity options come from task_priorities in sort_order, after a leading "None"
                // row whose key is empty.
                var sevRows = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —")
                };
                var dtp = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS sname, color FROM task_priorities WHERE is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in dtp.Rows)
                {
                    string code = r["code"]?.ToString()?.Trim() ?? "";
                    sevRows.Add(new KeyValuePair<string, string>(code, r["sname"]?.ToString()?.Trim() ?? ""));
                }
                cmbSeverity.ItemsSource = sevRows;
                cmbSeverity.DisplayMemberPath = "Value";
                cmbSeverity.SelectedValuePath = "Key";
                cmbSeverity.SelectedIndex = 0;
            }
            catch { }

            // Status options are fixed in code rather than read from the database.
            BuildStatusCombo();
        }

        private void BuildStatusCombo()
        {
            // Keys stay in English in both languages and are what gets stored in ncr_status and
            // compared in UpdateDashboard; only the display text is translated.
            var rows = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Open", _language == 0 ? "مفتوح" : "Open"),
                new KeyValuePair<string, string>("InProgress", _language == 0 ? "قيد المعالجة" : "In Progress"),
                new KeyValuePair<string, string>("Closed", _language == 0 ? "مغلق" : "Closed")
            };
            cmbStatus.ItemsSource = rows;
            cmbStatus.DisplayMemberPath = "Value";
            cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }

        // =========================================================
        // تحميل — رأس فقط (site_ncr = سجل رأس بدون سطور)
        // =========================================================
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds _items from the database using the current project and date filters, then
        /// refreshes the dashboard and the record count.
        /// </summary>
        private void LoadData()
        {
            // Cleared before the try, so a failed query leaves an empty grid with the error in the
            // status bar, while the dashboard keeps its previous numbers.
            _items.Clear();
            try
            {
                string col = _language == 0 ? "aname" : "ename";
                string empCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // An empty value, from the "All" row or no selection, adds no project condition.
                string fc = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";

                string where = "WHERE r.is_deleted=0";
                // Compares trimmed codes on the database side, matching the trimmed combo keys.
                if (!string.IsNullOrEmpty(fc)) where += $" AND LTRIM(RTRIM(r.project_code)) = N'{DatabaseHelper.SafeString(fc)}'";
                // An unparseable date simply drops that bound; for example, an empty To box leaves
                // only the lower limit.
                if (DateTime.TryParse(dpFrom.Text, out var fd)) where += $" AND r.ncr_date >= '{fd:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out var td)) where += $" AND r.ncr_date <= '{td:yyyy-MM-dd}'";

                // LEFT JOINs keep records whose project, responsible person or severity has no
                // match; those names come back null and are mapped to "". Rows are ordered newest
                // date first, then by descending Id.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT r.*, ISNULL(p.{col}, p.ename) AS prj_name,
       ISNULL(e.{empCol}, e.full_name_en) AS resp_name,
       ISNULL(s.{col}, s.ename) AS sev_name, s.color AS sev_color
FROM {TABLE_NAME} r
LEFT JOIN projects p ON LTRIM(RTRIM(r.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(r.responsible)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN task_priorities s ON LTRIM(RTRIM(r.severity_code)) = LTRIM(RTRIM(s.code))
{where} ORDER BY r.ncr_date DESC, r.Id DESC");

                foreach (DataRow r in dt.Rows)
                {
                    // Null dates stay null, while a null close_days or treatment_cost becomes 0
                    // and a null status becomes "Open".
                    _items.Add(new NcrItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        NcrDate = r["ncr_date"] == DBNull.Value ? null : Convert.ToDateTime(r["ncr_date"]),
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        ItemDesc = r["item_desc"]?.ToString()?.Trim() ?? "",
                        Location = r["location"]?.ToString()?.Trim() ?? "",
                        Description = r["description"]?.ToString()?.Trim() ?? "",
                        SeverityCode = r["severity_code"]?.ToString()?.Trim() ?? "",
                        SeverityName = r["sev_name"]?.ToString()?.Trim() ?? "",
                        SeverityColor = string.IsNullOrWhiteSpace(r["sev_color"]?.ToString()) ? "#64748B" : r["sev_color"].ToString()!.Trim(),
                        CauseParty = r["cause_party"]?.ToString()?.Trim() ?? "",
                        ImmediateAction = r["immediate_action"]?.ToString()?.Trim() ?? "",
                        CorrectiveAction = r["corrective_action"]?.ToString()?.Trim() ?? "",
                        ResponsibleCode = r["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = r["resp_name"]?.ToString()?.Trim() ?? "",
                        DueDate = r["due_date"] == DBNull.Value ? null : Convert.ToDateTime(r["due_date"]),
                        CloseDate = r["close_date"] == DBNull.Value ? null : Convert.ToDateTime(r["close_date"]),
                        CloseDays = r["close_days"] != DBNull.Value ? Convert.ToInt32(r["close_days"]) : 0,
                        TreatmentCost = r["treatment_cost"] != DBNull.Value ? Convert.ToDecimal(r["treatment_cost"]) : 0m,
                        Notes = r["notes"]?.ToString()?.Trim() ?? "",
                        Status = r["ncr_status"]?.ToString()?.Trim() ?? "Open"
                    });
                }
                // Runs only after every row has been added, so the totals describe the full
                // filtered list.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} سجل" : $"{_items.Count} records";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// All figures come from the loaded, filtered items, not from the whole table.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            // Only the exact key "Open" is counted; "InProgress" records are left out of this
            // figure.
            txtOpen.Text = _items.Count(x => x.Status == "Open").ToString();
            // Overdue means not Closed, with a due date strictly before today; a record due today
            // is not overdue, while an InProgress one due yesterday is.
            txtOverdue.Text = _items.Count(x => x.Status != "Closed" && x.DueDate.HasValue && x.DueDate.Value.Date < DateTime.Today).ToString();
            // Math.Round uses banker's rounding, so close days 1, 2, 3 and 4 average 2.5 and
            // display "2". The empty case returns "0" because Average throws on an empty sequence.
            txtAvgClose.Text = _items.Count > 0 ? Math.Round(_items.Average(x => x.CloseDays)).ToString("F0") : "0";
            // Formatted with group separators and no decimals, using the current culture.
            txtTotalCost.Text = _items.Sum(x => x.TreatmentCost).ToString("N0");
        }

        /// <summary>
        /// Null, blank or unparseable text becomes 0; parsing uses the current culture's decimal
        /// separator.
        /// </summary>
        private static decimal Num(string? t) => decimal.TryParse((t ?? "").Trim(), out var v) ? v : 0m;
        /// <summary>
        /// Integer version of Num; text such as "3.5" fails int parsing and becomes 0.
        /// </summary>
        private static int NumI(string? t) => int.TryParse((t ?? "").Trim(), out var v) ? v : 0;

        /// <summary>
        /// Sets close days to the whole days from the NCR date to the close date, or to today when
        /// no close date is set. For example, an NCR dated the 1st and closed on the 15th gives 14.
        /// </summary>
        private void Dates_Changed(object? sender, TextChangedEventArgs? e)
        {
            try
            {
                // Returns without changes if any of the three controls is not available.
                if (txtCloseDays == null || dpNcrDate == null || dpCloseDate == null) return;
                // Without a valid NCR date there is nothing to count from, so days show 0.
                if (!DateTime.TryParse(dpNcrDate.Text, out var nd)) { txtCloseDays.Text = "0"; return; }
                var cd = DateTime.TryParse(dpCloseDate.Text, out var c) ? c.Date : DateTime.Today;
                int d = (int)(cd.Date - nd.Date).TotalDays;
                // A close date earlier than the NCR date is clamped to 0 rather than shown as
                // negative.
                if (d < 0) d = 0;
                txtCloseDays.Text = d.ToString();
            }
            catch { }
        }

        // =========================================================
        // حفظ / ترحيل — رأس فقط
        // =========================================================
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // The form is in edit mode only while _editId holds a code, which is set by grid
            // selection.
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Editing and adding are checked against separate permissions.
            bool allowed = isEdit
                ? PermissionGate.CanEditScreen("projects", FEATURE)
                : PermissionGate.CanAddScreen("projects", FEATURE);
            if (!allowed)
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            // The feature usage limit is checked only when creating a record; edits are never
            // blocked by it.
            if (!isEdit)
            {
                string limitMsg;
                if (!FeatureGate.CanPerformAction(FEATURE, _language, out limitMsg))
                {
                    msgs.Show(limitMsg);
                    return;
                }
            }
            try
            {
                string pc = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // Project is the only required field; the other combos may legitimately hold an
                // empty key.
                if (string.IsNullOrEmpty(pc))
                {
                    msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project");
                    return;
                }
                // Recomputes close days from the current dates just before txtCloseDays is read,
                // so the saved close_days always matches the date fields.
                Dates_Changed(null, null);
                string sev = cmbSeverity.SelectedValue?.ToString()?.Trim() ?? "";
                string resp = cmbResponsible.SelectedValue?.ToString()?.Trim() ?? "";
                // Falls back to "Open" when no status is selected.
                string status = cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Open";
                // A blank or invalid cost is saved as 0.
                decimal cost = Num(txtCost.Text);
                int closeDays = NumI(txtCloseDays.Text);

                // These SafeString results, not the raw text, are what both the SQL below and the
                // sync payloads receive.
                string itemDesc = DatabaseHelper.SafeString(txtItemDesc.Text?.Trim() ?? "");
                string location = DatabaseHelper.SafeString(txtLocation.Text?.Trim() ?? "");
                string description = DatabaseHelper.SafeString(txtDescription.Text?.Trim() ?? "");
                string causeParty = DatabaseHelper.SafeString(txtCauseParty.Text?.Trim() ?? "");
                string immediate = DatabaseHelper.SafeString(txtImmediate.Text?.Trim() ?? "");
                string corrective = DatabaseHelper.SafeString(txtCorrective.Text?.Trim() ?? "");
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                // Each date becomes a quoted yyyy-MM-dd literal, or SQL NULL when its box is empty
                // or unparseable; a new record with no close date therefore stores NULL.
                string ncrDate = DateTime.TryParse(dpNcrDate.Text, out var nd) ? $"'{nd:yyyy-MM-dd}'" : "NULL";
                string dueDate = DateTime.TryParse(dpDueDate.Text, out var dd) ? $"'{dd:yyyy-MM-dd}'" : "NULL";
                string closeDate = DateTime.TryParse(dpCloseDate.Text, out var cd) ? $"'{cd:yyyy-MM-dd}'" : "NULL";

                // Updates are matched on the record code, not on the database Id.
                if (isEdit)
                {
                    // The cost is written with the invariant culture, so the decimal separator is
                    // always a dot (1234.5 becomes "1234.5") whatever the UI culture is.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET ncr_date={ncrDate}, project_code=N'{DatabaseHelper.SafeString(pc)}',
                        item_desc=N'{itemDesc}', location=N'{location}', description=N'{description}',
                        severity_code=N'{DatabaseHelper.SafeString(sev)}', cause_party=N'{causeParty}',
                        immediate_action=N'{immediate}', corrective_action=N'{corrective}',
                        responsible=N'{DatabaseHelper.SafeString(resp)}', due_date={dueDate}, close_date={closeDate},
                        close_days={closeDays}, ncr_status=N'{DatabaseHelper.SafeString(status)}',
                        treatment_cost={cost.ToString(System.Globalization.CultureInfo.InvariantCulture)}, notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");

                    if (_syncService != null)
                    {
                        // The same anonymous object is passed as both arguments of TrackUpdate.
                        var upd = new { Code = _editId, ProjectCode = pc, ItemDesc = itemDesc, Location = location, Description = description, SeverityCode = sev, CauseParty = causeParty, ImmediateAction = immediate, CorrectiveAction = corrective, Responsible = resp, CloseDays = closeDays, Status = status, Cost = cost, Notes = notes };
                        _syncService.TrackUpdate(TABLE_NAME, 0, upd, upd);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode receives the table, column, prefix "NCR-", the value
                    // 4 and an INSERT whose @code parameter receives the generated code; the code
                    // it returns is used for the sync payload and the status message.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "NCR-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, ncr_date, project_code, item_desc, location, description, severity_code, cause_party,
                         immediate_action, corrective_action, responsible, due_date, close_date, close_days,
                         ncr_status, treatment_cost, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {ncrDate}, N'{DatabaseHelper.SafeString(pc)}', N'{itemDesc}', N'{location}', N'{description}', N'{DatabaseHelper.SafeString(sev)}', N'{causeParty}',
                         N'{immediate}', N'{corrective}', N'{DatabaseHelper.SafeString(resp)}', {dueDate}, {closeDate}, {closeDays},
                         N'{DatabaseHelper.SafeString(status)}', {cost.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{notes}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                    // Reports the insert only after the database write; if the INSERT throws, the
                    // catch skips this step.
                    if (_syncService != null)
                    {
                        var ins = new { Code = newCode, ProjectCode = pc, ItemDesc = itemDesc, Location = location, Description = description, SeverityCode = sev, CauseParty = causeParty, ImmediateAction = immediate, CorrectiveAction = corrective, Responsible = resp, CloseDays = closeDays, Status = status, Cost = cost, Notes = notes, IsDeleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, ins);
                    }
                    // Shows the newly generated code so the user can refer to the record.
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Reloads and then resets the form; the reset clears _editId, so the next Save
                // inserts instead of updating the record just saved.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns the form to new-record mode. It is called from the constructor, after a save and
        /// after a delete, each time with null arguments.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            // Placeholder text only; the real code is generated inside the INSERT.
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // No project is preselected, so the user must choose one before Save will proceed.
            cmbProject.SelectedIndex = -1;
            // Guarded because a combo whose lookup query failed was never given any items.
            if (cmbSeverity.Items.Count > 0) cmbSeverity.SelectedIndex = 0;
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtItemDesc.Text = ""; txtLocation.Text = ""; txtDescription.Text = "";
            txtCauseParty.Text = ""; txtImmediate.Text = ""; txtCorrective.Text = "";
            txtNotes.Text = "";
            txtCost.Text = "0"; txtCloseDays.Text = "0";
            dpNcrDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // The default due date is one week after today.
            dpDueDate.Text = DateTime.Today.AddDays(7).ToString("yyyy-MM-dd");
            // An empty close date makes the close-days count run up to today.
            dpCloseDate.Text = "";
            // With the NCR date set to today and no close date, this sets the days to 0.
            Dates_Changed(null, null);
            cmbProject.Focus();
        }

        /// <summary>
        /// Passes the "Ncr" type and the current record code, which is empty when no record is
        /// loaded.
        /// </summary>
        private void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            Windows.AttachmentsWindow.ShowFor(this, "Ncr", _editId, "", _language, _isDarkMode, "projects", FEATURE);
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Does nothing while the form holds a new, unsaved record.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            // Stops if the user declines the confirmation.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف سجل عدم المطابقة؟" : "Delete this NCR record?")) return;
            try
            {
                // Soft delete: the row stays with is_deleted=1 and disappears from the grid
                // because LoadData filters on is_deleted=0.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    // The sync payload carries only the code and the deleted flag.
                    var del = new { Code = _editId, IsDeleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, del, del);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                // Reloads and resets, so the deleted code no longer sits in _editId.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected record into the form and puts the page into edit mode for it.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Selection also changes when LoadData clears the list; SelectedItem is then null and
            // the form is left as it is.
            if (dgData.SelectedItem is not NcrItem it) return;
            // From here on, Save updates this code and Delete or Attach act on it.
            _editId = it.Code;
            txtCode.Text = it.Code;
            // Selection is by key; if a stored code is not among the combo keys, for example an
            // engineer who is no longer active, nothing is selected and a later Save reads an
            // empty value.
            cmbProject.SelectedValue = it.ProjectCode;
            cmbSeverity.SelectedValue = it.SeverityCode;
            cmbResponsible.SelectedValue = it.ResponsibleCode;
            cmbStatus.SelectedValue = it.Status;
            txtItemDesc.Text = it.ItemDesc;
            txtLocation.Text = it.Location;
            txtDescription.Text = it.Description;
            txtCauseParty.Text = it.CauseParty;
            txtImmediate.Text = it.ImmediateAction;
            txtCorrective.Text = it.CorrectiveAction;
            txtNotes.Text = it.Notes;
            // Shown with two decimals; Num parses it back on Save.
            txtCost.Text = it.TreatmentCost.ToString("F2");
            dpNcrDate.Text = it.NcrDate?.ToString("yyyy-MM-dd") ?? "";
            dpDueDate.Text = it.DueDate?.ToString("yyyy-MM-dd") ?? "";
            dpCloseDate.Text = it.CloseDate?.ToString("yyyy-MM-dd") ?? "";
            // Recomputes the days from the loaded dates, so an open record shows days counted up
            // to today rather than the stored close_days.
            Dates_Changed(null, null);
        }

        // =========================================================
        // طباعة
        // =========================================================
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With nothing loaded, the report is not opened.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // Report headings are taken from the current page title and dashboard labels, so
                // the printout uses the interface language.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblOpen.Text}: {txtOpen.Text} | {lblOverdue.Text}: {txtOverdue.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets the shared App layout arrays so values left by a previous report do not
                // remain.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                // Widths for the nine printed columns, in the same order as the headers below.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 7;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;

                // Headers are copied from the grid columns, which ApplyLanguage has already
                // localized.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colItem.Header?.ToString() ?? "";
                App.rep_cols[5] = colSeverity.Header?.ToString() ?? "";
                App.rep_cols[6] = colResponsible.Header?.ToString() ?? "";
                App.rep_cols[7] = colDueDate.Header?.ToString() ?? "";
                App.rep_cols[8] = colCloseDays.Header?.ToString() ?? "";
                App.rep_cols[9] = colCost.Header?.ToString() ?? "";

                // Arrays are one slot longer than the item count; the extra slot stays null. Only
                // data1 to data9 are filled; the other arrays are allocated empty.
                int rowCount = _items.Count + 1;
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount];
                App.data4 = new string[rowCount]; App.data5 = new string[rowCount]; App.data6 = new string[rowCount];
                App.data7 = new string[rowCount]; App.data8 = new string[rowCount]; App.data9 = new string[rowCount];
                App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount];
                App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount];
                App.data16 = new string[rowCount]; App.data17 = new string[rowCount]; App.data18 = new string[rowCount];
                App.data19 = new string[rowCount]; App.data20 = new string[rowCount]; App.data21 = new string[rowCount];
                App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount];
                App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount]; App.datasignature3 = new string[rowCount];
                App.datasignature4 = new string[rowCount]; App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount];
                App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount]; App.datasignature9 = new string[rowCount];
                App.datasignature10 = new string[rowCount]; App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount];
                App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];
                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount]; App.datalast3 = new string[rowCount];
                App.datalast4 = new string[rowCount]; App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount];
                App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount]; App.datalast9 = new string[rowCount];
                App.datalast10 = new string[rowCount]; App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount];
                App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];
                App.data_back_color = new System.Drawing.Color[rowCount];
                App.data_Fore_color = new System.Drawing.Color[rowCount];

                // Fills the nine columns from the item display properties, in header order.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].DateDisplay;
                    App.data3[i] = _items[i].ProjectName;
                    App.data4[i] = _items[i].ItemDesc;
                    App.data5[i] = _items[i].SeverityName;
                    App.data6[i] = _items[i].ResponsibleName;
                    App.data7[i] = _items[i].DueDateDisplay;
                    App.data8[i] = _items[i].CloseDays.ToString();
                    App.data9[i] = _items[i].TreatmentCostDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // Opened modally, so the shared App report state is read while this handler is
                // still waiting.
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // =========================================================
        // أحداث الأزرار
        // =========================================================
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Opens the shared projects help window under this page's key, in the current language.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            Windows.ProjectsHelp.Show(this, "SiteNcrPage", _language);
        }

        /// <summary>
        /// Inside the main desktop window, that window closes the page; otherwise the page detaches
        /// itself from its ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        // =========================================================
        // مساعدات
        // =========================================================
        private void UpdateStatus(string msg, bool ok)
        {
            // Failures from the toast are ignored, so the status bar text and indicator are still
            // updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator turns green for success and red for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the page-level brush resources between the dark and light palettes and then
        /// redraws the grid.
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
            // The form card is set directly as well as through the resources.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshing the items makes existing rows redraw with the new brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Creates a new brush from a hex color string on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets text direction and every label, button and column header for the chosen language;
        /// it must run before printing, which copies these headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) // عربي
            {
                // Arabic mode mirrors the whole page to right-to-left.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "سجل عدم المطابقة NCR";
                txtPageSubtitle.Text = "تسجيل حالات عدم المطابقة وإجراءاتها التصحيحية وتكلفة معالجتها";
                lblGridTitle.Text = "سجلات عدم المطابقة";
                txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 السجل:"; lblProject.Text = "📁 المشروع *:"; lblNcrDate.Text = "📅 التاريخ:";
                lblSeverity.Text = "🔥 الخطورة:"; lblStatus.Text = "🚦 الحالة:";
                lblItemDesc.Text = "📄 البند:"; lblLocation.Text = "📍 الموقع:"; lblCauseParty.Text = "👤 المسبب:";
                lblResponsible.Text = "👨‍💼 المسؤول:"; lblDescription.Text = "📝 الوصف:";
                lblImmediate.Text = "⚡ الإجراء الفوري:"; lblCorrective.Text = "🛠️ الإجراء التصحيحي:";
                lblDueDate.Text = "⏰ الاستحقاق:"; lblCloseDate.Text = "✅ الإغلاق:"; lblCloseDays.Text = "⏳ أيام:";
                lblCost.Text = "💰 التكلفة:"; lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد السجلات"; lblOpen.Text = "مفتوحة"; lblOverdue.Text = "متأخرة";
                lblAvgClose.Text = "متوسط الإغلاق"; lblTotalCost.Text = "تكلفة المعالجة";
                colCode.Header = "السجل"; colDate.Header = "التاريخ"; colProject.Header = "المشروع"; colItem.Header = "البند";
                colLocation.Header = "الموقع"; colSeverity.Header = "الخطورة"; colResponsible.Header = "المسؤول";
                colDueDate.Header = "الاستحقاق"; colCloseDays.Header = "أيام الإغلاق"; colStatus.Header = "الحالة"; colCost.Header = "تكلفة المعالجة";
                txtHint.Text = "💡 كل سجل عدم مطابقة مفتوح هو تكلفة قادمة — أغلقه قبل تاريخ الاستحقاق";
            }
            else // إنجليزي
            {
                // Any language other than 0 gets English text and a left-to-right layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Non-Conformance Reports (NCR)";
                txtPageSubtitle.Text = "Log non-conformances, corrective actions and treatment cost";
                lblGridTitle.Text = "NCR Records";
                txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 NCR:"; lblProject.Text = "📁 Project *:"; lblNcrDate.Text = "📅 Date:";
                lblSeverity.Text = "🔥 Severity:"; lblStatus.Text = "🚦 Status:";
                lblItemDesc.Text = "📄 Item:"; lblLocation.Text = "📍 Location:"; lblCauseParty.Text = "👤 Cause Party:";
                lblResponsible.Text = "👨‍💼 Responsible:"; lblDescription.Text = "📝 Description:";
                lblImmediate.Text = "⚡ Immediate Action:"; lblCorrective.Text = "🛠️ Corrective Action:";
                lblDueDate.Text = "⏰ Due:"; lblCloseDate.Text = "✅ Closed:"; lblCloseDays.Text = "⏳ Days:";
                lblCost.Text = "💰 Cost:"; lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Records"; lblOpen.Text = "Open"; lblOverdue.Text = "Overdue";
                lblAvgClose.Text = "Avg Close Days"; lblTotalCost.Text = "Treatment Cost";
                colCode.Header = "NCR"; colDate.Header = "Date"; colProject.Header = "Project"; colItem.Header = "Item";
                colLocation.Header = "Location"; colSeverity.Header = "Severity"; colResponsible.Header = "Responsible";
                colDueDate.Header = "Due Date"; colCloseDays.Header = "Close Days"; colStatus.Header = "Status"; colCost.Header = "Treatment Cost";
                txtHint.Text = "💡 Every open non-conformance is a future cost — close it before the due date";
            }
        }
    }
}

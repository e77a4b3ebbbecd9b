/*
 * Lists, adds, edits and soft-deletes site handover records from the site_handovers table,
 * filtered by project and handover date range. The constructor checks access, fills the combos,
 * applies language and theme, loads the last 30 days and resets the form to new mode. Selecting a
 * grid row copies its HandoverItem into the form and puts its code in _editId. Save then runs an
 * UPDATE by that code, or an INSERT with a sequential "HO-" code when _editId is empty, and
 * finally reloads the list and clears the form. Each write is also reported to SyncService when
 * one could be created, and Print copies the loaded list into App's static report arrays before
 * opening a preview.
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
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;
#pragma warning disable CA1416

namespace Work_Hub.Projects.Projects6
{
    public partial class SiteHandoversPage : UserControl, IThemeable
    {
        /// <summary>
        /// TABLE_NAME is used in every query, in the sync tracking calls and in sequential code
        /// generation. FEATURE is the key passed to every permission and feature check and to the
        /// attachments window.
        /// </summary>
        private const string TABLE_NAME = "site_handovers";
        private const string FEATURE = "site_management";

        /// <summary>
        /// A value of 0 selects Arabic texts, right-to-left layout and the aname/full_name_ar name
        /// columns. Any other value selects English texts and the ename/full_name_en columns.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or the constructor throws. Every tracking call
        /// checks for null first, so sync is skipped silently.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Bound to the grid and refilled by LoadData. The dashboard counts and the printout read
        /// only this list, so they cover just the rows that match the current filter.
        /// </summary>
        private readonly ObservableCollection<HandoverItem> _items = new ObservableCollection<HandoverItem>();
        /// <summary>
        /// An empty string means the form is creating a new record. Otherwise it holds the code of
        /// the selected row, which UPDATE, soft delete and attachments use as the key.
        /// DgData_SelectionChanged sets it and BtnNew_Click clears it.
        /// </summary>
        private string _editId = "";

        public SiteHandoversPage()
        {
            InitializeComponent();
            // When access is refused, the constructor returns here and skips all later setup, so
            // the combos stay empty and the grid is never bound.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, autoClose: true)) return;
            // Button permissions are applied on every Loaded event, which WPF raises again each
            // time the page is put back into a visual tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Set before LoadData creates any HandoverItem, so items built by this page use the
            // page's language.
            HandoverItem.SetLanguage(_language);
            // Failures while building the sync service are swallowed; the page then works without
            // tracking changes.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // LoadCombos has to run before LoadData, because LoadData reads
            // cmbFilterProject.SelectedValue. It also has to run before BtnNew_Click, which resets
            // the combos by index.
            LoadCombos(); ApplyLanguage(); ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            // The delay is recalculated when the user leaves either date picker, not on every
            // keystroke or pick.
            dpDueDate.LostFocus += Dates_Changed; dpCloseDate.LostFocus += Dates_Changed;
            // The default range runs from 30 days before today to today, and both bounds are
            // applied as inclusive date filters by LoadData.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // Called with null arguments only to put the form into new-record mode with its
            // defaults.
            LoadData(); BtnNew_Click(null, null);
        }

        private void LoadCombos()
        {
            // The name column is chosen by language. ISNULL in the queries falls back to the
            // English column when the localized name is null.
            string pN = _language == 0 ? "aname" : "ename";
            string eN = _language == 0 ? "full_name_ar" : "full_name_en";
            try
            {
                var projs = new List<KeyValuePair<string, string>>();
                // Projects that are not deleted are listed with the highest codes first. Each
                // entry's key is the trimmed code and its display text is "code - name".
                foreach (DataRow row in DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({pN}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    projs.Add(new KeyValuePair<string, string>(row["code"]?.ToString()?.Trim() ?? "", row["code"]?.ToString()?.Trim() + " - " + row["pname"]?.ToString()?.Trim()));
                // The editing combo gets its own list, so adding the "All" entry to the filter
                // list below leaves it unchanged.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(projs); cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";
                // The filter list starts with an empty-key "All" entry. LoadData treats an empty
                // key as no project filter.
                var fp = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                fp.AddRange(projs);
                cmbFilterProject.ItemsSource = fp; cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key"; cmbFilterProject.SelectedIndex = 0;
            }
            catch { }
            try
            {
                // Employees are joined on trimmed codes so that padded and unpadded codes match.
                // Only active, non-deleted project engineers who are active employees are listed.
                DataTable eng = DatabaseHelper.ExecuteQuery(
                    "SELECT e.emp_code, ISNULL(e." + eN + ", e.full_name_en) AS ename FROM project_engineers pe " +
                    "INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code)) " +
                    "WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1 ORDER BY e.emp_code");
                // The empty-key "None" entry comes first, so saving without a choice stores an
                // empty string in responsible.
                var el = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow row in eng.Rows) el.Add(new KeyValuePair<string, string>(row["emp_code"]?.ToString()?.Trim() ?? "", row["emp_code"]?.ToString()?.Trim() + " - " + row["ename"]?.ToString()?.Trim()));
                cmbResponsible.ItemsSource = el; cmbResponsible.DisplayMemberPath = "Value"; cmbResponsible.SelectedValuePath = "Key"; cmbResponsible.SelectedIndex = 0;
            }
            catch { }
            try
            {
                // The same engineer list is loaded again for the handing-over engineer combo,
                // whose key is saved to engineer_code.
                DataTable eng = DatabaseHelper.ExecuteQuery(
                    "SELECT e.emp_code, ISNULL(e." + eN + ", e.full_name_en) AS ename FROM project_engineers pe " +
                    "INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code)) " +
                    "WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1 ORDER BY e.emp_code");
                var el = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow row in eng.Rows) el.Add(new KeyValuePair<string, string>(row["emp_code"]?.ToString()?.Trim() ?? "", row["emp_code"]?.ToString()?.Trim() + " - " + row["ename"]?.ToString()?.Trim()));
                cmbEngineer.ItemsSource = el; cmbEngineer.DisplayMemberPath = "Value"; cmbEngineer.SelectedValuePath = "Key"; cmbEngineer.SelectedIndex = 0;
            }
            catch { }
            // The keys are fixed English words stored in handover_type, and only the display text
            // is localized. Selecting a row matches the stored word back to these keys.
            var types = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("Item", _language == 0 ? "بند" : "Item"),
                new KeyValuePair<string, string>("Partial", _language == 0 ? "مرحلي" : "Partial"),
                new KeyValuePair<string, string>("Preliminary", _language == 0 ? "ابتدائي" : "Preliminary"),
                new KeyValuePair<string, string>("Final", _language == 0 ? "نهائي" : "Final") };
            cmbHandoverType.ItemsSource = types; cmbHandoverType.DisplayMemberPath = "Value"; cmbHandoverType.SelectedValuePath = "Key"; cmbHandoverType.SelectedIndex = 0;
            // The result keys are stored as they are in the result column. A stored value that is
            // not among these keys finds no entry when a row is selected.
            var results = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("Accepted", _language == 0 ? "مستلم" : "Accepted"),
                new KeyValuePair<string, string>("AcceptedWithNotes", _language == 0 ? "مستلم بملاحظات" : "Accepted with notes"),
                new KeyValuePair<string, string>("Rejected", _language == 0 ? "مرفوض" : "Rejected") };
            cmbResult.ItemsSource = results; cmbResult.DisplayMemberPath = "Value"; cmbResult.SelectedValuePath = "Key"; cmbResult.SelectedIndex = 0;
            BuildStatusCombo();
        }

        /// <summary>
        /// The status keys are stored in handover_status. UpdateDashboard compares Status with the
        /// literal words "Open" and "Closed", so the keys and those checks must stay in step.
        /// </summary>
        private void BuildStatusCombo()
        {
            var st = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("Open", _language == 0 ? "مفتوح" : "Open"),
                new KeyValuePair<string, string>("InProgress", _language == 0 ? "قيد التنفيذ" : "In Progress"),
                new KeyValuePair<string, string>("Closed", _language == 0 ? "مغلق" : "Closed") };
            cmbStatus.ItemsSource = st; cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key"; cmbStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs the query again with whatever project and date filters are currently set.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) { LoadData(); }

        private void LoadData()
        {
            // The list is cleared before the try block, so if the query fails the grid stays empty
            // and the error appears in the status line.
            _items.Clear();
            try
            {
                string pN = _language == 0 ? "aname" : "ename";
                string eN = _language == 0 ? "full_name_ar" : "full_name_en";
                // This is empty when "All" is selected or the project combo never loaded.
                string pj = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                string w = "WHERE m.is_deleted=0";
                // The project filter compares trimmed codes and passes the escaped value as a
                // Unicode literal.
                if (!string.IsNullOrEmpty(pj)) w += " AND LTRIM(RTRIM(m.project_code)) = N'" + DatabaseHelper.SafeString(pj) + "'";
                // An empty or unparseable From or To text drops that bound, leaving the range open
                // on that side.
                if (DateTime.TryParse(dpFrom.Text, out DateTime df)) w += $" AND m.handover_date >= '{df:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out DateTime dt)) w += $" AND m.handover_date <= '{dt:yyyy-MM-dd}'";
                // The LEFT JOINs keep handovers whose project or responsible employee has no
                // match; their names then come back null and become "". Null dates map to null,
                // null numbers to 0, and a null status to "Open". Rows are ordered by newest
                // handover date, then by highest Id.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
SELECT m.*, ISNULL(p.{pN}, p.ename) AS prj_name,
       ISNULL(e.{eN}, e.full_name_en) AS resp_name
FROM {TABLE_NAME} m
LEFT JOIN projects p ON LTRIM(RTRIM(m.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(m.responsible)) = LTRIM(RTRIM(e.emp_code))
{w} ORDER BY m.handover_date DESC, m.Id DESC").Rows)
                    _items.Add(new HandoverItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        HandoverDate = r["handover_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["handover_date"]),
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        HandoverType = r["handover_type"]?.ToString()?.Trim() ?? "",
                        ItemDesc = r["item_desc"]?.ToString()?.Trim() ?? "",
                        ConsultantName = r["consultant_name"]?.ToString()?.Trim() ?? "",
                        EngineerCode = r["engineer_code"]?.ToString()?.Trim() ?? "",
                        Location = r["location"]?.ToString()?.Trim() ?? "",
                        SnagNote = r["snag_note"]?.ToString()?.Trim() ?? "",
                        WarrantyStart = r["warranty_start"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["warranty_start"]),
                        WarrantyMonths = r["warranty_months"] != DBNull.Value ? Convert.ToInt32(r["warranty_months"]) : 0,
                        Responsible = r["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = r["resp_name"]?.ToString()?.Trim() ?? "",
                        Result = r["result"]?.ToString()?.Trim() ?? "",
                        DueDate = r["due_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["due_date"]),
                        CloseDate = r["close_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["close_date"]),
                        Status = r["handover_status"]?.ToString()?.Trim() ?? "Open",
                        DelayDays = r["delay_days"] != DBNull.Value ? Convert.ToInt32(r["delay_days"]) : 0,
                        HandoverPct = r["handover_pct"] != DBNull.Value ? Convert.ToDecimal(r["handover_pct"]) : 0m,
                        Reference = r["reference"]?.ToString()?.Trim() ?? "",
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });
                // The dashboard is refreshed only after the list is fully rebuilt.
                UpdateDashboard();
                // BtnPrint_Click reuses this label text as the start of the report subtitle.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} استلام" : $"{_items.Count} handovers";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Counts cover only the loaded rows. A row is overdue when its due date is before today
        /// and its status is not "Closed": a due date of yesterday with status InProgress counts,
        /// while a due date of today does not. For the average, percents of 40 and 75 give 57.5,
        /// which Math.Round's default banker's rounding turns into 58.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtOpen.Text = _items.Count(x => x.Status == "Open").ToString();
            txtOverdue.Text = _items.Count(x => x.DueDate.HasValue && x.DueDate.Value.Date < DateTime.Today && x.Status != "Closed").ToString();
            txtAvgPct.Text = _items.Count > 0 ? Math.Round(_items.Average(x => (double)x.HandoverPct)).ToString("F0") : "0";
            txtClosed.Text = _items.Count(x => x.Status == "Closed").ToString();
        }

        /// <summary>
        /// Parses first with the invariant culture and any number style, then with the current
        /// culture, and returns 0 when both fail. For example, "12.5" gives 12.5 and "1,250" gives
        /// 1250 under the invariant culture, while "abc" gives 0.
        /// </summary>
        private static decimal Num(string t) { decimal v; return decimal.TryParse((t ?? "").Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out v) || decimal.TryParse((t ?? "").Trim(), out v) ? v : 0m; }
        /// <summary>
        /// Accepts whole numbers only in the current culture's default style. Anything else, such
        /// as "3.5" or an empty box, gives 0.
        /// </summary>
        private static int NumI(string t) { int v; return int.TryParse((t ?? "").Trim(), out v) ? v : 0; }
        /// <summary>
        /// Uses the invariant culture so the decimal is always written with "." inside the SQL
        /// text, whatever the machine's culture.
        /// </summary>
        private static string Inv(decimal v) { return v.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        private void Dates_Changed(object s, RoutedEventArgs e) { RecalcDelay(); }

        /// <summary>
        /// The result is written to txtDelayDays. With due and close dates it is the days the close
        /// is late: due on the 10th and closed on the 14th gives 4, and a close on or before the
        /// due date gives 0. With a due date but no close date, it is the days from due to today.
        /// Without a due date it is 0.
        /// </summary>
        private void RecalcDelay()
        {
            int delay = 0;
            bool hasDue = DateTime.TryParse(dpDueDate.Text, out DateTime due);
            bool hasClose = DateTime.TryParse(dpCloseDate.Text, out DateTime cl);
            if (hasDue && hasClose && cl.Date > due.Date) delay = (cl.Date - due.Date).Days;
            else if (hasDue && !hasClose && DateTime.Today > due.Date) delay = (DateTime.Today - due.Date).Days;
            txtDelayDays.Text = delay.ToString();
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // A new record needs add permission, and an existing one needs edit permission.
            if (!(_editId == "" ? PermissionGate.CanAddScreen("projects", FEATURE) : PermissionGate.CanEditScreen("projects", FEATURE)))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature limit is checked only for new records, and its message comes back
            // through the out parameter.
            if (_editId == "" && !FeatureGate.CanPerformAction(FEATURE, _language, out string lq)) { msgs.Show(lq); return; }
            try
            {
                string proj = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // The project is the only field required before writing.
                if (string.IsNullOrEmpty(proj)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }
                // Recalculating here keeps the saved delay in line with the dates even when the
                // user never left a date picker.
                RecalcDelay();
                string type = cmbHandoverType.SelectedValue?.ToString()?.Trim() ?? "";
                string resp = cmbResponsible.SelectedValue?.ToString()?.Trim() ?? "";
                string result = cmbResult.SelectedValue?.ToString()?.Trim() ?? "";
                string status = cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Open";
                int delay = NumI(txtDelayDays.Text);
                // The percent is clamped to 0–100, so 120 is saved as 100, -5 as 0, and text that
                // does not parse as 0.
                decimal pct = Num(txtPct.Text); if (pct < 0) pct = 0; if (pct > 100) pct = 100;
                // The free-text fields are escaped for the SQL text. The sync payloads below use
                // the raw trimmed text instead.
                string desc = DatabaseHelper.SafeString(txtItemDesc.Text?.Trim() ?? "");
                string consultant = DatabaseHelper.SafeString(txtConsultant.Text?.Trim() ?? "");
                string engineer = cmbEngineer.SelectedValue?.ToString()?.Trim() ?? "";
                string location = DatabaseHelper.SafeString(txtLocation.Text?.Trim() ?? "");
                string snag = DatabaseHelper.SafeString(txtSnag.Text?.Trim() ?? "");
                int warMonths = NumI(txtWarrantyMonths.Text);
                // Each optional date is built two ways: as a quoted SQL literal or NULL for the
                // statement, and as plain text or "" for the sync payload.
                string wStart = DateTime.TryParse(dpWarrantyStart.Text, out DateTime wsD) ? $"'{wsD:yyyy-MM-dd}'" : "NULL";
                string reference = DatabaseHelper.SafeString(txtReference.Text?.Trim() ?? "");
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                string sDate = DateTime.TryParse(dpHandoverDate.Text, out DateTime hd) ? $"'{hd:yyyy-MM-dd}'" : "NULL";
                string sDateI = DateTime.TryParse(dpHandoverDate.Text, out DateTime hd2) ? hd2.ToString("yyyy-MM-dd") : "";
                string dueI = DateTime.TryParse(dpDueDate.Text, out DateTime du2) ? du2.ToString("yyyy-MM-dd") : "";
                string closeI = DateTime.TryParse(dpCloseDate.Text, out DateTime cd2) ? cd2.ToString("yyyy-MM-dd") : "";
                string wStartI = DateTime.TryParse(dpWarrantyStart.Text, out DateTime wsD2) ? wsD2.ToString("yyyy-MM-dd") : "";
                string sqlDue = DateTime.TryParse(dpDueDate.Text, out DateTime duS) ? $"'{duS:yyyy-MM-dd}'" : "NULL";
                string sqlClose = DateTime.TryParse(dpCloseDate.Text, out DateTime clS) ? $"'{clS:yyyy-MM-dd}'" : "NULL";

                // An edit overwrites every column of the row whose code matches _editId and stamps
                // it with the modifier and the server time.
                if (_editId != "")
                {
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET handover_date={sDate}, project_code=N'{DatabaseHelper.SafeString(proj)}',
                        handover_type=N'{DatabaseHelper.SafeString(type)}', item_desc=N'{desc}',
                        consultant_name=N'{consultant}', engineer_code=N'{DatabaseHelper.SafeString(engineer)}', location=N'{location}',
                        snag_note=N'{snag}', warranty_start={wStart}, warranty_months={warMonths},
                        responsible=N'{DatabaseHelper.SafeString(resp)}', result=N'{DatabaseHelper.SafeString(result)}',
                        due_date={sqlDue}, close_date={sqlClose}, handover_status=N'{DatabaseHelper.SafeString(status)}',
                        delay_days={delay}, handover_pct={Inv(pct)}, reference=N'{reference}', notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        var v = new { code = _editId, handover_date = sDateI, due_date = dueI, close_date = closeI, warranty_start = wStartI, project_code = proj, handover_type = type, item_desc = txtItemDesc.Text?.Trim() ?? "", location = txtLocation.Text?.Trim() ?? "", consultant_name = txtConsultant.Text?.Trim() ?? "", engineer_code = engineer, snag_note = txtSnag.Text?.Trim() ?? "", warranty_months = warMonths, responsible = resp, result = result, handover_status = status, delay_days = delay, handover_pct = pct, reference = txtReference.Text?.Trim() ?? "", notes = txtNotes.Text?.Trim() ?? "" };
                        // The same object is passed as both the old and the new value, along with
                        // 0 as the second argument.
                        _syncService.TrackUpdate(TABLE_NAME, 0, v, v);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode receives the "HO-" prefix, the width 4 and an INSERT
                    // whose VALUES start with @code. The generated code it returns is shown in the
                    // status message and sent to sync.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "HO-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, handover_date, project_code, handover_type, item_desc, location, consultant_name, engineer_code, snag_note, warranty_start, warranty_months, responsible, result,
                         due_date, close_date, handover_status, delay_days, handover_pct, reference, notes,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {sDate}, N'{DatabaseHelper.SafeString(proj)}', N'{DatabaseHelper.SafeString(type)}', N'{desc}', N'{location}', N'{consultant}', N'{DatabaseHelper.SafeString(engineer)}', N'{snag}', {wStart}, {warMonths}, N'{DatabaseHelper.SafeString(resp)}', N'{DatabaseHelper.SafeString(result)}',
                         {sqlDue}, {sqlClose}, N'{DatabaseHelper.SafeString(status)}', {delay}, {Inv(pct)}, N'{reference}', N'{notes}',
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // The insert payload carries the new code and is_deleted set to false.
                    if (_syncService != null)
                    {
                        var v = new { code = code, handover_date = sDateI, due_date = dueI, close_date = closeI, warranty_start = wStartI, project_code = proj, handover_type = type, item_desc = txtItemDesc.Text?.Trim() ?? "", location = txtLocation.Text?.Trim() ?? "", consultant_name = txtConsultant.Text?.Trim() ?? "", engineer_code = engineer, snag_note = txtSnag.Text?.Trim() ?? "", warranty_months = warMonths, responsible = resp, result = result, handover_status = status, delay_days = delay, handover_pct = pct, reference = txtReference.Text?.Trim() ?? "", notes = txtNotes.Text?.Trim() ?? "", is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, v);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }
                // After either path the list reloads, so the saved row appears, and the form goes
                // back to new mode. Clearing the list raises a selection change with nothing
                // selected, which DgData_SelectionChanged ignores.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Resets every field to its new-record default. The combos whose loading can fail are
        /// reset only when they have items.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            // This is a placeholder only; Save never reads txtCode.
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // The project is left unselected, so Save insists on an explicit choice.
            cmbProject.SelectedIndex = -1;
            if (cmbHandoverType.Items.Count > 0) cmbHandoverType.SelectedIndex = 0;
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            if (cmbResult.Items.Count > 0) cmbResult.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtItemDesc.Text = ""; txtReference.Text = ""; txtNotes.Text = "";
            txtConsultant.Text = ""; txtLocation.Text = ""; txtSnag.Text = "";
            // The warranty defaults to 0 months with no start date, and the handover date defaults
            // to today.
            txtWarrantyMonths.Text = "0"; dpWarrantyStart.Text = "";
            if (cmbEngineer.Items.Count > 0) cmbEngineer.SelectedIndex = 0;
            txtDelayDays.Text = "0"; txtPct.Text = "0";
            dpHandoverDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpDueDate.Text = ""; dpCloseDate.Text = "";
            cmbProject.Focus();
        }

        /// <summary>
        /// In new mode _editId is empty, and that empty key is what is passed to the attachments
        /// window.
        /// </summary>
        private void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            AttachmentsWindow.ShowFor(this, "Handover", _editId, "", _language, _isDarkMode,
                "projects", FEATURE);
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Does nothing unless a row has been selected first.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // A false answer from the confirmation aborts the delete.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف سجل الاستلام هذا؟" : "Delete this handover record?")) return;
            try
            {
                // The delete is soft: it sets is_deleted to 1, and because LoadData filters on
                // is_deleted=0 the row disappears from the list.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null) { var v = new { code = _editId, is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, v, v); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// A null selection, which happens when LoadData clears the list, is ignored so the form
        /// keeps its values.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            var sel = dgData.SelectedItem as HandoverItem;
            if (sel == null) return;
            _editId = sel.Code; txtCode.Text = sel.Code;
            // The combos are set by key. A stored code that is not among the loaded items finds no
            // matching entry.
            cmbProject.SelectedValue = sel.ProjectCode;
            cmbHandoverType.SelectedValue = sel.HandoverType;
            cmbResponsible.SelectedValue = sel.Responsible;
            cmbResult.SelectedValue = sel.Result;
            cmbStatus.SelectedValue = sel.Status;
            txtItemDesc.Text = sel.ItemDesc; txtReference.Text = sel.Reference; txtNotes.Text = sel.Notes;
            txtConsultant.Text = sel.ConsultantName; txtLocation.Text = sel.Location; txtSnag.Text = sel.SnagNote;
            cmbEngineer.SelectedValue = sel.EngineerCode;
            txtWarrantyMonths.Text = sel.WarrantyMonths.ToString();
            dpWarrantyStart.Text = sel.WarrantyStart?.ToString("yyyy-MM-dd") ?? "";
            // The percent is shown without decimals, so a stored fractional value appears rounded
            // and a later save writes that rounded number.
            txtPct.Text = sel.HandoverPct.ToString("F0");
            dpHandoverDate.Text = sel.HandoverDate?.ToString("yyyy-MM-dd") ?? "";
            dpDueDate.Text = sel.DueDate?.ToString("yyyy-MM-dd") ?? "";
            dpCloseDate.Text = sel.CloseDate?.ToString("yyyy-MM-dd") ?? "";
            // The delay is recalculated rather than taken from delay_days. For an open item with
            // no close date, the box grows as today moves past the due date.
            RecalcDelay();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing stops with a message when the current filter produced no rows.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle combines the record count with the dashboard labels and values for
                // open, overdue and average percent.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblOpen.Text}: {txtOpen.Text} | {lblOverdue.Text}: {txtOverdue.Text} | {lblAvgPct.Text}: {txtAvgPct.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // The shared App report settings are reset before this report's values are set, so
                // nothing left over from a previous report carries into this one.
                for (int c = 1; c <= 9; c++) App.rep_cols_w[c] = 0;
                for (int c = 0; c <= 20; c++) { App.ssrep_cols_w[c] = 0; App.ssrep_cols_h[c] = -30; App.srep_cols[c] = ""; }
                for (int g = 0; g <= 2; g++) { App.rep_cols_l[g] = 0; App.rep_cols_wl[g] = 0; App.rep_cols_l2[g] = 0; App.rep_cols_wl2[g] = 0; }
                for (int b = 1; b <= 9; b++) App.rep_cols_h[b] = 0;
                for (int g = 10; g <= 26; g++) { App.rep_cols_h[g] = -10; App.rep_cols_w[g] = 0; }
                App.doc_orin = "2";
                // Nine printed columns, numbered 1–9, get their widths here and their headers from
                // the grid below.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 8; App.rep_cols_w[6] = 4; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? ""; App.rep_cols[4] = colHandoverType.Header?.ToString() ?? "";
                App.rep_cols[5] = colItemDesc.Header?.ToString() ?? ""; App.rep_cols[6] = colResponsible.Header?.ToString() ?? "";
                App.rep_cols[7] = colDue.Header?.ToString() ?? ""; App.rep_cols[8] = colDelay.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";
                // Every report array is reallocated with one slot more than the item count, which
                // drops earlier report data. Only the first Count slots of data1 to data9 are
                // filled.
                int cnt = _items.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt]; App.data4 = new string[cnt];
                App.data5 = new string[cnt]; App.data6 = new string[cnt]; App.data7 = new string[cnt]; App.data8 = new string[cnt];
                App.data9 = new string[cnt]; App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
                App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt]; App.data16 = new string[cnt];
                App.data17 = new string[cnt]; App.data18 = new string[cnt]; App.data19 = new string[cnt]; App.data20 = new string[cnt];
                App.data21 = new string[cnt]; App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
                App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt]; App.datasignature4 = new string[cnt];
                App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt]; App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt];
                App.datasignature9 = new string[cnt]; App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt]; App.datalast4 = new string[cnt];
                App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt]; App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt];
                App.datalast9 = new string[cnt]; App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
                App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];
                // Each printed row takes nine values from the item, using its display properties
                // for date, type, due date and status.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].HandoverDateDisplay; App.data3[i] = _items[i].ProjectName;
                    App.data4[i] = _items[i].TypeName; App.data5[i] = _items[i].ItemDesc; App.data6[i] = _items[i].ResponsibleName;
                    App.data7[i] = _items[i].DueDateDisplay; App.data8[i] = _items[i].DelayDays.ToString(); App.data9[i] = _items[i].StatusDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview opens as a modal dialog with the page's current theme.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The page is only collapsed, not removed, so its state and loaded data stay.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }

        private void BtnHelp_Click(object s, RoutedEventArgs e) { Windows.ProjectsHelp.Show(this, "SiteHandoversPage", _language); }

        /// <summary>
        /// When hosted in a desktop window, closing is handed to that window. Otherwise the page
        /// detaches itself from its ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop main) { main.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Errors from the toast are ignored. The status text and the green or red indicator are
        /// set in every case.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the page-level brush resources and backgrounds for the chosen theme, then
        /// refreshes the grid items so rows are redrawn.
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
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex colour on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Runs only in the constructor, so the language stays fixed for the life of the page. The
        /// column headers set here are also copied into the printout by BtnPrint_Click.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "استلام الأعمال"; txtPageSubtitle.Text = "توثيق استلام البنود والمراحل بنتيجة الاستلام وملاحظاته وفترة الضمان";
                lblGridTitle.Text = "سجل الاستلام"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 الاستلام:"; lblProject.Text = "📁 المشروع *:"; lblHandoverDate.Text = "📅 تاريخ الاستلام:";
                lblHandoverType.Text = "🏷️ نوع الاستلام:"; lblConsultant.Text = "🏢 المستلم (استشاري):"; lblEngineer.Text = "👷 المسلّم:";
                lblLocation.Text = "📍 الموقع:"; lblWarrantyStart.Text = "🛡️ بداية الضمان:"; lblWarrantyMonths.Text = "📆 مدته (شهر):";
                lblResponsible.Text = "👨‍💼 المسؤول:"; lblResult.Text = "✅ النتيجة:"; lblDueDate.Text = "📆 الاستحقاق:";
                lblCloseDate.Text = "✅ الإغلاق:"; lblDelayDays.Text = "📉 أيام التأخير:"; lblPct.Text = "📈 نسبة الاستلام %:";
                lblItemDesc.Text = "📝 البند المستلم:"; lblSnag.Text = "🔧 ملاحظة الاستلام:"; lblNotes.Text = "🗒️ ملاحظات:";
                lblStatus.Text = "🚦 الحالة:"; lblReference.Text = "🔗 المرجع:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد الاستلامات"; lblOpen.Text = "مفتوحة"; lblOverdue.Text = "متأخرة";
                lblAvgPct.Text = "متوسط الاستلام %"; lblClosed.Text = "مغلقة";
                colCode.Header = "الاستلام"; colDate.Header = "تاريخ الاستلام"; colProject.Header = "المشروع";
                colHandoverType.Header = "النوع"; colItemDesc.Header = "البند المستلم"; colResponsible.Header = "المسؤول";
                colResult.Header = "النتيجة"; colDue.Header = "الاستحقاق"; colDelay.Header = "أيام التأخير"; colPct.Header = "الاستلام %"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 كل ملاحظة استلام سطر مستقل بمسؤول واستحقاق — وشهادة الاستلام تُرفق من زر المرفقات";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Works Handover"; txtPageSubtitle.Text = "Document handover of items and stages with result, snags and warranty period";
                lblGridTitle.Text = "Handover Log"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Handover:"; lblProject.Text = "📁 Project *:"; lblHandoverDate.Text = "📅 Handover Date:";
                lblHandoverType.Text = "🏷️ Handover Type:"; lblConsultant.Text = "🏢 Received by (Consultant):"; lblEngineer.Text = "👷 Handed over by:";
                lblLocation.Text = "📍 Location:"; lblWarrantyStart.Text = "🛡️ Warranty Start:"; lblWarrantyMonths.Text = "📆 Months:";
                lblResponsible.Text = "👨‍💼 Responsible:"; lblResult.Text = "✅ Result:"; lblDueDate.Text = "📆 Due Date:";
                lblCloseDate.Text = "✅ Close Date:"; lblDelayDays.Text = "📉 Delay Days:"; lblPct.Text = "📈 Handover %:";
                lblItemDesc.Text = "📝 Handed Item:"; lblSnag.Text = "🔧 Snag Note:"; lblNotes.Text = "🗒️ Notes:";
                lblStatus.Text = "🚦 Status:"; lblReference.Text = "🔗 Reference:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Handovers"; lblOpen.Text = "Open"; lblOverdue.Text = "Overdue";
                lblAvgPct.Text = "Avg Handover %"; lblClosed.Text = "Closed";
                colCode.Header = "Handover"; colDate.Header = "Handover Date"; colProject.Header = "Project";
                colHandoverType.Header = "Type"; colItemDesc.Header = "Handed Item"; colResponsible.Header = "Responsible";
                colResult.Header = "Result"; colDue.Header = "Due Date"; colDelay.Header = "Delay Days"; colPct.Header = "Handover %"; colStatus.Header = "Status";
                txtHint.Text = "💡 Each snag is its own row with an owner and due date — attach the signed handover certificate from the Attachments button";
            }
        }
    }
}

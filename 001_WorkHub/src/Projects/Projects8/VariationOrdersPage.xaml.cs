/*
 * Lists, edits and prints variation orders stored in the cost_variation_orders table, each tied to
 * a project and carrying an amount, a cost impact, a time impact in days and a status. The
 * constructor checks access, fills the combo boxes, applies language and theme, loads the grid and
 * then resets the form to new-record mode. LoadData fills the shared _items collection that the
 * grid, the dashboard and the print routine all read. _editId links them: grid selection sets it,
 * and Save, Delete and Attach use it to choose between insert and update or to target a record.
 * New, Save and Delete clear it again.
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
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects8
{
    public partial class VariationOrdersPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table used by every query here except the range count in LoadData, which spells the
        /// table name out in full.
        /// </summary>
        private const string TABLE_NAME = "cost_variation_orders";
        /// <summary>
        /// Feature key checked by PermissionGate and FeatureGate, and also passed to the
        /// attachments window.
        /// </summary>
        private const string FEATURE = "cost_control";

        /// <summary>
        /// Language code read once from App. 0 selects Arabic text, Arabic name columns and
        /// right-to-left layout. Any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Rows behind dgData. LoadData clears and refills this same instance, so the binding set
        /// in the constructor stays valid.
        /// </summary>
        private readonly ObservableCollection<VariationOrderRow> _items
            = new ObservableCollection<VariationOrderRow>();
        /// <summary>
        /// Code of the record loaded into the form. An empty string means the form holds a new
        /// record, so Save inserts and Delete does nothing.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when no connection string is set or construction throws. Every sync call uses
        /// ?., so sync tracking is then skipped without error.
        /// </summary>
        private SyncService? _syncService;

        public VariationOrdersPage()
        {
            InitializeComponent();
            // When access is denied the constructor stops here, so nothing is loaded and no other
            // handlers are wired.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, autoClose: true)) return;
            // Button permissions are applied on Loaded, once the visual tree that holds the
            // buttons exists.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Sets the language on the row type before any rows are created, since the rows supply
            // display strings to the grid and the report.
            VariationOrderRow.SetLanguage(_language);
            // A failure to create the sync service is ignored, and the page then works without
            // sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            // Combos are filled before LoadData because LoadData reads
            // cmbFilterProject.SelectedValue. Index 0 of that combo means no project filter.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;

            // The default range is the last 180 days up to today. Orders with no date pass both
            // bounds in LoadData.
            dpFrom.Text = DateTime.Today.AddDays(-180).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            LoadData();
            // Starts in new-record mode with today's date and the first status, Draft.
            BtnNew_Click(null, null);
        }

        #region Combos
        /// <summary>
        /// Fills the project picker for the form, the project filter, and the status list.
        /// </summary>
        private void LoadCombos()
        {
            // Chooses the Arabic name column for language 0. ISNULL in the query falls back to
            // ename when that column is null.
            string nf = _language == 0 ? "aname" : "ename";
            try
            {
                // Each entry pairs the trimmed project code (the key) with the text "code - name"
                // (the display value), ordered by code, highest first.
                var prjL = new List<KeyValuePair<string, string>>();
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nf}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    prjL.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "",
                        r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                // The form combo gets its own copy of the list. The filter list below gets the
                // same entries after an extra leading "All" entry.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(prjL);
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";

                // The empty key on the first entry makes LoadData skip the project condition.
                var fL = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —")
                };
                fL.AddRange(prjL);
                cmbFilterProject.ItemsSource = fL;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }
            BuildStatusCombo();
        }

        /// <summary>
        /// The keys are the English status words stored in vo_status, whatever the language. Only
        /// the display text is translated. UpdateDashboard compares against these keys.
        /// </summary>
        private void BuildStatusCombo()
        {
            var l = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("Draft",
                    _language == 0 ? "مسودة" : "Draft"),
                new KeyValuePair<string, string>("Submitted",
                    _language == 0 ? "مقدّم" : "Submitted"),
                new KeyValuePair<string, string>("Approved",
                    _language == 0 ? "معتمد" : "Approved"),
                new KeyValuePair<string, string>("Rejected",
                    _language == 0 ? "مرفوض" : "Rejected")
            };
            cmbStatus.ItemsSource = l;
            cmbStatus.DisplayMemberPath = "Value";
            cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }
        #endregion

        #region Data
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Reloads _items from the database using the filter controls, then refreshes the dashboard
        /// and the record-count text.
        /// </summary>
        private void LoadData()
        {
            // The list is cleared before the try, so a failing query leaves an empty grid with the
            // error shown in the status bar.
            _items.Clear();
            try
            {
                string nf = _language == 0 ? "aname" : "ename";
                string fProject = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";

                // Soft-deleted rows (is_deleted=1) are always excluded.
                string where = "WHERE v.is_deleted=0";
                if (!string.IsNullOrEmpty(fProject))
                    where += $" AND LTRIM(RTRIM(v.project_code)) = N'{DatabaseHelper.SafeString(fProject)}'";
                // Snapshot taken before the date conditions are added. It is used below to count
                // how many orders the date range hides.
                string whereWithoutRange = where;
                // An unparsable date box adds no bound on that side. Rows with a NULL vo_date are
                // kept by both bounds.
                if (DateTime.TryParse(dpFrom.Text, out var fr))
                    where += $" AND (v.vo_date IS NULL OR v.vo_date >= '{fr:yyyy-MM-dd}')";
                if (DateTime.TryParse(dpTo.Text, out var to))
                    where += $" AND (v.vo_date IS NULL OR v.vo_date <= '{to:yyyy-MM-dd}')";

                // The LEFT JOIN keeps orders whose project code matches no project row. Their
                // ProjectName then comes out empty. Rows are ordered newest date first, then
                // highest Id first.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"
SELECT v.*, ISNULL(p.{nf}, p.ename) AS prj_name
FROM {TABLE_NAME} v
LEFT JOIN projects p ON LTRIM(RTRIM(v.project_code)) = LTRIM(RTRIM(p.code))
{where} ORDER BY v.vo_date DESC, v.Id DESC");
                // Null numeric columns become 0 and null dates stay null, so the dashboard sums
                // never meet DBNull.
                foreach (DataRow r in dt.Rows)
                    _items.Add(new VariationOrderRow
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        VoNumber = r["vo_number"]?.ToString()?.Trim() ?? "",
                        VoDate = r["vo_date"] == DBNull.Value ? (DateTime?)null
                                   : Convert.ToDateTime(r["vo_date"]),
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        Description = r["description"]?.ToString()?.Trim() ?? "",
                        ClientName = r["client_name"]?.ToString()?.Trim() ?? "",
                        VoAmount = r["vo_amount"] != DBNull.Value
                                       ? Convert.ToDecimal(r["vo_amount"]) : 0,
                        CostImpact = r["cost_impact"] != DBNull.Value
                                       ? Convert.ToDecimal(r["cost_impact"]) : 0,
                        TimeImpactDays = r["time_impact_days"] != DBNull.Value
                                           ? Convert.ToInt32(r["time_impact_days"]) : 0,
                        Status = r["vo_status"]?.ToString()?.Trim() ?? "Draft",
                        ApprovalDate = r["approval_date"] == DBNull.Value ? (DateTime?)null
                                        : Convert.ToDateTime(r["approval_date"]),
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });

                // The dashboard is computed from the rows just loaded, so it reflects the current
                // filter and date range.
                UpdateDashboard();
                int hiddenByRange = 0;
                try
                {
                    // Counts orders matching the project filter with no date range. Example: 12
                    // orders for the project and 9 loaded gives 3 outside the range. Math.Max
                    // keeps the value at least 0.
                    int allMatching = DatabaseHelper.ExecuteScalar<int>(
                        $"SELECT COUNT(*) FROM cost_variation_orders v {whereWithoutRange}");
                    hiddenByRange = Math.Max(0, allMatching - _items.Count);
                }
                catch { }
                txtRecordsCount.Text = (_language == 0 ? $"{_items.Count} أمر تغيير" : $"{_items.Count} VOs")
                    + (hiddenByRange > 0
                        ? (_language == 0 ? $" · {hiddenByRange} خارج المدى المختار" : $" · {hiddenByRange} outside the selected range")
                        : "");
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the five summary tiles from _items. Rejected orders count only in the total.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtApprovedCount.Text = _items.Count(x => x.Status == "Approved").ToString();
            // The approved value sums VoAmount, not CostImpact, and is formatted with the current
            // culture's N2 pattern.
            txtApprovedValue.Text = _items.Where(x => x.Status == "Approved")
                                          .Sum(x => x.VoAmount).ToString("N2");
            // Pending means the Draft or Submitted status keys.
            txtPendingCount.Text = _items.Count(x => x.Status == "Draft" || x.Status == "Submitted").ToString();
            // Time impact is summed over all loaded orders, whatever their status.
            txtTimeImpactTotal.Text = _items.Sum(x => x.TimeImpactDays).ToString();
        }
        #endregion

        #region Parse
        /// <summary>
        /// Parses a decimal from a text box. It tries the invariant culture with NumberStyles.Float
        /// first and then the current culture. Empty text or text that fails both returns 0, so
        /// "12.5" gives 12.5 and "abc" gives 0.
        /// </summary>
        private static decimal Num(string t)
        {
            string s = (t ?? "").Trim();
            if (string.IsNullOrEmpty(s)) return 0;
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d)) return d;
            return decimal.TryParse(s, out d) ? d : 0;
        }

        /// <summary>
        /// Integer version of Num. NumberStyles.Any accepts "1,000" as 1000 and "3.0" as 3. "3.5"
        /// fails both attempts and returns 0.
        /// </summary>
        private static int NumI(string t)
        {
            string s = (t ?? "").Trim();
            if (string.IsNullOrEmpty(s)) return 0;
            if (int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out int d)) return d;
            return int.TryParse(s, out d) ? d : 0;
        }

        /// <summary>
        /// Invariant formatting always uses '.' as the separator. That keeps SQL numeric literals
        /// valid and lets Num read back the values shown after a grid selection.
        /// </summary>
        private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);
        #endregion

        #region Save / New / Delete / Attach
        /// <summary>
        /// Inserts a new order when _editId is empty, otherwise updates the order with that code.
        /// It then reloads the grid and resets the form.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // The permission depends on the mode: updating needs edit rights, inserting needs add
            // rights.
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            string featureMsg;
            // The feature check applies to inserts only. An existing order can be updated even
            // when this check would refuse a new one.
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out featureMsg))
            { msgs.Show(featureMsg); return; }
            try
            {
                string prj = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // Project is the only required field. Empty numeric boxes are saved as 0 and an
                // unparsable date as NULL.
                if (string.IsNullOrEmpty(prj))
                { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

                string status = DatabaseHelper.SafeString(cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Draft");
                string voNum = txtVoNumber.Text?.Trim() ?? "";
                string desc = txtDescription.Text?.Trim() ?? "";
                string client = txtClient.Text?.Trim() ?? "";
                string notes = txtNotes.Text?.Trim() ?? "";
                decimal amount = Num(txtVoAmount.Text);
                decimal costImp = Num(txtCostImpact.Text);
                int timeImp = NumI(txtTimeImpact.Text);

                // Each date is built twice: as a quoted SQL literal or NULL for the statement, and
                // as a plain yyyy-MM-dd string, or an empty string, for the sync payload.
                string voDate = DateTime.TryParse(dpVoDate.Text, out var vdt) ? $"'{vdt:yyyy-MM-dd}'" : "NULL";
                string voDateRaw = DateTime.TryParse(dpVoDate.Text, out var vdt2) ? vdt2.ToString("yyyy-MM-dd") : "";
                string apprRaw = DateTime.TryParse(dpApproval.Text, out var adt) ? adt.ToString("yyyy-MM-dd") : "";
                string apprDate = DateTime.TryParse(dpApproval.Text, out var adt2) ? $"'{adt2:yyyy-MM-dd}'" : "NULL";

                if (isEdit)
                {
                    // Matches the row by code, not by Id. modified_by and modified_date are set on
                    // every update.
                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE {TABLE_NAME} SET vo_number=N'{DatabaseHelper.SafeString(voNum)}', vo_date={voDate},
                        project_code=N'{DatabaseHelper.SafeString(prj)}', description=N'{DatabaseHelper.SafeString(desc)}', client_name=N'{DatabaseHelper.SafeString(client)}',
                        vo_amount={Inv(amount)}, cost_impact={Inv(costImp)}, time_impact_days={timeImp},
                        vo_status=N'{status}', approval_date={apprDate}, notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // Both payload arguments are built from the values just saved.
                    _syncService?.TrackUpdate(TABLE_NAME, 0,
                        new { code = _editId, vo_number = voNum, vo_date = voDateRaw, approval_date = apprRaw, project_code = prj, description = desc,
                              client_name = client, vo_amount = amount, cost_impact = costImp, time_impact_days = timeImp,
                              vo_status = status, notes = notes },
                        new { code = _editId, vo_number = voNum, vo_date = voDateRaw, approval_date = apprRaw, project_code = prj, description = desc,
                              client_name = client, vo_amount = amount, cost_impact = costImp, time_impact_days = timeImp,
                              vo_status = status, notes = notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode returns the new code with prefix VO-. The INSERT text
                    // refers to that code as @code, and the returned value is used for the sync
                    // record and the status message.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "VO-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, vo_number, vo_date, project_code, description, client_name, vo_amount, cost_impact,
                         time_impact_days, vo_status, approval_date, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(voNum)}', {voDate}, N'{DatabaseHelper.SafeString(prj)}', N'{DatabaseHelper.SafeString(desc)}', N'{DatabaseHelper.SafeString(client)}', {Inv(amount)}, {Inv(costImp)},
                         {timeImp}, N'{status}', {apprDate}, N'{DatabaseHelper.SafeString(notes)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')", 0, null);
                    // The insert is tracked with is_deleted false so the synced copy starts out
                    // visible.
                    _syncService?.TrackInsert(TABLE_NAME, 0,
                        new { code, vo_number = voNum, vo_date = voDateRaw, approval_date = apprRaw, project_code = prj, description = desc,
                              client_name = client, vo_amount = amount, cost_impact = costImp, time_impact_days = timeImp,
                              vo_status = status, notes = notes, is_deleted = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }
                // Reloading clears _items. If that fires a selection change with no item,
                // DgData_SelectionChanged ignores it. BtnNew_Click then returns the form to
                // new-record mode.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Also called directly with null arguments by the constructor, Save and Delete. Clearing
        /// _editId is what actually switches Save to insert mode. The "(Auto)" text is only a
        /// placeholder.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            cmbProject.SelectedIndex = -1;
            // Guarded because the status list could be empty here. Index 0 is Draft.
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtVoNumber.Text = "";
            txtDescription.Text = "";
            txtClient.Text = "";
            txtNotes.Text = "";
            txtVoAmount.Text = "0";
            txtCostImpact.Text = "0";
            txtTimeImpact.Text = "0";
            dpVoDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpApproval.Text = "";
            cmbProject.Focus();
        }

        /// <summary>
        /// Passes _editId as the record key. For an unsaved order that key is an empty string.
        /// </summary>
        private void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            AttachmentsWindow.ShowFor(this, "Variation", _editId, "", _language, _isDarkMode,
                "projects", FEATURE);
        }

        /// <summary>
        /// Soft delete: the row is flagged rather than removed. LoadData filters on is_deleted=0,
        /// so the row drops out of the grid.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing to delete when the form holds a new record.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف أمر التغيير؟" : "Delete this variation order?")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE()
                       WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                // The delete is tracked as an update that carries only the code and the flag.
                _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = _editId, is_deleted = true }, new { code = _editId, is_deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and sets _editId, so the next Save updates that
        /// order.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is VariationOrderRow r)
            {
                _editId = r.Code;
                txtCode.Text = r.Code;
                // The project combo lists only projects that are not deleted. If the row's project
                // is not among them, no project is selected and Save then asks for one.
                cmbProject.SelectedValue = r.ProjectCode;
                cmbStatus.SelectedValue = r.Status;
                txtVoNumber.Text = r.VoNumber;
                txtDescription.Text = r.Description;
                txtClient.Text = r.ClientName;
                txtNotes.Text = r.Notes;
                // Invariant text, so Num reads the value back unchanged whatever the current
                // culture.
                txtVoAmount.Text = Inv(r.VoAmount);
                txtCostImpact.Text = Inv(r.CostImpact);
                txtTimeImpact.Text = r.TimeImpactDays.ToString();
                dpVoDate.Text = r.VoDate?.ToString("yyyy-MM-dd") ?? "";
                dpApproval.Text = r.ApprovalDate?.ToString("yyyy-MM-dd") ?? "";
            }
        }
        #endregion

        /// <summary>
        /// Fills the shared report buffers on App with the loaded rows and opens the print preview
        /// as a modal dialog.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Prints only what is currently loaded, so the grid's filter and range also apply
                // to the report.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle reuses the record-count text and the approved tiles, including any
                // text about orders outside the range.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblApprovedCount.Text}: {txtApprovedCount.Text} | {lblApprovedValue.Text}: {txtApprovedValue.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";
                // Resets the layout buffers before filling only the nine columns this report uses.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                // Relative widths for the nine printed columns, in the same order as the headers
                // below.
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 4;
                App.rep_cols_w[4] = 7; App.rep_cols_w[5] = 4; App.rep_cols_w[6] = 3;
                App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;

                // Headers are taken from the grid columns, so the report follows the language set
                // in ApplyLanguage.
                App.rep_cols[1] = colVoNumber.Header?.ToString() ?? "";
                App.rep_cols[2] = colVoDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colDescription.Header?.ToString() ?? "";
                App.rep_cols[5] = colClient.Header?.ToString() ?? "";
                App.rep_cols[6] = colVoAmount.Header?.ToString() ?? "";
                App.rep_cols[7] = colCostImpact.Header?.ToString() ?? "";
                App.rep_cols[8] = colTimeImpact.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";

                // Every buffer is one element longer than the row count. Only indexes 0 to Count-1
                // are filled, and columns 10 to 26 and the signature and last-row arrays stay
                // empty.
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

                // The project column prints the project name, not the code.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].VoNumber;
                    App.data2[i] = _items[i].VoDateDisplay;
                    App.data3[i] = _items[i].ProjectName;
                    App.data4[i] = _items[i].Description;
                    App.data5[i] = _items[i].ClientName;
                    App.data6[i] = _items[i].VoAmountDisplay;
                    App.data7[i] = _items[i].CostImpactDisplay;
                    App.data8[i] = _items[i].TimeImpactDays.ToString();
                    App.data9[i] = _items[i].StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                var win = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview closes. Any exception goes to the status
                // bar.
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page. Its state and loaded data are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, "VariationOrdersPage", _language);

        /// <summary>
        /// When hosted in the desktop window, closing is left to that window. Otherwise the page
        /// removes itself from a parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows a toast, writes the status bar and colours the indicator green on success or red
        /// on failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is ignored so the status bar is still updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatusBar.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Public through IThemeable so the host can switch themes at run time. It replaces the
        /// brushes stored under these keys in the page's resources.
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
            // The form card is set directly in addition to the resource brushes.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshes the grid items so the rows are drawn again after the change.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Creates a new brush from a hex colour string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every visible label, button text and grid column header for the chosen language. It
        /// is called once, from the constructor.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic mode lays the whole page out right to left.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أوامر التغيير";
                txtPageSubtitle.Text = "تسجيل أوامر التغيير وأثرها على التكلفة والمدة وحالة الاعتماد";
                lblGridTitle.Text = "أوامر التغيير";
                txtStatusBar.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:";
                txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 الأمر:"; lblProject.Text = "📁 المشروع *:";
                lblVoNumber.Text = "🧾 رقم أمر التغيير:"; lblVoDate.Text = "📅 تاريخ الأمر:";
                lblDescription.Text = "📝 الوصف:"; lblClient.Text = "👤 العميل:";
                lblVoAmount.Text = "💰 قيمة الأمر:"; lblCostImpact.Text = "📉 أثر التكلفة:";
                lblTimeImpact.Text = "⏱️ أثر المدة (يوم):"; lblStatus.Text = "🚦 الحالة:";
                lblApprovalDate.Text = "✅ تاريخ الاعتماد:"; lblNotes.Text = "🗒️ ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد أوامر التغيير"; lblApprovedCount.Text = "معتمدة";
                lblApprovedValue.Text = "قيمة المعتمد"; lblPendingCount.Text = "قيد الاعتماد";
                lblTimeImpactTotal.Text = "إجمالي أثر المدة";
                // These headers are also copied into the printed report by BtnPrint_Click.
                colVoNumber.Header = "رقم الأمر"; colVoDate.Header = "التاريخ";
                colProject.Header = "المشروع"; colDescription.Header = "الوصف";
                colClient.Header = "العميل"; colVoAmount.Header = "قيمة الأمر";
                colCostImpact.Header = "أثر التكلفة"; colTimeImpact.Header = "أثر المدة";
                colStatus.Header = "الحالة";
                txtHint.Text = "💡 أمر التغيير المعتمد يعدّل قيمة العقد والمدة — وثّقه فور صدوره";
            }
            else
            {
                // Any language code other than 0 gets English text and left-to-right layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Variation Orders";
                txtPageSubtitle.Text = "Log variation orders with their cost and time impact and approval status";
                lblGridTitle.Text = "Variation Orders";
                txtStatusBar.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:";
                txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Order:"; lblProject.Text = "📁 Project *:";
                lblVoNumber.Text = "🧾 VO Number:"; lblVoDate.Text = "📅 VO Date:";
                lblDescription.Text = "📝 Description:"; lblClient.Text = "👤 Client:";
                lblVoAmount.Text = "💰 VO Amount:"; lblCostImpact.Text = "📉 Cost Impact:";
                lblTimeImpact.Text = "⏱️ Time Impact (days):"; lblStatus.Text = "🚦 Status:";
                lblApprovalDate.Text = "✅ Approval Date:"; lblNotes.Text = "🗒️ Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Variation Orders"; lblApprovedCount.Text = "Approved";
                lblApprovedValue.Text = "Approved Value"; lblPendingCount.Text = "Pending";
                lblTimeImpactTotal.Text = "Total Time Impact";
                colVoNumber.Header = "VO Number"; colVoDate.Header = "Date";
                colProject.Header = "Project"; colDescription.Header = "Description";
                colClient.Header = "Client"; colVoAmount.Header = "VO Amount";
                colCostImpact.Header = "Cost Impact"; colTimeImpact.Header = "Time Impact";
                colStatus.Header = "Status";
                txtHint.Text = "💡 An approved variation order changes contract value and duration — document it as soon as it is issued";
            }
        }
    }
}

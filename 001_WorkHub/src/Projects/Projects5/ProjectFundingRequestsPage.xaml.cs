/*
 * Provides a page for entering, listing, filtering, soft-deleting and printing project funding
 * requests stored in one table, with Arabic or English text and a dark or light theme. The
 * constructor checks access, fills the lookup combos, loads the grid and clears the form, in that
 * order, since loading reads the filter combos. Selecting a grid row copies it into the form and
 * stores its code in _editId, which decides whether Save runs an UPDATE or an INSERT and which row
 * Delete marks. After each successful save or delete the grid and dashboard are reloaded and the
 * form is reset. Print copies the loaded rows and the current labels into App's shared report
 * fields before opening a preview.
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
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Helpers;
using Work_Hub.Windows;
using Work_Hub.Interfaces;

namespace Work_Hub.Projects.Projects5
{
    public partial class ProjectFundingRequestsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name reused by every query on this page and passed to the sync tracker with each
        /// change.
        /// </summary>
        private const string TABLE_NAME = "project_funding_requests";
        /// <summary>
        /// Feature key passed with the "projects" screen to each permission and feature-limit check
        /// on this page.
        /// </summary>
        private const string FEATURE = "project_finance";
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Grid source; LoadData clears and refills it, and the dashboard counts, printing and row
        /// selection all read from it.
        /// </summary>
        private readonly ObservableCollection<FundingItem> _items = new ObservableCollection<FundingItem>();
        /// <summary>
        /// Stays null when no connection string is set or construction throws, so each sync call
        /// below is guarded by a null check.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Empty means the form holds a new request; otherwise it holds the code of the row being
        /// edited, which the update and delete statements use in their WHERE clause.
        /// </summary>
        private string _editId = "";

        /// <summary>
        /// When RequireAccess returns false the constructor returns right after
        /// InitializeComponent, leaving the page without combos, data or an ItemsSource.
        /// </summary>
        public ProjectFundingRequestsPage()
        {
            InitializeComponent();
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied on Loaded, once the page is loaded, rather than
            // during construction.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            // Language and theme are read once from App here; later theme changes arrive through
            // ApplyTheme.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            FundingItem.SetLanguage(_language);
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // LoadCombos must run before LoadData, which reads the filter combos' selected values,
            // and before BtnNew_Click, which resets combo indexes.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            LoadData();
            // BtnNew_Click is reused with null arguments to start the page with an empty form in
            // new-request mode.
            BtnNew_Click(null, null);
        }

        /// <summary>
        /// Fills the project, type, priority and status combos; each uses KeyValuePair items whose
        /// Key is the stored value and whose Value is the shown text.
        /// </summary>
        private void LoadCombos()
        {
            // Chooses the Arabic or English name column; ISNULL falls back to ename when the
            // chosen column is NULL.
            string n = _language == 0 ? "aname" : "ename";
            // A failed project query is swallowed, leaving both project combos empty while the
            // type, priority and status combos below are still built.
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({n}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                var prjs = new List<KeyValuePair<string, string>>();
                foreach (DataRow r in dt.Rows)
                    prjs.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["code"]?.ToString()?.Trim() + " - " + (r["pname"]?.ToString()?.Trim() ?? "")));
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(prjs); cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";
                // The filter list starts with an empty key meaning all projects, which LoadData
                // treats as no project condition.
                var prjF = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                prjF.AddRange(prjs);
                cmbFilterProject.ItemsSource = prjF; cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key"; cmbFilterProject.SelectedIndex = 0;
            }
            catch { }
            // Type keys are the Arabic words in both languages, so the stored request_type is the
            // same whichever language saved it; only the shown text changes.
            var types = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("مواد", _language == 0 ? "مواد" : "Materials"), new KeyValuePair<string, string>("عمالة", _language == 0 ? "عمالة" : "Labor"), new KeyValuePair<string, string>("معدات", _language == 0 ? "معدات" : "Equipment"), new KeyValuePair<string, string>("دعم مالي", _language == 0 ? "دعم مالي" : "Cash Support"), new KeyValuePair<string, string>("اعتماد", _language == 0 ? "اعتماد" : "Approval") };
            cmbType.ItemsSource = types; cmbType.DisplayMemberPath = "Value"; cmbType.SelectedValuePath = "Key"; cmbType.SelectedIndex = 0;
            var pris = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("High", _language == 0 ? "عالية" : "High"), new KeyValuePair<string, string>("Medium", _language == 0 ? "متوسطة" : "Medium"), new KeyValuePair<string, string>("Normal", _language == 0 ? "عادية" : "Normal"), new KeyValuePair<string, string>("Low", _language == 0 ? "منخفضة" : "Low") };
            // Index 2 selects Normal as the default priority.
            cmbPriority.ItemsSource = pris; cmbPriority.DisplayMemberPath = "Value"; cmbPriority.SelectedValuePath = "Key"; cmbPriority.SelectedIndex = 2;
            BuildStatusCombos();
        }

        /// <summary>
        /// Status keys are fixed English words that LoadData filters on and UpdateDashboard counts,
        /// so renaming a key needs the same change in both places.
        /// </summary>
        private void BuildStatusCombos()
        {
            var stats = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("Draft", _language == 0 ? "مسودة" : "Draft"),
                new KeyValuePair<string, string>("Submitted", _language == 0 ? "مرفوع" : "Submitted"),
                new KeyValuePair<string, string>("Approved", _language == 0 ? "معتمد" : "Approved"),
                new KeyValuePair<string, string>("Rejected", _language == 0 ? "مرفوض" : "Rejected"),
                new KeyValuePair<string, string>("OnHold", _language == 0 ? "معلّق" : "On Hold")
            };
            cmbStatus.ItemsSource = stats; cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key"; cmbStatus.SelectedIndex = 0;
            // As with projects, the leading empty key stands for all statuses.
            var sf = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
            sf.AddRange(stats);
            cmbFilterStatus.ItemsSource = sf; cmbFilterStatus.DisplayMemberPath = "Value"; cmbFilterStatus.SelectedValuePath = "Key"; cmbFilterStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// The load button re-runs the query with the current filter selections.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) { LoadData(); }

        /// <summary>
        /// Rebuilds _items from the table with the current filters, then refreshes the dashboard
        /// and record count; an error shows in the status bar and leaves the list empty because it
        /// was cleared first.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                // An empty key, from the All entry or from no selection, skips that filter.
                string prj = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                string stat = cmbFilterStatus.SelectedValue?.ToString()?.Trim() ?? "";
                string n = _language == 0 ? "aname" : "ename";
                string w = "WHERE f.is_deleted=0";
                // Project codes are compared trimmed, matching the trimmed keys the combos hold.
                if (!string.IsNullOrEmpty(prj)) w += " AND LTRIM(RTRIM(f.project_code)) = N'" + DatabaseHelper.SafeString(prj) + "'";
                if (!string.IsNullOrEmpty(stat)) w += " AND f.approval_status = N'" + DatabaseHelper.SafeString(stat) + "'";
                // The LEFT JOIN keeps requests whose project code matches no project; their
                // project name then comes out empty. Newest Id comes first.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
SELECT f.*, ISNULL(p.{n}, p.ename) AS prj_name
FROM {TABLE_NAME} f
LEFT JOIN projects p ON LTRIM(RTRIM(f.project_code)) = LTRIM(RTRIM(p.code))
{w} ORDER BY f.Id DESC");
                // NULL dates stay null and a NULL amount becomes 0, so the totals can sum every
                // row.
                foreach (DataRow r in dt.Rows)
                    _items.Add(new FundingItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        RequestDate = r["request_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["request_date"]),
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        RequestType = r["request_type"]?.ToString()?.Trim() ?? "",
                        Supplier = r["supplier"]?.ToString()?.Trim() ?? "",
                        Statement = r["statement"]?.ToString()?.Trim() ?? "",
                        Amount = r["amount"] != DBNull.Value ? Convert.ToDecimal(r["amount"]) : 0,
                        NeedDate = r["need_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["need_date"]),
                        Priority = r["priority"]?.ToString()?.Trim() ?? "Normal",
                        Justification = r["justification"]?.ToString()?.Trim() ?? "",
                        PaymentSource = r["payment_source"]?.ToString()?.Trim() ?? "",
                        Status = r["approval_status"]?.ToString()?.Trim() ?? "Draft",
                        ApprovedBy = r["approved_by"]?.ToString()?.Trim() ?? "",
                        ApprovalDate = r["approval_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["approval_date"]),
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });
                // Dashboard and count are updated only after all rows are added, so they describe
                // the filtered set.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} طلب" : $"{_items.Count} requests";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Counts come from the loaded, filtered items, not the whole table. Pending groups Draft,
        /// Submitted and OnHold: items with statuses Draft, OnHold and Approved give pending 2,
        /// approved 1, rejected 0.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            // N0 shows the sum with group separators and no decimals, so 1500.6 plus 200 shows as
            // 1,701 in an English culture.
            txtTotalAmount.Text = _items.Sum(x => x.Amount).ToString("N0");
            txtPending.Text = _items.Count(x => x.Status == "Submitted" || x.Status == "Draft" || x.Status == "OnHold").ToString();
            txtApproved.Text = _items.Count(x => x.Status == "Approved").ToString();
            txtRejected.Text = _items.Count(x => x.Status == "Rejected").ToString();
        }

        /// <summary>
        /// Parses trimmed text in the current culture; null, empty or non-numeric text gives 0, so
        /// "abc" saves as an amount of 0.
        /// </summary>
        private static decimal Num(string t) { return decimal.TryParse((t ?? "").Trim(), out decimal v) ? v : 0; }

        /// <summary>
        /// Saves the form: an empty _editId inserts a new request with a generated code, otherwise
        /// the row with that code is updated; on success the grid reloads and the form resets.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Editing needs edit rights and adding needs add rights; the feature limit below is
            // checked for new requests only.
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // When FeatureGate refuses, its out message is shown as given and nothing is saved.
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out string __l)) { msgs.Show(__l); return; }
            try
            {
                string prj = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // Project is the only required field; the other texts may be empty.
                if (string.IsNullOrEmpty(prj)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }
                string type = DatabaseHelper.SafeString(cmbType.SelectedValue?.ToString()?.Trim() ?? "");
                string sup = txtSupplier.Text?.Trim() ?? "";
                string stmt = txtStatement.Text?.Trim() ?? "";
                string just = txtJustification.Text?.Trim() ?? "";
                string pay = txtPaymentSource.Text?.Trim() ?? "";
                string appBy = txtApprovedBy.Text?.Trim() ?? "";
                decimal amt = Num(txtAmount.Text);
                // Normal and Draft are used when the combo has no selected item.
                string pri = cmbPriority.SelectedValue?.ToString()?.Trim() ?? "Normal";
                string stat = cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Draft";
                // Each date becomes a quoted yyyy-MM-dd literal when its picker text parses, and
                // the bare SQL NULL otherwise, so a blank need date is stored as NULL.
                string rDt = DateTime.TryParse(dpRequestDate.Text, out DateTime rd) ? $"'{rd:yyyy-MM-dd}'" : "NULL";
                string nDt = DateTime.TryParse(dpNeedDate.Text, out DateTime nd) ? $"'{nd:yyyy-MM-dd}'" : "NULL";
                string aDt = DateTime.TryParse(dpApprovalDate.Text, out DateTime ad) ? $"'{ad:yyyy-MM-dd}'" : "NULL";
                if (isEdit)
                {
                    // Amount is written with the invariant culture so the decimal separator is a
                    // dot, for example 1500.5 stays 1500.5 even where the UI uses a comma.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET project_code=N'{DatabaseHelper.SafeString(prj)}', request_date={rDt}, request_type=N'{type}',
                        supplier=N'{DatabaseHelper.SafeString(sup)}', statement=N'{DatabaseHelper.SafeString(stmt)}', amount={amt.ToString(CultureInfo.InvariantCulture)}, need_date={nDt}, priority=N'{pri}',
                        justification=N'{DatabaseHelper.SafeString(just)}', payment_source=N'{DatabaseHelper.SafeString(pay)}', approval_status=N'{stat}', approved_by=N'{DatabaseHelper.SafeString(appBy)}', approval_date={aDt},
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{_editId}'");
                    // The sync tracker gets only the listed text and amount fields, with the same
                    // object passed twice; a column added to the UPDATE has to be added to this
                    // object as well to reach the tracker.
                    if (_syncService != null) { var upd = new { code = _editId, project_code = prj, request_type = type, supplier = sup, statement = stmt, amount = amt, priority = pri, justification = just, payment_source = pay, approval_status = stat, approved_by = appBy }; _syncService.TrackUpdate(TABLE_NAME, 0, upd, upd); }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode receives the INSERT with an @code placeholder, and
                    // its returned string is taken as the new request's code for the status
                    // message and the sync call; notes start empty and is_deleted at 0.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "FR-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, request_date, project_code, request_type, supplier, statement, amount, need_date, priority, justification, payment_source, approval_status, approved_by, approval_date, created_by_emp, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {rDt}, N'{DatabaseHelper.SafeString(prj)}', N'{type}', N'{DatabaseHelper.SafeString(sup)}', N'{DatabaseHelper.SafeString(stmt)}', {amt.ToString(CultureInfo.InvariantCulture)}, {nDt}, N'{pri}', N'{DatabaseHelper.SafeString(just)}', N'{DatabaseHelper.SafeString(pay)}', N'{stat}', N'{DatabaseHelper.SafeString(appBy)}', {aDt}, N'{DatabaseHelper.SafeString(App.UserName ?? "")}', N'', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null) _syncService.TrackInsert(TABLE_NAME, 0, new { code, project_code = prj, request_type = type, supplier = sup, statement = stmt, amount = amt, priority = pri, justification = just, payment_source = pay, approval_status = stat, is_deleted = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }
                // The reload comes before the form reset so the grid shows the saved row, and the
                // reset clears _editId so the next save is an insert.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns the page to new-request mode by clearing _editId and every input; the code box
        /// shows a placeholder until Save generates a real code.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = ""; txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            cmbProject.SelectedIndex = -1; txtSupplier.Text = ""; txtStatement.Text = ""; txtJustification.Text = "";
            txtPaymentSource.Text = ""; txtApprovedBy.Text = ""; txtAmount.Text = "0";
            // Request date defaults to today in yyyy-MM-dd, which Save's DateTime.TryParse reads
            // back.
            dpRequestDate.Text = DateTime.Today.ToString("yyyy-MM-dd"); dpNeedDate.Text = ""; dpApprovalDate.Text = "";
            // The count checks keep each index assignment inside the combo's current item range.
            if (cmbType.Items.Count > 0) cmbType.SelectedIndex = 0;
            if (cmbPriority.Items.Count > 2) cmbPriority.SelectedIndex = 2;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            cmbProject.Focus();
        }

        /// <summary>
        /// Marks the selected request as deleted instead of removing it; LoadData's is_deleted=0
        /// condition then hides it.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Does nothing while no row is selected.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // Stops unless the user confirms the prompt.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا الطلب؟" : "Delete this request?")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{_editId}'");
                // Sync receives only the code and the deleted flag.
                if (_syncService != null) { var del = new { code = _editId, is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, del, del); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the chosen row into the form and switches to edit mode; a selection that is not a
        /// FundingItem, such as an empty one after LoadData clears the list, leaves the form and
        /// _editId unchanged.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is FundingItem item)
            {
                _editId = item.Code; txtCode.Text = item.Code;
                // Combos are matched by key, so a project code, type or status that is not in
                // their lists leaves that combo with no selection.
                cmbProject.SelectedValue = item.ProjectCode; cmbType.SelectedValue = item.RequestType;
                txtSupplier.Text = item.Supplier; txtStatement.Text = item.Statement; txtJustification.Text = item.Justification;
                txtPaymentSource.Text = item.PaymentSource; txtApprovedBy.Text = item.ApprovedBy;
                // Amount is written with the current culture, the same culture Num parses with on
                // save.
                txtAmount.Text = item.Amount.ToString();
                cmbPriority.SelectedValue = item.Priority; cmbStatus.SelectedValue = item.Status;
                // Dates use yyyy-MM-dd, and a null date gives an empty picker that saves back as
                // NULL.
                dpRequestDate.Text = item.RequestDate?.ToString("yyyy-MM-dd") ?? "";
                dpNeedDate.Text = item.NeedDate?.ToString("yyyy-MM-dd") ?? "";
                dpApprovalDate.Text = item.ApprovalDate?.ToString("yyyy-MM-dd") ?? "";
            }
        }

        /// <summary>
        /// Fills App's shared report fields from the loaded rows and current labels, then opens a
        /// modal print preview; the printout follows whatever filters were last loaded.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty list stops here with a status message before any shared report field is
                // touched.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subheading is built from the dashboard texts, so it reflects the last
                // LoadData and the current language.
                App.rep_sub_hed1 = txtRecordsCount.Text + " | " + lblTotalAmount.Text + ": " + txtTotalAmount.Text + " | " + lblApproved.Text + ": " + txtApproved.Text + " | " + lblPending.Text + ": " + txtPending.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Shared column settings are reset first; the assignments below then set only what
                // this report uses.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Eight columns are used with widths 2, 5, 3, 4, 3, 3, 3 and 3, totalling 26;
                // column 9 gets an empty header and empty data.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 4; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3;
                // Headers come from the grid columns, whose text ApplyLanguage set, so the report
                // follows the page language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colProject.Header?.ToString() ?? ""; App.rep_cols[3] = colType.Header?.ToString() ?? "";
                App.rep_cols[4] = colSupplier.Header?.ToString() ?? ""; App.rep_cols[5] = colAmount.Header?.ToString() ?? ""; App.rep_cols[6] = colNeedDate.Header?.ToString() ?? "";
                App.rep_cols[7] = colPriority.Header?.ToString() ?? ""; App.rep_cols[8] = colStatus.Header?.ToString() ?? ""; App.rep_cols[9] = "";
                // Every array gets one slot more than the row count; the loop fills indexes 0 to
                // Count-1, so for 3 rows the arrays hold 4 entries with the last left null.
                int cnt = _items.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt]; App.data4 = new string[cnt]; App.data5 = new string[cnt];
                App.data6 = new string[cnt]; App.data7 = new string[cnt]; App.data8 = new string[cnt]; App.data9 = new string[cnt]; App.data10 = new string[cnt];
                App.data11 = new string[cnt]; App.data12 = new string[cnt]; App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt];
                App.data16 = new string[cnt]; App.data17 = new string[cnt]; App.data18 = new string[cnt]; App.data19 = new string[cnt]; App.data20 = new string[cnt];
                App.data21 = new string[cnt]; App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt]; App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt]; App.datasignature4 = new string[cnt];
                App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt]; App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt];
                App.datasignature9 = new string[cnt]; App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt]; App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt];
                App.datalast6 = new string[cnt]; App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt]; App.datalast10 = new string[cnt];
                App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt]; App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];
                // Display versions of amount, need date, priority and status are printed instead
                // of the raw values.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].ProjectName; App.data3[i] = _items[i].RequestType;
                    App.data4[i] = _items[i].Supplier; App.data5[i] = _items[i].AmountDisplay; App.data6[i] = _items[i].NeedDateDisplay;
                    App.data7[i] = _items[i].PriorityDisplay; App.data8[i] = _items[i].StatusDisplay; App.data9[i] = "";
                }
                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview is closed; the preview takes the page's
                // current theme.
                var pw = new PrintPreviewWindow("Store_code", txtPageTitle.Text); pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Collapses the page without closing it, so its form state and loaded data remain.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnHelp_Click(object s, RoutedEventArgs e) { ProjectsHelp.Show(this, "ProjectFundingRequestsPage", _language); }
        /// <summary>
        /// Closes through the host window when it is a desktop, otherwise detaches the page from
        /// its ContentControl parent; with neither, nothing happens.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows a message both as a toast and in the status bar; a failing toast is ignored so the
        /// status bar still updates. ok picks a green indicator and false a red one.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces brushes in the page's resource dictionary by key, sets the form card directly,
        /// and calls Items.Refresh so the grid regenerates its rows with the new row brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a brush from a hex colour string; ColorConverter throws for a string it cannot
        /// parse.
        /// </summary>
        private SolidColorBrush TB(string hex)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        /// <summary>
        /// Sets every label, button text, grid header and the hint for the current language, plus
        /// the flow direction: Arabic right-to-left for 0, English left-to-right otherwise.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "طلبات الدعم المالي"; txtPageSubtitle.Text = "طلبات الدعم المالي واعتماد الصرف لكل مشروع"; lblGridTitle.Text = "قائمة طلبات الدعم";
                // Resets the status text, so calling this later overwrites any message shown
                // there.
                txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFilterStatus.Text = "🚦 حالة الاعتماد:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 الطلب:"; lblProject.Text = "📁 المشروع *:"; lblRequestDate.Text = "📅 التاريخ:";
                lblType.Text = "🏷️ نوع الطلب:"; lblSupplier.Text = "🏭 الجهة/المورد:"; lblAmount.Text = "💰 المبلغ:";
                lblNeedDate.Text = "📅 تاريخ الحاجة:"; lblPriority.Text = "⚡ الأولوية:"; lblStatement.Text = "📝 البيان:";
                lblJustification.Text = "📄 المبرر:"; lblPaymentSource.Text = "💳 مصدر السداد:"; lblStatus.Text = "🚦 حالة الاعتماد:";
                lblApprovedBy.Text = "✔️ المعتمد:"; lblApprovalDate.Text = "📅 تاريخ الاعتماد:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد الطلبات"; lblTotalAmount.Text = "إجمالي المبالغ"; lblPending.Text = "بانتظار الاعتماد"; lblApproved.Text = "معتمد"; lblRejected.Text = "مرفوض";
                // Grid headers set here also become the printed report's column titles.
                colCode.Header = "الطلب"; colProject.Header = "المشروع"; colType.Header = "نوع الطلب"; colSupplier.Header = "الجهة/المورد";
                colAmount.Header = "المبلغ"; colNeedDate.Header = "تاريخ الحاجة"; colPriority.Header = "الأولوية"; colStatus.Header = "حالة الاعتماد";
                txtHint.Text = "💡 الطلب يمر بمسار: مسودة → مرفوع → معتمد/مرفوض | يمكن ربط الطلب بمستخلص أو مصروف لاحقاً";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Funding Requests"; txtPageSubtitle.Text = "Financial support & spending approval per project"; lblGridTitle.Text = "Funding Requests List";
                txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFilterStatus.Text = "🚦 Approval:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Request:"; lblProject.Text = "📁 Project *:"; lblRequestDate.Text = "📅 Date:";
                lblType.Text = "🏷️ Type:"; lblSupplier.Text = "🏭 Supplier:"; lblAmount.Text = "💰 Amount:";
                lblNeedDate.Text = "📅 Need Date:"; lblPriority.Text = "⚡ Priority:"; lblStatement.Text = "📝 Statement:";
                lblJustification.Text = "📄 Justification:"; lblPaymentSource.Text = "💳 Payment Source:"; lblStatus.Text = "🚦 Approval:";
                lblApprovedBy.Text = "✔️ Approved By:"; lblApprovalDate.Text = "📅 Approval Date:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Requests"; lblTotalAmount.Text = "Total Amount"; lblPending.Text = "Pending"; lblApproved.Text = "Approved"; lblRejected.Text = "Rejected";
                colCode.Header = "Request"; colProject.Header = "Project"; colType.Header = "Type"; colSupplier.Header = "Supplier";
                colAmount.Header = "Amount"; colNeedDate.Header = "Need Date"; colPriority.Header = "Priority"; colStatus.Header = "Approval";
                txtHint.Text = "💡 Flow: Draft → Submitted → Approved/Rejected | Can link to a certificate or expense later";
            }
        }
    }
}

/*
 * Records receivable certificates against projects, lists them with project and status filters,
 * totals them, and saves, soft-deletes and prints them. The constructor checks access, fills the
 * combos, applies language and theme, binds the grid to one observable collection and loads rows.
 * LoadData rebuilds that collection from a SQL query and refreshes the dashboard figures. Picking
 * a grid row copies its values into the form and sets _editId, which BtnSave_Click and
 * BtnDelete_Click use to pick the target record. Each write is reported to an optional sync
 * service, then the list is reloaded and the form reset through BtnNew_Click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Controls;
using System.Data;
using System.Collections.ObjectModel;
using Work_Hub.Data;

namespace Work_Hub.Projects.Projects5
{
    public partial class ProjectReceivablesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table used by every query on this page and passed to each sync tracking call.
        /// </summary>
        private const string TABLE_NAME = "project_receivables";
        /// <summary>
        /// Feature key passed with the "projects" screen to the permission checks, the
        /// feature-limit check and the attachments window.
        /// </summary>
        private const string FEATURE = "project_finance";

        /// <summary>
        /// 0 selects the Arabic texts, the aname name column and a right-to-left layout. Any other
        /// value selects English and ename.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// The grid is bound to this one instance in the constructor. LoadData clears and refills
        /// it rather than replacing it, so the binding stays valid.
        /// </summary>
        private readonly ObservableCollection<ReceivableItem> _items = new ObservableCollection<ReceivableItem>();
        /// <summary>
        /// Code of the record loaded into the form. Empty means the form holds a new record, so
        /// Save inserts and Delete does nothing.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when there is no connection string or construction throws. Every use goes
        /// through ?. so sync tracking is simply skipped then.
        /// </summary>
        private Services.SyncService? _syncService;

        public ProjectReceivablesPage()
        {
            InitializeComponent();
            // When access is refused (autoClose: true is passed), the constructor stops here and
            // none of the loading below runs.
            if (!Services.PermissionGate.RequireAccess(this, "projects", FEATURE, autoClose: true))
                return;
            // Button permissions are applied on Loaded, once the page's buttons are in the visual
            // tree.
            this.Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Passes the language to ReceivableItem statically before any item is created.
            ReceivableItem.SetLanguage(_language);
            // Any failure creating the sync service is swallowed, leaving _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }

            // Combos are filled before LoadData because LoadData reads the filter selections,
            // which start at the empty "All" entry. The status combo must also be filled before
            // BtnNew_Click selects its first entry.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            LoadData();
            // BtnNew_Click ignores its sender and args, so passing null is fine here and
            // elsewhere.
            BtnNew_Click(null, null);
        }

        #region Combos

        private void LoadCombos()
        {
            // The chosen column is interpolated into the query. ISNULL falls back to ename when
            // the Arabic name is null.
            string nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                var projs = new List<KeyValuePair<string, string>>();
                // Projects are listed newest code first. Key is the trimmed code and Value is
                // "code - name", which is what the combos display.
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    projs.Add(new KeyValuePair<string, string>(row["code"]?.ToString()?.Trim() ?? "", row["code"]?.ToString()?.Trim() + " - " + row["pname"]?.ToString()?.Trim()));
                // The edit combo gets its own list, without the "All" entry that the filter list
                // adds.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(projs);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";

                // An empty key is the "no filter" choice; LoadData adds no project condition when
                // the selected value is empty.
                var f = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                f.AddRange(projs);
                cmbFilterProject.ItemsSource = f;
                cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key"; cmbFilterProject.SelectedIndex = 0;
            }
            catch { }
            // Called outside the try, so the status combos are built even if the project query
            // failed.
            BuildStatusCombos();
        }

        private void BuildStatusCombos()
        {
            // Keys are the English status words stored in collection_status and compared in
            // UpdateDashboard; Values are the display text in the current language.
            var sts = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("Pending", _language == 0 ? "معلّق" : "Pending"),
                new KeyValuePair<string, string>("Partial", _language == 0 ? "جزئي" : "Partial"),
                new KeyValuePair<string, string>("Collected", _language == 0 ? "محصّل" : "Collected"),
                new KeyValuePair<string, string>("Overdue", _language == 0 ? "متأخر" : "Overdue") };
            // Index 0 makes Pending the default status for new records.
            cmbStatus.ItemsSource = sts; cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key"; cmbStatus.SelectedIndex = 0;
            var f = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
            f.AddRange(sts);
            // As with projects, an empty-key "All" entry at index 0 means no status filter.
            cmbFilterStatus.ItemsSource = f; cmbFilterStatus.DisplayMemberPath = "Value"; cmbFilterStatus.SelectedValuePath = "Key"; cmbFilterStatus.SelectedIndex = 0;
        }

        #endregion

        #region Load Data

        /// <summary>
        /// Re-runs the query with whatever filters are currently selected.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        private void LoadData()
        {
            // Cleared before the try, so a failing query leaves the grid empty and only the error
            // message is shown.
            _items.Clear();
            try
            {
                string pc = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                string st = cmbFilterStatus.SelectedValue?.ToString()?.Trim() ?? "";
                string nameCol = _language == 0 ? "aname" : "ename";
                string where = "WHERE r.is_deleted=0";
                // Codes are compared after trimming both sides. The filter values go through
                // SafeString before being concatenated into the SQL.
                if (!string.IsNullOrEmpty(pc)) where += " AND LTRIM(RTRIM(r.project_code)) = N'" + DatabaseHelper.SafeString(pc) + "'";
                if (!string.IsNullOrEmpty(st)) where += " AND r.collection_status = N'" + DatabaseHelper.SafeString(st) + "'";
                // The LEFT JOIN keeps receivables whose project code matches no project; prj_name
                // is then DBNull, which becomes "" below. Rows come newest Id first.
                string sql = $@"
SELECT r.*, ISNULL(p.{nameCol}, p.ename) AS prj_name
FROM {TABLE_NAME} r
LEFT JOIN projects p ON LTRIM(RTRIM(r.project_code)) = LTRIM(RTRIM(p.code))
{where} ORDER BY r.Id DESC";
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(sql).Rows)
                {
                    // Null numeric columns become 0 and null dates become null. net_due and
                    // remaining are read as stored, not recomputed from the other amounts.
                    _items.Add(new ReceivableItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        ProjectCode = row["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = row["prj_name"]?.ToString()?.Trim() ?? "",
                        ClientName = row["client_name"]?.ToString()?.Trim() ?? "",
                        DueDate = row["due_date"] != DBNull.Value ? Convert.ToDateTime(row["due_date"]) : (DateTime?)null,
                        CertificateAmount = row["certificate_amount"] != DBNull.Value ? Convert.ToDecimal(row["certificate_amount"]) : 0,
                        Retention = row["retention"] != DBNull.Value ? Convert.ToDecimal(row["retention"]) : 0,
                        Deductions = row["deductions"] != DBNull.Value ? Convert.ToDecimal(row["deductions"]) : 0,
                        NetDue = row["net_due"] != DBNull.Value ? Convert.ToDecimal(row["net_due"]) : 0,
                        Collected = row["collected"] != DBNull.Value ? Convert.ToDecimal(row["collected"]) : 0,
                        Remaining = row["remaining"] != DBNull.Value ? Convert.ToDecimal(row["remaining"]) : 0,
                        CollectionDate = row["collection_date"] != DBNull.Value ? Convert.ToDateTime(row["collection_date"]) : (DateTime?)null,
                        Status = row["collection_status"]?.ToString()?.Trim() ?? "Pending",
                        InvoiceNo = row["invoice_no"]?.ToString()?.Trim() ?? "",
                        Responsible = row["responsible"]?.ToString()?.Trim() ?? "",
                        Notes = row["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                // Dashboard totals are computed from the filtered rows just loaded, not from the
                // whole table.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مستخلص" : $"{_items.Count} certificates";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Sums use the stored NetDue, Collected and Remaining of each loaded item, formatted N0
        /// with group separators and no decimals.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtTotalDue.Text = _items.Sum(x => x.NetDue).ToString("N0");
            txtTotalCollected.Text = _items.Sum(x => x.Collected).ToString("N0");
            txtTotalRemaining.Text = _items.Sum(x => x.Remaining).ToString("N0");
            // A row counts as overdue if its status is Overdue, or if it still has a positive
            // remaining amount and its due date is before today. For example, a Partial row due
            // yesterday with 500 remaining is counted, but a row due yesterday with 0 remaining is
            // counted only when its status is Overdue.
            txtOverdue.Text = _items.Count(x => x.Status == "Overdue" || (x.Remaining > 0 && x.DueDate.HasValue && x.DueDate.Value < DateTime.Today)).ToString();
        }

        /// <summary>
        /// Parses with the current culture; empty, null or unparsable text yields 0, so an invalid
        /// amount is treated as zero rather than rejected.
        /// </summary>
        private static decimal Num(string t) => decimal.TryParse((t ?? "").Trim(), out var v) ? v : 0;

        /// <summary>
        /// Recomputes the read-only net and remaining boxes as the amount inputs change, using the
        /// same formula that BtnSave_Click stores.
        /// </summary>
        private void Amount_Changed(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Example: certificate 10000, retention 500, deductions 200 and collected 3000
                // give net 9300 and remaining 6300.
                decimal net = Num(txtCertAmount.Text) - Num(txtRetention.Text) - Num(txtDeductions.Text);
                decimal rem = net - Num(txtCollected.Text);
                // The null checks keep this from failing when it runs before these boxes have been
                // assigned.
                if (txtNetDue != null) txtNetDue.Text = net.ToString("N0");
                if (txtRemaining != null) txtRemaining.Text = rem.ToString("N0");
            }
            catch { }
        }

        #endregion

        #region CRUD

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // The mode comes only from _editId: a selected row means UPDATE, an empty value means
            // INSERT.
            bool isUpdate = !string.IsNullOrEmpty(_editId);
            // Editing needs edit permission and adding needs add permission on the same screen and
            // feature.
            if (isUpdate ? !Services.PermissionGate.CanEditScreen("projects", FEATURE) : !Services.PermissionGate.CanAddScreen("projects", FEATURE)) { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature limit is checked only when adding; updates skip it.
            if (!isUpdate && !Services.FeatureGate.CanPerformAction(FEATURE, _language, out var limReason)) { Tools.msgs.Show(limReason); return; }
            try
            {
                string p = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // A project is the only required field; everything else may be blank or zero.
                if (string.IsNullOrEmpty(p)) { Tools.msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }
                string client = DatabaseHelper.SafeString(txtClient.Text?.Trim() ?? "");
                string invoice = DatabaseHelper.SafeString(txtInvoice.Text?.Trim() ?? "");
                string resp = DatabaseHelper.SafeString(txtResponsible.Text?.Trim() ?? "");
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                decimal cert = Num(txtCertAmount.Text), ret = Num(txtRetention.Text), ded = Num(txtDeductions.Text), col = Num(txtCollected.Text);
                // Net and remaining are recomputed from the inputs instead of read from the
                // display boxes. Negative results are not rejected: collecting more than the net
                // due stores a negative remaining.
                decimal net = cert - ret - ded, rem = net - col;
                string st = cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Pending";
                // Dates are written as quoted yyyy-MM-dd literals, or NULL when the text is empty
                // or unparsable, so a cleared collection date is saved as NULL.
                string dueStr = DateTime.TryParse(dpDueDate.Text, out var dd) ? $"'{dd:yyyy-MM-dd}'" : "NULL";
                string clStr = DateTime.TryParse(dpCollectionDate.Text, out var cl) ? $"'{cl:yyyy-MM-dd}'" : "NULL";
                if (isUpdate)
                {
                    // FormattableString.Invariant formats the decimals with a '.' separator
                    // whatever the UI culture is. The row is matched by its code, not by Id.
                    DatabaseHelper.ExecuteNonQuery(FormattableString.Invariant($@"UPDATE {TABLE_NAME} SET project_code=N'{DatabaseHelper.SafeString(p)}', client_name=N'{client}', due_date={dueStr},
                        certificate_amount={cert}, retention={ret}, deductions={ded}, net_due={net}, collected={col}, remaining={rem},
                        collection_date={clStr}, collection_status=N'{st}', invoice_no=N'{invoice}', responsible=N'{resp}', notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{_editId}'"));
                    // The same values are passed as both objects given to TrackUpdate. The due and
                    // collection dates are not part of the tracked payload.
                    _syncService?.TrackUpdate(TABLE_NAME, 0, new { Code = _editId, ProjectCode = p, ClientName = client, CertificateAmount = cert,
                        Retention = ret, Deductions = ded, NetDue = net, Collected = col, Remaining = rem, CollectionStatus = st, InvoiceNo = invoice, Responsible = resp, Notes = notes },
                        new { Code = _editId, ProjectCode = p, ClientName = client, CertificateAmount = cert, Retention = ret, Deductions = ded, NetDue = net, Collected = col, Remaining = rem, CollectionStatus = st, InvoiceNo = invoice, Responsible = resp, Notes = notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode gets the table, column, "RCV-" prefix, width 4 and an
                    // INSERT whose @code placeholder takes the new code. It returns that code,
                    // which is shown in the status message.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "RCV-", 4, FormattableString.Invariant($@"INSERT INTO {TABLE_NAME}
                        (code, project_code, client_name, due_date, certificate_amount, retention, deductions, net_due, collected, remaining, collection_date, collection_status, invoice_no, responsible, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(p)}', N'{client}', {dueStr}, {cert}, {ret}, {ded}, {net}, {col}, {rem}, {clStr}, N'{st}', N'{invoice}', N'{resp}', N'{notes}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')"));
                    // The insert is tracked with the generated code and IsDeleted false, matching
                    // the is_deleted=0 written above.
                    _syncService?.TrackInsert(TABLE_NAME, 0, new { Code = code, ProjectCode = p, ClientName = client, CertificateAmount = cert, Retention = ret, Deductions = ded, NetDue = net, Collected = col, Remaining = rem, CollectionStatus = st, InvoiceNo = invoice, Responsible = resp, Notes = notes, IsDeleted = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }
                // Runs after either branch. If an exception was thrown, it is skipped and the form
                // keeps the user's values.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing _editId turns the next save into an insert.
            _editId = ""; txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            cmbProject.SelectedIndex = -1; txtClient.Text = ""; txtInvoice.Text = ""; txtResponsible.Text = ""; txtNotes.Text = "";
            txtCertAmount.Text = "0"; txtRetention.Text = "0"; txtDeductions.Text = "0"; txtCollected.Text = "0"; txtNetDue.Text = "0"; txtRemaining.Text = "0";
            // New records default to a due date of today and no collection date.
            dpDueDate.Text = DateTime.Today.ToString("yyyy-MM-dd"); dpCollectionDate.Text = "";
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            cmbProject.Focus();
        }

        /// <summary>
        /// Attachments are keyed by "Receivable" and _editId, which is empty while the form holds
        /// an unsaved record.
        /// </summary>
        private void BtnAttach_Click(object s, RoutedEventArgs e)
        { Windows.AttachmentsWindow.ShowFor(this, "Receivable", _editId, "", _language, _isDarkMode, "projects", FEATURE); }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing happens unless a row has been selected into the form.
            if (_editId == "") return;
            if (!Services.PermissionGate.CanDeleteScreen("projects", FEATURE)) { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!Tools.msk_ask.Show(_language == 0 ? "هل تريد حذف هذا المستخلص؟" : "Delete this certificate?")) return;
            try
            {
                // Soft delete: the row stays in the table with is_deleted=1, and LoadData's
                // is_deleted=0 condition hides it.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{_editId}'");
                _syncService?.TrackUpdate(TABLE_NAME, 0, new { Code = _editId, IsDeleted = true }, new { Code = _editId, IsDeleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true); LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // When the selection becomes empty, for example while LoadData clears the list, the
            // form is left as it is.
            if (dgData.SelectedItem is ReceivableItem item)
            {
                _editId = item.Code; txtCode.Text = item.Code; cmbProject.SelectedValue = item.ProjectCode;
                txtClient.Text = item.ClientName; txtInvoice.Text = item.InvoiceNo; txtResponsible.Text = item.Responsible; txtNotes.Text = item.Notes;
                // Input amounts use F0, whole numbers without group separators, so Num can parse
                // them back. The computed boxes below use N0 like Amount_Changed.
                txtCertAmount.Text = item.CertificateAmount.ToString("F0"); txtRetention.Text = item.Retention.ToString("F0");
                txtDeductions.Text = item.Deductions.ToString("F0"); txtCollected.Text = item.Collected.ToString("F0");
                txtNetDue.Text = item.NetDue.ToString("N0"); txtRemaining.Text = item.Remaining.ToString("N0");
                dpDueDate.Text = item.DueDate?.ToString("yyyy-MM-dd") ?? ""; dpCollectionDate.Text = item.CollectionDate?.ToString("yyyy-MM-dd") ?? "";
                // Selects the status by its stored key; a value with no matching key leaves no
                // status selected.
                cmbStatus.SelectedValue = item.Status;
            }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing an empty list only shows a message; the report globals are left
                // untouched.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblTotalDue.Text}: {txtTotalDue.Text} | {lblTotalCollected.Text}: {txtTotalCollected.Text} | {lblTotalRemaining.Text}: {txtTotalRemaining.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // The shared App report settings are reset before this report's nine columns are
                // filled in, so values set by other reports do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Passed to the shared report code as a string; its meaning is defined there.
                App.doc_orin = "2";
                // Relative widths for the nine printed columns, indexed from 1.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3;
                App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 3;
                // Headers are taken from the grid columns, so the printout uses the same language
                // as the page.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colProject.Header?.ToString() ?? ""; App.rep_cols[3] = colClient.Header?.ToString() ?? "";
                App.rep_cols[4] = colDueDate.Header?.ToString() ?? ""; App.rep_cols[5] = colNetDue.Header?.ToString() ?? ""; App.rep_cols[6] = colCollected.Header?.ToString() ?? "";
                App.rep_cols[7] = colRemaining.Header?.ToString() ?? ""; App.rep_cols[8] = colStatus.Header?.ToString() ?? ""; App.rep_cols[9] = colCollectionDate.Header?.ToString() ?? "";
                // Each array is one slot longer than the item count; the last slot is left null.
                int rc = _items.Count + 1;
                // Every App data array is replaced with a fresh array of the same size, so only
                // data1 to data9 receive values and the rest hold nulls.
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc]; App.data5 = new string[rc];
                App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc]; App.data10 = new string[rc];
                App.data11 = new string[rc]; App.data12 = new string[rc]; App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc];
                App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc]; App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc]; App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc];
                App.datasignature6 = new string[rc]; App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc]; App.datasignature10 = new string[rc];
                App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc]; App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc]; App.datalast4 = new string[rc]; App.datalast5 = new string[rc];
                App.datalast6 = new string[rc]; App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc]; App.datalast10 = new string[rc];
                App.datalast11 = new string[rc]; App.datalast12 = new string[rc]; App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];
                // Display-formatted item properties are copied, so the printout shows the same
                // text as the grid.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].ProjectName; App.data3[i] = _items[i].ClientName; App.data4[i] = _items[i].DueDateDisplay;
                    App.data5[i] = _items[i].NetDueDisplay; App.data6[i] = _items[i].CollectedDisplay; App.data7[i] = _items[i].RemainingDisplay;
                    App.data8[i] = _items[i].StatusDisplay; App.data9[i] = _items[i].CollectionDateDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is modal; this handler returns only after it closes.
                var w = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); w.ApplyTheme(_isDarkMode); w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        /// <summary>
        /// Only hides the page; it stays loaded with its state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => Windows.ProjectsHelp.Show(this, "ProjectReceivablesPage", _language);
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the main desktop window, closing is handed to that window. Otherwise the page
            // removes itself from its parent ContentControl.
            if (System.Windows.Window.GetWindow(this) is desktop mw) { mw.CloseCurrentPage(); return; }
            if (this.Parent is System.Windows.Controls.ContentControl parentPanel) parentPanel.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored so the status text and the green or red indicator are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        /// <summary>
        /// Swaps the page-level brush resources between dark and light values. Elements that use
        /// them as dynamic resources pick up the change.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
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
            // cardForm is set directly as well as through CardBackgroundBrush.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshing the grid makes existing rows re-render with the new brushes.
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Builds a brush from a hex colour string; it throws if the string is not a valid colour.
        /// </summary>
        SolidColorBrush TB(string h) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(h));

        /// <summary>
        /// Sets flow direction, labels, button texts and grid headers. It is called once from the
        /// constructor, after the combos are built in the same language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "المستخلصات والتحصيل"; txtPageSubtitle.Text = "متابعة الدفعات والمستخلصات والتحصيل لكل مشروع";
                lblGridTitle.Text = "قائمة المستخلصات"; txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFilterStatus.Text = "🚦 الحالة:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 المستخلص:"; lblProject.Text = "📁 المشروع *:"; lblClient.Text = "🏢 العميل:"; lblInvoice.Text = "🧾 رقم الفاتورة:";
                lblDueDate.Text = "📅 الاستحقاق:"; lblCertAmount.Text = "💰 قيمة المستخلص:"; lblRetention.Text = "🔒 محتجزات:"; lblDeductions.Text = "➖ خصومات:";
                lblNetDue.Text = "🟰 صافي المستحق:"; lblCollected.Text = "✅ المحصل:"; lblRemaining.Text = "📉 المتبقي:"; lblCollectionDate.Text = "📅 تاريخ التحصيل:";
                lblStatus.Text = "🚦 الحالة:"; lblResponsible.Text = "👤 المسؤول:"; lblNotes.Text = "📎 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد المستخلصات"; lblTotalDue.Text = "صافي المستحق"; lblTotalCollected.Text = "إجمالي المحصل"; lblTotalRemaining.Text = "إجمالي المتبقي"; lblOverdue.Text = "متأخرة التحصيل";
                colCode.Header = "المستخلص"; colProject.Header = "المشروع"; colClient.Header = "العميل"; colDueDate.Header = "الاستحقاق"; colNetDue.Header = "صافي المستحق";
                colCollected.Header = "المحصل"; colRemaining.Header = "المتبقي"; colStatus.Header = "الحالة"; colCollectionDate.Header = "تاريخ التحصيل";
                // The hint states the same formula used by Amount_Changed and BtnSave_Click.
                txtHint.Text = "💡 صافي المستحق = قيمة المستخلص − المحتجزات − الخصومات | المتبقي = الصافي − المحصل";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Receivables & Collection"; txtPageSubtitle.Text = "Track certificates, payments and collection per project";
                lblGridTitle.Text = "Certificates List"; txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFilterStatus.Text = "🚦 Status:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Certificate:"; lblProject.Text = "📁 Project *:"; lblClient.Text = "🏢 Client:"; lblInvoice.Text = "🧾 Invoice No:";
                lblDueDate.Text = "📅 Due:"; lblCertAmount.Text = "💰 Cert. Amount:"; lblRetention.Text = "🔒 Retention:"; lblDeductions.Text = "➖ Deductions:";
                lblNetDue.Text = "🟰 Net Due:"; lblCollected.Text = "✅ Collected:"; lblRemaining.Text = "📉 Remaining:"; lblCollectionDate.Text = "📅 Collection Date:";
                lblStatus.Text = "🚦 Status:"; lblResponsible.Text = "👤 Responsible:"; lblNotes.Text = "📎 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Certificates"; lblTotalDue.Text = "Net Due"; lblTotalCollected.Text = "Total Collected"; lblTotalRemaining.Text = "Total Remaining"; lblOverdue.Text = "Overdue";
                colCode.Header = "Certificate"; colProject.Header = "Project"; colClient.Header = "Client"; colDueDate.Header = "Due"; colNetDue.Header = "Net Due";
                colCollected.Header = "Collected"; colRemaining.Header = "Remaining"; colStatus.Header = "Status"; colCollectionDate.Header = "Collection Date";
                txtHint.Text = "💡 Net Due = Cert − Retention − Deductions | Remaining = Net − Collected";
            }
        }
    }
}

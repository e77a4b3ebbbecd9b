/*
 * Shows and maintains actual cost entries for projects, stored in the cost_actuals table, as a
 * grid with an entry form beside it. The constructor fills the combos and sets the date range,
 * then loads the grid and resets the form. LoadData queries rows by project and date filter into
 * _items, which the grid is bound to, and refreshes the summary tiles and the record count.
 * Picking a grid row copies it into the form and stores its code in _editId. Save then updates
 * that row, or inserts a new one when _editId is empty, and mirrors the change to the sync service
 * if one exists. Delete only flags the row as deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects8
{
    /// <summary>
    /// CostActualsPage — تسجيل الفعلي حسب كود التكلفة والمشروع.
    /// </summary>
    public partial class CostActualsPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic labels, Arabic name columns (aname) and right-to-left layout; any other
        /// value selects English and the ename columns.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or the constructor threw; every use goes through
        /// ?., so saving and deleting still work without it.
        /// </summary>
        private SyncService? _syncService;

        /// <summary>
        /// Bound to dgData in the constructor; LoadData clears and refills this same instance
        /// rather than replacing it, so the binding stays valid.
        /// </summary>
        private readonly ObservableCollection<CostActualRow> _items = new();
        /// <summary>
        /// Holds the code (not the numeric Id) of the row being edited; an empty string means
        /// new-entry mode, which makes Save insert and makes Delete do nothing.
        /// </summary>
        private string _editId = "";
        private const string TABLE_NAME = "cost_actuals";
        private const string FEATURE = "cost_control";

        /// <summary>
        /// Order matters here: the combos must exist before LoadData reads
        /// cmbFilterProject.SelectedValue, and the grid must be bound before rows are added.
        /// </summary>
        public CostActualsPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns at once, so no combos, grid binding
            // or data load take place.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Set before any CostActualRow is built in LoadData.
            CostActualRow.SetLanguage(_language);

            // A failure to create the sync service is only logged; the page keeps working without
            // sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch (Exception ex) { Debug.WriteLine($"[SyncService]: {ex.Message}"); }

            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            dgData.ItemsSource = _items;

            // The default range covers the last 90 days up to today, e.g. from 2024-01-02 to
            // 2024-04-01 when today is 2024-04-01.
            dpFrom.Text = DateTime.Today.AddDays(-90).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            LoadData();
            // Called with null arguments only to reset the form into new-entry mode; the handler
            // does not use sender or e.
            BtnNew_Click(null, null);
        }

        #region Data

        /// <summary>
        /// Fills the project, filter, category and status combos; each query has its own try/catch,
        /// so a failed project query still leaves the category and status combos filled.
        /// </summary>
        private void LoadCombos()
        {
            // ISNULL in the queries falls back to ename when the chosen name column is NULL.
            string nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                // Only non-deleted projects are listed, newest code first; the key is the trimmed
                // code and the text reads "code - name".
                var prjDt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects " +
                    "WHERE is_deleted = 0 ORDER BY code DESC");
                var prjs = new List<KeyValuePair<string, string>>();
                foreach (DataRow r in prjDt.Rows)
                    prjs.Add(new KeyValuePair<string, string>(
                        r["code"]?.ToString()?.Trim() ?? "",
                        $"{r["code"]?.ToString()?.Trim()} - {r["pname"]?.ToString()?.Trim()}"));
                // The entry combo gets a copy of the list, so the filter combo can add its "All"
                // item without that item appearing in the entry combo.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(prjs);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";

                // The leading empty key means "no project filter"; LoadData skips the project
                // condition when the selected value is empty.
                var filt = new List<KeyValuePair<string, string>>
                    { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                filt.AddRange(prjs);
                cmbFilterProject.ItemsSource = filt;
                cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch (Exception ex) { Debug.WriteLine($"[CA.projects]: {ex.Message}"); }

            // فئات الدليل
            try
            {
                var catDt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS catname FROM cost_categories " +
                    "WHERE is_active = 1 AND is_deleted = 0 ORDER BY sort_order");
                // The leading empty key lets an entry have no category; Save then writes an empty
                // category_code.
                var cats = new List<KeyValuePair<string, string>>(
                    new[] { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") });
                foreach (DataRow r in catDt.Rows)
                    cats.Add(new KeyValuePair<string, string>(
                        r["code"]?.ToString()?.Trim() ?? "",
                        r["catname"]?.ToString()?.Trim() ?? ""));
                cmbCategory.ItemsSource = cats;
                cmbCategory.DisplayMemberPath = "Value"; cmbCategory.SelectedValuePath = "Key";
                cmbCategory.SelectedIndex = 0;
            }
            catch (Exception ex) { Debug.WriteLine($"[CA.cats]: {ex.Message}"); }

            BuildStatusCombo();
        }

        /// <summary>
        /// The keys "Recorded" and "Paid" are what is saved and compared; only the displayed text
        /// changes with the language.
        /// </summary>
        private void BuildStatusCombo()
        {
            var sl = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Recorded", _language == 0 ? "مُسجّل" : "Recorded"),
                new KeyValuePair<string, string>("Paid", _language == 0 ? "مدفوع" : "Paid"),
            };
            cmbStatus.ItemsSource = sl;
            cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }

        private void BtnGenerate_Click(object sender, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds _items from the database using the filter controls, then updates the tiles and
        /// the count line; any error is logged and shown in the status bar.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Reads the trimmed key of the filter combo; an empty value or no selection adds
                // no project condition.
                string prj = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";

                // Soft-deleted rows are always excluded.
                string f = "WHERE a.is_deleted = 0";
                if (!string.IsNullOrEmpty(prj))
                    f += $" AND LTRIM(RTRIM(a.project_code)) = N'{DatabaseHelper.SafeString(prj)}'";
                // Keeps a copy of the filter before the date conditions are added; it is used
                // below to count rows outside the date range.
                string fB = f;
                // The date boxes are parsed with the current culture; an unparsable box simply
                // adds no bound. Rows with a NULL entry_date pass both bounds.
                if (DateTime.TryParse(dpFrom.Text, out DateTime fr))
                    f += $" AND (a.entry_date IS NULL OR a.entry_date >= '{fr:yyyy-MM-dd}')";
                if (DateTime.TryParse(dpTo.Text, out DateTime to))
                    f += $" AND (a.entry_date IS NULL OR a.entry_date <= '{to:yyyy-MM-dd}')";

                // LEFT JOINs keep entries whose project or category code has no match; their names
                // then come back as empty strings.
                string q = $@"
SELECT a.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(c.{nameCol}, c.ename) AS cat_name
FROM {TABLE_NAME} a
LEFT JOIN projects p ON LTRIM(RTRIM(a.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN cost_categories c ON LTRIM(RTRIM(a.category_code)) = LTRIM(RTRIM(c.code))
{f} ORDER BY a.entry_date DESC, a.Id DESC";
                var dt = DatabaseHelper.ExecuteQuery(q);

                foreach (DataRow row in dt.Rows)
                {
                    // Missing amounts become 0, and a NULL payment_status falls back to
                    // "Recorded", which is counted as unpaid in the dashboard.
                    _items.Add(new CostActualRow
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        EntryDate = row["entry_date"] == DBNull.Value ? null : Convert.ToDateTime(row["entry_date"]),
                        ProjectCode = row["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = row["prj_name"]?.ToString()?.Trim() ?? "",
                        CostCode = row["cost_code"]?.ToString()?.Trim() ?? "",
                        CategoryCode = row["category_code"]?.ToString()?.Trim() ?? "",
                        CategoryName = row["cat_name"]?.ToString()?.Trim() ?? "",
                        SupplierEmployee = row["supplier_employee"]?.ToString()?.Trim() ?? "",
                        Amount = row["amount"] != DBNull.Value ? Convert.ToDecimal(row["amount"]) : 0,
                        ReferenceNo = row["reference_no"]?.ToString()?.Trim() ?? "",
                        Status = row["payment_status"]?.ToString()?.Trim() ?? "Recorded",
                        Notes = row["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                UpdateDashboard();

                // عدد القيود خارج مدى التاريخ المختار (ضمن فلتر المشروع)
                int capDropped = 0;
                try
                {
                    int totalInScope = DatabaseHelper.ExecuteScalar<int>(
                        "SELECT COUNT(*) FROM cost_actuals a " + fB);
                    // Math.Max keeps the figure at zero or above, so a negative difference never
                    // reaches the label.
                    capDropped = Math.Max(0, totalInScope - _items.Count);
                }
                catch { /* إحصائية فقط */ }

                // Shown as "95 entries · 25 outside the selected range", and only as "95 entries"
                // when nothing is left out.
                txtRecordsCount.Text = (_language == 0 ? $"{_items.Count} قيد" : $"{_items.Count} entries")
                    + (capDropped > 0
                        ? (_language == 0 ? $" · {capDropped} خارج المدى المختار" : $" · {capDropped} outside the selected range")
                        : "");
            }
            catch (Exception ex) { Debug.WriteLine($"[CA.LoadData]: {ex.Message}"); UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// All totals are taken from the rows currently in _items, so they follow the active
        /// filters and not the whole table.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtTotalAmount.Text = _items.Sum(x => x.Amount).ToString("N2");
            // Only the exact key "Paid" counts as paid; every other status, including "Recorded",
            // goes to unpaid, so paid plus unpaid always equals the total.
            txtPaidAmount.Text = _items.Where(x => x.Status == "Paid").Sum(x => x.Amount).ToString("N2");
            txtUnpaidAmount.Text = _items.Where(x => x.Status != "Paid").Sum(x => x.Amount).ToString("N2");
            // Suppliers are trimmed and compared ignoring case, so "ACME" and "acme " count as
            // one; blank values are not counted.
            txtSuppliers.Text = _items.Where(x => !string.IsNullOrWhiteSpace(x.SupplierEmployee))
                                      .Select(x => x.SupplierEmployee.Trim())
                                      .Distinct(StringComparer.OrdinalIgnoreCase).Count().ToString();
        }

        #endregion

        #region Save / New / Delete / Select

        /// <summary>
        /// Parses form numbers: first invariant with NumberStyles.Float ("1234.5" gives 1234.5),
        /// then the current culture, then invariant with NumberStyles.Any, which also accepts
        /// thousands separators ("1,234.5" gives 1234.5). Blank or unreadable text gives 0.
        /// </summary>
        private static decimal Num(string? t)
        {
            string s = (t ?? "").Trim();
            if (string.IsNullOrEmpty(s)) return 0m;
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return v;
            if (decimal.TryParse(s, out var v2)) return v2;
            return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v1) ? v1 : 0m;
        }
        private static int NumI(string? t)
        {
            string s = (t ?? "").Trim();
            if (string.IsNullOrEmpty(s)) return 0;
            return int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v
                 : (int.TryParse(s, out var v2) ? v2 : 0);
        }
        /// <summary>
        /// Writes decimals with a dot, as the SQL statements need, and in the form Num reads back
        /// first.
        /// </summary>
        private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Checks permission, validates the project, then updates the row named by _editId or
        /// inserts a new one, and finally reloads the grid and clears the form.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Editing and adding are checked against different rights, based on whether a row is
            // currently loaded into the form.
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE)
                       : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature limit is checked only for new entries; edits skip it.
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out string limitMsg))
            { msgs.Show(limitMsg); return; }
            try
            {
                // A project is the only required field; without one the method stops before
                // touching the database.
                string prj = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(prj))
                { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

                // The text values are passed through SafeString once here, so the SQL below uses
                // them directly, while the project code gets its own SafeString call at each use.
                string cat = DatabaseHelper.SafeString(cmbCategory.SelectedValue?.ToString()?.Trim() ?? "");
                string status = DatabaseHelper.SafeString(cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Recorded");
                string costCode = DatabaseHelper.SafeString(txtCostCode.Text?.Trim() ?? "");
                string supplier = DatabaseHelper.SafeString(txtSupplier.Text?.Trim() ?? "");
                string refNo = DatabaseHelper.SafeString(txtReference.Text?.Trim() ?? "");
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                // An empty or unreadable amount is saved as 0, with no error shown.
                decimal amount = Num(txtAmount.Text);
                // Two forms of the same date are needed: a quoted SQL literal or NULL for the
                // statement, and a plain string or empty value for the sync payload.
                string entryDate = DateTime.TryParse(dpDate.Text, out var di) ? $"'{di:yyyy-MM-dd}'" : "NULL";
                string entryDateStr = DateTime.TryParse(dpDate.Text, out var di2) ? di2.ToString("yyyy-MM-dd") : "";

                if (isEdit)
                {
                    // The row is found by its code, not its Id; modified_by and modified_date are
                    // written on every update.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET entry_date={entryDate}, project_code=N'{DatabaseHelper.SafeString(prj)}',
                        cost_code=N'{costCode}', category_code=N'{cat}', supplier_employee=N'{supplier}',
                        amount={Inv(amount)}, reference_no=N'{refNo}', payment_status=N'{status}', notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    _syncService?.TrackUpdate(TABLE_NAME, 0,
                        new { code = _editId, entry_date = entryDateStr, project_code = prj, cost_code = costCode, category_code = cat, supplier_employee = supplier, amount, reference_no = refNo, payment_status = status, notes },
                        new { code = _editId, entry_date = entryDateStr, project_code = prj, cost_code = costCode, category_code = cat, supplier_employee = supplier, amount, reference_no = refNo, payment_status = status, notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The helper receives the prefix "CA-", the width 4 and the insert statement,
                    // whose @code placeholder holds the spot for the new code; the code it returns
                    // is what gets tracked and shown.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "CA-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, entry_date, project_code, cost_code, category_code, supplier_employee, amount, reference_no,
                         payment_status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {entryDate}, N'{DatabaseHelper.SafeString(prj)}', N'{costCode}', N'{cat}', N'{supplier}', {Inv(amount)}, N'{refNo}',
                         N'{status}', N'{notes}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // The sync insert carries is_deleted = false, so the tracked record matches
                    // the 0 that was written.
                    _syncService?.TrackInsert(TABLE_NAME, 0,
                        new { code = newCode, entry_date = entryDateStr, project_code = prj, cost_code = costCode, category_code = cat, supplier_employee = supplier, amount, reference_no = refNo, payment_status = status, notes, is_deleted = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Reloading before the reset means the grid shows the saved row and the form
                // returns to new-entry mode.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { Debug.WriteLine($"[CA.Save]: {ex.Message}"); UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Clears _editId, so the next Save inserts; the combos go back to their first item, except
        /// the project combo, which is left empty so a project has to be chosen.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            cmbProject.SelectedIndex = -1;
            if (cmbCategory.Items.Count > 0) cmbCategory.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtCostCode.Text = ""; txtSupplier.Text = ""; txtReference.Text = ""; txtNotes.Text = "";
            // "0" and today's date are the defaults a new entry starts with.
            txtAmount.Text = "0";
            dpDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            cmbProject.Focus();
        }

        /// <summary>
        /// Passes the current _editId, which is empty when no entry is selected.
        /// </summary>
        private void BtnAttach_Click(object sender, RoutedEventArgs e) =>
            AttachmentsWindow.ShowFor(this, "CostActual", _editId, "", _language, _isDarkMode, "projects", FEATURE);

        /// <summary>
        /// Needs a selected entry, the delete right and a confirmation; it then only sets
        /// is_deleted, so the row stays in the table but LoadData no longer returns it.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا القيد؟" : "Delete this entry?")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                // Sync tracking sends only the code and the deleted flag.
                _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = _editId, is_deleted = true }, new { code = _editId, is_deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { Debug.WriteLine($"[CA.Delete]: {ex.Message}"); UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and switches to edit mode by storing its code in
        /// _editId.
        /// </summary>
        private void DgData_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is CostActualRow row)
            {
                _editId = row.Code; txtCode.Text = row.Code;
                // Only active, non-deleted projects and categories are in the combos; if the row
                // points at one that is not listed, the combo shows nothing, and Save then asks
                // for a project.
                cmbProject.SelectedValue = row.ProjectCode;
                cmbCategory.SelectedValue = row.CategoryCode;
                cmbStatus.SelectedValue = row.Status;
                txtCostCode.Text = row.CostCode; txtSupplier.Text = row.SupplierEmployee;
                txtReference.Text = row.ReferenceNo; txtNotes.Text = row.Notes;
                // Inv writes the amount in the invariant form that Num parses first, so an
                // unchanged amount saves back as the same value.
                txtAmount.Text = Inv(row.Amount);
                // A NULL date leaves the box empty, and Save then writes NULL again.
                dpDate.Text = row.EntryDate?.ToString("yyyy-MM-dd") ?? "";
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Copies the loaded rows and headers into the App-wide report fields, then opens the print
        /// preview as a modal dialog; nothing is printed when the grid is empty.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle reuses the count line and the total and paid tiles exactly as they
                // are shown.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblTotalAmount.Text}: {txtTotalAmount.Text} | {lblPaidAmount.Text}: {txtPaidAmount.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // These loops reset the shared report settings, so any column past the nine used
                // here starts at zero or empty.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Widths of the nine printed columns, in grid order from entry code to payment
                // status.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3;
                App.rep_cols_w[6] = 6; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 3;
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? ""; App.rep_cols[4] = colCostCode.Header?.ToString() ?? "";
                App.rep_cols[5] = colCategory.Header?.ToString() ?? ""; App.rep_cols[6] = colSupplier.Header?.ToString() ?? "";
                App.rep_cols[7] = colAmount.Header?.ToString() ?? ""; App.rep_cols[8] = colReference.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";
                // Each data array has one slot more than the number of rows; only the first
                // _items.Count slots are filled, and every other array stays with null entries.
                int c = _items.Count + 1;
                App.data1 = new string[c]; App.data2 = new string[c]; App.data3 = new string[c]; App.data4 = new string[c]; App.data5 = new string[c];
                App.data6 = new string[c]; App.data7 = new string[c]; App.data8 = new string[c]; App.data9 = new string[c]; App.data10 = new string[c];
                App.data11 = new string[c]; App.data12 = new string[c]; App.data13 = new string[c]; App.data14 = new string[c]; App.data15 = new string[c];
                App.data16 = new string[c]; App.data17 = new string[c]; App.data18 = new string[c]; App.data19 = new string[c]; App.data20 = new string[c];
                App.data21 = new string[c]; App.data22 = new string[c]; App.data23 = new string[c]; App.data24 = new string[c]; App.data25 = new string[c]; App.data26 = new string[c];
                App.datasignature1 = new string[c]; App.datasignature2 = new string[c]; App.datasignature3 = new string[c]; App.datasignature4 = new string[c]; App.datasignature5 = new string[c];
                App.datasignature6 = new string[c]; App.datasignature7 = new string[c]; App.datasignature8 = new string[c]; App.datasignature9 = new string[c]; App.datasignature10 = new string[c];
                App.datasignature11 = new string[c]; App.datasignature12 = new string[c]; App.datasignature13 = new string[c]; App.datasignature14 = new string[c];
                App.datalast1 = new string[c]; App.datalast2 = new string[c]; App.datalast3 = new string[c]; App.datalast4 = new string[c]; App.datalast5 = new string[c];
                App.datalast6 = new string[c]; App.datalast7 = new string[c]; App.datalast8 = new string[c]; App.datalast9 = new string[c]; App.datalast10 = new string[c];
                App.datalast11 = new string[c]; App.datalast12 = new string[c]; App.datalast13 = new string[c]; App.datalast14 = new string[c];
                App.data_back_color = new System.Drawing.Color[c]; App.data_Fore_color = new System.Drawing.Color[c];
                // Printed values use the rows' display properties, so the date, amount and status
                // appear as formatted text.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].DateDisplay; App.data3[i] = _items[i].ProjectName;
                    App.data4[i] = _items[i].CostCode; App.data5[i] = _items[i].CategoryName; App.data6[i] = _items[i].SupplierEmployee;
                    App.data7[i] = _items[i].AmountDisplay; App.data8[i] = _items[i].ReferenceNo; App.data9[i] = _items[i].StatusDisplay;
                }
                App.ReportName = txtPageTitle.Text;

                var pw = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode);
                pw.ShowDialog();
            }
            catch (Exception ex) { Debug.WriteLine($"[CA.Print]: {ex.Message}"); UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its state and data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object sender, RoutedEventArgs e) => ProjectsHelp.Show(this, nameof(CostActualsPage), _language);

        /// <summary>
        /// Inside the desktop window the page asks that window to close it; otherwise it clears
        /// itself from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mw) { mw.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Shows the message as a toast and in the status bar, with a green dot for success and a
        /// red dot for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // An error from the toast is ignored, so the status bar is still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatusBar.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the page's named brushes in Resources between the dark and light palettes and also
        /// sets the grid and form backgrounds directly.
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
            cardForm.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // Refreshing the grid's items redraws rows that were created before the brushes
            // changed.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a solid brush from a "#RRGGBB" string through ColorConverter.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every label, button caption and column header for the current language; the print
        /// code reads the column headers, so printed reports follow the same language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "التكاليف الفعلية";
                txtPageSubtitle.Text = "تسجيل المصروفات الفعلية على المشاريع حسب كود التكلفة والفئة";
                lblGridTitle.Text = "التكاليف الفعلية"; txtStatusBar.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 القيد:"; lblProject.Text = "📁 المشروع *:"; lblDate.Text = "📅 التاريخ:";
                lblCostCode.Text = "🏷️ كود التكلفة:"; lblCategory.Text = "📂 الفئة:";
                lblSupplier.Text = "🏢 المورد / الموظف:"; lblAmount.Text = "💵 المبلغ:"; lblReference.Text = "📄 المرجع:";
                lblStatus.Text = "🚦 حالة السداد:"; lblNotes.Text = "🗒️ ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد القيود"; lblTotalAmount.Text = "إجمالي المبالغ"; lblPaidAmount.Text = "المدفوع";
                lblUnpaidAmount.Text = "غير المدفوع"; lblSuppliers.Text = "عدد الموردين";
                colCode.Header = "القيد"; colDate.Header = "التاريخ"; colProject.Header = "المشروع";
                colCostCode.Header = "كود التكلفة"; colCategory.Header = "الفئة"; colSupplier.Header = "المورد / الموظف";
                colAmount.Header = "المبلغ"; colReference.Header = "المرجع"; colStatus.Header = "حالة السداد";
                txtHint.Text = "💡 كل مصروف يُسجّل بكود التكلفة والفئة — بذلك تُقارن التكلفة الفعلية بالميزانية";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Actual Costs";
                txtPageSubtitle.Text = "Record actual project expenditure by cost code and category";
                lblGridTitle.Text = "Actual Costs"; txtStatusBar.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Entry:"; lblProject.Text = "📁 Project *:"; lblDate.Text = "📅 Date:";
                lblCostCode.Text = "🏷️ Cost Code:"; lblCategory.Text = "📂 Category:";
                lblSupplier.Text = "🏢 Supplier / Employee:"; lblAmount.Text = "💵 Amount:"; lblReference.Text = "📄 Reference:";
                lblStatus.Text = "🚦 Payment Status:"; lblNotes.Text = "🗒️ Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Entries"; lblTotalAmount.Text = "Total Amount"; lblPaidAmount.Text = "Paid";
                lblUnpaidAmount.Text = "Unpaid"; lblSuppliers.Text = "Suppliers";
                colCode.Header = "Entry"; colDate.Header = "Date"; colProject.Header = "Project";
                colCostCode.Header = "Cost Code"; colCategory.Header = "Category"; colSupplier.Header = "Supplier / Employee";
                colAmount.Header = "Amount"; colReference.Header = "Reference"; colStatus.Header = "Payment Status";
                txtHint.Text = "💡 Every expense is logged with a cost code and category — this is how actuals are compared to budget";
            }
        }
        #endregion
    }
}

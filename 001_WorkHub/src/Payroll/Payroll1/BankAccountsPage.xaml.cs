/*
 * Shows the rows of the bank_accounts table in a grid with a search box, counters, a side edit
 * form, and print and delete actions. The constructor checks "payroll" access, then applies
 * language and theme and loads the data. LoadData fills _allRows, and ApplySearch narrows it into
 * _filteredRows, which the grid shows and printing reads. Selecting a grid row copies it into the
 * form and sets _editId, which BtnSave_Click uses to choose between UPDATE and INSERT; ClearForm
 * sets it back to 0. Each write is followed by a matching SyncService call when a service exists,
 * then by ClearForm and LoadData so the grid matches the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll1
{
    public partial class BankAccountsPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout. Any other value selects English. It also
        /// decides which name LoadData puts in bank_name.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Every row from the last LoadData. _filteredRows is the subset that the grid shows and
        /// BtnPrint_Click prints.
        /// </summary>
        private List<BankAccountRow> _allRows = new();
        private List<BankAccountRow> _filteredRows = new();
        /// <summary>
        /// Id of the row loaded into the form. 0 means the form describes a new bank, so the next
        /// save inserts instead of updating.
        /// </summary>
        private int _editId = 0;
        /// <summary>
        /// Stays null when App.dbConns is empty or creation throws. Every sync call below checks
        /// for null, so saving and deleting still work without it.
        /// </summary>
        private SyncService? _syncService;

        public BankAccountsPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused, the constructor returns before language, theme and data are
            // applied, so the page keeps its XAML defaults and empty lists.
            if (!Services.PermissionGate.RequireAccess(this, "payroll")) return;
            // Button rules are applied on Loaded, once the page's controls are in the visual tree.
            this.Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "payroll");
            // Any exception while creating the sync service is swallowed and leaves _syncService
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage runs first, so the column headers are already localised when LoadData
            // fills the grid and when printing reads the headers.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
        }

        private void LoadData()
        {
            try
            {
                // Casting code to int sorts numerically, so code 10 follows 9 instead of 1. ISNULL
                // turns NULL into empty text for two of the columns. NULLs in the other columns
                // come back as DBNull, whose ToString gives empty text.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT Id, code, aname, ename, ISNULL(short_name,'') AS short_name,
                        swift_code, branch_name, account_no, iban, currency_code,
                        contact_person, phone,
                        ISNULL(commercial_reg,'') AS commercial_reg,
                        ISNULL(employer_eid,'') AS employer_eid,
                        is_default, is_active
                    FROM bank_accounts  ORDER BY cast(code as int)");

                // A fresh list replaces the old one, so reloading never duplicates rows.
                _allRows = new List<BankAccountRow>();
                foreach (DataRow row in dt.Rows)
                {
                    // A NULL flag reads as false, just like a stored 0.
                    bool active = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]);
                    bool isDef = row["is_default"] != DBNull.Value && Convert.ToBoolean(row["is_default"]);
                    // bank_name holds the Arabic or English name to match the UI language, while
                    // bank_name_en always holds the English name. The star and tick icons are
                    // computed here once, for both the grid and the printout.
                    _allRows.Add(new BankAccountRow
                    {
                        Id = Convert.ToInt32(row["Id"]), code = row["code"]?.ToString() ?? "",
                        bank_name = _language == 0 ? row["aname"]?.ToString() ?? "" : row["ename"]?.ToString() ?? "",
                        bank_name_en = row["ename"]?.ToString() ?? "",
                        short_name = row["short_name"]?.ToString() ?? "",
                        swift_code = row["swift_code"]?.ToString() ?? "", branch = row["branch_name"]?.ToString() ?? "",
                        account_no = row["account_no"]?.ToString() ?? "", iban = row["iban"]?.ToString() ?? "",
                        currency = row["currency_code"]?.ToString() ?? "", contact_person = row["contact_person"]?.ToString() ?? "",
                        phone = row["phone"]?.ToString() ?? "",
                        commercial_reg = row["commercial_reg"]?.ToString() ?? "",
                        employer_eid = row["employer_eid"]?.ToString() ?? "",
                        is_default = isDef, default_icon = isDef ? "⭐" : "⬜",
                        is_active = active, active_icon = active ? "✅" : "⬜"
                    });
                }
                // The counters use every loaded row. The search is applied again so the text
                // already typed still filters the refreshed list.
                UpdateStats(); ApplySearch();
                UpdateStatus(_language == 0 ? $"{_allRows.Count} بنك" : $"{_allRows.Count} banks", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The next code is the numeric maximum plus one: codes 1, 2 and 7 give 8, and an empty
        /// table gives 0 + 1 = 1. Any error also returns 1.
        /// </summary>
        private int GetNextCode() { try { return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM bank_accounts"); } catch { return 1; } }
        /// <summary>
        /// The counters use _allRows, not the filtered list, so active plus inactive always equals
        /// the total.
        /// </summary>
        private void UpdateStats() { txtStatTotal.Text = _allRows.Count.ToString(); txtTotalCount.Text = _allRows.Count.ToString(); txtStatActive.Text = _allRows.Count(r => r.is_active).ToString(); txtStatInactive.Text = _allRows.Count(r => !r.is_active).ToString(); }

        private void ApplySearch()
        {
            // The search is trimmed and lower-cased, so " ABC " matches a SWIFT code "ABCD…" after
            // that value is also lower-cased below.
            var search = txtSearch.Text?.Trim().ToLower() ?? "";
            // An empty search copies all rows. The account number is compared without
            // lower-casing, while the other five fields are compared in lower case.
            _filteredRows = string.IsNullOrEmpty(search) ? _allRows.ToList() : _allRows.Where(r =>
                (r.bank_name ?? "").ToLower().Contains(search) || (r.bank_name_en ?? "").ToLower().Contains(search) ||
                (r.swift_code ?? "").ToLower().Contains(search) || (r.account_no ?? "").Contains(search) ||
                (r.iban ?? "").ToLower().Contains(search) || (r.short_name ?? "").ToLower().Contains(search)).ToList();
            // Each call binds a new list, which replaces the grid's rows even when the filter is
            // unchanged.
            dgMain.ItemsSource = _filteredRows;
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplySearch();
        private void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // ClearForm sets SelectedItem to null, which raises this event again. The type test
            // skips that case, so the cleared form stays empty.
            if (dgMain.SelectedItem is BankAccountRow row)
            {
                _editId = row.Id; txtCode.Text = row.code;
                // Both names are read again from the table by code, because the row keeps only the
                // display-language name plus English. If the query fails, the Arabic box gets
                // bank_name, which holds whichever name matches the current language.
                try { var dt = DatabaseHelper.ExecuteQuery($"SELECT aname, ename FROM bank_accounts WHERE code={row.code}"); if (dt.Rows.Count > 0) { txtBankName.Text = dt.Rows[0]["aname"]?.ToString() ?? ""; txtBankNameEn.Text = dt.Rows[0]["ename"]?.ToString() ?? ""; } }
                catch { txtBankName.Text = row.bank_name; txtBankNameEn.Text = row.bank_name_en; }
                txtShortName.Text = row.short_name; txtBankCode.Text = row.swift_code; txtBranch.Text = row.branch;
                txtAccountNo.Text = row.account_no; txtIBAN.Text = row.iban; txtCurrency.Text = row.currency;
                txtContactPerson.Text = row.contact_person; txtPhone.Text = row.phone;
                txtCommercialReg.Text = row.commercial_reg; txtEmployerEID.Text = row.employer_eid;
                chkDefault.IsChecked = row.is_default; chkActive.IsChecked = row.is_active;
                // The title and button switch to edit wording. ClearForm switches them back to add
                // wording.
                txtFormTitle.Text = _language == 0 ? "🏦 تعديل البنك" : "🏦 Edit Bank";
                txtSaveBtn.Text = _language == 0 ? "تحديث" : "Update";
            }
        }

        private void ClearForm()
        {
            // Resetting _editId to 0 makes the next save an insert.
            _editId = 0; txtCode.Text = ""; txtBankName.Text = ""; txtBankNameEn.Text = "";
            txtShortName.Text = ""; txtBankCode.Text = ""; txtBranch.Text = ""; txtAccountNo.Text = "";
            // A new bank starts with QAR as its currency.
            txtIBAN.Text = ""; txtCurrency.Text = "QAR"; txtContactPerson.Text = ""; txtPhone.Text = "";
            // A new bank starts active and not default.
            txtCommercialReg.Text = ""; txtEmployerEID.Text = ""; chkDefault.IsChecked = false; chkActive.IsChecked = true;
            // Clearing the selection raises DgMain_SelectionChanged with no item, and that handler
            // ignores it.
            dgMain.SelectedItem = null; txtFormTitle.Text = _language == 0 ? "🏦 إضافة بنك جديد" : "🏦 Add New Bank"; txtSaveBtn.Text = _language == 0 ? "حفظ" : "Save";
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // The permission checked depends on the mode: edit when a row is loaded, add
            // otherwise. A refusal shows a message and writes nothing.
            if (_editId > 0 ? !Services.PermissionGate.CanEdit("payroll") : !Services.PermissionGate.CanAdd("payroll")) { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                // Single quotes are doubled because each value is placed inside an N'…' literal in
                // the SQL text. The save is rejected only when both names are empty.
                string an = txtBankName.Text?.Trim().Replace("'", "''") ?? "", en = txtBankNameEn.Text?.Trim().Replace("'", "''") ?? "";
                if (string.IsNullOrEmpty(an) && string.IsNullOrEmpty(en)) { UpdateStatus(_language == 0 ? "أدخل اسم البنك" : "Enter bank name", false); return; }
                // An edited row keeps the code shown in the form. A new row gets GetNextCode. The
                // code must parse as an int because it goes into the SQL without quotes.
                string code = _editId > 0 ? txtCode.Text : GetNextCode().ToString();
                if (!int.TryParse(code, out _)) { UpdateStatus(_language == 0 ? "الكود غير صالح" : "Invalid code", false); return; }
                string sn = txtShortName.Text?.Trim().Replace("'", "''") ?? "";
                string sw = txtBankCode.Text?.Trim().Replace("'", "''") ?? "";
                string br = txtBranch.Text?.Trim().Replace("'", "''") ?? "";
                string acc = txtAccountNo.Text?.Trim().Replace("'", "''") ?? "";
                string ib = txtIBAN.Text?.Trim().Replace("'", "''") ?? "";
                // QAR is used only when Text is null. An emptied box saves an empty currency.
                string cur = txtCurrency.Text?.Trim().Replace("'", "''") ?? "QAR";
                string cp = txtContactPerson.Text?.Trim().Replace("'", "''") ?? "";
                string ph = txtPhone.Text?.Trim().Replace("'", "''") ?? "";
                string cr = txtCommercialReg.Text?.Trim().Replace("'", "''") ?? "";
                string eid = txtEmployerEID.Text?.Trim().Replace("'", "''") ?? "";
                // IsChecked is nullable, so an indeterminate box counts as false.
                bool def = chkDefault.IsChecked == true, act = chkActive.IsChecked == true;

                // Only one row may be default. When this row is marked default, every other row is
                // cleared. For an insert the excluded code is -1, so all existing rows are
                // cleared. The previous defaults are read first so each one can be reported to
                // sync as is_default false.
                if (def) { var defRows = DatabaseHelper.ExecuteQuery($"SELECT code FROM bank_accounts WHERE is_default=1 AND code<>{(_editId > 0 ? code : "-1")}"); DatabaseHelper.ExecuteNonQuery($"UPDATE bank_accounts SET is_default=0 WHERE code<>{(_editId > 0 ? code : "-1")}"); if (_syncService != null) { foreach (DataRow dr in defRows.Rows) _syncService.TrackUpdate("bank_accounts", 0, new { code = dr["code"]?.ToString() ?? "", is_default = false }, new { code = dr["code"]?.ToString() ?? "", is_default = false }); } }

                if (_editId > 0)
                {
                    // The row is matched by code, not by Id. The statement records the current
                    // user and machine name along with the modification time.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE bank_accounts SET code={code}, aname=N'{an}', ename=N'{en}', short_name=N'{sn}',
                            swift_code=N'{sw}', branch_name=N'{br}', account_no=N'{acc}', iban=N'{ib}',
                            currency_code=N'{cur}', contact_person=N'{cp}', phone=N'{ph}',
                            commercial_reg=N'{cr}', employer_eid=N'{eid}',
                            is_default={(def ? 1 : 0)}, is_active={(act ? 1 : 0)},
                            modified_by={App.UserCode}, modified_date=GETDATE(),
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}' WHERE code={code}");
                    // The same object is passed as both arguments of TrackUpdate.
                    if (_syncService != null) { var syncData = BuildSyncData(code, an, en, sn, sw, br, acc, ib, cur, cr, eid, def, act); _syncService.TrackUpdate("bank_accounts", _editId, syncData, syncData); }
                }
                else
                {
                    // An insert stamps the company, the creator, the creation time and the machine
                    // name.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO bank_accounts(code, aname, ename, short_name, swift_code, branch_name, account_no, iban,
                            currency_code, contact_person, phone, commercial_reg, employer_eid,
                            is_default, is_active, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES({code}, N'{an}', N'{en}', N'{sn}', N'{sw}', N'{br}', N'{acc}', N'{ib}',
                            N'{cur}', N'{cp}', N'{ph}', N'{cr}', N'{eid}',
                            {(def ? 1 : 0)}, {(act ? 1 : 0)},
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // The new row's Id is taken as MAX(Id) right after the insert.
                    if (_syncService != null) { int lastId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM bank_accounts"); var syncData = BuildSyncData(code, an, en, sn, sw, br, acc, ib, cur, cr, eid, def, act); _syncService.TrackInsert("bank_accounts", lastId, syncData); }
                }
                // The form is reset before reloading, so the grid shows the saved values and the
                // form is ready for a new entry.
                ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Contact person and phone are read straight from the text boxes and trimmed, without
        /// quote doubling. The other fields arrive already quote-doubled by the caller.
        /// </summary>
        private object BuildSyncData(string code, string an, string en, string sn, string sw, string br, string acc, string ib, string cur, string cr, string eid, bool def, bool act) =>
            new { code, aname = an, ename = en, short_name = sn, swift_code = sw, branch_name = br, account_no = acc, iban = ib,
                currency_code = cur, commercial_reg = cr, employer_eid = eid, is_default = def, is_active = act,
                contact_person = txtContactPerson.Text?.Trim() ?? "", phone = txtPhone.Text?.Trim() ?? "" };

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Without a selected row the button does nothing.
            if (!(dgMain.SelectedItem is BankAccountRow row)) return;
            // When DeleteGuard refuses, the method returns without any message of its own.
            if (!Helpers.DeleteGuard.CanDelete("bank_accounts", row.code)) return;
            // The Arabic prompt names the bank by bank_name and the English prompt by
            // bank_name_en.
            if (MessageBox.Show(_language == 0 ? $"حذف '{row.bank_name}'؟" : $"Delete '{row.bank_name_en}'?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // The row is deleted by code, while sync is told its Id. The sync call is skipped
                // when no service exists.
                try { DatabaseHelper.ExecuteNonQuery($"DELETE FROM bank_accounts WHERE code={row.code}"); _syncService?.TrackDelete("bank_accounts", row.Id, new { code = row.code });
                    ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true); }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty filtered list, such as after a search with no matches, stops printing
                // with a status message.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // Printing works through App-level fields and arrays, which are reset here before
                // this page fills them.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Width, height and text arrays are cleared so that values left by an earlier
                // report do not leak into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0; for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 8; i++) App.rep_cols_h[i] = 0; for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Headers are taken from the grid columns, so the printout uses the current
                // language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colBankName.Header?.ToString() ?? ""; App.rep_cols[3] = colShortName.Header?.ToString() ?? "";
                App.rep_cols[4] = colSwift.Header?.ToString() ?? ""; App.rep_cols[5] = colAccount.Header?.ToString() ?? ""; App.rep_cols[6] = colCurrency.Header?.ToString() ?? "";
                App.rep_cols[7] = colDefault.Header?.ToString() ?? ""; App.rep_cols[8] = colActive.Header?.ToString() ?? "";
                // Relative widths for the eight printed columns. Columns 9 and up keep the zero
                // width set above.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 1.5; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 4; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 1.5; App.rep_cols_w[8] = 1.5;
                // Arrays get one extra slot: 5 rows give arrays of 6, with the last slot left
                // null.
                int n = _filteredRows.Count + 1;
                // All 26 data arrays are allocated, but the loop below fills only data1 to data8.
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                // Only rows matching the current search are printed, in the grid's order.
                for (int i = 0; i < _filteredRows.Count; i++) { var r = _filteredRows[i]; App.data1[i] = r.code; App.data2[i] = r.bank_name; App.data3[i] = r.short_name; App.data4[i] = r.swift_code; App.data5[i] = r.account_no; App.data6[i] = r.currency; App.data7[i] = r.default_icon; App.data8[i] = r.active_icon; }
                App.ReportName = txtPageTitle.Text;
                // The preview opens modally with the page's current theme.
                var viewer = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                viewer.ApplyTheme(_isDarkMode); viewer.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { ClearForm(); LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new BankAccountsHelpWindow(_language);
            // Setting Owner keeps the help window tied to the window that hosts this page.
            w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog();
        }

        /// <summary>
        /// Minimising only collapses the page. Its data and form state remain for when it is shown
        /// again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the main desktop window the page is closed through CloseCurrentPage.
            // Otherwise it is removed from a ContentControl parent.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// If the toast fails, the error is ignored, and the inline status text and indicator are
        /// still set: green for success, red for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        public void ApplyTheme(bool isDarkMode)
        {
            // The stored mode is reused when the print preview and help windows are themed.
            _isDarkMode = isDarkMode;
            // Brushes are written into this control's own Resources, so only elements using these
            // keys dynamically pick up the change.
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White; Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0"); }
        }
        /// <summary>
        /// Turns a hex colour string into a new solid brush.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Also sets FlowDirection, so switching language mirrors the whole page, not just its
            // text.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "الحسابات البنكية"; txtPageSubtitle.Text = "إدارة البنوك والحسابات البنكية";
                lblGridTitle.Text = "قائمة البنوك"; lblStatTotal.Text = "الإجمالي"; lblStatActive.Text = "نشط"; lblStatInactive.Text = "غير نشط";
                txtFormTitle.Text = "🏦 إضافة بنك جديد"; lblBankName.Text = "اسم البنك بالعربي"; lblBankNameEn.Text = "اسم البنك بالإنجليزي";
                lblShortName.Text = "الاسم المختصر (WPS)"; lblBankCode.Text = "رمز البنك (SWIFT)"; lblBranch.Text = "الفرع";
                lblAccountNo.Text = "رقم الحساب"; lblIBAN.Text = "رقم الآيبان (IBAN)"; lblCurrency.Text = "العملة";
                lblContactPerson.Text = "جهة الاتصال"; lblPhone.Text = "الهاتف"; lblCommercialReg.Text = "رقم السجل التجاري";
                lblEmployerEID.Text = "رقم قيد المنشأة"; lblDefault.Text = "البنك الافتراضي"; lblActive.Text = "نشط";
                txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "جديد"; txtSearch.ToolTip = "بحث بالاسم أو رقم الحساب";
                // These headers are also the printed column titles read by BtnPrint_Click.
                colCode.Header = "الكود"; colBankName.Header = "البنك"; colShortName.Header = "مختصر"; colSwift.Header = "SWIFT";
                colAccount.Header = "الحساب"; colCurrency.Header = "العملة"; colDefault.Header = "افتراضي"; colActive.Header = "نشط";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Bank Accounts"; txtPageSubtitle.Text = "Manage banks and bank accounts";
                lblGridTitle.Text = "Banks List"; lblStatTotal.Text = "Total"; lblStatActive.Text = "Active"; lblStatInactive.Text = "Inactive";
                txtFormTitle.Text = "🏦 Add New Bank"; lblBankName.Text = "Bank Name (Arabic)"; lblBankNameEn.Text = "Bank Name (English)";
                lblShortName.Text = "Short Name (WPS)"; lblBankCode.Text = "SWIFT Code"; lblBranch.Text = "Branch";
                lblAccountNo.Text = "Account Number"; lblIBAN.Text = "IBAN Number"; lblCurrency.Text = "Currency";
                lblContactPerson.Text = "Contact Person"; lblPhone.Text = "Phone"; lblCommercialReg.Text = "Commercial Register No.";
                lblEmployerEID.Text = "Employer EID"; lblDefault.Text = "Default Bank"; lblActive.Text = "Active";
                txtSaveBtn.Text = "Save"; txtClearBtn.Text = "New"; txtSearch.ToolTip = "Search by name or account";
                colCode.Header = "Code"; colBankName.Header = "Bank"; colShortName.Header = "Short"; colSwift.Header = "SWIFT";
                colAccount.Header = "Account"; colCurrency.Header = "Currency"; colDefault.Header = "Default"; colActive.Header = "Active";
                txtStatus.Text = "Ready";
            }
        }
    }
}

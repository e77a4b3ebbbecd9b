/*
 * Lists tax bracket rows from the tax_tables table, filters them with a search box, and edits them
 * through a side form that writes SQL insert, update and delete statements. LoadData fills
 * _allRows, and ApplySearch then builds _filteredRows, which feeds both the grid and the print
 * report. Selecting a grid row copies it into the form and sets _editId and _editCode; these
 * decide whether Save inserts or updates, and which row an update targets. Each successful save or
 * delete runs ClearForm and then LoadData, so the form returns to add mode and the grid is
 * reloaded. When a connection string exists, writes are also reported to a SyncService.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll1
{
    public partial class TaxTablesPage : UserControl, IThemeable
    { 
        /// <summary>
        /// An _editId of zero means the form is in add mode, and a positive value taken from a
        /// selected row makes Save update. A _language of 0 selects Arabic text; any other value
        /// selects English.
        /// </summary>
        private int _language, _editId;
        private bool _isDarkMode;
        /// <summary>
        /// Holds the code of the selected row as it was loaded. The UPDATE matches on this value
        /// rather than on the code text box, so editing the box does not change which rows are
        /// targeted.
        /// </summary>
        private string _editCode = "";
        /// <summary>
        /// Holds every row from the last load. _filteredRows is the searched subset that the grid
        /// shows and the print report reads.
        /// </summary>
        private List<TaxTableRow> _allRows = new();
        private List<TaxTableRow> _filteredRows = new();
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws, so each sync call checks
        /// for null before using it.
        /// </summary>
        private SyncService _syncService;

        public TaxTablesPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is denied, the constructor returns before loading language, theme and
            // data, so the page keeps its XAML defaults.
            if (!PermissionGate.RequireAccess(this, "payroll", true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "payroll");
            // A failure to create the sync service is ignored, so the page still loads and saves
            // without syncing.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage runs before LoadData, so headers and labels are in place when the
            // status text is first set.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
        }

        #region Data
        private void LoadData()
        {
            try
            {
                // Sorting puts the newest tax year first and orders each year's brackets by their
                // lower bound.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT Id, code, aname, ename, from_amount, to_amount, 
                        tax_rate, fixed_amount, tax_year, is_active
                    FROM tax_tables   
                    ORDER BY tax_year DESC, from_amount");

                _allRows = new List<TaxTableRow>();
                foreach (DataRow r in dt.Rows)
                {
                    // A NULL is_active counts as inactive.
                    bool isActive = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]);
                    // Null numeric columns become 0 and a null tax_year becomes the current year.
                    // active_icon is derived here because both the grid and the print report show
                    // it.
                    _allRows.Add(new TaxTableRow
                    {
                        Id = Convert.ToInt32(r["Id"]), 
                        code = r["code"]?.ToString() ?? "",
                        aname = r["aname"]?.ToString() ?? "", 
                        ename = r["ename"]?.ToString() ?? "",
                        from_amount = r["from_amount"] != DBNull.Value ? Convert.ToDecimal(r["from_amount"]) : 0,
                        to_amount = r["to_amount"] != DBNull.Value ? Convert.ToDecimal(r["to_amount"]) : 0,
                        tax_rate = r["tax_rate"] != DBNull.Value ? Convert.ToDecimal(r["tax_rate"]) : 0,
                        fixed_amount = r["fixed_amount"] != DBNull.Value ? Convert.ToDecimal(r["fixed_amount"]) : 0,
                        tax_year = r["tax_year"] != DBNull.Value ? Convert.ToInt32(r["tax_year"]) : DateTime.Now.Year,
                        is_active = isActive, 
                        active_icon = isActive ? "✅" : "⬜"
                    });
                }
                // The stats count all loaded rows, not just the filtered ones. Calling ApplySearch
                // re-applies the current search text after a reload.
                UpdateStats(); 
                ApplySearch();
                UpdateStatus(_language == 0 ? $"{_allRows.Count} شريحة" : $"{_allRows.Count} tax brackets", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Takes the largest code cast to an integer and adds one: codes 1, 2 and 7 give 8. An
        /// empty table gives 1 through ISNULL. Any query error, including a code that SQL cannot
        /// cast to INT, also returns 1.
        /// </summary>
        private int GetNextCode()
        {
            try { return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM tax_tables"); }
            catch { return 1; }
        }

        /// <summary>
        /// Normalises the text before parsing it. The Arabic separator ٫ becomes '.', and each
        /// Unicode decimal digit becomes its ASCII digit, so "١٢٫٥" parses as 12.5. The
        /// invariant-culture parse allows a point, a leading sign and surrounding spaces; if it
        /// fails, a current-culture parse is tried. When both fail, value is 0.
        /// </summary>
        private static bool TryParseAmount(string text, out decimal value)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in text ?? "")
                sb.Append(c == '٫' ? '.' : (char.IsDigit(c) ? (char)('0' + (int)char.GetNumericValue(c)) : c));
            string s = sb.ToString();
            return decimal.TryParse(s, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out value)
                || decimal.TryParse(s, out value);
        }

        /// <summary>
        /// Writes the total twice (to the stat card and to the count label), then the active and
        /// inactive counts, which always add up to the total.
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString(); 
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatActive.Text = _allRows.Count(r => r.is_active).ToString(); 
            txtStatInactive.Text = _allRows.Count(r => !r.is_active).ToString();
        }
        #endregion

        #region Search
        /// <summary>
        /// Names are compared in lower case. Code and year are matched as raw substrings, so "202"
        /// matches the year 2024 and code "12" matches "120". An empty search copies every row.
        /// </summary>
        private void ApplySearch()
        {
            string s = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = string.IsNullOrEmpty(s) ? _allRows.ToList()
                : _allRows.Where(r =>
                    (r.aname ?? "").ToLower().Contains(s) || (r.ename ?? "").ToLower().Contains(s) ||
                    (r.code ?? "").Contains(s) || r.tax_year.ToString().Contains(s)).ToList();
            // A new list is assigned each time, so the grid rebuilds from the current filter.
            dgMain.ItemsSource = _filteredRows;
        }
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplySearch();
        #endregion

        #region CRUD
        /// <summary>
        /// Zero amounts appear as empty boxes. On save, an empty box parses back to 0, so a stored
        /// 0 round-trips unchanged.
        /// </summary>
        private void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgMain.SelectedItem is TaxTableRow row)
            {
                _editId = row.Id; 
                _editCode = row.code;
                txtCode.Text = row.code; 
                txtAName.Text = row.aname; 
                txtEName.Text = row.ename;
                txtFromAmount.Text = row.from_amount > 0 ? row.from_amount.ToString() : "";
                txtToAmount.Text = row.to_amount > 0 ? row.to_amount.ToString() : "";
                txtTaxRate.Text = row.tax_rate > 0 ? row.tax_rate.ToString() : "";
                txtFixedAmount.Text = row.fixed_amount > 0 ? row.fixed_amount.ToString() : "";
                txtTaxYear.Text = row.tax_year.ToString();
                chkActive.IsChecked = row.is_active;
                txtFormTitle.Text = _language == 0 ? "🧾 تعديل الشريحة" : "🧾 Edit Tax Bracket";
                txtSaveBtn.Text = _language == 0 ? "تحديث" : "Update";
            }
        }

        /// <summary>
        /// Returns the form to add mode. Setting SelectedItem to null raises SelectionChanged, but
        /// with no row selected the handler leaves the cleared fields alone.
        /// </summary>
        private void ClearForm()
        {
            _editId = 0; 
            _editCode = "";
            txtCode.Text = ""; 
            txtAName.Text = ""; 
            txtEName.Text = ""; 
            txtFromAmount.Text = "";
            txtToAmount.Text = ""; 
            txtTaxRate.Text = ""; 
            txtFixedAmount.Text = "";
            txtTaxYear.Text = DateTime.Now.Year.ToString(); 
            chkActive.IsChecked = true;
            dgMain.SelectedItem = null;
            txtFormTitle.Text = _language == 0 ? "🧾 إضافة شريحة ضريبية" : "🧾 Add Tax Bracket";
            txtSaveBtn.Text = _language == 0 ? "حفظ" : "Save";
        }

        /// <summary>
        /// The permission checked depends on the mode: edit when a row is loaded, add otherwise.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            if (_editId > 0 ? !PermissionGate.CanEdit("payroll") : !PermissionGate.CanAdd("payroll"))
            {
                Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            try
            {
                // Single quotes are doubled because the names go straight into N'...' SQL
                // literals, so O'Neil is stored as written.
                string an = txtAName.Text?.Trim().Replace("'", "''") ?? "";
                string en = txtEName.Text?.Trim().Replace("'", "''") ?? "";
                // Only one of the two names is required; the save stops only when both are empty.
                if (string.IsNullOrEmpty(an) && string.IsNullOrEmpty(en))
                { UpdateStatus(_language == 0 ? "أدخل الاسم" : "Enter name", false); return; }
                
                // An update keeps the code typed in the form. An insert ignores the code box and
                // takes the next number at save time.
                string code = _editId > 0 ? txtCode.Text : GetNextCode().ToString();
                string codeSql = (code ?? "").Replace("'", "''");
                // Text that cannot be parsed leaves the amount at 0, so the save goes ahead with
                // zero rather than stopping.
                TryParseAmount(txtFromAmount.Text, out decimal fromA);
                TryParseAmount(txtToAmount.Text, out decimal toA);
                TryParseAmount(txtTaxRate.Text, out decimal rate);
                TryParseAmount(txtFixedAmount.Text, out decimal fixA);
                // An empty or unparseable year gives 0, which is then replaced by the current
                // year.
                int.TryParse(txtTaxYear.Text, out int year);
                if (year == 0) year = DateTime.Now.Year;
                bool active = chkActive.IsChecked == true;

                if (_editId > 0)
                {
                    // Decimals are formatted with the invariant culture so the SQL literal always
                    // uses '.', whatever the user's locale. For example, 12.5 is written as 12.5
                    // and never as 12,5.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE tax_tables SET code=N'{codeSql}', aname=N'{an}', ename=N'{en}',
                            from_amount={fromA.ToString(CultureInfo.InvariantCulture)}, to_amount={toA.ToString(CultureInfo.InvariantCulture)}, tax_rate={rate.ToString(CultureInfo.InvariantCulture)}, fixed_amount={fixA.ToString(CultureInfo.InvariantCulture)},
                            tax_year={year}, is_active={(active ? 1 : 0)},
                            modified_by={App.UserCode}, modified_date=GETDATE(),
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}' WHERE code='{(_editCode ?? "").Replace("'", "''")}'");
                    
                    if (_syncService != null)
                    {
                        var syncData = BuildSyncData(code, an, en, fromA, toA, rate, fixA, year, active);
                        // The same object is passed as both the old and the new values.
                        _syncService.TrackUpdate("tax_tables", _editId, syncData, syncData);
                    }
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO tax_tables(code, aname, ename, from_amount, to_amount, tax_rate, fixed_amount,
                            tax_year, is_active, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES(N'{codeSql}', N'{an}', N'{en}', {fromA.ToString(CultureInfo.InvariantCulture)}, {toA.ToString(CultureInfo.InvariantCulture)}, {rate.ToString(CultureInfo.InvariantCulture)}, {fixA.ToString(CultureInfo.InvariantCulture)},
                            {year}, {(active ? 1 : 0)}, {App.CompanyId},
                            {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    
                    if (_syncService != null)
                    {
                        // The new row's Id is read as the table's largest Id after the insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM tax_tables");
                        _syncService.TrackInsert("tax_tables", newId, 
                            BuildSyncData(code, an, en, fromA, toA, rate, fixA, year, active));
                    }
                }
                // ClearForm runs before LoadData so the grid reloads with nothing selected. The
                // "Saved" message then replaces the row count that LoadData showed.
                ClearForm(); LoadData();
                UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds an anonymous object, typed dynamic, whose property names are the fields sent to
        /// the sync service.
        /// </summary>
        private dynamic BuildSyncData(string code, string an, string en, decimal fa, decimal ta, decimal rate, decimal fix, int yr, bool act)
        {
            return new { taxCode = code, arabicName = an, englishName = en, fromAmount = fa, 
                         toAmount = ta, taxRate = rate, fixedAmount = fix, taxYear = yr, isActive = act };
        }

        /// <summary>
        /// The prompt shows the Arabic name in Arabic mode and the English name otherwise. Like the
        /// update, the delete matches on code, so every row with that code is removed.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (!(dgMain.SelectedItem is TaxTableRow row)) return;
            if (MessageBox.Show(_language == 0 ? $"حذف '{row.aname}'؟" : $"Delete '{row.ename}'?", "",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM tax_tables WHERE code='{(row.code ?? "").Replace("'", "''")}'");
                // Only the Id and code are passed to the sync service for a delete.
                _syncService?.TrackDelete("tax_tables", row.Id, new { code = row.code });
                ClearForm(); LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the shared App report buffers from _filteredRows and opens a modal print preview,
        /// so only the rows matching the current search are printed.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty list stops here, before any App report state is changed.
                if (_filteredRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                
                // Resets widths, headers and layout values that a previous report may have left in
                // the shared App arrays.
                for (int cc = 1; cc <= 9; cc++) App.rep_cols_w[cc] = 0;
                for (int cc = 0; cc <= 20; cc++) { App.ssrep_cols_w[cc] = 0; App.ssrep_cols_h[cc] = -30; App.srep_cols[cc] = ""; }
                for (int cc = 0; cc <= 2; cc++) { App.rep_cols_l[cc] = 0; App.rep_cols_wl[cc] = 0; App.rep_cols_l2[cc] = 0; App.rep_cols_wl2[cc] = 0; }
                for (int cc = 1; cc <= 6; cc++) App.rep_cols_h[cc] = 0;

                int cc2 = 9;
                // Report columns 1 to 8 take the grid headers in the current language, so
                // ApplyLanguage must have run first.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colAName.Header?.ToString() ?? "";
                App.rep_cols[3] = colFrom.Header?.ToString() ?? "";
                App.rep_cols[4] = colTo.Header?.ToString() ?? "";
                App.rep_cols[5] = colRate.Header?.ToString() ?? "";
                App.rep_cols[6] = colFixed.Header?.ToString() ?? "";
                App.rep_cols[7] = colYear.Header?.ToString() ?? "";
                App.rep_cols[8] = colActive.Header?.ToString() ?? "";
                // These widths are relative: the Arabic name gets the widest column at 5 and the
                // active flag the narrowest at 1.25.
                App.rep_cols_w[1] = 1.5; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2.25;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 1.25;
                // Starting at cc2 (9), every later column up to 26 gets zero width, so only the
                // eight filled columns are visible.
                for (int cc = cc2; cc <= 26; cc++) { App.rep_cols_h[cc] = -10; App.rep_cols_w[cc] = 0; }

                // Every data array is reallocated at the row count plus one, so rows from an
                // earlier report cannot remain in them.
                int rc = _filteredRows.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc];
                App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
                App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc];
                App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
                App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc];
                App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
                App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
                App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];

                for (int r = 0; r < _filteredRows.Count; r++)
                {
                    var row = _filteredRows[r];
                    App.data1[r] = row.code;
                    App.data2[r] = row.aname;
                    // N0 rounds and adds current-culture group separators: 1500.75 prints as
                    // "1,501". The rate uses N2, so 12.5 prints as "12.50".
                    App.data3[r] = row.from_amount.ToString("N0");
                    App.data4[r] = row.to_amount.ToString("N0");
                    App.data5[r] = row.tax_rate.ToString("N2");
                    App.data6[r] = row.fixed_amount.ToString("N0");
                    App.data7[r] = row.tax_year.ToString();
                    App.data8[r] = row.active_icon;
                }

                App.ReportName = txtPageTitle.Text;

                var previewWindow = new PrintPreviewWindow(
                    "Store_code",
                    txtPageTitle.Text
                );
                previewWindow.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview closes, so the status message is set
                // afterwards.
                previewWindow.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        /// <summary>
        /// Clearing before reloading drops the selection and any unsaved edits in the form.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { ClearForm(); LoadData(); }
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new TaxTablesHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }
        /// <summary>
        /// Minimising only collapses the page; it stays in memory with its state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside a desktop window, the page asks that window to close it. Otherwise it detaches
        /// itself by clearing its ContentControl parent's content.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        { var d = Window.GetWindow(this) as desktop; if (d != null) d.CloseCurrentPage(); else if (Parent is ContentControl dh) dh.Content = null; }
        /// <summary>
        /// A failure to show the toast is ignored, so the status text and indicator colour are
        /// always updated. Green means success and red means failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }
        #endregion

        /// <summary>
        /// Allows a single decimal separator, either '.' or '٫', counting both. Any other character
        /// must pass char.IsDigit, which also accepts non-ASCII digits that TryParseAmount later
        /// converts. A minus sign cannot be typed.
        /// </summary>
        private void DecimalOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox tb)
            {
                if (e.Text == "." || e.Text == "٫")
                {
                    e.Handled = tb.Text.Contains('.') || tb.Text.Contains('٫');
                    return;
                }
                e.Handled = !char.IsDigit(e.Text[0]);
            }
        }
        private void IntegerOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Checks only the first character of the text being entered.
            e.Handled = !char.IsDigit(e.Text[0]);
        }
        /// <summary>
        /// Cancels a paste of non-text data. A text paste is cancelled unless the whole string
        /// parses as a decimal in the current culture.
        /// </summary>
        private void NumericPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                if (!decimal.TryParse((string)e.DataObject.GetData(typeof(string)), out _))
                    e.CancelCommand();
            }
            else e.CancelCommand();
        }

        #region Theme
        /// <summary>
        /// Stores the mode and swaps the grid background and the page-level brush resources between
        /// the dark and light palettes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }
        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush each time it is called.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        #endregion

        #region Language
        /// <summary>
        /// Arabic mode sets right-to-left flow for the whole page. The column headers set here are
        /// also the headers of the printed report.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "جداول الضرائب"; txtPageSubtitle.Text = "إدارة شرائح وجداول الضرائب";
                lblGridTitle.Text = "قائمة الشرائح";
                lblStatTotal.Text = "الإجمالي"; lblStatActive.Text = "نشط"; lblStatInactive.Text = "غير نشط";
                txtFormTitle.Text = "🧾 إضافة شريحة ضريبية"; lblAName.Text = "الاسم بالعربي"; lblEName.Text = "الاسم بالإنجليزي";
                lblFromAmount.Text = "من مبلغ"; lblToAmount.Text = "إلى مبلغ"; lblTaxRate.Text = "نسبة الضريبة %";
                lblFixedAmount.Text = "مبلغ ثابت"; lblTaxYear.Text = "السنة الضريبية"; lblActive.Text = "نشط";
                txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "جديد"; txtSearch.ToolTip = "بحث";
                colCode.Header = "الكود"; colAName.Header = "عربي"; colFrom.Header = "من";
                colTo.Header = "إلى"; colRate.Header = "النسبة%"; colFixed.Header = "ثابت";
                colYear.Header = "السنة"; colActive.Header = "نشط";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Tax Tables"; txtPageSubtitle.Text = "Manage tax brackets and tables";
                lblGridTitle.Text = "Brackets List";
                lblStatTotal.Text = "Total"; lblStatActive.Text = "Active"; lblStatInactive.Text = "Inactive";
                txtFormTitle.Text = "🧾 Add Tax Bracket"; lblAName.Text = "Arabic Name"; lblEName.Text = "English Name";
                lblFromAmount.Text = "From Amount"; lblToAmount.Text = "To Amount"; lblTaxRate.Text = "Tax Rate %";
                lblFixedAmount.Text = "Fixed Amount"; lblTaxYear.Text = "Tax Year"; lblActive.Text = "Active";
                txtSaveBtn.Text = "Save"; txtClearBtn.Text = "New"; txtSearch.ToolTip = "Search";
                colCode.Header = "Code"; colAName.Header = "Arabic"; colFrom.Header = "From";
                colTo.Header = "To"; colRate.Header = "Rate%"; colFixed.Header = "Fixed";
                colYear.Header = "Year"; colActive.Header = "Active";
                txtStatus.Text = "Ready";
            }
        }
        #endregion
    }
}

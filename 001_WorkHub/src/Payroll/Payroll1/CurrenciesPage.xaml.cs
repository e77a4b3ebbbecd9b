/*
 * Runs a currency maintenance page. The constructor checks payroll access, sets up optional sync
 * tracking, applies language and theme, then loads every row of the currencies table into
 * _allRows. LoadData rebuilds that list, refreshes the counters and hands a filtered copy to the
 * grid through ApplySearch. Selecting a grid row copies it into the form and switches the form to
 * edit mode, keyed by the row's currency code. Save, delete and print all work from this shared
 * state, and save and delete end with ClearForm then LoadData so that form, grid and counters
 * match the table again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Tools;
using Work_Hub.Data;
using Work_Hub.Windows;
using Work_Hub.Interfaces;

namespace Work_Hub.Payroll.Payroll1
{
    public partial class CurrenciesPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic text with a right-to-left layout, and any other value
        /// selects English; it is read once from App.Language and not changed afterwards.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Zero means the form is adding a new currency; a positive value is the Id of the selected
        /// row, and it makes BtnSave_Click check edit permission and run UPDATE instead of INSERT.
        /// </summary>
        private int _editId = 0;
        /// <summary>
        /// The code the selected row had when it was loaded; the UPDATE and its WHERE clause match
        /// on this value rather than on _editId.
        /// </summary>
        private string _editCurrencyCode = "";
        /// <summary>
        /// Stays null when there is no connection string or construction throws, and every tracking
        /// call below is then skipped.
        /// </summary>
        private Services.SyncService? _syncService;
        /// <summary>
        /// The full list from the last LoadData; _filteredRows is the searched subset that the grid
        /// shows and BtnPrint_Click prints.
        /// </summary>
        private List<CurrencyRow> _allRows = new();
        private List<CurrencyRow> _filteredRows = new();

        public CurrenciesPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor returns here, so no language, theme or data
            // is applied.
            if (!Services.PermissionGate.RequireAccess(this, "payroll")) return;
            // Button permissions are applied on Loaded, after the buttons exist in the visual
            // tree.
            Loaded += (_, _) => Services.PermissionGate.ApplyToButtons(this, "payroll");

            // A failure to create the sync service is swallowed, so the page still reads and
            // writes the table, just without tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns!);
            }
            catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        #region Data

        private void LoadData()
        {
            try
            {
                // The default currency sorts first, then the rest by Id.
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT Id, currency_code, aname, ename, symbol, 
                    exchange_rate, decimal_places, is_default, is_active
                    FROM currencies   ORDER BY is_default DESC, Id");

                _allRows = new List<CurrencyRow>();
                foreach (DataRow r in dt.Rows)
                {
                    // NULL flag columns read as false; further down, a NULL exchange_rate becomes
                    // 1 and a NULL decimal_places becomes 2, the same values ClearForm puts in an
                    // empty form.
                    bool isActive = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]);
                    bool isDefault = r["is_default"] != DBNull.Value && Convert.ToBoolean(r["is_default"]);
                    _allRows.Add(new CurrencyRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        currency_code = r["currency_code"]?.ToString() ?? "",
                        aname = r["aname"]?.ToString() ?? "",
                        ename = r["ename"]?.ToString() ?? "",
                        symbol = r["symbol"]?.ToString() ?? "",
                        exchange_rate = r["exchange_rate"] != DBNull.Value ? Convert.ToDecimal(r["exchange_rate"]) : 1m,
                        decimal_places = r["decimal_places"] != DBNull.Value ? Convert.ToInt32(r["decimal_places"]) : 2,
                        is_default = isDefault,
                        default_icon = isDefault ? "⭐" : "⬜",
                        is_active = isActive,
                        active_icon = isActive ? "✅" : "⬜",
                    });
                }

                // The counters count _allRows, so the totals ignore the search text.
                UpdateStats();
                // The current search text is applied again, so a reload keeps the user's filter.
                ApplySearch();
                UpdateStatus(_language == 0 ? $"{_allRows.Count} عملة" : $"{_allRows.Count} currencies", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatActive.Text = _allRows.Count(r => r.is_active).ToString();
            txtStatInactive.Text = _allRows.Count(r => !r.is_active).ToString();
        }

        private void ApplySearch()
        {
            // Names and code are compared in lower case, but the symbol is compared as typed. For
            // example, the term "us" matches code "USD" because the code is lowered to "usd".
            var term = txtSearch.Text?.Trim().ToLower() ?? "";
            // An empty term gives a copy of the full list, so the grid never holds _allRows
            // itself.
            _filteredRows = string.IsNullOrEmpty(term) ? _allRows.ToList() :
                _allRows.Where(r => (r.aname ?? "").ToLower().Contains(term) || (r.ename ?? "").ToLower().Contains(term) || (r.currency_code ?? "").ToLower().Contains(term) || (r.symbol ?? "").Contains(term)).ToList();
            // Each call assigns a new list object, which makes the grid rebind.
            dgMain.ItemsSource = _filteredRows;
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplySearch();

        private void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A null selection, such as the one ClearForm sets, returns here and leaves the form
            // as it is.
            if (dgMain.SelectedItem is not CurrencyRow row) return;
            _editId = row.Id;
            _editCurrencyCode = row.currency_code;

            txtCurrencyCode.Text = row.currency_code;
            // The code is locked while editing, because the UPDATE keys on the stored code;
            // ClearForm unlocks it.
            txtCurrencyCode.IsReadOnly = true;
            txtAName.Text = row.aname;
            txtEName.Text = row.ename;
            txtSymbol.Text = row.symbol;
            // Invariant culture writes '.' as the separator, which BtnSave_Click parses back with
            // invariant culture.
            txtExchangeRate.Text = row.exchange_rate.ToString(CultureInfo.InvariantCulture);
            txtDecimalPlaces.Text = row.decimal_places.ToString();
            chkDefault.IsChecked = row.is_default;
            chkActive.IsChecked = row.is_active;
            txtFormTitle.Text = _language == 0 ? "💱 تعديل العملة" : "💱 Edit Currency";
            txtSaveBtn.Text = _language == 0 ? "تحديث" : "Update";
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Returns the form to add mode with default values; clearing the grid selection raises
        /// SelectionChanged, which exits early on null, so these values stay.
        /// </summary>
        private void ClearForm()
        {
            _editId = 0;
            _editCurrencyCode = "";
            txtCurrencyCode.Text = "";
            txtAName.Text = "";
            txtEName.Text = "";
            txtCurrencyCode.IsReadOnly = false;
            txtSymbol.Text = "";
            txtExchangeRate.Text = "1.00";
            txtDecimalPlaces.Text = "2";
            chkDefault.IsChecked = false;
            chkActive.IsChecked = true;
            dgMain.SelectedItem = null;
            txtFormTitle.Text = _language == 0 ? "💱 إضافة عملة جديدة" : "💱 Add New Currency";
            txtSaveBtn.Text = _language == 0 ? "حفظ" : "Save";
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Existing rows need edit permission and new rows need add permission; if refused, a
            // message is shown and nothing is written.
            if (_editId > 0 ? !Services.PermissionGate.CanEdit("payroll") : !Services.PermissionGate.CanAdd("payroll"))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }


            try
            {
                // The code is upper-cased, so "usd" is stored as "USD"; single quotes are doubled
                // because each value is placed inside an N'...' SQL literal.
                string code = txtCurrencyCode.Text?.Trim().ToUpper().Replace("'", "''") ?? "";
                string an = txtAName.Text?.Trim().Replace("'", "''") ?? "";
                string en = txtEName.Text?.Trim().Replace("'", "''") ?? "";

                if (string.IsNullOrEmpty(code)) { UpdateStatus(_language == 0 ? "أدخل رمز العملة" : "Enter currency code", false); return; }
                // One name is enough; only both empty is rejected.
                if (string.IsNullOrEmpty(an) && string.IsNullOrEmpty(en)) { UpdateStatus(_language == 0 ? "أدخل الاسم" : "Enter name", false); return; }

                string symbol = txtSymbol.Text?.Trim().Replace("'", "''") ?? "";
                // The Arabic decimal separator is turned into '.', so "3٫75" parses as 3.75. A
                // failed parse leaves rate at 0, which the next line turns into 1, so "abc" is
                // saved as 1.
                decimal.TryParse((txtExchangeRate.Text ?? "").Replace('٫', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal rate);
                if (rate == 0) rate = 1;
                // Text that is not an integer falls back to 2 decimal places.
                bool decOk = int.TryParse(txtDecimalPlaces.Text, out int decimals);
                if (!decOk) decimals = 2;
                bool def = chkDefault.IsChecked ?? false;
                // An unchecked or indeterminate box counts as false.
                bool act = chkActive.IsChecked ?? false;

                // إلغاء default من العملات الأخرى
                if (def)
                {
                    // جلب العملات الحالية قبل التحديث
                    var oldDefaults = DatabaseHelper.ExecuteQuery(
                        $"SELECT currency_code FROM currencies WHERE is_default=1 AND currency_code<>N'{code}'");
                    // Every row whose code differs from the one being saved loses its default
                    // flag. The former defaults are queried before this update so their codes are
                    // still known for tracking.
                    DatabaseHelper.ExecuteNonQuery($"UPDATE currencies SET is_default=0 WHERE currency_code<>N'{code}'");
                    if (_syncService != null)
                    {
                        // Each former default is tracked as an update with Id 0, carrying only its
                        // code and the cleared flag, and the same object is passed as both
                        // argument values.
                        foreach (System.Data.DataRow dr in oldDefaults.Rows)
                        {
                            var oldCode = dr["currency_code"]?.ToString() ?? "";
                            var oldData = new { currency_code = oldCode, is_default = false };
                            _syncService.TrackUpdate("currencies", 0, oldData, oldData);
                        }
                    }
                }

                if (_editId > 0)
                {
                    // The WHERE clause uses the code stored at selection time; the current user is
                    // written to both modified_by and Iding.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE currencies SET currency_code=N'{code}', aname=N'{an}', ename=N'{en}',
                        symbol=N'{symbol}', exchange_rate={rate.ToString(CultureInfo.InvariantCulture)}, decimal_places={decimals},
                        is_default={(def ? 1 : 0)}, is_active={(act ? 1 : 0)},
                        modified_by={App.UserCode}, modified_date=GETDATE(),
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}' WHERE currency_code='{_editCurrencyCode.Replace("'", "''")}'");
                    if (_syncService != null)
                    {
                        var syncData = BuildSyncData(code, an, en, symbol, rate, decimals, def, act);
                        // The same object is passed as both argument values.
                        _syncService.TrackUpdate("currencies", _editId, syncData, syncData);
                    }
                }
                else
                {
                    // The new row is stamped with the company, the creating user, the time and the
                    // machine name.
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO currencies(currency_code, aname, ename, symbol, exchange_rate,
                        decimal_places, is_default, is_active, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES(N'{code}', N'{an}', N'{en}', N'{symbol}', {rate.ToString(CultureInfo.InvariantCulture)}, {decimals},
                        {(def ? 1 : 0)}, {(act ? 1 : 0)}, {App.CompanyId},
                        {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        // The Id sent to tracking is the largest Id in the table, read after the
                        // insert.
                        var newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM currencies");
                        var syncData = BuildSyncData(code, an, en, symbol, rate, decimals, def, act);
                        _syncService.TrackInsert("currencies", newId, syncData);
                    }
                }

                // The form goes back to add mode before the reload, so the grid shows the saved
                // row with nothing selected.
                ClearForm(); LoadData();
                // This message replaces the row-count status that LoadData has just written.
                UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds an anonymous object whose property names match the table columns, for the sync
        /// service's insert and update calls.
        /// </summary>
        private object BuildSyncData(string cc, string an, string en, string sym, decimal rate, int dec, bool def, bool act)
            => new
            {
                currency_code = cc,
                aname = an,
                ename = en,
                symbol = sym,
                exchange_rate = rate,
                decimal_places = dec,
                is_default = def,
                is_active = act
            };

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is not CurrencyRow row) return;
            // The default row cannot be deleted; saving another currency as default clears this
            // one's flag first.
            if (row.is_default) { UpdateStatus(_language == 0 ? "لا يمكن حذف العملة الافتراضية" : "Cannot delete default currency", false); return; }
            // DeleteGuard decides from the currency code and returns false to stop the delete
            // without a status message here.
            if (!Helpers.DeleteGuard.CanDelete("currencies", row.currency_code)) return;
            // The confirmation shows the Arabic or English name to match the page language.
            if (MessageBox.Show(_language == 0 ? $"حذف '{row.aname}'؟" : $"Delete '{row.ename}'?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                // The row is deleted by currency code, while tracking below reports its Id
                // together with that code.
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM currencies WHERE currency_code='{row.currency_code.Replace("'", "''")}'");
                _syncService?.TrackDelete("currencies", row.Id, new { currency_code = row.currency_code });
                ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing uses _filteredRows, so the report shows exactly what the grid shows; an
                // empty list stops before any report state is changed.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The report is handed over through static App fields that PrintPreviewWindow
                // reads, so every field must be set before the window opens.
                App.doc_orin = "1";

                // العناوين الرئيسية
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // تصفير كل الأعمدة
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                // Clears the width, height and caption slots of the other report tables before
                // this report fills its own.
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Seven columns fill slots 1 to 7, so the reset loop after the widths starts at
                // slot 8 and clears slots 8 to 26. Captions come from the grid headers, which
                // ApplyLanguage has already translated.
                int colCount = 8;

                // أسماء الأعمدة
                App.rep_cols[1] = colCurrCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colAName.Header?.ToString() ?? "";
                App.rep_cols[3] = colEName.Header?.ToString() ?? "";
                App.rep_cols[4] = colSymbol.Header?.ToString() ?? "";
                App.rep_cols[5] = colRate.Header?.ToString() ?? "";
                App.rep_cols[6] = colDefault.Header?.ToString() ?? "";
                App.rep_cols[7] = colActive.Header?.ToString() ?? "";

                // عرض الأعمدة
                App.rep_cols_w[1] = 2.0;   // Code
                App.rep_cols_w[2] = 5.0;   // Arabic
                App.rep_cols_w[3] = 5.0;   // English
                App.rep_cols_w[4] = 2.0;   // Symbol
                App.rep_cols_w[5] = 2.5;   // Rate
                App.rep_cols_w[6] = 2.0;   // Default
                App.rep_cols_w[7] = 1.5;   // Active

                // تصفير باقي الأعمدة
                for (int i = colCount; i <= 26; i++) { App.rep_cols_h[i] = -10.0; App.rep_cols_w[i] = 0; }

                // One element larger than the number of printed rows; for 5 rows each array gets 6
                // elements, and the last one stays null. The 26 data, 14 signature and 14 last-row
                // arrays are all given this size.
                int rowCount = _filteredRows.Count + 1;

                // تهيئة مصفوفات البيانات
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

                // Colour arrays are created with default entries and are not filled here.
                App.data_back_color = new System.Drawing.Color[rowCount];
                App.data_Fore_color = new System.Drawing.Color[rowCount];

                // تعبئة البيانات
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    // Only data1 to data7 are filled; the rate is formatted with the current
                    // culture here, unlike the invariant format used in the form.
                    var row = _filteredRows[i];
                    App.data1[i] = row.currency_code;
                    App.data2[i] = row.aname;
                    App.data3[i] = row.ename;
                    App.data4[i] = row.symbol;
                    App.data5[i] = row.exchange_rate.ToString();
                    App.data6[i] = row.default_icon;
                    App.data7[i] = row.active_icon;
                }

                // تفعيل معاينة الطباعة
                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes, and only then is the status set.
                var pv = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode);
                pv.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();

        /// <summary>
        /// Refresh drops any unsaved form edits before reloading.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { ClearForm(); LoadData(); }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var h = new CurrenciesHelpWindow(_language);
            h.ApplyTheme(_isDarkMode);
            // The window that hosts this page becomes the dialog's owner.
            h.Owner = Window.GetWindow(this);
            h.ShowDialog();
        }

        /// <summary>
        /// Minimizing only hides the control, so its form contents and loaded rows stay as they
        /// are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Hidden;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page is closed through that window; otherwise the host
            // ContentControl's content is set to null.
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored, so the status text and the green or red indicator still
            // update.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Allows digits and a single decimal separator, either '.' or '٫'; a second separator of
        /// either kind is rejected. For example, after "3.5", typing '٫' is blocked.
        /// </summary>
        private void DecimalOnly_PreviewTextInput(object sender, TextCompositionEventArgs e) { if (sender is not TextBox tb) return; if (e.Text == "." || e.Text == "٫") { e.Handled = tb.Text.Contains('.') || tb.Text.Contains('٫'); return; } e.Handled = !char.IsDigit(e.Text[0]); }

        /// <summary>
        /// Only digits pass, so minus signs and separators cannot be typed.
        /// </summary>
        private void IntegerOnly_PreviewTextInput(object sender, TextCompositionEventArgs e) => e.Handled = !char.IsDigit(e.Text[0]);

        /// <summary>
        /// A paste goes through only if the whole text parses as a decimal in the current culture;
        /// pastes that are not text are cancelled.
        /// </summary>
        private void NumericPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                if (!decimal.TryParse(text, out _)) e.CancelCommand();
            }
            else e.CancelCommand();
        }

        #endregion

        #region Theme

        /// <summary>
        /// The mode is stored so that the help window and print preview opened later use the same
        /// theme; only page-level resource brushes and the main grid background change.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses the hex string and returns a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        #endregion

        /// <summary>
        /// Sets every label, the layout direction and the grid column headers, which BtnPrint_Click
        /// reuses as report captions.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "العملات";
                txtPageSubtitle.Text = "إدارة العملات وأسعار الصرف";
                lblGridTitle.Text = "قائمة العملات";
                lblStatTotal.Text = "الإجمالي"; lblStatActive.Text = "نشط"; lblStatInactive.Text = "غير نشط";
                txtFormTitle.Text = "💱 إضافة عملة جديدة";
                lblCurrencyCode.Text = "رمز العملة"; lblAName.Text = "الاسم بالعربي"; lblEName.Text = "الاسم بالإنجليزي";
                lblSymbol.Text = "الرمز"; lblExchangeRate.Text = "سعر الصرف"; lblDecimalPlaces.Text = "عدد الكسور العشرية";
                lblDefault.Text = "العملة الافتراضية"; lblActive.Text = "نشط";
                txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "جديد";
                txtSearch.ToolTip = "بحث";
                colCurrCode.Header = "الرمز"; colAName.Header = "عربي"; colEName.Header = "إنجليزي";
                colSymbol.Header = "العلامة"; colRate.Header = "الصرف"; colDefault.Header = "افتراضي"; colActive.Header = "نشط";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Currencies";
                txtPageSubtitle.Text = "Manage currencies and exchange rates";
                lblGridTitle.Text = "Currencies List";
                lblStatTotal.Text = "Total"; lblStatActive.Text = "Active"; lblStatInactive.Text = "Inactive";
                txtFormTitle.Text = "💱 Add New Currency";
                lblCurrencyCode.Text = "Currency Code"; lblAName.Text = "Arabic Name"; lblEName.Text = "English Name";
                lblSymbol.Text = "Symbol"; lblExchangeRate.Text = "Exchange Rate"; lblDecimalPlaces.Text = "Decimal Places";
                lblDefault.Text = "Default Currency"; lblActive.Text = "Active";
                txtSaveBtn.Text = "Save"; txtClearBtn.Text = "New";
                txtSearch.ToolTip = "Search";
                colCurrCode.Header = "Code"; colAName.Header = "Arabic"; colEName.Header = "English";
                colSymbol.Header = "Symbol"; colRate.Header = "Rate"; colDefault.Header = "Default"; colActive.Header = "Active";
                txtStatus.Text = "Ready";
            }
        }
    }
}

/*
 * A WPF page lists, filters, adds, edits and soft-deletes indirect-cost items tied to pricing
 * quotes, stored in pricing_indirect_costs. The constructor checks access, fills the quote and
 * basis dropdowns, applies language and theme, binds the grid to one observable collection and
 * loads rows into it. LoadData refills that same collection and refreshes the dashboard counters.
 * The _editId field holds the code of the row picked in the grid and decides whether Save updates
 * or inserts; BtnNew_Click clears it, and each successful save or delete reloads the grid and
 * resets the form. Each change is also passed to the sync service when one was created, and
 * printing copies the loaded rows into shared App report arrays before opening a preview.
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
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects9
{
    // ═══════════════════════════════════════════════════════════════
    // 💳 التكاليف غير المباشرة — Indirect costs loaded onto a quote
    //    Feature key "pricing".
    //    Table: pricing_indirect_costs
    // ═══════════════════════════════════════════════════════════════
    public partial class PricingIndirectCostsPage : System.Windows.Controls.UserControl, IThemeable
    {
        private const string TABLE_NAME = "pricing_indirect_costs";
        private const string FEATURE = "pricing";

        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or when the constructor throws; every
        /// tracking call checks for null first, so database writes still happen without it.
        /// </summary>
        private Services.SyncService? _syncService;
        private ObservableCollection<IndirectCostRow> _items = new();
        /// <summary>
        /// An empty string means the form is in new-record mode. Otherwise it holds the code column
        /// of the grid row being edited, and that code is the WHERE key for both update and delete.
        /// </summary>
        private string _editId = "";

        public PricingIndirectCostsPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns right after InitializeComponent, so
            // the grid is never bound and no data or dropdowns are loaded.
            if (!Services.PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied each time the control's Loaded event fires, not only
            // once here.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The row type gets the language once, statically, before LoadData creates any rows.
            IndirectCostRow.SetLanguage(_language);
            // Any failure building the sync service is swallowed, leaving _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }
            // Dropdowns must be filled before LoadData, which reads the filter combo; that combo
            // starts on its empty-key "All" entry, so the first load shows every quote's items.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Bound once; LoadData clears and refills this same instance, so the grid follows
            // without rebinding.
            dgData.ItemsSource = _items;
            LoadData();
            // Called last so the quote combo is already populated when the form picks its default
            // quote.
            BtnNew_Click(null, null);
        }

        private void LoadCombos()
        {
            // Quotes dropdown
            try
            {
                // Each quote becomes a pair whose key is the trimmed code and whose text is "code
                // - name". For example, code Q-7 with name Tower gives key "Q-7" and text "Q-7 -
                // Tower". Newest quotes come first because of ORDER BY Id DESC.
                var qts = new List<KeyValuePair<string, string>>();
                var dt = DatabaseHelper.ExecuteQuery("SELECT code, quote_name FROM pricing_header WHERE is_deleted=0 ORDER BY Id DESC");
                foreach (DataRow r in dt.Rows)
                    qts.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["code"]?.ToString()?.Trim() + " - " + r["quote_name"]?.ToString()?.Trim()));
                // A new list is assigned here, and the filter combo gets its own list below, so
                // the two combos never share a list instance.
                cmbQuote.ItemsSource = new List<KeyValuePair<string, string>>(qts);
                cmbQuote.DisplayMemberPath = "Value";
                cmbQuote.SelectedValuePath = "Key";
                if (cmbQuote.Items.Count > 0) cmbQuote.SelectedIndex = 0;

                // The leading entry has an empty key, which LoadData and BtnNew_Click both read as
                // "no quote filter".
                var filterList = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                filterList.AddRange(qts);
                cmbFilterQuote.ItemsSource = filterList;
                cmbFilterQuote.DisplayMemberPath = "Value";
                cmbFilterQuote.SelectedValuePath = "Key";
                cmbFilterQuote.SelectedIndex = 0;
            }
            catch { }

            // Basis dropdown
            BuildBasisCombo();
        }

        private void BuildBasisCombo()
        {
            // The keys are what gets stored in the basis column. UpdateDashboard counts rows by
            // the exact keys "Monthly" and "LumpSum", so renaming a key changes those counts.
            // Display text is fixed in the language active when the list is built.
            var basis = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Monthly",  _language == 0 ? "شهري" : "Monthly"),
                new KeyValuePair<string, string>("LumpSum",  _language == 0 ? "مقطوعية" : "Lump Sum"),
                new KeyValuePair<string, string>("Percent",  _language == 0 ? "نسبة" : "Percent"),
            };
            cmbBasis.ItemsSource = basis;
            cmbBasis.DisplayMemberPath = "Value";
            cmbBasis.SelectedValuePath = "Key";
            cmbBasis.SelectedIndex = 0;
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        private void LoadData()
        {
            // The collection is cleared before the try block, so a failed query leaves an empty
            // grid and the error in the status bar.
            _items.Clear();
            try
            {
                var filter = cmbFilterQuote.SelectedValue?.ToString()?.Trim() ?? "";
                string where = "WHERE c.is_deleted=0";
                if (!string.IsNullOrEmpty(filter))
                    where += " AND LTRIM(RTRIM(c.quote_code)) = N'" + DatabaseHelper.SafeString(filter) + "'";

                // The LEFT JOIN keeps items whose quote code has no header row; those items get an
                // empty QuoteName. Items marked is_deleted never appear.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT c.*, h.quote_name AS q_name
FROM {TABLE_NAME} c
LEFT JOIN pricing_header h ON LTRIM(RTRIM(c.quote_code)) = LTRIM(RTRIM(h.code))
{where} ORDER BY c.quote_code, c.Id");
                foreach (DataRow r in dt.Rows)
                {
                    _items.Add(new IndirectCostRow
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        QuoteCode = r["quote_code"]?.ToString()?.Trim() ?? "",
                        QuoteName = r["q_name"]?.ToString()?.Trim() ?? "",
                        ItemDesc = r["item_desc"]?.ToString()?.Trim() ?? "",
                        Basis = r["basis"]?.ToString()?.Trim() ?? "Monthly",
                        QtyMonths = r["qty_months"] != DBNull.Value ? Convert.ToDecimal(r["qty_months"]) : 0,
                        UnitPrice = r["unit_price"] != DBNull.Value ? Convert.ToDecimal(r["unit_price"]) : 0,
                        TotalAmount = r["total_amount"] != DBNull.Value ? Convert.ToDecimal(r["total_amount"]) : 0,
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} بند" : $"{_items.Count} items";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            // Amounts are summed as double and formatted with invariant N2. For example, 1500 and
            // 250.5 show as "1,750.50".
            txtTotalAmount.Text = _items.Sum(x => (double)x.TotalAmount).ToString("N2", CultureInfo.InvariantCulture);
            // Rows with the Percent basis fall into neither the monthly count nor the lump-sum
            // count.
            txtMonthlyCount.Text = _items.Count(x => x.Basis == "Monthly").ToString();
            txtLumpCount.Text = _items.Count(x => x.Basis == "LumpSum").ToString();
            // The count check is needed because Average throws on an empty sequence.
            txtAvgAmount.Text = _items.Count > 0 ? _items.Average(x => (double)x.TotalAmount).ToString("N2", CultureInfo.InvariantCulture) : "0";
        }

        /// <summary>
        /// Invariant parsing is tried first, so "1.5" reads as 1.5 under any UI culture.
        /// Current-culture parsing is the fallback, and anything still unparsable, including blank
        /// text, becomes 0. For example, "1,000" fails the invariant Float style, which has no
        /// thousands separator, and is then read by the current culture.
        /// </summary>
        private static decimal Num(string? t)
        {
            string s = (t ?? "").Trim();
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            if (decimal.TryParse(s, out var d2)) return d2;
            return 0m;
        }

        /// <summary>
        /// Decimals are written with a '.' separator whatever the machine culture, so they can sit
        /// directly in SQL text.
        /// </summary>
        private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);

        // ── Calc: total = qty × unit ─────────────────────────────
        private void Calc_Changed(object? s, TextChangedEventArgs? e)
        {
            // Returns quietly when any of the three boxes is not yet assigned.
            if (txtQtyMonths == null || txtUnitPrice == null || txtTotal == null) return;
            // For example, 12 months at 350 gives 4200, shown as "4,200.00".
            decimal total = Num(txtQtyMonths.Text) * Num(txtUnitPrice.Text);
            txtTotal.Text = total.ToString("N2", CultureInfo.InvariantCulture);
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool isUpdate = !string.IsNullOrEmpty(_editId);
            // New records need add permission and existing ones need edit permission.
            if (isUpdate ? !Services.PermissionGate.CanEditScreen("projects", FEATURE) : !Services.PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature-gate check applies only to inserts, and its message comes from the gate
            // itself.
            if (!isUpdate && !Services.FeatureGate.CanPerformAction(FEATURE, _language, out var lockMsg)) { msgs.Show(lockMsg); return; }
            try
            {
                string code = cmbQuote.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(code)) { msgs.Show(_language == 0 ? "يرجى اختيار العرض" : "Select a quote"); return; }
                string desc = (txtItemDesc.Text ?? "").Trim();
                if (string.IsNullOrEmpty(desc)) { msgs.Show(_language == 0 ? "يرجى إدخال وصف البند" : "Enter item description"); return; }
                // Refreshes the displayed total. The saved total is recomputed from the parsed
                // inputs below, because txtTotal holds formatted text with thousands separators.
                Calc_Changed(null, null);
                string basis = cmbBasis.SelectedValue?.ToString()?.Trim() ?? "Monthly";
                string safeDesc = DatabaseHelper.SafeString(desc);
                string notes = (txtNotes.Text ?? "").Trim();
                decimal qty = Num(txtQtyMonths.Text);
                decimal price = Num(txtUnitPrice.Text);
                decimal total = qty * price;

                if (isUpdate)
                {
                    // Rewrites every editable column of the row whose code equals _editId and
                    // stamps the modifying user and time.
                    DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET quote_code=N'{DatabaseHelper.SafeString(code)}', item_desc=N'{safeDesc}',\n                        basis=N'{basis}', qty_months={Inv(qty)}, unit_price={Inv(price)}, total_amount={Inv(total)}, notes=N'{DatabaseHelper.SafeString(notes)}',\n                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        var row = new { code = _editId, quote_code = code, item_desc = desc, basis, qty_months = qty, unit_price = price, total_amount = total, notes };
                        // The same snapshot object is passed as both arguments, with 0 in the
                        // numeric position.
                        _syncService.TrackUpdate(TABLE_NAME, 0, row, row);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The helper receives the INSERT with an @code placeholder and returns the
                    // sequential code it used, which then appears in the sync record and the
                    // status message.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "IC-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, quote_code, item_desc, basis, qty_months, unit_price, total_amount, notes,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(code)}', N'{safeDesc}', N'{basis}', {Inv(qty)}, {Inv(price)}, {Inv(total)}, N'{DatabaseHelper.SafeString(notes)}',
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        var row = new { code = newCode, quote_code = code, item_desc = desc, basis, qty_months = qty, unit_price = price, total_amount = total, notes, is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, row);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Reloading and then resetting leaves edit mode, so a second Save creates a new
                // item instead of updating again.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object? s, RoutedEventArgs? e)
        {
            _editId = "";
            // The placeholder text is for display only; the real code comes from
            // GenerateSequentialCode on save.
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            string filter = cmbFilterQuote.SelectedValue?.ToString()?.Trim() ?? "";
            // A new item defaults to the quote currently filtered on, otherwise to the first
            // (newest) quote.
            if (!string.IsNullOrEmpty(filter)) cmbQuote.SelectedValue = filter;
            else if (cmbQuote.Items.Count > 0) cmbQuote.SelectedIndex = 0;
            if (cmbBasis.Items.Count > 0) cmbBasis.SelectedIndex = 0;
            txtItemDesc.Text = "";
            txtNotes.Text = "";
            // Both inputs restart at "0", so Calc_Changed shows a total of 0.00.
            txtQtyMonths.Text = "0";
            txtUnitPrice.Text = "0";
            Calc_Changed(null, null);
            txtItemDesc.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing happens until a grid row has been selected.
            if (_editId == "") return;
            if (!Services.PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The user must confirm before the row is touched.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا البند؟" : "Delete this item?")) return;
            try
            {
                // This is a soft delete: the row stays in the table with is_deleted=1, which
                // LoadData's WHERE clause then hides.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    var d = new { code = _editId, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, d, d);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // When LoadData clears the collection the selection becomes null, the pattern test
            // fails and the form is left as it was.
            if (dgData.SelectedItem is IndirectCostRow r)
            {
                // Setting _editId switches Save to update mode for this row.
                _editId = r.Code;
                txtCode.Text = r.Code;
                cmbQuote.SelectedValue = r.QuoteCode;
                cmbBasis.SelectedValue = r.Basis;
                txtItemDesc.Text = r.ItemDesc;
                txtNotes.Text = r.Notes;
                // Values are written as invariant F2, so Num parses them straight back. For
                // example, 12 becomes "12.00" and reads as 12.
                txtQtyMonths.Text = r.QtyMonths.ToString("F2", CultureInfo.InvariantCulture);
                txtUnitPrice.Text = r.UnitPrice.ToString("F2", CultureInfo.InvariantCulture);
                Calc_Changed(null, null);
            }
        }

        // ── Print preview ────────────────────────────────────────
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing stops with a red status when the grid holds no rows.
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle combines the record count, total and average exactly as they
                // currently appear on the dashboard.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblTotalAmount.Text}: {txtTotalAmount.Text} | {lblAvgAmount.Text}: {txtAvgAmount.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // The shared report layout arrays are reset first so values set by another page's
                // report do not carry into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int k = 0; k <= 20; k++) { App.ssrep_cols_w[k] = 0; App.ssrep_cols_h[k] = -30; App.srep_cols[k] = ""; }
                for (int k = 0; k <= 2; k++) { App.rep_cols_l[k] = 0; App.rep_cols_wl[k] = 0; App.rep_cols_l2[k] = 0; App.rep_cols_wl2[k] = 0; }
                for (int k = 1; k <= 9; k++) App.rep_cols_h[k] = 0;
                for (int k = 10; k <= 26; k++) { App.rep_cols_h[k] = -10; App.rep_cols_w[k] = 0; }

                App.doc_orin = "2";
                // Only the first seven columns get widths, matching the seven headers and data
                // arrays filled below.
                App.rep_cols_w[1] = 2.0; App.rep_cols_w[2] = 5.0; App.rep_cols_w[3] = 8.0;
                App.rep_cols_w[4] = 3.0; App.rep_cols_w[5] = 3.0; App.rep_cols_w[6] = 3.0; App.rep_cols_w[7] = 3.0;

                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colQuote.Header?.ToString() ?? "";
                App.rep_cols[3] = colDesc.Header?.ToString() ?? "";
                App.rep_cols[4] = colBasis.Header?.ToString() ?? "";
                App.rep_cols[5] = colQty.Header?.ToString() ?? "";
                App.rep_cols[6] = colPrice.Header?.ToString() ?? "";
                App.rep_cols[7] = colTotal.Header?.ToString() ?? "";

                int cnt = _items.Count;
                // Every data, signature and last array is replaced with a new one of length
                // count+1, so none keeps an earlier report's values. Only data1 to data7 receive
                // values, at indexes 0 to count-1.
                int arr = cnt + 1;
                App.data1 = new string[arr]; App.data2 = new string[arr]; App.data3 = new string[arr]; App.data4 = new string[arr];
                App.data5 = new string[arr]; App.data6 = new string[arr]; App.data7 = new string[arr]; App.data8 = new string[arr];
                App.data9 = new string[arr]; App.data10 = new string[arr]; App.data11 = new string[arr]; App.data12 = new string[arr]; App.data13 = new string[arr]; App.data14 = new string[arr];
                App.data15 = new string[arr]; App.data16 = new string[arr]; App.data17 = new string[arr]; App.data18 = new string[arr]; App.data19 = new string[arr];
                App.data20 = new string[arr]; App.data21 = new string[arr]; App.data22 = new string[arr]; App.data23 = new string[arr]; App.data24 = new string[arr];
                App.data25 = new string[arr]; App.data26 = new string[arr];
                App.datasignature1 = new string[arr]; App.datasignature2 = new string[arr]; App.datasignature3 = new string[arr]; App.datasignature4 = new string[arr];
                App.datasignature5 = new string[arr]; App.datasignature6 = new string[arr]; App.datasignature7 = new string[arr]; App.datasignature8 = new string[arr];
                App.datasignature9 = new string[arr]; App.datasignature10 = new string[arr]; App.datasignature11 = new string[arr]; App.datasignature12 = new string[arr]; App.datasignature13 = new string[arr]; App.datasignature14 = new string[arr];
                App.datalast1 = new string[arr]; App.datalast2 = new string[arr]; App.datalast3 = new string[arr]; App.datalast4 = new string[arr];
                App.datalast5 = new string[arr]; App.datalast6 = new string[arr]; App.datalast7 = new string[arr]; App.datalast8 = new string[arr];
                App.datalast9 = new string[arr]; App.datalast10 = new string[arr]; App.datalast11 = new string[arr]; App.datalast12 = new string[arr]; App.datalast13 = new string[arr]; App.datalast14 = new string[arr];
                App.data_back_color = new System.Drawing.Color[arr];
                App.data_Fore_color = new System.Drawing.Color[arr];

                for (int i = 0; i < cnt; i++)
                {
                    var r = _items[i];
                    App.data1[i] = r.Code;
                    // The quote column prints the quote name rather than the code shown in the
                    // dropdown.
                    App.data2[i] = r.QuoteName;
                    App.data3[i] = r.ItemDesc;
                    App.data4[i] = r.BasisDisplay;
                    App.data5[i] = r.QtyMonthsDisplay;
                    App.data6[i] = r.UnitPriceDisplay;
                    App.data7[i] = r.TotalAmountDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                // The preview opens as a modal dialog, so this handler waits until it closes.
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Collapsing hides the page but keeps its state and loaded rows.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = System.Windows.Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => Windows.ProjectsHelp.Show(this, "PricingIndirectCostsPage", _language);
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Prefers the host window's page-closing routine; otherwise it empties the parent
            // content control.
            if (System.Windows.Window.GetWindow(this) is desktop mainWindow) mainWindow.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator colour are still
            // updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks an error.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ═════════════════════════════════════════════════════════════
        // 🎨 THEME
        // ═════════════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Sets both the grid background and page-level brush resources for the chosen mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The form card gets its background directly as well as through the resources.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Regenerates the grid rows so they redraw after the brush resources change.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Creates a new brush on each call from a hex string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Language 0 is Arabic and switches the whole page to right-to-left layout.
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "التكاليف غير المباشرة"; txtPageSubtitle.Text = "مصاريف الموقع والإدارة المحمّلة على عرض السعر";
                lblGridTitle.Text = "التكاليف غير المباشرة"; txtStatus.Text = "جاهز";
                lblFilterQuote.Text = "📄 العرض:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 الكود:"; lblQuote.Text = "📄 العرض *:"; lblItemDesc.Text = "📝 وصف البند *:";
                lblBasis.Text = "⚖️ الأساس:"; lblQtyMonths.Text = "🗓️ العدد/الأشهر:"; lblUnitPrice.Text = "💰 سعر الوحدة:";
                lblTotal.Text = "🧾 الإجمالي:"; lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد البنود"; lblTotalAmount.Text = "إجمالي المبالغ"; lblMonthlyCount.Text = "بنود شهرية"; lblLumpCount.Text = "بنود مقطوعية"; lblAvgAmount.Text = "متوسط المبلغ";
                colCode.Header = "الكود"; colQuote.Header = "العرض"; colDesc.Header = "وصف البند"; colBasis.Header = "الأساس"; colQty.Header = "العدد/الأشهر"; colPrice.Header = "سعر الوحدة"; colTotal.Header = "الإجمالي";
                // The hint and the other texts are set only once, from the constructor.
                txtHint.Text = "💡 التكاليف غير المباشرة تُجمع تلقائياً في رأس العرض عند إعادة الحساب";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Indirect Costs"; txtPageSubtitle.Text = "Site and admin overheads loaded onto the quote";
                lblGridTitle.Text = "Indirect Costs"; txtStatus.Text = "Ready";
                lblFilterQuote.Text = "📄 Quote:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Code:"; lblQuote.Text = "📄 Quote *:"; lblItemDesc.Text = "📝 Item Description *:";
                lblBasis.Text = "⚖️ Basis:"; lblQtyMonths.Text = "🗓️ Qty/Months:"; lblUnitPrice.Text = "💰 Unit Price:";
                lblTotal.Text = "🧾 Total:"; lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Items"; lblTotalAmount.Text = "Total Amount"; lblMonthlyCount.Text = "Monthly Items"; lblLumpCount.Text = "Lump Sum Items"; lblAvgAmount.Text = "Avg Amount";
                colCode.Header = "Code"; colQuote.Header = "Quote"; colDesc.Header = "Item Description"; colBasis.Header = "Basis"; colQty.Header = "Qty/Months"; colPrice.Header = "Unit Price"; colTotal.Header = "Total";
                txtHint.Text = "💡 Indirect costs are rolled up into the quote header when you press Recalculate";
            }
        }
    }
}

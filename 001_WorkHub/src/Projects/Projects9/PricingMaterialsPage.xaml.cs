/*
 * Runs a WPF screen for the pricing_materials table, where users list, filter, add, edit,
 * soft-delete and print material price records. The constructor checks access, fills the category
 * and unit combos from their lookup tables, applies language and theme, loads the grid and resets
 * the form. LoadData rebuilds the bound _items collection, the dashboard counters and the search
 * picker from the current category filter and the search code. Selecting a grid row copies it into
 * the form and sets _editId, which switches Save from insert to update and enables Delete. Save
 * and Delete reload the data and reset the form afterwards. When a SyncService could be created,
 * each write is also reported to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects9
{
    /// <summary>
    /// قاعدة أسعار المواد (pricing_materials) — إضافة وتعديل وحذف وبحث وطباعة.
    /// </summary>
    public partial class PricingMaterialsPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Table name used in every query on this page and in every sync call.
        /// </summary>
        private const string TABLE_NAME = "pricing_materials";
        /// <summary>
        /// Feature key passed to PermissionGate and FeatureGate for access, add, edit and delete
        /// checks.
        /// </summary>
        private const string FEATURE = "pricing";

        /// <summary>
        /// 0 selects Arabic texts and the aname lookup columns. Any other value selects English and
        /// ename.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound to dgData in the constructor. LoadData clears and refills this same instance
        /// instead of replacing it, so the binding stays in place.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<MaterialRow> _items =
            new System.Collections.ObjectModel.ObservableCollection<MaterialRow>();
        /// <summary>
        /// Material code of the row being edited. Empty means the form is in new-record mode.
        /// BtnNew_Click clears it and DgData_SelectionChanged sets it.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null if App.dbConns is empty or construction throws. Every tracking call checks
        /// for null first, so writes then skip sync.
        /// </summary>
        private Work_Hub.Services.SyncService _syncService;
        // شريط فلترة التصنيف المختار ثم البحث (كود + وصف المادة)
        private string _searchCode = "";
        /// <summary>
        /// Maps each material code to its "code - description" display text, with the empty code
        /// mapped to the All label. SetSearchLabel reads it to show a readable label for the chosen
        /// code.
        /// </summary>
        private readonly Dictionary<string, string> _searchNames = new Dictionary<string, string>();

        public PricingMaterialsPage()
        {
            // InitializeComponent must run first because the permission gate and every later step
            // touch named controls.
            InitializeComponent();
            // Without access the constructor returns here, so no combos, data, theme or language
            // are applied.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied on Loaded, once the visual tree exists, and not at
            // construction time.
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The row type receives the language before any rows are built, so their display
            // values use the same language as the page.
            MaterialRow.SetLanguage(_language);
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new Work_Hub.Services.SyncService(App.dbConns);
            }
            catch { }

            // Combos are filled before BtnNew_Click runs below, which selects index 0 in them only
            // when they have items.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // The grid is bound before LoadData so the rows appear as they are added.
            dgData.ItemsSource = _items;
            LoadData();
            // Called with null arguments to put the form into new-record mode on open.
            BtnNew_Click(null, null);
        }

        private void LoadCombos()
        {
            // Picks the localized name column. ISNULL in the queries falls back to ename when that
            // column is null.
            string nameCol = _language == 0 ? "aname" : "ename";
            // تصنيفات
            try
            {
                // The category list is read once and shared by the form combo and the filter
                // combo. Each combo gets its own leading entry.
                var cats = new List<KeyValuePair<string, string>>();
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS cname FROM pricing_categories WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in dt.Rows)
                    cats.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "",
                                                              r["cname"]?.ToString()?.Trim() ?? ""));
                // The form combo starts with a None entry whose key is empty, so saving with it
                // stores an empty category_code.
                var c1 = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("",
                    _language == 0 ? "— بدون —" : "— None —") };
                c1.AddRange(cats);
                cmbCategory.ItemsSource = c1;
                cmbCategory.DisplayMemberPath = "Value";
                cmbCategory.SelectedValuePath = "Key";
                cmbCategory.SelectedIndex = 0;
                // The filter combo starts with an All entry whose empty key tells LoadData to
                // apply no category condition.
                var c2 = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("",
                    _language == 0 ? "— الكل —" : "— All —") };
                c2.AddRange(cats);
                cmbFilterCategory.ItemsSource = c2;
                cmbFilterCategory.DisplayMemberPath = "Value";
                cmbFilterCategory.SelectedValuePath = "Key";
                cmbFilterCategory.SelectedIndex = 0;
            }
            catch { }

            // وحدات القياس بمفاتيح الكود (الحفظ بالكود لا بالاسم)
            try
            {
                // Units are keyed by code, so cmbUnit.SelectedValue gives the code that Save
                // writes to unit_code.
                var units = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("",
                    _language == 0 ? "— بدون —" : "— None —") };
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS uname FROM measurement_units WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in dt.Rows)
                    units.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "",
                                                               r["uname"]?.ToString()?.Trim() ?? ""));
                cmbUnit.ItemsSource = units;
                cmbUnit.DisplayMemberPath = "Value";
                cmbUnit.SelectedValuePath = "Key";
                cmbUnit.SelectedIndex = 0;
            }
            catch { }
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds the grid from the database. The where clause is built from the category filter
        /// and _searchCode, the rows are mapped to MaterialRow, then the dashboard, the record
        /// count and the search picker are refreshed. Any exception clears nothing further and is
        /// shown through UpdateStatus.
        /// </summary>
        private void LoadData()
        {
            // The list is cleared before the query, so a failing query leaves the grid empty.
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                var filterCat = (cmbFilterCategory.SelectedValue as string)?.Trim() ?? "";
                string search = (_searchCode ?? "").Trim();
                // المواد مع أسماء التصنيف والوحدة بالكود (LTRIM/RTRIM لتفادي مشكلة CHAR(10))
                string where = "WHERE m.is_deleted=0";
                if (!string.IsNullOrEmpty(filterCat))
                    where += " AND LTRIM(RTRIM(m.category_code)) = N'" + DatabaseHelper.SafeString(filterCat) + "'";
                // فحص سلامة الفلترة: إن كان التصنيف المختار يخلو من الكود المختار تُمسح فلترة الكود
                if (!string.IsNullOrEmpty(search) && !string.IsNullOrEmpty(filterCat))
                {
                    int n = DatabaseHelper.ExecuteScalar<int>(
                        $"SELECT COUNT(1) FROM {TABLE_NAME} m {where} AND LTRIM(RTRIM(m.code)) = N'{DatabaseHelper.SafeString(search)}'");
                    // SetSearchLabel also resets _searchCode, so the dropped search does not come
                    // back on the next load.
                    if (n == 0) { search = ""; SetSearchLabel(""); }
                }
                if (!string.IsNullOrEmpty(search))
                    where += " AND LTRIM(RTRIM(m.code)) = N'" + DatabaseHelper.SafeString(search) + "'";
                // LEFT JOINs keep materials whose category or unit code has no match. Their
                // cat_name or unit_name then comes back null and maps to an empty string.
                string sql = $@"
SELECT m.*, ISNULL(c.{nameCol}, c.ename) AS cat_name,
       ISNULL(u.{nameCol}, u.ename) AS unit_name
FROM {TABLE_NAME} m
LEFT JOIN pricing_categories c ON LTRIM(RTRIM(m.category_code)) = LTRIM(RTRIM(c.code))
LEFT JOIN measurement_units u ON LTRIM(RTRIM(m.unit_code)) = LTRIM(RTRIM(u.code))
{where} ORDER BY m.material_desc, m.Id DESC";
                DataTable dt = DatabaseHelper.ExecuteQuery(sql);
                // Null columns become defaults: 0 for price, lead and waste, null for the date,
                // and true for is_active through ToBool's default argument.
                foreach (DataRow r in dt.Rows) _items.Add(new MaterialRow
                {
                    DbId = Convert.ToInt32(r["Id"]),
                    Code = r["code"]?.ToString()?.Trim() ?? "",
                    CategoryCode = r["category_code"]?.ToString()?.Trim() ?? "",
                    CategoryName = r["cat_name"]?.ToString()?.Trim() ?? "",
                    MaterialDesc = r["material_desc"]?.ToString()?.Trim() ?? "",
                    UnitCode = r["unit_code"]?.ToString()?.Trim() ?? "",
                    UnitName = r["unit_name"]?.ToString()?.Trim() ?? "",
                    UnitPrice = r["unit_price"] != DBNull.Value ? Convert.ToDecimal(r["unit_price"]) : 0,
                    Supplier = r["supplier"]?.ToString()?.Trim() ?? "",
                    PriceDate = r["price_date"] != DBNull.Value ? Convert.ToDateTime(r["price_date"]) : (DateTime?)null,
                    LeadTimeDays = r["lead_time_days"] != DBNull.Value ? Convert.ToInt32(r["lead_time_days"]) : 0,
                    WastePct = r["waste_pct"] != DBNull.Value ? Convert.ToDecimal(r["waste_pct"]) : 0,
                    IsActive = DatabaseHelper.ToBool(r["is_active"], true),
                    Notes = r["notes"]?.ToString()?.Trim() ?? ""
                });
                // Dashboard figures cover only the filtered rows in _items, not the whole table.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مادة" : $"{_items.Count} materials";

                // بناء قائمة المواد لشريط البحث تحت الفلترة الحالية
                string whereBase = "WHERE m.is_deleted=0";
                if (!string.IsNullOrEmpty(filterCat))
                    whereBase += " AND LTRIM(RTRIM(m.category_code)) = N'" + DatabaseHelper.SafeString(filterCat) + "'";
                FillSearchControl(whereBase);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // تعبئة شريط البحث المشترك (عرض «الكود - وصف المادة»)
        private void FillSearchControl(string whereBase)
        {
            try
            {
                searchFilter.Language = _language;
                searchFilter.ApplyTheme(_isDarkMode);
                searchFilter.Clear();
                _searchNames.Clear();
                string allLbl = _language == 0 ? "— الكل —" : "— All —";
                _searchNames[""] = allLbl;
                searchFilter.AddItem(allLbl, "");
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT m.code, m.material_desc FROM {TABLE_NAME} m\n{whereBase} ORDER BY m.material_desc, m.code");
                foreach (DataRow r in dt.Rows)
                {
                    string c = r["code"]?.ToString()?.Trim() ?? "";
                    string d = c + " - " + (r["material_desc"]?.ToString()?.Trim() ?? "");
                    _searchNames[c] = d;
                    searchFilter.AddItem(d, c);
                }
                // Runs after the names are rebuilt, so a kept search code shows its "code -
                // description" text rather than the bare code.
                SetSearchLabel(_searchCode);
            }
            catch { }
        }

        /// <summary>
        /// Sets _searchCode as well as the label text, so it is the point that changes the active
        /// search. Empty shows the prompt, a known code shows its display text, and an unknown code
        /// shows the code itself.
        /// </summary>
        private void SetSearchLabel(string code)
        {
            _searchCode = code ?? "";
            if (string.IsNullOrEmpty(_searchCode))
                txtSearchLabel.Text = _language == 0 ? "— بحث بالكود أو الوصف —" : "— Search by code or description —";
            else if (_searchNames.TryGetValue(_searchCode, out var nm) && !string.IsNullOrEmpty(nm))
                txtSearchLabel.Text = nm;
            else
                txtSearchLabel.Text = _searchCode;
        }

        /// <summary>
        /// Opens the popup first, then tells the picker to open inside it.
        /// </summary>
        private void SearchPicker_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popupSearch.IsOpen = true;
            searchFilter.Open();
        }

        /// <summary>
        /// Stores the chosen code, closes the popup and reloads. An empty code, from the All entry,
        /// removes the code filter.
        /// </summary>
        private void searchFilter_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            SetSearchLabel(e.Code ?? "");
            popupSearch.IsOpen = false;
            LoadData();
        }

        private void searchFilter_SearchClosed(object sender, EventArgs e) => popupSearch.IsOpen = false;

        /// <summary>
        /// Averages are guarded by the count check because Enumerable.Average throws on an empty
        /// sequence.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtActiveCount.Text = _items.Count(x => x.IsActive).ToString();
            txtAvgPrice.Text = _items.Count > 0
                ? _items.Average(x => (double)x.UnitPrice).ToString("N2", System.Globalization.CultureInfo.InvariantCulture)
                : "0";
            // Suppliers are trimmed and lower-cased before Distinct, so "Supplier A" and "
            // supplier a" count as one. Blank suppliers are not counted.
            txtSuppliers.Text = _items.Where(x => !string.IsNullOrWhiteSpace(x.Supplier))
                                      .Select(x => x.Supplier.Trim().ToLowerInvariant())
                                      .Distinct().Count().ToString();
            // Math.Round rounds midpoints to even: lead times 2 and 3 average 2.5 and show as 2,
            // while 3 and 4 average 3.5 and show as 4.
            txtAvgLead.Text = _items.Count > 0
                ? Math.Round(_items.Average(x => (double)x.LeadTimeDays)).ToString("F0")
                : "0";
        }

        // رقم بصيغة ثابتة (نقطة عشرية) بغض النظر عن إعدادات الجهاز الإقليمية
        private static decimal Num(string t)
        {
            string v = (t ?? "").Trim();
            if (decimal.TryParse(v, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out decimal d)) return d;
            return decimal.TryParse(v, out decimal d2) ? d2 : 0m;
        }
        /// <summary>
        /// Integer version of Num with the same order of attempts and the same 0 fallback.
        /// </summary>
        private static int NumI(string t)
        {
            string v = (t ?? "").Trim();
            if (int.TryParse(v, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out int i)) return i;
            return int.TryParse(v, out int i2) ? i2 : 0;
        }
        /// <summary>
        /// Formats decimals with a dot separator so the value can be written straight into the SQL
        /// text under any regional setting.
        /// </summary>
        private static string Inv(decimal d) => d.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Saves the form as an update when _editId is set and as an insert otherwise. It then
        /// reloads the grid and resets the form. Permission, plan-limit and description checks
        /// return before any database work.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool edit = !string.IsNullOrEmpty(_editId);
            // Edit needs the edit permission and new records need the add permission.
            if (edit ? !Work_Hub.Services.PermissionGate.CanEditScreen("projects", FEATURE)
                     : !Work_Hub.Services.PermissionGate.CanAddScreen("projects", FEATURE))
            { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The FeatureGate limit is checked only for new records. Updates are never limited by
            // it.
            if (!edit && !FeatureGate.CanPerformAction(FEATURE, _language, out var limitMsg)) { Tools.msgs.Show(limitMsg); return; }
            try
            {
                string desc = (txtDesc.Text ?? "").Trim();
                if (string.IsNullOrEmpty(desc))
                { Tools.msgs.Show(_language == 0 ? "يرجى إدخال وصف المادة" : "Enter material description"); return; }
                string catCode = (cmbCategory.SelectedValue as string)?.Trim() ?? "";
                string unitCode = (cmbUnit.SelectedValue as string)?.Trim() ?? "";
                string d = DatabaseHelper.SafeString(desc);
                string supplier = DatabaseHelper.SafeString((txtSupplier.Text ?? "").Trim());
                string notes = DatabaseHelper.SafeString((txtNotes.Text ?? "").Trim());
                decimal price = Num(txtPrice.Text);
                int lead = NumI(txtLead.Text);
                // The form takes waste as a percentage and the table stores a fraction: entering 5
                // stores 0.05. DgData_SelectionChanged multiplies by 100 to show it again.
                decimal waste = Num(txtWaste.Text) / 100m;
                int act = chkActive.IsChecked == true ? 1 : 0;
                // An unparseable or empty date text writes SQL NULL instead of failing the save.
                string priceDate = DateTime.TryParse(dpPriceDate.Text, out DateTime pd)
                    ? $"'{pd:yyyy-MM-dd}'" : "NULL";

                if (edit)
                {
                    // The row is matched by its material code in _editId, not by Id.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET category_code=N'{DatabaseHelper.SafeString(catCode)}',
                        material_desc=N'{d}', unit_code=N'{DatabaseHelper.SafeString(unitCode)}', unit_price={Inv(price)},
                        supplier=N'{supplier}', price_date={priceDate}, lead_time_days={lead}, waste_pct={Inv(waste)},
                        is_active={act}, notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        // This record carries the description value after SafeString, together
                        // with the other edited fields.
                        var rec = new { code = _editId, category_code = catCode, material_desc = d, unit_code = unitCode,
                            unit_price = price, supplier = supplier, lead_time_days = lead, waste_pct = waste,
                            is_active = act == 1, notes = notes };
                        _syncService.TrackUpdate(TABLE_NAME, 0, rec, rec);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The insert text uses an @code placeholder and is handed to
                    // GenerateSequentialCode with the table, the code column, the "MAT-" prefix
                    // and 4. The returned code is what the status message and the sync record
                    // report.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "MAT-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, category_code, material_desc, unit_code, unit_price, supplier, price_date, lead_time_days,
                         waste_pct, is_active, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(catCode)}', N'{d}', N'{DatabaseHelper.SafeString(unitCode)}', {Inv(price)}, N'{supplier}', {priceDate}, {lead},
                         {Inv(waste)}, {act}, N'{notes}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        var rec = new { code = code, category_code = catCode, material_desc = d, unit_code = unitCode,
                            unit_price = price, supplier = supplier, lead_time_days = lead, waste_pct = waste,
                            is_active = act == 1, notes = notes, is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, rec);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }
                // Reloading runs before the form reset so the grid and dashboard show the saved
                // row.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Puts the form into new-record mode: _editId cleared, code shown as automatic, combos set
        /// back to their None entries, numbers set to 0, active checked and the date set to today.
        /// Focus then moves to the description box.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // The count checks keep SelectedIndex from being set on an empty combo when the lookup
            // queries returned nothing.
            if (cmbCategory.Items.Count > 0) cmbCategory.SelectedIndex = 0;
            if (cmbUnit.Items.Count > 0) cmbUnit.SelectedIndex = 0;
            txtDesc.Text = "";
            txtPrice.Text = "0";
            txtSupplier.Text = "";
            txtLead.Text = "0";
            txtWaste.Text = "0";
            txtNotes.Text = "";
            chkActive.IsChecked = true;
            dpPriceDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            txtDesc.Focus();
        }

        /// <summary>
        /// Soft-deletes the loaded material by setting is_deleted=1. LoadData's is_deleted=0
        /// condition then hides it. The method does nothing when no row is loaded, and stops
        /// without a permission or without confirmation.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (_editId == "") return;
            if (!Work_Hub.Services.PermissionGate.CanDeleteScreen("projects", FEATURE))
            { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!Tools.msk_ask.Show(_language == 0 ? "هل تريد حذف هذه المادة؟" : "Delete this material?")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    var rec = new { code = _editId, is_deleted = true };
                    // The same record object is passed as both arguments of TrackUpdate.
                    _syncService.TrackUpdate(TABLE_NAME, 0, rec, rec);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and makes it the edit target. When LoadData clears
        /// the list and the selection becomes null, the type test fails and the form is left as it
        /// was.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is MaterialRow m)
            {
                _editId = m.Code;
                txtCode.Text = m.Code;
                cmbCategory.SelectedValue = m.CategoryCode;
                cmbUnit.SelectedValue = m.UnitCode;
                txtDesc.Text = m.MaterialDesc;
                // Price is written with four decimals and a dot, which Num reads back first
                // through its invariant attempt.
                txtPrice.Text = m.UnitPrice.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
                txtSupplier.Text = m.Supplier;
                txtLead.Text = m.LeadTimeDays.ToString();
                // A stored 0.075 is shown as 7.50, the percentage form that Save divides back by
                // 100.
                txtWaste.Text = (m.WastePct * 100m).ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                txtNotes.Text = m.Notes;
                chkActive.IsChecked = m.IsActive;
                dpPriceDate.Text = m.PriceDate?.ToString("yyyy-MM-dd") ?? "";
            }
        }

        /// <summary>
        /// Fills the App-level report fields from the grid's current rows and opens a modal print
        /// preview. Nothing is printed when the grid is empty.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subheading repeats the record count, active count and average price exactly
                // as the dashboard shows them.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblActiveCount.Text}: {txtActiveCount.Text} | {lblAvgPrice.Text}: {txtAvgPrice.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";
                // Report width, height, layout and text arrays are reset before this report's nine
                // columns are set, so values from an earlier report do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++)
                {
                    App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0;
                }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2"; // أفقي
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 7;
                App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 4;
                App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;
                // Column headings are taken from the grid headers, so the printout uses the
                // language set by ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colCategory.Header?.ToString() ?? "";
                App.rep_cols[3] = colDesc.Header?.ToString() ?? "";
                App.rep_cols[4] = colUnit.Header?.ToString() ?? "";
                App.rep_cols[5] = colPrice.Header?.ToString() ?? "";
                App.rep_cols[6] = colSupplier.Header?.ToString() ?? "";
                App.rep_cols[7] = colDate.Header?.ToString() ?? "";
                App.rep_cols[8] = colLead.Header?.ToString() ?? "";
                App.rep_cols[9] = colWaste.Header?.ToString() ?? "";
                // The arrays get one slot more than there are rows. All data, signature and
                // last-row arrays are allocated, but only data1 to data9 are filled below.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
                App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n];
                App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n];
                App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];
                // Each row uses the same display strings as the grid for price, date and waste, so
                // print formatting matches the screen.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].CategoryName;
                    App.data3[i] = _items[i].MaterialDesc;
                    App.data4[i] = _items[i].UnitName;
                    App.data5[i] = _items[i].UnitPriceDisplay;
                    App.data6[i] = _items[i].Supplier;
                    App.data7[i] = _items[i].PriceDateDisplay;
                    App.data8[i] = _items[i].LeadTimeDays.ToString();
                    App.data9[i] = _items[i].WasteDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                var prev = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                prev.ApplyTheme(_isDarkMode);
                prev.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page. Its state and data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => Windows.ProjectsHelp.Show(this, "PricingMaterialsPage", _language);
        /// <summary>
        /// Inside the desktop window the page asks the window to close it. Otherwise it removes
        /// itself from a ContentControl parent. In any other host nothing happens.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows a toast and updates the status bar, with green for success and red for failure. A
        /// failing toast is swallowed so the status text is still set.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the brushes in the page's own resource dictionary under fixed keys for dark or
        /// light mode. It then sets the form card background, refreshes the grid rows and passes
        /// the mode to the search picker.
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
            // Rows are refreshed so existing items are redrawn after the brushes change.
            dgData.Items.Refresh();
            searchFilter?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Each call creates a new brush from a hex colour string.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets flow direction and every visible text for the current language: Arabic
        /// right-to-left for 0, English left-to-right otherwise.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أسعار المواد"; txtPageSubtitle.Text = "قاعدة أسعار المواد والموردين ونسب الهدر وزمن التوريد";
                lblGridTitle.Text = "أسعار المواد"; txtStatus.Text = "جاهز";
                lblFilterCategory.Text = "🗂️ البند:";
                lblSearch.Text = "🔍 بحث:";
                txtGenerateBtn.Text = "تحميل"; searchFilter.Language = _language;
                // The prompt is written only when no search code is active, so a selected
                // material's label is not overwritten.
                if (string.IsNullOrEmpty(_searchCode)) txtSearchLabel.Text = "— بحث بالكود أو الوصف —";
                lblCode.Text = "🔢 الكود:"; lblCategory.Text = "🗂️ التصنيف:"; lblDesc.Text = "🧱 وصف المادة *:";
                lblUnit.Text = "📐 الوحدة:"; lblPrice.Text = "💰 سعر الوحدة:"; lblSupplier.Text = "🏬 المورد:";
                lblPriceDate.Text = "📅 تاريخ السعر:"; lblLead.Text = "⏱️ التوريد (يوم):"; lblWaste.Text = "♻️ الهدر %:";
                chkActive.Content = "نشط"; lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد المواد"; lblActiveCount.Text = "نشطة"; lblAvgPrice.Text = "متوسط السعر";
                lblSuppliers.Text = "عدد الموردين"; lblAvgLead.Text = "متوسط التوريد (يوم)";
                colCode.Header = "الكود"; colCategory.Header = "التصنيف"; colDesc.Header = "وصف المادة";
                colUnit.Header = "الوحدة"; colPrice.Header = "سعر الوحدة"; colSupplier.Header = "المورد";
                colDate.Header = "تاريخ السعر"; colLead.Header = "التوريد (يوم)"; colWaste.Header = "الهدر";
                txtHint.Text = "💡 أسعار المواد هي أساس التسعير — حدّثها دورياً وسجّل نسبة الهدر لكل مادة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Material Prices"; txtPageSubtitle.Text = "Material price base with suppliers, waste ratios and lead times";
                lblGridTitle.Text = "Material Prices"; txtStatus.Text = "Ready";
                lblFilterCategory.Text = "🗂️ Category:";
                lblSearch.Text = "🔍 Search:";
                txtGenerateBtn.Text = "Load"; searchFilter.Language = _language;
                // Same rule as the Arabic branch: an active search label is kept.
                if (string.IsNullOrEmpty(_searchCode)) txtSearchLabel.Text = "— Search by code or description —";
                lblCode.Text = "🔢 Code:"; lblCategory.Text = "🗂️ Category:"; lblDesc.Text = "🧱 Material *:";
                lblUnit.Text = "📐 Unit:"; lblPrice.Text = "💰 Unit Price:"; lblSupplier.Text = "🏬 Supplier:";
                lblPriceDate.Text = "📅 Price Date:"; lblLead.Text = "⏱️ Lead (days):"; lblWaste.Text = "♻️ Waste %:";
                chkActive.Content = "Active"; lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Materials"; lblActiveCount.Text = "Active"; lblAvgPrice.Text = "Avg Price";
                lblSuppliers.Text = "Suppliers"; lblAvgLead.Text = "Avg Lead (days)";
                colCode.Header = "Code"; colCategory.Header = "Category"; colDesc.Header = "Material";
                colUnit.Header = "Unit"; colPrice.Header = "Unit Price"; colSupplier.Header = "Supplier";
                colDate.Header = "Price Date"; colLead.Header = "Lead (days)"; colWaste.Header = "Waste";
                txtHint.Text = "💡 Material prices drive the whole estimate — refresh them regularly and record waste per item";
            }
        }
    }
}

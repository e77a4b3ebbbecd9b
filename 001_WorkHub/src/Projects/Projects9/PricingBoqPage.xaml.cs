/*
 * Manages the bill-of-quantities lines of one pricing quote: it lists a quote's items in a grid,
 * edits one item in a form with a live cost breakdown, and saves, soft-deletes or prints them. The
 * constructor fills the lookup combos, applies language and theme, loads the grid and resets the
 * form, in that order. `_editId` is shared state: empty means the next save inserts a new item,
 * and a code means it updates that item. Every save or delete reloads the grid through `LoadData`
 * and clears the form through `BtnNew_Click`. When a `SyncService` exists, each write is also
 * reported to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects9
{
    public partial class PricingBoqPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table named in every SELECT, UPDATE and INSERT here and passed to the sync service, so a
        /// rename must stay in step with all of them.
        /// </summary>
        private const string TABLE_NAME = "pricing_boq";
        /// <summary>
        /// Feature key passed to `PermissionGate` and `FeatureGate` for the view, add, edit and
        /// delete checks.
        /// </summary>
        private const string FEATURE = "pricing";

        /// <summary>
        /// 0 selects Arabic text with right-to-left layout and the `aname` lookup columns. Any
        /// other value selects English with `ename`.
        /// </summary>
        private int _language = 0;
        private bool _isDarkMode = false;
        /// <summary>
        /// Stays null when no connection string is set or construction throws, and every write then
        /// skips sync tracking.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Bound as the grid's `ItemsSource` and refilled in place by `LoadData`, so the dashboard
        /// totals and the print export read the same rows the user sees.
        /// </summary>
        private readonly ObservableCollection<BoqRow> _items = new ObservableCollection<BoqRow>();
        /// <summary>
        /// Code of the item being edited. Empty means new-item mode, and that choice sets which
        /// permission `BtnSave_Click` checks and whether it runs UPDATE or INSERT.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Maps material code to (unit price, waste fraction) from `pricing_materials`, and is read
        /// when a material is picked from the lookup.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<decimal, decimal>> _materialRates
            = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<decimal, decimal>>();
        /// <summary>
        /// Code shown in the material lookup field. It is used only for display; saving reads the
        /// rate text boxes, not this.
        /// </summary>
        private string _selectedMaterial = "";
        /// <summary>
        /// Maps material code to display name, with the empty code mapped to the "None" label, and
        /// is used by `SetMaterialLookup` to render the field.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> _materialNames
            = new System.Collections.Generic.Dictionary<string, string>();

        public PricingBoqPage()
        {
            InitializeComponent();

            // Runs before the permission check, so it happens even for users who are then denied
            // access.
            ContractSchema.EnsureLocal();

            // On denial the constructor stops here, so the combos, grid and form are never filled.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button-level permissions are applied on Loaded, once the visual tree exists.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // `BoqRow` keeps the language for its display properties, so it is set before any row
            // is created in `LoadData`.
            BoqRow.SetLanguage(_language);

            // A failure building the sync service is swallowed; the page still works, only without
            // sync tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Combos must be filled before `LoadData`, because `LoadData` reads the filter quote
            // and category selected here.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The grid is bound before loading so the rows added to `_items` show up as they are
            // added.
            dgData.ItemsSource = _items;
            LoadData();
            // Resets the form to new-item mode and copies the filter quote into the form's quote
            // combo.
            BtnNew_Click(null, null);
        }

        // =====================================================================
        //  LOAD
        // =====================================================================

        private void LoadCombos()
        {
            // Language picks the name column for categories and units; the SQL wraps it in ISNULL
            // with `ename`, so a missing Arabic name shows the English one.
            var nameCol = _language == 0 ? "aname" : "ename";
            // Each lookup has its own try block, so a failing query leaves only that combo empty
            // while the others still load.
            try
            {
                var quotes = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
                // Lists quotes newest first (highest Id), leaving out deleted quotes and those
                // whose `pricing_mode` is `direct`. The key is the trimmed code and the text is
                // "code - name".
                foreach (DataRow dr in DatabaseHelper.ExecuteQuery("SELECT code, quote_name FROM pricing_header WHERE is_deleted=0 AND ISNULL(pricing_mode, N'') <> N'direct' ORDER BY Id DESC").Rows)
                    quotes.Add(new System.Collections.Generic.KeyValuePair<string, string>(dr["code"]?.ToString()?.Trim() ?? "", dr["code"]?.ToString()?.Trim() + " - " + dr["quote_name"]?.ToString()?.Trim()));
                // The form combo and the filter combo each get their own list copy, so their item
                // sources are separate objects.
                cmbQuote.ItemsSource = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>(quotes);
                cmbQuote.DisplayMemberPath = "Value"; cmbQuote.SelectedValuePath = "Key";
                // The first, newest quote is preselected in both combos, so the grid loads that
                // quote's items at startup.
                if (cmbQuote.Items.Count > 0) cmbQuote.SelectedIndex = 0;

                cmbFilterQuote.ItemsSource = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>(quotes);
                cmbFilterQuote.DisplayMemberPath = "Value"; cmbFilterQuote.SelectedValuePath = "Key";
                if (cmbFilterQuote.Items.Count > 0) cmbFilterQuote.SelectedIndex = 0;
            }
            catch { }

            // Categories (form + filter "All")
            try
            {
                var cats = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
                foreach (DataRow dr in DatabaseHelper.ExecuteQuery("SELECT code, ISNULL(" + nameCol + ", ename) AS cname FROM pricing_categories WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order").Rows)
                    cats.Add(new System.Collections.Generic.KeyValuePair<string, string>(dr["code"]?.ToString()?.Trim() ?? "", dr["cname"]?.ToString()?.Trim() ?? ""));
                // The form list starts with a "None" entry whose key is empty, so saving with it
                // stores an empty category code.
                var catItems = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> {
                    new System.Collections.Generic.KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                catItems.AddRange(cats);
                cmbCategory.ItemsSource = catItems; cmbCategory.DisplayMemberPath = "Value"; cmbCategory.SelectedValuePath = "Key"; cmbCategory.SelectedIndex = 0;

                // The filter list starts with an "All" entry whose key is also empty; `LoadData`
                // treats an empty key as no category filter.
                var filterItems = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> {
                    new System.Collections.Generic.KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                filterItems.AddRange(cats);
                cmbFilterCategory.ItemsSource = filterItems; cmbFilterCategory.DisplayMemberPath = "Value"; cmbFilterCategory.SelectedValuePath = "Key"; cmbFilterCategory.SelectedIndex = 0;
            }
            catch { }

            // Units
            try
            {
                // Units also start with an empty-keyed "None" entry, which saves an empty unit
                // code and shows no unit name after the LEFT JOIN.
                var items = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> {
                    new System.Collections.Generic.KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow dr in DatabaseHelper.ExecuteQuery("SELECT code, ISNULL(" + nameCol + ", ename) AS uname FROM measurement_units WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order").Rows)
                    items.Add(new System.Collections.Generic.KeyValuePair<string, string>(dr["code"]?.ToString()?.Trim() ?? "", dr["uname"]?.ToString()?.Trim() ?? ""));
                cmbUnit.ItemsSource = items; cmbUnit.DisplayMemberPath = "Value"; cmbUnit.SelectedValuePath = "Key"; cmbUnit.SelectedIndex = 0;
            }
            catch { }

            // "Pick a material" lookup — a code-picker with a live search box.
            try
            {
                // Both dictionaries and the search control are cleared first, so calling this
                // again rebuilds the material list rather than appending to it.
                _materialRates.Clear();
                searchMaterialLookup.Language = _language;
                searchMaterialLookup.ApplyTheme(_isDarkMode);
                searchMaterialLookup.Clear();
                _materialNames.Clear();

                var none = _language == 0 ? "— بدون —" : "— None —";
                // The empty code is mapped to the "None" label, so picking "None" in the search
                // list has a name and a code ("") like any other item.
                _materialNames[""] = none;
                searchMaterialLookup.AddItem(none, "");
                
                foreach (DataRow dr in DatabaseHelper.ExecuteQuery("SELECT code, material_desc, unit_price, waste_pct FROM pricing_materials WHERE is_active=1 AND is_deleted=0 ORDER BY material_desc").Rows)
                {
                    var cd = dr["code"]?.ToString()?.Trim() ?? "";
                    // A NULL price or waste becomes 0. A repeated material code overwrites the
                    // earlier rate and name in both dictionaries.
                    var rate = dr["unit_price"] == DBNull.Value ? 0m : Convert.ToDecimal(dr["unit_price"]);
                    var waste = dr["waste_pct"] == DBNull.Value ? 0m : Convert.ToDecimal(dr["waste_pct"]);
                    _materialRates[cd] = new System.Collections.Generic.KeyValuePair<decimal, decimal>(rate, waste);
                    var name = dr["material_desc"]?.ToString()?.Trim() ?? "";
                    _materialNames[cd] = name;
                    searchMaterialLookup.AddItem(name, cd);
                }
                // Re-renders the lookup field for the material already selected, using the names
                // just loaded.
                SetMaterialLookup(_selectedMaterial);
            }
            catch { }

            // Called outside the try blocks, so the status combo is filled even if every lookup
            // query failed.
            BuildStatusCombo();
        }

        private void BuildStatusCombo()
        {
            // The keys are the values stored in `item_status` and counted by `UpdateDashboard`;
            // only the display text changes with language.
            var items = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> {
                new System.Collections.Generic.KeyValuePair<string,string>("Priced",     _language==0?"مسعّر":"Priced"),
                new System.Collections.Generic.KeyValuePair<string,string>("Pending",    _language==0?"قيد التسعير":"Pending"),
                new System.Collections.Generic.KeyValuePair<string,string>("NeedQuote",  _language==0?"يتطلب عرض مورد":"Need Quote"),
                new System.Collections.Generic.KeyValuePair<string,string>("NA",         _language==0?"غير منطبق":"N/A") };
            // Index 1 makes "Pending" the default status for a new item.
            cmbStatus.ItemsSource = items; cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key"; cmbStatus.SelectedIndex = 1;
        }

        /// <summary>
        /// The Load button reruns the query with whatever filter quote and category are selected
        /// now.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) { LoadData(); }

        private void LoadData()
        {
            // Clearing comes first, so an exception below leaves the grid empty and shows the
            // error through `UpdateStatus`.
            _items.Clear();
            try
            {
                // The quote and category come from the filter combos, not the form.
                var nameCol = _language == 0 ? "aname" : "ename";
                var quote = (cmbFilterQuote.SelectedValue as string)?.Trim() ?? "";
                var category = (cmbFilterCategory.SelectedValue as string)?.Trim() ?? "";

                // Scoped to one quote — nothing is loaded until a quote is selected.
                if (string.IsNullOrEmpty(quote))
                {
                    // With no quote selected, the dashboard is refreshed from the now-empty list
                    // so it shows zero counts.
                    UpdateDashboard();
                    txtRecordsCount.Text = _language == 0 ? "اختر عرضاً" : "Select a quote";
                    return;
                }
                // Codes are compared after LTRIM/RTRIM on the column side, so stored codes with
                // padding spaces still match the trimmed value from the combo.
                var where = "WHERE b.is_deleted=0 AND LTRIM(RTRIM(b.quote_code)) = N'" + DatabaseHelper.SafeString(quote) + "'";
                // The category filter is added only when a real category is chosen; the "All"
                // entry's empty key skips it.
                if (!string.IsNullOrEmpty(category)) where += " AND LTRIM(RTRIM(b.category_code)) = N'" + DatabaseHelper.SafeString(category) + "'";

                // LEFT JOINs keep items whose category or unit code has no match, with a NULL name
                // that becomes "". Rows are ordered by WBS as text, then by insertion Id.
                foreach (DataRow dr in DatabaseHelper.ExecuteQuery($@"
SELECT b.*, ISNULL(c.{nameCol}, c.ename) AS cat_name,
       ISNULL(u.{nameCol}, u.ename) AS unit_name
FROM {TABLE_NAME} b
LEFT JOIN pricing_categories c ON LTRIM(RTRIM(b.category_code)) = LTRIM(RTRIM(c.code))
LEFT JOIN measurement_units u ON LTRIM(RTRIM(b.unit_code)) = LTRIM(RTRIM(u.code))
{where} ORDER BY b.wbs, b.Id").Rows)
                {
                    // Each numeric column maps NULL to 0. `WastePct` is kept as the stored
                    // fraction, and `DgData_SelectionChanged` turns it back into a percentage.
                    _items.Add(new BoqRow
                    {
                        DbId = Convert.ToInt32(dr["Id"]),
                        Code = dr["code"]?.ToString()?.Trim() ?? "",
                        QuoteCode = dr["quote_code"]?.ToString()?.Trim() ?? "",
                        Wbs = dr["wbs"]?.ToString()?.Trim() ?? "",
                        ItemCode = dr["item_code"]?.ToString()?.Trim() ?? "",
                        CategoryCode = dr["category_code"]?.ToString()?.Trim() ?? "",
                        CategoryName = dr["cat_name"]?.ToString()?.Trim() ?? "",
                        ItemDesc = dr["item_desc"]?.ToString()?.Trim() ?? "",
                        UnitCode = dr["unit_code"]?.ToString()?.Trim() ?? "",
                        UnitName = dr["unit_name"]?.ToString()?.Trim() ?? "",
                        Quantity = dr["quantity"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["quantity"]),
                        MaterialRate = dr["material_rate"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["material_rate"]),
                        LaborRate = dr["labor_rate"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["labor_rate"]),
                        EquipmentRate = dr["equipment_rate"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["equipment_rate"]),
                        SubcontractRate = dr["subcontract_rate"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["subcontract_rate"]),
                        WastePct = dr["waste_pct"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["waste_pct"]),
                        MaterialCost = dr["material_cost"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["material_cost"]),
                        LaborCost = dr["labor_cost"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["labor_cost"]),
                        EquipmentCost = dr["equipment_cost"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["equipment_cost"]),
                        SubcontractCost = dr["subcontract_cost"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["subcontract_cost"]),
                        DirectCost = dr["direct_cost"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["direct_cost"]),
                        UnitPrice = dr["unit_price"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["unit_price"]),
                        TotalPrice = dr["total_price"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["total_price"]),
                        ItemStatus = dr["item_status"]?.ToString()?.Trim() ?? "Pending",
                        Notes = dr["notes"]?.ToString()?.Trim() ?? "",
                    });
                }
                // The dashboard and the item-count label are refreshed only after all rows are
                // added.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} بند" : $"{_items.Count} items";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Rebuilds the summary tiles from `_items`, so it reflects the current filter and not the
        /// whole table.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            // Sums are taken as double and shown with invariant N2 formatting, e.g. direct costs
            // 75 and 24.5 give "99.50".
            txtTotalDirect.Text = _items.Sum(x => (double)x.DirectCost).ToString("N2", CultureInfo.InvariantCulture);
            // Only the exact keys "Priced" and "Pending" are counted, so "NeedQuote" and "NA"
            // items count toward `txtCount` but toward neither tile.
            txtPriced.Text = _items.Count(x => x.ItemStatus == "Priced").ToString();
            txtPending.Text = _items.Count(x => x.ItemStatus == "Pending").ToString();
            // `Average` throws on an empty sequence, so an empty list shows "0" instead. Two items
            // at 75 and 25 show "50.00".
            txtAvgCost.Text = _items.Count > 0 ? _items.Average(x => (double)x.DirectCost).ToString("N2", CultureInfo.InvariantCulture) : "0";
        }

        // =====================================================================
        //  COSTING CALC — clean numbers for invariant SQL
        // =====================================================================

        // Tolerant decimal parse — invariant culture first, then the current
        // culture; anything that parses in neither counts as 0.
        private static decimal Num(string t)
        {
            // Null becomes "", which fails every parse and so returns 0.
            var s = (t ?? "").Trim();
            // First try, invariant Float: accepts "12.5" or "-1e3" but not a thousands separator.
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            // Second try, current culture: lets "1,5" read as 1.5 where the comma is the decimal
            // separator, or "1,234.50" as 1234.50 in a culture that groups with commas.
            if (decimal.TryParse(s, out var d2)) return d2;
            // Last try, invariant `NumberStyles.Any`: also accepts grouping and currency symbols.
            // Anything still unparsed counts as 0.
            return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d3) ? d3 : 0;
        }

        // Locale-independent decimal for the SQL text.
        private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Recomputes the read-only cost boxes from quantity, the four rates and waste percent. It
        /// is also called directly with null arguments after code changes the inputs.
        /// </summary>
        private void Calc_Changed(object s, TextChangedEventArgs e)
        {
            // During `InitializeComponent` TextChanged can fire before later-named boxes exist, so
            // any missing box ends the call.
            if (txtQty == null || txtMaterialRate == null || txtLaborRate == null || txtEquipRate == null || txtSubRate == null || txtWaste == null) return;
            if (txtMaterialCost == null || txtLaborCost == null || txtEquipCost == null || txtSubCost == null) return;
            if (txtDirect == null || txtUnitPrice == null || txtTotalPrice == null) return;
            var qty = Num(txtQty.Text);
            // Waste is entered as a percent and applied to material only. Qty 10, material rate 5
            // and waste 10 give 10 × 5 × 1.10 = 55.
            var waste = Num(txtWaste.Text) / 100m;
            var material = qty * Num(txtMaterialRate.Text) * (1 + waste);
            var labor = qty * Num(txtLaborRate.Text);
            var equip = qty * Num(txtEquipRate.Text);
            var sub = qty * Num(txtSubRate.Text);
            // Adding labor rate 2 (20) and nothing else gives direct 75, unit price 75 / 10 = 7.5
            // and total 75. Total always equals direct cost here.
            var direct = material + labor + equip + sub;
            // A quantity of 0 or less shows a unit price of 0 instead of dividing.
            var unit = qty > 0 ? direct / qty : 0;
            var total = direct;
            // Outputs use invariant N2 with thousands grouping; these boxes are only displayed and
            // never parsed back for saving.
            txtMaterialCost.Text = material.ToString("N2", CultureInfo.InvariantCulture);
            txtLaborCost.Text = labor.ToString("N2", CultureInfo.InvariantCulture);
            txtEquipCost.Text = equip.ToString("N2", CultureInfo.InvariantCulture);
            txtSubCost.Text = sub.ToString("N2", CultureInfo.InvariantCulture);
            txtDirect.Text = direct.ToString("N2", CultureInfo.InvariantCulture);
            txtUnitPrice.Text = unit.ToString("N2", CultureInfo.InvariantCulture);
            txtTotalPrice.Text = total.ToString("N2", CultureInfo.InvariantCulture);
        }

        /// Shows the material the lookup is currently pointed at (Name + Code).
        private void SetMaterialLookup(string code)
        {
            // Stores the code and renders the field: empty shows the prompt, a known code with a
            // name shows the name, and otherwise the code itself.
            _selectedMaterial = code ?? "";
            txtMaterialLookup.Text = string.IsNullOrEmpty(_selectedMaterial)
                ? (_language == 0 ? "— استدعاء مادة —" : "— Pick a material —")
                : (_materialNames.TryGetValue(_selectedMaterial, out var nm) && !string.IsNullOrEmpty(nm)
                    ? nm
                    : _selectedMaterial);
        }

        /// Clicking the field opens the search picker.
        private void MaterialLookupPicker_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the popup and then the search control inside it.
            popupMaterialLookup.IsOpen = true;
            searchMaterialLookup.Open();
        }

        /// A material was picked from the searchable list — fill rate and waste.
        private void searchMaterialLookup_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            try
            {
                // A null code is treated as empty, which is the "None" entry.
                var code = e.Code?.Trim() ?? "";
                SetMaterialLookup(code);
                // The form boxes can be missing during early events, and the early return still
                // closes the popup through `finally`.
                if (txtMaterialRate == null || txtWaste == null)
                    return;
                // "None" zeroes the material rate and waste, which removes material cost on the
                // next recalculation.
                if (string.IsNullOrEmpty(code))
                {
                    txtMaterialRate.Text = "0";
                    txtWaste.Text = "0";
                    Calc_Changed(null, null);
                    return;
                }
                // A code not found in `_materialRates` leaves the current rate and waste as they
                // are.
                if (!_materialRates.TryGetValue(code, out var rw))
                    return;
                // The rate is written with four decimals, and the stored waste is multiplied by
                // 100 for the percent box; unit price 12.5 and waste 0.05 become "12.5000" and
                // "5.00".
                txtMaterialRate.Text = rw.Key.ToString("F4", CultureInfo.InvariantCulture);
                txtWaste.Text = (rw.Value * 100m).ToString("F2", CultureInfo.InvariantCulture);
                // Recomputes right away so the cost boxes show the picked material's cost.
                Calc_Changed(null, null);
            }
            catch { /* defensive — never tear down the form over a lookup error */ }
            finally { popupMaterialLookup.IsOpen = false; }
        }

        // Escape in the search box — close without picking.
        private void searchMaterialLookup_SearchClosed(object sender, System.EventArgs e)
        {
            popupMaterialLookup.IsOpen = false;
        }

        // =====================================================================
        //  SAVE
        // =====================================================================

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // An empty `_editId` means this save inserts a new item.
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Editing needs edit permission and adding needs add permission; a denied user gets a
            // message and nothing is written.
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature-limit check runs only for new items, so editing existing items is never
            // blocked by it.
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out var denial)) { msgs.Show(denial); return; }

            try
            {
                var quote = (cmbQuote.SelectedValue as string)?.Trim() ?? "";
                // A quote and a description are required; the other fields may be empty or zero.
                if (string.IsNullOrEmpty(quote))
                { msgs.Show(_language == 0 ? "يرجى اختيار العرض" : "Select a quote"); return; }
                var desc = (txtItemDesc.Text ?? "").Trim();
                if (string.IsNullOrEmpty(desc))
                { msgs.Show(_language == 0 ? "يرجى إدخال وصف البند" : "Enter item description"); return; }

                // Refreshes the displayed costs so they match what is about to be saved.
                Calc_Changed(null, null);
                var category = (cmbCategory.SelectedValue as string)?.Trim() ?? "";
                var unit = (cmbUnit.SelectedValue as string)?.Trim() ?? "";
                // With no status selected, "Pending" is saved.
                var status = (cmbStatus.SelectedValue as string)?.Trim() ?? "Pending";
                var wbs = (txtWbs.Text ?? "").Trim();
                var itemCode = (txtItemCode.Text ?? "").Trim();
                var dsc = DatabaseHelper.SafeString(desc);
                var notes = (txtNotes.Text ?? "").Trim();
                // Costs are recomputed here from the input boxes with the same formula as
                // `Calc_Changed`, not read from its N2 display text.
                decimal qty = Num(txtQty.Text), mr = Num(txtMaterialRate.Text), lr = Num(txtLaborRate.Text),
                        er = Num(txtEquipRate.Text), sr = Num(txtSubRate.Text),
                        wp = Num(txtWaste.Text) / 100m;
                var mc = qty * mr * (1 + wp); var lc2 = qty * lr; var ec = qty * er; var sc = qty * sr;
                var direct = mc + lc2 + ec + sc; var up = qty > 0 ? direct / qty : 0; var tp = direct;

                if (isEdit)
                {
                    // Updates the row found by the edit code, writing decimals through `Inv` so
                    // the SQL always uses "." as decimal point, and stamps the modifying user and
                    // time.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET quote_code=N'{DatabaseHelper.SafeString(quote)}', wbs=N'{DatabaseHelper.SafeString(wbs)}',
                        item_code=N'{DatabaseHelper.SafeString(itemCode)}', category_code=N'{DatabaseHelper.SafeString(category)}', item_desc=N'{dsc}',
                        unit_code=N'{DatabaseHelper.SafeString(unit)}', quantity={Inv(qty)},
                        material_rate={Inv(mr)}, labor_rate={Inv(lr)}, equipment_rate={Inv(er)}, subcontract_rate={Inv(sr)},
                        waste_pct={Inv(wp)}, material_cost={Inv(mc)}, labor_cost={Inv(lc2)}, equipment_cost={Inv(ec)},
                        subcontract_cost={Inv(sc)}, direct_cost={Inv(direct)}, unit_price={Inv(up)}, total_price={Inv(tp)},
                        item_status=N'{status}', notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // The same anonymous object is passed as both arguments of `TrackUpdate`.
                    if (_syncService != null) { var ds = new { code = _editId, quote_code = quote, wbs, itemCode, categoryCode = category, itemDesc = desc, unit, qty, mr, lr, er, sr, wp, mc, lc2, ec, sc, direct, up, tp, status, notes }; _syncService.TrackUpdate(TABLE_NAME, 0, ds, ds); }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // `GenerateSequentialCode` gets the table, code column, "BOQ-" prefix and
                    // width 4 along with the INSERT text, where `@code` marks the code; the code
                    // it returns is shown and sent to sync.
                    var newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "BOQ-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, quote_code, wbs, item_code, category_code, item_desc, unit_code, quantity,
                         material_rate, labor_rate, equipment_rate, subcontract_rate, waste_pct,
                         material_cost, labor_cost, equipment_cost, subcontract_cost, direct_cost, unit_price, total_price,
                         item_status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(quote)}', N'{DatabaseHelper.SafeString(wbs)}', N'{DatabaseHelper.SafeString(itemCode)}', N'{DatabaseHelper.SafeString(category)}', N'{dsc}', N'{DatabaseHelper.SafeString(unit)}', {Inv(qty)},
                         {Inv(mr)}, {Inv(lr)}, {Inv(er)}, {Inv(sr)}, {Inv(wp)},
                         {Inv(mc)}, {Inv(lc2)}, {Inv(ec)}, {Inv(sc)}, {Inv(direct)}, {Inv(up)}, {Inv(tp)},
                         N'{status}', N'{DatabaseHelper.SafeString(notes)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}')", 0, null);
                    if (_syncService != null) { var di = new { code = newCode, quote_code = quote, wbs, itemCode, categoryCode = category, itemDesc = desc, unit, qty, mr, lr, er, sr, wp, mc, lc2, ec, sc, direct, up, tp, status, notes, deleted = false }; _syncService.TrackInsert(TABLE_NAME, 0, di); }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Keep the grid pointed at this quote so the item just saved
                // is visible straight away, instead of an empty grid while
                // the filter still shows a different quote's items.
                cmbFilterQuote.SelectedValue = quote;
                // Reload shows the saved item, then the form returns to new-item mode with this
                // quote carried over.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // =====================================================================
        //  NEW / DELETE
        // =====================================================================

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing the edit code puts the form in new-item mode, so the next save inserts.
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // Carry the grid's quote into the form so adding items quote-by-quote is friction-free.
            var filterQ = (cmbFilterQuote.SelectedValue as string)?.Trim() ?? "";
            if (!string.IsNullOrEmpty(filterQ)) cmbQuote.SelectedValue = filterQ;
            else if (cmbQuote.Items.Count > 0) cmbQuote.SelectedIndex = 0;
            if (cmbCategory.Items.Count > 0) cmbCategory.SelectedIndex = 0;
            if (cmbUnit.Items.Count > 0) cmbUnit.SelectedIndex = 0;
            // The material field goes back to its prompt, but no rate is changed by this call; the
            // rates are zeroed below.
            SetMaterialLookup("");
            // Index 1 matches the "Pending" default from `BuildStatusCombo`.
            if (cmbStatus.Items.Count > 1) cmbStatus.SelectedIndex = 1;
            txtWbs.Text = ""; txtItemCode.Text = ""; txtItemDesc.Text = ""; txtNotes.Text = "";
            txtQty.Text = "0"; txtMaterialRate.Text = "0"; txtLaborRate.Text = "0";
            txtEquipRate.Text = "0"; txtSubRate.Text = "0"; txtWaste.Text = "0";
            // Recomputes so every cost box shows 0.00 for the zeroed inputs.
            Calc_Changed(null, null);
            txtItemDesc.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing happens until a grid item is selected and `_editId` is set.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The user must confirm before anything is written.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا البند؟" : "Delete this item?")) return;
            try
            {
                // Soft delete: the row stays but gets `is_deleted`=1, which the `LoadData` query
                // filters out.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null) { var ds = new { code = _editId, deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, ds, ds); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                // Reload drops the deleted item from the grid, and the form reset clears
                // `_editId`.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and enters edit mode for its code.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A null selection, such as when `_items` is cleared, leaves the form and `_editId`
            // unchanged.
            if (dgData.SelectedItem is BoqRow row)
            {
                _editId = row.Code; txtCode.Text = row.Code;
                cmbQuote.SelectedValue = row.QuoteCode; cmbCategory.SelectedValue = row.CategoryCode;
                cmbUnit.SelectedValue = row.UnitCode; cmbStatus.SelectedValue = row.ItemStatus;
                txtWbs.Text = row.Wbs; txtItemCode.Text = row.ItemCode; txtItemDesc.Text = row.ItemDesc; txtNotes.Text = row.Notes;
                // Values are written with invariant formatting and no grouping, which `Num` reads
                // back with its first parse.
                txtQty.Text = row.Quantity.ToString(CultureInfo.InvariantCulture);
                txtMaterialRate.Text = row.MaterialRate.ToString(CultureInfo.InvariantCulture);
                txtLaborRate.Text = row.LaborRate.ToString(CultureInfo.InvariantCulture);
                txtEquipRate.Text = row.EquipmentRate.ToString(CultureInfo.InvariantCulture);
                txtSubRate.Text = row.SubcontractRate.ToString(CultureInfo.InvariantCulture);
                // The stored fraction is shown as a percent, e.g. 0.1 becomes 10, matching what
                // `BtnSave_Click` divides by 100.
                txtWaste.Text = (row.WastePct * 100m).ToString(CultureInfo.InvariantCulture);
                // The material lookup field is not updated here; only the numbers are recomputed.
                Calc_Changed(null, null);
            }
        }

        // =====================================================================
        //  PRINT / NAV
        // =====================================================================

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing needs at least one loaded item.
                if (_items.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle reuses the dashboard labels and values as they are displayed,
                // including the current language.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblTotalDirect.Text}: {txtTotalDirect.Text} | {lblPriced.Text}: {txtPriced.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Report column widths, heights and side arrays on `App` are reset before this
                // page fills its own values.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                // Widths for the nine printed columns; description gets the most space.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 7; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 2;
                // Column titles are taken from the grid headers, which `ApplyLanguage` sets, so
                // the report follows the page language.
                App.rep_cols[1] = colWbs.Header?.ToString() ?? "";
                App.rep_cols[2] = colItemCode.Header?.ToString() ?? "";
                App.rep_cols[3] = colCategory.Header?.ToString() ?? "";
                App.rep_cols[4] = colDesc.Header?.ToString() ?? "";
                App.rep_cols[5] = colUnit.Header?.ToString() ?? "";
                App.rep_cols[6] = colQty.Header?.ToString() ?? "";
                App.rep_cols[7] = colMaterialCost.Header?.ToString() ?? "";
                App.rep_cols[8] = colDirect.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";

                // Each array has one slot more than the item count. Only `data1` to `data9` are
                // filled below; the rest stay empty.
                int rc = _items.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc];
                App.data5 = new string[rc]; App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc];
                App.data9 = new string[rc]; App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc]; App.data16 = new string[rc];
                App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc];
                App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc]; App.datalast4 = new string[rc];
                App.datalast5 = new string[rc]; App.datalast6 = new string[rc]; App.datalast7 = new string[rc]; App.datalast8 = new string[rc];
                App.datalast9 = new string[rc]; App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];
                // Printed values come from the rows' display properties in grid order.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Wbs;
                    App.data2[i] = _items[i].ItemCode;
                    App.data3[i] = _items[i].CategoryName;
                    App.data4[i] = _items[i].ItemDesc;
                    App.data5[i] = _items[i].UnitName;
                    App.data6[i] = _items[i].QuantityDisplay;
                    App.data7[i] = _items[i].MaterialCostDisplay;
                    App.data8[i] = _items[i].DirectCostDisplay;
                    App.data9[i] = _items[i].StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // Opens the preview modally; the report reads the `App` fields set above.
                var w = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                w.ApplyTheme(_isDarkMode);
                w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        private void BtnHelp_Click(object s, RoutedEventArgs e) { Work_Hub.Windows.ProjectsHelp.Show(this, "PricingBoqPage", _language); }
        /// <summary>
        /// Inside the main desktop window the page is closed through it; otherwise it removes
        /// itself from a content host parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        { var d = Window.GetWindow(this) as desktop; if (d != null) d.CloseCurrentPage(); else if (Parent is ContentControl c) c.Content = null; }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator are still updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Switches the page resource brushes between a dark and a light palette, and is also
        /// reachable from outside through `IThemeable`.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                this.mainGrid.Background = TB("#0F172A");
                this.Resources["PageBackgroundBrush"] = TB("#0F172A");
                this.Resources["CardBackgroundBrush"] = TB("#1E293B");
                this.Resources["GridHeaderBrush"] = TB("#334155");
                this.Resources["LabelForegroundBrush"] = TB("#94A3B8");
                this.Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                this.Resources["GridRowBrush"] = TB("#1E293B");
                this.Resources["GridAltRowBrush"] = TB("#273548");
                this.Resources["GridTextBrush"] = TB("#E2E8F0");
                this.Resources["InputBackgroundBrush"] = TB("#334155");
                this.Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                this.mainGrid.Background = TB("#F1F5F9");
                this.Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                this.Resources["CardBackgroundBrush"] = Brushes.White;
                this.Resources["GridHeaderBrush"] = TB("#475569");
                this.Resources["LabelForegroundBrush"] = TB("#64748B");
                this.Resources["ValueForegroundBrush"] = TB("#1E293B");
                this.Resources["GridRowBrush"] = Brushes.White;
                this.Resources["GridAltRowBrush"] = TB("#F8FAFC");
                this.Resources["GridTextBrush"] = TB("#1E293B");
                this.Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                this.Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The form card's background is set directly, not through a resource.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshes the grid so rows redraw with the new resource brushes.
            dgData.Items.Refresh();
            // Null-conditional because the method is public and may run before the search control
            // exists.
            searchMaterialLookup?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Builds a new brush from a hex color string on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Language 0 gives Arabic text with right-to-left flow; any other value gives English
            // left-to-right.
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "بنود الكميات";
                txtPageSubtitle.Text = "جدول الكميات وتحليل تكلفة كل بند داخل عرض السعر";
                lblGridTitle.Text = "بنود الكميات"; txtStatus.Text = "جاهز";
                lblFilterQuote.Text = "📄 العرض:"; lblFilterCategory.Text = "🗂️ التصنيف:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 الكود:"; lblQuote.Text = "📄 العرض *:"; lblWbs.Text = "🌳 WBS:"; lblItemCode.Text = "🏷️ كود البند:";
                lblCategory.Text = "🗂️ التصنيف:"; lblItemDesc.Text = "📝 وصف البند *:"; lblUnit.Text = "📐 الوحدة:";
                lblMaterialLookup.Text = "🧱 استدعاء مادة:";
                lblQty.Text = "🔢 الكمية:";
                searchMaterialLookup.Language = _language;
                // The prompt is reset only when no material is selected, so a displayed material
                // name is kept.
                if (string.IsNullOrEmpty(_selectedMaterial)) txtMaterialLookup.Text = "— استدعاء مادة —";
                lblMaterialRate.Text = "🧱 سعر مواد:"; lblLaborRate.Text = "👷 سعر عمالة:";
                lblEquipRate.Text = "🚜 سعر معدات:"; lblSubRate.Text = "🤝 سعر مقاول باطن:"; lblWaste.Text = "♻️ الهدر %:"; lblStatus.Text = "🚦 حالة البند:";
                lblMaterialCost.Text = "🧱 تكلفة مواد:"; lblLaborCost.Text = "👷 تكلفة عمالة:";
                lblEquipCost.Text = "🚜 تكلفة معدات:"; lblSubCost.Text = "🤝 تكلفة باطن:";
                lblDirect.Text = "💰 التكلفة المباشرة:"; lblUnitPrice.Text = "🏷️ سعر الوحدة:"; lblTotalPrice.Text = "🧾 الإجمالي:";
                lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد البنود"; lblTotalDirect.Text = "إجمالي التكلفة المباشرة";
                lblPriced.Text = "بنود مسعّرة"; lblPending.Text = "قيد التسعير"; lblAvgCost.Text = "متوسط تكلفة البند";
                // These headers are also read by `BtnPrint_Click` as the report column titles.
                colWbs.Header = "WBS"; colItemCode.Header = "كود البند"; colCategory.Header = "التصنيف";
                colDesc.Header = "وصف البند"; colUnit.Header = "الوحدة"; colQty.Header = "الكمية";
                colMaterialCost.Header = "تكلفة مواد"; colLaborCost.Header = "تكلفة عمالة"; colDirect.Header = "التكلفة المباشرة"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 كل بند يُسعَّر بتكلفته المباشرة فقط — الربح والمصاريف تُضاف على مستوى العرض";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Bill of Quantities";
                txtPageSubtitle.Text = "BOQ items and cost breakdown within a quote";
                lblGridTitle.Text = "BOQ Items"; txtStatus.Text = "Ready";
                lblFilterQuote.Text = "📄 Quote:"; lblFilterCategory.Text = "🗂️ Category:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Code:"; lblQuote.Text = "📄 Quote *:"; lblWbs.Text = "🌳 WBS:"; lblItemCode.Text = "🏷️ Item Code:";
                lblCategory.Text = "🗂️ Category:"; lblItemDesc.Text = "📝 Item Description *:"; lblUnit.Text = "📐 Unit:";
                lblMaterialLookup.Text = "🧱 Pick Material:";
                lblQty.Text = "🔢 Quantity:";
                searchMaterialLookup.Language = _language;
                if (string.IsNullOrEmpty(_selectedMaterial)) txtMaterialLookup.Text = "— Pick a material —";
                lblMaterialRate.Text = "🧱 Material Rate:"; lblLaborRate.Text = "👷 Labor Rate:";
                lblEquipRate.Text = "🚜 Equipment Rate:"; lblSubRate.Text = "🤝 Subcontract Rate:";
                lblWaste.Text = "♻️ Waste %:"; lblStatus.Text = "🚦 Item Status:";
                lblMaterialCost.Text = "🧱 Material Cost:"; lblLaborCost.Text = "👷 Labor Cost:";
                lblEquipCost.Text = "🚜 Equipment Cost:"; lblSubCost.Text = "🤝 Subcontract Cost:";
                lblDirect.Text = "💰 Direct Cost:"; lblUnitPrice.Text = "🏷️ Unit Price:"; lblTotalPrice.Text = "🧾 Total:";
                lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Items"; lblTotalDirect.Text = "Total Direct Cost";
                lblPriced.Text = "Priced"; lblPending.Text = "Pending"; lblAvgCost.Text = "Avg Cost/Item";
                colWbs.Header = "WBS"; colItemCode.Header = "Item Code"; colCategory.Header = "Category";
                colDesc.Header = "Item Description"; colUnit.Header = "Unit"; colQty.Header = "Qty";
                colMaterialCost.Header = "Material Cost"; colLaborCost.Header = "Labor Cost"; colDirect.Header = "Direct Cost"; colStatus.Header = "Status";
                txtHint.Text = "💡 Each item carries direct cost only — profit and overheads are applied at quote level";
            }
        }
    }
}

/*
 * Lists the sales-distribution products from sd_products in a filterable grid and edits them in a
 * form beside it. LoadData reads the rows that are not deleted into _all. ApplyFilter narrows _all
 * by the search box and fills the grid. Selecting a row copies it into the form and sets
 * _editCode, and that value decides whether Save updates or inserts. Save and Delete check screen
 * permissions, write to the database, pass the changed fields to the optional sync tracker, then
 * reload. Texts are Arabic when App.Language is 0 and English otherwise, read once at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.SalesDist
{
    /// <summary>
    /// Sales-distribution item catalogue and selling prices. Changes are
    /// tracked for sync so reps' devices pick them up.
    /// </summary>
    public partial class SdProductsPage : UserControl, Interfaces.IThemeable
    {
        private const string SCREEN = "SdProductsForm";
        private const string TABLE  = "sd_products";

        /// <summary>
        /// One grid line; PriceText and ActiveText are the display strings that both the grid and
        /// Print use.
        /// </summary>
        public class Row
        {
            public string Code { get; set; } = "";
            public string NameAr { get; set; } = "";
            public string NameEn { get; set; } = "";
            public string Unit { get; set; } = "";
            public string Category { get; set; } = "";
            public decimal Price { get; set; }
            /// <summary>
            /// Culture-independent: 1234.5 becomes "1,234.50" whatever the user's regional settings
            /// are.
            /// </summary>
            public string PriceText => Price.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
            public bool Active { get; set; }
            /// <summary>
            /// Filled in LoadData in the page's language, so it is fixed per load rather than
            /// computed on demand.
            /// </summary>
            public string ActiveText { get; set; } = "";
        }

        List<Row> _all = new();
        int _language;
        bool _isDarkMode;
        /// <summary>
        /// Set by row selection and after a successful save; Save and Delete both read it to know
        /// which item they act on.
        /// </summary>
        string _editCode = ""; // "" = not editing an existing row (new item mode)
        /// <summary>
        /// Stays null when there is no connection string or construction throws; every tracking
        /// call uses ?. so saving still works without sync.
        /// </summary>
        SyncService? _sync;

        public SdProductsPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If the guard refuses, the constructor stops here: no sync tracker, no texts, no
            // data, so the page stays empty.
            if (!Sd.Guard(this, SCREEN, _language)) return;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        void St(string m, bool ok)
        {
            Sd.Status(txtStatusBar, statusIndicator, m, ok);
        }

        void LoadData()
        {
            try
            {
                // ISNULL makes a missing price 0, a missing is_active count as active and a
                // missing is_deleted count as not deleted; soft-deleted rows never reach _all.
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, name_ar, name_en, unit, category, ISNULL(price,0) AS price,
                        ISNULL(is_active,1) AS is_active FROM {TABLE} WHERE ISNULL(is_deleted,0) = 0 ORDER BY name_ar");
                _all = dt.Rows.Cast<System.Data.DataRow>().Select(r => new Row
                {
                    Code = Sd.Str(r["code"]),
                    NameAr = Sd.Str(r["name_ar"]),
                    NameEn = Sd.Str(r["name_en"]),
                    Unit = Sd.Str(r["unit"]),
                    Category = Sd.Str(r["category"]),
                    Price = Sd.Dec(r["price"]),
                    Active = Convert.ToBoolean(r["is_active"]),
                    ActiveText = Convert.ToBoolean(r["is_active"]) ? (_language == 0 ? "✅ نشط" : "✅ Active") : (_language == 0 ? "⏸️ متوقف" : "⏸️ Inactive")
                }).ToList();
                // Re-applies the current search text so a reload after Save or Delete keeps the
                // user's filter.
                ApplyFilter();
                St(_language == 0 ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        void ApplyFilter()
        {
            string q = (txtSearch.Text ?? "").Trim();
            // An empty query shows _all itself; otherwise a case-insensitive substring match on
            // code, both names and category, but not unit. For example "oil" matches English name
            // "Olive Oil".
            var rows = q.Length == 0 ? _all : _all.Where(r =>
                r.Code.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                r.NameAr.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                r.NameEn.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                r.Category.Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
            dgMain.ItemsSource = rows;
            // The count is of the filtered rows, not of _all.
            txtCount.Text = _language == 0 ? $"{rows.Count} صنف" : $"{rows.Count} item(s)";
        }

        void TxtSearch_TextChanged(object s, TextChangedEventArgs e) => ApplyFilter();

        void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A cleared selection (null) returns here, leaving the form and _editCode unchanged.
            if (dgMain.SelectedItem is not Row r) return;
            _editCode = r.Code;
            txtCode.Text = r.Code;
            // The code is the key in the UPDATE and DELETE WHERE clauses, so it is locked while an
            // existing item is loaded.
            txtCode.IsEnabled = false;
            txtNameAr.Text = r.NameAr;
            txtNameEn.Text = r.NameEn;
            txtUnit.Text = r.Unit;
            txtCategory.Text = r.Category;
            // Plain edit format: 12.50 shows as "12.5" and 3 as "3".
            txtPrice.Text = r.Price.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            chkActive.IsChecked = r.Active;
        }

        void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // An empty _editCode switches Save into insert mode.
            _editCode = "";
            dgMain.SelectedItem = null;
            txtCode.IsEnabled = true;
            txtCode.Text = ""; txtNameAr.Text = ""; txtNameEn.Text = ""; txtUnit.Text = "";
            txtCategory.Text = ""; txtPrice.Text = ""; chkActive.IsChecked = true;
            txtCode.Focus();
        }

        void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool editing = _editCode.Length > 0;
            // Existing items need edit permission, new ones need add permission.
            if (editing ? !PermissionGate.CanEditScreen(Sd.Module, SCREEN)
                        : !PermissionGate.CanAddScreen(Sd.Module, SCREEN))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            string code = (txtCode.Text ?? "").Trim();
            string nameAr = (txtNameAr.Text ?? "").Trim();
            string nameEn = (txtNameEn.Text ?? "").Trim();
            string unit = (txtUnit.Text ?? "").Trim();
            string category = (txtCategory.Text ?? "").Trim();
            decimal price = Sd.ParseDec(txtPrice.Text);
            if (code.Length == 0 || nameAr.Length == 0) { msgs.Show(_language == 0 ? "الكود والاسم بالعربية مطلوبان" : "Code and Arabic name are required"); return; }
            if (price < 0) { msgs.Show(_language == 0 ? "السعر لا يكون سالباً" : "Price cannot be negative"); return; }
            try
            {
                if (!editing)
                {
                    // Runs only on insert and counts every row with this code, soft-deleted ones
                    // included, so a deleted item's code cannot be reused for a new item.
                    int dup = DatabaseHelper.ExecuteScalar<int>($@"SELECT COUNT(*) FROM {TABLE} WHERE code = N'{DatabaseHelper.SafeString(code)}'");
                    if (dup > 0) { msgs.Show(_language == 0 ? "هذا الكود مستخدم لصنف آخر" : "This code is already used"); return; }
                }
                bool active = chkActive.IsChecked == true;
                var ps = new[] { Sd.P("@c", code), Sd.P("@ar", nameAr), Sd.P("@en", nameEn), Sd.P("@u", unit),
                    Sd.P("@cat", category), Sd.P("@p", price), Sd.P("@a", active) };
                // The update also sets is_deleted back to 0 for the row.
                if (editing)
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE sd_products SET name_ar=@ar, name_en=@en, unit=@u, category=@cat, price=@p, is_active=@a, is_deleted=0
                        WHERE code=@c", ps);
                else
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO {TABLE} (code, name_ar, name_en, unit, category, price, is_active, is_deleted, company_id, created_by, Iding, pc_nm)
                        VALUES (@c, @ar, @en, @u, @cat, @p, @a, 0, {App.CompanyId}, {App.UserCode}, {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')", ps);

                // Carries only the saved fields, with record id 0; for an update the same object
                // is passed as both arguments of TrackUpdate.
                var jRow = new { code, name_ar = nameAr, name_en = nameEn, unit, category, price, is_active = active, is_deleted = false };
                if (editing) _sync?.TrackUpdate(TABLE, 0, jRow, jRow);
                else _sync?.TrackInsert(TABLE, 0, jRow);

                // After an insert the form stays on the new item, so the next Save updates it
                // instead of failing the duplicate check.
                _editCode = code;
                txtCode.IsEnabled = false;
                LoadData();
                St(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no item loaded, Delete does nothing.
            if (_editCode.Length == 0) return;
            if (!PermissionGate.CanDeleteScreen(Sd.Module, SCREEN)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? $"حذف الصنف «{_editCode}»؟ الأوردرات السابقة تحتفظ باسمه وسعره." : $"Delete item '{_editCode}'? Past orders keep its name and price.")) return;
            try
            {
                // Only flags the row, so LoadData hides it while the row itself stays in the
                // table.
                DatabaseHelper.ExecuteNonQuery("UPDATE sd_products SET is_deleted = 1 WHERE code = @c", Sd.P("@c", _editCode));
                // Tracks just the code and the deleted flag.
                _sync?.TrackUpdate(TABLE, 0, new { code = _editCode, is_deleted = true }, new { code = _editCode, is_deleted = true });
                // Resets the form and _editCode before reloading, so a second Delete click cannot
                // act on the same code.
                BtnNew_Click(s, e);
                LoadData();
                St(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Prints what the grid currently shows, so the search filter applies; a null
            // ItemsSource gives an empty list.
            var rows = (dgMain.ItemsSource as IEnumerable<Row>)?
                .Select(r => new[] { r.Code, r.NameAr, r.NameEn, r.Unit, r.Category, r.PriceText, r.ActiveText })
                .ToList() ?? new List<string[]>();
            // Headers come from the grid columns, so the printout follows the page language; the
            // numeric array holds one weight per column in the same order as the headers.
            Sd.Print(txtPageTitle.Text, txtCount.Text, new[] { colCode.Header?.ToString() ?? "", colNameAr.Header?.ToString() ?? "", colNameEn.Header?.ToString() ?? "", colUnit.Header?.ToString() ?? "", colCategory.Header?.ToString() ?? "", colPrice.Header?.ToString() ?? "", colActive.Header?.ToString() ?? "" }, new[] { 2d, 4d, 4d, 2d, 3d, 2d, 2d }, rows, _isDarkMode);
        }

        void BtnHelp_Click(object s, RoutedEventArgs e) =>
            Windows.ProjectsHelp.Show(this, "SdProductsPage", _language);
        /// <summary>
        /// Only hides the page; the form contents, filter and loaded rows stay as they are.
        /// </summary>
        void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        void BtnClose_Click(object s, RoutedEventArgs e) => Sd.Close(this);

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so Print uses the current theme.
            _isDarkMode = isDarkMode;
            Sd.ApplyTheme(this, mainGrid, isDarkMode, cardHeader, cardEditor, cardGrid);
        }

        void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic mirrors the whole page layout right to left.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "الأصناف والأسعار" : "Items & Prices";
            txtPageSubtitle.Text = ar ? "قائمة أصناف الشركة وسعر البيع — تظهر للمندوب عند تنزيل الأوردر"
                                      : "Company items and selling price — shown to reps when placing orders";
            lblCode.Text = ar ? "الكود *" : "Code *";
            lblNameAr.Text = ar ? "الاسم بالعربية *" : "Arabic name *";
            lblNameEn.Text = ar ? "الاسم بالإنجليزية" : "English name";
            lblUnit.Text = ar ? "الوحدة" : "Unit";
            lblCategory.Text = ar ? "الفئة" : "Category";
            lblPrice.Text = ar ? "سعر البيع *" : "Price *";
            chkActive.Content = ar ? "نشط" : "Active";
            txtNewBtn.Text = ar ? "➕ جديد" : "➕ New";
            txtSaveBtn.Text = ar ? "💾 حفظ" : "💾 Save";
            txtDeleteBtn.Text = ar ? "🗑️ حذف" : "🗑️ Delete";
            txtPrintBtn.Text = ar ? "🖨️ طباعة" : "🖨️ Print";
            lblSearch.Text = ar ? "🔍 بحث:" : "🔍 Search:";
            colCode.Header = ar ? "الكود" : "Code";
            colNameAr.Header = ar ? "الاسم بالعربية" : "Arabic name";
            colNameEn.Header = ar ? "الاسم بالإنجليزية" : "English name";
            colUnit.Header = ar ? "الوحدة" : "Unit";
            colCategory.Header = ar ? "الفئة" : "Category";
            colPrice.Header = ar ? "السعر" : "Price";
            colActive.Header = ar ? "الحالة" : "Status";
            // Overwritten by LoadData's status message right after construction.
            txtStatusBar.Text = ar ? "جاهز" : "Ready";
            txtHint.Text = ar ? "💡 الصنف المتوقف يختفي من شاشة الأوردر في الجوال ولا يُحذف من الأوردرات السابقة"
                               : "💡 An inactive item disappears from the mobile order screen; past orders keep it";
        }
    }
}

/*
 * Lists client returns within a date range, lets the user add, edit or mark one item-level return
 * as deleted, and reports each change to a sync tracker. The constructor checks access and fills
 * the lookups while _loading is set, then LoadData queries the range into _all. ApplyFilter
 * narrows _all in memory by the search box before showing it in the grid. Selecting a grid row
 * copies it into the editor and sets _editCode, which decides whether Save updates or inserts.
 * Amount is proposed as quantity times the item's current price but stays editable, and save and
 * delete both clear the editor and reload.
 */
using System.Data.SqlClient;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.SalesDist;

/// <summary>مرتجعات العملاء — بالصنف على مستوى الكمية، وتُخصم قيمتها من مديونية العميل.</summary>
public partial class SdReturnsPage : UserControl, IThemeable
{
    /// <summary>
    /// Quantities and amounts are formatted with the invariant culture, so the decimal point does
    /// not depend on the machine's regional settings.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private const string SCREEN = "SdReturnsForm";
    private const string TABLE = "sd_returns";

    /// <summary>
    /// 0 selects Arabic and any other value English, as every language ternary in the page tests
    /// `_language == 0`.
    /// </summary>
    private int _language;
    private bool _isDarkMode;
    /// <summary>
    /// Set while the page itself changes controls, so the change handlers return early. Without it,
    /// setting the date pickers would reload mid-setup, and loading a row would recompute and
    /// overwrite its stored amount.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Stays null when there is no connection string or the service cannot be created, and every
    /// tracking call uses `?.` so saving still works without it.
    /// </summary>
    private SyncService? _sync;
    /// <summary>
    /// The last query result for the date range; searching filters this list and does not query
    /// again.
    /// </summary>
    private List<Row> _all = new();
    private List<Sd.ProductInfo> _products = new();
    /// <summary>
    /// Empty means the editor holds a new return; otherwise it is the code of the row being edited,
    /// used as the key for update and delete.
    /// </summary>
    private string _editCode = "";

    /// <summary>
    /// One grid line; the Text properties give the strings shown in the grid and sent to printing.
    /// </summary>
    public class Row
    {
        public string Code { get; set; } = "";
        public DateTime? Date { get; set; }
        public string ClientCode { get; set; } = "";
        public string Client { get; set; } = "";
        public string OrderCode { get; set; } = "";
        public string RepCode { get; set; } = "";
        public string Rep { get; set; } = "";
        public string ProductCode { get; set; } = "";
        public string Product { get; set; } = "";
        public decimal Qty { get; set; }
        public decimal Amount { get; set; }
        public string Notes { get; set; } = "";
        public string DateText => Date?.ToString("yyyy-MM-dd") ?? "";
        /// <summary>
        /// "0.##" drops trailing zeros: 2.50 shows as "2.5" and 3 as "3".
        /// </summary>
        public string QtyText => Qty.ToString("0.##", Inv);
        /// <summary>
        /// N2 with invariant culture adds group separators and two decimals: 1234.5 shows as
        /// "1,234.50".
        /// </summary>
        public string AmountText => Amount.ToString("N2", Inv);
    }

    public SdReturnsPage()
    {
        InitializeComponent();
        _language = App.Language;
        _isDarkMode = App.IsDarkMode;
        // When the guard fails, setup stops here and nothing is loaded.
        if (!Sd.Guard(this, SCREEN, _language)) return;
        // Any failure to create the sync service is ignored, leaving _sync null.
        try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
        ApplyLanguage();
        ApplyTheme(_isDarkMode);

        _loading = true;
        cmbClient.ItemsSource = Sd.Clients(_language, false);
        cmbRepE.ItemsSource = Sd.Reps(_language);
        _products = Sd.Products(_language);
        // Each option carries the product code as Id and shows the name with the code appended, so
        // items with the same name can still be told apart.
        cmbProduct.ItemsSource = _products.Select(p => new LookupOption { Id = p.Code, Name = p.Name + " (" + p.Code + ")" }).ToList();
        dpDate.SelectedDate = DateTime.Today;
        // The default range runs from the first day of the current month to today.
        dpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        dpTo.SelectedDate = DateTime.Today;
        _loading = false;
        // Runs after _loading is cleared, so this is the single initial load.
        LoadData();
    }

    private void St(string m, bool ok) => Sd.Status(txtStatusBar, statusIndicator, m, ok);

    private void LoadData()
    {
        try
        {
            // NULLIF turns an empty name into NULL so ISNULL falls back to the other language's
            // name.
            string an = _language == 0 ? "ISNULL(NULLIF(c.client_name_ar,''), c.client_name_en)" : "ISNULL(NULLIF(c.client_name_en,''), c.client_name_ar)";
            // Empty pickers fall back to the last 30 days; both bounds are taken as dates, and
            // BETWEEN includes both ends.
            var from = (dpFrom.SelectedDate ?? DateTime.Today.AddDays(-30)).Date;
            var to = (dpTo.SelectedDate ?? DateTime.Today).Date;
            // Rows flagged deleted are left out; the newest date comes first, with Id breaking
            // ties. The only interpolated pieces come from code, and the dates are passed as
            // parameters.
            var dt = DatabaseHelper.ExecuteQuery($@"
SELECT x.code, x.ret_date, x.client_code, {an} AS client_name, x.order_code, x.rep_emp, {Sd.EmpNameCol(_language)} AS rep_name,
       x.product_code, x.product_name, ISNULL(x.qty,0) AS qty, ISNULL(x.amount,0) AS amount, x.reason
  FROM {TABLE} x
  LEFT JOIN rep_clients c ON c.code = x.client_code
  LEFT JOIN employees e ON e.emp_code = x.rep_emp
 WHERE ISNULL(x.is_deleted,0) = 0 AND x.ret_date BETWEEN @f AND @t
 ORDER BY x.ret_date DESC, x.Id DESC", Sd.P("@f", from), Sd.P("@t", to));
            _all = dt.Rows.Cast<System.Data.DataRow>().Select(r => new Row
            {
                Code = Sd.Str(r["code"]), Date = Sd.Dt(r["ret_date"]), ClientCode = Sd.Str(r["client_code"]),
                Client = Sd.Str(r["client_name"]), OrderCode = Sd.Str(r["order_code"]), RepCode = Sd.Str(r["rep_emp"]),
                Rep = Sd.Str(r["rep_name"]), ProductCode = Sd.Str(r["product_code"]), Product = Sd.Str(r["product_name"]),
                Qty = Sd.Dec(r["qty"]), Amount = Sd.Dec(r["amount"]), Notes = Sd.Str(r["reason"])
            }).ToList();
            // Reapplies the current search text to the freshly loaded rows.
            ApplyFilter();
            St(_language == 0 ? "تم التحميل" : "Loaded", true);
        }
        catch (Exception ex) { St(ex.Message, false); }
    }

    private List<Row> Filtered()
    {
        // An empty search returns _all itself rather than a copy.
        string q = txtSearch.Text?.Trim() ?? "";
        if (q.Length == 0) return _all;
        // A row matches when the text occurs, ignoring case, in its client, code, item, rep or
        // order.
        return _all.Where(r => r.Client.Contains(q, StringComparison.OrdinalIgnoreCase) || r.Code.Contains(q, StringComparison.OrdinalIgnoreCase)
            || r.Product.Contains(q, StringComparison.OrdinalIgnoreCase) || r.Rep.Contains(q, StringComparison.OrdinalIgnoreCase)
            || r.OrderCode.Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    private void ApplyFilter()
    {
        var f = Filtered();
        dgMain.ItemsSource = f;
        // Count and total cover only the filtered rows; printing reuses this text.
        txtTotals.Text = _language == 0 ? $"{f.Count} مرتجع — الإجمالي {f.Sum(r => r.Amount):N2}"
                                        : $"{f.Count} return(s) — total {f.Sum(r => r.Amount):N2}";
    }

    private void TxtSearch_TextChanged(object s, TextChangedEventArgs e) { if (_loading) return; ApplyFilter(); }
    private void Range_Changed(object s, SelectionChangedEventArgs e) { if (_loading) return; LoadData(); }

    private void FillOrders(string client)
    {
        // The first entry has an empty Id, so "none" stands for a return with no order.
        var items = new List<LookupOption> { new() { Id = "", Name = _language == 0 ? "— بدون —" : "— none —" } };
        if (client.Length > 0)
        {
            try
            {
                // Offers only the client's 50 most recent orders with status Delivered or Partial.
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT TOP 50 order_code, ordered_at FROM sd_orders
                        WHERE client_code = @c AND ISNULL(is_deleted,0)=0 AND status IN ('Delivered','Partial') ORDER BY ordered_at DESC",
                    Sd.P("@c", client));
                foreach (System.Data.DataRow r in dt.Rows)
                    items.Add(new LookupOption { Id = Sd.Str(r["order_code"]), Name = $"{Sd.Str(r["order_code"])} — {Sd.Dt(r["ordered_at"])?.ToString("yyyy-MM-dd")}" });
            }
            catch { }
        }
        // Resets the selection to "none" each time the list is rebuilt.
        cmbOrder.ItemsSource = items; cmbOrder.SelectedIndex = 0;
    }

    private void CmbClient_SelectionChanged(object s, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        // Changing the client rebuilds the order list, so any order chosen for the previous client
        // is dropped.
        FillOrders(cmbClient.SelectedValue?.ToString() ?? "");
    }

    /// <summary>سعر الصنف المختار (سعر المرتجع = سعر البيع الحالي).</summary>
    private decimal CurrentPrice()
    {
        string code = cmbProduct.SelectedValue?.ToString() ?? "";
        // Returns 0 when no item is selected or its code is not in the loaded product list.
        return _products.FirstOrDefault(p => p.Code == code)?.Price ?? 0m;
    }

    private void CmbProduct_SelectionChanged(object s, SelectionChangedEventArgs e) => RecalcAmount();
    private void TxtQty_TextChanged(object s, TextChangedEventArgs e) => RecalcAmount();
    private void RecalcAmount()
    {
        if (_loading) return;
        decimal q = Sd.ParseDec(txtQty.Text), price = CurrentPrice();
        // The amount is only overwritten when both quantity and price are positive; otherwise the
        // typed amount stays. Example: quantity 3 at price 12.50 gives "37.5".
        if (q > 0 && price > 0) txtAmount.Text = Math.Round(q * price, 2).ToString("0.##", Inv);
    }

    private void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
    {
        if (dgMain.SelectedItem is not Row r) return;
        // Suppresses the client and amount handlers while the row's stored values are copied in.
        _loading = true;
        try
        {
            _editCode = r.Code;
            // FillOrders is called directly because the client handler is suppressed here.
            cmbClient.SelectedValue = r.ClientCode; FillOrders(r.ClientCode);
            cmbOrder.SelectedValue = r.OrderCode;
            // The stored order may be missing from the list, for example when it is no longer
            // Delivered or Partial or is older than the top 50. It is then appended under its bare
            // code, so the selection and a later save keep it.
            if (cmbOrder.SelectedValue == null && r.OrderCode.Length > 0)
            {
                var ol = (cmbOrder.ItemsSource as IEnumerable<LookupOption>)?.ToList() ?? new List<LookupOption>();
                ol.Add(new LookupOption { Id = r.OrderCode, Name = r.OrderCode });
                cmbOrder.ItemsSource = ol;
                cmbOrder.SelectedValue = r.OrderCode;
            }
            cmbRepE.SelectedValue = r.RepCode;
            cmbProduct.SelectedValue = r.ProductCode;
            dpDate.SelectedDate = r.Date;
            txtQty.Text = r.Qty.ToString("0.##", Inv);
            txtAmount.Text = r.Amount.ToString("0.##", Inv);
            txtNotes.Text = r.Notes;
        }
        finally { _loading = false; }
    }

    private void BtnNew_Click(object s, RoutedEventArgs e)
    {
        // An empty code makes the next save an insert.
        _editCode = "";
        dgMain.SelectedItem = null;
        cmbClient.SelectedIndex = -1; cmbClient.Text = "";
        // The order list stays empty until a client is chosen again.
        cmbOrder.ItemsSource = null;
        cmbRepE.SelectedIndex = -1; cmbRepE.Text = "";
        cmbProduct.SelectedIndex = -1; cmbProduct.Text = "";
        dpDate.SelectedDate = DateTime.Today;
        txtQty.Text = ""; txtAmount.Text = ""; txtNotes.Text = "";
    }

    private void BtnSave_Click(object s, RoutedEventArgs e)
    {
        bool editing = _editCode.Length > 0;
        // Editing needs edit permission and a new return needs add permission.
        if (editing ? !PermissionGate.CanEditScreen(Sd.Module, SCREEN) : !PermissionGate.CanAddScreen(Sd.Module, SCREEN))
        { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }

        bool ar = _language == 0;
        string client = cmbClient.SelectedValue?.ToString() ?? "";
        string product = cmbProduct.SelectedValue?.ToString() ?? "";
        decimal qty = Sd.ParseDec(txtQty.Text), amount = Sd.ParseDec(txtAmount.Text);
        string notes = (txtNotes.Text ?? "").Trim();
        if (client.Length == 0) { msgs.Show(ar ? "اختر العميل" : "Select the client"); return; }
        if (product.Length == 0) { msgs.Show(ar ? "اختر الصنف" : "Select the item"); return; }
        if (qty <= 0) { msgs.Show(ar ? "أدخل الكمية" : "Enter the quantity"); return; }
        // Zero is allowed, for example when the item has no price, but negative amounts are
        // refused.
        if (amount < 0) { msgs.Show(ar ? "المبلغ لا يكون سالباً" : "Amount cannot be negative"); return; }
        if (notes.Length == 0) { msgs.Show(ar ? "سبب المرتجع إجباري" : "The reason is required"); return; }

        // The item name is stored with the return, falling back to the code when the product is
        // not in the loaded list.
        string prodName = _products.FirstOrDefault(p => p.Code == product)?.Name ?? product;
        var date = (dpDate.SelectedDate ?? DateTime.Today).Date;
        string order = cmbOrder.SelectedValue?.ToString() ?? "", repE = cmbRepE.SelectedValue?.ToString() ?? "";
        // A new code is generated only for inserts; edits keep the existing code.
        string code = editing ? _editCode : Sd.NewCode("RET");
        try
        {
            // An empty order or rep is stored as NULL.
            var par = new[] { Sd.P("@code", code), Sd.P("@cl", client), Sd.P("@o", order.Length > 0 ? order : null),
                Sd.P("@r", repE.Length > 0 ? repE : null), Sd.P("@pc", product), Sd.P("@pn", prodName),
                Sd.P("@q", qty), Sd.P("@a", amount), Sd.P("@rs", notes), Sd.P("@d", date) };
            // The update leaves company, creator and machine columns as they were; only the insert
            // sets them, from the current company, user and machine name.
            if (editing)
                DatabaseHelper.ExecuteNonQuery(@"UPDATE sd_returns SET client_code=@cl, order_code=@o, rep_emp=@r, product_code=@pc, product_name=@pn, qty=@q, amount=@a, reason=@rs, ret_date=@d
                        WHERE code=@code", par);
            else
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO {TABLE} (code, client_code, order_code, rep_emp, product_code, product_name, qty, amount, reason, ret_date, is_deleted, company_id, created_by, Iding, pc_nm)
                        VALUES (@code, @cl, @o, @r, @pc, @pn, @q, @a, @rs, @d, 0, @cid, @uc, @uc, @pcn)",
                    par.Concat(new[] { Sd.P("@cid", App.CompanyId), Sd.P("@uc", App.UserCode), Sd.P("@pcn", Environment.MachineName) }).ToArray());

            // Carries the saved values to the sync tracker, with the date as invariant
            // "yyyy-MM-dd"; the update call passes the same object for both arguments.
            var pk = new { code, client_code = client, order_code = order, rep_emp = repE, product_code = product, product_name = prodName, qty, amount, reason = notes, ret_date = date.ToString("yyyy-MM-dd", Inv), is_deleted = false };
            if (editing) _sync?.TrackUpdate(TABLE, 0, pk, pk); else _sync?.TrackInsert(TABLE, 0, pk);

            // Clearing first and then reloading shows the saved row, and the status set afterwards
            // replaces the "Loaded" message.
            BtnNew_Click(s, e); LoadData();
            St((ar ? "✅ تم الحفظ — " : "✅ Saved — ") + code, true);
        }
        catch (Exception ex) { St(ex.Message, false); }
    }

    private void BtnDelete_Click(object s, RoutedEventArgs e)
    {
        // Does nothing unless a row is loaded in the editor.
        if (_editCode.Length == 0) return;
        if (!PermissionGate.CanDeleteScreen(Sd.Module, SCREEN))
        { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
        if (!msk_ask.Show(_language == 0 ? "حذف المرتجع " + _editCode + "؟" : "Delete return " + _editCode + "?")) return;
        try
        {
            // The row is only flagged, and it disappears because LoadData skips flagged rows.
            DatabaseHelper.ExecuteNonQuery("UPDATE sd_returns SET is_deleted = 1 WHERE code = @c", Sd.P("@c", _editCode));
            // The tracker receives only the code and the flag.
            var pk = new { code = _editCode, is_deleted = true };
            _sync?.TrackUpdate(TABLE, 0, pk, pk);
            BtnNew_Click(s, e); LoadData();
            St(_language == 0 ? "تم الحذف" : "Deleted", true);
        }
        catch (Exception ex) { St(ex.Message, false); }
    }

    private void BtnPrint_Click(object s, RoutedEventArgs e)
    {
        // Prints the same filtered rows as the grid, each cell as display text in column order.
        var rows = Filtered().Select(r => new[] { r.Code, r.DateText, r.Client, r.OrderCode, r.Rep, r.Product, r.QtyText, r.AmountText, r.Notes }).ToList();
        // Headers are read from the grid columns, so the printout follows the current language;
        // the nine widths line up with the nine columns.
        Sd.Print(txtPageTitle.Text, txtTotals.Text,
            new[] { colCode.Header?.ToString() ?? "", colDate.Header?.ToString() ?? "", colClient.Header?.ToString() ?? "", colOrder.Header?.ToString() ?? "",
                    colRep.Header?.ToString() ?? "", colProduct.Header?.ToString() ?? "", colQty.Header?.ToString() ?? "", colAmount.Header?.ToString() ?? "", colNotes.Header?.ToString() ?? "" },
            new double[] { 3, 2, 4, 3, 3, 4, 1, 2, 3 }, rows, _isDarkMode);
    }

    private void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, nameof(SdReturnsPage), _language);
    /// <summary>
    /// Minimizing only collapses the control, which keeps its state.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
    private void BtnClose_Click(object s, RoutedEventArgs e) => Sd.Close(this);

    public void ApplyTheme(bool isDarkMode)
    {
        // The mode is kept so that printing uses the current theme.
        _isDarkMode = isDarkMode;
        Sd.ApplyTheme(this, mainGrid, isDarkMode, cardHeader, cardEditor, cardGrid);
    }

    private void ApplyLanguage()
    {
        bool ar = _language == 0;
        // Arabic lays the page out right to left.
        FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        txtPageTitle.Text = ar ? "المرتجعات" : "Returns";
        txtPageSubtitle.Text = ar ? "مرتجعات العملاء بالصنف والكمية — تُخصم قيمتها من مديونية العميل" : "Client returns by item and quantity — the value is deducted from the client's balance";
        lblClient.Text = ar ? "العميل *" : "Client *"; lblOrder.Text = ar ? "الأوردر (اختياري)" : "Order (optional)";
        lblRepE.Text = ar ? "المندوب" : "Rep"; lblDate.Text = ar ? "التاريخ *" : "Date *";
        lblAmount.Text = ar ? "المبلغ *" : "Amount *"; lblProduct.Text = ar ? "الصنف *" : "Item *";
        lblQty.Text = ar ? "الكمية *" : "Qty *"; lblNotes.Text = ar ? "السبب *" : "Reason *";
        txtNewBtn.Text = ar ? "➕ جديد" : "➕ New"; txtSaveBtn.Text = ar ? "💾 حفظ" : "💾 Save";
        txtDeleteBtn.Text = ar ? "🗑️ حذف" : "🗑️ Delete"; txtPrintBtn.Text = ar ? "🖨️ طباعة" : "🖨️ Print";
        lblFrom.Text = ar ? "من:" : "From:"; lblTo.Text = ar ? "إلى:" : "To:";
        colCode.Header = ar ? "الكود" : "Code"; colDate.Header = ar ? "التاريخ" : "Date";
        colClient.Header = ar ? "العميل" : "Client"; colOrder.Header = ar ? "الأوردر" : "Order";
        colRep.Header = ar ? "المندوب" : "Rep"; colProduct.Header = ar ? "الصنف" : "Item";
        colQty.Header = ar ? "الكمية" : "Qty"; colAmount.Header = ar ? "المبلغ" : "Amount"; colNotes.Header = ar ? "السبب" : "Reason";
        txtStatusBar.Text = ar ? "جاهز" : "Ready";
        txtHint.Text = ar ? "💡 المرتجع لا يغيّر الأوردر الأصلي — يُخصم من رصيد العميل فقط" : "💡 A return does not change the original order — it only reduces the client's balance";
    }
}

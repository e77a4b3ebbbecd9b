/*
 * Lists orders whose order time falls in a chosen date window and filters them in memory. It also
 * records fulfilment actions on the selected order: assigning a delivery rep, saving an accounting
 * invoice, full or partial delivery, not delivered, and cancel. The constructor loads the lookups
 * first and then calls LoadData, which queries the orders, works out overdue and age values, and
 * hands the list to ApplyFilter to bind the grid and build the KPI line. Selecting an order loads
 * its lines into _lines, and Deliver later reads the quantities typed into them. Each write goes
 * through UpdateOrder and then Reselect, which reloads everything and selects the same order again
 * by code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.SalesDist;

/// <summary>الأوردرات — العمود الفقري: مَن نزّل، مَن ينفّذ، حالة التنفيذ.</summary>
public partial class SdOrdersPage : UserControl, IThemeable
{
    /// <summary>
    /// Screen key passed both to Sd.Guard at startup and to PermissionGate.CanEditScreen before
    /// every edit.
    /// </summary>
    private const string SCREEN = "SdOrdersForm";
    private int _language;
    private bool _isDarkMode;
    /// <summary>
    /// True only while LoadLookups fills the combos and date pickers, so their change handlers do
    /// not run ApplyFilter or LoadData against half-filled controls.
    /// </summary>
    private bool _loading = false;
    /// <summary>
    /// Stays null when App.dbConns is empty or construction throws; every TrackUpdate call uses ?.
    /// so database writes still happen without tracking.
    /// </summary>
    private readonly SyncService? _sync;
    /// <summary>
    /// Every order in the date window, unfiltered; Filtered and the KPIs work from this list
    /// without querying again.
    /// </summary>
    private List<OrderRow> _all = new();
    /// <summary>
    /// Lines of the selected order; the Delivered values the user types into the grid live here
    /// until Deliver reads them.
    /// </summary>
    private List<LineRow> _lines = new();
    /// <summary>
    /// Starts at 24 and is replaced by Sd.OverdueHours in LoadLookups and on Refresh; LoadData uses
    /// it to set the Overdue flag.
    /// </summary>
    private int _overdueHours = 24;

    public SdOrdersPage()
    {
        InitializeComponent();
        _language = App.Language;
        _isDarkMode = App.IsDarkMode;
        // When Sd.Guard returns false the constructor stops here, so no language, theme, lookups
        // or data are applied.
        if (!Sd.Guard(this, SCREEN, _language)) return;
        try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
        // Lookups come before LoadData because LoadData reads dpFrom, dpTo and _overdueHours, and
        // ApplyFilter reads the combo selections.
        LoadLookups();
        LoadData();
    }

    /// <summary>
    /// Forwards a message and success flag to the shared status-bar helper together with this
    /// page's status controls.
    /// </summary>
    private void St(string m, bool ok) => Sd.Status(txtStatusBar, statusIndicator, m, ok);

    private void LoadLookups()
    {
        // The finally block clears the flag even when a lookup throws, so the filters do not stay
        // dead.
        _loading = true;
        try
        {
            bool ar = _language == 0;
            // Two sentinel entries: "" means no status filter, and "OPEN" is matched in Filtered
            // through Sd.IsOpen instead of by equality.
            var st = new List<LookupOption> { new() { Id = "", Name = ar ? "كل الحالات" : "All statuses" },
                                              new() { Id = "OPEN", Name = ar ? "المفتوحة فقط" : "Open only" } };
            st.AddRange(Sd.AllStatuses.Select(s => new LookupOption { Id = s, Name = Sd.StatusName(s, _language) }));
            cmbStatus.ItemsSource = st; cmbStatus.SelectedIndex = 0;
            cmbArea.ItemsSource = Sd.Territories(_language, true); cmbArea.SelectedIndex = 0;
            cmbRep.ItemsSource = Sd.Reps(_language, "", true); cmbRep.SelectedIndex = 0;
            // No selection is set here; DgOrders_SelectionChanged fills it from the selected
            // order's DistCode.
            cmbDist.ItemsSource = Sd.Reps(_language, "deliver");
            // The default window is the last 30 days through today, and LoadData uses the same
            // defaults when a picker is cleared.
            dpFrom.SelectedDate = DateTime.Today.AddDays(-30);
            dpTo.SelectedDate = DateTime.Today;
            _overdueHours = Sd.OverdueHours();
        }
        finally { _loading = false; }
    }

    private void LoadData()
    {
        try
        {
            string emp = Sd.EmpNameCol(_language);
            // The territory name prefers the current language's column and falls back to the other
            // when it is NULL or empty.
            string territory = _language == 0 ? "ISNULL(NULLIF(t.aname,''), t.ename)" : "ISNULL(NULLIF(t.ename,''), t.aname)";
            var from = (dpFrom.SelectedDate ?? DateTime.Today.AddDays(-30)).Date;
            // The upper bound is midnight after the To date and is compared with <, so the whole
            // last day counts. For To = 10th, @t = 11th 00:00, and an order at 10th 23:59 is
            // included.
            var to = (dpTo.SelectedDate ?? DateTime.Today).Date.AddDays(1);
            // The employee-name expression is written against alias e.; Replace points it at the
            // ep (promo rep) and ed (delivery rep) joins.
            var dt = DatabaseHelper.ExecuteQuery($@"
SELECT o.order_code, o.ordered_at, o.client_code, o.client_name, o.territory_id, {territory} AS area,
       o.promo_rep, {emp.Replace("e.", "ep.")} AS promo_name, o.dist_rep, {emp.Replace("e.", "ed.")} AS dist_name,
       ISNULL(o.total_amount,0) AS total_amount, ISNULL(o.delivered_amount,0) AS delivered_amount,
       o.invoice_no, o.invoice_amount, o.status, o.not_delivered_reason, o.notes
  FROM sd_orders o
  LEFT JOIN territories t ON t.code = o.territory_id
  LEFT JOIN employees ep ON ep.emp_code = o.promo_rep
  LEFT JOIN employees ed ON ed.emp_code = o.dist_rep
 WHERE ISNULL(o.is_deleted,0) = 0 AND o.ordered_at >= @f AND o.ordered_at < @t
 ORDER BY o.ordered_at DESC",
                Sd.P("@f", from), Sd.P("@t", to));
            // Cut-off for overdue: with 24 hours, any open order placed before this time yesterday
            // is flagged.
            var limit = DateTime.Now.AddHours(-_overdueHours);
            _all = dt.Rows.Cast<DataRow>().Select(r =>
            {
                var o = new OrderRow
                {
                    Code = Sd.Str(r["order_code"]),
                    OrderedAt = Sd.Dt(r["ordered_at"]),
                    ClientCode = Sd.Str(r["client_code"]),
                    Client = Sd.Str(r["client_name"]),
                    AreaCode = Sd.Str(r["territory_id"]),
                    Area = Sd.Str(r["area"]),
                    PromoCode = Sd.Str(r["promo_rep"]),
                    Promo = Sd.Str(r["promo_name"]),
                    DistCode = Sd.Str(r["dist_rep"]),
                    Dist = Sd.Str(r["dist_name"]),
                    Total = Sd.Dec(r["total_amount"]),
                    DeliveredAmt = Sd.Dec(r["delivered_amount"]),
                    InvoiceNo = Sd.Str(r["invoice_no"]),
                    InvoiceAmt = r["invoice_amount"] == DBNull.Value ? null : Sd.Dec(r["invoice_amount"]),
                    Status = Sd.Str(r["status"]),
                    Reason = Sd.Str(r["not_delivered_reason"]),
                    Notes = Sd.Str(r["notes"])
                };
                o.StatusText = Sd.StatusName(o.Status, _language);
                o.Overdue = Sd.IsOpen(o.Status) && o.OrderedAt.HasValue && o.OrderedAt.Value < limit;
                if (o.OrderedAt.HasValue && Sd.IsOpen(o.Status))
                {
                    // Age is shown only for open orders. It is in whole hours under 24 hours and
                    // whole days after that, truncated, so 30 hours gives 1.25 days, shown as "1
                    // d".
                    var age = DateTime.Now - o.OrderedAt.Value;
                    // This 24-hour switch between hours and days is fixed and separate from
                    // _overdueHours; the warning mark is appended only when Overdue is set.
                    o.AgeText = (age.TotalHours < 24 ? $"{(int)age.TotalHours} {(_language == 0 ? "س" : "h")}"
                                                     : $"{(int)age.TotalDays} {(_language == 0 ? "ي" : "d")}") + (o.Overdue ? " ⚠️" : "");
                }
                return o;
            }).ToList();
            // Rebinding the grid drops the current selection, which is why the edit actions call
            // Reselect afterwards.
            ApplyFilter();
            St(_language == 0 ? "تم التحميل" : "Loaded", true);
        }
        catch (Exception ex) { St(ex.Message, false); }
    }

    private List<OrderRow> Filtered()
    {
        // An empty value in any filter means that filter is skipped, and all the active filters
        // must match together.
        string st = cmbStatus.SelectedValue?.ToString() ?? "";
        string area = cmbArea.SelectedValue?.ToString() ?? "";
        string rep = cmbRep.SelectedValue?.ToString() ?? "";
        string q = txtSearch.Text?.Trim() ?? "";
        return _all.Where(o =>
            (st == "" || (st == "OPEN" ? Sd.IsOpen(o.Status) : o.Status == st))
            && (area == "" || o.AreaCode == area)
            && (rep == "" || o.PromoCode == rep || o.DistCode == rep)
            && (chkOverdue.IsChecked != true || o.Overdue)
            && (q == "" || o.Code.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                o.Client.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                o.InvoiceNo.Contains(q, StringComparison.OrdinalIgnoreCase))).ToList();
    }

    private void ApplyFilter()
    {
        // The KPIs describe only the filtered list, so they change with every filter, not just
        // with the date window.
        var f = Filtered();
        dgOrders.ItemsSource = f;
        bool ar = _language == 0;
        int open = f.Count(o => Sd.IsOpen(o.Status)), overdue = f.Count(o => o.Overdue),
            billable = f.Count(o => Sd.IsBillable(o.Status)), notDone = f.Count(o => o.Status == Sd.StNotDelivered);
        // The ordered total leaves out cancelled orders. The delivered total counts billable
        // statuses only, using the invoice amount when one exists and the delivered amount
        // otherwise: an invoice of 950 against 1000 delivered counts 950.
        decimal sum = f.Where(o => o.Status != Sd.StCancelled).Sum(o => o.Total),
                del = f.Where(o => Sd.IsBillable(o.Status)).Sum(o => o.InvoiceAmt ?? o.DeliveredAmt);
        txtKpis.Text = ar
            ? $"📋 {f.Count} أوردر   •   ⏳ مفتوح {open}   •   ⚠️ ساقط {overdue}   •   ✅ مُسلَّم {billable}   •   ❌ لم يُسلَّم {notDone}   •   💰 المطلوب {sum:N2}   •   المُسلَّم {del:N2}"
            : $"📋 {f.Count} orders   •   ⏳ open {open}   •   ⚠️ overdue {overdue}   •   ✅ delivered {billable}   •   ❌ not delivered {notDone}   •   💰 ordered {sum:N2}   •   delivered {del:N2}";
    }

    /// <summary>
    /// Status, area, rep, overdue and search changes only refilter _all in memory.
    /// </summary>
    private void Filter_Changed(object s, SelectionChangedEventArgs e) { if (!_loading) ApplyFilter(); }
    private void Check_Changed(object s, RoutedEventArgs e) { if (!_loading) ApplyFilter(); }
    private void TxtSearch_TextChanged(object s, TextChangedEventArgs e) { if (!_loading) ApplyFilter(); }
    /// <summary>
    /// The date window is part of the SQL, so changing a date runs the query again.
    /// </summary>
    private void Date_Changed(object s, SelectionChangedEventArgs e) { if (!_loading) LoadData(); }
    /// <summary>
    /// Reads the overdue setting again so a change to it takes effect without reopening the page.
    /// </summary>
    private void BtnRefresh_Click(object s, RoutedEventArgs e) { _overdueHours = Sd.OverdueHours(); LoadData(); }

    /// <summary>
    /// Null when nothing is selected, which makes every edit handler return without a message.
    /// </summary>
    private OrderRow? Current => dgOrders.SelectedItem as OrderRow;

    private void DgOrders_SelectionChanged(object s, SelectionChangedEventArgs e)
    {
        var o = Current;
        // With no selection, the lines grid and the info text are cleared.
        if (o is null) { dgLines.ItemsSource = null; txtOrderInfo.Text = ""; return; }
        bool ar = _language == 0;
        txtOrderInfo.Text = $"{o.Code} — {o.Client}   |   {o.StatusText}" +
            (o.Reason.Length > 0 ? (ar ? "   |   السبب: " : "   |   Reason: ") + o.Reason : "") +
            (o.Notes.Length > 0 ? (ar ? "\nملاحظات: " : "\nNotes: ") + o.Notes : "");
        txtInvoiceNo.Text = o.InvoiceNo;
        // Invariant "0.##" shows 1250.50 as "1250.5", with no group separator.
        txtInvoiceAmt.Text = o.InvoiceAmt?.ToString("0.##", Inv) ?? "";
        cmbDist.SelectedValue = o.DistCode;
        txtReason.Text = o.Reason;
        try
        {
            var dt = DatabaseHelper.ExecuteQuery(
                @"SELECT line_no, product_name, product_code, ISNULL(qty,0) AS qty, ISNULL(bonus_qty,0) AS bonus_qty,
                        ISNULL(price,0) AS price, ISNULL(discount_pct,0) AS discount_pct, ISNULL(line_total,0) AS line_total, delivered_qty
                    FROM sd_order_lines WHERE order_code = @o AND ISNULL(is_deleted,0) = 0 ORDER BY line_no",
                Sd.P("@o", o.Code));
            _lines = dt.Rows.Cast<DataRow>().Select(r => new LineRow
            {
                LineNo = Convert.ToInt32(r["line_no"]),
                Product = Sd.Str(r["product_name"]).Length > 0 ? Sd.Str(r["product_name"]) : Sd.Str(r["product_code"]),
                Qty = Sd.Dec(r["qty"]),
                Bonus = Sd.Dec(r["bonus_qty"]),
                Price = Sd.Dec(r["price"]),
                Disc = Sd.Dec(r["discount_pct"]),
                Total = Sd.Dec(r["line_total"]),
                Delivered = r["delivered_qty"] == DBNull.Value ? "" : Sd.Dec(r["delivered_qty"]).ToString("0.##", Inv)
            }).ToList();
            dgLines.ItemsSource = _lines;
        }
        catch (Exception ex) { St(ex.Message, false); }
    }

    /// <summary>
    /// Shows the permission message itself, so callers only need to return on false.
    /// </summary>
    private bool CanEdit()
    {
        if (Services.PermissionGate.CanEditScreen(Sd.Module, SCREEN)) return true;
        msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
        return false;
    }

    private void UpdateOrder(string code, string setSql, object syncData, params System.Data.SqlClient.SqlParameter[] ps)
    {
        var all = ps.Concat(new[] { Sd.P("@code", code) }).ToArray();
        DatabaseHelper.ExecuteNonQuery("UPDATE sd_orders SET " + setSql + " WHERE order_code = @code", all);
        // Tracking runs only after the update succeeds, because an exception from ExecuteNonQuery
        // skips this line; the same snapshot object is passed for both arguments.
        _sync?.TrackUpdate("sd_orders", 0, syncData, syncData);
    }

    /// <summary>
    /// LoadData builds new OrderRow objects, so the order is found again by code in the filtered
    /// list. If the current filter now hides it, for example "Open only" after a delivery, nothing
    /// is selected.
    /// </summary>
    private void Reselect(string code)
    {
        LoadData();
        if (dgOrders.ItemsSource is IEnumerable<OrderRow> all &&
            all.FirstOrDefault(x => x.Code == code) is { } row) { dgOrders.SelectedItem = row; dgOrders.ScrollIntoView(row); }
    }

    private void BtnAssign_Click(object s, RoutedEventArgs e)
    {
        var o = Current; if (o is null || !CanEdit()) return;
        string dist = cmbDist.SelectedValue?.ToString() ?? "";
        if (dist.Length == 0) { msgs.Show(_language == 0 ? "اختر مندوب التوزيع" : "Select the distribution rep"); return; }
        // Assignment needs a chosen delivery rep and a status that Sd.IsOpen accepts. It sets the
        // rep and the assigned status together.
        if (!Sd.IsOpen(o.Status)) { msgs.Show(_language == 0 ? "الأوردر مُغلق ولا يقبل الإسناد" : "The order is closed"); return; }
        try
        {
            UpdateOrder(o.Code, "dist_rep = @d, status = @s", new { o.Code, dist, status = Sd.StAssigned },
                Sd.P("@d", dist), Sd.P("@s", Sd.StAssigned));
            Reselect(o.Code); St(_language == 0 ? "✅ تم الإسناد" : "✅ Assigned", true);
        }
        catch (Exception ex) { St(ex.Message, false); }
    }

    private void BtnInvoice_Click(object s, RoutedEventArgs e)
    {
        var o = Current; if (o is null || !CanEdit()) return;
        string no = (txtInvoiceNo.Text ?? "").Trim();
        decimal amt = Sd.ParseDec(txtInvoiceAmt.Text);
        // A blank amount box stores NULL rather than the parsed value, and any other text stores
        // the Sd.ParseDec result. No status check is made, so an invoice can be saved on any
        // order.
        object amtDb = (txtInvoiceAmt.Text ?? "").Trim().Length == 0 ? null! : amt;
        try
        {
            UpdateOrder(o.Code, "invoice_no = @n, invoice_amount = @a", new { o.Code, no, amt = amtDb == null ? null : (decimal?)amt },
                Sd.P("@n", no), Sd.P("@a", amtDb));
            Reselect(o.Code); St(_language == 0 ? "✅ تم حفظ الفاتورة" : "✅ Invoice saved", true);
        }
        catch (Exception ex) { St(ex.Message, false); }
    }

    private void Deliver(bool full)
    {
        var o = Current; if (o is null || !CanEdit()) return;
        // Delivery may be recorded on open orders and also on orders marked not delivered, so a
        // failed delivery can be retried.
        if (!Sd.IsOpen(o.Status) && o.Status != Sd.StNotDelivered)
        { msgs.Show(_language == 0 ? "لا يمكن تعديل تسليم أوردر مُغلق" : "Cannot change a closed order"); return; }
        // Commits any cell still being edited in the lines grid, so its value reaches
        // LineRow.Delivered before the loop reads it.
        dgLines.CommitEdit(DataGridEditingUnit.Row, true);
        decimal amount = 0;
        var updates = new List<(int line, decimal qty)>();
        foreach (var l in _lines)
        {
            // A full delivery takes each line's ordered quantity. A partial one parses the typed
            // value and clamps it to [0, Qty]: a typed 12 on a line of 10 becomes 10.
            decimal q = full ? l.Qty : Math.Min(Math.Max(Sd.ParseDec(l.Delivered), 0), l.Qty);
            updates.Add((l.LineNo, q));
            // The delivered amount prorates the line total by quantity. A total of 500 for 10
            // units with 4 delivered adds 200.00, and lines with zero quantity add nothing.
            amount += l.Qty > 0 ? Math.Round(l.Total * q / l.Qty, 2) : 0;
        }
        // A partial delivery with every quantity at zero, or with no lines at all, is refused.
        if (!full && updates.All(u => u.qty == 0))
        { msgs.Show(_language == 0 ? "أدخل الكميات المُسلَّمة في عمود «المُسلَّم» أولاً" : "Enter delivered quantities first"); return; }
        // Marked delivered when full or when every line reached its ordered quantity, and partial
        // otherwise.
        string status = full || updates.All(u => _lines.First(l => l.LineNo == u.line).Qty == u.qty) ? Sd.StDelivered : Sd.StPartial;
        try
        {
            foreach (var (line, q) in updates)
            {
                DatabaseHelper.ExecuteNonQuery("UPDATE sd_order_lines SET delivered_qty = @q WHERE order_code = @o AND line_no = @l",
                    Sd.P("@q", q), Sd.P("@o", o.Code), Sd.P("@l", line));
                _sync?.TrackUpdate("sd_order_lines", 0, new { o.Code, line, q }, new { o.Code, line, q });
            }
            var at = DateTime.Now;
            // Clears not_delivered_reason, so recording a delivery after a not-delivered entry
            // removes the earlier reason.
            UpdateOrder(o.Code, "status = @s, delivered_amount = @a, delivered_at = @t, not_delivered_reason = NULL",
                new { o.Code, status, amount, at = at.ToString("yyyy-MM-dd HH:mm:ss", Inv), reason = "" },
                Sd.P("@s", status), Sd.P("@a", amount), Sd.P("@t", at));
            Reselect(o.Code);
            St(_language == 0 ? $"✅ {Sd.StatusName(status, 0)} — {amount:N2}" : $"✅ {Sd.StatusName(status, 1)} — {amount:N2}", true);
        }
        catch (Exception ex) { St(ex.Message, false); }
    }

    private void BtnDelivered_Click(object s, RoutedEventArgs e) => Deliver(true);
    private void BtnPartial_Click(object s, RoutedEventArgs e) => Deliver(false);

    private void BtnNotDelivered_Click(object s, RoutedEventArgs e)
    {
        var o = Current; if (o is null || !CanEdit()) return;
        string reason = (txtReason.Text ?? "").Trim();
        // A reason is required, and only an order that Sd.IsOpen accepts can be marked not
        // delivered.
        if (reason.Length == 0) { msgs.Show(_language == 0 ? "سبب عدم التسليم إجباري" : "The reason is required"); return; }
        if (!Sd.IsOpen(o.Status)) { msgs.Show(_language == 0 ? "الأوردر مُغلق" : "The order is closed"); return; }
        try
        {
            UpdateOrder(o.Code, "status = @s, not_delivered_reason = @r", new { o.Code, status = Sd.StNotDelivered, reason },
                Sd.P("@s", Sd.StNotDelivered), Sd.P("@r", reason));
            Reselect(o.Code); St(_language == 0 ? "تم التسجيل" : "Recorded", true);
        }
        catch (Exception ex) { St(ex.Message, false); }
    }

    private void BtnCancel_Click(object s, RoutedEventArgs e)
    {
        var o = Current; if (o is null || !CanEdit()) return;
        // Billable orders cannot be cancelled, and the action goes ahead only when msk_ask.Show
        // returns true. The reason is optional and is stored even when empty.
        if (Sd.IsBillable(o.Status))
        { msgs.Show(_language == 0 ? "لا يُلغى أوردر مُسلَّم — سجّل مرتجعاً بدلاً منه" : "A delivered order cannot be cancelled — record a return instead"); return; }
        if (!msk_ask.Show(_language == 0 ? $"إلغاء الأوردر {o.Code}؟" : $"Cancel order {o.Code}?")) return;
        string reason = (txtReason.Text ?? "").Trim();
        try
        {
            UpdateOrder(o.Code, "status = @s, not_delivered_reason = @r", new { o.Code, status = Sd.StCancelled, reason },
                Sd.P("@s", Sd.StCancelled), Sd.P("@r", reason));
            Reselect(o.Code); St(_language == 0 ? "تم الإلغاء" : "Cancelled", true);
        }
        catch (Exception ex) { St(ex.Message, false); }
    }

    private void BtnPrint_Click(object s, RoutedEventArgs e)
    {
        // Prints the rows that pass the current filters, with the current KPI text and the column
        // headers in the current language; the Age column is not included.
        var rows = Filtered().Select(o => new[] { o.Code, o.DateText, o.Client, o.Area, o.Promo, o.Dist, o.TotalText, o.InvoiceNo, o.StatusText }).ToList();
        Sd.Print(txtPageTitle.Text, txtKpis.Text, new[] { colCode.Header?.ToString() ?? "", colDate.Header?.ToString() ?? "", colClient.Header?.ToString() ?? "",
            colArea.Header?.ToString() ?? "", colPromo.Header?.ToString() ?? "", colDist.Header?.ToString() ?? "", colTotal.Header?.ToString() ?? "",
            colInvoice.Header?.ToString() ?? "", colStatusCol.Header?.ToString() ?? "" },
            new[] { 3.0, 3, 5, 2, 3, 3, 2, 2, 3 }, rows, _isDarkMode);
    }

    private void BtnHelp_Click(object s, RoutedEventArgs e) =>
        ProjectsHelp.Show(this, nameof(SdOrdersPage), _language);
    /// <summary>
    /// Minimize only collapses the control, so its state and data are kept.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
    private void BtnClose_Click(object s, RoutedEventArgs e) => Sd.Close(this);

    public void ApplyTheme(bool isDarkMode)
    {
        // The flag is stored because BtnPrint_Click passes it to Sd.Print.
        _isDarkMode = isDarkMode;
        Sd.ApplyTheme(this, mainGrid, isDarkMode, cardHeader, cardFilter, cardGrid, cardDetails);
    }

    private void ApplyLanguage()
    {
        bool ar = _language == 0;
        // Language 0 is treated as Arabic throughout and switches the whole page to right-to-left.
        FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        txtPageTitle.Text = ar ? "الأوردرات ومتابعة التنفيذ" : "Orders & Fulfilment";
        txtPageSubtitle.Text = ar ? "كل أوردر: مَن نزّله، ومَن ينفّذه، وهل تمّ، ولماذا لم يتمّ" : "Every order: who placed it, who delivers it, whether it was done and why not";
        lblStatus.Text = ar ? "الحالة:" : "Status:";
        lblArea.Text = ar ? "المنطقة:" : "Area:";
        lblRep.Text = ar ? "المندوب:" : "Rep:";
        lblFrom.Text = ar ? "من:" : "From:";
        lblTo.Text = ar ? "إلى:" : "To:";
        chkOverdue.Content = ar ? "الساقط فقط" : "Overdue only";
        txtSearch.ToolTip = ar ? "بحث بالكود أو العميل أو الفاتورة" : "Search by code, client or invoice";
        txtRefreshBtn.Text = ar ? "🔄 تحديث" : "🔄 Refresh";
        txtPrintBtn.Text = ar ? "🖨️ طباعة" : "🖨️ Print";
        colCode.Header = ar ? "رقم الأوردر" : "Order";
        colDate.Header = ar ? "التاريخ" : "Date";
        colClient.Header = ar ? "العميل" : "Client";
        colArea.Header = ar ? "المنطقة" : "Area";
        colPromo.Header = ar ? "مندوب الدعاية" : "Promo rep";
        colDist.Header = ar ? "مندوب التوزيع" : "Delivery rep";
        colTotal.Header = ar ? "القيمة" : "Value";
        colInvoice.Header = ar ? "الفاتورة" : "Invoice";
        colStatusCol.Header = ar ? "الحالة" : "Status";
        colAge.Header = ar ? "منذ" : "Age";
        colLProduct.Header = ar ? "الصنف" : "Item";
        colLQty.Header = ar ? "الكمية" : "Qty";
        colLBonus.Header = ar ? "بونص" : "Bonus";
        colLPrice.Header = ar ? "السعر" : "Price";
        colLDisc.Header = ar ? "خصم %" : "Disc %";
        colLTotal.Header = ar ? "الإجمالي" : "Total";
        colLDelivered.Header = ar ? "المُسلَّم ✎" : "Delivered ✎";
        lblAssign.Text = ar ? "مندوب التوزيع" : "Delivery rep";
        txtAssignBtn.Text = ar ? "إسناد" : "Assign";
        lblInvoice.Text = ar ? "فاتورة برنامج الحسابات (الرقم / المبلغ)" : "Accounting invoice (number / amount)";
        txtInvoiceBtn.Text = ar ? "حفظ" : "Save";
        lblReason.Text = ar ? "سبب عدم التسليم / الملاحظة" : "Reason / note";
        txtDeliveredBtn.Text = ar ? "✅ تم التسليم" : "✅ Delivered";
        txtPartialBtn.Text = ar ? "🟡 تسليم جزئي" : "🟡 Partial";
        txtNotDeliveredBtn.Text = ar ? "❌ لم يُسلَّم" : "❌ Not delivered";
        txtCancelBtn.Text = ar ? "⛔ إلغاء الأوردر" : "⛔ Cancel order";
        txtStatusBar.Text = ar ? "جاهز" : "Ready";
        txtHint.Text = ar ? "💡 «الساقط» = أوردر مفتوح تجاوز عدد الساعات المحدد في إعدادات الإضافة"
                          : "💡 \"Overdue\" = an open order older than the hours set in the add-on settings";
    }

    /// <summary>
    /// Invariant culture keeps the invoice amount, the delivered-quantity text and the sync
    /// timestamp independent of the machine's regional settings.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// A plain row with no change notification; any change is shown by rebuilding the whole list in
    /// LoadData.
    /// </summary>
    public class OrderRow
    {
        public string Code { get; set; } = "";
        public DateTime? OrderedAt { get; set; }
        public string ClientCode { get; set; } = "";
        public string Client { get; set; } = "";
        public string Area { get; set; } = "";
        public string AreaCode { get; set; } = "";
        public string PromoCode { get; set; } = "";
        public string Promo { get; set; } = "";
        public string DistCode { get; set; } = "";
        public string Dist { get; set; } = "";
        public decimal Total { get; set; }
        public decimal DeliveredAmt { get; set; }
        public string InvoiceNo { get; set; } = "";
        public decimal? InvoiceAmt { get; set; }
        public string Status { get; set; } = "";
        public string StatusText { get; set; } = "";
        public string Reason { get; set; } = "";
        public string Notes { get; set; } = "";
        public bool Overdue { get; set; }
        public string AgeText { get; set; } = "";
        public string DateText => OrderedAt?.ToString("yyyy-MM-dd HH:mm") ?? "";
        public string TotalText => Total.ToString("N2", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Only Delivered raises PropertyChanged, since it is the one value the user edits in the lines
    /// grid; the other values are fixed once loaded.
    /// </summary>
    public class LineRow : INotifyPropertyChanged
    {
        public int LineNo { get; set; }
        public string Product { get; set; } = "";
        public decimal Qty { get; set; }
        public decimal Bonus { get; set; }
        public decimal Price { get; set; }
        public decimal Disc { get; set; }
        public decimal Total { get; set; }
        private string _delivered = "";
        public string QtyText => Qty.ToString("0.##", CultureInfo.InvariantCulture);
        public string BonusText => Bonus.ToString("0.##", CultureInfo.InvariantCulture);
        public string PriceText => Price.ToString("N2", CultureInfo.InvariantCulture);
        public string DiscText => Disc.ToString("0.##", CultureInfo.InvariantCulture);
        public string TotalText => Total.ToString("N2", CultureInfo.InvariantCulture);
        public string Delivered
        {
            get => _delivered;
            set { _delivered = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Delivered))); }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}

/*
 * Shows the collections recorded in sd_collections for a date range, with client and rep names
 * joined in. The list is filtered in memory by search text and kept in _all. A single editor adds,
 * edits or soft-deletes one record at a time. The constructor fills the lookups while _loading
 * keeps change handlers quiet, then calls LoadData, which queries the rows and hands them to
 * ApplyFilter for the grid and totals. Picking a grid row sets _editCode, and that value decides
 * whether Save runs an UPDATE or an INSERT. Every write is also handed to SyncService when one
 * could be created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.SalesDist
{
    /// <summary>
    /// شاشة التحصيل — ما حصّله مندوب التوزيع من عميل. تُسجَّل من الجوال
    /// وتُخصم من مديونية العميل مباشرة. هنا عرضها + تسجيل تحصيل
    /// من المكتب (نفس السلوك).
    /// </summary>
    public partial class SdCollectionsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Screen key checked by Sd.Guard and by every PermissionGate call, so add, edit and delete
        /// rights are all looked up under this one name.
        /// </summary>
        private const string SCREEN = "SdCollectionsForm";
        private const string TABLE = "sd_collections";
        /// <summary>
        /// Formatting with the invariant culture keeps amounts using a dot decimal separator and
        /// keeps sync dates in yyyy-MM-dd form, whatever the user's regional settings.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// True while the constructor sets combo sources and date pickers, so the search and
        /// date-range handlers do nothing then; LoadData runs once when setup ends.
        /// </summary>
        private bool _loading;
        private SyncService? _sync;
        /// <summary>
        /// Last query result; search filtering works on this list without going back to the
        /// database.
        /// </summary>
        private List<Row> _all = new();
        /// <summary>
        /// Empty means the editor holds a new record; otherwise it is the code of the grid row
        /// being edited. DgMain_SelectionChanged sets it and BtnNew_Click clears it.
        /// </summary>
        private string _editCode = "";

        public SdCollectionsPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If the guard refuses, the constructor stops here, leaving the lookups empty and
            // loading no data.
            if (!Sd.Guard(this, SCREEN, _language)) return;
            // Sync is optional: with no connection string, or if construction throws, _sync stays
            // null and every later ?. call skips tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            _loading = true;
            cmbClient.ItemsSource = Sd.Clients(_language);
            cmbRepE.ItemsSource = Sd.Reps(_language);
            cmbMethod.ItemsSource = new List<LookupOption>
            {
                new() { Id = "Cash", Name = Sd.MethodName("Cash", _language) },
                new() { Id = "Cheque", Name = Sd.MethodName("Cheque", _language) },
                new() { Id = "Transfer", Name = Sd.MethodName("Transfer", _language) },
            };
            // Index 0 is Cash, the first option above.
            cmbMethod.SelectedIndex = 0;
            dpDate.SelectedDate = DateTime.Today;
            // Default range runs from the first of the current month to today, e.g. on the 17th it
            // covers days 1 through 17.
            dpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            dpTo.SelectedDate = DateTime.Today;
            _loading = false;
            LoadData();
        }

        private void St(string m, bool ok) => Sd.Status(txtStatusBar, statusIndicator, m, ok);

        private void LoadData()
        {
            try
            {
                // If a picker is cleared, the range falls back to the last 30 days up to today.
                // .Date strips the time so the bounds are midnight values.
                var from = (dpFrom.SelectedDate ?? DateTime.Today.AddDays(-30)).Date;
                var to = (dpTo.SelectedDate ?? DateTime.Today).Date;
                // NULLIF turns an empty name into NULL, so ISNULL falls back to the other
                // language's name when the preferred one is blank.
                var nameCol = _language == 0
                    ? "ISNULL(NULLIF(c.client_name_ar,''), c.client_name_en)"
                    : "ISNULL(NULLIF(c.client_name_en,''), c.client_name_ar)";
                // Soft-deleted rows are left out, and BETWEEN includes both bounds. Rows are
                // sorted newest date first, then by highest Id within a date.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT x.code, x.coll_date, x.client_code, {nameCol} AS client_name, x.order_code, x.rep_emp, {Sd.EmpNameCol(_language)} AS rep_name,
       x.method, x.ref_no, ISNULL(x.amount,0) AS amount, x.notes
  FROM {TABLE} x
  LEFT JOIN rep_clients c ON c.code = x.client_code
  LEFT JOIN employees e ON e.emp_code = x.rep_emp
 WHERE ISNULL(x.is_deleted,0) = 0 AND x.coll_date BETWEEN @f AND @t
 ORDER BY x.coll_date DESC, x.Id DESC",
                    Sd.P("@f", from), Sd.P("@t", to));
                // MethodText is resolved to the current language here, so the grid and the
                // printout show the localized method name while Method keeps the stored key.
                _all = dt.Rows.Cast<DataRow>().Select(r => new Row
                {
                    Code = Sd.Str(r["code"]), Date = Sd.Dt(r["coll_date"]),
                    ClientCode = Sd.Str(r["client_code"]), Client = Sd.Str(r["client_name"]),
                    OrderCode = Sd.Str(r["order_code"]), RepCode = Sd.Str(r["rep_emp"]),
                    Rep = Sd.Str(r["rep_name"]), Method = Sd.Str(r["method"]),
                    MethodText = Sd.MethodName(Sd.Str(r["method"]), _language), Ref = Sd.Str(r["ref_no"]),
                    Amount = Sd.Dec(r["amount"]), Notes = Sd.Str(r["notes"])
                }).ToList();
                // Re-applying the filter keeps any search text in effect after a reload.
                ApplyFilter();
                St(_language == 0 ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        private List<Row> Filtered()
        {
            // An empty query returns _all itself. Otherwise it is a case-insensitive substring
            // match on client name, code, rep name, order code or reference.
            var q = txtSearch.Text?.Trim() ?? "";
            return q.Length == 0 ? _all : _all.Where(r =>
                r.Client.Contains(q, StringComparison.OrdinalIgnoreCase) || r.Code.Contains(q, StringComparison.OrdinalIgnoreCase)
                || r.Rep.Contains(q, StringComparison.OrdinalIgnoreCase) || r.OrderCode.Contains(q, StringComparison.OrdinalIgnoreCase)
                || r.Ref.Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private void ApplyFilter()
        {
            var list = Filtered();
            dgMain.ItemsSource = list;
            // Count and sum describe the filtered list, not _all, e.g. rows of 100 and 50.5 give
            // "2 collection(s) — total 150.50".
            txtTotals.Text = _language == 0
                ? $"{list.Count} تحصيل — الإجمالي {list.Sum(r => r.Amount):N2}"
                : $"{list.Count} collection(s) — total {list.Sum(r => r.Amount):N2}";
        }

        /// <summary>
        /// Search only re-filters in memory, while a date change (next line) re-queries the
        /// database.
        /// </summary>
        private void TxtSearch_TextChanged(object s, TextChangedEventArgs e) { if (!_loading) ApplyFilter(); }
        private void Range_Changed(object s, SelectionChangedEventArgs e) { if (!_loading) LoadData(); }

        private void CmbClient_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // أوردرات العميل كاختيار اختياري للربط
            var client = cmbClient.SelectedValue?.ToString() ?? "";
            // The first option has an empty Id, which Save turns into a NULL order_code, so
            // linking an order stays optional.
            var list = new List<LookupOption> { new() { Id = "", Name = _language == 0 ? "— بدون —" : "— none —" } };
            if (client.Length > 0)
            {
                try
                {
                    // Offers the client's 50 latest Delivered or Partial orders. The shown amount
                    // prefers a non-zero invoice_amount, then delivered_amount, then total_amount,
                    // else 0, e.g. invoice 0 and delivered 80 shows 80.00. A query error leaves
                    // only the empty option.
                    var dt = DatabaseHelper.ExecuteQuery(@"SELECT TOP 50 order_code, ordered_at, COALESCE(NULLIF(invoice_amount,0), delivered_amount, total_amount, 0) AS amt
                        FROM sd_orders WHERE client_code = @c AND ISNULL(is_deleted,0)=0 AND status IN ('Delivered','Partial')
                        ORDER BY ordered_at DESC", Sd.P("@c", client));
                    foreach (DataRow r in dt.Rows)
                        list.Add(new LookupOption { Id = Sd.Str(r["order_code"]), Name = $"{Sd.Str(r["order_code"])} — {Sd.Dt(r["ordered_at"]):yyyy-MM-dd} — {Sd.Dec(r["amt"]):N2}" });
                }
                catch { }
            }
            cmbOrder.ItemsSource = list;
            cmbOrder.SelectedIndex = 0;
        }

        private void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgMain.SelectedItem is not Row r) return;
            _editCode = r.Code;
            // The client is set before the order because a client change rebuilds cmbOrder's
            // options.
            cmbClient.SelectedValue = r.ClientCode;
            cmbOrder.SelectedValue = r.OrderCode;
            // If the linked order is not among the rebuilt options (for example it is no longer
            // Delivered or Partial, or not in the latest 50), it is appended under its bare code
            // so the link is shown and kept on save.
            if (cmbOrder.SelectedValue == null && r.OrderCode.Length > 0)
            {
                var ol = (cmbOrder.ItemsSource as IEnumerable<LookupOption>)?.ToList() ?? new List<LookupOption>();
                ol.Add(new LookupOption { Id = r.OrderCode, Name = r.OrderCode });
                cmbOrder.ItemsSource = ol;
                cmbOrder.SelectedValue = r.OrderCode;
            }
            cmbRepE.SelectedValue = r.RepCode;
            dpDate.SelectedDate = r.Date;
            // "0.##" gives a plain editable number, e.g. 150.50 becomes "150.5".
            txtAmount.Text = r.Amount.ToString("0.##", Inv);
            // An empty stored method falls back to Cash.
            cmbMethod.SelectedValue = r.Method.Length > 0 ? r.Method : "Cash";
            txtRef.Text = r.Ref;
            txtNotes.Text = r.Notes;
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing the code switches the next Save to an insert.
            _editCode = "";
            // Clearing the grid selection raises DgMain_SelectionChanged, which returns at once
            // because there is no Row.
            dgMain.SelectedItem = null;
            cmbClient.SelectedIndex = -1; cmbClient.Text = "";
            cmbOrder.ItemsSource = null;
            cmbRepE.SelectedIndex = -1; cmbRepE.Text = "";
            dpDate.SelectedDate = DateTime.Today;
            txtAmount.Text = "";
            cmbMethod.SelectedIndex = 0;
            txtRef.Text = ""; txtNotes.Text = "";
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            var editing = _editCode.Length > 0;
            // Editing an existing record needs the edit right, while creating one needs the add
            // right.
            if (!(editing ? PermissionGate.CanEditScreen(Sd.Module, SCREEN) : PermissionGate.CanAddScreen(Sd.Module, SCREEN)))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            var client = cmbClient.SelectedValue?.ToString() ?? "";
            var amt = Sd.ParseDec(txtAmount.Text);
            if (client.Length == 0) { msgs.Show(_language == 0 ? "اختر العميل" : "Select the client"); return; }
            // Zero and negative amounts are rejected before anything is written.
            if (amt <= 0) { msgs.Show(_language == 0 ? "أدخل مبلغاً صحيحاً" : "Enter a valid amount"); return; }
            var date = (dpDate.SelectedDate ?? DateTime.Today).Date;
            var order = cmbOrder.SelectedValue?.ToString() ?? "";
            var rep = cmbRepE.SelectedValue?.ToString() ?? "";
            var method = cmbMethod.SelectedValue?.ToString() ?? "Cash";
            var refNo = (txtRef.Text ?? "").Trim();
            var notes = (txtNotes.Text ?? "").Trim();
            // Edits keep their code; new records get one from Sd.NewCode with the COL prefix.
            var code = editing ? _editCode : Sd.NewCode("COL");
            try
            {
                // An empty order or rep is stored as NULL, while reference and notes are stored
                // trimmed, possibly as empty strings.
                var ps = new[] {
                    Sd.P("@code", code), Sd.P("@cl", client), Sd.P("@o", order.Length > 0 ? order : null),
                    Sd.P("@r", rep.Length > 0 ? rep : null), Sd.P("@a", amt), Sd.P("@m", method),
                    Sd.P("@d", date), Sd.P("@ref", refNo), Sd.P("@n", notes) };
                // The UPDATE matches on code only and leaves is_deleted, company and creator
                // columns as they were.
                if (editing)
                    DatabaseHelper.ExecuteNonQuery(@"UPDATE sd_collections SET client_code=@cl, order_code=@o, rep_emp=@r, amount=@a, method=@m, coll_date=@d, ref_no=@ref, notes=@n
                        WHERE code=@code", ps);
                else
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO {TABLE} (code, client_code, order_code, rep_emp, amount, method, coll_date, ref_no, notes, is_deleted, company_id, created_by, Iding, pc_nm)
                        VALUES (@code, @cl, @o, @r, @a, @m, @d, @ref, @n, 0, @cid, @uc, @uc, @pc)",
                        ps.Concat(new[] { Sd.P("@cid", App.CompanyId), Sd.P("@uc", App.UserCode), Sd.P("@pc", Environment.MachineName) }).ToArray());

                // The sync payload sends the date as a yyyy-MM-dd string and marks the record as
                // not deleted.
                var payload = new
                {
                    code, client_code = client, order_code = order, rep_emp = rep, amount = amt, method,
                    coll_date = date.ToString("yyyy-MM-dd", Inv), ref_no = refNo, notes, is_deleted = false
                };
                if (editing) _sync?.TrackUpdate(TABLE, 0, payload, payload); else _sync?.TrackInsert(TABLE, 0, payload);
                // Resetting the editor clears _editCode, and the reload shows the saved row under
                // the current range and search.
                BtnNew_Click(s, e); LoadData();
                St(_language == 0 ? "✅ تم الحفظ — " + code : "✅ Saved — " + code, true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no record selected, Delete does nothing and shows no message.
            if (_editCode.Length == 0) return;
            if (!PermissionGate.CanDeleteScreen(Sd.Module, SCREEN))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "حذف التحصيل " + _editCode + "؟ سيعود المبلغ إلى مديونية العميل." : "Delete collection " + _editCode + "? The amount returns to the client's balance.")) return;
            try
            {
                // Soft delete: the row stays in the table, but LoadData's is_deleted filter hides
                // it. Sync receives only the code and the flag.
                DatabaseHelper.ExecuteNonQuery("UPDATE sd_collections SET is_deleted = 1 WHERE code = @c", Sd.P("@c", _editCode));
                var pl = new { code = _editCode, is_deleted = true };
                _sync?.TrackUpdate(TABLE, 0, pl, pl);
                BtnNew_Click(s, e); LoadData();
                St(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Prints the rows currently matching the search, with columns in the same order as the
            // headers passed next.
            var rows = Filtered().Select(r => new[] { r.Code, r.DateText, r.Client, r.OrderCode, r.Rep, r.MethodText, r.Ref, r.AmountText, r.Notes }).ToList();
            Sd.Print(txtPageTitle.Text, txtTotals.Text,
                new[] { colCode.Header?.ToString() ?? "", colDate.Header?.ToString() ?? "", colClient.Header?.ToString() ?? "", colOrder.Header?.ToString() ?? "",
                        colRep.Header?.ToString() ?? "", colMethod.Header?.ToString() ?? "", colRef.Header?.ToString() ?? "", colAmount.Header?.ToString() ?? "", colNotes.Header?.ToString() ?? "" },
                new double[] { 3, 2, 5, 3, 3, 2, 2, 2, 3 }, rows, _isDarkMode);
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e) => Windows.ProjectsHelp.Show(this, nameof(SdCollectionsPage), _language);
        /// <summary>
        /// Minimizing only collapses the page; its state and loaded data stay in place.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e) => Sd.Close(this);

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so later calls such as printing use the current theme.
            _isDarkMode = isDarkMode;
            Sd.ApplyTheme(this, mainGrid, isDarkMode, cardHeader, cardEditor, cardGrid);
        }

        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            // Language 0 is Arabic, so the page switches to right-to-left layout.
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = isAr ? "التحصيلات" : "Collections";
            txtPageSubtitle.Text = isAr ? "ما حصّله مندوب التوزيع من كل عميل — يُخصم من مديونيته مباشرة" : "What delivery reps collected from each client — deducted from the client's balance";
            lblClient.Text = isAr ? "العميل *" : "Client *";
            lblOrder.Text = isAr ? "الأوردر (اختياري)" : "Order (optional)";
            lblRepE.Text = isAr ? "المندوب" : "Rep";
            lblDate.Text = isAr ? "التاريخ *" : "Date *";
            lblAmount.Text = isAr ? "المبلغ *" : "Amount *";
            lblMethod.Text = isAr ? "طريقة التحصيل" : "Method";
            lblRef.Text = isAr ? "رقم الإيصال/الشيك" : "Receipt/cheque no.";
            lblNotes.Text = isAr ? "ملاحظات" : "Notes";
            txtNewBtn.Text = isAr ? "➕ جديد" : "➕ New";
            txtSaveBtn.Text = isAr ? "💾 حفظ" : "💾 Save";
            txtDeleteBtn.Text = isAr ? "🗑️ حذف" : "🗑️ Delete";
            txtPrintBtn.Text = isAr ? "🖨️ طباعة" : "🖨️ Print";
            lblFrom.Text = isAr ? "من:" : "From:";
            lblTo.Text = isAr ? "إلى:" : "To:";
            colCode.Header = isAr ? "الكود" : "Code";
            colDate.Header = isAr ? "التاريخ" : "Date";
            colClient.Header = isAr ? "العميل" : "Client";
            colOrder.Header = isAr ? "الأوردر" : "Order";
            colRep.Header = isAr ? "المندوب" : "Rep";
            colMethod.Header = isAr ? "الطريقة" : "Method";
            colRef.Header = isAr ? "رقم الإيصال" : "Receipt";
            colAmount.Header = isAr ? "المبلغ" : "Amount";
            colNotes.Header = isAr ? "ملاحظات" : "Notes";
            txtStatusBar.Text = isAr ? "جاهز" : "Ready";
            txtHint.Text = isAr ? "💡 التحصيل المسجَّل من الجوال يظهر هنا بعد المزامنة" : "💡 Collections recorded on mobile appear here after sync";
        }

        /// <summary>
        /// Grid and print row. Code fields keep stored keys for the editor, while Client, Rep and
        /// MethodText hold display text.
        /// </summary>
        public class Row
        {
            public string Code { get; set; } = "";
            public DateTime? Date { get; set; }
            public string DateText => Date?.ToString("yyyy-MM-dd") ?? "";
            public string ClientCode { get; set; } = ""; public string Client { get; set; } = "";
            public string OrderCode { get; set; } = ""; public string RepCode { get; set; } = ""; public string Rep { get; set; } = "";
            public string Method { get; set; } = ""; public string MethodText { get; set; } = "";
            /// <summary>
            /// AmountText uses invariant N2 for display and printing, e.g. 1234.5 gives "1,234.50".
            /// </summary>
            public string Ref { get; set; } = ""; public decimal Amount { get; set; } public string AmountText => Amount.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
            public string Notes { get; set; } = "";
        }
    }
}

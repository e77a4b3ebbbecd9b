/*
 * Shows each active client's outstanding balance and lets the user filter the list, open a
 * client's dated running statement, save that client's opening balance, and print either grid. The
 * balance is computed in SQL as opening amount plus delivered order value minus collections and
 * returns. LoadData reads every client once into _all, and the area, debt-only and search controls
 * then only re-filter that list in memory through Filtered, with ApplyFilter also rebuilding the
 * totals line. Selecting a row runs LoadStatement, which rebuilds _stmt, the list the statement
 * print reads. Saving an opening balance writes to sd_opening_balances, records the change through
 * SyncService when one exists, then reloads and reselects the same client by code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.SalesDist
{
    /// <summary>مديونيات العملاء + كشف حساب</summary>
    public partial class SdBalancesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Screen key passed both to Sd.Guard on open and to PermissionGate.CanEditScreen before an
        /// opening balance is saved.
        /// </summary>
        private const string SCREEN = "SdBalancesForm";
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout everywhere in the page; any other value
        /// selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// True from the start of the constructor until setup ends; the filter handlers return at
        /// once while it is true, and it stays true if Sd.Guard rejects the page.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Left null when there is no connection string or creating the service throws; every use
        /// goes through ?. so saving still works without change tracking.
        /// </summary>
        private SyncService? _sync;

        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Each source table is summed per client in its own subquery before joining, so a client
        /// with 3 orders and 2 collections is not multiplied into 6 joined rows. ISNULL turns a
        /// client with no rows in a table into 0. Only Delivered and Partial orders count, at
        /// invoice_amount unless it is 0 or null, then delivered_amount, then 0. Example: opening
        /// 500, sales 1200, collected 900, returned 100 gives balance 700.
        /// </summary>
        private const string ClientBalancesSql = @"
SELECT c.code AS client_code,
       ISNULL(ob.amount, 0) AS opening,
       ISNULL(s.sales, 0) AS sales,
       ISNULL(co.collected, 0) AS collected,
       ISNULL(rt.returned, 0) AS returned,
       ISNULL(ob.amount, 0) + ISNULL(s.sales, 0) - ISNULL(co.collected, 0) - ISNULL(rt.returned, 0) AS balance
  FROM rep_clients c
  LEFT JOIN (SELECT client_code, SUM(amount) AS amount FROM sd_opening_balances WHERE ISNULL(is_deleted,0)=0 GROUP BY client_code) ob ON ob.client_code = c.code
  LEFT JOIN (SELECT client_code, SUM(COALESCE(NULLIF(invoice_amount, 0), delivered_amount, 0)) AS sales
               FROM sd_orders WHERE ISNULL(is_deleted,0)=0 AND status IN ('Delivered','Partial') GROUP BY client_code) s ON s.client_code = c.code
  LEFT JOIN (SELECT client_code, SUM(amount) AS collected FROM sd_collections WHERE ISNULL(is_deleted,0)=0 GROUP BY client_code) co ON co.client_code = c.code
  LEFT JOIN (SELECT client_code, SUM(amount) AS returned FROM sd_returns WHERE ISNULL(is_deleted,0)=0 GROUP BY client_code) rt ON rt.client_code = c.code
 WHERE ISNULL(c.is_deleted, 0) = 0";

        /// <summary>
        /// One client line of the balances grid; AreaCode is what the area filter matches, Area is
        /// only displayed.
        /// </summary>
        public class Row
        {
            public string Code { get; set; } = "";
            public string Client { get; set; } = "";
            public string AreaCode { get; set; } = "";
            public string Area { get; set; } = "";
            public decimal Opening { get; set; }
            public decimal Sales { get; set; }
            public decimal Collected { get; set; }
            public decimal Returned { get; set; }
            public decimal Balance { get; set; }

            /// <summary>
            /// The Text properties format with N2 and the invariant culture, so 1234.5 shows as
            /// "1,234.50" whatever the machine's regional settings; the print methods reuse these
            /// strings.
            /// </summary>
            public string OpeningText => Opening.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
            public string SalesText => Sales.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
            public string CollectedText => Collected.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
            public string ReturnedText => Returned.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
            public string BalanceText => Balance.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unfiltered result of the last successful LoadData, ordered by balance with the largest
        /// first; Filtered reads only this list.
        /// </summary>
        private List<Row> _all = new();

        public SdBalancesPage()
        {
            _loading = true;
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When the guard fails the constructor stops here: no data is loaded and _loading
            // stays true.
            if (!Sd.Guard(this, SCREEN, _language)) return;

            // Any exception while creating the sync service is swallowed so the page still opens.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // Filtered treats a null or empty selected value as no area filter.
            cmbArea.ItemsSource = Sd.Territories(_language, true);
            cmbArea.SelectedIndex = 0;
            // Default date only; LoadStatement replaces it with the stored date of the selected
            // client's opening balance.
            dpAsOf.SelectedDate = DateTime.Today;

            _loading = false;
            // Called after _loading is cleared so the ApplyFilter inside it fills the grid.
            LoadData();
        }

        /// <summary>
        /// Forwards a message to the shared status bar; ok marks success, false is used for errors.
        /// </summary>
        private void St(string m, bool ok) => Sd.Status(txtStatusBar, statusIndicator, m, ok);

        /// <summary>
        /// Wraps ClientBalancesSql as a derived table and joins rep_clients again for name and
        /// territory; the LEFT JOIN to territories keeps clients with no or unknown territory, with
        /// an empty area. On any failure the message goes to the status bar and _all keeps its
        /// previous rows.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // NULLIF turns an empty name into null so ISNULL falls back to the other language,
                // e.g. Arabic '' and English "Nile Store" yields "Nile Store".
                string nameExpr = _language == 0
                    ? "ISNULL(NULLIF(c.client_name_ar,''), c.client_name_en)"
                    : "ISNULL(NULLIF(c.client_name_en,''), c.client_name_ar)";
                string areaExpr = _language == 0 ? "ISNULL(NULLIF(t.aname,''), t.ename)" : "ISNULL(NULLIF(t.ename,''), t.aname)";

                // The only interpolated parts are the two fixed expressions chosen above and the
                // constant ClientBalancesSql.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT b.*, {nameExpr} AS client_name, c.territory_id, {areaExpr} AS area
  FROM ({ClientBalancesSql}) b
  JOIN rep_clients c ON c.code = b.client_code
  LEFT JOIN territories t ON t.code = c.territory_id
 ORDER BY b.balance DESC");

                _all = dt.Rows.Cast<DataRow>().Select(r => new Row
                {
                    Code = Sd.Str(r["client_code"]),
                    Client = Sd.Str(r["client_name"]),
                    AreaCode = Sd.Str(r["territory_id"]),
                    Area = Sd.Str(r["area"]),
                    Opening = Sd.Dec(r["opening"]),
                    Sales = Sd.Dec(r["sales"]),
                    Collected = Sd.Dec(r["collected"]),
                    Returned = Sd.Dec(r["returned"]),
                    Balance = Sd.Dec(r["balance"]),
                }).ToList();

                // Re-applies the current area, debt-only and search settings so they carry over a
                // refresh.
                ApplyFilter();
                St(_language == 0 ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        /// <summary>
        /// All three conditions must hold. Debt-only drops only balances exactly zero, so credit
        /// (negative) balances stay listed. Search is trimmed, case-insensitive and matches a
        /// substring of name or code; empty text matches every row. A new list is returned on each
        /// call.
        /// </summary>
        private List<Row> Filtered()
        {
            string area = cmbArea.SelectedValue?.ToString() ?? "";
            string q = txtSearch.Text?.Trim() ?? "";
            return _all.Where(r =>
                   (area == "" || r.AreaCode == area)
                && (chkDebtOnly.IsChecked != true || r.Balance != 0)
                && (q == "" || r.Client.Contains(q, StringComparison.OrdinalIgnoreCase) || r.Code.Contains(q, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        /// <summary>
        /// Totals are summed over the filtered rows only, so the line matches what the grid shows
        /// and what the balances print uses.
        /// </summary>
        private void ApplyFilter()
        {
            var rows = Filtered();
            dgMain.ItemsSource = rows;
            bool ar = _language == 0;
            // Example: two visible rows with balances 700 and -50 give a total outstanding of
            // 650.00.
            txtTotals.Text = $"👥 {rows.Count} {(ar ? "عميل" : "clients")}   •   {(ar ? "المبيعات" : "sales")} {rows.Sum(r => r.Sales):N2}   •   {(ar ? "المُحصَّل" : "collected")} {rows.Sum(r => r.Collected):N2}   •   {(ar ? "المرتجع" : "returned")} {rows.Sum(r => r.Returned):N2}   •   💰 {(ar ? "إجمالي المديونية" : "total outstanding")} {rows.Sum(r => r.Balance):N2}";
        }

        /// <summary>
        /// These three handlers do nothing while _loading is true.
        /// </summary>
        private void Filter_Changed(object s, SelectionChangedEventArgs e) { if (!_loading) ApplyFilter(); }
        private void Check_Changed(object s, RoutedEventArgs e) { if (!_loading) ApplyFilter(); }
        private void TxtSearch_TextChanged(object s, TextChangedEventArgs e) { if (!_loading) ApplyFilter(); }
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        // ═══════════════ كشف الحساب ═══════════════

        private Row? Current => dgMain.SelectedItem as Row;
        /// <summary>
        /// Last statement built for the selected client; the statement print reads this list so it
        /// matches the screen.
        /// </summary>
        private List<StmtRow> _stmt = new();

        /// <summary>
        /// One statement line: Debit raises and Credit lowers the running balance, and a zero side
        /// prints blank so each line shows one amount.
        /// </summary>
        public class StmtRow
        {
            public DateTime? Date { get; set; }
            public string Kind { get; set; } = "";
            public string Ref { get; set; } = "";
            public decimal Debit { get; set; }
            public decimal Credit { get; set; }
            public decimal Running { get; set; }

            public string DateText => Date?.ToString("yyyy-MM-dd") ?? "";
            public string DebitText => Debit == 0 ? "" : Debit.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
            public string CreditText => Credit == 0 ? "" : Credit.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
            public string RunningText => Running.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// With no selection the statement grid and title are cleared. The opening box uses "0.##",
        /// so 1500 shows as "1500" and 12.5 as "12.5", with no thousands separator.
        /// </summary>
        private void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            var c = Current;
            if (c == null) { dgStatement.ItemsSource = null; txtStmtTitle.Text = ""; return; }
            txtStmtTitle.Text = "📄 " + c.Client;
            txtOpening.Text = c.Opening.ToString("0.##", Inv);
            LoadStatement(c);
        }

        /// <summary>
        /// Builds lines in a fixed order: the opening line first whatever its date, then every
        /// movement sorted by date, then running totals. On failure the previous grid and _stmt are
        /// kept.
        /// </summary>
        private void LoadStatement(Row c)
        {
            bool ar = _language == 0;
            var rows = new List<StmtRow>();
            try
            {
                // رصيد أول المدة — سطر أول يدخل في الكشف
                var ob = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 ISNULL(amount,0) AS amount, as_of_date FROM sd_opening_balances WHERE client_code=@c AND ISNULL(is_deleted,0)=0",
                    Sd.P("@c", c.Code));
                // Only the first returned opening row is used; the date picker moves to its stored
                // date, or today when the date is null.
                if (ob.Rows.Count > 0)
                {
                    dpAsOf.SelectedDate = Sd.Dt(ob.Rows[0]["as_of_date"]) ?? DateTime.Today;
                    var amt = Sd.Dec(ob.Rows[0]["amount"]);
                    // A zero opening adds no line; a positive amount is a debit and a negative one
                    // a credit of its absolute value, e.g. -300 gives Credit 300.
                    if (amt != 0) rows.Add(new StmtRow
                    {
                        Date = Sd.Dt(ob.Rows[0]["as_of_date"]),
                        Kind = ar ? "رصيد أول المدة" : "Opening balance",
                        Debit = amt > 0 ? amt : 0, Credit = amt < 0 ? -amt : 0,
                    });
                }

                // الحركات مرتبة بالتاريخ
                var dt = DatabaseHelper.ExecuteQuery(@"
SELECT COALESCE(delivered_at, ordered_at) AS d, 'O' AS k, order_code + CASE WHEN ISNULL(invoice_no,'') <> '' THEN N' — ' + invoice_no ELSE '' END AS ref,
       COALESCE(NULLIF(invoice_amount,0), delivered_amount, 0) AS amt
  FROM sd_orders WHERE client_code=@c AND ISNULL(is_deleted,0)=0 AND status IN ('Delivered','Partial')
UNION ALL
SELECT coll_date, 'C', code + CASE WHEN ISNULL(ref_no,'') <> '' THEN N' — ' + ref_no ELSE '' END, ISNULL(amount,0)
  FROM sd_collections WHERE client_code=@c AND ISNULL(is_deleted,0)=0
UNION ALL
SELECT ret_date, 'R', code + N' — ' + ISNULL(product_name,''), ISNULL(amount,0)
  FROM sd_returns WHERE client_code=@c AND ISNULL(is_deleted,0)=0
ORDER BY d", Sd.P("@c", c.Code));

                // Orders (O) are debits and collections (C) and returns (R) credits, using the
                // same amount rule and status filter as ClientBalancesSql; with a single opening
                // row the last running value equals the client's Balance.
                foreach (DataRow r in dt.Rows)
                {
                    string k = Sd.Str(r["k"]);
                    decimal amt = Sd.Dec(r["amt"]);
                    rows.Add(new StmtRow
                    {
                        Date = Sd.Dt(r["d"]), Ref = Sd.Str(r["ref"]),
                        Kind = k == "O" ? (ar ? "🧾 أوردر مُسلَّم" : "🧾 Delivered order")
                              : k == "C" ? (ar ? "💵 تحصيل" : "💵 Collection")
                              : (ar ? "↩️ مرتجع" : "↩️ Return"),
                        Debit = k == "O" ? amt : 0, Credit = k == "O" ? 0 : amt,
                    });
                }

                // Example: opening 500, order 1200, collection 900, return 100 give running values
                // 500, 1700, 800, 700.
                decimal run = 0;
                foreach (var r in rows) { run += r.Debit - r.Credit; r.Running = run; }
                _stmt = rows;
                dgStatement.ItemsSource = rows;
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        /// <summary>
        /// Needs a selected client and edit permission; the amount comes from the opening box and
        /// the date from the picker, or today, with the time cut off.
        /// </summary>
        private void BtnSaveOpening_Click(object s, RoutedEventArgs e)
        {
            var c = Current;
            if (c == null) return;
            if (!PermissionGate.CanEditScreen(Sd.Module, SCREEN)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            decimal amt = Sd.ParseDec(txtOpening.Text);
            var asOf = (dpAsOf.SelectedDate ?? DateTime.Today).Date;
            try
            {
                // The count includes deleted rows. When any exist, every row for the client is
                // updated and marked not deleted; otherwise one row is inserted with company, user
                // and machine name.
                int cnt = Convert.ToInt32(DatabaseHelper.ExecuteQuery("SELECT COUNT(*) FROM sd_opening_balances WHERE client_code = @c", Sd.P("@c", c.Code)).Rows[0][0]);
                if (cnt > 0)
                    DatabaseHelper.ExecuteNonQuery("UPDATE sd_opening_balances SET amount=@a, as_of_date=@d, is_deleted=0 WHERE client_code=@c",
                        Sd.P("@a", amt), Sd.P("@d", asOf), Sd.P("@c", c.Code));
                else
                    DatabaseHelper.ExecuteNonQuery(@"INSERT INTO sd_opening_balances (client_code, amount, as_of_date, is_deleted, company_id, Iding, pc_nm)
                        VALUES (@c, @a, @d, 0, @co, @u, @pc)",
                        Sd.P("@a", amt), Sd.P("@d", asOf), Sd.P("@c", c.Code),
                        Sd.P("@co", App.CompanyId), Sd.P("@u", App.UserCode), Sd.P("@pc", Environment.MachineName));

                // The sync key carries the date as an invariant yyyy-MM-dd string; the same object
                // is passed as both arguments of TrackUpdate.
                var key = new { client_code = c.Code, amount = amt, as_of_date = asOf.ToString("yyyy-MM-dd", Inv), is_deleted = false };
                if (cnt > 0) _sync?.TrackUpdate("sd_opening_balances", 0, key, key); else _sync?.TrackInsert("sd_opening_balances", 0, key);

                // The code is kept because LoadData replaces every Row object, so the client is
                // found again by code and its new Row selected.
                string code = c.Code;
                LoadData();
                var again = (dgMain.ItemsSource as IEnumerable<Row>)?.FirstOrDefault(x => x.Code == code);
                if (again != null) dgMain.SelectedItem = again;
                St(_language == 0 ? "✅ تم حفظ رصيد أول المدة" : "✅ Opening balance saved", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        // ═══════════════ طباعة ═══════════════

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Prints the same filtered rows as the grid, with column headers taken from the grid
            // so they follow the current language; the width array has one entry per column in the
            // same order.
            var rows = Filtered().Select(r => new[] { r.Code, r.Client, r.Area, r.OpeningText, r.SalesText, r.CollectedText, r.ReturnedText, r.BalanceText }).ToList();
            Sd.Print(txtPageTitle.Text, txtTotals.Text,
                new[] { colCode.Header?.ToString() ?? "", colClient.Header?.ToString() ?? "", colArea.Header?.ToString() ?? "",
                        colOpening.Header?.ToString() ?? "", colSales.Header?.ToString() ?? "", colCollected.Header?.ToString() ?? "",
                        colReturned.Header?.ToString() ?? "", colBalance.Header?.ToString() ?? "" },
                new double[] { 2, 6, 3, 2, 2, 2, 2, 2 }, rows, _isDarkMode);
        }

        private void BtnPrintStmt_Click(object s, RoutedEventArgs e)
        {
            var c = Current;
            // Nothing is printed without a selected client and at least one statement line.
            if (c == null || _stmt.Count == 0) return;
            var rows = _stmt.Select(r => new[] { r.DateText, r.Kind, r.Ref, r.DebitText, r.CreditText, r.RunningText }).ToList();
            Sd.Print((_language == 0 ? "كشف حساب: " : "Statement: ") + c.Client,
                (_language == 0 ? "الرصيد الحالي: " : "Current balance: ") + c.BalanceText,
                new[] { colSDate.Header?.ToString() ?? "", colSType.Header?.ToString() ?? "", colSRef.Header?.ToString() ?? "",
                        colSDebit.Header?.ToString() ?? "", colSCredit.Header?.ToString() ?? "", colSRunning.Header?.ToString() ?? "" },
                new double[] { 2, 3, 6, 2, 2, 2 }, rows, _isDarkMode);
        }

        // ═══════════════ نوافذ ═══════════════

        private void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, nameof(SdBalancesPage), _language);
        /// <summary>
        /// Only hides the page; its data and state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e) => Sd.Close(this);

        /// <summary>
        /// Stores the flag as well, so later prints pass the current theme to Sd.Print.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            Sd.ApplyTheme(this, mainGrid, isDarkMode, cardHeader, cardFilter, cardGrid, cardStatement);
        }

        /// <summary>
        /// Also sets the grid column headers that both print methods read, so it runs in the
        /// constructor before any print.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "مديونيات العملاء وكشف الحساب" : "Client Balances & Statement";
            txtPageSubtitle.Text = ar ? "رصيد كل عميل = أول المدة + المُسلَّم − المُحصَّل − المرتجع" : "Balance = opening + delivered − collected − returned";

            lblArea.Text = ar ? "المنطقة:" : "Area:";
            chkDebtOnly.Content = ar ? "أصحاب الأرصدة فقط" : "With balance only";
            txtRefreshBtn.Text = ar ? "🔄 تحديث" : "🔄 Refresh";
            txtPrintBtn.Text = ar ? "🖨️ طباعة المديونيات" : "🖨️ Print balances";

            colCode.Header = ar ? "الكود" : "Code";
            colClient.Header = ar ? "العميل" : "Client";
            colArea.Header = ar ? "المنطقة" : "Area";
            colOpening.Header = ar ? "أول المدة" : "Opening";
            colSales.Header = ar ? "المبيعات" : "Sales";
            colCollected.Header = ar ? "المُحصَّل" : "Collected";
            colReturned.Header = ar ? "المرتجع" : "Returned";
            colBalance.Header = ar ? "المديونية" : "Balance";

            lblOpening.Text = ar ? "رصيد أول المدة:" : "Opening balance:";
            lblAsOf.Text = ar ? "بتاريخ:" : "As of:";
            txtSaveOpeningBtn.Text = ar ? "💾 حفظ الرصيد" : "💾 Save balance";
            txtPrintStmtBtn.Text = ar ? "🖨️ كشف الحساب" : "🖨️ Statement";

            colSDate.Header = ar ? "التاريخ" : "Date";
            colSType.Header = ar ? "البيان" : "Entry";
            colSRef.Header = ar ? "المرجع" : "Reference";
            colSDebit.Header = ar ? "مدين" : "Debit";
            colSCredit.Header = ar ? "دائن" : "Credit";
            colSRunning.Header = ar ? "الرصيد" : "Balance";

            txtStatusBar.Text = ar ? "جاهز" : "Ready";
            txtHint.Text = ar ? "💡 الأوردر يدخل المديونية عند تسليمه فقط — بمبلغ الفاتورة إن سُجِّل، وإلا بقيمة المُسلَّم"
                               : "💡 An order enters the balance only once delivered — at the invoice amount if recorded, otherwise the delivered value";
        }
    }
}

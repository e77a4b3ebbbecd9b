/*
 * Builds a sales-and-collection dashboard that totals orders, deliveries, collections, returns and
 * outstanding balances per area, promo rep or delivery rep over a chosen date range. The
 * constructor checks access, localises and themes the page, and fills the filters with change
 * handling suppressed. It then runs LoadData once. LoadData runs several SQL queries and merges
 * their rows into one Agg per group key through Ensure. It then binds the rows, the not-delivered
 * reason counts and a KPI summary line. The rows it keeps are reused by BtnPrint_Click.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Windows;

namespace Work_Hub.SalesDist
{
    public partial class SdDashboardPage : UserControl, IThemeable
    {
        /// <summary>
        /// Screen key passed to Sd.Guard when the page is created.
        /// </summary>
        private const string SCREEN = "SdDashboardForm";

        private int _language;
        private bool _isDarkMode;
        /// <summary>بند واحد موحّد — الفئة + الرقم — يُبنى من DB.</summary>
        public class Agg
        {
            /// <summary>
            /// Group key as returned by the query, either a territory id or a rep id; an empty
            /// string stands for rows with no key.
            /// </summary>
            public string Key { get; set; } = "";
            public string Name { get; set; } = "";
            public int Orders { get; set; }
            public decimal Ordered { get; set; }
            public decimal Delivered { get; set; }
            public int DeliveredCount { get; set; }
            public int NotDelivered { get; set; }
            public int Overdue { get; set; }
            public decimal Collected { get; set; }
            public decimal Returned { get; set; }
            /// <summary>
            /// Stays null when grouping by delivery rep, because balances are not queried then, so
            /// OutstandingText shows "—" in that mode.
            /// </summary>
            public decimal? Outstanding { get; set; }

            public string OrderedText => Ordered.ToString("N2", CultureInfo.InvariantCulture);
            public string DeliveredText => Delivered.ToString("N2", CultureInfo.InvariantCulture);
            public string CollectedText => Collected.ToString("N2", CultureInfo.InvariantCulture);
            public string ReturnedText => Returned.ToString("N2", CultureInfo.InvariantCulture);
            public string OutstandingText => Outstanding == null ? "—" : ((decimal)Outstanding).ToString("N2", CultureInfo.InvariantCulture);
            /// <summary>
            /// Share of counted orders that were billable, rounded with decimal Math.Round (ties to
            /// even): 6 of 8 gives 75%, 1 of 8 gives 12.5 and shows 12%.
            /// </summary>
            public string RateText => Orders == 0 ? "—" : $"{Math.Round(100m * DeliveredCount / Orders, 0)}%";
        }

        /// <summary>
        /// Last loaded result, sorted; the print button reads it instead of querying again.
        /// </summary>
        private List<Agg> _rows = new List<Agg>();
        /// <summary>
        /// Set while the constructor fills the combo box and date pickers, so their change events
        /// do not each trigger a reload.
        /// </summary>
        private bool _loading;

        public SdDashboardPage()
        {
            InitializeComponent();

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When the guard returns false, the constructor stops here: nothing is localised or
            // themed, and no data loads.
            if (!Sd.Guard(this, SCREEN, _language)) return;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            _loading = true;
            bool ar = _language == 0;
            cmbGroup.ItemsSource = new List<LookupOption>
            {
                new LookupOption { Id = "area", Name = ar ? "🗺️ المنطقة" : "🗺️ Area" },
                new LookupOption { Id = "promo", Name = ar ? "📣 مندوب الدعاية" : "📣 Promo rep" },
                new LookupOption { Id = "dist", Name = ar ? "🚚 مندوب التوزيع" : "🚚 Delivery rep" }
            };
            cmbGroup.SelectedIndex = 0;
            // The default range runs from the first day of the current month to today.
            dpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            dpTo.SelectedDate = DateTime.Today;
            _loading = false;

            // Loads data once, after all filters are set.
            LoadData();
        }

        private void St(string m, bool ok) => Sd.Status(txtStatusBar, statusIndicator, m, ok);

        #region Loading
        private void Range_Changed(object s, SelectionChangedEventArgs e) { if (!_loading) LoadData(); }
        private void Group_Changed(object s, SelectionChangedEventArgs e) { if (!_loading) LoadData(); }
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void LoadData()
        {
            try
            {
                bool ar = _language == 0;
                // Selected mode id, falling back to "area"; it picks the SQL grouping column and
                // the name lookup source.
                string mode = cmbGroup.SelectedValue?.ToString() ?? "area";
                DateTime from = (dpFrom.SelectedDate ?? DateTime.Today.AddDays(-30)).Date;
                DateTime to = (dpTo.SelectedDate ?? DateTime.Today).Date;
                // Open orders placed before this cut-off count as overdue; with 48 hours it is now
                // minus two days.
                DateTime overdueCut = DateTime.Now.AddHours(-Sd.OverdueHours());

                // Maps a key to its display name, ignoring case, from territories in area mode or
                // from reps in either rep mode.
                var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (mode == "area")
                    foreach (LookupOption t in Sd.Territories(_language, false)) names[t.Id?.ToString() ?? ""] = t.Name?.ToString() ?? "";
                else
                    foreach (LookupOption r in Sd.Reps(_language, "", false, "")) names[r.Id?.ToString() ?? ""] = r.Name?.ToString() ?? "";

                var map = new Dictionary<string, Agg>(StringComparer.OrdinalIgnoreCase);

                // The column interpolated into SQL comes only from these three fixed literals,
                // never from user text.
                string groupCol = mode == "promo" ? "o.promo_rep" : mode == "dist" ? "o.dist_rep" : "o.territory_id";
                // The upper bound is the day after "to", used with a strict "<", so orders at any
                // time on the last selected day are included.
                DataTable orders = DatabaseHelper.ExecuteQuery(
                    $"SELECT {groupCol} AS k, o.status, ISNULL(o.total_amount,0) AS total,\n" +
                    "                        COALESCE(NULLIF(o.invoice_amount,0), o.delivered_amount, 0) AS delivered, o.ordered_at, o.not_delivered_reason\n" +
                    "                    FROM sd_orders o WHERE ISNULL(o.is_deleted,0)=0 AND o.ordered_at >= @f AND o.ordered_at < @t",
                    Sd.P("@f", from), Sd.P("@t", to.AddDays(1)));

                var reasonCount = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (DataRow r in orders.Rows)
                {
                    string st = Sd.Str(r["status"]);
                    // Cancelled orders are skipped completely and count in no column.
                    if (st == Sd.StCancelled) continue;
                    Agg a = Ensure(map, Sd.Str(r["k"]), names, ar);
                    a.Orders++;
                    a.Ordered += Sd.Dec(r["total"]);
                    // Delivered value is the invoice amount when it is non-zero, otherwise the
                    // delivered amount, otherwise 0, as the query computes it.
                    if (Sd.IsBillable(st)) { a.DeliveredCount++; a.Delivered += Sd.Dec(r["delivered"]); }
                    if (st == Sd.StNotDelivered)
                    {
                        a.NotDelivered++;
                        string reason = Sd.Str(r["not_delivered_reason"]);
                        if (reason.Length == 0) reason = ar ? "بدون سبب" : "No reason";
                        // Reasons are counted across all groups, not per row; blank reasons are
                        // merged under one localised "no reason" label.
                        reasonCount[reason] = reasonCount.TryGetValue(reason, out int c) ? c + 1 : 1;
                    }
                    if (Sd.IsOpen(st) && Sd.Dt(r["ordered_at"]) is DateTime oa && oa < overdueCut) a.Overdue++;
                }

                // Collections and returns are grouped through the client's rep or territory in
                // rep_clients, or by the record's own rep_emp in delivery-rep mode.
                string payCol = mode == "promo" ? "c.rep_id" : mode == "dist" ? "x.rep_emp" : "c.territory_id";
                // The same query runs for both tables; the bool decides whether each amount goes
                // to Collected or Returned.
                foreach ((string tab, string dateCol, bool coll) in new[] { ("sd_collections", "coll_date", true), ("sd_returns", "ret_date", false) })
                {
                    DataTable pay = DatabaseHelper.ExecuteQuery(
                        $"SELECT {payCol} AS k, SUM(ISNULL(x.amount,0)) AS amt\n" +
                        $"                        FROM {tab} x LEFT JOIN rep_clients c ON c.code = x.client_code\n" +
                        $"                        WHERE ISNULL(x.is_deleted,0)=0 AND x.{dateCol} BETWEEN @f AND @t GROUP BY {payCol}",
                        Sd.P("@f", from), Sd.P("@t", to));
                    foreach (DataRow r in pay.Rows)
                    {
                        Agg a = Ensure(map, Sd.Str(r["k"]), names, ar);
                        if (coll) a.Collected += Sd.Dec(r["amt"]); else a.Returned += Sd.Dec(r["amt"]);
                    }
                }

                // Outstanding balances are not limited by date and are cumulative; they are
                // skipped entirely in delivery-rep mode.
                if (mode != "dist")
                {
                    string balCol = mode == "promo" ? "c.rep_id" : "c.territory_id";
                    decimal bal = 0;
                    DataTable rows = DatabaseHelper.ExecuteQuery(
                        $"SELECT {balCol} AS k, SUM(b.balance) AS bal\n" +
                        $"                        FROM ({Sd.BalancesSql}) b JOIN rep_clients c ON c.code = b.client_code GROUP BY {balCol}");
                    foreach (DataRow r in rows.Rows)
                    {
                        bal = Sd.Dec(r["bal"]);
                        // A zero balance for a key that has no other activity is dropped, so it
                        // does not add an empty row.
                        if (bal == 0 && !map.ContainsKey(Sd.Str(r["k"]))) continue;
                        Agg a = Ensure(map, Sd.Str(r["k"]), names, ar);
                        a.Outstanding = (a.Outstanding ?? 0) + bal;
                    }
                    // Every group gets a number, so groups with no balance row show 0.00 instead
                    // of "—".
                    foreach (Agg a in map.Values) if (a.Outstanding == null) a.Outstanding = 0;
                }

                // Sorted by ordered value, largest first, with ties ordered by display name.
                _rows = new List<Agg>(map.Values).OrderByDescending(a => a.Ordered).ThenBy(a => a.Name).ToList();
                dgMain.ItemsSource = _rows;
                dgReasons.ItemsSource = reasonCount.OrderByDescending(kv => kv.Value).Select(kv => new Tuple<string, int>(kv.Key, kv.Value)).ToList();
                colOutstanding.Visibility = mode == "dist" ? Visibility.Collapsed : Visibility.Visible;

                // KPI totals are summed from the bound rows, so they always match the grid.
                int orders2 = _rows.Sum(a => a.Orders), delivered2 = _rows.Sum(a => a.DeliveredCount);
                txtKpis.Text = ar
                    ? $"📋 {orders2} أوردر بقيمة {_rows.Sum(a => a.Ordered):N2}   •   ✅ نُفّذ {delivered2} ({(orders2 == 0 ? 0 : Math.Round(100m * delivered2 / orders2))}%) بقيمة {_rows.Sum(a => a.Delivered):N2}   •   ❌ لم يُسلَّم {_rows.Sum(a => a.NotDelivered)}   •   ⚠️ ساقط {_rows.Sum(a => a.Overdue)}   •   💵 حُصّل {_rows.Sum(a => a.Collected):N2}   •   ↩️ مرتجع {_rows.Sum(a => a.Returned):N2}" + (mode == "dist" ? "" : $"   •   💰 المديونية {_rows.Sum(a => a.Outstanding ?? 0):N2}")
                    : $"📋 {orders2} orders worth {_rows.Sum(a => a.Ordered):N2}   •   ✅ {delivered2} delivered ({(orders2 == 0 ? 0 : Math.Round(100m * delivered2 / orders2))}%) worth {_rows.Sum(a => a.Delivered):N2}   •   ❌ not delivered {_rows.Sum(a => a.NotDelivered)}   •   ⚠️ overdue {_rows.Sum(a => a.Overdue)}   •   💵 collected {_rows.Sum(a => a.Collected):N2}   •   ↩️ returned {_rows.Sum(a => a.Returned):N2}" + (mode == "dist" ? "" : $"   •   💰 outstanding {_rows.Sum(a => a.Outstanding ?? 0):N2}");
                St(ar ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex) { St(ex.Message, false); }
        }

        /// <summary>
        /// Returns the Agg for a key, creating and registering it on first use. A null or empty key
        /// is labelled unassigned, and a key with no known name shows the raw key.
        /// </summary>
        private static Agg Ensure(Dictionary<string, Agg> map, string key, Dictionary<string, string> names, bool ar)
        {
            if (key == null) key = "";
            if (!map.TryGetValue(key, out Agg a))
            {
                a = new Agg { Key = key, Name = key.Length == 0 ? (ar ? "— غير محدد —" : "— unassigned —") : (names.TryGetValue(key, out string n) ? n : key) };
                map[key] = a;
            }
            return a;
        }
        #endregion

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Produces nine string columns per row, in the same order as the headers and relative
            // widths passed to Sd.Print.
            var rows = _rows.Select(a => new[] { a.Name, a.Orders.ToString(), a.OrderedText, a.DeliveredText, a.RateText, a.NotDelivered.ToString(), a.CollectedText, a.ReturnedText, a.OutstandingText }).ToList();
            Sd.Print(txtPageTitle.Text, txtKpis.Text,
                new[] { colName.Header?.ToString() ?? "", colOrders.Header?.ToString() ?? "", colOrdered.Header?.ToString() ?? "", colDelivered.Header?.ToString() ?? "", colRate.Header?.ToString() ?? "", colNot.Header?.ToString() ?? "", colCollected.Header?.ToString() ?? "", colReturned.Header?.ToString() ?? "", colOutstanding.Header?.ToString() ?? "" },
                new double[] { 5, 2, 3, 3, 2, 2, 3, 2, 3 }, rows, _isDarkMode);
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            ProjectsHelp.Show(this, "SdDashboardPage", _language);
        }

        /// <summary>
        /// Minimize only hides the control and keeps its state and data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e) => Sd.Close(this);

        #region Theme
        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the mode so a later print uses the current theme.
            _isDarkMode = isDarkMode;
            Sd.ApplyTheme(this, mainGrid, isDarkMode, cardHeader, cardFilter, cardGrid, cardReasons);
        }
        #endregion

        #region Language
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic (language 0) flips the whole page to right-to-left layout.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = ar ? "لوحة المبيعات والتحصيل" : "Sales & Collection Dashboard";
            txtPageSubtitle.Text = ar ? "البيع والتنفيذ والتحصيل والمديونية لكل منطقة ولكل مندوب" : "Sales, fulfilment, collection and outstanding per area and per rep";

            lblFrom.Text = ar ? "من:" : "From:";
            lblTo.Text = ar ? "إلى:" : "To:";
            lblGroup.Text = ar ? "التجميع حسب:" : "Group by:";
            txtRefreshBtn.Text = ar ? "🔄 تحديث" : "🔄 Refresh";
            txtPrintBtn.Text = ar ? "🖨️ طباعة" : "🖨️ Print";

            colName.Header = ar ? "البند" : "Item";
            colOrders.Header = ar ? "الأوردرات" : "Orders";
            colOrdered.Header = ar ? "قيمة المطلوب" : "Ordered";
            colDelivered.Header = ar ? "المُسلَّم" : "Delivered";
            colRate.Header = ar ? "نسبة التنفيذ" : "Fulfilment";
            colNot.Header = ar ? "لم يُسلَّم" : "Not deliv.";
            colOverdue.Header = ar ? "ساقط" : "Overdue";
            colCollected.Header = ar ? "المُحصَّل" : "Collected";
            colReturned.Header = ar ? "المرتجع" : "Returned";
            colOutstanding.Header = ar ? "المديونية" : "Outstanding";
            lblReasons.Text = ar ? "❌ أسباب عدم التسليم" : "❌ Not-delivered reasons";
            colReason.Header = ar ? "السبب" : "Reason";
            colReasonCount.Header = ar ? "العدد" : "Count";

            // Resets the status text; LoadData overwrites it once data loads.
            txtStatusBar.Text = ar ? "جاهز" : "Ready";
            txtHint.Text = ar ? "💡 المديونية رصيد تراكمي حتى اليوم، أما باقي الأعمدة فهي عن الفترة المختارة فقط" : "💡 Outstanding is cumulative to date; all other columns cover the selected period only";
        }
        #endregion
    }
}

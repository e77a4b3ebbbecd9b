/*
 * Builds a leave-trend dashboard from the leave_requests table. LoadData runs several aggregate
 * queries and turns the results into four views: a month-by-month comparison of this year with
 * last year plus five KPI texts, quarterly averages over the last three years, per-year growth
 * over the last five years, and the five most common leave types this year. The page fields
 * _language and _isDarkMode are read from App in the constructor and decide the text, culture,
 * name column and colours for every view. BtnPrint_Click reads the grids back out of their
 * ItemsSource lists and copies them into App's report fields before opening a print preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Leaves.Leaves4
{
    public partial class LeaveTrendPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects the "ar" culture, right-to-left layout and the aname column; any other value
        /// uses English text and the ename column.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Language and theme are copied from App before the permission check, and nothing else
        /// runs if access is refused. In that case the XAML's default text stays and no data is
        /// loaded.
        /// </summary>
        public LeaveTrendPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            if (!PermissionGate.RequireReportAccess(this, "leaves", true)) return;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        /// <summary>
        /// Every query and every grid fill sits in one try block, so the first failure stops the
        /// remaining sections and shows the exception message in the status bar. Grids filled
        /// before the failure keep their new rows.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Used only by the top-types query, both to select and to group the leave type
                // name.
                var nameCol = _language == 0 ? "aname" : "ename";
                var currentYear = DateTime.Today.Year;
                var prevYear = currentYear - 1;

                var curData = DatabaseHelper.ExecuteQuery(
                    $"SELECT MONTH(start_date) as mn, COUNT(*) as cnt FROM leave_requests WHERE YEAR(start_date)={currentYear} GROUP BY MONTH(start_date)");
                var prevData = DatabaseHelper.ExecuteQuery(
                    $"SELECT MONTH(start_date) as mn, COUNT(*) as cnt FROM leave_requests WHERE YEAR(start_date)={prevYear} GROUP BY MONTH(start_date)");

                // YoY data
                var yoyRows = new List<YoYRow>();
                // minVal starts at int.MaxValue so the first month with a nonzero count always
                // replaces it.
                int totalCur = 0, totalPrev = 0, maxVal = 0, minVal = int.MaxValue;
                string maxMonth = "", minMonth = "";

                DateTimeFormatInfo arDtf = null;
                // The "ar" culture's Gregorian calendar is used when it offers one, so the
                // abbreviated names follow January to December. arDtf stays null in English mode
                // and is only read when _language is 0.
                if (_language == 0) { var arCi = new CultureInfo("ar"); var greg = arCi.OptionalCalendars.OfType<GregorianCalendar>().FirstOrDefault(); if (greg != null) arCi.DateTimeFormat.Calendar = greg; arDtf = arCi.DateTimeFormat; }
                // Looping over all twelve months, rather than over the query rows, gives every
                // month a row even when it has no requests; a month missing from a result counts
                // as 0.
                for (int m = 1; m <= 12; m++)
                {
                    int cur = curData.Select($"mn={m}").Length > 0 ? Convert.ToInt32(curData.Select($"mn={m}")[0]["cnt"]) : 0;
                    int prev = prevData.Select($"mn={m}").Length > 0 ? Convert.ToInt32(prevData.Select($"mn={m}")[0]["cnt"]) : 0;
                    totalCur += cur; totalPrev += prev;

                    string monthName = _language == 0
                        ? arDtf.GetAbbreviatedMonthName(m)
                        : CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(m);

                    // A strict greater-than keeps the earliest month on ties. If every month of
                    // this year is 0, maxMonth stays empty and the Peak Month KPI shows an empty
                    // string.
                    if (cur > maxVal) { maxVal = cur; maxMonth = monthName; }
                    // Months with no requests are skipped, so the low month is the quietest month
                    // that had any leave. If all are zero, minMonth stays empty and txtK5 falls
                    // back to "—".
                    if (cur < minVal && cur > 0) { minVal = cur; minMonth = monthName; }

                    // Example: cur 12, prev 8 gives (12−8)/8×100 = 50, shown as "↑50%". With prev
                    // 0, any requests count as 100% and none as 0, which shows "—".
                    double changePct = prev > 0 ? (double)(cur - prev) / prev * 100 : cur > 0 ? 100 : 0;
                    SolidColorBrush changeBg, changeFg;
                    string changeDisplay;
                    // A rise gets the red brush pair and a drop gets the green pair. The drop is
                    // displayed as an absolute value after the down arrow.
                    if (changePct > 0) { changeBg = TB("#FEE2E2"); changeFg = TB("#991B1B"); changeDisplay = $"↑{changePct:N0}%"; }
                    else if (changePct < 0) { changeBg = TB("#DCFCE7"); changeFg = TB("#166534"); changeDisplay = $"↓{Math.Abs(changePct):N0}%"; }
                    else { changeBg = TB("#F1F5F9"); changeFg = TB("#64748B"); changeDisplay = "—"; }

                    yoyRows.Add(new YoYRow
                    {
                        month_name = monthName, current_year = cur, prev_year = prev,
                        change_display = changeDisplay, change_bg = changeBg, change_fg = changeFg
                    });
                }

                // The print handler later casts this ItemsSource back to List<YoYRow>, so it must
                // stay that list type.
                dgYoY.ItemsSource = yoyRows;
                colCurYear.Header = currentYear.ToString();
                colPrevYear.Header = prevYear.ToString();

                // KPIs
                txtK1.Text = totalCur.ToString();
                txtK2.Text = totalPrev.ToString();
                // Unlike the monthly rows, a year with no previous requests gives 0% here, not
                // 100%. Example: 120 this year and 100 last year gives +20% with the rising emoji;
                // a negative value gets no "+" and keeps its own minus sign.
                double overallChange = totalPrev > 0 ? (double)(totalCur - totalPrev) / totalPrev * 100 : 0;
                txtK3.Text = $"{(overallChange >= 0 ? "+" : "")}{overallChange:N0}%";
                txtK3Growth.Text = overallChange > 0 ? "📈" : overallChange < 0 ? "📉" : "➡️";
                txtK4.Text = maxMonth;
                txtK5.Text = minMonth.Length > 0 ? minMonth : "—";

                // Season data
                var seasonNames = _language == 0
                    ? new[] { "🌸 الربع الأول (يناير-مارس)", "☀️ الربع الثاني (أبريل-يونيو)", "🍂 الربع الثالث (يوليو-سبتمبر)", "❄️ الربع الرابع (أكتوبر-ديسمبر)" }
                    : new[] { "🌸 Q1 (Jan-Mar)", "☀️ Q2 (Apr-Jun)", "🍂 Q3 (Jul-Sep)", "❄️ Q4 (Oct-Dec)" };
                // Indexed by quarter number 0–3 together with seasonNames and seasonColors, so all
                // three arrays must stay in the same order.
                var seasonIcons = new[] { "🌸", "☀️", "🍂", "❄️" };
                var seasonColors = new[] { TB("#F472B6"), TB("#FBBF24"), TB("#FB923C"), TB("#60A5FA") };

                var seasonData = new List<SeasonRow>();
                double maxSeasonAvg = 0;
                for (int q = 0; q < 4; q++)
                {
                    // Quarter q covers months q×3+1 to q×3+3, so q = 2 gives July to September.
                    int startM = q * 3 + 1, endM = startM + 2;
                    // Each average divides by the number of distinct years that have requests in
                    // that quarter since currentYear−2. For example, 30 requests spread over 2
                    // years gives 15.0. NULLIF turns a zero divisor into NULL, which the next
                    // lines read as 0. avg_d sums total_days only for Approved requests.
                    var dt = DatabaseHelper.ExecuteQuery($@"SELECT COUNT(*)*1.0/NULLIF(COUNT(DISTINCT YEAR(start_date)),0) as avg_r,
                        SUM(CASE WHEN status='Approved' THEN total_days ELSE 0 END)*1.0/NULLIF(COUNT(DISTINCT YEAR(start_date)),0) as avg_d
                        FROM leave_requests WHERE MONTH(start_date) BETWEEN {startM} AND {endM} AND YEAR(start_date)>={currentYear - 2}");
                    double avgReq = 0, avgDays = 0;
                    // A missing row or DBNull result leaves both averages at 0.
                    if (dt.Rows.Count > 0) { avgReq = dt.Rows[0]["avg_r"] != DBNull.Value ? Convert.ToDouble(dt.Rows[0]["avg_r"]) : 0; avgDays = dt.Rows[0]["avg_d"] != DBNull.Value ? Convert.ToDouble(dt.Rows[0]["avg_d"]) : 0; }
                    // The largest quarterly request average becomes the 100% reference for the bar
                    // widths computed below.
                    if (avgReq > maxSeasonAvg) maxSeasonAvg = avgReq;

                    // Averages are stored as one-decimal strings. The bar widths below are parsed
                    // back from these strings, so they use the rounded value.
                    seasonData.Add(new SeasonRow
                    {
                        quarter_name = seasonNames[q], avg_requests = avgReq.ToString("N1"), avg_days = avgDays.ToString("N1"),
                        season_color = seasonColors[q], season_emoji = seasonIcons[q]
                    });
                }

                // Calculate bar widths
                foreach (var sr in seasonData)
                    sr.bar_width = maxSeasonAvg > 0 ? double.Parse(sr.avg_requests) / maxSeasonAvg * 70 : 0;
                dgSeason.ItemsSource = seasonData;

                // Growth data (last 5 years)
                var growthData = DatabaseHelper.ExecuteQuery(
                    $@"SELECT YEAR(start_date) as yr, COUNT(*) as cnt,
                    SUM(CASE WHEN status='Approved' THEN total_days ELSE 0 END) as td
                    FROM leave_requests WHERE YEAR(start_date)>={currentYear - 4} GROUP BY YEAR(start_date) ORDER BY yr");

                var growthRows = new List<GrowthRow>();
                // Because this starts at 0, the first year always shows "—". Any later year whose
                // previous count was 0 would also show "—".
                int prevCount = 0;
                foreach (DataRow dr in growthData.Rows)
                {
                    int yr = Convert.ToInt32(dr["yr"]), cnt = Convert.ToInt32(dr["cnt"]);
                    // td is SUM over Approved total_days and is NULL when the year has no approved
                    // request; that case shows as 0.
                    decimal td = dr["td"] != DBNull.Value ? Convert.ToDecimal(dr["td"]) : 0;
                    double growth = prevCount > 0 ? (double)(cnt - prevCount) / prevCount * 100 : 0;

                    SolidColorBrush gBg, gFg;
                    string gDisplay;
                    if (prevCount == 0) { gBg = TB("#F1F5F9"); gFg = TB("#64748B"); gDisplay = "—"; }
                    else if (growth > 0) { gBg = TB("#FEE2E2"); gFg = TB("#991B1B"); gDisplay = $"↑{growth:N0}%"; }
                    else if (growth < 0) { gBg = TB("#DCFCE7"); gFg = TB("#166534"); gDisplay = $"↓{Math.Abs(growth):N0}%"; }
                    else { gBg = TB("#F1F5F9"); gFg = TB("#64748B"); gDisplay = "0%"; }

                    growthRows.Add(new GrowthRow { year = yr, requests = cnt, days = td.ToString("N0"), growth_display = gDisplay, growth_bg = gBg, growth_fg = gFg });
                    // Must be updated after the row is built, so that the next year is compared
                    // with this one.
                    prevCount = cnt;
                }
                dgGrowth.ItemsSource = growthRows;

                // Top types
                var typeData = DatabaseHelper.ExecuteQuery(
                    $@"SELECT TOP 5 lt.{nameCol} as tname, COUNT(*) as cnt
                    FROM leave_requests lr LEFT JOIN leave_types lt ON lr.leave_type_id=lt.code
                    WHERE YEAR(lr.start_date)={currentYear} GROUP BY lt.{nameCol} ORDER BY cnt DESC");
                // Cleared first so Refresh replaces the list instead of appending a second copy.
                pnlTopTypes.Children.Clear();
                int rank = 1;
                foreach (DataRow dr in typeData.Rows)
                {
                    // Ranks 1–3 get a medal emoji; ranks 4 and 5 show "#4" and "#5".
                    string medal = rank == 1 ? "🥇" : rank == 2 ? "🥈" : rank == 3 ? "🥉" : $"#{rank}";

                    // Three columns: medal and count size to their content, and the type name
                    // takes the remaining width.
                    var topGrid = new Grid { Margin = new Thickness(0, 0, 0, 3) };
                    topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    var medalTb = new TextBlock { Text = medal, FontSize = 12, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
                    // The name colour is fixed from _isDarkMode at load time. A later ApplyTheme
                    // call does not recolour these rows until LoadData runs again.
                    var nameTb = new TextBlock { Text = dr["tname"]?.ToString() ?? "", FontSize = 11, Foreground = _isDarkMode ? TB("#CBD5E1") : TB("#475569"), VerticalAlignment = VerticalAlignment.Center };
                    var countTb = new TextBlock { Text = dr["cnt"]?.ToString() ?? "0", FontSize = 12, FontWeight = FontWeights.Bold, Foreground = TB("#C026D3") };

                    Grid.SetColumn(medalTb, 0); Grid.SetColumn(nameTb, 1); Grid.SetColumn(countTb, 2);
                    topGrid.Children.Add(medalTb); topGrid.Children.Add(nameTb); topGrid.Children.Add(countTb);
                    pnlTopTypes.Children.Add(topGrid);
                    rank++;
                }

                // The span shown, currentYear−4 to currentYear, matches the five-year growth
                // query.
                UpdateStatus(_language == 0 ? $"تحليل {currentYear - 4}–{currentYear}" : $"Analysis {currentYear - 4}–{currentYear}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Rebuilds every section from the database. The existing grid sources and top-type rows
        /// are replaced, not merged.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The header and KPI summary lines are taken from the texts currently on screen,
                // so they reflect the last successful load.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text}";
                App.rep_sub_hed2 = $"{lblK4.Text}: {txtK4.Text} | {lblK5.Text}: {txtK5.Text}";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Reset loops clear what a previous report left in App's shared report arrays
                // before this report fills them.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                // Columns 5 and 6 are reset here, but the loop further down then sets them to −10
                // as hidden. That later loop must stay after this one.
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Collect data from the yearly and growth grids
                var yoyItems = dgYoY.ItemsSource as List<YoYRow>;
                var growthItems = dgGrowth.ItemsSource as List<GrowthRow>;
                // The +2 covers the separator row with room to spare. The row loop below writes
                // yoy count + 1 + growth count rows, which is fewer than ds.
                int totalRows = (yoyItems?.Count ?? 0) + (growthItems?.Count ?? 0) + 2;

                // Map to PrintPreview columns (first 4 used, the rest hidden)
                int startCol = 5;
                App.rep_cols[1] = _language == 0 ? "الفئة" : "Category";
                App.rep_cols[2] = _language == 0 ? "البيان" : "Item";
                App.rep_cols[3] = _language == 0 ? "القيمة 1" : "Value 1";
                App.rep_cols[4] = _language == 0 ? "القيمة 2" : "Value 2";
                App.rep_cols_w[1] = 7; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 4;
                for (int i = startCol; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every App data, datasignature and datalast array, plus both colour arrays, is
                // recreated at this same length. Any report column may therefore be indexed up to
                // row ds−1.
                int ds = totalRows + 1;
                App.data1 = new string[ds]; App.data2 = new string[ds]; App.data3 = new string[ds]; App.data4 = new string[ds]; App.data5 = new string[ds]; App.data6 = new string[ds]; App.data7 = new string[ds]; App.data8 = new string[ds]; App.data9 = new string[ds]; App.data10 = new string[ds]; App.data11 = new string[ds]; App.data12 = new string[ds]; App.data13 = new string[ds]; App.data14 = new string[ds]; App.data15 = new string[ds]; App.data16 = new string[ds]; App.data17 = new string[ds]; App.data18 = new string[ds]; App.data19 = new string[ds]; App.data20 = new string[ds]; App.data21 = new string[ds]; App.data22 = new string[ds]; App.data23 = new string[ds]; App.data24 = new string[ds]; App.data25 = new string[ds]; App.data26 = new string[ds];
                App.datasignature1 = new string[ds]; App.datasignature2 = new string[ds]; App.datasignature3 = new string[ds]; App.datasignature4 = new string[ds]; App.datasignature5 = new string[ds]; App.datasignature6 = new string[ds]; App.datasignature7 = new string[ds]; App.datasignature8 = new string[ds]; App.datasignature9 = new string[ds]; App.datasignature10 = new string[ds]; App.datasignature11 = new string[ds]; App.datasignature12 = new string[ds]; App.datasignature13 = new string[ds]; App.datasignature14 = new string[ds];
                App.datalast1 = new string[ds]; App.datalast2 = new string[ds]; App.datalast3 = new string[ds]; App.datalast4 = new string[ds]; App.datalast5 = new string[ds]; App.datalast6 = new string[ds]; App.datalast7 = new string[ds]; App.datalast8 = new string[ds]; App.datalast9 = new string[ds]; App.datalast10 = new string[ds]; App.datalast11 = new string[ds]; App.datalast12 = new string[ds]; App.datalast13 = new string[ds]; App.datalast14 = new string[ds];
                App.data_back_color = new System.Drawing.Color[ds]; App.data_Fore_color = new System.Drawing.Color[ds];

                int row = 0;
                // YoY
                string sYoY = _language == 0 ? "مقارنة شهرية" : "YoY Monthly";
                if (yoyItems != null)
                    foreach (var item in yoyItems)
                    {
                        // Only the current-year count is printed for each month, not the previous
                        // year's count.
                        App.data1[row] = sYoY; App.data2[row] = item.month_name; App.data3[row] = item.current_year.ToString(); App.data4[row] = item.change_display; row++;
                    }

                // This separator row divides the monthly block from the growth block, and it is
                // one of the two rows reserved in totalRows.
                App.data1[row] = "───"; App.data2[row] = "───"; App.data3[row] = "───"; App.data4[row] = "───"; row++;

                string sGrowth = _language == 0 ? "نمو سنوي" : "Annual Growth";
                if (growthItems != null)
                    foreach (var item in growthItems)
                    {
                        App.data1[row] = sGrowth; App.data2[row] = item.year.ToString(); App.data3[row] = item.requests.ToString(); App.data4[row] = item.growth_display; row++;
                    }

                App.ReportName = txtPageTitle.Text;
                // The window reads the App fields set above, so they must all be assigned before
                // it is created and shown as a modal dialog.
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var help = new Windows.TrendHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        /// <summary>
        /// This only hides the control; it stays in its parent and keeps its loaded data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When hosted in a desktop window, closing is delegated to that window. Otherwise the
            // control removes itself by clearing its ContentControl parent, and if the parent is
            // neither, nothing happens.
            if (Window.GetWindow(this) is desktop desktopWindow) { desktopWindow.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored so that the status text and indicator below are still
            // updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Builds a new brush from a hex colour string on every call. An invalid string throws from
        /// ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Swaps the keyed brushes in the page's resource dictionary, so XAML that refers to these
        /// keys dynamically is restyled. Controls created in code keep the colours they were given.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Sets only static labels and column headers. The year column headers and the data texts
        /// are set in LoadData.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تحليل الاتجاهات"; txtPageSubtitle.Text = "مقارنة سنوية وأنماط موسمية ومعدلات نمو";
                lblK1.Text = "هذه السنة"; lblK2.Text = "السنة السابقة"; lblK3.Text = "نسبة التغيير"; lblK4.Text = "أكثر شهر"; lblK5.Text = "أقل شهر";
                lblYoyTitle.Text = "📊 مقارنة سنوية شهرية"; lblSeasonTitle.Text = "🌡️ الأنماط الموسمية"; lblGrowthTitle.Text = "📈 النمو السنوي"; lblTopTypes.Text = "🏷️ الأكثر طلباً";
                colMonth.Header = "الشهر"; colChange.Header = "تغيير"; colQName.Header = "الفترة"; colQAvg.Header = "معدل"; colQDays.Header = "أيام";
                colGYear.Header = "السنة"; colGReqs.Header = "طلبات"; colGDays.Header = "أيام"; colGRate.Header = "نمو";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Trend Analysis"; txtPageSubtitle.Text = "Year-over-year comparison, seasonal patterns & growth rates";
                lblK1.Text = "This Year"; lblK2.Text = "Last Year"; lblK3.Text = "YoY Change"; lblK4.Text = "Peak Month"; lblK5.Text = "Low Month";
                lblYoyTitle.Text = "📊 Year-over-Year Monthly"; lblSeasonTitle.Text = "🌡️ Seasonal Patterns"; lblGrowthTitle.Text = "📈 Annual Growth"; lblTopTypes.Text = "🏷️ Most Requested";
                colMonth.Header = "Month"; colChange.Header = "Change"; colQName.Header = "Quarter"; colQAvg.Header = "Avg"; colQDays.Header = "Days";
                colGYear.Header = "Year"; colGReqs.Header = "Reqs"; colGDays.Header = "Days"; colGRate.Header = "Growth";
                txtStatus.Text = "Ready";
            }
        }
    }
}

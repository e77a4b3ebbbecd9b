/*
 * Shows a monthly target-versus-achievement report for sales reps, with a summary dashboard and a
 * print path. The constructor checks access, fills the year, month, rep and subsidiary filters,
 * applies language and theme, and binds the grid to one shared collection. GenerateReport builds a
 * single SQL query from the current filters, refills that collection and recomputes the dashboard
 * totals. Print copies the filled collection and the column headers into static App arrays and
 * opens a preview window. So Generate must run before Print, or Print stops at its no-data guard.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfApp = System.Windows.Application;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.salesreps.salesreps4
{
    public partial class TargetVsAchievementReportPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Language code read once from App at construction: 0 selects the right-to-left labels,
        /// Arabic name columns and Arabic month names, and any other value selects the English
        /// ones.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Set from SubsidiaryFilter.Load and passed back to SubsidiaryFilter's Where, Select and
        /// Join in GenerateReport, so the query and the load agree on whether subsidiary data is
        /// included.
        /// </summary>
        private bool _hasSub;

        public TargetVsAchievementReportPage()
        {
            InitializeComponent();
            // When the report-access check fails, the constructor returns at once. No filters are
            // loaded, no language or theme is applied, and the grid is never bound to _items.
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "salesreps", true)) return;
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "salesreps");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            txtYear.Text = DateTime.Today.Year.ToString();
            LoadCombos();
            LoadSubsidiaries();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The grid is bound once to the shared collection. GenerateReport only clears and
            // refills it, and the grid follows through the collection's change notifications. The
            // field initializer runs before this body, so _items is never null here.
            dgData.ItemsSource = _items;
        }
        private void LoadSubsidiaries()
        {
            // Load returns three values: the subsidiary list, whether the filter should be shown,
            // and the flag stored in _hasSub for the query builders.
            var (all, show, one) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = one;
            cmbSubsidiary.ItemsSource = all;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            cmbSubsidiary.SelectedIndex = 0;
            var v = show ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = v;
            cmbSubsidiary.Visibility = v;
            // The subsidiary column is hidden or shown together with the filter, so the grid shows
            // no company column when the filter is hidden.
            if (colSubsidiary != null) colSubsidiary.Visibility = v;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }
        private System.Collections.ObjectModel.ObservableCollection<TargetVsActualItem> _items
            = new System.Collections.ObjectModel.ObservableCollection<TargetVsActualItem>();

        private void LoadCombos()
        {
            // Index 0 is empty so the month number m can index this array directly: m=3 gives the
            // third name.
            var ar = new[] { "", "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو",
                              "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر" };
            var months = new List<KeyValuePair<int, string>>();
            for (int m = 1; m <= 12; m++)
                months.Add(new KeyValuePair<int, string>(m,
                    _language == 0 ? $"{m} - {ar[m]}"
                                   : $"{m} - {new DateTime(2000, m, 1):MMMM}"));

            cmbMonth.ItemsSource = months;
            cmbMonth.DisplayMemberPath = "Value";
            cmbMonth.SelectedValuePath = "Key";
            // SelectedValuePath is Key, so the boxed int month preselects today's month.
            // GenerateReport reads it back with an int pattern match.
            cmbMonth.SelectedValue = DateTime.Today.Month;

            try
            {
                // The name column is picked by language, and ISNULL falls back to the English name
                // when the chosen column is null.
                string nc = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT sr.emp_code, ISNULL(e.{nc}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_deleted=0
                    ORDER BY sr.emp_code");
                // The first entry has an empty key. GenerateReport treats an empty rep value as
                // "no rep filter", so this entry reports all reps.
                var reps = new List<KeyValuePair<string, string>>
                    { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                foreach (DataRow r in dt.Rows)
                {
                    // Codes are trimmed before becoming keys, and the same trimmed value is later
                    // compared against st.rep_id.
                    string c = r["emp_code"]?.ToString()?.Trim() ?? "";
                    reps.Add(new KeyValuePair<string, string>(
                        c, c + " - " + (r["ename"]?.ToString()?.Trim() ?? "")));
                }
                cmbFilterRep.ItemsSource = reps;
                cmbFilterRep.DisplayMemberPath = "Value";
                cmbFilterRep.SelectedValuePath = "Key";
                cmbFilterRep.SelectedIndex = 0;
            }
            catch { }
        }

        private void BtnGenerate_Click(object sender, RoutedEventArgs e) => GenerateReport();

        private void GenerateReport()
        {
            // The collection is cleared before the query, so a failing query leaves the grid empty
            // rather than showing the previous month's rows.
            _items.Clear();
            try
            {
                // When the year text is not an integer, the current year is used. A parsed year
                // outside the range DateTime accepts makes DaysInMonth throw, and that exception
                // ends up in the status bar through the catch below.
                int year = int.TryParse(txtYear.Text, out var y) ? y : DateTime.Today.Year;
                int month = cmbMonth.SelectedValue is int mm ? mm : DateTime.Today.Month;
                string filterRep = cmbFilterRep.SelectedValue?.ToString()?.Trim() ?? "";

                string from = $"{year}-{month:D2}-01";
                // The last day comes from DaysInMonth: 2024 and month 2 give "2024-02-29". The
                // query appends 23:59:59 to it so timed records on that day fall inside BETWEEN.
                string to = $"{year}-{month:D2}-{DateTime.DaysInMonth(year, month):D2}";
                string nc = _language == 0 ? "full_name_ar" : "full_name_en";
                string tn = _language == 0 ? "aname" : "ename";

                // A non-string selected value is treated the same as no selection, an empty id
                // handed to SubsidiaryFilter.Where.
                string subId = cmbSubsidiary.SelectedValue as string ?? "";

                string where = $"WHERE st.target_year={year} AND st.target_month={month} AND st.is_deleted=0";
                // Single quotes in the rep code are doubled so the value stays inside the N''
                // literal.
                if (!string.IsNullOrEmpty(filterRep))
                    where += $" AND st.rep_id = N'{filterRep.Replace("'", "''")}'";
                where += Services.SubsidiaryFilter.Where(subId, _hasSub, "e");
                // Each target row gets its actual visits (non-deleted client_visits) and actual
                // new clients (rep_clients created) counted in the same month window by correlated
                // subqueries. Rows are sorted by the displayed rep name.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT st.rep_id, st.target_visits, st.target_new_clients, st.target_amount,
                           ISNULL(e.{nc},  e.full_name_en) AS rep_name,
                           ISNULL(tr.{tn}, '')             AS territory_name,
                           (SELECT COUNT(*) FROM client_visits cv
                            WHERE cv.rep_id = st.rep_id
                              AND cv.visit_date BETWEEN '{from}' AND '{to} 23:59:59'
                              AND cv.is_deleted=0) AS actual_visits,
                           (SELECT COUNT(*) FROM rep_clients rc
                            WHERE rc.rep_id = st.rep_id
                              AND rc.created_date BETWEEN '{from}' AND '{to} 23:59:59') AS actual_clients
                           {Services.SubsidiaryFilter.Select(_hasSub, tn)}
                    FROM sales_targets st
                    LEFT JOIN employees   e  ON st.rep_id       = e.emp_code
                    LEFT JOIN sales_reps  sr ON st.rep_id       = sr.emp_code
                    LEFT JOIN territories tr ON sr.territory_id = tr.code
                    {Services.SubsidiaryFilter.Join(_hasSub)}
                    {where}
                    ORDER BY rep_name");

                foreach (DataRow r in dt.Rows)
                {
                    _items.Add(new TargetVsActualItem
                    {
                        RepName = r["rep_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryName = r.Table.Columns.Contains("subsidiary_name")
                                                ? r["subsidiary_name"]?.ToString()?.Trim() ?? "" : "",
                        TerritoryName = r["territory_name"]?.ToString()?.Trim() ?? "",
                        TargetVisits = r["target_visits"] != DBNull.Value
                                                ? Convert.ToInt32(r["target_visits"]) : 0,
                        ActualVisits = Convert.ToInt32(r["actual_visits"]),
                        TargetClients = r["target_new_clients"] != DBNull.Value
                                                ? Convert.ToInt32(r["target_new_clients"]) : 0,
                        ActualClients = Convert.ToInt32(r["actual_clients"]),
                        TargetAmount = r["target_amount"] != DBNull.Value
                                                ? Convert.ToDecimal(r["target_amount"]) : 0
                    });
                }

                // The dashboard is computed from the freshly filled collection and must run after
                // the loop.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0
                    ? $"{_items.Count} مندوب" : $"{_items.Count} reps";
                UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Summary cards: the average visit and client rates are taken only over reps with a
        /// positive target for that measure. For example, visit rates 80 and 120 with targets, plus
        /// one rep whose target is 0, give an average of 100%. Math.Round with no mode rounds
        /// halves to even, so 82.5 shows as 82%.
        /// </summary>
        private void UpdateDashboard()
        {
            txtTotalReps.Text = _items.Count.ToString();

            var withVT = _items.Where(x => x.TargetVisits > 0).ToList();
            txtAvgVisitRate.Text = withVT.Count > 0
                ? $"{Math.Round(withVT.Average(x => x.VisitRate), 0)}%" : "0%";

            var withCT = _items.Where(x => x.TargetClients > 0).ToList();
            txtAvgClientRate.Text = withCT.Count > 0
                ? $"{Math.Round(withCT.Average(x => x.ClientRate), 0)}%" : "0%";

            // The comparison is >= 100, so a rep exactly on target counts as having exceeded it.
            txtExceeded.Text = _items.Count(x => x.OverallRate >= 100).ToString();
            // Reps with an overall rate of 0 are left out of this count. So 0 is not counted, 49.9
            // is counted, and 50 is not.
            txtBelow.Text = _items.Count(x => x.OverallRate < 50 && x.OverallRate > 0).ToString();
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var help = new Windows.TargetVsAchievementHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            // The help dialog is owned by the hosting window and shown modally, so the page waits
            // until it closes.
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing needs rows from a prior Generate. Otherwise only the status is set.
                if (_items.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                int year = int.TryParse(txtYear.Text, out var y) ? y : DateTime.Today.Year;
                int month = cmbMonth.SelectedValue is int mm ? mm : DateTime.Today.Month;

                // Year and month are read again from the filters rather than from the generated
                // data, so changing the filters after Generate changes the printed title but not
                // the rows. For example, March 2024 prints "title — 2024/03".
                App.rep_hed1 = $"{txtPageTitle.Text} — {year}/{month:D2}";
                App.rep_sub_hed1 = $"{lblAvgVisitRate.Text}: {txtAvgVisitRate.Text} | " +
                                         $"{lblExceeded.Text}: {txtExceeded.Text} | {lblBelow.Text}: {txtBelow.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // The shared App print settings may still hold values from another report. They
                // are reset here before the nine columns used by this report are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++)
                {
                    App.ssrep_cols_w[i] = 0;
                    App.ssrep_cols_h[i] = -30;
                    App.srep_cols[i] = "";
                }
                for (int i = 0; i <= 2; i++)
                {
                    App.rep_cols_l[i] = 0;
                    App.rep_cols_wl[i] = 0;
                    App.rep_cols_l2[i] = 0;
                    App.rep_cols_wl2[i] = 0;
                }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++)
                {
                    App.rep_cols_h[i] = -10;
                    App.rep_cols_w[i] = 0;
                }
                App.doc_orin = "1";
                // Print widths for columns 1 to 9 follow the order assigned to rep_cols below. The
                // subsidiary, difference and amount-target grid columns are not printed.
                App.rep_cols_w[1] = 5.50;
                App.rep_cols_w[2] = 4;
                App.rep_cols_w[3] = 1.5;
                App.rep_cols_w[4] = 1.5;
                App.rep_cols_w[5] = 1.5;
                App.rep_cols_w[6] = 1.5;
                App.rep_cols_w[7] = 1.5;
                App.rep_cols_w[8] = 1.5;
                App.rep_cols_w[9] = 1.5;

                // Print headers are copied from the grid headers, which ApplyLanguage set, so the
                // printout follows the page language.
                App.rep_cols[1] = colRepName.Header?.ToString() ?? "";
                App.rep_cols[2] = colTerritory.Header?.ToString() ?? "";
                App.rep_cols[3] = colTargetVisits.Header?.ToString() ?? "";
                App.rep_cols[4] = colActualVisits.Header?.ToString() ?? "";
                App.rep_cols[5] = colVisitRate.Header?.ToString() ?? "";
                App.rep_cols[6] = colTargetClients.Header?.ToString() ?? "";
                App.rep_cols[7] = colActualClients.Header?.ToString() ?? "";
                App.rep_cols[8] = colClientRate.Header?.ToString() ?? "";
                App.rep_cols[9] = colOverall.Header?.ToString() ?? "";

                // Every print array has one slot more than the item count. The loop below fills
                // only indices 0 to Count-1, and the data columns past 9 stay null.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n];
                App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n];
                App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n];
                App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n];
                App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n];
                App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n];
                App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n];
                App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
                App.datasignature9 = new string[n]; App.datasignature10 = new string[n];
                App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n];
                App.datalast3 = new string[n]; App.datalast4 = new string[n];
                App.datalast5 = new string[n]; App.datalast6 = new string[n];
                App.datalast7 = new string[n]; App.datalast8 = new string[n];
                App.datalast9 = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                // Per-row colour arrays are allocated at the same size but left at their default
                // value.
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];

                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].RepName;
                    App.data2[i] = _items[i].TerritoryName;
                    App.data3[i] = _items[i].TargetVisits.ToString();
                    App.data4[i] = _items[i].ActualVisits.ToString();
                    App.data5[i] = _items[i].VisitRateDisplay;
                    App.data6[i] = _items[i].TargetClients.ToString();
                    App.data7[i] = _items[i].ActualClients.ToString();
                    App.data8[i] = _items[i].ClientRateDisplay;
                    App.data9[i] = _items[i].OverallDisplay;
                }

                // The preview is modal, and it reads the App fields set above while it is open.
                App.ReportName = txtPageTitle.Text;
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Minimize only collapses this control. It stays in memory and keeps its generated data.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop host window, the host closes the page. Otherwise the page
            // detaches itself by clearing its ContentControl parent.
            var dw = Window.GetWindow(this) as desktop;
            if (dw != null) dw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator below are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator takes one of two fixed colours, chosen by ok.
            statusIndicator.Fill =
                new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter
                        .ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// This is the theme entry point of IThemeable. It replaces brush entries in this control's
        /// own resource dictionary under fixed keys, then refreshes the grid items so the rows are
        /// regenerated with the current brushes.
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
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Parses a hex colour string into a new brush. ConvertFromString throws on a string it
        /// cannot parse.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Language 0 sets right-to-left flow and Arabic texts; every other value gets
        /// left-to-right and English. The column headers set here are also the print headers in
        /// BtnPrint_Click.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "الأهداف مقابل الإنجاز";
                txtPageSubtitle.Text = "مقارنة الأهداف الشهرية بالإنجاز الفعلي لكل مندوب";
                lblGridTitle.Text = "الأهداف مقابل الإنجاز";
                txtStatus.Text = "جاهز";
                lblYear.Text = "📅 السنة:";
                lblMonth.Text = "📅 الشهر:";
                lblFilterRep.Text = "👤 المندوب:";
                txtGenerateBtn.Text = "إنشاء";
                lblTotalReps.Text = "مندوبين";
                lblAvgVisitRate.Text = "% إنجاز الزيارات";
                lblAvgClientRate.Text = "% إنجاز العملاء";
                lblExceeded.Text = "تجاوزوا الهدف";
                lblBelow.Text = "أقل من 50%";
                colRepName.Header = "المندوب"; colSubsidiary.Header = "الشركة";
                colTerritory.Header = "المنطقة"; colTargetVisits.Header = "هدف الزيارات";
                colActualVisits.Header = "الفعلي"; colVisitDiff.Header = "الفرق";
                colVisitRate.Header = "% الزيارات"; colTargetClients.Header = "هدف العملاء";
                colActualClients.Header = "الفعلي"; colClientRate.Header = "% العملاء";
                colTargetAmount.Header = "هدف المبلغ"; colOverall.Header = "الإنجاز الكلي";
                txtHint.Text = "💡 الفرق = الفعلي - الهدف | موجب = تجاوز ✅ | سالب = نقص ⚠️ | الإنجاز الكلي = متوسط النسب";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Target vs Achievement";
                txtPageSubtitle.Text = "Compare monthly targets with actual achievement per rep";
                lblGridTitle.Text = "Target vs Achievement";
                txtStatus.Text = "Ready";
                lblYear.Text = "📅 Year:";
                lblMonth.Text = "📅 Month:";
                lblFilterRep.Text = "👤 Rep:";
                txtGenerateBtn.Text = "Generate";
                lblTotalReps.Text = "Reps";
                lblAvgVisitRate.Text = "Visit Achievement %";
                lblAvgClientRate.Text = "Client Achievement %";
                lblExceeded.Text = "Exceeded Target";
                lblBelow.Text = "Below 50%";
                colRepName.Header = "Rep"; colSubsidiary.Header = "Company";
                colTerritory.Header = "Territory"; colTargetVisits.Header = "Visit Target";
                colActualVisits.Header = "Actual"; colVisitDiff.Header = "Diff";
                colVisitRate.Header = "Visit %"; colTargetClients.Header = "Client Target";
                colActualClients.Header = "Actual"; colClientRate.Header = "Client %";
                colTargetAmount.Header = "Amount Target"; colOverall.Header = "Overall";
                txtHint.Text = "💡 Diff = Actual - Target | Positive = exceeded ✅ | Negative = deficit ⚠️ | Overall = avg of rates";
            }
        }
    }
}

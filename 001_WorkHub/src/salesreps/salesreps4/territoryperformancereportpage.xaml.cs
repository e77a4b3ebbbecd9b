/*
 * Builds a per-territory activity report for a chosen date range and shows it in a grid with
 * summary totals, printing and theming. The constructor checks report permission, sets the default
 * range and the language, and binds the grid to the _items collection. GenerateReport runs one SQL
 * query, refills _items in place, and then calls UpdateDashboard to recompute the totals from
 * those same items. BtnPrint_Click reads _items and the dashboard texts, writes the column layout
 * and row data into static App report fields, and then opens a PrintPreviewWindow. The language is
 * read once at construction, while the theme can be reapplied at any time through IThemeable.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.salesreps.salesreps4
{
    public partial class TerritoryPerformanceReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects the Arabic, right-to-left texts and the aname column; any other value selects
        /// English and ename.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last theme applied, passed on to the help and print preview windows so they match this
        /// page.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Bound once as the grid's ItemsSource and only cleared and refilled afterwards, never
        /// replaced, so the binding keeps pointing at the live data.
        /// </summary>
        private ObservableCollection<TerritoryPerfItem> _items = new();

        public TerritoryPerformanceReportPage()
        {
            InitializeComponent();
            // If access is refused the constructor stops here, so no Loaded handler, default
            // dates, language, theme or grid binding is set up.
            if (!PermissionGate.RequireReportAccess(this, "salesreps", true)) return;
            // Button permissions are applied on Loaded, once the buttons exist in the visual tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "salesreps");
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Default range runs from the first day of the current month to today, in the same
            // yyyy-MM-dd form GenerateReport parses back.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // ApplyLanguage sets the grid column headers, which BtnPrint_Click later copies as the
            // printed column titles.
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        private void GenerateReport()
        {
            // Clearing first means a failed query leaves the grid empty or holding only the rows
            // added before the failure.
            _items.Clear();
            try
            {
                // An unparseable From date falls back to one month before today and an unparseable
                // To date to today; both are reformatted to yyyy-MM-dd before going into the query
                // text.
                string from = DateTime.TryParse(dpDateFrom.Text, out var d1) ? d1.ToString("yyyy-MM-dd") : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                string to = DateTime.TryParse(dpDateTo.Text, out var d2) ? d2.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                // For English the query still wraps ename in ISNULL with aname, so a territory
                // without an English name shows its Arabic one.
                string nameCol = _language == 0 ? "aname" : "ename";

                // Returns one row per active, non-deleted territory. Rep and client counts ignore
                // the dates; visit, completed, duration and task figures only count visits from
                // the start of From up to 23:59:59 on To, so the whole last day is included. The
                // average skips durations of zero or less and becomes 0 when none remain. Rows
                // come back sorted by visit count, highest first.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ISNULL(t.{nameCol}, t.aname) AS territory_name,
                           ISNULL(t.city, '')      AS city,
                           (SELECT COUNT(*) FROM sales_reps sr2
                            WHERE sr2.territory_id = t.code AND sr2.is_deleted=0) AS reps_count,
                           (SELECT COUNT(*) FROM rep_clients rc2
                            JOIN sales_reps sr3 ON rc2.rep_id = sr3.emp_code
                            WHERE sr3.territory_id = t.code AND rc2.is_deleted=0) AS clients_count,
                           (SELECT COUNT(*) FROM client_visits cv2
                            JOIN sales_reps sr4 ON cv2.rep_id = sr4.emp_code
                            WHERE sr4.territory_id = t.code
                              AND cv2.visit_date BETWEEN '{from}' AND '{to} 23:59:59'
                              AND cv2.is_deleted=0) AS visits_count,
                           (SELECT COUNT(*) FROM client_visits cv3
                            JOIN sales_reps sr5 ON cv3.rep_id = sr5.emp_code
                            WHERE sr5.territory_id = t.code
                              AND cv3.visit_date BETWEEN '{from}' AND '{to} 23:59:59'
                              AND cv3.visit_status='Completed' AND cv3.is_deleted=0) AS completed_count,
                           ISNULL((SELECT AVG(cv4.duration_minutes) FROM client_visits cv4
                            JOIN sales_reps sr6 ON cv4.rep_id = sr6.emp_code
                            WHERE sr6.territory_id = t.code
                              AND cv4.visit_date BETWEEN '{from}' AND '{to} 23:59:59'
                              AND cv4.duration_minutes>0 AND cv4.is_deleted=0), 0) AS avg_duration,
                           (SELECT COUNT(*) FROM visit_tasks vt2
                            JOIN client_visits cv5 ON vt2.visit_id = cv5.code
                            JOIN sales_reps sr7    ON cv5.rep_id   = sr7.emp_code
                            WHERE sr7.territory_id = t.code
                              AND cv5.visit_date BETWEEN '{from}' AND '{to} 23:59:59'
                              AND vt2.is_deleted=0 AND cv5.is_deleted=0) AS tasks_total,
                           (SELECT COUNT(*) FROM visit_tasks vt3
                            JOIN client_visits cv6 ON vt3.visit_id = cv6.code
                            JOIN sales_reps sr8    ON cv6.rep_id   = sr8.emp_code
                            WHERE sr8.territory_id = t.code
                              AND cv6.visit_date BETWEEN '{from}' AND '{to} 23:59:59'
                              AND vt3.task_status='Done' AND vt3.is_deleted=0 AND cv6.is_deleted=0) AS tasks_done
                    FROM territories t
                    WHERE t.is_deleted=0 AND t.is_active=1
                    ORDER BY visits_count DESC");

                // Missing names or cities become empty strings; every numeric column goes through
                // Convert.ToInt32, so a value that can't convert throws into the catch below.
                foreach (DataRow row in dt.Rows)
                    _items.Add(new TerritoryPerfItem {
                        TerritoryName  = row["territory_name"]?.ToString()?.Trim() ?? "",
                        City           = row["city"]?.ToString()?.Trim()           ?? "",
                        RepsCount      = Convert.ToInt32(row["reps_count"]),
                        ClientsCount   = Convert.ToInt32(row["clients_count"]),
                        VisitsCount    = Convert.ToInt32(row["visits_count"]),
                        CompletedCount = Convert.ToInt32(row["completed_count"]),
                        AvgDuration    = Convert.ToInt32(row["avg_duration"]),
                        TasksTotal     = Convert.ToInt32(row["tasks_total"]),
                        TasksDone      = Convert.ToInt32(row["tasks_done"])
                    });

                // Dashboard and record count are updated only after all rows are in, so the totals
                // cover the full result.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} منطقة" : $"{_items.Count} territories";
                UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateDashboard()
        {
            // All totals are summed from _items, not queried again, so they always match what the
            // grid shows.
            txtTotalTerritories.Text = _items.Count.ToString();
            txtTotalReps.Text        = _items.Sum(x => x.RepsCount).ToString();
            txtTotalClients.Text     = _items.Sum(x => x.ClientsCount).ToString();
            txtTotalVisits.Text      = _items.Sum(x => x.VisitsCount).ToString();
            // The query already orders by visits, so this normally picks the first row; on a tie
            // the stable sort keeps query order. The name is cut at 12 characters, so a
            // 15-character name shows its first 12 plus an ellipsis, and an empty list shows a
            // dash.
            var best = _items.OrderByDescending(x => x.VisitsCount).FirstOrDefault();
            txtBestTerritory.Text = best != null ? (best.TerritoryName.Length > 12 ? best.TerritoryName[..12] + "…" : best.TerritoryName) : "—";
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the current language and theme and is shown modally, owned by
            // the window hosting this page.
            var w = new TerritoryPerformanceHelpWindow(_language);
            w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With nothing generated yet, printing stops with a failure status and touches no
                // App fields.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subheading is built from the dashboard labels and values, so it reflects the
                // last UpdateDashboard call.
                App.rep_sub_hed1 = $"{lblTotalTerritories.Text}: {txtTotalTerritories.Text} | {lblTotalVisits.Text}: {txtTotalVisits.Text} | {lblBestTerritory.Text}: {txtBestTerritory.Text}";
                App.rep_sub_hed2 = dpDateFrom.Text + " → " + dpDateTo.Text;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // These App report fields are static, so each layout array is reset to a fixed
                // baseline before this report's own nine columns are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "1";
                // Column 1 (territory) gets 4 in rep_cols_w and columns 2 to 9 get 2 each.
                App.rep_cols_w[1] = 4; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;
                // Headers are copied from the grid, so the printout uses the current language; the
                // City and Tasks columns are not printed.
                App.rep_cols[1] = colTerritory.Header?.ToString() ?? "";
                App.rep_cols[2] = colReps.Header?.ToString() ?? "";
                App.rep_cols[3] = colClients.Header?.ToString() ?? "";
                App.rep_cols[4] = colVisits.Header?.ToString() ?? "";
                App.rep_cols[5] = colCompleted.Header?.ToString() ?? "";
                App.rep_cols[6] = colCompletionRate.Header?.ToString() ?? "";
                App.rep_cols[7] = colAvgDuration.Header?.ToString() ?? "";
                App.rep_cols[8] = colClientsPerRep.Header?.ToString() ?? "";
                App.rep_cols[9] = colVisitsPerRep.Header?.ToString() ?? "";
                // Every array is sized one larger than the item count; with 5 territories each
                // holds 6 entries, and only indices 0 to 4 of data1 to data9 are filled.
                int rows = _items.Count + 1;
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows];
                App.data4 = new string[rows]; App.data5 = new string[rows]; App.data6 = new string[rows];
                App.data7 = new string[rows]; App.data8 = new string[rows]; App.data9 = new string[rows];
                App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows]; App.data21 = new string[rows];
                App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows];
                App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows];
                App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows];
                App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows];
                App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows];
                App.datalast4 = new string[rows]; App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows];
                App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows]; App.data_Fore_color = new System.Drawing.Color[rows];
                for (int i = 0; i < _items.Count; i++)
                {
                    // Columns 6 to 9 take the item's display strings instead of raw numbers, so
                    // the printout shows them as the item formats them.
                    App.data1[i] = _items[i].TerritoryName;
                    App.data2[i] = _items[i].RepsCount.ToString();
                    App.data3[i] = _items[i].ClientsCount.ToString();
                    App.data4[i] = _items[i].VisitsCount.ToString();
                    App.data5[i] = _items[i].CompletedCount.ToString();
                    App.data6[i] = _items[i].CompletionDisplay;
                    App.data7[i] = _items[i].AvgDurationDisplay;
                    App.data8[i] = _items[i].ClientsPerRepDisplay;
                    App.data9[i] = _items[i].VisitsPerRepDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is shown modally with the current theme after all App fields above
                // are set.
                var pw = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Minimizing only collapses the control; the generated data and inputs stay in place.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // A desktop host window closes the page itself; otherwise a ContentControl parent just
            // drops it, and with neither nothing happens.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status text and indicator below are still updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator takes one of two fixed colors depending on ok.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored first so help and preview windows opened later use the same mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Swaps the brushes by key in this control's own Resources and sets the grid
                // background directly.
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // Redraws the grid's rows after the brushes have been swapped.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Parses a hex color string and returns a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Called only from the constructor, so a later change to App.Language does not
            // retranslate an open page.
            if (_language == 0)
            {
                // Arabic flips the whole control, grid included, to right-to-left; English sets it
                // back to left-to-right.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير أداء المناطق"; txtPageSubtitle.Text = "مقارنة أداء المناطق الجغرافية: مندوبين، عملاء، زيارات، إنجاز";
                lblGridTitle.Text = "أداء المناطق"; txtStatus.Text = "جاهز";
                lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "إنشاء";
                lblTotalTerritories.Text = "مناطق"; lblTotalReps.Text = "مندوبين"; lblTotalClients.Text = "عملاء";
                lblTotalVisits.Text = "زيارات"; lblBestTerritory.Text = "الأفضل أداءً";
                colTerritory.Header = "المنطقة"; colCity.Header = "المدينة"; colReps.Header = "المندوبين";
                colClients.Header = "العملاء"; colVisits.Header = "الزيارات"; colCompleted.Header = "مكتملة";
                colCompletionRate.Header = "% الإكمال"; colAvgDuration.Header = "متوسط المدة"; colTasksDone.Header = "المهام";
                colClientsPerRep.Header = "عملاء/مندوب"; colVisitsPerRep.Header = "زيارات/مندوب";
                txtHint.Text = "💡 مرتب حسب عدد الزيارات تنازلياً | عملاء/مندوب وزيارات/مندوب = معدل الإنتاجية";
            }
            else
            {
                // English branch sets the same labels, headers and hint as the Arabic one, so both
                // languages fill every text the page uses.
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Territory Performance"; txtPageSubtitle.Text = "Compare territory performance: reps, clients, visits, achievement";
                lblGridTitle.Text = "Territory Performance"; txtStatus.Text = "Ready";
                lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:"; txtGenerateBtn.Text = "Generate";
                lblTotalTerritories.Text = "Territories"; lblTotalReps.Text = "Reps"; lblTotalClients.Text = "Clients";
                lblTotalVisits.Text = "Visits"; lblBestTerritory.Text = "Top Performer";
                colTerritory.Header = "Territory"; colCity.Header = "City"; colReps.Header = "Reps";
                colClients.Header = "Clients"; colVisits.Header = "Visits"; colCompleted.Header = "Completed";
                colCompletionRate.Header = "Completion %"; colAvgDuration.Header = "Avg Duration"; colTasksDone.Header = "Tasks";
                colClientsPerRep.Header = "Clients/Rep"; colVisitsPerRep.Header = "Visits/Rep";
                txtHint.Text = "💡 Sorted by visits desc | Clients/Rep and Visits/Rep = productivity rate";
            }
        }
    }
}

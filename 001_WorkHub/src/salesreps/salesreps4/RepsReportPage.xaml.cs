/*
 * Builds a sales-rep performance report page. Date-range, territory, rep-type and company filters
 * are turned into one SQL query that returns a single row per rep, with counts of clients, visits,
 * tasks, targets and evaluation scores. The rows fill an observable collection bound to the grid,
 * and a summary dashboard is recomputed from that collection. Printing copies the same rows and
 * the localized column headers into shared App-level arrays before a print preview window opens.
 * Language and theme are applied once at construction, and the theme can be reapplied later
 * through IThemeable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Windows;

namespace Work_Hub.salesreps.salesreps4
{
    public partial class RepsReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects the Arabic text and right-to-left layout; any other value gives English. The
        /// same value also picks the Arabic or English name columns in the SQL.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Holds the flag returned by SubsidiaryFilter.Load. It is later passed to the filter's
        /// Select, Join and Where fragments so all three agree on whether subsidiary columns exist.
        /// </summary>
        private bool _hasSub;
        /// <summary>
        /// Bound once as the grid's ItemsSource in the constructor. GenerateReport clears and
        /// refills this same instance and never replaces it, so the binding stays valid.
        /// </summary>
        private ObservableCollection<RepReportItem> _items = new();

        public RepsReportPage()
        {
            InitializeComponent();
            // When the access check fails, the constructor stops here. The combos stay unloaded,
            // the text stays unlocalized and the grid stays unbound.
            if (!Services.PermissionGate.RequireReportAccess(this, "salesreps", true)) return;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "salesreps");
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // The default range runs from the first day of the current month to today. Both dates
            // are written as yyyy-MM-dd text, which GenerateReport parses back.
            RepReportItem.SetLanguage(_language); dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd"); dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // The combos and subsidiary list are filled before ApplyLanguage runs. The subsidiary
            // label text is set inside LoadSubsidiaries itself, so it does not rely on
            // ApplyLanguage.
            LoadCombos(); LoadSubsidiaries(); ApplyLanguage(); ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
        }

        // ─── Subsidiary scoping ───
        private void LoadSubsidiaries()
        {
            // hasT decides whether the company filter and column are shown. hasSub is kept for
            // building the query.
            var (subs, hasT, hasSub) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = hasSub;
            cmbSubsidiary.ItemsSource = subs;
            cmbSubsidiary.DisplayMemberPath = "Name"; cmbSubsidiary.SelectedValuePath = "Id";
            // Index 0 is whatever SubsidiaryFilter.Load puts first. GenerateReport reads its Id as
            // a string and falls back to "" when it is not one.
            cmbSubsidiary.SelectedIndex = 0;
            var vis = hasT ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis; cmbSubsidiary.Visibility = vis;
            // Guarded because the column field may be null, while the label and combo are used
            // without a check.
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void LoadCombos()
        {
            try
            {
                // The first entry has an empty key. GenerateReport treats an empty territory as no
                // territory condition, so it acts as "All".
                var items = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— الكل —" : "— All —") };
                string tn = _language == 0 ? "aname" : "ename";
                // Only active, undeleted territories are listed, sorted by the name in the current
                // language. The territory code is used as the key.
                var dtT = DatabaseHelper.ExecuteQuery($"SELECT code, {tn} AS tname FROM territories WHERE is_active=1 AND is_deleted=0 ORDER BY {tn}");
                foreach (DataRow r in dtT.Rows) items.Add(new(r["code"]?.ToString()?.Trim() ?? "", r["tname"]?.ToString()?.Trim() ?? ""));
                cmbTerritory.ItemsSource = items; cmbTerritory.DisplayMemberPath = "Value"; cmbTerritory.SelectedValuePath = "Key"; cmbTerritory.SelectedIndex = 0;
            }
            catch { }
            // The key "All" is the sentinel GenerateReport checks to skip the rep_type condition.
            // The other keys are compared directly against sr.rep_type.
            var types = new List<KeyValuePair<string, string>> {
                new("All", _language == 0 ? "— الكل —" : "— All —"), new("Field", _language == 0 ? "🚗 ميداني" : "🚗 Field"),
                new("Telesales", _language == 0 ? "📞 هاتفي" : "📞 Telesales"), new("Hybrid", _language == 0 ? "🔄 مختلط" : "🔄 Hybrid") };
            cmbRepType.ItemsSource = types; cmbRepType.DisplayMemberPath = "Value"; cmbRepType.SelectedValuePath = "Key"; cmbRepType.SelectedIndex = 0;
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        private void GenerateReport()
        {
            // The grid is emptied before the query runs. If the query throws, the page shows the
            // error with no rows (or only the rows added before the failure) and the dashboard
            // keeps its previous figures.
            _items.Clear();
            try
            {
                // An unparseable start date falls back to one month before today. This differs
                // from the first-of-month default the constructor writes.
                string df = DateTime.TryParse(dpDateFrom.Text, out var d1) ? d1.ToString("yyyy-MM-dd") : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                string dt = DateTime.TryParse(dpDateTo.Text, out var d2) ? d2.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                string terr = cmbTerritory.SelectedValue?.ToString()?.Trim() ?? "";
                string typ = cmbRepType.SelectedValue?.ToString() ?? "All";
                // The target and evaluation lookups use only the year and month of the start date.
                // A range that starts in March and ends in May compares visits from all three
                // months against March's target.
                int yr = DateTime.TryParse(df, out var dfx) ? dfx.Year : DateTime.Today.Year;
                int mo = DateTime.TryParse(df, out var dfx2) ? dfx2.Month : DateTime.Today.Month;

                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string tnCol = _language == 0 ? "aname" : "ename";
                string subId = cmbSubsidiary.SelectedValue as string ?? "";
                string w = "WHERE sr.is_deleted=0";
                // Single quotes are doubled before the value is embedded in the N'' literal.
                if (!string.IsNullOrEmpty(terr)) w += $" AND sr.territory_id = N'{terr.Replace("'", "''")}'";
                if (typ != "All") w += $" AND sr.rep_type = N'{typ.Replace("'", "''")}'";
                // The subsidiary condition is appended with the alias "e", matching the employees
                // join below.
                w += Services.SubsidiaryFilter.Where(subId, _hasSub, "e");

                // Each sub-select is correlated on sr.emp_code, so every rep gets one row even
                // with zero visits. The visit range ends at 23:59:59 of the end date, so the whole
                // last day counts. Only durations above zero are averaged, and ISNULL turns a rep
                // with no such visits, no target or no evaluation into 0. eval_total adds six
                // score columns from one evaluation row. Rows come busiest first, with ties broken
                // by name.
                string sql = $@"
                    SELECT sr.emp_code, sr.rep_type,
                           ISNULL(e.{nameCol}, e.full_name_en) AS rep_name,
                           ISNULL(tr.{tnCol}, '')            AS territory_name
                           {Services.SubsidiaryFilter.Select(_hasSub, tnCol)},
                           (SELECT COUNT(*) FROM rep_clients rc
                            WHERE rc.rep_id = sr.emp_code AND rc.is_deleted=0) AS clients_count,
                           (SELECT COUNT(*) FROM client_visits cv
                            WHERE cv.rep_id = sr.emp_code
                              AND cv.visit_date BETWEEN '{df}' AND '{dt} 23:59:59'
                              AND cv.is_deleted=0) AS visits_count,
                           (SELECT COUNT(*) FROM client_visits cv
                            WHERE cv.rep_id = sr.emp_code
                              AND cv.visit_date BETWEEN '{df}' AND '{dt} 23:59:59'
                              AND cv.visit_status='Completed' AND cv.is_deleted=0) AS completed_visits,
                           ISNULL((SELECT AVG(cv.duration_minutes) FROM client_visits cv
                            WHERE cv.rep_id = sr.emp_code
                              AND cv.visit_date BETWEEN '{df}' AND '{dt} 23:59:59'
                              AND cv.duration_minutes>0 AND cv.is_deleted=0), 0) AS avg_duration,
                           (SELECT COUNT(*) FROM visit_tasks vt
                            JOIN client_visits cv ON vt.visit_id = cv.code
                            WHERE cv.rep_id = sr.emp_code
                              AND cv.visit_date BETWEEN '{df}' AND '{dt} 23:59:59'
                              AND vt.is_deleted=0 AND cv.is_deleted=0) AS tasks_total,
                           (SELECT COUNT(*) FROM visit_tasks vt
                            JOIN client_visits cv ON vt.visit_id = cv.code
                            WHERE cv.rep_id = sr.emp_code
                              AND cv.visit_date BETWEEN '{df}' AND '{dt} 23:59:59'
                              AND vt.task_status='Done' AND vt.is_deleted=0 AND cv.is_deleted=0) AS tasks_done,
                           ISNULL((SELECT TOP 1 st.target_visits FROM sales_targets st
                            WHERE st.rep_id = sr.emp_code
                              AND st.target_year={yr} AND st.target_month={mo}
                              AND st.is_deleted=0), 0) AS target_visits,
                           ISNULL((SELECT TOP 1
                                (re.commitment+re.visit_score+re.achievement_score+re.communication+re.appearance+re.knowledge)
                            FROM rep_evaluations re
                            WHERE re.rep_id = sr.emp_code
                              AND re.eval_year={yr} AND re.eval_month={mo}
                              AND re.is_deleted=0), 0) AS eval_total
                    FROM sales_reps sr
                    LEFT JOIN employees   e  ON sr.emp_code    = e.emp_code
                    LEFT JOIN territories tr ON sr.territory_id = tr.code
                    {Services.SubsidiaryFilter.Join(_hasSub)}
                    {w}
                    ORDER BY visits_count DESC, rep_name";

                // The name dt2 avoids a clash with the dt string that holds the end date.
                var dt2 = DatabaseHelper.ExecuteQuery(sql);
                // Every numeric column is either a COUNT or wrapped in ISNULL, so Convert.ToInt32
                // always receives a value. The subsidiary columns are read only when the Select
                // fragment actually added them.
                foreach (DataRow r in dt2.Rows)
                    _items.Add(new RepReportItem
                    {
                        EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "",
                        RepName = r["rep_name"]?.ToString()?.Trim() ?? "",
                        TerritoryName = r["territory_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryId = r.Table.Columns.Contains("subsidiary_id")
                                            ? r["subsidiary_id"]?.ToString()   ?? "" : "",
                        SubsidiaryName = r.Table.Columns.Contains("subsidiary_name")
                                            ? r["subsidiary_name"]?.ToString() ?? "" : "",
                        RepType = r["rep_type"]?.ToString()?.Trim() ?? "",
                        ClientsCount = Convert.ToInt32(r["clients_count"]),
                        VisitsCount = Convert.ToInt32(r["visits_count"]),
                        CompletedVisits = Convert.ToInt32(r["completed_visits"]),
                        AvgDuration = Convert.ToInt32(r["avg_duration"]),
                        TasksTotal = Convert.ToInt32(r["tasks_total"]),
                        TasksDone = Convert.ToInt32(r["tasks_done"]),
                        TargetVisits = Convert.ToInt32(r["target_visits"]),
                        EvalTotal = Convert.ToInt32(r["eval_total"])
                    });

                // The dashboard is computed from _items, so it runs after the collection is
                // filled.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مندوب" : $"{_items.Count} reps";
                UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Totals cover every rep. The three averages skip reps whose value is zero. Example:
        /// average durations of 20, 0 and 40 give 30, not 20. A rep with no target likewise does
        /// not pull down the achievement average.
        /// </summary>
        private void UpdateDashboard()
        {
            txtTotalReps.Text = _items.Count.ToString();
            txtTotalClients.Text = _items.Sum(x => x.ClientsCount).ToString();
            txtTotalVisits.Text = _items.Sum(x => x.VisitsCount).ToString();
            var withDur = _items.Where(x => x.AvgDuration > 0).ToList();
            var withTgt = _items.Where(x => x.TargetVisits > 0).ToList();
            var withEval = _items.Where(x => x.EvalTotal > 0).ToList();
            txtAvgDuration.Text = withDur.Count > 0 ? Math.Round(withDur.Average(x => x.AvgDuration), 0).ToString() : "0";
            txtAvgAchieve.Text = withTgt.Count > 0 ? $"{Math.Round(withTgt.Average(x => x.AchieveRate), 0)}%" : "0%";
            // The "/60" suffix is display text only. The average is taken over the raw sum of the
            // six evaluation scores.
            txtAvgEval.Text = withEval.Count > 0 ? $"{Math.Round(withEval.Average(x => (decimal)x.EvalTotal), 0)}/60" : "0";
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var wh = new RepsReportHelpWindow(_language);
            // The help window takes the page's current theme and is owned by the page's window, so
            // the modal dialog stays over it.
            wh.ApplyTheme(_isDarkMode); wh.Owner = Window.GetWindow(this); wh.ShowDialog();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing with no rows stops here with a red status instead of opening an empty
                // preview.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblTotalReps.Text}: {txtTotalReps.Text} | {lblTotalVisits.Text}: {txtTotalVisits.Text} | {lblAvgAchieve.Text}: {txtAvgAchieve.Text}";
                App.rep_sub_hed2 = dpDateFrom.Text + " → " + dpDateTo.Text; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // The App-level report fields are shared by every report that prints. They are all
                // reset here so widths, heights and headers left behind by an earlier report do
                // not leak into this one.
                for (int k = 1; k <= 9; k++) App.rep_cols_w[k] = 0;
                for (int k = 0; k <= 20; k++) { App.ssrep_cols_w[k] = 0; App.ssrep_cols_h[k] = -30; App.srep_cols[k] = ""; }
                for (int k = 0; k <= 2; k++) { App.rep_cols_l[k] = 0; App.rep_cols_wl[k] = 0; App.rep_cols_l2[k] = 0; App.rep_cols_wl2[k] = 0; }
                for (int k = 1; k <= 9; k++) App.rep_cols_h[k] = 0;
                // Slots 10 to 26 get zero width, so only the nine columns assigned below carry
                // width.
                for (int k = 10; k <= 26; k++) { App.rep_cols_h[k] = -10; App.rep_cols_w[k] = 0; }
                App.doc_orin = "1";
                // The widths are relative: code 2, name 6, territory 3, and 1.5 for each of the
                // six numeric columns, 18 units in total.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 1.5; App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 1.5; App.rep_cols_w[8] = 1.5; App.rep_cols_w[9] = 1.5;
                // The printed headers are read from the grid columns, so they follow whatever
                // language ApplyLanguage set. The subsidiary, type and tasks columns are not
                // printed.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colRepName.Header?.ToString() ?? ""; App.rep_cols[3] = colTerritory.Header?.ToString() ?? "";
                App.rep_cols[4] = colClients.Header?.ToString() ?? ""; App.rep_cols[5] = colVisits.Header?.ToString() ?? ""; App.rep_cols[6] = colCompleted.Header?.ToString() ?? "";
                App.rep_cols[7] = colAvgDur.Header?.ToString() ?? ""; App.rep_cols[8] = colVisitRate.Header?.ToString() ?? ""; App.rep_cols[9] = colEvalGrade.Header?.ToString() ?? "";
                // Every array gets one slot more than there are reps. Only indices 0 to Count-1
                // are filled, and the last slot stays null.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n];
                App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n];
                App.data20 = new string[n]; App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n];
                App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n];
                App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                // The three display strings come from RepReportItem, so the printed values match
                // what the grid's display properties produce.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].EmpCode;
                    App.data2[i] = _items[i].RepName;
                    App.data3[i] = _items[i].TerritoryName;
                    App.data4[i] = _items[i].ClientsCount.ToString();
                    App.data5[i] = _items[i].VisitsCount.ToString();
                    App.data6[i] = _items[i].CompletedVisits.ToString();
                    App.data7[i] = _items[i].AvgDurationDisplay;
                    App.data8[i] = _items[i].AchieveDisplay;
                    App.data9[i] = _items[i].EvalDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is modal, so the App fields written above stay unchanged while it is
                // open.
                var w = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); w.ApplyTheme(_isDarkMode); w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Minimize only hides the control. Its state and loaded rows stay in place, so showing it
        /// again restores the same report.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, the page asks that window to close the current page.
            // Otherwise it removes itself by clearing its parent ContentControl.
            if (Window.GetWindow(this) is desktop td) td.CloseCurrentPage();
            else if (Parent is ContentControl ct) ct.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast errors are swallowed so the inline status text and indicator are still
            // updated.
            try { Toast.Status(this, msg, ok); } catch { }
            // The indicator turns green for success and red for failure.
            txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// The brushes are written into this control's own Resources under fixed keys, so only this
        /// page changes. _isDarkMode is updated so the help and preview windows opened later use
        /// the same theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // Forces the grid to regenerate its rows so they pick up the replaced brushes.
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Each call parses the hex string and returns a new brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction along with every label, hint and column header. The headers set
        /// here are the ones the print routine copies.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير المندوبين"; txtPageSubtitle.Text = "ملخص شامل لأداء المندوبين: زيارات، عملاء، إنجاز، تقييم";
                lblGridTitle.Text = "تقرير المندوبين"; txtStatus.Text = "جاهز";
                lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:"; lblTerritory.Text = "🗺️ المنطقة:"; lblRepType.Text = "🏷️ النوع:";
                txtGenerateBtn.Text = "إنشاء"; lblTotalReps.Text = "إجمالي المندوبين"; lblTotalClients.Text = "إجمالي العملاء"; lblTotalVisits.Text = "إجمالي الزيارات";
                lblAvgDuration.Text = "متوسط المدة (د)"; lblAvgAchieve.Text = "متوسط الإنجاز"; lblAvgEval.Text = "متوسط التقييم";
                colEmpCode.Header = "الكود"; colRepName.Header = "المندوب"; colTerritory.Header = "المنطقة"; colSubsidiary.Header = "الشركة"; colRepType.Header = "النوع";
                colClients.Header = "العملاء"; colVisits.Header = "الزيارات"; colCompleted.Header = "مكتملة";
                colAvgDur.Header = "متوسط المدة"; colTasksDone.Header = "المهام"; colVisitRate.Header = "% الإنجاز"; colEvalGrade.Header = "التقييم";
                txtHint.Text = "💡 تقرير شامل يجمع بيانات الزيارات والعملاء والأهداف والتقييم لكل مندوب";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Reps Report"; txtPageSubtitle.Text = "Comprehensive rep performance: visits, clients, targets, evaluation";
                lblGridTitle.Text = "Reps Report"; txtStatus.Text = "Ready";
                lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:"; lblTerritory.Text = "🗺️ Territory:"; lblRepType.Text = "🏷️ Type:";
                txtGenerateBtn.Text = "Generate"; lblTotalReps.Text = "Total Reps"; lblTotalClients.Text = "Total Clients"; lblTotalVisits.Text = "Total Visits";
                lblAvgDuration.Text = "Avg Duration (m)"; lblAvgAchieve.Text = "Avg Achievement"; lblAvgEval.Text = "Avg Evaluation";
                colEmpCode.Header = "Code"; colRepName.Header = "Rep"; colTerritory.Header = "Territory"; colSubsidiary.Header = "Company"; colRepType.Header = "Type";
                colClients.Header = "Clients"; colVisits.Header = "Visits"; colCompleted.Header = "Completed";
                colAvgDur.Header = "Avg Dur"; colTasksDone.Header = "Tasks"; colVisitRate.Header = "Achieve %"; colEvalGrade.Header = "Evaluation";
                txtHint.Text = "💡 Comprehensive report combining visits, clients, targets & evaluation per rep";
            }
        }
    }
}

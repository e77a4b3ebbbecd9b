/*
 * Builds a per-client report of how long sales-rep visits lasted within a date range, optionally
 * narrowed to one rep and one company. The constructor checks report access, reads the language
 * and theme from App, fills both filter combos and binds the grid to one observable list.
 * Generating clears that list, runs a single grouped SQL query whose name columns follow the
 * language, refills the list and recomputes the summary tiles from it. Printing copies that list
 * and the grid headers into static App fields and then opens the preview window, so it only has
 * data after a report has been generated.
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
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.salesreps.salesreps4
{
    public partial class VisitDurationReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text, right-to-left flow and the *_ar / aname columns; any other value
        /// selects English text and the *_en / ename columns.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound once to dgData in the constructor. GenerateReport clears and refills this same
        /// instance rather than replacing it, so the binding stays live. UpdateDashboard and
        /// BtnPrint_Click both read from it.
        /// </summary>
        private ObservableCollection<DurationReportItem> _items = new ObservableCollection<DurationReportItem>();
        /// <summary>
        /// Set by LoadSubsidiaries and passed to SubsidiaryFilter.Where each time the report query
        /// is built.
        /// </summary>
        private bool _hasSub;

        public VisitDurationReportPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns here, so the combos stay empty, the
            // texts stay untranslated and the grid is never bound.
            if (!Services.PermissionGate.RequireReportAccess(this, "salesreps", true)) return;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "salesreps");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Set on the item type before GenerateReport creates any DurationReportItem.
            DurationReportItem.SetLanguage(_language);

            // The default range runs from the first day of the current month to today. On the
            // 17th, for example, it covers the 1st through the 17th.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text   = DateTime.Today.ToString("yyyy-MM-dd");

            LoadCombos();
            LoadSubsidiaries();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
        }

        // ══════════════════════════════════════════════════════
        // FILTER COMBOS
        // ══════════════════════════════════════════════════════

        private void LoadSubsidiaries()
        {
            // The tuple gives the company list, whether the filter is shown, and whether
            // subsidiary filtering applies to the query.
            var (list, show, hasSub) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = hasSub;
            cmbSubsidiary.ItemsSource       = list;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            // Index 0 is selected even when the filter is collapsed, because GenerateReport still
            // reads SelectedValue from this combo.
            cmbSubsidiary.SelectedIndex     = 0;
            var vis = show ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility  = vis;
            cmbSubsidiary.Visibility        = vis;
            // This label is translated here rather than in ApplyLanguage.
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void LoadCombos()
        {
            // Any exception is swallowed, which leaves the rep combo without items; GenerateReport
            // then reads an empty rep code and applies no rep filter.
            try {
                // Only one of two fixed column names is spliced into the SQL. ISNULL falls back to
                // the English name when the chosen column is NULL.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var repsDt = DatabaseHelper.ExecuteQuery($@"
                    SELECT sr.emp_code, ISNULL(e.{nameCol}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_deleted=0
                    ORDER BY sr.emp_code");

                // The first entry has an empty key meaning all reps. GenerateReport adds a rep
                // condition only when the selected key is non-empty.
                var items = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —")
                };
                foreach (DataRow r in repsDt.Rows) {
                    // A NULL or missing code becomes an empty string, and entries are shown as
                    // "code - name".
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    items.Add(new KeyValuePair<string, string>(code, code + " - " + r["ename"]?.ToString()?.Trim()));
                }
                cmbFilterRep.ItemsSource       = items;
                cmbFilterRep.DisplayMemberPath = "Value";
                cmbFilterRep.SelectedValuePath = "Key";
                cmbFilterRep.SelectedIndex     = 0;
            } catch { }
        }

        // ══════════════════════════════════════════════════════
        // EVENTS
        // ══════════════════════════════════════════════════════

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        private void GenerateReport()
        {
            // The list is cleared before the try block. If the query fails, the grid is empty but
            // the tiles keep their old values, because UpdateDashboard runs only on success.
            _items.Clear();
            try {
                // A From date that fails to parse falls back to one month before today, and a To
                // date that fails to parse falls back to today. Both dates are normalised to
                // yyyy-MM-dd before they are placed in the SQL.
                string t1 = DateTime.TryParse(dpDateFrom.Text, out DateTime df) ? df.ToString("yyyy-MM-dd")
                                                                                : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                string t2 = DateTime.TryParse(dpDateTo.Text,   out DateTime dt) ? dt.ToString("yyyy-MM-dd")
                                                                                : DateTime.Today.ToString("yyyy-MM-dd");
                string sRep = (cmbFilterRep.SelectedValue as string)?.Trim() ?? "";
                // This is empty when nothing is selected or the selected value is not a string.
                string sSub = cmbSubsidiary.SelectedValue as string ?? "";
                string cName = _language == 0 ? "client_name_ar" : "client_name_en";
                string rName = _language == 0 ? "full_name_ar" : "full_name_en";
                string tName = _language == 0 ? "aname" : "ename";

                // Appending 23:59:59 to the upper bound keeps visits made later on the To day; a
                // visit at 14:00 on that day still matches. Zero-minute and deleted visits are
                // excluded, so they never pull down the averages or the minimums.
                string where =
                    $"WHERE cv.visit_date BETWEEN '{t1}' AND '{t2} 23:59:59' " +
                    $"AND cv.duration_minutes>0 AND cv.is_deleted=0";
                // Single quotes in the rep code are doubled before it is placed inside the N''
                // literal.
                if (!string.IsNullOrEmpty(sRep))
                    where += " AND cv.rep_id = N'" + sRep.Replace("'", "''") + "'";
                where += Services.SubsidiaryFilter.Where(sSub, _hasSub, "e");

                // Rows are grouped by client together with the rep name and territory name, so a
                // client visited by two reps appears as two rows. The inner join drops visits with
                // no matching client. The left joins keep visits whose rep has no employee,
                // sales_reps or territory row; the territory name then becomes ''. The subsidiary
                // condition uses the employees alias "e".
                var dt1 = DatabaseHelper.ExecuteQuery($@"
                    SELECT rc.code AS client_code,
                           ISNULL(rc.{cName}, rc.client_name_ar) AS client_name,
                           rc.priority,
                           ISNULL(e.{rName},  e.full_name_en) AS rep_name,
                           ISNULL(tr.{tName}, '')             AS territory_name,
                           COUNT(cv.Id)              AS visits_count,
                           SUM(cv.duration_minutes)  AS total_minutes,
                           AVG(cv.duration_minutes)  AS avg_minutes,
                           MAX(cv.duration_minutes)  AS max_minutes,
                           MIN(cv.duration_minutes)  AS min_minutes,
                           MAX(cv.visit_date)         AS last_visit
                    FROM client_visits cv
                    JOIN  rep_clients  rc ON cv.client_id    = rc.code
                    LEFT JOIN employees   e  ON cv.rep_id       = e.emp_code
                    LEFT JOIN sales_reps  sr ON cv.rep_id       = sr.emp_code
                    LEFT JOIN territories tr ON sr.territory_id = tr.code
                    {where}
                    GROUP BY rc.code, rc.{cName}, rc.client_name_ar, rc.priority,
                             e.{rName}, e.full_name_en, tr.{tName}
                    ORDER BY avg_minutes DESC");

                // Each row comes from at least one matching visit, so the count, sum, avg, max and
                // min columns are non-NULL and Convert.ToInt32 receives numbers. Only last_visit
                // is checked for DBNull.
                foreach (DataRow r in dt1.Rows) _items.Add(new DurationReportItem {
                    ClientName    = r["client_name"]?.ToString()?.Trim() ?? "",
                    RepName       = r["rep_name"]?.ToString()?.Trim() ?? "",
                    TerritoryName = r["territory_name"]?.ToString()?.Trim() ?? "",
                    Priority      = r["priority"]?.ToString()?.Trim() ?? "Normal",
                    VisitsCount   = Convert.ToInt32(r["visits_count"]),
                    TotalMinutes  = Convert.ToInt32(r["total_minutes"]),
                    AvgMinutes    = Convert.ToInt32(r["avg_minutes"]),
                    MaxMinutes    = Convert.ToInt32(r["max_minutes"]),
                    MinMinutes    = Convert.ToInt32(r["min_minutes"]),
                    LastVisit     = r["last_visit"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["last_visit"]),
                });
                // The tiles are recomputed from the freshly filled list, not from the query.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0
                    ? $"{_items.Count} عميل" : $"{_items.Count} clients";
                UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateDashboard()
        {
            txtTotalClients.Text = _items.Count.ToString();
            txtTotalVisits.Text  = _items.Sum(x => x.VisitsCount).ToString();
            // The overall figure is the mean of the per-row averages, not weighted by visit count.
            // Rows averaging 40 (1 visit) and 20 (9 visits) show 30, not 22. Math.Round on a
            // decimal with 0 digits rounds halves to even, so 22.5 shows as 22.
            txtOverallAvg.Text   = _items.Count > 0 ? Math.Round(_items.Average(x => (decimal)x.AvgMinutes), 0).ToString() : "0";
            // The Count guard is needed because Max and Min throw on an empty sequence; an empty
            // report shows "0" in both tiles.
            txtMaxDuration.Text  = _items.Count > 0 ? _items.Max(x => x.MaxMinutes).ToString() : "0";
            txtMinDuration.Text  = _items.Count > 0 ? _items.Min(x => x.MinMinutes).ToString() : "0";
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window takes the current language and theme and is owned by the page's
            // window, so ShowDialog blocks that window until the help is closed.
            var w = new VisitDurationReportHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Without generated rows, printing stops here with a red status and leaves the App
                // report fields untouched.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // Static App fields are the channel to PrintPreviewWindow. The subtitle is built
                // from the current tile and label texts, so it reflects the last generated report
                // in the current language.
                App.rep_hed1     = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblTotalClients.Text}: {txtTotalClients.Text} | {lblOverallAvg.Text}: {txtOverallAvg.Text} | {lblMaxDuration.Text}: {txtMaxDuration.Text}";
                App.rep_sub_hed2 = dpDateFrom.Text + " → " + dpDateTo.Text;
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Width, height and label slots beyond the nine columns used here are reset as
                // well, so values set elsewhere in these shared arrays do not carry into this
                // preview.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                // Widths for the nine printed columns: client and rep get 6, visit count gets 5,
                // and the six numeric, date and priority columns get 2 each.
                App.rep_cols_w[1] = 6; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 5;
                App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;

                // Headers are copied from the grid columns, so the printout uses the language
                // ApplyLanguage applied. The territory column is not printed.
                App.rep_cols[1] = (colClientName.Header)?.ToString() ?? "";
                App.rep_cols[2] = (colRepName.Header)?.ToString() ?? "";
                App.rep_cols[3] = (colVisitsCount.Header)?.ToString() ?? "";
                App.rep_cols[4] = (colTotalMinutes.Header)?.ToString() ?? "";
                App.rep_cols[5] = (colAvgMinutes.Header)?.ToString() ?? "";
                App.rep_cols[6] = (colMaxMinutes.Header)?.ToString() ?? "";
                App.rep_cols[7] = (colMinMinutes.Header)?.ToString() ?? "";
                App.rep_cols[8] = (colLastVisit.Header)?.ToString() ?? "";
                App.rep_cols[9] = (colPriority.Header)?.ToString() ?? "";

                // Every array is sized one slot larger than the row count, and that last slot
                // stays null. All 26 data, 14 signature and 14 last arrays are reallocated, but
                // only data1 to data9 are filled below.
                int count = _items.Count + 1;
                App.data1=new string[count]; App.data2=new string[count]; App.data3=new string[count];
                App.data4=new string[count]; App.data5=new string[count]; App.data6=new string[count];
                App.data7=new string[count]; App.data8=new string[count]; App.data9=new string[count];
                App.data10=new string[count]; App.data11=new string[count]; App.data12=new string[count];
                App.data13=new string[count]; App.data14=new string[count]; App.data15=new string[count];
                App.data16=new string[count]; App.data17=new string[count]; App.data18=new string[count];
                App.data19=new string[count]; App.data20=new string[count]; App.data21=new string[count];
                App.data22=new string[count]; App.data23=new string[count]; App.data24=new string[count];
                App.data25=new string[count]; App.data26=new string[count];
                App.datasignature1=new string[count]; App.datasignature2=new string[count]; App.datasignature3=new string[count];
                App.datasignature4=new string[count]; App.datasignature5=new string[count]; App.datasignature6=new string[count];
                App.datasignature7=new string[count]; App.datasignature8=new string[count]; App.datasignature9=new string[count];
                App.datasignature10=new string[count]; App.datasignature11=new string[count]; App.datasignature12=new string[count];
                App.datasignature13=new string[count]; App.datasignature14=new string[count];
                App.datalast1=new string[count]; App.datalast2=new string[count]; App.datalast3=new string[count];
                App.datalast4=new string[count]; App.datalast5=new string[count]; App.datalast6=new string[count];
                App.datalast7=new string[count]; App.datalast8=new string[count]; App.datalast9=new string[count];
                App.datalast10=new string[count]; App.datalast11=new string[count]; App.datalast12=new string[count];
                App.datalast13=new string[count]; App.datalast14=new string[count];
                App.data_back_color = new System.Drawing.Color[count];
                App.data_Fore_color = new System.Drawing.Color[count];

                // Array index i matches list row i, which keeps the grid's average-descending
                // order in the printout.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].ClientName;
                    App.data2[i] = _items[i].RepName;
                    App.data3[i] = _items[i].VisitsCount.ToString();
                    App.data4[i] = _items[i].TotalMinutes.ToString();
                    App.data5[i] = _items[i].AvgMinutes.ToString();
                    App.data6[i] = _items[i].MaxMinutes.ToString();
                    App.data7[i] = _items[i].MinMinutes.ToString();
                    App.data8[i] = _items[i].LastVisitDisplay;
                    App.data9[i] = _items[i].PriorityDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview is closed, and it reads the App fields set
                // above.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Minimising only collapses the page, so its filters, rows and tiles remain for when it is
        /// shown again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, closing is handed to its CloseCurrentPage. Elsewhere the
            // page detaches itself by clearing its ContentControl parent; if neither host applies,
            // nothing happens.
            if (Window.GetWindow(this) is desktop d)
            {
                d.CloseCurrentPage();
                return;
            }
            if (Parent is ContentControl c) c.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored so the status text and indicator below still update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The dot turns green on success and red on failure, and the message doubles as the
            // status text, including raw exception messages.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ══════════════════════════════════════════════════════
        // THEME
        // ══════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // The mode is stored so the help and preview windows opened later receive the same
            // theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"]     = TB("#334155");
                Resources["LabelForegroundBrush"]= TB("#94A3B8");
                Resources["ValueForegroundBrush"]= TB("#E2E8F0");
                Resources["GridRowBrush"]        = TB("#1E293B");
                Resources["GridAltRowBrush"]     = TB("#273548");
                Resources["GridTextBrush"]       = TB("#E2E8F0");
                Resources["InputBackgroundBrush"]= TB("#334155");
                Resources["InputBorderBrush"]    = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"]     = TB("#475569");
                Resources["LabelForegroundBrush"]= TB("#64748B");
                Resources["ValueForegroundBrush"]= TB("#1E293B");
                Resources["GridRowBrush"]        = Brushes.White;
                Resources["GridAltRowBrush"]     = TB("#F8FAFC");
                Resources["GridTextBrush"]       = TB("#1E293B");
                Resources["InputBackgroundBrush"]= TB("#F8FAFC");
                Resources["InputBorderBrush"]    = TB("#CBD5E1");
            }
            // Refreshing regenerates the grid's rows after the resource brushes have been
            // replaced.
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Each call parses the hex string and returns a new brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ══════════════════════════════════════════════════════
        // LANGUAGE
        // ══════════════════════════════════════════════════════
        private void ApplyLanguage()
        {
            // Column headers set here are also the ones BtnPrint_Click copies into the printed
            // report, so the language must be applied before printing to get translated headers.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text    = "تقرير مدة البقاء عند العميل";
                txtPageSubtitle.Text = "تحليل مدة الزيارات لكل عميل: الأقصى، الأدنى، المتوسط";
                lblGridTitle.Text    = "تحليل مدة البقاء لكل عميل";
                txtStatus.Text       = "جاهز";
                lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:";
                lblFilterRep.Text = "👤 المندوب:";
                txtGenerateBtn.Text = "إنشاء";
                lblTotalClients.Text = "عملاء"; lblTotalVisits.Text = "زيارات";
                lblOverallAvg.Text = "متوسط عام (د)"; lblMaxDuration.Text = "أطول زيارة (د)"; lblMinDuration.Text = "أقصر زيارة (د)";
                colClientName.Header = "العميل"; colRepName.Header = "المندوب"; colTerritory.Header = "المنطقة";
                colVisitsCount.Header = "الزيارات"; colTotalMinutes.Header = "إجمالي (د)"; colAvgMinutes.Header = "المتوسط (د)";
                colMaxMinutes.Header = "الأقصى (د)"; colMinMinutes.Header = "الأدنى (د)";
                colLastVisit.Header = "آخر زيارة"; colPriority.Header = "الأولوية";
                txtHint.Text = "💡 مرتب حسب المتوسط تنازلياً | الأخضر ≥30د | الأصفر 15-29د | الأحمر <15د";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text    = "Visit Duration Report";
                txtPageSubtitle.Text = "Duration analysis per client: max, min, average";
                lblGridTitle.Text    = "Duration Analysis per Client";
                txtStatus.Text       = "Ready";
                lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:";
                lblFilterRep.Text = "👤 Rep:";
                txtGenerateBtn.Text = "Generate";
                lblTotalClients.Text = "Clients"; lblTotalVisits.Text = "Visits";
                lblOverallAvg.Text = "Overall Avg (m)"; lblMaxDuration.Text = "Longest Visit (m)"; lblMinDuration.Text = "Shortest Visit (m)";
                colClientName.Header = "Client"; colRepName.Header = "Rep"; colTerritory.Header = "Territory";
                colVisitsCount.Header = "Visits"; colTotalMinutes.Header = "Total (m)"; colAvgMinutes.Header = "Avg (m)";
                colMaxMinutes.Header = "Max (m)"; colMinMinutes.Header = "Min (m)";
                colLastVisit.Header = "Last Visit"; colPriority.Header = "Priority";
                txtHint.Text = "💡 Sorted by avg descending | Green ≥30m | Yellow 15-29m | Red <15m";
            }
        }
    }
}

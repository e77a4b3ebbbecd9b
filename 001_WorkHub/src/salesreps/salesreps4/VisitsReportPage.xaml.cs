/*
 * Builds a filterable report of sales-rep client visits: the constructor fills the filter combos
 * from the database, then each Generate click runs one SQL query into an observable collection
 * bound to the grid and recounts the summary cards. Language (0 selects Arabic, anything else
 * English) picks the localized name columns in every query, the combo captions and the page's flow
 * direction. The subsidiary filter state from LoadSubsidiaries (_hasSub) decides whether
 * GenerateReport adds subsidiary fragments to its query. Printing copies the current rows and
 * column headers into shared static App report fields and opens a preview dialog, so it reflects
 * the last generated result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Helpers;
using System.Collections.ObjectModel;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Data;
using Work_Hub.Windows;

namespace Work_Hub.salesreps.salesreps4
{
    public partial class VisitsReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language code taken from App at construction; 0 selects Arabic text and *_ar columns,
        /// any other value English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Current theme flag, updated by ApplyTheme and passed on to the help and print preview
        /// windows so they match the page.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Bound once to the grid in the constructor; GenerateReport clears and refills this same
        /// instance so the binding never has to be reassigned.
        /// </summary>
        private ObservableCollection<VisitReportItem> _items
            = new ObservableCollection<VisitReportItem>();
        /// <summary>
        /// Set by LoadSubsidiaries and passed to every SubsidiaryFilter call in GenerateReport, so
        /// the select, join and where fragments are built from the same flag.
        /// </summary>
        private bool _hasSub;

        public VisitsReportPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, leaving the combos unfilled and
            // the grid without an ItemsSource.
            if (!Services.PermissionGate.RequireReportAccess(this, "salesreps", true)) return;
            // Button permissions are applied on Loaded rather than here, once the visual tree
            // exists.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "salesreps");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Set before any rows are created so VisitReportItem display text uses the same
            // language as the page.
            VisitReportItem.SetLanguage(_language);

            // Default range runs from the first of the current month to today, e.g. today
            // 2024-03-17 gives 2024-03-01 to 2024-03-17.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)
                                .ToString("yyyy-MM-dd");
            dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            // The filters are filled before ApplyLanguage, which changes only labels and headers,
            // so combo items keep the captions built from _language at load time.
            LoadCombos();LoadSubsidiaries();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
        }

        // ── Load filters ──────────────────────────────────
        private void LoadSubsidiaries()
        {
            // The tuple gives the items to list, whether the filter should be shown, and the flag
            // later used when building the query.
            var (list, show, has) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = has;
            cmbSubsidiary.ItemsSource = list;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            // The first entry is preselected, so a report can be generated without touching this
            // filter.
            cmbSubsidiary.SelectedIndex = 0;

            var vis = show ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis;
            cmbSubsidiary.Visibility = vis;
            // The grid's subsidiary column follows the same visibility as the filter; the null
            // check lets the combo setup run even if the column is absent.
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        /// <summary>
        /// Fills the rep, visit type and status filters, each starting with an "All" entry whose
        /// key GenerateReport treats as "no filter". A failed query is caught on its own, so the
        /// other combos still load.
        /// </summary>
        private void LoadCombos()
        {
            // تحميل المناديب
            try
            {
                // Only these two fixed column names can be spliced into the SQL, chosen by
                // language.
                string nameCol = _language == 0
                    ? "full_name_ar" : "full_name_en";
                // Left join keeps reps with no employee record; ISNULL falls back to the English
                // name when the localized one is missing.
                var repDt = DatabaseHelper.ExecuteQuery($@"
                    SELECT sr.emp_code, ISNULL(e.{nameCol}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_deleted=0 ORDER BY sr.emp_code");

                // The empty key marks "All"; GenerateReport adds no rep condition when the
                // selected value is empty.
                var repList = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string,string>("",
                        _language == 0 ? "— الكل —" : "— All —")
                };
                foreach (DataRow row in repDt.Rows)
                {
                    // A null code becomes an empty string, which would make that row behave like
                    // the "All" entry.
                    string code = row["emp_code"]?.ToString()?.Trim() ?? "";
                    repList.Add(new KeyValuePair<string, string>(
                        code, $"{code} - {row["ename"]?.ToString()?.Trim()}"));
                }
                cmbFilterRep.ItemsSource = repList;
                cmbFilterRep.DisplayMemberPath = "Value";
                cmbFilterRep.SelectedValuePath = "Key";
                cmbFilterRep.SelectedIndex = 0;
            }
            catch { }

            // تحميل أنواع الزيارات
            try
            {
                // Visit types are listed sorted by the name in the current language.
                string nameCol = _language == 0 ? "aname" : "ename";
                var typeDt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nameCol} AS tname FROM visit_types WHERE is_deleted=0 ORDER BY {nameCol}");

                // Same "All" convention as the rep list: an empty key disables the type filter.
                var typeList = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string,string>("",
                        _language == 0 ? "— الكل —" : "— All —")
                };
                foreach (DataRow row in typeDt.Rows)
                    typeList.Add(new KeyValuePair<string, string>(
                        row["code"]?.ToString()?.Trim() ?? "",
                        row["tname"]?.ToString()?.Trim() ?? ""));

                cmbVisitType.ItemsSource = typeList;
                cmbVisitType.DisplayMemberPath = "Value";
                cmbVisitType.SelectedValuePath = "Key";
                // Selecting index 0 starts on "All", so the first report is unfiltered by type.
                cmbVisitType.SelectedIndex = 0;
            }
            catch { }

            // الحالة ثابتة
            var statusList = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string,string>("All",
                    _language == 0 ? "— الكل —" : "— All —"),
                new KeyValuePair<string,string>("Completed",
                    _language == 0 ? "✅ مكتملة"   : "✅ Completed"),
                new KeyValuePair<string,string>("InProgress",
                    _language == 0 ? "🔄 جارية"    : "🔄 In Progress"),
                new KeyValuePair<string,string>("Planned",
                    _language == 0 ? "📋 مخططة"    : "📋 Planned"),
                new KeyValuePair<string,string>("Cancelled",
                    _language == 0 ? "❌ ملغية"    : "❌ Cancelled"),
            };
            // Keys are the raw visit_status values matched both in the query and in
            // UpdateDashboard; "All" is the sentinel that skips the condition.
            cmbVisitStatus.ItemsSource = statusList;
            cmbVisitStatus.DisplayMemberPath = "Value";
            cmbVisitStatus.SelectedValuePath = "Key";
            cmbVisitStatus.SelectedIndex = 0;
        }

        // ── زر إنشاء ─────────────────────────────────────
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        // ── إنشاء التقرير ─────────────────────────────────
        private void GenerateReport()
        {
            // Cleared first so that even when the query fails the grid and counts do not show the
            // previous result mixed with new data.
            _items.Clear();
            try
            {
                // Unparsable text falls back to one month before today; dates are reformatted as
                // yyyy-MM-dd for the SQL literal.
                string fromDate = DateTime.TryParse(dpDateFrom.Text, out var df)
                    ? df.ToString("yyyy-MM-dd")
                    : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                // An unparsable end date falls back to today.
                string toDate = DateTime.TryParse(dpDateTo.Text, out var dt2)
                    ? dt2.ToString("yyyy-MM-dd")
                    : DateTime.Today.ToString("yyyy-MM-dd");

                string selRep = cmbFilterRep.SelectedValue?.ToString()?.Trim() ?? "";
                string selType = cmbVisitType.SelectedValue?.ToString()?.Trim() ?? "";
                // A missing selection defaults to "All", meaning no status filter.
                string selStatus = cmbVisitStatus.SelectedValue?.ToString() ?? "All";

                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string clientCol = _language == 0 ? "client_name_ar" : "client_name_en";
                string typeCol = _language == 0 ? "aname" : "ename";

                // Read with "as string", so any non-string selected value is treated as empty.
                string selSub = (cmbSubsidiary.SelectedValue as string) ?? "";

                // The end bound gets 23:59:59 so visits later on the last day still fall inside
                // BETWEEN, e.g. 2024-03-17 14:00 with To = 2024-03-17.
                string where = $"WHERE cv.visit_date BETWEEN '{fromDate}' AND '{toDate} 23:59:59' AND cv.is_deleted=0";
                // Each optional filter is added only when a value is chosen; single quotes are
                // doubled inside the N'...' literals.
                if (!string.IsNullOrEmpty(selRep))
                    where += $" AND cv.rep_id         = N'{selRep.Replace("'", "''")}'";
                if (!string.IsNullOrEmpty(selType))
                    where += $" AND cv.visit_type_id  = N'{selType.Replace("'", "''")}'";
                if (selStatus != "All")
                    where += $" AND cv.visit_status   = N'{selStatus.Replace("'", "''")}'";
                where += Services.SubsidiaryFilter.Where(selSub, _hasSub, "e");

                // The two subqueries count all non-deleted tasks of the visit and those with
                // status Done, giving the figures behind TasksDone/TasksTotal. Subsidiary
                // fragments are spliced into the select list, the joins and (via where) the
                // filter.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT cv.code, cv.visit_date, cv.check_in_time, cv.check_out_time,
                           cv.duration_minutes, cv.visit_status, cv.notes,
                           ISNULL(e.{nameCol},  e.full_name_en)    AS rep_name,
                           ISNULL(rc.{clientCol}, rc.client_name_ar) AS client_name,
                           ISNULL(vt.{typeCol}, '')                AS visit_type_name,
                           (SELECT COUNT(*) FROM visit_tasks vtt WHERE vtt.visit_id=cv.code AND vtt.is_deleted=0)                            AS tasks_total,
                           (SELECT COUNT(*) FROM visit_tasks vtt WHERE vtt.visit_id=cv.code AND vtt.task_status='Done' AND vtt.is_deleted=0) AS tasks_done
                           {Services.SubsidiaryFilter.Select(_hasSub, _language == 0 ? "aname" : "ename")}
                    FROM client_visits cv
                    LEFT JOIN employees   e  ON cv.rep_id        = e.emp_code
                    LEFT JOIN rep_clients rc ON cv.client_id     = rc.code
                    LEFT JOIN visit_types vt ON cv.visit_type_id = vt.code
                    {Services.SubsidiaryFilter.Join(_hasSub)}
                    {where}
                    ORDER BY cv.visit_date DESC, cv.check_in_time DESC");

                // Each result row becomes one VisitReportItem; column values are trimmed and nulls
                // become empty strings.
                foreach (DataRow row in dt.Rows)
                {
                    // subsidiary_name is read only when the result has that column, otherwise
                    // empty. Missing check-in/out times stay null, and a null duration becomes 0,
                    // which the dashboard average then ignores.
                    _items.Add(new VisitReportItem
                    {
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        SubsidiaryName = row.Table.Columns.Contains("subsidiary_name") ? row["subsidiary_name"]?.ToString()?.Trim() ?? "" : "",
                        VisitDate = Convert.ToDateTime(row["visit_date"]),
                        RepName = row["rep_name"]?.ToString()?.Trim() ?? "",
                        ClientName = row["client_name"]?.ToString()?.Trim() ?? "",
                        VisitTypeName = row["visit_type_name"]?.ToString()?.Trim() ?? "",
                        CheckIn = row["check_in_time"] is DBNull ? (TimeSpan?)null : (TimeSpan)row["check_in_time"],
                        CheckOut = row["check_out_time"] is DBNull ? (TimeSpan?)null : (TimeSpan)row["check_out_time"],
                        DurationMinutes = row["duration_minutes"] != DBNull.Value ? Convert.ToInt32(row["duration_minutes"]) : 0,
                        TasksTotal = Convert.ToInt32(row["tasks_total"]),
                        TasksDone = Convert.ToInt32(row["tasks_done"]),
                        VisitStatus = row["visit_status"]?.ToString()?.Trim() ?? "",
                        Notes = row["notes"]?.ToString()?.Trim() ?? "",
                    });
                }

                // Called after the collection is filled, because the dashboard reads its counts
                // from _items.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0
                    ? $"{_items.Count} زيارة"
                    : $"{_items.Count} visits";
                // Any exception from parsing, the query or row conversion skips to the catch,
                // which shows the message in red.
                UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Recomputes the summary cards from _items only, so they always match what the grid shows.
        /// </summary>
        private void UpdateDashboard()
        {
            txtTotal.Text = _items.Count.ToString();
            // Status counts use the same raw keys as the status filter; a value outside these four
            // adds to the total only.
            txtCompleted.Text = _items.Count(x => x.VisitStatus == "Completed").ToString();
            txtInProgress.Text = _items.Count(x => x.VisitStatus == "InProgress").ToString();
            txtPlanned.Text = _items.Count(x => x.VisitStatus == "Planned").ToString();
            txtCancelled.Text = _items.Count(x => x.VisitStatus == "Cancelled").ToString();

            // متوسط المدة
            var withDuration = _items.Where(x => x.DurationMinutes > 0).ToList();
            // Math.Round uses banker's rounding: durations 20 and 25 average 22.5 and show 22;
            // with no timed visits the card shows 0.
            txtAvgDuration.Text = withDuration.Count > 0
                ? Math.Round(withDuration.Average(x => x.DurationMinutes), 0).ToString()
                : "0";
        }

        /// <summary>
        /// Opens the help window modally, owned by the hosting window and in the current language
        /// and theme.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var dlg = new Work_Hub.Windows.VisitsReportHelpWindow(_language);
            dlg.ApplyTheme(_isDarkMode);
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }

        // ── زر طباعة ─────────────────────────────────────
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing needs a generated report; with no rows it only shows a red status.
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // Report headers come from the current page texts: the title, a summary line built
                // from the dashboard labels and values, and the date range as typed.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblTotal.Text}: {txtTotal.Text} | {lblCompleted.Text}: {txtCompleted.Text} | {lblAvgDuration.Text}: {txtAvgDuration.Text}";
                App.rep_sub_hed2 = dpDateFrom.Text + " → " + dpDateTo.Text;
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Every shared column width, height and label slot is reset before this report's
                // values are set, because these App fields are process-wide and may still hold
                // another report's layout.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                // Relative widths for the nine printed columns; rep and client names get the
                // widest share (7 each).
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 2;
                App.rep_cols_w[3] = 7; App.rep_cols_w[4] = 7;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2;
                App.rep_cols_w[9] = 2;

                // Headers are taken from the grid columns, so the printed captions follow
                // ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colRepName.Header?.ToString() ?? "";
                App.rep_cols[4] = colClientName.Header?.ToString() ?? "";
                App.rep_cols[5] = colTypeName.Header?.ToString() ?? "";
                // Check-in and check-out share one printed column, matching data6 below.
                App.rep_cols[6] = $"{colCheckIn.Header}/{colCheckOut.Header}";
                App.rep_cols[7] = colDuration.Header?.ToString() ?? "";
                App.rep_cols[8] = colTasks.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";

                // Arrays are sized one longer than the row count; the loop fills only the first
                // Count entries, leaving the last null.
                int rows = _items.Count + 1;
                App.data1 = new string[rows]; App.data2 = new string[rows];
                App.data3 = new string[rows]; App.data4 = new string[rows];
                App.data5 = new string[rows]; App.data6 = new string[rows];
                App.data7 = new string[rows]; App.data8 = new string[rows];
                App.data9 = new string[rows]; App.data10 = new string[rows];
                App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows];
                App.data15 = new string[rows]; App.data16 = new string[rows];
                App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows];
                App.data21 = new string[rows]; App.data22 = new string[rows];
                App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows];
                App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows];
                App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows];
                App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows];
                App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows];
                App.datalast3 = new string[rows]; App.datalast4 = new string[rows];
                App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows];
                App.datalast9 = new string[rows]; App.datalast10 = new string[rows];
                App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows];
                App.data_Fore_color = new System.Drawing.Color[rows];

                // Only data1 to data9 receive values, in the same order as rep_cols 1 to 9; the
                // subsidiary and notes columns are not printed.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].VisitDateDisplay;
                    App.data3[i] = _items[i].RepName;
                    App.data4[i] = _items[i].ClientName;
                    App.data5[i] = _items[i].VisitTypeName;
                    // Uses the items' display strings, so the printout shows the same formatting
                    // as the grid.
                    App.data6[i] = _items[i].CheckInDisplay + "/" + _items[i].CheckOutDisplay;
                    App.data7[i] = _items[i].DurationDisplay;
                    App.data8[i] = _items[i].TasksDisplay;
                    App.data9[i] = _items[i].StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // Opened modally, so the button handler returns only after the preview is closed.
                var previewWindow = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                previewWindow.ApplyTheme(_isDarkMode);
                previewWindow.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── إغلاق ─────────────────────────────────────────
        private void BtnMinimize_Click(object s, RoutedEventArgs e)
            => this.Visibility = Visibility.Collapsed;

        /// <summary>
        /// Inside the desktop host the page is closed through it; otherwise it detaches itself by
        /// clearing its ContentControl parent's content.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop parentDesktop)
                parentDesktop.CloseCurrentPage();
            else if (this.Parent is ContentControl cc)
                cc.Content = null;
        }

        /// <summary>
        /// Shows a message in the toast and the status bar, with a green indicator for success and
        /// red for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // The toast call is wrapped on its own so a failure there still lets the status text
            // and indicator update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch {}
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Public theme entry: replaces the page-level brush resources with the dark or light
        /// palette and stores the flag for the dialogs.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            // Both branches set the same eleven resources, so switching theme either way replaces
            // every brush.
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
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }

            // Refreshing the items makes the grid rebuild its rows so they pick up the replaced
            // brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex string on each call; an invalid string would throw from
        /// ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets all labels, headers and hints for the chosen language; Arabic also switches the
        /// page to right-to-left layout.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير الزيارات";
                txtPageSubtitle.Text = "تفاصيل جميع زيارات المندوبين للعملاء في الفترة المحددة";
                lblGridTitle.Text = "تفاصيل الزيارات";
                // Resets the status text to a ready message; this runs in the constructor before
                // any status update.
                txtStatus.Text = "جاهز";
                lblDateFrom.Text = "📅 من:";
                lblDateTo.Text = "📅 إلى:";
                lblFilterRep.Text = "👤 المندوب:";
                lblVisitType.Text = "🏷️ نوع الزيارة:";
                lblVisitStatus.Text = "📊 الحالة:";
                txtGenerateBtn.Text = "إنشاء";
                lblTotal.Text = "الإجمالي";
                lblCompleted.Text = "مكتملة";
                lblInProgress.Text = "جارية";
                lblPlanned.Text = "مخططة";
                lblAvgDuration.Text = "متوسط المدة (د)";
                lblCancelled.Text = "ملغية";
                // Grid headers set here are also read by the print handler for the printed column
                // captions.
                colCode.Header = "الكود";
                colDate.Header = "التاريخ";
                colRepName.Header = "المندوب";
                // Set even when LoadSubsidiaries has hidden the column.
                colSubsidiary.Header = "الشركة";
                colClientName.Header = "العميل";
                colTypeName.Header = "النوع";
                colCheckIn.Header = "الوصول";
                colCheckOut.Header = "المغادرة";
                colDuration.Header = "المدة";
                colTasks.Header = "المهام";
                colStatus.Header = "الحالة";
                colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 تفاصيل كل زيارة: التاريخ، المندوب، العميل، الوصول/المغادرة، المدة، المهام، الحالة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Visits Report";
                txtPageSubtitle.Text = "Detailed visit records for the selected period";
                lblGridTitle.Text = "Visit Details";
                txtStatus.Text = "Ready";
                lblDateFrom.Text = "📅 From:";
                lblDateTo.Text = "📅 To:";
                lblFilterRep.Text = "👤 Rep:";
                lblVisitType.Text = "🏷️ Visit Type:";
                lblVisitStatus.Text = "📊 Status:";
                txtGenerateBtn.Text = "Generate";
                lblTotal.Text = "Total";
                lblCompleted.Text = "Completed";
                lblInProgress.Text = "In Progress";
                lblPlanned.Text = "Planned";
                lblAvgDuration.Text = "Avg Duration (m)";
                lblCancelled.Text = "Cancelled";
                colCode.Header = "Code";
                colDate.Header = "Date";
                colRepName.Header = "Rep";
                colSubsidiary.Header = "Company";
                colClientName.Header = "Client";
                colTypeName.Header = "Type";
                colCheckIn.Header = "Arrival";
                colCheckOut.Header = "Departure";
                colDuration.Header = "Dur";
                colTasks.Header = "Tasks";
                colStatus.Header = "Status";
                colNotes.Header = "Notes";
                txtHint.Text = "💡 Each visit: date, rep, client, arrival/departure, duration, tasks, status";
            }
        }
    }
}

/*
 * Shows a filterable, paged history of training enrollments in a WPF user control, and can print
 * or open an employee profile from any row. The constructor checks access, then applies language
 * and theme, fills the category and year filter lists, and loads every enrollment into _allRows.
 * Each row is turned into a TrainingRow once, with its text, colours and filter keys already set.
 * ApplyFilters then narrows _allRows by search text, category, year and status zone into
 * _filteredRows, and binds one page of it to the grid. The navigation buttons only change
 * _currentPage or _pageSize and call ApplyFilters again, and printing copies the filtered rows
 * into shared App report fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Stimulsoft.Report;
using Work_Hub.Data;
using Work_Hub.Employee.Employee2;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee3
{
    public partial class TrainingHistoryPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English.
        /// </summary>
        int _language;
        bool _isDarkMode;

        /// <summary>
        /// Every enrollment from the last load. The KPI counts use this list, so they ignore the
        /// current filters.
        /// </summary>
        List<TrainingRow> _allRows = new();
        /// <summary>
        /// The rows that passed the current filters, across all pages. Paging and printing both
        /// read this list.
        /// </summary>
        List<TrainingRow> _filteredRows = new();
        int _currentPage = 1, _pageSize = 25, _totalPages = 1;
        /// <summary>
        /// Status zone from a clicked Border's Tag, or empty for no status filter. A search edit or
        /// a combo change clears it.
        /// </summary>
        string _statusFilter = "";

        public TrainingHistoryPage()
        {
            InitializeComponent();

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // If access is refused, the constructor stops here, so no data loads and the Loaded
            // handler that sets up the buttons is never attached.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadFilters();
            LoadData();
            // Runs after the visual tree exists, so the button permission rules can reach controls
            // that are loaded by then.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        /// <summary>
        /// Fills the category combo from the active training categories and the year combo with
        /// fixed values. Both lists start with an entry whose Id is 0, and ApplyFilters treats 0 as
        /// no filter.
        /// </summary>
        void LoadFilters()
        {
            try
            {
                // The column name is chosen from two fixed strings only, so the interpolated SQL
                // can only name aname or ename.
                var nameCol = _language == 0 ? "aname" : "ename";
                var cats = DatabaseHelper.ExecuteQuery($"SELECT Id, {nameCol} as cname FROM training_categories WHERE is_active=1 ORDER BY {nameCol}");
                var opts = new List<object> { new LookupOption { Id = 0, Name = _language == 0 ? "— كل التصنيفات —" : "— All Categories —" } };
                foreach (DataRow r in cats.Rows) opts.Add(new LookupOption { Id = Convert.ToInt32(r["Id"]), Name = r["cname"]?.ToString() ?? "" });
                cmbCategory.DisplayMemberPath = "Name"; cmbCategory.SelectedValuePath = "Id";
                cmbCategory.ItemsSource = opts; cmbCategory.SelectedIndex = 0;
            }
            catch { cmbCategory.ItemsSource = new[] { new LookupOption { Id = 0, Name = "—" } }; cmbCategory.SelectedIndex = 0; }

            // Years
            int currentYear = DateTime.Today.Year;
            var years = new List<object> { new LookupOption { Id = 0, Name = _language == 0 ? "— كل السنوات —" : "— All Years —" } };
            // Lists the current year and the five years before it, newest first, so six years
            // follow the "All" entry.
            for (int y = currentYear; y >= currentYear - 5; y--) years.Add(new LookupOption { Id = y, Name = y.ToString() });
            cmbYear.DisplayMemberPath = "Name"; cmbYear.SelectedValuePath = "Id";
            cmbYear.ItemsSource = years; cmbYear.SelectedIndex = 0;
        }

        /// <summary>
        /// Loads every enrollment with its employee, course, category and provider names in the
        /// chosen language, newest course start first. It then rebuilds _allRows and refreshes the
        /// KPIs and the grid.
        /// </summary>
        void LoadData()
        {
            try
            {
                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var statusName = _language == 0 ? "aname" : "ename";
                // The inner joins drop enrollments that have no matching employee or course. The
                // left joins keep courses with no category or provider, and ISNULL gives those an
                // empty name.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT en.Id, en.emp_id, en.status, en.score, en.passed, en.certificate_no, en.completed_date,
                    e.{nameCol} as emp_name, c.{statusName} as course_name, c.start_date, c.total_hours,
                    ISNULL(cat.{statusName},'') as cat_name, ISNULL(p.{statusName},'') as prov_name, cat.Id as cat_id
                    FROM training_enrollments en
                    INNER JOIN employees e ON en.emp_id=e.emp_code
                    INNER JOIN training_courses c ON en.course_id=c.course_code
                    LEFT JOIN training_categories cat ON c.category_id=cat.code
                    LEFT JOIN training_providers p ON c.provider_id=p.code
                    ORDER BY c.start_date DESC");

                _allRows = new List<TrainingRow>();
                foreach (DataRow r in dt.Rows)
                {
                    string status = r["status"]?.ToString() ?? "Enrolled";
                    bool passed = r["passed"] != DBNull.Value && Convert.ToBoolean(r["passed"]);
                    // A missing score becomes -1. Every later check reads a negative score as "no
                    // score".
                    double score = r["score"] != DBNull.Value ? Convert.ToDouble(r["score"]) : -1;
                    bool hasCert = r["certificate_no"] != DBNull.Value && !string.IsNullOrWhiteSpace(r["certificate_no"]?.ToString());
                    // The course start date, not the completion date, gives both the shown date
                    // and the year used by the year filter.
                    DateTime? cDate = r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]) : null;

                    string statusDisplay;
                    SolidColorBrush sBg, sFg;
                    // Known statuses get a translated label and a fixed badge colour pair. Any
                    // other value is shown as it is, in the same grey as Withdrawn.
                    switch (status)
                    {
                        case "Completed": statusDisplay = _language == 0 ? "مكتمل" : "Completed"; sBg = TB("#DCFCE7"); sFg = TB("#166534"); break;
                        case "Enrolled": statusDisplay = _language == 0 ? "مسجل" : "Enrolled"; sBg = TB("#DBEAFE"); sFg = TB("#1E40AF"); break;
                        case "InProgress": statusDisplay = _language == 0 ? "جاري" : "In Progress"; sBg = TB("#FEF3C7"); sFg = TB("#92400E"); break;
                        case "Cancelled": statusDisplay = _language == 0 ? "ملغي" : "Cancelled"; sBg = TB("#FEE2E2"); sFg = TB("#991B1B"); break;
                        case "Withdrawn": statusDisplay = _language == 0 ? "منسحب" : "Withdrawn"; sBg = TB("#F1F5F9"); sFg = TB("#475569"); break;
                        default: statusDisplay = status; sBg = TB("#F1F5F9"); sFg = TB("#475569"); break;
                    }

                    // Score bands: 85 is green, 70 is amber and 40 is red. An unscored row (-1) is
                    // grey and shows "—".
                    var scoreColor = score >= 80 ? TB("#22C55E") : score >= 60 ? TB("#F59E0B") : score >= 0 ? TB("#EF4444") : TB("#94A3B8");

                    _allRows.Add(new TrainingRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        emp_id = r["emp_id"]?.ToString() ?? "",
                        emp_name = r["emp_name"]?.ToString() ?? "",
                        course_name = r["course_name"]?.ToString() ?? "",
                        category_name = r["cat_name"]?.ToString() ?? "",
                        provider_name = r["prov_name"]?.ToString() ?? "",
                        course_date_display = cDate?.ToString("yyyy-MM-dd") ?? "—",
                        total_hours = r["total_hours"] != DBNull.Value ? Convert.ToDecimal(r["total_hours"]).ToString("F1") : "—",
                        score_display = score >= 0 ? $"{score:F0}%" : "—",
                        score_color = scoreColor,
                        score_val = score,
                        status_display = statusDisplay,
                        status_raw = status,
                        status_bg = sBg,
                        status_fg = sFg,
                        cert_icon = hasCert ? "📜" : "",
                        has_cert = hasCert,
                        passed = passed,
                        course_year = cDate?.Year ?? 0,
                        category_id = r["cat_id"] != DBNull.Value ? Convert.ToInt32(r["cat_id"]) : 0
                    });
                }

                // The KPIs must be recalculated before ApplyFilters, because printing later reads
                // the KPI text blocks.
                UpdateKPIs();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Counts over all loaded rows. Enrolled includes InProgress. Failed counts only completed
        /// rows that have a score and did not pass.
        /// </summary>
        void UpdateKPIs()
        {
            txtKpiTotal.Text = _allRows.Count.ToString(); txtTotalCount.Text = _allRows.Count.ToString();
            txtKpiCompleted.Text = _allRows.Count(r => r.status_raw == "Completed").ToString();
            txtKpiEnrolled.Text = _allRows.Count(r => r.status_raw == "Enrolled" || r.status_raw == "InProgress").ToString();
            txtKpiPassed.Text = _allRows.Count(r => r.passed).ToString();
            txtKpiFailed.Text = _allRows.Count(r => r.status_raw == "Completed" && !r.passed && r.score_val >= 0).ToString();
            txtKpiCerts.Text = _allRows.Count(r => r.has_cert).ToString();
        }

        /// <summary>
        /// Keeps the rows that pass every active filter, clamps the page number, then binds only
        /// the current page.
        /// </summary>
        void ApplyFilters()
        {
            // Search is a trimmed, lowercase substring match on the employee, course and provider
            // names. An empty search skips this test.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // Reads the selected Id from each combo. A missing or non-int value counts as 0, which
            // means no filter.
            int catF = cmbCategory.SelectedValue is int v1 ? v1 : 0;
            int yearF = cmbYear.SelectedValue is int v2 ? v2 : 0;

            _filteredRows = _allRows.Where(r =>
            {
                if (!string.IsNullOrEmpty(search) && !r.emp_name.ToLower().Contains(search) && !r.course_name.ToLower().Contains(search) && !r.provider_name.ToLower().Contains(search)) return false;
                if (catF > 0 && r.category_id != catF) return false;
                if (yearF > 0 && r.course_year != yearF) return false;
                if (_statusFilter == "Completed" && r.status_raw != "Completed") return false;
                // The Enrolled zone matches InProgress too, the same grouping the KPI uses.
                if (_statusFilter == "Enrolled" && r.status_raw != "Enrolled" && r.status_raw != "InProgress") return false;
                if (_statusFilter == "Passed" && !r.passed) return false;
                if (_statusFilter == "Failed" && (r.passed || r.status_raw != "Completed")) return false;
                if (_statusFilter == "Certified" && !r.has_cert) return false;
                return true;
            }).ToList();

            // For example, 60 rows at 25 per page gives ceiling of 2.4, so 3 pages, and page 3
            // shows Skip(50).Take(25), which is 10 rows. With no rows, Math.Max keeps one page.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // If filtering shrinks the list, the current page is pulled back into range so Skip
            // never goes past the end.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            dgTraining.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _statusFilter = ""; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The IsLoaded guard stops the SelectedIndex changes made in LoadFilters during
        /// construction from running the filter.
        /// </summary>
        private void Filter_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) { _statusFilter = ""; _currentPage = 1; ApplyFilters(); } }

        /// <summary>
        /// The clicked Border's Tag names the status zone. A missing Tag or "All" clears the status
        /// filter.
        /// </summary>
        private void Zone_Click(object sender, MouseButtonEventArgs e)
        {
            string zone = (sender as Border)?.Tag?.ToString() ?? "All";
            _statusFilter = zone == "All" ? "" : zone;
            _currentPage = 1; ApplyFilters();
        }

        /// <summary>
        /// Putting the combos back to index 0 also raises Filter_Changed. That handler has already
        /// reset the same state before the final call here.
        /// </summary>
        private void BtnClearFilters_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbCategory.SelectedIndex = 0; cmbYear.SelectedIndex = 0; _statusFilter = ""; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The page size is parsed from the chosen ComboBoxItem's text, with 25 used when nothing
        /// is selected.
        /// </summary>
        private void PageSize_Changed(object s, SelectionChangedEventArgs e) { if (!IsLoaded) return; _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25"); _currentPage = 1; ApplyFilters(); }
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        /// <summary>
        /// Next and Prev do nothing at the ends. First and Last always refilter.
        /// </summary>
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }

        /// <summary>
        /// Opens the double-clicked row's employee profile in a modal, borderless, transparent
        /// window.
        /// </summary>
        private void DgTraining_DoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgTraining.SelectedItem is TrainingRow row)
            {
                try
                {
                    var profile = new EmployeeProfilePage(Convert.ToString(row.emp_id)); var _pw = new Window { Title = _language == 0 ? "ملف الموظف" : "Employee Profile", Content = profile, Width = 1100, Height = 750, WindowStartupLocation = WindowStartupLocation.CenterOwner, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = System.Windows.Media.Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
                    // If no owner window can be found or set, the dialog still opens without an
                    // owner.
                    try { var _ow = Window.GetWindow(this); if (_ow != null) _pw.Owner = _ow; } catch { }
                    // The hosting window is stored in the profile's Tag before it is shown.
                    profile.Tag = _pw;
                    _pw.ShowDialog();
                }
                catch (Exception ex) { msgs.Show(_language == 0 ? "خطأ: " + ex.Message : "Error: " + ex.Message); }
            }
        }

        /// <summary>
        /// Copies the filtered rows from every page, not just the visible one, into the shared App
        /// report fields, then opens a print preview. With no filtered rows it only shows a status
        /// message.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try { if (_filteredRows == null || _filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                // The sub-headers reuse the current KPI labels and values, so they follow the
                // language and the last load.
                App.rep_sub_hed1 = $"{lblKpiTotal.Text}: {txtKpiTotal.Text} | {lblKpiCompleted.Text}: {txtKpiCompleted.Text} | {lblKpiPassed.Text}: {txtKpiPassed.Text}";
                App.rep_sub_hed2 = lblKpiCerts.Text + ": " + txtKpiCerts.Text;
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Resets the shared column settings first, so values left by an earlier report
                // cannot leak into this one.
                for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 8; i++) { App.rep_cols_h[i] = 0; }

                // Columns 1 to 8 carry data. From index 9 onward, columns are given zero width.
                int cl = 9;
                App.rep_cols[1] = colEmpName.Header?.ToString() ?? ""; App.rep_cols[2] = colCourse.Header?.ToString() ?? "";
                App.rep_cols[3] = colCategory.Header?.ToString() ?? ""; App.rep_cols[4] = colProvider.Header?.ToString() ?? "";
                App.rep_cols[5] = colDate.Header?.ToString() ?? ""; App.rep_cols[6] = colHours.Header?.ToString() ?? "";
                App.rep_cols[7] = colScore.Header?.ToString() ?? ""; App.rep_cols[8] = colStatus.Header?.ToString() ?? "";
                // Relative widths, with employee and course at 4 and hours at 1.
                App.rep_cols_w[1] = 4; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 1; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2;
                for (int i = cl; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Each array gets one slot more than there are rows. The loop below fills only the
                // first Count slots.
                int c = _filteredRows.Count + 1;
                App.data1 = new string[c]; App.data2 = new string[c]; App.data3 = new string[c]; App.data4 = new string[c]; App.data5 = new string[c];
                App.data6 = new string[c]; App.data7 = new string[c]; App.data8 = new string[c]; App.data9 = new string[c]; App.data10 = new string[c];
                App.data11 = new string[c]; App.data12 = new string[c]; App.data13 = new string[c]; App.data14 = new string[c]; App.data15 = new string[c];
                App.data16 = new string[c]; App.data17 = new string[c]; App.data18 = new string[c]; App.data19 = new string[c]; App.data20 = new string[c];
                App.data21 = new string[c]; App.data22 = new string[c]; App.data23 = new string[c]; App.data24 = new string[c]; App.data25 = new string[c]; App.data26 = new string[c];
                App.datasignature1 = new string[c]; App.datasignature2 = new string[c]; App.datasignature3 = new string[c]; App.datasignature4 = new string[c];
                App.datasignature5 = new string[c]; App.datasignature6 = new string[c]; App.datasignature7 = new string[c]; App.datasignature8 = new string[c];
                App.datasignature9 = new string[c]; App.datasignature10 = new string[c]; App.datasignature11 = new string[c]; App.datasignature12 = new string[c];
                App.datasignature13 = new string[c]; App.datasignature14 = new string[c];
                App.datalast1 = new string[c]; App.datalast2 = new string[c]; App.datalast3 = new string[c]; App.datalast4 = new string[c];
                App.datalast5 = new string[c]; App.datalast6 = new string[c]; App.datalast7 = new string[c]; App.datalast8 = new string[c];
                App.datalast9 = new string[c]; App.datalast10 = new string[c]; App.datalast11 = new string[c]; App.datalast12 = new string[c];
                App.datalast13 = new string[c]; App.datalast14 = new string[c];
                App.data_back_color = new System.Drawing.Color[c]; App.data_Fore_color = new System.Drawing.Color[c];

                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var row = _filteredRows[i];
                    // The columns follow the grid order, and the printed text is the display form,
                    // such as "—" for a missing score or date.
                    App.data1[i] = row.emp_name; App.data2[i] = row.course_name; App.data3[i] = row.category_name;
                    App.data4[i] = row.provider_name; App.data5[i] = row.course_date_display; App.data6[i] = row.total_hours;
                    App.data7[i] = row.score_display; App.data8[i] = row.status_display;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview gets the current theme before it is shown modally.
                var prv = new PrintPreviewWindow("Store_code", txtPageTitle.Text); prv.ApplyTheme(_isDarkMode); prv.ShowDialog();
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object s, RoutedEventArgs e) => new Windows.TrainingHistoryHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// Only collapses this control. Its state and data stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside a desktop window the page is closed through that window. Otherwise it is removed
        /// from its parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        /// <summary>
        /// Shows a message as a toast and in the status bar, with a green or red dot. If the toast
        /// fails, the status bar is still updated.
        /// </summary>
        void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }
        /// <summary>
        /// Builds a new brush from a hex colour string on each call. A string that ColorConverter
        /// cannot parse throws.
        /// </summary>
        SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Stores the mode, runs the shared theme helper, then sets the page background and the
        /// brushes under these resource keys on this control, overriding the helper for those keys.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            ThemeHelper.Apply(this, isDarkMode);
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0"); }
        }

        /// <summary>
        /// Sets the layout direction and every label, column header and tooltip. BtnPrint later
        /// reads the headers and KPI labels as report text, so they follow this choice.
        /// </summary>
        void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "سجل التدريب"; txtPageSubtitle.Text = "سجل الدورات التدريبية والشهادات";
                lblKpiTotal.Text = "إجمالي التسجيلات"; lblKpiCompleted.Text = "مكتمل"; lblKpiEnrolled.Text = "مسجل";
                lblKpiPassed.Text = "ناجح"; lblKpiFailed.Text = "راسب"; lblKpiCerts.Text = "شهادات";
                txtSearch.ToolTip = "بحث بالموظف أو الدورة أو المزوّد";
                colEmpName.Header = "الموظف"; colCourse.Header = "الدورة"; colCategory.Header = "التصنيف"; colProvider.Header = "المزوّد";
                colDate.Header = "التاريخ"; colHours.Header = "ساعات"; colScore.Header = "الدرجة"; colStatus.Header = "الحالة"; colCert.Header = "شهادة";
                txtEmpty.Text = "لا توجد سجلات"; txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Training History"; txtPageSubtitle.Text = "Training courses and certifications record";
                lblKpiTotal.Text = "Total Enrollments"; lblKpiCompleted.Text = "Completed"; lblKpiEnrolled.Text = "Enrolled";
                lblKpiPassed.Text = "Passed"; lblKpiFailed.Text = "Failed"; lblKpiCerts.Text = "Certificates";
                txtSearch.ToolTip = "Search employee, course or provider";
                colEmpName.Header = "Employee"; colCourse.Header = "Course"; colCategory.Header = "Category"; colProvider.Header = "Provider";
                colDate.Header = "Date"; colHours.Header = "Hours"; colScore.Header = "Score"; colStatus.Header = "Status"; colCert.Header = "Cert";
                txtEmpty.Text = "No records"; txtStatus.Text = "Ready";
            }
        }
    }
}

/*
 * Shows a searchable, paged grid of onboarding records with count tiles, and lets the user open,
 * add, print and theme them. LoadData reads every record in one query, turns each into an
 * OnboardRow with display text and brushes, and stores them in _allRows. ApplyFilters narrows that
 * list into _filteredRows using the tile zone, the search text and the status combo.
 * ApplyPagination then slices the current page into the grid. Handlers only change the filter or
 * page fields and rerun one of these steps, and closing the checklist dialog reloads everything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment5
{
    public partial class OnboardingPage : System.Windows.Controls.UserControl, IThemeable
    {
        /// <summary>
        /// Language code read once in the constructor; 0 selects Arabic text and right-to-left
        /// layout throughout the page, any other value English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Every loaded record, rebuilt on each LoadData; the count tiles are computed from this
        /// list, so they ignore the active filters.
        /// </summary>
        private List<OnboardRow> _allRows = new();
        private List<OnboardRow> _filteredRows = new();
        /// <summary>
        /// Tag of the clicked count tile; empty or "All" means no tile filter, and clicking the
        /// same tile again clears it.
        /// </summary>
        private string _zoneFilter = "";
        /// <summary>
        /// _totalPages is recomputed by ApplyPagination and bounds the Next and Last buttons;
        /// _pageSize falls back to 50 when the page-size combo text does not parse.
        /// </summary>
        private int _pageSize = 50, _currentPage = 1, _totalPages = 1;

        public OnboardingPage()
        {
            InitializeComponent();
            // Without recruitment access the constructor stops here, so nothing is localized,
            // themed or loaded.
            if (!PermissionGate.RequireAccess(this, "recruitment", true)) return;
            this.Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Language is applied before the status combo is filled and before data loads, because
            // both read _language to choose their labels.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadStatusFilter();
            LoadData();
        }

        private void LoadStatusFilter()
        {
            // Codes match the raw status values stored on each row, and ApplyFilters compares them
            // directly; the empty code of the first entry disables status filtering.
            bool isAr = _language == 0;
            cmbStatusFilter.DisplayMemberPath = "Name";
            cmbStatusFilter.SelectedValuePath = "Code";
            cmbStatusFilter.ItemsSource = new LookupOption[]
            {
                new() { Code = "",           Name = isAr ? "— كل الحالات —" : "— All —" },
                new() { Code = "Pending",    Name = isAr ? "قيد الانتظار"   : "Pending" },
                new() { Code = "InProgress", Name = isAr ? "جارية"           : "In Progress" },
                new() { Code = "Completed",  Name = isAr ? "مكتملة"          : "Completed" },
                new() { Code = "Cancelled",  Name = isAr ? "ملغاة"           : "Cancelled" }
            };
            // Selecting index 0 here raises Filter_Changed, but its IsLoaded check skips
            // filtering; LoadData runs the first filter pass itself.
            cmbStatusFilter.SelectedIndex = 0;
        }

        private void LoadData()
        {
            try
            {
                _ = App.CompanyId;
                bool isAr = _language == 0;
                // The name expressions prefer the current language's column and fall back to the
                // other, so a record missing one language still shows a name.
                string empNameExpr  = isAr ? "ISNULL(e.full_name_ar, e.full_name_en)"
                                           : "ISNULL(e.full_name_en, e.full_name_ar)";
                string deptNameExpr = isAr ? "ISNULL(d.aname, d.ename)"
                                           : "ISNULL(d.ename, d.aname)";

                // Both joins use emp_id, so a row can match an employee or a candidate; the
                // candidate name is used only when the employee name expression is null. The
                // department comes only through the employee join, so candidate-only rows get a
                // null department. The two subqueries count all checklist items and completed ones
                // per record.
                var dt = DatabaseHelper.ExecuteQuery($@"
    SELECT o.onboard_code, 
           ISNULL({empNameExpr}, ISNULL(c.full_name_ar, c.full_name_en)) as emp_name,
           {deptNameExpr} as dept_name,
           o.start_date, o.due_date, o.status, ISNULL(o.completion_pct,0) as completion_pct,
           (SELECT COUNT(*) FROM onboarding_checklist cl WHERE cl.onboard_id=o.onboard_code) as total_tasks,
           (SELECT COUNT(*) FROM onboarding_checklist cl WHERE cl.onboard_id=o.onboard_code AND cl.is_completed=1) as done_tasks
    FROM onboarding o
    LEFT JOIN employees e  ON o.emp_id = e.emp_code
    LEFT JOIN candidates c ON o.emp_id = c.candidate_code
    LEFT JOIN departments d ON e.dept_id = d.code
    ORDER BY o.start_date DESC");

                _allRows = new();
                foreach (DataRow dr in dt.Rows)
                {
                    string st = dr["status"]?.ToString() ?? "";
                    int totalTasks = Convert.ToInt32(dr["total_tasks"]);
                    int doneTasks  = Convert.ToInt32(dr["done_tasks"]);
                    // Progress comes from the checklist when it has items, truncated to an
                    // integer: 2 done of 3 gives 66.67, shown as 66. With no checklist items the
                    // stored completion_pct, defaulted to 0 by the query, is used instead.
                    int pct = totalTasks > 0 ? (int)((double)doneTasks / totalTasks * 100) : Convert.ToInt32(dr["completion_pct"]);
                    DateTime? due = dr["due_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["due_date"]);
                    // A record is overdue only when its due date is before today and it is neither
                    // Completed nor Cancelled; a missing due date is never overdue.
                    bool isOverdue = due.HasValue && due.Value.Date < DateTime.Today && st != "Completed" && st != "Cancelled";

                    var (bg, fg, label) = GetStatusStyle(st);
                    _allRows.Add(new OnboardRow
                    {
                        onboard_code = dr["onboard_code"]?.ToString() ?? "",
                        employee_name = dr["emp_name"]?.ToString() ?? "",
                        department_name = dr["dept_name"]?.ToString() ?? "",
                        start_date = dr["start_date"] != DBNull.Value ? Convert.ToDateTime(dr["start_date"]).ToString("yyyy-MM-dd") : "",
                        completion_pct = pct,
                        pct_display = $"{pct}%",
                        progress_width = pct / 100.0 * 85,
                        progress_color = pct >= 80 ? ToBrush("#22C55E") : pct >= 40 ? ToBrush("#F59E0B") : ToBrush("#EF4444"),
                        total_tasks = totalTasks,
                        done_tasks = doneTasks,
                        tasks_display = $"{doneTasks}/{totalTasks}",
                        status = st,
                        status_display = label,
                        status_bg = bg,
                        status_fg = fg,
                        due_date = due.HasValue ? due.Value.ToString("yyyy-MM-dd") : "",
                        is_overdue = isOverdue
                    });
                }
                // KPIs are refreshed before filtering, since they depend only on _allRows.
                UpdateKPIs();
                ApplyFilters();
                UpdateStatus(isAr ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private (SolidColorBrush bg, SolidColorBrush fg, string label) GetStatusStyle(string st)
        {
            bool isAr = _language == 0;
            // Unknown status values fall through to a neutral style and show the raw value as
            // their label.
            return st switch
            {
                "Pending"    => (ToBrush("#FEF3C7"), ToBrush("#92400E"), isAr ? "انتظار"   : "Pending"),
                "InProgress" => (ToBrush("#DBEAFE"), ToBrush("#1E40AF"), isAr ? "جارية"    : "In Progress"),
                "Completed"  => (ToBrush("#DCFCE7"), ToBrush("#166534"), isAr ? "مكتملة"   : "Completed"),
                "Cancelled"  => (ToBrush("#F3E8FF"), ToBrush("#581C87"), isAr ? "ملغاة"    : "Cancelled"),
                _            => (ToBrush("#F1F5F9"), ToBrush("#475569"), st)
            };
        }

        private void UpdateKPIs()
        {
            txtKAll.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtKPending.Text   = _allRows.Count(r => r.status == "Pending").ToString();
            txtKProgress.Text  = _allRows.Count(r => r.status == "InProgress").ToString();
            txtKCompleted.Text = _allRows.Count(r => r.status == "Completed").ToString();
            // Overdue rows also remain in their Pending or In Progress count, so the tiles can sum
            // to more than the total.
            txtKOverdue.Text   = _allRows.Count(r => r.is_overdue).ToString();
            txtKCancelled.Text = _allRows.Count(r => r.status == "Cancelled").ToString();
        }

        private void ApplyFilters()
        {
            // Search is a case-insensitive substring match, trimmed, checked against employee
            // name, record code and department name.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string stF    = cmbStatusFilter?.SelectedValue as string ?? "";
            // All three conditions must hold: tile zone, search text and status combo. A zone tag
            // that is not one of the listed values lets every row through.
            _filteredRows = _allRows.Where(r => {
                if (!string.IsNullOrEmpty(_zoneFilter) && _zoneFilter != "All")
                {
                    bool ok = _zoneFilter switch
                    { "Pending" => r.status == "Pending", "InProgress" => r.status == "InProgress", "Completed" => r.status == "Completed", "Overdue" => r.is_overdue, "Cancelled" => r.status == "Cancelled", _ => true };
                    if (!ok) return false;
                }
                if (!string.IsNullOrEmpty(search) && !r.employee_name.ToLower().Contains(search) && !r.onboard_code.ToLower().Contains(search) && !r.department_name.ToLower().Contains(search)) return false;
                if (!string.IsNullOrEmpty(stF) && r.status != stF) return false;
                return true;
            }).ToList();
            ApplyPagination();
        }

        private void ApplyPagination()
        {
            // With 120 rows and a page size of 50 this gives 3 pages; zero rows still gives 1
            // page, so the page label never shows 0.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredRows.Count / _pageSize));
            // Clamping keeps the current page valid after filtering shrinks the list or the page
            // size grows.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            if (_currentPage < 1) _currentPage = 1;
            dgOnboard.ItemsSource = _filteredRows.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // The empty message depends on the filtered count, not on the current page slice.
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyPagination(); }
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) _currentPage--; ApplyPagination(); }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) _currentPage++; ApplyPagination(); }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyPagination(); }
        /// <summary>
        /// The IsLoaded check skips selection events raised before the control is loaded; any size
        /// change returns to page 1.
        /// </summary>
        private void PageSize_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) { _pageSize = int.TryParse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString(), out int ps) ? ps : 50; _currentPage = 1; ApplyPagination(); } }
        /// <summary>
        /// Unlike the combo handlers, this one has no IsLoaded check, so every text change
        /// refilters immediately.
        /// </summary>
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        private void Filter_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) { _currentPage = 1; ApplyFilters(); } }
        /// <summary>
        /// Resetting the status combo index raises Filter_Changed, which refilters once;
        /// ApplyFilters then runs again here after the zone filter is cleared.
        /// </summary>
        private void BtnClear_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; cmbStatusFilter.SelectedIndex = 0; _zoneFilter = ""; _currentPage = 1; ApplyFilters(); }
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        /// <summary>
        /// Tiles are Borders whose Tag names the zone; clicking the active tile toggles the filter
        /// off.
        /// </summary>
        private void Zone_Click(object s, MouseButtonEventArgs e) { if (s is Border b && b.Tag is string tag) { _zoneFilter = _zoneFilter == tag ? "" : tag; _currentPage = 1; ApplyFilters(); } }

        /// <summary>
        /// An empty code opens the checklist page for a new record.
        /// </summary>
        private void BtnAdd_Click(object s, RoutedEventArgs e) => OpenChecklist("");

        private void DgOnboard_DoubleClick(object s, MouseButtonEventArgs e)
        {
            if (dgOnboard.SelectedItem is OnboardRow r) OpenChecklist(r.onboard_code);
        }

        private void OpenChecklist(string code)
        {
            try
            {
                // The checklist page is hosted in a borderless, transparent, fixed-size modal
                // window centered on its owner.
                var page = new OnboardingChecklistPage(code);
                var win = new Window
                {
                    Title = _language == 0 ? "إنشاء إعلان وظيفي" : "Create Job Posting",
                    Content = page, Width = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle = WindowStyle.None, AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent, ResizeMode = ResizeMode.NoResize
                };
                // The host window is stored in the page's Tag, giving the page a reference to the
                // window that contains it.
                page.Tag = win;
                // Reloading on close makes any changes made in the checklist appear in the grid
                // and the tiles.
                win.Closed += (s, ev) => LoadData();
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing does nothing when no rows pass the filters; it prints all filtered
                // rows, not just the visible page.
                if (_filteredRows.Count == 0) return;
                App.doc_orin = "1";
                // The report is driven by shared static fields on App, so each of them is reset
                // here before this report's values are set.
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Report column titles reuse the grid headers, so the printout follows the current
                // language; only six of the grid's columns are included.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmployee.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept.Header?.ToString() ?? ""; App.rep_cols[4] = colStart.Header?.ToString() ?? "";
                App.rep_cols[5] = colTasks.Header?.ToString() ?? ""; App.rep_cols[6] = colStatus.Header?.ToString() ?? "";
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 8; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 2.5;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2.5;
                // Columns 7 through 26 get zero width so that only the six filled columns take
                // space.
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Each data array gets one slot more than the row count; only indexes 0 through
                // count-1 are filled, and only data1 to data6 receive values.
                int arSize = _filteredRows.Count + 1;
                App.data1 = new string[arSize]; App.data2 = new string[arSize]; App.data3 = new string[arSize]; App.data4 = new string[arSize];
                App.data5 = new string[arSize]; App.data6 = new string[arSize]; App.data7 = new string[arSize]; App.data8 = new string[arSize];
                App.data9 = new string[arSize]; App.data10 = new string[arSize]; App.data11 = new string[arSize]; App.data12 = new string[arSize];
                App.data13 = new string[arSize]; App.data14 = new string[arSize]; App.data15 = new string[arSize]; App.data16 = new string[arSize];
                App.data17 = new string[arSize]; App.data18 = new string[arSize]; App.data19 = new string[arSize]; App.data20 = new string[arSize];
                App.data21 = new string[arSize]; App.data22 = new string[arSize]; App.data23 = new string[arSize]; App.data24 = new string[arSize];
                App.data25 = new string[arSize]; App.data26 = new string[arSize];
                App.datasignature1 = new string[arSize]; App.datasignature2 = new string[arSize]; App.datasignature3 = new string[arSize];
                App.datasignature4 = new string[arSize]; App.datasignature5 = new string[arSize]; App.datasignature6 = new string[arSize];
                App.datasignature7 = new string[arSize]; App.datasignature8 = new string[arSize]; App.datasignature9 = new string[arSize];
                App.datasignature10 = new string[arSize]; App.datasignature11 = new string[arSize]; App.datasignature12 = new string[arSize];
                App.datasignature13 = new string[arSize]; App.datasignature14 = new string[arSize];
                App.datalast1 = new string[arSize]; App.datalast2 = new string[arSize]; App.datalast3 = new string[arSize]; App.datalast4 = new string[arSize];
                App.datalast5 = new string[arSize]; App.datalast6 = new string[arSize]; App.datalast7 = new string[arSize]; App.datalast8 = new string[arSize];
                App.datalast9 = new string[arSize]; App.datalast10 = new string[arSize]; App.datalast11 = new string[arSize]; App.datalast12 = new string[arSize];
                App.datalast13 = new string[arSize]; App.datalast14 = new string[arSize];
                App.data_back_color = new System.Drawing.Color[arSize]; App.data_Fore_color = new System.Drawing.Color[arSize];
                for (int k = 0; k < _filteredRows.Count; k++)
                {
                    var r = _filteredRows[k];
                    App.data1[k] = r.onboard_code; App.data2[k] = r.employee_name; App.data3[k] = r.department_name;
                    App.data4[k] = r.start_date; App.data5[k] = r.tasks_display; App.data6[k] = r.status_display;
                }
                App.ReportName = txtPageTitle.Text;
                var pv = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                // The preview uses the theme last passed to ApplyTheme.
                pv.ApplyTheme(_isDarkMode);
                pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var win = new OnboardingHelpWindow(_language);
            // Any failure while setting the owner is ignored, so the help window still opens
            // without one.
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }

        /// <summary>
        /// Minimizing only collapses this control; its state and loaded data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            // Inside the desktop shell the page is closed through the shell; otherwise its own
            // window is closed, and as a last resort it is detached from a ContentControl parent.
            if (win is desktop desktop) { desktop.CloseCurrentPage(); return; }
            if (win != null) { win.Close(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is swallowed so the status bar text and indicator still update.
            try { Toast.Status(this, msg, ok); } catch { /* ignore toast errors */ }
            txtStatus.Text = msg;
            // The indicator dot takes one of two brushes, chosen by the ok flag.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Public theme entry point from IThemeable; it replaces the shared brushes in this
        /// control's resources and records the mode for the print preview.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses a hex color string and returns a new brush on every call.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            // Setting the flow direction mirrors the whole control's layout for Arabic.
            this.FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = isAr ? "التهيئة للعمل" : "Onboarding";
            txtPageSubtitle.Text = isAr ? "متابعة عملية تهيئة الموظفين الجدد" : "Track new employee onboarding process";
            txtAddBtn.Text = isAr ? "تهيئة" : "Onboard";
            lblKAll.Text = isAr ? "الإجمالي" : "Total";
            lblKPending.Text = isAr ? "قيد الانتظار" : "Pending";
            lblKProgress.Text = isAr ? "جارية" : "In Progress";
            lblKCompleted.Text = isAr ? "مكتملة" : "Completed";
            lblKOverdue.Text = isAr ? "متأخرة" : "Overdue";
            lblKCancelled.Text = isAr ? "ملغاة" : "Cancelled";
            // Grid headers set here are also copied into the printed report's column titles.
            colCode.Header = isAr ? "الكود" : "Code";
            colEmployee.Header = isAr ? "الموظف" : "Employee";
            colDept.Header = isAr ? "القسم" : "Dept";
            colStart.Header = isAr ? "تاريخ البدء" : "Start";
            colProgress.Header = isAr ? "التقدم" : "Progress";
            colTasks.Header = isAr ? "المهام" : "Tasks";
            colStatus.Header = isAr ? "الحالة" : "Status";
            colDue.Header = isAr ? "الموعد" : "Due";
            txtEmpty.Text = isAr ? "لا توجد عمليات تهيئة" : "No onboarding records";
            txtStatus.Text = isAr ? "جاهز" : "Ready";
        }
    }
}

/*
 * Builds a department performance report page. Picking a department runs one profile query and
 * three list queries (employee goals, department goals and reviews), each filling a ReportRow
 * list. ShowTab binds the active list to the grid, relabels the seven columns, and computes
 * completed, overdue and average-progress figures from the two goal lists. Printing reads the
 * column headers that ShowTab set, copies the active list into App's shared report arrays and
 * header fields, and then opens a modal preview. The lists, the department fields and _activeTab
 * are shared state, so the lists must be loaded before ShowTab runs, and ShowTab must run before
 * printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Stimulsoft.Report;
using Work_Hub.Interfaces;
using Work_Hub.Windows;

namespace Work_Hub.Performance.Performance4
{
    /// <summary>
    /// تقرير أداء القسم — يعرض أهداف القسم + أهداف الموظفين + المراجعات
    /// الطباعة بـ PrintPreviewWindow مع App.rep_* و App.data*
    /// </summary>
    public partial class DepartmentReportPages : UserControl, IThemeable
    {
        /// <summary>
        /// Every label choice in this class treats 0 as Arabic and any other value as English. The
        /// field is readonly, so a later change to App.Language has no effect on an open page.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Zero means no department is selected. CmbDept_Changed sets it from the combo tag, and
        /// BtnPrint_Click refuses to print while it is zero.
        /// </summary>
        private int _selectedDeptCode;
        private bool _isDarkMode;
        /// <summary>
        /// Only "dept" and "reviews" are matched by name in the switches. Any other value, "emp"
        /// included, falls to the employee-goal list.
        /// </summary>
        private string _activeTab = "emp"; // emp | dept | reviews
        /// <summary>
        /// Each loader clears and refills the same list instance after its query returns, and
        /// ShowTab then assigns that list to the grid.
        /// </summary>
        private List<ReportRow> _empGoals = new();
        private List<ReportRow> _deptGoals = new();
        private List<ReportRow> _reviews = new();
        /// <summary>
        /// Set only by LoadProfile and read by the print header, so these keep their last values
        /// until another department's profile loads.
        /// </summary>
        private string _deptName = "", _deptManager = "";
        /// <summary>
        /// The count of active employees in the department, shown on the profile card and printed
        /// on the goal-tab summary line.
        /// </summary>
        private int _deptEmpCount;

        public DepartmentReportPages()
        {
            InitializeComponent();
            // When the permission gate returns false, language, theme and the department list are
            // never set up, so the combo box stays empty.
            if (!Services.PermissionGate.RequireReportAccess(this, "performance", true)) return;
            // Button permissions are applied on every Loaded event rather than once here.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "performance");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // ApplyLanguage runs first so the grid headers and labels are localized before any
            // data arrives. LoadDepts also reads _language, for its placeholder text and name
            // column.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadDepts();
        }

        // ========== الأقسام ==========
        private void LoadDepts()
        {
            // Slot 0 is always the placeholder, whose Tag "0" parses to zero in CmbDept_Changed
            // and routes to ClearAll.
            cmbDept.Items.Clear();
            cmbDept.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "-- اختر القسم --" : "-- Select Department --",
                Tag = "0"
            });
            try
            {
                // The same language-picked column supplies both the display name and the sort
                // order, so departments are listed alphabetically in the active language.
                string col = _language == 0 ? "aname" : "ename";
                var dt = Data.DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {col} as dname FROM departments WHERE is_active = 1 ORDER BY {col}");
                // The department code travels as a string in Tag and is parsed back to an int when
                // the selection changes.
                foreach (System.Data.DataRow row in dt.Rows)
                    cmbDept.Items.Add(new ComboBoxItem { Content = row["dname"]?.ToString(), Tag = row["code"]?.ToString() });
            }
            catch { }
            // Starts on the placeholder, so no department data is loaded until the user chooses
            // one.
            cmbDept.SelectedIndex = 0;
        }

        private void CmbDept_Changed(object sender, SelectionChangedEventArgs e)
        {
            // A null tag or a non-numeric tag gives 0, which is treated the same as the
            // placeholder.
            _selectedDeptCode = int.TryParse((cmbDept.SelectedItem as ComboBoxItem)?.Tag?.ToString(), out int c) ? c : 0;
            if (_selectedDeptCode == 0) { ClearAll(); return; }

            // The four loaders each run their own query and swallow their own errors, so one
            // failing query does not stop the others.
            LoadProfile();
            LoadEmpGoals();
            LoadDeptGoals();
            LoadReviews();
            // العرض الافتراضي = أهداف الموظفين
            _activeTab = "emp";
            // Every department change goes back to the employee-goals tab, whichever tab was open
            // before.
            ShowTab();
        }

        /// <summary>
        /// Empties all three lists and hides the profile, progress and tab cards, so a deselected
        /// department leaves no stale grid rows.
        /// </summary>
        private void ClearAll()
        {
            _empGoals.Clear(); _deptGoals.Clear(); _reviews.Clear();
            dgReport.ItemsSource = null;
            cardProfile.Visibility = cardProgressBar.Visibility = cardTabs.Visibility = Visibility.Collapsed;
            txtRowCount.Text = "";
        }

        // ========== معلومات القسم ==========
        private void LoadProfile()
        {
            try
            {
                string dCol = _language == 0 ? "aname" : "ename";
                string mCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The manager is joined with LEFT JOIN and wrapped in ISNULL, so a department
                // without a manager still returns one row with an empty name. The correlated
                // subquery counts only active employees.
                var dt = Data.DatabaseHelper.ExecuteQuery($@"
                    SELECT d.{dCol} as dname, ISNULL(e.{mCol},'') as mgr_name,
                           (SELECT COUNT(*) FROM employees WHERE dept_id = d.code AND is_active = 1) as emp_count
                    FROM departments d
                    LEFT JOIN employees e ON e.emp_code = d.manager_emp_id
                    WHERE d.code = {_selectedDeptCode}");
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    _deptName = r["dname"]?.ToString() ?? "";
                    _deptManager = r["mgr_name"]?.ToString() ?? "";
                    // A NULL count becomes 0 instead of throwing in Convert.ToInt32.
                    _deptEmpCount = r["emp_count"] != DBNull.Value ? Convert.ToInt32(r["emp_count"]) : 0;
                    txtDeptName.Text = _deptName;
                    // An empty manager name shows a localized "no manager" text after the icon.
                    txtDeptManager.Text = !string.IsNullOrEmpty(_deptManager)
                        ? $"👔 {_deptManager}" : $"👔 {(_language == 0 ? "بدون مدير" : "No Manager")}";
                    txtDeptEmpCount.Text = _language == 0
                        ? $"👥 {_deptEmpCount} موظف" : $"👥 {_deptEmpCount} Employees";
                    // The profile card is made visible only when the department row was found.
                    // When it is not found, the card keeps whatever visibility it had.
                    cardProfile.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        // ========== أهداف الموظفين ==========
        private void LoadEmpGoals()
        {
            try
            {
                string nCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The INNER JOIN keeps only goals whose employee row exists and is active in this
                // department. Rows are sorted by employee name and then by goal title.
                var dt = Data.DatabaseHelper.ExecuteQuery($@"
                    SELECT g.goal_title, g.category, g.priority, g.goal_status,
                           g.progress_percent, g.target_date,
                           e.{nCol} as emp_name
                    FROM employee_goals g
                    INNER JOIN employees e ON e.emp_code = g.employee_id
                    WHERE e.dept_id = {_selectedDeptCode}
                          AND g.is_active = 1 AND e.is_active = 1
                    ORDER BY e.{nCol}, g.goal_title");
                // Cleared after the query returns, just before the refill.
                _empGoals.Clear();
                // Col3 to Col5 hold localized labels (category and priority with emoji), while
                // Status, Priority, Progress and TargetDate keep the raw values used for
                // statistics, overdue checks and print colours. A database NULL arrives as DBNull,
                // whose ToString is an empty string, so a NULL priority still lands in the Medium
                // branch of GetPriorityLabel. Col6 formats progress with F0, so 66.7 becomes
                // "67%". Col7 is the target date as yyyy-MM-dd, or a dash when it is NULL.
                foreach (System.Data.DataRow r in dt.Rows)
                    _empGoals.Add(new ReportRow
                    {
                        Col1 = r["emp_name"]?.ToString() ?? "",
                        Col2 = r["goal_title"]?.ToString() ?? "",
                        Col3 = GetCategoryLabel(r["category"]?.ToString() ?? ""),
                        Col4 = GetPriorityLabel(r["priority"]?.ToString() ?? "Medium"),
                        Col5 = GetGoalStatusLabel(r["goal_status"]?.ToString() ?? "NotStarted"),
                        Progress = r["progress_percent"] != DBNull.Value ? Convert.ToDecimal(r["progress_percent"]) : 0,
                        Status = r["goal_status"]?.ToString() ?? "NotStarted",
                        Priority = r["priority"]?.ToString() ?? "Medium",
                        TargetDate = r["target_date"] != DBNull.Value ? Convert.ToDateTime(r["target_date"]) : (DateTime?)null,
                        Col6 = $"{(r["progress_percent"] != DBNull.Value ? Convert.ToDecimal(r["progress_percent"]) : 0):F0}%",
                        Col7 = r["target_date"] != DBNull.Value ? $"{Convert.ToDateTime(r["target_date"]):yyyy-MM-dd}" : "—"
                    });
            }
            catch { }
        }

        // ========== أهداف القسم ==========
        private void LoadDeptGoals()
        {
            try
            {
                string aCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // A LEFT JOIN on the assignee keeps unassigned department goals, and ISNULL turns
                // their name into an empty string. The row shape matches the employee-goal rows,
                // so the same columns, statistics and print path apply.
                var dt = Data.DatabaseHelper.ExecuteQuery($@"
                    SELECT g.goal_title, g.category, g.priority, g.goal_status,
                           g.progress_percent, g.target_date,
                           ISNULL(e.{aCol},'') as assigned_name
                    FROM department_goals g
                    LEFT JOIN employees e ON e.emp_code = g.assigned_to
                    WHERE g.dept_id = {_selectedDeptCode} AND g.is_active = 1
                    ORDER BY g.goal_title");
                // Refilled the same way as _empGoals, with the assignee name in Col1 in place of
                // the goal owner.
                _deptGoals.Clear();
                foreach (System.Data.DataRow r in dt.Rows)
                    _deptGoals.Add(new ReportRow
                    {
                        Col1 = r["assigned_name"]?.ToString() ?? "—",
                        Col2 = r["goal_title"]?.ToString() ?? "",
                        Col3 = GetCategoryLabel(r["category"]?.ToString() ?? ""),
                        Col4 = GetPriorityLabel(r["priority"]?.ToString() ?? "Medium"),
                        Col5 = GetGoalStatusLabel(r["goal_status"]?.ToString() ?? "NotStarted"),
                        Progress = r["progress_percent"] != DBNull.Value ? Convert.ToDecimal(r["progress_percent"]) : 0,
                        Status = r["goal_status"]?.ToString() ?? "NotStarted",
                        Priority = r["priority"]?.ToString() ?? "Medium",
                        TargetDate = r["target_date"] != DBNull.Value ? Convert.ToDateTime(r["target_date"]) : (DateTime?)null,
                        Col6 = $"{(r["progress_percent"] != DBNull.Value ? Convert.ToDecimal(r["progress_percent"]) : 0):F0}%",
                        Col7 = r["target_date"] != DBNull.Value ? $"{Convert.ToDateTime(r["target_date"]):yyyy-MM-dd}" : "—"
                    });
            }
            catch { }
        }

        // ========== المراجعات ==========
        private void LoadReviews()
        {
            try
            {
                string nCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The WHERE test on e.dept_id drops any review whose employee row is not found,
                // because that column would be NULL. Employee active flags are not checked here.
                // Rows come newest first by review date.
                var dt = Data.DatabaseHelper.ExecuteQuery($@"
                    SELECT r.review_code, r.review_type, r.review_date,
                           r.overall_score, r.overall_rating, r.status,
                           ISNULL(e.{nCol},'') as emp_name,
                           ISNULL(rv.{nCol},'') as reviewer_name
                    FROM performance_reviews r
                    LEFT JOIN employees e ON e.emp_code = r.emp_id
                    LEFT JOIN employees rv ON rv.emp_code = r.reviewer_id
                    WHERE e.dept_id = {_selectedDeptCode}
                        AND r.emp_id IS NOT NULL AND r.review_code IS NOT NULL
                    ORDER BY r.review_date DESC");
                _reviews.Clear();
                // Review rows use Col1 to Col7 for employee, reviewer, type, date, score, stars
                // and status. The score is formatted with F1, so 3.46 becomes "3.5". Progress and
                // TargetDate are left at their defaults, so IsOverdue is always false for these
                // rows.
                foreach (System.Data.DataRow r in dt.Rows)
                    _reviews.Add(new ReportRow
                    {
                        Col1 = r["emp_name"]?.ToString() ?? "",
                        Col2 = r["reviewer_name"]?.ToString() ?? "",
                        Col3 = GetReviewTypeLabel(r["review_type"]?.ToString() ?? ""),
                        Col4 = r["review_date"] != DBNull.Value ? $"{Convert.ToDateTime(r["review_date"]):yyyy-MM-dd}" : "—",
                        Col5 = r["overall_score"] != DBNull.Value ? $"{Convert.ToDecimal(r["overall_score"]):F1}" : "—",
                        Col6 = r["overall_rating"] != DBNull.Value ? GetStarStr(Convert.ToInt32(r["overall_rating"])) : "—",
                        Col7 = GetReviewStatusLabel(r["status"]?.ToString() ?? "Draft"),
                        Status = r["status"]?.ToString() ?? "Draft"
                    });
            }
            catch { }
        }

        // ========== التبويبات ==========
        private void BtnTabEmpGoals_Click(object s, RoutedEventArgs e) { _activeTab = "emp"; ShowTab(); }
        /// <summary>
        /// The tab buttons only change _activeTab and rebuild the view from the lists already
        /// loaded. They do not query the database again.
        /// </summary>
        private void BtnTabDeptGoals_Click(object s, RoutedEventArgs e) { _activeTab = "dept"; ShowTab(); }
        private void BtnTabReviews_Click(object s, RoutedEventArgs e) { _activeTab = "reviews"; ShowTab(); }

        /// <summary>
        /// Rebinds the grid, restyles the tabs, relabels the columns, recomputes the statistics and
        /// the progress bar, and shows the cards. It runs after each department load and each tab
        /// click.
        /// </summary>
        private void ShowTab()
        {
            // The review tab is the only one with a different column meaning. The two goal tabs
            // share a layout.
            bool isReviews = _activeTab == "reviews";
            var list = _activeTab switch
            {
                "dept" => _deptGoals,
                "reviews" => _reviews,
                _ => _empGoals
            };
            dgReport.ItemsSource = list;

            // تحديث ألوان التبويبات
            var onBg = ToBrush("#059669");
            var offBg = ToBrush("#F1F5F9");
            btnTabEmpGoals.Template = MakeTabTemplate(_activeTab == "emp" ? onBg : offBg);
            btnTabDeptGoals.Template = MakeTabTemplate(_activeTab == "dept" ? onBg : offBg);
            btnTabReviews.Template = MakeTabTemplate(_activeTab == "reviews" ? onBg : offBg);
            txtTabEmp.Foreground = _activeTab == "emp" ? System.Windows.Media.Brushes.White : ToBrush("#64748B");
            txtTabDept.Foreground = _activeTab == "dept" ? System.Windows.Media.Brushes.White : ToBrush("#64748B");
            txtTabReviews.Foreground = _activeTab == "reviews" ? System.Windows.Media.Brushes.White : ToBrush("#64748B");

            // تحديث أعمدة الـ DataGrid حسب التبويب النشط
            if (isReviews)
            {
                // For the review tab the seven columns are relabelled to employee, reviewer, type,
                // date, score, rating and status, to match how LoadReviews fills Col1 to Col7.
                col1.Header = _language == 0 ? "الموظف" : "Employee";
                col2.Header = _language == 0 ? "المراجع" : "Reviewer";
                col3.Header = _language == 0 ? "النوع" : "Type";
                col4.Header = _language == 0 ? "التاريخ" : "Date";
                col5.Header = _language == 0 ? "التقييم" : "Score";
                col6.Header = _language == 0 ? "الدرجة" : "Rating";
                col7.Header = _language == 0 ? "الحالة" : "Status";
            }
            else
            {
                // On the goal tabs only the first header depends on the tab: the goal owner for
                // employee goals, and the assignee for department goals.
                col1.Header = _activeTab == "emp" ? (_language == 0 ? "الموظف" : "Employee") : (_language == 0 ? "المسؤول" : "Assigned To");
                col2.Header = _language == 0 ? "عنوان الهدف" : "Goal Title";
                col3.Header = _language == 0 ? "التصنيف" : "Category";
                col4.Header = _language == 0 ? "الأولوية" : "Priority";
                col5.Header = _language == 0 ? "الحالة" : "Status";
                col6.Header = _language == 0 ? "التقدم %" : "Progress";
                col7.Header = _language == 0 ? "الاستهداف" : "Target";
            }

            // إحصائيات مجمعة
            var all = new List<ReportRow>();
            all.AddRange(_empGoals); all.AddRange(_deptGoals);
            int done = all.Count(r => r.Status == "Completed");
            int overdue = all.Count(r => r.IsOverdue);
            // Average progress over every goal row, or 0 when there are none. For example,
            // employee goals at 100 and 50 plus one department goal at 0 give (100+50+0)/3 = 50,
            // shown as "50%".
            decimal avg = all.Count > 0 ? all.Average(r => r.Progress) : 0;
            txtStatDone.Text = done.ToString();
            txtStatOverdue.Text = overdue.ToString();
            txtStatAvg.Text = $"{avg:F0}%";
            txtDeptGoalCount.Text = _language == 0
                ? $"🎯 {_empGoals.Count} هدف موظف + {_deptGoals.Count} هدف قسم + {_reviews.Count} مراجعة"
                : $"🎯 {_empGoals.Count} Emp + {_deptGoals.Count} Dept Goals + {_reviews.Count} Reviews";

            // شريط الإنجاز
            txtOverallPct.Text = $"{avg:F0}%";
            // Three colour bands for the average: 80 or more uses the first colour, 50 to below 80
            // the second, and anything lower the third. For example, 85 gives the first, 60 the
            // second and 30 the third.
            string fc = avg >= 80 ? "#16A34A" : (avg >= 50 ? "#F59E0B" : "#EF4444");
            progressFill.Background = ToBrush(fc);
            txtOverallPct.Foreground = ToBrush(fc);
            try
            {
                // The fill width is the parent Grid width times avg/100, so a 400-wide parent at
                // 75% gives 300. If the parent has not been laid out yet (ActualWidth is 0), the
                // width is set later from a Loaded handler instead.
                var p = progressFill.Parent as Grid;
                if (p != null && p.ActualWidth > 0)
                    progressFill.Width = p.ActualWidth * (double)(avg / 100);
                else progressFill.Loaded += (s2, e2) =>
                {
                    var pp = progressFill.Parent as Grid;
                    if (pp != null) progressFill.Width = pp.ActualWidth * (double)(avg / 100);
                };
            }
            catch { }

            // إظهار بطاقات العناصر بعد تحميل البيانات
            cardProgressBar.Visibility = Visibility.Visible;
            // The progress card is shown whenever a department is loaded. The tab card is shown
            // only if at least one of the three lists has rows.
            cardTabs.Visibility = _empGoals.Count > 0 || _deptGoals.Count > 0 || _reviews.Count > 0
                ? Visibility.Visible : Visibility.Collapsed;

            // Counts only the rows of the active tab's list, not the combined total.
            txtRowCount.Text = _language == 0 ? $"عدد السجلات: {list.Count}" : $"Records: {list.Count}";
            UpdateStatus(_language == 0 ? "جاهز" : "Ready", true);
        }

        /// <summary>
        /// Builds a Button template of a rounded, padded Border around a ContentPresenter, filled
        /// with the given brush. Assigning it replaces the button's whole visual tree.
        /// </summary>
        private static ControlTemplate MakeTabTemplate(System.Windows.Media.SolidColorBrush bg)
        {
            var tmpl = new ControlTemplate(typeof(Button));
            var bord = new FrameworkElementFactory(typeof(Border));
            bord.SetValue(Border.BackgroundProperty, bg);
            bord.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            bord.SetValue(Border.PaddingProperty, new Thickness(16, 8, 16, 8));
            bord.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            tmpl.VisualTree = bord;
            return tmpl;
        }

        // ====================================================================
        // طباعة التقرير
        // ====================================================================
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the active list is empty or no department is selected.
            var list = _activeTab switch { "dept" => _deptGoals, "reviews" => _reviews, _ => _empGoals };
            if (list.Count == 0 || _selectedDeptCode == 0) return;
            try
            {
                bool isAr = _language == 0;
                string tabLabel = _activeTab switch
                {
                    "dept" => isAr ? "أهداف القسم" : "Department Goals",
                    "reviews" => isAr ? "مراجعات الأداء" : "Performance Reviews",
                    _ => isAr ? "أهداف الموظفين" : "Employee Goals"
                };

                // ===== إعداد متغيرات الرأس =====
                App.rep_hed1 = txtPageTitle.Text + " - " + _deptName;
                App.rep_sub_hed1 = tabLabel;
                App.rep_sub_hed2 = !string.IsNullOrEmpty(_deptManager)
                    ? $"{(isAr ? "المدير" : "Manager")}: {_deptManager}" : "";

                // شريط الملخص في السطر الثالث
                var all = new List<ReportRow>();
                all.AddRange(_empGoals); all.AddRange(_deptGoals);
                // Taken over both goal lists, so on a goal tab the printed average can differ from
                // the done and overdue counts, which are counted over the active list only.
                decimal avgPct = all.Count > 0 ? all.Average(r => r.Progress) : 0;

                // The review summary counts Draft, Submitted and Acknowledged rows. Pending and
                // any other status are included only in the total.
                if (_activeTab == "reviews")
                {
                    int draft = _reviews.Count(r => r.Status == "Draft");
                    int submitted = _reviews.Count(r => r.Status == "Submitted");
                    int acked = _reviews.Count(r => r.Status == "Acknowledged");
                    App.rep_sub_hed3 = isAr
                        ? $"إجمالي المراجعات: {_reviews.Count}  |  مسودة: {draft}  |  مرسل: {submitted}  |  معتمد: {acked}"
                        : $"Total Reviews: {_reviews.Count}  |  Draft: {draft}  |  Submitted: {submitted}  |  Ack: {acked}";
                }
                else
                {
                    int done = list.Count(r => r.Status == "Completed");
                    int overdue = list.Count(r => r.IsOverdue);
                    App.rep_sub_hed3 = isAr
                        ? $"الموظفين: {_deptEmpCount}  |  إجمالي: {list.Count}  |  مكتمل: {done}  |  متأخر: {overdue}  |  متوسط: {avgPct:F0}%"
                        : $"Employees: {_deptEmpCount}  |  Total: {list.Count}  |  Done: {done}  |  Overdue: {overdue}  |  Avg: {avgPct:F0}%";
                }
                App.rep_sub_hed4 = "";

                // ===== ضبط أعمدة Stimulsoft =====
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                App.doc_orin = "2";

                // الأعمدة الديناميكية
                App.rep_cols_w[1] = 6.0;   // الموظف / المسؤول
                App.rep_cols_w[2] = 6.0;   // عنوان الهدف / المراجع
                App.rep_cols_w[3] = 3.5;   // التصنيف / النوع
                App.rep_cols_w[4] = 3.5;   // الأولوية / التاريخ
                App.rep_cols_w[5] = 3.5;   // الحالة / التقييم
                App.rep_cols_w[6] = 3.5;   // التقدم % / الدرجة
                App.rep_cols_w[7] = 3.0;   // الاستهداف / الحالة

                // تسميات الأعمدة (تتغير لتبويب المراجعات)
                App.rep_cols[1] = col1.Header?.ToString() ?? "";
                App.rep_cols[2] = col2.Header?.ToString() ?? "";
                App.rep_cols[3] = col3.Header?.ToString() ?? "";
                App.rep_cols[4] = col4.Header?.ToString() ?? "";
                App.rep_cols[5] = col5.Header?.ToString() ?? "";
                App.rep_cols[6] = col6.Header?.ToString() ?? "";
                App.rep_cols[7] = col7.Header?.ToString() ?? "";

                // مصفوفات البيانات
                int cnt = list.Count + 1;
                InitPrintArrays(cnt);

                // Rows are written at the same index in every data array, so row i of the preview
                // is built from data1[i] to data7[i] and its colour entries.
                for (int i = 0; i < list.Count; i++)
                {
                    var r = list[i];
                    App.data1[i] = r.Col1;
                    App.data2[i] = r.Col2;
                    // ===== التصنيف: استخراج النص العربي/الإنجليزي الصافي =====
                    App.data3[i] = _activeTab == "reviews"
                        ? r.Col3
                        : GetCategoryPrint(r.Col3);   // ← نص فقط بدون إيموجي
                    App.data4[i] = _activeTab == "reviews"
                        ? r.Col4
                        : GetPriorityPrint(r.Col4);   // ← نص فقط بدون إيموجي
                    App.data5[i] = r.Col5;
                    // النجوم: Stimulsoft لا يعرض ★ بشكل صحيح — نحوّلها إلى *
                    App.data6[i] = _activeTab == "reviews"
                        ? r.Col6.Replace("★", "*")
                        : r.Col6;
                    App.data7[i] = r.Col7;
                    // Review colours depend only on status. Draft and Acknowledged get their own
                    // pair, and every other status gets default(Color).
                    if (_activeTab == "reviews")
                    {
                        // ألوان صفوف المراجعات حسب الحالة
                        (App.data_back_color[i], App.data_Fore_color[i]) = r.Status switch
                        {
                            "Draft" => (System.Drawing.Color.FromArgb(0xFE, 0xF3, 0xC7), System.Drawing.Color.FromArgb(0x92, 0x40, 0x0E)),
                            "Acknowledged" => (System.Drawing.Color.FromArgb(0xD1, 0xFA, 0xE5), System.Drawing.Color.FromArgb(0x16, 0xA3, 0x4A)),
                            _ => default
                        };
                    }
                    else
                    {
                        // On goal tabs an overdue row takes the first colour pair and a completed
                        // row the second. IsOverdue already excludes Completed, so a row can never
                        // qualify for both. Other rows keep the freshly allocated default colours.
                        if (r.IsOverdue)
                        {
                            App.data_back_color[i] = System.Drawing.Color.FromArgb(0xFE, 0xE2, 0xE2);
                            App.data_Fore_color[i] = System.Drawing.Color.FromArgb(0xDC, 0x26, 0x26);
                        }
                        else if (r.Status == "Completed")
                        {
                            App.data_back_color[i] = System.Drawing.Color.FromArgb(0xD1, 0xFA, 0xE5);
                            App.data_Fore_color[i] = System.Drawing.Color.FromArgb(0x16, 0xA3, 0x4A);
                        }
                    }
                }

                // تنظيف الأعمدة غير المستخدمة (8-26)
                for (int i = 8; i <= 26; i++)
                {
                    App.rep_cols_h[i] = -10;
                    App.rep_cols_w[i] = 0;
                }

                // The same title-plus-department text becomes both App.ReportName and the
                // preview's title argument.
                string reportName = txtPageTitle.Text + " - " + _deptName;
                App.ReportName = reportName;
                var preview = new Tools.PrintPreviewWindow("Store_code", reportName);
                // The preview is given this page's current theme flag, and ShowDialog blocks until
                // it is closed.
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Reallocates every shared data, signature, last-row and colour array to the same length,
        /// discarding the previous print's contents. BtnPrint_Click fills only data1 to data7 and
        /// the two colour arrays.
        /// </summary>
        private static void InitPrintArrays(int cnt)
        {
            App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt];
            App.data4 = new string[cnt]; App.data5 = new string[cnt]; App.data6 = new string[cnt];
            App.data7 = new string[cnt]; App.data8 = new string[cnt]; App.data9 = new string[cnt];
            App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt]; App.data13 = new string[cnt];
            App.data14 = new string[cnt]; App.data15 = new string[cnt]; App.data16 = new string[cnt]; App.data17 = new string[cnt];
            App.data18 = new string[cnt]; App.data19 = new string[cnt]; App.data20 = new string[cnt]; App.data21 = new string[cnt];
            App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt]; App.data25 = new string[cnt];
            App.data26 = new string[cnt];
            App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt];
            App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt];
            App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt]; App.datasignature9 = new string[cnt];
            App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
            App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
            App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt];
            App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt];
            App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt];
            App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
            App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
            App.data_back_color = new System.Drawing.Color[cnt];
            App.data_Fore_color = new System.Drawing.Color[cnt];
        }

        // ====================================================================
        // Helper methods
        // ====================================================================
        private string GetGoalStatusLabel(string status) => status switch
        {
            "NotStarted" => _language == 0 ? "لم يبدأ" : "Not Started",
            "InProgress" => _language == 0 ? "قيد التنفيذ" : "In Progress",
            "OnTrack" => _language == 0 ? "على المسار" : "On Track",
            "AtRisk" => _language == 0 ? "في خطر" : "At Risk",
            "Completed" => _language == 0 ? "مكتمل" : "Completed",
            "Cancelled" => _language == 0 ? "ملغي" : "Cancelled",
            _ => status
        };

        /// <summary>
        /// Maps the four known review statuses to localized text. Any other code is shown
        /// unchanged.
        /// </summary>
        private string GetReviewStatusLabel(string status) => status switch
        {
            "Draft" => _language == 0 ? "مسودة" : "Draft",
            "Pending" => _language == 0 ? "بانتظار" : "Pending",
            "Submitted" => _language == 0 ? "مرسل" : "Submitted",
            "Acknowledged" => _language == 0 ? "معتمد" : "Acknowledged",
            _ => status
        };

        /// <summary>
        /// An unknown or empty review type becomes the localized "other" label, not the raw code.
        /// </summary>
        private string GetReviewTypeLabel(string type) => type switch
        {
            "Annual" => _language == 0 ? "سنوي" : "Annual",
            "MidYear" => _language == 0 ? "نصف سنوي" : "Mid-Year",
            "Quarterly" => _language == 0 ? "ربع سنوي" : "Quarterly",
            "Probation" => _language == 0 ? "فترة تجربة" : "Probation",
            _ => _language == 0 ? "أخرى" : "Other"
        };

        /// <summary>
        /// Prefixes each known category with an emoji and a short label. Empty or unknown
        /// categories get the "other" entry. GetCategoryPrint later matches these short labels as
        /// substrings.
        /// </summary>
        private string GetCategoryLabel(string category) => category switch
        {
            "Performance" => $"📈 {(_language == 0 ? "أداء" : "Perf")}",
            "Development" => $"🎓 {(_language == 0 ? "تطوير" : "Dev")}",
            "Project" => $"📊 {(_language == 0 ? "مشروع" : "Proj")}",
            "Financial" => $"💰 {(_language == 0 ? "مالي" : "Fin")}",
            "Service" => $"🤝 {(_language == 0 ? "خدمة" : "Svc")}",
            _ => $"📋 {(_language == 0 ? "أخرى" : "Other")}"
        };

        /// <summary>
        /// Only High and Low are matched exactly. Every other value, empty included, shows as
        /// Medium.
        /// </summary>
        private string GetPriorityLabel(string priority) => priority switch
        {
            "High" => $"🔴 {(_language == 0 ? "عالية" : "High")}",
            "Low" => $"🟢 {(_language == 0 ? "منخفضة" : "Low")}",
            _ => $"🟡 {(_language == 0 ? "متوسطة" : "Medium")}"
        };

        /// <summary>يستخرج النص العربي/الإنجليزي الصافي من تسمية التصنيف للطباعة</summary>
        private string GetCategoryPrint(string displayLabel)
        {
            // Works by substring tests in a fixed order against the display label from
            // GetCategoryLabel. For example, "📊 Proj" fails the first two tests and returns
            // "Project" from the third. A label that matches none of them returns the "other"
            // word.
            if (displayLabel.Contains("أداء") || displayLabel.Contains("Perf"))
                return _language == 0 ? "أداء" : "Performance";
            if (displayLabel.Contains("تطوير") || displayLabel.Contains("Dev"))
                return _language == 0 ? "تطوير" : "Development";
            if (displayLabel.Contains("مشروع") || displayLabel.Contains("Proj"))
                return _language == 0 ? "مشروع" : "Project";
            if (displayLabel.Contains("مالي") || displayLabel.Contains("Fin"))
                return _language == 0 ? "مالي" : "Financial";
            if (displayLabel.Contains("خدمة") || displayLabel.Contains("Svc"))
                return _language == 0 ? "خدمة" : "Service";
            return _language == 0 ? "أخرى" : "Other";
        }

        /// <summary>يستخرج النص العربي/الإنجليزي الصافي من تسمية الأولوية للطباعة</summary>
        private string GetPriorityPrint(string displayLabel)
        {
            // Tests High, then Low. Anything else, including the Medium label, falls through to
            // Medium.
            if (displayLabel.Contains("عالية") || displayLabel.Contains("High"))
                return _language == 0 ? "عالية" : "High";
            if (displayLabel.Contains("منخفضة") || displayLabel.Contains("Low"))
                return _language == 0 ? "منخفضة" : "Low";
            return _language == 0 ? "متوسطة" : "Medium";
        }

        /// <summary>
        /// Ratings 1 to 5 map to that many star characters. Zero, negative or larger values give a
        /// dash.
        /// </summary>
        private static string GetStarStr(int rating) => rating switch
        { 5 => "★★★★★", 4 => "★★★★", 3 => "★★★", 2 => "★★", 1 => "★", _ => "—" };

        /// <summary>
        /// Parses a "#RRGGBB" string into a new SolidColorBrush on every call.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush ToBrush(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// A failure in the toast helper is ignored, so the inline status text and indicator are
        /// still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool isSuccess)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); }
            catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// The help window is modal and owned by the window hosting this page.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
            => new DepartmentReportHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// Only collapses the control. The page and its loaded data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Closes through the desktop host window when there is one. Otherwise it detaches the page
        /// from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop ds) ds.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Part of IThemeable, so a host can call it at any time. The stored flag is later passed
        /// to the print preview.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
                // These are entries in the page's own resource dictionary, swapped with each theme
                // alongside the direct grid brushes.
                Resources["PageBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                Resources["LabelForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#94A3B8"));
                Resources["ValueForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#E2E8F0"));
                dgReport.RowBackground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                dgReport.AlternatingRowBackground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
                dgReport.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#E2E8F0"));
            }
            else
            {
                mainGrid.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["PageBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                Resources["LabelForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#64748B"));
                Resources["ValueForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                dgReport.RowBackground = System.Windows.Media.Brushes.White;
                dgReport.AlternatingRowBackground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F8FAFC"));
                dgReport.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
            }
            // The card backgrounds are set directly, in addition to the CardBackgroundBrush
            // resource.
            var cardBg = isDarkMode ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"))
                           : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            cardHeader.Background = cardBg;
            cardSelector.Background = cardBg;
            cardProfile.Background = cardBg;
            cardProgressBar.Background = cardBg;
            cardTabs.Background = cardBg;
        }

        /// <summary>
        /// Sets right-to-left flow for Arabic and the goal-tab column headers. ShowTab later
        /// replaces the headers when the review tab is active.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "تقرير أداء القسم" : "Department Performance Report";
            txtSubTitle.Text = ar ? "تقرير شامل لأهداف القسم وموظفيه" : "Comprehensive dept goals and employee goals report";
            lblSelectDept.Text = ar ? "اختر القسم:" : "Select Department:";
            lblStatDone.Text = ar ? "مكتمل" : "Done";
            lblStatOverdue.Text = ar ? "متأخر" : "Overdue";
            lblStatAvg.Text = ar ? "متوسط" : "Average";
            lblOverallProgress.Text = ar ? "إنجاز القسم الكلي" : "Overall Dept Progress";
            txtTabEmp.Text = ar ? "👥 أهداف الموظفين" : "👥 Employee Goals";
            txtTabDept.Text = ar ? "🏢 أهداف القسم" : "🏢 Dept Goals";
            txtTabReviews.Text = ar ? "📝 المراجعات" : "📝 Reviews";
            col1.Header = ar ? "الموظف" : "Employee";
            col2.Header = ar ? "عنوان الهدف" : "Goal Title";
            col3.Header = ar ? "التصنيف" : "Category";
            col4.Header = ar ? "الأولوية" : "Priority";
            col5.Header = ar ? "الحالة" : "Status";
            col6.Header = ar ? "التقدم %" : "Progress";
            col7.Header = ar ? "الاستهداف" : "Target";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }

        /// <summary>
        /// One grid row and print row for all three tabs. The meaning of Col1 to Col7 depends on
        /// which loader filled it.
        /// </summary>
        public class ReportRow
        {
            public decimal Progress { get; set; }
            public DateTime? TargetDate { get; set; }
            /// <summary>
            /// True only when a target date exists, is before today, and the status is neither
            /// Completed nor Cancelled. For example, a goal due yesterday and still "InProgress" is
            /// overdue, the same goal marked "Completed" is not, and a goal with no target date
            /// never is.
            /// </summary>
            public bool IsOverdue => TargetDate.HasValue && TargetDate.Value < DateTime.Today
                                     && Status != "Completed" && Status != "Cancelled";
            public string Col1 { get; set; } = "";
            public string Col2 { get; set; } = "";
            public string Col3 { get; set; } = "";
            public string Col4 { get; set; } = "";
            public string Col5 { get; set; } = "";
            public string Col6 { get; set; } = "";
            public string Col7 { get; set; } = "";
            public string Col8 { get; set; } = "";
            public string Col9 { get; set; } = "";
            /// <summary>
            /// These defaults match the fallbacks used by the goal loaders, "NotStarted" and
            /// "Medium".
            /// </summary>
            public string Status { get; set; } = "NotStarted";
            public string Priority { get; set; } = "Medium";
        }
    }
}

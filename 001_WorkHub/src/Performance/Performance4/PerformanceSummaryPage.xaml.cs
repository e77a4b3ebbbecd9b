/*
 * Shows a filterable performance report with two tabs, one for employee goals and one for
 * performance reviews, and a print path for each. The constructor checks report access, applies
 * language and theme, and fills the department filter. On Loaded, it reads both datasets from the
 * database into in-memory lists. ApplyFilters is the single point that narrows the active list by
 * the combo selections, binds it to the shared grid and refreshes the stat cards. ShowTab rebinds
 * the same nine grid columns to the other row type before calling it. Printing copies the filtered
 * rows into static App report fields and opens a print preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Data;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Performance.Performance4
{
    public partial class PerformanceSummaryPage : UserControl, IThemeable
    {
        /// <summary>
        /// Fixed at construction from App.Language; 0 selects Arabic text and the Arabic name
        /// columns, and any other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Kept in step by ApplyTheme, so the print preview opened later uses the same theme.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// One goal row as read by LoadData. Status and Priority keep the raw database codes for
        /// filtering and stats, while the Label properties hold display text.
        /// </summary>
        private class PerfRow
        {
            public string  EmpCode    { get; set; } = "";
            public string  EmpName    { get; set; } = "";
            public int     DeptCode   { get; set; }
            public string  Dept       { get; set; } = "";
            public string  GoalTitle  { get; set; } = "";
            public string  Category   { get; set; } = "";
            public string  Priority   { get; set; } = "Medium";
            public string  Status     { get; set; } = "NotStarted";
            public decimal Progress   { get; set; }
            public DateTime? TargetDate { get; set; }
            public string CategoryLabel { get; set; } = "";
            public string PriorityLabel { get; set; } = "";
            public string StatusLabel   { get; set; } = "";
            /// <summary>
            /// F0 rounds to a whole number, so a progress of 72.6 shows as 73%.
            /// </summary>
            public string ProgressStr   => $"{Progress:F0}%";
            /// <summary>
            /// A missing target date shows as a dash; otherwise only the date part is shown, for
            /// example 2-digit month and day after the year.
            /// </summary>
            public string TargetStr     => TargetDate.HasValue ? $"{TargetDate:yyyy-MM-dd}" : "—";
            /// <summary>
            /// A goal counts as overdue only when it has a target date before today and is neither
            /// Completed nor Cancelled. A goal due today is not yet overdue, and a goal with no
            /// date never is.
            /// </summary>
            public bool   IsOverdue     => TargetDate.HasValue && TargetDate.Value < DateTime.Today
                                        && Status != "Completed" && Status != "Cancelled";
        }
        /// <summary>
        /// One review row from LoadReviews. Its display fields are formatted once at load time, and
        /// Status keeps the raw code for the stats and the print colours.
        /// </summary>
        private class RevRow
        {
            public string EmpCode    { get; set; } = "";
            public string EmpName    { get; set; } = "";
            public int    DeptCode   { get; set; }
            public string Dept       { get; set; } = "";
            public string ReviewCode { get; set; } = "";
            public string Reviewer   { get; set; } = "";
            public string ReviewType { get; set; } = "";
            public string DateStr    { get; set; } = "";
            public string ScoreStr   { get; set; } = "";
            public string RatingStr  { get; set; } = "";
            public string StatusLabel{ get; set; } = "";
            public string Status     { get; set; } = "Draft";
        }

        /// <summary>
        /// Only ever set to "goals" or "reviews" by the tab buttons; ApplyFilters, the stats and
        /// printing all branch on it.
        /// </summary>
        private string _activeTab = "goals";

        /// <summary>
        /// Full results of the last load. The _filtered lists are rebuilt from these by
        /// ApplyFilters, and the grid, the stats and printing all read those filtered lists.
        /// </summary>
        private List<PerfRow>   _allRows      = new();
        private List<PerfRow>   _filtered     = new();
        private List<RevRow>    _allReviews   = new();
        private List<RevRow>    _filteredReviews = new();

        public PerformanceSummaryPage()
        {
            InitializeComponent();
            // If report access is refused, the constructor stops here. No language, theme, filter
            // or data setup happens, and neither Loaded handler is attached.
            if (!PermissionGate.RequireReportAccess(this, "performance", true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "performance");
            // Language is read before ApplyLanguage and LoadDeptFilter, which both depend on it
            // for their text and column choice.
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadDeptFilter();
            // Data loads on Loaded, not in the constructor. LoadData ends with ApplyFilters, which
            // binds the goals list because the page starts on the goals tab; LoadReviews only
            // fills the reviews list for later use.
            Loaded += (s, e) => { LoadData(); LoadReviews(); };
        }

        /// <summary>
        /// Rebuilds the department combo with an all-departments entry tagged "0" first, then one
        /// entry per active department tagged with its code. ApplyFilters compares these tags as
        /// text with each row's DeptCode.
        /// </summary>
        private void LoadDeptFilter()
        {
            cmbDept.Items.Clear();
            cmbDept.Items.Add(new ComboBoxItem { Content = _language == 0 ? "📋 كل الأقسام" : "📋 All Departments", Tag = "0" });
            try
            {
                // The column name is one of two fixed strings chosen by language and spliced into
                // the SQL; departments are sorted by the name that is shown.
                string nameCol = _language == 0 ? "aname" : "ename";
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nameCol} as dname FROM departments WHERE is_active = 1 ORDER BY {nameCol}").Rows)
                    cmbDept.Items.Add(new ComboBoxItem
                    {
                        Content = r["dname"]?.ToString(),
                        Tag     = r["code"]?.ToString()
                    });
            }
            catch { }
            // The all-departments entry is added before the query, so it is selected even when the
            // department query throws.
            cmbDept.SelectedIndex = 0;
        }

        /// <summary>
        /// Reads every active goal of every active employee and converts each row into a PerfRow
        /// with its labels resolved. It then refilters and reports the loaded count. Any exception
        /// goes to UpdateStatus instead of propagating.
        /// </summary>
        private void LoadData()
        {
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string deptCol = _language == 0 ? "aname"        : "ename";

                // The inner join drops goals whose employee is missing. A missing department
                // becomes code 0 with an empty name, so such rows appear only under the
                // all-departments filter.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT g.goal_title, g.category, g.priority,
                           g.goal_status, g.progress_percent, g.target_date,
                           e.emp_code, e.{nameCol} as emp_name, ISNULL(e.dept_id, 0) as dept_code,
                           ISNULL(d.{deptCol},'') as dept_name
                    FROM employee_goals g
                    INNER JOIN employees e ON e.emp_code = g.employee_id
                    LEFT JOIN departments d ON d.code = e.dept_id
                    WHERE g.is_active = 1 AND e.is_active = 1
                    ORDER BY e.{nameCol}, g.goal_title");

                // Cleared only after the query has returned, so a failing query leaves the
                // previous rows in place.
                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    var row = new PerfRow
                    {
                        EmpCode    = r["emp_code"]?.ToString() ?? "",
                        EmpName    = r["emp_name"]?.ToString() ?? "",
                        DeptCode   = r["dept_code"] != DBNull.Value ? Convert.ToInt32(r["dept_code"]) : 0,
                        Dept       = r["dept_name"]?.ToString() ?? "",
                        GoalTitle  = r["goal_title"]?.ToString() ?? "",
                        Category   = r["category"]?.ToString() ?? "",
                        Priority   = r["priority"]?.ToString() ?? "Medium",
                        Status     = r["goal_status"]?.ToString() ?? "NotStarted",
                        Progress   = r["progress_percent"] != DBNull.Value ? Convert.ToDecimal(r["progress_percent"]) : 0,
                        TargetDate = r["target_date"] != DBNull.Value ? Convert.ToDateTime(r["target_date"]) : (DateTime?)null,
                    };
                    // Labels are resolved once per load, so the grid binds to plain strings and
                    // does no conversion per cell.
                    row.CategoryLabel = GetCategoryLabel(row.Category);
                    row.PriorityLabel = GetPriorityLabel(row.Priority);
                    row.StatusLabel   = GetGoalStatusLabel(row.Status);
                    _allRows.Add(row);
                }
                // Refiltering here keeps the grid and stats in step with the fresh rows; the
                // status message reports the unfiltered total.
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Reads all reviews that have an employee and a review code, newest first, and formats
        /// every display field up front. It does not refilter, so a caller that needs the grid
        /// updated must call ApplyFilters afterwards, as BtnRefresh does.
        /// </summary>
        private void LoadReviews()
        {
            _allReviews.Clear();
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string deptCol = _language == 0 ? "aname"        : "ename";

                // Left joins keep reviews whose employee, department or reviewer row is missing;
                // those names then come back empty and the department code comes back as 0.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT r.review_code, r.review_type, r.review_date,
                           r.overall_score, r.overall_rating, r.status,
                           e.emp_code, e.{nameCol} as emp_name, ISNULL(e.dept_id, 0) as dept_code,
                           ISNULL(d.{deptCol},'') as dept_name,
                           ISNULL(rv.{nameCol},'') as reviewer_name
                    FROM performance_reviews r
                    LEFT JOIN employees e ON e.emp_code = r.emp_id
                    LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN employees rv ON rv.emp_code = r.reviewer_id
                    WHERE r.emp_id IS NOT NULL AND r.review_code IS NOT NULL
                    ORDER BY r.review_date DESC");

                foreach (DataRow r in dt.Rows)
                {
                    // Display strings are fixed here. A score of 3.47 shows as 3.5 through F1, a
                    // rating of 4 becomes four stars through GetStarStr, and null values show a
                    // dash.
                    _allReviews.Add(new RevRow
                    {
                        DeptCode  = r["dept_code"] != DBNull.Value ? Convert.ToInt32(r["dept_code"]) : 0,
                        EmpCode   = r["emp_code"]?.ToString() ?? "",
                        EmpName   = r["emp_name"]?.ToString() ?? "",
                        Dept      = r["dept_name"]?.ToString() ?? "",
                        ReviewCode= r["review_code"]?.ToString() ?? "",
                        Reviewer  = r["reviewer_name"]?.ToString() ?? "—",
                        ReviewType= GetReviewTypeLabel(r["review_type"]?.ToString() ?? ""),
                        DateStr   = r["review_date"] != DBNull.Value ? $"{Convert.ToDateTime(r["review_date"]):yyyy-MM-dd}" : "—",
                        ScoreStr  = r["overall_score"] != DBNull.Value ? $"{Convert.ToDecimal(r["overall_score"]):F1}" : "—",
                        RatingStr = r["overall_rating"] != DBNull.Value ? GetStarStr(Convert.ToInt32(r["overall_rating"])) : "—",
                        StatusLabel= GetReviewStatusLabel(r["status"]?.ToString() ?? "Draft"),
                        Status    = r["status"]?.ToString() ?? "Draft"
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Switches to the goals view; ShowTab does the restyling, column rebinding and
        /// refiltering.
        /// </summary>
        private void BtnTabGoals_Click(object sender, RoutedEventArgs e)
        {
            _activeTab = "goals";
            ShowTab();
        }

        /// <summary>
        /// Switches to the reviews view through the same ShowTab path.
        /// </summary>
        private void BtnTabReviews_Click(object sender, RoutedEventArgs e)
        {
            _activeTab = "reviews";
            ShowTab();
        }

        /// <summary>
        /// Restyles both tab buttons and remaps the nine shared grid columns to the active row
        /// type's properties. It then calls ApplyFilters, which swaps the grid's ItemsSource. The
        /// rebinding comes first, so the columns already match the new rows when the source
        /// changes.
        /// </summary>
        private void ShowTab()
        {
            bool goals = _activeTab == "goals";
            // The active tab gets a horizontal purple gradient (angle 0), and the inactive tab a
            // flat light fill.
            var active  = new LinearGradientBrush(
                (Color)ColorConverter.ConvertFromString("#7C3AED"),
                (Color)ColorConverter.ConvertFromString("#A78BFA"), 0);
            var inactive = ToBrush("#F1F5F9");

            // A fresh template is built on every switch because MakeTabTemplate bakes the
            // background into it.
            btnTabGoals.Template   = MakeTabTemplate(goals  ? active : inactive);
            btnTabReviews.Template = MakeTabTemplate(goals  ? inactive : active);
            txtTabGoals.Foreground   = goals  ? Brushes.White : ToBrush("#64748B");
            txtTabReviews.Foreground = !goals ? Brushes.White : ToBrush("#64748B");

            if (goals)
            {
                colEmpCode.Header  = _language == 0 ? "الرمز" : "Code";
                colEmpCode.Binding = new System.Windows.Data.Binding("EmpCode");
                colEmpName.Header  = _language == 0 ? "اسم الموظف" : "Employee";
                colEmpName.Binding = new System.Windows.Data.Binding("EmpName");
                colDept.Header     = _language == 0 ? "القسم" : "Dept";
                colDept.Binding    = new System.Windows.Data.Binding("Dept");
                colGoalTitle.Header= _language == 0 ? "عنوان الهدف" : "Goal Title";
                colGoalTitle.Binding= new System.Windows.Data.Binding("GoalTitle");
                colCategory.Header = _language == 0 ? "التصنيف" : "Category";
                colCategory.Binding= new System.Windows.Data.Binding("CategoryLabel");
                colPriority.Header = _language == 0 ? "الأولوية" : "Priority";
                colPriority.Binding= new System.Windows.Data.Binding("PriorityLabel");
                colStatus.Header   = _language == 0 ? "الحالة" : "Status";
                colStatus.Binding  = new System.Windows.Data.Binding("StatusLabel");
                colProgress.Header = _language == 0 ? "التقدم %" : "Progress";
                colProgress.Binding= new System.Windows.Data.Binding("ProgressStr");
                colTarget.Header   = _language == 0 ? "الاستهداف" : "Target";
                colTarget.Binding  = new System.Windows.Data.Binding("TargetStr");
                colTarget.Visibility = Visibility.Visible;
            }
            else
            {
                // Reviews reuse the goal columns by position: the goal title column shows
                // Reviewer, category Type, priority Date, status Score, progress Rating and target
                // Status.
                colEmpCode.Header   = _language == 0 ? "الرمز"   : "Code";
                colEmpCode.Binding  = new System.Windows.Data.Binding("EmpCode");
                colEmpName.Header   = _language == 0 ? "الموظف" : "Employee";
                colEmpName.Binding  = new System.Windows.Data.Binding("EmpName");
                colDept.Header      = _language == 0 ? "القسم"  : "Dept";
                colDept.Binding     = new System.Windows.Data.Binding("Dept");
                colGoalTitle.Header = _language == 0 ? "المراجع": "Reviewer";
                colGoalTitle.Binding= new System.Windows.Data.Binding("Reviewer");
                colCategory.Header  = _language == 0 ? "النوع"  : "Type";
                colCategory.Binding = new System.Windows.Data.Binding("ReviewType");
                colPriority.Header  = _language == 0 ? "التاريخ": "Date";
                colPriority.Binding = new System.Windows.Data.Binding("DateStr");
                colStatus.Header    = _language == 0 ? "التقييم": "Score";
                colStatus.Binding   = new System.Windows.Data.Binding("ScoreStr");
                colProgress.Header  = _language == 0 ? "الدرجة" : "Rating";
                colProgress.Binding = new System.Windows.Data.Binding("RatingStr");
                colTarget.Header    = _language == 0 ? "الحالة" : "Status";
                colTarget.Binding   = new System.Windows.Data.Binding("StatusLabel");
                colTarget.Visibility = Visibility.Visible;
            }

            // ApplyFilters reads _activeTab, so it has to run after the click handler has set that
            // field.
            ApplyFilters();
        }

        /// <summary>
        /// Builds a Button template that is only a rounded Border with the given background and
        /// padding around a ContentPresenter. The button's content still shows, but the default
        /// button chrome and its state visuals are replaced.
        /// </summary>
        private static ControlTemplate MakeTabTemplate(Brush bg)
        {
            var tmpl    = new ControlTemplate(typeof(Button));
            var factory = new FrameworkElementFactory(typeof(Border));
            factory.SetValue(Border.BackgroundProperty, bg);
            factory.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            factory.SetValue(Border.PaddingProperty, new Thickness(16, 8, 16, 8));
            factory.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            tmpl.VisualTree = factory;
            return tmpl;
        }

        /// <summary>
        /// Selection-change handler for the filter combos; any change refilters whichever tab is
        /// active.
        /// </summary>
        private void FilterChanged(object sender, SelectionChangedEventArgs e) => ApplyFilters();

        /// <summary>
        /// Narrows the active tab's full list by the current filters, binds the result to the grid,
        /// recomputes the stat cards and writes the row count.
        /// </summary>
        private void ApplyFilters()
        {
            // SelectionChanged can fire while the XAML is still loading, before later named
            // controls are assigned, so the method returns until all four exist.
            if (cmbDept == null || cmbStatus == null || cmbPriority == null || dgReport == null) return;

            // A missing selection or tag falls back to each filter's pass-all value: "0" for
            // department and "All" for status and priority.
            string deptF   = (cmbDept.SelectedItem     as ComboBoxItem)?.Tag?.ToString() ?? "0";
            string statusF = (cmbStatus.SelectedItem   as ComboBoxItem)?.Tag?.ToString() ?? "All";
            string priF    = (cmbPriority.SelectedItem  as ComboBoxItem)?.Tag?.ToString() ?? "All";

            if (_activeTab == "goals")
            {
                _filtered = _allRows.Where(r =>
                {
                    // Department codes are compared as text, so a row with DeptCode 12 passes only
                    // when the selected tag is exactly "12".
                    if (deptF != "0" && r.DeptCode.ToString() != deptF) return false;
                    // Status and priority are matched against the raw database codes, not the
                    // display labels, so the combo tags have to carry those codes.
                    if (statusF != "All" && r.Status != statusF) return false;
                    if (priF    != "All" && r.Priority != priF) return false;
                    return true;
                }).ToList();

                dgReport.ItemsSource = _filtered;
                UpdateGoalStats();
                txtRowCount.Text = _language == 0 ? $"عدد السجلات: {_filtered.Count}" : $"Records: {_filtered.Count}";
            }
            else
            {
                // Reviews are narrowed by department only; the status and priority selections have
                // no effect on this tab.
                _filteredReviews = _allReviews.Where(r =>
                {
                    if (deptF != "0" && r.DeptCode.ToString() != deptF) return false;
                    return true;
                }).ToList();

                dgReport.ItemsSource = _filteredReviews;
                UpdateReviewStats();
                txtRowCount.Text = _language == 0 ? $"عدد المراجعات: {_filteredReviews.Count}" : $"Reviews: {_filteredReviews.Count}";
            }
        }

        /// <summary>
        /// Fills the seven stat cards from _filtered: distinct employees, goal count, completed, in
        /// progress (InProgress and OnTrack together), at risk, overdue and mean progress. Goals at
        /// 40 and 90 percent average to 65%. An empty list shows 0% instead of calling Average,
        /// which throws on no elements.
        /// </summary>
        private void UpdateGoalStats()
        {
            txtStatEmps.Text    = _filtered.Select(r => r.EmpCode).Distinct().Count().ToString();
            txtStatGoals.Text   = _filtered.Count.ToString();
            txtStatDone.Text    = _filtered.Count(r => r.Status == "Completed").ToString();
            txtStatProg.Text    = _filtered.Count(r => r.Status == "InProgress" || r.Status == "OnTrack").ToString();
            txtStatRisk.Text    = _filtered.Count(r => r.Status == "AtRisk").ToString();
            txtStatOverdue.Text = _filtered.Count(r => r.IsOverdue).ToString();
            txtStatAvg.Text     = _filtered.Count > 0 ? $"{_filtered.Average(r => r.Progress):F0}%" : "0%";
        }

        /// <summary>
        /// Reuses the goal stat text blocks for reviews. Employees and total are counted as for
        /// goals, then Acknowledged goes in the completed card, Submitted in the in-progress card,
        /// Pending in the at-risk card and Draft in the overdue card.
        /// </summary>
        private void UpdateReviewStats()
        {
            txtStatEmps.Text    = _filteredReviews.Select(r => r.EmpCode).Distinct().Count().ToString();
            txtStatGoals.Text   = _filteredReviews.Count.ToString();
            txtStatDone.Text    = _filteredReviews.Count(r => r.Status == "Acknowledged").ToString();
            txtStatProg.Text    = _filteredReviews.Count(r => r.Status == "Submitted").ToString();
            txtStatRisk.Text    = _filteredReviews.Count(r => r.Status == "Pending").ToString();
            txtStatOverdue.Text = _filteredReviews.Count(r => r.Status == "Draft").ToString();
            var withScore = _filteredReviews.Where(r => r.ScoreStr != "—").ToList();
            txtStatAvg.Text     = withScore.Count > 0 ? "—" : "0";
        }

        /// <summary>
        /// Fills the static App report fields with a title, a summary line, nine column headers and
        /// widths, and one entry per filtered row, then opens PrintPreviewWindow modally. Nothing
        /// happens when the active tab's filtered list is empty.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            bool isReviews = _activeTab == "reviews";
            if (!isReviews && _filtered.Count == 0) return;
            if ( isReviews && _filteredReviews.Count == 0) return;
            try
            {
                bool ar = _language == 0;
                // All App report settings are shared static state, so each is reset before this
                // report's values are written, which clears anything a previous report left
                // behind.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";
                // Column slots in rep_cols_w and rep_cols are used from index 1, while the row
                // arrays filled below are used from index 0.
                for (int i = 1; i <= 9; i++)  App.rep_cols_w[i]   = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++)  App.rep_cols_l[i] = App.rep_cols_wl[i] = App.rep_cols_l2[i] = App.rep_cols_wl2[i] = 0;
                for (int i = 1; i <= 6; i++)  App.rep_cols_h[i] = 0;
                App.doc_orin = "2";
                // The department in the summary is the selected combo entry's visible text,
                // including the all-departments entry.
                string deptFilter = (cmbDept.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";

                if (_activeTab == "reviews")
                {
                    // Reviews tab print
                    App.rep_cols_w[1] = 2;
                    // Review widths total 29 units: 2 + 4.5 + 4 + 4.5 + 3 + 3 + 2 + 3 + 3.
                    App.rep_cols_w[2] = 4.5;
                    App.rep_cols_w[3] = 4;
                    App.rep_cols_w[4] = 4.5;
                    App.rep_cols_w[5] = 3;
                    App.rep_cols_w[6] = 3;
                    App.rep_cols_w[7] = 2;
                    App.rep_cols_w[8] = 3;
                    App.rep_cols_w[9] = 3;
                    App.rep_cols[1] = ar ? "الرمز"   : "Code";
                    App.rep_cols[2] = ar ? "الموظف" : "Employee";
                    App.rep_cols[3] = ar ? "القسم"  : "Dept";
                    App.rep_cols[4] = ar ? "المراجع": "Reviewer";
                    App.rep_cols[5] = ar ? "النوع"  : "Type";
                    App.rep_cols[6] = ar ? "التاريخ": "Date";
                    App.rep_cols[7] = ar ? "التقييم": "Score";
                    App.rep_cols[8] = ar ? "الدرجة" : "Rating";
                    App.rep_cols[9] = ar ? "الحالة" : "Status";
                    // The summary counts acknowledged and draft reviews from the filtered list
                    // itself, so they follow the department filter.
                    int ack = _filteredReviews.Count(r => r.Status == "Acknowledged");
                    int drf = _filteredReviews.Count(r => r.Status == "Draft");
                    App.rep_sub_hed1 = ar
                        ? $"المراجعات  |  القسم: {deptFilter}  |  إجمالي: {_filteredReviews.Count}  |  معتمد: {ack}  |  مسودة: {drf}"
                        : $"Reviews  |  Dept: {deptFilter}  |  Total: {_filteredReviews.Count}  |  Ack: {ack}  |  Draft: {drf}";
                    // Arrays are sized one larger than the row count, and the loop fills indexes 0
                    // through Count - 1, leaving the last slot empty.
                    InitPrintArrays(_filteredReviews.Count + 1);
                    for (int i = 0; i < _filteredReviews.Count; i++)
                    {
                        var r = _filteredReviews[i];
                        // The nine printed columns follow the grid's reviews order, and stars
                        // become asterisks in the rating column. Draft rows print amber and
                        // acknowledged rows green; every other status uses Color.Empty.
                        App.data1[i]=r.EmpCode; App.data2[i]=r.EmpName; App.data3[i]=r.Dept;
                        App.data4[i]=r.Reviewer; App.data5[i]=r.ReviewType; App.data6[i]=r.DateStr;
                        App.data7[i]=r.ScoreStr; App.data8[i]=r.RatingStr.Replace("★","*"); App.data9[i]=r.StatusLabel;
                        (App.data_back_color[i], App.data_Fore_color[i]) = r.Status switch
                        {
                            "Draft"        => (System.Drawing.Color.FromArgb(254,243,199), System.Drawing.Color.FromArgb(146,64,14)),
                            "Acknowledged" => (System.Drawing.Color.FromArgb(209,250,229), System.Drawing.Color.FromArgb(22,163,74)),
                            _              => (System.Drawing.Color.Empty, System.Drawing.Color.Empty)
                        };
                    }
                }
                else
                {
                    // Goals tab print
                    App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 5;  App.rep_cols_w[3] = 3;  App.rep_cols_w[4] = 5;
                    // Goal widths also sum to 29: 3 + 5 + 3 + 5 + 3 + 2 + 3 + 2 + 3, the same
                    // total as the reviews layout.
                    App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 2;  App.rep_cols_w[7] = 3;  App.rep_cols_w[8] = 2;
                    App.rep_cols_w[9] = 3;
                    // Goal headers are copied from the grid, which on this tab carries the goal
                    // titles set by ApplyLanguage or ShowTab.
                    App.rep_cols[1] = colEmpCode.Header?.ToString()   ?? "";
                    App.rep_cols[2] = colEmpName.Header?.ToString()   ?? "";
                    App.rep_cols[3] = colDept.Header?.ToString()      ?? "";
                    App.rep_cols[4] = colGoalTitle.Header?.ToString() ?? "";
                    App.rep_cols[5] = colCategory.Header?.ToString()  ?? "";
                    App.rep_cols[6] = colPriority.Header?.ToString()  ?? "";
                    App.rep_cols[7] = colStatus.Header?.ToString()    ?? "";
                    App.rep_cols[8] = colProgress.Header?.ToString()  ?? "";
                    App.rep_cols[9] = colTarget.Header?.ToString()    ?? "";
                    // Done and average are taken from the stat cards, which ApplyFilters last
                    // filled from this same _filtered list.
                    App.rep_sub_hed1 = _language == 0
                        ? $"القسم: {deptFilter}  |  إجمالي الأهداف: {_filtered.Count}  |  مكتمل: {txtStatDone.Text}  |  متوسط الإنجاز: {txtStatAvg.Text}"
                        : $"Dept: {deptFilter}  |  Total: {_filtered.Count}  |  Done: {txtStatDone.Text}  |  Avg: {txtStatAvg.Text}";
                    InitPrintArrays(_filtered.Count + 1);
                    for (int i = 0; i < _filtered.Count; i++)
                    {
                        var r = _filtered[i];
                        // Category and priority print as plain words through the print helpers,
                        // without the emoji used in the grid labels. Overdue rows print red and
                        // completed rows green; a completed goal is never overdue, so the order of
                        // the checks does not change the result.
                        App.data1[i]=r.EmpCode; App.data2[i]=r.EmpName; App.data3[i]=r.Dept;
                        App.data4[i]=r.GoalTitle; App.data5[i]=GetCategoryPrint(r.Category); App.data6[i]=GetPriorityPrint(r.Priority);
                        App.data7[i]=GetGoalStatusLabel(r.Status); App.data8[i]=$"{r.Progress:F0}%"; App.data9[i]=r.TargetStr;
                        if (r.IsOverdue)
                        { App.data_back_color[i]=System.Drawing.Color.FromArgb(254,226,226); App.data_Fore_color[i]=System.Drawing.Color.FromArgb(220,38,38); }
                        else if (r.Status=="Completed")
                        { App.data_back_color[i]=System.Drawing.Color.FromArgb(209,250,229); App.data_Fore_color[i]=System.Drawing.Color.FromArgb(22,163,74); }
                    }
                }
                // After either branch, slots 10 through 26 are set to width 0 and to -10, so only
                // the nine columns filled above carry width.
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.ReportName = txtPageTitle.Text;
                // The preview opens with the page's current theme and blocks until it is closed;
                // any exception before or during it goes to UpdateStatus.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>تهيئة مصفوفات App للطباعة</summary>
        private static void InitPrintArrays(int cnt)
        {
            // Replaces all 26 data columns, the 14 signature and 14 last-row arrays, and both
            // colour arrays with fresh arrays of cnt entries, so no row from an earlier report
            // survives. Fresh colour slots hold the default Color value. BtnPrint fills only data1
            // to data9 and the colours.
            App.data1=new string[cnt];  App.data2=new string[cnt];  App.data3=new string[cnt];
            App.data4=new string[cnt];  App.data5=new string[cnt];  App.data6=new string[cnt];
            App.data7=new string[cnt];  App.data8=new string[cnt];  App.data9=new string[cnt];
            App.data10=new string[cnt]; App.data11=new string[cnt]; App.data12=new string[cnt];
            App.data13=new string[cnt]; App.data14=new string[cnt]; App.data15=new string[cnt];
            App.data16=new string[cnt]; App.data17=new string[cnt]; App.data18=new string[cnt];
            App.data19=new string[cnt]; App.data20=new string[cnt]; App.data21=new string[cnt];
            App.data22=new string[cnt]; App.data23=new string[cnt]; App.data24=new string[cnt];
            App.data25=new string[cnt]; App.data26=new string[cnt];
            App.datasignature1=new string[cnt];  App.datasignature2=new string[cnt];  App.datasignature3=new string[cnt];
            App.datasignature4=new string[cnt];  App.datasignature5=new string[cnt];  App.datasignature6=new string[cnt];
            App.datasignature7=new string[cnt];  App.datasignature8=new string[cnt];  App.datasignature9=new string[cnt];
            App.datasignature10=new string[cnt]; App.datasignature11=new string[cnt]; App.datasignature12=new string[cnt];
            App.datasignature13=new string[cnt]; App.datasignature14=new string[cnt];
            App.datalast1=new string[cnt];  App.datalast2=new string[cnt];  App.datalast3=new string[cnt];
            App.datalast4=new string[cnt];  App.datalast5=new string[cnt];  App.datalast6=new string[cnt];
            App.datalast7=new string[cnt];  App.datalast8=new string[cnt];  App.datalast9=new string[cnt];
            App.datalast10=new string[cnt]; App.datalast11=new string[cnt]; App.datalast12=new string[cnt];
            App.datalast13=new string[cnt]; App.datalast14=new string[cnt];
            App.data_back_color=new System.Drawing.Color[cnt];
            App.data_Fore_color=new System.Drawing.Color[cnt];
        }

        /// <summary>
        /// Maps goal status codes to labels in the current language; an unknown code is shown
        /// unchanged.
        /// </summary>
        private string GetGoalStatusLabel(string status) => status switch
        {
            "NotStarted" => _language == 0 ? "لم يبدأ"       : "Not Started",
            "InProgress" => _language == 0 ? "قيد التنفيذ"  : "In Progress",
            "OnTrack"    => _language == 0 ? "على المسار"    : "On Track",
            "AtRisk"     => _language == 0 ? "في خطر"        : "At Risk",
            "Completed"  => _language == 0 ? "مكتمل"         : "Completed",
            "Cancelled"  => _language == 0 ? "ملغي"          : "Cancelled",
            _            => status
        };

        /// <summary>
        /// Review status codes map the same way, and an unknown status passes through as its raw
        /// code.
        /// </summary>
        private string GetReviewStatusLabel(string status) => status switch
        {
            "Draft"        => _language == 0 ? "مسودة"   : "Draft",
            "Pending"      => _language == 0 ? "بانتظار" : "Pending",
            "Submitted"    => _language == 0 ? "مرسل"    : "Submitted",
            "Acknowledged" => _language == 0 ? "معتمد"   : "Acknowledged",
            _              => status
        };

        /// <summary>
        /// Unlike the status maps, any unrecognised or empty review type becomes Other.
        /// </summary>
        private string GetReviewTypeLabel(string type) => type switch
        {
            "Annual"    => _language == 0 ? "سنوي"      : "Annual",
            "MidYear"   => _language == 0 ? "نصف سنوي" : "Mid-Year",
            "Quarterly" => _language == 0 ? "ربع سنوي" : "Quarterly",
            "Probation" => _language == 0 ? "فترة تجربة": "Probation",
            _           => _language == 0 ? "أخرى"      : "Other"
        };

        /// <summary>
        /// Grid labels carry an emoji prefix and short English words; an empty or unknown category
        /// shows as Other.
        /// </summary>
        private string GetCategoryLabel(string category) => category switch
        {
            "Performance"  => "📈 " + (_language == 0 ? "أداء"   : "Perf"),
            "Development"  => "🎓 " + (_language == 0 ? "تطوير" : "Dev"),
            "Project"      => "📊 " + (_language == 0 ? "مشروع" : "Proj"),
            "Financial"    => "💰 " + (_language == 0 ? "مالي"  : "Fin"),
            "Service"      => "🤝 " + (_language == 0 ? "خدمة"  : "Svc"),
            _              => "📋 " + (_language == 0 ? "أخرى"  : "Other")
        };

        /// <summary>
        /// Anything other than High or Low, including an empty value, is labelled Medium.
        /// </summary>
        private string GetPriorityLabel(string priority) => priority switch
        {
            "High"   => "🔴 " + (_language == 0 ? "عالية"   : "High"),
            "Low"    => "🟢 " + (_language == 0 ? "منخفضة"  : "Low"),
            _        => "🟡 " + (_language == 0 ? "متوسطة"  : "Medium")
        };

        /// <summary>
        /// Print variants of the category and priority labels use full words and no emoji.
        /// </summary>
        private string GetCategoryPrint(string category) => category switch
        {
            "Performance"  => _language == 0 ? "أداء"   : "Performance",
            "Development"  => _language == 0 ? "تطوير" : "Development",
            "Project"      => _language == 0 ? "مشروع" : "Project",
            "Financial"    => _language == 0 ? "مالي"  : "Financial",
            "Service"      => _language == 0 ? "خدمة"  : "Service",
            _              => _language == 0 ? "أخرى"  : "Other"
        };

        private string GetPriorityPrint(string priority) => priority switch
        {
            "High"   => _language == 0 ? "عالية"  : "High",
            "Low"    => _language == 0 ? "منخفضة" : "Low",
            _        => _language == 0 ? "متوسطة" : "Medium"
        };

        /// <summary>
        /// Returns one star per rating point from 1 to 5, so 3 gives three stars; 0, negatives and
        /// values above 5 give a dash.
        /// </summary>
        private static string GetStarStr(int rating) => rating switch
        {
            5 => "★★★★★", 4 => "★★★★", 3 => "★★★", 2 => "★★", 1 => "★", _ => "—"
        };

        /// <summary>
        /// Throws if ColorConverter cannot read the string; every caller in this page passes a
        /// literal #RRGGBB value.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Toast failures are swallowed so the status text and indicator below are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool isSuccess)
        {
            try { Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// LoadData already refilters. The final ApplyFilters is what refreshes the grid when the
        /// reviews tab is active, since LoadReviews does not refilter.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) { LoadData(); LoadReviews(); ApplyFilters(); }

        private void BtnHelp_Click(object sender, RoutedEventArgs e) =>
            new PerformanceSummaryHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();

        /// <summary>
        /// Collapses the page in place; nothing in this page makes it visible again.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Closes through the hosting desktop window when there is one. Otherwise, when the page
        /// sits directly in a ContentControl, it clears that control's content.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop dw) { dw.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Sets the page background, the four named brush resources, the grid row colours and the
        /// four card backgrounds for dark or light mode, and records the mode for later use.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background                = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"]   = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"]   = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"]  = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"]  = ToBrush("#E2E8F0");
                dgReport.RowBackground = ToBrush("#1E293B");
                dgReport.AlternatingRowBackground = ToBrush("#334155");
                dgReport.Foreground = ToBrush("#E2E8F0");
            }
            else
            {
                mainGrid.Background                = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"]   = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"]   = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"]  = ToBrush("#64748B");
                Resources["ValueForegroundBrush"]  = ToBrush("#1E293B");
                dgReport.RowBackground = Brushes.White;
                dgReport.AlternatingRowBackground = ToBrush("#F8FAFC");
                dgReport.Foreground = ToBrush("#1E293B");
            }
            // The cards are given the card brush directly, in addition to the CardBackgroundBrush
            // resource set above.
            var cardBg = isDarkMode ? ToBrush("#1E293B") : new SolidColorBrush(Colors.White);
            cardHeader.Background  = cardBg;
            cardFilters.Background = cardBg;
            cardStats.Background   = cardBg;
            cardTabs.Background    = cardBg;
        }

        /// <summary>
        /// Sets right-to-left flow for Arabic and fills every static label, filter item and goal
        /// column header. It runs only from the constructor, and _language cannot change
        /// afterwards.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text  = ar ? "تقرير ملخص الأداء" : "Performance Summary Report";
            txtSubTitle.Text   = ar ? "ملخص شامل لأهداف الموظفين والأقسام" : "Comprehensive employee goals summary";
            lblFilterDept.Text     = ar ? "القسم:" : "Dept:";
            lblFilterStatus.Text   = ar ? "الحالة:" : "Status:";
            lblFilterPriority.Text = ar ? "الأولوية:" : "Priority:";
            stAll.Content = ar ? "📋 الكل"        : "📋 All";
            stNs.Content  = ar ? "⬜ لم يبدأ"     : "⬜ Not Started";
            stIp.Content  = ar ? "🔄 قيد التنفيذ" : "🔄 In Progress";
            stCo.Content  = ar ? "✅ مكتمل"        : "✅ Completed";
            stAr.Content  = ar ? "⚠️ في خطر"       : "⚠️ At Risk";
            prAll.Content = ar ? "📋 الكل"   : "📋 All";
            prHi.Content  = ar ? "🔴 عالية"  : "🔴 High";
            prMd.Content  = ar ? "🟡 متوسطة": "🟡 Medium";
            prLo.Content  = ar ? "🟢 منخفضة": "🟢 Low";
            lblStatEmps.Text    = ar ? "موظف"       : "Employees";
            lblStatGoals.Text   = ar ? "هدف"        : "Goals";
            lblStatDone.Text    = ar ? "مكتمل"      : "Completed";
            lblStatProg.Text    = ar ? "قيد التنفيذ": "In Progress";
            lblStatRisk.Text    = ar ? "في خطر"     : "At Risk";
            lblStatOverdue.Text = ar ? "متأخر"      : "Overdue";
            lblStatAvg.Text     = ar ? "متوسط الإنجاز" : "Avg Progress";
            // These headers match the goals tab, which is the tab the page opens on.
            colEmpCode.Header   = ar ? "الرمز"       : "Code";
            colEmpName.Header   = ar ? "اسم الموظف" : "Employee";
            colDept.Header      = ar ? "القسم"       : "Dept";
            colGoalTitle.Header = ar ? "عنوان الهدف" : "Goal Title";
            colCategory.Header  = ar ? "التصنيف"     : "Category";
            colPriority.Header  = ar ? "الأولوية"    : "Priority";
            colStatus.Header    = ar ? "الحالة"      : "Status";
            colProgress.Header  = ar ? "التقدم %"    : "Progress";
            colTarget.Header    = ar ? "الاستهداف"   : "Target";
            txtTabGoals.Text    = ar ? "🎯 الأهداف"  : "🎯 Goals";
            txtTabReviews.Text  = ar ? "📝 المراجعات": "📝 Reviews";
            txtStatus.Text      = ar ? "جاهز"        : "Ready";
        }
    }
}

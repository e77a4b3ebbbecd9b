/*
 * Shows one employee's performance in three steps: the user picks an employee from a searchable
 * popup, the page loads that employee's profile, goals and reviews from the database, and then it
 * shows them. Goals and reviews go into two lists that share a single DataGrid, and ShowTab
 * rebinds that grid's columns each time the tab changes. ShowTab always ends with UpdateStats,
 * which recomputes the goal counters and the overall progress bar from the goals list, even on the
 * reviews tab. Printing copies the active list into static report arrays on App and opens a modal
 * print preview. The selected code, the active tab and both lists are state shared by every
 * handler, so loading must finish before ShowTab, stats or print read that state.
 */
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Performance.Performance4;

public partial class IndividualReportPage : UserControl, IThemeable
{
    /// <summary>
    /// Read once in the constructor. The value 0 selects Arabic captions, Arabic name columns in
    /// queries and right-to-left layout; any other value selects English. Because it is readonly, a
    /// language change needs a new page instance.
    /// </summary>
    private readonly int  _language;
    /// <summary>
    /// Updated by ApplyTheme and later passed to the search control and the print preview, so both
    /// follow the page's current theme.
    /// </summary>
    private bool          _isDarkMode;
    /// <summary>
    /// An empty string means no employee is selected. Refresh and print also treat "0" as no
    /// selection.
    /// </summary>
    private string        _selectedEmpCode = "";
    /// <summary>
    /// Only "goals" or "reviews" is ever assigned. ShowTab checks for "goals" and print checks for
    /// "reviews", so any other value would show reviews but print goals.
    /// </summary>
    private string        _activeTab       = "goals"; // goals, reviews

    // بيانات
    private List<GoalRow>     _goals   = new();
    /// <summary>
    /// Both lists are cleared and refilled in place, and the grid's ItemsSource points straight at
    /// them.
    /// </summary>
    private List<ReviewRow>   _reviews = new();

    // بيانات الموظف
    private string _empName = "", _empCode = "", _empDept = "", _empJob = "", _empHire = "";

    // ==================== Constructor ====================
    public IndividualReportPage()
    {
        InitializeComponent();

        // ── فحص الصلاحية أول شيء ──
        if (!PermissionGate.RequireReportAccess(this, "performance", true))
            return; 
        // This line runs only when the permission check passed. On failure the constructor returns
        // early, leaving language, theme and the employee list unset. Button permissions are
        // applied later, when the control raises Loaded.
        Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "performance");

        // These are snapshots of the app-wide settings taken when the page is built.
        _language   = App.Language;
        _isDarkMode = App.IsDarkMode;

        // ApplyLanguage runs while _selectedEmpCode is still empty, so the picker gets its
        // placeholder text. The theme is applied before the employee list is filled.
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
        LoadEmployees();
    }

    /// <summary>
    /// Fills the search control with active employees sorted by their localized name. The control's
    /// language and theme are set first. If the query fails, the exception is swallowed and the
    /// list stays empty.
    /// </summary>
    private void LoadEmployees()
    {
        searchEmployee.Language = _language;
        searchEmployee.ApplyTheme(_isDarkMode);
        // The control is emptied before rows are added, so a second call does not keep the earlier
        // entries.
        searchEmployee.Clear();

        try
        {
            // Whichever name column is chosen, it is aliased to ename, so the reading loop stays
            // the same for both languages.
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            var dt = DatabaseHelper.ExecuteQuery(
                $"SELECT emp_code, {nameCol} as ename FROM employees WHERE is_active = 1 ORDER BY {nameCol}");
            foreach (DataRow row in dt.Rows)
            {
                // Each item shows "code - name", for example "A12 - name", and carries the bare
                // code, which comes back later in the selection event.
                string code = row["emp_code"]?.ToString() ?? "";
                searchEmployee.AddItem($"{code} - {row["ename"]}", code);
            }
        }
        catch { }
    }

    /// <summary>
    /// Opens the popup and then the search list inside it.
    /// </summary>
    private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
    {
        popupEmployee.IsOpen = true;
        searchEmployee.Open();
    }

    /// <summary>
    /// An empty selection resets the page. Any other code reloads the profile, goals and reviews,
    /// and always returns to the goals tab.
    /// </summary>
    private void searchEmployee_ItemSelected(object? sender, SearchItemSelectedEventArgs e)
    {
        // A null code is treated the same as no selection.
        _selectedEmpCode = e.Code ?? "";
        txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpCode)
            ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —") : e.Name;
        popupEmployee.IsOpen = false;

        if (string.IsNullOrEmpty(_selectedEmpCode))
        {
            ClearAll();
            return;
        }

        // All three loads must finish before ShowTab, because ShowTab binds the grid to these
        // lists and computes stats and card visibility from them.
        LoadProfile();
        LoadGoals();
        LoadReviews();
        _activeTab = "goals";
        ShowTab();
    }

    /// <summary>
    /// Closes the popup whenever the search control reports that it closed, keeping the two in
    /// step.
    /// </summary>
    private void searchEmployee_SearchClosed(object? sender, EventArgs e)
    {
        popupEmployee.IsOpen = false;
    }

    /// <summary>
    /// Empties both lists and hides the profile, progress and tabs cards. The cached profile fields
    /// (_empName and the rest) keep their old values, but print returns early while no employee is
    /// selected.
    /// </summary>
    private void ClearAll()
    {
        _goals.Clear();
        _reviews.Clear();
        dgGoals.ItemsSource = null;
        cardProfile.Visibility    = Visibility.Collapsed;
        cardProgressBar.Visibility = Visibility.Collapsed;
        cardTabs.Visibility       = Visibility.Collapsed;
        txtRowCount.Text           = "";
    }

    // ==================== Load Data ====================

    private void LoadProfile()
    {
        // Reads a single employee row. Department and job use LEFT JOINs and ISNULL, so a missing
        // department or job gives an empty string instead of dropping the row. Errors are
        // swallowed, leaving the previous display as it was.
        try
        {
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            // The departments and job_titles tables name their localized columns aname and ename,
            // unlike the employees table, so a separate column choice is needed here.
            string aliasCol = _language == 0 ? "aname" : "ename";
            // The code is passed through Safe, which doubles any single quote, so the value stays
            // inside the N'...' literal.
            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code, e.{nameCol} as ename, e.hire_date,
                           ISNULL(d.{aliasCol},'') as dept_name,
                           ISNULL(j.{aliasCol},'') as job_name
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN job_titles j ON j.code = e.job_title_id
                    WHERE e.emp_code = N'{Safe(_selectedEmpCode)}'");
            // When no row matches, nothing changes; the card keeps whatever visibility and text it
            // had before.
            if (dt.Rows.Count > 0)
            {
                var r = dt.Rows[0];
                _empCode = r["emp_code"]?.ToString() ?? "";
                _empName = r["ename"]?.ToString() ?? "";
                _empDept = r["dept_name"]?.ToString() ?? "";
                _empJob  = r["job_name"]?.ToString() ?? "";
                // A NULL hire date gives an empty string. Otherwise the date is formatted as
                // yyyy-MM-dd, for example 2019-03-01.
                _empHire = r["hire_date"] != DBNull.Value ? $"{Convert.ToDateTime(r["hire_date"]):yyyy-MM-dd}" : "";

                txtEmpName.Text = _empName;
                txtEmpCode.Text = $"🔢 {_empCode}";
                // Empty values produce empty text, so no line shows an icon with no value after
                // it.
                txtEmpDept.Text = !string.IsNullOrEmpty(_empDept) ? $"🏢 {_empDept}" : "";
                txtEmpJob.Text  = !string.IsNullOrEmpty(_empJob) ? $"💼 {_empJob}" : "";
                txtEmpHire.Text = !string.IsNullOrEmpty(_empHire) ? $"📅 {_empHire}" : "";

                cardProfile.Visibility = Visibility.Visible;
            }
        }
        catch { }
    }

    /// <summary>
    /// Loads only active goals. They are ordered by a status rank and then by target date, so
    /// unfinished work is listed first.
    /// </summary>
    private void LoadGoals()
    {
        try
        {
            // Rank order: InProgress 1, OnTrack 2, AtRisk 3, NotStarted 4, Completed 5, and any
            // other status, such as Cancelled, 6. Two InProgress goals are then ordered by their
            // target_date.
            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT goal_code, goal_title, category, priority, goal_status,
                           progress_percent, start_date, target_date
                    FROM employee_goals
                    WHERE employee_id = N'{Safe(_selectedEmpCode)}' AND is_active = 1
                    ORDER BY CASE goal_status
                        WHEN 'InProgress' THEN 1 WHEN 'OnTrack' THEN 2
                        WHEN 'AtRisk' THEN 3 WHEN 'NotStarted' THEN 4
                        WHEN 'Completed' THEN 5 ELSE 6 END, target_date");

            // The list is cleared only after the query succeeds, so a failing query keeps the
            // previous goals on screen.
            _goals.Clear();
            foreach (DataRow r in dt.Rows)
            {
                // A NULL progress becomes 0 and NULL dates become null, which the GoalRow string
                // properties then show as a dash.
                var g = new GoalRow
                {
                    GoalCode    = r["goal_code"]?.ToString() ?? "",
                    GoalTitle   = r["goal_title"]?.ToString() ?? "",
                    Category    = r["category"]?.ToString() ?? "",
                    Priority    = r["priority"]?.ToString() ?? "Medium",
                    Status      = r["goal_status"]?.ToString() ?? "NotStarted",
                    Progress    = r["progress_percent"] != DBNull.Value ? Convert.ToDecimal(r["progress_percent"]) : 0,
                    StartDate   = r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]) : null,
                    TargetDate  = r["target_date"] != DBNull.Value ? Convert.ToDateTime(r["target_date"]) : null,
                };
                // Display labels, with emoji prefixes and short English words, are fixed here
                // using the current language. Print uses the plain GetCategoryPrint and
                // GetPriorityPrint helpers instead.
                g.CatLabel    = GetCategoryLabel(g.Category);
                g.PriLabel    = GetPriorityLabel(g.Priority);
                g.StatusLabel = GetGoalStatusLabel(g.Status);
                _goals.Add(g);
            }

            // The source is set to null first because assigning the same list reference again
            // would not make the grid re-read the refilled list.
            dgGoals.ItemsSource = null;
            dgGoals.ItemsSource = _goals;
            // The progress card is shown only when there is at least one goal.
            cardProgressBar.Visibility = _goals.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            txtRowCount.Text = _language == 0 ? $"عدد الأهداف: {_goals.Count}" : $"Goals: {_goals.Count}";
            // Reports the count both in the status bar and as a toast, through UpdateStatus.
            UpdateStatus(_language == 0 ? $"تم تحميل {_goals.Count} هدف" : $"Loaded {_goals.Count} goals", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Reviews are cleared before the try block, so a failed query leaves an empty list, unlike
    /// LoadGoals, which keeps the old goals.
    /// </summary>
    private void LoadReviews()
    {
        _reviews.Clear();
        try
        {
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT r.review_code, r.review_type, r.review_date,
                           r.overall_score, r.overall_rating, r.status,
                           ISNULL(rv.{nameCol},'') as reviewer_name
                    FROM performance_reviews r
                    LEFT JOIN employees rv ON rv.emp_code = r.reviewer_id
                    WHERE r.emp_id = N'{Safe(_selectedEmpCode)}'
                        AND r.review_code IS NOT NULL
                    ORDER BY r.review_date DESC");

            // Each row is turned into display strings, with a dash for missing values. For
            // example, a score of 3.76 becomes "3.8" and a rating of 4 becomes "★★★★". Only the
            // raw Status is kept unformatted, because print needs it for counts and colors.
            foreach (DataRow r in dt.Rows)
            {
                _reviews.Add(new ReviewRow
                {
                    ReviewCode   = r["review_code"]?.ToString() ?? "",
                    Reviewer     = r["reviewer_name"]?.ToString() ?? "—",
                    ReviewType   = GetReviewTypeLabel(r["review_type"]?.ToString() ?? ""),
                    DateStr      = r["review_date"] != DBNull.Value ? $"{Convert.ToDateTime(r["review_date"]):yyyy-MM-dd}" : "—",
                    ScoreStr     = r["overall_score"] != DBNull.Value ? $"{Convert.ToDecimal(r["overall_score"]):F1}" : "—",
                    RatingStr    = r["overall_rating"] != DBNull.Value ? GetStarStr(Convert.ToInt32(r["overall_rating"])) : "—",
                    StatusLabel  = GetReviewStatusLabel(r["status"]?.ToString() ?? "Draft"),
                    Status       = r["status"]?.ToString() ?? "Draft",
                });
            }
        }
        catch { }
    }

    // ==================== Tabs ====================

    private void BtnTabGoals_Click(object sender, RoutedEventArgs e)
    {
        _activeTab = "goals";
        ShowTab();
    }

    private void BtnTabReviews_Click(object sender, RoutedEventArgs e)
    {
        _activeTab = "reviews";
        ShowTab();
    }

    /// <summary>
    /// One DataGrid serves both tabs. This method swaps the ItemsSource, renames and rebinds the
    /// same eight columns, and hides the target column for reviews. The tabs card stays visible
    /// while either list has rows.
    /// </summary>
    private void ShowTab()
    {
        bool isGoals = _activeTab == "goals";
        // New brushes are created on every call; they are not cached.
        var activeBg  = ToBrush("#06B6D4");
        var inactBg   = ToBrush("#F1F5F9");

        // Each button gets a freshly built template, so the highlighted tab shows the accent
        // background and the other tab shows the light one.
        btnTabGoals.Template   = MakeTabTemplate(isGoals ? activeBg : inactBg);
        btnTabReviews.Template = MakeTabTemplate(!isGoals ? activeBg : inactBg);
        txtTabGoals.Foreground   = isGoals ? Brushes.White : ToBrush("#64748B");
        txtTabReviews.Foreground = !isGoals ? Brushes.White : ToBrush("#64748B");

        if (isGoals)
        {
            // On the goals tab the columns bind to GoalRow's preformatted label and string
            // properties, not to the raw values.
            dgGoals.ItemsSource = _goals;

            colCode.Header = "#";
            colCode.Binding = new System.Windows.Data.Binding("GoalCode");
            colTitle.Header = _language == 0 ? "عنوان الهدف" : "Goal Title";
            colTitle.Binding = new System.Windows.Data.Binding("GoalTitle");
            colCategory.Header = _language == 0 ? "التصنيف" : "Category";
            colCategory.Binding = new System.Windows.Data.Binding("CatLabel");
            colPriority.Header = _language == 0 ? "الأولوية" : "Priority";
            colPriority.Binding = new System.Windows.Data.Binding("PriLabel");
            colStatus.Header = _language == 0 ? "الحالة" : "Status";
            colStatus.Binding = new System.Windows.Data.Binding("StatusLabel");
            colProgress.Header = _language == 0 ? "التقدم %" : "Progress";
            colProgress.Binding = new System.Windows.Data.Binding("ProgressStr");
            colStart.Header = _language == 0 ? "البداية" : "Start";
            colStart.Binding = new System.Windows.Data.Binding("StartStr");
            colTarget.Header = _language == 0 ? "الاستهداف" : "Target";
            colTarget.Binding = new System.Windows.Data.Binding("TargetStr");
            colTarget.Visibility = Visibility.Visible;

            txtRowCount.Text = _language == 0 ? $"عدد الأهداف: {_goals.Count}" : $"Goals: {_goals.Count}";
        }
        else
        {
            // The reviews tab reuses the goal columns with different meanings. For example,
            // colPriority shows the date and colProgress shows the star rating.
            dgGoals.ItemsSource = _reviews;

            colCode.Header = _language == 0 ? "الرمز" : "Code";
            colCode.Binding = new System.Windows.Data.Binding("ReviewCode");
            colTitle.Header = _language == 0 ? "المراجع" : "Reviewer";
            colTitle.Binding = new System.Windows.Data.Binding("Reviewer");
            colCategory.Header = _language == 0 ? "النوع" : "Type";
            colCategory.Binding = new System.Windows.Data.Binding("ReviewType");
            colPriority.Header = _language == 0 ? "التاريخ" : "Date";
            colPriority.Binding = new System.Windows.Data.Binding("DateStr");
            colStatus.Header = _language == 0 ? "التقييم" : "Score";
            colStatus.Binding = new System.Windows.Data.Binding("ScoreStr");
            colProgress.Header = _language == 0 ? "الدرجة" : "Rating";
            colProgress.Binding = new System.Windows.Data.Binding("RatingStr");
            colStart.Header = _language == 0 ? "الحالة" : "Status";
            colStart.Binding = new System.Windows.Data.Binding("StatusLabel");
            // Reviews have only seven fields, so the eighth column is hidden rather than left
            // empty.
            colTarget.Visibility = Visibility.Collapsed;

            txtRowCount.Text = _language == 0 ? $"عدد المراجعات: {_reviews.Count}" : $"Reviews: {_reviews.Count}";
        }

        // The stats and progress bar always describe goals, whichever tab is active.
        UpdateStats();
        cardTabs.Visibility = (_goals.Count > 0 || _reviews.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Builds a Button template made of a rounded, padded Border that hosts a ContentPresenter, so
    /// the button's own content still appears on the new background.
    /// </summary>
    private static ControlTemplate MakeTabTemplate(SolidColorBrush bg)
    {
        var ct = new ControlTemplate(typeof(Button));
        var b  = new FrameworkElementFactory(typeof(Border));
        b.SetValue(Border.BackgroundProperty, bg);
        b.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
        b.SetValue(Border.PaddingProperty, new Thickness(16, 8, 16, 8));
        b.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
        ct.VisualTree = b;
        return ct;
    }

    // ==================== Stats ====================

    private void UpdateStats()
    {
        // These counters are read back later by print, for the goals header line.
        txtStatGoals.Text = _goals.Count.ToString();
        txtStatDone.Text = _goals.Count(g => g.Status == "Completed").ToString();
        // Overdue is counted with GoalRow.IsOverdue, which is checked against today's date each
        // time it is read.
        txtStatOverdue.Text = _goals.Count(g => g.IsOverdue).ToString();
        // The empty case is guarded because Enumerable.Average throws on an empty sequence, so no
        // goals gives 0%.
        decimal avg = _goals.Count > 0 ? _goals.Average(g => g.Progress) : 0;
        txtStatAvg.Text = $"{avg:F0}%";

        // Overall progress bar
        txtOverallPct.Text = $"{avg:F0}%";
        // Three bands: 80 or more, 50 up to under 80, and below 50. For example, an average of 65
        // falls in the middle band, and that color is used for both the bar and the percentage.
        string progressColor = avg >= 80 ? "#16A34A" : avg >= 50 ? "#F59E0B" : "#EF4444";
        progressFill.Background = ToBrush(progressColor);
        txtOverallPct.Foreground = ToBrush(progressColor);

        // Set fill width based on container
        try
        {
            // Fill width is the container's width times avg/100. For example, 400 × 0.65 = 260.
            // Before layout, ActualWidth is 0, so the calculation waits for the fill's Loaded
            // event and uses the avg captured now.
            if (progressFill.Parent is Grid pGrid && pGrid.ActualWidth > 0)
                progressFill.Width = pGrid.ActualWidth * (double)(avg / 100m);
            else
                progressFill.Loaded += (s, e) =>
                {
                    if (progressFill.Parent is Grid g)
                        progressFill.Width = g.ActualWidth * (double)(avg / 100m);
                };
        }
        catch { }
    }

    // ==================== Print ====================

    private void BtnPrint_Click(object sender, RoutedEventArgs e)
    {
        // Print stops early when the active tab has no rows or no employee is selected.
        bool isReviews = _activeTab == "reviews";
        if (!isReviews && _goals.Count == 0) return;
        if (isReviews && _reviews.Count == 0) return;
        // "0" counts as no employee, the same as in Refresh.
        if (_selectedEmpCode == "0" || string.IsNullOrEmpty(_selectedEmpCode)) return;

        try
        {
            bool ar = _language == 0;

            string tabLabel = isReviews
                ? (ar ? "مراجعات الأداء" : "Performance Reviews")
                : (ar ? "تقرير الأهداف" : "Goals Report");

            // The header lines are written to static fields on App: the page title with the tab
            // label, then "name  (code)", then "dept  |  job", or an empty line when both are
            // empty.
            App.rep_hed1 = $"{txtPageTitle.Text} - {tabLabel}";
            App.rep_sub_hed1 = $"{_empName}  ({_empCode})";
            App.rep_sub_hed2 = (!string.IsNullOrEmpty(_empDept) || !string.IsNullOrEmpty(_empJob))
                ? $"{_empDept}  |  {_empJob}" : "";
            App.rep_sub_hed4 = "";

            if (isReviews)
            {
                // These counts use the raw status values. Pending and any other status are
                // included only in the total.
                int dr = _reviews.Count(r => r.Status == "Draft");
                int sb = _reviews.Count(r => r.Status == "Submitted");
                int ak = _reviews.Count(r => r.Status == "Acknowledged");
                App.rep_sub_hed3 = ar
                    ? $"إجمالي المراجعات: {_reviews.Count}  |  مسودة: {dr}  |  مرسل: {sb}  |  معتمد: {ak}"
                    : $"Total: {_reviews.Count}  |  Draft: {dr}  |  Submitted: {sb}  |  Ack: {ak}";
            }
            else
            {
                // Average progress is recomputed from the list, while done and overdue come from
                // the stat text boxes, so they show whatever the last UpdateStats wrote.
                decimal avg = _goals.Count > 0 ? _goals.Average(g => g.Progress) : 0;
                App.rep_sub_hed3 = ar
                    ? $"إجمالي: {_goals.Count}  |  مكتمل: {txtStatDone.Text}  |  متأخر: {txtStatOverdue.Text}  |  متوسط الإنجاز: {avg:F0}%"
                    : $"Total: {_goals.Count}  |  Done: {txtStatDone.Text}  |  Overdue: {txtStatOverdue.Text}  |  Avg: {avg:F0}%";
            }

            // ── Clear non-table arrays ──
            for (int i = 1; i <= 9; i++)  App.rep_cols_w[i] = 0;
            // Resets the shared layout arrays before they are filled, so values left from an
            // earlier report on another page do not carry over.
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
            for (int i = 1; i <= 6; i++)  App.rep_cols_h[i] = 0;

            App.doc_orin = "2";

            if (isReviews)
            {
                // Values for printed columns 1 to 7, in the same order as the headers below.
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 4;
                App.rep_cols_w[4] = 4; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 4;
                App.rep_cols_w[7] = 4;

                App.rep_cols[1] = ar ? "الرمز" : "Code";
                App.rep_cols[2] = ar ? "المراجع" : "Reviewer";
                App.rep_cols[3] = ar ? "النوع" : "Type";
                App.rep_cols[4] = ar ? "التاريخ" : "Date";
                App.rep_cols[5] = ar ? "التقييم" : "Score";
                App.rep_cols[6] = ar ? "الدرجة" : "Rating";
                App.rep_cols[7] = ar ? "الحالة" : "Status";

                // Every data array is replaced with count + 1 slots, so one slot is spare beyond
                // the rows. Columns this report does not fill stay null.
                InitPrintArrays(_reviews.Count + 1);

                for (int i = 0; i < _reviews.Count; i++)
                {
                    // Each row copies the grid's display strings. Draft and Acknowledged rows get
                    // a background and text color pair, and every other status gets default
                    // colors.
                    var r = _reviews[i];
                    App.data1[i] = r.ReviewCode;
                    App.data2[i] = r.Reviewer;
                    App.data3[i] = r.ReviewType;
                    App.data4[i] = r.DateStr;
                    App.data5[i] = r.ScoreStr;
                    // Stars are printed as asterisks, so "★★★" becomes "***".
                    App.data6[i] = r.RatingStr.Replace("★", "*");
                    App.data7[i] = r.StatusLabel;

                    (App.data_back_color[i], App.data_Fore_color[i]) = r.Status switch
                    {
                        "Draft"        => (System.Drawing.Color.FromArgb(254, 243, 199), System.Drawing.Color.FromArgb(146, 64, 14)),
                        "Acknowledged" => (System.Drawing.Color.FromArgb(209, 250, 229), System.Drawing.Color.FromArgb(22, 163, 74)),
                        _              => default
                    };
                }
                // The reviews report uses 7 columns, so the width and header entries for columns 8
                // to 26 are reset.
                for (int c = 8; c <= 26; c++) { App.rep_cols_h[c] = -10; App.rep_cols_w[c] = 0; }
            }
            else
            {
                // The goals report uses 8 columns, with the widest value at index 2 for the goal
                // title.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 8; App.rep_cols_w[3] = 4;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 4; App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3;

                App.rep_cols[1] = "#";
                App.rep_cols[2] = ar ? "عنوان الهدف" : "Goal Title";
                App.rep_cols[3] = ar ? "التصنيف" : "Category";
                App.rep_cols[4] = ar ? "الأولوية" : "Priority";
                App.rep_cols[5] = ar ? "الحالة" : "Status";
                App.rep_cols[6] = ar ? "التقدم %" : "Progress";
                App.rep_cols[7] = ar ? "البداية" : "Start";
                App.rep_cols[8] = ar ? "الاستهداف" : "Target";

                // Sized from the goals count, with the same spare slot as for reviews.
                InitPrintArrays(_goals.Count + 1);

                for (int i = 0; i < _goals.Count; i++)
                {
                    var g = _goals[i];
                    // When a goal has no code, its 1-based row number is used instead, so the
                    // third goal would print "3".
                    App.data1[i] = !string.IsNullOrEmpty(g.GoalCode) ? g.GoalCode : (i + 1).ToString();
                    App.data2[i] = g.GoalTitle;
                    // Print uses plain labels without emojis and full English words. The grid
                    // shows emoji labels with short English words.
                    App.data3[i] = GetCategoryPrint(g.Category);
                    App.data4[i] = GetPriorityPrint(g.Priority);
                    App.data5[i] = GetGoalStatusLabel(g.Status);
                    App.data6[i] = $"{g.Progress:F0}%";
                    App.data7[i] = g.StartStr;
                    App.data8[i] = g.TargetStr;

                    // A completed goal is never overdue according to IsOverdue, so at most one of
                    // these branches applies. Other rows keep default colors.
                    if (g.IsOverdue)
                    {
                        App.data_back_color[i] = System.Drawing.Color.FromArgb(254, 226, 226);
                        App.data_Fore_color[i] = System.Drawing.Color.FromArgb(220, 38, 38);
                    }
                    else if (g.Status == "Completed")
                    {
                        App.data_back_color[i] = System.Drawing.Color.FromArgb(209, 250, 229);
                        App.data_Fore_color[i] = System.Drawing.Color.FromArgb(22, 163, 74);
                    }
                }
                // Columns 9 to 26 are reset because the goals report fills only 8.
                for (int c = 9; c <= 26; c++) { App.rep_cols_h[c] = -10; App.rep_cols_w[c] = 0; }
            }

            // The report name is the page title plus the employee's name. The preview opens
            // modally with the page's current theme.
            string reportName = $"{txtPageTitle.Text} - {_empName}";
            App.ReportName = reportName;
            PrintPreviewWindow printWin = new PrintPreviewWindow("Store_code", reportName);
            printWin.ApplyTheme(_isDarkMode);
            printWin.ShowDialog();
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Replaces every App data column (26), signature column (14) and trailing column (14), plus
    /// the two color arrays, with new arrays of length cnt. Earlier contents are dropped; unset
    /// strings are null and unset colors are default.
    /// </summary>
    private static void InitPrintArrays(int cnt)
    {
        App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt]; App.data4 = new string[cnt];
        App.data5 = new string[cnt]; App.data6 = new string[cnt]; App.data7 = new string[cnt]; App.data8 = new string[cnt];
        App.data9 = new string[cnt]; App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
        App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt]; App.data16 = new string[cnt];
        App.data17 = new string[cnt]; App.data18 = new string[cnt]; App.data19 = new string[cnt]; App.data20 = new string[cnt];
        App.data21 = new string[cnt]; App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
        App.data25 = new string[cnt]; App.data26 = new string[cnt];
        App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt];
        App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt];
        App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt]; App.datasignature9 = new string[cnt];
        App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
        App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
        App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt]; App.datalast4 = new string[cnt];
        App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt]; App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt];
        App.datalast9 = new string[cnt]; App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
        App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
        App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];
    }

    // ==================== Labels ====================

    private string GetGoalStatusLabel(string status) => status switch
    {
        "NotStarted" => _language == 0 ? "لم يبدأ" : "Not Started",
        "InProgress" => _language == 0 ? "قيد التنفيذ" : "In Progress",
        "OnTrack"    => _language == 0 ? "على المسار" : "On Track",
        "AtRisk"     => _language == 0 ? "في خطر" : "At Risk",
        "Completed"  => _language == 0 ? "مكتمل" : "Completed",
        "Cancelled"  => _language == 0 ? "ملغي" : "Cancelled",
        _            => status
    };

    /// <summary>
    /// Unknown statuses pass through unchanged, so a status that is not listed shows its raw value.
    /// </summary>
    private string GetReviewStatusLabel(string status) => status switch
    {
        "Draft"       => _language == 0 ? "مسودة" : "Draft",
        "Pending"     => _language == 0 ? "بانتظار" : "Pending",
        "Submitted"   => _language == 0 ? "مرسل" : "Submitted",
        "Acknowledged"=> _language == 0 ? "معتمد" : "Acknowledged",
        _             => status
    };

    /// <summary>
    /// Unlike the status helpers, any unknown or empty type, such as "X", is shown as Other.
    /// </summary>
    private string GetReviewTypeLabel(string type) => type switch
    {
        "Annual"     => _language == 0 ? "سنوي" : "Annual",
        "MidYear"    => _language == 0 ? "نصف سنوي" : "Mid-Year",
        "Quarterly"  => _language == 0 ? "ربع سنوي" : "Quarterly",
        "Probation"  => _language == 0 ? "فترة تجربة" : "Probation",
        _            => _language == 0 ? "أخرى" : "Other"
    };

    /// <summary>
    /// Grid labels have an emoji prefix and short English words. Anything not listed falls into
    /// Other.
    /// </summary>
    private string GetCategoryLabel(string category) => category switch
    {
        "Performance" => "📈 " + (_language == 0 ? "أداء" : "Perf"),
        "Development" => "🎓 " + (_language == 0 ? "تطوير" : "Dev"),
        "Project"     => "📊 " + (_language == 0 ? "مشروع" : "Proj"),
        "Financial"   => "💰 " + (_language == 0 ? "مالي" : "Fin"),
        "Service"     => "🤝 " + (_language == 0 ? "خدمة" : "Svc"),
        _             => "📋 " + (_language == 0 ? "أخرى" : "Other")
    };

    /// <summary>
    /// Anything other than High or Low, including an empty string, is shown as Medium.
    /// </summary>
    private string GetPriorityLabel(string priority) => priority switch
    {
        "High"   => "🔴 " + (_language == 0 ? "عالية" : "High"),
        "Low"    => "🟢 " + (_language == 0 ? "منخفضة" : "Low"),
        _        => "🟡 " + (_language == 0 ? "متوسطة" : "Medium")
    };

    /// <summary>
    /// This is the plain-text print counterpart of GetCategoryLabel, with full English words and no
    /// emoji.
    /// </summary>
    private string GetCategoryPrint(string category) => category switch
    {
        "Performance" => _language == 0 ? "أداء" : "Performance",
        "Development" => _language == 0 ? "تطوير" : "Development",
        "Project" => _language == 0 ? "مشروع" : "Project",
        "Financial" => _language == 0 ? "مالي" : "Financial",
        "Service" => _language == 0 ? "خدمة" : "Service",
        _ => _language == 0 ? "أخرى" : "Other"
    };

    /// <summary>
    /// This is the print counterpart of GetPriorityLabel, with the same Medium default.
    /// </summary>
    private string GetPriorityPrint(string priority) => priority switch
    {
        "High"  => _language == 0 ? "عالية" : "High",
        "Low"   => _language == 0 ? "منخفضة" : "Low",
        _       => _language == 0 ? "متوسطة" : "Medium"
    };

    /// <summary>
    /// Ratings from 1 to 5 map to that number of stars. Anything else, such as 0 or 6, gives a
    /// dash.
    /// </summary>
    private static string GetStarStr(int rating) => rating switch
    {
        5 => "★★★★★", 4 => "★★★★", 3 => "★★★",
        2 => "★★", 1 => "★", _ => "—"
    };

    /// <summary>
    /// Null becomes "". Single quotes are doubled and outer spaces trimmed, so " O'K " becomes
    /// "O''K".
    /// </summary>
    private static string Safe(string text) => (text ?? "").Replace("'", "''").Trim();

    // ==================== Model & Status ====================

    private class GoalRow
    {
        /// <summary>
        /// Keeps the raw values from the database, plus labels worked out at load time. The
        /// computed properties below are what the grid columns and print read.
        /// </summary>
        public string GoalCode { get; set; } = "";
        public string GoalTitle { get; set; } = "";
        public string Category { get; set; } = "";
        public string Priority { get; set; } = "Medium";
        public string Status { get; set; } = "NotStarted";
        public decimal Progress { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? TargetDate { get; set; }
        public string CatLabel { get; set; } = "";
        public string PriLabel { get; set; } = "";
        public string StatusLabel { get; set; } = "";

        /// <summary>
        /// A goal is overdue when its target date is strictly before today and its status is
        /// neither Completed nor Cancelled. A goal due yesterday and InProgress is overdue; one due
        /// today is not; one with no target date never is.
        /// </summary>
        public bool IsOverdue => TargetDate.HasValue &&
            TargetDate.Value < DateTime.Today &&
            Status is not "Completed" and not "Cancelled";

        /// <summary>
        /// Rounded with no decimals, so 66.7 becomes "67%".
        /// </summary>
        public string ProgressStr => $"{Progress:F0}%";
        /// <summary>
        /// A missing date becomes a dash in both the grid and print.
        /// </summary>
        public string StartStr => StartDate?.ToString("yyyy-MM-dd") ?? "—";
        public string TargetStr => TargetDate?.ToString("yyyy-MM-dd") ?? "—";
    }

    /// <summary>
    /// Holds only preformatted strings, apart from the raw Status, which print needs for status
    /// counts and row colors.
    /// </summary>
    private class ReviewRow
    {
        public string ReviewCode { get; set; } = "";
        public string Reviewer { get; set; } = "";
        public string ReviewType { get; set; } = "";
        public string DateStr { get; set; } = "";
        public string ScoreStr { get; set; } = "";
        public string RatingStr { get; set; } = "";
        public string StatusLabel { get; set; } = "";
        public string Status { get; set; } = "Draft";
    }

    /// <summary>
    /// Parses a "#RRGGBB" string into a new brush on every call.
    /// </summary>
    private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// If the toast fails, the error is ignored, so the status text and indicator color are still
    /// updated.
    /// </summary>
    private void UpdateStatus(string msg, bool isSuccess)
    {
        try { Toast.Status(this, msg, isSuccess); } catch { }
        txtStatus.Text = msg;
        statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
    }

    /// <summary>
    /// Reloads goals and reviews but not the profile, and keeps the current tab, because _activeTab
    /// is not reset here.
    /// </summary>
    private void BtnRefresh_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(_selectedEmpCode) && _selectedEmpCode != "0")
        {
            LoadGoals();
            LoadReviews();
            ShowTab();
        }
    }

    private void BtnHelp_Click(object sender, RoutedEventArgs e)
    {
        // The help window is owned by the window hosting this page and is shown modally.
        var helpWin = new IndividualReportHelpWindow(_language) { Owner = Window.GetWindow(this) };
        helpWin.ShowDialog();
    }

    /// <summary>
    /// Only this page is collapsed; no window is minimized.
    /// </summary>
    private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        // When the host window is a desktop, the page is closed through it. Otherwise the page
        // removes itself by clearing its parent's content.
        if (Window.GetWindow(this) is desktop dt) dt.CloseCurrentPage();
        else if (Parent is ContentControl cc) cc.Content = null;
    }

    /// <summary>
    /// Sets the page-level resource brushes, which other elements can reference by key, and also
    /// sets grid colors directly. The card backgrounds are set separately below.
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
            dgGoals.RowBackground = ToBrush("#1E293B");
            dgGoals.AlternatingRowBackground = ToBrush("#334155");
            dgGoals.Foreground = ToBrush("#E2E8F0");
        }
        else
        {
            mainGrid.Background = ToBrush("#F1F5F9");
            Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
            Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
            Resources["LabelForegroundBrush"] = ToBrush("#64748B");
            Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            dgGoals.RowBackground = Brushes.White;
            dgGoals.AlternatingRowBackground = ToBrush("#F8FAFC");
            dgGoals.Foreground = ToBrush("#1E293B");
        }

        // The same card color is applied to all five cards, so they always match in either theme.
        var cardBg = isDarkMode ? ToBrush("#1E293B") : new SolidColorBrush(Colors.White);
        cardHeader.Background = cardBg;
        cardSelector.Background = cardBg;
        cardProfile.Background = cardBg;
        cardProgressBar.Background = cardBg;
        cardTabs.Background = cardBg;

        // The null-conditional covers a call made before the search control exists.
        searchEmployee?.ApplyTheme(isDarkMode);
    }

    /// <summary>
    /// Sets layout direction and all fixed captions. Column headers start with the goals names
    /// because the goals tab is the default.
    /// </summary>
    private void ApplyLanguage()
    {
        bool ar = _language == 0;
        FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        txtPageTitle.Text = ar ? "تقرير الأداء الفردي" : "Individual Performance Report";
        txtSubTitle.Text = ar ? "تقرير أداء موظف واحد بالتفصيل" : "Detailed single employee performance report";
        lblSelectEmp.Text = ar ? "اختر الموظف:" : "Select Employee:";
        // The placeholder is shown only while no employee is selected, so an existing selection
        // keeps its name.
        if (string.IsNullOrEmpty(_selectedEmpCode))
            txtEmployee.Text = ar ? "— اختر الموظف —" : "— Select employee —";

        lblStatGoals.Text = ar ? "أهداف" : "Goals";
        lblStatDone.Text = ar ? "مكتمل" : "Done";
        lblStatOverdue.Text = ar ? "متأخر" : "Overdue";
        lblStatAvg.Text = ar ? "متوسط" : "Average";
        lblOverallProgress.Text = ar ? "الإنجاز الكلي" : "Overall Progress";

        txtTabGoals.Text = ar ? "🎯 الأهداف" : "🎯 Goals";
        txtTabReviews.Text = ar ? "📝 المراجعات" : "📝 Reviews";

        colCode.Header = "#";
        colTitle.Header = ar ? "عنوان الهدف" : "Goal Title";
        colCategory.Header = ar ? "التصنيف" : "Category";
        colPriority.Header = ar ? "الأولوية" : "Priority";
        colStatus.Header = ar ? "الحالة" : "Status";
        colProgress.Header = ar ? "التقدم %" : "Progress";
        colStart.Header = ar ? "البداية" : "Start";
        colTarget.Header = ar ? "الاستهداف" : "Target";

        txtStatus.Text = ar ? "جاهز" : "Ready";
    }
}

/*
 * Builds a team performance report page. A manager is picked from a list, that manager's active
 * subordinates are found, and their goals, reviews and per-member totals are read from the
 * database into three row lists that share one data grid. Picking a manager runs the profile,
 * goals, reviews and summary loaders in that order and then ShowTab. ShowTab rebinds the grid,
 * relabels its seven columns for the active tab and recomputes the stats and progress bar from the
 * goal list. Printing copies the active list into static arrays on App and opens a preview window.
 * Language 0 gives Arabic labels and right-to-left layout, and any other value gives English.
 */
using Work_Hub.Data;
using Work_Hub.Windows;
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using System.Data;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using WpfFlowDirection = System.Windows.FlowDirection;
using WpfBrushes = System.Windows.Media.Brushes;
using WpfMessageBox = System.Windows.MessageBox;

namespace Work_Hub.Performance.Performance4
{
    public partial class TeamReportPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// The language index and theme flag are copied from App in the constructor. _language
        /// drives every label choice and which name columns the queries select. _isDarkMode is kept
        /// so the print preview gets the same theme.
        /// </summary>
        int _language; bool _isDarkMode;
        /// <summary>
        /// Holds the Tag of the chosen combo item. It is empty until the first selection, "0" for
        /// the placeholder entry, and otherwise an employee code that every query filters on.
        /// </summary>
        string _selectedMgrCode = "";
        /// <summary>
        /// ShowTab treats any value other than "goals" or "reviews" as the summary tab.
        /// BtnPrint_Click treats any value other than "reviews" or "summary" as goals.
        /// </summary>
        string _activeTab = "goals"; // goals, reviews, summary
        /// <summary>
        /// Filled by LoadTeamProfile and read by BtnPrint_Click for the report headers. ClearAll
        /// leaves them as they are, so they change only when another manager is loaded.
        /// </summary>
        string _mgrName = ""; string _mgrDept = ""; int _teamCount;

        /// <summary>
        /// Each list is rebuilt from scratch by LoadGoals, LoadReviews or BuildSummary. The grid is
        /// bound directly to whichever list the active tab names.
        /// </summary>
        List<TeamReportRow> _goalRows = new();
        List<TeamReportRow> _reviewRows = new();
        List<TeamReportRow> _summaryRows = new();

        /// <summary>
        /// One row shape serves all three tabs. Col1 to Col8 hold formatted display text bound by
        /// the grid columns, while Status, Priority, Progress and TargetDate keep the raw values
        /// used for stats and print colouring. IsOverdue is true only when a target date exists, is
        /// before today, and the status is neither Completed nor Cancelled. For example, an
        /// InProgress goal due yesterday counts as overdue, but one due today does not.
        /// </summary>
        public class TeamReportRow { public string Col1 { get; set; } = ""; public string Col2 { get; set; } = ""; public string Col3 { get; set; } = ""; public string Col4 { get; set; } = ""; public string Col5 { get; set; } = ""; public string Col6 { get; set; } = ""; public string Col7 { get; set; } = ""; public string Col8 { get; set; } = ""; public string Status { get; set; } = "NotStarted"; public string Priority { get; set; } = "Medium"; public decimal Progress { get; set; } public DateTime? TargetDate { get; set; } public bool IsOverdue => TargetDate.HasValue && TargetDate.Value < DateTime.Today && Status is not ("Completed" or "Cancelled"); }

        public TeamReportPage()
        {
            InitializeComponent();
            // If the permission check fails, the constructor stops here. The page keeps its XAML
            // content, but no language, theme or manager list is applied.
            if (!Services.PermissionGate.RequireReportAccess(this, "performance", true)) return;
            // Button permissions are applied each time the control raises Loaded, not during
            // construction.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "performance");
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Language goes first so the column headers and page texts are set before the theme
            // and the manager list.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadManagers();
        }

        /// <summary>
        /// Doubles each single quote, trims, and turns null into an empty string, so the value can
        /// sit inside the N'...' literals the queries build. For example, "a'b " becomes "a''b".
        /// </summary>
        string Safe(string t) => (t ?? "").Replace("'", "''").Trim();

        // ── Managers ────────────────────────────────────────────
        void LoadManagers()
        {
            // Picks the Arabic or English full-name column, used both for display and for
            // ordering.
            string nc = _language == 0 ? "full_name_ar" : "full_name_en";
            try
            {
                // Get employees who have subordinates (are managers)
                DataTable dt;
                // Managers are active employees who have at least one active direct report or are
                // listed as a department's manager. If this query throws, the catch below replaces
                // the result with every active employee, so a failing first query still yields a
                // list.
                try
                {
                    dt = DatabaseHelper.ExecuteQuery(@"
                        SELECT DISTINCT m.emp_code, m." + nc + @" as mname
                        FROM employees m
                        WHERE m.is_active = 1
                        AND (EXISTS (SELECT 1 FROM employees e2 WHERE e2.manager_id = m.emp_code AND e2.is_active = 1)
                             OR EXISTS (SELECT 1 FROM departments d WHERE d.manager_emp_id = m.emp_code))
                        ORDER BY m." + nc);
                }
                catch
                {
                    // Fallback: all active employees
                    dt = DatabaseHelper.ExecuteQuery("SELECT emp_code, " + nc + " as mname FROM employees WHERE is_active = 1 ORDER BY " + nc);
                }

                // The first item is a placeholder whose Tag "0" is read by CmbManager_Changed as
                // no selection.
                cmbManager.Items.Clear();
                cmbManager.Items.Add(new ComboBoxItem { Content = _language == 0 ? "-- اختر المدير --" : "-- Select Manager --", Tag = "0" });
                foreach (DataRow dr in dt.Rows)
                {
                    // Each item shows "code - name" and keeps the bare code in Tag, which becomes
                    // _selectedMgrCode.
                    string c = dr["emp_code"]?.ToString() ?? "";
                    cmbManager.Items.Add(new ComboBoxItem { Content = $"{c} - {dr["mname"]}", Tag = c });
                }
                // After every reload the combo starts on the placeholder, not on a manager.
                cmbManager.SelectedIndex = 0;
            }
            catch { }
        }

        void CmbManager_Changed(object s, SelectionChangedEventArgs e)
        {
            // A missing item or Tag is treated as "0", the placeholder.
            _selectedMgrCode = (cmbManager.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
            if (_selectedMgrCode == "0") { ClearAll(); return; }
            // The profile loads first because it sets the team count. All three lists must be
            // filled before ShowTab, which binds one of them and sets stats and card visibility
            // from all three. Changing manager always returns to the goals tab.
            LoadTeamProfile(); LoadGoals(); LoadReviews(); BuildSummary();
            _activeTab = "goals"; ShowTab();
        }

        void ClearAll()
        {
            // Empties the lists and hides the profile, progress and tab cards. The stat text
            // blocks and the manager name and department texts keep their last values.
            _goalRows.Clear(); _reviewRows.Clear(); _summaryRows.Clear();
            dgReport.ItemsSource = null;
            cardProfile.Visibility = Visibility.Collapsed;
            cardProgressBar.Visibility = Visibility.Collapsed;
            cardTabs.Visibility = Visibility.Collapsed;
            txtRowCount.Text = "";
        }

        // ── Team Profile ────────────────────────────────────────

        void LoadTeamProfile()
        {
            string nc = _language == 0 ? "full_name_ar" : "full_name_en";
            string dc = _language == 0 ? "aname" : "ename";
            try
            {
                // The left join keeps the manager row even without a department, and the
                // department name then becomes an empty string.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.{nc} as ename, ISNULL(d.{dc},'') as dept
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    WHERE e.emp_code = N'{Safe(_selectedMgrCode)}'");
                // If the code matches no employee, the name and department texts keep their
                // previous values.
                if (dt.Rows.Count > 0)
                {
                    _mgrName = dt.Rows[0]["ename"]?.ToString() ?? "";
                    _mgrDept = dt.Rows[0]["dept"]?.ToString() ?? "";
                    txtMgrName.Text = _mgrName; txtMgrDept.Text = _mgrDept;
                }
                // Team size comes from its own GetTeamCodes call, the same lookup each loader
                // repeats.
                _teamCount = GetTeamCodes().Count; txtStatMembers.Text = _teamCount.ToString();
                cardProfile.Visibility = Visibility.Visible;
            }
            catch { }
        }

        /// <summary>
        /// Returns the active employees reporting to the selected manager, excluding the manager.
        /// It matches on manager_id first. Only when that yields no rows or throws does it try
        /// departments whose manager is the selected employee. Empty codes are skipped, and an
        /// error in the fallback query returns an empty list.
        /// </summary>
        List<string> GetTeamCodes()
        {
            var codes = new List<string>();
            try
            {
                DataTable dt;
                try
                {
                    dt = DatabaseHelper.ExecuteQuery($@"
                        SELECT DISTINCT emp_code FROM employees
                        WHERE is_active = 1
                        AND manager_id = N'{Safe(_selectedMgrCode)}'
                        AND emp_code != N'{Safe(_selectedMgrCode)}'");
                }
                catch { dt = new DataTable(); }
                // The empty DataTable from the catch above also takes this fallback path.
                if (dt.Rows.Count == 0)
                {
                    // Fallback: via dept manager
                    dt = DatabaseHelper.ExecuteQuery($@"
                        SELECT e.emp_code FROM employees e
                        INNER JOIN departments d ON d.code = e.dept_id
                        WHERE e.is_active = 1
                        AND d.manager_emp_id = N'{Safe(_selectedMgrCode)}'
                        AND e.emp_code != N'{Safe(_selectedMgrCode)}'");
                }
                foreach (DataRow dr in dt.Rows) { string c = dr["emp_code"]?.ToString() ?? ""; if (!string.IsNullOrEmpty(c)) codes.Add(c); }
            }
            catch { }
            return codes;
        }

        // ── Goals ───────────────────────────────────────────────

        void LoadGoals()
        {
            // Cleared first, so an empty team or a failed query leaves an empty list rather than
            // the previous manager's goals.
            _goalRows.Clear();
            var codes = GetTeamCodes(); if (codes.Count == 0) return;
            // Builds the IN list; for example, codes A1 and B2 give N'A1',N'B2'.
            string inC = string.Join(",", codes.Select(c => "N'" + Safe(c) + "'"));
            string nc = _language == 0 ? "full_name_ar" : "full_name_en";

            try
            {
                // Only active goals are read, ordered by employee name, then status text, then
                // target date.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.{nc} as ename, g.goal_title, g.category, g.priority,
                           g.goal_status, g.progress_percent, g.target_date
                    FROM employee_goals g
                    INNER JOIN employees e ON e.emp_code = g.employee_id
                    WHERE g.employee_id IN ({inC}) AND g.is_active = 1
                    ORDER BY e.{nc}, g.goal_status, g.target_date");

                foreach (DataRow dr in dt.Rows)
                {
                    // The raw status is kept in Status for the stats and IsOverdue, and translated
                    // separately for display in Col5.
                    string status = dr["goal_status"]?.ToString() ?? "NotStarted";
                    // Progress shows with no decimals and a percent sign, so 62.4 becomes "62%".
                    // Missing progress shows "0%" and counts as 0 in averages. A missing date
                    // shows a dash and leaves TargetDate null, so that goal is never overdue.
                    _goalRows.Add(new TeamReportRow
                    {
                        Col1 = dr["ename"]?.ToString() ?? "",
                        Col2 = dr["goal_title"]?.ToString() ?? "",
                        Col3 = CatLbl(dr["category"]?.ToString() ?? ""),
                        Col4 = PriLbl(dr["priority"]?.ToString() ?? "Medium"),
                        Col5 = StatusLbl(status),
                        Col6 = dr["progress_percent"] != DBNull.Value ? $"{Convert.ToDecimal(dr["progress_percent"]):F0}%" : "0%",
                        Col7 = dr["target_date"] != DBNull.Value ? $"{Convert.ToDateTime(dr["target_date"]):yyyy-MM-dd}" : "—",
                        Status = status,
                        Priority = dr["priority"]?.ToString() ?? "Medium",
                        Progress = dr["progress_percent"] != DBNull.Value ? Convert.ToDecimal(dr["progress_percent"]) : 0,
                        TargetDate = dr["target_date"] != DBNull.Value ? Convert.ToDateTime(dr["target_date"]) : null,
                    });
                }
            }
            catch { }
        }

        // ── Reviews ─────────────────────────────────────────────

        void LoadReviews()
        {
            // Cleared first, for the same reason as in LoadGoals.
            _reviewRows.Clear();
            var codes = GetTeamCodes(); if (codes.Count == 0) return;
            string inC = string.Join(",", codes.Select(c => "N'" + Safe(c) + "'"));
            string nc = _language == 0 ? "full_name_ar" : "full_name_en";

            try
            {
                // The left joins keep reviews whose employee or reviewer row is missing, with
                // empty names. Every review of the team is included regardless of status, newest
                // first.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ISNULL(e.{nc},'') as ename, ISNULL(rv.{nc},'') as reviewer,
                           r.review_type, r.review_date, r.overall_score,
                           r.overall_rating, r.status
                    FROM performance_reviews r
                    LEFT JOIN employees e ON e.emp_code = r.emp_id
                    LEFT JOIN employees rv ON rv.emp_code = r.reviewer_id
                    WHERE r.emp_id IN ({inC})
                    ORDER BY r.review_date DESC");

                foreach (DataRow dr in dt.Rows)
                {
                    // Col6 turns an integer rating into stars through StarStr. The raw status is
                    // kept in Status for print colouring.
                    _reviewRows.Add(new TeamReportRow
                    {
                        Col1 = dr["ename"]?.ToString() ?? "",
                        Col2 = dr["reviewer"]?.ToString() ?? "—",
                        Col3 = RTypeLbl(dr["review_type"]?.ToString() ?? ""),
                        Col4 = dr["review_date"] != DBNull.Value ? $"{Convert.ToDateTime(dr["review_date"]):yyyy-MM-dd}" : "—",
                        Col5 = dr["overall_score"] != DBNull.Value ? $"{Convert.ToDecimal(dr["overall_score"]):F1}" : "—",
                        Col6 = dr["overall_rating"] != DBNull.Value ? StarStr(Convert.ToInt32(dr["overall_rating"])) : "—",
                        Col7 = RSL(dr["status"]?.ToString() ?? "Draft"),
                        Status = dr["status"]?.ToString() ?? "Draft",
                    });
                }
            }
            catch { }
        }

        // ── Summary ─────────────────────────────────────────────

        void BuildSummary()
        {
            // Cleared first; the list is replaced by a sorted copy at the end.
            _summaryRows.Clear();
            var codes = GetTeamCodes(); if (codes.Count == 0) return;
            string nc = _language == 0 ? "full_name_ar" : "full_name_en";

            try
            {
                // Runs three queries per member (name, goal totals and review totals), so cost
                // grows with team size.
                foreach (var code in codes)
                {
                    string c = Safe(code);
                    var nameDt = DatabaseHelper.ExecuteQuery($"SELECT {nc} as ename FROM employees WHERE emp_code = N'{c}'");
                    string name = nameDt.Rows.Count > 0 ? nameDt.Rows[0]["ename"]?.ToString() ?? "" : "";

                    // Goals stats
                    var gDt = DatabaseHelper.ExecuteQuery($@"
                        SELECT COUNT(*) as cnt,
                               SUM(CASE WHEN goal_status='Completed' THEN 1 ELSE 0 END) as done,
                               AVG(progress_percent) as avg_prog
                        FROM employee_goals
                        WHERE employee_id = N'{c}' AND is_active = 1");

                    // The aggregate query returns one row even when the member has no active
                    // goals. SUM and AVG then come back as DBNull, so those values fall back to 0.
                    int goalCnt = 0, goalDone = 0;
                    decimal avgProg = 0;
                    if (gDt.Rows.Count > 0)
                    {
                        goalCnt = gDt.Rows[0]["cnt"] != DBNull.Value ? Convert.ToInt32(gDt.Rows[0]["cnt"]) : 0;
                        goalDone = gDt.Rows[0]["done"] != DBNull.Value ? Convert.ToInt32(gDt.Rows[0]["done"]) : 0;
                        avgProg = gDt.Rows[0]["avg_prog"] != DBNull.Value ? Convert.ToDecimal(gDt.Rows[0]["avg_prog"]) : 0;
                    }

                    // Reviews stats
                    var rDt = DatabaseHelper.ExecuteQuery($@"
                        SELECT COUNT(*) as cnt, AVG(overall_score) as avg_score
                        FROM performance_reviews
                        WHERE emp_id = N'{c}' AND overall_score > 0");

                    // Only reviews with a positive score count, so unscored reviews affect neither
                    // the count nor the average. With none, avgScore stays 0 and Col6 shows a
                    // dash.
                    int revCnt = 0; decimal avgScore = 0;
                    if (rDt.Rows.Count > 0)
                    {
                        revCnt = rDt.Rows[0]["cnt"] != DBNull.Value ? Convert.ToInt32(rDt.Rows[0]["cnt"]) : 0;
                        avgScore = rDt.Rows[0]["avg_score"] != DBNull.Value ? Convert.ToDecimal(rDt.Rows[0]["avg_score"]) : 0;
                    }

                    // The rating uses average goal progress only, not review scores. 80 or more is
                    // Star, 50 to under 80 is Good, and below 50 is Low. So an average of 65 gives
                    // Good, and a member with no goals, averaging 0, gives Low.
                    string rating = avgProg >= 80 ? (_language == 0 ? "🌟 متميز" : "🌟 Star") :
                                    avgProg >= 50 ? (_language == 0 ? "👍 جيد" : "👍 Good") :
                                    (_language == 0 ? "⚠️ ضعيف" : "⚠️ Low");

                    _summaryRows.Add(new TeamReportRow
                    {
                        Col1 = name, Col2 = goalCnt.ToString(), Col3 = goalDone.ToString(),
                        Col4 = $"{avgProg:F0}%", Col5 = revCnt.ToString(),
                        Col6 = avgScore > 0 ? $"{avgScore:F1}" : "—",
                        Col7 = rating, Progress = avgProg,
                    });
                }

                // Sorted by average progress, highest first. This assigns a new list, so the grid
                // sees it only when ShowTab rebinds ItemsSource.
                _summaryRows = _summaryRows.OrderByDescending(r => r.Progress).ToList();
            }
            catch { }
        }

        // ── Tab Switching ───────────────────────────────────────

        void BtnTabGoals_Click(object s, RoutedEventArgs e) { _activeTab = "goals"; ShowTab(); }
        void BtnTabReviews_Click(object s, RoutedEventArgs e) { _activeTab = "reviews"; ShowTab(); }
        void BtnTabSummary_Click(object s, RoutedEventArgs e) { _activeTab = "summary"; ShowTab(); }

        /// <summary>
        /// Re-templates all three tab buttons on each call. The active tab gets the gradient
        /// template and white text, the others the plain template and the muted colour, with
        /// templates built fresh each time.
        /// </summary>
        void ShowTab()
        {
            var activeTpl = MakeTabTemplateGrad(); var inactiveTpl = MakeTabTemplatePlain();
            btnTabGoals.Template = _activeTab == "goals" ? activeTpl : inactiveTpl;
            btnTabReviews.Template = _activeTab == "reviews" ? MakeTabTemplateGrad() : MakeTabTemplatePlain();
            btnTabSummary.Template = _activeTab == "summary" ? MakeTabTemplateGrad() : MakeTabTemplatePlain();
            txtTabGoals.Foreground = _activeTab == "goals" ? WpfBrushes.White : TB("#64748B");
            txtTabReviews.Foreground = _activeTab == "reviews" ? WpfBrushes.White : TB("#64748B");
            txtTabSummary.Foreground = _activeTab == "summary" ? WpfBrushes.White : TB("#64748B");

            // The eighth column is hidden on every tab, and Col8 is never filled.
            col8.Visibility = Visibility.Collapsed;

            if (_activeTab == "goals")
            {
                // The goals tab reuses ApplyGoalsColumns, the same header set ApplyLanguage
                // installs at start-up.
                dgReport.ItemsSource = _goalRows;
                ApplyGoalsColumns();
                txtRowCount.Text = _language == 0 ? $"عدد الأهداف: {_goalRows.Count}" : $"Goals: {_goalRows.Count}";
            }
            else if (_activeTab == "reviews")
            {
                dgReport.ItemsSource = _reviewRows;
                // Headers and bindings are reset on each switch because the same seven columns
                // show different fields per tab.
                col1.Header = _language == 0 ? "الموظف" : "Employee"; col1.Binding = new Binding("Col1");
                col2.Header = _language == 0 ? "المراجع" : "Reviewer"; col2.Binding = new Binding("Col2");
                col3.Header = _language == 0 ? "النوع" : "Type"; col3.Binding = new Binding("Col3");
                col4.Header = _language == 0 ? "التاريخ" : "Date"; col4.Binding = new Binding("Col4");
                col5.Header = _language == 0 ? "التقييم" : "Score"; col5.Binding = new Binding("Col5");
                col6.Header = _language == 0 ? "الدرجة" : "Rating"; col6.Binding = new Binding("Col6");
                col7.Header = _language == 0 ? "الحالة" : "Status"; col7.Binding = new Binding("Col7");
                txtRowCount.Text = _language == 0 ? $"عدد المراجعات: {_reviewRows.Count}" : $"Reviews: {_reviewRows.Count}";
            }
            else
            {
                dgReport.ItemsSource = _summaryRows;
                col1.Header = _language == 0 ? "العضو" : "Member"; col1.Binding = new Binding("Col1");
                col2.Header = _language == 0 ? "الأهداف" : "Goals"; col2.Binding = new Binding("Col2");
                col3.Header = _language == 0 ? "مكتمل" : "Done"; col3.Binding = new Binding("Col3");
                col4.Header = _language == 0 ? "متوسط %" : "Avg %"; col4.Binding = new Binding("Col4");
                col5.Header = _language == 0 ? "المراجعات" : "Reviews"; col5.Binding = new Binding("Col5");
                col6.Header = _language == 0 ? "تقييم" : "Score"; col6.Binding = new Binding("Col6");
                col7.Header = _language == 0 ? "التصنيف" : "Rating"; col7.Binding = new Binding("Col7");
                txtRowCount.Text = _language == 0 ? $"عدد الأعضاء: {_summaryRows.Count}" : $"Members: {_summaryRows.Count}";
            }

            // Stats always come from the goal and review lists, whichever tab is active.
            UpdateStats();
            // The tab card stays hidden only when all three lists are empty. The progress card
            // appears only when there are goals.
            cardTabs.Visibility = (_goalRows.Count > 0 || _reviewRows.Count > 0 || _summaryRows.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            cardProgressBar.Visibility = _goalRows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        void ApplyGoalsColumns()
        {
            col1.Header = _language == 0 ? "الموظف" : "Employee"; col1.Binding = new Binding("Col1");
            col2.Header = _language == 0 ? "عنوان الهدف" : "Goal Title"; col2.Binding = new Binding("Col2");
            col3.Header = _language == 0 ? "التصنيف" : "Category"; col3.Binding = new Binding("Col3");
            col4.Header = _language == 0 ? "الأولوية" : "Priority"; col4.Binding = new Binding("Col4");
            col5.Header = _language == 0 ? "الحالة" : "Status"; col5.Binding = new Binding("Col5");
            col6.Header = _language == 0 ? "التقدم %" : "Progress"; col6.Binding = new Binding("Col6");
            col7.Header = _language == 0 ? "الاستهداف" : "Target"; col7.Binding = new Binding("Col7");
        }

        // ── Stats ───────────────────────────────────────────────

        void UpdateStats()
        {
            // IsOverdue excludes completed goals, so no goal counts as both done and overdue.
            int completed = _goalRows.Count(r => r.Status == "Completed");
            int overdue = _goalRows.Count(r => r.IsOverdue);
            // A plain mean with every goal weighted equally. For example, 40, 60 and 100 give
            // 66.67, shown as "67%".
            decimal avg = _goalRows.Count > 0 ? _goalRows.Average(r => r.Progress) : 0;

            txtStatGoals.Text = _goalRows.Count.ToString();
            txtStatDone.Text = completed.ToString();
            txtStatOverdue.Text = overdue.ToString();
            txtStatAvg.Text = $"{avg:F0}%";
            txtStatReviews.Text = _reviewRows.Count.ToString();

            // Progress bar
            txtOverallPct.Text = $"{avg:F0}%";
            // The colour bands use the same 80 and 50 thresholds as the summary rating.
            string pc = avg >= 80 ? "#16A34A" : avg >= 50 ? "#F59E0B" : "#EF4444";
            progressFill.Background = TB(pc); txtOverallPct.Foreground = TB(pc);
            // Fill width is the parent grid's width scaled by the average; for example, 400 at 60%
            // gives 240. If the grid has no measured width yet (ActualWidth 0), the width is set
            // when progressFill raises Loaded instead.
            try { var pg = progressFill.Parent as Grid;
                if (pg != null && pg.ActualWidth > 0) progressFill.Width = pg.ActualWidth * (double)(avg / 100);
                else progressFill.Loaded += (s2, e2) => { var pg2 = progressFill.Parent as Grid; if (pg2 != null) progressFill.Width = pg2.ActualWidth * (double)(avg / 100); };
            } catch { }

            // A ready status is shown after every tab switch or refresh.
            UpdateStatus(_language == 0 ? "جاهز" : "Ready", true);
        }

        // ── Templates ───────────────────────────────────────────

        ControlTemplate MakeTabTemplateGrad()
        {
            // Builds a Button template in code: a rounded, padded Border with a two-stop linear
            // gradient background wrapping a ContentPresenter, so the button's own content still
            // shows.
            var tpl = new ControlTemplate(typeof(Button));
            var bd = new FrameworkElementFactory(typeof(Border));
            bd.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            bd.SetValue(Border.PaddingProperty, new Thickness(16, 8, 16, 8));
            var grad = new LinearGradientBrush();
            grad.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#0D9488"), 0));
            grad.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#14B8A6"), 1));
            bd.SetValue(Border.BackgroundProperty, grad);
            bd.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            tpl.VisualTree = bd; return tpl;
        }

        ControlTemplate MakeTabTemplatePlain()
        {
            // Same Border shape, padding and corner radius as the gradient template but with a
            // solid background, so tabs keep their size when switching.
            var tpl = new ControlTemplate(typeof(Button));
            var bd = new FrameworkElementFactory(typeof(Border));
            bd.SetValue(Border.BackgroundProperty, TB("#F1F5F9"));
            bd.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            bd.SetValue(Border.PaddingProperty, new Thickness(16, 8, 16, 8));
            bd.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            tpl.VisualTree = bd; return tpl;
        }

        // ── Print ───────────────────────────────────────────────
        void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Prints whichever list the active tab uses, and does nothing when that list is empty.
            var rows = _activeTab == "reviews" ? _reviewRows : _activeTab == "summary" ? _summaryRows : _goalRows;
            if (rows.Count == 0) return;
            try
            {
                string tabName = _activeTab == "reviews" ? (_language == 0 ? "مراجعات الفريق" : "Team Reviews") :
                    _activeTab == "summary" ? (_language == 0 ? "ملخص الأعضاء" : "Member Summary") :
                    (_language == 0 ? "أهداف الفريق" : "Team Goals");

                // The header average comes from the goal list even when printing reviews or the
                // summary. The done and overdue counts are read back from the stat text blocks
                // that UpdateStats filled.
                decimal avgP = _goalRows.Count > 0 ? _goalRows.Average(r => r.Progress) : 0;

                App.rep_hed1 = txtPageTitle.Text + " - " + tabName;
                App.rep_sub_hed1 = $"{(_language == 0 ? "المدير" : "Manager")}: {_mgrName}  ({_mgrDept})";
                App.rep_sub_hed2 = _language == 0
                    ? $"الأعضاء: {_teamCount}  |  الأهداف: {_goalRows.Count}  |  مكتمل: {txtStatDone.Text}  |  متأخر: {txtStatOverdue.Text}  |  المتوسط: {avgP:F0}%  |  المراجعات: {_reviewRows.Count}"
                    : $"Members: {_teamCount}  |  Goals: {_goalRows.Count}  |  Done: {txtStatDone.Text}  |  Overdue: {txtStatOverdue.Text}  |  Avg: {avgP:F0}%  |  Reviews: {_reviewRows.Count}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets the App-wide report settings before setting this report's own, since
                // these static arrays keep values from earlier reports.
                for (int x = 1; x <= 9; x++) App.rep_cols_w[x] = 0;
                for (int x = 0; x <= 20; x++) { App.ssrep_cols_w[x] = 0; App.ssrep_cols_h[x] = -30; App.srep_cols[x] = ""; }
                for (int x = 0; x <= 2; x++) { App.rep_cols_l[x] = 0; App.rep_cols_wl[x] = 0; App.rep_cols_l2[x] = 0; App.rep_cols_wl2[x] = 0; }
                for (int x = 1; x <= 6; x++) App.rep_cols_h[x] = 0;
                App.doc_orin = "2";
                // Seven printed columns with widths 6, 6, 3, 4, 4, 3 and 3. Their headers are
                // copied from the grid, so they match the active tab and language.
                App.rep_cols_w[1] = 6; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 4; App.rep_cols_w[5] = 4; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 3;
                App.rep_cols[1] = col1.Header?.ToString() ?? ""; App.rep_cols[2] = col2.Header?.ToString() ?? "";
                App.rep_cols[3] = col3.Header?.ToString() ?? ""; App.rep_cols[4] = col4.Header?.ToString() ?? "";
                App.rep_cols[5] = col5.Header?.ToString() ?? ""; App.rep_cols[6] = col6.Header?.ToString() ?? "";
                App.rep_cols[7] = col7.Header?.ToString() ?? "";

                // Arrays are sized one larger than the row count; slot i holds row i and the last
                // slot stays empty.
                int cnt = rows.Count + 1;
                InitPrintArrays(cnt);
                for (int i = 0; i < rows.Count; i++)
                {
                    var r = rows[i];
                    App.data1[i] = r.Col1; App.data2[i] = r.Col2; App.data3[i] = r.Col3;
                    // Stars in the review rating are replaced by asterisks before printing; other
                    // tabs print Col6 unchanged.
                    App.data4[i] = r.Col4; App.data5[i] = r.Col5; App.data6[i] = _activeTab == "reviews" ? r.Col6.Replace("★", "*") : r.Col6; App.data7[i] = r.Col7;
                    // Only goal and review rows get colours. For goals, overdue is checked before
                    // completed; for reviews, only Draft and Acknowledged get colours. All other
                    // rows keep the default Color value left by InitPrintArrays.
                    if (_activeTab == "goals")
                    {
                        if (r.IsOverdue) { App.data_back_color[i] = System.Drawing.Color.FromArgb(254, 226, 226); App.data_Fore_color[i] = System.Drawing.Color.FromArgb(220, 38, 38); }
                        else if (r.Status == "Completed") { App.data_back_color[i] = System.Drawing.Color.FromArgb(209, 250, 229); App.data_Fore_color[i] = System.Drawing.Color.FromArgb(22, 163, 74); }
                    }
                    else if (_activeTab == "reviews")
                    {
                        if (r.Status == "Draft") { App.data_back_color[i] = System.Drawing.Color.FromArgb(254, 243, 199); App.data_Fore_color[i] = System.Drawing.Color.FromArgb(146, 64, 14); }
                        else if (r.Status == "Acknowledged") { App.data_back_color[i] = System.Drawing.Color.FromArgb(209, 250, 229); App.data_Fore_color[i] = System.Drawing.Color.FromArgb(22, 163, 74); }
                    }
                }
                for (int x = 8; x <= 26; x++) { App.rep_cols_h[x] = -10; App.rep_cols_w[x] = 0; }

                string reportName = txtPageTitle.Text + " - " + _mgrName;
                App.ReportName = reportName;
                // The preview is modal. Any exception while preparing or showing it goes to the
                // status bar instead of propagating.
                var preview = new Tools.PrintPreviewWindow("Store_code", reportName);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// Reallocates every data, signature and last array and both colour arrays at the given
        /// length. This drops values from an earlier report and gives unused columns empty arrays
        /// of the same length as the used ones.
        /// </summary>
        void InitPrintArrays(int cnt)
        {
            App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt];
            App.data4 = new string[cnt]; App.data5 = new string[cnt]; App.data6 = new string[cnt]; App.data7 = new string[cnt];
            App.data8 = new string[cnt]; App.data9 = new string[cnt]; App.data10 = new string[cnt];
            App.data11 = new string[cnt]; App.data12 = new string[cnt]; App.data13 = new string[cnt];
            App.data14 = new string[cnt]; App.data15 = new string[cnt]; App.data16 = new string[cnt];
            App.data17 = new string[cnt]; App.data18 = new string[cnt]; App.data19 = new string[cnt];
            App.data20 = new string[cnt]; App.data21 = new string[cnt]; App.data22 = new string[cnt];
            App.data23 = new string[cnt]; App.data24 = new string[cnt]; App.data25 = new string[cnt];
            App.data26 = new string[cnt]; App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt];
            App.datasignature3 = new string[cnt]; App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt];
            App.datasignature6 = new string[cnt]; App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt];
            App.datasignature9 = new string[cnt]; App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt];
            App.datasignature12 = new string[cnt]; App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
            App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt];
            App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt];
            App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt];
            App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
            App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
            App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];
        }

        /// <summary>
        /// Builds a new brush from a hex string on each call; ColorConverter throws if the string
        /// is not a valid colour.
        /// </summary>
        SolidColorBrush TB(string h) => new((Color)ColorConverter.ConvertFromString(h));
        /// <summary>
        /// Tries a toast first and ignores any failure there. It then always sets the status text
        /// and the indicator, using the first colour for success and the second for failure.
        /// </summary>
        void UpdateStatus(string m, bool ok) { try { Helpers.Toast.Status(this, m, ok); } catch { } txtStatus.Text = m; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        /// <summary>
        /// Unknown or empty categories show as Other.
        /// </summary>
        string CatLbl(string c) => c switch { "Performance" => _language == 0 ? "📈 أداء" : "📈 Perf", "Development" => _language == 0 ? "🎓 تطوير" : "🎓 Dev", "Project" => _language == 0 ? "📊 مشروع" : "📊 Proj", "Financial" => _language == 0 ? "💰 مالي" : "💰 Fin", "Service" => _language == 0 ? "🤝 خدمة" : "🤝 Svc", _ => _language == 0 ? "📋 أخرى" : "📋 Other" };
        /// <summary>
        /// Anything other than High or Low, including empty, shows as medium priority.
        /// </summary>
        string PriLbl(string p) => p switch { "High" => _language == 0 ? "🔴 عالية" : "🔴 High", "Low" => _language == 0 ? "🟢 منخفضة" : "🟢 Low", _ => _language == 0 ? "🟡 متوسطة" : "🟡 Med" };
        /// <summary>
        /// Unknown statuses are shown as their raw text.
        /// </summary>
        string StatusLbl(string s) => s switch { "NotStarted" => _language == 0 ? "لم يبدأ" : "Not Started", "InProgress" => _language == 0 ? "قيد التنفيذ" : "In Progress", "OnTrack" => _language == 0 ? "على المسار" : "On Track", "AtRisk" => _language == 0 ? "في خطر" : "At Risk", "Completed" => _language == 0 ? "مكتمل" : "Completed", "Cancelled" => _language == 0 ? "ملغي" : "Cancelled", _ => s };
        /// <summary>
        /// Unknown or empty review types show as Other.
        /// </summary>
        string RTypeLbl(string t) => t switch { "Annual" => _language == 0 ? "سنوي" : "Annual", "MidYear" => _language == 0 ? "نصف سنوي" : "Mid-Year", "Quarterly" => _language == 0 ? "ربع سنوي" : "Quarterly", "Probation" => _language == 0 ? "فترة تجربة" : "Probation", _ => _language == 0 ? "أخرى" : "Other" };
        /// <summary>
        /// Unknown review statuses pass through unchanged, as in StatusLbl.
        /// </summary>
        string RSL(string s) => s switch { "Draft" => _language == 0 ? "مسودة" : "Draft", "Pending" => _language == 0 ? "بانتظار" : "Pending", "Submitted" => _language == 0 ? "مرسل" : "Submitted", "Acknowledged" => _language == 0 ? "معتمد" : "Acknowledged", _ => s };
        /// <summary>
        /// A rating of 3 gives three stars. Any value outside 1 to 5, including 0, gives a dash.
        /// </summary>
        string StarStr(int r) => r switch { 5 => "★★★★★", 4 => "★★★★", 3 => "★★★", 2 => "★★", 1 => "★", _ => "—" };

        /// <summary>
        /// Opens the help window modally, owned by the window that hosts this page.
        /// </summary>
        void BtnHelp_Click(object s, RoutedEventArgs e) => new TeamReportHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();

        void BtnRefresh_Click(object s, RoutedEventArgs e)
        {
            // Reloads the three lists and redraws the current tab without switching tabs. The
            // profile card, including the member count, is not refreshed.
            if (!string.IsNullOrEmpty(_selectedMgrCode) && _selectedMgrCode != "0") { LoadGoals(); LoadReviews(); BuildSummary(); ShowTab(); }
        }

        /// <summary>
        /// Only hides the control; its data and selection stay in place.
        /// </summary>
        void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// If the hosting window is desktop, that window closes the page. Otherwise the page
        /// detaches itself from a ContentControl parent, and in any other host nothing happens.
        /// </summary>
        void BtnClose_Click(object s, RoutedEventArgs e)
        { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Swaps the page's resource brushes by key and the grid row colours between the dark
            // and light palettes.
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); dgReport.RowBackground = TB("#1E293B"); dgReport.AlternatingRowBackground = TB("#334155"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); dgReport.RowBackground = WpfBrushes.White; dgReport.AlternatingRowBackground = TB("#F8FAFC"); }
            // The five cards get their background set directly, in addition to the resource
            // entries.
            var cb = isDarkMode ? TB("#1E293B") : WpfBrushes.White;
            cardHeader.Background = cb; cardSelector.Background = cb; cardProfile.Background = cb; cardTabs.Background = cb; cardProgressBar.Background = cb;
        }

        void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic mode flips the whole page to right-to-left.
                FlowDirection = WpfFlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير أداء الفريق"; txtSubTitle.Text = "عرض أهداف ومراجعات أعضاء فريقك";
                lblManager.Text = "المدير / قائد الفريق:";
                txtTabGoals.Text = "🎯 أهداف الفريق"; txtTabReviews.Text = "📝 المراجعات"; txtTabSummary.Text = "📊 ملخص الأعضاء";
                lblProgress.Text = "متوسط إنجاز الفريق";
                lblStatMembers.Text = " عضو"; lblStatGoals.Text = " هدف"; lblStatDone.Text = " مكتمل";
                lblStatOverdue.Text = " متأخر"; lblStatAvg.Text = " متوسط"; lblStatReviews.Text = " مراجعة";
                txtStatus.Text = "اختر المدير لعرض فريقه";
            }
            else
            {
                FlowDirection = WpfFlowDirection.LeftToRight;
                txtPageTitle.Text = "Team Performance Report"; txtSubTitle.Text = "View goals and reviews of your team members";
                lblManager.Text = "Manager / Team Lead:";
                txtTabGoals.Text = "🎯 Team Goals"; txtTabReviews.Text = "📝 Reviews"; txtTabSummary.Text = "📊 Member Summary";
                lblProgress.Text = "Team Average Progress";
                lblStatMembers.Text = " Members"; lblStatGoals.Text = " Goals"; lblStatDone.Text = " Done";
                lblStatOverdue.Text = " Overdue"; lblStatAvg.Text = " Average"; lblStatReviews.Text = " Reviews";
                txtStatus.Text = "Select manager to view team";
                // Only the English layout sets the sixth column's width to 80.
                col6.Width = 80;
            }
            // Installs the goal headers and bindings to match the default goals tab. The eighth
            // column gets a header even though ShowTab keeps it collapsed.
            ApplyGoalsColumns(); col8.Header = _language == 0 ? "التقييم" : "Rating";
        }
    }
}

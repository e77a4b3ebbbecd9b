/*
 * Builds a two-tab trend report for a chosen date range and department. One tab compares each
 * active employee's average goal progress at the start and end of the period. The other compares
 * each employee's first and last scored performance review in the period. Analyze and
 * AnalyzeReviews each rebuild their own row list from per-employee SQL queries and both write the
 * same stat text blocks, so ShowTab runs last to point the single grid and its reused columns at
 * the active tab's list and restore that tab's stats. Printing copies the visible tab's headers,
 * rows and per-row colors into static App arrays before opening a modal PrintPreviewWindow.
 */
using Stimulsoft.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;

namespace Work_Hub.Performance.Performance4;

public partial class TrendAnalysisPage : UserControl, IThemeable
{
    /// <summary>
    /// 0 selects Arabic labels and Arabic name columns; any other value selects English.
    /// </summary>
    private int _language;
    private bool _isDarkMode;
    /// <summary>
    /// Holds "goals" or "reviews" and is set only by the two tab buttons; ShowTab and
    /// BtnPrint_Click compare against these exact strings.
    /// </summary>
    private string _activeTab = "goals";
    /// <summary>
    /// Goal-trend rows, replaced by a new sorted list on each Analyze run; ShowTab re-binds the
    /// grid to whichever list this field currently holds.
    /// </summary>
    private List<TrendRow> _rows = new();
    /// <summary>
    /// Review-trend rows, likewise replaced by a new sorted list on each AnalyzeReviews run.
    /// </summary>
    private List<ReviewTrendRow> _reviewRows = new();

    public TrendAnalysisPage()
    {

        InitializeComponent();
         // When report access is denied the constructor stops here, so language, theme,
         // departments and default dates are never applied.
         if (!Services.PermissionGate.RequireReportAccess(this, "performance", true)) return;
    // The handler runs on every Loaded event, which WPF raises again each time the control is
    // placed back into a visual tree.
    Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "performance");
        _language = App.Language; _isDarkMode = App.IsDarkMode;
        // _language must be assigned before LoadDepts, which picks both the department name column
        // and the "All" label from it.
        ApplyLanguage(); ApplyTheme(_isDarkMode); LoadDepts();
        // The default range runs from three months before today through today.
        dpFrom.SelectedDate = DateTime.Today.AddMonths(-3);
        dpTo.SelectedDate = DateTime.Today;
    }

    /// <summary>
    /// Doubles single quotes and trims, so the value can sit inside a '...' SQL literal; for
    /// example " ab'c " becomes "ab''c". Null becomes an empty string.
    /// </summary>
    private static string Safe(string t) => (t ?? "").Replace("'", "''").Trim();

    private void LoadDepts()
    {
        // The first item, tagged "0", is the all-departments marker that both analysis methods
        // test for; every other item carries a department code in Tag.
        cmbDept.Items.Clear();
        cmbDept.Items.Add(new ComboBoxItem { Content = _language == 0 ? "📋 كل الأقسام" : "📋 All Depts", Tag = "0" });
        try
        {
            var namF = _language == 0 ? "aname" : "ename";
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $"SELECT code, {namF} as dname FROM departments WHERE is_active = 1 ORDER BY {namF}").Rows)
                cmbDept.Items.Add(new ComboBoxItem { Content = r["dname"]?.ToString(), Tag = r["code"]?.ToString() });
        }
        catch { }
        // Index 0 defaults the filter to all departments, and still applies when the department
        // query failed and only that item exists.
        cmbDept.SelectedIndex = 0;
    }

    private void FilterChanged(object s, object e) { }

    /// <summary>
    /// Both analyses run on every click. Each one overwrites the shared stat blocks, so ShowTab
    /// must run last to leave the stats, row count and grid matching the visible tab. The status
    /// line ends up showing the review message, because that call runs second.
    /// </summary>
    private void BtnAnalyze_Click(object s, RoutedEventArgs e) { Analyze(); AnalyzeReviews(); ShowTab(); }
    /// <summary>
    /// Runs the same sequence as Analyze, re-querying with the current filters.
    /// </summary>
    private void BtnRefresh_Click(object s, RoutedEventArgs e) { Analyze(); AnalyzeReviews(); ShowTab(); }

    // ══════════════════════════════════════════════
    // ANALYZE
    // ══════════════════════════════════════════════
    private void Analyze()
    {
        // Returns quietly if either date is unset. Builds one TrendRow per active employee with at
        // least one active goal, using three queries per employee: current goal totals, the
        // average progress at the start of the period, and the count of progress updates in the
        // period.
        if (dpFrom.SelectedDate == null || dpTo.SelectedDate == null) return;
        try
        {
            var empN = _language == 0 ? "full_name_ar" : "full_name_en";
            var deptN = _language == 0 ? "aname" : "ename";
            // Reads the selected item's tag; with no selection it falls back to "0", meaning all
            // departments.
            var deptCode = (cmbDept.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
            var from = $"{dpFrom.SelectedDate:yyyy-MM-dd}";
            // Appending 23:59:59 makes the upper bound include log entries stamped at any time on
            // the end date.
            var to = $"{dpTo.SelectedDate:yyyy-MM-dd} 23:59:59";

            // EXISTS keeps only employees with an active goal. The LEFT JOIN keeps employees whose
            // department row is missing, giving them an empty dept_name, and a null dept_id
            // becomes dept_code 0.
            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT DISTINCT e.emp_code, e.{empN} as emp_name, ISNULL(e.dept_id, 0) as dept_code,
                           ISNULL(d.{deptN},'') as dept_name
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    WHERE e.is_active = 1 {(deptCode != "0" ? "AND e.dept_id = " + deptCode : "")}
                    AND EXISTS (SELECT 1 FROM employee_goals g WHERE g.employee_id = e.emp_code AND g.is_active = 1)
                    ORDER BY e.{empN}");

            // The list is cleared in place before refilling; the grid may still reference this
            // same list until ItemsSource is reassigned below.
            _rows.Clear();
            foreach (DataRow r in dt.Rows)
            {
                string empId = r["emp_code"]?.ToString() ?? "";
                // The employee code is escaped once and reused in every per-employee query below.
                string safeId = Safe(empId);
                var row = new TrendRow
                {
                    EmpCode = empId,
                    EmpName = r["emp_name"]?.ToString() ?? "",
                    DeptCode = r["dept_code"] != DBNull.Value ? Convert.ToInt32(r["dept_code"]) : 0,
                    Dept = r["dept_name"]?.ToString() ?? "",
                };

                // Current goal stats
                var cur = DatabaseHelper.ExecuteQuery($@"
                        SELECT COUNT(*) as total,
                               SUM(CASE WHEN goal_status='Completed' THEN 1 ELSE 0 END) as completed,
                               AVG(progress_percent) as avg_now
                        FROM employee_goals
                        WHERE employee_id = N'{safeId}' AND is_active = 1");
                // SUM and AVG come back NULL when no active goals match, so each value is checked
                // and defaults to 0.
                if (cur.Rows.Count > 0)
                {
                    row.TotalGoals = cur.Rows[0]["total"] != DBNull.Value ? Convert.ToInt32(cur.Rows[0]["total"]) : 0;
                    row.Completed = cur.Rows[0]["completed"] != DBNull.Value ? Convert.ToInt32(cur.Rows[0]["completed"]) : 0;
                    row.LastAvg = cur.Rows[0]["avg_now"] != DBNull.Value ? Convert.ToDecimal(cur.Rows[0]["avg_now"]) : 0;
                }

                // First avg in period: each active goal's earliest progress in period (its current one if not updated), averaged as avg_now is
                try
                {
                    // For each active goal, OUTER APPLY picks the earliest 'Employee' log entry in
                    // the period, and ISNULL substitutes the goal's current progress when there is
                    // none, so an un-updated goal adds the same value to both averages. Example:
                    // goal A is now at 80 with a first in-period log of 50, and goal B is now at
                    // 60 with no log. FirstAvg is (50+60)/2 = 55, LastAvg is (80+60)/2 = 70, and
                    // Change is +15.
                    var first = DatabaseHelper.ExecuteQuery($@"
                            SELECT AVG(ISNULL(f.new_percent, g.progress_percent)) AS new_percent
                            FROM employee_goals g
                            OUTER APPLY (SELECT TOP 1 p.new_percent
                                         FROM goal_progress_log p
                                         WHERE p.goal_code = g.goal_code AND p.goal_type = 'Employee'   -- ✅ كان Id المحلى
                                           AND p.log_date >= '{Safe(from)}' AND p.log_date <= '{Safe(to)}'
                                         ORDER BY p.log_date ASC) f
                            WHERE g.employee_id = N'{safeId}' AND g.is_active = 1");
                    // A NULL average becomes 0. If the query throws, FirstAvg is set to LastAvg,
                    // which yields a zero change for this employee.
                    row.FirstAvg = first.Rows.Count > 0
                                   ? (first.Rows[0]["new_percent"] != DBNull.Value ? Convert.ToDecimal(first.Rows[0]["new_percent"]) : 0)
                                   : row.LastAvg;
                }
                catch { row.FirstAvg = row.LastAvg; }

                // Updates count in period
                try
                {
                    // Counts every log row for this employee's goals within the period; this join
                    // does not filter on g.is_active.
                    var upd = DatabaseHelper.ExecuteQuery($@"
                            SELECT COUNT(*) as cnt
                            FROM goal_progress_log p
                            INNER JOIN employee_goals g ON p.goal_code = g.goal_code AND p.goal_type = 'Employee'
                            WHERE g.employee_id = N'{safeId}'
                              AND p.log_date >= '{Safe(from)}' AND p.log_date <= '{Safe(to)}'");
                    // A missing or NULL count gives 0, and so does a failed query.
                    row.Updates = upd.Rows.Count > 0 && upd.Rows[0]["cnt"] != DBNull.Value
                                  ? Convert.ToInt32(upd.Rows[0]["cnt"]) : 0;
                }
                catch { row.Updates = 0; }

                // A positive value means average progress rose over the period; the Trend property
                // compares it against 2 points on each side.
                row.Change = row.LastAvg - row.FirstAvg;
                // The label is fixed when the row is built, so it reflects the language in effect
                // when Analyze ran.
                row.TrendLabel = row.Trend switch
                {
                    "Up" => _language != 0 ? "⬆️ Improved" : "⬆️ تحسّن",
                    "Down" => _language != 0 ? "⬇️ Declined" : "⬇️ تراجع",
                    _ => _language != 0 ? "➡️ Stable" : "➡️ مستقر"
                };

                // Employees whose goal total came back 0 are dropped.
                if (row.TotalGoals > 0) _rows.Add(row);
            }

            // Default sort: most improved first
            _rows = _rows.OrderByDescending(r => r.Change).ToList();
            // The grid is bound here whatever the active tab is; ShowTab, which both buttons call
            // afterwards, re-binds it to the correct list.
            dgTrend.ItemsSource = _rows;
            UpdateStats();
            txtRowCount.Text = _language == 0 ? $"عدد الموظفين: {_rows.Count}" : $"Employees: {_rows.Count}";
            UpdateStatus(_language == 0 ? $"تم تحليل {_rows.Count} موظف" : $"Analyzed {_rows.Count} employees", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Fills the header stats from the goal rows; UpdateStatsReviews reuses the same text blocks.
    /// Average change example: changes of +10 and -4 give "+3.0%". A zero average prints "+0.0%",
    /// because the sign test uses &gt;=.
    /// </summary>
    private void UpdateStats()
    {
        txtStatEmps.Text = _rows.Count.ToString();
        txtStatGoals.Text = _rows.Sum(r => r.TotalGoals).ToString();
        // The counts use the computed Trend property, so they follow the same 2-point threshold as
        // the grid's labels.
        txtStatImproved.Text = _rows.Count(r => r.Trend == "Up").ToString();
        txtStatDeclined.Text = _rows.Count(r => r.Trend == "Down").ToString();
        txtStatStable.Text = _rows.Count(r => r.Trend == "Stable").ToString();
        var avg = _rows.Count > 0 ? _rows.Average(r => r.Change) : 0m;
        txtStatAvgChange.Text = $"{(avg >= 0 ? "+" : "")}{avg:F1}%";
    }

    // ══════════════════════════════════════════════
    // ANALYZE REVIEWS (separated from Goal Analyze())
    // ══════════════════════════════════════════════

    private void AnalyzeReviews()
    {
        // Builds one ReviewTrendRow per active employee with at least one review scored above 0 in
        // the range, comparing the earliest and latest such review. The upper bound here is the
        // bare end date, while Analyze appends 23:59:59 to its own.
        if (dpFrom.SelectedDate == null || dpTo.SelectedDate == null) return;
        var from = $"{dpFrom.SelectedDate:yyyy-MM-dd}";
        var to = $"{dpTo.SelectedDate:yyyy-MM-dd}";
        var empN = _language == 0 ? "full_name_ar" : "full_name_en";
        var deptN = _language == 0 ? "aname" : "ename";
        var deptCode = (cmbDept.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
        // An "All" selection or no selection yields no department condition.
        var deptCond = deptCode != "0" ? $"AND e.dept_id = {deptCode}" : "";
        try
        {
            // The EXISTS applies the same date range and score filter as the per-employee queries
            // below, so each returned employee had a matching review when this query ran.
            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT DISTINCT e.emp_code, e.{empN} as ename, ISNULL(e.dept_id, 0) as dept_code,
                           ISNULL(d.{deptN},'') as dept
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    WHERE e.is_active = 1 {deptCond}
                    AND EXISTS (SELECT 1 FROM performance_reviews r WHERE r.emp_id = e.emp_code
                        AND r.review_date BETWEEN '{Safe(from)}' AND '{Safe(to)}' AND r.overall_score > 0)
                    ORDER BY e.{empN}");

            _reviewRows.Clear();
            foreach (DataRow r in dt.Rows)
            {
                string empId = r["emp_code"]?.ToString() ?? "";
                string safeId = Safe(empId);

                // The earliest and latest scored reviews come from two TOP 1 queries with opposite
                // ordering; with a single review both return the same row, and Change is 0.
                var first = DatabaseHelper.ExecuteQuery($@"
                        SELECT TOP 1 overall_score, overall_rating FROM performance_reviews
                        WHERE emp_id = N'{safeId}' AND review_date BETWEEN '{Safe(from)}' AND '{Safe(to)}' AND overall_score > 0
                        ORDER BY review_date ASC");
                var last = DatabaseHelper.ExecuteQuery($@"
                        SELECT TOP 1 overall_score, overall_rating FROM performance_reviews
                        WHERE emp_id = N'{safeId}' AND review_date BETWEEN '{Safe(from)}' AND '{Safe(to)}' AND overall_score > 0
                        ORDER BY review_date DESC");
                // Counts the same set of reviews that the first and last picks are drawn from.
                var cnt = DatabaseHelper.ExecuteQuery($@"
                        SELECT COUNT(*) as cnt FROM performance_reviews
                        WHERE emp_id = N'{safeId}' AND review_date BETWEEN '{Safe(from)}' AND '{Safe(to)}' AND overall_score > 0");

                // Skips the employee when either pick returned no row.
                if (first.Rows.Count == 0 || last.Rows.Count == 0) continue;

                // overall_score needs no DBNull check, because the > 0 condition already excludes
                // NULL scores from both picks.
                decimal firstScore = Convert.ToDecimal(first.Rows[0]["overall_score"]);
                decimal lastScore = Convert.ToDecimal(last.Rows[0]["overall_score"]);
                // A NULL rating becomes 0, which SStr shows as a dash.
                int firstRating = first.Rows[0]["overall_rating"] != DBNull.Value ? Convert.ToInt32(first.Rows[0]["overall_rating"]) : 0;
                int lastRating = last.Rows[0]["overall_rating"] != DBNull.Value ? Convert.ToInt32(last.Rows[0]["overall_rating"]) : 0;
                int revCount = cnt.Rows.Count > 0 ? Convert.ToInt32(cnt.Rows[0]["cnt"]) : 0;

                // Change is the last score minus the first. For example, a first score of 70 and a
                // last of 74.5 give +4.5, which exceeds the 2-point threshold and reads as Up.
                var row = new ReviewTrendRow
                {
                    EmpCode = empId,
                    EmpName = r["ename"]?.ToString() ?? "",
                    DeptCode = r["dept_code"] != DBNull.Value ? Convert.ToInt32(r["dept_code"]) : 0,
                    Dept = r["dept"]?.ToString() ?? "",
                    FirstScore = firstScore,
                    LastScore = lastScore,
                    Change = lastScore - firstScore,
                    FirstRating = firstRating,
                    LastRating = lastRating,
                    ReviewCount = revCount,
                };
                row.TrendLabel = row.Trend switch
                {
                    "Up" => _language != 0 ? "⬆️ Improved" : "⬆️ تحسّن",
                    "Down" => _language != 0 ? "⬇️ Declined" : "⬇️ تراجع",
                    _ => _language != 0 ? "➡️ Stable" : "➡️ مستقر"
                };
                _reviewRows.Add(row);
            }

            // Sort after all data is loaded; OrderByDescending returns a new list
            _reviewRows = _reviewRows.OrderByDescending(r => r.Change).ToList();

            // Writes the review stats into the shared blocks; ShowTab rewrites them with goal
            // stats afterwards when the goals tab is active.
            UpdateStatsReviews();
            UpdateStatus(_language != 0
                ? $"Analyzed reviews for {_reviewRows.Count} employees"
                : $"تم تحليل تقييمات {_reviewRows.Count} موظف", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Mirrors UpdateStats for review rows. The goals stat block shows the total review count, and
    /// the average change prints without a percent sign; for example, changes of 4.5 and -1.5 give
    /// "+1.5".
    /// </summary>
    private void UpdateStatsReviews()
    {
        txtStatEmps.Text = _reviewRows.Count.ToString();
        txtStatGoals.Text = _reviewRows.Sum(r => r.ReviewCount).ToString();
        txtStatImproved.Text = _reviewRows.Count(r => r.Trend == "Up").ToString();
        txtStatDeclined.Text = _reviewRows.Count(r => r.Trend == "Down").ToString();
        txtStatStable.Text = _reviewRows.Count(r => r.Trend == "Stable").ToString();
        var avg = _reviewRows.Count > 0 ? _reviewRows.Average(r => r.Change) : 0m;
        txtStatAvgChange.Text = $"{(avg >= 0 ? "+" : "")}{avg:F1}";
    }

    // ══════════════════════════════════════════════
    // TABS
    // ══════════════════════════════════════════════
    private void BtnTabGoals_Click(object s, RoutedEventArgs e) { _activeTab = "goals"; ShowTab(); }
    /// <summary>
    /// The tab buttons only record the choice; ShowTab does all of the visual and data switching.
    /// </summary>
    private void BtnTabReviews_Click(object s, RoutedEventArgs e) { _activeTab = "reviews"; ShowTab(); }

    /// <summary>
    /// Builds both button templates on every call: a rounded border with a two-stop gradient for
    /// the active tab and a flat background for the inactive one. It then re-binds the one grid and
    /// reuses its nine columns for whichever row type is shown, rewriting headers, binding paths,
    /// stats and the row count.
    /// </summary>
    private void ShowTab()
    {
        var activeTemplate = new System.Windows.Controls.ControlTemplate(typeof(System.Windows.Controls.Button));
        var t = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.Border));
        t.SetValue(System.Windows.Controls.Border.CornerRadiusProperty, new System.Windows.CornerRadius(8));
        t.SetValue(System.Windows.Controls.Border.PaddingProperty, new System.Windows.Thickness(16, 8, 16, 8));
        var activeBrush = new System.Windows.Media.LinearGradientBrush();
        activeBrush.GradientStops.Add(new System.Windows.Media.GradientStop(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#D946EF"), 0));
        activeBrush.GradientStops.Add(new System.Windows.Media.GradientStop(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#A855F7"), 1));
        t.SetValue(System.Windows.Controls.Border.BackgroundProperty, activeBrush);
        // Without the ContentPresenter, the templated button would draw only the border and none
        // of its content.
        t.AppendChild(new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.ContentPresenter)));
        activeTemplate.VisualTree = t;
        var inactiveTemplate = new System.Windows.Controls.ControlTemplate(typeof(System.Windows.Controls.Button));
        var t2 = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.Border));
        t2.SetValue(System.Windows.Controls.Border.BackgroundProperty, TB("#F1F5F9"));
        t2.SetValue(System.Windows.Controls.Border.CornerRadiusProperty, new System.Windows.CornerRadius(8));
        t2.SetValue(System.Windows.Controls.Border.PaddingProperty, new System.Windows.Thickness(16, 8, 16, 8));
        t2.AppendChild(new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.ContentPresenter)));
        inactiveTemplate.VisualTree = t2;
        // Any value other than "goals" is treated as the reviews tab here.
        bool isGoals = _activeTab == "goals";
        btnTabGoals.Template = isGoals ? activeTemplate : inactiveTemplate;
        btnTabReviews.Template = !isGoals ? activeTemplate : inactiveTemplate;
        txtTabGoals.Foreground = isGoals ? Brushes.White : TB("#64748B");
        txtTabReviews.Foreground = !isGoals ? Brushes.White : TB("#64748B");
        if (isGoals)
        {
            // Binding paths must match TrendRow property names; a mistyped path shows blank cells
            // instead of raising an error.
            dgTrend.ItemsSource = _rows;
            colEmpName.Header = _language == 0 ? "الموظف" : "Employee"; colEmpName.Binding = new System.Windows.Data.Binding("EmpName");
            colDept.Header = _language == 0 ? "القسم" : "Dept"; colDept.Binding = new System.Windows.Data.Binding("Dept");
            colTotalGoals.Header = _language == 0 ? "الأهداف" : "Goals"; colTotalGoals.Binding = new System.Windows.Data.Binding("TotalGoals");
            colFirstAvg.Header = _language == 0 ? "بداية الفترة" : "Period Start"; colFirstAvg.Binding = new System.Windows.Data.Binding("FirstAvgStr");
            colLastAvg.Header = _language == 0 ? "نهاية الفترة" : "Period End"; colLastAvg.Binding = new System.Windows.Data.Binding("LastAvgStr");
            colChange.Header = _language == 0 ? "التغيير" : "Change"; colChange.Binding = new System.Windows.Data.Binding("ChangeStr");
            colTrend.Header = _language == 0 ? "الاتجاه" : "Trend"; colTrend.Binding = new System.Windows.Data.Binding("TrendLabel");
            colCompleted.Header = _language == 0 ? "مكتمل" : "Done"; colCompleted.Binding = new System.Windows.Data.Binding("Completed");
            colUpdates.Header = _language == 0 ? "تحديثات" : "Updates"; colUpdates.Binding = new System.Windows.Data.Binding("Updates");
            UpdateStats();
            txtRowCount.Text = _language == 0 ? $"عدد الموظفين: {_rows.Count}" : $"Employees: {_rows.Count}";
        }
        else
        {
            // The same columns now show review data: the goals column carries ReviewCount, the
            // average columns carry the first and last scores, and the completed and updates
            // columns carry star ratings.
            dgTrend.ItemsSource = _reviewRows;
            colEmpName.Header = _language == 0 ? "الموظف" : "Employee"; colEmpName.Binding = new System.Windows.Data.Binding("EmpName");
            colDept.Header = _language == 0 ? "القسم" : "Dept"; colDept.Binding = new System.Windows.Data.Binding("Dept");
            colTotalGoals.Header = _language == 0 ? "المراجعات" : "Reviews"; colTotalGoals.Binding = new System.Windows.Data.Binding("ReviewCount");
            colFirstAvg.Header = _language == 0 ? "أول تقييم" : "First Score"; colFirstAvg.Binding = new System.Windows.Data.Binding("FirstStr");
            colLastAvg.Header = _language == 0 ? "آخر تقييم" : "Last Score"; colLastAvg.Binding = new System.Windows.Data.Binding("LastStr");
            colChange.Header = _language == 0 ? "التغيير" : "Change"; colChange.Binding = new System.Windows.Data.Binding("ChangeStr");
            colTrend.Header = _language == 0 ? "الاتجاه" : "Trend"; colTrend.Binding = new System.Windows.Data.Binding("TrendLabel");
            colCompleted.Header = _language == 0 ? "أول ★" : "First ★"; colCompleted.Binding = new System.Windows.Data.Binding("FirstStars");
            colUpdates.Header = _language == 0 ? "آخر ★" : "Last ★"; colUpdates.Binding = new System.Windows.Data.Binding("LastStars");
            UpdateStatsReviews();
            txtRowCount.Text = _language == 0 ? $"عدد الموظفين: {_reviewRows.Count}" : $"Employees: {_reviewRows.Count}";
        }
    }

    /// <summary>
    /// Prints only the active tab and does nothing when that tab's list is empty. Headers are read
    /// from the grid columns, so they follow whatever ShowTab last set, and the subtitle copies the
    /// stat text blocks as they currently stand.
    /// </summary>
    private void BtnPrint_Click(object s, RoutedEventArgs e)
    {
        bool isReviews = _activeTab == "reviews";
        if (!isReviews && _rows.Count == 0) return;
        if (isReviews && _reviewRows.Count == 0) return;
        try
        {
            // An unset date contributes an empty string to the period text.
            var period = $"{dpFrom.SelectedDate:yyyy-MM-dd} → {dpTo.SelectedDate:yyyy-MM-dd}";
            var tabLabel = isReviews
                ? (_language == 0 ? "اتجاه التقييمات" : "Review Trends")
                : (_language == 0 ? "اتجاه الأهداف" : "Goal Trends");
            App.rep_hed1 = txtPageTitle.Text + " - " + tabLabel;
            App.rep_sub_hed1 = _language == 0 ? "الفترة: " + period : "Period: " + period;
            App.rep_sub_hed2 = _language == 0
                ? $"تحسّن: {txtStatImproved.Text}  |  تراجع: {txtStatDeclined.Text}  |  مستقر: {txtStatStable.Text}  |  متوسط التغيير: {txtStatAvgChange.Text}"
                : $"Improved: {txtStatImproved.Text}  |  Declined: {txtStatDeclined.Text}  |  Stable: {txtStatStable.Text}  |  Avg Change: {txtStatAvgChange.Text}";
            App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

            // Clears the static layout arrays first, so widths, heights and headers from a
            // previously printed report do not carry over.
            for (int k = 1; k <= 9; k++) { App.rep_cols_w[k] = 0; }
            for (int k = 0; k <= 20; k++) { App.ssrep_cols_w[k] = 0; App.ssrep_cols_h[k] = -30; App.srep_cols[k] = ""; }
            for (int k = 0; k <= 2; k++) { App.rep_cols_l[k] = 0; App.rep_cols_wl[k] = 0; App.rep_cols_l2[k] = 0; App.rep_cols_wl2[k] = 0; }
            for (int k = 1; k <= 6; k++) { App.rep_cols_h[k] = 0; }

            App.doc_orin = "2";
            // Relative widths for the nine printed columns, in the same order as the grid columns.
            App.rep_cols_w[1] = 6; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 3;
            App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;

            App.rep_cols[1] = colEmpName.Header?.ToString() ?? "";
            App.rep_cols[2] = colDept.Header?.ToString() ?? "";
            App.rep_cols[3] = colTotalGoals.Header?.ToString() ?? "";
            App.rep_cols[4] = colFirstAvg.Header?.ToString() ?? "";
            App.rep_cols[5] = colLastAvg.Header?.ToString() ?? "";
            App.rep_cols[6] = colChange.Header?.ToString() ?? "";
            App.rep_cols[7] = colTrend.Header?.ToString() ?? "";
            App.rep_cols[8] = colCompleted.Header?.ToString() ?? "";
            App.rep_cols[9] = colUpdates.Header?.ToString() ?? "";

            // The arrays are sized one larger than the row count; the loops below fill only
            // indices 0 to Count-1.
            int cnt = (isReviews ? _reviewRows.Count : _rows.Count) + 1;
            InitPrintArrays(cnt);

            if (isReviews)
            {
                for (int i = 0; i < _reviewRows.Count; i++)
                {
                    var r = _reviewRows[i];
                    App.data1[i] = r.EmpName;
                    App.data2[i] = r.Dept;
                    App.data3[i] = r.ReviewCount.ToString();
                    App.data4[i] = r.FirstStr;
                    App.data5[i] = r.LastStr;
                    App.data6[i] = r.ChangeStr;
                    App.data7[i] = r.Trend switch
                    {
                        "Up" => _language != 0 ? "Improved" : "تحسّن",
                        "Down" => _language != 0 ? "Declined" : "تراجع",
                        _ => _language != 0 ? "Stable" : "مستقر"
                    };
                    // Star characters are swapped for asterisks in the printed copy.
                    App.data8[i] = r.FirstStars.Replace("★", "*");
                    App.data9[i] = r.LastStars.Replace("★", "*");
                    // Colors are stored by row index, so this must run after InitPrintArrays has
                    // sized the color arrays.
                    ApplyTrendColor(i, r.Trend);
                }
            }
            else
            {
                for (int i = 0; i < _rows.Count; i++)
                {
                    var r = _rows[i];
                    App.data1[i] = r.EmpName;
                    App.data2[i] = r.Dept;
                    App.data3[i] = r.TotalGoals.ToString();
                    App.data4[i] = r.FirstAvgStr;
                    App.data5[i] = r.LastAvgStr;
                    App.data6[i] = r.ChangeStr;
                    App.data7[i] = r.Trend switch
                    {
                        "Up" => _language != 0 ? "Improved" : "تحسّن",
                        "Down" => _language != 0 ? "Declined" : "تراجع",
                        _ => _language != 0 ? "Stable" : "مستقر"
                    };
                    App.data8[i] = r.Completed.ToString();
                    App.data9[i] = r.Updates.ToString();
                    ApplyTrendColor(i, r.Trend);
                }
            }

            // Columns 10 to 26 get zero width, leaving only the nine filled columns with any
            // width.
            for (int k = 10; k <= 26; k++) { App.rep_cols_h[k] = -10; App.rep_cols_w[k] = 0; }
            App.ReportName = txtPageTitle.Text + " - " + tabLabel;
            var pv = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text + " - " + tabLabel);
            // The preview is modal, so control returns here only after it closes.
            pv.ApplyTheme(_isDarkMode); pv.ShowDialog();
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Allocates every data, signature and last-row array plus both color arrays at the same
    /// length, replacing whatever a previous report left in App. Arrays this page never fills stay
    /// full of nulls.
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

    /// <summary>
    /// Only Up and Down rows get colors; Stable rows keep the default Color value the new array
    /// holds.
    /// </summary>
    private void ApplyTrendColor(int i, string trend)
    {
        if (trend == "Up") { App.data_back_color[i] = System.Drawing.Color.FromArgb(209, 250, 229); App.data_Fore_color[i] = System.Drawing.Color.FromArgb(22, 163, 74); }
        else if (trend == "Down") { App.data_back_color[i] = System.Drawing.Color.FromArgb(254, 226, 226); App.data_Fore_color[i] = System.Drawing.Color.FromArgb(220, 38, 38); }
    }

    /// <summary>
    /// Creates a fresh brush from a hex string on each call; a malformed string makes
    /// ColorConverter throw.
    /// </summary>
    private SolidColorBrush TB(string h) => new((Color)ColorConverter.ConvertFromString(h));
    /// <summary>
    /// Toast failures are swallowed so the status text and indicator still update; ok chooses
    /// between the two indicator colors.
    /// </summary>
    private void UpdateStatus(string m, bool ok) { try { Toast.Status(this, m, ok); } catch { } txtStatus.Text = m; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }
    /// <summary>
    /// Opens the help window as a modal dialog, owned by the hosting window and in the current
    /// language.
    /// </summary>
    private void BtnHelp_Click(object s, RoutedEventArgs e) => new Windows.TrendAnalysisHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
    /// <summary>
    /// Only hides the page; its rows, filters and tab state remain.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
    /// <summary>
    /// When the page is hosted in a desktop window, that window closes it; otherwise a
    /// ContentControl parent simply drops it as content.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop dk) dk.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

    /// <summary>
    /// Stores the mode, then swaps the main background, grid row colors and the page resource
    /// entries under the four brush keys; the four cards get their color set directly.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            mainGrid.Background = TB("#0F172A");
            Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
            Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
            dgTrend.RowBackground = TB("#1E293B"); dgTrend.AlternatingRowBackground = TB("#334155");
            dgTrend.Foreground = TB("#E2E8F0");
        }
        else
        {
            mainGrid.Background = TB("#F1F5F9");
            Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
            Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
            dgTrend.RowBackground = Brushes.White; dgTrend.AlternatingRowBackground = TB("#F8FAFC");
            dgTrend.Foreground = TB("#1E293B");
        }
        var cardBg = isDarkMode ? TB("#1E293B") : Brushes.White;
        cardHeader.Background = cardBg; cardFilters.Background = cardBg; cardStats.Background = cardBg; cardTabs.Background = cardBg;
    }

    /// <summary>
    /// Language 0 switches the whole page to right-to-left Arabic text, and any other value gives
    /// left-to-right English. The column headers set here are the goals-tab headers, which ShowTab
    /// rewrites when the tab changes.
    /// </summary>
    private void ApplyLanguage()
    {
        if (_language == 0)
        {
            FlowDirection = FlowDirection.RightToLeft;
            txtPageTitle.Text = "تحليل الاتجاهات"; txtSubTitle.Text = "مقارنة أداء الموظفين عبر الفترات الزمنية";
            lblDept.Text = "القسم:"; lblFrom.Text = "من:"; lblTo.Text = "إلى:"; txtBtnAnalyze.Text = "📊 تحليل";
            txtTabGoals.Text = "🎯 اتجاه الأهداف"; txtTabReviews.Text = "📝 اتجاه التقييمات";
            lblStatEmps.Text = "موظف"; lblStatGoals.Text = "هدف"; lblStatImproved.Text = "تحسّن";
            lblStatDeclined.Text = "تراجع"; lblStatStable.Text = "مستقر"; lblStatAvgChange.Text = "متوسط التغيير";
            colEmpName.Header = "الموظف"; colDept.Header = "القسم"; colTotalGoals.Header = "الأهداف";
            colFirstAvg.Header = "بداية الفترة"; colLastAvg.Header = "نهاية الفترة"; colChange.Header = "التغيير";
            colTrend.Header = "الاتجاه"; colCompleted.Header = "مكتمل"; colUpdates.Header = "تحديثات";
            txtStatus.Text = "اضغط تحليل لعرض النتائج";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            txtPageTitle.Text = "Trend Analysis"; txtSubTitle.Text = "Compare employee performance across time periods";
            lblDept.Text = "Dept:"; lblFrom.Text = "From:"; lblTo.Text = "To:"; txtBtnAnalyze.Text = "📊 Analyze";
            txtTabGoals.Text = "🎯 Goal Trends"; txtTabReviews.Text = "📝 Review Trends";
            lblStatEmps.Text = "Employees"; lblStatGoals.Text = "Goals"; lblStatImproved.Text = "Improved";
            lblStatDeclined.Text = "Declined"; lblStatStable.Text = "Stable"; lblStatAvgChange.Text = "Avg Change";
            colEmpName.Header = "Employee"; colDept.Header = "Dept"; colTotalGoals.Header = "Goals";
            colFirstAvg.Header = "Period Start"; colLastAvg.Header = "Period End"; colChange.Header = "Change";
            colTrend.Header = "Trend"; colCompleted.Header = "Done"; colUpdates.Header = "Updates";
            txtStatus.Text = "Press Analyze to view results";
        }
    }

    // ── ROW CLASSES ───────────────────────────────
    public class TrendRow
    {
        /// <summary>
        /// One goal-trend row per employee: FirstAvg and LastAvg are average progress percentages,
        /// and Change is their difference.
        /// </summary>
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public int DeptCode { get; set; }
        public string Dept { get; set; } = "";
        public string TrendLabel { get; set; } = "";
        public int TotalGoals { get; set; }
        public int Completed { get; set; }
        public int Updates { get; set; }
        public decimal FirstAvg { get; set; }
        public decimal LastAvg { get; set; }
        public decimal Change { get; set; }

        /// <summary>
        /// The display strings show whole numbers, and ChangeStr adds a plus sign for zero and
        /// above, so a change of 5 shows "+5%" and -3 shows "-3%".
        /// </summary>
        public string FirstAvgStr => $"{FirstAvg:F0}%";
        public string LastAvgStr => $"{LastAvg:F0}%";
        public string ChangeStr => $"{(Change >= 0 ? "+" : "")}{Change:F0}%";
        /// <summary>
        /// The comparisons are strict: a change of exactly +2 or -2 counts as Stable, while 2.5
        /// counts as Up.
        /// </summary>
        public string Trend => Change > 2 ? "Up" : Change < -2 ? "Down" : "Stable";
    }

    public class ReviewTrendRow
    {
        /// <summary>
        /// One review-trend row per employee, comparing the first and last scored review in the
        /// period.
        /// </summary>
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public int DeptCode { get; set; }
        public string Dept { get; set; } = "";
        public string TrendLabel { get; set; } = "";
        public int ReviewCount { get; set; }
        public decimal FirstScore { get; set; }
        public decimal LastScore { get; set; }
        public decimal Change { get; set; }
        public int FirstRating { get; set; }
        public int LastRating { get; set; }
        /// <summary>
        /// Scores print with one decimal, for example 74.5, and ChangeStr adds a plus sign for zero
        /// and above.
        /// </summary>
        public string FirstStr => $"{FirstScore:F1}";
        public string LastStr => $"{LastScore:F1}";
        public string ChangeStr => $"{(Change >= 0 ? "+" : "")}{Change:F1}";
        /// <summary>
        /// Applies the same 2-point threshold as TrendRow, here to the raw score difference.
        /// </summary>
        public string Trend => Change > 2 ? "Up" : Change < -2 ? "Down" : "Stable";
        public string FirstStars => SStr(FirstRating);
        public string LastStars => SStr(LastRating);
        /// <summary>
        /// Ratings 1 to 5 map to that many stars; anything else, including the 0 used for a missing
        /// rating, shows a dash.
        /// </summary>
        private static string SStr(int r) => r switch
        {
            5 => "★★★★★",
            4 => "★★★★",
            3 => "★★★",
            2 => "★★",
            1 => "★",
            _ => "—"
        };
    }
}

/*
 * Ranks active employees in two ways: by average progress on their active goals, and by average
 * overall score across their performance reviews. After the access check passes, the constructor
 * fills the department filter, and both data sets load once the control raises Loaded.
 * ApplyFilters is the hub. It picks the list for the active tab, filters it by department and
 * minimum count, numbers the rows, and binds the grid. It then refreshes the stat tiles and builds
 * the top-three podium. The `_activeTab` field is the shared switch that decides which list, stats
 * method and podium builder run, and SwitchTab rebinds the same eight grid columns to the other
 * row type. Printing copies the currently filtered rows into static `App` report fields before
 * opening the preview window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Performance.Performance4
{
    public partial class TopPerformersPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language code read once from `App` in the constructor. 0 selects Arabic labels, Arabic
        /// name columns in the SQL and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Current theme flag. ApplyTheme updates it, and the print preview reads it so the preview
        /// window matches the page.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Order matters here. Labels and theme are applied before LoadDepts so the first combo
        /// item is already in the right language. Data loading waits for Loaded, by which time the
        /// named controls and filters exist.
        /// </summary>
        public TopPerformersPage()
        {
            InitializeComponent();
            // When the report access check fails, the constructor returns right after
            // InitializeComponent. No handlers are attached, and no language, theme, departments
            // or data are loaded, so the page stays in its markup state.
            if (!Services.PermissionGate.RequireReportAccess(this, "performance", true)) return;
            // Button permissions are applied on Loaded, when the buttons are part of the live
            // visual tree.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "performance");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadDepts();
            // Goals load first and call ApplyFilters themselves; review rows load second and only
            // show once a later ApplyFilters runs, such as a tab switch or a filter change.
            Loaded += (s, e) => { LoadData(); LoadReviewData(); };
        }
        /// <summary>
        /// Rebuilds the department combo. The first item always has Tag "0", meaning all
        /// departments, and each later item's Tag is a department code as text. ApplyFilters
        /// compares that text with each row's DeptCode.
        /// </summary>
        private void LoadDepts()
        {
            cmbDept.Items.Clear();
            cmbDept.Items.Add(new ComboBoxItem { Content = _language == 0 ? "📋 كل الأقسام" : "📋 All Depts", Tag = "0" });
            try
            {
                // The display-name column follows the language, and the list is sorted by that
                // same name, so Arabic users see Arabic alphabetical order.
                string nc = _language == 0 ? "aname" : "ename";
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nc} as dname FROM departments WHERE is_active = 1 ORDER BY {nc}");
                foreach (DataRow r in dt.Rows)
                    cmbDept.Items.Add(new ComboBoxItem { Content = r["dname"]?.ToString(), Tag = r["code"]?.ToString() });
            }
            catch { }
            // Set after the try/catch so the filter starts on "all departments" even if the query
            // failed and only the first item exists.
            cmbDept.SelectedIndex = 0;
        }

        /// <summary>
        /// Reloads the goals ranking. On success it replaces `_allRows`, reapplies the filters and
        /// reports the count. On failure the exception message goes to the status bar, and the
        /// previous rows stay because the clear happens after the query.
        /// </summary>
        private void LoadData()
        {
            try
            {
                string nc = _language == 0 ? "full_name_ar" : "full_name_en";
                string dnc = _language == 0 ? "aname" : "ename";

                // Get employees with their goals (if employee_goals table has data)
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code, e.{nc} as emp_name, ISNULL(e.dept_id, 0) as dept_code,
                           ISNULL(d.{dnc},'') as dept_name,
                           COUNT(g.Id) as total_goals,
                           SUM(CASE WHEN g.goal_status='Completed' THEN 1 ELSE 0 END) as completed,
                           AVG(g.progress_percent) as avg_progress
                    FROM employees e
                    INNER JOIN employee_goals g ON g.employee_id = e.emp_code AND g.is_active = 1
                    LEFT JOIN departments d ON d.code = e.dept_id
                    WHERE e.is_active = 1
                    GROUP BY e.emp_code, e.{nc}, e.dept_id, d.{dnc}
                    ORDER BY AVG(g.progress_percent) DESC");

                // Each row from the query is one active employee with at least one active goal,
                // because the goals join is an inner join. An employee with no department gets
                // dept_code 0 and an empty department name. Clearing here, after the query
                // succeeded, makes a reload replace the list rather than append to it.
                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    _allRows.Add(new RankRow {
                        EmpCode = r["emp_code"]?.ToString() ?? "",
                        EmpName = r["emp_name"]?.ToString() ?? "",
                        DeptCode = r["dept_code"] != DBNull.Value ? Convert.ToInt32(r["dept_code"]) : 0,
                        Dept = r["dept_name"]?.ToString() ?? "",
                        TotalGoals = r["total_goals"] != DBNull.Value ? Convert.ToInt32(r["total_goals"]) : 0,
                        Completed = r["completed"] != DBNull.Value ? Convert.ToInt32(r["completed"]) : 0,
                        AvgProgress = r["avg_progress"] != DBNull.Value ? Convert.ToDecimal(r["avg_progress"]) : 0
                    });
                }

                // On the first load `_activeTab` is still "goals", so this binds the freshly
                // loaded goal rows to the grid.
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} موظف" : $"Loaded {_allRows.Count} employees", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Shared handler for the filter controls. The second parameter is typed as object so one
        /// method can serve events with different argument types.
        /// </summary>
        private void FilterChanged(object s, object e) { ApplyFilters(); }
        /// <summary>
        /// LoadData already calls ApplyFilters, but before the review rows are reloaded. The final
        /// ApplyFilters makes the reviews tab show the fresh review data too.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadData(); LoadReviewData(); ApplyFilters(); }

        /// <summary>
        /// Filters, ranks and displays the list for the active tab. Ranks are assigned after
        /// filtering, so they are positions within the current filter, not company-wide. For
        /// example, the top employee in a chosen department gets rank 1 and the gold medal.
        /// </summary>
        private void ApplyFilters()
        {
            // Returns without doing anything if any of these controls is still null, so a
            // selection event raised before the fields are assigned has no effect.
            if (cmbDept == null || cmbMinGoals == null || dgRank == null) return;

            // A missing selection or tag falls back to "0", which the filters below treat as all
            // departments.
            string deptF = (cmbDept.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
            // The minimum count comes from the selected item's Tag. If no item is selected or the
            // tag is not an integer, the minimum is 1. For example, Tag "3" drops an employee with
            // 2 goals.
            int minG = int.TryParse((cmbMinGoals.SelectedItem as ComboBoxItem)?.Tag?.ToString(), out int mg) ? mg : 1;

            // Any tab value other than "goals" takes the reviews branch.
            if (_activeTab == "goals")
            {
                // Goals tab
                _filtered = _allRows
                    .Where(r => (deptF == "0" || r.DeptCode.ToString() == deptF) && r.TotalGoals >= minG)
                    .OrderByDescending(r => r.AvgProgress).ToList();
                // Rank, RankStr and RateLabel are written onto the shared row objects, so each
                // filter pass overwrites what the previous pass stored.
                for (int i = 0; i < _filtered.Count; i++) {
                    _filtered[i].Rank = i + 1;
                    // Positions 0 to 2 get medal emojis and the rest get their 1-based number, so
                    // index 3 shows "4".
                    _filtered[i].RankStr = i switch { 0 => "🥇", 1 => "🥈", 2 => "🥉", _ => $"{i + 1}" };
                    // Rate is computed from AvgProgress (Star at 80 or more, Good at 50 or more,
                    // otherwise Low). Here it is only turned into a localized label with an emoji.
                    _filtered[i].RateLabel = _filtered[i].Rate switch {
                        "Star" => _language == 0 ? "🌟 متميز" : "🌟 Star",
                        "Good" => _language == 0 ? "👍 جيد" : "👍 Good",
                        _ => _language == 0 ? "⚠️ ضعيف" : "⚠️ Low"
                    };
                }
                // A new list object is assigned each time, so the grid rebinds fully instead of
                // relying on change notification.
                dgRank.ItemsSource = _filtered;
                // The stats and podium read `_filtered`, so they must run after it has been
                // rebuilt above.
                UpdateStats();
                BuildPodium();
                txtRowCount.Text = _language == 0 ? $"عدد الموظفين: {_filtered.Count}" : $"Employees: {_filtered.Count}";
            }
            else
            {
                // Reviews tab
                _filteredReviews = _allReviewRows
                    .Where(r => (deptF == "0" || r.DeptCode.ToString() == deptF) && r.ReviewCount >= minG)
                    .OrderByDescending(r => r.AvgScore).ToList();
                // Same ranking scheme as the goals branch, but the order comes from AvgScore and
                // ReviewCount is checked against the minimum.
                for (int i = 0; i < _filteredReviews.Count; i++) {
                    _filteredReviews[i].Rank = i + 1;
                    _filteredReviews[i].RankStr = i switch { 0 => "🥇", 1 => "🥈", 2 => "🥉", _ => $"{i + 1}" };
                    _filteredReviews[i].RateLabel = _filteredReviews[i].Rate switch {
                        "Star" => _language == 0 ? "🌟 متميز" : "🌟 Star",
                        "Good" => _language == 0 ? "👍 جيد" : "👍 Good",
                        _ => _language == 0 ? "⚠️ ضعيف" : "⚠️ Low"
                    };
                }
                // The grid columns were rebound to ReviewRankRow properties by SwitchTab before
                // this list was assigned.
                dgRank.ItemsSource = _filteredReviews;
                UpdateStatsReviews();
                BuildPodiumReviews();
                txtRowCount.Text = _language == 0 ? $"عدد الموظفين: {_filteredReviews.Count}" : $"Employees: {_filteredReviews.Count}";
            }
        }

        /// <summary>
        /// Fills the stat tiles from the filtered goals list. Star, Good and Low together always
        /// equal the total, because Rate has only those three outcomes.
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _filtered.Count.ToString();
            txtStatStar.Text = _filtered.Count(r => r.Rate == "Star").ToString();
            txtStatGood.Text = _filtered.Count(r => r.Rate == "Good").ToString();
            txtStatLow.Text = _filtered.Count(r => r.Rate == "Low").ToString();
            // Average of the employees' averages, with each employee weighted equally. It is 0 for
            // an empty list, because Enumerable.Average would throw on an empty sequence. For
            // example, 90 and 60 show "75%".
            decimal avg = _filtered.Count > 0 ? _filtered.Average(r => r.AvgProgress) : 0;
            txtStatAvg.Text = $"{avg:F0}%";
        }

        /// <summary>
        /// Draws up to three podium cards from the top of `_filtered`, which is already sorted
        /// best-first. For this tab the podium card stays visible even when there are no rows; it
        /// is simply left empty.
        /// </summary>
        private void BuildPodium()
        {
            pnlPodium.Children.Clear();
            cardPodium.Visibility = Visibility.Visible;
            if (_filtered.Count == 0) return;
            int count = Math.Min(3, _filtered.Count);
            // Visual order, left to right: with three winners the silver (index 1) is placed left,
            // gold (index 0) in the centre and bronze (index 2) right. With two winners the silver
            // comes first, then the gold.
            int[] order = count switch { 3 => [1, 0, 2], 2 => [1, 0], _ => [0] };
            string[] medals = ["🥇", "🥈", "🥉"];
            string[] colors = ["#FEF3C7", "#F1F5F9", "#FED7AA"];
            string[] borders = ["#92400E", "#64748B", "#9A3412"];
            // Heights by medal index, tallest for gold. Because the cards align to the bottom, the
            // different heights form the steps of the podium.
            int[] heights = [110, 90, 80];

            foreach (int idx in order)
            {
                // Only reachable if `order` names more places than there are rows.
                if (idx >= _filtered.Count) continue;
                var r = _filtered[idx];
                // The background colour, name colour and height are all looked up by the same
                // medal index, so each place keeps its own palette wherever it sits.
                var card = new Border {
                    Background = TB(colors[idx]), CornerRadius = new CornerRadius(12),
                    Width = 160, Padding = new Thickness(12, 10, 12, 10),
                    Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Bottom, Height = heights[idx]
                };
                var sp = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
                sp.Children.Add(new TextBlock { Text = medals[idx], FontSize = 24, HorizontalAlignment = HorizontalAlignment.Center });
                sp.Children.Add(new TextBlock { Text = r.EmpName, FontSize = 13, FontWeight = FontWeights.Bold, Foreground = TB(borders[idx]),
                    HorizontalAlignment = HorizontalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 140, TextAlignment = TextAlignment.Center });
                sp.Children.Add(new TextBlock { Text = r.Dept, FontSize = 10, Foreground = TB("#94A3B8"), HorizontalAlignment = HorizontalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 140 });
                // The pill colour is chosen by medal index as well. It shows the progress rounded
                // to a whole percent, so 72.4 shows "72%".
                var pb = new Border { Background = TB(idx == 0 ? "#F59E0B" : idx == 1 ? "#94A3B8" : "#EA580C"),
                    CornerRadius = new CornerRadius(6), Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 4, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Center };
                pb.Child = new TextBlock { Text = $"{r.AvgProgress:F0}%", FontSize = 13, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
                sp.Children.Add(pb);
                card.Child = sp;
                pnlPodium.Children.Add(card);
            }
        }
        #region Reviews Tab

        /// <summary>
        /// Reloads the review ranking. Reviews with an overall score that is not greater than 0,
        /// including a null score, are excluded by the WHERE clause, so only scored reviews count
        /// toward the averages. Any failure is swallowed silently, and the earlier review rows
        /// remain because the clear happens after the query.
        /// </summary>
        private void LoadReviewData()
        {
            try
            {
                string nc = _language == 0 ? "full_name_ar" : "full_name_en";
                string dnc = _language == 0 ? "aname" : "ename";
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code, e.{nc} as ename, ISNULL(e.dept_id, 0) as dept_code,
                           ISNULL(d.{dnc},'') as dept,
                           COUNT(r.Id) as review_count,
                           AVG(r.overall_score) as avg_score,
                           AVG(CAST(r.overall_rating AS DECIMAL)) as avg_rating
                    FROM employees e
                    INNER JOIN performance_reviews r ON r.emp_id = e.emp_code
                    LEFT JOIN departments d ON d.code = e.dept_id
                    WHERE e.is_active = 1 AND r.overall_score > 0
                    GROUP BY e.emp_code, e.{nc}, e.dept_id, d.{dnc}
                    ORDER BY AVG(r.overall_score) DESC");
                // The list is rebuilt but not displayed here. It shows only when ApplyFilters next
                // runs with the reviews tab active.
                _allReviewRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    // The average rating is rounded to a whole star count. Math.Round on decimal
                    // rounds halves to even, so 3.6 becomes 4 and 2.5 becomes 2.
                    _allReviewRows.Add(new ReviewRankRow {
                        EmpCode = r["emp_code"]?.ToString() ?? "",
                        EmpName = r["ename"]?.ToString() ?? "",
                        DeptCode = r["dept_code"] != DBNull.Value ? Convert.ToInt32(r["dept_code"]) : 0,
                        Dept = r["dept"]?.ToString() ?? "",
                        ReviewCount = r["review_count"] != DBNull.Value ? Convert.ToInt32(r["review_count"]) : 0,
                        AvgScore = r["avg_score"] != DBNull.Value ? Convert.ToDecimal(r["avg_score"]) : 0,
                        AvgRating = r["avg_rating"] != DBNull.Value ? (int)Math.Round(Convert.ToDecimal(r["avg_rating"])) : 0
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Same tiles as UpdateStats, computed from review scores. The average score is shown with
        /// a "%" suffix, so scores are treated as if they were on a 0–100 scale.
        /// </summary>
        private void UpdateStatsReviews()
        {
            txtStatTotal.Text = _filteredReviews.Count.ToString();
            txtStatStar.Text = _filteredReviews.Count(r => r.Rate == "Star").ToString();
            txtStatGood.Text = _filteredReviews.Count(r => r.Rate == "Good").ToString();
            txtStatLow.Text = _filteredReviews.Count(r => r.Rate == "Low").ToString();
            decimal avg = _filteredReviews.Count > 0 ? _filteredReviews.Average(r => r.AvgScore) : 0;
            txtStatAvg.Text = $"{avg:F0}%";
        }

        /// <summary>
        /// Review-tab podium. Unlike the goals podium, the whole podium card is collapsed when no
        /// review rows pass the filter.
        /// </summary>
        private void BuildPodiumReviews()
        {
            pnlPodium.Children.Clear();
            // Clearing comes first, so stale cards from either tab never remain.
            if (_filteredReviews.Count == 0) { cardPodium.Visibility = Visibility.Collapsed; return; }
            cardPodium.Visibility = Visibility.Visible;
            // Take(3) limits the podium to the first three rows. Indexing into `top3` keeps the
            // medal index equal to the row's position in the ranking.
            var top3 = _filteredReviews.Take(3).ToList();
            int[] order = top3.Count >= 3 ? [1, 0, 2] : top3.Count == 2 ? [1, 0] : [0];
            string[] medals = ["🥇", "🥈", "🥉"];
            string[] colors = ["#FEF3C7", "#F1F5F9", "#FED7AA"];
            string[] borders = ["#92400E", "#334155", "#9A3412"];
            int[] heights = [110, 90, 80];

            foreach (int idx in order)
            {
                if (idx >= top3.Count) continue;
                var r = top3[idx];
                var card = new Border { Background = TB(colors[idx]), CornerRadius = new CornerRadius(12), Width = 160,
                    Padding = new Thickness(12, 10, 12, 10), Margin = new Thickness(8, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Bottom, Height = (double)heights[idx] };
                var sp = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
                sp.Children.Add(new TextBlock { Text = medals[idx], FontSize = 24, HorizontalAlignment = HorizontalAlignment.Center });
                sp.Children.Add(new TextBlock { Text = r.EmpName, FontSize = 13, FontWeight = FontWeights.Bold,
                    Foreground = TB(borders[idx]), HorizontalAlignment = HorizontalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 140, TextAlignment = TextAlignment.Center });
                var pb = new Border { Background = TB(idx == 0 ? "#F59E0B" : idx == 1 ? "#94A3B8" : "#EA580C"),
                    CornerRadius = new CornerRadius(8), Padding = new Thickness(8, 2, 8, 2),
                    HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 0) };
                // The pill combines the score, rounded to a whole number, with the star string.
                // For example, 87.3 with rating 4 shows "87% | ★★★★".
                pb.Child = new TextBlock { Text = $"{r.AvgScore:F0}% | {r.RatingStr}", FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
                sp.Children.Add(pb);
                card.Child = sp;
                pnlPodium.Children.Add(card);
            }
        }

        #endregion
        #region Tabs

        /// <summary>
        /// The shared tab switch, either "goals" or "reviews". It selects which list ApplyFilters,
        /// the stats, the podium and printing use.
        /// </summary>
        private string _activeTab = "goals";
        /// <summary>
        /// Full goal rows from the last successful load. ApplyFilters never changes this list's
        /// membership, only per-row rank fields.
        /// </summary>
        private List<RankRow> _allRows = new();
        /// <summary>
        /// Goal rows currently bound to the grid, in rank order. Printing reads this list.
        /// </summary>
        private List<RankRow> _filtered = new();
        /// <summary>
        /// Full review rows from the last successful LoadReviewData.
        /// </summary>
        private List<ReviewRankRow> _allReviewRows = new();
        /// <summary>
        /// Review rows currently bound to the grid when the reviews tab is active.
        /// </summary>
        private List<ReviewRankRow> _filteredReviews = new();

        private void BtnTabGoals_Click(object s, RoutedEventArgs e) { _activeTab = "goals"; SwitchTab(); }
        private void BtnTabReviews_Click(object s, RoutedEventArgs e) { _activeTab = "reviews"; SwitchTab(); }

        /// <summary>
        /// Restyles the two tab buttons, rebinds the grid columns for the active tab, then calls
        /// ApplyFilters. Rebinding first ensures the new ItemsSource is never shown through the
        /// other tab's bindings.
        /// </summary>
        private void SwitchTab()
        {
            bool isGoals = _activeTab == "goals";

            // Tabs styling
            var baseStyle = new ControlTemplate(typeof(Button));
            // The button template is replaced outright, so the default button look is gone. Only
            // the border built here and its content remain.
            var borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            borderFactory.SetValue(Border.PaddingProperty, new Thickness(16, 8, 16, 8));
            var goldGrad = new LinearGradientBrush();
            goldGrad.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#F59E0B"), 0));
            goldGrad.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#D97706"), 1));
            borderFactory.SetValue(Border.BackgroundProperty, goldGrad);
            // The ContentPresenter keeps each button's own content, such as txtTabGoals and
            // txtTabReviews, visible inside the new template.
            borderFactory.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            baseStyle.VisualTree = borderFactory;

            var inactiveStyle = new ControlTemplate(typeof(Button));
            var ibf = new FrameworkElementFactory(typeof(Border));
            ibf.SetValue(Border.BackgroundProperty, TB("#F1F5F9"));
            ibf.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            ibf.SetValue(Border.PaddingProperty, new Thickness(16, 8, 16, 8));
            ibf.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            inactiveStyle.VisualTree = ibf;

            // Exactly one button gets the gold gradient template at any time; the other gets the
            // flat grey one.
            btnTabGoals.Template = isGoals ? baseStyle : inactiveStyle;
            btnTabReviews.Template = !isGoals ? baseStyle : inactiveStyle;
            // The text colour is set separately, because the templates only paint the border:
            // white text on gold, slate text on grey.
            txtTabGoals.Foreground = isGoals ? Brushes.White : TB("#64748B");
            txtTabReviews.Foreground = !isGoals ? Brushes.White : TB("#64748B");

            // Switch DataGrid columns
            if (isGoals)
            {
                // Both row types expose RankStr, EmpName, EmpCode, Dept and RateLabel, so these
                // bindings are the same in both tabs. Headers are reset as well, to match the
                // current language.
                colRank.Header = "#"; colRank.Binding = new Binding("RankStr");
                colName.Header = _language == 0 ? "الموظف" : "Employee"; colName.Binding = new Binding("EmpName");
                colCode.Header = _language == 0 ? "الكود" : "Code"; colCode.Binding = new Binding("EmpCode");
                colDept.Header = _language == 0 ? "القسم" : "Dept"; colDept.Binding = new Binding("Dept");
                colGoals.Header = _language == 0 ? "الأهداف" : "Goals"; colGoals.Binding = new Binding("TotalGoals");
                colDone.Header = _language == 0 ? "مكتمل" : "Done"; colDone.Binding = new Binding("Completed");
                colAvg.Header = _language == 0 ? "المتوسط" : "Avg %"; colAvg.Binding = new Binding("AvgStr");
                colRate.Header = _language == 0 ? "التقييم" : "Rating"; colRate.Binding = new Binding("RateLabel");
            }
            else
            {
                colRank.Header = "#"; colRank.Binding = new Binding("RankStr");
                colName.Header = _language == 0 ? "الموظف" : "Employee"; colName.Binding = new Binding("EmpName");
                colCode.Header = _language == 0 ? "الكود" : "Code"; colCode.Binding = new Binding("EmpCode");
                colDept.Header = _language == 0 ? "القسم" : "Dept"; colDept.Binding = new Binding("Dept");
                // On the reviews tab, the columns that hold goal counts, completed goals and
                // average now show review count, score and stars, so the eight-column layout stays
                // the same.
                colGoals.Header = _language == 0 ? "المراجعات" : "Reviews"; colGoals.Binding = new Binding("ReviewCount");
                colDone.Header = _language == 0 ? "التقييم" : "Score"; colDone.Binding = new Binding("ScoreStr");
                colAvg.Header = _language == 0 ? "النجوم" : "Stars"; colAvg.Binding = new Binding("RatingStr");
                colRate.Header = _language == 0 ? "التصنيف" : "Rating"; colRate.Binding = new Binding("RateLabel");
            }

            // Reruns the filtering so the grid, stats and podium switch to the newly active list.
            ApplyFilters();
        }

        #endregion
        #region Print

        /// <summary>
        /// Builds a print job from the active tab's filtered rows by writing into static `App`
        /// report fields, then opens the preview window modally. It does nothing when there are no
        /// rows, and any exception is shown in the status bar.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            bool isReviews = _activeTab == "reviews";
            int count = isReviews ? _filteredReviews.Count : _filtered.Count;
            // Returning here also means no report fields are touched when nothing is listed.
            if (count == 0) return;
            try
            {
                string reportSuffix = isReviews
                    ? (_language == 0 ? "أفضل تقييم بالمراجعات" : "Top Rated by Reviews")
                    : (_language == 0 ? "أفضل أداء بالأهداف" : "Top Performers by Goals");
                // The report title is the page title plus a suffix naming the active tab.
                App.rep_hed1 = txtPageTitle.Text + " - " + reportSuffix;
                // The subtitle copies the stat tiles' current text, so it matches the filter on
                // screen at print time.
                App.rep_sub_hed1 = _language == 0
                    ? $"متميز: {txtStatStar.Text}  |  جيد: {txtStatGood.Text}  |  ضعيف: {txtStatLow.Text}  |  متوسط عام: {txtStatAvg.Text}"
                    : $"Star: {txtStatStar.Text}  |  Good: {txtStatGood.Text}  |  Low: {txtStatLow.Text}  |  Avg: {txtStatAvg.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets shared column settings first, so widths, headings or heights left by
                // another report do not carry over into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                App.doc_orin = "1";
                // Widths for the eight printed columns, in the same order as the grid columns
                // below. The name and department columns get the most room.
                App.rep_cols_w[1] = 1.5; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 2;
                App.rep_cols_w[4] = 4.5; App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 1.5; App.rep_cols_w[8] = 1.5;

                // Printed headers are read from the grid columns, so they follow both the language
                // and the tab rebinding done by SwitchTab.
                App.rep_cols[1] = (colRank.Header)?.ToString() ?? "";
                App.rep_cols[2] = (colName.Header)?.ToString() ?? "";
                App.rep_cols[3] = (colCode.Header)?.ToString() ?? "";
                App.rep_cols[4] = (colDept.Header)?.ToString() ?? "";
                App.rep_cols[5] = (colGoals.Header)?.ToString() ?? "";
                App.rep_cols[6] = (colDone.Header)?.ToString() ?? "";
                App.rep_cols[7] = (colAvg.Header)?.ToString() ?? "";
                App.rep_cols[8] = (colRate.Header)?.ToString() ?? "";

                // Every data array is sized one slot larger than the row count, and rows are
                // written to indices 0 to count−1.
                InitPrintArrays(count + 1);

                if (isReviews)
                {
                    for (int i = 0; i < _filteredReviews.Count; i++)
                    {
                        var r = _filteredReviews[i];
                        App.data1[i] = r.Rank.ToString();
                        App.data2[i] = r.EmpName;
                        App.data3[i] = r.EmpCode;
                        App.data4[i] = r.Dept;
                        App.data5[i] = r.ReviewCount.ToString();
                        App.data6[i] = r.ScoreStr;
                        // Stars are printed as asterisks. For example, "★★★" becomes "***".
                        App.data7[i] = r.RatingStr.Replace("★", "*");
                        App.data8[i] = r.Rate == "Star" ? (_language == 0 ? "متميز" : "Star")
                                     : r.Rate == "Good" ? (_language == 0 ? "جيد" : "Good")
                                     : _language == 0 ? "ضعيف" : "Low";
                        // Rows with the Star and Low ratings get a coloured background; Good rows
                        // keep the array's default colour.
                        ApplyRateColor(i, r.Rate);
                    }
                }
                else
                {
                    for (int i = 0; i < _filtered.Count; i++)
                    {
                        var r = _filtered[i];
                        App.data1[i] = r.Rank.ToString();
                        App.data2[i] = r.EmpName;
                        App.data3[i] = r.EmpCode;
                        App.data4[i] = r.Dept;
                        App.data5[i] = r.TotalGoals.ToString();
                        App.data6[i] = r.Completed.ToString();
                        App.data7[i] = r.AvgStr;
                        App.data8[i] = r.Rate == "Star" ? (_language == 0 ? "متميز" : "Star")
                                     : r.Rate == "Good" ? (_language == 0 ? "جيد" : "Good")
                                     : _language == 0 ? "ضعيف" : "Low";
                        ApplyRateColor(i, r.Rate);
                    }
                }

                // Columns 9 to 26 get width 0 and height −10 after the data is filled. The header
                // loop above only reset heights 1 to 6.
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.ReportName = txtPageTitle.Text;
                // The preview reads the `App` fields set above, so every assignment must be done
                // before this window is constructed.
                var pw = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion Print

        /// <summary>
        /// Allocates fresh arrays for every report data slot the printing fields expose, including
        /// slots this page never fills, so no values from an earlier report survive.
        /// </summary>
        private static void InitPrintArrays(int cnt)
        {
            App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt];
            App.data4 = new string[cnt]; App.data5 = new string[cnt]; App.data6 = new string[cnt];
            App.data7 = new string[cnt]; App.data8 = new string[cnt]; App.data9 = new string[cnt];
            App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
            App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt];
            App.data16 = new string[cnt]; App.data17 = new string[cnt]; App.data18 = new string[cnt];
            App.data19 = new string[cnt]; App.data20 = new string[cnt]; App.data21 = new string[cnt];
            App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
            App.data25 = new string[cnt]; App.data26 = new string[cnt];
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
            // The colour arrays start as default System.Drawing.Color values until ApplyRateColor
            // sets entries for Star and Low rows.
            App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on every call. An invalid string would throw
        /// from ColorConverter.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string h) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(h));
        /// <summary>
        /// Sets the print row colours by rating: amber for Star, red for Low. Any other rating
        /// leaves both colours unchanged.
        /// </summary>
        private void ApplyRateColor(int i, string rate)
        {
            if (rate == "Star") { App.data_back_color[i] = System.Drawing.Color.FromArgb(254, 243, 199); App.data_Fore_color[i] = System.Drawing.Color.FromArgb(146, 64, 14); }
            else if (rate == "Low") { App.data_back_color[i] = System.Drawing.Color.FromArgb(254, 226, 226); App.data_Fore_color[i] = System.Drawing.Color.FromArgb(220, 38, 38); }
        }
        /// <summary>
        /// Shows a message as a toast and in the status bar, with a green dot for success and a red
        /// dot for failure.
        /// </summary>
        private void UpdateStatus(string m, bool ok)
        {
            // The toast is wrapped in its own try/catch, so a failure there does not stop the
            // status bar from updating.
            try { Helpers.Toast.Status(this, m, ok); } catch { }
            txtStatus.Text = m;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }
        /// <summary>
        /// The help window is owned by this page's window and shown modally, in the page's
        /// language.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e) { new Windows.TopPerformersHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog(); }
        /// <summary>
        /// Hides the control without unloading it; its data and state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        /// <summary>
        /// Prefers asking a host window of type `desktop` to close the page. Otherwise it detaches
        /// the page by clearing the parent ContentControl's content. If neither applies, nothing
        /// happens.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this) as desktop; if (w != null) { w.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        #region Theme + Language
        /// <summary>
        /// Applies the dark or light palette by replacing page resource brushes, grid row colours
        /// and the card backgrounds. It stores the flag so later print previews use the same theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); dgRank.RowBackground = TB("#1E293B"); dgRank.AlternatingRowBackground = TB("#334155"); dgRank.Foreground = TB("#E2E8F0"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); dgRank.RowBackground = Brushes.White; dgRank.AlternatingRowBackground = TB("#F8FAFC"); dgRank.Foreground = TB("#1E293B"); }
            // Dark cards share the dark resource brush colour; light cards use plain white.
            var cardBg = isDarkMode ? TB("#1E293B") : Brushes.White;
            cardHeader.Background = cardBg; cardFilters.Background = cardBg;
            cardPodium.Background = cardBg; cardStats.Background = cardBg;
            cardTabs.Background = cardBg;
        }
        /// <summary>
        /// Sets the flow direction and every static label and column header for the current
        /// language. The headers match the goals tab, which is active at start-up.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أفضل الموظفين أداءً"; txtSubTitle.Text = "ترتيب الموظفين حسب متوسط إنجاز الأهداف";
                lblDept.Text = "القسم:"; lblMinGoals.Text = "الحد الأدنى للأهداف:";
                lblStatTotal.Text = "موظف"; lblStatStar.Text = "متميز (≥80%)"; lblStatGood.Text = "جيد (50-79%)"; lblStatLow.Text = "ضعيف (<50%)"; lblStatAvg.Text = "متوسط عام";
                colRank.Header = "#"; colName.Header = "الموظف"; colCode.Header = "الرمز"; colDept.Header = "القسم";
                colGoals.Header = "الأهداف"; colDone.Header = "مكتمل"; colAvg.Header = "متوسط %"; colRate.Header = "التقييم";
                txtStatus.Text = "جاهز"; txtTabGoals.Text = "🎯 أفضل أداء بالأهداف"; txtTabReviews.Text = "📝 أفضل تقييم بالمراجعات";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Top Performers";
                txtSubTitle.Text = "Employee ranking by average goal progress";
                lblDept.Text = "Dept:"; lblMinGoals.Text = "Min Goals:";
                lblStatTotal.Text = "Employees"; lblStatStar.Text = "Star (≥80%)"; lblStatGood.Text = "Good (50-79%)"; lblStatLow.Text = "Low (<50%)"; lblStatAvg.Text = "Overall Avg";
                colRank.Header = "#"; colName.Header = "Employee"; colCode.Header = "Code"; colDept.Header = "Dept";
                colGoals.Header = "Goals"; colDone.Header = "Done"; colAvg.Header = "Avg %"; colRate.Header = "Rating";
                txtStatus.Text = "Ready"; txtTabGoals.Text = "🎯 Top by Goals"; txtTabReviews.Text = "📝 Top by Reviews";
            }
        }
        #endregion

        /// <summary>
        /// One goals-ranking row per employee. The data fields come from LoadData; Rank, RankStr
        /// and RateLabel are rewritten by each ApplyFilters pass.
        /// </summary>
        public class RankRow
        {
            public string EmpCode { get; set; } = ""; public string EmpName { get; set; } = "";
            public string Dept { get; set; } = ""; public int DeptCode { get; set; }
            /// <summary>
            /// The 1-based position within the current filter, not in the full list.
            /// </summary>
            public int Rank { get; set; }
            public int TotalGoals { get; set; }
            public int Completed { get; set; }
            public decimal AvgProgress { get; set; }
            public string AvgStr => $"{AvgProgress:F0}%";
            /// <summary>
            /// Thresholds match the stat labels. For example, 85 is Star, 50 is Good and 49.9 is
            /// Low.
            /// </summary>
            public string Rate => AvgProgress >= 80 ? "Star" : AvgProgress >= 50 ? "Good" : "Low";
            public string RankStr { get; set; } = "";
            public string RateLabel { get; set; } = "";
        }
        /// <summary>
        /// One review-ranking row per employee, built by LoadReviewData. Its rank fields are
        /// reassigned by ApplyFilters in the same way as RankRow's.
        /// </summary>
        public class ReviewRankRow
        {
            public string EmpCode { get; set; } = ""; public string EmpName { get; set; } = "";
            public string Dept { get; set; } = ""; public int DeptCode { get; set; }
            public int Rank { get; set; }
            public int ReviewCount { get; set; }
            public decimal AvgScore { get; set; }
            /// <summary>
            /// Rounded average rating. RatingStr turns it into stars.
            /// </summary>
            public int AvgRating { get; set; }
            public string ScoreStr => $"{AvgScore:F1}";
            /// <summary>
            /// Values 1 to 5 map to that many stars; 0 or any other value shows a dash.
            /// </summary>
            public string RatingStr => AvgRating switch { 5 => "★★★★★", 4 => "★★★★", 3 => "★★★", 2 => "★★", 1 => "★", _ => "—" };
            /// <summary>
            /// Uses the same 80 and 50 thresholds as goal progress, applied to the average review
            /// score.
            /// </summary>
            public string Rate => AvgScore >= 80 ? "Star" : AvgScore >= 50 ? "Good" : "Low";
            public string RankStr { get; set; } = "";
            public string RateLabel { get; set; } = "";
        }
    }
}

/*
 * Shows a manager's team goals as cards grouped by employee, with live filtering, summary counts,
 * in-place progress and comment editing, and a print preview. The constructor checks the
 * performance permission, applies language and theme, and fills the manager and employee combos.
 * The first LoadData waits for Loaded, because ApplyFilters does nothing until the page is loaded.
 * LoadData reads every active goal of the selected manager's direct reports into _allGoals, and
 * ApplyFilters narrows that list into _filteredGoals, then refreshes the stat tiles and rebuilds
 * every card from it. Card buttons write straight to employee_goals, optionally record the change
 * through SyncService, and then reload; the print button copies the filtered list and stat texts
 * into shared App report fields before opening the preview window.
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
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Performance.Performance2;

public partial class TeamGoalsPage : UserControl, IThemeable
{
    /// <summary>
    /// Read once from App.Language; 0 selects the Arabic texts, the Arabic name columns and
    /// right-to-left layout, and any other value selects English.
    /// </summary>
    private readonly int _language;
    /// <summary>
    /// Kept in step by ApplyTheme and read whenever cards are built, so cards already on screen
    /// keep their old colors until the next rebuild.
    /// </summary>
    private bool _isDarkMode;
    /// <summary>
    /// Employee code whose direct reports are shown; it starts as the signed-in user and then
    /// follows the manager combo.
    /// </summary>
    private string _selectedManagerCode = "";
    /// <summary>
    /// _allGoals holds every goal from the last LoadData; _filteredGoals holds the subset currently
    /// shown, which the print button reads.
    /// </summary>
    private List<TeamGoalRow> _allGoals = new();
    private List<TeamGoalRow> _filteredGoals = new();
    /// <summary>
    /// Stays null when there is no connection string or when construction throws; card buttons then
    /// skip change tracking but still save.
    /// </summary>
    private readonly SyncService? _syncService;

    public TeamGoalsPage()
    {
        InitializeComponent();
        // When access is refused the constructor stops here, so no data is loaded and no Loaded
        // handlers are attached.
        if (!PermissionGate.RequireAccess(this, "performance", true)) return;
        Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "performance");
        _language = App.Language;
        _isDarkMode = App.IsDarkMode;
        _selectedManagerCode = App.UserCode.ToString(); // Default: self
        try
        {
            if (!string.IsNullOrEmpty(App.dbConns))
                _syncService = new SyncService(App.dbConns);
        }
        catch { }
        // Language is applied before the combos are filled, so page direction and labels are set
        // first; theme uses the value read from App.
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
        LoadManagerCombo();
        LoadEmployeeFilter();
        // Counting and loading wait for Loaded because ApplyFilters returns early while IsLoaded
        // is false.
        Loaded += (_, _) => { UpdateTeamCount(); LoadData(); };
    }

    // Load managers — me first, then managers
    private void LoadManagerCombo()
    {
        // Lists the signed-in user first with a 👔 prefix, then every other employee who manages at
        // least one active employee, sorted by name; each item's Tag carries the employee code.
        cmbManager.Items.Clear();
        try
        {
            // Name column chosen by language; the same switch appears in every name query on this
            // page.
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";

            // Add me first
            var myResult = DatabaseHelper.ExecuteQuery(
                $"SELECT emp_code, {nameCol} as ename FROM employees WHERE emp_code = N'{Safe(App.UserCode.ToString())}'");
            // If the user's own record is missing, no self item is added and the first manager in
            // name order becomes the default.
            if (myResult.Rows.Count > 0)
            {
                var code = myResult.Rows[0]["emp_code"]?.ToString() ?? "";
                var name = myResult.Rows[0]["ename"]?.ToString() ?? "";
                cmbManager.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = $"👔 {code} - {name}", Tag = code });
            }

            // Add managers
            var result = DatabaseHelper.ExecuteQuery($@"
                    SELECT DISTINCT m.emp_code, m.{nameCol} as ename
                    FROM employees e
                    INNER JOIN employees m ON m.emp_code = e.manager_id
                    WHERE e.is_active = 1 AND m.emp_code != N'{Safe(App.UserCode.ToString())}'
                    ORDER BY m.{nameCol}");
            // DISTINCT collapses a manager with several reports into one item, and the
            // self-exclusion in the query keeps the user from appearing twice.
            foreach (System.Data.DataRow row in result.Rows)
            {
                var code = row["emp_code"]?.ToString() ?? "";
                var name = row["ename"]?.ToString() ?? "";
                cmbManager.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = $"{code} - {name}", Tag = code });
            }
        }
        catch { }
        // Selecting index 0 makes the first item, usually the user, the default team; with an
        // empty combo _selectedManagerCode keeps the user's code.
        if (cmbManager.Items.Count > 0)
        {
            cmbManager.SelectedIndex = 0;
            var m = (cmbManager.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "";
            if (!string.IsNullOrEmpty(m)) _selectedManagerCode = m;
        }
    }

    /// <summary>
    /// Rebuilds the employee filter with an All item (Tag "All") followed by every active employee,
    /// not only the selected manager's reports, so picking someone outside the team shows no cards.
    /// </summary>
    private void LoadEmployeeFilter()
    {
        cmbFilterEmployee.Items.Clear();
        cmbFilterEmployee.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = _language == 0 ? "📋 الكل" : "📋 All", Tag = "All" });
        try
        {
            var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_code, {nameCol} as ename
                    FROM employees
                    WHERE   is_active = 1
                    ORDER BY {nameCol}");
            foreach (System.Data.DataRow row in dt.Rows)
                cmbFilterEmployee.Items.Add(new System.Windows.Controls.ComboBoxItem
                {
                    Content = row["ename"]?.ToString(),
                    Tag = row["emp_code"]?.ToString()
                });
        }
        catch { }
        // Resets the filter to All whenever the list is rebuilt, which includes every manager
        // change.
        cmbFilterEmployee.SelectedIndex = 0;
    }

    // Update team count
    private void UpdateTeamCount()
    {
        // Counts active employees whose manager_id is the selected manager; a null scalar becomes
        // 0, and any failure leaves the previous text in place.
        try
        {
            var count = Convert.ToInt32(
                DatabaseHelper.ExecuteScalar($"SELECT COUNT(*) FROM employees WHERE manager_id = N'{Safe(_selectedManagerCode)}' AND is_active = 1") ?? 0);
            txtTeamCount.Text = _language == 0 ? $"{count} أعضاء" : $"{count} members";
        }
        catch { }
    }

    // Load all goals for team
    private void LoadData()
    {
        try
        {
            var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            // KPI names come from the aname or ename column by the same language switch.
            var kpiCol = _language == 0 ? "aname" : "ename";

            // The inner join drops goals whose employee record is missing, and the left join keeps
            // goals without a KPI, giving an empty KPI name. Only active goals of the selected
            // manager's direct reports are read, ordered by target date then employee name.
            DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT g.goal_code, g.employee_id,
                        ISNULL(e.{nameCol},'') as emp_name,
                        g.goal_title, g.description, g.category, g.priority,
                        g.goal_status, g.progress_percent, g.start_date, g.target_date,
                        g.manager_comments, k.{kpiCol} as kpi_name
                    FROM employee_goals g
                    INNER JOIN employees e ON e.emp_code = g.employee_id
                    LEFT JOIN kpi_library k ON k.kpi_code = g.kpi_id
                    WHERE e.manager_id = N'{Safe(_selectedManagerCode)}'
                      AND g.is_active = 1
                    ORDER BY g.target_date, e.{nameCol}");

            // The list is replaced wholesale, so filters always run against the latest query
            // result.
            _allGoals.Clear();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                // Missing progress becomes 0 and missing dates become null; a goal with a null
                // target date is never treated as overdue.
                _allGoals.Add(new TeamGoalRow
                {
                    GoalCode = row["goal_code"]?.ToString() ?? "",
                    EmpCode = row["employee_id"]?.ToString() ?? "",
                    EmpName = row["emp_name"]?.ToString() ?? "",
                    GoalTitle = row["goal_title"]?.ToString() ?? "",
                    Desc = row["description"]?.ToString() ?? "",
                    Category = row["category"]?.ToString() ?? "",
                    Priority = row["priority"]?.ToString() ?? "Medium",
                    Status = row["goal_status"]?.ToString() ?? "NotStarted",
                    Progress = row["progress_percent"] != DBNull.Value ? Convert.ToDecimal(row["progress_percent"]) : 0,
                    StartDate = row["start_date"] == DBNull.Value ? null : Convert.ToDateTime(row["start_date"]),
                    TargetDate = row["target_date"] == DBNull.Value ? null : Convert.ToDateTime(row["target_date"]),
                    KpiName = row["kpi_name"]?.ToString() ?? ""
                });
            }

            // The status message reports the total loaded, not the filtered count shown in the
            // tiles.
            ApplyFilters();
            UpdateStatus(_language == 0 ? $"تم تحميل {_allGoals.Count} هدف" : $"Loaded {_allGoals.Count} goals", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    // Apply filters + update stats + build cards
    private void ApplyFilters()
    {
        // Guards against calls during InitializeComponent, when the filter combos may not exist
        // yet, and before Loaded; search and filter changes then have no effect until LoadData
        // runs.
        if (!IsLoaded || cmbFilterStatus == null || cmbFilterPriority == null || cmbFilterEmployee == null) return;
        try
        {
            // Search is case-insensitive and matches either goal title or employee name; e.g.
            // "ali" matches a title "Quality audit" and an employee "Ali Hassan".
            var search = txtSearch.Text?.Trim().ToLower() ?? "";
            // Each combo item's Tag holds the raw status, priority or employee code to compare; a
            // missing selection counts as All.
            var sf = (cmbFilterStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            var pf = (cmbFilterPriority.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            var ef = (cmbFilterEmployee.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";

            // All four conditions must hold; e.g. status InProgress plus priority High keeps only
            // goals that are both.
            var filtered = _allGoals.Where(g =>
                (string.IsNullOrEmpty(search)
                    || g.GoalTitle.ToLower().Contains(search)
                    || g.EmpName.ToLower().Contains(search))
                && (sf == "All" || g.Status == sf)
                && (pf == "All" || g.Priority == pf)
                && (ef == "All" || g.EmpCode == ef)
            ).ToList();

            // Stored so the print preview reproduces exactly the goals on screen.
            _filteredGoals = filtered;
            UpdateStats(filtered);
            BuildGoalCards(filtered);
        }
        catch { }
    }

    // Update stats
    private void UpdateStats(List<TeamGoalRow> goals)
    {
        // Every tile describes the filtered list, so the tiles change with the filters.
        txtStatTotal.Text = goals.Count.ToString();
        txtStatCompleted.Text = goals.Count(g => g.Status == "Completed").ToString();
        // InProgress and OnTrack both count toward the in-progress tile.
        txtStatProgress.Text = goals.Count(g => g.Status is "InProgress" or "OnTrack").ToString();
        txtStatRisk.Text = goals.Count(g => g.Status == "AtRisk").ToString();
        // Overdue overlaps the other tiles: an InProgress goal past its date counts in both.
        txtStatOverdue.Text = goals.Count(IsOverdue).ToString();
        // Average progress is rounded to a whole percent; e.g. 20, 50 and 80 give "50%", and an
        // empty list shows "0%" instead of averaging nothing.
        txtStatAvg.Text = goals.Count > 0 ? $"{goals.Average(g => g.Progress):F0}%" : "0%";
    }

    /// <summary>
    /// A goal is overdue when its target date is before today (date only, via Today) and it is
    /// neither Completed nor Cancelled; a goal due today is not yet overdue.
    /// </summary>
    private static bool IsOverdue(TeamGoalRow g) =>
        g.TargetDate.HasValue && g.TargetDate.Value < DateTime.Today
        && g.Status is not "Completed" and not "Cancelled";

    // Build goal cards grouped by employee
    private void BuildGoalCards(List<TeamGoalRow> goals)
    {
        // Clear also detaches txtNoGoals, so the empty case adds it back as the only child.
        pnlContent.Children.Clear();

        if (goals.Count == 0)
        {
            txtNoGoals.Visibility = Visibility.Visible;
            pnlContent.Children.Add(txtNoGoals);
            return;
        }

        txtNoGoals.Visibility = Visibility.Collapsed;

        // Groups by display name, so employees with identical names share one header; groups are
        // sorted by name and each keeps the target-date order from the query.
        foreach (var group in goals.GroupBy(g => g.EmpName).OrderBy(g => g.Key))
        {
            var empGoals = group.ToList();
            // Header figures per employee; e.g. progress values 100, 50 and 0 with one Completed
            // give "1/3" and "50%".
            var empAvg = empGoals.Average(g => g.Progress);
            var empDone = empGoals.Count(g => g.Status == "Completed");

            // Employee group header
            var groupHeader = new Border
            {
                Background = ToBrush(_isDarkMode ? "#334155" : "#EDE9FE"),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(16, 10, 16, 10),
                Margin = new Thickness(0, 0, 0, 8)
            };

            // The star column holds the name and pushes the auto-sized stats column to the far
            // edge.
            var headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var leftPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            leftPanel.Children.Add(new TextBlock
            {
                Text = "👤",
                FontSize = 16,
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            leftPanel.Children.Add(new TextBlock
            {
                Text = group.Key,
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#4C1D95"),
                VerticalAlignment = VerticalAlignment.Center
            });
            Grid.SetColumn(leftPanel, 0);

            var rightPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            rightPanel.Children.Add(MiniStat($"{empDone}/{empGoals.Count}", "🎯", "#7C3AED"));
            rightPanel.Children.Add(MiniStat($"{empAvg:F0}%", "📊", "#4338CA"));
            Grid.SetColumn(rightPanel, 1);

            headerGrid.Children.Add(leftPanel);
            headerGrid.Children.Add(rightPanel);
            groupHeader.Child = headerGrid;
            pnlContent.Children.Add(groupHeader);

            // Goal cards for this employee
            foreach (var g in empGoals)
                pnlContent.Children.Add(GoalCard(g));
        }
    }

    /// <summary>
    /// Small pill with an icon and a value in the given color, used for the two figures on each
    /// employee header.
    /// </summary>
    private static Border MiniStat(string val, string icon, string color)
    {
        var b = new Border
        {
            Background = ToBrush("#FFFFFF30"),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 3, 8, 3),
            Margin = new Thickness(6, 0, 0, 0)
        };
        var stack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        stack.Children.Add(new TextBlock { Text = icon, FontSize = 12, Margin = new Thickness(0, 0, 4, 0) });
        stack.Children.Add(new TextBlock
        {
            Text = val,
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = ToBrush(color)
        });
        b.Child = stack;
        return b;
    }

    // Create a goal card for manager
    private Border GoalCard(TeamGoalRow g)
    {
        // The second color fills the status badge and the card's bottom border, and the first
        // colors the badge text.
        var (statusBg, statusFg) = GetStatusColors(g.Status);
        var (prioBg, prioFg, prioIcon) = GetPriorityStyle(g.Priority);

        // Bar color is picked by threshold: 100 or more takes the first color, 50 to 99 the
        // second, below 50 the third; e.g. 75 takes the middle one.
        var progColor = g.Progress >= 100 ? "#22C55E" : g.Progress >= 50 ? "#F59E0B" : "#EF4444";
        var overdue = IsOverdue(g);

        // The left margin indents cards under their employee header; overdue cards get a fixed
        // bottom border color instead of the status color.
        var card = new Border
        {
            Background = _isDarkMode ? ToBrush("#1E293B") : Brushes.White,
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(16, 12, 16, 12),
            Margin = new Thickness(20, 0, 0, 8),
            BorderBrush = ToBrush(overdue ? "#FEE2E2" : statusFg),
            BorderThickness = new Thickness(0, 0, 0, 3),
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 4,
                ShadowDepth = 1,
                Opacity = 0.05
            }
        };

        var mainStack = new StackPanel();

        // Row 1: Title + badges + progress
        var row1 = new Grid();
        row1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row1.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Right: title + badges
        var r1L = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };

        // Code badge
        if (!string.IsNullOrEmpty(g.GoalCode))
            r1L.Children.Add(new Border
            {
                Background = ToBrush("#F1F5F9"),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(5, 1, 5, 1),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = "#" + g.GoalCode,
                    FontSize = 10,
                    Foreground = ToBrush("#94A3B8"),
                    FontWeight = FontWeights.SemiBold
                }
            });

        // The title sits between the optional code badge and the status and priority badges, all
        // on one horizontal row.
        r1L.Children.Add(new TextBlock
        {
            Text = g.GoalTitle,
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"),
            VerticalAlignment = VerticalAlignment.Center
        });

        // GetStatusLabel returns the raw status text for unknown values, so unexpected statuses
        // still appear.
        r1L.Children.Add(new Border
        {
            Background = ToBrush(statusFg),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(7, 2, 7, 2),
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = GetStatusLabel(g.Status),
                FontSize = 10,
                Foreground = ToBrush(statusBg),
                FontWeight = FontWeights.SemiBold
            }
        });

        // Priority shows as an icon only; anything other than High or Low takes the medium style.
        r1L.Children.Add(new Border
        {
            Background = ToBrush(prioBg),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(5, 2, 5, 2),
            Margin = new Thickness(4, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = prioIcon,
                FontSize = 10,
                Foreground = ToBrush(prioFg)
            }
        });

        // Extra badge for overdue goals, using the same IsOverdue test as the overdue tile.
        if (overdue)
            r1L.Children.Add(new Border
            {
                Background = ToBrush("#FEE2E2"),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(5, 2, 5, 2),
                Margin = new Thickness(4, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = _language == 0 ? "⏰ متأخر" : "⏰ Overdue",
                    FontSize = 10,
                    Foreground = ToBrush("#DC2626"),
                    FontWeight = FontWeights.SemiBold
                }
            });

        Grid.SetColumn(r1L, 0);
        row1.Children.Add(r1L);

        // Left: progress (manager can update!)
        var r1R = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };

        // The progress box starts at the rounded current value and is forced left-to-right so
        // digits read correctly on an Arabic page.
        var txtP = new TextBox
        {
            Text = g.Progress.ToString("F0"),
            Width = 42,
            Height = 24,
            FontSize = 11,
            Padding = new Thickness(3, 1, 3, 1),
            TextAlignment = TextAlignment.Center,
            FlowDirection = FlowDirection.LeftToRight
        };
        r1R.Children.Add(txtP);
        r1R.Children.Add(new TextBlock
        {
            Text = "%",
            FontSize = 11,
            Foreground = ToBrush("#94A3B8"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(1, 0, 4, 0)
        });

        // SmBtn's template binds its border to Background, which is why setting Background here
        // recolors the button.
        var updBtn = SmBtn("⟳", g.GoalCode);
        updBtn.Background = ToBrush("#7C3AED");
        updBtn.Foreground = System.Windows.Media.Brushes.White;
        updBtn.Width = 24;
        updBtn.Height = 24;
        // Edits are saved only on this click; typing in the box alone changes nothing.
        updBtn.Click += (s, ev) =>
        {
            // Text that does not parse as a decimal in the current culture is ignored without any
            // message.
            if (!decimal.TryParse(txtP.Text, out var p)) return;
            // Clamps the value to 0–100; e.g. "120" becomes 100 and "-5" becomes 0.
            p = Math.Max(0, Math.Min(100, p));
            // Status follows the clamped value alone: 100 gives Completed, above 0 gives
            // InProgress, and 0 gives NotStarted; e.g. "37.5" gives InProgress. Any earlier
            // OnTrack or AtRisk status is replaced.
            var newStatus = p >= 100 ? "Completed" : p > 0 ? "InProgress" : "NotStarted";
            // The completion date is set to today only for a completed goal and is cleared
            // otherwise, so lowering progress from 100 removes it.
            var newDate = p >= 100 ? $"'{DateTime.Now:yyyy-MM-dd}'" : "NULL";
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE employee_goals SET progress_percent={p}, goal_status=N'{newStatus}', completion_date={newDate} WHERE goal_code=N'{Safe(g.GoalCode)}'");
                if (_syncService != null)
                {
                    // The tracker needs the numeric Id, which is looked up by goal code after the
                    // update.
                    var gid = DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM employee_goals WHERE goal_code=N'" + Safe(g.GoalCode)+"'");
                    _syncService.TrackUpdate("employee_goals", gid, new { GoalCode = g.GoalCode, Progress = p, Status = newStatus }, new { GoalCode = g.GoalCode, Progress = p, Status = newStatus });
                }
                // Log progress history
                GoalTrackingPage.LogProgress(
                    DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM employee_goals WHERE goal_code=N'" + Safe(g.GoalCode)+"'"),
                    "Employee", g.Progress, p, g.Status, newStatus,
                    "", App.UserCode, App.CompanyId, g.GoalCode);
                // Reloading rebuilds every card, so the box shows the saved value; the history
                // call above has already used the row's old progress and status.
                LoadData();
            }
            catch { }
        };
        r1R.Children.Add(updBtn);

        Grid.SetColumn(r1R, 1);
        row1.Children.Add(r1R);

        mainStack.Children.Add(row1);

        // Row 2: category + target date + KPI
        var row2 = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new Thickness(0, 4, 0, 0)
        };

        // Category appears only as its icon; unknown categories get a generic icon.
        if (!string.IsNullOrEmpty(g.Category))
            row2.Children.Add(new TextBlock
            {
                Text = GetCategoryIcon(g.Category),
                FontSize = 10,
                Foreground = ToBrush("#94A3B8"),
                Margin = new Thickness(0, 0, 10, 0)
            });

        // The target date uses the overdue color when IsOverdue holds, otherwise the muted text
        // color.
        if (g.TargetDate.HasValue)
            row2.Children.Add(new TextBlock
            {
                Text = $"📅 {g.TargetDate:yyyy-MM-dd}",
                FontSize = 10,
                Foreground = ToBrush(overdue ? "#DC2626" : "#94A3B8"),
                Margin = new Thickness(0, 0, 10, 0)
            });

        if (!string.IsNullOrEmpty(g.KpiName))
            row2.Children.Add(new TextBlock
            {
                Text = "📊 " + g.KpiName,
                FontSize = 10,
                Foreground = ToBrush("#94A3B8")
            });

        mainStack.Children.Add(row2);

        // Row 3: Progress bar
        var barGrid = new Grid { Margin = new Thickness(0, 6, 0, 0) };
        barGrid.Children.Add(new Border
        {
            Background = ToBrush("#E2E8F0"),
            CornerRadius = new CornerRadius(4),
            Height = 6
        });
        // Fill fraction; e.g. progress 40 gives 0.4, so on a track 500 pixels wide the fill is 200
        // pixels.
        var pw = (double)(g.Progress / 100m);
        var barFill = new Border
        {
            Background = ToBrush(progColor),
            CornerRadius = new CornerRadius(4),
            Height = 6,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // Width is set once, when the fill loads and the parent grid has a measured width; it is
        // not recomputed if the card is resized later.
        barFill.Loaded += (s2, ev) =>
        {
            if (s2 is Border b2 && b2.Parent is Grid g2)
                b2.Width = g2.ActualWidth * pw;
        };
        barGrid.Children.Add(barFill);
        mainStack.Children.Add(barGrid);

        // Row 4: Comment (manager can write!)
        var commentGrid = new Grid { Margin = new Thickness(0, 6, 0, 0) };
        commentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        commentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var txtC = new TextBox
        {
            FontSize = 11,
            Height = 26,
            Padding = new Thickness(6, 2, 6, 2),
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            Background = ToBrush(_isDarkMode ? "#334155" : "#F8FAFC"),
            BorderBrush = ToBrush("#E2E8F0"),
            BorderThickness = new Thickness(1),
            Foreground = ToBrush(_isDarkMode ? "#CBD5E1" : "#475569")
        };
        // Load saved comment
        try
        {
            // The saved comment is read by goal code with one query per card, since the row object
            // carries no comment.
            var saved = DatabaseHelper.ExecuteScalar(
                "SELECT manager_comments FROM employee_goals WHERE goal_code=N'" + Safe(g.GoalCode)+"'");
            // A null scalar or DBNull both leave the box empty.
            txtC.Text = saved?.ToString() ?? "";
        }
        catch { }

        Grid.SetColumn(txtC, 0);
        commentGrid.Children.Add(txtC);

        var saveBtn = SmBtn("💬", g.GoalCode);
        saveBtn.Background = ToBrush("#8B5CF6");
        saveBtn.Foreground = System.Windows.Media.Brushes.White;
        saveBtn.Width = 24;
        saveBtn.Height = 24;
        saveBtn.Margin = new Thickness(4, 0, 0, 0);
        saveBtn.ToolTip = _language == 0 ? "حفظ الملاحظة" : "Save comment";
        // Saves the box text as the manager comment; Safe trims it, so leading and trailing spaces
        // are not stored. Unlike the progress button, this does not reload the cards.
        saveBtn.Click += (s2, ev) =>
        {
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE employee_goals SET manager_comments=N'{Safe(txtC.Text)}' WHERE goal_code=N'{Safe(g.GoalCode)}'");
                if (_syncService != null)
                {
                    var gid = DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM employee_goals WHERE goal_code=N'" + Safe(g.GoalCode)+"'");
                    _syncService.TrackUpdate("employee_goals", gid, new { GoalCode = g.GoalCode, ManagerComments = txtC.Text }, new { GoalCode = g.GoalCode, ManagerComments = txtC.Text });
                }
                UpdateStatus(_language == 0 ? "✅ تم حفظ الملاحظة" : "✅ Comment saved", true);
            }
            catch { }
        };
        Grid.SetColumn(saveBtn, 1);
        commentGrid.Children.Add(saveBtn);

        mainStack.Children.Add(commentGrid);

        card.Child = mainStack;
        return card;
    }

    /// <summary>
    /// Builds a flat button whose template is a rounded Border bound to the button's Background
    /// around a centered ContentPresenter, replacing the default chrome; Tag carries the goal code.
    /// </summary>
    private static Button SmBtn(string icon, string tag)
    {
        var btn = new Button
        {
            Content = icon,
            Width = 28,
            Height = 28,
            Background = System.Windows.Media.Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Cursor = Cursors.Hand,
            FontSize = 13,
            Tag = tag
        };
        var tmpl = new ControlTemplate(typeof(Button));
        var fBorder = new System.Windows.FrameworkElementFactory(typeof(Border));
        fBorder.SetValue(Border.BackgroundProperty, new System.Windows.TemplateBindingExtension(Button.BackgroundProperty));
        fBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
        var fContent = new System.Windows.FrameworkElementFactory(typeof(ContentPresenter));
        fContent.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        fContent.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
        fBorder.AppendChild(fContent);
        tmpl.VisualTree = fBorder;
        btn.Template = tmpl;
        return btn;
    }

    // Print
    private void BtnPrint_Click(
        object sender,
        RoutedEventArgs e)
    {
        try
        {
            // The empty check looks at all loaded goals, while the printed rows come from the
            // filtered list, which may itself be empty.
            if (_allGoals.Count == 0)
            {
                UpdateStatus(
                    _language == 0
                        ? "لا توجد أهداف للطباعة"
                        : "No goals to print",
                    false);

                return;
            }

            bool ar = _language == 0;

            // Report settings are static App fields read by PrintPreviewWindow, so all of them
            // must be set before the window is created.
            App.doc_orin = "1";

            App.rep_hed1 =
                ar
                    ? "أهداف الفريق"
                    : "Team Goals";

            // Subheadings copy the stat tile texts, so they describe the same filtered list as the
            // rows.
            App.rep_sub_hed1 =
                ar

                    ? $"إجمالي: {txtStatTotal.Text} | " +
                      $"مكتمل: {txtStatCompleted.Text} | " +
                      $"قيد التنفيذ: {txtStatProgress.Text} | " +
                      $"في خطر: {txtStatRisk.Text} | " +
                      $"متأخر: {txtStatOverdue.Text}"

                    : $"Total: {txtStatTotal.Text} | " +
                      $"Done: {txtStatCompleted.Text} | " +
                      $"Progress: {txtStatProgress.Text} | " +
                      $"Risk: {txtStatRisk.Text} | " +
                      $"Overdue: {txtStatOverdue.Text}";

            App.rep_sub_hed2 =
                ar
                    ? $"متوسط الإنجاز: " +
                      $"{txtStatAvg.Text}"
                    : $"Avg Progress: " +
                      $"{txtStatAvg.Text}";

            App.rep_sub_hed3 = "";
            App.rep_sub_hed4 = "";

            // Resets the column widths, heights and extra column titles left by earlier reports
            // before this report's six columns are defined.
            for (int i = 1; i <= 9; i++)
                App.rep_cols_w[i] = 0;

            for (int i = 0; i <= 20; i++)
            {
                App.ssrep_cols_w[i] = 0;
                App.ssrep_cols_h[i] = -30;
                App.srep_cols[i] = "";
            }

            for (int i = 0; i <= 2; i++)
            {
                App.rep_cols_l[i] = 0;
                App.rep_cols_wl[i] = 0;
                App.rep_cols_l2[i] = 0;
                App.rep_cols_wl2[i] = 0;
            }

            for (int i = 1; i <= 6; i++)
                App.rep_cols_h[i] = 0;

            // Columns 1 to 6 carry data; from BaseCols onward the columns are cleared below.
            int BaseCols = 7;

            // HEADERS
            App.rep_cols[1] =
                ar
                    ? "الموظف"
                    : "Employee";

            App.rep_cols[2] =
                ar
                    ? "الهدف"
                    : "Goal";

            App.rep_cols[3] =
                ar
                    ? "الأولوية"
                    : "Priority";

            App.rep_cols[4] =
                ar
                    ? "الحالة"
                    : "Status";

            App.rep_cols[5] =
                ar
                    ? "الإنجاز"
                    : "Progress";

            App.rep_cols[6] =
                ar
                    ? "الموعد"
                    : "Target Date";

            // Relative column widths; the goal title gets the widest share.
            App.rep_cols_w[1] = 3;
            App.rep_cols_w[2] = 6;
            App.rep_cols_w[3] = 3;
            App.rep_cols_w[4] = 3;
            App.rep_cols_w[5] = 3;
            App.rep_cols_w[6] = 2;

            for (int i = BaseCols; i <= 26; i++)
            {
                App.rep_cols_h[i] = -10;

                App.rep_cols_w[i] = 0;
            }

            // Arrays are one longer than the row count; e.g. 3 goals give length 4, and the last
            // slot stays null. Every data, signature and last-row array is reallocated, so nothing
            // from a previous report remains.
            int rc = _filteredGoals.Count + 1;

            App.data1 = new string[rc];
            App.data2 = new string[rc];
            App.data3 = new string[rc];
            App.data4 = new string[rc];
            App.data5 = new string[rc];
            App.data6 = new string[rc];
            App.data7 = new string[rc];
            App.data8 = new string[rc];
            App.data9 = new string[rc];
            App.data10 = new string[rc];
            App.data11 = new string[rc];
            App.data12 = new string[rc];
            App.data13 = new string[rc];
            App.data14 = new string[rc];
            App.data15 = new string[rc];
            App.data16 = new string[rc];
            App.data17 = new string[rc];
            App.data18 = new string[rc];
            App.data19 = new string[rc];
            App.data20 = new string[rc];
            App.data21 = new string[rc];
            App.data22 = new string[rc];
            App.data23 = new string[rc];
            App.data24 = new string[rc];
            App.data25 = new string[rc];
            App.data26 = new string[rc];

            App.datasignature1 = new string[rc];
            App.datasignature2 = new string[rc];
            App.datasignature3 = new string[rc];
            App.datasignature4 = new string[rc];
            App.datasignature5 = new string[rc];
            App.datasignature6 = new string[rc];
            App.datasignature7 = new string[rc];
            App.datasignature8 = new string[rc];
            App.datasignature9 = new string[rc];
            App.datasignature10 = new string[rc];
            App.datasignature11 = new string[rc];
            App.datasignature12 = new string[rc];
            App.datasignature13 = new string[rc];
            App.datasignature14 = new string[rc];

            App.datalast1 = new string[rc];
            App.datalast2 = new string[rc];
            App.datalast3 = new string[rc];
            App.datalast4 = new string[rc];
            App.datalast5 = new string[rc];
            App.datalast6 = new string[rc];
            App.datalast7 = new string[rc];
            App.datalast8 = new string[rc];
            App.datalast9 = new string[rc];
            App.datalast10 = new string[rc];
            App.datalast11 = new string[rc];
            App.datalast12 = new string[rc];
            App.datalast13 = new string[rc];
            App.datalast14 = new string[rc];

            // The color arrays are allocated but left at default values.
            App.data_back_color =
                new System.Drawing.Color[rc];

            App.data_Fore_color =
                new System.Drawing.Color[rc];

            for (int i = 0;
                 i < _filteredGoals.Count;
                 i++)
            {
                // Each goal fills one row; priority and status print as their language labels, and
                // a missing target date prints as a dash.
                var g = _filteredGoals[i];

                App.data1[i] = g.EmpName;

                App.data2[i] = g.GoalTitle;

                App.data3[i] =
                    GetPriorityLabel(g.Priority);

                App.data4[i] =
                    GetStatusLabel(g.Status);

                App.data5[i] =
                    $"{g.Progress:F0}%";

                App.data6[i] =
                    g.TargetDate
                        ?.ToString("yyyy-MM-dd")
                    ?? "—";

            }

            App.ReportName =
                App.rep_hed1;

            var win =
                new Work_Hub.Tools
                .PrintPreviewWindow(
                    "Store_code",
                    App.rep_hed1);

            win.ApplyTheme(
                _isDarkMode);

            // ShowDialog blocks until the preview closes, so the status message appears
            // afterwards.
            win.ShowDialog();

            UpdateStatus(
                ar
                    ? "تم فتح معاينة الطباعة"
                    : "Print preview opened",
                true);
        }
        catch (Exception ex)
        {
            UpdateStatus(
                ex.Message,
                false);
        }
    }
    // Events
    private void TxtSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) => ApplyFilters();

    /// <summary>
    /// Shared by the status, priority and employee filters; each one reapplies the filters to the
    /// goals already loaded, without querying.
    /// </summary>
    private void CmbFilter_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        ApplyFilters();
    }

    private void CmbManager_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Ignores selection changes before Loaded, such as LoadManagerCombo selecting index 0
        // during construction; the Loaded handler does the first load instead.
        if (!IsLoaded) return;
        _selectedManagerCode = (cmbManager.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "";
        if (string.IsNullOrEmpty(_selectedManagerCode)) return;
        // The employee filter is rebuilt and reset to All, then the count is updated, then the
        // goals are reloaded for the new manager.
        LoadEmployeeFilter();
        UpdateTeamCount();
        LoadData();
    }

    /// <summary>
    /// Refresh rereads goals but keeps the manager, the filters and the team count as they are.
    /// </summary>
    private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

    private void BtnHelp_Click(object sender, RoutedEventArgs e)
    {
        var h = new Work_Hub.Windows.TeamGoalsHelpWindow(_language) { Owner = Window.GetWindow(this) };
        h.ShowDialog();
    }

    /// <summary>
    /// Only hides the page; it stays in memory with its data.
    /// </summary>
    private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        // Inside the desktop window the page is closed through that window; otherwise the hosting
        // ContentControl drops it.
        if (Window.GetWindow(this) is desktop dt)
            dt.CloseCurrentPage();
        else if (Parent is ContentControl cc)
            cc.Content = null;
    }

    // Helpers
    private (string Bg, string Fg) GetStatusColors(string status) => status switch
    {
        "InProgress" => ("#0369A1", "#DBEAFE"),
        "OnTrack" => ("#16A34A", "#D1FAE5"),
        "AtRisk" => ("#92400E", "#FEF3C7"),
        "Completed" => ("#4338CA", "#E0E7FF"),
        "Cancelled" => ("#DC2626", "#FEE2E2"),
        _ => ("#64748B", "#F1F5F9")
    };

    /// <summary>
    /// Maps status codes to display text in the current language; unknown codes are shown as
    /// stored.
    /// </summary>
    private string GetStatusLabel(string status) => status switch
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
    /// High and Low have their own style; every other value, including an empty one, is styled as
    /// medium.
    /// </summary>
    private static (string Bg, string Fg, string Icon) GetPriorityStyle(string priority) => priority switch
    {
        "High" => ("#FEE2E2", "#DC2626", "🔴"),
        "Low" => ("#D1FAE5", "#16A34A", "🟢"),
        _ => ("#FEF3C7", "#92400E", "🟡")
    };

    /// <summary>
    /// Uses the same fallback as the style: any value other than High or Low prints as medium.
    /// </summary>
    private string GetPriorityLabel(string priority) => priority switch
    {
        "High" => _language == 0 ? "عالية" : "High",
        "Low" => _language == 0 ? "منخفضة" : "Low",
        _ => _language == 0 ? "متوسطة" : "Medium"
    };

    private static string GetCategoryIcon(string category) => category switch
    {
        "Performance" => "📈",
        "Development" => "🎓",
        "Project" => "📊",
        "Behavioral" => "🤝",
        _ => "📋"
    };

    /// <summary>
    /// Doubles single quotes and trims, so text can sit inside the quoted SQL literals on this
    /// page; e.g. " O'Neil " becomes "O''Neil".
    /// </summary>
    private static string Safe(string text) => (text ?? "").Replace("'", "''").Trim();

    /// <summary>
    /// Parses a hex color string through ColorConverter; an unparsable string throws.
    /// </summary>
    private static System.Windows.Media.SolidColorBrush ToBrush(string hex) =>
        new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Toast errors are ignored, so the status bar text and indicator are still updated.
    /// </summary>
    private void UpdateStatus(string msg, bool isSuccess)
    {
        // Show toast
        try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
        txtStatus.Text = msg;
        statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(
                isSuccess ? "#22C55E" : "#EF4444"));
    }

    /// <summary>
    /// Recolors the page background, the shared brush resources and the stats and filter cards;
    /// goal cards pick up the mode only when they are next built.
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
        }
        else
        {
            mainGrid.Background = ToBrush("#F1F5F9");
            Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
            Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            Resources["LabelForegroundBrush"] = ToBrush("#64748B");
            Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
        }
        var cardBg = isDarkMode ? ToBrush("#1E293B") : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
        cardStats.Background = cardBg;
        cardFilters.Background = cardBg;
    }

    // Language
    private void ApplyLanguage()
    {
        bool ar = _language == 0;
        // Sets the direction for the whole page, so child controls inherit right-to-left in
        // Arabic.
        FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        txtPageTitle.Text = ar ? "أهداف الفريق" : "Team Goals";
        txtSubTitle.Text = ar ? "متابعة أهداف أعضاء فريقك" : "Track your team members' goals";
        lblSelectManager.Text = ar ? "المدير:" : "Manager:";
        // Placeholder until UpdateTeamCount runs on Loaded.
        txtTeamCount.Text = ar ? "0 أعضاء" : "0 members";
        lblStatTotal.Text = ar ? "إجمالي الأهداف" : "Total Goals";
        lblStatCompleted.Text = ar ? "مكتمل" : "Completed";
        lblStatProgress.Text = ar ? "قيد التنفيذ" : "In Progress";
        lblStatRisk.Text = ar ? "في خطر" : "At Risk";
        lblStatOverdue.Text = ar ? "متأخر" : "Overdue";
        lblStatAvg.Text = ar ? "متوسط الإنجاز" : "Avg Progress";
        lblFilterStatus.Text = ar ? "الحالة:" : "Status:";
        lblFilterPriority.Text = ar ? "الأولوية:" : "Priority:";
        lblFilterEmp.Text = ar ? "الموظف:" : "Employee:";
        fAll.Content = ar ? "📋 الكل" : "📋 All";
        fNotStarted.Content = ar ? "⏳ لم يبدأ" : "⏳ Not Started";
        fInProgress.Content = ar ? "🔄 قيد التنفيذ" : "🔄 In Progress";
        fOnTrack.Content = ar ? "✅ على المسار" : "✅ On Track";
        fAtRisk.Content = ar ? "⚠️ في خطر" : "⚠️ At Risk";
        fCompleted.Content = ar ? "🏆 مكتمل" : "🏆 Completed";
        pAll.Content = ar ? "📋 الكل" : "📋 All";
        pHigh.Content = ar ? "🔴 عالية" : "🔴 High";
        pMedium.Content = ar ? "🟡 متوسطة" : "🟡 Medium";
        pLow.Content = ar ? "🟢 منخفضة" : "🟢 Low";
        txtNoGoals.Text = ar ? "لا توجد أهداف لأعضاء فريقك" : "No goals for your team members";
        txtStatus.Text = ar ? "جاهز" : "Ready";
    }

    /// <summary>
    /// In-memory copy of one goal row from LoadData; the string defaults let the filter and label
    /// code skip null checks.
    /// </summary>
    private class TeamGoalRow
    {
        public decimal Progress { get; set; }
        public DateTime? TargetDate { get; set; }
        public DateTime? StartDate { get; set; }
        public string GoalCode { get; set; } = "";
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public string GoalTitle { get; set; } = "";
        public string Category { get; set; } = "";
        public string Priority { get; set; } = "Medium";
        public string Status { get; set; } = "NotStarted";
        public string Desc { get; set; } = "";
        public string KpiName { get; set; } = "";
    }
}

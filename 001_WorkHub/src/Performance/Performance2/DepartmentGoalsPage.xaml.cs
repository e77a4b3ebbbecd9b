/*
 * Shows the goals of one selected department as cards, lets the user add, edit, delete and
 * re-score them, and prints them through the application's shared report fields. Picking a
 * department in cmbDepartment drives the rest: LoadDeptInfo fills the header, LoadAssignCombo
 * fills the assignee list, and LoadGoals reads the goals into _allGoals, refreshes the stats and
 * rebuilds the cards. Every write (the form save, delete and the per-card progress button) runs
 * SQL through DatabaseHelper. When a SyncService exists, each write also looks up the row's
 * numeric Id and reports the change to it. After each write, LoadGoals runs again so the cards and
 * stats match the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Performance.Performance2
{
    public partial class DepartmentGoalsPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects the Arabic texts and right-to-left layout; any other value selects English. It
        /// is read once from App.Language in the constructor, so a later language change does not
        /// reach an open page.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// ApplyTheme overwrites this, but GoalCard reads it only when a card is built, so existing
        /// cards keep their old background until the next reload.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// 0 means no department is chosen. BtnAddGoal_Click and BtnFormSave_Click refuse to act
        /// while it is 0, and the load queries insert the value directly into their SQL.
        /// </summary>
        private int _selectedDeptCode;
        /// <summary>
        /// Set to false with code "0" by BtnAddGoal_Click, or to true with the goal's code by
        /// BtnEdit_Click. BtnFormSave_Click branches on the pair to choose UPDATE or INSERT.
        /// </summary>
        private bool _isEditing;
        private string _editingGoalCode;
        /// <summary>
        /// Stays null when the connection string is empty or construction throws. Every use goes
        /// through a null check or ?., so sync tracking is then skipped without error.
        /// </summary>
        private readonly SyncService _syncService;
        /// <summary>
        /// Holds the rows from the last LoadGoals. BuildCards, UpdateStats and the print report all
        /// read this list, and ClearAll empties it.
        /// </summary>
        private List<DeptGoalRow> _allGoals = new List<DeptGoalRow>();

        public DepartmentGoalsPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so no texts, theme or departments
            // are loaded.
            if (!PermissionGate.RequireAccess(this, "performance", autoClose: true)) return;
            // Button permissions are applied only once the control has loaded, after the buttons
            // from the markup exist in the visual tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "performance");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Any failure while creating the sync service is swallowed, leaving _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }
            // The language and theme are applied before LoadDepartments so the placeholder and
            // page texts appear in the chosen language from the start.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadDepartments();
        }

        // ==================== LOAD DEPARTMENTS ====================
        private void LoadDepartments()
        {
            // The list is cleared first so that calling this again does not duplicate the
            // departments.
            cmbDepartment.Items.Clear();
            var ph = cmbDepartment.Items;
            // The Tag "0" on this placeholder parses to department code 0 in
            // CmbDepartment_Changed, which then calls ClearAll instead of loading data.
            var placeholder = new ComboBoxItem
            {
                Content = _language == 0 ? "-- اختر القسم --" : "-- Select Department --",
                Tag = "0"
            };
            ph.Add(placeholder);

            // If the query fails, the combo keeps only the placeholder and no error is shown.
            try
            {
                // The same language-dependent column is used for display and for ORDER BY, so
                // departments are sorted alphabetically in the shown language.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nameCol} as dname FROM departments WHERE is_active = 1 ORDER BY {nameCol}");
                // Each item's Tag holds the department code as text; CmbDepartment_Changed parses
                // it back with int.TryParse.
                foreach (DataRow dr in dt.Rows)
                {
                    var items = cmbDepartment.Items;
                    items.Add(new ComboBoxItem
                    {
                        Content = dr["dname"]?.ToString(),
                        Tag = dr["code"]?.ToString()
                    });
                }
            }
            catch { }

            // Selecting index 0 picks the placeholder, so no department is loaded until the user
            // chooses one.
            cmbDepartment.SelectedIndex = 0;
        }

        // ==================== LOAD DEPT INFO ====================
        private void LoadDeptInfo()
        {
            // Any failure leaves the previous manager and count texts as they were.
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The LEFT JOIN still returns the department row when it has no manager; mgr is
                // then NULL and the manager text is cleared.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.{nameCol} as mgr
                    FROM departments d
                    LEFT JOIN employees e ON e.emp_code = d.manager_emp_id
                    WHERE d.code = {_selectedDeptCode}");
                txtDeptManager.Text = dt.Rows.Count > 0 && dt.Rows[0]["mgr"] != DBNull.Value
                    ? $"👔 {dt.Rows[0]["mgr"]}" : "";

                // Counts only active employees whose dept_id matches. The scalar result is shown
                // as returned, for example "👥 12 employees".
                var countResult = DatabaseHelper.ExecuteScalar(
                    $"SELECT COUNT(*) FROM employees WHERE dept_id = {_selectedDeptCode} AND is_active = 1");
                txtDeptEmpCount.Text = _language == 0
                    ? $"👥 {countResult} موظف"
                    : $"👥 {countResult} employees";
            }
            catch { }
        }

        /// <summary>
        /// Fills the assignee combo with the active employees of the selected department; each
        /// item's Tag is the employee's emp_code. This must run before BtnEdit_Click so SetTag can
        /// find the saved assignee; an assignee who has since left the department matches nothing
        /// and falls back to the placeholder.
        /// </summary>
        private void LoadAssignCombo()
        {
            cmbFAssign.Items.Clear();
            var items = cmbFAssign.Items;
            // Tag "0" means no assignee. BtnFormSave_Click turns it into a NULL assigned_to.
            var placeholder = new ComboBoxItem
            {
                Content = _language == 0 ? "-- بدون مسؤول --" : "-- No Assignee --",
                Tag = "0"
            };
            items.Add(placeholder);

            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_code, {nameCol} as ename
                    FROM employees
                    WHERE dept_id = {_selectedDeptCode} AND is_active = 1
                    ORDER BY {nameCol}");
                foreach (DataRow dr in dt.Rows)
                {
                    var ci = cmbFAssign.Items;
                    ci.Add(new ComboBoxItem
                    {
                        Content = dr["ename"]?.ToString(),
                        Tag = dr["emp_code"]?.ToString()
                    });
                }
            }
            catch { }

            // The form opens with "no assignee" until BtnEdit_Click or the user picks someone.
            cmbFAssign.SelectedIndex = 0;
        }

        // ==================== LOAD GOALS ====================
        private void LoadGoals()
        {
            // On any failure the error message goes to the status bar, and the previous cards stay
            // on screen.
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // Goals are ordered by a status rank, then by target date: InProgress, OnTrack,
                // AtRisk, NotStarted, Completed, then any other status. For example, an AtRisk
                // goal due in March appears before a NotStarted goal due in January.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT g.goal_code, g.dept_id, g.goal_title, g.description, g.category,
                           g.priority, g.goal_status, g.progress_percent, g.start_date,
                           g.target_date, g.assigned_to, ISNULL(e.{nameCol},'') as assigned_name
                    FROM department_goals g
                    LEFT JOIN employees e ON e.emp_code = g.assigned_to
                    WHERE g.dept_id = {_selectedDeptCode} AND g.is_active = 1
                    ORDER BY
                        CASE g.goal_status
                            WHEN 'InProgress' THEN 1 WHEN 'OnTrack' THEN 2
                            WHEN 'AtRisk' THEN 3 WHEN 'NotStarted' THEN 4
                            WHEN 'Completed' THEN 5 ELSE 6
                        END, g.target_date");

                // The list is emptied before it is refilled, so the rows always come from this
                // query alone.
                _allGoals.Clear();
                foreach (DataRow dr in dt.Rows)
                {
                    // Null database values fall back to defaults: goal code "0", priority
                    // "Medium", status "NotStarted", progress 0 and no dates. A DBNull text column
                    // becomes "" through ToString, not the ?? fallback.
                    _allGoals.Add(new DeptGoalRow
                    {
                        GoalCode = dr["goal_code"] != DBNull.Value ? Convert.ToString(dr["goal_code"]) : "0",
                        DeptCode = _selectedDeptCode,
                        Title = dr["goal_title"]?.ToString() ?? "",
                        Desc = dr["description"]?.ToString() ?? "",
                        Category = dr["category"]?.ToString() ?? "",
                        Priority = dr["priority"]?.ToString() ?? "Medium",
                        Status = dr["goal_status"]?.ToString() ?? "NotStarted",
                        Progress = dr["progress_percent"] != DBNull.Value
                            ? Convert.ToDecimal(dr["progress_percent"]) : 0,
                        StartDate = dr["start_date"] != DBNull.Value
                            ? Convert.ToDateTime(dr["start_date"]) : (DateTime?)null,
                        TargetDate = dr["target_date"] != DBNull.Value
                            ? Convert.ToDateTime(dr["target_date"]) : (DateTime?)null,
                        AssignedTo = dr["assigned_to"]?.ToString() ?? "",
                        AssignedName = dr["assigned_name"]?.ToString() ?? ""
                    });
                }
                // Stats, cards and the status message are refreshed in that order, all from the
                // newly filled _allGoals.
                UpdateStats(_allGoals);
                BuildCards();
                UpdateStatus(_language == 0
                    ? $"تم تحميل {_allGoals.Count} هدف"
                    : $"Loaded {_allGoals.Count} goals", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Derives the five header figures from the given list. InProgress and OnTrack both count
        /// as in progress. The average is the mean of Progress shown with no decimals; for example,
        /// 40, 75 and 100 average 71.67 and show "72%".
        /// </summary>
        private void UpdateStats(List<DeptGoalRow> goals)
        {
            txtStatTotal.Text = goals.Count.ToString();
            txtStatDone.Text = goals.Count(g => g.Status == "Completed").ToString();
            txtStatProg.Text = goals.Count(g => g.Status is "InProgress" or "OnTrack").ToString();
            txtStatRisk.Text = goals.Count(g => g.Status == "AtRisk").ToString();
            // An empty list shows "0%" without calling Average, which throws on an empty sequence.
            txtStatAvg.Text = goals.Count > 0 ? $"{goals.Average(g => g.Progress):F0}%" : "0%";
        }

        /// <summary>
        /// Resets the page to its "no department" state; CmbDepartment_Changed calls it when the
        /// placeholder is selected.
        /// </summary>
        private void ClearAll()
        {
            _allGoals.Clear();
            pnlGoalCards.Children.Clear();
            txtDeptManager.Text = "";
            txtDeptEmpCount.Text = "";
            ShowNoGoals(_language == 0 ? "اختر قسم لعرض أهدافه" : "Select department to view goals");
            UpdateStats(new List<DeptGoalRow>());
        }

        /// <summary>
        /// txtNoGoals is reused as the panel's only child. The panel is cleared first, which
        /// detaches it, because a WPF element cannot be added to a parent that already holds it.
        /// </summary>
        private void ShowNoGoals(string msg)
        {
            pnlGoalCards.Children.Clear();
            txtNoGoals.Text = msg;
            txtNoGoals.Visibility = Visibility.Visible;
            pnlGoalCards.Children.Add(txtNoGoals);
        }

        /// <summary>
        /// True only when the target date is before today and the status is neither Completed nor
        /// Cancelled. A goal due today is not overdue yet, because the comparison is against
        /// today's midnight; a goal with no target date is never overdue.
        /// </summary>
        private static bool IsOverdue(DeptGoalRow g)
        {
            if (!g.TargetDate.HasValue) return false;
            return g.TargetDate.Value < DateTime.Today
                && g.Status is not ("Completed" or "Cancelled");
        }

        // ==================== BUILD CARDS ====================
        private void BuildCards()
        {
            // Clears the panel and adds one card per goal in _allGoals, in the query's order; with
            // no goals it shows the empty message instead.
            pnlGoalCards.Children.Clear();
            if (_allGoals.Count == 0)
            {
                ShowNoGoals(_language == 0 ? "لا توجد أهداف لهذا القسم" : "No goals for this department");
                return;
            }
            // Hides the empty message that ShowNoGoals may have left visible earlier.
            txtNoGoals.Visibility = Visibility.Collapsed;
            foreach (var g in _allGoals)
                pnlGoalCards.Children.Add(GoalCard(g));
        }

        /// <summary>
        /// Builds one goal card, stacked top to bottom: a title row with badges and edit/delete
        /// buttons, an info row, a progress row with an inline editor, and an optional description.
        /// </summary>
        private Border GoalCard(DeptGoalRow g)
        {
            var (statusColor, statusBg) = GetStatusColors(g.Status);
            var (prioBg, prioColor, prioIcon) = GetPriorityStyle(g.Priority);
            // The progress bar color is chosen by thresholds: 100 or more takes the first color,
            // 50 to 99 the second, and below 50 the third. For example, 75 falls in the middle
            // band.
            string pBarColor = g.Progress >= 100 ? "#22C55E" : g.Progress >= 50 ? "#F59E0B" : "#EF4444";
            bool overdue = IsOverdue(g);

            // Only the bottom edge has a border (3 units thick). It is colored with the status
            // badge's background, or with the overdue badge's color when the goal is overdue.
            var card = new Border
            {
                Background = _isDarkMode ? ToBrush("#1E293B") : Brushes.White,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(18, 14, 18, 14),
                Margin = new Thickness(0, 0, 0, 10),
                BorderBrush = ToBrush(overdue ? "#FEE2E2" : statusBg),
                BorderThickness = new Thickness(0, 0, 0, 3),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 6, ShadowDepth = 1, Opacity = 0.06
                }
            };

            var mainPanel = new StackPanel();

            var topRow = new Grid();
            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titlePanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            // The code badge is shown for any non-empty code, including the "0" fallback from
            // LoadGoals.
            if (g.GoalCode != "")
                titlePanel.Children.Add(new Border
                {
                    Background = ToBrush("#F1F5F9"), CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(5, 1, 5, 1), Margin = new Thickness(0, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = $"#{g.GoalCode}", FontSize = 10, Foreground = ToBrush("#94A3B8"),
                        FontWeight = FontWeights.SemiBold
                    }
                });
            titlePanel.Children.Add(new TextBlock
            {
                Text = g.Title, FontSize = 15, FontWeight = FontWeights.Bold,
                Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"),
                VerticalAlignment = VerticalAlignment.Center
            });
            // Status badge, using the label and color pair for the goal's status.
            titlePanel.Children.Add(new Border
            {
                Background = ToBrush(statusBg), CornerRadius = new CornerRadius(6),
                Padding = new Thickness(7, 2, 7, 2), Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = GetStatusLabel(g.Status), FontSize = 10, Foreground = ToBrush(statusColor),
                    FontWeight = FontWeights.SemiBold
                }
            });
            // The priority badge shows only the icon from GetPriorityStyle, not a text label.
            titlePanel.Children.Add(new Border
            {
                Background = ToBrush(prioBg), CornerRadius = new CornerRadius(6),
                Padding = new Thickness(5, 2, 5, 2), Margin = new Thickness(4, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = prioIcon, FontSize = 10, Foreground = ToBrush(prioColor) }
            });
            // The overdue badge is added only when IsOverdue is true.
            if (overdue)
                titlePanel.Children.Add(new Border
                {
                    Background = ToBrush("#FEE2E2"), CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(5, 2, 5, 2), Margin = new Thickness(4, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = _language == 0 ? "⏰ متأخر" : "⏰ Overdue", FontSize = 10,
                        Foreground = ToBrush("#DC2626"), FontWeight = FontWeights.SemiBold
                    }
                });

            Grid.SetColumn(titlePanel, 0);
            topRow.Children.Add(titlePanel);

            // The edit and delete buttons store the goal code in their Tag; BtnEdit_Click and
            // BtnDelete_Click read it back from the sender.
            var actionsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top
            };
            var editBtn = SmBtn("✏️", g.GoalCode);
            editBtn.Click += BtnEdit_Click;
            actionsPanel.Children.Add(editBtn);
            var deleteBtn = SmBtn("🗑️", g.GoalCode);
            deleteBtn.Click += BtnDelete_Click;
            actionsPanel.Children.Add(deleteBtn);
            Grid.SetColumn(actionsPanel, 1);
            topRow.Children.Add(actionsPanel);
            mainPanel.Children.Add(topRow);

            var infoRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
            // The category is shown only as its icon.
            if (!string.IsNullOrEmpty(g.Category))
                infoRow.Children.Add(new TextBlock
                {
                    Text = GetCategoryIcon(g.Category), FontSize = 11,
                    Foreground = ToBrush("#94A3B8"), Margin = new Thickness(0, 0, 10, 0)
                });
            // The target date is shown as yyyy-MM-dd, in the overdue color when the goal is late.
            if (g.TargetDate.HasValue)
                infoRow.Children.Add(new TextBlock
                {
                    Text = $"📅 {g.TargetDate:yyyy-MM-dd}", FontSize = 11,
                    Foreground = overdue ? ToBrush("#DC2626") : ToBrush("#94A3B8"),
                    Margin = new Thickness(0, 0, 10, 0)
                });
            if (!string.IsNullOrEmpty(g.AssignedName))
                infoRow.Children.Add(new TextBlock
                {
                    Text = $"👤 {g.AssignedName}", FontSize = 11, Foreground = ToBrush("#0891B2")
                });
            mainPanel.Children.Add(infoRow);

            // A star-sized column holds the bar and a fixed 130-unit column holds the progress
            // editor.
            var progressRow = new Grid { Margin = new Thickness(0, 8, 0, 0) };
            progressRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            progressRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130) });

            var barTrack = new Grid();
            barTrack.Children.Add(new Border { Background = ToBrush("#E2E8F0"), CornerRadius = new CornerRadius(5), Height = 8 });
            // Progress is turned into a fraction of the track width; for example, 65 becomes 0.65.
            double barWidthPct = (double)(g.Progress / 100m);
            var barFill = new Border
            {
                Background = ToBrush(pBarColor), CornerRadius = new CornerRadius(5),
                Height = 8, HorizontalAlignment = HorizontalAlignment.Left
            };
            // The width is set on Loaded because the parent Grid's ActualWidth is 0 before layout.
            // It is computed once, so resizing the page later does not rescale the bar.
            barFill.Loaded += (s2, ev) =>
            {
                if (s2 is Border b && b.Parent is Grid pg)
                    b.Width = pg.ActualWidth * barWidthPct;
            };
            barTrack.Children.Add(barFill);
            Grid.SetColumn(barTrack, 0);
            progressRow.Children.Add(barTrack);

            var progCtrl = new StackPanel
            {
                Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right
            };
            // Prefilled with the rounded progress. Left-to-right flow keeps digits in normal order
            // inside the Arabic layout.
            var txtP = new TextBox
            {
                Text = g.Progress.ToString("F0"), Width = 42, Height = 26,
                FontSize = 11, Padding = new Thickness(3, 2, 3, 2),
                TextAlignment = TextAlignment.Center, FlowDirection = FlowDirection.LeftToRight
            };
            progCtrl.Children.Add(txtP);
            progCtrl.Children.Add(new TextBlock
            {
                Text = "%", FontSize = 11, Foreground = ToBrush("#94A3B8"),
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(1, 0, 4, 0)
            });
            // Its Background can be overridden here because SmBtn's template binds the Border's
            // background to the button's Background.
            var saveProgBtn = SmBtn("⟳", g.GoalCode);
            saveProgBtn.Background = ToBrush("#059669");
            saveProgBtn.Foreground = Brushes.White;
            saveProgBtn.Width = 26; saveProgBtn.Height = 26;
            saveProgBtn.Click += (s2, ev) =>
            {
                // Text that does not parse as a decimal, in the current culture, is ignored with
                // no message.
                if (!decimal.TryParse(txtP.Text, out decimal np)) return;
                // Clamps the value to 0 to 100; for example, 150 becomes 100 and -5 becomes 0.
                np = Math.Max(0, Math.Min(100, np));
                // The status follows the new value: 100 gives Completed with today's date as
                // completion_date; 40 gives InProgress with completion_date NULL; 0 gives
                // NotStarted. An OnTrack or AtRisk goal therefore becomes InProgress when saved
                // below 100.
                string ns = np >= 100 ? "Completed" : np > 0 ? "InProgress" : "NotStarted";
                string cd = np >= 100 ? $"'{DateTime.Now:yyyy-MM-dd}'" : "NULL";
                try
                {
                    // Invariant culture keeps the decimal separator a dot in the SQL whatever the
                    // UI culture is.
                    DatabaseHelper.ExecuteNonQuery(
                        $"UPDATE department_goals SET progress_percent={np.ToString(System.Globalization.CultureInfo.InvariantCulture)}, goal_status=N'{ns}', completion_date={cd} WHERE goal_code='{Safe(g.GoalCode)}'");
                    // The numeric Id is looked up after the update because both the sync tracking
                    // and the progress log take the Id rather than the goal code.
                    int goalRowId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM department_goals WHERE goal_code='{Safe(g.GoalCode)}'");
                    // The same snapshot object is passed as both arguments.
                    _syncService?.TrackUpdate("department_goals", goalRowId,
                        new { goal_code=g.GoalCode, progress_percent=np, goal_status=ns },
                        new { goal_code=g.GoalCode, progress_percent=np, goal_status=ns });
                    // The old values come from g as captured when the card was built, that is,
                    // from the last LoadGoals.
                    GoalTrackingPage.LogProgress(goalRowId, "Department", g.Progress, np, g.Status, ns,
                        "", App.UserCode, App.CompanyId, g.GoalCode);
                    // Reloading rebuilds every card and the stats. Any failure above is swallowed
                    // without a status message.
                    LoadGoals();
                }
                catch { }
            };
            progCtrl.Children.Add(saveProgBtn);
            Grid.SetColumn(progCtrl, 1);
            progressRow.Children.Add(progCtrl);
            mainPanel.Children.Add(progressRow);

            // The description is wrapped and clipped to a height of 36 units.
            if (!string.IsNullOrEmpty(g.Desc))
                mainPanel.Children.Add(new TextBlock
                {
                    Text = g.Desc, FontSize = 12, Foreground = ToBrush("#94A3B8"),
                    TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0),
                    MaxHeight = 36
                });

            card.Child = mainPanel;
            return card;
        }

        /// <summary>
        /// Builds a small icon button whose Tag carries the given value. A minimal ControlTemplate
        /// replaces the default button look: a rounded Border whose background is template-bound to
        /// the button's Background, holding centered content.
        /// </summary>
        private static Button SmBtn(string icon, string tag)
        {
            var btn = new Button
            {
                Content = icon, Width = 30, Height = 30,
                Background = Brushes.Transparent, BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand, FontSize = 14, Tag = tag
            };
            var tmpl = new ControlTemplate(typeof(Button));
            var bf = new FrameworkElementFactory(typeof(Border));
            bf.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            bf.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            var cp = new FrameworkElementFactory(typeof(ContentPresenter));
            cp.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            cp.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            bf.AppendChild(cp); tmpl.VisualTree = bf; btn.Template = tmpl;
            return btn;
        }

        // ==================== FORM ====================
        private void BtnAddGoal_Click(object sender, RoutedEventArgs e)
        {
            // A new goal needs a department, because the INSERT stores _selectedDeptCode as
            // dept_id.
            if (_selectedDeptCode == 0)
            {
                UpdateStatus(_language == 0 ? "اختر قسم أولاً" : "Select department first", false);
                return;
            }
            // Switches the form to insert mode; "0" is only a placeholder that the insert path
            // never uses.
            _isEditing = false; _editingGoalCode = "0";
            txtFormTitle.Text = _language == 0 ? "هدف جديد للقسم" : "New Department Goal";
            ClearForm(); pnlGoalForm.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reloads the goal from the database rather than from _allGoals, so the form shows columns
        /// the cards lack, such as target_value.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Only a Button with a non-null Tag can identify the goal.
            if (sender is not Button btn || btn.Tag == null) return;
            string goalCode = Convert.ToString(btn.Tag)!;
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM department_goals WHERE goal_code = '{Safe(goalCode)}'");
                // If the goal was deleted meanwhile, nothing happens and the form stays as it was.
                if (dt.Rows.Count == 0) return;
                DataRow dr = dt.Rows[0];
                // Edit mode is set only after the row is found, so a failed lookup leaves the
                // previous mode intact.
                _isEditing = true; _editingGoalCode = goalCode;
                txtFormTitle.Text = _language == 0 ? "تعديل الهدف" : "Edit Goal";
                txtFTitle.Text = dr["goal_title"]?.ToString() ?? "";
                txtFDesc.Text = dr["description"]?.ToString() ?? "";
                txtFTargetVal.Text = dr["target_value"]?.ToString() ?? "";
                dpFStart.SelectedDate = dr["start_date"] != DBNull.Value ? Convert.ToDateTime(dr["start_date"]) : null;
                dpFTarget.SelectedDate = dr["target_date"] != DBNull.Value ? Convert.ToDateTime(dr["target_date"]) : null;
                // A DBNull category gives "" rather than null, which matches no Tag, so SetTag
                // falls back to the first item.
                SetTag(cmbFCat, dr["category"]?.ToString() ?? "Performance");
                SetTag(cmbFPri, dr["priority"]?.ToString() ?? "Medium");
                // An assignee not in the current department's combo falls back to the "no
                // assignee" placeholder.
                SetTag(cmbFAssign, dr["assigned_to"]?.ToString() ?? "0");
                pnlGoalForm.Visibility = Visibility.Visible;
            }
            catch { }
        }

        /// <summary>
        /// Checks the delete permission, asks for confirmation, then deletes the goal row.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag == null) return;
            bool isAr = _language == 0;
            if (!PermissionGate.CanDelete("performance")) { Tools.msgs.Show(isAr ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (MessageBox.Show(isAr ? "هل تريد حذف هذا الهدف؟" : "Delete this goal?",
                isAr ? "تأكيد" : "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            string goalCode = Convert.ToString(btn.Tag)!;
            try
            {
                // The Id is read before the DELETE, while the row still exists, so the sync
                // service can record which row was removed.
                if (_syncService != null)
                {
                    int did=DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM department_goals WHERE goal_code = '" + Safe(goalCode) + "'");
                    _syncService.TrackDelete("department_goals",did,new{goal_code=goalCode});
                }
                // Any failure is swallowed; the cards then stay as they were.
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM department_goals WHERE goal_code = '{Safe(goalCode)}'");
                LoadGoals();
            }
            catch { }
        }

        private void BtnFormSave_Click(object sender, RoutedEventArgs e)
        {
            // Editing requires edit permission and adding requires add permission; the choice
            // follows _isEditing.
            if (_isEditing ? !PermissionGate.CanEdit("performance") : !PermissionGate.CanAdd("performance")) { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // An empty title or no department makes Save do nothing, with no message.
            if (string.IsNullOrWhiteSpace(txtFTitle.Text) || _selectedDeptCode == 0) return;
            try
            {
                // Safe doubles single quotes and trims the text before it is placed inside the
                // N'...' literals below.
                string title = Safe(txtFTitle.Text);
                string desc = Safe(txtFDesc.Text);
                string cat = (cmbFCat.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Performance";
                string pri = (cmbFPri.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Medium";
                string assi = (cmbFAssign.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
                // If the target value does not parse, tgtVal stays 0 and 0 is saved.
                decimal.TryParse(txtFTargetVal.Text, out decimal tgtVal);

                // Dates become quoted yyyy-MM-dd literals, or the bare word NULL when no date is
                // picked.
                string startDate = dpFStart.SelectedDate.HasValue
                    ? $"'{dpFStart.SelectedDate:yyyy-MM-dd}'" : "NULL";
                string targetDate = dpFTarget.SelectedDate.HasValue
                    ? $"'{dpFTarget.SelectedDate:yyyy-MM-dd}'" : "NULL";
                // The "0" placeholder tag becomes SQL NULL; any real emp_code becomes a quoted
                // string literal.
                string assignVal = assi != "0" ? $"N'{Safe(assi)}'" : "NULL";

                // The update leaves goal_status and progress_percent untouched; those change only
                // through the card's progress button.
                if (_isEditing)
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE department_goals
                        SET goal_title = N'{title}', description = N'{desc}', category = N'{cat}',
                            priority = N'{pri}', start_date = {startDate}, target_date = {targetDate},
                            target_value = {tgtVal}, assigned_to = {assignVal}
                        WHERE goal_code = '{Safe(_editingGoalCode)}'");
                    if (_syncService != null)
                    {
                        int gedId=DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM department_goals WHERE goal_code = '" + Safe(_editingGoalCode) + "'");
                        // The snapshot holds the trimmed raw text, not the quote-doubled SQL text.
                        var goalEditSnap=new{goal_code=_editingGoalCode,dept_id=_selectedDeptCode,goal_title=txtFTitle.Text.Trim(),
                            description=txtFDesc.Text.Trim(),category=cat,priority=pri,start_date=dpFStart.SelectedDate?.ToString("yyyy-MM-dd"),
                            target_date=dpFTarget.SelectedDate?.ToString("yyyy-MM-dd"),target_value=tgtVal,assigned_to=assi,is_active=true};
                        _syncService.TrackUpdate("department_goals",gedId,goalEditSnap,goalEditSnap);
                    }
                }
                else
                {
                    // Passes the table, the code column, the "DG-" prefix, 4, and an INSERT whose
                    // goal_code is the @code parameter. The returned string is used as the new
                    // goal's code for the Id lookup below.
                    string goalCode = DatabaseHelper.GenerateSequentialCode(
                        "department_goals", "goal_code", "DG-", 4,
                        $@"
                        INSERT INTO department_goals
                            (goal_code, dept_id, goal_title, description, category, priority,
                             goal_status, start_date, target_date, progress_percent, target_value,
                             assigned_to, is_active, company_id, created_by, Iding, pc_nm)
                        VALUES
                            (@code, {_selectedDeptCode}, N'{title}', N'{desc}', N'{cat}', N'{pri}',
                             'NotStarted', {startDate}, {targetDate}, 0, {tgtVal}, {assignVal}, 1, {App.CompanyId},
                             {App.UserCode}, {App.UserCode}, N'{Safe(Environment.MachineName)}')");

                    if (_syncService != null)
                    {
                        int gIns=DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM department_goals WHERE goal_code = '" + Safe(goalCode) + "'");
                        var goalInsSnap=new{goal_code=goalCode,dept_id=_selectedDeptCode,goal_title=txtFTitle.Text.Trim(),
                            description=txtFDesc.Text.Trim(),category=cat,priority=pri,goal_status="NotStarted",
                            start_date=dpFStart.SelectedDate?.ToString("yyyy-MM-dd"),target_date=dpFTarget.SelectedDate?.ToString("yyyy-MM-dd"),progress_percent=0,
                            target_value=tgtVal,assigned_to=assi,is_active=true};
                        _syncService.TrackInsert("department_goals",gIns,goalInsSnap);
                    }
                }
                // The form is hidden before the reload so the refreshed cards are visible.
                pnlGoalForm.Visibility = Visibility.Collapsed;
                LoadGoals();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the form; its fields keep their values until ClearForm or BtnEdit_Click
        /// overwrite them.
        /// </summary>
        private void BtnCancelForm_Click(object sender, RoutedEventArgs e)
        { pnlGoalForm.Visibility = Visibility.Collapsed; }

        /// <summary>
        /// Resets the form for a new goal: empty texts, first category, second priority item, no
        /// assignee, start date today and no target date.
        /// </summary>
        private void ClearForm()
        {
            txtFTitle.Text = ""; txtFDesc.Text = "";
            txtFTargetVal.Text = "";
            cmbFCat.SelectedIndex = 0;
            cmbFPri.SelectedIndex = 1;
            cmbFAssign.SelectedIndex = 0;
            dpFStart.SelectedDate = DateTime.Today;
            dpFTarget.SelectedDate = null;
        }

        /// <summary>
        /// Selects the first item whose Tag text equals tag. When nothing matches, index 0 is
        /// selected so an older selection cannot linger; an empty combo is left alone.
        /// </summary>
        private static void SetTag(ComboBox cmb, string tag)
        {
            for (int i = 0; i < cmb.Items.Count; i++)
                if ((cmb.Items[i] as ComboBoxItem)?.Tag?.ToString() == tag)
                { cmb.SelectedIndex = i; return; }
            if (cmb.Items.Count > 0) cmb.SelectedIndex = 0;
        }

        // ==================== PRINT ====================
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing stops with a message when there are no goals loaded.
                if (_allGoals.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد أهداف للطباعة" : "No goals to print", false); return; }

                bool isAr = _language == 0;
                string deptName = (cmbDepartment.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                // The report is described entirely through App's static report fields, which are
                // set here before the preview window is opened.
                App.doc_orin = "1";
                App.rep_hed1 = isAr ? $"أهداف قسم: {deptName}" : $"Department Goals: {deptName}";
                App.rep_sub_hed1 = isAr
                    ? $"إجمالي: {txtStatTotal.Text} | مكتمل: {txtStatDone.Text} | قيد التنفيذ: {txtStatProg.Text} | في خطر: {txtStatRisk.Text} | متوسط: {txtStatAvg.Text}"
                    : $"Total: {txtStatTotal.Text} | Done: {txtStatDone.Text} | Progress: {txtStatProg.Text} | Risk: {txtStatRisk.Text} | Avg: {txtStatAvg.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Widths, header values and text slots from earlier reports are reset so they do
                // not leak into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Six columns are used. From column 7 through 26, each width is 0 and each header
                // value is -10.
                int c = 7;
                App.rep_cols[1] = isAr ? "الهدف" : "Goal";
                App.rep_cols[2] = isAr ? "المسؤول" : "Assigned To";
                App.rep_cols[3] = isAr ? "الأولوية" : "Priority";
                App.rep_cols[4] = isAr ? "الحالة" : "Status";
                App.rep_cols[5] = isAr ? "الإنجاز" : "Progress";
                App.rep_cols[6] = isAr ? "الموعد" : "Target";
                App.rep_cols_w[1] = 7; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 2.5;
                App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 2.5;
                for (int i = c; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // The arrays get one slot more than there are goals; the last slot is left null.
                int rowCount = _allGoals.Count + 1;
                // All 26 data arrays are allocated at the same length, but only data1 to data6 are
                // filled.
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount];
                App.data4 = new string[rowCount]; App.data5 = new string[rowCount]; App.data6 = new string[rowCount];
                App.data7 = new string[rowCount]; App.data8 = new string[rowCount]; App.data9 = new string[rowCount];
                App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount];
                App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount];
                App.data16 = new string[rowCount]; App.data17 = new string[rowCount]; App.data18 = new string[rowCount];
                App.data19 = new string[rowCount]; App.data20 = new string[rowCount]; App.data21 = new string[rowCount];
                App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount];
                App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                // The fourteen signature arrays are reallocated at the same length and left empty.
                for (int s = 1; s <= 14; s++)
                {
                    switch (s)
                    {
                        case 1: App.datasignature1 = new string[rowCount]; break;case 2: App.datasignature2 = new string[rowCount]; break;case 3: App.datasignature3 = new string[rowCount]; break;
                        case 4: App.datasignature4 = new string[rowCount]; break;case 5: App.datasignature5 = new string[rowCount]; break;case 6: App.datasignature6 = new string[rowCount]; break;
                        case 7: App.datasignature7 = new string[rowCount]; break;case 8: App.datasignature8 = new string[rowCount]; break;case 9: App.datasignature9 = new string[rowCount]; break;
                        case 10: App.datasignature10 = new string[rowCount]; break;case 11: App.datasignature11 = new string[rowCount]; break;
                        case 12: App.datasignature12 = new string[rowCount]; break;case 13: App.datasignature13 = new string[rowCount]; break;case 14: App.datasignature14 = new string[rowCount]; break;
                    }
                }

                // The fourteen "last" arrays are reallocated the same way.
                for (int s = 1; s <= 14; s++)
                {
                    switch (s)
                    {
                        case 1: App.datalast1 = new string[rowCount]; break;case 2: App.datalast2 = new string[rowCount]; break;case 3: App.datalast3 = new string[rowCount]; break;
                        case 4: App.datalast4 = new string[rowCount]; break;case 5: App.datalast5 = new string[rowCount]; break;case 6: App.datalast6 = new string[rowCount]; break;
                        case 7: App.datalast7 = new string[rowCount]; break;case 8: App.datalast8 = new string[rowCount]; break;case 9: App.datalast9 = new string[rowCount]; break;
                        case 10: App.datalast10 = new string[rowCount]; break;case 11: App.datalast11 = new string[rowCount]; break;
                        case 12: App.datalast12 = new string[rowCount]; break;case 13: App.datalast13 = new string[rowCount]; break;case 14: App.datalast14 = new string[rowCount]; break;
                    }
                }

                // The color arrays keep their default values; no row gets a color.
                App.data_back_color = new System.Drawing.Color[rowCount]; App.data_Fore_color = new System.Drawing.Color[rowCount];
                // Each goal fills one row: title, assignee, priority label, status label, rounded
                // progress and target date.
                for (int i = 0; i < _allGoals.Count; i++)
                {
                    var g = _allGoals[i];
                    App.data1[i] = g.Title; App.data2[i] = g.AssignedName;
                    App.data3[i] = GetPriorityLabel(g.Priority);
                    App.data4[i] = GetStatusLabel(g.Status);
                    App.data5[i] = $"{g.Progress:F0}%";
                    // A goal without a target date prints "—".
                    App.data6[i] = g.TargetDate?.ToString("yyyy-MM-dd") ?? "—";
                }
                // The report name reuses the heading. The preview is modal and takes the current
                // theme.
                App.ReportName = App.rep_hed1;
                var pw = new Tools.PrintPreviewWindow("Store_code", App.rep_hed1);
                pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ==================== HELPERS ====================
        private (string statusColor, string statusBg) GetStatusColors(string status)
        {
            // Returns the text and background colors for a status. Any status not listed,
            // including NotStarted, gets the neutral pair.
            return status switch
            {
                "InProgress" => ("#0369A1", "#DBEAFE"),
                "OnTrack" => ("#16A34A", "#D1FAE5"),
                "AtRisk" => ("#92400E", "#FEF3C7"),
                "Completed" => ("#4338CA", "#E0E7FF"),
                "Cancelled" => ("#DC2626", "#FEE2E2"),
                _ => ("#64748B", "#F1F5F9"),
            };
        }

        private string GetStatusLabel(string status)
        {
            // An unknown status is shown as its raw stored value.
            return status switch
            {
                "NotStarted" => _language == 0 ? "لم يبدأ" : "Not Started",
                "InProgress" => _language == 0 ? "قيد التنفيذ" : "In Progress",
                "OnTrack" => _language == 0 ? "على المسار" : "On Track",
                "AtRisk" => _language == 0 ? "في خطر" : "At Risk",
                "Completed" => _language == 0 ? "مكتمل" : "Completed",
                "Cancelled" => _language == 0 ? "ملغي" : "Cancelled",
                _ => status,
            };
        }

        /// <summary>
        /// Any priority other than High or Low, including Medium or an empty value, gets the middle
        /// style.
        /// </summary>
        private static (string bg, string color, string icon) GetPriorityStyle(string priority) => priority switch
        {
            "High" => ("#FEE2E2", "#DC2626", "🔴"),
            "Low" => ("#D1FAE5", "#16A34A", "🟢"),
            _ => ("#FEF3C7", "#92400E", "🟡"),
        };

        /// <summary>
        /// Any value other than High or Low, including an empty one, prints as Medium.
        /// </summary>
        private string GetPriorityLabel(string priority) => priority switch
        {
            "High" => _language == 0 ? "عالية" : "High",
            "Low" => _language == 0 ? "منخفضة" : "Low",
            _ => _language == 0 ? "متوسطة" : "Medium",
        };

        /// <summary>
        /// Unknown or other categories get the generic icon.
        /// </summary>
        private static string GetCategoryIcon(string category) => category switch
        {
            "Performance" => "📈", "Development" => "🎓", "Project" => "📊",
            "Financial" => "💰", "Service" => "🤝", _ => "📋"
        };

        /// <summary>
        /// Null becomes "", single quotes are doubled and outer spaces trimmed; for example,
        /// "O'Neil " becomes "O''Neil".
        /// </summary>
        private static string Safe(string text) => (text ?? "").Replace("'", "''").Trim();
        /// <summary>
        /// Parses a color string with ColorConverter; a string it cannot parse throws.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
        private void UpdateStatus(string msg, bool isSuccess)
        {
            // A failing toast is ignored so the status bar below is still updated.
            try { Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        // ==================== EVENTS ====================
        private void CmbDepartment_Changed(object sender, SelectionChangedEventArgs e)
        {
            // A missing, placeholder or non-numeric Tag gives 0.
            _selectedDeptCode = int.TryParse((cmbDepartment.SelectedItem as ComboBoxItem)?.Tag?.ToString(), out int dc) ? dc : 0;
            // The placeholder, code 0, clears the page instead of querying.
            if (_selectedDeptCode == 0) { ClearAll(); return; }
            // The assignee combo is reloaded here so it always matches the department that the
            // edit form and Save work with.
            LoadDeptInfo(); LoadAssignCombo(); LoadGoals();
        }
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help window modally, owned by the hosting window, in the page's language.
            var h = new Windows.DepartmentGoalsHelpWindow(_language) { Owner = Window.GetWindow(this) };
            h.ShowDialog();
        }

        /// <summary>
        /// Only collapses this control; its state and data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop window, that window closes the page; otherwise the page detaches
            // itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        // ==================== THEMEABLE ====================
        public void ApplyTheme(bool isDarkMode)
        {
            // Updates the page background, the shared brush resources and the three fixed cards.
            // Goal cards already built keep their old background until BuildCards runs again.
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
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            }
            var cardBg = isDarkMode ? ToBrush("#1E293B") : new SolidColorBrush(Colors.White);
            cardSelector.Background = cardBg; cardStats.Background = cardBg; cardPopup.Background = cardBg;
        }

        private void ApplyLanguage()
        {
            // Sets the layout direction and every static label from _language; the dynamic texts
            // are set where they are loaded.
            bool isAr = _language == 0;
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = isAr ? "أهداف الأقسام" : "Department Goals";
            txtSubTitle.Text = isAr ? "تحديد ومتابعة أهداف كل قسم" : "Define and track department goals";
            lblSelectDept.Text = isAr ? "اختر القسم:" : "Department:";
            txtAddGoalBtn.Text = isAr ? "هدف جديد" : "New Goal";
            lblStatTotal.Text = isAr ? "إجمالي" : "Total";
            lblStatDone.Text = isAr ? "مكتمل" : "Completed";
            lblStatProg.Text = isAr ? "قيد التنفيذ" : "In Progress";
            lblStatRisk.Text = isAr ? "في خطر" : "At Risk";
            lblStatAvg.Text = isAr ? "متوسط الإنجاز" : "Avg Progress";
            txtNoGoals.Text = isAr ? "اختر قسم لعرض أهدافه" : "Select department to view goals";
            lblFTitle.Text = isAr ? "عنوان الهدف" : "Goal Title";
            lblFCat.Text = isAr ? "التصنيف" : "Category";
            lblFPri.Text = isAr ? "الأولوية" : "Priority";
            lblFStart.Text = isAr ? "تاريخ البداية" : "Start Date";
            lblFTarget.Text = isAr ? "تاريخ الاستهداف" : "Target Date";
            lblFAssign.Text = isAr ? "المسؤول (موظف)" : "Assigned To";
            lblFTargetVal.Text = isAr ? "القيمة المستهدفة" : "Target Value";
            lblFDesc.Text = isAr ? "الوصف" : "Description";
            txtBtnSave.Text = isAr ? "حفظ" : "Save";
            txtBtnCancel.Text = isAr ? "إلغاء" : "Cancel";
            txtStatus.Text = isAr ? "جاهز" : "Ready";
        }

        // ==================== MODEL ====================
        private class DeptGoalRow
        {
            /// <summary>
            /// "0" when the database value is NULL; it is the key every edit, delete and progress
            /// save passes back to SQL.
            /// </summary>
            public string GoalCode { get; set; }
            public int DeptCode { get; set; }
            /// <summary>
            /// Taken as stored; only the card's progress button clamps it to 0 to 100.
            /// </summary>
            public decimal Progress { get; set; }
            public DateTime? TargetDate { get; set; }
            public DateTime? StartDate { get; set; }
            public string AssignedTo { get; set; } = "";
            public string Title { get; set; } = "";
            public string Desc { get; set; } = "";
            public string Category { get; set; } = "";
            public string Priority { get; set; } = "Medium";
            public string Status { get; set; } = "NotStarted";
            public string AssignedName { get; set; } = "";
        }
    }
}

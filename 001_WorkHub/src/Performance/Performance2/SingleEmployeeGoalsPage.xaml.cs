/*
 * A WPF user control that shows one employee's goals as cards, with summary counts, an add/edit
 * form, a quick progress update, a status picker and delete. The selected employee code in
 * _empCode drives everything: LoadEmployee fills the header and calls LoadGoals, which queries
 * employee_goals, refreshes the stats through UpdateStats and builds one card per row with
 * BuildGoalCard. Every write goes to employee_goals through DatabaseHelper, is mirrored to the
 * sync service when one exists, and then calls LoadGoals, which rebuilds all the cards. _isEditing
 * and _editingGoalCode, set by the add and edit handlers, tell BtnFormSave_Click whether to UPDATE
 * or INSERT.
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
using System.Windows.Media.Effects;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Controls;
using Work_Hub.Services;

namespace Work_Hub.Performance.Performance2
{
    /// <summary>
    /// أهداف موظف مفرد — Single Employee Goals
    /// بطاقات أهداف ملونة مع شريط تقدم — أنيق وبسيط
    /// </summary>
    public partial class SingleEmployeeGoalsPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and the Arabic name columns; any other value selects English. It
        /// is set once in the constructor, so the page cannot switch language after it is built.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// BuildGoalCard reads this when it creates a card, so cards keep the theme they were built
        /// with until LoadGoals rebuilds them.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// "0" or an empty string means no employee is selected. LoadGoals, BtnAddGoal_Click and
        /// BtnFormSave_Click each check for both values.
        /// </summary>
        private string _empCode = "";
        /// <summary>
        /// This field and _isEditing are set together: BtnAddGoal_Click sets them to "" and false,
        /// and BtnEditGoal_Click sets them to the goal's code and true.
        /// </summary>
        private string _editingGoalCode = "";
        private bool _isEditing = false;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws. Every use goes through ?.
        /// or a null check, so database writes still happen without sync tracking.
        /// </summary>
        private readonly Work_Hub.Services.SyncService? _syncService;

        public SingleEmployeeGoalsPage(string empCode = "0")
        {
            InitializeComponent();
            // When access is denied, the constructor stops here. No handlers, labels, theme or KPI
            // list are set up, and _language keeps its default of 0.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "performance")) return;
            Loaded += (s, e) =>
            {
                // Runs on every Loaded event, so the button permissions are reapplied each time
                // the control is shown again.
                Work_Hub.Services.PermissionGate.ApplyToButtons(this, "performance");
            };
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A null argument is treated like "0", meaning no employee is selected.
            _empCode = empCode ?? "0";
            // Any exception from creating the service is swallowed and _syncService stays null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Work_Hub.Services.SyncService(App.dbConns); } catch { }

            searchEmployee.Language = _language;
            searchEmployee.ItemSelected += SearchEmployee_ItemSelected;

            // KPIs are loaded after the labels and theme, and before any form use. ClearGoalForm
            // and SetComboByTag rely on cmbFKPI already holding its "No KPI" first item.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadKPIs();
            // This handler is added after the permission handler, so both run on each Loaded
            // event, in the order they were added.
            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmpCode.Focus();
            // Only a code passed to the constructor loads automatically. Because this runs on
            // every Loaded event, showing the page again reloads that employee.
            if (_empCode != "0") LoadEmployee();
        }

        // ================================================================
        // EMPLOYEE
        // ================================================================
        private void LoadEmployee()
        {
            // Reads one employee row, left-joined to its department and job title so a missing
            // link still returns the employee. It then starts the photo load and loads the goals.
            try
            {
                // Only these two fixed column names can be inserted into the SQL text; the
                // employee code goes through Safe.
                string nameCol = _language == 0 ? "aname" : "ename";
                string fullNameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"
                    SELECT e.emp_code, e.{fullNameCol} as full_name, e.photo_path,
                        e.first_name_ar, e.first_name_en,
                        d.{nameCol} as dept_name, j.{nameCol} as job_name
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN job_titles j ON j.code = e.job_title_id
                    WHERE e.emp_code = N'{Safe(_empCode)}'");
                // Returns before any display field is changed, so the previous employee's name,
                // photo and cards stay on screen.
                if (dt.Rows.Count == 0) { UpdateStatus(_language == 0 ? "لم يتم العثور على الموظف" : "Employee not found", false); return; }
                DataRow r = dt.Rows[0];
                // DBNull.ToString() returns an empty string, so a NULL column shows as empty text.
                // The "—" fallback applies only to a real null.
                txtEmployeeName.Text = r["full_name"]?.ToString() ?? "—";
                txtJobTitle.Text = r["job_name"]?.ToString() ?? "—";
                txtDepartment.Text = r["dept_name"]?.ToString() ?? "—";
                txtEmpCode.Text = _empCode;

                string firstChar = _language == 0 ? (r["first_name_ar"]?.ToString() ?? "") : (r["first_name_en"]?.ToString() ?? "");
                // Shows the first letter of the first name in the current language, for example
                // "Ahmed" gives "A". If the name is empty, a target emoji is shown instead.
                txtPhotoInitials.Text = !string.IsNullOrEmpty(firstChar) ? firstChar.Substring(0, 1) : "🎯";
                // The old photo is cleared before the async load starts, so a failed or missing
                // photo leaves the initials showing rather than the previous employee's picture.
                imgProfilePhoto.Source = null;
                imgProfilePhoto.Visibility = Visibility.Collapsed;
                string photoPath = r["photo_path"]?.ToString() ?? "";
                // Started without awaiting. The method catches its own errors, and its
                // continuation resumes on the UI thread's context, so it can set the Image
                // directly.
                if (!string.IsNullOrEmpty(photoPath)) _ = LoadProfilePhotoAsync(photoPath);
                LoadGoals();
                // LoadGoals reports its own errors in the card area, so this success message
                // appears even when the goal query failed.
                UpdateStatus(_language == 0 ? "تم تحميل أهداف: " + txtEmployeeName.Text : "Loaded goals: " + txtEmployeeName.Text, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Reads the photo from a local file if that path exists; otherwise it asks
        /// FileCacheService for the bytes. Any failure is swallowed, so the image stays collapsed
        /// and the initials stay visible.
        /// </summary>
        private async System.Threading.Tasks.Task LoadProfilePhotoAsync(string photoPath)
        {
            try
            {
                byte[] bytes;
                if (System.IO.File.Exists(photoPath)) bytes = System.IO.File.ReadAllBytes(photoPath);
                else
                {
                    var fileCache = new Work_Hub.Services.FileCacheService(null);
                    bytes = await fileCache.GetOrDownloadAsync(photoPath);
                }
                using var stream = new System.IO.MemoryStream(bytes);
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                // With OnLoad, EndInit decodes the whole stream right away. That is why the
                // using-declared MemoryStream can be disposed when the method ends.
                bmp.BeginInit(); bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream; bmp.EndInit();
                imgProfilePhoto.Source = bmp; imgProfilePhoto.Visibility = Visibility.Visible;
            }
            catch { }
        }

        /// <summary>
        /// Refills the search list with active employees sorted by display name. It clears the list
        /// first so opening the popup again does not add duplicates. A failed query leaves the list
        /// empty.
        /// </summary>
        private void LoadSearchEmp()
        {
            searchEmployee.Clear();
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT emp_code, {nameCol} FROM employees WHERE is_active = 1 ORDER BY {nameCol}");
                // Column 1 is the name, shown as the item text; column 0 is emp_code, returned
                // later as e.Code in SearchEmployee_ItemSelected.
                foreach (DataRow row in dt.Rows) searchEmployee.AddItem(row[1]?.ToString() ?? "", row[0]?.ToString() ?? "");
            }
            catch { }
        }

        /// <summary>
        /// With F5, a non-blank code other than the placeholder "EMP-00000" is loaded directly;
        /// otherwise the search opens. Enter always opens the search.
        /// </summary>
        private void TxtEmpCode_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                if (txtEmpCode.Text != "EMP-00000" && !string.IsNullOrWhiteSpace(txtEmpCode.Text))
                { _empCode = txtEmpCode.Text; LoadEmployee(); }
                else OpenSearchPopup();
                return;
            }
            if (e.Key == Key.Return) OpenSearchPopup();
        }

        private void OpenSearchPopup()
        {
            LoadSearchEmp();
            popupEmployeeSearch.Visibility = Visibility.Visible;
            popupEmployeeSearch.IsOpen = true;
            searchEmployee.Visibility = Visibility.Visible;
            // Called from the UI thread, Dispatcher.Invoke runs right away. The search control
            // gets focus after the popup has been opened.
            Application.Current.Dispatcher.Invoke(() => searchEmployee.Focus());
        }
        /// <summary>
        /// The check is posted at Input priority so it runs after focus has settled on its new
        /// element. The popup closes only when focus has left both the search control and the
        /// popup.
        /// </summary>
        private void SearchEmployee_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!searchEmployee.IsKeyboardFocusWithin && !popupEmployeeSearch.IsKeyboardFocusWithin)
                { popupEmployeeSearch.IsOpen = false; searchEmployee.Visibility = Visibility.Collapsed; popupEmployeeSearch.Visibility = Visibility.Collapsed; txtEmpCode.Focus(); }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }
        /// <summary>
        /// Hides the search and popup and returns focus to the code box, ready for another entry.
        /// </summary>
        private void SearchEmployee_SearchClosed(object? sender, EventArgs e)
        { searchEmployee.Visibility = Visibility.Collapsed; popupEmployeeSearch.Visibility = Visibility.Collapsed; txtEmpCode.Focus(); }
        /// <summary>
        /// The chosen code becomes _empCode and is shown in the code box before LoadEmployee runs,
        /// so both stay in sync.
        /// </summary>
        private void SearchEmployee_ItemSelected(object? sender, SearchItemSelectedEventArgs e)
        {
            searchEmployee.Visibility = Visibility.Collapsed;
            popupEmployeeSearch.IsOpen = false;
            _empCode = e.Code;
            txtEmpCode.Text = _empCode;
            LoadEmployee();
            txtEmpCode.Focus();
        }

        // ================================================================
        // KPIs
        // ================================================================
        private void LoadKPIs()
        {
            // The first item always has Tag "0", which BtnFormSave_Click saves as a NULL kpi_id.
            // If the query fails, only this item remains, and index 0 is selected in both cases.
            cmbFKPI.Items.Clear();
            cmbFKPI.Items.Add(new ComboBoxItem { Content = _language == 0 ? "-- بدون مؤشر --" : "-- No KPI --", Tag = "0" });
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT kpi_code, {nameCol} as kname FROM kpi_library WHERE is_active = 1 ORDER BY {nameCol}");
                foreach (DataRow r in dt.Rows)
                    cmbFKPI.Items.Add(new ComboBoxItem { Content = r["kname"]?.ToString(), Tag = r["kpi_code"]?.ToString() });
            }
            catch { }
            cmbFKPI.SelectedIndex = 0;
        }

        // ================================================================
        // LOAD GOALS
        // ================================================================
        private void LoadGoals()
        {
            // Clearing also removes txtNoGoals from the panel. ShowNoGoals can then re-add it,
            // since a WPF element can have only one logical parent.
            pnlGoalCards.Children.Clear();
            if (string.IsNullOrEmpty(_empCode) || _empCode == "0")
            { ShowNoGoals(_language == 0 ? "اختر موظف لعرض أهدافه" : "Select employee to view goals"); return; }

            try
            {
                string kpiCol = _language == 0 ? "aname" : "ename";
                // Goals are sorted by a status rank: InProgress 1, OnTrack 2, AtRisk 3, NotStarted
                // 4, Completed 5, and anything else, such as Cancelled, 6. Within a rank they are
                // ordered by goal_code, descending.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT g.goal_code, g.goal_title, g.description, g.category, g.priority,
                           g.goal_status, g.progress_percent, g.start_date, g.target_date,
                           g.target_value, g.kpi_id, g.employee_id,
                           k.{kpiCol} as kpi_name
                    FROM employee_goals g
                    LEFT JOIN kpi_library k ON k.kpi_code = g.kpi_id
                    WHERE g.employee_id = N'{Safe(_empCode)}'
                    ORDER BY
                        CASE g.goal_status
                            WHEN 'InProgress' THEN 1 WHEN 'OnTrack' THEN 2
                            WHEN 'AtRisk' THEN 3 WHEN 'NotStarted' THEN 4
                            WHEN 'Completed' THEN 5 ELSE 6
                        END, g.goal_code DESC");

                var rows = dt.Rows.Cast<DataRow>().ToList();
                // Stats are computed before the empty check, so an employee with no goals shows
                // zeros instead of the previous employee's numbers.
                UpdateStats(rows);

                if (rows.Count == 0)
                { ShowNoGoals(_language == 0 ? "لا توجد أهداف لهذا الموظف" : "No goals for this employee"); return; }

                foreach (var r in rows)
                    pnlGoalCards.Children.Add(BuildGoalCard(r));
            }
            catch (Exception ex) { ShowNoGoals(ex.Message); }
        }

        /// <summary>
        /// Only called right after pnlGoalCards has been cleared, so adding txtNoGoals never finds
        /// it already attached to the panel.
        /// </summary>
        private void ShowNoGoals(string msg)
        {
            txtNoGoals.Text = msg;
            txtNoGoals.Visibility = Visibility.Visible;
            pnlGoalCards.Children.Add(txtNoGoals);
            UpdateStats(new List<DataRow>());
        }

        /// <summary>
        /// Reads the rows once into a list. InProgress and OnTrack both count as in progress, and a
        /// NULL progress counts as 0 in the average. For example, 100, 40 and NULL average 46.67,
        /// shown as "47%".
        /// </summary>
        private void UpdateStats(IEnumerable<DataRow> rowsEnum)
        {
            var rows = rowsEnum.ToList();
            txtTotalGoals.Text = rows.Count.ToString();
            txtCompletedGoals.Text = rows.Count(r => r["goal_status"]?.ToString() == "Completed").ToString();
            txtInProgressGoals.Text = rows.Count(r => r["goal_status"]?.ToString() is "InProgress" or "OnTrack").ToString();
            txtAtRiskGoals.Text = rows.Count(r => r["goal_status"]?.ToString() == "AtRisk").ToString();
            // The empty case is handled separately because Average throws on an empty sequence.
            txtAvgProgress.Text = rows.Count > 0 ? $"{rows.Average(r => r["progress_percent"] != DBNull.Value ? Convert.ToDecimal(r["progress_percent"]) : 0):F0}%" : "0%";
        }

        // ================================================================
        // GOAL CARD — UI
        // ================================================================
        private Border BuildGoalCard(DataRow r)
        {
            // A NULL column gives "" rather than null, so the fallbacks do not apply. A NULL
            // status then gets the default colors and an empty label, and a NULL priority shows as
            // Medium.
            string goalCode = r["goal_code"]?.ToString() ?? "";
            string title = r["goal_title"]?.ToString() ?? "";
            string status = r["goal_status"]?.ToString() ?? "NotStarted";
            string priority = r["priority"]?.ToString() ?? "Medium";
            string cat = r["category"]?.ToString() ?? "";
            // A NULL progress becomes 0, which gives an empty bar and the lowest bar color.
            decimal progress = r["progress_percent"] != DBNull.Value ? Convert.ToDecimal(r["progress_percent"]) : 0;
            string kpiName = r["kpi_name"]?.ToString() ?? "";
            string desc = r["description"]?.ToString() ?? "";
            // Formatted as yyyy-MM-dd. A NULL target date gives "", which skips the date entry in
            // the meta row.
            string dueDate = r["target_date"] != DBNull.Value ? Convert.ToDateTime(r["target_date"]).ToString("yyyy-MM-dd") : "";

            var (statusColor, statusBg) = StatusColors(status);
            // Only "High" and "Low" get their own colors; every other priority value, including
            // "", gets the middle set.
            string priColor = priority == "High" ? "#FEE2E2" : priority == "Low" ? "#D1FAE5" : "#FEF3C7";
            string priTextColor = priority == "High" ? "#DC2626" : priority == "Low" ? "#16A34A" : "#92400E";
            string priIcon = priority == "High" ? "🔴" : priority == "Low" ? "🟢" : "🟡";

            // The bar color is picked by threshold: at least 100, at least 50, or below 50. For
            // example, 75 gets the middle color and 30 gets the lowest.
            string barColor = progress >= 100 ? "#22C55E" : progress >= 50 ? "#F59E0B" : "#EF4444";

            // The 3-pixel bottom border uses the status background color, so each card carries its
            // status color along its bottom edge.
            var card = new Border
            {
                Background = _isDarkMode ? TB("#1E293B") : Brushes.White,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(18, 14, 18, 14),
                Margin = new Thickness(0, 0, 0, 10),
                BorderBrush = TB(statusBg),
                BorderThickness = new Thickness(0, 0, 0, 3),
                Effect = new DropShadowEffect { BlurRadius = 6, ShadowDepth = 1, Opacity = 0.06 }
            };

            var stack = new StackPanel();

            // ---- ROW 1: title + badges + actions ----
            var row1 = new Grid();
            row1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row1.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titleStack = new StackPanel();
            var topMeta = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
            // The "#code" chip is added only when the goal has a code.
            if (!string.IsNullOrEmpty(goalCode))
                topMeta.Children.Add(new Border { Background = TB("#F1F5F9"), CornerRadius = new CornerRadius(4), Padding = new Thickness(5,1,5,1), Margin = new Thickness(0,0,8,0), VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock { Text = "#" + goalCode, FontSize = 10, Foreground = TB("#94A3B8"), FontWeight = FontWeights.SemiBold } });
            topMeta.Children.Add(new TextBlock { Text = title, FontSize = 15, FontWeight = FontWeights.Bold, Foreground = _isDarkMode ? TB("#E2E8F0") : TB("#1E293B"), VerticalAlignment = VerticalAlignment.Center });
            topMeta.Children.Add(new Border { Background = TB(statusBg),
                CornerRadius = new CornerRadius(6), Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = GetStatusLabel(status), FontSize = 11, Foreground = TB(statusColor), FontWeight = FontWeights.SemiBold } });
            topMeta.Children.Add(new Border { Background = TB(priColor), CornerRadius = new CornerRadius(6), Padding = new Thickness(6,2,6,2), Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = $"{priIcon} {GetPriorityLabel(priority)}", FontSize = 10, Foreground = TB(priTextColor) } });
            titleStack.Children.Add(topMeta);

            // category + dates
            var meta = new StackPanel { Orientation = Orientation.Horizontal };
            if (!string.IsNullOrEmpty(cat)) meta.Children.Add(new TextBlock { Text = GetCategoryLabel(cat), FontSize = 11, Foreground = TB("#94A3B8"), Margin = new Thickness(0,0,12,0) });
            if (!string.IsNullOrEmpty(dueDate)) meta.Children.Add(new TextBlock { Text = $"📅 {dueDate}", FontSize = 11, Foreground = TB("#94A3B8"), Margin = new Thickness(0,0,12,0) });
            if (!string.IsNullOrEmpty(kpiName)) meta.Children.Add(new TextBlock { Text = $"📊 {kpiName}", FontSize = 11, Foreground = TB("#94A3B8") });
            titleStack.Children.Add(meta);

            Grid.SetColumn(titleStack, 0);
            row1.Children.Add(titleStack);

            // actions
            var actions = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top };
            // The edit and delete buttons share one handler each for all cards, so each button
            // stores its goal code in Tag for the handler to read.
            var editBtn = MakeSmallBtn("✏️", goalCode);
            editBtn.Click += BtnEditGoal_Click;
            actions.Children.Add(editBtn);
            var delBtn = MakeSmallBtn("🗑️", goalCode);
            delBtn.Click += BtnDeleteGoal_Click;
            actions.Children.Add(delBtn);
            Grid.SetColumn(actions, 1);
            row1.Children.Add(actions);

            stack.Children.Add(row1);

            // ---- ROW 2: progress bar + update input ----
            var row2 = new Grid { Margin = new Thickness(0, 10, 0, 0) };
            row2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });

            // progress bar
            var barBg = new Grid();
            barBg.Children.Add(new Border { Background = TB("#E2E8F0"), CornerRadius = new CornerRadius(5), Height = 10 });
            // Turns the 0–100 percentage into a fraction. For example, 40 gives 0.4, and on a
            // 400-pixel track the fill is 160 pixels wide.
            double pctW = (double)(progress / 100);
            var barFill = new Border { Background = TB(barColor), CornerRadius = new CornerRadius(5), Height = 10, HorizontalAlignment = HorizontalAlignment.Left };
            // The width is set once, when the fill is loaded, from the track's ActualWidth at that
            // moment. It does not follow later resizes until LoadGoals rebuilds the card.
            barFill.Loaded += (s, ev) => { var grid = barFill.Parent as Grid; if (grid != null) barFill.Width = grid.ActualWidth * pctW; };
            barBg.Children.Add(barFill);
            Grid.SetColumn(barBg, 0);
            row2.Children.Add(barBg);

            // quick update panel
            var quickUpd = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // Prefilled with the current progress as a whole number. The box is left-to-right so
            // digits read normally on the Arabic right-to-left page.
            var txtProg = new TextBox { Text = progress.ToString("F0"), Width = 45, Height = 26, FontSize = 12, Padding = new Thickness(4,2,4,2), TextAlignment = TextAlignment.Center, FlowDirection = FlowDirection.LeftToRight };
            quickUpd.Children.Add(txtProg);
            quickUpd.Children.Add(new TextBlock { Text = "%", FontSize = 12, Foreground = TB("#94A3B8"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2,0,6,0) });
            var updBtn = MakeSmallBtn("⟳", goalCode);
            updBtn.Background = TB("#3B82F6");
            updBtn.Foreground = Brushes.White;
            // Parses the typed value with the current culture and ignores input that does not
            // parse. The value is clamped to 0–100, and the status is derived from it. For
            // example, "120" becomes 100 and Completed with today's date, "-5" becomes 0 and
            // NotStarted, and "30" becomes InProgress, replacing any OnTrack or AtRisk status.
            updBtn.Click += (s, ev) =>
            {
                if (!Work_Hub.Services.PermissionGate.CanEdit("performance")) { Work_Hub.Tools.msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
                if (!decimal.TryParse(txtProg.Text, out decimal newProg)) return;
                newProg = Math.Max(0, Math.Min(100, newProg));
                string newStatus = newProg >= 100 ? "Completed" : newProg > 0 ? "InProgress" : "NotStarted";
                string complDate = newProg >= 100 ? $"'{DateTime.Now:yyyy-MM-dd}'" : "NULL";
                try
                {
                    // The invariant culture makes the decimal separator a dot in the SQL text
                    // whatever the user's locale. completion_date is set to NULL whenever progress
                    // is below 100.
                    DatabaseHelper.ExecuteNonQuery($"UPDATE employee_goals SET progress_percent={newProg.ToString(System.Globalization.CultureInfo.InvariantCulture)}, goal_status=N'{newStatus}', completion_date={complDate} WHERE goal_code=N'{Safe(goalCode)}'");
                    // The numeric Id is looked up by goal_code after the update, for both the sync
                    // record and the progress log.
                    int seId = DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM employee_goals WHERE goal_code=N'" + Safe(goalCode) + "'");
                    _syncService?.TrackUpdate("employee_goals", seId, new { goal_code = goalCode, progress_percent = newProg, goal_status = newStatus }, new { goal_code = goalCode, progress_percent = newProg, goal_status = newStatus });
                    // The old progress and status come from the values this card was built with,
                    // not from a fresh read.
                    GoalTrackingPage.LogProgress(seId, "Employee", progress, newProg, status, newStatus, "", App.UserCode, App.CompanyId, goalCode);
                    // Rebuilding discards this card and its controls, so nothing on this card is
                    // used after this line.
                    LoadGoals();
                } catch { }
            };
            quickUpd.Children.Add(updBtn);

            // mini status selector
            var cmbSt = new ComboBox { Width = 26, Height = 26, FontSize = 10, Padding = new Thickness(0), Margin = new Thickness(4,0,0,0),
                ToolTip = _language == 0 ? "تغيير الحالة" : "Change status" };
            cmbSt.Items.Add(new ComboBoxItem { Content = "⚠️", Tag = "AtRisk" });
            cmbSt.Items.Add(new ComboBoxItem { Content = "❌", Tag = "Cancelled" });
            cmbSt.SelectionChanged += (s, ev) =>
            {
                if (!Work_Hub.Services.PermissionGate.CanEdit("performance")) { Work_Hub.Tools.msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
                if (cmbSt.SelectedItem is ComboBoxItem item)
                {
                    try
                    {
                        // item.Tag is one of the two fixed strings added above, "AtRisk" or
                        // "Cancelled". Progress and completion_date are left unchanged.
                        DatabaseHelper.ExecuteNonQuery($"UPDATE employee_goals SET goal_status=N'{item.Tag}' WHERE goal_code=N'{Safe(goalCode)}'");
                        // Passes 0 as the record id, with the same goal_code and status values in
                        // both payloads.
                        _syncService?.TrackUpdate("employee_goals", 0, new { goal_code = goalCode, goal_status = item.Tag?.ToString() }, new { goal_code = goalCode, goal_status = item.Tag?.ToString() });
                        LoadGoals();
                    } catch { }
                }
            };
            quickUpd.Children.Add(cmbSt);

            Grid.SetColumn(quickUpd, 1);
            row2.Children.Add(quickUpd);

            stack.Children.Add(row2);

            // description
            if (!string.IsNullOrEmpty(desc))
                stack.Children.Add(new TextBlock { Text = desc, FontSize = 12, Foreground = TB("#94A3B8"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0), MaxHeight = 40 });

            card.Child = stack;
            return card;
        }

        /// <summary>
        /// Replaces the default button template with a rounded Border whose background is
        /// template-bound to Background, around a centered ContentPresenter. This is why setting
        /// Background later, as the update button does, shows up. The template defines no triggers,
        /// so hover and press look the same as rest.
        /// </summary>
        private static Button MakeSmallBtn(string icon, string tagCode)
        {
            var btn = new Button
            {
                Content = icon,
                Width = 30, Height = 30,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontSize = 14,
                Tag = tagCode
            };
            var tpl = new ControlTemplate(typeof(Button));
            var brd = new FrameworkElementFactory(typeof(Border));
            brd.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            brd.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            content.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            brd.AppendChild(content);
            tpl.VisualTree = brd;
            btn.Template = tpl;
            return btn;
        }

        /// <summary>
        /// Returns (text color, background color). NotStarted and any unknown status share the
        /// neutral default pair.
        /// </summary>
        private static (string, string) StatusColors(string s) => s switch
        {
            "InProgress" => ("#0369A1", "#DBEAFE"),
            "OnTrack"    => ("#16A34A", "#D1FAE5"),
            "AtRisk"     => ("#92400E", "#FEF3C7"),
            "Completed"  => ("#4338CA", "#E0E7FF"),
            "Cancelled"  => ("#DC2626", "#FEE2E2"),
            _            => ("#64748B", "#F1F5F9"),
        };

        // ================================================================
        // GOAL FORM — ADD / EDIT
        // ================================================================
        private void BtnAddGoal_Click(object s, RoutedEventArgs e)
        {
            // Refuses to open the form until an employee is loaded. Permission is checked only
            // when the form is saved.
            if (string.IsNullOrEmpty(_empCode) || _empCode == "0")
            { UpdateStatus(_language == 0 ? "اختر موظف أولاً" : "Select employee first", false); return; }
            // Switches to insert mode before clearing the form, so a later save creates a new goal
            // even if an edit was open.
            _isEditing = false;
            _editingGoalCode = "";
            txtFormTitle.Text = _language == 0 ? "هدف جديد" : "New Goal";
            ClearGoalForm();
            pnlGoalForm.Visibility = Visibility.Visible;
        }

        private void BtnEditGoal_Click(object s, RoutedEventArgs e)
        {
            // Reads the goal code from the clicked card button's Tag.
            if (s is not Button btn || btn.Tag == null) return;
            string goalCode = btn.Tag.ToString() ?? "";
            try
            {
                // Reloads the goal from the database instead of using the card's values, so the
                // form shows the stored row.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM employee_goals WHERE goal_code = N'{Safe(goalCode)}'");
                // If the row no longer exists, the method returns without changing the form or the
                // edit mode.
                if (dt.Rows.Count == 0) return;
                var r = dt.Rows[0];
                _isEditing = true;
                _editingGoalCode = goalCode;
                txtFormTitle.Text = _language == 0 ? "تعديل الهدف" : "Edit Goal";
                txtFGoalTitle.Text = r["goal_title"]?.ToString() ?? "";
                txtFDescription.Text = r["description"]?.ToString() ?? "";
                txtFTargetValue.Text = r["target_value"]?.ToString() ?? "";
                dpFStartDate.SelectedDate = r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]) : null;
                dpFTargetDate.SelectedDate = r["target_date"] != DBNull.Value ? Convert.ToDateTime(r["target_date"]) : null;
                // SetComboByTag falls back to the first item when nothing matches. A NULL kpi_id
                // reads as "", which matches no tag and so selects "No KPI" at index 0.
                SetComboByTag(cmbFCategory, r["category"]?.ToString() ?? "Performance");
                SetComboByTag(cmbFPriority, r["priority"]?.ToString() ?? "Medium");
                SetComboByTag(cmbFKPI, r["kpi_id"]?.ToString() ?? "0");
                pnlGoalForm.Visibility = Visibility.Visible;
            }
            catch { }
        }

        private void BtnDeleteGoal_Click(object s, RoutedEventArgs e)
        {
            // Permission is checked before the confirmation prompt, so a user without delete
            // rights is never asked to confirm.
            if (!Work_Hub.Services.PermissionGate.CanDelete("performance")) { Work_Hub.Tools.msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (s is not Button btn || btn.Tag == null) return;
            string goalCode = btn.Tag.ToString() ?? "";
            if (MessageBox.Show(_language == 0 ? "هل تريد حذف هذا الهدف؟" : "Delete this goal?",
                _language == 0 ? "تأكيد" : "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                // The Id has to be read before the DELETE removes the row, which is why sync
                // tracking comes first.
                if (_syncService != null) { int delId = DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM employee_goals WHERE goal_code = N'" + Safe(goalCode) + "'"); _syncService.TrackDelete("employee_goals", delId, new { goal_code = goalCode }); }
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM employee_goals WHERE goal_code = N'{Safe(goalCode)}'");
                LoadGoals();
            }
            catch { }
        }

        private void BtnFormSave_Click(object s, RoutedEventArgs e)
        {
            // Editing needs edit permission and adding needs add permission, chosen from
            // _isEditing.
            if (!(_isEditing ? Work_Hub.Services.PermissionGate.CanEdit("performance") : Work_Hub.Services.PermissionGate.CanAdd("performance"))) { string _pm = (App.Language == 0) ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"; Work_Hub.Tools.msgs.Show(_pm); return; }
            // A blank title or no employee returns silently and leaves the form open.
            if (string.IsNullOrWhiteSpace(txtFGoalTitle.Text)) return;
            if (string.IsNullOrEmpty(_empCode) || _empCode == "0") return;
            try
            {
                // Safe doubles quotes only for the SQL text; the sync payloads below use the plain
                // trimmed text.
                string gt = Safe(txtFGoalTitle.Text);
                string gd = Safe(txtFDescription.Text);
                string cat = (cmbFCategory.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Performance";
                string pri = (cmbFPriority.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Medium";
                string kpi = (cmbFKPI.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
                // A value that does not parse leaves targVal at 0. For example, "abc" is saved as
                // a target value of 0.
                decimal.TryParse(txtFTargetValue.Text, out decimal targVal);
                // Each date becomes a quoted yyyy-MM-dd literal, or the bare SQL keyword NULL when
                // no date is picked.
                string stDate = dpFStartDate.SelectedDate.HasValue ? $"'{dpFStartDate.SelectedDate.Value:yyyy-MM-dd}'" : "NULL";
                string tgDate = dpFTargetDate.SelectedDate.HasValue ? $"'{dpFTargetDate.SelectedDate.Value:yyyy-MM-dd}'" : "NULL";
                // The "0" tag of the "No KPI" item is stored as NULL, not as a KPI code.
                string kpiSql = kpi == "0" ? "NULL" : $"N'{Safe(kpi)}'";

                if (_isEditing)
                {
                    // The update leaves goal_status and progress_percent unchanged; only the
                    // card's quick controls change those.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE employee_goals SET
                            goal_title = N'{gt}', description = N'{gd}', category = N'{cat}',
                            priority = N'{pri}', start_date = {stDate}, target_date = {tgDate},
                            target_value = {targVal.ToString(CultureInfo.InvariantCulture)}, kpi_id = {kpiSql}
                        WHERE goal_code = N'{Safe(_editingGoalCode)}'");
                    // Looks up the Id for the sync record and sends the same anonymous object as
                    // both payloads.
                    if (_syncService != null) { int seId = DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM employee_goals WHERE goal_code = N'" + Safe(_editingGoalCode) + "'"); var seNd = new { goal_code = _editingGoalCode, employee_id = _empCode, goal_title = txtFGoalTitle.Text.Trim(), description = txtFDescription.Text.Trim(), category = cat, priority = pri, start_date = dpFStartDate.SelectedDate?.ToString("yyyy-MM-dd"), target_date = dpFTargetDate.SelectedDate?.ToString("yyyy-MM-dd"), target_value = targVal, kpi_id = kpi }; _syncService.TrackUpdate("employee_goals", seId, seNd, seNd); }
                }
                else
                {
                    // The first literal is not interpolated, so "@code" reaches
                    // GenerateSequentialCode as a placeholder, together with the "EG-" prefix and
                    // 4. The row starts as NotStarted with 0 progress and is_active 1; created_by
                    // and Iding both get App.UserCode.
                    string newCode = DatabaseHelper.GenerateSequentialCode("employee_goals", "goal_code", "EG-", 4,
                        @"
                        INSERT INTO employee_goals
                            (goal_code, employee_id, goal_title, description, category, priority,
                             goal_status, start_date, target_date, progress_percent, target_value,
                             kpi_id, is_active, company_id, created_by, Iding, pc_nm)
                        VALUES
                            (@code, N'" + Safe(_empCode) + $@"', N'{gt}', N'{gd}', N'{cat}', N'{pri}',
                             'NotStarted', {stDate}, {tgDate}, 0, {targVal.ToString(CultureInfo.InvariantCulture)},
                             {kpiSql}, 1, {App.CompanyId},
                             {App.UserCode}, {App.UserCode}, N'{Safe(Environment.MachineName)}')");
                    // The Id is looked up by the new code so TrackInsert receives the full
                    // inserted values.
                    if (_syncService != null) { int seId = DatabaseHelper.ExecuteScalar<int>("SELECT Id FROM employee_goals WHERE goal_code = N'" + newCode + "'"); var seNd = new { goal_code = newCode, employee_id = _empCode, goal_title = txtFGoalTitle.Text.Trim(), description = txtFDescription.Text.Trim(), category = cat, priority = pri, goal_status = "NotStarted", start_date = dpFStartDate.SelectedDate?.ToString("yyyy-MM-dd"), target_date = dpFTargetDate.SelectedDate?.ToString("yyyy-MM-dd"), progress_percent = 0, target_value = targVal, kpi_id = kpi }; _syncService.TrackInsert("employee_goals", seId, seNd); }
                }
                // The form closes only after a successful save; on an exception it stays open and
                // the message goes to the status bar.
                pnlGoalForm.Visibility = Visibility.Collapsed;
                LoadGoals();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnCancelForm_Click(object s, RoutedEventArgs e)
        {
            // Only hides the form. Field values stay until ClearGoalForm or an edit load replaces
            // them.
            pnlGoalForm.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Resets the form for a new goal: category at the first item, priority at index 1, no KPI,
        /// the start date set to today and no target date.
        /// </summary>
        private void ClearGoalForm()
        {
            txtFGoalTitle.Text = "";
            txtFDescription.Text = "";
            txtFTargetValue.Text = "";
            cmbFCategory.SelectedIndex = 0;
            cmbFPriority.SelectedIndex = 1;
            cmbFKPI.SelectedIndex = 0;
            dpFStartDate.SelectedDate = DateTime.Today;
            dpFTargetDate.SelectedDate = null;
        }

        /// <summary>
        /// Selects the first item whose Tag text equals tag. With no match it selects index 0, and
        /// an empty combo is left unchanged.
        /// </summary>
        private static void SetComboByTag(ComboBox cmb, string tag)
        {
            for (int k = 0; k < cmb.Items.Count; k++)
            {
                if ((cmb.Items[k] as ComboBoxItem)?.Tag?.ToString() == tag) { cmb.SelectedIndex = k; return; }
            }
            if (cmb.Items.Count > 0) cmb.SelectedIndex = 0;
        }

        // ================================================================
        // WINDOW CONTROLS
        // ================================================================
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window opens modally, owned by the window that hosts this control.
            var win = new Work_Hub.Windows.SingleEmployeeGoalsHelpWindow(_language) { Owner = Window.GetWindow(this) };
            win.ShowDialog();
        }

        /// <summary>
        /// Only collapses this control; nothing in this class makes it visible again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // If the hosting window is a desktop, it closes the page itself. Otherwise a
            // ContentControl parent has its content cleared.
            if (Window.GetWindow(this) is desktop main) { main.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        // ================================================================
        // HELPERS
        // ================================================================
        private string GetStatusLabel(string s) => s switch
        {
            "NotStarted" => _language == 0 ? "لم يبدأ" : "Not Started",
            "InProgress" => _language == 0 ? "قيد التنفيذ" : "In Progress",
            "OnTrack" => _language == 0 ? "على المسار" : "On Track",
            "AtRisk" => _language == 0 ? "في خطر" : "At Risk",
            "Completed" => _language == 0 ? "مكتمل" : "Completed",
            "Cancelled" => _language == 0 ? "ملغي" : "Cancelled",
            _ => s
        };

        /// <summary>
        /// Anything other than "High" or "Low" is labeled Medium.
        /// </summary>
        private string GetPriorityLabel(string p) => p switch
        {
            "High" => _language == 0 ? "عالية" : "High",
            "Low" => _language == 0 ? "منخفضة" : "Low",
            _ => _language == 0 ? "متوسطة" : "Medium"
        };

        /// <summary>
        /// Any category not listed, including "", is labeled Other.
        /// </summary>
        private string GetCategoryLabel(string c) => c switch
        {
            "Performance" => _language == 0 ? "📈 أداء" : "📈 Performance",
            "Development" => _language == 0 ? "🎓 تطوير" : "🎓 Development",
            "Project" => _language == 0 ? "📊 مشروع" : "📊 Project",
            "Behavioral" => _language == 0 ? "🤝 سلوكي" : "🤝 Behavioral",
            _ => _language == 0 ? "📋 أخرى" : "📋 Other"
        };

        /// <summary>
        /// Turns null into "", doubles every single quote so the text fits inside N'...' literals,
        /// then trims. For example, " O'Neil " becomes "O''Neil".
        /// </summary>
        private static string Safe(string? t) => (t ?? "").Replace("'", "''").Trim();
        /// <summary>
        /// Parses a hex color string and returns a new brush on every call.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// A failing toast is ignored, so the status text and indicator are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ================================================================
        // THEME
        // ================================================================
        public void ApplyTheme(bool isDarkMode)
        {
            // The new theme is stored for cards built later; cards already on screen keep their
            // colors until LoadGoals runs.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Replaces the brush resources by key, so elements that reference them dynamically
                // repaint with the new theme.
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
            }
            var bg = isDarkMode ? TB("#1E293B") : Brushes.White;
            cardStats.Background = bg;
            cardPopup.Background = bg;
            // Uses ?. so the call is skipped when the search control is null.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic switches the whole control to right-to-left; quick-update text boxes override
            // this on their own.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtAddGoalBtn.Text = ar ? "هدف جديد" : "New Goal";
            lblTotal.Text = ar ? "إجمالي" : "Total";
            lblCompleted.Text = ar ? "مكتمل" : "Completed";
            lblInProg.Text = ar ? "قيد التنفيذ" : "In Progress";
            lblAtRisk.Text = ar ? "في خطر" : "At Risk";
            lblAvg.Text = ar ? "متوسط الإنجاز" : "Avg Progress";
            txtNoGoals.Text = ar ? "اختر موظف لعرض أهدافه" : "Select employee to view goals";
            lblFGoalTitle.Text = ar ? "عنوان الهدف" : "Goal Title";
            lblFCategory.Text = ar ? "التصنيف" : "Category";
            lblFPriority.Text = ar ? "الأولوية" : "Priority";
            lblFStartDate.Text = ar ? "تاريخ البداية" : "Start Date";
            lblFTargetDate.Text = ar ? "تاريخ الاستهداف" : "Target Date";
            lblFKPI.Text = ar ? "مؤشر الأداء المرتبط" : "Linked KPI";
            lblFTarget.Text = ar ? "القيمة المستهدفة" : "Target Value";
            lblFDesc.Text = ar ? "الوصف" : "Description";
            txtBtnSave.Text = ar ? "حفظ" : "Save";
            txtBtnCancel.Text = ar ? "إلغاء" : "Cancel";
            // Only item text changes here; the Tag values that get saved stay the same in both
            // languages.
            fCatPerf.Content = ar ? "📈 أداء" : "📈 Performance";
            fCatDev.Content = ar ? "🎓 تطوير" : "🎓 Development";
            fCatProj.Content = ar ? "📊 مشروع" : "📊 Project";
            fCatBeh.Content = ar ? "🤝 سلوكي" : "🤝 Behavioral";
            fCatOther.Content = ar ? "📋 أخرى" : "📋 Other";
            fPriHigh.Content = ar ? "🔴 عالية" : "🔴 High";
            fPriMed.Content = ar ? "🟡 متوسطة" : "🟡 Medium";
            fPriLow.Content = ar ? "🟢 منخفضة" : "🟢 Low";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}

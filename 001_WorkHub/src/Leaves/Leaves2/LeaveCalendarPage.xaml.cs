/*
 * Shows a month grid of employee leave requests, with a side panel for one chosen day, a colour
 * legend, month totals and a printable list. Page_Loaded fills the employee and department filters
 * and reads active leave types into a map from code to name and colour. It then loads requests
 * that overlap a three-month window into _allLeaves and draws the grid and the legend. Every
 * filter change, month move, refresh or edit in the detail window repeats LoadData, then
 * RenderCalendar, then reopens the selected day, because cells and the day panel read only the
 * in-memory list. UI text and query name columns switch between Arabic (language 0) and English.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Controls;
using Work_Hub.Tools;

namespace Work_Hub.Leaves.Leaves2
{
    public partial class LeaveCalendarPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Language code read from App. A value of 0 selects Arabic text, right-to-left flow and
        /// the Arabic name columns in every query; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// Always the first day of the displayed month. Grid layout, the query window and the month
        /// totals are all counted from it.
        /// </summary>
        private DateTime _currentMonth;
        /// <summary>
        /// Day shown in the side panel, or null when none is chosen. ShowDayDetails sets it and the
        /// month buttons clear it.
        /// </summary>
        private DateTime? _selectedDate;
        /// <summary>
        /// Emp_code of the chosen employee. Empty means all employees, which is also the code
        /// carried by the first search entry.
        /// </summary>
        private string _empFilter = "";
        /// <summary>
        /// Set once in Page_Loaded and never cleared here. LoadFilters and the filter handlers skip
        /// their work while it is false, so they cannot query before the page has loaded.
        /// </summary>
        private bool Loading;

        /// <summary>
        /// Holds requests overlapping the month before through the month after the displayed one,
        /// ordered by start date. Cells, the day panel, month totals and printing all filter this
        /// list rather than querying again.
        /// </summary>
        private List<CalendarLeaveItem> _allLeaves = new();
        /// <summary>
        /// Maps a leave type code to its display name and colour. LoadLeaveTypes fills it; LoadData
        /// reads it for bar colours and BuildLegend reads it for swatches.
        /// </summary>
        private Dictionary<string, (string Name, string Color)> _leaveTypeMap = new();

        /// <summary>
        /// Fallback colours for leave types whose color_code is blank, picked by the type's row
        /// position modulo 10.
        /// </summary>
        private static readonly string[] _defaultColors = new[]
        {
            "#8B5CF6", "#3B82F6", "#22C55E", "#F59E0B", "#EF4444",
            "#EC4899", "#14B8A6", "#F97316", "#06B6D4", "#6366F1"
        };

        public LeaveCalendarPage()
        {
            // Language and theme are read before the permission check. If RequireAccess returns
            // false the constructor stops there, so no Loaded handlers are attached and nothing is
            // ever loaded.
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            if (!PermissionGate.RequireAccess(this, "leaves", true)) return;
            // Only the year and month of the current time are kept; the day is pinned to 1.
            _currentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

            // A failure creating the sync service is swallowed and leaves _syncService null. It
            // also stays null when no connection string is set.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Loading and drawing wait for Loaded so the named elements exist. A second handler
            // applies per-button permissions for the same "leaves" key.
            Loaded += Page_Loaded;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "leaves");
        }

        // ==================== Page Lifecycle ====================
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading must be true before LoadFilters runs, because it returns at once otherwise.
            // Leave types are read before LoadData because each request takes its bar colour from
            // _leaveTypeMap.
            Loading = true;
            LoadFilters();
            LoadLeaveTypes();
            LoadData();
            RenderCalendar();
            BuildLegend();
        }

        // ==================== Filters ====================
        private void LoadFilters()
        {
            if (!Loading) return;
            try
            {
                // The search control gets its language and theme before it is refilled. The first
                // item has an empty code, which searchEmployee_ItemSelected treats as no employee
                // filter.
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                searchEmployee.AddItem(_language == 0 ? "جميع الموظفين" : "All Employees", "");
                // Only the name column changes with language. It also orders the list, so names
                // sort in the shown language.
                string nCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var empDt = DatabaseHelper.ExecuteQuery($"SELECT emp_code, {nCol} as Name FROM employees WHERE is_active=1 ORDER BY {nCol}");
                foreach (DataRow row in empDt.Rows)
                    searchEmployee.AddItem(row["Name"]?.ToString() ?? "", row["emp_code"]?.ToString() ?? "");

                // The leading entry's empty Id stands for no department filter in LoadData.
                // Setting SelectedIndex to 0 picks that entry each time the list is rebuilt.
                var deptList = new ObservableCollection<object>();
                deptList.Add(new LookupOption { Id = "", Name = _language == 0 ? "جميع الأقسام" : "All Departments" });
                string dCol = _language == 0 ? "aname" : "ename";
                var deptDt = DatabaseHelper.ExecuteQuery($"SELECT code, {dCol} as Name FROM departments WHERE is_active=1 ORDER BY {dCol}");
                foreach (DataRow row in deptDt.Rows)
                    deptList.Add(new LookupOption { Id = row["code"]?.ToString() ?? "", Name = row["Name"]?.ToString() ?? "" });
                cmbDepartment.ItemsSource = deptList;
                cmbDepartment.SelectedIndex = 0;
            }
            catch { }
        }

        private void LoadLeaveTypes()
        {
            // Cleared first so a reload replaces the map rather than keeping types that were
            // removed.
            _leaveTypeMap.Clear();
            try
            {
                string nCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nCol} as Name, color_code FROM leave_types WHERE is_active=1 ORDER BY code");
                // idx counts every row, not only the colourless ones, so a fallback colour depends
                // on the type's position in code order. For example, the twelfth row with a blank
                // color_code gets index 11 % 10 = 1, the second colour.
                int idx = 0;
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["code"]?.ToString() ?? "";
                    string name = row["Name"]?.ToString() ?? "";
                    string color = row["color_code"]?.ToString() ?? "";
                    if (string.IsNullOrWhiteSpace(color)) color = _defaultColors[idx % _defaultColors.Length];
                    // Indexer assignment means a repeated code keeps the last row's name and
                    // colour instead of throwing.
                    _leaveTypeMap[code] = (name, color);
                    idx++;
                }
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds _allLeaves from the database using the current month, status, employee and
        /// department filters, then refreshes the month totals and the status line. It does not
        /// redraw the grid, so callers follow it with RenderCalendar.
        /// </summary>
        private void LoadData()
        {
            _allLeaves.Clear();
            try
            {
                // The window runs from the first of the previous month to the first of the month
                // after next. For a month M it covers the first of M-1 up to the first of M+2, so
                // leaves spilling into the neighbouring months are already in memory.
                var monthStart = _currentMonth.AddMonths(-1);
                var monthEnd = _currentMonth.AddMonths(2);
                string empC = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string deptC = _language == 0 ? "d.aname" : "d.ename";
                string ltC = _language == 0 ? "lt.aname" : "lt.ename";

                // Approved only is the default. Tag "All" adds pending requests, tag "Pending"
                // keeps pending alone, and any other tag or no selection stays on approved.
                string statusWhere = "AND lr.status='Approved'";
                if (cmbStatusFilter.SelectedItem is ComboBoxItem statusItem)
                {
                    string val = statusItem.Tag?.ToString() ?? "Approved";
                    if (val == "All") statusWhere = "AND lr.status IN ('Approved','Pending')";
                    else if (val == "Pending") statusWhere = "AND lr.status='Pending'";
                }

                string empWhere = "";
                string empCode = _empFilter ?? "";
                // Single quotes in the code are doubled inside the N'' literal. An empty filter
                // adds no condition.
                if (!string.IsNullOrEmpty(empCode)) empWhere = "AND lr.emp_id=N'" + empCode.Replace("'", "''") + "'";

                string deptWhere = "";
                string dept = cmbDepartment.SelectedValue?.ToString() ?? "";
                if (!string.IsNullOrEmpty(dept)) deptWhere = "AND e.dept_id=N'" + dept.Replace("'", "''") + "'";

                // Left joins keep a request even when its employee, department or type row is
                // missing, giving empty names. The date test keeps any request that overlaps the
                // window: one starting on or before its end and ending on or after its start.
                var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT lr.Id, lr.request_code, lr.emp_id, lr.leave_type_id,
                    lr.start_date, lr.end_date, lr.total_days, lr.status, lr.reason,
                    {empC} as emp_name, {deptC} as dept_name, {ltC} as lt_name
                FROM leave_requests lr
                LEFT JOIN employees e ON lr.emp_id = e.emp_code
                LEFT JOIN departments d ON e.dept_id = d.code
                LEFT JOIN leave_types lt ON lr.leave_type_id = lt.code
                WHERE 1=1 {statusWhere} {empWhere} {deptWhere}
                AND lr.start_date <= '{monthEnd:yyyy-MM-dd}' AND lr.end_date >= '{monthStart:yyyy-MM-dd}'
                ORDER BY lr.start_date");

                foreach (DataRow row in dt.Rows)
                {
                    string ltId = row["leave_type_id"]?.ToString() ?? "";
                    // An unknown type code falls back to an empty name and the same colour as the
                    // first default entry.
                    var lt = _leaveTypeMap.ContainsKey(ltId) ? _leaveTypeMap[ltId] : ("", "#8B5CF6");
                    // Convert.ToInt32 and Convert.ToDateTime throw on a database null. The catch
                    // below then keeps the rows already added and shows the error in the status
                    // line.
                    _allLeaves.Add(new CalendarLeaveItem
                    {
                        RequestId = Convert.ToInt32(row["Id"]),
                        RequestCode = row["request_code"]?.ToString() ?? "",
                        EmployeeId = row["emp_id"]?.ToString() ?? "",
                        EmployeeName = row["emp_name"]?.ToString() ?? "",
                        DepartmentName = row["dept_name"]?.ToString() ?? "",
                        LeaveTypeId = ltId,
                        LeaveTypeName = row["lt_name"]?.ToString() ?? "",
                        LeaveTypeColor = lt.Item2,
                        StartDate = Convert.ToDateTime(row["start_date"]),
                        EndDate = Convert.ToDateTime(row["end_date"]),
                        TotalDays = row["total_days"] != DBNull.Value ? Convert.ToDecimal(row["total_days"]) : 0,
                        Status = row["status"]?.ToString() ?? "",
                        Reason = row["reason"]?.ToString() ?? ""
                    });
                }

                // Month totals are refreshed here as well as in RenderCalendar, so they are
                // current even when the grid is not redrawn.
                UpdateMonthStats();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ==================== Calendar ====================
        private void RenderCalendar()
        {
            // Grid children are rebuilt from scratch on each call, which is also how the selection
            // highlight moves.
            calendarGrid.Children.Clear();
            // Arabic month names come from a fixed array indexed by Month - 1. English uses the
            // invariant culture so the name does not follow the machine locale.
            if (_language == 0)
            {
                string[] arMonths = { "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو", "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر" };
                txtCurrentMonth.Text = $"{arMonths[_currentMonth.Month - 1]} {_currentMonth.Year}";
            }
            else
                txtCurrentMonth.Text = _currentMonth.ToString("MMMM yyyy", CultureInfo.InvariantCulture);

            // DayOfWeek counts Sunday as 0, which equals the number of blank cells before day 1 in
            // a Sunday-first week.
            int firstDay = (int)_currentMonth.DayOfWeek;
            int daysInMonth = DateTime.DaysInMonth(_currentMonth.Year, _currentMonth.Month);

            // 42 cells make six rows of seven, enough for a 31-day month whose 1st is a Saturday
            // (6 blanks + 31 days = 37). Cell i shows day i - firstDay + 1. If the 1st is a
            // Wednesday, cells 0 to 2 get days -2 to 0 and stay blank, cell 3 is day 1, and in a
            // 31-day month cells 34 to 41 are blank.
            for (int i = 0; i < 42; i++)
            {
                int dayNum = i - firstDay + 1;
                bool isCurrentMonth = dayNum >= 1 && dayNum <= daysInMonth;
                // Cells outside the month get DateTime.MinValue, and CreateCalendarCell gives them
                // no leaves, no Tag and no click handler.
                DateTime cellDate = isCurrentMonth ? new DateTime(_currentMonth.Year, _currentMonth.Month, dayNum) : DateTime.MinValue;
                calendarGrid.Children.Add(CreateCalendarCell(dayNum, isCurrentMonth, cellDate));
            }

            UpdateMonthStats();
        }

        private Border CreateCalendarCell(int dayNum, bool isCur, DateTime cd)
        {
            // Friday and Saturday are styled as the weekend. Today and the selected day get their
            // own background or border, and only in-month cells qualify for either.
            bool isToday = isCur && cd.Date == DateTime.Today;
            bool isWeekend = isCur && (cd.DayOfWeek == DayOfWeek.Friday || cd.DayOfWeek == DayOfWeek.Saturday);
            bool isSel = isCur && _selectedDate.HasValue && cd.Date == _selectedDate.Value.Date;
            // Both ends are inclusive and compared at day precision, so a leave from the 3rd to
            // the 5th shows on the 3rd, 4th and 5th. Bars follow _allLeaves order, which is by
            // start date.
            var dayLeaves = isCur ? _allLeaves.Where(l => cd >= l.StartDate.Date && cd <= l.EndDate.Date).ToList() : new();

            var border = new Border
            {
                CornerRadius = new CornerRadius(8),
                Margin = new Thickness(3),
                Cursor = isCur ? Cursors.Hand : Cursors.Arrow,
                BorderThickness = isSel ? new Thickness(2.5) : new Thickness(1),
                BorderBrush = TB(isSel ? "#8B5CF6" : isCur ? "#E2E8F0" : "#F1F5F9"),
                Background = TB(!isCur ? "#FAFAFA" : isToday ? "#EEF2FF" : isWeekend ? "#FEF2F2" : "White"),
                Tag = isCur ? cd : (object)null
            };

            // Only in-month cells get the handler, and their Tag holds the date that
            // CalendarCell_Click reads.
            if (isCur) border.MouseLeftButtonDown += CalendarCell_Click;

            var stack = new StackPanel { Margin = new Thickness(5, 3, 5, 3) };
            stack.Children.Add(new TextBlock
            {
                Text = isCur ? dayNum.ToString() : "",
                FontSize = isToday ? 13 : 12,
                FontWeight = isToday ? FontWeights.Bold : FontWeights.Normal,
                Foreground = TB(!isCur ? "#CBD5E1" : isToday ? "#6366F1" : isWeekend ? "#EF4444" : "#1E293B"),
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 0, 1)
            });

            // At most three bars fit in a cell. With five leaves on a day, three bars are drawn
            // and the label below reads +2.
            int maxShow = Math.Min(dayLeaves.Count, 3);
            for (int i = 0; i < maxShow; i++)
            {
                var leave = dayLeaves[i];
                var bar = new Border
                {
                    Background = TB(leave.LeaveTypeColor),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(3, 1, 3, 1),
                    Margin = new Thickness(0, 1, 0, 0)
                };
                bar.Child = new TextBlock
                {
                    Text = TruncateName(leave.EmployeeName, 12),
                    FontSize = 9,
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Medium,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                stack.Children.Add(bar);
            }
            if (dayLeaves.Count > 3)
            {
                stack.Children.Add(new TextBlock
                {
                    Text = $"+{dayLeaves.Count - 3}",
                    FontSize = 9,
                    Foreground = TB("#8B5CF6"),
                    FontWeight = FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center
                });
            }

            border.Child = stack;
            return border;
        }

        /// <summary>
        /// Returns the first space-separated word, cut to max characters with two dots added when
        /// it is longer. A 15-letter first word becomes its first 12 letters plus "..". A name that
        /// begins with a space has an empty first word and returns "".
        /// </summary>
        private string TruncateName(string name, int max)
        {
            if (string.IsNullOrEmpty(name)) return "";
            string[] p = name.Split(' ');
            string first = p.Length > 0 ? p[0] : name;
            if (first.Length <= max) return first;
            return first.Substring(0, max) + "..";
        }

        private void BuildLegend()
        {
            // Adds one swatch per entry in _leaveTypeMap, followed by fixed Weekend and Today
            // swatches that match the cell styles in CreateCalendarCell. It reads the map as it
            // stands, so LoadLeaveTypes must run first.
            pnlLegend.Children.Clear();
            foreach (var kv in _leaveTypeMap)
            {
                var item = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 10, 4) };
                item.Children.Add(new Border
                {
                    Width = 11,
                    Height = 11,
                    CornerRadius = new CornerRadius(3),
                    Background = TB(kv.Value.Color),
                    Margin = new Thickness(0, 0, 4, 0),
                    VerticalAlignment = VerticalAlignment.Center
                });
                item.Children.Add(new TextBlock
                {
                    Text = kv.Value.Name,
                    FontSize = 10,
                    Foreground = TB("#475569"),
                    VerticalAlignment = VerticalAlignment.Center
                });
                pnlLegend.Children.Add(item);
            }

            var weekendItem = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 10, 4) };
            weekendItem.Children.Add(new Border
            {
                Width = 11,
                Height = 11,
                CornerRadius = new CornerRadius(3),
                Background = TB("#FEE2E2"),
                Margin = new Thickness(0, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            weekendItem.Children.Add(new TextBlock
            {
                Text = _language == 0 ? "عطلة" : "Weekend",
                FontSize = 10,
                Foreground = TB("#475569"),
                VerticalAlignment = VerticalAlignment.Center
            });
            pnlLegend.Children.Add(weekendItem);

            var todayItem = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            todayItem.Children.Add(new Border
            {
                Width = 11,
                Height = 11,
                CornerRadius = new CornerRadius(3),
                Background = TB("#EEF2FF"),
                BorderBrush = TB("#6366F1"),
                BorderThickness = new Thickness(1.5),
                Margin = new Thickness(0, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            todayItem.Children.Add(new TextBlock
            {
                Text = _language == 0 ? "اليوم" : "Today",
                FontSize = 10,
                Foreground = TB("#475569"),
                VerticalAlignment = VerticalAlignment.Center
            });
            pnlLegend.Children.Add(todayItem);
        }

        // ==================== Day Detail ====================
        private void ShowDayDetails(DateTime date)
        {
            // Records the selection, fills the side panel heading, counts and one card per leave
            // covering the date, then redraws the grid so the new selection border appears. Both
            // the empty and the non-empty paths end with RenderCalendar.
            _selectedDate = date;
            if (_language == 0)
            {
                // Weekday names are indexed by DayOfWeek, with Sunday as 0.
                string[] days = { "الأحد", "الإثنين", "الثلاثاء", "الأربعاء", "الخميس", "الجمعة", "السبت" };
                txtSelectedDate.Text = $"{days[(int)date.DayOfWeek]} - {date:yyyy/MM/dd}";
            }
            else
                txtSelectedDate.Text = date.ToString("dddd - yyyy/MM/dd", CultureInfo.InvariantCulture);

            var dayLeaves = _allLeaves.Where(l => date >= l.StartDate.Date && date <= l.EndDate.Date).ToList();
            // Leaves and employees are counted separately. One employee with two overlapping
            // requests on the day counts as 2 leaves and 1 employee.
            int empCount = dayLeaves.Select(l => l.EmployeeId).Distinct().Count();
            txtDayLeaveCount.Text = dayLeaves.Count.ToString();
            txtDayEmpCount.Text = empCount.ToString();

            bool isWeekend = date.DayOfWeek == DayOfWeek.Friday || date.DayOfWeek == DayOfWeek.Saturday;
            // On a Friday or Saturday the subtitle says weekend instead of the leave count, even
            // when leaves exist.
            txtSelectedDateSub.Text = isWeekend ? (_language == 0 ? "عطلة نهاية الأسبوع" : "Weekend") : (_language == 0 ? $"{dayLeaves.Count} إجازة" : $"{dayLeaves.Count} leave(s)");

            pnlDayLeaves.Children.Clear();
            if (dayLeaves.Count == 0)
            {
                pnlDayLeaves.Children.Add(new TextBlock
                {
                    Text = _language == 0 ? "لا توجد إجازات" : "No leaves",
                    FontSize = 12,
                    Foreground = TB("#94A3B8"),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 25, 0, 0)
                });
                RenderCalendar();
                return;
            }

            foreach (var leave in dayLeaves)
            {
                // The card keeps its CalendarLeaveItem in Tag for LeaveCard_Click, and its right
                // edge carries the leave type colour.
                var card = new Border
                {
                    Background = new SolidColorBrush(Colors.White),
                    CornerRadius = new CornerRadius(10),
                    Margin = new Thickness(0, 0, 0, 6),
                    Padding = new Thickness(10),
                    BorderThickness = new Thickness(0, 0, 3, 0),
                    BorderBrush = TB(leave.LeaveTypeColor),
                    Cursor = Cursors.Hand,
                    Tag = leave
                };
                card.Effect = new DropShadowEffect { ShadowDepth = 1, BlurRadius = 5, Opacity = 0.07 };
                card.MouseLeftButtonDown += LeaveCard_Click;

                var content = new StackPanel();
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var nameTxt = new TextBlock { Text = leave.EmployeeName, FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = TB("#1E293B") };
                Grid.SetColumn(nameTxt, 0);
                grid.Children.Add(nameTxt);

                var badge = new Border
                {
                    Background = TB(leave.LeaveTypeColor),
                    CornerRadius = new CornerRadius(5),
                    Padding = new Thickness(6, 1, 6, 1)
                };
                badge.Child = new TextBlock { Text = leave.LeaveTypeName, FontSize = 8, Foreground = Brushes.White, FontWeight = FontWeights.Medium };
                Grid.SetColumn(badge, 1);
                grid.Children.Add(badge);
                content.Children.Add(grid);

                content.Children.Add(new TextBlock { Text = leave.DepartmentName, FontSize = 9, Foreground = TB("#94A3B8"), Margin = new Thickness(0, 2, 0, 0) });

                var dateRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
                dateRow.Children.Add(new TextBlock { Text = $"\U0001F4C5 {leave.StartDate:MM/dd} → {leave.EndDate:MM/dd}", FontSize = 9, Foreground = TB("#64748B") });
                // The 0.# format drops a zero fraction, so 3 days shows as 3 and 2.5 days as 2.5.
                dateRow.Children.Add(new TextBlock { Text = $"  ({leave.TotalDays:0.#} {(_language == 0 ? "يوم" : "days")})", FontSize = 9, FontWeight = FontWeights.SemiBold, Foreground = TB("#6366F1") });
                content.Children.Add(dateRow);

                card.Child = content;
                pnlDayLeaves.Children.Add(card);
            }

            RenderCalendar();
        }

        private void CalendarCell_Click(object s, MouseButtonEventArgs e)
        {
            // Only in-month cells carry a DateTime Tag, so this check ignores every other sender.
            if (s is Border b && b.Tag is DateTime date) ShowDayDetails(date);
        }

        private void LeaveCard_Click(object s, MouseButtonEventArgs e)
        {
            // Copies the card's item into a LeaveRequestItem for the modal detail window. Data is
            // reloaded only when the dialog returns true and reports ActionTaken; the grid and the
            // selected day are then rebuilt from the new list.
            if (s is Border b && b.Tag is CalendarLeaveItem item)
            {
                var detail = new LeaveRequestItem
                {
                    RequestId = item.RequestId,
                    RequestCode = item.RequestCode,
                    EmployeeId = item.EmployeeId,
                    EmployeeName = item.EmployeeName,
                    DepartmentName = item.DepartmentName,
                    LeaveTypeId = item.LeaveTypeId,
                    LeaveTypeName = item.LeaveTypeName,
                    StartDate = item.StartDate,
                    EndDate = item.EndDate,
                    TotalDays = item.TotalDays,
                    Status = item.Status,
                    Reason = item.Reason
                };
                var window = new Windows.LeaveRequestDetailWindow(detail, _language);
                // The owner is set so the dialog stays over the hosting window.
                window.Owner = Window.GetWindow(this);
                if (window.ShowDialog() == true && window.ActionTaken)
                {
                    LoadData();
                    RenderCalendar();
                    if (_selectedDate.HasValue) ShowDayDetails(_selectedDate.Value);
                }
            }
        }

        // ==================== Filter / Search Events ====================
        private void CmbFilter_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Selection changes raised before Page_Loaded sets Loading are ignored.
            if (!Loading) return;
            // Reloads, then redraws, then rebuilds the open day panel so it reflects the new
            // filter values.
            LoadData(); RenderCalendar();
            if (_selectedDate.HasValue) ShowDayDetails(_selectedDate.Value);
        }

        private void EmployeeFilter_Click(object sender, MouseButtonEventArgs e)
        {
            // Opens the popup and the search list together. A selection or
            // searchEmployee_SearchClosed closes the popup again.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // An empty code is the All Employees entry, so the label returns to its default text
            // instead of showing a blank name.
            _empFilter = e.Code ?? "";
            txtEmployeeFilter.Text = string.IsNullOrEmpty(_empFilter)
                ? (_language == 0 ? "جميع الموظفين" : "All Employees")
                : e.Name;
            popupEmployee.IsOpen = false;
            // The label and popup update even before the page has loaded; only the reload waits
            // for Loading.
            if (!Loading) return;
            LoadData(); RenderCalendar();
            if (_selectedDate.HasValue) ShowDayDetails(_selectedDate.Value);
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        // ==================== Button Events ====================
        private void BtnPrevMonth_Click(object s, RoutedEventArgs e)
        {
            // Changing month drops the selected day and clears the side panel, since the old date
            // is not in the new grid.
            _currentMonth = _currentMonth.AddMonths(-1);
            _selectedDate = null;
            LoadData(); RenderCalendar(); ClearDayPanel();
        }

        private void BtnNextMonth_Click(object s, RoutedEventArgs e)
        {
            _currentMonth = _currentMonth.AddMonths(1);
            _selectedDate = null;
            LoadData(); RenderCalendar(); ClearDayPanel();
        }

        private void BtnToday_Click(object s, RoutedEventArgs e)
        {
            // Jumps to the current month and selects today without clearing the old selection
            // first. ShowDayDetails replaces it and redraws the grid again to show the highlight.
            _currentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            LoadData(); RenderCalendar();
            ShowDayDetails(DateTime.Today);
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e)
        {
            LoadData(); RenderCalendar();
            if (_selectedDate.HasValue) ShowDayDetails(_selectedDate.Value);
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // _allLeaves covers three months, so rows are filtered again to those overlapping
                // the displayed month, from its first day to its last.
                var ms = _currentMonth;
                var me = _currentMonth.AddMonths(1).AddDays(-1);
                var items = _allLeaves.Where(l => l.StartDate <= me && l.EndDate >= ms).ToList();
                // A month with no leaves reports no data and opens no preview.
                if (items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The report is described through App static fields: title, subheadings, column
                // headings, widths and row arrays are all reset or filled here before the preview
                // window is created.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text + " - " + txtCurrentMonth.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // hc is the first unused column. Columns 1 to 7 get headings and widths, while
                // columns 8 to 26 get width 0 and -10 in rep_cols_h.
                int hc = 8;
                App.rep_cols[1] = _language == 0 ? "الموظف" : "Employee";
                App.rep_cols[2] = _language == 0 ? "القسم" : "Dept";
                App.rep_cols[3] = _language == 0 ? "نوع الإجازة" : "Leave Type";
                App.rep_cols[4] = _language == 0 ? "من" : "From";
                App.rep_cols[5] = _language == 0 ? "إلى" : "To";
                App.rep_cols[6] = _language == 0 ? "الأيام" : "Days";
                App.rep_cols[7] = _language == 0 ? "الحالة" : "Status";
                App.rep_cols_w[1] = 5; App.rep_cols_w[2] = 3.5; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 2.5; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 2;
                for (int i = hc; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Row arrays get one slot more than the item count. Only the first items.Count
                // slots of data1 to data7 are filled; the other arrays are created empty.
                int rc = items.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc];
                App.data5 = new string[rc]; App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc];
                App.data9 = new string[rc]; App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc]; App.data16 = new string[rc];
                App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc];
                App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
                App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
                App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    App.data1[i] = item.EmployeeName; App.data2[i] = item.DepartmentName; App.data3[i] = item.LeaveTypeName;
                    App.data4[i] = item.StartDate.ToString("yyyy-MM-dd"); App.data5[i] = item.EndDate.ToString("yyyy-MM-dd");
                    App.data6[i] = item.TotalDays.ToString("0.#"); App.data7[i] = item.Status;
                }
                App.ReportName = App.rep_hed1;
                var win = new PrintPreviewWindow("Store_code", App.rep_hed1);
                win.ApplyTheme(_isDarkMode);
                // ShowDialog blocks until the preview closes, so the status message appears only
                // afterwards.
                win.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // Opens the help dialog modally with the page's current language and theme.
            var win = new Windows.LeaveCalendarHelpWindow(_language);
            win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        private void BtnMinimize_Click(object s, RoutedEventArgs e)
        {
            // Hides the page by collapsing it. Nothing is unloaded, so its state remains when it
            // is shown again.
            Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, the host closes the page. Otherwise the page detaches
            // itself by clearing its parent ContentControl, and nothing happens if neither
            // applies.
            if (Window.GetWindow(this) is desktop dt) { dt.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        // ==================== Helper ====================
        private void ClearDayPanel()
        {
            // Resets the side panel to its no-selection text and counts. Callers clear
            // _selectedDate themselves.
            txtSelectedDate.Text = _language == 0 ? "اختر يوماً" : "Select a day";
            txtSelectedDateSub.Text = "";
            txtDayLeaveCount.Text = "0";
            txtDayEmpCount.Text = "0";
            pnlDayLeaves.Children.Clear();
        }

        private void UpdateMonthStats()
        {
            // Counts requests overlapping the displayed month, the distinct employees among them
            // and the sum of their TotalDays. The sum uses each request's full total, so a 10-day
            // leave starting on the 28th of a 30-day month adds 10, even though only 3 of its days
            // fall in the month.
            var ms = _currentMonth;
            var me = _currentMonth.AddMonths(1).AddDays(-1);
            var items = _allLeaves.Where(l => l.StartDate <= me && l.EndDate >= ms).ToList();
            txtMonthTotal.Text = items.Count.ToString();
            txtMonthEmps.Text = items.Select(l => l.EmployeeId).Distinct().Count().ToString();
            txtMonthDays.Text = items.Sum(l => l.TotalDays).ToString("0.#");
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is swallowed so the status text and the indicator colour still
            // update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        private SolidColorBrush TB(string hex)
        {
            // Parses a hex colour string into a new brush on every call. A string ColorConverter
            // cannot parse throws, including colours taken from leave_types.color_code.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        // ==================== Theme & Language ====================
        public void ApplyTheme(bool isDarkMode)
        {
            // Only the page background and three resource brushes follow the theme. Calendar
            // cells, cards and legend swatches are built with fixed light colours.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
            }
            // The null-conditional call skips the search control if it is not available yet.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        private void ApplyLanguage()
        {
            // Language 0 flips the whole page right-to-left. Cells are still added Sunday first,
            // in the same order as the lblDay0 to lblDay6 headers.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 0)
            {
                txtPageTitle.Text = "تقويم الإجازات";
                txtPageSubtitle.Text = "عرض تقويمي لإجازات الموظفين";
                lblEmployee.Text = "الموظف:";
                // The employee label is reset only when no employee is chosen, so a selected name
                // survives a language pass.
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "جميع الموظفين";
                lblDepartment.Text = "القسم:";
                lblStatusFilter.Text = "الحالة:";
                itemApprovedOnly.Content = "معتمد فقط";
                itemAll.Content = "الكل";
                itemPendingOnly.Content = "معلق";
                txtTodayBtn.Text = "اليوم";
                txtRefreshBtn.Text = "تحديث";
                lblDay0.Text = "الأحد"; lblDay1.Text = "الإثنين"; lblDay2.Text = "الثلاثاء"; lblDay3.Text = "الأربعاء"; lblDay4.Text = "الخميس"; lblDay5.Text = "الجمعة"; lblDay6.Text = "السبت";
                txtSelectedDate.Text = "اختر يوماً";
                lblDayLeaveCount.Text = "إجازات";
                lblDayEmpCount.Text = "موظفين";
                lblLegend.Text = "دليل الألوان";
                lblMonthTotal.Text = "إجازات الشهر:";
                lblMonthEmps.Text = "موظفين:";
                lblMonthDays.Text = "أيام:";
                txtStatus.Text = "جاهز";
            }
            else
            {
                txtPageTitle.Text = "Leave Calendar";
                txtPageSubtitle.Text = "Calendar view of employee leaves";
                lblEmployee.Text = "Employee:";
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "All Employees";
                lblDepartment.Text = "Department:";
                lblStatusFilter.Text = "Status:";
                itemApprovedOnly.Content = "Approved Only";
                itemAll.Content = "All";
                itemPendingOnly.Content = "Pending";
                txtTodayBtn.Text = "Today";
                txtRefreshBtn.Text = "Refresh";
                lblDay0.Text = "Sun"; lblDay1.Text = "Mon"; lblDay2.Text = "Tue"; lblDay3.Text = "Wed"; lblDay4.Text = "Thu"; lblDay5.Text = "Fri"; lblDay6.Text = "Sat";
                txtSelectedDate.Text = "Select a day";
                lblDayLeaveCount.Text = "Leaves";
                lblDayEmpCount.Text = "Employees";
                lblLegend.Text = "Color Legend";
                lblMonthTotal.Text = "Month Leaves:";
                lblMonthEmps.Text = "Employees:";
                lblMonthDays.Text = "Days:";
                txtStatus.Text = "Ready";
            }
        }
    }
}

/*
 * Shows a borderless dialog that lists approved leave requests not yet matched by an approved or
 * paid settlement, and lets the user tick several of them to calculate at once. The constructor
 * builds the whole layout in code, and the Loaded event then calls LoadItems, which queries the
 * database into _all. ApplyFilter copies the rows that match the search box into _view, which is
 * the list bound to the grid. Row clicks and the select-all box change the Selected flag on items
 * shared by both lists. The OK button gathers every flagged item from _all into Selected and
 * closes the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;

namespace Work_Hub.Payroll.Payroll3
{
    /// <summary>اختيار عدة إجازات سنوية دفعة واحدة من قائمة الإجازات المعتمدة لحسابها.</summary>
    public class LeaveBulkPickWindow : Window
    {
        /// <summary>
        /// One leave request row. It has plain auto-properties with no change notification, so
        /// every change to Selected must be followed by _grid.Items.Refresh() before the check
        /// column shows it.
        /// </summary>
        public sealed class PickItem
        {
            public bool Selected { get; set; }
            public string Code { get; set; } = "";
            public string EmpCode { get; set; } = "";
            public string EmpName { get; set; } = "";
            public string Dept { get; set; } = "";
            public string TypeName { get; set; } = "";
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            public decimal Days { get; set; }
            /// <summary>
            /// These are display strings for the grid columns, so the DateTime values stay
            /// available as Start and End for the caller.
            /// </summary>
            public string StartText => Start.ToString("dd/MM/yyyy");
            public string EndText => End.ToString("dd/MM/yyyy");
        }

        private readonly int _lang;
        /// <summary>
        /// SQL condition text that LoadItems inserts as-is into its WHERE clause, next to the
        /// approved-status and active-employee filters.
        /// </summary>
        private readonly string _annualCond;
        private readonly DatePicker _dpFrom, _dpTo;
        private readonly TextBox _txtSearch;
        private readonly CheckBox _chkAll;
        private readonly DataGrid _grid;
        private readonly TextBlock _txtCount;
        /// <summary>
        /// Holds every row from the last load and is replaced on each LoadItems call, so earlier
        /// ticks are dropped. _view only ever holds references to these same objects, which is why
        /// a tick made in the grid is seen through _all.
        /// </summary>
        private List<PickItem> _all;
        private readonly ObservableCollection<PickItem> _view = new ObservableCollection<PickItem>();

        /// <summary>
        /// This is set only when OK is pressed and holds the ticked items from _all, including any
        /// that the current search hides.
        /// </summary>
        public List<PickItem> Selected { get; private set; } = new List<PickItem>();

        /// <summary>
        /// Language 0 selects the Arabic texts, Arabic name columns and right-to-left layout. Any
        /// other value gives English.
        /// </summary>
        private bool Ar => _lang == 0;

        public LeaveBulkPickWindow(int language, bool isDarkMode, string annualCond)
        {
            _lang = language; _annualCond = annualCond;
            var bg = isDarkMode ? Br("#1E293B") : Brushes.White;
            var fg = isDarkMode ? Br("#F1F5F9") : Br("#1E293B");
            var fgMuted = isDarkMode ? Br("#94A3B8") : Br("#64748B");
            var border = isDarkMode ? Br("#334155") : Br("#CBD5E1");
            Width = 860; Height = 600; WindowStartupLocation = WindowStartupLocation.CenterOwner;
            WindowStyle = WindowStyle.None; AllowsTransparency = true; ResizeMode = ResizeMode.NoResize;
            Background = Brushes.Transparent; ShowInTaskbar = false;
            // Right-to-left also mirrors the DockPanel sides and the grid column order, so in
            // Arabic the count text sits on the right and the buttons on the left.
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            FontFamily = new FontFamily("Segoe UI");

            var root = new Border
            {
                Background = bg, CornerRadius = new CornerRadius(14), BorderBrush = border,
                BorderThickness = new Thickness(1), Padding = new Thickness(20, 18, 20, 18)
            };
            // Only a press whose source is a Border starts a window drag, so clicks on the grid or
            // the inputs keep their normal behavior. DragMove throws if the left button is no
            // longer down, and the empty catch absorbs that.
            root.MouseLeftButtonDown += (_, e) => { if (e.OriginalSource is Border) { try { DragMove(); } catch { } } };

            var grid = new Grid();
            // The five rows hold the header, filters, select-all, grid and footer. Only row 3 is
            // star-sized, so the grid takes whatever height the other four rows leave.
            for (int i = 0; i < 5; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = i == 3 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            root.Child = grid;

            // ── رأس ──
            var head = new TextBlock
            {
                Text = Ar ? "اختيار من الإجازات السنوية المعتمدة" : "Select from approved annual leaves",
                FontSize = 17, FontWeight = FontWeights.Bold, Foreground = fg
            };
            var subHead = new TextBlock
            {
                Text = Ar ? "الإجازات التى لم تُعتمد لها تسوية بعد. كل موظف يُحسب بتواريخ إجازته."
                          : "Leaves without an approved settlement yet. Each employee is calculated with their own leave dates.",
                FontSize = 12, Foreground = fgMuted, Margin = new Thickness(0, 4, 0, 12), TextWrapping = TextWrapping.Wrap
            };
            var headStack = new StackPanel();
            headStack.Children.Add(head); headStack.Children.Add(subHead);
            Grid.SetRow(headStack, 0); grid.Children.Add(headStack);

            // ── فلاتر ──
            var filters = new WrapPanel { Margin = new Thickness(0, 0, 0, 10) };
            filters.Children.Add(Lbl(Ar ? "بداية الإجازة من:" : "Leave start from:", fg));
            // The default range is 30 days back to 90 days ahead of today. LoadItems uses the same
            // values when a picker is cleared.
            _dpFrom = new DatePicker { Width = 130, SelectedDate = DateTime.Today.AddDays(-30), Margin = new Thickness(6, 0, 14, 0) };
            filters.Children.Add(_dpFrom);
            filters.Children.Add(Lbl(Ar ? "إلى:" : "To:", fg));
            _dpTo = new DatePicker { Width = 130, SelectedDate = DateTime.Today.AddDays(90), Margin = new Thickness(6, 0, 14, 0) };
            filters.Children.Add(_dpTo);
            filters.Children.Add(Lbl(Ar ? "بحث:" : "Search:", fg));
            _txtSearch = new TextBox { Width = 200, Height = 28, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 14, 0) };
            // The search runs only against the rows already in memory. Changing the dates has no
            // effect until Refresh is pressed.
            _txtSearch.TextChanged += (_, __) => ApplyFilter();
            filters.Children.Add(_txtSearch);
            var btnRefresh = Btn(Ar ? "تحديث" : "Refresh", "#0F766E");
            // This reruns the database query with the current dates and rebuilds _all, so every
            // tick made so far is lost.
            btnRefresh.Click += (_, __) => LoadItems();
            filters.Children.Add(btnRefresh);
            Grid.SetRow(filters, 1); grid.Children.Add(filters);

            // ── تحديد الكل ──
            _chkAll = new CheckBox
            {
                Content = new TextBlock { Text = Ar ? "اختيار الكل" : "Select all", Foreground = fg, FontSize = 12 },
                Margin = new Thickness(0, 0, 0, 6)
            };
            // This ticks or unticks only the rows in _view. Rows hidden by the search keep their
            // state, but they are still counted and returned on OK.
            _chkAll.Click += (_, __) =>
            {
                bool v = _chkAll.IsChecked ?? false;
                foreach (var x in _view) x.Selected = v;
                _grid.Items.Refresh(); UpdateCount();
            };
            Grid.SetRow(_chkAll, 2); grid.Children.Add(_chkAll);

            // ── شبكة الإجازات ──
            _grid = new DataGrid
            {
                AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false,
                HeadersVisibility = DataGridHeadersVisibility.Column, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                ItemsSource = _view, SelectionUnit = DataGridSelectionUnit.FullRow,
                Background = Brushes.Transparent, BorderBrush = border, RowHeight = 30, FontSize = 12
            };
            // The column is read-only because a tick is toggled by the row click handler below. An
            // editable checkbox would flip the value a second time.
            var chkCol = new DataGridCheckBoxColumn { Header = "✓", Binding = new System.Windows.Data.Binding(nameof(PickItem.Selected)), Width = 40, IsReadOnly = true };
            _grid.Columns.Add(chkCol);
            _grid.Columns.Add(Col(Ar ? "الموظف" : "Employee", nameof(PickItem.EmpName), 220));
            _grid.Columns.Add(Col(Ar ? "القسم" : "Department", nameof(PickItem.Dept), 140));
            _grid.Columns.Add(Col(Ar ? "النوع" : "Type", nameof(PickItem.TypeName), 120));
            _grid.Columns.Add(Col(Ar ? "من" : "From", nameof(PickItem.StartText), 95));
            _grid.Columns.Add(Col(Ar ? "إلى" : "To", nameof(PickItem.EndText), 95));
            _grid.Columns.Add(Col(Ar ? "الأيام" : "Days", nameof(PickItem.Days), 60));
            _grid.Columns.Add(Col(Ar ? "رقم الطلب" : "Request", nameof(PickItem.Code), 130));
            _grid.PreviewMouseLeftButtonUp += (_, e) =>
            {
                // ContainerFromElement walks up from the clicked element to its DataGridRow. A
                // click on a header or on empty space finds no row and is ignored.
                var row = ItemsControl.ContainerFromElement(_grid, e.OriginalSource as System.Windows.DependencyObject) as DataGridRow;
                if (row != null && row.Item is PickItem it) { it.Selected = !it.Selected; _grid.Items.Refresh(); UpdateCount(); }
            };
            Grid.SetRow(_grid, 3); grid.Children.Add(_grid);

            // ── تذييل ──
            var footer = new DockPanel { Margin = new Thickness(0, 12, 0, 0), LastChildFill = false };
            _txtCount = new TextBlock { Foreground = fgMuted, FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(_txtCount, Dock.Left);
            footer.Children.Add(_txtCount);
            var btnCancel = Btn(Ar ? "إلغاء" : "Cancel", "#64748B"); DockPanel.SetDock(btnCancel, Dock.Right);
            btnCancel.Click += (_, __) => { DialogResult = false; };
            var btnOk = Btn(Ar ? "✓ حساب المختار" : "✓ Calculate selected", "#16A34A"); DockPanel.SetDock(btnOk, Dock.Right);
            btnOk.Click += (_, __) =>
            {
                // This reads from _all, not from _view, so ticked rows that the search has
                // filtered out are included. Pressing OK with nothing ticked shows a warning in
                // the count text and leaves the dialog open.
                Selected = _all.Where(x => x.Selected).ToList();
                if (Selected.Count == 0) { _txtCount.Text = Ar ? "⚠ اختر إجازة واحدة على الأقل" : "⚠ Select at least one leave"; return; }
                DialogResult = true;
            };
            footer.Children.Add(btnCancel); footer.Children.Add(btnOk);
            Grid.SetRow(footer, 4); grid.Children.Add(footer);

            Content = root;
            // Setting DialogResult closes the window when it was opened with ShowDialog, so Escape
            // acts like Cancel.
            KeyDown += (_, e) => { if (e.Key == Key.Escape) DialogResult = false; };
            // The first load waits until the window is loaded, because LoadItems writes to
            // _txtCount and relies on the pickers, which exist only after the constructor has
            // finished.
            Loaded += (_, __) => LoadItems();
        }

        /// <summary>
        /// Rebuilds _all from the database for the chosen start-date range. It then clears the
        /// select-all box and reapplies the current search to refresh the grid and the count.
        /// </summary>
        private void LoadItems()
        {
            _all = new List<PickItem>();
            try
            {
                // Only the date part is used, because the query compares CAST(start_date AS DATE)
                // against these bounds and BETWEEN includes both ends.
                DateTime from = (_dpFrom.SelectedDate ?? DateTime.Today.AddDays(-30)).Date;
                DateTime to = (_dpTo.SelectedDate ?? DateTime.Today.AddDays(90)).Date;
                // NULLIF turns an empty name in the preferred language into NULL, so ISNULL falls
                // back to the other language. If both names are NULL, the query falls back further
                // to emp_id.
                string nameCol = Ar ? "ISNULL(NULLIF(e.full_name_ar, ''), e.full_name_en)" : "ISNULL(NULLIF(e.full_name_en, ''), e.full_name_ar)";
                string deptCol = Ar ? "d.aname" : "ISNULL(NULLIF(d.ename, ''), d.aname)";
                string typeCol = Ar ? "lt.aname" : "ISNULL(NULLIF(lt.ename, ''), lt.aname)";
                // days takes total_days unless it is NULL or zero, and otherwise counts both ends.
                // For example, a start on day 3 and an end on day 7 gives DATEDIFF 4 + 1 = 5. A
                // leave is left out when a non-deleted Approved or Paid settlement for the same
                // employee has a last working date one day before the leave start. For example, a
                // leave starting on day 10 is hidden by a settlement whose last working date is
                // day 9.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT lr.request_code, lr.emp_id, ISNULL({nameCol}, lr.emp_id) AS emp_name, ISNULL({deptCol}, '') AS dept,
                           ISNULL({typeCol}, '') AS tname, CAST(lr.start_date AS DATE) AS s, CAST(lr.end_date AS DATE) AS e,
                           ISNULL(NULLIF(lr.total_days, 0), DATEDIFF(day, lr.start_date, lr.end_date) + 1) AS days
                      FROM leave_requests lr
                      INNER JOIN leave_types lt ON lr.leave_type_id = lt.code
                      INNER JOIN employees e ON e.emp_code = lr.emp_id
                      LEFT JOIN departments d ON e.dept_id = d.code
                     WHERE lr.status = 'Approved' AND e.is_active = 1 AND {_annualCond}
                       AND lr.start_date IS NOT NULL AND lr.end_date IS NOT NULL
                       AND CAST(lr.start_date AS DATE) BETWEEN '{from:yyyy-MM-dd}' AND '{to:yyyy-MM-dd}'
                       AND NOT EXISTS (SELECT 1 FROM leave_settlements ls
                                        WHERE ls.emp_code = lr.emp_id AND ISNULL(ls.is_deleted, 0) = 0
                                          AND ls.status IN ('Approved', 'Paid')
                                          AND CAST(ls.last_working_date AS DATE) = DATEADD(day, -1, CAST(lr.start_date AS DATE)))
                     ORDER BY lr.start_date, emp_name");
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    // The query already excludes NULL start and end dates, and this check guards
                    // Convert.ToDateTime against DBNull as well.
                    if (r["s"] == DBNull.Value || r["e"] == DBNull.Value) continue;
                    _all.Add(new PickItem
                    {
                        Code = r["request_code"]?.ToString()?.Trim() ?? "",
                        EmpCode = r["emp_id"]?.ToString()?.Trim() ?? "",
                        EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                        Dept = r["dept"]?.ToString()?.Trim() ?? "",
                        TypeName = r["tname"]?.ToString()?.Trim() ?? "",
                        Start = Convert.ToDateTime(r["s"]), End = Convert.ToDateTime(r["e"]),
                        Days = r["days"] != DBNull.Value ? Convert.ToDecimal(r["days"]) : 0m
                    });
                }
            }
            catch (Exception ex) { _txtCount.Text = ex.Message; }
            // The checkbox is cleared because the new PickItem objects all start unticked.
            _chkAll.IsChecked = false;
            ApplyFilter();
        }

        /// <summary>
        /// Rebuilds _view from _all. A blank search shows every row, and otherwise a row matches if
        /// its employee name, employee code, department or request code contains the text, ignoring
        /// case. The leave type name is not searched.
        /// </summary>
        private void ApplyFilter()
        {
            string s = (_txtSearch.Text ?? "").Trim();
            _view.Clear();
            foreach (var x in _all)
            {
                if (s.Length == 0 || x.EmpName.Contains(s, StringComparison.OrdinalIgnoreCase)
                    || x.EmpCode.Contains(s, StringComparison.OrdinalIgnoreCase)
                    || x.Dept.Contains(s, StringComparison.OrdinalIgnoreCase)
                    || x.Code.Contains(s, StringComparison.OrdinalIgnoreCase))
                    _view.Add(x);
            }
            UpdateCount();
        }

        private void UpdateCount()
        {
            // The selected count is taken from _all, while the shown count is taken from _view.
            // With a search active, the selected count can therefore exceed the number of rows
            // shown.
            int sel = _all.Count(x => x.Selected);
            _txtCount.Text = Ar ? $"{_view.Count} إجازة معروضة · {sel} مختارة" : $"{_view.Count} leaves shown · {sel} selected";
        }

        private static DataGridTextColumn Col(string header, string path, double width) => new DataGridTextColumn
        { Header = header, Binding = new System.Windows.Data.Binding(path), Width = width, IsReadOnly = true };

        private static TextBlock Lbl(string text, Brush fg) => new TextBlock { Text = text, Foreground = fg, FontSize = 12, VerticalAlignment = VerticalAlignment.Center };

        private static Button Btn(string text, string hex) => new Button
        {
            Content = text, Background = Br(hex), Foreground = Brushes.White, BorderThickness = new Thickness(0),
            Padding = new Thickness(16, 7, 16, 7), Margin = new Thickness(6, 0, 0, 0), Cursor = Cursors.Hand, FontWeight = FontWeights.SemiBold
        };

        /// <summary>
        /// Parses a "#RRGGBB" string through BrushConverter, and the cast assumes a solid color
        /// string.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush Br(string hex) => (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(hex);
    }
}

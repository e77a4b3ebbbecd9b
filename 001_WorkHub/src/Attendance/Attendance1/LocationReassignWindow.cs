/*
 * Shows a modal picker listing candidate target locations for a location's data before that
 * location is deleted. The constructor builds the whole layout in code, sorts the targets once
 * into _all and writes a summary of the nonzero usage counts. ApplyFilter copies matching items
 * from _all into _view, which the DataGrid displays. Accept stores the selected item in
 * TargetCode, TargetName and TargetSameProject and closes the dialog with true. Cancel or Escape
 * close it with false and leave TargetCode at 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>
    /// نافذة اختيار الموقع الذى تُنقل إليه بيانات الموقع المحذوف.
    /// </summary>
    public class LocationReassignWindow : Window
    {
        /// <summary>
        /// One candidate location. SameProject decides whether it is listed in the first group.
        /// </summary>
        public sealed class Item
        {
            public int Code { get; set; }
            public string Name { get; set; } = "";
            public string Project { get; set; } = "";
            public bool SameProject { get; set; }
        }

        /// <summary>كود الموقع المختار (0 إن لم يُختر).</summary>
        public int TargetCode { get; private set; }
        /// <summary>
        /// Set together with TargetCode and TargetSameProject, only in Accept, so these values mean
        /// something only after the dialog returned true.
        /// </summary>
        public string TargetName { get; private set; } = "";
        public bool TargetSameProject { get; private set; }

        /// <summary>
        /// _all keeps the full sorted list and is not changed after the constructor. _view is the
        /// filtered copy bound to the grid; because it is observable, each Clear and Add refreshes
        /// the grid.
        /// </summary>
        private readonly List<Item> _all;
        private readonly ObservableCollection<Item> _view = new ObservableCollection<Item>();
        private readonly DataGrid _grid;
        private readonly TextBox _txtSearch;
        private readonly Button _btnOk;

        public LocationReassignWindow(int language, string sourceName, LocationReassign.Counts usage,
            IEnumerable<Item> targets)
        {
            // Language 0 selects Arabic text and right-to-left layout; any other value gives
            // English.
            bool ar = language == 0;
            // مواقع المشروع الحالى أولاً ثم الباقى، كل مجموعة بترتيب الاسم.
            _all = targets.OrderByDescending(x => x.SameProject).ThenBy(x => x.Name).ToList();

            Width = 620; Height = 560;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            FontFamily = new FontFamily("Segoe UI");
            Title = ar ? "نقل بيانات الموقع قبل حذفه" : "Move location data before deleting";

            var root = new Grid { Margin = new Thickness(16) };
            // Five rows: header, note, search box, grid and buttons. Only row 3 is star-sized, so
            // the grid takes all the height the other rows leave.
            for (int i = 0; i < 5; i++)
                root.RowDefinitions.Add(new RowDefinition { Height = i == 3 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });

            // Only nonzero counts get a line, and if all are zero the header lists nothing under
            // its first line. N0 adds the current culture's group separators, e.g. 1234 shows as
            // 1,234 under en-US.
            var uses = new List<string>();
            if (usage.Employees > 0) uses.Add(ar ? $"• الموظفون المرتبطون بالموقع: {usage.Employees:N0}" : $"• Employees assigned to the location: {usage.Employees:N0}");
            if (usage.Attendance > 0) uses.Add(ar ? $"• سجلات الحضور: {usage.Attendance:N0}" : $"• Attendance records: {usage.Attendance:N0}");
            if (usage.Sites > 0)      uses.Add(ar ? $"• مواقع بصمة الموظفين: {usage.Sites:N0}" : $"• Employee punch sites: {usage.Sites:N0}");
            if (usage.Devices > 0)    uses.Add(ar ? $"• أجهزة البصمة: {usage.Devices:N0}" : $"• Attendance devices: {usage.Devices:N0}");
            if (usage.Other > 0)      uses.Add(ar ? $"• سجلات أخرى (النطاق الجغرافى وتسليم الرواتب): {usage.Other:N0}" : $"• Other records (geofence, payroll handoff): {usage.Other:N0}");

            var head = new TextBlock
            {
                Text = (ar ? $"الموقع «{sourceName}» مستخدم فى:\n" : $"Location \"{sourceName}\" is used in:\n")
                     + string.Join("\n", uses)
                     + (ar ? "\n\nاختر الموقع الذى تُنقل إليه هذه البيانات، ثم يُحذف الموقع."
                           : "\n\nChoose the location to move this data to; the location is then deleted."),
                TextWrapping = TextWrapping.Wrap, FontSize = 13, Margin = new Thickness(0, 0, 0, 10)
            };
            Grid.SetRow(head, 0);
            root.Children.Add(head);

            var note = new TextBlock
            {
                Text = ar ? "مواقع المشروع نفسه تظهر أولاً."
                          : "Locations of the same project are listed first.",
                FontSize = 12, Foreground = Brushes.DimGray, Margin = new Thickness(0, 0, 0, 6)
            };
            Grid.SetRow(note, 1);
            root.Children.Add(note);

            _txtSearch = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 8),
                ToolTip = ar ? "بحث بالاسم أو الكود أو المشروع" : "Search by name, code or project" };
            _txtSearch.TextChanged += (_, _) => ApplyFilter();
            Grid.SetRow(_txtSearch, 2);
            root.Children.Add(_txtSearch);

            _grid = new DataGrid
            {
                AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false,
                IsReadOnly = true, HeadersVisibility = DataGridHeadersVisibility.Column, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                ItemsSource = _view, RowHeight = 28, FontSize = 12, SelectionMode = DataGridSelectionMode.Single,
                SelectionUnit = DataGridSelectionUnit.FullRow
            };
            // الهيدر يبقى ظاهراً والخلفيات تُثبَّت: بدون هذا السياق يلتقط مظهر
            // الثيم الداكن وتظهر العناوين والخلفيات سوداء على خلفيات داكنة.
            System.Windows.Media.Brush headerBg = System.Windows.SystemColors.ControlLightBrush;
            System.Windows.Media.Brush rowBg = System.Windows.Media.Brushes.White;
            System.Windows.Media.Brush fg = System.Windows.Media.Brushes.Black;
            System.Windows.Media.Brush altBg = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(0xFF, 0xFF, 0xFF));
            System.Windows.Media.Brush hover = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(0xDB, 0xEA, 0xFE));
            System.Windows.Media.Brush sel = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(0xBF, 0xDB, 0xFE));
            // Overriding the system highlight keys in the grid's own resources sets the selection
            // colours for this grid only. The inactive key keeps a light gray selection when the
            // grid loses focus.
            _grid.Resources.Add(System.Windows.SystemColors.HighlightBrushKey, sel);
            _grid.Resources.Add(System.Windows.SystemColors.HighlightTextBrushKey, System.Windows.Media.Brushes.Black);
            _grid.Resources.Add(System.Windows.SystemColors.InactiveSelectionHighlightBrushKey, System.Windows.Media.Brushes.LightGray);
            _grid.Background = rowBg;
            _grid.RowBackground = rowBg;
            _grid.AlternatingRowBackground = altBg;
            _grid.Foreground = fg;
            _grid.ColumnHeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                Setters =
                {
                    new Setter(DataGridColumnHeader.BackgroundProperty, headerBg),
                    new Setter(DataGridColumnHeader.ForegroundProperty, fg),
                    new Setter(DataGridColumnHeader.FontWeightProperty, FontWeights.SemiBold),
                    new Setter(DataGridColumnHeader.HorizontalContentAlignmentProperty,
                        ar ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left),
                    new Setter(DataGridColumnHeader.BorderBrushProperty, headerBg),
                    new Setter(DataGridColumnHeader.BorderThicknessProperty, new Thickness(0, 0, 1, 1)),
                    new Setter(DataGridColumnHeader.PaddingProperty, new Thickness(6, 5, 6, 5))
                }
            };
            // The cell style fixes the background and foreground, which would otherwise hide the
            // selection. The IsSelected trigger restores the selection brush, because an active
            // trigger takes precedence over the style's setters.
            var cellStyle = new Style(typeof(DataGridCell));
            cellStyle.Setters.Add(new Setter(Control.BackgroundProperty, rowBg));
            cellStyle.Setters.Add(new Setter(Control.ForegroundProperty, fg));
            cellStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(6, 2, 6, 2)));
            var selTrig = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            selTrig.Setters.Add(new Setter(DataGridCell.BackgroundProperty, sel));
            selTrig.Setters.Add(new Setter(DataGridCell.ForegroundProperty, System.Windows.Media.Brushes.Black));
            cellStyle.Triggers.Add(selTrig);
            _grid.CellStyle = cellStyle;
            _grid.Columns.Add(new DataGridTextColumn { Header = ar ? "الكود" : "Code", Binding = new System.Windows.Data.Binding("Code"), Width = 70 });
            _grid.Columns.Add(new DataGridTextColumn { Header = ar ? "الموقع" : "Location", Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _grid.Columns.Add(new DataGridTextColumn { Header = ar ? "المشروع" : "Project", Binding = new System.Windows.Data.Binding("Project"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            // The handler reads _btnOk when it fires, and the button is created further down
            // before any rows exist. Clearing _view in ApplyFilter drops the selection and so
            // disables the button again.
            _grid.SelectionChanged += (_, _) => _btnOk.IsEnabled = _grid.SelectedItem is Item;
            // Double-clicking when no row is selected does nothing.
            _grid.MouseDoubleClick += (_, _) => { if (_grid.SelectedItem is Item) Accept(); };
            Grid.SetRow(_grid, 3);
            root.Children.Add(_grid);

            // LastChildFill is false, so the last button keeps its own size. Both buttons dock
            // right, so Cancel sits at the outer edge with the OK button beside it, mirrored in
            // right-to-left layout.
            var bar = new DockPanel { Margin = new Thickness(0, 10, 0, 0), LastChildFill = false };
            var btnCancel = new Button { Content = ar ? "إلغاء" : "Cancel", Padding = new Thickness(16, 6, 16, 6), Margin = new Thickness(6, 0, 0, 0) };
            // Setting DialogResult closes a window shown with ShowDialog.
            btnCancel.Click += (_, _) => { DialogResult = false; };
            _btnOk = new Button { Content = ar ? "نقل ثم حذف الموقع" : "Move, then delete",
                Padding = new Thickness(16, 6, 16, 6), Margin = new Thickness(6, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(0xDC, 0x26, 0x26)), Foreground = Brushes.White, IsEnabled = false };
            _btnOk.Click += (_, _) => Accept();
            foreach (var b in new[] { btnCancel, _btnOk }) { DockPanel.SetDock(b, Dock.Right); bar.Children.Add(b); }
            Grid.SetRow(bar, 4);
            root.Children.Add(bar);

            Content = root;
            KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Escape) DialogResult = false; };
            // Fills the grid with all targets at start, since TextChanged does not fire until the
            // text changes.
            ApplyFilter();
            Loaded += (_, _) => _txtSearch.Focus();
        }

        private void Accept()
        {
            // The target properties are filled before DialogResult is set, so the caller can read
            // them as soon as ShowDialog returns true.
            if (_grid.SelectedItem is not Item sel) return;
            TargetCode = sel.Code;
            TargetName = sel.Name;
            TargetSameProject = sel.SameProject;
            DialogResult = true;
        }

        private void ApplyFilter()
        {
            // A blank filter shows every item. Otherwise the name and project match
            // case-insensitively and the code matches as a substring of its digits, so "12"
            // matches 12, 112 and 1203. Items keep the order of _all.
            string filter = (_txtSearch.Text ?? "").Trim();
            _view.Clear();
            foreach (var x in _all)
            {
                if (filter.Length > 0
                    && !x.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)
                    && !x.Project.Contains(filter, StringComparison.OrdinalIgnoreCase)
                    && !x.Code.ToString().Contains(filter)) continue;
                _view.Add(x);
            }
        }
    }
}

/*
 * Shows a modal, searchable checklist of employees and returns the checked employee codes as a
 * comma-joined string in Codes. The constructor builds each Item into _all. The search box only
 * rebuilds _view, the subset the grid shows, so checks on hidden rows survive filtering. Row
 * clicks, Clear all and Save act on the shared Item objects, then refresh the grid and the count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Work_Hub.Organization;

/// <summary>
/// Picks the extra approvers for one workflow step (multi-select).
/// The employees already listed in the given CSV start out checked.
/// </summary>
public class ApproverPickWindow : Window
{
    /// <summary>
    /// One employee row. It raises no change notifications, so each edit to Selected is followed by
    /// _grid.Items.Refresh() to redraw the check.
    /// </summary>
    public sealed class Item { public bool Selected { get; set; } public string Code { get; set; } = ""; public string Name { get; set; } = ""; }

    private readonly List<Item> _all;
    /// <summary>
    /// The filtered subset of _all, holding the same Item instances in the same order.
    /// </summary>
    private readonly ObservableCollection<Item> _view = new();
    private readonly DataGrid _grid;
    private readonly TextBox _txtSearch;
    private readonly TextBlock _txtCount;
    private readonly bool _ar;
    public string Codes { get; private set; } = "";

    public ApproverPickWindow(int language, IEnumerable<KeyValuePair<string, string>> employees, string currentCsv)
    {
        // Language 0 selects the Arabic texts and right-to-left layout; any other value selects
        // English.
        _ar = language == 0;
        // Existing codes may be split by commas or semicolons and are matched ignoring case, so
        // "E1; e2" checks employees E1 and E2.
        var cur = (currentCsv ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Already-checked employees sort to the top, then everyone is ordered by name.
        _all = employees.Select(kv => new Item { Code = kv.Key, Name = kv.Value, Selected = cur.Contains(kv.Key) })
            .OrderByDescending(x => x.Selected).ThenBy(x => x.Name).ToList();

        Width = 560; Height = 560; WindowStartupLocation = WindowStartupLocation.CenterOwner; ResizeMode = ResizeMode.NoResize; ShowInTaskbar = false;
        FlowDirection = _ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        FontFamily = new FontFamily("Segoe UI"); Title = _ar ? "موافقون آخرون للخطوة" : "Other approvers for the step";

        var root = new Grid { Margin = new Thickness(16) };
        for (int i = 0; i < 4; i++) root.RowDefinitions.Add(new RowDefinition { Height = i == 2 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });

        root.Children.Add(new TextBlock { Text = _ar ? "أى واحد من المختارين — مع الموافِق الأساسى — يكفى لاعتماد الخطوة." : "Any one of the selected employees — together with the main approver — is enough to approve the step.", TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = Brushes.DimGray, Margin = new Thickness(0, 0, 0, 10) });

        _txtSearch = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 8), ToolTip = _ar ? "بحث بالاسم أو الكود" : "Search by name or code" };
        _txtSearch.TextChanged += (_, _) => ApplyFilter();
        Grid.SetRow(_txtSearch, 1); root.Children.Add(_txtSearch);

        _grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, HeadersVisibility = DataGridHeadersVisibility.Column, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal, ItemsSource = _view, RowHeight = 28, FontSize = 12, SelectionUnit = DataGridSelectionUnit.FullRow };
        // The column is read-only so the checkbox doesn't take the click itself; the row handler
        // below does the toggling.
        _grid.Columns.Add(new DataGridCheckBoxColumn { Header = "✓", Binding = new Binding("Selected"), Width = 40, IsReadOnly = true });
        _grid.Columns.Add(new DataGridTextColumn { Header = _ar ? "الموظف" : "Employee", Binding = new Binding("Name"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), IsReadOnly = true });
        // a click anywhere on the row toggles the check
        _grid.PreviewMouseLeftButtonUp += (_, e) =>
        {
            // Clicks that land outside a row, such as on a header, find no DataGridRow and change
            // nothing.
            if (ItemsControl.ContainerFromElement(_grid, e.OriginalSource as System.Windows.DependencyObject) is DataGridRow row && row.Item is Item it) { it.Selected = !it.Selected; _grid.Items.Refresh(); UpdateCount(); }
        };
        Grid.SetRow(_grid, 2); root.Children.Add(_grid);

        var actions = new DockPanel { Margin = new Thickness(0, 10, 0, 0), LastChildFill = false };
        _txtCount = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Foreground = Brushes.DimGray }; DockPanel.SetDock(_txtCount, Dock.Left); actions.Children.Add(_txtCount);
        foreach (var b in new[] {
            new Button { Content = _ar ? "إلغاء" : "Cancel", Padding = new Thickness(16,6,16,6), Margin = new Thickness(6,0,0,0) },
            new Button { Content = _ar ? "مسح الكل" : "Clear all", Padding = new Thickness(16,6,16,6), Margin = new Thickness(6,0,0,0) },
            new Button { Content = _ar ? "✓ حفظ" : "✓ Save", Padding = new Thickness(16,6,16,6), Margin = new Thickness(6,0,0,0), Background = new SolidColorBrush(Color.FromRgb(22,163,74)), Foreground = Brushes.White } })
        {
            DockPanel.SetDock(b, Dock.Right); actions.Children.Add(b);
        }
        ((Button)actions.Children[1]).Click += (_, _) => { DialogResult = false; };
        ((Button)actions.Children[2]).Click += (_, _) => { foreach (var x in _all) x.Selected = false; _grid.Items.Refresh(); UpdateCount(); };
        ((Button)actions.Children[3]).Click += (_, _) => { Codes = string.Join(",", _all.Where(x => x.Selected).Select(x => x.Code)); DialogResult = true; };
        Grid.SetRow(actions, 3); root.Children.Add(actions);

        Content = root;
        // Setting DialogResult closes the window, and it requires the window to have been opened
        // with ShowDialog.
        KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Escape) DialogResult = false; };
        // This runs last because UpdateCount needs _txtCount, and this first call fills the grid.
        ApplyFilter();
    }

    private void ApplyFilter()
    {
        // A blank query shows everyone; otherwise the name or code must contain it, ignoring case.
        var q = (_txtSearch.Text ?? "").Trim();
        _view.Clear();
        foreach (var x in _all)
            if (q.Length == 0 || x.Name.Contains(q, StringComparison.OrdinalIgnoreCase) || x.Code.Contains(q, StringComparison.OrdinalIgnoreCase)) _view.Add(x);
        UpdateCount();
    }

    /// <summary>
    /// Counts checked employees across _all, not just the visible rows.
    /// </summary>
    private void UpdateCount() => _txtCount.Text = _ar ? $"{_all.Count(x => x.Selected)} مختار" : $"{_all.Count(x => x.Selected)} selected";
}

/*
 * Shows the users and whether each holds an AI seat, and lets a permitted user assign or remove
 * the seat for the selected row. The constructor builds nothing and loads nothing unless the
 * add-on is active and screen access is granted. LoadAsync reads the seat limit and the user list,
 * keeps the list in _users and fills the grid from a DataTable. Each row carries a hidden _code
 * key. Toggle matches the selected row to _users by that key, then removes the seat (after
 * confirmation) or assigns one, and reloads on success.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.AI;

/// <summary>AI add-on ▸ منح المقاعد. شاشة مقعد (toggle) وليست مخزوناً — الزر يمنح إن رآها غير معيّنة ويسحب إن كانت معيّنة.</summary>
public class AiSeatsPage : UserControl, IThemeable
{
    internal const string Module = "ai";
    private const string Form = "AiSeatsForm";
    private readonly int _language;
    private bool Ar => _language == 0;
    private readonly Grid _root;
    private readonly DataGrid _dg;
    /// <summary>
    /// Snapshot from the last successful load. Toggle reads a user's seat state from it, so it must
    /// stay in step with the grid; LoadAsync sets both together.
    /// </summary>
    private List<AiSeat.UserRow> _users = [];
    private readonly TextBlock _lbl;
    private readonly TextBlock _head;

    public AiSeatsPage()
    {
        _language = App.Language;
        FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        _root = new Grid();
        _dg = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single,
            SelectionUnit = DataGridSelectionUnit.FullRow, HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 30, FontSize = 12.5,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal };
        // Hides any column whose name starts with an underscore, so "_code" stays in each row as a
        // lookup key without being shown.
        _dg.AutoGeneratingColumn += (s, e) => { if (e.PropertyName.StartsWith("_")) e.Cancel = true; };
        // CanEdit is checked at click time, so double-click does nothing for read-only users.
        _dg.MouseDoubleClick += async (s, e) => { if (CanEdit) await Toggle(); };
        _lbl = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
        _head = new TextBlock { FontSize = 14, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap };
        // Returns before Build and before the Loaded handler is attached, so this page never loads
        // data.
        if (!AddonGate.IsActive(Module)) { Content = new TextBlock { Text = AiSeat.NoSeatText(Ar), Margin = new Thickness(30), FontSize = 15, TextWrapping = TextWrapping.Wrap }; return; }
        // On denial, the page is not built and no data is loaded.
        if (!PermissionGate.RequireAccess(this, Module, Form)) return;
        Build(); ApplyTheme(App.IsDarkMode);
        Loaded += async (s, e) => await LoadAsync();
    }

    /// <summary>
    /// Re-evaluated on every read rather than cached.
    /// </summary>
    private bool CanEdit => PermissionGate.CanEditScreen(Module, Form);

    private static Button Btn(string text, string color, RoutedEventHandler click)
    {
        var b = new Button { Content = text, Height = 32, MinWidth = 90, Margin = new Thickness(3, 2, 3, 2), Padding = new Thickness(10, 0, 10, 0), Foreground = Brushes.White,
            Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color)!, BorderThickness = new Thickness(0), FontWeight = FontWeights.SemiBold, Cursor = Cursors.Hand };
        b.Click += click; return b;
    }

    /// <summary>
    /// Success messages get a dot in green; failures get a warning sign in red.
    /// </summary>
    private static void Msg(TextBlock l, string m, bool ok) { l.Text = (ok ? "● " : "⚠ ") + m; l.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed; }

    private void Build()
    {
        var page = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15) };
        var stack = new DockPanel();
        var header = new DockPanel();
        // Closes the page only when the hosting window is a desktop; otherwise the click does
        // nothing.
        var back = Btn("✕", "#EF4444", (s, e) => { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); });
        back.MinWidth = 36; DockPanel.SetDock(back, Dock.Right); header.Children.Add(back);
        var help = ScreenHelp.HelpButton(this); DockPanel.SetDock(help, Dock.Right); header.Children.Add(help);
        header.Children.Add(new TextBlock { Text = Ar ? "🤖 مستخدمو الذكاء الاصطناعى" : "🤖 AI users", FontSize = 20, FontWeight = FontWeights.Bold,
            Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E293B")!, Margin = new Thickness(0, 0, 0, 8) });
        DockPanel.SetDock(header, Dock.Top); stack.Children.Add(header);
        DockPanel.SetDock(_head, Dock.Top); stack.Children.Add(_head);
        var tb = new WrapPanel();
        // The toggle button exists only if editing was allowed when the page was built.
        if (CanEdit) tb.Children.Add(Btn(Ar ? "✓ منح / سحب المقعد" : "✓ Assign / remove seat", "#2563EB", async (s, e) => await Toggle()));
        tb.Children.Add(Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", async (s, e) => await LoadAsync()));
        DockPanel.SetDock(tb, Dock.Top); stack.Children.Add(tb);
        DockPanel.SetDock(_lbl, Dock.Bottom); stack.Children.Add(_lbl);
        stack.Children.Add(_dg);
        page.Child = stack; _root.Children.Add(page); Content = _root;
    }

    private async Task LoadAsync()
    {
        var limit = await AiSeat.LimitAsync();
        var (ok, users, err) = await AiSeat.UsersAsync();
        // On failure, _users and the grid keep their previous contents.
        if (!ok) { Msg(_lbl, (Ar ? "تعذّر التحميل: " : "Could not load: ") + err, false); return; }
        _users = users;
        // With ten users of whom three hold a seat, used is 3 and the header shows "Assigned: 3".
        int used = users.Count(r => r.Seat);
        // A negative limit is shown as "?" rather than as a number.
        _head.Text = Ar
            ? $"المقاعد المشتراة: {(limit < 0 ? "؟" : limit.ToString())} · المستخدمة: {used} — يشمل المقعد المساعد الذكى وذكاء المشاريع ({1200:N0} ريال للمستخدم شهرياً، يُدفع سنوياً)."
            : $"Purchased seats: {(limit < 0 ? "?" : limit.ToString())} · Assigned: {used} — a seat covers the AI assistant and project intelligence (QAR {1200:N0} per user per month, billed annually).";
        var dt = new DataTable(); dt.Columns.Add("_code");
        foreach (var h in Ar ? new[] { "رقم المستخدم", "الاسم", "المقعد", "منذ", "بواسطة" } : new[] { "User", "Name", "Seat", "Since", "By" }) dt.Columns.Add(h);
        // Code is added twice, first into the hidden _code column and then into the visible user
        // column. Values must follow the column order added above.
        foreach (var u in users) dt.Rows.Add(u.Code, u.Code, u.Name, u.Seat ? "🤖 ✓" : "", u.AssignedAt, u.AssignedBy);
        _dg.ItemsSource = dt.DefaultView;
        Msg(_lbl, Ar ? "انقر مرتين على المستخدم لمنحه مقعداً أو سحبه منه." : "Double-click a user to assign or remove a seat.", true);
    }

    private async Task Toggle()
    {
        if (_dg.SelectedItem is not DataRowView v) { msgs.Show(Ar ? "اختر مستخدماً" : "Select a user"); return; }
        // If the selected code is no longer in the snapshot, the method returns silently.
        var u = _users.FirstOrDefault(x => x.Code == v["_code"]?.ToString());
        if (u == null) return;
        // The seat state comes from the loaded snapshot, not from a fresh read.
        if (u.Seat)
        {
            if (!msk_ask.Show(Ar ? $"سحب مقعد الذكاء الاصطناعى من «{u.Name}»؟" : $"Remove the AI seat from «{u.Name}»?")) return;
            var (ok, err) = await AiSeat.RemoveAsync(u);
            if (!ok) { msgs.Show(err); return; }
        }
        else
        {
            var (ok, err) = await AiSeat.AssignAsync(u, Ar);
            if (!ok) { msgs.Show(err); return; }
        }
        // Reached only after a successful assign or remove. A failure shows its error and skips
        // the reload.
        await LoadAsync();
    }

    /// <summary>
    /// Only the root background follows the theme; the inner page border stays white.
    /// </summary>
    public void ApplyTheme(bool isDarkMode) { _root.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9")!; }
}

/*
 * Builds a window that collects server URLs and runs schema migrations on the ticked ones. On
 * Loaded, LoadServersAsync fills the shared _servers collection with the company server, the
 * master base URL and the rows of the master servers table. Every URL passes through Norm and
 * AddServer, so duplicates collapse, and AddManual feeds the same path. RunAsync walks the
 * selected entries one at a time, hands each to SyncEngine.RunMigrationsOnServerAsync with Log as
 * its progress callback, and then prints a summary. The _running flag blocks a second run, the
 * Close button and window closing until the run ends.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Helpers;
using Work_Hub.Services;

namespace Work_Hub.Tools;

/// <summary>
/// أداة ترقية سيرفرات الشركات: عرض قائمة بالسيرفرات (الحالى + الماستر + أى عناوين
/// يكتبها المستخدم)، تحديد أيها يُحدَّث، وتشغيل migration موحّد على كلٍ منها
/// (SyncEngine.RunMigrationsOnServerAsync). آمن للتكرار — لا يحذف أى بيانات قائمة.
/// </summary>
public class PgMigrationWindow : Window
{
    /// <summary>
    /// One row of the server list. Only Selected raises PropertyChanged, so the Select all and
    /// Select none buttons update the bound checkboxes. Url and Label are set once when the row is
    /// created and are not observed.
    /// </summary>
    public class Srv : INotifyPropertyChanged
    {
        public string Url { get; set; } = "";
        public string Label { get; set; } = "";
        private bool _sel;
        public bool Selected { get => _sel; set { _sel = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected))); } }
        public event PropertyChangedEventHandler? PropertyChanged;
    }

    private readonly int _lang;
    /// <summary>
    /// Language index 0 selects the Arabic text and right-to-left layout; any other value gives
    /// English.
    /// </summary>
    private bool Ar => _lang == 0;

    /// <summary>
    /// _servers is the single source for both the checkbox list and RunAsync. Entries are only ever
    /// added while the window is open, never removed.
    /// </summary>
    private readonly ObservableCollection<Srv> _servers = new();
    private readonly ItemsControl _list = new();
    private readonly TextBox _txtUrl = new() { Width = 320, Margin = new Thickness(0, 0, 8, 0), VerticalContentAlignment = System.Windows.VerticalAlignment.Center, Height = 30 };
    private readonly CheckBox _chkMaster = new() { Margin = new Thickness(0, 8, 0, 0) };
    private readonly CheckBox _chkLegacy = new() { Margin = new Thickness(0, 6, 12, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center };
    private readonly TextBox _txtPgHost = new() { Width = 140, Height = 28, Text = "127.0.0.1", VerticalContentAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(6, 6, 0, 0) };
    private readonly TextBox _txtLog = new()
    {
        IsReadOnly = true, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true,
        FontFamily = new FontFamily("Consolas"), FontSize = 12,
        VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
        Margin = new Thickness(0, 10, 0, 0)
    };
    private readonly Button _btnRun;
    private bool _running;

    public PgMigrationWindow(int language)
    {
        _lang = language;
        Title = Ar ? $"🛠 Migration — rev {SyncEngine.SchemaRevision}" : $"🛠 Migration — rev {SyncEngine.SchemaRevision}";
        Width = 860; Height = 640;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        FlowDirection = Ar ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
        SetResourceReference(BackgroundProperty, "BackgroundBrush");

        var root = new Grid { Margin = new Thickness(16) };
        // Rows 0–4 size to their content (header, server list, add row, master option, legacy
        // row). Row 5 takes the remaining height for the log, and row 6 holds the buttons. The
        // Grid.SetRow calls below depend on this order.
        for (int i = 0; i < 5; i++) root.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });   // log
        root.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });   // buttons

        var header = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Text = Ar
                ? $"اختر السيرفرات التى تريد تحديث سكيمتها إلى الإصدار {SyncEngine.SchemaRevision}. الأوامر آمنة للتكرار (IF NOT EXISTS). المزامنة العادية تبقى على سيرفر الشركة."
                : $"Choose the servers to bring to schema revision {SyncEngine.SchemaRevision}. Commands are safe to repeat (IF NOT EXISTS). Normal sync stays on the company server."
        };
        header.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
        root.Children.Add(header);

        // قائمة السيرفرات مع صناديق تحديد
        _list.ItemsSource = _servers;
        var tmpl = new DataTemplate();
        var cbFactory = new FrameworkElementFactory(typeof(CheckBox));
        // TwoWay binding writes a user's click back into Srv.Selected, which is the value RunAsync
        // filters on.
        cbFactory.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding(nameof(Srv.Selected)) { Mode = System.Windows.Data.BindingMode.TwoWay });
        cbFactory.SetBinding(ContentProperty, new System.Windows.Data.Binding(nameof(Srv.Label)));
        cbFactory.SetValue(System.Windows.FrameworkElement.MarginProperty, new Thickness(0, 3, 0, 3));
        cbFactory.SetResourceReference(ForegroundProperty, "TextPrimaryBrush");
        tmpl.VisualTree = cbFactory;
        _list.ItemTemplate = tmpl;
        var listBox = new Border
        {
            BorderThickness = new Thickness(1), Padding = new Thickness(10), Margin = new Thickness(0, 10, 0, 0),
            CornerRadius = new System.Windows.CornerRadius(8),
            Child = new ScrollViewer { MaxHeight = 190, Content = _list }
        };
        listBox.SetResourceReference(Border.BorderBrushProperty, "BorderBrush");
        Grid.SetRow(listBox, 1);
        root.Children.Add(listBox);

        // إضافة يدوية + تحديد الكل/إلغاء
        var addRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
        addRow.Children.Add(_txtUrl);
        addRow.Children.Add(Btn(Ar ? "➕ إضافة سيرفر" : "➕ Add server", "#64748B", (_, _) => AddManual()));
        addRow.Children.Add(Btn(Ar ? "تحديد الكل" : "Select all", "#94A3B8", (_, _) => { foreach (var s in _servers) s.Selected = true; }));
        addRow.Children.Add(Btn(Ar ? "إلغاء التحديد" : "Select none", "#94A3B8", (_, _) => { foreach (var s in _servers) s.Selected = false; }));
        Grid.SetRow(addRow, 2);
        root.Children.Add(addRow);

        // خيارات
        _chkMaster.Content = Ar ? "تشغيل سكيمة الماستر أيضاً (جداول الاشتراك والإضافات — مرة واحدة)" : "Also run the master schema (subscription/add-on tables — once)";
        _chkMaster.SetResourceReference(ForegroundProperty, "TextPrimaryBrush");
        Grid.SetRow(_chkMaster, 3);
        root.Children.Add(_chkMaster);

        var legacyRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        _chkLegacy.Content = Ar ? "البوابة القديمة (سيرفر عميل بلا شركة المكتب) — عنوان قاعدة البيانات من السيرفر:" : "Legacy gateway (client server without the office company) — database host as seen by the server:";
        _chkLegacy.SetResourceReference(ForegroundProperty, "TextPrimaryBrush");
        legacyRow.Children.Add(_chkLegacy);
        legacyRow.Children.Add(_txtPgHost);
        Grid.SetRow(legacyRow, 4);
        root.Children.Add(legacyRow);

        Grid.SetRow(_txtLog, 5);
        root.Children.Add(_txtLog);

        var btnRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
        _btnRun = Btn(Ar ? "▶ تشغيل Migration" : "▶ Run migration", "#10B981", async (_, _) => await RunAsync());
        btnRow.Children.Add(_btnRun);
        btnRow.Children.Add(Btn(Ar ? "📋 نسخ السجل" : "📋 Copy log", "#6366F1", (_, _) => { try { System.Windows.Clipboard.SetText(_txtLog.Text); } catch { } }));
        btnRow.Children.Add(Btn(Ar ? "إغلاق" : "Close", "#EF4444", (_, _) => { if (!_running) Close(); }));
        Grid.SetRow(btnRow, 6);
        root.Children.Add(btnRow);

        Content = root;
        // Closing is cancelled while a run is in progress, matching the check in the Close button,
        // so the window stays open until RunAsync's finally clears _running.
        Closing += (_, e) => { if (_running) e.Cancel = true; };
        Loaded += async (_, _) => await LoadServersAsync();
    }

    private Button Btn(string text, string hex, System.Windows.RoutedEventHandler click)
    {
        var b = new Button
        {
            Content = text, Padding = new Thickness(14, 6, 14, 6), Margin = new Thickness(0, 0, 8, 0),
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)),
            Foreground = Brushes.White, BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand
        };
        b.Click += click;
        return b;
    }

    private void Log(string line)
    {
        // Dispatcher.Invoke moves the append onto the UI thread. This lets Log be passed as the
        // progress callback to RunMigrationsOnServerAsync, whatever thread that callback comes
        // from.
        Dispatcher.Invoke(() => { _txtLog.AppendText(line + Environment.NewLine); _txtLog.ScrollToEnd(); });
    }

    private static string Norm(string u)
    {
        u = (u ?? "").Trim();
        if (u.Length == 0) return "";
        if (!u.StartsWith("http", StringComparison.OrdinalIgnoreCase)) u = "https://" + u;
        return u.TrimEnd('/');
    }

    private void AddServer(string url, string label, bool selected)
    {
        url = Norm(url);
        if (url.Length == 0) return;
        // Duplicates are matched case-insensitively on the normalized URL. A repeat can only turn
        // selection on, never off, and it keeps its first label. As a result, the company server
        // added first keeps its own label when the servers table lists it again.
        var existing = _servers.FirstOrDefault(x => string.Equals(x.Url, url, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            if (selected) existing.Selected = true;
            return;
        }
        // An empty label shows the bare URL; otherwise the URL and the label are joined with a
        // dash.
        _servers.Add(new Srv { Url = url, Label = label.Length > 0 ? $"{url}   —   {label}" : url, Selected = selected });
    }

    private async System.Threading.Tasks.Task LoadServersAsync()
    {
        Log(Ar ? "… تحميل قائمة السيرفرات" : "… loading servers");
        // The company server is added first and pre-selected; the master base URL follows
        // unselected.
        var company = Norm(await ServerSyncHelper.GetCompanyServerUrlAsync());
        AddServer(company, Ar ? $"سيرفر الشركة الحالية ({App.CompanyId})" : $"Current company server ({App.CompanyId})", true);
        AddServer(MasterDb.BaseUrl, Ar ? "الماستر" : "Master", false);
        try
        {
            // A failed query only logs its message. Row values are read by the keys f1 to f3, and
            // a missing key becomes an empty string. So a row without f1 is dropped by AddServer,
            // while missing counts show as a bare "/".
            var (ok, rows, msg) = await MasterDb.QueryAsync(
                "SELECT server_url, COALESCE(current_companies,0)::text, COALESCE(max_companies,0)::text FROM servers ORDER BY server_url", 3);
            if (ok)
                foreach (var r in rows)
                    AddServer(r.TryGetValue("f1", out var pu) ? pu : "", (Ar ? "شركات: " : "companies: ") + (r.TryGetValue("f2", out var c) ? c : "") + "/" + (r.TryGetValue("f3", out var m) ? m : ""), false);
            else Log((Ar ? "⚠ تعذّر قراءة جدول servers من الماستر: " : "⚠ Could not read the servers table from master: ") + msg);
        }
        catch (Exception ex) { Log("⚠ " + ex.Message); }
        // The count covers every entry added so far, including those added before any query
        // failure.
        Log(Ar ? $"✔ {_servers.Count} سيرفر — حدّد ما تريد ثم «تشغيل»." : $"✔ {_servers.Count} server(s) — tick what you want, then Run.");
    }

    private void AddManual()
    {
        var u = Norm(_txtUrl.Text);
        if (u.Length == 0) return;
        AddServer(u, Ar ? "يدوى" : "manual", true);
        _txtUrl.Text = "";
    }

    private async System.Threading.Tasks.Task RunAsync()
    {
        if (_running) return;
        // Targets are copied into a list, so selection changes made during the run do not affect
        // it.
        var targets = _servers.Where(x => x.Selected).ToList();
        if (targets.Count == 0) { Log(Ar ? "⚠ اختر سيرفراً واحداً على الأقل" : "⚠ Select at least one server"); return; }
        // The confirmation lists every target URL. A false result from msk_ask.Show returns before
        // any state changes.
        if (!msk_ask.Show(Ar
            ? $"تشغيل migration (rev {SyncEngine.SchemaRevision}) على {targets.Count} سيرفر؟\n\n{string.Join("\n", targets.Select(t => t.Url))}"
            : $"Run migration (rev {SyncEngine.SchemaRevision}) on {targets.Count} server(s)?\n\n{string.Join("\n", targets.Select(t => t.Url))}")) return;

        // _running is set before the first await, so repeated clicks and closing are refused from
        // here until finally.
        _running = true; _btnRun.IsEnabled = false;
        var includeMaster = _chkMaster.IsChecked == true;
        var summary = new List<string>();
        try
        {
            foreach (var t in targets)
            {
                Log("");
                var start = DateTime.Now;
                // A target whose URL contains the fixed host fragment counts as master and never
                // gets the legacy host, even when the legacy option is ticked.
                var isMaster = t.Url.Contains("master-host.example", StringComparison.OrdinalIgnoreCase);
                // legacyHost stays null unless the legacy box is ticked. The host text is trimmed
                // but not otherwise checked.
                var legacyHost = (_chkLegacy.IsChecked == true && !isMaster) ? _txtPgHost.Text.Trim() : null;
                var rep = await SyncEngine.Instance.RunMigrationsOnServerAsync(t.Url, includeMaster, msg => Log(msg), legacyHost);
                // Clearing includeMaster after the first call means the master schema runs with
                // the first target only, whether or not that server was reached.
                includeMaster = false;
                // Reachability is checked before counts. For example, an unreached server shows
                // unreachable, Ok 12 with Failed 0 shows "ok (12)", and Ok 10 with Failed 2 shows
                // "ok 10 · failed 2".
                string verdict = !rep.ServerReached ? (Ar ? "❌ لم يُوصل إليه" : "❌ unreachable")
                               : rep.Failed == 0 ? (Ar ? $"✅ نجح ({rep.Ok})" : $"✅ ok ({rep.Ok})")
                               : (Ar ? $"⚠ نجح {rep.Ok} · فشل {rep.Failed}" : $"⚠ ok {rep.Ok} · failed {rep.Failed}");
                // The :0 format rounds the elapsed seconds, so 2.6 s prints as 3s.
                summary.Add($"{t.Url}  →  {verdict}  ({(DateTime.Now - start).TotalSeconds:0}s)");
                // Activity logging has its own try, so a failure there does not stop the loop over
                // the remaining servers.
                try { ActivityLog.Add("MIGRATION", "pg_schema", t.Url, $"rev {SyncEngine.SchemaRevision} · ok {rep.Ok} · failed {rep.Failed}", ""); } catch { }
            }
            // The summary is reached only when every target completes. An exception from any
            // migration call jumps to the catch, which skips the remaining servers and the
            // summary, and finally then re-enables the Run button.
            Log("");
            Log(Ar ? "═══ الملخص ═══" : "═══ Summary ═══");
            foreach (var s in summary) Log(s);
        }
        catch (Exception ex) { Log("❌ " + ex.Message); }
        finally { _running = false; _btnRun.IsEnabled = true; }
    }
}

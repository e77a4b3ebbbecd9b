/*
 * Hosts an HTML dashboard inside a WebView2 control. It fills the embedded template's placeholder
 * with JSON built on a background thread, and later refreshes the page by calling its script
 * functions. Page_Loaded runs once: it creates the browser core, wires the message,
 * process-failure and navigation handlers, then navigates. The _ready and _busy flags gate
 * ReloadAsync, so refreshes start only after a successful navigation and never overlap. Failures
 * go through Fail, which acts on the first call only: it stops the timer, writes logs and raises
 * LoadFailed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Work_Hub.Services;

namespace Work_Hub.Dashboard
{
    /// <summary>
    /// اللوحة الرئيسية الملوّنة — تعرض صفحة HTML داخل WebView2
    /// (صفحة فعلية في الإطار بدل نافذة مستقلة).
    /// </summary>
    public class ProDashboardPage : UserControl
    {
        /// <summary>
        /// LoadTemplate throws FileNotFoundException when this resource is absent, and
        /// Page_Loaded's catch routes that to Fail.
        /// </summary>
        private const string TemplateResource = "WorkHub.ProDashboard.html";
        /// <summary>
        /// This exact text must appear in the template, because Replace swaps every occurrence for
        /// the data assignment and leaves the HTML unchanged if none is found.
        /// </summary>
        private const string DataPlaceholder = "/*__WH_DATA__*/";

        /// <summary>
        /// Permission check over form names. It goes to ProDashboardData.Build and is also called
        /// once with "ProFollowUpForm" to decide whether KPIs are loaded.
        /// </summary>
        private readonly Func<string[], bool> _allowed;
        private readonly WebView2 _web = new();
        /// <summary>
        /// Overlay sharing the grid cell with the browser. It is collapsed after a successful
        /// navigation and shows status or error text otherwise.
        /// </summary>
        private readonly TextBlock _loading = new()
        {
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        /// <summary>
        /// Reloads the data every five minutes, but only while the control is visible.
        /// </summary>
        private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMinutes(5) };
        /// <summary>
        /// Project filter set by the page's "project" message, and empty until then.
        /// </summary>
        private string _project = "";
        /// <summary>
        /// Guards Page_Loaded, since WPF can raise Loaded again when the control re-enters the
        /// visual tree.
        /// </summary>
        private bool _initStarted;
        private bool _ready;
        private bool _busy;
        private bool _dark;
        private bool _failed;

        /// <summary>
        /// Makes Opened fire only for the first successful navigation.
        /// </summary>
        private bool _openedOnce;

        /// <summary>يطلب من الإطار فتح نموذج/حالة</summary>
        public event Action<string, string>? OpenRequested;
        /// <summary>يطلب العودة إلى اللوحة الكلاسيكية</summary>
        public event Action? ClassicRequested;
        /// <summary>
        /// فشل داخلي: WebView2 غير مثبّت/تعطّل أو تحميل الصفحة تعذّر.
        /// يُطلق مرّة واحدة فقط.
        /// </summary>
        public event Action<Exception>? LoadFailed;
        /// <summary>يُطلق مرّة واحدة بعد أول تحميل ناجح للصفحة.</summary>
        public event Action? Opened;
        public ProDashboardPage(Func<string[], bool> allowed, bool dark)
        {
            _allowed = allowed;
            _dark = dark;

            // Children are added in order, so _loading draws above _web.
            var host = new Grid();
            host.Children.Add(_web);
            host.Children.Add(_loading);
            Content = host;
            ApplyTheme(dark);

            _loading.Text = App.Language == 0
                ? "جارٍ تجهيز اللوحة..."
                : "Preparing the dashboard...";

            // WebViewInfo and SaveErrorLog recompute the same folder, so all three must stay in
            // sync.
            var userData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "WorkHub", "WebView2");
            // Errors are ignored here, and any resulting problem surfaces at
            // EnsureCoreWebView2Async inside Page_Loaded's try.
            try { Directory.CreateDirectory(userData); } catch { }
            // This must be set before the core is created, which happens in Page_Loaded.
            _web.CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = userData };

            Loaded += Page_Loaded;
            // The handler rechecks visibility, and ReloadAsync itself does nothing before the page
            // is ready.
            _timer.Tick += async (_, _) => { if (IsVisible) await ReloadAsync(); };
            IsVisibleChanged += (_, _) =>
            {
                // Page_Loaded also starts the timer when already visible, because this event may
                // fire before initialization finishes.
                if (IsVisible) _timer.Start();
                else _timer.Stop();
            };
        }

        // ================= التهيئة =================

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_initStarted) return;
            _initStarted = true;

            try
            {
                // The method is async void, so the surrounding catch is what keeps exceptions from
                // escaping to the dispatcher.
                await _web.EnsureCoreWebView2Async();
                _web.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                _web.CoreWebView2.WebMessageReceived += Web_MessageReceived;
                _web.CoreWebView2.ProcessFailed += Web_ProcessFailed;
                // The handler is registered before NavigateToString so the first navigation result
                // is seen. A later failed navigation also clears _ready and halts reloads.
                _web.CoreWebView2.NavigationCompleted += (_, ev) =>
                {
                    _ready = ev.IsSuccess;
                    _loading.Visibility = ev.IsSuccess ? Visibility.Collapsed : Visibility.Visible;
                    if (!ev.IsSuccess)
                    {
                        _loading.Text = App.Language == 0
                            ? "❌ فشل تحميل اللوحة"
                            : "❌ Dashboard failed to load";
                        Fail("ProDashboard.Navigation", new InvalidOperationException(
                            "NavigationCompleted IsSuccess=false, WebErrorStatus=" + ev.WebErrorStatus));
                    }
                    else if (!_openedOnce)
                    {
                        _openedOnce = true;
                        // Subscriber exceptions are swallowed so a good load is not turned into a
                        // failure.
                        try { Opened?.Invoke(); } catch { }
                    }
                };

                // Data is embedded in the initial HTML, while later updates go through whSetData.
                // For example, {"theme":"dark"} becomes window.WH_DATA = {"theme":"dark"};.
                var json = await BuildJsonAsync();
                var html = LoadTemplate().Replace(DataPlaceholder, $"window.WH_DATA = {json};");
                _web.NavigateToString(html);
                if (IsVisible) _timer.Start();
            }
            catch (Exception ex)
            {
                _loading.Text = (App.Language == 0
                    ? "❌ تعذر تحميل اللوحة: "
                    : "❌ Failed to load the dashboard: ") + ex.Message;
                Fail("ProDashboard.Init", ex);
            }
        }

        /// <summary>
        /// يوثّق السبب في CrashLog ويبلّغ المشتركين عبر LoadFailed، مرّة واحدة فقط.
        /// </summary>
        private void Fail(string source, Exception ex)
        {
            // Later failures return here without logging or raising anything.
            if (_failed) return;
            _failed = true;
            try { _timer.Stop(); } catch { }
            SaveErrorLog(ex);
            CrashLog.Write(source, ex, WebViewInfo());
            try { LoadFailed?.Invoke(ex); } catch { }
        }

        private static string WebViewInfo()
        {
            string rt;
            // This throws when no runtime is installed, and the exception type and message are
            // kept in the report instead.
            try { rt = CoreWebView2Environment.GetAvailableBrowserVersionString() ?? "(none)"; }
            catch (Exception e) { rt = "(not found: " + e.GetType().Name + ": " + e.Message + ")"; }
            string sdk;
            try { sdk = typeof(CoreWebView2Environment).Assembly.GetName().Version?.ToString() ?? "?"; }
            catch { sdk = "?"; }
            string ud = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "WorkHub", "WebView2");
            return $"WebView2 Runtime: {rt} · SDK: {sdk} · UserDataFolder: {ud}";
        }

        // انهيار عملية المتصفح أو العرض يُعدّ فشلاً؛ غيره يُسجَّل فقط.
        private void Web_ProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs a)
        {
            string desc = "";
            // Each property read is wrapped, falling back to the kind alone if the full
            // description fails.
            try { desc = $"Kind={a.ProcessFailedKind} Reason={a.Reason} ExitCode={a.ExitCode} Description={a.ProcessDescription}"; }
            catch
            {
                try { desc = "Kind=" + a.ProcessFailedKind; } catch { }
            }
            var ex = new InvalidOperationException("WebView2 process failed: " + desc);
            bool fatal = false;
            try
            {
                // Only browser exit, renderer exit and an unresponsive renderer count as fatal.
                // Other kinds are logged and the page keeps running.
                fatal = a.ProcessFailedKind == CoreWebView2ProcessFailedKind.BrowserProcessExited
                     || a.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessExited
                     || a.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessUnresponsive;
            }
            catch { }
            if (fatal) Fail("ProDashboard.ProcessFailed", ex);
            else CrashLog.Write("ProDashboard.ProcessFailed (non-fatal)", ex, WebViewInfo());
        }

        private static string LoadTemplate()
        {
            var asm = typeof(ProDashboardPage).Assembly;
            // The null-coalescing throw turns a missing resource stream into an exception.
            using (var stream = asm.GetManifestResourceStream(TemplateResource)
                   ?? throw new FileNotFoundException("EmbeddedResource not found: " + TemplateResource))
            using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                return reader.ReadToEnd();
        }

        // ================= البيانات =================

        private Task<string> BuildJsonAsync()
        {
            // State is snapshotted on the calling thread because Build runs on a thread-pool
            // thread via Task.Run.
            string project = _project;
            int lang = App.Language;
            bool dark = _dark;
            bool hide = PermissionGate.HideAmounts;
            bool camp = AddonGate.IsActive("camp");
            bool fleet = AddonGate.IsActive("fleet");
            bool it = AddonGate.IsActive("it_assets");
            bool proOk = _allowed(new[] { "ProFollowUpForm" });
            var allowed = _allowed;

            return Task.Run(() =>
            {
                (int Late, int Due, int Active)? kpis = null;
                // KPI errors are swallowed, leaving kpis null for Build.
                if (proOk)
                    try
                    {
                        var k = ProSchema.Kpis();
                        // KPIs are passed only when HasTypes is set; otherwise Build gets null.
                        if (k.HasTypes) kpis = (k.Late, k.Due, k.Active);
                    }
                    catch { }

                var data = ProDashboardData.Build(
                    project, lang, allowed, hide, camp, fleet, kpis, it);
                // This is set after Build, so it overwrites any "theme" key Build produced.
                data["theme"] = dark ? "dark" : "light";
                return System.Text.Json.JsonSerializer.Serialize(data);
            });
        }

        public async Task ReloadAsync()
        {
            // لا تحديث قبل جاهزية الصفحة أو أثناء تحديث آخر.
            if (!_ready || _busy || _web.CoreWebView2 == null) return;
            _busy = true;
            try
            {
                var json = await BuildJsonAsync();
                // The serialized JSON is valid as a JavaScript object literal, so it is inserted
                // directly as the argument.
                await _web.CoreWebView2.ExecuteScriptAsync($"whSetData({json});");
            }
            catch (Exception ex)
            {
                // Reload errors are only written to the error file, without calling Fail, so the
                // page stays up.
                SaveErrorLog(ex);
            }
            finally
            {
                _busy = false;
            }
        }

        // ================= جسر JS → C# =================

        private async void Web_MessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // A bare string sent with postMessage parses as a JSON string rather than an
                // object, so it is ignored by the next check.
                using var doc = System.Text.Json.JsonDocument.Parse(e.WebMessageAsJson);
                var root = doc.RootElement;
                if (root.ValueKind != System.Text.Json.JsonValueKind.Object) return;
                // A missing or non-string action yields "", which matches no case.
                string action = ReadString(root, "action");
                switch (action)
                {
                    case "refresh":
                        await ReloadAsync();
                        break;
                    case "project":
                        // The project is stored before reloading. If a reload is already running,
                        // this one is dropped and the new project appears on the next reload.
                        _project = ReadString(root, "project");
                        await ReloadAsync();
                        break;
                    case "classic":
                        ClassicRequested?.Invoke();
                        break;
                    case "open":
                        // Missing fields arrive as empty strings.
                        OpenRequested?.Invoke(ReadString(root, "form"), ReadString(root, "status"));
                        break;
                }
            }
            catch (Exception ex)
            {
                SaveErrorLog(ex);
            }
        }

        // ================= خارجي =================

        public void ApplyTheme(bool dark)
        {
            // The theme is stored so the next BuildJsonAsync emits it too.
            _dark = dark;
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(
                dark ? "#0B1220" : "#F1F5F9"));
            _loading.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(
                dark ? "#94A3B8" : "#64748B"));
            // Before the page is ready no script runs, and the initial theme reaches the page
            // through the JSON data instead.
            if (_ready && _web.CoreWebView2 != null)
                _ = _web.CoreWebView2.ExecuteScriptAsync(
                    $"setTheme('{(dark ? "dark" : "light")}');");
        }

        public void Shutdown()
        {
            try { _timer.Stop(); } catch { }
            try { _web.Dispose(); } catch { }
        }

        // ================= السجل =================

        private static void SaveErrorLog(Exception ex)
        {
            try
            {
                var dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "WorkHub", "WebView2");
                Directory.CreateDirectory(dir);
                // The file is overwritten each time, so only the latest error is kept.
                File.WriteAllText(Path.Combine(dir, "pro-dashboard-error.txt"),
                  $"Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}{Environment.NewLine}{ex}");
            }
            catch { }
        }

        /// <summary>
        /// Returns "" when the key is missing or its value is not a JSON string.
        /// </summary>
        private static string ReadString(System.Text.Json.JsonElement root, string key)
            => root.TryGetProperty(key, out var v) && v.ValueKind == System.Text.Json.JsonValueKind.String
                ? v.GetString() ?? "" : "";
    }
}

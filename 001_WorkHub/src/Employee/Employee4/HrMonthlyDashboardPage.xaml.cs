/*
 * Shows a monthly HR dashboard inside a WebView2 control, using an HTML template embedded in the
 * assembly. The constructor checks report access, sets the language and theme, points WebView2 at
 * a writable data folder and fills the company filter. On first load the page builds the dashboard
 * data as JSON on a worker thread, splices it into the template as window.WH_DATA and navigates to
 * the result. Later refreshes push new JSON through the page's whSetData function. Messages from
 * the page change the period or language or start a PDF export. The _ready and _busy flags decide
 * when a refresh or export may run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Web.WebView2.Core;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee4
{
    public partial class HrMonthlyDashboardPage : UserControl, IThemeable
    {
        /// <summary>
        /// Must match the manifest name of the embedded resource exactly, or LoadTemplate throws
        /// FileNotFoundException.
        /// </summary>
        private const string TemplateResource = "WorkHub.HrDashboard.html";
        /// <summary>
        /// The template must contain this exact text; if it is absent, Replace changes nothing and
        /// the page loads with no data and no error.
        /// </summary>
        private const string DataPlaceholder = "/*__WH_DATA__*/";

        /// <summary>
        /// 0 means Arabic and any other value means English. _language sets the page's own labels;
        /// _pageLang starts equal to it, can be changed by the page's "lang" message, and only
        /// affects the data sent to the page.
        /// </summary>
        private int _language;
        private int _pageLang;
        private bool _isDarkMode;
        /// <summary>
        /// _denied stops Page_Loaded from starting anything. _initStarted keeps a repeated Loaded
        /// event from starting WebView2 a second time. _ready becomes true only after the first
        /// successful navigation.
        /// </summary>
        private bool _denied;
        private bool _initStarted;
        private bool _ready;
        private bool _busy;
        /// <summary>
        /// Set while the filter combo is being filled, so the selection change raised by that fill
        /// does not trigger a reload.
        /// </summary>
        private bool _subsLoading;

        /// <summary>
        /// Defaults to today's year and month and changes only through the page's "period" message.
        /// </summary>
        private int _year;
        private int _month;
        /// <summary>
        /// Null means all companies; the filter handler turns a blank selection into null.
        /// </summary>
        private string? _subsidiaryId;

        public HrMonthlyDashboardPage()
        {
            _year = DateTime.Today.Year;
            _month = DateTime.Today.Month;
            InitializeComponent();

            _language = App.Language;
            _pageLang = _language;
            _isDarkMode = App.IsDarkMode;
            // On denial the constructor returns before the language, theme, WebView2 folder and
            // filter are set up, so the page keeps its XAML defaults.
            if (!PermissionGate.RequireReportAccess(this, "employees", true))
            {
                _denied = true;
                return;
            }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // مسار WebView2 قابل للكتابة
            string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WorkHub", "WebView2");
            // A failure to create the folder is ignored here.
            try { Directory.CreateDirectory(dataDir); } catch { }
            // WebView2 reads these creation properties only when it creates its core, so they have
            // to be set before EnsureCoreWebView2Async runs in Page_Loaded.
            webView.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties
            {
                UserDataFolder = dataDir
            };

            LoadSubsidiaries();
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is shown again; the flag limits
            // initialization to one attempt, even one that failed.
            if (_denied || _initStarted) return;
            _initStarted = true;
            try
            {
                SetBusy(true);
                UpdateStatus(_language == 0 ? "جارٍ حساب المؤشرات..." : "Calculating indicators...");

                await webView.EnsureCoreWebView2Async(null);
                // The handlers are attached only after the core exists; NavigationCompleted is
                // what later clears the busy state on this path.
                webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
                webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

                // The data is built before navigation so that the first render already has it.
                string json = await BuildJsonAsync();
                // For example, the placeholder becomes the statement window.WH_DATA = {...}; with
                // the serialized object in place of the braces.
                string html = LoadTemplate().Replace(DataPlaceholder, "window.WH_DATA = " + json + ";");
                webView.NavigateToString(html);
            }
            catch (Exception ex)
            {
                // NavigationCompleted will not fire after this failure, so busy is cleared here.
                // _ready stays false, so refresh, export and theme pushes stay no-ops.
                SaveErrorLog(ex);
                txtLoading.Text = (_language == 0 ? "❌ تعذر تحميل اللوحة: " : "❌ Failed to load the dashboard: ") + ex.Message;
                UpdateStatus(ex.Message, false);
                SetBusy(false);
            }
        }

        /// <summary>
        /// On failure the loading overlay stays visible and shows the error text; on success it is
        /// hidden and later operations are allowed.
        /// </summary>
        private void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            SetBusy(false);
            if (e.IsSuccess)
            {
                _ready = true;
                loadingOverlay.Visibility = Visibility.Collapsed;
                UpdateStatus(_language == 0 ? "✅ تم تحميل اللوحة" : "✅ Dashboard loaded");
            }
            else
            {
                txtLoading.Text = _language == 0 ? "❌ فشل تحميل اللوحة" : "❌ Dashboard failed to load";
                UpdateStatus(_language == 0 ? "خطأ في WebView2" : "WebView2 error", false);
            }
        }

        /// <summary>
        /// Reads the whole embedded template as UTF-8 on every call; nothing is cached.
        /// </summary>
        private static string LoadTemplate()
        {
            var asm = typeof(HrMonthlyDashboardPage).Assembly;
            using Stream stm = asm.GetManifestResourceStream(TemplateResource)
                ?? throw new FileNotFoundException("EmbeddedResource not found: " + TemplateResource);
            using var sr = new StreamReader(stm, Encoding.UTF8);
            return sr.ReadToEnd();
        }

        private Task<string> BuildJsonAsync()
        {
            // The fields are copied on the UI thread before Task.Run, so the worker uses one
            // consistent set of values even if a message handler changes the fields in the
            // meantime.
            int y = _year, m = _month, lang = _pageLang;
            string? sub = _subsidiaryId;
            bool dark = _isDarkMode;
            return Task.Run(() =>
            {
                var data = HrDashboardData.Build(y, m, sub, lang);

                // نسجّل نقطة الشهر في السلسلة للرؤية الشاملة فقط (الشركة = الكل).
                if (string.IsNullOrEmpty(sub))
                    HrSnapshotPublisher.PublishAsync(y, m);

                // The language and theme keys are added after Build, so the page receives the UI
                // state along with the figures.
                data["lang"] = lang == 0 ? "ar" : "en";
                data["theme"] = dark ? "dark" : "light";
                // The JSON text is valid JavaScript object syntax, which is why it can be pasted
                // straight into both the template and the whSetData call.
                return System.Text.Json.JsonSerializer.Serialize(data);
            });
        }

        private async Task ReloadAsync()
        {
            // A call before the first successful load, or during another operation, is dropped
            // rather than queued.
            if (!_ready || _busy || webView.CoreWebView2 == null) return;
            SetBusy(true);
            UpdateStatus(_language == 0 ? "جارٍ تحديث المؤشرات..." : "Refreshing indicators...");
            try
            {
                string json = await BuildJsonAsync();
                await webView.CoreWebView2.ExecuteScriptAsync("whSetData(" + json + ");");
                // The status uses _language (the page's own labels), not _pageLang. Month 3 is
                // shown as "03".
                UpdateStatus(_language == 0
                    ? $"✅ تم التحديث — {_month:00}/{_year}"
                    : $"✅ Updated — {_month:00}/{_year}");
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
            finally
            {
                SetBusy(false);
            }
        }

        private async void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // WebMessageAsJson holds the value posted by the page script. Messages that are
                // not objects, and unknown actions, are ignored.
                using var doc = JsonDocument.Parse(e.WebMessageAsJson);
                var root = doc.RootElement;
                if (root.ValueKind != JsonValueKind.Object) return;
                string action = root.TryGetProperty("action", out var a) ? (a.GetString() ?? "") : "";

                switch (action)
                {
                    case "period":
                        // Both values must be JSON integers and the month must be 1 to 12; the
                        // year has no range check. Any invalid input is ignored without a message.
                        if (root.TryGetProperty("year", out var y) && root.TryGetProperty("month", out var m)
                            && y.TryGetInt32(out int yy) && m.TryGetInt32(out int mm) && mm >= 1 && mm <= 12)
                        {
                            // The fields change before ReloadAsync runs, so if the reload is
                            // skipped because the page is busy, the next reload uses the new
                            // period.
                            _year = yy; _month = mm;
                            await ReloadAsync();
                        }
                        break;
                    case "lang":
                        // A missing property or any value other than "ar" gives English. A value
                        // that is not a string makes GetString throw, and the catch below reports
                        // that in the status.
                        _pageLang = root.TryGetProperty("lang", out var l) && l.GetString() == "ar" ? 0 : 1;
                        await ReloadAsync();
                        break;
                    case "exportPdf":
                        await ExportPdfAsync();
                        break;
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        private async Task ExportPdfAsync()
        {
            // The dialog opens only after this guard, and cancelling it returns without changing
            // the status.
            if (!_ready || _busy || webView.CoreWebView2 == null) return;

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "PDF (*.pdf)|*.pdf",
                DefaultExt = ".pdf",
                FileName = $"HR_Dashboard_{_year}-{_month:00}.pdf"
            };
            // The window hosting the control, when there is one, becomes the dialog's owner.
            bool? ok = Window.GetWindow(this) is Window owner ? dlg.ShowDialog(owner) : dlg.ShowDialog();
            if (ok != true) return;

            SetBusy(true);
            UpdateStatus(_language == 0 ? "جارٍ إنشاء ملف PDF..." : "Creating PDF...");
            try
            {
                // The && guard skips the hook when the page does not define it.
                await webView.CoreWebView2.ExecuteScriptAsync("window.__preparePrint && window.__preparePrint();");
                await Task.Delay(300); // إتاحة التخطيط قبل الطباعة

                var settings = webView.CoreWebView2.Environment.CreatePrintSettings();
                settings.Orientation = CoreWebView2PrintOrientation.Landscape;
                // The sizes are in inches. They are A4 portrait dimensions, and the Landscape
                // orientation turns them sideways.
                settings.PageWidth = 8.27;    // A4 بالعرض
                settings.PageHeight = 11.69;
                // 0.3 inch on all four sides.
                settings.MarginTop = settings.MarginBottom = settings.MarginLeft = settings.MarginRight = 0.3;
                settings.ShouldPrintBackgrounds = true;
                settings.ShouldPrintHeaderAndFooter = false;

                // A false result is reported through the status below, not as an exception.
                bool saved = await webView.CoreWebView2.PrintToPdfAsync(dlg.FileName, settings);
                // Runs whether or not the save worked, but it is skipped if an exception was
                // thrown earlier.
                await webView.CoreWebView2.ExecuteScriptAsync("window.__afterPrint && window.__afterPrint();");

                if (saved)
                {
                    UpdateStatus((_language == 0 ? "✅ تم حفظ الملف: " : "✅ Saved: ") + dlg.FileName, true);
                    try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); }
                    catch { /* فتح الملف اختياري */ }
                }
                else
                {
                    UpdateStatus(_language == 0 ? "❌ تعذر إنشاء ملف PDF" : "❌ PDF export failed", false);
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
            finally
            {
                SetBusy(false);
            }
        }

        // ===== الفلتر =====
        private void LoadSubsidiaries()
        {
            try
            {
                // Setting ItemsSource and SelectedIndex raises SelectionChanged. The flag makes
                // that handler return early, so _subsidiaryId stays null, and finally clears the
                // flag even if loading throws.
                _subsLoading = true;
                // The third element of the result is discarded, and show decides whether the combo
                // and its label are visible at all.
                var (items, show, _) = SubsidiaryFilter.Load(_language);
                cmbFilterSubsidiary.ItemsSource = items;
                cmbFilterSubsidiary.SelectedIndex = 0;
                var vis = show ? Visibility.Visible : Visibility.Collapsed;
                cmbFilterSubsidiary.Visibility = vis;
                lblFilterSubsidiary.Visibility = vis;
            }
            catch { }
            finally { _subsLoading = false; }
        }

        private async void CmbFilterSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_subsLoading) return;
            // A selected value of " " trims to "" and becomes null, which means all companies.
            _subsidiaryId = (cmbFilterSubsidiary.SelectedValue?.ToString() ?? "").Trim();
            if (_subsidiaryId == "") _subsidiaryId = null;
            // Goes through the same _ready and _busy guard, so a change made during loading or a
            // busy period is saved but not shown until the next reload.
            await ReloadAsync();
        }

        // ===== الشريط =====
        private async void BtnRefresh_Click(object sender, RoutedEventArgs e) => await ReloadAsync();
        /// <summary>
        /// Both toolbar buttons go through the same guarded methods that the page messages use.
        /// </summary>
        private async void BtnPdf_Click(object sender, RoutedEventArgs e) => await ExportPdfAsync();

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help text follows the page's own language, not _pageLang.
            bool en = _language != 0;
            var sections = new List<(string title, string desc)>();
            if (en)
            {
                sections.Add(("What is this?", "A monthly report ready to present and export: workforce and movement, leave, demographics, payroll, document validity, action list, attendance & overtime, and recruitment — all calculated from your WorkHub data."));
                sections.Add(("Choosing the month", "Pick the month from the list at the top of the dashboard. Monthly series run from January to the selected month; the current month is calculated up to today."));
                sections.Add(("Document validity in past months", "WorkHub now logs every renewal (QID, passport, health card, contract, professional licence), so each past month shows its real status. Months before this update are calculated from the current expiry dates."));
                sections.Add(("New fields used by the dashboard", "• Job Titles screen: 'Job category' and 'Requires professional licence'.\n• Employee record: 'Professional licence no.', 'Licence expiry' and 'Residency cancelled / sponsorship transferred'.\nJob categories are defined in Recruitment settings."));
                sections.Add(("PDF export", "'Export PDF' creates an A4 landscape file, one section per page, always in the light palette even if the app is in dark mode."));
            }
            else
            {
                sections.Add(("ما هذه اللوحة؟", "تقرير شهري جاهز للعرض والتصدير: القوى العاملة وحركتها، الإجازات، التركيبة السكانية، الرواتب، صلاحية المستندات، قائمة الإجراءات، الحضور والعمل الإضافي، والتوظيف. كل الأرقام تُحسب من بيانات البرنامج مباشرة."));
                sections.Add(("اختيار الشهر", "اختر الشهر من القائمة أعلى اللوحة. السلاسل الشهرية تبدأ من يناير حتى الشهر المختار، ونهاية الشهر الجاري تُحسب حتى اليوم."));
                sections.Add(("صلاحية المستندات في الأشهر السابقة", "يحتفظ البرنامج بسجل لكل تجديد (البطاقة الشخصية، الجواز، البطاقة الصحية، العقد، الترخيص المهني) منذ تحديث هذا الإصدار، فتظهر حالة كل شهر كما كانت. قبل ذلك تُحسب الأشهر السابقة من تواريخ الانتهاء الحالية."));
                sections.Add(("حقول جديدة تغذي اللوحة", "• في شاشة المسميات الوظيفية: «الفئة الوظيفية» و«يتطلب ترخيصاً مهنياً».\n• في بيانات الموظف: «رقم الترخيص المهني» و«انتهاء الترخيص المهني» و«تاريخ إلغاء الإقامة / نقل الكفالة».\nالفئات الوظيفية نفسها تُعرَّف من إعدادات التوظيف."));
                sections.Add(("تصدير PDF", "زر «تصدير PDF» ينشئ ملفاً بمقاس A4 بالعرض، قسماً في كل صفحة، وبألوان فاتحة دائماً حتى لو كان البرنامج على الوضع الداكن."));
            }
            var owner = Window.GetWindow(this);
            var win = new Windows.InfoHelpWindow(_language, en ? "Monthly HR Dashboard" : "لوحة الموارد البشرية الشهرية", "📊", "#0B7A84", sections, false)
            {
                Owner = owner
            };
            // Opens modally, so the page waits until the help window is closed.
            win.ShowDialog();
        }

        /// <summary>
        /// This only hides the control; the WebView2 instance and all state stay in place.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // When the host window is a desktop, it closes the page. Otherwise the control clears
            // itself from a ContentControl parent, and with neither host nothing happens.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void SetBusy(bool busy)
        {
            // The flag also guards ReloadAsync and ExportPdfAsync, so disabling the buttons is not
            // the only protection.
            _busy = busy;
            btnRefresh.IsEnabled = !busy;
            btnPdf.IsEnabled = !busy;
        }

        private void UpdateStatus(string msg, bool ok = true)
        {
            // A failing toast is ignored so the status text and the indicator still update.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for success, red for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        private static void SaveErrorLog(Exception ex)
        {
            try
            {
                // Uses the same folder as the WebView2 data. Each call overwrites the same file,
                // so only the latest error is kept.
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WorkHub", "WebView2");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "hr-dashboard-error.txt"),
                    $"Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}{Environment.NewLine}Is64BitProcess: {Environment.Is64BitProcess}{Environment.NewLine}---{Environment.NewLine}{ex}");
            }
            catch { }
        }

        // ===== المظهر =====
        public void ApplyTheme(bool isDarkMode)
        {
            // The stored flag goes into the "theme" key of the next JSON build, which is how a
            // theme change made before _ready reaches the page.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The script call is not awaited; the page is restyled in the background.
            if (_ready && webView.CoreWebView2 != null)
                webView.CoreWebView2.ExecuteScriptAsync("setTheme('" + (isDarkMode ? "dark" : "light") + "');");
        }

        /// <summary>
        /// Parses a #RRGGBB string into a new brush; an invalid string throws FormatException.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only the page's own labels change here; the dashboard content follows _pageLang.
            if (_language == 0)
            {
                // Arabic lays the whole control out right to left.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "لوحة الموارد البشرية الشهرية";
                txtPageSubtitle.Text = "القوى العاملة والتركيبة والرواتب وصلاحية المستندات والتوظيف — مع تصدير PDF";
                lblFilterSubsidiary.Text = "🏢 الشركة:";
                txtRefreshBtn.Text = "تحديث";
                txtPdfBtn.Text = "تصدير PDF";
                txtLoading.Text = "جارٍ تجهيز اللوحة...";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 اختر الشهر من أعلى اللوحة — مرّر المؤشر على أي رسم لعرض التفاصيل";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Monthly HR Dashboard";
                txtPageSubtitle.Text = "Workforce, demographics, payroll, document validity and recruitment — with PDF export";
                lblFilterSubsidiary.Text = "🏢 Company:";
                txtRefreshBtn.Text = "Refresh";
                txtPdfBtn.Text = "Export PDF";
                txtLoading.Text = "Preparing the dashboard...";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 Pick the month at the top of the dashboard — hover any chart for details";
            }
        }
    }
}

/*
 * Main application window. It runs the startup sequence, builds the permission-filtered dashboard
 * and applies the light or dark theme, and it opens the feedback, ask and request windows. The
 * constructor reads the saved settings (language, hidden side menu, pinned taskbar) before it
 * builds the window, and it schedules delayed checks and background jobs for after the window has
 * loaded. A Win32 message hook can limit the maximized size to the monitor's work area, so the
 * Windows taskbar stays visible. Permission reloads that arrive while the app is running rebuild
 * the menu, close screens that are no longer allowed and leave dashboard cards hidden when the
 * user cannot open any of their screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using Work_Hub.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Data;

using Work_Hub.Helpers;
using Work_Hub.Services;
using System.IO;

namespace Work_Hub
{
    public partial class desktop : Window
    {
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle only exists from this point on, so the hook is attached here and
            // not in the constructor; the hook then sees every message sent to this window.
            System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle)?.AddHook(TaskbarPinWndProc);
        }

        // تثبيت شريط المهام: حصر التكبير في منطقة العمل للشاشة الحالية
        private IntPtr TaskbarPinWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The hook acts only on WM_GETMINMAXINFO, only while pinning is on, and only when
            // monitor data was obtained; in every other case it returns without setting handled,
            // so Windows keeps its default maximized bounds.
            if (msg != WM_GETMINMAXINFO || !_taskbarPinned || !TryGetMonitorInfo(hwnd, out NativeMonitorInfo mon))
                return IntPtr.Zero;
            var info = System.Runtime.InteropServices.Marshal.PtrToStructure<NativeMinMaxInfo>(lParam);
            // The default maximized position is negative by the width of the window's invisible
            // resize border, so negating it recovers that border thickness, or 0 if it is not
            // negative.
            int borderX = Math.Max(0, -info.MaxPosition.X);
            int borderY = Math.Max(0, -info.MaxPosition.Y);
            // The position is relative to the monitor and the size is widened by two borders.
            // Example: a 1920x1080 monitor at 0,0 with a 40 px bottom taskbar and a default
            // position of -8,-8 gives position -8,-8 and size 1936x1056, so the visible frame
            // fills exactly 1920x1040 above the taskbar.
            info.MaxPosition.X = mon.Work.Left - mon.Monitor.Left - borderX;
            info.MaxPosition.Y = mon.Work.Top - mon.Monitor.Top - borderY;
            info.MaxSize.X = mon.Work.Right - mon.Work.Left + borderX * 2;
            info.MaxSize.Y = mon.Work.Bottom - mon.Work.Top + borderY * 2;
            // Making the maximum tracking size equal to the maximized size keeps the window from
            // being resized past the work area.
            info.MaxTrackSize = info.MaxSize;
            // The edited structure is written back into the buffer Windows passed in; without this
            // the changes would have no effect.
            System.Runtime.InteropServices.Marshal.StructureToPtr(info, lParam, false);
            handled = true;
            return IntPtr.Zero;
        }

        private void BtnTaskbarPin_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the setting and saves it; the warning below only applies when the result is
            // pinned.
            SetTaskbarPinned(!_taskbarPinned, true);
            if (!_taskbarPinned || !TryGetMonitorInfo(new System.Windows.Interop.WindowInteropHelper(this).Handle, out NativeMonitorInfo mon))
                return;
            // A work area equal to the whole monitor means Windows reserves no taskbar space
            // there, so pinning cannot change the window's bounds and the user is told why.
            if (mon.Work.Left == mon.Monitor.Left && mon.Work.Top == mon.Monitor.Top && mon.Work.Right == mon.Monitor.Right && mon.Work.Bottom == mon.Monitor.Bottom)
            {
                Work_Hub.Tools.msgs.Show(App.Language == 0
                    ? "لا يحجز ويندوز مساحة لشريط المهام على هذه الشاشة، إما لتفعيل «إخفاء شريط المهام تلقائيًا» وإما لأنه غير معروض عليها، لذلك لن يتغير مظهر النافذة."
                    : "Windows reserves no space for the taskbar on this screen, because it is set to auto-hide or is not shown there, so the window will look the same.");
            }
        }

        private void UpdateTaskbarPinToolTip()
        {
            bool ar = App.Language == 0;
            // The tooltip describes what the next click will do, so it shows the opposite of the
            // current state.
            btnTaskbarPin.ToolTip = _taskbarPinned
                ? (ar ? "إخفاء شريط مهام ويندوز خلف البرنامج" : "Hide the Windows taskbar behind the app")
                : (ar ? "تثبيت شريط مهام ويندوز ليبقى ظاهرًا" : "Pin the Windows taskbar so it stays visible");
        }

        /// <summary>
        /// Single place that updates the field, the button's on/off tag and the tooltip together;
        /// save is false when the value comes from the stored setting at startup, which skips both
        /// the registry write and the re-maximize.
        /// </summary>
        private void SetTaskbarPinned(bool pinned, bool save = true)
        {
            _taskbarPinned = pinned;
            btnTaskbarPin.Tag = pinned ? "on" : null;
            UpdateTaskbarPinToolTip();
            if (save)
            {
                // Stores "1" or "0", which is the form the constructor compares against when it
                // restores the setting; write failures are ignored, so the toggle still works for
                // the current session.
                try { Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\Jalnetor\\Work_Hub_HR.13\\setting", TaskbarPinnedKey, pinned ? "1" : "0"); } catch { }
            }
            if (save && WindowState == WindowState.Maximized)
            {
                // Restoring and then maximizing again makes Windows re-query the min/max info, so
                // an already maximized window picks up the new bounds at once.
                WindowState = WindowState.Normal;
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Open page tabs; while any exist, theming and permission checks go through the tabs
        /// instead of the single page container.
        /// </summary>
        private readonly List<PageTab> _tabs = new List<PageTab>();
        private readonly List<Window> _detached = new List<Window>();
        /// <summary>
        /// Collection of device punch records that list controls can bind to and that raises change
        /// notifications as records are added or removed.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Work_Hub.Services.Devices.DevicePunchRecord> _liveFeedItems = new System.Collections.ObjectModel.ObservableCollection<Work_Hub.Services.Devices.DevicePunchRecord>();

        // ════════════════════════════════════════════════════════════
        // ==================== كود نافذة الرئيسية ====================
        // ════════════════════════════════════════════════════════════

        public desktop()
        {
            
            // Must run first, because every named control used below (banner, labels, buttons,
            // navControl) is created here.
            InitializeComponent();
            // شريط وضع الاستعلام فقط
            try
            {
                // In query-only mode the banner shows the reason when one is given, with a fixed
                // suffix, or a default sentence when there is none.
                if (Work_Hub.Data.ReadOnlyGate.Enabled)
                {
                    var rsn = Work_Hub.Data.ReadOnlyGate.Reason;
                    txtReadOnlyBanner.Text = App.Language == 0
                        ? (string.IsNullOrWhiteSpace(rsn) ? "وضع الاستعلام فقط — لا يمكن الإدخال أو التعديل حتى تجديد الاشتراك" : rsn + " — وضع الاستعلام فقط، لا يمكن الإدخال أو التعديل حتى التجديد")
                        : (string.IsNullOrWhiteSpace(rsn) ? "Query-only mode — entry and editing resume after renewal" : rsn + " — query-only mode; entry and editing resume after renewal");
                    readOnlyBanner.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch { }
            // Passes a delegate rather than a value, so the device id is read when the
            // pending-replies service needs it.
            Work_Hub.Feedback.PendingReplies.Start(this, () => Work_Hub.Services.FeedbackService.DeviceId);
            Work_Hub.Helpers.RegionalHelper.Load();
            InitializeDashboardLive();
            RefreshWhatsNewBadgeAsync();
            object obj = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Jalnetor\\Work_Hub_HR.13\\setting", "lang", null);
            // Language 0 selects the Arabic strings used throughout; when no value is stored it
            // defaults to 1, the English strings.
            App.Language = ((obj != null) ? Convert.ToInt32(obj) : 1);
            // Runs after the language is set, because it applies the language to the menu and
            // labels.
            InitializeWindow();
            InitTour();
            // Stops the dashboard's live updates when the window closes.
            Closed += (s, e) => { ShutdownDashboardLive(); DropProDash(); };
            lblVersion.Text = "v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3);
            LoadTheme();
            Loadlogo();
            // Ctrl+F12 = فتح نافذة الإبلاغ
            // F11 أو Ctrl+B = إظهار/إخفاء القائمة الجانبية
            InputBindings.Add(new KeyBinding(new Work_Hub.Feedback.SimpleCommand(() => OpenFeedback()), Key.F12, ModifierKeys.Control));
            // The argument is true while the menu is visible, so each press hides a shown menu or
            // shows a hidden one; F11 and Ctrl+B do the same, and true as the second argument
            // saves the new state.
            InputBindings.Add(new KeyBinding(new Work_Hub.Feedback.SimpleCommand(() => SetNavHidden(navControl.Visibility == System.Windows.Visibility.Visible, true)), Key.F11, ModifierKeys.None));
            InputBindings.Add(new KeyBinding(new Work_Hub.Feedback.SimpleCommand(() => SetNavHidden(navControl.Visibility == System.Windows.Visibility.Visible, true)), Key.B, ModifierKeys.Control));
            // Restores the saved menu and taskbar states with save set to false, so startup
            // neither writes the registry again nor re-maximizes the window.
            try { SetNavHidden(Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Jalnetor\\Work_Hub_HR.13\\setting", NavHiddenKey, "0")) == "1", false); } catch { }
            try { SetTaskbarPinned(Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Jalnetor\\Work_Hub_HR.13\\setting", TaskbarPinnedKey, "0")) == "1", false); } catch { }
            // تنبيه الوثائق المنتهية/القاربة بعد اكتمال الإقلاع
            Loaded += async (s, e) => {
                // The steps in this handler run one after another because each is awaited. The
                // expiring-documents popup waits 800 ms and appears only for users allowed to see
                // employee documents.
                try { await System.Threading.Tasks.Task.Delay(800); if (DashAllowed("EmployeeDocumentsForm")) Work_Hub.Windows.Setting.ExpiringDocumentsPopupWindow.ShowIfNeeded(this, true); } catch { }
                // Server verification starts about 5 s after the popup step, so the total time
                // from load adds up.
                try { await System.Threading.Tasks.Task.Delay(5000); await VerifyServerOnceAsync(); } catch { }
                // تطبيق الترقيات المستحقة في الخلفية
                try
                {
                    if (Work_Hub.Services.PromotionApply.Enabled) {
                        Work_Hub.Services.SyncService ps = null;
                        try { if (!string.IsNullOrEmpty(App.dbConns)) ps = new Work_Hub.Services.SyncService(App.dbConns); } catch { }
                        // Promotions run on a thread-pool thread so the UI stays responsive; a
                        // result containing the warning sign is shown to the user, and any other
                        // result is ignored.
                        var pr = await System.Threading.Tasks.Task.Run(() => Work_Hub.Services.PromotionApply.RunDue(ps));
                        if (pr.Contains("⚠"))
                            Dispatcher.Invoke(() => Work_Hub.Tools.msgs.Show(pr));
                    }
                }
                catch { }
                // نشر الإحصائية اليومية في الخلفية
                try { await System.Threading.Tasks.Task.Delay(60000); Work_Hub.Services.HrSnapshotPublisher.PublishDailyInBackground(); } catch { }
            };
        }

        // فحص الخادم مرة واحدة بعد الإقلاع بثوانٍ — يصحح عنوان المزامنة بهدوء
        // يخطر المستخدم فقط إذا تم الإصلاح فعلاً؛ صمت تام إذا الخادم صحيح
        private async Task VerifyServerOnceAsync()
        {
            // Without a company id there is nothing to verify.
            if (App.CompanyId <= 0) return;
            string key = $"ServerVerified_{App.CompanyId}";
            try
            {
                // Any non-empty value under the per-company key means the check already ran; if
                // the registry cannot be read, the method gives up rather than verify.
                if (!string.IsNullOrEmpty(Convert.ToString(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\WorkHub", key, ""))))
                    return; // سبق التحقق
            }
            catch { return; }

            // Only the success flag and the repaired flag are used from the result tuple.
            var (ok, _, _, repaired, _) = await Work_Hub.Helpers.ServerSyncHelper.VerifyServerFromMasterAsync();
            if (!ok) return; // الخادم غير مسجل في الكونفيج — حالة خطأ أخرى

            // The marker is written only after a successful check, so a failed check is tried
            // again on the next launch; the stored date is never read, only whether it is empty.
            try { Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\WorkHub", key, DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)); }
            catch { }

            // The user hears about the check only when something was corrected, because sync keeps
            // the old address until the app restarts.
            if (repaired)
                Dispatcher.Invoke(() => Work_Hub.Tools.msgs.Show(App.Language == 0
                    ? "✅ تم التأكد من خادم الشركة وتصحيحه.\n\nيُرجى إغلاق البرنامج وإعادة فتحه لتعمل المزامنة على الخادم الصحيح."
                    : "✅ The company server has been verified and corrected.\n\nPlease close and reopen the program so sync runs on the correct server."));
        }
        #region Ask Us (contextual assistant)

        

        /// <summary>
        /// Delegates to the public OpenAsk, which other code can also call.
        /// </summary>
        private void BtnAsk_Click(object sender, RoutedEventArgs e) => OpenAsk();

        /// <summary>فتح نافذة «استفسار عن شاشة»</summary>
        public void OpenAsk()
        {
            try
            {
                // Passes the current page title, or an empty string before any page is shown, and
                // blocks the main window until the dialog closes.
                var w = new Work_Hub.Feedback.AskWindow(lblPageTitle?.Text ?? "") { Owner = this };
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region Feedback

        private void BtnFeedback_Click(object sender, RoutedEventArgs e)
        {
            OpenFeedback();
        }

       

        // ════════════ طلب تعديل / استفسار / ميزة وتحسين ════════════

        private void BtnAskProgrammer_Click(object sender, RoutedEventArgs e)
        {
            // These two request windows open non-modal, so the main window stays usable while they
            // are open.
            try { var w = new Work_Hub.Feedback.AskProgrammerWindow(lblPageTitle?.Text ?? "") { Owner = this }; w.Show(); }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        private void BtnMyRequests_Click(object sender, RoutedEventArgs e)
        {
            try { var w = new Work_Hub.Feedback.MyRequestsWindow() { Owner = this }; w.Show(); }
            catch (Exception ex) { Work_Hub.Tools.msgs.Show(ex.Message); }
        }

        /// <summary>فتح نافذة الإبلاغ التلقائية (التقاط الشاشة تلقائياً + اقتراح العنوان من الصفحة الحالية)</summary>
        public void OpenFeedback()
        {
            // With no source window, the capture and owner fall back to the main window.
            OpenFeedback(null);
        }

        /// <summary>ابلاغ عن مشكلة — إن مُرّرت نافذة تُلتقط هي ويُضاف عنوانها، وإلا فهي الرئيسية</summary>
        public void OpenFeedback(System.Windows.Window from)
        {
            bool ar = App.Language == 0;
            try
            {
                var owner = from ?? this;
                // The screenshot is taken before the dialog opens, so the dialog itself is not in
                // the capture.
                var snap = Work_Hub.Services.ScreenCapture.Capture(owner);
                if (snap == null)
                {
                    System.Windows.MessageBox.Show(ar ? "تعذّر التقاط الشاشة." : "Screen capture failed.");
                    return;
                }
                // عنوان الإبلاغ: عنوان الصفحة + (إن وُجدت) عنوان النافذة الممرّرة
                var page = lblPageTitle?.Text ?? "";
                // Joins the page title and the source window title; trimming spaces and the
                // separator removes a dangling separator. Example: an empty page title and a
                // window titled "Payroll" give " › Payroll", which trims to "Payroll".
                if (from != null && !string.IsNullOrWhiteSpace(from.Title)) page = (page + " › " + from.Title.Trim()).Trim(' ', '›');
                // The suggested title is cut to 190 characters.
                if (page.Length > 190) page = page.Substring(0, 190);
                // The owner is the captured window, so the dialog appears over the window being
                // reported.
                var w = new Work_Hub.Feedback.FeedbackWindow(snap, page) { Owner = owner };
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, ar ? "خطأ" : "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        private void Loadlogo()
        {
            // Punch monitoring starts only for a logged-in user; each new punch is marshalled to
            // the UI thread before the status text changes, because it arrives from the attendance
            // service's own thread.
            if (App.UserCode > 0)
            {
                Work_Hub.Services.Devices.FingerprintHub.Instance.Start();
                Work_Hub.Services.Devices.RealTimeAttendanceService.Instance.OnNewPunch += (punch) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (txtStatusLastPunch != null)
                        {
                            txtStatusLastPunch.Text = $"📍 {punch.EmpCode} - {punch.PunchTime:HH:mm}";
                        }
                    });
                };
            }
            try
            {
                // Only the first branding row is used; with no row the company lines and logo keep
                // their current values.
                var branding = Work_Hub.Data.DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM company_branding   ");
                if (branding.Rows.Count == 0) return;

                var b = branding.Rows[0];

                // The Arabic header lines go into comp5 to comp8, the English lines into comp1 to
                // comp4 and the footer into comp9, with null values turned into empty strings.
                App.comp5 = b["line_ar1"]?.ToString() ?? "";
                App.comp6 = b["line_ar2"]?.ToString() ?? "";
                App.comp7 = b["line_ar3"]?.ToString() ?? "";
                App.comp8 = b["line_ar4"]?.ToString() ?? "";
                App.comp1 = b["line_en1"]?.ToString() ?? "";
                App.comp2 = b["line_en2"]?.ToString() ?? "";
                App.comp3 = b["line_en3"]?.ToString() ?? "";
                App.comp4 = b["line_en4"]?.ToString() ?? "";
                App.comp9 = b["line_footer"]?.ToString() ?? "";

                // ==================== تحميل اللوجو ====================
                string logoPath = b["logo_path"]?.ToString() ?? "";

                // Logo bytes stored in the database win over the file path; the file is read only
                // when no bytes are stored and the path exists locally.
                if (b["logo_data"] != DBNull.Value)
                {
                    App.logofile = (byte[])b["logo_data"];
                    App.logofile = (byte[])b["logo_data"];
                }
                else if (!string.IsNullOrEmpty(logoPath) && File.Exists(logoPath))
                {
                    App.logofile = File.ReadAllBytes(logoPath);
                }
               
               
                // A path starting with "/" is passed to the server refresh as well; that call is
                // not awaited, so loading continues without waiting for it.
                if (logoPath.StartsWith("/"))
                {
                     RefreshLogoFromServerAsync(logoPath);
                }
            }
            catch (Exception ex)
            {
                
            }
        }
        public void LoadTheme()
        {
            try
            {
                // The stored value 1, a missing value and a read failure all mean dark mode; only
                // 0 gives light mode.
                App.IsDarkMode = Convert.ToInt32(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Jalnetor\\Work_Hub_HR.13\\setting", "Theme", 1) ?? 1) == 1;
            }
            catch { App.IsDarkMode = true; }
            // Applies the theme to the window chrome, the dashboard and every open tab, in that
            // order.
            ThemeService_ThemeChanged();
            UpdateThemeIcon();
            ApplyDashboardTheme(App.IsDarkMode);
            ApplyThemeToOpenPages(App.IsDarkMode);
        }

        public void SaveTheme()
        {
            // Written as the string "1" or "0", which LoadTheme converts back to an integer.
            Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\Jalnetor\\Work_Hub_HR.13\\setting", "Theme", App.IsDarkMode ? "1" : "0");
        }

        private void BtnTheme_Click(object sender, RoutedEventArgs e)
        {
            // Flip, save, then reload, so the new mode is both kept and applied.
            App.IsDarkMode = !App.IsDarkMode;
            SaveTheme();
            LoadTheme();
        }

        private void ThemeService_ThemeChanged()
        {
            ApplyThemeToWindow();
            UpdateThemeIcon();
        }

        private void UpdateThemeIcon()
        {
            btnTheme.Tag = App.IsDarkMode ? "🌙" : "☀️";
            btnTheme.ToolTip = App.IsDarkMode ? (App.Language == 0 ? "الوضع الداكن" : "Dark Mode") : (App.Language == 0 ? "الوضع الفاتح" : "Light Mode");
        }

        private void ApplyThemeToWindow()
        {
            if (App.IsDarkMode)
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0a0f1f"));
                // Relies on the window layout: a Grid whose second child is the body Grid, and the
                // body's first child is the header Border; if the layout differs, the backgrounds
                // are left alone.
                if (Content is Grid shell && shell.Children.Count > 1 && shell.Children[1] is Grid body)
                {
                    body.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0a0f1f"));
                    if (body.Children[0] is Border hdr) hdr.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1e3a5f"));
                }
                lblPageTitle.Foreground = Brushes.White;
                lblBreadcrumb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#94A3B8"));
                lblDateTime.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#93C5FD"));
                lblWelcomeTitle.Foreground = Brushes.White;
                lblWelcomeSubtitle.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#94A3B8"));
                lblVersion.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#78716C"));
            }
            else
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFF6FF"));
                // خلفية الجسم والهيدر في الوضع الفاتح
                if (Content is Grid shell && shell.Children.Count > 1 && shell.Children[1] is Grid body)
                {
                    body.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFF6FF"));
                    if (body.Children[0] is Border hdr) hdr.Background = Brushes.White;
                }
                lblPageTitle.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0a0f1f"));
                lblBreadcrumb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#78716C"));
                lblDateTime.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2563EB"));
                lblWelcomeTitle.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0a0f1f"));
                lblWelcomeSubtitle.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#78716C"));
                lblVersion.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A8A29E"));
            }
            
            // Side menu and page content get the same mode after the window chrome.
            navControl.ApplyTheme(App.IsDarkMode);
            ApplyThemeToCurrentPage(App.IsDarkMode);
        }

        private void ApplyThemeToCurrentPage(bool isDarkMode)
        {
            // تبويبات متعددة: موضوع كل تبويب على حدة
            if (_tabs.Count > 0) { ApplyThemeToOpenPages(isDarkMode); return; }
     
            if (pageContainer.Content is IThemeable themeableContent)
            {
                themeableContent.ApplyTheme(isDarkMode);
            }
            else if (pageContainer.Content is UserControl userControl)
            {
                // محاولة استدعاء ApplyTheme للـ UserControls اللي ما بتنفذش IThemeable
                var method = userControl.GetType().GetMethod("ApplyTheme");
                // Pages that don't implement IThemeable still get themed when they declare a
                // public ApplyTheme method taking a bool; without one the call is skipped.
                method?.Invoke(userControl, new object[] { isDarkMode });
            }
        }
        #endregion
        #region Initialization
        private void InitializeWindow()
        {
            // Menu and language setup run on the UI thread before the clock timer starts; the jobs
            // below start afterwards.
            LoadUserInfo();
            LoadMenuData();
            ApplyLanguage();
            StartDateTimeTimer();
            // Subscribes to permission reloads so menus and screens react without a restart.
            try { Work_Hub.Helpers.SyncEngine.Instance.OnPermissionsReloaded += OnPermissionsReloadedLive; } catch { }
            // مطابقة الإجازات المُعتمدة في الخلفية بعد إقلاع الواجهة
            System.Threading.Tasks.Task.Run(() => { try { Work_Hub.Services.LeaveStatusService.ReconcileAll(); } catch { } });
            // تطبيق النقل المستحق في الخلفية
            System.Threading.Tasks.Task.Run(() => { try { Work_Hub.Services.TransferApplyService.ReconcileDue(); } catch { } });
            // فتح تلقائي للمستحق من المتابعات
            System.Threading.Tasks.Task.Run(() => { try { Work_Hub.Services.ProSchema.AutoOpenDue(); } catch { } });
            // إشعارات الأصول اليومية للخروج في الخلفية
            System.Threading.Tasks.Task.Run(() => { try { Work_Hub.Services.ItAssetsSchema.NotifyExitDaily(); } catch { } });
            // تصعيد سير العمل في الخلفية
            System.Threading.Tasks.Task.Run(() => { try { Work_Hub.Services.WorkflowEscalation.Run(); } catch { } });
            // إنهاء الخدمة المستحق
            System.Threading.Tasks.Task.Run(() => { try { Work_Hub.Services.ManpowerLeavers.EndDue(string.IsNullOrEmpty(App.dbConns) ? null : new Work_Hub.Services.SyncService(App.dbConns)); } catch { } });
        }
        // تحديث حي عند تغيّر صلاحيات المستخدم: إعادة بناء القائمة
        // وإغلاق التبويبات والصفحة التي أُلغيت صلاحيتها.
        private void OnPermissionsReloadedLive()
        {
            try
            {
                // The reload event can come from a background thread, so the work is queued onto
                // the UI thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        LoadMenuData(); // الشجرة تُبنى من الصلاحيات
                        // ToList takes a snapshot first, so closing tabs inside the loop does not
                        // enumerate a list that is changing.
                        foreach (var tab in _tabs.Where(t => !IsScreenAllowed(t.Form, out _)).ToList()) CloseTab(tab);
                        // With no tabs open, only the single current page needs checking.
                        if (_tabs.Count == 0 && !IsScreenAllowed(_currentForm, out _)) CloseCurrentPage();
                    }
                    catch { }
                }));
            }
            catch { }
        }
        // تُخفى البطاقة عن من لا يملك أيًا من شاشاتها
        private bool DashAllowed(params string[] forms)
        {
            // المدير يملك الكل، وقبل تحميل الصلاحيات لا يُخفى شيء
            if (Work_Hub.Services.PermissionGate.IsAdmin) return true;
            // Until permissions are loaded everything stays visible, so cards don't flicker off at
            // startup.
            if (!Work_Hub.Services.PermissionGate.IsLoaded) return true;
            // A card shows if any of its forms is known in the form-to-module map and allowed;
            // unknown form names count as not allowed, and with no names the result is false.
            foreach (var f in forms) if (_formToModule.ContainsKey(f)
                && IsScreenAllowed(f, out _)) return true;
            return false;
        }
        private void ApplyDashboardPermissions()
        {
            try
            {
                // Each permission is looked up once and reused for every card that depends on the
                // same screen.
                bool emp = DashAllowed("EmployeesListForm");
                bool att = DashAllowed("DailyAttendanceForm");
                bool ep = DashAllowed("ExitPermitListForm");
                DashShow(dashCardEmployees, emp);
                DashShow(dashCardPresent, att);
                DashShow(dashCardLeave, DashAllowed("AllLeaveRequestsForm", "PendingLeaveApprovalsForm"));
                DashShow(dashCardAbsent, att);
                DashShow(dashCardLate, att);
                DashShow(dashCardDepts, DashAllowed("DepartmentsForm"));
                DashShow(dashCardNewHires, emp);
                DashShow(dashCardEmpDocs, DashAllowed("EmployeeDocumentsForm"));
                DashShow(dashCardCompanyDocs, DashAllowed("CompanyDocumentsForm"));
                DashShow(dashCardAttIntegrity, DashAllowed("AttendanceIntegrityForm"));
                DashShow(dashCardExitPermit, ep);
                DashShow(dashCardPassportCo, emp);
                DashShow(dashCardPassportEmp, emp);
                DashShow(dashCardStamp, emp);
                DashShow(dashCardReceipt, emp);
                DashShow(dashCardNeedsAction, emp);
                DashShow(dashCardExitCoverage, ep);
                DashShow(dashCardAppAct, DashAllowed("AppActivationReportForm"));
                // The follow-up card also needs follow-up types to exist, not only the permission.
                DashShow(dashCardPro, _proCardHasTypes && DashAllowed("ProFollowUpForm"));
                bool pay = DashAllowed("EmployeeSalariesForm", "ProcessPayrollForm", "PayslipsForm");
                DashShow(dashCardPayroll, pay);
                // Losing payroll access also re-hides amounts that were revealed, so they don't
                // stay visible.
                if (!pay && _payrollRevealed) { _payrollRevealed = false; UpdatePayrollDisplay(); }
                DashShow(dashCardWeekly, att);
                DashShow(qaImport, DashAllowed("ImportAttendanceForm"));
                DashShow(qaRegister, DashAllowed("FingerprintRegistration"));
                DashShow(qaProcess, DashAllowed("AttendanceProcessing"));
                DashShow(qaDevices, DashAllowed("AttendanceDevicesForm"));
                DashShow(qaReports, att);
                // Rows are repacked after the visibility changes so the remaining cards close up
                // the gaps.
                DashReflow((dashCardEmployees.Parent as Grid));
                DashReflow((dashCardLate.Parent as Grid));
                DashReflow((dashCardExitPermit.Parent as Grid));
                DashReflow((qaImport.Parent as Grid));
                DashHideIfEmpty(dashCardExitCoverage.Parent as Grid);
                DashHideIfEmpty(dashCardWeekly.Parent as Grid);
                // الشريط السفلي للإجراءات السريعة: يظهر إذا بقي فيه زر ظاهر فقط
                dashQuickActions.Visibility = (qaImport.Parent as Grid)?.Visibility ?? Visibility.Visible;
            }
            catch (Exception ex)
            {
            }
        }
        private static void DashShow(System.Windows.UIElement el, bool on)
        {
            if (el != null) el.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        }
        private static void DashReflow(Grid g)
        {
            if (g == null) return;
            var vis = g.Children.OfType<System.Windows.UIElement>().Where(c => c.Visibility == Visibility.Visible).ToList();
            // Visible children are renumbered into consecutive columns, and columns beyond them
            // get zero width. Example: four columns with the second card hidden gives the cards
            // columns 0, 1 and 2, widths 1*, 1*, 1*, 0.
            for (int i = 0; i < vis.Count; i++) Grid.SetColumn(vis[i], i);
            for (int i = 0; i < g.ColumnDefinitions.Count; i++)
                g.ColumnDefinitions[i].Width = i < vis.Count ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            // A row with no visible cards is collapsed entirely.
            g.Visibility = vis.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        private static void DashHideIfEmpty(Grid g)
        {
            if (g == null) return;
            // Unlike DashReflow, this leaves columns untouched and only hides the grid when none
            // of its children are visible.
            g.Visibility = g.Children.OfType<System.Windows.UIElement>().Any(c => c.Visibility == Visibility.Visible)
                ? Visibility.Visible : Visibility.Collapsed;
        }
        private void LoadUserInfo()
        {
            // Falls back to "Administrator" when no user is set; the company and year are shown as
            // "company - year".
            navControl.UserName = App.CurrentUser?.Name ?? "Administrator";
            navControl.CompanyYear = App.CurrentCompany + " - " + App.CurrentYear;
            navControl.Language = App.Language;
        }
        #endregion
    }
}

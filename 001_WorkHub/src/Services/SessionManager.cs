/*
 * Connects IdleWatcher's events to the application's session handling. Initialize subscribes the
 * handlers, starts watching the main window and loads ConfigCache once; Shutdown removes the
 * subscriptions and stops the watcher. Idle-timeout and day-change events each show a message on
 * the main window's dispatcher and then run PerformLogout, which clears the user, opens a login
 * window found by type name and closes the main window. The _logoutInProgress flag keeps a second
 * event from starting another logout until Shutdown clears it.
 */
using System;
using System.Linq;
using System.Windows;
using Work_Hub.Tools;

namespace Work_Hub.Services
{
    /// <summary>
    /// المدير المركزي للجلسات والخمول
    /// يتعامل مع تجدد البيانات وتجديد الجلسات في حالات الخمول الطويل أو تغير اليوم
    /// </summary>
    public static class SessionManager
    {
        private static Window? _mainWindow;
        private static bool _initialized;
        /// <summary>
        /// Set by the first logout path that runs and cleared only by Shutdown, so overlapping
        /// idle, day-change or forced requests show just one message.
        /// </summary>
        private static bool _logoutInProgress;

        /// <summary>تهيئة النظام عند فتح التطبيق الرئيسي</summary>
        public static void Initialize(Window mainWindow)
        {
            if (_initialized) return;

            _mainWindow = mainWindow;

            // تسجيل الأحداث
            IdleWatcher.Instance.OnLogoutRequested += HandleLogoutRequest;
            // ConfigCache also subscribes its own ReloadAll to this event when first created, so
            // each reload request reaches ReloadAll through both subscriptions.
            IdleWatcher.Instance.OnConfigReloadRequested += HandleConfigReload;
            IdleWatcher.Instance.OnDateChanged += HandleDateChanged;

            // بدء المراقبة
            IdleWatcher.Instance.Start(mainWindow);

            // تحميل الإعدادات لأول مرة
            ConfigCache.Instance.ReloadAll();

            // The flag is set only after startup finishes, so an exception above leaves a later
            // Initialize call free to run again.
            _initialized = true;
        }

        /// <summary>إيقاف النظام عند إغلاق التطبيق</summary>
        public static void Shutdown()
        {
            if (!_initialized) return;

            IdleWatcher.Instance.OnLogoutRequested -= HandleLogoutRequest;
            IdleWatcher.Instance.OnConfigReloadRequested -= HandleConfigReload;
            IdleWatcher.Instance.OnDateChanged -= HandleDateChanged;

            IdleWatcher.Instance.Stop();

            _initialized = false;
            _logoutInProgress = false;
        }

        // ==========================================
        // المعالجات
        // ==========================================

        private static void HandleLogoutRequest()
        {
            if (_logoutInProgress) return;
            _logoutInProgress = true;

            // Invoke runs the dialog and the logout on the main window's UI thread and blocks the
            // caller until they finish. With no main window nothing runs.
            _mainWindow?.Dispatcher.Invoke(() =>
            {
                try
                {
                    msgs.Show(App.Language == 0
                        ? "⏰ انتهت صلاحية الجلسة بسبب الخمول الطويل.\n\nسيتم تسجيل الخروج تلقائياً."
                        : "⏰ Session expired due to long inactivity.\n\nLogging out automatically.");

                    PerformLogout();
                }
                catch { }
            });
        }

        private static void HandleConfigReload()
        {
            try
            {
                ConfigCache.Instance.ReloadAll();
            }
            catch { }
        }

        private static void HandleDateChanged(DateTime oldDate, DateTime newDate)
        {
            if (_logoutInProgress) return;
            _logoutInProgress = true;

            _mainWindow?.Dispatcher.Invoke(() =>
            {
                try
                {
                    msgs.Show(App.Language == 0
                        ? $"📅 تم اكتشاف تغير اليوم.\n\nمن: {oldDate:yyyy-MM-dd}\nإلى: {newDate:yyyy-MM-dd}\n\n" +
                          "للحفاظ على دقة البيانات والتأكد من الصلاحيات، " +
                          "سيتم تسجيل الخروج وإعادة الدخول."
                        : $"📅 Date change detected.\n\nFrom: {oldDate:yyyy-MM-dd}\nTo: {newDate:yyyy-MM-dd}\n\n" +
                          "To ensure data accuracy and verify permissions, you will be logged out.");

                    PerformLogout();
                }
                catch { }
            });
        }

        /// <summary>تنفيذ تسجيل الخروج والعودة إلى شاشة تسجيل الدخول</summary>
        public static void PerformLogout()
        {
            try
            {
                // يلغي اشتراكات الخمول ويوقف المراقبة ويصفّر علامة الخروج، فيعمل الخروج التالي بعد الدخول من جديد
                Shutdown();
                IdleWatcher.Instance.Stop();

                App.UserCode = 0;

                if (_mainWindow != null)
                {
                    // Scans every loaded assembly for the first type named LoginWindow or Login
                    // and creates it with its parameterless constructor. If none is found, no
                    // login window opens but the main window still closes.
                    var loginType = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a => a.GetTypes())
                        .FirstOrDefault(t => t.Name == "LoginWindow" || t.Name == "Login");

                    if (loginType != null)
                    {
                        var loginWindow = Activator.CreateInstance(loginType) as Window;
                        loginWindow?.Show();
                    }

                    _mainWindow.Close();
                    _mainWindow = null;
                }

                _initialized = false;
            }
            catch
            {
                // Any exception on this path, including one from loading an assembly's types, ends
                // the whole application.
                Application.Current.Shutdown();
            }
        }

        /// <summary>فرض تسجيل خروج فوري مع رسالة</summary>
        public static void ForceLogout(string reason)
        {
            // Same guard as the event handlers: a forced logout during another logout is ignored,
            // and its reason message is not shown.
            if (_logoutInProgress) return;
            _logoutInProgress = true;

            _mainWindow?.Dispatcher.Invoke(() =>
            {
                msgs.Show(reason);
            PerformLogout();
            });
        }

        /// <summary>تسجيل نشاط (لإعادة ضبط مؤقت الخمول)</summary>
        public static void RecordActivity()
        {
            // Also re-arms the watcher's idle-logout event by clearing its triggered flag.
            IdleWatcher.Instance.RecordActivity();
        }
    }
}

using System;
using System.Windows;
using System.Windows.Threading;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// مراقب الخمول والجلسات المركزي
    /// يراقب نشاط المستخدم، تغير اليوم، تجدد البيانات، وانتهاء الجلسة
    /// </summary>
    public class IdleWatcher
    {
        private static IdleWatcher? _instance;
        public static IdleWatcher Instance => _instance ?? (_instance = new IdleWatcher());

        // ==========================================
        // الإعدادات
        // ==========================================

        /// <summary>وقت إعادة تحميل الكاش (160 دقيقة)</summary>
        private const int CONFIG_RELOAD_MINUTES = 160;
        /// <summary>وقت تسجيل الخروج بسبب الخمول (120 دقيقة)</summary>
        private const int LOGOUT_IDLE_MINUTES = 120;
        /// <summary>فترة الفحص (كل 130 ثانية)</summary>
        private const int CHECK_INTERVAL_SECONDS = 130;

        // ==========================================
        // متغيرات الحالة
        // ==========================================

        private DateTime _lastActivity = DateTime.Now;
        private DateTime _lastConfigReload = DateTime.Now;
        private DateTime _sessionStartDate = DateTime.Today;
        private DateTime _sessionStartTime = DateTime.Now;

        private DispatcherTimer? _timer;
        private bool _isRunning;
        private bool _logoutTriggered;
        private Window? _watchedWindow;

        private IdleWatcher() { }

        // ==========================================
        // الخصائص العامة
        // ==========================================

        /// <summary>تاريخ الجلسة (اليوم عند فتحها) - يحدد اليوم الحالي</summary>
        public DateTime SessionStartDate => _sessionStartDate;

        /// <summary>وقت فتح التطبيق الحالي</summary>
        public DateTime SessionStartTime => _sessionStartTime;

        /// <summary>آخر نشاط للمستخدم</summary>
        public DateTime LastActivity => _lastActivity;

        /// <summary>مدة الجلسة الحالية</summary>
        public TimeSpan SessionDuration => DateTime.Now - _sessionStartTime;

        /// <summary>مدة الخمول الحالية</summary>
        public TimeSpan IdleDuration => DateTime.Now - _lastActivity;

        // ==========================================
        // الأحداث
        // ==========================================

        /// <summary>يُطلق عند الحاجة لإعادة تحميل Config</summary>
        public event Action? OnConfigReloadRequested;

        /// <summary>يُطلق عند الحاجة لتسجيل الخروج</summary>
        public event Action? OnLogoutRequested;

        /// <summary>يُطلق عند تغير اليوم (تجديد الجلسة)</summary>
        public event Action<DateTime, DateTime>? OnDateChanged;

        // ==========================================
        // الإعدادات
        // ==========================================

        /// <summary>تشغيل المراقب</summary>
        public void Start(Window window)
        {
            // While running, a second Start is ignored, even for another window. This keeps
            // handlers from being attached twice; call Stop first to switch windows.
            if (_isRunning) return;

            _watchedWindow = window;
            _sessionStartDate = DateTime.Today;
            _sessionStartTime = DateTime.Now;
            _lastActivity = DateTime.Now;
            _lastConfigReload = DateTime.Now;
            _logoutTriggered = false;

            // تسجيل أحداث النشاط
            window.PreviewMouseMove += OnUserActivity;
            // Preview events tunnel through the window, so input on any child control counts as
            // activity.
            window.PreviewMouseDown += OnUserActivity;
            window.PreviewKeyDown += OnUserActivity;
            window.PreviewMouseWheel += OnUserActivity;
            window.Activated += OnWindowActivated;

            // التايمر
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(CHECK_INTERVAL_SECONDS)
            };
            _timer.Tick += OnTimerTick;
            _timer.Start();

            _isRunning = true;
        }

        /// <summary>إيقاف المراقب</summary>
        public void Stop()
        {
            if (!_isRunning) return;

            _timer?.Stop();
            // Dropped so that a later Start builds a new timer rather than restarting this one.
            _timer = null;

            if (_watchedWindow != null)
            {
                _watchedWindow.PreviewMouseMove -= OnUserActivity;
                _watchedWindow.PreviewMouseDown -= OnUserActivity;
                _watchedWindow.PreviewKeyDown -= OnUserActivity;
                _watchedWindow.PreviewMouseWheel -= OnUserActivity;
                _watchedWindow.Activated -= OnWindowActivated;
                _watchedWindow = null;
            }

            _isRunning = false;
        }

        /// <summary>إعادة تعيين الجلسة (بعد تجديد الجلسة)</summary>
        public void ResetSession()
        {
            // Only restarts the clocks and re-arms logout. The timer and window handlers are left
            // untouched.
            _sessionStartDate = DateTime.Today;
            _sessionStartTime = DateTime.Now;
            _lastActivity = DateTime.Now;
            _lastConfigReload = DateTime.Now;
            _logoutTriggered = false;
        }

        // ==========================================
        // معالجات الأحداث
        // ==========================================

        private void OnUserActivity(object sender, EventArgs e)
        {
            _lastActivity = DateTime.Now;
        }

        private void OnWindowActivated(object sender, EventArgs e)
        {
        }

        /// <summary>تسجيل نشاط يدوي (من SessionManager)</summary>
        public void RecordActivity()
        {
            _lastActivity = DateTime.Now;
            _logoutTriggered = false;
        }

        // ==========================================
        // محرك الفحص (كل 130 ثانية)
        // ==========================================

        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                var now = DateTime.Now;
                var today = DateTime.Today;

                // 1. فحص تغير اليوم (أولوية عالية)
                if (today != _sessionStartDate)
                {
                    // The stored date is advanced before the event is raised, so a throwing
                    // handler cannot make the same change fire again on every tick. The idle and
                    // reload checks are skipped for this tick and run at the next one.
                    var oldDate = _sessionStartDate;
                    _sessionStartDate = today;
                    OnDateChanged?.Invoke(oldDate, today);
                    return; // لا حاجة للمزيد
                }

                // 2. فحص انتهاء الجلسة بسبب الخمول
                var idleMinutes = (now - _lastActivity).TotalMinutes;

                // _logoutTriggered makes the request fire once per idle period. Without it, every
                // tick after 120 idle minutes would raise it again. Only RecordActivity,
                // ResetSession or Start clear it; mouse and keyboard input do not.
                if (!_logoutTriggered && idleMinutes >= LOGOUT_IDLE_MINUTES)
                {
                    _logoutTriggered = true;
                    OnLogoutRequested?.Invoke();
                    return;
                }

                // 3. فحص تجدد الإعدادات (كل 160 دقيقة)
                if ((now - _lastConfigReload).TotalMinutes >= CONFIG_RELOAD_MINUTES)
                {
                    // The timestamp is updated before raising, so a failing reload handler does
                    // not cause a retry every 130 seconds.
                    _lastConfigReload = now;
                    OnConfigReloadRequested?.Invoke();
                }
            }
            catch
            {
                // لا تُفشل الفحص الدوري
            }
        }

        // ==========================================
        // دوال التحقق اليدوي
        // ==========================================

        /// <summary>التحقق الفوري من حالة الجلسة</summary>
        public bool IsSessionFresh()
        {
            // Uses the same 120-minute threshold as the timer but changes no state and raises no
            // events.
            var today = DateTime.Today;
            var now = DateTime.Now;

            // تغير اليوم = جلسة منتهية
            if (today != _sessionStartDate)
                return false;

            // خمول طويل = جلسة منتهية
            if ((now - _lastActivity).TotalMinutes >= LOGOUT_IDLE_MINUTES)
                return false;

            return true;
        }

        /// <summary>الوقت المتبقي قبل تسجيل الخروج بسبب الخمول</summary>
        public int MinutesUntilLogout
        {
            get
            {
                var idle = (DateTime.Now - _lastActivity).TotalMinutes;
                // Partial minutes are truncated. With 30.9 idle minutes the result is 120 − 30 =
                // 90. The value never goes below 0.
                var remaining = LOGOUT_IDLE_MINUTES - (int)idle;
                return remaining > 0 ? remaining : 0;
            }
        }
    }
}

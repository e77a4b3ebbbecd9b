using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// يجعل شاشة القائمة تتحدث وحدها بعد أي عملية (إضافة/تعديل/حذف) أو سحب من السيرفر.
    ///
    /// الفكرة: كل شاشة كانت تحمل قائمتها مرة واحدة في <c>Loaded</c> وتخزنها مؤقتاً،
    /// فلا يظهر السجل الجديد إلا بعد الخروج والدخول. هذا الصنف يربط الشاشة مباشرة
    /// بما يصلها من سيرفر الشركة، ويدمج عدة تغييرات في إعادة تحميل واحدة
    /// لأن المحرك يدفع الصفوف دفعات فلا يعاد الجدول في كل دفعة.
    /// </summary>
    public sealed class LiveRefresh : IDisposable
    {
        private readonly HashSet<string> _tables;
        private readonly Action<int, string> _onChanged;
        private readonly Dispatcher _dispatcher;
        private readonly DispatcherTimer _timer;
        private readonly object _lock = new();

        private int _accumulated;
        private readonly HashSet<string> _changed = new(StringComparer.OrdinalIgnoreCase);

        public LiveRefresh(Dispatcher dispatcher, Action<int, string> onChanged, params string[] tables)
        {
            _dispatcher = dispatcher;
            _onChanged = onChanged;
            // An empty table list means updates from every table trigger a refresh. Names are
            // matched ignoring case.
            _tables = new HashSet<string>(tables ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);

            // Background priority lets the tick run after pending UI work.
            _timer = new DispatcherTimer(DispatcherPriority.Background, dispatcher)
            {
                Interval = TimeSpan.FromSeconds(2)
            };
            _timer.Tick += (s, e) =>
            {
                // Stopping first makes the timer one-shot. The next batch after a refresh starts a
                // new two-second window.
                _timer.Stop();
                Fire();
            };

            // The delegate is kept in a field so Dispose can unsubscribe the very same instance.
            _handler = OnData;
            try { SyncEngine.Instance.OnDataUpdated += _handler; }
            catch { /* المزامنة غير مهيأة: البرنامج يعمل من قاعدة L2 مباشرة */ }
        }

        private readonly Action<string, int> _handler;

        private void OnData(string table, int rows)
        {
            if (_disposed || rows <= 0) return;
            string t = table ?? "";
            if (_tables.Count > 0 && !_tables.Contains(t)) return;

            // OnData can arrive on the sync thread while Fire runs on the UI thread. The lock
            // keeps the counter and the table set consistent.
            lock (_lock)
            {
                _accumulated += rows;
                _changed.Add(t);
            }

            // نشغّل المؤقت في خيط الواجهة إن لم يكن يعمل ليُدمج كل ما يصل خلال ثانيتين في تحديث واحد
            try
            {
                _dispatcher?.BeginInvoke((Action)(() =>
                {
                    if (_disposed) return;
                    if (!_timer.IsEnabled) _timer.Start();
                    // لا يُعاد تشغيله عند كل دفعة: التحديث يجري بعد ثانيتين من أول دفعة
                }));
            }
            catch { }
        }

        /// <summary>
        /// For example, batches of 10, 5 and 20 rows across two tables within two seconds give one
        /// callback with 35 and both table names.
        /// </summary>
        private void Fire()
        {
            if (_disposed) return;

            int rows;
            string tables;
            lock (_lock)
            {
                rows = _accumulated;
                _accumulated = 0;
                tables = string.Join("، ", _changed);
                _changed.Clear();
            }
            // With nothing accumulated, the callback is skipped.
            if (rows <= 0) return;

            try { _onChanged?.Invoke(rows, tables); }
            catch { }
        }

        private bool _disposed;
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try { _timer.Stop(); } catch { }
            // Unsubscribing stops the engine's singleton from holding this screen alive.
            try { if (_handler != null) SyncEngine.Instance.OnDataUpdated -= _handler; } catch { }
        }
    }
}

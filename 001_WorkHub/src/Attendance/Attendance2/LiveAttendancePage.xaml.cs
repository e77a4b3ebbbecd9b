/*
 * Shows a live, newest-first feed of attendance punches and a few device and punch counters, fed
 * by the shared RealTimeAttendanceService instance. The constructor checks page access first and
 * then does all of its setup: it binds the grid to _liveFeed, applies language and theme, attaches
 * the service's three event handlers, starts a 2-second stats timer, seeds the feed with up to 50
 * of today's punches from the database, and starts the service if it is not running. Service
 * events and timer ticks arrive off the UI thread, so each handler goes through Dispatcher.Invoke
 * before it touches _liveFeed or controls. Cleanup, run on Unloaded or by the close button, stops
 * the timer and detaches the handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services.Devices;

namespace Work_Hub.Attendance.Attendance2
{
    // ============================================================
    // PUNCH ITEM MODEL
    // ============================================================
    public class LivePunchItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Shown as HH:mm:ss in the last-punch box and compared by date against DateTime.Today when
        /// UpdateStats counts today's punches.
        /// </summary>
        public DateTime PunchTime { get; set; }
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public string InOutLabel { get; set; } = ""; // دخول/خروج
        public string VerifyLabel { get; set; } = ""; // بصمة/كارت/وجه
        public string DeviceName { get; set; } = "";
        /// <summary>
        /// Holds 0 when the seeded row has a NULL device_id, and GetDeviceName returns an empty
        /// name for 0.
        /// </summary>
        public int DeviceId { get; set; }
    }

    // ============================================================
    // LIVE ATTENDANCE PAGE
    // ============================================================
    public partial class LiveAttendancePage : UserControl, IThemeable
    {
        #region Fields

        /// <summary>
        /// Bound to the grid and kept newest-first: live punches are inserted at index 0, and
        /// seeded rows are appended in descending time order, so index 0 is always the latest.
        /// </summary>
        private ObservableCollection<LivePunchItem> _liveFeed = new();
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler must
        /// marshal to the UI thread.
        /// </summary>
        private System.Timers.Timer? _statsTimer;
        /// <summary>
        /// 0 selects Arabic texts and right-to-left layout, and any other value selects English. It
        /// is read once, so labels built earlier keep their language.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        // Limit feed size
        private const int MAX_FEED_SIZE = 200;

        #endregion

        #region Constructor

        public LiveAttendancePage()
        {
            // The named controls used below exist only after InitializeComponent has run.
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // ★ تحقق من صلاحية الوصول للصفحة
            if (!Services.PermissionGate.RequireAccess(this, "attendance", autoClose: true))
                return; // تم رفض الوصول - الصفحة لم تتحمل

            // بعد تحميل الصفحة، طبّق الصلاحيات على الأزرار
            Loaded += (s, e) =>
            {
                // Button permissions are applied in Loaded, after the page's buttons have been
                // created.
                Services.PermissionGate.ApplyToButtons(this, "attendance");
            };

            // The binding is set before LoadTodayPunches so that the seeded rows appear as they
            // are added.
            dgLive.ItemsSource = _liveFeed;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // ---------- Subscribe to events ----------
            RealTimeAttendanceService.Instance.OnNewPunch += OnNewPunch;
            // Connect and disconnect events both only refresh the counters.
            RealTimeAttendanceService.Instance.OnDeviceConnected += OnDeviceConnected;
            RealTimeAttendanceService.Instance.OnDeviceDisconnected += OnDeviceDisconnected;

            // ---------- Stats refresh timer ----------
            _statsTimer = new System.Timers.Timer(2000);
            _statsTimer.Elapsed += (s, e) =>
            {
                // Invoke blocks the timer thread until UpdateStats has finished on the UI thread.
                Dispatcher.Invoke(() => UpdateStats());
            };
            _statsTimer.AutoReset = true;
            _statsTimer.Start();

            // ---------- Load today's recent punches ----------
            LoadTodayPunches();
            // Called once right after seeding so the counters are filled at once rather than after
            // the first 2-second tick.
            UpdateStats();

            // ---------- Start service if not running ----------
            if (!RealTimeAttendanceService.Instance.IsRunning)
            {
                // The service is a shared instance, so it is only started when it is not running
                // already.
                RealTimeAttendanceService.Instance.Start();
            }

            // BtnClose_Click also calls Cleanup, so Cleanup can run twice. Its try block covers
            // the second call.
            Unloaded += (s, e) => Cleanup();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The service calls this from its own thread. Names are looked up in the database per
        /// punch, the item goes to the top, and the feed is trimmed. Any exception is swallowed, so
        /// a failed punch is simply not shown.
        /// </summary>
        private void OnNewPunch(DevicePunchRecord punch)
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    // Falls back to the raw code when no employee row is found.
                    string empName = GetEmployeeName(punch.EmpCode);
                    string deviceName = GetDeviceName(punch.DeviceId);

                    // InOutLabel and VerifyLabel are taken as the record supplies them, while
                    // seeded rows get labels mapped in LoadTodayPunches.
                    var item = new LivePunchItem
                    {
                        PunchTime = punch.PunchTime,
                        EmpCode = punch.EmpCode,
                        EmpName = empName,
                        InOutLabel = punch.InOutLabel,
                        VerifyLabel = punch.VerifyLabel,
                        DeviceName = deviceName,
                        DeviceId = punch.DeviceId
                    };

                    // Add to top of the list
                    _liveFeed.Insert(0, item);

                    // Limit size
                    while (_liveFeed.Count > MAX_FEED_SIZE)
                    {
                        // Removing from the end drops the oldest entries. For example, a 200-item
                        // feed grows to 201 on insert, and one removal brings it back to 200.
                        _liveFeed.RemoveAt(_liveFeed.Count - 1);
                    }

                    // Hide empty state
                    emptyState.Visibility = Visibility.Collapsed;

                    // Update feed count
                    txtFeedCount.Text = _language == 0
                        ? $"{_liveFeed.Count} بصمة"
                        : $"{_liveFeed.Count} punches";

                    // Update last punch time
                    txtLastPunchTime.Text = punch.PunchTime.ToString("HH:mm:ss");

                    // Pulse the indicator
                    FlashIndicator();
                }
                catch { }
            });
        }

        /// <summary>
        /// The device id and name are not displayed; the counters are recomputed from the service.
        /// </summary>
        private void OnDeviceConnected(int deviceId, string deviceName)
        {
            Dispatcher.Invoke(() => UpdateStats());
        }

        private void OnDeviceDisconnected(int deviceId, string deviceName, string error)
        {
            Dispatcher.Invoke(() => UpdateStats());
        }

        /// <summary>
        /// Turns the indicator lime, then restores its color after 300 ms through a one-shot
        /// DispatcherTimer. Each punch creates its own timer, so during a burst the color is
        /// restored 300 ms after each punch.
        /// </summary>
        private void FlashIndicator()
        {
            try
            {
                liveIndicator.Fill = new SolidColorBrush(Colors.Lime);
                var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
                timer.Tick += (s, e) =>
                {
                    // The timer is stopped first so the tick runs only once.
                    timer.Stop();
                    liveIndicator.Fill = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#22C55E"));
                };
                timer.Start();
            }
            catch { }
        }

        #endregion

        #region Stats

        /// <summary>
        /// Device counts come from the service, but today's count is taken only from the feed, so
        /// it is at most 200 and drops to 0 after Clear. After midnight, items from the previous
        /// day stop counting on the next tick. Errors leave the previous texts in place.
        /// </summary>
        private void UpdateStats()
        {
            try
            {
                int active = RealTimeAttendanceService.Instance.ActiveDevicesCount;
                int failed = RealTimeAttendanceService.Instance.FailedDevicesCount;

                txtActiveDevsCount.Text = active.ToString();
                txtFailedDevsCount.Text = failed.ToString();

                // Today's punches count (from feed)
                int todayCount = _liveFeed.Count(p => p.PunchTime.Date == DateTime.Today);
                txtTodayCount.Text = todayCount.ToString();

                // Status
                if (RealTimeAttendanceService.Instance.IsRunning)
                {
                    txtLiveStatus.Text = _language == 0 ? "مباشر" : "Live";
                    txtLiveStatus.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#22C55E"));
                }
                else
                {
                    txtLiveStatus.Text = _language == 0 ? "متوقف" : "Stopped";
                    txtLiveStatus.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#EF4444"));
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads at most 50 of today's punches, newest first. The LEFT JOINs keep punches with no
        /// matching employee or device, whose names then come back as DBNull. A failure part-way
        /// leaves the rows already added in the feed.
        /// </summary>
        private void LoadTodayPunches()
        {
            try
            {
                // Load recent punches from raw_punche (LEFT JOIN for employee name)
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT TOP 50 rp.emp_code, rp.punch_time, rp.in_out_mode, rp.verify_mode,
                           rp.device_id,
                           e.full_name_ar, e.full_name_en,
                           ad.device_name
                    FROM raw_punche rp
                    LEFT JOIN employees e ON rp.emp_code = e.emp_code
                    LEFT JOIN attendance_devices ad ON rp.device_id = ad.code
                    WHERE CAST(rp.punch_time AS DATE) = CAST(GETDATE() AS DATE)
                    ORDER BY rp.punch_time DESC");

                foreach (System.Data.DataRow row in dt.Rows)
                {
                    // NULL modes become 0. For example, a NULL in_out_mode gives io = 0 and
                    // therefore the check-in label.
                    int vm = row["verify_mode"] != DBNull.Value ? Convert.ToInt32(row["verify_mode"]) : 0;
                    int io = row["in_out_mode"] != DBNull.Value ? Convert.ToInt32(row["in_out_mode"]) : 0;

                    _liveFeed.Add(new LivePunchItem
                    {
                        EmpCode = row["emp_code"]?.ToString()?.Trim() ?? "",
                        EmpName = row["full_name_ar"] != DBNull.Value
                                  ? row["full_name_ar"]?.ToString()?.Trim() ?? ""
                                  : row["full_name_en"]?.ToString()?.Trim() ?? "",
                        PunchTime = Convert.ToDateTime(row["punch_time"]),
                        InOutLabel = io switch
                        {
                            0 => _language == 0 ? "حضور" : "Check-In",
                            1 => _language == 0 ? "انصراف" : "Check-Out",
                            _ => $"Mode-{io}"
                        },
                        VerifyLabel = vm switch
                        {
                            0 => _language == 0 ? "كلمة سر" : "Password",
                            1 => _language == 0 ? "بصمة" : "Fingerprint",
                            2 => _language == 0 ? "بطاقة" : "Card",
                            15 => _language == 0 ? "وجه" : "Face",
                            _ => $"Type-{vm}"
                        },
                        DeviceName = row["device_name"]?.ToString()?.Trim() ?? "",
                        DeviceId = row["device_id"] != DBNull.Value
                                    ? Convert.ToInt32(row["device_id"]) : 0
                    });
                }

                // With no rows, the empty-state element keeps its initial visibility and the count
                // text is not set.
                if (_liveFeed.Count > 0)
                {
                    emptyState.Visibility = Visibility.Collapsed;
                    txtFeedCount.Text = _language == 0
                        ? $"{_liveFeed.Count} بصمة"
                        : $"{_liveFeed.Count} punches";

                    // Last punch
                    var lastP = _liveFeed.First();
                    // First() is the newest row because the query orders by punch_time descending.
                    txtLastPunchTime.Text = lastP.PunchTime.ToString("HH:mm:ss");
                }
            }
            catch { }
        }

        /// <summary>
        /// ISNULL prefers the Arabic name over the English one. The code itself is returned when
        /// there is no row or an error occurs. If both names are NULL, the cell is DBNull with
        /// empty text, so an empty string is returned rather than the code.
        /// </summary>
        private string GetEmployeeName(string empCode)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT TOP 1 ISNULL(full_name_ar, full_name_en) AS name 
                       FROM employees WHERE emp_code = N'{DatabaseHelper.SafeString(empCode)}'");

                if (dt.Rows.Count > 0)
                    return dt.Rows[0]["name"]?.ToString()?.Trim() ?? empCode;
            }
            catch { }
            return empCode;
        }

        private string GetDeviceName(int deviceId)
        {
            // Skips the query for id 0, the value used for punches without a device.
            if (deviceId == 0) return "";

            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT TOP 1 device_name FROM attendance_devices WHERE code = {deviceId}");

                if (dt.Rows.Count > 0)
                    return dt.Rows[0]["device_name"]?.ToString()?.Trim() ?? "";
            }
            catch { }
            return "";
        }

        #endregion

        #region Button Click Handlers

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing resets the feed and its count text. The last-punch time stays as it was,
            // and today's count updates on the next timer tick.
            _liveFeed.Clear();
            emptyState.Visibility = Visibility.Visible;
            txtFeedCount.Text = _language == 0 ? "0 بصمة" : "0 punches";
        }

        /// <summary>
        /// Restarts the shared service: Stop, a 500 ms wait on the calling UI thread, then Start.
        /// When it is not running, it is simply started.
        /// </summary>
        private void BtnRefreshDevices_Click(object sender, RoutedEventArgs e)
        {
            if (RealTimeAttendanceService.Instance.IsRunning)
            {
                RealTimeAttendanceService.Instance.Stop();
                System.Threading.Thread.Sleep(500);
            }
            RealTimeAttendanceService.Instance.Start();
            UpdateStats();
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            Windows.ScreenHelp.Show(this, null);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Handlers are detached before the page leaves its host.
            Cleanup();
            // Close via desktop's CloseCurrentPage
            if (Window.GetWindow(this) is desktop desktop)
            {
                // The page is closed through the window only when the window is a desktop.
                // Otherwise a ContentControl parent has its content cleared, and with neither the
                // page stays where it is.
                desktop.CloseCurrentPage();
            }
            else if (Parent is ContentControl cc)
            {
                cc.Content = null;
            }
        }

        #endregion

        #region Theme & Language

        /// <summary>
        /// Also called from the constructor. It swaps brush objects in the page's own Resources for
        /// dark or light values and sets the grid background directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                mainGrid.Background = BZ("#0F172A");

                Resources["PageBackgroundBrush"] = BZ("#0F172A");
                Resources["CardBackgroundBrush"] = BZ("#1E293B");
                Resources["LabelForegroundBrush"] = BZ("#94A3B8");
                Resources["ValueForegroundBrush"] = BZ("#E2E8F0");
                Resources["GridHeaderBrush"] = BZ("#334155");
                Resources["GridRowBrush"] = BZ("#1E293B");
                Resources["GridAltRowBrush"] = BZ("#273548");
                Resources["GridTextBrush"] = BZ("#E2E8F0");
            }
            else
            {
                mainGrid.Background = BZ("#F1F5F9");

                Resources["PageBackgroundBrush"] = BZ("#F1F5F9");
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["LabelForegroundBrush"] = BZ("#64748B");
                Resources["ValueForegroundBrush"] = BZ("#1E293B");
                Resources["GridHeaderBrush"] = BZ("#475569");
                Resources["GridRowBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"] = BZ("#F8FAFC");
                Resources["GridTextBrush"] = BZ("#1E293B");
            }

            // Makes the grid regenerate its rows after the brush resources have been replaced.
            dgLive.Items.Refresh();
        }

        /// <summary>
        /// Creates a new brush from a hex color string on each call. ColorConverter throws on text
        /// it cannot parse.
        /// </summary>
        private SolidColorBrush BZ(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets layout direction, fixed captions and column headers for the current _language.
        /// Counts and status texts are set elsewhere with the same check.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "الحضور الفوري";
                txtPageSubtitle.Text = "عرض البصمات لحظياً من كل الأجهزة";
                txtTodayLabel.Text = "بصمات اليوم";
                txtActiveDevsLabel.Text = "أجهزة متصلة";
                txtFailedDevsLabel.Text = "أجهزة منفصلة";
                txtLastPunchLabel.Text = "آخر بصمة";
                lblFeedTitle.Text = "البث المباشر للبصمات";
                txtEmptyTitle.Text = "في انتظار البصمات...";
                txtEmptyDesc.Text = "ستظهر البصمات هنا فور حدوثها";
                txtHint.Text = "💡 الخدمة تعمل في الخلفية - الأجهزة المنقطعة سيتم إعادة الاتصال بها تلقائياً";

                colTime.Header = "الوقت";
                colDate.Header = "التاريخ";
                colEmpCode.Header = "كود";
                colEmpName.Header = "الموظف";
                colInOut.Header = "النوع";
                colVerify.Header = "طريقة";
                colDevice.Header = "الجهاز";
                colStatus.Header = "الحالة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Live Attendance";
                txtPageSubtitle.Text = "Real-time punches from all devices";
                txtTodayLabel.Text = "Today's Punches";
                txtActiveDevsLabel.Text = "Active Devices";
                txtFailedDevsLabel.Text = "Disconnected";
                txtLastPunchLabel.Text = "Last Punch";
                lblFeedTitle.Text = "Live Punches Feed";
                txtEmptyTitle.Text = "Waiting for punches...";
                txtEmptyDesc.Text = "Punches will appear here in real-time";
                txtHint.Text = "💡 Service running in background - disconnected devices will auto-reconnect";

                colTime.Header = "Time";
                colDate.Header = "Date";
                colEmpCode.Header = "Code";
                colEmpName.Header = "Employee";
                colInOut.Header = "Type";
                colVerify.Header = "Method";
                colDevice.Header = "Device";
                colStatus.Header = "Status";
            }
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Detaching matters because the shared service's events hold references to this page.
        /// Without it, the page would stay reachable and keep handling punches after it closes.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                _statsTimer?.Stop();
                _statsTimer?.Dispose();

                RealTimeAttendanceService.Instance.OnNewPunch -= OnNewPunch;
                RealTimeAttendanceService.Instance.OnDeviceConnected -= OnDeviceConnected;
                RealTimeAttendanceService.Instance.OnDeviceDisconnected -= OnDeviceDisconnected;
            }
            catch { }
        }

        #endregion
    }
}

/*
 * Drives the main window's live dashboard: clock and background timers, window chrome buttons,
 * biometric and attendance counters, a seven-day attendance chart, a live punch feed, theme
 * brushes and quick-action navigation. InitializeDashboardLive subscribes to
 * RealTimeAttendanceService events and starts a 30-second System.Timers.Timer that marshals
 * RefreshDashboardStats onto the UI thread. RefreshDashboardStats fans out to the stats, chart,
 * feed and service-status methods, which read the database through DatabaseHelper.ExecuteQuery and
 * the service's in-memory device counts. Punch events update the status bar, prepend a card to
 * liveFeedContainer and bump the today counter, which the next timed refresh overwrites with the
 * database count. ShutdownDashboardLive undoes the subscriptions and stops that timer.
 */
using System;
using System.Data;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Services.Devices;

namespace Work_Hub
{
    public partial class desktop : Window
    {
        // ===== Date/Time =====
        private void StartDateTimeTimer()
        {
            // DispatcherTimer ticks on the UI thread, so the tick can write lblDateTime directly;
            // the call right after Start fills the label at once instead of leaving it empty for
            // the first 30 seconds.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            timer.Tick += (s, e) => UpdateDateTime();
            timer.Start();
            UpdateDateTime();

            // Travel countdown notifications — check now, then every hour
            try { Work_Hub.Helpers.TravelNotificationService.CheckAndSendAlerts(); } catch { }
            var travelTimer = new DispatcherTimer { Interval = TimeSpan.FromHours(1) };
            travelTimer.Tick += (s, e) =>
            {
                try { Work_Hub.Helpers.TravelNotificationService.CheckAndSendAlerts(); } catch { }
            };
            travelTimer.Start();

            // Auto-send birthday wishes and probation notices. First check shortly after launch,
            // then re-check every 15 minutes.
            var birthdayTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(2) };
            // The first tick comes two minutes after start; that tick then sets Interval to 15
            // minutes, so every later tick is 15 minutes apart. Each auto-run has its own try, so
            // a failure in the birthday run does not skip the probation run.
            birthdayTimer.Tick += (s, e) =>
            {
                birthdayTimer.Interval = TimeSpan.FromMinutes(15);
                try { Work_Hub.Windows.BirthdayWishes.RunAutoIfDue(); } catch { }
                try { Work_Hub.Windows.ProbationNotices.RunAutoIfDue(); } catch { }
            };
            birthdayTimer.Start();
        }
        private void UpdateDateTime()
        {
            // When App.Language is 0 the Arabic-style pattern is used, otherwise an English-style
            // one; both give weekday, day, month, year and 24-hour time, formatted with the
            // current culture.
            lblDateTime.Text = DateTime.Now.ToString(App.Language == 0 ? "dddd، d MMMM yyyy - HH:mm" : "ddd, MMM d, yyyy - HH:mm");
        }

        // ===== Window Controls =====
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the ButtonState check guards the
            // call.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        private void BtnMaximize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Both attendance services are stopped before Shutdown, and only when the user
            // confirms; a declined prompt leaves everything running.
            if (Work_Hub.Tools.msk_ask.Show(App.Language == 0 ? "هل تريد الخروج؟" : "Do you want to exit?"))
            {
                // Cleanup Dashboard
                FingerprintHub.Instance.Stop();
                RealTimeAttendanceService.Instance.Stop();

                System.Windows.Application.Current.Shutdown();
            }
        }

        // ===== Dashboard Live Methods =====
        public void InitializeDashboardLive()
        {
            // Each call adds the three handlers again and creates a new timer in _dashboardTimer;
            // ShutdownDashboardLive removes one set of handlers and stops only the timer currently
            // held there.
            try
            {
                // Subscribe to real-time punch notifications
                RealTimeAttendanceService.Instance.OnNewPunch += OnNewPunchReceived;
                RealTimeAttendanceService.Instance.OnDeviceConnected += OnDeviceStatusChanged;
                RealTimeAttendanceService.Instance.OnDeviceDisconnected += OnDeviceStatusFailed;

                // Start refresh timer (every 30 seconds)
                _dashboardTimer = new System.Timers.Timer(30000);
                // Elapsed is raised on a thread-pool thread, so the refresh is marshalled with
                // Dispatcher.Invoke because the labels and bars it touches belong to the UI
                // thread.
                _dashboardTimer.Elapsed += (s, e) => Dispatcher.Invoke(RefreshDashboardStats);
                _dashboardTimer.AutoReset = true;
                _dashboardTimer.Start();

                // Initial load
                RefreshDashboardStats();

                // Update footer user
                if (txtFooterUser != null) txtFooterUser.Text = "👤 " + (App.UserName ?? "المستخدم");

                // Update welcome user
                if (lblWelcomeUser != null) lblWelcomeUser.Text = "🟢 مرحباً، " + (App.UserName ?? "المستخدم");

                // The user labels fall back to Arabic text when App.UserName is null; any
                // exception in setup is written to the console and the dashboard is left partly
                // initialised.
                UpdateBioServiceStatus();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"InitializeDashboardLive: {ex.Message}");
            }
        }

        /// <summary>
        /// Stop, Dispose and then null means a second call is harmless: the null-conditional calls
        /// skip the timer and removing handlers that are no longer attached does nothing.
        /// </summary>
        public void ShutdownDashboardLive()
        {
            try
            {
                _dashboardTimer?.Stop();
                _dashboardTimer?.Dispose();
                _dashboardTimer = null;

                RealTimeAttendanceService.Instance.OnNewPunch -= OnNewPunchReceived;
                RealTimeAttendanceService.Instance.OnDeviceConnected -= OnDeviceStatusChanged;
                RealTimeAttendanceService.Instance.OnDeviceDisconnected -= OnDeviceStatusFailed;
            }
            catch { }
        }

        private void OnNewPunchReceived(DevicePunchRecord punch)
        {
            // The service raises this event outside the UI code, so all control updates run inside
            // Dispatcher.Invoke; any exception is swallowed so one bad punch does not break later
            // ones.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    // Update status bar
                    if (txtStatusLastPunch != null)
                    {
                        // GetEmployeeName runs a database query per punch and falls back to the
                        // code itself, so the status bar always shows something.
                        var empName = GetEmployeeName(punch.EmpCode);
                        txtStatusLastPunch.Text = $"📍 {empName} ({punch.EmpCode}) - {punch.PunchTime:HH:mm:ss}";
                        txtStatusLastPunch.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }

                    // Add to live feed
                    AddPunchToLiveFeed(punch);

                    // Update today's punch count
                    if (lblTodayPunches != null && int.TryParse(lblTodayPunches.Text, out var count))
                    {
                        // The counter is incremented locally rather than re-queried: "41" becomes
                        // "42". If the label text is not a number the bump is skipped, and the
                        // next 30-second refresh replaces it with the database count anyway.
                        lblTodayPunches.Text = (count + 1).ToString();
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// The device id and name are ignored; the status line is rebuilt from the service's
        /// current counts.
        /// </summary>
        private void OnDeviceStatusChanged(int deviceId, string deviceName)
        {
            Dispatcher.Invoke(() => UpdateBioServiceStatus());
        }

        private void OnDeviceStatusFailed(int deviceId, string deviceName, string error)
        {
            Dispatcher.Invoke(() => UpdateBioServiceStatus());
        }

        /// <summary>
        /// Runs on the UI thread both from the timer and from the refresh button; each sub-step has
        /// its own try, so one failing query does not block the others.
        /// </summary>
        private void RefreshDashboardStats()
        {
            try
            {
                // Biometric stats
                RefreshBiometricStats();

                // Today's punches count
                RefreshTodayPunches();

                // Week chart
                RefreshWeeklyChart();

                // Live feed initial load (only once)
                if (_liveFeedItems.Count == 0)
                    LoadInitialLiveFeed();

                // Service status
                UpdateBioServiceStatus();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"RefreshDashboardStats: {ex.Message}");
            }
        }

        /// <summary>
        /// Total devices comes from the database, while connected and disconnected counts come from
        /// the running service's memory, so the three numbers need not add up.
        /// </summary>
        private void RefreshBiometricStats()
        {
            try
            {
                // Total devices
                var dtTotal = DatabaseHelper.ExecuteQuery("SELECT COUNT(*) FROM attendance_devices WHERE is_active = 1");
                if (lblTotalDevices != null && dtTotal.Rows.Count > 0)
                    lblTotalDevices.Text = dtTotal.Rows[0][0].ToString();

                // Connected
                if (lblConnectedDevices != null)
                    lblConnectedDevices.Text = RealTimeAttendanceService.Instance.ActiveDevicesCount.ToString();

                // Disconnected
                if (lblDisconnectedDevices != null)
                    lblDisconnectedDevices.Text = RealTimeAttendanceService.Instance.FailedDevicesCount.ToString();

                // Employees with fingerprints
                try
                {
                    // The inner try lets a failing template query show "0" for fingerprints
                    // without losing the device counts already written above.
                    var dtFp = DatabaseHelper.ExecuteQuery("SELECT COUNT(DISTINCT emp_code) FROM employee_templates WHERE is_active = 1");
                    if (lblFingerprintsCount != null && dtFp.Rows.Count > 0)
                        lblFingerprintsCount.Text = dtFp.Rows[0][0].ToString();
                }
                catch
                {
                    if (lblFingerprintsCount != null) lblFingerprintsCount.Text = "0";
                }
            }
            catch { }
        }

        /// <summary>
        /// The day boundary is the database server's date from GETDATE, not the client clock; on
        /// any failure the label is reset to "0".
        /// </summary>
        private void RefreshTodayPunches()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT COUNT(*) FROM raw_punche WHERE CAST(punch_time AS DATE) = CAST(GETDATE() AS DATE)");
                if (lblTodayPunches != null && dt.Rows.Count > 0)
                    lblTodayPunches.Text = dt.Rows[0][0].ToString();
            }
            catch
            {
                if (lblTodayPunches != null) lblTodayPunches.Text = "0";
            }
        }

        /// <summary>
        /// Counts distinct employees per day who have a check-in or one of the listed statuses, not
        /// raw punches.
        /// </summary>
        private void RefreshWeeklyChart()
        {
            try
            {
                // DATEADD of -7 days from today's date includes eight calendar days; the loop
                // below only looks up the last seven, so the oldest row is ignored.
                var dt = DatabaseHelper.ExecuteQuery(@"
            SELECT 
                CAST(attendance_date AS DATE) AS punch_date,
                COUNT(DISTINCT emp_id) AS punch_count
            FROM daily_attendance
            WHERE attendance_date >= DATEADD(DAY, -7, CAST(GETDATE() AS DATE))
              AND (check_in IS NOT NULL OR status IN (N'Present', N'Late', N'EarlyLeave'))
            GROUP BY CAST(attendance_date AS DATE)
            ORDER BY punch_date");

                // Build 7-day array (today + 6 previous days)
                var counts = new int[7];
                var labels = new string[7];
                for (int i = 0; i < 7; i++)
                {
                    // Index 0 is six days ago and index 6 is today; a day with no row keeps a
                    // count of 0. The match uses the client's DateTime.Today while the query used
                    // the server date.
                    var date = DateTime.Today.AddDays(-(6 - i));
                    labels[i] = date.ToString("ddd");
                    foreach (DataRow row in dt.Rows)
                    {
                        if (Convert.ToDateTime(row["punch_date"]).Date == date)
                        {
                            counts[i] = Convert.ToInt32(row["punch_count"]);
                            break;
                        }
                    }
                }

                // Scale to max
                var maxV = counts.Max();
                // With maxV forced to 1 when every day is 0, each bar gets the 20-pixel minimum
                // instead of dividing by zero.
                if (maxV == 0) maxV = 1; // avoid div by zero

                var bars = new[] { bar1, bar2, bar3, bar4, bar5, bar6, bar7 };
                var vals = new[] { txtBar1Val, txtBar2Val, txtBar3Val, txtBar4Val, txtBar5Val, txtBar6Val, txtBar7Val };
                var lbls = new[] { txtBar1Lbl, txtBar2Lbl, txtBar3Lbl, txtBar4Lbl, txtBar5Lbl, txtBar6Lbl, txtBar7Lbl };

                for (int i = 0; i < 7; i++)
                {
                    if (bars[i] != null)
                        bars[i].Height = Math.Max(20d, counts[i] * 240d / maxV);
                    if (vals[i] != null)
                        vals[i].Text = counts[i].ToString();
                    if (lbls[i] != null)
                        lbls[i].Text = labels[i];
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"RefreshWeeklyChart: {ex.Message}");
            }
        }

        private void LoadInitialLiveFeed()
        {
            try
            {
                // Fetches the ten newest raw punches with names and device names; the LEFT JOINs
                // keep punches whose employee or device row is missing.
                var dt = DatabaseHelper.ExecuteQuery(@"
            SELECT TOP 10 
                rp.emp_code, rp.punch_time, rp.in_out_mode, rp.verify_mode,
                ISNULL(e.full_name_ar, e.full_name_en) AS emp_name,
                ad.device_name
            FROM raw_punche rp
            LEFT JOIN employees e ON rp.emp_code = e.emp_code
            LEFT JOIN attendance_devices ad ON rp.device_id = ad.code
            ORDER BY rp.punch_time DESC");

                if (liveFeedContainer == null) return;

                foreach (DataRow row in dt.Rows)
                {
                    // NULL verify and in/out modes become 0, which the card builder shows with its
                    // default icon and with the non-1 in/out label.
                    var punch = new DevicePunchRecord
                    {
                        EmpCode = row["emp_code"]?.ToString()?.Trim() ?? "",
                        PunchTime = Convert.ToDateTime(row["punch_time"]),
                        VerifyMode = row["verify_mode"] != DBNull.Value ? Convert.ToInt32(row["verify_mode"]) : 0,
                        InOutMode = row["in_out_mode"] != DBNull.Value ? Convert.ToInt32(row["in_out_mode"]) : 0
                    };
                    // The name falls back to the employee code only when the joined name converts
                    // to null.
                    AddPunchToLiveFeedUI(punch, row["emp_name"]?.ToString()?.Trim() ?? punch.EmpCode);
                }

                if (txtLiveFeedCount != null)
                    txtLiveFeedCount.Text = $"{liveFeedContainer.Children.Count - 1} سجل";

                if (dt.Rows.Count > 0 && liveFeedEmpty != null)
                    liveFeedEmpty.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"LoadInitialLiveFeed: {ex.Message}");
            }
        }

        /// <summary>
        /// Called for each live punch; the card is drawn with isNew set, which gives it the
        /// highlighted background and time colour.
        /// </summary>
        private void AddPunchToLiveFeed(DevicePunchRecord punch)
        {
            try
            {
                if (liveFeedContainer == null) return;
                var empName = GetEmployeeName(punch.EmpCode);
                AddPunchToLiveFeedUI(punch, empName, true);
                if (liveFeedEmpty != null) liveFeedEmpty.Visibility = Visibility.Collapsed;

                // Keep at most 11 children (including the marker)
                while (liveFeedContainer.Children.Count > 11)
                {
                    // Scans from the bottom and removes the last child that is not the marker,
                    // repeating until eleven children remain; with the marker plus ten cards, one
                    // new card makes twelve and the bottom card is dropped.
                    for (int i = liveFeedContainer.Children.Count - 1; i >= 0; i--)
                    {
                        if (liveFeedContainer.Children[i] != liveFeedEmpty)
                        {
                            liveFeedContainer.Children.RemoveAt(i);
                            break;
                        }
                    }
                }

                if (txtLiveFeedCount != null)
                {
                    // The shown count leaves out the marker only when it is actually in the
                    // container.
                    var cnt = liveFeedContainer.Children.Count;
                    if (liveFeedEmpty != null && liveFeedContainer.Children.Contains(liveFeedEmpty))
                        cnt--;
                    txtLiveFeedCount.Text = $"{cnt} سجل";
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds one feed card: a three-column grid with an icon column, a stretching name column
        /// and an auto-width time column, wrapped in a rounded Border.
        /// </summary>
        private void AddPunchToLiveFeedUI(DevicePunchRecord punch, string empName, bool isNew = false)
        {
            if (liveFeedContainer == null) return;

            var border = new Border
            {
                Background = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(isNew ? "#1F2937" : "#1E293B")),
                CornerRadius = new CornerRadius(8),
                Margin = new Thickness(8, 4, 8, 4),
                Padding = new Thickness(10, 8, 10, 8)
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Icon based on verify mode
            var icon = punch.VerifyMode switch
            {
                1 => "👆",   // Fingerprint
                2 => "💳",   // Card
                15 => "👤",  // Face
                _ => "🔑"    // Password
            };
            var iconText = new TextBlock
            {
                Text = icon,
                FontSize = 18,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(iconText, 0);
            grid.Children.Add(iconText);

            // Name and code
            var namePanel = new StackPanel();
            var nameText = new TextBlock
            {
                Text = empName,
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)
            };
            var codeText = new TextBlock
            {
                Text = punch.EmpCode + " • " + (punch.InOutMode == 1 ? "انصراف" : "حضور"),
                FontSize = 10,
                Foreground = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#94A3B8"))
            };
            namePanel.Children.Add(nameText);
            namePanel.Children.Add(codeText);
            Grid.SetColumn(namePanel, 1);
            grid.Children.Add(namePanel);

            // Time
            var timeText = new TextBlock
            {
                Text = punch.PunchTime.ToString("HH:mm:ss"),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(isNew ? "#22C55E" : "#94A3B8")),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(timeText, 2);
            grid.Children.Add(timeText);

            border.Child = grid;

            // Insert at top (after the marker)
            int insertIdx = (liveFeedEmpty != null && liveFeedContainer.Children.Contains(liveFeedEmpty)) ? 1 : 0;
            // Inserting at index 1 while the marker is present leaves the marker at index 0 with
            // the newest card placed right after it; without the marker the card goes to the very
            // top.
            liveFeedContainer.Children.Insert(insertIdx, border);
        }

        private string GetEmployeeName(string empCode)
        {
            try
            {
                // The code is passed through DatabaseHelper.SafeString before being placed inside
                // the N'' literal.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT TOP 1 ISNULL(full_name_ar, full_name_en) AS name \n               FROM employees WHERE emp_code = N'{DatabaseHelper.SafeString(empCode)}'");
                if (dt.Rows.Count > 0)
                    return dt.Rows[0]["name"]?.ToString()?.Trim() ?? empCode;
            }
            catch { }
            // Both a missing employee row and a query exception end here, so callers always get a
            // non-null display string when given one.
            return empCode;
        }

        private void UpdateBioServiceStatus()
        {
            try
            {
                if (txtBioServiceStatus != null)
                {
                    // IsRunning picks the text; the active and failed counts are only shown while
                    // the service runs, and the text follows App.Language.
                    var isConnected = RealTimeAttendanceService.Instance.IsRunning;
                    var active = RealTimeAttendanceService.Instance.ActiveDevicesCount;
                    var failed = RealTimeAttendanceService.Instance.FailedDevicesCount;

                    if (isConnected)
                        txtBioServiceStatus.Text = App.Language == 0
                            ? $"🟢 خدمة البصمة: {active} متصل / {failed} منفصل"
                            : $"🟢 Biometric Service: {active} connected / {failed} disconnected";
                    else
                        txtBioServiceStatus.Text = App.Language == 0
                            ? "🔴 خدمة البصمة: متوقفة"
                            : "🔴 Biometric Service: Stopped";
                }
            }
            catch { }
        }

        // ===== Quick Action Buttons =====
        private void BtnRefreshDashboard_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same refresh as the timer, then shows a confirmation in Arabic regardless
            // of App.Language.
            RefreshDashboardStats();
            Work_Hub.Tools.msgs.Show("✓ تم تحديث الـ Dashboard");
        }

        private void BtnViewLive_Click(object sender, RoutedEventArgs e)
        {
            // Routes through OpenPage, which currently answers "LiveAttendance" with a
            // disabled-feature message instead of a page.
            OpenPage("LiveAttendance");
        }

        private void QaImport_Click(object sender, RoutedEventArgs e) => OpenPage("ImportFromDevice");
        private void QaRegister_Click(object sender, RoutedEventArgs e) => OpenPage("EmployeeFingerprintRegister");
        private void QaLive_Click(object sender, RoutedEventArgs e) => OpenPage("LiveAttendance");
        private void QaProcess_Click(object sender, RoutedEventArgs e) => OpenPage("AttendanceProcessing");
        private void QaDevices_Click(object sender, RoutedEventArgs e) => OpenPage("AttendanceDevices");
        private void QaReports_Click(object sender, RoutedEventArgs e) => OpenPage("AttendanceReports");

        /// <summary>
        /// Each case pairs a page instance with the form key that LoadPage uses for the access
        /// check and menu lookup; an unknown name matches no case and does nothing.
        /// </summary>
        private void OpenPage(string pageName)
        {
            try
            {
                switch (pageName)
                {
                    case "LiveAttendance":
                        System.Windows.MessageBox.Show(
                            App.Language == 0 ? "ميزة الحضور الفوري متوقفة حاليًا." : "Live Attendance is currently disabled.",
                            App.Language == 0 ? "متوقف" : "Disabled",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    case "ImportFromDevice":
                        LoadPage(new Work_Hub.Attendance.Attendance2.ImportFromDevicePage(App.Language), "ImportAttendanceForm");
                        break;
                    case "EmployeeFingerprintRegister":
                        LoadPage(new Work_Hub.Attendance.Attendance2.EmployeeFingerprintRegisterPage(), "FingerprintRegistration");
                        break;
                    case "AttendanceProcessing":
                        LoadPage(new Work_Hub.Attendance.Attendance2.AttendanceProcessingPage(), "AttendanceProcessing");
                        break;
                    case "AttendanceDevices":
                        LoadPage(new Work_Hub.Attendance.Attendance1.AttendanceDevicesPage(), "AttendanceDevicesForm");
                        break;
                    case "AttendanceReports":
                        LoadPage(new Work_Hub.Attendance.Attendance2.DailyAttendancePage(), "DailyAttendanceForm");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Page constructors run inside the try, so a page that throws while being built
                // shows an Arabic error message instead of crashing the window.
                Work_Hub.Tools.msgs.Show($"خطأ في فتح الصفحة: {ex.Message}");
            }
        }

        // ===== Dashboard Theme =====
        public void ApplyDashboardTheme(bool isDarkMode)
        {
            // 1. Update the pro dashboard's own theme
            try { _proDash?.ApplyTheme(isDarkMode); } catch { }

            // 2. Update shared theme resources
            try
            {
                // Replacing entries in the window's Resources dictionary updates every element
                // that references these keys as dynamic resources; the header and live status bar
                // get the same colours in both modes.
                if (isDarkMode)
                {
                    Resources["WindowBackgroundBrush"] = TB("#0a0f1f");
                    Resources["HeaderBackgroundBrush"] = TB("#1e3a5f");
                    Resources["ContentBackgroundBrush"] = TB("#0a0f1f");
                    Resources["CardBackgroundBrush"]   = TB("#0F172A");
                    Resources["CardInnerBrush"]         = TB("#1E293B");
                    Resources["FooterBackgroundBrush"] = TB("#0F172A");
                    Resources["BorderBrush"]            = TB("#334155");
                    Resources["DividerBrush"]           = TB("#1E293B");
                    Resources["PrimaryTextBrush"]       = TB("#FFFFFF");
                    Resources["SecondaryTextBrush"]     = TB("#94A3B8");
                    Resources["MutedTextBrush"]         = TB("#64748B");
                    Resources["AccentTextBrush"]        = TB("#93C5FD");
                    Resources["ValueForegroundBrush"]   = TB("#E2E8F0");      // item names
                    Resources["LabelForegroundBrush"]   = TB("#94A3B8");      // table headers
                    Resources["GridAltRowBrush"]        = TB("#273548");      // zebra rows
                    // Live status bar stays dark in both modes
                    if (liveStatusBorder != null) liveStatusBorder.Background = TB("#0F172A");
                }
                else
                {
                    Resources["WindowBackgroundBrush"] = TB("#F1F5F9");
                    Resources["HeaderBackgroundBrush"] = TB("#1e3a5f");
                    Resources["ContentBackgroundBrush"] = TB("#F1F5F9");
                    // A new SolidColorBrush is built for each key on every switch, while the light
                    // card background reuses the shared Brushes.White instance.
                    Resources["CardBackgroundBrush"]   = System.Windows.Media.Brushes.White;
                    Resources["CardInnerBrush"]         = TB("#F8FAFC");
                    Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                    Resources["BorderBrush"]            = TB("#CBD5E1");
                    Resources["DividerBrush"]           = TB("#E2E8F0");
                    Resources["PrimaryTextBrush"]       = TB("#1E293B");
                    Resources["SecondaryTextBrush"]     = TB("#64748B");
                    Resources["MutedTextBrush"]         = TB("#94A3B8");
                    Resources["AccentTextBrush"]        = TB("#1E40AF");
                    Resources["ValueForegroundBrush"]   = TB("#1E293B");
                    Resources["LabelForegroundBrush"]   = TB("#64748B");
                    Resources["GridAltRowBrush"]        = TB("#EFF4FA");
                    if (liveStatusBorder != null) liveStatusBorder.Background = TB("#0F172A");
                }

                // Theme button icon
                if (btnTheme != null) btnTheme.Tag = isDarkMode ? "☀\uFE0F" : "🌙";
            }
            catch (Exception ex) { Console.WriteLine($"ApplyDashboardTheme: {ex.Message}"); }
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush; an invalid string throws from
        /// ConvertFromString, which the caller's try reports to the console.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void LoadPage(System.Windows.Controls.UserControl page, string? form = null)
        {
            // Access is checked by form key; when denied and no tabs are open, the welcome view is
            // shown so the content area is not left empty.
            if (!CheckScreenAccess(form))
            {
                if (_tabs.Count == 0) GoToWelcome();
                return;
            }
            var navItem = FindMenuItem(form);
            // Tab titles come from the matching menu item, falling back to the current page title;
            // the page is handed over as a factory returning the already built instance.
            OpenInTab(form ?? "",
                      navItem?.NameAr ?? lblPageTitle.Text,
                      navItem?.NameEn ?? lblPageTitle.Text,
                      navItem?.Icon ?? "",
                      () => page);
        }
    }
}

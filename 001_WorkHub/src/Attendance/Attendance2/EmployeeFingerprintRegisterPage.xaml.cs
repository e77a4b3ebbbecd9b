/*
 * Lets a user pick an employee and an active biometric device, connect to that device, capture the
 * employee's fingerprints through FingerprintHub, and then start distribution of pending templates
 * to other devices. The constructor checks access, fills the employee picker and device combo from
 * the database, subscribes to hub events, and starts a three-second timer that reloads the newest
 * 100 distribution log rows into the grid. Device work runs inside StaTask.Run, and every UI
 * update made from inside it goes through Dispatcher.Invoke. Unloading or closing the page calls
 * Cleanup, which stops the timer and detaches the hub handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services.Devices;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance2
{
    public partial class EmployeeFingerprintRegisterPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Bound to dgLog in the constructor and rebuilt from scratch by each RefreshLogFromDb
        /// call, so rows are never edited in place.
        /// </summary>
        private ObservableCollection<DistributionLogItem> _log = new();
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why its handler
        /// marshals the refresh onto the dispatcher.
        /// </summary>
        private System.Timers.Timer? _logRefreshTimer;
        /// <summary>
        /// An empty string means no employee is chosen: BtnFetch_Click refuses to run and
        /// ApplyLanguage shows the placeholder text.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps a trimmed employee code to its "code - name" display text; rebuilt on every
        /// LoadEmployees call.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();

        public EmployeeFingerprintRegisterPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When access is denied the constructor stops here, so no data is loaded, no hub
            // handlers are attached and no timer or Unloaded handler is set up.
            if (!Services.PermissionGate.RequireAccess(this, "attendance", autoClose: true))
                return;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "attendance");

            dgLog.ItemsSource = _log;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadEmployees();
            LoadDevices();

            // الاشتراك في الأحداث
            FingerprintHub.Instance.OnLog += OnHubLog;
            // Cleanup removes these same three handlers; until then the hub's events hold a
            // reference to this page.
            FingerprintHub.Instance.OnTemplateDistributed += OnTemplateDistributed;
            FingerprintHub.Instance.OnError += OnHubError;

            // refresh من DB كل 3 ثواني
            _logRefreshTimer = new System.Timers.Timer(3000);
            // Marshalled to the UI thread because _log is bound to the grid and the labels are UI
            // elements.
            _logRefreshTimer.Elapsed += (s, e) => Dispatcher.Invoke(() => RefreshLogFromDb());
            _logRefreshTimer.AutoReset = true;
            _logRefreshTimer.Start();

            // Loads once immediately so the grid is not empty for the first three seconds.
            RefreshLogFromDb();

            // BtnClose_Click also calls Cleanup, so it can run twice; its catch absorbs any
            // failure from the repeated calls.
            Unloaded += (s, e) => Cleanup();
        }

        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();

                // The name column follows the language, and ISNULL falls back to the Arabic name.
                // For example, in English an employee with a NULL full_name_en is listed by
                // full_name_ar.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_code, ISNULL({nameCol}, full_name_ar) AS name
                    FROM employees ORDER BY emp_code");

                foreach (DataRow r in dt.Rows)
                {
                    var code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    var name = r["name"]?.ToString()?.Trim() ?? "";
                    // Produces text such as "E01 - Name". The same string is stored in the
                    // dictionary and shown in the search list, and the code is kept as the item's
                    // key.
                    var display = $"{code} - {name}";
                    // The indexer assignment means a duplicate emp_code overwrites the earlier
                    // entry instead of throwing.
                    _empNames[code] = display;
                    searchEmployee.AddItem(display, code);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void EmployeePicker_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The popup is opened first so that the search control it hosts is visible before it
            // is opened.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object? sender, Controls.SearchItemSelectedEventArgs e)
        {
            // A null code is treated like an empty one, which puts the placeholder back and blocks
            // fetching.
            _selectedEmpId = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : e.Name;
            popupEmployee.IsOpen = false;
        }

        /// <summary>
        /// Closing the search without a choice also hides its popup and leaves the current
        /// selection unchanged.
        /// </summary>
        private void searchEmployee_SearchClosed(object? sender, EventArgs e) => popupEmployee.IsOpen = false;
        // ============================================
        // تحميل الأجهزة
        // ============================================

        private void LoadDevices()
        {
            try
            {
                var items = new List<DeviceComboItem>();
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT code, device_name, device_type, ip_address, port 
                    FROM attendance_devices WHERE is_active = 1 ORDER BY code");

                foreach (DataRow r in dt.Rows)
                {
                    var type = r["device_type"]?.ToString()?.Trim() ?? "";
                    // فقط الأجهزة الـ implemented
                    if (!BiometricDeviceFactory.IsImplemented(type)) continue;

                    // Port falls back to 4370 when the column is NULL. Id comes from code and is
                    // used as the combo's SelectedValuePath. A code that cannot be converted
                    // throws before ItemsSource is assigned, leaving the combo unfilled and the
                    // message in the status bar.
                    items.Add(new DeviceComboItem
                    {
                        Id = Convert.ToInt32(r["code"]),
                        DisplayName = $"{r["code"]} - {r["device_name"]?.ToString()?.Trim()} ({type})",
                        IpAddress = r["ip_address"]?.ToString()?.Trim() ?? "",
                        Port = r["port"] != DBNull.Value ? Convert.ToInt32(r["port"]) : 4370,
                        DeviceType = type
                    });
                }

                cmbDevice.ItemsSource = items;
                cmbDevice.DisplayMemberPath = "DisplayName";
                cmbDevice.SelectedValuePath = "Id";
                // The first device is preselected; with no rows nothing is selected, and fetching
                // then asks the user to pick a device.
                if (items.Count > 0) cmbDevice.SelectedIndex = 0;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ============================================
        // سحب وتوزيع
        // ============================================

        private async void BtnFetch_Click(object sender, RoutedEventArgs e)
        {
            // The code and the device item are copied into locals, so changing the selection while
            // the background work runs does not affect this run.
            var empCode = _selectedEmpId;
            if (string.IsNullOrEmpty(empCode))
            {
                msgs.Show(_language == 0 ? "اختر الموظف" : "Select employee");
                return;
            }

            var device = cmbDevice.SelectedItem as DeviceComboItem;
            if (device == null)
            {
                msgs.Show(_language == 0 ? "اختر الجهاز" : "Select device");
                return;
            }

            // Disabled to prevent overlapping fetches; the finally block re-enables it on every
            // path.
            btnFetch.IsEnabled = false;
            UpdateStatus(_language == 0 ? "جاري الاتصال بالجهاز..." : "Connecting...", true);

            await StaTask.Run(() =>
            {
                IBiometricDevice? bioDevice = null;
                try
                {
                    // جلب username/password للأجهزة الأخرى (Hikvision/Dahua)
                    string username = "", password = "";
                    // Credentials are read only for device types that need authentication. Other
                    // types connect with empty strings, and if no row is found both values stay
                    // empty.
                    if (BiometricDeviceFactory.RequiresAuthentication(device.DeviceType))
                    {
                        var dt = DatabaseHelper.ExecuteQuery($@"
                            SELECT username, password FROM attendance_devices WHERE code = {device.Id}");
                        if (dt.Rows.Count > 0)
                        {
                            username = dt.Rows[0]["username"]?.ToString()?.Trim() ?? "admin";
                            password = dt.Rows[0]["password"]?.ToString()?.Trim() ?? "";
                        }
                    }

                    bioDevice = BiometricDeviceFactory.Create(device.DeviceType);
                    // On a failed connect the device's LastError is shown, and the return still
                    // passes through the finally block, which disposes the device and re-enables
                    // the button.
                    if (!bioDevice.Connect(device.IpAddress, device.Port, username, password))
                    {
                        Dispatcher.Invoke(() => UpdateStatus($"⚠ {bioDevice.LastError}", false));
                        return;
                    }

                    Dispatcher.Invoke(() =>
                        UpdateStatus(_language == 0 ? "جاري سحب البصمات..." : "Capturing fingerprints...", true));

                    // سحب وتوزيع عبر الـ Hub
                    bool ok = FingerprintHub.Instance.CaptureFromDevice(bioDevice, empCode, device.Id);

                    Dispatcher.Invoke(() =>
                    {
                        if (ok)
                        {
                            UpdateStatus(_language == 0 ? "✓ تم السحب - جاري التوزيع..." : "✓ Captured - distributing...", true);
                        }
                        else
                        {
                            UpdateStatus(_language == 0 ? "⚠ لم يتم العثور على بصمات" : "⚠ No fingerprints found", false);
                        }
                    });

                    if (ok)
                    {
                        // Distribution is started without awaiting it. The finally block therefore
                        // disconnects the source device and re-enables the button while
                        // distribution continues, and its completion posts its own status.
                        _ = Task.Run(async () =>
                        {
                            await FingerprintHub.Instance.ProcessPendingDistributionsAsync();
                            Dispatcher.Invoke(() =>
                                UpdateStatus(_language == 0 ? "✓ تم التوزيع على الأجهزة" : "✓ Distributed to devices", true));
                        });
                    }
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => UpdateStatus($"{ex.Message}", false));
                }
                finally
                {
                    // Runs after success, failed connect and exceptions alike, so the device
                    // connection is always released.
                    bioDevice?.Disconnect();
                    bioDevice?.Dispose();
                    Dispatcher.Invoke(() => btnFetch.IsEnabled = true);
                }
            });
        }

        // تنفيذ التوزيع المعلق يدوياً
        private async void BtnProcessNow_Click(object sender, RoutedEventArgs e)
        {
            // Triggers the same pending-distribution processing that a successful capture starts,
            // then refreshes the grid at once instead of waiting for the next timer tick.
            UpdateStatus(_language == 0 ? "جاري التنفيذ..." : "Processing...", true);
            await FingerprintHub.Instance.ProcessPendingDistributionsAsync();
            UpdateStatus(_language == 0 ? "✓ تم" : "✓ Done", true);
            RefreshLogFromDb();
        }

        // ============================================
        // Log + Events
        // ============================================

        private void OnHubLog(string msg) { }
        /// <summary>
        /// Hub errors are passed to the status bar through the dispatcher, so the update works
        /// whichever thread raises the event.
        /// </summary>
        private void OnHubError(string msg) => Dispatcher.Invoke(() => UpdateStatus(msg, false));
        /// <summary>
        /// The log and distribution events are subscribed but ignored here; their effects show up
        /// in the grid through the database poll.
        /// </summary>
        private void OnTemplateDistributed(string empCode, int deviceId, string action) { }

        private void RefreshLogFromDb()
        {
            // Any failure is swallowed so the timer keeps ticking, but _log may then hold only the
            // rows added before the failure.
            try
            {
                // Takes the 100 most recent rows by Id. The LEFT JOINs keep log rows whose
                // employee or device no longer exists, with blank names.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT TOP 100
                        tdl.scheduled_at, tdl.completed_at, tdl.action, tdl.status,
                        tdl.error_message, tdl.emp_code,
                        ISNULL(e.full_name_ar, e.full_name_en) AS emp_name,
                        ad.device_name, ad.device_type
                    FROM template_distribution_log tdl
                    LEFT JOIN employees e ON tdl.emp_code = e.emp_code
                    LEFT JOIN attendance_devices ad ON tdl.device_id = ad.code
                    ORDER BY tdl.Id DESC");

                _log.Clear();
                string succLbl = _language == 0 ? "نجح" : "Success";
                string failLbl = _language == 0 ? "فشل" : "Failed";
                string penLbl = _language == 0 ? "قيد التنفيذ" : "Pending";

                foreach (DataRow r in dt.Rows)
                {
                    // The status is lowercased before matching, so "FAILED" shows as Failed. Any
                    // other value, including an empty one, shows as Pending.
                    var st = r["status"]?.ToString()?.Trim()?.ToLower() ?? "";
                    string status = st == "success" ? succLbl : st == "failed" ? failLbl : penLbl;

                    var ac = r["action"]?.ToString()?.Trim() ?? "";
                    // Only upload, delete and update are translated; any other action text is
                    // shown exactly as stored.
                    string action = ac == "upload"
                        ? (_language == 0 ? "📥 رفع" : "📥 Upload")
                        : ac == "delete"
                            ? (_language == 0 ? "🗑️ حذف" : "🗑️ Delete")
                            : ac == "update"
                                ? (_language == 0 ? "🔄 تحديث" : "🔄 Update")
                                : ac;

                    // Shows the completion time when there is one, and otherwise the scheduled
                    // time. If both are NULL the conversion throws and the rest of the refresh is
                    // abandoned.
                    var completedAt = r["completed_at"] != DBNull.Value ? Convert.ToDateTime(r["completed_at"]) : Convert.ToDateTime(r["scheduled_at"]);
                    _log.Add(new DistributionLogItem
                    {
                        Time = completedAt,
                        EmpName = $"{r["emp_code"]} - {r["emp_name"]?.ToString()?.Trim()}",
                        DeviceName = $"{r["device_name"]?.ToString()?.Trim()} ({r["device_type"]?.ToString()?.Trim()})",
                        Action = action,
                        Status = status,
                        Message = r["error_message"]?.ToString()?.Trim() ?? ""
                    });
                }

                // Counts only the rows loaded, which are at most 100, not the total size of the
                // log table.
                txtLogCount.Text = _language == 0 ? $"{_log.Count} عملية" : $"{_log.Count} ops";
            }
            catch { }
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the inline status text and the indicator are still
            // updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green (#22C55E) means ok and red (#EF4444) means failure; a new brush is created on
            // each call.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Each step is wrapped in a single try, so a failure in one step skips the steps after it
        /// without surfacing an error.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                _logRefreshTimer?.Stop();
                _logRefreshTimer?.Dispose();
                FingerprintHub.Instance.OnLog -= OnHubLog;
                FingerprintHub.Instance.OnTemplateDistributed -= OnTemplateDistributed;
                FingerprintHub.Instance.OnError -= OnHubError;
            }
            catch { }
        }
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => Work_Hub.Windows.ScreenHelp.Show(this, null);

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Cleanup runs first so that the timer and hub handlers are released even if the host
            // does not raise Unloaded.
            Cleanup();
            // The page is closed through the desktop window when it is hosted there; otherwise it
            // is detached from its ContentControl parent.
            if (Window.GetWindow(this) is desktop p) p.CloseCurrentPage();
            else if (Parent is ContentControl c) c.Content = null;
        }

        // ============================================
        // Theme / Language
        // ============================================

        public void ApplyTheme(bool isDarkMode)
        {
            // Replaces the page-level brush resources with the dark or light palette, and records
            // the mode so later loads theme the search control to match.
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
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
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
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
            }
            // Forces the grid to regenerate its rows so they pick up the replaced row brushes.
            dgLog.Items.Refresh();
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush each time it is called.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // A placeholder is written only while no employee is selected, so switching language
            // does not clear a current choice.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تسجيل بصمات الموظفين";
                txtPageSubtitle.Text = "سحب وتوزيع البصمات على كل أجهزة الشبكة";
                lblEmployee.Text = "👤 الموظف *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— اختر الموظف —";
                lblDevice.Text = "📡 جهاز السحب *";
                txtFetchBtn.Text = "سحب البصمات وتوزيع";
                lblLogTitle.Text = "حالة التوزيع على الأجهزة";
                txtHint.Text = "💡 البصمات تتشارك داخل نفس الـ family (ZK/Hikvision/Dahua)";
                txtProcessBtn.Text = "تنفيذ التوزيع الآن";
                txtStatus.Text = "جاهز";

                colLogTime.Header = "الوقت";
                colLogEmp.Header = "الموظف";
                colLogDevice.Header = "الجهاز";
                colLogAction.Header = "العملية";
                colLogStatus.Header = "الحالة";
                colLogMessage.Header = "ملاحظة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employee Fingerprint Registration";
                txtPageSubtitle.Text = "Capture and distribute fingerprints to all network devices";
                lblEmployee.Text = "👤 Employee *";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmployee.Text = "— Select employee —";
                lblDevice.Text = "📡 Source Device *";
                txtFetchBtn.Text = "Capture & Distribute";
                lblLogTitle.Text = "Distribution Status";
                txtHint.Text = "💡 Fingerprints share within same family (ZK/Hikvision/Dahua)";
                txtProcessBtn.Text = "Process Now";
                txtStatus.Text = "Ready";

                colLogTime.Header = "Time";
                colLogEmp.Header = "Employee";
                colLogDevice.Header = "Device";
                colLogAction.Header = "Action";
                colLogStatus.Header = "Status";
                colLogMessage.Header = "Message";
            }
        }
    }
}

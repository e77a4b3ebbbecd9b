/*
 * Turns attendance punches into one daily record per employee and day, previews them, and writes
 * the selected ones to daily_attendance. Punches come from a biometric device built by
 * BiometricDeviceFactory, or from the raw_punche table when the device type has no implementation.
 * A fetch runs in a fixed order: pull punches, group them by employee and resolved day, match
 * device codes to employees, then label each record by comparing it with the stored row. The
 * labels stored in ImportStatus (New, Update, Complete, Duplicate, Unmatched, or their Arabic
 * forms) link the stages: import, preview counts and selection all compare against the same text.
 * Orphan attendance cleanup runs when the page loads and after each import.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Services.Devices;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance2
{
    public partial class ImportFromDevicePage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic with right-to-left layout; any other value gives English. The
        /// constructor falls back to App.Language when it is passed a negative number.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// Becomes true after an import run completes, whether or not each row succeeded. The host
        /// reads it through Saved.
        /// </summary>
        private bool _saved;
        public bool Saved => _saved;
        /// <summary>
        /// Written by the fetch worker when a connection or pull fails and read by BtnFetch_Click
        /// afterwards. A non-empty value stops the match and check stages. It is reset to empty
        /// before each fetch.
        /// </summary>
        private string _fetchError = "";
        /// <summary>
        /// Bound as the preview grid's ItemsSource. All changes go through the dispatcher because
        /// the fetch stages run off the UI thread.
        /// </summary>
        private ObservableCollection<DeviceAttendanceRecord> _records = new ObservableCollection<DeviceAttendanceRecord>();

        // ==================== GRACE WINDOW (عابر منتصف الليل) ====================

        /// <summary>
        /// نافذة سماح عابر منتصف الليل: في ورديات الليل، البصمة اللي وقتها لحد نهاية الوردية + المدة دي
        /// تتحسب لليوم اللي قبله (أمس) عشان يكتمل انصراف الليل.
        /// </summary>
        private const int CrossMidnightGraceMinutes = 120;

        /// <summary>
        /// يحل اليوم الحقيقي للبصمة باستخدام حدود الوردية:
        /// مفيش وردية أو وردية نهارية ⇒ تبع يومها
        /// وردية ليلية والوقت لحد نهاية الوردية + النافذة ⇒ تبع اليوم السابق
        /// غير كده ⇒ تبع يومها.
        /// </summary>
        private System.DateTime AttendanceDayOf(DevicePunchRecord p, string key,
            Dictionary<string, (TimeSpan start, TimeSpan end)> shiftMap)
        {
            // Any exception returns the punch's own calendar date, the same result as having no
            // shift.
            try
            {
                // The key is the normalized employee code from ProcessUnifiedPunches.
                // LoadShiftBoundsByEmp stores both normalized and trimmed codes, so either form
                // finds the shift.
                if (shiftMap == null || !shiftMap.TryGetValue(key, out var b))
                    return p.PunchTime.Date; // مفيش وردية متعرّفة ⇒ تاريخ البصمة

                // Only a strictly later end counts as a day shift. A shift whose start equals its
                // end falls through to the night branch.
                if (b.end > b.start)           // وردية نهارية (مش عابرة منتصف الليل)
                    return p.PunchTime.Date;

                // Worked example: shift 22:00–06:00 gives limit 08:00. A 07:30 punch on the 5th
                // belongs to the 4th, and a 22:05 punch on the 5th stays on the 5th. The same rule
                // also moves early-morning check-ins before 08:00 to the previous day.
                var limit = b.end + System.TimeSpan.FromMinutes(CrossMidnightGraceMinutes);
                if (p.PunchTime.TimeOfDay <= limit)
                    return p.PunchTime.Date.AddDays(-1);
                return p.PunchTime.Date;
            }
            catch { return p.PunchTime.Date; }
        }

        /// <summary>
        /// يجمّع كل البصمات (من أي جهاز) حسب الموظف واليوم المحلول. لكل مجموعة بيشيل البصمات المكررة
        /// وبياخد أول 6 بصمات: الأولى = دخول، الأخيرة = انصراف، واللي في النص تحدد فترات البريك.
        /// </summary>
        private void ProcessUnifiedPunches(List<DevicePunchRecord> punches, DeviceComboItem device)
        {
            // Loaded once per batch, not per punch, because AttendanceDayOf runs for every punch
            // in the grouping.
            var shiftMap = LoadShiftBoundsByEmp();

            // مفتاح الموظف: الرقم بعد التطبيع، ولو مفيش أرقام النص نفسه بعد trim.
            static string EmpKey(string code) { var n = NormalizeDeviceId(code); return string.IsNullOrEmpty(n) ? (code ?? "").Trim() : n; }

            // Punches with an empty code are dropped. The key pairs the normalized code with the
            // resolved day, so "00012" and "12" from different devices merge into one group, and a
            // night shift's morning check-out joins the previous evening's check-in.
            var grouped = punches
                .Where(p => !string.IsNullOrEmpty(p.EmpCode))
                .GroupBy(p => (emp: EmpKey(p.EmpCode), day: AttendanceDayOf(p, EmpKey(p.EmpCode), shiftMap)))
                .ToList();

            // Everything that builds rows runs on the UI thread, because _records drives the grid.
            // Both the device worker and the raw_punche fallback call this method from background
            // threads.
            Dispatcher.Invoke(() =>
            {
                foreach (var grp in grouped)
                {
                    // Sorting by time makes the first element the check-in and keeps the
                    // de-duplication and break pairing below in order.
                    var ordered = grp.OrderBy(p => p.PunchTime).ToList();

                    // أول بصمة دخول فعلية
                    var firstPunch = ordered.First();

                    // بصمات مكررة: لو فرق الوقت بين بصمتين دقيقة أو أقل = نفس الحركة ⇒ خدّ واحدة بس
                    var uniq = new List<DevicePunchRecord>();
                    // Each punch is compared with the last punch kept, not with the first of a
                    // burst. Example: 08:00:00, 08:00:40, 08:01:30 keeps 08:00:00, drops 08:00:40
                    // (40 s), and keeps 08:01:30 (90 s after 08:00:00).
                    foreach (var p in ordered)
                    {
                        // uniq can never be empty after this loop because every group has at least
                        // one punch and the first is always added. That is why times[0] and
                        // uniq[times.Count - 1] are safe below.
                        if (uniq.Count == 0 || (p.PunchTime - uniq[uniq.Count - 1].PunchTime).TotalSeconds > 60)
                            uniq.Add(p);
                    }

                    // نخزّن بس أول 6 بصمات — الباقي تجاهل
                    var times = uniq.Select(p => p.PunchTime).Take(6).ToList();
                    // Gives the punch at position i, or null past the end. This fills
                    // Punch1–Punch6 without index errors when fewer than six punches exist.
                    DateTime? FirstP(int i) => i < times.Count ? times[i] : (DateTime?)null;

                    // The indexes in times and uniq line up for the first six punches, so this is
                    // the uniq entry behind the last stored time. Its VerifyLabel becomes the
                    // check-out method.
                    var lastPunch = uniq[times.Count - 1];
                    DateTime? checkOut = null;
                    decimal workHours = 0;
                    decimal totalBreak = 0;

                    // الدوام = من أول بصمة لآخر بصمة، ناقص فترات البريك بين البصمات اللي في النص.
                    // بصمة واحدة بس ⇒ مفيش انصراف ولا ساعات.
                    checkOut = times.Count >= 2 ? (DateTime?)times[^1] : (DateTime?)null;
                    if (checkOut != null)
                    {
                        // Gross span covers first to last kept punch, using at most six punches.
                        // Punches beyond the sixth are not counted in hours.
                        double grossHours = (times[^1] - times[0]).TotalHours;

                        double totalBreakSpan = 0;
                        // Breaks are the gaps between punch pairs (2,3) and (4,5). Example: 08:00,
                        // 12:00, 12:30, 17:00 gives gross 9 h, break 0.5 h, work 8.5 h. With three
                        // punches 08:00, 12:00, 17:00, the 12:00→17:00 gap counts as break, so
                        // work is 4 h.
                        for (int j = 1; j + 1 < times.Count; j += 2)
                            totalBreakSpan += (times[j + 1] - times[j]).TotalHours;

                        totalBreak = Math.Round((decimal)totalBreakSpan, 2);
                        workHours = Math.Round((decimal)(grossHours - totalBreakSpan), 2);
                        // Clamping keeps WorkHours non-negative. Given the ordering above, the
                        // break sum cannot normally exceed the gross span.
                        if (workHours < 0) workHours = 0;
                    }

                    // EmpCode keeps the raw device code of the first punch. MatchEmployees later
                    // replaces it with the employee code when ee_no matches.
                    _records.Add(new DeviceAttendanceRecord
                    {
                        EmpCode = firstPunch.EmpCode,
                        AttDate = grp.Key.day,
                        CheckIn = times[0],
                        CheckOut = checkOut,
                        Punch1 = FirstP(0),
                        Punch2 = FirstP(1),
                        Punch3 = FirstP(2),
                        Punch4 = FirstP(3),
                        Punch5 = FirstP(4),
                        Punch6 = FirstP(5),
                        WorkHours = workHours,
                        BreakHours = totalBreak,
                        DeviceName = device.DisplayName.Split('-').FirstOrDefault()?.Trim() ?? "",
                        DeviceId = device.Id,
                        LocationCode = device.LocationCode,
                        CheckInMethod = firstPunch.VerifyLabel,
                        CheckOutMethod = checkOut != null ? lastPunch.VerifyLabel : "",
                        ImportStatus = _language == 0 ? "جديد" : "New"
                    });
                }
            });
        }

        /// <summary>
        /// A negative language means "use the application setting". That is why -1 is the default.
        /// </summary>
        public ImportFromDevicePage(int language = -1)
        {
            // Controls must exist before the permission check, because DenyAndClose receives this
            // control.
            InitializeComponent();
            _language = language < 0 ? App.Language : language;
            _isDarkMode = App.IsDarkMode;

            // Block add if user can't add attendance
            if (!Services.PermissionGate.CanAdd("attendance"))
            {
                // Returning here skips device loading, grid binding, language, theme and the
                // cleanup hook, so a denied page never touches the database.
                Services.PermissionGate.DenyAndClose(this, null);
                return;
            }
            // Button permissions are applied on Loaded, once the visual tree the gate walks
            // exists.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "attendance");

            // Any failure leaves _syncService null. Every later sync call checks for null, so the
            // page still works without sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            dpDateFrom.SelectedDate = DateTime.Today;
            dpDateTo.SelectedDate = DateTime.Today;

            // Device loading comes before binding and language setup so the combo already has
            // items and a selection when the page is shown.
            LoadDevices();
            // _records is now bound to the grid.
            dgPreview.ItemsSource = _records;
            // Language runs before theme. ApplyTheme only sets backgrounds and brush resources, so
            // the order does not override any text.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // تنظيف تلقائي عند فتح شاشة الاستيراد: حضور لموظفين مش موجودين = شيل
            Loaded += (_, _) => CleanupUnmatchedAttendance();
        }

        // ==================== LOAD DEVICES ====================
        private void LoadDevices()
        {
            try
            {
                // Only active devices are listed, ordered by code. The first one is selected by
                // default.
                var devices = new List<DeviceComboItem>();
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT code, device_name, device_type, ip_address, port, location_id
                    FROM attendance_devices WHERE is_active = 1 ORDER BY code");

                foreach (DataRow row in dt.Rows)
                {
                    // Port defaults to 4370 and location to 0 when the columns are DBNull. A
                    // LocationCode of 0 later means "no location" in the insert and completion
                    // SQL.
                    devices.Add(new DeviceComboItem
                    {
                        Id = Convert.ToInt32(row["code"]),
                        DisplayName = $"{row["code"]} - {row["device_name"]?.ToString()?.Trim()} ({row["ip_address"]?.ToString()?.Trim()})",
                        IpAddress = row["ip_address"]?.ToString()?.Trim() ?? "",
                        Port = row["port"] != DBNull.Value ? Convert.ToInt32(row["port"]) : 4370,
                        DeviceType = row["device_type"]?.ToString()?.Trim() ?? "ZKTeco",
                        LocationCode = row["location_id"] != DBNull.Value ? Convert.ToInt32(row["location_id"]) : 0,
                    });
                }

                // DisplayMemberPath and SelectedValuePath are set after ItemsSource. Handlers read
                // SelectedItem as a DeviceComboItem rather than the value path.
                cmbDevice.ItemsSource = devices;
                cmbDevice.DisplayMemberPath = "DisplayName";
                cmbDevice.SelectedValuePath = "Id";
                // With no active devices nothing is selected, and fetch or diagnose stops at its
                // selection check.
                if (devices.Count > 0) cmbDevice.SelectedIndex = 0;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ==================== FETCH FROM DEVICE ====================
        private async void BtnFetch_Click(object s, RoutedEventArgs e)
        {
            // Both fetch and diagnose need the full DeviceComboItem for address, port, type and
            // location, not just the Id.
            if (cmbDevice.SelectedItem is not DeviceComboItem device)
            {
                msgs.Show(_language == 0 ? "يرجى اختيار الجهاز" : "Please select a device");
                return;
            }

            // A new fetch always starts from an empty preview. Previous records and their
            // selections are discarded.
            _records.Clear();
            emptyState.Visibility = Visibility.Collapsed;
            cardProgress.Visibility = Visibility.Visible;
            btnFetch.IsEnabled = false;
            // Import stays disabled until the run ends with at least one record. Fetch is
            // re-enabled in finally whatever the outcome.
            btnImport.IsEnabled = false;

            try
            {
                UpdateProgress(0, _language == 0 ? "بدء العملية..." : "Starting...", "");
                _fetchError = "";

                // Fills _records through ProcessUnifiedPunches on the device path or the
                // raw_punche path. Failure is reported through _fetchError rather than an
                // exception.
                await FetchFromDeviceSDK(device);

                // لو فشل الاتصال/السحب: نوقّف العملية ونعرض خطأ واضح (مش "لا توجد بيانات")
                if (!string.IsNullOrEmpty(_fetchError))
                {
                    cardProgress.Visibility = Visibility.Collapsed;
                    emptyState.Visibility = Visibility.Visible;
                    UpdateStatus(_fetchError, false);
                    msgs.Show(_fetchError);
                    return;
                }

                // Matching must come before CheckExistingRecords. The check only looks at
                // IsMatched records and uses the employee code that matching may rewrite.
                UpdateProgress(75, _language == 0 ? "مطابقة الموظفين..." : "Matching employees...", $"{_records.Count}");
                await MatchEmployees();

                UpdateProgress(90, _language == 0 ? "فحص السجلات الموجودة..." : "Checking existing...", "");
                await CheckExistingRecords();

                UpdateProgress(100, _language == 0 ? "تم بنجاح" : "Done", $"{_records.Count}");
                // The half-second pause keeps the 100% state visible before the progress card is
                // hidden.
                await Task.Delay(500);
                cardProgress.Visibility = Visibility.Collapsed;
                // An empty result is not an error here. The zero-record explanation was already
                // sent to the status bar by the fetch worker.
                emptyState.Visibility = _records.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                btnImport.IsEnabled = _records.Count > 0;
                UpdatePreviewCounts();
                UpdateStatus(_language == 0 ? $"تم سحب {_records.Count} سجل" : $"Fetched {_records.Count} records", true);
            }
            catch (Exception ex)
            {
                // Exceptions that escape the stages hide progress and show the empty state. No
                // message box is shown on this path, unlike _fetchError.
                cardProgress.Visibility = Visibility.Collapsed;
                emptyState.Visibility = Visibility.Visible;
                UpdateStatus(ex.Message, false);
            }
            finally { btnFetch.IsEnabled = true; }
        }

        // ==================== DIAGNOSE ====================
        // يعمل اتصال مستقل (خارج دورة السحب) ويعرض تقرير: بيانات الجهاز، آخر تشخيص/خطأ،
        // وعيّنة من آخر 30 سجل خام.
        private async void BtnDiagnose_Click(object s, RoutedEventArgs e)
        {
            // Diagnose opens its own connection and never touches _records, so it can run with or
            // without a fetched preview.
            if (cmbDevice.SelectedItem is not DeviceComboItem device)
            {
                msgs.Show(_language == 0 ? "يرجى اختيار الجهاز" : "Please select a device");
                return;
            }

            // Trimmed type text is the key that the factory's IsImplemented,
            // RequiresAuthentication and Create all receive.
            string deviceTypeShort = device.DeviceType?.Trim() ?? "";
            // Unsupported types cannot fall back to raw_punche here, unlike the fetch path,
            // because the report needs a live device.
            if (!Services.Devices.BiometricDeviceFactory.IsImplemented(deviceTypeShort))
            {
                msgs.Show(_language == 0 ? $"⚠ {deviceTypeShort} غير مدعوم للتشخيص المباشر" : $"⚠ {deviceTypeShort} not supported for live diagnose");
                return;
            }

            btnDiagnose.IsEnabled = false;
            UpdateStatus(_language == 0 ? "جاري التشخيص..." : "Diagnosing...", true);

            // بيانات دخول الجهاز (للأنواع اللي بتحتاجها) — نفس القراءة اللي بيستخدمها السحب
            string username = "";
            // Credentials stay empty for device types that do not need authentication, and Connect
            // still receives them.
            string password = "";
            string dbName = "";
            // Reads the same columns as FetchFromDeviceSDK, so a diagnose connection uses the same
            // login as a real pull.
            if (Services.Devices.BiometricDeviceFactory.RequiresAuthentication(deviceTypeShort))
            {
                try
                {
                    var cr = DatabaseHelper.ExecuteQuery(
                        $"SELECT username, password, serial_number FROM attendance_devices WHERE code = {device.Id}");
                    if (cr.Rows.Count > 0)
                    {
                        // "admin" is used only when the value's ToString gives null. Lookup
                        // failures are swallowed and leave the empty defaults.
                        username = cr.Rows[0]["username"]?.ToString()?.Trim() ?? "admin";
                        password = cr.Rows[0]["password"]?.ToString()?.Trim() ?? "";
                        // ZKBio Server: حقل serial_number بيتخزن فيه اسم قاعدة الداتا (BioTime)
                        if (cr.Columns.Contains("serial_number"))
                            dbName = cr.Rows[0]["serial_number"]?.ToString()?.Trim() ?? "";
                    }
                }
                catch { }
            }

            // Filled inside the background delegate and read after the await. Every branch,
            // including a failed connect and any exception, assigns it.
            string report = "";
            await Helpers.StaTask.Run(() =>
            {
                // Declared outside try so finally can disconnect and dispose on every exit,
                // including the early return after a failed connect.
                IBiometricDevice? d = null;
                try
                {
                    // The database name must be set on a ZKBioTimeDevice before Connect. A blank
                    // serial_number leaves whatever default the device class has.
                    d = BiometricDeviceFactory.Create(deviceTypeShort);
                    // ZKBio Server: اسم قاعدة الداتا لازم يتحدد قبل الاتصال
                    if (d is Services.Devices.ZKBioTimeDevice zc && !string.IsNullOrWhiteSpace(dbName))
                        zc.DatabaseName = dbName;
                    if (!d.Connect(device.IpAddress, device.Port, username, password))
                    {
                        report = (_language == 0 ? "فشل الاتصال: " : "Connect failed: ") + d.LastError;
                        return;
                    }

                    // Device info gives the serial number and the device's own record count shown
                    // in the report header.
                    var info = d.GetDeviceInfo();
                    // كل السجلات بدون فلتر تاريخ — عشان نعرف الجهاز فيه إيه فعلاً
                    var logs = d.GetAttendanceLogs(DateTime.Today, DateTime.Today, true);

                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine(_language == 0 ? "═══ تشخيص سحب البصمة (بدون فلتر تاريخ) ═══" : "═══ Device Pull Diagnose (no date filter) ═══");
                    sb.AppendLine($"{( _language == 0 ? "الجهاز" : "Device")}: {device.DisplayName}");
                    sb.AppendLine($"{( _language == 0 ? "السيريال" : "Serial")}: {info.SerialNumber} | {( _language == 0 ? "سجلات الجهاز" : "Device records")}: {info.AttendanceCount}");
                    sb.AppendLine($"PC-now: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    sb.AppendLine();
                    sb.AppendLine("🔎 " + d.LastDiagnostic);
                    if (!string.IsNullOrEmpty(d.LastError))
                        sb.AppendLine((_language == 0 ? "⚠ آخر خطأ: " : "⚠ LastError: ") + d.LastError);
                    sb.AppendLine();

                    // آخر 30 سجل خام (مهما كان شكل الوقت) عشان نشوف هو بيرجع إيه
                    sb.AppendLine($"{(_language == 0 ? "عيّنة" : "Sample")} ({Math.Min(logs.Count, 30)}/{logs.Count}):");
                    // The newest 30 punches by time are listed. The header shows both the sample
                    // size and the full count, for example (30/4812).
                    var sample = logs.OrderByDescending(p => p.PunchTime).Take(30).ToList();
                    if (sample.Count == 0)
                        sb.AppendLine(_language == 0 ? "  (لا توجد سجلات خام على الإطلاق)" : "  (no raw records at all)");
                    foreach (var p in sample)
                        sb.AppendLine($"  • {p.EmpCode,-10} {p.PunchTime:yyyy-MM-dd HH:mm:ss}  ({p.InOutLabel})");

                    report = sb.ToString();
                }
                catch (Exception ex)
                {
                    report = (_language == 0 ? "خطأ: " : "Error: ") + ex.Message;
                }
                finally
                {
                    // Runs after the report is built or after an error, so the connection never
                    // stays open after diagnose.
                    d?.Disconnect();
                    d?.Dispose();
                }
            });

            // Runs on the UI thread again after the await, so the button and status can be updated
            // directly.
            btnDiagnose.IsEnabled = true;
            UpdateStatus(_language == 0 ? "انتهى التشخيص" : "Diagnose done", true);
            ShowDiagnoseReport(report);
        }

        /// <summary>
        /// Shows the diagnose text in a modal, read-only, monospaced window, following the page's
        /// text direction.
        /// </summary>
        private void ShowDiagnoseReport(string report)
        {
            // A read-only TextBox rather than a message box lets the user scroll and copy the raw
            // sample.
            var tb = new TextBox
            {
                Text = report,
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                FontFamily = new FontFamily("Consolas"),
                FontSize = 13,
                Padding = new Thickness(10),
                BorderThickness = new Thickness(0)
            };

            var win = new Window
            {
                Title = _language == 0 ? "تشخيص الجهاز" : "Device Diagnose",
                Width = 640,
                Height = 480,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
                Content = tb
            };
            // Owner is best-effort. If it cannot be set, the dialog still opens without an owner.
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }

        // ==================== SDK FETCH (Unified via Factory) ====================
        private async Task FetchFromDeviceSDK(DeviceComboItem device)
        {
            // Same type key as diagnose, so both paths agree on which devices are implemented.
            string deviceTypeShort = device.DeviceType?.Trim() ?? "";

            // Unimplemented types read unimported rows from raw_punche instead. The fallback
            // produces records through the same grouping.
            if (!Services.Devices.BiometricDeviceFactory.IsImplemented(deviceTypeShort))
            {
                Dispatcher.Invoke(() => UpdateStatus(_language == 0 ? $"⚠ {deviceTypeShort} غير مدعوم - قراءة من DB" : $"⚠ {deviceTypeShort} not supported - reading from DB", false));
                await LoadFromDatabaseFallback(device);
                return;
            }

            // Today is the starting value. The dispatcher call below replaces both dates with the
            // pickers' values.
            DateTime fromDate = DateTime.Today, toDate = DateTime.Today;
            // Dispatcher.Invoke reads the date pickers on the UI thread, whether or not this code
            // already runs there.
            Dispatcher.Invoke(() => { fromDate = dpDateFrom.SelectedDate; toDate = dpDateTo.SelectedDate; });

            string username = "";
            string password = "";
            string dbName = "";
            if (Services.Devices.BiometricDeviceFactory.RequiresAuthentication(deviceTypeShort))
            {
                try
                {
                    // The device code is an integer from the database, so this lookup selects
                    // exactly the chosen device's row.
                    var cr = DatabaseHelper.ExecuteQuery($"SELECT username, password, serial_number FROM attendance_devices WHERE code = {device.Id}");
                    if (cr.Rows.Count > 0)
                    {
                        username = cr.Rows[0]["username"]?.ToString()?.Trim() ?? "admin";
                        password = cr.Rows[0]["password"]?.ToString()?.Trim() ?? "";
                        // ZKBio Server: حقل serial_number بيتخزن فيه اسم قاعدة الداتا
                        if (cr.Columns.Contains("serial_number"))
                            dbName = cr.Rows[0]["serial_number"]?.ToString()?.Trim() ?? "";
                    }
                }
                catch { }
            }

            // Everything on the device connection runs inside this delegate. Progress updates go
            // back through Dispatcher.Invoke at 20, 35, 50 and 65 percent.
            await Helpers.StaTask.Run(() =>
            {
                IBiometricDevice? device2 = null;
                try
                {
                    Dispatcher.Invoke(() => UpdateProgress(20, _language == 0 ? "اتصال بـ " + deviceTypeShort + "..." : "Connecting to " + deviceTypeShort + "...", ""));
                    device2 = BiometricDeviceFactory.Create(deviceTypeShort);
                    // ZKBio Server: اسم قاعدة الداتا لازم يتحدد قبل الاتصال
                    if (device2 is Services.Devices.ZKBioTimeDevice zc && !string.IsNullOrWhiteSpace(dbName))
                        zc.DatabaseName = dbName;

                    // A failed connect sets _fetchError with the address and port, plus the
                    // device's LastError on a second line when there is one. That stops
                    // BtnFetch_Click before matching.
                    if (!device2.Connect(device.IpAddress, device.Port, username, password))
                    {
                        string cErr = device2.LastError ?? "";
                        _fetchError = (_language == 0
                            ? $"⚠ تعذّر الاتصال بالجهاز {device.IpAddress}:{device.Port}"
                            : $"⚠ Cannot reach device {device.IpAddress}:{device.Port}")
                            + (string.IsNullOrEmpty(cErr) ? "" : "\n" + cErr);
                        Dispatcher.Invoke(() => UpdateStatus(_fetchError, false));
                        return;
                    }

                    // Device info is read once and reused below for the zero-record message.
                    var info = device2.GetDeviceInfo();
                    Dispatcher.Invoke(() => UpdateProgress(35,
                        _language == 0 ? $"الجهاز: {info.SerialNumber} | سجلات: {info.AttendanceCount}" : $"Device: {info.SerialNumber} | Records: {info.AttendanceCount}",
                        ""));

                    // نضبط ساعة الجهاز (لو قدر)
                    try { device2.SyncDeviceTime(); } catch { }

                    Dispatcher.Invoke(() => UpdateProgress(50, _language == 0 ? "سحب السجلات..." : "Fetching records...", ""));
                    // سحب سجلات النطاق المختار من الجهاز
                    var punches = device2.GetAttendanceLogs(fromDate, toDate, false);
                    // The diagnostic text is captured right after the pull, before other calls on
                    // the device can change it.
                    string rawDiag = device2.LastDiagnostic ?? "";

                    Dispatcher.Invoke(() => UpdateProgress(65, _language == 0 ? $"تم سحب {punches.Count} نقرة" : $"Got {punches.Count} punches", punches.Count.ToString()));
                    if (!string.IsNullOrEmpty(rawDiag))
                        Dispatcher.Invoke(() => UpdateStatus("🔎 " + rawDiag, true));

                    // لو السحب رجع صفر سجل — نبين السبب بدل "لا توجد بيانات بدون تبرير"
                    if (punches.Count == 0)
                    {
                        string devErr = device2.LastError ?? "";
                        // عدد سجلات الجهاز الكلي (للتمييز بين "مفيش سجلات على الجهاز" و "مفيش سجلات في النطاق ده")
                        long devTotal = 0; try { devTotal = info.AttendanceCount; } catch { }
                        string diag = _language == 0
                            ? $"لم تُسحب سجلات. سجلات الجهاز: {devTotal} | النطاق: {fromDate:yyyy-MM-dd} → {toDate:yyyy-MM-dd}"
                              + (string.IsNullOrEmpty(devErr) ? " — وسّع نطاق التاريخ أو استخدم زر التشخيص" : " — خطأ: " + devErr)
                              + (string.IsNullOrEmpty(rawDiag) ? "" : "\n🔎 " + rawDiag)
                            : $"No records pulled. Device records: {devTotal} | Range: {fromDate:yyyy-MM-dd} → {toDate:yyyy-MM-dd}"
                              + (string.IsNullOrEmpty(devErr) ? " — widen the range or use Diagnose" : " — error: " + devErr)
                              + (string.IsNullOrEmpty(rawDiag) ? "" : "\n🔎 " + rawDiag);
                        Dispatcher.Invoke(() => UpdateStatus(diag, false));
                    }

                    // كل الأجهزة بتمر على نفس الطريقة: نجمّع حسب موظف+يوم
                    // أول بصمة = دخول، آخر بصمة = نزول، وسط اليوم = بصمات إضافية (لو موجودة)
                    ProcessUnifiedPunches(punches, device);
                }
                catch (Exception ex)
                {
                    // Setting _fetchError makes BtnFetch_Click stop and show the exception text
                    // instead of continuing with partial data.
                    _fetchError = ex.Message;
                    Dispatcher.Invoke(() => UpdateStatus(ex.Message, false));
                }
                finally { device2?.Disconnect(); device2?.Dispose(); }
            });
        }

        /// <summary>حلّ حدود الوردية لكل موظف (emp_code ⇒ (start, end)).</summary>
        private Dictionary<string, (TimeSpan start, TimeSpan end)> LoadShiftBoundsByEmp()
        {
            // Case-insensitive keys let trimmed non-numeric codes match regardless of case.
            var map = new Dictionary<string, (TimeSpan start, TimeSpan end)>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // Only employees whose shift has both times are loaded. Anyone else resolves to
                // the punch's own date.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT e.emp_code, w.start_time, w.end_time
                      FROM employees e
                      INNER JOIN work_shifts w ON e.shift_id = w.code
                     WHERE w.start_time IS NOT NULL AND w.end_time IS NOT NULL");
                foreach (DataRow r in dt.Rows)
                {
                    var code = r["emp_code"]?.ToString() ?? "";
                    if (string.IsNullOrWhiteSpace(code)) continue;
                    if (r["start_time"] == DBNull.Value || r["end_time"] == DBNull.Value) continue;
                    // These casts expect time-typed columns that come back as TimeSpan. Any other
                    // type throws into the catch, which returns the map built so far.
                    var st = (TimeSpan)r["start_time"];
                    var en = (TimeSpan)r["end_time"];
                    // Each employee is stored under both the normalized number and the trimmed raw
                    // code, matching EmpKey's fallback for codes without digits. A later row with
                    // the same key overwrites an earlier one.
                    map[NormalizeDeviceId(code)] = (st, en);
                    map[code.Trim()] = (st, en);
                }
            }
            catch (Exception) { /* لو فشل نرجع لسلوك القديم (تاريخ البصمة) */ }
            // An empty map is valid: AttendanceDayOf then uses each punch's calendar date.
            return map;
        }

        // ==================== FALLBACK ====================
        private async Task LoadFromDatabaseFallback(DeviceComboItem device)
        {
            // The picker values are read the same way as on the device path, so both paths use the
            // same range.
            DateTime fromDate = DateTime.Today, toDate = DateTime.Today;
            Dispatcher.Invoke(() => { fromDate = dpDateFrom.SelectedDate; toDate = dpDateTo.SelectedDate; });

            await Task.Run(() =>
            {
                try
                {
                    // When raw_punche does not exist, this method adds nothing and reports
                    // nothing, so the fetch ends with the empty state.
                    var tc = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'raw_punche'");
                    if (tc.Rows.Count > 0)
                    {
                        // Only unimported punches for this device, or punches with no device,
                        // within the date range are returned. Rows flagged imported by
                        // BtnImport_Click are not offered again.
                        var dt = DatabaseHelper.ExecuteQuery($@"
                            SELECT rp.emp_code, rp.punch_time, rp.in_out_mode, rp.verify_mode,
                                   e.full_name_ar, e.full_name_en
                            FROM raw_punche rp
                            LEFT JOIN employees e ON rp.emp_code = e.emp_code
                            WHERE CAST(rp.punch_time AS DATE) BETWEEN '{fromDate:yyyy-MM-dd}' AND '{toDate:yyyy-MM-dd}'
                              AND rp.imported = 0
                              AND (rp.device_id = {device.Id} OR rp.device_id IS NULL)
                            ORDER BY rp.emp_code, rp.punch_time");

                        var punches = new List<DevicePunchRecord>();
                        foreach (DataRow row in dt.Rows)
                        {
                            // VerifyLabel is fixed to the table name, so records from this path
                            // show raw_punche as their check-in and check-out method.
                            punches.Add(new DevicePunchRecord
                            {
                                EmpCode = row["emp_code"]?.ToString()?.Trim() ?? "",
                                PunchTime = Convert.ToDateTime(row["punch_time"]),
                                VerifyMode = row["verify_mode"] != DBNull.Value ? Convert.ToInt32(row["verify_mode"]) : 0,
                                VerifyLabel = "raw_punche"
                            });
                        }
                        // نفس المعالج الموحد بيرتب الدخول/الخروج
                        ProcessUnifiedPunches(punches, device);
                    }
                }
                catch (Exception ex) { Dispatcher.Invoke(() => UpdateStatus(ex.Message, false)); }
            });
        }

        // ==================== MATCH EMPLOYEES ====================
        private async Task MatchEmployees()
        {
            // The employees table is read in the background and records are updated on the UI
            // thread. Lookup failure leaves both maps empty, so every record ends up unmatched.
            await Task.Run(() =>
            {
                // Build matching maps from employees table (dynamic columns — جداول مختلفة بينها).
                // بنربط البصمة بالموظف بأكتر من مفتاح عشان أجهزة مختلفة بتبعت "كود" مختلف للبصمة:
                //   (1) ee_no  — رقم تسلسلي في الجهاز، ده المفتاح الرئيسي
                //   (2) emp_code — بعض الموظفين عندهم نفس الرقم في emp_code مباشرة
                var byEeNo = new Dictionary<string, (string code, string name)>();
                // The emp_code lookup ignores case. ee_no keys are normalized digit strings, so
                // exact comparison is enough for them.
                var byEmpCode = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    // SELECT * together with Field lets this run against employees tables that
                    // lack some of these columns. A missing column reads as empty.
                    var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM employees");
                    static string Field(DataRow r, string n, DataTable t) => t.Columns.Contains(n) ? r[n]?.ToString()?.Trim() ?? "" : "";
                    foreach (DataRow row in dt.Rows)
                    {
                        string code = Field(row, "emp_code", dt);
                        if (string.IsNullOrEmpty(code)) continue;
                        string ar = Field(row, "full_name_ar", dt);
                        // Full names come first. When empty, the name is built from first and last
                        // name parts and trimmed, so a missing half leaves no stray space.
                        if (string.IsNullOrEmpty(ar)) ar = (Field(row, "first_name_ar", dt) + " " + Field(row, "last_name_ar", dt)).Trim();
                        string en = Field(row, "full_name_en", dt);
                        if (string.IsNullOrEmpty(en)) en = (Field(row, "first_name_en", dt) + " " + Field(row, "last_name_en", dt)).Trim();
                        // The name in the UI language is preferred, with the other language as
                        // fallback.
                        string name = _language == 0 ? (!string.IsNullOrEmpty(ar) ? ar : en) : (!string.IsNullOrEmpty(en) ? en : ar);

                        // When codes or ee_no values repeat, the first employee row read wins.
                        if (!byEmpCode.ContainsKey(code)) byEmpCode[code] = name;
                        // Example: ee_no "012" is stored under "12", so a device code "00012"
                        // matches it.
                        string ee = NormalizeDeviceId(Field(row, "ee_no", dt));
                        if (!string.IsNullOrEmpty(ee) && !byEeNo.ContainsKey(ee))
                            byEeNo[ee] = (code, name);
                    }
                }
                catch { }

                Dispatcher.Invoke(() =>
                {
                    string unmatched = _language == 0 ? "غير مربوط" : "Unmatched";
                    foreach (var rec in _records.Where(r => !string.IsNullOrEmpty(r.EmpCode)))
                    {
                        // الأولوية: مطابقة بـ ee_no (غالباً اللي الجهاز بيبعته)، بعدها emp_code مباشرة
                        string normalized = NormalizeDeviceId(rec.EmpCode);
                        // ee_no is tried first. On a match the record's EmpCode becomes the
                        // employee's emp_code, which CheckExistingRecords and the import use as
                        // emp_id.
                        if (!string.IsNullOrEmpty(normalized) && byEeNo.TryGetValue(normalized, out var match))
                        {
                            rec.EmpCode = match.code;
                            rec.EmpName = match.name;
                            rec.IsMatched = true;
                            continue;
                        }
                        // The fallback looks up the raw device code without normalizing it. Thanks
                        // to the case-insensitive map, "emp7" matches "EMP7", but "007" does not
                        // match "7".
                        if (byEmpCode.TryGetValue(rec.EmpCode, out var name2))
                        {
                            rec.EmpName = name2; rec.IsMatched = true;
                        }
                        else
                        {
                            // Unmatched records are deselected and labelled. BtnImport_Click and
                            // ChkSelectAll_Click both exclude records with IsMatched false.
                            rec.IsMatched = false;
                            rec.IsSelected = false;
                            rec.ImportStatus = unmatched;
                        }
                    }
                });
            });
        }

        /// <summary>
        /// بياخد الأرقام بس من رقم البصمة وينزع أصفار الحشو: " 00012 " ⇒ "12".
        /// بيفيد يتقارن مع ee_no و emp_code سواء زيرو محشوة أو لأ.
        /// لو مفيش أرقام خالص بيرجع نص فاضي.
        /// </summary>
        private static string NormalizeDeviceId(string? raw)
        {
            // Examples: "EMP-0045" gives "45", "000" gives "0", "ABC" and null give "". An empty
            // result makes callers fall back to the raw code or skip ee_no matching.
            if (string.IsNullOrWhiteSpace(raw)) return "";
            var digits = new string(raw.Where(char.IsDigit).ToArray());
            if (digits.Length == 0) return "";
            digits = digits.TrimStart('0');
            return digits.Length == 0 ? "0" : digits;
        }

        // ==================== CHECK EXISTING ====================

        /// <summary>
        /// هل البصمة فيها بيانات أكتر من الموجود في الداتابيز؟
        /// انصراف جديد / انصراف أحدث / بصمات أكتر = إكمال. السجل اليدوي ما بيتكملش غير بانصراف ناقص.
        /// </summary>
        private static bool DeviceHasMore(DataRow row, DeviceAttendanceRecord rec, bool manual)
        {
            // Columns missing from the row or holding DBNull read as null, so a stored row with no
            // punches counts zero below.
            System.DateTime? DbTime(string c) =>
                row.Table.Columns.Contains(c) && row[c] != DBNull.Value ? Convert.ToDateTime(row[c]) : (DateTime?)null;

            // Rules in order: a device check-out where the database has none always completes,
            // even for manual rows. Manual rows stop there. Otherwise a check-out more than one
            // minute later than the stored one completes. Failing that, more punches on the device
            // than stored completes.
            var dbOut = DbTime("check_out");
            if (rec.CheckOut.HasValue && dbOut is null) return true;       // انصراف جديد
            // Manual rows are only ever completed by a missing check-out, never by later or extra
            // punches.
            if (manual) return false;                                      // اليدوي محمي
            // انصراف أحدث من اللي في القاعدة بأكتر من دقيقة = إكمال
            // (هامش الدقيقة لتجاهل نفس البصمة بفرق ثواني فقط)
            if (rec.CheckOut.HasValue && dbOut.HasValue && rec.CheckOut.Value > dbOut.Value.AddMinutes(1))
                return true;
            // بصمات إضافية لنفس اليوم
            int dbPunches = new[] { "punch1", "punch2", "punch3", "punch4", "punch5", "punch6" }.Count(c => DbTime(c).HasValue);
            int devPunches = new[] { rec.Punch1, rec.Punch2, rec.Punch3, rec.Punch4, rec.Punch5, rec.Punch6 }.Count(x => x.HasValue);
            return devPunches > dbPunches;
        }

        private async Task CheckExistingRecords()
        {
            // The work is wrapped in Task.Run but all of it runs inside Dispatcher.Invoke, so each
            // per-record query runs on the UI thread.
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    // These texts must match the strings compared in BtnImport_Click,
                    // UpdatePreviewCounts and ProcessUnifiedPunches. Changing one without the
                    // others breaks classification.
                    string newLabel = _language == 0 ? "جديد" : "New";
                    string updateLabel = _language == 0 ? "تحديث" : "Update";
                    string dupLabel = _language == 0 ? "مكرر" : "Duplicate";   // نفس الوقت بالضبط = متتطبعش تاني
                    string completeLabel = _language == 0 ? "إكمال" : "Complete"; // فيه انصراف/بصمات جديدة = استكمال

                    // Unmatched records keep their Unmatched label. Only matched records are
                    // looked up by employee code and resolved day.
                    foreach (var rec in _records.Where(r => !string.IsNullOrEmpty(r.EmpCode) && r.IsMatched))
                    {
                        try
                        {
                            // ISNULL turns missing values into 0 or an empty string, so the
                            // conversions below never see DBNull.
                            var dt = DatabaseHelper.ExecuteQuery($@"SELECT ISNULL(late_minutes,0) AS lm, ISNULL(overtime_hours,0) AS ot,
                                          ISNULL(early_leave_minutes,0) AS elm, ISNULL(CAST(is_manual AS INT),0) AS man,
                                          ISNULL(notes,'') AS notes,
                                          check_out, punch1, punch2, punch3, punch4, punch5, punch6
                                   FROM daily_attendance
                                   WHERE emp_id = N'{DatabaseHelper.SafeString(rec.EmpCode)}'
                                     AND attendance_date = '{rec.AttDate:yyyy-MM-dd}'");

                            if (dt.Rows.Count > 0)
                            {
                                var row = dt.Rows[0];
                                decimal lm = Convert.ToDecimal(row["lm"]), ot = Convert.ToDecimal(row["ot"]), elm = Convert.ToDecimal(row["elm"]);
                                int man = Convert.ToInt32(row["man"]);
                                string notes = row["notes"]?.ToString() ?? "";
                                // A row counts as touched when it is manual, has any late,
                                // overtime or early-leave value, or its notes carry either
                                // processed marker. Rows written by this page's own insert have
                                // zeros and an "Imported from device" note, so a later fetch
                                // labels them Update.
                                bool touched = man == 1 || lm != 0 || ot != 0 || elm != 0 || notes.Contains("معالجة") || notes.IndexOf("Auto-processed", StringComparison.OrdinalIgnoreCase) >= 0;

                                // No stored row gives New. An untouched row gives Update, which is
                                // replaced outright. A touched row gives Complete when
                                // DeviceHasMore finds more data, and Duplicate otherwise, which
                                // the import skips.
                                rec.ImportStatus = touched ? (DeviceHasMore(row, rec, man == 1) ? completeLabel : dupLabel) : updateLabel;
                            }
                            else
                                rec.ImportStatus = newLabel;
                        }
                        catch { rec.ImportStatus = newLabel; }
                    }
                });
            });
        }

        /// <summary>
        /// تنظيف تلقائي لحضور موظفين مش موجودين في سجل الموظفين.
        /// بيتشال من daily_attendance، ولو المزامنة متاحة بيتسجل الحذف عشان
        /// يختفي من كل الفروع.
        /// </summary>
        private void CleanupUnmatchedAttendance()
        {
            // The whole cleanup is best-effort. Any failure is swallowed, so opening the page or
            // finishing an import never stops here.
            try
            {
                // حضور الموظفين اللي مش في السجل
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT da.emp_id AS emp_id, CONVERT(varchar(10), da.attendance_date, 23) AS ad
                    FROM daily_attendance da
                    WHERE ISNULL(LTRIM(RTRIM(da.emp_id)),'') <> ''
                      AND NOT EXISTS (SELECT 1 FROM employees e WHERE e.emp_code = da.emp_id)");
                // The count and the per-row sync keys come from this SELECT, which skips blank
                // emp_id values.
                int cnt = dt.Rows.Count;

                if (cnt == 0) return;

                // Deletes every attendance row whose emp_id has no matching employees.emp_code.
                // Matching is by exact code only.
                DatabaseHelper.ExecuteNonQuery(@"
                    DELETE FROM daily_attendance
                    WHERE NOT EXISTS (SELECT 1 FROM employees e WHERE e.emp_code = daily_attendance.emp_id)");

                // تسجيل الحذف للمزامنة عشان الصف يختفي من كل الفروع
                if (_syncService != null)
                {
                    // Each deletion is tracked by its employee and date, formatted as yyyy-MM-dd
                    // by style 23, with id 0. A failure on one row does not stop the others.
                    foreach (DataRow row in dt.Rows)
                    {
                        try
                        {
                            var combo = new { emp_id = row["emp_id"]?.ToString() ?? "", attendance_date = row["ad"]?.ToString() ?? "" };
                            // The composite object, not the id, identifies the row for sync.
                            _syncService.TrackDelete("daily_attendance", 0, combo);
                        }
                        catch { }
                    }
                }

                try
                {
                    // Any failure while reporting is ignored. UpdateStatus touches UI controls,
                    // and this also runs from the Loaded handler.
                    UpdateStatus(_language == 0 ? $"🧹 تم حذف {cnt} حضور غير مربوط تلقائياً" : $"🧹 Auto-removed {cnt} unmatched attendance", true);
                }
                catch { }
            }
            catch { }
        }

        // ==================== IMPORT ====================
        private void BtnImport_Click(object s, RoutedEventArgs e)
        {
            // Duplicate records are excluded even when selected, so re-running an import on the
            // same preview writes nothing new.
            string dupLabel = _language == 0 ? "مكرر" : "Duplicate";
            var selected = _records.Where(r => r.IsSelected && r.IsMatched && !string.IsNullOrEmpty(r.EmpCode)
                && r.ImportStatus != dupLabel).ToList(); // المكرر لا يعاود الاستيراد

            // تخطّي سجلات داخل فترة رواتب مقفلة (حفظ الحالة التاريخية)
            {
                // Records whose resolved day falls inside any closed payroll range are dropped
                // before the count and confirmation, and the user is told how many.
                var lockedRanges = PayrollLock.ClosedRanges();
                int skipped = selected.RemoveAll(r => lockedRanges.Any(x => x.Contains(r.AttDate)));
                if (skipped > 0)
                    Tools.msgs.Show(_language == 0
                        ? $"🔒 تم تخطّي {skipped} سجلاً لوقوعها في فترة رواتب مقفلة."
                        : $"🔒 {skipped} record(s) skipped: they fall in a locked payroll period.");
            }

            // Reached when nothing was selected, or everything selected was a duplicate, unmatched
            // or locked.
            if (selected.Count == 0)
            {
                msgs.Show(_language == 0 ? "لا توجد سجلات محددة للاستيراد" : "No records selected for import");
                return;
            }

            if (!msk_ask.Show(_language == 0
                ? $"هل تريد استيراد {selected.Count} سجل حضور؟"
                : $"Do you want to import {selected.Count} attendance records?"))
                return;

            // Counters are per record. Failures are not rolled back, and the rows that succeeded
            // stay written.
            int success = 0, failed = 0;
            string completeLabel = _language == 0 ? "إكمال" : "Complete";

            // مجموعة استيراد واحدة لكل الجلسة (IMP-<timestamp>) — عشان ترجّع بصمات الاستيراد دي تاني
            string punchBatch = $"IMP-{DateTime.Now:yyMMddHHmmss}";

            // قيمة SQL لوقت بصمة: 'yyyy-MM-dd HH:mm:ss' أو NULL
            static string PV(DateTime? d) => d.HasValue ? $"'{d.Value:yyyy-MM-dd HH:mm:ss}'" : "NULL";

            foreach (var rec in selected)
            {
                try
                {
                    string checkIn = rec.CheckIn.HasValue ? $"'{rec.CheckIn.Value:yyyy-MM-dd HH:mm:ss}'" : "NULL";
                    string checkOut = rec.CheckOut.HasValue ? $"'{rec.CheckOut.Value:yyyy-MM-dd HH:mm:ss}'" : "NULL";

                    // موظف عنده سجل متعالج من قبل: إكمال بصمات (نادر) لا يبوّظه
                    if (rec.ImportStatus == completeLabel)
                    {
                        // Complete rows are updated in place, never deleted, so late, overtime,
                        // manual values and notes already on the row survive.
                        CompleteExisting(rec, checkIn, checkOut, PV);
                        // تسجيل أدلة البصمات بإضافة فقط + منع التكرار (لا حذف لأي بصمة موجودة)
                        try { AttendanceIntegrity.LogDevicePunches(rec.EmpCode, rec.AttDate, rec.CheckIn, rec.CheckOut,
                            new[] { rec.Punch2, rec.Punch3, rec.Punch4, rec.Punch5, rec.Punch6 }, rec.DeviceName ?? "", punchBatch, _syncService); } catch { }
                        success++;
                        continue;
                    }

                    // جديد/تحديث: نحذف سجل اليوم ونعيد إدراجه من بصمات الجهاز
                    DatabaseHelper.ExecuteNonQuery($@"DELETE FROM daily_attendance
                           WHERE emp_id = N'{DatabaseHelper.SafeString(rec.EmpCode)}'
                             AND attendance_date = '{rec.AttDate:yyyy-MM-dd}'");

                    // أول دخول + آخر نزول + البصمات اللي في النص
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO daily_attendance
                        (emp_id, attendance_date, check_in, check_out,
                         punch1, punch2, punch3, punch4, punch5, punch6,
                         check_in_method, check_out_method,
                         check_in_location_id, check_out_location_id,
                         work_hours, overtime_hours, late_minutes, early_leave_minutes,
                         status, is_manual, notes, company_id,
                         created_by, created_date, Iding, pc_nm)
                        VALUES (
                            N'{DatabaseHelper.SafeString(rec.EmpCode)}', '{rec.AttDate:yyyy-MM-dd}',
                            {checkIn}, {checkOut},
                            {PV(rec.Punch1)}, {PV(rec.Punch2)}, {PV(rec.Punch3)}, {PV(rec.Punch4)}, {PV(rec.Punch5)}, {PV(rec.Punch6)},
                            N'{DatabaseHelper.SafeString(rec.CheckInMethod)}', N'{DatabaseHelper.SafeString(rec.CheckOutMethod)}',
                            {(rec.LocationCode > 0 ? rec.LocationCode.ToString() : "NULL")}, {(rec.LocationCode > 0 && rec.CheckOut.HasValue ? rec.LocationCode.ToString() : "NULL")},
                            {rec.WorkHours.ToString(System.Globalization.CultureInfo.InvariantCulture)}, 0, 0, 0,
                            N'Present', 0,
                            N'Imported from device: {DatabaseHelper.SafeString(rec.DeviceName)}',
                            {App.CompanyId},
                            {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}'
                        )");
                    // تسجيل للمزامنة (جديد)
                    _syncService?.TrackInsert("daily_attendance", 0, new
                    {
                        emp_id = rec.EmpCode,
                        attendance_date = rec.AttDate.ToString("yyyy-MM-dd"),
                        check_in = rec.CheckIn?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                        check_out = rec.CheckOut?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                        punch1 = rec.Punch1?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                        punch2 = rec.Punch2?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                        punch3 = rec.Punch3?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                        punch4 = rec.Punch4?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                        punch5 = rec.Punch5?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                        punch6 = rec.Punch6?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                        check_in_method = rec.CheckInMethod ?? "",
                        check_out_method = rec.CheckOutMethod ?? "",
                        work_hours = rec.WorkHours,
                        status = "Present",
                        notes = "Imported from device: " + rec.DeviceName
                    });
                    // تسجيل أدلة البصمات بإضافة فقط + منع التكرار (لا حذف لأي بصمة موجودة)
                    try { AttendanceIntegrity.LogDevicePunches(rec.EmpCode, rec.AttDate, rec.CheckIn, rec.CheckOut,
                        new[] { rec.Punch2, rec.Punch3, rec.Punch4, rec.Punch5, rec.Punch6 }, rec.DeviceName ?? "", punchBatch, _syncService); } catch { }
                    success++;
                }
                catch { failed++; }
            }

            // Mark as imported
            try
            {
                // Raw punches are flagged by employee code and calendar date of AttDate. Only
                // unimported rows change, so the raw_punche fallback no longer offers them.
                foreach (var rec in selected)
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE raw_punche SET imported = 1, imported_at = GETDATE() 
                           WHERE emp_code = N'{DatabaseHelper.SafeString(rec.EmpCode)}' 
                             AND CAST(punch_time AS DATE) = '{rec.AttDate:yyyy-MM-dd}'
                             AND imported = 0");
            }
            catch { }

            // Saved is set once per run, even when some records failed.
            _saved = true;
            string msg = _language == 0 ? $"✅ تم استيراد {success} سجل بنجاح" + (failed > 0 ? $" | ❌ فشل {failed}" : "")
                : $"✅ {success} records imported" + (failed > 0 ? $" | ❌ {failed} failed" : "");
            UpdateStatus(msg, failed == 0);
            msgs.Show(msg);

            // تحديث العرض: المتعالج يصبح "مكرر"
            string dupLabel2 = _language == 0 ? "مكرر" : "Duplicate";
            // Every record from this run, whichever path it took, is relabelled Duplicate, so
            // pressing Import again skips them without refetching.
            foreach (var rec in selected)
                rec.ImportStatus = dupLabel2;
            // The counts are refreshed after relabelling, so imported rows leave the New and
            // Update totals.
            UpdatePreviewCounts();

            // تنظيف تلقائي بعد أي استيراد: حضور لموظفين مش موجودين يتشال
            CleanupUnmatchedAttendance();
        }

        /// <summary>إكمال بصمات على سجل موجود للموظف في هذا اليوم (انصراف/بصمات ناقصة)</summary>
        private void CompleteExisting(DeviceAttendanceRecord rec, string checkIn, string checkOut, System.Func<System.DateTime?, string> PV)
        {
            // Escaped once and reused in the update and the snapshot query.
            string empSql = DatabaseHelper.SafeString(rec.EmpCode);
            string date = rec.AttDate.ToString("yyyy-MM-dd");
            // Check-out and its method, location and work hours are replaced only when the stored
            // check-out is missing or earlier. With no device check-out, the literal false leaves
            // all of them unchanged.
            string checkOutCond = rec.CheckOut.HasValue ? $"(check_out IS NULL OR check_out < {checkOut})" : "(1 = 0)";
            // السجل اليدوي بيحتفظ ببصماته الموجودة؛ غير كده بصمة الجهاز تكسب
            string PunchSet(int i, DateTime? v) => v.HasValue
                ? $"punch{i} = CASE WHEN ISNULL(CAST(is_manual AS INT),0) = 1 THEN ISNULL(punch{i}, {PV(v)}) ELSE {PV(v)} END"
                : $"punch{i} = punch{i}";
            // check_in only fills a missing value. The location columns are included only when the
            // device has a location code above zero.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE daily_attendance SET
                    check_in = ISNULL(check_in, {checkIn}),
                    check_out = CASE WHEN {checkOutCond} THEN {checkOut} ELSE check_out END,
                    {(rec.LocationCode > 0 ? $@"check_in_location_id = ISNULL(check_in_location_id, {rec.LocationCode}), check_out_location_id = CASE WHEN {checkOutCond} THEN {rec.LocationCode} ELSE check_out_location_id END," : "")}
                    check_out_method = CASE WHEN {checkOutCond} THEN N'{DatabaseHelper.SafeString(rec.CheckOutMethod)}' ELSE check_out_method END,
                    work_hours = CASE WHEN {checkOutCond} THEN {rec.WorkHours.ToString(System.Globalization.CultureInfo.InvariantCulture)} ELSE work_hours END,
                    {PunchSet(1, rec.Punch1)}, {PunchSet(2, rec.Punch2)}, {PunchSet(3, rec.Punch3)}, {PunchSet(4, rec.Punch4)}, {PunchSet(5, rec.Punch5)}, {PunchSet(6, rec.Punch6)}
                WHERE emp_id = N'{empSql}' AND attendance_date = '{date}'");

            // Without sync the update stands alone. With sync, the row is read back so the payload
            // carries the stored values rather than the device values.
            if (_syncService == null) return;
            try
            {
                // لقطة الصف بعد الإكمال للمزامنة
                var sync = DatabaseHelper.ExecuteQuery($@"SELECT check_in, check_out, punch1, punch2, punch3, punch4, punch5, punch6,
                        ISNULL(check_in_method,'') AS cim, ISNULL(check_out_method,'') AS com, ISNULL(work_hours,0) AS wh,
                        ISNULL(status,'') AS st, ISNULL(notes,'') AS nt
                    FROM daily_attendance WHERE emp_id = N'{empSql}' AND attendance_date = '{date}'");
                // When the row is gone, nothing is tracked.
                if (sync.Rows.Count == 0) return;
                var r = sync.Rows[0];
                string DbStamp(string c) => r[c] != DBNull.Value ? Convert.ToDateTime(r[c]).ToString("yyyy-MM-dd HH:mm:ss") : "";
                // The completed row is tracked as a full insert of its current state, mirroring
                // the payload of the delete-and-insert path.
                _syncService.TrackInsert("daily_attendance", 0, new
                {
                    emp_id = rec.EmpCode, attendance_date = date,
                    check_in = DbStamp("check_in"), check_out = DbStamp("check_out"),
                    punch1 = DbStamp("punch1"), punch2 = DbStamp("punch2"), punch3 = DbStamp("punch3"),
                    punch4 = DbStamp("punch4"), punch5 = DbStamp("punch5"), punch6 = DbStamp("punch6"),
                    check_in_method = r["cim"]?.ToString() ?? "", check_out_method = r["com"]?.ToString() ?? "",
                    work_hours = Convert.ToDecimal(r["wh"]),
                    status = r["st"]?.ToString() ?? "", notes = r["nt"]?.ToString() ?? ""
                });
            }
            catch { }
        }

        // ==================== HELPERS ====================
        private void ChkSelectAll_Click(object s, RoutedEventArgs e)
        {
            bool check = chkSelectAll.IsChecked == true;
            // Select-all can only check matched records. Unchecking clears every record, unmatched
            // ones included.
            foreach (var r in _records) r.IsSelected = check && r.IsMatched;
        }

        /// <summary>
        /// Counts are found by comparing label text. Duplicate and unmatched records only appear in
        /// the total.
        /// </summary>
        private void UpdatePreviewCounts()
        {
            string newLabel = _language == 0 ? "جديد" : "New";
            string updateLabel = _language == 0 ? "تحديث" : "Update";
            int newCount = _records.Count(r => r.ImportStatus == newLabel);
            int updateCount = _records.Count(r => r.ImportStatus == updateLabel);
            string completeLabel = _language == 0 ? "إكمال" : "Complete";
            int completeCount = _records.Count(r => r.ImportStatus == completeLabel);
            txtPreviewNew.Text = _language == 0 ? $"🆕 جديد: {newCount}" : $"🆕 New: {newCount}";
            // The completion count is added to the update line only when it is above zero.
            txtPreviewUpdate.Text = (_language == 0 ? $"🔄 تحديث: {updateCount}" : $"🔄 Update: {updateCount}")
                + (completeCount > 0 ? (_language == 0 ? $"   ➕ إكمال بصمات: {completeCount}" : $"   ➕ Complete punches: {completeCount}") : "");
            txtPreviewTotal.Text = _language == 0 ? $"{_records.Count} سجل" : $"{_records.Count} records";
        }

        private void UpdateProgress(int percent, string label, string detail)
        {
            progressBar.Value = percent;
            txtProgressPercent.Text = $"{percent}%";
            txtProgressLabel.Text = label;
            txtProgressDetail.Text = detail;
            // An empty detail leaves the previous count text in place, so the last known record
            // count stays visible between stages.
            if (!string.IsNullOrEmpty(detail))
                txtProgressCount.Text = _language == 0 ? detail + " سجل" : detail + " records";
        }

        /// <summary>
        /// Writes to both the toast and the status bar, green for success and amber otherwise. A
        /// toast failure does not stop the status bar update.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#F59E0B"));
        }

        // ==================== HELP & CLOSE ====================
        private void BtnHelp_Click(object s, RoutedEventArgs e) => new Windows.ImportFromDeviceHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // When hosted in the desktop window, that window closes the page. Otherwise a
            // ContentControl parent is cleared.
            if (Window.GetWindow(this) is desktop desktop) desktop.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl c) c.Content = null;
        }

        // ==================== THEME ====================
        public void ApplyTheme(bool isDarkMode)
        {
            // Brushes go into this control's resources under fixed keys, which the markup
            // presumably looks up by key.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
            }

            // The cards are also set directly. The progress card only changes while visible, so a
            // hidden one keeps its previous background.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            cardSettings.Background = cardBg;
            cardPreview.Background = cardBg;
            if (cardProgress.Visibility == Visibility.Visible) cardProgress.Background = cardBg;
        }

        /// <summary>
        /// Builds a brush from a hex colour string for the theme tables above.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        // ==================== APPLY LANGUAGE ====================
        private void ApplyLanguage()
        {
            // Only language 0 gives Arabic and right-to-left. Every other value takes the English
            // branch.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "استيراد من جهاز الحضور";
                txtSubtitle.Text = "سحب بيانات الحضور من أجهزة البصمة";
                lblSecSettings.Text = "إعدادات الاستيراد";
                lblDevice.Text = "📡 الجهاز *"; lblDateFrom.Text = "📅 من تاريخ"; lblDateTo.Text = "📅 إلى تاريخ";
                lblPreviewTitle.Text = "معاينة البيانات المستوردة"; lblSelectAll.Text = "تحديد الكل";
                txtEmptyTitle.Text = "لا توجد بيانات بعد"; txtEmptyDesc.Text = "اختر الجهاز والتاريخ ثم اضغط 'سحب البيانات'";
                txtStatus.Text = "جاهز";
                colSelect.Header = "✓"; colPrvEmpCode.Header = "كود الموظف"; colPrvEmpName.Header = "اسم الموظف";
                colPrvDate.Header = "التاريخ"; colPrvCheckIn.Header = "الحضور"; colPrvCheckOut.Header = "الانصراف";
                colPrvWorkHrs.Header = "ساعات"; colPrvDevice.Header = "الجهاز"; colPrvStatus.Header = "الحالة";
                colPrvP2.Header = "بصمة 2"; colPrvP3.Header = "بصمة 3"; colPrvP4.Header = "بصمة 4"; colPrvP5.Header = "بصمة 5";
                colPrvBreak.Header = "بريك";
                // The fetch and import button captions here are the ones BtnFetch_Click leaves
                // unchanged while it only toggles IsEnabled.
                btnFetch.Content = "سحب البيانات"; btnImport.Content = "استيراد المحدد"; btnCancel.Content = "إغلاق"; btnDiagnose.Content = "تشخيص";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Import from Device";
                txtSubtitle.Text = "Fetch attendance data from biometric devices";
                lblSecSettings.Text = "Import Settings";
                lblDevice.Text = "📡 Device *"; lblDateFrom.Text = "📅 From Date"; lblDateTo.Text = "📅 To Date";
                lblPreviewTitle.Text = "Imported Data Preview"; lblSelectAll.Text = "Select All";
                txtEmptyTitle.Text = "No data yet"; txtEmptyDesc.Text = "Select device and date then press 'Fetch Data'";
                txtStatus.Text = "Ready";
                colSelect.Header = "✓"; colPrvEmpCode.Header = "Emp Code"; colPrvEmpName.Header = "Employee";
                colPrvDate.Header = "Date"; colPrvCheckIn.Header = "Check In"; colPrvCheckOut.Header = "Check Out";
                colPrvWorkHrs.Header = "Hours"; colPrvDevice.Header = "Device"; colPrvStatus.Header = "Status";
                colPrvP2.Header = "Punch 2"; colPrvP3.Header = "Punch 3"; colPrvP4.Header = "Punch 4"; colPrvP5.Header = "Punch 5";
                colPrvBreak.Header = "Break";
                btnFetch.Content = "Fetch Data"; btnImport.Content = "Import Selected"; btnCancel.Content = "Close"; btnDiagnose.Content = "Diagnose";
            }
        }
    }
}

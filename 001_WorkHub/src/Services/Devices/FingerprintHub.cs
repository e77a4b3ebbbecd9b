/*
 * Keeps fingerprint templates in employee_templates and moves them to biometric terminals through
 * a queue table, template_distribution_log. A capture reads a person's templates from one terminal
 * and saves each one as a new version. It then queues an upload row for every other active,
 * sync-enabled terminal of the same family; deletions and full-device syncs queue rows the same
 * way. ProcessPendingDistributionsAsync runs at Start, on a five-minute timer and after a manual
 * sync, and drains up to 200 pending rows grouped by device, with one connection per device on an
 * STA thread. Each row ends as success, pending with a higher attempt count, or failed, and a
 * semaphore allows only one drain at a time.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// Central hub that orchestrates fingerprint synchronization between
    /// the database and all biometric devices in the network.
    /// 
    /// Handles two scenarios:
    /// 1. New enrollment: capture finger → save → distribute to all devices of the family
    /// 2. Device sync: upload all DB templates of a device's family to that device
    /// 
    /// The hub uses a scheduled queue (template_distribution_log) to track
    /// which devices received which templates.
    /// </summary>
    public class FingerprintHub
    {
        /// <summary>
        /// Created on first access and shared by every caller, because the constructor is private.
        /// All callers therefore use one timer, one process gate and one set of event subscribers.
        /// </summary>
        private static FingerprintHub? _instance;
        public static FingerprintHub Instance => _instance ??= new FingerprintHub();

        /// <summary>
        /// Held by Start and Stop so that _isRunning, the timer and the token source always change
        /// together.
        /// </summary>
        private readonly object _lockObj = new object();
        /// <summary>
        /// Created in Start and disposed and cleared in Stop, so each Start builds a fresh timer.
        /// </summary>
        private System.Timers.Timer? _distributionTimer;
        private bool _isRunning;
        /// <summary>
        /// Start replaces this with a new source and Stop cancels it without clearing it. A drain
        /// called after Stop and before the next Start therefore returns at once.
        /// </summary>
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Allows only one drain at a time. A timer tick or manual sync that arrives during a long
        /// drain waits on the gate instead of skipping, then runs its own query afterwards.
        /// </summary>
        private readonly SemaphoreSlim _processGate = new SemaphoreSlim(1, 1);

        // Configuration
        private const int DISTRIBUTION_INTERVAL_MINUTES = 5;
        /// <summary>
        /// A queued row is picked up only while attempt_count is below 3. A failed connection and a
        /// failed upload or delete each add one attempt.
        /// </summary>
        private const int MAX_RETRY_ATTEMPTS = 3;

        public event Action<string>? OnLog;
        /// <summary>
        /// Raised once for each queue row that succeeds; the third argument is the row's action
        /// text, "upload" or "delete".
        /// </summary>
        public event Action<string, int, string>? OnTemplateDistributed; // empCode, deviceId, action
        public event Action<string>? OnError;

        private FingerprintHub() { }

        // ==========================================
        // LIFECYCLE
        // ==========================================
        public void Start()
        {
            lock (_lockObj)
            {
                // A second Start while running returns here, so the Elapsed handler is never
                // attached twice to a live timer.
                if (_isRunning) return;
                _cts = new CancellationTokenSource();
                // 5 * 60 * 1000 = 300000 ms between ticks.
                _distributionTimer = new System.Timers.Timer(DISTRIBUTION_INTERVAL_MINUTES * 60 * 1000);
                // Elapsed fires on a pool thread. With AutoReset set, the next tick fires even
                // while the previous drain is still running; the process gate then makes the later
                // one wait.
                _distributionTimer.Elapsed += async (s, e) => await ProcessPendingDistributionsAsync();
                _distributionTimer.AutoReset = true;
                _distributionTimer.Start();
                _isRunning = true;
                Log("FingerprintHub started");

                // Run initial distribution in background
                _ = Task.Run(() => ProcessPendingDistributionsAsync());
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                if (!_isRunning) return;
                // A drain in progress notices this only at its next check, between devices or
                // between tasks of one device. The device call already running still finishes.
                _cts?.Cancel();
                _distributionTimer?.Stop();
                // The timer is disposed and cleared here, and Start creates a new one.
                _distributionTimer?.Dispose();
                _distributionTimer = null;
                _isRunning = false;
                Log("FingerprintHub stopped");
            }
        }

        // ==========================================
        // CAPTURE: Read all templates from a device and distribute to the family
        // ==========================================
        public bool CaptureFromDevice(IBiometricDevice device, string empCode, int deviceId)
        {
            // Any exception, from the device or the database, is logged through OnError and turns
            // into false.
            try
            {
                // Resolve the user ID the device actually knows this person by.
                string deviceEnroll = ResolveDeviceEnroll(device, empCode);

                var device_templates = device.DownloadFingerprints(deviceEnroll);
                // With no templates on the device, nothing is saved or queued. The driver's
                // LastDiagnostic is logged so the reason can be seen.
                if (device_templates.Count == 0)
                {
                    Log($"⚠ No fingerprints found for {empCode} (device user: {deviceEnroll}) — {device.LastDiagnostic}");
                    return false;
                }

                // The source device's family decides the default template format and which
                // terminals receive the distributed copies.
                var family = BiometricDeviceFactory.GetFamily(device.DeviceType);
                int saved = 0;

                // Each template is re-keyed to empCode before saving, so DB rows and queue rows
                // never carry the terminal's own user ID.
                foreach (var t in device_templates)
                {
                    // Key it under the directory (employees.emp_code) identity, never the terminal's.
                    t.EmpCode = empCode;

                    // Ensure TemplateFormat matches family if device didn't specify
                    if (string.IsNullOrEmpty(t.TemplateFormat) || t.TemplateFormat == "Unknown")
                    {
                        // Only a missing or "Unknown" format is replaced; a format the driver
                        // reported is kept as is.
                        t.TemplateFormat = BiometricDeviceFactory.GetTemplateFormat(family);
                    }

                    // Only saved templates are queued. A failed save skips distribution of that
                    // finger, but the loop goes on with the rest.
                    if (SaveTemplate(t, device.IpAddress, family))
                    {
                        saved++;
                        // deviceId is passed as the excluded device, so the terminal the template
                        // came from does not get a copy of it back.
                        ScheduleDistributionInFamily(t.EmpCode, t.FingerIndex, family, deviceId);
                    }
                }

                Log($"✓ Captured {saved}/{device_templates.Count} fingerprints for {empCode} (device user: {deviceEnroll}, family: {family})");
                // true as soon as one finger saved, even if others failed.
                return saved > 0;
            }
            catch (Exception ex)
            {
                Error($"CaptureFromDevice failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// The user ID a device indexes this person under. The device's users are matched
        /// against the employee's ee_no and emp_code (digits only, leading zeros dropped);
        /// no match or any failure falls back to EmpCode.
        /// </summary>
        private string ResolveDeviceEnroll(IBiometricDevice device, string empCode)
        {
            try
            {
                // Stays empty when the employee row is missing, ee_no is NULL or the lookup
                // throws; an empty normEe is then ignored in the match.
                string eeNo = "";
                try
                {
                    var rd = DatabaseHelper.ExecuteQuery(
                        $"SELECT TOP 1 ISNULL(ee_no,'') AS ee_no FROM employees WHERE emp_code = N'{DatabaseHelper.SafeString(empCode)}'");
                    if (rd.Rows.Count > 0) eeNo = rd.Rows[0]["ee_no"]?.ToString() ?? "";
                }
                catch { }

                // Example: ee_no "E-0042" and emp_code "00042" both normalize to "42". A device
                // user "042" then matches either of them.
                string normEe = NormDevId(eeNo);
                string normEmp = NormDevId(empCode);

                // GetEmployees runs against the live device. If it throws, the outer catch falls
                // back to empCode.
                var users = device.GetEmployees();
                foreach (var u in users)
                {
                    string normDev = NormDevId(u.EmpCode);
                    // Device users whose ID has no digits, or only zeros, normalize to "" and are
                    // skipped, so they can never match.
                    if (string.IsNullOrEmpty(normDev)) continue;
                    // The first device user in list order that matches ee_no or emp_code wins, and
                    // its raw, unnormalized ID is returned.
                    if ((normEe != "" && normDev == normEe) || normDev == normEmp)
                        return u.EmpCode;
                }
            }
            catch { }
            // Reached on no match or on any failure; the directory code is then used as the device
            // user ID.
            return empCode;
        }

        /// <summary>
        /// Normalize an ID for comparison: keep digits only, drop leading zeros.
        /// </summary>
        private static string NormDevId(string raw)
        {
            // Null, empty or whitespace input gives "".
            if (string.IsNullOrWhiteSpace(raw)) return "";
            var sb = new System.Text.StringBuilder();
            foreach (char c in raw) if (char.IsDigit(c)) sb.Append(c);
            // Example: "A-007" keeps "007" and trims to "7"; "000" trims to "". All-zero IDs
            // therefore compare as empty.
            return sb.ToString().TrimStart('0');
        }

        /// <summary>
        /// Replaces the stored template for one employee, finger and format, and returns false
        /// after logging on any failure.
        /// </summary>
        private bool SaveTemplate(FingerprintTemplate template, string sourceDevice,
                                    BiometricDeviceFactory.DeviceFamily family)
        {
            try
            {
                // Check for existing template with same format
                var existing = DatabaseHelper.ExecuteQuery($@"SELECT Id, version FROM employee_templates 
                       WHERE emp_code = N'{DatabaseHelper.SafeString(template.EmpCode)}' 
                         AND finger_index = {template.FingerIndex}
                         AND template_format = N'{DatabaseHelper.SafeString(template.TemplateFormat)}'");

                // The first version for a finger and format is 1. Otherwise it is one more than
                // the version of the first existing row returned; an existing version 3 gives 4.
                int newVersion = 1;
                if (existing.Rows.Count > 0)
                    newVersion = Convert.ToInt32(existing.Rows[0]["version"]) + 1;

                // Delete old template of same format
                DatabaseHelper.ExecuteNonQuery($@"DELETE FROM employee_templates 
                       WHERE emp_code = N'{DatabaseHelper.SafeString(template.EmpCode)}' 
                         AND finger_index = {template.FingerIndex}
                         AND template_format = N'{DatabaseHelper.SafeString(template.TemplateFormat)}'");

                // Insert new template
                using var conn = new SqlConnection(App.dbConns);
                // The insert uses its own parameterised connection, so the binary template_data
                // and the other values go in as typed parameters.
                conn.Open();
                using var cmd = new SqlCommand(@"
                    INSERT INTO employee_templates 
                        (emp_code, finger_index, template_data, template_size, 
                         template_format, quality, flag, captured_from_device, 
                         company_id, version, last_modified)
                    VALUES 
                        (@code, @finger, @data, @size, @format, @quality, @flag, 
                         @device, @company, @version, GETDATE())", conn);

                cmd.Parameters.AddWithValue("@code", template.EmpCode);
                cmd.Parameters.AddWithValue("@finger", template.FingerIndex);
                cmd.Parameters.AddWithValue("@data", template.TemplateData);
                cmd.Parameters.AddWithValue("@size", template.TemplateSize);
                cmd.Parameters.AddWithValue("@format", template.TemplateFormat);
                cmd.Parameters.AddWithValue("@quality", template.Quality);
                cmd.Parameters.AddWithValue("@flag", template.Flag);
                // sourceDevice is the capturing terminal's IP address, and a null becomes DBNull.
                cmd.Parameters.AddWithValue("@device", (object?)sourceDevice ?? DBNull.Value);
                // Each row is stamped with the application's current company.
                cmd.Parameters.AddWithValue("@company", App.CompanyId);
                cmd.Parameters.AddWithValue("@version", newVersion);
                cmd.ExecuteNonQuery();

                // Reached only after the delete and the insert both ran without throwing.
                return true;
            }
            catch (Exception ex)
            {
                Error($"SaveTemplate: {ex.Message}");
                return false;
            }
        }

        // ==========================================
        // SCHEDULE: Queue a template for distribution to a device family
        // This is the core mechanism for terminal↔terminal fingerprint sync
        // ==========================================
        public void ScheduleDistributionInFamily(string empCode, int fingerIndex,
                                                  BiometricDeviceFactory.DeviceFamily family,
                                                  int excludeDeviceId = 0)
        {
            // Writes one pending upload row per matching device. Errors are logged, not thrown,
            // and rows already inserted stay queued.
            try
            {
                // Find all active devices in the same family
                var familyTypes = GetFamilyDeviceTypes(family);
                // Families with no aliases, such as Unknown, return an empty list, and nothing is
                // queued.
                if (familyTypes.Count == 0) return;

                // Example: Hikvision gives "N'Hikvision',N'Hik'". The ToUpper below turns this
                // into "N'HIKVISION',N'HIK'", which is then matched against UPPER(device_type), so
                // the match ignores case.
                string typesFilter = string.Join(",", familyTypes.Select(t => $"N'{t}'"));
                // Devices whose sync_fingerprints is not set are treated as enabled.
                var q = $@"
                    SELECT code, serial_number, device_type FROM attendance_devices 
                    WHERE is_active = 1 
                      AND ISNULL(sync_fingerprints, 1) = 1
                      AND code <> {excludeDeviceId}
                      AND UPPER(device_type) IN ({typesFilter.ToUpper()})";

                // With the default excludeDeviceId of 0, the code <> 0 filter removes only a
                // device whose code is 0.
                var devices = DatabaseHelper.ExecuteQuery(q);
                int scheduled = 0;

                // Rows are added without looking for an earlier pending row for the same finger
                // and device, so each call adds its own set.
                foreach (System.Data.DataRow dr in devices.Rows)
                {
                    int devId = Convert.ToInt32(dr["code"]);
                    // The serial is stored only for reference; processing joins on device_id.
                    string serial = dr["serial_number"]?.ToString()?.Trim() ?? "";

                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO template_distribution_log 
                            (emp_code, finger_index, device_id, device_serial, action, status, scheduled_at)
                        VALUES 
                            (N'{DatabaseHelper.SafeString(empCode)}', {fingerIndex}, 
                             {devId}, N'{DatabaseHelper.SafeString(serial)}', 
                             N'upload', N'pending', GETDATE())");
                    scheduled++;
                }

                Log($"📋 Scheduled {scheduled} {family} devices for {empCode}/finger{fingerIndex}");
            }
            catch (Exception ex) { Error($"ScheduleDistributionInFamily: {ex.Message}"); }
        }

        // Family <-> device-type alias mapping
        private static List<string> GetFamilyDeviceTypes(BiometricDeviceFactory.DeviceFamily family)
        {
            // Device-type aliases for each family, used both to pick upload targets and to pick
            // deletion targets.
            return family switch
            {
                BiometricDeviceFactory.DeviceFamily.ZK =>
                    new List<string> { "ZKTeco", "ZK", "eSSL", "BioMax", "Realand", "Granding" },
                BiometricDeviceFactory.DeviceFamily.Hikvision =>
                    new List<string> { "Hikvision", "Hik" },
                BiometricDeviceFactory.DeviceFamily.Dahua =>
                    new List<string> { "Dahua" },
                BiometricDeviceFactory.DeviceFamily.Suprema =>
                    new List<string> { "Suprema" },
                _ => new List<string>()
            };
        }

        /// <summary>
        /// Re-queues every active template the employee has in this family's format, finger by
        /// finger.
        /// </summary>
        public void ScheduleDistributionForEmployee(string empCode,
                                                     BiometricDeviceFactory.DeviceFamily family,
                                                     int excludeDeviceId = 0)
        {
            try
            {
                // Only templates in this family's format are considered, because devices of
                // another family cannot read them.
                string format = BiometricDeviceFactory.GetTemplateFormat(family);
                var templates = DatabaseHelper.ExecuteQuery($@"SELECT finger_index FROM employee_templates 
                       WHERE emp_code = N'{DatabaseHelper.SafeString(empCode)}' 
                         AND template_format = N'{format}' 
                         AND is_active = 1");

                foreach (System.Data.DataRow t in templates.Rows)
                {
                    int fi = Convert.ToInt32(t["finger_index"]);
                    // Each finger runs its own device query and insert loop through
                    // ScheduleDistributionInFamily.
                    ScheduleDistributionInFamily(empCode, fi, family, excludeDeviceId);
                }
            }
            catch (Exception ex) { Error($"ScheduleDistributionForEmployee: {ex.Message}"); }
        }

        // ==========================================
        // DELETE: Schedule template deletion from all device types
        // ==========================================
        public void ScheduleDeletion(string empCode, BiometricDeviceFactory.DeviceFamily family, int fingerIndex = -1)
        {
            // Unlike uploads, deletions exclude no device; every active, sync-enabled device of
            // the family gets rows.
            try
            {
                var familyTypes = GetFamilyDeviceTypes(family);
                if (familyTypes.Count == 0) return;

                string typesFilter = string.Join(",", familyTypes.Select(t => $"N'{t}'"));
                var devices = DatabaseHelper.ExecuteQuery($@"SELECT code, serial_number FROM attendance_devices 
                       WHERE is_active = 1 
                         AND ISNULL(sync_fingerprints, 1) = 1
                         AND UPPER(device_type) IN ({typesFilter.ToUpper()})");

                foreach (System.Data.DataRow dr in devices.Rows)
                {
                    int devId = Convert.ToInt32(dr["code"]);
                    string serial = dr["serial_number"]?.ToString()?.Trim() ?? "";

                    // If fingerIndex == -1, delete all fingers
                    if (fingerIndex == -1)
                    {
                        // fingerIndex -1 queues ten rows per device, fingers 0 to 9, whether or
                        // not a template exists for each finger.
                        for (int fi = 0; fi < 10; fi++)
                            InsertDeletionTask(empCode, fi, devId, serial);
                    }
                    else
                    {
                        // A single finger queues one row per device.
                        InsertDeletionTask(empCode, fingerIndex, devId, serial);
                    }
                }
            }
            catch (Exception ex) { Error($"ScheduleDeletion: {ex.Message}"); }
        }

        /// <summary>
        /// Schedules deletion of all fingers of the employee on every known device family.
        /// </summary>
        public void ScheduleDeletionFromAllDevices(string empCode)
        {
            try
            {
                // Every family except Unknown is visited. A family with no aliases in
                // GetFamilyDeviceTypes queues nothing.
                foreach (BiometricDeviceFactory.DeviceFamily family in Enum.GetValues<BiometricDeviceFactory.DeviceFamily>())
                {
                    if (family == BiometricDeviceFactory.DeviceFamily.Unknown) continue;
                    ScheduleDeletion(empCode, family);
                }
            }
            catch (Exception ex) { Error($"ScheduleDeletionFromAllDevices: {ex.Message}"); }
        }

        /// <summary>
        /// Has no catch of its own. An insert failure goes up to ScheduleDeletion's catch and ends
        /// the loop for the remaining devices and fingers.
        /// </summary>
        private void InsertDeletionTask(string empCode, int fi, int deviceId, string serial)
        {
            DatabaseHelper.ExecuteNonQuery($@"
                INSERT INTO template_distribution_log 
                    (emp_code, finger_index, device_id, device_serial, action, status, scheduled_at)
                VALUES 
                    (N'{DatabaseHelper.SafeString(empCode)}', {fi}, {deviceId}, 
                     N'{DatabaseHelper.SafeString(serial)}', N'delete', N'pending', GETDATE())");
        }

        // ==========================================
        // PROCESS: Execute all pending distribution tasks (background job)
        // ==========================================
        public async Task ProcessPendingDistributionsAsync()
        {
            // A cancelled token source ends the call before it waits on the gate.
            if (_cts?.IsCancellationRequested ?? false) return;

            // The gate is released in finally, including on the early return when no rows are
            // pending.
            await _processGate.WaitAsync();
            try
            {
                // Get devices that need templates
                var q = $@"
                    SELECT TOP 200 tdl.Id, tdl.emp_code, tdl.finger_index, 
                           tdl.device_id, tdl.action, tdl.attempt_count,
                           ad.device_type, ad.ip_address, ad.port, 
                           ad.username, ad.password, ad.serial_number
                    FROM template_distribution_log tdl
                    INNER JOIN attendance_devices ad ON tdl.device_id = ad.code
                    WHERE tdl.status = 'pending' 
                      AND tdl.attempt_count < {MAX_RETRY_ATTEMPTS}
                      AND ad.is_active = 1
                    ORDER BY tdl.device_id, tdl.scheduled_at";

                var tasks = DatabaseHelper.ExecuteQuery(q);
                // The query takes at most 200 rows, ordered by device and then by scheduling time.
                // Later rows wait for the next drain, and rows for inactive devices are left
                // pending as they are.
                if (tasks.Rows.Count == 0) return;

                Log($"🔄 Processing {tasks.Rows.Count} distribution tasks");

                // Group by device to minimize connections
                var byDevice = new Dictionary<int, List<System.Data.DataRow>>();
                // Groups rows by device_id so that each device gets one connect and one dispose
                // per drain.
                foreach (System.Data.DataRow dr in tasks.Rows)
                {
                    int devId = Convert.ToInt32(dr["device_id"]);
                    if (!byDevice.ContainsKey(devId)) byDevice[devId] = new List<System.Data.DataRow>();
                    byDevice[devId].Add(dr);
                }

                foreach (var kvp in byDevice)
                {
                    if (_cts?.IsCancellationRequested ?? false) break;
                    // Devices are processed one after another, each awaited, so only one device
                    // connection is open at a time.
                    await ProcessDeviceTasksAsync(kvp.Key, kvp.Value);
                }
            }
            catch (Exception ex) { Error($"ProcessPendingDistributions: {ex.Message}"); }
            finally { _processGate.Release(); }
        }

        /// <summary>
        /// Handles every queued row for one device. Connection settings come from the joined
        /// columns of the first row, since all rows in the list share the device.
        /// </summary>
        private async Task ProcessDeviceTasksAsync(int deviceId, List<System.Data.DataRow> tasks)
        {
            // Device SDK work runs on an STA thread.
            await Work_Hub.Helpers.StaTask.Run(() =>
            {
                if (tasks.Count == 0) return;

            var first = tasks[0];
            string devType = first["device_type"]?.ToString()?.Trim() ?? "";
            string devIp = first["ip_address"]?.ToString()?.Trim() ?? "";
            // A NULL port falls back to the factory default for the device type.
            int devPort = first["port"] != DBNull.Value ? Convert.ToInt32(first["port"]) : BiometricDeviceFactory.GetDefaultPort(devType);
            string devUser = first["username"]?.ToString()?.Trim() ?? "";
            string devPass = first["password"]?.ToString()?.Trim() ?? "";

            // For device types without a driver, every row is marked skipped with a completion
            // time. Skipped rows are never selected again.
            if (!BiometricDeviceFactory.IsImplemented(devType))
            {
                // Mark all as skipped — device type not yet wired to a driver
                foreach (System.Data.DataRow t in tasks)
                    MarkTaskStatus(Convert.ToInt32(t["Id"]), "skipped", $"Device type '{devType}' not implemented yet");
                return;
            }

            IBiometricDevice? device = null;
            try
            {
                // The driver is disposed in finally whether connect, the task loop or the
                // timestamp update ends the block.
                device = BiometricDeviceFactory.Create(devType);

                // If the device is unreachable, each row gains one attempt and keeps its pending
                // status. Once attempt_count reaches 3, the drain query stops selecting it, and
                // the status stays pending rather than failed.
                if (!device.Connect(devIp, devPort, devUser, devPass))
                {
                    // Mark retries
                    foreach (System.Data.DataRow t in tasks)
                    {
                        int taskId = Convert.ToInt32(t["Id"]);
                        int attempts = Convert.ToInt32(t["attempt_count"]) + 1;
                        DatabaseHelper.ExecuteNonQuery($@"
                                UPDATE template_distribution_log 
                                SET attempt_count = {attempts},
                                    error_message = N'{DatabaseHelper.SafeString(device.LastError)}'
                                WHERE Id = {taskId}");
                    }
                    Log($"⚠ Device {deviceId} ({devIp}) unreachable - {tasks.Count} tasks deferred");
                    return;
                }

                int successCount = 0, failCount = 0;
                // The target device's family decides which stored format is loaded. A ZK device,
                // for example, only receives ZK-format templates.
                var family = BiometricDeviceFactory.GetFamily(devType);
                string formatForFamily = BiometricDeviceFactory.GetTemplateFormat(family);

                foreach (System.Data.DataRow t in tasks)
                {
                    // On cancellation, the remaining rows for this device are left untouched and
                    // stay pending with their current attempt counts.
                    if (_cts?.IsCancellationRequested ?? false) break;

                    int taskId = Convert.ToInt32(t["Id"]);
                    string empCode = t["emp_code"]?.ToString()?.Trim() ?? "";
                    int fingerIdx = Convert.ToInt32(t["finger_index"]);
                    string action = t["action"]?.ToString()?.Trim() ?? "";

                    bool ok = false;
                    string error = "";

                    try
                    {
                        if (action == "upload")
                        {
                            // A missing active template for this finger and format is counted as a
                            // failed attempt with an explanatory error.
                            var tmpl = LoadTemplate(empCode, fingerIdx, formatForFamily);
                            if (tmpl == null)
                            {
                                error = $"No '{formatForFamily}' template found for {empCode}";
                            }
                            else
                            {
                                // Ensure user exists on device first
                                bool userExists = device.GetEmployees().Any(e => e.EmpCode == empCode);
                                // The check compares the device's user IDs with emp_code exactly,
                                // without the digit normalization used in ResolveDeviceEnroll. The
                                // device's user list is read again for every upload row.
                                if (!userExists)
                                {
                                    string name = GetEmployeeName(empCode);
                                    // A missing user is created with privilege 0 and enabled; the
                                    // result of AddEmployee is not checked before the upload.
                                    device.AddEmployee(new DeviceEmployee
                                    {
                                        EmpCode = empCode,
                                        Name = name,
                                        Privilege = 0,
                                        Enabled = true
                                    });
                                }
                                // A false result records the driver's LastError as the row's error
                                // text.
                                ok = device.UploadFingerprint(tmpl);
                                if (!ok) error = device.LastError;
                            }
                        }
                        else if (action == "delete")
                        {
                            // Deletion uses emp_code and the finger index as stored in the queue
                            // row.
                            ok = device.DeleteFingerprint(empCode, fingerIdx);
                            if (!ok) error = device.LastError;
                        }
                    }
                    catch (Exception ex) { error = ex.Message; }

                    // An action that is neither "upload" nor "delete" leaves ok false and error
                    // empty, and is treated as a failed attempt.
                    if (ok)
                    {
                        MarkTaskStatus(taskId, "success", "");
                        successCount++;
                        OnTemplateDistributed?.Invoke(empCode, deviceId, action);
                    }
                    else
                    {
                        // The new attempt count is computed from the value read at query time.
                        // Example: a row read with attempt_count 2 fails, gets 3 and is marked
                        // failed; one read with 1 gets 2 and stays pending.
                        int attempts = Convert.ToInt32(t["attempt_count"]) + 1;
                        DatabaseHelper.ExecuteNonQuery($@"
                                UPDATE template_distribution_log 
                                SET attempt_count = {attempts},
                                    error_message = N'{DatabaseHelper.SafeString(error)}',
                                    status = CASE WHEN {attempts} >= {MAX_RETRY_ATTEMPTS} 
                                                  THEN N'failed' ELSE N'pending' END
                                WHERE Id = {taskId}");
                        failCount++;
                    }
                }

                // The device's last_fp_sync is then stamped on every pass that reached the task
                // loop, even if every task failed.
                Log($"✓ Device {deviceId} ({devType}): {successCount} success, {failCount} failed");

                // Update device sync timestamp
                DatabaseHelper.ExecuteNonQuery($"UPDATE attendance_devices SET last_fp_sync = GETDATE() WHERE code = {deviceId}");
            }
            finally
            {
                // Disposes the driver, which also covers a failed Connect; device is null only if
                // Create threw.
                device?.Dispose();
            }
            });
        }

        /// <summary>
        /// Sets a final status and completion time. A database error here is swallowed, so the row
        /// stays pending and a later drain can pick it up again.
        /// </summary>
        private void MarkTaskStatus(int taskId, string status, string error)
        {
            try
            {
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE template_distribution_log 
                    SET status = N'{status}',
                        error_message = N'{DatabaseHelper.SafeString(error ?? "")}',
                        completed_at = GETDATE()
                    WHERE Id = {taskId}");
            }
            catch { }
        }

        // ==========================================
        // HELPERS
        // ==========================================
        private FingerprintTemplate? LoadTemplate(string empCode, int fingerIdx, string format)
        {
            // Returns null when no active row matches the employee, finger and format, or when any
            // database error occurs.
            try
            {
                using var conn = new SqlConnection(App.dbConns);
                conn.Open();
                using var cmd = new SqlCommand(@"
                    SELECT TOP 1 template_data, template_size, template_format, quality, flag
                    FROM employee_templates 
                    WHERE emp_code = @code 
                      AND finger_index = @finger 
                      AND template_format = @format
                      AND is_active = 1", conn);
                cmd.Parameters.AddWithValue("@code", empCode);
                cmd.Parameters.AddWithValue("@finger", fingerIdx);
                cmd.Parameters.AddWithValue("@format", format);
                using var rd = cmd.ExecuteReader();
                // Takes the first matching active row. SaveTemplate's delete-then-insert normally
                // leaves one row per employee, finger and format.
                if (!rd.Read()) return null;
                // NULL columns become safe defaults: empty data, size 0, quality 0 and flag 1; a
                // NULL format falls back to the requested one.
                return new FingerprintTemplate
                {
                    EmpCode = empCode,
                    FingerIndex = fingerIdx,
                    TemplateData = rd["template_data"] as byte[] ?? Array.Empty<byte>(),
                    TemplateSize = rd["template_size"] != DBNull.Value ? Convert.ToInt32(rd["template_size"]) : 0,
                    TemplateFormat = rd["template_format"]?.ToString()?.Trim() ?? format,
                    Quality = rd["quality"] != DBNull.Value ? Convert.ToInt32(rd["quality"]) : 0,
                    Flag = rd["flag"] != DBNull.Value ? Convert.ToInt32(rd["flag"]) : 1
                };
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Name used when a missing user is created on a device: the Arabic full name first, then
        /// the English one. If there is no row or the lookup throws, emp_code is used.
        /// </summary>
        private string GetEmployeeName(string empCode)
        {
            try
            {
                var rd = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 ISNULL(full_name_ar, full_name_en) AS name 
                       FROM employees 
                       WHERE emp_code = N'{DatabaseHelper.SafeString(empCode)}'");
                if (rd.Rows.Count > 0) return rd.Rows[0]["name"]?.ToString()?.Trim() ?? empCode;
            }
            catch { }
            return empCode;
        }

        // ==========================================
        // MANUAL SYNC: Sync one device with all templates of its family
        // ==========================================
        public async Task<int> SyncDeviceWithAllTemplatesAsync(int deviceId)
        {
            // Counts queued rows, not completed uploads, and the count is returned even if the
            // drain that follows fails.
            int scheduled = 0;
            try
            {
                var dev = DatabaseHelper.ExecuteQuery($@"SELECT serial_number, device_type FROM attendance_devices WHERE code = {deviceId}");
                // An unknown device code queues nothing and returns 0 without running a drain.
                if (dev.Rows.Count == 0) return 0;

                string serial = dev.Rows[0]["serial_number"]?.ToString()?.Trim() ?? "";
                string devType = dev.Rows[0]["device_type"]?.ToString()?.Trim() ?? "";
                // Family and format come from the device type, so only templates this device can
                // read are queued.
                var family = BiometricDeviceFactory.GetFamily(devType);
                string format = BiometricDeviceFactory.GetTemplateFormat(family);

                // Get all templates of matching format
                var templates = DatabaseHelper.ExecuteQuery($@"
                    SELECT DISTINCT emp_code, finger_index 
                    FROM employee_templates 
                    WHERE template_format = N'{format}' AND is_active = 1");

                // Every distinct employee and finger pair in that format is queued for this one
                // device. The device's own sync_fingerprints and is_active flags are not consulted
                // while queuing.
                foreach (System.Data.DataRow t in templates.Rows)
                {
                    string empCode = t["emp_code"]?.ToString()?.Trim() ?? "";
                    int fingerIdx = Convert.ToInt32(t["finger_index"]);

                    // Rows are appended without checking for existing pending rows for the same
                    // employee, finger and device.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO template_distribution_log 
                            (emp_code, finger_index, device_id, device_serial, action, status, scheduled_at)
                        VALUES 
                            (N'{DatabaseHelper.SafeString(empCode)}', {fingerIdx}, {deviceId}, 
                             N'{DatabaseHelper.SafeString(serial)}', N'upload', N'pending', GETDATE())");
                    scheduled++;
                }

                // A drain then runs at once and waits on the gate if another is in progress.
                // Because one drain takes at most 200 rows, a large sync may finish over several
                // later timer ticks.
                Log($"📋 Scheduled {scheduled} {family} templates for device {deviceId}");

                // Process now
                await ProcessPendingDistributionsAsync();
            }
            catch (Exception ex) { Error($"SyncDeviceWithAllTemplates: {ex.Message}"); }
            // Also reached after a caught error, returning however many rows were queued before
            // the failure.
            return scheduled;
        }

        // ==========================================
        // LOGGING
        // ==========================================
        private void Log(string msg) => OnLog?.Invoke($"[{DateTime.Now:HH:mm:ss}] {msg}");
        /// <summary>
        /// Log and Error both prefix local time as HH:mm:ss, and do nothing when no handler is
        /// attached.
        /// </summary>
        private void Error(string msg) => OnError?.Invoke($"[{DateTime.Now:HH:mm:ss}] {msg}");
    }
}

/*
 * Keeps live connections to every active biometric device listed in the attendance_devices table
 * and saves each punch they push into raw_punche. Start runs one refresh at once, then a 60 s
 * refresh timer and a 30 s heartbeat timer. The refresh connects new or cooled-down devices and
 * drops devices no longer listed. The heartbeat moves unresponsive devices into the failure map so
 * a later refresh retries them. _activeDevices and _failedDevices are shared by both timers and by
 * Stop, and the _refreshing flag keeps refreshes from overlapping.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Timers;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services.Devices
{
    public class RealTimeAttendanceService
    {
        /// <summary>
        /// Raised after the insert statement runs without error, including when the IF NOT EXISTS
        /// check skipped the row as a duplicate.
        /// </summary>
        public event Action<DevicePunchRecord>? OnNewPunch;
        public event Action<int, string>? OnDeviceConnected;
        /// <summary>
        /// Raised only for failed connection attempts, with the error text; heartbeat failures are
        /// only logged.
        /// </summary>
        public event Action<int, string, string>? OnDeviceDisconnected;
        public event Action<string>? OnLog;
        public event Action<string>? OnError;

        private static RealTimeAttendanceService? _instance;
        /// <summary>
        /// The constructor is private, so every caller shares this one lazily created object.
        /// </summary>
        public static RealTimeAttendanceService Instance => _instance ??= new RealTimeAttendanceService();

        /// <summary>
        /// Devices that connected and are being watched, keyed by the table's code column.
        /// </summary>
        private readonly ConcurrentDictionary<int, IBiometricDevice> _activeDevices = new();
        /// <summary>
        /// Time of each device's last failed connect or heartbeat, used to hold back retries for
        /// RECONNECT_INTERVAL_SECONDS.
        /// </summary>
        private readonly ConcurrentDictionary<int, DateTime> _failedDevices = new();
        private System.Timers.Timer? _refreshTimer;
        private System.Timers.Timer? _heartbeatTimer;
        private CancellationTokenSource? _cts;
        private bool _isRunning;
        private readonly object _lockObj = new();
        /// <summary>
        /// 0 when idle and 1 while a refresh runs; it is set and cleared only through Interlocked.
        /// </summary>
        private int _refreshing;

        private const int RECONNECT_INTERVAL_SECONDS = 120;
        private const int DEVICE_REFRESH_INTERVAL_SECONDS = 60;
        private const int HEARTBEAT_INTERVAL_SECONDS = 30;

        private RealTimeAttendanceService() { }

        public int ActiveDevicesCount => _activeDevices.Count;
        public int FailedDevicesCount => _failedDevices.Count;
        public bool IsRunning => _isRunning;

        /// <summary>
        /// Calling Start again while running does nothing; the lock also serializes it against
        /// Stop.
        /// </summary>
        public void Start()
        {
            lock (_lockObj)
            {
                if (_isRunning) return;
                _cts = new CancellationTokenSource();
                _isRunning = true;
                Log("Starting RealTimeAttendanceService...");
                // Runs the first refresh immediately instead of waiting the first 60 000 ms timer
                // tick.
                _ = Task.Run(async () => await RefreshDeviceConnectionsAsync());
                _refreshTimer = new System.Timers.Timer(DEVICE_REFRESH_INTERVAL_SECONDS * 1000);
                // Ticks can fire while a slow refresh is still awaiting connections; the
                // _refreshing guard makes such ticks return.
                _refreshTimer.Elapsed += async (s, e) => await RefreshDeviceConnectionsAsync();
                _refreshTimer.AutoReset = true;
                _refreshTimer.Start();
                _heartbeatTimer = new System.Timers.Timer(HEARTBEAT_INTERVAL_SECONDS * 1000);
                _heartbeatTimer.Elapsed += (s, e) => CheckHeartbeats();
                _heartbeatTimer.AutoReset = true;
                _heartbeatTimer.Start();
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                if (!_isRunning) return;
                // In-flight refresh or heartbeat callbacks check this token only on entry, so work
                // already past that check finishes.
                _cts?.Cancel();
                _refreshTimer?.Stop(); _refreshTimer?.Dispose();
                _heartbeatTimer?.Stop(); _heartbeatTimer?.Dispose();
                foreach (var device in _activeDevices.Values)
                {
                    // Errors are swallowed so one bad device cannot stop the others from being
                    // released.
                    try { device.UnregisterRealtimeEvents(); device.Dispose(); } catch { }
                }
                // Clearing the failure map means a later Start retries every device at once, with
                // no cooldown.
                _activeDevices.Clear(); _failedDevices.Clear();
                _isRunning = false;
                Log("Service stopped");
            }
        }

        private async Task RefreshDeviceConnectionsAsync()
        {
            if (_cts?.IsCancellationRequested == true) return;
            // Sets the flag to 1 only if it was 0; a concurrent caller sees 1 and returns, and the
            // finally block resets it.
            if (Interlocked.CompareExchange(ref _refreshing, 1, 0) != 0) return;
            try
            {
                var devices = DatabaseHelper.ExecuteQuery(@"
                    SELECT code, device_name, device_type, ip_address, port, 
                           username, password, serial_number
                    FROM attendance_devices 
                    WHERE is_active = 1 
                    ORDER BY code");
                var currentDeviceIds = new HashSet<int>();
                foreach (DataRow row in devices.Rows)
                {
                    int deviceId = Convert.ToInt32(row["code"]);
                    currentDeviceIds.Add(deviceId);
                    if (!_activeDevices.ContainsKey(deviceId))
                    {
                        if (_failedDevices.TryGetValue(deviceId, out var lastAttempt))
                        {
                            // Example: a failure at 10:00:00 is skipped by the 10:01:00 refresh
                            // (60 s < 120) and retried by the 10:02:00 one (120 is not < 120).
                            if ((DateTime.Now - lastAttempt).TotalSeconds < RECONNECT_INTERVAL_SECONDS) continue;
                            _failedDevices.TryRemove(deviceId, out _);
                        }
                        // Awaited one at a time, so a slow device delays every device after it in
                        // code order.
                        await TryConnectDeviceAsync(deviceId, row);
                    }
                }
                var missing = new List<int>();
                // Keys are collected first so the dictionary is not modified while it is being
                // enumerated.
                foreach (var kv in _activeDevices) if (!currentDeviceIds.Contains(kv.Key)) missing.Add(kv.Key);
                foreach (var deviceId in missing)
                {
                    // Devices deactivated or deleted in the table are disconnected here.
                    if (_activeDevices.TryRemove(deviceId, out var device))
                    {
                        try { device.UnregisterRealtimeEvents(); device.Dispose(); } catch { }
                        Log($"➖ Device {deviceId} removed from active list");
                    }
                }
            }
            catch (Exception ex) { Error("RefreshDeviceConnections: " + ex.Message); }
            finally { Interlocked.Exchange(ref _refreshing, 0); }
        }

        private async Task TryConnectDeviceAsync(int deviceId, DataRow row)
        {
            await StaTask.Run(() =>
            {
                string deviceType = row["device_type"]?.ToString()?.Trim() ?? "";
                string ip = row["ip_address"]?.ToString()?.Trim() ?? "";
                // A null port falls back to 4370.
                int port = row["port"] != DBNull.Value ? Convert.ToInt32(row["port"]) : 4370;
                string user = row["username"]?.ToString()?.Trim() ?? "";
                string pass = row["password"]?.ToString()?.Trim() ?? "";
                string name = row["device_name"]?.ToString()?.Trim() ?? $"Device {deviceId}";
                // Unsupported types return without a failure entry, so each refresh reaches this
                // check again.
                if (!BiometricDeviceFactory.IsImplemented(deviceType)) return;
                IBiometricDevice? device = null;
                try
                {
                    device = BiometricDeviceFactory.Create(deviceType);
                    if (!device.Connect(ip, port, user, pass))
                    {
                        device.Dispose();
                        // The timestamp starts the reconnect cooldown checked in
                        // RefreshDeviceConnectionsAsync.
                        _failedDevices[deviceId] = DateTime.Now;
                        OnDeviceDisconnected?.Invoke(deviceId, name, device.LastError);
                        return;
                    }
                    device.OnPunchReceived += (sender, punch) =>
                    {
                        // Stamps the punch with this device's table code before it is stored,
                        // because the handler captures deviceId.
                        try { punch.DeviceId = deviceId; HandleRealTimePunch(punch); }
                        catch (Exception ex) { Error("OnPunchReceived: " + ex.Message); }
                    };
                    // A registration failure is only logged; the device is still added and still
                    // watched by the heartbeat.
                    if (!device.RegisterRealtimeEvents())
                        Log($"⚠ {name}: Cannot register realtime events");
                    _activeDevices[deviceId] = device;
                    var info = device.GetDeviceInfo();
                    // The WHERE clause writes the reported serial, and last_sync, only when the
                    // row has no serial yet, so an existing serial is kept.
                    if (!string.IsNullOrEmpty(info.SerialNumber))
                        DatabaseHelper.ExecuteNonQuery($@"UPDATE attendance_devices 
                               SET serial_number = N'{DatabaseHelper.SafeString(info.SerialNumber)}',
                                   last_sync = GETDATE() 
                               WHERE code = {deviceId} AND ISNULL(serial_number, '') = ''");
                    Log($"✓ Connected to {name} ({ip}) | Users: {info.UserCount} | Records: {info.AttendanceCount}");
                    OnDeviceConnected?.Invoke(deviceId, name);
                }
                catch (Exception ex)
                {
                    device?.Dispose();
                    _failedDevices[deviceId] = DateTime.Now;
                    Error($"Connect to {name} failed: {ex.Message}");
                    OnDeviceDisconnected?.Invoke(deviceId, name, ex.Message);
                }
            });
        }

        private void HandleRealTimePunch(DevicePunchRecord punch)
        {
            try
            {
                // Punches without an employee code or with an unset time are dropped silently.
                if (string.IsNullOrEmpty(punch.EmpCode) || punch.PunchTime == DateTime.MinValue) return;
                using var conn = new SqlConnection(App.dbConns);
                conn.Open();
                // A duplicate is the same employee, time and serial, where a null serial matches a
                // null serial. Example: the same punch reported twice with an empty serial is sent
                // as NULL both times and inserted once.
                using var cmd = new SqlCommand(@"
                    IF NOT EXISTS (
                        SELECT 1 FROM raw_punche 
                        WHERE emp_code = @code AND punch_time = @time 
                          AND (device_serial = @sn OR (device_serial IS NULL AND @sn IS NULL))
                    )
                    INSERT INTO raw_punche 
                        (device_id, device_serial, emp_code, punch_time, in_out_mode, 
                         verify_mode, work_code, received_at, received_via, company_id)
                    VALUES 
                        (@devId, @sn, @code, @time, @inout, @verify, @work, GETDATE(), 'realtime', @company)", conn);
                cmd.Parameters.AddWithValue("@devId", punch.DeviceId);
                // An empty serial is sent as NULL so the IS NULL branch of the duplicate check
                // applies.
                cmd.Parameters.AddWithValue("@sn", string.IsNullOrEmpty(punch.DeviceSerial) ? (object)DBNull.Value : punch.DeviceSerial);
                cmd.Parameters.AddWithValue("@code", punch.EmpCode);
                cmd.Parameters.AddWithValue("@time", punch.PunchTime);
                cmd.Parameters.AddWithValue("@inout", punch.InOutMode);
                cmd.Parameters.AddWithValue("@verify", punch.VerifyMode);
                cmd.Parameters.AddWithValue("@work", punch.WorkCode);
                cmd.Parameters.AddWithValue("@company", App.CompanyId);
                cmd.ExecuteNonQuery();
                Log($"📍 {punch.EmpCode} @ {punch.PunchTime:HH:mm:ss} ({punch.InOutLabel}/{punch.VerifyLabel})");
                OnNewPunch?.Invoke(punch);
            }
            catch (Exception ex) { Error("HandleRealTimePunch: " + ex.Message); }
        }

        /// <summary>
        /// A device fails if it reports not connected, if TestConnection returns false, or if
        /// either call throws.
        /// </summary>
        private void CheckHeartbeats()
        {
            if (_cts?.IsCancellationRequested == true) return;
            var failedDevices = new List<int>();
            foreach (var kv in _activeDevices)
            {
                try { if (!kv.Value.IsConnected || !kv.Value.TestConnection()) failedDevices.Add(kv.Key); }
                catch { failedDevices.Add(kv.Key); }
            }
            foreach (var deviceId in failedDevices)
            {
                if (_activeDevices.TryRemove(deviceId, out var device))
                {
                    try { device.UnregisterRealtimeEvents(); device.Dispose(); } catch { }
                    // Marking the device as failed now makes the refresh wait the full cooldown
                    // before reconnecting it.
                    _failedDevices[deviceId] = DateTime.Now;
                    Log($"💔 Device {deviceId} heartbeat failed - will retry");
                }
            }
        }

        /// <summary>
        /// Every log and error line gets an HH:mm:ss prefix before reaching subscribers.
        /// </summary>
        private void Log(string msg) => OnLog?.Invoke($"[{DateTime.Now:HH:mm:ss}] {msg}");
        private void Error(string msg) => OnError?.Invoke($"[{DateTime.Now:HH:mm:ss}] {msg}");
    }
}

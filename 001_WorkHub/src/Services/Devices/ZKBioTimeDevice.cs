/*
 * Treats a ZKBioTime SQL Server database as an IBiometricDevice, so punches are read from its
 * transaction table instead of from a terminal. Connect builds a connection string and tests it
 * once, then stores it. TestConnection and GetAttendanceLogs each open a fresh connection from
 * that string. Reading attendance is the only working operation: realtime events, employee,
 * fingerprint, card and device-control members return false or empty, and OnPunchReceived is never
 * raised by this class.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Work_Hub.Services.Devices
{
    public class ZKBioTimeDevice : IBiometricDevice
    {
        /// <summary>
        /// Set before the test open in Connect, so it stays filled even when that open fails.
        /// </summary>
        private string _connStr = "";
        private bool _connected;
        private string _lastError = "";
        private string _lastDiagnostic = "";
        private string _ip = "";
        /// <summary>
        /// 1433 is the SQL Server default port, also used when Connect gets a port of zero or less.
        /// </summary>
        private int _port = 1433;

        /// <summary>
        /// Also reported as SerialNumber by GetDeviceInfo, which RealTimeAttendanceService writes
        /// into a blank serial_number column.
        /// </summary>
        public string DatabaseName { get; set; } = "zkbiotime";
        /// <summary>
        /// Inserted into the query text as given, not passed as a parameter.
        /// </summary>
        public string TableName { get; set; } = "iclock_transaction";
        public string DeviceName => "ZKBioTime DB";
        public string DeviceType => "ZKBioTime";
        public bool IsConnected => _connected;
        public string LastError => _lastError;
        public string LastDiagnostic => _lastDiagnostic;
        public string IpAddress => _ip;
        public int Port => _port;

        public event EventHandler<DevicePunchRecord>? OnPunchReceived;

        public bool Connect(string ipAddress, int port, string username = "", string password = "")
        {
            try
            {
                _ip = ipAddress;
                _port = port <= 0 ? 1433 : port;
                string db = string.IsNullOrWhiteSpace(DatabaseName) ? "zkbiotime" : DatabaseName.Trim();
                // A named instance such as HOST\INSTANCE is used as given without a port; a plain
                // host becomes HOST,1433 or HOST with the given port.
                string ds = (ipAddress ?? "").Contains("\\") ? ipAddress : $"{ipAddress},{_port}";
                var sb = new SqlConnectionStringBuilder
                {
                    DataSource = ds,
                    InitialCatalog = db,
                    ConnectTimeout = 10,
                    TrustServerCertificate = true
                };
                // An empty username switches to Windows integrated authentication.
                if (string.IsNullOrWhiteSpace(username)) sb.IntegratedSecurity = true;
                else { sb.UserID = username; sb.Password = password ?? ""; }
                _connStr = sb.ConnectionString;
                // Opening once checks reachability and credentials; the using closes it again, so
                // no connection stays open.
                using var conn = new SqlConnection(_connStr);
                conn.Open();
                _connected = true;
                return true;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                _connected = false;
                return false;
            }
        }

        /// <summary>
        /// Only clears the flag; the stored connection string still lets TestConnection and
        /// GetAttendanceLogs work.
        /// </summary>
        public void Disconnect()
        {
            _connected = false;
        }

        /// <summary>
        /// Does not update IsConnected; the heartbeat checks IsConnected separately.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                using var conn = new SqlConnection(_connStr);
                conn.Open();
                return true;
            }
            catch (Exception ex) { _lastError = ex.Message; return false; }
        }

        public List<DevicePunchRecord> GetAttendanceLogs(DateTime fromDate, DateTime toDate,
                                                         bool ignoreDateFilter = false)
        {
            var logs = new List<DevicePunchRecord>();
            _lastDiagnostic = "";
            // Empty only if Connect never reached the point of building the string.
            if (string.IsNullOrEmpty(_connStr))
            {
                _lastError = "Not connected";
                return logs;
            }
            DateTime? firstSeen = null, lastSeen = null;
            // إذا ignoreDateFilter = STOP سحب البيانات كلها ، بدل scan أخطر DB بالكامل: آخر 60 يوم بس
            DateTime from = ignoreDateFilter ? DateTime.Today.AddDays(-60) : fromDate.Date;
            DateTime to = ignoreDateFilter ? DateTime.Today : toDate.Date;
            // Turns the inclusive end day into the next midnight. Example: an end date at 17:30 on
            // day D becomes D+1 00:00, so every punch on day D is included.
            DateTime toExclusive = to.AddDays(1);
            try
            {
                string query = $@"SELECT emp_code, punch_time, punch_state, verify_type, terminal_sn
                                FROM {TableName}
                                WHERE punch_time >= @from AND punch_time < @to
                                ORDER BY emp_code, punch_time";
                using var conn = new SqlConnection(_connStr);
                conn.Open();
                using var cmd = new SqlCommand(query, conn);
                // Allows 120 s for large scans.
                cmd.CommandTimeout = 120;
                cmd.Parameters.AddWithValue("@from", from);
                cmd.Parameters.AddWithValue("@to", toExclusive);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    // Rows with no time or a blank employee code are skipped.
                    if (r["punch_time"] == DBNull.Value) continue;
                    string emp = r["emp_code"]?.ToString()?.Trim() ?? "";
                    if (string.IsNullOrEmpty(emp)) continue;
                    DateTime pt = Convert.ToDateTime(r["punch_time"]);
                    int inout = 0;
                    // A non-numeric state leaves 0, which labels as Check-In; verify_type behaves
                    // the same way.
                    try { if (r["punch_state"] != DBNull.Value) int.TryParse(r["punch_state"].ToString(), out inout); } catch { }
                    int verify = 0;
                    try { if (r["verify_type"] != DBNull.Value) int.TryParse(r["verify_type"].ToString(), out verify); } catch { }
                    string sn = r["terminal_sn"]?.ToString()?.Trim() ?? "";
                    logs.Add(new DevicePunchRecord
                    {
                        EmpCode = emp,
                        PunchTime = pt,
                        InOutMode = inout,
                        InOutLabel = GetInOutLabel(inout),
                        VerifyMode = verify,
                        DeviceSerial = sn
                    });
                    // Tracked by hand because the rows are ordered by employee first, not by time.
                    if (firstSeen == null || pt < firstSeen) firstSeen = pt;
                    if (lastSeen == null || pt > lastSeen) lastSeen = pt;
                }
                _lastDiagnostic = $"رجع/returned={logs.Count} | أول/first={firstSeen?.ToString("yyyy-MM-dd HH:mm") ?? "-"} | " +
                                  $"آخر/last={lastSeen?.ToString("yyyy-MM-dd HH:mm") ?? "-"} | " +
                                  $"نطاق/range={from:yyyy-MM-dd}→{toExclusive.AddDays(-1):yyyy-MM-dd} | DB={DatabaseName} | PC-now={DateTime.Now:yyyy-MM-dd HH:mm}";
            }
            catch (Exception ex)
            {
                // Rows read before the error are still returned.
                _lastError = ex.Message;
                _lastDiagnostic = "ERR: " + ex.Message;
            }
            if (ignoreDateFilter)
            {
                // Runs even after an error, possibly with an empty list; the value returned by
                // SavePunches is appended to the diagnostic.
                _lastDiagnostic += " | CSV=" + DevicePunchCsv.SavePunches(logs, "ZKBIOTIME");
            }
            return logs;
        }

        /// <summary>
        /// Unknown states keep their number, e.g. 7 becomes "State-7".
        /// </summary>
        private static string GetInOutLabel(int state) => state switch
        {
            0 => "Check-In",
            1 => "Check-Out",
            2 => "Break-Out",
            3 => "Break-In",
            4 => "OT-In",
            5 => "OT-Out",
            _ => $"State-{state}"
        };

        public bool ClearAttendanceLogs() => false; // القراءة فقط

        /// <summary>
        /// Returns false, so RealTimeAttendanceService logs a warning and punches come only through
        /// GetAttendanceLogs.
        /// </summary>
        public bool RegisterRealtimeEvents() => false;
        public void UnregisterRealtimeEvents() { }

        /// <summary>
        /// The employee, fingerprint, card and control members below are inert: lists and
        /// dictionaries come back empty and actions return false.
        /// </summary>
        public List<DeviceEmployee> GetEmployees() => new();
        public bool AddEmployee(DeviceEmployee emp) => false;
        public bool UpdateEmployee(DeviceEmployee emp) => false;
        public bool DeleteEmployee(string empCode) => false;
        public bool DeleteAllEmployees() => false;
        public List<FingerprintTemplate> DownloadFingerprints(string empCode) => new();
        public List<FingerprintTemplate> DownloadAllFingerprints() => new();
        public bool UploadFingerprint(FingerprintTemplate template) => false;
        public bool DeleteFingerprint(string empCode, int fingerIndex) => false;
        public Dictionary<string, string> GetEmployeeCards() => new();
        public bool SetEmployeeCard(string empCode, string cardNumber) => false;
        /// <summary>
        /// UserCount and AttendanceCount keep their defaults; only the database name and a fixed
        /// name are reported.
        /// </summary>
        public DeviceInfoModel GetDeviceInfo() => new DeviceInfoModel
        {
            SerialNumber = DatabaseName,
            DeviceName = "ZKBioTime DB"
        };
        public bool SyncDeviceTime() => false;
        public bool RestartDevice() => false;
        public bool Beep() => false;
        public bool EnableDevice() => false;
        public bool DisableDevice() => false;
        /// <summary>
        /// Nothing to release, because every connection is opened and closed within a single call.
        /// </summary>
        public void Dispose() { }
    }
}

/*
 * Drives a biometric attendance terminal through its CGI endpoints over HTTP, with an optional
 * native login through dhnetsdk.dll that is used only for real-time punch events. Connect stores
 * the address and credentials, builds one shared HttpClient, and checks that the device answers
 * the magicBox.cgi probe. Only after that succeeds does it try the native init and login. Most
 * later calls need that client and return an empty list or false when it is null. Log and user
 * queries share one recordFinder sequence: factory.create returns a finder object id, then
 * startFind runs, repeated doFind calls read pages of key=value lines, and close and destroy run
 * in a finally block. Native callbacks reach subscribers through OnPunchReceived after JSON
 * parsing, and Disconnect releases the listen handle, the native session and the HTTP client in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// جهاز داهوا — يعمل عبر HTTP API، مع تسجيل دخول اختياري عبر SDK (dhnetsdk.dll)
    /// للأحداث الفورية.
    /// </summary>
    public class DahuaDevice : IBiometricDevice, IDisposable
    {
        #region SDK P/Invoke

        /// <summary>
        /// Initialises the native library with zero pointers for both the disconnect callback and
        /// its user value; a false return only skips the native login.
        /// </summary>
        [DllImport("dhnetsdk.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool CLIENT_Init(IntPtr cbDisConnect, IntPtr dwUser);

        /// <summary>
        /// Disconnect calls this only after logging out a non-zero login handle.
        /// </summary>
        [DllImport("dhnetsdk.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void CLIENT_Cleanup();

        /// <summary>
        /// Fills the output struct and returns a login handle, or zero on failure; Connect stores
        /// the handle as is, so a zero here leaves real-time events unavailable.
        /// </summary>
        [DllImport("dhnetsdk.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CLIENT_LoginWithHighLevelSecurity(
            ref NET_IN_LOGIN_WITH_HIGHLEVEL_SECURITY pstInParam,
            ref NET_OUT_LOGIN_WITH_HIGHLEVEL_SECURITY pstOutParam);

        /// <summary>
        /// Ends the native session for the handle returned by the login call.
        /// </summary>
        [DllImport("dhnetsdk.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool CLIENT_Logout(IntPtr lLoginID);

        [DllImport("dhnetsdk.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int CLIENT_GetLastError();

        // === Real-time Events ===
        [DllImport("dhnetsdk.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CLIENT_StartListenEx(IntPtr lLoginID);

        /// <summary>
        /// Stops the handle that CLIENT_StartListenEx returned; UnregisterRealtimeEvents zeroes its
        /// stored copy after this call.
        /// </summary>
        [DllImport("dhnetsdk.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool CLIENT_StopListen(IntPtr lListenHandle);

        /// <summary>
        /// Native code keeps only a function pointer to the delegate, so the delegate instance must
        /// stay referenced in _messCallback while listening is active, or the garbage collector may
        /// reclaim it while native code still calls it.
        /// </summary>
        [DllImport("dhnetsdk.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void CLIENT_SetDVRMessCallBack(MessCallBack cbMessage, IntPtr dwUser);

        /// <summary>
        /// Managed signature of the native message callback; MessageCallback reads only lCommand,
        /// pBuf and dwBufLen.
        /// </summary>
        private delegate int MessCallBack(
            int lCommand,
            IntPtr lLoginID,
            IntPtr pBuf,
            uint dwBufLen,
            IntPtr pchDVRIP,
            int nDVRPort,
            bool bAlarmAckFlag,
            int nEventID,
            IntPtr dwUser);

        /// <summary>
        /// Embedded by value in the login output. Field order and the fixed array sizes set the
        /// unmanaged layout, so reordering or resizing any field shifts every later field,
        /// including nError in the output struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NET_DEVICEINFO_Ex
        {
            /// <summary>
            /// Fixed 48-byte, NUL-padded serial buffer; Connect decodes it as ASCII and trims the
            /// trailing NULs.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] sSerialNumber;

            public byte byAlarmInPortNum;
            public byte byAlarmOutPortNum;
            public byte byDiskNum;
            public byte byDVRType;
            public byte byChanNum;

            /// <summary>
            /// These 256 bytes count toward the size that Connect writes into dwSize of the output
            /// struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] byOEMInfo;
        }

        /// <summary>
        /// Passed by ref. Strings are marshalled inline as fixed 64-character buffers, so longer
        /// values are cut to fit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NET_IN_LOGIN_WITH_HIGHLEVEL_SECURITY
        {
            public uint dwSize;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szIP;

            /// <summary>
            /// Receives _sdkPort, not the HTTP port.
            /// </summary>
            public ushort nPort;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szUserName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szPassword;

            public int emSpecCap;   // 0 = TCP normal login
            /// <summary>
            /// Left as a zero pointer because the normal login carries no extra capability
            /// parameter.
            /// </summary>
            public IntPtr pCapParam;
        }

        /// <summary>
        /// dwSize must be set before the call. stuDeviceInfo is read only when a non-zero handle
        /// comes back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NET_OUT_LOGIN_WITH_HIGHLEVEL_SECURITY
        {
            public uint dwSize;
            public NET_DEVICEINFO_Ex stuDeviceInfo;
            /// <summary>
            /// Connect does not read this value; it judges failure only by a zero login handle.
            /// </summary>
            public int nError;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Zero means there is no native session. RegisterRealtimeEvents checks it, and Disconnect
        /// uses it to decide whether to log out and clean up.
        /// </summary>
        private IntPtr _loginId = IntPtr.Zero;
        private string _ipAddress = "";
        /// <summary>
        /// HTTP port reported by Port; Connect maps 0 to 80.
        /// </summary>
        private int _port = 80;
        /// <summary>
        /// Native login port. Connect derives it from the same argument as the HTTP port.
        /// </summary>
        private int _sdkPort = 37777; // DEFAULT_DEVICE_PORT for Dahua
        /// <summary>
        /// Used both by the HttpClient handler and by the native login; Connect substitutes admin
        /// for an empty user name.
        /// </summary>
        private string _username = "";
        private string _password = "";
        /// <summary>
        /// Set once the HTTP probe succeeds, whatever the native login does. IsConnected and
        /// TestConnection read it.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// Holds the message of the most recent failure. No method clears it, so after a later
        /// success it may still describe an earlier operation.
        /// </summary>
        private string _lastError = "";
        private string _deviceName = "Dahua Device";
        /// <summary>
        /// Filled only from the native login output and stamped on each punch record. It stays
        /// empty on HTTP-only connections; GetDeviceInfo reports an HTTP serial without writing
        /// this field.
        /// </summary>
        private string _serialNumber = "";
        /// <summary>
        /// Shared client for every CGI call. It is null before Connect and after Disconnect, and
        /// methods treat null as not connected.
        /// </summary>
        private HttpClient? _httpClient;
        /// <summary>
        /// Handle from CLIENT_StartListenEx; non-zero while events are being delivered.
        /// </summary>
        private IntPtr _alarmHandle = IntPtr.Zero;
        /// <summary>
        /// Keeps the delegate handed to native code reachable while the library may still call it.
        /// </summary>
        private MessCallBack? _messCallback;
        /// <summary>
        /// Summary of the last GetAttendanceLogs call; it is reset at the start of that call.
        /// </summary>
        private string _lastDiagnostic = "";

        #endregion

        #region Public Properties

        /// <summary>
        /// Starts as a fixed label. GetDeviceInfo replaces it once an HTTP serial number is read.
        /// </summary>
        public string DeviceName => _deviceName;
        public string DeviceType => "Dahua";
        public bool IsConnected => _connected;
        public string LastError => _lastError;
        public string LastDiagnostic => _lastDiagnostic;
        public string IpAddress => _ipAddress;
        public int Port => _port;

        #endregion

        #region Connection

        /// <summary>
        /// Returns true as soon as the HTTP probe succeeds. The native login after that is
        /// best-effort: a missing DLL or a failed login leaves _loginId at zero without changing
        /// the result.
        /// </summary>
        public bool Connect(string ipAddress, int port, string username = "", string password = "")
        {
            try
            {
                _ipAddress = ipAddress;
                _port = port == 0 ? 80 : port;      // HTTP port
                // Port 80 or 0 sends the native login to 37777. Any other port is used for both,
                // e.g. 8080 gives HTTP 8080 and native 8080.
                _sdkPort = port == 80 || port == 0 ? 37777 : port;  // SDK login port
                _username = string.IsNullOrEmpty(username) ? "admin" : username;
                _password = password;

                // Initialize HTTP client
                InitHttpClient();

                // Test connection
                if (!TestConnectionViaHttp())
                {
                    _lastError = $"HTTP test failed for {_ipAddress}";
                    return false;
                }

                // Marked connected before the native attempt, so nothing in the native steps below
                // can turn an HTTP success into a failure.
                _connected = true;

                // Try SDK if DLL available
                try
                {
                    // Runs on every Connect. If dhnetsdk.dll cannot be loaded, this first call
                    // throws, and the empty catch below absorbs the exception.
                    if (CLIENT_Init(IntPtr.Zero, IntPtr.Zero))
                    {
                        // Built from the already normalised fields, so the native login uses the
                        // same user name and password as HTTP.
                        NET_IN_LOGIN_WITH_HIGHLEVEL_SECURITY inParam = new()
                        {
                            dwSize = (uint)Marshal.SizeOf<NET_IN_LOGIN_WITH_HIGHLEVEL_SECURITY>(),
                            szIP = _ipAddress,
                            nPort = (ushort)_sdkPort,
                            szUserName = _username,
                            szPassword = _password,
                            emSpecCap = 0
                        };

                        NET_OUT_LOGIN_WITH_HIGHLEVEL_SECURITY outParam = new()
                        {
                            dwSize = (uint)Marshal.SizeOf<NET_OUT_LOGIN_WITH_HIGHLEVEL_SECURITY>()
                        };

                        // The handle is stored even when it is zero; RegisterRealtimeEvents later
                        // relies on that zero to refuse.
                        _loginId = CLIENT_LoginWithHighLevelSecurity(ref inParam, ref outParam);

                        // The serial is decoded only after a successful login, and the null check
                        // guards the by-value array before decoding.
                        if (_loginId != IntPtr.Zero && outParam.stuDeviceInfo.sSerialNumber != null)
                        {
                            // Example: the bytes of ABC followed by 45 NULs decode to "ABC" once
                            // the NULs are trimmed.
                            _serialNumber = Encoding.ASCII
                                .GetString(outParam.stuDeviceInfo.sSerialNumber)
                                .Trim('\0');
                        }
                    }
                }
                catch { }

                return true;
            }
            catch (Exception ex)
            {
                // An exception from InitHttpClient, such as a host that cannot form a valid Uri,
                // ends here and clears the connected flag.
                _lastError = ex.Message;
                _connected = false;
                return false;
            }
        }

        /// <summary>
        /// Disposes any earlier client so repeated Connect calls do not keep old handlers. The
        /// credentials sit on the handler, and PreAuthenticate lets later requests send them once
        /// the first authentication has succeeded.
        /// </summary>
        private void InitHttpClient()
        {
            _httpClient?.Dispose();
            // Example: Connect(ip, 37777) stores _port 37777, so HTTP goes to port 80 while the
            // native login uses 37777.
            int httpPort = _port == 37777 ? 80 : _port;
            var handler = new HttpClientHandler
            {
                Credentials = new NetworkCredential(_username, _password),
                PreAuthenticate = true
            };
            // The 30-second timeout applies to each request. Every caller blocks on .Result or
            // .Wait(), so a slow device stalls the calling thread for up to that long per request.
            // BaseAddress lets later code pass only relative CGI paths.
            _httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(30),
                BaseAddress = new Uri($"http://{_ipAddress}:{httpPort}")
            };
        }

        /// <summary>
        /// Counts any 2xx answer to the system-info query as reachable with accepted credentials;
        /// the body is never read. A timeout or network error returns false, with the message
        /// stored in _lastError.
        /// </summary>
        private bool TestConnectionViaHttp()
        {
            try
            {
                if (_httpClient == null) return false;
                var response = _httpClient.GetAsync("/cgi-bin/magicBox.cgi?action=getSystemInfo").Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Order matters: the listen handle is stopped before the login it belongs to is logged
        /// out, and native cleanup runs only when a login existed. _connected is cleared even when
        /// a step throws.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                UnregisterRealtimeEvents();

                if (_loginId != IntPtr.Zero)
                {
                    CLIENT_Logout(_loginId);
                    _loginId = IntPtr.Zero;
                    // Runs after logout, so the library is released only once its last session is
                    // gone.
                    CLIENT_Cleanup();
                }

                _httpClient?.Dispose();
                _httpClient = null;
            }
            catch { }

            _connected = false;
        }

        /// <summary>
        /// Returns false without any request after Disconnect. Otherwise it sends a fresh probe,
        /// which also updates _lastError on failure.
        /// </summary>
        public bool TestConnection()
        {
            return _connected && TestConnectionViaHttp();
        }

        #endregion

        #region Attendance Logs

        /// <summary>
        /// Reads access-card records through a recordFinder session and keeps only those whose
        /// local date lies within the range. With ignoreDateFilter, the caller's dates are replaced
        /// by a window from 60 days before today through tomorrow, and the result is also saved
        /// through DevicePunchCsv. On failure the method returns whatever was collected so far. The
        /// diagnostic string is built on every path that gets past the client check.
        /// </summary>
        public List<DevicePunchRecord> GetAttendanceLogs(DateTime fromDate, DateTime toDate, bool ignoreDateFilter = false)
        {
            var punches = new List<DevicePunchRecord>();
            _lastDiagnostic = "";

            if (_httpClient == null)
            {
                _lastError = "HTTP not initialized";
                return punches;
            }

            DateTime rangeFrom = ignoreDateFilter ? DateTime.Today.AddDays(-60) : fromDate;
            DateTime rangeTo = ignoreDateFilter ? DateTime.Today.AddDays(1) : toDate;

            try
            {
                // The reply carries a result= line holding the finder object id, which every
                // following call uses.
                HttpResponseMessage createResponse = _httpClient.GetAsync("/cgi-bin/recordFinder.cgi?action=factory.create&name=AccessControlCardRec").Result;
                if (!createResponse.IsSuccessStatusCode)
                {
                    _lastError = $"factory.create failed: {createResponse.StatusCode}";
                    return punches;
                }

                int finderId = ParseDahuaResult(createResponse.Content.ReadAsStringAsync().Result);
                // ParseDahuaResult yields 0 when no parsable result line exists. A zero or
                // negative id stops here, before any finder exists that would need closing.
                if (finderId <= 0)
                {
                    _lastError = "Invalid finder ID";
                    return punches;
                }

                // From here on the finder exists, so the finally block closes and destroys it on
                // every path out of this block.
                try
                {
                    // The device expects yyyy-M-d dates without zero padding. The range covers
                    // whole days, from midnight on the first day to 23:59:59 on the last.
                    string deviceStartStr = rangeFrom.ToString("yyyy-M-d") + " 00:00:00";
                    string deviceEndStr = rangeTo.ToString("yyyy-M-d") + " 23:59:59";
                    // Both times are URL-escaped because they contain a space and colons.
                    string startFindUrl = $"/cgi-bin/recordFinder.cgi?action=startFind&object={finderId}" +
                        $"&condition.StartTime={Uri.EscapeDataString(deviceStartStr)}" +
                        $"&condition.EndTime={Uri.EscapeDataString(deviceEndStr)}";
                    var startResponse = _httpClient.GetAsync(startFindUrl).Result;
                    if (!startResponse.IsSuccessStatusCode)
                    {
                        // A rejected startFind returns the empty list without setting _lastError.
                        return punches;
                    }

                    // Get actual count
                    string countResult = startResponse.Content.ReadAsStringAsync().Result;
                    // Total matches from the found= line of startFind. It is 0 when the line is
                    // absent, and then the paging loop never runs.
                    int totalFound = ParseFoundCount(countResult);

                    // Pages of 100 are pulled until the counted total reaches the reported total
                    // or 50000, a request fails, or a page contributes nothing.
                    int batchSize = 100;
                    int totalFetched = 0;
                    while (totalFetched < totalFound && totalFetched < 50000)
                    {
                        string doFindUrl = $"/cgi-bin/recordFinder.cgi?action=doFind&object={finderId}&count={batchSize}";
                        var doResponse = _httpClient.GetAsync(doFindUrl).Result;
                        if (!doResponse.IsSuccessStatusCode) break;

                        string response = doResponse.Content.ReadAsStringAsync().Result;
                        // batchCount counts only records that pass the UserID and date checks, not
                        // the raw records on the page. Example: a page of 100 records where 30
                        // fall outside the range adds 70 to totalFetched. A page where none pass
                        // ends the loop.
                        int batchCount = ParseDahuaPunches(response, punches, rangeFrom, rangeTo);
                        if (batchCount == 0) break;
                        totalFetched += batchCount;
                    }
                }
                finally
                {
                    try
                    {
                        // Close runs before destroy to free the finder on the device. Their status
                        // codes and any exceptions are ignored, so cleanup cannot replace the
                        // outcome above.
                        _httpClient.GetAsync($"/cgi-bin/recordFinder.cgi?action=close&object={finderId}").Wait();
                        _httpClient.GetAsync($"/cgi-bin/recordFinder.cgi?action=destroy&object={finderId}").Wait();
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
            }

            // Computed over all accumulated punches for the diagnostic; with no punches both print
            // as "-".
            DateTime? earliest = punches.Count > 0 ? punches.Min(p => p.PunchTime) : null;
            DateTime? latest = punches.Count > 0 ? punches.Max(p => p.PunchTime) : null;
            _lastDiagnostic = $"رجع/returned={punches.Count} | أول/first={earliest?.ToString("yyyy-MM-dd HH:mm") ?? "-"} | " +
                              $"آخر/last={latest?.ToString("yyyy-MM-dd HH:mm") ?? "-"} | نطاق/range={rangeFrom:yyyy-MM-dd}→{rangeTo:yyyy-MM-dd} | PC-now={DateTime.Now:yyyy-MM-dd HH:mm}";

            if (ignoreDateFilter)
            {
                // Saving happens only in unfiltered mode, under the DAHUA tag, and whatever
                // SavePunches returns is appended to the diagnostic.
                _lastDiagnostic += " | CSV=" + DevicePunchCsv.SavePunches(punches, "DAHUA");
            }

            return punches;
        }

        /// <summary>
        /// Each line of the form records[i].Field=value sets one field of record i. Records are
        /// grouped by index and appended to the caller's list only after the whole page is read.
        /// Example: records[0].UserID=7 and records[0].CreateTime=1700000000 build one record for
        /// employee 7 at that Unix time in local time. Unknown fields are ignored.
        /// </summary>
        private int ParseDahuaPunches(string response, List<DevicePunchRecord> punches, DateTime fromDate, DateTime toDate)
        {
            var punchDict = new Dictionary<int, DevicePunchRecord>();
            foreach (string line in response.Split('\n'))
            {
                // The value group takes everything after the first '=' that follows the field
                // name, including any further '=' characters. A trailing carriage return is
                // captured too and then removed by Trim.
                var match = Regex.Match(line, @"records\[(\d+)\]\.(\w+)=(.+)");
                if (match.Success)
                {
                    // The regex matches only digits, but an index too large for int makes
                    // int.Parse throw; the caller's try then records the message in _lastError.
                    int index = int.Parse(match.Groups[1].Value);
                    string field = match.Groups[2].Value;
                    string value = match.Groups[3].Value.Trim();

                    if (!punchDict.ContainsKey(index))
                    {
                        // Each record carries the serial from the native login, which is empty
                        // when only HTTP is in use.
                        punchDict[index] = new DevicePunchRecord { DeviceSerial = _serialNumber };
                    }

                    var rec = punchDict[index];
                    switch (field)
                    {
                        case "UserID":
                            rec.EmpCode = value;
                            break;
                        case "CreateTime":
                            // CreateTime is in Unix seconds and is converted using this PC's time
                            // zone.
                            if (long.TryParse(value, out long ts))
                                rec.PunchTime = DateTimeOffset.FromUnixTimeSeconds(ts).LocalDateTime;
                            break;
                        case "Method":
                            if (int.TryParse(value, out int method))
                            {
                                rec.VerifyMode = method;
                                // Unknown method codes keep their number; for example, 7 becomes
                                // Type-7.
                                rec.VerifyLabel = method switch { 0 => "Password", 1 => "Card", 2 => "Fingerprint", 3 => "Face", 4 => "Multi", _ => $"Type-{method}" };
                            }
                            break;
                        case "Type":
                            if (int.TryParse(value, out int type))
                            {
                                rec.InOutMode = type;
                                // Codes 0 and 1 get named labels; for example, 5 becomes Mode-5.
                                rec.InOutLabel = type switch { 0 => "Check-In", 1 => "Check-Out", _ => $"Mode-{type}" };
                            }
                            break;
                    }
                }
            }

            int count = 0;
            // The order of dictionary enumeration is not specified, so punches within one page are
            // not guaranteed to follow record index.
            foreach (var rec in punchDict.Values)
            {
                // Filter out invalid records (no UserID)
                if (string.IsNullOrEmpty(rec.EmpCode)) continue;

                // Compares dates only, so any time on either boundary day is kept.
                if (rec.PunchTime.Date >= fromDate.Date && rec.PunchTime.Date <= toDate.Date)
                {
                    punches.Add(rec);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Always fails and leaves a message in _lastError, whatever the connection state.
        /// </summary>
        public bool ClearAttendanceLogs()
        {
            _lastError = "Dahua: Clearing logs not supported via HTTP API";
            return false;
        }

        #endregion

        #region Real-time Events

        /// <summary>
        /// Needs the native login from Connect and fails on HTTP-only connections without calling
        /// native code. The callback is registered before listening starts, and success is judged
        /// by a non-zero listen handle.
        /// </summary>
        public bool RegisterRealtimeEvents()
        {
            if (_loginId == IntPtr.Zero)
            {
                _lastError = "SDK not connected (HTTP only)";
                return false;
            }

            try
            {
                // Stored in a field so the delegate outlives this call while native code holds its
                // pointer.
                _messCallback = new MessCallBack(MessageCallback);
                CLIENT_SetDVRMessCallBack(_messCallback, IntPtr.Zero);
                _alarmHandle = CLIENT_StartListenEx(_loginId);
                return _alarmHandle != IntPtr.Zero;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no listen handle is held, so Disconnect can call it unconditionally.
        /// The registered message callback itself is left in place.
        /// </summary>
        public void UnregisterRealtimeEvents()
        {
            try
            {
                if (_alarmHandle != IntPtr.Zero)
                {
                    CLIENT_StopListen(_alarmHandle);
                    _alarmHandle = IntPtr.Zero;
                }
            }
            catch { }
        }

        /// <summary>
        /// Raised synchronously from inside the native callback, on whatever thread the library
        /// uses for it. An exception thrown by a handler is swallowed by the catch in
        /// ParseDahuaAlarm.
        /// </summary>
        public event EventHandler<DevicePunchRecord>? OnPunchReceived;

        /// <summary>
        /// Filters by command code and copies the buffer into managed memory before decoding. Every
        /// exception is caught so none crosses back into native code, and 0 is returned for every
        /// message.
        /// </summary>
        private int MessageCallback(int lCommand, IntPtr lLoginID, IntPtr pBuf, uint dwBufLen,
            IntPtr pchDVRIP, int nDVRPort, bool bAlarmAckFlag, int nEventID, IntPtr dwUser)
        {
            try
            {
                // Only this command code is handled; every other message is ignored.
                const int DH_ALARM_ACCESS_CTL_NOTE = 12667;

                if (lCommand == DH_ALARM_ACCESS_CTL_NOTE && pBuf != IntPtr.Zero)
                {
                    // pBuf contains JSON data
                    if (dwBufLen > 0)
                    {
                        byte[] buffer = new byte[dwBufLen];
                        Marshal.Copy(pBuf, buffer, 0, (int)dwBufLen);
                        // Trailing NUL padding is trimmed so the JSON parser sees only the
                        // document.
                        string json = Encoding.UTF8.GetString(buffer).Trim('\0');

                        // Parse Dahua alarm JSON
                        ParseDahuaAlarm(json);
                    }
                }
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Builds one punch from the alarm JSON and raises OnPunchReceived. A UserID string takes
        /// priority over CardNo, and an event with neither is dropped. A missing CreateTime falls
        /// back to the PC's current time, and a missing Method gives 0. Unlike the log parser, this
        /// always records InOutMode 0 labelled Check, and method 4 is labelled Type-4.
        /// </summary>
        private void ParseDahuaAlarm(string json)
        {
            try
            {
                // Expected JSON like:
                // {"UserID":"1", "CardNo":"", "CreateTime":1700000000, "Method":0, ...}
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                var root = doc.RootElement;

                // TryGetString returns null for absent or non-string values, so a numeric UserID
                // falls through to CardNo.
                string empCode = TryGetString(root, "UserID") ?? TryGetString(root, "CardNo") ?? "";
                if (string.IsNullOrEmpty(empCode)) return;

                DateTime time = DateTime.Now;
                // Example: CreateTime 1700000000 becomes that instant in local time. A non-number
                // CreateTime makes TryGetInt64 throw, and the outer catch drops the whole event.
                if (root.TryGetProperty("CreateTime", out var ctEl) && ctEl.TryGetInt64(out long ts))
                    time = DateTimeOffset.FromUnixTimeSeconds(ts).LocalDateTime;

                // As with CreateTime, a Method that is present but not a number makes TryGetInt32
                // throw, and the event is dropped.
                int verify = root.TryGetProperty("Method", out var mEl) && mEl.TryGetInt32(out int m) ? m : 0;

                var record = new DevicePunchRecord
                {
                    EmpCode = empCode,
                    PunchTime = time,
                    VerifyMode = verify,
                    VerifyLabel = verify switch { 0 => "Password", 1 => "Card", 2 => "Fingerprint", 3 => "Face", _ => $"Type-{verify}" },
                    InOutMode = 0,
                    InOutLabel = "Check",
                    DeviceSerial = _serialNumber
                };

                OnPunchReceived?.Invoke(this, record);
            }
            catch { }
        }

        #endregion

        #region Employee Management

        /// <summary>
        /// Uses the same finder protocol as the log query, against the AccessControlCard table and
        /// with no condition, so every card entry is listed. Paging stops at a short page, a failed
        /// request or 10000 counted entries. Entries without a UserID are skipped.
        /// </summary>
        public List<DeviceEmployee> GetEmployees()
        {
            var result = new List<DeviceEmployee>();

            if (_httpClient == null) return result;

            try
            {
                // Create finder
                string createUrl = "/cgi-bin/recordFinder.cgi?action=factory.create&name=AccessControlCard";
                HttpResponseMessage createResponse = _httpClient.GetAsync(createUrl).Result;
                if (!createResponse.IsSuccessStatusCode) return result;

                int finderId = ParseDahuaResult(createResponse.Content.ReadAsStringAsync().Result);
                if (finderId <= 0) return result;

                try
                {
                    // Start find
                    string startUrl = $"/cgi-bin/recordFinder.cgi?action=startFind&object={finderId}";
                    // The startFind reply is not read and no found count is used, so paging
                    // depends on page size alone.
                    _httpClient.GetAsync(startUrl).Wait();

                    // Fetch all users
                    int totalFetched = 0;
                    while (totalFetched < 10000)
                    {
                        string doFindUrl = $"/cgi-bin/recordFinder.cgi?action=doFind&object={finderId}&count=100";
                        var doResponse = _httpClient.GetAsync(doFindUrl).Result;
                        if (!doResponse.IsSuccessStatusCode) break;

                        string response = doResponse.Content.ReadAsStringAsync().Result;
                        int batchCount = ParseDahuaUsers(response, result);
                        // A page with fewer than 100 entries is taken as the last. Example: 230
                        // users give pages of 100, 100 and 30, and the third ends the loop.
                        if (batchCount < 100) break;
                        totalFetched += batchCount;
                    }
                }
                finally
                {
                    try
                    {
                        _httpClient.GetAsync($"/cgi-bin/recordFinder.cgi?action=close&object={finderId}").Wait();
                        _httpClient.GetAsync($"/cgi-bin/recordFinder.cgi?action=destroy&object={finderId}").Wait();
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Uses the same records[i].Field=value grouping as the punch parser and maps UserID,
        /// CardName, CardNo and Authority; ValidFrom and ValidTo lines are matched but discarded.
        /// Returns the number of distinct indexes on the page, including entries dropped for
        /// lacking a UserID, which is what lets GetEmployees detect a full page.
        /// </summary>
        private int ParseDahuaUsers(string response, List<DeviceEmployee> list)
        {
            var userDict = new Dictionary<int, DeviceEmployee>();
            foreach (string line in response.Split('\n'))
            {
                var match = Regex.Match(line, @"records\[(\d+)\]\.(\w+)=(.+)");
                if (match.Success)
                {
                    int index = int.Parse(match.Groups[1].Value);
                    string field = match.Groups[2].Value;
                    string value = match.Groups[3].Value.Trim();

                    if (!userDict.ContainsKey(index))
                        userDict[index] = new DeviceEmployee();

                    var emp = userDict[index];
                    switch (field)
                    {
                        case "UserID":
                            emp.EmpCode = value;
                            break;
                        case "CardName":
                            emp.Name = value;
                            break;
                        case "CardNo":
                            emp.CardNumber = value;
                            break;
                        case "Authority":
                            // A non-numeric Authority leaves Privilege at its default.
                            if (int.TryParse(value, out int auth))
                                emp.Privilege = auth;
                            break;
                        case "ValidFrom":
                            break;
                        case "ValidTo":
                            break;
                    }
                }
            }

            foreach (var emp in userDict.Values)
            {
                if (!string.IsNullOrEmpty(emp.EmpCode))
                    list.Add(emp);
            }

            return userDict.Count;
        }

        /// <summary>
        /// Sends a one-entry insertMulti list in the query string carrying ID, name and authority;
        /// the card number is set separately through SetEmployeeCard. Success means only a 2xx
        /// status; the body is not checked.
        /// </summary>
        public bool AddEmployee(DeviceEmployee emp)
        {
            if (_httpClient == null) return false;

            try
            {
                // A null EmpCode or Name makes Uri.EscapeDataString throw, and the message ends up
                // in _lastError.
                string url = $"/cgi-bin/AccessUser.cgi?action=insertMulti" +
                    $"&UserList[0].UserID={Uri.EscapeDataString(emp.EmpCode)}" +
                    $"&UserList[0].UserName={Uri.EscapeDataString(emp.Name)}" +
                    $"&UserList[0].Authority={emp.Privilege}";

                var response = _httpClient.GetAsync(url).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Sends only UserID and UserName, so Privilege and card are not changed by this call.
        /// </summary>
        public bool UpdateEmployee(DeviceEmployee emp)
        {
            if (_httpClient == null) return false;

            try
            {
                string url = $"/cgi-bin/AccessUser.cgi?action=update" +
                    $"&UserID={Uri.EscapeDataString(emp.EmpCode)}" +
                    $"&UserName={Uri.EscapeDataString(emp.Name)}";

                var response = _httpClient.GetAsync(url).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes one user by ID; the result reflects only the HTTP status.
        /// </summary>
        public bool DeleteEmployee(string empCode)
        {
            if (_httpClient == null) return false;

            try
            {
                string url = $"/cgi-bin/AccessUser.cgi?action=remove&UserID={Uri.EscapeDataString(empCode)}";
                var response = _httpClient.GetAsync(url).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes every user on the device in a single request, with no confirmation step in this
        /// method.
        /// </summary>
        public bool DeleteAllEmployees()
        {
            if (_httpClient == null) return false;

            try
            {
                string url = $"/cgi-bin/AccessUser.cgi?action=removeAll";
                var response = _httpClient.GetAsync(url).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        #endregion

        #region Fingerprint Management

        /// <summary>
        /// Parses info.Fingerprints[i].Field=value lines into templates, starting a new template
        /// whenever the index differs from the previous line. Example: lines for index 0 and then
        /// index 1 yield two templates. If index 0 reappears after index 1, it becomes a third
        /// template.
        /// </summary>
        public List<FingerprintTemplate> DownloadFingerprints(string empCode)
        {
            var result = new List<FingerprintTemplate>();

            if (_httpClient == null) return result;

            try
            {
                string url = $"/cgi-bin/AccessUser.cgi?action=getFingerprint&UserID={Uri.EscapeDataString(empCode)}";
                var response = _httpClient.GetAsync(url).Result;
                if (!response.IsSuccessStatusCode) return result;

                string resp = response.Content.ReadAsStringAsync().Result;
                var lines = resp.Split('\n');

                int fingerIdx = -1;
                FingerprintTemplate? current = null;

                foreach (string line in lines)
                {
                    var match = Regex.Match(line, @"info\.Fingerprints\[(\d+)\]\.(\w+)=(.+)");
                    if (match.Success)
                    {
                        int idx = int.Parse(match.Groups[1].Value);
                        string field = match.Groups[2].Value;
                        string value = match.Groups[3].Value.Trim();

                        if (idx != fingerIdx)
                        {
                            if (current != null) result.Add(current);
                            fingerIdx = idx;
                            current = new FingerprintTemplate
                            {
                                EmpCode = empCode,
                                FingerIndex = idx,
                                TemplateFormat = "Dahua"
                            };
                        }

                        switch (field)
                        {
                            case "Data":
                                // Invalid base64 leaves TemplateData unset for that finger instead
                                // of failing the whole download.
                                try { current!.TemplateData = Convert.FromBase64String(value); }
                                catch { }
                                break;
                            case "Quality":
                                if (int.TryParse(value, out int q)) current!.Quality = q;
                                break;
                        }
                    }
                }

                // Adds the last template, which the loop flushes only when a new index appears.
                if (current != null) result.Add(current);
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Makes one getFingerprint request per user from GetEmployees. DownloadFingerprints
        /// catches its own errors, so a user whose request fails contributes nothing and the loop
        /// continues.
        /// </summary>
        public List<FingerprintTemplate> DownloadAllFingerprints()
        {
            var result = new List<FingerprintTemplate>();

            try
            {
                var employees = GetEmployees();
                foreach (var emp in employees)
                {
                    var templates = DownloadFingerprints(emp.EmpCode);
                    result.AddRange(templates);
                }
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Accepts only the Dahua and ANSI formats. The bytes travel base64-encoded and then
        /// URL-escaped in the query string, so '+', '/' and '=' are percent-encoded. A null
        /// TemplateData makes ToBase64String throw, and the message lands in _lastError.
        /// </summary>
        public bool UploadFingerprint(FingerprintTemplate template)
        {
            if (_httpClient == null) return false;

            // Check format compatibility
            if (template.TemplateFormat != "Dahua" && template.TemplateFormat != "ANSI")
            {
                _lastError = $"Template format '{template.TemplateFormat}' incompatible with Dahua";
                return false;
            }

            try
            {
                string base64 = Convert.ToBase64String(template.TemplateData);
                string url = $"/cgi-bin/AccessUser.cgi?action=insertFingerprint" +
                    $"&UserID={Uri.EscapeDataString(template.EmpCode)}" +
                    $"&Fingerprint.Index={template.FingerIndex}" +
                    $"&Fingerprint.Data={Uri.EscapeDataString(base64)}";

                var response = _httpClient.GetAsync(url).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Removes one finger slot for the user, sending the index unchanged.
        /// </summary>
        public bool DeleteFingerprint(string empCode, int fingerIndex)
        {
            if (_httpClient == null) return false;

            try
            {
                string url = $"/cgi-bin/AccessUser.cgi?action=removeFingerprint" +
                    $"&UserID={Uri.EscapeDataString(empCode)}" +
                    $"&Fingerprint.Index={fingerIndex}";

                var response = _httpClient.GetAsync(url).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        #endregion

        #region Card Management

        /// <summary>
        /// Builds a map from EmpCode to card number out of GetEmployees. Users without a card are
        /// left out, and a repeated EmpCode keeps the last card seen.
        /// </summary>
        public Dictionary<string, string> GetEmployeeCards()
        {
            var result = new Dictionary<string, string>();
            try
            {
                var employees = GetEmployees();
                foreach (var emp in employees)
                {
                    if (!string.IsNullOrEmpty(emp.CardNumber))
                    {
                        result[emp.EmpCode] = emp.CardNumber;
                    }
                }
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Uses the same update action as UpdateEmployee but sends only the card field.
        /// </summary>
        public bool SetEmployeeCard(string empCode, string cardNumber)
        {
            if (_httpClient == null) return false;

            try
            {
                string url = $"/cgi-bin/AccessUser.cgi?action=update" +
                    $"&UserID={Uri.EscapeDataString(empCode)}" +
                    $"&CardNo={Uri.EscapeDataString(cardNumber)}";

                var response = _httpClient.GetAsync(url).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        #endregion

        #region Device Info & Control

        /// <summary>
        /// Starts from the serial captured at native login and overwrites each field with the
        /// matching magicBox query when that query returns 2xx; each reply is key=value text read
        /// by ExtractValue. A successful getSerialNo reply with no sn line replaces the serial with
        /// an empty string. The device name is rebuilt only when a serial is known: platform X and
        /// serial Y give "Dahua X (Y)".
        /// </summary>
        public DeviceInfoModel GetDeviceInfo()
        {
            var info = new DeviceInfoModel { SerialNumber = _serialNumber };

            if (_httpClient == null) return info;

            try
            {
                // Get serial
                var resp1 = _httpClient.GetAsync("/cgi-bin/magicBox.cgi?action=getSerialNo").Result;
                if (resp1.IsSuccessStatusCode)
                {
                    info.SerialNumber = ExtractValue(resp1.Content.ReadAsStringAsync().Result, "sn");
                }

                // Get device type / model
                var resp2 = _httpClient.GetAsync("/cgi-bin/magicBox.cgi?action=getDeviceType").Result;
                if (resp2.IsSuccessStatusCode)
                {
                    info.Platform = ExtractValue(resp2.Content.ReadAsStringAsync().Result, "type");
                }

                // Get software version
                var resp3 = _httpClient.GetAsync("/cgi-bin/magicBox.cgi?action=getSoftwareVersion").Result;
                if (resp3.IsSuccessStatusCode)
                {
                    info.FirmwareVersion = ExtractValue(resp3.Content.ReadAsStringAsync().Result, "version");
                }

                // Get MAC
                var resp4 = _httpClient.GetAsync("/cgi-bin/magicBox.cgi?action=getMACAddress").Result;
                if (resp4.IsSuccessStatusCode)
                {
                    info.MacAddress = ExtractValue(resp4.Content.ReadAsStringAsync().Result, "mac");
                }

                // Update device name
                if (!string.IsNullOrEmpty(info.SerialNumber))
                {
                    _deviceName = $"Dahua {info.Platform} ({info.SerialNumber})";
                }
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
            }

            return info;
        }

        /// <summary>
        /// Sends the PC's local clock, formatted to the second and escaped because of its space and
        /// colons.
        /// </summary>
        public bool SyncDeviceTime()
        {
            if (_httpClient == null) return false;

            try
            {
                DateTime now = DateTime.Now;
                string timeStr = now.ToString("yyyy-MM-dd HH:mm:ss");
                string url = $"/cgi-bin/global.cgi?action=setCurrentTime&time={Uri.EscapeDataString(timeStr)}";
                var response = _httpClient.GetAsync(url).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The HTTP client and the native session are left as they are while the device reboots.
        /// </summary>
        public bool RestartDevice()
        {
            if (_httpClient == null) return false;

            try
            {
                string url = "/cgi-bin/magicBox.cgi?action=reboot";
                var response = _httpClient.GetAsync(url).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns false so callers see the beep as not performed.
        /// </summary>
        public bool Beep()
        {
            // Dahua doesn't have remote beep; no-op
            return false;
        }

        /// <summary>
        /// Reports success without contacting the device, as DisableDevice does.
        /// </summary>
        public bool EnableDevice()
        {
            return true;
        }

        public bool DisableDevice()
        {
            return true;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns the integer from the first parsable result= line, matched case-insensitively, or
        /// 0 when there is none; callers treat 0 as failure. Example: "result=12345\r" parses to
        /// 12345 because Trim removes the carriage return.
        /// </summary>
        private static int ParseDahuaResult(string response)
        {
            foreach (string line in response.Split('\n'))
            {
                if (line.StartsWith("result=", StringComparison.OrdinalIgnoreCase))
                {
                    string val = line.Substring(7).Trim();
                    if (int.TryParse(val, out int result))
                        return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same scan for found=. Example: "found=230" yields 230, and a reply without the line
        /// yields 0.
        /// </summary>
        private static int ParseFoundCount(string response)
        {
            foreach (string line in response.Split('\n'))
            {
                if (line.StartsWith("found=", StringComparison.OrdinalIgnoreCase))
                {
                    string val = line.Substring(6).Trim();
                    if (int.TryParse(val, out int found))
                        return found;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the trimmed text after the first key= line, matched case-insensitively, or an
        /// empty string when no line matches. Example: key sn and line "sn=ABC" give "ABC". The '='
        /// in the prefix keeps key sn from matching a line that starts with "snx=".
        /// </summary>
        private static string ExtractValue(string response, string key)
        {
            // Key=value format, one per line
            foreach (string line in response.Split('\n'))
            {
                if (line.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(key.Length + 1).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// Returns a value only for JSON strings; numbers, nulls and missing properties all give
        /// null.
        /// </summary>
        private static string? TryGetString(System.Text.Json.JsonElement el, string prop)
        {
            if (el.TryGetProperty(prop, out var v) && v.ValueKind == System.Text.Json.JsonValueKind.String)
                return v.GetString();
            return null;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Hands all release work to Disconnect, so Dispose and Disconnect leave the same state,
        /// and only a new Connect builds a fresh HTTP client.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

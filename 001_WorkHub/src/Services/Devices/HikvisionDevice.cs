/*
 * Connects to an access-control terminal through two channels and exposes it through
 * IBiometricDevice. A native SDK, bound by P/Invoke, handles login and pushed real-time events. An
 * HTTP JSON API handles attendance logs, users, fingerprints, cards, device info, time and reboot.
 * Connect probes TCP ports, then tries the SDK login, and falls back to HTTP-only when the SDK
 * library fails to initialise, its port is closed or login fails. The data methods share
 * _httpClient and return an empty or false result when it is null, so Connect must run first.
 * Paged searches send a new search ID on every request, and most failures are caught and written
 * to LastError rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Work_Hub.Services.Devices
{
    /// <summary>
    /// Hikvision Access Control implementation of IBiometricDevice
    /// </summary>
    public class HikvisionDevice : IBiometricDevice, IDisposable
    {
        // HTTP client for ISAPI (primary method)
        private HttpClient _httpClient;
        
        // Connection state
        private bool _connected = false;
        /// <summary>
        /// Handle returned by the SDK login, or -1 when there is no SDK session. A failed login, an
        /// HTTP-only connection and Disconnect all leave it at -1. RegisterRealtimeEvents refuses
        /// to run while it is negative, and Disconnect calls the SDK logout only when it is 0 or
        /// more.
        /// </summary>
        private int _userId = -1;
        private string _ipAddress = "";
        /// <summary>
        /// Port passed to Connect, with 0 replaced by 80. InitHttpClient's default base URL maps
        /// 8000 (and 0) back to 80, so a caller that supplies the SDK port still gets an HTTP
        /// address on port 80.
        /// </summary>
        private int _port = 80;
        /// <summary>
        /// Connect sets this to "admin" when it receives an empty user name. The user name and
        /// password feed the SDK login struct and the HttpClientHandler credentials. Changing
        /// either one only takes effect on the HTTP side after InitHttpClient rebuilds the client.
        /// </summary>
        private string _username = "";
        private string _password = "";
        
        // Device info
        private string _lastError = "";
        /// <summary>
        /// Display name, replaced by GetDeviceInfo with the deviceName returned over HTTP. That
        /// replacement happens even when the returned name is an empty string.
        /// </summary>
        private string _deviceName = "Hikvision Device";
        /// <summary>
        /// Filled only by a successful SDK login, and never by GetDeviceInfo. Every punch is
        /// stamped with this value as DeviceSerial, so punches read in an HTTP-only session carry
        /// an empty serial.
        /// </summary>
        private string _serialNumber = "";
        
        // Real-time monitoring
        private int _realtimeHandle = -1;
        /// <summary>
        /// Keeps the delegate that was handed to native code reachable from this object. A delegate
        /// held only in a local variable could be garbage-collected while the SDK still holds its
        /// function pointer.
        /// </summary>
        private MSGCallBack_V31 _messageCallback;
        
        // Port-discovery results + last protocol error message (for UI display)
        private readonly List<int> _openPorts = new();
        /// <summary>
        /// Connect clears _openPorts and then fills it from its TCP probe. TestConnectionViaHttp
        /// later builds its candidate base URLs from these ports, so their order decides which URL
        /// is tried first.
        /// </summary>
        private string _lastDiagnostic = "";

        public string DeviceName => _deviceName;
        public string DeviceType => "Hikvision";
        public bool IsConnected => _connected;
        public string LastError => _lastError;
        /// <summary>
        /// Text built at the end of each GetAttendanceLogs call: punch count, earliest and latest
        /// punch, queried range, PC clock and the body variant that worked. It is reset to empty at
        /// the start of each call.
        /// </summary>
        public string LastDiagnostic => _lastDiagnostic;
        public string IpAddress => _ipAddress;
        public int Port => _port;

        /// <summary>
        /// Raised only from MessageCallback, so it fires only after RegisterRealtimeEvents has
        /// opened an alarm channel on an SDK session. Reading logs over HTTP never raises it.
        /// </summary>
        public event EventHandler<DevicePunchRecord> OnPunchReceived;

        #region HCNetSDK P/Invoke Declarations (lazy loading fallback)

        /// <summary>
        /// DllImport resolves the library on the first call to an entry point. A missing or
        /// wrong-architecture DLL therefore surfaces as an exception from NET_DVR_Init inside
        /// Connect, where it is caught and the device is used over HTTP only.
        /// </summary>
        [DllImport("HCNetSDK.dll", EntryPoint = "NET_DVR_Init")]
        private static extern bool NET_DVR_Init();

        [DllImport("HCNetSDK.dll", EntryPoint = "NET_DVR_Cleanup")]
        private static extern bool NET_DVR_Cleanup();

        [DllImport("HCNetSDK.dll", EntryPoint = "NET_DVR_Login_V40")]
        private static extern int NET_DVR_Login_V40(ref NET_DVR_USER_LOGIN_INFO pLoginInfo, ref NET_DVR_DEVICEINFO_V40 lpDeviceInfo);

        [DllImport("HCNetSDK.dll", EntryPoint = "NET_DVR_Logout")]
        private static extern bool NET_DVR_Logout(int iUserID);

        [DllImport("HCNetSDK.dll", EntryPoint = "NET_DVR_GetLastError")]
        private static extern int NET_DVR_GetLastError();

        [DllImport("HCNetSDK.dll", EntryPoint = "NET_DVR_SetConnectTime")]
        private static extern bool NET_DVR_SetConnectTime(uint dwWaitTime, uint dwTryTimes);

        [DllImport("HCNetSDK.dll", EntryPoint = "NET_DVR_SetupAlarmChan_V41")]
        private static extern int NET_DVR_SetupAlarmChan_V41(int iUserID, ref NET_DVR_SETUPALARM_PARAM lpSetupParam);

        [DllImport("HCNetSDK.dll", EntryPoint = "NET_DVR_CloseAlarmChan_V30")]
        private static extern bool NET_DVR_CloseAlarmChan_V30(int lAlarmHandle);

        [DllImport("HCNetSDK.dll", EntryPoint = "NET_DVR_SetDVRMessageCallBack_V50")]
        private static extern bool NET_DVR_SetDVRMessageCallBack_V50(int iIndex, MSGCallBack_V31 fMessageCallBack, IntPtr pUser);

        // Real-time message callback for events
        private delegate bool MSGCallBack_V31(int lCommand, ref NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser);

        #endregion

        #region Native Struct Definitions

        /// <summary>
        /// Sequential layouts must match the native structs field for field, because the marshaler
        /// copies them by position. MessageCallback builds the punch time from the year through
        /// second fields; dwRes is not read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NET_DVR_TIME_V30
        {
            public uint dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond, dwRes;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NET_DVR_USER_LOGIN_INFO
        {
            /// <summary>
            /// ByValTStr copies at most SizeConst minus one characters and ends with a terminating
            /// NUL. That leaves 128 usable characters for the address and 63 each for the user name
            /// and password; longer values are cut off before they reach the SDK.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string sDeviceAddress;
            public byte byUseTransport;
            public ushort wPort;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string sUserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string sPassword;
            public IntPtr cbLoginResult;
            public IntPtr pUser;
            [MarshalAs(UnmanagedType.Bool)] public bool bUseAsynLogin;
            public byte byProxyType, byUseUTCTime, byLoginMode, byHttps;
            public int iProxyID;
            public byte byVerifyMode;
            /// <summary>
            /// Reserved padding that keeps the managed size equal to the native one. Connect leaves
            /// it unassigned, so the field order and sizes here are the only thing holding the
            /// layout together.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 119)] public byte[] byRes2;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NET_DVR_DEVICEINFO_V30
        {
            /// <summary>
            /// Connect decodes these bytes as ASCII and trims NUL padding to form _serialNumber.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public byte[] sSerialNumber;
            public byte byAlarmInPortNum, byAlarmOutPortNum, byDiskNum, byDVRType, byChanNum, byStartChan;
            public byte byAudioChanNum, byIPChanNum, byZeroChanNum, byMainProto, bySubProto, bySupport, bySupport1, bySupport2;
            public ushort wDevType;
            public byte bySupport3, byMultiStreamProto, byStartDChan, byStartDTalkChan, byHighDChanNum, bySupport4, byLanguageType;
            public byte byVoiceInChanNum, byStartVoiceInChanNo, bySupport5, bySupport6, byMirrorChanNum;
            public ushort wStartMirrorChanNo;
            public byte bySupport7, byRes2;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NET_DVR_DEVICEINFO_V40
        {
            /// <summary>
            /// The V40 info wraps the V30 info as its first member. Only
            /// struDeviceV30.sSerialNumber is read after login.
            /// </summary>
            public NET_DVR_DEVICEINFO_V30 struDeviceV30;
            public byte bySupportLock, byRetryLoginTime, byPasswordLevel, byProxyType;
            public uint dwSurplusLockTime;
            public byte byCharEncodeType, bySupportDev5;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 254)] public byte[] byRes2;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NET_DVR_SETUPALARM_PARAM
        {
            /// <summary>
            /// RegisterRealtimeEvents fills this with Marshal.SizeOf of this managed struct. Adding
            /// or removing a field changes the size the SDK is told as well as the layout.
            /// </summary>
            public uint dwSize;
            public byte byLevel;            // 1=immediate
            public byte byAlarmInfoType;    // 1=attendance/access-control events
            public byte byRetAlarmTypeV40;  // 1=extended structure
            public byte byRetDevInfoVersion;
            public byte byRetVQDAlarmType;
            public byte byFaceAlarmDetection;
            public byte bySupport;
            public byte byBrokenNetHttp;
            public ushort wTaskNo;
            public byte byDeployType;
            /// <summary>
            /// RegisterRealtimeEvents allocates this with the same length, 117. Keep the two
            /// numbers in step when the struct changes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 117)] public byte[] byRes1;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NET_DVR_ALARMER
        {
            /// <summary>
            /// These flags mark which of the following fields the SDK filled. MessageCallback
            /// receives this struct but reads nothing from it; it works only from pAlarmInfo.
            /// </summary>
            public byte byUserIDValid, bySerialValid, byVersionValid, byDeviceNameValid;
            public byte byMacAddrValid, byLinkPortValid, byDeviceIPValid, bySocketIPValid;
            public int lUserID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public byte[] sSerialNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] sDeviceName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] byMacAddr;
            public ushort wLinkPort;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] sDeviceIP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] sSocketIP;
            public byte byIpProtocol;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)] public byte[] byRes2;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NET_DVR_ACS_ALARM_INFO
        {
            /// <summary>
            /// Copied from the raw pointer by Marshal.PtrToStructure in MessageCallback. Of its
            /// fields, only dwMinor, struTime, byCardNo and byEmployeeNo are used.
            /// </summary>
            public uint dwSize;
            public uint dwMajor;            // event major category (5 = access control)
            public uint dwMinor;            // event minor type (75=Card Match, 77=FP Match, 79=Face Match)
            public NET_DVR_TIME_V30 struTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] sNetUser;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] struRemoteHostAddr;
            public uint dwCardReaderKind, dwCardReaderNo, dwDoorNo, dwVerifyNo;
            public uint dwAlarmInNo, dwAlarmOutNo, dwCaseSensorNo, dwRs485No, dwMultiCardGroupNo;
            public ushort wAccessChannel;
            public byte byDeviceNo, byCardType, byAllowListNo, byReportChannel, byCardReaderKind, byCardReaderNo;
            /// <summary>
            /// 32-character ANSI card number. MessageCallback uses it as the employee code only
            /// when byEmployeeNo decodes to an empty string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string byCardNo;
            public byte byCardEventType;
            /// <summary>
            /// Raw employee-number bytes. MessageCallback decodes them as ASCII and trims NULs and
            /// whitespace.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] byEmployeeNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)] public byte[] byRes;
        }

        #endregion

        #region Connection Methods

        public bool Connect(string ipAddress, int port, string username = "", string password = "")
        {
            try
            {
                _ipAddress = ipAddress;
                // Port from the list may be 0 (meaning auto) - avoid building an invalid URI
                _port = port == 0 ? 80 : port;
                _username = string.IsNullOrEmpty(username) ? "admin" : username;
                _password = password;
                _openPorts.Clear();

                // -------------------------------------------------------------
                // الخطوة 0: تحقّق من الوصول إلى الجهاز أصلاً
                //   بعض الأجهزة تفتح منفذاً غير 80/8000، وبعضها تتيح ISAPI على
                //   نفس منفذ HTTP — لذلك نفحص أكثر من منفذ ونكمل مع كل منفذ مفتوح.
                // -------------------------------------------------------------
                var candidatePorts = new List<int>();
                // The caller's port goes first, followed by 80, 443 and 8000 without repeats: 8080
                // gives [8080, 80, 443, 8000], while 80 gives [80, 443, 8000]. Each probe waits up
                // to 2.5 s, so a silent host costs about 7.5–10 s before the error is returned.
                if (_port > 0 && _port < 65536) candidatePorts.Add(_port);
                foreach (int p in new[] { 80, 443, 8000 })
                    if (!candidatePorts.Contains(p)) candidatePorts.Add(p);

                foreach (int p in candidatePorts)
                    if (ProbePort(_ipAddress, p, 2500)) _openPorts.Add(p);

                // When no port answers, Connect stops here, before the SDK is touched. The
                // bilingual message lists every port that was tried.
                if (_openPorts.Count == 0)
                {
                    _lastError =
                        $"لا يستجيب {_ipAddress} على المنافذ {string.Join("، ", candidatePorts)}. " +
                        $"الأسباب المعتادة: الجهاز مطفأ، أو عنوانه تغيّر، أو الحاسب على شبكة فرعية أخرى، " +
                        $"أو نقطة الواى فاى تمنع الأجهزة من رؤية بعضها (Client Isolation)، أو جدار حماية يحجب المنفذ" +
                        $" / {_ipAddress} is not answering on ports {string.Join(", ", candidatePorts)} " +
                        $"(device off, address changed, different subnet, Wi-Fi client isolation, or firewall)";
                    _connected = false;
                    return false;
                }

                // -------------------------------------------------------------
                // الخطوة 1: HCNetSDK (منفذ SDK غالباً 8000؛ نتخطّاه إن لم يكن مفتوحاً)
                // -------------------------------------------------------------
                bool sdkInit;
                try { sdkInit = NET_DVR_Init(); }
                catch { sdkInit = false; } // dll missing / wrong processor / locked

                // Each HTTP fallback sets _lastError before testing, but TestConnectionViaHttp
                // then clears it on success or overwrites it on failure. The SDK reason therefore
                // survives in neither outcome.
                if (!sdkInit)
                {
                    _lastError = "HCNetSDK غير متاح — استخدام ISAPI HTTP فقط / HCNetSDK unavailable — using ISAPI HTTP only";
                    InitHttpClient();
                    // نتحقق من أن المصادقة فعلاً تعمل قبل أن نعلن الاتصال
                    if (TestConnectionViaHttp()) { _connected = true; return true; }
                    return false;
                }

                // Uses the raw port argument, not _port. If the caller gave 80 or 0, the SDK is
                // tried on 8000; any other port, such as 8080, serves as both the SDK port and the
                // first HTTP candidate.
                int sdkPort = (port == 80 || port == 0) ? 8000 : port;
                if (!_openPorts.Contains(sdkPort))
                {
                    _lastError = $"منفذ الـ SDK {sdkPort} مغلق — استخدام ISAPI HTTP فقط" +
                                 $" / SDK port {sdkPort} closed — using ISAPI HTTP only";
                    InitHttpClient();
                    if (TestConnectionViaHttp()) { _connected = true; return true; }
                    return false;
                }

                // A 3000 ms wait and a single try bound how long the blocking login below can
                // hang. A failure to apply these settings is ignored.
                try { NET_DVR_SetConnectTime(3000, 1); } catch { }

                // Synchronous login (bUseAsynLogin false): the call blocks and returns the user
                // handle directly, so no login callback is needed.
                var loginInfo = new NET_DVR_USER_LOGIN_INFO
                {
                    sDeviceAddress = ipAddress,
                    sUserName = _username,
                    sPassword = _password,
                    wPort = (ushort)sdkPort,
                    bUseAsynLogin = false,
                    byHttps = 0
                };

                var deviceInfo = new NET_DVR_DEVICEINFO_V40();
                // A handle of 0 or more means success. It is kept in _userId for logout and for
                // opening the alarm channel.
                _userId = NET_DVR_Login_V40(ref loginInfo, ref deviceInfo);

                // On a failed login, the SDK error code goes into _lastError before the HTTP
                // fallback. _userId stays negative, so real-time events cannot be registered later
                // in this session.
                if (_userId < 0)
                {
                    int err = NET_DVR_GetLastError();
                    _lastError = $"NET_DVR_Login_V40 failed (error {err})";
                    InitHttpClient();
                    if (TestConnectionViaHttp()) { _connected = true; return true; }
                    return false;
                }

                // Trim('\0') removes NUL padding from both ends of the fixed 48-byte buffer.
                if (deviceInfo.struDeviceV30.sSerialNumber != null)
                    _serialNumber = Encoding.ASCII.GetString(deviceInfo.struDeviceV30.sSerialNumber).Trim('\0');

                // After an SDK login, the HTTP client gets the default base URL and is not tested
                // here, unlike in the fallback paths. TestConnection performs that check on
                // demand.
                InitHttpClient();
                _connected = true;
                return true;
            }
            catch (Exception ex)
            {
                // Catches failures such as errors while marshaling the login struct. The device is
                // then marked disconnected, with the exception text as the reason.
                _lastError = ex.Message;
                _connected = false;
                return false;
            }
        }

        /// <summary>
        /// Uses the default base URL derived from _ipAddress and _port, with a 20 s timeout.
        /// </summary>
        private void InitHttpClient()
        {
            InitHttpClient(null, 20);
        }

        /// <summary>
        /// Each call disposes the current client and builds a new one. Its handler carries the
        /// current credentials with PreAuthenticate set, so credentials changed later need another
        /// call before HTTP requests use them.
        /// </summary>
        private void InitHttpClient(string? baseUrl, int timeoutSeconds = 20)
        {
            try
            {
                _httpClient?.Dispose();

                var handler = new HttpClientHandler
                {
                    Credentials = new System.Net.NetworkCredential(_username, _password),
                    PreAuthenticate = true,
                    ServerCertificateCustomValidationCallback = (m, c, ch, e) => true // ISAPI uses self-signed certs
                };

                if (string.IsNullOrEmpty(baseUrl))
                {
                    int httpPort = (_port == 8000 || _port == 0) ? 80 : _port;
                    baseUrl = $"http://{_ipAddress}:{httpPort}";
                }

                _httpClient = new HttpClient(handler)
                {
                    Timeout = TimeSpan.FromSeconds(timeoutSeconds),
                    BaseAddress = new Uri(baseUrl)
                };

            }
            catch
            {
                // Ignore HTTP client init errors
            }
        }

        /// <summary>
        /// فحص TCP خفيف للتحقق من أن المنفذ مفتوح على الجهاز.
        /// مهلة قصيرة (لا يُستخدم فحص الـ ping أبداً لأن كثيراً من الأجهزة تعطّله).
        /// </summary>
        
        private static bool ProbePort(string host, int port, int timeoutMs)
        {
            try
            {
                using var client = new System.Net.Sockets.TcpClient();
                // BeginConnect plus a timed wait gives a bounded probe. A timeout returns false,
                // and disposing the client at the end of the scope abandons the pending attempt. A
                // refused connection makes EndConnect throw, and the catch turns that into false.
                // True therefore means a TCP handshake completed within timeoutMs.
                var ar = client.BeginConnect(host, port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(timeoutMs, false))
                    return false;
                client.EndConnect(ar);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries each candidate base URL in order, using an 8 s client, with a GET of
        /// /ISAPI/System/deviceInfo. The first success rebuilds the client on that URL with 20 s
        /// and clears _lastError. Either way it replaces _httpClient, so after a failure the client
        /// points at the last URL tried. Calling it from TestConnection can therefore switch the
        /// base URL.
        /// </summary>
        private bool TestConnectionViaHttp()
        {
            // إذا لم يُفحص وصول المنافذ بعد (حالة ISAPI-only عند غياب SDK)
            // نفحص 80/443/SDK الآن بدلاً من تخمين منفذ واحد.
            if (_openPorts.Count == 0)
            {
                // Probes _port, 80, 443 and 8000, skipping values outside 1–65535 and ports
                // already listed. A successful Connect leaves _openPorts non-empty, so this branch
                // runs only when the list is empty.
                foreach (int p in new[] { _port, 80, 443, 8000 })
                    if (p > 0 && p < 65536 && !_openPorts.Contains(p) && ProbePort(_ipAddress, p, 2500))
                        _openPorts.Add(p);
            }

            // Build the candidate base URLs from the ports that are actually open.
            // 443 => https (no port in url), 80 => http, anything else => both schemes.
            var candidates = new List<string>();
            void Add(string u) { if (!candidates.Contains(u)) candidates.Add(u); }
            foreach (int p in _openPorts)
            {
                if (p == 443) Add($"https://{_ipAddress}");
                else if (p == 80) Add($"http://{_ipAddress}");
                else { Add($"https://{_ipAddress}:{p}"); Add($"http://{_ipAddress}:{p}"); }
            }

            if (candidates.Count == 0)
            {
                _lastError = $"لا منفذ مفتوح على {_ipAddress} / no open port on {_ipAddress}";
                return false;
            }

            var errors = new List<string>();
            foreach (string url in candidates)
            {
                try
                {
                    // The short 8 s timeout bounds the scan: five candidates that never answer
                    // cost about 40 s before the method gives up.
                    InitHttpClient(url, 8);
                    if (_httpClient == null) continue;

                    var response = _httpClient.GetAsync("/ISAPI/System/deviceInfo").Result;
                    if (response.IsSuccessStatusCode)
                    {
                        InitHttpClient(url, 20); // restore a longer timeout for real work
                        _lastError = "";
                        return true;
                    }

                    // A 401 gets a credentials hint because it shows the port speaks HTTP but
                    // rejected the login. Other failing statuses are recorded by number only.
                    errors.Add(response.StatusCode == System.Net.HttpStatusCode.Unauthorized
                        ? $"{url} ⇒ 401 (اسم المستخدم أو كلمة المرور غير صحيحة / wrong username or password)"
                        : $"{url} ⇒ HTTP {(int)response.StatusCode}");
                }
                catch (Exception ex)
                {
                    // Because the request is awaited through .Result, failures arrive wrapped in
                    // an AggregateException. The inner exception's message is the one that names
                    // the network error.
                    var inner = ex.InnerException?.Message ?? ex.Message;
                    errors.Add($"{url} ⇒ {inner}");
                }
            }

            _lastError = "تعذّر الوصول إلى ISAPI / ISAPI unreachable: " + string.Join(" | ", errors);
            return false;
        }

        /// <summary>
        /// Closes the alarm channel first, then logs out the SDK handle, then runs SDK cleanup,
        /// then drops the HTTP client. Everything sits in one try, so an exception at any step
        /// skips the remaining steps in it. _connected is set to false regardless.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                UnregisterRealtimeEvents();
                if (_userId >= 0)
                {
                    NET_DVR_Logout(_userId);
                    _userId = -1;
                }
                NET_DVR_Cleanup();
                _httpClient?.Dispose();
                _httpClient = null;
            }
            catch { }
            _connected = false;
        }

        /// <summary>
        /// Returns false without any network call when not connected or when there is no client.
        /// Otherwise it repeats the full URL scan, which rebuilds _httpClient.
        /// </summary>
        public bool TestConnection()
        {
            // نتحقق من وجود عميل HTTP + مصادقته
            return _connected && _httpClient != null && TestConnectionViaHttp();
        }

        #endregion

        #region Attendance Logs (Virtual - uses HTTP ISAPI)

        /// <summary>
        /// Reads access-control events page by page over HTTP. The first request probes up to four
        /// body variants, and the first one accepted is reused for every later page. Paging stops
        /// on an HTTP error, a body that is not a JSON object, a final status, a short page or a
        /// position of 100000. Punches collected before an error are still returned.
        /// </summary>
        public List<DevicePunchRecord> GetAttendanceLogs(DateTime fromDate, DateTime toDate, bool ignoreDateFilter = false)
        {
            var punches = new List<DevicePunchRecord>();
            _lastDiagnostic = "";
            if (_httpClient == null)
            {
                _lastError = "HTTP client not initialized";
                return punches;
            }

            // -------------------------------------------------------------
            // "ensureAll" mode: request the last 60 days up to tomorrow
            // instead of the caller's window, so that stored punches are
            // returned despite small timezone or clock differences.
            // -------------------------------------------------------------
            DateTime queryFrom = ignoreDateFilter ? DateTime.Today.AddDays(-60) : fromDate;
            // The 60-day window is computed from DateTime.Today, so it moves with the PC date
            // rather than the caller's arguments.
            DateTime queryTo   = ignoreDateFilter ? DateTime.Today.AddDays(1)   : toDate;

            // -1 means no variant has been accepted yet. Once set, only that variant is sent, and
            // the diagnostic reports it as V1–V4.
            int fmtVariant = -1;                 // the search-body format that worked
            // Requested page size. The device may return fewer, which is why the position advances
            // by what actually came back.
            int batchSize  = 30;

            try
            {
                int searchPos = 0;
                bool hasMore = true;

                // Build one time-window for the current format variant.
                // Variants include both an offset-qualified window and
                // a plain window — cheap insurance against per-firmware quirks.
                var tzStart = new DateTimeOffset(queryFrom).ToString("yyyy-MM-ddTHH:mm:sszzz");
                // The end is queryTo plus one day minus one second. A midnight toDate therefore
                // covers its whole day up to 23:59:59, while a toDate that already carries a time
                // reaches that time minus one second on the next day. The tz strings carry the
                // PC's UTC offset as +hh:mm; the plain strings carry none.
                var tzEnd = new DateTimeOffset(queryTo.AddDays(1).AddSeconds(-1)).ToString("yyyy-MM-ddTHH:mm:sszzz");
                var plainStart = queryFrom.ToString("yyyy-MM-ddTHH:mm:ss");
                var plainEnd = queryTo.AddDays(1).AddSeconds(-1).ToString("yyyy-MM-ddTHH:mm:ss");

                // searchID must be a NEW GUID for each paging batch (Hikvision API)
                var searchGuid = Guid.NewGuid().ToString();

                // BuildBody captures searchGuid as a variable, not as a value. Each new GUID
                // assigned just before a call is the one that call sends. Variants 1 and 3 send
                // major 0 plus minor 0; variants 0 and 2 send major 5 with no minor field.
                object BuildBody(int v, int pos)
                {
                    var cond = new Dictionary<string, object>
                    {
                        ["searchID"] = searchGuid,
                        ["searchResultPosition"] = pos,
                        ["maxResults"] = batchSize,
                        // major=0 = all event types, 5 = access-control only
                        ["major"] = (v == 1 || v == 3) ? 0 : 5,
                        ["startTime"] = (v >= 2) ? plainStart : tzStart,
                        ["endTime"] = (v >= 2) ? plainEnd : tzEnd
                    };
                    // minor=0 means all minor events
                    if (v == 1 || v == 3) cond["minor"] = 0;
                    return new Dictionary<string, object> { ["AcsEventCond"] = cond };
                }

                // The 100000 cap bounds paging even when the device keeps answering MORE or keeps
                // returning full pages.
                while (hasMore && searchPos < 100000)
                {
                    string responseJson;

                    // Probing runs only on the first pass. If no variant is accepted the loop
                    // breaks, and a success fixes fmtVariant for every later page.
                    if (fmtVariant < 0)
                    {
                        responseJson = "";
                        string lastProbeError = "";
                        // probe: #0 offset+major5, #1 offset+major0+minor0, #2 plain+major5, #3 plain+major0+minor0.
                        // Remember WHY each variant failed — the final message must say what the
                        // device actually complained about, not just a generic HTTP status.
                        for (int v = 0; v < 4; v++)
                        {
                            searchGuid = Guid.NewGuid().ToString(); // ← NEW GUID per probe attempt

                            var probeContent = new StringContent(
                                JsonSerializer.Serialize(BuildBody(v, searchPos)),
                                Encoding.UTF8, "application/json");
                            // Each probe posts with the current searchPos, which is 0 on the first
                            // pass. The body is read even on failure so that the device's own
                            // error text can be reported.
                            var probeResp = _httpClient.PostAsync(
                                "/ISAPI/AccessControl/AcsEvent?format=json", probeContent).Result;
                            string probeJson = probeResp.Content.ReadAsStringAsync().Result;

                            if (probeResp.IsSuccessStatusCode)
                            {
                                fmtVariant = v;
                                responseJson = probeJson;
                                break;
                            }

                            // The error body is flattened to one line and cut to 400 characters.
                            // Only the last failing variant's message is kept, so after four
                            // failures LastError shows the V4 reason.
                            string snippet = (probeJson ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
                            if (snippet.Length > 400) snippet = snippet.Substring(0, 400);
                            lastProbeError = $"HTTP {(int)probeResp.StatusCode} {probeResp.StatusCode} @ AcsEvent V{v + 1} | {snippet}";
                        }
                        // When all four variants are refused, the method returns an empty list,
                        // with LastError set to that final probe error.
                        if (fmtVariant < 0)
                        {
                            _lastError = lastProbeError;
                            break;
                        }
                    }
                    else
                    {
                        searchGuid = Guid.NewGuid().ToString(); // ← NEW GUID per paging batch

                        var content = new StringContent(
                            JsonSerializer.Serialize(BuildBody(fmtVariant, searchPos)),
                            Encoding.UTF8, "application/json");
                        var response = _httpClient.PostAsync(
                            "/ISAPI/AccessControl/AcsEvent?format=json", content).Result;
                        responseJson = response.Content.ReadAsStringAsync().Result;

                        // format failed after probing it once? say why and stop — retrying
                        // won't help
                        if (!response.IsSuccessStatusCode)
                        {
                            string snippet = (responseJson ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
                            if (snippet.Length > 400) snippet = snippet.Substring(0, 400);
                            _lastError = $"HTTP {(int)response.StatusCode} {response.StatusCode} @ AcsEvent | {snippet}";
                            break;
                        }
                    }

                    // Any body that, after leading whitespace, does not start with '{' ends
                    // paging. LastError is not set, so an empty result can come back with no error
                    // text.
                    if (!(responseJson ?? "").TrimStart().StartsWith("{"))
                    {
                        hasMore = false;
                        break;
                    }

                    // Advances by numOfMatches, otherwise by the punches added, otherwise by 30.
                    // Example: MORE with 10 matches advances 10 and fetches again. A missing count
                    // with 30 added advances 30. An unrecognised status with 12 added stops,
                    // because 12 < 30. Skipped items lower the punch count but not numOfMatches.
                    int events = ParseAcsEvents(responseJson, punches, out string status, out int matches);

                    // Use the number of matches actually returned as the step size:
                    // the device may cap maxResults below the requested batch size
                    searchPos += (matches > 0) ? matches : ((events > 0) ? events : batchSize);

                    // continue while the device signals more, or while batches are full
                    if (status.Equals("MORE", StringComparison.OrdinalIgnoreCase)) hasMore = true;
                    else if (status.Equals("OK", StringComparison.OrdinalIgnoreCase) ||
                             status.Equals("NoMoreMatches", StringComparison.OrdinalIgnoreCase))
                        hasMore = false;
                    else hasMore = events >= batchSize;
                }
            }
            catch (Exception ex)
            {
                // Timeouts and other request failures land here. Punches gathered from earlier
                // pages stay in the list, and the diagnostic below is still built.
                _lastError = ex.Message;
            }

            // تشخيص مفصّل: كم رجعنا، وما هو أقدم/أحدث حدث، وما نطاق الاستعلام مقارنةً
            // بوقت الحاسب — حتى نعرف بدقة سبب "لم يُسحب شيء"
            var minTime = punches.Count > 0 ? punches.Min(p => p.PunchTime) : (DateTime?)null;
            var maxTime = punches.Count > 0 ? punches.Max(p => p.PunchTime) : (DateTime?)null;
            // The variant is shown 1-based so it matches the V1–V4 labels used in probe error
            // messages.
            _lastDiagnostic =
                $"رجع/returned={punches.Count} | " +
                $"أول/first={(minTime?.ToString("yyyy-MM-dd HH:mm") ?? "-")} | " +
                $"آخر/last={(maxTime?.ToString("yyyy-MM-dd HH:mm") ?? "-")} | " +
                $"نطاق/range={queryFrom:yyyy-MM-dd}→{queryTo:yyyy-MM-dd} | " +
                $"PC-now={DateTime.Now:yyyy-MM-dd HH:mm}" +
                (fmtVariant >= 0 ? $" | صيغة/variant=V{fmtVariant + 1}" : "");

            // When reading EVERYTHING (for the permanent CSV copy), persist it
            // and append the result of the save to the diagnostic text.
            if (ignoreDateFilter)
                _lastDiagnostic += $" | CSV=" + DevicePunchCsv.SavePunches(punches, "HIK");

            return punches;
        }

        /// <summary>
        /// Appends one punch per usable InfoList item. It returns how many were added and reports
        /// responseStatusStrg and numOfMatches through the out parameters. If parsing fails the
        /// status stays empty, so the caller stops unless 30 or more punches were added.
        /// </summary>
        private int ParseAcsEvents(string json, List<DevicePunchRecord> punches,
                                   out string statusStrg, out int numMatches)
        {
            int count = 0;
            statusStrg = "";
            numMatches = 0;

            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                // ISAPI JSON envelope: AcsEvent { responseStatusStrg, numOfMatches, InfoList: [ ... ] }
                if (root.TryGetProperty("AcsEvent", out var acs))
                {
                    if (acs.TryGetProperty("responseStatusStrg", out var st)) statusStrg = st.GetString() ?? "";
                    // numOfMatches is read only when it is a JSON number. Otherwise it stays 0 and
                    // the caller falls back to the punch count.
                    if (acs.TryGetProperty("numOfMatches", out var nm) && nm.ValueKind == JsonValueKind.Number) numMatches = nm.GetInt32();

                    if (acs.TryGetProperty("InfoList", out var list))
                    {
                        foreach (var item in list.EnumerateArray())
                        {
                            try
                            {
                                // Hikvision uses employeeNoString (string), not employeeNo (int)
                                string empCode = TryGetString(item, "employeeNoString")
                                              ?? TryGetString(item, "employeeNo") ?? "";
                                if (string.IsNullOrEmpty(empCode))
                                    empCode = TryGetString(item, "cardNo") ?? "";
                                if (string.IsNullOrEmpty(empCode)) continue;

                                string? timeStr = TryGetString(item, "time");
                                // Invariant-culture parsing of ISO text, for example
                                // "…T08:15:00+03:00", gives dto.DateTime of 08:15 with the offset
                                // dropped. Text without an offset keeps its clock time too. Items
                                // whose time is missing or unparseable are skipped.
                                if (!DateTimeOffset.TryParse(timeStr,
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    System.Globalization.DateTimeStyles.None, out var dto))
                                    continue; // skip unparseable timestamps (never use 'now')

                                // device timestamps are in the DEVICE's timezone
                                // — store them verbatim as device-local wall clock
                                DateTime punchTime = dto.DateTime;

                                // A missing minorEventType gives 0: check-in, labelled "Event-0".
                                // A non-numeric value makes GetInt32 throw, and the per-item catch
                                // drops that event.
                                int minorType = item.TryGetProperty("minorEventType", out var met) ? met.GetInt32() : 0;

                                punches.Add(new DevicePunchRecord
                                {
                                    EmpCode = empCode,
                                    PunchTime = punchTime,
                                    InOutMode = MapMinorToInOut(minorType),
                                    InOutLabel = MapMinorToLabel(minorType),
                                    VerifyMode = 1,
                                    VerifyLabel = "Hikvision",
                                    DeviceSerial = _serialNumber
                                });
                                count++;
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // When the whole document fails to parse, the error is recorded and the count so
                // far is returned, which is 0 when parsing failed before any item.
                _lastError = ex.Message;
            }

            return count;
        }

        /// <summary>
        /// Returns false on every call and makes no request to the device.
        /// </summary>
        public bool ClearAttendanceLogs()
        {
            _lastError = "Hikvision: Clearing logs not supported via ISAPI";
            return false;
        }

        /// <summary>
        /// Needs an SDK session. It sets the message callback first, then opens the alarm channel,
        /// and keeps the channel handle for UnregisterRealtimeEvents and Disconnect.
        /// </summary>
        public bool RegisterRealtimeEvents()
        {
            if (_userId < 0)
            {
                _lastError = "SDK not connected (only ISAPI available)";
                return false;
            }

            try
            {
                // Assigning the delegate to a field before passing it keeps it reachable for as
                // long as this object lives.
                _messageCallback = new MSGCallBack_V31(MessageCallback);
                if (!NET_DVR_SetDVRMessageCallBack_V50(0, _messageCallback, IntPtr.Zero))
                {
                    _lastError = "SetDVRMessageCallBack failed";
                    return false;
                }

                var setupParam = new NET_DVR_SETUPALARM_PARAM
                {
                    dwSize = (uint)Marshal.SizeOf<NET_DVR_SETUPALARM_PARAM>(),
                    byLevel = 1,            // Immediate
                    byAlarmInfoType = 1,    // Attendance/access-control info type
                    byRetAlarmTypeV40 = 1,  // Use extended structure
                    byFaceAlarmDetection = 1,
                    byRes1 = new byte[117]
                };

                // A negative handle means the channel did not open. The method then returns false
                // without updating LastError.
                _realtimeHandle = NET_DVR_SetupAlarmChan_V41(_userId, ref setupParam);
                return _realtimeHandle >= 0;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Resetting the handle to -1 makes repeat calls do nothing, which lets Disconnect call
        /// this unconditionally.
        /// </summary>
        public void UnregisterRealtimeEvents()
        {
            try
            {
                if (_realtimeHandle >= 0)
                {
                    NET_DVR_CloseAlarmChan_V30(_realtimeHandle);
                    _realtimeHandle = -1;
                }
            }
            catch { }
        }

        /// <summary>
        /// Handles only COMM_ALARM_ACS messages that have an info pointer. It takes the employee
        /// code from byEmployeeNo, falling back to byCardNo, and drops events that have neither. It
        /// returns true in every path, and all exceptions, including those thrown by event
        /// handlers, are swallowed.
        /// </summary>
        private bool MessageCallback(int lCommand, ref NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            try
            {
                const int COMM_ALARM_ACS = 0x5002;

                if (lCommand != COMM_ALARM_ACS || pAlarmInfo == IntPtr.Zero)
                    return true;

                // Copies the native bytes into the managed struct using the layout declared above.
                var info = Marshal.PtrToStructure<NET_DVR_ACS_ALARM_INFO>(pAlarmInfo);

                // Hikvision stores code in employeeNo (string) more than cardNo
                string empCode = "";
                if (info.byEmployeeNo != null)
                    empCode = Encoding.ASCII.GetString(info.byEmployeeNo).Trim('\0').Trim();
                if (string.IsNullOrEmpty(empCode))
                    empCode = info.byCardNo?.Trim() ?? "";
                if (string.IsNullOrEmpty(empCode))
                    return true;

                DateTime punchTime;
                try
                {
                    // Invalid components, such as a month of 0, make the DateTime constructor
                    // throw, and the PC's current time is used instead. The HTTP parser takes the
                    // other approach and skips such events.
                    punchTime = new DateTime((int)info.struTime.dwYear, (int)info.struTime.dwMonth,
                        (int)info.struTime.dwDay, (int)info.struTime.dwHour,
                        (int)info.struTime.dwMinute, (int)info.struTime.dwSecond);
                }
                catch { punchTime = DateTime.Now; }

                var punch = new DevicePunchRecord
                {
                    EmpCode = empCode,
                    PunchTime = punchTime,
                    InOutMode = MapMinorToInOut((int)info.dwMinor),
                    InOutLabel = MapMinorToLabel((int)info.dwMinor),
                    VerifyMode = 1,
                    VerifyLabel = "Hikvision",
                    DeviceSerial = _serialNumber
                };

                // Handlers run synchronously inside the SDK callback, before it returns, so slow
                // handlers delay it.
                OnPunchReceived?.Invoke(this, punch);
            }
            catch { }

            return true;
        }

        #endregion

        #region User Management (HTTP ISAPI)

        /// <summary>
        /// Pages of 30 users. It stops on a failing status, a page of fewer than 30 or an offset of
        /// 10000. For 65 users it sends three requests: 30, 30, then 5. With exactly 60 users, a
        /// third request returns nothing and ends the loop. Errors keep the users read so far.
        /// </summary>
        public List<DeviceEmployee> GetEmployees()
        {
            var employees = new List<DeviceEmployee>();
            if (_httpClient == null) return employees;

            try
            {
                int offset = 0;
                while (true)
                {
                    // Each batch requires a NEW unique searchID
                    string searchGuid = Guid.NewGuid().ToString();

                    var content = new StringContent(
                        JsonSerializer.Serialize(new
                        {
                            UserInfoSearchCond = new
                            {
                                searchID = searchGuid,
                                searchResultPosition = offset,
                                maxResults = 30
                            }
                        }),
                        Encoding.UTF8, "application/json");

                    var response = _httpClient.PostAsync("/ISAPI/AccessControl/UserInfo/Search?format=json", content).Result;
                    if (!response.IsSuccessStatusCode) break;

                    string json = response.Content.ReadAsStringAsync().Result;
                    int count = ParseUsers(json, employees);
                    // A parse failure counts as 0, so it also ends paging rather than looping.
                    if (count < 30) break; // last batch, no need to request another

                    offset += 30;
                    if (offset >= 10000) break; // safety
                }
            }
            catch (Exception ex) { _lastError = ex.Message; }

            return employees;
        }

        /// <summary>
        /// employeeNo and name are read only when they are JSON strings. userType "admin" becomes
        /// Privilege 14 and anything else becomes 0. Enabled is set to true for every user,
        /// whatever the device reports.
        /// </summary>
        private int ParseUsers(string json, List<DeviceEmployee> list)
        {
            int count = 0;
            try
            {
                using var doc = JsonDocument.Parse(json);
                if (doc.RootElement.TryGetProperty("UserInfoSearch", out var search) &&
                    search.TryGetProperty("UserInfo", out var users))
                {
                    foreach (var user in users.EnumerateArray())
                    {
                        // Returns the number of users added, which GetEmployees compares with 30
                        // to decide whether another page exists.
                        list.Add(new DeviceEmployee
                        {
                            EmpCode = TryGetString(user, "employeeNo") ?? "",
                            Name = TryGetString(user, "name") ?? "",
                            Privilege = TryGetString(user, "userType") == "admin" ? 14 : 0,
                            Enabled = true
                        });
                        count++;
                    }
                }
            }
            catch { }
            return count;
        }

        /// <summary>
        /// Privilege 14 or higher is sent as "admin" and anything lower as "normal", matching the
        /// reverse mapping in ParseUsers. The validity window is fixed, and only Enabled comes from
        /// the caller. A failing status returns false without touching LastError.
        /// </summary>
        public bool AddEmployee(DeviceEmployee emp)
        {
            if (_httpClient == null) return false;

            try
            {
                var content = new StringContent(
                    JsonSerializer.Serialize(new
                    {
                        UserInfo = new[] {
                            new {
                                employeeNo = emp.EmpCode,
                                name = emp.Name,
                                userType = emp.Privilege >= 14 ? "admin" : "normal",
                                Valid = new {
                                    enable = emp.Enabled,
                                    beginTime = "2020-01-01T00:00:00",
                                    endTime = "2099-12-31T23:59:59"
                                }
                            }
                        }
                    }),
                    Encoding.UTF8, "application/json");

                var response = _httpClient.PostAsync("/ISAPI/AccessControl/UserInfo/Record?format=json", content).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) { _lastError = ex.Message; return false; }
        }

        /// <summary>
        /// The body carries only code, name and userType, so the enabled flag and validity window
        /// are not sent by this call.
        /// </summary>
        public bool UpdateEmployee(DeviceEmployee emp)
        {
            if (_httpClient == null) return false;

            try
            {
                var content = new StringContent(
                    JsonSerializer.Serialize(new
                    {
                        UserInfo = new[] {
                            new { employeeNo = emp.EmpCode, name = emp.Name, userType = emp.Privilege >= 14 ? "admin" : "normal" }
                        }
                    }),
                    Encoding.UTF8, "application/json");

                var response = _httpClient.PutAsync("/ISAPI/AccessControl/UserInfo/Modify?format=json", content).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) { _lastError = ex.Message; return false; }
        }

        /// <summary>
        /// Deletes one user, selected by employee code.
        /// </summary>
        public bool DeleteEmployee(string empCode)
        {
            if (_httpClient == null) return false;

            try
            {
                var content = new StringContent(
                    JsonSerializer.Serialize(new
                    {
                        UserInfoDetail = new
                        {
                            EmployeeNoList = new[] { new { employeeNo = empCode } }
                        }
                    }),
                    Encoding.UTF8, "application/json");

                var response = _httpClient.PutAsync("/ISAPI/AccessControl/UserInfoDetail/Delete?format=json", content).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) { _lastError = ex.Message; return false; }
        }

        /// <summary>
        /// Serialises to {"UserInfoDetail":{}}, with no employee list, and sends it to the same
        /// endpoint as DeleteEmployee.
        /// </summary>
        public bool DeleteAllEmployees()
        {
            if (_httpClient == null) return false;

            try
            {
                var content = new StringContent(
                    JsonSerializer.Serialize(new { UserInfoDetail = new { } }),
                    Encoding.UTF8, "application/json");

                var response = _httpClient.PutAsync("/ISAPI/AccessControl/UserInfoDetail/Delete?format=json", content).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) { _lastError = ex.Message; return false; }
        }

        #endregion

        #region Fingerprint Management (HTTP ISAPI)

        /// <summary>
        /// The device numbers fingers from 1, and FingerIndex stores that number minus one: ID 1
        /// becomes 0, and a missing ID becomes -1. Entries with empty or invalid base64 data are
        /// dropped individually. Every template is labelled "ANSI".
        /// </summary>
        public List<FingerprintTemplate> DownloadFingerprints(string empCode)
        {
            var templates = new List<FingerprintTemplate>();
            if (_httpClient == null) return templates;

            try
            {
                var content = new StringContent(
                    JsonSerializer.Serialize(new { FingerPrintCond = new { employeeNo = empCode } }),
                    Encoding.UTF8, "application/json");

                var response = _httpClient.PostAsync("/ISAPI/AccessControl/FingerPrintDownload?format=json", content).Result;
                if (!response.IsSuccessStatusCode) return templates;

                string json = response.Content.ReadAsStringAsync().Result;
                using var doc = JsonDocument.Parse(json);
                if (doc.RootElement.TryGetProperty("FingerPrintInfo", out var fpInfo))
                {
                    foreach (var fp in fpInfo.EnumerateArray())
                    {
                        try
                        {
                            // fingerPrintID must be a JSON number; any other kind throws here and
                            // that single entry is skipped.
                            int idx = fp.TryGetProperty("fingerPrintID", out var e) ? e.GetInt32() : 0;
                            string? fingerData = TryGetString(fp, "fingerData");
                            if (string.IsNullOrEmpty(fingerData)) continue;

                            templates.Add(new FingerprintTemplate
                            {
                                EmpCode = empCode,
                                FingerIndex = idx - 1,
                                TemplateData = Convert.FromBase64String(fingerData),
                                TemplateFormat = "ANSI"
                            });
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex) { _lastError = ex.Message; }

            return templates;
        }

        /// <summary>
        /// Sends one download request per employee after listing users. N users therefore cost N
        /// requests plus the paging requests. A failure for one user yields no templates for that
        /// user, and the loop carries on.
        /// </summary>
        public List<FingerprintTemplate> DownloadAllFingerprints()
        {
            var all = new List<FingerprintTemplate>();
            try
            {
                var employees = GetEmployees();
                foreach (var emp in employees)
                {
                    var templates = DownloadFingerprints(emp.EmpCode);
                    all.AddRange(templates);
                }
            }
            catch (Exception ex) { _lastError = ex.Message; }
            return all;
        }

        /// <summary>
        /// Only the exact, case-sensitive format string "ZK" is rejected. Any other TemplateFormat
        /// value is uploaded unchanged, with FingerIndex 0 sent as fingerPrintID 1.
        /// </summary>
        public bool UploadFingerprint(FingerprintTemplate template)
        {
            if (_httpClient == null) return false;

            // Template compatibility check - Hikvision only supports ANSI 378 fingerprints
            if (template.TemplateFormat == "ZK")
            {
                _lastError = "ZK fingerprint format incompatible with Hikvision (need ANSI 378)";
                return false;
            }

            try
            {
                // A null TemplateData makes Convert throw. The catch below turns that into false,
                // with the message in LastError.
                string base64 = Convert.ToBase64String(template.TemplateData);
                var content = new StringContent(
                    JsonSerializer.Serialize(new
                    {
                        UploadFingerPrintCond = new
                        {
                            employeeNo = template.EmpCode,
                            fingerPrintID = template.FingerIndex + 1,
                            fingerType = "normalFP",
                            fingerData = base64
                        }
                    }),
                    Encoding.UTF8, "application/json");

                var response = _httpClient.PostAsync("/ISAPI/AccessControl/FingerPrintUpload?format=json", content).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) { _lastError = ex.Message; return false; }
        }

        /// <summary>
        /// Uses the same +1 mapping as upload, so FingerIndex 2 deletes fingerPrintID 3.
        /// </summary>
        public bool DeleteFingerprint(string empCode, int fingerIndex)
        {
            if (_httpClient == null) return false;

            try
            {
                var content = new StringContent(
                    JsonSerializer.Serialize(new
                    {
                        FingerPrintDelete = new
                        {
                            mode = "byEmployeeNo",
                            EmployeeNoList = new[] { new { employeeNo = empCode, fingerPrintID = new[] { fingerIndex + 1 } } }
                        }
                    }),
                    Encoding.UTF8, "application/json");

                var response = _httpClient.PutAsync("/ISAPI/AccessControl/FingerPrint/Delete?format=json", content).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) { _lastError = ex.Message; return false; }
        }

        #endregion

        #region Card Management (HTTP ISAPI)

        /// <summary>
        /// Pages of 30 cards, with the same stop rules as GetEmployees. The result is keyed by
        /// employee code, so an employee with several cards keeps only the last one returned.
        /// </summary>
        public Dictionary<string, string> GetEmployeeCards()
        {
            var cards = new Dictionary<string, string>();
            if (_httpClient == null) return cards;

            try
            {
                int offset = 0;
                while (true)
                {
                    // Each batch requires a NEW unique searchID
                    string searchGuid = Guid.NewGuid().ToString();

                    var content = new StringContent(
                        JsonSerializer.Serialize(new
                        {
                            CardInfoSearchCond = new
                            {
                                searchID = searchGuid,
                                searchResultPosition = offset,
                                maxResults = 30
                            }
                        }),
                        Encoding.UTF8, "application/json");

                    var response = _httpClient.PostAsync("/ISAPI/AccessControl/CardInfo/Search?format=json", content).Result;
                    if (!response.IsSuccessStatusCode) break;

                    using var doc = JsonDocument.Parse(response.Content.ReadAsStringAsync().Result);
                    int count = 0;

                    if (doc.RootElement.TryGetProperty("CardInfoSearch", out var search) &&
                        search.TryGetProperty("CardInfo", out var cardInfo))
                    {
                        foreach (var card in cardInfo.EnumerateArray())
                        {
                            string empCode = TryGetString(card, "employeeNo") ?? "";
                            string cardNo = TryGetString(card, "cardNo") ?? "";
                            // count also includes entries skipped for a missing code or number, so
                            // paging follows the device's page size rather than the number of map
                            // entries.
                            if (!string.IsNullOrEmpty(empCode) && !string.IsNullOrEmpty(cardNo))
                                cards[empCode] = cardNo;
                            count++;
                        }
                    }
                    if (count < 30) break; // last batch
                    offset += 30;
                    if (offset >= 10000) break; // safety
                }
            }
            catch (Exception ex) { _lastError = ex.Message; }

            return cards;
        }

        public bool SetEmployeeCard(string empCode, string cardNumber)
        {
            if (_httpClient == null) return false;

            try
            {
                var content = new StringContent(
                    JsonSerializer.Serialize(new
                    {
                        CardInfo = new[] {
                            new { employeeNo = empCode, cardNo = cardNumber, cardType = "normalCard" }
                        }
                    }),
                    Encoding.UTF8, "application/json");

                var response = _httpClient.PostAsync("/ISAPI/AccessControl/CardInfo/Record?format=json", content).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) { _lastError = ex.Message; return false; }
        }

        #endregion

        #region Device Info & Control

        /// <summary>
        /// Starts from the SDK serial and then makes two independent requests, one for device info
        /// and one for capabilities. A failure in either leaves its fields at their defaults;
        /// missing limits stay 0.
        /// </summary>
        public DeviceInfoModel GetDeviceInfo()
        {
            var info = new DeviceInfoModel
            {
                SerialNumber = _serialNumber
            };

            if (_httpClient == null) return info;

            try
            {
                var deviceResp = _httpClient.GetAsync("/ISAPI/System/deviceInfo?format=json").Result;
                if (deviceResp.IsSuccessStatusCode)
                {
                    using var doc = JsonDocument.Parse(deviceResp.Content.ReadAsStringAsync().Result);
                    if (doc.RootElement.TryGetProperty("DeviceInfo", out var di))
                    {
                        info.DeviceName = TryGetString(di, "deviceName") ?? "";
                        // The HTTP serial is preferred and the SDK serial is the fallback.
                        // _serialNumber itself is not updated, so punches keep the serial from the
                        // SDK login.
                        info.SerialNumber = TryGetString(di, "serialNumber") ?? _serialNumber;
                        info.FirmwareVersion = TryGetString(di, "firmwareVersion") ?? "";
                        info.MacAddress = TryGetString(di, "macAddress") ?? "";
                        info.Platform = TryGetString(di, "model") ?? "";
                        _deviceName = info.DeviceName;
                    }
                }

                var capResp = _httpClient.GetAsync("/ISAPI/AccessControl/Capabilities?format=json").Result;
                if (capResp.IsSuccessStatusCode)
                {
                    using var doc = JsonDocument.Parse(capResp.Content.ReadAsStringAsync().Result);
                    if (doc.RootElement.TryGetProperty("AccessControl", out var ac))
                    {
                        // TryGetInt returns 0 both for a missing property and for one that is not
                        // a 32-bit integer.
                        info.MaxUsers = TryGetInt(ac, "userInfoMaxNumber");
                        info.MaxFingerprints = TryGetInt(ac, "fingerPrintMaxNumber");
                        info.MaxFaces = TryGetInt(ac, "faceMaxNumber");
                    }
                }
            }
            catch (Exception ex) { _lastError = ex.Message; }

            return info;
        }

        /// <summary>
        /// Sends the PC's local wall-clock time with no offset, together with a fixed timeZone
        /// string. That string is sent unchanged whatever the PC's own time zone is.
        /// </summary>
        public bool SyncDeviceTime()
        {
            if (_httpClient == null) return false;

            try
            {
                var now = DateTime.Now;
                var content = new StringContent(
                    JsonSerializer.Serialize(new
                    {
                        Time = new
                        {
                            timeMode = "manual",
                            localTime = now.ToString("yyyy-MM-ddTHH:mm:ss"),
                            timeZone = "CST-3:00:00"
                        }
                    }),
                    Encoding.UTF8, "application/json");

                var response = _httpClient.PutAsync("/ISAPI/System/time?format=json", content).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) { _lastError = ex.Message; return false; }
        }

        /// <summary>
        /// PUT with no body. Success only means the device accepted the request.
        /// </summary>
        public bool RestartDevice()
        {
            if (_httpClient == null) return false;

            try
            {
                var response = _httpClient.PutAsync("/ISAPI/System/reboot", null).Result;
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) { _lastError = ex.Message; return false; }
        }

        public bool Beep()
        {
            // Hikvision: Beep not directly supported
            return false;
        }

        /// <summary>
        /// Returns true without contacting the device, as does DisableDevice below.
        /// </summary>
        public bool EnableDevice()
        {
            // Hikvision: Device is always enabled when connected
            return true;
        }

        public bool DisableDevice()
        {
            // Hikvision: No standard disable function
            return true;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns null for a missing property and for any non-string kind. A numeric employeeNo is
        /// therefore not converted, and the callers fall back to other fields.
        /// </summary>
        private static string? TryGetString(JsonElement el, string prop)
        {
            if (!el.TryGetProperty(prop, out var val)) return null;
            return val.ValueKind == JsonValueKind.String ? val.GetString() : null;
        }

        /// <summary>
        /// Missing properties, non-numeric values and numbers that do not fit in 32 bits all come
        /// back as 0.
        /// </summary>
        private static int TryGetInt(JsonElement el, string prop)
        {
            if (!el.TryGetProperty(prop, out var val)) return 0;
            return val.TryGetInt32(out int result) ? result : 0;
        }

        // Map Hikvision minor event types to InOut mode (simplified)
        private static int MapMinorToInOut(int minor)
        {
            // 79 (Face-Match) maps to 1, check-out. 76 (Card-NoMatch) maps to 0, so non-match
            // events are also treated as check-ins. Any code outside 75–79 maps to 0.
            return minor switch
            {
                75 or 76 or 77 => 0, // Check-In
                78 or 79 => 1,       // Check-Out
                _ => 0               // Default Check-In
            };
        }

        /// <summary>
        /// Unlisted codes keep their number in the label, so 80 becomes "Event-80".
        /// </summary>
        private static string MapMinorToLabel(int minor)
        {
            return minor switch
            {
                75 => "Card-Match",
                76 => "Card-NoMatch",
                77 => "FP-Match",
                78 => "FP-NoMatch",
                79 => "Face-Match",
                _ => $"Event-{minor}"
            };
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Disconnect resets its handles and swallows its errors, so calling Dispose more than once
        /// only repeats those steps.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

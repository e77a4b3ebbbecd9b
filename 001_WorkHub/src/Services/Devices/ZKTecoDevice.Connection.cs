namespace Work_Hub.Services.Devices;

/// <summary>
/// ZKTeco device integration via zkemkeeper.dll COM.
/// Register once: regsvr32 zkemkeeper.dll.
/// </summary>
public partial class ZKTecoDevice : IBiometricDevice, IDisposable
{
    private dynamic? _zk;
    private bool _connected;
    private bool _realtimeRegistered;

    public string? LastError => _lastError;

    public string? LastDiagnostic => _lastDiagnostic;

    public string? IpAddress => _ipAddress;
    public int Port => _port;

    public string DeviceName => _deviceName;
    public string DeviceType => "ZKTeco";
    public bool IsConnected => _connected;

    public event EventHandler<DevicePunchRecord>? OnPunchReceived;

    /// <summary>
    /// The COM object is created once per instance and reused on later reconnects. The password is
    /// taken as the numeric Comm Key. Every failure returns false and leaves a reason in
    /// _lastError.
    /// </summary>
    public bool Connect(string ipAddress, int port, string username = "", string password = "")
    {
        try
        {
            if (_zk == null)
            {
                // The ProgID lookup returns null when zkemkeeper is not registered. That case is
                // reported as a message instead of failing on activation.
                var comType = Type.GetTypeFromProgID("zkemkeeper.ZKEM");
                if (comType == null)
                {
                    _lastError = "zkemkeeper.dll not registered. Run 'regsvr32 zkemkeeper.dll' as Administrator.";
                    return false;
                }

                _zk = Activator.CreateInstance(comType);
            }
            // These are stored before the probe, so IpAddress and Port show the attempted target
            // even when the connection fails.
            _ipAddress = ipAddress;
            _port = port;

            // Preflight: raw TCP probe first, then ICMP ping. If either works the
            // host is reachable. Fail fast only when BOTH fail.
            if (!IsDeviceReachable(ipAddress, port, 4000))
            {
                _lastError = $"الجهاز غير متاح على {ipAddress}:{port} — لا رد على TCP ولا ping. تأكد أنه يعمل ومتصل بالشبكة. / Device unreachable (no TCP & no ping).";
                _connected = false;
                return false;
            }

            // Set comm password BEFORE connecting. Device may have a Comm Key —
            // wrong key = silent connection fail.
            try
            {
                // A blank or non-numeric password leaves commKey at 0, because TryParse writes 0
                // when it fails.
                int commKey = 0;
                if (!string.IsNullOrWhiteSpace(password))
                {
                    int.TryParse(password.Trim(), out commKey);
                }
                _zk.SetCommPassword(commKey);
            }
            catch { /* some models don't support SetCommPassword before connect */ }

            // The zkemkeeper Connect can fail transiently even when TCP is reachable.
            // One silent retry after a short dwell.
            _connected = _zk.Connect_Net(ipAddress, port);
            if (!_connected)
            {
                // There is exactly one retry. A host that answers TCP costs at most two
                // Connect_Net calls plus 700 ms. A dead host is rejected earlier, after up to
                // about 8 s: 4000 ms for TCP and then 4000 ms for ping.
                Thread.Sleep(700);
                _connected = _zk.Connect_Net(ipAddress, port);
            }

            if (_connected)
            {
                // Events are registered only once a session exists.
                _zk.RegEvent(_machineNumber, 65535);
            }
            else
            {
                // Host answered ping/TCP earlier, but zkemkeeper can't establish a session:
                // typically another program holds the device's single connection, or a
                // Comm Key is set on the device.
                _lastError =
                    $"فشل الاتصال بـ {ipAddress}:{port} رغم إن الجهاز موجود على الشبكة. " +
                    "غالبًا: (1) برنامج آخر ممسك بالجهاز — أوقف خدمة ZKTime تمامًا (فالجهاز يسمح باتصال واحد)، أو (2) هناك Comm Key (كلمة سر اتصال) مضبوطة على الجهاز يجب إدخالها في إعداد الجهاز. / " +
                    $"Connect failed to {ipAddress}:{port} (device is pingable). Likely another app (stop ZKTime service) or a Comm Key is set on the device.";
            }

            return _connected;
        }
        catch (Exception ex)
        {
            // _connected is cleared here as well, so later calls treat the device as disconnected.
            _lastError = ex.Message;
            _connected = false;
            return false;
        }
    }

    /// <summary>
    /// Fast raw-TCP reachability probe with a timeout.
    /// Returns true if a TCP connection is established within the timeout.
    /// </summary>
    private static bool IsPortReachable(string host, int port, int timeoutMs)
    {
        if (string.IsNullOrWhiteSpace(host)) return false;
        try
        {
            using var tcp = new System.Net.Sockets.TcpClient();
            // BeginConnect combined with WaitOne gives a bounded wait. On timeout the method
            // returns false, and disposing the client abandons the pending connect.
            var ar = tcp.BeginConnect(host, port, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(timeoutMs)) return false;
            try { tcp.EndConnect(ar); }
            catch { return false; }
            return tcp.Connected;
        }
        catch
        {
            return false;
        }
    }

    private static bool IsDeviceReachable(string host, int port, int timeoutMs)
    {
        // Ping is tried only when the TCP probe fails. Either success counts as reachable.
        if (IsPortReachable(host, port, timeoutMs)) return true;
        return IsHostPingable(host, timeoutMs);
    }

    private static bool IsHostPingable(string host, int timeoutMs)
    {
        if (string.IsNullOrWhiteSpace(host)) return false;
        try
        {
            using var ping = new System.Net.NetworkInformation.Ping();
            var reply = ping.Send(host, timeoutMs);
            // Any status other than Success, such as a timeout, counts as unreachable.
            return reply != null
                && reply.Status == System.Net.NetworkInformation.IPStatus.Success;
        }
        catch
        {
            return false;
        }
    }

    public void Disconnect()
    {
        try
        {
            UnregisterRealtimeEvents();
            // Disconnect is sent only while a session is held. _connected is cleared even when
            // this throws.
            if (_zk != null && _connected) _zk.Disconnect();
        }
        catch { /* ignore */ }
        _connected = false;
    }

    /// <summary>
    /// Checks liveness with a real round trip. The status value written to dwErr is discarded, and
    /// any exception reports false.
    /// </summary>
    public bool TestConnection()
    {
        if (!_connected || _zk == null) return false;
        try
        {
            bool ok = true;
            int dwErr = 0;
            // If the device responds without error, socket is alive.
            ok = _zk.GetDeviceStatus(_machineNumber, 6, ref dwErr);
            return ok;
        }
        catch
        {
            return false;
        }
    }
}

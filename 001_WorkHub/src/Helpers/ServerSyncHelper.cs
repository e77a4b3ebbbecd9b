namespace Work_Hub.Helpers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Work_Hub.Data;

/// <summary>
/// Handles synchronization between the local SQL Server database and the company's master server.
///
/// NETWORK:
///  - Prefers the whisper gateway (WhisperClient). If the whisper channel is unavailable and
///    the legacy fallback is allowed, the legacy Query2 / execute API path is used per call.
///  - Request state is per-ASYNC-FLOW (AsyncLocal), never a process static — so two concurrent
///    calls can't clobber each other's host/key.
///  - ServerBaseUrl resolves to the company's server URL, falling back to the master.
///  - 30s timeout prevents UI hangs.
/// </summary>
public static class ServerSyncHelper
{
    /// <summary>
    /// Used as the last fallback address. Because ServerBaseUrl compares against it, this value is
    /// never written into the company URL cache.
    /// </summary>
    private const string MASTER_SERVER_URL = "https://www.master-sync.example";
    private const string PG_DATABASE = "Work_Hub";
    private const string PG_USER = "user";
    private const string PG_PASS = "user";
    /// <summary>
    /// This method is not async, so the AsyncLocal value it sets stays visible to the caller's flow
    /// until the returned scope is disposed. The admin key is read from the environment once, when
    /// the scope is created.
    /// </summary>
    public static IDisposable UseLegacyGateway(string pgHost)
    {
        var prev = _legacyMode.Value;
        _legacyMode.Value = new LegacyMode((pgHost ?? "").Trim(),
            Environment.GetEnvironmentVariable("WHISPER_ADMIN_KEY") ?? "");
        return new LegacyScope(prev);
    }

    /// <summary>
    /// Checks the environment variable on every read; it does not depend on an active legacy scope.
    /// </summary>
    public static bool HasLegacyAdminKey =>
        !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WHISPER_ADMIN_KEY"));

    /// <summary>
    /// Inside a legacy scope, Execute and Query skip the whisper gateway and go straight to the
    /// legacy HTTP API.
    /// </summary>
    private static bool InLegacy => _legacyMode.Value != null;

    private static void AddLegacyHeaders(HttpRequestMessage req)
    {
        var m = _legacyMode.Value;
        // The admin header is added only inside a legacy scope and only when the key is non-empty.
        if (m != null && m.AdminKey.Length > 0)
            req.Headers.TryAddWithoutValidation("X-Admin-Key", m.AdminKey);
    }

    // Shared static HttpClient — avoids socket exhaustion from creating new clients per call.
    private static readonly HttpClient SharedHttp = new()
    {
        Timeout = TimeSpan.FromSeconds(30)   // 30 s timeout
    };

    // Cached company URLs. Guarded by _serverUrlLock.
    private static string? _cachedServerUrl = null;
    private static string? _cachedStorageUrl = null;
    private static readonly object _serverUrlLock = new();

    // Per-ASYNC-FLOW request state (AsyncLocal): concurrent calls can't inherit or
    // clobber another flow's endpoint.
    private static readonly AsyncLocal<string?> _serverOverride = new();
    /// <summary>
    /// Restores the override that was active before UseServer, so nested scopes unwind in order.
    /// </summary>
    private sealed class ServerScope : IDisposable
    {
        private readonly string? _prev;
        public ServerScope(string? prev) { _prev = prev; }
        public void Dispose() => _serverOverride.Value = _prev;
    }

    // Per-async-flow legacy-gateway config — scoped per diagnostic call (no process statics).
    private static readonly AsyncLocal<LegacyMode?> _legacyMode = new();
    /// <summary>
    /// An empty PgHost means PG_SERVER falls back to the host taken from ServerBaseUrl.
    /// </summary>
    private sealed record LegacyMode(string PgHost, string AdminKey);
    private sealed class LegacyScope : IDisposable
    {
        private readonly LegacyMode? _prev;
        public LegacyScope(LegacyMode? prev) { _prev = prev; }
        public void Dispose() => _legacyMode.Value = _prev;
    }

    /// <summary>
    /// Not async, so the override flows to the caller. A null or blank argument is normalised to
    /// the master URL, so UseServer(null) selects the master rather than clearing the override.
    /// </summary>
    public static IDisposable UseServer(string? serverUrl)
    {
        var prev = _serverOverride.Value;
        _serverOverride.Value = NormalizeUrl(serverUrl);
        return new ServerScope(prev);
    }

    public static async Task<string> GetCompanyServerUrlAsync()
    {
        // A failure to load the URLs is ignored; ServerBaseUrl still walks its fallback chain.
        try { await EnsureServerUrlAsync(); } catch { }
        var prev = _serverOverride.Value;
        _serverOverride.Value = null;              // resolve the COMPANY's gateway, not the mirror
        try   { return ServerBaseUrl; }
        finally { _serverOverride.Value = prev; }
    }

    /// <summary>Resolved server URL: scoped override (mirrors) → live cache → App → local → master.</summary>
    private static string ServerBaseUrl
    {
        // Lookup order: the scoped override, then the cache, then App.ServerUrl, then the local
        // company_info row, then the master.
        get
        {
            var scoped = _serverOverride.Value;
            if (!string.IsNullOrWhiteSpace(scoped)) return scoped;   // mirror, per call

            string? url = _cachedServerUrl;
            if (string.IsNullOrWhiteSpace(url)) url = App.ServerUrl?.Trim();
            if (string.IsNullOrWhiteSpace(url)) url = TryReadServerUrlFromLocalDb();
            if (string.IsNullOrWhiteSpace(url)) url = MASTER_SERVER_URL;     // master fallback
            url = NormalizeUrl(url);

            // The master fallback is never cached, so later calls still try to resolve the
            // company's own URL.
            if (!url.Equals(MASTER_SERVER_URL, StringComparison.OrdinalIgnoreCase))
                lock (_serverUrlLock)
                {
                    _cachedServerUrl = url;
                    // App.ServerUrl is only filled when empty; an existing value is never
                    // overwritten here.
                    if (string.IsNullOrWhiteSpace(App.ServerUrl)) App.ServerUrl = url;
                }
            return url;
        }
    }

    private static string PG_SERVER
    {
        get
        {
            var m = _legacyMode.Value;
            if (m != null && m.PgHost.Length > 0) return m.PgHost;
            return ServerBaseUrl
                .Replace("https://", "", StringComparison.OrdinalIgnoreCase)
                .Replace("http://", "", StringComparison.OrdinalIgnoreCase)
                .TrimEnd('/');
        }
    }

    private static string NormalizeUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return MASTER_SERVER_URL;
        url = url.Trim();
        if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            url = "https://" + url;
        return url.TrimEnd('/');
    }

    private static string TryReadServerUrlFromLocalDb()
    {
        return TryReadColumnFromCompanyInfo("server_url");
    }

    private static string TryReadStorageUrlFromLocalDb()
    {
        return TryReadColumnFromCompanyInfo("storage_url");
    }

    /// <summary>
    /// Reads a single column from this company's company_info row (returns "" on
    /// any error or empty value). Kept private; callers use the two thin wrappers.
    /// </summary>
    private static string TryReadColumnFromCompanyInfo(string columnName)
    {
        try
        {
            using var conn = Work_Hub.Data.DatabaseHelper.CreateConnection();
            conn.Open();
            // The column name is written into the SQL text, not passed as a parameter; the two
            // wrappers pass fixed names. There is no company filter, so the first row with a
            // non-blank value is used.
            using var cmd = new System.Data.SqlClient.SqlCommand(
                $"SELECT TOP 1 [{columnName}] FROM company_info " +
                $"WHERE [{columnName}] IS NOT NULL AND LTRIM(RTRIM([{columnName}])) <> ''", conn);
            var val = cmd.ExecuteScalar();
            return val == null || val == DBNull.Value ? "" : (val.ToString() ?? "").Trim();
        }
        catch
        {
            return "";
        }
    }

    private static void SaveUrlsToLocalDb(string? serverUrl, string? storageUrl)
    {
        // Nothing is written when both values are blank.
        if (string.IsNullOrWhiteSpace(serverUrl) && string.IsNullOrWhiteSpace(storageUrl)) return;
        try
        {
            using var conn = Work_Hub.Data.DatabaseHelper.CreateConnection();
            conn.Open();
            // NULLIF turns '' into NULL, and COALESCE then keeps the stored value, so a null or
            // empty argument leaves that column unchanged.
            using var cmd = new System.Data.SqlClient.SqlCommand(
                "\n                    UPDATE company_info\n                    SET server_url  = COALESCE(NULLIF(@srv,''), server_url),\n                        storage_url = COALESCE(NULLIF(@stg,''), storage_url)\n                    WHERE company_code = @cc", conn);
            cmd.Parameters.AddWithValue("@srv", (object?)serverUrl ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@stg", (object?)storageUrl ?? DBNull.Value);
            // Only the row for App.CompanyId is updated; if there is no such row, nothing is saved
            // and no error is raised.
            cmd.Parameters.AddWithValue("@cc",  App.CompanyId);
            cmd.ExecuteNonQuery();
        }
        catch { }
    }

    /// <summary>
    /// Stores fresh values in the live cache, App.ServerUrl/StorageUrl and the local
    /// company_info row. Empty values leave the current ones untouched.
    /// </summary>
    public static void SetServerUrls(string? serverUrl, string? storageUrl)
    {
        // A blank argument leaves the cache, App and the stored value unchanged.
        if (!string.IsNullOrWhiteSpace(serverUrl))
        {
            serverUrl = NormalizeUrl(serverUrl);
            lock (_serverUrlLock) { _cachedServerUrl = serverUrl; }
            App.ServerUrl = serverUrl;
        }
        if (!string.IsNullOrWhiteSpace(storageUrl))
        {
            // The storage URL is only trimmed, never normalised like the server URL.
            storageUrl = storageUrl.Trim();
            lock (_serverUrlLock) { _cachedStorageUrl = storageUrl; }
            App.StorageUrl = storageUrl;
        }
        // Blank values reach SaveUrlsToLocalDb and keep the stored columns through COALESCE.
        SaveUrlsToLocalDb(serverUrl, storageUrl);
    }

    /// <summary>
    /// Gets server_url (and storage_url) straight from the master's companies table
    /// and overwrites whatever is on this machine:
    ///   1. Reads companies.server_url/storage_url from the master server.
    ///   2. The result is written through SetServerUrls, which updates
    ///      App.ServerUrl/StorageUrl, the in-memory cache and the local row.
    ///
    /// Returns (ok, serverUrl, previousUrl, repaired, error):
    ///   ok            - true if a server_url was pulled from the master this round
    ///   serverUrl     - the URL that is now in effect (empty on failure)
    ///   previousUrl   - what this machine had before (empty = first install)
    ///   repaired      - true when the URL changed or none was stored before
    ///   error         - error text when ok == false, "" otherwise
    /// </summary>
    public static async Task<(bool ok, string serverUrl, string previousUrl, bool repaired, string error)>
        VerifyServerFromMasterAsync()
    {
        // Read before the try block so the previous URL is reported even when the master lookup
        // fails.
        string localUrl = TryReadServerUrlFromLocalDb();
        try
        {
            if (App.CompanyId <= 0)
                return (false, "", localUrl, false, "company code not set");

            // The reply names its two fields acc1 and acc2 by position, mapping to server_url and
            // storage_url; 2 is that field count.
            string sql = $"SELECT server_url, storage_url FROM companies WHERE company_code = {App.CompanyId}";
            string encodedSql = sql.Replace("/", "sdate").Replace("+", "pdate").Replace("\r\n", " ").Replace("'", "qdate").Replace("#", "malhyhushmalhy");
            string legacyUrl = $"{MASTER_SERVER_URL}/mobile/Query2/Work_Hub/user/user/" +
                               $"www.master-sync.example/{encodedSql}/2";

            // Whisper first (master gateway); legacy one-shot on failure.
            string json;
            (bool Served, bool Ok, string Json, string Error) wq = await WhisperClient.QueryRawAsync(MASTER_SERVER_URL, sql, 2);
            // If whisper handles the query but it fails, the error is thrown. The legacy GET is
            // used only when whisper did not handle it at all and fallback is allowed.
            if (wq.Served && wq.Ok) json = wq.Json;
            else if (!wq.Served && WhisperClient.LegacyFallback)
            { using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) }; json = await http.GetStringAsync(legacyUrl); }
            else throw new Exception("whisper: " + wq.Error);
            var results = JsonSerializer.Deserialize<JsonElement>(json);
            var firstRow = results.EnumerateArray().FirstOrDefault();
            // An empty JSON array means the company row was not found.
            if (firstRow.ValueKind == JsonValueKind.Undefined)
                return (false, "", localUrl, false, "company not found on master");

            string acc1 = firstRow.TryGetProperty("acc1", out var d1) ? d1.GetString() ?? "" : "";
            string acc2 = firstRow.TryGetProperty("acc2", out var d2) ? d2.GetString() ?? "" : "";
            string masterServer = acc1;
            string masterStorage = acc2;

            if (string.IsNullOrWhiteSpace(masterServer))
                return (false, "", localUrl, false, "server_url is empty on master");

            string normalized = NormalizeUrl(masterServer);
            // The comparison is made against the local company_info value, not the cache, and both
            // sides are normalised and compared ignoring case.
            bool changed = string.IsNullOrWhiteSpace(localUrl) ||
                           !NormalizeUrl(localUrl).Equals(normalized, StringComparison.OrdinalIgnoreCase);

            // An empty master storage URL leaves the current storage URL unchanged.
            SetServerUrls(normalized, masterStorage);
            return (true, normalized, localUrl, changed, "");
        }
        catch (Exception ex)
        {
            return (false, "", localUrl, false, ex.Message);
        }
    }

    /// <summary>Thin wrapper — writes only the server URL to the local company_info row.</summary>
    private static void SaveServerUrlToLocalDb(string? serverUrl)
    {
        SaveUrlsToLocalDb(serverUrl, null);
    }

    /// <summary>
    /// Ensures the company's server_url is loaded into cache.
    /// Returns true if cache is now usable.
    /// </summary>
    public static async Task<bool> EnsureServerUrlAsync()
    {
        // Step 1: live cache → App → local company_info row.
        string? srv = _cachedServerUrl;
        // Step 1 fills each URL on its own, so a missing storage URL alone is enough to trigger
        // the master fetch below.
        if (string.IsNullOrWhiteSpace(srv)) srv = App.ServerUrl?.Trim();
        if (string.IsNullOrWhiteSpace(srv)) srv = TryReadServerUrlFromLocalDb();
        string? stg = _cachedStorageUrl;
        if (string.IsNullOrWhiteSpace(stg)) stg = App.StorageUrl?.Trim();
        if (string.IsNullOrWhiteSpace(stg)) stg = TryReadStorageUrlFromLocalDb();

        // Step 2: live fetch from the master when either URL is still missing.
        if ((string.IsNullOrWhiteSpace(srv) || string.IsNullOrWhiteSpace(stg)) && App.CompanyId > 0)
        {
            try
            {
                // Step 2 runs only with a company code set, and any failure keeps the values found
                // locally.
                string sql = $"SELECT server_url, storage_url FROM companies WHERE company_code = {App.CompanyId} LIMIT 1";
                string encodedSql = sql.Replace("/", "sdate").Replace("+", "pdate").Replace("\r\n", " ").Replace("'", "qdate").Replace("#", "malhyhushmalhy");
                string url = $"{MASTER_SERVER_URL}/mobile/Query2/Work_Hub/user/user/" +
                             $"www.master-sync.example/{encodedSql}/2";
                // Whisper first; legacy one-shot on failure.
                string json;
                (bool Served, bool Ok, string Json, string Error) wq = await WhisperClient.QueryRawAsync(MASTER_SERVER_URL, sql, 2);
                if (wq.Served && wq.Ok) json = wq.Json;
                else if (!wq.Served && WhisperClient.LegacyFallback)
                { using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) }; json = await http.GetStringAsync(url); }
                else throw new Exception("whisper: " + wq.Error);
                var doc = JsonSerializer.Deserialize<JsonElement>(json);
                var row = doc.EnumerateArray().FirstOrDefault();

                if (row.ValueKind != JsonValueKind.Undefined)
                {
                    var masterServerUrl = row.TryGetProperty("acc1", out var acc1) ? acc1.GetString() ?? "" : "";
                    var masterStorageUrl = row.TryGetProperty("acc2", out var acc2) ? acc2.GetString() ?? "" : "";
                    // Values found locally take priority; the master only fills URLs that are
                    // still empty.
                    if (string.IsNullOrWhiteSpace(srv) && !string.IsNullOrWhiteSpace(masterServerUrl)) srv = masterServerUrl;
                    if (string.IsNullOrWhiteSpace(stg) && !string.IsNullOrWhiteSpace(masterStorageUrl)) stg = masterStorageUrl;
                    // The server URL is saved before normalisation, so the local row may hold it
                    // without a scheme; it is normalised when cached below.
                    SaveUrlsToLocalDb(srv, stg);
                }
            }
            catch { /* keep whatever cache we have */ }
        }

        // Only non-blank values replace the cache and App values, and here App values are always
        // overwritten.
        lock (_serverUrlLock)
        {
            if (!string.IsNullOrWhiteSpace(srv)) { srv = NormalizeUrl(srv); _cachedServerUrl = srv; App.ServerUrl = srv; }
            if (!string.IsNullOrWhiteSpace(stg)) { _cachedStorageUrl = stg; App.StorageUrl = stg; }
        }
        // Returns true once a server URL is cached; the storage URL is not required.
        return !string.IsNullOrWhiteSpace(_cachedServerUrl);
    }

    /// <summary>
    /// Returns the current (loaded) storage URL.
    /// </summary>
    public static string GetStorageUrl()
    {
        // Same fallback chain as in EnsureServerUrlAsync, but there is no master fetch; "" is
        // returned when nothing is found.
        string? stg = _cachedStorageUrl;
        if (string.IsNullOrWhiteSpace(stg)) stg = App.StorageUrl?.Trim();
        if (string.IsNullOrWhiteSpace(stg)) stg = TryReadStorageUrlFromLocalDb();
        if (string.IsNullOrWhiteSpace(stg)) return "";
        lock (_serverUrlLock)
        {
            _cachedStorageUrl = stg;
            if (string.IsNullOrWhiteSpace(App.StorageUrl)) App.StorageUrl = stg;
        }
        return stg;
    }
    // ══════════════════════════════════════════════════════════════
    // EXECUTE ONE-OFF SQL ON SERVER
    // ══════════════════════════════════════════════════════════════

    /// <summary>
    /// One-round-trip batch execute through the whisper gateway.
    /// Returns (Ok, Error, Unsupported). When Unsupported (no extended batches, or the gateway
    /// can't serve it) the caller drops to 4 commands a request and must LEAVE THE
    /// ROW UNMARKED (sync_status 0) so the next sync cycle retries it — nothing is marked
    /// "synced" without an actual successful round-trip.
    /// </summary>
    public static async Task<(bool Ok, string Error, bool Unsupported)>
        ExecuteBatchOnServerAsync(IReadOnlyList<string> sqls)
    {
        // An empty or null batch counts as success without contacting the server.
        if (sqls == null || sqls.Count == 0) return (true, "", false);
        // Any exception, including a failure to load the URL, is reported as Unsupported so the
        // caller falls back to smaller requests.
        try
        {
            await EnsureServerUrlAsync();
            var (served, ok, error, legacyOnly) = await WhisperClient.ExecuteBatchAsync(ServerBaseUrl, sqls);
            // legacyOnly means the gateway cannot take extended batches.
            if (legacyOnly) return (false, error, true);                   // no extended batches → 4 per request
            // A batch that whisper did not handle is also reported as Unsupported, never as
            // success.
            return served ? (ok, error, false) : (false, error, true);
        }
        catch (Exception ex) { return (false, ex.Message, true); }
    }

    public static async Task<(bool ok, string err)> ExecuteOnServerAsync(
        string sql1, string sql2 = "", string sql3 = "", string sql4 = "")
    {
        try
        {
            // The URL is loaded before any use of ServerBaseUrl.
            await EnsureServerUrlAsync();

            // Whisper gateway first. If it served the call, its result stands. Only fall back
            // to the legacy execute API when the gateway isn't usable and fallback is allowed.
            if (!InLegacy)
            {
                (bool Served, bool Ok, string Error) r = await WhisperClient.ExecuteAsync(ServerBaseUrl, sql1, sql2, sql3, sql4);
                if (r.Served) return (r.Ok, r.Error);
                // With fallback disabled, an unhandled whisper call returns an error; the Arabic
                // text is used when whisper gives no error message.
                if (!WhisperClient.LegacyFallback)
                    return (false, "whisper: " + (string.IsNullOrWhiteSpace(r.Error) ? "البوابة الآمنة غير جاهزة" : r.Error));
            }

            var client = SharedHttp;

            // The response body is checked so a SQL-level failure (HTTP 200, success: false)
            // is not silent; the failure is logged to error_snc for triage.
            var payload = new
            {
                database = PG_DATABASE,
                user     = "user",
                password = "user",
                server   = PG_SERVER,
                action1  = ToBase64(sql1),
                action2  = string.IsNullOrEmpty(sql2) ? "" : ToBase64(sql2),
                action3  = string.IsNullOrEmpty(sql3) ? "" : ToBase64(sql3),
                action4  = string.IsNullOrEmpty(sql4) ? "" : ToBase64(sql4)
            };
            // All four action slots are always sent; an unused slot is "", never Base64 of an
            // empty string.
            var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
            using var reqMsg = new HttpRequestMessage(HttpMethod.Post, $"{ServerBaseUrl}/Mobile/api/sync/execute") { Content = content };
            AddLegacyHeaders(reqMsg);
            var response = await client.SendAsync(reqMsg);
            var body = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                return (false, $"HTTP {response.StatusCode}: {body}");
            }

            var res = JsonSerializer.Deserialize<JsonElement>(body);
            // A missing success flag counts as false, but only slots with non-empty SQL are
            // checked below.
            bool s1 = res.TryGetProperty("success1", out var bs1) && bs1.GetBoolean();
            bool s2 = res.TryGetProperty("success2", out var bs2) && bs2.GetBoolean();
            bool s3 = res.TryGetProperty("success3", out var bs3) && bs3.GetBoolean();
            bool s4 = res.TryGetProperty("success4", out var bs4) && bs4.GetBoolean();
            string errors = res.TryGetProperty("errors", out var e) && e.ValueKind != JsonValueKind.Null
                                ? e.GetString() ?? "" : "";

            if ((!s1 && sql1 != "") || (!s2 && sql2 != "") ||
                (!s3 && sql3 != "") || (!s4 && sql4 != ""))
            {
                // Best-effort error_snc upload so the support team can triage later.
                try
                {
                    // Single quotes are doubled so the failed SQL and error text fit inside the
                    // quoted literals of the INSERT.
                    string e1 = (sql1 ?? "").Replace("'", "''");
                    string e2 = (sql2 ?? "").Replace("'", "''");
                    string e3 = (sql3 ?? "").Replace("'", "''");
                    string e4 = (sql4 ?? "").Replace("'", "''");
                    string e5 = (errors ?? "").Replace("'", "''");
                    string errSql = $"INSERT INTO error_snc (sql1, sql2, sql3, sql4, error_meg) \n" +
                                    $"            VALUES ('{e1}', '{e2}', '{e3}', '{e4}', '{e5}')";

                    var errPayload = new
                    {
                        database = PG_DATABASE,
                        user     = "user",
                        password = "user",
                        server   = PG_SERVER,
                        action1  = ToBase64(errSql),
                        action2  = "",
                        action3  = "",
                        action4  = ""
                    };
                    var errContent = new StringContent(JsonSerializer.Serialize(errPayload), Encoding.UTF8, "application/json");
                    // The result of this log post is ignored; the original SQL error is returned
                    // either way.
                    await client.PostAsync($"{ServerBaseUrl}/Mobile/api/sync/execute", errContent);
                }
                catch { /* best-effort only */ }

                return (false, string.IsNullOrEmpty(errors) ? "SQL execution failed" : errors);
            }

            return (true, "");
        }
        catch (Exception ex)
        {
            return (false, $"{ex.Message}");
        }
    }

    // Core query helper — whisper gateway first; the legacy Query2 GET path is used
    // only when the whisper channel is unusable and the legacy fallback is allowed.
    public static async Task<(bool ok,
                              List<Dictionary<string, string>>? rows,
                              string err)> QueryFromServerAsync(string sql, int fieldCount)
    {
        try
        {
            await EnsureServerUrlAsync();
            if (!InLegacy)
            {
                (bool Served, bool Ok, List<Dictionary<string, string>> Rows, string Error) w = await WhisperClient.QueryAsync(ServerBaseUrl, sql, fieldCount);
                // A query handled by whisper returns its result as is, including a failure.
                if (w.Served) return (w.Ok, w.Rows, w.Error);
                if (!WhisperClient.LegacyFallback)
                    return (false, null, "whisper: " + (string.IsNullOrWhiteSpace(w.Error) ? "البوابة الآمنة غير جاهزة" : w.Error));
            }
            var client = SharedHttp;
            // Same substitutions as the master lookup; empty SQL is sent as the single segment
            // "f".
            string encodedSql = EncodeSqlForGet(sql);
            // urlLen in the error text helps tell a payload-size rejection by a proxy
            // apart from a real access denial.
            string url = $"{ServerBaseUrl}/Mobile/Query2/{PG_DATABASE}/user/user/{PG_SERVER}/{encodedSql}/{fieldCount}";
            using var reqGet = new HttpRequestMessage(HttpMethod.Get, url);
            AddLegacyHeaders(reqGet);
            var response = await client.SendAsync(reqGet);
            string json = await response.Content.ReadAsStringAsync();

            // urlLen is part of the message to help tell a URL-length rejection apart from other
            // HTTP errors.
            if (!response.IsSuccessStatusCode)
                return (false, null, $"HTTP {response.StatusCode} (urlLen={url.Length})");

            var results = JsonSerializer.Deserialize<JsonElement>(json);
            var rows = new List<Dictionary<string, string>>();

            foreach (var item in results.EnumerateArray())
            {
                // A row whose acc1 is the string "false" is an error reply; its message is in
                // acc5.
                if (item.TryGetProperty("acc1", out var s1) && s1.GetString() == "false")
                {
                    string errMsg = item.TryGetProperty("acc5", out var acc5) ? acc5.GetString() ?? "Query failed" : "Query failed";
                    return (false, null, errMsg);
                }

                var row = new Dictionary<string, string>();
                // Server field accN becomes key fN, with N from 1 to fieldCount. A missing field
                // is left out of the dictionary. A value that is not a string or null throws, and
                // the exception message is returned.
                for (int i = 1; i <= fieldCount; i++)
                {
                    string key = $"acc{i}";
                    if (item.TryGetProperty(key, out var val))
                        row[$"f{i}"] = val.GetString() ?? "";
                }
                rows.Add(row);
            }
            return (true, rows, "");
        }
        catch (Exception ex)
        {
            return (false, null, ex.Message);
        }
    }

    // Generic: pull rows from PG and insert into a local SQL Server table
    public static async Task<(bool success, int rowsAffected, string error)>
        SyncTableAsync(string pgSelectSql, int pgFieldCount,
                       string localTableName, string[] localColumns,
                       string? keyColumn = null, bool clearFirst = false)
    {
        try
        {
            var (ok, rows, err) = await QueryFromServerAsync(pgSelectSql, pgFieldCount);
            if (!ok) return (false, 0, "Server query failed: " + err);
            // An empty result returns before clearFirst runs, so the local table keeps its rows.
            if (rows == null || rows.Count == 0) return (true, 0, "No data to sync");

            int count = 0;
            // The delete runs on its own before the inserts, with no transaction around the whole
            // sync.
            if (clearFirst)
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM {localTableName}");

            foreach (var row in rows)
            {
                if (!string.IsNullOrEmpty(keyColumn))
                {
                    // keyColumn must be one of localColumns. Otherwise keyIdx is -1, the lookup of
                    // "f0" throws, and the sync returns false.
                    int keyIdx = Array.IndexOf(localColumns, keyColumn);
                    string keyVal = row[$"f{keyIdx + 1}"];
                    var check = DatabaseHelper.ExecuteQuery(
                        $"SELECT COUNT(*) FROM {localTableName} WHERE {keyColumn} = N'{SafeLocal(keyVal)}'");
                    // An existing key updates every non-key column; a new key inserts the full
                    // row.
                    if (check.Rows.Count > 0 && Convert.ToInt32(check.Rows[0][0]) > 0)
                    {
                        var updateParts = new List<string>();
                        for (int i = 0; i < localColumns.Length; i++)
                        {
                            // localColumns[i] is paired with server field i+1, so column order
                            // must match the SELECT order.
                            if (localColumns[i] == keyColumn) continue;
                            string val = row.ContainsKey($"f{i + 1}") ? row[$"f{i + 1}"] : "";
                            updateParts.Add($"{localColumns[i]} = N'{SafeLocal(val)}'");
                        }
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE {localTableName} SET {string.Join(", ", updateParts)} WHERE {keyColumn} = N'{SafeLocal(keyVal)}'");
                    }
                    else
                    {
                        InsertRow(localTableName, localColumns, row);
                    }
                }
                else
                {
                    InsertRow(localTableName, localColumns, row);
                }
                // Counts every row written, whether updated or inserted.
                count++;
            }
            return (true, count, "");
        }
        catch (Exception ex)
        {
            return (false, 0, ex.Message);
        }
    }

    /// <summary>
    /// Columns with no matching field are inserted as empty strings, and every value is written as
    /// an N'' literal.
    /// </summary>
    private static void InsertRow(string tableName, string[] columns, Dictionary<string, string> row)
    {
        string colList = string.Join(", ", columns);
        var valParts = new List<string>();
        for (int i = 0; i < columns.Length; i++)
        {
            string val = row.ContainsKey($"f{i + 1}") ? row[$"f{i + 1}"] : "";
            valParts.Add($"N'{SafeLocal(val)}'");
        }
        DatabaseHelper.ExecuteNonQuery(
            $"INSERT INTO {tableName} ({colList}) VALUES ({string.Join(", ", valParts)})");
    }

    public static async Task<(bool success, string error)> SyncCompanyInfoAsync(int companyCode)
    {
        // 12 fields, returned in order as f1 to f12; company_code is f1, so names start at f2.
        var (ok, rows, err) = await QueryFromServerAsync(
            $"SELECT company_code, company_name_ar, company_name_en, " +
            $"country, city, phone, email, cr_number, industry, " +
            $"subscription_plan, max_devices, is_active " +
            $"FROM companies WHERE company_code = {companyCode}", 12);

        if (!ok || rows == null || rows.Count == 0)
            return (false, err ?? "Company not found");

        var r = rows[0];
        // created_date, Iding and pc_nm are set only on first insert; an existing row keeps them
        // and gets only the company fields, server_url and sync date.
        string sql = $@"
IF NOT EXISTS (SELECT 1 FROM company_info WHERE company_code = {companyCode})
    INSERT INTO company_info (
        company_code, company_name_ar, company_name_en,
        country, city, phone, email, cr_number, industry,
        subscription_plan, server_url, last_sync_date, sync_status, is_active,
        created_date, Iding, pc_nm
    ) VALUES (
        {companyCode},
        N'{SafeLocal(r["f2"])}', N'{SafeLocal(r["f3"])}',
        N'{SafeLocal(r["f4"])}', N'{SafeLocal(r["f5"])}',
        N'{SafeLocal(r["f6"])}', N'{SafeLocal(r["f7"])}',
        N'{SafeLocal(r["f8"])}', N'{SafeLocal(r["f9"])}',
        N'{SafeLocal(r["f10"])}', N'{SafeLocal(ServerBaseUrl)}',
        GETDATE(), 'Connected', 1,
        GETDATE(), 0, N'{Environment.MachineName}'
    )
ELSE
    UPDATE company_info SET
        company_name_ar = N'{SafeLocal(r["f2"])}',
        company_name_en = N'{SafeLocal(r["f3"])}',
        country = N'{SafeLocal(r["f4"])}',
        city = N'{SafeLocal(r["f5"])}',
        phone = N'{SafeLocal(r["f6"])}',
        email = N'{SafeLocal(r["f7"])}',
        cr_number = N'{SafeLocal(r["f8"])}',
        industry = N'{SafeLocal(r["f9"])}',
        subscription_plan = N'{SafeLocal(r["f10"])}',
        server_url = N'{SafeLocal(ServerBaseUrl)}',
        last_sync_date = GETDATE(),
        sync_status = 'Connected'
    WHERE company_code = {companyCode}";

        try
        {
            DatabaseHelper.ExecuteNonQuery(sql);
            // App fields change only after the local write succeeds.
            App.CompanyId     = companyCode;
            App.CompanyNameAr = r["f2"];
            App.CompanyNameEn = r["f3"];
            App.ServerUrl     = ServerBaseUrl;
            return (true, "");
        }
        catch (Exception ex) { return (false, ex.Message); }
    }

    public static async Task<(int ok, int failed, List<string> errors)> SyncAllTablesAsync(int companyCode)
    {
        int ok = 0, failed = 0;
        var errors = new List<string>();

        // company_info is the only table this method syncs, so ok + failed is always 1.
        var (s1, e1) = await SyncCompanyInfoAsync(companyCode);
        if (s1) ok++; else { failed++; errors.Add("company_info: " + e1); }

        return (ok, failed, errors);
    }

    // ══════════════════════════════════════════════════════════════
    // UTILITY METHODS
    // ══════════════════════════════════════════════════════════════

    private static string ToBase64(string text)
    {
        // Null and empty text both become "".
        if (string.IsNullOrEmpty(text)) return "";
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// Encodes SQL into a safe single-segment GET URL path component.
    /// Kept for url fallback only.
    /// </summary>
    private static string EncodeSqlForGet(string sql) =>
        string.IsNullOrEmpty(sql) ? "f"
            : sql.Replace("#",  "malhyhushmalhy")
                 .Replace("\r\n", " ")
                 .Replace("/",  "sdate")
                 .Replace("+",  "pdate")
                 .Replace("'",  "qdate");

    /// <summary>Single-quote escape for literals built into local SQL Server INSERTs.</summary>
    private static string SafeLocal(string? text) =>
        string.IsNullOrEmpty(text) ? "" : text.Replace("'", "''");

    /// <summary>Server (PG) string-literal escape — strips quotes to prevent breakage.</summary>
    public static string SafePg(string? text) =>
        string.IsNullOrEmpty(text) ? "" : text.Replace("'", "").Replace("\"", "").Trim();
}

/*
 * Sends SQL and public requests to a remote HTTP service under "/whisper/v1/" and keeps the access
 * token those calls need. Tokens are stored one per normalized base URL in a single registry value
 * under the current user, alongside a stamp naming the company number each token was issued for.
 * EnsureTokenAsync is the gate that ExecuteBatchAsync, ExecuteAsync and QueryRawAsync pass first:
 * it keeps a token whose stamp matches the current company, or enrolls the device for a new one.
 * Build then attaches the token as a header, and a 401 reply clears it so the next call enrolls
 * again. The token dictionary is shared static state guarded by TokLock, and enrollment is
 * serialized by EnrollLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
namespace Work_Hub.Helpers
{
    public static class WhisperClient
    {
        public const string APP_KEY = "workhub";
        public static bool Enabled { get; set; } = true;
        /// <summary>
        /// Once any token has ever been held, this returns false whatever was assigned, so the
        /// assigned value only matters on a device with no token history.
        /// </summary>
        public static bool LegacyFallback
        {
            get => _legacyFallback && !EverHadToken();
            set => _legacyFallback = value;
        }
        private static bool _legacyFallback = true;
        /// <summary>
        /// Checks the cached flag, then the in-memory tokens after loading them, then the registry
        /// marker, and caches a true result. A false result is not cached, so later calls check
        /// again.
        /// </summary>
        public static bool EverHadToken()
        {
            if (_ever) return true;
            Load();
            lock (TokLock) { if (Tokens.Count > 0) { _ever = true; return true; } }
            if (RegRead(REG_EVER) == "1") { _ever = true; return true; }
            return false;
        }
        private static void MarkEver()
        {
            // The in-process flag is set before the registry write, so this process answers true
            // even if the write fails and the failure is swallowed.
            _ever = true;
            try { using var k = Registry.CurrentUser.CreateSubKey(REG_PATH); k?.SetValue(REG_EVER, "1", RegistryValueKind.String); } catch { }
        }
        private static void RegWrite(string name, string value)
        {
            try { using var k = Registry.CurrentUser.CreateSubKey(REG_PATH); k?.SetValue(name, value ?? "", RegistryValueKind.String); } catch { }
        }
        private static long _knownCo;
        /// <summary>
        /// Prefers App.CompanyId when positive and mirrors it into the registry. The write only
        /// happens when the id differs from the last one seen here and from the stored value, so
        /// repeated calls do not write. Otherwise it falls back to the stored value. For example,
        /// if App.CompanyId is 0 and the registry holds "57", the result is 57. A missing or
        /// non-numeric value gives 0.
        /// </summary>
        private static long CurrentCompany()
        {
            long c = App.CompanyId;
            if (c > 0) { if (c != _knownCo) { _knownCo = c; if (RegRead(REG_COMPANY).Trim() != c.ToString()) RegWrite(REG_COMPANY, c.ToString()); } return c; }
            return ToLong(RegRead(REG_COMPANY));
        }
        private const string REG_SUB_BLOCKED = "SubBlocked";
        public static void SetSubBlocked(bool blocked) => RegWrite(REG_SUB_BLOCKED, blocked ? "1" : "0");
        /// <summary>
        /// Only an exact "1" after trimming counts as blocked, so a missing value reads as not
        /// blocked.
        /// </summary>
        public static bool IsSubBlocked() => RegRead(REG_SUB_BLOCKED).Trim() == "1";
        public static string LastError { get; private set; } = "";
        /// <summary>
        /// One client is shared by every request. Its 30-second limit surfaces as
        /// TaskCanceledException, which PostPublicAsync reports separately from other network
        /// errors.
        /// </summary>
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly SemaphoreSlim EnrollLock = new(1, 1);
        private static string Norm(string url)
        {
            var u = (url ?? "").Trim();
            if (string.IsNullOrWhiteSpace(u)) return "";
            if (!u.StartsWith("http", StringComparison.OrdinalIgnoreCase)) u = "https://" + u;
            return u.TrimEnd('/');
        }
        private const string REG_PATH = @"Software\Whisper solution\Work_Hub_HR.13\setting";
        private const string REG_TOKEN = "WhisperToken";
        /// <summary>
        /// Keys compare case-insensitively, so base URLs that differ only in letter case share one
        /// token.
        /// </summary>
        private static readonly Dictionary<string, string> Tokens = new(StringComparer.OrdinalIgnoreCase);
        private static readonly object TokLock = new();
        private static bool _loaded;
        /// <summary>
        /// Loads at most once per process. _loaded is set before the read, so a failed read is not
        /// retried and leaves the dictionary empty. Lines that do not split into exactly two
        /// non-blank tab-separated fields are skipped, and a later duplicate key overwrites an
        /// earlier one.
        /// </summary>
        private static void Load()
        {
            lock (TokLock)
            {
                if (_loaded) return;
                _loaded = true;
                try
                {
                    using var k = Registry.CurrentUser.OpenSubKey(REG_PATH);
                    var raw = k?.GetValue(REG_TOKEN) as string ?? "";
                    foreach (var ln in raw.Split('\n'))
                    {
                        var f = ln.Split('\t');
                        if (f.Length == 2 && !string.IsNullOrWhiteSpace(f[0]) && !string.IsNullOrWhiteSpace(f[1]))
                            Tokens[f[0]] = f[1];
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Builds the text under the lock but writes to the registry outside it. Blank values are
        /// skipped, and an empty dictionary writes an empty string. Write failures are swallowed,
        /// so memory and registry can disagree until the next successful save.
        /// </summary>
        private static void Persist()
        {
            try
            {
                var sb = new StringBuilder();
                lock (TokLock)
                    foreach (var kv in Tokens)
                        if (!string.IsNullOrWhiteSpace(kv.Value)) sb.Append(kv.Key).Append('\t').Append(kv.Value).Append('\n');
                using var k = Registry.CurrentUser.CreateSubKey(REG_PATH);
                k?.SetValue(REG_TOKEN, sb.ToString().TrimEnd('\n'), RegistryValueKind.String);
            }
            catch { }
        }
        /// <summary>
        /// Expects an already normalized key and returns "" when no token is stored.
        /// </summary>
        private static string TokenFor(string b)
        {
            Load();
            lock (TokLock) { return Tokens.TryGetValue(b ?? "", out var t) ? t : ""; }
        }
        /// <summary>
        /// A blank token removes the entry instead of storing it. Only a non-blank token records
        /// the ever-had-token marker.
        /// </summary>
        private static void SaveToken(string b, string token)
        {
            Load();
            lock (TokLock)
            {
                if (string.IsNullOrWhiteSpace(token)) Tokens.Remove(b ?? "");
                else Tokens[b ?? ""] = token;
            }
            Persist();
            if (!string.IsNullOrWhiteSpace(token)) MarkEver();
        }
        /// <summary>
        /// With no URL every stored token is dropped. Otherwise only the token for the normalized
        /// URL is removed.
        /// </summary>
        public static void ClearToken(string baseUrl = null)
        {
            Load();
            lock (TokLock)
            {
                if (string.IsNullOrWhiteSpace(baseUrl)) Tokens.Clear();
                else Tokens.Remove(Norm(baseUrl));
            }
            Persist();
        }
        public static bool HasToken(string baseUrl) => !string.IsNullOrWhiteSpace(TokenFor(Norm(baseUrl)));
        public static void SetToken(string baseUrl, string token) => SetToken(baseUrl, token, 0L);
        /// <summary>
        /// Does nothing for a blank URL or token. Otherwise it first clears every stored token, so
        /// only this server's token remains. The stamp is written empty when the code is 0 or less.
        /// Resetting _knownCo makes the next CurrentCompany call compare App.CompanyId with the
        /// registry again. The token is trimmed before saving, and the blocked flag is reset.
        /// </summary>
        public static void SetToken(string baseUrl, string token, long companyCode)
        {
            var u = Norm(baseUrl);
            if (string.IsNullOrWhiteSpace(u) || string.IsNullOrWhiteSpace(token)) return;
            ClearToken();
            RegWrite(REG_TOKEN_CO, companyCode > 0 ? companyCode.ToString() : "");
            if (companyCode > 0) { RegWrite(REG_COMPANY, companyCode.ToString()); _knownCo = 0; }
            SaveToken(u, token.Trim());
            SetSubBlocked(false);
        }
        /// <summary>
        /// Without a token the check fails. With no known company, any non-empty stamp is accepted;
        /// otherwise LastError is set and it fails. With a known company, the stamp must equal its
        /// decimal text. For example, a stamp of "12" passes for company 12. For company 15 it
        /// clears all tokens and the stamp and returns false, so EnsureTokenAsync enrolls for 15.
        /// </summary>
        private static bool TokenStampOk(string b)
        {
            if (!HasToken(b)) return false;
            var cur = RegRead(REG_TOKEN_CO).Trim();
            long co = CurrentCompany();
            if (co <= 0) { if (cur.Length > 0) return true; LastError = "لا توجد شركة مسجّلة على هذا الجهاز"; return false; }
            if (cur == co.ToString()) return true;
            ClearToken();
            RegWrite(REG_TOKEN_CO, "");
            return false;
        }
        public static string TokenIfAny(string baseUrl) => TokenFor(Norm(baseUrl));
        private static string RegRead(string name)
        {
            try { using var k = Registry.CurrentUser.OpenSubKey(REG_PATH); return k?.GetValue(name)?.ToString() ?? ""; }
            catch { return ""; }
        }
        private const string REG_TOKEN_CO = "WhisperTokenCo";
        /// <summary>
        /// Null, blank or non-numeric input yields 0 through the caught conversion exception.
        /// </summary>
        private static long ToLong(object v) { try { return v == null ? 0L : Convert.ToInt64(v.ToString().Trim()); } catch { return 0L; } }
        /// <summary>
        /// Takes the first five bytes of the SHA-256 hash of the seed, each reduced modulo 32 to
        /// pick from a 32-character alphabet that leaves out I, O, 0 and 1. Because 256 is a
        /// multiple of 32, every character is equally likely. The same seed always gives the same
        /// code.
        /// </summary>
        private static string Chars5(string seed, string prefix)
        {
            using var sha = System.Security.Cryptography.SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(seed));
            const string CHARS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var r = new char[5];
            for (int i = 0; i < 5; i++) r[i] = CHARS[hash[i] % CHARS.Length];
            return prefix + new string(r);
        }
        private const string REG_COMPANY = "WhisperCompany";
        private const string REG_EVER = "WhisperEver";
        private static bool _ever;
        /// <summary>
        /// Returns the first 8 hash bytes as 16 uppercase hex characters, so the id changes when
        /// the machine name, user name or OS version string changes. If hashing fails, it falls
        /// back to the raw machine name.
        /// </summary>
        private static string ComputeDeviceId()
        {
            try
            {
                var fp = $"{Environment.MachineName}_{Environment.UserName}_{Environment.OSVersion}";
                using var sha = System.Security.Cryptography.SHA256.Create();
                var h = sha.ComputeHash(Encoding.UTF8.GetBytes(fp));
                return BitConverter.ToString(h).Replace("-", "").Substring(0, 16);
            }
            catch { return Environment.MachineName; }
        }
        /// <summary>
        /// The public code is derived only from the company number and is empty when no company is
        /// known.
        /// </summary>
        private static (long co, string code, string did) Identity()
        {
            long co = CurrentCompany();
            string code = co > 0 ? Chars5($"WORKHUB_{co}_SALT2025", "WH-") : "";
            return (co, code, ComputeDeviceId());
        }
        /// <summary>
        /// Succeeds only when the reply has "ok" set to true and a non-blank "token". The company
        /// number comes from the reply when it is an integer, otherwise from the request. The stamp
        /// is written before the token is saved. Unlike SetToken, tokens for other URLs are kept. A
        /// body that is not a JSON object throws, and its message is returned as the error.
        /// </summary>
        public static async Task<(bool ok, long co, string code)> EnrollAsync(string baseUrl, long companyCode, string publicCode, string secret, string deviceId)
        {
            try
            {
                var body = new { app = APP_KEY, companyCode, publicCode = publicCode ?? "", secret = secret ?? "", deviceId = deviceId ?? "" };
                using var r = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
                var resp = await Http.PostAsync(Norm(baseUrl) + "/whisper/v1/enroll", r);
                var raw = await resp.Content.ReadAsStringAsync();
                var j = JsonSerializer.Deserialize<JsonElement>(raw);
                bool ok = j.TryGetProperty("ok", out var o) && o.ValueKind == JsonValueKind.True;
                if (!ok)
                {
                    // Without an "error" field, the status name is used instead, for example "HTTP
                    // BadRequest".
                    LastError = j.TryGetProperty("error", out var er) ? (er.GetString() ?? "") : $"HTTP {resp.StatusCode}";
                    return (false, 0, LastError);
                }
                var token = j.TryGetProperty("token", out var t) ? (t.GetString() ?? "") : "";
                long co = j.TryGetProperty("companyCode", out var ce) && ce.TryGetInt64(out var cv) ? cv : companyCode;
                if (string.IsNullOrWhiteSpace(token)) { LastError = "لم يُرسل الخادم رمز الدخول"; return (false, 0, LastError); }
                RegWrite(REG_TOKEN_CO, co.ToString());
                SaveToken(Norm(baseUrl), token);
                return (true, co, "");
            }
            catch (Exception ex) { LastError = ex.Message; return (false, 0, ex.Message); }
        }


        /// <summary>
        /// Checks the stamp once without waiting and again after taking EnrollLock. Callers that
        /// queued behind an enrollment then reuse its token instead of enrolling again. When
        /// disabled, it returns false without setting LastError.
        /// </summary>
        public static async Task<bool> EnsureTokenAsync(string baseUrl)
        {
            if (!Enabled) return false;
            var b = Norm(baseUrl);
            if (string.IsNullOrWhiteSpace(b)) { LastError = "لا يوجد عنوان خادم"; return false; }
            if (TokenStampOk(b)) return true;
            await EnrollLock.WaitAsync();
            try
            {
                if (TokenStampOk(b)) return true;
                var (co, publicCode, did) = Identity();
                if (co <= 0) { LastError = "لا توجد شركة مسجّلة على هذا الجهاز"; return false; }
                var res = await EnrollAsync(b, co, publicCode, "", did);
                return res.ok;
            }
            catch (Exception ex) { LastError = ex.Message; return false; }
            finally { EnrollLock.Release(); }
        }
        /// <summary>
        /// Sends no token headers. A body that is not JSON leaves the element undefined and is
        /// treated as a failure. A missing code becomes "http_" plus the numeric status, for
        /// example "http_404". On timeout, paths ending in "register" get a message warning that
        /// the registration may already have happened.
        /// </summary>
        public static async Task<(bool Ok, JsonElement Data, string Code, string Error)> PostPublicAsync(string baseUrl, string path, object payload)
        {
            var b = Norm(baseUrl);
            if (string.IsNullOrWhiteSpace(b))
                return (false, default, "no_server", "لا يوجد عنوان خادم");
            try
            {
                using var req = new HttpRequestMessage(HttpMethod.Post, b + "/whisper/v1/" + path);
                req.Content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
                using var resp = await Http.SendAsync(req);
                var raw = await resp.Content.ReadAsStringAsync();
                JsonElement j = default;
                try { j = JsonSerializer.Deserialize<JsonElement>(raw); } catch { }
                bool isObj = j.ValueKind == JsonValueKind.Object;
                if (isObj && j.TryGetProperty("ok", out var o) && o.ValueKind == JsonValueKind.True) return (true, j, "", "");
                string code = isObj && j.TryGetProperty("code", out var c) && c.ValueKind == JsonValueKind.String ? (c.GetString() ?? "") : "";
                string msg = isObj && j.TryGetProperty("error", out var er) && er.ValueKind == JsonValueKind.String ? (er.GetString() ?? "") : "";
                if (string.IsNullOrWhiteSpace(msg)) msg = resp.StatusCode == System.Net.HttpStatusCode.NotFound ? "خدمة التسجيل غير متاحة على الخادم حالياً — حاول لاحقاً" : "تعذّر الاتصال بالخادم — حاول لاحقاً";
                if (string.IsNullOrWhiteSpace(code)) code = "http_" + ((int)resp.StatusCode);
                LastError = msg;
                return (false, j, code, msg);
            }
            catch (TaskCanceledException) { LastError = path.EndsWith("register", StringComparison.OrdinalIgnoreCase) ? "انتهت مهلة الاتصال بالخادم، وربما تم التسجيل فعلاً. جرّب «ربط بشركة قائمة» بالكود المرسل قبل إعادة التسجيل." : "انتهت مهلة الاتصال بالخادم — حاول لاحقاً"; return (false, default, "timeout", LastError); }
            catch (Exception ex) { LastError = ex.Message; return (false, default, "network", "تعذّر الاتصال بالخادم — تحقّق من الاتصال بالإنترنت وحاول لاحقاً"); }
        }
        /// <summary>
        /// Null or empty text maps to "" instead of an encoded empty string.
        /// </summary>
        private static string ToBase64(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
        /// <summary>
        /// The caller owns the returned message. The token header is an empty string when no token
        /// is stored for the URL.
        /// </summary>
        private static HttpRequestMessage Build(string baseUrl, string path, object payload)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, Norm(baseUrl) + "/whisper/v1/" + path);
            var json = JsonSerializer.Serialize(payload);
            req.Content = new StringContent(json, Encoding.UTF8, "application/json");
            req.Headers.Add("X-Whisper-App", APP_KEY);
            req.Headers.Add("X-Whisper-Token", TokenFor(Norm(baseUrl)));
            return req;
        }
        /// <summary>
        /// Sent is false only when no token could be obtained or the token was rejected. An empty
        /// list succeeds without contacting the server. LegacySupported is true only when the reply
        /// lacks a "successes" array.
        /// </summary>
        public static async Task<(bool Sent, bool Success, string Error, bool LegacySupported)> ExecuteBatchAsync(string baseUrl, IReadOnlyList<string> sqls)
        {
            if (sqls == null || sqls.Count == 0) return (true, true, "", false);
            if (!await EnsureTokenAsync(baseUrl)) return (false, false, LastError, false);
            try
            {
                // Empty statements stay as "" so that positions in the reply's "successes" array
                // line up with the input list.
                var payload = new Dictionary<string, object> { ["actions"] = sqls.Select(q => string.IsNullOrEmpty(q) ? "" : ToBase64(q)).ToList() };
                var resp = await Http.SendAsync(Build(baseUrl, "exec", payload));
                var raw = await resp.Content.ReadAsStringAsync();
                // A 401 drops the token for this URL and reports not sent, so the next call
                // enrolls again.
                if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized) { ClearToken(baseUrl); LastError = "التوكن مرفوض"; return (false, false, LastError, false); }
                if (!resp.IsSuccessStatusCode) return (true, false, $"HTTP {resp.StatusCode}: {raw}", false);
                var json = JsonSerializer.Deserialize<JsonElement>(raw);
                if (!json.TryGetProperty("successes", out var arr) || arr.ValueKind != JsonValueKind.Array)
                    return (true, false, "الخادم لا يدعم الدفعات الموسّعة", true);
                string errors = json.TryGetProperty("errors", out var e) && e.ValueKind != JsonValueKind.Null ? (e.GetString() ?? "") : "";
                int i = 0;
                // A false entry fails the batch only where the matching statement is non-empty.
                // For example, statements "A", "", "B" with replies true, false, true succeed.
                // Fewer replies than statements count as a partial run, and extra replies are
                // ignored.
                foreach (var v in arr.EnumerateArray())
                {
                    bool ok = v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.String && v.GetString() == "true");
                    if (!ok && i < sqls.Count && !string.IsNullOrEmpty(sqls[i])) return (true, false, string.IsNullOrEmpty(errors) ? "SQL execution failed" : errors, false);
                    i++;
                }
                if (i < sqls.Count) return (true, false, string.IsNullOrEmpty(errors) ? "نفّذ الخادم جزءاً من الدفعة فقط" : errors, false);
                return (true, true, "", false);
            }
            catch (Exception ex) { LastError = ex.Message; return (true, false, ex.Message, false); }
        }
        /// <summary>
        /// Uses four fixed slots, and sql1 is always sent. Success requires a true flag for each
        /// non-empty statement, and Flag treats a missing key as success. For example, sql1 and
        /// sql2 with a reply holding only success1 true still succeed.
        /// </summary>
        public static async Task<(bool Sent, bool Success, string Error)> ExecuteAsync(string baseUrl, string sql1, string sql2 = "", string sql3 = "", string sql4 = "")
        {
            if (!await EnsureTokenAsync(baseUrl)) return (false, false, LastError);
            try
            {
                var payload = new Dictionary<string, string>();
                payload["action1"] = ToBase64(sql1);
                payload["action2"] = string.IsNullOrEmpty(sql2) ? "" : ToBase64(sql2);
                payload["action3"] = string.IsNullOrEmpty(sql3) ? "" : ToBase64(sql3);
                payload["action4"] = string.IsNullOrEmpty(sql4) ? "" : ToBase64(sql4);

                var resp = await Http.SendAsync(Build(baseUrl, "exec", payload));
                var raw = await resp.Content.ReadAsStringAsync();
                if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    ClearToken(baseUrl);
                    LastError = "التوكن مرفوض";
                    return (false, false, LastError);
                }
                if (!resp.IsSuccessStatusCode) return (true, false, $"HTTP {resp.StatusCode}: {raw}");

                var json = JsonSerializer.Deserialize<JsonElement>(raw);
                string errors = json.TryGetProperty("errors", out var e) && e.ValueKind != JsonValueKind.Null ? (e.GetString() ?? "") : "";
                bool ok1 = Flag(json, "success1"), ok2 = Flag(json, "success2"), ok3 = Flag(json, "success3"), ok4 = Flag(json, "success4");

                bool need1 = !string.IsNullOrEmpty(sql1), need2 = !string.IsNullOrEmpty(sql2), need3 = !string.IsNullOrEmpty(sql3), need4 = !string.IsNullOrEmpty(sql4);
                bool success = (!need1 || ok1) && (!need2 || ok2) && (!need3 || ok3) && (!need4 || ok4);
                return success ? (true, true, "") : (true, false, string.IsNullOrEmpty(errors) ? "SQL execution failed" : errors);
            }
            catch (Exception ex) { LastError = ex.Message; return (true, false, ex.Message); }
        }
        /// <summary>
        /// Returns the body unparsed on any 2xx status. For other statuses the body is dropped and
        /// only the status appears in the error.
        /// </summary>
        public static async Task<(bool Sent, bool Success, string RawJson, string Error)> QueryRawAsync(string baseUrl, string sql, int fieldCount)
        {
            if (!await EnsureTokenAsync(baseUrl)) return (false, false, "", LastError);
            try
            {
                var payload = new Dictionary<string, object> { ["action1"] = ToBase64(sql), ["fields"] = fieldCount };
                var resp = await Http.SendAsync(Build(baseUrl, "query", payload));
                var raw = await resp.Content.ReadAsStringAsync();
                if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized) { ClearToken(baseUrl); LastError = "التوكن مرفوض"; return (false, false, "", LastError); }
                if (!resp.IsSuccessStatusCode) return (true, false, "", $"HTTP {resp.StatusCode}");
                return (true, true, raw, "");
            }
            catch (Exception ex) { LastError = ex.Message; return (true, false, "", ex.Message); }
        }
        /// <summary>
        /// Expects a JSON array of objects with properties acc1 to accN, copied to keys f1 to fN.
        /// Non-string values keep their raw JSON text, so an item with acc1 "7" and acc2 3 gives f1
        /// "7" and f2 "3". An item whose acc1 is the string "false" fails the whole query with acc5
        /// as the message.
        /// </summary>
        public static async Task<(bool Sent, bool Success, List<Dictionary<string, string>> Rows, string Error)> QueryAsync(string baseUrl, string sql, int fieldCount)
        {
            var r = await QueryRawAsync(baseUrl, sql, fieldCount);
            if (!r.Sent) return (false, false, null, r.Error);
            if (!r.Success) return (true, false, null, r.Error);
            try
            {
                var arr = JsonSerializer.Deserialize<JsonElement>(r.RawJson);
                var rows = new List<Dictionary<string, string>>();
                foreach (var item in arr.EnumerateArray())
                {
                    if (item.TryGetProperty("acc1", out var a1) && a1.ValueKind == JsonValueKind.String && a1.GetString() == "false")
                        return (true, false, null, (item.TryGetProperty("acc5", out var ae) ? ae.GetString() : "Query failed") ?? "Query failed");
                    var row = new Dictionary<string, string>();
                    for (int i = 1; i <= fieldCount; i++)
                        if (item.TryGetProperty($"acc{i}", out var fv))
                            row[$"f{i}"] = fv.ValueKind == JsonValueKind.String ? (fv.GetString() ?? "") : fv.ToString();
                    rows.Add(row);
                }
                return (true, true, rows, "");
            }
            catch (Exception ex) { LastError = ex.Message; return (true, false, null, ex.Message); }
        }
        /// <summary>
        /// A missing key counts as success. Otherwise only a JSON true or the exact string "true"
        /// passes.
        /// </summary>
        private static bool Flag(JsonElement e, string k)
        {
            if (!e.TryGetProperty(k, out var v)) return true;
            return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.String && v.GetString() == "true");
        }
    }
}

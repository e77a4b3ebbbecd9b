/*
 * Runs SQL against a remote master database over HTTPS. Each call first goes to
 * Helpers.WhisperClient, and its answer is returned when it reports handled. Only when
 * WhisperClient.LegacyFallback is true does the code use the older HTTP endpoints. ExecuteAsync
 * posts up to four statements, base64-encoded, in one JSON body. QueryAsync puts one statement in
 * the URL path and turns the returned JSON array into string dictionaries. Failures come back in
 * the result tuple rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Work_Hub.Services
{
    public static class MasterDb
    {
        public const string Host = "master.hr-sync.example";
        private const string Db = "Work_Hub";
        private const string User = "<user>";
        private const string Pass = "<password>";

        public static string BaseUrl => $"https://{Host}";

        /// <summary>
        /// Wraps the parsed response so Flag can look up success keys.
        /// </summary>
        private struct result { public JsonElement data; }

        public static async Task<(bool ok, string error)> ExecuteAsync(
            string sql1, string sql2 = "", string sql3 = "", string sql4 = "")
        {
            // Whisper first; the legacy JSON endpoint below only when fallback is enabled.
            (bool handled, bool ok, string error) w = await Helpers.WhisperClient.ExecuteAsync(BaseUrl, sql1, sql2, sql3, sql4);
            if (w.handled) return (w.ok, w.error);
            // With fallback off, the unhandled reason is returned with a "whisper: " prefix.
            if (!Helpers.WhisperClient.LegacyFallback)
                return (false, "whisper: " + w.error);

            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
                // Unused statement slots go out as empty strings through B64.
                var body = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    ["database"] = Db,
                    ["user"] = User,
                    ["password"] = Pass,
                    ["server"] = Host,
                    ["action1"] = B64(sql1),
                    ["action2"] = B64(sql2),
                    ["action3"] = B64(sql3),
                    ["action4"] = B64(sql4)
                });
                var content = new StringContent(body, Encoding.UTF8, "application/json");
                var resp = await client.PostAsync(BaseUrl + "/Mobile/api/sync/execute", content);
                var text = await resp.Content.ReadAsStringAsync();
                if (!resp.IsSuccessStatusCode)
                    return (false, $"HTTP {resp.StatusCode}: {text}");

                var r = new result { data = JsonSerializer.Deserialize<JsonElement>(text) };
                // A slot fails only when its successN key is the JSON value false; a missing key
                // counts as success. Empty slots are not checked, so with only sql1 set, ok
                // depends on success1 alone.
                bool ok = Flag(r, "success1")
                          && (sql2 == "" || Flag(r, "success2"))
                          && (sql3 == "" || Flag(r, "success3"))
                          && (sql4 == "" || Flag(r, "success4"));
                // errors is read only when it is a JSON string; otherwise the message is empty.
                var err = r.data.TryGetProperty("errors", out var errE)
                          && errE.ValueKind == JsonValueKind.String
                          ? errE.GetString() ?? ""
                          : "";
                return (ok, err);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        // Read-back: each row's acc1..accN comes back under f1..fN.
        public static async Task<(bool ok, List<Dictionary<string, string>> rows, string error)> QueryAsync(
            string sql, int fieldCount)
        {
            (bool handled, bool ok, List<Dictionary<string, string>> rows, string error) wq = await Helpers.WhisperClient.QueryAsync(BaseUrl, sql, fieldCount);
            // A handled success with null rows yields an empty list.
            if (wq.handled) return wq.ok ? (true, wq.rows ?? new List<Dictionary<string, string>>(), "") : (false, new List<Dictionary<string, string>>(), "whisper: " + wq.error);
            if (!Helpers.WhisperClient.LegacyFallback) return (false, new List<Dictionary<string, string>>(), "whisper: " + wq.error);
            // Flattens the statement for a URL path segment: '/', '+', single quote and '#' become
            // fixed token words, and line breaks become spaces.
            var flat = sql.Replace("/", "sdate").Replace("+", "pdate").Replace("'", "qdate")
                          .Replace("#", "malhyhushmalhy").Replace("\r\n", " ").Replace("\n", " ");
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
                var url = $"{BaseUrl}/mobile/Query2/{Db}/{User}/{Pass}/{Host}/{flat}/{fieldCount}";
                var resp = await client.GetAsync(url);
                var text = await resp.Content.ReadAsStringAsync();
                if (!resp.IsSuccessStatusCode)
                    return (false, new List<Dictionary<string, string>>(), $"HTTP {resp.StatusCode}");

                var arr = JsonSerializer.Deserialize<JsonElement>(text);
                var rows = new List<Dictionary<string, string>>();
                foreach (var item in arr.EnumerateArray())
                {
                    // An element whose acc1 is the string "false" fails the whole query, even
                    // after earlier rows parsed; acc5 supplies the message when present.
                    if (item.TryGetProperty("acc1", out var a1) && a1.ValueKind == JsonValueKind.String && a1.GetString() == "false")
                        return (false, new List<Dictionary<string, string>>(),
                                item.TryGetProperty("acc5", out var a5) ? (a5.GetString() ?? "Query failed") : "Query failed");

                    var d = new Dictionary<string, string>();
                    // Fields acc1..accN are renamed f1..fN, and absent ones are left out. With
                    // fieldCount 2, {"acc1":"7","acc2":3} gives f1 = "7" and f2 = "3", since
                    // non-strings use their raw JSON text.
                    for (int i = 1; i <= fieldCount; i++)
                        if (item.TryGetProperty($"acc{i}", out var v))
                            d[$"f{i}"] = v.ValueKind == JsonValueKind.String ? (v.GetString() ?? "") : v.ToString();
                    rows.Add(d);
                }
                return (true, rows, "");
            }
            catch (Exception ex)
            {
                return (false, new List<Dictionary<string, string>>(), ex.Message);
            }
        }

        internal static string B64(string? s) =>
            string.IsNullOrEmpty(s) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

        /// <summary>
        /// True unless the key holds JSON false.
        /// </summary>
        private static bool Flag(result r, string key) =>
            !r.data.TryGetProperty(key, out var p) || p.ValueKind != JsonValueKind.False;
    }
}

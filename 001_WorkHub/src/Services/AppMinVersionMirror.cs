/*
 * Copies the master's app_min_version rows onto the company's own server at most once per session.
 * RunAsync resolves the active server's host and stops, marking itself done, when the host is
 * empty or is the master's. Otherwise it reads the master table and builds a CREATE TABLE
 * statement plus one upsert per android or ios row. All of these are sent in one four-slot write.
 * _done is set only after a skip or a successful write, so a failed read or write is retried on
 * the next call.
 */
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// Mirrors the master's <c>app_min_version</c> onto THIS company's own server:
    /// runs once per session, only when the active server is not the master, and never writes
    /// when the master cannot be read.
    /// </summary>
    public static class AppMinVersionMirror
    {
        private static bool _done;

        public static async Task RunAsync()
        {
            if (_done) return;
            try
            {
                var active = await ServerSyncHelper.GetCompanyServerUrlAsync();
                string host = "";
                // An unparseable URL leaves host empty, which is treated like the master: nothing
                // is copied and the run is marked done.
                try { host = new Uri(active).Host; } catch { }
                if (string.IsNullOrWhiteSpace(host)
                    || string.Equals(host, "www.master-server.example", StringComparison.OrdinalIgnoreCase))
                { _done = true; return; }

                var (ok, rows, err) = await MasterDb.QueryAsync(
                    "SELECT platform, COALESCE(min_build,0)::text, COALESCE(mode,'warn'), COALESCE(store_url,''), COALESCE(updated_by,'') FROM app_min_version", 5);
                // A failed master read returns without setting _done and without writing anything.
                if (!ok) { Log("master read failed: " + err); return; }

                var stmts = new List<string> { @"CREATE TABLE IF NOT EXISTS app_min_version (
                platform VARCHAR(10) PRIMARY KEY, min_build INT DEFAULT 0, mode VARCHAR(10) DEFAULT 'warn',
                store_url VARCHAR(300) DEFAULT '', updated_at TIMESTAMP DEFAULT NOW(), updated_by VARCHAR(60))" };
                foreach (var r in rows ?? new List<Dictionary<string, string>>())
                {
                    var platform = S(r, "f1").ToLowerInvariant();
                    if (platform != "android" && platform != "ios") continue;
                    // An unparseable build becomes 0, and any mode other than warn or block is
                    // stored as off.
                    int.TryParse(S(r, "f2"), out var build);
                    var mode = S(r, "f3");
                    if (mode != "warn" && mode != "block") mode = "off";
                    // Platform and mode are limited to fixed values above, so only store_url and
                    // updated_by go through Q; updated_by is prefixed with "mirror ".
                    stmts.Add($@"INSERT INTO app_min_version (platform, min_build, mode, store_url, updated_at, updated_by)
                            VALUES ('{platform}', {build}, '{mode}', '{Q(S(r, "f4"))}', NOW(), '{Q("mirror " + S(r, "f5"))}')
                            ON CONFLICT (platform) DO UPDATE SET min_build = EXCLUDED.min_build, mode = EXCLUDED.mode,
                                store_url = EXCLUDED.store_url, updated_at = NOW(), updated_by = EXCLUDED.updated_by");
                }
                // The call takes exactly four statement slots: the table creation first, then the
                // upserts; slots with no statement are filled with empty strings.
                var (wok, werr) = await ServerSyncHelper.ExecuteOnServerAsync(
                    stmts[0], stmts.ElementAtOrDefault(1) ?? "", stmts.ElementAtOrDefault(2) ?? "", stmts.ElementAtOrDefault(3) ?? "");
                if (!wok) { Log("company server write failed: " + werr); return; }
                _done = true;
            }
            catch (Exception ex) { Log(ex.Message); }
        }

        private static string S(Dictionary<string, string> r, string k) => (r.TryGetValue(k, out var v) ? v : "")?.Trim() ?? "";
        /// <summary>
        /// Only doubles single quotes; the surrounding quotes are written in the SQL text itself.
        /// </summary>
        private static string Q(string s) => (s ?? "").Replace("'", "''");
        private static void Log(string m)
        {
        }
    }
}

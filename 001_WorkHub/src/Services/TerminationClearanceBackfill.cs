using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// One-time backfill of terminations.clearance_completed on the server.
    ///
    /// Every locally completed clearance is published to the server in batches; only after all
    /// batches succeed is a per-company marker written so the pass is not repeated.
    /// </summary>
    public static class TerminationClearanceBackfill
    {
        // Machine-scoped marker, one key per COMPANY so one company completing does not suppress
        // another company's correction.
        private const string RegPath = @"HKEY_CURRENT_USER\Software\Whisper solution\Work_Hub_HR.13\setting";
        private static bool _done;

        public static async Task RunAsync()
        {
            // _done is per process. The registry key is what persists across runs.
            if (_done) return;
            string key = "ClearanceBackfill_" + App.CompanyId;
            try
            {
                if (Convert.ToString(Microsoft.Win32.Registry.GetValue(RegPath, key, "")) == "1")
                { _done = true; return; }

                var codes = new List<string>();
                foreach (System.Data.DataRow r in RawDb.ExecuteQuery(
                    "SELECT term_code FROM terminations WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), clearance_completed)), '0') IN ('1','true') AND ISNULL(term_code, N'') <> N''").Rows)
                {
                    string code = (r["term_code"]?.ToString() ?? "").Trim();
                    if (code.Length > 0) codes.Add(code);
                }

                // Codes are de-duplicated ignoring case, with 200 codes per UPDATE and 4
                // statements per server call. For example, 1,000 codes give 5 statements and 2
                // calls, with the last call padded with "".
                var sqls = codes.Distinct(StringComparer.OrdinalIgnoreCase)
                    .Select((code, i) => (code, i))
                    .GroupBy(x => x.i / 200)
                    .Select(g => $@"UPDATE terminations SET clearance_completed = TRUE, modified_at = NOW()
                                     WHERE company_code::text = '{App.CompanyId}' AND clearance_completed IS NULL
                                       AND term_code::text IN ({string.Join(",", g.Select(x => "'" + x.code.Replace("'", "''") + "'"))})")
                    .ToList();
                for (int i = 0; i < sqls.Count; i += 4)
                {
                    var (ok, err) = await ServerSyncHelper.ExecuteOnServerAsync(
                        sqls[i], sqls.ElementAtOrDefault(i + 1) ?? "", sqls.ElementAtOrDefault(i + 2) ?? "", sqls.ElementAtOrDefault(i + 3) ?? "");
                    // The first failed call stops the pass without writing the marker, so every
                    // batch is sent again next time.
                    if (!ok) { Log(err); return; }
                }

                // When no codes are found, the loop is skipped and the marker is still written.
                Microsoft.Win32.Registry.SetValue(RegPath, key, "1");
                _done = true;
            }
            catch (Exception ex) { Log(ex.Message); }
        }

        private static void Log(string m)
        {
            try
            {
            }
            catch { }
        }
    }
}

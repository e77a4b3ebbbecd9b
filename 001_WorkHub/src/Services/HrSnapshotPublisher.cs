using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Text.Json;
using Work_Hub.Data;
using Work_Hub.Employee.Employee4;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// Publishes each company's HR Dashboard report to the server as a ready-made snapshot,
    /// once per language.
    /// </summary>
    public static class HrSnapshotPublisher
    {
        /// <summary>
        /// The exec-report permission lives in the customer's own `managers` table. Unless at least
        /// one non-deleted manager carries it, nothing is generated or published. A query error
        /// counts as no viewer.
        /// </summary>
        private static bool AnyExecViewer()
        {
            try
            {
                return DatabaseHelper.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM managers WHERE "
                    + "ISNULL(LOWER(CONVERT(VARCHAR(10), can_view_exec_report)), '0') IN ('1','true') "
                    + "AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')") > 0;
            }
            catch { return false; }
        }

        public static async Task<string> PublishAsync(int year, int month)
        {
            if (App.CompanyId <= 0) return "no company";
            // No exec viewer for this DB → nothing is published.
            if (!AnyExecViewer()) return "";
            string err = "";
            foreach (var lang in new[] { 0, 1 })
            {
                try
                {
                    var data = await Task.Run(() => HrDashboardData.Build(year, month, null, lang));
                    data["lang"] = lang == 0 ? "ar" : "en";
                    var json = JsonSerializer.Serialize(data);
                    // Base64 has no quote characters, so the JSON can sit inside the SQL literal
                    // unescaped. The server turns it back into UTF-8 text with
                    // convert_from(decode(...)).
                    var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                    // The upsert on company, period and language replaces an earlier snapshot, so
                    // reruns are harmless.
                    var saved = await ServerSyncHelper.ExecuteOnServerAsync($@"INSERT INTO hr_dashboard_snapshots (company_code, period_year, period_month, lang, payload, generated_at)
VALUES ({App.CompanyId}, {year}, {month}, '{(lang == 0 ? "ar" : "en")}', convert_from(decode('{b64}', 'base64'), 'UTF8'), NOW())
ON CONFLICT (company_code, period_year, period_month, lang) DO UPDATE SET payload = EXCLUDED.payload, generated_at = NOW()");
                    // Holds only the last failure. Empty at the end means both languages were
                    // saved, which the daily run relies on.
                    if (!saved.Item1) err = saved.Item2;
                }
                catch (Exception ex) { err = ex.Message; }
            }
            return err;
        }

        // One run at a time; marker in registry makes it once-per-day across launches.
        private static int _running;
        public static void PublishDailyInBackground()
        {
            // The previous value of 1 means a run is in progress; the finally block resets it.
            if (Interlocked.Exchange(ref _running, 1) == 1) return;
            _ = Task.Run(async () =>
            {
                try
                {
                    if (App.CompanyId <= 0) return;
                    const string regPath = @"HKEY_CURRENT_USER\Software\Whisper solution\Work_Hub_HR.13\setting";
                    string key = $"HrSnapshot_{App.CompanyId}";
                    string today = DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    // The marker is per company and compares invariant yyyy-MM-dd strings.
                    if (System.Convert.ToString(Microsoft.Win32.Registry.GetValue(regPath, key, "")) == today) return;
                    var now = DateTime.Today;
                    var err = await PublishAsync(now.Year, now.Month);
                    // Early in the month the previous month is rebuilt as well.
                    if (now.Day <= 5)
                    {
                        var prev = now.AddMonths(-1);
                        var errPrev = await PublishAsync(prev.Year, prev.Month);
                        // An error from the current month takes precedence over one from the
                        // previous month.
                        if (err.Length == 0) err = errPrev;
                    }
                    // Mark the day done only when every step succeeded, so a failure is retried
                    // on the next launch the same day.
                    if (err.Length == 0)
                        Microsoft.Win32.Registry.SetValue(regPath, key, today);
                }
                catch { }
                finally { Interlocked.Exchange(ref _running, 0); }
            });
        }
    }
}

/*
 * Manages a company's integration settings on the server: API keys with scopes and per-minute rate
 * limits, webhooks subscribed to event types, and a read of the webhook delivery log. Every read
 * and write is a SQL string sent through ServerSyncHelper and filtered by the current company
 * code, with text values quoted by Q. Query results come back as rows whose columns are keyed
 * f1..fn, which F reads and the list methods map into KeyRow, HookRow or string arrays. A plain
 * API key is returned only by CreateKeyAsync, while the server keeps just its first 12 characters
 * and its SHA-256 hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// الربط المؤسسى - مفاتيح الواجهة (API Keys) والرسائل الموسومة (Webhooks).
    ///
    /// كل الكتابة على السيرفر عبر ExecuteOnServerAsync، ومفتاح الواجهة لا يظهر إلا عند
    /// إنشائه (تخزن بصمته فقط).
    /// </summary>
    public static class IntegrationHubService
    {
        // الصلاحيات المسموح بها لمفاتيح الواجهة.
        public static readonly (string Key, string Ar, string En)[] Scopes =
        {
            ("employees.read",  "بيانات الموظفين (بدون رواتب أو أرقام هوية)", "Employee data (no salaries or ID numbers)"),
            ("attendance.read", "الحضور اليومى", "Daily attendance"),
            ("leaves.read",     "طلبات الإجازات", "Leave requests"),
            ("payroll.read",    "مسيرات الرواتب وكشوف الموظفين", "Payroll runs and payslips"),
            ("projects.read",   "المشاريع", "Projects"),
        };
        /// <summary>
        /// Subscribable webhook events; SaveHookAsync drops any requested event key not listed here
        /// before saving the comma-separated list.
        /// </summary>
        public static readonly (string Key, string Ar, string En)[] Events =
        {
            ("employee.changed",   "تغيّر بيانات موظف", "Employee changed"),
            ("leave.changed",      "تغيّر طلب إجازة", "Leave request changed"),
            ("attendance.changed", "تغيّر سجل حضور", "Attendance record changed"),
            ("payroll.changed",    "تغيّر مسير رواتب", "Payroll run changed"),
            ("project.changed",    "تغيّر مشروع", "Project changed"),
        };

        /// <summary>
        /// The company code is sent as text and always passed through Q, so the server compares it
        /// as a quoted string.
        /// </summary>
        private static string Co => App.CompanyId.ToString();
        /// <summary>
        /// Wraps a value in single quotes and doubles any embedded quote, so O'Neil becomes
        /// 'O''Neil'; null becomes ''.
        /// </summary>
        private static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
        /// <summary>
        /// Name recorded in created_by and revoked_by; when the user name is blank it falls back to
        /// "U" plus the user code, e.g. U17.
        /// </summary>
        private static string Who => !string.IsNullOrWhiteSpace(App.UserName) ? App.UserName : ("U" + App.UserCode);

        public static string Sha256(string s)
        {
            // Lower-case hex of the UTF-8 bytes, always 64 characters; null hashes the same as an
            // empty string.
            using (var sha = SHA256.Create())
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(s ?? ""))).ToLowerInvariant();
        }

        /// <summary>عنوان الواجهة على سيرفر الشركة، أو العنوان الرئيسى إن لم يوجد.</summary>
        public static async Task<string> BaseUrlAsync()
        {
            string u = "";
            // A failed or empty company server lookup is swallowed so the master base URL is used
            // instead.
            try { u = ((await ServerSyncHelper.GetCompanyServerUrlAsync()) ?? "").Trim().TrimEnd('/'); } catch { }
            if (u.Length == 0) u = MasterDb.BaseUrl;
            if (!u.StartsWith("http", StringComparison.OrdinalIgnoreCase)) u = "https://" + u;
            return u + "/api/workhub/v1";
        }

        // ---------------------------------------------------------------- قراءات
        /// <summary>قيمة العمود رقم i (f1..fn) من صف عائد من السيرفر.</summary>
        private static string F(Dictionary<string, string> r, int i)
        {
            // A missing column or null value yields an empty string, so callers never see null.
            return r.TryGetValue("f" + i, out var v) ? (v ?? "").Trim() : "";
        }

        public sealed class KeyRow
        {
            public string Id = "", Name = "", Prefix = "", Scopes = "", Rate = "",
                          Calls = "", LastUsed = "", Created = "", By = "", Revoked = "";
            public bool Active;
        }
        public sealed class HookRow
        {
            public string Code = "", Url = "", Events = "", Fails = "", LastStatus = "", LastError = "", LastSent = "";
            public bool Active;
        }

        public static async Task<(bool ok, List<KeyRow> rows, string err)> KeysAsync()
        {
            // Column order must match the F indices 1..11 used below, and 11 is the column count
            // passed to the helper; a null rate shows as 120.
            var q = await ServerSyncHelper.QueryFromServerAsync($@"SELECT id::text, COALESCE(name,''), COALESCE(prefix,''), COALESCE(scopes,''), COALESCE(rate_per_min,120)::text, COALESCE(active,false)::text,
                          COALESCE(calls,0)::text, COALESCE(to_char(last_used,'YYYY-MM-DD HH24:MI'),''), COALESCE(to_char(created_at,'YYYY-MM-DD'),''), COALESCE(created_by,''),
                          COALESCE(to_char(revoked_at,'YYYY-MM-DD'),'')
                   FROM wh_api_keys WHERE company_code = {Q(Co)} ORDER BY id DESC", 11);
            var list = new List<KeyRow>();
            if (q.ok && q.rows != null)
                foreach (var r in q.rows)
                    list.Add(new KeyRow
                    {
                        Id = F(r, 1), Name = F(r, 2), Prefix = F(r, 3), Scopes = F(r, 4), Rate = F(r, 5),
                        Active = F(r, 6) is "true" or "t" or "1", Calls = F(r, 7), LastUsed = F(r, 8),
                        Created = F(r, 9), By = F(r, 10), Revoked = F(r, 11)
                    });
            return (q.ok, list, q.err);
        }

        public static async Task<(bool ok, string plain, string err)> CreateKeyAsync(string name,
            IEnumerable<string> scopes, int ratePerMin)
        {
            // 24 random bytes give 48 hex characters, so the key is 52 characters long including
            // the "whk_" prefix.
            var plain = "whk_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            // Unknown scope keys are dropped; if none remain the method returns before any insert.
            var scopeCsv = string.Join(",", scopes.Where(s => Scopes.Any(x => x.Key == s)));
            if (scopeCsv.Length == 0) return (false, "", "no scopes");
            // The rate is clamped to 10..600 per minute, so 5 becomes 10 and 1000 becomes 600.
            if (ratePerMin < 10) ratePerMin = 10;
            if (ratePerMin > 600) ratePerMin = 600;
            // The stored prefix is "whk_" plus the first 8 hex characters, enough to identify the
            // key in lists without revealing it.
            var r = await ServerSyncHelper.ExecuteOnServerAsync($@"INSERT INTO wh_api_keys (company_code, name, prefix, key_hash, scopes, rate_per_min, active, calls, created_at, created_by)
                   VALUES ({Q(Co)}, {Q(name)}, {Q(plain.Substring(0, 12))}, {Q(Sha256(plain))}, {Q(scopeCsv)}, {ratePerMin}, TRUE, 0, NOW(), {Q(Who)})");
            return r.ok ? (true, plain, "") : (false, "", r.err);
        }

        public static Task<(bool ok, string err)> RevokeKeyAsync(string id)
        {
            long lid;
            // A non-numeric id is replaced by -1 instead of entering the SQL as text, and the
            // company filter restricts the update to this company's keys.
            return ServerSyncHelper.ExecuteOnServerAsync(
                $@"UPDATE wh_api_keys SET active = FALSE, revoked_at = NOW(), revoked_by = {Q(Who)} WHERE company_code = {Q(Co)} AND id = {(long.TryParse(id, out lid) ? lid : -1)}");
        }

        public static async Task<(bool ok, List<HookRow> rows, string err)> HooksAsync()
        {
            // Eight columns, read below as f1..f8 in this order.
            var q = await ServerSyncHelper.QueryFromServerAsync($@"SELECT code, url, COALESCE(events,''), COALESCE(active,false)::text, COALESCE(fail_count,0)::text, COALESCE(last_status::text,''),
                          COALESCE(last_error,''), COALESCE(to_char(last_sent,'YYYY-MM-DD HH24:MI'),'')
                   FROM wh_webhooks WHERE company_code = {Q(Co)} ORDER BY id", 8);
            var list = new List<HookRow>();
            if (q.ok && q.rows != null)
                foreach (var r in q.rows)
                    list.Add(new HookRow
                    {
                        Code = F(r, 1), Url = F(r, 2), Events = F(r, 3), Active = F(r, 4) is "true" or "t" or "1",
                        Fails = F(r, 5), LastStatus = F(r, 6), LastError = F(r, 7), LastSent = F(r, 8)
                    });
            return (q.ok, list, q.err);
        }

        /// <summary>
        /// Same shape as an API key: prefix plus 48 lower-case hex characters from 24 random bytes.
        /// </summary>
        public static string NewSecret() => "whsec_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        /// <summary>التحقق المحلى من الرابط قبل الحفظ.</summary>
        public static string UrlProblem(string url, bool ar)
        {
            // Returns null when the URL is acceptable, otherwise a message in the chosen language;
            // only absolute https URLs pass this check.
            if (!Uri.TryCreate((url ?? "").Trim(), UriKind.Absolute, out var u) || u.Scheme != Uri.UriSchemeHttps)
                return ar ? "الرابط يجب أن يبدأ بـ https://" : "The URL must start with https://";
            // Loopback addresses and the name localhost are rejected even over https.
            if (u.IsLoopback || u.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                return ar ? "لا يُسمح بالعناوين المحلية" : "Local addresses are not allowed";
            return null;
        }

        /// <summary>إنشاء أو تحديث رسالة موسومة. السر يولَّد هنا عند الإنشاء ويعاد مرة واحدة، ولا يتغير عند التحديث.</summary>
        public static async Task<(bool ok, string secret, string err)> SaveHookAsync(string code, string url,
            IEnumerable<string> events, bool active)
        {
            var evCsv = string.Join(",", events.Where(e => Events.Any(x => x.Key == e)));
            if (string.IsNullOrEmpty(code))
            {
                // A new code is "WH" followed by twelve digits of the local time in yyMMddHHmmss
                // form.
                var newCode = "WH" + DateTime.Now.ToString("yyMMddHHmmss");
                var secret = NewSecret();
                var r = await ServerSyncHelper.ExecuteOnServerAsync($@"INSERT INTO wh_webhooks (company_code, code, url, events, secret, active, fail_count, created_at, created_by)
                       VALUES ({Q(Co)}, {Q(newCode)}, {Q(url.Trim())}, {Q(evCsv)}, {Q(secret)}, {(active ? "TRUE" : "FALSE")}, 0, NOW(), {Q(Who)})");
                return r.ok ? (true, secret, "") : (false, "", r.err);
            }
            // The secret is not touched on update, and saving a hook as active resets its failure
            // count and clears the last error.
            var u = await ServerSyncHelper.ExecuteOnServerAsync($@"UPDATE wh_webhooks SET url = {Q(url.Trim())}, events = {Q(evCsv)}, active = {(active ? "TRUE" : "FALSE")}
                       {(active ? ", fail_count = 0, last_error = NULL" : "")}
                   WHERE company_code = {Q(Co)} AND code = {Q(code)}");
            return (u.ok, "", u.err);
        }

        /// <summary>تدوير سر الرسالة: السر الجديد يُعاد مرة واحدة.</summary>
        public static async Task<(bool ok, string secret, string err)> RegenSecretAsync(string code)
        {
            var secret = NewSecret();
            var r = await ServerSyncHelper.ExecuteOnServerAsync(
                $@"UPDATE wh_webhooks SET secret = {Q(secret)} WHERE company_code = {Q(Co)} AND code = {Q(code)}");
            return r.ok ? (true, secret, "") : (false, "", r.err);
        }

        public static Task<(bool ok, string err)> DeleteHookAsync(string code)
        {
            // Both deletes go in one call, with the hook's cursor rows removed before the hook
            // itself.
            return ServerSyncHelper.ExecuteOnServerAsync(
                "DELETE FROM wh_webhook_cursor WHERE company_code = " + Q(Co) + " AND hook_code = " + Q(code),
                "DELETE FROM wh_webhooks WHERE company_code = " + Q(Co) + " AND code = " + Q(code));
        }

        /// <summary>سجل الرسائل المرسلة من wh_webhook_log (دفعات فقط — لا أسماء موظفين).</summary>
        public static async Task<(bool ok, List<string[]> rows, string err)> LogAsync(int days)
        {
            // The window is clamped to 1..90 days, and at most 500 entries are returned, newest
            // first.
            var q = await ServerSyncHelper.QueryFromServerAsync($@"SELECT to_char(sent_at,'YYYY-MM-DD HH24:MI:SS'), COALESCE(hook_code,''), COALESCE(event,''), COALESCE(items,0)::text, COALESCE(status,0)::text, COALESCE(error,'')
                   FROM wh_webhook_log WHERE company_code = {Q(Co)} AND sent_at >= NOW() - INTERVAL '{Math.Clamp(days, 1, 90)} days'
                   ORDER BY sent_at DESC LIMIT 500", 6);
            var list = new List<string[]>();
            if (q.ok && q.rows != null)
                foreach (var r in q.rows)
                    list.Add(Enumerable.Range(1, 6).Select(i => F(r, i)).ToArray());
            return (q.ok, list, q.err);
        }
    }
}

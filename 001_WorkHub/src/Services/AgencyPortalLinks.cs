/*
 * Manages the per-agency portal links kept in rec_agency_links on the company server. CreateAsync
 * deactivates the agency's earlier links and inserts a new row. The row holds a random token, a
 * random secret and a SHA-256 hash of the token plus a six-digit PIN, so the plain PIN exists only
 * in what CreateAsync or NewPinAsync returns. GetAsync and NewPinAsync both work on the agency's
 * newest active row. Every URL is the BaseAsync origin plus "/agency/" plus the token. LogAsync
 * reads the agencies' activity log, and ActionLabel turns its action codes into labels.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// Links issued to employment agencies by the recruitment department. Each agency gets
    /// its own link, protected by a PIN.
    /// </summary>
    public static class AgencyPortalLinks
    {
        /// <summary>
        /// The company id is formatted with the invariant culture so the company_code filter never
        /// depends on the user's locale.
        /// </summary>
        private static string Co =>
            App.CompanyId.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Wraps the value in single quotes and doubles any quote inside it, with null treated as
        /// empty; for example O'Hara becomes 'O''Hara'.
        /// </summary>
        private static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
        /// <summary>
        /// Recorded as created_by; when the user name is blank it falls back to "U" plus the user
        /// code, for example U42.
        /// </summary>
        private static string Who => !string.IsNullOrWhiteSpace(App.UserName) ? App.UserName : "U" + App.UserCode;

        /// <summary>
        /// Query rows are keyed by 1-based column position ("f1", "f2", …); a missing key or a null
        /// value yields an empty string, otherwise the trimmed value.
        /// </summary>
        private static string F(Dictionary<string, string> r, int i) =>
            r.TryGetValue("f" + i, out var v) ? (v ?? "").Trim() : "";

        /// <summary>The company's server host normalised into a full URL origin.</summary>
        private static async Task<string> BaseAsync()
        {
            // Any failure while reading the company server URL is swallowed, leaving h empty so
            // the master base URL is used instead.
            string h = "";
            try
            {
                var u = await ServerSyncHelper.GetCompanyServerUrlAsync();
                h = (u ?? "").Trim().TrimEnd('/');
            }
            catch { }
            if (h.Length == 0) h = MasterDb.BaseUrl;
            if (!h.StartsWith("http", StringComparison.OrdinalIgnoreCase)) h = "https://" + h;
            return h;
        }

        /// <summary>
        /// Hashes token, a colon and the PIN, then returns 64 lowercase hex characters; because the
        /// token is part of the input, the same PIN on two links gives different hashes.
        /// </summary>
        private static string Hash(string token, string pin)
        {
            using var sha = SHA256.Create();
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(token + ":" + pin))).ToLowerInvariant();
        }

        /// <summary>
        /// Draws uniformly from 0 to 999999 and pads to six digits, so 4821 becomes "004821".
        /// </summary>
        private static string Pin() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6", CultureInfo.InvariantCulture);

        public sealed class Info { public string Url = "", Created = "", LastLogin = ""; }

        /// <summary>The active link of an agency, the creation date and the last sign-in. The link is null when none exists.</summary>
        public static async Task<(bool Online, Info? Link, string Error)> GetAsync(string agency)
        {
            // Picks the newest active row by highest id; the trailing 3 is the number of columns
            // read back.
            var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(
                $@"SELECT token, COALESCE(to_char(created_at,'YYYY-MM-DD HH24:MI'),''), COALESCE(to_char(last_login,'YYYY-MM-DD HH24:MI'),'')
                FROM rec_agency_links WHERE company_code = {Q(Co)} AND agency_code = {Q(agency)} AND active ORDER BY id DESC LIMIT 1", 3);
            // A failed query reports Online false; an agency with no active row is online with a
            // null link and no error.
            if (!ok) return (false, null, err);
            if (rows == null || rows.Count == 0) return (true, null, "");
            return (true, new Info { Url = await BaseAsync() + "/agency/" + F(rows[0], 1), Created = F(rows[0], 2), LastLogin = F(rows[0], 3) }, "");
        }

        /// <summary>Issue the agency its own link and PIN; shown once, here, to transmit.</summary>
        public static async Task<(bool Ok, string Url, string Pin, string Error)> CreateAsync(string agency)
        {
            // Token is 12 random bytes (24 hex characters) and forms the URL path; secret is 32
            // random bytes (64 hex characters).
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
            var secret = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            var pin = Pin();
            // The deactivating UPDATE is passed before the INSERT, so the agency's earlier links
            // are switched off before the new active row is added; unused statement slots are
            // passed as empty strings.
            var (ok, err) = await ServerSyncHelper.ExecuteOnServerAsync(
                "UPDATE rec_agency_links SET active = FALSE WHERE company_code = " + Q(Co) + " AND agency_code = " + Q(agency),
                $@"INSERT INTO rec_agency_links (company_code, agency_code, token, secret, pin_hash, storage_path, active, created_at, created_by)
                   VALUES ({Q(Co)}, {Q(agency)}, {Q(token)}, {Q(secret)}, {Q(Hash(token, pin))}, {Q(FileStorageService.CompanyStoragePath())}, TRUE, NOW(), {Q(Who)})", "", "");
            // Only the hash was stored, so the PIN returned here is the only copy of it.
            return ok ? (true, await BaseAsync() + "/agency/" + token, pin, "") : (false, "", "", err);
        }

        /// <summary>New PIN for the agency's existing link — its bookmarked URL keeps working.</summary>
        public static async Task<(bool Ok, string Pin, string Error)> NewPinAsync(string agency)
        {
            var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(
                $"SELECT token FROM rec_agency_links WHERE company_code = {Q(Co)} AND agency_code = {Q(agency)} AND active ORDER BY id DESC LIMIT 1", 1);
            if (!ok) return (false, "", err);
            if (rows == null || rows.Count == 0) return (false, "", App.Language == 0 ? "لا يوجد رابط فعّال لهذا المكتب." : "This agency has no active link.");
            // The token is reused, so the agency's URL stays the same while the PIN hash and
            // secret are replaced.
            var token = F(rows[0], 1);
            var pin = Pin();
            var secret = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            var (wok, werr) = await ServerSyncHelper.ExecuteOnServerAsync(
                $"UPDATE rec_agency_links SET pin_hash = {Q(Hash(token, pin))}, secret = {Q(secret)} WHERE token = {Q(token)} AND company_code = {Q(Co)}", "", "", "");
            return wok ? (true, pin, "") : (false, "", werr);
        }

        /// <summary>
        /// Only clears the active flag on every row of the agency; no row is deleted, and
        /// afterwards GetAsync reports no link.
        /// </summary>
        public static async Task<(bool Ok, string Error)> DisableAsync(string agency)
        {
            (bool Ok, string Error) r = await ServerSyncHelper.ExecuteOnServerAsync(
                "UPDATE rec_agency_links SET active = FALSE WHERE company_code = " + Q(Co) + " AND agency_code = " + Q(agency), "", "", "");
            return (r.Ok, r.Error);
        }

        public sealed class LogRow
        {
            public string At = "", Agency = "", Action = "", Ref = "", Details = "";
        }

        /// <summary>Everything agencies did through the portal: logins and everything done to a candidate.</summary>
        public static async Task<(bool Ok, List<LogRow> Rows, string Error)> LogAsync(string agency, int days)
        {
            // An empty agency code drops the agency filter and reads all agencies; days is clamped
            // to 1–365, so 0 becomes 1 and 900 becomes 365. The agency name falls back to its
            // code, and at most the 1000 newest entries are read.
            var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(
                $@"SELECT COALESCE(to_char(g.at,'YYYY-MM-DD HH24:MI'),''), COALESCE(a.name, g.agency_code), COALESCE(g.action,''), COALESCE(g.ref_code,''), COALESCE(g.details,'')
                FROM rec_agency_log g LEFT JOIN rec_agencies a ON a.company_code = g.company_code AND a.code = g.agency_code
                WHERE g.company_code = {Q(Co)}{(agency.Length > 0 ? " AND g.agency_code = " + Q(agency) : "")} AND g.at >= NOW() - INTERVAL '{Math.Clamp(days, 1, 365)} days'
                ORDER BY g.at DESC LIMIT 1000", 5);
            var list = new List<LogRow>();
            // When the query fails the list stays empty and the error is passed through with Ok
            // false.
            if (ok && rows != null)
                foreach (var r in rows)
                    list.Add(new LogRow { At = F(r, 1), Agency = F(r, 2), Action = F(r, 3), Ref = F(r, 4), Details = F(r, 5) });
            return (ok, list, err);
        }

        /// <summary>
        /// Known action codes map to an icon and label, in Arabic when ar is true and in English
        /// otherwise; any other code is returned unchanged.
        /// </summary>
        public static string ActionLabel(string a, bool ar) => a switch
        {
            "Login" => ar ? "🔑 دخول" : "🔑 Sign-in",
            "Submit" => ar ? "➕ تقديم مرشح" : "➕ Candidate submitted",
            "Interview" => ar ? "📅 تحديد مقابلة" : "📅 Interview scheduled",
            "Reschedule" => ar ? "✏️ تعديل مقابلة" : "✏️ Interview changed",
            "Position" => ar ? "🔁 تغيير الوظيفة" : "🔁 Position changed",
            _ => a
        };
    }
}

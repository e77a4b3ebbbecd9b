/*
 * Runs Microsoft Entra single sign-on for the desktop client through the company server, and
 * manages each company's SSO settings and user-to-account links in the server tables sso_config
 * and sso_links. Sign-in resolves the server address with BaseAsync and posts a hash of a local
 * random secret to /sso/start. It then opens the returned link in the browser and polls
 * /sso/result with the ticket and the raw secret until a final status arrives or five minutes
 * pass. The admin methods build SQL text from the current company code, quote values with Q, and
 * read result columns by position through F.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

// تسجيل الدخول بحساب Microsoft (Microsoft Entra) عبر سيرفر الشركة.
//
// يطلب البرنامج من السيرفر رابط الدخول، ويفتحه في المتصفح، ثم يسأل السيرفر دورياً
// عن النتيجة بالتذكرة (ticket) والسر المحلي (poll) حتى يكتمل الدخول أو تنتهي المهلة.
public static class EntraSso
{
    /// <summary>
    /// One shared client with a 15-second per-request timeout, reused by every request in this
    /// class.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    // رابط سيرفر الشركة المحفوظ، وإلا الرابط الافتراضي.
    public static async Task<string> BaseAsync()
    {
        var url = "";
        // Any failure while reading the saved address is ignored, so the default below is used
        // instead.
        try { url = ((await Helpers.ServerSyncHelper.GetCompanyServerUrlAsync()) ?? "").Trim().TrimEnd('/'); }
        catch { }
        if (url.Length == 0) url = MasterDb.BaseUrl;
        if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = "https://" + url;
        // Trimming again also covers the default address, which was not trimmed above.
        return url.TrimEnd('/');
    }

    // هل SSO مفعّل للشركة الحالية؟ مهلة 5 ثوان حتى لا يعلّق فتح نافذة الدخول.
    public static async Task<bool> IsEnabledAsync()
    {
        // With no company selected there is nothing to ask the server, so SSO counts as off.
        if (App.CompanyId <= 0) return false;
        try
        {
            // The five seconds start counting here and keep running while BaseAsync resolves, but
            // only the GET below observes the token.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            var base_ = await BaseAsync();
            using var doc = JsonDocument.Parse(
                await Http.GetStringAsync(base_ + "/sso/status/" + Uri.EscapeDataString(Co), cts.Token));
            // Only a JSON true enables SSO; a missing field, the string "true" or the number 1 all
            // read as disabled.
            return doc.RootElement.TryGetProperty("enabled", out var en) && en.ValueKind == JsonValueKind.True;
        }
        catch { return false; }
    }

    /// <summary>
    /// Either Ok is true with the user fields filled, or Ok stays false and Error holds a
    /// ready-to-show message, possibly empty.
    /// </summary>
    public sealed class SignInResult
    {
        public bool Ok;
        public string UserCode = "", UserName = "", Upn = "", Error = "";
    }

    public static async Task<SignInResult> SignInAsync(CancellationToken ct)
    {
        // Language 0 selects the Arabic messages; any other value selects English.
        var ar = App.Language == 0;
        try
        {
            var base_ = await BaseAsync();
            // السر (poll) عشوائي يبقى على الجهاز، ولا يُرسل للسيرفر عند البدء إلا بصمته SHA-256.
            var poll = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            // The hash is taken over the ASCII hex text, not the raw bytes: 32 random bytes give
            // 64 lowercase hex characters, whose SHA-256 is another 64 hex characters. Only the
            // later polls send the raw value, which lets the server match them to this start
            // request.
            var poll256 = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(poll))).ToLowerInvariant();

            using var startBody = new StringContent(
                JsonSerializer.Serialize(new { company = Co, poll256 }), Encoding.UTF8, "application/json");
            using var sr = await Http.PostAsync(base_ + "/sso/start", startBody, ct);
            var sj = await sr.Content.ReadAsStringAsync(ct);
            // A 404 means SSO is off for the company; any other failure shows its code, e.g. 500
            // gives "Could not start sign-in: 500".
            if (!sr.IsSuccessStatusCode)
                return new SignInResult
                {
                    Error = sr.StatusCode == System.Net.HttpStatusCode.NotFound
                        ? (ar ? "الدخول بحساب Microsoft غير مفعّل لهذه الشركة." : "Microsoft sign-in is not enabled for this company.")
                        : (ar ? "تعذّر بدء الدخول: " : "Could not start sign-in: ") + (int)sr.StatusCode
                };

            string ticket, url;
            // A missing ticket or url field makes GetProperty throw, which ends in the general
            // catch below with the exception message.
            using (var sdoc = JsonDocument.Parse(sj))
            {
                ticket = sdoc.RootElement.GetProperty("ticket").GetString() ?? "";
                url = sdoc.RootElement.GetProperty("url").GetString() ?? "";
            }
            // Refuses to hand anything but a Microsoft sign-in link to the shell, because the next
            // step launches whatever URL it receives.
            if (!url.StartsWith("https://login.microsoftonline.com/", StringComparison.OrdinalIgnoreCase))
                return new SignInResult { Error = ar ? "رابط دخول غير متوقع." : "Unexpected sign-in link." };

            // فتح المتصفح الافتراضي مباشرة (بدون WebView).
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

            // The five-minute deadline is measured locally in UTC; with a two-second wait per
            // round, at most about 150 polls run.
            var until = DateTime.UtcNow.AddMinutes(5);
            while (DateTime.UtcNow < until)
            {
                // Waiting before each request gives the user time in the browser; cancelling ct
                // here throws OperationCanceledException, handled below.
                await Task.Delay(2000, ct);
                using var body = new StringContent(
                    JsonSerializer.Serialize(new { ticket, poll }), Encoding.UTF8, "application/json");
                using var rr = await Http.PostAsync(base_ + "/sso/result", body, ct);
                // A 429 reply skips this round without reading its body; polling continues until
                // the deadline.
                if (rr.StatusCode == System.Net.HttpStatusCode.TooManyRequests) continue;
                using var doc = JsonDocument.Parse(await rr.Content.ReadAsStringAsync(ct));
                var status = doc.RootElement.TryGetProperty("status", out var se) ? (se.GetString() ?? "") : "";
                // Pending is the only status that keeps the loop going besides 429.
                if (status == "pending") continue;
                // user_code and user_name are required and throw into the general catch if absent;
                // upn is optional.
                if (status == "ok")
                    return new SignInResult
                    {
                        Ok = true,
                        UserCode = doc.RootElement.GetProperty("user_code").GetString() ?? "",
                        UserName = doc.RootElement.GetProperty("user_name").GetString() ?? "",
                        Upn = doc.RootElement.TryGetProperty("upn", out var u) ? (u.GetString() ?? "") : ""
                    };
                // Any other status ends sign-in: "expired" is translated, any other error code is
                // shown as sent, and no error field gives an empty message.
                var err = doc.RootElement.TryGetProperty("error", out var e) ? (e.GetString() ?? "") : "";
                return new SignInResult
                {
                    Error = err == "expired"
                        ? (ar ? "انتهت مهلة الدخول. حاول مرة أخرى." : "The sign-in timed out. Try again.")
                        : err
                };
            }
            // Reached only when the local deadline passes while the server still answers pending
            // or 429.
            return new SignInResult { Error = ar ? "انتهت مهلة الدخول (5 دقائق). حاول مرة أخرى." : "The sign-in timed out (5 minutes). Try again." };
        }
        catch (OperationCanceledException)
        {
            // HttpClient's 15-second timeout raises TaskCanceledException, which derives from
            // OperationCanceledException, so a slow server also lands here.
            return new SignInResult { Error = ar ? "أُلغى الدخول." : "Sign-in cancelled." };
        }
        catch (Exception ex)
        {
            return new SignInResult { Error = (ar ? "تعذّر الدخول بحساب Microsoft: " : "Microsoft sign-in failed: ") + ex.Message };
        }
    }

    // هل يُمنع المستخدم من الدخول بكلمة المرور (SSO مفعّل وإلزامي وحسابه مربوط)؟ مهلة 4 ثوان.
    public static async Task<bool> PasswordBlockedAsync(string userCode, bool isAdmin)
    {
        // Administrators and sessions without a company are never blocked from password login.
        if (isAdmin || App.CompanyId <= 0) return false;
        try
        {
            // Counts links for this user whose company config is both enabled and enforced; the
            // count arrives as text in column f1.
            var t = ServerSyncHelper.QueryFromServerAsync(
                @"SELECT COUNT(*)::text FROM sso_config c JOIN sso_links l ON l.company_code = c.company_code
                    WHERE c.company_code = " + Q(Co) + @" AND c.enabled AND c.enforce AND l.user_code = " + Q(userCode), 1);
            // If the four-second delay finishes first the method answers false and leaves the
            // query running without waiting for it.
            if (!ReferenceEquals(await Task.WhenAny(t, Task.Delay(TimeSpan.FromSeconds(4))), t)) return false;
            var (ok, rows, _) = await t;
            // Blocked only when the query succeeded and returned a count other than "0".
            return ok && rows?.Count > 0 && F(rows[0], 1) != "0";
        }
        catch { return false; }
    }

    /// <summary>
    /// HasSecret only says whether a secret is stored; the secret itself is never read back to the
    /// client.
    /// </summary>
    public sealed class Config
    {
        public bool HasSecret;
        public bool AutoEmail, Enforce, Enabled;
        public string Tenant = "", Client = "", Redirect = "", Domains = "", UpdatedBy = "", UpdatedAt = "";
    }
    /// <summary>
    /// Confirmed mirrors whether the link row holds an entra_oid, and Admin is true when the user's
    /// lev is "0".
    /// </summary>
    public sealed class UserLink
    {
        public bool Active, Admin;
        public bool Confirmed;
        public string Code = "", Name = "", Email = "", Upn = "", DisplayName = "", LinkedAt = "", LinkedBy = "", LastLogin = "";
    }

    // مساعدات بناء الاستعلامات وقراءة الصفوف.
    private static string Co => App.CompanyId.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Doubles single quotes and wraps the result, e.g. O'Neil becomes 'O''Neil' and null becomes
    /// ''.
    /// </summary>
    private static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
    /// <summary>
    /// Columns come back keyed "f1", "f2" and so on by position; a missing or null value reads as
    /// "".
    /// </summary>
    private static string F(Dictionary<string, string> r, int i) =>
        r.TryGetValue("f" + i, out var v) ? (v ?? "").Trim() : "";
    /// <summary>
    /// Accepts the text forms of a PostgreSQL boolean cast such as "true" or "t", plus "1" and
    /// "True"; anything else is false.
    /// </summary>
    private static bool B(string s) => s == "true" || s == "t" || s == "1" || s == "True";
    /// <summary>
    /// Falls back to "U" plus the user code, e.g. "U7" when the name is blank.
    /// </summary>
    private static string Who => string.IsNullOrWhiteSpace(App.UserName) ? "U" + App.UserCode : App.UserName;

    public static async Task<(bool ok, Config cfg, string err)> LoadAsync()
    {
        // Column order matters because position n is read with F(r, n); the third column only
        // reports whether a non-empty secret exists.
        var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(@"SELECT COALESCE(tenant_id,''), COALESCE(client_id,''), (COALESCE(client_secret,'') <> '')::text, COALESCE(redirect_uri,''),
                    COALESCE(allowed_domains,''), COALESCE(auto_link_email,false)::text, COALESCE(enforce,false)::text, COALESCE(enabled,false)::text, COALESCE(updated_by,''), COALESCE(to_char(updated_at,'YYYY-MM-DD HH24:MI'),'')
                FROM sso_config WHERE company_code = " + Q(Co), 10);
        var c = new Config();
        // On query failure an empty Config is returned together with the server error.
        if (!ok) return (false, c, err);
        if (rows?.Count > 0)
        {
            var r = rows[0];
            c = new Config
            {
                Tenant = F(r, 1), Client = F(r, 2), HasSecret = B(F(r, 3)), Redirect = F(r, 4),
                Domains = F(r, 5), AutoEmail = B(F(r, 6)), Enforce = B(F(r, 7)), Enabled = B(F(r, 8)),
                UpdatedBy = F(r, 9), UpdatedAt = F(r, 10)
            };
        }
        if (c.Redirect.Length == 0) c.Redirect = (await BaseAsync()) + "/sso/callback";
        return (true, c, "");
    }

    // عند التفعيل تُفحص الحقول المطلوبة، ثم تُحفظ الإعدادات؛ السر المحفوظ لا يُستبدل إلا بسر جديد مكتوب.
    public static async Task<(bool ok, string err)> SaveAsync(Config c, string newSecret)
    {
        var ar = App.Language == 0;
        c.Tenant = c.Tenant.Trim(); c.Client = c.Client.Trim(); c.Redirect = c.Redirect.Trim();
        newSecret = (newSecret ?? "").Trim();
        // The checks run only when enabling, so a disabled config can be saved with blank fields.
        if (c.Enabled)
        {
            if (!Guid.TryParse(c.Tenant, out _)) return (false, ar ? "معرّف المستأجر (Tenant ID) يجب أن يكون GUID." : "The Tenant ID must be a GUID.");
            if (!Guid.TryParse(c.Client, out _)) return (false, ar ? "معرّف التطبيق (Client ID) يجب أن يكون GUID." : "The Client ID must be a GUID.");
            if (!c.Redirect.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || !c.Redirect.EndsWith("/sso/callback", StringComparison.OrdinalIgnoreCase))
                return (false, ar ? "عنوان العودة يبدأ بـ https:// وينتهى بـ /sso/callback" : "The redirect URI must start with https:// and end with /sso/callback");
            // Enabling needs either a secret already stored or a new one typed now.
            if (!c.HasSecret && newSecret.Length == 0) return (false, ar ? "اكتب سر التطبيق (Client secret)." : "Enter the client secret.");
        }
        // Splits on commas, semicolons and spaces, drops a leading @, lowercases and removes
        // duplicates: " @A.com; b.com,a.com" becomes "a.com,b.com".
        var doms = string.Join(",", (c.Domains ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(d => d.Trim().TrimStart('@').ToLowerInvariant()).Distinct());
        // Upsert keyed on company_code; an empty new secret keeps the stored one through the CASE,
        // though a first insert stores it as empty.
        var sql = @"INSERT INTO sso_config (company_code, tenant_id, client_id, client_secret, redirect_uri, allowed_domains, auto_link_email, enforce, enabled, updated_at, updated_by)
                VALUES (" + Q(Co) + ", " + Q(c.Tenant) + ", " + Q(c.Client) + ", " + Q(newSecret) + ", " + Q(c.Redirect) + ", "
                + Q(doms) + ", " + (c.AutoEmail ? "TRUE" : "FALSE") + ", " + (c.Enforce ? "TRUE" : "FALSE") + ", " + (c.Enabled ? "TRUE" : "FALSE") + @", NOW(), " + Q(Who) + @")
                ON CONFLICT (company_code) DO UPDATE SET tenant_id = EXCLUDED.tenant_id, client_id = EXCLUDED.client_id,
                    client_secret = CASE WHEN EXCLUDED.client_secret <> '' THEN EXCLUDED.client_secret ELSE sso_config.client_secret END,
                    redirect_uri = EXCLUDED.redirect_uri, allowed_domains = EXCLUDED.allowed_domains, auto_link_email = EXCLUDED.auto_link_email,
                    enforce = EXCLUDED.enforce, enabled = EXCLUDED.enabled, updated_at = NOW(), updated_by = EXCLUDED.updated_by";
        return await ServerSyncHelper.ExecuteOnServerAsync(sql);
    }

    // مستخدمو الشركة مع حالة ربط حساب Microsoft.
    public static async Task<(bool ok, List<UserLink> rows, string err)> UsersAsync()
    {
        // The left join keeps unlinked users with an empty UPN; deleted users are excluded, and
        // numeric codes sort by value while non-numeric ones sort as 0.
        var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(@"SELECT p.code::text, COALESCE(p.name,''), COALESCE(p.emil,''), COALESCE(l.upn,''), COALESCE(l.display_name,''),
                    COALESCE(to_char(l.linked_at,'YYYY-MM-DD'),''), COALESCE(l.linked_by,''), COALESCE(to_char(l.last_login,'YYYY-MM-DD HH24:MI'),''),
                    COALESCE(p.is_active::text,'true'), COALESCE(p.lev::text,'1'), (l.entra_oid IS NOT NULL)::text
                FROM pass p LEFT JOIN sso_links l ON l.company_code = p.company_code::text AND l.user_code = p.code::text
                WHERE p.company_code::text = " + Q(Co) + @" AND COALESCE(p.is_deleted::text,'false') NOT IN ('1','true','t')
                ORDER BY CASE WHEN p.code::text ~ '^[0-9]+$' THEN p.code::text::bigint ELSE 0 END", 11);
        var list = new List<UserLink>();
        // On failure the list stays empty but ok and err are still passed back to the caller.
        if (ok && rows != null)
            foreach (var r in rows)
                list.Add(new UserLink
                {
                    Code = F(r, 1), Name = F(r, 2), Email = F(r, 3), Upn = F(r, 4), DisplayName = F(r, 5), LinkedAt = F(r, 6),
                    LinkedBy = F(r, 7), LastLogin = F(r, 8), Active = B(F(r, 9)), Admin = F(r, 10) == "0", Confirmed = B(F(r, 11))
                });
        return (ok, list, err);
    }

    // ربط حساب Microsoft (UPN) بالمستخدم مباشرة، مع رفض حساب مربوط بمستخدم آخر.
    // تغيير الحساب يمسح المعرّف المحفوظ للحساب السابق.
    public static async Task<(bool ok, string err)> LinkAsync(string userCode, string upn)
    {
        var ar = App.Language == 0;
        upn = (upn ?? "").Trim().ToLowerInvariant();
        if (upn.Length < 5 || !upn.Contains('@') || upn.Contains(' '))
            return (false, ar ? "اكتب حساب Microsoft بصيغة name@company.com" : "Enter the Microsoft account as name@company.com");
        // Collects the codes of other users already linked to this UPN in any letter case,
        // comma-joined, e.g. "12,40".
        var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(
            $"SELECT COALESCE(string_agg(user_code, ','), '') FROM sso_links WHERE company_code = {Q(Co)} AND lower(upn) = {Q(upn)} AND user_code <> {Q(userCode)}", 1);
        if (!ok) return (false, err);
        if (rows?.Count > 0 && F(rows[0], 1).Length > 0)
            return (false, (ar ? "هذا الحساب مربوط بمستخدم آخر: " : "This account is linked to another user: ") + F(rows[0], 1));
        // The stored UPN is lowercased before comparing, matching the new one lowercased above, so
        // a change of case alone keeps entra_oid.
        return await ServerSyncHelper.ExecuteOnServerAsync(
            $@"INSERT INTO sso_links (company_code, user_code, entra_oid, upn, linked_at, linked_by) VALUES ({Q(Co)}, {Q(userCode)}, NULL, {Q(upn)}, NOW(), {Q(Who)})
                ON CONFLICT (company_code, user_code) DO UPDATE SET upn = EXCLUDED.upn, entra_oid = CASE WHEN lower(sso_links.upn) = EXCLUDED.upn THEN sso_links.entra_oid ELSE NULL END,
                    linked_at = NOW(), linked_by = EXCLUDED.linked_by");
    }

    /// <summary>
    /// Deletes only this user's link for the current company; the company's sso_config row is
    /// untouched.
    /// </summary>
    public static async Task<(bool ok, string err)> UnlinkAsync(string userCode) =>
        await ServerSyncHelper.ExecuteOnServerAsync("DELETE FROM sso_links WHERE company_code = " + Q(Co) + " AND user_code = " + Q(userCode));
}

using Microsoft.Win32;

namespace Work_Hub.Services
{
    /// <summary>
    /// لوحة الإضافات — تحكّم من السيرفر مع نسخة محلية محفوظة للعمل دون اتصال.
    /// </summary>
    public static class AddonGate
    {
        private const string REG_KEY = "SOFTWARE\\Cedar Tree Soft\\Work_Hub_HR.13";
        private const string REG_VAL = "AppAddonData";
        private const string SALT = "ADDON_SALT_PLACEHOLDER";

        // ===== مفاتيح الإضافات (ثابتة) =====
        public static class Keys
        {
            public const string SalesDistribution = "sales_dist";
            public const string Fleet = "fleet";
            public const string ItAssets = "it_assets";
            public const string Camp = "camp";
            public const string IxverentionHub = "ixverention_hub";
            public const string Ai = "ai";
            /// <summary>مجموعة الإضافات الجاهزة.</summary>
            public static readonly HashSet<string> Ready = new(StringComparer.OrdinalIgnoreCase)
                { SalesDistribution, ItAssets, Fleet, Camp, IxverentionHub, Ai };
        }
        /// <summary>مدّة النسخة التجريبية بالأيام.</summary>
        public const int TrialDays = 14;

        private static HashSet<string> _active = new(StringComparer.OrdinalIgnoreCase);

        public static bool IsActive(string? key) =>
            !string.IsNullOrWhiteSpace(key) && _active.Contains(key.Trim());

        /// <summary>بادئات جداول الإضافة ← مفتاحها (الإضافة المعطلة تقيّد جداولها).</summary>
        private static readonly Dictionary<string, string> TablePrefixes =
            new(StringComparer.OrdinalIgnoreCase) { ["sd_"] = Keys.SalesDistribution };

        /// <summary>هل يُسمح بالجدول؟ (true إن لم يكن جدول إضافة أو كانت مفعّلة)</summary>
        public static bool TableAllowed(string? table)
        {
            if (string.IsNullOrEmpty(table)) return true;
            foreach (var kv in TablePrefixes)
                if (table.StartsWith(kv.Key, StringComparison.OrdinalIgnoreCase))
                    return IsActive(kv.Value);
            return true;
        }

        private static HashSet<string> Parse(string? csv) =>
            new((csv ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                           .Select(s => s.Trim().ToLowerInvariant()).Where(s => s.Length > 0),
                StringComparer.OrdinalIgnoreCase);

        /// <summary>تحديث من قائمة السيرفر + حفظ موقّع للأوفلاين (مفتاح + شركة).</summary>
        public static void SetFromServer(int companyCode, string? csv)
        {
            _active = Parse(csv);
            try
            {
                string raw = companyCode.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + string.Join(",", _active);
                using var k = Registry.CurrentUser.CreateSubKey(REG_KEY);
                k.SetValue(REG_VAL, Protect(raw));
            }
            catch { }
        }

        /// <summary>تحميل الكاش لشركة معيّنة — يُستخدم عند فشل السيرفر فقط (يفضّل السيرفر).</summary>
        public static void LoadCached(int companyCode)
        {
            _active = new(StringComparer.OrdinalIgnoreCase);
            try
            {
                using var k = Registry.CurrentUser.OpenSubKey(REG_KEY);
                var raw = Unprotect(k?.GetValue(REG_VAL)?.ToString() ?? "");
                if (raw.Length == 0) return;
                var parts = raw.Split(';');
                if (parts.Length < 2) return;
                if (parts[0] != companyCode.ToString(System.Globalization.CultureInfo.InvariantCulture)) return; // إطار مختلف ⇒ تجاهل
                _active = Parse(parts[1]);
            }
            catch { }
        }

        /// <summary>ظهور كرت الشاشة (بوجهة moduleCode) في الشاشة الرئيسية.</summary>
        public static bool ModuleVisible(string? moduleCode) => (moduleCode ?? "").Trim().ToLowerInvariant() switch
        {
            "salesdist" => IsActive(Keys.SalesDistribution),
            "itassets" => IsActive(Keys.ItAssets),
            "fleet" => IsActive(Keys.Fleet),
            "camp" => IsActive(Keys.Camp),
            "ixverentions" => IsActive(Keys.IxverentionHub),
            "ai" => IsActive(Keys.Ai),
            _ => true
        };

        /// <summary>
        /// يحلّ قائمة الإضافات النافذة من السيرفر (انتهاء end_date ⇒ تُزال تلقائياً)
        /// ويُحدّث companies.addons عند تغيّرها.
        /// المهلة 8 ثوانٍ وعند أي فشل يُبقي القيمة الحالية.
        /// </summary>
        public static async Task<string> ResolveActiveAsync(int companyCode, string? csv)
        {
            var original = csv ?? "";
            if (companyCode <= 0) return original;
            try
            {
                var current = Parse(original);
                var queryTask = MasterDb.QueryAsync(
                    "SELECT addon_key, CASE WHEN status IN ('Active','Trial') AND end_date >= CURRENT_DATE THEN '1' ELSE '0' END " +
                    $"FROM company_addons WHERE company_code = {companyCode}", 2);
                if (await Task.WhenAny(queryTask, Task.Delay(TimeSpan.FromSeconds(8))) != queryTask) return original;
                var (qOk, rows, _) = await queryTask;
                if (!qOk || rows == null) return original;
                var set = new HashSet<string>(current, StringComparer.OrdinalIgnoreCase);
                foreach (var r in rows)
                {
                    var key = (r.TryGetValue("f1", out var k) ? k : "").Trim().ToLowerInvariant();
                    if (key.Length == 0) continue;
                    if ((r.TryGetValue("f2", out var v) ? v : "") == "1") set.Add(key); else set.Remove(key);
                }
                var resolved = string.Join(",", set.OrderBy(x => x, StringComparer.Ordinal));
                if (!set.SetEquals(current))
                    MasterDb.ExecuteAsync($"UPDATE companies SET addons = '{resolved.Replace("'", "''")}' WHERE company_code = {companyCode}");
                return resolved;
            }
            catch { return original; }
        }

        /// <summary>
        /// SQLان لجعل الإضافة تجريبية لمدة 14 يوماً:
        /// أولاً INSERT في company_addons مع شرط عدم وجود صف موجود (DO NOTHING مقصود
        /// لتجنب التعديل بعد إعادة تفعيل مدفوع عند نفس المستخدم)، ثم UPDATE لدرج المفتاح في
        /// companies.addons مع شرط وجود صف تجربة/تفعيل سارٍ فعلاً.
        /// </summary>
        public static (string upsertSql, string arraySql) TrialSql(int companyCode, string key)
        {
            var k = (key ?? "").Trim().ToLowerInvariant().Replace("'", "''");
            var ins = $"INSERT INTO company_addons (company_code, addon_key, tier_no, status, period, start_date, end_date, price_qar, setup_paid, created_at, updated_at)\n" +
                      $"    VALUES ({companyCode}, '{k}', 1, 'Trial', 'T', CURRENT_DATE, CURRENT_DATE + {TrialDays}, 0, FALSE, NOW(), NOW())\n" +
                      "    ON CONFLICT (company_code, addon_key) DO NOTHING";
            var arr = $"UPDATE companies SET addons = (\n" +
                      "        SELECT COALESCE(string_agg(x, ',' ORDER BY x), '') FROM (\n" +
                      "            SELECT DISTINCT lower(trim(a)) AS x FROM unnest(string_to_array(COALESCE(companies.addons, ''), ',')) AS a\n"
                      + $"            UNION SELECT '{k}') u\n" +
                      "        WHERE x <> '')\n" +
                      $" WHERE company_code = {companyCode}\n" +
                      $"   AND EXISTS (SELECT 1 FROM company_addons ca WHERE ca.company_code = {companyCode} AND ca.addon_key = '{k}'\n" +
                      "                 AND ca.status IN ('Trial','Active') AND ca.end_date >= CURRENT_DATE)";
            return (ins, arr);
        }

        /// <summary>
        /// تنفيذ بدء التجربة على السيرفر: تنفيذ SQL التجربة ودرج المفتاح معاً، ثم استعلام لمعرفة
        /// إن كان السطر وُلد تجريبياً اليوم فعلاً، ثم جلب مصفوفة الشركة وتحديث القائمة المحلية منها.
        /// </summary>
        public static async Task<(bool Ok, bool Started, string Message)> StartTrialAsync(int companyCode, string key)
        {
            if (companyCode <= 0) return (false, false, "company");
            var (upsert, arraySql) = TrialSql(companyCode, key);
            var (ok, msg) = await MasterDb.ExecuteAsync(upsert, arraySql);
            if (!ok) return (false, false, msg);

            var (qOk, rows, _) = await MasterDb.QueryAsync(
                "SELECT COALESCE(status,''), CASE WHEN start_date = CURRENT_DATE THEN '1' ELSE '0' END " +
                $"FROM company_addons WHERE company_code = {companyCode} AND addon_key = '{key.Trim().ToLowerInvariant().Replace("'", "''")}'", 2);
            bool started = qOk && rows != null && rows.Count > 0
                && (rows[0].TryGetValue("f1", out var st) ? st : "") == "Trial"
                && (rows[0].TryGetValue("f2", out var isNew) ? isNew : "") == "1";
            var (aOk, aRows, _) = await MasterDb.QueryAsync($"SELECT COALESCE(addons,'') FROM companies WHERE company_code = {companyCode}", 1);
            if (aOk && aRows != null && aRows.Count > 0 && aRows[0].TryGetValue("f1", out var arr))
            { int cc = companyCode; var resolved = await ResolveActiveAsync(companyCode, arr); SetFromServer(cc, resolved); }
            return (true, started, "");
        }

        /// <summary>
        /// بوابة "طلب إضافة" مركزية تختصر تكرار (if ... return) في كل شاشة:
        /// true ⇒ الإضافة مفعّلة (الاستدعاء يُكمل)؛ false ⇒ رسالة توضيحية + العودة فوراً.
        /// language: 0 = عربي، أخرى = إنجليزي.
        /// </summary>
        public static bool RequireAddon(string key, int language)
        {
            if (IsActive(key)) return true;
            Work_Hub.Tools.msgs.Show(language == 0
                ? "🔒 هذه الشاشة ضمن إضافة «المبيعات والتوزيع» وهي غير مفعّلة لشركتك.\nللتفعيل: الإعدادات ← بيانات الشركة ← الإضافات، أو تواصل مع سيدار تري سوفت."
                : "🔒 This screen belongs to the \"Sales & Distribution\" add-on, which is not active for your company.\nActivate it from Settings → Company Profile → Add-ons, or contact Cedar Tree Soft.");
            return false;
        }

        private static string Protect(string text)
        {
            var bytes = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(text + SALT));
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)) + "|" + Convert.ToHexString(bytes)[..16];
        }

        private static string Unprotect(string stored)
        {
            try
            {
                var p = stored.Split('|');
                if (p.Length != 2) return "";
                var text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(p[0]));
                var check = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(text + SALT)))[..16];
                return check == p[1] ? text : "";
            }
            catch { return ""; }
        }
    }
}

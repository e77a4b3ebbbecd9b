using System;
using System.Globalization;
using Work_Hub.Data;

namespace Work_Hub.Services;

/// <summary>
/// نسخة احتياطية من معلومات الترخيص في السجل (HKCU) وساعة «آخر توقيت للخادم».
/// <para>
/// المشكلة: صفوف الترخيص في قاعدة العمل لا تُحدَّث إلا عبر
/// <c>verifyLicense</c> عند نجاح الاتصال. وإذا بقيت صلاحيتها منتهية
/// يتوقف العمل حتى يتوفّر الاتصال.
/// </para>
/// <para>
/// الحل: عند كل فحص ناجح يُحفظ الإطار في السجل
/// مع ختم الوقت في الخادم. فإذا تعذّر الاتصال يُستخدم الإطار مع اعتماد
/// آخر توقيت للخادم إن كان أحدث من ساعة هذا الجهاز — فيمنع عبث الساعة المحلية للرجوع إلى الوراء.
/// </para>
/// </summary>
public static class LicenseCache
{
    /// <summary>
    /// The key lives under HKCU, so each Windows user keeps a separate snapshot. Renaming the key
    /// or value makes existing snapshots unreadable.
    /// </summary>
    private const string REG_KEY = @"SOFTWARE\Northwind Labs\Work_Hub_HR.13";
    private const string REG_VAL = "AppProfileData";
    /// <summary>
    /// Changing the salt invalidates every stored snapshot, because the fingerprint check in
    /// Unprotect will fail.
    /// </summary>
    private const string SALT = "CHANGE_ME_LICENSE_SALT";
    private const string DFMT = "yyyy-MM-dd";
    public const int DefaultGraceDays = 2;

    // ───────── ترميز بسيط مع بصمة (Base64 + «|» + بادئة SHA256) ─────────
    private static string Protect(string text)
    {
        var utf = System.Text.Encoding.UTF8;
        string b64 = Convert.ToBase64String(utf.GetBytes(text));
        byte[] hash = System.Security.Cryptography.SHA256.HashData(utf.GetBytes(text + SALT));
        // Only the first 16 hex characters of the hash are kept. Unprotect must compare the same
        // prefix length.
        return b64 + "|" + Convert.ToHexString(hash)[..16];
    }

    private static string Unprotect(string stored)
    {
        try
        {
            string[] parts = stored.Split('|');
            // Base64 never contains "|", so a valid value splits into exactly two parts.
            if (parts.Length != 2) return "";
            string plain = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));
            byte[] hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(plain + SALT));
            // Both sides use Convert.ToHexString, so letter case matches.
            return Convert.ToHexString(hash)[..16] == parts[1] ? plain : "";
        }
        catch { return ""; }
    }

    public static void Write(int companyCode, string plan, DateTime subscriptionEnd,
                             int graceDays, DateTime serverToday, bool annualOnly = false)
    {
        try
        {
            // Fields are joined with ";". The plan has ";" stripped so field positions stay fixed,
            // and this order must match the indices used in Read.
            string payload = string.Join(";",
                companyCode.ToString(CultureInfo.InvariantCulture),
                (plan ?? "Free").Replace(";", ""),
                subscriptionEnd.ToString(DFMT, CultureInfo.InvariantCulture),
                graceDays.ToString(CultureInfo.InvariantCulture),
                serverToday.ToString(DFMT, CultureInfo.InvariantCulture),
                annualOnly ? "1" : "0"); // 6: تجارب التقويم
            using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(REG_KEY);
            key!.SetValue(REG_VAL, Protect(payload));
        }
        catch { /* فشل التخزين لا يوقف البرنامج */ }
    }

    /// <summary>يقرأ آخر إطار مُخزَّن؛ يرجع <c>Valid=false</c> عند العبث أو عدم التطابق.</summary>
    public static Snapshot Read(int expectedCompanyCode)
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(REG_KEY);
            string? stored = key?.GetValue(REG_VAL)?.ToString();
            // A missing key or value returns default, whose Valid is false.
            if (string.IsNullOrEmpty(stored)) return default;

            string plain = Unprotect(stored);
            if (plain == "") return default;

            // 5 حقول، أو 6 بعد إضافة تجارب التقويم.
            string[] f = plain.Split(';');
            // Older 5-field snapshots stay readable; any other count is rejected.
            if (f.Length is not (5 or 6)) return default;

            if (!int.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int cc) ||
                cc != expectedCompanyCode) return default;

            if (!DateTime.TryParseExact(f[2], DFMT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime subEnd))
                return default;

            // An unreadable grace value falls back to DefaultGraceDays (2) instead of rejecting
            // the snapshot.
            if (!int.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out int grace))
                grace = DefaultGraceDays;

            // A failed parse leaves lastServer at DateTime.MinValue, so EffectiveToday then uses
            // the local clock.
            DateTime.TryParseExact(f[4], DFMT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastServer);

            bool annual = f.Length >= 6 && f[5].Trim() == "1";
            return new Snapshot(true, cc, f[1], subEnd, grace, lastServer, annual);
        }
        catch { return default; }
    }

    /// <summary>
    /// أفضل تقدير للتاريخ الحالي حين تعذر الاتصال: لا يقل عن آخر توقيت
    /// موثّق من الخادم. هذا يمنع الرجوع بالساعة المحلية لإطالة التجربة.
    /// </summary>
    public static DateTime EffectiveToday(in Snapshot s)
        => s.LastServerDate > DateTime.Today ? s.LastServerDate.Date : DateTime.Today;

    /// <summary>
    /// <paramref name="AnnualOnly"/>: تجربة «التقويم فقط». أُضيفت آخر الحقول عمداً كي لا تنكسر الإطارات
    /// المخزَّنة في سجلات المستخدمين القائمين (فالقراءة تتسامح مع غياب آخر حقل).
    /// </summary>
    public readonly record struct Snapshot(
        bool Valid,
        int CompanyCode,
        string Plan,
        DateTime SubscriptionEnd,
        int GraceDays,
        DateTime LastServerDate,
        bool AnnualOnly = false);
}

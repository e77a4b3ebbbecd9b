namespace Work_Hub.Helpers;

using System;

public static class ActivationCodeHelper
{
    public const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";   // 32 رمز — بلا 0/1/O/I

    private const int PREFIX_LEN = 3; // مطابقة أول 3 من CompanyPrefix()
    private const int BODY_LEN   = 8; // طول الكود بعد WH- (البادئة + العشوائي)

    // بادئة الشركة لكود التفعيل (3 أحرف) — ثابتة لا تحتاج إنترنت.
    // الـ prefix = رقم الشركة بترميز base32 من نفس أبجدية التفعيل؛ خارج النطاق 1..32767 تكون فارغة.
    // ⇐ الدعم الفني يعرف companyId من أول 3 أحرف.
    public static string CompanyPrefix(int companyId)
    {
        if (companyId <= 0 || companyId >= 32768) return "";
        var chars = new char[PREFIX_LEN];
        int n = companyId;
        for (int i = PREFIX_LEN - 1; i >= 0; i--)
        {
            chars[i] = Alphabet[n % Alphabet.Length];
            n /= Alphabet.Length;
        }
        return new string(chars);
    }

    /// <summary>
    /// يولد كود تفعيل: بادئة الشركة + عشوائي من نفس الأبجدية (نفس باقي الأكواد، بلا 0/1/O/I).
    /// isUsed يتحقق من التصادم مع الأكواد المستخدمة.
    /// </summary>
    public static string New(Func<string, bool> isUsed = null)
    {
        string prefix = CompanyPrefix(App.CompanyId);
        int bodyLen = BODY_LEN - prefix.Length;
        for (int guard = 0; guard < 30; guard++)
        {
            var sb = new System.Text.StringBuilder(bodyLen);
            for (int i = 0; i < bodyLen; i++)
                sb.Append(Alphabet[System.Security.Cryptography.RandomNumberGenerator.GetInt32(Alphabet.Length)]);
            string code = "WH-" + prefix + sb;
            if (isUsed == null || !isUsed(code)) return code;
        }
        throw new Exception("تعذّر توليد كود تفعيل فريد");
    }
}

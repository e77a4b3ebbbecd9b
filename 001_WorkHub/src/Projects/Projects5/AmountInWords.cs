/*
 * Turns decimal money amounts into written phrases in Arabic and English for a given currency, and
 * also gives a plain numeric format. Callers first get a CurrencyNames from NamesFor, then pass
 * the amount, the number of decimals and those names to Arabic or English. Both call Split to
 * break the amount into whole units and a sub-unit count. They spell each part with ArabicNumber
 * or EnglishNumber, which work in three-digit groups, and wrap the result in fixed lead and
 * closing words. The only shared state is read-only lookup tables.
 */
using System;
using System.Collections.Generic;

namespace Work_Hub.Projects.Projects5;

/// <summary>Number-to-words helper for money amounts in Arabic and English.</summary>
public static class AmountInWords
{
    /// <summary>
    /// Main and sub-unit names of one currency in each language. An empty sub name makes Arabic and
    /// English leave out the sub-unit word after the fraction.
    /// </summary>
    public class CurrencyNames
    {
        public string MainAr = "";
        public string SubAr = "";
        public string MainEn = "";
        public string SubEn = "";
    }

    /// <summary>
    /// Keyed by currency code and compared without regard to case, so "usd" finds the same entry as
    /// "USD".
    /// </summary>
    private static readonly Dictionary<string, CurrencyNames> Known =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["QAR"] = new() { MainAr = "ريال قطري", SubAr = "درهم", MainEn = "Qatari Riyals", SubEn = "Dirhams" },
            ["SAR"] = new() { MainAr = "ريال سعودي", SubAr = "هللة", MainEn = "Saudi Riyals", SubEn = "Halalas" },
            ["AED"] = new() { MainAr = "درهم إماراتي", SubAr = "فلس", MainEn = "UAE Dirhams", SubEn = "Fils" },
            ["KWD"] = new() { MainAr = "دينار كويتي", SubAr = "فلس", MainEn = "Kuwaiti Dinars", SubEn = "Fils" },
            ["BHD"] = new() { MainAr = "دينار بحريني", SubAr = "فلس", MainEn = "Bahraini Dinars", SubEn = "Fils" },
            ["OMR"] = new() { MainAr = "ريال عماني", SubAr = "بيسة", MainEn = "Omani Rials", SubEn = "Baisa" },
            ["EGP"] = new() { MainAr = "جنيه مصري", SubAr = "قرش", MainEn = "Egyptian Pounds", SubEn = "Piastres" },
            ["JOD"] = new() { MainAr = "دينار أردني", SubAr = "فلس", MainEn = "Jordanian Dinars", SubEn = "Fils" },
            ["USD"] = new() { MainAr = "دولار أمريكي", SubAr = "سنت", MainEn = "US Dollars", SubEn = "Cents" },
            ["EUR"] = new() { MainAr = "يورو", SubAr = "سنت", MainEn = "Euros", SubEn = "Cents" },
            ["GBP"] = new() { MainAr = "جنيه إسترليني", SubAr = "بنس", MainEn = "Pounds Sterling", SubEn = "Pence" },
            ["INR"] = new() { MainAr = "روبية هندية", SubAr = "بيسة", MainEn = "Indian Rupees", SubEn = "Paise" },
        };

    /// <summary>
    /// Trims the code before lookup. A known code returns the shared table instance itself, so
    /// callers must not change its fields. Otherwise the main names come from the trimmed
    /// fallbacks, or from the code as given (empty when null) when a fallback is blank, and the
    /// sub-unit names are empty.
    /// </summary>
    public static CurrencyNames NamesFor(string code, string fallbackAr, string fallbackEn)
    {
        if (Known.TryGetValue((code ?? "").Trim(), out var n))
            return n;
        return new CurrencyNames
        {
            MainAr = fallbackAr?.Trim() is { Length: > 0 } ? fallbackAr.Trim() : (code ?? ""),
            SubAr = "",
            MainEn = fallbackEn?.Trim() is { Length: > 0 } ? fallbackEn.Trim() : (code ?? ""),
            SubEn = ""
        };
    }

    /// <summary>
    /// Returns the absolute amount as whole units plus a count of sub-units at the clamped
    /// precision, so the sign is dropped. Example: 12.345 with 2 decimals rounds to 12.35 and gives
    /// (12, 35); 7.5 with 3 decimals gives (7, 500).
    /// </summary>
    private static (long whole, long frac) Split(decimal amount, int decimals)
    {
        if (decimals < 0) decimals = 0;
        if (decimals > 3) decimals = 3;
        amount = Math.Round(Math.Abs(amount), decimals, MidpointRounding.AwayFromZero);
        long whole = (long)Math.Truncate(amount);
        long scale = (long)Math.Pow(10, decimals);
        long frac = decimals == 0
            ? 0
            : (long)Math.Round((amount - whole) * scale, 0, MidpointRounding.AwayFromZero);
        if (frac >= scale && scale > 0)
        { whole++; frac -= scale; }
        return (whole, frac);
    }

    // ── Arabic ──

    private static readonly string[] ArOnes =
    {
        "", "واحد", "اثنان", "ثلاثة", "أربعة", "خمسة", "ستة", "سبعة", "ثمانية", "تسعة", "عشرة",
        "أحد عشر", "اثنا عشر", "ثلاثة عشر", "أربعة عشر", "خمسة عشر", "ستة عشر", "سبعة عشر", "ثمانية عشر", "تسعة عشر"
    };
    private static readonly string[] ArTens = { "", "", "عشرون", "ثلاثون", "أربعون", "خمسون", "ستون", "سبعون", "ثمانون", "تسعون" };
    private static readonly string[] ArHundreds =
    {
        "", "مائة", "مائتان", "ثلاثمائة", "أربعمائة", "خمسمائة", "ستمائة", "سبعمائة", "ثمانمائة", "تسعمائة"
    };
    /// <summary>
    /// For each scale group: the word used alone for exactly one, the dual used alone for exactly
    /// two, the plural used after counts 3 to 10, and the form used after 11 and up. Index 0 is the
    /// units group and has no word.
    /// </summary>
    private static readonly (string one, string two, string few, string many)[] ArScales =
    {
        ("", "", "", ""),
        ("ألف", "ألفان", "آلاف", "ألف"),
        ("مليون", "مليونان", "ملايين", "مليون"),
        ("مليار", "ملياران", "مليارات", "مليار"),
    };

    /// <summary>
    /// Spells 0 to 999 with hundreds first, then units before tens, joined by the Arabic
    /// conjunction. Example: 345 gives the hundreds word for 3, then five and forty. Zero yields an
    /// empty string, which is why callers skip zero groups.
    /// </summary>
    private static string ArBelowThousand(int n)
    {
        var parts = new List<string>();
        int h = n / 100, t = n % 100;
        if (h > 0) parts.Add(ArHundreds[h]);
        if (t > 0)
        {
            if (t < 20) parts.Add(ArOnes[t]);
            else { int u = t % 10, tens = t / 10; parts.Add(u > 0 ? ArOnes[u] + " و" + ArTens[tens] : ArTens[tens]); }
        }
        return string.Join(" و", parts);
    }

    public static string ArabicNumber(long n)
    {
        if (n == 0) return "صفر";
        var segs = new List<int>();
        // Splits the number into three-digit groups, least significant first; the loop below walks
        // them from the highest group down.
        while (n > 0) { segs.Add((int)(n % 1000)); n /= 1000; }
        var parts = new List<string>();
        for (int i = segs.Count - 1; i >= 0; i--)
        {
            int s = segs[i];
            if (s == 0) continue;
            if (i == 0) { parts.Add(ArBelowThousand(s)); continue; }
            if (i >= ArScales.Length) { parts.Add(ArBelowThousand(s)); continue; }
            var (one, two, few, many) = ArScales[i];
            // Example: 2,005,000 has groups [0, 5, 2]. The millions group 2 becomes the dual word
            // alone, the thousands group 5 becomes five plus the plural, and the zero units group
            // is skipped.
            if (s == 1) parts.Add(one);
            else if (s == 2) parts.Add(two);
            else if (s >= 3 && s <= 10) parts.Add(ArBelowThousand(s) + " " + few);
            else parts.Add(ArBelowThousand(s) + " " + many);
        }
        return string.Join(" و", parts);
    }

    /// <summary>
    /// Builds the lead word, then the whole number and main currency name, then the sub-unit count
    /// only when it is non-zero, then the closing words. A zero amount still reads as zero of the
    /// main unit.
    /// </summary>
    public static string Arabic(decimal amount, int decimals, CurrencyNames c)
    {
        var (whole, frac) = Split(amount, decimals);
        var sb = new System.Text.StringBuilder("فقط ");
        sb.Append(ArabicNumber(whole)).Append(' ').Append(c.MainAr);
        if (frac > 0)
        {
            sb.Append(" و").Append(ArabicNumber(frac));
            if (!string.IsNullOrEmpty(c.SubAr)) sb.Append(' ').Append(c.SubAr);
        }
        sb.Append(" لا غير");
        return sb.ToString();
    }

    // ── English ──

    private static readonly string[] EnOnes =
    {
        "", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven",
        "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen"
    };
    private static readonly string[] EnTens = { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };
    private static readonly string[] EnScales = { "", "Thousand", "Million", "Billion" };

    /// <summary>
    /// Spells 0 to 999 as "X Hundred" followed by the remainder, hyphenating compound tens such as
    /// Forty-Five. Zero gives an empty string.
    /// </summary>
    private static string EnBelowThousand(int n)
    {
        var parts = new List<string>();
        int h = n / 100, t = n % 100;
        if (h > 0) parts.Add(EnOnes[h] + " Hundred");
        if (t > 0)
        {
            if (t < 20) parts.Add(EnOnes[t]);
            else parts.Add((t % 10) > 0 ? EnTens[t / 10] + "-" + EnOnes[t % 10] : EnTens[t / 10]);
        }
        return string.Join(" ", parts);
    }

    /// <summary>
    /// Groups digits in threes like ArabicNumber and appends the scale word to each non-zero group.
    /// Example: 1250 has groups [250, 1] and becomes One Thousand Two Hundred Fifty.
    /// </summary>
    public static string EnglishNumber(long n)
    {
        if (n == 0) return "Zero";
        var segs = new List<int>();
        while (n > 0) { segs.Add((int)(n % 1000)); n /= 1000; }
        var parts = new List<string>();
        for (int i = segs.Count - 1; i >= 0; i--)
        {
            int s = segs[i];
            if (s == 0) continue;
            string scale = i < EnScales.Length ? EnScales[i] : "";
            parts.Add(scale.Length > 0 ? EnBelowThousand(s) + " " + scale : EnBelowThousand(s));
        }
        return string.Join(" ", parts);
    }

    /// <summary>
    /// Example with US Dollars and 2 decimals: 1250.5 splits into (1250, 50) and becomes One
    /// Thousand Two Hundred Fifty US Dollars and Fifty Cents Only.
    /// </summary>
    public static string English(decimal amount, int decimals, CurrencyNames c)
    {
        var (whole, frac) = Split(amount, decimals);
        var sb = new System.Text.StringBuilder();
        sb.Append(EnglishNumber(whole)).Append(' ').Append(c.MainEn);
        if (frac > 0)
        {
            sb.Append(" and ").Append(EnglishNumber(frac));
            if (!string.IsNullOrEmpty(c.SubEn)) sb.Append(' ').Append(c.SubEn);
        }
        sb.Append(" Only");
        return sb.ToString();
    }

    /// <summary>
    /// Clamps decimals to 0 to 3 like Split and uses the invariant culture, so 1234.5 with 2
    /// decimals is 1,234.50 on any machine. Unlike Split, it keeps the sign.
    /// </summary>
    public static string Format(decimal amount, int decimals)
    {
        return amount.ToString("N" + Math.Max(0, Math.Min(3, decimals)).ToString(), System.Globalization.CultureInfo.InvariantCulture);
    }
}

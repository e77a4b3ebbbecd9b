using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>
/// Single source of truth for WorkHub's multi-currency network.
///
/// QAR is the master currency (rate = 1 by convention); every other row carries its rate relative
/// to QAR. Rows are read from the server table currency_rates, with columns read positionally.
/// </summary>
public static class CurrencyService
{
    /// <summary>
    /// Rate is relative to QAR, so QA holds 1.0. Decimals is the digit count per currency, e.g. 3
    /// for KWD.
    /// </summary>
    public record Cur(string Country, string Iso, string Symbol, double Rate, string Flag, int Decimals);

    /// <summary>Offline / first-run fallback.</summary>
    private static readonly Dictionary<string, Cur> _fallback = new()
    {
        ["QA"] = new Cur("QA", "QAR", "ر.ق",    1.0,   "🇶🇦", 0),
        ["AE"] = new Cur("AE", "AED", "د.إ",    1.001, "🇦🇪", 0),
        ["SA"] = new Cur("SA", "SAR", "ر.س",    1.0,   "🇸🇦", 0),
        ["KW"] = new Cur("KW", "KWD", "د.ك",    0.083, "🇰🇼", 3),
        ["BH"] = new Cur("BH", "BHD", "د.ب",    0.103, "🇧🇭", 3),
        ["OM"] = new Cur("OM", "OMR", "ر.ع",    0.1,   "🇴🇲", 3),
        ["EG"] = new Cur("EG", "EGP", "ج.م",   13.0,   "🇪🇬", 0),
    };

    /// <summary>Never empty: starts at the compiled-in fallback, upgraded by LoadAsync.</summary>
    private static Dictionary<string, Cur> _cache = new(_fallback);

    /// <summary>Compound init + load.</summary>
    public static async Task EnsureAndLoadAsync()
    {
        await EnsureServerAsync();
        await LoadAsync();
    }

    /// <summary>
    /// DDL + seed the currency_rates table on the server (idempotent, ON CONFLICT DO NOTHING).
    /// </summary>
    private static async Task EnsureServerAsync()
    {
        try
        {
            await ServerSyncHelper.ExecuteOnServerAsync(
                "CREATE TABLE IF NOT EXISTS currency_rates (" +
                "country_code VARCHAR(2) PRIMARY KEY, " +
                "currency_code VARCHAR(8), " +
                "symbol VARCHAR(12), " +
                "rate NUMERIC(12,4) DEFAULT 1, " +
                "flag VARCHAR(12), " +
                "decimals INTEGER DEFAULT 0)");
            // ON CONFLICT DO NOTHING keeps rows already on the server, so edited rates survive
            // restarts. Any error is swallowed and the cache stays on the fallback.
            await ServerSyncHelper.ExecuteOnServerAsync(
                "INSERT INTO currency_rates " +
                "(country_code, currency_code, symbol, rate, flag, decimals) VALUES " +
                "('QA','QAR','ر.ق',1.0,'🇶🇦',0)," +
                "('AE','AED','د.إ',1.001,'🇦🇪',0)," +
                "('SA','SAR','ر.س',1.0,'🇸🇦',0)," +
                "('KW','KWD','د.ك',0.083,'🇰🇼',3)," +
                "('BH','BHD','د.ب',0.103,'🇧🇭',3)," +
                "('OM','OMR','ر.ع',0.1,'🇴🇲',3)," +
                "('EG','EGP','ج.م',13.0,'🇪🇬',0) ON CONFLICT (country_code) DO NOTHING");
        }
        catch { }
    }

    /// <summary>
    /// Refresh the in-memory cache from the server table. Reads positionally. Failure is non-fatal:
    /// the cached values stay in place.
    /// </summary>
    public static async Task LoadAsync()
    {
        try
        {
            (bool success, List<Dictionary<string, string>> data, string error) r = await ServerSyncHelper.QueryFromServerAsync(
                "SELECT country_code, currency_code, symbol, rate, " +
                "COALESCE(flag,''), COALESCE(decimals,0) FROM currency_rates", 6);
            // A failed or empty query keeps the current cache, so _cache never goes empty.
            if (!r.success || r.data == null || r.data.Count == 0) return;

            // The rows are collected aside and swapped in by one assignment, so a lookup never
            // sees a half-built cache.
            var dict = new Dictionary<string, Cur>();
            foreach (var row in r.data)
            {
                // Fields come back keyed f1..f6 by position and must follow the SELECT column
                // order.
                string country = (row.TryGetValue("f1", out var c) ? c : "").Trim().ToUpperInvariant();
                if (country.Length == 0) continue;
                string iso = row.TryGetValue("f2", out var i) ? i : "QAR";
                string symbol = row.TryGetValue("f3", out var s) ? s : "";
                // Invariant culture parses "0.083" the same under any locale. An unreadable rate
                // becomes 1.
                double rate = double.TryParse(row.TryGetValue("f4", out var ra) ? ra : "1",
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var rr) ? rr : 1;
                string flag = row.TryGetValue("f5", out var f) ? f : "";
                int decimals = int.TryParse(row.TryGetValue("f6", out var d) ? d : "0", out var dd) ? dd : 0;
                dict[country] = new Cur(country, iso, symbol, rate, flag, decimals);
            }
            // The whole set is replaced, so a country absent on the server then resolves through
            // _fallback.
            if (dict.Count > 0) _cache = dict;
        }
        catch { }
    }

    /// <summary>Lookup by country code (SA, AE, KW, EG, ...). Tries the cache, then the fallback,
    /// and only then returns QAR.</summary>
    public static Cur ForCountry(string countryCode)
    {
        string k = (countryCode ?? "").Trim().ToUpperInvariant();
        if (_cache.TryGetValue(k, out var c)) return c;
        if (_fallback.TryGetValue(k, out var f)) return f;
        return _cache.TryGetValue("QA", out var qa) ? qa : new Cur("QA", "QAR", "ر.ق", 1.0, "🇶🇦", 0);
    }

    /// <summary>Lookup by ISO currency code (QAR, SAR, EGP, ...).</summary>
    public static Cur ForCurrency(string iso)
    {
        string i = (iso ?? "").Trim().ToUpperInvariant();
        // The cache is scanned before the fallback. If two entries share an ISO code, the first
        // one enumerated wins, and an unknown code ends at QAR.
        foreach (var c in _cache.Values)
            if (c.Iso.ToUpperInvariant() == i) return c;
        foreach (var c in _fallback.Values)
            if (c.Iso.ToUpperInvariant() == i) return c;
        return ForCountry("QA");
    }
}

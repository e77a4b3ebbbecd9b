/*
 * Computes end-of-service gratuity amounts and annual leave accruals for several country codes,
 * driven by rules per country and per worker category. Rules come from a static cache loaded from
 * the country_law_rules table and reloaded on the first lookup after a five-minute expiry. When no
 * cached row matches, a built-in rule for the country is used. Calculate tries the rule-driven
 * path first and switches to fixed per-country formulas if that path throws. The leave helpers
 * split a service period at the tier changeover and price leave days from company setting flags.
 */
using System.Data;

using Work_Hub.Data;

namespace Work_Hub.Services;

/// <summary>
/// End of Service calculator — hardcoded country rules (fallback).
/// Rules are also stored in [country_law_rules] table for admin editing.
/// </summary>
public static class EOSCalculator
{
    // Settlement calculation settings (GridColumnLayout — per employee page)
    public const string NoLeaveDuesUnderYearKey      = "eos_no_leave_dues_under_year";
    /// <summary>
    /// Each key is read by the matching bool property further down through
    /// GridColumnLayout.GetCompany, and only a stored value of exactly "1" turns that setting on.
    /// </summary>
    public const string LastReturnFromHistoryKey     = "leave_settle_llr_from_history";
    public const string PayRequestedLeaveDaysOnlyKey = "leave_settle_pay_requested_only";
    public const string LeaveDailyRate365Key         = "leave_settle_daily_rate_365";

    /// <summary>
    /// Input for Calculate: ServiceYears is fractional, and BasicSalary is treated as 30 days' pay,
    /// since every formula scales it by days / 30 or by whole months.
    /// </summary>
    public class EOSInput
    {
        public decimal BasicSalary        { get; set; }
        public double  ServiceYears       { get; set; }
        public string  Country            { get; set; } = "QA";
        public string  WorkerCategory     { get; set; } = "Default";
        public string  TerminationType    { get; set; } = "";
        public bool    IsGrossMisconduct  { get; set; }
        /// <summary>
        /// A positive value replaces the rule's tier days in CalculateGeneric, while zero or a
        /// negative value is ignored; the hardcoded country formulas never read it.
        /// </summary>
        public double? EosDaysPerYearOverride { get; set; } // Custom EOS days per year from system settings
    }

    /// <summary>
    /// Eligibility is set to "Eligible", "NotEligible" or "Review" by the code below, and Amount is
    /// 0 for both non-eligible outcomes.
    /// </summary>
    public class EOSResult
    {
        public decimal Amount      { get; set; }
        public string  Eligibility { get; set; } = "Eligible";
        public string  Note        { get; set; } = "";
        public string  LawReference{ get; set; } = "";
    }

    // ═══════════════════════════════════════════════════════
    // DYNAMIC CALCULATION — loads rules from DB
    // ═══════════════════════════════════════════════════════
    public static EOSResult Calculate(EOSInput input)
    {
        // Misconduct returns before any rule lookup, so no database read happens for it, and the
        // reference comes from the fixed GetMisconductRef table.
        if (input.IsGrossMisconduct)
            return new EOSResult {
                Amount = 0, Eligibility = "NotEligible",
                Note = "Gross misconduct — no gratuity",
                LawReference = GetMisconductRef(input.Country)
            };

        // A blank category uses the settable DefaultWorkerCategory, which GetRule then matches
        // case-sensitively against cache keys.
        var cat = !string.IsNullOrWhiteSpace(input.WorkerCategory) ? input.WorkerCategory : DefaultWorkerCategory;

        // Any exception from GetRule or CalculateGeneric, for example a decimal overflow when
        // converting a huge double, drops to the hardcoded switch. A country missing from the
        // table does not reach that switch, because GetRule returns a built-in default instead.
        try
        {
            var rule = GetRule(input.Country, cat);

            // The method names are compared exactly and case-sensitively; a match returns Amount 0
            // with Eligibility "Review" rather than computing anything.
            if (rule.EosCalcMethod == "Manual" || rule.EosCalcMethod == "SpecialFormula")
                return new EOSResult {
                    Amount = 0, Eligibility = "Review",
                    Note = $"Manual calculation required for {rule.WorkerCategory}",
                    LawReference = rule.LawReference
                };

            return CalculateGeneric(input, rule);
        }
        catch { /* fallback to hardcoded */ }

        // Hardcoded fallback
        return (input.Country ?? "QA").ToUpperInvariant() switch
        {
            "QA" => CalculateQatar(input),
            "AE" => CalculateUAE(input),
            "SA" => CalculateSaudi(input),
            "KW" => CalculateKuwait(input),
            "OM" => CalculateOman(input),
            "BH" => CalculateBahrain(input),
            "EG" => CalculateEgypt(input),
            _    => CalculateQatar(input),
        };
    }

    // ═══════════════════════════════════════════════════════
    // GENERIC — rule-driven calculation
    // ═══════════════════════════════════════════════════════
    private static EOSResult CalculateGeneric(EOSInput input, CountryLawRule rule)
    {
        // The minimum-service check uses strict less-than, so with EosMinYears 1 a service of 0.9
        // years is NotEligible and exactly 1.0 qualifies.
        double years = input.ServiceYears;

        if (years < rule.EosMinYears)
            return NotEligible($"{rule.LawReference} — minimum {rule.EosMinYears} year(s) of service", rule.LawReference);

        decimal baseAmount;

        // Override: Use custom EOS days per year from system settings if provided
        if (input.EosDaysPerYearOverride.HasValue && input.EosDaysPerYearOverride.Value > 0)
        {
            // Example with the override: salary 9000, 3 years and 30 days per year give 9000 × 3 ×
            // 30 / 30 = 27000, with no tier split.
            baseAmount = input.BasicSalary * (decimal)(years * input.EosDaysPerYearOverride.Value / 30.0);
        }
        else if (years <= rule.EosTierChangeYears)
            baseAmount = input.BasicSalary * (decimal)(years * rule.EosTier1Days / 30.0);
        else
        {
            // At exactly EosTierChangeYears the single-tier branch above applies (<=). Example
            // with 9000, 7 years, change 5 and tiers 21/30: 9000 × 5 × 21 / 30 = 31500 plus 9000 ×
            // 2 × 30 / 30 = 18000, giving 49500.
            double t1 = rule.EosTierChangeYears;
            double t2 = years - t1;
            baseAmount = input.BasicSalary * (decimal)(t1 * rule.EosTier1Days / 30.0)
                       + input.BasicSalary * (decimal)(t2 * rule.EosTier2Days / 30.0);
        }

        // Resignation reduction (Saudi)
        bool isResign = (input.TerminationType ?? "").Equals("Resignation", StringComparison.OrdinalIgnoreCase);
        // The note collects the resignation text and the cap text, joined by " | " when both
        // apply.
        var note = "";
        // Resignation handling is skipped entirely when ResignMinYears is 0, so rules without it
        // pay resignations in full.
        if (isResign && rule.ResignMinYears > 0)
        {
            if (years < rule.ResignMinYears)
                return NotEligible($"{rule.LawReference} — resignation requires {rule.ResignMinYears} years", rule.LawReference);

            // The bands use strict less-than: with the built-in SA values, 4 years gives 0.3333, 5
            // years gives 0.6667 and 10 years or more gives ResignTier3Mult.
            decimal mult = years < rule.ResignTier1Max ? rule.ResignTier1Mult
                        :  years < rule.ResignTier2Max ? rule.ResignTier2Mult
                        :  rule.ResignTier3Mult;
            baseAmount *= mult;
            // The multiplier is only recorded in the note when it reduces the amount.
            if (mult < 1.0m) note = $"Resignation multiplier: {mult:F4}";
        }

        // Max cap
        if (rule.EosMaxMonths.HasValue && rule.EosMaxMonths.Value > 0)
        {
            // The cap is applied after the resignation multiplier. For example, EosMaxMonths 18
            // and salary 9000 cap the amount at 162000; null or non-positive means no cap.
            decimal cap = input.BasicSalary * rule.EosMaxMonths.Value;
            if (baseAmount > cap) { baseAmount = cap; note += (note != "" ? " | " : "") + $"Capped at {rule.EosMaxMonths.Value} months"; }
        }

        // Math.Round on a decimal with no mode rounds half to even.
        return new EOSResult { Amount = Math.Round(baseAmount, 2), Eligibility = "Eligible", Note = note, LawReference = rule.LawReference };
    }

    // ═══════════════════════════════════════════════════════
    // HARDCODED CALCULATORS (fallback)
    // ═══════════════════════════════════════════════════════
    private static EOSResult CalculateQatar(EOSInput input)
    {
        // This fallback uses fixed tiers of 21 days for the first 5 years and 30 days after,
        // regardless of any table row.
        if (input.ServiceYears < 1)
            return NotEligible("Qatar Labor Law Art.54 — minimum 1 year", "Qatar Art.54");

        // Art.54: Tier1=21 days, Tier2=30 days, changeover=5 years
        decimal amount;
        double years = input.ServiceYears;
        // Example: 9000 for 7 years gives 9000 × (105 / 30) = 31500 plus 9000 × 2 = 18000, so
        // 49500; exactly 5 years stays in the first branch.
        if (years <= 5)
            amount = input.BasicSalary * (decimal)(years * 21 / 30.0);
        else
            amount = input.BasicSalary * (5 * 21 / 30.0m) + input.BasicSalary * (decimal)((years - 5) * 30 / 30.0);

        return new EOSResult { Amount = Math.Round(amount, 2), Eligibility = "Eligible", LawReference = "Qatar Labor Law Art.54" };
    }

    private static EOSResult CalculateUAE(EOSInput input)
    {
        if (input.ServiceYears < 1)
            return NotEligible("UAE Labor Law Art.51 — minimum 1 year", "UAE Art.51");

        // UAE Art.51: 21 days/year first 5 years, 30 days after (Law 33/2021)
        decimal amount;
        double years = input.ServiceYears;
        // The same two-tier shape as CalculateQatar: 21 days per year up to 5 years, then 30.
        if (years <= 5)
            amount = input.BasicSalary * (decimal)(years * 21 / 30.0);
        else
            amount = input.BasicSalary * (5 * 21 / 30.0m) + input.BasicSalary * (decimal)((years - 5) * 30 / 30.0);

        return new EOSResult { Amount = Math.Round(amount, 2), Eligibility = "Eligible", LawReference = "UAE Labor Law Art.51 (Law 33/2021)" };
    }

    private static EOSResult CalculateSaudi(EOSInput input)
    {
        double years = input.ServiceYears;
        // Resignation is tested before the one-year minimum, so a resignation under 2 years is
        // refused with the Art.85 text even when more than 1 year was served.
        if ((input.TerminationType ?? "").Equals("Resignation", StringComparison.OrdinalIgnoreCase))
        {
            if (years < 2) return NotEligible("Saudi Art.85 — resignation under 2 years", "Saudi Art.85");
            decimal baseResign = CalculateSaudiBase(input.BasicSalary, years);
            // Example: 7 years at 9000 gives a base of 22500 + 18000 = 40500, and the two-thirds
            // band pays 27000; 10 years or more pays the full base.
            decimal multiplier = years < 5 ? 0.3333333333333333333333333333m : years < 10 ? 0.6666666666666666666666666667m : 1.0m;
            // The note shows the multiplier with two decimals, e.g. "0.33" or "0.67".
            return new EOSResult { Amount = Math.Round(baseResign * multiplier, 2), Eligibility = "Eligible", Note = $"Resignation multiplier: {multiplier:F2}", LawReference = "Saudi Labor Law Art.85" };
        }
        if (years < 1) return NotEligible("Saudi Art.84 — minimum 1 year", "Saudi Art.84");
        return new EOSResult { Amount = Math.Round(CalculateSaudiBase(input.BasicSalary, years), 2), Eligibility = "Eligible", LawReference = "Saudi Labor Law Art.84" };
    }

    /// <summary>
    /// Half a month per year up to 5 years, then a full month for each further year; 5 years gives
    /// exactly 2.5 × salary.
    /// </summary>
    private static decimal CalculateSaudiBase(decimal salary, double years)
    {
        if (years <= 5) return salary * (decimal)(years * 0.5);
        return salary * 2.5m + salary * (decimal)(years - 5);
    }

    private static EOSResult CalculateKuwait(EOSInput input)
    {
        double years = input.ServiceYears;
        if (years < 1) return NotEligible("Kuwait Art.51 — minimum 1 year", "Kuwait Art.51");
        decimal amount;
        if (years <= 5) amount = input.BasicSalary * (decimal)(years * 0.5);
        else amount = input.BasicSalary * 2.5m + input.BasicSalary * (decimal)(years - 5);
        // Unlike CalculateGeneric, the 18-month cap is applied before the resignation multiplier
        // here.
        decimal cap = input.BasicSalary * 18;
        if (amount > cap) amount = cap;
        if ((input.TerminationType ?? "").Equals("Resignation", StringComparison.OrdinalIgnoreCase))
        {
            // Resignation bands: under 3 years gives 0, so the resignation is refused; 3 to 5
            // gives 0.5; 5 to 10 gives two-thirds; 10 or more gives 1. For example, 4 years at
            // 9000 is 18000 × 0.5 = 9000.
            decimal m = years < 3 ? 0.0m : years < 5 ? 0.5m : years < 10 ? 0.6666666666666666666666666667m : 1.0m;
            if (m == 0) return NotEligible("Kuwait — resignation under 3 years", "Kuwait Art.51");
            amount *= m;
        }
        // No note records the resignation multiplier in this branch.
        return new EOSResult { Amount = Math.Round(amount, 2), Eligibility = "Eligible", LawReference = "Kuwait Labor Law Art.51" };
    }

    private static EOSResult CalculateOman(EOSInput input)
    {
        if (input.ServiceYears < 1) return NotEligible("Oman Labor Law Art.39 — minimum 1 year", "Oman Art.39");
        // A flat one month per year with no tiers, e.g. 2.5 years at 9000 gives 22500.
        decimal amount = input.BasicSalary * (decimal)input.ServiceYears;
        return new EOSResult { Amount = Math.Round(amount, 2), Eligibility = "Eligible", LawReference = "Oman Labor Law Art.39" };
    }

    private static EOSResult CalculateBahrain(EOSInput input)
    {
        double years = input.ServiceYears;
        // The threshold is a quarter year, so 0.2 years is refused while 0.25 qualifies.
        if (years < 0.25) return NotEligible("Bahrain — under 3 months", "Bahrain Art.116");
        decimal amount;
        if (years <= 3) amount = input.BasicSalary * (decimal)(years * 0.5);
        else amount = input.BasicSalary * 1.5m + input.BasicSalary * (decimal)(years - 3);
        return new EOSResult { Amount = Math.Round(amount, 2), Eligibility = "Eligible", LawReference = "Bahrain Labor Law Art.116" };
    }

    private static EOSResult CalculateEgypt(EOSInput input)
    {
        double years = input.ServiceYears;
        if (years < 1) return NotEligible("Egypt Labor Law — minimum 1 year", "Egypt Law 12/2003");
        decimal amount;
        // The same half-month-then-full-month shape as Kuwait, without a cap or resignation
        // handling.
        if (years <= 5) amount = input.BasicSalary * (decimal)(years * 0.5);
        else amount = input.BasicSalary * 2.5m + input.BasicSalary * (decimal)(years - 5);
        return new EOSResult { Amount = Math.Round(amount, 2), Eligibility = "Eligible", LawReference = "Egypt Labor Law 12/2003" };
    }

    // ═══════════════════════════════════════════════════════
    // HELPERS
    // ═══════════════════════════════════════════════════════
    private static EOSResult NotEligible(string note, string reference)
    {
        // Shared result for every refusal, carrying Amount 0 and the caller's note and reference.
        return new EOSResult { Amount = 0, Eligibility = "NotEligible", Note = note, LawReference = reference };
    }

    /// <summary>
    /// A null code is treated as "QA", and an unknown code returns the plain text "Misconduct".
    /// </summary>
    private static string GetMisconductRef(string country) => (country ?? "QA").ToUpperInvariant() switch
    {
        "QA" => "Qatar Art.61", "AE" => "UAE Art.44", "SA" => "Saudi Art.80",
        "KW" => "Kuwait Art.41", "OM" => "Oman Art.40", "BH" => "Bahrain Art.107",
        "EG" => "Egypt Art.69", _ => "Misconduct",
    };

    // ═══════════════════════════════════════════════════════
    // COUNTRY INFO
    // ═══════════════════════════════════════════════════════
    public static string CountryName(string code, int language) => (code ?? "QA").ToUpperInvariant() switch
    {
        "QA" => language == 0 ? "قطر" : "Qatar",
        "AE" => language == 0 ? "الإمارات" : "UAE",
        "SA" => language == 0 ? "السعودية" : "Saudi Arabia",
        "KW" => language == 0 ? "الكويت" : "Kuwait",
        "OM" => language == 0 ? "عُمان" : "Oman",
        "BH" => language == 0 ? "البحرين" : "Bahrain",
        "EG" => language == 0 ? "مصر" : "Egypt",
        _    => language == 0 ? "قطر" : "Qatar",
    };

    // ═══════════════════════════════════════════════════════
    // LAW RULES — DB CACHE
    // ═══════════════════════════════════════════════════════
    public class CountryLawRule
    {
        /// <summary>
        /// These defaults apply to any new instance, including the rule returned for an unknown
        /// country. RefreshRulesCache passes its own defaults per column, which give 30 rather than
        /// 28 for LeaveTier2Days.
        /// </summary>
        public string CountryCode          { get; set; } = "QA";
        public string WorkerCategory       { get; set; } = "Default";
        public int    LeaveTier1Days       { get; set; } = 21;
        public int    LeaveTier2Days       { get; set; } = 28;
        /// <summary>
        /// Leave switches to LeaveTier2Days once service reaches this many years.
        /// </summary>
        public double LeaveTierChangeYears { get; set; } = 5.0;
        public double EosMinYears          { get; set; } = 1.0;
        public int    EosTier1Days         { get; set; } = 21;
        public int    EosTier2Days         { get; set; } = 30;
        /// <summary>
        /// EOS days switch to EosTier2Days for service beyond this many years.
        /// </summary>
        public double EosTierChangeYears   { get; set; } = 5.0;
        /// <summary>
        /// Calculate only checks for "Manual" and "SpecialFormula"; any other value takes the
        /// days-per-year path.
        /// </summary>
        public string EosCalcMethod        { get; set; } = "DaysPerYear"; // DaysPerYear, SpecialFormula, Manual
        /// <summary>
        /// Null or non-positive means no cap; otherwise the cap is this many months of basic
        /// salary.
        /// </summary>
        public decimal? EosMaxMonths       { get; set; }
        /// <summary>
        /// Zero disables all resignation handling in CalculateGeneric.
        /// </summary>
        public double ResignMinYears       { get; set; }
        /// <summary>
        /// Exclusive upper bound in years for ResignTier1Mult; ResignTier2Max plays the same role
        /// for ResignTier2Mult.
        /// </summary>
        public double ResignTier1Max       { get; set; } = 5.0;
        public decimal ResignTier1Mult     { get; set; } = 1.0m;
        public double ResignTier2Max       { get; set; } = 10.0;
        public decimal ResignTier2Mult     { get; set; } = 1.0m;
        public decimal ResignTier3Mult     { get; set; } = 1.0m;
        /// <summary>
        /// Returned as-is by GetExitPermitPolicyForEmployee.
        /// </summary>
        public string ExitPermitPolicy     { get; set; } = "None";
        public string LawReference         { get; set; } = "";
    }

    /// <summary>
    /// Keys are "COUNTRY|Category", with the country upper-cased and the category kept as stored.
    /// The dictionary's default comparer is case-sensitive, so "default" and "Default" are
    /// different keys.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, CountryLawRule> _rulesCache = new();
    // Cache auto-invalidates after 5 minutes — call InvalidateCache() after admin edits rules
    private static DateTime _cacheExpiry = DateTime.MinValue;

    public static CountryLawRule GetRule(string country, string workerCategory = "Default")
    {
        // A null country is treated as "QA" and then upper-cased to match the cache keys.
        country = (country ?? "QA").ToUpperInvariant();
        workerCategory = workerCategory ?? "Default";

        // Auto-expire cache every 5 minutes
        if (DateTime.Now > _cacheExpiry)
        {
            // RefreshRulesCache catches its own exceptions, so the expiry moves forward five
            // minutes even when the load fails, and no new load is tried until then.
            try { RefreshRulesCache(); _cacheExpiry = DateTime.Now.AddMinutes(5); }
            catch { /* keep stale cache */ }
        }

        // Lookup order: exact category, then the country's "Default" row, then the built-in rule.
        // For example, "SA|Domestic" with no row falls to "SA|Default" and then to
        // GetHardcodedDefault("SA").
        string key = $"{country}|{workerCategory}";
        if (_rulesCache.TryGetValue(key, out var rule)) return rule;
        string fallbackKey = $"{country}|Default";
        if (_rulesCache.TryGetValue(fallbackKey, out var fallback)) return fallback;
        return GetHardcodedDefault(country);
    }

    private static void RefreshRulesCache()
    {
        try
        {
            // All columns are read; any column the table lacks is tolerated through Col, which
            // yields DBNull so the column's default applies.
            var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM country_law_rules");
            // The clear happens only after the query returns, so a failed query leaves the
            // previous entries in place.
            _rulesCache.Clear();
            foreach (DataRow r in dt.Rows)
            {
                // Only cache active rules
                object isActiveVal = Col(r, "is_active");
                // A NULL value or a missing is_active column counts as active; only "0", "false"
                // or "no" (trimmed, any case) skip the row.
                if (isActiveVal != DBNull.Value)
                {
                    string active = isActiveVal.ToString()?.Trim().ToLowerInvariant() ?? "1";
                    if (active == "0" || active == "false" || active == "no") continue;
                }
                // Each Safe* call uses the shown default when the cell is DBNull or the column is
                // absent. A non-numeric value throws in Convert and ends the load in the catch
                // below.
                var rule = new CountryLawRule
                {
                    CountryCode          = (Col(r, "country_code")?.ToString() ?? "QA").ToUpperInvariant(),
                    WorkerCategory       = Col(r, "worker_category")?.ToString() ?? "Default",
                    LeaveTier1Days       = SafeInt(Col(r, "leave_tier1_days"), 21),
                    LeaveTier2Days       = SafeInt(Col(r, "leave_tier2_days"), 30),
                    LeaveTierChangeYears = SafeDouble(Col(r, "leave_tier_change_years"), 5),
                    EosMinYears          = SafeDouble(Col(r, "eos_min_years"), 1),
                    EosTier1Days         = SafeInt(Col(r, "eos_tier1_days"), 21),
                    EosTier2Days         = SafeInt(Col(r, "eos_tier2_days"), 30),
                    EosTierChangeYears   = SafeDouble(Col(r, "eos_tier_change_years"), 5),
                    EosCalcMethod        = Col(r, "eos_calc_method")?.ToString() ?? "DaysPerYear",
                    EosMaxMonths         = Col(r, "eos_max_months") != DBNull.Value ? Convert.ToDecimal(Col(r, "eos_max_months")) : null,
                    ResignMinYears       = SafeDouble(Col(r, "resign_min_years"), 0),
                    ResignTier1Max       = SafeDouble(Col(r, "resign_tier1_max"), 5),
                    ResignTier1Mult      = SafeDecimal(Col(r, "resign_tier1_mult"), 1.0m),
                    ResignTier2Max       = SafeDouble(Col(r, "resign_tier2_max"), 10),
                    ResignTier2Mult      = SafeDecimal(Col(r, "resign_tier2_mult"), 1.0m),
                    ResignTier3Mult      = SafeDecimal(Col(r, "resign_tier3_mult"), 1.0m),
                    ExitPermitPolicy     = Col(r, "exit_permit_policy") != DBNull.Value ? Col(r, "exit_permit_policy").ToString() : "None",
                    LawReference         = Col(r, "law_reference")?.ToString() ?? "",
                };
                // A later row with the same country and category overwrites an earlier one.
                _rulesCache[$"{rule.CountryCode}|{rule.WorkerCategory}"] = rule;
            }
        }
        catch { /* keep stale cache */ }
    }

    /// <summary>
    /// Returning DBNull for an absent column lets older table layouts load with defaults.
    /// </summary>
    private static object Col(DataRow r, string name) => !r.Table.Columns.Contains(name) ? DBNull.Value : r[name];
    /// <summary>
    /// Both null and DBNull fall back to the default; any other value goes through Convert.
    /// </summary>
    private static int SafeInt(object v, int def) => v != null && v != DBNull.Value ? Convert.ToInt32(v) : def;
    private static double SafeDouble(object v, double def) => v != null && v != DBNull.Value ? Convert.ToDouble(v) : def;
    private static decimal SafeDecimal(object v, decimal def) => v != null && v != DBNull.Value ? Convert.ToDecimal(v) : def;

    /// <summary>Clear rules cache — forces re-read from DB</summary>
    public static void InvalidateCache()
    {
        // Resetting the expiry makes the next GetRule reload from the database; until then,
        // lookups return table-less defaults.
        _cacheExpiry = DateTime.MinValue;
        _rulesCache.Clear();
    }

    // Hardcoded fallback defaults
    private static CountryLawRule GetHardcodedDefault(string country) => (country ?? "QA").ToUpperInvariant() switch
    {
        "QA" => new CountryLawRule { CountryCode = "QA", LeaveTier1Days = 21, LeaveTier2Days = 28, EosTier1Days = 21, EosTier2Days = 21, ExitPermitPolicy = "Selective", LawReference = "Qatar Labor Law Art.54+79" },
        "AE" => new CountryLawRule { CountryCode = "AE", LeaveTier1Days = 30, LeaveTier2Days = 30, EosTier1Days = 21, EosTier2Days = 30, ExitPermitPolicy = "None", LawReference = "UAE Labor Law Art.51" },
        "SA" => new CountryLawRule { CountryCode = "SA", LeaveTier1Days = 21, LeaveTier2Days = 30, EosTier1Days = 15, EosTier2Days = 30, ResignTier1Max = 5, ResignTier1Mult = 0.3333m, ResignTier2Max = 10, ResignTier2Mult = 0.6667m, ResignMinYears = 2, ExitPermitPolicy = "All", LawReference = "Saudi Labor Law Art.84-85" },
        "KW" => new CountryLawRule { CountryCode = "KW", LeaveTier1Days = 30, LeaveTier2Days = 30, EosTier1Days = 15, EosTier2Days = 30, ExitPermitPolicy = "None", LawReference = "Kuwait Labor Law Art.51" },
        "OM" => new CountryLawRule { CountryCode = "OM", LeaveTier1Days = 30, LeaveTier2Days = 30, EosTier1Days = 15, EosTier2Days = 30, EosTierChangeYears = 3, ExitPermitPolicy = "None", LawReference = "Oman Labor Law Art.39" },
        "BH" => new CountryLawRule { CountryCode = "BH", LeaveTier1Days = 30, LeaveTier2Days = 30, EosTier1Days = 15, EosTier2Days = 30, EosTierChangeYears = 3, ExitPermitPolicy = "None", LawReference = "Bahrain Labor Law Art.116" },
        "EG" => new CountryLawRule { CountryCode = "EG", LeaveTier1Days = 21, LeaveTier2Days = 30, LeaveTierChangeYears = 10, EosTier1Days = 30, EosTier2Days = 30, ExitPermitPolicy = "None", LawReference = "Egypt Labor Law 12/2003" },
        _    => new CountryLawRule(),
    };

    /// <summary>
    /// Get exit permit policy for an employee (checks employee's law country only)
    /// </summary>
    public static string GetExitPermitPolicyForEmployee(string? employeeLawCountry, string companyFallbackPolicy = "None")
    {
        // Any non-blank country gets a policy from its rule, which is "None" for an unknown
        // country; the company fallback is used when the country is blank or the rule's policy is
        // null.
        if (!string.IsNullOrWhiteSpace(employeeLawCountry))
            return GetRule(employeeLawCountry, "Default").ExitPermitPolicy ?? companyFallbackPolicy;
        return companyFallbackPolicy;
    }

    /// <summary>
    /// EOS accrued days — matches the country's EOS tier. overrideDays is the
    /// legacy company-wide days/year setting, kept as a manual override.
    /// </summary>
    public static double EosAccruedDays(CountryLawRule rule, double years, double? overrideDays = null)
    {
        // Zero or negative service accrues nothing, even with an override set.
        if (years <= 0) return 0;
        // Example with the override: 3 years × 30 = 90 days, with no tier split.
        if (overrideDays.HasValue && overrideDays.Value > 0)
            return years * overrideDays.Value;
        // Example: 7 years, change 5 and tiers 21/30 give 5 × 21 + 2 × 30 = 165 days.
        double d1 = Math.Min(years, rule.EosTierChangeYears);
        double d2 = Math.Max(0, years - rule.EosTierChangeYears);
        return d1 * rule.EosTier1Days + d2 * rule.EosTier2Days;
    }

    /// <summary>Rule EOS rate at a given service year (Tier1 before the change year, Tier2 after).</summary>
    public static double EosRateAt(CountryLawRule rule, double serviceYears)
        => serviceYears < rule.EosTierChangeYears ? rule.EosTier1Days : rule.EosTier2Days;

    /// <summary>Effective days/year implied by an EOS amount (used to back-fill rates when unset).</summary>
    public static double EffectiveRate(decimal amount, decimal basic, double years, double fallback)
    {
        // The negated comparison also returns the fallback when years is NaN.
        if (basic <= 0 || !(years > 0)) return fallback;
        // Example: amount 49500, basic 9000 and 7 years give 49500 × 30 / 9000 = 165 days, and 165
        // / 7 = 23.5714.
        return Math.Round((double)(amount * 30 / basic) / years, 4);
    }

    /// <summary>
    /// Annual leave days per year — matches the country's leave tier.
    /// Tier1 = days while serviceYears &lt; tier-change (e.g. Qatar Art.79: 21 days in first 5 years),
    /// Tier2 = days after that.
    /// </summary>
    public static int GetAnnualLeaveDays(string country, double serviceYears, string workerCategory = "Default")
    {
        // Strict less-than here means service of exactly the change year already gets tier 2; with
        // the built-in QA rule, 4.9 years gives 21 and 5.0 gives 28.
        var rule = GetRule(country, workerCategory);
        return serviceYears < rule.LeaveTierChangeYears ? rule.LeaveTier1Days : rule.LeaveTier2Days;
    }

    // ================================================================
    // Settlement calculation settings (GridColumnLayout — per employee page)
    // ================================================================

    /// <summary>Leave dues are not paid before 1 complete year of service</summary>
    public static bool NoLeaveDuesUnderYear
    {
        // Any exception while reading the setting yields false.
        get { try { return GridColumnLayout.GetCompany(NoLeaveDuesUnderYearKey) == "1"; } catch { return false; } }
    }

    /// <summary>Last return date = last working day + leave days (off history)</summary>
    public static bool LastReturnFromHistory
    {
        get { try { return GridColumnLayout.GetCompany(LastReturnFromHistoryKey) == "1"; } catch { return false; } }
    }

    /// <summary>Pay only the leave days actually requested</summary>
    public static bool PayRequestedLeaveDaysOnly
    {
        get { try { return GridColumnLayout.GetCompany(PayRequestedLeaveDaysOnlyKey) == "1"; } catch { return false; } }
    }

    /// <summary>Daily salary uses 365 days — a year's accrual equals ~30.42 days of salary</summary>
    public static bool LeaveDailyRate365
    {
        get { try { return GridColumnLayout.GetCompany(LeaveDailyRate365Key) == "1"; } catch { return false; } }
    }

    /// <summary>Leave amount — 30-day month by default, 365-day when enabled</summary>
    public static decimal LeaveAmount(decimal basicSalary, decimal days)
        => Math.Round(LeaveDailyRate365
            ? basicSalary * days * 12 / 365
            : basicSalary * days / 30, 2);

    /// <summary>Days of leave used until return — gap between last working day and expected return</summary>
    public static decimal LeaveDaysUntilReturn(DateTime? lastWorking, DateTime? expectedReturn)
        => lastWorking.HasValue && expectedReturn.HasValue
            ? Math.Max(0, (expectedReturn.Value.Date - lastWorking.Value.Date).Days - 1)
            : 0;

    // Default category when staff doesn't have WorkerCategoryKey set
    public static string DefaultWorkerCategory { get; set; } = "Default";

    /// <summary>
    /// Accrued annual leave for a service period, split by the country's leave tier
    /// anchored on the employee's own joining date.
    /// Days accrue at rate/365 per day — across the changeover a period is split
    /// between tier 1 (e.g. 21/yr) before the changeover anniversary and tier 2
    /// (e.g. 30/yr) after it. So Qatar, +63 days mid-period, accrues at 21/yr
    /// until the 5-year anniversary and 30/yr after — not 30/yr for everything.
    /// </summary>
    public static decimal AccruedLeaveDaysTiered(string country, string category,
        DateTime joining, DateTime periodStart, DateTime periodEnd)
    {
        // An empty or reversed period accrues 0.
        if (periodEnd <= periodStart) return 0m;
        var rule = GetRule(country, string.IsNullOrWhiteSpace(category) ? DefaultWorkerCategory : category);
        int tier1 = rule.LeaveTier1Days;
        int tier2 = rule.LeaveTier2Days;
        // A non-positive change setting falls back to 5 years.
        double changeDays = rule.LeaveTierChangeYears > 0 ? rule.LeaveTierChangeYears : 5;
        // The changeover is placed at joining + years × 365.25 days, so 5 years lands 1826.25 days
        // after joining, at a fractional time of day.
        DateTime change = joining.AddDays(changeDays * 365.25);

        double days1, days2;
        // Three cases: the whole period before the change, the whole period after it, or a split
        // at the change point.
        if (periodEnd <= change) { days1 = (periodEnd - periodStart).TotalDays; days2 = 0; }
        else if (periodStart >= change) { days1 = 0; days2 = (periodEnd - periodStart).TotalDays; }
        else { days1 = (change - periodStart).TotalDays; days2 = (periodEnd - change).TotalDays; }

        // Example with 21/30 tiers: 200 days before the change and 165 after give 200 × 21 / 365 =
        // 11.507 plus 165 × 30 / 365 = 13.562, so 25.07.
        return (decimal)Math.Round(days1 * tier1 / 365.0 + days2 * tier2 / 365.0, 2);
    }

    /// <summary>
    /// A service period split by leave tier — Tier1 before the changeover anniversary,
    /// Tier2 after it — with accrued days per segment. Used to show Qatar's 21-day
    /// accrual separately from 30-day accrual instead of one merged figure.
    /// </summary>
    public static List<LeaveTierSegment> GetLeaveTierSegments(string country, string category,
        DateTime joining, DateTime periodStart, DateTime periodEnd,
        double leaveDaysOverride = 0, double tierShiftDays = 0)
    {
        // An empty or reversed period returns an empty list.
        var list = new List<LeaveTierSegment>();
        if (periodEnd <= periodStart)
            return list;

        var rule = GetRule(country, string.IsNullOrWhiteSpace(category) ? DefaultWorkerCategory : category);
        int tier1 = rule.LeaveTier1Days;
        int tier2 = rule.LeaveTier2Days;
        // The boundary below rounds the change years to whole years and adds tierShiftDays + 1
        // days. For example, 5 years gives joining + 5 years + 1 day when the shift is 0, so it
        // can differ from the 365.25-day point in AccruedLeaveDaysTiered.
        double changeDays = rule.LeaveTierChangeYears > 0 ? rule.LeaveTierChangeYears : 5;

        // Changeover anniversary after joining, moved by the shift days plus one day
        DateTime boundary = joining.AddYears((int)Math.Round(changeDays)).AddDays(tierShiftDays + 1);

        // Appends one segment, skipping empty or reversed ranges, with accrued days equal to days
        // × rate / 365 rounded to 2 places.
        void Add(DateTime f, DateTime t, int rate)
        {
            if (t <= f) return;
            double days = (t - f).TotalDays;
            list.Add(new LeaveTierSegment
            {
                From = f, To = t, Days = days, Rate = rate,
                AccruedDays = (decimal)Math.Round(days * rate / 365.0, 2)
            });
        }

        // Manual days override — single bucket at override rate, no tier split
        if (leaveDaysOverride > 0)
        {
            // The override is rounded half to even, so 22.5 becomes a rate of 22 and 23.5 becomes
            // 24.
            Add(periodStart, periodEnd, (int)Math.Round(leaveDaysOverride));
            return list;
        }

        // Example: 100 days before the boundary and 50 after, with 21/30, give segments of 5.75
        // and 4.11 accrued days.
        if (periodEnd <= boundary) Add(periodStart, periodEnd, tier1);
        else if (periodStart >= boundary) Add(periodStart, periodEnd, tier2);
        else { Add(periodStart, boundary, tier1); Add(boundary, periodEnd, tier2); }

        return list;
    }

    /// <summary>
    /// Deduct days from a segment list, starting with the FIRST segment (Tier1 rate)
    /// and spilling into subsequent ones if the deduction exceeds one segment's days.
    /// Recalculates each segment's AccruedDays at its own rate so the total accrued
    /// reflects the true blended value.
    /// </summary>
    public static void DeductDaysFromFirstSegment(List<LeaveTierSegment> segs, double days)
    {
        // A null list or a non-positive count leaves the segments unchanged.
        if (segs == null || days <= 0) return;
        // Segments are changed in place; only Days and AccruedDays change, and From and To keep
        // their dates. Days left over after the last segment are not applied anywhere.
        foreach (var seg in segs)
        {
            if (days <= 0) break;
            double take = Math.Min(days, seg.Days);
            seg.Days -= take;
            // Example: segments of 100 days at 21 and 50 days at 30 with 120 deducted end as 0
            // days (0 accrued) and 30 days (30 × 30 / 365 = 2.47).
            seg.AccruedDays = (decimal)Math.Round(seg.Days * seg.Rate / 365.0, 2);
            days -= take;
        }
    }

    /// <summary>Law reference for annual leave by country</summary>
    public static string GetAnnualLeaveLawRef(string country) => (country ?? "QA").ToUpperInvariant() switch
    {
        "QA" => "Qatar Labor Law Art.79",
        "AE" => "UAE Labor Law Art.29",
        "SA" => "Saudi Labor Law Art.109",
        "KW" => "Kuwait Labor Law Art.70",
        "OM" => "Oman Labor Law Art.61",
        "BH" => "Bahrain Labor Law Art.58",
        "EG" => "Egypt Labor Law Art.47",
        _    => "Qatar Labor Law Art.79",
    };

    /// <summary>
    /// A period split by leave tier — Tier1 before the changeover anniversary, Tier2 after.
    /// </summary>
    public class LeaveTierSegment
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        /// <summary>
        /// Fractional length of the segment in days, lowered by DeductDaysFromFirstSegment.
        /// </summary>
        public double Days { get; set; }
        /// <summary>
        /// Leave days per year used for this segment.
        /// </summary>
        public int Rate { get; set; }
        /// <summary>
        /// Days × Rate / 365, rounded to 2 places whenever it is set.
        /// </summary>
        public decimal AccruedDays { get; set; }
    }

}

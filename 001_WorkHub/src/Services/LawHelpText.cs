using System;

namespace Work_Hub.Services
{
    /// <summary>
    /// صياغة القواعد القانونية فى كل نصوص المساعدة والتنبيهات التى تذكر أرقامًا
    /// بالثابت (10/15 يوم إجازة، 3 أسابيع / شهر، 10) — بدل ثابت يكتبه الإنسان،
    /// النص يُصاغ دايمًا من جدول الدول. اتضبط بعد ما الثابت طلع غلط فى الأربعة.
    /// </summary>
    public static class LawHelpText
    {
        // ── الدولة والعملة ──────────────────────────────────────────────
        // الدولة من الإعدادات الإقليمية؛ كود الدولة الفارغ = قطر.
        public static string Country => string.IsNullOrWhiteSpace(Work_Hub.Helpers.RegionalHelper.CountryCode) ? "QA" : Work_Hub.Helpers.RegionalHelper.CountryCode.ToUpperInvariant();

        /// <summary>قاعدة الدولة النشطة (قطر لو مفيش دولة مختارة)</summary>
        public static EOSCalculator.CountryLawRule Rule => EOSCalculator.GetRule(Country, "Default");

        public static string CountryName(bool ar) => EOSCalculator.CountryName(Country, ar ? 0 : 1);

        // عملة الدولة لا QAR — كان السودانى بيشوف £SD أينما شغّل
        public static string Currency(bool ar) => ar ? (Work_Hub.Helpers.RegionalHelper.CurrencySymbol ?? "") : (Work_Hub.Helpers.RegionalHelper.CurrencyCode ?? "");

        /// <summary>
        /// Invariant culture keeps '.' as the decimal point whatever the UI culture is. "0.##"
        /// drops trailing zeros, so 2.5 becomes "2.5" and 3.0 becomes "3".
        /// </summary>
        public static string N(double v) => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Always two decimals with thousands separators, so 13000 becomes "13,000.00".
        /// </summary>
        public static string M(decimal v) => v.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);

        // ── الإجازة: أيام المكافأة السنوية حسب مدة الخدمة ────────────────
        /// <summary>«15 يوم سنويًا» فى جدول الإجازات، أو «10 قبل 5 سنوات و15 بعدها» فى بلد زى عمّان</summary>
        public static string LeaveTiers(EOSCalculator.CountryLawRule r, bool ar)
        {
            // When both tiers give the same days, the change threshold has no effect, so the
            // single-rate sentence is used.
            if (r.LeaveTier1Days == r.LeaveTier2Days)
                return ar ? $"{r.LeaveTier1Days} يومًا في السنة" : $"{r.LeaveTier1Days} days per year";
            return ar
                ? $"{r.LeaveTier1Days} يومًا في السنة قبل {N(r.LeaveTierChangeYears)} سنوات خدمة، و{r.LeaveTier2Days} يومًا بعدها"
                : $"{r.LeaveTier1Days} days per year before {N(r.LeaveTierChangeYears)} years of service, {r.LeaveTier2Days} days after";
        }

        // ── نهاية الخدمة: أيام الأجر عن كل سنة خدمة ───────────────────

        /// <summary>«N يومًا عن كل سنة خدمة»، أو شريحتين (قبل عتبة التغيير وبعدها) فى بلد زى عمّان</summary>
        public static string EosTiers(EOSCalculator.CountryLawRule r, bool ar)
        {
            if (r.EosTier1Days == r.EosTier2Days)
                return ar ? $"{r.EosTier1Days} يومًا عن كل سنة خدمة" : $"{r.EosTier1Days} days for every year of service";
            return ar
                ? $"{r.EosTier1Days} يومًا عن كل سنة من أول {N(r.EosTierChangeYears)} سنوات خدمة، و{r.EosTier2Days} يومًا عن كل سنة بعدها"
                : $"{r.EosTier1Days} days per year for the first {N(r.EosTierChangeYears)} years of service, {r.EosTier2Days} days per year after";
        }

        /// <summary>نفس المعنى فى سطر توضيحى (الـ View) — «N يومًا» / «N يومًا لأول … سنوات ثم …»</summary>
        public static string EosTiersShort(EOSCalculator.CountryLawRule r, bool ar)
        {
            if (r.EosTier1Days == r.EosTier2Days)
                return ar ? $"{r.EosTier1Days} يومًا" : $"{r.EosTier1Days} days";
            return ar
                ? $"{r.EosTier1Days} يومًا لأول {N(r.EosTierChangeYears)} سنوات ثم {r.EosTier2Days}"
                : $"{r.EosTier1Days} days for the first {N(r.EosTierChangeYears)} years, then {r.EosTier2Days}";
        }

        /// <summary>قواعد الاستقالة فى جملة واحدة — فارغة لو الدولة مفيهاش استقالة بنسب (قطر مثلاً)</summary>
        public static string ResignNote(EOSCalculator.CountryLawRule r, bool ar)
        {
            // Zero or negative ResignMinYears means the country has no proportional resignation
            // rule. The empty string tells callers to leave the note out.
            if (r.ResignMinYears <= 0) return "";
            // Multipliers are stored as fractions, so 0.5 becomes "50%" and 0.333 becomes "33.3%".
            string P(decimal m) => (m * 100m).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%";
            if (!ar)
                return $"On resignation: no gratuity before {N(r.ResignMinYears)} year(s), then {P(r.ResignTier1Mult)} of it up to {N(r.ResignTier1Max)} years, {P(r.ResignTier2Mult)} up to {N(r.ResignTier2Max)} years, {P(r.ResignTier3Mult)} after";
            return $"عند الاستقالة: لا مكافأة قبل {N(r.ResignMinYears)} سنة، ثم {P(r.ResignTier1Mult)} منها حتى {N(r.ResignTier1Max)} سنوات، و{P(r.ResignTier2Mult)} حتى {N(r.ResignTier2Max)} سنوات، و{P(r.ResignTier3Mult)} بعدها";
        }

        /// <summary>جملة الحد الأقصى للمكافأة — فاضية لو الدولة مفيهاش حد أقصى</summary>
        public static string CapNote(EOSCalculator.CountryLawRule r, bool ar)
        {
            // A missing or non-positive cap means the gratuity is unlimited, so no sentence is
            // produced.
            if (!r.EosMaxMonths.HasValue || r.EosMaxMonths.Value <= 0) return "";
            var cap = r.EosMaxMonths.Value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            return (ar ? "الحد الأقصى للمكافأة " : "Gratuity capped at ") + cap + (ar ? " شهرًا من الأجر" : " months of pay");
        }

        // ── تراكم الإجازة: الأيام المستحقة لعدد من الأيام ────────────────

        /// <summary>الأيام المستحقة فعليًا لعدد من أيام الخدمة — بينقسم على شريحتين لو مدة الخدمة عدّت عتبة التغيير (عمّان: السنة الأولى 10، اللى بعدها 15)</summary>
        public static double AccruedLeaveDays(EOSCalculator.CountryLawRule r, double days)
        {
            // Years here are 365 days. Example: tier 1 is 10 days, tier 2 is 15, the change is
            // after 1 year, and service is 500 days. That gives 365×10/365 + 135×15/365 = 10 +
            // 5.55 ≈ 15.55 days.
            var changeDays = r.LeaveTierChangeYears * 365.0;
            var first = Math.Min(days, changeDays);
            // Service shorter than the threshold adds nothing at the tier 2 rate.
            var rest = Math.Max(0, days - changeDays);
            return first * r.LeaveTier1Days / 365.0 + rest * r.LeaveTier2Days / 365.0;
        }
    }
}

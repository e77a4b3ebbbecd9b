/*
 * Holds one indirect cost line's stored values and turns them into display text: amounts become
 * two-decimal strings and the basis becomes a label in the language set by a static setting that
 * every row shares.
 */
namespace Work_Hub.Projects.Projects9
{
    /// <summary>
    /// Represents one indirect cost row.
    /// </summary>
    public class IndirectCostRow
    {
        public int     DbId        { get; set; }
        public string  Code        { get; set; } = "";
        public string  QuoteCode   { get; set; } = "";
        public string  QuoteName   { get; set; } = "";
        public string  ItemDesc    { get; set; } = "";
        /// <summary>
        /// BasisDisplay treats any value other than "LumpSum" or "Percent" as Monthly.
        /// </summary>
        public string  Basis       { get; set; } = "Monthly"; // "LumpSum", "Monthly", "Percent"
        public decimal QtyMonths   { get; set; }
        public decimal UnitPrice   { get; set; }
        /// <summary>
        /// Nothing here computes TotalAmount from QtyMonths and UnitPrice.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public string  Notes       { get; set; } = "";

        // ── Language ─────────────────────────────────────────────────────────
        private static int _lang = App.Language;
        /// <summary>
        /// The field is static, so this changes BasisDisplay for every row the next time it is
        /// read.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;

        // ── Display strings ──────────────────────────────────────────────────
        public string QtyMonthsDisplay  => QtyMonths.ToString("N2",           System.Globalization.CultureInfo.InvariantCulture);
        public string UnitPriceDisplay  => UnitPrice.ToString("N2",           System.Globalization.CultureInfo.InvariantCulture);
        public string TotalAmountDisplay => TotalAmount.ToString("N2",        System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// When _lang is 0 the Arabic labels are used, and any other value gives the English ones.
        /// </summary>
        public string BasisDisplay      => Basis switch { "LumpSum" => _lang == 0 ? "مقطوعية" : "Lump Sum", "Percent" => _lang == 0 ? "نسبة" : "Percent", _ => _lang == 0 ? "شهري" : "Monthly" };
    }
}

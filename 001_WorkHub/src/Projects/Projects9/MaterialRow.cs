/*
 * Holds one material catalog entry (codes, names, supplier, price, lead time, waste and active
 * flag) and formats some of its values for display. The active label's language comes from one
 * static value shared by every row, seeded from App.Language and changed by SetLanguage.
 */
using System;
using System.Globalization;

namespace Work_Hub.Projects.Projects9
{
    public class MaterialRow
    {
        public string Code { get; set; } = "";
        public string CategoryCode { get; set; } = "";
        public string CategoryName { get; set; } = "";
        public string MaterialDesc { get; set; } = "";
        public string UnitCode { get; set; } = "";
        public string UnitName { get; set; } = "";
        public string Supplier { get; set; } = "";
        public int DbId { get; set; } = 0;
        public decimal UnitPrice { get; set; } = 0;
        public DateTime? PriceDate { get; set; }
        public int LeadTimeDays { get; set; } = 0;
        public decimal WastePct { get; set; } = 0;
        public bool IsActive { get; set; } = true;
        public string Notes { get; set; } = "";

        /// <summary>
        /// Language 0 selects the non-English labels in ActiveDisplay; any other value selects
        /// English.
        /// </summary>
        private static int _lang = App.Language;
        public static void SetLanguage(int lang)
        {
            _lang = lang;
        }

        /// <summary>
        /// A missing date shows a dash.
        /// </summary>
        public string PriceDateDisplay => PriceDate?.ToString("yyyy-MM-dd") ?? "—";
        /// <summary>
        /// Invariant culture with four decimals: 1234.5 shows as "1,234.5000".
        /// </summary>
        public string UnitPriceDisplay => UnitPrice.ToString("N4", CultureInfo.InvariantCulture);
        /// <summary>
        /// WastePct is a fraction: 0.125 becomes 12.5 and shows as "12.5%".
        /// </summary>
        public string WasteDisplay => (WastePct * 100m).ToString("N1", CultureInfo.InvariantCulture) + "%";
        public string ActiveDisplay => IsActive ? (_lang == 0 ? "نشط" : "Active") : (_lang == 0 ? "موقوف" : "Inactive");
    }
}

/*
 * Holds one quote's identifiers, area, percentages and cost figures, plus read-only strings and a
 * brush that a WPF view can bind to. The display properties format numbers with the invariant
 * culture, so separators do not follow the machine's locale. Every row's status label reads one
 * shared static language value, and SetLanguage changes it for all rows the next time their labels
 * are read.
 */
using System;
using System.Globalization;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects9
{
    public class QuoteRow
    {
        /// <summary>
        /// Read from App.Language once, when the class is first used; 0 selects the Arabic labels
        /// and any other value selects English.
        /// </summary>
        private static int _lang = App.Language;

        public static void SetLanguage(int lang) => _lang = lang;

        public int DbId            { get; set; }
        public string Code         { get; set; } = "";
        public string ProjectCode  { get; set; } = "";
        public string ProjectName  { get; set; } = "";
        public string QuoteName    { get; set; } = "";
        public string ClientName   { get; set; } = "";

        public decimal AreaSqm          { get; set; }
        public decimal DurationMonths   { get; set; }
        public DateTime? QuoteDate      { get; set; }

        public string FinishLevel { get; set; } = "";

        // نسب مئوية
        public decimal AdminPct    { get; set; }
        public decimal RiskPct     { get; set; }
        public decimal ProfitPct   { get; set; }

        // تكاليف
        public decimal DirectCost   { get; set; }
        public decimal IndirectCost { get; set; }
        public decimal AdminCost    { get; set; }
        public decimal RiskCost     { get; set; }
        public decimal TotalCost    { get; set; }
        public decimal BidPrice     { get; set; }
        public decimal ExpectedProfit { get; set; }
        public decimal ProfitMargin { get; set; }
        public decimal CostPerSqm   { get; set; }
        public decimal PricePerSqm  { get; set; }

        public bool IsManualCost { get; set; }

        public string Status { get; set; } = "Draft";
        // Draft | Submitted | Won | Lost

        public string Notes { get; set; } = "";

        // ─── العرض للـ UI ──────────────────────────────────────────────
        public string QuoteDateDisplay => QuoteDate?.ToString("yyyy-MM-dd") ?? "—";
        /// <summary>
        /// N2 gives two decimals with comma grouping, so 1234.5 becomes "1,234.50".
        /// </summary>
        public string AreaDisplay      => AreaSqm.ToString("N2", CultureInfo.InvariantCulture);
        public string TotalCostDisplay => TotalCost.ToString("N2", CultureInfo.InvariantCulture);
        public string BidPriceDisplay  => BidPrice.ToString("N2", CultureInfo.InvariantCulture);
        /// <summary>
        /// ProfitMargin is treated as a fraction: 0.125 is shown as "12.5%".
        /// </summary>
        public string MarginDisplay    => (ProfitMargin * 100).ToString("N1", CultureInfo.InvariantCulture) + "%";
        public string PricePerSqmDisplay => PricePerSqm.ToString("N2", CultureInfo.InvariantCulture);

        /// <summary>
        /// Any status other than the three listed, including an empty string, falls back to the
        /// Draft label.
        /// </summary>
        public string StatusDisplay => Status switch
        {
            "Submitted" => _lang == 0 ? "مقدّم"      : "Submitted",
            "Won"       => _lang == 0 ? "فائز"       : "Won",
            "Lost"      => _lang == 0 ? "خاسر"       : "Lost",
            _           => _lang == 0 ? "مسودة"      : "Draft",
        };

        public string StatusColor => Status switch
        {
            "Submitted" => "#3B82F6",
            "Won"       => "#22C55E",
            "Lost"      => "#EF4444",
            _           => "#64748B",
        };

        /// <summary>
        /// A new brush is built on each read from the StatusColor hex string; if conversion throws,
        /// gray is used.
        /// </summary>
        public SolidColorBrush StatusColorBrush
        {
            get
            {
                try { return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(StatusColor)); }
                catch { return new SolidColorBrush(System.Windows.Media.Colors.Gray); }
            }
        }
    }
}

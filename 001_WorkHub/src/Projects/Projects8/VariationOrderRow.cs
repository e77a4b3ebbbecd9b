/*
 * Holds one variation order's stored fields and derives display text and colours from them for
 * binding. Dates and amounts become formatted strings, and Status maps to a localized label and a
 * colour brush.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects8
{
    public class VariationOrderRow
    {
        /// <summary>
        /// Changes the language for every row at once, because _lang is static; StatusDisplay reads
        /// it on each access.
        /// </summary>
        public static void SetLanguage(int lang) { _lang = lang; }
        public int    DbId           { get; set; }
        public string Code           { get; set; } = "";
        public string VoNumber       { get; set; } = "";
        public string ProjectCode    { get; set; } = "";
        public string ProjectName    { get; set; } = "";
        public string Description    { get; set; } = "";
        public DateTime? VoDate      { get; set; }
        public decimal VoAmount      { get; set; }
        public decimal CostImpact    { get; set; }
        public int TimeImpactDays    { get; set; }
        public string ClientName     { get; set; } = "";
        public string Status         { get; set; } = "Draft";      // Draft | Submitted | Approved | Rejected
        public DateTime? ApprovalDate{ get; set; }
        public string Notes          { get; set; } = "";

        /// <summary>
        /// A missing date shows as a dash rather than an empty string.
        /// </summary>
        public string VoDateDisplay   => VoDate?.ToString("yyyy-MM-dd") ?? "—";
        public string ApprovalDateDisplay => ApprovalDate?.ToString("yyyy-MM-dd") ?? "—";
        /// <summary>
        /// N2 gives grouped thousands and two decimals in the current culture, e.g. 1234.5 becomes
        /// "1,234.50" under en-US.
        /// </summary>
        public string VoAmountDisplay => VoAmount.ToString("N2");
        public string CostImpactDisplay => CostImpact.ToString("N2");
        /// <summary>
        /// Taken from App.Language once, when the type is first used; 0 selects Arabic labels and
        /// any other value selects English.
        /// </summary>
        private static int _lang = App.Language;
        /// <summary>
        /// The match is exact and case-sensitive, so any unlisted value, including "draft" or
        /// empty, shows as Draft.
        /// </summary>
        public string StatusDisplay => Status switch
        {
            "Submitted" => _lang == 0 ? "مقدّم" : "Submitted",
            "Approved"  => _lang == 0 ? "معتمد" : "Approved",
            "Rejected"  => _lang == 0 ? "مرفوض" : "Rejected",
            _           => _lang == 0 ? "مسودة" : "Draft"
        };
        public string StatusColor => Status switch
        {
            "Submitted" => "#3B82F6",
            "Approved"  => "#22C55E",
            "Rejected"  => "#EF4444",
            _           => "#64748B"
        };

        public SolidColorBrush StatusColorBrush
        {
            // Each read builds a new brush from the hex string, falling back to gray if conversion
            // throws.
            get { try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); } catch { return new SolidColorBrush(Colors.Gray); } }
        }
    }
}

/*
 * Holds one meeting decision record as settable fields and derives read-only display values from
 * them for data binding. Dates show as yyyy-MM-dd, or a dash when unset, and completion shows as a
 * whole number. Status maps to Arabic or English text and to a hex color. Hex colors become WPF
 * brushes that fall back to gray when parsing fails.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects6
{
    // ══════════════════════════════════════════════════════
    // ModelData — Meeting Decision Log
    // ══════════════════════════════════════════════════════
    public class MeetingDecisionItem
    {
        public int    DbId             { get; set; }
        public string Code             { get; set; } = "";
        public string ProjectCode      { get; set; } = "";
        public string ProjectName      { get; set; } = "";
        public string MeetingType      { get; set; } = "";
        public string TypeName         { get; set; } = "";
        public string SubjectDecision  { get; set; } = "";
        public string Responsible      { get; set; } = "";
        public string ResponsibleName  { get; set; } = "";
        public DateTime? MeetingDate   { get; set; }
        public DateTime? DueDate       { get; set; }
        public DateTime? CloseDate     { get; set; }
        public string PriorityCode     { get; set; } = "";
        public string PriorityName     { get; set; } = "";
        public string PriorityColor    { get; set; } = "#64748B";
        public string Status           { get; set; } = "Open";
        public int    DelayDays        { get; set; } = 0;
        public decimal CompletionPct   { get; set; } = 0;
        public string Reference        { get; set; } = "";
        public string Notes            { get; set; } = "";

        // ── Lang ──
        private static int _lang = App.Language;
        /// <summary>
        /// The field is static, so one call switches every instance. The class raises no change
        /// notification, so text already bound is not re-read.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;

        public string MeetingDateDisplay => MeetingDate?.ToString("yyyy-MM-dd") ?? "—";
        public string DueDateDisplay     => DueDate?.ToString("yyyy-MM-dd")     ?? "—";
        public string CloseDateDisplay   => CloseDate?.ToString("yyyy-MM-dd")   ?? "—";
        /// <summary>
        /// F0 drops decimals with rounding, so 66.7 shows as "67".
        /// </summary>
        public string PctDisplay         => CompletionPct.ToString("F0");

        // Status: Open/InProgress/Closed → عرض عربي
        public string StatusDisplay => Status switch
        {
            "InProgress" => _lang == 0 ? "قيد التنفيذ" : "In Progress",
            "Closed"     => _lang == 0 ? "مغلق"        : "Closed",
            _            => _lang == 0 ? "مفتوح"       : "Open"
        };

        /// <summary>
        /// Status matching is case-sensitive. Any value other than "InProgress" or "Closed",
        /// including empty or differently cased text, gets red here and "Open" text in
        /// StatusDisplay.
        /// </summary>
        public string StatusColor => Status switch
        {
            "InProgress" => "#F59E0B",
            "Closed"     => "#22C55E",
            _            => "#EF4444"
        };

        public SolidColorBrush StatusColorBrush
        {
            // A new brush is built on every read. If ConvertFromString throws on an unparseable
            // string, the catch returns gray.
            get { try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); }
                  catch { return new SolidColorBrush(Colors.Gray); } }
        }

        public SolidColorBrush PriorityColorBrush
        {
            // A blank PriorityColor falls back to the same slate default as the field initializer.
            // A nonblank but invalid value falls to gray instead.
            get { try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(
                          string.IsNullOrWhiteSpace(PriorityColor) ? "#64748B" : PriorityColor)); }
                  catch { return new SolidColorBrush(Colors.Gray); } }
        }
    }
}

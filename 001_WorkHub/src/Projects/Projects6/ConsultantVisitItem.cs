/*
 * Holds one consultant visit record as plain settable fields and derives display text and WPF
 * brushes from them for binding. Missing dates show as a dash. Status text follows a language
 * value that is static, so SetLanguage switches it for every instance at once.
 */
using System;

namespace Work_Hub.Projects.Projects6;

public class ConsultantVisitItem
{
    public int      DbId          { get; set; }
    public string   Code          { get; set; } = "";
    public string   ProjectCode   { get; set; } = "";
    public string   ProjectName   { get; set; } = "";
    public string   ConsultantFirm { get; set; } = "";
    public DateTime? VisitDate    { get; set; }
    public DateTime? DueDate      { get; set; }
    public DateTime? CloseDate    { get; set; }
    public string   Observation   { get; set; } = "";
    public string   VisitorName   { get; set; } = "";
    public string   VisitorRole   { get; set; } = "";
    public string   VisitScope    { get; set; } = "";
    public string   RequiredAction { get; set; } = "";
    public string   Responsible   { get; set; } = "";
    public string   ResponsibleName { get; set; } = "";
    public string   PriorityCode  { get; set; } = "";
    public string   PriorityName  { get; set; } = "";
    public string   PriorityColor { get; set; } = "#64748B";
    public string   Status        { get; set; } = "Open";
    public int      DelayDays     { get; set; }
    public decimal  CompletionPct { get; set; }
    public string   Reference     { get; set; } = "";
    public string   Notes         { get; set; } = "";

    /// <summary>
    /// Set once from App.Language when the type is first used. Later changes to App.Language are
    /// only seen after SetLanguage is called. A value of 0 picks the Arabic strings and any other
    /// value picks English.
    /// </summary>
    private static int _lang = App.Language;

    public static void SetLanguage(int lang) => _lang = lang;

    public string VisitDateDisplay => VisitDate?.ToString("yyyy-MM-dd") ?? "—";
    public string DueDateDisplay   => DueDate?.ToString("yyyy-MM-dd")   ?? "—";
    public string CloseDateDisplay => CloseDate?.ToString("yyyy-MM-dd") ?? "—";
    /// <summary>
    /// Rounds to a whole number, so 42.7 shows as "43".
    /// </summary>
    public string PctDisplay       => CompletionPct.ToString("F0");

    /// <summary>
    /// Any status other than "InProgress" or "Closed" shows as Open, including an empty or
    /// differently cased value.
    /// </summary>
    public string StatusDisplay => Status switch
    {
        "InProgress" => _lang == 0 ? "قيد التنفيذ" : "In Progress",
        "Closed"     => _lang == 0 ? "مغلق"        : "Closed",
        _            => _lang == 0 ? "مفتوح"       : "Open"
    };

    /// <summary>
    /// Uses the same fallback as StatusDisplay: any unmatched status gets the red used for Open.
    /// </summary>
    public string StatusColor => Status switch
    {
        "InProgress" => "#F59E0B",
        "Closed"     => "#22C55E",
        _            => "#EF4444"
    };

    public System.Windows.Media.SolidColorBrush StatusColorBrush
    {
        get
        {
            // ConvertFromString throws on text it cannot parse, and the catch turns that into a
            // gray brush. A new brush is built on every read.
            try { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(StatusColor)); }
            catch { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray); }
        }
    }

    public System.Windows.Media.SolidColorBrush PriorityColorBrush
    {
        get
        {
            // A blank PriorityColor is replaced by the default slate value before parsing. A
            // non-blank but malformed value ends in the catch and yields gray.
            try { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(string.IsNullOrWhiteSpace(PriorityColor) ? "#64748B" : PriorityColor)); }
            catch { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray); }
        }
    }
}

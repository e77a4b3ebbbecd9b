/*
 * Holds one entry of an obstacle log, with stored fields plus read-only properties that format
 * dates, cost, status label and colours for display. The language choice lives in one static field
 * shared by every instance, so changing it changes the status labels of all items at once.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects6;

/// <summary>
/// بند في سجل العوائق والمعوقات
/// </summary>
public class ObstacleItem
{
    /// <summary>
    /// Starts from App.Language when the type is first used; 0 selects the Arabic labels in
    /// StatusDisplay and any other value selects English.
    /// </summary>
    private static int _lang = App.Language;
    public static void SetLanguage(int lang) => _lang = lang;

    public int    DbId          { get; set; }
    public string Code          { get; set; } = "";
    public string ProjectCode   { get; set; } = "";
    public string ProjectName   { get; set; } = "";
    public string CategoryCode  { get; set; } = "";
    public string CategoryName  { get; set; } = "";
    public string CategoryColor { get; set; } = "#64748B";
    public DateTime? LogDate    { get; set; }
    /// <summary>
    /// A null date shows as a dash, and a set date shows as year-month-day.
    /// </summary>
    public string LogDateDisplay => LogDate?.ToString("yyyy-MM-dd") ?? "—";
    public string Description   { get; set; } = "";
    public string AffectedActivity { get; set; } = "";
    public DateTime? ImpactStart    { get; set; }
    public DateTime? ImpactEnd      { get; set; }
    public int    DelayDays         { get; set; }
    public decimal EstimatedCost    { get; set; }
    public string LiableParty   { get; set; } = "";
    public string InternalOwner { get; set; } = "";
    public string OwnerName     { get; set; } = "";
    public string RequiredAction    { get; set; } = "";
    public DateTime? DueDate        { get; set; }
    public string DueDateDisplay => DueDate?.ToString("yyyy-MM-dd") ?? "—";
    /// <summary>
    /// StatusDisplay and StatusColor recognise only InProgress, Closed and Escalated, so "Open" and
    /// any unknown value both show the Open label in red.
    /// </summary>
    public string Status        { get; set; } = "Open";
    public DateTime? CloseDate  { get; set; }
    public string CloseDateDisplay => CloseDate?.ToString("yyyy-MM-dd") ?? "—";
    public string Notes         { get; set; } = "";

    public string ImpactStartDisplay => ImpactStart?.ToString("yyyy-MM-dd") ?? "—";
    public string ImpactEndDisplay   => ImpactEnd?.ToString("yyyy-MM-dd")   ?? "—";
    /// <summary>
    /// Culture-dependent grouping with two decimals, e.g. 1234.5 becomes "1,234.50" under an
    /// English culture.
    /// </summary>
    public string CostDisplay        => EstimatedCost.ToString("N2");

    public string StatusDisplay => Status switch
    {
        "InProgress" => _lang == 0 ? "قيد المعالجة" : "In Progress",
        "Closed"     => _lang == 0 ? "مغلق"         : "Closed",
        "Escalated"  => _lang == 0 ? "مُصعّد"        : "Escalated",
        _            => _lang == 0 ? "مفتوح"         : "Open"
    };

    public string StatusColor => Status switch
    {
        "InProgress" => "#F59E0B",
        "Closed"     => "#22C55E",
        "Escalated"  => "#8B5CF6",
        _            => "#EF4444"
    };

    public SolidColorBrush StatusColorBrush
    {
        get
        {
            // Builds a new brush on every read, and falls back to gray if the colour string cannot
            // be converted.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); }
            catch { return new SolidColorBrush(Colors.Gray); }
        }
    }

    public SolidColorBrush CategoryColorBrush
    {
        get
        {
            // A blank CategoryColor is replaced by the default slate colour, while an unparseable
            // value throws inside ConvertFromString and yields gray.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(string.IsNullOrWhiteSpace(CategoryColor) ? "#64748B" : CategoryColor)); }
            catch { return new SolidColorBrush(Colors.Gray); }
        }
    }
}

/*
 * Holds one activity's progress record with its quantities, planned, actual and deviation
 * percentages, and status, plus read-only properties that turn those values into text and WPF
 * brushes for display. The status labels read a language setting shared by every instance, which
 * SetLanguage changes.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects6;

/// <summary>
/// Work progress entry for a project activity: quantities to date,
/// planned versus actual percentages and display helpers for the UI.
/// </summary>
public class WorkProgressItem
{
    public int    DbId            { get; set; }
    public string Code            { get; set; } = "";
    public string ProjectCode     { get; set; } = "";
    public string ProjectName     { get; set; } = "";
    public string ActivityCode    { get; set; } = "";
    public string ItemDesc        { get; set; } = "";
    public string Location        { get; set; } = "";
    public string UnitCode        { get; set; } = "";
    public string UnitName        { get; set; } = "";
    public string ContractItemCode{ get; set; } = "";

    /// <summary>NotStarted | InProgress | Done | OnHold</summary>
    public string ProgressStatus  { get; set; } = "InProgress";

    public string Responsible     { get; set; } = "";
    public string ResponsibleName { get; set; } = "";
    public DateTime? EntryDate    { get; set; }

    public decimal TotalQty       { get; set; }
    public decimal PlannedToDate  { get; set; }
    public bool    QtyApproved    { get; set; }
    public decimal PrevQty        { get; set; }
    public decimal TodayQty       { get; set; }
    public decimal CumulativeQty  { get; set; }

    public decimal ActualPct      { get; set; }
    public decimal PlannedPct     { get; set; }
    public decimal DeviationPct   { get; set; }

    public string Notes           { get; set; } = "";
    public bool   IsDeleted       { get; set; }

    // ── Display Helpers ──

    public string DateDisplay => EntryDate?.ToString("yyyy-MM-dd") ?? "—";
    /// <summary>
    /// N1 formats with one decimal and the current culture's group separator, so 1234.56 shows as
    /// "1,234.6" under an en-US culture.
    /// </summary>
    public string DeviationDisplay => DeviationPct.ToString("N1");
    /// <summary>
    /// Zero deviation counts as on track and gets the green value, and only negative values get
    /// red.
    /// </summary>
    public string DeviationColor =>
        DeviationPct >= 0 ? "#22C55E" : "#EF4444";

    public SolidColorBrush DeviationColorBrush
    {
        get
        {
            // A new brush is parsed from the hex string on each read, and any conversion exception
            // yields gray instead of propagating.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(DeviationColor)!); }
            catch { return new SolidColorBrush(Colors.Gray); }
        }
    }

    /// <summary>
    /// Any status not matched, including "InProgress", null or a misspelling, shows as In Progress.
    /// A language value of 0 selects Arabic, and every other value selects English.
    /// </summary>
    public string StatusDisplay => ProgressStatus switch
    {
        "NotStarted" => _lang == 0 ? "لم يبدأ" : "Not Started",
        "Done"       => _lang == 0 ? "منجز" : "Done",
        "OnHold"     => _lang == 0 ? "متوقف" : "On Hold",
        _            => _lang == 0 ? "قيد التنفيذ" : "In Progress"
    };

    /// <summary>
    /// Unmatched statuses fall through to the in-progress blue, matching StatusDisplay's fallback.
    /// </summary>
    public string StatusColor => ProgressStatus switch
    {
        "NotStarted" => "#64748B",
        "Done"       => "#22C55E",
        "OnHold"     => "#EF4444",
        _            => "#3B82F6"
    };

    public SolidColorBrush StatusColorBrush
    {
        get
        {
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)!); }
            catch { return new SolidColorBrush(Colors.Gray); }
        }
    }

    /// <summary>
    /// The language is static, so it is shared by every instance and read from App.Language once,
    /// when the class is first initialized.
    /// </summary>
    private static int _lang = App.Language;
    public static void SetLanguage(int lang) => _lang = lang;
}

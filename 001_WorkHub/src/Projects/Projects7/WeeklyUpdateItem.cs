/*
 * Holds one weekly progress record for a project activity and turns its raw fields into
 * display-ready text and WPF brushes for data binding. All instances share one static language
 * setting, which picks the label language for the status. The class raises no change
 * notifications, so bound views do not update on their own when data or the language changes.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects7;

public class WeeklyUpdateItem
{
    public int    DbId             { get; set; }
    public string Code             { get; set; } = "";
    public string ProjectCode      { get; set; } = "";
    public string ProjectName      { get; set; } = "";
    public int    WeekNo           { get; set; }
    public string ActivityCode     { get; set; } = "";
    public string ActivityName     { get; set; } = "";
    public string ResponsibleCode  { get; set; } = "";
    public string ResponsibleName  { get; set; } = "";
    public DateTime? ReportDate    { get; set; }
    public decimal  PlannedPct     { get; set; }
    public decimal  ActualPct      { get; set; }
    public decimal  DeviationPct   { get; set; }
    public string DoneThisWeek      { get; set; } = "";
    public string PlannedNextWeek  { get; set; } = "";
    public string Obstacle         { get; set; } = "";
    public string MgmtSupport      { get; set; } = "";
    public string CorrectiveAction { get; set; } = "";
    public string Status           { get; set; } = "Open";
    public DateTime? CloseDate     { get; set; }
    public string Notes            { get; set; } = "";
    public bool   IsDeleted        { get; set; }

    /// <summary>
    /// Read once from App.Language when the type is first used and shared by every instance; only
    /// SetLanguage changes it afterwards.
    /// </summary>
    private static int _lang = App.Language;
    public static void SetLanguage(int lang) { _lang = lang; }

    /// <summary>
    /// A missing date shows a dash instead of an empty cell.
    /// </summary>
    public string DateDisplay      => ReportDate?.ToString("yyyy-MM-dd") ?? "—";
    public string CloseDateDisplay => CloseDate?.ToString("yyyy-MM-dd")  ?? "—";
    /// <summary>
    /// N1 gives one decimal digit and uses the current culture, so 12.345 becomes "12.3".
    /// </summary>
    public string PlannedDisplay   => PlannedPct.ToString("N1");
    public string ActualDisplay    => ActualPct.ToString("N1");
    public string DeviationDisplay => DeviationPct.ToString("N1");

    /// <summary>
    /// Zero counts as on track and shows green; -0.5 shows red.
    /// </summary>
    public string DeviationColor => DeviationPct >= 0 ? "#22C55E" : "#EF4444";
    public SolidColorBrush DeviationColorBrush
    {
        get
        {
            // If the hex string cannot be parsed, the brush falls back to gray.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(DeviationColor)); }
            catch { return new SolidColorBrush(Colors.Gray); }
        }
    }

    /// <summary>
    /// Any status other than InProgress or Closed, including an empty one, shows as Open; a
    /// language value of 0 picks Arabic, any other value picks English.
    /// </summary>
    public string StatusDisplay => Status switch
    {
        "InProgress" => _lang == 0 ? "قيد التنفيذ" : "In Progress",
        "Closed"     => _lang == 0 ? "مغلق"        : "Closed",
        _            => _lang == 0 ? "مفتوح"       : "Open"
    };
    /// <summary>
    /// This uses the same fallback as the label, so unknown statuses get the Open amber color.
    /// </summary>
    public string StatusColor => Status switch
    {
        "InProgress" => "#3B82F6",
        "Closed"     => "#22C55E",
        _            => "#F59E0B"
    };
    public SolidColorBrush StatusColorBrush
    {
        get
        {
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); }
            catch { return new SolidColorBrush(Colors.Gray); }
        }
    }
}

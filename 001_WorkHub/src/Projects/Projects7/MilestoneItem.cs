/*
 * Holds one milestone record and turns it into display values for a WPF view. Dates show as
 * yyyy-MM-dd or a dash. The Status string picks an Arabic or English label and a hex color, and
 * DeviationDays picks red or green. The language setting is static, so it is shared by every
 * instance.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects7;

public class MilestoneItem
{
    /// <summary>
    /// This is copied from App.Language when the type first initializes, so later changes take
    /// effect only through SetLanguage.
    /// </summary>
    private static int _lang = App.Language;

    public static void SetLanguage(int lang) => _lang = lang;

    public string Code            { get; set; } = "";
    public string ProjectCode     { get; set; } = "";
    public string ProjectName     { get; set; } = "";
    public string MilestoneName   { get; set; } = "";
    public string ResponsibleCode { get; set; } = "";
    public string ResponsibleName { get; set; } = "";
    /// <summary>
    /// Only InProgress, Achieved and Missed are matched below. Any other string, including this
    /// default, shows as Not Started in slate.
    /// </summary>
    public string Status          { get; set; } = "NotStarted";
    public string? Notes          { get; set; } = "";
    public int DbId               { get; set; }

    public DateTime? PlannedDate  { get; set; }
    public DateTime? ActualDate   { get; set; }

    public int DeviationDays      { get; set; }
    public bool IsContractual     { get; set; }

    // ── Display helpers ───────────────────────────────────────────────────────
    public string PlannedDateDisplay  => PlannedDate?.ToString("yyyy-MM-dd") ?? "—";
    public string ActualDateDisplay   => ActualDate?.ToString("yyyy-MM-dd")  ?? "—";
    public string ContractualDisplay  => IsContractual ? "✔" : "—";

    /// <summary>
    /// A language of 0 selects Arabic; any other value selects English.
    /// </summary>
    public string StatusDisplay => Status switch
    {
        "InProgress" => _lang == 0 ? "قيد التنفيذ" : "In Progress",
        "Achieved"   => _lang == 0 ? "تم تحقيقه"   : "Achieved",
        "Missed"     => _lang == 0 ? "فائت"        : "Missed",
        _            => _lang == 0 ? "لم يبدأ"      : "Not Started"
    };

    public string StatusColor => Status switch
    {
        "InProgress" => "#3B82F6",
        "Achieved"   => "#22C55E",
        "Missed"     => "#EF4444",
        _            => "#64748B"
    };

    public SolidColorBrush StatusColorBrush
    {
        get
        {
            // Each read builds a new brush. If the string does not parse, gray is returned.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); }
            catch { return new SolidColorBrush(Colors.Gray); }
        }
    }

    /// <summary>
    /// Only positive days turn red. For example, 3 gives #EF4444, while 0 or -2 gives green.
    /// </summary>
    public string DeviationColor => DeviationDays > 0 ? "#EF4444" : "#22C55E";

    public SolidColorBrush DeviationColorBrush
    {
        get
        {
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(DeviationColor)); }
            catch { return new SolidColorBrush(Colors.Gray); }
        }
    }
}

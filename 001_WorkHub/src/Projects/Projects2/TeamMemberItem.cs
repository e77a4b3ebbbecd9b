/*
 * Holds one project team member's stored fields and derives display text and badge brushes from
 * them for a WPF view. Every instance shares one static language flag, which is seeded from
 * App.Language and changed through SetLanguage.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects2;

public class TeamMemberItem : INotifyPropertyChanged
{
    public int    DbId          { get; set; }
    public string ProjectId     { get; set; } = "";
    public string EmpCode       { get; set; } = "";
    public string EmpName       { get; set; } = "";
    public string DeptName      { get; set; } = "";
    public string TeamRole      { get; set; } = "Member";
    public int    AllocationPct { get; set; } = 100;
    public string? Notes        { get; set; } = "";

    public DateTime? JoinDate   { get; set; }
    public int TasksCount { get; set; }
    public int TasksDone  { get; set; }

    // ── Arabic/English toggle ────────────────────────────────────────────────
    private static int _lang = App.Language;
    /// <summary>
    /// The flag is static, so one call switches the labels for every instance; RoleDisplay reads it
    /// each time it is evaluated, where 0 picks the Arabic label and any other value the English
    /// one.
    /// </summary>
    public static void SetLanguage(int lang) => _lang = lang;

    /// <summary>
    /// For example, an AllocationPct of 50 displays as "50%".
    /// </summary>
    public string AllocationDisplay => $"{AllocationPct}%";
    /// <summary>
    /// A missing JoinDate shows a dash instead of an empty cell.
    /// </summary>
    public string JoinDateDisplay   => JoinDate?.ToString("yyyy-MM-dd") ?? "—";

    /// <summary>
    /// An unlisted role, such as "Intern", is shown as its raw TeamRole text.
    /// </summary>
    public string RoleDisplay => TeamRole switch
    {
        "Manager"    => _lang == 0 ? "👨\u200D💼 مدير"    : "👨\u200D💼 Manager",
        "Lead"       => _lang == 0 ? "🏅 قائد"    : "🏅 Lead",
        "Senior"     => _lang == 0 ? "⭐ خبير"    : "⭐ Senior",
        "Member"     => _lang == 0 ? "👤 عضو"     : "👤 Member",
        "Consultant" => _lang == 0 ? "🎓 مستشار"  : "🎓 Consultant",
        _ => TeamRole
    };

    /// <summary>
    /// "Member" and unlisted roles fall to the same neutral default colour.
    /// </summary>
    public SolidColorBrush RoleBrush  => TeamRole switch
    {
        "Manager"    => TB("#FEF3C7"),
        "Lead"       => TB("#F3E8FF"),
        "Senior"     => TB("#DBEAFE"),
        "Consultant" => TB("#FFEDD5"),
        _            => TB("#F1F5F9"),
    };

    public SolidColorBrush RoleTextBrush => TeamRole switch
    {
        "Manager"    => TB("#92400E"),
        "Lead"       => TB("#6D28D9"),
        "Senior"     => TB("#1E40AF"),
        "Consultant" => TB("#9A3412"),
        _            => TB("#475569"),
    };

    /// <summary>
    /// Each call parses the hex string into a Color and builds a new brush.
    /// </summary>
    private static SolidColorBrush TB(string hex) =>
        new((Color)ColorConverter.ConvertFromString(hex));

    public event PropertyChangedEventHandler? PropertyChanged;
}

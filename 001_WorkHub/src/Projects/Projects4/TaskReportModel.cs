/*
 * Holds one task row for a report view. The plain settable fields are filled from outside, and the
 * read-only properties turn them into display text and WPF brushes each time they are read. The
 * display language is a static shared by all rows; it starts from App.Language and changes through
 * SetLanguage. A value of 0 picks Arabic text and any other value picks English.
 */
namespace Work_Hub.Projects.Projects4;
public class TaskReportItem : System.ComponentModel.INotifyPropertyChanged
{
    public string Code { get; set; } = "";
    public string NameAr { get; set; } = "";
    public string NameEn { get; set; } = "";
    public string ProjectName { get; set; } = "";
    public string AssignedName { get; set; } = "";
    public string PriorityName { get; set; } = "";
    public string PriorityIcon { get; set; } = "";
    public string PriorityColor { get; set; } = "#3B82F6";
    public string TaskStatus { get; set; } = "";
    public string DepCode { get; set; } = "";
    public string DepStatus { get; set; } = "";

    // Language sync
    private static int _lang = App.Language;
    /// <summary>
    /// Because _lang is static, this switches the language for every instance at once.
    /// </summary>
    public static void SetLanguage(int lang) => _lang = lang;

    // ═══ Computed display ═══
    public string DisplayName => _lang == 0
        ? (string.IsNullOrEmpty(NameAr) ? NameEn : NameAr)
        : (string.IsNullOrEmpty(NameEn) ? NameAr : NameEn);
    public System.DateTime? DueDate { get; set; }
    public string DueDateDisplay => DueDate?.ToString("yyyy-MM-dd") ?? "—";
    public decimal EstHours { get; set; }
    public decimal ActHours { get; set; }
    /// <summary>
    /// A zero or negative estimate shows a dash; otherwise F0 rounds both values, so ActHours 12.6
    /// with EstHours 20 gives "13/20".
    /// </summary>
    public string HoursDisplay => EstHours > 0
        ? $"{ActHours:F0}/{EstHours:F0}"
        : "—";
    public int CompletionPct { get; set; }
    public string CompletionDisplay => $"{CompletionPct}%";
    /// <summary>
    /// The percent is scaled to a bar width, so 100 gives 65 and 40 gives 26; values are not
    /// clamped.
    /// </summary>
    public double CompletionWidth => CompletionPct * 0.65; // max 65px

    /// <summary>
    /// Thresholds are tested from the top down: 80 or more is green, 50–79 amber, 25–49 orange and
    /// below 25 red.
    /// </summary>
    public System.Windows.Media.SolidColorBrush CompletionBrush =>
        CompletionPct >= 80 ? TB("#22C55E") :
        CompletionPct >= 50 ? TB("#F59E0B") :
        CompletionPct >= 25 ? TB("#F97316") : TB("#EF4444");

    public System.Windows.Media.SolidColorBrush PriorityBrush
    {
        get
        {
            // If ColorConverter cannot parse PriorityColor it throws, and the catch falls back to
            // the same blue as the default.
            try { return new(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(PriorityColor)); }
            catch { return TB("#3B82F6"); }
        }
    }

    // Status badge with emoji per state
    public string StatusDisplay => TaskStatus switch
    {
        "Todo"       => _lang == 0 ? "📝 للتنفيذ"  : "📝 Todo",
        "InProgress" => _lang == 0 ? "🔄 جاري"    : "🔄 Working",
        "Done"       => _lang == 0 ? "✅ مكتمل"     : "✅ Done",
        "Blocked"    => _lang == 0 ? "🔗 محظور"   : "🔗 Blocked",
        "OnHold"     => _lang == 0 ? "⏸\uFE0F متوقف"  : "⏸\uFE0F Hold",
        _            => TaskStatus
    };

    public System.Windows.Media.SolidColorBrush StatusBrush => TaskStatus switch
    {
        "Done"       => TB("#DCFCE7"),
        "InProgress" => TB("#DBEAFE"),
        "Blocked"    => TB("#F3E8FF"),
        "OnHold"     => TB("#FEF3C7"),
        _            => TB("#F1F5F9")
    };

    /// <summary>
    /// Each status pairs its text color with the matching StatusBrush background, and any unlisted
    /// status gets slate on light gray.
    /// </summary>
    public System.Windows.Media.SolidColorBrush StatusTextBrush => TaskStatus switch
    {
        "Done"       => TB("#166534"),
        "InProgress" => TB("#1E40AF"),
        "Blocked"    => TB("#6D28D9"),
        "OnHold"     => TB("#92400E"),
        _            => TB("#475569")
    };

    // Dependency
    public bool HasDep => !string.IsNullOrEmpty(DepCode);
    /// <summary>
    /// The check mark appears only when DepStatus is exactly "Done"; any other value, including
    /// empty, shows the lock.
    /// </summary>
    public string DepDisplay => HasDep
        ? (DepStatus == "Done" ? "✅ " + DepCode : "🔒 " + DepCode)
        : "—";

    // Days left — with emoji
    public int DaysLeft => DueDate.HasValue
        ? (DueDate.Value - System.DateTime.Today).Days : 0;
    /// <summary>
    /// The checks run in order: no date shows a dash, and a Done task shows a check whatever its
    /// date. Due today gives "!", and due two days ago gives DaysLeft -2, shown as "⚠️2-".
    /// </summary>
    public string DaysLeftDisplay => DueDate == null ? "—" :
        TaskStatus == "Done" ? "✅" :
        DaysLeft <= 0 ? (DaysLeft == 0 ? "!" : $"⚠\uFE0F{System.Math.Abs(DaysLeft)}-") : $"{DaysLeft}";

    /// <summary>
    /// Each call builds a new brush, so every read of a brush property allocates one.
    /// </summary>
    private static System.Windows.Media.SolidColorBrush TB(string hex) =>
        new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
}

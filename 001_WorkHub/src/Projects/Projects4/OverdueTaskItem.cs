/*
 * Holds one overdue task row for a WPF view and turns its stored fields into display text and
 * colour brushes. Text is Arabic when the shared static language is 0 and English otherwise, and
 * each property reads the language when it is evaluated. Every brush property builds a new brush
 * from a hex string on each read.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects4;

public class OverdueTaskItem : INotifyPropertyChanged
{
    /// <summary>
    /// Set from App.Language when the type is first used; SetLanguage replaces it for all items at
    /// once.
    /// </summary>
    private static int _lang = App.Language;

    public static void SetLanguage(int lang) => _lang = lang;

    public string Code { get; set; } = "";
    public string NameAr { get; set; } = "";
    public string NameEn { get; set; } = "";
    /// <summary>
    /// Falls back to the other language's name when the preferred one is empty, so language 1 with
    /// an empty NameEn shows NameAr.
    /// </summary>
    public string DisplayName => _lang == 0
        ? (string.IsNullOrEmpty(NameAr) ? NameEn : NameAr)
        : (string.IsNullOrEmpty(NameEn) ? NameAr : NameEn);

    public string ProjectName { get; set; } = "";
    public string AssignedName { get; set; } = "";

    public DateTime DueDate { get; set; }
    public string DueDateDisplay => DueDate.ToString("yyyy-MM-dd");

    /// <summary>
    /// Counts whole days from DueDate to today, so a task due three days ago gives 3 and a future
    /// date gives a negative number.
    /// </summary>
    public int DaysLate => (DateTime.Today - DueDate).Days;
    public string DaysLateDisplay => _lang == 0 ? $"{DaysLate} يوم" : $"{DaysLate}d";

    // Priority
    public string PriorityName { get; set; } = "";
    public string PriorityIcon { get; set; } = "";
    public string PriorityColor { get; set; } = "#3B82F6";
    public SolidColorBrush PriorityBrush
    {
        get
        {
            // An invalid or empty PriorityColor makes the conversion throw, so the default blue is
            // returned instead.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(PriorityColor)); }
            catch { return TB("#3B82F6"); }
        }
    }

    // Completion
    public int CompletionPct { get; set; }
    public string CompletionDisplay => $"{CompletionPct}%";
    /// <summary>
    /// Scales the percentage to a bar width, so 100% gives 65 and 40% gives 26.
    /// </summary>
    public double CompletionWidth => CompletionPct * 0.65;

    /// <summary>
    /// Checks the thresholds from the top: 80 and above is green, 50–79 is amber, 25–49 is orange
    /// and below 25 is red.
    /// </summary>
    public SolidColorBrush CompletionBrush => CompletionPct >= 80 ? TB("#22C55E")
        : CompletionPct >= 50 ? TB("#F59E0B")
        : CompletionPct >= 25 ? TB("#F97316")
        : TB("#EF4444");

    // Status
    public string TaskStatus { get; set; } = "";
    /// <summary>
    /// Any status string not listed is shown as it is, without translation.
    /// </summary>
    public string StatusDisplay => TaskStatus switch
    {
        "Todo" => _lang == 0 ? "📝 للتنفيذ" : "📝 Todo",
        "InProgress" => _lang == 0 ? "🔄 جاري" : "🔄 Working",
        "Blocked" => _lang == 0 ? "🔗 محظور" : "🔗 Blocked",
        "OnHold" => _lang == 0 ? "⏸️ متوقف" : "⏸️ Hold",
        _ => TaskStatus
    };
    public SolidColorBrush StatusBrush => TaskStatus switch
    {
        "InProgress" => TB("#DBEAFE"),
        "Blocked" => TB("#F3E8FF"),
        "OnHold" => TB("#FEF3C7"),
        _ => TB("#F1F5F9")
    };
    public SolidColorBrush StatusTextBrush => TaskStatus switch
    {
        "InProgress" => TB("#1E40AF"),
        "Blocked" => TB("#6D28D9"),
        "OnHold" => TB("#92400E"),
        _ => TB("#475569")
    };

    // Days late color
    public SolidColorBrush DaysLateBrush => DaysLate > 14 ? TB("#FEE2E2") : DaysLate > 6 ? TB("#FFEDD5") : TB("#FEF3C7");
    /// <summary>
    /// Uses the same bands as the background above (over 14 days, 7–14 days, 6 or fewer), each with
    /// its own text colour.
    /// </summary>
    public SolidColorBrush DaysLateTextBrush => DaysLate > 14 ? TB("#991B1B") : DaysLate > 6 ? TB("#9A3412") : TB("#92400E");

    // Dependency
    public string DepCode { get; set; } = "";
    public string DepStatus { get; set; } = "";
    public bool HasDep => !string.IsNullOrEmpty(DepCode);
    /// <summary>
    /// Shows a dash when there is no dependency code, a check mark when DepStatus is exactly "Done"
    /// and a lock for any other status.
    /// </summary>
    public string DepDisplay => !HasDep ? "—" : DepStatus == "Done" ? "✅ " + DepCode : "🔒 " + DepCode;

    /// <summary>
    /// Has no fallback, unlike PriorityBrush, so only valid hex literals may be passed.
    /// </summary>
    private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    public event PropertyChangedEventHandler? PropertyChanged;
}

/*
 * Holds one handover or snag record of a project and derives display text and colours from its raw
 * code fields. Dates, status, handover type and result are stored as plain values and translated
 * into labels on each read. A language flag shared by every instance picks Arabic labels when it
 * is 0 and English labels for any other value.
 */
namespace Work_Hub.Projects.Projects6;

// ─── Handover ────────────────────────────────────────────────────────────────
public class HandoverItem
{
    public string Code { get; set; } = "";
    public string ProjectCode { get; set; } = "";
    public string ProjectName { get; set; } = "";
    public string HandoverType { get; set; } = "";
    public string ConsultantName { get; set; } = "";
    public string EngineerCode { get; set; } = "";
    public string EngineerName { get; set; } = "";
    public string Location { get; set; } = "";
    public string SnagNote { get; set; } = "";
    public string ItemDesc { get; set; } = "";
    public string Responsible { get; set; } = "";
    public string ResponsibleName { get; set; } = "";
    public string Result { get; set; } = "";
    /// <summary>
    /// New items start as Open. Any status other than InProgress or Closed also shows the Open
    /// label and red colour, so "Pending" shows as Open in red.
    /// </summary>
    public string Status { get; set; } = "Open";
    public string Reference { get; set; } = "";
    public string Notes { get; set; } = "";
    public int DbId { get; set; }

    public System.DateTime? HandoverDate { get; set; }
    public System.DateTime? WarrantyStart { get; set; }
    public int WarrantyMonths { get; set; }
    /// <summary>
    /// A missing date shows as a dash rather than an empty string.
    /// </summary>
    public string HandoverDateDisplay => HandoverDate?.ToString("yyyy-MM-dd") ?? "—";
    public string WarrantyStartDisplay => WarrantyStart?.ToString("yyyy-MM-dd") ?? "—";

    public System.DateTime? DueDate { get; set; }
    public System.DateTime? CloseDate { get; set; }
    public int DelayDays { get; set; }
    public decimal HandoverPct { get; set; }

    public string DueDateDisplay => DueDate?.ToString("yyyy-MM-dd") ?? "—";
    public string CloseDateDisplay => CloseDate?.ToString("yyyy-MM-dd") ?? "—";
    /// <summary>
    /// Rounds to a whole number with no decimals, so 42.4 shows as "42".
    /// </summary>
    public string PctDisplay => HandoverPct.ToString("F0");

    public string StatusDisplay => Status switch
    {
        "InProgress" => _lang == 0 ? "قيد التنفيذ" : "In Progress",
        "Closed" => _lang == 0 ? "مغلق" : "Closed",
        _ => _lang == 0 ? "مفتوح" : "Open"
    };
    public string StatusColor => Status switch { "InProgress" => "#F59E0B", "Closed" => "#22C55E", _ => "#EF4444" };
    /// <summary>
    /// A new brush is built on each read. If the hex string fails to parse, the brush falls back to
    /// gray instead of throwing.
    /// </summary>
    public System.Windows.Media.SolidColorBrush StatusColorBrush
    { get { try { return new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(StatusColor)); } catch { return new(System.Windows.Media.Colors.Gray); } } }
    /// <summary>
    /// Unknown types give a dash in both languages rather than a translated label.
    /// </summary>
    public string TypeName => HandoverType switch
    {
        "Item" => _lang == 0 ? "بند" : "Item",
        "Partial" => _lang == 0 ? "مرحلي" : "Partial",
        "Preliminary" => _lang == 0 ? "ابتدائي" : "Preliminary",
        "Final" => _lang == 0 ? "نهائي" : "Final",
        _ => "—"
    };

    public string ResultName => Result switch
    {
        "Accepted" => _lang == 0 ? "مستلم" : "Accepted",
        "AcceptedWithNotes" => _lang == 0 ? "مستلم بملاحظات" : "Accepted with notes",
        "Rejected" => _lang == 0 ? "مرفوض" : "Rejected",
        _ => "—"
    };
    public string ResultColor => Result switch { "Accepted" => "#22C55E", "AcceptedWithNotes" => "#F59E0B", "Rejected" => "#EF4444", _ => "#64748B" };
    public System.Windows.Media.SolidColorBrush ResultColorBrush
    { get { try { return new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(string.IsNullOrWhiteSpace(ResultColor) ? "#64748B" : ResultColor)); } catch { return new(System.Windows.Media.Colors.Gray); } } }

    /// <summary>
    /// Read from App.Language once when the type is first used, and shared by all instances.
    /// </summary>
    private static int _lang = App.Language;
    /// <summary>
    /// Changes the labels for every item on their next read. No change notification is raised here,
    /// so values already shown are not refreshed.
    /// </summary>
    public static void SetLanguage(int lang) => _lang = lang;
}

/*
 * Stores one safety record and derives read-only display text and brushes from it. Dates show as
 * yyyy-MM-dd, or a dash when unset. Record type and status are translated through one static
 * language value shared by every instance: 0 gives Arabic, any other value gives English.
 */
using System;

namespace Work_Hub.Projects.Projects6;

public class SafetyItem
{
    public int DbId { get; set; }
    public string Code { get; set; } = "";
    public string ProjectCode { get; set; } = "";
    public string ProjectName { get; set; } = "";
    public string RecordType { get; set; } = "";        // Observation, NearMiss, Incident, Violation
    public string Location { get; set; } = "";
    public DateTime? SafetyDate { get; set; }
    public DateTime? DueDate { get; set; }
    public string Description { get; set; } = "";
    public string SeverityCode { get; set; } = "";
    public string SeverityName { get; set; } = "";
    public string SeverityColor { get; set; } = "#64748B";
    public string PersonInvolved { get; set; } = "";
    public string ImmediateAction { get; set; } = "";
    public string CorrectiveAction { get; set; } = "";
    public string ResponsibleCode { get; set; } = "";
    public string ResponsibleName { get; set; } = "";
    public DateTime? CloseDate { get; set; }
    public int DelayDays { get; set; }
    public string Notes { get; set; } = "";
    public string Status { get; set; } = "Open";        // Open, InProgress, Closed

    /// <summary>
    /// _lang starts from App.Language when the type initializes. Calling SetLanguage changes the
    /// text of every item on its next read.
    /// </summary>
    public static void SetLanguage(int lang) => _lang = lang;
    private static int _lang = App.Language;

    public string DateDisplay => SafetyDate?.ToString("yyyy-MM-dd") ?? "—";
    public string DueDateDisplay => DueDate?.ToString("yyyy-MM-dd") ?? "—";
    public string CloseDateDisplay => CloseDate?.ToString("yyyy-MM-dd") ?? "—";

    /// <summary>
    /// An empty or unrecognised RecordType shows a dash in both languages. StatusDisplay instead
    /// falls back to Open.
    /// </summary>
    public string RecordTypeDisplay => RecordType switch
    {
        "Observation" => _lang == 0 ? "ملاحظة" : "Observation",
        "NearMiss" => _lang == 0 ? "حادث وشيك" : "Near Miss",
        "Incident" => _lang == 0 ? "حادث" : "Incident",
        "Violation" => _lang == 0 ? "مخالفة" : "Violation",
        _ => "—"
    };

    public System.Windows.Media.SolidColorBrush SeverityColorBrush
    {
        // A blank SeverityColor uses the same slate default as the field initializer. A string
        // that ColorConverter cannot parse makes it throw, and the catch returns a gray brush.
        get { try { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(string.IsNullOrWhiteSpace(SeverityColor) ? "#64748B" : SeverityColor)); } catch { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray); } }
    }
    /// <summary>
    /// Any Status other than Closed or InProgress, including an empty one, displays as Open.
    /// </summary>
    public string StatusDisplay => Status switch
    {
        "Closed" => _lang == 0 ? "مغلق" : "Closed",
        "InProgress" => _lang == 0 ? "قيد المعالجة" : "In Progress",
        _ => _lang == 0 ? "مفتوح" : "Open"
    };
    /// <summary>
    /// The same fallback applies here, so an unrecognised Status is shown in the red used for Open.
    /// </summary>
    public string StatusColor => Status switch
    {
        "Closed" => "#22C55E",
        "InProgress" => "#F59E0B",
        _ => "#EF4444"
    };
    public System.Windows.Media.SolidColorBrush StatusColorBrush
    {
        get { try { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(StatusColor)); } catch { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray); } }
    }
}

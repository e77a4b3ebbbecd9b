/*
 * Holds one funding or purchase request and exposes read-only display properties for a WPF view.
 * These give localized priority and status labels, a formatted amount and date, and a status color
 * as both hex text and a brush. Every label's language comes from one static field shared by all
 * instances. SetLanguage therefore switches all items at once, and bindings show the change once
 * they re-read the properties.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects5;

/// <summary>
/// Funding / purchase-request record with display helpers for the UI.
/// </summary>
public class FundingItem
{
    public int    DbId          { get; set; }
    public string Code          { get; set; } = "";
    public string ProjectCode   { get; set; } = "";
    public string ProjectName   { get; set; } = "";
    public DateTime? RequestDate{ get; set; }
    public string RequestType   { get; set; } = "";
    public string Supplier      { get; set; } = "";
    public string Statement     { get; set; } = "";
    public decimal Amount       { get; set; }
    public DateTime? NeedDate   { get; set; }
    /// <summary>Low | Normal | Medium | High</summary>
    public string Priority      { get; set; } = "Normal";
    public string Justification { get; set; } = "";
    public string PaymentSource { get; set; } = "";

    /// <summary>Draft | Submitted | Approved | Rejected | OnHold</summary>
    public string Status        { get; set; } = "Draft";

    public string ApprovedBy    { get; set; } = "";
    public DateTime? ApprovalDate{ get; set; }
    public string Notes         { get; set; } = "";

    // ── Display Helpers ──

    public string AmountDisplay => Amount.ToString("N0");
    public string NeedDateDisplay => NeedDate?.ToString("yyyy-MM-dd") ?? "—";
    /// <summary>
    /// Any value other than the three listed, including Normal or empty, shows the Normal label.
    /// Language 0 selects Arabic and any other value selects English.
    /// </summary>
    public string PriorityDisplay => Priority switch
    {
        "High"   => _lang == 0 ? "عالية" : "High",
        "Low"    => _lang == 0 ? "منخفضة" : "Low",
        "Medium" => _lang == 0 ? "متوسطة" : "Medium",
        _        => _lang == 0 ? "عادية" : "Normal"
    };

    /// <summary>
    /// Unknown or empty status values display as Draft.
    /// </summary>
    public string StatusDisplay => Status switch
    {
        "Submitted" => _lang == 0 ? "مرفوع" : "Submitted",
        "Approved"  => _lang == 0 ? "معتمد" : "Approved",
        "Rejected"  => _lang == 0 ? "مرفوض" : "Rejected",
        "OnHold"    => _lang == 0 ? "معلّق" : "On Hold",
        _           => _lang == 0 ? "مسودة" : "Draft"
    };

    public string StatusColor => Status switch
    {
        "Submitted" => "#3B82F6",
        "Approved"  => "#22C55E",
        "Rejected"  => "#EF4444",
        "OnHold"    => "#F59E0B",
        _           => "#64748B"
    };

    /// <summary>
    /// Builds a new brush from StatusColor on each read. If the hex text cannot be parsed, it
    /// returns gray instead of throwing.
    /// </summary>
    public SolidColorBrush StatusColorBrush
    {
        get
        {
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)!); }
            catch { return new SolidColorBrush(Colors.Gray); }
        }
    }

    /// <summary>
    /// Set from App.Language when the type is first used. Later changes to App.Language are not
    /// seen unless SetLanguage is called.
    /// </summary>
    private static int _lang = App.Language;
    public static void SetLanguage(int lang) => _lang = lang;
}

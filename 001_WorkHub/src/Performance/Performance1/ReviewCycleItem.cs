/*
 * Holds one review cycle's fields for display and derives its status icon and background and
 * foreground brushes from the Status text, with any unlisted status getting a default icon and
 * colours.
 */
using System.Windows.Media;

namespace Work_Hub.Performance.Performance1;

public class ReviewCycleItem
{
    public int Year { get; set; }
    public string Code { get; set; } = "";
    public string AName { get; set; } = "";
    public string EName { get; set; } = "";
    public string CycleType { get; set; } = "";
    /// <summary>
    /// New items start as Planning, which no switch arm names, so they show the default icon and
    /// colours.
    /// </summary>
    public string Status { get; set; } = "Planning";
    public string DisplayName { get; set; } = "";
    public string YearType { get; set; } = "";
    public string StatusIcon => Status switch
    {
        "Active" => "🟢", "SelfReview" => "📝", "ManagerReview" => "👔",
        "Completed" => "✅", "Cancelled" => "❌", _ => "📋"
    };
    public string StatusDisplay { get; set; } = "";
    /// <summary>
    /// Each read builds new brushes, and matching is exact and case-sensitive.
    /// </summary>
    public SolidColorBrush StatusBg => Status switch
    {
        "Active" => ToBrush("#D1FAE5"), "SelfReview" => ToBrush("#FEF3C7"),
        "ManagerReview" => ToBrush("#DBEAFE"), "Completed" => ToBrush("#E0E7FF"),
        "Cancelled" => ToBrush("#FEE2E2"), _ => ToBrush("#F1F5F9")
    };
    public SolidColorBrush StatusFg => Status switch
    {
        "Active" => ToBrush("#16A34A"), "SelfReview" => ToBrush("#92400E"),
        "ManagerReview" => ToBrush("#0369A1"), "Completed" => ToBrush("#4338CA"),
        "Cancelled" => ToBrush("#DC2626"), _ => ToBrush("#64748B")
    };
    /// <summary>
    /// ConvertFromString parses the hex text and the result is cast to Color, so a malformed string
    /// throws.
    /// </summary>
    private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
}

/*
 * Holds one budget line's identifiers and amounts and turns them into read-only display values:
 * formatted numbers, a status label and a status color. The status text picks both the label and
 * the color, so "Over" and "Warning" are special and any other value counts as on budget. The
 * language is a static field shared by every row, so a SetLanguage call changes the labels of all
 * rows.
 */
namespace Work_Hub.Projects.Projects8;

public class BudgetItemRow
{
    /// <summary>
    /// Read on each StatusDisplay access, so rows created earlier also show labels in the new
    /// language.
    /// </summary>
    private static int _lang = App.Language;
    public static void SetLanguage(int lang) => _lang = lang;

    public int DbId { get; set; }
    public string Code { get; set; }            = "";
    public string ProjectCode { get; set; }     = "";
    public string ProjectName { get; set; }     = "";
    public string Wbs { get; set; }             = "";
    public string CostCode { get; set; }        = "";
    public string CategoryCode { get; set; }    = "";
    public string CategoryName { get; set; }    = "";
    public string ItemDesc { get; set; }        = "";
    public decimal BudgetAmount { get; set; }
    public decimal CommittedAmount { get; set; }
    public decimal ActualAmount { get; set; }
    public decimal RemainingAmount { get; set; }
    public decimal CostVariance { get; set; }
    public decimal Cpi { get; set; }
    public decimal EarnedValue { get; set; }
    /// <summary>
    /// Any value other than "Over" or "Warning", including this default, shows as on budget in
    /// green.
    /// </summary>
    public string Status { get; set; }          = "OnBudget";
    public string Notes { get; set; }           = "";

    // Display
    public string BudgetDisplay     => BudgetAmount.ToString("N2");
    public string CommittedDisplay  => CommittedAmount.ToString("N2");
    public string ActualDisplay     => ActualAmount.ToString("N2");
    public string RemainingDisplay  => RemainingAmount.ToString("N2");
    public string VarianceDisplay   => CostVariance.ToString("N2");
    public string EarnedDisplay        => EarnedValue.ToString("N2");
    /// <summary>
    /// F2 has no group separator while N2 does; in en-US, 1.056 gives "1.06" and 12345.6 gives
    /// "12,345.60".
    /// </summary>
    public string CpiDisplay           => Cpi.ToString("F2");
    /// <summary>
    /// A language of 0 gives the Arabic labels and any other value gives English.
    /// </summary>
    public string StatusDisplay     => Status switch
    {
        "Over" when _lang != 0    => "Over",
        "Warning" when _lang != 0 => "Warning",
        _ when _lang != 0         => "On Budget",
        _ => Status switch
        {
            "Over"    => "تجاوز",
            "Warning" => "تحذير",
            _         => "ضمن الميزانية",
        }
    };
    public string StatusColor       => Status switch
    {
        "Over"    => "#EF4444",
        "Warning" => "#F59E0B",
        _         => "#22C55E"
    };
    /// <summary>
    /// Makes a new brush on every read by parsing the hex string, and uses gray if parsing throws.
    /// </summary>
    public System.Windows.Media.SolidColorBrush StatusColorBrush
    {
        get
        {
            try { return new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(StatusColor)); }
            catch { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray); }
        }
    }
}

/*
 * Holds one bill-of-quantities line with its rates, costs and prices, and turns its quantity,
 * costs and status into display text and colours. Status wording depends on a static language
 * setting that all rows share. A call to SetLanguage therefore changes every row's StatusDisplay
 * the next time it is read.
 */
using System.Data.SqlClient;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;

using Microsoft.Win32;

namespace Work_Hub.Projects.Projects9;

public class BoqRow
{
    public string Code { get; set; } = "";
    public int DbId { get; set; }
    public string QuoteCode { get; set; } = "";
    public string Wbs { get; set; } = "";
    public string ItemCode { get; set; } = "";
    public string CategoryCode { get; set; } = "";
    public string CategoryName { get; set; } = "";
    public string ItemDesc { get; set; } = "";
    public string UnitCode { get; set; } = "";
    public string UnitName { get; set; } = "";
    public decimal Quantity { get; set; }
    public string ItemStatus { get; set; } = "Pending";
    public decimal MaterialRate { get; set; }
    public decimal LaborRate { get; set; }
    public decimal EquipmentRate { get; set; }
    public decimal SubcontractRate { get; set; }
    public decimal WastePct { get; set; }
    public decimal MaterialCost { get; set; }
    public decimal LaborCost { get; set; }
    public decimal EquipmentCost { get; set; }
    public decimal SubcontractCost { get; set; }
    public decimal DirectCost { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TotalPrice { get; set; }
    public string Notes { get; set; } = "";

    /// <summary>
    /// Read once from App.Language when the class is first used. A value of 0 selects the Arabic
    /// wording, and any other value selects English.
    /// </summary>
    private static int _lang = App.Language;
    public static void SetLanguage(int lang) => _lang = lang;

    /// <summary>
    /// The invariant culture keeps the same separators whatever the machine locale is, so 1234.5
    /// always shows as "1,234.50".
    /// </summary>
    public string QuantityDisplay => Quantity.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
    public string MaterialCostDisplay => MaterialCost.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
    public string LaborCostDisplay => LaborCost.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
    public string DirectCostDisplay => DirectCost.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Any status other than the three named ones, including "Pending" or an empty string, falls to
    /// the pending text.
    /// </summary>
    public string StatusDisplay => ItemStatus switch
    {
        "Priced"    => _lang == 0 ? "مسعّر"       : "Priced",
        "NeedQuote" => _lang == 0 ? "يتطلب عرض مورد" : "Need Quote",
        "NA"        => _lang == 0 ? "غير منطبق"   : "N/A",
        _           => _lang == 0 ? "قيد التسعير" : "Pending",
    };

    /// <summary>
    /// The cases match StatusDisplay, so an unrecognised status gets the same amber colour as
    /// pending.
    /// </summary>
    public string StatusColor => ItemStatus switch
    {
        "Priced"    => "#22C55E",
        "NeedQuote" => "#3B82F6",
        "NA"        => "#64748B",
        _           => "#F59E0B",
    };
    public SolidColorBrush StatusColorBrush
    {
        // If the colour string fails to convert, gray is returned instead of throwing.
        get { try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); } catch { return new SolidColorBrush(Colors.Gray); } }
    }
}

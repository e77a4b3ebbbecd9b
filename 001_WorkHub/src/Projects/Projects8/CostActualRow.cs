/*
 * Holds one actual cost entry and formats it for display: the date as yyyy-MM-dd or a dash, the
 * amount with two decimals, and the status as an Arabic or English label.
 */
using System;

namespace Work_Hub.Projects.Projects8;

// قيد تكلفة فعلية (cost_actuals)
public class CostActualRow
{
    /// <summary>
    /// Static, so SetLanguage switches the label language for every row at once; it starts from
    /// App.Language, and 0 selects Arabic.
    /// </summary>
    private static int _lang = App.Language;
    public static void SetLanguage(int lang) => _lang = lang;

    public int DbId { get; set; }
    public string Code { get; set; }             = "";
    public DateTime? EntryDate { get; set; }
    public string ProjectCode { get; set; }      = "";
    public string ProjectName { get; set; }      = "";
    public string CostCode { get; set; }         = "";
    public string CategoryCode { get; set; }     = "";
    public string CategoryName { get; set; }     = "";
    public string SupplierEmployee { get; set; } = "";
    public decimal Amount { get; set; }
    public string ReferenceNo { get; set; }      = "";
    public string Status { get; set; }           = "Recorded";   // Recorded, Paid
    public string Notes { get; set; }            = "";

    public string DateDisplay   => EntryDate?.ToString("yyyy-MM-dd") ?? "—";
    /// <summary>
    /// N2 follows the current culture, so 1234.5 shows as 1,234.50 under an English culture.
    /// </summary>
    public string AmountDisplay => Amount.ToString("N2");
    /// <summary>
    /// Only the exact value Paid gets the paid label; Recorded, any other text and an empty status
    /// all get the recorded label.
    /// </summary>
    public string StatusDisplay => Status == "Paid"
        ? (_lang == 0 ? "مدفوع" : "Paid")
        : (_lang == 0 ? "مُسجّل" : "Recorded");
}

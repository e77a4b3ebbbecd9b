/*
 * Holds one payment or receipt voucher for display. Stored properties carry the voucher data, and
 * computed properties turn it into ready-to-show text and colour. A static language index, shared
 * by every instance, picks Arabic or English wording; it starts from App.Language and can be
 * changed through SetLanguage.
 */
using System.Windows.Media;

namespace Work_Hub.Projects.Projects5;

/// <summary>سندات الصرف والقبض</summary>
public class VoucherItem
{
    public int VoucherNo { get; set; }
    public DateTime? Date { get; set; }
    public decimal Amount { get; set; }
    public decimal AmountBase { get; set; }
    public DateTime? ChequeDate { get; set; }
    /// <summary>
    /// Because the field is static, changing it affects every voucher at once. A value of 0 gives
    /// Arabic text and any other value gives English.
    /// </summary>
    private static int _lang = App.Language; public static void SetLanguage(int lang) => _lang = lang;
    /// <summary>
    /// The match is exact and case-sensitive, so any other Status value counts as active.
    /// </summary>
    public bool IsCancelled => Status == "Cancelled";
    public string DateDisplay => Date?.ToString("yyyy-MM-dd") ?? "—";
    public string AmountDisplay => $"{AmountInWords.Format(Amount, Decimals)} {Currency}";
    public string LinkDisplay => !string.IsNullOrEmpty(ShareUrl) ? "🔗" : "";
    /// <summary>
    /// Any method other than "Cheque" or "Transfer", including an empty one, is shown as cash.
    /// </summary>
    public string MethodDisplay => Method switch
    {
        "Cheque" => _lang==0?$"شيك {ChequeNo}":$"Cheque {ChequeNo}",
        "Transfer" => _lang==0?"تحويل بنكي":"Bank transfer",
        _ => _lang==0?"نقداً":"Cash"
    };
    public string StatusDisplay => IsCancelled ? (_lang==0?"ملغى":"Cancelled") : (_lang==0?"ساري":"Active");
    /// <summary>
    /// Builds a new brush on each read: red when the voucher is cancelled, green otherwise.
    /// </summary>
    public SolidColorBrush StatusColorBrush => new((Color)ColorConverter.ConvertFromString(IsCancelled ? "#EF4444" : "#22C55E"));
    public string Code { get; set; } = "";
    public string ProjectCode { get; set; } = "";
    public string ProjectName { get; set; } = "";
    public string ReceivableCode { get; set; } = "";
    public string ReceivedFrom { get; set; } = "";
    public string Currency { get; set; } = "";
    public decimal Rate { get; set; } = 1;
    public string Method { get; set; } = "Cash";
    public string ChequeNo { get; set; } = "";
    public string Bank { get; set; } = "";
    public string BeingFor { get; set; } = "";
    public string WordsAr { get; set; } = "";
    public string WordsEn { get; set; } = "";
    public string Status { get; set; } = "Active";
    public string CancelReason { get; set; } = "";
    public string ShareUrl { get; set; } = "";
    public int Decimals { get; set; } = 2;
}

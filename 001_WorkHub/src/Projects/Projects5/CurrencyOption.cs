namespace Work_Hub.Projects.Projects5;

// عملة في قائمة سند القبض (currencies)؛ IsBase = عملة الشركة الأساسية
public class CurrencyOption
{
    public string Code { get; set; } = "";
    public string NameAr { get; set; } = "";
    public string NameEn { get; set; } = "";
    /// <summary>
    /// Amount in this currency × Rate = amount in the base currency. The page loader replaces
    /// non-positive rates with 1.
    /// </summary>
    public decimal Rate { get; set; } = 1;
    public int Decimals { get; set; } = 2;
    public bool IsBase { get; set; }
    public string Display { get; set; } = "";
}

/*
 * Holds one text template for a request or acknowledgement, with Arabic and English names and
 * bodies. FontSize, Color, PageMarginCm and IsActive keep their initial values (13, a hex colour
 * string, 0.5 cm, true) until something assigns them.
 */
namespace Work_Hub.Employee.Employee2
{
    /// <summary>قالب نصي (طلب / إقرار) من جدول document_templates.</summary>
    public class TemplateItem
    {
        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public string BodyAr { get; set; } = "";
        public string BodyEn { get; set; } = "";
        public int FontSize { get; set; } = 13;
        public string Color { get; set; } = "#1F2937";
        public decimal PageMarginCm { get; set; } = 0.5m;
        public bool IsActive { get; set; } = true;
        public string DisplayName { get; set; } = "";
    }
}

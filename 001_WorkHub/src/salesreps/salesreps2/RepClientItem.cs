/*
 * Holds one sales rep's client row and derives display texts and colours from the stored fields.
 * Stored values are plain auto-properties; every computed property is recalculated on each read
 * from them and from a language value shared by all instances. The location helpers count a client
 * as located only when both coordinates are present and non-zero, e.g. (0, 31.07) gives a dash and
 * an empty URL. LocationDisplay follows the current culture's number format, while the maps URL
 * and clipboard text always use a dot. Priority and status map known codes to localized labels and
 * colour pairs, falling back to the raw code and grey.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps2
{
    /// <summary>
    /// نموذج عرض العميل في شاشة إدارة عملاء المندوبين
    /// </summary>
    public class RepClientItem : System.ComponentModel.INotifyPropertyChanged
    {
        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string RepId { get; set; } = "";
        public string RepName { get; set; } = "";
        public string SubsidiaryName { get; set; } = "";
        public string ClientNameAr { get; set; } = "";
        public string ClientNameEn { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Address { get; set; } = "";
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public string TerritoryCode { get; set; } = "";
        public string TerritoryName { get; set; } = "";
        public int VisitsCount { get; set; }
        public DateTime? LastVisit { get; set; }
        public string Priority { get; set; } = "Normal";
        public string ClientStatus { get; set; } = "Active";
        public string Notes { get; set; } = "";

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The language is static, so SetLanguage switches the name, priority and status texts for
        /// every item at once; it starts from App.Language when the type is first used.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;
        static int _lang = Work_Hub.App.Language;
        /// <summary>
        /// Prefers the name in the current language and falls back to the other one, e.g. in
        /// English with ClientNameEn empty it returns ClientNameAr; both empty give an empty
        /// string.
        /// </summary>
        public string ClientName
        {
            get
            {
                if (_lang == 0)
                    return !string.IsNullOrEmpty(ClientNameAr) ? ClientNameAr : ClientNameEn;
                return !string.IsNullOrEmpty(ClientNameEn) ? ClientNameEn : ClientNameAr;
            }
        }

        /// <summary>
        /// A missing visit date shows as an em dash, otherwise the date without time.
        /// </summary>
        public string LastVisitDisplay => LastVisit?.ToString("yyyy-MM-dd") ?? "—";

        /// <summary>
        /// هل يوجد موقع جغرافي للعميل (خط طول/عرض صحيحين)
        /// </summary>
        public bool HasLocation =>
            Latitude.HasValue && Longitude.HasValue &&
            Latitude.Value != 0 && Longitude.Value != 0;

        /// <summary>
        /// نص الموقع المعروض في الجدول (مثل "29.54, 31.07")
        /// </summary>
        public string LocationDisplay => HasLocation
            ? $"{Latitude!.Value:0.######}, {Longitude!.Value:0.######}"
            : "—";

        /// <summary>
        /// رابط خرائط جوجل للعميل (فارغ إذا لا يوجد موقع)
        /// </summary>
        public string MapsUrl => HasLocation
            ? $"https://www.google.com/maps/search/?api=1&query={Latitude!.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)},{Longitude!.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}"
            : "";

        /// <summary>
        /// نص قابل للنسخ (خط العرض + الطول)
        /// </summary>
        public string LocationClipboard => HasLocation
            ? $"{Latitude!.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)},{Longitude!.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}"
            : "";

        /// <summary>
        /// Unknown priority codes are shown as stored; VIP has the same text in both languages.
        /// </summary>
        public string PriorityDisplay => Priority switch
        {
            "VIP" => "⭐ VIP",
            "High" => _lang == 0 ? "🔴 عالية" : "🔴 High",
            "Normal" => _lang == 0 ? "🟢 عادية" : "🟢 Normal",
            "Low" => _lang == 0 ? "🔵 منخفضة" : "🔵 Low",
            _ => Priority
        };

        /// <summary>
        /// Background and text brushes form matching pairs per priority, e.g. High gives a light
        /// red background with dark red text; unknown codes get slate grey.
        /// </summary>
        public System.Windows.Media.SolidColorBrush PriorityBrush => Priority switch
        {
            "VIP" => TB("#FEF3C7"),
            "High" => TB("#FEE2E2"),
            "Normal" => TB("#DCFCE7"),
            "Low" => TB("#DBEAFE"),
            _ => TB("#F1F5F9")
        };

        public System.Windows.Media.SolidColorBrush PriorityTextBrush => Priority switch
        {
            "VIP" => TB("#92400E"),
            "High" => TB("#991B1B"),
            "Normal" => TB("#166534"),
            "Low" => TB("#1E40AF"),
            _ => TB("#475569")
        };

        /// <summary>
        /// Codes are matched case-sensitively, so "active" falls through and displays unchanged.
        /// </summary>
        public string StatusDisplay => ClientStatus switch
        {
            "Active" => _lang == 0 ? "✅ نشط" : "✅ Active",
            "Inactive" => _lang == 0 ? "⏸️ متوقف" : "⏸️ Inactive",
            "Prospect" => _lang == 0 ? "🎯 محتمل" : "🎯 Prospect",
            "Lost" => _lang == 0 ? "❌ مفقود" : "❌ Lost",
            _ => ClientStatus
        };

        /// <summary>
        /// Inactive shares its background with unknown statuses and differs from them only in text
        /// colour.
        /// </summary>
        public System.Windows.Media.SolidColorBrush StatusBrush => ClientStatus switch
        {
            "Active" => TB("#DCFCE7"),
            "Inactive" => TB("#F1F5F9"),
            "Prospect" => TB("#FEF3C7"),
            "Lost" => TB("#FEE2E2"),
            _ => TB("#F1F5F9")
        };

        public System.Windows.Media.SolidColorBrush StatusTextBrush => ClientStatus switch
        {
            "Active" => TB("#166534"),
            "Inactive" => TB("#64748B"),
            "Prospect" => TB("#92400E"),
            "Lost" => TB("#991B1B"),
            _ => TB("#475569")
        };

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on every call, so each property read returns
        /// a fresh brush instance.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush TB(string hex)
        {
            return new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        }
    }
}

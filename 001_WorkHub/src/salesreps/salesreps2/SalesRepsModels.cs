/*
 * Holds one sales rep's data for list and grid binding, plus read-only display properties that
 * turn the active flag and rep type into localized text and colours. A static language index
 * shared by every instance chooses Arabic (0) or English (any other value) whenever a display
 * property is read.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps2
{
    /// <summary>
    /// نموذج عرض مندوب المبيعات في القائمة والجدول.
    /// مستقل عن الـ API لسهولة الربط.
    /// </summary>
    public class SalesRepItem : INotifyPropertyChanged
    {
        public int DbId { get; set; }
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public string DeptName { get; set; } = "";
        public string SubsidiaryId { get; set; } = "";     // FK → subsidiaries(sub_code)
        public string SubsidiaryName { get; set; } = "";  // JOIN من subsidiaries.sub_name
        /// <summary>
        /// Unlike the other strings this has no default, so it stays null until assigned.
        /// </summary>
        public string TerritoryId { get; set; }      // FK → territories
        public string TerritoryName { get; set; } = "";
        /// <summary>
        /// RepTypeDisplay maps the five known codes to labelled text and shows any other code
        /// unchanged.
        /// </summary>
        public string RepType { get; set; } = "Field";
        public string Phone { get; set; } = "";
        public string CarPlate { get; set; } = "";
        public string DrivingLicense { get; set; } = "";
        public bool IsActive { get; set; } = true;
        public bool CanViewAllClients { get; set; }
        public int ClientsCount { get; set; }
        public int VisitsCount { get; set; }
        public string Notes { get; set; } = "";

        // ── Language static ────────────────────────────────────
        private static int _lang = App.Language;
        /// <summary>
        /// Changing the language affects every instance at once, because the field is static.
        /// Bindings show the new text only when they read the property again.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;

        // ── Display properties — لا يدوس عليهم القاعدة العامة ──
        public string RepTypeDisplay => RepType switch
        {
            "Field" => _lang == 0 ? "🚗 ميداني" : "🚗 Field",
            "Telesales" => _lang == 0 ? "📞 هاتفي" : "📞 Telesales",
            "Hybrid" => _lang == 0 ? "🔄 مختلط" : "🔄 Hybrid",
            "Promo" => _lang == 0 ? "📣 دعاية" : "📣 Promo",
            "Distribution" => _lang == 0 ? "🚚 توزيع" : "🚚 Distribution",
            _ => RepType
        };

        public string ActiveDisplay => IsActive
            ? (_lang == 0 ? "✅ نشط" : "✅ Active")
            : (_lang == 0 ? "❌ غير نشط" : "❌ Inactive");

        /// <summary>
        /// This is paired with ActiveTextBrush so the background and text colours match the same
        /// state.
        /// </summary>
        public SolidColorBrush ActiveBrush => IsActive
            ? TB("#DCFCE7")   // أخضر فاتح — نشط
            : TB("#FEE2E2");  // أحمر فاتح — غير نشط

        public SolidColorBrush ActiveTextBrush => IsActive
            ? TB("#166534")
            : TB("#991B1B");

        /// <summary>
        /// Each call parses the hex string and creates a new brush, so every read of a brush
        /// property allocates one.
        /// </summary>
        private static SolidColorBrush TB(string hex) =>
            new(
                (System.Windows.Media.Color)(
                    System.Windows.Media.ColorConverter.ConvertFromString(hex)));

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}

/*
 * Holds one visit type record for WPF binding, turning its stored hex color and flags into brushes
 * and localized display text. One static language value, shared by every item, picks English text
 * when nonzero and Arabic when zero. It starts from App.Language and changes only through
 * SetLanguage. The Color string is parsed again on each read of ColorBrush.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps1
{
    public class VisitTypeItem : System.ComponentModel.INotifyPropertyChanged
    {
        // ── خصائص البيانات ────────────────────────────────────────────
        public string Code { get; set; } = "";
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public string Color { get; set; } = "#F59E0B";
        public bool RequiresGps { get; set; } = true;
        public bool IsActive { get; set; } = true;
        public string Notes { get; set; } = "";
        public int DbId { get; set; }
        public int VisitsCount { get; set; }
        /// <summary>
        /// Read once when the type is first used, so a later change to App.Language reaches items
        /// only through SetLanguage.
        /// </summary>
        private static int _lang = App.Language;
        public static void SetLanguage(int lang) { _lang = lang; }

        // ── Bindable properties ───────────────────────────────────────
        public System.Windows.Media.SolidColorBrush ColorBrush
        {
            get
            {
                // A Color string that can't be parsed makes the conversion throw, so the brush
                // falls back to the same default as the Color property.
                try
                {
                    return new System.Windows.Media.SolidColorBrush(
                               (System.Windows.Media.Color)(System.Windows.Media.ColorConverter
                                   .ConvertFromString(Color)));
                }
                catch { return TB("#F59E0B"); }
            }
        }

        /// <summary>
        /// Any nonzero language value gives English text; zero gives Arabic.
        /// </summary>
        public string RequiresGpsDisplay =>
            RequiresGps
                ? (_lang != 0 ? "📍 Yes" : "📍 نعم")
                : (_lang != 0 ? "— No" : "— لا");

        public string ActiveDisplay =>
            IsActive
                ? (_lang != 0 ? "✅ Active" : "✅ نشط")
                : (_lang != 0 ? "❌ Inactive" : "❌ غير نشط");

        public System.Windows.Media.SolidColorBrush ActiveBrush =>
            IsActive ? TB("#DCFCE7") : TB("#FEE2E2");

        public System.Windows.Media.SolidColorBrush ActiveTextBrush =>
            IsActive ? TB("#166534") : TB("#991B1B");

        /// <summary>
        /// Parses without a guard, so within this class it is only given fixed hex literals.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)(System.Windows.Media.ColorConverter
                .ConvertFromString(hex)));
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}

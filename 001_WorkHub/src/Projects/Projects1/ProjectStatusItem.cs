/*
 * Models one project status for data binding: raw fields for code, Arabic and English names, hex
 * color, active and final flags, database id, notes, sort order and project count, plus computed
 * display values. A private static language value, shared by every instance, picks Arabic or
 * English text. It starts from App.Language and changes only through SetLanguage, which affects
 * all instances at once. Color properties build a new brush from a hex string on each read.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


//============================== فئات البيانات ==================================
namespace Work_Hub.Projects.Projects1
{
    // ===========================================================================
    // PROJECT STATUS ITEM — نموذج حالة المشروع
    // ===========================================================================

    public class ProjectStatusItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // ── متغير اللغة الداخلي ──────────────────────────────────────────────
        private static int _lang = App.Language;   // مُهيَّأ مباشرة من App.Language

        /// <summary>
        /// يضبط لغة العرض لجميع العناصر
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;   // 0=AR, أي قيمة أخرى=EN

        // ── خصائص البيانات الخام ─────────────────────────────────────────────
        public string Code { get; set; } = "";
        /// <summary>
        /// DisplayName falls back to the other language when the preferred name is empty, so with
        /// _lang set to 1 and NameEn set to "" it returns NameAr.
        /// </summary>
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        /// <summary>
        /// The default value must match the fallback used in ColorBrush, so an unset status and a
        /// malformed one look the same.
        /// </summary>
        public string Color { get; set; } = "#64748B";
        public bool IsActive { get; set; } = true;
        public int DbId { get; set; }
        public string Notes { get; set; } = "";
        public int SortOrder { get; set; }
        public bool IsFinal { get; set; }

        public int ProjectsCount { get; set; }

        // ── حسب اللغة الحالية ────────────────────────────────────────────────
        public string DisplayName => (_lang != 0)
            ? (string.IsNullOrEmpty(NameEn) ? NameAr : NameEn)
            : (string.IsNullOrEmpty(NameAr) ? NameEn : NameAr);

        // ── Brush للخلفية ─────────────────────────────────────────────────────
        public System.Windows.Media.SolidColorBrush ColorBrush
        {
            get
            {
                // Any exception from parsing, such as an empty or malformed Color, is caught and
                // yields the default color brush instead.
                try
                {
                    return new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(Color));
                }
                catch { return TB("#64748B"); }
            }
        }

        // ── عرض نهائي ────────────────────────────────────────────────────────
        public string IsFinalDisplay => IsFinal ? "🏁" : "—";

        /// <summary>
        /// This follows the same language rule as DisplayName: 0 gives Arabic, and any other value
        /// gives English.
        /// </summary>
        public string ActiveDisplay => IsActive ? (_lang != 0 ? "✅ Active" : "✅ نشط") : (_lang != 0 ? "❌ Inactive" : "❌ غير نشط");
        
        public System.Windows.Media.SolidColorBrush ActiveBrush => IsActive
            ? TB("#DCFCE7")
            : TB("#FEE2E2");

        public System.Windows.Media.SolidColorBrush ActiveTextBrush => IsActive
            ? TB("#166534")
            : TB("#991B1B");

        /// <summary>
        /// There is no try here, so a bad hex string throws. It is only called with constant
        /// literals.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
    }
}

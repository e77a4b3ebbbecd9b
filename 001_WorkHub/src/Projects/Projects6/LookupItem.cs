/*
 * One row of a lookup dictionary, holding bilingual names, a color string and an active flag, with
 * ready-to-display text and a brush for binding. The language choice is static and shared, so
 * calling SetLanguage switches DisplayName and ActiveDisplay for every item at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects6
{
    // ═══════════════════════════════════════════════════════════════════════════
    // LookupItem — صف في أي قاموس (اسم + لون + حالة)
    // ═══════════════════════════════════════════════════════════════════════════
    public class LookupItem
    {
        public int    DbId      { get; set; }
        public string Code      { get; set; } = "";
        public string NameAr    { get; set; } = "";
        public string NameEn    { get; set; } = "";
        public string Color     { get; set; } = "#0EA5E9";
        public bool   IsActive  { get; set; } = true;
        public string? Notes    { get; set; } = "";
        public int    SortOrder { get; set; }

        /// <summary>
        /// Read once from App.Language when the type initializes; any nonzero value selects English
        /// text and zero selects Arabic.
        /// </summary>
        private static int _lang = App.Language;

        public static void SetLanguage(int lang) => _lang = lang;
        /// <summary>
        /// Falls back to the other language when the preferred name is empty: in English mode with
        /// NameEn "" it shows NameAr.
        /// </summary>
        public string DisplayName => _lang != 0
            ? (string.IsNullOrEmpty(NameEn) ? NameAr : NameEn)
            : (string.IsNullOrEmpty(NameAr) ? NameEn : NameAr);
        public string ActiveDisplay => IsActive
            ? (_lang != 0 ? "Active" : "نشط")
            : (_lang != 0 ? "Inactive" : "معطّل");
        /// <summary>
        /// Builds a new brush on every read; a Color string the converter rejects gives gray
        /// instead of an exception.
        /// </summary>
        public System.Windows.Media.SolidColorBrush ColorBrush
        {
            get
            {
                try
                {
                    return new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(Color));
                }
                catch
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
            }
        }
    }
}

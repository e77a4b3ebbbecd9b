/*
 * Holds one task priority row for display in the grid and the edit form. DisplayName picks a name
 * in the shared language and falls back to the other name, and ColorBrush turns the stored color
 * text into a brush.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects1
{
    public class TaskPriorityItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one SetLanguage call switches DisplayName for every item.
        /// </summary>
        static int _lang = App.Language;
        public static void SetLanguage(int lang) => _lang = lang;

        public string Code { get; set; } = "";
        public int DbId { get; set; }
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public string Icon    { get; set; } = "🔵";
        public string Color   { get; set; } = "#3B82F6";
        public int SortOrder  { get; set; }
        public string Notes   { get; set; } = "";
        public int TasksCount { get; set; }

        /// <summary>
        /// With language 0, NameAr "" and NameEn "High", the result is "High".
        /// </summary>
        public string DisplayName => _lang == 0
            ? (!string.IsNullOrEmpty(NameAr) ? NameAr : NameEn)
            : (!string.IsNullOrEmpty(NameEn) ? NameEn : NameAr);

        public SolidColorBrush ColorBrush
        {
            // Color text that cannot be parsed still yields the default brush instead of an error.
            get { try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(Color)); } catch { return TB("#3B82F6"); } }
        }

        static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}

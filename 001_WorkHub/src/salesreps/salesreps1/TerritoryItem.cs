/*
 * Holds one sales territory row for display, adding read-only properties that choose the name,
 * status label and status colours from one language code shared by every item.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps1
{
    public class TerritoryItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Static and read once from App.Language, so a later language change reaches every item
        /// only through SetLanguage.
        /// </summary>
        private static int _lang = App.Language;
        public static void SetLanguage(int lang) => _lang = lang;

        public int DbId           { get; set; }
        public string Code        { get; set; } = "";
        public string NameAr      { get; set; } = "";
        public string NameEn      { get; set; } = "";
        /// <summary>
        /// Language 0 prefers NameAr and any other value prefers NameEn, each falling back to the
        /// other when empty; with language 0, NameAr "" and NameEn "North", the result is "North".
        /// </summary>
        public string Name        => _lang == 0
                                        ? (string.IsNullOrEmpty(NameAr) ? NameEn : NameAr)
                                        : (string.IsNullOrEmpty(NameEn) ? NameAr : NameEn);
        public string City        { get; set; } = "";
        public string ParentCode  { get; set; } = "";  // for hierarchy
        public string ParentName  { get; set; } = "";
        public int RepsCount      { get; set; }
        public int ClientsCount   { get; set; }
        public bool IsActive      { get; set; } = true;
        public string Notes       { get; set; } = "";

        public string ActiveDisplay =>
            IsActive
                ? (_lang == 0 ? "✅ نشط"     : "✅ Active")
                : (_lang == 0 ? "❌ غير نشط" : "❌ Inactive");
        public SolidColorBrush ActiveBrush     => IsActive ? TB("#DCFCE7") : TB("#FEE2E2");
        public SolidColorBrush ActiveTextBrush => IsActive ? TB("#166534") : TB("#991B1B");
        /// <summary>
        /// Parses the hex string on every call, so each read of ActiveBrush or ActiveTextBrush
        /// builds a new brush.
        /// </summary>
        static SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}

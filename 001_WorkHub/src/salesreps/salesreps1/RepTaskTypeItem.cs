/*
 * Row model for a rep task type: settable fields are paired with computed display strings and
 * brushes derived from IsActive, RequiresPhoto and RequiresSignature, and localized through one
 * language code shared by every instance.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using Work_Hub.Models;
using Work_Hub.Services;
using Work_Hub.Helpers;
using Work_Hub;

namespace Work_Hub.salesreps.salesreps1
{
    public class RepTaskTypeItem : INotifyPropertyChanged
    {
        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public bool IsActive { get; set; } = true;
        public bool RequiresPhoto { get; set; } = false;
        public bool RequiresSignature { get; set; } = false;
        public string Notes { get; set; } = "";
        public int UsageCount { get; set; } = 0;

        public static void SetLanguage(int lang) => _lang = lang;
        /// <summary>
        /// Static, so SetLanguage switches the language for all items at once; it starts from
        /// App.Language.
        /// </summary>
        static int _lang = App.Language;

        /// <summary>
        /// Any nonzero language code gives English text, while 0 gives Arabic.
        /// </summary>
        public string RequiresPhotoDisplay =>
            RequiresPhoto  ? (_lang!=0 ? "📷 Yes" : "📷 نعم") : (_lang!=0 ? "— No" : "— لا");
        public string RequiresSignatureDisplay =>
            RequiresSignature ? (_lang!=0 ? "✍️ Yes" : "✍️ نعم") : (_lang!=0 ? "— No" : "— لا");
        public string ActiveDisplay =>
            IsActive ? (_lang!=0 ? "✅ Active" : "✅ نشط") : (_lang!=0 ? "❌ Inactive" : "❌ غير نشط");
        /// <summary>
        /// Background for the status badge, paired with ActiveTextBrush for its text.
        /// </summary>
        public SolidColorBrush ActiveBrush =>
            IsActive ? TB("#DCFCE7") : TB("#FEE2E2");
        public SolidColorBrush ActiveTextBrush =>
            IsActive ? TB("#166534") : TB("#991B1B");

        /// <summary>
        /// Builds a new brush on every call.
        /// </summary>
        static SolidColorBrush TB(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}

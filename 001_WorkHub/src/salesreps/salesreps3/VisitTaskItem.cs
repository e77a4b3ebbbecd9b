/*
 * Models one row of a visit task list for data binding, holding ids, photo and signature flags,
 * notes and a status string. Status text and background and foreground brushes are derived from
 * that status on each read. Setting TaskStatus raises change notifications for it and its three
 * derived properties, so bound views refresh them together.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps3
{
    /// <summary>
    /// Represents a single task row in the visit task list.
    /// </summary>
    public class VisitTaskItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every row: 0 selects the Arabic labels and any other value English. Changing
        /// it raises no notification, so shown rows keep old text until their status is set again.
        /// </summary>
        private static int _lang = App.Language;
        public static void SetLanguage(int lang) => _lang = lang;
        public int DbId { get; set; }

        /// <summary>
        /// Plain auto-properties raise no notification, so the display glyphs update only when the
        /// row is rebound.
        /// </summary>
        public bool ReqPhoto  { get; set; }
        public bool ReqSign   { get; set; }

        // ── Display properties ─────────────────────────────────────────────────

        public string ReqPhotoDisplay => ReqPhoto ? "📷" : "—";
        public string ReqSignDisplay  => ReqSign  ? "✍\uFE0F" : "—";

        /// <summary>Display text for the StatusDisplay block shown in the right column.</summary>
        public string StatusDisplay => TaskStatus switch
        {
            "Done"    => _lang == 0 ? "✅ تم"     : "✅ Done",
            "Partial" => _lang == 0 ? "🔶 جزئي"  : "🔶 Partial",
            "NotDone" => _lang == 0 ? "❌ لم يتم"  : "❌ Not Done",
            "Pending" => _lang == 0 ? "⏳ معلق"   : "⏳ Pending",
            _         => TaskStatus
        };

        /// <summary>Background brush for the StatusDisplay block.</summary>
        public SolidColorBrush StatusBrush => TaskStatus switch
        {
            "Done"    => TB("#DCFCE7"),
            "Partial" => TB("#FEF3C7"),
            "NotDone" => TB("#FEE2E2"),
            _         => TB("#F1F5F9")
        };

        /// <summary>Text foreground brush for the StatusDisplay block.</summary>
        public SolidColorBrush StatusTextBrush => TaskStatus switch
        {
            "Done"    => TB("#166534"),
            "Partial" => TB("#92400E"),
            "NotDone" => TB("#991B1B"),
            _         => TB("#64748B")
        };

        /// <summary>
        /// Parses the hex on every call, so each read of a brush property yields a new brush.
        /// </summary>
        private static SolidColorBrush TB(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        public event PropertyChangedEventHandler? PropertyChanged;

        public string VisitDbId   { get; set; } = "";
        public string TaskTypeId  { get; set; } = "";
        public string TaskTypeName { get; set; } = "";
        /// <summary>
        /// Starting as "Pending" through the field raises no notification at construction.
        /// </summary>
        private string _taskStatus = "Pending";
        public string TaskStatus
        {
            get => _taskStatus;
            set
            {
                _taskStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TaskStatus)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusDisplay)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusBrush)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusTextBrush)));
            }
        }
        public string Notes       { get; set; } = "";
    }
}

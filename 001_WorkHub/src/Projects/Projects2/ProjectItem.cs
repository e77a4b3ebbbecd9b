using System;
using System.Windows.Media;
using WPF = System.Windows;

namespace Work_Hub.Projects.Projects2
{
    /// <summary>
    /// Holds one project's data and derives the display values that bindings read; the derived
    /// properties compute fresh on every get.
    /// </summary>
    public class ProjectItem : System.ComponentModel.INotifyPropertyChanged
    {
        public int    DbId          { get; set; }
        public string Code          { get; set; } = "";
        public string NameAr        { get; set; } = "";
        public string NameEn        { get; set; } = "";
        public string Description   { get; set; } = "";
        public string CategoryId    { get; set; } = "";
        public string CategoryName  { get; set; } = "";
        public string StatusId      { get; set; } = "";
        public string StatusName    { get; set; } = "";
        public string StatusColor   { get; set; } = "#64748B";
        public string ManagerCode   { get; set; } = "";
        public string ManagerName   { get; set; } = "";
        public string ClientName    { get; set; } = "";
        public DateTime? StartDate  { get; set; }
        public DateTime? EndDate    { get; set; }
        public decimal Budget       { get; set; }
        public int CompletionPct    { get; set; }
        public string Notes         { get; set; } = "";
        public int TasksTotal       { get; set; }
        public int TasksDone        { get; set; }

        public static void SetLanguage(int lang) { _lang = lang; }
        /// <summary>
        /// Shared by every instance and seeded from App.Language; 0 selects the Arabic name and
        /// text, any other value selects English.
        /// </summary>
        private static int _lang = App.Language;

        /// <summary>
        /// Falls back to the other language's name when the preferred one is empty, so a project
        /// named only in English still shows in Arabic mode.
        /// </summary>
        public string DisplayName =>
            _lang == 0
            ? (string.IsNullOrEmpty(NameAr) ? NameEn : NameAr)
            : (string.IsNullOrEmpty(NameEn) ? NameAr : NameEn);

        public string StartDateDisplay => StartDate?.ToString("yyyy-MM-dd") ?? "—";
        public string EndDateDisplay   => EndDate?.ToString("yyyy-MM-dd")   ?? "—";
        /// <summary>
        /// Shows done over total, e.g. 3 of 8 gives "3/8"; with no tasks it shows a dash.
        /// </summary>
        public string TasksDisplay     => TasksTotal > 0 ? $"{TasksDone}/{TasksTotal}" : "—";
        public string CompletionDisplay => $"{CompletionPct}%";

        // Width of progress bar filled portion (70px at 100%)
        public double CompletionWidth => CompletionPct * 0.70;

        public SolidColorBrush StatusColorBrush
        {
            // A null or unparseable StatusColor falls back to the default slate grey instead of
            // throwing.
            get { try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); } catch { return TB("#64748B"); } }
        }

        /// <summary>
        /// Checked from the top threshold down: 85 gives green, 60 amber, 30 orange and 24 red.
        /// </summary>
        public SolidColorBrush CompletionBrush =>
            CompletionPct >= 80 ? TB("#22C55E") :
            CompletionPct >= 50 ? TB("#F59E0B") :
            CompletionPct >= 25 ? TB("#F97316") : TB("#EF4444");

        /// <summary>
        /// The whole-day difference from today, e.g. an end date three days past gives -3; without
        /// an end date it is 0.
        /// </summary>
        public int DaysLeft =>
            EndDate.HasValue ? (EndDate.Value - DateTime.Today).Days : 0;

        public string DaysLeftDisplay
        {
            get
            {
                // This guard keeps the 0 that DaysLeft returns for a missing date from showing as
                // "Today".
                if (!EndDate.HasValue) return "—";
                int d = DaysLeft;
                return d > 0
                    ? (_lang != 0 ? $"{d}d" : $"{d} يوم")
                    : d == 0
                        ? (_lang != 0 ? "Today"  : "اليوم")
                        : (_lang != 0 ? $"-{Math.Abs(d)}d" : $"متأخر {Math.Abs(d)}");
            }
        }

        /// <summary>
        /// Unlike StatusColorBrush, this has no fallback, so it is only given fixed colour
        /// literals.
        /// </summary>
        private static SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }
}

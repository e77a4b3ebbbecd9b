/*
 * Holds one project's summary figures for a list row and derives its display text, colours and bar
 * width from them. Raw values are plain settable properties; every computed property is
 * recalculated on each read, and language-dependent text follows one static flag shared by all
 * items, changed through SetLanguage.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects4
{
    public class ProjectSummaryItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Code { get; set; } = "";
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public DateTime? EndDate { get; set; }
        public string CategoryName { get; set; } = "";
        public string StatusName { get; set; } = "";
        public string StatusColor { get; set; } = "#64748B";
        public string ManagerName { get; set; } = "";
        public int PhasesCount { get; set; }
        public int TeamCount { get; set; }
        public int TasksTotal { get; set; }
        public int TasksDone { get; set; }
        public decimal EstHours { get; set; }
        public decimal ActHours { get; set; }
        public int CompletionPct { get; set; }

        public static void SetLanguage(int lang) => _lang = lang;
        /// <summary>
        /// Shared by every instance and read on each access, so calling SetLanguage affects
        /// existing items the next time they are read; zero selects Arabic text.
        /// </summary>
        private static int _lang = App.Language;

        /// <summary>
        /// Falls back to the other language's name when the preferred one is empty.
        /// </summary>
        public string DisplayName => _lang != 0
            ? (!string.IsNullOrEmpty(NameEn) ? NameEn : NameAr)
            : (!string.IsNullOrEmpty(NameAr) ? NameAr : NameEn);

        public string EndDateDisplay => EndDate?.ToString("yyyy-MM-dd") ?? "—";
        public string PhasesDisplay => PhasesCount > 0 ? PhasesCount.ToString() : "—";
        public string TasksDisplay => TasksTotal > 0 ? $"{TasksDone}/{TasksTotal}" : "—";
        public string HoursDisplay => EstHours > 0 ? $"{ActHours:F0}/{EstHours:F0}" : "—";
        public string CompletionDisplay => $"{CompletionPct}%";
        /// <summary>
        /// Scales 0–100 to 0–70; for example, 50% gives 35.
        /// </summary>
        public double CompletionWidth => CompletionPct * 0.7; // 0-70 max width for bar

        public SolidColorBrush StatusBrush
        {
            get
            {
                // An empty or unparsable colour string falls back to the default slate brush.
                try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); }
                catch { return TB("#64748B"); }
            }
        }

        public SolidColorBrush CompletionBrush
        {
            get
            {
                // Thresholds are checked from high to low; for example, 60 fails 80 but passes 50,
                // giving amber.
                if (CompletionPct >= 80) return TB("#22C55E");
                if (CompletionPct >= 50) return TB("#F59E0B");
                if (CompletionPct >= 25) return TB("#F97316");
                return TB("#EF4444");
            }
        }

        /// <summary>Days remaining until end date. Negative = overdue.</summary>
        public int DaysLeft
        {
            get
            {
                if (!EndDate.HasValue) return 0;
                // Days truncates toward zero, so an end time earlier today yields 0 rather than
                // -1.
                return (EndDate.Value - DateTime.Today).Days;
            }
        }

        /// <summary>Display string for days left / overdue.</summary>
        public string DaysLeftDisplay
        {
            get
            {
                if (!EndDate.HasValue) return "—";
                // Checked before the day count, so a completed project past its end date shows the
                // check mark instead of an overdue warning.
                if (StatusName.Contains("مكتمل") || StatusName.Contains("Completed")) return "✅";
                int d = DaysLeft;
                if (d == 0) return _lang != 0 ? "Today!" : "اليوم!";
                // Shows the magnitude; for example, d = -3 gives "⚠️ -3d" in English.
                if (d < 0) return _lang != 0 ? $"⚠️ -{Math.Abs(d)}d" : $"⚠️ {Math.Abs(d)}-";
                return _lang != 0 ? $"{d}d" : $"{d} يوم";
            }
        }

        private static SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
    }
}

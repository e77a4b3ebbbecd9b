/*
 * Holds one project phase's stored fields and derives ready-to-bind display values from them, so
 * views can show names, dates, duration, progress bars and status badges without converters. Text
 * choices read a language flag shared by every instance. Changing that flag through SetLanguage
 * affects only values read afterwards.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects2
{
    // ==========================================
    //  ViewModel: مرحلة
    // ==========================================
    public class PhaseItem : INotifyPropertyChanged
    {
        public string ProjectId { get; set; } = "";
        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        public int SortOrder { get; set; }
        public string PhaseStatus { get; set; } = "Planned"; // Planned | InProgress | Completed | OnHold
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int CompletionPct { get; set; }
        public string Notes { get; set; } = "";

        // ===== Language-aware display (no converter needed) =====
        private static int _lang = App.Language;
        /// <summary>
        /// _lang is first read from App.Language when the type is initialised; this setter changes
        /// it for all phases at once, with zero selecting Arabic and any other value English.
        /// </summary>
        public static void SetLanguage(int lang) { _lang = lang; }

        /// <summary>
        /// Prefers the current language's name and falls back to the other when it is null or
        /// empty, so a phase with only NameAr still shows text in English mode.
        /// </summary>
        public string DisplayName => _lang != 0
            ? (string.IsNullOrEmpty(NameEn) ? NameAr : NameEn)
            : (string.IsNullOrEmpty(NameAr) ? NameEn : NameAr);

        public string StartDateDisplay => StartDate?.ToString("yyyy-MM-dd") ?? "—";
        public string EndDateDisplay => EndDate?.ToString("yyyy-MM-dd") ?? "—";
        /// <summary>
        /// Whole days between the dates, e.g. 1 to 11 March gives 10; a missing date gives 0.
        /// </summary>
        public int DurationDays => StartDate.HasValue && EndDate.HasValue
            ? (EndDate.Value - StartDate.Value).Days : 0;
        /// <summary>
        /// Zero or negative durations, such as same-day or reversed dates, show a dash.
        /// </summary>
        public string DurationDisplay => DurationDays > 0
            ? (_lang != 0 ? $"{DurationDays}d" : $"{DurationDays} يوم")
            : "—";
        public string CompletionDisplay => $"{CompletionPct}%";
        /// <summary>
        /// e.g. 40% gives 30.
        /// </summary>
        public double CompletionWidth => CompletionPct * 0.75; // width within 75px bar

        public System.Windows.Media.SolidColorBrush CompletionBrush
        {
            get
            {
                // Checked from the top: 85 gives green, 60 amber, 30 orange, and anything under 25
                // red.
                if (CompletionPct >= 80) return TB("#22C55E");
                if (CompletionPct >= 50) return TB("#F59E0B");
                if (CompletionPct >= 25) return TB("#F97316");
                return TB("#EF4444");
            }
        }

        /// <summary>
        /// Unrecognised status values fall through and are shown as their raw text.
        /// </summary>
        public string StatusDisplay => PhaseStatus switch
        {
            "Planned" => _lang != 0 ? "📋 Planned" : "📋 مخطط",
            "InProgress" => _lang != 0 ? "🔄 In Progress" : "🔄 جاري",
            "Completed" => _lang != 0 ? "✅ Completed" : "✅ مكتمل",
            "OnHold" => _lang != 0 ? "⏸\uFE0F On Hold" : "⏸\uFE0F متوقف",
            _ => PhaseStatus
        };

        /// <summary>
        /// Unknown statuses get the same colours as Planned, here and in StatusTextBrush.
        /// </summary>
        public System.Windows.Media.SolidColorBrush StatusBrush => PhaseStatus switch
        {
            "Completed" => TB("#DCFCE7"),
            "InProgress" => TB("#DBEAFE"),
            "OnHold" => TB("#FEF3C7"),
            "Planned" => TB("#F1F5F9"),
            _ => TB("#F1F5F9")
        };

        public System.Windows.Media.SolidColorBrush StatusTextBrush => PhaseStatus switch
        {
            "Completed" => TB("#166534"),
            "InProgress" => TB("#1E40AF"),
            "OnHold" => TB("#92400E"),
            "Planned" => TB("#475569"),
            _ => TB("#475569")
        };

        /// <summary>
        /// Parses a hex colour string and builds a new brush on every call.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Lets WPF bindings subscribe, as INotifyPropertyChanged requires.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}

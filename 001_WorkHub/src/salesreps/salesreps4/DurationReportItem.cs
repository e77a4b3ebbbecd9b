/*
 * Holds one row of a visit-duration report per client and representative, and turns its raw values
 * into display text and WPF brushes for binding. Average visit minutes choose one of three colour
 * tiers, the priority string chooses a label and a colour pair, and a static language setting
 * shared by every row decides whether labels are Arabic or English.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
// ═══════════════════════════════════════════════════════════════
//  DURATION REPORT PAGE — تقرير مدة زيارات المناديب
// ═══════════════════════════════════════════════════════════════
namespace Work_Hub.salesreps.salesreps4
{
    public class DurationReportItem : INotifyPropertyChanged
    {
        public string ClientName { get; set; } = "";
        public int VisitsCount { get; set; }
        public string RepName { get; set; } = "";
        public int TotalMinutes { get; set; }
        public int AvgMinutes { get; set; }
        public int MaxMinutes { get; set; }
        public int MinMinutes { get; set; }
        public string TerritoryName { get; set; } = "";
        public string Priority { get; set; } = "Normal";
        public DateTime? LastVisit { get; set; }

        // عرض LastVisit كنص
        public string LastVisitDisplay => LastVisit?.ToString("yyyy-MM-dd") ?? "—";

        /// <summary>
        /// Read from App.Language once when the type is first used; SetLanguage changes it for
        /// every row, and the new labels appear the next time PriorityDisplay is read.
        /// </summary>
        private static int _lang = App.Language;
        public static void SetLanguage(int lang) => _lang = lang;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Three tiers: 30 or more, 15 to 29, below 15; AvgMinutes 20 picks the middle tier, and
        /// AvgTextBrush uses the same cut-offs.
        /// </summary>
        public SolidColorBrush AvgBrush =>
            AvgMinutes >= 30 ? TB("#DCFCE7") : AvgMinutes >= 15 ? TB("#FEF3C7") : TB("#FEE2E2");
        public SolidColorBrush AvgTextBrush =>
            AvgMinutes >= 30 ? TB("#166534") : AvgMinutes >= 15 ? TB("#92400E") : TB("#991B1B");
        /// <summary>
        /// Language 0 gives Arabic labels and any other value gives English, VIP reads the same in
        /// both, and an unknown priority is shown as stored.
        /// </summary>
        public string PriorityDisplay => Priority switch
        {
            "VIP" => "⭐ VIP",
            "High" => _lang == 0 ? "🔴 عالية" : "🔴 High",
            "Normal" => _lang == 0 ? "🟢 عادية" : "🟢 Normal",
            "Low" => _lang == 0 ? "🔵 منخفضة" : "🔵 Low",
            _ => Priority
        };
        public SolidColorBrush PriorityBrush => Priority switch
        {
            "VIP" => TB("#FEF3C7"),
            "High" => TB("#FEE2E2"),
            "Normal" => TB("#DCFCE7"),
            "Low" => TB("#DBEAFE"),
            _ => TB("#F1F5F9")
        };
        public SolidColorBrush PriorityTextBrush => Priority switch
        {
            "VIP" => TB("#92400E"),
            "High" => TB("#991B1B"),
            "Normal" => TB("#166534"),
            "Low" => TB("#1E40AF"),
            _ => TB("#475569")
        };

        /// <summary>
        /// Parses the hex text and builds a new brush on every property read.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new(
            (Color)ColorConverter.ConvertFromString(hex));
    }
}

/*
 * Holds one territory's visit, client, rep and task counts for display and derives text and
 * colours from them. Each computed property recalculates on every read, and zero denominators show
 * "—" instead of a number.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DocumentFormat.OpenXml.ExtendedProperties;
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Export;
using Stimulsoft.Report.Print;
using Work_Hub;

namespace Work_Hub.salesreps.salesreps4
{
    public class TerritoryPerfItem : INotifyPropertyChanged
    {
        public string TerritoryName { get; set; } = "";
        public int RepsCount { get; set; }
        public string City { get; set; } = "";
        public int ClientsCount { get; set; }
        public int VisitsCount { get; set; }
        public int CompletedCount { get; set; }
        public int AvgDuration { get; set; }

        /// <summary>
        /// Minutes are shown with an Arabic suffix, and zero means no duration.
        /// </summary>
        public string AvgDurationDisplay => AvgDuration > 0 ? $"{AvgDuration} د" : "—";

        // ── المهام ──
        public int TasksTotal { get; set; }
        public int TasksDone { get; set; }

        public string TasksDisplay => TasksTotal > 0 ? $"{TasksDone}/{TasksTotal}" : "—";

        // ── حسابات ──
        public decimal CompletionRate => VisitsCount > 0 ? Math.Round((decimal)CompletedCount / VisitsCount * 100, 0) : 0;
        /// <summary>
        /// CompletionRate rounds to a whole percent; for example, 7 completed of 9 visits gives
        /// 77.78, shown as "78%".
        /// </summary>
        public string CompletionDisplay => VisitsCount > 0 ? $"{CompletionRate}%" : "—";

        /// <summary>
        /// Decimal Math.Round rounds midpoints to even, so 25 clients over 4 reps gives 6.25, shown
        /// as "6.2".
        /// </summary>
        public string ClientsPerRepDisplay => RepsCount > 0 ? Math.Round((decimal)ClientsCount / RepsCount, 1).ToString("F1") : "—";
        public string VisitsPerRepDisplay => RepsCount > 0 ? Math.Round((decimal)VisitsCount / RepsCount, 1).ToString("F1") : "—";

        /// <summary>
        /// A rate of 80 or more is green and 60 to 79 is amber. Anything lower is red, including 0
        /// when there are no visits.
        /// </summary>
        public SolidColorBrush CompletionBrush => CompletionRate switch { >= 80 => TB("#DCFCE7"), >= 60 => TB("#FEF3C7"), _ => TB("#FEE2E2") };
        public SolidColorBrush CompletionTextBrush => CompletionRate switch { >= 80 => TB("#166534"), >= 60 => TB("#92400E"), _ => TB("#991B1B") };
        /// <summary>
        /// Builds a new brush from a hex string on every call.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

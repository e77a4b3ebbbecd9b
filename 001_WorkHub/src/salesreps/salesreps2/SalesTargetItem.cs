/*
 * Holds one sales rep's target and actual figures and turns them into percentage rates, display
 * strings and colour brushes for binding. Every derived property is computed on each read from the
 * settable fields, so nothing is cached or stored.
 */
using Microsoft.Win32;
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps2
{
    // ══════════════════════════════════════════════════════════════════════
    //  MODEL  — one rep's target data
    // ══════════════════════════════════════════════════════════════════════
    public class SalesTargetItem : INotifyPropertyChanged
    {
        public int DbId { get; set; }
        public int TargetVisits { get; set; }
        public int ActualVisits { get; set; }
        public int TargetNewClients { get; set; }
        public int ActualNewClients { get; set; }
        public decimal TargetAmount { get; set; }

        /// <summary>
        /// A target of zero or less shows a dash instead of a number.
        /// </summary>
        public string TargetAmountDisplay => TargetAmount > 0 ? TargetAmount.ToString("N0") : "—";

        /// <summary>
        /// A zero target gives 0 rather than dividing by zero; for example, 7 actual of 8 target
        /// visits gives 87.5.
        /// </summary>
        public decimal VisitRate => TargetVisits > 0
            ? Math.Round((decimal)ActualVisits / TargetVisits * 100m, 1) : 0m;
        public string VisitRateDisplay => $"{VisitRate}%";

        public decimal OverallRate
        {
            get
            {
                // Averages only the rates whose targets are above zero, so an unset target doesn't
                // drag the result down. For example, visits 87.5 and clients 50.0 average 68.75,
                // which rounds to 68.8; if neither target is set, the result is 0.
                decimal sum = 0; int cnt = 0;
                if (TargetVisits > 0) { sum += VisitRate; cnt++; }
                if (TargetNewClients > 0) { sum += Math.Round((decimal)ActualNewClients / TargetNewClients * 100m, 1); cnt++; }
                return cnt == 0 ? 0m : Math.Round(sum / cnt, 1);
            }
        }
        public string OverallDisplay => $"{OverallRate}%";

        public SolidColorBrush VisitRateBrush => RateBrush(VisitRate);
        public SolidColorBrush VisitRateTextBrush => RateTextBrush(VisitRate);
        public SolidColorBrush OverallBrush => RateBrush(OverallRate);
        public SolidColorBrush OverallTextBrush => RateTextBrush(OverallRate);

        /// <summary>
        /// Bands are checked from the top: 100 and up, 75 to under 100, 50 to under 75, then below
        /// 50. The text brush uses the same bands.
        /// </summary>
        private SolidColorBrush RateBrush(decimal r) => r >= 100m ? TB("#DCFCE7") : r >= 75m ? TB("#FEF3C7") : r >= 50m ? TB("#FFEDD5") : TB("#FEE2E2");
        private SolidColorBrush RateTextBrush(decimal r) => r >= 100m ? TB("#166534") : r >= 75m ? TB("#92400E") : r >= 50m ? TB("#9A3412") : TB("#991B1B");
        /// <summary>
        /// Parses the hex colour string and builds a new brush on every call.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(hex)!);

        public event PropertyChangedEventHandler? PropertyChanged;

        public string RepId { get; set; } = "";
        public string RepName { get; set; } = "";
        public string SubsidiaryName { get; set; } = "";
        public string TerritoryName { get; set; } = "";
        public string Notes { get; set; } = "";
    } // SalesTargetItem

} // namespace Work_Hub.salesreps.salesreps2

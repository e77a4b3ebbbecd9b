/*
 * Holds one sales rep's target and actual visit and client counts and derives from them the
 * differences, percentage rates, display strings and brushes a WPF view binds to. Each derived
 * value is recomputed from the settable counts on every read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps4
{
    // ═════════════════════════════════════════
    //  DATA MODELS
    // ═════════════════════════════════════════
    public class TargetVsActualItem : INotifyPropertyChanged
    {
        public string RepName { get; set; } = "";
        public string TerritoryName   { get; set; } = "";
        public string SubsidiaryName { get; set; } = "";

        public int TargetVisits { get; set; }
        public int ActualVisits { get; set; }
        public int VisitDiff    => ActualVisits - TargetVisits;
        /// <summary>
        /// A zero difference gets a plus sign, e.g. 8 actual against 8 target shows "+0"; negatives
        /// carry their own minus.
        /// </summary>
        public string VisitDiffDisplay => VisitDiff < 0 ? $"{VisitDiff}"  : $"+{VisitDiff}";
        /// <summary>
        /// Actual over target as a whole percentage, e.g. 7 of 9 gives 77.78, rounded to 78; a zero
        /// target yields 0 instead of dividing by zero, and the display shows a dash.
        /// </summary>
        public decimal VisitRate => TargetVisits > 0
            ? System.Math.Round((decimal)ActualVisits / TargetVisits * 100, 0) : 0;
        public string VisitRateDisplay => TargetVisits > 0 ? $"{VisitRate}%" : "—";

        public int TargetClients  { get; set; }
        public int ActualClients  { get; set; }
        public decimal ClientRate => TargetClients > 0
            ? System.Math.Round((decimal)ActualClients / TargetClients * 100, 0) : 0;
        public string ClientRateDisplay => TargetClients > 0 ? $"{ClientRate}%" : "—";

        public decimal TargetAmount { get; set; }
        public string TargetAmountDisplay => TargetAmount > 0
            ? TargetAmount.ToString("N0") : "—";

        /// <summary>
        /// Averages only rates whose target is positive, e.g. visit 78 and client 50 give 64; with
        /// no targets it is 0. TargetAmount plays no part.
        /// </summary>
        public decimal OverallRate
        {
            get
            {
                var rates = new List<decimal>();
                if (TargetVisits  > 0) rates.Add(VisitRate);
                if (TargetClients > 0) rates.Add(ClientRate);
                return rates.Count > 0
                    ? System.Math.Round(rates.Sum() / rates.Count, 0)
                    : 0;
            }
        }
        public string OverallDisplay => $"{OverallRate}%";

        public SolidColorBrush VisitRateBrush      => RBrush(VisitRate);
        public SolidColorBrush VisitRateTextBrush  => RTBrush(VisitRate);
        public SolidColorBrush ClientRateBrush     => RBrush(ClientRate);
        public SolidColorBrush ClientRateTextBrush => RTBrush(ClientRate);
        public SolidColorBrush OverallBrush        => RBrush(OverallRate);
        public SolidColorBrush OverallTextBrush    => RTBrush(OverallRate);

        /// <summary>
        /// Four bands: at least 100, 75, 50, and below; RTBrush uses the same cut-offs so text
        /// matches its background.
        /// </summary>
        private SolidColorBrush RBrush(decimal r) => r >= 100 ? TB("#DCFCE7") :
                                                       r >= 75  ? TB("#FEF3C7") :
                                                       r >= 50  ? TB("#FFEDD5") : TB("#FEE2E2");

        private SolidColorBrush RTBrush(decimal r) => r >= 100 ? TB("#166534") :
                                                        r >= 75  ? TB("#92400E") :
                                                        r >= 50  ? TB("#9A3412") : TB("#991B1B");

        /// <summary>
        /// Builds a new brush on every call.
        /// </summary>
        private static SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        public event PropertyChangedEventHandler PropertyChanged;
    }

}

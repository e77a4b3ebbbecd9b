/*
 * Holds one progress log entry for a WPF list, and turns its stored date, percentages, hours and
 * approval status into display text and brushes through computed getters.
 */
using App = Work_Hub.App;
using System;
using System.ComponentModel;
using System.Windows.Media;
namespace Work_Hub.Projects.Projects3
{
    public class ProgressLogItem : INotifyPropertyChanged
    {
        public int      RowId       { get; set; }
        public string   DbId        { get; set; } = "";
        public DateTime ProgressDate{ get; set; }
        public string   DateDisplay => ProgressDate.ToString("yyyy-MM-dd");

        public int    OldPct  { get; set; }
        public int    NewPct  { get; set; }
        public string OldPctDisplay => $"{OldPct}%";
        public string NewPctDisplay => $"{NewPct}%";
        /// <summary>
        /// A signed difference: OldPct 60 and NewPct 45 give -15, shown as "-15%" with the red
        /// change brushes, while an unchanged value shows "+0%".
        /// </summary>
        public int    Change  => NewPct - OldPct;
        public string ChangeDisplay => Change >= 0 ? $"+{Change}%" : $"{Change}%";

        public decimal HoursSpent { get; set; }
        public string  HoursDisplay => HoursSpent > 0 ? $"{HoursSpent:F1}h" : "—";

        public string UserName  { get; set; } = "";
        public string Notes     { get; set; } = "";

        public string ApprovalStatus { get; set; } = "";
        /// <summary>
        /// Static initializer, so App.Language is read once; 0 selects Arabic labels, any other
        /// value English.
        /// </summary>
        public static int Lang = App.Language;
        /// <summary>
        /// Any status other than Pending or Returned, including the empty default, shows as
        /// approved.
        /// </summary>
        public string ApprovalDisplay => ApprovalStatus switch
        {
            "Pending"  => Lang == 0 ? "⏳ بانتظار الاعتماد" : "⏳ Pending",
            "Returned" => Lang == 0 ? "↩ مُعاد"             : "↩ Returned",
            _          => Lang == 0 ? "✅ معتمد"            : "✅ Approved"
        };
        public SolidColorBrush ApprovalBrush => ApprovalStatus switch
        {
            "Pending"  => TB("#C2410C"),
            "Returned" => TB("#991B1B"),
            _          => TB("#166534"),
        };

        // Mini progress bar (max 86px)
        public double ProgressWidth => NewPct * 0.86;
        /// <summary>
        /// Arms are tested from the highest threshold down, so 79 is amber, 80 green, below 25 red.
        /// </summary>
        public SolidColorBrush ProgressBrush => NewPct switch
        {
            >= 80 => TB("#22C55E"),
            >= 50 => TB("#F59E0B"),
            >= 25 => TB("#F97316"),
            _     => TB("#EF4444"),
        };

        public SolidColorBrush ChangeBrush  => Change > 0 ? TB("#DCFCE7") : Change == 0 ? TB("#F1F5F9") : TB("#FEE2E2");
        public SolidColorBrush ChangeTextBrush => Change > 0 ? TB("#166534") : Change == 0 ? TB("#475569") : TB("#991B1B");

        /// <summary>
        /// Builds a new brush on every call, so each getter read allocates one.
        /// </summary>
        private static SolidColorBrush TB(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}

/*
 * Holds one goal's data for a WPF list view and turns its plain Priority and Status strings into
 * display values. Switch expressions map each string to an icon or to background and foreground
 * brushes, and any unmatched value falls to a neutral default. Every brush property builds a new
 * brush on each read.
 */
namespace Work_Hub.Performance.Performance2
{
    public class GoalItem
    {
        public string GoalCode { get; set; }
        /// <summary>
        /// A null GoalCode concatenates as empty, giving just "#".
        /// </summary>
        public string CodeText => "#" + GoalCode;
        public string GoalTitle { get; set; } = "";

        public string EmpName { get; set; } = "";
        public string Priority { get; set; } = "Medium";
        public string Status { get; set; } = "NotStarted";
        public string StatusDisplay { get; set; } = "";

        /// <summary>
        /// Matching is exact and case-sensitive, so "high" or "Medium" both land on the default
        /// yellow icon.
        /// </summary>
        public string PriorityIcon => Priority switch
        {
            "High" => "🔴",
            "Low" => "🟢",
            _ => "🟡"
        };

        public System.Windows.Media.SolidColorBrush PriorityBg => Priority switch
        {
            "High" => ToBrush("#FEE2E2"),
            "Low" => ToBrush("#D1FAE5"),
            _ => ToBrush("#FEF3C7")
        };

        public System.Windows.Media.SolidColorBrush StatusBg => Status switch
        {
            "InProgress" => ToBrush("#DBEAFE"),
            "OnTrack" => ToBrush("#D1FAE5"),
            "AtRisk" => ToBrush("#FEF3C7"),
            "Completed" => ToBrush("#E0E7FF"),
            "Cancelled" => ToBrush("#FEE2E2"),
            _ => ToBrush("#F1F5F9")
        };

        public System.Windows.Media.SolidColorBrush StatusFg => Status switch
        {
            "InProgress" => ToBrush("#0369A1"),
            "OnTrack" => ToBrush("#16A34A"),
            "AtRisk" => ToBrush("#92400E"),
            "Completed" => ToBrush("#4338CA"),
            "Cancelled" => ToBrush("#DC2626"),
            _ => ToBrush("#64748B")
        };

        /// <summary>
        /// ConvertFromString returns an object, so it is cast to Color before wrapping it in a
        /// brush.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush ToBrush(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
    }
}

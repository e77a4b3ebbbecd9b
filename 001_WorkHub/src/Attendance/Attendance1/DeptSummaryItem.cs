/*
 * Holds one department's attendance totals for a dashboard row and derives display strings, an
 * attendance percentage and colour brushes from them; the percentage drives both brush properties.
 */
namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>
    /// DTO for department summary rows in the dashboard.
    /// </summary>
    public class DeptSummaryItem : System.ComponentModel.INotifyPropertyChanged
    {
        public int    DeptId      { get; set; }
        public string DeptName    { get; set; } = "";
        public int    EmpCount    { get; set; }
        public int    PresentDays { get; set; }
        public int    AbsentDays  { get; set; }
        public int    LateDays    { get; set; }
        public int    LeaveDays   { get; set; }
        public decimal WorkHours    { get; set; }
        /// <summary>
        /// F0 rounds to whole hours, so 7.6 shows as "8"; zero or negative shows "0".
        /// </summary>
        public string  WorkHoursDisplay => WorkHours > 0 ? WorkHours.ToString("F0") : "0";
        public decimal OTHours   { get; set; }
        public string  OTHoursDisplay => OTHours > 0 ? OTHours.ToString("F1") : "0";
        public int TotalLateMins    { get; set; }
        public int TotalEarlyMins   { get; set; }
        public int TotalDeductionMins { get; set; }
        public string DeductionMinsDisplay => TotalDeductionMins > 0 ? TotalDeductionMins.ToString() : "—";
        public string DeductionsDisplay    => DeductionMinsDisplay;
        public decimal OTCost    { get; set; }
        public string  OTCostDisplay => OTCost > 0 ? OTCost.ToString("F2") : "—";
        public int WorkingDays { get; set; }
        /// <summary>
        /// Late days count as present; the rate is present slots over employee-times-working-day
        /// slots, one decimal. Example: 180 present plus 10 late over 10 employees times 20 days
        /// gives 95.0. Zero employees or days returns 0 rather than dividing by zero.
        /// </summary>
        public decimal AttRate =>
            EmpCount > 0 && WorkingDays > 0
                ? System.Math.Round((decimal)(PresentDays + LateDays) / (EmpCount * WorkingDays) * 100, 1)
                : 0m;
        public string AttRateDisplay => $"{AttRate}%";
        /// <summary>
        /// Bands are checked top-down: 95 and up, 80 to under 95, 60 to under 80, then below 60.
        /// </summary>
        public System.Windows.Media.SolidColorBrush RateBrush =>
            AttRate >= 95 ? TB("#DCFCE7") :
            AttRate >= 80 ? TB("#FEF3C7") :
            AttRate >= 60 ? TB("#FFEDD5") : TB("#FEE2E2");
        /// <summary>
        /// Uses the same bands as RateBrush, giving a darker text colour for each background.
        /// </summary>
        public System.Windows.Media.SolidColorBrush RateTextBrush =>
            AttRate >= 95 ? TB("#166534") :
            AttRate >= 80 ? TB("#92400E") :
            AttRate >= 60 ? TB("#9A3412") : TB("#991B1B");
        /// <summary>
        /// Parses the hex string and builds a new brush on every property read.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }

}

using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>
    /// A single employee in the OT summary grid.
    /// Tracks per-day-type actual hours, entry counts, approval status, and cost.
    /// </summary>
    public class OTEmpSummary : INotifyPropertyChanged
    {
        public string   EmpId { get; set; } = "";
        public string   EmpCode { get; set; } = "";
        public string   EmpName { get; set; } = "";
        public string   DeptName { get; set; } = "";
        public string   SubsidiaryName { get; set; } = "";
        public int?     SubsidiaryId { get; set; }

        // ── Summary counters ──────────────────────────────────────────────
        public int      Entries { get; set; }          // total OT records
        public decimal  NormalHrs { get; set; }        // actual hrs on normal OT days
        public decimal  HolidayHrs { get; set; }       // actual hrs on holiday OT days
        public decimal  NightHrs { get; set; }         // actual hrs on night OT days
        public decimal  EmergencyHrs { get; set; }     // actual hrs on emergency OT days

        // ── Display strings — zero values show a dash ─────────────────────
        public string   NormalHrsDisplay => NormalHrs   > 0 ? NormalHrs.ToString("F1")   : "—";
        public string   HolidayHrsDisplay => HolidayHrs  > 0 ? HolidayHrs.ToString("F1")  : "—";
        public string   NightHrsDisplay => NightHrs    > 0 ? NightHrs.ToString("F1")    : "—";
        public string   EmergencyHrsDisplay => EmergencyHrs > 0 ? EmergencyHrs.ToString("F1") : "—";
        /// <summary>
        /// Sums only the four day-type hours, so 2.5 normal plus 1.5 night gives 4.0.
        /// </summary>
        public decimal  TotalHours => NormalHrs + HolidayHrs + NightHrs + EmergencyHrs;
        /// <summary>
        /// Unlike the other columns, a total that is not above zero shows "0" rather than a dash.
        /// </summary>
        public string   TotalHoursDisplay => TotalHours  > 0 ? TotalHours.ToString("F1")  : "0";
        public int      ApprovedEntries { get; set; }
        public int      PendingEntries { get; set; }
        public decimal  TotalCost { get; set; }        // total OT cost
        public string   TotalCostDisplay => TotalCost   > 0 ? TotalCost.ToString("F2")   : "—";

        // ── OT movement column ────────────────────────────────────────────
        /// <summary>
        /// Hours of overtime worked on the employee's single busiest calendar day.
        /// Zero means no OT this period.
        /// </summary>
        public decimal  TopDayHours { get; set; }
        /// <summary>
        /// One decimal with an "h" suffix, so 6 shows as "6.0h".
        /// </summary>
        public string   TopDayDisplay => TopDayHours > 0 ? $"{TopDayHours:F1}h" : "—";

        /// <summary>Background brush for the top-day tag based on severity.</summary>
        public SolidColorBrush TopDayBrush
        {
            get
            {
                decimal h = TopDayHours;
                // Checks run from the highest threshold down and the first match wins, so
                // reordering them changes the colour. For example, 5.5h passes 4 but not 6 and
                // gets amber. Zero and negative hours fall through to grey.
                if (h >= 6) return TB("#FEE2E2"); // red    — heavy day (6h+)
                if (h >= 4) return TB("#FEF3C7"); // amber  — notable day (4h+)
                if (h >= 2) return TB("#FFEDD5"); // orange — moderate day (2h+)
                return TB("#F1F5F9");             // grey   — light day
            }
        }

        /// <summary>Text brush matching TopDayBrush severity.</summary>
        public SolidColorBrush TopDayTextBrush
        {
            get
            {
                decimal h = TopDayHours;
                // These thresholds must stay in step with TopDayBrush so the text and its
                // background come from the same band.
                if (h >= 6) return TB("#991B1B");
                if (h >= 4) return TB("#92400E");
                if (h >= 2) return TB("#9A3412");
                return TB("#475569");
            }
        }

        /// <summary>
        /// A new brush is built on every property read. The hex string must be a colour
        /// ColorConverter can parse, or the getter throws.
        /// </summary>
        private static SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}

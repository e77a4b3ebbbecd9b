/*
 * Holds one daily labor entry as settable properties, with text fields defaulting to empty
 * strings, and derives display text and total hours from them each time they are read. A static
 * language value is shared by every instance: it is read from App.Language when the type is first
 * initialized and can be replaced through SetLanguage.
 */
using System;

namespace Work_Hub.Projects.Projects6
{
    public class DailyLaborItem
    {
        /// <summary>
        /// This static initializer runs once, so later changes to App.Language are not picked up
        /// unless SetLanguage is called.
        /// </summary>
        private static int _lang= App.Language;
        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public string ReportCode { get; set; } = "";
        /// <summary>
        /// When the date is null, DateDisplay shows a dash instead of a yyyy-MM-dd date.
        /// </summary>
        public DateTime? EntryDate { get; set; }
        public string EmpCode { get; set; } = "";
        public string EmpName { get; set; } = "";
        public string LaborCategory { get; set; } = "";
        public string Trade { get; set; } = "";
        public string Supervisor { get; set; } = "";
        public string SupervisorName { get; set; } = "";
        public string ActivityCode { get; set; } = "";
        public int WorkersCount { get; set; }
        public decimal RegularHours { get; set; }
        public decimal OvertimeHours { get; set; }
        public string UnitCode { get; set; } = "";
        public string UnitName { get; set; } = "";
        public decimal HourlyRate { get; set; }
        public decimal DailyCost { get; set; }
        public decimal QtyDone { get; set; }
        public decimal Productivity { get; set; }
        public string Notes { get; set; } = "";
        public bool IsDeleted { get; set; }

        public DailyLaborItem() { }

        public static void SetLanguage(int lang) => _lang = lang;

        // ── Computed ──
        public string DateDisplay => EntryDate?.ToString("yyyy-MM-dd") ?? "—";
        public string CategoryTradeDisplay
        {
            get
            {
                // Null or whitespace-only parts count as empty. "Mason" with a blank trade yields
                // "Mason", both set yields "Mason / Brick", and both blank yields "".
                var cat = (LaborCategory ?? "").Trim();
                var trade = (Trade ?? "").Trim();
                if (cat.Length > 0 && trade.Length > 0) return cat + " / " + trade;
                return cat.Length > 0 ? cat : trade;
            }
        }
        /// <summary>
        /// A quantity of 12.5 with unit "m3" gives "12.50 m3", and a blank unit name drops the
        /// unit. N2 uses the current culture's separators.
        /// </summary>
        public string QtyUnitDisplay => !string.IsNullOrWhiteSpace(UnitName) ? $"{QtyDone:N2} {UnitName}" : QtyDone.ToString("N2");
        /// <summary>
        /// Adds regular and overtime hours, for example 8 + 2.5 = 10.5, without scaling by
        /// WorkersCount.
        /// </summary>
        public decimal TotalHours => RegularHours + OvertimeHours;
    }
}

/*
 * Holds one activity row for a Gantt-style grid: plain fields set by the caller, plus read-only
 * strings computed from them on every read. The language used by the status text is static, so it
 * is shared by all rows, and a change applies to each row's next read.
 */
using System;
using System.Windows;
using System.Linq;

namespace Work_Hub.Projects.Projects7
{
    public class GanttRowItem
    {
        // Language: 0=Arabic, 1=English. Read once from App.Language.
        private static int _lang = App.Language;
        // Sets the language used by the display strings
        public static void SetLanguage(int lang) => _lang = lang;

        // ── Plain properties ─────────────────────────────────────────────────

        public string Code { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string Wbs { get; set; } = "";
        public string ActivityCode { get; set; } = "";
        public string ActivityName { get; set; } = "";
        public string ResponsibleCode { get; set; } = "";
        public string ResponsibleName { get; set; } = "";
        /// <summary>
        /// The default "NotStarted" has no arm of its own in either switch below, so it takes the
        /// fallback arms.
        /// </summary>
        public string Status { get; set; } = "NotStarted";
        public int DbId { get; set; }
        public DateTime? PlannedStart { get; set; }
        public DateTime? PlannedFinish { get; set; }
        public int PlannedDuration { get; set; }
        public decimal ActivityWeight { get; set; }
        public decimal PlannedPct { get; set; }
        public decimal ActualPct { get; set; }
        public bool IsDeleted { get; set; }

        // ── Computed display properties (read-only) ───────────────────────────

        public string StartDisplay => PlannedStart?.ToString("yyyy-MM-dd") ?? "—";
        public string FinishDisplay => PlannedFinish?.ToString("yyyy-MM-dd") ?? "—";
        /// <summary>
        /// N1 gives one decimal with group separators in the current culture, e.g. 1234.56 becomes
        /// "1,234.6" under en-US.
        /// </summary>
        public string PlannedDisplay => PlannedPct.ToString("N1");
        public string ActualDisplay => ActualPct.ToString("N1");

        /// <summary>
        /// Arabic is used only when the language is 0, and any other value gives English. Unknown
        /// status strings read as Not Started.
        /// </summary>
        public string StatusDisplay => Status switch
        {
            "InProgress" => _lang == 0 ? "قيد التنفيذ" : "In Progress",
            "Delayed" => _lang == 0 ? "متأخر" : "Delayed",
            "Done" => _lang == 0 ? "منجز" : "Done",
            "OnHold" => _lang == 0 ? "متوقف" : "On Hold",
            _ => _lang == 0 ? "لم يبدأ" : "Not Started"
        };

        /// <summary>
        /// Any unlisted status, including "NotStarted", gets the fallback color.
        /// </summary>
        public string StatusColor => Status switch
        {
            "Done" => "#22C55E",
            "Delayed" => "#EF4444",
            "InProgress" => "#3B82F6",
            "OnHold" => "#F59E0B",
            _ => "#94A3B8"
        };
    }

}

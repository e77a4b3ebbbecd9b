/*
 * Holds one schedule activity row for a WPF view. It carries the stored fields and a database id,
 * plus percentages that are set from outside and read-only display properties worked out from
 * those fields on each read. Display text comes from a static language field shared by every
 * instance. That field starts from App.Language and can be changed with SetLanguage, where 0 gives
 * Arabic and any other value gives English.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects7
{
    public class ScheduleActivityItem
    {
        // ── DB ID ───────────────────
        public int DbId { get; set; } = 0;

        // ── Activity data ──────────────────────────
        public string ProjectCode { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public string Wbs { get; set; } = "";
        public string Code { get; set; } = "";
        public string ActivityCode { get; set; } = "";
        public string WorkGroup { get; set; } = "";
        public string ActivityName { get; set; } = "";
        public string ActivityType { get; set; } = "";
        public string ActivityTypeName { get; set; } = "";
        public int PlannedDuration { get; set; } = 0;
        public DateTime? PlannedStart { get; set; } = null;
        public DateTime? PlannedFinish { get; set; } = null;
        public DateTime? ActualStart { get; set; } = null;
        public DateTime? ActualFinish { get; set; } = null;
        public string PredecessorCode { get; set; } = "";
        public int LagDays { get; set; } = 0;
        /// <summary>
        /// RelationDisplay maps any value other than SS, FF or SF, including an empty string, to
        /// the Finish to Start text.
        /// </summary>
        public string RelationType { get; set; } = "FS";     // SS/FS/FF/SF
        public decimal ActivityWeight { get; set; } = 0;
        public string ResponsibleCode { get; set; } = "";
        public string ResponsibleName { get; set; } = "";
        public string PriorityCode { get; set; } = "";
        public string PriorityName { get; set; } = "";
        public string PriorityColor { get; set; } = "";
        /// <summary>
        /// Any status not matched in StatusDisplay or StatusColor, including this default, shows as
        /// Not Started in gray.
        /// </summary>
        public string Status { get; set; } = "NotStarted";
        public string Notes { get; set; } = "";

        // ── Calculated ─────────────
        public decimal PlannedPct { get; set; } = 0;
        public decimal ActualPct { get; set; } = 0;
        public decimal DeviationPct { get; set; } = 0;

        /// <summary>
        /// Affects every instance at once because _lang is static. Display properties read it on
        /// each access, so they show the new language the next time they are read.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;
        /// <summary>
        /// Set once, when the type is first initialized, from App.Language at that moment.
        /// </summary>
        private static int _lang = App.Language;
        public ScheduleActivityItem() { }

        // ── Display properties ────────────────────────────

        public string PlannedStartDisplay => PlannedStart?.ToString("yyyy-MM-dd") ?? "—";
        public string PlannedFinishDisplay => PlannedFinish?.ToString("yyyy-MM-dd") ?? "—";
        public string ActualStartDisplay => ActualStart?.ToString("yyyy-MM-dd") ?? "—";
        public string ActualFinishDisplay => ActualFinish?.ToString("yyyy-MM-dd") ?? "—";

        /// <summary>
        /// F1 rounds to one decimal using the current culture, e.g. 12.36 becomes "12.4".
        /// </summary>
        public string PlannedPctDisplay => PlannedPct.ToString("F1");
        public string ActualPctDisplay => ActualPct.ToString("F1");
        public string DeviationDisplay => DeviationPct.ToString("F1");

        public string RelationDisplay => RelationType switch
        {
            "SS" => _lang == 0 ? "SS — بداية إلى بداية" : "SS — Start to Start",
            "FF" => _lang == 0 ? "FF — نهاية إلى نهاية" : "FF — Finish to Finish",
            "SF" => _lang == 0 ? "SF — بداية إلى نهاية" : "SF — Start to Finish",
            _ => _lang == 0 ? "FS — نهاية إلى بداية" : "FS — Finish to Start"
        };

        public string StatusDisplay => Status switch
        {
            "InProgress" => _lang == 0 ? "قيد التنفيذ" : "In Progress",
            "Delayed" => _lang == 0 ? "متأخر" : "Delayed",
            "Done" => _lang == 0 ? "منجز" : "Done",
            "OnHold" => _lang == 0 ? "متوقف" : "On Hold",
            _ => _lang == 0 ? "لم يبدأ" : "Not Started"
        };

        // Status badge color
        public string StatusColor => Status switch
        {
            "InProgress" => "#3B82F6",
            "Delayed" => "#EF4444",
            "Done" => "#22C55E",
            "OnHold" => "#F59E0B",
            _ => "#64748B"   // Not Started = gray
        };

        public SolidColorBrush StatusColorBrush
        {
            get
            {
                // Parses the hex string from StatusColor into a new brush on every read; if
                // parsing throws, gray is returned instead.
                try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); }
                catch { return new SolidColorBrush(Colors.Gray); }
            }
        }

        // Deviation color: green if zero or positive, red if negative
        public string DeviationColor => DeviationPct >= 0 ? "#22C55E" : "#EF4444";
        public SolidColorBrush DeviationColorBrush
        {
            get
            {
                // Same parse-or-gray pattern as StatusColorBrush, applied to the deviation color.
                try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(DeviationColor)); }
                catch { return new SolidColorBrush(Colors.Gray); }
            }
        }
    }
}

using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects10
{
    /// <summary>
    /// Row bound to the alerts DataGrid.
    /// Also exposes computed StatusColorBrush for inline cell coloring.
    /// </summary>
    public class ExecAlertRow
    {
        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string ProjectName { get; set; } = "";

        // نوع التنبيه
        public string AlertType { get; set; } = "";

        // بيان بالتفصيل
        public string Description { get; set; } = "";

        // أولوية
        public string PriorityCode { get; set; } = "";
        public string PriorityName { get; set; } = "";
        public string PriorityColor { get; set; } = "#64748B";

        // المسؤول
        public string Responsible { get; set; } = "";
        public string ResponsibleName { get; set; } = "";

        // الإجراء المطلوب
        public string RequiredAction { get; set; } = "";

        public DateTime? AlertDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? CloseDate { get; set; }

        public string Status { get; set; } = "Open";
        public string Notes { get; set; } = "";
        public bool IsAuto { get; set; }

        // ── Display helpers ──────────────────────
        public string AlertDateDisplay => AlertDate?.ToString("yyyy-MM-dd") ?? "—";
        public string DueDateDisplay => DueDate?.ToString("yyyy-MM-dd") ?? "—";
        public string CloseDateDisplay => CloseDate?.ToString("yyyy-MM-dd") ?? "—";

        // ── نوع التنبيه — Arabic ──────────────────
        private static int _lang = App.Language;
        /// <summary>
        /// Sets the language for every row at once, since _lang is static and starts from
        /// App.Language. The class raises no change notifications, so text already shown updates
        /// only when the grid re-reads the rows. 0 selects Arabic; any other value selects English.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;

        /// <summary>
        /// Types outside the six listed, including an empty string, are shown unchanged.
        /// </summary>
        public string AlertTypeDisplay => AlertType switch
        {
            "Financial" => _lang == 0 ? "مالي" : "Financial",
            "Schedule" => _lang == 0 ? "زمني" : "Schedule",
            "Collection" => _lang == 0 ? "تحصيل" : "Collection",
            "Supply" => _lang == 0 ? "توريد" : "Supply",
            "Quality" => _lang == 0 ? "جودة" : "Quality",
            "Safety" => _lang == 0 ? "سلامة" : "Safety",
            _ => AlertType
        };

        /// <summary>
        /// Any status other than InProgress or Closed, including empty, displays as Open.
        /// StatusColor below follows the same rule, so the two cells always agree.
        /// </summary>
        public string StatusDisplay => Status switch
        {
            "InProgress" => _lang == 0 ? "قيد المعالجة" : "InProgress",
            "Closed" => _lang == 0 ? "مغلق" : "Closed",
            _ => _lang == 0 ? "مفتوح" : "Open"
        };

        public string StatusColor => Status switch
        {
            "InProgress" => "#F59E0B",
            "Closed" => "#22C55E",
            _ => "#EF4444"        // Open / default
        };

        // ── Brush properties for inline cell colouring ────────────────────

        /// <summary>
        /// Brush for the Status cell, built from StatusColor.
        /// </summary>
        public SolidColorBrush StatusColorBrush
        {
            get
            {
                // A new brush is built on every read. Gray is returned only if the hex cannot be
                // parsed.
                try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); }
                catch { return new SolidColorBrush(Colors.Gray); }
            }
        }

        /// <summary>
        /// Brush for the Priority cell.
        /// Uses PriorityColor when set; falls back to #64748B.
        /// </summary>
        public SolidColorBrush PriorityColorBrush
        {
            get
            {
                try
                {
                    // If the DB carries an explicit colour, honour it.
                    string hex = string.IsNullOrWhiteSpace(PriorityColor)
                        ? "#64748B"
                        : PriorityColor;
                    // A null or blank PriorityColor has already become #64748B. A non-blank value
                    // the converter cannot parse throws here, and the catch returns gray.
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
                }
                catch { return new SolidColorBrush(Colors.Gray); }
            }
        }
    }
}

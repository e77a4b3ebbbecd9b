/*
 * Data model for one NCR record, bound in WPF views: it holds the raw fields and derives display
 * strings and brushes from them on each read. Status maps to a language-dependent label and a
 * fixed color, and any unrecognised status is treated as Open. The language is a static value
 * shared by all instances, so calling SetLanguage changes every item's StatusDisplay the next time
 * it is read.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects6
{
    public class NcrItem
    {
        /// <summary>
        /// Read once when the type initialises; 0 selects the Arabic labels and any other value
        /// selects English.
        /// </summary>
        private static int _lang = App.Language;

        public static void SetLanguage(int lang) => _lang = lang;

        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public string ItemDesc { get; set; } = "";
        public string Location { get; set; } = "";
        public string Description { get; set; } = "";
        public string SeverityCode { get; set; } = "";
        public string SeverityName { get; set; } = "";
        public string SeverityColor { get; set; } = "#64748B";
        public string CauseParty { get; set; } = "";
        public DateTime? NcrDate { get; set; }
        public DateTime? DueDate { get; set; }
        public string ImmediateAction { get; set; } = "";
        public string CorrectiveAction { get; set; } = "";

        public string ResponsibleCode { get; set; } = "";
        public string ResponsibleName { get; set; } = "";
        public DateTime? CloseDate { get; set; }
        public int CloseDays { get; set; }
        public decimal TreatmentCost { get; set; }
        public string Notes { get; set; } = "";
        public string Status { get; set; } = "Open";

        /// <summary>
        /// A null date shows as a dash, while a set date is formatted year-month-day.
        /// </summary>
        public string DateDisplay => NcrDate?.ToString("yyyy-MM-dd") ?? "—";
        public string DueDateDisplay => DueDate?.ToString("yyyy-MM-dd") ?? "—";
        public string CloseDateDisplay => CloseDate?.ToString("yyyy-MM-dd") ?? "—";
        /// <summary>
        /// N2 follows the current culture, e.g. 1234.5 becomes "1,234.50" under en-US.
        /// </summary>
        public string TreatmentCostDisplay => TreatmentCost.ToString("N2");

        public SolidColorBrush SeverityColorBrush
        {
            get
            {
                // A blank color falls back to the slate default, and a string that cannot be
                // parsed throws, is caught and yields gray.
                try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(
                    string.IsNullOrWhiteSpace(SeverityColor) ? "#64748B" : SeverityColor)); }
                catch { return new SolidColorBrush(Colors.Gray); }
            }
        }

        /// <summary>
        /// Any status other than InProgress or Closed, including an empty one, displays as Open.
        /// </summary>
        public string StatusDisplay => Status switch
        { "InProgress" => _lang != 0 ? "In Progress" : "قيد المعالجة",
          "Closed"     => _lang != 0 ? "Closed"      : "مغلق",
          _            => _lang != 0 ? "Open"        : "مفتوح" };

        public string StatusColor => Status switch
        { "InProgress" => "#F59E0B", "Closed" => "#22C55E", _ => "#EF4444" };

        public SolidColorBrush StatusColorBrush
        {
            get { try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(StatusColor)); }
                  catch { return new SolidColorBrush(Colors.Gray); } }
        }
    }
}

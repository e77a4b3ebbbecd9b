/*
 * Holds one inspection request row and turns its raw result and status codes into labels, colours
 * and brushes for display. Every display property is recomputed on each read from the stored
 * fields and the shared static language flag, so nothing is cached per item.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Projects.Projects6
{
    public class InspectionRequestItem
    {
        /// <summary>
        /// Shared by all instances and read once from App.Language when the class is first used; 0
        /// selects Arabic labels and any other value selects English.
        /// </summary>
        private static int _lang = App.Language;

        /// <summary>
        /// Switches labels for every item at once, but bound values only change when they are read
        /// again.
        /// </summary>
        public static void SetLanguage(int lang) => _lang = lang;

        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public string InspectionType { get; set; } = "";
        public string InspectionTypeName { get; set; } = "";
        public string ActivityCode { get; set; } = "";
        public string ItemDesc { get; set; } = "";
        public string Location { get; set; } = "";
        public string EngineerCode { get; set; } = "";
        public string EngineerName { get; set; } = "";
        public string ConsultantName { get; set; } = "";
        public DateTime? RequestDate { get; set; }
        public DateTime? InspectionDateTime { get; set; }
        public DateTime? ResultDate { get; set; }
        public string Result { get; set; } = "";
        public string Notes { get; set; } = "";
        public string Status { get; set; } = "Open";
        public int ReinspectionNo { get; set; }
        public int WaitingDays { get; set; }

        /// <summary>
        /// A null date shows as an em dash; otherwise it is formatted as four-digit year, month and
        /// day.
        /// </summary>
        public string DateDisplay => RequestDate?.ToString("yyyy-MM-dd") ?? "—";
        public string InspectionDateDisplay => InspectionDateTime?.ToString("yyyy-MM-dd") ?? "—";
        public string ResultDateDisplay => ResultDate?.ToString("yyyy-MM-dd") ?? "—";

        /// <summary>
        /// Matching is exact and case-sensitive, so "accepted" or an empty result falls to the
        /// dash, which is the same in both languages.
        /// </summary>
        public string ResultDisplay => Result switch
        {
            "Accepted" => _lang == 0 ? "مقبول" : "Accepted",
            "AcceptedWithNotes" => _lang == 0 ? "مقبول مع ملاحظات" : "Accepted With Notes",
            "Rejected" => _lang == 0 ? "مرفوض" : "Rejected",
            "Reinspect" => _lang == 0 ? "إعادة فحص" : "Reinspect",
            "UnderReview" => _lang == 0 ? "قيد المراجعة" : "Under Review",
            _ => _lang == 0 ? "—" : "—"
        };

        /// <summary>
        /// Unmatched results, including empty, get the neutral grey-blue fallback.
        /// </summary>
        public string ResultColor => Result switch
        {
            "Accepted" => "#22C55E",
            "AcceptedWithNotes" => "#3B82F6",
            "Rejected" => "#EF4444",
            "Reinspect" => "#F59E0B",
            "UnderReview" => "#64748B",
            _ => "#94A3B8"
        };
        /// <summary>
        /// Creates a new brush on every read; if the hex string cannot be parsed, it returns plain
        /// Gray instead of throwing.
        /// </summary>
        public System.Windows.Media.SolidColorBrush ResultColorBrush {
            get { try { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ResultColor)); } catch { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray); } }
        }
        /// <summary>
        /// Any status other than Closed or Cancelled, including empty, is shown as Open.
        /// </summary>
        public string StatusDisplay => Status switch
        {
            "Closed" => _lang == 0 ? "مغلق" : "Closed",
            "Cancelled" => _lang == 0 ? "ملغي" : "Cancelled",
            _ => _lang == 0 ? "مفتوح" : "Open"
        };

        public string StatusColor => Status switch
        {
            "Closed" => "#22C55E",
            "Cancelled" => "#64748B",
            _ => "#3B82F6"
        };
        /// <summary>
        /// Follows the same parse-or-Gray pattern as ResultColorBrush, using StatusColor.
        /// </summary>
        public System.Windows.Media.SolidColorBrush StatusColorBrush {
            get { try { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(StatusColor)); } catch { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray); } }
        }
    }
}

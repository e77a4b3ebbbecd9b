/*
 * Holds one visit row for a report and derives its display values whenever they are read: an
 * achievement percentage from the task counts, a status label, and WPF background and text brushes
 * chosen from that percentage and from the status string. The label language comes from a static
 * field shared by every instance, so SetLanguage switches all rows at once.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.salesreps.salesreps4
{
    // ── مودل عنصر الزيارة ────────────────────────────
    public class VisitAchieveItem : System.ComponentModel.INotifyPropertyChanged
    {
        // ── Fields ────────────────────────────────────
        public string RepName { get; set; } = "";
        public string ClientName { get; set; } = "";
        public string VisitTypeName { get; set; } = "";
        public string SubsidiaryName { get; set; } = "";
        public DateTime VisitDate { get; set; }
        /// <summary>
        /// Date part only, ISO order, so the time of day is dropped.
        /// </summary>
        public string VisitDateDisplay => VisitDate.ToString("yyyy-MM-dd");

        public string VisitStatus { get; set; } = "";

        // ── Tasks ─────────────────────────────────────
        public int TasksTotal { get; set; }   // AchieveAll
        public int TasksDone { get; set; }   // AchieveValue   (مكتمله = 100%)
        public int TasksPartial { get; set; }   // بنسبة تقدم جزئي (10%-99%)
        public int TasksNotDone { get; set; }   // AchieveZero

        // ── Duration ──────────────────────────────────
        public int DurationMinutes { get; set; }   // AchieveDuration
        /// <summary>
        /// Zero or negative minutes show a dash instead of a number.
        /// </summary>
        public string DurationDisplay =>
            DurationMinutes > 0 ? $"{DurationMinutes}" : "—";

        // ── Language ──────────────────────────────────
        private static int _lang = App.Language;   // static — مرة واحدة لكل الـ session
        public static void SetLanguage(int lang) => _lang = lang;   // مش بيفتح DB تاني

        // ── Achieve rate — نسبة تحقيق الزيارة ────────
        // مكتملة = 100%، جزئي = 50%، غير منفذة = 0%
        public decimal AchieveRate
        {
            get
            {
                // Guards the division below; with no tasks the rate is 0, which also puts the
                // brushes in the red band.
                if (TasksTotal <= 0) return 0m;
                // Partial tasks count half. Example: total 4, done 2, partial 1 gives 2.5 / 4 *
                // 100 = 62.5, and decimal Math.Round rounds the midpoint to even, giving 62.
                return Math.Round(
                    ((decimal)TasksDone + (decimal)TasksPartial * 0.50m)
                    / TasksTotal * 100m, 0);
            }
        }
        public string AchieveDisplay =>
            TasksTotal <= 0 ? "—" : $"{AchieveRate}%";

        /// <summary>
        /// The bands run from the top down: 80 and above is green, 50 to 79 is amber, and anything
        /// lower is red.
        /// </summary>
        public SolidColorBrush AchieveBrush => AchieveRate switch
        {
            >= 80m => TB("#DCFCE7"),
            >= 50m => TB("#FEF3C7"),
            _ => TB("#FEE2E2"),
        };
        public SolidColorBrush AchieveTextBrush => AchieveRate switch
        {
            >= 80m => TB("#166534"),
            >= 50m => TB("#92400E"),
            _ => TB("#991B1B"),
        };

        // ── Status badge ─────────────────────────────
        public string VisitStatusDisplay => VisitStatus switch
        {
            "Completed" => _lang == 0 ? "✅ مكتملة" : "✅ Completed",
            "InProgress" => _lang == 0 ? "🔄 جارية" : "🔄 In Progress",
            "Planned" => _lang == 0 ? "📋 مخططة" : "📋 Planned",
            "Cancelled" => _lang == 0 ? "❌ ملغية" : "❌ Cancelled",
            _ => VisitStatus,
        };

        /// <summary>
        /// Status strings must match exactly, case included; any other value gets the neutral grey.
        /// </summary>
        public SolidColorBrush VisitStatusBrush => VisitStatus switch
        {
            "Completed" => TB("#DCFCE7"),
            "InProgress" => TB("#DBEAFE"),
            "Planned" => TB("#FEF3C7"),
            "Cancelled" => TB("#FEE2E2"),
            _ => TB("#F1F5F9"),
        };

        public SolidColorBrush VisitStatusTextBrush => VisitStatus switch
        {
            "Completed" => TB("#166534"),
            "InProgress" => TB("#1E40AF"),
            "Planned" => TB("#92400E"),
            "Cancelled" => TB("#991B1B"),
            _ => TB("#475569"),
        };

        /// <summary>
        /// Builds a new brush on every property read, and the cast assumes the hex string parses to
        /// a color.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new(
            (Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }
}

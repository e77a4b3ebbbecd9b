/*
 * Holds one project task for WPF display: settable properties carry the stored fields, and
 * read-only computed properties turn status, completion, due date and dependency into localized
 * text, brushes, widths and visibility. A static language code shared by every instance picks
 * Arabic (0) or English text. It starts from App.Language and changes through SetLanguage.
 * Computed values are rebuilt on each read, including fresh brushes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects3
{
    public class TaskItem : System.ComponentModel.INotifyPropertyChanged
    {
        public int    DbId          { get; set; }
        public System.DateTime? DueDate       { get; set; }
        public System.DateTime? StartDate     { get; set; }
        public decimal EstimatedHours { get; set; }
        public int    CompletionPct { get; set; }

        /// <summary>
        /// Changes the language for all instances at once because _lang is static; text is
        /// recomputed only when a property is read again.
        /// </summary>
        public static void SetLanguage(int lang) { _lang = lang; }
        /// <summary>
        /// Falls back to the other language's name when the preferred one is null or empty; e.g.
        /// with _lang 1 and NameEn "", NameAr is returned.
        /// </summary>
        public string DisplayName =>
            _lang == 0
                ? (!string.IsNullOrEmpty(NameAr) ? NameAr : NameEn)
                : (!string.IsNullOrEmpty(NameEn) ? NameEn : NameAr);
        public string DueDateDisplay  => DueDate?.ToString("yyyy-MM-dd") ?? "—";
        public string CompletionDisplay => $"{CompletionPct}%";
        /// <summary>
        /// Scales the percentage to a bar width: 100% gives 65, 40% gives 26.
        /// </summary>
        public double CompletionWidth   => CompletionPct * 0.65;
        /// <summary>
        /// Thresholds are tested from highest down: 80+ green, 50–79 amber, 25–49 orange, below 25
        /// red; e.g. 60 fails the first test and passes the second, giving amber.
        /// </summary>
        public System.Windows.Media.SolidColorBrush CompletionBrush => CompletionPct >= 80 ? TB("#22C55E") : CompletionPct >= 50 ? TB("#F59E0B") : CompletionPct >= 25 ? TB("#F97316") : TB("#EF4444");
        public string ProjectId    { get; set; } = "";
        public string PhaseId      { get; set; } = "";
        public string Code         { get; set; } = "";
        public string NameAr       { get; set; } = "";
        public string NameEn       { get; set; } = "";
        public string AssignedTo   { get; set; } = "";
        public string AssignedName { get; set; } = "";
        public string PriorityId   { get; set; } = "";
        public string PriorityName { get; set; } = "";
        public string PriorityIcon { get; set; } = "";
        public string PriorityColor { get; set; } = "#3B82F6";
        public SolidColorBrush PriorityBrush
        {
            get
            {
                // A PriorityColor that ColorConverter can't parse, such as an empty or malformed
                // string, yields the default blue instead of an exception.
                try { return new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(PriorityColor)); }
                catch { return TB("#3B82F6"); }
            }
        }
        public string DependsOnTaskId { get; set; } = "";
        public string DependsOnCode   { get; set; } = "";
        public string DependsOnStatus { get; set; } = "";
        public string TaskStatus   { get; set; } = "Todo";
        /// <summary>
        /// Statuses outside this list are shown as the raw TaskStatus text, and they get the
        /// neutral slate brushes below.
        /// </summary>
        public string StatusDisplay => TaskStatus switch
        {
            "Todo"            => _lang==0 ? "📝 للتنفيذ"     : "📝 Todo",
            "InProgress"      => _lang==0 ? "🔄 جاري"       : "🔄 Working",
            "Done"            => _lang==0 ? "✅ مكتمل"       : "✅ Done",
            "Blocked"         => _lang==0 ? "🔗 محظور"       : "🔗 Blocked",
            "OnHold"          => _lang==0 ? "⏸️ متوقف"     : "⏸️ Hold",
            "PendingApproval" => _lang==0 ? "⏳ بانتظار الاعتماد" : "⏳ Pending approval",
            _ => TaskStatus,
        };
        public SolidColorBrush StatusBrush => TaskStatus switch
        {
            "Done"            => TB("#DCFCE7"),
            "PendingApproval" => TB("#FFEDD5"),
            "InProgress"      => TB("#DBEAFE"),
            "Blocked"         => TB("#F3E8FF"),
            "OnHold"          => TB("#FEF3C7"),
            _                 => TB("#F1F5F9"),
        };
        public SolidColorBrush StatusTextBrush => TaskStatus switch
        {
            "Done"            => TB("#166534"),
            "PendingApproval" => TB("#C2410C"),
            "InProgress"      => TB("#1E40AF"),
            "Blocked"         => TB("#6D28D9"),
            "OnHold"          => TB("#92400E"),
            _                 => TB("#475569"),
        };
        public bool HasDependency => !string.IsNullOrEmpty(DependsOnTaskId);
        /// <summary>
        /// The dependency blocks until its status is exactly "Done", so an empty or differently
        /// cased DependsOnStatus still counts as blocking.
        /// </summary>
        public bool IsDepBlocked  => HasDependency && DependsOnStatus != "Done";
        public string DepDisplay  => !HasDependency ? "" : IsDepBlocked ? $"🔒 {DependsOnCode}" : $"✅ {DependsOnCode}";
        public SolidColorBrush DepBrush     => IsDepBlocked ? TB("#FEE2E2") : TB("#DCFCE7");
        public SolidColorBrush DepTextBrush => IsDepBlocked ? TB("#991B1B") : TB("#166534");
        public Visibility DepVisibility     => HasDependency ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// TimeSpan.Days truncates toward zero, so a due time later today gives 0, and an overdue
        /// date gives a negative count. A missing date also gives 0, which is why DaysLeftDisplay
        /// checks HasValue first.
        /// </summary>
        public int DaysLeft => DueDate.HasValue ? (DueDate.Value - System.DateTime.Today).Days : 0;
        public string DaysLeftDisplay
        {
            get
            {
                if (!DueDate.HasValue) return "—";
                // Done and PendingApproval tasks show an icon instead of a count, so they never
                // appear overdue.
                if (TaskStatus == "Done") return "✅";
                if (TaskStatus == "PendingApproval") return "⏳";
                var d = DaysLeft;
                // E.g. a date three days past gives d = -3. That is shown as "⚠️ -3d" in English,
                // while the Arabic text puts the minus after the number.
                return d > 0 ? (_lang==0 ? $"{d} يوم" : $"{d}d")
                     : d == 0 ? (_lang==0 ? "اليوم!" : "Today!")
                     : (_lang==0 ? $"⚠️ {System.Math.Abs(d)}-" : $"⚠️ -{System.Math.Abs(d)}d");
            }
        }
        /// <summary>
        /// Read once from App.Language when the type is initialized; later changes to App.Language
        /// don't reach it.
        /// </summary>
        private static int _lang = App.Language;
        /// <summary>
        /// Builds a new brush per call, and it would throw on an unparsable hex string; only the
        /// fixed literals in this class are passed.
        /// </summary>
        private static SolidColorBrush TB(string hex) =>
            new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(hex));
        public event PropertyChangedEventHandler PropertyChanged;
        public string Notes { get; set; } = "";
    }
}

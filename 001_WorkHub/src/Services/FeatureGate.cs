using System;
using System.Collections.Generic;
using System.Windows;
using Work_Hub.Models;

namespace Work_Hub.Services
{
    /// <summary>
    /// بوابة الميزات — ترتيب البوابات: المشاريع أولاً، ثم باقي الميزات.
    /// • البوابة الأولى: عدد المشاريع (أقصى قيمة تسمح بها الشريحة).
    /// • البوابة الثانية: الوصول للميزة — إما مستخدم كاملاً بلا قيود (Full)
    ///   أو معاينة فقط ببعض الحركات المحدودة (Preview).
    /// </summary>
    public static class FeatureGate
    {
        /// <summary>عدد المشاريع — الحد الأقصى بالمعاينة (مشروع واحد فقط).</summary>
        public const int PreviewMaxProjects = 1;

        /// <summary>الباقة الدنيا التي يُعتدّ بها لفتح المشاريع بالكامل.</summary>
        public static SubscriptionPlan MinPlanForAdvanced { get; set; } = SubscriptionPlan.Professional;

        /// <summary>عدد الحركات التجريبية الافتراضي للميزات بوضع المعاينة (عرض فقط = 0).</summary>
        public static int DefaultPreviewActions { get; set; } = 1;

        // ════════════════════════════════════════════════════════════════════
        //  قاعدة بيانات الميزات: الباقة الدنيا + حدود المعاينة للحركات
        // ════════════════════════════════════════════════════════════════════

        private sealed class Rule
        {
            /// <summary>
            /// Compared with &lt; against the current plan, so only the enum's numeric order ranks
            /// plans.
            /// </summary>
            public SubscriptionPlan MinPlan;
            /// <summary>-1 = يستخدم الافتراضي العام، 0 = عرض فقط، >0 = عدد الحركات التجريبية.</summary>
            public int PreviewActions;
            /// <summary>اسم الجدول الذي تُحسب منه الحركات (عمود is_deleted مفترض).</summary>
            public string? CountTable;
            public string TitleAr = "";
            public string TitleEn = "";
        }

        /// <summary>
        /// Keys match case-insensitively. A key missing here gets Full access, int.MaxValue preview
        /// actions, an empty title and Free as its required plan, so gating applies only to keys
        /// listed here.
        /// </summary>
        private static readonly Dictionary<string, Rule> _rules = new Dictionary<string, Rule>(StringComparer.OrdinalIgnoreCase)
        {
            ["site_management"]      = new Rule { MinPlan = SubscriptionPlan.Free,    PreviewActions = -1, CountTable = "site_daily_reports",  TitleAr = "إدارة الموقع",            TitleEn = "Site Management" },
            ["quality_safety"]       = new Rule { MinPlan = SubscriptionPlan.Free,    PreviewActions = -1, CountTable = "site_ncr",            TitleAr = "الجودة والسلامة",          TitleEn = "Quality & Safety" },
            ["project_finance"]      = new Rule { MinPlan = SubscriptionPlan.Free,    PreviewActions = -1, CountTable = "project_receivables", TitleAr = "مالية المشاريع",           TitleEn = "Project Finance" },
            ["planning"]             = new Rule { MinPlan = SubscriptionPlan.Free,    PreviewActions = -1, CountTable = "schedule_activities", TitleAr = "التخطيط والبرنامج الزمني", TitleEn = "Planning & Schedule" },
            ["cost_control"]         = new Rule { MinPlan = SubscriptionPlan.Free,    PreviewActions = -1, CountTable = null,                  TitleAr = "مراقبة التكاليف",         TitleEn = "Cost Control" },
            ["pricing"]              = new Rule { MinPlan = SubscriptionPlan.Free,    PreviewActions = -1, CountTable = null,                  TitleAr = "التسعير",                 TitleEn = "Pricing" },
            ["exec_dashboard"]       = new Rule { MinPlan = SubscriptionPlan.Free,    PreviewActions = -1, CountTable = null,                  TitleAr = "اللوحة التنفيذية",        TitleEn = "Executive Dashboard" },
            ["sales_reps"]           = new Rule { MinPlan = SubscriptionPlan.Starter, PreviewActions =  0, CountTable = null,                  TitleAr = "المندوبين",               TitleEn = "Sales Reps" },
            ["presence_verification"]= new Rule { MinPlan = SubscriptionPlan.Free,    PreviewActions = -1, CountTable = null,                  TitleAr = "التحقق من التواجد",       TitleEn = "Presence Verification" }
        };

        /// <summary>
        /// These values must equal the _rules keys. A mismatch is not an error: the key is unknown
        /// and gets Full access.
        /// </summary>
        public static class Features
        {
            public const string SiteManagement       = "site_management";
            public const string QualitySafety        = "quality_safety";
            public const string ProjectFinance       = "project_finance";
            public const string Planning             = "planning";
            public const string CostControl          = "cost_control";
            public const string Pricing              = "pricing";
            public const string ExecutiveDashboard   = "exec_dashboard";
            public const string SalesReps            = "sales_reps";
            public const string PresenceVerification = "presence_verification";
        }

        // ════════════════════════════════════════════════════════════════════
        //  البوابة الأولى: المشاريع
        // ════════════════════════════════════════════════════════════════════

        /// <summary>الحد الأقصى للمشاريع حسب الباقة الحالية.</summary>
        public static int GetMaxProjects()
        {
            return GetMaxProjects(CurrentPlan);
        }

        /// <summary>الحد الأقصى للمشاريع لباقة بعينها.</summary>
        public static int GetMaxProjects(SubscriptionPlan plan)
        {
            // Only two outcomes: a plan below MinPlanForAdvanced gets PreviewMaxProjects (1), and
            // any other plan gets int.MaxValue. Callers treat int.MaxValue as the "no limit"
            // marker. Plans are ranked by the enum's numeric order.
            return plan < MinPlanForAdvanced ? PreviewMaxProjects : int.MaxValue;
        }

        /// <summary>عدد المشاريع الحالية المسجلة في قاعدة البيانات.</summary>
        public static int GetProjectsCount()
        {
            // Rows with is_deleted NULL count as live. If the query fails, the count is 0, so
            // CanAddProject then allows adding.
            try { return Work_Hub.Data.DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM projects WHERE ISNULL(is_deleted,0)=0"); }
            catch { return 0; }
        }

        /// <summary>
        /// هل يُسمح بإضافة مشروع جديد؟ يعتمد على الخطة الحالية (CurrentPlan).
        /// </summary>
        public static bool CanAddProject(int language, out string message)
        {
            message = "";
            int limit = GetMaxProjects();
            // Checking the unlimited marker first skips the count query.
            if (limit == int.MaxValue) return true;              // باقة تجارية: بلا حدود
            // Strict less-than: with a limit of 1, adding is allowed only while the count is 0.
            if (GetProjectsCount() < limit) return true;          // في الحدود

            // Language 0 selects Arabic and any other value selects English. The plan name prints
            // as the enum member name.
            message = language == 0
                ? $"🔒 باقتك الحالية تسمح بإدارة {limit} مشروع فقط، وقد تم استخدامه.\n" +
                  $"يمكنك الاستمرار في تشغيل هذا المشروع بكل مزايا النظام،\n" +
                  $"ولإضافة مشاريع إضافية يلزم ترقية الاشتراك إلى باقة {MinPlanForAdvanced} أو أعلى."
                : $"🔒 Your current plan allows managing {limit} project only, and it has been used.\n" +
                  $"You can keep running this project with all system features;\n" +
                  $"to add more projects, upgrade to the {MinPlanForAdvanced} plan or higher.";
            return false;
        }

        /// <summary>شارة واضحة تُعرض عند قائمة المشاريع: الحد + كم مستخدم + المتاح.</summary>
        public static string GetProjectsLimitBadge(int language)
        {
            int limit = GetMaxProjects();
            // An empty string means no badge, for unlimited plans.
            if (limit == int.MaxValue) return "";                  // بلا حد: لا شارة
            int used = GetProjectsCount();
            return language == 0
                ? $"🔒 باقتك تسمح بـ {limit} مشروع ({used}/{limit} مستخدم) — الترقية إلى {MinPlanForAdvanced} تفتح عدداً غير محدود"
                : $"🔒 Your plan allows {limit} project ({used}/{limit} used) — upgrade to {MinPlanForAdvanced} for unlimited";
        }

        // ════════════════════════════════════════════════════════════════════
        //  البوابة الثانية: الميزات (كاملة أو معاينة)
        // ════════════════════════════════════════════════════════════════════

        /// <summary>
        /// الباقة الفعلية التي تُحسب بها حدود البوابتين (المشاريع والميزات) — باقة اشتراك التطبيق.
        /// </summary>
        public static SubscriptionPlan CurrentPlan
        {
            get
            {
                // Read on every call, so both gates follow a plan change without caching.
                return App.SubscriptionPlan;
            }
        }

        /// <summary>طبقة الوصول للميزة حسب الباقة الحالية.</summary>
        public static FeatureAccess GetAccess(string featureKey)
        {
            // A blank key is never gated.
            if (string.IsNullOrWhiteSpace(featureKey)) return FeatureAccess.Full;
            if (!_rules.TryGetValue(featureKey, out var r)) return FeatureAccess.Full;
            return CurrentPlan < r.MinPlan ? FeatureAccess.Preview : FeatureAccess.Full;
        }

        /// <summary>هل تُسمح العمليات التشغيلية (إضافة/تعديل/حذف/تشغيل)؟</summary>
        public static bool AllowsWrite(string featureKey) => GetAccess(featureKey) == FeatureAccess.Full;

        /// <summary>هل الميزة بطبقة المعاينة؟</summary>
        public static bool IsPreview(string featureKey) => GetAccess(featureKey) == FeatureAccess.Preview;

        /// <summary>عدد الحركات التجريبية المسموحة بالمعاينة (int.MaxValue = بلا حدود؛ 0 = عرض فقط).</summary>
        public static int GetPreviewActions(string featureKey)
        {
            if (string.IsNullOrWhiteSpace(featureKey)) return int.MaxValue;
            if (!_rules.TryGetValue(featureKey, out var r)) return int.MaxValue;

            // Any negative value falls back to DefaultPreviewActions, read at call time, so
            // changing that property affects every -1 rule at once. A rule value of 0 stays
            // view-only.
            return r.PreviewActions >= 0 ? r.PreviewActions : DefaultPreviewActions;
        }

        /// <summary>
        /// هل يُسمح بالتنفيذ الآن؟ في وضع المعاينة يُسمح حتى تجاوز حد الحركات التجريبية،
        /// فإذا استُنفدت يُرفض ويُرجع رسالة ترقية.
        /// </summary>
        public static bool CanPerformAction(string featureKey, int language, out string message)
        {
            message = "";
            // Full access returns before any count query.
            if (GetAccess(featureKey) == FeatureAccess.Full) return true;

            int limit = GetPreviewActions(featureKey);
            // This also covers a DefaultPreviewActions set to zero or below. No count query runs
            // in this case.
            if (limit <= 0)                       // معاينة عرض فقط: لا تنفيذ بالكامل
            {
                message = UpgradeMessage(featureKey, language);
                return false;
            }

            // Used is the count of all live rows in CountTable, not of actions taken while in
            // preview, so rows made earlier also count. For example, with a limit of 1, an empty
            // site_daily_reports allows the action and one live row blocks it. Rules with no
            // CountTable always count 0, so a positive limit never runs out.
            int used = CountUsedActions(featureKey);
            if (used < limit) return true;

            message = UpgradeMessage(featureKey, language);
            return false;
        }

        /// <summary>كم مرة استُخدمت الميزة فعلاً (من العدّاد المحدد للميزة).</summary>
        public static int CountUsedActions(string featureKey)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(featureKey)) return 0;
                if (!_rules.TryGetValue(featureKey, out var r)) return 0;
                if (string.IsNullOrWhiteSpace(r.CountTable)) return 0;
                // The table must have an is_deleted column. If the query fails, the catch reports
                // 0 used, which lets the action through.
                return Work_Hub.Data.DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {r.CountTable} WHERE ISNULL(is_deleted,0)=0");
            }
            catch { return 0; }
        }

        public static string GetTitle(string featureKey, int language)
        {
            if (!string.IsNullOrWhiteSpace(featureKey) && _rules.TryGetValue(featureKey, out var r))
                return language == 0 ? r.TitleAr : r.TitleEn;
            return "";
        }

        /// <summary>الباقة الدنيا المطلوبة لفتح الميزة بالكامل (تُعيد الافتراضي Free للميزات غير المعروفة).</summary>
        public static SubscriptionPlan GetRequiredPlan(string featureKey)
        {
            // Unknown or blank keys report Free.
            if (!string.IsNullOrWhiteSpace(featureKey) && _rules.TryGetValue(featureKey, out var r)) return r.MinPlan;
            return SubscriptionPlan.Free;
        }

        /// <summary>رسالة الترقية المشتركة — تختلف بحسب وصف الباقة (عرض / معاينة).</summary>
        public static string UpgradeMessage(string featureKey, int language)
        {
            string feature = GetTitle(featureKey, language);
            string planName = GetRequiredPlan(featureKey).ToString();
            // The limit only picks the wording. An unknown key gets int.MaxValue and so gets the
            // preview text.
            int limit = GetPreviewActions(featureKey);

            if (language == 0)
            {
                string f = string.IsNullOrEmpty(feature) ? "هذه الميزة" : $"ميزة «{feature}»";
                return limit <= 0
                    ? $"🔒 {f} متاحة للعرض فقط في باقتك الحالية.\nللاستخدام الكامل يلزم ترقية الاشتراك إلى باقة {planName} أو أعلى."
                    : $"🔒 {f} في وضع المعاينة — تم استخدام عدد الحركات التجريبية المسموح بها ({limit}).\nللاستخدام الكامل يلزم ترقية الاشتراك إلى باقة {planName} أو أعلى.";
            }
            string f2 = string.IsNullOrEmpty(feature) ? "This feature" : $"\"{feature}\"";
            return limit <= 0
                ? $"🔒 {f2} is view-only on your current plan.\nUpgrade to the {planName} plan or higher for full access."
                : $"🔒 {f2} is in preview mode — the trial action limit ({limit}) has been used.\nUpgrade to the {planName} plan or higher for full access.";
        }

        /// <summary>نص شارة المعاينة (فارغ إن لم تكن الميزة على طبقة المعاينة).</summary>
        public static string GetPreviewBadge(string featureKey, int language)
        {
            // Full-access features get an empty badge.
            if (!IsPreview(featureKey)) return "";
            int limit = GetPreviewActions(featureKey);
            if (language == 0)
            {
                return limit <= 0
                    ? $"🔒 وضع المعاينة — عرض فقط | الترقية إلى {GetRequiredPlan(featureKey)} تفتح الميزة بالكامل"
                    : $"🔒 وضع المعاينة — مسموح بـ {limit} حركة تجريبية | الترقية إلى {GetRequiredPlan(featureKey)} تفتح الميزة بالكامل";
            }
            return limit <= 0
                ? $"🔒 Preview mode — view only | Upgrade to {GetRequiredPlan(featureKey)} for full access"
                : $"🔒 Preview mode — {limit} trial action allowed | Upgrade to {GetRequiredPlan(featureKey)} for full access";
        }
    }
}

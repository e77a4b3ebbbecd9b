using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// بوابة الصلاحيات — كل شاشة تتحقق من سماحيتها قبل الفتح
    /// القاعدة: Admin = مسموح لكل شيء | مستخدم عادي = حسب صلاحياته المسندة
    /// </summary>
    public static class PermissionGate
    {
        // صلاحية على مستوى الوحدة:
        // عند تفعيلها تُحجب الوحدات والشاشات المالية بالكامل.
        public const string HIDE_AMOUNTS_KEY = "HIDE_AMOUNTS";

        /// <summary>
        /// App.Language is compared with this value. 0 picks the Arabic texts and any other value
        /// picks the English ones.
        /// </summary>
        private const int LangAr = 0;

        // ===================================================================
        // الحالة المُحمّلة
        // ===================================================================
        private static readonly Dictionary<string, int> _permissions = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// This list is replaced with a new one rather than cleared. A list handed out earlier
        /// through AllowedProjects keeps its old contents.
        /// </summary>
        private static List<string> _allowedProjects = new();

        public static int CurrentUserCode { get; private set; } = 0;
        public static bool IsAdmin { get; private set; } = false;
        /// <summary>
        /// IsLoaded only records that Load ran. It stays true when the permission query failed and
        /// nothing was read.
        /// </summary>
        public static bool IsLoaded { get; private set; } = false;

        // ===================================================================
        // تحميل الصلاحيات من قاعدة البيانات (يُستدعى بعد تسجيل الدخول)
        // ===================================================================
        public static void Load(int userCode, int companyId, bool isAdmin)
        {
            // Earlier state is wiped before the query. If the read fails, a non-admin ends up with
            // an empty map and every check returns NoAccess, never a previous user's grants.
            CurrentUserCode = userCode;
            IsAdmin = isAdmin;
            _permissions.Clear();
            IsLoaded = true;
            _allowedProjects = new List<string>();

            // Admins skip the query and the project build. Their project list stays empty, which
            // means no project restriction.
            if (isAdmin) return; // Admin له كل شيء

            try
            {
                // Soft-deleted grants are excluded. is_deleted may hold a bit or text, so it is
                // compared as lower-cased text against '1' and 'true'.
                var table = DatabaseHelper.ExecuteQuery($@"
                    SELECT module_code, permission_level
                    FROM user_permissions
                    WHERE user_code = N'{userCode}'
                       
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");

                // Codes are trimmed and matched case-insensitively. When a code appears twice, the
                // later row overwrites the earlier one.
                foreach (System.Data.DataRow row in table.Rows)
                {
                    var code = row["module_code"]?.ToString()?.Trim() ?? "";
                    // A NULL level reads as 0, NoAccess. Rows with a blank code are dropped.
                    var level = row["permission_level"] != DBNull.Value ? Convert.ToInt32(row["permission_level"]) : 0;
                    if (!string.IsNullOrEmpty(code))
                        _permissions[code] = level;
                }
            }
            catch { /* لو الجدول مش موجود نعتبر كل شيء ممنوع */ }

            // This also runs after a failed query, so the project scope cache is invalidated on
            // every non-admin load.
            BuildAllowedProjects();
        }

        /// <summary>
        /// Returns to the state before any Load. IsAdmin is false and the map is empty, so every
        /// check denies until the next Load.
        /// </summary>
        public static void Clear()
        {
            _permissions.Clear();
            _allowedProjects = new List<string>();
            CurrentUserCode = 0;
            IsAdmin = false;
            IsLoaded = false;
        }

        // ===================================================================
        // 🔒  حجب المبالغ (صلاحية مستوى الوحدة HIDE_AMOUNTS)
        // ===================================================================
        public static bool HideAmounts
            => !IsAdmin && _permissions.TryGetValue(HIDE_AMOUNTS_KEY, out var l) && l > 0;

        // الوحدات المالية = تروح كلها لو الحجب مفعّل
        private static readonly HashSet<string> _financialModules =
            new(StringComparer.OrdinalIgnoreCase) { "payroll" };

        // الشاشات المالية التابعة لوحدات عامة
        private static readonly HashSet<string> _financialScreens =
            new(StringComparer.OrdinalIgnoreCase)
            {
                "AwardsForm", "LeaveEncashmentForm", "ImportProjectsForm",
                "CostBudgetPage", "CostActualsPage", "CostCommitmentsPage", "CashFlowPage",
                "CostCategoriesPage", "PricingQuotesPage", "PricingBoqPage", "PricingIndirectCostsPage",
                "PricingMaterialsPage", "PricingLaborPage", "PricingCategoriesPage",
                "ProjectReceiptVouchersPage", "ManpowerCostReport",
                "TenderPricingPage", "ContractsPage", "ProgressClaimsPage",
                "CostPerHireForm", "TrainingBudgetForm", "TrainingCostAnalysisForm"
            };

        /// <summary>الشاشات المالية الثابتة — تتخفى لو الحجب مفعّل حتى لو كود المستخدم فيها.</summary>
        public static bool IsFinancialScreen(string screenKey)
            => !string.IsNullOrEmpty(screenKey) && _financialScreens.Contains(screenKey);

        // ===================================================================
        // 🔑  الدوال الرئيسية — تستخدمها كل شاشة
        // ===================================================================

        // سقف كود المشروع — فاضي = الكل
        private static void BuildAllowedProjects()
        {
            // Keys of the form "PROJ:<code>" with a level above zero become allowed projects.
            // Example: {"PROJ: P12"=1, "PROJ:"=3, "PROJ:A7"=0} gives ["P12"]. An empty list means
            // all projects.
            _allowedProjects = IsAdmin ? new List<string>()
                : _permissions.Where(kv => kv.Value > 0 && kv.Key.StartsWith("PROJ:", StringComparison.OrdinalIgnoreCase))
                              .Select(kv => kv.Key.Substring("PROJ:".Length).Trim())
                              .Where(x => x.Length > 0)
                              .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                              .ToList();
            // أي كاش قديم لنطاق المشاريع لازم يتنضّف بعد إعادة البناء
            UserProjectScope.Invalidate();
        }

        /// <summary>
        /// Read-only view of the current list. A later Load or Clear swaps in a new list instead of
        /// changing this one.
        /// </summary>
        public static IReadOnlyList<string> AllowedProjects => _allowedProjects;

        /// <summary>تعديل العمالة — مسموح لو مفيش حصر مشاريع أو عنده MANPOWER_EDIT.</summary>
        public static bool CanEditManpower
            => AllowedProjects.Count == 0 || (_permissions.TryGetValue("MANPOWER_EDIT", out var l) && l > 0);

        /// <summary>
        /// Order of checks: admin first, then an empty code, then financial masking, then the
        /// lookup. A module with no row returns NoAccess.
        /// </summary>
        public static int Level(string moduleCode)
        {
            if (IsAdmin) return PermissionLevel.FullAccess;
            if (string.IsNullOrEmpty(moduleCode)) return PermissionLevel.NoAccess;
            // Masking wins over an explicit grant on a financial module. HideAmounts is true only
            // for non-admins whose HIDE_AMOUNTS level is above zero.
            if (HideAmounts && _financialModules.Contains(moduleCode)) return PermissionLevel.NoAccess;
            return _permissions.TryGetValue(moduleCode, out var l) ? l : PermissionLevel.NoAccess;
        }

        // هل يقدر يفتح الشاشة؟ (أي مستوى لا يساوي "ممنوع")
        public static bool CanAccess(string moduleCode) => Level(moduleCode) > PermissionLevel.NoAccess;

        // هل يقدر يعرض البيانات؟ (قراءة فقط أو أكثر)
        public static bool CanRead(string moduleCode)
        {
            var l = Level(moduleCode);
            // AddOnly (2) is left out even though it is numerically above ReadOnly (1). Levels
            // must be compared by equality, never with >=.
            return l == PermissionLevel.ReadOnly || l == PermissionLevel.FullAccess;
        }

        // هل يقدر يضيف سجلات جديدة؟ (إدخال فقط أو أكثر)
        public static bool CanAdd(string moduleCode)
        {
            var l = Level(moduleCode);
            // ReadOnly is left out even though it is numerically below AddOnly. Only AddOnly and
            // FullAccess may add.
            return l == PermissionLevel.AddOnly || l == PermissionLevel.FullAccess;
        }

        // هل يقدر يعدل سجلات موجودة؟ (كامل فقط)
        public static bool CanEdit(string moduleCode) => Level(moduleCode) == PermissionLevel.FullAccess;

        // هل يقدر يحذف سجلات؟ (كامل فقط)
        public static bool CanDelete(string moduleCode) => Level(moduleCode) == PermissionLevel.FullAccess;

        // هل يقدر يشوف التقارير؟ (قراءة فقط أو أكثر)
        public static bool CanViewReports(string moduleCode) => CanRead(moduleCode);

        // ===================================================================
        // 🔑  دوال بالـ screen_key — أدق من الدوال السابقة (تستخدم داخل كل شاشة)
        // ===================================================================

        // مستوى الصلاحية الفعلي لـ "شاشة" داخل "وحدة"
        // الأولوية: screenKey أولاً (لو فيه إعداد مخصص) → وإلا moduleCode
        public static int LevelForScreen(string moduleCode, string screenKey)
        {
            if (IsAdmin) return PermissionLevel.FullAccess;
            // Masking is checked before the screen override, so a screen-level grant cannot reveal
            // a financial screen. A null moduleCode is looked up as an empty string.
            if (HideAmounts && (_financialModules.Contains(moduleCode ?? "") || IsFinancialScreen(screenKey)))
                return PermissionLevel.NoAccess; // 🔒 شاشات مالية مخفية بالكامل
            // A screen entry wins even when it is lower than the module's level. For example,
            // module 3 with screen 1 gives 1, and a screen entry of 0 denies a screen in a granted
            // module.
            if (!string.IsNullOrEmpty(screenKey) && _permissions.TryGetValue(screenKey, out var l))
                return l; // شاشة مخصصة في الصلاحيات — نتجاوز مستوى الوحدة
            // With no screen entry, Level handles a null or empty module and applies module-level
            // masking again.
            return Level(moduleCode); // احتياط: رجوع لمستوى الوحدة لو مفيش screenKey
        }

        // هل يقدر يفتح الشاشة؟
        public static bool CanAccessScreen(string moduleCode, string screenKey)
            => LevelForScreen(moduleCode, screenKey) > PermissionLevel.NoAccess;

        // هل يقدر يعرض البيانات (قراءة)؟
        public static bool CanReadScreen(string moduleCode, string screenKey)
        {
            var l = LevelForScreen(moduleCode, screenKey);
            return l == PermissionLevel.ReadOnly || l == PermissionLevel.FullAccess;
        }

        // هل يقدر يضيف؟ — مستوى "إدخال فقط" أو أكثر + FeatureGate يسمح بالكتابة.
        public static bool CanAddScreen(string moduleCode, string screenKey)
        {
            var l = LevelForScreen(moduleCode, screenKey);
            bool permits = l == PermissionLevel.AddOnly || l == PermissionLevel.FullAccess;
            // Both the permission level and FeatureGate must allow writing. The screen key passed
            // here may be null when an overload without one was used.
            return permits && FeatureGate.AllowsWrite(screenKey);
        }

        // هل يقدر يعدل؟ — كامل فقط + FeatureGate يسمح بالكتابة.
        public static bool CanEditScreen(string moduleCode, string screenKey)
            => LevelForScreen(moduleCode, screenKey) == PermissionLevel.FullAccess
               && FeatureGate.AllowsWrite(screenKey);

        // هل يقدر يحذف؟ — كامل فقط + FeatureGate يسمح بالكتابة.
        public static bool CanDeleteScreen(string moduleCode, string screenKey)
            => LevelForScreen(moduleCode, screenKey) == PermissionLevel.FullAccess
               && FeatureGate.AllowsWrite(screenKey);

        // هل يقدر يشوف التقارير؟
        public static bool CanViewReportsScreen(string moduleCode, string screenKey)
            => CanReadScreen(moduleCode, screenKey);

        // ===================================================================
        // 🚪  دوال التفاعل مع الشاشات — call في أول كل UserControl.Loaded
        // ===================================================================

        /// <summary>
        /// تتحقق لو المستخدم عنده الصلاحية لفتح هذه الشاشة
        /// لو ما عندهش → تعرض رسالة وترجع false (يجب إرجاع فوراً بدون كمان تحميل)
        /// </summary>
        public static bool RequireAccess(UserControl page, string moduleCode, bool autoClose = true)
            => RequireAccess(page, moduleCode, null, autoClose);

        public static bool RequireAccess(UserControl page, string moduleCode, string screenKey, bool autoClose = true)
        {
            // With a null screenKey this reduces to the module-level check.
            if (CanAccessScreen(moduleCode, screenKey)) return true;

            // With autoClose false the caller gets false without any message and must handle the
            // denial itself.
            if (autoClose)
            {
                var message = App.Language == LangAr
                    ? "❌ ليس لديك صلاحية للدخول إلى هذه الشاشة"
                    : "❌ You don't have permission to access this screen";

                // The message and close happen later, after Loaded. The caller must still stop
                // loading as soon as false is returned.
                DeferDenialClose(page, message);
            }

            return false;
        }

        /// <summary>
        /// تتحقق لو عنده صلاحية العرض — خيار "إدخال فقط" ما يشوفش
        /// </summary>
        public static bool RequireReportAccess(UserControl page, string moduleCode, bool autoClose = true)
            => RequireReportAccess(page, moduleCode, null, autoClose);

        public static bool RequireReportAccess(UserControl page, string moduleCode, string screenKey, bool autoClose = true)
        {
            // Needs ReadOnly or FullAccess. An AddOnly user can open entry screens but is refused
            // here.
            if (CanViewReportsScreen(moduleCode, screenKey)) return true;
            if (autoClose)
            {
                DeferDenialClose(page, App.Language == LangAr
                    ? "❌ صلاحية \"إدخال فقط\" — لا تسمح بعرض التقارير"
                    : "❌ \"Add Only\" permission — Reports are not accessible");
            }
            return false;
        }

        /// <summary>
        /// تعرض رسالة وتغلق الشاشة — مناسبة للاستخدام في Loaded event
        /// </summary>
        public static void DenyAndClose(UserControl page, string? customMessage = null)
        {
            // A caller's message replaces the default one. This always denies and does not check
            // any permission itself.
            var message = customMessage ?? (App.Language == LangAr
                ? "❌ ليس لديك صلاحية"
                : "❌ You don't have permission");

            // نأجل الرفض لحد ما الصفحة تتحمّل
            DeferDenialClose(page, message);
        }

        /// <summary>
        /// رفض ومقاطعة قبل الفتح: نعرض الرسالة فقط بعد اكتمال تحميل الصفحة
        /// ثم نغلق الصفحة أو النافذة حسب مكان الفتح.
        /// </summary>
        private static void DeferDenialClose(UserControl page, string message)
        {
            // The variable is declared before it is assigned, so the lambda can unsubscribe
            // itself. The denial runs once per call.
            RoutedEventHandler? handler = null;

            handler = (_, _) =>
            {
                // Unsubscribing first means that if the page is loaded again, the message is not
                // shown a second time.
                page.Loaded -= handler;

                // Background priority lets the page finish rendering before the message appears.
                page.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // A failure while showing the message does not stop the close that follows.
                    try { Work_Hub.Tools.msgs.Show(message); } catch { }

                    // The close is queued as a separate Background item, so it runs only after the
                    // message call has returned.
                    page.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        try
                        {
                            var window = Window.GetWindow(page);
                            // Inside the desktop host, only the current page is closed, not the
                            // host window. The host is activated first.
                            if (window is desktop desktopWindow)
                            {
                                try
                                {
                                    if (!desktopWindow.IsActive)
                                        desktopWindow.Activate();
                                }
                                catch { }

                                desktopWindow.CloseCurrentPage();
                            }
                            else if (window != null && !ReferenceEquals(window, Application.Current?.MainWindow))
                            {
                                try { window.Close(); return; } catch { }
                            }
                            else
                            {
                                // This is the fallback for the main window or no window: the page
                                // is detached from a ContentControl parent. Any other kind of
                                // parent is left as it is.
                                if (page.Parent is ContentControl content)
                                    content.Content = null;
                            }
                        }
                        catch { }
                    }));
                }));
            };

            // Loaded does not fire again for a page that is already loaded, so the handler is run
            // directly.
            if (page.IsLoaded)
                handler(page, new RoutedEventArgs());
            else
                page.Loaded += handler;
        }

        /// <summary>
        /// تطبيق صلاحيات الأزرار والحقول بشكل تلقائي — يبحث عن أزرار بأسماء شائعة
        /// </summary>
        public static void ApplyToForm(DependencyObject root, string moduleCode, bool isEdit)
            => ApplyToForm(root, moduleCode, null, isEdit);

        /// <summary>
        /// This only disables controls and never re-enables them. Any exception is swallowed, so a
        /// failure leaves the form partly or fully enabled.
        /// </summary>
        public static void ApplyToForm(DependencyObject root, string moduleCode, string? screenKey, bool isEdit)
        {
            try
            {
                // isEdit selects the edit check; otherwise the add check is used. Both also
                // require FeatureGate to allow writing.
                var allowedToModify = isEdit ? CanEditScreen(moduleCode, screenKey) : CanAddScreen(moduleCode, screenKey);

                if (allowedToModify) return;

                // تعطيل الأزرار اللي فيها أكشن تعديل/حفظ
                foreach (var btn in FindVisualChildren<Button>(root))
                {
                    // Names are matched by substring after lower-casing, so "btnCancelEdit" counts
                    // as a cancel button.
                    var name = (btn.Name ?? "").ToLowerInvariant();
                    // True for names containing cancel, close, back, help, print or export. Those
                    // buttons stay enabled. Every other button, unnamed ones included, is
                    // disabled.
                    var isModifyButton = name.Contains("cancel") || name.Contains("close") || name.Contains("back")
                        || name.Contains("help") || name.Contains("print") || name.Contains("export");
                    // الأزرار الباقية (save, delete, edit, btnClear...) معطلة للجميع عدا الإلغاء/الإغلاق
                    if (!isModifyButton) btn.IsEnabled = false;
                }

                // تعطيل الحقول النصية
                foreach (var tb in FindVisualChildren<TextBox>(root)) tb.IsEnabled = false;
                // Only controls already in the visual tree are found. Anything not yet loaded or
                // templated (another tab, a collapsed template) is missed, so call this after the
                // form has loaded.
                foreach (var cb in FindVisualChildren<ComboBox>(root)) cb.IsEnabled = false;
                foreach (var chk in FindVisualChildren<CheckBox>(root)) chk.IsEnabled = false;
                foreach (var dp in FindVisualChildren<DatePicker>(root)) dp.IsEnabled = false;
                foreach (var pwd in FindVisualChildren<PasswordBox>(root)) pwd.IsEnabled = false;
                foreach (var rb in FindVisualChildren<RadioButton>(root)) rb.IsEnabled = false;
                foreach (var lst in FindVisualChildren<ListBox>(root)) lst.IsEnabled = false;
            }
            catch { }
        }

        /// <summary>
        /// تطبيق صلاحيات الأزرار في صفحة Create/List (أزرار Add, Edit, Delete)
        /// </summary>
        public static void ApplyToButtons(DependencyObject root, string moduleCode)
            => ApplyToButtons(root, moduleCode, null);

        public static void ApplyToButtons(DependencyObject root, string moduleCode, string? screenKey)
        {
            try
            {
                // The same precedence as LevelForScreen applies: masking, then the screen entry,
                // then the module level.
                var level = LevelForScreen(moduleCode, screenKey);
                bool fine = FeatureGate.AllowsWrite(screenKey); // الشاشة تسمح بالكتابة
                // Full access with a writable screen leaves every button as it is.
                if (level == PermissionLevel.FullAccess && fine) return; // لو كامل → سيبها زي ما هي

                // A screen that FeatureGate marks as not writable disables add, edit and delete
                // even for FullAccess.
                bool canAdd    = (level == PermissionLevel.AddOnly || level == PermissionLevel.FullAccess) && fine;
                bool canEdit   = level == PermissionLevel.FullAccess && fine;
                bool canDelete = level == PermissionLevel.FullAccess && fine;

                foreach (var btn in FindVisualChildren<Button>(root))
                {
                    var name = (btn.Name ?? "").ToLowerInvariant();
                    // Buttons without a name are never touched here, unlike ApplyToForm.
                    if (string.IsNullOrEmpty(name)) continue;

                    // Categories are matched by substring, so any name containing "add" or "save"
                    // counts as an add button. The exempt names checked next win over every
                    // category; for example, "btnSaveAndClose" stays enabled.
                    bool isAdd    = name.Contains("add") || name.Contains("new") || name.Contains("save") || name.Contains("create") || name.Contains("insert") || name.Contains("submit");
                    bool isEdit   = name.Contains("edit") || name.Contains("update") || name.Contains("modify");
                    bool isDelete = name.Contains("delete") || name.Contains("remove") || name.Contains("trash");
                    bool isApprove = name.Contains("approve") || name.Contains("reject");

                    // تجاهل الأزرار الآمنة
                    if (name.Contains("cancel") || name.Contains("close") || name.Contains("refresh")
                        || name.Contains("print") || name.Contains("export") || name.Contains("search")
                        || name.Contains("help") || name.Contains("minimize") || name.Contains("clear"))
                        continue;

                    // ✅ الحذف: لو المستخدم مش عنده صلاحية حذف — الزر يبقى معطّل
                    if (isDelete && !canDelete) { btn.IsEnabled = false; continue; }
                    // A name can match several categories. The button is disabled if any matching
                    // category is not permitted. Approve and reject need the same level as edit.
                    if (isEdit   && !canEdit  ) { btn.IsEnabled = false; continue; }
                    if (isApprove && !canEdit ) { btn.IsEnabled = false; continue; }

                    if (isAdd && !canAdd) { btn.IsEnabled = false; continue; }
                }
            }
            catch { }
        }

        // ===================================================================
        // 🔍  دوال مساعدة للبحث عن العناصر في الـ Visual Tree
        // ===================================================================

        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject? parent) where T : DependencyObject
        {
            // Depth-first walk that yields a parent before its descendants. It is lazy, so
            // controls are found only while the caller enumerates.
            if (parent == null) yield break;
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t) yield return t;
                foreach (var desc in FindVisualChildren<T>(child))
                    yield return desc;
            }
        }

        /// <summary>
        /// This uses the module level only, not a screen override. Any value outside 1 to 3 is
        /// shown as No Access.
        /// </summary>
        public static string GetLevelLabel(string moduleCode, int language)
        {
            var level = Level(moduleCode);
            return level switch
            {
                PermissionLevel.FullAccess => language == LangAr ? "✏️ صلاحية كاملة" : "✏️ Full Access",
                PermissionLevel.AddOnly    => language == LangAr ? "📝 إدخال فقط" : "📝 Add Only",
                PermissionLevel.ReadOnly   => language == LangAr ? "👁️ قراءة فقط" : "👁️ Read Only",
                _ => language == LangAr ? "🚫 ممنوع" : "🚫 No Access"
            };
        }
    }
}

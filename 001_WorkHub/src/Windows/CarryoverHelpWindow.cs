/*
 * Shows a fixed help dialog about leave carryover rules, with every visible string picked in the
 * constructor from a language code. The constructor loads the markup, then fills nine named
 * elements with either Arabic right-to-left text or English left-to-right text: the title, the
 * subtitle, the OK button and three label/body pairs. ApplyTheme can then swap five brush
 * resources to a dark palette. Both button handlers close the window. Nothing is read from data or
 * computed; the strings only describe the carryover screen and its fields.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class CarryoverHelpWindow : Window
    {
        /// <summary>
        /// A language of 0, which is the default, selects Arabic. Every other value, such as 1 or
        /// -1, falls through to the English branch.
        /// </summary>
        public CarryoverHelpWindow(int language = 0)
        {
            // Must run before any assignment below, because txtTitle, lblS1 and the other named
            // fields are created when the markup loads; assigning to them earlier would hit null
            // references.
            InitializeComponent();
            if (language == 0)
            {
                // FlowDirection is an inherited WPF property, so setting it on the window mirrors
                // the layout of every child element that doesn't override it. That gives Arabic
                // its right-to-left reading order.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - قواعد الترحيل";
                txtSubtitle.Text = "Carryover Rules";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "ما هو الترحيل؟";
                // Body text is built by string concatenation with embedded \n breaks. The line
                // layout inside each text block comes from these breaks, not from separate
                // elements. Names such as max_carry_days and expiry_months appear verbatim in both
                // languages.
                txtS1.Text = "الترحيل (Carryover) = نقل رصيد الإجازات المتبقي من سنة إلى السنة التالية.\n\n" +
                    "هذه الشاشة تحدد القواعد لكل نوع إجازة:\n— هل الترحيل مسموح أم ممنوع؟\n— كم يوم بحد أقصى؟\n— هل له صلاحية انتهاء؟\n\n" +
                    "كل قاعدة مرتبطة بنوع إجازة + سنة محددة.\nيمكن إنشاء قواعد مختلفة لسنوات مختلفة.\n\n" +
                    "5 مؤشرات: إجمالي 🔄 | مسموح ✅ | ممنوع 🚫 | بسقف 📊 | بتاريخ انتهاء ⏰";
                lblS2.Text = "طرق الترحيل";
                txtS2.Text = "4 طرق ترحيل:\n\n" +
                    "✅ كامل (Full) — ينتقل كل الرصيد المتبقي بدون حد\n" +
                    "📊 بسقف (Capped) — ينتقل حتى max_carry_days فقط\n" +
                    "📈 نسبة مئوية (Percentage) — cap_percentage% من المتبقي\n" +
                    "🚫 بدون (None) — لا ترحيل (يخسر الرصيد)\n\n" +
                    "⏰ صلاحية الترحيل:\n— expiry_months = عدد أشهر صلاحية الرصيد المرحّل\n— مثال: 3 أشهر = يجب استخدامه قبل مارس\n— 0 = بدون تاريخ انتهاء\n\n" +
                    "📌 عند إلغاء تحديد 'الترحيل مسموح' يتم تعطيل كل الحقول";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 أنشئ أنواع الإجازات أولاً في Leave Types\n" +
                    "💡 قاعدة واحدة لكل (نوع + سنة)\n" +
                    "💡 'معالجة تلقائية' = النظام يرحّل تلقائياً نهاية السنة\n" +
                    "💡 إشعار الموظف/HR عند معالجة الترحيل\n" +
                    "💡 قانون العمل القطري: ترحيل الإجازة السنوية مسموح\n" +
                    "💡 الإجازة المرضية عادة لا تُرحّل\n" +
                    "💡 السنة المطبقة = السنة التي يُنقل منها (المصدر)";
            }
            else
            {
                // Sets the same nine properties as the Arabic branch, so this constructor assigns
                // every label whichever language is chosen.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Carryover Rules";
                txtSubtitle.Text = "Carryover Rules Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "What is Carryover?";
                txtS1.Text = "Carryover = transferring remaining leave balance from one year to the next.\n\n" +
                    "This screen defines rules per leave type:\n— Is carryover allowed or denied?\n— Maximum days to carry?\n— Does it expire after certain months?\n\n" +
                    "Each rule links to a leave type + specific year.\n" +
                    "Different rules can exist for different years.\n\n" +
                    "5 KPIs: Total 🔄 | Allowed ✅ | Denied 🚫 | Capped 📊 | With Expiry ⏰";
                lblS2.Text = "Carry Methods";
                txtS2.Text = "4 carry methods:\n\n" +
                    "✅ Full — entire remaining balance carries over\n" +
                    "📊 Capped — carries up to max_carry_days only\n" +
                    "📈 Percentage — cap_percentage% of remaining\n" +
                    "🚫 None — no carryover (balance is lost)\n\n" +
                    "⏰ Expiry:\n— expiry_months = months the carried balance is valid\n— Example: 3 months = must be used before March\n— 0 = no expiry date\n\n" +
                    "📌 Unchecking 'Carryover Allowed' disables all fields";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 Create Leave Types first in the Leave Types screen\n" +
                    "💡 One rule per (type + year) combination\n" +
                    "💡 'Auto-process' = system carries over at year end\n" +
                    "💡 Employee/HR notification on carryover processing\n" +
                    "💡 Qatar Labor Law: annual leave carryover is allowed\n" +
                    "💡 Sick leave typically does not carry over\n" +
                    "💡 Apply year = the source year (carry FROM)";
            }
        }

        /// <summary>
        /// Acts only when isDarkMode is true. It replaces five entries in this window's own
        /// Resources dictionary with new opaque brushes parsed from #RRGGBB strings. Passing false
        /// changes nothing, so whatever brushes are already in place stay.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // ColorConverter.ConvertFromString returns object, hence the cast to Color. A
                // malformed string would throw here instead of falling back to a default.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// BtnClose and BtnOK both call Close, so either button ends the dialog in the same way.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

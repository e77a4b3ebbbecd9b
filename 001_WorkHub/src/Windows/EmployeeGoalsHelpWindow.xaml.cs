/*
 * Shows a fixed help page about employee goals, in Arabic or English and in a dark or light
 * palette. The constructor builds the XAML elements, stores the chosen language and reads the
 * application-wide dark-mode flag from App. It then fills every text element and colours the
 * window. ApplyTheme stays public so the theme can be switched again while the window is open, but
 * the language is fixed once the window is constructed.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EmployeeGoalsHelpWindow : Window
    {
        /// <summary>
        /// Language code from the constructor: 0 selects Arabic and any other value, for example 1
        /// or -1, selects English. Only ApplyLanguage reads it, and nothing changes it afterwards.
        /// </summary>
        private int _language;
        /// <summary>
        /// Theme last applied; seeded from App.IsDarkMode and overwritten by every ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The language parameter defaults to 0, so a caller that passes nothing gets the Arabic,
        /// right-to-left page.
        /// </summary>
        public EmployeeGoalsHelpWindow(int language = 0)
        {
            // Must run first, because it creates the named elements such as txtHelpTitle and card1
            // that ApplyLanguage and ApplyTheme write to.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close button and the OK button both just close the window; neither sets
        /// DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brush entries in the window's own resource dictionary with the dark or
        /// light palette, then paints the four cards directly. For example, ApplyTheme(true) stores
        /// #0F172A under WindowBackgroundBrush and puts #1E293B on card1 to card4.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Same colour as the CardBackgroundBrush chosen above (#1E293B dark, White light). It
            // is written straight to each card's Background, so the cards change whatever their
            // XAML refers to.
            var cardBrush = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
            card4.Background = cardBrush;
        }

        /// <summary>
        /// Parses a hex string such as #1E293B into a new SolidColorBrush on every call.
        /// ColorConverter returns object, hence the cast to Color, and a string it cannot parse
        /// makes it throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the title, subtitle, four card titles, four card bodies and the OK caption. Each
        /// body is one string whose newline breaks and bullet characters give one line per point.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // FlowDirection set on the window is inherited by its child elements, so the whole
                // layout mirrors for Arabic text.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أهداف الموظفين";
                txtHelpSubtitle.Text = "شرح نظام تحديد ومتابعة الأهداف";
                txtC1Title.Text = "ما هي الأهداف";
                txtC1Body.Text = "• الهدف = مهمة أو إنجاز محدد يُطلب من الموظف تحقيقه\n• لكل هدف: عنوان، تصنيف، أولوية، وتاريخ مستهدف\n• يمكن ربط الهدف بمؤشر أداء (KPI) لقياس التقدم\n• الأهداف تُستخدم في تقييم الأداء الدوري";
                txtC2Title.Text = "الأولويات والحالات";
                txtC2Body.Text = "• الأولوية: 🔴 عالية | 🟡 متوسطة | 🟢 منخفضة\n• ⏳ لم يبدأ → 🔄 قيد التنفيذ → ✅ على المسار\n• ⚠️ في خطر: الهدف متأخر عن الجدول\n• 🏆 مكتمل: تم تحقيق الهدف بنجاح";
                txtC3Title.Text = "التقدم والمتابعة";
                txtC3Body.Text = "• نسبة الإنجاز: 0% إلى 100% مع شريط تقدم مرئي\n• 🔴 أقل من 50% | 🟡 50-99% | 🟢 100% مكتمل\n• القيمة المستهدفة: الرقم المطلوب تحقيقه\n• عند اكتمال الهدف يُسجل تاريخ الإنجاز تلقائياً";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• اكتب أهداف SMART: محددة، قابلة للقياس، واقعية\n• اربط الهدف بمؤشر KPI لقياس دقيق\n• حدّث نسبة الإنجاز بانتظام لمتابعة فعّالة\n• استخدم التصنيفات لتنظيم الأهداف حسب النوع";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Employee Goals Help";
                txtHelpSubtitle.Text = "Understanding the goal setting & tracking system";
                txtC1Title.Text = "What are Goals";
                txtC1Body.Text = "• Goal = specific task or achievement assigned to an employee\n• Each goal has: title, category, priority, and target date\n• Goals can be linked to KPIs for progress measurement\n• Goals are used in periodic performance evaluations";
                txtC2Title.Text = "Priorities & Statuses";
                txtC2Body.Text = "• Priority: 🔴 High | 🟡 Medium | 🟢 Low\n• ⏳ Not Started → 🔄 In Progress → ✅ On Track\n• ⚠️ At Risk: goal is behind schedule\n• 🏆 Completed: goal achieved successfully";
                txtC3Title.Text = "Progress & Tracking";
                txtC3Body.Text = "• Progress: 0% to 100% with visual progress bar\n• 🔴 Below 50% | 🟡 50-99% | 🟢 100% Complete\n• Target value: the number to achieve\n• Completion date is auto-recorded when status = Completed";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Write SMART goals: Specific, Measurable, Achievable\n• Link goals to KPIs for accurate measurement\n• Update progress regularly for effective tracking\n• Use categories to organize goals by type";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Displays a fixed help dialog for the single-employee goals screen, in either Arabic or English
 * and in a dark or light palette. The constructor first builds the XAML tree, then records the
 * language code and copies the app-wide dark-mode flag. It then fills every title, body and button
 * text and applies the palette. The language is chosen once, but the palette can be reapplied
 * later through the public ApplyTheme, which rewrites the window brushes and the four card
 * backgrounds together. Both buttons simply close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class SingleEmployeeGoalsHelpWindow : Window
    {
        /// <summary>
        /// Language code from the caller: 0 selects the right-to-left Arabic text, and any other
        /// value, such as 1 or -1, falls through to English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Palette currently shown, seeded from App.IsDarkMode and overwritten by every ApplyTheme
        /// call.
        /// </summary>
        private bool _isDarkMode;

        public SingleEmployeeGoalsHelpWindow(int language = 0)
        {
            // Must come first, because named elements such as txtHelpTitle and card1 are only
            // assigned by InitializeComponent, and using them earlier would throw.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            // Language is applied only here, so a different language needs a new window instance.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The header close button and the footer OK button behave identically; neither sets a
        /// dialog result, so a caller cannot tell them apart.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            // The flag is stored first so the card brush chosen below follows the same value as
            // the branches.
            _isDarkMode = isDarkMode;
            // Each branch replaces the same five window-level brush keys; only elements that look
            // these keys up dynamically react to the new entries.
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
            // Cards get the same brush as CardBackgroundBrush, but as a direct local value, which
            // replaces any resource reference they held. These assignments must therefore stay in
            // step with the two branches above.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb;
            card2.Background = cb;
            card3.Background = cb;
            card4.Background = cb;
        }

        /// <summary>
        /// Creates a new brush on each call from a hex string; a malformed string makes
        /// ConvertFromString throw, so every literal passed here must parse.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only code 0 picks Arabic and mirrors the whole window right-to-left; the else branch
            // resets LeftToRight, so any other code renders English left-to-right.
            if (_language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أهداف الموظف";
                txtHelpSubtitle.Text = "شرح نظام تحديد ومتابعة أهداف الموظف";

                txtC1Title.Text = "كيفية الاستخدام";
                // Each body is a single string joined with newline characters, so the text block
                // shows one bullet per line; both branches keep the same bullet order per card.
                txtC1Body.Text =
                    "• اكتب رمز الموظف في خانة الرمز واضغط Enter\n" +
                    "• أو اضغط Enter/Escape على خانة فارغة لفتح البحث\n" +
                    "• اختر الموظف من القائمة المنسدلة\n" +
                    "• ستظهر جميع أهداف الموظف مع إحصائيات سريعة";

                txtC2Title.Text = "الأهداف والتقدم";
                txtC2Body.Text =
                    "• كل هدف يظهر ككارت مع شريط تقدم مرئي\n" +
                    "• حدّث النسبة مباشرة من الكارت واضغط ⟳\n" +
                    "• عند وصول النسبة 100% يتحول تلقائياً لـ 'مكتمل'\n" +
                    "• يمكن تغيير الحالة سريعاً لـ ⚠️ في خطر أو ❌ ملغي";

                txtC3Title.Text = "الأولويات والحالات";
                txtC3Body.Text =
                    "• الأولوية: 🔴 عالية | 🟡 متوسطة | 🟢 منخفضة\n" +
                    "• ⏳ لم يبدأ → 🔄 قيد التنفيذ → ✅ على المسار\n" +
                    "• ⚠️ في خطر: الهدف متأخر عن الجدول\n" +
                    "• 🏆 مكتمل: تم تحقيق الهدف | ❌ ملغي";

                txtC4Title.Text = "نصائح";
                txtC4Body.Text =
                    "• اكتب أهداف SMART: محددة، قابلة للقياس، واقعية\n" +
                    "• اربط الهدف بمؤشر KPI لقياس دقيق\n" +
                    "• حدّث نسبة الإنجاز بانتظام لمتابعة فعّالة\n" +
                    "• شريط الإحصائيات يعطيك نظرة سريعة على أداء الموظف";

                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Employee Goals Help";
                txtHelpSubtitle.Text = "Understanding the goal tracking system";

                txtC1Title.Text = "How to Use";
                txtC1Body.Text =
                    "• Type employee code in the code field and press Enter\n" +
                    "• Or press Enter/Escape on empty field to open search\n" +
                    "• Select employee from the dropdown list\n" +
                    "• All goals will appear with quick statistics";

                txtC2Title.Text = "Goals & Progress";
                txtC2Body.Text =
                    "• Each goal shows as a card with visual progress bar\n" +
                    "• Update percentage directly from card and click ⟳\n" +
                    "• When reaching 100% it auto-changes to 'Completed'\n" +
                    "• Quick-change status to ⚠️ At Risk or ❌ Cancelled";

                txtC3Title.Text = "Priorities & Statuses";
                txtC3Body.Text =
                    "• Priority: 🔴 High | 🟡 Medium | 🟢 Low\n" +
                    "• ⏳ Not Started → 🔄 In Progress → ✅ On Track\n" +
                    "• ⚠️ At Risk: goal is behind schedule\n" +
                    "• 🏆 Completed: goal achieved | ❌ Cancelled";

                txtC4Title.Text = "Tips";
                txtC4Body.Text =
                    "• Write SMART goals: Specific, Measurable, Achievable\n" +
                    "• Link goals to KPIs for accurate measurement\n" +
                    "• Update progress regularly for effective tracking\n" +
                    "• Stats bar gives you a quick overview of employee performance";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

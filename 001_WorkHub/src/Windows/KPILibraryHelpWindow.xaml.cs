/*
 * Shows a fixed help window about the KPI library: a title, a subtitle, four titled cards of
 * bullet text and an OK button. The constructor builds the XAML tree, fills every text element for
 * the chosen language, and then colours the window from the app-wide dark-mode flag. The language
 * is applied once and stays fixed for the window's lifetime. ApplyTheme is public, so an open
 * window can be recoloured later. Both buttons only close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class KPILibraryHelpWindow : Window
    {
        /// <summary>
        /// Language selector: 0 gives Arabic text with a right-to-left layout, and every other
        /// value gives English. Only ApplyLanguage reads it.
        /// </summary>
        private int _language;
        /// <summary>
        /// The last theme passed to ApplyTheme; the constructor seeds it from App.IsDarkMode.
        /// </summary>
        private bool _isDarkMode;

        public KPILibraryHelpWindow(int language = 0)
        {
            // This must run first because it creates txtHelpTitle, card1 and the other named
            // elements that ApplyLanguage and ApplyTheme write to; calling either of them earlier
            // would touch null fields.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Neither handler sets DialogResult, so a ShowDialog caller gets false whichever button
        /// closes the window.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Replaces the brushes stored under five keys in this window's own resource
            // dictionary; both branches set the same five keys, so toggling leaves no stale entry
            // behind.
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

            // The four cards also get their background assigned directly, which overrides any
            // resource reference on them; the value matches CardBackgroundBrush in each mode, e.g.
            // dark gives #1E293B to both and light gives White to both.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a colour string such as "#0F172A" into a new brush, so every ApplyTheme call
        /// allocates fresh brushes; a string that ColorConverter cannot parse throws, so only valid
        /// colour literals belong here.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only the exact value 0 selects Arabic; values such as 1, 2 or -1 all fall through to
            // English.
            if (_language == 0)
            {
                // FlowDirection set on the window is inherited by its children, which mirrors the
                // whole layout for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة مكتبة مؤشرات الأداء";
                txtHelpSubtitle.Text = "شرح إدارة مؤشرات قياس الأداء KPI";

                txtC1Title.Text = "ما هو مؤشر الأداء KPI";
                // The bullets are joined with \n into one Text value, so each bullet shows on its
                // own line.
                txtC1Body.Text =
                    "• مؤشر الأداء (KPI) = مقياس كمي لتقييم أداء الموظف\n" +
                    "• لكل مؤشر: اسم عربي/إنجليزي، تصنيف، ووحدة قياس\n" +
                    "• يُستخدم في تقييمات الأداء الدورية\n" +
                    "• المكتبة تحتوي المؤشرات الجاهزة للاستخدام";

                txtC2Title.Text = "وحدات القياس وأنواع الأهداف";
                txtC2Body.Text =
                    "• % نسبة مئوية: مثل نسبة الإنجاز، رضا العملاء\n" +
                    "• # عدد: مثل عدد المبيعات، المشاريع المنجزة\n" +
                    "• 💰 مبلغ: مثل الإيرادات المحققة\n" +
                    "• 📅 أيام / ⏰ ساعات: مثل وقت الإنجاز\n" +
                    "• 📈 الأعلى أفضل | 📉 الأقل أفضل | 🎯 قيمة محددة";

                txtC3Title.Text = "الأوزان والأهداف";
                txtC3Body.Text =
                    "• الوزن: نسبة أهمية المؤشر من إجمالي التقييم (%)\n" +
                    "• مثال: رضا العملاء 30%، الإنتاجية 25%\n" +
                    "• مجموع أوزان المؤشرات يجب أن يساوي 100%\n" +
                    "• الهدف الافتراضي: القيمة المتوقع تحقيقها";

                txtC4Title.Text = "كيفية الاستخدام";
                txtC4Body.Text =
                    "• اضغط 'مؤشر جديد' لإضافة مؤشر أداء\n" +
                    "• اختر مؤشر من القائمة اليسرى لتعديله أو حذفه\n" +
                    "• حدد التصنيف لتنظيم المؤشرات في مجموعات\n" +
                    "• المؤشرات الفعّالة فقط تظهر في شاشات التقييم";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Each branch assigns the same set of properties; a new control needs text in both
                // branches, or it keeps its XAML value in one language.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "KPI Library Help";
                txtHelpSubtitle.Text = "Understanding Key Performance Indicators management";

                txtC1Title.Text = "What is a KPI";
                txtC1Body.Text =
                    "• KPI = Key Performance Indicator to measure employee performance\n" +
                    "• Each KPI has: Arabic/English name, category, and measurement unit\n" +
                    "• Used in periodic performance evaluations\n" +
                    "• The library contains ready-to-use indicators";

                txtC2Title.Text = "Units & Target Types";
                txtC2Body.Text =
                    "• % Percentage: e.g. completion rate, customer satisfaction\n" +
                    "• # Number: e.g. sales count, completed projects\n" +
                    "• 💰 Currency: e.g. achieved revenue\n" +
                    "• 📅 Days / ⏰ Hours: e.g. completion time\n" +
                    "• 📈 Higher is Better | 📉 Lower is Better | 🎯 Exact Value";

                txtC3Title.Text = "Weights & Targets";
                txtC3Body.Text =
                    "• Weight: importance of KPI in total evaluation (%)\n" +
                    "• Example: Customer Satisfaction 30%, Productivity 25%\n" +
                    "• Sum of all KPI weights should equal 100%\n" +
                    "• Default target: the expected value to achieve";

                txtC4Title.Text = "How to Use";
                txtC4Body.Text =
                    "• Click 'New KPI' to add a performance indicator\n" +
                    "• Select a KPI from the left list to edit or delete\n" +
                    "• Set category to organize KPIs into groups\n" +
                    "• Only active KPIs appear in evaluation screens";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Presents a static help window about pending performance reviews, with a header, four cards of
 * bulleted text and an OK button. Construction creates the XAML elements, writes all the texts in
 * either Arabic or English, and then applies the dark or light palette taken from App.IsDarkMode.
 * The texts are set only once, but ApplyTheme is public and may be called again while the window
 * is open. Both buttons simply close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class PendingReviewsHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic with right-to-left layout; any other number means English. It is read
        /// only by ApplyLanguage.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme last applied; it starts from App.IsDarkMode.
        /// </summary>
        private bool _isDarkMode;

        public PendingReviewsHelpWindow(int language = 0)
        {
            // This has to precede ApplyLanguage and ApplyTheme, since those write to named
            // elements such as txtC1Body and card1 that only exist after it runs.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Close and OK behave identically and leave DialogResult unset, so ShowDialog returns
        /// false either way.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Each call overwrites five resource keys on this window, then paints the four cards;
        /// calling it twice with the same flag gives the same result.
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

            // The cards are coloured directly as well as through the resource key, and the two
            // values agree: #1E293B when dark, White when light.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Builds a new SolidColorBrush from a colour literal; an unparsable string makes
        /// ColorConverter throw, so callers pass only well-formed values.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Any language other than 0, including negative values, takes the English branch.
            if (_language == 0)
            {
                // Mirrors the window and, through inheritance, all of its children for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة المراجعات المعلقة";
                txtHelpSubtitle.Text = "دليل مراجعات الأداء المعلقة";

                txtC1Title.Text = "دورة حياة المراجعة";
                // The bullet lines are concatenated with \n so that one Text property holds the
                // whole card body.
                txtC1Body.Text =
                    "• 📝 مسودة: المراجع يعمل على كتابة التقييم\n" +
                    "• ⏳ بانتظار المراجعة: تم إرسالها لانتظار الاعتماد\n" +
                    "• 📤 مرسل: تم إرسالها للموظف\n" +
                    "• ✅ تم الاعتماد: الموظف اطلع واعتمد المراجعة";

                txtC2Title.Text = "أنواع المراجعات";
                txtC2Body.Text =
                    "• 📅 سنوي: تقييم شامل نهاية العام\n" +
                    "• 📆 نصف سنوي: مراجعة منتصف العام\n" +
                    "• 📊 ربع سنوي: متابعة كل 3 أشهر\n" +
                    "• 🔍 فترة تجربة: تقييم الموظفين الجدد";

                txtC3Title.Text = "التقييم والدرجات";
                txtC3Body.Text =
                    "• التقييم الرقمي: درجة من 0.00 إلى 100.00\n" +
                    "• الدرجة: تقييم من 1 إلى 5 نجوم\n" +
                    "• التقرير يتضمن نقاط القوة ومجالات التحسين\n" +
                    "• يمكن للمدير والموظف إضافة تعليقات";

                txtC4Title.Text = "نصائح";
                txtC4Body.Text =
                    "• تابع المراجعات المسودة لضمان إكمالها في الوقت\n" +
                    "• فلتر 'بانتظار المراجعة' يوضح ما يحتاج إجراء عاجل\n" +
                    "• اطبع التقرير لمتابعة حالة المراجعات مع المدراء\n" +
                    "• استخدم فلتر النوع لمراجعة دورات تقييم محددة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // This branch sets exactly the controls the Arabic branch sets; keep the two in
                // step, or a control shows its XAML text in one language.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Pending Reviews Help";
                txtHelpSubtitle.Text = "Guide to pending performance reviews";

                txtC1Title.Text = "Review Lifecycle";
                txtC1Body.Text =
                    "• 📝 Draft: Reviewer is writing the evaluation\n" +
                    "• ⏳ Pending: Sent and awaiting approval\n" +
                    "• 📤 Submitted: Sent to the employee\n" +
                    "• ✅ Acknowledged: Employee reviewed and acknowledged";

                txtC2Title.Text = "Review Types";
                txtC2Body.Text =
                    "• 📅 Annual: Comprehensive year-end evaluation\n" +
                    "• 📆 Mid-Year: Mid-year review\n" +
                    "• 📊 Quarterly: Every 3 months follow-up\n" +
                    "• 🔍 Probation: New employee evaluation";

                txtC3Title.Text = "Scoring & Ratings";
                txtC3Body.Text =
                    "• Numeric score: 0.00 to 100.00\n" +
                    "• Rating: 1 to 5 stars\n" +
                    "• Report includes strengths and improvement areas\n" +
                    "• Both manager and employee can add comments";

                txtC4Title.Text = "Tips";
                txtC4Body.Text =
                    "• Track drafts to ensure timely completion\n" +
                    "• 'Pending' filter shows what needs urgent action\n" +
                    "• Print report to follow up with managers\n" +
                    "• Use type filter for specific review cycles";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

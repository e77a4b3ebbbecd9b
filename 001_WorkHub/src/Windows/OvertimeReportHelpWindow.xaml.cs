/*
 * Shows a static help dialog for the overtime report, in Arabic or English and themed dark or
 * light. Construction loads the markup, captures the language and App.IsDarkMode, writes all card
 * titles and bodies once, then applies the palette. The public ApplyTheme can recolor an open
 * window later, but the language is fixed for the window's lifetime. Both buttons simply close it.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class OvertimeReportHelpWindow : Window
    {
        /// <summary>
        /// A value of 0 chooses Arabic and any other value chooses English. It is consulted only
        /// when the texts are filled.
        /// </summary>
        private int _language;
        /// <summary>
        /// Tracks the palette most recently painted. It is seeded from the app setting and replaced
        /// on every ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public OvertimeReportHelpWindow(int language = 0)
        {
            // Creates the named elements that both following steps write to, so it has to come
            // first.
            InitializeComponent();
            _language = language;
            // The app-wide flag is sampled once. Afterwards, only an explicit ApplyTheme call
            // changes this window's colors.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five keyed brushes in the window's resource dictionary, so resource lookups
        /// from within the window pick up the new palette.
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
            // This dialog has three cards, and each gets a local Background equal to the card
            // resource brush. A local value overrides any style setter.
            var cardBrush = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
        }

        /// <summary>
        /// Converts a "#RRGGBB" string into a new SolidColorBrush on each call. An unparsable
        /// string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Any language value other than exactly 0 falls through to the English branch.
            if (_language == 0) // Arabic
            {
                // Set on the window so every child inherits right-to-left layout.
                FlowDirection = FlowDirection.RightToLeft;

                txtHelpTitle.Text = "مساعدة تقرير الإضافي";
                txtHelpSubtitle.Text = "شرح تقرير ساعات العمل الإضافي";

                txtC1Title.Text = "أنواع العمل الإضافي";
                txtC1Body.Text =
                    "• 📊 عادي (×1.5): بعد ساعات العمل الرسمية\n" +
                    "• 🎉 عطلة (×2.0): في أيام العطل والأعياد\n" +
                    "• 🌙 ليلي (×1.5): العمل في الفترة المسائية\n" +
                    "• 🚨 طوارئ (×2.5): استدعاء طارئ خارج الدوام";

                txtC2Title.Text = "حساب التكلفة";
                // The cost formula, the "Top Day" note and the red/yellow/orange hour thresholds
                // are plain text here. They describe the report but are not computed or enforced
                // by this window.
                txtC2Body.Text =
                    "• التكلفة = ساعات الإضافي × معدل الضرب × أجر الساعة\n" +
                    "• مثال: 3 ساعات عطلة = 3 × 2.0 × أجر الساعة\n" +
                    "• 'أعلى يوم' يعرض أكبر يوم إضافي لكل موظف\n" +
                    "• الألوان: أحمر(6+س) أصفر(4+) برتقالي(2+)";

                txtC3Title.Text = "الاستخدام";
                txtC3Body.Text =
                    "• فلتر حسب الفترة والقسم ونوع الإضافي\n" +
                    "• الصف الأول: إحصائيات كلية + التكلفة الإجمالية\n" +
                    "• الصف الثاني: توزيع الساعات حسب النوع\n" +
                    "• يعرض عدد السجلات المعتمدة والمعلقة لكل موظف\n" +
                    "• مثالي لإعداد كشوف الرواتب ومراقبة التكاليف";

                // Both branches must assign the same set of text controls, so a new card needs
                // strings in each.
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;

                txtHelpTitle.Text = "Overtime Report Help";
                txtHelpSubtitle.Text = "Understanding the overtime hours report";

                txtC1Title.Text = "Overtime Types";
                txtC1Body.Text =
                    "• 📊 Normal (×1.5): After regular work hours\n" +
                    "• 🎉 Holiday (×2.0): On holidays and public days off\n" +
                    "• 🌙 Night (×1.5): Evening/night shift work\n" +
                    "• 🚨 Emergency (×2.5): Emergency call-in outside hours";

                txtC2Title.Text = "Cost Calculation";
                txtC2Body.Text =
                    "• Cost = OT hours × rate multiplier × hourly pay\n" +
                    "• Example: 3 holiday hours = 3 × 2.0 × hourly rate\n" +
                    "• 'Top Day' shows max single-day OT per employee\n" +
                    "• Colors: red(6+h) yellow(4+) orange(2+)";

                txtC3Title.Text = "Usage";
                txtC3Body.Text =
                    "• Filter by period, department, and OT type\n" +
                    "• Row 1: overall stats + total cost\n" +
                    "• Row 2: hours breakdown by OT type\n" +
                    "• Shows approved vs pending entries per employee\n" +
                    "• Ideal for payroll preparation and cost monitoring";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

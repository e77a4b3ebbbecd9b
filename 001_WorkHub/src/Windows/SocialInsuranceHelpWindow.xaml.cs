/*
 * Shows a fixed help dialog, in Arabic or English, explaining the employee and company social
 * insurance shares. The constructor loads the XAML and reads the app-wide dark-mode flag. It then
 * fills every text block and the OK caption through ApplyLanguage and colours the window through
 * ApplyTheme. The theme can be changed again while the window is open, but the language is fixed
 * once it is constructed.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class SocialInsuranceHelpWindow : Window
    {
        private int _language;
        private bool _isDarkMode;

        public SocialInsuranceHelpWindow(int language = 0)
        {
            // This must run first, because the named text blocks, cards and button used below
            // exist only after the XAML has loaded.
            InitializeComponent();
            _language = language;
            // The starting theme is copied from App.IsDarkMode here. Later changes to that flag
            // reach this window only through another ApplyTheme call.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons only close the window, and neither sets DialogResult, so a caller of
        /// ShowDialog cannot tell them apart.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brushes in the window's own resource dictionary under fixed keys, using
        /// one palette for dark mode and one for light. It then paints the three cards directly.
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
            // The cards also get their background as a local value, and a local value outranks any
            // resource reference. This choice must therefore stay in step with CardBackgroundBrush
            // above.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on every call. An unparseable string makes
        /// ColorConverter throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only 0 selects Arabic, so a language of 1 or -1 falls through to the English branch.
            if (_language == 0) // Arabic
            {
                // Right-to-left mirrors the layout for Arabic, and the English branch resets it
                // explicitly.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة التأمينات الاجتماعية";
                txtHelpSubtitle.Text = "شرح نظام التأمينات الاجتماعية القطري";
                txtC1Title.Text = "نظام التأمينات القطري";
                txtC1Body.Text =
                "📜 التأمينات الاجتماعية تطبق على المواطنين القطريين فقط:\n\n" +
                "• 👤 حصة الموظف = 5% من الراتب الأساسي\n  (تُخصم من راتب الموظف)\n\n" +
                "• 🏢 حصة الشركة = 12% من الراتب الأساسي\n  (تتحملها الشركة)\n\n" +
                "• 💰 الإجمالي = 17% (5% + 12%)\n  يُدفع لصندوق التقاعد العام";
                txtC2Title.Text = "مثال عملي";
                // These figures are typed text, not computed: 15,000 × 5% = 750 and 15,000 × 12% =
                // 1,800, which total 2,550. Changing the rates anywhere else does not update this
                // card.
                txtC2Body.Text =
                "🧮 موظف قطري — الراتب الأساسي 15,000 ر.ق:\n\n" +
                "• حصة الموظف: 15,000 × 5% = 750 ر.ق\n  (تُخصم من الراتب)\n" +
                "• حصة الشركة: 15,000 × 12% = 1,800 ر.ق\n  (تتحملها الشركة)\n" +
                "• الإجمالي: 750 + 1,800 = 2,550 ر.ق\n  (يُحوّل لصندوق التقاعد)";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text =
                "• التقرير يعتمد على بيانات payroll_records\n" +
                "• اختر الفترة لعرض تأمينات الشهر\n" +
                "• حصة الموظف (أحمر) + حصة الشركة (أزرق) = الإجمالي (بنفسجي)\n" +
                "• 🖨️ طباعة + 📊 تصدير CSV لتقديمه لصندوق التقاعد\n" +
                "• ⚠️ التأمينات لا تطبق على الموظفين غير القطريين";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Social Insurance Help";
                txtHelpSubtitle.Text = "Qatar social insurance system";
                txtC1Title.Text = "Qatar Insurance System";
                txtC1Body.Text =
                "📜 Social insurance applies to Qatari nationals only:\n\n" +
                "• 👤 Employee share = 5% of basic salary\n  (Deducted from salary)\n\n" +
                "• 🏢 Company share = 12% of basic salary\n  (Paid by company)\n\n" +
                "• 💰 Total = 17% (5% + 12%)\n  Paid to General Retirement Fund";
                txtC2Title.Text = "Practical Example";
                txtC2Body.Text =
                "🧮 Qatari employee — Basic salary 15,000 QAR:\n\n" +
                "• Employee share: 15,000 × 5% = 750 QAR\n  (Deducted from salary)\n" +
                "• Company share: 15,000 × 12% = 1,800 QAR\n  (Paid by company)\n" +
                "• Total: 750 + 1,800 = 2,550 QAR\n  (Transferred to Retirement Fund)";
                txtC3Title.Text = "Tips";
                txtC3Body.Text =
                "• Report based on payroll_records data\n" +
                "• Select period to view monthly insurance\n" +
                "• Employee share (red) + Company share (blue) = Total (purple)\n" +
                "• 🖨️ Print + 📊 CSV Export for Retirement Fund submission\n" +
                "• ⚠️ Insurance does not apply to non-Qatari employees";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

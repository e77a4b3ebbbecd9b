/*
 * Shows a fixed help dialog, in Arabic or English, describing how the income tax report moves from
 * gross pay to taxable amount to bracket tax. The constructor loads the XAML and takes the
 * dark-mode flag from App.IsDarkMode. It fills the text through ApplyLanguage and colours the
 * window through ApplyTheme. Only the theme can be changed after construction.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TaxReportHelpWindow : Window
    {
        /// <summary>
        /// This is set only in the constructor: 0 gives Arabic and any other value gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public TaxReportHelpWindow(int language = 0)
        {
            // Named controls such as txtHelpTitle and card1 exist only after this call, so both
            // Apply methods must follow it.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons just close the window without setting DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Writes one of two five-brush palettes into the window's resources by key, then paints
        /// the cards. Only card1 and card2 are painted, matching the two title and body pairs
        /// filled in ApplyLanguage.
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
            // A local background value overrides any resource reference on the cards, so this
            // choice has to match CardBackgroundBrush above.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
        }

        /// <summary>
        /// Builds a fresh brush from a hex string on each call, and a malformed string throws from
        /// ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only 0 takes the Arabic, right-to-left branch.
            if (_language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير الضرائب";
                txtHelpSubtitle.Text = "تقرير ضرائب الدخل";
                txtC1Title.Text = "طريقة الحساب";
                // This is static text. Read with its own numbers, a gross of 7,000 gives 7,000 -
                // 1,000 = 6,000 taxable, which lies in the listed 5,001 - 10,000 band. Nothing
                // here performs that calculation.
                txtC1Body.Text =
                "📜 حساب ضريبة الدخل:\n\n" +
                "1. الإجمالي = الراتب الأساسي + البدلات\n" +
                "2. الخاضع للضريبة = الإجمالي - الإعفاء (1,000)\n" +
                "3. الشرائح الافتراضية:\n" +
                "   • 0 - 5,000 → 5%\n" +
                "   • 5,001 - 10,000 → 10%\n" +
                "   • 10,001+ → 15%\n\n" +
                "⚡ إذا وُجدت شرائح مخصصة في tax_tables\nيتم استخدامها بدلاً من الافتراضية\n\n" +
                "• الضريبة بلون ذهبي عريض\n" +
                "• 4 بطاقات: الموظفين + الخاضع + إجمالي الضرائب + المتوسط";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text =
                "• قطر لا تفرض ضريبة دخل — هذا التقرير لدول أخرى\n" +
                "• يمكن تعديل الشرائح من شاشة 'جداول الضرائب' في إعدادات Payroll1\n" +
                "• 🖨️ طباعة + 📊 تصدير CSV\n" +
                "• مفيد لتقديم الإقرارات الضريبية";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Tax Report Help";
                txtHelpSubtitle.Text = "Income tax report";
                txtC1Title.Text = "Calculation Method";
                txtC1Body.Text =
                "📜 Income tax calculation:\n\n" +
                "1. Gross = Basic salary + Allowances\n" +
                "2. Taxable = Gross - Exemption (1,000)\n" +
                "3. Default brackets:\n" +
                "   • 0 - 5,000 → 5%\n" +
                "   • 5,001 - 10,000 → 10%\n" +
                "   • 10,001+ → 15%\n\n" +
                "⚡ If custom brackets exist in tax_tables,\nthey override defaults\n\n" +
                "• Tax in gold bold\n" +
                "• 4 cards: Employees + Taxable + Total Tax + Average";
                txtC2Title.Text = "Tips";
                txtC2Body.Text =
                "• Qatar has no income tax — this report is for other countries\n" +
                "• Brackets can be modified in 'Tax Tables' in Payroll1 settings\n" +
                "• 🖨️ Print + 📊 CSV Export\n" +
                "• Useful for tax filing";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows help for the bank salary report in Arabic or English, themed light or dark. The
 * constructor loads the XAML, reads the language code and App.IsDarkMode, fills the text blocks
 * through ApplyLanguage, and then applies the colours through ApplyTheme. Only two cards are
 * coloured here, so the layout has just two help sections. Both buttons close the window.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class BankReportHelpWindow : Window
    {
        /// <summary>
        /// A language value of 0 means Arabic and any other value means English. _isDarkMode tracks
        /// the theme that was last applied.
        /// </summary>
        private int _language; private bool _isDarkMode;
        /// <summary>
        /// ApplyLanguage and ApplyTheme rely on the named elements that InitializeComponent
        /// creates, so they run after it.
        /// </summary>
        public BankReportHelpWindow(int language = 0)
        { InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode; ApplyLanguage(); ApplyTheme(_isDarkMode); }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// Writes the theme brushes into the window's Resources by key. Calling it again replaces
        /// them, and dynamically bound elements restyle at once.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Picks a card colour that matches the card resource chosen above, and assigns it
            // locally, which overrides any resource-based Background on card1 and card2.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = bg; card2.Background = bg;
        }
        /// <summary>
        /// Parses the hex colour into a new brush on each call. Invalid text makes ColorConverter
        /// throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            // Only the exact value 0 gives Arabic text with right-to-left layout, and every other
            // value gives English.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير البنوك"; txtHelpSubtitle.Text = "تقرير الرواتب مُجمّع حسب البنك";
                txtC1Title.Text = "محتوى التقرير";
                // The formulas and table names here are display text only. This window computes
                // nothing.
                txtC1Body.Text = "• تقرير مُجمّع (GROUP BY) حسب البنك\n• يعرض لكل بنك: عدد الموظفين + إجمالي الرواتب + المتوسط + النسبة%\n• البيانات من payroll_records مرتبطة بـ bank_accounts عبر employee_salaries\n• النسبة% = إجمالي البنك ÷ إجمالي كل البنوك × 100\n• الإجمالي بلون أزرق عريض\n• 4 بطاقات: عدد البنوك + الموظفين + إجمالي التحويلات + متوسط التحويل";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• اختر الفترة لعرض توزيع الرواتب على البنوك\n• مرتّب تنازلياً بالإجمالي (أكبر بنك أولاً)\n• مفيد لإعداد ملفات التحويل البنكي\n• 🖨️ طباعة + 📊 تصدير CSV";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Bank Report Help"; txtHelpSubtitle.Text = "Salary report grouped by bank";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text = "• Grouped report (GROUP BY) by bank\n• Shows per bank: Employees + Total salary + Average + Percentage\n• Data from payroll_records linked to bank_accounts via employee_salaries\n• % = Bank total ÷ Grand total × 100\n• Total in blue bold\n• 4 cards: Banks count + Employees + Total transfers + Average";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• Select period to view bank distribution\n• Sorted by total descending (largest bank first)\n• Useful for preparing bank transfer files\n• 🖨️ Print + 📊 CSV Export";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

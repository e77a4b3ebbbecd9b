/*
 * Shows a fixed help window that explains the single-employee payroll history report, using two
 * text cards. After InitializeComponent creates the named elements, the constructor fills them in
 * Arabic or English through ApplyLanguage and then colours them through ApplyTheme from
 * App.IsDarkMode. ApplyTheme is public for later theme switches, but the language is fixed for the
 * window's lifetime. Either button closes it.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EmployeePayrollHelpWindow : Window
    {
        /// <summary>
        /// Set once by the constructor. 0 means Arabic right-to-left and anything else means
        /// English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Follows the most recent ApplyTheme argument.
        /// </summary>
        private bool _isDarkMode;

        public EmployeePayrollHelpWindow(int language = 0)
        {
            // Required before the text and theme steps, which dereference txtC1Body, btnOK, card1
            // and card2.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers close the window without assigning DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Rewrites the window-level brush resources, so elements that resolve these keys
            // dynamically update immediately.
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
            // Only card1 and card2 exist here. Each gets the brush that matches
            // CardBackgroundBrush for the chosen theme.
            var card = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card;
            card2.Background = card;
        }

        /// <summary>
        /// Builds a new SolidColorBrush from a hex string. Bad input throws from ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Sets layout direction and text together, so the Arabic text always appears
            // right-to-left and the English text left-to-right.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة رواتب الموظف";
                txtHelpSubtitle.Text = "سجل رواتب موظف عبر كل الفترات";
                txtC1Title.Text = "محتوى التقرير";
                // Six bullets for the first card, each started by "\n". The English branch holds
                // the same six in the same order.
                txtC1Body.Text =
                    "• سجل كامل لرواتب موظف محدد عبر كل الفترات\n" +
                    "• اختر الموظف — يعرض كل فتراته مرتّبة من الأحدث\n" +
                    "• يعرض لكل فترة: الأساسي + البدلات + الخصومات + الصافي\n" +
                    "• البدلات بلون أخضر — الخصومات بلون أحمر — الصافي أزرق عريض\n" +
                    "• 4 بطاقات: عدد الفترات + إجمالي الأساسي + الخصومات + الصافي\n" +
                    "• اسم الموظف يظهر في عنوان الطباعة والتصدير";
                txtC2Title.Text = "نصائح";
                // The tips only describe the report screen's behaviour; this window loads no
                // employee and exports nothing.
                txtC2Body.Text =
                    "• تغيير الموظف يحمّل بياناته تلقائياً\n" +
                    "• أعمدة الكود والاسم أُزيلت من الـ Grid (لأنه موظف واحد)\n" +
                    "• اسم ملف التصدير يحتوي كود الموظف\n" +
                    "• 🖨️ طباعة + 📊 تصدير CSV";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // LeftToRight is set explicitly rather than relying on the default, which keeps
                // the English branch independent of any earlier direction.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Employee Payroll Help";
                txtHelpSubtitle.Text = "Employee salary history across all periods";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text =
                    "• Complete salary history for a specific employee\n" +
                    "• Select employee — shows all periods sorted newest first\n" +
                    "• Shows per period: Basic + Allowances + Deductions + Net\n" +
                    "• Allowances green — Deductions red — Net blue bold\n" +
                    "• 4 cards: Periods count + Total Basic + Deductions + Net\n" +
                    "• Employee name appears in print/export titles";
                txtC2Title.Text = "Tips";
                // Same four tips as the Arabic branch. Change both when the report changes.
                txtC2Body.Text =
                    "• Changing employee auto-loads their data\n" +
                    "• Code and Name columns removed from Grid (single employee)\n" +
                    "• Export filename includes employee code\n" +
                    "• 🖨️ Print + 📊 CSV Export";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

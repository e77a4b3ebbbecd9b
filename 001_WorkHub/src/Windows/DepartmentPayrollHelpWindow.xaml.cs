/*
 * Shows a fixed help window that explains the department payroll report, in one of two languages
 * and in either theme. The constructor builds the XAML elements, fills their text through
 * ApplyLanguage from the language code it is given, then colours them through ApplyTheme using the
 * application's current dark-mode flag. ApplyTheme is public, so an open window can be re-coloured
 * later, but the language is fixed once the window is built. Both buttons just close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class DepartmentPayrollHelpWindow : Window
    {
        /// <summary>
        /// Language code set only in the constructor. 0 selects the right-to-left Arabic text, and
        /// every other value, such as 1 or 7, falls through to English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme most recently applied; each ApplyTheme call overwrites it.
        /// </summary>
        private bool _isDarkMode;

        public DepartmentPayrollHelpWindow(int language = 0)
        {
            // Must run first, because it creates txtHelpTitle, card1 and the other named elements
            // that ApplyLanguage and ApplyTheme write to.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Neither handler sets DialogResult, so a caller using ShowDialog gets false whichever
        /// button closes the window.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Replaces entries in the window's own Resources dictionary, so elements that
            // reference these keys dynamically repaint while the window stays open.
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
            // Both cards are also painted directly, with the same colour CardBackgroundBrush gets
            // in each branch, so they change even if their Background is not taken from that
            // resource.
            var card = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card;
            card2.Background = card;
        }

        /// <summary>
        /// Parses a hex string such as "#F8FAFC" into a new SolidColorBrush on every call. A
        /// malformed string makes ColorConverter throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Both branches write the same set of elements, so a line added to one language needs
            // its counterpart in the other. The window's FlowDirection is inherited by its
            // children and mirrors the whole layout.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة رواتب الأقسام";
                txtHelpSubtitle.Text = "تقرير الرواتب مُجمّع حسب القسم";
                txtC1Title.Text = "محتوى التقرير";
                txtC1Body.Text =
                    "• تقرير مُجمّع (GROUP BY) حسب القسم\n" +
                    "• يعرض لكل قسم: عدد الموظفين + الأساسي + البدلات + الخصومات + الصافي\n" +
                    "• الموظفين بدون قسم يظهروا تحت 'بدون قسم'\n" +
                    "• الخصومات بلون أحمر — الصافي بلون أخضر عريض\n" +
                    "• مرتّب بالصافي تنازلياً (أكبر قسم أولاً)\n" +
                    "• 4 بطاقات: عدد الأقسام + الموظفين + إجمالي الخصومات + إجمالي الصافي";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text =
                    "• اختر الفترة لعرض توزيع الرواتب على الأقسام\n" +
                    "• مفيد لمراجعة تكلفة كل قسم\n" +
                    "• 🖨️ طباعة + 📊 تصدير CSV\n" +
                    "• CSV يستخدم quotes لحماية أسماء الأقسام من الفواصل";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Department Payroll Help";
                txtHelpSubtitle.Text = "Salary report grouped by department";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text =
                    "• Grouped report (GROUP BY) by department\n" +
                    "• Shows per dept: Employees + Basic + Allowances + Deductions + Net\n" +
                    "• Employees without department shown as 'No Department'\n" +
                    "• Deductions in red — Net in green bold\n" +
                    "• Sorted by net descending (largest department first)\n" +
                    "• 4 cards: Departments + Employees + Total Deductions + Total Net";
                txtC2Title.Text = "Tips";
                txtC2Body.Text =
                    "• Select period to view department distribution\n" +
                    "• Useful for reviewing cost per department\n" +
                    "• 🖨️ Print + 📊 CSV Export\n" +
                    "• CSV uses quotes to protect department names from commas";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

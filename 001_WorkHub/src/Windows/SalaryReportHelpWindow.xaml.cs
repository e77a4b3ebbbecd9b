/*
 * Shows a two-card help window for the salary report screen, in Arabic right-to-left when the
 * language code is 0 and in English left-to-right otherwise. The constructor loads the markup and
 * keeps the language code and the app-wide dark-mode flag. It then writes the texts through
 * ApplyLanguage and the colours through ApplyTheme. ApplyTheme is public and may be called again
 * to switch the theme, while the texts are written only once. The close and OK buttons both just
 * close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class SalaryReportHelpWindow : Window
    {
        /// <summary>
        /// Read only in ApplyLanguage, which runs from the constructor, so the language stays as
        /// passed in.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme last applied and is overwritten by every ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public SalaryReportHelpWindow(int language = 0)
        {
            // Connects the named elements (txtC1Body, card1, btnOK) that the two Apply calls write
            // to. Calling those methods first would meet null fields.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers close without a DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// For example, true puts "#1E293B" on the card resource and on both cards directly; false
        /// puts the shared Brushes.White there.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Each value is a fresh brush from TB. Elements looking these keys up dynamically
                // repaint when an entry is replaced.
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

            // Only card1 and card2 are coloured here, matching the two sections ApplyLanguage
            // fills.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = bg;
            card2.Background = bg;
        }

        /// <summary>
        /// Throws on a string that is not a colour format ColorConverter accepts.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير الرواتب";
                txtHelpSubtitle.Text = "تقرير تفصيلي بالرواتب";
                txtC1Title.Text = "محتوى التقرير";
                // The text describes deductions as one column summing total_deductions,
                // loan_deduction and advance_deduction, so 300 + 200 + 100 reads as 600.
                txtC1Body.Text = "• تقرير تفصيلي لرواتب فترة محددة\n• يعرض لكل موظف: كود + اسم + أساسي + بدلات + إجمالي + خصومات + صافي\n• الخصومات = total_deductions + loan_deduction + advance_deduction (مُجمّعة)\n• البدلات بلون أخضر — الخصومات بلون أحمر — الصافي أزرق عريض\n• 4 بطاقات: عدد الموظفين + إجمالي الأساسي + الخصومات + الصافي\n• عمود الفترة أُزيل (لأنها فترة واحدة محددة)";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• الفرق عن PayrollSummary: هذا يعرض 7 أعمدة (أكثر تفصيلاً)\n• الفرق عن PayrollHistory: هذا يعرض فترة واحدة فقط\n• مفيد للمراجعة التفصيلية والطباعة الرسمية\n• 🖨️ طباعة + 📊 تصدير CSV مع quotes";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Every language code other than 0 takes this English branch, which resets the
                // layout to left-to-right.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Salary Report Help";
                txtHelpSubtitle.Text = "Detailed salary report";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text = "• Detailed salary report for a specific period\n• Shows per employee: Code + Name + Basic + Allow + Gross + Deductions + Net\n• Deductions = total_deductions + loan_deduction + advance_deduction (combined)\n• Allowances green — Deductions red — Net blue bold\n• 4 cards: Employees + Total Basic + Deductions + Net\n• Period column removed (single period selected)";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• Unlike PayrollSummary: this shows 7 columns (more detailed)\n• Unlike PayrollHistory: this shows single period only\n• Useful for detailed review and official printing\n• 🖨️ Print + 📊 CSV Export with quotes";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a two-card help dialog for the payroll summary screen, filling every caption from code
 * rather than from XAML. The constructor loads the markup, stores the language code, then calls
 * ApplyLanguage and ApplyTheme in that order. ApplyTheme stays public so the theme can be switched
 * again while the window is open. Both buttons only close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class PayrollSummaryHelpWindow : Window
    {
        /// <summary>
        /// Language code: 0 picks Arabic with right-to-left layout, and any other value, such as 1
        /// or -1, falls through to English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// InitializeComponent must run first, because ApplyLanguage and ApplyTheme write to named
        /// elements such as txtHelpTitle and card1, which exist only after the markup loads.
        /// </summary>
        public PayrollSummaryHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brush entries in the window's own Resources, so the choice affects this
        /// window only and not the application-wide resources.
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
            // The cards also get their background set directly. The value matches
            // CardBackgroundBrush in both modes: dark gives the same hex as the resource, and
            // light gives Brushes.White.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = bg; card2.Background = bg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on every call. A malformed string makes
        /// ColorConverter throw, so only valid hex literals belong here.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة ملخص المسير";
                txtHelpSubtitle.Text = "ملخص إجمالي لمسير الرواتب";
                txtC1Title.Text = "محتوى التقرير";
                txtC1Body.Text = "• ملخص مسير الرواتب لفترة محددة\n• يعرض لكل موظف: كود + اسم + أساسي + بدلات + خصومات + صافي\n• البدلات بلون أخضر — الخصومات بلون أحمر — الصافي أزرق عريض\n• 4 بطاقات: عدد الموظفين + إجمالي المستحقات (أساسي+بدلات) + الخصومات + الصافي\n• تغيير الفترة يحمّل البيانات تلقائياً";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• الفرق عن PayrollHistory: هذا يعرض فترة واحدة فقط\n• مفيد للمراجعة السريعة قبل الاعتماد\n• 🖨️ طباعة + 📊 تصدير CSV مع quotes\n• CSV يشمل كل الأعمدة بما فيها البدلات";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Payroll Summary Help";
                txtHelpSubtitle.Text = "Monthly payroll summary";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text = "• Payroll summary for a specific period\n• Shows per employee: Code + Name + Basic + Allowances + Deductions + Net\n• Allowances green — Deductions red — Net blue bold\n• 4 cards: Employees + Total Gross (Basic+Allow) + Deductions + Net\n• Changing period auto-loads data";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• Unlike PayrollHistory: this shows single period only\n• Useful for quick review before approval\n• 🖨️ Print + 📊 CSV Export with quotes\n• CSV includes all columns including allowances";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Presents the help dialog for the salary analysis report: two cards describing the per-department
 * statistics and usage tips. Construction loads the markup, stores the language code and copies
 * App.IsDarkMode, then calls ApplyLanguage followed by ApplyTheme. Later theme changes go through
 * the public ApplyTheme, which swaps five brush resources and paints both cards.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class SalaryAnalysisHelpWindow : Window
    {
        /// <summary>
        /// Only the value 0 is special: it selects Arabic and right-to-left layout, and anything
        /// else gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public SalaryAnalysisHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // Unlike the language, the theme is not passed in; it is read from App.IsDarkMode at
            // creation.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Closing is the only action, and the window returns nothing to its owner.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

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
            // Only card1 and card2 exist in this dialog, so only those two are painted. The brush
            // is the same as CardBackgroundBrush for the chosen mode.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = bg; card2.Background = bg;
        }

        /// <summary>
        /// Throws if the string is not a color that ColorConverter understands. Every call site
        /// passes a fixed #RRGGBB literal.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تحليل الرواتب";
                txtHelpSubtitle.Text = "تحليل إحصائي للرواتب حسب القسم";
                txtC1Title.Text = "محتوى التقرير";
                txtC1Body.Text = "• تحليل إحصائي مُجمّع حسب القسم\n• يعرض لكل قسم: العدد + الحد الأدنى + الأعلى + المتوسط + الإجمالي\n• المتوسط بلون بنفسجي عريض (indigo)\n• 5 بطاقات: عدد الأقسام + الموظفين + متوسط الراتب + إجمالي الرواتب + المدى\n• المدى = أعلى راتب في الشركة - أدنى راتب\n  (يعطي فكرة عن الفجوة بين الرواتب)\n• مرتّب بإجمالي الرواتب تنازلياً";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• مفيد لتحليل عدالة الرواتب بين الأقسام\n• قارن المتوسطات بين الأقسام\n• المدى الكبير يعني تفاوت كبير في الرواتب\n• 🖨️ طباعة + 📊 تصدير CSV";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // The English branch mirrors the Arabic one key for key, setting the same six text
                // properties and the button caption.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Salary Analysis Help";
                txtHelpSubtitle.Text = "Statistical salary analysis by department";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text = "• Statistical analysis grouped by department\n• Shows per dept: Count + Min + Max + Average + Total\n• Average in indigo bold\n• 5 cards: Departments + Employees + Avg Salary + Total + Range\n• Range = Company highest salary - lowest salary\n  (Indicates salary gap)\n• Sorted by total descending";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• Useful for salary equity analysis across departments\n• Compare averages between departments\n• Large range = high salary disparity\n• 🖨️ Print + 📊 CSV Export";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

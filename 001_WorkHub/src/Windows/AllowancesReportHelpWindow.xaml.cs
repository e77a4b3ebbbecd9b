/*
 * Shows help on the employee allowances report as two text cards in Arabic or English, with a dark
 * or light palette. The constructor sets the text and then the colours, and ApplyTheme is public
 * so an open window can be recoloured. Both buttons only close it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Work_Hub.Windows
{
    public partial class AllowancesReportHelpWindow : Window
    {
        /// <summary>
        /// Zero picks Arabic; other values pick English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last mode applied, reset on each ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public AllowancesReportHelpWindow(int language = 0)
        {
            // Must come before the Apply calls, which write to elements it creates.
            InitializeComponent();
            _language = language;
            // The initial mode comes from App.IsDarkMode.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps the five keyed brushes in this window's resources, then paints card1 and card2
        /// directly.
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
            // Same brush choice as CardBackgroundBrush, applied as local values so the cards
            // change regardless of how their Background was set.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb;
        }
        /// <summary>
        /// A string ColorConverter cannot read makes it throw; each call allocates a new brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Right-to-left layout goes with the Arabic strings, and left-to-right with the
            // English ones.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير البدلات";
                txtHelpSubtitle.Text = "شرح تقرير بدلات الموظفين";
                txtC1Title.Text = "محتوى التقرير";
                txtC1Body.Text =
                    "• تقرير شامل لكل بدلات الموظفين من employee_allowances\n" +
                    "• يعرض: كود الموظف + الاسم + نوع البدل + الطريقة + المبلغ + نشط\n" +
                    "• الطريقة: ثابت (Fixed) أو نسبة% (Percentage)\n" +
                    "• المبلغ يظهر بلون أخضر عريض\n" +
                    "• 4 بطاقات: إجمالي السجلات + نشط + إجمالي المبالغ + عدد الموظفين\n" +
                    "• بحث فوري بالاسم أو الكود أو نوع البدل";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text =
                    "• البحث يعمل فوراً عند الكتابة\n" +
                    "• الإحصائيات تتحدث مع نتائج البحث\n" +
                    "• 🖨\uFE0F طباعة + 📊 تصدير CSV\n" +
                    "• 🔄 تحديث يعيد تحميل البيانات ويمسح البحث";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Allowances Report Help";
                txtHelpSubtitle.Text = "Employee allowances report";
                txtC1Title.Text = "Report Content";
                // Unlike the Arabic first bullet, the English one does not name
                // employee_allowances.
                txtC1Body.Text =
                    "• Comprehensive report of all employee allowances\n" +
                    "• Shows: Employee code + Name + Type + Method + Amount + Active\n" +
                    "• Method: Fixed or Percentage%\n" +
                    "• Amount shown in green bold\n" +
                    "• 4 cards: Total records + Active + Total amount + Employees count\n" +
                    "• Instant search by name, code or allowance type";
                txtC2Title.Text = "Tips";
                // Holds the same four tips as the Arabic card, including the same selector escape.
                txtC2Body.Text =
                    "• Search works instantly while typing\n" +
                    "• Stats update with search results\n" +
                    "• 🖨\uFE0F Print + 📊 CSV Export\n" +
                    "• 🔄 Refresh reloads data and clears search";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Presents a four-card help dialog for the workforce report, in Arabic or English and with a light
 * or dark palette. The constructor creates the XAML elements, keeps the language code and the
 * current app dark-mode flag, then writes all text and applies colors. Callers can invoke the
 * public ApplyTheme afterwards to repaint an open window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class WorkforceReportHelpWindow : Window
    {
        /// <summary>
        /// Caller-supplied language code, where 0 is Arabic and any other number is English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Starts as App.IsDarkMode and follows the last ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public WorkforceReportHelpWindow(int language = 0)
        {
            // Needs to come before ApplyLanguage and ApplyTheme, because the named text blocks and
            // card1 to card4 they modify are assigned here.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Closing from either button is identical, and no dialog result is set.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Each branch writes the same five keys into the window's resource dictionary, so
            // toggling the mode replaces the entire palette rather than part of it.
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
            // The four cards' Background is also set directly, to the same value
            // CardBackgroundBrush holds for the mode. Dark mode shares one new brush parsed from
            // "#1E293B", and light mode shares Brushes.White.
            var cc = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cc; card2.Background = cc;
            card3.Background = cc; card4.Background = cc;
        }

        /// <summary>
        /// Returns a new SolidColorBrush for each call, and ColorConverter throws when the hex text
        /// is not a parsable color.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Arabic with right-to-left flow is chosen only for 0, and any other code, for example
            // 2, falls to English left to right. FlowDirection is inherited, so the whole window
            // mirrors.
            if (_language == 0) // عربي
            {
                FlowDirection = FlowDirection.RightToLeft;
                // Sets the header pair, then title and body for cards 1 through 4 in order.
                txtHelpTitle.Text = "مساعدة تقرير القوى العاملة";
                txtHelpSubtitle.Text = "شرح تقرير توزيع الموظفين على الأقسام";
                txtC1Title.Text = "ما هو هذا التقرير؟";
                txtC1Body.Text = "• يعرض توزيع الموظفين على جميع الأقسام والإدارات\n• يوضح عدد الموظفين النشطين وغير النشطين في كل قسم\n• يُظهر مدير كل قسم ونسبة القوى العاملة فيه\n• مرتب تنازلياً حسب عدد الموظفين (الأكثر أولاً)";
                txtC2Title.Text = "بطاقات الملخص";
                txtC2Body.Text = "• 🏢 الأقسام: عدد الأقسام النشطة في الشركة\n• 👥 إجمالي الموظفين: العدد الكلي للموظفين\n• ✅ نشط: الموظفون الذين يعملون حالياً\n• ⛔ غير نشط: الموظفون المتوقفون أو المنتهية خدماتهم\n• 📈 المتوسط: متوسط عدد الموظفين لكل قسم";
                txtC3Title.Text = "الفلاتر والتصفية";
                txtC3Body.Text = "• القسم: اختر قسماً محدداً أو 'جميع الأقسام'\n• إظهار غير النشطين: فعّله لتضمين الموظفين المتوقفين\n• اضغط 'إنشاء التقرير' بعد تحديد الفلاتر\n• التقرير يتحدث تلقائياً عند تغيير الإعدادات";
                txtC4Title.Text = "الاستخدام والنصائح";
                txtC4Body.Text = "• النسبة % = موظفو القسم ÷ إجمالي الموظفين × 100\n• الأقسام بدون موظفين تظهر بخلفية حمراء عند الطباعة\n• مفيد لاكتشاف الأقسام المكتظة أو الناقصة\n• استخدم الطباعة لإنشاء تقرير رسمي للإدارة";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Workforce Report Help";
                txtHelpSubtitle.Text = "Understanding the employee distribution report";
                txtC1Title.Text = "What is this Report?";
                // Same card layout as the Arabic branch, so every text block gets English text
                // regardless of what the XAML held.
                txtC1Body.Text = "• Shows employee distribution across all departments\n• Displays active and inactive employee counts per department\n• Shows each department's manager and workforce percentage\n• Sorted descending by employee count (most first)";
                txtC2Title.Text = "Summary Cards";
                txtC2Body.Text = "• 🏢 Departments: number of active departments\n• 👥 Total Employees: overall employee count\n• ✅ Active: currently working employees\n• ⛔ Inactive: terminated or suspended employees\n• 📈 Average: average employees per department";
                txtC3Title.Text = "Filters";
                txtC3Body.Text = "• Department: select a specific dept or 'All Departments'\n• Show Inactive: enable to include terminated employees\n• Click 'Generate Report' after setting filters\n• Report updates automatically when settings change";
                txtC4Title.Text = "Usage & Tips";
                txtC4Body.Text = "• Percentage = dept employees ÷ total employees × 100\n• Departments with 0 employees show red background in print\n• Useful for spotting overstaffed or understaffed departments\n• Use Print to create an official report for management";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Displays a four-card help dialog for the vacancy report, in Arabic or English and with a light
 * or dark palette. Construction builds the XAML elements first, then records the language code and
 * the app-wide dark-mode flag, writes every text block and applies the colors. ApplyTheme stays
 * public, so the palette of an already open window can be switched.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class VacancyReportHelpWindow : Window
    {
        /// <summary>
        /// Language code from the caller. 0 means Arabic, and every other value means English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Copied from App.IsDarkMode at construction and replaced whenever ApplyTheme runs.
        /// </summary>
        private bool _isDarkMode;

        public VacancyReportHelpWindow(int language = 0)
        {
            // Has to precede the Apply calls, since it assigns the named elements (txtHelpTitle,
            // card1 to card4) that they write to.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The title-bar close button and the OK button behave the same, closing without a dialog
        /// result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // The dark and light branches set the same five resource keys, so each switch fully
            // replaces the previous palette in this window's dictionary.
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
            // Each of the four cards also gets its Background set directly, matching
            // CardBackgroundBrush for the mode. In light mode all four share Brushes.White, while
            // dark mode gives them one new brush parsed from "#1E293B".
            var cc = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cc; card2.Background = cc;
            card3.Background = cc; card4.Background = cc;
        }

        /// <summary>
        /// Creates a fresh brush per call from a hex string, and ColorConverter throws on text it
        /// cannot read as a color.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // A value of 0 gives Arabic with right-to-left flow, and anything else, such as 1,
            // gives English left to right. Child elements inherit FlowDirection, so setting it on
            // the window mirrors the whole layout.
            if (_language == 0) // عربي
            {
                FlowDirection = FlowDirection.RightToLeft;
                // Fills the header, then each card's title and body in order from card 1 to card
                // 4.
                txtHelpTitle.Text = "مساعدة تقرير الشواغر";
                txtHelpSubtitle.Text = "شرح تقرير المناصب الشاغرة";
                txtC1Title.Text = "ما هو هذا التقرير؟";
                txtC1Body.Text = "• يعرض جميع المناصب في المؤسسة (مشغولة وشاغرة)\n• يجمع البيانات من مصدرين: الهيكل التنظيمي وجدول الأقسام\n• المنصب الشاغر = منصب بدون موظف معين عليه\n• مرتب بالشواغر أولاً ثم حسب المستوى الوظيفي";
                txtC2Title.Text = "بطاقات الملخص";
                txtC2Body.Text = "• 🏛\uFE0F إجمالي المناصب: كل المناصب المسجلة\n• ✅ مشغولة: المناصب التي عليها موظفون\n• 📭 شاغرة: المناصب بدون موظف\n• 📉 نسبة الشغور: الشاغرة ÷ الإجمالي × 100\n• ⚠\uFE0F الأكثر شغوراً: القسم الذي فيه أكبر عدد شواغر";
                txtC3Title.Text = "الفلاتر";
                txtC3Body.Text = "• القسم: تصفية حسب قسم محدد أو عرض الكل\n• المستوى: تصفية حسب المستوى (إدارة عليا، إدارة، قسم...)\n• المصدر: الهيكل التنظيمي أو الأقسام أو الكل\n• اضغط 'إنشاء التقرير' بعد ضبط الفلاتر";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• نسبة شغور أعلى من 20% تحتاج اهتمام عاجل\n• الصفوف الشاغرة تظهر بخلفية حمراء عند الطباعة\n• استخدم التقرير لتخطيط التوظيف والتعيينات\n• قارن مع تقرير القوى العاملة لصورة شاملة";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Vacancy Report Help";
                txtHelpSubtitle.Text = "Understanding the vacancy tracking report";
                txtC1Title.Text = "What is this Report?";
                // Mirrors the Arabic branch card for card, so every text block is overwritten
                // whichever language is chosen.
                txtC1Body.Text = "• Shows all positions in the organization (occupied & vacant)\n• Collects data from two sources: org chart and departments table\n• Vacant position = position with no assigned employee\n• Sorted by vacancies first, then by organizational level";
                txtC2Title.Text = "Summary Cards";
                txtC2Body.Text = "• 🏛\uFE0F Total Positions: all registered positions\n• ✅ Occupied: positions with assigned employees\n• 📭 Vacant: positions without employees\n• 📉 Vacancy Rate: vacant ÷ total × 100\n• ⚠\uFE0F Most Vacant: department with highest vacancy count";
                txtC3Title.Text = "Filters";
                txtC3Body.Text = "• Department: filter by specific dept or view all\n• Level: filter by level (Executive, Department, Division...)\n• Source: Org Chart or Departments or All\n• Click 'Generate Report' after adjusting filters";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Vacancy rate above 20% needs urgent attention\n• Vacant rows show red background when printed\n• Use this report to plan recruitment and assignments\n• Compare with Workforce Report for a complete picture";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help page about the employee ranking screen, in Arabic or English and in a light
 * or dark palette. Construction stores the language choice, copies the application dark-mode flag,
 * writes all texts, then applies the colours. Only the theme can be changed after opening, through
 * the public ApplyTheme. The texts are set once and never refreshed.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TopPerformersHelpWindow : Window
    {
        /// <summary>
        /// A value of 0 picks Arabic; every other value picks English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Kept in step with the argument of the latest ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Without an argument, the window opens in Arabic. The generated elements exist only after
        /// InitializeComponent, so it has to come before ApplyLanguage and ApplyTheme.
        /// </summary>
        public TopPerformersHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // Reads App.IsDarkMode once; later changes to that flag need an explicit ApplyTheme
            // call.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons share the same behaviour: closing with no result value.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the values under the five resource keys, so anything referencing them
        /// dynamically updates in place.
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
            // Assigning the cards directly overrides any resource-based background they had. The
            // chosen brushes match CardBackgroundBrush, keeping both paths visually identical.
            var c = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = c; card2.Background = c; card3.Background = c; card4.Background = c;
        }

        /// <summary>
        /// ConvertFromString returns object, hence the cast. An invalid hex string raises an
        /// exception instead of falling back to a default colour.
        /// </summary>
        private SolidColorBrush TB(string hex) => new(
            (Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Any language code other than 0, including negative values, falls through to English.
            if (_language == 0)
            {
                // The flow direction is set on the window itself, so child elements inherit the
                // mirrored layout.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أفضل الموظفين";
                txtHelpSubtitle.Text = "دليل ترتيب الموظفين حسب الأداء";
                txtC1Title.Text = "نظرة عامة";
                txtC1Body.Text = "• يرتب الموظفين من الأعلى للأقل حسب متوسط إنجاز أهدافهم\n• يعرض منصة تتويج بصرية لأفضل 3 موظفين (🥇🥈🥉)\n• يصنف كل موظف: متميز (≥80%) أو جيد (50-79%) أو ضعيف (<50%)\n• يشمل فقط الموظفين الذين لديهم أهداف نشطة";
                txtC2Title.Text = "الفلاتر";
                txtC2Body.Text = "• فلتر القسم: ترتيب موظفي قسم محدد أو كل الأقسام\n• الحد الأدنى للأهداف: استبعاد من لديه أقل من عدد معين\n• هذا يضمن عدالة المقارنة (لا يقارن من عنده هدف واحد بمن عنده 10)\n• الفلاتر تؤثر على المنصة والجدول والإحصائيات";
                txtC3Title.Text = "الطباعة";
                txtC3Body.Text = "• اضغط 🖨️ لطباعة ترتيب الموظفين\n• التقرير يُطبع بالطول (Portrait) مع 8 أعمدة\n• المتميزون بلون ذهبي في التقرير\n• الموظفون الضعفاء بلون أحمر\n• يتضمن ملخص إحصائي في أعلى التقرير";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• استخدم الحد الأدنى 3 أهداف لمقارنة أكثر عدالة\n• اطبع التقرير شهرياً لتحفيز الموظفين\n• شارك المنصة في اجتماعات الفريق\n• قارن الترتيب بين الأشهر لمتابعة التطور";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Top Performers Help";
                txtHelpSubtitle.Text = "Guide to employee ranking by performance";
                txtC1Title.Text = "Overview";
                txtC1Body.Text = "• Ranks employees from highest to lowest by average goal progress\n• Visual podium display for top 3 employees (🥇🥈🥉)\n• Rates each employee: Star (≥80%), Good (50-79%), or Low (<50%)\n• Includes only employees with active goals";
                txtC2Title.Text = "Filters";
                txtC2Body.Text = "• Department filter: rank by specific dept or all\n• Minimum goals: exclude employees with fewer goals than threshold\n• Ensures fair comparison (don't compare 1 goal vs 10)\n• Filters affect podium, table, and statistics";
                txtC3Title.Text = "Printing";
                txtC3Body.Text = "• Click 🖨️ to print employee rankings\n• Report prints in Portrait mode with 8 columns\n• Star performers highlighted in gold\n• Low performers highlighted in red\n• Includes statistical summary at top";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Use minimum 3 goals for fairer comparison\n• Print monthly to motivate employees\n• Share podium in team meetings\n• Compare rankings across months to track progress";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

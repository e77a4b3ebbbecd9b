/*
 * Shows fixed help text for the absence report in Arabic or English and colours it for dark or
 * light mode. The constructor loads the markup, fills the texts for the chosen language, then
 * applies the app's current theme. ApplyTheme stays public so the theme can be switched later,
 * while the language is set only once. The window computes nothing: the severity bands and the
 * rate formula are plain strings.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AbsenceReportHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public AbsenceReportHelpWindow(int language = 0)
        {
            // Must come first: it creates the named text blocks and card1 to card4 that the next
            // two calls write to.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close and OK buttons do the same thing, and the window returns no result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brushes in the window's own resource dictionary under fixed keys. Both
        /// branches must set the same keys, or a switch leaves a stale colour.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"]   = TB("#F1F5F9");
                Resources["TextForegroundBrush"]    = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]   = TB("#1E293B");
                Resources["TextForegroundBrush"]    = TB("#475569");
            }
            // The cards also get a local background value, which outranks style or resource
            // values. It repeats the CardBackgroundBrush colour, so a colour change belongs in
            // both places.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb;
            card3.Background = cb; card4.Background = cb;
        }

        /// <summary>
        /// Builds a new brush from a "#RRGGBB" string on each call; a string that ColorConverter
        /// cannot parse throws.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Mirrors the whole window so the Arabic bullets read from the right.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة تقرير الغياب";
                txtHelpSubtitle.Text = "شرح تقرير غياب الموظفين";
                txtC1Title.Text = "كيف يُحسب الغياب";
                txtC1Body.Text  = "• الغياب = يوم عمل بدون أي سجل في daily_attendance\n• يستثني: عطلات نهاية الأسبوع والعطل الرسمية\n• يستثني: الإجازات المعتمدة (OnLeave)\n• التقرير يعرض فقط الموظفين الذين لديهم غياب";
                txtC2Title.Text = "مستويات الخطورة";
                txtC2Body.Text  = "• 🟢 عادي: 0-1 أيام غياب - مقبول\n• 🟡 تنبيه: 2 أيام - يحتاج متابعة\n• 🟠 تحذير: 3-4 أيام - يحتاج إجراء\n• 🔴 خطير: 5+ أيام - يتطلب تدخل عاجل";
                txtC3Title.Text = "تحليل الأنماط";
                txtC3Body.Text  = "• أطول غياب متتالي: يكشف الغياب المتواصل\n• أول/آخر غياب: يوضح نمط الغياب عبر الزمن\n• تواريخ الغياب: أول 6 تواريخ مع ... للمزيد\n• بطاقات التنبيه: غياب مرتفع، متتالي، حضور كامل";
                txtC4Title.Text = "الاستخدام";
                txtC4Body.Text  = "• حدد الفترة والقسم ثم اضغط 'إنشاء'\n• مرتب تنازلياً حسب أيام الغياب (الأكثر أولاً)\n• نسبة الغياب = أيام غياب ÷ (موظفين × أيام عمل)\n• مثالي لاكتشاف مشاكل الحضور مبكراً";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Absence Report Help";
                txtHelpSubtitle.Text = "Understanding the absence tracking report";
                txtC1Title.Text = "How Absence is Calculated";
                txtC1Body.Text  = "• Absent = work day with no record in daily_attendance\n• Excludes: weekends and public holidays\n• Excludes: approved leave (OnLeave status)\n• Report shows only employees with absences";
                txtC2Title.Text = "Severity Levels";
                txtC2Body.Text  = "• 🟢 Normal: 0-1 days - acceptable\n• 🟡 Warning: 2 days - needs monitoring\n• 🟠 Alert: 3-4 days - needs action\n• 🔴 Critical: 5+ days - urgent intervention required";
                txtC3Title.Text = "Pattern Analysis";
                txtC3Body.Text  = "• Max consecutive: detects sustained absence\n• First/last absence: shows pattern over time\n• Absent dates: first 6 dates with ... for more\n• Alert cards: high absence, consecutive, perfect attendance";
                txtC4Title.Text = "Usage";
                // Worked reading of the stated formula: 6 absent days, 3 employees and 20 work
                // days give 6 ÷ 60 = 10%.
                txtC4Body.Text  = "• Set period and department then click 'Generate'\n• Sorted descending by absent days (most first)\n• Absence rate = absent days ÷ (employees × work days)\n• Ideal for early detection of attendance issues";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

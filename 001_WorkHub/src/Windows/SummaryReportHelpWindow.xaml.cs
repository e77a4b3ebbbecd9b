/*
 * Shows a read-only help window in Arabic or English that explains the executive summary report,
 * its rate formulas and its top-employee lists. Construction creates the markup, writes the
 * localized text into the named blocks and then applies the theme read from App.IsDarkMode. The
 * text and colour steps both depend on InitializeComponent having run. ApplyTheme is public so a
 * caller can re-theme the open window; it updates keyed brushes and the four card backgrounds. The
 * close and OK buttons both just close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class SummaryReportHelpWindow : Window
    {
        /// <summary>
        /// Language code; 0 gives Arabic right-to-left text, and any other number gives English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme most recently applied, first copied from App.IsDarkMode.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// InitializeComponent comes first because the named elements used by the two Apply methods
        /// exist only after it runs.
        /// </summary>
        public SummaryReportHelpWindow(int language = 0)
        { InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode; ApplyLanguage(); ApplyTheme(_isDarkMode); }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Writes the five window-level brushes for the chosen theme. Only elements that resolve
        /// these keys dynamically follow later changes.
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
            // The card colour is also assigned straight to each card, matching CardBackgroundBrush
            // in both branches. This local value wins over a style or resource setting from the
            // markup.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg; card4.Background = cardBg;
        }

        /// <summary>
        /// Turns a hex string into a fresh SolidColorBrush. An unparsable string makes
        /// ColorConverter throw.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string h) => new((System.Windows.Media.Color)ColorConverter.ConvertFromString(h));

        private void ApplyLanguage()
        {
            // Code 0 is the only Arabic case; everything else is treated as English.
            if (_language == 0)
            {
                // Set on the window so the inherited FlowDirection mirrors every child for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة الملخص التنفيذي";
                txtHelpSubtitle.Text = "شرح التقرير الشامل للإدارة العليا";
                txtC1Title.Text = "ما هو الملخص التنفيذي؟";
                txtC1Body.Text = "• تقرير واحد يجمع كل مقاييس الحضور في مكان واحد\n• مصمم للإدارة العليا لاتخاذ قرارات سريعة\n• يشمل: الحضور، الغياب، التأخير، الانصراف، الإضافي\n• يعرض التكاليف والخصومات وصافي التكلفة\n• مقارنة أداء جميع الأقسام في جدول واحد";
                txtC2Title.Text = "المقاييس الرئيسية (KPIs)";
                // This card is display text only; no rate is computed here. By its formula, 10
                // employees over 20 work days give 200 slots, so 180 present-or-late days show a
                // 90% attendance rate.
                txtC2Body.Text = "• 📈 نسبة الحضور = (حضور+تأخير) ÷ (موظفين×أيام عمل)\n• 📉 نسبة الغياب = غياب ÷ (موظفين×أيام عمل)\n• 💰 صافي التكلفة = تكلفة الإضافي - الخصومات\n• قيمة موجبة = تكلفة أكثر | سالبة = وفر";
                txtC3Title.Text = "أبرز الموظفين";
                txtC3Body.Text = "• 🏆 أفضل حضور: أكثر أيام حضور في الفترة\n• ⚠\uFE0F أقل حضور: أقل أيام حضور\n• 🔥 أكثر إضافي: أعلى ساعات إضافية معتمدة\n• ❌ أكثر غياب: أكثر أيام غياب في الفترة";
                txtC4Title.Text = "الاستخدام";
                txtC4Body.Text = "• حدد الفترة فقط - لا يحتاج فلتر قسم\n• الجدول يقارن جميع الأقسام تلقائياً\n• مرتب حسب نسبة الحضور (الأفضل أولاً)\n• يُنشأ تلقائياً عند فتح الشاشة بالشهر الحالي";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Left-to-right is set explicitly, so the English branch always ends in that
                // layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Executive Summary Help";
                txtHelpSubtitle.Text = "Understanding the comprehensive management report";
                txtC1Title.Text = "What is the Executive Summary?";
                txtC1Body.Text = "• Single report combining all attendance metrics\n• Designed for senior management quick decisions\n• Includes: attendance, absence, late, early, overtime\n• Shows costs, deductions, and net cost\n• All department performance comparison in one table";
                txtC2Title.Text = "Key Performance Indicators (KPIs)";
                txtC2Body.Text = "• 📈 Att. Rate = (present+late) ÷ (employees×work days)\n• 📉 Abs. Rate = absent ÷ (employees×work days)\n• 💰 Net Cost = OT cost - deductions\n• Positive = more cost | Negative = savings";
                txtC3Title.Text = "Top Performers";
                txtC3Body.Text = "• 🏆 Best attendance: most present days\n• ⚠\uFE0F Worst attendance: fewest present days\n• 🔥 Most overtime: highest approved OT hours\n• ❌ Most absent: highest absence days";
                txtC4Title.Text = "Usage";
                txtC4Body.Text = "• Set period only - no department filter needed\n• Table auto-compares all departments\n• Sorted by attendance rate (best first)\n• Auto-generates on page load with current month";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help dialog for the report that compares each rep's monthly targets with actual
 * results, including how differences and rates are coloured. The constructor stores the caller's
 * language code and the app's current dark-mode flag. It then fills titles, card texts and the OK
 * button label through ApplyLanguage and sets brushes and card backgrounds through ApplyTheme.
 * ApplyTheme stays callable afterwards to switch palettes on an open window.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class TargetVsAchievementHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic; any other value gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// The default argument means a parameterless call opens the Arabic version.
        /// </summary>
        public TargetVsAchievementHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The header close button and the footer OK button behave identically.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Resource keys are overwritten, not added, so calling this repeatedly just flips between
        /// the two palettes. Card backgrounds are set directly as well, because the cards' own
        /// Background is assigned here rather than taken from CardBackgroundBrush.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"]  = TB("#F1F5F9");
                Resources["TextForegroundBrush"]   = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]  = TB("#1E293B");
                Resources["TextForegroundBrush"]   = TB("#475569");
            }
            // The dark card colour equals the dark CardBackgroundBrush, and the light one is
            // white, matching the light resource.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
        }

        /// <summary>
        /// Each call allocates a new brush from a fixed "#RRGGBB" literal.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // Right-to-left flips layout for all inheriting children in the Arabic branch.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة الأهداف مقابل الإنجاز";
                txtHelpSubtitle.Text = "شرح مقارنة الأهداف بالإنجاز الفعلي";
                txtC1Title.Text = "ماذا يعرض التقرير؟";
                txtC1Body.Text  = "• سطر واحد لكل مندوب له هدف في الشهر المحدد\n• هدف الزيارات مقابل الفعلي + الفرق + النسبة\n• هدف العملاء الجدد مقابل الفعلي + النسبة\n• هدف المبلغ (للمعلومية)\n• الإنجاز الكلي = متوسط نسبتي الزيارات والعملاء\n• المندوبين بدون أهداف لا يظهرون";
                txtC2Title.Text = "الفرق والألوان";
                txtC2Body.Text  = "• الفرق = الفعلي - الهدف\n• +5 يعني تجاوز الهدف بـ 5 ✅\n• -3 يعني نقص عن الهدف بـ 3 ⚠\uFE0F\n\nألوان النسب:\n• 🟢 ≥100% — حقق أو تجاوز الهدف\n• 🟡 ≥75% — قريب من الهدف\n• 🟠 ≥50% — يحتاج تحسين\n• 🔴 <50% — أداء ضعيف";
                txtC3Title.Text = "نصائح";
                // The Latin word "Dashboard" sits inside the right-to-left Arabic text, and the
                // text engine lays it out as a left-to-right run.
                txtC3Body.Text  = "• Dashboard يعرض: عدد المندوبين + متوسط إنجاز الزيارات + متوسط إنجاز العملاء + من تجاوزوا الهدف + من أقل من 50%\n• مثالي لاجتماع نهاية الشهر\n• قارن مع تقرير التقييم لربط الأرقام بالأداء العام\n• فلتر بمندوب محدد لمتابعة أداء فردي";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                // Set explicitly so a window switched from Arabic returns to normal left-to-right
                // layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Target vs Achievement Help";
                txtHelpSubtitle.Text = "Comparing targets with actual achievement";
                txtC1Title.Text = "What does it show?";
                txtC1Body.Text  = "• One row per rep with a target in the selected month\n• Visit target vs actual + diff + percentage\n• New client target vs actual + percentage\n• Amount target (for reference)\n• Overall = average of visit and client rates\n• Reps without targets don't appear";
                txtC2Title.Text = "Diff & Colors";
                txtC2Body.Text  = "• Diff = Actual - Target\n• +5 means exceeded target by 5 ✅\n• -3 means deficit of 3 ⚠\uFE0F\n\nRate colors:\n• 🟢 ≥100% — Met or exceeded\n• 🟡 ≥75% — Close to target\n• 🟠 ≥50% — Needs improvement\n• 🔴 <50% — Poor performance";
                txtC3Title.Text = "Tips";
                txtC3Body.Text  = "• Dashboard: reps + avg visit rate + avg client rate + exceeded + below 50%\n• Ideal for end-of-month meeting\n• Compare with evaluation report to link numbers with overall performance\n• Filter by specific rep for individual tracking";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

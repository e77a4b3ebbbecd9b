/*
 * Help dialog for rep evaluation with four cards, covering the criteria, the grade bands, usage
 * and tips, in Arabic or English and colored for light or dark mode. Construction takes the
 * language code (default 0, Arabic), reads App.IsDarkMode, then runs ApplyLanguage and ApplyTheme
 * in that order. Both write to named elements, so InitializeComponent has to run first. ApplyTheme
 * can be called again on an open window to switch palettes. The text only describes the scoring;
 * nothing in this window computes a score.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class RepEvaluationHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic and anything else English; it is fixed for the window's lifetime.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last mode applied, seeded from App.IsDarkMode and overwritten on each ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public RepEvaluationHelpWindow(int language = 0)
        {
            InitializeComponent();
            // Taken from the caller rather than App.Language, so a caller that omits the argument
            // always gets Arabic.
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Same palette logic as the rep clients help window, but with four cards. It swaps five
        /// shared brush keys in the window's Resources, then paints each card directly so the cards
        /// change even where no resource lookup reaches them.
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
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Computed from the field just stored, so it always agrees with the isDarkMode
            // argument.
            var cardBg = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // The cards named here must match the cards in the XAML. A card that is added but not
            // listed keeps its XAML background when the mode switches.
            card1.Background = cardBg; card2.Background = cardBg;
            card3.Background = cardBg; card4.Background = cardBg;
        }

        /// <summary>
        /// Creates a fresh SolidColorBrush for each call from a fixed hex literal;
        /// ConvertFromString throws if the text is not a valid color.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Two parallel branches that fill the title, the subtitle, four cards and the OK button.
        /// Every key edited in one branch needs its counterpart in the other.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;

                txtHelpTitle.Text = "مساعدة تقييم المندوبين";
                txtHelpSubtitle.Text = "شرح نظام التقييم الدوري للمندوبين";
                // The maximum total is 6 criteria × 10 points = 60, which is the denominator of
                // the percentages in the next card.
                txtC1Title.Text = "معايير التقييم (6 معايير × 10 = 60)";
                txtC1Body.Text = "• 📋 الالتزام: الانضباط بالمواعيد والسياسات\n" +
                                 "• 📍 الزيارات: عدد وجودة الزيارات المنفذة\n" +
                                 "• 🎯 الإنجاز: تحقيق الأهداف المحددة\n" +
                                 "• 💬 التواصل: مهارات التعامل مع العملاء\n" +
                                 "• 👔 المظهر: المظهر المهني واللائق\n" +
                                 "• 📚 المعرفة: الإلمام بالمنتجات والسوق";

                txtC2Title.Text = "نظام التقدير";
                // Each percentage is the band's lower bound divided by 60. For example, 50/60 ≈
                // 83.3% shows as ≥83%, and 30/60 = 50% as ≥50%. A change to the criteria count or
                // the per-criterion maximum means updating both cards in both languages.
                txtC2Body.Text = "• ⭐ ممتاز: 50-60 نقطة (≥83%)\n" +
                                 "• 🟢 جيد جداً: 40-49 نقطة (≥67%)\n" +
                                 "• 🟡 جيد: 30-39 نقطة (≥50%)\n" +
                                 "• 🔴 ضعيف: أقل من 30 نقطة (<50%)\n\n" +
                                 "استخدم الشرائح (Sliders) لتحديد الدرجة بسهولة";

                txtC3Title.Text = "كيفية الاستخدام";
                // The 0-10 range given here matches the 10-point maximum per criterion used in the
                // card title.
                txtC3Body.Text = "• اختر المندوب والسنة والشهر\n" +
                                 "• حرّك الشرائح لتقييم كل معيار (0-10)\n" +
                                 "• المجموع يتحدث تلقائياً مع لون التقدير\n" +
                                 "• اضغط حفظ — لا يمكن تكرار تقييم نفس المندوب في نفس الشهر\n" +
                                 "• اسم المقيّم يسجّل تلقائياً";

                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• قيّم بناءً على ملاحظات فعلية وليس انطباعات\n" +
                                 "• راجع أهداف المندوب وزياراته قبل التقييم\n" +
                                 "• اضغط 'تحميل' لعرض كل تقييمات السنة\n" +
                                 "• التقييمات تظهر في تقرير 'تقييم المندوبين' في قسم التقارير";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Reached for any language other than 0; it resets FlowDirection so the English
                // layout does not depend on the XAML.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Rep Evaluation Help";
                txtHelpSubtitle.Text = "Periodic rep performance evaluation system";
                txtC1Title.Text = "Criteria (6 criteria × 10 = 60)";
                txtC1Body.Text = "• 📋 Commitment: Punctuality and policy adherence\n" +
                                 "• 📍 Visits: Quantity and quality of visits\n" +
                                 "• 🎯 Achievement: Meeting set targets\n" +
                                 "• 💬 Communication: Client interaction skills\n" +
                                 "• 👔 Appearance: Professional presentation\n" +
                                 "• 📚 Knowledge: Product and market expertise";

                txtC2Title.Text = "Grading System";
                txtC2Body.Text = "• ⭐ Excellent: 50-60 points (≥83%)\n" +
                                 "• 🟢 Very Good: 40-49 points (≥67%)\n" +
                                 "• 🟡 Good: 30-39 points (≥50%)\n" +
                                 "• 🔴 Poor: Below 30 points (<50%)\n\n" +
                                 "Use sliders to easily set each score";

                txtC3Title.Text = "How to Use";
                txtC3Body.Text = "• Select rep, year, and month\n" +
                                 "• Slide each criterion (0-10)\n" +
                                 "• Total updates automatically with grade color\n" +
                                 "• Save — no duplicate evaluations per rep/month\n" +
                                 "• Evaluator name is recorded automatically";

                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Evaluate based on actual observations, not impressions\n" +
                                 "• Review rep's targets and visits before evaluating\n" +
                                 "• Click 'Load' to view all evaluations for the year\n" +
                                 "• Evaluations appear in the 'Rep Evaluation Report'";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

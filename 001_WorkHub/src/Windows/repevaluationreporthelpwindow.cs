/*
 * Shows a fixed, two-language help page for the rep evaluation report: a title, a subtitle, three
 * text cards and an OK button. The constructor fills every string through ApplyLanguage, then
 * colours the window through ApplyTheme. Both methods write to elements declared in the window's
 * markup. Theme colours are kept in this window's own resource dictionary and swapped as a whole
 * between a dark set and a light set. Either button simply closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class RepEvaluationReportHelpWindow : Window
    {
        /// <summary>
        /// Language selector: 0 picks the Arabic texts, and any other value picks English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// With no argument the window opens in Arabic, right-to-left.
        /// </summary>
        public RepEvaluationReportHelpWindow(int language = 0)
        {
            // Has to come first, because it creates the named elements that ApplyLanguage and
            // ApplyTheme assign to; before it they are still null.
            InitializeComponent();
            _language = language;
            // The starting theme is read once from the application-wide flag, so a later change to
            // that flag reaches this window only through a call to ApplyTheme.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Same effect as BtnClose_Click.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Overwrites five brush keys in this window's resource dictionary, then sets the three
        /// cards directly. The cards therefore change even if the markup gave them a fixed
        /// background.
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
            // Same colour CardBackgroundBrush just received: dark gives #1E293B, light gives
            // white.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
        }

        /// <summary>
        /// Builds a new solid brush on each call from a "#RRGGBB" string. The six-digit form gives
        /// a fully opaque colour, and a string the converter cannot parse throws rather than
        /// returning null.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Runs only from the constructor, so the language chosen there stays fixed for the
        /// window's lifetime.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Mirrors the whole layout for Arabic; the English branch sets left-to-right
                // explicitly.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير التقييم";
                txtHelpSubtitle.Text = "شرح تقرير التقييمات الدورية للمندوبين";

                txtC1Title.Text = "ماذا يعرض التقرير؟";
                txtC1Body.Text = "• سطر واحد لكل تقييم مع تفصيل الـ 6 معايير\n• المندوب + المنطقة + فترة التقييم (سنة/شهر)\n• 📋 الالتزام | 📍 الزيارات | 🎯 الإنجاز | 💬 التواصل | 👔 المظهر | 📚 المعرفة\n• المجموع من 60 + التقدير بألوان\n• فلتر بالسنة + نطاق الأشهر + مندوب محدد";

                txtC2Title.Text = "Dashboard توزيع التقديرات";
                // These grade bands are display text only; nothing in this class scores or grades
                // evaluations.
                txtC2Body.Text = "• ⭐ ممتاز: 50-60 نقطة — أداء متميز\n• 🟢 جيد جداً: 40-49 — أداء جيد\n• 🟡 جيد: 30-39 — أداء مقبول\n• 🔴 ضعيف: أقل من 30 — يحتاج تحسين عاجل\n\nيعطي نظرة سريعة على توزيع المستويات";

                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• استخدم نطاق الأشهر لمقارنة أداء مندوب عبر الزمن\n• فلتر 'الكل' + شهر واحد = مقارنة كل المندوبين\n• فلتر مندوب محدد + كل الأشهر = تطور أداء فردي\n• مرتب حسب اسم المندوب ثم الشهر\n• اطبع التقرير لاجتماعات تقييم الأداء";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Evaluation Report Help";
                txtHelpSubtitle.Text = "Periodic rep evaluation report";

                txtC1Title.Text = "What does it show?";
                txtC1Body.Text = "• One row per evaluation with 6 criteria detail\n• Rep + Territory + Evaluation period (year/month)\n• 📋 Commitment | 📍 Visits | 🎯 Achievement | 💬 Communication | 👔 Appearance | 📚 Knowledge\n• Total /60 + Grade with colors\n• Filter by year + month range + specific rep";

                txtC2Title.Text = "Dashboard Grade Distribution";
                // Keep these bands in step with the Arabic branch, since both are kept by hand.
                txtC2Body.Text = "• ⭐ Excellent: 50-60 points — Outstanding\n• 🟢 Very Good: 40-49 — Good performance\n• 🟡 Good: 30-39 — Acceptable\n• 🔴 Poor: Below 30 — Needs urgent improvement\n\nProvides quick overview of level distribution";

                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Use month range to compare rep performance over time\n• Filter 'All' + single month = compare all reps\n• Filter specific rep + all months = individual progress\n• Sorted by rep name then month\n• Print for performance review meetings";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

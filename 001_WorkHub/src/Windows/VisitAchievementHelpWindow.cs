/*
 * Shows a three-card help dialog explaining the visit achievement report. The text is chosen in
 * code for Arabic or English, and the brushes are chosen for a light or dark theme. The
 * constructor creates the XAML elements, stores the language, copies App.IsDarkMode, fills the
 * captions, and then applies the palette. ApplyTheme is public so a caller can re-theme an open
 * window; the language stays as built. Both buttons just close the window.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    // شرح سريع لتقرير إنجاز الزيارات
    public partial class VisitAchievementHelpWindow : Window
    {
        /// <summary>
        /// Language code: 0 means Arabic, and any other number falls to the English branch of
        /// ApplyLanguage.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public VisitAchievementHelpWindow(int language = 0)
        {
            // Must precede the rest of the constructor, because the text blocks and cards used
            // below do not exist until the XAML is loaded.
            InitializeComponent();
            _language = language;
            // A snapshot of the global flag. The window does not follow later changes to it unless
            // ApplyTheme is called.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons close the dialog without setting a DialogResult, so the caller cannot tell
        /// them apart.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Updates five brush entries in this window's resources for the requested theme, then
        /// paints the three cards directly with the matching card colour.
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
            // Uses the same card colours as the CardBackgroundBrush entry above, so the directly
            // painted cards agree with the resource.
            var cb = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cb; card2.Background = cb; card3.Background = cb;
        }

        /// <summary>
        /// Parses a hex colour string into a new brush on each call. ColorConverter raises a
        /// FormatException for text it cannot read.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Arabic also switches the window to RightToLeft. The English branch sets LeftToRight
            // explicitly, so the flow direction is always set.
            if (_language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير إنجاز الزيارات";
                txtHelpSubtitle.Text = "شرح نسبة إنجاز المهام لكل زيارة";
                txtC1Title.Text = "ماذا يعرض التقرير؟";
                txtC1Body.Text = "• سطر واحد لكل زيارة لها مهام مسجّلة\n• التاريخ + المندوب + العميل + نوع الزيارة\n• عدد المهام: إجمالي / تم / جزئي / لم يتم\n• نسبة الإنجاز بألوان\n• مدة الزيارة + حالة الزيارة\n• الزيارات بدون مهام لا تظهر في التقرير";
                txtC2Title.Text = "حساب الإنجاز";
                // The formula shown is text only. Traced through it: 2 done and 1 partial gives 2
                // × 1 + 1 × 0.5 = 2.5, and 2.5 ÷ 3 ≈ 0.833, or 83%. Since 83 ≥ 80, that visit
                // would be in the green band.
                txtC2Body.Text = "• الإنجاز = (تم × 1 + جزئي × 0.5) ÷ إجمالي المهام × 100\n• مثال: 3 مهام (2 تم + 1 جزئي) = (2 + 0.5) ÷ 3 = 83%\n\nألوان الإنجاز:\n• 🟢 أخضر ≥80% — أداء ممتاز\n• 🟡 أصفر ≥50% — أداء مقبول يحتاج تحسين\n• 🔴 أحمر <50% — أداء ضعيف\n\nDashboard: زيارات + إجمالي المهام + مكتملة + جزئية + الإنجاز الكلي";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• استخدمه لمعرفة أي مندوب لا يكمل مهامه عند العملاء\n• قارن الإنجاز مع مدة الزيارة — مدة طويلة + إنجاز منخفض = مشكلة\n• فلتر بالمندوب لمتابعة أداء مندوب محدد\n• مثالي للاجتماعات الأسبوعية مع فريق المبيعات";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Visit Achievement Help";
                txtHelpSubtitle.Text = "Task completion rate per visit";
                txtC1Title.Text = "What does it show?";
                txtC1Body.Text = "• One row per visit that has recorded tasks\n• Date + Rep + Client + Visit type\n• Task counts: Total / Done / Partial / Not Done\n• Achievement percentage with colors\n• Visit duration + visit status\n• Visits without tasks are excluded";
                txtC2Title.Text = "Achievement Calculation";
                txtC2Body.Text = "• Achievement = (Done × 1 + Partial × 0.5) ÷ Total × 100\n• Example: 3 tasks (2 done + 1 partial) = (2 + 0.5) ÷ 3 = 83%\n\nAchievement colors:\n• 🟢 Green ≥80% — Excellent\n• 🟡 Yellow ≥50% — Acceptable, needs improvement\n• 🔴 Red <50% — Poor performance\n\nDashboard: visits + total tasks + done + partial + overall";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Use to find reps not completing tasks at clients\n• Compare achievement vs duration — long visit + low achievement = issue\n• Filter by rep to track specific rep performance\n• Ideal for weekly sales team meetings";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

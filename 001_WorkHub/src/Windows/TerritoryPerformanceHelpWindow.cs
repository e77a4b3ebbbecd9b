/*
 * Shows a three-card help dialog for the territory performance report. Its captions are set in
 * code in Arabic or English, and its brushes suit a light or dark theme. The constructor creates
 * the XAML elements, records the language, copies App.IsDarkMode, fills the text, and then colours
 * the window. ApplyTheme is public and can be called again to switch palettes on a live window;
 * the language cannot be changed after construction. Either button simply closes the dialog.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class TerritoryPerformanceHelpWindow : Window
    {
        /// <summary>
        /// Language code: 0 gives Arabic text and right-to-left layout, and every other value gives
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public TerritoryPerformanceHelpWindow(int language = 0)
        {
            // Has to come before the other steps, because the named controls it creates
            // (txtC1Body, card1 and so on) are null until it runs.
            InitializeComponent();
            _language = language;
            // Read once here. Later theme changes reach this window only if ApplyTheme is called
            // again.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close and OK buttons behave the same: each closes the window without setting a
        /// DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Writes the window-level brush resources for the chosen palette, then gives card1 to
        /// card3 the same card colour directly on their Background property.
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
            // Matches the CardBackgroundBrush value from the branch above, so the resource and the
            // directly set card backgrounds stay the same colour.
            var cb = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cb; card2.Background = cb; card3.Background = cb;
        }

        /// <summary>
        /// Builds a new SolidColorBrush from a hex colour string. Text that ColorConverter cannot
        /// parse raises a FormatException.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only the value 0 selects Arabic. Unknown codes fall through to English rather than
            // failing.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير أداء المناطق";
                txtHelpSubtitle.Text = "شرح مقارنة أداء المناطق الجغرافية";
                txtC1Title.Text = "ماذا يعرض التقرير؟";
                txtC1Body.Text = "• سطر واحد لكل منطقة نشطة مع بيانات مجمّعة\n• عدد المندوبين المعيّنين في المنطقة\n• عدد العملاء المرتبطين بمندوبي المنطقة\n• الزيارات (إجمالي + مكتملة) في الفترة المحددة\n• متوسط مدة الزيارة + المهام المنجزة\n• المدينة التابعة لها المنطقة";
                txtC2Title.Text = "مؤشرات الإنتاجية";
                // The ratios and thresholds are display text only, and nothing in this window
                // computes them. For example, 8 completed out of 10 visits is 80%, which falls in
                // the top band, while 7 out of 10 (70%) lands in the middle band.
                txtC2Body.Text = "• % الإكمال = الزيارات المكتملة ÷ الإجمالي\n  🟢 ≥80% | 🟡 ≥60% | 🔴 <60%\n\n• عملاء/مندوب = عدد العملاء ÷ عدد المندوبين\n  يقيس عبء العمل — عالي = المنطقة محملة\n\n• زيارات/مندوب = عدد الزيارات ÷ عدد المندوبين\n  يقيس النشاط — منخفض = يحتاج تحفيز\n\n• Dashboard يعرض أفضل منطقة أداءً (أكثر زيارات)";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• استخدمه لتحديد المناطق التي تحتاج مندوبين إضافيين\n• منطقة بدون زيارات = مشكلة تحتاج متابعة فورية\n• قارن المناطق لاكتشاف الفجوات في التغطية\n• مثالي لاجتماعات التخطيط الاستراتيجي";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Territory Performance Help";
                txtHelpSubtitle.Text = "Comparing geographic territory performance";
                txtC1Title.Text = "What does it show?";
                txtC1Body.Text = "• One row per active territory with aggregated data\n• Number of reps assigned to the territory\n• Client count linked to territory reps\n• Visits (total + completed) in selected period\n• Average visit duration + tasks completed\n• City associated with each territory";
                txtC2Title.Text = "Productivity Indicators";
                txtC2Body.Text = "• Completion % = completed visits ÷ total\n  🟢 ≥80% | 🟡 ≥60% | 🔴 <60%\n\n• Clients/Rep = clients ÷ reps\n  Measures workload — high = territory overloaded\n\n• Visits/Rep = visits ÷ reps\n  Measures activity — low = needs motivation\n\n• Dashboard shows top performing territory (most visits)";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Use to identify territories needing more reps\n• Territory with zero visits = issue needing attention\n• Compare territories to find coverage gaps\n• Ideal for strategic planning meetings";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Displays a static help page for the reps performance report in Arabic or English, applying light
 * or dark colours. Construction sets all texts once for the chosen language and then applies the
 * theme current in the application. The public ApplyTheme can recolour the window again later by
 * swapping brushes in its local resources. The close and OK buttons both just close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class RepsReportHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic; every other value means English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Omitting the argument gives the Arabic version.
        /// </summary>
        public RepsReportHelpWindow(int language = 0)
        {
            // Creates the markup elements; the later calls would hit null fields without it.
            InitializeComponent();
            _language = language;
            // Only a snapshot of the global theme flag; this window does not follow later changes
            // by itself.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Does the same as the close button.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the window-level brushes WindowBackground, CardBackground, FooterBackground,
        /// TitleForeground and TextForeground, and also assigns card1 to card3 directly so those
        /// three always match.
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
            // Matches the CardBackgroundBrush value chosen above, for example #1E293B when dark.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
        }

        /// <summary>
        /// Converts a "#RRGGBB" string to a new opaque SolidColorBrush; an unparseable string makes
        /// the converter throw.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Private and called only at construction, so switching language means opening a new
        /// window.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Right-to-left flips the layout for the Arabic texts.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير المندوبين";
                txtHelpSubtitle.Text = "شرح التقرير الشامل لأداء المندوبين";

                txtC1Title.Text = "ماذا يعرض التقرير؟";
                // The table names in this text are shown to the user as written; this window does
                // not query them.
                txtC1Body.Text = "• سطر واحد لكل مندوب يلخص أداءه في الفترة المحددة\n• عدد العملاء المرتبطين بالمندوب\n• عدد الزيارات (إجمالي + مكتملة)\n• متوسط مدة الزيارة بالدقائق\n• المهام المنجزة من الإجمالي\n• نسبة إنجاز الهدف الشهري (من sales_targets)\n• درجة التقييم (من rep_evaluations)";

                txtC2Title.Text = "Dashboard والفلاتر";
                txtC2Body.Text = "• 6 بطاقات: المندوبين، العملاء، الزيارات، متوسط المدة، متوسط الإنجاز، متوسط التقييم\n• فلتر بالفترة الزمنية (من - إلى)\n• فلتر بالمنطقة الجغرافية\n• فلتر بنوع المندوب (ميداني/هاتفي/مختلط)\n• مرتب تنازلياً حسب عدد الزيارات";

                txtC3Title.Text = "نصائح";
                // Describes how the report picks its target and evaluation (first month of the
                // range); nothing here calculates them.
                txtC3Body.Text = "• الإنجاز يُحسب من هدف أول شهر في الفترة\n• التقييم يُؤخذ من أول شهر في الفترة\n• استخدمه لمقارنة أداء المندوبين مع بعضهم\n• المندوب بدون هدف يظهر '—' في عمود الإنجاز";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Reps Report Help";
                txtHelpSubtitle.Text = "Comprehensive rep performance report";

                txtC1Title.Text = "What does it show?";
                txtC1Body.Text = "• One row per rep summarizing their performance\n• Client count linked to each rep\n• Visit count (total + completed)\n• Average visit duration in minutes\n• Tasks completed from total\n• Monthly target achievement % (from sales_targets)\n• Evaluation score (from rep_evaluations)";

                txtC2Title.Text = "Dashboard & Filters";
                txtC2Body.Text = "• 6 cards: Reps, Clients, Visits, Avg Duration, Avg Achievement, Avg Evaluation\n• Filter by date range (from - to)\n• Filter by territory\n• Filter by rep type (Field/Telesales/Hybrid)\n• Sorted by visit count descending";

                txtC3Title.Text = "Tips";
                // Must match the Arabic tips above line by line, since each branch holds its own
                // copy.
                txtC3Body.Text = "• Achievement uses target from first month in range\n• Evaluation taken from first month in range\n• Use to compare rep performance against each other\n• Reps without targets show '—' in achievement column";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a three-card help dialog about recruitment-source statistics in Arabic or English and in a
 * dark or light palette. The language comes from the constructor argument and the starting theme
 * from App.IsDarkMode, and both are applied once at construction. A caller can re-theme through
 * the public ApplyTheme later. The buttons only close the window.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class SourceAnalysisHelpWindow : Window
    {
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Language 0 gives Arabic, right-to-left; any other value gives English. The value is read
        /// only during construction, so it cannot change while the window is open.
        /// </summary>
        public SourceAnalysisHelpWindow(int language = 0)
        {
            // Must precede ApplyLanguage and ApplyTheme, which assign to the named XAML elements
            // that InitializeComponent creates.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Here the card backgrounds are set before the resource dictionary. The two steps
            // touch different objects, so the order does not affect the result.
            var cardBg = isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // This dialog has three cards, so the array lists card1 to card3. A fourth named card
            // would have to be added here.
            foreach (var card in new[] { card1, card2, card3 }) card.Background = cardBg;
            // Writes new brushes into the window's own Resources under the same five keys in both
            // branches, replacing any earlier entries on repeated calls.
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
        }

        /// <summary>
        /// Converts a hex colour string through ColorConverter and boxes it in a fresh
        /// SolidColorBrush. Malformed input throws rather than returning a default.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only the exact value 0 selects the Arabic text.
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtHelpTitle.Text = "تحليل المصادر";
                txtHelpSubtitle.Text = "أداء مصادر التوظيف";
                txtC1Title.Text = "المؤشرات والتوزيع";
                // The "\n" separators split one string into bullet lines within a single
                // TextBlock. The body text describes the analysis screen's figures but computes
                // none of them.
                txtC1Body.Text = "• 5 KPIs: إجمالي المصادر، الأعلى أداءً، أعلى تحويل، أعلى تقييم، إجمالي المرشحين\n• توزيع المصادر: نسبة كل مصدر من الإجمالي بأشرطة ملونة\n• المصادر: LinkedIn, Indeed, Referral, Agency, Website, Direct وغيرها";
                txtC2Title.Text = "التحويل والجودة";
                txtC2Body.Text = "• معدل التحويل: (تم التوظيف ÷ إجمالي) لكل مصدر\n• جودة المصادر: متوسط تقييم المرشحين (★) لكل مصدر\n• تفصيل المراحل: عدد المقابلات + العروض + التوظيف + الرفض لكل مصدر";
                txtC3Title.Text = "الجدول التفصيلي";
                txtC3Body.Text = "• جدول شامل: المصدر، المرشحين، التوظيف، التحويل، التقييم، المقابلات، العروض، الرفض\n• الطباعة تصدر 6 أعمدة رئيسية\n• يساعد في تحديد أفضل القنوات للاستثمار فيها";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Resets to left-to-right explicitly, so English text lays out normally whatever
                // the XAML default is.
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Source Analysis";
                txtHelpSubtitle.Text = "Recruitment source performance";
                txtC1Title.Text = "KPIs & Distribution";
                txtC1Body.Text = "• 5 KPIs: Total sources, Top performer, Best conversion, Best quality, Total candidates\n• Source distribution: percentage bars for each source\n• Sources: LinkedIn, Indeed, Referral, Agency, Website, Direct, etc.";
                txtC2Title.Text = "Conversion & Quality";
                txtC2Body.Text = "• Conversion rate: (Hired ÷ Total) per source\n• Source quality: average candidate rating (★) per source\n• Stage breakdown: interviews + offers + hired + rejected per source";
                txtC3Title.Text = "Detail Table";
                txtC3Body.Text = "• Full table: source, candidates, hired, conv rate, avg rating, interviews, offers, rejected\n• Print exports 6 main columns\n• Helps identify best channels for investment";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

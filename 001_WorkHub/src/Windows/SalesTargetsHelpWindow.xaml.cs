/*
 * Shows a fixed help dialog about monthly sales targets and how achievement is rated, in Arabic or
 * English. It reads the app's dark-mode flag once at construction and can be repainted later
 * through the public ApplyTheme. Construction order is InitializeComponent, storing the language,
 * ApplyLanguage, then ApplyTheme. Closing is the only action, from either button.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class SalesTargetsHelpWindow : Window
    {
        /// <summary>
        /// Language code chosen by the caller. Only 0 is treated as Arabic, so any other number
        /// shows English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public SalesTargetsHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // A snapshot of the app setting; later changes to App.IsDarkMode reach this window
            // only if ApplyTheme is called again.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps the five named brushes in Resources for the chosen palette. It also writes the
        /// card colour straight onto card1 to card3, which replaces whatever Background those cards
        /// had from XAML.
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
            // Reads the field rather than the parameter, but both hold the same value at this
            // point.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
        }

        /// <summary>
        /// Builds a fresh SolidColorBrush from a hex string; every caller passes a fixed literal.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // Mirrors the whole window for Arabic, and the English branch sets it back, so
                // either call leaves a definite direction.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة أهداف المبيعات";
                txtHelpSubtitle.Text = "شرح تحديد ومتابعة أهداف المندوبين";
                txtC1Title.Text = "أنواع الأهداف";
                txtC1Body.Text  = "• 📍 هدف الزيارات: عدد الزيارات المطلوبة في الشهر\n• 🏢 هدف العملاء الجدد: عدد العملاء الجدد المطلوب إضافتهم\n• 💰 هدف المبلغ: قيمة المبيعات المستهدفة\n• كل مندوب له هدف شهري واحد (لا يتكرر)";
                txtC2Title.Text = "حساب الإنجاز";
                // The percentages and colour bands here are only described in text; nothing in
                // this window computes them.
                txtC2Body.Text  = "• الزيارات الفعلية تُحسب تلقائياً من جدول client_visits\n• العملاء الجدد = عملاء أُضيفوا في نفس الشهر\n• نسبة الإنجاز = الفعلي ÷ الهدف × 100\n• الإنجاز الكلي = متوسط نسب الأهداف المحددة\n\nالألوان:\n• 🟢 ≥100% — 🟡 ≥75% — 🟠 ≥50% — 🔴 <50%";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text  = "• حدد السنة والشهر ثم اضغط 'تحميل' لعرض الأهداف\n• اختر مندوب من الفلتر لعرض أهدافه فقط\n• اضغط على صف في الجدول لتعديل الهدف\n• ضع أهداف واقعية تتناسب مع حجم المنطقة";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                // Resetting to left-to-right matters if ApplyLanguage runs again after an Arabic
                // pass.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Sales Targets Help";
                txtHelpSubtitle.Text = "Setting and tracking rep targets";
                txtC1Title.Text = "Target Types";
                txtC1Body.Text  = "• 📍 Visit Target: Number of visits required per month\n• 🏢 New Client Target: Number of new clients to add\n• 💰 Amount Target: Target sales value\n• Each rep has one target per month (no duplicates)";
                txtC2Title.Text = "Achievement Calculation";
                txtC2Body.Text  = "• Actual visits are calculated from client_visits table\n• New clients = clients added in the same month\n• Achievement % = actual ÷ target × 100\n• Overall = average of all set target percentages\n\nColors:\n• 🟢 ≥100% — 🟡 ≥75% — 🟠 ≥50% — 🔴 <50%";
                txtC3Title.Text = "Tips";
                txtC3Body.Text  = "• Set year & month then click 'Load' to view targets\n• Use rep filter to view specific rep's targets\n• Click a row to edit the target\n• Set realistic targets based on territory size";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows fixed help text for the visit duration report in one of two languages, styled to match the
 * app's dark or light mode. The constructor loads the XAML controls and fills every title, body
 * and button label once from the language code. It then applies the palette read from
 * App.IsDarkMode. ApplyTheme stays public so an open window can be repainted later, but the text
 * cannot change after construction.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class VisitDurationReportHelpWindow : Window
    {
        /// <summary>
        /// Set once in the constructor: 0 selects the Arabic, right-to-left text, and every other
        /// value selects the English, left-to-right text.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the last palette applied; it is written and read only inside ApplyTheme.
        /// </summary>
        private bool _isDarkMode;
        public VisitDurationReportHelpWindow(int language = 0)
        {
            // This must run first because it creates the named text blocks, button and cards that
            // ApplyLanguage and ApplyTheme write to; calling them earlier would dereference null
            // fields.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// Both buttons only close the window and set no result, so a caller cannot tell which one
        /// was pressed.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // The five entries replace brushes in the window's own resource dictionary, so the
            // keys must match the names the XAML looks up.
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
            // Assigning Background directly overrides whatever the XAML gave the three cards, so
            // they change again only when ApplyTheme runs; the value matches CardBackgroundBrush
            // in both modes.
            var c = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = c; card2.Background = c; card3.Background = c;
        }
        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on every call, so each theme switch allocates
        /// fresh brushes; a string the converter cannot parse throws instead of falling back.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            // Only exactly 0 picks the Arabic set; negative or unknown codes fall through to
            // English. Setting FlowDirection on the window mirrors the whole layout so the cards
            // read right to left.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة تقرير مدة البقاء";
                txtHelpSubtitle.Text = "شرح تحليل مدة بقاء المندوب عند كل عميل";
                txtC1Title.Text = "ماذا يعرض التقرير؟";
                // Each "\n" starts a new bullet line within a single text block, so a bullet is
                // added or removed by editing this one string.
                txtC1Body.Text  = "• سطر واحد لكل عميل مع إحصائيات المدة\n• عدد الزيارات للعميل في الفترة المحددة\n• إجمالي الدقائق المقضاة عند العميل\n• المتوسط: متوسط مدة الزيارة الواحدة\n• الأقصى والأدنى: أطول وأقصر زيارة\n• آخر زيارة + أولوية العميل\n• يشمل فقط الزيارات التي لها مدة محسوبة (check-in + check-out)";
                txtC2Title.Text = "ألوان المتوسط";
                txtC2Body.Text  = "• 🟢 أخضر ≥30 دقيقة: زيارة كافية ومنتجة\n• 🟡 أصفر 15-29 دقيقة: زيارة قصيرة — قد تحتاج مراجعة\n• 🔴 أحمر <15 دقيقة: زيارة سريعة جداً — غالباً غير منتجة\n\nالمعيار يختلف حسب طبيعة العمل:\n• البيع الميداني: 20-45 دقيقة مثالي\n• التحصيل: 10-20 دقيقة كافي\n• العروض: 30-60 دقيقة";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text  = "• مرتب تنازلياً حسب متوسط المدة\n• استخدمه لاكتشاف المندوب الذي يقضي وقت قليل عند العملاء\n• قارن المدة مع أولوية العميل (VIP يستحق وقت أطول)\n• Dashboard يعرض: عملاء + زيارات + متوسط عام + أطول + أقصر";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Visit Duration Help";
                txtHelpSubtitle.Text = "Duration analysis per client";
                txtC1Title.Text = "What does it show?";
                txtC1Body.Text  = "• One row per client with duration statistics\n• Visit count for the client in selected period\n• Total minutes spent at the client\n• Average: mean duration per visit\n• Max and Min: longest and shortest visit\n• Last visit date + client priority\n• Only includes visits with calculated duration (check-in + check-out)";
                txtC2Title.Text = "Average Color Coding";
                txtC2Body.Text  = "• 🟢 Green ≥30 min: Adequate productive visit\n• 🟡 Yellow 15-29 min: Short visit — may need review\n• 🔴 Red <15 min: Too quick — likely unproductive\n\nStandards vary by business:\n• Field sales: 20-45 min ideal\n• Collection: 10-20 min sufficient\n• Demos: 30-60 min";
                txtC3Title.Text = "Tips";
                txtC3Body.Text  = "• Sorted by average duration descending\n• Use to identify reps spending too little time at clients\n• Compare duration with client priority (VIP deserves more time)\n• Dashboard: clients + visits + overall avg + longest + shortest";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Fills a help window for the visits map report with fixed text in one of two languages and
 * colours it for dark or light mode. The constructor loads the XAML, writes the titles and bodies
 * of four cards plus the button label from the language code, and then applies the palette taken
 * from App.IsDarkMode. ApplyTheme is public and can repaint an open window later, but the language
 * is applied only once. The window loads no data; its text only describes the report's behaviour.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class VisitsMapReportHelpWindow : Window
    {
        /// <summary>
        /// Language code: 0 selects Arabic with right-to-left flow, and anything else selects
        /// English with left-to-right flow; nothing changes it after construction.
        /// </summary>
        private int _language;
        /// <summary>
        /// Stores the palette from the most recent ApplyTheme call; only ApplyTheme reads it.
        /// </summary>
        private bool _isDarkMode;
        public VisitsMapReportHelpWindow(int language = 0)
        {
            // The named controls written below exist only after this call, so ApplyLanguage and
            // ApplyTheme must come after it.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// The close button and the OK button share the same behaviour: both close the window
        /// without setting any result.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // These keys are looked up in the window's resource dictionary, so a key renamed in
            // the XAML would silently stop following the theme.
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
            // Unlike the other two help windows, this one has four cards, and each card needs its
            // own direct assignment; a card added to the XAML stays unthemed unless it is listed
            // here too.
            var c = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = c; card2.Background = c; card3.Background = c; card4.Background = c;
        }
        /// <summary>
        /// Builds a new brush from a "#RRGGBB" literal each time it is called; an unparsable string
        /// throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            // A code of exactly 0 gives the Arabic layout; the switch to right-to-left also
            // mirrors the placement of the close button and the cards.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة خريطة الزيارات";
                txtHelpSubtitle.Text = "شرح تقرير خريطة زيارات المندوبين والعملاء";
                txtC1Title.Text = "كيف تستخدم التقرير";
                txtC1Body.Text  = "• اختر المندوب من القائمة (أو 'كل المندوبين' لعرض الكل)\n• حدد الفترة الزمنية: من تاريخ - إلى تاريخ\n• اضغط 'عرض' لتحميل النقاط على الخريطة\n• استخدم 'عرض الكل' للتكبير على كل النقاط معاً";
                txtC2Title.Text = "معاني الألوان على الخريطة";
                txtC2Body.Text  = "• 🟢 الأخضر: نقاط الزيارات الفعلية (check-in من المندوب)\n• 🔵 الأزرق: مواقع العملاء الثابتة المسجلة\n• الدوائر الكبيرة بالأرقام = تجمّع لعدة نقاط متقاربة\n• اضغط على الدائرة الكبيرة للتكبير وتفصيل النقاط";
                txtC3Title.Text = "التحكم في الخريطة";
                txtC3Body.Text  = "• عجلة الفأرة: تكبير/تصغير\n• السحب بالماوس: تحريك الخريطة\n• اضغط على أي نقطة لعرض تفاصيلها (المندوب، العميل، التاريخ)\n• مربع 'الطبقات' أعلى يسار: لإخفاء/إظهار الزيارات أو العملاء";
                txtC4Title.Text = "مصادر البيانات";
                // The table names client_visits and rep_clients, and the fields check_in, appear
                // inside the body text as plain strings and are not queried here.
                txtC4Body.Text  = "• الزيارات: من client_visits بإحداثيات check_in الفعلية\n• العملاء: من rep_clients بالإحداثيات المُدخلة في صفحة العملاء\n• النقاط بدون إحداثيات لا تظهر — تأكد من إدخال GPS\n• الفلاتر تطبّق على الزيارات والعملاء معاً";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Any language code other than 0 ends up here, including out-of-range values.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Visits Map Help";
                txtHelpSubtitle.Text = "Understanding the rep visits & clients map report";
                txtC1Title.Text = "How to Use the Report";
                txtC1Body.Text  = "• Select a rep from the list (or 'All Reps' to view everyone)\n• Set the date range: from date - to date\n• Click 'Show' to load points on the map\n• Use 'Fit All' to zoom to fit all points together";
                txtC2Title.Text = "Color Legend on the Map";
                txtC2Body.Text  = "• 🟢 Green: actual visit points (rep check-in coordinates)\n• 🔵 Blue: registered static client locations\n• Large numbered circles = clusters of nearby points\n• Click any cluster to zoom in and break it apart";
                txtC3Title.Text = "Map Controls";
                txtC3Body.Text  = "• Mouse wheel: zoom in/out\n• Drag with mouse: pan the map\n• Click any point to view details (rep, client, date)\n• 'Layers' box top-left: hide/show visits or clients";
                txtC4Title.Text = "Data Sources";
                txtC4Body.Text  = "• Visits: from client_visits with actual check_in coordinates\n• Clients: from rep_clients with coordinates entered in clients page\n• Points without coordinates won't appear — make sure GPS is entered\n• Filters apply to both visits and clients together";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help page about the team report in one of two languages and one of two colour
 * schemes. The constructor stores the language, reads the application's dark-mode flag, fills
 * every text element once, then paints the window. ApplyTheme is public, so the window can be
 * repainted later without recreating it. ApplyLanguage is private and runs only from the
 * constructor.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TeamReportHelpWindow : Window
    {
        /// <summary>
        /// Selects the text branch: 0 gives the Arabic right-to-left page, and any other value
        /// falls to the English one. It is only read during construction, so changing it afterwards
        /// has no visible effect.
        /// </summary>
        private int _language;
        /// <summary>
        /// Mirrors the last mode passed to ApplyTheme. It is only read inside ApplyTheme to choose
        /// the card brush.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The default of 0 means callers that pass no argument get the Arabic layout.
        /// InitializeComponent must run first, because the named text blocks, button and cards it
        /// creates are assigned right after.
        /// </summary>
        public TeamReportHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // The theme is taken from the application-wide flag at open time rather than passed in
            // by the caller.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close glyph and the OK button both just close the window and do nothing else.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps the five dynamic brush keys in this window's own resources, so elements bound to
        /// them repaint without reloading the markup.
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
            // Card backgrounds are also set directly, with the same colours as CardBackgroundBrush
            // in each mode. A local value takes precedence over a resource reference, so after
            // this the cards ignore that key.
            var c = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = c; card2.Background = c; card3.Background = c; card4.Background = c;
        }

        /// <summary>
        /// Builds a fresh brush from a hex string on every call. ColorConverter throws on a
        /// malformed string, and its object result is cast to Color before wrapping.
        /// </summary>
        private SolidColorBrush TB(string hex) => new(
            (Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Both branches must set the same nine elements, or switching language leaves stale
            // text. Bullets inside each body are separated by newline characters.
            if (_language == 0)
            {
                // Right-to-left flow mirrors the whole layout for Arabic. The English branch
                // resets it explicitly.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير الفريق";
                txtHelpSubtitle.Text = "دليل متابعة أداء فريقك";
                txtC1Title.Text = "نظرة عامة";
                txtC1Body.Text = "• اختر المدير أو قائد الفريق من القائمة\n• يعرض تلقائياً جميع الموظفين التابعين له\n• يكتشف الفريق عبر (manager_id أو reporting_to أو مدير القسم)\n• يعرض بطاقة ملف المدير مع إحصائيات شاملة للفريق";
                txtC2Title.Text = "التبويبات الثلاثة";
                txtC2Body.Text = "• 🎯 أهداف الفريق: جميع أهداف أعضاء الفريق بالتفصيل\n• 📝 المراجعات: جميع مراجعات الأداء للفريق\n• 📊 ملخص الأعضاء: جدول مقارنة سريع لكل عضو\n• كل تبويب يُطبع بشكل مستقل مع إحصائيات خاصة";
                txtC3Title.Text = "الطباعة";
                txtC3Body.Text = "• اضغط 🖨️ لطباعة التبويب النشط\n• يُطبع بالعرض (Landscape) مع 7 أعمدة\n• يتضمن اسم المدير والقسم وإحصائيات الفريق\n• الأهداف المتأخرة بلون أحمر والمكتملة بلون أخضر\n• المراجعات: المسودة بلون ذهبي والمعتمدة بلون أخضر";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• استخدم ملخص الأعضاء لمقارنة أداء الفريق بسرعة\n• التصنيف: متميز (≥80%) أو جيد (50-79%) أو ضعيف (<50%)\n• اطبع التقرير لمشاركته في اجتماعات الفريق\n• شريط التقدم يعكس متوسط إنجاز الفريق بالكامل\n• اضغط 🔄 لتحديث البيانات";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Team Report Help";
                txtHelpSubtitle.Text = "Guide to monitoring your team's performance";
                txtC1Title.Text = "Overview";
                txtC1Body.Text = "• Select the manager or team lead from the dropdown\n• Automatically displays all subordinate employees\n• Discovers team via manager_id, reporting_to, or dept manager\n• Shows manager profile card with comprehensive team stats";
                txtC2Title.Text = "Three Tabs";
                txtC2Body.Text = "• 🎯 Team Goals: All team members' goals in detail\n• 📝 Reviews: All performance reviews for the team\n• 📊 Member Summary: Quick comparison table per member\n• Each tab prints independently with its own statistics";
                txtC3Title.Text = "Printing";
                txtC3Body.Text = "• Click 🖨️ to print the active tab\n• Prints in Landscape mode with 7 columns\n• Includes manager name, department, and team stats\n• Overdue goals in red, completed in green\n• Draft reviews in gold, acknowledged in green";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Use Member Summary for quick team comparison\n• Rating: Star (≥80%), Good (50-79%), Low (<50%)\n• Print reports for weekly team meetings\n• Progress bar reflects entire team's average\n• Press 🔄 to refresh after entering new data";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Fills a help dialog about subsidiary companies with Arabic or English text and colors it for a
 * light or dark theme. The constructor stores the language code and the app-wide dark-mode flag,
 * then calls ApplyLanguage and ApplyTheme once. ApplyTheme is public, so the theme can be switched
 * again later, while the language stays fixed for the window's lifetime.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;

namespace Work_Hub.Windows
{
    public partial class SubsidiariesHelpWindow : Window
    {
        /// <summary>
        /// Language code: 0 selects Arabic and any other value selects English; it is read only by
        /// ApplyLanguage during construction.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last theme passed to ApplyTheme, seeded from App.IsDarkMode in the constructor.
        /// </summary>
        private bool _isDarkMode;

        public SubsidiariesHelpWindow(int language = 0)
        {
            // Must run first: ApplyLanguage and ApplyTheme write to named elements such as
            // txtHelpTitle and card1, which exist only after the XAML is loaded.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both the title-bar close button and the OK button just dismiss the window; no result is
        /// handed back to the caller.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Overwrites five brush entries in the window's own Resources with the palette for the
        /// chosen theme and records the flag; calling it twice with the same flag rebuilds
        /// identical brushes.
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
            // The two cards also get their background set directly, using the same value as
            // CardBackgroundBrush, so they follow the theme even if they do not read that resource
            // key.
            var cardBrush = _isDarkMode ? TB("#1E293B") : (SolidColorBrush)Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
        }

        /// <summary>
        /// Builds a new brush from a hex color string on every call, with ColorConverter doing the
        /// parsing.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the title, subtitle, both card titles and bodies, and the OK button text from fixed
        /// strings, and sets FlowDirection so that Arabic lays out right to left.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة الشركات الفرعية";
                txtHelpSubtitle.Text = "إدارة أكثر من شركة تحت نفس الاشتراك";

                txtC1Title.Text = "متى تحتاج هذه الشاشة؟";
                txtC1Body.Text  =
                    "• إن كانت لديك **شركة واحدة فقط** → تجاهل هذه الشاشة تماماً\n" +
                    "  (فيبقى subsidiary_id NULL — وكل شيء يعمل عادياً)\n\n" +
                    "• وإن كانت لديك **أكثر من شركة** تحت الاشتراك نفسه:\n" +
                    "  مثال: مجموعة شركات — شركة مقاولات + شركة تجارية + شركة خدمات\n" +
                    "  → أضف الشركات هنا\n" +
                    "  → وحين تضيف موظفاً اختر شركته\n" +
                    "  → وحين تعمل فلتراً في أي شاشة يظهر فلتر الشركة الفرعية\n\n" +
                    "• ⭐ الشركة الافتراضية: تتحدد تلقائياً حين تضيف موظفاً جديداً";

                txtC2Title.Text = "ملاحظات";
                txtC2Body.Text  =
                    "• يمكن أن تتكرر الأقسام في كل شركة (مثلاً: HR في الشركتين)\n" +
                    "• وإن لم تحدد شركة للموظف → بقي NULL (ولا مشكلة)\n" +
                    "• ولا يمكن حذف شركة عليها موظفون\n" +
                    "• والسجل التجاري والرقم الضريبي اختياريان\n" +
                    "• والكود يتولّد تلقائياً: SUB-0001, SUB-0002...";

                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                // Direction is set explicitly here as well, so both branches decide the layout
                // direction.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Subsidiaries Help";
                txtHelpSubtitle.Text = "Manage multiple companies under same subscription";

                txtC1Title.Text = "When do you need this?";
                txtC1Body.Text  =
                    "• If you have **only one company** → Ignore this screen\n" +
                    "  (subsidiary_id stays NULL — everything works normally)\n\n" +
                    "• If you have **multiple companies** under same subscription:\n" +
                    "  Example: Group — Construction Co + Trading Co + Services Co\n" +
                    "  → Add companies here\n" +
                    "  → When adding employee, select their company\n" +
                    "  → Filter by subsidiary appears in all screens\n\n" +
                    "• ⭐ Default company: auto-selected when adding new employee";

                txtC2Title.Text = "Notes";
                txtC2Body.Text  =
                    "• Departments can repeat across subsidiaries (e.g., HR in both)\n" +
                    "• If no subsidiary set for employee → NULL (not a problem)\n" +
                    "• Cannot delete subsidiary with employees\n" +
                    "• CR number and tax number are optional\n" +
                    "• Code auto-generated: SUB-0001, SUB-0002...";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

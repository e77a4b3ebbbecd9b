/*
 * Shows a fixed help page, in Arabic or English, about currency data, exchange rates and the
 * default currency. The constructor fills every text block and the OK button through
 * ApplyLanguage, then colors the window through ApplyTheme, starting from the mode in
 * App.IsDarkMode. The language is chosen once at construction, while ApplyTheme stays public so a
 * caller can recolor an open window. Both buttons only close the window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class CurrenciesHelpWindow : Window
    {
        /// <summary>
        /// Language selector: 0 gives Arabic right-to-left text, and any other value gives English.
        /// Only ApplyLanguage reads it.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// InitializeComponent must run first, because ApplyLanguage and ApplyTheme write to named
        /// elements such as txtHelpTitle and card1, and those exist only once the markup is loaded.
        /// </summary>
        public CurrenciesHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replacing the five Resources entries only reaches elements that resolve these keys
        /// dynamically, so the four cards also get their Background set directly below.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            } else {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Matches CardBackgroundBrush in both modes, but in dark mode it is a separate brush
            // instance made by another TB call.
            var cardBk = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBk; card2.Background = cardBk; card3.Background = cardBk;
            card4.Background = cardBk;
        }

        /// <summary>
        /// Parses a hex string into a new brush on every call. A six-digit code gets full opacity,
        /// so "#0F172A" becomes R 15, G 23, B 42.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // FlowDirection on the window mirrors its whole layout, so the Arabic branch flips to
            // right-to-left and every other value resets it to left-to-right.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة العملات";
                txtHelpSubtitle.Text = "دليل إعداد العملات وأسعار الصرف";
                txtC1Title.Text = "بيانات العملة";
                txtC1Body.Text = "• رمز العملة: الرمز الدولي (QAR, SAR, USD...)\n• الاسم بالعربي والإنجليزي\n• الرمز/العلامة: ر.ق، ر.س، $\n• عدد الكسور العشرية (عادة 2)";
                txtC2Title.Text = "سعر الصرف";
                txtC2Body.Text = "• سعر الصرف مقابل العملة الافتراضية\n• العملة الافتراضية سعرها دائماً 1.00\n• مثال: إذا QAR افتراضي، USD = 3.64\n• يُستخدم في تحويل الرواتب بين العملات";
                txtC3Title.Text = "العملة الافتراضية";
                txtC3Body.Text = "• عملة واحدة فقط يمكن أن تكون افتراضية\n• تظهر بنجمة ⭐ في القائمة\n• لا يمكن حذف العملة الافتراضية\n• جميع أسعار الصرف مرتبطة بها";
                txtC4Title.Text = "عملات دول الخليج";
                txtC4Body.Text = "• QAR - ريال قطري (ر.ق)\n• SAR - ريال سعودي (ر.س)\n• AED - درهم إماراتي (د.إ)\n• KWD - دينار كويتي (د.ك)\n• BHD - دينار بحريني (د.ب)\n• OMR - ريال عماني (ر.ع)";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Currencies Help";
                txtHelpSubtitle.Text = "Guide to currencies and exchange rates";
                txtC1Title.Text = "Currency Information";
                txtC1Body.Text = "• Currency Code: ISO code (QAR, SAR, USD...)\n• Arabic & English names\n• Symbol: ر.ق, ر.س, $\n• Decimal places (usually 2)";
                txtC2Title.Text = "Exchange Rate";
                txtC2Body.Text = "• Rate against the default currency\n• Default currency rate is always 1.00\n• Example: If QAR is default, USD = 3.64\n• Used for salary currency conversions";
                txtC3Title.Text = "Default Currency";
                txtC3Body.Text = "• Only one currency can be set as default\n• Shown with ⭐ in the list\n• Default currency cannot be deleted\n• All exchange rates are relative to it";
                txtC4Title.Text = "GCC Currencies";
                txtC4Body.Text = "• QAR - Qatari Riyal\n• SAR - Saudi Riyal\n• AED - UAE Dirham\n• KWD - Kuwaiti Dinar\n• BHD - Bahraini Dinar\n• OMR - Omani Rial";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

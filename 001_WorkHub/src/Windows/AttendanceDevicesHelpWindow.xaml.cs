/*
 * Shows a help window about setting up attendance devices, in Arabic or English and in a light or
 * dark palette. Construction loads the XAML, keeps the language code, takes the theme from
 * App.IsDarkMode, and applies language and then theme. Both steps write to named elements created
 * by InitializeComponent. Theme changes go through the window's resource dictionary plus a direct
 * background on five cards, and the two buttons only close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AttendanceDevicesHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic; any other number, such as 1, shows the English text.
        /// </summary>
        private int _language;
        /// <summary>
        /// Remembers the theme from the most recent ApplyTheme call, starting from App.IsDarkMode.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Without an argument the window opens in Arabic, because the parameter defaults to 0.
        /// </summary>
        public AttendanceDevicesHelpWindow(int language = 0)
        {
            // Has to come before the other calls because txtKey1, card5 and the other named parts
            // exist only after the XAML is loaded.
            InitializeComponent();
            _language  = language;
            // Read once at construction, so a later theme switch needs an explicit ApplyTheme
            // call.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// Both handlers close the window the same way, so whoever opened it cannot tell which one
        /// was pressed.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Being public, this can be called again while the window is open. It rewrites five
        /// resource keys and then the card backgrounds, overwriting the previous theme on each
        /// call.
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
                // The light branch reassigns every key too, so switching from dark back to light
                // leaves no dark brush behind in these five keys.
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]  = TB("#1E293B");
                Resources["TextForegroundBrush"]   = TB("#475569");
            }

            // The dark card colour repeats the hex used for CardBackgroundBrush above; the two
            // must be edited together, or the cards will differ from other elements that use that
            // key.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
            // This window has a fifth card, card5, which holds the examples and gets the same
            // background as the other four; a card left out of this list keeps whatever background
            // it already had.
            card5.Background = cardBg;
        }

        /// <summary>
        /// Turns a hex string into a new SolidColorBrush through ColorConverter; an invalid string
        /// throws from ConvertFromString.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only the constructor calls this, so all captions are set once, for the language
            // stored at that time.
            if (_language == 0) // Arabic
            {
                // Set on the window, the direction passes down to every child and mirrors the
                // whole layout.
                FlowDirection   = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة أجهزة الحضور";
                txtHelpSubtitle.Text = "كيفية إعداد وربط أجهزة البصمة";
                txtCard1Title.Text   = "إضافة جهاز جديد";
                txtCard1Body.Text    =
                    "• أدخل اسم الجهاز (مثال: بصمة الدور الأول)\n" +
                    "• اختر النوع: ZKTeco, Hikvision, Suprema, Dahua\n" +
                    "• أدخل الرقم التسلسلي من ملصق الجهاز\n" +
                    "• عنوان IP والمنفذ من إعدادات شبكة الجهاز";
                txtCard2Title.Text   = "الأجهزة المدعومة والمنافذ";
                txtCard2Body.Text    =
                    "• ZKTeco: المنفذ 4370 (UDP) - الأكثر انتشاراً - SDK مجاني\n" +
                    "• Hikvision: المنفذ 80/443 (HTTP/HTTPS) - يدعم REST API\n" +
                    "• Suprema: المنفذ 51211 - عبر BioStar API\n" +
                    "• Dahua: المنفذ 37777 - عبر SDK\n" +
                    "• أي جهاز يدعم بروتوكول Push/ADMS";
                txtCard3Title.Text   = "ربط الجهاز بالموقع";
                txtCard3Body.Text    =
                    "• حقل 'الموقع' = كود الموقع من شاشة 'مواقع العمل'\n" +
                    "• يمكن ربط أكثر من جهاز بنفس الموقع\n" +
                    "• 'آخر مزامنة' تتحدث تلقائياً عند سحب البيانات\n" +
                    "• تأكد أن الجهاز والسيرفر على نفس الشبكة";
                txtCard4Title.Text   = "اختصارات لوحة المفاتيح";
                // txtKey1 to txtKey3 receive only the action descriptions of the three shortcuts;
                // this method sets no key names.
                txtKey1.Text         = "حفظ والانتقال للحقل/السطر التالي";
                txtKey2.Text         = "حذف السطر المحدد";
                txtKey3.Text         = "تعديل الخلية المحددة";
                txtCard5Title.Text   = "أمثلة";
                // Each example line is part of one string joined with "\n", which gives one line
                // per sample device in a single text block.
                txtCard5Body.Text    =
                    "• ZK K40: نوع ZKTeco | IP: 192.168.1.201 | منفذ 4370 | موقع 1\n" +
                    "• ZK SpeedFace: نوع ZKTeco | IP: 192.168.1.202 | منفذ 4370 | موقع 1\n" +
                    "• Hikvision DS-K1T: نوع Hikvision | IP: 192.168.1.210 | منفذ 80 | موقع 2\n" +
                    "• Suprema BioStation: نوع Suprema | IP: 192.168.1.220 | منفذ 51211 | موقع 3";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                // Mirrors the Arabic branch element for element; a caption set in only one branch
                // would show its XAML text in the other language.
                FlowDirection   = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Attendance Devices Help";
                txtHelpSubtitle.Text = "How to set up and connect fingerprint devices";
                txtCard1Title.Text   = "Adding a New Device";
                txtCard1Body.Text    =
                    "• Enter device name (e.g. First Floor Scanner)\n" +
                    "• Select type: ZKTeco, Hikvision, Suprema, Dahua\n" +
                    "• Enter serial number from device label\n" +
                    "• IP address and port from device network settings";
                txtCard2Title.Text   = "Supported Devices & Ports";
                txtCard2Body.Text    =
                    "• ZKTeco: Port 4370 (UDP) - Most common - Free SDK\n" +
                    "• Hikvision: Port 80/443 (HTTP/HTTPS) - REST API support\n" +
                    "• Suprema: Port 51211 - Via BioStar API\n" +
                    "• Dahua: Port 37777 - Via SDK\n" +
                    "• Any device supporting Push/ADMS protocol";
                txtCard3Title.Text   = "Linking Device to Location";
                txtCard3Body.Text    =
                    "• 'Location' field = location code from 'Work Locations' screen\n" +
                    "• Multiple devices can be linked to same location\n" +
                    "• 'Last Sync' updates automatically when data is pulled\n" +
                    "• Ensure device and server are on same network";
                txtCard4Title.Text   = "Keyboard Shortcuts";
                txtKey1.Text         = "Save and move to next field/row";
                txtKey2.Text         = "Delete selected row";
                txtKey3.Text         = "Edit selected cell";
                txtCard5Title.Text   = "Examples";
                txtCard5Body.Text    =
                    "• ZK K40: Type ZKTeco | IP: 192.168.1.201 | Port 4370 | Location 1\n" +
                    "• ZK SpeedFace: Type ZKTeco | IP: 192.168.1.202 | Port 4370 | Location 1\n" +
                    "• Hikvision DS-K1T: Type Hikvision | IP: 192.168.1.210 | Port 80 | Location 2\n" +
                    "• Suprema BioStation: Type Suprema | IP: 192.168.1.220 | Port 51211 | Location 3";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

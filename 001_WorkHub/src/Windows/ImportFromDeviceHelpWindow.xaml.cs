/*
 * Shows a fixed help window for importing attendance records from attendance devices, in Arabic or
 * English and with light or dark colours. Construction builds the XAML elements, fills the title,
 * subtitle, four cards and the OK caption through ApplyLanguage, and then calls ApplyTheme with
 * the value of App.IsDarkMode. ApplyTheme is public, so the palette can be reapplied after the
 * window is shown without touching the text. Both buttons only close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    /// <summary>
    /// شاشة مساعدة لاستيراد بيانات الحضور من أجهزة الحضور
    /// بتشرح طريقة الشغل والأدوات المطلوبة
    /// </summary>
    public partial class ImportFromDeviceHelpWindow : Window
    {
        /// <summary>
        /// Chosen by the caller, with a default of 0. Only 0 produces the Arabic, right-to-left
        /// text, and any other number produces English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Mirrors the argument of the latest ApplyTheme call and is read there to choose the card
        /// background.
        /// </summary>
        private bool _isDarkMode;

        public ImportFromDeviceHelpWindow(int language = 0)
        {
            // The named elements used below, such as txtCard1Body and card4, come into existence
            // here, so this call has to precede ApplyLanguage and ApplyTheme.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            // Runs after the text is set, although the two steps touch different properties, so
            // swapping their order would show the same result.
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers do the same thing. Neither returns a dialog result, so a caller that uses
        /// ShowDialog gets no answer back.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Overwrites the five keyed brushes in this window's resource dictionary and then the card
        /// backgrounds. Calling it twice with the same value just rebuilds identical brushes.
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
                // The light palette uses the built-in white brush for the cards and parsed hex
                // brushes for everything else.
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            
            // تحديث خلفيات الكروت لتطابق البنج وايت/الداك
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // The four cards are named card1 to card4 and receive the same brush object as the
            // CardBackgroundBrush key.
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a hex colour such as "#F8FAFC" into a new brush each time. A string the converter
        /// rejects throws, stopping ApplyTheme partway through.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // For example, new ImportFromDeviceHelpWindow() uses the default 0 and shows Arabic,
            // while new ImportFromDeviceHelpWindow(1) shows English.
            if (_language == 0)
            {
                // Applied to the window, so child layout and text alignment flip for Arabic. The
                // English branch sets left-to-right again.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة الاستيراد من الجهاز";
                txtHelpSubtitle.Text = "كيفية سحب بيانات الحضور من أجهزة البصمة";

                txtCard1Title.Text = "خطوات الاستيراد";
                // The step numbers are part of the text itself, so the on-screen order is simply
                // the order of these concatenated pieces, each ending in "\n" except the last.
                txtCard1Body.Text =
                    "1️⃣ اختر جهاز الحضور من القائمة\n" +
                    "2️⃣ حدد نطاق التاريخ المطلوب\n" +
                    "3️⃣ اضغط 'سحب البيانات' للاتصال بالجهاز\n" +
                    "4️⃣ راجع البيانات في جدول المعاينة\n" +
                    "5️⃣ حدد السجلات المطلوب استيرادها\n" +
                    "6️⃣ اضغط 'استيراد المحدد' لحفظها في قاعدة البيانات";

                txtCard2Title.Text = "حالات السجلات";
                // Three status lines, each naming a colour and an icon. These strings are display
                // text only and do not drive any colour in this window.
                txtCard2Body.Text =
                    "• 🆕 جديد (أخضر): سجل جديد غير موجود في قاعدة البيانات\n" +
                    "• 🔄 تحديث (أصفر): سجل موجود ولكن بأوقات مختلفة - سيتم تحديثه\n" +
                    "• ❌ مكرر (أحمر): سجل موجود بنفس البيانات تماماً - لن يُستورد";

                txtCard3Title.Text = "الأجهزة المدعومة";
                txtCard3Body.Text =
                    "• ZKTeco: بصمة إصبع ووجه (منفذ 4370 افتراضي)\n" +
                    "• Hikvision: أجهزة التحكم بالدخول وكاميرات الوجه\n" +
                    "• Suprema: أجهزة بصمة متقدمة\n" +
                    "• PUSH/ADMS: أجهزة ترسل البيانات تلقائياً للسيرفر\n" +
                    "• تأكد من إضافة الجهاز في شاشة 'أجهزة الحضور' أولاً";

                txtCard4Title.Text = "ملاحظات مهمة";
                txtCard4Body.Text =
                    "• تأكد أن الجهاز متصل بالشبكة وقابل للوصول\n" +
                    "• أول بصمة في اليوم = حضور، آخر بصمة = انصراف\n" +
                    "• يتم مطابقة كود الموظف في الجهاز مع كوده في النظام\n" +
                    "• إذا فشل الاتصال المباشر يتم القراءة من قاعدة البيانات\n" +
                    "• السجلات المكررة لا تُستورد تلقائياً لمنع التكرار";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Writes the same named elements as the Arabic branch, so the window is fully
                // filled whichever language is selected.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Import from Device Help";
                txtHelpSubtitle.Text = "How to fetch attendance data from biometric devices";

                txtCard1Title.Text = "Import Steps";
                txtCard1Body.Text =
                    "1️⃣ Select the attendance device from the list\n" +
                    "2️⃣ Set the date range\n" +
                    "3️⃣ Press 'Fetch Data' to connect to device\n" +
                    "4️⃣ Review data in the preview grid\n" +
                    "5️⃣ Select records to import\n" +
                    "6️⃣ Press 'Import Selected' to save to database";

                txtCard2Title.Text = "Record Statuses";
                txtCard2Body.Text =
                    "• 🆕 New (green): Record not found in database\n" +
                    "• 🔄 Update (yellow): Record exists but with different times - will be updated\n" +
                    "• ❌ Duplicate (red): Record exists with same data - won't be imported";

                txtCard3Title.Text = "Supported Devices";
                txtCard3Body.Text =
                    "• ZKTeco: Fingerprint & face (default port 4370)\n" +
                    "• Hikvision: Access control & face cameras\n" +
                    "• Suprema: Advanced biometric devices\n" +
                    "• PUSH/ADMS: Devices that auto-push data to server\n" +
                    "• Make sure to add the device in 'Attendance Devices' screen first";

                txtCard4Title.Text = "Important Notes";
                txtCard4Body.Text =
                    "• Ensure device is connected to the network and accessible\n" +
                    "• First punch of the day = Check-in, last punch = Check-out\n" +
                    "• Employee code on device is matched with system code\n" +
                    "• If direct connection fails, data is read from database\n" +
                    "• Duplicate records are not imported to prevent duplication";

                // Localized so the footer button matches the rest of the English text.
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

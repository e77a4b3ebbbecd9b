/*
 * Shows a read-only help window in Arabic or English that explains how work locations, their
 * coordinates and the attendance geofence radius are set up. The constructor creates the markup,
 * fills the named text blocks from one of two fixed string sets, then applies colours from
 * App.IsDarkMode. This window has five cards, all of which ApplyTheme recolours along with the
 * keyed brushes in the window's resources. ApplyTheme can run again later to switch an open
 * window's theme. Both buttons close the window without setting a result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class WorkLocationsHelpWindow : Window
    {
        /// <summary>
        /// Language code; 0 selects Arabic and right-to-left layout. Any other value, such as 1,
        /// selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Theme currently shown. It is initialised from App.IsDarkMode and replaced on every
        /// ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The elements that ApplyLanguage and ApplyTheme fill are created by InitializeComponent,
        /// so it must come first.
        /// </summary>
        public WorkLocationsHelpWindow(int language = 0)
        { InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode; ApplyLanguage(); ApplyTheme(_isDarkMode); }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the five themed brushes in this window's Resources dictionary. Markup bound to
        /// these keys as dynamic resources repaints immediately.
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
            // All five cards get the card colour as a local value, matching CardBackgroundBrush in
            // both themes. A card added to the markup needs its own assignment here to follow the
            // theme.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg; card4.Background = cardBg; card5.Background = cardBg;
        }

        /// <summary>
        /// Parses a hex colour into a new brush on every call. ColorConverter throws for any string
        /// it cannot read.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string h) => new((System.Windows.Media.Color)ColorConverter.ConvertFromString(h));

        private void ApplyLanguage()
        {
            // Only 0 picks the Arabic text; every other code takes the English branch.
            if (_language == 0)
            {
                // FlowDirection inherits down the element tree, so this one assignment mirrors the
                // whole window for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة مواقع العمل";
                txtHelpSubtitle.Text = "كيفية إعداد مواقع العمل والنطاق الجغرافي";
                txtCard1Title.Text = "إدخال بيانات الموقع";
                txtCard1Body.Text = "• أدخل اسم الموقع بالعربي والإنجليزي\n• أدخل العنوان الكامل للموقع\n• حدد الإحداثيات (خط العرض وخط الطول) من خرائط جوجل\n• يتم الحفظ تلقائياً عند الضغط على Enter";
                txtCard2Title.Text = "النطاق الجغرافي (Geofence)";
                // Explanatory text only; this window does no distance check and stores no radius.
                txtCard2Body.Text = "• النطاق بالمتر: المسافة المسموحة لتسجيل الحضور من الموبايل\n• والافتراضي 200 متر - ويمكن تعديله حسب حجم الموقع\n• مبنى صغير: 100-200 متر | مصنع: 300-500 متر | موقع كبير: 500-1000 متر\n• ويجب أن يكون الموظف داخل النطاق ليتمكن من تسجيل الحضور";
                txtCard3Title.Text = "كيف تحصل على الإحداثيات";
                // The steps describe coordinates as two comma-separated numbers, with latitude
                // first and longitude second, matching the order used in the examples card.
                txtCard3Body.Text = "1. افتح Google Maps على الكمبيوتر أو الموبايل\n2. انقر بالزر الأيمن على الموقع المطلوب\n3. انسخ الإحداثيات التي تظهر (مثال: 25.2854473, 51.5310398)\n4. الرقم الأول = خط العرض (Latitude)\n5. الرقم الثاني = خط الطول (Longitude)";
                txtCard4Title.Text = "اختصارات لوحة المفاتيح";
                txtKey1.Text = "حفظ والانتقال للحقل/السطر التالي";
                txtKey2.Text = "حذف السطر المحدد";
                txtKey3.Text = "تعديل الخلية المحددة";
                txtCard5Title.Text = "أمثلة";
                txtCard5Body.Text = "• المقر الرئيسي: 25.2854473, 51.5310398 | نطاق 200م\n• فرع الوكرة: 25.1717300, 51.6073000 | نطاق 150م\n• المصنع: 25.3200000, 51.4400000 | نطاق 500م\n• موقع خارجي: 25.4100000, 51.4900000 | نطاق 1000م";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Set explicitly so the English text always renders left-to-right.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Work Locations Help";
                txtHelpSubtitle.Text = "How to set up work locations and geofence";
                txtCard1Title.Text = "Adding Location Data";
                txtCard1Body.Text = "• Enter location name in Arabic and English\n• Enter full address of the location\n• Set coordinates (latitude/longitude) from Google Maps\n• Auto-saves when pressing Enter";
                txtCard2Title.Text = "Geofence Radius";
                txtCard2Body.Text = "• Radius in meters: allowed distance for mobile attendance check-in\n• Default 200m - adjust based on location size\n• Small building: 100-200m | Factory: 300-500m | Large site: 500-1000m\n• Employee must be within range to register attendance";
                txtCard3Title.Text = "How to Get Coordinates";
                txtCard3Body.Text = "1. Open Google Maps on computer or phone\n2. Right-click on the desired location\n3. Copy the coordinates shown (e.g. 25.2854473, 51.5310398)\n4. First number = Latitude\n5. Second number = Longitude";
                txtCard4Title.Text = "Keyboard Shortcuts";
                txtKey1.Text = "Save and move to next field/row";
                txtKey2.Text = "Delete selected row";
                txtKey3.Text = "Edit selected cell";
                txtCard5Title.Text = "Examples";
                txtCard5Body.Text = "• HQ Office: 25.2854473, 51.5310398 | Radius 200m\n• Al Wakra Branch: 25.1717300, 51.6073000 | Radius 150m\n• Factory: 25.3200000, 51.4400000 | Radius 500m\n• External Site: 25.4100000, 51.4900000 | Radius 1000m";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a read-only help window in Arabic or English that explains how public holidays are
 * entered, repeated and scoped. The constructor builds the markup, fills each named text block
 * from one of two fixed string sets, then picks colours from the app-wide dark-mode flag.
 * ApplyTheme can be called again on an open window to switch colours. It rewrites the window's own
 * brush resources and sets the four card backgrounds directly. Both buttons only close the window
 * and set no result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub;

namespace Work_Hub.Windows
{
    public partial class PublicHolidaysHelpWindow : Window
    {
        /// <summary>
        /// Language code from the caller. 0 selects Arabic with right-to-left layout, and every
        /// other value, for example 1 or 5, selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Theme last applied. It starts from App.IsDarkMode and is overwritten by each ApplyTheme
        /// call.
        /// </summary>
        private bool _isDarkMode;

        public PublicHolidaysHelpWindow(int language = 0)
        {
            // Must run before the next steps, because it creates the card and text elements that
            // ApplyLanguage and ApplyTheme write to.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps the five keyed brushes in this window's Resources dictionary. Markup that looks
        /// these keys up as dynamic resources repaints at once.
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
            // The cards also get the card colour directly, the same value CardBackgroundBrush
            // holds in each theme. A local value set here outranks any style or resource reference
            // the markup gives them.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg; card4.Background = cardBg;
        }

        /// <summary>
        /// Builds a new brush from a hex colour string on each call. ColorConverter throws for text
        /// it cannot parse, so every literal passed in must stay a valid colour string.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string h) =>
            new((System.Windows.Media.Color)ColorConverter.ConvertFromString(h));

        private void ApplyLanguage()
        {
            // Only 0 means Arabic; any other code falls through to the English branch below.
            if (_language == 0)
            {
                // FlowDirection is inherited by child elements, so setting it on the window
                // mirrors the whole layout for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة العطل الرسمية";
                txtHelpSubtitle.Text = "كيفية إدارة العطل والإجازات الرسمية";
                txtCard1Title.Text = "إدخال العطل الرسمية";
                txtCard1Body.Text = "• أدخل اسم العطلة بالعربي والإنجليزي\n• حدد تاريخ البداية والنهاية بصيغة yyyy-MM-dd\n• عدد الأيام يُحسب تلقائياً أو أدخله يدوياً\n• حدد السنة التي تنتمي لها العطلة";
                txtCard2Title.Text = "العطلة المتكررة والنطاق";
                txtCard2Body.Text = "• سنوي ♻\uFE0F: فعّله إذا كانت العطلة تتكرر كل سنة (مثل اليوم الوطني)\n• الكل ✓: فعّله إذا كانت العطلة تنطبق على جميع الموظفين\n• إذا أُلغي 'الكل' يمكن تخصيص العطلة لأقسام معينة";
                txtCard3Title.Text = "اختصارات لوحة المفاتيح";
                txtKey1.Text = "حفظ والانتقال للحقل/السطر التالي";
                txtKey2.Text = "حذف السطر المحدد";
                txtKey3.Text = "تعديل الخلية المحددة";
                txtCard4Title.Text = "أمثلة على العطل";
                // Each example's day count includes both the start and the end date, so a range
                // from the 16th to the 19th shows 4 days.
                txtCard4Body.Text = "• اليوم الوطني: 2026-12-18 إلى 2026-12-18 | يوم واحد | سنوي ♻\uFE0F | الكل ✓\n• عيد الأضحى: 2026-06-16 إلى 2026-06-19 | 4 أيام | سنوي ♻\uFE0F | الكل ✓\n• عيد الفطر: 2026-03-30 إلى 2026-04-02 | 4 أيام | سنوي ♻\uFE0F | الكل ✓\n• يوم الرياضة: 2026-02-10 إلى 2026-02-10 | يوم واحد | سنوي ♻\uFE0F | الكل ✓";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Reset explicitly so the English branch always ends left-to-right, whatever the
                // markup default is.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Public Holidays Help";
                txtHelpSubtitle.Text = "How to manage public holidays and official vacations";
                txtCard1Title.Text = "Adding Public Holidays";
                txtCard1Body.Text = "• Enter holiday name in Arabic and English\n• Set start and end date in yyyy-MM-dd format\n• Total days is auto-calculated or enter manually\n• Set the year the holiday belongs to";
                txtCard2Title.Text = "Recurring & Scope";
                txtCard2Body.Text = "• Recurring ♻\uFE0F: Enable for annual holidays (e.g. National Day)\n• All ✓: Enable if holiday applies to all employees\n• If 'All' is unchecked, holiday can be assigned to specific departments";
                txtCard3Title.Text = "Keyboard Shortcuts";
                txtKey1.Text = "Save and move to next field/row";
                txtKey2.Text = "Delete selected row";
                txtKey3.Text = "Edit selected cell";
                txtCard4Title.Text = "Holiday Examples";
                txtCard4Body.Text = "• National Day: 2026-12-18 to 2026-12-18 | 1 day | Recurring ♻\uFE0F | All ✓\n• Eid Al-Adha: 2026-06-16 to 2026-06-19 | 4 days | Recurring ♻\uFE0F | All ✓\n• Eid Al-Fitr: 2026-03-30 to 2026-04-02 | 4 days | Recurring ♻\uFE0F | All ✓\n• Sports Day: 2026-02-10 to 2026-02-10 | 1 day | Recurring ♻\uFE0F | All ✓";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

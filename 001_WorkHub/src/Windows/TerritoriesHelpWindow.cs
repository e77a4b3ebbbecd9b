/*
 * Shows a small three-card help dialog about territories. Every caption is filled from code in
 * Arabic or English, and the window is coloured for a light or dark theme. The constructor builds
 * the XAML tree, stores the language code, reads the app-wide dark-mode flag, then fills the text
 * before applying the palette. ApplyTheme is public, so the theme can be applied again on an open
 * window; the language is fixed once the window is built. Both buttons only close the window.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    // شرح سريع لإدارة المناطق الجغرافية
    public partial class TerritoriesHelpWindow : Window
    {
        /// <summary>
        /// Language code: 0 selects Arabic, and any other value selects English, because
        /// ApplyLanguage tests only for 0.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public TerritoriesHelpWindow(int language = 0)
        {
            // Must run first, because it creates the named elements such as txtHelpTitle and
            // card1. Touching them before this call throws a NullReferenceException.
            InitializeComponent();
            _language = language;
            // A copy of the application flag taken at construction. If the flag changes later,
            // this window follows only when ApplyTheme is called again.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers just close the window and set no DialogResult, so the caller cannot tell
        /// which button was pressed.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brush entries in this window's own resource dictionary, then sets the
        /// three cards' backgrounds directly to the same card colour. That way the cards match the
        /// theme however their XAML sets Background.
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
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            var cb = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cb; card2.Background = cb; card3.Background = cb;
        }

        /// <summary>
        /// Turns a "#RRGGBB" string into a new brush on every call. ColorConverter throws a
        /// FormatException on text it cannot parse, and the cast unboxes the Color object it
        /// returns.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Arabic flips the whole layout to RightToLeft. The else branch resets it to
            // LeftToRight, so the window always ends with an explicit direction.
            if (_language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة المناطق";
                txtHelpSubtitle.Text = "شرح إدارة المناطق الجغرافية";
                txtC1Title.Text = "ما هي المناطق؟";
                txtC1Body.Text = "• المناطق تُستخدم لتوزيع المندوبين والعملاء جغرافياً\n• كل منطقة لها كود تلقائي (TER-0001) واسم عربي/إنجليزي\n• يمكن تحديد المدينة لكل منطقة\n• عدد المندوبين والعملاء يُحسب تلقائياً";
                txtC2Title.Text = "المناطق الفرعية";
                txtC2Body.Text = "• يمكن إنشاء مناطق فرعية عبر اختيار 'المنطقة الرئيسية'\n• مثال: الدوحة ← الوكرة، الخور، الريان\n• هذا يساعد في تنظيم التوزيع الجغرافي بشكل هرمي";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• لا يمكن حذف منطقة مرتبطة بمندوبين أو عملاء\n• استخدم 'غير نشط' لإيقاف منطقة بدون حذفها\n• الكود يُنشأ تلقائياً عند الحفظ\n• اضغط على صف في الجدول لتعديله";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Territories Help";
                txtHelpSubtitle.Text = "Managing geographic territories";
                txtC1Title.Text = "What are Territories?";
                txtC1Body.Text = "• Territories distribute reps and clients geographically\n• Each territory has an auto-code (TER-0001) and bilingual name\n• City can be specified for each territory\n• Rep and client counts are calculated automatically";
                txtC2Title.Text = "Sub-Territories";
                txtC2Body.Text = "• Create sub-territories by selecting a 'Parent Territory'\n• Example: Doha ← Al Wakra, Al Khor, Al Rayyan\n• Helps organize geographic distribution hierarchically";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Cannot delete territories linked to reps or clients\n• Use 'Inactive' to disable without deleting\n• Code is auto-generated on save\n• Click a row in the grid to edit it";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

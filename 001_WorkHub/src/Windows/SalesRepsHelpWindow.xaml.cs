/*
 * Shows a fixed help dialog about assigning and managing sales reps, in Arabic or English and in a
 * dark or light palette. The constructor builds the XAML elements, stores the language code and
 * copies the app-wide dark-mode flag. It then fills every text element through ApplyLanguage and
 * paints the window through ApplyTheme. ApplyTheme is public, so a caller can repaint an open
 * window, and both buttons just close it.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class SalesRepsHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic; every other value, including an out-of-range one such as 7, falls
        /// through to English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public SalesRepsHelpWindow(int language = 0)
        {
            // Must run before the two Apply calls, because it creates the named elements they
            // write to.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brush entries in the window's own resource dictionary, so elements that
        /// look these keys up dynamically repaint. The three cards then get their Background
        /// assigned directly.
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
            // The field was just set from the parameter, so this is #1E293B in dark mode and white
            // otherwise, the same colour stored under CardBackgroundBrush.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" literal with ColorConverter and returns a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // Right-to-left mirrors the layout and text alignment of every child that inherits
                // FlowDirection, not just the text.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة المندوبين";
                txtHelpSubtitle.Text = "شرح تعيين وإدارة المندوبين";
                txtC1Title.Text = "كيف يتم تعيين المندوب؟";
                // Each card body is one string whose bullets are separated by embedded newlines.
                txtC1Body.Text  = "• المندوب يُختار من قائمة الموظفين الحاليين — لا يتم إنشاء كود جديد\n• الموظف الواحد لا يمكن تعيينه كمندوب مرتين\n• يرتبط المندوب بموظف عبر emp_code\n• بيانات الموظف (الاسم، القسم) تظهر تلقائياً من جدول الموظفين";
                txtC2Title.Text = "أنواع المندوبين";
                txtC2Body.Text  = "• 🚗 ميداني: يزور العملاء شخصياً (يتطلب GPS)\n• 📞 هاتفي: يتواصل مع العملاء عبر الهاتف\n• 🔄 مختلط: يجمع بين الميداني والهاتفي\n• المنطقة: تحدد النطاق الجغرافي للمندوب\n• رقم السيارة ورخصة القيادة: للمندوبين الميدانيين";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text  = "• لا يمكن حذف مندوب مرتبط بعملاء أو زيارات\n• استخدم 'غير نشط' لإيقاف مندوب مؤقتاً\n• عدد العملاء والزيارات يُحسب تلقائياً\n• الهاتف يمكن أن يختلف عن هاتف الموظف (هاتف العمل)";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Sales Reps Help";
                txtHelpSubtitle.Text = "Assigning and managing sales reps";
                txtC1Title.Text = "How are Reps Assigned?";
                txtC1Body.Text  = "• Reps are selected from existing employees — no new code created\n• An employee can only be assigned as rep once\n• Rep is linked to employee via emp_code\n• Employee data (name, dept) appears automatically";
                txtC2Title.Text = "Rep Types";
                txtC2Body.Text  = "• 🚗 Field: Visits clients in person (requires GPS)\n• 📞 Telesales: Contacts clients by phone\n• 🔄 Hybrid: Combines field and telesales\n• Territory: Defines the rep's geographic scope\n• Car plate and license: For field reps";
                txtC3Title.Text = "Tips";
                txtC3Body.Text  = "• Cannot delete reps linked to clients or visits\n• Use 'Inactive' to temporarily disable a rep\n• Client and visit counts are calculated automatically\n• Phone can differ from employee's phone (work phone)";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help dialog, in Arabic or English, explaining how tax brackets are set up and how
 * rate, fixed amount and tax year combine. The constructor loads the XAML and copies the dark-mode
 * flag from App.IsDarkMode. It writes all texts through ApplyLanguage and then colours the window
 * through ApplyTheme. The four cards painted in ApplyTheme match the four title and body pairs
 * filled in each language branch. Adding a card means touching both methods.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TaxTablesHelpWindow : Window
    {
        /// <summary>
        /// Assigned only by the constructor. The value 0 selects Arabic and every other value
        /// selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Always holds the argument of the most recent ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public TaxTablesHelpWindow(int language = 0)
        {
            // This has to come first, since card1 to card4 and the text blocks are created by the
            // XAML load.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close button and the OK button do the same thing: close the window and leave
        /// DialogResult unset.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Public, so the window can be recoloured while open. It swaps five keyed brushes in the
        /// window's own resources between a dark and a light palette, then paints the four cards.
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
            // The cards receive the same brush choice as CardBackgroundBrush, set as a local value
            // that outranks any resource lookup. The two assignments must agree.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Converts a "#RRGGBB" string into a new brush on each call. ColorConverter throws on a
        /// string it cannot parse.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only 0 reaches the Arabic branch, so for example 2 still shows English.
            if (_language == 0) // Arabic
            {
                // The window is mirrored for Arabic, and the English branch sets left-to-right
                // explicitly.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة جداول الضرائب";
                txtHelpSubtitle.Text = "دليل إعداد شرائح وجداول الضرائب";
                txtC1Title.Text = "الشرائح الضريبية";
                txtC1Body.Text =
                "• كل شريحة تحدد نطاق دخل معين (من مبلغ - إلى مبلغ)\n" +
                "• الكود يتولد تلقائياً عند الإضافة\n" +
                "• الاسم بالعربي والإنجليزي لتعريف الشريحة\n" +
                "• يمكن تفعيل أو تعطيل أي شريحة";
                txtC2Title.Text = "النسبة والمبلغ الثابت";
                txtC2Body.Text =
                "• نسبة الضريبة %: النسبة المطبقة على الدخل في هذه الشريحة\n" +
                "• المبلغ الثابت: ضريبة ثابتة تُضاف بجانب النسبة\n" +
                "• مثال: من 0 إلى 10,000 = 0% (معفى)\n" +
                "• مثال: من 10,001 إلى 50,000 = 10%";
                txtC3Title.Text = "طريقة الحساب";
                // The formula and examples are fixed text shown to the user. No tax is calculated
                // in this window.
                txtC3Body.Text =
                "• الضريبة = (الدخل في الشريحة × النسبة%) + المبلغ الثابت\n" +
                "• الشرائح تُطبق تصاعدياً حسب الدخل\n" +
                "• السنة الضريبية تحدد سنة تطبيق الجدول\n" +
                "• يمكن إنشاء جداول مختلفة لكل سنة";
                txtC4Title.Text = "ملاحظات دول الخليج";
                txtC4Body.Text =
                "• قطر والإمارات والكويت والبحرين: لا ضريبة دخل على الأفراد\n" +
                "• السعودية: ضريبة دخل على غير السعوديين 20%\n" +
                "• عُمان: لا ضريبة دخل حالياً\n" +
                "• يمكن إضافة ضريبة القيمة المضافة (VAT) كشريحة منفصلة\n" +
                "• الجدول مرن ويناسب أي نظام ضريبي";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Tax Tables Help";
                txtHelpSubtitle.Text = "Guide to setting up tax brackets and tables";
                txtC1Title.Text = "Tax Brackets";
                txtC1Body.Text =
                "• Each bracket defines an income range (From Amount - To Amount)\n" +
                "• Code is auto-generated when adding a new bracket\n" +
                "• Arabic & English names to identify the bracket\n" +
                "• Brackets can be activated or deactivated";
                txtC2Title.Text = "Rate & Fixed Amount";
                txtC2Body.Text =
                "• Tax Rate %: Percentage applied to income in this bracket\n" +
                "• Fixed Amount: A fixed tax added alongside the percentage\n" +
                "• Example: 0 to 10,000 = 0% (exempt)\n" +
                "• Example: 10,001 to 50,000 = 10%";
                txtC3Title.Text = "Calculation Method";
                txtC3Body.Text =
                "• Tax = (Income in bracket × Rate%) + Fixed Amount\n" +
                "• Brackets are applied progressively based on income\n" +
                "• Tax Year determines when the table applies\n" +
                "• Different tables can be created per year";
                txtC4Title.Text = "GCC Notes";
                // These notes are typed text in both branches, so the Arabic and English versions
                // have to be edited together.
                txtC4Body.Text =
                "• Qatar, UAE, Kuwait, Bahrain: No personal income tax\n" +
                "• Saudi Arabia: 20% income tax on non-Saudis\n" +
                "• Oman: No income tax currently\n" +
                "• VAT can be added as a separate bracket\n" +
                "• The table is flexible for any tax system";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

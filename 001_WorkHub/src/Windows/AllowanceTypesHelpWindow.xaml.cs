/*
 * Shows help on setting up allowance types in four text cards, written in Arabic or English
 * according to a language code and coloured for dark or light mode. The constructor applies the
 * text and then the colours. ApplyTheme is public for later recolouring and paints all four cards.
 * The amounts and percentages in the text are fixed strings, not values read from data.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Work_Hub.Windows
{
    public partial class AllowanceTypesHelpWindow : Window
    {
        /// <summary>
        /// Any value other than 0 selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Every ApplyTheme call updates it, and the card colour below is chosen from it.
        /// </summary>
        private bool _isDarkMode;

        public AllowanceTypesHelpWindow(int language = 0)
        {
            // Builds txtC1Title through txtC4Body and card1 through card4, all of which the
            // constructor writes to afterwards.
            InitializeComponent();
            _language = language;
            // The window follows App.IsDarkMode at creation time only; a later change needs an
            // explicit ApplyTheme call.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers close the window without setting DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Each card needs its own Background line at the end, or it keeps its old colour when the
        /// theme changes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Replacing a dictionary entry repaints only elements that look the key up
                // dynamically; a statically resolved use keeps the earlier brush.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // The light card uses the shared Brushes.White instance, while the other entries
                // get a fresh brush from TB.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Equals the CardBackgroundBrush chosen above; as a local value, it replaces whatever
            // Background the four cards had.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb;
            card3.Background = cb; card4.Background = cb;
        }
        /// <summary>
        /// Hex text goes through ColorConverter into a new SolidColorBrush on each call; text it
        /// cannot read throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Besides setting the strings, this flips FlowDirection so that Arabic reads right to
            // left.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أنواع البدلات";
                txtHelpSubtitle.Text = "دليل إعداد أنواع البدلات والعلاوات";
                txtC1Title.Text = "البيانات الأساسية";
                txtC1Body.Text =
                    "• الاسم بالعربي والإنجليزي: تعريف البدل بلغتين\n" +
                    "• الكود يتولد تلقائياً عند الإضافة\n" +
                    "• يمكن تفعيل أو تعطيل أي نوع بدل\n" +
                    "• البدلات المعطلة لا تظهر في شاشة الرواتب";
                txtC2Title.Text = "طرق الحساب";
                // In the percentage example, 25% of a basic salary of 4000 would be 4000×25/100 =
                // 1000; the window only displays the text.
                txtC2Body.Text =
                    "• مبلغ ثابت: مبلغ محدد يُضاف للراتب (مثال: 500 ريال بدل نقل)\n" +
                    "• نسبة من الأساسي: نسبة مئوية من الراتب الأساسي (مثال: 25% بدل سكن)\n" +
                    "• القيمة الافتراضية: المبلغ أو النسبة المبدئية\n" +
                    "• الحد الأقصى: أعلى قيمة مسموحة للبدل";
                txtC3Title.Text = "الضرائب والحدود";
                txtC3Body.Text =
                    "• خاضع للضريبة: يحدد إذا كان البدل يدخل في حساب الضريبة\n" +
                    "• البدلات غير الخاضعة معفاة من الضريبة\n" +
                    "• الحد الأقصى يمنع تجاوز مبلغ معين\n" +
                    "• هذه الإعدادات تؤثر على حساب صافي الراتب";
                txtC4Title.Text = "أمثلة شائعة";
                // The Arabic and English example lists carry the same five entries in the same
                // order.
                txtC4Body.Text =
                    "• بدل السكن: نسبة 25% من الأساسي (غير خاضع للضريبة)\n" +
                    "• بدل النقل: مبلغ ثابت 500 ريال (غير خاضع للضريبة)\n" +
                    "• بدل الهاتف: مبلغ ثابت 200 ريال (خاضع للضريبة)\n" +
                    "• بدل الطعام: مبلغ ثابت 300 ريال\n" +
                    "• علاوة إشرافية: نسبة 10% من الأساسي";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Allowance Types Help";
                txtHelpSubtitle.Text = "Guide to setting up allowance and benefit types";
                txtC1Title.Text = "Basic Information";
                txtC1Body.Text =
                    "• Arabic & English names: Define the allowance in both languages\n" +
                    "• Code is auto-generated when adding a new type\n" +
                    "• Allowance types can be activated or deactivated\n" +
                    "• Disabled types won't appear in payroll screens";
                txtC2Title.Text = "Calculation Methods";
                txtC2Body.Text =
                    "• Fixed Amount: A set amount added to salary (e.g., 500 SAR transport)\n" +
                    "• % of Basic: Percentage of basic salary (e.g., 25% housing)\n" +
                    "• Default Value: The initial amount or percentage\n" +
                    "• Maximum Value: Upper limit for the allowance";
                txtC3Title.Text = "Tax & Limits";
                txtC3Body.Text =
                    "• Taxable: Determines if the allowance is included in tax calculation\n" +
                    "• Non-taxable allowances are tax-exempt\n" +
                    "• Maximum value prevents exceeding a set amount\n" +
                    "• These settings affect net salary calculation";
                txtC4Title.Text = "Common Examples";
                txtC4Body.Text =
                    "• Housing: 25% of basic (non-taxable)\n" +
                    "• Transport: Fixed 500 SAR (non-taxable)\n" +
                    "• Phone: Fixed 200 SAR (taxable)\n" +
                    "• Food: Fixed 300 SAR\n" +
                    "• Supervisory: 10% of basic";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

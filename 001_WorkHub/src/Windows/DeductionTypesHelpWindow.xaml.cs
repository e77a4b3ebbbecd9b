/*
 * Shows a fixed two-language help page about deduction types: their names and code, calculation
 * methods, mandatory and pre-tax flags, and common examples. The constructor stores the language,
 * copies the starting color mode from App.IsDarkMode, writes all texts through ApplyLanguage, and
 * only then colors the window through ApplyTheme. ApplyTheme is public and records the mode it was
 * given, so the colors can be switched again after the window opens. The close and OK buttons do
 * the same thing and simply close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class DeductionTypesHelpWindow : Window
    {
        /// <summary>
        /// Only 0 selects Arabic. Any other number, including negative ones, falls through to
        /// English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the last mode passed to ApplyTheme. It starts as the application-wide setting, but
        /// after a later ApplyTheme call it can differ from that setting.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The texts and colors are written only after InitializeComponent has created
        /// txtHelpTitle, btnOK and card1 to card4. Calling either method earlier would find those
        /// fields still null.
        /// </summary>
        public DeductionTypesHelpWindow(int language = 0)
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
        /// Dark and light modes write the same five keys, so switching back and forth never leaves
        /// a brush from the other mode in place.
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
            // The cards get their Background set directly, in addition to the resource entry, so
            // they follow the mode whatever way the markup binds them. In dark mode this is a new
            // brush with the same color as CardBackgroundBrush.
            var cardBk = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBk; card2.Background = cardBk; card3.Background = cardBk;
            card4.Background = cardBk;
        }

        /// <summary>
        /// Turns a "#RRGGBB" string into a freshly allocated SolidColorBrush. For example,
        /// "#1E293B" gives R 30, G 41, B 59 at full opacity.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Each branch sets the window's FlowDirection together with the texts, so Arabic lays
            // out right-to-left and English left-to-right.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أنواع الخصومات";
                txtHelpSubtitle.Text = "دليل إعداد أنواع الخصومات والاستقطاعات";
                txtC1Title.Text = "البيانات الأساسية";
                // Each \n inside a body string starts a new bullet line in the text block.
                txtC1Body.Text = "• الاسم بالعربي والإنجليزي: تعريف الخصم بلغتين\n• الكود يتولد تلقائياً عند الإضافة\n• يمكن تفعيل أو تعطيل أي نوع خصم\n• الخصومات المعطلة لا تظهر في شاشة الرواتب";
                txtC2Title.Text = "طرق الحساب";
                txtC2Body.Text = "• مبلغ ثابت: مبلغ محدد يُخصم من الراتب (مثال: 200 ريال تأمين)\n• نسبة من الأساسي: نسبة مئوية من الراتب الأساسي (مثال: 10% تقاعد)\n• أيام عمل: خصم على أساس أيام (مثال: خصم غياب)\n• القيمة الافتراضية والحد الأقصى يحددان النطاق";
                txtC3Title.Text = "إلزامي وقبل الضريبة";
                txtC3Body.Text = "• إلزامي: خصم يُطبق تلقائياً على جميع الموظفين\n• قبل الضريبة: يُخصم قبل حساب الضريبة (يقلل الوعاء الضريبي)\n• بعد الضريبة: يُخصم بعد حساب الضريبة\n• الخصومات الإلزامية مثل التقاعد والتأمينات الاجتماعية";
                txtC4Title.Text = "أمثلة شائعة";
                txtC4Body.Text = "• التقاعد/GOSI: نسبة 10% إلزامي قبل الضريبة\n• التأمين الصحي: مبلغ ثابت إلزامي\n• السلف والقروض: مبلغ ثابت غير إلزامي\n• خصم الغياب: أيام عمل غير إلزامي\n• التأمينات الاجتماعية: نسبة إلزامي";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Deduction Types Help";
                txtHelpSubtitle.Text = "Guide to setting up deduction and withholding types";
                txtC1Title.Text = "Basic Information";
                txtC1Body.Text = "• Arabic & English names: Define the deduction in both languages\n• Code is auto-generated when adding a new type\n• Deduction types can be activated or deactivated\n• Disabled types won't appear in payroll screens";
                txtC2Title.Text = "Calculation Methods";
                txtC2Body.Text = "• Fixed Amount: Set amount deducted from salary (e.g., 200 SAR insurance)\n• % of Basic: Percentage of basic salary (e.g., 10% pension)\n• Work Days: Day-based deduction (e.g., absence deduction)\n• Default value and maximum define the allowed range";
                txtC3Title.Text = "Mandatory & Pre-Tax";
                txtC3Body.Text = "• Mandatory: Automatically applied to all employees\n• Pre-Tax: Deducted before tax calculation (reduces taxable income)\n• Post-Tax: Deducted after tax calculation\n• Mandatory deductions include pension and social insurance";
                txtC4Title.Text = "Common Examples";
                txtC4Body.Text = "• Pension/GOSI: 10% mandatory pre-tax\n• Health Insurance: Fixed amount mandatory\n• Loans/Advances: Fixed amount non-mandatory\n• Absence Deduction: Work days non-mandatory\n• Social Insurance: Percentage mandatory";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

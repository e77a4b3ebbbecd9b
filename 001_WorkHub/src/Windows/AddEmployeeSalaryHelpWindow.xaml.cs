/*
 * Shows a two-language help dialog for the salary entry window, spread over three cards: required
 * fields, auto-calculated fields, and tips. The constructor creates the controls, then applies the
 * language chosen by its argument and the theme read from App.IsDarkMode. The text is set once,
 * while ApplyTheme can be called again later. The OK button and the close button both just close
 * the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AddEmployeeSalaryHelpWindow : Window
    {
        /// <summary>
        /// Language code: 0 selects Arabic and every other value selects English. It is only read
        /// during construction.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// ApplyLanguage and ApplyTheme touch txtC3Body and card3 among other controls, so both
        /// must come after InitializeComponent, which is what creates those fields.
        /// </summary>
        public AddEmployeeSalaryHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Neither handler sets DialogResult. Closing through either button looks the same to a
        /// caller using ShowDialog.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps the five resource brushes between the dark and light sets and then recolours the
        /// cards. Later calls overwrite the same keys, so the most recent call wins.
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
            // All three cards share one brush instance. A card that is not listed in these lines
            // keeps whatever background it already has when the theme changes.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
        }

        /// <summary>
        /// Converts a "#RRGGBB" string into a new SolidColorBrush on each call. ColorConverter
        /// throws if it cannot parse the string.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only 0 selects right-to-left Arabic. Any other integer falls to the English branch.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة إضافة/تعديل الراتب";
                txtHelpSubtitle.Text = "شرح نافذة إدخال بيانات الراتب";
                txtC1Title.Text = "الحقول المطلوبة";
                txtC1Body.Text = "• 👤 الموظف (إجباري) — اختر من القائمة المنسدلة\n  → في وضع التعديل يكون محقق (لا يمكن تغييره)\n• 🏗️ هيكل الراتب (اختياري) — ربط بهيكل رواتب محدد مسبقاً\n• 💰 الراتب الأساسي — المبلغ الأساسي قبل البدلات\n• 4 بدلات: 🏠 سكن + 🚗 نقل + 🍽️ طعام + 📦 أخرى\n• ➖ إجمالي الخصومات — يُدخل يدوياً\n• 🏦 البنك — اختياري، لتحديد طريقة الصرف\n• 🚦 الحالة — نشط أو موقوف";
                txtC2Title.Text = "الحقول المحسوبة تلقائياً";
                // The formulas in this body only describe the entry window, and nothing here
                // calculates them. For example, a basic salary of 5000 with allowances of 1000 and
                // deductions of 200 would read as a net of 5800. If that window's arithmetic
                // changes, this string has to be edited by hand, and so does its English twin.
                txtC2Body.Text = "• 📊 إجمالي البدلات (حقل أزرق، للقراءة فقط)\n  = بدل السكن + بدل النقل + بدل الطعام + بدلات أخرى\n• ✅ صافي الراتب (حقل أخضر عريض، للقراءة فقط)\n  = الراتب الأساسي + إجمالي البدلات - إجمالي الخصومات\n• يتحدث فوراً عند تعديل أي قيمة رقمية\n• الفاصلة (,) في الأرقام تُعالج تلقائياً";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• تأكد من اختيار الموظف قبل الحفظ\n• البنك الافتراضي يُختار تلقائياً (الأولوية للبنك الرئيسي)\n• عند الحفظ — البيانات تُسجّل مع SyncService للمزامنة\n• اضغط 'إلغاء' أو ✕ للخروج بدون حفظ";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Add/Edit Salary Help";
                txtHelpSubtitle.Text = "Salary data entry window";
                txtC1Title.Text = "Required Fields";
                txtC1Body.Text = "• 👤 Employee (required) — select from dropdown\n  → In edit mode, disabled (cannot change)\n• 🏗️ Salary Structure (optional) — link to predefined structure\n• 💰 Basic Salary — base amount before allowances\n• 4 allowances: 🏠 Housing + 🚗 Transport + 🍽️ Food + 📦 Other\n• ➖ Total Deductions — entered manually\n• 🏦 Bank — optional, for payment method\n• 🚦 Status — Active or Suspended";
                txtC2Title.Text = "Auto-Calculated Fields";
                // This is the English counterpart of the Arabic auto-calculated text, and it must
                // state the same formulas.
                txtC2Body.Text = "• 📊 Total Allowances (blue read-only field)\n  = Housing + Transport + Food + Other\n• ✅ Net Salary (green bold read-only field)\n  = Basic Salary + Total Allowances - Total Deductions\n• Updates instantly when any numeric value changes\n• Comma (,) in numbers handled automatically";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Ensure employee is selected before saving\n• Default bank auto-selected (priority to primary bank)\n• On save — data synced via SyncService\n• Press 'Cancel' or ✕ to exit without saving";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help page for the salary screen in Arabic or English, painted in a dark or light
 * palette. The constructor fills every text from the language code and then paints from the
 * app-wide dark-mode flag. InitializeComponent must run first so that the named text blocks and
 * cards exist before they are written. ApplyTheme is public, so an open window can be repainted
 * later, while the language is set only once.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EmployeeSalariesHelpWindow : Window
    {
        /// <summary>
        /// Language code fixed at construction: 0 selects Arabic with a right-to-left layout, and
        /// any other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last palette applied, kept in step by ApplyTheme so that the card brush choice follows
        /// the same flag.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// With the default of 0, a caller passing no argument gets the Arabic page.
        /// </summary>
        public EmployeeSalariesHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language   = language;
            // Read from the app-level flag so that a new help window opens in the same palette as
            // the rest of the program.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The title-bar close button and the footer OK button both just close the window, and
        /// nothing is returned to the opener.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            // Both branches write the same five resource keys, so switching back and forth
            // overwrites every entry and never leaves a mixed palette.
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"]  = TB("#0F172A");
                Resources["CardBackgroundBrush"]    = TB("#1E293B");
                Resources["FooterBackgroundBrush"]  = TB("#1E293B");
                Resources["TitleForegroundBrush"]   = TB("#F1F5F9");
                Resources["TextForegroundBrush"]    = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"]  = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]    = Brushes.White;
                Resources["FooterBackgroundBrush"]  = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]   = TB("#1E293B");
                Resources["TextForegroundBrush"]    = TB("#475569");
            }

            // The four cards also get their background set directly to the same value as
            // CardBackgroundBrush, so they follow the palette even if their markup does not look
            // that key up.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb;
            card2.Background = cb;
            card3.Background = cb;
            card4.Background = cb;
        }

        /// <summary>
        /// Parses a #RRGGBB string into a new solid brush on each call. ColorConverter throws on a
        /// string it cannot parse, so only well-formed literals belong here.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Both branches assign every text block and the OK button, so no control keeps its
            // markup text whichever language is chosen.
            if (_language == 0)
            {
                // Setting FlowDirection on the window mirrors the whole layout, children included,
                // for right-to-left reading.
                FlowDirection    = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة رواتب الموظفين";
                txtHelpSubtitle.Text = "شرح إدارة رواتب وأجور الموظفين";
                txtC1Title.Text = "بيانات الراتب";
                txtC1Body.Text  = "• لكل موظف سجل راتب واحد يشمل التفاصيل الكاملة\n• الموظف — يُختار من قائمة الموظفين النشطين\n• هيكل الراتب — اختياري، يربط الراتب بهيكل محدد مسبقاً\n• الراتب الأساسي + 4 أنواع بدلات:\n  → 🏠 بدل السكن + 🚗 بدل النقل + 🍽️ بدل الطعام + 📦 بدلات أخرى\n• ➖ إجمالي الخصومات (يُدخل يدوياً)\n• 🏦 البنك — لتحديد طريقة الصرف\n• 🚦 الحالة: نشط / موقوف";
                txtC2Title.Text = "الحساب التلقائي";
                txtC2Body.Text  = "• 📊 إجمالي البدلات = سكن + نقل + طعام + أخرى\n  (يُحسب تلقائياً — حقل أزرق للقراءة فقط)\n• ✅ صافي الراتب = الأساسي + إجمالي البدلات - الخصومات\n  (يُحسب تلقائياً — حقل أخضر للقراءة فقط)\n• التحديث فوري عند تغيير أي قيمة\n• عند التعديل — لا يمكن تغيير الموظف (محقق)";
                txtC3Title.Text = "Dashboard والتصفية";
                txtC3Body.Text  = "• 5 بطاقات إحصائية:\n  → 🔵 الإجمالي — عدد سجلات الرواتب\n  → 🟢 نشط — الرواتب في حالة Active\n  → 🔴 موقوف — الرواتب في حالة Suspended\n  → 🟢 إجمالي الرواتب — مجموع صافي الرواتب النشطة\n  → 🟡 متوسط الراتب — المتوسط للرواتب النشطة\n• بحث بالاسم أو الكود + فلتر بالقسم\n• Pagination (25/50/100 سجل في الصفحة)\n• 🖨️ طباعة + 📊 تصدير CSV";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text  = "• Double-click على سطر لفتح نافذة التعديل\n• الحذف = soft delete (is_active=0) وليس حذف فعلي\n• الصافي ملون بالأخضر وبخط عريض في Grid\n• الحالة تظهر كـ badge ملون (أخضر=نشط / أحمر=موقوف)\n• الشاشة تدعم Dark/Light Theme بالكامل";
                btnOK.Content   = "فهمت ✓";
            }
            else
            {
                FlowDirection    = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Employee Salaries Help";
                txtHelpSubtitle.Text = "Managing employee salary details";
                txtC1Title.Text = "Salary Data";
                txtC1Body.Text  = "• Each employee has one salary record with full details\n• Employee — selected from active employees list\n• Salary Structure — optional, links to predefined structure\n• Basic Salary + 4 allowance types:\n  → 🏠 Housing + 🚗 Transport + 🍽️ Food + 📦 Other\n• ➖ Total Deductions (entered manually)\n• 🏦 Bank — for payment method\n• 🚦 Status: Active / Suspended";
                txtC2Title.Text = "Auto Calculation";
                txtC2Body.Text  = "• 📊 Total Allowances = Housing + Transport + Food + Other\n  (Auto-calculated — blue read-only field)\n• ✅ Net Salary = Basic + Total Allowances - Deductions\n  (Auto-calculated — green read-only field)\n• Updates instantly when any value changes\n• When editing — employee cannot be changed (disabled)";
                txtC3Title.Text = "Dashboard & Filtering";
                txtC3Body.Text  = "• 5 stat cards:\n  → 🔵 Total — salary record count\n  → 🟢 Active — salaries in Active status\n  → 🔴 Suspended — salaries in Suspended status\n  → 🟢 Total Salaries — sum of active net salaries\n  → 🟡 Avg Salary — average of active net salaries\n• Search by name/code + filter by department\n• Pagination (25/50/100 records per page)\n• 🖨️ Print + 📊 CSV Export";
                txtC4Title.Text = "Tips";
                txtC4Body.Text  = "• Double-click a row to open edit window\n• Delete = soft delete (is_active=0), not permanent\n• Net column colored green with bold font in Grid\n• Status shown as colored badge (green=active / red=suspended)\n• Full Dark/Light Theme support";
                btnOK.Content   = "Got it ✓";
            }
        }
    }
}

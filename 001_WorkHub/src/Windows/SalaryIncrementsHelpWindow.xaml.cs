/*
 * Shows a fixed help window for the salary increments screen, in Arabic right-to-left or in
 * English left-to-right. The constructor loads the markup, stores the language code and copies the
 * app-wide dark-mode flag. It then writes the titles, card texts and OK caption through
 * ApplyLanguage, and colours the window through ApplyTheme. ApplyTheme is public, so a caller can
 * switch the theme later; the language is fixed once the constructor has run. Both buttons simply
 * close the window.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class SalaryIncrementsHelpWindow : Window
    {
        /// <summary>
        /// Language code read only by ApplyLanguage: 0 selects Arabic, and any other value selects
        /// English, so 1 and 2 both give English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last theme applied. The constructor sets it from App.IsDarkMode and each ApplyTheme call
        /// overwrites it.
        /// </summary>
        private bool _isDarkMode;

        public SalaryIncrementsHelpWindow(int language = 0)
        {
            // Must run before the two Apply calls, because they write to named elements such as
            // txtHelpTitle and card1, which are connected only when the markup loads.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The header close button and OK both close without setting DialogResult, so a caller
        /// using ShowDialog sees the same result from either.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            // The mode is recorded first so the card colour chosen below follows the argument
            // rather than the earlier value.
            _isDarkMode = isDarkMode;
            // Replacing entries in the window's own Resources dictionary reaches elements that use
            // these keys as DynamicResource; a StaticResource reference keeps the brush it
            // resolved at load time.
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Same value as CardBackgroundBrush in each branch. It is assigned to the three cards
            // directly so they change even if their markup does not use that key.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = bg; card2.Background = bg; card3.Background = bg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on every call. A string that ColorConverter
        /// can't parse makes it throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Language 0 sets right-to-left layout before filling the Arabic text, so the whole
            // window mirrors, not only the strings.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة زيادات الرواتب";
                txtHelpSubtitle.Text = "شرح إدارة الزيادات والعلاوات السنوية";

                txtC1Title.Text = "بيانات الزيادة";
                txtC1Body.Text = "• 👤 الموظف — يُختار من القائمة → يُجلب الراتب الحالي تلقائياً\n• 💰 الراتب الحالي — يُقرأ من employee_salaries (للقراءة فقط)\n• 🔧 طريقة الزيادة: 'مبلغ ثابت' أو 'نسبة مئوية %'\n• 📊 القيمة — المبلغ الثابت أو النسبة\n• ✅ الراتب الجديد — يُحسب تلقائياً:\n  ثابت: القديم + القيمة | نسبة: القديم + (القديم × النسبة/100)\n• 📅 تاريخ السريان\n\nGrid يعرض: الراتب القديم + الزيادة (أخضر) + النسبة + الراتب الجديد (أزرق) + الحالة";

                txtC2Title.Text = "التطبيق والحماية";
                txtC2Body.Text = "• ⏳ قيد الانتظار (Pending) — عند الإنشاء\n  → يمكن تعديلها أو حذفها\n• ✅ مطبّق (Applied) — بعد الضغط على 'تطبيق'\n  → يُحدّث basic_salary في employee_salaries تلقائياً\n  → يُعيد حساب net_salary = basic + allowances - deductions\n  → لا يمكن تعديلها أو حذفها بعد التطبيق\n• ❌ ملغي (Cancelled) — تم إلغاء الزيادة";

                txtC3Title.Text = "Dashboard ونصائح";
                txtC3Body.Text = "• 5 بطاقات: الإجمالي + مطبّق + قيد الانتظار + إجمالي الزيادات + متوسط النسبة\n• متوسط النسبة = يُحسب فقط للزيادات المطبّقة\n• فلتر بالحالة لمراجعة الزيادات المعلقة\n• 🖨️ طباعة لتوثيق كشف الزيادات\n• ⚠️ التطبيق لا يمكن التراجع عنه!";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Any non-zero code lands here and resets the layout to left-to-right. The English
                // strings follow the Arabic branch item for item.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Salary Increments Help";
                txtHelpSubtitle.Text = "Managing salary increases and annual raises";

                txtC1Title.Text = "Increment Data";
                // Bullet lines are separated by newlines. The percentage rule the text states is
                // old + old × pct/100, so 4000 at 5% reads as 4200.
                txtC1Body.Text = "• 👤 Employee — selected → current salary auto-fetched\n• 💰 Current Salary — read from employee_salaries (read-only)\n• 🔧 Method: 'Fixed Amount' or 'Percentage %'\n• 📊 Value — fixed amount or percentage\n• ✅ New Salary — auto-calculated:\n  Fixed: old + value | Pct: old + (old × pct/100)\n• 📅 Effective Date\n\nGrid shows: Old salary + Increase (green) + % + New salary (blue) + Status";

                txtC2Title.Text = "Apply & Protection";
                txtC2Body.Text = "• ⏳ Pending — on creation\n  → Can edit or delete\n• ✅ Applied — after clicking 'Apply'\n  → Updates basic_salary in employee_salaries\n  → Recalculates net_salary = basic + allowances - deductions\n  → Cannot edit or delete after applying\n• ❌ Cancelled — increment voided";

                txtC3Title.Text = "Dashboard & Tips";
                txtC3Body.Text = "• 5 cards: Total + Applied + Pending + Total Increase + Avg %\n• Avg % calculated only for applied increments\n• Filter by status to review pending\n• 🖨️ Print for increment report\n• ⚠️ Apply cannot be undone!";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help window that explains the employee allowances screen, with three text cards in
 * either of two languages and either theme. Construction runs in a set order: InitializeComponent
 * creates the named elements, ApplyLanguage fills the titles, bodies and OK button from the
 * language code, and ApplyTheme paints them from App.IsDarkMode. The text is static and only
 * describes the allowance screen; nothing here reads the allowance_types table or any data.
 * ApplyTheme can be called again on an open window to switch themes, while the language can only
 * be chosen by building a new window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EmployeeAllowancesHelpWindow : Window
    {
        /// <summary>
        /// Chooses between the two text branches. Only 0 gives Arabic with right-to-left layout;
        /// any other number, negative or large, shows English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Tracks the last theme applied. It starts from App.IsDarkMode and is replaced by the
        /// argument of every ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public EmployeeAllowancesHelpWindow(int language = 0)
        {
            // Has to come before ApplyLanguage and ApplyTheme, since the txt*, btnOK and card*
            // fields they use only exist after it.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both the close and OK buttons end the window the same way, without setting DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Swaps the five shared brushes in this window's Resources dictionary. Only lookups
            // that resolve dynamically see the new values, so a key used statically would keep its
            // first brush.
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
            // All three cards receive the same brush that CardBackgroundBrush got above. A card
            // added to the XAML needs its own assignment here, or it keeps its old background
            // after a theme switch.
            var card = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card;
            card2.Background = card;
            card3.Background = card;
        }

        /// <summary>
        /// Turns a "#RRGGBB" string into a fresh, unshared SolidColorBrush. An invalid string
        /// throws from ColorConverter.ConvertFromString.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Text language and layout direction are set together: 0 flips the window to
            // RightToLeft, and every other value restores LeftToRight. This keeps the direction
            // correct if the code is later made callable again.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة بدلات الموظفين";
                txtHelpSubtitle.Text = "شرح إدارة بدلات وعلاوات الموظفين";
                txtC1Title.Text = "بيانات البدل";
                // Body text is one string per card. "\n" starts each bullet, and the indented "→"
                // lines are sub-points of the bullet above them. The two language versions keep
                // the same bullets in the same order.
                txtC1Body.Text =
                    "• لكل موظف يمكن إضافة عدة بدلات من أنواع مختلفة\n" +
                    "• 👤 الموظف — يُختار من القائمة المنسدلة\n" +
                    "• 🏷️ نوع البدل — من جدول allowance_types\n" +
                    "  → عند اختيار النوع يُملأ المبلغ الافتراضي تلقائياً\n" +
                    "• 💰 المبلغ — ثابت (Fixed) أو نسبة من الراتب (Percentage)\n" +
                    "• 📅 من تاريخ — بداية سريان البدل\n" +
                    "• 📅 إلى تاريخ — اختياري (NULL = بدل مستمر)\n" +
                    "• ✅ نشط — تفعيل/إيقاف البدل";
                txtC2Title.Text = "Dashboard والتصفية";
                txtC2Body.Text =
                    "• 4 بطاقات إحصائية:\n" +
                    "  → 🎁 الإجمالي — عدد سجلات البدلات\n" +
                    "  → ✅ نشط — البدلات المفعّلة\n" +
                    "  → 💰 إجمالي المبالغ — مجموع البدلات النشطة\n" +
                    "  → 👥 عدد الموظفين — الموظفون الذين لهم بدلات نشطة\n" +
                    "• بحث بالاسم أو الكود + فلتر بنوع البدل\n" +
                    "• Pagination (25/50/100 سجل)\n" +
                    "• 🖨️ طباعة + 📊 تصدير CSV";
                txtC3Title.Text = "نصائح";
                // The third card holds the tips, so its text only appears because card3 exists in
                // the XAML and is named txtC3Body.
                txtC3Body.Text =
                    "• Double-click على سطر لفتح نافذة التعديل\n" +
                    "• المبلغ يظهر بلون أخضر وخط عريض في Grid\n" +
                    "• البدل الثابت يظهر 'ثابت' — النسبة تظهر 'نسبة%'\n" +
                    "• عمود 'نشط' يعرض ✅ أو ⬜\n" +
                    "• في وضع التعديل — لا يمكن تغيير الموظف";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Resetting to LeftToRight here means the English branch never inherits a
                // right-to-left layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Employee Allowances Help";
                txtHelpSubtitle.Text = "Managing employee allowances and benefits";
                txtC1Title.Text = "Allowance Data";
                txtC1Body.Text =
                    "• Each employee can have multiple allowances of different types\n" +
                    "• 👤 Employee — selected from dropdown\n" +
                    "• 🏷️ Allowance Type — from allowance_types table\n" +
                    "  → Selecting type auto-fills default amount\n" +
                    "• 💰 Amount — Fixed value or Percentage of salary\n" +
                    "• 📅 Start Date — when allowance takes effect\n" +
                    "• 📅 End Date — optional (NULL = ongoing)\n" +
                    "• ✅ Active — enable/disable allowance";
                txtC2Title.Text = "Dashboard & Filtering";
                txtC2Body.Text =
                    "• 4 stat cards:\n" +
                    "  → 🎁 Total — allowance records count\n" +
                    "  → ✅ Active — enabled allowances\n" +
                    "  → 💰 Total Amount — sum of active allowances\n" +
                    "  → 👥 Employees — employees with active allowances\n" +
                    "• Search by name/code + filter by type\n" +
                    "• Pagination (25/50/100 records)\n" +
                    "• 🖨️ Print + 📊 CSV Export";
                txtC3Title.Text = "Tips";
                // Same five tips as the Arabic branch, in the same order. Change both together to
                // keep the two languages matching.
                txtC3Body.Text =
                    "• Double-click a row to open edit window\n" +
                    "• Amount shown in green with bold font in Grid\n" +
                    "• Fixed shows 'Fixed' — Percentage shows 'Percentage%'\n" +
                    "• 'Active' column shows ✅ or ⬜\n" +
                    "• In edit mode — employee cannot be changed";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help window that explains the employee deductions screen, with three text cards in
 * Arabic or English and in light or dark colours. The constructor stores the language code, takes
 * the current theme from App.IsDarkMode, and then calls ApplyLanguage before ApplyTheme. Both of
 * those write to elements created by InitializeComponent. Only ApplyTheme is public, so the theme
 * can be switched on a live window while the text stays as built. The close and OK buttons both
 * just close it.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EmployeeDeductionsHelpWindow : Window
    {
        /// <summary>
        /// Any value other than 0 selects English; 0 selects Arabic and a right-to-left window.
        /// </summary>
        private int _language;
        /// <summary>
        /// Copy of the active theme flag, refreshed whenever ApplyTheme runs.
        /// </summary>
        private bool _isDarkMode;

        public EmployeeDeductionsHelpWindow(int language = 0)
        {
            // Runs before anything touches txtHelpTitle, btnOK or card1–card3, because those
            // references are only assigned here.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Closing from either button leaves DialogResult unset, so ShowDialog returns false in
        /// both cases.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // The dark and light branches set the same five resource keys, so switching in either
            // direction replaces every brush the other branch set.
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
            // The three cards are painted explicitly with the colour that matches
            // CardBackgroundBrush. For example, a dark theme gives card1, card2 and card3 the same
            // brush parsed from "#1E293B".
            var card = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card;
            card2.Background = card;
            card3.Background = card;
        }

        /// <summary>
        /// Creates a new brush per call from a hex colour string. ConvertFromString throws on text
        /// it cannot parse.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Strict equality on 0. The second branch covers every other code, so there is no
            // unknown-language case that leaves the text empty.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة خصومات الموظفين";
                txtHelpSubtitle.Text = "شرح إدارة خصومات واستقطاعات الموظفين";
                txtC1Title.Text = "بيانات الخصم";
                // The bullets mirror the English branch line for line, including the indented "→"
                // sub-point under the type entry.
                txtC1Body.Text =
                    "• لكل موظف يمكن إضافة عدة خصومات من أنواع مختلفة\n" +
                    "• 👤 الموظف — يُختار من القائمة\n" +
                    "• 🏷️ نوع الخصم — من جدول deduction_types\n" +
                    "  → عند اختيار النوع يُملأ المبلغ الافتراضي تلقائياً\n" +
                    "• 💰 المبلغ — ثابت (Fixed) أو نسبة (Percentage) أو أيام (Days)\n" +
                    "• 📝 السبب — اختياري لتوثيق سبب الخصم\n" +
                    "• 📅 من/إلى تاريخ — فترة سريان الخصم\n" +
                    "• ✅ نشط — تفعيل/إيقاف";
                txtC2Title.Text = "Dashboard والتصفية";
                txtC2Body.Text =
                    "• 4 بطاقات:\n" +
                    "  → 📉 الإجمالي — عدد سجلات الخصومات\n" +
                    "  → ✅ نشط — الخصومات المفعّلة\n" +
                    "  → 💸 إجمالي الخصومات — مجموع الخصومات النشطة\n" +
                    "  → 👥 عدد الموظفين — الموظفون الذين لهم خصومات نشطة\n" +
                    "• بحث + فلتر بنوع الخصم + Pagination\n" +
                    "• 🖨️ طباعة + 📊 تصدير CSV";
                txtC3Title.Text = "نصائح";
                // Five tips for the third card. The English list keeps the same five in the same
                // order.
                txtC3Body.Text =
                    "• المبلغ يظهر بلون أحمر وخط عريض في Grid\n" +
                    "• Double-click على سطر لفتح نافذة التعديل\n" +
                    "• 3 طرق حساب: ثابت / نسبة% / أيام\n" +
                    "• في وضع التعديل — لا يمكن تغيير الموظف\n" +
                    "• الحذف نهائي (DELETE) وليس soft delete";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Switching back to LeftToRight is explicit, so English text is never laid out
                // mirrored.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Employee Deductions Help";
                txtHelpSubtitle.Text = "Managing employee deductions and withholdings";
                txtC1Title.Text = "Deduction Data";
                txtC1Body.Text =
                    "• Each employee can have multiple deductions\n" +
                    "• 👤 Employee — selected from dropdown\n" +
                    "• 🏷️ Deduction Type — from deduction_types table\n" +
                    "  → Selecting type auto-fills default amount\n" +
                    "• 💰 Amount — Fixed, Percentage, or Days\n" +
                    "• 📝 Reason — optional documentation\n" +
                    "• 📅 Start/End Date — deduction validity period\n" +
                    "• ✅ Active — enable/disable";
                txtC2Title.Text = "Dashboard & Filtering";
                txtC2Body.Text =
                    "• 4 cards:\n" +
                    "  → 📉 Total — deduction records count\n" +
                    "  → ✅ Active — enabled deductions\n" +
                    "  → 💸 Total Deductions — sum of active deductions\n" +
                    "  → 👥 Employees — employees with active deductions\n" +
                    "• Search + filter by type + Pagination\n" +
                    "• 🖨️ Print + 📊 CSV Export";
                txtC3Title.Text = "Tips";
                // These strings only describe the deductions screen, such as its permanent DELETE;
                // this window performs no deletion and touches no data.
                txtC3Body.Text =
                    "• Amount shown in red with bold font in Grid\n" +
                    "• Double-click a row to open edit window\n" +
                    "• 3 calc methods: Fixed / Percentage / Days\n" +
                    "• In edit mode — employee cannot be changed\n" +
                    "• Delete is permanent (DELETE), not soft delete";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

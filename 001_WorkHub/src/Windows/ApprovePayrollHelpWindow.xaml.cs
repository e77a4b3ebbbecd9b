/*
 * Shows the payroll-approval help text in Arabic or English and in a light or dark colour scheme.
 * The constructor loads the XAML, stores the language code and the app-wide App.IsDarkMode flag,
 * fills every text element through ApplyLanguage, then sets the brushes through ApplyTheme.
 * ApplyTheme is public, so a caller can switch the theme later, but the language is fixed once the
 * window is built. Both buttons only close the window.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class ApprovePayrollHelpWindow : Window
    {
        /// <summary>
        /// _language picks the text set: 0 gives Arabic and any other value gives English.
        /// _isDarkMode keeps the theme that was last applied.
        /// </summary>
        private int _language; private bool _isDarkMode;
        /// <summary>
        /// InitializeComponent has to run first, because ApplyLanguage and ApplyTheme write to
        /// named elements such as txtHelpTitle and card1, and those exist only after the XAML has
        /// loaded. Leaving out the argument gives 0, which means Arabic.
        /// </summary>
        public ApprovePayrollHelpWindow(int language = 0)
        { InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode; ApplyLanguage(); ApplyTheme(_isDarkMode); }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// The footer OK button does the same thing as the header close button and returns no
        /// result.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// Swaps the window-level brushes by resource key. Only elements that read these keys as
        /// DynamicResource pick up the change when this method is called again.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569");
            }
            // The cards get a local Background, and a local value overrides resource lookups. This
            // line has to pick the same colour as the CardBackgroundBrush chosen above, or the
            // cards would drift from the resources.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = bg; card2.Background = bg; card3.Background = bg;
        }
        /// <summary>
        /// Turns a "#RRGGBB" string into a new brush on every call. A malformed string makes
        /// ColorConverter throw, and the exception surfaces in the caller.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            // Only the exact value 0 selects Arabic, so 1, -1 or any other integer falls through
            // to English.
            if (_language == 0)
            {
                // Arabic is read right to left, so the whole window flips, and child elements that
                // inherit FlowDirection mirror their layout too.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة اعتماد المسير"; txtHelpSubtitle.Text = "شرح عملية اعتماد ومراجعة مسير الرواتب";
                txtC1Title.Text = "خطوات الاعتماد";
                // The "\n" breaks and leading spaces are laid out as written, so the numbered
                // steps and indented arrow lines depend on these literal characters.
                txtC1Body.Text = "1. 📅 اختر الفترة (الشهر/السنة) من القائمة المنسدلة\n   → يعرض حالة الفترة بجوار الاسم [معالج/معتمد/مقفل]\n2. 👥 راجع بيانات الموظفين: الراتب الأساسي + الصافي\n3. ✅ اضغط 'اعتماد' لاعتماد المسير\n   → أو ❌ 'رفض' لإرجاع الحالة إلى 'معالج'\n4. 📊 تصدير CSV أو 🖨️ طباعة للتوثيق";
                txtC2Title.Text = "حالات الفترة";
                txtC2Body.Text = "• ⏳ معالج (Processed) — تم حساب الرواتب ولم يُعتمد بعد\n  → يمكن الاعتماد أو الرفض\n• ✅ معتمد (Approved) — تمت المراجعة والاعتماد\n  → يظهر بخلفية خضراء\n• 🔒 مقفل (Closed) — تم إغلاق الفترة نهائياً\n  → يظهر بخلفية زرقاء";
                txtC3Title.Text = "Dashboard ونصائح";
                txtC3Body.Text = "• 4 بطاقات: عدد الموظفين + إجمالي الأساسي + إجمالي الصافي + المعتمد\n• الصافي يظهر بلون أخضر عريض في الـ Grid\n• عند تغيير الفترة يتحدث الجدول والإحصائيات تلقائياً\n• الرفض يعيد الحالة إلى 'معالج' للمراجعة\n• ⚠️ تأكد من مراجعة كل الأرقام قبل الاعتماد";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Approve Payroll Help"; txtHelpSubtitle.Text = "Payroll approval and review process";
                txtC1Title.Text = "Approval Steps";
                txtC1Body.Text = "1. 📅 Select period (month/year) from dropdown\n   → Shows period status next to name [Processed/Approved/Closed]\n2. 👥 Review employee data: Basic salary + Net salary\n3. ✅ Click 'Approve' to approve payroll\n   → Or ❌ 'Reject' to revert status to 'Processed'\n4. 📊 Export CSV or 🖨️ Print for documentation";
                txtC2Title.Text = "Period Statuses";
                txtC2Body.Text = "• ⏳ Processed — salaries calculated, not yet approved\n  → Can approve or reject\n• ✅ Approved — reviewed and approved\n  → Green background\n• 🔒 Closed — period finalized\n  → Blue background";
                txtC3Title.Text = "Dashboard & Tips";
                txtC3Body.Text = "• 4 cards: Employees + Total Basic + Total Net + Approved count\n• Net salary shown in green bold in Grid\n• Changing period auto-refreshes grid and stats\n• Reject reverts status to 'Processed' for re-review\n• ⚠️ Verify all figures before approving";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Presents a read-only help dialog for assigning employees to managers, in Arabic or English and
 * in a dark or light palette. After InitializeComponent, the constructor saves the language code
 * and the app's dark-mode flag, fills the texts, and then applies the palette. This dialog has
 * three cards instead of four, so ApplyTheme recolours only card1 to card3 besides rewriting the
 * five window brush resources. Either button just closes the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TeamManagementHelpWindow : Window
    {
        /// <summary>
        /// Language code; 0 gives Arabic and right-to-left layout, and all other values give
        /// English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the palette last applied, initially App.IsDarkMode.
        /// </summary>
        private bool _isDarkMode;

        public TeamManagementHelpWindow(int language = 0)
        {
            // The named text blocks and cards exist only after this call, so later steps depend on
            // it running first.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close and OK buttons are interchangeable and return nothing to the caller.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Both branches overwrite the same five resource keys, so either call fully replaces
            // the previous palette.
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
            // Only three cards are recoloured here because this dialog has three. The direct
            // assignment overrides any resource reference on the cards, so it must match the
            // CardBackgroundBrush values above.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb;
            card2.Background = cb;
            card3.Background = cb;
        }

        /// <summary>
        /// Builds a fresh brush from a hex string for each call; invalid input throws from
        /// ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Code 0 alone selects Arabic with right-to-left flow; the else branch resets
            // left-to-right for English.
            if (_language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة إدارة الفريق";
                txtHelpSubtitle.Text = "كيفية ربط الموظفين بالمدراء";

                txtC1Title.Text = "اختيار المدير";
                // The first card has three bullets and the second has five; each text block shows
                // one bullet per newline-separated line.
                txtC1Body.Text =
                    "• اختر المدير من القائمة المنسدلة أعلى الشاشة\n" +
                    "• ستظهر قائمتان: الموظفون المتاحون وأعضاء الفريق الحاليون\n" +
                    "• الموظفون المتاحون هم الذين ليس لديهم مدير مُعيَّن بعد";

                txtC2Title.Text = "إضافة وإزالة الأعضاء";
                txtC2Body.Text =
                    "• ▶ إضافة: اختر موظفين من اليسار واضغط الزر الأزرق\n" +
                    "• ◀ إزالة: اختر أعضاء من اليمين واضغط الزر الأحمر\n" +
                    "• ▶▶ إضافة الكل: نقل جميع المتاحين للفريق\n" +
                    "• ◀◀ إزالة الكل: إزالة جميع أعضاء الفريق\n" +
                    "• يمكن اختيار عدة موظفين بالضغط مع Ctrl";

                txtC3Title.Text = "ملاحظات مهمة";
                txtC3Body.Text =
                    "• ربط الموظف بمدير يؤثر على شاشة أهداف الفريق\n" +
                    "• المدير يستطيع متابعة أهداف فريقه وتحديث تقدمهم\n" +
                    "• استخدم البحث لتصفية الموظفين بالاسم أو الرمز أو القسم\n" +
                    "• كل موظف يمكن أن يكون تحت مدير واحد فقط";

                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Team Management Help";
                txtHelpSubtitle.Text = "How to assign employees to managers";

                txtC1Title.Text = "Select Manager";
                txtC1Body.Text =
                    "• Choose a manager from the dropdown at the top\n" +
                    "• Two lists appear: Available Employees and Current Team Members\n" +
                    "• Available employees are those not yet assigned to any manager";

                txtC2Title.Text = "Add & Remove Members";
                txtC2Body.Text =
                    "• ▶ Add: select employees from left, click blue button\n" +
                    "• ◀ Remove: select members from right, click red button\n" +
                    "• ▶▶ Add All: move all available to team\n" +
                    "• ◀◀ Remove All: remove all team members\n" +
                    "• Select multiple with Ctrl+Click";

                txtC3Title.Text = "Important Notes";
                txtC3Body.Text =
                    "• Assigning employees to a manager affects Team Goals page\n" +
                    "• The manager can track team goals and update progress\n" +
                    "• Use search to filter by name, code, or department\n" +
                    "• Each employee can only be under one manager";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

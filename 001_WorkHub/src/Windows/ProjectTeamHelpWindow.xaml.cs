/*
 * Shows a fixed help dialog for the project-team screen. It fills the titles, three card bodies
 * and confirm button with hard-coded Arabic or English strings, and colours the dialog for dark or
 * light mode. The constructor runs the XAML setup, records the language index and the app-wide
 * dark-mode flag, then writes the text before applying colours. Text is set once at construction,
 * while the public ApplyTheme can recolour an open window later. Both buttons only close the
 * window.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class ProjectTeamHelpWindow : Window
    {
        /// <summary>
        /// Language index given to the constructor and read only by ApplyLanguage, where 0 means
        /// Arabic and every other value means English.
        /// </summary>
        private int _language;
        /// <summary>
        /// The theme last applied; ApplyTheme overwrites it on each call and reads it back to pick
        /// the card colour.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Defaults to 0, so a caller passing no argument gets the Arabic, right-to-left layout.
        /// </summary>
        public ProjectTeamHelpWindow(int language = 0)
        {
            // Must run first, because it assigns the named fields such as txtHelpTitle and card1
            // that both Apply methods write to; before it they are null.
            InitializeComponent();
            _language = language;
            // Copies the shared flag once; later changes to it do not alter this field by
            // themselves.
            _isDarkMode = App.IsDarkMode;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both click handlers just close the window; neither sets a result or saves anything.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Each branch writes the same five keys into this window's own Resources, so switching
            // themes in either direction replaces every entry instead of leaving one from the
            // previous theme.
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
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // The three cards get their background assigned directly, with the same colour each
            // branch stores under CardBackgroundBrush; any card not listed here keeps whatever
            // background its markup gives it.
            var cardBg = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
        }

        /// <summary>
        /// Parses the colour string with WPF's ColorConverter and wraps it in a new brush on each
        /// call. A string the converter cannot parse throws rather than yielding a default, and the
        /// six-digit form used here gives a fully opaque colour.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only 0 selects Arabic; 1, 2 or a negative index all fall through to the English
            // branch.
            if (_language == 0) // Arabic
            {
                // FlowDirection is inherited in WPF, so setting it on the window mirrors the whole
                // layout, not just these texts.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة فريق المشروع";
                txtHelpSubtitle.Text = "شرح إدارة أعضاء فريق المشروع";
                txtC1Title.Text = "بيانات العضو";
                // The bullets are joined with \n into one string, so each card body is a single
                // multi-line Text value rather than separate controls.
                txtC1Body.Text = "• اختر المشروع أولاً — بطاقة المعلومات تعرض حالته وتواريخه\n" +
                                 "• اختر الموظف من القائمة + حدد الدور ونسبة التخصيص\n" +
                                 "• التخصيص % = نسبة وقت الموظف المخصصة لهذا المشروع\n" +
                                 "  مثال: 100% = بالكامل | 50% = نصف الوقت\n" +
                                 "• تاريخ الانضمام + ملاحظات اختيارية\n" +
                                 "• لا يمكن إضافة نفس الموظف مرتين لنفس المشروع";
                txtC2Title.Text = "الأدوار (5 أدوار)";
                txtC2Body.Text = "• 👨‍💼 مدير — مدير المشروع (يظهر أولاً)\n" +
                                 "• 🏅 قائد — قائد فريق أو تخصص\n" +
                                 "• ⭐ خبير — مطور/محلل متقدم\n" +
                                 "• 👤 عضو — عضو فريق عادي\n" +
                                 "• 🎓 مستشار — مستشار خارجي أو داخلي\n\n" +
                                 "Grid يعرض: القسم + الدور (badge ملون) + المهام المسندة + المكتملة\n" +
                                 "• مرتب حسب الدور: مدير أولاً ثم قائد ثم خبير...";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• لا يمكن حذف عضو لديه مهام مسندة في المشروع\n" +
                                 "• عدد المهام والمكتملة محسوب تلقائياً من project_tasks\n" +
                                 "• عمود 'القسم' يُجلب تلقائياً من بيانات الموظف\n" +
                                 "• استخدم الطباعة لتوثيق فريق كل مشروع\n" +
                                 "• التخصيص يفيد لمعرفة حمل العمل على الموظف";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                // Both branches assign the same nine elements, so an element added to one branch
                // must also be added to the other, or it keeps its XAML text in that language.
                txtHelpTitle.Text = "Project Team Help";
                txtHelpSubtitle.Text = "Managing project team members";
                txtC1Title.Text = "Member Data";
                txtC1Body.Text = "• Select project first — info card shows status and dates\n" +
                                 "• Select employee + set role and allocation %\n" +
                                 "• Allocation % = employee time dedicated to this project\n" +
                                 "  Example: 100% = full time | 50% = half time\n" +
                                 "• Join date + optional notes\n" +
                                 "• Cannot add same employee twice to same project";
                txtC2Title.Text = "Roles (5 roles)";
                txtC2Body.Text = "• 👨‍💼 Manager — Project manager (listed first)\n" +
                                 "• 🏅 Lead — Team or specialty lead\n" +
                                 "• ⭐ Senior — Senior developer/analyst\n" +
                                 "• 👤 Member — Regular team member\n" +
                                 "• 🎓 Consultant — External or internal consultant\n\n" +
                                 "Grid shows: Department + Role (colored badge) + Assigned tasks + Completed\n" +
                                 "• Sorted by role: Manager first, then Lead, Senior...";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Cannot remove member with assigned tasks in project\n" +
                                 "• Task counts calculated automatically from project_tasks\n" +
                                 "• 'Department' column fetched from employee data\n" +
                                 "• Print to document each project's team\n" +
                                 "• Allocation helps understand employee workload";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

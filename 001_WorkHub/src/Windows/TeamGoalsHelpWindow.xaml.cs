/*
 * Shows a static help dialog for the team goals screen, localized to Arabic or English and themed
 * dark or light. Construction runs InitializeComponent, stores the language code, takes the
 * current App.IsDarkMode value, writes all texts, and then paints the palette. Text is written
 * once, while the palette stays changeable through the public ApplyTheme, which updates
 * window-level brush resources and the four card borders in one pass. Closing through either
 * button ends the dialog with no other effect.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TeamGoalsHelpWindow : Window
    {
        /// <summary>
        /// Selects the text set: 0 means Arabic, and every other number means English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Tracks which palette was last painted; starts from the application-wide flag.
        /// </summary>
        private bool _isDarkMode;

        public TeamGoalsHelpWindow(int language = 0)
        {
            // Named elements like txtC1Body are null until this call wires them, so it has to
            // precede ApplyLanguage and ApplyTheme.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            // ApplyTheme is public, so an owner can call it again later to repaint an open window
            // without rebuilding its text.
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both the close icon and the OK button end the dialog the same way and leave no result
        /// for the caller.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // The dark and light branches write the identical set of five keys, so switching
            // either way fully replaces the previous palette.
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
                // The light card uses the shared WPF White brush, while the dark branch builds a
                // fresh brush.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Cards receive their background directly as a local value, which replaces any
            // resource lookup they had. Changing the card colour requires editing both this line
            // and the CardBackgroundBrush entries.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb;
            card2.Background = cb;
            card3.Background = cb;
            card4.Background = cb;
        }

        /// <summary>
        /// Parses a hex colour string into a new SolidColorBrush; an unparsable string raises an
        /// exception from ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Value 0 switches the window to right-to-left Arabic; anything else takes the English
            // branch, which sets left-to-right explicitly.
            if (_language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أهداف الفريق";
                txtHelpSubtitle.Text = "كيفية متابعة وإدارة أهداف أعضاء فريقك";

                txtC1Title.Text = "نظرة عامة";
                // Bullets are separate lines within one string, split by newline characters. The
                // English branch mirrors the same four bullets in the same order for each card.
                txtC1Body.Text =
                    "• تعرض هذه الصفحة جميع أهداف الموظفين التابعين لك\n" +
                    "• الأهداف مجمّعة حسب كل موظف مع إحصائياته\n" +
                    "• شريط الإحصائيات يعطيك نظرة شاملة على أداء الفريق\n" +
                    "• يتم تحديد فريقك بناءً على حقل المدير المباشر";

                txtC2Title.Text = "الفلاتر والبحث";
                txtC2Body.Text =
                    "• ابحث بعنوان الهدف أو اسم الموظف\n" +
                    "• فلتر بالحالة: لم يبدأ، قيد التنفيذ، على المسار، في خطر، مكتمل\n" +
                    "• فلتر بالأولوية: عالية، متوسطة، منخفضة\n" +
                    "• فلتر بموظف محدد لرؤية أهدافه فقط";

                txtC3Title.Text = "تحديث التقدم والملاحظات";
                txtC3Body.Text =
                    "• عدّل نسبة الإنجاز مباشرة من الكارت واضغط ⟳\n" +
                    "• عند 100% يتحول الهدف تلقائياً لمكتمل\n" +
                    "• أضف ملاحظاتك كمدير في خانة التعليق 💬\n" +
                    "• الأهداف المتأخرة عن تاريخ الاستهداف تظهر بعلامة ⏰";

                txtC4Title.Text = "نصائح للمدير";
                txtC4Body.Text =
                    "• راجع أهداف فريقك أسبوعياً لمتابعة التقدم\n" +
                    "• ركّز على الأهداف المتأخرة (⏰) وفي خطر (⚠️) أولاً\n" +
                    "• استخدم ملاحظات المدير لتوثيق التوجيهات والملاحظات\n" +
                    "• شريط الإحصائيات يساعدك في تقارير الأداء";

                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Team Goals Help";
                txtHelpSubtitle.Text = "How to track and manage your team's goals";

                txtC1Title.Text = "Overview";
                txtC1Body.Text =
                    "• This page shows all goals for employees reporting to you\n" +
                    "• Goals are grouped by each employee with their stats\n" +
                    "• Stats bar gives you a comprehensive view of team performance\n" +
                    "• Your team is determined by the Direct Manager field";

                txtC2Title.Text = "Filters & Search";
                txtC2Body.Text =
                    "• Search by goal title or employee name\n" +
                    "• Filter by status: Not Started, In Progress, On Track, At Risk, Completed\n" +
                    "• Filter by priority: High, Medium, Low\n" +
                    "• Filter by specific employee to see their goals only";

                txtC3Title.Text = "Progress & Comments";
                txtC3Body.Text =
                    "• Update progress directly from the card and click ⟳\n" +
                    "• At 100% the goal auto-changes to Completed\n" +
                    "• Add your manager comments using the 💬 field\n" +
                    "• Goals past target date show with ⏰ Overdue badge";

                txtC4Title.Text = "Manager Tips";
                txtC4Body.Text =
                    "• Review team goals weekly to track progress\n" +
                    "• Focus on Overdue (⏰) and At Risk (⚠️) goals first\n" +
                    "• Use manager comments to document guidance and notes\n" +
                    "• Stats bar helps you prepare performance reports";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

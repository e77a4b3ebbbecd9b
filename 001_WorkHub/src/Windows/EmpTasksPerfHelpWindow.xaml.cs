/*
 * Shows a fixed two-language help dialog for the employee task performance report, with three text
 * cards and an OK button. The constructor first lets InitializeComponent create the named
 * elements. It then stores the language code and the app-wide dark-mode flag, fills every text
 * block through ApplyLanguage and sets the brushes through ApplyTheme. The language is fixed once
 * the window is built. The public ApplyTheme can be called again to repaint an open window in the
 * other mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EmpTasksPerfHelpWindow : Window
    {
        /// <summary>
        /// Set only in the constructor. 0 selects the Arabic texts, and any other value, such as 1
        /// or 7, falls through to English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Starts as App.IsDarkMode and is overwritten on each ApplyTheme call, where it picks the
        /// card brush.
        /// </summary>
        private bool _isDarkMode;

        public EmpTasksPerfHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // The starting theme comes from the application-wide flag rather than a parameter, so
            // a window opened while the app is dark starts dark.
            _isDarkMode = App.IsDarkMode;
            // ApplyLanguage touches FlowDirection and Text, and ApplyTheme touches resources and
            // Background, so swapping these two calls changes nothing.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both the title-bar button and the OK button only close the window; nothing is saved or
        /// returned.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Each branch replaces the same five keys in this window's own Resources dictionary,
            // so anything that looks up these keys gets the brushes of the chosen mode.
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
            // The cards also get their background set directly, using the same colour as
            // CardBackgroundBrush in each mode. A value set in code overrides a resource reference
            // written in the markup.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
        }

        /// <summary>
        /// Parses a #RRGGBB string with ColorConverter, unboxes the Color and wraps it in a new
        /// SolidColorBrush. An unparseable string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // FlowDirection set on the window is inherited by its child elements, so the whole
                // layout mirrors for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أداء الموظفين";
                txtHelpSubtitle.Text = "شرح تقرير أداء الموظفين في المهام";
                txtC1Title.Text = "ماذا يعرض التقرير؟";
                // Each card body is one string, with \n line breaks and bullet characters. The
                // rate it describes is done ÷ total × 100, so 9 done of 12 tasks gives 75%.
                txtC1Body.Text = "• سطر واحد لكل موظف له مهام مسندة\n• عدد المشاريع المشارك فيها\n• المهام: إجمالي + مكتمل + جاري + متأخر\n• نسبة الإكمال = المكتملة ÷ الإجمالي × 100\n• الساعات: فعلي/مقدر (تراكمي من كل المهام)\n• متوسط نسبة الإنجاز (AVG من completion_pct)\n• التقدير التلقائي بألوان\n• مرتب من الأكثر إنجازاً";
                txtC2Title.Text = "نظام التقدير";
                // By this text, 95% completion with one overdue task misses Excellent and is
                // graded Good, because it is still ≥70%.
                txtC2Body.Text = "• ⭐ ممتاز — نسبة إكمال ≥90% + لا يوجد تأخر\n  (يجب أن تكون المهام المتأخرة = 0)\n• 🟢 جيد — نسبة إكمال ≥70%\n• 🟡 مقبول — نسبة إكمال ≥50%\n• 🔴 ضعيف — نسبة إكمال <50%\n\nنسبة الإكمال ≠ متوسط الإنجاز:\n• الإكمال = عدد المهام المكتملة بالكامل (Done)\n• الإنجاز = متوسط نسب الإنجاز لكل المهام";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• فلتر بالمشروع لمقارنة أداء الفريق في مشروع محدد\n• 'كل المشاريع' يعطي نظرة شاملة على الأداء الكلي\n• الموظف بتأخر عالي يحتاج متابعة خاصة\n• اطبع واستخدم في اجتماعات تقييم الأداء\n• مرتب من الأكثر إنجازاً للأقل";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Employee Performance Help";
                txtHelpSubtitle.Text = "Employee task performance report";
                txtC1Title.Text = "What does it show?";
                txtC1Body.Text = "• One row per employee with assigned tasks\n• Number of projects participated in\n• Tasks: total + done + working + overdue\n• Completion rate = done ÷ total × 100\n• Hours: actual/estimated (cumulative)\n• Average completion % (AVG of completion_pct)\n• Auto-calculated grade with colors\n• Sorted by most completed first";
                txtC2Title.Text = "Grading System";
                txtC2Body.Text = "• ⭐ Excellent — completion ≥90% + zero overdue\n  (overdue tasks must be exactly 0)\n• 🟢 Good — completion ≥70%\n• 🟡 Fair — completion ≥50%\n• 🔴 Poor — completion <50%\n\nCompletion rate ≠ Average progress:\n• Completion = fully Done tasks count\n• Progress = average of all task completion_pct";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Filter by project for team comparison\n• 'All Projects' gives overall performance view\n• High overdue employees need special follow-up\n• Print for performance review meetings\n• Sorted from highest completion to lowest";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

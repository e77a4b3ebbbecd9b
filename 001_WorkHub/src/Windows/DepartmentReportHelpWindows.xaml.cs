/*
 * Shows a help dialog on the department performance report, worded in Arabic or English and
 * coloured for dark or light mode. The constructor creates the controls, records the language code
 * and copies the app's current theme flag. It then has ApplyLanguage write the four card titles
 * and bodies plus the OK caption, and has ApplyTheme set the brushes. Because ApplyTheme is
 * public, the dialog can be re-themed while open; its two buttons only close it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Work_Hub.Windows
{
    public partial class DepartmentReportHelpWindows : Window
    {
        /// <summary>
        /// Selects the text set: 0 gives Arabic and right-to-left layout, and any other value, such
        /// as 1 or 3, gives English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Mirrors the theme last passed to ApplyTheme, which uses it to pick the card brush.
        /// </summary>
        private bool _isDarkMode;

        public DepartmentReportHelpWindows(int language = 0)
        {
            // The controls that ApplyLanguage and ApplyTheme set are created by this call, so
            // moving it below them would cause null references.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode; // قراءة الثيم الحالي
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers close with DialogResult unset, so the dialog reports no choice to its
        /// caller.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            // Recorded before the branch so the later card brush uses the same mode.
            _isDarkMode = isDarkMode;

            // ✅ تحديث DynamicResource العام
            if (isDarkMode)
            {
                // These keys are replaced in this window's own resources, so dynamic lookups
                // inside the window update while other windows keep their colours.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // Light mode takes the shared white brush in place of a parsed colour.
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // تحديث مباشر للبطاقات
            var cardBg = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // Cards are also given a local Background, which overrides any resource-based value;
            // the brush equals the CardBackgroundBrush entry for that mode.
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Turns a hex colour string into a fresh SolidColorBrush per call; an invalid string makes
        /// ColorConverter throw, and every caller here passes a literal.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Exact test for 0; every other language code shows the English text.
            if (_language == 0)
            {
                // Applied at window level so all child elements inherit the mirrored layout unless
                // they set their own.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير القسم";
                txtHelpSubtitle.Text = "دليل تقرير أداء القسم";
                txtC1Title.Text = "نظرة عامة";
                txtC1Body.Text = "• تقرير شامل لقسم واحد يجمع نوعين من الأهداف\n• أهداف الموظفين: الأهداف الفردية لكل موظف في القسم\n• أهداف القسم: الأهداف على مستوى القسم ككل\n• يعرض بطاقة بيانات القسم (المدير، عدد الموظفين، إجمالي الأهداف)";
                txtC2Title.Text = "التبويبات";
                txtC2Body.Text = "• 👥 أهداف الموظفين: يعرض كل أهداف موظفي القسم\n• 🏢 أهداف القسم: يعرض الأهداف على مستوى القسم\n• التبديل بينهم بالضغط على التبويب المطلوب\n• الإحصائيات تشمل كلا النوعين معاً";
                txtC3Title.Text = "الطباعة";
                txtC3Body.Text = "• يطبع التبويب المعروض حالياً (موظفين أو قسم)\n• التقرير يُطبع بالعرض (Landscape) مع 7 أعمدة\n• يتضمن اسم القسم والمدير وملخص إحصائي\n• الأهداف المتأخرة بالأحمر والمكتملة بالأخضر";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• اطبع تقرير لكل قسم على حدة لمقارنة الأداء\n• شريط التقدم يعكس متوسط كل الأهداف (موظفين + قسم)\n• استخدم مع تقرير الأداء الفردي لتفصيل أدق\n• مناسب لاجتماعات مراجعة أداء الأقسام";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Set explicitly so the English text reads left to right.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Department Report Help";
                txtHelpSubtitle.Text = "Department performance report guide";
                txtC1Title.Text = "Overview";
                txtC1Body.Text = "• Comprehensive report for one department with two goal types\n• Employee Goals: individual goals for each dept employee\n• Dept Goals: goals at the department level\n• Shows dept profile card (manager, employee count, total goals)";
                txtC2Title.Text = "Tabs";
                txtC2Body.Text = "• 👥 Employee Goals: shows all goals of dept employees\n• 🏢 Dept Goals: shows department-level goals\n• Switch by clicking the desired tab\n• Statistics cover both types combined";
                txtC3Title.Text = "Printing";
                txtC3Body.Text = "• Prints the currently displayed tab (employees or dept)\n• Report prints in Landscape mode with 7 columns\n• Includes dept name, manager and statistical summary\n• Overdue goals in red, completed in green";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Print a report for each department to compare performance\n• Progress bar reflects average of all goals (emp + dept)\n• Use with Individual Report for more detail\n• Suitable for department performance review meetings";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

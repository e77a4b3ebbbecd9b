/*
 * Builds the help window for the employees-by-department screen entirely in its constructor. After
 * InitializeComponent creates the named controls, a language code of 0 fills the title, subtitle,
 * OK caption and three label/body section pairs with Arabic text in right-to-left layout. Any
 * other value fills the same controls with English text in left-to-right layout. No language field
 * is kept, so the text cannot be reapplied after construction. ApplyTheme is a separate public
 * call that writes dark-palette brushes into the window's resources, and both buttons close the
 * window.
 */
using System.Windows;
namespace Work_Hub.Windows
{
    public partial class EmployeesByDeptHelpWindow : Window
    {
        /// <summary>
        /// The default argument of 0 means a window created without arguments shows Arabic.
        /// </summary>
        public EmployeesByDeptHelpWindow(int language = 0)
        {
            // InitializeComponent has to come before any text assignment, because the named
            // controls such as txtTitle and lblS1 do not exist until it runs.
            InitializeComponent();
            // Only the exact value 0 selects Arabic; 1, negatives and any other number all take
            // the English branch.
            if (language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - حسب القسم";
                txtSubtitle.Text = "دليل استخدام شاشة الأقسام";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                // The body describes the stat cards on the department screen: active employees
                // over a total that includes inactive ones, department count, and largest and
                // smallest departments. If those cards change, this text and the English text must
                // be edited together.
                txtS1.Text = "شاشة الموظفين حسب القسم تعرض الهيكل التنظيمي بشكل مرئي.\n\n" +
                    "كل قسم يظهر كمجموعة قابلة للطي/الفتح (Expander) بلون مميز.\n" +
                    "داخل كل قسم تظهر قائمة الموظفين مع الأحرف الأولى والوظيفة والحالة.\n\n" +
                    "البطاقات الإحصائية تعرض: الموظفين النشطين (وتحتهم الإجمالي شاملًا غير النشطين)، عدد الأقسام، وأكبر قسم وأصغر قسم مع عدد موظفي كل منهما واسمه.";

                lblS2.Text = "البحث والتحكم";
                txtS2.Text = "🔍 البحث يُفلتر الموظفين فورياً بالاسم أو الكود أو الجوال أو اسم القسم\n" +
                    "🏢 قائمة الأقسام تعرض قسماً واحداً\n" +
                    "🖨\uFE0F الطباعة تشمل الموظفين المعروضين حسب البحث والفلاتر\n" +
                    "⬇\uFE0F فتح الكل — يفتح جميع مجموعات الأقسام\n" +
                    "⬆\uFE0F إغلاق الكل — يغلق جميع المجموعات\n\n" +
                    "الموظفون بدون قسم يظهرون في مجموعة \"بدون قسم\"\n" +
                    "كل قسم يعرض عدد الموظفين كشارة.";

                lblS3.Text = "نصائح مفيدة";
                // The last tip states the tie rule for largest and smallest department: the "no
                // department" group is excluded, and the first tied department is shown with the
                // count of the others.
                txtS3.Text = "💡 انقر على أي موظف لفتح ملفه الشخصي\n" +
                    "💡 كل قسم له لون مختلف من تدرجات البنفسجي\n" +
                    "💡 البحث يعمل فورياً أثناء الكتابة\n" +
                    "💡 الأقسام مرتبة أبجدياً\n" +
                    "💡 \"أكبر قسم\" و\"أصغر قسم\" يُحسبان من الأقسام الفعلية دون مجموعة \"بدون قسم\"، وعند التساوي يظهر أول قسم مع عدد الأقسام المساوية وتظهر أسماؤها عند الوقوف عليه";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - By Department";
                txtSubtitle.Text = "Department View Guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                // The English branch fills the same six text controls and the OK button as the
                // Arabic branch. A control set in only one branch keeps its XAML text in the other
                // language.
                txtS1.Text = "Employees By Department shows the organizational structure visually.\n\n" +
                    "Each department appears as a collapsible group (Expander) with a unique color.\n" +
                    "Inside each group, employees show with initials, job title, and status.\n\n" +
                    "Stat cards show: active employees (with the total including inactive below them), department count, and the largest and smallest departments with their names and employee counts.";

                lblS2.Text = "Search & Controls";
                txtS2.Text = "🔍 Search filters instantly by name, code, mobile or department name\n" +
                    "🏢 The department list shows a single department\n" +
                    "🖨\uFE0F Printing includes the employees shown by the search and filters\n" +
                    "⬇\uFE0F Expand All — opens all department groups\n" +
                    "⬆\uFE0F Collapse All — closes all groups\n\n" +
                    "Employees without department appear in 'No Department' group\n" +
                    "Each department shows employee count badge.";

                lblS3.Text = "Helpful Tips";
                txtS3.Text = "💡 Click any employee to open their profile\n" +
                    "💡 Each department has a unique indigo shade\n" +
                    "💡 Search works instantly as you type\n" +
                    "💡 Departments sorted alphabetically\n" +
                    "💡 'Largest Dept' and 'Smallest Dept' count actual departments only, excluding 'No Department'. On a tie, the first department shows with the number of others, and hovering lists them all";
            }
        }

        /// <summary>
        /// Uses the same five brush keys and dark colour values as
        /// EmployeeProfileHelpWindow.ApplyTheme, so both help windows share one key scheme for
        /// their themed brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }
        /// <summary>
        /// Both handlers only call Close, and DialogResult is never set, so a ShowDialog caller
        /// gets false from either button.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { Close(); }
        private void BtnOK_Click(object s, RoutedEventArgs e) { Close(); }
    }
}

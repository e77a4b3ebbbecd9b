/*
 * A help dialog for the headcount report, shown in Arabic or English, that sets all its texts
 * directly in the constructor without keeping the language code. ApplyTheme, if the caller uses
 * it, replaces five resource brushes with a dark palette; the buttons only close the window.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class HeadcountHelpWindow : Window
    {
        /// <summary>
        /// The default of 0 gives Arabic. InitializeComponent has to run before any of the named
        /// controls (txtTitle, lblS1, txtS1 and so on) below are assigned, because it is what
        /// creates them.
        /// </summary>
        public HeadcountHelpWindow(int language = 0)
        {
            InitializeComponent();
            // Only 0 selects the Arabic branch. Any other value, for example 1 or -1, gives
            // English.
            if (language == 0)
            {
                // Set on the window, so every child control inherits right-to-left layout.
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - تقرير القوى العاملة";
                txtSubtitle.Text = "Headcount Report";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                // The help text lists its paragraphs with \n\n separators, which display as blank
                // lines between them.
                txtS1.Text = "تقرير القوى العاملة يقدم لوحة إحصائية شاملة عن توزيع الموظفين.\n\n5 بطاقات KPI: إجمالي، نشط (مع نسبة)، غير نشط، ذكور، إناث.\n\nأقسام بصرية تعرض أشرطة ملونة مع العدد والنسبة لكل فئة، وأسفل كل قسم صف «الإجمالي».\n\nتعرض بطاقات «إجمالي الموظفين» و«نشط» و«غير نشط» عدد الذكور والإناث في كل منها. ولعرض هذا التفصيل لكل صف وفي الطباعة، فعّل خيار «عرض الذكور والإناث حسب الحالة».\n\nخيار «النشطون فقط» مفعّل تلقائيًا: تُحسب الأشرطة والنسب وصفوف «الإجمالي» وكارتا الذكور والإناث والطباعة على الموظفين النشطين. ألغِ تحديده لتشمل غير النشطين أيضًا. أما كروت «إجمالي الموظفين» و«نشط» و«غير نشط» فتعرض دائمًا كل السجلات.";
                lblS2.Text = "أقسام التقرير";
                txtS2.Text = "🏢 حسب القسم — توزيع الموظفين على أقسام الشركة\n🏗\uFE0F حسب المشروع — توزيع الموظفين حسب آخر تعيين نشط على المشاريع، ومن لا تعيين نشطًا له يظهر تحت «بدون مشروع». يظهر هذا القسم عند وجود موظف واحد على الأقل معيَّن على مشروع\n🏬 حسب الفرع — توزيع على الفروع المختلفة\n🌍 حسب الجنسية — تنوع الجنسيات\n💼 حسب المسمى الوظيفي — توزيع المسميات\n\nكل قسم يعرض أشرطة بصرية ملونة مرتبة تنازلياً مع النسبة المئوية.";
                lblS3.Text = "التصدير";
                txtS3.Text = "📥 زر التصدير يحفظ التقرير كاملاً كملف نصي UTF-8 على سطح المكتب\n\nالملف يتضمن:\n— ملخص KPI (إجمالي، نشط، غير نشط، ذكور، إناث)\n— تفصيل كامل لكل قسم مع الأعداد والنسب\n\n💡 تاريخ التقرير يظهر في التذييل\n💡 الأشرطة تتناسب مع أعلى قيمة في كل قسم";
            }
            else
            {
                // Set explicitly so that English layout comes from the language code rather than
                // the XAML default.
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Headcount Report";
                txtSubtitle.Text = "Headcount Report Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "The Headcount Report provides a comprehensive statistical dashboard of employee distribution.\n\n5 KPI cards: Total, Active (with %), Inactive, Male, Female.\n\nVisual sections with colored bars showing count and percentage, with a Total row under each section.\n\nThe Total Employees, Active and Inactive cards show the male and female count of each. To show this split for every row and in print, enable \"Show Male/Female by Status\".\n\n\"Active only\" is on by default: bars, percentages, Total rows, the Male and Female cards and print are based on active employees. Clear it to include inactive employees as well. The Total Employees, Active and Inactive cards always cover all records.";
                lblS2.Text = "Report Sections";
                txtS2.Text = "🏢 By Department — Distribution across company departments\n🏗\uFE0F By Project — Distribution by each employee's latest active project assignment; employees with no active assignment appear under \"No Project\". This section appears when at least one employee is assigned to a project\n🏬 By Branch — Distribution across branches\n🌍 By Nationality — Nationality diversity\n💼 By Job Title — Job title distribution\n\nEach section shows colored bars sorted descending with percentage.";
                lblS3.Text = "Export";
                txtS3.Text = "📥 Export saves the full report as UTF-8 text file on desktop\n\nFile includes:\n— KPI summary (total, active, inactive, male, female)\n— Full breakdown for each section with counts and percentages\n\n💡 Report date shown in footer\n💡 Bars proportional to highest value in each section";
            }
        }

        /// <summary>
        /// Has only a dark branch. When isDarkMode is false the method does nothing, so the brushes
        /// declared in the XAML stay in use. Each new brush is stored in the window's own Resources
        /// and reaches only elements that look these keys up dynamically.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // ConvertFromString returns object, hence the cast to Color. A malformed hex
                // string would throw.
                this.Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both buttons close the dialog without setting DialogResult, so ShowDialog returns false
        /// either way.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { this.Close(); }
        private void BtnOK_Click(object s, RoutedEventArgs e) { this.Close(); }
    }
}

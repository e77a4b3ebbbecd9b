/*
 * Shows a help dialog for the training cost analysis screen, with all text set in the constructor
 * from a language code. The code lists cost KPIs, analysis sections and tips in either Arabic or
 * English, under three heading/body pairs plus a title, subtitle and OK caption. ApplyTheme can
 * then replace five named brushes with dark-palette ones. Both buttons close the window, and no
 * data is loaded or computed here.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class CostAnalysisHelpWindow
    {
        public CostAnalysisHelpWindow(int language = 0)
        {
            InitializeComponent();
            // Only 0 selects the Arabic, right-to-left version; any other integer gives English.
            if (language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - تحليل التكاليف";
                // The Arabic branch keeps an English subtitle, so the window always shows some
                // English text.
                txtSubtitle.Text = "Cost Analysis";
                ((System.Windows.Controls.ContentControl)btnOK).Content = "✓ موافق";

                lblS1.Text = "مؤشرات التكلفة";
                // These definitions are wording only. Read literally, a year with total_cost
                // 12,000 across 4 courses and 240 hours would show 3,000 per course and 50 per
                // hour.
                txtS1.Text = "7 مؤشرات KPI للتحليل المالي:\n" +
                    "💰 إجمالي التكلفة — مجموع total_cost لكل الدورات\n" +
                    "📚 متوسط تكلفة الدورة — إجمالي / عدد الدورات\n" +
                    "👤 تكلفة لكل موظف — إجمالي / عدد الموظفين الفريدين\n" +
                    "⏱️ تكلفة لكل ساعة — إجمالي / مجموع الساعات\n" +
                    "📋 عدد الدورات — في السنة المختارة\n" +
                    "🔺 أعلى تكلفة دورة — أغلى دورة فردية\n" +
                    "👥 موظفون مستفيدون — عدد فريد من المسجلين";

                lblS2.Text = "التحليلات التفصيلية";
                // The percentage colour bands and the "top 6" or "top 5" limits are only described
                // to the user. Nothing in this class applies them, so the wording must be kept in
                // step by hand.
                txtS2.Text = "5 أقسام تحليلية:\n\n" +
                    "🏢 التكلفة حسب القسم — جدول تفصيلي بـ:\n" +
                    "   الدورات، الموظفون، التكلفة، المتوسط/فرد، شريط النسبة %\n" +
                    "   ألوان: أخضر <20% | أصفر 20-40% | أحمر >40%\n\n" +
                    "🏫 التكلفة حسب المزوّد — أعلى 6 مزوّدين\n" +
                    "📅 التكلفة الشهرية — 12 شهر بأشرطة ملونة\n" +
                    "📂 التكلفة حسب التصنيف — أعلى 6 تصنيفات\n" +
                    "🔺 أعلى 5 دورات تكلفة — الأغلى أولاً";

                lblS3.Text = "نصائح";
                txtS3.Text = "💡 فلتر السنة لمقارنة تكاليف سنوات مختلفة\n" +
                    "💡 عمود % يوضح نصيب كل قسم من الإنفاق\n" +
                    "💡 متوسط التكلفة/موظف يكشف كفاءة الإنفاق\n" +
                    "💡 التصدير يشمل KPIs + جدول الأقسام\n" +
                    "💡 البيانات من training_courses.total_cost";
            }
            else
            {
                // The English branch mirrors the Arabic one section for section, so a wording
                // change in one language needs the matching change in the other.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Cost Analysis";
                txtSubtitle.Text = "Cost Analysis Guide";
                ((System.Windows.Controls.ContentControl)btnOK).Content = "✓ OK";

                lblS1.Text = "Cost Indicators";
                txtS1.Text = "7 KPIs for financial analysis:\n" +
                    "💰 Total Cost — sum of all course total_cost\n" +
                    "📚 Avg Cost/Course — total / course count\n" +
                    "👤 Cost/Employee — total / unique employees\n" +
                    "⏱️ Cost/Hour — total / total hours\n" +
                    "📋 Course Count — in selected year\n" +
                    "🔺 Highest Course — most expensive single course\n" +
                    "👥 Benefited Employees — unique enrollment count";

                lblS2.Text = "Detailed Analytics";
                txtS2.Text = "5 analytical sections:\n\n" +
                    "🏢 Cost by Department — detailed table with:\n" +
                    "   Courses, employees, cost, avg/emp, % bar\n" +
                    "   Colors: green <20% | yellow 20-40% | red >40%\n\n" +
                    "🏫 Cost by Provider — top 6 providers\n" +
                    "📅 Monthly Cost — 12 months with colored bars\n" +
                    "📂 Cost by Category — top 6 categories\n" +
                    "🔺 Top 5 Most Expensive — highest cost first";

                lblS3.Text = "Tips";
                txtS3.Text = "💡 Year filter to compare costs across years\n" +
                    "💡 % column shows each dept's share of spending\n" +
                    "💡 Avg cost/employee reveals spending efficiency\n" +
                    "💡 Export includes KPIs + department table\n" +
                    "💡 Data from training_courses.total_cost";
            }
        }

        /// <summary>
        /// The brushes are built anew on each dark-mode call and replace any earlier entries under
        /// the same keys. Calling this with false does not restore previous colours.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both handlers call Close, so the OK button and the close button behave identically.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

/*
 * Shows a help dialog for the training summary dashboard. The constructor fills the title, the OK
 * caption and three labelled text sections from constant strings, in either Arabic or English. It
 * fixes the language and the layout direction once, when the window is built. ApplyTheme can later
 * swap dark brushes in under fixed resource keys. Both button handlers only close the window, so
 * the dialog keeps no state beyond its displayed text.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TrainSummaryHelpWindow : Window
    {
        /// <summary>
        /// A language of 0, which is also the default, selects Arabic with right-to-left layout.
        /// Every other value, such as 1 or -1, falls to the English branch.
        /// </summary>
        public TrainSummaryHelpWindow(int language = 0)
        {
            // This call must come first because it loads the XAML that creates txtTitle, btnOK and
            // the section blocks. Assigning those fields before it would hit null references.
            InitializeComponent();
            if (language == 0)
            {
                // FlowDirection is set on the window so that child elements inherit right-to-left
                // ordering. The subtitle stays in English in both branches.
                this.FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - ملخص التدريب";
                txtSubtitle.Text = "Training Summary";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "لوحة تحكم تنفيذية شاملة لأنشطة التدريب.\n\n6 مؤشرات KPI رئيسية:\n📚 إجمالي الدورات — كل الدورات في السنة\n✅ مكتمل — الدورات المنتهية\n👥 إجمالي المسجلين — مجموع enrolled_count\n⏱\uFE0F إجمالي الساعات — مجموع total_hours\n💰 إجمالي التكلفة — مجموع total_cost\n📈 نسبة الإنجاز — مكتمل / إجمالي × 100";
                lblS2.Text = "الرسوم البيانية";
                txtS2.Text = "6 أقسام تحليلية:\n\n📋 توزيع الحالات — أشرطة ملونة حسب كل حالة\n📅 التوزيع الشهري — 12 شهر بأشرطة ملونة مختلفة\n🏆 أعلى 5 دورات — مرتبة بعدد المسجلين مع ميداليات\n🏢 أعلى 5 أقسام — الأكثر نشاطاً في التدريب\n🏫 أعلى المزوّدين — أكثر مزوّدي التدريب تعاوناً\n📂 توزيع التصنيفات — أكثر التصنيفات دورات";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 فلتر السنة لمقارنة سنوات مختلفة\n💡 الميداليات 🥇🥈🥉 للترتيب\n💡 الأشرطة نسبية (أكبر قيمة = أطول شريط)\n💡 ألوان مختلفة لكل شهر وكل ترتيب\n💡 التصدير يشمل KPIs الرئيسية\n💡 الشاشة قابلة للتمرير لعرض كامل";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Summary";
                txtSubtitle.Text = "Training Summary Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Comprehensive executive dashboard for training activities.\n\n6 main KPI indicators:\n📚 Total Courses — all courses in the year\n✅ Completed — finished courses\n👥 Total Enrolled — sum of enrolled_count\n⏱\uFE0F Total Hours — sum of total_hours\n💰 Total Cost — sum of total_cost\n📈 Completion Rate — completed / total × 100";
                lblS2.Text = "Charts";
                txtS2.Text = "6 analytical sections:\n\n📋 Status Breakdown — colored bars per status\n📅 Monthly Distribution — 12 months with distinct colors\n🏆 Top 5 Courses — ranked by enrollment with medals\n🏢 Top 5 Departments — most active in training\n🏫 Top Providers — most collaborated providers\n📂 Category Breakdown — most popular categories";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 Year filter to compare different years\n💡 Medals 🥇🥈🥉 for ranking\n💡 Bars are proportional (largest = longest bar)\n💡 Distinct colors for each month and rank\n💡 Export includes main KPIs\n💡 Scrollable screen for full view";
            }
        }

        /// <summary>
        /// Only the dark case does anything. Passing false leaves the current brushes in place, so
        /// it does not restore light colours after an earlier dark call.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // ConvertFromString returns object, hence the cast to Color. Each key gets a new
                // brush stored in this window's own Resources dictionary.
                this.Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Close and OK do exactly the same thing, and neither sets DialogResult, so a caller
        /// cannot tell which button was pressed.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => this.Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => this.Close();
    }
}

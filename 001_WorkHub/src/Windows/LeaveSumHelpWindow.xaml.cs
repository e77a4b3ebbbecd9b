/*
 * Shows a fixed help dialog for the leave-summary screen. The constructor picks Arabic or English
 * once and fills the title, subtitle, three labelled sections and the OK caption from literal
 * strings. The window keeps no state of its own. ApplyTheme can later replace colour resources,
 * and both buttons simply close the window.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class LeaveSumHelpWindow : Window
    {
        public LeaveSumHelpWindow(int language = 0)
        {
            // InitializeComponent must run first because it creates the named elements such as
            // txtTitle and lblS1 that the following lines write into.
            InitializeComponent();
            // Only 0 selects Arabic with right-to-left layout; any other value, for example 1 or
            // -1, falls through to the English branch. The subtitle stays in English in both
            // branches.
            if (language == 0) { FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - ملخص الإجازات"; txtSubtitle.Text = "Leave Summary"; btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "لوحة تحليلية شاملة لإحصائيات الإجازات.\n\n6 مؤشرات KPI:\n📨 إجمالي الطلبات | ✅ معتمدة | ⏳ معلقة\n❌ مرفوضة | 📅 إجمالي الأيام | 👤 معدل/موظف\n\nفلتر السنة لمقارنة الأداء بين السنوات.";
                lblS2.Text = "التحليلات الثلاث";
                txtS2.Text = "🏢 حسب القسم:\nتوزيع الطلبات والأيام لكل قسم مع شريط نسبي (%).\nيساعد في تحديد الأقسام الأكثر استخداماً للإجازات.\n\n🏷️ حسب النوع:\nتوزيع الطلبات حسب نوع الإجازة مع دائرة ملونة.\nيبين أكثر أنواع الإجازات طلباً.\n\n📈 الاتجاه الشهري:\n12 شهراً مع عدد الطلبات والأيام وشريط بصري.\nيكشف أنماط الإجازات الموسمية.";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 قارن بين السنوات لكشف الاتجاهات\n💡 الأشرطة البصرية تسهّل المقارنة السريعة\n💡 معدل/موظف = إجمالي الأيام ÷ عدد الموظفين\n💡 التصدير يشمل الـ KPIs + الجداول الثلاثة\n💡 البيانات من leave_requests المعتمدة\n💡 مفيد لتقارير HR الشهرية والسنوية"; }
            else { FlowDirection = FlowDirection.LeftToRight;
                // The English branch writes the same nine texts as the Arabic one, with
                // left-to-right layout, so the choice of language decides every visible string.
                txtTitle.Text = "Help - Leave Summary"; txtSubtitle.Text = "Leave Summary Guide"; btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Comprehensive analytics dashboard for leave statistics.\n\n6 KPI indicators:\n📨 Total Requests | ✅ Approved | ⏳ Pending\n❌ Rejected | 📅 Total Days | 👤 Avg/Employee\n\nYear filter to compare performance across years.";
                lblS2.Text = "Three Analytics";
                txtS2.Text = "🏢 By Department:\nRequests and days distribution per dept with bar (%).\nHelps identify departments with highest leave usage.\n\n🏷️ By Type:\nDistribution by leave type with colored circle.\nShows most requested leave types.\n\n📈 Monthly Trend:\n12 months with requests, days, and visual bar.\nReveals seasonal leave patterns.";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 Compare years to spot trends\n💡 Visual bars enable quick comparison\n💡 Avg/Employee = Total Days ÷ Employee Count\n💡 Export includes KPIs + all 3 tables\n💡 Data from approved leave_requests\n💡 Useful for monthly/annual HR reports"; }
        }
        /// <summary>
        /// When isDarkMode is true, this replaces five brush entries in this window's own resource
        /// dictionary with dark slate colours. With false it changes nothing, so the window keeps
        /// the brushes it already had. The constructor does not call this method, so the dark look
        /// appears only if the code that opens the window calls it.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) { if (isDarkMode) {
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B")); Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155")); Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A")); Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9")); Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1")); } }
        /// <summary>
        /// The close button and the OK button end the dialog in the same way, and neither sets a
        /// dialog result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close(); }
}

/*
 * Shows a fixed three-section help dialog for the leave-policy settings screen, filling every
 * label in the constructor from the language code: 0 gives Arabic right-to-left text, and any
 * other value gives English left-to-right. Unlike the other help windows here, it keeps no fields
 * and does not read App.IsDarkMode, so it shows whatever look the XAML defines until a caller
 * invokes ApplyTheme. Both buttons only close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class LeavePolicyHelpWindow : Window
    {
        public LeavePolicyHelpWindow(int language = 0)
        {
            // Must run before the text is set, since it creates the named controls such as
            // txtTitle and lblS1.
            InitializeComponent();
            // Arabic branch; each section gets a heading in lblS1 to lblS3 and its body in txtS1
            // to txtS3, with \n breaking lines and blank lines between groups.
            if (language == 0) { FlowDirection = FlowDirection.RightToLeft; txtTitle.Text = "مساعدة - سياسات الإجازات"; txtSubtitle.Text = "Leave Policies"; btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة"; txtS1.Text = "شاشة إعداد سياسات الإجازات — تحدد القواعد لكل نوع إجازة.\n\nكل سياسة مرتبطة بـ leave_types عبر leave_type_id.\nيمكن إنشاء سياسات متعددة لنفس النوع (مثلاً: سياسة للمديرين وسياسة للموظفين).\n\n4 مؤشرات KPI:\n📋 إجمالي السياسات | ✅ نشطة | 📊 تراكمية | 💰 قابلة للصرف\n\nجدول يسار + نموذج يمين (Settings-Style).\nنقر صف = تعبئة النموذج للتعديل.";
                lblS2.Text = "حقول السياسة"; txtS2.Text = "📌 كود + اسم عربي/إنجليزي\n🏷\uFE0F نوع الإجازة — مرتبط بجدول leave_types\n📅 الاستحقاق السنوي — عدد الأيام (مثل 30 يوم)\n\n⚙\uFE0F طريقة الاستحقاق:\n— سنوي: يُمنح كامل بداية السنة\n— شهري: يُمنح تدريجياً كل شهر\n— فوري: يُمنح فور التعيين\n— نسبي (Pro-Rata): حسب مدة الخدمة\n\n📊 تكرار الاستحقاق: سنوي / شهري / ربع سنوي\n🔄 أقصى ترحيل — carry_forward_max\n💰 أقصى صرف — encashment_max_days\n📅 أدنى خدمة — أشهر قبل الأحقية\n✅ مسموح بالتجربة | 💰 قابل للصرف | ✅ نشط";
                lblS3.Text = "نصائح"; txtS3.Text = "💡 أنشئ أنواع الإجازات أولاً في شاشة Leave Types\n💡 يمكن ربط سياسات مختلفة بنفس النوع\n💡 الاستحقاق التراكمي مناسب لقوانين العمل الخليجية\n💡 الصرف (Encashment) = تحويل الرصيد لمبلغ مالي\n💡 الترحيل = نقل الرصيد المتبقي للسنة التالية\n💡 أدنى خدمة يمنع طلب الإجازة قبل المدة المحددة"; }
            else { FlowDirection = FlowDirection.LeftToRight; txtTitle.Text = "Help - Leave Policies"; txtSubtitle.Text = "Leave Policies Guide"; btnOK.Content = "✓ OK";
                // The English branch sets the same nine controls as the Arabic one, so any control
                // added to one branch needs text in the other.
                lblS1.Text = "Overview"; txtS1.Text = "Settings screen for configuring leave policies per leave type.\n\nEach policy is linked to leave_types via leave_type_id.\nMultiple policies can exist for the same type (e.g., managers vs staff).\n\n4 KPI indicators:\n📋 Total Policies | ✅ Active | 📊 Accrual-Based | 💰 Encashable\n\nGrid on left + form on right (Settings-Style).\nClick row = fills form for editing.";
                lblS2.Text = "Policy Fields"; txtS2.Text = "📌 Code + Arabic/English name\n🏷\uFE0F Leave Type — linked to leave_types table\n📅 Annual Entitlement — days count (e.g., 30 days)\n\n⚙\uFE0F Accrual Method:\n— Annual: full grant at year start\n— Monthly: gradual monthly grant\n— Immediate: granted upon hiring\n— Pro-Rata: based on service length\n\n📊 Accrual Frequency: yearly / monthly / quarterly\n🔄 Max Carry Forward — carry_forward_max\n💰 Max Encashment — encashment_max_days\n📅 Min Service — months before eligibility\n✅ Probation Allowed | 💰 Encashable | ✅ Active";
                lblS3.Text = "Tips"; txtS3.Text = "💡 Create Leave Types first in the Leave Types screen\n💡 Multiple policies can link to the same leave type\n💡 Accrual-based is suitable for GCC labor laws\n💡 Encashment = converting balance to cash payment\n💡 Carry Forward = transferring remaining to next year\n💡 Min Service prevents leave requests before specified period"; }
        }
        /// <summary>
        /// Only a dark branch exists: true replaces the five brush keys in this window's resources
        /// with brushes parsed from hex strings, while false changes nothing and leaves the current
        /// brushes in place. Its dark palette uses different values from the other help windows,
        /// for example #334155 for cards.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) { if (isDarkMode) { Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B")); Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155")); Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A")); Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9")); Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1")); } }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

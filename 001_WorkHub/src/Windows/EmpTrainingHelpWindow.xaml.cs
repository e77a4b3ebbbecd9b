/*
 * Shows a bilingual help dialog for the single-employee training screen and fills every caption
 * and body text from code. The constructor chooses one of two fixed text sets by its language
 * argument and sets the layout direction to match. ApplyTheme may then switch the window to a dark
 * palette, and both buttons just close it. Nothing is read from a database; the table and column
 * names appear only inside the help strings.
 */
using System.Windows;
namespace Work_Hub.Windows;
public partial class EmpTrainingHelpWindow : Window {
    /// <summary>
    /// A language of 0, which is the default, selects the Arabic text; any other value, negative
    /// ones included, falls to the English branch, so 1 and 7 both give English.
    /// </summary>
    public EmpTrainingHelpWindow(int language = 0) {
        // This call must run before the assignments below, because it creates txtTitle, lblS1 and
        // the other named elements from the markup; touching them earlier would find them unset.
        InitializeComponent();
        // FlowDirection is an inherited property, so setting it on the window mirrors the whole
        // element tree right-to-left for the Arabic text.
        if (language == 0) { FlowDirection = FlowDirection.RightToLeft;
            // The subtitle stays in English even in the Arabic branch.
            txtTitle.Text = "مساعدة - سجل تدريب الموظف"; txtSubtitle.Text = "Employee Training";
            btnOK.Content = "✓ موافق";
            // ملف فردي
            lblS1.Text = "ملف تدريب فردي";
            txtS1.Text = "شاشة مخصصة لعرض السجل التدريبي لموظف واحد.\n\n👤 اختر الموظف من القائمة المنسدلة (بحث بالاسم أو الرقم)\nيعرض: الاسم، القسم، الوظيفة\n\nيمكن فتحها من بروفايل الموظف بتمرير emp_id\nأو فتحها مستقلة واختيار الموظف يدوياً.\n\nالبيانات من training_enrollments مرتبطة بـ training_courses.";
            // KPIs
            lblS2.Text = "المؤشرات والتحليلات";
            txtS2.Text = "6 مؤشرات KPI:\n📚 إجمالي الدورات المسجل بها\n✅ الدورات المكتملة\n⏱️ إجمالي ساعات التدريب\n📜 الشهادات المحصلة (مكتملة + certification_provided)\n💰 إجمالي تكلفة التدريب\n📈 نسبة إتمام الدورات\n\nاللوحة الجانبية:\n📂 توزيع التصنيفات — أشرطة ملونة\n📅 الجدول الزمني — تقدم كل سنة بشريط";
            // نصائح
            lblS3.Text = "نصائح";
            txtS3.Text = "💡 الجدول يعرض: الدورة، المزوّد، التاريخ، الساعات، الشهادة، الحالة\n💡 4 ألوان حالة: مخطط 🔵، جاري 🟡، مكتمل 🟢، ملغي 🔴\n💡 📜 أيقونة شهادة تظهر للدورات التي تمنح شهادة\n💡 التصدير يشمل KPIs + جدول الدورات كاملاً\n💡 الشريط الزمني يعرض آخر 6 سنوات";
        }
        else { FlowDirection = FlowDirection.LeftToRight;
            txtTitle.Text = "Help - Employee Training"; txtSubtitle.Text = "Employee Training Guide";
            btnOK.Content = "✓ OK";
            lblS1.Text = "Individual Training Profile";
            txtS1.Text = "Dedicated screen for a single employee's training record.\n\n👤 Select employee from dropdown (search by name/number)\nDisplays: name, department, job title\n\nCan be opened from employee profile by passing emp_id\nOr opened standalone to select manually.\n\nData from training_enrollments joined with training_courses.";
            lblS2.Text = "KPIs & Analytics";
            txtS2.Text = "6 KPI indicators:\n📚 Total enrolled courses\n✅ Completed courses\n⏱️ Total training hours\n📜 Certificates earned (completed + certification_provided)\n💰 Total training cost\n📈 Course completion rate\n\nSide panel:\n📂 Category breakdown — colored bars\n📅 Timeline — yearly progress bars";
            lblS3.Text = "Tips";
            txtS3.Text = "💡 Table shows: course, provider, date, hours, certificate, status\n💡 4 status colors: Planned 🔵, InProgress 🟡, Completed 🟢, Cancelled 🔴\n💡 📜 Certificate icon for courses with certification_provided\n💡 Export includes KPIs + full course table\n💡 Timeline shows last 6 years";
        }
    }
    /// <summary>
    /// Only a true argument changes anything; false leaves the brushes the window already has.
    /// Writing these keys into the window's own Resources shadows entries with the same keys at
    /// application level for lookups from inside this window. Each call builds fresh brush objects
    /// from the hex strings.
    /// </summary>
    public void ApplyTheme(bool isDarkMode) { if (isDarkMode) { Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
            Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
            Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
            Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
            Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1")); } }
    /// <summary>
    /// The close and OK buttons do the same thing; neither sets DialogResult, so a caller cannot
    /// tell which one was pressed.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
}

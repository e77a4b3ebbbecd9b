/*
 * Shows a bilingual help dialog for the history of decided training requests, with all labels and
 * body text set in code. The constructor selects the Arabic or English strings by its language
 * argument and sets the layout direction. ApplyTheme can switch to dark colours through the small
 * ToBrush helper. Both buttons close the window. The KPIs, filters and paging in the text describe
 * another screen; no data is loaded here.
 */
using System.Windows;
namespace Work_Hub.Windows;
public partial class TrainingApprovalsHelpWindow : Window
{
    /// <summary>
    /// Only 0, the default, selects Arabic; every other value, including negative numbers, selects
    /// English.
    /// </summary>
    public TrainingApprovalsHelpWindow(int language = 0)
    {
        // Must run before any text is assigned, since it creates the named elements such as
        // txtTitle and lblS1 from the markup.
        InitializeComponent();
        // The window's FlowDirection is inherited by its children, so the Arabic layout is
        // mirrored as a whole.
        if (language == 0) { FlowDirection = FlowDirection.RightToLeft;
            // The subtitle remains in English even when the rest of the text is Arabic.
            txtTitle.Text = "مساعدة - سجل الموافقات"; txtSubtitle.Text = "Training Approvals";
            btnOK.Content = "✓ موافق";
            lblS1.Text = "نظرة عامة";
            txtS1.Text = "شاشة سجل الموافقات تعرض جميع الطلبات التي تم البت فيها (موافق أو مرفوض).\n\n5 مؤشرات KPI:\n— الإجمالي: عدد جميع القرارات المتخذة 📊\n— موافق عليه: الطلبات التي تمت الموافقة عليها ✅\n— مرفوض: الطلبات المرفوضة ❌\n— نسبة الموافقة: نسبة الموافقات من الإجمالي 📈\n— تكلفة الموافق: إجمالي تكلفة الطلبات الموافق عليها 💰\n\nاضغط على بطاقات KPI لتصفية حسب الحالة (موافق/مرفوض).";
            lblS2.Text = "أدوات البحث والتصفية";
            txtS2.Text = "🔍 بحث بالاسم أو رقم الطلب أو اسم الدورة\n🏢 فلتر القسم: لمراجعة موافقات قسم محدد\n👤 فلتر المعتمد: لمراجعة قرارات معتمد محدد\n📊 اضغط على بطاقة KPI: تصفية سريعة حسب الحالة\n🔄 زر إعادة التعيين: لمسح جميع الفلاتر\n\nالجدول مرتب حسب تاريخ القرار (الأحدث أولاً).\nيعرض: رقم الطلب، الموظف، القسم، الدورة، التكلفة،\nتاريخ الطلب، تاريخ القرار، اسم المعتمد، والقرار.";
            lblS3.Text = "نصائح";
            txtS3.Text = "💡 استخدم التصدير لمشاركة سجل القرارات مع الإدارة\n💡 استخدم الطباعة لتقارير رسمية بالموافقات\n💡 فلتر المعتمد مفيد لمراجعة أداء المسؤولين\n💡 نسبة الموافقة تساعد في فهم سياسة التدريب\n💡 تكلفة الموافق تعطي صورة عن ميزانية التدريب الفعلية\n💡 التنقل بين الصفحات متوفر أسفل الشاشة";
        } else { FlowDirection = FlowDirection.LeftToRight;
            txtTitle.Text = "Help - Training Approvals"; txtSubtitle.Text = "Training Approvals Guide";
            btnOK.Content = "✓ OK";
            lblS1.Text = "Overview";
            txtS1.Text = "The Training Approvals screen shows all requests that have been decided on (Approved or Rejected).\n\n5 KPI indicators:\n— Total: Number of all decisions made 📊\n— Approved: Requests that were approved ✅\n— Rejected: Requests that were rejected ❌\n— Approval Rate: Percentage of approvals 📈\n— Approved Cost: Total cost of approved requests 💰\n\nClick KPI cards to filter by status (Approved/Rejected).";
            lblS2.Text = "Search & Filter Tools";
            txtS2.Text = "🔍 Search by name, request code, or course name\n🏢 Department filter: Review approvals for a specific dept\n👤 Approver filter: Review decisions by a specific approver\n📊 Click KPI card: Quick filter by status\n🔄 Reset button: Clear all filters\n\nTable is sorted by decision date (newest first).\nShows: Request code, Employee, Department, Course, Cost,\nRequest date, Decision date, Approver name, and Decision.";
            lblS3.Text = "Tips";
            txtS3.Text = "💡 Use Export to share decision history with management\n💡 Use Print for formal approval reports\n💡 Approver filter is useful for reviewing officer performance\n💡 Approval rate helps understand training policy\n💡 Approved cost gives insight into actual training budget\n💡 Page navigation is available at the bottom of the screen";
        }
    }
    /// <summary>
    /// With false the method returns without touching Resources, so it does not reset a palette set
    /// by an earlier call.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        // These entries go into the window's own dictionary, so they override same-key application
        // resources for this window only. Each call replaces the stored brushes with new
        // instances.
        if (isDarkMode) {
            Resources["WindowBackgroundBrush"] = ToBrush("#1E293B");
            Resources["CardBackgroundBrush"] = ToBrush("#334155");
            Resources["FooterBackgroundBrush"] = ToBrush("#0F172A");
            Resources["TitleForegroundBrush"] = ToBrush("#F1F5F9");
            Resources["TextForegroundBrush"] = ToBrush("#CBD5E1");
        }
    }
    /// <summary>
    /// ColorConverter.ConvertFromString returns object, so the result is cast to Color before the
    /// brush is built; a string it cannot parse would throw. Only the fixed strings above are
    /// passed in.
    /// </summary>
    private static System.Windows.Media.SolidColorBrush ToBrush(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
    /// <summary>
    /// Both buttons close the window without setting DialogResult, so they are interchangeable to
    /// the caller.
    /// </summary>
    private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
    private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();
}

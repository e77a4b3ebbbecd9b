/*
 * Shows a bilingual help dialog for the screen that enrolls employees in a course, with all text
 * assigned in code. The language argument picks the Arabic or English strings and the matching
 * layout direction. The caller may then apply a dark theme through ApplyTheme. Either button
 * closes the window. The steps, KPIs and table names in the text describe another screen; this
 * class runs no queries.
 */
using System.Windows;
namespace Work_Hub.Windows;
public partial class EnrollHelpWindow : Window {
    /// <summary>
    /// Only 0 means Arabic; every other integer produces the English text and left-to-right layout,
    /// so callers that pass 1 for English rely on that fallthrough.
    /// </summary>
    public EnrollHelpWindow(int language = 0) {
        // The named text blocks and buttons exist only after this call, so all assignments in both
        // branches depend on it running first.
        InitializeComponent();
        // Right-to-left direction set here flows down to every child, which flips column and
        // button order for the Arabic strings.
        if (language == 0) { FlowDirection = FlowDirection.RightToLeft;
            // The subtitle stays in English in both languages; only the title is translated.
            txtTitle.Text = "مساعدة - تسجيل الموظفين"; txtSubtitle.Text = "Enroll Employees";
            btnOK.Content = "✓ موافق";
            // خطوات التسجيل
            lblS1.Text = "خطوات التسجيل";
            txtS1.Text = "1️⃣ اختر الدورة من القائمة اليسرى\n   — يعرض فقط الدورات (مخطط / جاري)\n   — البحث بالاسم لتصفية الدورات\n\n2️⃣ حدد الموظفين بعلامة ☑️\n   — فلتر بالقسم أو البحث بالاسم/الرقم\n   — زر 'الكل' يحدد جميع الظاهرين\n\n3️⃣ اضغط 'تسجيل المحددين'\n   — يتم تسجيل batch دفعة واحدة\n   — يتم تحديث عداد المسجلين تلقائياً";
            // الاكتشاف
            lblS2.Text = "الاكتشاف التلقائي";
            txtS2.Text = "✅ الموظفون المسجلون مسبقاً يظهرون بعلامة ✅\n— لا يمكن تسجيلهم مرة أخرى\n— عمود 'مسجل' يوضح الحالة\n— زر 'الكل' يتخطى المسجلين مسبقاً\n\n📊 4 مؤشرات KPI:\n— الدورة المختارة\n— السعة القصوى (∞ إذا غير محددة)\n— عدد المسجلين حالياً\n— عدد المحددين الجدد للتسجيل";
            // نصائح
            lblS3.Text = "نصائح";
            txtS3.Text = "💡 يُسجل في training_enrollments بحالة 'Enrolled'\n💡 يتم تحديث enrolled_count في training_courses\n💡 فلتر القسم يساعد لتسجيل فريق كامل\n💡 التسجيل يتطلب تأكيد قبل التنفيذ\n💡 بعد التسجيل يتم تحديث القوائم تلقائياً";
        }
        else { FlowDirection = FlowDirection.LeftToRight;
            txtTitle.Text = "Help - Enroll Employees"; txtSubtitle.Text = "Enroll Employees Guide";
            btnOK.Content = "✓ OK";
            lblS1.Text = "Enrollment Steps";
            txtS1.Text = "1️⃣ Select a course from the left panel\n   — Shows only Planned / InProgress courses\n   — Search by name to filter\n\n2️⃣ Check employees with ☑️\n   — Filter by department or search by name/no.\n   — 'All' button selects all visible\n\n3️⃣ Click 'Enroll Selected'\n   — Batch enrollment in one operation\n   — Enrolled count updates automatically";
            lblS2.Text = "Auto-Detection";
            txtS2.Text = "✅ Already enrolled employees show ✅ icon\n— Cannot be enrolled again\n— 'Enrolled' column shows status\n— 'All' button skips already enrolled\n\n📊 4 KPI indicators:\n— Selected course name\n— Max capacity (∞ if unlimited)\n— Currently enrolled count\n— New employees selected for enrollment";
            lblS3.Text = "Tips";
            txtS3.Text = "💡 Records in training_enrollments with 'Enrolled' status\n💡 Updates enrolled_count in training_courses\n💡 Department filter helps enroll entire teams\n💡 Enrollment requires confirmation\n💡 Lists refresh automatically after enrollment";
        }
    }
    /// <summary>
    /// A false argument is a no-op and does not restore a light palette. The five keys are written
    /// into this window's resource dictionary, where they take precedence over same-named
    /// application resources for elements of this window. The casts are needed because
    /// ConvertFromString returns object.
    /// </summary>
    public void ApplyTheme(bool isDarkMode) { if (isDarkMode) { Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
            Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
            Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
            Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
            Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1")); } }
    /// <summary>
    /// Both buttons only call Close; no result value is set for the caller.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
}

/*
 * Shows a bilingual help dialog for the screen that lists pending training requests, with every
 * string set in code. The constructor fills three titled sections in Arabic or English, depending
 * on its argument, and sets the matching flow direction. ApplyTheme can later apply a dark
 * palette. Both buttons close the window. The dialog only displays text.
 */
using System.Windows;
namespace Work_Hub.Windows;
public partial class PendingApprHelpWindow : Window {
    /// <summary>
    /// A language of 0, the default, gives Arabic; any other value gives English.
    /// </summary>
    public PendingApprHelpWindow(int language = 0) {
        // The generated fields used below are null until this call builds the visual tree, so it
        // has to come first.
        InitializeComponent();
        // Setting FlowDirection once on the window is enough, because the value is inherited by
        // every element inside it.
        if (language == 0) { FlowDirection = FlowDirection.RightToLeft;
            // The subtitle is left in English in the Arabic branch.
            txtTitle.Text = "مساعدة - الطلبات المعلقة"; txtSubtitle.Text = "Pending Approvals";
            btnOK.Content = "✓ موافق";
            // نظرة عامة
            lblS1.Text = "نظرة عامة";
            txtS1.Text = "شاشة مخصصة للطلبات المعلقة فقط (Pending).\n\nمرتبة حسب الأولوية: عالي أولاً ثم عادي ثم منخفض.\n\n5 مؤشرات KPI:\n— إجمالي المعلق ⏳\n— أولوية عالية 🔴\n— أولوية عادية 🔵\n— التكلفة المقدرة الإجمالية 💰\n— عمر أقدم طلب 📅";
            // الإجراءات السريعة
            lblS2.Text = "الإجراءات السريعة";
            txtS2.Text = "✅❌ أزرار موافقة/رفض في كل صف — إجراء فوري!\n\nزر 'موافقة الكل' في الهيدر:\n— يوافق على جميع الطلبات المعروضة (بعد الفلترة)\n— مفيد لقسم كامل أو أولوية محددة\n— يطلب تأكيد قبل التنفيذ\n\nعمود 'أيام' يعرض عدد أيام الانتظار منذ تقديم الطلب.\nيُسجل المعتمِد وتاريخ الاعتماد تلقائياً.";
            // نصائح
            lblS3.Text = "نصائح";
            txtS3.Text = "💡 فلتر القسم لمراجعة طلبات فريق محدد\n💡 فلتر الأولوية لمعالجة العاجل أولاً\n💡 بحث بالاسم أو اسم الدورة\n💡 🎉 رسالة تهنئة عند عدم وجود طلبات معلقة\n💡 الشاشة تُحدّث تلقائياً بعد كل إجراء";
        }
        else { FlowDirection = FlowDirection.LeftToRight;
            txtTitle.Text = "Help - Pending Approvals"; txtSubtitle.Text = "Pending Approvals Guide";
            btnOK.Content = "✓ OK";
            lblS1.Text = "Overview";
            txtS1.Text = "Dedicated screen for Pending requests only.\n\nSorted by priority: High first, then Normal, then Low.\n\n5 KPI indicators:\n— Total Pending ⏳\n— High Priority 🔴\n— Normal Priority 🔵\n— Total Estimated Cost 💰\n— Oldest Request Age 📅";
            lblS2.Text = "Quick Actions";
            txtS2.Text = "✅❌ Approve/Reject buttons on each row — instant action!\n\n'Approve All' button in header:\n— Approves all displayed requests (after filtering)\n— Useful for entire department or specific priority\n— Requires confirmation before execution\n\n'Days' column shows waiting days since submission.\nApprover and date logged automatically.";
            lblS3.Text = "Tips";
            txtS3.Text = "💡 Department filter to review specific team requests\n💡 Priority filter to handle urgent first\n💡 Search by name or course name\n💡 🎉 Celebration message when no pending requests\n💡 Screen auto-refreshes after each action";
        }
    }
    /// <summary>
    /// Nothing happens for false, so a window that was already switched to dark stays dark. For
    /// true, five fixed hex colours are parsed and stored under the window's own resource keys,
    /// which override application-level entries with the same keys inside this window.
    /// </summary>
    public void ApplyTheme(bool isDarkMode) { if (isDarkMode) { Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
            Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
            Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
            Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
            Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1")); } }
    /// <summary>
    /// Both handlers close the window without setting DialogResult, so they behave the same for the
    /// caller.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
}

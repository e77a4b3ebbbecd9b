/*
 * Shows a help window for the leave-balances screen as three labelled text sections, filled in
 * Arabic or English. The language is fixed once in the constructor and is not stored afterwards.
 * Colours stay as the XAML defines them unless a caller invokes ApplyTheme(true), which swaps in
 * dark brushes.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows;

public partial class LeaveBalHelpWindow : Window
{
    /// <summary>
    /// The language value is not kept in a field, so the text cannot be re-applied after
    /// construction. No theme is applied here either.
    /// </summary>
    public LeaveBalHelpWindow(int language = 0)
    {
        InitializeComponent();
        // Only 0 selects the right-to-left Arabic branch. Every other value falls through to
        // English with a left-to-right layout.
        if (language == 0)
        {
            FlowDirection = FlowDirection.RightToLeft;
            txtTitle.Text = "مساعدة - أرصدة الإجازات";
            // This subtitle is English even in the Arabic branch.
            txtSubtitle.Text = "Leave Balances";
            btnOK.Content = "✓ موافق";
            lblS1.Text = "نظرة عامة";
            txtS1.Text = "عرض أرصدة الإجازات لكل موظف حسب النوع والسنة.\n\nجدول leave_balances يحفظ:\n— المستحق (entitled) + المرحّل (carried) + التعديل\n— المستخدم (taken) + المعلق (pending)\n— المتبقي (remaining)\n\n5 مؤشرات: 👥 موظفون | 📋 مستحق | 📊 مستخدم | ✅ متبقي | ⏳ معلق\n\nفلتر السنة + القسم في الهيدر.";
            lblS2.Text = "الأعمدة والألوان";
            txtS2.Text = "أعمدة الجدول:\nالرقم | الموظف | النوع | مستحق | مرحّل | تعديل | مستخدم | معلق | متبقي\n\nالمتبقي ملوّن:\n🟢 أخضر = أكثر من 5 أيام (جيد)\n🟡 أصفر = 1-5 أيام (تحذير)\n🔴 أحمر = 0 أو أقل (نفد)\n\nالمعادلة:\nمتبقي = مستحق + مرحّل + تعديل - مستخدم";
            lblS3.Text = "نصائح";
            txtS3.Text = "💡 فلتر السنة للمقارنة بين السنوات\n💡 فلتر القسم لعرض قسم واحد\n💡 البحث بالاسم أو رقم الموظف\n💡 التصدير يشمل كل البيانات المفلترة\n💡 الأرصدة تتحدث تلقائياً مع الطلبات\n💡 المعلق = أيام طلبات بحالة Pending";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            txtTitle.Text = "Help - Leave Balances";
            txtSubtitle.Text = "Leave Balances Guide";
            btnOK.Content = "✓ OK";
            lblS1.Text = "Overview";
            txtS1.Text = "Display leave balances per employee by type and year.\n\nleave_balances table stores:\n— Entitled + Carried Forward + Adjustment\n— Taken + Pending\n— Remaining\n\n5 KPIs: 👥 Employees | 📋 Entitled | 📊 Taken | ✅ Remaining | ⏳ Pending\n\nYear + Department filters in header.";
            lblS2.Text = "Columns & Colors";
            txtS2.Text = "Grid columns:\nNo | Employee | Type | Entitled | Carried | Adjust | Taken | Pending | Remaining\n\nRemaining color-coded:\n🟢 Green = more than 5 days (good)\n🟡 Yellow = 1-5 days (warning)\n🔴 Red = 0 or less (exhausted)\n\nFormula:\nRemaining = Entitled + Carried + Adjustment - Taken";
            lblS3.Text = "Tips";
            txtS3.Text = "💡 Year filter to compare across years\n💡 Department filter for single dept view\n💡 Search by name or employee number\n💡 Export includes all filtered data\n💡 Balances auto-update with requests\n💡 Pending = days in Pending requests";
        }
    }

    /// <summary>
    /// There is only a dark branch. Passing false changes nothing, so the window keeps whatever
    /// brushes are currently in its resources.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        if (isDarkMode)
        {
            // Each line builds a new brush from a "#RRGGBB" string, and ColorConverter throws on a
            // malformed value.
            Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
            Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
            Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
            Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
            Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
        }
    }

    /// <summary>
    /// The close button and the OK button both simply close the window.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
}

/*
 * Shows a help window for the all-requests leave screen as four titled text cards, in one of two
 * languages and either a light or dark theme. The constructor stores the chosen language and reads
 * the app-wide dark-mode flag. It then fills every text block through ApplyLanguage and sets
 * colours through ApplyTheme. ApplyTheme is public, so an open window can be switched between
 * themes without being rebuilt. Both buttons only close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows;

public partial class LeaveAllRequestsHelpWindow : Window
{
    /// <summary>
    /// A value of 0 selects Arabic text with a right-to-left layout, and any other value selects
    /// English. It is kept in a field so that ApplyLanguage can read it.
    /// </summary>
    private int _language = 0;
    /// <summary>
    /// Holds the theme that was last applied. The constructor sets it first, and each ApplyTheme
    /// call then overwrites it.
    /// </summary>
    private bool _isDarkMode;

    public LeaveAllRequestsHelpWindow(int language = 0)
    {
        // This must run before anything else, because the named elements used below (txtHelpTitle,
        // card1 and so on) do not exist until the XAML is loaded.
        InitializeComponent();
        _language = language;
        // The theme is read only once, here. If the app theme changes later, the window follows
        // only when some caller invokes ApplyTheme.
        _isDarkMode = App.IsDarkMode;
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
    }

    private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

    /// <summary>
    /// Every call writes all five resource keys in either branch, so switching back and forth
    /// leaves no brush from the earlier theme behind.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            Resources["WindowBackgroundBrush"] = Body("#0F172A");
            Resources["CardBackgroundBrush"] = Body("#1E293B");
            Resources["FooterBackgroundBrush"] = Body("#1E293B");
            Resources["TitleForegroundBrush"] = Body("#F1F5F9");
            Resources["TextForegroundBrush"] = Body("#CBD5E1");
        }
        else
        {
            Resources["WindowBackgroundBrush"] = Body("#F8FAFC");
            Resources["CardBackgroundBrush"] = Brushes.White;
            Resources["FooterBackgroundBrush"] = Body("#F1F5F9");
            Resources["TitleForegroundBrush"] = Body("#1E293B");
            Resources["TextForegroundBrush"] = Body("#475569");
        }
        // Mirror card background to the card borders themselves.
        var cardBg = _isDarkMode ? Body("#1E293B") : Brushes.White;
        card1.Background = cardBg;
        card2.Background = cardBg;
        card3.Background = cardBg;
        card4.Background = cardBg;
    }

    /// <summary>
    /// Parses a "#RRGGBB" string into a new SolidColorBrush with full alpha, for example "#0F172A"
    /// gives R=0x0F, G=0x17, B=0x2A. ColorConverter throws if the string is not a valid colour.
    /// </summary>
    private SolidColorBrush Body(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    private void ApplyLanguage()
    {
        // RightToLeft mirrors the whole window's layout, and not only the text. The else branch
        // resets it to LeftToRight.
        if (_language == 0)
        {
            FlowDirection = FlowDirection.RightToLeft;
            txtHelpTitle.Text = "مساعدة جميع الطلبات";
            txtHelpSubtitle.Text = "دليل عرض وإدارة طلبات الإجازات";
            txtC1Title.Text = "البحث والفلترة";
            txtC1Body.Text = "• فلترة بالموظف، القسم، نوع الإجازة، الحالة\n• فلترة بنطاق التاريخ والسنة\n• بحث نصي في اسم الموظف، رقم الطلب، السبب\n• زر 'مسح' لإزالة جميع الفلاتر";
            txtC2Title.Text = "البطاقات والإحصائيات";
            txtC2Body.Text = "• بطاقات ملخص: إجمالي، معتمد، معلق، مرفوض، أيام\n• البطاقات تعرض إحصائيات كل الطلبات\n• الفوتر يعرض إحصائيات النتائج المفلترة\n• النقر المزدوج على صف لعرض التفاصيل";
            txtC3Title.Text = "الإجراءات المتاحة";
            txtC3Body.Text = "• 👁\uFE0F عرض: فتح تفاصيل الطلب\n• ✏\uFE0F تعديل: تعديل الطلبات المعلقة والمسودات فقط\n• 🗑\uFE0F حذف: حذف أي طلب غير معتمد\n• عند حذف طلب معلق يتم إرجاع الرصيد\n• عمود «بانتظار موافقة»: الخطوة الحالية واسم الموافِق للطلب المعلق (عند تفعيل سير الموافقات)\n• 🧭 حالة الموافقة: كل خطوات السير وما تم في كل خطوة";
            txtC4Title.Text = "التصدير والطباعة";
            txtC4Body.Text = "• تصدير CSV: تصدير النتائج المفلترة\n• طباعة: فتح معاينة الطباعة\n• الملف يدعم اللغة العربية (UTF-8)\n• يمكن إنشاء طلب جديد من زر 'طلب جديد'";
            btnOK.Content = "فهمت ✓";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            txtHelpTitle.Text = "All Requests Help";
            txtHelpSubtitle.Text = "Guide to viewing and managing leave requests";
            txtC1Title.Text = "Search & Filtering";
            txtC1Body.Text = "• Filter by employee, department, leave type, status\n• Filter by date range and year\n• Text search in employee name, code, reason\n• 'Clear' button removes all filters";
            txtC2Title.Text = "Cards & Statistics";
            txtC2Body.Text = "• Summary cards: total, approved, pending, rejected, days\n• Cards show all-data statistics\n• Footer shows filtered results statistics\n• Double-click a row to view details";
            txtC3Title.Text = "Available Actions";
            txtC3Body.Text = "• 👁\uFE0F View: open request details\n• ✏\uFE0F Edit: only pending and draft requests\n• 🗑\uFE0F Delete: any non-approved request\n• Deleting pending requests restores balance\n• 'Pending With' column: current step and approver of a pending request (when the approval workflow is enabled)\n• 🧭 Approval status: all workflow steps and what happened at each";
            txtC4Title.Text = "Export & Print";
            txtC4Body.Text = "• CSV Export: exports filtered results\n• Print: opens print preview\n• File supports Arabic (UTF-8)\n• Create new request via 'New Request' button";
            btnOK.Content = "Got it ✓";
        }
    }
}

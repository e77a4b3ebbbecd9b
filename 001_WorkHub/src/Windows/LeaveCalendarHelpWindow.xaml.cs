/*
 * Shows a help window for the leave-calendar screen as four titled text cards, covering
 * navigation, filtering, day details and printing. The constructor records the language and the
 * app-wide dark-mode flag. It then calls ApplyLanguage to set the text and flow direction, and
 * ApplyTheme to set the colours. ApplyTheme can be called again later to re-theme an open window.
 * The TB helper turns each hex colour string into a brush.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows;

public partial class LeaveCalendarHelpWindow : Window
{
    /// <summary>
    /// When this is 0, the window uses Arabic with a right-to-left layout. Any other value gives
    /// English.
    /// </summary>
    private int _language = 0;
    /// <summary>
    /// Tracks the current theme. ApplyTheme sets it before using it to pick the card colour.
    /// </summary>
    private bool _isDarkMode;

    public LeaveCalendarHelpWindow(int language = 0)
    {
        // The named text blocks and cards are created here, so both Apply methods depend on this
        // call coming first.
        InitializeComponent();
        _language = language;
        // The app flag is copied once. Later theme changes reach this window only through an
        // explicit ApplyTheme call.
        _isDarkMode = App.IsDarkMode;
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
    }

    private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

    /// <summary>
    /// Both branches replace the same five resource keys, so repeated calls with either value
    /// always leave a consistent set of brushes.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            Resources["WindowBackgroundBrush"] = TB("#0F172A");
            Resources["CardBackgroundBrush"] = TB("#1E293B");
            Resources["FooterBackgroundBrush"] = TB("#1E293B");
            Resources["TitleForegroundBrush"] = TB("#F1F5F9");
            Resources["TextForegroundBrush"] = TB("#CBD5E1");
        }
        else
        {
            Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
            Resources["CardBackgroundBrush"] = Brushes.White;
            Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
            Resources["TitleForegroundBrush"] = TB("#1E293B");
            Resources["TextForegroundBrush"] = TB("#475569");
        }
        // Mirror card background to the card borders
        var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
        card1.Background = cardBg;
        card2.Background = cardBg;
        card3.Background = cardBg;
        card4.Background = cardBg;
    }

    /// <summary>
    /// Returns a new SolidColorBrush on each call from a "#RRGGBB" string. For example, "#F8FAFC"
    /// gives R=0xF8, G=0xFA, B=0xFC at full opacity, and an invalid string makes ColorConverter
    /// throw.
    /// </summary>
    private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    private void ApplyLanguage()
    {
        // Setting FlowDirection on the window mirrors the layout of all its children. The English
        // branch sets it back to LeftToRight.
        if (_language == 0)
        {
            FlowDirection = FlowDirection.RightToLeft;
            txtHelpTitle.Text = "مساعدة تقويم الإجازات";
            txtHelpSubtitle.Text = "دليل استخدام التقويم";
            txtC1Title.Text = "التنقل في التقويم";
            txtC1Body.Text = "• استخدم أزرار ◀ ▶ للتنقل بين الأشهر\n• اضغط 'اليوم' للعودة للشهر الحالي\n• الخلايا تعرض أسماء الموظفين في إجازة\n• الأيام الحمراء = عطلة (الجمعة والسبت)\n• اليوم الحالي مميز بلون أزرق";
            txtC2Title.Text = "الفلترة والعرض";
            txtC2Body.Text = "• فلترة بالموظف أو القسم\n• اختيار الحالة: معتمد فقط، معلق، أو الكل\n• كل نوع إجازة له لون مميز في التقويم\n• دليل الألوان في أسفل اللوحة الجانبية";
            txtC3Title.Text = "تفاصيل اليوم";
            txtC3Body.Text = "• اضغط على أي يوم لعرض تفاصيله\n• اللوحة الجانبية تعرض كل الإجازات لليوم\n• عدد الإجازات وعدد الموظفين\n• اضغط على بطاقة الإجازة لعرض التفاصيل الكاملة";
            txtC4Title.Text = "الطباعة والإحصائيات";
            txtC4Body.Text = "• طباعة إجازات الشهر الحالي\n• الفوتر يعرض: عدد إجازات الشهر، الموظفين، الأيام\n• التقرير يشمل: الموظف، القسم، النوع، التاريخ\n• يمكن تحديث البيانات بزر 🔄";
            // The OK button's label is also localised, along with the eight card title and body
            // texts.
            btnOK.Content = "فهمت ✓";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            txtHelpTitle.Text = "Leave Calendar Help";
            txtHelpSubtitle.Text = "Calendar usage guide";
            txtC1Title.Text = "Calendar Navigation";
            txtC1Body.Text = "• Use ◀ ▶ buttons to navigate months\n• Click 'Today' to return to current month\n• Cells show employee names on leave\n• Red days = weekend (Friday & Saturday)\n• Today is highlighted in blue";
            txtC2Title.Text = "Filtering & Display";
            txtC2Body.Text = "• Filter by employee or department\n• Status filter: Approved only, Pending, or All\n• Each leave type has a unique color\n• Color legend at bottom of side panel";
            txtC3Title.Text = "Day Details";
            txtC3Body.Text = "• Click any day to view its details\n• Side panel shows all leaves for that day\n• Leave count and employee count displayed\n• Click a leave card for full details";
            txtC4Title.Text = "Printing & Statistics";
            txtC4Body.Text = "• Print current month's leaves\n• Footer shows: month leaves, employees, days\n• Report includes: employee, dept, type, dates\n• Refresh data with 🔄 button";
            btnOK.Content = "Got it ✓";
        }
    }
}

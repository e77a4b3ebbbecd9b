/*
 * Shows a fixed help window that explains the organization chart editor in five cards, each with a
 * title and bullet text. The constructor loads the XAML layout, fills every text in Arabic or
 * English, and then applies colors that match the application's current dark-mode flag. ApplyTheme
 * is public, so it can be called again to recolor an open window. Both buttons just close the
 * window.
 */
using System.Windows;

namespace Work_Hub.Windows;

/// <summary>
/// نافذة مساعدة الهيكل التنظيمي — تعرض معلومات شاملة عن كيفية بناء وإدارة الهيكل
/// </summary>
public partial class OrgChartHelpWindow : Window
{
    /// <summary>
    /// Selects the language: 0 gives Arabic text laid out right to left, and any other value gives
    /// English laid out left to right.
    /// </summary>
    private int _language;
    /// <summary>
    /// Holds the last theme passed to ApplyTheme, seeded from App.IsDarkMode in the constructor.
    /// </summary>
    private bool _isDarkMode;

    public OrgChartHelpWindow(int language = 0)
    {
        // This must run first, because ApplyLanguage and ApplyTheme write to the named elements it
        // creates, and those are null before it runs.
        InitializeComponent();
        _language = language;
        _isDarkMode = App.IsDarkMode;
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
    }

    private void BtnClose_Click(object s, RoutedEventArgs e) => Close();

    private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

    /// <summary>
    /// Replaces five brushes in the window's own resource dictionary, so elements that look them up
    /// by key pick up the new colors. It then sets the five card backgrounds directly. Calling it
    /// twice with the same value gives the same result.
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
            Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
            Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
            Resources["TitleForegroundBrush"] = TB("#1E293B");
            Resources["TextForegroundBrush"] = TB("#475569");
        }

        // آلوان البطاقات المختلفة
        var cardBg = isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
        card1.Background = cardBg;
        card2.Background = cardBg;
        card3.Background = cardBg;
        card4.Background = cardBg;
        card5.Background = cardBg;
    }

    /// <summary>
    /// Parses a hex string such as "#1E293B" into a new solid brush. ConvertFromString throws on
    /// text it cannot parse, and the cast expects a Color result.
    /// </summary>
    private System.Windows.Media.SolidColorBrush TB(string hex) =>
        new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

    private void ApplyLanguage()
    {
        // Only exactly 0 selects Arabic. The flow direction is set on the window itself, so every
        // child element inherits the right-to-left layout.
        if (_language == 0)
        {
            FlowDirection = FlowDirection.RightToLeft;
            txtHelpTitle.Text = "مساعدة الهيكل التنظيمي";
            txtHelpSubtitle.Text = "شرح بناء وإدارة الهيكل التنظيمي";
            txtC1Title.Text = "بناء الهيكل";
            txtC1Body.Text = "• اسحب مستوى من شريط الأدوات وأفلته في منطقة الرسم\n• أفلت على عقدة موجودة لإضافة عقدة فرعية لها\n• أفلت في مساحة فارغة لإنشاء عقدة جذرية جديدة\n• حدد المسمى الوظيفي والموظف عند الإنشاء";
            txtC2Title.Text = "المستويات التنظيمية";
            txtC2Body.Text = "• 👑 إدارة عليا: المدير العام / الرئيس التنفيذي\n• 🏢 إدارة: الإدارات الرئيسية (مالية، موارد بشرية...)\n• 📂 قسم: الأقسام داخل كل إدارة\n• 📋 شعبة: الشعب داخل كل قسم\n• 👤 وحدة: أصغر وحدة تنظيمية";
            txtC3Title.Text = "التحرير والإدارة";
            txtC3Body.Text = "• انقر على عقدة لتحديدها (إطار سميك)\n• انقر مزدوجاً لتحرير المسمى الوظيفي والموظف\n• زر 🗑\uFE0F حذف: يحذف العقدة المحددة وجميع فروعها\n• يمكن تعيين موظف أو ترك المنصب شاغراً";
            txtC4Title.Text = "العرض والأدوات";
            txtC4Body.Text = "• 🌳 شارت: عرض شجري بياني للهيكل\n• 📋 قائمة: عرض جدولي مع تفاصيل كل منصب\n• 🔍+/− تكبير وتصغير (أو Ctrl + عجلة الماوس)\n• 📂 توسيع / 📁 طي: التحكم في عرض الفروع\n• 🖨\uFE0F طباعة: طباعة تقرير بالهيكل التنظيمي";
            txtC5Title.Text = "نصائح";
            txtC5Body.Text = "• ابدأ بالإدارة العليا ثم أضف الفروع تدريجياً\n• المناصب الشاغرة تظهر بعلامة '— شاغر —'\n• كل عقدة تعرض عدد المرؤوسين المباشرين\n• استخدم عرض القائمة للبحث السريع في المناصب";
            btnOK.Content = "فهمت ✓";
        }
        else
        {
            // Every non-zero language value lands here. This branch must set every element the
            // Arabic branch sets, because each text is written only in ApplyLanguage, which the
            // constructor calls once.
            FlowDirection = FlowDirection.LeftToRight;
            txtHelpTitle.Text = "Organization Chart Help";
            txtHelpSubtitle.Text = "How to build and manage the org chart";
            txtC1Title.Text = "Building the Chart";
            txtC1Body.Text = "• Drag a level from the toolbar and drop it on the canvas\n• Drop on an existing node to add a child under it\n• Drop on empty space to create a new root node\n• Set position title and assign employee on creation";
            txtC2Title.Text = "Organization Levels";
            txtC2Body.Text = "• 👑 Executive: CEO / General Manager\n• 🏢 Department: Main departments (Finance, HR...)\n• 📂 Division: Divisions within each department\n• 📋 Section: Sections within each division\n• 👤 Unit: Smallest organizational unit";
            txtC3Title.Text = "Editing & Managing";
            txtC3Body.Text = "• Click a node to select it (thick border)\n• Double-click to edit position title and employee\n• 🗑\uFE0F Delete: removes selected node and all its children\n• You can assign an employee or leave the position vacant";
            txtC4Title.Text = "Views & Tools";
            txtC4Body.Text = "• 🌳 Chart: visual tree view of the structure\n• 📋 List: table view with details of each position\n• 🔍+/− zoom in/out (or Ctrl + mouse wheel)\n• 📂 Expand / 📁 Collapse: control branch visibility\n• 🖨\uFE0F Print: print the org chart report";
            txtC5Title.Text = "Tips";
            txtC5Body.Text = "• Start with Executive level then add branches gradually\n• Vacant positions show '— Vacant —' label\n• Each node displays direct subordinate count\n• Use List view for quick position search";
            btnOK.Content = "Got it ✓";
        }
    }
}

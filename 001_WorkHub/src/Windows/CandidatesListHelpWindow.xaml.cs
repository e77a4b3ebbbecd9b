/*
 * Fills a help window about the candidates list with localized text and a light or dark colour
 * scheme. The constructor loads the XAML tree, records the language code and the application-wide
 * dark-mode flag, then calls ApplyLanguage once to set the layout direction and every title, body
 * and button caption, and after that ApplyTheme. ApplyTheme swaps the window's brush resources and
 * paints the four card borders. It is public, so the theme can be changed again while the window
 * is open. The language stays fixed after construction, because ApplyLanguage is private and only
 * the constructor calls it.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows;

public partial class CandidatesListHelpWindow : Window
{
    /// <summary>
    /// Language code: 0 selects Arabic with right-to-left layout, and any other value selects
    /// English.
    /// </summary>
    private int _language;
    /// <summary>
    /// Theme most recently passed to ApplyTheme, first taken from App.IsDarkMode in the
    /// constructor.
    /// </summary>
    private bool _isDarkMode;

    public CandidatesListHelpWindow(int language = 0)
    {
        // Must run before anything else, because the named elements such as txtHelpTitle and card1
        // are null until the XAML is loaded.
        InitializeComponent();
        _language = language;
        _isDarkMode = App.IsDarkMode;
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
    }

    /// <summary>
    /// The title-bar close button and the OK button both just close the window and hand nothing
    /// back to the caller.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

    /// <summary>
    /// Overwrites five brush keys in this window's own resource dictionary, so other windows are
    /// unaffected, then sets the four card backgrounds directly to the same colour the card key
    /// holds.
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

        // The card borders get an explicit Background as well as the CardBackgroundBrush key; each
        // TB call builds a fresh brush instance.
        var cardBg = isDarkMode ? TB("#1E293B") : Brushes.White;
        card1.Background = cardBg;
        card2.Background = cardBg;
        card3.Background = cardBg;
        card4.Background = cardBg;
    }

    /// <summary>
    /// Parses a "#RRGGBB" string into a new solid brush; ColorConverter throws if the string is not
    /// a colour format it recognises.
    /// </summary>
    private SolidColorBrush TB(string hex) =>
        new((Color)ColorConverter.ConvertFromString(hex));

    private void ApplyLanguage()
    {
        // Only the exact value 0 takes the Arabic branch, so for example 1 or -1 both fall through
        // to English.
        if (_language == 0)
        {
            // Setting FlowDirection on the window mirrors the whole layout, cards and button
            // included, for right-to-left reading.
            FlowDirection = FlowDirection.RightToLeft;
            txtHelpTitle.Text    = "مساعدة قائمة المرشحين";
            txtHelpSubtitle.Text = "كيفية البحث وإدارة المرشحين";
            txtC1Title.Text      = "شاشة المرشحين";
            txtC1Body.Text       = "• تعرض جميع المرشحين المسجلين في جدول شامل\n• كل مرشح يظهر: الكود، الاسم، البريد، الهاتف\n• المصدر (LinkedIn, ترشيح...) كشارة ملونة\n• التقييم بالنجوم ★★★☆☆ وسنوات الخبرة\n• أيقونة 📄 تظهر إذا توجد سيرة ذاتية مرفقة";
            txtC2Title.Text      = "التصفية والبحث";
            txtC2Body.Text       = "• اضغط بطاقات KPI للتصفية حسب الحالة\n• «جديد/فرز» تشمل New + Screening\n• «قائمة قصيرة» تشمل ShortListed + Offered\n• «مرفوض» تشمل Rejected + Withdrawn\n• فلتر المصدر: LinkedIn, Indeed, ترشيح...\n• فلتر التقييم: ★3+ يعرض 3 نجوم فأعلى";
            txtC3Title.Text      = "حالات المرشح";
            txtC3Body.Text       = "• 🆕 جديد: تم تسجيله حديثاً\n• 🔍 فرز: تحت مراجعة المؤهلات\n• 🎤 مقابلة: تم جدولة/إجراء مقابلة\n• ⭐ قائمة قصيرة: مرشح مميز\n• 📋 عرض مقدم: تم إرسال عرض وظيفي\n• ✅ تم التوظيف: انضم للشركة\n• ❌ مرفوض / انسحب";
            txtC4Title.Text      = "إضافة وتعديل";
            txtC4Body.Text       = "• اضغط «➕ مرشح جديد» لإضافة مرشح\n• انقر مزدوج على صف لتعديل البيانات\n• يمكن حذف المرشح من زر 🗑\uFE0F\n• الصفحات مقسمة (25/50/100 سجل)\n• يمكن طباعة القائمة الحالية 🖨\uFE0F";
            btnOK.Content        = "فهمت ✓";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            txtHelpTitle.Text    = "Candidates List Help";
            txtHelpSubtitle.Text = "How to search and manage candidates";
            txtC1Title.Text      = "Candidates Screen";
            txtC1Body.Text       = "• Displays all registered candidates in a table\n• Each candidate shows: code, name, email, phone\n• Source (LinkedIn, Referral...) as colored badge\n• Rating with stars ★★★☆☆ and experience years\n• 📄 icon appears when CV is attached";
            txtC2Title.Text      = "Filtering & Search";
            txtC2Body.Text       = "• Click KPI cards to filter by status\n• 'New' includes New + Screening statuses\n• 'Short List' includes ShortListed + Offered\n• 'Rejected' includes Rejected + Withdrawn\n• Source filter: LinkedIn, Indeed, Referral...\n• Rating filter: ★3+ shows 3 stars and above";
            txtC3Title.Text      = "Candidate Statuses";
            txtC3Body.Text       = "• 🆕 New: recently registered\n• 🔍 Screening: qualifications under review\n• 🎤 Interview: interview scheduled/done\n• ⭐ Short Listed: outstanding candidate\n• 📋 Offered: job offer sent\n• ✅ Hired: joined the company\n• ❌ Rejected / Withdrawn";
            txtC4Title.Text      = "Add & Edit";
            txtC4Body.Text       = "• Click «➕ New Candidate» to add a candidate\n• Double-click a row to edit details\n• Delete a candidate using the 🗑\uFE0F button\n• Pages are paginated (25/50/100 records)\n• Print the current list with 🖨\uFE0F";
            btnOK.Content        = "Got it ✓";
        }
    }
}

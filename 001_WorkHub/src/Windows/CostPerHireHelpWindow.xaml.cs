/*
 * Fills a help window about recruitment cost analysis with localized text and a light or dark
 * colour scheme. The constructor loads the XAML, stores the language code and App.IsDarkMode, then
 * runs ApplyLanguage followed by ApplyTheme. This window has three cards, and ApplyTheme paints
 * them before it replaces the five brush keys in the window's resources. ApplyTheme is public and
 * can be called again to switch the theme, while the text is set only once during construction.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows;

public partial class CostPerHireHelpWindow : Window
{
    /// <summary>
    /// Language code: 0 gives Arabic and right-to-left layout, and every other value gives English.
    /// </summary>
    private int _language;
    /// <summary>
    /// Theme last applied by ApplyTheme, seeded from the application-wide flag.
    /// </summary>
    private bool _isDarkMode;

    public CostPerHireHelpWindow(int language = 0)
    {
        // Loads the XAML first, so the named text blocks, cards and OK button exist before
        // ApplyLanguage and ApplyTheme touch them.
        InitializeComponent();
        _language = language;
        _isDarkMode = App.IsDarkMode;
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
    }

    /// <summary>
    /// Both handlers only close the window; there is no result or dialog value.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

    /// <summary>
    /// Sets card1 to card3 directly and then rewrites the window-level brush keys; the two steps
    /// are independent, so their order does not change the result.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        // In dark mode the cards take the same colour stored under CardBackgroundBrush, and in
        // light mode they take the shared white brush.
        var cardBg = isDarkMode ? TB("#1E293B") : Brushes.White;
        card1.Background = cardBg;
        card2.Background = cardBg;
        card3.Background = cardBg;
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
    }

    /// <summary>
    /// Turns a hex colour string into a new SolidColorBrush; an invalid string makes ColorConverter
    /// throw.
    /// </summary>
    private SolidColorBrush TB(string hex) =>
        new((Color)ColorConverter.ConvertFromString(hex));

    private void ApplyLanguage()
    {
        // Only 0 selects the Arabic branch; any other code, such as 1, shows the English text.
        if (_language == 0)
        {
            // Right-to-left flow mirrors the window's layout for the Arabic text.
            FlowDirection    = FlowDirection.RightToLeft;
            txtHelpTitle.Text    = "تكلفة التوظيف";
            txtHelpSubtitle.Text = "تحليل تكاليف عملية التوظيف";
            txtC1Title.Text  = "إدخال التكاليف";
            txtC1Body.Text   = "• 5 حقول: إعلانات وظيفية، وكالات توظيف، أدوات وتقنية، فعاليات ومعارض، أخرى\n• الميزانية المخصصة: حدد الميزانية لمتابعة الإنفاق\n• شريط التقدم: يتغير اللون حسب نسبة الإنفاق (🟢<70% 🟡<90% 🔴>90%)\n• حفظ التكاليف: يحفظ بالشهر والسنة الحالية\n• العملات: QAR, SAR, AED, USD, EGP";
            txtC2Title.Text  = "التحليلات والمخططات";
            txtC2Body.Text   = "• توزيع التكاليف: نسبة كل بند من الإجمالي بأشرطة ملونة\n• التكلفة حسب المصدر: تكلفة التوظيف لكل مصدر (LinkedIn, Referral..)\n• عائد الاستثمار ROI: (القيمة السنوية - التكاليف) ÷ التكاليف × 100\n• كفاءة التوظيف: تكلفة لكل مرشح، لكل مقابلة، لكل توظيف";
            txtC3Title.Text  = "المؤشرات الرئيسية";
            txtC3Body.Text   = "• إجمالي التكاليف: مجموع جميع البنود\n• تكلفة لكل توظيف: الإجمالي ÷ عدد الموظفين\n• أفضل مصدر: المصدر بأعلى نسبة تحويل (Hired/Total)\n• الميزانية المتبقية: الميزانية - الإجمالي (🟢 موجب 🔴 سالب)\n• الطباعة تصدر جدول البنود مع KPIs";
            btnOK.Content = "فهمت ✓";
        }
        else
        {
            // Resets the direction to left-to-right, since English uses the opposite layout.
            FlowDirection    = FlowDirection.LeftToRight;
            txtHelpTitle.Text    = "Cost per Hire";
            txtHelpSubtitle.Text = "Recruitment cost analysis";
            txtC1Title.Text  = "Cost Input";
            txtC1Body.Text   = "• 5 fields: Job Ads, Agencies, Tools & Tech, Events, Other\n• Budget: set budget to track spending\n• Progress bar: color changes by spend % (🟢<70% 🟡<90% 🔴>90%)\n• Save: stores by current month/year\n• Currencies: QAR, SAR, AED, USD, EGP";
            txtC2Title.Text  = "Analytics & Charts";
            txtC2Body.Text   = "• Cost Breakdown: percentage bars per category\n• Cost by Source: estimated cost per hire by source\n• ROI: (Annual Value - Costs) ÷ Costs × 100\n• Efficiency: cost per candidate, per interview, per hire";
            txtC3Title.Text  = "Key Metrics";
            txtC3Body.Text   = "• Total Costs: sum of all categories\n• Cost per Hire: total ÷ hired count\n• Best Source: highest conversion rate source\n• Remaining Budget: budget - total (🟢positive 🔴negative)\n• Print exports items table with KPIs";
            btnOK.Content = "Got it ✓";
        }
    }
}

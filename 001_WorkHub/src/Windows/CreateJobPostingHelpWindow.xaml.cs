/*
 * Fills a help window about creating a job posting with localized text and a light or dark colour
 * scheme. The constructor loads the XAML, stores the language code and App.IsDarkMode, and then
 * runs ApplyLanguage once followed by ApplyTheme. ApplyTheme first records the flag in
 * _isDarkMode, replaces five brush keys in the window's resources, and then reads that field back
 * to colour the four cards. The theme can be reapplied through the public ApplyTheme, but the text
 * is set only while the window is being constructed.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows;

public partial class CreateJobPostingHelpWindow : Window
{
    /// <summary>
    /// Language code: 0 selects Arabic with right-to-left layout, and any other value selects
    /// English.
    /// </summary>
    private int _language;
    /// <summary>
    /// Current theme flag; ApplyTheme writes it first and reads it again when it picks the card
    /// colour.
    /// </summary>
    private bool _isDarkMode;

    public CreateJobPostingHelpWindow(int language = 0)
    {
        // InitializeComponent has to come first, because the named elements are created only when
        // the XAML loads.
        InitializeComponent();
        _language = language;
        _isDarkMode = App.IsDarkMode;
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
    }

    /// <summary>
    /// The close and OK buttons share the same behaviour: they simply close the window.
    /// </summary>
    private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
    private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

    /// <summary>
    /// Rewrites the window-scoped brush keys for the chosen theme, then paints the cards; the field
    /// update on the next line has to come before the card step that reads it.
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

        // Reads _isDarkMode, which already equals isDarkMode at this point, so dark gives the same
        // colour as CardBackgroundBrush and light gives white.
        var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
        card1.Background = cardBg;
        card2.Background = cardBg;
        card3.Background = cardBg;
        card4.Background = cardBg;
    }

    /// <summary>
    /// Builds a new solid brush from a "#RRGGBB" string; ColorConverter throws on a string it
    /// cannot parse.
    /// </summary>
    private SolidColorBrush TB(string hex) =>
        new((Color)ColorConverter.ConvertFromString(hex));

    private void ApplyLanguage()
    {
        // Only the value 0 shows Arabic; for example a code of 2 takes the English branch.
        if (_language == 0)
        {
            // Right-to-left flow on the window mirrors every card and the footer for the Arabic
            // text.
            FlowDirection = FlowDirection.RightToLeft;
            txtHelpTitle.Text    = "مساعدة الإعلان الوظيفي";
            txtHelpSubtitle.Text = "كيفية إنشاء ونشر إعلان وظيفي";
            txtC1Title.Text      = "المعلومات الأساسية";
            txtC1Body.Text       = "• أدخل المسمى الوظيفي بالعربية والإنجليزية\n• اختر التصنيف الوظيفي ونوع التوظيف (دوام كامل/جزئي/عقد)\n• حدد القسم والفرع المطلوب\n• حدد عدد الشواغر المتاحة\n• الكود يُنشأ تلقائياً بصيغة JP + سنة + رقم تسلسلي";
            txtC2Title.Text      = "المتطلبات والوصف";
            txtC2Body.Text       = "• اكتب وصفاً واضحاً للوظيفة ومهامها\n• حدد المتطلبات التفصيلية (مهارات، شهادات، لغات)\n• حدد الحد الأدنى لسنوات الخبرة\n• اختر الحد الأدنى للمؤهل العلمي\n• كلما كان الوصف أوضح، زادت جودة المتقدمين";
            txtC3Title.Text      = "الراتب والتواريخ";
            txtC3Body.Text       = "• حدد نطاق الراتب (من - إلى) أو اتركه فارغاً\n• اختر «إظهار الراتب» لعرضه في الإعلان العام\n• تاريخ النشر: متى يبدأ عرض الإعلان\n• تاريخ الإغلاق: متى يتوقف استقبال الطلبات\n• الافتراضي: 30 يوم من تاريخ النشر";
            txtC4Title.Text      = "الحالات والنشر";
            // The bullet lines are joined by "\n" in a single string, so the TextBlock shows each
            // bullet on its own line.
            txtC4Body.Text       = "• مسودة (Draft): محفوظ ولم يُنشر بعد\n• مفتوح (Open): منشور ويستقبل طلبات\n• معلّق (On Hold): متوقف مؤقتاً\n• مغلق (Closed): تم إغلاق الإعلان\n• «حفظ كمسودة» يحفظ بحالة Draft دائماً\n• «حفظ ونشر» يحفظ بالحالة المحددة في القائمة\n• قنوات النشر: LinkedIn, Indeed, الموقع الرسمي...";
            btnOK.Content        = "فهمت ✓";
        }
        else
        {
            // Switches back to left-to-right layout for the English text.
            FlowDirection = FlowDirection.LeftToRight;
            txtHelpTitle.Text    = "Job Posting Help";
            txtHelpSubtitle.Text = "How to create and publish a job posting";
            txtC1Title.Text      = "Basic Information";
            txtC1Body.Text       = "• Enter job title in both Arabic and English\n• Select job category and employment type (full-time/part-time/contract)\n• Choose the department and branch\n• Set the number of available vacancies\n• Code is auto-generated: JP + year + sequence number";
            txtC2Title.Text      = "Requirements & Description";
            txtC2Body.Text       = "• Write a clear job description with responsibilities\n• Specify detailed requirements (skills, certifications, languages)\n• Set minimum years of experience required\n• Select minimum educational qualification\n• Clearer descriptions attract better candidates";
            txtC3Title.Text      = "Salary & Dates";
            txtC3Body.Text       = "• Set salary range (from - to) or leave blank\n• Check 'Show Salary' to display it in the public posting\n• Posting date: when the job ad goes live\n• Closing date: when applications stop being accepted\n• Default: 30 days from posting date";
            txtC4Title.Text      = "Statuses & Publishing";
            txtC4Body.Text       = "• Draft: saved but not published yet\n• Open: published and accepting applications\n• On Hold: temporarily paused\n• Closed: posting has been closed\n• 'Save Draft' always saves as Draft\n• 'Save & Publish' saves with selected status\n• Published channels: LinkedIn, Indeed, company website...";
            btnOK.Content        = "Got it ✓";
        }
    }
}

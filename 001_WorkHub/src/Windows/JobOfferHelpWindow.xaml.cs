// ============================================================================
// Work_Hub/Windows/Recruitment/JobOfferHelpWindow.xaml.cs
// نافذة مساعدة العروض الوظيفية - Help window for Job Offers
// ============================================================================

using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class JobOfferHelpWindow : Window
    {
        /// <summary>
        /// Chooses the text set: 0 gives Arabic with right-to-left layout, and any other value (1,
        /// 2 or anything else) falls to the English branch. It is assigned only in the constructor,
        /// so the text stays fixed while the window is open.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme last applied. ApplyTheme overwrites it on entry and then reads it back
        /// to pick the card colour.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// With the default of 0, a caller that passes no argument gets the Arabic help text.
        /// </summary>
        public JobOfferHelpWindow(int language = 0)
        {
            // Must run first. It creates the named elements such as txtHelpTitle, btnOK and card1
            // that both Apply methods write to, and they do not exist before it runs.
            InitializeComponent();
            _language = language;
            // The starting theme is read from the application-wide App.IsDarkMode flag, not passed
            // in by the caller.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            // Language and theme touch different properties, so their relative order is free. Both
            // only need InitializeComponent to have run first.
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The header close button and the OK button both just close the window and leave
        /// DialogResult unset, so a caller cannot tell which one was used.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Public, so an already open window can be re-themed. Each call replaces five keyed
        /// brushes in this window's own Resources, then sets the four card backgrounds directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Both branches assign the same five keys, so toggling the theme repeatedly never
            // leaves a brush from the other theme in place.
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
                // Uses the shared framework white brush instead of a parsed colour; the cards
                // below reuse the same brush in light mode.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // Assigning Background directly gives each card a local value, which outranks style
            // setters, so the cards follow the theme however the XAML styles them. The dark value
            // repeats the CardBackgroundBrush colour set above.
            SolidColorBrush cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string with ColorConverter into an opaque Color and wraps it in a new
        /// brush on every call. For example, TB("#1E293B") twice yields two separate brush objects.
        /// A string the converter cannot parse makes it throw.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Runs once, from the constructor. It fills the title, subtitle, four card title/body
        /// pairs and the OK caption in a single language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection set on the window is inherited by its children, so the whole
                // layout mirrors for the Arabic text.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة العروض الوظيفية";
                txtHelpSubtitle.Text = "إنشاء وإدارة العروض للمرشحين";

                txtC1Title.Text = "بيانات العرض";
                // Bullets are joined with "\n", and the last one has none, so the text block shows
                // one bullet per line with no trailing empty line.
                txtC1Body.Text = "• الكود يُنشأ تلقائياً بصيغة OFR00001\n" +
                                  "• اختر المرشح — تظهر بطاقة: تقييم، خبرة، تقدير المقابلة، التوصية\n" +
                                  "• ربط اختياري بإعلان وظيفي\n" +
                                  "• حدد المسمى الوظيفي والقسم\n" +
                                  "• الحالات: مسودة، مرسلة، مقبول، مرفوض، تفاوض، منتهي، سُحب";

                txtC2Title.Text = "الراتب والتعويضات";
                txtC2Body.Text = "• أدخل: الراتب الأساسي + بدل السكن + بدل النقل + بدلات أخرى\n" +
                                  "• إجمالي الحزمة يُحسب تلقائياً (لحظي)\n" +
                                  "• اختر العملة: QAR, SAR, AED, OMR, USD, EGP\n" +
                                  "• دورة الدفع: شهري، نصف شهري، أسبوعي، سنوي\n" +
                                  "• الإجمالي يظهر في بطاقة ذهبية مميزة";

                txtC3Title.Text = "التواريخ والشروط";
                // This card has six bullets while the others have five, so its text block needs
                // room for one extra line in both languages.
                txtC3Body.Text = "• تاريخ العرض (الافتراضي: اليوم)\n" +
                                  "• تاريخ البدء (الافتراضي: بعد 30 يوم)\n" +
                                  "• تاريخ انتهاء العرض (الافتراضي: بعد 14 يوم)\n" +
                                  "• فترة التجربة: بدون، 1-6 أشهر\n" +
                                  "• نوع العقد: كامل، جزئي، محدد، مؤقت\n" +
                                  "• جدول العمل: 5/6 أيام، مرن، عن بعد، هجين";

                txtC4Title.Text = "الحفظ والإرسال";
                txtC4Body.Text = "• 📝 حفظ مسودة: يحفظ بحالة Draft دائماً\n" +
                                  "• 📨 حفظ وإرسال: يحفظ بالحالة المختارة ويغلق\n" +
                                  "• عند الإرسال (غير مسودة): حالة المرشح تتحول لـ «عرض مقدم»\n" +
                                  "• قائمة العروض: 6 KPIs + فلاتر + pagination\n" +
                                  "• انقر مزدوج لتعديل عرض موجود";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Set explicitly so that the English layout does not depend on whatever
                // FlowDirection the XAML declares.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Job Offers Help";
                txtHelpSubtitle.Text = "Create and manage offers for candidates";

                txtC1Title.Text = "Offer Details";
                txtC1Body.Text = "• Code auto-generated as OFR00001\n" +
                                  "• Select candidate — info card: rating, exp, interview grade, recommendation\n" +
                                  "• Optional link to job posting\n" +
                                  "• Set job title and department\n" +
                                  "• Statuses: Draft, Sent, Accepted, Declined, Negotiating, Expired, Withdrawn";

                txtC2Title.Text = "Salary & Compensation";
                txtC2Body.Text = "• Enter: base salary + housing + transport + other allowances\n" +
                                  "• Total package calculates in real-time\n" +
                                  "• Currency: QAR, SAR, AED, OMR, USD, EGP\n" +
                                  "• Pay cycle: Monthly, Bi-Weekly, Weekly, Annual\n" +
                                  "• Total shown in highlighted gold card";

                txtC3Title.Text = "Dates & Conditions";
                // Mirrors the Arabic dates card bullet for bullet, so both languages show the same
                // six lines.
                txtC3Body.Text = "• Offer date (default: today)\n" +
                                  "• Start date (default: +30 days)\n" +
                                  "• Offer expiry (default: +14 days)\n" +
                                  "• Probation: none, 1-6 months\n" +
                                  "• Contract: Full-Time, Part-Time, Contract, Temporary\n" +
                                  "• Schedule: 5/6 days, Flexible, Remote, Hybrid";

                txtC4Title.Text = "Save & Send";
                txtC4Body.Text = "• 📝 Save Draft: always saves as Draft\n" +
                                  "• 📨 Save & Send: saves with selected status and closes\n" +
                                  "• When sent (non-draft): candidate status changes to 'Offered'\n" +
                                  "• Offers list: 6 KPIs + filters + pagination\n" +
                                  "• Double-click to edit existing offer";

                // The OK caption is set here in code together with the other text, so it switches
                // language with the rest of the window.
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Presents a static help page about recruitment email templates, in Arabic or English, with four
 * titled cards and a footer button. Construction runs in order: InitializeComponent creates the
 * controls, the language code is stored, ApplyLanguage writes the headings, the bullet bodies and
 * the OK label, and ApplyTheme picks one of two fixed color sets from the app-wide dark-mode flag.
 * ApplyTheme can be called again later to switch colors without touching the text. The placeholder
 * names in the third card are plain text; nothing in this class substitutes them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class RecruitmentEmailTemplatesHelpWindow : Window
    {
        /// <summary>
        /// Set once in the constructor and never changed; ApplyLanguage is private, so showing the
        /// other language means opening a new window.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// The default argument of 0 gives a caller who passes no value the Arabic text and a
        /// right-to-left layout.
        /// </summary>
        public RecruitmentEmailTemplatesHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            // Text is assigned before colors, but the two steps touch different properties, so
            // swapping them would not change the result.
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Example: ApplyTheme(false) stores false, writes the five light entries, then sets card1
        /// to card4 to Brushes.White; ApplyTheme(true) writes the dark entries and gives the cards
        /// a brush of the same color as CardBackgroundBrush.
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
                // The light card color reuses the shared, frozen Brushes.White instance instead of
                // creating a new brush, while the other entries come from TB.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // A second brush is built for the dark case rather than reusing the resource entry, so
            // the cards and the resource hold equal but separate objects.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb;
            card3.Background = cb; card4.Background = cb;
        }

        /// <summary>
        /// The cast to Color unboxes the object returned by ConvertFromString; a malformed code
        /// would throw before any brush is created.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only the exact value 0 picks Arabic; the else branch covers every other code.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة قوالب البريد الإلكتروني";
                txtHelpSubtitle.Text = "كيفية إنشاء واستخدام قوالب رسائل التوظيف";

                txtC1Title.Text = "أنواع القوالب";
                txtC1Body.Text = "• 📨 دعوة مقابلة: إرسال موعد المقابلة للمرشح\n" +
                    "• 📋 عرض وظيفي: إرسال تفاصيل العرض الوظيفي\n" +
                    "• ❌ رفض: إبلاغ المرشح بعدم القبول بلباقة\n" +
                    "• ✅ إشعار استلام: تأكيد استلام طلب التقديم\n" +
                    "• 🔄 متابعة: رسائل المتابعة بعد المقابلة\n" +
                    "• 📝 أخرى: أي نوع آخر من المراسلات";

                txtC2Title.Text = "كيفية إنشاء قالب";
                txtC2Body.Text = "• اضغط «➕ قالب جديد» لفتح النموذج\n" +
                    "• أدخل اسم القالب وحدد النوع\n" +
                    "• اكتب موضوع الرسالة (Subject)\n" +
                    "• اكتب محتوى الرسالة — يدعم HTML\n" +
                    "• استخدم المتغيرات لتخصيص الرسالة تلقائياً";

                txtC3Title.Text = "المتغيرات (Placeholders)";
                // The curly-brace tokens are shown to the reader verbatim; these literals are not
                // format strings, so the braces need no escaping.
                txtC3Body.Text = "• {CandidateName} — اسم المرشح\n" +
                    "• {JobTitle} — المسمى الوظيفي\n" +
                    "• {InterviewDate} — تاريخ المقابلة\n" +
                    "• {InterviewTime} — وقت المقابلة\n" +
                    "• {Location} — مكان المقابلة\n" +
                    "• {CompanyName} — اسم الشركة\n" +
                    "• {OfferSalary} — الراتب المعروض\n" +
                    "• {StartDate} — تاريخ بدء العمل\n" +
                    "• يتم استبدالها تلقائياً عند إرسال الرسالة";

                txtC4Title.Text = "نصائح مهمة";
                txtC4Body.Text = "• اكتب رسائل مهنية ومختصرة\n" +
                    "• أضف توقيع الشركة في نهاية القالب\n" +
                    "• راجع القوالب دورياً للتأكد من ملاءمتها\n" +
                    "• القوالب غير النشطة لا تظهر عند إرسال الرسائل\n" +
                    "• استخدم HTML بسيط للتنسيق (عناوين، قوائم)";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Email Templates Help";
                txtHelpSubtitle.Text = "How to create and use recruitment email templates";

                txtC1Title.Text = "Template Types";
                txtC1Body.Text = "• 📨 Interview Invite: send interview schedule to candidate\n" +
                    "• 📋 Job Offer: send offer details to candidate\n" +
                    "• ❌ Rejection: politely inform candidate of non-selection\n" +
                    "• ✅ Acknowledgment: confirm receipt of application\n" +
                    "• 🔄 Follow-Up: post-interview follow-up messages\n" +
                    "• 📝 Other: any other recruitment correspondence";

                txtC2Title.Text = "How to Create a Template";
                txtC2Body.Text = "• Click «➕ New Template» to open the form\n" +
                    "• Enter template name and select the type\n" +
                    "• Write the email subject line\n" +
                    "• Write the email body — HTML is supported\n" +
                    "• Use placeholders to auto-personalize messages";

                txtC3Title.Text = "Placeholders";
                txtC3Body.Text = "• {CandidateName} — candidate's full name\n" +
                    "• {JobTitle} — job title/position\n" +
                    "• {InterviewDate} — interview date\n" +
                    "• {InterviewTime} — interview time\n" +
                    "• {Location} — interview location\n" +
                    "• {CompanyName} — company name\n" +
                    "• {OfferSalary} — offered salary\n" +
                    "• {StartDate} — employment start date\n" +
                    "• These are replaced automatically when sending";

                txtC4Title.Text = "Important Tips";
                txtC4Body.Text = "• Write professional and concise messages\n" +
                    "• Add company signature at the end of templates\n" +
                    "• Review templates periodically for relevance\n" +
                    "• Inactive templates won't appear when sending emails\n" +
                    "• Use simple HTML for formatting (headings, lists)";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help sheet for entering candidate records, in Arabic or English, styled to the
 * app's light or dark setting. The constructor loads the XAML-defined controls, then fills every
 * title and body text for the chosen language, then paints the window from App.IsDarkMode.
 * ApplyTheme stays public so the palette can be switched again while the window is open. No data
 * is read or saved, and both buttons only close the window.
 */
using System.Windows;
using System.Windows.Media;

using MediaBrush = System.Windows.Media.Brush;

namespace Work_Hub.Windows
{
    public partial class AddCandidateHelpWindow : Window
    {
        /// <summary>
        /// Language code fixed at construction: 0 picks Arabic with right-to-left layout, and any
        /// other value, such as 1 or -1, falls to English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last palette applied; ApplyTheme rewrites it before reading it back for the card brush.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The default of 0 means a caller that passes nothing gets the Arabic text.
        /// </summary>
        public AddCandidateHelpWindow(int language = 0)
        {
            // Must run first, because the named text blocks, button and cards used below exist
            // only after the XAML is loaded; touching them earlier would throw a null reference.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            // Text is set before the theme; the two steps touch different properties, so their
            // order matters only in that both need InitializeComponent done.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close and OK buttons do the same thing, since the window holds nothing worth
        /// keeping.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brush keys in the window's own resource dictionary, so anything that looks
        /// them up from this window gets the new colours, then sets the four cards directly. Every
        /// key is written in both branches, so a later call fully replaces the earlier choice; each
        /// call builds fresh brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"]  = TB("#F1F5F9");
                Resources["TextForegroundBrush"]   = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]  = TB("#1E293B");
                Resources["TextForegroundBrush"]   = TB("#475569");
            }
            // The cards also get their brush by direct assignment; the value matches the
            // CardBackgroundBrush entry just set for the same mode.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a colour and wraps it in a new brush; ColorConverter
        /// throws on text it can't parse, and every string passed here is a literal.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Fills every visible string for one language; each body is a set of bullet lines joined
        /// with "\n", which a text block shows as separate lines.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Setting FlowDirection on the window flips the layout for Arabic, and child
                // elements inherit it unless they set their own.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة إضافة المرشحين";
                txtHelpSubtitle.Text = "كيفية تسجيل وإدارة بيانات المرشحين";
                txtC1Title.Text  = "البيانات الشخصية";
                txtC1Body.Text   = "• الكود يُنشأ تلقائياً بصيغة CND00001\n" +
                                   "• أدخل الاسم بالعربية أو الإنجليزية (أحدهما إلزامي)\n" +
                                   "• الجنس وتاريخ الميلاد والجنسية ورقم الهوية اختيارية\n" +
                                   "• الحالة الافتراضية «جديد» وتتغير حسب مراحل التوظيف";
                txtC2Title.Text  = "التواصل والمستندات";
                txtC2Body.Text   = "• البريد الإلكتروني مهم للتواصل وإرسال قوالب البريد\n" +
                                   "• رقم الهاتف والعنوان لسهولة الوصول\n" +
                                   "• ارفق السيرة الذاتية (PDF/Word) — تُنسخ لمجلد التخزين\n" +
                                   "• ارفق صورة شخصية (JPG/PNG) — اختيارية\n" +
                                   "• الملفات تُحفظ في مجلد CandidateFiles";
                txtC3Title.Text  = "المؤهلات والتقييم";
                txtC3Body.Text   = "• اختر المؤهل العلمي (ثانوية ← دكتوراه)\n" +
                                   "• أدخل سنوات الخبرة كرقم\n" +
                                   "• حدد مصدر المرشح (LinkedIn، ترشيح، وكالة...)\n" +
                                   "• التقييم المبدئي من 1-5 نجوم\n" +
                                   "• المهارات مفصولة بفاصلة (C#, SQL, Arabic...)";
                txtC4Title.Text  = "حالات المرشح";
                txtC4Body.Text   = "• جديد → فرز → مقابلة → قائمة قصيرة → عرض مقدم → تم التوظيف\n" +
                                   "• مرفوض: لم يجتز أي مرحلة\n" +
                                   "• انسحب: المرشح سحب طلبه\n" +
                                   "• «حفظ وجديد» يحفظ ويفتح نموذج فارغ فوراً\n" +
                                   "• «حفظ» يحفظ ويغلق الشاشة";
                btnOK.Content    = "فهمت ✓";
            }
            else
            {
                // Set explicitly rather than left at the default, so each branch states its own
                // direction.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Add Candidate Help";
                txtHelpSubtitle.Text = "How to register and manage candidate data";
                txtC1Title.Text  = "Personal Information";
                txtC1Body.Text   = "• Code is auto-generated as CND00001\n" +
                                   "• Enter name in Arabic or English (at least one required)\n" +
                                   "• Gender, DOB, nationality, and ID number are optional\n" +
                                   "• Default status is 'New', changes through hiring stages";
                txtC2Title.Text  = "Contact & Documents";
                txtC2Body.Text   = "• Email is important for communication and email templates\n" +
                                   "• Phone and address for easy reach\n" +
                                   "• Attach CV (PDF/Word) — copied to storage folder\n" +
                                   "• Attach photo (JPG/PNG) — optional\n" +
                                   "• Files are saved in CandidateFiles folder";
                txtC3Title.Text  = "Qualifications & Rating";
                txtC3Body.Text   = "• Select qualification (High School → PhD)\n" +
                                   "• Enter years of experience as a number\n" +
                                   "• Set candidate source (LinkedIn, Referral, Agency...)\n" +
                                   "• Initial rating from 1-5 stars\n" +
                                   "• Skills separated by commas (C#, SQL, Arabic...)";
                txtC4Title.Text  = "Candidate Statuses";
                txtC4Body.Text   = "• New → Screening → Interview → Short Listed → Offered → Hired\n" +
                                   "• Rejected: did not pass any stage\n" +
                                   "• Withdrawn: candidate withdrew application\n" +
                                   "• 'Save & New' saves and opens empty form immediately\n" +
                                   "• 'Save' saves and closes the screen";
                btnOK.Content    = "Got it ✓";
            }
        }
    }
}

// ============================================================================
// Work_Hub/Windows/Recruitment/InterviewTemplatesHelpWindow.xaml.cs
// نافذة مساعدة قوالب المقابلات - Help window for Interview Templates
// ============================================================================

using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class InterviewTemplatesHelpWindow : Window
    {
        /// <summary>
        /// Selects the language: 0 gives the Arabic text with right-to-left layout, and any other
        /// value, such as 1 or 2, uses the English branch. Only the constructor assigns it, so the
        /// text stays fixed for the window's lifetime.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme currently applied. ApplyTheme sets it at the start of each call and then
        /// reads it to choose the card colour.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// With the default of 0, a caller that passes nothing gets the Arabic text.
        /// </summary>
        public InterviewTemplatesHelpWindow(int language = 0)
        {
            // Must run before the Apply methods, because it creates the named elements such as
            // txtHelpTitle and card1 that they write to.
            InitializeComponent();
            _language = language;
            // The starting theme comes from the application-wide App.IsDarkMode flag rather than
            // from a parameter.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons only close the window and leave DialogResult unset, so for a caller they
        /// behave identically.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Public so an open window can be re-themed. Each call replaces five brushes in the
        /// window's own Resources and then sets the four cards directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Each branch writes all five keys, so switching back and forth never leaves a brush
            // from the other theme behind.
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
                // Uses the shared framework white brush rather than a parsed colour; the cards
                // below reuse the same brush in light mode.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // Setting Background directly gives each card a local value, which outranks style
            // setters, so the four cards follow the theme regardless of their XAML styling. The
            // dark value repeats the CardBackgroundBrush colour above.
            SolidColorBrush cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string through ColorConverter into an opaque Color and wraps it in a
        /// brand-new brush each call. For example, TB("#0F172A") builds a fresh, unshared
        /// SolidColorBrush. A string the converter cannot parse makes it throw.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Called only from the constructor. It fills the title, subtitle, four card title/body
        /// pairs and the OK caption in one language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection set on the window is inherited by its children, so the whole
                // layout mirrors for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة قوالب المقابلات";
                txtHelpSubtitle.Text = "كيفية إنشاء واستخدام قوالب المقابلات";

                txtC1Title.Text = "ما هي قوالب المقابلات؟";
                // Every bullet except the last ends with "\n", so the text block shows one bullet
                // per line without a trailing blank line.
                txtC1Body.Text = "• قالب المقابلة = مجموعة أسئلة جاهزة تُستخدم أثناء المقابلة\n" +
                                  "• يمكن ربط كل قالب بتصنيف وظيفي محدد\n" +
                                  "• يضمن توحيد أسئلة المقابلات لنفس الوظيفة\n" +
                                  "• يسهّل على المحاورين التحضير والمقارنة بين المرشحين";

                txtC2Title.Text = "كيفية إنشاء قالب";
                txtC2Body.Text = "• اضغط «➕ قالب جديد» لفتح نموذج الإضافة\n" +
                                  "• أدخل الاسم بالعربية والإنجليزية\n" +
                                  "• اختر التصنيف الوظيفي المناسب (اختياري)\n" +
                                  "• اكتب الأسئلة في حقل المحتوى — كل سؤال في سطر\n" +
                                  "• اضغط «💾 حفظ» — لتعديل قالب: انقر مرتين على الصف";

                txtC3Title.Text = "التصنيفات الوظيفية";
                txtC3Body.Text = "• يمكن تعيين تصنيف وظيفي لكل قالب مقابلة\n" +
                                  "• عند جدولة مقابلة يتم اقتراح القوالب حسب تصنيف الوظيفة\n" +
                                  "• استخدم الفلتر للبحث بالتصنيف أو اسم القالب\n" +
                                  "• التصنيفات تُدار من شاشة «التصنيفات الوظيفية»";

                txtC4Title.Text = "نصائح مهمة";
                txtC4Body.Text = "• ابدأ بأسئلة عامة ثم تخصصية حسب الوظيفة\n" +
                                  "• أضف أسئلة سلوكية (STAR method) لتقييم أفضل\n" +
                                  "• راجع وحدّث القوالب دورياً بناءً على التجربة\n" +
                                  "• القوالب غير النشطة لا تظهر في شاشة جدولة المقابلات\n" +
                                  "• يمكن طباعة قائمة القوالب من زر 🖨️";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Set explicitly so that the English layout does not rely on whatever
                // FlowDirection the XAML declares.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Interview Templates Help";
                txtHelpSubtitle.Text = "How to create and use interview templates";

                txtC1Title.Text = "What are Interview Templates?";
                txtC1Body.Text = "• An interview template = a set of ready-made questions for interviews\n" +
                                  "• Each template can be linked to a specific job category\n" +
                                  "• Ensures consistent questions for the same position\n" +
                                  "• Makes it easier for interviewers to prepare and compare candidates";

                txtC2Title.Text = "How to Create a Template";
                txtC2Body.Text = "• Click «➕ New Template» to open the add form\n" +
                                  "• Enter the name in Arabic and English\n" +
                                  "• Select the appropriate job category (optional)\n" +
                                  "• Write questions in the content field — one per line\n" +
                                  "• Click «💾 Save» — to edit: double-click the row";

                txtC3Title.Text = "Job Categories";
                txtC3Body.Text = "• Each template can be assigned a job category\n" +
                                  "• When scheduling interviews, templates are suggested by job category\n" +
                                  "• Use the filter to search by category or template name\n" +
                                  "• Categories are managed from the «Job Categories» screen";

                txtC4Title.Text = "Important Tips";
                // Matches the Arabic tips card bullet for bullet, so both languages show five
                // tips.
                txtC4Body.Text = "• Start with general questions, then role-specific ones\n" +
                                  "• Add behavioral questions (STAR method) for better evaluation\n" +
                                  "• Review and update templates periodically based on experience\n" +
                                  "• Inactive templates won't appear in the interview scheduling screen\n" +
                                  "• You can print the template list using the 🖨️ button";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Presents help for scoring interview candidates: four titled cards whose text is chosen by a
 * language number and whose colours follow light or dark mode. Construction runs
 * InitializeComponent, fills all captions through ApplyLanguage, then calls ApplyTheme with
 * App.IsDarkMode. TB supplies the brushes that ApplyTheme installs. The formula, grade bands and
 * table names are literal display text; nothing here computes them.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class InterviewEvaluationHelpWindow : Window
    {
        /// <summary>
        /// Only 0 selects Arabic with right-to-left layout; every other value, including 2 or
        /// negative numbers, gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public InterviewEvaluationHelpWindow(int language = 0)
        {
            // Creates the controls declared in XAML. The field assignments below read nothing from
            // them, but ApplyLanguage and ApplyTheme do, so both must follow it.
            InitializeComponent();
            _language = language;
            // This is a snapshot of the app-wide flag at creation time; the window does not watch
            // for later changes by itself.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons just close the window without setting DialogResult, so a caller using
        /// ShowDialog gets false.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Public so an open window can switch themes. It overwrites five resource keys in the
        /// window's dictionary, then sets the card backgrounds directly.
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
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // The card brush is set as a local value on card1 through card4, which takes
            // precedence over any style or resource lookup, so the cards show this brush whatever
            // CardBackgroundBrush holds.
            card1.Background = cardBg; card2.Background = cardBg;
            card3.Background = cardBg; card4.Background = cardBg;
        }

        /// <summary>
        /// Each call creates a separate SolidColorBrush from a hex string; an unparseable string
        /// raises an exception from ColorConverter, with no default colour.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Set on the window, FlowDirection propagates to every child, mirroring card and
                // bullet alignment for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقييم المقابلة";
                txtHelpSubtitle.Text = "كيفية تقييم أداء المرشح بمعايير موزونة";

                txtC1Title.Text = "اختيار المقابلة";
                txtC1Body.Text = "• اختر المقابلة من القائمة — تظهر بطاقة معلومات المقابلة\n• البطاقة تعرض: اسم المرشح، التاريخ، النوع، الجولة\n• اختر المقيّم (الموظف الذي يقوم بالتقييم)\n• يمكن تعديل تقييم سابق عند اختيار مقابلة تم تقييمها\n• المقابلات الملغاة لا تظهر في القائمة";

                txtC2Title.Text = "معايير التقييم الموزونة";
                // A worked reading of the displayed formula: score 8 of max 10 with weight 1.5 and
                // total weights 5 gives 0.8 × 1.5 × 100 ÷ 5 = 24. This class only shows the text.
                txtC2Body.Text = "• المعايير تُحمّل تلقائياً من شاشة «معايير التقييم»\n• كل معيار له: اسم + درجة قصوى + وزن\n• الوزن يظهر كشارة بنفسجية (×1.5 مثلاً)\n• أدخل الدرجة في الحقل الأحمر (لا تتجاوز القصوى)\n• الموزون يُحسب تلقائياً: (الدرجة/القصوى) × الوزن × 100 ÷ مجموع الأوزان\n• يمكن إضافة ملاحظة لكل معيار";

                txtC3Title.Text = "التقدير والنتيجة";
                txtC3Body.Text = "• المجموع الموزون والنسبة المئوية يُحسبان لحظياً\n• التقدير يتحدد تلقائياً:\n  A+ (90%+) | A (80%+) | B (70%+) | C (60%+) | F (<60%)\n• A+ أخضر | A أزرق | B أصفر | C/F أحمر\n• التقدير يُحفظ مع التقييم في قاعدة البيانات";

                txtC4Title.Text = "التوصية والحفظ";
                txtC4Body.Text = "• اختر التوصية: توظيف مؤكد ✅✅، توظيف ✅، ربما 🤔، رفض ❌، رفض مؤكد ❌❌\n• اختر التقييم الإجمالي (1-5 نجوم)\n• سجّل نقاط القوة والضعف والملاحظات العامة\n• عند الحفظ:\n  - تُحفظ الدرجات في interview_scores\n  - تُحفظ التوصية في interview_evaluations\n  - تتغير حالة المقابلة تلقائياً إلى «مكتملة»";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Interview Evaluation Help";
                txtHelpSubtitle.Text = "How to score candidates with weighted criteria";

                txtC1Title.Text = "Select Interview";
                txtC1Body.Text = "• Select interview — info card shows candidate, date, type, round\n• Choose evaluator (employee performing the evaluation)\n• Edit existing evaluation by selecting a previously scored interview\n• Cancelled interviews are excluded from the list";

                txtC2Title.Text = "Weighted Scoring Criteria";
                txtC2Body.Text = "• Criteria auto-loaded from 'Evaluation Criteria' settings\n• Each has: name + max score + weight\n• Weight shown as purple badge (e.g., ×1.5)\n• Enter score in red input (cannot exceed max)\n• Weighted = (score/max) × weight × 100 ÷ total weights\n• Add per-criteria comments optionally";

                txtC3Title.Text = "Grade & Result";
                txtC3Body.Text = "• Weighted total and percentage calculate in real-time\n• Grade auto-determined:\n  A+ (90%+) | A (80%+) | B (70%+) | C (60%+) | F (<60%)\n• A+ green | A blue | B yellow | C/F red\n• Grade is saved with the evaluation in database";

                txtC4Title.Text = "Recommendation & Save";
                txtC4Body.Text = "• Choose: Strong Hire ✅✅, Hire ✅, Maybe 🤔, No Hire ❌, Strong No ❌❌\n• Set overall rating (1-5 stars)\n• Record strengths, weaknesses, and general notes\n• On save:\n  - Scores saved to interview_scores\n  - Recommendation saved to interview_evaluations\n  - Interview status auto-changes to 'Completed'";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

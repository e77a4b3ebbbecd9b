/*
 * Shows help for the interview feedback list as four cards plus a header, with text in Arabic or
 * English and colours for light or dark mode. The constructor creates the XAML controls, writes
 * every caption once, then applies the theme taken from App.IsDarkMode. ApplyTheme, the only
 * public member besides the constructor, repaints through window resources and direct card
 * backgrounds.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class InterviewFeedbackHelpWindow : Window
    {
        /// <summary>
        /// Compared only against 0: 0 gives Arabic and right-to-left, and any other number gives
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public InterviewFeedbackHelpWindow(int language = 0)
        {
            // Builds the named controls. ApplyLanguage and ApplyTheme write to them, so calling
            // either before this would hit null fields.
            InitializeComponent();
            _language = language;
            // Captured once; switching App.IsDarkMode afterwards leaves this window unchanged
            // until ApplyTheme is called on it.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Close and OK share the same behaviour: both end the window with no result set.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Dark and light branches fill the same five keys, so switching back and forth never
        /// leaves a key from the previous theme behind.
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
                // The light card brush reuses the shared, frozen Brushes.White instead of a parsed
                // colour.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Local values on card1 to card4 outrank styles and resource references, so these four
            // backgrounds come from this assignment, not from CardBackgroundBrush.
            card1.Background = cardBg; card2.Background = cardBg;
            card3.Background = cardBg; card4.Background = cardBg;
        }

        /// <summary>
        /// Hex text goes through ColorConverter and a cast to Color. Each call returns a new brush,
        /// and invalid text throws rather than returning a default.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Because FlowDirection inherits down the element tree, setting it here mirrors
                // the whole window for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة ملاحظات المقابلات";
                txtHelpSubtitle.Text = "عرض ومقارنة نتائج التقييمات";

                txtC1Title.Text = "الشاشة الرئيسية";
                // Table names and the sort order are literal help text; this window runs no query.
                txtC1Body.Text = "• تعرض جميع تقييمات المقابلات المحفوظة\n• تجمع البيانات من interview_evaluations مع interviews و candidates\n• كل صف يظهر: كود المقابلة، المرشح، التاريخ، النوع، المقيّم\n• مع شريط النتيجة (%)، التقدير (A+/A/B/C/F)، والتوصية\n• مرتبة من الأحدث للأقدم";

                txtC2Title.Text = "الأعمدة المرئية";
                txtC2Body.Text = "• 📊 النتيجة: شريط ملون (أخضر ≥70% | أصفر ≥50% | أحمر <50%)\n• 🏷️ التقدير: بادج ملون (A+ أخضر | A أزرق | B أصفر | C/F أحمر)\n• ✅ التوصية: بادج (توظيف مؤكد✅✅ | توظيف✅ | ربما🤔 | رفض❌ | رفض مؤكد❌❌)\n• ⭐ التقييم الإجمالي: نجوم 1-5\n• النوع: حضوري، هاتفي، فيديو، لجنة، تقني، HR، نهائي";

                txtC3Title.Text = "التصفية وبطاقات KPI";
                txtC3Body.Text = "• 6 بطاقات KPI قابلة للضغط (toggle):\n  - إجمالي التقييمات | توظيف (Hire+StrongHire)\n  - ربما | رفض (NoHire+StrongNoHire)\n  - A/A+ | C/F\n• فلتر التوصية: ComboBox بكل الخيارات\n• فلتر التقدير: A+, A, B, C, F\n• بحث نصي: بالاسم أو الكود أو اسم المقيّم";

                txtC4Title.Text = "الإجراءات";
                txtC4Body.Text = "• انقر مزدوج على صف → يفتح نموذج التقييم للتعديل\n• 🖨️ طباعة القائمة الحالية (بعد التصفية)\n• 🔄 تحديث لإعادة تحميل البيانات\n• التصفح: pagination مع 25/50/100 سجل\n• التقييمات تُستخدم لاتخاذ قرار التوظيف النهائي";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Interview Feedback Help";
                txtHelpSubtitle.Text = "View and compare evaluation results";

                txtC1Title.Text = "Main Screen";
                txtC1Body.Text = "• Shows all saved interview evaluations\n• Combines data from interview_evaluations, interviews, candidates\n• Each row shows: interview code, candidate, date, type, evaluator\n• With score bar (%), grade badge (A+/A/B/C/F), recommendation\n• Sorted newest first";

                txtC2Title.Text = "Visual Columns";
                txtC2Body.Text = "• 📊 Score: colored bar (green ≥70% | yellow ≥50% | red <50%)\n• 🏷️ Grade: colored badge (A+ green | A blue | B yellow | C/F red)\n• ✅ Recommendation: badge (Strong Hire✅✅ | Hire✅ | Maybe🤔 | No❌ | Strong No❌❌)\n• ⭐ Overall rating: 1-5 stars\n• Type: In-Person, Phone, Video, Panel, Technical, HR, Final";

                txtC3Title.Text = "Filtering & KPIs";
                txtC3Body.Text = "• 6 clickable KPI cards (toggle):\n  - Total | Hire (Hire+StrongHire)\n  - Maybe | No Hire (NoHire+StrongNoHire)\n  - A/A+ | C/F\n• Recommendation filter ComboBox\n• Grade filter: A+, A, B, C, F\n• Text search: by name, code or evaluator";

                txtC4Title.Text = "Actions";
                txtC4Body.Text = "• Double-click row → opens evaluation form for editing\n• 🖨️ Print current filtered list\n• 🔄 Refresh to reload data\n• Pagination: 25/50/100 records\n• Evaluations help make final hiring decisions";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

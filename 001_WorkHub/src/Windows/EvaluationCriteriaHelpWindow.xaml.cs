/*
 * Shows a fixed help dialog about evaluation criteria, in Arabic or English: four titled cards of
 * bullet text, a header and an OK button, all filled from code. The constructor stores the
 * language code, copies the app-wide dark-mode flag, then calls ApplyLanguage to write every
 * string and ApplyTheme to colour the window. Both calls write to named XAML elements, so they
 * only work after InitializeComponent. ApplyTheme is public so a caller can change the palette of
 * a window that is already open.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EvaluationCriteriaHelpWindow : Window
    {
        /// <summary>
        /// Language code given at construction: 0 picks Arabic, and every other value, negative
        /// ones included, picks English.
        /// </summary>
        private int  _language;
        /// <summary>
        /// Holds the theme last applied. It is seeded from App.IsDarkMode and overwritten by each
        /// ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The default of 0 means a caller that passes no argument gets the Arabic, right-to-left
        /// layout.
        /// </summary>
        public EvaluationCriteriaHelpWindow(int language = 0)
        {
            // Must come first, because named elements such as txtHelpTitle and card1 are only
            // assigned here. Reaching them earlier would throw a NullReferenceException.
            InitializeComponent();
            _language   = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The header close button and the footer OK button behave the same: both just close, and
        /// neither sets DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e)    => Close();

        /// <summary>
        /// Replaces five brush keys in this window's own Resources dictionary, then paints the four
        /// cards directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"]  = TB("#0F172A");
                Resources["CardBackgroundBrush"]    = TB("#1E293B");
                Resources["FooterBackgroundBrush"]  = TB("#1E293B");
                Resources["TitleForegroundBrush"]   = TB("#F1F5F9");
                Resources["TextForegroundBrush"]    = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"]  = TB("#F8FAFC");
                // The light palette uses the stock white brush for cards instead of a parsed
                // colour.
                Resources["CardBackgroundBrush"]    = Brushes.White;
                Resources["FooterBackgroundBrush"]  = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]   = TB("#1E293B");
                Resources["TextForegroundBrush"]    = TB("#475569");
            }
            // A local Background value outranks styles under WPF value precedence, so the cards
            // take this colour whatever their XAML refers to. The value matches
            // CardBackgroundBrush in both themes.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Builds a new SolidColorBrush from a "#RRGGBB" string on every call. A string that
        /// ColorConverter cannot parse makes ConvertFromString throw.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Writes all visible text in one pass, and _language chooses the whole set. There are no
        /// resource files, so any new string has to go into both branches.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // FlowDirection on the window is inherited by its children, so the whole layout
                // mirrors for Arabic.
                FlowDirection    = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة معايير التقييم";
                txtHelpSubtitle.Text = "كيفية إعداد واستخدام معايير التقييم";

                txtC1Title.Text = "ما هي معايير التقييم؟";
                // Each body is one string joined with "\n". Those breaks and the leading bullets
                // split it into separate lines on screen.
                txtC1Body.Text  =
                    "• معيار التقييم = بند يُستخدم لتقييم المرشح أثناء المقابلة\n" +
                    "• أمثلة: المهارات التقنية، التواصل، حل المشكلات، القيادة\n" +
                    "• كل معيار له درجة قصوى (مثلاً 10) ووزن نسبي\n" +
                    "• يضمن تقييماً موحداً وعادلاً بين جميع المرشحين";

                txtC2Title.Text = "الدرجة القصوى والوزن";
                txtC2Body.Text  =
                    "• الدرجة القصوى: أعلى تقييم ممكن للمعيار (مثلاً 10)\n" +
                    "• الوزن: أهمية المعيار مقارنة بالمعايير الأخرى\n" +
                    "• مثال: مهارات تقنية بوزن 2.0 = ضعف أهمية معيار بوزن 1.0\n" +
                    "• الدرجة النهائية = (درجة المعيار ÷ الدرجة القصوى) × الوزن\n" +
                    "• شريط الوزن يعرض الأهمية النسبية بصرياً";

                txtC3Title.Text = "كيفية احتساب النتيجة";
                txtC3Body.Text  =
                    "• عند تقييم مرشح يتم إعطاء درجة لكل معيار\n" +
                    "• النتيجة الموزونة = مجموع (درجة × وزن) ÷ مجموع الأوزان\n" +
                    "• يمكن مقارنة المرشحين بناءً على النتيجة النهائية الموزونة\n" +
                    "• المعايير غير النشطة لا تدخل في الحساب";

                txtC4Title.Text = "نصائح مهمة";
                txtC4Body.Text  =
                    "• أضف 4-8 معايير كحد أقصى لتجنب التعقيد\n" +
                    "• استخدم أوزاناً أعلى للمعايير الحاسمة للوظيفة\n" +
                    "• راجع الأوزان دورياً بناءً على نتائج التوظيف\n" +
                    "• تأكد أن إجمالي الأوزان النشطة منطقي ومتوازن\n" +
                    "• يمكن تعطيل معيار بدلاً من حذفه للحفاظ على التاريخ";

                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                // FlowDirection is set explicitly here as well, so the window is left-to-right
                // whatever the XAML declares.
                FlowDirection    = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Evaluation Criteria Help";
                txtHelpSubtitle.Text = "How to set up and use evaluation criteria";

                txtC1Title.Text = "What are Evaluation Criteria?";
                txtC1Body.Text  =
                    "• A criterion = an aspect used to evaluate candidates during interviews\n" +
                    "• Examples: Technical Skills, Communication, Problem Solving, Leadership\n" +
                    "• Each criterion has a max score (e.g., 10) and a relative weight\n" +
                    "• Ensures consistent and fair evaluation across all candidates";

                txtC2Title.Text = "Max Score & Weight";
                // Read with numbers, the formula in this card gives: a score of 8 against a max
                // score of 10 at weight 2.0 is (8 ÷ 10) × 2.0 = 1.6.
                txtC2Body.Text  =
                    "• Max Score: highest possible rating for the criterion (e.g., 10)\n" +
                    "• Weight: importance of this criterion vs others\n" +
                    "• Example: Technical Skills at weight 2.0 = twice as important as weight 1.0\n" +
                    "• Final score = (criterion score ÷ max score) × weight\n" +
                    "• The weight bar visually shows relative importance";

                txtC3Title.Text = "How Scoring Works";
                // As a worked case, scores of 8 at weight 2.0 and 6 at weight 1.0 give (16 + 6) ÷
                // 3.0 ≈ 7.33.
                txtC3Body.Text  =
                    "• When evaluating a candidate, each criterion receives a score\n" +
                    "• Weighted result = sum(score × weight) ÷ sum(weights)\n" +
                    "• Candidates can be compared based on final weighted scores\n" +
                    "• Inactive criteria are excluded from calculations";

                txtC4Title.Text = "Important Tips";
                txtC4Body.Text  =
                    "• Add 4-8 criteria max to avoid complexity\n" +
                    "• Use higher weights for role-critical criteria\n" +
                    "• Review weights periodically based on hiring outcomes\n" +
                    "• Ensure total active weights are logical and balanced\n" +
                    "• Deactivate criteria instead of deleting to preserve history";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a help dialog about rating scales. Its text depends on a language code, and its colours
 * depend on a light or dark theme. The constructor builds the XAML elements and records the
 * language and the app-wide dark-mode flag. It then fills every text element through ApplyLanguage
 * and sets the brushes through ApplyTheme. ApplyTheme is public, so a caller can repaint an open
 * window, but the language is fixed once the constructor finishes. Both buttons only close the
 * window and set no dialog result.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class RatingScalesHelpWindow : Window
    {
        /// <summary>
        /// Language code passed to the constructor. Exactly 0 selects Arabic right-to-left text,
        /// and every other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the last theme applied, and each ApplyTheme call overwrites it.
        /// </summary>
        private bool _isDarkMode;

        public RatingScalesHelpWindow(int language = 0)
        {
            // This must run first because it creates the named elements, such as txtHelpTitle and
            // card1, that the following calls write to.
            InitializeComponent();
            _language = language;
            // The global flag is read only once, so a later change is not picked up unless
            // ApplyTheme is called again.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // These keys are stored in the window's own Resources dictionary, so replacing
                // them affects this window alone.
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
            // The four cards also get their background set directly, using the same value chosen
            // for CardBackgroundBrush in that mode.
            var card = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card; card2.Background = card;
            card3.Background = card; card4.Background = card;
        }

        /// <summary>
        /// Parses a "#RRGGBB" literal into a new brush on every call. ColorConverter throws if the
        /// string is not a recognised colour, and every literal passed here is in valid hex form.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // For example, a language of 1 or -1 falls into the English branch, since only exactly
            // 0 picks Arabic.
            if (_language == 0)
            {
                // Setting the window's FlowDirection mirrors its layout, and child elements that
                // don't override it inherit right-to-left.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة مقاييس التقييم";
                txtHelpSubtitle.Text = "شرح نظام تقييم الأداء والدرجات";
                txtC1Title.Text = "ما هي مقاييس التقييم";
                // Each body string uses "\n" so that every bullet point appears on its own line.
                txtC1Body.Text = "• مقاييس التقييم تحدد مستويات أداء الموظف\n• لكل مقياس: قيمة رقمية، تسمية، ونطاق درجات\n• مثال: 5=ممتاز، 4=جيد جداً، 3=جيد، 2=مقبول، 1=ضعيف\n• تُستخدم في نماذج تقييم الأداء الدورية";
                txtC2Title.Text = "نطاق الدرجات";
                txtC2Body.Text = "• أقل درجة: الحد الأدنى للنطاق (مثلاً 90)\n• أعلى درجة: الحد الأقصى للنطاق (مثلاً 100)\n• مثال: ممتاز = 90-100، جيد جداً = 75-89\n• النطاقات يجب أن تكون متسلسلة بدون فجوات";
                txtC3Title.Text = "الألوان";
                txtC3Body.Text = "• لكل مقياس لون مميز يظهر في التقارير والتقييمات\n• 🟢 أخضر: أداء ممتاز | 🔵 أزرق: جيد جداً\n• 🟡 أصفر: جيد | 🟠 برتقالي: مقبول\n• 🔴 أحمر: ضعيف - يحتاج تحسين";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• عادةً 5 مستويات كافية (1 إلى 5)\n• اضغط على المربعات الملونة لاختيار لون سريع\n• أو أدخل كود اللون يدوياً (مثل #22C55E)\n• المعاينة تعرض شكل المقياس كما سيظهر في التقييم";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // This branch sets exactly the same elements as the Arabic one, so every label is
                // filled whichever language is chosen.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Rating Scales Help";
                txtHelpSubtitle.Text = "Understanding the performance rating system";
                txtC1Title.Text = "What are Rating Scales";
                txtC1Body.Text = "• Rating scales define employee performance levels\n• Each scale has: numeric value, label, and score range\n• Example: 5=Excellent, 4=Very Good, 3=Good, 2=Fair, 1=Poor\n• Used in periodic performance evaluation forms";
                txtC2Title.Text = "Score Ranges";
                txtC2Body.Text = "• Min Score: lower bound of range (e.g. 90)\n• Max Score: upper bound of range (e.g. 100)\n• Example: Excellent = 90-100, Very Good = 75-89\n• Ranges should be sequential with no gaps";
                txtC3Title.Text = "Colors";
                txtC3Body.Text = "• Each scale has a distinct color shown in reports\n• 🟢 Green: Excellent | 🔵 Blue: Very Good\n• 🟡 Yellow: Good | 🟠 Orange: Fair\n• 🔴 Red: Poor - needs improvement";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Usually 5 levels are sufficient (1 to 5)\n• Click color squares for quick color selection\n• Or enter hex color code manually (e.g. #22C55E)\n• Preview shows how the scale will appear in evaluations";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

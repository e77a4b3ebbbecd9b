/*
 * Shows a fixed help page describing the trend analysis screen. It uses the same two-language,
 * two-theme scheme as the other help windows. The constructor captures the language and the global
 * dark-mode flag, writes the texts, then paints the window. Afterwards only ApplyTheme can alter
 * the window, by rewriting resource brushes and card backgrounds. No data is loaded: every string
 * is literal.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TrendAnalysisHelpWindow : Window
    {
        /// <summary>
        /// Holds the language code read by ApplyLanguage. The code 0 gives Arabic and anything else
        /// gives English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme last applied; ApplyTheme overwrites it before using it.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The language argument is optional and defaults to 0. The markup-generated controls must
        /// be initialized before either apply method touches them.
        /// </summary>
        public TrendAnalysisHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // Copies the application-wide flag at construction, so the window opens matching the
            // rest of the app.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Either button closes the window; there is no confirmation or return value.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Writes one of two fixed palettes into the window's resource dictionary under five keys.
        /// Dynamic references to those keys pick up the new brushes immediately.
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
            // The four cards get an explicit local background equal to CardBackgroundBrush for the
            // active mode, so their colour no longer depends on that key.
            var c = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = c; card2.Background = c; card3.Background = c; card4.Background = c;
        }

        /// <summary>
        /// Each call allocates a new brush, so the dark-mode card brush is a separate instance from
        /// the one stored under CardBackgroundBrush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new(
            (Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Both branches fill the same title, subtitle, four card titles and bodies, and the OK
            // caption. A text added to one branch needs a counterpart in the other.
            if (_language == 0)
            {
                // The Arabic page is laid out right to left; the other branch sets left to right
                // explicitly, so the direction never depends on its previous value.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تحليل الاتجاهات";
                txtHelpSubtitle.Text = "دليل تحليل أداء الموظفين عبر الزمن";
                txtC1Title.Text = "ما هو تحليل الاتجاهات؟";
                txtC1Body.Text = "• يقارن أداء كل موظف بين بداية ونهاية فترة زمنية محددة\n• يستخدم سجل تحديثات التقدم (goal_progress_log) كمصدر بيانات\n• يحسب الفرق بين أول تحديث وآخر تحديث في الفترة\n• يصنف كل موظف: تحسّن ⬆️ أو تراجع ⬇️ أو مستقر ➡️";
                txtC2Title.Text = "كيفية الاستخدام";
                txtC2Body.Text = "• اختر القسم (أو كل الأقسام)\n• حدد تاريخ البداية والنهاية للفترة المراد تحليلها\n• اضغط 📊 تحليل لعرض النتائج\n• النتائج مرتبة من الأعلى تحسّناً للأقل";
                txtC3Title.Text = "قراءة النتائج";
                txtC3Body.Text = "• بداية الفترة: متوسط التقدم في أول تحديث بالفترة\n• نهاية الفترة: متوسط التقدم الحالي\n• التغيير: الفرق بين البداية والنهاية (+/-)\n• الاتجاه: تحسّن (فرق > +2%) / تراجع (فرق < -2%) / مستقر\n• التحديثات: عدد مرات تحديث التقدم في الفترة";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• قارن فترات مختلفة (ربع سنوي، نصف سنوي) لفهم الأنماط\n• الموظفون بتحديثات قليلة قد يحتاجون متابعة أكثر\n• التراجع المستمر يشير لحاجة التدخل والدعم\n• اطبع التقرير لمشاركته في اجتماعات المراجعة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Trend Analysis Help";
                txtHelpSubtitle.Text = "Guide to analyzing performance trends over time";
                txtC1Title.Text = "What is Trend Analysis?";
                txtC1Body.Text = "• Compares each employee's performance between start and end of a time period\n• Uses goal_progress_log as the data source\n• Calculates the difference between first and last update in the period\n• Classifies each employee: Improved ⬆️, Declined ⬇️, or Stable ➡️";
                txtC2Title.Text = "How to Use";
                txtC2Body.Text = "• Select department (or all departments)\n• Set start and end dates for the analysis period\n• Click 📊 Analyze to view results\n• Results sorted from most improved to most declined";
                txtC3Title.Text = "Reading Results";
                txtC3Body.Text = "• Period Start: progress at first update in period\n• Period End: current average progress\n• Change: difference between start and end (+/-)\n• Trend: Improved (diff > +2%) / Declined (diff < -2%) / Stable\n• Updates: number of progress updates during period";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Compare different periods (quarterly, semi-annual) to understand patterns\n• Employees with few updates may need closer follow-up\n• Continuous decline indicates need for intervention and support\n• Print the report for review meetings";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

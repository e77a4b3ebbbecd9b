/*
 * Presents a static help page explaining the time-to-hire analysis screen in Arabic or English,
 * with a light or dark palette. The constructor loads the layout, keeps the language code and the
 * app-wide theme flag, writes every text, then applies the colours. ApplyTheme stays public so a
 * caller can recolour the window later. It has three cards rather than four, and all its content
 * is fixed strings.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TimeToHireHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic; every other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Starts as App.IsDarkMode and changes only through ApplyTheme.
        /// </summary>
        private bool _isDarkMode;

        public TimeToHireHelpWindow(int language = 0)
        {
            // This must run before the calls below, because it creates txtHelpTitle, card1 and the
            // other named elements they use.
            InitializeComponent();
            _language = language;
            // Read once, so the window ignores later theme changes unless ApplyTheme is called.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons simply close the window.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Unlike the other sections, the cards are coloured before the resource brushes are
        /// replaced. Each assignment is independent, so the final look is the same.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // This matches the CardBackgroundBrush chosen below and covers only the three cards
            // this window has.
            var cardBg = isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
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
        }

        /// <summary>
        /// Returns a new brush parsed from a "#RRGGBB" string; a bad string makes ColorConverter
        /// throw.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction with the texts, so Arabic mirrors the layout and English reads
        /// left to right.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "وقت التوظيف";
                txtHelpSubtitle.Text = "تحليل المدة الزمنية";
                txtC1Title.Text = "المؤشرات الرئيسية";
                // These strings only describe the metrics and badge bands; this window computes
                // none of them.
                txtC1Body.Text = "• متوسط وقت التوظيف: المدة من تاريخ التقديم إلى التوظيف (بالأيام)\n• أسرع توظيف: أقل مدة حققها مرشح\n• أبطأ توظيف: أطول مدة\n• إجمالي الموظفين: عدد المرشحين بحالة Hired\n• متوسط للمقابلة: المدة من التقديم لأول مقابلة\n• badge الأيام: 🟢 ≤14 يوم، 🟡 ≤30 يوم، 🔴 >30 يوم";
                txtC2Title.Text = "التحليلات البصرية";
                txtC2Body.Text = "• الوقت حسب المصدر: متوسط أيام التوظيف لكل مصدر\n• الوقت حسب القسم: أعلى 8 أقسام بمتوسط الأيام\n• مدة كل مرحلة: تقديم→مقابلة، مقابلة→تقييم، تقييم→عرض، عرض→قبول\n• الاتجاه الشهري: متوسط وقت التوظيف لآخر 6 أشهر";
                txtC3Title.Text = "الجدول التفصيلي";
                txtC3Body.Text = "• يعرض كل موظف تم توظيفه: الاسم، المصدر، تاريخ التقديم، تاريخ التوظيف، عدد الأيام (badge ملون)، التقييم\n• مرتب من الأحدث للأقدم\n• الطباعة تصدر 6 أعمدة مع KPIs في العنوان";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Reached for any language code except 0.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Time to Hire";
                txtHelpSubtitle.Text = "Hiring duration analysis";
                txtC1Title.Text = "Key Metrics";
                txtC1Body.Text = "• Avg Time to Hire: days from application to hired status\n• Fastest Hire: minimum days achieved\n• Slowest Hire: maximum days\n• Total Hired: candidates with Hired status\n• Avg to Interview: days from apply to first interview\n• Days badge: 🟢 ≤14d, 🟡 ≤30d, 🔴 >30d";
                txtC2Title.Text = "Visual Analytics";
                txtC2Body.Text = "• Time by Source: avg days per source\n• Time by Dept: top 8 departments by avg days\n• Stage Duration: Apply→Interview, Interview→Eval, Eval→Offer, Offer→Accept\n• Monthly Trend: avg time to hire over last 6 months";
                txtC3Title.Text = "Detail Table";
                txtC3Body.Text = "• Shows each hired employee: name, source, apply date, hire date, days (colored badge), rating\n• Sorted newest first\n• Print exports 6 columns with KPIs in header";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

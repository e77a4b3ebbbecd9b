/*
 * Displays help for early departures in Arabic or English, covering severity bands, the deduction
 * formula, excuses, usage and the difference from late arrivals. The constructor records the
 * language and the app's dark-mode flag, sets the text through ApplyLanguage, and then colors five
 * cards through ApplyTheme. ApplyTheme is public so the theme can be reapplied while the window is
 * open, and both buttons just close it. Every number shown is fixed text; nothing is calculated
 * here.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class EarlyDeparturesHelpWindow : Window
    {
        /// <summary>
        /// Any value other than 0 selects English; 0 selects Arabic and a right-to-left layout.
        /// </summary>
        private int _language;
        /// <summary>
        /// Tracks the theme most recently applied; ApplyTheme keeps it in step with its argument.
        /// </summary>
        private bool _isDarkMode;

        public EarlyDeparturesHelpWindow(int language = 0)
        {
            // This creates txtC5Title, card5 and the other named elements, so it has to come
            // before ApplyLanguage and ApplyTheme.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            // The two calls touch different properties (texts and flow direction versus resources
            // and backgrounds), so their order does not change the result, but both need the
            // initialized elements.
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                // This is the dark palette; the light branch below writes the same five keys, so
                // each call fully replaces the previous theme.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // This window has five cards, card1 through card5. Each gets the brush as a local
            // value, which overrides any style or resource reference set in XAML.
            var cardBrush = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
            card4.Background = cardBrush;
            card5.Background = cardBrush;
        }

        /// <summary>
        /// Converts a hex color literal to a new brush; ColorConverter throws on text it cannot
        /// parse.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Right-to-left on the window propagates to every child, so the layout mirrors for
                // Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة الانصراف المبكر";
                txtHelpSubtitle.Text = "شرح مستويات المغادرة المبكرة وسياسات الخصم";
                txtC1Title.Text = "مستويات الانصراف المبكر";
                txtC1Body.Text = "• 🟢 بسيط (أقل من 10 دقائق): مغادرة طفيفة - بدون خصم\n• 🟡 متوسط (10-30 دقيقة): خصم بالدقائق الفعلية\n• 🟠 شديد (31-60 دقيقة): خصم الدقائق × 1.5\n• 🔴 خطير (أكثر من 60 دقيقة): خصم الدقائق × 2";
                txtC2Title.Text = "حساب الخصم";
                txtC2Body.Text = "• مبلغ الخصم = (دقائق الخصم ÷ 60) × أجر الساعة\n• مثال: مغادرة مبكرة 45 دقيقة (شديد) = 67.5 دقيقة خصم\n• المغادرة أقل من 10 دقائق لا تُخصم\n• يتم الحساب تلقائياً من بيانات الموظف والوردية";
                txtC3Title.Text = "قبول الأعذار";
                txtC3Body.Text = "• اختر السجل ثم اضغط 'قبول عذر'\n• يتم إلغاء الخصم تلقائياً عند قبول العذر\n• أمثلة: موعد طبي، اجتماع خارجي، حالة طوارئ عائلية\n• يُفضل توثيق سبب العذر في حقل السبب";
                txtC4Title.Text = "الاستخدام";
                txtC4Body.Text = "• فلتر حسب التاريخ والقسم ومستوى الشدة\n• بطاقات ملخص تعرض الإحصائيات الكلية\n• إعادة حساب جماعية لتحديث الخصومات\n• نقر مزدوج لتعديل السبب والملاحظات\n• طباعة تقرير الانصراف المبكر";
                txtC5Title.Text = "الفرق عن التأخير";
                txtC5Body.Text = "• التأخير: يُقاس من بداية الوردية إلى وقت الحضور\n• الانصراف المبكر: يُقاس من وقت الانصراف إلى نهاية الوردية\n• حدود الشدة مختلفة: المبكر أكثر تسامحاً (10 دقائق بسيط)\n• كلاهما يُحفظ في جداول منفصلة لسهولة التقارير";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Early Departures Help";
                txtHelpSubtitle.Text = "Severity levels and deduction policies for early leaving";
                txtC1Title.Text = "Severity Levels";
                txtC1Body.Text = "• 🟢 Minor (<10 min): Slight early leave - no deduction\n• 🟡 Moderate (10-30 min): Deduct actual minutes\n• 🟠 Severe (31-60 min): Deduct minutes × 1.5\n• 🔴 Critical (60+ min): Deduct minutes × 2";
                txtC2Title.Text = "Deduction Calculation";
                // In the worked example, 45 minutes falls in the 31 to 60 band, so 45 × 1.5 = 67.5
                // deduction minutes, and the amount is 67.5 ÷ 60 = 1.125 times the hourly rate.
                // These figures are literals in both language branches and must be edited by hand
                // if the policy changes.
                txtC2Body.Text = "• Amount = (deduction min ÷ 60) × hourly rate\n• Example: 45 min early (severe) = 67.5 min deduction\n• Under 10 min early = no deduction\n• Auto-calculated from employee and shift data";
                txtC3Title.Text = "Accepting Excuses";
                txtC3Body.Text = "• Select record then click 'Excuse'\n• Deduction auto-zeroed when excused\n• Examples: medical appointment, external meeting, family emergency\n• Document the reason in the reason field";
                txtC4Title.Text = "Usage";
                txtC4Body.Text = "• Filter by date, department, and severity\n• Summary cards show overall statistics\n• Batch recalculation to update deductions\n• Double-click to edit reason and notes\n• Print early departure report";
                txtC5Title.Text = "Difference from Late Arrivals";
                txtC5Body.Text = "• Late: measured from shift start to check-in time\n• Early departure: measured from check-out to shift end\n• Different severity thresholds: early is more lenient (10 min minor)\n• Both saved in separate tables for easier reporting";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

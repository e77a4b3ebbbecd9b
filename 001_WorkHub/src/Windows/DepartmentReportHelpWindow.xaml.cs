/*
 * Displays help text for the department attendance report in Arabic or English and in a dark or
 * light palette. The constructor stores the language, copies the app-wide dark-mode flag, and
 * fills the texts through ApplyLanguage. It then colors three cards through ApplyTheme, which is
 * public and can be called again while the window is open. The close and OK buttons both just
 * close the window.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class DepartmentReportHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic with a right-to-left layout; every other value falls through to English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public DepartmentReportHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // This is a snapshot of the global theme at construction time; ApplyTheme overwrites
            // it on each later call.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Neither handler sets a DialogResult, so a caller sees the same outcome from either
        /// button.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                // Replaces the window-level resources by key. The card and footer brushes share
                // one color in dark mode but differ in light mode.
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

            // This window has only three cards, so only card1 to card3 are painted here; a card
            // added in XAML gets no direct background unless a line is added.
            var cardBrush = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
        }

        /// <summary>
        /// Turns a hex color literal into a fresh SolidColorBrush and throws if ColorConverter
        /// cannot parse the text.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection is inherited by all child elements, so this single assignment
                // mirrors the card layout.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير القسم";
                txtHelpSubtitle.Text = "كيفية استخدام تقرير حضور القسم";
                txtC1Title.Text = "محتوى التقرير";
                txtC1Body.Text = "• تقرير أداء القسم مع بطاقة معلومات وإحصائيات\n• ملخص لكل موظف: حضور، غياب، تأخير، إجازة\n• ساعات العمل والإضافية ودقائق التأخير والانصراف\n• نسبة الحضور والخصومات لكل موظف\n• ترتيب الموظفين حسب نسبة الحضور مع ميداليات";
                txtC2Title.Text = "الترتيب والأداء";
                // The medal and ranking rules are only described in this text; this window ranks
                // nothing itself.
                txtC2Body.Text = "• 🥇 ذهبي: المرتبة الأولى | 🥈 فضي: الثانية | 🥉 برونزي: الثالثة\n• الأفضل والأقل حضوراً يظهران في بطاقات مميزة\n• الترتيب حسب نسبة الحضور ثم ساعات العمل\n• نسبة الحضور ملونة: أخضر (ممتاز) → أحمر (ضعيف)";
                txtC3Title.Text = "الاستخدام";
                txtC3Body.Text = "• اختر القسم والفترة ثم اضغط 'إنشاء التقرير'\n• التقرير يُنشأ تلقائياً عند اختيار القسم\n• مثالي لمديري الأقسام لمتابعة أداء فريقهم\n• يمكن طباعة التقرير مع إحصائيات في العنوان";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Department Report Help";
                txtHelpSubtitle.Text = "How to use the department attendance report";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text = "• Department performance with info card and statistics\n• Per-employee summary: present, absent, late, leave\n• Work hours, overtime, late and early departure minutes\n• Attendance rate and deductions per employee\n• Employee ranking by attendance rate with medals";
                txtC2Title.Text = "Ranking & Performance";
                txtC2Body.Text = "• 🥇 Gold: 1st place | 🥈 Silver: 2nd | 🥉 Bronze: 3rd\n• Best and worst attendance shown in highlight cards\n• Ranked by attendance rate then work hours\n• Rate color-coded: green (excellent) → red (poor)";
                txtC3Title.Text = "Usage";
                txtC3Body.Text = "• Select department and period then click 'Generate'\n• Report auto-generates when selecting department\n• Ideal for department managers to track team performance\n• Print includes statistics in header";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

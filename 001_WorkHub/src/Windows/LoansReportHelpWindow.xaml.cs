/*
 * Shows a fixed help dialog for the loans report in Arabic or English, themed for light or dark
 * mode. The constructor loads the markup and records the language and App.IsDarkMode. It fills the
 * texts via ApplyLanguage, then paints the brushes and the two cards via ApplyTheme. ApplyTheme
 * stays public for later theme switches.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class LoansReportHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic right-to-left text; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public LoansReportHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // Read once; the window repaints for a later theme only through an ApplyTheme call.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers just close the dialog.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the five keyed resource brushes, which dynamic references pick up immediately.
        /// It then sets only card1 and card2 directly.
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
            // Local Background values take precedence over style setters, keeping both cards in
            // the theme's card colour.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg;
        }

        /// <summary>
        /// Creates a new brush per call from a hex string; invalid text makes ColorConverter throw.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets titles, bodies and the OK caption as literals and mirrors the layout for Arabic;
        /// nothing here queries the report data.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير القروض";
                txtHelpSubtitle.Text = "تقرير شامل لقروض الموظفين";
                txtC1Title.Text = "محتوى التقرير";
                txtC1Body.Text =
                    "• تقرير شامل لكل قروض الموظفين من employee_loans\n" +
                    "• يعرض: كود + اسم + مبلغ القرض + القسط + المدفوع (x/y) + المتبقي + الحالة\n" +
                    "• القرض بلون بنفسجي عريض — المتبقي بلون أحمر عريض\n" +
                    "• الحالة: نشط / مكتمل / معلق\n" +
                    "• 4 بطاقات: إجمالي القروض + نشط + إجمالي المبالغ + المتبقي\n" +
                    "• بحث فوري بالاسم أو الكود";
                // The tips name columns, search and export behaviour as plain text. Nothing checks
                // them against the report screen, so edit both branches when it changes.
                txtC2Title.Text = "نصائح";
                txtC2Body.Text =
                    "• البحث يعمل فوراً — الإحصائيات تتحدث مع النتائج\n" +
                    "• المتبقي = مبلغ القرض - المبلغ المدفوع\n" +
                    "• عدد النشط يعتمد على loan_status (لا status_display)\n" +
                    "• 🖨️ طباعة + 📊 تصدير CSV مع quotes\n" +
                    "• 🔄 تحديث يعيد تحميل + يمسح البحث";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Matches the Arabic branch card for card; keep both in step when editing.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Loans Report Help";
                txtHelpSubtitle.Text = "Comprehensive employee loans report";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text =
                    "• Comprehensive report of all employee loans\n" +
                    "• Shows: Code + Name + Loan amount + Installment + Paid (x/y) + Remaining + Status\n" +
                    "• Loan in purple bold — Remaining in red bold\n" +
                    "• Status: Active / Completed / Pending\n" +
                    "• 4 cards: Total loans + Active + Total amount + Remaining\n" +
                    "• Instant search by name or code";
                txtC2Title.Text = "Tips";
                txtC2Body.Text =
                    "• Search works instantly — Stats update with results\n" +
                    "• Remaining = Loan amount - Paid amount\n" +
                    "• Active count uses loan_status (not display text)\n" +
                    "• 🖨️ Print + 📊 CSV Export with quotes\n" +
                    "• 🔄 Refresh reloads + clears search";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

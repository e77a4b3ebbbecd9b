/*
 * Shows a fixed help dialog about the payroll history report, with two cards of text in Arabic or
 * English. The constructor first builds the XAML, then stores the language, copies the dark-mode
 * flag from App, writes every label through ApplyLanguage and paints the window with ApplyTheme.
 * Later theme changes go through the public ApplyTheme; the language cannot change after
 * construction because ApplyLanguage is private and called only from the constructor.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    /// <summary>نافذة المساعدة — سجل الرواتب — RTL: عربي | LTR: إنجليزي</summary>
    public partial class PayrollHistoryHelpWindow : Window
    {
        /// <summary>
        /// Language code from the caller, defaulting to 0: 0 is Arabic, anything else English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Set from App.IsDarkMode at start and replaced whenever ApplyTheme runs.
        /// </summary>
        private bool _isDarkMode;

        public PayrollHistoryHelpWindow(int language = 0)
        {
            // Has to come before the calls below, which write to elements this creates.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Neither button sets a dialog result; both only close the window.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps the window-level brushes under five keys; DynamicResource references in the XAML
        /// pick up the new brushes, and the light branch reuses the shared Brushes.White for the
        /// card resource.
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
            // Cards get their background set directly as well, so they follow the theme regardless
            // of how their XAML references colours.
            var c = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = c; card2.Background = c;
        }
        /// <summary>
        /// Turns a hex colour string into a new solid brush; invalid input throws from
        /// ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string h) => new(
            (Color)ColorConverter.ConvertFromString(h));

        private void ApplyLanguage()
        {
            // Every text element and the OK button are filled in both branches, so no label keeps
            // its XAML default.
            if (_language == 0)
            { // عربي
                // Inherited by the children, so the whole dialog reads right-to-left in Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة سجل الرواتب";
                txtHelpSubtitle.Text = "سجل تاريخي لجميع مسيرات الرواتب";
                txtC1Title.Text = "محتوى التقرير";
                txtC1Body.Text = "• سجل تاريخي شامل لكل مسيرات الرواتب\n" +
                    "• يعرض كل سجل: الفترة + كود وأسم الموظف + الأساسي + البدلات + الإجمالي + الاستقطاعات + الصافي\n" +
                    "• الاستقطاعات = خصومات + أقساط قروض + سلف (مُجمّعة)\n" +
                    "• فلتر بالموظف (كل/محدد) والفترة (كل/محددة)\n" +
                    "• Pagination: 25/50/100 سجل في الصفحة\n" +
                    "• 4 بطاقات: السجلات + إجمالي المستحقات + الاستقطاعات + الصافي\n" +
                    "• الإحصائيات تعتمد على البيانات المفلترة (كل الصفحات لا الصفحة الحالية)";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• مرتّب بالفترة تنازلياً ثم بالاسم\n" +
                    "• الفلاتر تعمل فوراً — وترجع لأول صفحة\n" +
                    "• التصدير يصدر كل البيانات المفلترة (لا الصفحة الحالية فقط)\n" +
                    "• الطباعة تطبع كل البيانات المفلترة\n" +
                    "• CSV يستخدم quotes لحماية الأسماء العربية\n" +
                    "• 🔄 تحديث يرجع الفلاتر + يعيد التحميل";
                btnOK.Content = "فهمت ✓";
            }
            else
            { // English
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Payroll History Help";
                txtHelpSubtitle.Text = "Historical record of all payroll runs";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text = "• Comprehensive history of all payroll runs\n" +
                    "• Shows: Period + Code + Employee + Basic + Allowances + Gross + Deductions + Net\n" +
                    "• Deductions = Deductions + Loan installments + Advances (combined)\n" +
                    "• Filter by employee (all/specific) and period (all/specific)\n" +
                    "• Pagination: 25/50/100 records per page\n" +
                    "• 4 cards: Records + Total Gross + Deductions + Net\n" +
                    "• Stats based on all filtered data (not just current page)";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• Sorted by period descending then name\n" +
                    "• Filters apply instantly — reset to page 1\n" +
                    "• Export exports ALL filtered data (not just current page)\n" +
                    "• Print prints ALL filtered data\n" +
                    "• CSV uses quotes for Arabic names\n" +
                    "• 🔄 Refresh resets filters + reloads";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

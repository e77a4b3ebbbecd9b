/*
 * Presents an unchanging help page about the single-employee performance report, localised to
 * Arabic or English and coloured for dark or light mode. The constructor reads the language
 * argument and App.IsDarkMode, then calls ApplyLanguage and ApplyTheme after InitializeComponent
 * has created the named controls. The two button handlers just close the window. ApplyTheme is
 * public for later theme switches; the language cannot change after construction.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class IndividualReportHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic; any other value falls through to English in ApplyLanguage.
        /// </summary>
        private int _language;
        /// <summary>
        /// Tracks the palette last applied, starting from App.IsDarkMode.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The default language 0 makes a parameterless call produce the Arabic page.
        /// </summary>
        public IndividualReportHelpWindow(int language = 0)
        {
            // Must precede the other calls because it assigns the controls they update.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Either button closes the window without setting a result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Puts the dark or light brushes into this window's resource dictionary under five keys,
        /// then sets the four card backgrounds explicitly. Dark mode example: TitleForegroundBrush
        /// becomes #F1F5F9 and the cards become #1E293B.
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
            // Picks the card colour from _isDarkMode, which was set to the argument at the top of
            // this method, so it always matches the palette branch above.
            var cardBrush = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
            card4.Background = cardBrush;
        }

        /// <summary>
        /// Converts a hex string to a fresh SolidColorBrush, throwing if ColorConverter cannot
        /// parse it.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Writes all captions and card texts for the selected language; the card bodies use
        /// newline-separated bullet points. The printing card has five points and the others have
        /// four.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // The window's FlowDirection propagates to its children, mirroring the layout for
                // Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة التقرير الفردي";
                txtHelpSubtitle.Text = "دليل تقرير أداء الموظف";
                txtC1Title.Text = "نظرة عامة";
                txtC1Body.Text = "• تقرير مفصّل لأداء موظف واحد\n• يعرض بطاقة بيانات الموظف (الرمز، القسم، الوظيفة، تاريخ التعيين)\n• يعرض كل أهدافه مع الحالة والتقدم\n• يحسب متوسط الإنجاز الكلي مع شريط تقدم بصري";
                txtC2Title.Text = "الإحصائيات";
                txtC2Body.Text = "• 🎯 إجمالي الأهداف المسندة للموظف\n• ✅ عدد الأهداف المكتملة\n• ⏰ عدد الأهداف المتأخرة عن موعدها\n• 📊 متوسط نسبة الإنجاز لكل الأهداف";
                txtC3Title.Text = "الطباعة";
                txtC3Body.Text = "• اضغط 🖨️ لمعاينة تقرير الموظف\n• التقرير يُطبع بالطول (Portrait) مناسب لصفحة واحدة\n• يتضمن بيانات الموظف في رأس التقرير\n• ملخص إحصائي تحت بيانات الموظف\n• الأهداف المتأخرة بالأحمر والمكتملة بالأخضر";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• استخدم هذا التقرير في اجتماعات تقييم الأداء\n• اطبعه لكل موظف قبل المراجعة الدورية\n• قارن الأداء بين الفترات لمعرفة التطور\n• الأهداف مرتبة حسب الأولوية تلقائياً";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Individual Report Help";
                txtHelpSubtitle.Text = "Employee performance report guide";
                txtC1Title.Text = "Overview";
                txtC1Body.Text = "• Detailed performance report for a single employee\n• Shows employee profile card (code, dept, job, hire date)\n• Lists all goals with status and progress\n• Calculates overall average with visual progress bar";
                txtC2Title.Text = "Statistics";
                txtC2Body.Text = "• 🎯 Total goals assigned to employee\n• ✅ Number of completed goals\n• ⏰ Number of overdue goals\n• 📊 Average progress across all goals";
                txtC3Title.Text = "Printing";
                txtC3Body.Text = "• Click 🖨️ to preview employee report\n• Report prints in Portrait mode, fits one page\n• Includes employee info in report header\n• Statistical summary below employee data\n• Overdue goals in red, completed in green";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Use this report in performance review meetings\n• Print for each employee before periodic reviews\n• Compare performance across periods to track progress\n• Goals are automatically sorted by priority";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help dialog about pay periods, laid out as four titled cards, in Arabic or
 * English. Construction runs in a set order: the XAML elements are built, the language and the
 * current App.IsDarkMode flag are stored, the texts are written, and the theme brushes are applied
 * last. The texts only describe the pay-period screen; nothing here reads or changes period data.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class PayPeriodsHelpWindow : Window
    {
        /// <summary>
        /// Text set selector: only 0 means Arabic right-to-left; any other number shows English
        /// left-to-right.
        /// </summary>
        private int _language;
        /// <summary>
        /// Kept in step with the most recent ApplyTheme call, which is where it is read.
        /// </summary>
        private bool _isDarkMode;

        public PayPeriodsHelpWindow(int language = 0)
        {
            // Creates the named cards and text blocks; ApplyLanguage and ApplyTheme would find
            // them null if called before this.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close button and the OK button both end the dialog the same way.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Public so a theme toggle elsewhere can repaint an open dialog; each call rewrites all
        /// five resource keys, so the theme can be switched back and forth any number of times.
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
            // In dark mode the card colour equals CardBackgroundBrush; in light mode it is white.
            var c = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // All four cards are set by hand; a card added in XAML would need its own line here to
            // follow the theme.
            card1.Background = c; card2.Background = c; card3.Background = c; card4.Background = c;
        }

        /// <summary>
        /// Each call builds a fresh brush from a hex string; an unreadable string makes
        /// ColorConverter throw.
        /// </summary>
        private SolidColorBrush TB(string h) => new((Color)ColorConverter.ConvertFromString(h));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Mirrors the window and all its children for Arabic text.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة فترات الدفع";
                txtHelpSubtitle.Text = "دليل إعداد فترات صرف الرواتب";
                txtC1Title.Text = "إعداد الفترات";
                txtC1Body.Text = "• كل فترة تحدد نطاق زمني لحساب الراتب\n• الاسم بالعربي والإنجليزي (مثال: يناير 2026)\n• نوع الفترة: شهري أو أسبوعي أو نصف شهري\n• تاريخ البداية والنهاية وتاريخ الصرف";
                txtC2Title.Text = "التوليد التلقائي";
                txtC2Body.Text = "• زر ⚡ توليد سنة: ينشئ 12 فترة شهرية تلقائياً\n• تاريخ البداية: أول يوم من الشهر\n• تاريخ النهاية: آخر يوم من الشهر\n• تاريخ الصرف: يوم 25 من كل شهر\n• لا يكرر فترات موجودة مسبقاً";
                txtC3Title.Text = "حالات الفترة";
                txtC3Body.Text = "• 🟢 مفتوح: الفترة جاهزة لإدخال البيانات\n• 🟡 تمت المعالجة: تم حساب الرواتب لهذه الفترة\n• 🔵 مغلق: تم اعتماد وإغلاق الفترة نهائياً\n• لا يمكن حذف فترات مغلقة أو تمت معالجتها";
                txtC4Title.Text = "ملاحظات مهمة";
                txtC4Body.Text = "• يجب إنشاء فترات الدفع قبل إعداد الرواتب\n• كل فترة مرتبطة بسنة وشهر محددين\n• الفترات تُعرض بالترتيب من الأحدث للأقدم\n• يمكن البحث بالاسم أو رقم السنة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Pay Periods Help";
                txtHelpSubtitle.Text = "Guide to setting up salary payment periods";
                txtC1Title.Text = "Period Setup";
                txtC1Body.Text = "• Each period defines a time range for salary calculation\n• Arabic & English names (e.g., January 2026)\n• Period type: Monthly, Weekly, or Bi-Weekly\n• Start date, end date, and pay date";
                txtC2Title.Text = "Auto Generation";
                txtC2Body.Text = "• ⚡ Generate Year: Creates 12 monthly periods automatically\n• Start date: First day of month\n• End date: Last day of month\n• Pay date: 25th of each month\n• Skips already existing periods";
                txtC3Title.Text = "Period Statuses";
                txtC3Body.Text = "• 🟢 Open: Ready for data entry\n• 🟡 Processed: Salaries calculated for this period\n• 🔵 Closed: Period finalized and locked\n• Cannot delete closed or processed periods";
                txtC4Title.Text = "Important Notes";
                txtC4Body.Text = "• Pay periods must be created before payroll processing\n• Each period is linked to a specific year and month\n• Periods are displayed newest to oldest\n• Search by name or year number";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

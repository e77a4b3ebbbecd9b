/*
 * Shows a fixed help dialog for the bank transfers screen: it fills three cards of explanatory
 * text in Arabic or English and colours itself for a dark or light theme. The constructor builds
 * the XAML tree, records the language and the app-wide dark-mode flag, then runs ApplyLanguage and
 * then ApplyTheme. Both methods write straight into named elements, so they only work after
 * InitializeComponent. The language is fixed once the window is constructed, but ApplyTheme is
 * public, so the theme can be switched again while the window is open. Both buttons just close the
 * window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class BankTransfersHelpWindow : Window
    {
        /// <summary>
        /// 0 selects the Arabic text with right-to-left layout; any other value selects English.
        /// </summary>
        private int  _language;
        /// <summary>
        /// Holds the flag from the last ApplyTheme call and is only read inside ApplyTheme itself.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The language defaults to 0, so a caller that passes nothing gets the Arabic text. The
        /// theme is not a parameter: it is read from App.IsDarkMode when the window is constructed.
        /// </summary>
        public BankTransfersHelpWindow(int language = 0)
        {
            // Must come first, because it creates the named elements that ApplyLanguage and
            // ApplyTheme assign to.
            InitializeComponent();
            _language   = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click   (object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the five keyed brushes in the window's own resources, which elements that look
        /// these keys up dynamically pick up, and then paints the three cards directly.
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
                Resources["CardBackgroundBrush"]    = Brushes.White;
                Resources["FooterBackgroundBrush"]  = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]   = TB("#1E293B");
                Resources["TextForegroundBrush"]    = TB("#475569");
            }
            // Assigning Background directly gives each card a local value, which in WPF outranks
            // styles and resource lookups. The cards therefore follow the theme whatever their
            // XAML uses, with the same colour as the CardBackgroundBrush chosen above.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
        }

        /// <summary>
        /// Parses a hex colour string into a new brush on each call, so every resource assignment
        /// gets its own brush instance.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Both branches set the title, the subtitle, every card title and body and the OK caption,
        /// so no text keeps its XAML value whichever language is chosen.
        /// </summary>
        private void ApplyLanguage()
        {
            // Only the exact value 0 takes this branch; for example, language 1 and language 2
            // both fall through to the English text below.
            if (_language == 0)
            {
                // FlowDirection is inherited, so setting it on the window mirrors the layout of
                // the whole content tree.
                FlowDirection     = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة التحويلات البنكية";
                txtHelpSubtitle.Text = "شرح إنشاء ملفات التحويل البنكي للرواتب";
                txtC1Title.Text = "خطوات الاستخدام";
                txtC1Body.Text  = "1. 📅 اختر الفترة (الشهر) — يعرض فقط الفترات المعالجة/المعتمدة/المقفلة\n" +
                                   "2. 🏦 اختر البنك لتصفية التحويلات حسب بنك معين\n" +
                                   "   أو اختر 'كل البنوك' لعرض الجميع\n" +
                                   "3. راجع بيانات الموظفين: البنك + رقم الحساب + IBAN + المبلغ\n" +
                                   "4. ⚙️ 'إنشاء الملف' لإنتاج ملف التحويل (TXT) على سطح المكتب\n" +
                                   "5. 📊 'تصدير CSV' لتصدير بتنسيق CSV\n" +
                                   "6. 🖨️ 'طباعة' لطباعة كشف التحويلات";

                txtC2Title.Text = "ملف التحويل البنكي";
                txtC2Body.Text  = "• الملف يُنشأ بتنسيق Tab-separated (TSV)\n" +
                                   "• كل سطر: كود الموظف + الاسم + البنك + رقم الحساب + IBAN + المبلغ\n" +
                                   "• يُحفظ على سطح المكتب باسم:\n" +
                                   "  BankTransfer_[اسم البنك]_[التاريخ].txt\n" +
                                   "• يمكن رفعه مباشرة لنظام البنك (WPS/SWIFT)\n" +
                                   "• والموظفون الذين لهم صافي راتب > 0 فقط";

                txtC3Title.Text = "Dashboard ونصائح";
                txtC3Body.Text  = "• 4 بطاقات: عدد الموظفين + إجمالي التحويلات + عدد البنوك + متوسط التحويل\n" +
                                   "• المبلغ يظهر بلون أزرق وخط كبير عريض في Grid\n" +
                                   "• فلتر البنك يعمل فوراً بدون إعادة تحميل\n" +
                                   "• تأكد من صحة IBAN وأرقام الحسابات قبل إنشاء الملف";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection     = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Bank Transfers Help";
                txtHelpSubtitle.Text = "Creating bank transfer files for salary payments";
                txtC1Title.Text = "Usage Steps";
                txtC1Body.Text  = "1. 📅 Select period — shows only Processed/Approved/Closed periods\n" +
                                   "2. 🏦 Select bank to filter by specific bank\n" +
                                   "   or choose 'All Banks' to show all\n" +
                                   "3. Review employee data: Bank + Account + IBAN + Amount\n" +
                                   "4. ⚙️ 'Generate File' creates transfer file (TXT) on Desktop\n" +
                                   "5. 📊 'Export CSV' for CSV format\n" +
                                   "6. 🖨️ 'Print' for transfer statement";

                txtC2Title.Text = "Bank Transfer File";
                txtC2Body.Text  = "• File created in Tab-separated (TSV) format\n" +
                                   "• Each line: Employee code + Name + Bank + Account + IBAN + Amount\n" +
                                   "• Saved to Desktop as:\n" +
                                   "  BankTransfer_[BankName]_[Date].txt\n" +
                                   "• Can be uploaded directly to banking system (WPS/SWIFT)\n" +
                                   "• Only employees with net salary > 0";

                txtC3Title.Text = "Dashboard & Tips";
                txtC3Body.Text  = "• 4 cards: Employees + Total Transfers + Banks + Average\n" +
                                   "• Amount shown in blue bold large font in Grid\n" +
                                   "• Bank filter works instantly without reload\n" +
                                   "• Verify IBAN and account numbers before generating file";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

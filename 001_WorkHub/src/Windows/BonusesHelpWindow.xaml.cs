/*
 * Displays a static help dialog for the bonuses screen. Its three cards describe bonus data, the
 * pending, approved and paid lifecycle, and usage tips, in Arabic or English, with dark or light
 * colours. Construction loads the XAML, stores the language and the current App.IsDarkMode value,
 * and then applies the text before the colours; each step writes into elements that exist only
 * after InitializeComponent. The language is chosen once, while the public ApplyTheme can be run
 * again on the open window. Close and OK do the same thing: they close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class BonusesHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic with right-to-left layout; any other number gives English.
        /// </summary>
        private int  _language;
        /// <summary>
        /// Holds the flag from the latest ApplyTheme call; the constructor seeds it from
        /// App.IsDarkMode just before that first call.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Calling the constructor with no argument yields the Arabic version, because the
        /// parameter defaults to 0.
        /// </summary>
        public BonusesHelpWindow(int language = 0)
        {
            // Must run before the two Apply calls, because they assign to txtHelpTitle, card1 and
            // the other named elements it creates.
            InitializeComponent();
            _language   = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The title-bar close and the OK button share the same behaviour. Neither sets
        /// DialogResult, so the window returns no answer to its caller.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click   (object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Each branch replaces the same five keyed brushes in the window's resource dictionary, so
        /// both themes always define the full set of keys.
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
            // Recomputes the card colour from the field just assigned. The direct assignment is a
            // local value that takes precedence over styles, so card1 to card3 follow the theme
            // even if their XAML does not reference CardBackgroundBrush.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
        }

        /// <summary>
        /// Builds a new SolidColorBrush on each call from the hex text via ColorConverter; the cast
        /// is needed because ConvertFromString returns object.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Both branches fill the title, the subtitle, the three card titles and bodies and the OK
        /// caption, so the chosen language replaces every piece of text the window shows.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection is inherited, so setting it here mirrors the layout of every child
                // element.
                FlowDirection     = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة المكافآت";
                txtHelpSubtitle.Text = "شرح إدارة مكافآت وحوافز الموظفين";
                txtC1Title.Text = "بيانات المكافأة وأنواعها";
                txtC1Body.Text  = "• 👤 الموظف — يُختار من القائمة المنسدلة\n" +
                                   "• 🏷️ نوع المكافأة — 4 أنواع:\n" +
                                   "  → 🏅 أداء | 📅 سنوية | 📁 مشروع | 📦 أخرى\n" +
                                   "• 💰 المبلغ (إجباري) + 📅 تاريخ المكافأة\n" +
                                   "• 📆 شهر الصرف (yyyy-MM) — الشهر الذي سيُصرف فيه\n" +
                                   "• 📝 السبب / الملاحظات\n\n" +
                                   "Dashboard: 4 بطاقات (الإجمالي + معتمد + قيد الانتظار + إجمالي المبالغ)\n" +
                                   "فلاتر: بحث + نوع + حالة";

                txtC2Title.Text = "دورة حياة المكافأة";
                txtC2Body.Text  = "• ⏳ قيد الانتظار (Pending) — عند الإنشاء\n" +
                                   "  → يمكن تعديلها أو حذفها\n" +
                                   "• ✅ معتمد (Approved) — بعد الضغط على 'اعتماد'\n" +
                                   "  → يُسجّل approved_by + approved_date\n" +
                                   "  → يمكن تعديلها لا حذفها\n" +
                                   "• 💳 مدفوع (Paid) — بعد صرفها في المسيّر\n" +
                                   "  → لا يمكن تعديلها أو حذفها\n\n" +
                                   "الاعتماد يحتاج تأكيد من المستخدم";

                txtC3Title.Text = "نصائح";
                txtC3Body.Text  = "• Double-click على سطر لفتح نافذة التعديل\n" +
                                   "• المبلغ يظهر بلون ذهبي وخط عريض في Grid\n" +
                                   "• الحالة تظهر كـ badge ملون\n" +
                                   "• شهر الصرف مهم لربط المكافأة بمسيّر الرواتب\n" +
                                   "• استخدم فلتر 'قيد الانتظار' لمراجعة المكافآت المعلقة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Set to left-to-right explicitly, in the same way as the Arabic branch sets
                // right-to-left.
                FlowDirection     = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Bonuses Help";
                txtHelpSubtitle.Text = "Managing employee bonuses and incentives";
                txtC1Title.Text = "Bonus Data & Types";
                txtC1Body.Text  = "• 👤 Employee — selected from dropdown\n" +
                                   "• 🏷️ Bonus Type — 4 types:\n" +
                                   "  → 🏅 Performance | 📅 Annual | 📁 Project | 📦 Other\n" +
                                   "• 💰 Amount (required) + 📅 Bonus Date\n" +
                                   "• 📆 Pay Month (yyyy-MM) — month to be paid in\n" +
                                   "• 📝 Reason / Notes\n\n" +
                                   "Dashboard: 4 cards (Total + Approved + Pending + Total Amount)\n" +
                                   "Filters: Search + Type + Status";

                txtC2Title.Text = "Bonus Lifecycle";
                txtC2Body.Text  = "• ⏳ Pending — on creation\n" +
                                   "  → Can be edited or deleted\n" +
                                   "• ✅ Approved — after clicking 'Approve'\n" +
                                   "  → Records approved_by + approved_date\n" +
                                   "  → Can be edited but not deleted\n" +
                                   "• 💳 Paid — after payroll processing\n" +
                                   "  → Cannot be edited or deleted\n\n" +
                                   "Approval requires user confirmation";

                txtC3Title.Text = "Tips";
                txtC3Body.Text  = "• Double-click a row to open edit window\n" +
                                   "• Amount shown in gold color with bold font in Grid\n" +
                                   "• Status shown as colored badge\n" +
                                   "• Pay month is important for payroll ixverention\n" +
                                   "• Use 'Pending' filter to review awaiting bonuses";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

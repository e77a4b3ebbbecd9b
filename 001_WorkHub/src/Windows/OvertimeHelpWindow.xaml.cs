/*
 * Shows a fixed help dialog about entering overtime, in Arabic or English and in a dark or light
 * palette. The constructor builds the markup, stores the requested language and the app-wide
 * dark-mode flag, then fills every caption once and paints the brushes. ApplyTheme is public, so
 * the palette can be switched again while the window is open, but the language cannot change after
 * construction. Both buttons only close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class OvertimeHelpWindow : Window
    {
        /// <summary>
        /// Selects the text set: 0 gives Arabic and any other value gives English. Only
        /// ApplyLanguage reads it.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the palette that ApplyTheme last applied. It starts from App.IsDarkMode, and each
        /// later ApplyTheme call overwrites it.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The default argument of 0 means a caller that passes nothing gets the Arabic,
        /// right-to-left layout.
        /// </summary>
        public OvertimeHelpWindow(int language = 0)
        {
            // Must run before the language and theme steps, because the named text blocks and
            // cards they write to are created here.
            InitializeComponent();
            _language = language;
            // The app flag is read only once here. A later change to App.IsDarkMode reaches this
            // window only through an explicit ApplyTheme call.
            _isDarkMode = App.IsDarkMode;
            // Language and theme set separate properties, so their order does not matter as long
            // as both come after InitializeComponent.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Stores five brushes under fixed keys in this window's own resource dictionary, so any
        /// lookup of those keys from inside the window resolves to the chosen palette.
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

            // Each card also gets its background as a local value, which in WPF outranks style
            // setters. In both branches the brush matches the CardBackgroundBrush entry.
            var cardBrush = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
            card4.Background = cardBrush;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string with ColorConverter and wraps the result in a new brush on
        /// every call. A malformed string would throw from the parse.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // FlowDirection is inherited by child elements, so setting it on the window
                // mirrors the whole layout.
                FlowDirection = FlowDirection.RightToLeft;

                txtHelpTitle.Text = "مساعدة العمل الإضافي";
                txtHelpSub.Text = "دليل إدارة ساعات العمل الإضافي";

                t1.Text = "أنواع العمل الإضافي";
                b1.Text =
                    "• عادي (1.5x): عمل إضافي بعد ساعات العمل الرسمية\n" +
                    "• عطلة (2.0x): عمل في أيام العطل الرسمية\n" +
                    "• ليلي (1.5x): عمل إضافي في الفترة الليلية\n" +
                    "• طوارئ (2.5x): استدعاء طارئ خارج أوقات العمل";

                t2.Text = "حساب المبلغ";
                // The formula and its worked figures are literal text (3 × 2.0 × 50 = 300).
                // Nothing here reads configured rates, so the text stays as written whatever rates
                // are in use.
                b2.Text =
                    "المبلغ = عدد الساعات × المعدل × سعر الساعة\n\n" +
                    "مثال: 3 ساعات عطلة بسعر 50 ريال\n" +
                    "= 3 × 2.0 × 50 = 300 ريال\n\n" +
                    "يتم حساب الساعات تلقائياً من وقت البدء والانتهاء\n" +
                    "المعدل يتغير تلقائياً حسب نوع العمل الإضافي";

                t3.Text = "دورة الاعتماد";
                b3.Text =
                    "• ⏳ قيد الانتظار: السجل الجديد ينتظر اعتماد المدير\n" +
                    "• ✅ معتمد: تمت الموافقة ويُحتسب في الراتب\n" +
                    "• ❌ مرفوض: لم تتم الموافقة\n\n" +
                    "السجلات المعتمدة لا يمكن تعديلها\n" +
                    "يمكن اعتماد أو رفض السجلات من الصفحة الرئيسية";

                t4.Text = "اختصارات لوحة المفاتيح";
                b4.Text =
                    "• Enter: الانتقال للحقل التالي\n" +
                    "• Shift+Delete: حذف السجل المحدد\n" +
                    "• نقر مزدوج: تعديل الخلية\n" +
                    "• صيغة الوقت: HH:mm (مثال: 17:30)";

                // Both branches assign the same controls. A control added to one branch needs a
                // matching assignment in the other.
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;

                txtHelpTitle.Text = "Overtime Help";
                txtHelpSub.Text = "Guide to managing overtime hours";

                t1.Text = "Overtime Types";
                b1.Text =
                    "• Normal (1.5x): After regular work hours\n" +
                    "• Holiday (2.0x): Work on public holidays\n" +
                    "• Night (1.5x): Night shift overtime\n" +
                    "• Emergency (2.5x): Emergency call outside hours";

                t2.Text = "Amount Calculation";
                b2.Text =
                    "Amount = Hours × Rate × Hourly Rate\n\n" +
                    "Example: 3 hours holiday at 50 QAR\n" +
                    "= 3 × 2.0 × 50 = 300 QAR\n\n" +
                    "Hours auto-calculated from start/end times\n" +
                    "Rate auto-changes based on overtime type";

                t3.Text = "Approval Workflow";
                b3.Text =
                    "• ⏳ Pending: New record awaiting manager approval\n" +
                    "• ✅ Approved: Approved and counted in salary\n" +
                    "• ❌ Rejected: Not approved\n\n" +
                    "Approved records cannot be edited\n" +
                    "Approve/reject from the main page";

                t4.Text = "Keyboard Shortcuts";
                b4.Text =
                    "• Enter: Move to next field\n" +
                    "• Shift+Delete: Delete selected record\n" +
                    "• Double-click: Edit cell\n" +
                    "• Time format: HH:mm (e.g., 17:30)";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

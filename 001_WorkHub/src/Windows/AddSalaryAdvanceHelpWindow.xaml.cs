/*
 * Shows a fixed help panel about requesting or editing a salary advance. It has two text cards in
 * Arabic or English, with colours picked for dark or light mode. The constructor fills in the text
 * first and then the colours, and ApplyTheme stays public so a caller can recolour a window that
 * is already open.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Work_Hub.Windows
{
    public partial class AddSalaryAdvanceHelpWindow : Window
    {
        /// <summary>
        /// Language code read once by ApplyLanguage: 0 selects Arabic, and every other value
        /// selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Mirror of the last theme applied; each ApplyTheme call sets it again.
        /// </summary>
        private bool _isDarkMode;

        public AddSalaryAdvanceHelpWindow(int language = 0)
        {
            // Must run first, because it creates txtHelpTitle, card1 and the other named elements
            // that the two Apply calls write to.
            InitializeComponent();
            _language = language;
            // Seeds the mode from the global App.IsDarkMode, so a new window starts in the
            // application's current mode.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Neither handler sets DialogResult, so a ShowDialog caller gets false whichever button is
        /// used.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Each branch replaces entries in this window's own resource dictionary; in WPF only
            // elements that look these keys up dynamically repaint when an entry is replaced.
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
            // Same brush choice as CardBackgroundBrush, written as a local value on both cards so
            // they change however their Background was set before.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb;
        }
        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on each call; a string ColorConverter cannot
        /// parse makes it throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Sets FlowDirection as well as the text, so Arabic lays out right to left and English
            // left to right.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة طلب/تعديل السلفة";
                txtHelpSubtitle.Text = "شرح نافذة إدخال بيانات السلفة";
                txtC1Title.Text = "الحقول";
                // Lines joined with "\n" show as separate bullets inside one text element.
                txtC1Body.Text =
                    "• 👤 الموظف (إجباري) — في وضع التعديل يكون محقق\n" +
                    "• 💰 المبلغ (إجباري) — قيمة السلفة المطلوبة (برتقالي)\n" +
                    "• 🔢 عدد الأقساط — 1 = دفعة واحدة\n" +
                    "• 📅 تاريخ الطلب — تاريخ تقديم الطلب\n" +
                    "• 📆 شهر بداية الخصم — بصيغة yyyy-MM\n" +
                    "• 📝 السبب — متعدد الأسطر";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text =
                    "• السلفة الجديدة تبدأ بحالة 'قيد الانتظار'\n" +
                    "• يجب اعتمادها من الشاشة الرئيسية قبل الصرف\n" +
                    "• في وضع التعديل — لا يمكن تغيير الموظف\n" +
                    "• شهر بداية الخصم يحدد متى يبدأ استقطاع السلفة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Request/Edit Advance Help";
                txtHelpSubtitle.Text = "Advance data entry window";
                txtC1Title.Text = "Fields";
                txtC1Body.Text =
                    "• 👤 Employee (required) — disabled in edit mode\n" +
                    "• 💰 Amount (required) — advance value (orange)\n" +
                    "• 🔢 Installments — 1 = single payment\n" +
                    "• 📅 Request Date — submission date\n" +
                    "• 📆 Deduct From Month — format yyyy-MM\n" +
                    "• 📝 Reason — multi-line";
                txtC2Title.Text = "Tips";
                txtC2Body.Text =
                    "• New advance starts as 'Pending'\n" +
                    "• Must be approved from main screen before payment\n" +
                    "• In edit mode — employee cannot be changed\n" +
                    "• Deduct month determines when salary deduction begins";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

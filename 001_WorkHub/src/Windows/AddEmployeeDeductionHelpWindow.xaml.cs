/*
 * Shows a two-language help dialog for the deduction entry window, with one card listing the
 * fields and one card of tips. The constructor creates the controls, then sets the text from the
 * language argument and the colours from App.IsDarkMode. After that, only ApplyTheme can change
 * anything, and either button just closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AddEmployeeDeductionHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic and anything else means English. The value is read once, during
        /// construction.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// The order matters: named controls are null until InitializeComponent runs, and
        /// ApplyTheme overwrites resource brushes that the XAML may also declare, so the theme is
        /// applied after the text.
        /// </summary>
        public AddEmployeeDeductionHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers close the window without setting DialogResult, so the dialog returns no
        /// choice to its caller.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Public so a caller can switch the theme on a window that is already open. It stores the
        /// flag, swaps the five keyed brushes in this window's Resources, and sets the card
        /// backgrounds explicitly.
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
            // The dark card brush is built from the same hex string as the CardBackgroundBrush
            // entry, so both surfaces look the same even though they are different objects.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
        }

        /// <summary>
        /// A new unfrozen SolidColorBrush is made for each call. A hex string that ColorConverter
        /// cannot parse raises an exception here.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // The test is equality with 0, so every other code, including unexpected ones, shows
            // the English text.
            if (_language == 0)
            {
                // Setting FlowDirection on the window mirrors the whole layout, not only the
                // strings, so the Arabic bullet lines line up from the right edge.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة إضافة/تعديل الخصم";
                txtHelpSubtitle.Text = "شرح نافذة إدخال بيانات الخصم";
                txtC1Title.Text = "الحقول";
                txtC1Body.Text = "• 👤 الموظف (إجباري) — في وضع التعديل يكون محقق\n• 🏷️ نوع الخصم (إجباري) — من جدول أنواع الخصومات\n  → عند اختيار النوع يُملأ المبلغ الافتراضي تلقائياً\n• 💰 المبلغ / النسبة — القيمة (أحمر عريض)\n• 📝 السبب — اختياري متعدد الأسطر\n• 📅 من/إلى تاريخ — فترة السريان\n• ✅ نشط — CheckBox لتفعيل/إيقاف";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• القيمة الافتراضية تتغير تلقائياً عند تغيير النوع\n• الخصم بدون تاريخ نهاية = خصم دائم\n• في وضع التعديل — لا يمكن تغيير الموظف\n• البيانات تُسجّل مع SyncService للمزامنة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Add/Edit Deduction Help";
                txtHelpSubtitle.Text = "Deduction data entry window";
                txtC1Title.Text = "Fields";
                txtC1Body.Text = "• 👤 Employee (required) — disabled in edit mode\n• 🏷️ Deduction Type (required) — from types table\n  → Selecting type auto-fills default amount\n• 💰 Amount / Rate — value (red bold)\n• 📝 Reason — optional multi-line\n• 📅 Start/End Date — validity period\n• ✅ Active — checkbox to enable/disable";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• Default value changes when type changes\n• No end date = permanent deduction\n• In edit mode — employee cannot be changed\n• Data synced via SyncService";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

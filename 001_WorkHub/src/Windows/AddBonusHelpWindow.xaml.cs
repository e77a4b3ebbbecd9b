/*
 * Shows a two-card help dialog for bonus entry, in Arabic or English and with a light or dark
 * palette. The constructor builds the XAML elements, stores the language code and copies the
 * app-wide dark-mode flag, then fills the text and applies the colors. ApplyTheme is public, so an
 * open window can be recolored later.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AddBonusHelpWindow : Window
    {
        private int _language;
        /// <summary>
        /// Seeded from App.IsDarkMode and overwritten by each ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public AddBonusHelpWindow(int language = 0)
        {
            // Must run first because named elements such as txtHelpTitle and card1 are assigned
            // here, and both Apply methods write to them.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons only close the window and set no dialog result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Both branches replace the same five keys in this window's resource dictionary, so
            // switching either way leaves no brush from the other palette behind.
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
            // Cards also get a direct Background equal to CardBackgroundBrush for the mode. For
            // example, dark mode gives each card a new brush parsed from "#1E293B".
            var cc = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cc; card2.Background = cc;
        }

        /// <summary>
        /// Builds a new brush on every call, and ColorConverter throws if the string is not a color
        /// it can parse.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only code 0 selects Arabic, and any other value, such as 1 or -1, falls to English.
            // FlowDirection is inherited by child elements, so the whole layout mirrors.
            if (_language == 0) // عربي
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة إضافة/تعديل المكافأة";
                txtHelpSubtitle.Text = "شرح نافذة إدخال بيانات المكافأة";
                txtC1Title.Text = "الحقول";
                txtC1Body.Text = "• 👤 الموظف (إجباري) — في وضع التعديل يكون محقق\n• 🏷\uFE0F نوع المكافأة — أداء / سنوية / مشروع / أخرى\n• 💰 المبلغ (إجباري) — يظهر بلون ذهبي\n• 📅 تاريخ المكافأة — تاريخ صدور القرار\n• 📆 شهر الصرف — بصيغة yyyy-MM (مثال: 2026-03)\n• 📝 السبب / الملاحظات — متعدد الأسطر";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• المكافأة الجديدة تبدأ بحالة 'قيد الانتظار'\n• يجب اعتمادها من الشاشة الرئيسية قبل الصرف\n• شهر الصرف مهم لربطها بمسيّر الرواتب\n• في وضع التعديل — لا يمكن تغيير الموظف";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Add/Edit Bonus Help";
                txtHelpSubtitle.Text = "Bonus data entry window";
                txtC1Title.Text = "Fields";
                txtC1Body.Text = "• 👤 Employee (required) — disabled in edit mode\n• 🏷\uFE0F Bonus Type — Performance / Annual / Project / Other\n• 💰 Amount (required) — shown in gold color\n• 📅 Bonus Date — decision date\n• 📆 Pay Month — format yyyy-MM (e.g., 2026-03)\n• 📝 Reason / Notes — multi-line";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• New bonuses start as 'Pending'\n• Must be approved from main screen before payment\n• Pay month important for payroll ixverention\n• In edit mode — employee cannot be changed";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

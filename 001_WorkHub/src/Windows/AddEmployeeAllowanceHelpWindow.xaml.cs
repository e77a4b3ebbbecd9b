/*
 * Shows a two-language help dialog that explains the allowance entry window's fields and gives
 * tips. The constructor builds the XAML tree, takes the language from its argument and the theme
 * from App.IsDarkMode, fills every text block once, and then recolours the window. ApplyTheme
 * stays public so the theme can be applied again on an open window. Both buttons only close the
 * dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AddEmployeeAllowanceHelpWindow : Window
    {
        /// <summary>
        /// Language code fixed at construction: 0 selects Arabic and any other value selects
        /// English. Only ApplyLanguage reads it, and only from the constructor, so changing it
        /// later does not change the text already shown.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// InitializeComponent has to run first because ApplyLanguage and ApplyTheme write to named
        /// elements such as txtHelpTitle and card1, and those elements exist only after it runs.
        /// </summary>
        public AddEmployeeAllowanceHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close and OK buttons do the same thing, and neither sets DialogResult, so a caller
        /// using ShowDialog cannot tell which one was pressed.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the five brush entries in this window's own Resources with either the dark set
        /// or the light set, then paints the two cards directly. Each assignment overwrites the
        /// previous brush under that key, so calling it repeatedly just switches between the sets.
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
            // cardBg follows the flag stored above, so it always matches the CardBackgroundBrush
            // entry chosen in the branch, although the dark case is a separate brush instance.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string with ColorConverter and wraps the result in a new brush on
        /// every call. A string the converter cannot read throws an exception instead of falling
        /// back to a default colour.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only the value 0 gives right-to-left Arabic. Negative values and values above 0 all
            // fall through to English.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة إضافة/تعديل البدل";
                txtHelpSubtitle.Text = "شرح نافذة إدخال بيانات البدل";
                txtC1Title.Text = "الحقول";
                txtC1Body.Text = "• 👤 الموظف (إجباري) — في وضع التعديل يكون محقق\n• 🏷️ نوع البدل (إجباري) — من جدول أنواع البدلات\n  → عند اختيار النوع يُملأ المبلغ الافتراضي تلقائياً\n• 💰 المبلغ / النسبة — القيمة الثابتة أو النسبة المئوية\n  (يظهر بلون أخضر)\n• 📅 من تاريخ — بداية سريان البدل\n• 📅 إلى تاريخ (اختياري) — اتركه فارغ لبدل مستمر\n• ✅ نشط — CheckBox لتفعيل/إيقاف البدل";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• القيمة الافتراضية تتغير تلقائياً عند تغيير النوع\n• يمكن تعديل القيمة بعد الملء التلقائي\n• البدل بدون تاريخ نهاية = بدل دائم/مستمر\n• في وضع التعديل — لا يمكن تغيير الموظف\n• البيانات تُسجّل مع SyncService للمزامنة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Add/Edit Allowance Help";
                txtHelpSubtitle.Text = "Allowance data entry window";
                txtC1Title.Text = "Fields";
                txtC1Body.Text = "• 👤 Employee (required) — disabled in edit mode\n• 🏷️ Allowance Type (required) — from types table\n  → Selecting type auto-fills default amount\n• 💰 Amount / Rate — fixed value or percentage\n  (shown in green color)\n• 📅 Start Date — when allowance takes effect\n• 📅 End Date (optional) — leave empty for ongoing\n• ✅ Active — checkbox to enable/disable";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• Default value changes automatically when type changes\n• You can modify the value after auto-fill\n• No end date = permanent/ongoing allowance\n• In edit mode — employee cannot be changed\n• Data synced via SyncService";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

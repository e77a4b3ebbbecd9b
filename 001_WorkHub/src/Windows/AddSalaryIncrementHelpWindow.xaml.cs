/*
 * Shows a help panel for adding or editing a salary increment as two cards of text, chosen by a
 * language code, in a dark or light palette. The constructor writes the text before the colours,
 * and the public ApplyTheme can be called again later to switch palettes on an open window. The
 * window computes nothing; the salary formulas it shows are plain text.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Work_Hub.Windows
{
    public partial class AddSalaryIncrementHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic; any other number falls through to English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the mode last passed to ApplyTheme.
        /// </summary>
        private bool _isDarkMode;

        public AddSalaryIncrementHelpWindow(int language = 0)
        {
            // Creates the named elements used below; calling ApplyLanguage or ApplyTheme before it
            // would find them null.
            InitializeComponent();
            _language = language;
            // Starts from the application-wide setting rather than from a constructor argument.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// BtnClose and the OK button both just close the window, without setting a dialog result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Callable after construction; only this window's dictionary and its two cards change.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // The dark and light branches set the same five resource keys, so toggling back and
            // forth leaves no entry from the other palette behind.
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
            // Matches CardBackgroundBrush exactly, set as a direct value on card1 and card2.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb;
        }
        /// <summary>
        /// Makes a new brush per call; a hex string that does not parse makes ColorConverter throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة إضافة/تعديل الزيادة";
                txtHelpSubtitle.Text = "شرح نافذة إدخال بيانات الزيادة";
                txtC1Title.Text = "الحقول";
                // The formula text describes the entry form; for example, an old salary of 5000
                // with 10% gives 5000 + 5000×10/100 = 5500.
                txtC1Body.Text =
                    "• 👤 الموظف (إجباري) — في وضع التعديل يكون محقق\n" +
                    "  → عند الاختيار يُجلب الراتب الحالي تلقائياً\n" +
                    "• 💰 الراتب الحالي — من employee_salaries (للقراءة فقط)\n" +
                    "• 🔧 طريقة الزيادة:\n" +
                    "  → مبلغ ثابت: الراتب الجديد = القديم + المبلغ\n" +
                    "  → نسبة مئوية: الراتب الجديد = القديم + (القديم × النسبة/100)\n" +
                    "• 📊 القيمة — المبلغ أو النسبة (أخضر عريض)\n" +
                    "• ✅ الراتب الجديد — يُحسب لحظياً (خلفية خضراء)\n" +
                    "• 📅 تاريخ السريان\n" +
                    "• 📝 السبب — اختياري";
                txtC2Title.Text = "نصائح";
                // This tips card has five bullets, and its English counterpart below keeps the
                // same five in the same order.
                txtC2Body.Text =
                    "• الزيادة الجديدة تبدأ بحالة 'قيد الانتظار'\n" +
                    "• يجب تطبيقها من الشاشة الرئيسية لتحديث الراتب\n" +
                    "• الراتب الجديد يتغير فوراً عند تغيير القيمة أو الطريقة\n" +
                    "• في وضع التعديل — لا يمكن تغيير الموظف\n" +
                    "• النسبة تُحفظ تلقائياً حتى لو اخترت مبلغ ثابت";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Add/Edit Increment Help";
                txtHelpSubtitle.Text = "Increment data entry window";
                txtC1Title.Text = "Fields";
                txtC1Body.Text =
                    "• 👤 Employee (required) — disabled in edit mode\n" +
                    "  → Selecting auto-fetches current salary\n" +
                    "• 💰 Current Salary — from employee_salaries (read-only)\n" +
                    "• 🔧 Method:\n" +
                    "  → Fixed Amount: New = Old + Amount\n" +
                    "  → Percentage: New = Old + (Old × Pct/100)\n" +
                    "• 📊 Value — amount or percentage (green bold)\n" +
                    "• ✅ New Salary — auto-calculated (green background)\n" +
                    "• 📅 Effective Date\n" +
                    "• 📝 Reason — optional";
                txtC2Title.Text = "Tips";
                txtC2Body.Text =
                    "• New increment starts as 'Pending'\n" +
                    "• Must be applied from main screen to update salary\n" +
                    "• New salary updates instantly when value/method changes\n" +
                    "• In edit mode — employee cannot be changed\n" +
                    "• Percentage is auto-saved even for fixed amount method";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

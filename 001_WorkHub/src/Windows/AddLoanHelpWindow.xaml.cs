/*
 * Shows a two-language help dialog for the loan entry window, with a card describing the fields
 * and a card of tips. The constructor creates the controls, then fills the text from the language
 * argument and colours the window from App.IsDarkMode. ApplyTheme is public so the colours can
 * change afterwards. Both buttons only close the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AddLoanHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic and any other value means English. Nothing reads it after construction.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Named controls such as btnOK and card2 are assigned by InitializeComponent, so both
        /// setup calls depend on it having already run.
        /// </summary>
        public AddLoanHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons call Close and leave DialogResult unset, so the caller gets no separate
        /// accept result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Stores the flag, replaces the five keyed brushes in this window's Resources with the
        /// dark or light set, and repaints the two cards. Calling it again simply overwrites those
        /// entries.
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
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
        }

        /// <summary>
        /// Each call parses a "#RRGGBB" string with ColorConverter and returns a new brush. A
        /// string it cannot parse throws an exception.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Equality with 0 is the only test, so every other code shows English.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة إضافة/تعديل القرض";
                txtHelpSubtitle.Text = "شرح نافذة إدخال بيانات القرض";
                txtC1Title.Text = "الحقول";
                // The body describes the monthly installment as the loan amount divided by the
                // number of installments; for example, 6000 over the default 12 gives 500. It is
                // static text only, so it has to be kept in step with the loan window's
                // calculation by hand, in both languages.
                txtC1Body.Text = "• 👤 الموظف (إجباري) — في وضع التعديل يكون محقق\n• 💰 مبلغ القرض (إجباري) — يظهر بلون بنفسجي\n• 🔢 عدد الأقساط — الافتراضي 12 شهر\n• 📊 مبلغ القسط الشهري — يُحسب تلقائياً:\n  = مبلغ القرض ÷ عدد الأقساط\n  (حقل بنفسجي للقراءة فقط — يتحدث فوراً)\n• 📅 تاريخ بداية القرض\n• 📝 السبب — اختياري";
                txtC2Title.Text = "نصائح";
                txtC2Body.Text = "• القرض الجديد يبدأ بحالة 'نشط' مع 0 أقساط مدفوعة\n• القسط يُحسب لحظياً عند تغيير المبلغ أو عدد الأقساط\n• في وضع التعديل — لا يمكن تغيير الموظف\n• البيانات تُسجّل مع SyncService للمزامنة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Add/Edit Loan Help";
                txtHelpSubtitle.Text = "Loan data entry window";
                txtC1Title.Text = "Fields";
                txtC1Body.Text = "• 👤 Employee (required) — disabled in edit mode\n• 💰 Loan Amount (required) — shown in purple\n• 🔢 Installments — default 12 months\n• 📊 Monthly Installment — auto-calculated:\n  = Loan Amount ÷ Installments\n  (Purple read-only field — updates instantly)\n• 📅 Loan Start Date\n• 📝 Reason — optional";
                txtC2Title.Text = "Tips";
                txtC2Body.Text = "• New loan starts as 'Active' with 0 paid installments\n• Installment calculated live when amount or count changes\n• In edit mode — employee cannot be changed\n• Data synced via SyncService";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

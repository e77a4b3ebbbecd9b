/*
 * Builds the help dialog for the salary advances screen, covering the advance fields, the status
 * lifecycle and the dashboard cards in Arabic or English. The constructor sets up the XAML tree,
 * records the language and the application's dark-mode flag, then applies the text before the
 * theme. ApplyTheme is public and can restyle the open window later. All three cards receive the
 * same background.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class SalaryAdvancesHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic, and every other value means English, since ApplyLanguage tests only for
        /// 0.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// ApplyLanguage runs before ApplyTheme. The two touch different properties, text and flow
        /// direction versus brushes, so neither overwrites the other.
        /// </summary>
        public SalaryAdvancesHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Dark mode maps WindowBackgroundBrush, CardBackgroundBrush, FooterBackgroundBrush,
        /// TitleForegroundBrush and TextForegroundBrush to a dark palette, and light mode maps the
        /// same five keys to lighter colors. Both branches must therefore keep the same key set.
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
            // Recomputed from the field just set, so it always agrees with the isDarkMode
            // argument.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = bg; card2.Background = bg; card3.Background = bg;
        }

        /// <summary>
        /// Converts a hex literal to a brush via ColorConverter, which returns object and so needs
        /// the cast to Color.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Texts are assigned in the same order in both branches, so each named TextBlock
                // receives a value whichever language is chosen.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة سلف الرواتب";
                txtHelpSubtitle.Text = "شرح إدارة السلف والتسبيقات";
                txtC1Title.Text = "بيانات السلفة";
                txtC1Body.Text = "• 👤 الموظف — يُختار من القائمة\n• 💰 المبلغ — قيمة السلفة المطلوبة\n• 📅 تاريخ الطلب — تاريخ تقديم الطلب\n• 📆 شهر بداية الخصم (yyyy-MM) — متى يبدأ الخصم من الراتب\n• 🔢 عدد الأقساط — دفعة واحدة أو أقساط شهرية\n• 📝 السبب — توثيق سبب السلفة\n\nGrid يعرض: المبلغ (برتقالي) + تاريخ الطلب + شهر الخصم + الأقساط + الحالة";
                txtC2Title.Text = "دورة حياة السلفة";
                txtC2Body.Text = "• ⏳ قيد الانتظار (Pending) — عند الإنشاء\n  → يمكن تعديلها أو حذفها\n• ✅ معتمد (Approved) — بعد اعتماد المدير\n  → يُسجّل approved_by + approved_date\n• 💳 مدفوع (Paid) — بعد صرفها\n  → لا يمكن حذفها\n• ❌ مرفوض (Rejected) — تم رفض الطلب\n\n⚠️ التعديل فقط للسلف المعلقة (Pending)";
                txtC3Title.Text = "Dashboard ونصائح";
                txtC3Body.Text = "• 5 بطاقات: الإجمالي + قيد الانتظار + معتمد + مدفوع + إجمالي المبالغ\n• إجمالي المبالغ يستبعد المرفوضة\n• فلتر بالحالة لمراجعة السلف المعلقة\n• 'دفعة واحدة' = الخصم كامل من شهر واحد\n• 🖨️ طباعة لتوثيق السلف";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Salary Advances Help";
                txtHelpSubtitle.Text = "Managing salary advances and prepayments";
                txtC1Title.Text = "Advance Data";
                // The help strings are plain text. The \n escapes break lines, and the emoji are
                // literal characters rather than icons from resources.
                txtC1Body.Text = "• 👤 Employee — selected from dropdown\n• 💰 Amount — requested advance value\n• 📅 Request Date — submission date\n• 📆 Deduct From Month (yyyy-MM) — when salary deduction starts\n• 🔢 Installments — single or monthly payments\n• 📝 Reason — documentation\n\nGrid shows: Amount (orange) + Request date + Deduct month + Installments + Status";
                txtC2Title.Text = "Advance Lifecycle";
                txtC2Body.Text = "• ⏳ Pending — on creation\n  → Can be edited or deleted\n• ✅ Approved — after manager approval\n  → Records approved_by + approved_date\n• 💳 Paid — after disbursement\n  → Cannot be deleted\n• ❌ Rejected — request denied\n\n⚠️ Edit only for Pending advances";
                txtC3Title.Text = "Dashboard & Tips";
                txtC3Body.Text = "• 5 cards: Total + Pending + Approved + Paid + Total Amount\n• Total amount excludes rejected\n• Filter by status to review pending\n• 'Single' = full deduction from one month\n• 🖨️ Print for documentation";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

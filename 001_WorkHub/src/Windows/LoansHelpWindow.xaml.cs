/*
 * Shows a fixed help dialog about employee loans in Arabic or English, themed for light or dark
 * mode. The constructor builds the markup, stores the language code and App.IsDarkMode, then runs
 * ApplyLanguage before ApplyTheme. The public ApplyTheme can repaint the open window later. It
 * follows the same pattern as the leave settlement help window, but with three cards.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class LoansHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic, right-to-left; every other value gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Omitting the argument opens the Arabic version.
        /// </summary>
        public LoansHelpWindow(int language = 0)
        {
            // Has to precede the two apply calls because they write to the named controls created
            // here.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons simply close the window without returning any result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps five keyed brushes in the window resources, which dynamic resource references pick
        /// up at once. It then sets the three card backgrounds directly, and each call allocates
        /// new brushes.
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
            // The direct assignment is a local value and wins over style setters. It uses the same
            // colour as CardBackgroundBrush for the chosen theme.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
        }

        /// <summary>
        /// Parses a hex colour string into a new SolidColorBrush; a string ColorConverter cannot
        /// parse throws.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Text only: FlowDirection is flipped for Arabic and each title, body and caption is
        /// replaced with a literal string, so nothing here reads loan data.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة قروض الموظفين";
                txtHelpSubtitle.Text = "شرح إدارة قروض الموظفين وأقساطها";
                txtC1Title.Text = "بيانات القرض";
                txtC1Body.Text =
                    "• 👤 الموظف — يُختار من القائمة\n" +
                    "• 💰 مبلغ القرض + 🔢 عدد الأقساط\n" +
                    "• 📊 مبلغ القسط الشهري = مبلغ القرض ÷ عدد الأقساط\n" +
                    "  (يُحسب تلقائياً — حقل بنفسجي للقراءة فقط)\n" +
                    "• 📅 تاريخ بداية القرض\n" +
                    "• 📝 السبب — اختياري\n\n" +
                    "Grid يعرض: مبلغ القرض (بنفسجي) + القسط + المدفوع/الإجمالي + المسدد + المتبقي (أحمر) + الحالة";
                // The status and delete rules below are plain text. This window does not check
                // them against the loans screen, so keep them in step manually in both branches.
                txtC2Title.Text = "حالات القرض والحماية";
                txtC2Body.Text =
                    "• ✅ نشط (Active) — قرض جاري السداد\n" +
                    "• 🏁 مكتمل (Completed) — تم سداد جميع الأقساط\n" +
                    "  → لا يمكن تعديل قرض مكتمل\n" +
                    "• ⏳ قيد الانتظار (Pending) — لم يبدأ بعد\n\n" +
                    "حماية الحذف:\n" +
                    "• لا يمكن حذف قرض تم سداد أقساط منه\n" +
                    "  (paid_installments > 0 = ممنوع الحذف)";
                txtC3Title.Text = "Dashboard ونصائح";
                txtC3Body.Text =
                    "• 5 بطاقات: الإجمالي + نشط + مكتمل + إجمالي القروض + المتبقي\n" +
                    "• المتبقي = مبلغ القرض - المسدد\n" +
                    "• المدفوع يعرض X/Y (عدد الأقساط المسددة/الإجمالي)\n" +
                    "• فلتر بالحالة لعرض القروض النشطة فقط\n" +
                    "• 🖨️ طباعة لإعداد كشف القروض";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Mirrors the Arabic branch card for card. A text added to only one branch leaves
                // the other language showing its default.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Employee Loans Help";
                txtHelpSubtitle.Text = "Managing employee loans and installments";
                txtC1Title.Text = "Loan Data";
                txtC1Body.Text =
                    "• 👤 Employee — selected from dropdown\n" +
                    "• 💰 Loan Amount + 🔢 Number of Installments\n" +
                    "• 📊 Monthly Installment = Loan ÷ Installments\n" +
                    "  (Auto-calculated — purple read-only field)\n" +
                    "• 📅 Loan Start Date\n" +
                    "• 📝 Reason — optional\n\n" +
                    "Grid shows: Loan amount (purple) + Installment + Paid/Total + Paid amt + Remaining (red) + Status";
                txtC2Title.Text = "Loan Status & Protection";
                txtC2Body.Text =
                    "• ✅ Active — loan being paid\n" +
                    "• 🏁 Completed — all installments paid\n" +
                    "  → Cannot edit completed loans\n" +
                    "• ⏳ Pending — not started yet\n\n" +
                    "Delete protection:\n" +
                    "• Cannot delete loan with paid installments\n" +
                    "  (paid_installments > 0 = delete blocked)";
                txtC3Title.Text = "Dashboard & Tips";
                txtC3Body.Text =
                    "• 5 cards: Total + Active + Completed + Total Loans + Remaining\n" +
                    "• Remaining = Loan amount - Paid amount\n" +
                    "• Paid shows X/Y (paid installments/total)\n" +
                    "• Filter by status for active loans only\n" +
                    "• 🖨️ Print for loan statement report";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

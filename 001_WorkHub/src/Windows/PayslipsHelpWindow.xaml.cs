/*
 * Drives the help dialog for the payslips screen, which explains in Arabic or English how to pick
 * a period and an employee and what a printed payslip contains. Setup runs InitializeComponent,
 * then ApplyLanguage to set the text and flow direction, then ApplyTheme with the application-wide
 * dark-mode flag. The three cards share one background, which ApplyTheme assigns directly on top
 * of the brush resources it swaps. No data is loaded; all content is fixed strings.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class PayslipsHelpWindow : Window
    {
        /// <summary>
        /// Read only by ApplyLanguage. It is fixed at construction and has no setter, so switching
        /// language means opening a new window.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the last mode passed to ApplyTheme. It starts from App.IsDarkMode and is
        /// overwritten on each call.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The default of 0 means callers that pass no argument get the Arabic text.
        /// </summary>
        public PayslipsHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Either button just closes the window, with no dialog result set.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Can be called again after the window is shown. Each call rebuilds all five resource
        /// brushes and the card backgrounds from scratch, so any sequence of calls leaves the
        /// window matching the last argument.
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
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // All three cards, card1 to card3, are listed here. A card left out would keep its
            // XAML background after a theme switch.
            card1.Background = bg; card2.Background = bg; card3.Background = bg;
        }

        /// <summary>
        /// Each call allocates a fresh SolidColorBrush, so the dark branch builds two distinct
        /// brushes of the same color: one for the resource and one for the cards.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Right-to-left is set on the window itself, so the layout of every child element
                // mirrors for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة قسائم الرواتب";
                txtHelpSubtitle.Text = "شرح عرض وطباعة قسائم الرواتب";
                txtC1Title.Text = "خطوات الاستخدام";
                // Multi-line bodies use \n line breaks, with leading spaces indenting the
                // sub-points under each numbered step.
                txtC1Body.Text = "1. 📅 اختر الفترة — يعرض فقط الفترات المعالجة/المعتمدة/المقفلة\n2. 👤 اختر الموظف — يتحدث القسيمة تلقائياً\n   🔍 أو ابحث عنه باسمه أو كوده أو رقمه الوظيفي (وطباعة الكل تطبع نتائج البحث فقط)\n   📁 أو اختر المشروع لعرض قسائم موظفيه وطباعتها معاً — المشروع هو تعيين الموظف خلال الفترة، وإلا مشروع موقع عمله\n3. القسيمة تعرض:\n   • بيانات الموظف: كود + اسم + قسم + بنك\n   • المستحقات: أساسي + بدلات + مكافآت\n   • الاستقطاعات: خصومات + أقساط قروض + سلف\n   • صافي الراتب = المستحقات - الاستقطاعات\n4. 🖨️ 'طباعة القسيمة' لطباعة قسيمة الموظف";
                txtC2Title.Text = "محتوى القسيمة";
                txtC2Body.Text = "• اسم الشركة يُجلب تلقائياً من companies\n• المستحقات (إطار أخضر):\n  → الراتب الأساسي + البدلات + المكافآت (ذهبي)\n• الاستقطاعات (إطار أحمر):\n  → الخصومات (أحمر) + أقساط القروض (أصفر) + السلف (برتقالي)\n• صافي الراتب (خلفية زرقاء) — الرقم الأكبر بـ 24px";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• القسيمة تتحدث فوراً عند تغيير الفترة أو الموظف\n• إذا لم يكن للموظف سجل في الفترة تظهر رسالة خطأ\n• الطباعة تستخدم PrintPreviewWindow\n• يمكن طباعة قسيمة لكل موظف على حدة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Payslips Help";
                txtHelpSubtitle.Text = "Viewing and printing employee payslips";
                txtC1Title.Text = "Usage Steps";
                txtC1Body.Text = "1. 📅 Select period — shows only Processed/Approved/Closed\n2. 👤 Select employee — payslip auto-updates\n   🔍 Or search by name, code or employee no. (Print All prints search results only)\n   📁 Or pick a project to view and print its employees' payslips together — the project is the employee's assignment during the period, otherwise the work location's project\n3. Payslip shows:\n   • Employee info: Code + Name + Dept + Bank\n   • Earnings: Basic + Allowances + Bonuses\n   • Deductions: Deductions + Loan installments + Advances\n   • Net Salary = Earnings - Deductions\n4. 🖨️ 'Print Payslip' to print employee payslip";
                txtC2Title.Text = "Payslip Content";
                txtC2Body.Text = "• Company name auto-fetched from companies table\n• Earnings (green border):\n  → Basic salary + Allowances + Bonuses (gold)\n• Deductions (red border):\n  → Deductions (red) + Loan installments (yellow) + Advances (orange)\n• Net Salary (blue background) — largest number at 24px";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Payslip updates instantly when period or employee changes\n• Shows error if no record for employee in period\n• Print uses PrintPreviewWindow\n• Can print individual payslip per employee";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

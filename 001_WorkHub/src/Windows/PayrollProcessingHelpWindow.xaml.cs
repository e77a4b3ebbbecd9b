/*
 * Shows a help window about running and locking a payroll period, with its text set from code
 * rather than markup. The constructor sets the language first and then applies the theme, writing
 * to elements named in the markup. ApplyLanguage picks Arabic with right-to-left flow when the
 * language is 0 and English otherwise, and fills the title, subtitle, three card titles and
 * bodies, and the OK button label. ApplyTheme swaps five brushes in the window's resource
 * dictionary and also colours the three cards directly. Both buttons only close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub;

namespace Work_Hub.Windows
{
    public partial class PayrollProcessingHelpWindow : Window
    {
        /// <summary>
        /// ApplyLanguage reads this only in the constructor, so changing the language needs a new
        /// window.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// The language comes from the argument, with Arabic (0) as the default. Dark mode comes
        /// from App.IsDarkMode.
        /// </summary>
        public PayrollProcessingHelpWindow(int language = 0)
        {
            // This must run first, because both calls below write to named elements such as
            // txtHelpTitle and card1 that it creates.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// It is public so a caller can re-theme an already open window. It records the new mode
        /// before choosing the colours.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // This replaces the entries in the window's own Resources. Only references that
                // look these keys up dynamically see the new brushes after loading.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // Light mode uses the shared white brush for cards instead of a parsed colour.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // This repeats the card colour and sets it on each card directly, so the cards change
            // even if they do not read CardBackgroundBrush.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb; card3.Background = cb;
        }

        /// <summary>
        /// Builds a new brush from a hex string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Any value other than 0 falls through to English.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة مسير الرواتب";
                txtHelpSubtitle.Text = "شرح معالجة وتشغيل مسير الرواتب الشهري";
                txtC1Title.Text = "تشغيل المسير";
                // Lines are joined with \n inside one string. The formula and steps are only
                // displayed text, and nothing here computes them.
                txtC1Body.Text =
                    "1. 📅 اختر الفترة (الشهر/السنة)\n" +
                    "2. 🏢 اختياري: اختر القسم لتصفية النتائج\n" +
                    "3. ⚙️ اضغط 'تشغيل المسير' — المعادلة:\n\n" +
                    "   صافي = (أساسي + بدلات + مكافآت) - (خصومات + أقساط قروض + سلف)\n\n" +
                    "   يحذف السجلات القديمة ← يحسب لكل موظف نشط:\n" +
                    "   • الراتب الأساسي من employee_salaries\n" +
                    "   • البدلات + الخصومات الإجمالية\n" +
                    "   • أقساط القروض النشطة\n" +
                    "   • السلف المعتمدة (مبلغ ÷ أقساط)\n" +
                    "   • مكافآت الشهر المعتمدة\n" +
                    "4. يُحدّث حالة الفترة إلى 'معالج'\n" +
                    "5. شريط التقدم يعرض التقدم لحظياً";
                txtC2Title.Text = "قفل الفترة";
                txtC2Body.Text =
                    "🔒 القفل عملية نهائية تشمل:\n" +
                    "• تغيير حالة الفترة إلى 'مقفل' (Closed)\n" +
                    "• تحديث حالة المكافآت إلى 'مدفوع' (Paid)\n" +
                    "• تحديث حالة السلف المعتمدة إلى 'مدفوع'\n" +
                    "• زيادة عداد الأقساط المدفوعة للقروض النشطة\n" +
                    "  → إذا اكتمل السداد يتحول لـ 'مكتمل'\n\n" +
                    "⚠️ لا يمكن تشغيل المسير لفترة مقفلة!\n" +
                    "⚠️ القفل لا يمكن التراجع عنه!";
                txtC3Title.Text = "Dashboard ونصائح";
                txtC3Body.Text =
                    "• 6 بطاقات: الموظفين + الأساسي + البدلات + الخصومات + أقساط/سلف + الصافي\n" +
                    "• 11 عمود في Grid — كل عمود بلون مميز:\n" +
                    "  → البدلات (أخضر) | الخصومات (أحمر) | القروض (أصفر)\n" +
                    "  → السلف (برتقالي) | المكافآت (ذهبي) | الصافي (أزرق عريض)\n" +
                    "• فلتر القسم يعمل فوراً\n" +
                    "• 🖨️ طباعة + 📊 تصدير CSV\n" +
                    "• 📒 QuickBooks (يظهر عند تفعيل «ترحيل قيد الرواتب إلى QuickBooks» في الإعدادات الإقليمية): يصدّر قيد رواتب الفترة المقفلة لكل شركة في ملف مستقل — IIF لـ QuickBooks Desktop أو CSV لـ QuickBooks Online — بالحسابات المربوطة في نافذته.";
                // The OK button label is localized as well. The window title is not set in this
                // method.
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // The English branch fills the same elements in the same order as the Arabic one.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Payroll Processing Help";
                txtHelpSubtitle.Text = "Monthly payroll run and processing";
                txtC1Title.Text = "Run Payroll";
                txtC1Body.Text =
                    "1. 📅 Select period (month/year)\n" +
                    "2. 🏢 Optional: Select department to filter results\n" +
                    "3. ⚙️ Click 'Run Payroll' — Formula:\n\n" +
                    "   Net = (Basic + Allowances + Bonuses) - (Deductions + Loan installments + Advances)\n\n" +
                    "   Deletes old records → Calculates for each active employee:\n" +
                    "   • Basic salary from employee_salaries\n" +
                    "   • Total allowances + deductions\n" +
                    "   • Active loan installments\n" +
                    "   • Approved advances (amount ÷ installments)\n" +
                    "   • Approved monthly bonuses\n" +
                    "4. Updates period status to 'Processed'\n" +
                    "5. Progress bar shows real-time progress";
                txtC2Title.Text = "Lock Period";
                txtC2Body.Text =
                    "🔒 Locking is a final operation that includes:\n" +
                    "• Changes period status to 'Closed'\n" +
                    "• Updates bonuses to 'Paid'\n" +
                    "• Updates approved advances to 'Paid'\n" +
                    "• Increments paid installment count for active loans\n" +
                    "  → If fully paid, loan status becomes 'Completed'\n\n" +
                    "⚠️ Cannot run payroll for a closed period!\n" +
                    "⚠️ Locking cannot be undone!";
                txtC3Title.Text = "Dashboard & Tips";
                txtC3Body.Text =
                    "• 6 cards: Employees + Basic + Allowances + Deductions + Loans/Adv + Net\n" +
                    "• 11 columns in Grid — each with distinct color:\n" +
                    "  → Allowances (green) | Deductions (red) | Loans (yellow)\n" +
                    "  → Advances (orange) | Bonuses (gold) | Net (blue bold)\n" +
                    "• Department filter works instantly\n" +
                    "• 🖨️ Print + 📊 CSV Export\n" +
                    "• 📒 QuickBooks (shown when «Post the payroll journal to QuickBooks» is enabled in Regional Settings): exports the locked period's payroll journal per company in its own file — IIF for QuickBooks Desktop or CSV for QuickBooks Online — using the accounts mapped in its window.";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

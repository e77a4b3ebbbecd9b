/*
 * Shows a fixed two-language help dialog for the monthly manpower cost report, explaining its
 * budget, estimated and actual columns and the two variances between them. The constructor first
 * lets InitializeComponent create the named elements. It then stores the language code and the
 * app-wide dark-mode flag, fills every text through ApplyLanguage and sets brushes through
 * ApplyTheme. Only the theme can change later, through the public ApplyTheme. The texts stay in
 * the language chosen at construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ManpowerCostHelpWindow : Window
    {
        /// <summary>
        /// 0 picks Arabic, and any other number picks English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the mode last applied. ApplyTheme sets it before reading it for the card
        /// backgrounds.
        /// </summary>
        private bool _isDarkMode;

        public ManpowerCostHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // The initial theme is read from App.IsDarkMode, so the window opens in step with the
            // rest of the application.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both close handlers do the same thing and leave no state behind.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Five brushes are swapped into the window's own Resources under fixed keys. Both
            // branches write the same keys, so calling this again cleanly replaces the earlier
            // set.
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
            // The cards get the same colour as CardBackgroundBrush directly in code, which
            // overrides a resource reference set in markup. Dark mode builds three separate
            // brushes, and light mode shares Brushes.White.
            card1.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card2.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card3.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
        }

        /// <summary>
        /// Parses a #RRGGBB literal through ColorConverter into a new SolidColorBrush. A malformed
        /// string throws rather than giving a default colour.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // RightToLeft on the window flows down to its children, mirroring the cards for
                // Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير التكاليف";
                txtHelpSubtitle.Text = "مقارنة التكاليف الثلاثة";
                txtC1Title.Text = "الأعمدة الثلاثة";
                txtC1Body.Text = "📋 التقديري (Budget):\nالتكلفة المخططة في شاشة تخطيط العمالة\n= الراتب التقديري × العدد المطلوب\n\n👷 المقدّر (Estimated):\nمجموع الرواتب الفعلية للموظفين المعيّنين\n(من شاشة تعيين العمالة)\n\n💵 الفعلي (Actual):\nمن كشف الرواتب الشهري (payslips)\n= المبلغ الذي صُرف فعلاً للموظف في هذا الشهر";
                txtC2Title.Text = "الفروق";
                // The example figures follow the formulas in this card: 562,500 − 671,551 =
                // −109,051 for the first variance, and 671,551 − 873,136 = −201,585 for the
                // second. Both are negative, the case the text marks as costs above plan.
                txtC2Body.Text = "• فرق 1 = التقديري - المقدّر\n  → لو موجب = الراتب الفعلي أقل من التقديري ✅\n  → لو سالب = الراتب الفعلي أكبر ❌\n\n• فرق 2 = المقدّر - الفعلي\n  → لو موجب = الموظف ما اشتغلش الشهر كامل\n  → لو سالب = فيه OT أو بدلات إضافية\n\nمثال: مشروع Garvalin\n  Budget: 562,500 | Assigned: 671,551 | Actual: 873,136\n  فرق1: -109,051 | فرق2: -201,585";
                txtC3Title.Text = "نصائح";
                // By this text, a month with no payroll shows an Actual of 0. The second variance
                // then equals the full estimated amount.
                txtC3Body.Text = "• اختر المشروع + الشهر لعرض المقارنة\n• الفعلي يعتمد على وجود كشف رواتب للشهر المحدد\n• وإن لم يكن هناك كشف رواتب → العمود الفعلي = 0\n• 🖨\uFE0F طباعة + 📊 تصدير CSV\n• مفيد جداً لمتابعة تكلفة المشاريع شهرياً";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                // English resets LeftToRight and fills the same elements. Its example repeats the
                // Arabic figures, so both languages show the same worked numbers.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Cost Report Help";
                txtHelpSubtitle.Text = "Three-way cost comparison";
                txtC1Title.Text = "The Three Columns";
                txtC1Body.Text = "📋 Budget:\nPlanned cost from Manpower Planning\n= Budgeted salary × Headcount\n\n👷 Estimated:\nSum of actual salaries of assigned employees\n(from Manpower Assignment screen)\n\n💵 Actual:\nFrom monthly payslips\n= Amount actually paid to employee this month";
                txtC2Title.Text = "Variances";
                txtC2Body.Text = "• Var 1 = Budget - Estimated\n  → Positive = actual salary lower than planned ✅\n  → Negative = actual salary higher ❌\n\n• Var 2 = Estimated - Actual\n  → Positive = employee didn't work full month\n  → Negative = OT or extra allowances\n\nExample: Garvalin project\n  Budget: 562,500 | Assigned: 671,551 | Actual: 873,136\n  Var1: -109,051 | Var2: -201,585";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Select project + month to view comparison\n• Actual depends on payroll existing for that month\n• If no payroll → Actual column = 0\n• 🖨\uFE0F Print + 📊 CSV Export\n• Very useful for monthly project cost tracking";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

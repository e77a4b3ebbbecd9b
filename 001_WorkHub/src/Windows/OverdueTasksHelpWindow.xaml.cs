/*
 * Fills and colours a help window that explains the overdue-tasks report. Construction runs in a
 * fixed order: first the XAML is loaded, then the language code and App.IsDarkMode are stored,
 * then ApplyLanguage sets the text and ApplyTheme sets the colours. The text is written only once.
 * ApplyTheme is public, so the colours can be switched again while the window is open. The close
 * button and the OK button both just close the window.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class OverdueTasksHelpWindow : Window
    {
        /// <summary>
        /// _language selects Arabic when it is 0 and English for any other value. _isDarkMode
        /// tracks the theme that was applied most recently.
        /// </summary>
        int _language; bool _isDarkMode;
        public OverdueTasksHelpWindow(int language = 0)
        {
            // Named controls like card1 and txtC1Body are assigned here, so this call has to come
            // before ApplyLanguage and ApplyTheme touch them.
            InitializeComponent();
            _language = language; _isDarkMode = App.IsDarkMode;
            ApplyLanguage(); ApplyTheme(_isDarkMode);
        }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Each branch writes the same five resource keys, so switching themes in either
            // direction replaces every brush that the other branch set.
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569");
            }
            // The card colour is applied straight to the three named cards, matching the value
            // just stored as CardBackgroundBrush.
            var c = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = c; card2.Background = c; card3.Background = c;
        }
        /// <summary>
        /// Turns a "#RRGGBB" string into a new solid, fully opaque brush; for example "#F8FAFC"
        /// gives red 0xF8, green 0xFA, blue 0xFC. An unparsable string makes the converter throw.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // A zero code takes the Arabic branch and every other code takes the English one.
            // Setting FlowDirection here mirrors the whole window layout for the right-to-left
            // text.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة المهام المتأخرة"; txtHelpSubtitle.Text = "شرح تقرير المهام التي تجاوزت الاستحقاق";
                txtC1Title.Text = "ماذا يعرض التقرير؟"; txtC1Body.Text = "• فقط المهام التي: تاريخ الاستحقاق < اليوم + الحالة ≠ مكتمل\n• سطر لكل مهمة متأخرة مع كل التفاصيل\n• المشروع + المهمة + المسؤول + الأولوية\n• تاريخ الاستحقاق + أيام التأخر (badge ملون)\n• نسبة الإنجاز + الحالة الحالية + الاعتمادية\n• مرتب من الأقدم تاريخاً (الأكثر تأخراً أولاً)";
                // The day thresholds and severity colours in this card are display text only; this
                // window computes no lateness or severity.
                txtC2Title.Text = "ألوان خطورة التأخر"; txtC2Body.Text = "• 🔴 أحمر — أكثر من 14 يوم تأخر (خطير)\n• 🟠 برتقالي — 7 إلى 14 يوم (تحذير)\n• 🟡 أصفر — 1 إلى 6 أيام (بسيط)\n\nDashboard يعرض:\n• إجمالي المتأخرة + حرجة/عالية + متوسط أيام التأخر + محظورة + متوسط الإنجاز";
                txtC3Title.Text = "نصائح"; txtC3Body.Text = "• المهام المحظورة (🔗) قد تكون متأخرة بسبب اعتمادية — حل المهمة السابقة أولاً\n• فلتر بالمسؤول لمحاسبة شخص محدد\n• فلتر بالمشروع لعرض تأخر مشروع واحد\n• اطبع واعرض في اجتماع المتابعة اليومي\n• مثالي كتنبيه يومي للمدير"; btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Overdue Tasks Help"; txtHelpSubtitle.Text = "Tasks past their due date";
                txtC1Title.Text = "What does it show?"; txtC1Body.Text = "• Only tasks where: due_date < today AND status ≠ Done\n• One row per overdue task with full details\n• Project + Task + Assigned + Priority\n• Due date + Days late (colored badge)\n• Completion % + Current status + Dependency\n• Sorted by oldest first (most overdue)";
                txtC2Title.Text = "Severity Colors"; txtC2Body.Text = "• 🔴 Red — more than 14 days late (critical)\n• 🟠 Orange — 7 to 14 days (warning)\n• 🟡 Yellow — 1 to 6 days (minor)\n\nDashboard shows:\n• Total overdue + Critical/High + Avg days late + Blocked + Avg completion";
                txtC3Title.Text = "Tips"; txtC3Body.Text = "• Blocked tasks (🔗) may be late due to dependency — resolve previous task first\n• Filter by assigned for individual accountability\n• Filter by project for single project overdue view\n• Print for daily standup meetings\n• Ideal as daily alert for managers"; btnOK.Content = "Got it ✓";
            }
        }
    }
}

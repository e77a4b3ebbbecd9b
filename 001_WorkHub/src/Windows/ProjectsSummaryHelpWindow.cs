/*
 * Shows a help dialog for the projects summary report, choosing Arabic or English text by a
 * language code and a dark or light palette by a flag. Construction loads the XAML, saves the
 * language and the app-wide dark-mode value, writes every label through ApplyLanguage, then
 * applies colors with ApplyTheme. Because ApplyTheme is public and records its argument, the
 * caller can retheme the window while it is open. The close and OK buttons both dismiss it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Windows
{
    public partial class ProjectsSummaryHelpWindow : Window
    {
        /// <summary>
        /// Only 0 selects Arabic; any other value is treated as English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Updated by each ApplyTheme call to the mode last shown.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// ApplyLanguage and ApplyTheme set named elements, so they must follow
        /// InitializeComponent. Omitting the argument gives language 0, which is Arabic.
        /// </summary>
        public ProjectsSummaryHelpWindow(int language = 0) { InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode; ApplyLanguage(); ApplyTheme(_isDarkMode); }
        /// <summary>
        /// Both handlers just call Close, so the two buttons behave the same.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Sets the five keyed brushes that the window's elements resolve from its resources.
            // Each branch assigns every key, so toggling never mixes palettes.
            if (isDarkMode) { Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1"); }
            else { Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White; Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569"); }
            // The three cards get their background as a local value, which beats style and
            // resource lookups, so they follow the dark or light choice directly.
            var cb = isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White; card1.Background = cb; card2.Background = cb; card3.Background = cb;
        }
        /// <summary>
        /// Creates a new solid brush from a hex color string. ColorConverter throws FormatException
        /// if the string is not a valid color.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string h) => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(h));

        private void ApplyLanguage()
        {
            // Any code other than 0 takes the English branch.
            if (_language == 0)
            {
                // Right-to-left flow mirrors the dialog for the Arabic text.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة ملخص المشاريع";
                txtHelpSubtitle.Text = "شرح تقرير الملخص الشامل للمشاريع";
                txtC1Title.Text = "ماذا يعرض التقرير؟";
                txtC1Body.Text = "• سطر واحد لكل مشروع مع بيانات مجمّعة من 5 جداول\n• الكود + الاسم + التصنيف + الحالة (badge ملون) + المدير\n• عدد المراحل (من project_phases)\n• عدد أعضاء الفريق (من project_team)\n• المهام: منجز/إجمالي (من project_tasks)\n• الساعات: فعلي/مقدر (من project_tasks)\n• نسبة الإنجاز بـ Progress Bar + أيام التأخر";
                txtC2Title.Text = "Dashboard (6 بطاقات)";
                txtC2Body.Text = "• 📁 المشاريع — إجمالي عدد المشاريع\n• 🔄 نشط — مشاريع ليست مكتملة أو ملغية\n• ✅ مكتمل — مشاريع في حالة 'مكتمل'\n• ⚠️ متأخر — تاريخ النهاية فات + غير مكتمل\n• 📋 المهام — إجمالي المهام لكل المشاريع\n• 📈 متوسط الإنجاز — معدل نسب إنجاز كل المشاريع";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• فلتر بالتصنيف لعرض نوع محدد من المشاريع\n• فلتر بالحالة لعرض المشاريع النشطة فقط مثلاً\n• المشاريع المتأخرة تحتاج اهتمام فوري\n• اطبع التقرير لاجتماعات الإدارة\n• مثالي للنظرة الشاملة على حالة كل المشاريع";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Switches flow back to left-to-right for the English labels.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Projects Summary Help";
                txtHelpSubtitle.Text = "Comprehensive projects overview report";
                txtC1Title.Text = "What does it show?";
                txtC1Body.Text = "• One row per project with aggregated data from 5 tables\n• Code + Name + Category + Status (colored badge) + Manager\n• Phase count (from project_phases)\n• Team member count (from project_team)\n• Tasks: done/total (from project_tasks)\n• Hours: actual/estimated (from project_tasks)\n• Completion % with Progress Bar + overdue days";
                txtC2Title.Text = "Dashboard (6 cards)";
                txtC2Body.Text = "• 📁 Projects — total project count\n• 🔄 Active — not completed or cancelled\n• ✅ Completed — in 'Completed' status\n• ⚠️ Overdue — end date passed + not completed\n• 📋 Tasks — total tasks across all projects\n• 📈 Avg Completion — average completion % across all projects";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Filter by category for specific project types\n• Filter by status for active projects only\n• Overdue projects need immediate attention\n• Print for management meetings\n• Ideal for a bird's-eye view of all projects";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

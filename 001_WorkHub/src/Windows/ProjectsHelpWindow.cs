/*
 * Fills and themes a help dialog for the projects screen, and also declares two small bilingual
 * data shapes for help pages and their sections. The window's constructor builds the XAML tree,
 * records the language code and the app-wide dark-mode flag, then calls ApplyLanguage to write all
 * titles, bodies and the OK caption, and ApplyTheme to set brushes. ApplyTheme can be called again
 * later to repaint an open window. Both buttons close the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Windows
{
    public static partial class ProjectsHelp
    {
        /// <summary>
        /// One help section: an icon plus Arabic and English title and body. Every text field
        /// starts empty, and only the icon has a default.
        /// </summary>
        private sealed class Sec { public string Icon = "📝", TitleAr = "", TitleEn = "", BodyAr = "", BodyEn = ""; }
        /// <summary>
        /// One help page: an icon, an accent color string, bilingual title and subtitle, and its
        /// sections. Sections starts as an empty array rather than null, so looping over an
        /// unfilled Def yields nothing instead of throwing.
        /// </summary>
        private sealed class Def { public string Icon = "📘", Color = "#3B82F6", TitleAr = "", TitleEn = "", SubAr = "", SubEn = ""; public Sec[] Sections = new Sec[0]; }
    }

    public partial class ProjectsHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic and right-to-left; any other number means English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Mirrors the theme most recently passed to ApplyTheme.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Named controls exist only after InitializeComponent, so it has to come before the
        /// language and theme calls that set them.
        /// </summary>
        public ProjectsHelpWindow(int language = 0) { InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode; ApplyLanguage(); ApplyTheme(_isDarkMode); }
        /// <summary>
        /// Closing from the title bar button and from the OK button behaves the same; neither sets
        /// a result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Swaps the five shared brush resources that the XAML looks up by key. The light
            // branch reuses the stock white brush for cards instead of parsing a color.
            if (isDarkMode) { Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1"); }
            else { Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White; Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569"); }
            // This window has four cards, each given the card color as a local value. That
            // overrides any style or resource reference, keeping the cards in step with the chosen
            // mode.
            var cb = isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White; card1.Background = cb; card2.Background = cb; card3.Background = cb; card4.Background = cb;
        }
        /// <summary>
        /// Converts a hex string to a color, then wraps it in a fresh brush. An unparsable string
        /// makes ColorConverter throw FormatException.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // The check is equality with 0 alone, so 1, 2 or -1 all produce English.
            if (_language == 0)
            {
                // Right-to-left so the Arabic labels and card layout mirror correctly.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة المشاريع";
                txtHelpSubtitle.Text = "شرح شاشة إدارة المشاريع";
                txtC1Title.Text = "بيانات المشروع";
                txtC1Body.Text = "• كود تلقائي (PRJ-0001) + اسم عربي/إنجليزي\n• التصنيف: من تصنيفات المشاريع (الإعدادات)\n• الحالة: مخطط → قيد التنفيذ → مراجعة → مكتمل/ملغي\n• المدير: يُختار من قائمة الموظفين\n• العميل + الميزانية + تاريخ البداية/النهاية";
                txtC2Title.Text = "Dashboard والـ Grid";
                txtC2Body.Text = "• 5 بطاقات: إجمالي + قيد التنفيذ + مكتمل + متوقف + متأخر\n• 'متأخر' = تاريخ النهاية فات والمشروع لم يكتمل\n• شريط الإنجاز (Progress Bar) بألوان: ≥80% أخضر | ≥50% أصفر | ≥25% برتقالي | <25% أحمر\n• 'المتبقي' = عدد الأيام حتى تاريخ النهاية (سالب = متأخر)";
                txtC3Title.Text = "العلاقات مع الشاشات الأخرى";
                txtC3Body.Text = "• المشروع ← مراحل المشروع (Project Phases)\n• المشروع ← فريق المشروع (Project Team)\n• المشروع ← المهام (Tasks) ← تحديث الإنجاز\n• المهام المكتملة/الإجمالي تظهر في عمود 'المهام'\n• لا يمكن حذف مشروع مرتبط بمهام";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• فلتر بالتصنيف والحالة لتسهيل البحث\n• عيّن مدير لكل مشروع للمتابعة\n• حدد تاريخ النهاية لتظهر أيام التأخر\n• الحالة تنتقل يدوياً — غيّرها مع تقدم المشروع";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // English needs left-to-right, set here rather than relying on the default.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Projects Help";
                txtHelpSubtitle.Text = "Project management screen";
                txtC1Title.Text = "Project Data";
                txtC1Body.Text = "• Auto code (PRJ-0001) + bilingual name\n• Category: from Project Categories (Settings)\n• Status: Planned → In Progress → Review → Completed/Cancelled\n• Manager: selected from employees list\n• Client + Budget + Start/End dates";
                txtC2Title.Text = "Dashboard & Grid";
                txtC2Body.Text = "• 5 cards: Total + In Progress + Completed + On Hold + Overdue\n• 'Overdue' = end date passed and project not completed\n• Progress bar colors: ≥80% green | ≥50% yellow | ≥25% orange | <25% red\n• 'Days Left' = days until end date (negative = overdue)";
                txtC3Title.Text = "Relationships with Other Screens";
                txtC3Body.Text = "• Project ← Project Phases\n• Project ← Project Team\n• Project ← Tasks ← Progress Updates\n• Completed/Total tasks shown in 'Tasks' column\n• Cannot delete projects linked to tasks";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Filter by category and status for easy search\n• Assign a manager to each project for tracking\n• Set end date to show overdue days\n• Status changes manually — update as project progresses";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Builds a help window that explains project categories, in Arabic or English and in a light or
 * dark palette. The constructor loads the XAML and stores the language code and App.IsDarkMode. It
 * then has ApplyLanguage write every text and ApplyTheme write the brushes. ApplyTheme can be
 * called again from outside to recolour the open window, while the text stays as first set. The
 * close and OK handlers only close it.
 */
using System.Windows;
namespace Work_Hub.Windows
{
    public partial class ProjectCategoriesHelpWindow : Window
    {
        /// <summary>
        /// When _language is 0 the window shows Arabic, and any other value shows English.
        /// _isDarkMode follows the argument of the latest ApplyTheme call.
        /// </summary>
        int _language; bool _isDarkMode;
        public ProjectCategoriesHelpWindow(int language = 0)
        {
            // InitializeComponent creates the named cards and text blocks, so it comes before the
            // two Apply calls that write to them.
            InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode;
            ApplyLanguage(); ApplyTheme(_isDarkMode);
        }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Overwrites five brush entries in this window's resource dictionary. TB creates a
                // separate brush for each entry, including when two keys share a hex value.
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569");
            }
            // The three cards are coloured directly with the same value held in
            // CardBackgroundBrush.
            var c = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = c; card2.Background = c; card3.Background = c;
        }
        /// <summary>
        /// Parses a hex colour such as "#0F172A" (red 0x0F, green 0x17, blue 0x2A, opaque) into a
        /// new SolidColorBrush. A badly formed string throws rather than falling back to a default.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            // Only 0 selects the Arabic text and right-to-left layout; every other value selects
            // English laid out left to right.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تصنيفات المشاريع"; txtHelpSubtitle.Text = "شرح تعريف وإدارة تصنيفات المشاريع";
                txtC1Title.Text = "ما هي التصنيفات؟"; txtC1Body.Text = "• التصنيفات تنظم المشاريع في مجموعات منطقية\n• كل تصنيف له كود تلقائي (PC-0001) واسم عربي/إنجليزي\n• عدد المشاريع المرتبطة يُحسب تلقائياً\n• أمثلة: تطوير برمجيات، بنية تحتية، تسويق، بحث وتطوير، تحسين عمليات";
                // The hex codes in this card are plain text for the reader and are not applied to
                // any element.
                txtC2Title.Text = "اللون والتمييز"; txtC2Body.Text = "• كل تصنيف له لون مميز (HEX)\n• اللون يظهر في شاشة المشاريع والتقارير\n• يسهّل التمييز البصري بين أنواع المشاريع\n• ألوان مقترحة:\n  🔵 #0EA5E9 تطوير | 🟢 #22C55E بنية تحتية\n  🟣 #8B5CF6 تسويق | 🟡 #F59E0B بحث";
                txtC3Title.Text = "نصائح"; txtC3Body.Text = "• لا يمكن حذف تصنيف مرتبط بمشاريع\n• استخدم 'غير نشط' لإيقاف تصنيف بدون حذفه\n• أنشئ تصنيفات واضحة ومحددة\n• التصنيف يظهر في فلتر شاشة المشاريع"; btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Project Categories Help"; txtHelpSubtitle.Text = "Defining and managing project categories";
                txtC1Title.Text = "What are Categories?"; txtC1Body.Text = "• Categories organize projects into logical groups\n• Each has an auto-code (PC-0001) and bilingual name\n• Linked project count is calculated automatically\n• Examples: Software Dev, Infrastructure, Marketing, R&D, Process Improvement";
                txtC2Title.Text = "Color & Distinction"; txtC2Body.Text = "• Each category has a distinctive color (HEX)\n• Color appears in projects screen and reports\n• Enables visual distinction between project types\n• Suggested colors:\n  🔵 #0EA5E9 Dev | 🟢 #22C55E Infra\n  🟣 #8B5CF6 Marketing | 🟡 #F59E0B R&D";
                txtC3Title.Text = "Tips"; txtC3Body.Text = "• Cannot delete categories linked to projects\n• Use 'Inactive' to disable without deleting\n• Create clear and specific categories\n• Category appears in the projects screen filter"; btnOK.Content = "Got it ✓";
            }
        }
    }
}

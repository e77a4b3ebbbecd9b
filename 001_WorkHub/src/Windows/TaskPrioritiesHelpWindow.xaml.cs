/*
 * Presents the task-priorities help dialog, with hard-coded Arabic or English text describing the
 * five default priority levels, their icon badges and usage tips, over a dark or light palette.
 * Construction initialises the XAML, stores the language index and the app's dark-mode flag, fills
 * in the text and then colours the window. The text is chosen once, but the public ApplyTheme can
 * reapply the colours later. Both buttons just close the dialog.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class TaskPrioritiesHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic and any other number selects English; only ApplyLanguage reads this.
        /// </summary>
        private int _language;
        /// <summary>
        /// Tracks the theme last applied so the card colour can be chosen from it.
        /// </summary>
        private bool _isDarkMode;

        public TaskPrioritiesHelpWindow(int language = 0)
        {
            // Creates the named controls written below; calling the Apply methods before this
            // would dereference null fields.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;

            ApplyLanguage();
            // Runs after ApplyLanguage, but neither step reads what the other writes, so the order
            // between them is free.
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Public so an owner can recolour a window that is already open; it updates the stored
        /// flag before using it for the cards.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // In the dark branch the card and footer entries get the same colour string, while the
            // light branch gives them different ones.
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
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Recomputed from the flag just stored, so it matches the CardBackgroundBrush entry
            // set above; in dark mode this builds a second, separate brush object with the same
            // colour.
            var cardBg = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
        }

        /// <summary>
        /// ConvertFromString returns object, hence the cast to Color; an invalid string raises an
        /// exception from the converter instead of producing a fallback colour.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Any language value other than exactly 0, such as 1 or -1, produces the English text.
            if (_language == 0) // Arabic
            {
                // Mirrors the window layout for Arabic; child elements inherit this setting.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أولويات المهام";
                txtHelpSubtitle.Text = "شرح مستويات أولوية المهام";
                txtC1Title.Text = "المستويات الافتراضية (5 أولويات)";
                // Each Arabic bullet keeps the English level name in parentheses, so both names
                // appear in that language.
                txtC1Body.Text = "• 🔴 حرجة (Critical) — مهمة عاجلة لا يمكن تأجيلها\n" +
                                 "• 🟠 عالية (High) — مهمة مهمة تحتاج اهتمام سريع\n" +
                                 "• 🟡 متوسطة (Medium) — أهمية معتدلة\n" +
                                 "• 🔵 عادية (Normal) — مهمة روتينية\n" +
                                 "• ⚪ منخفضة (Low) — يمكن تأجيلها";
                txtC2Title.Text = "الأيقونة واللون";
                txtC2Body.Text = "• كل أولوية لها أيقونة (emoji) ولون مميز\n" +
                                 "• الأيقونة تظهر بجانب اسم الأولوية في Badge ملون\n" +
                                 "• Badge = خلفية ملونة + أيقونة + اسم بخط أبيض\n" +
                                 "• يسهّل التمييز البصري السريع في شاشة المهام\n" +
                                 "• الترتيب (sort_order) يحدد الأولوية في القوائم";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• لا يمكن حذف أولوية مرتبطة بمهام\n" +
                                 "• يمكن إضافة مستويات مخصصة حسب احتياجك\n" +
                                 "• استخدم ألوان متباينة لسهولة التمييز\n" +
                                 "• الأيقونة اختيارية — يمكن تركها فارغة";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                // Both branches write the same nine elements; an element missing here would keep
                // its XAML text in English mode.
                txtHelpTitle.Text = "Task Priorities Help";
                txtHelpSubtitle.Text = "Task priority levels explained";
                txtC1Title.Text = "Default Levels (5 priorities)";
                txtC1Body.Text = "• 🔴 Critical — Urgent, cannot be delayed\n" +
                                 "• 🟠 High — Important, needs quick attention\n" +
                                 "• 🟡 Medium — Moderate importance\n" +
                                 "• 🔵 Normal — Routine task\n" +
                                 "• ⚪ Low — Can be postponed";
                txtC2Title.Text = "Icon & Color";
                txtC2Body.Text = "• Each priority has an icon (emoji) and distinctive color\n" +
                                 "• Icon appears next to the priority name in a colored Badge\n" +
                                 "• Badge = colored background + icon + white text name\n" +
                                 "• Enables quick visual distinction in tasks screen\n" +
                                 "• Sort order defines priority in dropdown lists";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Cannot delete priorities linked to tasks\n" +
                                 "• Add custom levels based on your needs\n" +
                                 "• Use contrasting colors for easy distinction\n" +
                                 "• Icon is optional — can be left empty";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * A help window explaining project phases, shown in Arabic or English and in a light or dark
 * palette. The constructor builds the XAML-defined elements and reads the app-wide dark-mode flag.
 * It then fills every text element for the chosen language and applies the matching brushes.
 * ApplyTheme is public, so the palette can be switched again after the window is open. Both
 * buttons only close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ProjectPhasesHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic with right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last palette applied; ApplyTheme overwrites it on each call.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The language defaults to 0, so callers that pass nothing get the Arabic text.
        /// </summary>
        public ProjectPhasesHelpWindow(int language = 0)
        {
            // Must run first, because ApplyLanguage and ApplyTheme write to the named elements
            // this call creates.
            InitializeComponent();
            _language = language;
            // Read once here; later changes to App.IsDarkMode reach this window only through
            // another ApplyTheme call.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close button and the OK button have the same effect.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the window's brush resources by key with a dark or light set, then colours the
        /// three cards directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored before the branches, so the card colour on the later line follows the
            // argument just passed.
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
            // Same value as CardBackgroundBrush, assigned straight to each card rather than
            // through the resource.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = bg;
            card2.Background = bg;
            card3.Background = bg;
        }
        /// <summary>
        /// Builds a new brush on every call from a "#RRGGBB" string; ColorConverter throws if the
        /// string cannot be parsed.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Fills every title, body and the OK button caption for the selected language; the
        /// FlowDirection set on the window is inherited by its child elements.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة مراحل المشروع";
                txtHelpSubtitle.Text = "شرح تقسيم المشروع إلى مراحل";
                txtC1Title.Text = "ما هي المراحل؟";
                // Each bullet ends with "\n", so the body shows one point per line.
                txtC1Body.Text =
                    "• المراحل تقسّم المشروع إلى أجزاء زمنية متتابعة\n" +
                    "• كل مرحلة لها كود تلقائي (PH-001) + اسم عربي/إنجليزي\n" +
                    "• اختر المشروع أولاً من القائمة المنسدلة\n" +
                    "• الترتيب (sort_order) يحدد تسلسل المراحل\n" +
                    "• مثال: 1-تحليل → 2-تصميم → 3-تطوير → 4-اختبار → 5-تسليم\n" +
                    "• بطاقة المعلومات تعرض حالة المشروع وتواريخه";
                txtC2Title.Text = "الحالة والإنجاز والمدة";
                txtC2Body.Text =
                    "• 4 حالات: مخطط → جاري → متوقف → مكتمل\n" +
                    "• نسبة الإنجاز (0-100%) يدوياً لكل مرحلة\n" +
                    "• Progress Bar بألوان: 🟢≥80% | 🟡≥50% | 🟠≥25% | 🔴<25%\n" +
                    "• المدة = الفرق بين تاريخ البداية والنهاية بالأيام\n" +
                    "• كل مرحلة مستقلة عن المراحل الأخرى";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text =
                    "• 'جديد' يضبط الترتيب تلقائياً = العدد التالي\n" +
                    "• تواريخ المراحل يجب أن تقع ضمن فترة المشروع\n" +
                    "• حدّث الحالة والإنجاز مع تقدم العمل\n" +
                    "• استخدم الطباعة لعرض خطة المراحل في الاجتماعات";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Same elements as the Arabic branch, so both languages set every text field.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Project Phases Help";
                txtHelpSubtitle.Text = "Dividing projects into phases";
                txtC1Title.Text = "What are Phases?";
                txtC1Body.Text =
                    "• Phases divide the project into sequential time periods\n" +
                    "• Each has auto-code (PH-001) + bilingual name\n" +
                    "• Select project first from the dropdown\n" +
                    "• Sort order defines phase sequence\n" +
                    "• Example: 1-Analysis → 2-Design → 3-Development → 4-Testing → 5-Delivery\n" +
                    "• Info card shows project status and dates";
                txtC2Title.Text = "Status, Progress & Duration";
                txtC2Body.Text =
                    "• 4 statuses: Planned → In Progress → On Hold → Completed\n" +
                    "• Completion % (0-100%) set manually per phase\n" +
                    "• Progress bar: 🟢≥80% | 🟡≥50% | 🟠≥25% | 🔴<25%\n" +
                    "• Duration = difference between start and end dates in days\n" +
                    "• Each phase is independent from others";
                txtC3Title.Text = "Tips";
                txtC3Body.Text =
                    "• 'New' auto-sets sort order to next number\n" +
                    "• Phase dates should fall within project period\n" +
                    "• Update status and completion as work progresses\n" +
                    "• Print for phase plan presentation in meetings";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

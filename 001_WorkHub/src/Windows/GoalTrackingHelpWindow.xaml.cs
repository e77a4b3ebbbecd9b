/*
 * Displays a static help page explaining the goal-progress log, with all wording in Arabic or
 * English and colours in a dark or light palette. Construction order matters: InitializeComponent
 * creates the named elements, then the language code and App.IsDarkMode are stored, then
 * ApplyLanguage writes the texts and ApplyTheme the colours. Only ApplyTheme is public, so a
 * caller can re-theme an open window but cannot switch its language.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class GoalTrackingHelpWindow : Window
    {
        /// <summary>
        /// Set once by the constructor; ApplyLanguage treats 0 as Arabic and every other number as
        /// English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Mirrors the theme currently shown; the constructor copies App.IsDarkMode and ApplyTheme
        /// overwrites it.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Omitting the argument gives language 0, the Arabic page.
        /// </summary>
        public GoalTrackingHelpWindow(int language = 0)
        {
            // Creates the txt, btn and card elements; calling ApplyLanguage or ApplyTheme before
            // this would hit null fields.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons only close the window and return no DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps five named brushes in this window's resource dictionary, so they affect this
        /// window only. Calling it again with the other value repaints the open window:
        /// ApplyTheme(false) gives #F8FAFC for WindowBackgroundBrush and White for the cards.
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
            // Uses the same card colour as the CardBackgroundBrush entry just set, and assigns it
            // directly to all four card Background properties.
            var cardBrush = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
            card4.Background = cardBrush;
        }

        /// <summary>
        /// Builds a new brush from a hex colour string; the object returned by ColorConverter is
        /// cast to Color, and an unparsable string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Fills every text element in one branch; the fourth body string here holds five bullet
        /// lines rather than four. The texts are fixed, so calling it again has no further effect.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Set on the window, so child elements inherit the right-to-left layout.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة متابعة الأهداف";
                txtHelpSubtitle.Text = "دليل سجل تحديثات التقدم";
                txtC1Title.Text = "ما هي متابعة الأهداف؟";
                txtC1Body.Text = "• سجل زمني لكل تحديث يتم على أهداف الموظفين والأقسام\n• يُسجَّل تلقائياً عند تغيير نسبة التقدم من أي شاشة\n• يتضمن: النسبة القديمة → الجديدة، تغيير الحالة، التعليقات\n• يحفظ اسم المحدّث وتاريخ ووقت التحديث";
                txtC2Title.Text = "الفلاتر والبحث";
                txtC2Body.Text = "• البحث: بعنوان الهدف أو اسم الموظف أو المحدّث\n• فلتر النوع: أهداف موظفين أو أهداف أقسام أو الكل\n• فلتر الفترة: اليوم / هذا الأسبوع / هذا الشهر / الكل\n• الإحصائيات تتحدث تلقائياً مع الفلاتر";
                txtC3Title.Text = "قراءة البطاقات";
                txtC3Body.Text = "• ⬆️ أخضر: تقدم إيجابي (النسبة زادت)\n• ⬇️ أحمر: تراجع (النسبة نقصت)\n• 🏆 بنفسجي: الهدف اكتمل (وصل 100%)\n• ➡️ رمادي: تحديث بدون تغيير في النسبة\n• يظهر تغيير الحالة كبادجات ملونة";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• راجع السجلات أسبوعياً لمعرفة نشاط التحديثات\n• التراجعات المتكررة تشير لمشاكل تحتاج تدخل\n• استخدم فلتر 'اليوم' لمتابعة التحديثات اليومية\n• السجل يساعد في تقييم الأداء نهاية الفترة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Explicitly restores left-to-right for all non-Arabic codes.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Goal Tracking Help";
                txtHelpSubtitle.Text = "Guide to progress update logs";
                txtC1Title.Text = "What is Goal Tracking?";
                txtC1Body.Text = "• Timeline log of all updates to employee and department goals\n• Automatically recorded when progress is changed from any page\n• Includes: old → new percentage, status changes, comments\n• Records who updated and when";
                txtC2Title.Text = "Filters & Search";
                txtC2Body.Text = "• Search: by goal title, employee name, or updater\n• Type filter: employee goals, department goals, or all\n• Period filter: today / this week / this month / all\n• Statistics update automatically with filters";
                txtC3Title.Text = "Reading Cards";
                txtC3Body.Text = "• ⬆️ Green: positive progress (percentage increased)\n• ⬇️ Red: regression (percentage decreased)\n• 🏆 Purple: goal completed (reached 100%)\n• ➡️ Gray: update with no percentage change\n• Status changes shown as colored badges";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Review logs weekly to monitor update activity\n• Frequent regressions indicate issues needing attention\n• Use 'Today' filter for daily progress monitoring\n• Logs help with end-of-period performance reviews";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

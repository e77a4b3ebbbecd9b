/*
 * Shows a help dialog about review cycles, with one language branch and one theme branch. The
 * constructor creates the XAML elements, stores the language and the app's dark-mode flag, and
 * then applies text before colours. ApplyLanguage writes titles and four card bodies into the
 * named elements. ApplyTheme replaces the window-level brush resources and paints the four cards
 * directly. Only ApplyTheme is reachable from outside, so the theme can change after opening but
 * the language cannot. Both the close and OK buttons just call Close.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ReviewCyclesHelpWindow : Window
    {
        /// <summary>
        /// Set only in the constructor. The value 0 means Arabic with right-to-left layout, and
        /// anything else means English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Records which theme ApplyTheme last used.
        /// </summary>
        private bool _isDarkMode;

        public ReviewCyclesHelpWindow(int language = 0)
        {
            // Named elements like txtC1Body and card1 exist only after this call, so it has to
            // come before ApplyLanguage and ApplyTheme.
            InitializeComponent();
            _language = language;
            // This is a snapshot of the global setting taken at construction time. Later changes
            // to App.IsDarkMode need an explicit ApplyTheme call.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Writes into this window's Resources dictionary under fixed keys. The light
                // branch below fills the same five keys, so switching themes never leaves a stale
                // entry.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // In light mode the card resource uses the predefined white brush, not a parsed
                // one.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Card backgrounds are assigned directly as well, with the same colour as the
            // CardBackgroundBrush resource for the current mode.
            var card = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card; card2.Background = card;
            card3.Background = card; card4.Background = card;
        }

        /// <summary>
        /// Builds a fresh SolidColorBrush from a hex literal each time. ColorConverter would throw
        /// on an unrecognised string, but the callers pass only well-formed "#RRGGBB" values.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Any value other than exactly 0, for example 1 or 2, takes the English branch.
            if (_language == 0)
            {
                // Window-level FlowDirection is inherited by children that don't set their own,
                // which mirrors the whole layout for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة دورات التقييم";
                txtHelpSubtitle.Text = "شرح نظام دورات مراجعة الأداء";
                txtC1Title.Text = "ما هي دورة التقييم";
                txtC1Body.Text = "• دورة التقييم = فترة زمنية محددة لتقييم الأداء\n• تشمل: بداية ونهاية، مواعيد نهائية، وحالة\n• يمكن ربطها بقالب تقييم جاهز\n• تتبع سير عمل: تخطيط ← جاري ← تقييم ← مكتمل";
                txtC2Title.Text = "أنواع الدورات";
                // The "\n" separators put each bullet on a separate line. This card has five
                // bullets, while the others have four.
                txtC2Body.Text = "• 📅 سنوي: تقييم شامل مرة في السنة\n• 📆 نصف سنوي: تقييم كل 6 أشهر\n• 📊 ربع سنوي: متابعة كل 3 أشهر\n• 🗓️ شهري: متابعة مستمرة\n• 🔍 فترة تجربة: تقييم الموظفين الجدد";
                txtC3Title.Text = "مراحل سير العمل";
                txtC3Body.Text = "• 📋 تخطيط: إعداد الدورة وتحديد المواعيد\n• 🟢 جاري: الدورة فعّالة والموظفون يعملون\n• 📝 تقييم ذاتي: الموظف يقيّم نفسه\n• 👔 تقييم المدير: المدير يراجع ويقيّم\n• ✅ مكتمل: انتهت الدورة | ❌ ملغي";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• حدد مواعيد نهائية واقعية للتقييم الذاتي والمدير\n• اربط الدورة بقالب تقييم لتوحيد المعايير\n• يمكن إنشاء عدة دورات في نفس السنة\n• غيّر الحالة تدريجياً حسب تقدم العملية";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Resets the direction to left-to-right and fills the same set of elements as the
                // Arabic branch.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Review Cycles Help";
                txtHelpSubtitle.Text = "Understanding the performance review cycle system";
                txtC1Title.Text = "What is a Review Cycle";
                txtC1Body.Text = "• Review cycle = defined period for performance evaluation\n• Includes: start/end dates, deadlines, and status\n• Can be linked to a review template\n• Follows workflow: Planning → Active → Review → Completed";
                txtC2Title.Text = "Cycle Types";
                txtC2Body.Text = "• 📅 Annual: comprehensive yearly review\n• 📆 Semi-Annual: review every 6 months\n• 📊 Quarterly: follow-up every 3 months\n• 🗓️ Monthly: continuous monitoring\n• 🔍 Probation: new employee evaluation";
                txtC3Title.Text = "Workflow Stages";
                txtC3Body.Text = "• 📋 Planning: setup cycle and define dates\n• 🟢 Active: cycle is live, employees working\n• 📝 Self Review: employee self-assessment\n• 👔 Manager Review: manager evaluates\n• ✅ Completed: cycle ended | ❌ Cancelled";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Set realistic deadlines for self and manager reviews\n• Link cycle to a template for consistent criteria\n• Multiple cycles can exist in the same year\n• Change status gradually as the process progresses";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

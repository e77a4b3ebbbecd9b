/*
 * Fills a help window for the interview calendar with fixed text in one of two languages and
 * paints it for light or dark mode. The constructor builds the XAML tree, writes every caption
 * once through ApplyLanguage, then calls ApplyTheme with the app-wide dark-mode flag. ApplyTheme
 * stays public so the window can be repainted later. Both buttons only close it.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class InterviewCalendarHelpWindow : Window
    {
        /// <summary>
        /// Language selector: 0 picks the Arabic, right-to-left text; any other value, such as 1 or
        /// -1, falls to English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public InterviewCalendarHelpWindow(int language = 0)
        {
            // This call must come first: named controls like txtHelpTitle and card1 are only
            // assigned inside it, so touching them earlier throws a NullReferenceException.
            InitializeComponent();
            _language = language;
            // The theme is read once here; a later change to App.IsDarkMode reaches this window
            // only through a call to ApplyTheme.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Close and OK do the same thing and leave DialogResult unset.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the brushes under five keys in this window's own Resources, so elements that
        /// resolve those keys dynamically repaint in place without reloading the window.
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
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Cards are painted directly as well. A value set in code is a local value that
            // outranks styles and resource references, so card backgrounds follow these
            // assignments, not CardBackgroundBrush.
            card1.Background = cardBg; card2.Background = cardBg;
            card3.Background = cardBg; card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a #RRGGBB string through ColorConverter into a new brush on each call; a
        /// malformed string throws instead of falling back to a default.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection is inherited, so setting it on the window mirrors the layout of
                // every child.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقويم المقابلات";
                txtHelpSubtitle.Text = "عرض وإدارة المقابلات على التقويم";

                txtC1Title.Text = "التقويم الشهري";
                // Each \n starts a new bullet line; counts such as 3 per day are literal text, not
                // read from the calendar.
                txtC1Body.Text = "• يعرض المقابلات على شبكة شهرية (7×6 خلايا)\n• كل يوم يظهر حتى 3 مقابلات + عداد «+N» للمزيد\n• اليوم الحالي مميز بخلفية زرقاء فاتحة ورقم عريض\n• تنقل بين الأشهر بأزرار ◀ ▶\n• زر «📌 اليوم» يعود للشهر الحالي فوراً";

                txtC2Title.Text = "بطاقات المقابلات";
                txtC2Body.Text = "• كل مقابلة تظهر كبطاقة ملونة حسب الحالة\n• 🎤 حضوري | 📞 هاتفي | 💻 فيديو | 👥 لجنة\n• ⚙️ تقني | 🏢 HR | 🏆 نهائي\n• البطاقة تعرض: أيقونة النوع + الوقت + اسم المرشح\n• مرر الماوس على البطاقة لرؤية التفاصيل الكاملة";

                txtC3Title.Text = "التصفية والبحث";
                txtC3Body.Text = "• بطاقات KPI قابلة للضغط للتصفية:\n  - هذا الشهر: كل المقابلات\n  - مجدولة: Scheduled + Confirmed\n  - مكتملة: Completed + InProgress\n  - ملغاة: Cancelled + Rescheduled\n  - اليوم: مقابلات اليوم فقط\n• فلتر الحالة في شريط التنقل للتصفية الإضافية";

                txtC4Title.Text = "الإجراءات";
                txtC4Body.Text = "• ➕ مقابلة: يفتح شاشة جدولة مقابلة جديدة\n• اضغط على بطاقة مقابلة لتعديلها\n• 🖨️ طباعة قائمة مقابلات الشهر مرتبة بالتاريخ\n• ألوان الحالات:\n  🟣 مجدولة/مؤكدة | 🟢 مكتملة\n  🔴 ملغاة | 🟡 لم يحضر | 🟣 أُعيد جدولتها";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Interview Calendar Help";
                txtHelpSubtitle.Text = "View and manage interviews on the calendar";

                txtC1Title.Text = "Monthly Calendar";
                txtC1Body.Text = "• Shows interviews on a 7×6 monthly grid\n• Each day shows up to 3 interviews + '+N' for more\n• Today is highlighted with light blue background\n• Navigate months with ◀ ▶ buttons\n• '📌 Today' button jumps back to current month";

                txtC2Title.Text = "Interview Cards";
                txtC2Body.Text = "• Each interview appears as a colored card by status\n• 🎤 In-Person | 📞 Phone | 💻 Video | 👥 Panel\n• ⚙️ Technical | 🏢 HR | 🏆 Final\n• Card shows: type icon + time + candidate name\n• Hover over card to see full details tooltip";

                txtC3Title.Text = "Filtering";
                txtC3Body.Text = "• KPI cards are clickable for filtering:\n  - This Month: all interviews\n  - Scheduled: Scheduled + Confirmed\n  - Completed: Completed + InProgress\n  - Cancelled: Cancelled + Rescheduled\n  - Today: today's interviews only\n• Status filter in nav bar for additional filtering";

                txtC4Title.Text = "Actions";
                txtC4Body.Text = "• ➕ Interview: opens schedule interview form\n• Click an interview card to edit it\n• 🖨️ Print month's interview list sorted by date\n• Status colors:\n  🟣 Scheduled/Confirmed | 🟢 Completed\n  🔴 Cancelled | 🟡 No Show | 🟣 Rescheduled";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

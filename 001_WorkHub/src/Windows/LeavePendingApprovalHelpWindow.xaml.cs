/*
 * Shows a fixed help dialog for the leave-approval screen in one of two languages and one of two
 * colour palettes. The constructor stores the language code and copies the app-wide dark-mode
 * flag. It then fills every text control through ApplyLanguage and paints the window through
 * ApplyTheme; both need the named controls that InitializeComponent creates, so that call must run
 * first. ApplyTheme stays public so a caller can repaint an open window when the theme changes,
 * while the language is fixed for the life of the window. Both buttons only close it.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class LeavePendingApprovalHelpWindow : Window
    {
        /// <summary>
        /// Language code from the constructor; only 0 is tested, so any other value selects
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public LeavePendingApprovalHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // The theme is read from App.IsDarkMode once here; later changes reach this window
            // only if someone calls ApplyTheme.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brush keys in this window's own resource dictionary, then sets the four
        /// cards' Background directly to the same value as the card key. For example, true gives
        /// every card and CardBackgroundBrush the brush parsed from #1E293B.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"]   = TB("#0F172A");
                Resources["CardBackgroundBrush"]     = TB("#1E293B");
                Resources["FooterBackgroundBrush"]   = TB("#1E293B");
                Resources["TitleForegroundBrush"]    = TB("#F1F5F9");
                Resources["TextForegroundBrush"]     = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"]   = TB("#F8FAFC");
                // Light mode uses the shared white brush instead of parsing a hex string.
                Resources["CardBackgroundBrush"]     = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"]   = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]    = TB("#1E293B");
                Resources["TextForegroundBrush"]     = TB("#475569");
            }
            var cardBrush = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
            card4.Background = cardBrush;
        }

        /// <summary>
        /// Builds a new SolidColorBrush from a #RRGGBB string through ColorConverter; a string it
        /// cannot parse makes the call throw, so each hex literal here must stay well formed.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only 0 selects Arabic with right-to-left flow, which also mirrors the layout; every
            // other value falls to English left-to-right. Both branches set the same controls, so
            // a new control needs text in each.
            if (_language == 0)
            {
                FlowDirection      = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة الموافقة على الإجازات";
                txtHelpSubtitle.Text = "دليل مراجعة واعتماد الطلبات";

                txtC1Title.Text = "مراجعة الطلبات";
                // Each card body is one string, with \n separating the bullet lines.
                txtC1Body.Text  = "• عرض جميع طلبات الإجازات حسب الحالة\n• فلترة بالموظف، القسم، نوع الإجازة\n• فلتر الحالة: معلق، معتمد، مرفوض، مسودة\n• النقر المزدوج لعرض تفاصيل الطلب";

                txtC2Title.Text = "الموافقة على الطلبات";
                txtC2Body.Text  = "• اضغط ✓ للموافقة على طلب واحد\n• حدد عدة طلبات واضغط 'اعتماد المحدد'\n• عند الموافقة: ينتقل من 'معلق' إلى 'مستخدم'\n• يتم تحديث رصيد الإجازات تلقائياً";

                txtC3Title.Text = "رفض الطلبات";
                txtC3Body.Text  = "• اضغط ✗ لرفض الطلب\n• يمكن إدخال سبب الرفض\n• عند الرفض: يعود الرصيد المعلق للمتبقي\n• لا يمكن رفض طلب تمت الموافقة عليه\n• لإعادة فتح طلب مرفوض: اضغط ✓ للموافقة عليه أو ✏\uFE0F لتعديله، فيُعاد حجز أيامه\n• إذا كان سير الموافقات مفعّلًا يبدأ الطلب من أول خطوة";

                txtC4Title.Text = "الطباعة والإحصائيات";
                txtC4Body.Text  = "• طباعة قائمة الطلبات المعروضة\n• بطاقات ملخص: معلق، معتمد اليوم، مرفوض اليوم\n• إحصائيات الفوتر: عدد كل حالة\n• يمكن تعديل الطلبات المعلقة والمسودات، والمرفوضة بعد إعادة فتحها";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection      = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Leave Approval Help";
                txtHelpSubtitle.Text = "Guide to reviewing and approving requests";

                txtC1Title.Text = "Reviewing Requests";
                txtC1Body.Text  = "• View all leave requests by status\n• Filter by employee, department, leave type\n• Status filter: Pending, Approved, Rejected, Draft\n• Double-click to view request details";

                txtC2Title.Text = "Approving Requests";
                txtC2Body.Text  = "• Click ✓ to approve a single request\n• Select multiple and click 'Approve Selected'\n• On approval: moves from 'Pending' to 'Taken'\n• Leave balance updates automatically";

                txtC3Title.Text = "Rejecting Requests";
                txtC3Body.Text  = "• Click ✗ to reject a request\n• Enter rejection reason (optional)\n• On rejection: pending days return to remaining\n• Cannot reject already approved requests\n• To reopen a rejected request: click ✓ to approve it or ✏\uFE0F to edit it; its days are reserved again\n• With an approval workflow enabled, the request restarts from the first step";

                txtC4Title.Text = "Printing & Statistics";
                txtC4Body.Text  = "• Print displayed request list\n• Summary cards: pending, approved today, rejected today\n• Footer stats: count per status\n• Pending and draft requests can be edited, and rejected ones after reopening";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

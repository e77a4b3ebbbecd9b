/*
 * Shows a fixed help dialog for the attendance-permissions screen: four text cards in Arabic or
 * English, colored for a dark or light theme. The constructor stores the language code and reads
 * the app-wide dark-mode flag. It then fills all text through ApplyLanguage and colors the window
 * through ApplyTheme. ApplyTheme is public, so a caller can recolor an open window, while the
 * language is read only once, at construction. Both buttons just close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AttendancePermissionsHelpWindow : Window
    {
        /// <summary>
        /// Language code: 0 selects Arabic with right-to-left layout, and any other value falls
        /// through to the English branch.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last theme applied; ApplyTheme keeps it in step and reads it to pick the card brush.
        /// </summary>
        private bool _isDarkMode;

        public AttendancePermissionsHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // Starts from the global theme flag so the dialog matches the rest of the app when it
            // first opens.
            _isDarkMode = App.IsDarkMode;
            // Both calls must come after InitializeComponent, because they write to named controls
            // that it creates.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// The OK button and the close button act the same: no dialog result is set and the window
        /// simply closes.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brush entries in the window's own Resources dictionary, so elements that
        /// look these keys up dynamically recolor immediately. The card backgrounds are then
        /// assigned directly. Calling it twice with the same flag just rebuilds identical brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Repeats the theme's CardBackgroundBrush value (the same dark hex, or White in light
            // mode); one brush instance is shared by all four cards.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb; card3.Background = cb; card4.Background = cb;
        }

        /// <summary>
        /// Builds a new SolidColorBrush from a '#RRGGBB' string. The cast assumes the text parses
        /// to a Color, so a malformed literal fails only at runtime, when the theme is applied.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Each branch assigns the same set of controls. A control added to one branch must also be
        /// added to the other, or it keeps whatever text it already had in that language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection is inherited by child elements, so this one setting mirrors the
                // whole dialog's layout for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة إدارة الأذونات";
                txtHelpSubtitle.Text = "دليل عرض ومتابعة أذونات الحضور";
                txtC1Title.Text = "أنواع الأذونات";
                txtC1Body.Text = "• تأخير صباحى: الموظف يطلب يجى متأخر يوم معيّن\n" +
                                 "• انصراف مبكر: الموظف يطلب يخرج قبل نهاية الدوام\n" +
                                 "• مغادرة مؤقتة: الموظف يخرج أثناء الدوام لمدة محددة ويرجع\n" +
                                 "• الموظف يقدّم الطلب من تطبيق الموبايل";
                txtC2Title.Text = "البحث والفلترة";
                txtC2Body.Text = "• فلترة بالموظف، نوع الإذن، الحالة\n" +
                                 "• بحث نصى فى اسم الموظف، رقم الإذن، السبب\n" +
                                 "• زر 'تحديث' يعيد تحميل البيانات من قاعدة البيانات\n" +
                                 "• زر 'مسح' يلغى كل الفلاتر";
                txtC3Title.Text = "البطاقات والحالات";
                txtC3Body.Text = "• إجمالى الأذونات: كل الطلبات المسجّلة\n" +
                                 "• معلق ⏳: فى انتظار اعتماد المدير\n" +
                                 "• معتمد ✅: المدير وافق على الإذن\n" +
                                 "• مرفوض ❌: المدير رفض الإذن";
                txtC4Title.Text = "ملاحظات";
                txtC4Body.Text = "• الاعتماد/الرفض يتم من تطبيق المدير على الموبايل\n" +
                                 "• وهذه الشاشة للعرض والمتابعة فقط (HR)\n" +
                                 "• وتتزامن البيانات تلقائياً مع السيرفر\n" +
                                 "• ويظهر وقت المغادرة المؤقتة كـ 'من → إلى' مع عدد الساعات";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Permissions Management Help";
                txtHelpSubtitle.Text = "Guide to viewing attendance permissions";
                txtC1Title.Text = "Permission Types";
                txtC1Body.Text = "• Late Arrival: employee requests to arrive late\n" +
                                 "• Early Leave: employee requests to leave before shift end\n" +
                                 "• Short Leave: employee leaves during shift for a set duration and returns\n" +
                                 "• Employees submit requests from the mobile app";
                txtC2Title.Text = "Search & Filtering";
                txtC2Body.Text = "• Filter by employee, permission type, status\n" +
                                 "• Text search in employee name, code, reason\n" +
                                 "• 'Refresh' reloads data from the database\n" +
                                 "• 'Clear' removes all filters";
                txtC3Title.Text = "Cards & Statuses";
                txtC3Body.Text = "• Total: all recorded permissions\n" +
                                 "• Pending ⏳: awaiting manager approval\n" +
                                 "• Approved ✅: manager approved the permission\n" +
                                 "• Rejected ❌: manager rejected the permission";
                txtC4Title.Text = "Notes";
                txtC4Body.Text = "• Approval/rejection is done from the manager's mobile app\n" +
                                 "• This screen is for viewing & tracking only (HR)\n" +
                                 "• Data syncs automatically with the server\n" +
                                 "• Short leave time shows as 'From → To' with hours count";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a static help dialog for the send-notification screen. The constructor fills a title,
 * subtitle, OK button and four labeled sections from one of two hard-coded text sets, Arabic when
 * language is 0 and English otherwise. It also sets the window's flow direction to match the
 * language. ApplyTheme can replace five brush resources with dark colors after construction. Both
 * buttons close the window, and nothing else is stored or returned.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class SendNotificationHelpWindow : Window
    {
        /// <summary>
        /// language is the only input and defaults to 0, so a caller that passes nothing gets the
        /// right-to-left Arabic layout. This window has no mode flag, so the same four sections
        /// always appear.
        /// </summary>
        public SendNotificationHelpWindow(int language = 0)
        {
            // Has to come first, because the named controls assigned below are created here and
            // would be null before it runs.
            InitializeComponent();
            // Any value other than 0, including negative numbers, selects the English text.
            if (language == 0)
            {
                // Applies right-to-left layout to the window and to the children that inherit the
                // direction.
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - إرسال إشعارات";
                txtSubtitle.Text = "دليل استخدام شاشة إرسال الإشعارات";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "شاشة إرسال الإشعارات تتيح للمدير إرسال تنبيهات للموظفين على تطبيق الموبيل.\n" +
                    "الإشعار يتم حفظه فى قاعدة البيانات المحلية، ثم يُدفع للسيرفر تلقائياً، ويظهر فى شاشة الإشعارات على الموبيل عند المزامنة.\n" +
                    "ويمكن للموظف رؤية الإشعار فى الـ Dashboard وفى شاشة الإشعارات.";
                lblS2.Text = "أنواع المستلمين";
                txtS2.Text = "يمكن اختيار 4 أنواع للمستلمين:\n\n" +
                    "👥 كل الموظفين — الإشعار يصل لكل موظف نشط فى الشركة\n" +
                    "🏢 قسم محدد — الإشعار يصل فقط لموظفى القسم المختار\n" +
                    "🏗️ مشروع محدد — الإشعار يصل للموظفين النشطين المسكّنين حاليًا على المشروع المختار\n" +
                    "👤 موظف محدد — الإشعار يصل لموظف واحد فقط\n\n" +
                    "الملخص الجانبى يعرض عدد المستلمين تلقائياً قبل الإرسال.";
                lblS3.Text = "أنواع الإشعارات";
                txtS3.Text = "اختر النوع المناسب ليظهر بالأيقونة واللون الصحيحين على الموبايل:\n\n" +
                    "ℹ️ معلومة (أزرق) — معلومة عادية للموظف\n" +
                    "🔔 تذكير (برتقالى) — تذكير بشيء محدد\n" +
                    "⚠️ تحذير (أحمر) — تحذير من شيء مهم\n" +
                    "🚨 تنبيه عاجل (أحمر داكن) — تنبيه فوري طارئ\n\n" +
                    "والموديول اختياري ويساعد فى تصنيف الإشعار (مثلاً: HR, Payroll, Tasks).";
                lblS4.Text = "نصائح مفيدة";
                // The limits and behaviors in these tips are plain text. Nothing in this window
                // enforces or reads the 200 and 500 character figures, so they have to be kept in
                // step with the sending screen by hand.
                txtS4.Text = "💡 العنوان لا يتجاوز 200 حرف، والرسالة لا تتجاوز 500 حرف\n" +
                    "💡 اضغط على الزر 📋 فى الـ Header لعرض قائمة الإشعارات المرسلة\n" +
                    "💡 الإشعار يصل للموبيل فور إتمام المزامنة مع السيرفر\n" +
                    "💡 لو الموظف ضغط على الإشعار، يتم تحويله إلى \"مقروء\" تلقائياً\n" +
                    "💡 الإشعارات تظهر فى Dashboard الموبيل كـ Badge بعدد غير المقروء\n" +
                    "💡 إذا فشل الإرسال لبعض المستلمين، يتم عرض عددهم فى رسالة الحالة\n\n" +
                    "🏁 زر «إشعارات اكتمال التجربة» يعرض الموظفين حسب تاريخ اكتمال التجربة، وهو تاريخ نهاية التجربة في ملف الموظف، وإلا تاريخ التعيين مضافًا إليه مدة التجربة (6 أشهر افتراضيًا).\n" +
                    "منه يمكن إرسال الإشعار يدويًا لأي موظف، ويمكن لمدير النظام تفعيل الإرسال التلقائي وتحديد النص والوقت والمدة. الإرسال التلقائي مغلق افتراضيًا، ويشمل من اكتملت تجربتهم اليوم أو خلال آخر 7 أيام فقط.";
            }
            else
            {
                // Mirrors the Arabic branch section for section. A label or text changed in one
                // branch needs the matching change in the other for both languages to show the
                // same content.
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Send Notifications";
                txtSubtitle.Text = "Notifications screen usage guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "The Send Notifications screen lets managers send alerts to employees on the mobile app.\n" +
                    "The notification is saved locally, pushed to the server automatically, and appears in the Notifications screen on mobile.\n" +
                    "Employees see notifications on the Dashboard and in the Notifications screen.";
                lblS2.Text = "Recipient Types";
                txtS2.Text = "Four recipient options are available:\n\n" +
                    "👥 All Employees — Reaches every active employee\n" +
                    "🏢 Specific Department — Only employees in the chosen department\n" +
                    "🏗️ Specific Project — Active employees currently assigned to the chosen project\n" +
                    "👤 Specific Employee — One employee only\n\n" +
                    "The side summary shows recipient count automatically before sending.";
                lblS3.Text = "Notification Types";
                txtS3.Text = "Choose the appropriate type so it shows with the correct icon/color on mobile:\n\n" +
                    "ℹ️ Info (Blue) — Regular information\n" +
                    "🔔 Reminder (Orange) — Reminder of something specific\n" +
                    "⚠️ Warning (Red) — Warning of something important\n" +
                    "🚨 Alert (Dark Red) — Urgent immediate alert\n\n" +
                    "Module is optional and helps categorize the notification (e.g., HR, Payroll, Tasks).";
                lblS4.Text = "Helpful Tips";
                // The English tips carry the same figures as the Arabic list (200 and 500
                // characters, 6 months, 7 days), so changing a number in one language means
                // changing it here too.
                txtS4.Text = "💡 Title max 200 chars, message max 500 chars\n" +
                    "💡 Click 📋 in header to view sent notifications list\n" +
                    "💡 Notifications reach mobile right after server sync\n" +
                    "💡 Tap on notification on mobile marks it 'read' automatically\n" +
                    "💡 Notifications appear in Dashboard as Badge with unread count\n" +
                    "💡 If sending fails for some recipients, the failed count is shown in status\n\n" +
                    "🏁 The Probation Notices button lists employees by probation completion date: the probation end date in the employee file, otherwise the hire date plus the probation length (6 months by default).\n" +
                    "From there you can notify any employee manually, and an administrator can enable automatic sending and set the text, time and length. Automatic sending is off by default and covers employees completing today or within the last 7 days only.";
            }
        }

        /// <summary>
        /// Does nothing when isDarkMode is false, so it cannot switch a window back to lighter
        /// colors once dark brushes have been applied.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Replaces the entries by key in this window's own resource dictionary, with new
                // brush objects on each call. Only elements that use DynamicResource for these
                // keys will repaint.
                this.Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both buttons close the window without setting DialogResult, so a ShowDialog caller
        /// receives false either way.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();
    }
}

/*
 * Shows a bilingual help window for the geofence attendance monitor, with a header, four titled
 * sections and an OK button. All text is chosen once in the constructor from the language code: 0
 * gives Arabic with right-to-left layout, and any other value gives English. The class keeps no
 * fields and does not read App.IsDarkMode. Colours change only when a caller invokes ApplyTheme,
 * which rewrites the window's brush resources for dark mode. Both buttons just close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AttendanceGeofenceHelpWindow : Window
    {
        /// <summary>
        /// The language code is used only inside this constructor and is not stored, so the window
        /// cannot be re-translated after it is built.
        /// </summary>
        public AttendanceGeofenceHelpWindow(int language = 0)
        {
            // Loads the XAML first, because txtTitle, lblS1 to lblS4 and txtS1 to txtS4 are null
            // before this call.
            InitializeComponent();

            // Only 0 selects Arabic; 1, 2 or any other value goes to the English branch.
            if (language == 0)
            {
                // Setting FlowDirection on the window cascades to all child elements, mirroring
                // the header, sections and footer for right-to-left text.
                this.FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text    = "مساعدة - رصد نطاق الحضور";
                txtSubtitle.Text = "دليل استخدام Geofence Monitor";
                btnOK.Content    = "✓ موافق";

                // Each section sets its heading and its body on one line. The body is a single
                // string whose "\n" and "\n\n" separators produce bullet lines and blank-line
                // paragraph breaks inside one text block.
                lblS1.Text = "نظرة عامة"; txtS1.Text =
                    "شاشة رصد نطاق الحضور تعرض حالة كل موظف بالنسبة لمكان العمل المسجّل (work_locations).\n\n" +
                    "النظام يعمل بشكل تلقائى:\n" +
                    "• عند تسجيل الحضور من الموبيل، يبدأ رصد موقع الموظف\n" +
                    "• كل دقيقتين، يقاس بُعده عن مكان العمل\n" +
                    "• لو خرج من النطاق، يتسجل حدث EXIT\n" +
                    "• لو رجع للنطاق، يتسجل حدث ENTER\n" +
                    "• عند تسجيل الانصراف، يتوقف الرصد\n\n" +
                    "نصف قطر النطاق يُحدّد من شاشة \"مواقع العمل\" (افتراضى 200 متر).";

                // The table columns and event types listed here are help text only; this window
                // reads and shows no attendance data itself.
                lblS2.Text = "أنواع الأحداث"; txtS2.Text =
                    "🟢 CHECKIN — تسجيل حضور، الموظف داخل النطاق\n" +
                    "🚪 EXIT — خرج من النطاق أثناء العمل (⚠️ ينبه المدير)\n" +
                    "↩️ ENTER — رجع للنطاق بعد ما خرج\n" +
                    "🏁 CHECKOUT — إنهاء يوم العمل، يتوقف الرصد\n\n" +
                    "البيانات المعروضة فى الجدول:\n" +
                    "• كود الموظف + الاسم\n" +
                    "• وقت تسجيل الحضور والانصراف\n" +
                    "• الحالة الحالية (داخل/خارج/منصرف)\n" +
                    "• عدد مرات الخروج اليوم\n" +
                    "• آخر حدث وقت حدوثه\n\n" +
                    "اضغط دبل كليك على أى موظف لعرض تفاصيل كل الأحداث.";

                lblS3.Text = "احترام الخصوصية"; txtS3.Text =
                    "النظام مصمم لاحترام خصوصية الموظف:\n\n" +
                    "✅ لا يتم تسجيل كل نقطة GPS — فقط transitions (دخول/خروج)\n" +
                    "✅ يعمل فقط أثناء فترة الحضور — يبدأ مع check-in ويقف مع check-out\n" +
                    "✅ المدير لا يرى المسار الكامل — فقط الحالة (داخل/خارج)\n" +
                    "✅ لا يوجد notification badge للموظف (التتبع شغّال صامت)\n" +
                    "✅ خارج وقت الدوام لا يتتبع النظام أي شىء\n\n" +
                    "هذا الـ approach يطابق GDPR ومعايير الخصوصية الدولية.";

                // The figures quoted in these tips, such as the 30 m buffer and the 200 m default
                // radius, are literal text; nothing in this class reads or enforces them.
                lblS4.Text = "نصائح مفيدة"; txtS4.Text =
                    "💡 يجب أن يكون في work_locations قيم latitude/longitude/geofence_radius معبّأة\n" +
                    "💡 إن لم يكن الموظف ظاهراً فى الجدول فمعناه أنه لم يسجّل حضوراً من الموبايل\n" +
                    "💡 EXIT events هى الأهم — تعنى الموظف خرج فى وقت العمل\n" +
                    "💡 الـ Hysteresis Buffer (30م) يمنع events وهمية من اهتزاز GPS\n" +
                    "💡 وإن حدث الـ check-in ولم تأت بعده events فمعناه أن الموظف ثابت داخل النطاق\n" +
                    "💡 تجلب الشاشة آخر event لكل موظف — اضغط Refresh للتحديث\n" +
                    "💡 يمكن اختيار يوم سابق من الـ DatePicker لمراجعة سجلات قديمة";
            }
            else
            {
                // The English branch fills the same eleven elements as the Arabic one; a caption
                // added to only one branch would keep its XAML value in the other language.
                this.FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text    = "Help - Geofence Attendance Monitor";
                txtSubtitle.Text = "Geofence Monitor usage guide";
                btnOK.Content    = "✓ OK";

                lblS1.Text = "Overview"; txtS1.Text =
                    "The Geofence Attendance Monitor shows each employee's status relative to the registered work_locations.\n\n" +
                    "The system runs automatically:\n" +
                    "• When the employee checks in via mobile, location monitoring starts\n" +
                    "• Every 2 minutes, distance from workplace is measured\n" +
                    "• If they leave the area, an EXIT event is logged\n" +
                    "• If they return, an ENTER event is logged\n" +
                    "• When they check out, monitoring stops\n\n" +
                    "The geofence radius is defined in the 'Work Locations' screen (default 200 meters).";

                lblS2.Text = "Event Types"; txtS2.Text =
                    "🟢 CHECKIN — Started work day, employee inside area\n" +
                    "🚪 EXIT — Left the area during work (⚠️ alerts manager)\n" +
                    "↩️ ENTER — Returned to area after leaving\n" +
                    "🏁 CHECKOUT — Ended work day, monitoring stops\n\n" +
                    "Data shown in the table:\n" +
                    "• Employee code + name\n" +
                    "• Check-in and check-out times\n" +
                    "• Current status (Inside/Outside/Checked-Out)\n" +
                    "• Number of exits today\n" +
                    "• Last event and its time\n\n" +
                    "Double-click any employee to view detailed events.";

                lblS3.Text = "Privacy Respect"; txtS3.Text =
                    "The system is designed to respect employee privacy:\n\n" +
                    "✅ No continuous GPS tracking — only transitions (in/out)\n" +
                    "✅ Active only during attendance period — starts with check-in, stops with check-out\n" +
                    "✅ Manager doesn't see full route — only status (in/out)\n" +
                    "✅ No notification badge for the employee (silent tracking)\n" +
                    "✅ Outside work hours, the system tracks nothing\n\n" +
                    "This approach complies with GDPR and international privacy standards.";

                lblS4.Text = "Helpful Tips"; txtS4.Text =
                    "💡 work_locations must have latitude/longitude/geofence_radius populated\n" +
                    "💡 If an employee doesn't appear in the table, they didn't check in from mobile\n" +
                    "💡 EXIT events are the most important — meaning employee left during work\n" +
                    "💡 The Hysteresis Buffer (30m) prevents false events from GPS jitter\n" +
                    "💡 If check-in occurred but no events after, the employee is stationary inside area\n" +
                    "💡 The screen shows the last event per employee — click Refresh to update\n" +
                    "💡 You can pick a past day from the DatePicker to review old records";
            }
        }

        /// <summary>
        /// Only a dark branch exists. With true, it replaces five brush keys in the window's
        /// resources; with false, nothing is changed, so the brushes keep whatever values they
        /// already hold.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each line parses a hex string with ColorConverter, casts the result to a Media
                // Color and wraps it in a new SolidColorBrush; an invalid hex string would throw
                // here. Elements that reference these keys through DynamicResource redraw with the
                // new brushes.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"]   = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"]  = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"]   = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Close and OK behave identically, so the window reports no choice back to its caller.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();
    }
}

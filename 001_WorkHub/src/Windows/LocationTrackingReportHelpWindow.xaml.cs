/*
 * Shows fixed help text for the route tracking report in one of two languages. The constructor
 * reads App.Language once, then ApplyLanguage fills the window title, every card title and body,
 * and the OK button from it. Language 0 gives right-to-left Arabic text and any other value gives
 * left-to-right English. Both buttons only close the window, and nothing here applies a light or
 * dark theme.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class LocationTrackingReportHelpWindow : Window
    {
        /// <summary>
        /// Language code captured once in the constructor; ApplyLanguage runs only from there, so a
        /// later change to App.Language does not reach an already open window.
        /// </summary>
        private int _language;

        public LocationTrackingReportHelpWindow()
        {
            // Must come first: the named text blocks and btnOK exist only after
            // InitializeComponent, and ApplyLanguage writes to them right after.
            InitializeComponent();
            _language = App.Language;
            ApplyLanguage();
        }

        /// <summary>
        /// The OK button and the close button behave the same. Neither sets DialogResult, so a
        /// caller using ShowDialog cannot tell them apart.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Takes one branch on _language and overwrites every localized element in it. Both
        /// branches set the same elements, so a new card needs its text in both branches, or one
        /// language keeps whatever text the XAML holds.
        /// </summary>
        private void ApplyLanguage()
        {
            // Only 0 selects Arabic; 1, 2 or a negative value all fall through to English.
            if (_language == 0)
            {
                // FlowDirection on the window mirrors the whole layout, so the cards, the bullets
                // and the button order read right to left with the Arabic text.
                FlowDirection = FlowDirection.RightToLeft;
                Title = "مساعدة تقرير تتبع خط السير";
                txtHelpTitle.Text = "مساعدة تقرير تتبع خط السير";
                txtHelpSubtitle.Text = "شرح طريقة استخدام التقرير وفهم رموز الخريطة";

                txtC1Title.Text = "ما هو هذا التقرير";
                // Each body is a single string with \n between bullets, which the TextBlock shows
                // as separate lines. The 2-minute and 8-hour figures are only text here; nothing
                // in this window enforces them.
                txtC1Body.Text = "• يعرض جلسات تتبع المندوبين الميدانيين أثناء عملهم اليومي\n" +
                                 "• كل جلسة تبدأ لما المندوب يضغط 'بدء التتبع' في الموبايل\n" +
                                 "• تسجل موقعه كل دقيقتين حتى يضغط 'إيقاف' أو 8 ساعات\n" +
                                 "• التتبع اختياري — لا تبدأ أي جلسة تلقائياً";

                txtC2Title.Text = "حالات الجلسات";
                txtC2Body.Text = "• 🟢 نشط: المندوب ما زال قيد التتبع - البيانات تتحدث كل دقيقتين\n" +
                                 "• ✓ منتهي: المندوب أوقف التتبع يدوياً (طبيعي)\n" +
                                 "• ⏰ منتهي: انتهى تلقائياً بعد 8 ساعات (الحد الأقصى)\n" +
                                 "• ⚠\uFE0F مقطوع: أُغلق التطبيق أو أُقفل الهاتف - راجع المندوب";

                txtC3Title.Text = "رموز الخريطة";
                txtC3Body.Text = "• ▶ أخضر: نقطة البداية - أول إحداثيات GPS\n" +
                                 "• ■ أحمر: نقطة النهاية - آخر إحداثيات قبل الإيقاف\n" +
                                 "• ━ أزرق: خط السير - يربط النقاط بالترتيب الزمني\n" +
                                 "• 📍 أزرق: زيارة عميل - مكان فعلي مسجل من المندوب\n" +
                                 "• اضغط على أي علامة لعرض تفاصيلها";

                txtC4Title.Text = "بطاقات الإحصائيات";
                txtC4Body.Text = "• 📋 جلسات: العدد الإجمالي للجلسات في الفترة المختارة\n" +
                                 "• 🟢 نشط الآن: المندوبون الذين ما زالوا قيد التتبع الآن\n" +
                                 "• 📍 إجمالي النقاط: عدد كل نقاط GPS في الجلسات\n" +
                                 "• 🛣\uFE0F إجمالي كم: مجموع المسافات لكل الجلسات\n" +
                                 "• ⏱\uFE0F إجمالي ساعات: مجموع مدة كل الجلسات";

                txtC5Title.Text = "التصدير والطباعة";
                txtC5Body.Text = "• 🖨\uFE0F زرار الطباعة: يطبع جدول الجلسات الحالي مع الفلتر\n" +
                                 "• 📤 زرار التصدير KML: ينزّل ملف للجلسة المختارة فقط\n" +
                                 "• يمكنك فتح الـ KML في Google Earth أو أي تطبيق خرائط\n" +
                                 "• الـ KML يحتوي على المسار فقط (بدون أوقات أو زيارات)";

                txtC6Title.Text = "نصائح للمدير";
                txtC6Body.Text = "• قارن خط السير مع علامات الزيارات للتأكد إن المندوب فعلاً عند العميل\n" +
                                 "• السرعة المتوسطة العالية (أكتر من 60 كم/س) تعني سفر بالعربية\n" +
                                 "• الجلسات المقطوعة ⚠\uFE0F قد تشير إلى مشكلة في البطارية أو الإنترنت\n" +
                                 "• 8 ساعات حد أقصى لكل جلسة - والجلسات التي أوشكت على الانتهاء يُنبَّه عليها بـ ⏰\n" +
                                 "• اضغط على جلسة في القائمة لترى خط سيرها على الخريطة";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Set explicitly rather than left to the default, so the English layout does not
                // depend on the XAML.
                FlowDirection = FlowDirection.LeftToRight;
                Title = "Route Tracking Report Help";
                txtHelpTitle.Text = "Route Tracking Report Help";
                txtHelpSubtitle.Text = "How to use the report and understand map symbols";

                txtC1Title.Text = "What is this report";
                txtC1Body.Text = "• Displays tracking sessions for field reps during their daily work\n" +
                                 "• Each session begins when the rep taps 'Start Tracking' in the mobile app\n" +
                                 "• Records their location every 2 minutes until 'Stop' or 8 hours\n" +
                                 "• Tracking is opt-in — no session starts automatically";

                txtC2Title.Text = "Session statuses";
                txtC2Body.Text = "• 🟢 Active: Rep is currently tracking - data updates every 2 min\n" +
                                 "• ✓ Ended: Rep stopped tracking manually (normal)\n" +
                                 "• ⏰ Timeout: Ended automatically after 8 hours (max limit)\n" +
                                 "• ⚠\uFE0F Broken: App was killed or phone closed - check with rep";

                txtC3Title.Text = "Map symbols";
                txtC3Body.Text = "• ▶ Green: Start point - first GPS coordinates\n" +
                                 "• ■ Red: End point - last GPS coordinates before stopping\n" +
                                 "• ━ Blue: Route line - connects points chronologically\n" +
                                 "• 📍 Blue: Client visit - actual location logged by the rep\n" +
                                 "• Click any marker to see its details";

                txtC4Title.Text = "Stat cards";
                txtC4Body.Text = "• 📋 Sessions: Total session count in the selected period\n" +
                                 "• 🟢 Active Now: Reps currently tracking right now\n" +
                                 "• 📍 Total Points: Sum of all GPS points in sessions\n" +
                                 "• 🛣\uFE0F Total Km: Sum of distances across all sessions\n" +
                                 "• ⏱\uFE0F Total Hours: Sum of durations across all sessions";

                txtC5Title.Text = "Export and print";
                txtC5Body.Text = "• 🖨\uFE0F Print button: Prints the current sessions table with filter\n" +
                                 "• 📤 Export KML button: Downloads file for selected session only\n" +
                                 "• KML opens in Google Earth or any maps application\n" +
                                 "• KML contains only the route (no times or visits)";

                txtC6Title.Text = "Manager tips";
                txtC6Body.Text = "• Compare route line with visit markers to verify rep was at client\n" +
                                 "• High average speed (over 60 km/h) means more driving than work\n" +
                                 "• ⚠\uFE0F Broken sessions might indicate battery or network issues\n" +
                                 "• 8-hour max per session - sessions about to expire show ⏰\n" +
                                 "• Click any session in the list to view its route on the map";

                // The OK button is the only non-text-block element that is localized; its Content
                // is replaced outright.
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

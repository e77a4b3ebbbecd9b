/*
 * Shows a fixed help dialog on entering attendance by hand. It follows the same pattern as the
 * other help windows: the constructor loads the XAML, picks one of two caption sets, then paints
 * the current theme. This window has four cards, so ApplyTheme sets four card backgrounds.
 * ApplyTheme can be re-run later from outside to switch palettes, but the language stays as chosen
 * at construction. Closing by either button only closes the window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ManualAttendanceHelpWindow : Window
    {
        /// <summary>
        /// Language code fixed at construction: 0 gives right-to-left Arabic captions, and every
        /// other value gives English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme that ApplyTheme last painted; it starts from App.IsDarkMode.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Callers that omit the argument get the Arabic layout. InitializeComponent has to run
        /// before both Apply calls, since they reference controls it creates.
        /// </summary>
        public ManualAttendanceHelpWindow(int language = 0)
        {
            // Creates the named controls such as txtCard1Body and card4 that the Apply methods
            // assign to.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons only close the window and report no result to the opener.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { Close(); }
        private void BtnOK_Click(object s, RoutedEventArgs e) { Close(); }

        /// <summary>
        /// Swaps the five theme brushes held in this window's Resources. Every call creates fresh
        /// dark-theme brushes, so repeated toggling is harmless but allocates each time.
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
            // Sets the four cards directly as well, using the same colour as CardBackgroundBrush,
            // so their look does not depend on how the XAML binds that key.
            var br = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card2.Background = card3.Background = card4.Background = br;
        }

        /// <summary>
        /// Hex string to brush. The cast is needed because ConvertFromString returns object, and a
        /// bad string throws instead of returning null.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Two parallel caption sets. Adding a control to the XAML means setting it in both
        /// branches, or one language will show the XAML default.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Mirroring the flow direction lays out the cards and numbered steps from the
                // right for the Arabic text.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة الإدخال اليدوي";
                txtHelpSubtitle.Text = "كيفية إدخال حضور الموظفين يدوياً";
                txtCard1Title.Text = "متى نستخدم الإدخال اليدوي؟";
                txtCard1Body.Text = "• عطل في جهاز البصمة أو الكاميرا\n• موظف نسي تسجيل الحضور أو الانصراف\n• تصحيح بيانات حضور خاطئة\n• تسجيل حضور لموظف يعمل من موقع خارجي\n• حالات استثنائية يقررها المدير المباشر";
                txtCard2Title.Text = "خطوات الإدخال اليدوي";
                txtCard2Body.Text = "1️⃣ اختر الموظف من القائمة (يمكنك الكتابة للبحث)\n2️⃣ حدد التاريخ المطلوب\n3️⃣ ستُملأ الوردية تلقائياً من بيانات الموظف\n4️⃣ أدخل وقت الحضور والانصراف بصيغة HH:mm\n5️⃣ ساعات العمل تُحسب تلقائياً\n6️⃣ اختر حالة الحضور (حاضر/غائب/متأخر...)\n7️⃣ اكتب سبب الإدخال اليدوي (إلزامي)\n8️⃣ اضغط 'حفظ' أو 'حفظ وجديد' لإدخال موظف آخر";
                txtCard3Title.Text = "ملاحظات مهمة";
                txtCard3Body.Text = "• الحقول المطلوبة: الموظف، التاريخ، الحالة، سبب الإدخال اليدوي\n• وقت الحضور مطلوب للحالات: حاضر، متأخر، نصف يوم\n• وقت الحضور غير مطلوب للحالات: غائب، إجازة، عطلة\n• إذا كان يوجد سجل حضور سابق لنفس الموظف والتاريخ سيتم تحديثه\n• جميع السجلات اليدوية تُميّز تلقائياً بعلامة 'يدوي' في الجدول\n• طريقة التسجيل تُسجل تلقائياً كـ 'Manual'";
                txtCard4Title.Text = "أمثلة على الإدخال";
                txtCard4Body.Text = "• موظف نسي البصمة: حضور 08:00 | انصراف 16:00 | حاضر | السبب: نسي تسجيل البصمة\n• عطل جهاز: حضور 07:30 | انصراف 15:30 | حاضر | السبب: عطل في جهاز البصمة\n• غياب: بدون أوقات | غائب | السبب: غياب بدون إذن\n• عمل خارجي: حضور 09:00 | انصراف 17:00 | حاضر | السبب: عمل ميداني خارج المكتب";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Manual Entry Help";
                txtHelpSubtitle.Text = "How to manually enter employee attendance";
                txtCard1Title.Text = "When to Use Manual Entry?";
                txtCard1Body.Text = "• Biometric device or camera malfunction\n• Employee forgot to check in or out\n• Correcting incorrect attendance data\n• Recording attendance for remote/field workers\n• Exceptional cases approved by direct manager";
                txtCard2Title.Text = "Manual Entry Steps";
                // Steps are shown as static text only. The time format, automatic shift fill and
                // hours calculation they mention are not performed here, so this text must be
                // edited by hand if the entry form changes.
                txtCard2Body.Text = "1️⃣ Select employee from the list (type to search)\n2️⃣ Choose the required date\n3️⃣ Shift will auto-fill from employee data\n4️⃣ Enter check-in and check-out times in HH:mm format\n5️⃣ Work hours are calculated automatically\n6️⃣ Select attendance status (Present/Absent/Late...)\n7️⃣ Write the manual entry reason (mandatory)\n8️⃣ Press 'Save' or 'Save & New' for another employee";
                txtCard3Title.Text = "Important Notes";
                // Describes rules only. For example, status Absent needs no times, while Present,
                // Late and Half Day need a check-in time. Nothing in this window validates them.
                txtCard3Body.Text = "• Required fields: Employee, Date, Status, Manual Entry Reason\n• Check-in time required for: Present, Late, Half Day\n• Check-in time not required for: Absent, On Leave, Holiday\n• If a record exists for the same employee and date, it will be updated\n• All manual records are automatically marked as 'Manual' in the grid\n• Check method is automatically set to 'Manual'";
                txtCard4Title.Text = "Entry Examples";
                txtCard4Body.Text = "• Forgot to check in: In 08:00 | Out 16:00 | Present | Reason: Forgot biometric\n• Device failure: In 07:30 | Out 15:30 | Present | Reason: Biometric device down\n• Absence: No times | Absent | Reason: Unauthorized absence\n• Field work: In 09:00 | Out 17:00 | Present | Reason: Field work outside office";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

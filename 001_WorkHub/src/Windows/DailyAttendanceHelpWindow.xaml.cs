/*
 * Shows a fixed help dialog for the daily-attendance screen: four text cards and a card of
 * keyboard-shortcut descriptions, in Arabic or English and in a dark or light theme. The
 * constructor stores the language code and reads the application's dark-mode flag. It then runs
 * ApplyLanguage for text and flow direction, and ApplyTheme for brushes and card backgrounds.
 * ApplyTheme is public for recoloring an open window, while the language is fixed once the window
 * is built. Both buttons only close the dialog.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class DailyAttendanceHelpWindow : Window
    {
        /// <summary>
        /// Language code: 0 gives Arabic right-to-left, and any other number gives English
        /// left-to-right.
        /// </summary>
        private int _language;
        /// <summary>
        /// Current theme, set by the constructor and by each ApplyTheme call; it decides the card
        /// brush.
        /// </summary>
        private bool _isDarkMode;

        public DailyAttendanceHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // Starts from the shared app-wide flag so the dialog opens in the same theme as the
            // main windows.
            _isDarkMode = App.IsDarkMode;
            // Must run after InitializeComponent, since both methods write to controls that it
            // creates.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// OK and the close button both just close the window, with no result value.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        // ══════════════════════════════════════════════════════
        // تطبيق السمة
        // ══════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the flag before building brushes, so the card brush choice below reads the
            // theme just requested.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Five keyed brushes are replaced in the window's own Resources, so dynamic
                // lookups of these keys recolor immediately.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"]  = TB("#F1F5F9");
                Resources["TextForegroundBrush"]   = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]  = TB("#1E293B");
                Resources["TextForegroundBrush"]   = TB("#475569");
            }
            // Same value as CardBackgroundBrush above. It is assigned to the five card controls
            // directly, and all of them share this one brush instance.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
            card5.Background = cardBg;
        }

        /// <summary>
        /// Creates a new brush from a '#RRGGBB' string. The cast to Color assumes the text
        /// converts, so a bad literal fails only when ApplyTheme runs.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ══════════════════════════════════════════════════════
        // تعيين اللغة
        // ══════════════════════════════════════════════════════
        private void ApplyLanguage()
        {
            // Each branch assigns the same titles, bodies, three shortcut labels and the OK
            // caption. A control missed in one branch keeps its previous text in that language.
            if (_language == 0)
            {
                // FlowDirection inherits down the visual tree, so this mirrors the entire dialog
                // for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة الحضور اليومي";
                txtHelpSubtitle.Text = "كيفية تسجيل ومتابعة الحضور والانصراف";

                txtCard1Title.Text   = "تسجيل الحضور والانصراف";
                txtCard1Body.Text    = "• اختر التاريخ من شريط الفلترة أعلى الصفحة\n" +
                                        "• يظهر تلقائياً جميع سجلات حضور الموظفين لهذا اليوم\n" +
                                        "• أدخل وقت الحضور والانصراف بصيغة HH:mm (مثال: 08:00)\n" +
                                        "• ساعات العمل تُحسب تلقائياً عند إدخال وقتي الحضور والانصراف\n" +
                                        "• يمكنك تعديل ساعات العمل الإضافية يدوياً";

                txtCard2Title.Text   = "طرق تسجيل الحضور";
                txtCard2Body.Text    = "• بصمة الوجه: تسجيل تلقائي عبر كاميرا التعرف على الوجه\n" +
                                        "• بصمة الإصبع: تسجيل عبر أجهزة البصمة المتصلة\n" +
                                        "• تطبيق الجوال: تسجيل عبر GPS والتحقق من الموقع\n" +
                                        "• يدوي: إدخال يدوي بواسطة المسؤول مع ذكر السبب\n" +
                                        "• NFC / QR Code: تسجيل عبر البطاقات أو رموز QR";

                txtCard3Title.Text   = "حالات الحضور";
                txtCard3Body.Text    = "• ✅ حاضر: الموظف سجل حضوراً في الوقت المحدد\n" +
                                        "• ❌ غائب: لم يسجل الموظف حضوراً\n" +
                                        "• ⚠\uFE0F متأخر: سجل حضوراً بعد وقت الدوام\n" +
                                        "• 📋 إجازة: الموظف في إجازة معتمدة\n" +
                                        "• 🎉 عطلة: يوم عطلة رسمية\n" +
                                        "• 🕐 نصف يوم: حضر نصف يوم العمل فقط";

                txtCard4Title.Text   = "الفلترة والبحث";
                txtCard4Body.Text    = "• استخدم فلتر التاريخ لعرض حضور يوم محدد\n" +
                                        "• فلتر القسم لعرض حضور قسم معين فقط\n" +
                                        "• فلتر الحالة لعرض الحاضرين أو الغائبين فقط\n" +
                                        "• اضغط زر 'بحث' بعد تغيير الفلاتر لتحديث البيانات";

                txtCard5Title.Text   = "اختصارات لوحة المفاتيح";
                // Only the descriptions of the three shortcuts are set here, in the same order in
                // both branches, so each stays paired with its key label.
                txtKey1.Text         = "حفظ والانتقال للحقل/السطر التالي";
                txtKey2.Text         = "حذف سجل الحضور المحدد";
                txtKey3.Text         = "تعديل الخلية المحددة";
                btnOK.Content        = "فهمت ✓";
            }
            else
            {
                // English mirrors the Arabic branch card for card; any line added to one card
                // should be added to its counterpart.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Daily Attendance Help";
                txtHelpSubtitle.Text = "How to track employee check-in and check-out";

                txtCard1Title.Text   = "Recording Attendance";
                txtCard1Body.Text    = "• Select the date from the filter bar at the top\n" +
                                        "• All employee attendance records for that day appear automatically\n" +
                                        "• Enter check-in and check-out time in HH:mm format (e.g. 08:00)\n" +
                                        "• Work hours are auto-calculated from check-in and check-out times\n" +
                                        "• You can manually adjust overtime hours";

                txtCard2Title.Text   = "Check-in Methods";
                txtCard2Body.Text    = "• Face Recognition: Automatic via face detection camera\n" +
                                        "• Fingerprint: Via connected biometric devices\n" +
                                        "• Mobile App: Via GPS with location verification\n" +
                                        "• Manual: Manual entry by administrator with reason\n" +
                                        "• NFC / QR Code: Via cards or QR codes";

                txtCard3Title.Text   = "Attendance Statuses";
                txtCard3Body.Text    = "• ✅ Present: Employee checked in on time\n" +
                                        "• ❌ Absent: Employee did not check in\n" +
                                        "• ⚠\uFE0F Late: Checked in after shift start time\n" +
                                        "• 📋 On Leave: Employee on approved leave\n" +
                                        "• 🎉 Holiday: Official public holiday\n" +
                                        "• 🕐 Half Day: Attended only half the work day";

                txtCard4Title.Text   = "Filtering & Search";
                txtCard4Body.Text    = "• Use the date filter to view attendance for a specific day\n" +
                                        "• Department filter to show only a specific department\n" +
                                        "• Status filter to show only present or absent employees\n" +
                                        "• Press 'Search' after changing filters to refresh data";

                txtCard5Title.Text   = "Keyboard Shortcuts";
                txtKey1.Text         = "Save and move to next field/row";
                txtKey2.Text         = "Delete selected attendance record";
                txtKey3.Text         = "Edit selected cell";
                btnOK.Content        = "Got it ✓";
            }
        }
    }
}

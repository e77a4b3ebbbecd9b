/*
 * Displays a help window on recording and filtering employee absences, in Arabic or English,
 * styled for dark or light mode. Construction loads the markup, then sets the language texts, then
 * applies the theme taken from App.IsDarkMode. ApplyTheme is public and can recolour the open
 * window later. The shortcuts and absence types it lists are only text and are not wired to any
 * key handling here.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AbsencesHelpWindow : Window
    {
        /// <summary>
        /// Fixed for the window's lifetime: ApplyLanguage runs only from the constructor, so
        /// changing this afterwards has no visible effect.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// With no argument the window opens in Arabic, right-to-left.
        /// </summary>
        public AbsencesHelpWindow(int language = 0)
        {
            // Creates the named elements; calling ApplyLanguage or ApplyTheme before this would
            // touch fields that are still null.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons simply close the window.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Both branches write the same five resource keys, so switching from dark to light
        /// overwrites every dark brush rather than leaving one behind.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"]   = TB("#F1F5F9");
                Resources["TextForegroundBrush"]    = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // Brushes.White is a shared brush; the other values are new brushes made by TB.
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]   = TB("#1E293B");
                Resources["TextForegroundBrush"]    = TB("#475569");
            }

            // Sets each card's Background as a local value, which wins over style or resource
            // values. The colour mirrors CardBackgroundBrush, so both must change together.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb;
            card2.Background = cb;
            card3.Background = cb;
            card4.Background = cb;
        }

        /// <summary>
        /// Converts a hex colour string to a new brush; an unparsable string makes the conversion
        /// throw.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only 0 means Arabic; 1, 2 or any other value gives English.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة سجل الغياب";
                txtHelpSubtitle.Text = "كيفية تسجيل ومتابعة غياب الموظفين";

                txtCard1Title.Text = "أنواع الغياب";
                // Embedded newline characters put each bullet on its own line in the text block.
                txtCard1Body.Text  = "• بدون عذر (Unexcused): غياب بدون إبلاغ مسبق أو مبرر\n• مرضي (Medical): غياب بسبب مرض مع شهادة طبية\n• شخصي (Personal): غياب لأسباب شخصية بإذن مسبق\n• طارئ (Emergency): غياب بسبب ظرف طارئ\n• أخرى (Other): أي نوع غياب آخر";

                txtCard2Title.Text = "تسجيل الغياب";
                txtCard2Body.Text  = "• اضغط 'جديد' للانتقال لسطر الإدخال الفارغ\n• حدد تاريخ الغياب ونوعه\n• فعّل خانة 'بعذر' إذا كان الغياب مبرراً\n• اكتب سبب الغياب في حقل الملاحظات\n• أدخل مبلغ الخصم إن وُجد\n• اضغط Enter للحفظ والانتقال للحقل التالي";

                txtCard3Title.Text = "البحث والفلترة";
                txtCard3Body.Text  = "• حدد نطاق التاريخ (من - إلى) لعرض الغياب في فترة معينة\n• استخدم فلتر القسم لعرض غياب قسم محدد\n• استخدم فلتر النوع لعرض نوع غياب معين\n• اضغط 'بحث' بعد تغيير الفلاتر لتحديث النتائج\n• البطاقات العلوية تعرض ملخص إحصائي سريع";

                txtCard4Title.Text = "اختصارات لوحة المفاتيح";
                txtCard4Body.Text  = "• Enter: حفظ والانتقال للحقل/السطر التالي\n• Shift + Delete: حذف سجل الغياب المحدد\n• Double Click: تعديل الخلية المحددة";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Absence Records Help";
                txtHelpSubtitle.Text = "How to record and track employee absences";

                txtCard1Title.Text = "Absence Types";
                txtCard1Body.Text  = "• Unexcused: Absence without prior notice or justification\n• Medical: Absence due to illness with medical certificate\n• Personal: Absence for personal reasons with prior permission\n• Emergency: Absence due to emergency circumstances\n• Other: Any other type of absence";

                txtCard2Title.Text = "Recording Absences";
                txtCard2Body.Text  = "• Press 'New' to go to the empty input row\n• Set the absence date and type\n• Check 'Excused' if the absence is justified\n• Write the reason in the notes field\n• Enter deduction amount if applicable\n• Press Enter to save and move to next field";

                txtCard3Title.Text = "Search & Filtering";
                txtCard3Body.Text  = "• Set date range (From - To) to view absences in a specific period\n• Use department filter to show specific department absences\n• Use type filter to show specific absence type\n• Press 'Search' after changing filters to refresh results\n• Summary cards above show quick statistics";

                txtCard4Title.Text = "Keyboard Shortcuts";
                txtCard4Body.Text  = "• Enter: Save and move to next field/row\n• Shift + Delete: Delete selected absence record\n• Double Click: Edit selected cell";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help dialog explaining the monthly attendance report. After loading the XAML, the
 * constructor fills the captions for the chosen language and applies the dark or light palette, in
 * that order. The palette comes from App.IsDarkMode at construction, and the public ApplyTheme can
 * repaint it later. This window has four cards, and both buttons simply close it.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class MonthlyReportHelpWindow : Window
    {
        /// <summary>
        /// 0 selects right-to-left Arabic captions, and any other number selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Mirrors the last palette passed to ApplyTheme.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Language 0 is the default. The named elements used below only exist once
        /// InitializeComponent has run.
        /// </summary>
        public MonthlyReportHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers just close the window, so the dialog returns nothing to its opener.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { Close(); }
        private void BtnOK_Click(object s, RoutedEventArgs e) { Close(); }

        /// <summary>
        /// Overwrites the five theme brush keys in this window's resources, so only this dialog is
        /// recoloured and the app-wide dictionaries are left alone.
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
            // Sets the four card backgrounds explicitly, matching CardBackgroundBrush for the
            // active theme.
            var br = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card2.Background = card3.Background = card4.Background = br;
        }

        /// <summary>
        /// Creates a new SolidColorBrush per call from a hex literal, and throws if the literal
        /// cannot be parsed.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Both branches must set the same controls, or a skipped caption keeps its XAML text in
        /// one language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // The right-to-left direction mirrors the whole layout for the Arabic captions.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة التقرير الشهري";
                txtHelpSubtitle.Text = "شرح التقرير الشهري للحضور";
                txtC1Title.Text = "محتوى التقرير";
                txtC1Body.Text = "• ملخص شهري لكل موظف: حضور، غياب، تأخير، إجازات\n• ساعات العمل الفعلية والإضافية لكل موظف\n• دقائق التأخير والانصراف المبكر\n• نسبة الحضور الشهرية مع ألوان توضيحية\n• إجمالي الخصومات من التأخير والانصراف المبكر";
                txtC2Title.Text = "حساب نسبة الحضور";
                txtC2Body.Text = "• نسبة الحضور = (حضور + تأخير) ÷ أيام العمل × 100%\n• 🟢 95% فأكثر: ممتاز | 🟡 80-94%: جيد\n• 🟠 60-79%: يحتاج تحسين | 🔴 أقل من 60%: ضعيف\n• أيام العمل = أيام الشهر - عطل أسبوعية - عطل رسمية\n• الأيام المستقبلية لا تُحسب في أيام العمل";
                txtC3Title.Text = "الاستخدام";
                txtC3Body.Text = "• ◀ ▶ للتنقل بين الأشهر | 📍 العودة للشهر الحالي\n• فلتر القسم لعرض قسم محدد\n• بطاقات الملخص تعرض إحصائيات الشهر الكلية\n• الجدول للقراءة فقط - يُجمّع من سجلات الحضور\n• يُنشأ تلقائياً عند فتح الشاشة بالشهر الحالي";
                txtC4Title.Text = "ملاحظات";
                txtC4Body.Text = "• الخصومات تُجمع من جدولي late_arrivals و early_departures\n• الغياب يُحسب = أيام العمل - حضور - تأخير - إجازات\n• مثالي للمراجعة الشهرية وإعداد كشوف الرواتب\n• يمكن طباعة التقرير مع ملخص في العنوان";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Monthly Report Help";
                txtHelpSubtitle.Text = "Understanding the monthly attendance report";
                txtC1Title.Text = "Report Content";
                txtC1Body.Text = "• Monthly summary per employee: present, absent, late, leave\n• Actual work hours and overtime per employee\n• Late minutes and early departure minutes\n• Monthly attendance rate with color indicators\n• Total deductions from late arrivals and early departures";
                txtC2Title.Text = "Attendance Rate Calculation";
                // Static description only; no rate is computed here. Worked from the text: 18
                // present plus 2 late over 22 work days gives 20 ÷ 22 × 100 ≈ 90.9%, which falls
                // in the 80–94% "Good" band.
                txtC2Body.Text = "• Rate = (present + late) ÷ work days × 100%\n• 🟢 95%+: Excellent | 🟡 80-94%: Good\n• 🟠 60-79%: Needs improvement | 🔴 Under 60%: Poor\n• Work days = month days - weekends - public holidays\n• Future days not counted in work days";
                txtC3Title.Text = "Usage";
                txtC3Body.Text = "• ◀ ▶ to navigate months | 📍 return to current month\n• Department filter for specific department\n• Summary cards show overall month statistics\n• Grid is read-only - aggregated from attendance records\n• Auto-generates on page load with current month";
                txtC4Title.Text = "Notes";
                // With the same formula, 22 work days minus 18 present, 2 late and 1 leave gives 1
                // absent day.
                txtC4Body.Text = "• Deductions aggregated from late_arrivals & early_departures\n• Absent = work days - present - late - leave\n• Ideal for monthly review and payroll preparation\n• Print includes summary in header";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

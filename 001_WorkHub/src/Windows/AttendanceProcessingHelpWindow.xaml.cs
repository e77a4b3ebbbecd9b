/*
 * Shows a fixed help dialog for the attendance-processing screen: six text cards in Arabic or
 * English, colored for a dark or light theme. The constructor stores the language code and takes
 * the app-wide dark-mode flag. It runs ApplyLanguage to set every string and the flow direction,
 * then ApplyTheme to set brushes and card backgrounds. The window only displays text. The formulas
 * and table names in the cards describe processing done elsewhere and are not computed here. Both
 * buttons close the window without setting a result.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AttendanceProcessingHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic right-to-left; every other value produces English left-to-right.
        /// </summary>
        private int _language;
        /// <summary>
        /// Tracks the theme most recently applied; the card brush choice in ApplyTheme reads it.
        /// </summary>
        private bool _isDarkMode;

        public AttendanceProcessingHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // Takes the global flag so the dialog opens in the same theme as the rest of the
            // application.
            _isDarkMode = App.IsDarkMode;
            // Both steps write to named controls, so they must follow InitializeComponent; their
            // order relative to each other does not matter.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// The OK button and the close button share behavior: the dialog just closes.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Public so an open dialog can be rethemed. It overwrites five keyed brushes in the
        /// window's Resources, which dynamic resource lookups pick up at once, then sets the six
        /// card backgrounds explicitly.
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
            // Matches the CardBackgroundBrush just stored (dark hex or White).
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // The chained assignment evaluates right to left, so all six cards end up referencing
            // this one brush instance.
            card1.Background=card2.Background=card3.Background=card4.Background=card5.Background=card6.Background=cb;
        }

        /// <summary>
        /// Parses a '#RRGGBB' literal into a fresh SolidColorBrush. A string that does not convert
        /// to a Color fails at the cast when the theme is applied, not at compile time.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Picks one of two complete text sets from _language. Each branch sets the same thirteen
        /// text blocks plus the OK button, so edits must be made in both branches, or one language
        /// keeps stale or default text.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Inherited FlowDirection mirrors the entire dialog layout for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة معالجة الحضور";
                txtHelpSubtitle.Text = "شرح شاشة معالجة بيانات الحضور";
                txtC1Title.Text = "ما هي هذه الشاشة؟";
                txtC1Body.Text = "• الموبايل يرسل check_in و check_out فقط بدون حسابات\n" +
                                 "• هذه الشاشة تحول البيانات الخام إلى سجلات محسوبة بدقة\n" +
                                 "• تحسب: ساعات العمل، التأخير، الانصراف المبكر، العمل الإضافي\n" +
                                 "• تحدّث daily_attendance وتضيف سجلات في الجداول المرتبطة";
                txtC2Title.Text = "الفلاتر وجلب البيانات";
                txtC2Body.Text = "• الفترة: من/إلى لتحديد نطاق التواريخ\n" +
                                 "• القسم: فلترة حسب قسم معين أو الكل\n" +
                                 "• 📥 البيانات الخام (افتراضي) - سجلات لم تُحسب\n" +
                                 "• 📋 كل السجلات - للمراجعة والتحقق\n" +
                                 "• ⚠ الناقصة - سجلات بدون check_out";
                // These formulas are display text only. If the processing rules change, this card
                // must be edited by hand in both languages to stay accurate.
                txtC3Title.Text = "كيف تتم الحسابات";
                txtC3Body.Text = "• ساعات العمل = (check_out − check_in) − break\n" +
                                 "• التأخير = check_in − shift_start − grace_in\n" +
                                 "• الانصراف المبكر = shift_end − check_out − grace_out\n" +
                                 "• OT = work_hours − shift_hours (الزيادة)\n" +
                                 "• مبلغ OT = OT × multiplier × hourly_rate";
                // The special-case rules listed here are descriptive, like the formulas card.
                // Nothing in this window enforces them.
                txtC4Title.Text = "حالات خاصة";
                txtC4Body.Text = "• check_in بدون check_out: حضور + ملاحظة (ساعات = 0)\n" +
                                 "• الموظف بدون وردية: 8 ساعات افتراضي\n" +
                                 "• التأخير ≤ grace_in: يُحسب صفر\n" +
                                 "• البريك يُخصم إذا اشتغل فترة أطول منه بنصف ساعة\n" +
                                 "• OT يُحفظ معتمداً تلقائياً (Auto-Approved)";
                // Describes the database effects of processing, including rollback on failure.
                // Keep it aligned with the English card at the same position.
                txtC5Title.Text = "ما يحدث عند المعالجة";
                txtC5Body.Text = "• تحديث daily_attendance بالحسابات النهائية\n" +
                                 "• إضافة سجل في overtime_entries إذا كان OT > 0\n" +
                                 "• إضافة سجل في late_arrivals إذا كان متأخر\n" +
                                 "• إضافة سجل في early_departures إذا انصرف مبكراً\n" +
                                 "• إضافة سجل في absences إذا كان غائب\n" +
                                 "• كل المعالجة في transaction — لو فشل جزء يُلغى كله";
                txtC6Title.Text = "نصائح الاستخدام";
                txtC6Body.Text = "• راجع المعاينة في الجدول قبل الضغط على معالجة\n" +
                                 "• استخدم 'معالجة المختار' لاختبار مجموعة صغيرة أولاً\n" +
                                 "• بطاقات الملخص تعرض الإجمالي قبل الحفظ\n" +
                                 "• عمود الملاحظات يوضح المشاكل (بدون خروج، بدون وردية)\n" +
                                 "• 🔄 تحديث: يعيد تحميل multipliers والإعدادات";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // The English branch mirrors the Arabic one card for card; keep the two in the
                // same order when adding lines.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Attendance Processing Help";
                txtHelpSubtitle.Text = "Raw attendance data processing screen";
                txtC1Title.Text = "What is this screen?";
                txtC1Body.Text = "• Mobile sends only check_in and check_out without calculations\n" +
                                 "• This screen converts raw data into accurate calculated records\n" +
                                 "• Calculates: work hours, late, early leave, overtime\n" +
                                 "• Updates daily_attendance and adds linked table records";
                txtC2Title.Text = "Filters & Data Loading";
                txtC2Body.Text = "• Period: From/To for date range\n" +
                                 "• Department: filter by specific dept or all\n" +
                                 "• 📥 Raw Data (default) - unprocessed records\n" +
                                 "• 📋 All Records - for review and verification\n" +
                                 "• ⚠ Incomplete - records without check_out";
                txtC3Title.Text = "How Calculations Work";
                txtC3Body.Text = "• Work hours = (check_out − check_in) − break\n" +
                                 "• Late = check_in − shift_start − grace_in\n" +
                                 "• Early leave = shift_end − check_out − grace_out\n" +
                                 "• OT = work_hours − shift_hours (excess)\n" +
                                 "• OT amount = OT × multiplier × hourly_rate";
                txtC4Title.Text = "Special Cases";
                txtC4Body.Text = "• check_in without check_out: Present + note (hours = 0)\n" +
                                 "• Employee without shift: default 8 hours\n" +
                                 "• Late ≤ grace_in: counted as zero\n" +
                                 "• Break deducted only if worked > break + 30min\n" +
                                 "• OT is auto-approved";
                txtC5Title.Text = "What Happens on Processing";
                txtC5Body.Text = "• Update daily_attendance with final calculations\n" +
                                 "• Insert overtime_entries if OT > 0\n" +
                                 "• Insert late_arrivals if late\n" +
                                 "• Insert early_departures if left early\n" +
                                 "• Insert absences if absent\n" +
                                 "• All in transaction — rolls back if any part fails";
                txtC6Title.Text = "Usage Tips";
                txtC6Body.Text = "• Review preview in grid before processing\n" +
                                 "• Use 'Process Selected' to test small batch first\n" +
                                 "• Summary cards show totals before saving\n" +
                                 "• Notes column explains issues (no checkout, no shift)\n" +
                                 "• 🔄 Refresh: reloads multipliers and settings";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

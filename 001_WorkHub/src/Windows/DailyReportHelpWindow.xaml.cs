/*
 * Displays help text for the daily attendance report in Arabic or English and in a dark or light
 * palette. The constructor stores the language, copies the app-wide dark-mode flag, and fills
 * every title, body and button caption through ApplyLanguage. It then paints the brushes through
 * ApplyTheme, which is public so the theme can be reapplied while the window is open.
 * ApplyLanguage is private and is called from the constructor. Both buttons simply close the
 * window.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class DailyReportHelpWindow : Window
    {
        /// <summary>
        /// Language selector: 0 picks the Arabic, right-to-left text, and any other value,
        /// including negatives, picks English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme last applied by ApplyTheme; it starts as the app-wide flag and is
        /// overwritten on every ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public DailyReportHelpWindow(int language = 0)
        {
            // This must run first because it creates the named elements, such as txtHelpTitle and
            // card1, that ApplyLanguage and ApplyTheme write to; before it runs they are null.
            InitializeComponent();
            _language = language;
            // The app flag is read only here, so a later change to App.IsDarkMode reaches this
            // window only if ApplyTheme is called with the new value.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                // Both branches rewrite the same five keys, so repeated calls switch cleanly
                // between palettes and leave no stale entries.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // The cards also get their background directly, in the same colors as
            // CardBackgroundBrush; a local value takes precedence over styles and resource
            // references set in XAML.
            var cardBrush = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
            card4.Background = cardBrush;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string with ColorConverter and unboxes the result to Color. A
        /// malformed string throws, and each call creates a new brush.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection set on the window is inherited by its children, so the whole
                // layout mirrors for Arabic.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة التقرير اليومي";
                txtHelpSubtitle.Text = "كيفية استخدام التقرير اليومي للحضور";
                txtC1Title.Text = "ما هو التقرير اليومي؟";
                // The bodies are fixed strings, with bullets separated by "\n"; nothing here is
                // computed from report data.
                txtC1Body.Text = "• ملخص شامل لحضور جميع الموظفين في يوم محدد\n• يعرض كل الموظفين حتى من ليس لديهم سجل حضور\n• الموظفون بدون سجل يظهرون تلقائياً كغياب\n• يراعي العطل الرسمية وعطلات نهاية الأسبوع تلقائياً";
                txtC2Title.Text = "بطاقات الملخص";
                txtC2Body.Text = "• 👥 إجمالي الموظفين النشطين في القسم/الشركة\n• ✅ حاضر: من سجل حضوراً ❌ غائب: بدون سجل\n• ⚠️ متأخر: حضر بعد بداية الوردية\n• 📈 نسبة الحضور = (حاضر + متأخر) ÷ (الكل - إجازة - عطلة)\n• الصف الثاني: ساعات العمل، الإضافي، التأخير، الانصراف المبكر";
                txtC3Title.Text = "الاستخدام";
                txtC3Body.Text = "• اختر التاريخ المطلوب من منتقي التاريخ\n• اختر القسم أو 'الكل' لعرض جميع الأقسام\n• اضغط 'إنشاء التقرير' لتحديث البيانات\n• اضغط 'طباعة' لطباعة التقرير بالملخص\n• التقرير يُنشأ تلقائياً عند فتح الشاشة بتاريخ اليوم";
                txtC4Title.Text = "ملاحظات";
                txtC4Body.Text = "• الجدول للقراءة فقط - التعديل من شاشة الحضور اليومي\n• عمود 'الطريقة' يوضح كيف تم تسجيل الحضور\n• الأيام المستقبلية لا تعرض حالة غياب\n• التقرير مثالي للمراجعة اليومية من قبل المدير";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Daily Report Help";
                txtHelpSubtitle.Text = "How to use the daily attendance report";
                txtC1Title.Text = "What is the Daily Report?";
                txtC1Body.Text = "• Comprehensive summary of all employee attendance for a specific day\n• Shows all employees even those without attendance records\n• Employees without records automatically shown as absent\n• Automatically considers public holidays and weekends";
                txtC2Title.Text = "Summary Cards";
                txtC2Body.Text = "• 👥 Total active employees in dept/company\n• ✅ Present: checked in ❌ Absent: no record\n• ⚠️ Late: checked in after shift start\n• 📈 Rate = (present + late) ÷ (total - leave - holiday)\n• Row 2: work hours, overtime, late mins, early leave mins";
                txtC3Title.Text = "Usage";
                txtC3Body.Text = "• Select the desired date from date picker\n• Choose department or 'All' for all departments\n• Click 'Generate Report' to refresh data\n• Click 'Print' to print report with summary\n• Report auto-generates on page load with today's date";
                txtC4Title.Text = "Notes";
                txtC4Body.Text = "• Grid is read-only - edit from Daily Attendance page\n• 'Method' column shows how attendance was recorded\n• Future days don't show absent status\n• Ideal for daily manager review";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

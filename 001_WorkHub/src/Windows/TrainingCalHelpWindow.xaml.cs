/*
 * Shows a fixed help page for the training calendar. The language code passed to the constructor
 * chooses a layout direction and one of two sets of literal strings for the title, button and
 * three sections. An optional ApplyTheme call after construction replaces five named brushes with
 * dark ones. No calendar data is read here.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TrainingCalHelpWindow : Window
    {
        /// <summary>
        /// Only 0, which is also the default, gives the right-to-left Arabic texts; every other
        /// integer gives left-to-right English.
        /// </summary>
        public TrainingCalHelpWindow(int language = 0)
        {
            // The element fields assigned below are populated by this call, so it has to precede
            // them.
            InitializeComponent();
            if (language == 0)
            {
                // Set on the window itself so that every child inherits the mirrored direction.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - تقويم التدريب";
                txtSubtitle.Text = "Training Calendar";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                // The status names, counts such as 3 per day, and weekend days are only described
                // in this text; none of those rules is applied in this class.
                txtS1.Text =
                    "تقويم التدريب يعرض الدورات التدريبية على شبكة شهرية.\n\n" +
                    "كل يوم يعرض حتى 3 دورات كشرائح ملونة حسب الحالة.\n" +
                    "الدورات متعددة الأيام تظهر في كل يوم من فترتها.\n" +
                    "التمرير بين الأشهر بأزرار ◀ ▶ أو زر 'اليوم'.\n\n" +
                    "5 مؤشرات KPI تعرض إحصائيات الشهر المعروض.";

                lblS2.Text = "الألوان والرموز";
                txtS2.Text =
                    "4 ألوان حسب الحالة:\n" +
                    "🔵 أزرق = مخطط (Planned)\n" +
                    "🟡 أصفر = جاري (InProgress)\n" +
                    "🟢 أخضر = مكتمل (Completed)\n" +
                    "🔴 أحمر = ملغي (Cancelled)\n\n" +
                    "🟠 دائرة برتقالية = اليوم الحالي\n" +
                    "🟨 خلفية صفراء = الجمعة والسبت (عطلة)\n\n" +
                    "+N = عدد الدورات الإضافية غير المعروضة";

                lblS3.Text = "نصائح";
                txtS3.Text =
                    "💡 انقر على شريحة الدورة لفتحها للتعديل\n" +
                    "💡 التمرير بين الأشهر لا يحتاج إعادة تحميل\n" +
                    "💡 Tooltip يعرض: اسم الدورة، الفترة، عدد المسجلين\n" +
                    "💡 التصدير يحفظ دورات الشهر الحالي\n" +
                    "💡 أيام العطلة (الجمعة/السبت) بخلفية مميزة";
            }
            else
            {
                // Kept in step with the first branch: the same seven elements receive their
                // English counterparts.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Calendar";
                txtSubtitle.Text = "Training Calendar Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text =
                    "Training Calendar displays courses on a monthly grid.\n\n" +
                    "Each day shows up to 3 courses as colored pills by status.\n" +
                    "Multi-day courses appear on each day of their range.\n" +
                    "Navigate months with ◀ ▶ buttons or 'Today'.\n\n" +
                    "5 KPI indicators show current month statistics.";

                lblS2.Text = "Colors & Icons";
                txtS2.Text =
                    "4 colors by status:\n" +
                    "🔵 Blue = Planned\n" +
                    "🟡 Yellow = InProgress\n" +
                    "🟢 Green = Completed\n" +
                    "🔴 Red = Cancelled\n\n" +
                    "🟠 Orange circle = Today\n" +
                    "🟨 Yellow background = Friday & Saturday (weekend)\n\n" +
                    "+N = additional courses not displayed";

                lblS3.Text = "Tips";
                txtS3.Text =
                    "💡 Click a course pill to open for editing\n" +
                    "💡 Month navigation doesn't require reload\n" +
                    "💡 Tooltip shows: course name, period, enrolled count\n" +
                    "💡 Export saves current month courses\n" +
                    "💡 Weekend days (Fri/Sat) have distinct background";
            }
        }

        /// <summary>
        /// Passing false returns without changing anything, so brushes already in place stay as
        /// they are.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // New brushes are created on every call and written under fixed keys, replacing
                // whatever those keys held in the window's resources.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Either handler simply closes the window; neither sets a dialog result, so ShowDialog
        /// returns false for both.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

/*
 * Shows a help window for the employee turnover report, filling its title, OK button and three
 * labelled text sections in either Arabic or English when constructed. The constructor picks the
 * language from an integer and sets the layout direction to match; the text is set once there and
 * nothing in this class changes it later. ApplyTheme can then be called to swap the window's
 * colour brushes for a dark set, and the two button handlers only close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TurnoverHelpWindow : Window
    {
        /// <summary>
        /// A language of 0 selects Arabic, and every other value, including negative or
        /// out-of-range numbers, falls through to English; with no argument the default of 0 gives
        /// Arabic.
        /// </summary>
        public TurnoverHelpWindow(int language = 0)
        {
            // Must run first, because the named elements such as txtTitle, lblS1 and btnOK are
            // only created by InitializeComponent, so touching them before this call would hit
            // null references.
            InitializeComponent();

            if (language == 0) // Arabic
            {
                // Right-to-left mirrors the window's layout and text alignment so Arabic reads
                // correctly, and child elements inherit this direction.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - تقرير الدوران";
                txtSubtitle.Text = "Employee Turnover Report";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                // Each section body is a single string whose \n breaks make the TextBlock render
                // separate lines; the \n\n after the first sentence leaves a blank line between
                // the intro and the KPI list.
                txtS1.Text = "تقرير دوران الموظفين يحلل حركة التعيينات والإنهاءات سنوياً.\n\n" +
                            "6 مؤشرات KPI:\n" +
                            "• عدد الموظفين الحاليين\n" +
                            "• التعيينات والإنهاءات خلال السنة\n" +
                            "• صافي التغيير (+ أو -)\n" +
                            "• معدل الدوران = إنهاءات ÷ عدد الموظفين × 100\n" +
                            "• معدل الاحتفاظ = 100 - معدل الدوران";

                lblS2.Text = "الأقسام التحليلية";
                txtS2.Text = "📊 الاتجاه الشهري — أعمدة رأسية (أخضر=تعيينات، أحمر=إنهاءات): الأشهر في الأسفل والعدد على المحور الرأسي\n" +
                            "🚪 حسب نوع الإنهاء — استقالة، فصل، انتهاء عقد، إلخ\n" +
                            "🏢 دوران حسب القسم أو المشروع — اختر العرض من القائمة في أعلى البطاقة. يعرض القسم الإنهاءات، ويعرض المشروع أعمدة رأسية للتعيينات (أخضر) والإنهاءات (أحمر). يُنسب المعيَّن إلى أول مشروع بدأ فيه من تاريخ تعيينه، والمنتهية خدمته إلى آخر مشروع عمل فيه قبل الإنهاء\n" +
                            "⏳ متوسط مدة الخدمة — توزيع المغادرين حسب سنوات الخدمة\n" +
                            "📋 آخر 5 إنهاءات — أحدث حالات المغادرة";

                lblS3.Text = "نصائح مفيدة";
                txtS3.Text = "💡 اختر السنة والشهر من القائمتين في الشريط العلوي، فتتغير المؤشرات والتحليلات حسب الفترة المختارة\n" +
                            "💡 تشمل الإنهاءات سجلات شاشة «إنهاء الخدمات» والموظفين غير النشطين الذين يحمل ملفهم تاريخ إنهاء، مثل البيانات المستوردة، ولا يُحتسب «في إجازة» أو «موقوف»\n" +
                            "💡 المعدل الطبيعي للدوران 10-15% سنوياً\n" +
                            "💡 معدل دوران عالٍ قد يشير لمشاكل في بيئة العمل\n" +
                            "💡 قسم مدة الخدمة يكشف إذا كان المغادرون جدداً أم قدامى\n" +
                            "💡 التصدير يحفظ ملخص KPI على سطح المكتب";
            }
            else // English
            {
                // Set explicitly rather than left at the default, so the window's direction is
                // always tied to the chosen language.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Turnover Report";
                txtSubtitle.Text = "Employee Turnover Analysis Guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "The Turnover Report analyzes hiring and termination trends annually.\n\n" +
                            "6 KPI indicators:\n" +
                            "• Current headcount\n" +
                            "• Hires and terminations for the year\n" +
                            "• Net change (+ or -)\n" +
                            "• Turnover Rate = Terminations ÷ Headcount × 100\n" +
                            "• Retention Rate = 100 - Turnover Rate";

                lblS2.Text = "Analysis Sections";
                txtS2.Text = "📊 Monthly Trend — Vertical columns (green=hired, red=terminated): months along the bottom, count on the vertical axis\n" +
                            "🚪 By Termination Type — Resignation, dismissal, end of contract, etc.\n" +
                            "🏢 Turnover by Department or Project — Choose the view from the list at the top of the card. Department shows terminations; Project shows vertical columns for hires (green) and terminations (red). New hires count under the first project they started on from their hire date, and leavers under the last project they worked on before termination\n" +
                            "⏳ Avg Tenure — Departing employees by years of service\n" +
                            "📋 Recent 5 terminations — Latest departures";

                lblS3.Text = "Helpful Tips";
                txtS3.Text = "💡 Select the year and month from the lists in the top bar; KPIs and analysis follow the selected period\n" +
                            "💡 Terminations include the records of the Terminations screen and inactive employees whose file carries a termination date, such as imported data; On Leave and Suspended are not counted\n" +
                            "💡 Normal turnover rate is 10-15% annually\n" +
                            "💡 High turnover may indicate workplace issues\n" +
                            "💡 Tenure section reveals if leavers are new or veteran\n" +
                            "💡 Export saves KPI summary to desktop";
            }
        }

        /// <summary>
        /// Replaces five brush entries in the window's own resource dictionary; elements that look
        /// these keys up as DynamicResource repaint at once, while StaticResource references keep
        /// the brush they already resolved. Passing false writes nothing, so the window keeps
        /// whatever brushes it already has.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // ColorConverter parses the hex string into a Color, and the cast is needed
                // because ConvertFromString returns object; a new brush is created on every call.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Close and OK have the same effect, closing the window without setting DialogResult, so
        /// ShowDialog would return false for either.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => this.Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => this.Close();
    }
}

/*
 * Shows a help window for the warnings screens, writing its title, OK button and three text
 * sections in Arabic or English at construction. The language integer chooses both the strings and
 * the layout direction. isAddMode only switches the title between the general warnings wording and
 * the add/edit wording, while the subtitle and all section text stay the same. After construction
 * ApplyTheme may swap in dark brushes, and both buttons just close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class WarningHelpWindow : Window
    {
        /// <summary>
        /// A language of 0 gives Arabic and any other value gives English; isAddMode defaults to
        /// false, so callers that omit it get the general warnings title.
        /// </summary>
        public WarningHelpWindow(int language = 0, bool isAddMode = false)
        {
            // The named controls exist only after this call, so every assignment below depends on
            // it running first.
            InitializeComponent();

            if (language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                // This is one of the two places isAddMode is read, one per language: true picks
                // the add/edit title and false the general one.
                txtTitle.Text = isAddMode ? "مساعدة - إضافة/تعديل إنذار" : "مساعدة - الإنذارات";
                txtSubtitle.Text = "دليل استخدام شاشات الإنذارات";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                // Overview, types-and-levels and tips go to lblS1/txtS1, lblS2/txtS2 and
                // lblS3/txtS3 in that order. Each body is one string with \n line breaks, and \n\n
                // leaves a blank line between groups.
                txtS1.Text = "نظام الإنذارات يتيح تسجيل وتتبع المخالفات والإنذارات الإدارية.\n\n" +
                            "4 أنواع: إنذار شفهي، كتابي، نهائي، إيقاف عن العمل.\n" +
                            "4 مستويات خطورة: منخفض (1)، متوسط (2)، عالي (3)، حرج (4).\n\n" +
                            "يشمل: الموضوع، وصف المخالفة، إرفاق مستند، وتتبع الاطلاع.";

                lblS2.Text = "الأنواع والمستويات";
                txtS2.Text = "أنواع الإنذار:\n" +
                            "🟡 شفهي — تنبيه أولي غير رسمي\n" +
                            "🔵 كتابي — إنذار رسمي موثق\n" +
                            "🔴 نهائي — آخر فرصة قبل الإجراء\n" +
                            "⚪ إيقاف — إيقاف مؤقت عن العمل\n\n" +
                            "مستويات الخطورة:\n" +
                            "🟢 1 — منخفض  |  🟡 2 — متوسط\n" +
                            "🔴 3 — عالي  |  ⛔ 4 — حرج\n\n" +
                            "تتبع الاطلاع: ✅ اطلع / ❌ لم يطلع مع تاريخ الاطلاع.";

                lblS3.Text = "نصائح مفيدة";
                // Each tip is one line starting with the same marker. The Arabic and English lists
                // carry the same ten tips in the same order, so a change to one list needs the
                // matching change in the other.
                txtS3.Text = "💡 كود الإنذار يُنشأ تلقائياً (WRN-XXXXX)\n" +
                            "💡 يمكن إرفاق نسخة من الإنذار الرسمي\n" +
                            "💡 عند تحديد \"تم الاطلاع\" يُفعّل حقل تاريخ الاطلاع\n" +
                            "💡 البطاقات تُفلتر حسب النوع بالنقر\n" +
                            "💡 المستوى يظهر بلون مميز في القائمة\n" +
                            "💡 النقر المزدوج يفتح الإنذار للتعديل\n" +
                            "💡 ابحث باسم الموظف أو رقمه واختر الفترة (هذا الشهر، هذه السنة، فترة محددة)\n" +
                            "💡 لنوع «إيقاف عن العمل» حدّد مدة الإيقاف، ويمكن خصم أيامها من الراتب\n" +
                            "💡 «مبلغ الخصم» يُخصم من الراتب ويظهر في شاشة الجزاءات\n" +
                            "💡 بعد دخول الخصم مسير الرواتب لا يمكن تعديله أو حذف الإنذار إلا بعكس المعالجة";
            }
            else // English
            {
                // Direction is set explicitly here too, so it is tied to the chosen language
                // rather than left to the default.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = isAddMode ? "Help - Add/Edit Warning" : "Help - Warnings";
                txtSubtitle.Text = "Warnings Module Guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "The warnings module tracks disciplinary actions and violations.\n\n" +
                            "4 types: Verbal, Written, Final, Suspension.\n" +
                            "4 severity levels: Low (1), Medium (2), High (3), Critical (4).\n\n" +
                            "Includes: subject, violation description, document attachment, and acknowledgment tracking.";

                lblS2.Text = "Types & Levels";
                txtS2.Text = "Warning types:\n" +
                            "🟡 Verbal — Informal first notice\n" +
                            "🔵 Written — Official documented warning\n" +
                            "🔴 Final — Last chance before action\n" +
                            "⚪ Suspension — Temporary work suspension\n\n" +
                            "Severity levels:\n" +
                            "🟢 1 — Low  |  🟡 2 — Medium\n" +
                            "🔴 3 — High  |  ⛔ 4 — Critical\n\n" +
                            "Acknowledgment: ✅ Acknowledged / ❌ Not, with date tracking.";

                lblS3.Text = "Helpful Tips";
                txtS3.Text = "💡 Warning code auto-generated (WRN-XXXXX)\n" +
                            "💡 Attach official warning documents\n" +
                            "💡 Checking 'Acknowledged' enables the date field\n" +
                            "💡 Stat cards filter by type on click\n" +
                            "💡 Severity levels show color-coded in grid\n" +
                            "💡 Double-click to edit\n" +
                            "💡 Search by employee name or number and pick a period (this month, this year, custom range)\n" +
                            "💡 For Suspension, set the suspension dates; the days can be deducted from salary\n" +
                            "💡 The Deduction Amount is deducted from salary and appears in the Penalties screen\n" +
                            "💡 Once the deduction is in a payroll run, it cannot be changed and the warning cannot be deleted unless the processing is reversed";
            }
        }

        /// <summary>
        /// Only the dark case writes anything: five keys in the window's Resources get new
        /// SolidColorBrush values, which elements using DynamicResource pick up immediately. With
        /// false nothing is written, so the existing brushes remain.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each hex string is parsed by ColorConverter into a Color, which must be cast
                // from object, and is wrapped in a fresh brush on every call.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Close and OK both just close the window; neither sets DialogResult, so a caller using
        /// ShowDialog gets false from either.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => this.Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => this.Close();
    }
}

/*
 * Shows a help dialog for the training attendance screen. The constructor picks its text once,
 * from a language code. After construction, ApplyTheme can switch its colours to a dark palette.
 * Callers should construct the window with the language they want, optionally call ApplyTheme, and
 * then show it. Both footer buttons simply close it, and the window keeps no state beyond its
 * controls and resources.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AttendanceHelpWindow
    {
        /// <summary>
        /// A language of 0 (the default) selects Arabic text with right-to-left layout. Every other
        /// value, including negatives, takes the English branch.
        /// </summary>
        public AttendanceHelpWindow(int language = 0)
        {
            // Must run before any text is assigned, because it creates the named elements such as
            // txtTitle and lblS1. Without it those fields are still null and the assignments throw
            // NullReferenceException.
            InitializeComponent();
            if (language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - حضور التدريب";
                // The subtitle stays in English in both branches. The OK caption is set through a
                // ContentControl cast, which throws InvalidCastException at runtime if btnOK's
                // type does not derive from ContentControl.
                txtSubtitle.Text = "Training Attendance";
                ((System.Windows.Controls.ContentControl)btnOK).Content = "✓ موافق";

                lblS1.Text = "كيفية الاستخدام";
                txtS1.Text = "1️⃣ اختر الدورة من القائمة المنسدلة\n" +
                    "   — تعرض الدورات: مخطط، جاري، مكتمل\n\n" +
                    "2️⃣ اختر تاريخ الجلسة\n" +
                    "   — الافتراضي: اليوم\n\n" +
                    "3️⃣ يتم تحميل الموظفين المسجلين تلقائياً\n" +
                    "   — إذا وُجد حضور مسجل مسبقاً يتم تحميله\n\n" +
                    "4️⃣ عدّل الحالة ووقت الدخول/الخروج\n\n" +
                    "5️⃣ اضغط 💾 حفظ لتسجيل الحضور";

                lblS2.Text = "حالات الحضور";
                // The statuses and formula are display text only. By the stated formula, 6 Present
                // and 2 Late out of 10 would read 80%, with Absent and Excused both lowering the
                // rate.
                txtS2.Text = "4 حالات متاحة:\n" +
                    "✅ Present — حاضر: حضر الجلسة\n" +
                    "❌ Absent — غائب: لم يحضر\n" +
                    "⏰ Late — متأخر: حضر متأخراً\n" +
                    "📝 Excused — معذور: غياب بعذر\n\n" +
                    "نسبة الحضور = (حاضر + متأخر) ÷ الإجمالي × 100%\n" +
                    "يتم تحديث attendance_pct في training_enrollments تلقائياً";

                lblS3.Text = "نصائح";
                txtS3.Text = "💡 زر 'الكل حاضر' يضع الحالة Present للجميع\n" +
                    "💡 وقت الدخول/الخروج بصيغة HH:mm (مثال: 09:00)\n" +
                    "💡 الحفظ يعمل INSERT للجديد وUPDATE للموجود\n" +
                    "💡 تغيير التاريخ يحمل حضور ذلك اليوم\n" +
                    "💡 التصدير يحفظ تقرير الجلسة على سطح المكتب\n" +
                    "💡 يمكن تسجيل حضور نفس الدورة لأيام مختلفة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Attendance";
                txtSubtitle.Text = "Training Attendance Guide";
                ((System.Windows.Controls.ContentControl)btnOK).Content = "✓ OK";

                lblS1.Text = "How to Use";
                txtS1.Text = "1️⃣ Select course from dropdown\n" +
                    "   — Shows Planned, InProgress, Completed courses\n\n" +
                    "2️⃣ Select session date\n" +
                    "   — Default: Today\n\n" +
                    "3️⃣ Enrolled employees load automatically\n" +
                    "   — Existing attendance records are loaded\n\n" +
                    "4️⃣ Edit status and check-in/out times\n\n" +
                    "5️⃣ Click 💾 Save to record attendance";

                lblS2.Text = "Attendance Statuses";
                txtS2.Text = "4 statuses available:\n" +
                    "✅ Present — Attended the session\n" +
                    "❌ Absent — Did not attend\n" +
                    "⏰ Late — Arrived late\n" +
                    "📝 Excused — Excused absence\n\n" +
                    "Attendance Rate = (Present + Late) ÷ Total × 100%\n" +
                    "Updates attendance_pct in training_enrollments automatically";

                lblS3.Text = "Tips";
                txtS3.Text = "💡 'All Present' sets Present status for everyone\n" +
                    "💡 Check-in/out time in HH:mm format (e.g., 09:00)\n" +
                    "💡 Save does INSERT for new, UPDATE for existing\n" +
                    "💡 Changing date loads that day's attendance\n" +
                    "💡 Export saves session report to desktop\n" +
                    "💡 Can record attendance for same course on different days";
            }
        }

        /// <summary>
        /// Only the true case does anything: it stores five new brushes under fixed keys in this
        /// window's own resource dictionary, which WPF searches before application resources.
        /// Passing false leaves the existing brushes in place.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // ColorConverter.ConvertFromString returns object, hence the cast to Color. A
                // six-digit hex string yields an opaque colour, and a malformed string would throw
                // here.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both buttons end the dialog the same way, and the handlers ignore their arguments.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

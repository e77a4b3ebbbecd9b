/*
 * Shows a fixed, read-only help page for the penalties screens, with no data loaded and nothing
 * returned to the caller. The constructor picks Arabic right-to-left or English left-to-right text
 * for every label and section. isAddMode changes only the title, switching between the list screen
 * and the add/edit form. Colours come from the window's resources, which ApplyTheme can swap for
 * dark ones after construction, and both buttons just close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class PenaltyHelpWindow : Window
    {
        /// <summary>
        /// Both parameters have defaults, so a bare call gives the Arabic list-screen help; any
        /// language other than 0 falls into the English branch.
        /// </summary>
        public PenaltyHelpWindow(int language = 0, bool isAddMode = false)
        {
            InitializeComponent();

            if (language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                // isAddMode only chooses between these two titles; the three sections read the
                // same in both modes.
                txtTitle.Text = isAddMode ? "مساعدة - إضافة/تعديل جزاء" : "مساعدة - الجزاءات";
                txtSubtitle.Text = "دليل استخدام شاشات الجزاءات";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                // The sections pair up, with lblS1 to lblS3 holding headings and txtS1 to txtS3
                // their bodies, and the English branch sets the same six controls, so every
                // control gets text whichever language is chosen.
                txtS1.Text = "نظام الجزاءات يتيح تسجيل العقوبات الإدارية وربطها بالإنذارات والرواتب.\n\n" +
                    "5 أنواع جزاء: خصم من الراتب، إيقاف عن العمل، تخفيض درجة، فصل، أخرى.\n\n" +
                    "يمكن ربط كل جزاء بإنذار سابق من جدول الإنذارات.\n" +
                    "عند اختيار موظف تُحدّث قائمة الإنذارات المرتبطة تلقائياً.";

                lblS2.Text = "أنواع الخصم";
                txtS2.Text = "3 طرق للخصم:\n\n" +
                    "💵 مبلغ ثابت — خصم مبلغ محدد من الراتب\n" +
                    "📊 نسبة من الراتب — خصم نسبة مئوية\n" +
                    "📅 أيام خصم — خصم بعدد الأيام\n\n" +
                    "ربط بالراتب:\n" +
                    "✅ مطبق — تم خصمه من الراتب فعلياً\n" +
                    "⏳ غير مطبق — بانتظار التطبيق\n\n" +
                    "يمكن تحديد شهر الراتب المستهدف.";

                lblS3.Text = "نصائح مفيدة";
                // The tip strings are plain text; this window checks none of what they describe,
                // so they must be edited by hand if those screens change.
                txtS3.Text = "💡 كود الجزاء يُنشأ تلقائياً (PEN-XXXXX)\n" +
                    "💡 عند اختيار \"أيام خصم\" يُفعّل حقل الأيام ويُعطّل المبلغ\n" +
                    "💡 الإنذارات المرتبطة تتحدث حسب الموظف المختار\n" +
                    "💡 البطاقة الحمراء تعرض إجمالي الخصومات\n" +
                    "💡 ابحث باسم الموظف أو رقمه أو كود الجزاء أو السبب أو الملاحظات أو المشروع\n" +
                    "💡 فلتر «المشروع» يعرض جزاءات موظفي المشروع المسكنين عليه حاليًا، ويمكن التصفية بالنوع، وفلتر «الفترة» يعمل على تاريخ الجزاء يوميًا أو شهريًا أو سنويًا أو بفترة محددة، وتتبعها البطاقات والطباعة\n" +
                    "💡 اضغط بطاقة «مطبق على الراتب» أو «غير مطبق على الراتب» لعرض ذلك فقط\n" +
                    "💡 النقر المزدوج يفتح الجزاء للتعديل";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = isAddMode ? "Help - Add/Edit Penalty" : "Help - Penalties";
                txtSubtitle.Text = "Penalties Module Guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "The penalties module records disciplinary actions linked to warnings and payroll.\n\n" +
                    "5 penalty types: Salary Deduction, Suspension, Demotion, Termination, Other.\n\n" +
                    "Each penalty can link to a prior warning from the warnings table.\n" +
                    "Warning list updates when employee is selected.";

                lblS2.Text = "Deduction Types";
                txtS2.Text = "3 deduction methods:\n\n" +
                    "💵 Fixed Amount — Specific deduction from salary\n" +
                    "📊 Percentage — Percentage-based deduction\n" +
                    "📅 Days Deduction — Deduction by day count\n\n" +
                    "Payroll link:\n" +
                    "✅ Applied — Deducted from payroll\n" +
                    "⏳ Not Applied — Pending application\n\n" +
                    "Specify target payroll month.";

                lblS3.Text = "Helpful Tips";
                // The tips are kept in the same order as the Arabic ones, so both languages list
                // the same eight points.
                txtS3.Text = "💡 Penalty code auto-generated (PEN-XXXXX)\n" +
                    "💡 Selecting 'Days' enables days field, disables amount\n" +
                    "💡 Related warnings filter by selected employee\n" +
                    "💡 Red stat card shows total deductions\n" +
                    "💡 Search by employee name or number, penalty code, reason, notes or project\n" +
                    "💡 The Project filter shows penalties of employees currently assigned to that project; you can also filter by type, and the Period filter works on the penalty date by day, month, year or a custom range. Cards and printing follow these filters\n" +
                    "💡 Click the 'Applied to Payroll' or 'Not Applied to Payroll' card to show only those\n" +
                    "💡 Double-click to edit";
            }
        }

        /// <summary>
        /// The constructor never calls this, so the dark colours appear only if it is called with
        /// true after construction. With false, no resource is replaced and the window keeps
        /// whatever brushes it already has, unlike ManualReturnWindow, which sets a light palette
        /// too.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Neither handler sets DialogResult; the window reports no outcome, so closing with either
        /// button behaves the same.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

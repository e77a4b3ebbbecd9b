/*
 * Shows the help window for the awards screens, in Arabic or English. The constructor does all the
 * text work itself, with no fields: it picks a branch by language and writes the title, subtitle,
 * OK button and three label/body pairs. The caller can then call ApplyTheme to swap the window's
 * brush resources for dark mode. Both buttons close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AwardHelpWindow : Window
    {
        /// <summary>
        /// Neither argument is stored, so the language and mode fixed here cannot change after
        /// construction. Both default, so a call with no arguments gives the Arabic general awards
        /// help.
        /// </summary>
        public AwardHelpWindow(int language = 0, bool isAddMode = false)
        {
            // Must come first, since the named text elements it creates are written straight
            // after.
            InitializeComponent();
            // 0 selects Arabic; any other value takes the English branch.
            if (language == 0)
            {
                // Mirrors the layout for Arabic. Children inherit this unless they set their own
                // FlowDirection.
                FlowDirection = FlowDirection.RightToLeft;
                // isAddMode changes only the title. All three sections show the same text whether
                // the window is opened from the add/edit dialog or the list screen.
                txtTitle.Text = isAddMode ? "مساعدة - إضافة/تعديل مكافأة" : "مساعدة - المكافآت";
                txtSubtitle.Text = "دليل استخدام شاشات المكافآت";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                // A long body is built from concatenated literals. "\n\n" between them leaves a
                // blank line between paragraphs inside one TextBlock.
                txtS1.Text = "نظام المكافآت والجوائز يتيح تسجيل وتتبع جميع أنواع التكريم والمكافآت.\n\n" +
                    "يشمل 7 أنواع: مكافأة مالية، شهادة تقدير، ترقية تقديرية، هدية عينية، إجازة مكافأة، تكريم، أخرى.\n\n" +
                    "كل مكافأة تشمل: الاسم، النوع، المبلغ (اختياري)، السبب، والمستند المرفق.";

                lblS2.Text = "أنواع المكافآت";
                txtS2.Text = "💰 مكافأة مالية — مبلغ نقدي يُصرف للموظف\n" +
                    "📜 شهادة تقدير — تقدير رسمي مكتوب\n" +
                    "📈 ترقية تقديرية — ترقية كتكريم\n" +
                    "🎁 هدية عينية — هدية مادية\n" +
                    "🏖️ إجازة مكافأة — أيام إجازة إضافية\n" +
                    "🏆 تكريم — تكريم عام أو حفل\n" +
                    "📎 أخرى — أي نوع آخر\n\n" +
                    "البطاقة الزرقاء تعرض إجمالي المبالغ المسجلة.\n\n" +
                    "💵 الأثر على الرواتب: أي مبلغ مسجل هنا، أيًّا كان نوع المكافأة، يُضاف تلقائيًا إلى مستحقات الموظف عند «تشغيل المسير» للفترة التي يقع فيها تاريخ المكافأة، ويظهر في عمود «المكافآت». وإن كانت المكافأة لا تُصرف عبر الراتب فاترك المبلغ فارغًا.\n\n" +
                    "🔔 الإشعارات: حفظ المكافأة لا يرسل إشعارًا للموظف. ولإبلاغه استخدم شاشة «إرسال إشعار».";

                lblS3.Text = "نصائح مفيدة";
                txtS3.Text = "💡 كود المكافأة يُنشأ تلقائياً (AWD-XXXXX)\n" +
                    "💡 المبلغ اختياري، وإدخاله يعني صرفه في مسير الرواتب\n" +
                    "💡 إن سجّلت المكافأة بعد «تشغيل المسير» فأعد تشغيله قبل «قفل» الفترة، فالفترة المقفلة لا تتأثر\n" +
                    "💡 لا تسجل المبلغ نفسه في شاشة «المكافآت» بقسم الرواتب أيضًا حتى لا يُصرف مرتين\n" +
                    "💡 يمكن إرفاق قرار أو شهادة التكريم\n" +
                    "💡 ابحث باسم الموظف أو رقمه أو كود المكافأة أو اسمها أو المشروع\n" +
                    "💡 فلتر «المشروع» يعرض مكافآت موظفي المشروع المسكنين عليه حاليًا، وفلتر «الفترة» يعمل على تاريخ المكافأة شهريًا أو سنويًا أو بفترة محددة، وتتبعهما البطاقات والطباعة\n" +
                    "💡 النقر المزدوج يفتح المكافأة للتعديل\n" +
                    "💡 كل نوع يظهر بلون مميز في القائمة";
            }
            else
            {
                // Writes the same elements as the Arabic branch. Any new element has to be set in
                // both branches, or one language keeps its markup text.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = isAddMode ? "Help - Add/Edit Award" : "Help - Awards";
                txtSubtitle.Text = "Awards Module Guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "The awards module tracks all types of employee recognition and rewards.\n\n" +
                    "7 types: Cash Bonus, Certificate, Recognition Promotion, Gift, Bonus Leave, Recognition, Other.\n\n" +
                    "Each award includes: name, type, amount (optional), reason, and attached document.";

                lblS2.Text = "Award Types";
                txtS2.Text = "💰 Cash Bonus — Monetary reward\n" +
                    "📜 Certificate — Formal recognition\n" +
                    "📈 Recognition Promotion — Promotion as recognition\n" +
                    "🎁 Gift — Physical gift\n" +
                    "🏖️ Bonus Leave — Extra vacation days\n" +
                    "🏆 Recognition — Public recognition\n" +
                    "📎 Other — Any other type\n\n" +
                    "Blue stat card shows the total of recorded amounts.\n\n" +
                    "💵 Payroll effect: any amount recorded here, whatever the award type, is added automatically to the employee's earnings on «Run Payroll» for the period containing the award date, and appears in the «Bonus» column. If the award is not paid through salary, leave the amount empty.\n\n" +
                    "🔔 Notifications: saving an award does not notify the employee. To inform them, use the «Send Notification» screen.";

                lblS3.Text = "Helpful Tips";
                txtS3.Text = "💡 Award code auto-generated (AWD-XXXXX)\n" +
                    "💡 Amount is optional; entering one means it is paid through payroll\n" +
                    "💡 If you record an award after «Run Payroll», run it again before «Lock»; a locked period is not affected\n" +
                    "💡 Do not also record the same amount in the Payroll «Bonuses» screen, or it will be paid twice\n" +
                    "💡 Attach certificates or decision documents\n" +
                    "💡 Search by employee name or number, award code or name, or project\n" +
                    "💡 The «Project» filter shows awards of employees currently assigned to that project; the «Period» filter works on the award date (monthly, yearly or a custom range). The cards and printing follow both\n" +
                    "💡 Double-click to edit\n" +
                    "💡 Each type shows with distinct color badge";
            }
        }

        /// <summary>
        /// Only the dark branch writes resources. A call with false leaves the five entries exactly
        /// as they are, including dark values set by an earlier call with true.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // The "!" only silences the nullable warning on ConvertFromString's object result.
                // The cast then unboxes it to Color for the new brush.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B")!);
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155")!);
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A")!);
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9")!);
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1")!);
            }
        }

        /// <summary>
        /// Both handlers close the window without setting a DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

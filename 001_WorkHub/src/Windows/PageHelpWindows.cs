using System.Collections.Generic;
using System.Linq;

namespace Work_Hub.Windows
{
    /// <summary>نوافذ شرح الشاشات التى تفتحها صفحات الإجازات والحضور (عنوان + أقسام) على شكل GenericHelpWindow.</summary>
    public abstract class PageHelpWindow : GenericHelpWindow
    {
        protected PageHelpWindow(int language, string icon, string color, string titleAr, string titleEn,
                                 params (string Icon, string TitleAr, string TitleEn, string BodyAr, string BodyEn)[] sections)
            : base(language, language == 0 ? titleAr : titleEn, "", icon, color,
                   sections.Select(s => new HelpSection { Icon = s.Icon, Title = language == 0 ? s.TitleAr : s.TitleEn, Content = language == 0 ? s.BodyAr : s.BodyEn }))
        { }
    }

    public class AdjustBalHelpWindow : PageHelpWindow
    {
        public AdjustBalHelpWindow(int language = 0) : base(language, "⚖️", "#0EA5E9", "مساعدة تعديل الأرصدة", "Adjust Balance Help",
            ("📝", "التعديل", "The adjustment",
             "• اختر الموظف ونوع الإجازة والسنة\n• نوع العملية: إضافة أيام إلى الرصيد أو خصم أيام منه\n• أدخل عدد الأيام وتاريخ التعديل والسبب (مطلوب للمراجعة)",
             "• Choose the employee, leave type and year\n• Action: add days to the balance or deduct days from it\n• Enter the days, the adjustment date and the reason (needed for audit)"),
            ("📊", "الرصيد الحالى", "Current balance",
             "• يظهر رصيد الموظف قبل الحفظ لتتأكد من أثر التعديل\n• التعديل يُضاف إلى رصيد السنة المختارة فقط",
             "• The employee's balance shows before saving so you can check the effect\n• The adjustment applies to the selected year's balance only"),
            ("🔎", "السجل والطباعة", "History and print",
             "• البطاقات أعلى الشاشة: عدد التعديلات والأيام المضافة والمخصومة\n• ابحث فى السجل، واحذف تعديلاً خاطئاً، واطبع القائمة",
             "• The cards at the top: number of adjustments and days added and deducted\n• Search the history, delete a wrong adjustment, and print the list")) { }
    }

    public class AccrualRulesHelpWindow : PageHelpWindow
    {
        public AccrualRulesHelpWindow(int language = 0) : base(language, "⚙️", "#8B5CF6", "مساعدة قواعد الاستحقاق", "Accrual Rules Help",
            ("📊", "شرائح الخدمة", "Service tiers",
             "• كل قاعدة تخص نوع إجازة وشريحة من سنوات الخدمة (من سنة — إلى سنة)\n• أيام الاستحقاق: رصيد السنة لمن تقع خدمته فى الشريحة",
             "• Each rule covers one leave type and a band of service years (from — to)\n• Accrual days: the yearly balance for staff whose service falls in the band"),
            ("🧮", "طريقة الحساب", "Calculation",
             "• طريقة الحساب وتكرار الاستحقاق وتاريخ بدايته يحددون متى يُضاف الرصيد\n• الحساب النسبى يوزّع الرصيد حسب فترة الخدمة فى السنة، والتقريب لأعلى يجبر الكسور\n• الحد الأقصى المتراكم يمنع تجاوز الرصيد له",
             "• Method, frequency and accrual start decide when the balance is added\n• Prorate spreads the balance over the service within the year; round up lifts fractions\n• The maximum accumulation caps the balance"),
            ("🎓", "الدرجة الوظيفية والسياسة", "Grade and policy",
             "• عند اختيار درجة وظيفية تخص القاعدة موظفى هذه الدرجة وتتقدم على القواعد العامة\n• القاعدة غير النشطة لا تُطبق",
             "• A rule with a job grade applies to that grade's staff and takes precedence over general rules\n• An inactive rule is not applied")) { }
    }

    public class LeaveEncHelpWindow : PageHelpWindow
    {
        public LeaveEncHelpWindow(int language = 0) : base(language, "💵", "#10B981", "مساعدة استثمار الإجازات", "Leave Encashment Help",
            ("📋", "الطلبات", "Requests",
             "• كل طلب يحوّل أياماً من رصيد الإجازة إلى مبلغ نقدى للموظف\n• المبلغ = عدد الأيام × الأجر اليومى",
             "• Each request turns days of leave balance into cash for the employee\n• Amount = days × daily rate"),
            ("🔄", "الحالات", "Statuses",
             "• مسودة ← محسوب ← معتمد ← مدفوع، أو مرفوض\n• اضغط على بطاقة أو زر حالة لعرض طلباتها فقط",
             "• Draft → Calculated → Approved → Paid, or Rejected\n• Click a card or a status button to show only its requests"),
            ("🖨", "الطباعة", "Print",
             "• تُطبع القائمة المعروضة بعد التصفية والبحث",
             "• Prints the list as filtered and searched")) { }
    }

    public class WorkSchedulesHelpWindow : PageHelpWindow
    {
        public WorkSchedulesHelpWindow(int language = 0) : base(language, "📅", "#3B82F6", "مساعدة جداول العمل", "Work Schedules Help",
            ("🗓", "الجدول الأسبوعى", "Weekly schedule",
             "• كل جدول له كود واسم عربى وإنجليزى ونوع\n• لكل يوم من السبت إلى الجمعة اختر: إجازة 🔴 أو وردية من القائمة",
             "• Each schedule has a code, Arabic and English names and a type\n• For each day from Saturday to Friday choose: 🔴 Off or a shift from the list"),
            ("⏰", "الورديات", "Shifts",
             "• الورديات تُعرّف فى شاشة الورديات، وتحدد أوقات الحضور والانصراف لكل يوم\n• يُربط الجدول بالموظفين من جداول الموظفين",
             "• Shifts are defined in the Shifts screen and set the in/out times for each day\n• The schedule is linked to employees from Employee Schedules"),
            ("🖨", "الإدارة", "Managing",
             "• «جديد» يضيف جدولاً، «حذف» يحذف المحدد، «طباعة» يطبع القائمة",
             "• «New» adds a schedule, «Delete» removes the selected one, «Print» prints the list")) { }
    }
}

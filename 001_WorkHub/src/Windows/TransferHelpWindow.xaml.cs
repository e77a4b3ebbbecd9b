/*
 * Displays help for the transfer screens. The text language and, through isAddMode, the title
 * wording are chosen once at construction. After the markup controls are loaded, one of two fixed
 * string sets fills the direction, title, subtitle, OK caption and three sections. Nothing here
 * reads data, so the statuses, codes and filters described are plain text. ApplyTheme can then
 * switch the window's brush resources to dark colours, and either button closes it.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TransferHelpWindow : Window
    {
        /// <summary>
        /// Both parameters are optional, so a caller passing nothing gets the Arabic list-screen
        /// help. For example (1, true) gives the English title "Help - Add/Edit Transfer", and (1,
        /// false) gives "Help - Transfers".
        /// </summary>
        public TransferHelpWindow(int language = 0, bool isAddMode = false)
        {
            // Must precede the assignments below, since the named fields it connects, such as
            // lblS1 and txtS3, are null before it runs.
            InitializeComponent();
            if (language == 0)
            {
                // Setting FlowDirection on the window propagates to its children, so the entire
                // help layout reads right to left.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = isAddMode ? "مساعدة - إضافة/تعديل نقل" : "مساعدة - التنقلات";
                txtSubtitle.Text = "دليل استخدام شاشات التنقلات";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                // The \n sequences split the text into paragraphs inside the text block; wording
                // changes here need matching changes in the English branch below to keep both
                // languages in step.
                txtS1.Text = "التنقلات هي سجل تغيير مكان عمل الموظف: من قسم إلى قسم، ومن مشروع إلى مشروع، مع تغيير المدير المباشر عند الحاجة.\n\nأنواع النقل: داخلي (بين أقسام)، خارجي (بين فروع)، انتداب مؤقت. ويظهر نوع «تعيين أولي» تلقائياً عند إضافة موظف جديد، وهو يسجل قسمه الأول ولا يُعد نقلاً.\n\nأثر النقل: عند اعتماد النقل وحلول تاريخ تنفيذه يتغير القسم والمدير في ملف الموظف.\nأما المشروع فيُسجَّل هنا للتوثيق فقط، ولنقل الموظف فعلياً بين المشاريع استخدم زر «نقل» في شاشة «تعيين العمالة».\n\nعند اختيار موظف يُعبأ قسمه ومديره ومشروعه الحالي تلقائياً.";
                lblS2.Text = "مسار الحالة";
                txtS2.Text = "حالات النقل:\n\n🟡 قيد الانتظار — طلب مقدم ولم يُعتمد بعد\n🟢 معتمد — تمت الموافقة على النقل\n🔴 مرفوض — تم رفض طلب النقل\n🔵 مكتمل — تم تنفيذ النقل فعلياً\n⚪ ملغي — تم إلغاء الطلب\n\nالبطاقات الإحصائية تعرض عدد كل حالة وتُفلتر بالنقر.";
                lblS3.Text = "نصائح مفيدة";
                txtS3.Text = "💡 كود النقل يُنشأ تلقائياً (TRF-XXXXX)\n💡 بيانات الموظف الحالية تُعبأ تلقائياً\n💡 تاريخ التنفيذ يحدد متى يبدأ النقل فعلياً\n💡 يمكنك البحث باسم الموظف أو رقمه أو كود النقل أو القسم أو المشروع\n💡 فلتر «الفترة» يعرض النقل حسب اليوم أو الشهر أو السنة أو فترة محددة، ويطبَّق على البطاقات والطباعة\n💡 عرض «سجل النقل بين المشاريع» يجمع النقل المنفَّذ من شاشة «تعيين العمالة» مع سجلات هذه الشاشة التي غيّرت المشروع، وحركات «تعيين العمالة» للعرض فقط\n💡 فلتر المشروع يعرض النقل من ذلك المشروع أو إليه\n💡 النقر المزدوج يفتح النقل للتعديل\n💡 الحذف نهائي — تأكد قبل الحذف";
            }
            else
            {
                // Any language other than 0 ends up here, so an unexpected value still yields a
                // readable English window.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = isAddMode ? "Help - Add/Edit Transfer" : "Help - Transfers";
                txtSubtitle.Text = "Transfers Module Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Transfers record a change in where an employee works: from one department to another and from one project to another, with a change of manager when needed.\n\nTransfer types: Internal (between departments), External (between branches), Temporary Assignment. The «Initial» type is created automatically when a new employee is added; it records the first department and is not a real transfer.\n\nEffect: once a transfer is approved and its effective date arrives, the department and manager change on the employee file.\nThe project is recorded here for reference only; to actually move an employee between projects, use the «Transfer» button in the «Manpower Assignment» screen.\n\nThe employee's current department, manager and project auto-fill on selection.";
                lblS2.Text = "Status Workflow";
                txtS2.Text = "Transfer statuses:\n\n🟡 Pending — Submitted, not yet approved\n🟢 Approved — Transfer approved\n🔴 Rejected — Transfer denied\n🔵 Completed — Transfer executed\n⚪ Cancelled — Request cancelled\n\nStat cards show counts per status and filter on click.";
                lblS3.Text = "Helpful Tips";
                txtS3.Text = "💡 Transfer code auto-generated (TRF-XXXXX)\n💡 Current employee data auto-fills\n💡 Effective date sets when transfer starts\n💡 Search by employee name or number, transfer code, department or project\n💡 The «Period» filter shows transfers by day, month, year or a custom range, and applies to the cards and printing\n💡 The «Project transfer history» view combines transfers made from the «Manpower Assignment» screen with the records here that changed the project; «Manpower Assignment» moves are view-only\n💡 The project filter shows transfers from or to that project\n💡 Double-click to edit\n💡 Deletion is permanent";
            }
        }

        /// <summary>
        /// Replaces five brushes in this window's Resources with colours parsed from hex strings;
        /// ColorConverter throws on a malformed string. Calling it with false leaves every brush
        /// untouched, so it cannot switch a dark window back.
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
        /// Close and OK share one behaviour: both close the window without assigning DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

/*
 * Displays a static, bilingual help page for the leave approval workflow screen, covering level
 * ordering, approver types, auto-approval and escalation. Construction loads the XAML, then picks
 * either Arabic right-to-left or English left-to-right text for the title, subtitle, OK button and
 * three sections. All of that text comes from literals in the constructor. The help describes the
 * workflow screen's rules, but this class runs none of that logic itself. ApplyTheme can darken
 * the window by replacing resource brushes, and both button handlers simply close it.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class ApprovalWfHelpWindow : Window
    {
        /// <summary>
        /// A language of 0, which is the default, means Arabic. Any other integer is treated as
        /// English.
        /// </summary>
        public ApprovalWfHelpWindow(int language = 0)
        {
            // This call has to come first, because the named controls assigned below are null
            // until it builds the element tree from the XAML.
            InitializeComponent();
            if (language == 0)
            {
                // The flow direction is set on the window itself, so child elements inherit
                // right-to-left unless they override it.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - سلسلة الموافقات"; txtSubtitle.Text = "Approval Workflow";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "كيف تعمل السلسلة؟"; txtS1.Text = "سلسلة الموافقات تحدد مسار اعتماد طلب الإجازة:\n\n📨 طلب ➜ L1 المدير المباشر ➜ L2 رئيس القسم ➜ L3 HR ➜ ✅ معتمد\n\nكل مستوى (Level) له ترتيب — الأقل يُعالج أولاً.\nالمستوى النشط فقط يظهر في السلسلة البصرية.\n\n🔀 العرض البصري أعلى الجدول يوضح التسلسل الفعلي.\n\n5 مؤشرات: إجمالي 🔀 | نشطة ✅ | تلقائية 🤖 | بتصعيد ⏰ | أعلى مستوى 📊";
                lblS2.Text = "أنواع المعتمدين والقواعد"; txtS2.Text = "5 أنواع معتمدين:\n👤 المدير المباشر — يُحدد تلقائياً من بيانات الموظف\n🏢 رئيس القسم — مدير قسم الموظف\n📋 الموارد البشرية — فريق HR\n👤 موظف محدد — اختيار يدوي من القائمة\n👔 المدير العام — CEO/GM\n\n🤖 موافقة تلقائية:\n— auto_approve_days = إذا الإجازة ≤ هذا العدد تُوافق تلقائياً\n— مثال: 1 يوم = يوم واحد يُوافق بدون اعتماد\n— 0 = لا موافقة تلقائية\n\n⏰ التصعيد:\n— escalation_hours = إذا لم يُعتمد خلال X ساعة ينتقل للمستوى التالي\n— 0 = بدون تصعيد (ينتظر حتى الاعتماد)";
                lblS3.Text = "نصائح"; txtS3.Text = "💡 ترتيب المستوى يبدأ من 1 (الأول في السلسلة)\n💡 زر 'جديد' يقترح الترتيب التالي تلقائياً\n💡 'موظف محدد' يُفعّل قائمة الموظفين\n💡 مثال شائع: L1=مدير مباشر(≤2d) → L2=HR(≤5d) → L3=CEO\n💡 يمكن تعطيل مستوى بإلغاء 'نشط' بدون حذفه\n💡 الألوان المرقمة في الجدول تميز كل مستوى";
            }
            else
            {
                // The direction is set explicitly here, so the English branch does not depend on
                // whatever flow direction the XAML declares.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Approval Workflow"; txtSubtitle.Text = "Approval Workflow Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "How Does It Work?"; txtS1.Text = "The approval workflow defines the path for leave request approval:\n\n📨 Request ➜ L1 Direct Mgr ➜ L2 Dept Head ➜ L3 HR ➜ ✅ Approved\n\nEach level has an order — lowest is processed first.\nOnly active levels appear in the visual flow.\n\n🔀 Visual flow above the grid shows the actual sequence.\n\n5 KPIs: Total 🔀 | Active ✅ | Auto-Approve 🤖 | Escalation ⏰ | Max Level 📊";
                lblS2.Text = "Approver Types & Rules"; txtS2.Text = "5 approver types:\n👤 Direct Manager — auto-determined from employee data\n🏢 Dept Head — department manager\n📋 HR — Human Resources team\n👤 Specific Employee — manual selection from list\n👔 CEO/GM — General Manager\n\n🤖 Auto-Approve:\n— auto_approve_days = if leave ≤ this many days, auto-approved\n— Example: 1 day = single day approved without manual review\n— 0 = no auto-approval\n\n⏰ Escalation:\n— escalation_hours = if not approved within X hours, moves to next level\n— 0 = no escalation (waits indefinitely)";
                lblS3.Text = "Tips"; txtS3.Text = "💡 Level order starts at 1 (first in the chain)\n💡 'New' button auto-suggests next order number\n💡 'Specific Employee' enables the employee dropdown\n💡 Common setup: L1=Direct Mgr(≤2d) → L2=HR(≤5d) → L3=CEO\n💡 Deactivate a level without deleting by unchecking 'Active'\n💡 Numbered color badges in the grid distinguish each level";
            }
        }
        public void ApplyTheme(bool isDarkMode)
        {
            // Dark mode parses five hex strings through ColorConverter into new SolidColorBrush
            // objects and writes them into this window's Resources under fixed keys. Passing false
            // does nothing and leaves the existing brushes in place, so this method cannot switch
            // back to light.
            if (isDarkMode) { Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B")); Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155")); Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A")); Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9")); Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1")); }
        }
        /// <summary>
        /// The close button and the OK button behave the same way: each closes the window without
        /// setting DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

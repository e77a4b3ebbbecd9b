/*
 * Populates a read-only help dialog that describes the training-request entry screen, choosing
 * Arabic or English wording and text direction in the constructor. All content is assigned in code
 * after InitializeComponent, so the markup only supplies the named title, subtitle, OK button and
 * three heading/body text elements that these assignments fill. ApplyTheme can be called after
 * construction to swap in a dark palette, and both click handlers close the dialog. No data is
 * read or saved here; table and screen names appear only as text for the user.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class AddTrainReqHelpWindow : Window
    {
        /// <summary>
        /// Language 0 is the only value that produces Arabic; 1, or any other number, yields the
        /// English text.
        /// </summary>
        public AddTrainReqHelpWindow(int language = 0)
        {
            InitializeComponent();
            if (language == 0)
            {
                // RightToLeft on the window is inherited by its children, so the Arabic branch
                // mirrors alignment as well as text order.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - إضافة طلب تدريب";
                // The subtitle is English in both branches, with different wording in each.
                txtSubtitle.Text = "Add Training Request";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                // The bodies are plain multi-line strings joined with +. The doubled \n sequences
                // produce the blank lines that separate paragraphs within a section.
                txtS1.Text = "شاشة إنشاء طلب تدريب جديد لموظف محدد.\n\n" +
                             "رمز الطلب يُولّد تلقائياً بصيغة TR-XXXXX.\n" +
                             "يُحفظ في جدول training_requests.\n\n" +
                             "الحقول الإلزامية:\n" +
                             "— الموظف\n" +
                             "— اسم الدورة / البرنامج\n\n" +
                             "باقي الحقول اختيارية لكن يُنصح بتعبئتها.";
                lblS2.Text = "الحقول";
                // The emoji and dash prefixes are part of the string itself, so they render
                // exactly as written in the text element; no list control is involved.
                txtS2.Text = "📋 بيانات الطلب (يسار):\n" +
                             "— رمز الطلب (تلقائي)\n" +
                             "— الموظف (ComboBox بحث)\n" +
                             "— اسم الدورة\n" +
                             "— التصنيف (من training_categories)\n" +
                             "— جهة التدريب (من training_providers)\n" +
                             "— نوع التدريب (من training_types)\n" +
                             "— هدف التدريب\n\n" +
                             "📅 التواريخ والتكلفة (يمين):\n" +
                             "— تاريخ البداية / النهاية\n" +
                             "— المدة بالساعات\n" +
                             "— التكلفة التقديرية\n" +
                             "— الأولوية: 🔴 عالي | 🔵 عادي | ⚪ منخفض\n" +
                             "— الحالة: ⏳ انتظار | ✅ موافق | ❌ مرفوض | 🏆 مكتمل | 🚫 ملغي\n" +
                             "— مكان التدريب | المبررات | ملاحظات";
                lblS3.Text = "نصائح";
                // The tip lines are informational only; nothing in this dialog enforces the save,
                // edit or approval behavior they describe.
                txtS3.Text = "💡 'حفظ وجديد' يحفظ ويمسح الحقول لطلب جديد\n" +
                             "💡 يمكن فتح الشاشة من TrainingRequestsPage للتعديل\n" +
                             "💡 التصنيف والجهة والنوع من شاشات الإعدادات\n" +
                             "💡 المبررات مهمة لقرار الموافقة\n" +
                             "💡 التكلفة تؤثر على ميزانية التدريب\n" +
                             "💡 الحالة تتغير عبر سير عمل الموافقات";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Add Training Request";
                txtSubtitle.Text = "Add Training Request Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Screen to create a new training request for an employee.\n\n" +
                             "Request code auto-generated as TR-XXXXX.\n" +
                             "Saved to training_requests table.\n\n" +
                             "Required fields:\n" +
                             "— Employee\n" +
                             "— Course / Program Name\n\n" +
                             "Other fields optional but recommended.";
                lblS2.Text = "Fields";
                txtS2.Text = "📋 Request Details (left):\n" +
                             "— Request Code (auto)\n" +
                             "— Employee (search ComboBox)\n" +
                             "— Course Name\n" +
                             "— Category (from training_categories)\n" +
                             "— Provider (from training_providers)\n" +
                             "— Training Type (from training_types)\n" +
                             "— Objective\n\n" +
                             "📅 Dates & Cost (right):\n" +
                             "— Start / End Date\n" +
                             "— Duration in Hours\n" +
                             "— Estimated Cost\n" +
                             "— Priority: 🔴 High | 🔵 Normal | ⚪ Low\n" +
                             "— Status: ⏳ Pending | ✅ Approved | ❌ Rejected | 🏆 Completed | 🚫 Cancelled\n" +
                             "— Location | Justification | Notes";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 'Save & New' saves and clears for next request\n" +
                             "💡 Can open from TrainingRequestsPage for editing\n" +
                             "💡 Category, provider & type from settings screens\n" +
                             "💡 Justification important for approval decisions\n" +
                             "💡 Cost affects training budget\n" +
                             "💡 Status changes via approval workflow";
            }
        }

        /// <summary>
        /// Only the dark case is handled: five brush keys in the window's Resources are overwritten
        /// with colors converted from hex strings. Calling with false leaves whatever brushes are
        /// already there, including dark ones from an earlier call.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both handlers call Close without setting DialogResult, so a caller cannot tell which
        /// button was used.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

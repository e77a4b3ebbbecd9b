/*
 * Displays a static help dialog for the department leave screen, localised once at construction.
 * The constructor loads the markup, sets the window's flow direction and then fills nine named
 * elements from either an Arabic or an English branch. ApplyTheme optionally swaps five brushes to
 * a dark palette, and both button handlers close the window. The window holds no data; the KPIs
 * and tables it mentions are only described.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class DeptLeaveHelpWindow : Window
    {
        /// <summary>
        /// Only a language of exactly 0 gives Arabic. Any other integer gives English.
        /// </summary>
        public DeptLeaveHelpWindow(int language = 0)
        {
            // Named elements like txtS1 and btnOK exist only after the markup is loaded, so this
            // call has to come first.
            InitializeComponent();
            if (language == 0)
            {
                // Because FlowDirection is inherited, this single assignment flips the whole
                // window's layout for right-to-left text.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - إجازات القسم";
                txtSubtitle.Text = "Department Leave";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                // The Arabic subtitle stays in English, while the body strings use \n breaks to
                // lay out the KPI list on separate lines.
                txtS1.Text = "تحليل شامل لإجازات قسم محدد مع تفاصيل كل موظف.\n\n" +
                    "6 مؤشرات:\n👥 موظفون | 📨 طلبات | ✅ معتمدة\n🏖️ في إجازة الآن | 📅 إجمالي أيام | 📊 معدل/موظف\n\n" +
                    "aختر القسم ثم السنة لعرض البيانات.";
                lblS2.Text = "المحتوى";
                txtS2.Text = "👥 جدول الموظفين (يسار):\nرقم | اسم | طلبات | مستخدم | متبقي | شريط استخدام | 🏖️\n" +
                    "🏖️ = الموظف في إجازة الآن\n\n" +
                    "🏷️ توزيع حسب النوع (يمين أعلى):\nدائرة ملونة | النوع | طلبات | أيام | %\n\n" +
                    "📊 ملخص الحالات (يمين أسفل):\n✅ معتمد | ⏳ معلق | ❌ مرفوض | 🚫 ملغى";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 🏖️ يظهر بجانب الموظف الذي في إجازة الآن\n" +
                    "💡 شريط الاستخدام: أخضر/أصفر/أحمر\n" +
                    "💡 البحث بالاسم أو رقم الموظف\n" +
                    "💡 مفيد لمدير القسم لمتابعة فريقه\n" +
                    "💡 معدل/موظف يكشف الأقسام الأكثر استخداماً\n" +
                    "💡 التصدير يشمل جدول الموظفين كاملاً";
            }
            else
            {
                // Fills exactly the same nine properties as the Arabic branch, with left-to-right
                // layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Department Leave";
                txtSubtitle.Text = "Department Leave Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Comprehensive leave analytics for a specific department.\n\n" +
                    "6 KPIs:\n👥 Employees | 📨 Requests | ✅ Approved\n🏖️ On Leave Now | 📅 Total Days | 📊 Avg/Employee\n\n" +
                    "Select department then year to load data.";
                lblS2.Text = "Content";
                txtS2.Text = "👥 Employee Table (left):\nNo | Name | Requests | Used | Left | Util Bar | 🏖️\n" +
                    "🏖️ = Employee currently on leave\n\n" +
                    "🏷️ By Type (right top):\nColor dot | Type | Requests | Days | %\n\n" +
                    "📊 Status Summary (right bottom):\n✅ Approved | ⏳ Pending | ❌ Rejected | 🚫 Cancelled";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 🏖️ appears next to employees currently on leave\n" +
                    "💡 Utilization bar: green/yellow/red\n" +
                    "💡 Search by name or employee number\n" +
                    "💡 Useful for dept managers to track their team\n" +
                    "💡 Avg/Employee reveals high-usage departments\n" +
                    "💡 Export includes full employee table";
            }
        }

        /// <summary>
        /// Does nothing unless isDarkMode is true. When it is true, it overwrites five keys in this
        /// window's Resources with new brushes. Calling it again simply replaces those brushes with
        /// equal ones.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // The #RRGGBB strings carry no alpha, so each brush is fully opaque. The cast is
                // needed because the converter returns object.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both handlers close the window with the same effect.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

/*
 * Shows a fixed, two-language help page for the annual leave allocation screen. The constructor
 * fills the title, subtitle, OK button and three label/text sections from string literals chosen
 * by the language argument, and sets the window's flow direction to match. ApplyTheme can then be
 * called to swap five brushes in the window's resources for darker ones. Both buttons only close
 * the window.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class AllocHelpWindow : Window
    {
        /// <summary>
        /// The default of 0 selects Arabic. Every other value, including 1 or a negative number,
        /// falls through to the English branch, so there is no third language and no range check.
        /// </summary>
        public AllocHelpWindow(int language = 0)
        {
            // Must run before the assignments below, because the named elements such as txtTitle,
            // lblS1 and btnOK are only created when the XAML is loaded here.
            InitializeComponent();
            if (language == 0)
            {
                // Right-to-left is set on the whole window so that the Arabic text and the card
                // layout mirror. The subtitle stays in English in this branch.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - التخصيص السنوي"; txtSubtitle.Text = "Annual Allocation";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة"; txtS1.Text = "التخصيص السنوي = إنشاء أرصدة إجازات لكل الموظفين في بداية السنة.\n\nالخطوات:\n1️⃣ اختر السنة + القسم + نوع الإجازة (اختياري)\n2️⃣ اضغط 'معاينة' لعرض التوزيع المقترح\n3️⃣ راجع الأرصدة — الموجود ✅ والجديد 🆕\n4️⃣ اضغط 'تخصيص الآن' للإنشاء الفعلي\n\n5 مؤشرات:\n👥 موظفون | 🏷️ أنواع | ✅ موجود | 🆕 جديد | 📊 إجمالي";
                lblS2.Text = "الترحيل التلقائي"; txtS2.Text = "عند المعاينة:\n— المستحق = default_days من leave_types\n— المرحّل = remaining_days من السنة السابقة\n\nشروط الترحيل:\n✅ is_carry_forward = true في leave_types\n📊 لا يتجاوز max_carry_days\n🔢 لا يقل عن 0\n\nالأرصدة الموجودة لا تتأثر (لن تُستبدل)\nفقط الأرصدة الجديدة ستُنشأ.";
                lblS3.Text = "نصائح"; txtS3.Text = "💡 نفّذ التخصيص في بداية كل سنة\n💡 المعاينة لا تغير شيئاً — فقط عرض\n💡 فلتر القسم لتخصيص قسم واحد\n💡 فلتر النوع لتخصيص إجازة واحدة\n💡 الأرصدة الموجودة آمنة (لن تُحذف)\n💡 ProgressBar يظهر أثناء الإنشاء\n💡 التصدير يشمل كل المعاينة للمراجعة\n💡 يمكن تعديل الأرصدة لاحقاً من 'تعديل الأرصدة'";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Annual Allocation"; txtSubtitle.Text = "Annual Allocation Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview"; txtS1.Text = "Annual Allocation = create leave balances for all employees at year start.\n\nSteps:\n1️⃣ Select Year + Dept + Leave Type (optional)\n2️⃣ Click 'Preview' to see proposed allocation\n3️⃣ Review balances — Existing ✅ and New 🆕\n4️⃣ Click 'Allocate Now' to create\n\n5 KPIs:\n👥 Employees | 🏷️ Types | ✅ Existing | 🆕 New | 📊 Total";
                lblS2.Text = "Auto Carryover"; txtS2.Text = "On preview:\n— Entitled = default_days from leave_types\n— Carried = remaining_days from previous year\n\nCarryover conditions:\n✅ is_carry_forward = true in leave_types\n📊 Does not exceed max_carry_days\n🔢 Not less than 0\n\nExisting balances are safe (won't be replaced)\nOnly new balances will be created.";
                lblS3.Text = "Tips"; txtS3.Text = "💡 Run allocation at start of each year\n💡 Preview doesn't change anything — view only\n💡 Dept filter for single department\n💡 Type filter for single leave type\n💡 Existing balances are safe (won't be deleted)\n💡 ProgressBar shows during creation\n💡 Export includes full preview for review\n💡 Adjust balances later via 'Adjust Balance'";
            }
        }
        public void ApplyTheme(bool isDarkMode)
        {
            // Only true does anything: it overwrites the five brush entries in this window's
            // resource dictionary. False leaves whatever values were already there untouched, so
            // calling it with false after true does not bring the earlier brushes back.
            if (isDarkMode) { Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B")); Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155")); Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A")); Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9")); Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1")); }
        }
        /// <summary>
        /// The close button and the OK button both just call Close, and the window returns no
        /// result of its own.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

/*
 * Shows a help dialog for the dependents screens, using Arabic when language is 0 and English for
 * any other value. Unlike the contract help window, it does not store its arguments. The
 * constructor fills the title, subtitle, OK button and four label/body pairs directly, and
 * isAddMode affects only the title. ApplyTheme may later replace five brushes, and both buttons
 * close the window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class DependentHelpWindow : Window
    {
        /// <summary>
        /// Called with no arguments, it shows the Arabic general dependents title.
        /// </summary>
        public DependentHelpWindow(int language = 0, bool isAddMode = false)
        {
            // Creates the named controls from the markup; every assignment below depends on them
            // existing.
            InitializeComponent();

            // Each branch sets the same twelve members, so a section added to one language must be
            // added to the other as well.
            if (language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                // isAddMode only switches between the add/edit title and the general title.
                txtTitle.Text = isAddMode ? "مساعدة - إضافة/تعديل تابع" : "مساعدة - التابعين";
                txtSubtitle.Text = "دليل استخدام شاشات التابعين";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                txtS1.Text = "نظام التابعين يتيح تسجيل أفراد عائلة الموظف والمعالين.\nيشمل بيانات شخصية وحالة التأمين الصحي لكل تابع.\nيمكن ربط عدة تابعين بنفس الموظف (زوجة، أبناء، والدين، إخوة).";

                lblS2.Text = "صلات القرابة";
                txtS2.Text = "الصلات المدعومة:\n\n👫 زوج/زوجة — شريك الحياة\n👦 ابن — ابن الموظف\n👧 ابنة — ابنة الموظف\n👨 أب — والد الموظف\n👩 أم — والدة الموظف\n👦 أخ — أخ الموظف\n👧 أخت — أخت الموظف\n📎 أخرى — أي صلة أخرى";

                lblS3.Text = "التأمين الصحي";
                // The insurance rules described here, such as the policy number field being
                // enabled only for insured dependents, belong to the dependent screens. This
                // window only displays them.
                txtS3.Text = "يمكن تحديد حالة التأمين لكل تابع:\n\n✅ مؤمّن — التابع مشمول بالتأمين الصحي مع إدخال رقم البوليصة\n❌ غير مؤمّن — التابع غير مشمول بالتأمين\n\nالبطاقات الإحصائية تعرض عدد المؤمّنين وغير المؤمّنين.\nحقل رقم التأمين يُفعّل فقط عند تحديد \"مؤمّن\".";

                lblS4.Text = "نصائح مفيدة";
                txtS4.Text = "💡 العمر يُحسب تلقائياً من تاريخ الميلاد\n💡 الملخص الجانبي يتحدث تلقائياً مع البيانات\n💡 يمكنك البحث بالاسم أو رقم الهوية\n💡 النقر المزدوج على تابع يفتحه للتعديل\n💡 الحذف نهائي — تأكد قبل الحذف\n💡 يمكن فتح شاشة الإضافة من Profile الموظف مباشرة";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = isAddMode ? "Help - Add/Edit Dependent" : "Help - Dependents";
                txtSubtitle.Text = "Dependents Module Guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "The dependents module registers employee family members and dependants.\nIncludes personal data and health insurance status for each dependent.\nMultiple dependents can be linked to the same employee.";

                lblS2.Text = "Relationships";
                txtS2.Text = "Supported relationships:\n\n👫 Spouse\n👦 Son\n👧 Daughter\n👨 Father\n👩 Mother\n👦 Brother\n👧 Sister\n📎 Other";

                lblS3.Text = "Health Insurance";
                txtS3.Text = "Insurance status can be set per dependent:\n\n✅ Insured — Covered with policy number\n❌ Not Insured — Not covered\n\nStat cards show insured vs not insured counts.\nInsurance number field activates only when 'Insured' is checked.";

                lblS4.Text = "Helpful Tips";
                txtS4.Text = "💡 Age is auto-calculated from birth date\n💡 Sidebar summary updates automatically\n💡 Search by name or national ID\n💡 Double-click to edit a dependent\n💡 Deletion is permanent\n💡 Can be opened from Employee Profile directly";
            }
        }

        /// <summary>
        /// Replaces five brush entries in the window's resources only when isDarkMode is true.
        /// Passing false leaves the current brushes untouched.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each brush is built from a hex string parsed at call time, with the cast needed
                // because ConvertFromString returns object.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// The close and OK handlers both call Close and set no result.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();
    }
}

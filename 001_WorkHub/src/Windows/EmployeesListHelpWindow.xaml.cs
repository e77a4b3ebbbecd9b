/*
 * A help dialog for the employees list screen, shown in Arabic or English. The constructor stores
 * the language code and immediately fills every title, button and section text through
 * ApplyLanguage. After construction, the caller may call ApplyTheme to swap the five brushes in
 * the window's resource dictionary for a dark or light palette. The OK and close buttons both just
 * close the window, so no state or result comes back to the opener.
 */
using System;
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class EmployeesListHelpWindow : Window
    {
        /// <summary>
        /// Language code fixed at construction. 0 selects the Arabic right-to-left texts, and every
        /// other value selects English left-to-right.
        /// </summary>
        private int _language;

        /// <summary>
        /// The default of 0 makes Arabic the language when the caller passes nothing.
        /// InitializeComponent must run first because it creates the named controls (txtTitle,
        /// lblSection1 and so on) that ApplyLanguage writes to; reversing the order would hit null
        /// controls.
        /// </summary>
        public EmployeesListHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            ApplyLanguage();
        }

        /// <summary>
        /// Both branches assign the same set of controls: title, subtitle, OK button, and six
        /// heading/content pairs. Whichever language is chosen, no control is left with its XAML
        /// placeholder text.
        /// </summary>
        private void ApplyLanguage()
        {
            // Only an exact 0 picks Arabic. For example, 1, 2 or -1 all fall through to the
            // English branch.
            if (_language == 0)
            {
                // FlowDirection set on the window is inherited by its child elements, so the whole
                // layout mirrors for Arabic rather than only the text.
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - قائمة الموظفين";
                txtSubtitle.Text = "دليل استخدام شاشة عرض وإدارة الموظفين";
                btnOK.Content = "✓ موافق";

                lblSection1.Text = "نظرة عامة";
                // The \n sequences are real line breaks in the string, and \n\n leaves a blank
                // line between paragraphs in the displayed text.
                txtSection1Content.Text = "هذه الشاشة تعرض قائمة جميع موظفي الشركة مع إمكانية البحث والفلترة والتصدير.\n\nتعرض الشاشة بطاقات إحصائية في الأعلى، شريط أدوات للبحث والعمليات، وجدول بيانات مع تصفح الصفحات.";

                lblSection2.Text = "بطاقات الإحصائيات";
                txtSection2Content.Text = "• الإجمالي: عدد جميع الموظفين في النظام\n• نشط: الموظفين العاملين حالياً\n• إجازة: الموظفين في إجازة\n• منتهي: الموظفين المنتهية خدمتهم\n• مستقيل: الموظفين المستقيلين\n\n💡 اضغط على أي بطاقة لفلترة الجدول حسب تلك الحالة مباشرة.";

                lblSection3.Text = "البحث والفلترة";
                txtSection3Content.Text = "• مربع البحث: ابحث بالاسم (عربي/إنجليزي) أو كود الموظف أو رقم الجوال أو البريد الإلكتروني. البحث فوري أثناء الكتابة.\n• فلتر القسم: اختر قسم محدد لعرض موظفيه فقط\n• فلتر الحالة: فلتر حسب حالة الموظف (نشط، إجازة، موقوف، منتهي، مستقيل)\n• زر إعادة الضبط 🔄: مسح جميع الفلاتر والعودة لعرض الكل";

                lblSection4.Text = "العمليات";
                txtSection4Content.Text = "• ➕ إضافة: فتح شاشة إضافة موظف جديد\n• ✏\uFE0F تعديل: تعديل بيانات الموظف المحدد (يجب تحديد موظف أولاً)\n• 🗑\uFE0F حذف: حذف الموظف المحدد (حذف ناعم - يتم تغيير الحالة لمنتهي)\n• 📊 تصدير: تصدير البيانات المفلترة كملف CSV\n• 🖨\uFE0F طباعة: طباعة القائمة الحالية\n• 🔄 تحديث: إعادة تحميل البيانات من قاعدة البيانات";

                lblSection5.Text = "الجدول";
                txtSection5Content.Text = "• الأعمدة: الكود، الاسم، القسم، المسمى الوظيفي، الجوال، تاريخ التعيين، الحالة، الراتب\n• الحالة تظهر كشارة ملونة (أخضر=نشط، أصفر=إجازة، أحمر=منتهي، بنفسجي=مستقيل)\n• انقر نقراً مزدوجاً على أي صف لفتح شاشة التعديل\n• يمكنك إعادة ترتيب وتغيير حجم الأعمدة\n• اضغط على عنوان العمود للترتيب تصاعدي/تنازلي";

                lblSection6.Text = "نصائح مفيدة";
                txtSection6Content.Text = "💡 النقر المزدوج على أي موظف يفتح شاشة التعديل مباشرة\n💡 البحث يعمل فورياً أثناء الكتابة بدون الحاجة لضغط Enter\n💡 يمكنك الجمع بين البحث والفلاتر (مثل: البحث عن اسم في قسم محدد)\n💡 الحذف لا يحذف البيانات نهائياً بل يغير حالة الموظف لمنتهي\n💡 التصدير يشمل فقط البيانات المفلترة حالياً\n💡 غيّر حجم الصفحة من الأسفل (25/50/100/200) حسب حاجتك";
            }
            else
            {
                // The English branch sets LeftToRight explicitly, so the direction comes from the
                // language code rather than whatever the XAML declares.
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Employees List";
                txtSubtitle.Text = "Employee List Screen Guide";
                btnOK.Content = "✓ OK";

                lblSection1.Text = "Overview";
                txtSection1Content.Text = "This screen displays all company employees with search, filter, and export capabilities.\n\nIt includes stat cards at the top, a toolbar for search and actions, and a data grid with pagination.";

                lblSection2.Text = "Statistics Cards";
                txtSection2Content.Text = "• Total: All employees in the system\n• Active: Currently working employees\n• On Leave: Employees on leave\n• Terminated: Terminated employees\n• Resigned: Resigned employees\n\n💡 Click any card to filter the grid by that status instantly.";

                lblSection3.Text = "Search & Filters";
                txtSection3Content.Text = "• Search box: Search by name (Arabic/English), employee code, mobile, or email. Search is instant as you type.\n• Department filter: Select a department to show only its employees\n• Status filter: Filter by status (Active, On Leave, Suspended, Terminated, Resigned)\n• Reset button 🔄: Clear all filters and show everything";

                lblSection4.Text = "Actions";
                txtSection4Content.Text = "• ➕ Add: Open the add new employee screen\n• ✏\uFE0F Edit: Edit selected employee (must select one first)\n• 🗑\uFE0F Delete: Soft-delete the selected employee (changes status to Terminated)\n• 📊 Export: Export filtered data as CSV file\n• 🖨\uFE0F Print: Print the current list\n• 🔄 Refresh: Reload data from database";

                lblSection5.Text = "Data Grid";
                txtSection5Content.Text = "• Columns: Code, Name, Department, Job Title, Mobile, Hire Date, Status, Salary\n• Status shows as colored badge (Green=Active, Yellow=Leave, Red=Terminated, Purple=Resigned)\n• Double-click any row to open the edit screen\n• You can reorder and resize columns\n• Click column headers to sort ascending/descending";

                lblSection6.Text = "Helpful Tips";
                txtSection6Content.Text = "💡 Double-click any employee to open the edit screen directly\n💡 Search works instantly as you type - no need to press Enter\n💡 You can combine search with filters (e.g., search a name within a specific department)\n💡 Delete doesn't permanently remove data - it changes the employee status\n💡 Export only includes currently filtered data\n💡 Change page size from the bottom (25/50/100/200) as needed";
            }
        }

        /// <summary>
        /// Public and not called from inside this class, so the opener must call it after
        /// construction. Each call creates new brushes and stores them under five resource keys in
        /// the window's own Resources. Only elements that look these keys up dynamically repaint.
        /// Both branches assign all five keys, so a second call with the opposite flag fully
        /// switches the palette.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // ConvertFromString parses a "#RRGGBB" string and returns object, hence the cast
                // to Color. A malformed string would throw instead of returning a colour.
                this.Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1"));
            }
            else
            {
                this.Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F8FAFC"));
                // The light card background uses the predefined Colors.White instead of parsing a
                // hex string.
                this.Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                this.Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#475569"));
            }
        }

        /// <summary>
        /// Closing without setting DialogResult means a ShowDialog call on this window returns
        /// false.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Behaves exactly like the close button. The dialog carries no choice for the caller.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

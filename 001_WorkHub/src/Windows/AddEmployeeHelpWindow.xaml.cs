/*
 * Shows a help window for the employee add/edit screen, in Arabic or English. The constructor
 * stores the language code and an edit-mode flag, then fills every title, label and section text
 * once through ApplyLanguage. Nothing re-runs that method, so the text stays fixed for the
 * window's lifetime. The colour theme is separate: the caller invokes ApplyTheme, which swaps five
 * brushes in the window's resource dictionary. Both buttons simply close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class AddEmployeeHelpWindow : Window
    {
        /// <summary>
        /// Read only by ApplyLanguage: 0 selects the Arabic branch, and every other value, such as
        /// 1 or 2, falls to the English branch.
        /// </summary>
        private int _language; // 0=Arabic, 1=English
        /// <summary>
        /// Only the title and the first section's text depend on this flag. Sections two to six
        /// read the same in both modes.
        /// </summary>
        private bool _isEditMode;

        /// <summary>
        /// Both parameters are optional, so a call like new AddEmployeeHelpWindow() opens the
        /// Arabic help for adding an employee.
        /// </summary>
        public AddEmployeeHelpWindow(int language = 0, bool isEditMode = false)
        {
            // InitializeComponent has to run before ApplyLanguage, because it creates the named
            // elements (txtTitle, lblSection1 and the rest) that ApplyLanguage writes to. Before
            // it runs they are still null.
            InitializeComponent();
            _language = language;
            _isEditMode = isEditMode;
            // No theme is applied here. Until a caller invokes ApplyTheme, the window keeps
            // whatever brushes its markup starts with.
            ApplyLanguage();
        }

        /// <summary>
        /// Writes fixed strings into the title, subtitle, OK button and six label/content pairs. It
        /// picks one of two branches by _language, and within each branch only two spots branch
        /// again on _isEditMode.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // Set on the window, so child elements that inherit FlowDirection also lay out
                // right to left. That mirrors the layout for Arabic text.
                this.FlowDirection = FlowDirection.RightToLeft;

                // With _isEditMode true the title reads as an edit-employee help; otherwise it
                // reads as an add-new-employee help.
                txtTitle.Text = _isEditMode ? "مساعدة - تعديل بيانات الموظف" : "مساعدة - إضافة موظف جديد";
                txtSubtitle.Text = "دليل استخدام شاشة إدارة الموظفين";
                btnOK.Content = "✓ موافق";

                // Section 1: Overview
                lblSection1.Text = "نظرة عامة";
                txtSection1Content.Text = _isEditMode
                    ? "هذه الشاشة تُستخدم لتعديل بيانات الموظف الموجود في النظام.\n\nيمكنك تعديل جميع البيانات الشخصية ومعلومات الاتصال والعمل والراتب."
                    : "هذه الشاشة تُستخدم لإضافة موظف جديد للنظام.\n\nأدخل الاسم الرباعي بالعربية والإنجليزية، ومعلومات الهوية والجواز، وبيانات العمل والراتب. يتم إنشاء كود الموظف تلقائياً.";

                // Section 2: Basic Information
                lblSection2.Text = "البيانات الأساسية والهوية";
                // Each list item ends with "\n", except the last. Every item therefore sits on its
                // own line, with no trailing blank line.
                txtSection2Content.Text =
                    "• كود الموظف: يُنشأ تلقائياً (مثال: EMP-00001)\n" +
                    "• الاسم الأول (عربي): مطلوب ✱\n" +
                    "• اسم الأب / الجد / العائلة: لبناء الاسم الكامل\n" +
                    "• الأسماء الإنجليزية: First / Second / Third / Last Name\n" +
                    "• رقم الهوية وتاريخ انتهائها\n" +
                    "• رقم الجواز وتاريخ انتهائه\n" +
                    "• الجنسية وفصيلة الدم والحالة الاجتماعية";

                // Section 3: Work Info
                lblSection3.Text = "معلومات العمل";
                txtSection3Content.Text =
                    "• القسم: اختر القسم من الأقسام المعرفة\n" +
                    "• المسمى الوظيفي: المسمى من جدول job_titles\n" +
                    "• الدرجة الوظيفية: من جدول job_grades\n" +
                    "• المدير المباشر: اختر من الموظفين النشطين\n" +
                    "• تاريخ التعيين وفترة التجربة\n" +
                    "• نوع العقد: دائم / مؤقت / جزئي\n" +
                    "• بداية ونهاية العقد\n" +
                    "• المؤهل والتخصص والجامعة";

                // Section 4: Salary
                lblSection4.Text = "الراتب والبنك";
                // The "\n\n" before the note leaves an empty line between the bullet list and the
                // allowances note.
                txtSection4Content.Text =
                    "• الراتب الأساسي: المبلغ الشهري\n" +
                    "• العملة: ر.ق / د.إ / ر.س / $\n" +
                    "• طريقة الدفع: تحويل بنكي / نقدي / شيك\n" +
                    "• رقم الحساب البنكي ورقم IBAN\n" +
                    "• رقم التأمينات الاجتماعية\n\n" +
                    "ملاحظة: البدلات التفصيلية (سكن، مواصلات، ...) تُدار من شاشة العقود.";

                // Section 5: Save Options
                lblSection5.Text = "خيارات الحفظ";
                txtSection5Content.Text =
                    "• حفظ: حفظ البيانات وإغلاق الشاشة\n" +
                    "• حفظ وجديد: حفظ ومسح النموذج لإضافة موظف آخر\n" +
                    "• مسح: مسح جميع الحقول\n" +
                    "• إلغاء: إغلاق بدون حفظ";

                // Section 6: Tips
                lblSection6.Text = "نصائح مفيدة";
                txtSection6Content.Text =
                    "💡 الاسم الكامل يُبنى تلقائياً من الأسماء الأربعة\n" +
                    "💡 الحقول المميزة بـ (*) إلزامية\n" +
                    "💡 يمكنك إضافة صورة شخصية من الجانب\n" +
                    "💡 استخدم \"حفظ وجديد\" لإضافة عدة موظفين بسرعة\n" +
                    "💡 تأكد من صحة رقم IBAN لتجنب مشاكل تحويل الراتب\n" +
                    "💡 البدلات التفصيلية تُدار من شاشة عقود العمل المنفصلة";
            }
            else // English
            {
                // Writes exactly the same set of elements as the Arabic branch. A new section or
                // element has to be added to both branches, or one language leaves it at its
                // markup default.
                this.FlowDirection = FlowDirection.LeftToRight;

                txtTitle.Text = _isEditMode ? "Help - Edit Employee" : "Help - Add New Employee";
                txtSubtitle.Text = "Employee Management Screen Guide";
                btnOK.Content = "✓ OK";

                // Section 1: Overview
                lblSection1.Text = "Overview";
                txtSection1Content.Text = _isEditMode
                    ? "This screen is used to edit existing employee data.\n\nYou can modify personal info, contact details, work info, and salary."
                    : "This screen is used to add a new employee.\n\nEnter the four-part name in Arabic and English, identity/passport info, work details, and salary. Employee code is auto-generated.";

                // Section 2: Basic Information
                lblSection2.Text = "Basic Information & Identity";
                txtSection2Content.Text =
                    "• Employee Code: Auto-generated (e.g., EMP-00001)\n" +
                    "• First Name (Arabic): Required ✱\n" +
                    "• Father / Grandfather / Family name: Builds the full name\n" +
                    "• English names: First / Second / Third / Last\n" +
                    "• National ID and expiry date\n" +
                    "• Passport number and expiry date\n" +
                    "• Nationality, blood type, and marital status";

                // Section 3: Work Info
                lblSection3.Text = "Work Information";
                txtSection3Content.Text =
                    "• Department: Select from defined departments\n" +
                    "• Job Title: From job_titles table\n" +
                    "• Job Grade: From job_grades table\n" +
                    "• Direct Manager: Select from active employees\n" +
                    "• Hire date and probation period\n" +
                    "• Contract type: Permanent / Contract / Part-time\n" +
                    "• Contract start and end dates\n" +
                    "• Qualification, specialization, and university";

                // Section 4: Salary
                lblSection4.Text = "Salary & Bank";
                txtSection4Content.Text =
                    "• Basic Salary: Monthly amount\n" +
                    "• Currency: QAR / AED / SAR / USD\n" +
                    "• Payment Method: Bank Transfer / Cash / Cheque\n" +
                    "• Bank account number and IBAN\n" +
                    "• Social insurance number\n\n" +
                    "Note: Detailed allowances (housing, transport, ...) are managed in the Contracts screen.";

                // Section 5: Save Options
                lblSection5.Text = "Save Options";
                txtSection5Content.Text =
                    "• Save: Save and close\n" +
                    "• Save & New: Save and clear for another employee\n" +
                    "• Clear: Clear all fields\n" +
                    "• Cancel: Close without saving";

                // Section 6: Tips
                lblSection6.Text = "Helpful Tips";
                txtSection6Content.Text =
                    "💡 Full name is auto-built from the four name parts\n" +
                    "💡 Fields marked with (*) are required\n" +
                    "💡 You can add a profile photo from the sidebar\n" +
                    "💡 Use \"Save & New\" to quickly add multiple employees\n" +
                    "💡 Verify IBAN to avoid salary transfer issues\n" +
                    "💡 Detailed allowances are managed in the separate Employment Contracts screen";
            }
        }

        /// <summary>
        /// Replaces five named brush entries in this window's own Resources, picking dark or light
        /// values from the flag. Only elements that look these keys up dynamically see the change
        /// after they load.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // The indexer overwrites the entry if the key exists and adds it if not.
                // ConvertFromString returns object, so the result is unboxed to Color before the
                // brush is built.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
            else
            {
                // The light branch writes the same five keys. Calling with false after true
                // therefore fully replaces the dark brushes.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F8FAFC"));
                // A new brush built from Colors.White, used for the card background in light mode.
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#475569"));
            }
        }

        /// <summary>
        /// Both the close and OK handlers just close the window; neither sets a DialogResult.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => this.Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}

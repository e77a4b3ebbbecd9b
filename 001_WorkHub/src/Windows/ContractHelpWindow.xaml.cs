/*
 * Shows a help dialog for the employee contracts screens, in Arabic when the language code is 0
 * and in English otherwise. The constructor stores the language and an add-mode flag in fields,
 * and ApplyLanguage then reads both. It fills the title, subtitle, OK button and six label/body
 * pairs. The flag changes only the title, so the list screen and the add/edit screen share the
 * same body text. ApplyTheme optionally replaces five brushes, and both buttons close the window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ContractHelpWindow : Window
    {
        /// <summary>
        /// Language code read by ApplyLanguage: only 0 selects Arabic, and every other value
        /// selects English. In this class it is assigned only in the constructor.
        /// </summary>
        private int _language;
        /// <summary>
        /// Chooses the add/edit title over the module title. None of the body texts depend on it.
        /// </summary>
        private bool _isAddMode;

        /// <summary>
        /// With both defaults, a window created with no arguments shows the Arabic module title.
        /// </summary>
        public ContractHelpWindow(int language = 0, bool isAddMode = false)
        {
            // The named text controls exist only after InitializeComponent, and ApplyLanguage
            // writes to them.
            InitializeComponent();
            // Both fields must be assigned before ApplyLanguage runs, because that method reads
            // them instead of taking parameters. If it ran first, it would see the field defaults
            // 0 and false, giving Arabic and the module title whatever was passed in.
            _language = language;
            _isAddMode = isAddMode;
            ApplyLanguage();
        }

        /// <summary>
        /// Writes all captions in one pass. Each branch sets the same sixteen members: flow
        /// direction, title, subtitle, OK button and six label/body pairs. Adding a section means
        /// adding its label and text to both branches.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                // When isAddMode is true, the title names the add/edit contract help; otherwise it
                // names the contracts module as a whole.
                txtTitle.Text = _isAddMode ? "مساعدة - إضافة/تعديل عقد" : "مساعدة - عقود الموظفين";
                txtSubtitle.Text = "دليل استخدام شاشات العقود";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                txtS1.Text = "نظام العقود يتيح إدارة عقود العمل لجميع الموظفين بشكل مستقل عن بيانات الموظف.\n\nيمكن إنشاء عدة عقود لنفس الموظف (تجديدات أو عقود جديدة).\nكل عقد يحتوي على تفاصيل الراتب والبدلات وشروط العمل والمرفقات.";

                lblS2.Text = "إضافة/تعديل عقد";
                txtS2.Text = "شاشة إضافة العقد مقسمة إلى 4 أقسام:\n\n📋 بيانات العقد الأساسية:\n   كود العقد (تلقائي)، اختيار الموظف (إلزامي)، نوع العقد (دائم/محدد/جزئي/مؤقت/مستقل)، حالة العقد، تاريخ البداية والنهاية والتوقيع وعدد التجديدات.\n\n⚙️ شروط العمل:\n   فترة التجربة (أشهر)، فترة الإشعار (أيام)، ساعات العمل اليومية، الإجازة السنوية (أيام).\n\n💰 الراتب والبدلات:\n   الراتب الأساسي + 5 أنواع بدلات (سكن، مواصلات، طعام، هاتف، أخرى) مع حساب الإجمالي تلقائياً.\n\n📝 ملاحظات ومرفقات:\n   يمكن إضافة ملاحظات وإرفاق نسخة من العقد (PDF/صور).";

                lblS3.Text = "الراتب والبدلات";
                // The salary formula, currencies and payment methods are fixed text. This window
                // computes nothing and reads no settings, so this text has to be kept in step with
                // the contract screens by hand.
                txtS3.Text = "يتم حساب إجمالي الراتب تلقائياً:\n\nالإجمالي = الراتب الأساسي + بدل السكن + بدل المواصلات + بدل الطعام + بدل الهاتف + بدلات أخرى\n\nالإجمالي يظهر في بطاقة خضراء مميزة أسفل حقول البدلات وأيضاً في ملخص العقد على الجانب.\n\nالعملات المدعومة: ريال قطري، درهم إماراتي، ريال سعودي، دولار.\nطرق الدفع: تحويل بنكي، نقدي، شيك.";

                lblS4.Text = "قائمة العقود";
                // Each bullet is a separate \n-delimited line inside one string. The list of
                // cards, filters, columns and buttons only describes the list screen; this window
                // does not read it from that screen.
                txtS4.Text = "شاشة القائمة تعرض جميع العقود مع:\n\n• بطاقات إحصائية: إجمالي، ساري، منتهي، مجدد، ملغي (اضغط للتصفية)\n• شريط بحث: بكود العقد أو اسم الموظف أو رقمه أو اسم المشروع\n• فلتر المشروع: عقود موظفي المشروع المختار حسب آخر تعيين نشط\n• فلتر الحالة: تصفية حسب حالة العقد\n• «الموظفون النشطون فقط»: يقصر البطاقات والقائمة والطباعة على الموظفين النشطين، ويصبح أول كارت «عدد الموظفين النشطين». اختيار الأدمن يُحفظ للشركة، واختيار غيره يسري على العرض الحالي فقط\n• «إخفاء عمود الراتب (للشركة)»: للأدمن، يخفي الإجمالي من القائمة والطباعة فقط\n• جدول بيانات: كود، موظف، مشروع، نوع، بداية، نهاية، إجمالي، حالة\n• أزرار: إضافة، تعديل، حذف، تصدير CSV، تحديث\n• النقر المزدوج على عقد يفتحه للتعديل\n• تصفح الصفحات مع اختيار عدد السجلات";

                lblS5.Text = "حالات العقد";
                txtS5.Text = "🟢 ساري (Active): عقد فعّال ومعمول به حالياً\n🟡 منتهي (Expired): انتهت مدة العقد\n🟣 مجدد (Renewed): تم تجديد العقد (عادة يُنشأ عقد جديد)\n🔴 ملغي (Terminated): تم إلغاء العقد قبل انتهائه\n⚪ مسودة (Draft): عقد قيد الإعداد لم يوقع بعد";

                lblS6.Text = "نصائح مفيدة";
                // The CTR-XXXXX pattern is display text only. No code is generated or validated in
                // this window.
                txtS6.Text = "💡 كود العقد يتولد تلقائياً (CTR-XXXXX) ولا يمكن تعديله\n💡 يمكن إرفاق نسخة العقد (PDF أو صورة) من الشريط الجانبي\n💡 الحذف لا يحذف العقد نهائياً بل يخفيه (Soft Delete)\n💡 يمكن تصدير القائمة كملف CSV على سطح المكتب\n💡 عند تجديد العقد، أنشئ عقداً جديداً وغيّر حالة القديم إلى \"مجدد\"\n💡 الملخص الجانبي يتحدث تلقائياً مع تغيير البيانات";
            }
            else // English
            {
                // The English branch mirrors the Arabic one member for member, with left-to-right
                // flow restored explicitly.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = _isAddMode ? "Help - Add/Edit Contract" : "Help - Employee Contracts";
                txtSubtitle.Text = "Contracts Module Guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "The contracts module manages employment contracts independently from employee data.\n\nMultiple contracts can be created for the same employee (renewals or new contracts).\nEach contract contains salary details, allowances, work terms, and attachments.";

                lblS2.Text = "Add/Edit Contract";
                txtS2.Text = "The add contract screen has 4 sections:\n\n📋 Basic Contract Info:\n   Auto-generated code, employee (required), type (Permanent/Fixed/Part-time/Temp/Freelance), status, dates, renewals.\n\n⚙️ Work Terms:\n   Probation (months), notice period (days), daily work hours, annual leave (days).\n\n💰 Salary & Allowances:\n   Basic salary + 5 allowance types (housing, transport, food, phone, other) with auto-calculated total.\n\n📝 Notes & Attachments:\n   Add notes and attach contract copies (PDF/images).";

                lblS3.Text = "Salary & Allowances";
                txtS3.Text = "Total salary is auto-calculated:\n\nTotal = Basic + Housing + Transport + Food + Phone + Other\n\nDisplayed in a green card below allowance fields and in the sidebar summary.\n\nSupported currencies: QAR, AED, SAR, USD.\nPayment methods: Bank Transfer, Cash, Cheque.";

                lblS4.Text = "Contracts List";
                txtS4.Text = "The list screen shows all contracts with:\n\n• Stat cards: Total, Valid, Expired, Renewed, Terminated (click to filter)\n• Search bar: by contract code, employee name or number, or project name\n• Project filter: contracts of the selected project's employees, by latest active assignment\n• Status filter: filter by contract status\n• «Active employees only»: limits the cards, list and print to active employees, and the first card becomes «Active Staff Count». An admin's choice is saved for the company; other users' choice applies to the current view only\n• «Hide salary column (company)»: admin only, hides Total from the list and print only\n• Data grid: Code, Employee, Project, Type, Start, End, Total, Status\n• Buttons: Add, Edit, Delete, Export CSV, Refresh\n• Double-click to edit a contract\n• Pagination with configurable page size";

                lblS5.Text = "Contract Statuses";
                txtS5.Text = "🟢 Valid: Currently active and in effect\n🟡 Expired: Contract period has ended\n🟣 Renewed: Contract was renewed (usually a new one is created)\n🔴 Terminated: Contract cancelled before expiry\n⚪ Draft: Contract being prepared, not yet signed";

                lblS6.Text = "Helpful Tips";
                txtS6.Text = "💡 Contract code is auto-generated (CTR-XXXXX) and read-only\n💡 Attach contract copies (PDF/image) from the sidebar\n💡 Delete is soft-delete (hides, doesn't permanently remove)\n💡 Export the list as CSV to your desktop\n💡 When renewing, create a new contract and change old status to 'Renewed'\n💡 The sidebar summary updates automatically as you fill in data";
            }
        }

        /// <summary>
        /// Replaces five brush entries in the window's own Resources when isDarkMode is true. A
        /// false argument leaves the current brushes in place rather than restoring the markup
        /// values.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each colour is parsed from its hex string on every call. The object returned by
                // ConvertFromString is cast to Color before the brush is built.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both handlers just call Close, so the OK and close buttons behave identically.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();
    }
}

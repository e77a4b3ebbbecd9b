/*
 * Builds a read-only help dialog for the insurance-companies screen, with all content chosen once
 * in the constructor from two switches: a language code and a health-versus-general flag. The
 * health flag changes the icon, the header gradient and the OK button color, and picks one of two
 * variants of each help paragraph. The language code picks Arabic or English text and the matching
 * flow direction. Theming is separate: the constructor never calls ApplyTheme, so dark brushes
 * appear only when the creating code calls it.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class InsuranceCompaniesHelpWindow : Window
    {
        /// <summary>
        /// Language 0 means Arabic, and every other value falls through to the English branch. Both
        /// parameters have defaults, so a bare constructor call gives the Arabic general-insurance
        /// help.
        /// </summary>
        public InsuranceCompaniesHelpWindow(int language = 0, bool isHealth = false)
        {
            // InitializeComponent must run first because it creates txtIcon, headerGradient, btnOK
            // and the text blocks that every later line writes to.
            InitializeComponent();
            // للتأمين الصحى: ايقونة مختلفة (🏥) وgradient أخضر
            if (isHealth)
            {
                txtIcon.Text = "🏥";
                // تغيير اللون ليكون أخضر طبى
                headerGradient.GradientStops.Clear();
                // Offsets 0 and 1 put the two colors at the start and end of the gradient, so
                // together they span its whole length. ConvertFromString returns an object, hence
                // the cast to Color.
                headerGradient.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#16A34A"), 0));
                headerGradient.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#15803D"), 1));
                // The button uses the same color as the gradient's first stop, so it matches the
                // header.
                btnOK.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#16A34A"));
            }
            else
            {
                // In the general-insurance case only the icon is set, and the header and button
                // keep the appearance they already have.
                txtIcon.Text = "🛡️";
            }
            if (language == 0) // Arabic
            {
                // FlowDirection is set in both branches rather than left to a default. The window
                // mirrors for right-to-left reading in Arabic and runs left-to-right otherwise.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = isHealth ? "مساعدة - شركات التأمين الصحى" : "مساعدة - شركات التأمين";
                txtSubtitle.Text = isHealth ? "دليل استخدام شاشة شركات التأمين الصحى" : "دليل استخدام شاشة شركات التأمين";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                txtS1.Text = isHealth
                    ? "شاشة إدارة شركات التأمين الصحى التى توفّر التغطية الطبية للموظفين.\n\nأمثلة: HMC, Daman, Thiqa, Bupa Arabia, مجلس الضمان الصحى السعودى، الشركات الخاصة (AXA, Allianz Care).\n\nهذه الحقول تُستخدم فى:\n• ربط الموظفين بشركة التأمين الصحى\n• تتبع رقم البطاقة الصحية وتاريخ انتهائها\n• تقارير المطالبات الطبية"
                    : "شاشة إدارة شركات التأمين العام (لا الصحى) — مثل تأمين الحياة، وتأمين الفئوية، وتأمين السيارات للشركة، وتأمين الإصابات.\n\nأمثلة: AXA, Allianz, Qatar Insurance, Tawuniya, شركة قطر للتأمين، شركة قطر الإسلامية للتأمين.\n\nهذه الحقول تُستخدم فى:\n• ربط الموظفين بوثائق التأمين\n• تتبع أرقام البوالص وتاريخ التجديد";

                lblS2.Text = "البيانات المطلوبة";
                // The field list is a shared head, one variant line and a shared tail. Health mode
                // shows network type and general mode shows policy type, so only the middle line
                // differs between the two modes.
                txtS2.Text = "🔢 الكود — يُولّد تلقائياً\n📝 الاسم بالعربى/الإنجليزى — اسم شركة التأمين\n" +
                             (isHealth ? "🌐 نوع الشبكة — Premium / Standard / Basic / Comprehensive\n" : "📑 نوع البوليصة — حياة / فئوية / سيارات / إصابات / عام\n") +
                             "📞 الهاتف / الموبايل\n📧 البريد الإلكترونى\n👤 جهة الاتصال — اسم المسؤول داخل شركة التأمين\n📍 العنوان\n📌 ملاحظات\n✅ نشط — إيقاف الشركة بدون حذف";

                lblS3.Text = "الارتباط بالموظفين";
                txtS3.Text = isHealth
                    ? "بعد إضافة شركة التأمين الصحى، تُربط بالموظف من خلال:\n\n• حقل \"رقم البطاقة الصحية\" (health_card_no) فى بيانات الموظف\n• حقل \"تاريخ انتهاء البطاقة الصحية\" (health_card_expiry)\n\nالنظام يُنبّه قبل انتهاء البطاقات الصحية للموظفين."
                    : "بعد إضافة شركة التأمين العام، تُربط بالموظف من خلال:\n\n• حقل \"رقم وثيقة التأمين\" (insurance) فى بيانات الموظف\n\nويمكنك أيضاً استخدامها لشركات التأمين على الأصول، الفئوية، أو أى تأمين مؤسسى.";

                lblS4.Text = "نصائح مفيدة";
                // Like the field list, the tips are a shared block, then one mode-specific tip,
                // then a closing tip common to both modes.
                txtS4.Text = "💡 ابحث بالاسم/الهاتف/البريد من شريط البحث\n💡 الحذف soft-delete — وإن أخطأت أمكن استعادتها بـ SQL\n💡 خلى الـ contact_person محدّث — مفيد للمطالبات\n💡 لو الشركة عندها عدة فروع، اعمل واحدة بكل فرع بأسماء مختلفة\n" +
                             (isHealth ? "💡 ميّز شركات التأمين الصحى عن شركات التأمين العام لتسهيل البحث\n" : "💡 يمكنك استخدام \"نوع البوليصة\" لتصنيف الشركات\n") +
                             "💡 الكفلاء، شركات التأمين، والتأمين الصحى يكوّنوا الـ stack الإدارى الكامل للموظف";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = isHealth ? "Help - Health Insurance Companies" : "Help - Insurance Companies";
                txtSubtitle.Text = isHealth ? "Health insurance providers usage guide" : "Insurance companies usage guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = isHealth
                    ? "Manage health insurance providers that cover employees medically.\n\nExamples: HMC, Daman, Thiqa, Bupa Arabia, Saudi Health Insurance Council, private (AXA, Allianz Care).\n\nUsed to:\n• Link employees to their health insurance provider\n• Track health card number and expiry\n• Medical claims reporting"
                    : "Manage general (non-health) insurance companies — life, group, vehicles, injury insurance.\n\nExamples: AXA, Allianz, Qatar Insurance, Tawuniya, Qatar Insurance Co., Qatar Islamic Insurance.\n\nUsed to:\n• Link employees to insurance policies\n• Track policy numbers and renewal dates";

                lblS2.Text = "Required Data";
                txtS2.Text = "🔢 Code — Auto-generated\n📝 Arabic/English Name\n" +
                             (isHealth ? "🌐 Network Type — Premium / Standard / Basic / Comprehensive\n" : "📑 Policy Type — Life / Group / Vehicles / Injury / General\n") +
                             "📞 Phone / Mobile\n📧 Email\n👤 Contact Person\n📍 Address\n📌 Notes\n✅ Active flag";

                lblS3.Text = "Link to Employees";
                txtS3.Text = isHealth
                    ? "After adding a health insurance company, link to employees via:\n\n• 'Health Card No' (health_card_no) field in employee profile\n• 'Health Card Expiry' (health_card_expiry)\n\nSystem alerts before card expiry."
                    : "After adding an insurance company, link via:\n\n• 'Insurance' (insurance) field in employee profile\n\nCan also be used for asset insurance, group insurance, or any corporate insurance.";

                lblS4.Text = "Helpful Tips";
                txtS4.Text = "💡 Search by name/phone/email from the search bar\n💡 Delete is soft-delete — recoverable via SQL\n💡 Keep contact_person updated — useful for claims\n💡 If a company has branches, create one per branch with distinct names\n" +
                             (isHealth ? "💡 Keep health insurance separate from general insurance\n" : "💡 Use 'Policy Type' to categorize companies\n") +
                             "💡 Sponsors + Insurance + Health Insurance form the complete admin stack for an employee";
            }
        }

        /// <summary>
        /// Only the dark case assigns resources, so calling this with false changes nothing and the
        /// window keeps the brush values its resources already hold. Elements that look these keys
        /// up as dynamic resources pick up the replaced brushes.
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
        /// Neither close handler sets DialogResult, so the window closes the same way whichever
        /// button is used.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();
    }
}

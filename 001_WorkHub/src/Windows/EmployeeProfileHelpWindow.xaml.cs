/*
 * Fills a bilingual help window for the employee profile screen. The constructor stores a language
 * code, and ApplyLanguage writes the title, subtitle, OK caption and six label/body section pairs
 * into named XAML controls. Code 0 selects Arabic with right-to-left layout, and any other value
 * selects English with left-to-right layout. ApplyTheme is a separate public call that replaces
 * five keyed brushes in the window's resource dictionary with a dark or a light palette. The
 * constructor never calls it, so the caller decides whether and when to theme the window. Both
 * buttons close the window.
 */
using System.Windows;
namespace Work_Hub.Windows
{
    public partial class EmployeeProfileHelpWindow : Window
    {
        /// <summary>
        /// Language code read by ApplyLanguage. Only the exact value 0 gives Arabic; every other
        /// value, including negatives, falls to English. Within this code only the constructor
        /// assigns it.
        /// </summary>
        private int _language;

        /// <summary>
        /// The default argument of 0 means a window created without arguments shows Arabic.
        /// </summary>
        public EmployeeProfileHelpWindow(int language = 0)
        {
            // InitializeComponent must run first because it creates the named controls (txtTitle,
            // lblSection1 and the rest) that ApplyLanguage writes into. Calling ApplyLanguage
            // before it would touch fields that are still null.
            InitializeComponent();
            // The field is set before ApplyLanguage runs because that method reads only the field,
            // not the constructor argument.
            _language = language;
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // FlowDirection is inherited by child elements in WPF, so setting it once on the
                // window mirrors the whole layout for Arabic without per-control settings.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - الملف الشخصي للموظف";
                txtSubtitle.Text = "دليل استخدام شاشة عرض بيانات الموظف";
                btnOK.Content = "✓ موافق";

                lblSection1.Text = "نظرة عامة";
                // Section bodies use \n for hard line breaks and blank lines between paragraphs.
                // Long bodies are split into concatenated literals that the compiler joins into
                // one string.
                txtSection1Content.Text =
                    "هذه الشاشة تعرض جميع بيانات الموظف بشكل مفصل ومنظم.\n\n" +
                    "الشاشة للعرض فقط (Read-Only) - لتعديل البيانات اضغط زر \"تعديل\" في الأعلى.\n" +
                    "يمكنك التنقل بين الأقسام المختلفة من خلال التبويبات.";

                lblSection2.Text = "بطاقة الموظف";
                txtSection2Content.Text =
                    "البطاقة العلوية تعرض ملخص سريع للموظف:\n\n" +
                    "• صورة الموظف: تعرض الصورة الشخصية أو الحرف الأول من الاسم\n" +
                    "• الاسم الكامل والمسمى الوظيفي والقسم\n" +
                    "• شارة الحالة: ملونة حسب حالة الموظف\n" +
                    "   - أخضر: نشط | أصفر: في إجازة | أحمر: منتهي\n" +
                    "   - وردي: موقوف | بنفسجي: مستقيل\n" +
                    "• كود الموظف (EMP-XXXXX)";

                lblSection3.Text = "التبويبات";
                // The body states the number of tabs (6) and names each one inside the string. If
                // the profile screen gains or loses a tab, this text and its English counterpart
                // must both be edited by hand.
                txtSection3Content.Text =
                    "الشاشة مقسمة إلى 6 تبويبات:\n\n" +
                    "👤 البيانات الشخصية:\n" +
                    "   الاسم الكامل (عربي/إنجليزي)، الجنس، تاريخ الميلاد مع حساب العمر تلقائياً، " +
                    "الحالة الاجتماعية، الجنسية، الديانة، فصيلة الدم، بيانات الهوية والجواز " +
                    "مع تواريخ الانتهاء، معلومات الاتصال.\n\n" +
                    "💼 معلومات العمل:\n" +
                    "   القسم، المسمى الوظيفي، الدرجة، المدير المباشر، تاريخ التعيين مع حساب " +
                    "سنوات الخدمة تلقائياً، فترة التجربة، نوع العقد وفترته، المؤهل والتخصص والجامعة.\n\n" +
                    "💰 الراتب والبنك:\n" +
                    "   الراتب الأساسي (بعرض كبير مميز)، العملة، طريقة الدفع، رقم الحساب البنكي، " +
                    "IBAN، التأمينات الاجتماعية.\n\n" +
                    "📈 المسار الوظيفي:\n" +
                    "   سجل زمني يعرض الترقيات والمكافآت والإنذارات والنقل بترتيب زمني.\n\n" +
                    "📎 المستندات:\n" +
                    "   جدول بجميع مستندات الموظف المرفقة (نوع، اسم، رقم، تاريخ انتهاء).\n\n" +
                    "🆘 الطوارئ:\n" +
                    "   بطاقات جهات اتصال الطوارئ مع تمييز جهة الاتصال الأساسية.";

                lblSection4.Text = "المسار الوظيفي";
                txtSection4Content.Text =
                    "يعرض المسار الوظيفي كسجل زمني (Timeline) يشمل:\n\n" +
                    "🏆 الترقيات: من جدول promotions - تظهر بالأخضر مع المسمى القديم والجديد\n" +
                    "⭐ المكافآت: من جدول awards - تظهر بالأصفر مع اسم المكافأة\n" +
                    "⚠\uFE0F الإنذارات: من جدول warnings - تظهر بالأحمر مع الموضوع\n" +
                    "🔄 النقل: من جدول transfers - تظهر بالأزرق مع القسم القديم والجديد\n\n" +
                    "جميع العناصر مرتبة من الأحدث إلى الأقدم مع تاريخ كل حدث.";

                lblSection5.Text = "العمليات المتاحة";
                txtSection5Content.Text =
                    "• ✏\uFE0F تعديل: يفتح شاشة تعديل بيانات الموظف\n" +
                    "• 🖨\uFE0F طباعة: طباعة الملف الشخصي\n" +
                    "• ✕ إغلاق: إغلاق الشاشة والعودة للصفحة السابقة";

                lblSection6.Text = "نصائح مفيدة";
                txtSection6Content.Text =
                    "💡 العمر وسنوات الخدمة تُحسب تلقائياً من تاريخ الميلاد وتاريخ التعيين\n" +
                    "💡 يمكنك الوصول لهذه الشاشة بالنقر المزدوج على موظف في قائمة الموظفين\n" +
                    "💡 شارة الحالة في البطاقة العلوية تتغير لونها حسب حالة الموظف\n" +
                    "💡 إذا لم تكن هناك صورة شخصية، يظهر الحرف الأول من الاسم بدلاً منها\n" +
                    "💡 فترة العقد تعرض تاريخ البداية والنهاية معاً (بداية → نهاية)\n" +
                    "💡 جهات اتصال الطوارئ الأساسية تظهر بخلفية حمراء فاتحة للتمييز";
            }
            else // English
            {
                // Set explicitly rather than left to the default, so the English branch always
                // lays out left to right.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Employee Profile";
                txtSubtitle.Text = "Employee Profile Screen Guide";
                btnOK.Content = "✓ OK";

                // The English branch fills exactly the same controls as the Arabic branch. A
                // control added to only one branch keeps its XAML text when the other language is
                // shown.
                lblSection1.Text = "Overview";
                txtSection1Content.Text =
                    "This screen displays all employee data in a detailed and organized layout.\n\n" +
                    "The screen is Read-Only - to edit data, click the \"Edit\" button at the top.\n" +
                    "Navigate between sections using the tabs.";

                lblSection2.Text = "Employee Card";
                txtSection2Content.Text =
                    "The top card shows a quick employee summary:\n\n" +
                    "• Employee photo: Shows profile picture or first letter of name\n" +
                    "• Full name, job title, and department\n" +
                    "• Status badge: Color-coded by employee status\n" +
                    "   - Green: Active | Yellow: On Leave | Red: Terminated\n" +
                    "   - Pink: Suspended | Purple: Resigned\n" +
                    "• Employee code (EMP-XXXXX)";

                lblSection3.Text = "Tabs";
                txtSection3Content.Text =
                    "The screen is divided into 6 tabs:\n\n" +
                    "👤 Personal Info:\n" +
                    "   Full name (Arabic/English), gender, birth date with auto age calculation, " +
                    "marital status, nationality, religion, blood type, ID & passport with " +
                    "expiry dates, contact info.\n\n" +
                    "💼 Work Info:\n" +
                    "   Department, job title, grade, direct manager, hire date with auto service " +
                    "years calculation, probation, contract type & period, qualification & specialization.\n\n" +
                    "💰 Salary & Bank:\n" +
                    "   Basic salary (large display), currency, payment method, bank account, " +
                    "IBAN, social insurance.\n\n" +
                    "📈 Career Timeline:\n" +
                    "   Chronological record of promotions, awards, warnings, and transfers.\n\n" +
                    "📎 Documents:\n" +
                    "   Table of all attached employee documents (type, name, number, expiry).\n\n" +
                    "🆘 Emergency:\n" +
                    "   Emergency contact cards with primary contact highlighted.";

                lblSection4.Text = "Career Timeline";
                txtSection4Content.Text =
                    "Shows career history as a timeline including:\n\n" +
                    "🏆 Promotions: From promotions table - shown in green with old/new title\n" +
                    "⭐ Awards: From awards table - shown in yellow with award name\n" +
                    "⚠\uFE0F Warnings: From warnings table - shown in red with subject\n" +
                    "🔄 Transfers: From transfers table - shown in blue with old/new department\n\n" +
                    "All items sorted newest to oldest with dates.";

                lblSection5.Text = "Available Actions";
                txtSection5Content.Text =
                    "• ✏\uFE0F Edit: Opens the employee edit screen\n" +
                    "• 🖨\uFE0F Print: Print the employee profile\n" +
                    "• ✕ Close: Close and return to previous page";

                lblSection6.Text = "Helpful Tips";
                txtSection6Content.Text =
                    "💡 Age and service years are calculated automatically from birth and hire dates\n" +
                    "💡 Access this screen by double-clicking an employee in the employees list\n" +
                    "💡 The status badge in the header changes color based on employee status\n" +
                    "💡 If no photo is available, the first letter of the name is shown instead\n" +
                    "💡 Contract period shows start and end dates together (start → end)\n" +
                    "💡 Primary emergency contacts are highlighted with a light red background";
            }
        }

        /// <summary>
        /// Writes five keyed brushes into this window's own Resources, so only this help window is
        /// affected. Lookups that start inside the window find these entries before any same-named
        /// application resource. Elements that reference the keys as DynamicResource repaint
        /// immediately, even after the window is shown; StaticResource references would keep the
        /// first brush they resolved. Each call creates fresh brush objects.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // ColorConverter.ConvertFromString returns object, hence the cast to Color. A
                // malformed hex string would throw here rather than fall back to a default.
                Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1"));
            }
            else
            {
                // The light branch assigns the same five keys as the dark branch, so switching
                // back and forth always overwrites every entry.
                Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F8FAFC"));
                // The light card brush uses the named Colors.White instead of a hex string, so it
                // skips the converter and its cast.
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Colors.White);
                Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#475569"));
            }
        }

        /// <summary>
        /// Both handlers only call Close. DialogResult is never set, so a caller that used
        /// ShowDialog receives false whichever button closed the window.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

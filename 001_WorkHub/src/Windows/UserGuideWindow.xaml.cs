/*
 * A WPF user control that shows a help page for the HR application in Arabic or English, in a
 * light or dark palette, and lets the user open a FAQ dialog or close the page. The constructor
 * reads the language and dark-mode settings from App, fills in the texts through ApplyLanguage,
 * then colours the page through ApplyTheme. Through IThemeable, ApplyTheme can also be called
 * again later. Themes are swapped by replacing named brush entries in the control's own Resources
 * dictionary. Both close buttons go through ClosePage, which picks how to remove the page from
 * whatever hosts it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class UserGuideWindow : UserControl, IThemeable
    {
        /// <summary>
        /// Language code copied from App once, at construction. A value of 0 selects the Arabic,
        /// right-to-left texts, and any other value selects English. The FAQ dialog title and the
        /// error message in BtnFAQ_Click read it too.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme that was last applied. The constructor passes it to ApplyTheme, and each
        /// later ApplyTheme call overwrites it with the new value.
        /// </summary>
        private bool _isDarkMode;

        public UserGuideWindow()
        {
            // InitializeComponent must run first. It creates the named elements, such as
            // txtHeaderTitle and headerBorder, that ApplyLanguage and ApplyTheme assign to;
            // calling them before it would hit null fields.
            InitializeComponent();

            // These are snapshots. ApplyLanguage is private and only called from this constructor,
            // so a later change to App.Language does not relabel an instance that already exists.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both branches write the same 25 resource keys. Switching themes in either direction
        /// therefore replaces every brush and leaves no key holding a colour from the other
        /// palette. Elements that reference these keys with DynamicResource update as soon as an
        /// entry is replaced; StaticResource references would keep the old brush.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            // True selects the dark palette; false selects the light one.
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = Brush("#0F172A");
                Resources["CardBackgroundBrush"] = Brush("#1E293B");
                Resources["FooterBackgroundBrush"] = Brush("#162032");
                Resources["CardBorderBrush"] = Brush("#334155");
                Resources["BorderMainBrush"] = Brush("#334155");
                Resources["TitleForegroundBrush"] = Brush("#E2E8F0");
                Resources["TextForegroundBrush"] = Brush("#94A3B8");
                Resources["MutedForegroundBrush"] = Brush("#64748B");
                Resources["AccentBrush"] = Brush("#38BDF8");
                Resources["StepNumberBg"] = Brush("#0369A1");
                Resources["StepNumberFg"] = Brush("#FFFFFF");
                Resources["SectionBg1"] = Brush("#1E3A5F");
                Resources["SectionBg2"] = Brush("#14532D");
                Resources["SectionBg3"] = Brush("#422006");
                Resources["SectionBg4"] = Brush("#2E1065");
                Resources["SectionBg5"] = Brush("#500724");
                Resources["SectionBg6"] = Brush("#134E4A");
                Resources["SectionBg7"] = Brush("#450A0A");
                Resources["SectionBg8"] = Brush("#1E293B");
                Resources["TipBg"] = Brush("#0C4A6E");
                Resources["TipBorder"] = Brush("#075985");
                Resources["TipFg"] = Brush("#7DD3FC");
                Resources["WarningBg"] = Brush("#422006");
                Resources["WarningBorder"] = Brush("#92400E");
                Resources["WarningFg"] = Brush("#FDE68A");

                // The header gradient is set directly on the element, not through a resource key,
                // so it has to be rebuilt in each branch. An angle of 0 makes the
                // LinearGradientBrush run horizontally from the first colour to the second.
                headerBorder.Background = new LinearGradientBrush(
                    Color("#0369A1"),
                    Color("#075985"),
                    0);
            }
            else
            {
                Resources["WindowBackgroundBrush"] = Brush("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brush("#FFFFFF");
                Resources["FooterBackgroundBrush"] = Brush("#F1F5F9");
                Resources["CardBorderBrush"] = Brush("#E2E8F0");
                Resources["BorderMainBrush"] = Brush("#CBD5E1");
                Resources["TitleForegroundBrush"] = Brush("#1E293B");
                Resources["TextForegroundBrush"] = Brush("#475569");
                Resources["MutedForegroundBrush"] = Brush("#94A3B8");
                Resources["AccentBrush"] = Brush("#0EA5E9");
                Resources["StepNumberBg"] = Brush("#0EA5E9");
                Resources["StepNumberFg"] = Brush("#FFFFFF");
                Resources["SectionBg1"] = Brush("#EFF6FF");
                Resources["SectionBg2"] = Brush("#F0FDF4");
                Resources["SectionBg3"] = Brush("#FFFBEB");
                Resources["SectionBg4"] = Brush("#F5F3FF");
                Resources["SectionBg5"] = Brush("#FDF2F8");
                Resources["SectionBg6"] = Brush("#F0FDFA");
                Resources["SectionBg7"] = Brush("#FEF2F2");
                Resources["SectionBg8"] = Brush("#ECFEFF");
                Resources["TipBg"] = Brush("#F0F9FF");
                Resources["TipBorder"] = Brush("#BAE6FD");
                Resources["TipFg"] = Brush("#0369A1");
                Resources["WarningBg"] = Brush("#FFFBEB");
                Resources["WarningBorder"] = Brush("#FDE68A");
                Resources["WarningFg"] = Brush("#92400E");

                // Same horizontal two-stop gradient as the dark branch, built from the light
                // palette's colours.
                headerBorder.Background = new LinearGradientBrush(
                    Color("#0EA5E9"),
                    Color("#0284C7"),
                    0);
            }
        }

        /// <summary>
        /// Each branch assigns the same set of text elements, so whichever language runs, no
        /// element keeps its XAML default text. The order of assignments inside a branch does not
        /// matter, since each line touches a different element.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection set on the UserControl is inherited by its child elements, so the
                // whole page mirrors for right-to-left reading.
                FlowDirection = FlowDirection.RightToLeft;

                // Header
                txtHeaderTitle.Text = "دليل المستخدم";
                txtHeaderSubtitle.Text = "دليل شامل لاستخدام نظام Work_Hub HR";
                btnFAQ.Content = "❓ الأسئلة الشائعة";

                // Section 1 - Quick Start
                txtSec1.Text = "البداية السريعة";
                txtS1T1.Text = "إعداد بيانات الشركة";
                txtS1D1.Text = "الإعدادات ← الشركة ← ملف الشركة: أدخل اسم الشركة، الشعار، العنوان، والسجل التجاري.";
                txtS1T2.Text = "إنشاء الهيكل التنظيمي";
                txtS1D2.Text = "الموظفين ← الإعدادات: أضف الأقسام، المسميات الوظيفية، الدرجات، والمؤهلات العلمية.";
                txtS1T3.Text = "إضافة الموظفين";
                txtS1D3.Text = "الموظفين ← الإدارة ← إضافة موظف: أدخل البيانات الشخصية، الوظيفية، العقد، والمستندات.";
                txtS1T4.Text = "ضبط ورديات العمل";
                txtS1D4.Text = "الحضور ← الإعدادات ← الورديات: حدد أوقات الدوام، الاستراحات، وسماحات التأخير.";
                txtS1T5.Text = "إعداد الرواتب";
                txtS1D5.Text = "الرواتب ← الإعدادات: عرّف هيكل الراتب، أنواع البدلات والخصومات، وفترات الدفع.";

                // Section 2 - Employees
                txtSec2.Text = "إدارة الموظفين";
                // Each body is a single string with "\n" breaks and bullet characters, so one
                // TextBlock shows a multi-line list.
                txtSec2Body.Text = "• إضافة موظف: الموظفين ← الإدارة ← إضافة موظف (البيانات الشخصية، الوظيفية، المالية)\n• عقود العمل: ربط عقد بكل موظف مع تاريخ البداية والنهاية والراتب\n• المستندات: رفع وتخزين جواز السفر، الإقامة، الشهادات\n• المسار الوظيفي: تسجيل الترقيات، التنقلات، المكافآت، والإنذارات\n• التقارير: دليل الموظفين، تقرير القوى العاملة، انتهاء العقود";

                // Section 3 - Attendance
                txtSec3.Text = "الحضور والانصراف";
                txtSec3Body.Text = "• ربط أجهزة البصمة: الحضور ← الإعدادات ← الأجهزة (ZKTeco, Hikvision)\n• تسجيل الحضور: تلقائياً من الجهاز أو إدخال يدوي\n• الورديات: صباحي، مسائي، ليلي، مرن - مع سماحات دخول وخروج\n• العمل الإضافي: تسجيل ساعات إضافية حسب قواعد الشركة\n• التقارير: يومي، شهري، غياب، تأخير، ساعات إضافية";

                // Section 4 - Leaves
                txtSec4.Text = "الإجازات";
                txtSec4Body.Text = "• أنواع الإجازات: سنوية، مرضية، طارئة، أمومة، حج، بدون راتب\n• طلب إجازة: الموظف يقدم الطلب ← المدير يعتمد ← يُخصم من الرصيد\n• الأرصدة: تخصيص سنوي تلقائي مع قواعد ترحيل وصرف\n• التقويم: عرض إجازات جميع الموظفين على تقويم مرئي\n• التقارير: ملخص الإجازات، الأرصدة، تحليل الاتجاهات";

                // Section 5 - Payroll
                txtSec5.Text = "الرواتب";
                txtSec5Body.Text = "• هيكل الراتب: أساسي + بدل سكن + بدل مواصلات + بدلات أخرى\n• المعالجة الشهرية: حساب تلقائي للراتب مع الحضور والغياب والخصومات\n• قسائم الراتب: طباعة قسيمة تفصيلية لكل موظف\n• التحويلات البنكية: تصدير ملف بنكي لتحويل الرواتب\n• نهاية الخدمة: حساب المستحقات حسب قانون العمل";
                txtPayrollTip.Text = "💡 نصيحة: تأكد من إغلاق الحضور والإجازات قبل معالجة الرواتب لضمان دقة الحسابات.";

                // Section 6 - Shortcuts
                txtSec6.Text = "اختصارات لوحة المفاتيح";
                // Only the descriptions of the seven shortcuts are set here; the key names
                // themselves are not assigned in this method.
                txtK1.Text = "حفظ / الانتقال للحقل التالي";
                txtK2.Text = "حذف السطر المحدد";
                txtK3.Text = "تعديل الخلية المحددة";
                txtK4.Text = "طباعة";
                txtK5.Text = "حفظ البيانات";
                txtK6.Text = "بحث";
                txtK7.Text = "فتح المساعدة";

                // Section 7 - Notices
                txtSec7.Text = "تنبيهات مهمة";
                txtWarn1.Text = "⚠️ احرص على أخذ نسخة احتياطية يومياً. اذهب إلى: الإعدادات ← النسخ الاحتياطي أو فعّل النسخ التلقائي.";
                txtWarn2.Text = "⚠️ لا تشارك كلمة المرور مع أي شخص. كل مستخدم يجب أن يكون له حسابه الخاص بصلاحيات محددة.";
                txtWarn3.Text = "💡 للمساعدة في أي شاشة، اضغط زر المساعدة ❓ لعرض شرح مفصل عن الشاشة الحالية.";

                // Footer
                btnOK.Content = "✓ موافق";
            }
            else
            {
                // Set explicitly rather than left at its default, so the English layout always
                // gets a definite left-to-right direction.
                FlowDirection = FlowDirection.LeftToRight;

                // Header
                txtHeaderTitle.Text = "User Guide";
                txtHeaderSubtitle.Text = "Complete guide for using Work_Hub HR";

                // Section 1 - Quick Start
                txtSec1.Text = "Quick Start";
                txtS1T1.Text = "Company Setup";
                txtS1D1.Text = "Settings → Company → Company Profile: Enter company name, logo, address, and commercial registration.";
                txtS1T2.Text = "Organization Structure";
                txtS1D2.Text = "Employees → Settings: Add departments, job titles, grades, and qualifications.";
                txtS1T3.Text = "Add Employees";
                txtS1D3.Text = "Employees → Management → Add Employee: Enter personal, job, contract, and document information.";
                txtS1T4.Text = "Setup Work Shifts";
                txtS1D4.Text = "Attendance → Settings → Shifts: Define work hours, breaks, and late arrival tolerance.";
                txtS1T5.Text = "Payroll Setup";
                txtS1D5.Text = "Payroll → Settings: Define salary structure, allowance/deduction types, and pay periods.";

                // Section 2 - Employees
                txtSec2.Text = "Employee Management";
                txtSec2Body.Text = "• Add Employee: Employees → Management → Add Employee (personal, job, financial data)\n• Contracts: Link a contract to each employee with start/end dates and salary\n• Documents: Upload and store passport, residence, certificates\n• Career Path: Record promotions, transfers, awards, and warnings\n• Reports: Employee directory, headcount report, contract expiry";

                // Section 3 - Attendance
                txtSec3.Text = "Attendance & Time";
                txtSec3Body.Text = "• Device Ixverention: Attendance → Settings → Devices (ZKTeco, Hikvision)\n• Recording: Automatically from device or manual entry\n• Shifts: Morning, evening, night, flexible - with entry/exit tolerance\n• Overtime: Record extra hours per company rules\n• Reports: Daily, monthly, absence, late arrival, overtime";

                // Section 4 - Leaves
                txtSec4.Text = "Leaves";
                txtSec4Body.Text = "• Leave Types: Annual, sick, emergency, maternity, Hajj, unpaid\n• Request Flow: Employee submits → Manager approves → Balance deducted\n• Balances: Automatic annual allocation with carryover and encashment rules\n• Calendar: View all employee leaves on a visual calendar\n• Reports: Leave summary, balances, trend analysis";

                // Section 5 - Payroll
                txtSec5.Text = "Payroll";
                txtSec5Body.Text = "• Salary Structure: Basic + housing + transport + other allowances\n• Monthly Processing: Auto-calculate salary with attendance, absence, deductions\n• Payslips: Print detailed payslip for each employee\n• Bank Transfers: Export bank file for salary transfers\n• End of Service: Calculate entitlements per labor law";
                txtPayrollTip.Text = "💡 Tip: Make sure attendance and leaves are closed before processing payroll for accurate calculations.";

                // Section 6 - Shortcuts
                txtSec6.Text = "Keyboard Shortcuts";
                txtK1.Text = "Save / Move to next field";
                txtK2.Text = "Delete selected row";
                txtK3.Text = "Edit selected cell";
                txtK4.Text = "Print";
                txtK5.Text = "Save data";
                txtK6.Text = "Search";
                txtK7.Text = "Open help";

                // Section 7 - Notices
                txtSec7.Text = "Important Notices";
                txtWarn1.Text = "⚠️ Make sure to backup daily. Go to: Settings → Backup or enable automatic backup.";
                txtWarn2.Text = "⚠️ Never share your password. Each user must have their own account with specific permissions.";
                txtWarn3.Text = "💡 For help on any screen, press the ❓ help button to view detailed instructions.";

                // Footer
                btnOK.Content = "✓ OK";
                btnFAQ.Content = "❓ FAQ";
            }
        }

        /// <summary>
        /// Wraps a new FAQWindow control in a borderless, transparent, fixed-size 1100 by 750
        /// window and shows it modally. In WPF, AllowsTransparency only works together with
        /// WindowStyle.None; any other style makes showing the window throw. An exception from
        /// building or showing the dialog is caught below and reported instead of reaching the
        /// caller.
        /// </summary>
        private void BtnFAQ_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Open the FAQ window as a dialog
                FAQWindow _ap = new FAQWindow();

                // Create a window to host the FAQ user control
                Window WD = new Window
                {
                    Title = (_language == 0) ? "إضافة عقد جديد" : "Add New Contract",
                    Content = _ap,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };

                // Try to set owner so dialog centers over main window
                try
                {
                    // GetWindow returns null when this control is not inside a window, in which
                    // case no owner is set. A failure inside this inner try is swallowed, so the
                    // dialog still opens, just without an owner.
                    var owner = Window.GetWindow(this);
                    if (owner != null) WD.Owner = owner;
                }
                catch { }

                // Give the control a reference to its host window
                _ap.Tag = WD;

                // ShowDialog blocks until the host window closes, so the click handler returns
                // only after the user leaves the FAQ.
                WD.ShowDialog();
            }
            catch (Exception ex)
            {
                // The message is chosen by the same language code as the page texts, with the
                // exception text appended.
                msgs.Show((_language == 0)
                    ? $"خطأ في فتح الإعدادات: {ex.Message}"
                    : $"Error opening settings: {ex.Message}");
            }
        }

        /// <summary>
        /// Both the close button and the OK button route to ClosePage, so the two behave the same.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            ClosePage();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            ClosePage();
        }

        /// <summary>
        /// Chooses among three ways of leaving the page, depending on what hosts the control.
        /// </summary>
        private void ClosePage()
        {
            // Close this control by removing itself from its parent
            var window = Window.GetWindow(this);
            if (window != null)
            {
                // When the host window is a desktop, its CloseCurrentPage is called, so the host
                // window itself is not closed.
                if (window is desktop desktop)
                {
                    desktop.CloseCurrentPage();
                }
                else
                {
                    // Any other host window, such as a dialog window wrapping this control, is
                    // closed as a whole.
                    window.Close();
                }
            }
            else
            {
                // With no window, the control can only detach itself from a ContentControl parent.
                // If Parent is null or of any other type, nothing happens and the control stays
                // where it is.
                if (Parent is ContentControl contentParent)
                {
                    contentParent.Content = null;
                }
            }
        }

        /// <summary>
        /// ColorConverter parses a hex string into a Color. For example, "#0F172A" has six digits,
        /// so alpha is 255 and the red, green and blue bytes are 0x0F, 0x17 and 0x2A. A malformed
        /// string throws here, which would stop ApplyTheme part way through with only some keys
        /// replaced.
        /// </summary>
        private static SolidColorBrush Brush(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Returns a bare Color instead of a brush because the LinearGradientBrush constructor
        /// takes colours for its two gradient stops.
        /// </summary>
        private static Color Color(string hex) =>
            (Color)ColorConverter.ConvertFromString(hex);
    }
}

/*
 * A help page that shows thirteen fixed FAQ entries in one of two languages and one of two colour
 * themes, and can be closed or can open a support dialog. The constructor reads the language and
 * dark-mode settings from App once, then fills every text element and swaps every themed brush.
 * ApplyTheme is public through IThemeable so a host can re-theme the page later, but the language
 * is applied only at construction. Closing asks the hosting window, or the parent ContentControl,
 * to drop the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class FAQWindow : UserControl, IThemeable
    {
        /// <summary>
        /// Language code read from App.Language: 0 selects right-to-left layout and the Arabic
        /// texts, 1 selects the English texts; any other value also gets the Arabic texts, but laid
        /// out left-to-right.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the theme most recently passed to ApplyTheme, so it stays in step with what the
        /// resources currently show.
        /// </summary>
        private bool _isDarkMode;

        public FAQWindow()
        {
            // Must run first: the named elements such as txtHeaderTitle and headerBorder are only
            // assigned by InitializeComponent, so touching them earlier would fail.
            InitializeComponent();
            // The settings are copied once here; later changes to App.Language are not seen by
            // this instance, while theme changes can still arrive through ApplyTheme.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Replaces the brushes stored under fixed resource keys in this control's own resource
        /// dictionary. Each call creates new brush objects, so elements that look these keys up
        /// dynamically repaint, while anything that captured a brush statically keeps the old
        /// colour. Both branches must set the same keys, or switching themes would leave some keys
        /// holding the previous theme's brush.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                this.Resources["WindowBackgroundBrush"] = Brush("#0F172A");
                this.Resources["CardBackgroundBrush"] = Brush("#1E293B");
                this.Resources["FooterBackgroundBrush"] = Brush("#162032");
                this.Resources["CardBorderBrush"] = Brush("#334155");
                this.Resources["BorderMainBrush"] = Brush("#334155");
                this.Resources["TitleForegroundBrush"] = Brush("#E2E8F0");
                this.Resources["TextForegroundBrush"] = Brush("#94A3B8");
                this.Resources["MutedForegroundBrush"] = Brush("#64748B");
                this.Resources["AccentBrush"] = Brush("#A78BFA");
                this.Resources["ExpanderHeaderBrush"] = Brush("#162032");
                this.Resources["ExpanderBorderBrush"] = Brush("#334155");
                // The five CategoryBg/CategoryFg pairs give each FAQ category its own background
                // and text colour; index n of the background goes with index n of the foreground.
                this.Resources["CategoryBg1"] = Brush("#1E3A5F");
                this.Resources["CategoryBg2"] = Brush("#14532D");
                this.Resources["CategoryBg3"] = Brush("#422006");
                this.Resources["CategoryBg4"] = Brush("#2E1065");
                this.Resources["CategoryBg5"] = Brush("#500724");
                this.Resources["CategoryFg1"] = Brush("#93C5FD");
                this.Resources["CategoryFg2"] = Brush("#86EFAC");
                this.Resources["CategoryFg3"] = Brush("#FDE68A");
                this.Resources["CategoryFg4"] = Brush("#C4B5FD");
                this.Resources["CategoryFg5"] = Brush("#F9A8D4");
                // The header is painted directly rather than through a resource key; an angle of 0
                // makes the gradient run horizontally from the first colour to the second.
                this.headerBorder.Background = new System.Windows.Media.LinearGradientBrush(
                    Color("#6D28D9"), Color("#5B21B6"), 0);
            }
            else
            {
                this.Resources["WindowBackgroundBrush"] = Brush("#F8FAFC");
                this.Resources["CardBackgroundBrush"] = Brush("#FFFFFF");
                this.Resources["FooterBackgroundBrush"] = Brush("#F1F5F9");
                this.Resources["CardBorderBrush"] = Brush("#E2E8F0");
                this.Resources["BorderMainBrush"] = Brush("#CBD5E1");
                this.Resources["TitleForegroundBrush"] = Brush("#1E293B");
                this.Resources["TextForegroundBrush"] = Brush("#475569");
                this.Resources["MutedForegroundBrush"] = Brush("#94A3B8");
                this.Resources["AccentBrush"] = Brush("#8B5CF6");
                this.Resources["ExpanderHeaderBrush"] = Brush("#F8FAFC");
                this.Resources["ExpanderBorderBrush"] = Brush("#E2E8F0");
                this.Resources["CategoryBg1"] = Brush("#EFF6FF");
                this.Resources["CategoryBg2"] = Brush("#F0FDF4");
                this.Resources["CategoryBg3"] = Brush("#FEF3C7");
                this.Resources["CategoryBg4"] = Brush("#F5F3FF");
                this.Resources["CategoryBg5"] = Brush("#FCE7F3");
                this.Resources["CategoryFg1"] = Brush("#2563EB");
                this.Resources["CategoryFg2"] = Brush("#16A34A");
                this.Resources["CategoryFg3"] = Brush("#CA8A04");
                this.Resources["CategoryFg4"] = Brush("#7C3AED");
                this.Resources["CategoryFg5"] = Brush("#DB2777");
                this.headerBorder.Background = new System.Windows.Media.LinearGradientBrush(
                    Color("#8B5CF6"), Color("#7C3AED"), 0);
            }
        }

        /// <summary>
        /// Sets the layout direction and every visible string; it touches only named elements, so a
        /// question or label added to the XAML needs an entry in both branches here.
        /// </summary>
        private void ApplyLanguage()
        {
            // Direction is decided separately from the text branch below, which is why a code
            // other than 0 or 1 yields Arabic text with left-to-right layout.
            this.FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // Only code 1 gets English; the else branch serves 0 and every other value.
            if (_language == 1)
            {
                txtHeaderTitle.Text = "FAQ";
                txtHeaderSubtitle.Text = "Quick answers to the most common questions";

                txtCat1.Text = "General Questions";
                txtCat2.Text = "Attendance & Time";
                txtCat3.Text = "Payroll";
                txtCat4.Text = "Leaves";
                txtCat5.Text = "Backup & Security";

                q1.Text = "What is Work_Hub HR?";
                a1.Text = "A comprehensive HR management system that includes: employee affairs, attendance tracking, leaves, payroll, recruitment, training, performance evaluation, and employee self-service.";

                q2.Text = "How do I start using the system?";
                // Line breaks are embedded with \n so the numbered steps render on separate lines
                // in the answer's text element.
                a2.Text = "1. Enter company data from Settings\n" +
                           "2. Add departments and job titles\n" +
                           "3. Add employees\n" +
                           "4. Set up work shifts and leaves\n" +
                           "5. Start recording attendance";

                q3.Text = "Does the system support Arabic and English?";
                a3.Text = "Yes, the system fully supports both Arabic and English with the ability to switch between them anytime from Settings. All screens and reports support both RTL and LTR directions.";

                q4.Text = "How do I connect a fingerprint device?";
                a4.Text = "Go to: Attendance → Settings → Devices. Add the device by entering the IP address and port. The system supports ZKTeco, Hikvision and other devices. After connecting, you can import data daily or automatically.";

                q5.Text = "How do I set up night shifts?";
                a5.Text = "When creating a shift, enable the 'Night' ✓ option if the shift extends past midnight. Example: 22:00 to 06:00. The system will automatically calculate hours across both days.";

                q6.Text = "Can I enter attendance manually?";
                a6.Text = "Yes, go to: Attendance → Daily Operations → Manual Entry. You can enter check-in and check-out times for any employee with a reason for documentation.";

                q7.Text = "How do I process monthly payroll?";
                a7.Text = "Go to: Payroll → Payroll Processing → Process Payroll. Select the month and year, then click 'Process'. The system automatically calculates: Base salary + Allowances - Deductions - Advances - Insurance.";

                q8.Text = "How do I add an allowance or deduction?";
                a8.Text = "First: Define the allowance/deduction type from Settings (fixed or percentage). Second: Go to Salary Management → Allowances or Deductions and link it to the employee. It will be calculated automatically during payroll processing.";

                q9.Text = "How is end of service calculated?";
                a9.Text = "Go to: Payroll → Payroll Processing → End of Service. Select the employee and termination reason. The system calculates entitlements automatically per Qatar Labor Law: 3 weeks per year of service.";

                q10.Text = "How do I submit a leave request?";
                a10.Text = "From Self Service → Leave Request, or from Leaves → Requests → New Request. Select leave type, dates and number of days. The request goes to the manager for approval automatically.";

                q11.Text = "Is leave balance carried over?";
                a11.Text = "Yes, based on carryover rule settings. Go to: Leaves → Settings → Carryover Rules. You can set the maximum carryover and expiry date for carried-over balance.";

                q12.Text = "How do I take a backup?";
                a12.Text = "Go to: Settings → Backup → Backup Now. Choose the save location and click 'Backup'. You can also schedule automatic daily or weekly backups from 'Backup Schedule'.";

                q13.Text = "I forgot my password, what do I do?";
                a13.Text = "Contact the system administrator to reset your password from: Users → Management → Users List. Or contact technical support for assistance.";

                btnContactSupport.Content = "📞 Contact Support";
                btnOK.Content = "✓ OK";
            }
            else
            {
                txtHeaderTitle.Text = "الأسئلة الشائعة";
                txtHeaderSubtitle.Text = "إجابات سريعة لأكثر الأسئلة شيوعاً";
                btnContactSupport.Content = "📞 اتصل بالدعم";

                txtCat1.Text = "أسئلة عامة";
                txtCat2.Text = "الحضور والانصراف";
                txtCat3.Text = "الرواتب";
                txtCat4.Text = "الإجازات";
                txtCat5.Text = "النسخ الاحتياطي والأمان";

                q1.Text = "ما هو نظام Work_Hub HR؟";
                a1.Text = "نظام متكامل لإدارة الموارد البشرية يشمل: شؤون الموظفين، الحضور والانصراف، الإجازات، الرواتب، التوظيف، التدريب، تقييم الأداء، والخدمة الذاتية للموظفين.";

                q2.Text = "كيف أبدأ باستخدام النظام؟";
                a2.Text = "1. أدخل بيانات الشركة من الإعدادات\n" +
                           "2. أضف الأقسام والمسميات الوظيفية\n" +
                           "3. أضف الموظفين\n" +
                           "4. اضبط ورديات العمل والإجازات\n" +
                           "5. ابدأ بتسجيل الحضور والانصراف";

                q3.Text = "هل يدعم النظام اللغة العربية والإنجليزية؟";
                a3.Text = "نعم، النظام يدعم اللغتين العربية والإنجليزية بالكامل مع إمكانية التبديل بينهما في أي وقت من الإعدادات. جميع الشاشات والتقارير تدعم الاتجاهين RTL و LTR.";

                q4.Text = "كيف أربط جهاز البصمة بالنظام؟";
                a4.Text = "اذهب إلى: الحضور ← الإعدادات ← أجهزة البصمة. أضف الجهاز بإدخال عنوان IP والمنفذ. النظام يدعم أجهزة ZKTeco و Hikvision وغيرها. بعد الربط يمكنك استيراد البيانات يومياً أو تلقائياً.";

                q5.Text = "كيف أضبط الورديات الليلية؟";
                a5.Text = "عند إنشاء الوردية، فعّل خيار 'ليلي' ✓ إذا كانت الوردية تمتد بعد منتصف الليل. مثال: من 22:00 إلى 06:00. النظام سيحسب الساعات تلقائياً عبر اليومين.";

                q6.Text = "هل يمكن إدخال الحضور يدوياً؟";
                a6.Text = "نعم، اذهب إلى: الحضور ← العمليات اليومية ← إدخال يدوي. يمكنك إدخال وقت الحضور والانصراف لأي موظف مع كتابة سبب الإدخال اليدوي للتوثيق.";

                q7.Text = "كيف أعالج الرواتب الشهرية؟";
                a7.Text = "اذهب إلى: الرواتب ← معالجة الرواتب ← معالجة الرواتب. اختر الشهر والسنة ثم اضغط 'معالجة'. النظام يحسب تلقائياً: الراتب الأساسي + البدلات - الخصومات - السلف - التأمينات.";

                q8.Text = "كيف أضيف بدل أو خصم لموظف؟";
                a8.Text = "أولاً: عرّف نوع البدل/الخصم من الإعدادات (ثابت أو نسبة). ثانياً: اذهب لإدارة الرواتب ← البدلات أو الخصومات واربطها بالموظف. ستُحسب تلقائياً عند معالجة الراتب.";

                q9.Text = "كيف أحسب نهاية الخدمة؟";
                a9.Text = "اذهب إلى: الرواتب ← معالجة الرواتب ← نهاية الخدمة. اختر الموظف وسبب الإنهاء. النظام يحسب المستحقات تلقائياً حسب قانون العمل القطري: 3 أسابيع عن كل سنة خدمة.";

                q10.Text = "كيف أقدم طلب إجازة؟";
                a10.Text = "من الخدمة الذاتية ← طلب إجازة، أو من الإجازات ← الطلبات ← طلب جديد. اختر نوع الإجازة والتاريخ وعدد الأيام. الطلب يذهب للمدير للاعتماد تلقائياً.";

                q11.Text = "هل يتم ترحيل رصيد الإجازات؟";
                a11.Text = "نعم، حسب إعدادات قواعد الترحيل. اذهب إلى: الإجازات ← الإعدادات ← قواعد الترحيل. يمكنك تحديد الحد الأقصى للترحيل وتاريخ انتهاء الرصيد المرحّل.";

                q12.Text = "كيف آخذ نسخة احتياطية؟";
                a12.Text = "اذهب إلى: الإعدادات ← النسخ الاحتياطي ← نسخ احتياطي. اختر مكان الحفظ واضغط 'نسخ'. يمكنك أيضاً جدولة النسخ التلقائي يومياً أو أسبوعياً من 'جدولة النسخ'.";

                q13.Text = "نسيت كلمة المرور، ماذا أفعل؟";
                a13.Text = "تواصل مع مدير النظام لإعادة تعيين كلمة المرور من: المستخدمين ← الإدارة ← قائمة المستخدمين. أو تواصل مع الدعم الفني للمساعدة.";

                btnOK.Content = "✓ موافق";
            }
        }

        /// <summary>
        /// Opens the support page as a modal, borderless window and reports any failure in a
        /// message instead of letting it escape the click handler.
        /// </summary>
        private void BtnContactSupport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var page = new ContactSupportWindow();
                // WindowStyle.None with AllowsTransparency and a transparent background lets the
                // hosted page draw its own frame; WPF requires WindowStyle.None whenever
                // AllowsTransparency is true, or it throws. The size is fixed at 1100 by 750 and
                // resizing is turned off.
                var window = new Window
                {
                    Title = _language == 0 ? "إضافة عقد جديد" : "Add New Contract",
                    Content = page,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };

                // Owner is set in its own try so that failing to find or assign a parent still
                // lets the dialog open, just unowned; the empty catch swallows that failure on
                // purpose.
                try
                {
                    var parentWindow = Window.GetWindow(this);
                    if (parentWindow != null)
                    {
                        // Owner has to be assigned before ShowDialog, and it keeps the dialog
                        // centred on and above the FAQ's window and closed along with it.
                        window.Owner = parentWindow;
                    }
                }
                catch { }

                // Hands the page a reference to its host window through Tag, set before showing
                // because ShowDialog does not return until the dialog closes.
                page.Tag = window;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                // Catches errors from creating the page or window and from ShowDialog, and shows
                // the exception message prefixed in the current language.
                msgs.Show(_language == 0
                    ? "خطأ في فتح الإعدادات: " + ex.Message
                    : "Error opening settings: " + ex.Message);
            }
        }

        /// <summary>
        /// The close button and the OK button share ClosePage, so both leave the page the same way.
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
        /// Chooses how to leave the page from where it is hosted: the containing window if there is
        /// one, otherwise its direct ContentControl parent. If neither applies, nothing happens.
        /// </summary>
        private void ClosePage()
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                // When the host window is the desktop type, the page asks it to close the current
                // page instead of closing the whole window; any other window is closed outright.
                if (window is desktop dt)
                    dt.CloseCurrentPage();
                else
                    window.Close();
            }
            else if (this.Parent is ContentControl cc)
            {
                // With no window in reach, the page detaches itself by clearing the parent's
                // content; Parent is the logical parent, so this only works when the page is set
                // directly as that control's Content.
                cc.Content = null;
            }
        }

        // ==================== STATIC HELPERS ====================

        private static System.Windows.Media.SolidColorBrush Brush(string hex)
        {
            // Converts a hex string such as "#RRGGBB" into a new solid brush; a string
            // ColorConverter cannot parse throws, so a mistyped colour fails at theme time rather
            // than silently.
            return new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        }

        private static System.Windows.Media.Color Color(string hex)
        {
            // Same conversion as Brush but returns the bare Color, which the LinearGradientBrush
            // constructor needs for its two stops.
            return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex);
        }
    }
}

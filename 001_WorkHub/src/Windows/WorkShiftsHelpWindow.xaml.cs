/*
 * Presents help for the work-shift settings screen in Arabic or English under a dark or light
 * colour scheme. The constructor loads the markup, writes every title, body and shortcut label for
 * the chosen language, then applies the theme read from App.IsDarkMode. ApplyTheme can be called
 * again on the open window, but the language cannot change after construction. It styles five
 * cards and fills three separate shortcut-description labels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class WorkShiftsHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic; any other value falls through to English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Arabic is the default when the caller passes no language.
        /// </summary>
        public WorkShiftsHelpWindow(int language = 0)
        {
            // Has to run before anything else, since it creates card1 to card5 and all the named
            // text blocks.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Close and OK both dismiss the window with no result.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps the five keyed brushes in the window's resource dictionary. The dark and light
        /// branches must write the same keys so that a later switch replaces each one.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"]   = ToBrush("#1E293B");
                Resources["FooterBackgroundBrush"] = ToBrush("#1E293B");
                Resources["TitleForegroundBrush"]   = ToBrush("#F1F5F9");
                Resources["TextForegroundBrush"]    = ToBrush("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = ToBrush("#F8FAFC");
                // Light cards use the shared Brushes.White instead of a parsed hex colour.
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["TitleForegroundBrush"]   = ToBrush("#1E293B");
                Resources["TextForegroundBrush"]    = ToBrush("#475569");
            }

            // Update card borders dynamically
            var cardBg = _isDarkMode ? ToBrush("#1E293B") : Brushes.White;
            // Local Background values outrank style and resource values, so the five cards follow
            // this brush. It repeats the CardBackgroundBrush colour, and a new card needs its own
            // line here.
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
            card5.Background = cardBg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a fresh brush on each call; an unparsable string makes
        /// ColorConverter throw.
        /// </summary>
        private SolidColorBrush ToBrush(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // Mirrors the whole window's horizontal layout for Arabic reading.
                this.FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة ورديات العمل";
                txtHelpSubtitle.Text = "كيفية استخدام شاشة إعداد ورديات العمل";

                txtCard1Title.Text = "إدخال البيانات الأساسية";
                txtCard1Body.Text = "• أدخل اسم الوردية بالعربي والإنجليزي (مثال: صباحي / Morning)\n• حدد وقت بداية ونهاية الدوام بصيغة HH:mm (مثال: 08:00 - 16:00)\n• حدد أوقات الاستراحة ومدتها بالدقائق\n• يتم الحفظ تلقائياً عند الضغط على Enter";

                txtCard2Title.Text = "إعدادات السماح والساعات";
                txtCard2Body.Text = "• سماح الدخول: عدد دقائق التأخير المسموح بها بدون خصم (مثال: 15 دقيقة)\n• سماح الخروج: عدد دقائق الخروج المبكر المسموح بها (مثال: 10 دقائق)\n• أقل ساعات: الحد الأدنى لساعات العمل اليومية (مثال: 7.5 ساعة)";

                txtCard3Title.Text = "الوردية الليلية والمرنة";
                // The indented continuation line starts with two spaces after a newline so the
                // example sits under its bullet.
                txtCard3Body.Text = "• ليلي ✓: فعّل هذا الخيار إذا كانت الوردية تمتد لما بعد منتصف الليل (مثال: 22:00 - 06:00)\n• مرن ✓: فعّل هذا الخيار إذا كان وقت الدخول غير ثابت\n• عند تفعيل المرن، حدد نطاق الدخول المسموح (مرن من - مرن إلى)\n  مثال: مرن من 07:00 إلى 09:00 (الموظف يختار وقت دخوله)";

                txtCard4Title.Text = "اختصارات لوحة المفاتيح";
                // Only the descriptions are translated; the key names beside them are not set in
                // this method.
                txtKey1.Text = "حفظ والانتقال للحقل/السطر التالي";
                txtKey2.Text = "حذف السطر المحدد";
                txtKey3.Text = "تعديل الخلية المحددة";

                txtCard5Title.Text = "أمثلة على الورديات";
                txtCard5Body.Text = "• صباحي: 07:00 - 15:00 | استراحة 12:00-12:30 | سماح 15 د\n• مسائي: 15:00 - 23:00 | استراحة 19:00-19:30 | سماح 10 د\n• ليلي: 23:00 - 07:00 | استراحة 03:00-03:30 | ليلي ✓\n• مرن: 08:00 - 16:00 | مرن ✓ | مرن من 07:00 إلى 09:00";

                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Work Shifts Help";
                txtHelpSubtitle.Text = "How to use the work shifts settings screen";

                txtCard1Title.Text = "Basic Data Entry";
                txtCard1Body.Text = "• Enter shift name in Arabic and English (e.g. صباحي / Morning)\n• Set start and end time in HH:mm format (e.g. 08:00 - 16:00)\n• Set break times and duration in minutes\n• Auto-saves when pressing Enter";

                txtCard2Title.Text = "Grace Period & Hours Settings";
                txtCard2Body.Text = "• Grace In: Late arrival tolerance in minutes without deduction (e.g. 15 min)\n• Grace Out: Early departure tolerance in minutes (e.g. 10 min)\n• Min Hours: Minimum required daily working hours (e.g. 7.5 hours)";

                txtCard3Title.Text = "Night & Flexible Shifts";
                txtCard3Body.Text = "• Night ✓: Enable if the shift crosses midnight (e.g. 22:00 - 06:00)\n• Flexible ✓: Enable if arrival time is not fixed\n• When Flexible is on, set the allowed arrival range (Flex From - Flex To)\n  e.g. Flex From 07:00 To 09:00 (employee chooses arrival time)";

                txtCard4Title.Text = "Keyboard Shortcuts";
                txtKey1.Text = "Save and move to next field/row";
                txtKey2.Text = "Delete selected row";
                txtKey3.Text = "Edit selected cell";

                txtCard5Title.Text = "Shift Examples";
                // The examples are plain text; this window does not validate or store any of these
                // shift times.
                txtCard5Body.Text = "• Morning: 07:00 - 15:00 | Break 12:00-12:30 | Grace 15 min\n• Evening: 15:00 - 23:00 | Break 19:00-19:30 | Grace 10 min\n• Night: 23:00 - 07:00 | Break 03:00-03:30 | Night ✓\n• Flexible: 08:00 - 16:00 | Flex ✓ | Flex 07:00 to 09:00";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

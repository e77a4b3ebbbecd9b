/*
 * Shows a fixed help window that explains how schedules and shifts are assigned to employees, in
 * Arabic or English and with light or dark colours. The constructor builds the XAML elements,
 * writes the localized text into four cards and the OK button, and then applies the theme taken
 * from App.IsDarkMode. ApplyTheme is public and can run again later. It rewrites the window's
 * resource brushes and the four card backgrounds, while the text is set only once at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    /// <summary>
    /// شاشة مساعدة لإدارة جدول وورديات الموظف
    /// بتشرح الـ UI وطريقة الشغل خطوة بخطوة
    /// </summary>
    public partial class EmployeeSchedulesHelpWindow : Window
    {
        /// <summary>
        /// Selects the text set. 0 means Arabic with right-to-left flow, and every other value
        /// means English with left-to-right flow.
        /// </summary>
        private int _language;
        /// <summary>
        /// Starts as App.IsDarkMode and is replaced by each ApplyTheme call, so it always reflects
        /// the last palette written.
        /// </summary>
        private bool _isDarkMode;

        public EmployeeSchedulesHelpWindow(int language = 0)
        {
            // Has to come before ApplyLanguage and ApplyTheme, since those write to elements such
            // as txtC1Body and card4 that it creates.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close button and the OK button behave identically and simply close the window.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored before the brushes are written so that the card brush chosen below matches
            // the branch taken here.
            _isDarkMode = isDarkMode;
            // Each branch writes all five keys, so switching themes back and forth leaves no brush
            // from the previous palette behind.
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // تحديث خلفيات الكروت لتطابق البنج وايت/الداك
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // All four cards share one brush instance. A card added to the XAML needs its own
            // assignment here, or it keeps the background the XAML gives it.
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Creates a fresh SolidColorBrush from a hex colour string, casting ColorConverter's
        /// object result to Color. An unparseable string throws from the converter.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Any language value except 0 falls through to the English branch, including negative
            // numbers.
            if (_language == 0)
            {
                // Mirrors the entire window for Arabic reading order. The else branch restores
                // left-to-right explicitly.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تخصيص الجداول";
                txtHelpSubtitle.Text = "شرح تعيين الجداول والورديات للموظفين";

                txtC1Title.Text = "الفلترة والبحث";
                // Bullet lines are joined with "\n", so each bullet starts a new line inside the
                // single text block.
                txtC1Body.Text =
                    "• اختر القسم من القائمة لعرض موظفي قسم محدد فقط\n" +
                    "• استخدم خانة البحث للوصول لموظف بالاسم أو الكود\n" +
                    "• زر \"مسح الفلتر\" يعيد عرض كل الموظفين النشطين\n" +
                    "• زر \"تحديث\" يعيد تحميل البيانات من قاعدة البيانات";

                txtC2Title.Text = "التعديل المباشر (حفظ فوري)";
                txtC2Body.Text =
                    "• اضغط مرتين على خلية الجدول أو الوردية لفتح القائمة\n" +
                    "• اختر العنصر المطلوب → الحفظ يتم تلقائياً وفوراً\n" +
                    "• خيار \"— لم يحدد —\" يلغي التعيين الحالي للموظف\n" +
                    "• كل تعديل يُسجَّل في قاعدة البيانات وفي قائمة المزامنة";

                txtC3Title.Text = "التطبيق الجماعي";
                txtC3Body.Text =
                    "• ضع علامة ☑ بجانب الموظفين المراد تعديلهم\n" +
                    "• اختر الجدول الجماعي و/أو الوردية الجماعية من الأسفل\n" +
                    "• اضغط \"تطبيق على المحدد\" → يظهر تأكيد بعدد الموظفين\n" +
                    "• يمكنك تطبيق الجدول والوردية معاً، أو واحد منهما فقط";

                txtC4Title.Text = "الفرق بين الجدول والوردية";
                txtC4Body.Text =
                    "• جدول العمل: أسبوعي كامل (السبت ↔ الجمعة) مع وردية كل يوم وأيام الإجازة\n" +
                    "• الوردية الافتراضية: وردية واحدة لكل أيام العمل (للموظفين بدون جدول)\n" +
                    "• إذا حُدّد كلاهما → الجدول يأخذ الأولوية في الحسابات\n" +
                    "• اترك \"— لم يحدد —\" للموظفين الجدد لحين التعيين";

                // The button caption is localized as well, so the footer matches the card
                // language.
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Keeps the same element set as the Arabic branch, so every named text block gets
                // a value whichever language is chosen.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Employee Schedules Help";
                txtHelpSubtitle.Text = "Assigning schedules and shifts to employees";

                txtC1Title.Text = "Filtering & Search";
                txtC1Body.Text =
                    "• Pick a department from the list to view its employees only\n" +
                    "• Use the search box to find an employee by name or code\n" +
                    "• \"Clear Filter\" button shows all active employees again\n" +
                    "• \"Refresh\" button reloads the data from the database";

                txtC2Title.Text = "Inline Editing (Instant Save)";
                txtC2Body.Text =
                    "• Double-click any schedule or shift cell to open the dropdown\n" +
                    "• Pick the desired item → save happens automatically and instantly\n" +
                    "• \"— Not Set —\" option clears the current assignment\n" +
                    "• Every edit is logged in the database and the sync queue";

                txtC3Title.Text = "Bulk Apply";
                txtC3Body.Text =
                    "• Tick ☑ next to the employees you want to modify\n" +
                    "• Pick the bulk schedule and/or bulk shift from the bottom bar\n" +
                    "• Click \"Apply to Selected\" → confirmation dialog shows the count\n" +
                    "• You can apply both schedule and shift, or just one of them";

                txtC4Title.Text = "Schedule vs Shift Difference";
                txtC4Body.Text =
                    "• Work Schedule: full weekly (Sat ↔ Fri) with per-day shift and off days\n" +
                    "• Default Shift: a single shift used for all working days (no schedule)\n" +
                    "• If both are set → Schedule takes priority in calculations\n" +
                    "• Leave \"— Not Set —\" for new hires until properly assigned";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

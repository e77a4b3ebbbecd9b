/*
 * Shows a static help dialog for the sponsors screen. The constructor writes a title, subtitle, OK
 * button caption and four labeled sections from one of two literal text sets. Language 0 gives
 * Arabic with a right-to-left layout, and anything else gives English with a left-to-right layout.
 * After construction, ApplyTheme may swap five brush resources for dark colors, and either button
 * closes the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class SponsorsHelpWindow : Window
    {
        /// <summary>
        /// Defaults to 0, so calling it with no argument shows the Arabic text.
        /// </summary>
        public SponsorsHelpWindow(int language = 0)
        {
            // Builds the named controls, so the assignments below would fail on null references if
            // they ran before it.
            InitializeComponent();
            // Only the exact value 0 picks Arabic; 1 and any other number give English.
            if (language == 0)
            {
                // Set on the window so that child elements inheriting the direction are mirrored
                // for Arabic.
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - الكفلاء";
                txtSubtitle.Text = "دليل استخدام شاشة الكفلاء";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "ما هو الكفيل؟";
                txtS1.Text = "الكفيل (Sponsor) هو الجهة المرخص لها استقدام العامل أو الموظف. مهم بشكل خاص فى دول الخليج (قطر، السعودية، الإمارات، الكويت، البحرين، عمان).\n\n" +
                    "يُربط كل موظف بكفيل واحد عبر شاشة بيانات الموظف.\n" +
                    "ويحتوى الكفيل على بيانات قانونية مهمة مثل السجل التجارى ورقم الـ Establishment ID للـ WPS.";
                lblS2.Text = "البيانات المطلوبة";
                txtS2.Text = "🔢 الكود — يُولّد تلقائياً عند الإضافة\n" +
                    "📝 الاسم بالعربى/الإنجليزى — اسم الكفيل (الشركة الراعية)\n" +
                    "🆔 رقم الكفيل — Computer Card No / رقم البطاقة الذكية\n" +
                    "📄 السجل التجارى — رقم CR للشركة\n" +
                    "🏢 EID WPS — Establishment ID (مهم لإرسال ملف الـ WPS)\n" +
                    "📞 الهاتف / الموبايل / البريد\n" +
                    "👤 جهة الاتصال — اسم الشخص المسؤول\n" +
                    "📍 العنوان\n" +
                    "📌 ملاحظات";
                lblS3.Text = "الارتباط بالموظفين";
                // The delete and soft-delete rules described in this section and in the tips are
                // text only. This window does not check linked employees or delete anything.
                txtS3.Text = "بعد ما تضيف الكفيل، يتم اختياره من شاشة \"بيانات الموظف\" فى حقل \"الكفيل\".\n\n" +
                    "العمود \"موظفين\" فى الجدول يعرض عدد الموظفين المرتبطين بكل كفيل — مفيد لتتبع الكفلاء النشطين.\n\n" +
                    "⚠️ لا يمكن حذف كفيل إن كان هناك موظفون مرتبطون به — يجب نقل الموظفين إلى كفيل آخر أولاً.";
                lblS4.Text = "نصائح مفيدة";
                txtS4.Text = "💡 الـ EID WPS مطلوب لإرسال ملف WPS لمدد/قطر/الإمارات\n" +
                    "💡 السجل التجارى مفيد للتقارير الرسمية والمراسلات\n" +
                    "💡 رقم الكفيل يستخدم فى تجديد الإقامات والتأشيرات\n" +
                    "💡 خانة البحث تبحث فى الاسم/رقم الكفيل/EID/CR\n" +
                    "💡 الحذف يعمل soft-delete — فتبقى البيانات فى القاعدة لكنها لا تظهر\n" +
                    "💡 يلزم كفيل واحد على الأقل قبل أن تتمكن من ربط موظفين";
            }
            else
            {
                // Keeps the same four labels and sections as the Arabic branch. A section assigned
                // in one branch but not the other would be left unset by this constructor in the
                // other language.
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Sponsors";
                txtSubtitle.Text = "Sponsors screen usage guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "What is a Sponsor?";
                txtS1.Text = "A Sponsor (Kafeel) is the licensed entity that brings employees into the country. Especially important in GCC countries (Qatar, Saudi Arabia, UAE, Kuwait, Bahrain, Oman).\n\n" +
                    "Each employee is linked to one sponsor via the Employee profile.\n" +
                    "Sponsors hold legal data like CR number and Establishment ID for WPS.";
                lblS2.Text = "Required Data";
                txtS2.Text = "🔢 Code — Auto-generated on insert\n" +
                    "📝 Arabic/English Name\n" +
                    "🆔 Sponsor No — Computer Card / Smart Card No\n" +
                    "📄 CR No — Commercial Registration\n" +
                    "🏢 EID WPS — Establishment ID (required for WPS submission)\n" +
                    "📞 Phone / Mobile / Email\n" +
                    "👤 Contact Person\n" +
                    "📍 Address\n" +
                    "📌 Notes";
                lblS3.Text = "Link to Employees";
                txtS3.Text = "After adding a sponsor, it's selectable from the Employee profile in the 'Sponsor' field.\n\n" +
                    "The 'Employees' column in the grid shows count of employees linked to each sponsor — useful for tracking active sponsors.\n\n" +
                    "⚠️ Cannot delete a sponsor with linked employees — must transfer them to another sponsor first.";
                lblS4.Text = "Helpful Tips";
                txtS4.Text = "💡 EID WPS is required for WPS file submission to Mudad/Qatar/UAE\n" +
                    "💡 CR No is useful for official reports and correspondence\n" +
                    "💡 Sponsor No is used in residency/visa renewals\n" +
                    "💡 Search bar searches name/sponsor no/EID/CR\n" +
                    "💡 Delete is a soft-delete — data is retained but hidden\n" +
                    "💡 Need at least one sponsor before linking employees";
            }
        }

        /// <summary>
        /// With false this returns without writing anything, so the window keeps its current
        /// brushes. No path here restores lighter colors.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Writes new brush objects into this window's resources under the same five keys
                // on every dark call. Elements see them only through DynamicResource lookups.
                this.Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Neither button sets DialogResult before closing, so a ShowDialog caller gets false
        /// whichever one is pressed.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();
    }
}

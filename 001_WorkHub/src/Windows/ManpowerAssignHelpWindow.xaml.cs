/*
 * Shows a fixed two-language help dialog for assigning employees to planned positions. It covers
 * the assignment steps, locations and daily hours, transfers and removals, and cost variance. The
 * constructor first lets InitializeComponent create the named elements. It then stores the
 * language code and the app-wide dark-mode flag, fills the texts through ApplyLanguage and sets
 * brushes through ApplyTheme. The language cannot change after construction. The public ApplyTheme
 * can repaint an open window in the other mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ManpowerAssignHelpWindow : Window
    {
        /// <summary>
        /// 0 shows the Arabic texts. Every other value, including negative ones, shows English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Begins as App.IsDarkMode and is replaced on each ApplyTheme call before the card brushes
        /// are chosen from it.
        /// </summary>
        private bool _isDarkMode;

        public ManpowerAssignHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // A new window takes the application's current theme rather than the caller's, so it
            // opens matching the rest of the app.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons just close the window, and no result is passed back.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Both branches overwrite the same five resource keys in the window's own dictionary,
            // so switching modes back and forth leaves no key from the other mode behind.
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
            // In dark mode each card gets its own brush from a separate TB call, while in light
            // mode all three share Brushes.White. In either mode the colour matches
            // CardBackgroundBrush, and setting it here replaces any resource reference from the
            // markup.
            card1.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card2.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card3.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
        }

        /// <summary>
        /// ColorConverter returns an object, which is cast to Color and wrapped in a fresh
        /// SolidColorBrush. A string it cannot parse throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Setting RightToLeft on the window mirrors every child element, because
                // FlowDirection is inherited.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تعيين العمالة";
                txtHelpSubtitle.Text = "ربط الموظفين على الوظائف المخططة";
                txtC1Title.Text = "التعيين";
                txtC1Body.Text = "1. اختر المشروع → تظهر الوظائف المعيّنة\n2. اضغط [👤➕ تعيين موظف]\n3. اختر: الوظيفة من الخطة + الموظف من القائمة\n4. حدد: تاريخ البداية + الراتب الفعلي + البدلات الفعلية\n5. النظام يحسب الفرق تلقائياً:\n   • أخضر = وفّرت (الفعلي أقل من التقديري)\n   • أحمر = تجاوز (الفعلي أكبر)\n\n⚠\uFE0F الوظيفة الواحدة قد يُعيَّن عليها أكثر من موظف\n   (مثلاً: 4 BMS Operators)\n\n📍 المواقع: فلتر «الموقع» يعرض موظفي موقع واحد مع الخانات الشاغرة،\n   والموظف الذي يُعيَّن أثناء الفلتر يأخذ هذا الموقع.\n   للتغيير اضغط خانة «الموقع» في سطر الموظف، ويُحفظ في ملفه.\n   زر ➕ يفتح «مواقع العمل» لإضافة موقع وربطه بالمشروع.\n\n⏱ ساعات/يوم: الرمادي = ساعات الوظيفة من «تخطيط العمالة».\n   اكتب في الخانة ساعات موظف بعينه (أزرق) لتحل محل ساعات وظيفته،\n   وامسحها ليعود إلى ساعات الوظيفة.\n   إضافي/يوم = الساعات − الدوام العادي، وما يزيد عن الساعات\n   يُسجَّل إضافياً معلَّقاً حتى يوافق عليه المدير المباشر.";
                txtC2Title.Text = "النقل بين المشاريع";
                // This card describes two removal paths: the row button for one employee, and a
                // bulk path over ticked rows that offers either deletion or ending the assignment
                // today while keeping the record.
                txtC2Body.Text = "قد يعمل الموظف في مشروع اليوم\nوغداً يُنقل إلى مشروع آخر:\n\n🔄 اضغط زر النقل → اختر المشروع الجديد\n→ النظام يسجل: تاريخ النقل + المشروع الجديد\n→ تتغير الحالة إلى 'منقول' في المشروع القديم\n→ يُنشأ تعيين جديد في المشروع الجديد\n\n🗑\uFE0F الإزالة: زر 🗑\uFE0F في السطر لموظف واحد،\nأو حدّد عدة موظفين بخانة التحديد (أو «تحديد الكل»)\nثم اضغط «إزالة المحددين»، واختر:\n• حذف: أُدخلوا بالخطأ\n• إنهاء التعيين بتاريخ اليوم مع الاحتفاظ بالسجل";
                txtC3Title.Text = "التكلفة";
                // The variance here is budget minus actual, so a 5,000 budget with 5,600 actual
                // gives −600. That adds to Total Exceeded, not Total Saved.
                txtC3Body.Text = "• التقديري: من خطة العمالة (الميزانية)\n• الفعلي: الراتب الحقيقي للموظف المعيّن\n• الفرق: التقديري - الفعلي\n• الوفر الكلي: مجموع الفروق الموجبة\n• التجاوز الكلي: مجموع الفروق السالبة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // The English branch resets the flow to LeftToRight and fills the same elements
                // with the same card layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Manpower Assignment Help";
                txtHelpSubtitle.Text = "Assign employees to planned positions";
                txtC1Title.Text = "Assignment";
                txtC1Body.Text = "1. Select project → shows assigned employees\n2. Click [👤➕ Assign Employee]\n3. Choose: Position from plan + Employee from list\n4. Set: Start date + Actual salary + Actual allowances\n5. System auto-calculates variance:\n   • Green = Saved (actual < budget)\n   • Red = Exceeded (actual > budget)\n\n⚠\uFE0F One position can have multiple employees\n   (e.g., 4 BMS Operators)\n\n📍 Locations: the Location filter shows one site's employees plus vacant slots,\n   and an employee assigned while it is set takes that location.\n   To change it, click the Location cell on the employee's row; it is saved to the employee file.\n   The ➕ button opens Locations to add a site and link it to the project.\n\n⏱ Hrs/Day: grey = the position hours from Manpower Planning.\n   Type an employee's own hours in the cell (blue) to replace his position hours,\n   and clear it to return to the position hours.\n   OT/Day = hours − normal working hours; hours above them\n   are recorded as pending overtime until the direct manager approves them.";
                txtC2Title.Text = "Transfer Between Projects";
                txtC2Body.Text = "An employee can work on Project A today\nand transfer to Project B tomorrow:\n\n🔄 Click transfer → Select new project\n→ System records: transfer date + new project\n→ Status changes to 'Transferred' in old project\n→ New assignment created in new project\n\n🗑\uFE0F Removal: the 🗑\uFE0F button on a row removes one employee,\nor tick several employees (or «Select all»)\nthen click «Remove selected» and choose:\n• Delete: assigned by mistake\n• End the assignment today and keep the record";
                txtC3Title.Text = "Cost";
                txtC3Body.Text = "• Budget: from manpower plan\n• Actual: real salary of assigned employee\n• Variance: Budget - Actual\n• Total Saved: sum of positive variances\n• Total Exceeded: sum of negative variances";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help window for the employee attendance report, in one of two languages and with
 * colours for a light or dark theme. The constructor fills every text block and the OK button in
 * the chosen language, then applies the theme read from App.IsDarkMode. ApplyTheme stays public so
 * the palette can be swapped while the window is open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EmployeeReportHelpWindow : Window
    {
        /// <summary>
        /// Read once by ApplyLanguage. 0 gives Arabic text and a right-to-left layout, and any
        /// other value gives English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the last theme applied. ApplyTheme overwrites it first and then reads it back to
        /// pick the card brush.
        /// </summary>
        private bool _isDarkMode;

        public EmployeeReportHelpWindow(int language = 0)
        {
            // Must run first, because it creates the named elements (txtHelpTitle, card1 and the
            // rest) that ApplyLanguage and ApplyTheme write to.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons just close the window, so the dialog returns no result.
        /// </summary>
        private void BtnClose_Click(object s,RoutedEventArgs e){ Close(); }
        private void BtnOK_Click(object s,RoutedEventArgs e){ Close(); }

        /// <summary>
        /// Replaces the five brushes stored under fixed keys in this window's own resource
        /// dictionary. Each call redefines the whole palette from isDarkMode alone, whatever was
        /// applied before.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if(isDarkMode)
            {
                Resources["WindowBackgroundBrush"]   =TB("#0F172A");
                Resources["CardBackgroundBrush"]     =TB("#1E293B");
                Resources["FooterBackgroundBrush"]   =TB("#1E293B");
                Resources["TitleForegroundBrush"]    =TB("#F1F5F9");
                Resources["TextForegroundBrush"]     =TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"]   =TB("#F8FAFC");
                Resources["CardBackgroundBrush"]     =Brushes.White;
                Resources["FooterBackgroundBrush"]   =TB("#F1F5F9");
                Resources["TitleForegroundBrush"]    =TB("#1E293B");
                Resources["TextForegroundBrush"]     =TB("#475569");
            }
            // The cards get the same brush that CardBackgroundBrush received, assigned directly to
            // each of the three cards.
            var cardBg=_isDarkMode?TB("#1E293B"):Brushes.White;
            card1.Background=cardBg; card2.Background=cardBg; card3.Background=cardBg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on every call. ColorConverter throws on a
        /// string it can't parse, so a bad literal fails when the theme is applied.
        /// </summary>
        SolidColorBrush TB(string hex)=>new(((Color)ColorConverter.ConvertFromString(hex)));

        private void ApplyLanguage()
        {
            // Only 0 selects Arabic. For example, new EmployeeReportHelpWindow(1) and new
            // EmployeeReportHelpWindow(5) both take the English branch.
            if(_language==0)
            {
                // Set on the window itself, so the whole layout mirrors for Arabic. The English
                // branch sets it back to left-to-right, which matters if the window's direction
                // was changed elsewhere.
                FlowDirection=FlowDirection.RightToLeft;
                txtHelpTitle.Text="مساعدة تقرير الموظف";
                txtHelpSubtitle.Text="كيفية استخدام تقرير حضور الموظف";
                txtC1Title.Text="محتوى التقرير";
                txtC1Body.Text="• تقرير تفصيلي لموظف واحد خلال فترة زمنية محددة\n• بطاقة معلومات شخصية: الاسم، الكود، القسم، الوردية\n• 10 بطاقات ملخص: حضور، غياب، تأخير، إجازة، نسبة الحضور، ساعات العمل، إضافي، تأخير، مبكر، خصومات\n• جدول يومي تفصيلي لكل يوم في الفترة";
                txtC2Title.Text="الجدول اليومي";
                txtC2Body.Text="• يعرض كل يوم في الفترة (عمل + عطلات + أسبوعية)\n• الأيام بدون سجل وفي الماضي = غياب\n• عطلات نهاية الأسبوع والعطل الرسمية تظهر بحالتها\n• أعمدة: التاريخ، اليوم، حضور/انصراف، ساعات، تأخير، الحالة";
                txtC3Title.Text="الاستخدام والملاحظات";
                txtC3Body.Text="• اختر الموظف من القائمة (يدعم البحث بالكتابة)\n• حدد الفترة من/إلى ثم اضغط 'إنشاء التقرير'\n• التقرير يُنشأ تلقائياً عند اختيار موظف\n• الخصومات تُجمع من جداول التأخير والانصراف المبكر\n• مثالي للطباعة وإرفاقه بملف الموظف الشهري";
                btnOK.Content="فهمت ✓";
            }
            else
            {
                FlowDirection=FlowDirection.LeftToRight;
                txtHelpTitle.Text="Employee Report Help";
                txtHelpSubtitle.Text="How to use the employee attendance report";
                txtC1Title.Text="Report Content";
                txtC1Body.Text="• Detailed report for a single employee over a date range\n• Personal info card: name, code, department, shift\n• 10 summary cards: present, absent, late, leave, rate, hours, OT, late min, early min, deductions\n• Daily breakdown table for every day in the period";
                txtC2Title.Text="Daily Table";
                txtC2Body.Text="• Shows every day in range (work + holidays + weekends)\n• Past days without record = absent\n• Weekends and public holidays shown with their status\n• Columns: date, day, in/out, hours, late, status";
                txtC3Title.Text="Usage & Notes";
                txtC3Body.Text="• Select employee from dropdown (supports search typing)\n• Set from/to dates then click 'Generate'\n• Report auto-generates when selecting an employee\n• Deductions aggregated from late & early departure tables\n• Ideal for printing and attaching to monthly employee file";
                btnOK.Content="Got it ✓";
            }
        }
    }
}

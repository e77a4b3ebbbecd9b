/*
 * Shows help text for the termination screens in one of two languages and can recolour itself for
 * dark mode. The constructor builds the controls from markup, then fills the flow direction,
 * title, subtitle, OK caption and three heading-and-body pairs from one fixed text set. ApplyTheme
 * is a separate call made after construction and only swaps brushes in the window's own resources;
 * both click handlers just close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TerminationHelpWindow : Window
    {
        /// <summary>
        /// Exactly 0 picks the Arabic right-to-left text and any other value picks English;
        /// isAddMode changes only the title, so (1, true) gives "Help - Termination" and (1, false)
        /// gives "Help - Terminations".
        /// </summary>
        public TerminationHelpWindow(int language = 0, bool isAddMode = false)
        {
            // Has to come first: it creates the named elements such as txtTitle and btnOK, which
            // are null until it runs.
            InitializeComponent();
            if (language == 0)
            {
                // FlowDirection is inherited by child elements, so setting it on the window
                // mirrors the whole layout.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = isAddMode ? "مساعدة - إنهاء الخدمة" : "مساعدة - إنهاء الخدمات";
                txtSubtitle.Text = "دليل استخدام شاشات إنهاء الخدمة";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "نظام إنهاء الخدمات يدير عملية انتهاء علاقة الموظف بالشركة.\n\n6 أنواع إنهاء: استقالة، فصل، انتهاء عقد، تقاعد، اتفاق متبادل، وفاة.\n\nيشمل: فترة الإشعار، التسوية المالية، إخلاء الطرف، وآخر يوم عمل.";
                lblS2.Text = "التسوية المالية";
                txtS2.Text = "التسوية تشمل:\n\n💰 مكافأة نهاية الخدمة (EOS) — حسب قانون العمل\n📅 رصيد الإجازات — الأيام المتبقية\n💵 بدل الإجازات — القيمة المالية للرصيد\n📊 إجمالي التسوية = مكافأة نهاية الخدمة + بدل الإجازات\n\nفترة الإشعار:\n📢 تفعيل الإشعار يُظهر تاريخ ومدة الإشعار\n✅ إخلاء الطرف يؤكد تسليم العهدة";
                lblS3.Text = "نصائح مفيدة";
                txtS3.Text = "💡 كود الإنهاء يُنشأ تلقائياً (TRM-XXXXX)\n💡 إجمالي التسوية يُحسب تلقائياً\n💡 يشمل الموظفين النشطين وغير النشطين\n💡 إرفاق خطاب الاستقالة أو قرار الفصل\n💡 كل نوع يظهر بلون مميز\n💡 النقر المزدوج للتعديل";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = isAddMode ? "Help - Termination" : "Help - Terminations";
                txtSubtitle.Text = "Terminations Module Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "The terminations module manages employee separation from the company.\n\n6 types: Resignation, Dismissal, End of Contract, Retirement, Mutual Agreement, Death.\n\nIncludes: notice period, financial settlement, clearance, and last working day.";
                lblS2.Text = "Financial Settlement";
                txtS2.Text = "Settlement includes:\n\n💰 End of Service (EOS) — Per labor law\n📅 Leave Balance — Remaining days\n💵 Leave Encashment — Monetary value\n📊 Total = EOS + Leave Encashment\n\nNotice Period:\n📢 Enabling notice shows date and duration\n✅ Clearance confirms asset return";
                lblS3.Text = "Helpful Tips";
                txtS3.Text = "💡 Code auto-generated (TRM-XXXXX)\n💡 Total settlement auto-calculated\n💡 Includes active and inactive employees\n💡 Attach resignation or dismissal letters\n💡 Each type color-coded\n💡 Double-click to edit";
            }
        }

        /// <summary>
        /// Writes five dark brushes into this window's Resources; with false nothing is written, so
        /// the current brushes stay as they are. Each string is parsed by ColorConverter and cast
        /// to Color.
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
        /// Close and OK behave the same: the window closes without setting DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

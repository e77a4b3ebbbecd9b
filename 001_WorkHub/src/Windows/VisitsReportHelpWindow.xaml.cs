/*
 * Presents static help for the detailed visits report, switching between two fixed text sets by
 * language code and recolouring for the app's dark or light mode. After the XAML loads, the
 * constructor fills the three cards and the button label once and then applies the palette read
 * from App.IsDarkMode. ApplyTheme is public so the colours of an open window can be changed again
 * later.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class VisitsReportHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic text laid out right to left; every other value means English laid out
        /// left to right. The value is read only while the constructor runs.
        /// </summary>
        private int _language;
        /// <summary>
        /// Updated by each ApplyTheme call and consulted only within it.
        /// </summary>
        private bool _isDarkMode;

        public VisitsReportHelpWindow(int language = 0)
        {
            // This has to precede the other steps because it builds txtHelpTitle, btnOK and card1
            // to card3, which are null until then.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// Close and OK both just close the window and return nothing to the caller.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // The window-level resource keys are overwritten on every call, so calling ApplyTheme
            // twice with the same flag is harmless apart from allocating new brushes.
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
            // Gives each card a direct background matching the card resource brush; this local
            // value takes precedence over any style or resource setting in the XAML.
            var c = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = c; card2.Background = c; card3.Background = c;
        }

        /// <summary>
        /// Converts a "#RRGGBB" text into a freshly allocated brush; an invalid string makes the
        /// conversion throw.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only the value 0 gives Arabic; any other value, including negative ones, falls to
            // the English branch.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير الزيارات";
                txtHelpSubtitle.Text = "شرح التقرير التفصيلي للزيارات";
                txtC1Title.Text = "ماذا يعرض التقرير؟";
                txtC1Body.Text = "• سطر واحد لكل زيارة بكل تفاصيلها\n• الكود + التاريخ + المندوب + العميل\n• نوع الزيارة (بيع، تحصيل، صيانة...)\n• وقت الوصول والمغادرة + المدة بالدقائق\n• عدد المهام المنجزة من الإجمالي\n• حالة الزيارة بألوان مميزة";
                txtC2Title.Text = "الفلاتر المتاحة (5 فلاتر)";
                txtC2Body.Text = "• 📅 الفترة الزمنية (من - إلى)\n• 👤 المندوب (الكل أو مندوب محدد)\n• 🏷\uFE0F نوع الزيارة (الكل أو نوع محدد)\n• 📊 الحالة (مكتملة / جارية / مخططة / ملغية)\n• يمكن دمج عدة فلاتر معاً للتدقيق";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• Dashboard يعرض: إجمالي + مكتملة + جارية + مخططة + متوسط المدة + ملغية\n• مرتب تنازلياً حسب التاريخ ثم وقت الوصول\n• المهام تظهر بصيغة 'منجز/إجمالي' مثل 3/5\n• مثالي للمتابعة اليومية أو الأسبوعية";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Visits Report Help";
                txtHelpSubtitle.Text = "Detailed visit records report";
                txtC1Title.Text = "What does it show?";
                txtC1Body.Text = "• One row per visit with full details\n• Code + Date + Rep + Client\n• Visit type (Sale, Collection, Maintenance...)\n• Arrival/departure times + duration in minutes\n• Tasks completed from total\n• Visit status with color indicators";
                txtC2Title.Text = "Available Filters (5 filters)";
                txtC2Body.Text = "• 📅 Date range (from - to)\n• 👤 Rep (all or specific)\n• 🏷\uFE0F Visit type (all or specific)\n• 📊 Status (Completed / In Progress / Planned / Cancelled)\n• Multiple filters can be combined for precision";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Dashboard shows: Total + Completed + In Progress + Planned + Avg Duration + Cancelled\n• Sorted by date then arrival time descending\n• Tasks shown as 'done/total' like 3/5\n• Ideal for daily or weekly follow-up";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help page about client visits in Arabic or English, in a light or dark palette.
 * The constructor loads the XAML layout, stores the language code and reads the app-wide dark-mode
 * flag. It then fills every text element through ApplyLanguage and colours the window through
 * ApplyTheme. ApplyTheme is public, so a caller can switch the palette later while the window is
 * open. There is no data access: all texts are hard-coded, and both buttons only close the window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ClientVisitsHelpWindow : Window
    {
        /// <summary>
        /// Language code fixed at construction: 0 selects Arabic, and any other value selects
        /// English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Current palette flag. It is copied from App.IsDarkMode in the constructor and replaced
        /// on each ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public ClientVisitsHelpWindow(int language = 0)
        {
            // This must run first, because it creates the named elements such as txtHelpTitle and
            // card1. ApplyLanguage and ApplyTheme would hit null references if they ran earlier.
            InitializeComponent();
            _language = language;
            // The flag is read once here, so the window does not follow a later change of
            // App.IsDarkMode unless someone calls ApplyTheme.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The header close button and the footer OK button behave identically, and neither sets
        /// DialogResult before closing.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the five window-level resource brushes for the requested palette, then assigns
        /// the card colour straight to the four named cards. Repeated calls are harmless because
        /// each call overwrites every value it sets.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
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
                // The built-in white brush is a shared instance, while each TB call below creates
                // a new brush.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // This is the same colour as CardBackgroundBrush, chosen again from the stored flag so
            // that card1 to card4 get it directly.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg;
            card3.Background = cardBg; card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" literal into a new SolidColorBrush. ColorConverter throws on a
        /// malformed string, so every literal passed here must be a valid colour.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the window's flow direction together with all titles, bodies and the OK caption, so
        /// the layout mirrors for Arabic and reads left to right for English.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة زيارات العملاء";
                txtHelpSubtitle.Text = "شرح تسجيل ومتابعة زيارات المندوبين";
                txtC1Title.Text = "كيف تعمل الزيارة؟";
                // Each card body is one string, with bullets separated by \n line breaks.
                txtC1Body.Text = "• اختر المندوب → تظهر قائمة عملائه\n• اختر العميل ونوع الزيارة والتاريخ\n• سجّل وقت الوصول (Check-in) عند بداية الزيارة\n• سجّل وقت المغادرة (Check-out) عند الانتهاء\n• كل زيارة لها كود تلقائي (CV-00001)";
                txtC2Title.Text = "المدة والتوقيت";
                txtC2Body.Text = "• المدة تُحسب تلقائياً = المغادرة - الوصول (بالدقائق)\n• أدخل الوقت بصيغة HH:MM (مثال: 09:30)\n• الجدول يحفظ إحداثيات GPS للوصول والمغادرة\n• متوسط المدة يظهر في لوحة المؤشرات";
                txtC3Title.Text = "حالات الزيارة";
                txtC3Body.Text = "• 📋 مخططة: الزيارة مجدولة ولم تبدأ بعد\n• 🔄 جارية: المندوب وصل (check-in بدون check-out)\n• ✅ مكتملة: المندوب غادر (check-in + check-out)\n• ❌ ملغية: تم إلغاء الزيارة\n\nالحالة تتغير تلقائياً عند إدخال الأوقات";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• لا يمكن حذف زيارة مرتبطة بمهام\n• المهام تُضاف من شاشة 'مهام الزيارة' المنفصلة\n• الزيارات تُحتسب في أهداف المندوب الشهرية\n• استخدم الفلتر لعرض زيارات مندوب أو فترة محددة\n\n📝 متابعة المندوب (من التطبيق):\n• الوقت المخطط، مرحلة الصفقة، القيمة المتوقعة، ما تم، الخطوة القادمة، موعد المتابعة — يملؤها المندوب من شاشة «زياراتي» ويمكن تعديلها هنا\n• «مفكرة المندوب» بنود يكتبها المندوب لنفسه مع تذكير على جهازه — تُعرض هنا للاطلاع فقط\n• عمود «المفكرة» = المنجز/الإجمالي من بنود المفكرة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Every value other than 0, including negative ones, falls through to English.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Client Visits Help";
                txtHelpSubtitle.Text = "Recording and tracking rep visits";
                txtC1Title.Text = "How Visits Work";
                txtC1Body.Text = "• Select rep → their client list appears\n• Choose client, visit type, and date\n• Record arrival time (Check-in) when visit starts\n• Record departure time (Check-out) when done\n• Each visit gets an auto-code (CV-00001)";
                txtC2Title.Text = "Duration & Timing";
                txtC2Body.Text = "• Duration auto-calculated = departure - arrival (minutes)\n• Enter time as HH:MM (e.g., 09:30)\n• GPS coordinates stored for check-in and check-out\n• Average duration shown in dashboard";
                txtC3Title.Text = "Visit Statuses";
                txtC3Body.Text = "• 📋 Planned: Visit scheduled, not started\n• 🔄 In Progress: Rep arrived (check-in without check-out)\n• ✅ Completed: Rep departed (both times recorded)\n• ❌ Cancelled: Visit cancelled\n\nStatus changes automatically when times are entered";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Cannot delete visits linked to tasks\n• Tasks are added from separate 'Visit Tasks' screen\n• Visits count toward rep's monthly targets\n• Use filters to view specific rep or date range\n\n📝 Rep follow-up (from the mobile app):\n• Planned time, deal stage, expected value, outcome, next step and follow-up date are filled by the rep in 'My Visits' and can be edited here\n• 'Rep's Notebook' holds items the rep writes for themselves with device reminders — shown here read-only\n• The 'Notebook' column shows done/total notebook items";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

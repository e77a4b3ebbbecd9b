/*
 * Shows fixed help text about visit types and their GPS option. It uses the same layout and flow
 * as VisitTasksHelpWindow: InitializeComponent, then language, then theme from App.IsDarkMode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class VisitTypesHelpWindow : Window
    {
        /// <summary>
        /// This is read only by ApplyLanguage. A value of 0 gives Arabic right-to-left, and
        /// anything else gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// InitializeComponent has to run first, because the later calls write to txtHelpTitle,
        /// card1 and the other named elements.
        /// </summary>
        public VisitTypesHelpWindow(int language = 0) { InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode; ApplyLanguage(); ApplyTheme(_isDarkMode); }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// Both buttons only close the window, so callers cannot tell how it was dismissed.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// This can be called again after construction to switch palettes. Both modes replace all
        /// five brush keys, and light mode uses Brushes.White for cards.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) { Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1"); }
            else { Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569"); }
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // card1, card2 and card3 get the same colour as CardBackgroundBrush, set on each
            // element directly.
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
        }
        /// <summary>
        /// Each call returns a fresh brush, so the same hex used twice gives two separate objects.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            // Any language value other than 0 falls through to the English branch.
            if (_language == 0)
            {
                // FlowDirection is inherited by every child element, so this one setting mirrors
                // the whole window for right-to-left text.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أنواع الزيارات"; txtHelpSubtitle.Text = "شرح أنواع زيارات المندوبين";
                txtC1Title.Text = "ما هي أنواع الزيارات؟";
                // The VT-0001 code format and the linked visit counts are only described here;
                // nothing in this window produces them.
                txtC1Body.Text = "• تحدد طبيعة زيارة المندوب للعميل\n• أمثلة: بيع، تحصيل، صيانة، عرض منتج، متابعة، توصيل\n• كل نوع له كود تلقائي (VT-0001) واسم ولون مميز\n• عدد الزيارات المرتبطة يُحسب تلقائياً";
                txtC2Title.Text = "خيار GPS";
                txtC2Body.Text = "• 'يتطلب GPS' يفرض تسجيل موقع المندوب عند الزيارة\n• مفيد لزيارات البيع والتوصيل والصيانة\n• يمكن إيقافه للمتابعات الهاتفية أو الاستطلاعات\n• يساعد في التحقق من وصول المندوب فعلياً للعميل";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• لا يمكن حذف نوع مرتبط بزيارات\n• استخدم 'غير نشط' لإيقاف نوع بدون حذفه\n• اللون يظهر في تقارير الزيارات لتمييز الأنواع\n• يمكن إضافة أنواع جديدة حسب طبيعة عملك";
                // Both branches set the OK caption, so it always matches the chosen language.
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Visit Types Help"; txtHelpSubtitle.Text = "Understanding visit types";
                txtC1Title.Text = "What are Visit Types?";
                txtC1Body.Text = "• Define the nature of a rep's visit to a client\n• Examples: Sale, Collection, Maintenance, Demo, Follow-up, Delivery\n• Each type has an auto-code (VT-0001), name, and color\n• Linked visit count is calculated automatically";
                txtC2Title.Text = "GPS Option";
                txtC2Body.Text = "• 'Requires GPS' enforces location logging during visits\n• Useful for sales, delivery, and maintenance visits\n• Can be disabled for phone follow-ups or surveys\n• Helps verify the rep actually visited the client";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Cannot delete types linked to visits\n• Use 'Inactive' to disable without deleting\n• Color appears in visit reports for type distinction\n• Add custom types based on your business needs";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

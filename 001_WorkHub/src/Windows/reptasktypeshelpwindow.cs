/*
 * Presents a static bilingual help window about rep task types, covering what they are, their
 * photo and signature requirements, and usage tips. The constructor loads the texts once for the
 * requested language, then applies the current application theme. Colours are set by swapping five
 * brushes in the window's own resources and by setting the three cards directly. The two buttons
 * only close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class RepTaskTypesHelpWindow : Window
    {
        /// <summary>
        /// Chosen at construction: 0 is Arabic, anything else is English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Default 0 opens the Arabic, right-to-left version.
        /// </summary>
        public RepTaskTypesHelpWindow(int language = 0)
        {
            // Builds the XAML elements first; the text and colour assignments below need them to
            // exist.
            InitializeComponent();
            _language = language;
            // Takes the global theme as it is at creation; afterwards only ApplyTheme changes it.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Identical to BtnClose_Click.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Public, so an open window can be switched to the other theme; each call rebuilds every
        /// brush.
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
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Repeats the CardBackgroundBrush choice, white when light, so the three cards get it
            // as a direct value.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
        }

        /// <summary>
        /// Parses a hex colour such as "#0F172A" into a fresh opaque brush; invalid text throws
        /// from the converter.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Fills every caption and sets the flow direction; it is called only once, from the
        /// constructor.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic needs right-to-left so the cards and bullets read from the right.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أنواع مهام المندوب";
                txtHelpSubtitle.Text = "شرح المهام التي ينجزها المندوب أثناء الزيارة";

                txtC1Title.Text = "ما هي مهام المندوب؟";
                txtC1Body.Text = "• تحدد الأنشطة التي يقوم بها المندوب أثناء زيارة العميل\n• أمثلة: عرض منتج، تسليم فاتورة، تحصيل مبلغ، أخذ طلبية\n• كل نوع له كود تلقائي (RTT-0001) واسم عربي/إنجليزي\n• عدد مرات الاستخدام يُحسب تلقائياً من الزيارات";

                txtC2Title.Text = "متطلبات التوثيق";
                txtC2Body.Text = "• 📷 يتطلب صورة: المندوب يلتقط صورة كإثبات (رفوف، تركيب، استبدال)\n• ✍\uFE0F يتطلب توقيع: العميل يوقّع كإثبات استلام (فاتورة، تحصيل، عقد)\n• يمكن تفعيل كلاهما أو أحدهما أو بدون\n• يساعد في ضمان جودة العمل والتوثيق";

                txtC3Title.Text = "نصائح";
                // The rule that a used type cannot be deleted is only stated here; this window
                // enforces nothing.
                txtC3Body.Text = "• لا يمكن حذف نوع مستخدم في مهام زيارات\n• استخدم 'غير نشط' لإيقاف نوع بدون حذفه\n• أنشئ أنواع محددة بدل عامة (مثلاً 'تحصيل شيك' بدل 'تحصيل')\n• المتطلبات تظهر للمندوب في تطبيق الزيارات";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Rep Task Types Help";
                txtHelpSubtitle.Text = "Tasks performed by reps during visits";

                txtC1Title.Text = "What are Rep Tasks?";
                txtC1Body.Text = "• Define activities reps perform during client visits\n• Examples: Product demo, Invoice delivery, Collection, Take order\n• Each type has an auto-code (RTT-0001) and bilingual name\n• Usage count is calculated automatically from visits";

                txtC2Title.Text = "Documentation Requirements";
                // Mirrors the Arabic requirements card; edit both branches together.
                txtC2Body.Text = "• 📷 Requires Photo: Rep captures proof photo (shelves, installation, exchange)\n• ✍\uFE0F Requires Signature: Client signs as receipt proof (invoice, payment, contract)\n• Both, either, or none can be enabled\n• Ensures work quality and documentation";

                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Cannot delete types used in visit tasks\n• Use 'Inactive' to disable without deleting\n• Create specific types instead of generic ones\n• Requirements appear to reps in the visits app";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

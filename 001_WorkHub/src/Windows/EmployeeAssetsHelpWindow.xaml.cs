/*
 * Shows a help window for the employee asset custody page, in Arabic or English. The constructor
 * fills all text through ApplyLanguage, reads the app-wide dark-mode flag, and applies the
 * matching theme itself, so callers need not call ApplyTheme. ApplyTheme swaps five resource
 * brushes and also paints four card elements directly, using the brush-building helper TB.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    /// <summary>مساعدة صفحة تسليم العهد للموظفين (عربي/إنجليزي، وضع فاتح/داكن)</summary>
    public partial class EmployeeAssetsHelpWindow : Window
    {
        /// <summary>
        /// Read only by ApplyLanguage: 0 means Arabic, any other value English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Starts from App.IsDarkMode and is overwritten by every ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The order matters. InitializeComponent creates the named elements, ApplyLanguage fills
        /// their text, and ApplyTheme then sets the resource brushes and the four card backgrounds.
        /// </summary>
        public EmployeeAssetsHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e)    => Close();

        /// <summary>
        /// Can also be called again later to switch theme. Each call rewrites both the resource
        /// entries and the cards, so switching back and forth works either way.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"]  = TB("#F1F5F9");
                Resources["TextForegroundBrush"]   = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // Brushes.White is a shared predefined brush, not a new instance like those TB
                // returns.
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]  = TB("#1E293B");
                Resources["TextForegroundBrush"]   = TB("#475569");
            }
            // The cards get a local Background value each time. A local value takes precedence
            // over any resource reference on that property, so a later change to
            // CardBackgroundBrush alone would not reach these four cards. The values match
            // CardBackgroundBrush in each branch.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a colour string and returns a new SolidColorBrush. Each call builds a separate
        /// brush, even for the same string.
        /// </summary>
        private SolidColorBrush TB(string hex)
        {
            var color = (Color)ColorConverter.ConvertFromString(hex)!;
            return new SolidColorBrush(color);
        }

        private void ApplyLanguage()
        {
            // Sets FlowDirection and every text element per language. Both branches assign the
            // same elements, including btnOK.Content, so each language shows its own button
            // caption.
            if (_language == 0) // عربي — الاتجاه من اليمين لليسار
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة عهدة الأصول";
                txtHelpSubtitle.Text = "دليل تسليم ومتابعة أصول الموظفين";

                txtC1Title.Text = "ما عهدة الأصول؟";
                txtC1Body.Text  = "• تسجيل الأصول التي فى عهدة كل موظف (لاب توب، موبايل، خط، سيارة...)\n• ولكل أصل حالة: فى العهدة أو تم التسليم\n• وتساعد على متابعة الأصول قبل سفر الموظف أو إنهاء خدمته";

                txtC2Title.Text = "تسليم أصل للموظف";
                txtC2Body.Text  = "• اختر الموظف + اكتب اسم الأصل + نوعه\n• الرقم التسلسلى وتاريخ التسليم اختيارى\n• زر '💾 حفظ' يسجّل الأصل فى عهدة الموظف\n• زر '➕ جديد' يفرّغ النموذج";

                txtC3Title.Text = "استلام الأصل والحالات";
                txtC3Body.Text  = "• زر '✅ تسليم' يسجّل استلام الأصل من الموظف\n• وتتغير الحالة من 'فى العهدة' إلى 'تم التسليم' مع التاريخ\n• وزر '🗑️' لحذف سجل الأصل";

                txtC4Title.Text = "الربط بطلب الإجازة";
                txtC4Body.Text  = "• عند طلب إجازة سفر ينبّه النظام إن كانت للموظف أصول فى العهدة\n• ويمكن للمدير طلب تسليم العهدة أو منح استثناء\n• وكذلك ينبّه إن كانت عليه سلف أو قروض مفتوحة";

                btnOK.Content = "فهمت ✓";
            }
            else // إنجليزي
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Asset Custody Help";
                txtHelpSubtitle.Text = "Guide to assigning and tracking employee assets";

                txtC1Title.Text = "What is Asset Custody?";
                txtC1Body.Text  = "• Records assets held by each employee (laptop, mobile, SIM, car...)\n• Each asset has a status: In Custody or Returned\n• Helps track assets before an employee travels or leaves";

                txtC2Title.Text = "Assign an Asset";
                txtC2Body.Text  = "• Select employee + enter asset name + type\n• Serial number and assigned date are optional\n• '💾 Save' records the asset in the employee's custody\n• '➕ New' clears the form";

                txtC3Title.Text = "Returning Assets & Statuses";
                txtC3Body.Text  = "• '✅ Return' records that the asset was handed back\n• Status changes from 'In Custody' to 'Returned' with date\n• '🗑️' deletes the asset record";

                txtC4Title.Text = "Link with Leave Requests";
                txtC4Body.Text  = "• On a travel leave request, the system warns if the employee has assets in custody\n• The manager can request return or grant an exception\n• It also warns about open salary advances or loans";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

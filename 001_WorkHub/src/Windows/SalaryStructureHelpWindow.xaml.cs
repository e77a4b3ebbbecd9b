/*
 * Shows a four-card help window for the salary structure screen, in Arabic right-to-left for
 * language code 0 and in English left-to-right otherwise. After the markup loads, the constructor
 * keeps the language code, copies App.IsDarkMode, fills the texts through ApplyLanguage and then
 * applies colours through ApplyTheme. ApplyTheme rewrites both the brush resources and the four
 * card backgrounds, so calling it again swaps the theme; the texts are set only once. The close
 * and OK buttons each just close the window.
 */
using System.Windows;
using System.Windows.Media;
namespace Work_Hub.Windows
{
    public partial class SalaryStructureHelpWindow : Window
    {
        /// <summary>
        /// Read only by ApplyLanguage: 0 means Arabic, and any other value means English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Starts from App.IsDarkMode and then tracks the argument of each ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public SalaryStructureHelpWindow(int language = 0)
        {
            // Must come first, since ApplyLanguage and ApplyTheme write to txtC4Body, card4 and
            // other named elements that exist only after loading.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Header close and OK behave the same: close with no DialogResult set.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored before the branch so the card colour below uses the new mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // These entries live in this window's own Resources, so the change stays local to
                // this window. Elements referring to the keys dynamically repaint at once.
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

            // Matches the CardBackgroundBrush chosen above and is pushed onto all four cards
            // directly; in light mode they share the single Brushes.White instance.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = bg;
            card2.Background = bg;
            card3.Background = bg;
            card4.Background = bg;
        }

        /// <summary>
        /// Builds a new brush from a "#RRGGBB" string each call, and throws if ColorConverter
        /// cannot parse the string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Right-to-left is set before the Arabic strings so the card layout mirrors as
                // well.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة هيكل الرواتب";
                txtHelpSubtitle.Text = "دليل إعداد هياكل ومكونات الرواتب";

                txtC1Title.Text = "المكونات الأساسية";
                txtC1Body.Text = "• الاسم بالعربي والإنجليزي: تعريف الهيكل بلغتين\n• الكود يتولد تلقائياً عند الإضافة\n• كل هيكل يحدد توزيع الراتب الإجمالي على مكوناته\n• يمكن تفعيل أو تعطيل أي هيكل";

                txtC2Title.Text = "النسب والبدلات";
                // The text asks for the five percentages to total 100%. Its Saudi example, 50 + 25
                // + 10 + 10 + 5, does sum to 100.
                txtC2Body.Text = "• الراتب الأساسي %: النسبة الأساسية من إجمالي الراتب\n• بدل السكن %: نسبة بدل السكن\n• بدل النقل %: نسبة بدل المواصلات\n• بدل الطعام %: نسبة بدل الطعام\n• بدلات أخرى %: أي بدلات إضافية\n• مجموع النسب يجب أن يساوي 100%";

                txtC3Title.Text = "أمثلة عملية";
                txtC3Body.Text = "• هيكل قطر: أساسي 60% + سكن 25% + نقل 10% + أخرى 5%\n• هيكل السعودية: أساسي 50% + سكن 25% + نقل 10% + طعام 10% + أخرى 5%\n• هيكل الإمارات: أساسي 60% + سكن 30% + نقل 10%\n• يمكن إنشاء عدة هياكل حسب الدول أو المستويات الوظيفية";

                txtC4Title.Text = "الطباعة والتقارير";
                txtC4Body.Text = "• 🖨️ طباعة: يطبع قائمة جميع الهياكل مع نسبها\n• 🗑️ حذف: يحذف الهيكل المحدد بعد التأكيد\n• 🔄 تحديث: يعيد تحميل البيانات من قاعدة البيانات\n• 🔍 بحث: يبحث بالاسم العربي أو الإنجليزي أو الكود";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Any non-zero language code resets to left-to-right and fills English text
                // matching the Arabic branch section by section.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Salary Structure Help";
                txtHelpSubtitle.Text = "Guide to setting up salary structures & components";

                txtC1Title.Text = "Basic Components";
                txtC1Body.Text = "• Arabic & English names: Define the structure in both languages\n• Code is auto-generated when adding a new structure\n• Each structure defines how total salary is distributed\n• Structures can be activated or deactivated";

                txtC2Title.Text = "Percentages & Allowances";
                txtC2Body.Text = "• Basic Salary %: Core salary percentage of total\n• Housing %: Housing allowance percentage\n• Transport %: Transportation allowance percentage\n• Food %: Food allowance percentage\n• Other %: Any additional allowances\n• Total percentages should equal 100%";

                txtC3Title.Text = "Practical Examples";
                txtC3Body.Text = "• Qatar Structure: Basic 60% + Housing 25% + Transport 10% + Other 5%\n• Saudi Structure: Basic 50% + Housing 25% + Transport 10% + Food 10% + Other 5%\n• UAE Structure: Basic 60% + Housing 30% + Transport 10%\n• Create multiple structures per country or job level";

                txtC4Title.Text = "Printing & Reports";
                txtC4Body.Text = "• 🖨️ Print: Prints all structures with their percentages\n• 🗑️ Delete: Removes selected structure after confirmation\n• 🔄 Refresh: Reloads data from the database\n• 🔍 Search: Search by Arabic/English name or code";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

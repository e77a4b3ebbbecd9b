/*
 * Help dialog for the rep clients screen that fills three cards with guidance in Arabic or English
 * and colors them for light or dark mode. The constructor takes the language code, which defaults
 * to 0 (Arabic), reads the mode from App.IsDarkMode, and applies the text before the theme.
 * ApplyTheme is public, so a caller can switch an open window between palettes. It swaps brushes
 * in the window's own resource dictionary and also paints the cards directly. Both buttons only
 * close the window.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class RepClientsHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic and any other value English. It is set only in the constructor, so
        /// changing the language means opening a new window.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the mode last passed to ApplyTheme; the constructor seeds it from App.IsDarkMode.
        /// </summary>
        private bool _isDarkMode;

        public RepClientsHelpWindow(int language = 0)
        {
            // Must run before ApplyLanguage and ApplyTheme, because card1 to card3 and the text
            // blocks are null until the XAML is loaded.
            InitializeComponent();
            _language     = language;
            _isDarkMode   = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e)    => Close();

        /// <summary>
        /// Replaces five brush keys in this window's Resources. Elements that reference these keys
        /// through DynamicResource repaint at once, while StaticResource references keep the brush
        /// they resolved at load.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored before cardBg is computed below, so the card color follows the argument and
            // not the value from construction.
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
                // Light cards use the shared, frozen Brushes.White instead of a new brush per
                // call.
                Resources["CardBackgroundBrush"]   = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]  = TB("#1E293B");
                Resources["TextForegroundBrush"]   = TB("#475569");
            }
            // Assigning Background gives each card a local value, which outranks style setters.
            // The cards therefore take the new color whether or not their XAML refers to
            // CardBackgroundBrush.
            var cardBg = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
        }

        /// <summary>
        /// Builds a new SolidColorBrush from a literal such as "#0F172A".
        /// ColorConverter.ConvertFromString returns an object, hence the cast to Color; it throws
        /// on text it cannot parse, and every caller here passes a fixed hex literal.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// One branch per language, each setting the same seven elements; text added to one branch
        /// must be mirrored in the other. This window sets no Title, unlike the route tracking help
        /// window.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // RightToLeft mirrors the whole window for the Arabic text; the English branch
                // sets LeftToRight explicitly.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة عملاء المندوب";
                txtHelpSubtitle.Text = "شرح إدارة عملاء المندوبين";
                txtC1Title.Text = "كيف يعمل النظام؟";
                txtC1Body.Text  = "• اختر المندوب أولاً من القائمة العلوية ثم أضف عملاءه\n" +
                                  "• كل عميل له كود تلقائي (RC-00001) واسم عربي/إنجليزي\n" +
                                  "• العميل مربوط بمندوب واحد ومنطقة جغرافية\n" +
                                  "• عدد الزيارات وآخر زيارة يُحسبان تلقائياً\n" +
                                  "• الجدول يحفظ إحداثيات GPS للعميل (للاستخدام المستقبلي)";
                txtC2Title.Text = "الأولوية والحالة";
                // The blank line (\n\n) splits one card into two lists, the four priorities first
                // and then the four client statuses.
                txtC2Body.Text  = "• ⭐ VIP: عميل مهم جداً — أولوية قصوى في الزيارات\n" +
                                  "• 🔴 عالية: يحتاج زيارات متكررة\n" +
                                  "• 🟢 عادية: جدول زيارات طبيعي\n" +
                                  "• 🔵 منخفضة: زيارات أقل\n\n" +
                                  "حالات العميل:\n" +
                                  "• ✅ نشط: عميل حالي\n" +
                                  "• 🎯 محتمل: عميل مرتقب\n" +
                                  "• ⏸\uFE0F متوقف: توقف مؤقتاً\n" +
                                  "• ❌ مفقود: خسرنا العميل";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text  = "• لا يمكن حذف عميل مرتبط بزيارات\n" +
                                  "• الأولوية تحدد ترتيب العملاء في جدول الزيارات\n" +
                                  "• يمكن نقل عميل لمندوب آخر عبر التعديل\n" +
                                  "• استخدم 'محتمل' للعملاء الجدد قبل التعاقد";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Any language value other than 0 lands here, for example 1.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Rep Clients Help";
                txtHelpSubtitle.Text = "Managing rep clients";
                txtC1Title.Text = "How it Works";
                txtC1Body.Text  = "• Select a rep first from the top filter, then add their clients\n" +
                                  "• Each client has an auto-code (RC-00001) and bilingual name\n" +
                                  "• Client is linked to one rep and one territory\n" +
                                  "• Visit count and last visit are calculated automatically\n" +
                                  "• Table stores GPS coordinates (for future use)";
                txtC2Title.Text = "Priority & Status";
                txtC2Body.Text  = "• ⭐ VIP: Top priority client\n" +
                                  "• 🔴 High: Needs frequent visits\n" +
                                  "• 🟢 Normal: Regular visit schedule\n" +
                                  "• 🔵 Low: Less frequent visits\n\n" +
                                  "Client statuses:\n" +
                                  "• ✅ Active: Current client\n" +
                                  "• 🎯 Prospect: Potential client\n" +
                                  "• ⏸\uFE0F Inactive: Temporarily paused\n" +
                                  "• ❌ Lost: Client lost";
                txtC3Title.Text = "Tips";
                txtC3Body.Text  = "• Cannot delete clients linked to visits\n" +
                                  "• Priority determines client order in visit schedule\n" +
                                  "• Transfer a client to another rep via editing\n" +
                                  "• Use 'Prospect' for new clients before signing";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help dialog on setting up overtime rules, available in Arabic or English and
 * styled dark or light. The constructor loads the markup, keeps the language and the current
 * App.IsDarkMode value, fills the four cards' texts once, then paints the brushes. ApplyTheme is
 * public, so the palette can be redone while the window stays open, but the text is set only
 * during construction. The close and OK buttons both just close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class OvertimeRulesHelpWindow : Window
    {
        /// <summary>
        /// Chooses the strings: exactly 0 is Arabic, everything else English. ApplyLanguage is its
        /// only reader.
        /// </summary>
        private int  _language;
        /// <summary>
        /// Records the theme last applied. It begins with the app setting and is overwritten by
        /// every ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        public OvertimeRulesHelpWindow(int language = 0)
        {
            // The named cards and text blocks exist only after this call, so it precedes both the
            // language and theme steps.
            InitializeComponent();
            _language   = language;
            // Read once at construction. A later app-wide theme change affects this window only if
            // ApplyTheme is called on it.
            _isDarkMode = App.IsDarkMode;
            // The two steps set unrelated properties, so either order works after
            // InitializeComponent.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Puts five brushes into this window's resource dictionary under fixed keys. Lookups of
        /// those keys from inside the window then get the selected palette.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"]  = TB("#0F172A");
                Resources["CardBackgroundBrush"]    = TB("#1E293B");
                Resources["FooterBackgroundBrush"]  = TB("#1E293B");
                Resources["TitleForegroundBrush"]   = TB("#F1F5F9");
                Resources["TextForegroundBrush"]    = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"]  = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]    = Brushes.White;
                Resources["FooterBackgroundBrush"]  = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]   = TB("#1E293B");
                Resources["TextForegroundBrush"]    = TB("#475569");
            }
            // The same brush as the card resource is also set directly on all four cards. As a
            // local value it takes precedence over styles.
            var cardBrush = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
            card4.Background = cardBrush;
        }

        /// <summary>
        /// Turns a "#RRGGBB" string into a new brush each call via ColorConverter. A bad string
        /// throws from the conversion.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only 0 maps to Arabic; every other integer shows English.
            if (_language == 0) // Arabic
            {
                // Window-level FlowDirection is inherited, mirroring the whole dialog for Arabic.
                FlowDirection = FlowDirection.RightToLeft;

                txtHelpTitle.Text    = "مساعدة قواعد العمل الإضافي";
                txtHelpSubtitle.Text = "كيفية إعداد أنواع ومعدلات العمل الإضافي";

                txtCard1Title.Text = "إدخال قاعدة العمل الإضافي";
                // The 1.50 = 150% line illustrates how a multiplier maps to a percentage of base
                // pay. It is only text, and no rule here is read or checked.
                txtCard1Body.Text  =
                    "• أدخل اسم القاعدة بالعربي والإنجليزي\n" +
                    "• حدد نوع العمل الإضافي (عادي، عطلة، ليلي...)\n" +
                    "• المضاعف يحدد نسبة الأجر (1.50 = 150% من الراتب الأساسي)\n" +
                    "• يتم الحفظ تلقائياً عند الضغط على Enter";

                txtCard2Title.Text = "الحدود والموافقات";
                txtCard2Body.Text  =
                    "• أقصى يومي: الحد الأقصى لساعات العمل الإضافي في اليوم\n" +
                    "• أقصى شهري: الحد الأقصى لساعات العمل الإضافي في الشهر\n" +
                    "• يحتاج موافقة ✓: يجب موافقة المدير قبل احتساب الإضافي\n" +
                    "• إذا تجاوز الحد الأقصى لا يُحتسب الزائد";

                txtCard3Title.Text = "اختصارات لوحة المفاتيح";
                // Card 3, unlike the other cards, gets three separate description strings instead
                // of one bulleted body. Each language must fill all three.
                txtKey1.Text       = "حفظ والانتقال للحقل/السطر التالي";
                txtKey2.Text       = "حذف السطر المحدد";
                txtKey3.Text       = "تعديل الخلية المحددة";

                txtCard4Title.Text = "أمثلة على القواعد";
                // These example rules, with their multipliers and daily and monthly caps, are
                // hard-coded strings. Editing real rules does not change them.
                txtCard4Body.Text  =
                    "• إضافي عادي: مضاعف 1.25 | أقصى يومي 3 س | أقصى شهري 40 س | موافقة ✓\n" +
                    "• إضافي عطلة: مضاعف 1.50 | أقصى يومي 4 س | أقصى شهري 30 س | موافقة ✓\n" +
                    "• إضافي ليلي: مضاعف 1.75 | أقصى يومي 2 س | أقصى شهري 20 س | موافقة ✓\n" +
                    "• إضافي عيد: مضاعف 2.00 | أقصى يومي 8 س | أقصى شهري 16 س | موافقة ✓";

                // Both branches set the identical list of controls, so anything added to one
                // branch needs a counterpart in the other.
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;

                txtHelpTitle.Text    = "Overtime Rules Help";
                txtHelpSubtitle.Text = "How to set up overtime types and rates";

                txtCard1Title.Text = "Adding Overtime Rules";
                txtCard1Body.Text  =
                    "• Enter rule name in Arabic and English\n" +
                    "• Set overtime type (regular, holiday, night...)\n" +
                    "• Multiplier sets pay rate (1.50 = 150% of base salary)\n" +
                    "• Auto-saves when pressing Enter";

                txtCard2Title.Text = "Limits & Approvals";
                txtCard2Body.Text  =
                    "• Max Daily: Maximum overtime hours per day\n" +
                    "• Max Monthly: Maximum overtime hours per month\n" +
                    "• Needs Approval ✓: Manager approval required before counting OT\n" +
                    "• Hours exceeding the limit are not counted";

                txtCard3Title.Text = "Keyboard Shortcuts";
                txtKey1.Text       = "Save and move to next field/row";
                txtKey2.Text       = "Delete selected row";
                txtKey3.Text       = "Edit selected cell";

                txtCard4Title.Text = "Rule Examples";
                txtCard4Body.Text  =
                    "• Regular OT: Multiplier 1.25 | Max daily 3h | Max monthly 40h | Approval ✓\n" +
                    "• Holiday OT: Multiplier 1.50 | Max daily 4h | Max monthly 30h | Approval ✓\n" +
                    "• Night OT: Multiplier 1.75 | Max daily 2h | Max monthly 20h | Approval ✓\n" +
                    "• Eid OT: Multiplier 2.00 | Max daily 8h | Max monthly 16h | Approval ✓";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a help window for declaration templates. After InitializeComponent loads the layout, the
 * text blocks are filled from built-in Arabic or English strings, and brushes for dark or light
 * mode are applied. ApplyTheme is public and can be called again. It replaces the brushes stored
 * under fixed keys in the window's Resources and also sets the four card backgrounds directly.
 * Both the OK and Close buttons only close the window.
 */
using System.Windows;
using System.Windows.Media;
using Work_Hub;

namespace Work_Hub.Windows.Employee
{
    public partial class DocumentTemplatesHelpWindow : Window
    {
        /// <summary>
        /// Only 0 selects Arabic; any other value gets the English text.
        /// </summary>
        private int _language = 0; // 0 = Arabic, 1 = English
        private bool _isDarkMode = false;

        public DocumentTemplatesHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // The initial theme always comes from the app-wide setting, since the constructor
            // takes no theme argument.
            _isDarkMode = App.IsDarkMode;
            // Both calls must follow InitializeComponent, because they write to named elements
            // such as txtHelpTitle and card1 that exist only after it runs.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Each branch rewrites the same five keys, so switching modes leaves no brush from the
            // other mode behind.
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
            // The cards get the same colour as CardBackgroundBrush, assigned directly as well as
            // through the resource.
            var bg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card2.Background = card3.Background = card4.Background = bg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" literal into a new brush on every call; a malformed string would
        /// throw.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection is set on the window, so the whole layout mirrors along with the
                // text.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة قوالب الإقرارات";
                txtHelpSubtitle.Text = "كيف تُنشئ قالب إقرار وتطبعه من ملف الموظف";
                txtC1Title.Text = "إنشاء قالب";
                // The "\n" sequences split each card body into separate bullet lines inside one
                // text block.
                txtC1Body.Text = "• اكتب اسم القالب بالعربي (والإنجليزي اختياري)\n• واكتب نص الإقرار في خانة «نص الإقرار»\n• وفعّل «نشط» ليظهر القالب في ملف الموظف\n• واضغط «حفظ» — ويتولد الكود تلقائياً";
                txtC2Title.Text = "الحقول التلقائية";
                // The braced field names are shown to the user as literal text; this window
                // performs no substitution.
                txtC2Body.Text = "• الأزرار الزرقاء فوق النص تُدرج حقولاً مثل {اسم_الموظف} و{رقم_البطاقة}\n• ووقت الطباعة من ملف الموظف تُملأ هذه الحقول وحدها من بيانات الموظف\n• والحقول الاختيارية (رقم الرخصة، التأمين الصحي...) تُملأ إن وُجدت، وإلا بقيت فارغة";
                txtC3Title.Text = "الطباعة من ملف الموظف";
                txtC3Body.Text = "• افتح ملف الموظف → تبويب «طلبات وإقرارات»\n• واختر القالب من القائمة، فيظهر النص في المعاينة بعد التعبئة\n• واضغط «معاينة وطباعة» → فتخرج ورقة فيها ترويسة الشركة + النص + التوقيع";
                txtC4Title.Text = "مثال";
                txtC4Body.Text = "أقر أنا/{اسم_الموظف} حامل البطاقة رقم {رقم_البطاقة} باستلام السيارة الخاصة بالشركة بتاريخ {التاريخ}، وألتزم بالمحافظة عليها.";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // The English branch assigns exactly the same elements as the Arabic one, so
                // calling ApplyLanguage again fully replaces the previous language.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Declaration Templates Help";
                txtHelpSubtitle.Text = "How to create a template and print it from the employee profile";
                txtC1Title.Text = "Create a Template";
                txtC1Body.Text = "• Enter the template name in Arabic (English optional)\n• Write the declaration text in the body box\n• Tick 'Active' so it appears in the employee profile\n• Click 'Save' — the code is auto-generated";
                txtC2Title.Text = "Auto-fill Fields";
                txtC2Body.Text = "• The blue chips above the body insert fields like {Employee Name}, {ID/QID No}\n• When printed from a profile, these fill automatically from employee data\n• Optional fields (license, health insurance...) fill if available, otherwise stay blank";
                txtC3Title.Text = "Printing from the Profile";
                txtC3Body.Text = "• Open an employee profile → 'Requests & Declarations' tab\n• Pick a template; the filled text shows in the preview\n• Click 'Preview & Print' → a page with company header + body + signature";
                txtC4Title.Text = "Example";
                txtC4Body.Text = "I, {Employee Name}, holder of ID {ID/QID No}, acknowledge receiving the company vehicle on {Today} and undertake to keep it in good condition.";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

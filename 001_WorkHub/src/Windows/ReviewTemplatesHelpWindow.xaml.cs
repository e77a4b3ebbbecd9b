/*
 * Shows a help dialog about review templates, localised by a numeric language code and coloured
 * for light or dark mode. The constructor first creates the XAML elements, then stores the
 * language and the app-wide theme flag. It then calls ApplyLanguage to fill the title, subtitle,
 * four card titles and bodies, and the OK button. Next it calls ApplyTheme to swap the window's
 * brush resources and paint the cards. ApplyTheme can be called again on an open window, but
 * nothing here changes the language afterwards. Both buttons close the dialog without returning a
 * result.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ReviewTemplatesHelpWindow : Window
    {
        /// <summary>
        /// Fixed at construction. Exactly 0 chooses Arabic right-to-left content, and all other
        /// values choose English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Stores the theme most recently passed to ApplyTheme.
        /// </summary>
        private bool _isDarkMode;

        public ReviewTemplatesHelpWindow(int language = 0)
        {
            // This creates the named elements used below, so calling ApplyLanguage or ApplyTheme
            // before it would hit unset fields.
            InitializeComponent();
            _language = language;
            // The theme flag is read from App only here, so the window does not follow later
            // changes on its own.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // These brushes replace entries in the window's own resource dictionary under five
                // keys, and the light branch writes the same five keys.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // The light card resource reuses the predefined Brushes.White, not a brush built
                // by TB.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // The four cards are also given their background directly, using the same colour just
            // stored as CardBackgroundBrush.
            var card = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card; card2.Background = card;
            card3.Background = card; card4.Background = card;
        }

        /// <summary>
        /// Converts a hex literal such as "#0F172A" into a new brush on every call. ColorConverter
        /// throws for an unrecognised string, and all arguments here are well-formed literals.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only exactly 0 selects Arabic, so a language of 1 or -1 shows English.
            if (_language == 0)
            {
                // The window passes its right-to-left direction to children that don't set one
                // themselves.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة قوالب التقييم";
                txtHelpSubtitle.Text = "شرح تصميم نماذج تقييم الأداء";
                txtC1Title.Text = "ما هو قالب التقييم";
                // Line breaks written as "\n" separate the bullet points within each body text.
                txtC1Body.Text = "• القالب = نموذج جاهز يحدد معايير التقييم\n• يحتوي مجموعة من مؤشرات الأداء (KPIs) بأوزان محددة\n• يُربط بدورات التقييم لتوحيد المعايير\n• يمكن إنشاء عدة قوالب لأنواع تقييم مختلفة";
                txtC2Title.Text = "خيارات التقييم";
                txtC2Body.Text = "• 📝 تقييم ذاتي: الموظف يقيّم أداءه بنفسه\n• 👔 تقييم المدير: المدير المباشر يقيّم الموظف\n• 👥 تقييم الزملاء: زملاء العمل يقيّمون بعضهم\n• 🔄 تقييم 360°: تقييم شامل من جميع الأطراف";
                txtC3Title.Text = "مؤشرات الأداء والأوزان";
                txtC3Body.Text = "• أضف مؤشرات من مكتبة KPI بالضغط على ＋\n• حدد وزن كل مؤشر (نسبة من إجمالي التقييم)\n• مجموع الأوزان يجب أن يساوي 100%\n• المؤشر الإلزامي يجب تقييمه، الاختياري حسب الحاجة";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• احفظ القالب أولاً ثم أضف المؤشرات\n• حذف القالب يحذف جميع المؤشرات المرتبطة\n• القوالب الفعّالة فقط تظهر في شاشة دورات التقييم\n• أنشئ قالب منفصل لكل نوع تقييم (سنوي، تجربة، مشروع)";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Switches back to left-to-right and writes to exactly the elements the Arabic
                // branch set, so no label keeps text from the other language.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Review Templates Help";
                txtHelpSubtitle.Text = "Understanding evaluation form design";
                txtC1Title.Text = "What is a Review Template";
                txtC1Body.Text = "• Template = ready-made form defining evaluation criteria\n• Contains KPIs with assigned weights\n• Linked to review cycles for consistent standards\n• Create multiple templates for different review types";
                txtC2Title.Text = "Review Options";
                txtC2Body.Text = "• 📝 Self Review: employee evaluates own performance\n• 👔 Manager Review: direct manager evaluates employee\n• 👥 Peer Review: colleagues evaluate each other\n• 🔄 360° Review: comprehensive evaluation from all parties";
                txtC3Title.Text = "KPIs & Weights";
                txtC3Body.Text = "• Add KPIs from library using the ＋ button\n• Set weight for each KPI (% of total evaluation)\n• Sum of weights should equal 100%\n• Required KPIs must be rated, optional as needed";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Save template first, then add KPIs\n• Deleting template removes all linked KPIs\n• Only active templates appear in review cycles\n• Create separate templates for each type (annual, probation, project)";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

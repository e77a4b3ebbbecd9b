/*
 * Fills a static help dialog for the course-entry form with either Arabic or English text and, on
 * request, dark colors. InitializeComponent must run first, because every later assignment writes
 * to named elements that the markup creates: a title, a subtitle, an OK button and three
 * heading/body pairs. Callers pick the language when they construct the dialog and may call
 * ApplyTheme afterwards. Only the dark branch of ApplyTheme changes anything, so passing false
 * leaves the markup's own colors in place. Both button handlers just close the dialog.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class AddCourseHelpWindow : Window
    {
        /// <summary>
        /// Only a language value of 0 selects the Arabic, right-to-left text; any other value, such
        /// as 1 or 2, falls through to the English, left-to-right branch. Because the default is 0,
        /// a caller that passes nothing gets Arabic.
        /// </summary>
        public AddCourseHelpWindow(int language = 0)
        {
            InitializeComponent();
            if (language == 0)
            {
                // FlowDirection set on the window is inherited by its child elements, so the whole
                // layout mirrors for Arabic reading order, not just the text.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - إضافة دورة";
                // The subtitle stays in English even in the Arabic branch, and its wording differs
                // from the English branch's subtitle below.
                txtSubtitle.Text = "Add Training Course";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "الأقسام الخمسة";
                // Each body is built by concatenation with embedded \n sequences, so its line
                // breaks and blank lines come from those sequences rather than from text wrapping.
                txtS1.Text = "النموذج مقسم إلى 5 أقسام:\n\n" +
                             "📋 المعلومات الأساسية: كود الدورة، الاسم (عربي/إنجليزي)، التصنيف، النوع، الحالة\n" +
                             "🏫 المزوّد والمدرب: مزوّد التدريب، المكان، اسم المدرب\n" +
                             "📅 الجدول الزمني: تاريخ البداية/النهاية، وقت البداية/النهاية، إجمالي الساعات\n" +
                             "💰 السعة والتكلفة: الحد الأقصى، تكلفة الفرد، التكلفة الكلية، العملة\n" +
                             "📝 التفاصيل: الوصف، الأهداف، المتطلبات، شهادة، ملاحظات";
                lblS2.Text = "القوائم المنسدلة";
                txtS2.Text = "4 قوائم مرتبطة بجداول الإعدادات:\n" +
                             "— التصنيف → training_categories\n" +
                             "— نوع التدريب → training_types (داخلي/خارجي)\n" +
                             "— المزوّد → training_providers\n" +
                             "— المكان → training_venues\n\n" +
                             "4 حالات للدورة: مخطط، جاري، مكتمل، ملغي\n" +
                             "5 عملات: QAR, AED, SAR, USD, EUR";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 يجب إدخال اسم الدورة (عربي أو إنجليزي)\n" +
                             "💡 'حفظ + جديد' يحفظ ويفتح نموذج فارغ\n" +
                             "💡 'حفظ' يحفظ ويعود لقائمة الدورات\n" +
                             "💡 وقت البداية/النهاية بصيغة HH:mm\n" +
                             "💡 النقر المزدوج من القائمة يفتح للتعديل";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Add Course";
                txtSubtitle.Text = "Add Training Course Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Five Sections";
                txtS1.Text = "Form divided into 5 sections:\n\n" +
                             "📋 Basic Info: course code, name (AR/EN), category, type, status\n" +
                             "🏫 Provider & Trainer: provider, venue, trainer name\n" +
                             "📅 Schedule: start/end date, start/end time, total hours\n" +
                             "💰 Capacity & Cost: max participants, cost/person, total, currency\n" +
                             "📝 Details: description, objectives, prerequisites, certificate, notes";
                lblS2.Text = "Dropdown Lookups";
                txtS2.Text = "4 dropdowns linked to settings tables:\n" +
                             "— Category → training_categories\n" +
                             "— Type → training_types (internal/external)\n" +
                             "— Provider → training_providers\n" +
                             "— Venue → training_venues\n\n" +
                             "4 course statuses: Planned, In Progress, Completed, Cancelled\n" +
                             "5 currencies: QAR, AED, SAR, USD, EUR";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 Course name (Arabic or English) is required\n" +
                             "💡 'Save + New' saves and opens blank form\n" +
                             "💡 'Save' saves and returns to courses list\n" +
                             "💡 Start/End time in HH:mm format\n" +
                             "💡 Double-click from list opens for editing";
            }
        }

        /// <summary>
        /// Overwrites five brush entries in this window's own resource dictionary with colors
        /// parsed from hex strings. There is no light branch, so once dark brushes are set, a later
        /// call with false does not restore the earlier ones.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both the close control and the OK button end the dialog the same way, and neither sets
        /// DialogResult, so the caller gets no result from it.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

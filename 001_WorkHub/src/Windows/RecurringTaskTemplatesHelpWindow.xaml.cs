/*
 * Displays a static help page on monthly recurring task templates in Arabic or English, with a
 * light or dark palette. Construction follows a fixed order: load the layout, store the language,
 * read App.IsDarkMode, write the texts, then apply the colours. The public ApplyTheme lets a
 * caller recolour the open window later. The window only describes template generation and never
 * performs it; both buttons just close it.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class RecurringTaskTemplatesHelpWindow : Window
    {
        /// <summary>
        /// 0 means Arabic; any other number means English. This is only set in the constructor.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the palette last applied, starting from the app-wide setting.
        /// </summary>
        private bool _isDarkMode;

        public RecurringTaskTemplatesHelpWindow(int language = 0)
        {
            // The named text blocks and cards exist only after this call, so it has to precede
            // ApplyLanguage and ApplyTheme.
            InitializeComponent();
            _language = language;
            // This is a one-time snapshot, so later app theme changes reach this window only
            // through an explicit ApplyTheme call.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both close paths end the same way, with no result value set.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>تطبيق الثيم (فاتح / داكن)</summary>
        public void ApplyTheme(bool isDarkMode)
        {
            // The window resources are overwritten first, then the four cards below are set
            // directly to the same card colour.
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
                // The shared white brush is used here rather than a new instance from TB.
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // This repeats the CardBackgroundBrush choice, so card1 to card4 match the resource
            // for either palette.
            var cardBg = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Converts a "#RRGGBB" string into a fresh brush on every call; an invalid string throws
        /// from ColorConverter.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Chooses the text set and flow direction together, so Arabic text lays out right to left
        /// and English left to right.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة التاسكات المتكررة";
                txtHelpSubtitle.Text = "دليل قوالب المهام المتكررة شهرياً";
                txtC1Title.Text = "ما التاسكات المتكررة؟";
                // Bullet lines are joined with \n, and the escaped quotes keep the word inside the
                // text.
                txtC1Body.Text = "• مهام ثابتة تتكرر كل شهر (جرد شهرى، تقرير دورى، صيانة...)\n• وبدل أن تعملها يدوياً كل شهر تعرّف \"قالباً\" مرة واحدة\n• ويولّد النظام المهمة تلقائياً أول كل شهر\n• وفيه 3 أنواع: مهمة عامة، وزيارة مندوب، ومهمة مشروع";
                txtC2Title.Text = "إضافة / تعديل قالب";
                txtC2Body.Text = "• اكتب اسم القالب + اختر النوع + الموظف المسؤول\n• حدّد يوم التوليد من الشهر (1-28)\n• زر '💾 حفظ' يحفظ القالب\n• زر '✏️' للتعديل، '🗑️' للحذف\n• زر '➕ جديد' يفرّغ النموذج لقالب جديد";
                txtC3Title.Text = "آلية التوليد التلقائى";
                txtC3Body.Text = "• يفحص النظام أول كل شهر القوالب النشطة\n• فإن وصل يوم الشهر إلى يوم التوليد → ولّد المهمة\n• وكل قالب يولّد مهمة واحدة فقط فى الشهر (بلا تكرار)\n• والمهام المتولّدة تتزامن تلقائياً مع السيرفر";
                txtC4Title.Text = "ملاحظات";
                txtC4Body.Text = "• إيقاف قالب (إلغاء 'نشط') يوقف التوليد بدون حذف\n• وحذف قالب لا يؤثر على المهام المتولّدة من قبل\n• و'آخر توليد' يوضح آخر شهر تولّدت فيه المهمة\n• والقوالب تتزامن بين كل الأجهزة";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Any language code other than 0 reaches this branch.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Recurring Tasks Help";
                txtHelpSubtitle.Text = "Guide to monthly recurring task templates";
                txtC1Title.Text = "What are recurring tasks?";
                txtC1Body.Text = "• Fixed tasks that repeat every month (inventory, periodic report, maintenance...)\n• Instead of creating them manually each month, define a 'template' once\n• The system auto-generates the task at the start of each month\n• 3 types: General task, Rep visit, Project task";
                txtC2Title.Text = "Add / Edit Template";
                txtC2Body.Text = "• Enter template name + select type + assigned employee\n• Set the generation day of month (1-28)\n• '💾 Save' saves the template\n• '✏️' to edit, '🗑️' to delete\n• '➕ New' clears the form for a new template";
                txtC3Title.Text = "Auto-Generation";
                txtC3Body.Text = "• The system checks active templates at the start of each month\n• When the day reaches the generation day → the task is generated\n• Each template generates one task per month (no duplicates)\n• Generated tasks sync automatically with the server";
                txtC4Title.Text = "Notes";
                txtC4Body.Text = "• Deactivating a template stops generation without deleting it\n• Deleting a template doesn't affect previously generated tasks\n• 'Last Generated' shows the last month a task was generated\n• Templates sync across all devices";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

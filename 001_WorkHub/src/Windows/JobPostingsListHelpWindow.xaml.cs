// ============================================================================
// Work_Hub/Windows/Recruitment/JobPostingsListHelpWindow.xaml.cs
// نافذة مساعدة الإعلانات الوظيفية - Help window for Job Postings
// ============================================================================

using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class JobPostingsListHelpWindow : Window
    {
        /// <summary>
        /// A value of 0 selects Arabic and right-to-left; every other value selects English. It is
        /// set only in the constructor, so the chosen language cannot change afterwards.
        /// </summary>
        private int _language;
        /// <summary>
        /// Records the theme most recently applied. ApplyTheme updates it before using it to choose
        /// the card brush.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Omitting the argument gives language 0, i.e. the Arabic text.
        /// </summary>
        public JobPostingsListHelpWindow(int language = 0)
        {
            // Has to come first because the text blocks, the OK button and card1–card4 used by
            // both Apply methods are created here.
            InitializeComponent();
            _language = language;
            // The initial theme follows the global App.IsDarkMode flag.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers only call Close without setting DialogResult, so either button ends the
        /// window in the same way.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Can be called on an open window to switch themes. It rewrites the five brush keys in the
        /// window's Resources, then colours the four cards directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Every key is written in both branches, so no stale brush survives a switch between
            // light and dark.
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

            // The direct assignment is a local value that overrides style setters on the cards,
            // keeping them in step with the theme. In dark mode it duplicates the
            // CardBackgroundBrush colour.
            SolidColorBrush cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Converts a "#RRGGBB" literal to an opaque Color and returns a newly created brush each
        /// time. An unparseable string makes ColorConverter throw.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Only the constructor calls this, filling every visible text and the OK caption for one
        /// language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // The window's FlowDirection is inherited by all child elements, so setting it
                // once mirrors the entire layout.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة الإعلانات الوظيفية";
                txtHelpSubtitle.Text = "كيفية إدارة ومتابعة الإعلانات";

                txtC1Title.Text = "شاشة الإعلانات";
                // The five bullets sit in one literal separated by "\n", with none after the last,
                // giving one bullet per line and no blank line at the end.
                txtC1Body.Text = "• تعرض جميع الإعلانات الوظيفية في جدول شامل\n• كل إعلان يظهر: الكود، المسمى، التصنيف، القسم\n• عدد الشواغر وعدد المتقدمين ونطاق الراتب\n• الفترة (تاريخ النشر → تاريخ الإغلاق)\n• الحالة معروضة كشارة ملونة";

                txtC2Title.Text = "التصفية والبحث";
                txtC2Body.Text = "• اضغط على بطاقات KPI للتصفية حسب الحالة\n• اضغط نفس البطاقة مرة أخرى لإلغاء التصفية\n• ابحث بالعنوان أو الكود أو القسم\n• فلتر التصنيف الوظيفي ونوع التوظيف\n• زر 🔄 يمسح كل الفلاتر";

                txtC3Title.Text = "حالات الإعلان";
                txtC3Body.Text = "• 📝 مسودة: محفوظ ولم يُنشر بعد\n• ✅ مفتوح: منشور ويستقبل طلبات\n• ⏸️ معلّق: متوقف مؤقتاً\n• 🔒 مغلق: تم إغلاق الإعلان نهائياً\n• الإعلانات المفتوحة تظهر أولاً في القائمة";

                txtC4Title.Text = "إضافة وتعديل";
                txtC4Body.Text = "• اضغط «➕ إعلان جديد» لإنشاء إعلان\n• انقر مزدوج على صف لتعديل الإعلان\n• يمكن حذف الإعلان من زر الحذف 🗑️\n• الصفحات مقسمة (25/50/100 سجل)\n• يمكن طباعة القائمة الحالية 🖨️";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Set explicitly so that the English layout does not rely on the FlowDirection
                // declared in XAML.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Job Postings Help";
                txtHelpSubtitle.Text = "How to manage and track job postings";

                txtC1Title.Text = "Postings Screen";
                txtC1Body.Text = "• Displays all job postings in a comprehensive table\n• Each posting shows: code, title, category, department\n• Vacancies count, applicants count, and salary range\n• Period (posting date → closing date)\n• Status displayed as colored badge";

                txtC2Title.Text = "Filtering & Search";
                txtC2Body.Text = "• Click KPI cards to filter by status\n• Click the same card again to remove the filter\n• Search by title, code, or department name\n• Filter by job category and employment type\n• 🔄 button clears all filters";

                txtC3Title.Text = "Posting Statuses";
                txtC3Body.Text = "• 📝 Draft: saved but not published\n• ✅ Open: published and accepting applications\n• ⏸️ On Hold: temporarily paused\n• 🔒 Closed: permanently closed\n• Open postings appear first in the list";

                txtC4Title.Text = "Add & Edit";
                // Like the Arabic version, this card ends without a trailing "\n" after its fifth
                // bullet.
                txtC4Body.Text = "• Click «➕ New Posting» to create a posting\n• Double-click a row to edit the posting\n• Delete a posting using the 🗑️ button\n• Pages are paginated (25/50/100 records)\n• Print the current list with 🖨️";

                // The OK caption is also set in code, so it matches the chosen language.
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

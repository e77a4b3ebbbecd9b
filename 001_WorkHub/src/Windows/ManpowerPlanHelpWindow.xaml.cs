/*
 * Shows a three-card help window for manpower planning, with its text and colours chosen when the
 * window is constructed. The constructor records the language code and the app-wide dark-mode
 * flag. It then calls ApplyLanguage to fill every title, body and button text, and ApplyTheme to
 * install the brushes. ApplyTheme is public and can be called again later to switch colours while
 * the window stays open, but the language is fixed for the window's life. Both buttons just close
 * the window.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class ManpowerPlanHelpWindow : Window
    {
        /// <summary>
        /// _language picks the text set: 0 gives Arabic and any other value gives English.
        /// _isDarkMode starts from App.IsDarkMode and then holds the last value passed to
        /// ApplyTheme.
        /// </summary>
        int _language; bool _isDarkMode;
        public ManpowerPlanHelpWindow(int language = 0)
        {
            // This must run first, because named elements such as txtHelpTitle and card1 exist
            // only after the generated XAML is loaded; the calls below would otherwise dereference
            // null fields.
            InitializeComponent();
            _language = language; _isDarkMode = App.IsDarkMode;
            ApplyLanguage(); ApplyTheme(_isDarkMode);
        }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Replaces the brushes stored under these five keys in the window's own resource
                // dictionary; each TB call builds a new brush from a hex string.
                Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Gives the three named cards the same colour as CardBackgroundBrush, by setting each
            // card's Background directly.
            var c = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = c; card2.Background = c; card3.Background = c;
        }
        /// <summary>
        /// ColorConverter reads "#RRGGBB" as an opaque colour, so "#1E293B" becomes red 0x1E, green
        /// 0x29, blue 0x3B. A malformed string throws instead of giving a default.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Every value other than 0, such as 1 or -1, takes the English branch. Each branch
            // also sets FlowDirection so that Arabic lays out right to left and English left to
            // right.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تخطيط العمالة"; txtHelpSubtitle.Text = "تحديد الوظائف المطلوبة لكل مشروع";
                // Each branch sets every title, body and button caption. The "\n" sequences split
                // one body string into lines within a single text element.
                txtC1Title.Text = "كيف تعمل؟"; txtC1Body.Text = "1. اختر المشروع من القائمة\n2. اضغط [➕ إضافة وظيفة] لإضافة وظيفة جديدة\n3. حدد: الوصف الوظيفي + المسمى + العدد المطلوب\n4. حدد: الراتب التقديري + البدلات التقديرية\n5. الإجمالي التقديري = (الراتب + البدلات) × العدد\n6. الحالة: شاغرة (Open) → مشغولة (Filled) → ملغاة";
                txtC2Title.Text = "البطاقات الإحصائية"; txtC2Body.Text = "• إجمالي الوظائف: عدد الوظائف المختلفة\n• إجمالي العدد: مجموع الـ Headcount\n• مشغولة: الوظائف التي عليها موظفون فعلاً\n• شاغرة: العدد المطلوب - المعيّن\n• الميزانية الشهرية: مجموع الإجمالي التقديري";
                txtC3Title.Text = "الخطوة التالية"; txtC3Body.Text = "بعد تحديد الخطة → روح لشاشة 'تعيين العمالة'\nلربط الموظفين على الوظائف المخططة\n\n✏️ تعديل | 🗑️ حذف | 🖨️ طباعة | 📊 تصدير CSV"; btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Manpower Planning Help"; txtHelpSubtitle.Text = "Define required positions per project";
                txtC1Title.Text = "How it works"; txtC1Body.Text = "1. Select the project from dropdown\n2. Click [➕ Add Position] to add a new position\n3. Set: Position description + Job title + Headcount\n4. Set: Budgeted salary + Budgeted allowances\n5. Budget total = (Salary + Allowances) × Headcount\n6. Status: Open → Filled → Cancelled";
                txtC2Title.Text = "KPI Cards"; txtC2Body.Text = "• Total Positions: number of different positions\n• Total Headcount: sum of all headcounts\n• Filled: positions with assigned employees\n• Vacant: Headcount - Assigned\n• Monthly Budget: sum of all budget totals";
                txtC3Title.Text = "Next Step"; txtC3Body.Text = "After planning → Go to 'Manpower Assignment'\nto assign actual employees to planned positions\n\n✏️ Edit | 🗑️ Delete | 🖨️ Print | 📊 CSV Export"; btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a help dialog on managing department goals, in Arabic or English and in a dark or light
 * palette. After the controls are built, the constructor keeps the language code and takes the
 * current app theme. ApplyLanguage then writes the titles and bodies of four cards and the OK
 * caption, and ApplyTheme sets the window's brush resources and the card backgrounds. ApplyTheme
 * stays public so the dialog can be re-coloured after it is shown, and the close and OK buttons
 * both just close it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Work_Hub.Windows
{
    public partial class DepartmentGoalsHelpWindow : Window
    {
        /// <summary>
        /// Language code; 0 means Arabic with right-to-left layout, and any other number means
        /// English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Theme last applied; ApplyTheme overwrites it before choosing the card brush.
        /// </summary>
        private bool _isDarkMode;

        public DepartmentGoalsHelpWindow(int language = 0)
        {
            // Creates the named controls that ApplyLanguage and ApplyTheme write to, so it has to
            // run before either of them.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode; // قراءة الثيم الحالي
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Neither button sets DialogResult; they only close the window.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            // Saved first so the card brush choice further down uses the same flag.
            _isDarkMode = isDarkMode;

            // ✅ تحديث DynamicResource العام
            if (isDarkMode)
            {
                // Written into the window-level dictionary, so lookups of these keys from within
                // this window pick up the new brushes without touching other windows.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // The light card brush is the shared white brush, not one built from a hex string.
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // تحديث مباشر للبطاقات
            var cardBg = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // A local Background on each card takes precedence over any resource-driven value, so
            // the cards get the brush directly as well; it matches CardBackgroundBrush in either
            // mode.
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a hex colour string into a new brush each time it is called; the string must be a
        /// valid colour or ColorConverter throws, and only fixed literals reach it here.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Compared with 0 exactly; a value of 2, for instance, shows the English text.
            if (_language == 0)
            {
                // Child elements inherit this direction, so the cards and buttons mirror along
                // with the window.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أهداف الأقسام";
                txtHelpSubtitle.Text = "دليل إدارة أهداف الأقسام";
                txtC1Title.Text = "نظرة عامة";
                txtC1Body.Text = "• اختر القسم من القائمة لعرض أهدافه\n• يظهر مدير القسم وعدد الموظفين تلقائياً\n• الأهداف هنا خاصة بالقسم ككل وليست بموظف محدد\n• يمكن تعيين موظف مسؤول عن كل هدف";
                txtC2Title.Text = "إدارة الأهداف";
                txtC2Body.Text = "• ➕ هدف جديد: أضف هدف بعنوان وتصنيف وأولوية وتواريخ\n• ✏️ تعديل: عدّل بيانات الهدف الحالي\n• 🗑️ حذف: احذف الهدف بعد التأكيد\n• ⟳ تحديث التقدم: غيّر النسبة مباشرة من الكارت";
                txtC3Title.Text = "التصنيفات المتاحة";
                txtC3Body.Text = "• 📈 أداء: أهداف تحسين مؤشرات الأداء\n• 🎓 تطوير: تدريب وتطوير مهارات القسم\n• 📊 مشروع: أهداف مرتبطة بمشاريع محددة\n• 💰 مالي: أهداف إيرادات أو تخفيض تكاليف\n• 🤝 خدمة: تحسين خدمة العملاء أو الجودة";
                txtC4Title.Text = "نصائح";
                txtC4Body.Text = "• حدّد 3-5 أهداف رئيسية لكل قسم في كل ربع سنة\n• عيّن موظف مسؤول لكل هدف لضمان المتابعة\n• حدّث النسب أسبوعياً على الأقل\n• الأهداف المتأخرة ⏰ تظهر بلون أحمر للتنبيه";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Set explicitly so the English branch lays out left to right.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Department Goals Help";
                txtHelpSubtitle.Text = "Guide to managing department goals";
                txtC1Title.Text = "Overview";
                txtC1Body.Text = "• Select department from dropdown to view its goals\n• Department manager and employee count shown automatically\n• Goals here are for the department as a whole, not individual employees\n• You can assign a responsible employee for each goal";
                txtC2Title.Text = "Managing Goals";
                txtC2Body.Text = "• ➕ New Goal: add with title, category, priority and dates\n• ✏️ Edit: modify existing goal details\n• 🗑️ Delete: remove goal with confirmation\n• ⟳ Update Progress: change percentage directly from card";
                txtC3Title.Text = "Available Categories";
                txtC3Body.Text = "• 📈 Performance: KPI improvement goals\n• 🎓 Development: training and skill development\n• 📊 Project: project-specific goals\n• 💰 Financial: revenue or cost reduction\n• 🤝 Service: customer service quality improvement";
                txtC4Title.Text = "Tips";
                txtC4Body.Text = "• Set 3-5 key goals per department per quarter\n• Assign a responsible employee for accountability\n• Update progress at least weekly\n• Overdue goals ⏰ are highlighted in red";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows help for the training-history screen in Arabic or English and offers an optional dark
 * palette. Construction loads the markup-defined controls, then writes the flow direction and
 * every visible string from one of two fixed sets; there is no add-mode switch, so the title
 * depends on language alone. ApplyTheme runs afterwards on demand, and both buttons simply close
 * the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TrainingHistoryHelpWindow : Window
    {
        /// <summary>
        /// Only language == 0 selects the Arabic right-to-left branch; 1, 2 or -1 all fall through
        /// to English.
        /// </summary>
        public TrainingHistoryHelpWindow(int language = 0)
        {
            // Runs before any assignment because the txt, lbl and btnOK fields are null until the
            // markup is loaded.
            InitializeComponent();
            if (language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - سجل التدريب";
                // This subtitle is the same English string in both branches, so it does not change
                // with language.
                txtSubtitle.Text = "Training History Guide";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "شاشة سجل التدريب تعرض جميع تسجيلات الموظفين في الدورات التدريبية.\n\nالبيانات مستخرجة من جدول training_enrollments مع ربط:\n— training_courses (الدورة)\n— training_categories (التصنيف)\n— training_providers (المزوّد)\n\n6 بطاقات KPI: إجمالي، مكتمل، مسجل، ناجح، راسب، شهادات.";
                lblS2.Text = "الأعمدة والحالات";
                txtS2.Text = "5 حالات تسجيل:\n✅ مكتمل (Completed) — أخضر\n📋 مسجل (Enrolled) — أزرق\n⏳ جاري (InProgress) — أصفر\n❌ ملغي (Cancelled) — أحمر\n🔙 منسحب (Withdrawn) — رمادي\n\nالدرجة ملونة: أخضر ≥80% | أصفر ≥60% | أحمر <60%\n📜 عمود الشهادة يظهر إذا حصل الموظف على شهادة.";
                lblS3.Text = "الفلترة والتصدير";
                txtS3.Text = "💡 فلتر التصنيف من training_categories\n💡 فلتر السنة حسب تاريخ بداية الدورة\n💡 انقر بطاقات KPI لفلترة الحالة\n💡 بحث بالموظف أو الدورة أو المزوّد\n💡 النقر المزدوج يفتح ملف الموظف\n💡 التصدير يحفظ الجدول المُفلتر";
            }
            else
            {
                // Left-to-right is set explicitly here, so the window's direction is fixed by this
                // constructor whichever branch runs.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training History";
                txtSubtitle.Text = "Training History Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Training History shows all employee training enrollments.\n\nData sourced from training_enrollments joined with:\n— training_courses (course)\n— training_categories (category)\n— training_providers (provider)\n\n6 KPI cards: Total, Completed, Enrolled, Passed, Failed, Certificates.";
                lblS2.Text = "Columns & Statuses";
                txtS2.Text = "5 enrollment statuses:\n✅ Completed — Green\n📋 Enrolled — Blue\n⏳ InProgress — Yellow\n❌ Cancelled — Red\n🔙 Withdrawn — Gray\n\nScore colored: Green ≥80% | Yellow ≥60% | Red <60%\n📜 Certificate column shows if employee received one.";
                lblS3.Text = "Filtering & Export";
                txtS3.Text = "💡 Category filter from training_categories\n💡 Year filter by course start date\n💡 Click KPI cards to filter by status\n💡 Search by employee, course or provider\n💡 Double-click opens employee profile\n💡 Export saves filtered table";
            }
        }

        /// <summary>
        /// Swaps five named brushes in this window's own Resources for parsed dark colours; false
        /// writes nothing and cannot restore earlier brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// The close and OK handlers are identical: each just calls Close, leaving DialogResult
        /// unset.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

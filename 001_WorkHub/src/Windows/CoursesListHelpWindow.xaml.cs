/*
 * Shows a help dialog for the training courses list. The constructor fills a title, subtitle, OK
 * caption and three heading/body sections in Arabic or English, chosen by a language code.
 * ApplyTheme can afterwards swap five resource brushes for dark ones. The two button handlers only
 * close the window, and the text describes behaviour without performing any of it.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class CoursesListHelpWindow
    {
        public CoursesListHelpWindow(int language = 0)
        {
            InitializeComponent();
            // The default argument 0 means a caller passing no language gets the Arabic layout.
            if (language == 0)
            {
                // FlowDirection set on the window is inherited by its children, so the whole
                // layout mirrors for Arabic, not just the text blocks.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - الدورات التدريبية";
                txtSubtitle.Text = "Training Courses List";
                ((System.Windows.Controls.ContentControl)btnOK).Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                txtS1.Text = "قائمة الدورات التدريبية تعرض جميع الدورات المسجلة في النظام.\n\n" +
                    "البيانات من جدول training_courses مع ربط:\n" +
                    "— training_categories (التصنيف)\n" +
                    "— training_providers (المزوّد)\n\n" +
                    "6 بطاقات KPI: إجمالي، مخطط، جاري، مكتمل، ملغي، عدد المسجلين.";

                lblS2.Text = "حالات الدورة";
                // The status colours named here are descriptive text only, and this class assigns
                // no colours by status.
                txtS2.Text = "4 حالات:\n" +
                    "📋 مخطط (Planned) — أزرق: دورة مجدولة لم تبدأ بعد\n" +
                    "▶️ جاري (InProgress) — أصفر: دورة قيد التنفيذ\n" +
                    "✅ مكتمل (Completed) — أخضر: انتهت بنجاح\n" +
                    "❌ ملغي (Cancelled) — أحمر: تم إلغاؤها\n\n" +
                    "عمود المسجلون يعرض: عدد المسجلين / الحد الأقصى\n" +
                    "انقر بطاقات KPI لفلترة حسب الحالة.";

                lblS3.Text = "نصائح";
                // The remark that deleting a course also removes its enrollments and attendance is
                // user guidance, not something this window does.
                txtS3.Text = "💡 زر 'دورة جديدة' يفتح نموذج إضافة الدورة\n" +
                    "💡 النقر المزدوج يفتح الدورة للتعديل\n" +
                    "💡 فلتر التصنيف والسنة لتضييق النتائج\n" +
                    "💡 بحث بالاسم أو الكود أو المدرب أو المزوّد\n" +
                    "💡 الحذف يزيل التسجيلات والحضور المرتبطة\n" +
                    "💡 التصدير يحفظ الجدول المُفلتر";
            }
            else
            {
                // Left-to-right is set explicitly rather than left at its default, so the
                // direction always matches the chosen language.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Courses";
                txtSubtitle.Text = "Training Courses List Guide";
                ((System.Windows.Controls.ContentControl)btnOK).Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "Training Courses list shows all registered courses.\n\n" +
                    "Data from training_courses joined with:\n" +
                    "— training_categories (category)\n" +
                    "— training_providers (provider)\n\n" +
                    "6 KPI cards: Total, Planned, In Progress, Completed, Cancelled, Total Enrolled.";

                lblS2.Text = "Course Statuses";
                txtS2.Text = "4 statuses:\n" +
                    "📋 Planned — Blue: scheduled, not started\n" +
                    "▶️ InProgress — Yellow: currently running\n" +
                    "✅ Completed — Green: finished successfully\n" +
                    "❌ Cancelled — Red: was cancelled\n\n" +
                    "Enrolled column shows: count / max participants\n" +
                    "Click KPI cards to filter by status.";

                lblS3.Text = "Tips";
                txtS3.Text = "💡 'New Course' opens add course form\n" +
                    "💡 Double-click opens course for editing\n" +
                    "💡 Category and year filters narrow results\n" +
                    "💡 Search by name, code, trainer or provider\n" +
                    "💡 Delete removes related enrollments and attendance\n" +
                    "💡 Export saves filtered table";
            }
        }

        /// <summary>
        /// Dark mode overrides the brush keys locally on this window. A false argument is a no-op,
        /// so the window keeps whatever brushes its markup or application supplies.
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
        /// Two handlers with one behaviour: each closes the dialog.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

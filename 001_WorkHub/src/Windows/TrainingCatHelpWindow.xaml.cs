/*
 * Shows a help page for the training categories screen using strings fixed at compile time. The
 * constructor chooses text and layout direction from a language code. ApplyTheme can later
 * overwrite five brushes in the window's resources for dark mode. Nothing else here has state, and
 * both button handlers close the window.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TrainingCatHelpWindow : Window
    {
        /// <summary>
        /// A value of 0, or no argument at all, produces right-to-left Arabic content; anything
        /// else falls through to the English branch.
        /// </summary>
        public TrainingCatHelpWindow(int language = 0)
        {
            // This loads the markup that creates the named elements; every assignment that follows
            // depends on it having run.
            InitializeComponent();
            if (language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - تصنيفات التدريب";
                txtSubtitle.Text = "Training Categories";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text =
                    "شاشة تصنيفات التدريب تدير أنواع وفئات الدورات التدريبية.\n\n" +
                    "تخزن في جدول training_categories وتستخدم في:\n" +
                    "— training_courses (تصنيف الدورة)\n" +
                    "— training_requests (تصنيف الطلب)\n\n" +
                    "تصميم Form + List جنباً إلى جنب لسهولة الإدارة.";

                lblS2.Text = "التصنيفات الهرمية";
                // The \" sequences are escaped quote characters that appear literally in the
                // displayed text.
                txtS2.Text =
                    "📂 يدعم التصنيفات المتداخلة (أب → ابن):\n" +
                    "— مثال: تقنية → برمجة → Python\n" +
                    "— اختر \"التصنيف الأب\" من القائمة المنسدلة\n" +
                    "— أو اتركه فارغاً لتصنيف رئيسي\n\n" +
                    "✅/⬜ خاصية النشط تتحكم بظهور التصنيف في القوائم";

                lblS3.Text = "نصائح";
                txtS3.Text =
                    "💡 انقر على صف في الجدول لتعديله في النموذج\n" +
                    "💡 زر \"جديد\" يمسح النموذج لإدخال جديد\n" +
                    "💡 الحذف يتطلب تأكيد\n" +
                    "💡 البحث فوري بالاسم أو الكود\n" +
                    "💡 الأسماء ثنائية اللغة (عربي + إنجليزي)";
            }
            else
            {
                // Left-to-right is set explicitly, so the direction never depends on a default.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Categories";
                txtSubtitle.Text = "Training Categories Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text =
                    "Training Categories manages course types and classifications.\n\n" +
                    "Stored in training_categories table, used in:\n" +
                    "— training_courses (course category)\n" +
                    "— training_requests (request category)\n\n" +
                    "Side-by-side Form + List design for easy management.";

                lblS2.Text = "Hierarchical Categories";
                txtS2.Text =
                    "📂 Supports nested categories (parent → child):\n" +
                    "— Example: Technical → Programming → Python\n" +
                    "— Select parent from dropdown\n" +
                    "— Leave empty for root category\n\n" +
                    "✅/⬜ Active flag controls visibility in dropdowns";

                lblS3.Text = "Tips";
                txtS3.Text =
                    "💡 Click a row to edit in the form\n" +
                    "💡 'New' button clears form for new entry\n" +
                    "💡 Delete requires confirmation\n" +
                    "💡 Instant search by name or code\n" +
                    "💡 Bilingual names (Arabic + English)";
            }
        }

        /// <summary>
        /// Only the dark case is handled. A false argument changes no resources, so a window
        /// already darkened stays dark.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each key is overwritten with a freshly built brush from a literal hex string;
                // the cast converts the object returned by ColorConverter.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both click handlers end the window the same way and set no DialogResult, so ShowDialog
        /// gives false either way.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

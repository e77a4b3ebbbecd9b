/*
 * Shows a help dialog about the training types screen, in Arabic or English. The constructor loads
 * the XAML, sets the flow direction and fills the title, button and three sections with constant
 * text. ApplyTheme can then override five named brushes for dark mode. Closing is the only action
 * the window offers.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TrainingTypeHelpWindow : Window
    {
        /// <summary>
        /// Passing 0, or omitting the argument, yields Arabic right-to-left content. Any other
        /// number yields English.
        /// </summary>
        public TrainingTypeHelpWindow(int language = 0)
        {
            // InitializeComponent creates the named elements referenced in both branches. Until it
            // runs, those fields are null.
            InitializeComponent();
            if (language == 0)
            {
                // The window-level setting propagates to its children, so the Arabic sections lay
                // out from the right.
                this.FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - أنواع التدريب";
                txtSubtitle.Text = "Training Types";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "شاشة أنواع التدريب تدير تصنيفات الدورات من حيث طبيعتها.\n\nتخزن في جدول training_types وتستخدم في training_courses.\n\nتصميم Form + List لإدارة سريعة.";
                lblS2.Text = "داخلي vs خارجي";
                // The is_internal values here are explanatory text only and have no effect on the
                // dialog's behaviour.
                txtS2.Text = "🏠 تدريب داخلي (is_internal = true):\n— دورات تقدمها الشركة بمواردها الذاتية\n— مدربون من داخل المؤسسة\n\n🌐 تدريب خارجي (is_internal = false):\n— دورات من مزوّدين خارجيين\n— معاهد ومراكز تدريب متخصصة\n\n4 بطاقات إحصائية: إجمالي، نشط، داخلي، خارجي";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 انقر على صف لتعديله\n💡 أمثلة: ورشة عمل، دورة أونلاين، مؤتمر، شهادة مهنية\n💡 الأسماء ثنائية اللغة\n💡 البحث فوري بالاسم أو الكود";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Types";
                txtSubtitle.Text = "Training Types Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Training Types manages course nature classifications.\n\nStored in training_types table, used in training_courses.\n\nSide-by-side Form + List for quick management.";
                lblS2.Text = "Internal vs External";
                txtS2.Text = "🏠 Internal Training (is_internal = true):\n— Courses delivered by company resources\n— In-house trainers\n\n🌐 External Training (is_internal = false):\n— Courses from external providers\n— Specialized institutes and centers\n\n4 stat cards: Total, Active, Internal, External";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 Click a row to edit\n💡 Examples: Workshop, Online Course, Conference, Professional Certificate\n💡 Bilingual names\n💡 Instant search by name or code";
            }
        }

        /// <summary>
        /// Nothing happens for false, so light mode simply keeps the brushes that were already
        /// present.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // The hex strings are literals, and each becomes a new brush under the same key
                // that the window's XAML is expected to reference.
                this.Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// The close button and the OK button share one effect: they call Close without setting any
        /// result.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => this.Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => this.Close();
    }
}

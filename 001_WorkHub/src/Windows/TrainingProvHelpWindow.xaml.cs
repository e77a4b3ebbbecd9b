/*
 * Shows a help page for the training providers screen. The constructor fills a title, subtitle, OK
 * button and three label/text sections with one of two sets of literal strings chosen by a
 * language code. It also mirrors the layout for right-to-left text. ApplyTheme optionally replaces
 * five brushes with dark versions.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TrainingProvHelpWindow : Window
    {
        /// <summary>
        /// Language 0, the default, gives right-to-left Arabic; any other number gives
        /// left-to-right English.
        /// </summary>
        public TrainingProvHelpWindow(int language = 0)
        {
            // This must come first, because it creates the elements such as lblS2 and txtS3 that
            // the branches write to.
            InitializeComponent();
            if (language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - مزوّدو التدريب";
                txtSubtitle.Text = "Training Providers";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text =
                    "شاشة مزوّدي التدريب تدير معاهد ومراكز التدريب الخارجية.\n\n" +
                    "تخزن في جدول training_providers وتُربط بالدورات في training_courses.\n\n" +
                    "نموذج شامل يحتوي: الاسم، جهة الاتصال، الهاتف، البريد، الموقع، التخصص، العنوان، والتقييم.";
                lblS2.Text = "نظام التقييم";
                // The one-to-five star scale is descriptive text only; this window does not read
                // or validate ratings.
                txtS2.Text =
                    "⭐ التقييم من 1 إلى 5 نجوم:\n" +
                    "— 5 ⭐⭐⭐⭐⭐ = ممتاز\n" +
                    "— 4 ⭐⭐⭐⭐ = جيد جداً\n" +
                    "— 3 ⭐⭐⭐ = جيد\n" +
                    "— 2 ⭐⭐ = مقبول\n" +
                    "— 1 ⭐ = ضعيف\n\n" +
                    "الإحصائيات تعرض: متوسط التقييم وأعلى مزوّد تقييماً";
                lblS3.Text = "نصائح";
                txtS3.Text =
                    "💡 انقر على صف لتعديله في النموذج\n" +
                    "💡 حقل التخصص يساعد في تصفية المزوّدين\n" +
                    "💡 البحث يشمل: الاسم، التخصص، رقم الهاتف\n" +
                    "💡 الأسماء ثنائية اللغة\n" +
                    "💡 رابط الموقع لزيارة صفحة المزوّد";
            }
            else
            {
                // Writes the same elements as the first branch, so both languages leave every
                // section filled.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Providers";
                txtSubtitle.Text = "Training Providers Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text =
                    "Training Providers manages external training institutes and centers.\n\n" +
                    "Stored in training_providers and linked to training_courses.\n\n" +
                    "Comprehensive form: name, contact, phone, email, website, specialization, address, and rating.";
                lblS2.Text = "Rating System";
                txtS2.Text =
                    "⭐ Rating from 1 to 5 stars:\n" +
                    "— 5 ⭐⭐⭐⭐⭐ = Excellent\n" +
                    "— 4 ⭐⭐⭐⭐ = Very Good\n" +
                    "— 3 ⭐⭐⭐ = Good\n" +
                    "— 2 ⭐⭐ = Fair\n" +
                    "— 1 ⭐ = Poor\n\n" +
                    "Stats show: average rating and top-rated provider";
                lblS3.Text = "Tips";
                txtS3.Text =
                    "💡 Click a row to edit in the form\n" +
                    "💡 Specialization field helps filter providers\n" +
                    "💡 Search includes: name, specialization, phone\n" +
                    "💡 Bilingual names\n" +
                    "💡 Website link to visit provider page";
            }
        }

        /// <summary>
        /// With false nothing happens, and the resources keep whatever brushes they already had.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each assignment replaces the entry under that key with a new brush. The cast to
                // Color is required because the converter returns object.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both handlers only close the window, leaving DialogResult unset, so a ShowDialog caller
        /// receives false.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

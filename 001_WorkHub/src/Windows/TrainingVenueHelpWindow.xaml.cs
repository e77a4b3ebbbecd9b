/*
 * Shows a help dialog describing the training venues screen. The constructor sets the language and
 * flow direction, then loads constant strings into the title, the subtitle, the OK button and
 * three headed sections. An optional ApplyTheme call replaces five keyed brushes with dark
 * colours. Either button closes the dialog, and no data is read or returned.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TrainingVenueHelpWindow : Window
    {
        /// <summary>
        /// Language 0 is the default and selects Arabic. Any other value selects English, so
        /// callers must pass something other than 0 to get English.
        /// </summary>
        public TrainingVenueHelpWindow(int language = 0)
        {
            // This must run before the text assignments because it builds the controls they write
            // to.
            InitializeComponent();
            if (language == 0)
            {
                // Right-to-left flow is applied to the whole window so the Arabic labels and text
                // blocks align from the right.
                this.FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - قاعات التدريب";
                txtSubtitle.Text = "Training Venues";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                txtS1.Text = "شاشة قاعات التدريب تدير مواقع وأماكن انعقاد الدورات.\n\nتخزن في جدول training_venues وتُربط بالدورات في training_courses.\n\n5 بطاقات إحصائية: إجمالي، نشط، إجمالي السعة، بروجكتور، إنترنت.";
                lblS2.Text = "أنواع القاعات والمرافق";
                txtS2.Text = "5 أنواع قاعات:\n🏢 قاعة (Room) — أزرق\n🏛\uFE0F صالة (Hall) — بنفسجي\n🔬 مختبر (Lab) — أخضر\n💻 أونلاين (Online) — سيان\n🌳 خارجي (Outdoor) — أصفر\n\nالمرافق:\n📽\uFE0F بروجكتور — عرض تقديمي\n🌐 إنترنت — اتصال شبكة\n\nعمود المرافق يعرض الأيقونات المتاحة.";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 انقر على صف لتعديله\n💡 السعة = عدد الأشخاص الذي يتسع لهم المكان\n💡 البحث بالاسم أو العنوان أو النوع\n💡 هاتف الاتصال للحجز والتنسيق\n💡 القاعات النشطة فقط تظهر في نموذج الدورة";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Venues";
                txtSubtitle.Text = "Training Venues Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Training Venues manages locations where courses take place.\n\nStored in training_venues, linked to training_courses.\n\n5 stat cards: Total, Active, Total Capacity, Projector, Internet.";
                lblS2.Text = "Venue Types & Facilities";
                txtS2.Text = "5 venue types:\n🏢 Room — Blue\n🏛\uFE0F Hall — Purple\n🔬 Lab — Green\n💻 Online — Cyan\n🌳 Outdoor — Yellow\n\nFacilities:\n📽\uFE0F Projector — presentation display\n🌐 Internet — network connectivity\n\nFacilities column shows available icons.";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 Click a row to edit\n💡 Capacity = number of people the venue holds\n💡 Search by name, address or type\n💡 Contact phone for booking\n💡 Only active venues appear in course form";
            }
        }

        /// <summary>
        /// Only dark mode is handled. A false argument changes nothing, including after a previous
        /// dark call.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Every call allocates new brushes and overwrites any existing entries under these
                // five keys in the window's Resources.
                this.Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// The two handlers are identical. Each closes the window and returns no value or
        /// DialogResult to the caller.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => this.Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => this.Close();
    }
}

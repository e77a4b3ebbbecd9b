/*
 * Shows a help dialog for the training effectiveness dashboard, with Arabic or English content
 * chosen in the constructor by a language code. The text explains six KPIs, the analysis sections
 * with their colour bands, and tips, spread over three labelled sections plus title, subtitle and
 * OK caption. ApplyTheme optionally replaces five named brushes with dark ones. Both buttons close
 * the window, and the scores it mentions are only described, not calculated.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EffectivenessHelpWindow
    {
        public EffectivenessHelpWindow(int language = 0)
        {
            InitializeComponent();
            // Zero picks Arabic with right-to-left flow; every nonzero value gives English.
            if (language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - فعالية التدريب";
                // The subtitle is left in English even in the Arabic branch.
                txtSubtitle.Text = "Training Effectiveness";
                ((System.Windows.Controls.ContentControl)btnOK).Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                // The ROI formula is shown as text. Following it, 80% completion with an average
                // rating of 4 gives (0.8 × 4/5) × 100 = 64.
                txtS1.Text = "لوحة تحكم لقياس فعالية وعائد الاستثمار التدريبي.\n\n" +
                    "6 مؤشرات KPI:\n" +
                    "⭐ متوسط التقييم — من حقل rating بجدول training_courses\n" +
                    "✅ نسبة الإكمال — الدورات المكتملة / الإجمالي\n" +
                    "📋 نسبة الحضور — من training_attendance\n" +
                    "📜 شهادات ممنوحة — مكتمل + certification_provided\n" +
                    "💰 تكلفة/موظف — إجمالي التكلفة / عدد المسجلين\n" +
                    "📊 ROI Score — (إكمال% × تقييم/5) × 100";

                lblS2.Text = "التحليلات";
                // The star bands, the equal 50/50 department weighting and the 70/50 colour
                // thresholds are described to the user only. Changing those rules elsewhere
                // requires editing this text in both languages.
                txtS2.Text = "⭐ توزيع التقييمات — أشرطة 1-5 نجوم بألوان:\n" +
                    "   🟢 4-5 (ممتاز) | 🟡 3 (جيد) | 🔴 1-2 (ضعيف)\n\n" +
                    "🏆 أعلى 5 دورات فعالية — مرتبة بالتقييم مع ميداليات\n" +
                    "📂 فعالية التصنيفات — متوسط تقييم كل تصنيف\n" +
                    "🏫 فعالية المزوّدين — متوسط تقييم كل مزوّد\n\n" +
                    "🏢 جدول الأقسام:\n" +
                    "— Score = (إكمال×50% + تقييم×50%)\n" +
                    "— شريط ملون: 🟢≥70 | 🟡≥50 | 🔴<50";

                lblS3.Text = "نصائح";
                txtS3.Text = "💡 حقل rating في training_courses هو مصدر التقييم\n" +
                    "💡 فلتر السنة لمقارنة الفعالية عبر السنوات\n" +
                    "💡 ROI Score مركب من الإكمال والتقييم\n" +
                    "💡 Score القسم = وزن متساوي للإكمال والتقييم\n" +
                    "💡 التصدير يشمل KPIs الرئيسية";
            }
            else
            {
                // The English content matches the Arabic section order, so lblS1 to lblS3 and
                // txtS1 to txtS3 carry the same topics in either language.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Effectiveness";
                txtSubtitle.Text = "Training Effectiveness Guide";
                ((System.Windows.Controls.ContentControl)btnOK).Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "Dashboard for measuring training ROI and effectiveness.\n\n" +
                    "6 KPI indicators:\n" +
                    "⭐ Avg Rating — from training_courses.rating\n" +
                    "✅ Completion Rate — completed / total courses\n" +
                    "📋 Attendance Rate — from training_attendance\n" +
                    "📜 Certificates — completed + certification_provided\n" +
                    "💰 Cost/Employee — total cost / total enrolled\n" +
                    "📊 ROI Score — (completion% × rating/5) × 100";

                lblS2.Text = "Analytics";
                txtS2.Text = "⭐ Rating Distribution — 1-5 star bars colored:\n" +
                    "   🟢 4-5 (excellent) | 🟡 3 (good) | 🔴 1-2 (poor)\n\n" +
                    "🏆 Top 5 Effective Courses — ranked by rating with medals\n" +
                    "📂 Category Effectiveness — avg rating per category\n" +
                    "🏫 Provider Effectiveness — avg rating per provider\n\n" +
                    "🏢 Department table:\n" +
                    "— Score = (completion×50% + rating×50%)\n" +
                    "— Color bar: 🟢≥70 | 🟡≥50 | 🔴<50";

                lblS3.Text = "Tips";
                txtS3.Text = "💡 rating field in training_courses is the data source\n" +
                    "💡 Year filter to compare effectiveness across years\n" +
                    "💡 ROI Score combines completion and rating\n" +
                    "💡 Dept Score = equal weight for completion and rating\n" +
                    "💡 Export includes main KPIs";
            }
        }

        /// <summary>
        /// Each dark-mode call builds new opaque brushes from hex strings and writes them into this
        /// window's resources, where they take precedence over application-level keys of the same
        /// name. False changes nothing.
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
        /// The OK and close buttons share the same effect, and neither handler reads its sender or
        /// event arguments.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

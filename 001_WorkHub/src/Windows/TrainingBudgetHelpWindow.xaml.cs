/*
 * Shows a fixed help page for the training budget screen. The constructor reads a language code
 * and fills the title, subtitle, OK button and three label/text sections with literal strings. It
 * also sets the window's layout direction. A separate ApplyTheme call can swap five resource
 * brushes to a dark palette. No data is loaded or computed here, and both click handlers just
 * close the window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class TrainingBudgetHelpWindow : Window
    {
        /// <summary>
        /// Language 0 is also the default when no argument is given, and it selects right-to-left
        /// layout with Arabic text. Any other value, such as 1 or -1, goes to the else branch and
        /// gets left-to-right English.
        /// </summary>
        public TrainingBudgetHelpWindow(int language = 0)
        {
            // This must run before any text is set, because named elements such as txtTitle and
            // lblS1 only exist once the markup has loaded here.
            InitializeComponent();
            if (language == 0)
            {
                // FlowDirection on the window is inherited by its children, so the whole layout is
                // mirrored, not only the text.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - ميزانية التدريب";
                txtSubtitle.Text = "Training Budget";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                // Each "\n\n" puts a blank line between blocks inside one text element. The KPI
                // formulas are display text only; nothing in this window evaluates them.
                txtS1.Text =
                    "لوحة تحكم لتتبع ميزانية التدريب السنوية.\n\n" +
                    "5 مؤشرات KPI:\n" +
                    "📊 المخصص — إجمالي الميزانية المخصصة (من training_budget أو مجموع تكاليف الدورات)\n" +
                    "💸 المصروف — تكاليف الدورات المكتملة والجارية\n" +
                    "💰 المتبقي — المخصص - المصروف - المعلق\n" +
                    "⏳ المعلق — تكاليف الطلبات المعتمدة غير المنفذة\n" +
                    "📈 نسبة الاستخدام — المصروف / المخصص × 100";

                lblS2.Text = "شريط التقدم والألوان";
                txtS2.Text =
                    "شريط تقدم مرئي يوضح:\n" +
                    "🔴 أحمر = المصروف فعلياً\n" +
                    "🟡 أصفر = المعلق (مصروف + معلق)\n" +
                    "⬜ رمادي = المتبقي\n\n" +
                    "مؤشر لوني للاستخدام:\n" +
                    "— أقل من 70%: 🔵 أزرق (آمن)\n" +
                    "— 70-90%: 🟡 أصفر (تحذير)\n" +
                    "— أكثر من 90%: 🔴 أحمر (خطر)\n\n" +
                    "جدول الأقسام يعرض شريط استخدام فردي لكل قسم.";

                lblS3.Text = "نصائح";
                txtS3.Text =
                    "💡 فلتر السنة في الهيدر لمقارنة سنوات مختلفة\n" +
                    "💡 البيانات تأتي من training_courses + training_requests\n" +
                    "💡 جدول الأقسام مرتب حسب أعلى مصروف\n" +
                    "💡 التصدير يشمل الملخص وتفصيل الأقسام\n" +
                    "💡 إذا لم يوجد جدول training_budget يُحسب من الدورات";
            }
            else
            {
                // Sets the same elements as the first branch, one for one. An element set in only
                // one branch keeps its markup value in the other language.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Training Budget";
                txtSubtitle.Text = "Training Budget Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text =
                    "Dashboard for tracking annual training budget.\n\n" +
                    "5 KPI indicators:\n" +
                    "📊 Allocated — total budget (from training_budget or course totals)\n" +
                    "💸 Spent — completed/in-progress course costs\n" +
                    "💰 Remaining — allocated - spent - pending\n" +
                    "⏳ Pending — approved but unexecuted request costs\n" +
                    "📈 Utilization — spent / allocated × 100";

                lblS2.Text = "Progress Bar & Colors";
                txtS2.Text =
                    "Visual progress bar showing:\n" +
                    "🔴 Red = actually spent\n" +
                    "🟡 Yellow = pending (spent + pending)\n" +
                    "⬜ Gray = remaining\n\n" +
                    "Color-coded utilization:\n" +
                    "— Under 70%: 🔵 Blue (safe)\n" +
                    "— 70-90%: 🟡 Yellow (warning)\n" +
                    "— Over 90%: 🔴 Red (danger)\n\n" +
                    "Department table shows individual utilization bar per dept.";

                lblS3.Text = "Tips";
                txtS3.Text =
                    "💡 Year filter in header to compare different years\n" +
                    "💡 Data from training_courses + training_requests\n" +
                    "💡 Department table sorted by highest spending\n" +
                    "💡 Export includes summary and department breakdown\n" +
                    "💡 Falls back to course costs if no training_budget table";
            }
        }

        /// <summary>
        /// Only true has any effect. False leaves the current brushes untouched, so this call can
        /// darken the window but never switches it back.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each entry in the window's own Resources is replaced by key with a new brush
                // built from a fixed hex string. The cast is needed because
                // ColorConverter.ConvertFromString returns object.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both handlers close the window without setting DialogResult, so a caller using
        /// ShowDialog gets false whichever one fires.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

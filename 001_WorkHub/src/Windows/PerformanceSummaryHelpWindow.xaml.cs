/*
 * Displays a help window explaining the performance summary report, made of a heading, four text
 * cards and an OK button. The constructor first lets InitializeComponent build the named controls,
 * then writes the Arabic or English text, then applies the dark or light colours read from
 * App.IsDarkMode. The language choice is fixed once the window is constructed. ApplyTheme stays
 * public for later recolouring. Either button closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class PerformanceSummaryHelpWindow : Window
    {
        /// <summary>
        /// A value of 0 selects Arabic and right-to-left; every other value selects English and
        /// left-to-right.
        /// </summary>
        private int _language;
        /// <summary>
        /// Remembers the theme most recently given to ApplyTheme, initially App.IsDarkMode.
        /// </summary>
        private bool _isDarkMode;

        public PerformanceSummaryHelpWindow(int language = 0)
        {
            // It creates the elements that the next calls fill in and colour, so the order of
            // these three calls matters.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons close the window without a DialogResult, so a modal caller sees false from
        /// ShowDialog.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Sets the same five resource keys in both modes, so switching between dark and light
        /// fully replaces the previous palette.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // Assigning Background directly overrides any binding on the four cards while keeping
            // them consistent with CardBackgroundBrush: #1E293B in dark mode, White in light mode.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Converts a colour string into a fresh brush on every call; an invalid string throws from
        /// ColorConverter, so only literal colour values are passed.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only 0 yields Arabic; every other value, such as 1, takes the English branch.
            if (_language == 0)
            {
                // Right-to-left on the window flows down to every child element.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تقرير الأداء";
                txtHelpSubtitle.Text = "دليل استخدام تقرير ملخص الأداء";

                txtC1Title.Text = "نظرة عامة";
                txtC1Body.Text =
                    "• تقرير شامل يجمع كل أهداف الموظفين في جدول واحد\n" +
                    "• يعرض بيانات الموظف والقسم والهدف والحالة والتقدم\n" +
                    "• يمكن فلترته بالقسم والحالة والأولوية\n" +
                    "• مناسب لتقديمه للإدارة العليا كملخص أداء";

                txtC2Title.Text = "الفلاتر";
                txtC2Body.Text =
                    "• فلتر القسم: عرض أهداف قسم محدد أو كل الأقسام\n" +
                    "• فلتر الحالة: لم يبدأ / قيد التنفيذ / مكتمل / في خطر\n" +
                    "• فلتر الأولوية: عالية / متوسطة / منخفضة\n" +
                    "• الفلاتر تعمل مع بعض ويتحدث الجدول والإحصائيات فوراً";

                txtC3Title.Text = "الطباعة";
                // This card has five bullets while the others have four; the card sizes itself to
                // its text.
                txtC3Body.Text =
                    "• اضغط زر الطباعة 🖨️ لمعاينة التقرير\n" +
                    "• التقرير يُطبع بالعرض (Landscape) لاستيعاب كل الأعمدة\n" +
                    "• الأهداف المتأخرة تظهر بلون أحمر في التقرير\n" +
                    "• الأهداف المكتملة تظهر بلون أخضر\n" +
                    "• يتضمن ملخص إحصائي في أعلى التقرير";

                txtC4Title.Text = "نصائح";
                txtC4Body.Text =
                    "• استخدم فلتر القسم لإنشاء تقرير لكل قسم على حدة\n" +
                    "• فلتر الأهداف المتأخرة يساعد في تحديد المشاكل سريعاً\n" +
                    "• اطبع التقرير نهاية كل شهر لمراجعة الأداء\n" +
                    "• قارن متوسط الإنجاز بين الأقسام لتحديد الأفضل أداءً";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Both branches set the same properties; a control added to one branch and not the
                // other keeps its XAML text in that language.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Performance Report Help";
                txtHelpSubtitle.Text = "Guide to using the performance summary report";

                txtC1Title.Text = "Overview";
                txtC1Body.Text =
                    "• Comprehensive report combining all employee goals in one table\n" +
                    "• Shows employee, department, goal details, status and progress\n" +
                    "• Filterable by department, status, and priority\n" +
                    "• Suitable for presenting to upper management as a performance summary";

                txtC2Title.Text = "Filters";
                txtC2Body.Text =
                    "• Department filter: view goals of a specific dept or all\n" +
                    "• Status filter: Not Started / In Progress / Completed / At Risk\n" +
                    "• Priority filter: High / Medium / Low\n" +
                    "• Filters combine and update the table and stats instantly";

                txtC3Title.Text = "Printing";
                txtC3Body.Text =
                    "• Click the print button 🖨️ to preview the report\n" +
                    "• Report prints in Landscape mode to fit all columns\n" +
                    "• Overdue goals are highlighted in red\n" +
                    "• Completed goals are highlighted in green\n" +
                    "• Includes a statistical summary at the top";

                txtC4Title.Text = "Tips";
                txtC4Body.Text =
                    "• Use dept filter to create per-department reports\n" +
                    "• Filter overdue goals to identify issues quickly\n" +
                    "• Print the report monthly for performance reviews\n" +
                    "• Compare average progress across departments";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

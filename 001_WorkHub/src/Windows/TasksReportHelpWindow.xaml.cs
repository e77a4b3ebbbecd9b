/*
 * Shows a fixed help sheet for the task report (what its rows contain, its four filters and some
 * tips) in Arabic or English with a light or dark palette. The constructor loads the XAML
 * controls, writes all texts for the chosen language, then applies the palette from
 * App.IsDarkMode. This sheet has three cards, so ApplyTheme and ApplyLanguage touch only card1 to
 * card3 and their texts. No report data is read here.
 */
using System.Windows;
using System.Windows.Media;

using MediaBrush = System.Windows.Media.Brush;

namespace Work_Hub.Windows
{
    public partial class TasksReportHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic; any other number selects English. It is set only in the constructor.
        /// </summary>
        private int  _language;
        /// <summary>
        /// Mirrors the last palette passed to ApplyTheme.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Omitting the argument gives the Arabic sheet.
        /// </summary>
        public TasksReportHelpWindow(int language = 0)
        {
            // Must come before the text and brush assignments, which need the named controls to
            // exist.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            // Language is applied before the theme; neither step reads what the other writes.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Closing is the only action; the window changes no data.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Rewrites all five colour keys in this window's resources for the chosen mode, then sets
        /// the three card backgrounds to match CardBackgroundBrush. Every key is set in both
        /// branches, so switching back and forth leaves no stale colour.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"]  = TB("#F1F5F9");
                Resources["TextForegroundBrush"]   = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]  = TB("#1E293B");
                Resources["TextForegroundBrush"]   = TB("#475569");
            }
            // Recomputed from the field just set, which equals the parameter.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
        }

        /// <summary>
        /// Parses a "#RRGGBB" literal into a new brush; bad input would make ColorConverter throw.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Both branches set the same controls, so switching the language code yields a complete
        /// sheet with nothing left over from the other language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic mirrors the layout by setting right-to-left on the window, which its
                // children inherit.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text   = "مساعدة تقرير المهام";
                txtHelpSubtitle.Text= "شرح التقرير التفصيلي للمهام";
                txtC1Title.Text  = "ماذا يعرض التقرير؟";
                txtC1Body.Text   = "• سطر واحد لكل مهمة مع بيانات كاملة\n" +
                                   "• المشروع + اسم المهمة + المسؤول\n" +
                                   "• الأولوية (badge ملون بالأيقونة)\n" +
                                   "• الحالة (للتنفيذ/جاري/مكتمل/محظور/متوقف)\n" +
                                   "• تاريخ الاستحقاق + الساعات (فعلي/مقدر)\n" +
                                   "• نسبة الإنجاز بـ Progress Bar\n" +
                                   "• عمود 🔗 الاعتمادية (🔒 محظور / ✅ جاهز)\n" +
                                   "• الأيام المتبقية (سالب = متأخر)";
                txtC2Title.Text  = "الفلاتر (4 فلاتر)";
                // The blank line ("\n\n") separates the filter list from the dashboard line within
                // one text block.
                txtC2Body.Text   = "• 📁 المشروع: كل المشاريع أو مشروع محدد\n" +
                                   "• 🚦 الحالة: للتنفيذ/جاري/مكتمل/محظور/متوقف\n" +
                                   "• 🔥 الأولوية: حرجة/عالية/متوسطة/عادية/منخفضة\n" +
                                   "• 👤 المسؤول: كل الموظفين أو موظف محدد\n\n" +
                                   "Dashboard: الإجمالي + للتنفيذ + جاري + مكتمل + متأخر + متوسط الإنجاز";
                // The tips go in the txtC3 controls because this sheet has no fourth card.
                txtC3Title.Text     = "نصائح";
                txtC3Body.Text      = "• فلتر 'المسؤول' مفيد لمراجعة أداء موظف محدد\n" +
                                      "• فلتر 'الحالة = محظور' يكشف المهام المعلقة بسبب اعتماديات\n" +
                                      "• مرتب حسب الأولوية ثم الكود\n" +
                                      "• يشمل مهام كل المشاريع إذا اخترت 'الكل'";
                btnOK.Content       = "فهمت ✓";
            }
            else
            {
                // Explicit left-to-right for English.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text   = "Tasks Report Help";
                txtHelpSubtitle.Text= "Detailed task report explained";
                txtC1Title.Text  = "What does it show?";
                txtC1Body.Text   = "• One row per task with full data\n" +
                                   "• Project + Task name + Assigned person\n" +
                                   "• Priority (colored badge with icon)\n" +
                                   "• Status (Todo/Working/Done/Blocked/Hold)\n" +
                                   "• Due date + Hours (actual/estimated)\n" +
                                   "• Completion % with Progress Bar\n" +
                                   "• 🔗 Dependency column (🔒 blocked / ✅ ready)\n" +
                                   "• Days remaining (negative = overdue)";
                txtC2Title.Text  = "Filters (4 filters)";
                txtC2Body.Text   = "• 📁 Project: all or specific\n" +
                                   "• 🚦 Status: Todo/Working/Done/Blocked/Hold\n" +
                                   "• 🔥 Priority: Critical/High/Medium/Normal/Low\n" +
                                   "• 👤 Assigned: all or specific employee\n\n" +
                                   "Dashboard: Total + Todo + Working + Done + Overdue + Avg Progress";
                txtC3Title.Text     = "Tips";
                txtC3Body.Text      = "• 'Assigned' filter useful for individual performance review\n" +
                                      "• 'Status = Blocked' reveals dependency bottlenecks\n" +
                                      "• Sorted by priority then code\n" +
                                      "• Includes all project tasks when 'All' selected";
                btnOK.Content       = "Got it ✓";
            }
        }
    }
}

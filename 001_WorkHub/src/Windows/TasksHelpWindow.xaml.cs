/*
 * Shows a fixed help sheet on tasks, their dependency rules, the dashboard and tips, in Arabic or
 * English with a light or dark palette. Construction loads the XAML controls, writes the texts for
 * the chosen language, then applies the palette from App.IsDarkMode. ApplyTheme is public so a
 * caller can re-theme the open window. The text only describes the task screens: nothing here
 * reads or checks tasks, so when task rules change these strings need matching edits in both
 * languages.
 */
using System.Windows;
using System.Windows.Media;

using MediaBrush = System.Windows.Media.Brush;

namespace Work_Hub.Windows
{
    public partial class TasksHelpWindow : Window
    {
        /// <summary>
        /// Chosen once in the constructor; 0 means Arabic and every other value English.
        /// </summary>
        private int  _language;
        /// <summary>
        /// Mirrors the last palette passed to ApplyTheme.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Callers that omit the argument get the Arabic, right-to-left sheet.
        /// </summary>
        public TasksHelpWindow(int language = 0)
        {
            // Creates the named controls; every later line writes to them, so this call has to
            // come first.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            // Language first, then theme: both rely only on the controls existing, not on each
            // other.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons just close; nothing is pending when the window goes away.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Swaps the five colour keys held in this window's resource dictionary for the dark or
        /// light set and then assigns the card backgrounds. Calling it again with the other flag
        /// fully replaces the earlier choice, because every key is written in both branches.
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
            // Cards need explicit background
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // This brush matches the one stored as CardBackgroundBrush for the same mode, so cards
            // and resource stay in step.
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Turns a hex colour string into a new brush on each call; an unparseable string would
        /// make ColorConverter throw, and the cast assumes the parse returned a colour.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Writes the title, subtitle, four card titles and bodies, and the button caption; both
        /// branches set the same controls, so no text is left over from the other language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Right-to-left on the window mirrors the whole layout for Arabic, because
                // children inherit the direction.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text   = "مساعدة المهام";
                txtHelpSubtitle.Text= "شرح نظام المهام والاعتماديات";
                txtC1Title.Text   = "بيانات المهمة";
                txtC1Body.Text    = "• كود تلقائي (TSK-0001) + اسم عربي/إنجليزي\n" +
                                    "• المشروع (إجباري) + المرحلة (اختيارية)\n" +
                                    "• المسؤول: الموظف المكلف بالمهمة\n" +
                                    "• الأولوية: حرجة/عالية/متوسطة/عادية/منخفضة (مع أيقونة ولون)\n" +
                                    "• الحالة: للتنفيذ → جاري → متوقف/محظور → مكتمل\n" +
                                    "• تاريخ البداية + الاستحقاق + الساعات المقدرة + نسبة الإنجاز";
                txtC2Title.Text   = "🔗 نظام الاعتماديات (Dependencies)";
                // The arrow lines start with two spaces so they read as sub-points under the
                // bullet before them; when adding a line, keep the "\n" at the end of each one.
                txtC2Body.Text    = "• كل مهمة يمكنها الاعتماد على مهمة سابقة واحدة\n" +
                                    "• 'تعتمد على' = لا يمكن بدء هذه المهمة قبل اكتمال المهمة السابقة\n" +
                                    "• إذا اخترت مهمة سابقة لم تكتمل:\n" +
                                    "  → الحالة تتحول تلقائياً إلى 'محظور' (Blocked)\n" +
                                    "  → يظهر تحذير برتقالي في الأعلى\n" +
                                    "  → النظام يمنعك من تغيير الحالة لـ 'جاري' أو 'مكتمل'\n" +
                                    "• عند اكتمال المهمة السابقة → يمكنك بدء المهمة التابعة\n" +
                                    "• Grid يعرض عمود 🔗: 🔒 TSK-xxx (محظورة) أو ✅ TSK-xxx (جاهزة)\n" +
                                    "• لا يمكن حذف مهمة تعتمد عليها مهام أخرى";
                txtC3Title.Text   = "Dashboard والتصفية";
                // This card names six dashboard cards; if the dashboard changes, the count and the
                // list must be edited in both branches.
                txtC3Body.Text    = "• 6 بطاقات: الإجمالي + للتنفيذ + جاري + مكتمل + متأخر + محظور\n" +
                                    "• 'متأخر' = تاريخ الاستحقاق فات + غير مكتمل\n" +
                                    "• 'محظور' = المهمة معلقة بسبب اعتمادية أو حالة Blocked\n" +
                                    "• فلتر بالحالة والأولوية لتسهيل البحث\n" +
                                    "• Progress Bar بألوان حسب نسبة الإنجاز";
                txtC4Title.Text   = "نصائح";
                txtC4Body.Text    = "• تغيير الحالة لـ 'مكتمل' يضبط الإنجاز على 100% تلقائياً\n" +
                                    "• تغيير الحالة لـ 'مكتمل' يسجّل تاريخ الانتهاء الفعلي تلقائياً\n" +
                                    "• مثال اعتمادية: 'تصميم' تعتمد على 'تحليل المتطلبات'\n" +
                                    "• استخدم الطباعة لمراجعة المهام في الاجتماعات";
                btnOK.Content       = "فهمت ✓";
            }
            else
            {
                // Set explicitly so the English sheet is always left-to-right.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text   = "Tasks Help";
                txtHelpSubtitle.Text= "Task system and dependency management";
                txtC1Title.Text   = "Task Data";
                txtC1Body.Text    = "• Auto code (TSK-0001) + bilingual name\n" +
                                    "• Project (required) + Phase (optional)\n" +
                                    "• Assigned to: employee responsible for the task\n" +
                                    "• Priority: Critical/High/Medium/Normal/Low (with icon & color)\n" +
                                    "• Status: Todo → Working → Hold/Blocked → Done\n" +
                                    "• Start date + Due date + Estimated hours + Completion %";
                txtC2Title.Text   = "🔗 Dependency System";
                // Holds the same nine dependency lines as the Arabic card, in the same order; keep
                // them paired when editing.
                txtC2Body.Text    = "• Each task can depend on one previous task\n" +
                                    "• 'Depends on' = cannot start this task before the previous one completes\n" +
                                    "• If you select an incomplete dependency:\n" +
                                    "  → Status auto-changes to 'Blocked'\n" +
                                    "  → Orange warning appears at top\n" +
                                    "  → System prevents changing status to 'Working' or 'Done'\n" +
                                    "• When dependency completes → you can start the dependent task\n" +
                                    "• Grid shows 🔗 column: 🔒 TSK-xxx (blocked) or ✅ TSK-xxx (ready)\n" +
                                    "• Cannot delete a task that other tasks depend on";
                txtC3Title.Text   = "Dashboard & Filtering";
                txtC3Body.Text    = "• 6 cards: Total + Todo + Working + Done + Overdue + Blocked\n" +
                                    "• 'Overdue' = due date passed + not completed\n" +
                                    "• 'Blocked' = task waiting due to dependency or Blocked status\n" +
                                    "• Filter by status and priority for easy search\n" +
                                    "• Progress bar colored by completion %";
                txtC4Title.Text   = "Tips";
                txtC4Body.Text    = "• Setting status to 'Done' auto-sets completion to 100%\n" +
                                    "• Setting status to 'Done' auto-records actual end date\n" +
                                    "• Dependency example: 'Design' depends on 'Requirements Analysis'\n" +
                                    "• Use print for task review in meetings";
                btnOK.Content       = "Got it ✓";
            }
        }
    }
}

/*
 * Displays the progress-update help dialog in Arabic right-to-left or English left-to-right text.
 * The text explains how progress entries are recorded, how a task's figures are rebuilt from the
 * log and which save rules apply. The constructor builds the XAML controls, keeps the requested
 * language and the app-wide dark-mode flag, writes the text and then applies the palette. The
 * language stays fixed after construction, whereas the public ApplyTheme can recolour the window
 * again. The OK and close buttons both just close it.
 */
using System;
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class TaskProgressHelpWindow : Window
    {
        /// <summary>
        /// The requested language; the only check against it is equality with 0, which means
        /// Arabic.
        /// </summary>
        private int _language;
        /// <summary>
        /// Remembered theme, overwritten first thing in ApplyTheme and then used for the card
        /// backgrounds.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The default argument 0 opens the dialog in Arabic.
        /// </summary>
        public TaskProgressHelpWindow(int language = 0)
        {
            // Needed before the Apply calls because it assigns card1, txtHelpTitle and the other
            // named fields they set.
            InitializeComponent();
            _language = language;
            // A snapshot of the shared setting taken at construction time.
            _isDarkMode = App.IsDarkMode;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Neither handler sets a result or keeps state, so the two are interchangeable.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Both branches set the identical five keys in this window's own Resources, so a theme
            // switch replaces every entry.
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
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Uses the same colour as the CardBackgroundBrush entry just written and assigns it
            // straight to the three named cards; no other element is touched here.
            var cardBg = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
        }

        /// <summary>
        /// For example, "#1E293B" becomes an opaque Color through WPF's ColorConverter. A new brush
        /// is built on each call, so repeated theme switches create fresh objects.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Strict equality: 0 yields Arabic and every other value yields English.
            if (_language == 0) // Arabic
            {
                // Inherited by the window's children, so the whole layout mirrors.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تحديث الإنجاز";
                txtHelpSubtitle.Text = "شرح نظام تسجيل تقدم المهام";
                txtC1Title.Text = "كيف يعمل التحديث؟";
                txtC1Body.Text = "• اختر المشروع ثم المهمة (تظهر فقط المهام غير المكتملة)\n" +
                                 "• بطاقة معلومات المهمة تعرض: الحالة + الأولوية + المسؤول + الاستحقاق + الساعات + الإنجاز الحالي\n" +
                                 "• أدخل نسبة الإنجاز الجديدة (0-100) + الساعات المبذولة + ملاحظات\n" +
                                 "• اضغط 'تحديث' — يُسجّل في سجل التحديثات";
                txtC2Title.Text = "التحديثات التلقائية على المهمة";
                // This card describes the progress rules in prose only; none of that logic runs in
                // this window, so the text must be kept in step with the screen it describes.
                txtC2Body.Text = "• المهمة تُبنى من سجل التحديثات نفسه، لا بالجمع التراكمي:\n" +
                                 "  → completion_pct = أعلى نسبة في السجل\n" +
                                 "  → actual_hours = مجموع ساعات كل التحديثات\n" +
                                 "  → يبقى الرقم صحيحاً حتى بعد حذف تحديث\n" +
                                 "• الحالة تتحدد تلقائياً: 0% = لم تبدأ · أكثر من 0% = جاري · 100% = مكتملة\n" +
                                 "• actual_start_date و actual_end_date يُسجّلان مرة واحدة ولا يتغيران بعدها\n" +
                                 "• إن تعذّر تحديث المهمة، أُلغى التحديث بالكامل ولا يُسجَّل شيء — السجل لا يكذب أبداً\n" +
                                 "• عند 100% تصبح المهمة مكتملة وتختفي من القائمة";
                txtC3Title.Text = "سجل التحديثات (Log)";
                txtC3Body.Text = "• كل تحديث يسجّل: التاريخ + النسبة القديمة → الجديدة + التغيير + الساعات + المستخدم\n" +
                                 "• التغيير ملون: +أخضر / 0 رمادي / -أحمر\n" +
                                 "• حذف تحديث يحذف الصف المحدد وحده، وتُعاد المهمة للحساب الصحيح فوراً\n" +
                                 "• قيود الحفظ: التاريخ لا يكون مستقبلياً · النسبة من 0 إلى 100 · لا رفع للنسبة بلا ساعات أو ملاحظة · تنبيه عند إنزال النسبة\n" +
                                 "• مرتب من الأحدث للأقدم";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                // Each branch assigns the same nine elements; an element left out of one branch
                // keeps its XAML text when that language is chosen.
                txtHelpTitle.Text = "Progress Update Help";
                txtHelpSubtitle.Text = "Task progress tracking system";
                txtC1Title.Text = "How does it work?";
                txtC1Body.Text = "• Select project then task (only incomplete tasks shown)\n" +
                                 "• Task info card shows: Status + Priority + Assigned + Due + Hours + Current %\n" +
                                 "• Enter new completion % (0-100) + hours spent + notes\n" +
                                 "• Click 'Update' — logged in update history";
                txtC2Title.Text = "Auto-updates on the Task";
                txtC2Body.Text = "• The task is rebuilt from the log itself, not incremented:\n" +
                                 "  → completion_pct = the highest percentage in the log\n" +
                                 "  → actual_hours = the sum of hours across all updates\n" +
                                 "  → the figures stay correct even after an update is deleted\n" +
                                 "• Status is derived automatically: 0% = Todo · above 0% = InProgress · 100% = Done\n" +
                                 "• actual_start_date and actual_end_date are stamped once and never overwritten\n" +
                                 "• If the task cannot be updated the whole update is rolled back — the log never lies\n" +
                                 "• At 100% the task is Done and disappears from the dropdown";
                txtC3Title.Text = "Update Log";
                // Each language is a separate literal with no shared source, so a rule changed in
                // one card body must be changed in the Arabic counterpart too.
                txtC3Body.Text = "• Each update records: Date + Old % → New % + Change + Hours + User\n" +
                                 "• Change colored: +green / 0 gray / -red\n" +
                                 "• Deleting an update removes only the selected row, and the task is recalculated at once\n" +
                                 "• Save rules: no future dates · 0-100 only · no increase without hours or a note · confirmation when the percentage drops\n" +
                                 "• Sorted newest to oldest";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

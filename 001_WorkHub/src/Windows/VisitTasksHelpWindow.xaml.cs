/*
 * Shows fixed help text for recording the tasks done during a rep's visit, in Arabic or English,
 * with a light or dark palette. The constructor must call InitializeComponent first, because
 * ApplyLanguage and ApplyTheme write to named elements it creates. The theme comes from
 * App.IsDarkMode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class VisitTasksHelpWindow : Window
    {
        /// <summary>
        /// A value of 0 selects the Arabic right-to-left text, and any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Language is applied before theme. The two touch different properties, so swapping their
        /// order would give the same result.
        /// </summary>
        public VisitTasksHelpWindow(int language = 0) { InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode; ApplyLanguage(); ApplyTheme(_isDarkMode); }
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// The close button and the OK button both just close the window, and neither sets a
        /// DialogResult.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// This is public so the palette can be switched on an open window. It overwrites the five
        /// brush keys in this window's own Resources.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) { Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1"); }
            else { Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569"); }
            // The three cards get the same colour as CardBackgroundBrush, set directly on each
            // element.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg; card3.Background = cardBg;
        }
        /// <summary>
        /// Each call builds a new brush. ConvertFromString throws on a malformed hex string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        /// <summary>
        /// This is called only from the constructor, so the language stays fixed for the window's
        /// lifetime.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection is inherited in WPF, so setting it on the window mirrors the whole
                // layout.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة مهام الزيارة"; txtHelpSubtitle.Text = "شرح تسجيل المهام التي ينجزها المندوب أثناء الزيارة";
                txtC1Title.Text = "كيف تعمل؟";
                txtC1Body.Text = "• اختر المندوب ← التاريخ ← الزيارة من القوائم\n• تظهر بيانات الزيارة: العميل، الوقت، المدة\n• أضف المهام التي أنجزها المندوب أثناء هذه الزيارة\n• كل مهمة لها نوع (من الإعدادات) وحالة إنجاز\n• الجدول يحفظ مسار الصورة والتوقيع (للاستخدام المستقبلي)";
                txtC2Title.Text = "حالات المهمة والإنجاز";
                // This is text only, and nothing is computed here. By the formula it states, 2
                // done and 1 partial out of 4 tasks gives (2 + 0.5) ÷ 4 = 62.5%, which falls in
                // the ≥50% band.
                txtC2Body.Text = "• ✅ تم: المهمة أُنجزت بالكامل (100%)\n• 🔶 جزئي: أُنجزت جزئياً (50%)\n• ❌ لم يتم: المهمة لم تُنجز (0%)\n• ⏳ معلق: لم يبدأ فيها بعد\n\nالإنجاز الكلي = (تم × 1 + جزئي × 0.5) ÷ إجمالي المهام\n• 🟢 ≥80% | 🟡 ≥50% | 🔴 <50%";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• 📷 و ✍️ في الجدول تعني إن نوع المهمة يتطلب صورة/توقيع\n• يمكن إضافة عدة مهام لنفس الزيارة\n• الإنجاز يظهر في تقارير المندوبين\n• المهام تُستخدم في تقرير 'إنجاز المندوب عند العميل'";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Visit Tasks Help"; txtHelpSubtitle.Text = "Recording tasks performed during visits";
                txtC1Title.Text = "How it Works";
                txtC1Body.Text = "• Select Rep → Date → Visit from dropdowns\n• Visit info appears: client, time, duration\n• Add tasks the rep performed during this visit\n• Each task has a type (from settings) and completion status\n• Table stores photo and signature paths (for future use)";
                txtC2Title.Text = "Task Status & Achievement";
                txtC2Body.Text = "• ✅ Done: Task fully completed (100%)\n• 🔶 Partial: Partially completed (50%)\n• ❌ Not Done: Task not completed (0%)\n• ⏳ Pending: Not started yet\n\nOverall = (Done × 1 + Partial × 0.5) ÷ total tasks\n• 🟢 ≥80% | 🟡 ≥50% | 🔴 <50%";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• 📷 and ✍️ in grid mean task type requires photo/signature\n• Multiple tasks can be added per visit\n• Achievement appears in rep reports\n• Tasks feed into 'Visit Achievement Report'";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

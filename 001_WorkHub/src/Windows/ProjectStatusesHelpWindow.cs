/*
 * Shows a fixed help dialog about project statuses, with its text picked by a language code and
 * its colors by a dark or light flag. The constructor builds the XAML tree, stores the language
 * and the app-wide dark-mode setting, fills every label through ApplyLanguage, then paints the
 * window through ApplyTheme. ApplyTheme is public, so it can be called again on an open window to
 * switch palettes. Both buttons just close the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Windows
{
    public partial class ProjectStatusesHelpWindow : Window
    {
        /// <summary>
        /// Language code from the caller: 0 selects Arabic with right-to-left layout, and any other
        /// value, negatives included, selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the last theme applied; each ApplyTheme call overwrites it.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// InitializeComponent must run first because ApplyLanguage and ApplyTheme write to named
        /// elements it creates. The language defaults to 0, so a caller passing nothing gets
        /// Arabic.
        /// </summary>
        public ProjectStatusesHelpWindow(int language = 0) { InitializeComponent(); _language = language; _isDarkMode = App.IsDarkMode; ApplyLanguage(); ApplyTheme(_isDarkMode); }
        /// <summary>
        /// The header close button and the footer OK button both close the window without setting a
        /// DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Replaces window-level brush resources so that elements looking them up by key show
            // the new palette. Both branches set the same five keys, so switching modes never
            // leaves a stale brush behind.
            if (isDarkMode) { Resources["WindowBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["FooterBackgroundBrush"] = TB("#1E293B"); Resources["TitleForegroundBrush"] = TB("#F1F5F9"); Resources["TextForegroundBrush"] = TB("#CBD5E1"); }
            else { Resources["WindowBackgroundBrush"] = TB("#F8FAFC"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White; Resources["FooterBackgroundBrush"] = TB("#F1F5F9"); Resources["TitleForegroundBrush"] = TB("#1E293B"); Resources["TextForegroundBrush"] = TB("#475569"); }
            // Card backgrounds are also assigned directly. A local value outranks styles and
            // resource references, so all three cards match the card color in either mode.
            var cb = isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White; card1.Background = cb; card2.Background = cb; card3.Background = cb;
        }
        /// <summary>
        /// Parses a hex color string into a new brush on each call. ColorConverter throws
        /// FormatException on text it cannot parse, so only well-formed color strings belong here.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string h) => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(h));

        private void ApplyLanguage()
        {
            // Only 0 is tested, so every other code falls through to English.
            if (_language == 0)
            {
                // Mirrors the whole window so the Arabic text and layout read right to left.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة حالات المشاريع";
                txtHelpSubtitle.Text = "شرح تعريف مراحل وحالات المشاريع";
                txtC1Title.Text = "الحالات الافتراضية (6 حالات)";
                txtC1Body.Text = "• ⚪ مخطط (Planned) — المشروع في مرحلة التخطيط\n• 🔵 قيد التنفيذ (In Progress) — العمل جاري\n• 🟡 متوقف (On Hold) — تم إيقافه مؤقتاً\n• 🟣 مراجعة (Under Review) — بانتظار المراجعة/الموافقة\n• 🟢 مكتمل (Completed) — تم الانتهاء ✅ نهائية\n• 🔴 ملغي (Cancelled) — تم إلغاؤه ❌ نهائية";
                txtC2Title.Text = "الترتيب والنهائية";
                txtC2Body.Text = "• الترتيب (sort_order) يحدد تسلسل الحالات في القوائم\n• 'نهائية' (is_final) تعني أن المشروع انتهى — لا يمكن تعديله\n• الحالات النهائية: مكتمل + ملغي\n• الحالات غير النهائية: مخطط + قيد التنفيذ + متوقف + مراجعة\n• اللون يظهر كـ badge في شاشة المشاريع والتقارير";
                txtC3Title.Text = "نصائح";
                txtC3Body.Text = "• يمكن إضافة حالات مخصصة حسب طبيعة العمل\n• لا يمكن حذف حالة مرتبطة بمشاريع\n• يجب وجود حالة نهائية واحدة على الأقل (مكتمل)\n• الألوان تسهّل التمييز البصري في التقارير";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Set explicitly so a window built for English is always left to right.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Project Statuses Help";
                txtHelpSubtitle.Text = "Defining project stages and statuses";
                txtC1Title.Text = "Default Statuses (6 statuses)";
                txtC1Body.Text = "• ⚪ Planned — Project in planning phase\n• 🔵 In Progress — Work is ongoing\n• 🟡 On Hold — Temporarily paused\n• 🟣 Under Review — Awaiting review/approval\n• 🟢 Completed — Finished ✅ Final\n• 🔴 Cancelled — Cancelled ❌ Final";
                txtC2Title.Text = "Sort Order & Final";
                txtC2Body.Text = "• Sort order defines status sequence in dropdowns\n• 'Final' (is_final) means project ended — no more edits\n• Final statuses: Completed + Cancelled\n• Non-final: Planned + In Progress + On Hold + Review\n• Color appears as badge in projects screen and reports";
                txtC3Title.Text = "Tips";
                txtC3Body.Text = "• Add custom statuses based on your workflow\n• Cannot delete statuses linked to projects\n• At least one final status (Completed) must exist\n• Colors enable quick visual distinction in reports";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

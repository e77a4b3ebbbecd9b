/*
 * Shows a fixed help dialog about late arrivals. The constructor builds the XAML tree, fills every
 * title, body and button caption in one of two languages, then colours the window for the app's
 * current theme. ApplyLanguage and ApplyTheme write only to controls and resources that
 * InitializeComponent creates, so they must run after it. ApplyTheme is public and can be called
 * again on an open window to switch theme, while the language is fixed at construction. Both
 * button handlers just close the window, and nothing is passed back to the caller.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class LateArrivalsHelpWindow : Window
    {
        /// <summary>
        /// Language code from the caller: 0 selects right-to-left Arabic text, and any other value,
        /// negative ones included, selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Theme most recently applied by ApplyTheme, seeded from the app-wide setting.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// Defaults to language 0. Language is applied before theme, but the two calls set separate
        /// properties, so swapping them would not change the result.
        /// </summary>
        public LateArrivalsHelpWindow(int language = 0)
        {
            // Must come first: it creates txtHelpTitle, card1 and the other named elements that
            // the next calls write to, and they would be null before it.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The title-bar close button and the OK button behave the same; neither sets a
        /// DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { Close(); }
        private void BtnOK_Click(object s, RoutedEventArgs e) { Close(); }

        /// <summary>
        /// Replaces five brush keys in the window's own resource dictionary with a dark or light
        /// palette. Elements that look these keys up dynamically repaint at once, so this is safe
        /// to call repeatedly.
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
            // All five cards also get their Background set directly, to the same colour as
            // CardBackgroundBrush in each theme, so they change even if they do not track that
            // key.
            var br = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = card2.Background = card3.Background = card4.Background = card5.Background = br;
        }

        /// <summary>
        /// Builds a new brush from a "#RRGGBB" string on every call. ColorConverter throws on a
        /// malformed string, so every literal passed in must stay a valid colour.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every caption from one of two hard-coded sets. The branches must cover the same
        /// controls, because any control skipped in one language keeps its XAML text.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Right-to-left flow mirrors the whole layout, including card order and bullet
                // alignment, for the Arabic text.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة التأخير عن الحضور";
                txtHelpSubtitle.Text = "شرح مستويات التأخير وسياسات الخصم";
                txtC1Title.Text = "مستويات التأخير";
                txtC1Body.Text = "• 🟢 بسيط (1-5 دقائق): تأخير طفيف - بدون خصم\n• 🟡 متوسط (6-15 دقيقة): خصم بالدقائق الفعلية\n• 🟠 شديد (16-30 دقيقة): خصم الدقائق × 1.5\n• 🔴 خطير (أكثر من 30 دقيقة): خصم الدقائق × 2";
                txtC2Title.Text = "سياسة الخصم";
                txtC2Body.Text = "• يتم حساب مبلغ الخصم = (دقائق الخصم ÷ 60) × الأجر بالساعة\n• مثال: تأخير 20 دقيقة (شديد) = 30 دقيقة خصم × الأجر\n• التأخير البسيط (أقل من 5 دقائق) لا يُخصم منه\n• يمكن تعديل سياسة الخصم حسب نظام الشركة";
                txtC3Title.Text = "قبول الأعذار";
                txtC3Body.Text = "• اختر السجل ثم اضغط 'قبول عذر' لإعفاء الموظف\n• عند قبول العذر يتم إلغاء خصم التأخير تلقائياً\n• يُفضل كتابة سبب العذر في حقل 'السبب'\n• أمثلة: ازدحام مروري، موعد طبي، ظروف طارئة";
                txtC4Title.Text = "الميزات والأدوات";
                txtC4Body.Text = "• فلتر حسب التاريخ والقسم ومستوى الشدة\n• بطاقات ملخص: إجمالي التأخيرات والدقائق والمتوسط\n• إعادة حساب جماعية للخصومات\n• طباعة تقرير التأخير\n• تعديل السبب والملاحظات بالنقر المزدوج";
                txtC5Title.Text = "مصدر البيانات";
                txtC5Body.Text = "• يتم سحب بيانات التأخير من سجل الحضور اليومي\n• يُحسب التأخير بمقارنة وقت الحضور مع بداية الوردية\n• يتم إنشاء جدول late_arrivals تلقائياً عند أول حفظ\n• البيانات مرتبطة بجدول الموظفين والأقسام والورديات";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Late Arrivals Help";
                txtHelpSubtitle.Text = "Severity levels and deduction policies explained";
                txtC1Title.Text = "Severity Levels";
                // The text only describes the rules and nothing here computes a deduction. Worked
                // from it: 20 minutes late is severe, so 20 × 1.5 = 30 deduction minutes, worth
                // (30 ÷ 60) × hourly rate, which is half an hour's pay.
                txtC1Body.Text = "• 🟢 Minor (1-5 min): Slight delay - no deduction\n• 🟡 Moderate (6-15 min): Deduct actual minutes\n• 🟠 Severe (16-30 min): Deduct minutes × 1.5\n• 🔴 Critical (30+ min): Deduct minutes × 2";
                txtC2Title.Text = "Deduction Policy";
                txtC2Body.Text = "• Deduction amount = (deduction min ÷ 60) × hourly rate\n• Example: 20 min late (severe) = 30 min deduction × rate\n• Minor delays (under 5 min) have no deduction\n• Deduction policy can be customized per company rules";
                txtC3Title.Text = "Accepting Excuses";
                txtC3Body.Text = "• Select record then click 'Excuse' to waive the deduction\n• Excusing automatically zeroes the deduction\n• It's recommended to fill in the reason field\n• Examples: traffic, medical appointment, emergency";
                txtC4Title.Text = "Features & Tools";
                txtC4Body.Text = "• Filter by date, department, and severity level\n• Summary cards: total late, minutes, and average\n• Batch recalculation of deductions\n• Print late arrivals report\n• Edit reason and notes with double-click";
                txtC5Title.Text = "Data Source";
                txtC5Body.Text = "• Late data is pulled from daily attendance records\n• Lateness calculated by comparing check-in vs shift start\n• late_arrivals table is auto-created on first save\n• Data linked to employees, departments, and shifts tables";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a fixed help sheet for the onboarding screen in two languages, in a small window with four
 * text cards. The constructor runs InitializeComponent, stores the language code and reads the
 * app-wide dark-mode flag. It then fills every text element through ApplyLanguage and colors the
 * window through ApplyTheme. No data is loaded: all titles and bullets are string literals, so a
 * given language always shows the same content. The close and OK buttons both just close the
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows {

    public partial class OnboardingHelpWindow : Window {

        /// <summary>
        /// Language code read only by ApplyLanguage: 0 selects the Arabic, right-to-left text, and
        /// every other value, such as 1 or -5, falls to the English branch.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last theme passed to ApplyTheme; it is written there before being read, so it always
        /// matches the brushes currently applied.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// InitializeComponent has to come first, because the named text blocks, buttons and cards
        /// are null until it runs and both Apply methods write to them.
        /// </summary>
        public OnboardingHelpWindow(int language = 0) {
            InitializeComponent();
            _language = language;
            // The global flag is sampled only once, here; if it changes while the window is open,
            // the colors stay as they are until ApplyTheme is called again.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// Close raises the normal Closing and Closed events, so a caller that used ShowDialog gets
        /// control back from either button.
        /// </summary>
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Public so an owner can restyle a window that is already open: each call overwrites the
        /// five brush keys in the window's own resource dictionary and repaints the four cards.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) {
            _isDarkMode = isDarkMode;
            if (isDarkMode) {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            } else {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }
            // Each card's Background is set as a local value equal to the CardBackgroundBrush
            // entry, and a local value takes precedence over style setters, so the cards show the
            // theme color however their Background is otherwise set.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb;
            card3.Background = cb; card4.Background = cb;
        }

        /// <summary>
        /// Builds a fresh brush on each call from a "#RRGGBB" string;
        /// ColorConverter.ConvertFromString throws a FormatException on text it cannot parse, and
        /// only literal, well-formed codes are passed here.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage() {
            if (_language == 0) {
                // Setting FlowDirection on the window mirrors the whole layout, since child
                // elements inherit the value unless they set their own.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة التهيئة للعمل";
                txtHelpSubtitle.Text = "متابعة عملية تهيئة الموظفين الجدد";
                txtC1Title.Text = "شاشة التهيئة الرئيسية";
                txtC1Body.Text = "• تعرض جميع عمليات التهيئة مع نسبة الإنجاز\n" +
                    "• 6 بطاقات KPI: إجمالي، انتظار، جارية، مكتملة، متأخرة، ملغاة\n" +
                    "• شريط تقدم ملون لكل سجل (أخضر ≥80%, أصفر ≥40%, أحمر <40%)\n" +
                    "• عمود المهام يعرض (مكتملة/إجمالي)\n" +
                    "• كشف تلقائي للمتأخرة: due_date < اليوم وغير مكتملة\n" +
                    "• انقر مزدوج لفتح قائمة المهام";
                txtC2Title.Text = "قائمة مهام التهيئة";
                txtC2Body.Text = "• 10 مهام افتراضية تُضاف تلقائياً عند إنشاء تهيئة جديدة:\n" +
                    "  إعداد البريد، تجهيز المكتب، بطاقة الهوية، توقيع العقد،\n" +
                    "  جهاز الكمبيوتر، جلسة تعريفية، تعريف بالفريق،\n" +
                    "  سياسات الشركة، الحساب البنكي، التأمين الصحي\n" +
                    "• كل مهمة لها: اسم + مسؤول + موعد + حالة إكمال\n" +
                    "• ➕ إضافة مهام جديدة inline + 🗑\uFE0F حذف مهام";
                txtC3Title.Text = "التقدم والإكمال التلقائي";
                txtC3Body.Text = "• نسبة الإنجاز = (مكتملة ÷ إجمالي) × 100\n" +
                    "• شريط تقدم بصري يتحدث لحظياً مع كل ✓\n" +
                    "• عند إكمال 100%: الحالة تتحول تلقائياً لـ «مكتملة» 🎉\n" +
                    "• الكود يُنشأ تلقائياً بصيغة ONB00001";
                txtC4Title.Text = "الحفظ والربط";
                txtC4Body.Text = "• يمكن ربط التهيئة بعرض وظيفي (Accepted فقط)\n" +
                    "• عند إكمال التهيئة: حالة المرشح المربوط تتحول لـ «Hired»\n" +
                    "• يتم حفظ onboarding + onboarding_checklist معاً\n" +
                    "• الحذف وإعادة الإدراج للمهام عند كل حفظ\n" +
                    "• 💾 حفظ وجديد أو 💾 حفظ وإغلاق";
                btnOK.Content = "فهمت ✓";
            } else {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Onboarding Help";
                txtHelpSubtitle.Text = "Track new employee onboarding process";
                txtC1Title.Text = "Onboarding List";
                txtC1Body.Text = "• Shows all onboarding records with completion %\n" +
                    "• 6 KPI cards: Total, Pending, In Progress, Completed, Overdue, Cancelled\n" +
                    "• Color progress bar (green ≥80%, yellow ≥40%, red <40%)\n" +
                    "• Tasks column shows (done/total)\n" +
                    "• Auto-detects overdue: due_date < today and not completed\n" +
                    "• Double-click to open checklist";
                txtC2Title.Text = "Onboarding Checklist";
                txtC2Body.Text = "• 10 default tasks auto-added for new onboarding:\n" +
                    "  Email setup, Workspace prep, ID card, Sign contract,\n" +
                    "  Laptop delivery, Orientation, Team intro,\n" +
                    "  Company policies, Bank account, Health insurance\n" +
                    "• Each task: name + assigned to + due date + completion\n" +
                    "• ➕ Add new tasks inline + 🗑\uFE0F Delete tasks";
                txtC3Title.Text = "Progress & Auto-Complete";
                txtC3Body.Text = "• Completion % = (done ÷ total) × 100\n" +
                    "• Visual progress bar updates in real-time with each ✓\n" +
                    "• At 100%: status auto-changes to 'Completed' 🎉\n" +
                    "• Code auto-generated as ONB00001";
                txtC4Title.Text = "Save & Linking";
                txtC4Body.Text = "• Can link to accepted job offer\n" +
                    "• When completed: linked candidate status → 'Hired'\n" +
                    "• Saves onboarding + onboarding_checklist together\n" +
                    "• Delete & re-insert tasks on each save\n" +
                    "• 💾 Save & New or 💾 Save & Close";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

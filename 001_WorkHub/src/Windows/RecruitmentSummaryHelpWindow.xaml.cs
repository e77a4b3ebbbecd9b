/*
 * Builds a read-only help window for the recruitment summary dashboard, choosing Arabic or English
 * wording and one of two color schemes when it is constructed. All wording is fixed literals
 * assigned to named text blocks, covering KPI cards, charts, recent activity and top candidates.
 * The counts and formulas it quotes are display text only and are not computed here. ApplyLanguage
 * sets FlowDirection and content, ApplyTheme sets resource brushes and card backgrounds, and both
 * buttons dismiss the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows {

    public partial class RecruitmentSummaryHelpWindow : Window {

        /// <summary>
        /// Read only by ApplyLanguage; the constructor's default of 0 makes Arabic the choice when
        /// no argument is given.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public RecruitmentSummaryHelpWindow(int language = 0) {
            InitializeComponent();
            _language = language;
            // App.IsDarkMode is copied into the field and then passed straight to ApplyTheme,
            // which writes it back, so the field ends up equal to the global flag at the moment
            // the window opens.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The handlers do nothing beyond Close; the window holds no editable state, so nothing is
        /// confirmed or written when it closes.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Only the five resource keys and the four card backgrounds change here; text colors
        /// follow from whatever elements use TitleForegroundBrush and TextForegroundBrush.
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
            // Light mode gives the cards plain white and dark mode the same hex code as the card
            // resource, so both paths leave the card colors and the resource in agreement.
            var cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb;
            card3.Background = cb; card4.Background = cb;
        }

        /// <summary>
        /// Each call parses the hex string again and returns a new, unfrozen brush owned by
        /// whichever resource or card it is assigned to.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage() {
            if (_language == 0) {
                // Each branch sets the direction explicitly instead of relying on the default, so
                // right-to-left always pairs with the Arabic strings and left-to-right with the
                // English ones.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة ملخص التوظيف";
                txtHelpSubtitle.Text = "لوحة تحكم شاملة لكل عمليات التوظيف";
                txtC1Title.Text = "بطاقات المؤشرات (8 KPIs)";
                // Bullets are joined with + and separated by \n, so each one shows on its own line
                // in the text block.
                txtC1Body.Text = "• 📋 الإعلانات: إجمالي job_postings\n" +
                    "• 👥 المرشحين: إجمالي candidates\n" +
                    "• 🎤 المقابلات: إجمالي interviews\n" +
                    "• 📝 التقييمات: إجمالي interview_evaluations\n" +
                    "• 📨 العروض: إجمالي job_offers\n" +
                    "• ✅ تم التوظيف: candidates بحالة Hired\n" +
                    "• 🚀 التهيئة: إجمالي onboarding\n" +
                    "• 📈 معدل التحويل: (Hired ÷ Candidates) × 100";
                txtC2Title.Text = "الرسوم البيانية (4 Charts)";
                txtC2Body.Text = "• 🔄 مسار التوظيف: أشرطة أفقية لكل مرحلة (7 مراحل)\n" +
                    "• 📊 مصادر التوظيف: توزيع المصادر (LinkedIn, Indeed, Referral..)\n" +
                    "• 📈 الاتجاه الشهري: عدد المرشحين الجدد لآخر 6 أشهر\n" +
                    "• 🏆 أعلى الإعلانات: أكثر 8 إعلانات بعدد المتقدمين";
                txtC3Title.Text = "آخر النشاطات";
                txtC3Body.Text = "• يعرض آخر 3 مرشحين جدد + 3 مقابلات + 2 عروض\n" +
                    "• كل نشاط يظهر: الأيقونة + الاسم + التفصيل + التاريخ\n" +
                    "• ملون حسب النوع (👤 نيلي, 🎤 أصفر, 📨 أخضر)";
                txtC4Title.Text = "أفضل المرشحين";
                txtC4Body.Text = "• يعرض أفضل 8 مرشحين بتقييم ≥ 3 نجوم\n" +
                    "• مرتبين حسب التقييم ثم الخبرة\n" +
                    "• كل مرشح: الاسم + نجوم + سنوات + badge الحالة\n" +
                    "• 🖨\uFE0F الطباعة تصدر KPIs كجدول مراحل وأعداد";
                btnOK.Content = "فهمت ✓";
            } else {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Recruitment Summary Help";
                txtHelpSubtitle.Text = "Comprehensive recruitment dashboard";
                txtC1Title.Text = "KPI Cards (8 Metrics)";
                txtC1Body.Text = "• 📋 Postings: total job_postings\n" +
                    "• 👥 Candidates: total candidates\n" +
                    "• 🎤 Interviews: total interviews\n" +
                    "• 📝 Evaluations: total interview_evaluations\n" +
                    "• 📨 Offers: total job_offers\n" +
                    "• ✅ Hired: candidates with status Hired\n" +
                    "• 🚀 Onboarding: total onboarding records\n" +
                    "• 📈 Conversion Rate: (Hired ÷ Candidates) × 100";
                txtC2Title.Text = "Charts (4 Visualizations)";
                txtC2Body.Text = "• 🔄 Pipeline: horizontal bars for each stage (7 stages)\n" +
                    "• 📊 Sources: distribution of candidate sources\n" +
                    "• 📈 Monthly Trend: new candidates per month (last 6 months)\n" +
                    "• 🏆 Top Postings: top 8 postings by applicant count";
                txtC3Title.Text = "Recent Activity";
                txtC3Body.Text = "• Shows latest 3 candidates + 3 interviews + 2 offers\n" +
                    "• Each entry: icon + name + detail + date\n" +
                    "• Color-coded by type (👤 indigo, 🎤 amber, 📨 green)";
                txtC4Title.Text = "Top Candidates";
                txtC4Body.Text = "• Shows top 8 candidates with rating ≥ 3 stars\n" +
                    "• Sorted by rating then experience\n" +
                    "• Each candidate: name + stars + years + status badge\n" +
                    "• 🖨\uFE0F Print exports KPIs as stage/count table";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

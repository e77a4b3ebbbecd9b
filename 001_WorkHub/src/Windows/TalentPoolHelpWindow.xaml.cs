/*
 * Populates a four-card help dialog about the talent pool with Arabic or English text and colours
 * it for dark or light mode. Construction reads the language argument and App.IsDarkMode, sets the
 * text and layout direction, then applies the palette. ApplyTheme is public for later theme
 * switches, and the text stays fixed after construction. Closing through either button just calls
 * Close.
 */
using System;
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class TalentPoolHelpWindow : Window
    {
        /// <summary>
        /// Compared only against 0 in ApplyLanguage: 0 is Arabic, and every other value is English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// A call with no argument, new TalentPoolHelpWindow(), yields language 0 and so the
        /// Arabic, right-to-left window.
        /// </summary>
        public TalentPoolHelpWindow(int language = 0)
        {
            // The elements that ApplyLanguage and ApplyTheme write to exist only after this call,
            // so it has to come first.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Each call swaps in new brush objects for the five resource keys and for the four card
        /// backgrounds. Calling it twice with the same flag just rebuilds identical colours.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            // The card brush choice further down reads this field, so it is updated before that
            // choice is made.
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
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // The dark value matches the CardBackgroundBrush resource set above, but TB is called
            // again, so it is a distinct brush object. Light mode shares the static Brushes.White.
            var cb = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cb; card2.Background = cb; card3.Background = cb; card4.Background = cb;
        }

        /// <summary>
        /// Hex string to SolidColorBrush via ColorConverter. A value that is not a recognised
        /// colour string throws at parse time.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // The Arabic branch also switches the window to right-to-left, and that setting passes
            // down to all child elements.
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة مجمع المواهب";
                txtHelpSubtitle.Text = "المرشحون المميزون والمؤهلون للمستقبل";
                txtC1Title.Text = "ما هو مجمع المواهب؟";
                // The entry, exclusion and sort rules in this text are display wording only.
                // Changing the pool's actual selection elsewhere would leave these strings to be
                // updated by hand in both language branches.
                txtC1Body.Text = "• يعرض المرشحين المميزين المؤهلين لفرص مستقبلية\n• معايير الدخول: تقييم 3 نجوم فأعلى أو حالة «قائمة قصيرة/عرض مقدم»\n• يستبعد تلقائياً: تم التوظيف، مرفوض، انسحب\n• مرتب حسب: التقييم (تنازلي) ثم الخبرة (تنازلي)\n• يُحدّث تلقائياً عند تغيير تقييم أو حالة المرشح";
                txtC2Title.Text = "بطاقات التصنيف";
                txtC2Body.Text = "• 🌟 ★★★★★: مرشحون بتقييم 5 نجوم (الأفضل)\n• ⭐ ★★★★☆: مرشحون بتقييم 4 نجوم\n• 📄 لديهم CV: مرشحون مرفق معهم سيرة ذاتية\n• 🎯 خبرة 5+: خبرة 5 سنوات فأكثر\n• 🆕 حديثون: خبرة سنة أو أقل\n• اضغط البطاقة للتصفية، اضغط مرة أخرى لإلغاء الفلتر";
                txtC3Title.Text = "التصفية والبحث";
                txtC3Body.Text = "• ابحث بالاسم أو الكود أو المهارات أو البريد\n• فلتر المؤهل: ثانوية، دبلوم، بكالوريوس، ماجستير، دكتوراه\n• فلتر المصدر: LinkedIn, Indeed, ترشيح, وكالة\n• المؤهل يظهر كشارة ملونة في الجدول\n• المصدر يظهر كشارة ملونة أيضاً";
                txtC4Title.Text = "إزالة وإدارة";
                // Both language variants must stay in step: the Arabic and English bodies state
                // the same rating threshold and removal behaviour.
                txtC4Body.Text = "• 🚫 إزالة: يخفض تقييم المرشح إلى 2 (يخرج من المجمع)\n• انقر مزدوج لفتح بيانات المرشح وتعديلها\n• لإضافة مرشح للمجمع: ارفع تقييمه إلى 3+ من شاشة المرشحين\n• أو غيّر حالته إلى «قائمة قصيرة» أو «عرض مقدم»\n• يمكن طباعة القائمة الحالية 🖨️";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Left-to-right is set explicitly so the English layout does not depend on the
                // XAML default.
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Talent Pool Help";
                txtHelpSubtitle.Text = "Top candidates for future opportunities";
                txtC1Title.Text = "What is the Talent Pool?";
                txtC1Body.Text = "• Shows top candidates qualified for future opportunities\n• Entry criteria: rating 3+ stars OR status ShortListed/Offered\n• Auto-excludes: Hired, Rejected, Withdrawn\n• Sorted by: rating (desc) then experience (desc)\n• Auto-updates when candidate rating or status changes";
                txtC2Title.Text = "Classification Cards";
                txtC2Body.Text = "• 🌟 ★★★★★: 5-star rated candidates (the best)\n• ⭐ ★★★★☆: 4-star rated candidates\n• 📄 With CV: candidates with attached resume\n• 🎯 5+ yrs: 5+ years experience\n• 🆕 Fresh: 1 year experience or less\n• Click card to filter, click again to clear";
                txtC3Title.Text = "Filtering & Search";
                txtC3Body.Text = "• Search by name, code, skills or email\n• Qualification filter: HS, Diploma, Bachelor, Master, PhD\n• Source filter: LinkedIn, Indeed, Referral, Agency\n• Qualification shows as colored badge in grid\n• Source also displayed as colored badge";
                txtC4Title.Text = "Remove & Manage";
                txtC4Body.Text = "• 🚫 Remove: lowers rating to 2 (exits pool)\n• Double-click to open and edit candidate details\n• To add to pool: raise rating to 3+ from Candidates screen\n• Or change status to ShortListed or Offered\n• Print current list with 🖨️";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

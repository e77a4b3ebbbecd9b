/*
 * Shows a fixed help dialog for the hiring pipeline board, with text chosen by a language code and
 * colours chosen by a dark-mode flag. Construction fills the header, four cards and the OK label
 * through ApplyLanguage, then applies the palette through ApplyTheme. ApplyTheme swaps shared
 * brush keys in the window's resources and also sets each card's background directly. The text is
 * written as plain strings, so this dialog restates the board's behaviour but does not read it
 * from anywhere.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class HiringPipelineHelpWindow : Window
    {
        /// <summary>
        /// Exactly 0 selects the Arabic branch, and any other integer falls through to English.
        /// </summary>
        private int  _language;
        /// <summary>
        /// Starts from App.IsDarkMode and afterwards tracks the most recent ApplyTheme argument.
        /// </summary>
        private bool _isDarkMode;

        public HiringPipelineHelpWindow(int language = 0)
        {
            // The named controls written below, txtC1Body through card4, exist only after this
            // call builds the XAML tree.
            InitializeComponent();
            _language   = language;
            _isDarkMode = App.IsDarkMode;
            // Text and colours do not depend on each other, so either order works once
            // InitializeComponent has run.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons just close the window and leave DialogResult unset.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e)    => Close();

        /// <summary>
        /// Can be called again on an open window. Each call overwrites the same five resource keys
        /// and all four card backgrounds, so repeated calls do not pile up.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // In the dark palette, the card and footer keys get the same colour.
                Resources["WindowBackgroundBrush"]  = TB("#0F172A");
                Resources["CardBackgroundBrush"]    = TB("#1E293B");
                Resources["FooterBackgroundBrush"]  = TB("#1E293B");
                Resources["TitleForegroundBrush"]   = TB("#F1F5F9");
                Resources["TextForegroundBrush"]    = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"]  = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]    = Brushes.White;
                Resources["FooterBackgroundBrush"]  = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]   = TB("#1E293B");
                Resources["TextForegroundBrush"]    = TB("#475569");
            }
            // Sets the card colour as a local value, which outranks style setters, so card1 to
            // card4 follow the theme even if their XAML refers to something else.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Returns a fresh brush each call. Input must be a colour string that ColorConverter
        /// accepts, or ConvertFromString throws.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Only one branch runs, so every control gets exactly one string. A control left out of
        /// one branch keeps its XAML text in that language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // Mirroring the window also reverses the order of the arrows and stages in the
                // text lines below.
                FlowDirection    = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة مسار التوظيف";
                txtHelpSubtitle.Text = "عرض Kanban لمراحل التوظيف";

                txtC1Title.Text = "مسار التوظيف (Pipeline)";
                // The second line starts with two spaces, so it sits under the bullet text as a
                // continuation line rather than as a new bullet.
                txtC1Body.Text  =
                    "• عرض بصري من نوع Kanban لـ 7 مراحل توظيف:\n" +
                    "  🆕 جديد → 🔍 فرز → 🎤 مقابلة → ⭐ تقييم → 📨 عرض → ✅ تم التوظيف | ❌ مرفوض\n" +
                    "• كل مرحلة عمود منفصل بلون مميز\n" +
                    "• عداد المرشحين أعلى كل عمود\n" +
                    "• شريط Funnel أعلى الشاشة يعرض أعداد كل مرحلة بالأسهم\n" +
                    "• معدل التحويل = (موظفون ÷ إجمالي) × 100";

                txtC2Title.Text = "بطاقات المرشحين";
                txtC2Body.Text  =
                    "• كل مرشح يظهر ككارت داخل عمود مرحلته\n" +
                    "• الكارت يحتوي: الاسم + نجوم التقييم + سنوات الخبرة + المصدر\n" +
                    "• المصدر ملون: LinkedIn أزرق، Referral أخضر، Agency بنفسجي\n" +
                    "• الكروت مرتبة حسب التقييم ثم الخبرة (الأعلى أولاً)\n" +
                    "• انقر على الكارت → يفتح صفحة المرشح للتعديل";

                txtC3Title.Text = "إجراءات النقل والرفض";
                txtC3Body.Text  =
                    "• ▶ زر أخضر: نقل للمرحلة التالية\n" +
                    "  New → Screening → Interview → ShortListed → Offered → Hired\n" +
                    "• ✕ زر أحمر: رفض المرشح (ينقل لعمود مرفوض)\n" +
                    "• النقل يحدّث حالة المرشح في قاعدة البيانات مباشرة\n" +
                    "• لا توجد أزرار نقل للمرشحين في Hired أو Rejected\n" +
                    "• تأكيد قبل الرفض بسؤال";

                txtC4Title.Text = "الفلاتر والطباعة";
                txtC4Body.Text  =
                    "• بحث نصي: بالاسم أو الكود\n" +
                    "• فلتر الإعلان الوظيفي: لعرض مرشحي وظيفة معينة\n" +
                    "• 🔄 تحديث لإعادة تحميل كل البيانات\n" +
                    "• 🖨️ طباعة القائمة (كود، اسم، مرحلة، تقييم، خبرة، مصدر)\n" +
                    "• معدل التحويل يظهر في الفوتر";

                // btnOK takes its label through Content because it is a button, not a TextBlock.
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                // Resets the flow explicitly so the window is left-to-right whatever the XAML
                // declares.
                FlowDirection    = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Hiring Pipeline Help";
                txtHelpSubtitle.Text = "Kanban view of hiring stages";

                txtC1Title.Text = "Hiring Pipeline";
                // For the conversion rate in this card: 3 hired out of 20 candidates gives (3 ÷
                // 20) × 100 = 15.
                txtC1Body.Text  =
                    "• Visual Kanban board with 7 hiring stages:\n" +
                    "  🆕 New → 🔍 Screen → 🎤 Interview → ⭐ Eval → 📨 Offer → ✅ Hired | ❌ Rejected\n" +
                    "• Each stage is a separate colored column\n" +
                    "• Candidate count shown at top of each column\n" +
                    "• Funnel bar shows counts with arrows at top\n" +
                    "• Conversion rate = (Hired ÷ Total) × 100";

                txtC2Title.Text = "Candidate Cards";
                txtC2Body.Text  =
                    "• Each candidate appears as a card in their stage column\n" +
                    "• Card contains: name + rating stars + experience years + source badge\n" +
                    "• Source colored: LinkedIn blue, Referral green, Agency purple\n" +
                    "• Cards sorted by rating then experience (highest first)\n" +
                    "• Click card → opens candidate page for editing";

                txtC3Title.Text = "Move & Reject Actions";
                // The stage names in this line are written out in English in both branches.
                txtC3Body.Text  =
                    "• ▶ Green button: advance to next stage\n" +
                    "  New → Screening → Interview → ShortListed → Offered → Hired\n" +
                    "• ✕ Red button: reject candidate (moves to Rejected column)\n" +
                    "• Move updates candidate status in database immediately\n" +
                    "• No action buttons for Hired or Rejected candidates\n" +
                    "• Confirmation dialog before rejection";

                txtC4Title.Text = "Filters & Print";
                txtC4Body.Text  =
                    "• Text search: by name or code\n" +
                    "• Job posting filter: show candidates for specific posting\n" +
                    "• 🔄 Refresh to reload all data\n" +
                    "• 🖨️ Print list (code, name, stage, rating, exp, source)\n" +
                    "• Conversion rate displayed in footer";

                // Keep this label in step with the Arabic one above when changing either.
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows a help dialog on creating a performance review, with its text in Arabic or English and its
 * colours in a dark or light palette. The constructor builds the controls, stores the language
 * code and reads the app-wide theme flag. It then fills the four help cards through ApplyLanguage
 * and colours them through ApplyTheme. ApplyTheme is public, so a caller can re-theme the dialog
 * while it is open, and both buttons close it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Work_Hub.Windows
{
    public partial class CreateReviewHelpWindow : Window
    {
        /// <summary>
        /// Language code passed to the constructor; 0 selects Arabic, and any other value, such as
        /// 1 or 7, falls through to English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the last theme applied, so the card brush chosen in ApplyTheme matches the
        /// resource entries set just before it.
        /// </summary>
        private bool _isDarkMode;

        public CreateReviewHelpWindow(int language = 0)
        {
            // Must come first, because the named elements used below (the text blocks, card1 to
            // card4, btnOK) are created here and would be null without it.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode; // قراءة الثيم الحالي
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both handlers close without setting DialogResult, so a modal caller gets no choice back
        /// from the dialog.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            // Stored before branching so the card brush picked later uses the same mode.
            _isDarkMode = isDarkMode;

            // ✅ تحديث DynamicResource العام
            if (isDarkMode)
            {
                // These entries go into this window's own resource dictionary, so dynamic lookups
                // of these keys inside the window change while other windows keep their brushes.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // Light mode uses the shared white brush rather than parsing a hex string.
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // تحديث مباشر للبطاقات
            var cardBg = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // Each card also gets a local Background, which outranks any resource-based value on
            // it; the brush equals CardBackgroundBrush for the same mode.
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Builds a new SolidColorBrush from a "#RRGGBB" string on every call; ColorConverter
        /// throws on a malformed string, and the callers here pass fixed literals.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Only an exact 0 picks Arabic; every other code gets English.
            if (_language == 0)
            {
                // Set on the window so the whole layout mirrors, as child elements inherit the
                // direction unless they set their own.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة إنشاء مراجعة";
                txtHelpSubtitle.Text = "دليل إنشاء مراجعة أداء جديدة";
                txtC1Title.Text = "البيانات الأساسية";
                txtC1Body.Text = "• اختر الموظف المراد تقييمه والمراجع (المدير المباشر عادة)\n• حدد نوع المراجعة: سنوي، نصف سنوي، ربع سنوي، أو فترة تجربة\n• رمز المراجعة يتولد تلقائياً (REV-0001, REV-0002...)\n• تاريخ المراجعة يحدد موعد إجراء التقييم";
                txtC2Title.Text = "التقييم والنجوم";
                txtC2Body.Text = "• التقييم الرقمي: أدخل درجة من 0 إلى 100\n• النجوم: اضغط على النجمة لتحديد التقييم من 1 إلى 5\n• يمكن استخدام كلا النظامين معاً أو أحدهما\n• التقييم يظهر في التقرير المطبوع";
                txtC3Title.Text = "التعليقات";
                txtC3Body.Text = "• نقاط القوة: ما يتميز به الموظف\n• مجالات التحسين: ما يحتاج تطوير\n• تعليقات المدير: ملاحظات المراجع\n• تعليقات الموظف: رد وتعليق الموظف\n• خطة التطوير: الخطوات المستقبلية للتحسين";
                txtC4Title.Text = "الحفظ والإرسال";
                txtC4Body.Text = "• 📝 حفظ كمسودة: يحفظ بحالة 'مسودة' للتعديل لاحقاً\n• 📤 إرسال المراجعة: يحفظ بحالة 'مرسل' ويسجل تاريخ الإرسال\n• 🗑️ مسح: يمسح النموذج لبدء مراجعة جديدة\n• 🖨️ طباعة: يطبع تقرير المراجعة كاملاً";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // Set explicitly so the English text lays out left to right.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Create Review Help";
                txtHelpSubtitle.Text = "Guide to creating a new performance review";
                txtC1Title.Text = "Basic Information";
                txtC1Body.Text = "• Select the employee to evaluate and the reviewer (usually direct manager)\n• Choose review type: Annual, Mid-Year, Quarterly, or Probation\n• Review code is auto-generated (REV-0001, REV-0002...)\n• Review date specifies when the evaluation takes place";
                txtC2Title.Text = "Scoring & Stars";
                txtC2Body.Text = "• Numeric score: Enter a grade from 0 to 100\n• Stars: Click a star to set rating from 1 to 5\n• Both systems can be used together or separately\n• Score appears in the printed report";
                txtC3Title.Text = "Comments";
                txtC3Body.Text = "• Strengths: What the employee excels at\n• Improvement Areas: What needs development\n• Manager Comments: Reviewer's notes\n• Employee Comments: Employee's response\n• Development Plan: Future steps for improvement";
                txtC4Title.Text = "Save & Submit";
                txtC4Body.Text = "• 📝 Save Draft: Saves as 'Draft' for later editing\n• 📤 Submit Review: Saves as 'Submitted' with timestamp\n• 🗑️ Clear: Resets form for a new review\n• 🖨️ Print: Prints the complete review report";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

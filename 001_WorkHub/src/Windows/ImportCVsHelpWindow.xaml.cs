/*
 * Shows a fixed help dialog about bulk-importing CV files, with its text in Arabic or English and
 * a light or dark palette. The constructor records the language code and the global dark-mode
 * flag, writes every caption through ApplyLanguage, and colours the window through ApplyTheme.
 * Both methods need the named XAML elements, so InitializeComponent has to run first. The text
 * describes the import screen as hard-coded strings and runs none of its logic.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class ImportCVsHelpWindow : Window
    {
        /// <summary>
        /// Language selector: 0 gives Arabic, and every other value gives English.
        /// </summary>
        private int  _language;
        private bool _isDarkMode;

        /// <summary>
        /// Leaving out the argument gives the Arabic, right-to-left version.
        /// </summary>
        public ImportCVsHelpWindow(int language = 0)
        {
            // Creates txtHelpTitle, the card text blocks, card1 to card4 and btnOK, which the next
            // two calls write to.
            InitializeComponent();
            _language   = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close and OK buttons do the same thing: close the window without setting
        /// DialogResult.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e)    => Close();

        /// <summary>
        /// The light/dark choice sets five resource keys and then four card backgrounds. Each call
        /// replaces them outright, so switching themes back and forth leaves no stale values.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"]  = TB("#0F172A");
                Resources["CardBackgroundBrush"]    = TB("#1E293B");
                Resources["FooterBackgroundBrush"]  = TB("#1E293B");
                Resources["TitleForegroundBrush"]   = TB("#F1F5F9");
                Resources["TextForegroundBrush"]    = TB("#CBD5E1");
            }
            else
            {
                // The light branch stores the shared Brushes.White for cards, while the dark
                // branch parses a colour string.
                Resources["WindowBackgroundBrush"]  = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]    = Brushes.White;
                Resources["FooterBackgroundBrush"]  = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]   = TB("#1E293B");
                Resources["TextForegroundBrush"]    = TB("#475569");
            }
            // Local values beat style setters in WPF, so this assignment decides the card colour
            // even where the XAML refers to another brush.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Each call returns a new brush parsed from a hex string. A string that ColorConverter
        /// cannot read causes an exception.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// The language is fixed at construction and nothing else calls this method, so changing
        /// language means opening a new window.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) // Arabic
            {
                // RightToLeft is inherited by every child element, mirroring the cards and text
                // alignment.
                FlowDirection    = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة استيراد السير الذاتية";
                txtHelpSubtitle.Text = "كيفية استيراد ملفات CV بالجملة";

                txtC1Title.Text = "طريقة الاستيراد";
                // Each body joins its bullet lines with "\n" inside one string, and the TextBlock
                // renders one line per break.
                txtC1Body.Text  =
                    "• اسحب ملفات CV مباشرة إلى منطقة السحب\n" +
                    "• أو اضغط على المنطقة أو زر «اختيار ملفات» للتصفح\n" +
                    "• يدعم: PDF, Word (DOC/DOCX), RTF\n" +
                    "• يمكنك سحب مجلد كامل — سيتم فحص محتوياته تلقائياً\n" +
                    "• الملفات المكررة لا تُضاف مرتين";

                txtC2Title.Text = "تسمية الملفات";
                txtC2Body.Text  =
                    "• سمّ ملفاتك باسم المرشح لاستخراج الاسم تلقائياً\n" +
                    "• أمثلة: Ahmed_Ali.pdf ← اسم المرشح: Ahmed Ali\n" +
                    "• يزيل تلقائياً: CV_, Resume_, الأرقام، التواريخ\n" +
                    "• الفواصل (_  -  .) تُحوّل لمسافات\n" +
                    "• إذا لم يُستخرج اسم، يُستخدم اسم الملف كاملاً";

                txtC3Title.Text = "الربط بإعلان وظيفي";
                txtC3Body.Text  =
                    "• اختر إعلان من القائمة لربط المرشحين به تلقائياً\n" +
                    "• يُنشئ طلب توظيف (Application) لكل مرشح مستورد\n" +
                    "• يُحدّث عداد الطلبات في الإعلان تلقائياً\n" +
                    "• اختر المصدر (LinkedIn, Indeed, ترشيح...) لتطبيقه على الجميع\n" +
                    "• يمكنك الاستيراد بدون ربط (— بدون ربط —)";

                txtC4Title.Text = "نتائج الاستيراد";
                txtC4Body.Text  =
                    "• ✅ تم: تم إنشاء مرشح جديد ونسخ الملف بنجاح\n" +
                    "• 🟡 مكرر: يوجد مرشح بنفس اسم الملف مسبقاً\n" +
                    "• ❌ خطأ: فشل في الحفظ (تحقق من الاتصال)\n" +
                    "• الملفات تُنسخ إلى مجلد CandidateFiles/CV\n" +
                    "• كل مرشح يُنشأ بحالة «جديد» ويمكن تعديله لاحقاً";

                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                // FlowDirection is reset explicitly so the English layout runs left-to-right
                // whatever the XAML sets.
                FlowDirection    = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Import CVs Help";
                txtHelpSubtitle.Text = "How to bulk import CV files";

                txtC1Title.Text = "Import Method";
                txtC1Body.Text  =
                    "• Drag CV files directly into the drop zone\n" +
                    "• Or click the zone or 'Browse Files' button\n" +
                    "• Supports: PDF, Word (DOC/DOCX), RTF\n" +
                    "• You can drag an entire folder — contents auto-scanned\n" +
                    "• Duplicate files are not added twice";

                txtC2Title.Text = "File Naming";
                // The naming rule in this card, traced: Ahmed_Ali.pdf has its underscore turned
                // into a space, giving the candidate name Ahmed Ali.
                txtC2Body.Text  =
                    "• Name files after the candidate for auto name extraction\n" +
                    "• Examples: Ahmed_Ali.pdf → Candidate: Ahmed Ali\n" +
                    "• Auto-removes: CV_, Resume_, numbers, dates\n" +
                    "• Separators (_ - .) converted to spaces\n" +
                    "• If no name extracted, full filename is used";

                txtC3Title.Text = "Link to Job Posting";
                txtC3Body.Text  =
                    "• Select a posting to auto-link candidates\n" +
                    "• Creates a Job Application for each imported candidate\n" +
                    "• Auto-updates the posting's application count\n" +
                    "• Choose source (LinkedIn, Indeed, Referral...) for all\n" +
                    "• You can import without linking (— No Posting —)";

                txtC4Title.Text = "Import Results";
                // These bullets stand for the three result states the import screen reports: done,
                // duplicate and error.
                txtC4Body.Text  =
                    "• ✅ Done: candidate created and file copied successfully\n" +
                    "• 🟡 Duplicate: candidate with same filename already exists\n" +
                    "• ❌ Error: save failed (check connection)\n" +
                    "• Files are copied to CandidateFiles/CV folder\n" +
                    "• Each candidate is created as 'New' and can be edited later";

                // The OK label comes last. Both branches set it, so neither language is left with
                // the XAML default.
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

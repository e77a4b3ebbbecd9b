/*
 * Shows a help dialog for the employee documents screens in one of two languages, filling five
 * titled sections of named text controls from code. The constructor stores the language and mode,
 * then fills every caption once: language 0 gives right-to-left Arabic text and any other value
 * gives left-to-right English. Add mode changes only the title line. ApplyTheme can be called
 * separately to swap window-level brushes to a dark palette, and the two button handlers just
 * close the window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class DocumentHelpWindow : Window
    {
        /// <summary>
        /// Language code read by ApplyLanguage: 0 selects Arabic, and every other value (1, -1, 5)
        /// falls through to English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Set only in the constructor; it picks between the add/edit title and the list title and
        /// affects nothing else.
        /// </summary>
        private bool _isAddMode;

        public DocumentHelpWindow(int language = 0, bool isAddMode = false)
        {
            // Must run before ApplyLanguage, because it creates the named controls (txtTitle,
            // lblS1 and so on) that ApplyLanguage writes to; reversing the order would hit null
            // fields.
            InitializeComponent();
            _language = language;
            _isAddMode = isAddMode;
            ApplyLanguage();
        }

        /// <summary>
        /// Writes every caption in one branch or the other, so each control ends up with text in a
        /// single language; a section added to the window needs a line in both branches.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // FlowDirection is inherited by child elements, so setting it on the window
                // mirrors the whole layout for right-to-left reading.
                this.FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = _isAddMode ? "مساعدة - إضافة/تعديل مستند" : "مساعدة - مستندات الموظفين";
                txtSubtitle.Text = "دليل استخدام شاشات المستندات";
                btnOK.Content = "✓ موافق";

                lblS1.Text = "نظرة عامة";
                txtS1.Text = "نظام المستندات يتيح إدارة جميع الوثائق المتعلقة بالموظفين مثل جوازات السفر والبطاقات الشخصية والتأشيرات والشهادات.\n\nيمكن رفع نسخ رقمية من المستندات وتتبع تواريخ انتهاء الصلاحية تلقائياً.\nالنظام ينبهك عندما تقترب مستندات من الانتهاء (خلال 30 يوم).";

                lblS2.Text = "أنواع المستندات";
                txtS2.Text = "الأنواع المدعومة:\n\n🛂 جواز السفر — الوثيقة الأساسية للسفر\n🪪 البطاقة الشخصية (QID) — بطاقة الإقامة أو الهوية\n📋 تأشيرة — تأشيرة العمل أو الإقامة\n🚗 رخصة القيادة — رخصة قيادة محلية أو دولية\n🏥 بطاقة صحية — التأمين الصحي\n🎓 شهادة علمية — مؤهلات أكاديمية\n📄 شهادة خبرة — خبرات عمل سابقة\n📝 عقد عمل — نسخة من عقد التوظيف\n🩺 تقرير طبي — فحوصات أو تقارير طبية\n📎 أخرى — أي مستند آخر";

                lblS3.Text = "تتبع الصلاحية";
                // The 30-day alert window, the 50 MB limit and the file formats in these texts are
                // wording only; this class does not read or enforce any of them.
                txtS3.Text = "النظام يتتبع صلاحية المستندات تلقائياً:\n\n🟢 ساري — تاريخ الانتهاء أكثر من 30 يوم\n🟡 قريب الانتهاء — ينتهي خلال 30 يوم أو أقل\n🔴 منتهي — تجاوز تاريخ الانتهاء\n⚪ بدون تاريخ — لم يُحدد تاريخ انتهاء\n\nالبطاقات الإحصائية في القائمة تعرض عدد كل حالة.\nاضغط على أي بطاقة لتصفية المستندات حسب الحالة.\nتحذير بصري يظهر عند إضافة مستند قريب الانتهاء.";

                lblS4.Text = "رفع الملفات";
                txtS4.Text = "يمكنك رفع نسخة رقمية من المستند:\n\n• الصيغ المدعومة: PDF, DOC, DOCX, JPG, JPEG, PNG, BMP, TIF\n• الحجم الأقصى: 50 ميجابايت\n• يمكنك السحب والإفلات (Drag & Drop) أو الضغط للاختيار\n• الملفات تُحفظ في مجلد Attachments/Documents\n• يمكنك فتح الملف مباشرة من القائمة بزر العين 👁️\n• حجم الملف يُسجل تلقائياً في قاعدة البيانات";

                lblS5.Text = "نصائح مفيدة";
                txtS5.Text = "💡 أضف تاريخ الانتهاء دائماً للمستندات ذات الصلاحية المحدودة\n💡 استخدم خانة التحقق ✅ لتأكيد صحة المستند\n💡 يمكنك البحث باسم الموظف أو كوده أو رقمه الوظيفي أو رقم المستند\n💡 النقر المزدوج على مستند في القائمة يفتحه للتعديل\n💡 الحذف نهائي - تأكد قبل الحذف\n💡 رقم المستند يساعد في البحث السريع (مثل رقم الجواز)";
            }
            else
            {
                // Set explicitly, so the English layout is left-to-right even if the window markup
                // declares another direction.
                this.FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = _isAddMode ? "Help - Add/Edit Document" : "Help - Employee Documents";
                txtSubtitle.Text = "Documents Module Guide";
                btnOK.Content = "✓ OK";

                lblS1.Text = "Overview";
                txtS1.Text = "The documents module manages all employee-related documents such as passports, IDs, visas, and certificates.\n\nUpload digital copies and track expiry dates automatically.\nThe system alerts you when documents are approaching expiry (within 30 days).";

                lblS2.Text = "Document Types";
                txtS2.Text = "Supported types:\n\n🛂 Passport — Primary travel document\n🪪 QID / National ID — Residence or identity card\n📋 Visa — Work or residence visa\n🚗 Driving License — Local or international\n🏥 Health Card — Health insurance card\n🎓 Degree/Certificate — Academic qualifications\n📄 Experience Letter — Previous work experience\n📝 Employment Contract — Copy of work contract\n🩺 Medical Report — Health examinations\n📎 Other — Any other document";

                lblS3.Text = "Expiry Tracking";
                txtS3.Text = "The system tracks document validity automatically:\n\n🟢 Valid — Expiry date more than 30 days away\n🟡 Expiring — Expires within 30 days or less\n🔴 Expired — Past expiry date\n⚪ No Expiry — No expiry date set\n\nStat cards in the list show counts for each status.\nClick any card to filter documents by status.\nVisual warning appears when adding near-expiry documents.";

                lblS4.Text = "File Upload";
                txtS4.Text = "Upload a digital copy of the document:\n\n• Supported formats: PDF, DOC, DOCX, JPG, JPEG, PNG, BMP, TIF\n• Maximum size: 50MB\n• Drag & Drop or click to select\n• Files saved to Attachments/Documents folder\n• Open files directly from list with 👁️ button\n• File size is recorded automatically";

                lblS5.Text = "Helpful Tips";
                txtS5.Text = "💡 Always add expiry dates for time-limited documents\n💡 Use the verification checkbox ✅ to confirm document validity\n💡 Search by employee name, code, employee no. or document number\n💡 Double-click a document in the list to edit it\n💡 Deletion is permanent - confirm before deleting\n💡 Document numbers help with quick searching (e.g., passport number)";
            }
        }

        /// <summary>
        /// Replaces five brushes in the window's own resource dictionary with a dark slate palette.
        /// Only elements that look these keys up dynamically repaint. With isDarkMode false nothing
        /// is touched, so brushes set by an earlier dark call stay in place.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                this.Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                this.Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                this.Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                this.Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// Both handlers only close the window without setting DialogResult, so either button ends
        /// the dialog the same way.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => this.Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}

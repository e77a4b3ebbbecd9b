/*
 * Presents a fixed help dialog for leave encashment, localised by a language code given to the
 * constructor. Loading the markup creates the named elements, and the constructor then fills nine
 * of them with Arabic right-to-left text or English left-to-right text. ApplyTheme can then change
 * five brushes to dark colours. Either button closes the window. No amounts are computed here; the
 * encashment formula and status flow exist only as descriptive text.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class EncashHelpWindow : Window
    {
        /// <summary>
        /// A language of 0, including the default when no argument is given, selects Arabic. Every
        /// other value selects English.
        /// </summary>
        public EncashHelpWindow(int language = 0)
        {
            // The named fields used below are assigned during this call, so it must run before
            // them.
            InitializeComponent();
            if (language == 0)
            {
                // One inherited FlowDirection setting on the window lays out all child content
                // right to left.
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - صرف الإجازات";
                txtSubtitle.Text = "Leave Encashment";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "ما هو الصرف؟";
                // The formula here (days × daily rate) is shown only as text. This class reads no
                // days or rate values and produces no total.
                txtS1.Text = "صرف الإجازات (Encashment) = تحويل رصيد الإجازة المتبقي إلى مبلغ نقدي.\n\n" +
                    "يُستخدم عند نهاية الخدمة أو نهاية السنة.\n" +
                    "المعادلة: إجمالي المبلغ = أيام الصرف × سعر اليوم\n\n" +
                    "4 مؤشرات: 💵 إجمالي | ⏳ معلقة | ✅ معتمدة | 💰 المبلغ";
                lblS2.Text = "حقول الصرف";
                // EN-XXXXX is a literal format hint inside the string, not a generated code. The
                // status flow is also written as fixed text with arrow characters.
                txtS2.Text = "📌 رمز الصرف — تلقائي EN-XXXXX\n" +
                    "👤 الموظف — ComboBox بحث\n" +
                    "🏷️ نوع الإجازة\n" +
                    "📅 السنة\n" +
                    "📊 أيام الصرف + سعر اليوم\n" +
                    "💰 إجمالي المبلغ — حساب تلقائي\n\n" +
                    "🔄 الحالات:\n⏳ Pending → ✅ Approved → 💰 Paid\n⏳ Pending → ❌ Rejected";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 سعر اليوم = الراتب الأساسي ÷ 30 عادةً\n" +
                    "💡 تأكد من الرصيد المتاح قبل الصرف\n" +
                    "💡 'جديد' يولد رمز تلقائي\n" +
                    "💡 المبلغ يُحسب تلقائياً عند تغيير الأيام أو السعر\n" +
                    "💡 يمكن ربط الصرف بالرواتب عبر payroll_month\n" +
                    "💡 الحالة 'مدفوع' تعني تم التحويل فعلاً";
            }
            else
            {
                // Assigns the same nine properties as the Arabic branch, with a left-to-right
                // layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Leave Encashment";
                txtSubtitle.Text = "Leave Encashment Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "What is Encashment?";
                txtS1.Text = "Leave Encashment = converting remaining leave balance to cash.\n\n" +
                    "Used at end of service or year-end.\n" +
                    "Formula: Total = Days × Daily Rate\n\n" +
                    "4 KPIs: 💵 Total | ⏳ Pending | ✅ Approved | 💰 Amount";
                lblS2.Text = "Encashment Fields";
                txtS2.Text = "📌 Encash Code — auto EN-XXXXX\n" +
                    "👤 Employee — search ComboBox\n" +
                    "🏷️ Leave Type\n" +
                    "📅 Year\n" +
                    "📊 Days + Daily Rate\n" +
                    "💰 Total Amount — auto-calculated\n\n" +
                    "🔄 Status Flow:\n⏳ Pending → ✅ Approved → 💰 Paid\n⏳ Pending → ❌ Rejected";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 Daily rate = Basic Salary ÷ 30 typically\n" +
                    "💡 Verify available balance before encashing\n" +
                    "💡 'New' auto-generates code\n" +
                    "💡 Amount auto-calculates on days/rate change\n" +
                    "💡 Can link to payroll via payroll_month\n" +
                    "💡 'Paid' status means actually transferred";
            }
        }

        /// <summary>
        /// Changes brushes only when isDarkMode is true, replacing five keys in this window's
        /// Resources. A false argument leaves everything as it was.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                // Each six-digit hex string becomes an opaque Color via ColorConverter, which
                // returns object and needs the cast. A malformed string would throw.
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// The close and OK handlers are identical; each just calls Close.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();
    }
}

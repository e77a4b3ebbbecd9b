/*
 * Shows a help dialog that explains how leave-type settings are configured, in Arabic or English.
 * It covers balance, paid, deduct, carry forward, gender and attachments, with sample values and
 * descriptions of the keyboard shortcuts. The constructor stores the language and takes the
 * starting theme from App.IsDarkMode. It then runs ApplyLanguage to fill the five cards and
 * ApplyTheme to colour them. ApplyTheme has both a dark and a light branch, so it can be called
 * again later to switch either way.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    /// <summary>
    /// Help window showing how leave types work and how to configure them
    /// </summary>
    public partial class LeaveTypesHelpWindow : Window
    {
        /// <summary>
        /// This is the language code fixed at construction: 0 is Arabic and any other value is
        /// English. Only ApplyLanguage reads it.
        /// </summary>
        private int _language;
        /// <summary>
        /// Holds the last theme passed to ApplyTheme, starting from App.IsDarkMode.
        /// </summary>
        private bool _isDarkMode;

        public LeaveTypesHelpWindow(int language = 0)
        {
            // InitializeComponent has to come first, because ApplyLanguage and ApplyTheme write to
            // txtHelpTitle, card1 and the other named elements it creates.
            InitializeComponent();
            _language = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            // The text and the theme touch different properties, so their relative order does not
            // matter; what matters is that both run after InitializeComponent.
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both buttons close the window without setting a dialog result.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();

        // ══════════════════════════════════════════════════════════════
        //  THEME
        // ══════════════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // The theme is recorded before the branches so that the card colour chosen below uses
            // the theme just requested.
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                // In the dark palette the footer shares the card colour. With isDarkMode false,
                // the light palette below is written to the same five keys instead, so repeated
                // calls can switch back and forth.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"] = TB("#F1F5F9");
                Resources["TextForegroundBrush"] = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // Brushes.White is a shared frozen brush, so it is used directly instead of
                // building a new one with TB.
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // Each card also gets its Background set directly, and a local value set this way
            // takes precedence over any style or resource-based value. The dark colour matches
            // CardBackgroundBrush but is a separate brush instance.
            SolidColorBrush cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg;
            card3.Background = cardBg; card4.Background = cardBg; card5.Background = cardBg;
        }

        /// <summary>
        /// Parses a #RRGGBB string into a new SolidColorBrush on each call.
        /// ColorConverter.ConvertFromString returns object, hence the cast to Color, and a
        /// malformed string would throw.
        /// </summary>
        private SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ══════════════════════════════════════════════════════════════
        //  LANGUAGE
        // ══════════════════════════════════════════════════════════════
        private void ApplyLanguage()
        {
            // 0 selects Arabic with right-to-left layout, and every other value takes the English
            // branch. Both branches set the same fourteen text blocks plus the OK caption.
            if (_language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة أنواع الإجازات";
                txtHelpSubtitle.Text = "كيفية إعداد سياسات الإجازات";

                txtCard1Title.Text = "الرصيد والأيام";
                txtCard1Body.Text = "• الرصيد: عدد أيام الإجازة السنوية لكل موظف\n• لرصيد مختلف لدرجة وظيفية (مثل كبار الموظفين): أضف قاعدة في «قواعد الاستحقاق» بدل إنشاء نوع جديد\n• أقل طلب: الحد الأدنى لأيام الطلب الواحد (0.5 = نصف يوم)\n• أقصى طلب: الحد الأقصى لأيام الطلب الواحد\n• إشعار مسبق: عدد الأيام المطلوبة قبل بداية الإجازة";

                txtCard2Title.Text = "مدفوعة / خصم / ترحيل";
                txtCard2Body.Text = "• مدفوعة ✓: الموظف يستلم راتبه أثناء الإجازة\n• خصم ✓: تُخصم أيام الإجازة من الراتب\n• ترحيل ✓: الرصيد المتبقي يُنقل للسنة التالية\n• أقصى ترحيل: الحد الأقصى للأيام المُرحّلة";

                txtCard3Title.Text = "الجنس والمرفقات";
                txtCard3Body.Text = "• الجنس: A = الكل | M = ذكور فقط | F = إناث فقط\n• مثال: إجازة الوضع → F (إناث فقط)\n• مرفق ✓: يجب إرفاق مستند (مثل تقرير طبي للإجازة المرضية)";

                txtCard4Title.Text = "اختصارات لوحة المفاتيح";
                // The key names themselves are not set here; these three blocks only describe what
                // each shortcut does.
                txtKey1.Text = "حفظ والانتقال للحقل/السطر التالي";
                txtKey2.Text = "حذف السطر المحدد";
                txtKey3.Text = "تعديل الخلية المحددة";

                txtCard5Title.Text = "أمثلة (قانون العمل القطري)";
                // The sample values are display text only and are not applied by this window. They
                // differ from the examples in LeaveTypeHelpWindow; for instance, annual leave is
                // 21 days here and 30 there.
                txtCard5Body.Text = "• سنوية: 21 يوم | مدفوعة ✓ | ترحيل ✓ (أقصى 14) | إشعار 14 يوم | الكل\n• مرضية: 14 يوم | مدفوعة ✓ | مرفق ✓ (تقرير طبي) | الكل\n• وضع: 50 يوم | مدفوعة ✓ | إناث F | مرفق ✓\n• حج: 14 يوم | مدفوعة ✓ | مرة واحدة | إشعار 30 يوم | الكل\n• بدون راتب: 30 يوم | خصم ✓ | إشعار 7 أيام | الكل\n• زواج: 3 أيام | مدفوعة ✓ | مرة واحدة | الكل\n• وفاة قريب: 3-7 أيام | مدفوعة ✓ | مرفق ✓ | الكل";

                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                // The English branch mirrors the Arabic one element for element, with
                // left-to-right layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Leave Types Help";
                txtHelpSubtitle.Text = "How to set up leave policies";

                txtCard1Title.Text = "Balance & Days";
                txtCard1Body.Text = "• Balance: Annual leave days per employee\n• For a different balance per job grade (e.g. senior staff): add a rule in Accrual Rules instead of a new type\n• Min Request: Minimum days per request (0.5 = half day)\n• Max Request: Maximum days per request\n• Notice Days: Days required before leave starts";

                txtCard2Title.Text = "Paid / Deduct / Carry Forward";
                txtCard2Body.Text = "• Paid ✓: Employee receives salary during leave\n• Deduct ✓: Leave days are deducted from salary\n• Carry ✓: Remaining balance carries to next year\n• Max Carry: Maximum days that can be carried forward";

                txtCard3Title.Text = "Gender & Attachments";
                txtCard3Body.Text = "• Gender: A = All | M = Male only | F = Female only\n• Example: Maternity leave → F (Female only)\n• Attach ✓: Must provide a document (e.g. medical report for sick leave)";

                txtCard4Title.Text = "Keyboard Shortcuts";
                txtKey1.Text = "Save and move to next field/row";
                txtKey2.Text = "Delete selected row";
                txtKey3.Text = "Edit selected cell";

                txtCard5Title.Text = "Examples (Qatar Labor Law)";
                txtCard5Body.Text = "• Annual: 21 days | Paid ✓ | Carry ✓ (max 14) | Notice 14 days | All\n• Sick: 14 days | Paid ✓ | Attach ✓ (medical report) | All\n• Maternity: 50 days | Paid ✓ | Female F | Attach ✓\n• Hajj: 14 days | Paid ✓ | Once | Notice 30 days | All\n• Unpaid: 30 days | Deduct ✓ | Notice 7 days | All\n• Marriage: 3 days | Paid ✓ | Once | All\n• Bereavement: 3-7 days | Paid ✓ | Attach ✓ | All";

                // This sets only the caption; BtnOK_Click closes the window whatever the language.
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

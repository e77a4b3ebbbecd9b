/*
 * Shows a fixed four-card help dialog for the leave-request entry screen, with the same structure
 * as the pending-approval help window. The constructor stores the language code and copies
 * App.IsDarkMode. It then calls ApplyLanguage and ApplyTheme in that order, after
 * InitializeComponent has created the named controls. The language stays fixed for the window's
 * life, while the public ApplyTheme can repaint the window later. Both buttons only close it.
 */
using System.Windows;

namespace Work_Hub.Windows
{
    public partial class LeaveRequestHelpWindow : Window
    {
        /// <summary>
        /// Read only by ApplyLanguage; 0 means Arabic and every other value means English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public LeaveRequestHelpWindow(int language = 0)
        {
            InitializeComponent();
            _language = language;
            // A snapshot of the app-wide flag; the window does not follow later changes on its
            // own.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Each call swaps all five brush keys, so the mode can be toggled any number of times. The
        /// cards also get a directly set Background, which replaces whatever Background each card
        /// had before.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"]   = TB("#0F172A");
                Resources["CardBackgroundBrush"]     = TB("#1E293B");
                Resources["FooterBackgroundBrush"]   = TB("#1E293B");
                Resources["TitleForegroundBrush"]    = TB("#F1F5F9");
                Resources["TextForegroundBrush"]     = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"]   = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]     = System.Windows.Media.Brushes.White;
                Resources["FooterBackgroundBrush"]   = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]    = TB("#1E293B");
                Resources["TextForegroundBrush"]     = TB("#475569");
            }
            // Matches CardBackgroundBrush in both modes: a parsed #1E293B brush when dark, the
            // shared white brush when light.
            var cardBrush = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            card1.Background = cardBrush;
            card2.Background = cardBrush;
            card3.Background = cardBrush;
            card4.Background = cardBrush;
        }

        /// <summary>
        /// Parses a hex colour string into a fresh brush on each call, so no two resources share a
        /// parsed brush instance; malformed input throws.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // For example, new LeaveRequestHelpWindow() uses the default 0 and shows Arabic
            // right-to-left, while passing 1 shows English left-to-right.
            if (_language == 0)
            {
                FlowDirection      = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة طلب الإجازة";
                txtHelpSubtitle.Text = "دليل تقديم طلبات الإجازة";

                txtC1Title.Text = "الموظف ونوع الإجازة";
                // Multi-line bullets come from \n inside a single string per card, so each card
                // body is one Text assignment.
                txtC1Body.Text  = "• اختر الموظف من القائمة المنسدلة\n• اختر نوع الإجازة (سنوية، مرضية، طوارئ...)\n• رقم الطلب يتولد تلقائياً (LR + السنة + تسلسل)\n• بعد الاختيار يظهر رصيد الإجازات تلقائياً\n• إن لم يُخصَّص للموظف رصيد للسنة، يُحسب المستحق من إعدادات نوع الإجازة";

                txtC2Title.Text = "التواريخ والمدة";
                txtC2Body.Text  = "• حدد تاريخ البداية والنهاية\n• عدد الأيام يُحسب تلقائياً (أيام العمل فقط)\n• يتم استبعاد الجمعة والسبت (عطلة الخليج)\n• خيار نصف يوم: صباحاً أو مساءً\n• تنبيه عند تجاوز الرصيد المتبقي";

                txtC3Title.Text = "تفاصيل الطلب";
                // The delegate and attachment bullets sit in the third card in both languages;
                // editing one language's text means editing the matching string in the other
                // branch.
                txtC3Body.Text  = "• سبب الإجازة: وصف موجز (اختياري)\n• الموظف البديل: من يغطي أثناء غيابك، ويمكن البحث عنه بالاسم أو الكود أو الرقم الوظيفي\n• رقم التواصل: للاتصال أثناء الإجازة\n• المرفقات: مستندات داعمة (PDF، صور)\n• بعض أنواع الإجازات تتطلب مرفقات إلزامية";

                txtC4Title.Text = "حالات الطلب والتنبيهات";
                txtC4Body.Text  = "• 💾 حفظ مسودة: حفظ بدون تقديم\n• 📤 تقديم الطلب: إرسال للموافقة\n• ⚠\uFE0F تنبيه أصفر: مرفق مطلوب\n• 🚫 تنبيه أحمر: رصيد غير كاف\n• يمكن تعديل الطلب قبل الموافقة عليه";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection      = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Leave Request Help";
                txtHelpSubtitle.Text = "Guide to submitting leave requests";

                txtC1Title.Text = "Employee & Leave Type";
                txtC1Body.Text  = "• Select employee from dropdown\n• Select leave type (Annual, Sick, Emergency...)\n• Request code is auto-generated (LR + year + sequence)\n• Leave balance appears after selection\n• If no balance is allocated for the year, entitled days come from the leave type settings";

                txtC2Title.Text = "Dates & Duration";
                txtC2Body.Text  = "• Set start and end dates\n• Total days calculated automatically (work days only)\n• Friday & Saturday excluded (Gulf weekend)\n• Half-day option: Morning or Afternoon\n• Warning shown when exceeding remaining balance";

                txtC3Title.Text = "Request Details";
                txtC3Body.Text  = "• Leave reason: Brief description (optional)\n• Delegate: Who covers during your absence; search by name, code or employee number\n• Contact number: For reaching you during leave\n• Attachments: Supporting documents (PDF, images)\n• Some leave types require mandatory attachments";

                txtC4Title.Text = "Request Status & Alerts";
                txtC4Body.Text  = "• 💾 Save Draft: Save without submitting\n• 📤 Submit: Send for approval\n• ⚠\uFE0F Yellow alert: Attachment required\n• 🚫 Red alert: Insufficient balance\n• Requests can be edited before approval";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

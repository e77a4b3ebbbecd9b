/*
 * Fills a help window about recording employee returns from leave with Arabic or English text and
 * a light or dark palette. The constructor loads the XAML, stores the language code, reads the
 * app-wide dark-mode flag, then runs ApplyLanguage and ApplyTheme in that order. ApplyLanguage
 * sets the layout direction and every label. ApplyTheme replaces brushes in the window's resource
 * dictionary and also paints the four cards directly. Both buttons just close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    /// <summary>
    /// Help window for Return from Leave Management
    /// </summary>
    public partial class ReturnLeaveHelpWindow : Window
    {
        /// <summary>
        /// Language code: 0 selects Arabic, and any other value, such as 1 or -1, falls through to
        /// English in ApplyLanguage.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last palette passed to ApplyTheme, read again there to pick the card brush.
        /// </summary>
        private bool _isDarkMode;

        public ReturnLeaveHelpWindow(int language = 0)
        {
            // Must run first, because ApplyLanguage and ApplyTheme write to named elements such as
            // txtHelpTitle and card1 that are created here.
            InitializeComponent();
            _language = language;
            // The starting theme follows the application-wide setting, and callers can switch it
            // later through the public ApplyTheme.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) { Close(); }
        private void BtnOK_Click(object s, RoutedEventArgs e) { Close(); }

        /// <summary>
        /// Replaces whole resource entries rather than changing existing brushes. Both branches set
        /// the same five keys, so switching back and forth leaves nothing from the previous palette
        /// behind.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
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
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"] = TB("#1E293B");
                Resources["TextForegroundBrush"] = TB("#475569");
            }

            // The cards also get their background assigned directly, which overrides whatever the
            // XAML gave them. The value matches CardBackgroundBrush, so both paths agree.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg;
            card2.Background = cardBg;
            card3.Background = cardBg;
            card4.Background = cardBg;
        }

        /// <summary>
        /// Parses a hex string such as "#1E293B" into a new brush on every call. ConvertFromString
        /// throws for text it cannot parse.
        /// </summary>
        private SolidColorBrush TB(string hex)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        private void ApplyLanguage()
        {
            // Right-to-left flow mirrors the whole window for Arabic. The English branch sets
            // left-to-right explicitly, so the direction never depends on the XAML default.
            if (_language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة مباشرة العمل";
                txtHelpSubtitle.Text = "دليل تسجيل عودة الموظفين";
                txtC1Title.Text = "بطاقات الحالة";
                // Bullets are joined with \n inside one string, so each body TextBlock shows a
                // multi-line list.
                txtC1Body.Text = "• 🏖️ في إجازة حالياً: موظفون لم تنتهِ إجازتهم بعد\n• ⚠️ تأخر في العودة: تجاوزوا تاريخ العودة بدون تسجيل\n• ✅ عاد اليوم: سجلوا مباشرة اليوم\n• 📊 عادوا هذا الشهر: إجمالي العائدين في الشهر";
                txtC2Title.Text = "تسجيل المباشرة";
                txtC2Body.Text = "• اختر الإجازة من الجدول\n• اضغط 'تسجيل مباشرة' لتسجيل العودة بتاريخ اليوم\n• يتم تحديث الحالة تلقائياً إلى ✅ عاد\n• لا يمكن تسجيل المباشرة مرتين\n• إذا فُعّل «اعتماد مباشرة العمل بعد الإجازة عبر سير الموافقات» في الإعدادات الإقليمية: تُرسل المباشرة للاعتماد، ويعتمدها صاحب الخطوة بزر «اعتماد المباشرة» أو يرفضها، ولا تُسجَّل إلا بعد الاعتماد النهائي";
                txtC3Title.Text = "المتأخرون والتنبيهات";
                txtC3Body.Text = "• الموظفون المتأخرون يظهرون بلون أحمر ⚠️\n• تاريخ العودة المفترض = نهاية الإجازة + يوم\n• استخدم البحث للعثور على موظف محدد\n• تابع المتأخرين بشكل دوري";
                txtC4Title.Text = "التصدير والطباعة";
                txtC4Body.Text = "• 📥 تصدير: حفظ البيانات كملف نصي على سطح المكتب\n• 🖨️ طباعة: معاينة وطباعة تقرير المباشرة\n• التقرير يشمل: الموظف، النوع، التواريخ، الحالة\n• يتضمن ملخص البطاقات في الأعلى";
                btnOK.Content = "فهمت ✓";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Return from Leave Help";
                txtHelpSubtitle.Text = "Employee return recording guide";
                txtC1Title.Text = "Status Cards";
                txtC1Body.Text = "• 🏖️ On Leave: Employees whose leave hasn't ended yet\n• ⚠️ Overdue: Passed return date without recording\n• ✅ Returned Today: Recorded return today\n• 📊 This Month: Total returns this month";
                txtC2Title.Text = "Recording Return";
                txtC2Body.Text = "• Select a leave record from the grid\n• Click 'Record Return' to log return as today\n• Status automatically updates to ✅ Returned\n• Cannot record return twice\n• If «Approve rejoining after leave through the approval workflow» is enabled in Regional Settings: the return is sent for approval, the step's approver uses «Approve Return» or rejects it, and it is recorded only after final approval";
                txtC3Title.Text = "Overdue & Alerts";
                txtC3Body.Text = "• Overdue employees shown in red ⚠️\n• Expected return = leave end date + 1 day\n• Use search to find specific employees\n• Monitor overdue returns regularly";
                txtC4Title.Text = "Export & Print";
                txtC4Body.Text = "• 📥 Export: Save data as text file to desktop\n• 🖨️ Print: Preview and print return report\n• Report includes: employee, type, dates, status\n• Includes status card summary at top";
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

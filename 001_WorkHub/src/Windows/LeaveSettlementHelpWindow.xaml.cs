/*
 * Shows a fixed help dialog about leave settlement, in Arabic or English, styled for the light or
 * dark theme. The constructor loads the markup and records the language code and the
 * application-wide dark-mode flag. It then fills every text and button caption through
 * ApplyLanguage, after which ApplyTheme paints the resource brushes and the four cards. The
 * language is chosen once per window, but ApplyTheme is public and can be called again to repaint
 * an open window. The two button handlers only close the window; nothing is saved or returned.
 */
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    public partial class LeaveSettlementHelpWindow : Window
    {
        /// <summary>
        /// Language code fixed at construction: 0 selects the right-to-left Arabic text, and any
        /// other value, such as 1 or -1, falls through to English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Last theme applied; set from App.IsDarkMode in the constructor and overwritten on each
        /// ApplyTheme call.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The optional parameter defaults to 0, so a caller passing no argument gets the Arabic,
        /// right-to-left dialog.
        /// </summary>
        public LeaveSettlementHelpWindow(int language = 0)
        {
            // Must run first: the named text blocks, button and cards used by ApplyLanguage and
            // ApplyTheme are only created here, and touching them earlier would throw a
            // NullReferenceException.
            InitializeComponent();
            _language = language;
            // The theme is read once here; later changes to App.IsDarkMode reach this window only
            // if something calls ApplyTheme.
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The header close button and the footer OK button behave identically: both just close the
        /// dialog.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces five brushes in the window's own resource dictionary under fixed keys. Elements
        /// that reference those keys as dynamic resources repaint immediately, while static
        /// references keep the brush they first resolved.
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
            // The cards also get a local Background value, which in WPF takes precedence over
            // style setters, so they show this theme colour whatever their style says. For each
            // theme the value matches the CardBackgroundBrush entry set above.
            var cardBg = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cardBg; card2.Background = cardBg;
            card3.Background = cardBg; card4.Background = cardBg;
        }

        /// <summary>
        /// Builds a new brush from a "#RRGGBB" string on every call. ColorConverter returns an
        /// object, hence the cast, and a string it cannot parse throws rather than falling back to
        /// a default colour.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Fills the title, subtitle, the four card titles and bodies, and the OK caption for the
        /// chosen language. It also flips FlowDirection, so the whole window, including child
        /// layout, mirrors for Arabic.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text = "مساعدة تسوية الإجازة";
                txtHelpSubtitle.Text = "حساب مستحقات الموظف عند الذهاب في إجازة سنوية";

                txtC1Title.Text = "ما هي تسوية الإجازة؟";
                txtC1Body.Text =
                    "🎯 تسوية الإجازة (Leave Settlement) هي حساب المستحقات المالية للموظف قبل ذهابه في إجازة سنوية:\n\n" +
                    "• راتب آخر فترة (Salary Dues): الراتب عن آخر يوم عمل قبل الإجازة.\n" +
                    "• قيمة الإجازة المستحقة (Accrued Leave): مقابل أيام الإجازة من آخر مرة رجع فيها من إجازة إلى آخر يوم عمل.\n" +
                    "• الخصومات (Deductions): سُلف، استقطاعات قروض، ... إلخ.\n" +
                    "• الصافي = راتب آخر فترة + قيمة الإجازة − الخصومات.\n\n" +
                    "⚠️ مختلف عن مكافأة نهاية الخدمة:\n" +
                    "• لا EOS Gratuity ولا Notice Pay.\n" +
                    "• يرجع الموظف للعمل بعد الإجازة (ولا يترك الخدمة).";

                txtC2Title.Text = "حقل 'آخر رجوع من إجازة'";
                txtC2Body.Text =
                    "📅 هذا الحقل هو نقطة بداية حساب أيام الإجازة المستحقة:\n\n" +
                    "• القيمة الافتراضية = MAX(end_date) من جدول leave_requests للموظف.\n" +
                    "• لو الموظف ما أخدش إجازة من الأصل، القيمة الافتراضية = تاريخ التعيين.\n" +
                    "• يمكن للمستخدم تعديل هذه القيمة يدوياً من الجدول.\n\n" +
                    "💡 مثال: إن رجع الموظف من آخر إجازة في 2025-01-15 وكان آخر يوم عمل قبل الإجازة الجديدة هو 2026-04-30، فستُحسب الـ Accrued Days على الفترة بين التاريخين.";

                txtC3Title.Text = "صيغة حساب أيام الإجازة";
                // The interpolated line calls LawHelpText while this method runs, passing true
                // here and false in the English branch. Because ApplyLanguage runs only from the
                // constructor, the country name and leave tiers shown reflect LawHelpText.Rule at
                // the moment the window was opened.
                txtC3Body.Text =
                    "🧮 أيام الإجازة المستحقة تتحسب حسب دولة الموظف وفئته:\n\n" +
                    "Accrued Days = (الأيام بين آخر رجوع من إجازة و آخر يوم عمل) × (أيام الإجازة السنوية ÷ 365)\n\n" +
                    $"• {Work_Hub.Services.LawHelpText.CountryName(true)} (دولة الشركة، حسب «قواعد قانون العمل»): {Work_Hub.Services.LawHelpText.LeaveTiers(Work_Hub.Services.LawHelpText.Rule, true)}\n" +
                    "• الموظف المحددة في ملفه دولة قانون عمل أخرى يُحسب بقواعد دولته.\n\n" +
                    "قيمة الإجازة = Accrued Days × الأساسي ÷ 30 (أو × 12 ÷ 365 عند تفعيل خيار الشركة)";

                txtC4Title.Text = "خطوات العمل والنصائح";
                // The workflow text names buttons, grid columns and row colours as plain literals.
                // It is not read from the settlement screen, so it must be edited by hand in both
                // branches if that screen changes.
                txtC4Body.Text =
                    "1️⃣ اختر الموظف من 🔍 (أو 'كل الموظفين النشطين').\n" +
                    "2️⃣ اضبط 'آخر يوم عمل' و'تاريخ الرجوع المتوقع' عند اللزوم.\n" +
                    "3️⃣ اضغط 'احسب التسوية' — فتظهر السطور في الجدول.\n" +
                    "4️⃣ في الجدول يمكنك تعديل:\n" +
                    "   • تاريخ 'آخر رجوع من إجازة' • 'آخر يوم عمل' • 'الخصومات'\n" +
                    "   التعديل يعيد الحساب فوراً.\n" +
                    "5️⃣ اضغط 💾 'حفظ كمسودة' — يصير لون السطر أصفر (Draft).\n" +
                    "6️⃣ بعد المراجعة اضغط ✓ 'اعتماد' — يصير لونه أخضر (Approved).\n" +
                    "7️⃣ اضغط 🖨️ 'طباعة' — يخرج نموذج التسوية لطباعته/توقيعه.\n\n" +
                    "💡 خيار 'صرف الأيام المطلوبة فقط' (للأدمن، على مستوى الشركة): تُحسب قيمة الإجازة على أيام طلب الإجازة المعتمد، أو الأيام بين آخر يوم عمل وتاريخ الرجوع المتوقع، دون تجاوز الرصيد. تُعدَّل الأيام من عمود 'الأيام المطلوبة'، ويظهر الباقي في 'الرصيد المتبقي'، ولا يُرحَّل تلقائيًا إلى التسوية التالية.\n\n" +
                    "💡 ألوان الصفوف:\n" +
                    "   🟡 أصفر = مسودة Draft\n" +
                    "   🟢 أخضر = معتمد Approved\n" +
                    "   🔵 أزرق = مدفوع Paid";

                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // The English branch mirrors the Arabic one card by card. A text block set in only
                // one branch keeps its default text in the other language.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = "Leave Settlement Help";
                txtHelpSubtitle.Text = "Calculate employee dues before going on annual leave";

                txtC1Title.Text = "What is Leave Settlement?";
                txtC1Body.Text =
                    "🎯 Leave Settlement is the financial calculation done before the employee goes on annual leave:\n\n" +
                    "• Salary Dues: salary for the last working period before leave.\n" +
                    "• Accrued Leave Amount: value of leave days accumulated from last return-from-leave date to last working day.\n" +
                    "• Deductions: advances, loan installments, etc.\n" +
                    "• Net = Salary Dues + Accrued Leave − Deductions.\n\n" +
                    "⚠️ Different from End of Service:\n" +
                    "• No EOS Gratuity or Notice Pay.\n" +
                    "• Employee returns to work after leave (not leaving service).";

                txtC2Title.Text = "'Last Leave Return' Field";
                txtC2Body.Text =
                    "📅 This field is the starting point for accrued leave calculation:\n\n" +
                    "• Default = MAX(end_date) from leave_requests for that employee.\n" +
                    "• If employee never took leave, default = hire_date.\n" +
                    "• You can override it manually in the grid.\n\n" +
                    "💡 Example: if employee returned from last leave on 2025-01-15 and last working day before new leave is 2026-04-30, accrued days are calculated for that period.";

                txtC3Title.Text = "Leave Days Formula";
                txtC3Body.Text =
                    "🧮 Accrued leave days depend on country and worker category:\n\n" +
                    "Accrued Days = (days between last leave return and last working day) × (annual leave days ÷ 365)\n\n" +
                    $"• {Work_Hub.Services.LawHelpText.CountryName(false)} (company country, per 'Country Labor Law Rules'): {Work_Hub.Services.LawHelpText.LeaveTiers(Work_Hub.Services.LawHelpText.Rule, false)}\n" +
                    "• An employee whose file sets another labour-law country follows that country's rules.\n\n" +
                    "Leave Amount = Accrued Days × Basic ÷ 30 (or × 12 ÷ 365 when the company option is on)";

                txtC4Title.Text = "Workflow & Tips";
                txtC4Body.Text =
                    "1️⃣ Pick employee via 🔍 (or 'All active employees').\n" +
                    "2️⃣ Adjust 'Last Working Date' and 'Expected Return' if needed.\n" +
                    "3️⃣ Click 'Calculate Settlement' — rows appear in the grid.\n" +
                    "4️⃣ In the grid you can edit:\n" +
                    "   • 'Last Leave Returned' • 'Last Working Date' • 'Deductions'\n" +
                    "   Edit recalculates instantly.\n" +
                    "5️⃣ Click 💾 'Save as Draft' — row becomes yellow (Draft).\n" +
                    "6️⃣ After review click ✓ 'Approve' — row becomes green (Approved).\n" +
                    "7️⃣ Click 🖨️ 'Print' — Settlement Form for signing.\n\n" +
                    "💡 'Pay requested days only' option (admin, company-wide): Leave Amount is calculated on the approved leave request days, or the days between the Last Working Date and the Expected Return Date, up to the balance. Edit days in 'Requested Days'; the rest appears in 'Remaining Days' and is not carried to the next settlement automatically.\n\n" +
                    "💡 Row colors:\n" +
                    "   🟡 Yellow = Draft\n" +
                    "   🟢 Green = Approved\n" +
                    "   🔵 Blue = Paid";

                btnOK.Content = "Got it ✓";
            }
        }
    }
}

/*
 * Shows the end-of-service help page, whose explanation and worked example are built at load time
 * from the current labour-law rule set rather than from fixed text. ApplyLanguage reads the rule,
 * country name and currency from LawHelpText. It then runs a sample employee through
 * EOSCalculator.EosAccruedDays and LawHelpText.AccruedLeaveDays and writes the resulting gratuity,
 * leave dues, salary dues and net into the example card. Because of this, changing the rules
 * changes the figures shown. Language 0 means Arabic and right-to-left, and anything else means
 * English. ApplyTheme can repaint an open window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Services;

namespace Work_Hub.Windows
{
    public partial class EndOfServiceHelpWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic and any other value selects English; the value does not change after
        /// construction.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        public EndOfServiceHelpWindow(int language = 0)
        {
            // InitializeComponent must come first, because ApplyLanguage and ApplyTheme write to
            // named controls that only exist after it.
            InitializeComponent();
            _language   = language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object s, RoutedEventArgs e)    => Close();

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Both branches fill the same five resource keys, so repeated calls fully replace the
            // previous palette.
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"]  = TB("#F1F5F9");
                Resources["TextForegroundBrush"]   = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]  = TB("#1E293B");
                Resources["TextForegroundBrush"]   = TB("#475569");
            }
            // Only three cards exist here, and their backgrounds are set directly to match
            // CardBackgroundBrush.
            SolidColorBrush cb = _isDarkMode ? TB("#1E293B") : Brushes.White;
            card1.Background = cb; card2.Background = cb; card3.Background = cb;
        }

        /// <summary>
        /// Builds a new brush from a #RRGGBB literal on every call. ColorConverter throws if the
        /// string cannot be parsed.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Any language code other than 0 is treated as English.
            bool ar = _language == 0;
            // The rule, country name and currency come from LawHelpText, so the page describes
            // whichever rule set it exposes. Country and currency are fetched in the display
            // language.
            var rule = LawHelpText.Rule;
            string country = LawHelpText.CountryName(ar);
            string cur = LawHelpText.Currency(ar);

            // مثال عملي بقواعد الدولة في «قواعد قانون العمل»:
            // موظف — الأساسي 1,000 + بدلات 300، 1,142 يوم خدمة حتى 31 أكتوبر، بلا إجازات سابقة.
            decimal basic = 1000m, allow = 300m;
            // 1,142 days over 365 gives about 3.1288 service years, which is the figure tested
            // against the minimum and passed to the gratuity calculation.
            const double svcYears = 1142d / 365d;
            // The sample has taken no leave, so the days since the last return from leave equal
            // the full 1,142 service days.
            const double sinceLeave = 1142d;
            // If the rule's minimum exceeds about 3.13 years, earned is false. Gratuity then stays
            // 0, the cap is skipped, and the example prints the no-gratuity line instead.
            bool earned = svcYears >= rule.EosMinYears;
            double eosDays = Work_Hub.Services.EOSCalculator.EosAccruedDays(rule, svcYears);
            // Gratuity is basic ÷ 30 per accrued day, rounded to 2 places. For example, 63 accrued
            // days would give 33.333… × 63 = 2,100.00.
            decimal eos = earned
                ? Math.Round(basic / 30m * (decimal)eosDays, 2)
                : 0m;
            // A positive month cap limits gratuity to that many months of the sample's 1,000
            // basic. With a cap of 2, the 2,100.00 above would drop to 2,000. A null or
            // non-positive cap leaves the amount uncapped.
            if (earned && rule.EosMaxMonths is decimal capM && capM > 0m)
                eos = Math.Min(eos, 1000m * capM);
            // Each non-empty note becomes a bullet line ending in a newline, and empty ones are
            // dropped, so a rule with no resignation or cap note adds no blank bullet. Both
            // language versions are built even though only one is shown.
            string notesAr = string.Concat(new[] { LawHelpText.ResignNote(rule, true), LawHelpText.CapNote(rule, true) }
                .Where(x => x.Length > 0).Select(x => "• " + x + "\n"));
            string notesEn = string.Concat(new[] { LawHelpText.ResignNote(rule, false), LawHelpText.CapNote(rule, false) }
                .Where(x => x.Length > 0).Select(x => "• " + x + "\n"));
            // Leave accrual comes from LawHelpText for the full 1,142 days and is paid at the same
            // basic ÷ 30 daily rate as gratuity.
            double leaveDays = Work_Hub.Services.LawHelpText.AccruedLeaveDays(rule, sinceLeave);
            decimal leave = Math.Round(basic / 30m * (decimal)leaveDays, 2);
            // Salary dues for a full final month are basic plus allowances, 1,000 + 300 = 1,300,
            // which matches the literal "1,300 × 31 ÷ 31" shown in the text.
            decimal salDues = basic + allow;
            // Net adds only the three computed parts. The notice pay, advances and deductions
            // named in the formula text are not part of the sample, so they count as zero.
            decimal net = eos + leave + salDues;

            if (ar)
            {
                FlowDirection    = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة مكافأة نهاية الخدمة";
                txtHelpSubtitle.Text = "حساب مكافأة نهاية الخدمة حسب قانون العمل في " + country;
                txtC1Title.Text = "طريقة الحساب";
                // The formula text embeds the tier descriptions and minimum years from the rule,
                // so it changes with the rules. The notes string supplies its own trailing
                // newline, which is why no separator follows it.
                txtC1Body.Text  =
                    "📜 مكافأة نهاية الخدمة:\n" +
                    "• أيام الخدمة = (آخر يوم عمل − تاريخ الالتحاق + 1) − الإجازات بدون أجر " +
                        "− الإجازة الزائدة\n" +
                    "• المكافأة = (الراتب الأساسي ÷ 30) × أيام المكافأة المستحقة عن مدة الخدمة " +
                        "(سنوات الخدمة = أيام الخدمة ÷ 365)\n" +
                    $"• أيام المكافأة حسب قواعد {country} في «قواعد قانون العمل»: {LawHelpText.EosTiers(rule, true)}؛ " +
                        "أو المعدل الخاص المحدد في ملف الموظف ثابتًا لكل السنوات. تعديل القواعد يغيّر الحساب " +
                        "مباشرة\n" +
                    notesAr +
                    $"• لا مكافأة عند خدمة أقل من الحد الأدنى ({LawHelpText.N(rule.EosMinYears)} سنة حسب القواعد) أو عند الفصل التأديبي\n" +
                    "• الموظف المحددة في ملفه دولة قانون عمل أخرى يُحسب بقواعد دولته\n\n" +
                    "💰 صافي التسوية:\n" +
                    "• مستحقات الراتب = (الأساسي + البدلات) × أيام آخر شهر ÷ أيام الشهر + الإضافي " +
                        "المعتمد لذلك الشهر\n" +
                    $"• مستحقات الإجازة = (الأساسي ÷ 30) × الأيام المستحقة منذ آخر عودة من إجازة " +
                        $"({LawHelpText.LeaveTiers(rule, true)} حسب قواعد {country})\n" +
                    "• خيار للشركة أعلى الجدول (للمسؤول): «عدم احتساب مستحقات الإجازة لمن لم يكمل سنة خدمة». " +
                        "الوضع الافتراضي مقفل وتُحسب المستحقات بنسبة مدة الخدمة\n" +
                    "• الصافي = مستحقات الراتب + مستحقات الإجازة + المكافأة + بدل الإنذار − سلف نهاية الخدمة − الخصومات";
                txtC2Title.Text = "مثال عملي";
                // The figures 1,000, 300 and 1,142 are literals in the text and must stay equal to
                // basic, allow and the day constants above, or the printed arithmetic will no
                // longer match the computed amounts. The gratuity line is chosen by earned, the
                // same flag that zeroed eos, so the net line stays consistent with it.
                txtC2Body.Text  =
                    $"🧮 موظف — الأساسي 1,000 والبدلات 300 {cur} — " +
                        $"1,142 يوم خدمة حتى 31 أكتوبر — بلا إجازات سابقة — بقواعد {country}:\n\n" +
                    (earned
                        ? $"• المكافأة: (1,000 ÷ 30) × {LawHelpText.N(Math.Round(eosDays, 2))} " +
                            $"يوم مكافأة مستحق = {Money(eos)}\n"
                        : $"• المكافأة: لا شيء (الخدمة أقل من الحد الأدنى {LawHelpText.N(rule.EosMinYears)} سنة)\n") +
                    $"• مستحقات الإجازة: (1,000 ÷ 30) × {LawHelpText.N(Math.Round(leaveDays, 2))} " +
                        $"يوم مستحق = {Money(leave)}\n" +
                    "• مستحقات الراتب: 1,300 × 31 ÷ 31 = " + Money(salDues) + "\n" +
                    $"• الصافي: {Money(eos)} + {Money(leave)} + {Money(salDues)} = {Money(net)} {cur}";
                txtC3Title.Text = "البطاقات ونصائح";
                txtC3Body.Text  =
                    "• 4 بطاقات: عدد الموظفين + إجمالي التسويات + أكثر من 5 سنوات + متوسط الصافي\n" +
                    "• اختر 'كل الموظفين' لحساب الجميع\n  أو اختر موظفًا محددًا لعرض تسويته فقط\n" +
                    "• تغيير الموظف يعيد الحساب تلقائيًا\n" +
                    "• الراتب الأساسي يُقرأ من بدل الراتب الأساسي، ثم الراتب الحالي، ثم الراتب في ملف الموظف\n" +
                    "• «آخر يوم عمل» يُقرأ تلقائيًا من قيد إنهاء الخدمة (خانة آخر يوم عمل، وإلا تاريخ الإنهاء)، " +
                        "وإن لم يوجد إنهاء فمن طلب الاستقالة المعتمد\n" +
                    "• عند اختيار موظف تعرض خانة «آخر يوم عمل» أعلى الشاشة التاريخ نفسه الموجود في السطر، " +
                        "وتعديل أيٍّ منهما يغيّر الآخر\n" +
                    "• يمكن تعديل «آخر يوم عمل» و«آخر إجازة» في السطر لإعادة الحساب\n" +
                    "• 🖨️ طباعة + 📊 تصدير CSV";
                btnOK.Content   = "فهمت ✓";
            }
            else
            {
                FlowDirection    = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "End of Service Help";
                txtHelpSubtitle.Text = "EOS gratuity calculation per " + country + " labour law";
                txtC1Title.Text = "How It Is Calculated";
                // The English text mirrors the Arabic bullet for bullet, so a change to one
                // formula line needs the same change in the other branch.
                txtC1Body.Text  =
                    "📜 End of service gratuity:\n" +
                    "• Service days = (Last working day − Join date + 1) − Unpaid leave " +
                        "− Over-vacation days\n" +
                    "• EOS = (Basic salary ÷ 30) × Gratuity days accrued over the service " +
                        "(service years = service days ÷ 365)\n" +
                    $"• Gratuity days per the {country} rules in 'Country Labor Law Rules': {LawHelpText.EosTiers(rule, false)}; " +
                        "or the special rate set on the employee's file, flat for all years. " +
                        "Changing the rules changes the calculation directly\n" +
                    notesEn +
                    $"• No gratuity below the minimum service ({LawHelpText.N(rule.EosMinYears)} year(s) per the rules) or for disciplinary dismissal\n" +
                    "• An employee whose file sets another labour-law country is calculated with that country's rules\n\n" +
                    "💰 Net settlement:\n" +
                    "• Salary Dues = (Basic + Allowances) × Days of last month ÷ Days in month " +
                        "+ Approved overtime of that month\n" +
                    $"• Leave Dues = (Basic ÷ 30) × Days accrued since the last return from leave " +
                        $"({LawHelpText.LeaveTiers(rule, false)} per the {country} rules)\n" +
                    "• Company option above the table (administrators): 'No leave dues for service under 1 year'. " +
                        "It is off by default, and dues are prorated to the service period\n" +
                    "• Net = Salary Dues + Leave Dues + EOS + Notice Pay − EOS Advances − Deductions";
                txtC2Title.Text = "Practical Example";
                // Same sample as the Arabic branch, with the same literals tied to the computed
                // values and the same earned switch for the gratuity line.
                txtC2Body.Text  =
                    $"🧮 Employee — Basic 1,000 and allowances 300 {cur} — " +
                        $"1,142 service days up to 31 October — no previous leave — {country} rules:\n\n" +
                    (earned
                        ? $"• EOS: (1,000 ÷ 30) × {LawHelpText.N(Math.Round(eosDays, 2))} " +
                            $"accrued gratuity days = {Money(eos)}\n"
                        : $"• EOS: none (service below the {LawHelpText.N(rule.EosMinYears)}-year minimum)\n") +
                    $"• Leave Dues: (1,000 ÷ 30) × {LawHelpText.N(Math.Round(leaveDays, 2))} " +
                        $"accrued days = {Money(leave)}\n" +
                    "• Salary Dues: 1,300 × 31 ÷ 31 = " + Money(salDues) + "\n" +
                    $"• Net: {Money(eos)} + {Money(leave)} + {Money(salDues)} = {Money(net)} {cur}";
                txtC3Title.Text = "Cards & Tips";
                txtC3Body.Text  =
                    "• 4 cards: Employees + Total Settlement + Over 5 Years + Average Net\n" +
                    "• Select 'All Employees' to calculate for everyone\n  or select a specific employee\n" +
                    "• Changing employee auto-recalculates\n" +
                    "• Basic salary is read from the basic salary allowance, then the current salary, then the employee's file\n" +
                    "• 'Last Working Day' is read automatically from the termination entry (its Last " +
                        "Working Day, otherwise the termination date), or from the approved resignation " +
                        "request when there is no termination yet\n" +
                    "• When an employee is selected, the 'Last working day' box at the top shows the " +
                        "same date as the row, and changing either one updates the other\n" +
                    "• You can edit 'Last Working Day' and 'Last Join Date' on the row to recalculate\n" +
                    "• 🖨️ Print + 📊 CSV Export";
                btnOK.Content   = "Got it ✓";
            }
        }

        /// <summary>
        /// Formats amounts through LawHelpText.M so that the example uses whatever format it
        /// produces. Being internal static, it can be called from elsewhere in the assembly without
        /// an instance.
        /// </summary>
        internal static string Money(decimal v) => Work_Hub.Services.LawHelpText.M(v);
    }
}

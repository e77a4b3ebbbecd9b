/*
 * Shows a fixed, bilingual help dialog for the country labor-law rules page: eight text cards plus
 * a title, a subtitle and an OK button. The constructor builds the element tree, stores the
 * requested language and reads App.IsDarkMode once. It then fills every text element through
 * ApplyLanguage and colors the window through ApplyTheme. Language value 0 selects Arabic with
 * right-to-left layout, and any other value selects English. ApplyTheme is public and can be
 * called again later to switch palettes, but the language stays fixed for the life of the window.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Work_Hub.Windows
{
    /// <summary>
    /// Help dialog for the Country Labor-Law Rules page.
    /// Bilingual AR/EN walkthrough: what the page does, column meanings,
    /// Qatar vs Saudi key differences, worked examples, editing tips.
    /// </summary>
    public partial class CountryLawRulesHelpWindow : Window
    {
        /// <summary>
        /// Selected UI language: 0 means Arabic, and ApplyLanguage treats every other value as
        /// English. It is set only in the constructor, so the text language cannot change after the
        /// window opens.
        /// </summary>
        private int  _language;
        /// <summary>
        /// Current palette flag. It is first copied from App.IsDarkMode and then overwritten by
        /// every ApplyTheme call, which reads it back to pick the card background.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The default argument of 0 means a caller that passes nothing gets the Arabic,
        /// right-to-left version of the dialog.
        /// </summary>
        public CountryLawRulesHelpWindow(int language = 0)
        {
            // This must run first because it creates the named elements (txtHelpTitle, card1
            // through card8, btnOK and the rest) that ApplyLanguage and ApplyTheme write to.
            // Calling either of them before it would hit null fields.
            InitializeComponent();
            _language   = language;
            // The app-wide dark-mode flag is sampled once here. Later changes to App.IsDarkMode do
            // not reach this window unless something calls ApplyTheme again.
            _isDarkMode = App.IsDarkMode;
            // Text is applied before the theme, but the two steps set different properties (text,
            // content and FlowDirection versus resources and backgrounds). Their only ordering
            // need is that InitializeComponent has already run.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// The close button closes without setting DialogResult, so a caller using ShowDialog gets
        /// false back, the same result as with the OK button below.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) => Close();
        /// <summary>
        /// The OK button behaves exactly like the close button: the dialog is informational and
        /// reports no choice to its caller.
        /// </summary>
        private void BtnOK_Click   (object s, RoutedEventArgs e) => Close();

        /// <summary>
        /// Replaces the brushes stored under five resource keys in this window's own resource
        /// dictionary, choosing a dark or a light set from the flag. Elements that look these keys
        /// up dynamically repaint at once, and the eight cards are also painted directly
        /// afterwards. Each call replaces the brushes left by the previous call, so the method can
        /// be called repeatedly to toggle the theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            // The field is stored before anything else because the card color chosen below reads
            // the field, not the parameter.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Each key gets a newly built brush on every call instead of having an existing
                // brush edited, so brush objects handed out earlier keep their old color.
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"]   = TB("#1E293B");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["TitleForegroundBrush"]  = TB("#F1F5F9");
                Resources["TextForegroundBrush"]   = TB("#CBD5E1");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                // The light card background uses the shared Brushes.White instance rather than a
                // color parsed through TB.
                Resources["CardBackgroundBrush"]   = Brushes.White;
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["TitleForegroundBrush"]  = TB("#1E293B");
                Resources["TextForegroundBrush"]   = TB("#475569");
            }

            // Despite the variable name, in dark mode this holds the same dark color that
            // CardBackgroundBrush receives above, and in light mode it is white. The directly set
            // card backgrounds therefore always match the CardBackgroundBrush resource for the
            // current mode.
            var white = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Assigning Background locally on each of the eight cards replaces whatever value the
            // XAML gave them. The cards therefore follow this method's choice, whether they were
            // bound to a resource or styled.
            card1.Background = white;
            card2.Background = white;
            card3.Background = white;
            card4.Background = white;
            card5.Background = white;
            card6.Background = white;
            card7.Background = white;
            card8.Background = white;
        }

        /// <summary>
        /// Builds a new solid brush from a color string such as "#0F172A": ColorConverter parses
        /// the text, and the boxed result is cast to Color. A string it cannot parse makes the
        /// conversion throw. Every call in this class passes a literal color code.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)ColorConverter.ConvertFromString(hex));

        // ── Language ──────────────────────────────────────────────────

        private void ApplyLanguage()
        {
            // Value 0 fills every text element with Arabic and mirrors the layout, and the else
            // branch fills the same elements with English. Both branches write the title, the
            // subtitle, all eight card titles and bodies, and the OK caption, so no visible text
            // is left as the XAML defined it.
            if (_language == 0)
            {
                // FlowDirection set on the window is inherited by its children, so this one
                // assignment mirrors the whole layout for Arabic. The English branch sets
                // LeftToRight explicitly rather than relying on the default.
                FlowDirection = FlowDirection.RightToLeft;
                txtHelpTitle.Text    = "مساعدة قواعد قانون العمل لكل دولة";
                txtHelpSubtitle.Text = "شرح موسّع لكل دولة وفئة عمالة وقوانينها";

                // ── Card 1: ما هي هذه الصفحة؟ ──
                txtC1Title.Text = "ما هي صفحة قواعد قوانين العمل؟";
                // Card 1 summarizes what the rules page edits: EOS tiers, resignation multipliers,
                // leave tiers, exit permit policy and legal reference. Each body is built from
                // concatenated literals, with "\n\n" separating paragraphs and "\n" separating
                // bullet lines.
                txtC1Body.Text  =
                    "🎯 تخزّن هذه الصفحة قواعد قانون العمل لكل دولة بشكل قابل للتعديل " +
                    "بدل أن تكون hard-coded في الكود.\n\n" +
                    "• مكافأة نهاية الخدمة (EOS) — أيام/سنة، شرائح السنوات، حد أدنى.\n" +
                    "• مضاعفات الاستقالة — لو الموظف استقال يستحق ⅓ ولا ⅔ ولا كامل المكافأة؟\n" +
                    "• الإجازة السنوية — قبل وبعد عدد معين من السنين.\n" +
                    "• سياسة الخروجية (Exit Permit) — None / Selective / All.\n" +
                    "• المرجع القانوني — رقم القانون والمادة.\n\n" +
                    "📌 أي تعديل هنا يُطبَّق فوراً على حسابات نهاية الخدمة " +
                    "وتسوية الإجازة لكل الموظفين الذين بلدهم القانوني = هذه الدولة.";

                // ── Card 2: شرح الأعمدة ──
                txtC2Title.Text = "شرح كل عمود في الجدول";
                txtC2Body.Text  =
                    "🏳\uFE0F الدولة (country_code): اختصار الدولة (QA / SA / AE / KW / OM / BH / EG).\n\n" +
                    "🏷\uFE0F فئة (worker_category): الفئة المهنية للموظف. للسعودية فيه 10 فئات (Private, Domestic, Agriculture...). " +
                    "للدول الأخرى نُستخدم 'Default'.\n\n" +
                    "📖 الاسم (aname/ename): الاسم الواضح للقاعدة بيُعرض حسب اللغة.\n\n" +
                    "📅 إجازة (قبل): عدد أيام الإجازة سنوياً قبل بلوغ عدد سنين معين.\n" +
                    "📅 إجازة (بعد): عدد أيام الإجازة سنوياً بعد هذه السنوات.\n" +
                    "🔁 تغير عند: عدد السنوات التي يحدث عندها التغيير (مثلاً قطر 5).\n\n" +
                    "⏳ حد أدنى EOS: أقل عدد سنوات تخدمها لتستحق مكافأة (مثلاً سنة).\n" +
                    "💰 EOS (أيام/سنة قبل): عدد أيام المكافأة عن كل سنة قبل الشريحة.\n" +
                    "💰 EOS (أيام/سنة بعد): عدد الأيام عن كل سنة بعد الشريحة.\n" +
                    "🔁 تغير EOS عند: عدد السنوات التي يحدث عندها التغيير.\n\n" +
                    "📉 أدنى سنوات للاستقالة: أقل عدد سنوات تخدمها إن استقلت لتأخذ أي مكافأة.\n" +
                    "📊 استقالة <5 سنين: المضاعف على المكافأة لو استقلت قبل 5 سنين (مثلاً 0.333 = ⅓).\n" +
                    "📊 استقالة 5–10 سنين: المضاعف لو استقلت بين 5 و10 سنين (مثلاً 0.667 = ⅔).\n" +
                    "📊 استقالة 10+: المضاعف لو استقلت بعد 10 سنين (عادة 1 = كامل).\n\n" +
                    "🛂 سياسة الخروجية: None / All / Selective (شرح موسّع في كرت لاحق).\n" +
                    "📄 المرجع: رقم المادة القانونية.\n" +
                    "✅ نشط: إن أزلت العلامة أُهملت القاعدة.";

                // ── Card 3: قطر ──
                txtC3Title.Text = "🇶🇦 قطر — قانون العمل رقم 14 لسنة 2004";
                // Card 3 describes Qatar as a single Default category with one 21-day EOS rate and
                // resignation multipliers of 1. That is why the resignation case in worked example
                // 1 pays the same amount as the full gratuity.
                txtC3Body.Text  =
                    "• الفئة الواحدة (Default) — لا تفصيل للقطاعات.\n\n" +
                    "📅 الإجازة السنوية:\n" +
                    "   - أول 5 سنين: 21 يوم/سنة\n" +
                    "   - بعد 5 سنين: 28 يوم/سنة (المادة 79)\n\n" +
                    "💰 مكافأة نهاية الخدمة (المادة 54):\n" +
                    "   - الحد الأدنى: سنة واحدة من الخدمة.\n" +
                    "   - الصيغة: 21 يوم × آخر راتب أساسي ÷ 30 × عدد سنين الخدمة.\n" +
                    "   - تبقى الأيام 21 لكل سنة (بلا تدرّج كالسعودية).\n\n" +
                    "📉 الاستقالة: لا تخفيض — المستقيل بعد سنة خدمة يستحق المكافأة كاملة (المادة 54 لا تربطها بسبب انتهاء الخدمة)، فمضاعفات الاستقالة لقطر = 1.\n" +
                    "   - تسقط المكافأة فقط بالفصل لأحد أسباب المادة 61.\n\n" +
                    "🛂 سياسة الخروجية: Selective — فئات معينة (الذين بأمن وطني) محتاجين تصريح خروج، الباقي No-Objection فقط.\n\n" +
                    "📚 المرجع: قانون العمل القطري رقم 14 لسنة 2004 — المواد 54، 55، 79.";

                // ── Card 4: السعودية ──
                txtC4Title.Text = "🇸🇦 السعودية — نظام العمل (مرسوم 51 لسنة 2005)";
                // Card 4 lists ten named Saudi categories, with the identifiers in parentheses
                // displayed as typed. Its tiers (15 days per year, then 30, with multipliers 0.333
                // and 0.667) are the figures used in worked example 2.
                txtC4Body.Text  =
                    "السعودية فيها 10 فئات عمالة بقواعد مختلفة:\n\n" +
                    "1. القطاع الخاص — سعودي (PrivateSaudi)\n" +
                    "2. القطاع الخاص — غير سعودي (PrivateNonSaudi)\n" +
                    "3. مواطنو دول الخليج (PrivateGCC)\n" +
                    "4. العمالة المنزلية (DomesticWorker) — قانون منفصل، نص EOS.\n" +
                    "5. العمالة الزراعية الخاصة (AgriculturePrivate)\n" +
                    "6. العمل الجزئي (PartTime)\n" +
                    "7. العمالة المؤقتة (Temporary)\n" +
                    "8. العمالة الموسمية (Seasonal)\n" +
                    "9. العمل بالساعة المرن (FlexibleHourly)\n" +
                    "10. المتدربون (Trainee) — لا EOS.\n\n" +
                    "📅 الإجازة السنوية (المادة 109):\n" +
                    "   - أقل من 5 سنين: 21 يوم/سنة\n" +
                    "   - 5 سنين فأكثر: 30 يوم/سنة\n\n" +
                    "💰 المكافأة (المادة 84):\n" +
                    "   - أول 5 سنين: نصف شهر (15 يوم) عن كل سنة.\n" +
                    "   - بعد 5 سنين: شهر كامل (30 يوم) عن كل سنة بعد ذلك.\n\n" +
                    "📉 الاستقالة (المادة 85):\n" +
                    "   - أقل من سنتين: لا يستحق.\n" +
                    "   - من سنتين لـ 5: ثلث المكافأة (0.333).\n" +
                    "   - من 5 لـ 10: ثلثين (0.667).\n" +
                    "   - أكثر من 10: كامل.\n\n" +
                    "🛂 سياسة الخروجية: All — أي خروج محتاج تأشيرة خروج (تأشيرة عودة لمن يريد العودة).\n\n" +
                    "📚 المرجع: نظام العمل السعودي — المواد 84، 85، 109.";

                // ── Card 5: باقي الدول ──
                txtC5Title.Text = "🌍 باقي الدول";
                // Card 5 covers the remaining country codes from card 2's list, giving leave, EOS
                // and exit permit lines for each.
                txtC5Body.Text  =
                    "🇦🇪 الإمارات (UAE) — قانون العمل الجديد 33/2021:\n" +
                    "   - الإجازة: 30 يوم/سنة بعد إكمال سنة.\n" +
                    "   - EOS: 21 يوم/سنة لأول 5، شهر/سنة بعد ذلك. (المبدأ نفسه كالسعودية لكن سنوات بدل نصف شهر/شهر).\n" +
                    "   - الاستقالة: محتسبة بنفس النسب لكن النسبة تختلف بالعقد محدود/غير محدود.\n" +
                    "   - الخروجية: None (الإمارات ألغت نظام الكفيل).\n\n" +
                    "🇰🇼 الكويت — قانون العمل 6/2010:\n" +
                    "   - الإجازة: 30 يوم/سنة.\n" +
                    "   - EOS: 15 يوم/سنة لأول 5، شهر/سنة بعد ذلك.\n" +
                    "   - الخروجية: None.\n\n" +
                    "🇴🇲 عمان — قانون العمل 35/2003:\n" +
                    "   - الإجازة: 30 يوم/سنة.\n" +
                    "   - EOS: 15 يوم/سنة لأول 3، شهر/سنة بعد ذلك.\n" +
                    "   - الخروجية: None.\n\n" +
                    "🇧🇭 البحرين — قانون العمل 36/2012:\n" +
                    "   - الإجازة: 30 يوم/سنة.\n" +
                    "   - EOS: 15 يوم/سنة لأول 3، شهر/سنة بعد ذلك.\n" +
                    "   - الخروجية: None.\n\n" +
                    "🇪🇬 مصر — قانون العمل 12/2003:\n" +
                    "   - الإجازة: 21 يوم/سنة (30 بعد 10 سنين أو فوق 50 سنة).\n" +
                    "   - EOS: شهر/سنة لو الفصل بسبب من جهة العمل، نصف شهر/سنة في حالات الاستقالة.\n" +
                    "   - الخروجية: None.";

                // ── Card 6: Exit Permit Policy ──
                txtC6Title.Text = "🛂 سياسة الخروجية (Exit Permit Policy)";
                // Card 6 explains the three policy values None, All and Selective, which are
                // spelled the same way in both languages. It also explains why the policy is held
                // per country.
                txtC6Body.Text  =
                    "هذا الحقل يحدد هل يحتاج الموظف تأشيرة خروج (Exit Permit) قبل أن يسافر:\n\n" +
                    "🔵 None — لا خروجية إطلاقاً:\n" +
                    "   • معظم الدول الآن (الإمارات، الكويت، عمان، البحرين، مصر).\n" +
                    "   • الموظف يسافر بالباسبور فقط.\n\n" +
                    "🟢 All — كل الموظفين محتاجين تأشيرة خروج:\n" +
                    "   • السعودية: تلزم تأشيرة خروج + عودة.\n" +
                    "   • التطبيق يطبع الخروجية تلقائياً على كل الموظفين.\n\n" +
                    "🟡 Selective — فئات محددة فقط:\n" +
                    "   • قطر: بعد إصلاحات 2018، الفئات الحساسة (أمن، دفاع) فقط.\n" +
                    "   • التطبيق يتيح للمستخدم تحديد الموظفين يدوياً.\n\n" +
                    "📌 هذا الحقل على مستوى الدولة (وليس الإعدادات الإقليمية للشركة)، " +
                    "لأن الشركة الواحدة قد يكون عندها موظفون في دول مختلفة، ولكل دولة سياستها.";

                // ── Card 7: worked examples ──
                txtC7Title.Text = "🧮 أمثلة محسوبة";
                // The card 7 figures trace as follows. Example 1: 21 ÷ 30 × 10,000 = 7,000 per
                // year, and × 8 = 56,000. Example 2: half of 12,000 is 6,000 per year, × 5 =
                // 30,000; then 12,000 × 3 = 36,000, for a sum of 66,000. A resignation after 3
                // years gives 6,000 × 3 = 18,000, and × ⅓ = 6,000. Example 3: 21 ÷ 30 × 8,000 =
                // 5,600.
                txtC7Body.Text  =
                    "📌 مثال 1 — موظف قطر (راتب 10,000 ر.ق، 8 سنين):\n" +
                    "   • EOS = 21 ÷ 30 × 10,000 × 8 = 56,000 ر.ق.\n" +
                    "   • لو استقال: المكافأة نفسها 56,000 ر.ق (لا تخفيض في قطر).\n\n" +
                    "📌 مثال 2 — موظف سعودي/سعوديا (راتب 12,000 ريال، 8 سنين):\n" +
                    "   • أول 5 سنين: ½ شهر × 5 = 2.5 شهر = 30,000.\n" +
                    "   • التالية 3 سنين: شهر × 3 = 3 شهور = 36,000.\n" +
                    "   • الإجمالي = 66,000 ريال.\n" +
                    "   • إن استقال بعد 3 سنوات فقط: ½ شهر × 3 = 18,000، × ⅓ = 6,000 ريال.\n\n" +
                    "📌 مثال 3 — تسوية إجازة موظف قطر (راتب 8,000):\n" +
                    "   • سنتين خدمة، آخر إجازة من 12 شهر.\n" +
                    "   • Accrued Days = 21 × (365/365) = 21 يوم.\n" +
                    "   • قيمة الإجازة = 21 ÷ 30 × 8,000 = 5,600 ر.ق.";

                // ── Card 8: tips ──
                txtC8Title.Text = "💡 إرشادات الاستخدام";
                // Card 8 refers to page actions by their captions: save, restore defaults, reload,
                // and the empty last row for adding a rule. This window only describes those
                // actions and triggers none of them.
                txtC8Body.Text  =
                    "✏\uFE0F التعديل:\n" +
                    "   • انقر على الخلية لتعديل أي قيمة.\n" +
                    "   • اضغط 💾 'حفظ التعديلات' بعد الانتهاء.\n\n" +
                    "➕ إضافة قاعدة جديدة:\n" +
                    "   • انقر السطر الفاضي في آخر الجدول.\n" +
                    "   • ادخل كود الدولة (مثل QA) والفئة (Default) وباقي القيم.\n\n" +
                    "↺ استعادة الافتراضي:\n" +
                    "   • يلغي كل التعديلات ويعيد القيم من نظام التطبيق.\n" +
                    "   • مفيد لو غلطت في إدخال قاعدة.\n\n" +
                    "🔄 إعادة تحميل:\n" +
                    "   • يُحدَّث الجدول من قاعدة البيانات (إن عدّل شخص آخر).\n\n" +
                    "⚠\uFE0F ملاحظات مهمة:\n" +
                    "   • تعديل القاعدة يؤثر على كل الحسابات بأثر فوري (لا بأثر رجعي على تسويات جرت).\n" +
                    "   • تأكد من المرجع القانوني قبل ما تعدّل (استشر قانوني).\n" +
                    "   • الفئة 'Default' هي التي تُستخدم إن لم تكن للموظف فئة محددة.\n" +
                    "   • للسعودية فقط: يجب اختيار الفئة في نموذج الموظف.";

                // The OK caption is set in code along with the rest of the text, so its language
                // always matches the cards.
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                // The English branch is taken for every _language value other than 0.
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text    = "Country Labor Law Rules Help";
                txtHelpSubtitle.Text = "Comprehensive guide for every country and worker category";

                txtC1Title.Text = "What is this page?";
                // The English cards follow the same order and element names as the Arabic ones,
                // card 1 through card 8. Each element written in one branch is written again in
                // the other.
                txtC1Body.Text  =
                    "🎯 This page stores labor law rules per country in an editable form " +
                    "(no more hard-coded values).\n\n" +
                    "• End of Service (EOS) — days/year, tier years, minimum years.\n" +
                    "• Resignation multipliers — does resigner get ⅓, ⅔, or full?\n" +
                    "• Annual leave — before/after a tier year.\n" +
                    "• Exit Permit Policy — None / Selective / All.\n" +
                    "• Legal reference — law number and article.\n\n" +
                    "📌 Any edit here instantly applies to all EOS and Leave Settlement " +
                    "calculations for employees whose law_country matches.";

                txtC2Title.Text = "Column-by-column explanation";
                txtC2Body.Text  =
                    "🏳\uFE0F Country (country_code): abbreviation (QA / SA / AE / KW / OM / BH / EG).\n\n" +
                    "🏷\uFE0F Category (worker_category): occupational tier. Saudi has 10 categories. " +
                    "Other countries use 'Default'.\n\n" +
                    "📖 Name (aname/ename): display label by language.\n\n" +
                    "📅 Leave (before): days/year before the tier year.\n" +
                    "📅 Leave (after): days/year after the tier year.\n" +
                    "🔁 Change at: tier year (e.g. Qatar = 5).\n\n" +
                    "⏳ EOS min years: minimum service years to qualify (e.g. 1).\n" +
                    "💰 EOS days/year (before): per-year days before tier.\n" +
                    "💰 EOS days/year (after): per-year days after tier.\n" +
                    "🔁 EOS change at: tier year for EOS.\n\n" +
                    "📉 Resign min years: min years to get anything when resigning.\n" +
                    "📊 Resign <5: multiplier if resigned before 5 years (e.g. 0.333 = ⅓).\n" +
                    "📊 Resign 5–10: multiplier between 5 and 10 (e.g. 0.667 = ⅔).\n" +
                    "📊 Resign 10+: multiplier after 10 (usually 1 = full).\n\n" +
                    "🛂 Exit Permit Policy: None / All / Selective (see card below).\n" +
                    "📄 Reference: article number.\n" +
                    "✅ Active: uncheck to disable rule.";

                txtC3Title.Text = "🇶🇦 Qatar — Labor Law No. 14 of 2004";
                txtC3Body.Text  =
                    "• Single category (Default).\n\n" +
                    "📅 Annual leave:\n" +
                    "   - First 5 years: 21 days/year\n" +
                    "   - After 5 years: 28 days/year (Art. 79)\n\n" +
                    "💰 EOS (Art. 54):\n" +
                    "   - Minimum: 1 year of service.\n" +
                    "   - Formula: 21 days × last basic salary ÷ 30 × years.\n" +
                    "   - No tiered increase (always 21 days/year).\n\n" +
                    "📉 Resignation: no reduction — a worker who resigns after one year gets the full gratuity (Art. 54 does not tie it to the reason for leaving), so Qatar's resignation multipliers = 1.\n" +
                    "   - The gratuity is lost only on dismissal under Art. 61.\n\n" +
                    "🛂 Exit Permit: Selective — only sensitive sectors (security) require permits; others use No-Objection.\n\n" +
                    "📚 Reference: Qatar Labor Law No. 14/2004 — Articles 54, 55, 79.";

                txtC4Title.Text = "🇸🇦 Saudi Arabia — Labor Law (Decree 51/2005)";
                txtC4Body.Text  =
                    "Saudi has 10 worker categories:\n\n" +
                    "1. Private Sector — Saudi (PrivateSaudi)\n" +
                    "2. Private — Non-Saudi (PrivateNonSaudi)\n" +
                    "3. GCC Nationals (PrivateGCC)\n" +
                    "4. Domestic Workers — separate law, half EOS.\n" +
                    "5. Agriculture Private (AgriculturePrivate)\n" +
                    "6. Part-Time (PartTime)\n" +
                    "7. Temporary (Temporary)\n" +
                    "8. Seasonal (Seasonal)\n" +
                    "9. Flexible Hourly (FlexibleHourly)\n" +
                    "10. Trainee — no EOS.\n\n" +
                    "📅 Annual leave (Art. 109):\n" +
                    "   - < 5 years: 21 days/year\n" +
                    "   - ≥ 5 years: 30 days/year\n\n" +
                    "💰 EOS (Art. 84):\n" +
                    "   - First 5 years: half month (15 days) per year.\n" +
                    "   - After 5: full month (30 days) per year.\n\n" +
                    "📉 Resignation (Art. 85):\n" +
                    "   - < 2 years: nothing.\n" +
                    "   - 2–5 years: ⅓ (0.333).\n" +
                    "   - 5–10: ⅔ (0.667).\n" +
                    "   - 10+: full.\n\n" +
                    "🛂 Exit Permit: All — any exit needs permit (return visa for returnees).\n\n" +
                    "📚 Reference: Saudi Labor Law — Articles 84, 85, 109.";

                txtC5Title.Text = "🌍 Other Countries";
                txtC5Body.Text  =
                    "🇦🇪 UAE — New Labor Law 33/2021:\n" +
                    "   - Leave: 30 days/year after 1 year.\n" +
                    "   - EOS: 21 days first 5, full month after.\n" +
                    "   - Exit Permit: None (UAE abolished kafala exits).\n\n" +
                    "🇰🇼 Kuwait — Labor Law 6/2010:\n" +
                    "   - Leave: 30 days/year.\n" +
                    "   - EOS: 15 days first 5, month after.\n" +
                    "   - Exit Permit: None.\n\n" +
                    "🇴🇲 Oman — Labor Law 35/2003:\n" +
                    "   - Leave: 30 days/year.\n" +
                    "   - EOS: 15 days first 3, month after.\n" +
                    "   - Exit Permit: None.\n\n" +
                    "🇧🇭 Bahrain — Labor Law 36/2012:\n" +
                    "   - Leave: 30 days/year.\n" +
                    "   - EOS: 15 days first 3, month after.\n" +
                    "   - Exit Permit: None.\n\n" +
                    "🇪🇬 Egypt — Labor Law 12/2003:\n" +
                    "   - Leave: 21 days/year (30 after 10 years or age > 50).\n" +
                    "   - EOS: month/year for employer-terminated, half-month for resignation.\n" +
                    "   - Exit Permit: None.";

                txtC6Title.Text = "🛂 Exit Permit Policy";
                txtC6Body.Text  =
                    "This field controls whether the employee needs an exit permit to travel:\n\n" +
                    "🔵 None — no permit needed:\n" +
                    "   • Most countries now (UAE, Kuwait, Oman, Bahrain, Egypt).\n" +
                    "   • Employee travels with passport only.\n\n" +
                    "🟢 All — every employee needs permit:\n" +
                    "   • Saudi: exit + return visa required.\n" +
                    "   • App prints permit field automatically for all.\n\n" +
                    "🟡 Selective — specific categories only:\n" +
                    "   • Qatar: after 2018 reforms, only security/defense.\n" +
                    "   • App lets HR mark per-employee manually.\n\n" +
                    "📌 The field is country-level (not company regional settings) " +
                    "because one company may have employees in multiple countries with " +
                    "different policies.";

                txtC7Title.Text = "🧮 Worked Examples";
                // The English worked examples use the same numbers traced for the Arabic card 7,
                // labeled with QAR and SAR as the currencies.
                txtC7Body.Text  =
                    "📌 Example 1 — Qatar employee (10,000 QAR, 8 years):\n" +
                    "   • EOS = 21 ÷ 30 × 10,000 × 8 = 56,000 QAR.\n" +
                    "   • If resigned: the same 56,000 QAR (no reduction in Qatar).\n\n" +
                    "📌 Example 2 — Saudi worker (12,000 SAR, 8 years):\n" +
                    "   • First 5: ½ month × 5 = 2.5 months = 30,000.\n" +
                    "   • Next 3: full month × 3 = 36,000.\n" +
                    "   • Total = 66,000 SAR.\n" +
                    "   • If resigned after only 3 years: ½ month × 3 = 18,000, × ⅓ = 6,000 SAR.\n\n" +
                    "📌 Example 3 — Qatar leave settlement (8,000 QAR):\n" +
                    "   • 2 years service, last leave 12 months ago.\n" +
                    "   • Accrued = 21 × (365/365) = 21 days.\n" +
                    "   • Leave value = 21 ÷ 30 × 8,000 = 5,600 QAR.";

                txtC8Title.Text = "💡 Usage Tips";
                // This tip text states that the Default category is the fallback when an employee
                // has no category and that Saudi employees must have one set. The window itself
                // does nothing with categories.
                txtC8Body.Text  =
                    "✏\uFE0F Editing:\n" +
                    "   • Click any cell to edit.\n" +
                    "   • Click 💾 'Save changes' when done.\n\n" +
                    "➕ Adding a new rule:\n" +
                    "   • Click the empty last row.\n" +
                    "   • Enter country code (e.g. QA), category (Default), and values.\n\n" +
                    "↺ Restore Defaults:\n" +
                    "   • Discards all edits and reverts to factory values.\n" +
                    "   • Use if you made a mistake.\n\n" +
                    "🔄 Reload:\n" +
                    "   • Refreshes from DB (in case someone else edited).\n\n" +
                    "⚠\uFE0F Important notes:\n" +
                    "   • Edits apply instantly to future calculations (NOT retroactive to saved settlements).\n" +
                    "   • Verify legal reference before editing (consult counsel).\n" +
                    "   • 'Default' category is the fallback when employee has no category set.\n" +
                    "   • Saudi only: category MUST be set in employee form.";

                // Like the Arabic caption, this is the last assignment in its branch, so all text
                // is in place before the constructor goes on to ApplyTheme.
                btnOK.Content = "Got it ✓";
            }
        }
    }
}

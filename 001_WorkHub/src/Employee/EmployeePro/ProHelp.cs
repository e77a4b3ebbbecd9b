/*
 * Supplies shared UI helpers for the PRO screens: a column-width rule for DataGrids and a
 * bilingual help button with its dialog. Widen hooks column auto-generation and gives each column
 * a minimum width based on keywords found in its header. HelpButton builds a button whose click
 * calls Show. Show asks Content for a title, icon, accent colour and list of heading/body sections
 * for a screen key and language, then opens them in an InfoHelpWindow as a modal dialog. The class
 * keeps no per-call state: the keyword arrays are read-only, and help content is rebuilt every
 * time the dialog opens.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Windows;

namespace Work_Hub.Employee.EmployeePro
{
    /// <summary>
    /// Stateless static helpers. Every member works only on its arguments and the three readonly
    /// keyword arrays, so callers need no setup and no call order.
    /// </summary>
    internal static class ProHelp
    {
        /// <summary>لكل عمود فى شاشات العلاقات الحكومية عرض واضح وتمرير أفقى.</summary>
        public static void Widen(DataGrid g)
        {
            // Auto shows the horizontal scrollbar only when the sum of column widths exceeds the
            // grid. Without it, the minimum widths set below could push columns out of view with
            // no way to reach them.
            g.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            // AutoGeneratingColumn fires only while WPF generates columns, so columns that already
            // exist when Widen is called are left as they are. Each call adds another handler;
            // calling it twice on one grid runs the same sizing twice with the same result.
            g.AutoGeneratingColumn += (s, e) =>
            {
                // An earlier handler may have cancelled the column or the column may be missing;
                // either way there is nothing to size.
                if (e.Cancel || e.Column == null) return;
                // The header text is preferred, then the bound property name, then an empty
                // string. Lowercasing lets the lowercase English keys match headers such as
                // "Employee Name"; Arabic text has no case and is unchanged. An empty result
                // matches no keyword and falls through to 105.
                string h = (e.Column.Header?.ToString() ?? e.PropertyName ?? "").ToLowerInvariant();
                // The checks run top to bottom and the first hit wins, so the order matters. A
                // "Sel" property or a "✓" header gets 44. "employee name" contains "employee" and
                // gets 230. "total" misses the Wide and Medium keys but contains "to" from Dates,
                // so it gets 110. A header that matches nothing gets 105. The "Sel" comparison
                // uses the raw property name and is case-sensitive.
                double w = e.PropertyName == "Sel" || h == "✓" ? 44
                         : Has(h, Wide) ? 230
                         : Has(h, Medium) ? 150
                         : Has(h, Dates) ? 110 : 105;
                // MinWidth is a floor, so the user cannot drag the column narrower than this value
                // and content cannot shrink it below it.
                e.Column.MinWidth = w;
                // The Auto width then widens the column beyond the floor to fit its header and
                // cells.
                e.Column.Width = DataGridLength.Auto;   // على المحتوى، مع بقاء التمرير
            };
        }

        /// <summary>
        /// These are the keywords for the widest, 230-wide columns, in English (lowercase) and
        /// Arabic. Matching is by substring, so "name" also catches headers like "type name";
        /// because Wide is checked first, such a header gets 230 and not the Medium width.
        /// </summary>
        private static readonly string[] Wide   = { "employee","الموظف","subject","name","الاسم","description","البيان","notes","ملاحظات","documents","المستندات","details","التفاصيل","action","الإجراء" };
        /// <summary>
        /// These are the keywords for 150-wide columns. Short keys such as "by" and "ref" match
        /// inside longer words: "reference" matches "ref". Any header already matched by Wide never
        /// reaches this list.
        /// </summary>
        private static readonly string[] Medium = { "type","النوع","stage","المرحلة","sponsor","الكفيل","status","الحالة","ref","المرجع","bearer","يتحمّل","assigned","المسؤول","by","بواسطة","month","الشهر","category","الفئة" };
        /// <summary>
        /// These are the keywords for 110-wide columns, checked last. The very short keys "to",
        /// "from", "من" and "إلى" match inside many unrelated words, so a header that misses Wide
        /// and Medium but contains one of them also gets 110.
        /// </summary>
        private static readonly string[] Dates  = { "expiry","انتهاء","due","استحقاق","date","تاريخ","opened","فتح","completed","إكمال","from","من","to","إلى" };

        /// <summary>
        /// Returns true on the first key found as a substring of h, using ordinal comparison. The
        /// input is lowercased beforehand, so all English keys must stay lowercase to match at all.
        /// </summary>
        private static bool Has(string h, string[] keys) { foreach (var k in keys) if (h.Contains(k)) return true; return false; }
        /// <summary>زر «مساعدة» يُضاف لرأس كل شاشة من شاشات العلاقات الحكومية.</summary>
        public static Button HelpButton(FrameworkElement owner, string key, bool ar)
        {
            // The button's colours, size and cursor are set inline, so it looks the same on every
            // screen that adds it. The brush is parsed from a hex string on every call. The caller
            // is responsible for placing the returned button in its layout.
            var b = new Button
            {
                Content     = ar ? "❓ مساعدة" : "❓ Help",
                Height      = 32, MinWidth = 90,
                Margin      = new Thickness(4, 0, 4, 0),
                Padding     = new Thickness(12, 0, 12, 0),
                Foreground  = Brushes.White,
                Background  = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#0EA5E9"),
                BorderThickness = new Thickness(0),
                FontWeight  = FontWeights.SemiBold,
                Cursor      = System.Windows.Input.Cursors.Hand,
                ToolTip     = ar ? "شرح الشاشة وطريقة العمل" : "How this screen works",
            };
            // The lambda captures owner, key and ar. Each click therefore rebuilds the help
            // content and opens a new dialog for that screen in that language.
            b.Click += (s, e) => Show(owner, key, ar);
            return b;
        }

        /// <summary>
        /// Opens the help dialog for one screen. Any key that Content does not recognise, including
        /// null, shows the follow-up and cost help.
        /// </summary>
        public static void Show(FrameworkElement owner, string key, bool ar)
        {
            // Content returns an unnamed tuple, so this deconstruction binds its four elements by
            // position, not by name.
            var (title, desc, accent, sections) = Content(key, ar);
            // The Arabic flag picks the dialog's language. The title, accent colour and section
            // list come straight from Content.
            var w = new InfoHelpWindow(ar ? InfoHelpLanguage.Arabic : InfoHelpLanguage.English, title, desc, accent, sections, styled: false);
            // The owner is taken from the element itself if it is a Window, otherwise from the
            // window that hosts it. GetWindow returns null when the element is not inside a
            // window. If assigning Owner throws, the dialog still opens, just without an owner.
            try { w.Owner = owner as Window ?? Window.GetWindow(owner); } catch { }
            // ShowDialog blocks until the user closes the dialog, so the click handler does not
            // return until then.
            w.ShowDialog();
        }

        /// <summary>
        /// Builds the help for one screen key. Each branch sets a title chosen by language, a fixed
        /// icon and a hex accent colour, then fills the section list with (heading, body) pairs in
        /// one language only. Sections are added in the order they should be read. A "\n" inside a
        /// body separates its paragraphs.
        /// </summary>
        private static (string, string, string, List<(string, string)>) Content(string key, bool ar)
        {
            // All three strings are assigned in every case, including default, so the compiler
            // accepts their use in the return.
            string title, icon, accent;
            // A new list is created for each call, so callers never share or change each other's
            // sections.
            var s = new List<(string, string)>();
            // Keys are compared exactly and case-sensitively. The four named keys get their own
            // help, and any other value, null included, goes to default.
            switch (key)
            {
                // Help for the transaction-type setup screen. The English and Arabic blocks below
                // each hold twelve sections in the same order.
                case "types":
                    title = ar ? "أنواع معاملات العلاقات الحكومية" : "PRO Transaction Types";
                    icon = "🛂"; accent = "#0F766E";
                    // The two language blocks are plain parallel text. Nothing here checks one
                    // against the other, so a section added or changed in one must be mirrored in
                    // the other.
                    if (!ar)
                    {
                        // These bodies describe rules such as fees, fines, stages and scope. This
                        // class only displays them and enforces none of them.
                        s.Add(("What is this screen?", "Define government transaction types (QID renewal, work visa, commercial registration...). Each type has its stages, stage time limits, fees and delay-fine rule.\nThis is a setup screen you configure once; it does not create a transaction by itself. WorkHub tracks transactions; it does not connect to government portals."));
                        s.Add(("How do the PRO screens work together?", "1) \"PRO Transaction Types\" (this screen): define each type, its stages and fees.\n2) \"PRO Transactions\": open an actual transaction of one of these types for an employee, a dependent or the company, and follow its stages and cost until completion.\n3) \"PRO Follow-up & Cost\": documents due for renewal, overdue transactions and the cost report.\n4) \"PRO Deductions\": fees or fines borne by the employee wait for HR approval before being deducted from salary."));
                        s.Add(("Default types", "\"📥 Default types\" adds whichever of the 14 ready types based on Qatar practice are missing, with their stages but without fees or fines, which you then enter. You can edit or delete them afterwards."));
                        s.Add(("Category and Order", "Category: a label shown next to the type in the list; it does not affect any calculation.\nOrder: lower numbers appear first in the types list and when opening a new transaction."));
                        s.Add(("Scope", "Employee: the transaction belongs to an employee.\nDependent: belongs to a family member of the employee; completing it does not change the employee file.\nCompany: belongs to the company itself, such as the commercial registration, and is not linked to an employee."));
                        s.Add(("Updates on employee file", "The document that changes in the employee file when the transaction is completed: the new expiry date, and the new number if entered, are written, so it leaves the alerts automatically.\n\"Visa no.\" updates the number only, \"Contract\" updates the date only, and \"— none —\" leaves the file unchanged."));
                        s.Add(("Open before expiry (days)", "How many days before the document expires the employee appears under \"Due for renewal\" on the follow-up screen. If auto-open is enabled in Regional Settings, the renewal transaction is opened automatically.\nIt applies only to an active type with Employee scope that updates a document with an expiry date. Zero means it does not appear in that list."));
                        s.Add(("Validity (months)", "On completion, WorkHub suggests the new expiry date by adding this period to the current expiry, or to today if the document has already expired; you can change it. Zero means no date is suggested."));
                        s.Add(("Fees", "Default fee: a reference amount stored with the type; it is not added to the transaction automatically. The amount that is added automatically is each stage's \"Default cost\".\nFee paid by: company or employee. It applies to stage costs and is the suggested value when adding a cost line. Amounts borne by the employee go to \"PRO Deductions\" and are not deducted automatically."));
                        s.Add(("Delay fine", "Choose the basis (no fine, per day or per month), the rate per unit, grace days and the cap.\nCounting starts from the old expiry or from the due date, as selected, after the grace days.\nPer month: any started month counts as a full month.\nA cap of zero means no cap.\nThe fine accrues while the transaction is open and is frozen as a cost line on completion, charged to whoever you chose in \"Fine paid by\"."));
                        s.Add(("Stages", "Days: stage time limits add up in sequence from the transaction's opening date to set each stage's due date; a stage past it counts as late.\nResponsible: PRO, HR or the employee. If the employee is responsible, they get a mobile notification and can upload the document from the app.\nDefault cost: added as a cost line when the stage is completed, but not when it is skipped.\nRequired documents and the file tick are for reference only; WorkHub does not block completing a stage without an attachment."));
                        s.Add(("Deactivating and deleting", "Unticking \"Active\" stops the type from being used in new transactions and renewals; earlier transactions stay as they are.\nA type used by existing transactions cannot be deleted; untick \"Active\" instead."));
                    }
                    else
                    {
                        s.Add(("ما هذه الشاشة؟", "تعريف أنواع المعاملات الحكومية (تجديد البطاقة الشخصية، تأشيرة العمل، السجل التجاري...) ولكل نوع مراحله ومهلة كل مرحلة ورسومه وقاعدة غرامة التأخير.\nهي شاشة إعداد تُضبط مرة واحدة ولا تُنشئ معاملة بذاتها. والبرنامج يتابع المعاملات ولا يتصل بالبوابات الحكومية."));
                        s.Add(("كيف تعمل شاشات العلاقات الحكومية معاً؟", "١) «أنواع المعاملات الحكومية» (هذه الشاشة): عرّف كل نوع ومراحله ورسومه.\n٢) «معاملات العلاقات الحكومية»: افتح معاملة فعلية من أحد هذه الأنواع لموظف أو مرافق أو للشركة، وتابع مراحلها وتكلفتها حتى الإكمال.\n٣) «متابعة المعاملات الحكومية وتكلفتها»: المستندات المستحقة للتجديد والمعاملات المتأخرة وتقرير التكلفة.\n٤) «خصومات العلاقات الحكومية»: ما يتحمّله الموظف من رسوم أو غرامات ينتظر اعتماد الموارد البشرية قبل خصمه من الراتب."));
                        s.Add(("الأنواع الافتراضية", "زر «📥 الأنواع الافتراضية» يضيف ما لم يكن موجوداً من ١٤ نوعاً جاهزاً وفق المعمول به في قطر، بمراحلها ومن دون رسوم أو غرامات، ثم تُدخلها أنت. ويمكن تعديلها أو حذفها بعد ذلك."));
                        s.Add(("الفئة والترتيب", "الفئة: تصنيف يظهر بجانب النوع في القائمة، ولا يؤثر في أي حساب.\nالترتيب: الرقم الأصغر يظهر أولاً في قائمة الأنواع وعند فتح معاملة جديدة."));
                        s.Add(("النطاق", "موظف: المعاملة تخص موظفاً.\nمرافق: تخص أحد أفراد عائلة الموظف، ولا تغيّر ملف الموظف عند الإكمال.\nالشركة: تخص الشركة نفسها مثل السجل التجاري، ولا ترتبط بموظف."));
                        s.Add(("يحدّث في ملف الموظف", "المستند الذي يتغيّر في ملف الموظف عند إكمال المعاملة: يُكتب تاريخ الانتهاء الجديد، والرقم الجديد إن أُدخل، فيختفي من التنبيهات تلقائياً.\n«رقم التأشيرة» يحدّث الرقم فقط، و«عقد العمل» يحدّث التاريخ فقط، و«— لا شيء —» لا يغيّر الملف."));
                        s.Add(("تُفتح قبل الانتهاء (يوم)", "قبل كم يوماً من انتهاء المستند يظهر الموظف في «المستحقة للتجديد» بشاشة المتابعة. وإذا كان الفتح التلقائي مفعّلاً في الإعدادات الإقليمية تُفتح له معاملة التجديد تلقائياً.\nيعمل فقط للنوع الفعّال الذي نطاقه «موظف» ويحدّث مستنداً له تاريخ انتهاء. والصفر يعني عدم الظهور في تلك القائمة."));
                        s.Add(("مدة الصلاحية (شهر)", "عند إكمال المعاملة يقترح البرنامج تاريخ الانتهاء الجديد بإضافة هذه المدة إلى تاريخ الانتهاء الحالي، أو إلى تاريخ اليوم إذا كان المستند منتهياً، ويمكنك تعديله. والصفر يعني عدم اقتراح تاريخ."));
                        s.Add(("الرسوم", "الرسوم الافتراضية: قيمة مرجعية تُحفظ مع النوع ولا تُضاف إلى المعاملة تلقائياً. أما المبلغ الذي يُضاف تلقائياً فهو «التكلفة الافتراضية» لكل مرحلة.\nيتحمّل الرسوم: الشركة أو الموظف، ويُطبَّق على تكلفة المراحل ويظهر مقترحاً عند إضافة بند تكلفة. وما يتحمّله الموظف يذهب إلى «خصومات العلاقات الحكومية» ولا يُخصم تلقائياً."));
                        s.Add(("غرامة التأخير", "اختر الأساس (بلا غرامة أو باليوم أو بالشهر) والقيمة لكل وحدة وأيام السماح والحد الأقصى.\nيبدأ الاحتساب من تاريخ الانتهاء القديم أو من تاريخ الاستحقاق حسب الاختيار، بعد أيام السماح.\nبالشهر: أي شهر بدأ يُحتسب شهراً كاملاً.\nالحد الأقصى صفر يعني بلا حد.\nتظهر الغرامة متراكمة أثناء فتح المعاملة، وتُثبَّت بنداً في التكلفة عند الإكمال على من اخترته في «يتحمّل الغرامة»."));
                        s.Add(("المراحل", "المهلة (يوم): تُجمع مهل المراحل بالتتابع من تاريخ فتح المعاملة لتحديد تاريخ استحقاق كل مرحلة، وما يتجاوزه يُعدّ متأخراً.\nالمسؤول: مندوب العلاقات الحكومية أو الموارد البشرية أو الموظف. وإذا كان الموظف يصله إشعار على الجوال ويستطيع رفع المستند منه.\nالتكلفة الافتراضية: تُضاف بنداً في التكلفة عند إنجاز المرحلة، ولا تُضاف إذا تُخطّيت.\nالمستندات المطلوبة وخانة المرفق: للتوثيق فقط، ولا يمنع البرنامج إنجاز المرحلة من دون مرفق."));
                        s.Add(("الإيقاف والحذف", "إلغاء «فعّال» يمنع استخدام النوع في المعاملات الجديدة والتجديدات، وتبقى المعاملات السابقة كما هي.\nلا يمكن حذف نوع مستخدم في معاملات قائمة؛ أوقفه بإلغاء «فعّال» بدلاً من ذلك."));
                    }
                    break;
                // Help for the transaction list. Each language block holds six sections.
                case "txns":
                    title = ar ? "معاملات العلاقات الحكومية" : "PRO Transactions";
                    icon = "🛂"; accent = "#2563EB";
                    // When the list screen's filters, columns or auto-open behaviour change, these
                    // texts are the place to update, in both languages.
                    if (!ar)
                    {
                        s.Add(("What is this screen?", "The list of government transactions with their stages, time limits and cost. WorkHub tracks transactions; it does not connect to government portals."));
                        s.Add(("Filters", "\"Active\" shows open, in-progress and on-hold transactions. \"Overdue only\" shows those with a stage past its time limit. Search by name, EE No, transaction no. or government reference."));
                        s.Add(("New transaction", "Choose the type, then the employee (or dependent, or a company subject). The current expiry is read from the employee file automatically.\nA second transaction of the same type for the same employee is not allowed while the first is open."));
                        s.Add(("Columns", "Late stages: stages past their time limit.\nDelay: the counted days or months.\nFine: the delay fine accrued to date.\nFees: the sum of cost lines.\nTotal: fees + fine."));
                        s.Add(("Opening", "Double-click a transaction, or select it and press \"Open\", to manage its stages, cost and attachments."));
                        s.Add(("Auto-open", "When enabled in Regional Settings, renewal transactions are opened automatically for documents near expiry, once a day, with no duplicates between devices."));
                    }
                    else
                    {
                        s.Add(("ما هذه الشاشة؟", "قائمة المعاملات الحكومية بمراحلها ومهلها وتكلفتها. البرنامج يتابع المعاملات ولا يتصل بالبوابات الحكومية."));
                        s.Add(("الفلاتر", "«الجارية» تعرض المفتوحة وقيد التنفيذ والمعلّقة. «المتأخرة فقط» تعرض ما فيه مرحلة تجاوزت مهلتها. ويمكن البحث بالاسم أو الرقم الوظيفى أو رقم المعاملة أو المرجع الحكومى."));
                        s.Add(("معاملة جديدة", "اختر النوع ثم الموظف (أو التابع أو بيان الشركة). يُقرأ تاريخ الانتهاء الحالى من ملف الموظف تلقائياً.\nلا يُسمح بفتح معاملة ثانية من النوع نفسه للموظف نفسه ما دامت الأولى مفتوحة."));
                        s.Add(("الأعمدة", "المراحل المتأخرة: عدد المراحل التى تجاوزت مهلتها.\nالتأخير: الأيام أو الأشهر المحتسبة.\nالغرامة: غرامة التأخير المتراكمة حتى اليوم.\nالرسوم: مجموع بنود التكلفة.\nالإجمالى: الرسوم + الغرامة."));
                        s.Add(("الفتح", "انقر نقراً مزدوجاً على المعاملة أو اخترها واضغط «فتح» لإدارة المراحل والتكلفة والمرفقات."));
                        s.Add(("الفتح التلقائى", "عند تفعيله من الإعدادات الإقليمية تُفتح معاملات التجديد تلقائياً للمستندات القريبة من الانتهاء، مرة واحدة يومياً، دون تكرار بين الأجهزة."));
                    }
                    break;
                // Help for the single-transaction window. Each language block holds seven sections
                // covering the header, stages, cost, fine, completion, hold and cancel, and
                // attachments.
                case "txn":
                    title = ar ? "تفاصيل المعاملة" : "Transaction details";
                    icon = "📄"; accent = "#2563EB";
                    // The button captions quoted in these bodies, such as "✓ Complete stage" and
                    // "⏭ Skip", are plain text. Renaming a button elsewhere does not update them.
                    if (!ar)
                    {
                        s.Add(("Header", "Government reference, assignee, due date and notes are editable; press \"Save\"."));
                        s.Add(("Stages", "\"✓ Complete stage\" closes the current stage with a date and a note and moves to the next.\n\"⏭ Skip\" for a stage that does not apply, with a reason.\n\"↩ Reopen\" to undo a completed stage.\nIf the employee is responsible, they get a notification, and what they upload from mobile shows as \"📎 from employee\"."));
                        s.Add(("Cost", "Add fee lines and who bears them: company or employee.\nEmployee lines are not deducted automatically; they go to \"PRO Deductions\" for HR approval.\nAn approved line cannot be removed until its approval is reversed."));
                        s.Add(("Delay fine", "Accrues while the transaction is open and is frozen as a cost line on completion, so it no longer changes."));
                        s.Add(("Completing", "\"✅ Complete transaction\": enter the new expiry date; it is written to the employee file and the transaction is closed."));
                        s.Add(("Hold and cancel", "\"⏸ Hold\" pauses the transaction; \"🚫 Cancel\" ends it without completion (e.g. a withdrawn request), with a reason."));
                        s.Add(("Attachments and print", "📎 attaches documents (shared with the web app and mobile); 🖨 prints the transaction summary with its stages and cost."));
                    }
                    else
                    {
                        s.Add(("الرأس", "المرجع الحكومى والمسؤول وتاريخ الاستحقاق والملاحظات قابلة للتعديل، ثم «حفظ»."));
                        s.Add(("المراحل", "«✓ إنجاز المرحلة» يغلق المرحلة الحالية بتاريخ وملاحظة وينتقل للتالية.\n«⏭ تخطّي» لمرحلة لا تنطبق، مع ذكر السبب.\n«↩ إرجاع» للتراجع عن مرحلة أُنجزت.\nإذا كانت المرحلة على الموظف يصله إشعار، وما يرفعه من الجوال يظهر بعلامة «📎 من الموظف»."));
                        s.Add(("التكلفة", "أضف بنود الرسوم ومن يتحمّلها: الشركة أو الموظف.\nبنود الموظف لا تُخصم تلقائياً؛ تذهب إلى شاشة «خصومات العلاقات الحكومية» لاعتماد الموارد البشرية.\nلا يُحذف بند معتمد إلا بعد إلغاء اعتماده."));
                        s.Add(("غرامة التأخير", "تظهر متراكمة ما دامت المعاملة مفتوحة، وتُثبَّت بنداً فى التكلفة عند الإكمال فلا تتغير بعده."));
                        s.Add(("الإكمال", "«✅ إكمال المعاملة»: أدخل تاريخ الانتهاء الجديد؛ فيُحدَّث فى ملف الموظف وتُغلق المعاملة."));
                        s.Add(("التعليق والإلغاء", "«⏸ تعليق» يوقف المعاملة مؤقتاً، و«🚫 إلغاء» ينهيها دون إكمال (مثلاً عند إلغاء الطلب)، مع ذكر السبب."));
                        s.Add(("المرفقات والطباعة", "«📎 المرفقات» لإرفاق المستندات (مشتركة مع التوأم والجوال)، و«🖨 طباعة» لطباعة ملخص المعاملة بمراحلها وتكلفتها."));
                    }
                    break;
                // Help for the deductions approval screen. Each language block holds five
                // sections.
                case "deductions":
                    title = ar ? "خصومات العلاقات الحكومية" : "PRO Deductions";
                    icon = "➖"; accent = "#B45309";
                    // These bodies describe how approval, rejection and reversal reach payroll.
                    // This class only shows the text.
                    if (!ar)
                    {
                        s.Add(("What is this screen?", "Cost lines borne by the employee (fees or fines) awaiting HR approval. Nothing is deducted from salary before approval."));
                        s.Add(("Approving", "Tick the lines (✓), choose the deduction type and month, then press \"✓ Approve selected\". A one-time deduction is created in that month and flows into payroll automatically."));
                        s.Add(("Rejecting", "\"✗ Reject selected\" moves the line to the company; nothing is deducted from the employee."));
                        s.Add(("Reversing approval", "Allowed while that month's payroll has not been run for the employee. Once the payslip exists, reversal is refused; correct it with an opposite entry the next month."));
                        s.Add(("Show", "Choose: awaiting approval, approved or rejected. The last deduction type you used is remembered on this device."));
                    }
                    else
                    {
                        s.Add(("ما هذه الشاشة؟", "بنود التكلفة التى يتحمّلها الموظف (رسوم أو غرامات) بانتظار اعتماد الموارد البشرية. لا يُخصم أى بند من الراتب قبل الاعتماد."));
                        s.Add(("الاعتماد", "حدّد البنود (✓) واختر نوع الخصم وشهر الخصم ثم «✓ اعتماد المحدد». يُنشأ خصم لمرة واحدة فى ذلك الشهر ويدخل مسير الرواتب تلقائياً."));
                        s.Add(("الرفض", "«✗ رفض المحدد» يحمّل البند على الشركة ولا يُخصم من الموظف."));
                        s.Add(("إلغاء الاعتماد", "«↩ إلغاء الاعتماد» متاح ما دام مسير ذلك الشهر لم يُشغَّل للموظف. بعد إصدار قسيمة الراتب يُرفض الإلغاء، والتصحيح يكون بقيد عكسى فى الشهر التالى."));
                        s.Add(("العرض", "اختر: بانتظار الاعتماد أو المعتمد أو المرفوض. ويُحفظ نوع الخصم الذى اخترته آخر مرة على هذا الجهاز."));
                    }
                    break;
                // The fallback branch covers the follow-up and cost screen. Any key not matched
                // above also lands here, so a mistyped key silently shows this help rather than
                // failing.
                default:
                    title = ar ? "متابعة المعاملات الحكومية وتكلفتها" : "PRO Follow-up & Cost";
                    icon = "📊"; accent = "#7C3AED";
                    // Each language block here holds six sections. The long "Resignations and
                    // leaves" body uses "\n" to split three paragraphs.
                    if (!ar)
                    {
                        s.Add(("Indicators", "Quick indicators at the top for active, overdue and due-for-renewal transactions and cost."));
                        s.Add(("Due for renewal", "Documents near expiry with no open transaction. Tick what you need (✓) and press \"➕ Open transactions for selected\" to create renewal transactions in one go, without duplicates."));
                        s.Add(("Overdue", "Transactions with a stage past its time limit. Double-click to open the transaction."));
                        s.Add(("Resignations and leaves", "The \"Employee situation\" column shows who has a registered resignation or end of service, or an approved leave, current or upcoming, with no recorded return. The \"⚠ Resignations & leaves\" tab gathers those with an active transaction or a due renewal, and can be filtered by kind.\n\"🔍 Search\" works on the three tabs by name, EE No, transaction no., type, or a word such as \"resignation\" or \"leave\". While searching, only the rows shown are opened from due renewals.\nThis is for information only; WorkHub does not change the transaction or its fine automatically."));
                        // This body and its Arabic counterpart explain that an entered actual
                        // amount replaces the calculated fine. Keep both versions worded alike if
                        // that behaviour changes.
                        s.Add(("Actual amount", "The accrued fine is calculated from the type's rule. Select a transaction and press \"💰 Add actual amount\" to enter what was really paid: a \"Delay fine\" line is added, it replaces the calculated fine in the cost and stops it accruing. Enter 0 if the fine was waived; to correct the amount, remove the line in the transaction window."));
                        s.Add(("Cost report", "Choose the opening period and grouping (type, sponsor, month or status), then \"📊 Show\" to see fees, fines, and what the company and the employees bore. \"📤 Export CSV\" creates a file that opens in Excel."));
                    }
                    else
                    {
                        s.Add(("المؤشرات", "أعلى الشاشة مؤشرات سريعة عن المعاملات الجارية والمتأخرة والمستحقة للتجديد والتكلفة."));
                        s.Add(("المستحقة للتجديد", "المستندات القريبة من الانتهاء التى لا توجد لها معاملة مفتوحة. حدّد ما تريد (✓) واضغط «➕ فتح معاملات للمحدد» لإنشاء معاملات التجديد دفعة واحدة دون تكرار."));
                        s.Add(("المتأخرة", "المعاملات التى فيها مرحلة تجاوزت مهلتها. انقر نقراً مزدوجاً لفتح المعاملة."));
                        s.Add(("الاستقالات والإجازات", "عمود «وضع الموظف» يبيّن من سُجّلت له استقالة أو إنهاء خدمة أو إجازة معتمدة لم تُسجَّل عودتها، جارية أو قادمة. وتبويب «⚠ استقالات وإجازات» يجمع أصحاب المعاملات الجارية والتجديدات المستحقة منهم، ويمكن تصفيته بالنوع.\nمربع «🔍 بحث» يعمل على التبويبات الثلاثة بالاسم أو الرقم الوظيفي أو رقم المعاملة أو النوع أو كلمة مثل «استقالة» أو «إجازة». وعند البحث لا يُفتح من التجديدات إلا الصفوف المعروضة.\nالبيانات للتنبيه فقط، ولا يغيّر البرنامج المعاملة أو غرامتها تلقائياً."));
                        s.Add(("المبلغ الفعلي", "الغرامة المتراكمة يحسبها البرنامج من قاعدة النوع. حدّد المعاملة واضغط «💰 تسجيل المبلغ الفعلي» لإدخال ما دُفع فعلاً: يُضاف بند «غرامة تأخير» ويحلّ محل المحسوبة فى التكلفة ويوقف تراكمها. أدخل 0 إذا أُعفيت المعاملة، ولتصحيح المبلغ احذف البند من نافذة المعاملة."));
                        s.Add(("تقرير التكلفة", "اختر فترة فتح المعاملات والتجميع (حسب النوع أو الكفيل أو الشهر أو الحالة) ثم «📊 عرض» لمعرفة الرسوم والغرامات وما تحمّلته الشركة وما تحمّله الموظفون. «📤 تصدير CSV» ينشئ ملفاً يُفتح فى Excel."));
                    }
                    break;
            }
            // The tuple elements are unnamed and read by position, so the order title, icon,
            // accent, sections must match the deconstruction in Show.
            return (title, icon, accent, s);
        }
    }
}

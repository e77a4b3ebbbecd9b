/*
 * Edits the newest regional_settings row (formats, currency, language, country, timezone, overtime
 * rules, payroll, attendance and approval-workflow flags) together with a few company-level values
 * kept through GridColumnLayout and other services. The constructor passes an access check, then
 * localises labels, applies the theme palette, fills the combo boxes, loads stored values into
 * them and renders a date preview. That order matters because loading selects items by index or by
 * text in the lists just filled. Combo positions are the contract between LoadSettings and
 * BtnSave_Click: each index maps to a fixed stored string in both directions. Saving validates
 * input, updates the row by _recordId or inserts one and captures its new Id, writes the remaining
 * column groups in separately guarded statements, invalidates cached settings, and records the
 * change through the sync service when one exists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using System.Globalization;
using System.Data.SqlClient;
using Work_Hub.Data;
using WpfColor = System.Windows.Media.Color;

namespace Work_Hub.Windows
{
    public partial class RegionalSettingsWindow : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Language code captured from App.Language at construction; 1 selects English text
        /// throughout this page, any other value the Arabic text, and only 0 switches the layout to
        /// right-to-left.
        /// </summary>
        private int  _language;
        /// <summary>
        /// Tracks the mode last applied; ApplyTheme keeps it in step with whatever mode the host
        /// passes in later.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Id of the regional_settings row being edited. Zero means no row was read (empty table or
        /// a failed query), so saving inserts instead of updating; every follow-up column write in
        /// save is skipped while it stays zero.
        /// </summary>
        private int  _recordId;
         /// <summary>
         /// Optional change tracker; stays null when App.dbConns is empty or construction throws.
         /// The save path then skips change tracking and passes the null on to SetCompany and
         /// PayrollLock.Save.
         /// </summary>
         private Work_Hub.Services.SyncService _syncService;

        /// <summary>
        /// Builds the page in a fixed order: access check, button permissions, state snapshot, sync
        /// setup, texts, theme, combo lists, stored values, preview.
        /// </summary>
        public RegionalSettingsWindow()
        {
            InitializeComponent();
            // ── Access gate ──
            if (!Services.PermissionGate.RequireAccess(this, "settings", autoClose: true)) return;
            // When the access check fails, construction stops right after InitializeComponent, so
            // no field is set and nothing is populated or loaded. Button permissions are applied
            // on Loaded, once the visual tree exists.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "settings");
            // Language and theme are snapshots of App state at construction; the language is not
            // refreshed later in this class, while the theme can be changed through ApplyTheme.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Construction failures are swallowed so the page still opens, just without sync
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Work_Hub.Services.SyncService(App.dbConns); } catch { }
            // ApplyTheme must run before any ShowStatus call, because that method casts the
            // Success and Danger brushes it reads from Resources.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // LoadSettings has to follow PopulateCombos since it selects items by index or text
            // prefix in those lists; UpdatePreview runs last so it shows the loaded formats.
            PopulateCombos();
            LoadSettings();
            UpdatePreview();
        }

        /// <summary>
        /// IThemeable entry point. Replaces brush entries in this control's own resource dictionary
        /// with a dark or light palette and repaints the header gradient. Both branches set the
        /// same keys, so switching modes never leaves a brush from the other palette behind.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Brush creates a new SolidColorBrush on each call, so every theme switch installs
                // fresh brush objects rather than altering existing ones.
                Resources["WindowBackgroundBrush"] = Brush("#0F172A");
                Resources["CardBackgroundBrush"]    = Brush("#1E293B");
                Resources["FooterBackgroundBrush"]  = Brush("#162032");
                Resources["CardBorderBrush"]        = Brush("#334155");
                Resources["BorderMainBrush"]        = Brush("#334155");
                Resources["TitleForegroundBrush"]   = Brush("#E2E8F0");
                Resources["TextForegroundBrush"]    = Brush("#94A3B8");
                Resources["MutedForegroundBrush"]   = Brush("#64748B");
                Resources["AccentBrush"]            = Brush("#22D3EE");

                // Six icon background slots; the light branch fills the same six keys.
                Resources["IconBg1"] = Brush("#164E63"); Resources["IconBg2"] = Brush("#14532D");
                Resources["IconBg3"] = Brush("#422006"); Resources["IconBg4"] = Brush("#2E1065");
                Resources["IconBg5"] = Brush("#500724"); Resources["IconBg6"] = Brush("#7C2D12");

                Resources["InputBackgroundBrush"] = Brush("#0F172A");
                Resources["InputBorderBrush"]     = Brush("#475569");
                Resources["InputForegroundBrush"] = Brush("#E2E8F0");

                // The Success and Danger keys set here are read back by ShowStatus, which casts
                // each of them to SolidColorBrush.
                Resources["PreviewBg"]     = Brush("#164E63");
                Resources["PreviewBorder"] = Brush("#0E7490");
                Resources["PreviewFg"]     = Brush("#67E8F9");
                Resources["SuccessBg"]     = Brush("#14532D");
                Resources["SuccessBorder"] = Brush("#166534");
                Resources["SuccessFg"]     = Brush("#86EFAC");
                Resources["DangerBg"]      = Brush("#450A0A");
                Resources["DangerBorder"]  = Brush("#991B1B");
                Resources["DangerFg"]      = Brush("#FCA5A5");

                // Two-stop LinearGradientBrush with angle 0, a horizontal gradient, assigned
                // straight to the header border rather than through Resources.
                headerBorder.Background = new LinearGradientBrush(Color("#155E75"), Color("#164E63"), 0);
            }
            else
            {
                Resources["WindowBackgroundBrush"] = Brush("#F8FAFC");
                Resources["CardBackgroundBrush"]    = Brush("#FFFFFF");
                Resources["FooterBackgroundBrush"]  = Brush("#F1F5F9");
                Resources["CardBorderBrush"]        = Brush("#E2E8F0");
                Resources["BorderMainBrush"]        = Brush("#CBD5E1");
                Resources["TitleForegroundBrush"]   = Brush("#1E293B");
                Resources["TextForegroundBrush"]    = Brush("#475569");
                Resources["MutedForegroundBrush"]   = Brush("#94A3B8");
                Resources["AccentBrush"]            = Brush("#0891B2");

                Resources["IconBg1"] = Brush("#ECFEFF"); Resources["IconBg2"] = Brush("#F0FDF4");
                Resources["IconBg3"] = Brush("#FEF3C7"); Resources["IconBg4"] = Brush("#EDE9FE");
                Resources["IconBg5"] = Brush("#FCE7F3"); Resources["IconBg6"] = Brush("#FFEDD5");

                Resources["InputBackgroundBrush"] = Brush("#FFFFFF");
                Resources["InputBorderBrush"]     = Brush("#CBD5E1");
                Resources["InputForegroundBrush"] = Brush("#1E293B");

                Resources["PreviewBg"]     = Brush("#F0F9FF");
                Resources["PreviewBorder"] = Brush("#BAE6FD");
                Resources["PreviewFg"]     = Brush("#0369A1");
                Resources["SuccessBg"]     = Brush("#F0FDF4");
                Resources["SuccessBorder"] = Brush("#86EFAC");
                Resources["SuccessFg"]     = Brush("#166534");
                Resources["DangerBg"]      = Brush("#FEF2F2");
                Resources["DangerBorder"]  = Brush("#FCA5A5");
                Resources["DangerFg"]      = Brush("#991B1B");

                headerBorder.Background = new LinearGradientBrush(Color("#0891B2"), Color("#0E7490"), 0);
            }
        }

        /// <summary>
        /// Sets every label, tooltip and button caption in one of two languages. Only static text
        /// changes here; combo item text is chosen in PopulateCombos and the claim and settlement
        /// labels in LoadSettings, all from the same _language value.
        /// </summary>
        private void ApplyLanguage()
        {
            // Only value 0 yields right-to-left; the text branch below tests for 1, so a value
            // other than 0 or 1 gets Arabic text with left-to-right flow.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // English branch. Each control assigned here has a counterpart in the else branch, so
            // the two lists are edited together.
            if (_language == 1)
            {
                txtHeaderTitle.Text    = "Regional Settings";
                txtHeaderSubtitle.Text = "Customize date, time, currency, and language";
                txtCard1Title.Text     = "Date & Time";
                lblDateFormat.Text     = "Date Format:";
                lblTimeFormat.Text     = "Time Format:";
                lblCalendarType.Text   = "Calendar Type:";
                lblFirstDay.Text       = "First Day of Week:";
                lblPreview.Text        = "👁️ Preview:";
                txtCard2Title.Text     = "Currency & Numbers";
                lblCurrency.Text       = "Currency:";
                lblDecimalPlaces.Text  = "Decimal Places:";
                lblDecimalSep.Text     = "Decimal Separator:";
                lblThousandSep.Text    = "Thousand Separator:";
                txtCardOTTitle.Text    = "Overtime Settings";
                lblOTRateMethod.Text   = "Hourly Rate Method:";
                lblOTFixedRate.Text    = "Fixed Rate (per hour):";
                lblStdHours.Text       = "Standard daily working hours (0 = per shift):";
                txtChkAutoOT.Text      = "Calculate overtime automatically from attendance punches";
                txtChkDeductBreak.Text = "Deduct break time from working hours";
                txtChkAbsentNoAtt.Text = "Count a working day with no attendance record as an absence in payroll";
                txtChkActualDaysPartial.Text = "Pay employees who join or return from leave during the month by the actual days of the month (28, 29, 30 or 31) instead of 30";
                // The tooltips carry worked examples of the rule; the setting itself is stored
                // only as the partial_month_actual_days flag written on save.
                chkActualDaysPartial.ToolTip = "Example: joining on 10 October ⇒ 22/31 of the salary instead of 22/30.\nAll other employees, absence deductions, transfers and leavers stay on 30 days.";
                txtChkRestBetween.Text = "Count a weekly rest day or public holiday that falls between two absence days as absent (shown as H in the calendar and not counted as a work day)";
                chkRestBetween.ToolTip = "Example: absent on Thursday and Saturday ⇒ the Friday between them is deducted with the absence. If the absence is only before or only after the rest day, it stays paid.\nWhen enabled, weekly rest days show as H in the calendar.";
                txtChkProAutoOpen.Text = "Open government renewal transactions automatically when the program starts (once a day) for documents expiring within each type's lead time";
                txtChkPayrollLock.Text = "Block adding, editing or deleting attendance, overtime, penalties and bonuses dated within a locked payroll period";
                lblPayCutoff.Text      = "Payroll attendance cut-off day (1–28, empty = calendar month):";
                txtChkProjByAsg.Text   = "Count an employee's day on the project he is assigned to on that date, not the project of the check-in location (costing, time sheet and attendance calendar)";
                chkProjByAsg.ToolTip   = "Use it when one physical site is registered under several project codes.";
                txtChkReleaseOnEnd.Text= "End employees' assignments on a project automatically after its end date";
                chkReleaseOnEnd.ToolTip= "The project's actual end date is used, otherwise its planned end date. Positions become vacant.";
                // The 1–28 range in the label matches the check in BtnSave_Click, where an empty
                // box means the calendar month and is stored as NULL.
                txtPayCutoff.ToolTip    = "Example: 20 ⇒ November salary is the calendar month; absences, lateness and overtime are counted from 21 October to 20 November, and 21–30 November are assumed present until the December payroll.";
                txtChkSheetApproval.Text = "Require approval of the monthly attendance sheet by another user before it is imported";
                lblWfTitle.Text        = "Multi-step approval workflows (steps are defined in «Approval Workflows»):";
                txtChkWfLeave.Text       = "Approve leave through the approval workflow";
                txtChkWfOvertime.Text    = "Approve overtime as a monthly batch per project through the approval workflow";
                txtChkWfTransfer.Text    = "Transfer employees between projects by a request approved through the workflow";
                txtChkWfResignation.Text = "Approve resignation requests through the approval workflow (when off, HR approves them directly)";
                txtChkWfRejoin.Text      = "Approve rejoining after leave through the approval workflow (a return is recorded in «Return from Leave» only after final approval, and is not recorded automatically from attendance)";
                txtChkBioQr.Text         = "Allow a worker whose biometric failed to record the movement by scanning a QR code from an authorised supervisor";
                txtChkQuickBooks.Text    = "Post the payroll journal to QuickBooks (shows a «QuickBooks» button in Payroll Processing to export the locked period's journal per company)";
                chkQuickBooks.ToolTip    = "One file per company (QuickBooks Desktop IIF or QuickBooks Online CSV), using the accounts mapped in the QuickBooks window.";
                // This page stores only the on/off bio_qr_override flag; the limits in the tooltip
                // text are informational here.
                chkBioQr.ToolTip         = "The supervisor needs the «Issue biometric exception QR» permission in Managers.\nEach code is for one worker and one movement, valid 90 seconds, and the worker must be within 200 m of the supervisor.\nThe attendance record is marked as manual entry with the supervisor as approver.";
                chkSheetApproval.ToolTip = "The person importing the sheet sends it for approval; the manager reviews it in «Punch Attendance Integrity» and approves or rejects it.\nOnly the approved content can be imported — any change to the file after approval requires a new approval.";
                chkAbsentNoAtt.ToolTip = "Use it only if all attendance is recorded in the system (devices, mobile or the monthly sheet).\nWeekly rest days, public holidays, approved leaves and days before hiring or after leaving are not counted.";
                lblMinOT.Text          = "Minimum overtime in minutes (0 = no minimum):";
                lblMaxOT.Text          = "Maximum overtime hours per day (0 = no maximum):";
                lblRoundOT.Text        = "Overtime rounding: a part-hour above these minutes counts as a full hour, and anything below it is dropped (0 = no rounding):";
                // The rate formula in this hint is explanatory text; the page stores only
                // ot_rate_method, ot_fixed_rate and standard_daily_hours. Worked through the text,
                // a basic salary of 3000 with 8 daily hours gives 3000 ÷ 30 ÷ 8 = 12.5 per hour.
                txtOTHint.Text         = "💡 Calculated: basic_salary ÷ 30 ÷ daily hours | Fixed: same rate for all employees. Overtime starts after the daily hours. If standard daily hours is set (e.g. 9) it replaces the shift hours for all employees.";
                txtCard3Title.Text     = "Language & Timezone";
                lblLanguage.Text       = "System Language:";
                lblCountry.Text        = "Country:";
                lblTimezone.Text       = "Timezone:";
                txtCard4Title.Text     = "Display Options";
                txtChkHijri.Text       = "📅 Show Hijri date alongside Gregorian";
                txtChkArabicNum.Text   = "🔢 Use Arabic-Indic numerals (٠١٢٣)";
                txtChkCurrBefore.Text  = "💲 Show currency symbol before amount";

                // Exit Permit Policy moved to Country Law Rules
                lblExitPolicyMovedTitle.Text = "ℹ️ Exit Permit Policy";
                // Informational only; no exit permit value is read or saved by this page.
                lblExitPolicyMovedHint.Text  = "This policy has moved to per-country rules. Open: Payroll → ⚖️ Country Law Rules → \"Exit Permit Policy\" column. Why: companies with employees in multiple countries (e.g. Qatar + Saudi) need different policies per country.";

                btnSave.Content = "💾 Save Settings";
                btnOK.Content   = "✓ Close";
            }
            else
            {
                // Arabic branch, taken for every _language other than 1.
                txtHeaderTitle.Text    = "الإعدادات الإقليمية";
                txtHeaderSubtitle.Text = "تخصيص التاريخ والوقت والعملة واللغة";
                txtCard1Title.Text     = "التاريخ والوقت";
                lblDateFormat.Text     = "صيغة التاريخ:";
                lblTimeFormat.Text     = "صيغة الوقت:";
                lblCalendarType.Text   = "نوع التقويم:";
                lblFirstDay.Text       = "أول يوم في الأسبوع:";
                lblPreview.Text        = "👁️ معاينة:";
                txtCard2Title.Text     = "العملة والأرقام";
                lblCurrency.Text       = "العملة:";
                lblDecimalPlaces.Text  = "الخانات العشرية:";
                lblDecimalSep.Text     = "فاصل عشري:";
                lblThousandSep.Text    = "فاصل الآلاف:";
                txtCardOTTitle.Text    = "إعدادات العمل الإضافي";
                lblOTRateMethod.Text   = "طريقة حساب معدل الساعة:";
                lblOTFixedRate.Text    = "المعدل الثابت (للساعة):";
                lblStdHours.Text       = "ساعات العمل اليومية القياسية (0 = حسب الوردية):";
                txtChkAutoOT.Text      = "حساب العمل الإضافي تلقائياً من البصمات";
                txtChkDeductBreak.Text = "خصم وقت الاستراحة من ساعات العمل";
                txtChkAbsentNoAtt.Text = "احتساب يوم العمل الذي لا يوجد فيه أي سجل حضور غياباً في مسير الرواتب";
                txtChkActualDaysPartial.Text = "صرف راتب الموظف الملتحق حديثاً والعائد من الإجازة خلال الشهر بعدد أيام الشهر الفعلية (28 أو 29 أو 30 أو 31) بدلاً من 30 يوماً";
                chkActualDaysPartial.ToolTip = "مثال: الالتحاق يوم 10 أكتوبر ⇒ 22/31 من الراتب بدلاً من 22/30.\nيبقى بقية الموظفين وخصم الغياب والمنقولون والمنتهية خدمتهم على أساس 30 يوماً.";
                txtChkRestBetween.Text = "احتساب الراحة الأسبوعية أو العطلة الرسمية الواقعة بين يومي غياب غياباً (تظهر H في التقويم ولا تُحتسب من أيام العمل)";
                chkRestBetween.ToolTip = "مثال: الغياب يومي الخميس والسبت ⇒ تُخصم الجمعة بينهما مع الغياب. إذا كان الغياب قبل العطلة فقط أو بعدها فقط تبقى العطلة مدفوعة.\nعند تفعيله تظهر أيام الراحة الأسبوعية في التقويم بالرمز H.";
                txtChkProAutoOpen.Text = "فتح معاملات التجديد الحكومية تلقائياً عند تشغيل البرنامج (مرة في اليوم) للمستندات التي ستنتهي خلال المدة المحددة لكل نوع";
                txtChkPayrollLock.Text = "منع إضافة أو تعديل أو حذف الحضور والعمل الإضافي والجزاءات والمكافآت بتاريخ يقع في فترة رواتب مقفلة";
                lblPayCutoff.Text      = "يوم إقفال الحضور في المسير (1–28، فارغ = الشهر الميلادي):";
                txtChkProjByAsg.Text   = "احتساب يوم الموظف على مشروع تعيينه في ذلك التاريخ لا على مشروع موقع الحضور (التكلفة وكشف الدوام وتقويم الحضور)";
                chkProjByAsg.ToolTip   = "يُستخدم عندما يكون الموقع الواحد مسجَّلاً بأكثر من كود مشروع.";
                txtChkReleaseOnEnd.Text= "إنهاء تعيينات الموظفين على المشروع تلقائياً بعد تاريخ نهايته";
                chkReleaseOnEnd.ToolTip= "يُستخدم تاريخ الانتهاء الفعلي للمشروع، وإلا تاريخ النهاية المخطط. تصبح الوظائف شاغرة.";
                txtPayCutoff.ToolTip    = "مثال: 20 ⇒ راتب نوفمبر عن الشهر الميلادي، ويُحتسب الغياب والتأخير والإضافي من 21 أكتوبر إلى 20 نوفمبر، وتُعدّ أيام 21–30 نوفمبر حضوراً حتى معالجتها في مسير ديسمبر.";
                txtChkSheetApproval.Text = "اشتراط اعتماد كشف الحضور الشهري من مستخدم آخر قبل استيراده";
                lblWfTitle.Text        = "سير الموافقات المتعدد الخطوات (الخطوات تُعرَّف من شاشة «مسارات الموافقات»):";
                txtChkWfLeave.Text       = "اعتماد الإجازات عبر سير الموافقات";
                txtChkWfOvertime.Text    = "اعتماد الإضافي بكشف شهري لكل مشروع عبر سير الموافقات";
                txtChkWfTransfer.Text    = "نقل الموظف بين المشاريع بطلب يُعتمد عبر سير الموافقات";
                txtChkWfResignation.Text = "اعتماد طلبات الاستقالة عبر سير الموافقات (عند الإيقاف تعتمدها الموارد البشرية مباشرة)";
                txtChkWfRejoin.Text      = "اعتماد مباشرة العمل بعد الإجازة عبر سير الموافقات (لا تُسجَّل المباشرة في «العودة من الإجازة» إلا بعد الاعتماد النهائي، ولا تُسجَّل تلقائيًا من الحضور)";
                txtChkBioQr.Text         = "السماح للعامل الذي تعذّرت بصمته بتسجيل حركته بمسح رمز QR من المشرف المصرّح له";
                txtChkQuickBooks.Text    = "ترحيل قيد الرواتب إلى QuickBooks (يظهر زر «QuickBooks» في شاشة مسير الرواتب لتصدير قيد الفترة المقفلة لكل شركة)";
                chkQuickBooks.ToolTip    = "ملف لكل شركة (QuickBooks Desktop بصيغة IIF أو QuickBooks Online بصيغة CSV) بالحسابات المربوطة في نافذة QuickBooks.";
                chkBioQr.ToolTip         = "يلزم أن يملك المشرف صلاحية «إصدار QR استثناء البصمة» في شاشة المديرين.\nكل رمز لعامل واحد وحركة واحدة، صالح 90 ثانية، ويجب أن يكون العامل على بُعد أقل من 200 متر من المشرف.\nيُعلَّم سجل الحضور بأنه إدخال يدوي ويُسجَّل المشرف معتمِداً.";
                chkSheetApproval.ToolTip = "يرسل من يستورد الكشف طلب اعتماد، ويراجعه المدير في شاشة «مطابقة حضور البصمة» فيعتمده أو يرفضه.\nلا يُستورد إلا المحتوى المعتمد، وأي تغيير في الملف بعد الاعتماد يحتاج اعتماداً جديداً.";
                chkAbsentNoAtt.ToolTip = "يُفعَّل فقط إذا كان كل الحضور يُسجَّل في البرنامج (أجهزة البصمة أو التطبيق أو كشف الحضور الشهري).\nلا تُحتسب أيام الراحة الأسبوعية ولا العطلات الرسمية ولا الإجازات المعتمدة ولا الأيام قبل التعيين أو بعد ترك العمل.";
                lblMinOT.Text          = "أقل مدة تُحتسب عملاً إضافياً بالدقائق (0 = بلا حد):";
                lblMaxOT.Text          = "الحد الأقصى للعمل الإضافي في اليوم بالساعات (0 = بلا حد):";
                lblRoundOT.Text        = "تقريب الإضافي: كسر الساعة الذي يزيد على هذه الدقائق يُحسب ساعة كاملة، وما دونه يُلغى (0 = بلا تقريب):";
                txtOTHint.Text         = "💡 محسوب: راتب أساسي ÷ 30 ÷ ساعات العمل اليومية | ثابت: قيمة محددة لكل الموظفين. يبدأ العمل الإضافي بعد ساعات العمل اليومية، وإذا حُدِّدت الساعات القياسية (مثل 9) حلّت محلّ ساعات الوردية لجميع الموظفين.";
                txtCard3Title.Text     = "اللغة والمنطقة الزمنية";
                lblLanguage.Text       = "لغة النظام:";
                lblCountry.Text        = "الدولة:";
                lblTimezone.Text       = "المنطقة الزمنية:";
                txtCard4Title.Text     = "خيارات العرض";
                txtChkHijri.Text       = "📅 عرض التاريخ الهجري بجانب الميلادي";
                txtChkArabicNum.Text   = "🔢 استخدام الأرقام العربية (٠١٢٣)";
                txtChkCurrBefore.Text  = "💲 عرض رمز العملة قبل المبلغ";

                // Exit Permit Policy moved to Country Law Rules (Arabic)
                lblExitPolicyMovedTitle.Text = "ℹ️ سياسة الخروجية";
                lblExitPolicyMovedHint.Text  = "نُقلت السياسة إلى إعدادات قواعد القانون لكل دولة. افتح: Payroll → ⚖️ قواعد القانون لكل دولة → عمود \"سياسة الخروجية\". الميزة: إذا كان لدى الشركة موظفون في دول مختلفة، فكل دولة تأخذ سياستها.";

                btnSave.Content = "💾 حفظ الإعدادات";
                btnOK.Content   = "✓ إغلاق";
            }
        }

        /// <summary>
        /// Fills each combo with a fixed list and a default selection. Positions are significant:
        /// LoadSettings turns stored strings into indexes and BtnSave_Click turns indexes back into
        /// stored strings, so reordering or inserting items here changes what gets saved.
        /// </summary>
        private void PopulateCombos()
        {
            // Date format
            cmbDateFormat.Items.Clear();
            // The item text is itself the stored date_format value and the .NET format pattern
            // used by UpdatePreview; LoadSettings matches it by prefix.
            foreach (var f in new[] { "dd/MM/yyyy", "MM/dd/yyyy", "yyyy-MM-dd", "dd-MM-yyyy", "dd.MM.yyyy", "yyyy/MM/dd" })
                cmbDateFormat.Items.Add(f);
            cmbDateFormat.SelectedIndex = 0;

            // Time format
            cmbTimeFormat.Items.Clear();
            // Index 0 is saved as 'hh:mm tt' and index 1 as 'HH:mm'; only the pattern in
            // parentheses is shared between the two languages.
            cmbTimeFormat.Items.Add(_language == 1 ? "12-hour (hh:mm tt)" : "12 ساعة (hh:mm tt)");
            cmbTimeFormat.Items.Add(_language == 1 ? "24-hour (HH:mm)"    : "24 ساعة (HH:mm)");
            cmbTimeFormat.SelectedIndex = 0;

            // Calendar type
            cmbCalendarType.Items.Clear();
            // Indexes 0, 1 and 2 map to Gregorian, Hijri and Both in both load and save.
            cmbCalendarType.Items.Add(_language == 1 ? "Gregorian" : "ميلادي");
            cmbCalendarType.Items.Add(_language == 1 ? "Hijri"     : "هجري");
            cmbCalendarType.Items.Add(_language == 1 ? "Both"      : "ميلادي + هجري");
            cmbCalendarType.SelectedIndex = 0;

            // First day
            cmbFirstDay.Items.Clear();
            // Indexes 0, 1 and 2 map to Sunday, Monday and Saturday in load and save, whatever the
            // display language.
            if (_language == 1)
                foreach (var d in new[] { "Sunday", "Monday", "Saturday" }) cmbFirstDay.Items.Add(d);
            else
                foreach (var d in new[] { "الأحد", "الاثنين", "السبت" }) cmbFirstDay.Items.Add(d);
            cmbFirstDay.SelectedIndex = 0;

            // Currencies
            cmbCurrency.Items.Clear();
            // Each entry must keep the shape 'CODE - symbol (name)': save takes the first three
            // characters as currency_code and ExtractCurrencySymbol takes the text between '- '
            // and ' (' as the symbol, while load matches by the code prefix.
            foreach (var c in new[] {
                "QAR - ر.ق (ريال قطري)",
                "SAR - ر.س (ريال سعودي)",
                "AED - د.إ (درهم إماراتي)",
                "KWD - د.ك (دينار كويتي)",
                "BHD - د.ب (دينار بحريني)",
                "OMR - ر.ع (ريال عماني)",
                "USD - $ (US Dollar)",
                "EUR - € (Euro)",
                "GBP - £ (British Pound)"
            }) cmbCurrency.Items.Add(c);
            cmbCurrency.SelectedIndex = 0;

            // Decimal places
            cmbDecimalPlaces.Items.Clear();
            // The index equals the number of places, so index 2 (two places) is the default and
            // save stores SelectedIndex directly.
            foreach (var n in new[] { "0", "1", "2", "3" }) cmbDecimalPlaces.Items.Add(n);
            cmbDecimalPlaces.SelectedIndex = 2;

            // Decimal separator
            cmbDecimalSep.Items.Clear();
            // Save maps index 1 to a comma and anything else to a dot.
            cmbDecimalSep.Items.Add(". (نقطة / dot)");
            cmbDecimalSep.Items.Add(", (فاصلة / comma)");
            cmbDecimalSep.SelectedIndex = 0;

            // Thousand separator
            cmbThousandSep.Items.Clear();
            // Index 2 is stored as a single space and index 3, 'none', as an empty string.
            cmbThousandSep.Items.Add(", (فاصلة / comma)");
            cmbThousandSep.Items.Add(". (نقطة / dot)");
            cmbThousandSep.Items.Add("  (مسافة / space)");
            cmbThousandSep.Items.Add(_language == 1 ? "(none)" : "(بدون)");
            cmbThousandSep.SelectedIndex = 0;

            // OT rate method
            cmbOTRateMethod.Items.Clear();
            // Index 1 means 'fixed' and shows the fixed-rate panel through
            // CmbOTRateMethod_SelectionChanged.
            cmbOTRateMethod.Items.Add(_language == 1 ? "Calculated (from salary)" : "محسوب (من الراتب)");
            cmbOTRateMethod.Items.Add(_language == 1 ? "Fixed (per hour)"         : "ثابت (للساعة)");
            cmbOTRateMethod.SelectedIndex = 0;

            // Language
            cmbLanguage.Items.Clear();
            // Index 0 is 'ar' and 1 is 'en'; the initial selection follows the running language,
            // and LoadSettings then replaces it with the stored system_language.
            cmbLanguage.Items.Add(_language == 1 ? "Arabic (العربية)"  : "العربية (Arabic)");
            cmbLanguage.Items.Add(_language == 1 ? "English"           : "الإنجليزية (English)");
            cmbLanguage.SelectedIndex = _language;

            // Country
            cmbCountry.Items.Clear();
            // The items carry no country codes; ExtractCountryCode recovers them from the names,
            // and every item here contains one of its map keys.
            foreach (var cn in new[] { "🇶🇦 قطر (Qatar)", "🇸🇦 السعودية (Saudi Arabia)", "🇦🇪 الإمارات (UAE)", "🇰🇼 الكويت (Kuwait)", "🇧🇭 البحرين (Bahrain)", "🇴🇲 عُمان (Oman)", "eg مصر (Egypt)" })
                cmbCountry.Items.Add(cn);
            cmbCountry.SelectedIndex = 0;

            // Timezone
            cmbTimezone.Items.Clear();
            // Lists the OS time zones by DisplayName, whose text depends on the Windows
            // installation; save maps the chosen name back to its Id.
            foreach (var tz in TimeZoneInfo.GetSystemTimeZones())
                cmbTimezone.Items.Add(tz.DisplayName ?? "");
            // The default is the first name containing 'Arab' or '+03:00'; when none matches the
            // first zone is taken, and an empty list leaves nothing selected.
            for (int i = 0; i < cmbTimezone.Items.Count; i++)
                if (cmbTimezone.Items[i].ToString().Contains("Arab") || cmbTimezone.Items[i].ToString().Contains("+03:00"))
                { cmbTimezone.SelectedIndex = i; break; }
            if (cmbTimezone.SelectedIndex < 0 && cmbTimezone.Items.Count > 0) cmbTimezone.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the fixed-rate panel only for index 1.
        /// </summary>
        private void CmbOTRateMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early when the event is raised before pnlFixedRate is assigned, such as
            // while the XAML is being loaded.
            if (pnlFixedRate == null) return;
            pnlFixedRate.Visibility = cmbOTRateMethod.SelectedIndex == 1
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Copies the newest regional_settings row (highest Id) into the controls, then reads the
        /// remaining values in separate guarded queries or from services, so a failure in one of
        /// them resets only that field to its default. Values set by PopulateCombos stay when a
        /// read fails.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                using var conn = new SqlConnection(App.ConnectionString);
                conn.Open();
                // Uses its own connection; ISNULL gives the two overtime columns their defaults in
                // SQL, while the other nullable columns are defaulted in C# below.
                using var cmd = new SqlCommand(
                    "SELECT TOP 1 Id, date_format, time_format, calendar_type, first_day_of_week, " +
                    "currency_code, decimal_places, decimal_separator, thousand_separator, " +
                    "currency_position, system_language, country_code, timezone_id, " +
                    "show_hijri, use_arabic_numerals, " +
                    "ISNULL(ot_rate_method, 'calculated') AS ot_rate_method, " +
                    "ISNULL(ot_fixed_rate, 0) AS ot_fixed_rate " +
                    "FROM regional_settings " +
                    "ORDER BY Id DESC", conn);
                using var reader = cmd.ExecuteReader();
                // With no row, _recordId stays 0 and the controls keep their PopulateCombos
                // defaults; an exception anywhere in this block lands in the outer catch with the
                // same result, possibly after some controls were already set.
                if (reader.Read())
                {
                    // Remembered so BtnSave_Click updates this same row.
                    _recordId = reader.GetInt32(0);

                    // Prefix match against the format list: a stored 'yyyy-MM-dd' selects index 2,
                    // and a value not in the list leaves the default selection.
                    SelectByStart(cmbDateFormat, reader.IsDBNull(1) ? "dd/MM/yyyy" : reader.GetString(1));

                    // Only the exact string 'HH:mm' counts as 24-hour; any other value, NULL
                    // included, selects 12-hour.
                    bool is24 = !reader.IsDBNull(2) && reader.GetString(2) == "HH:mm";
                    SelectByIndex(cmbTimeFormat, is24 ? 1 : 0);

                    string cal = reader.IsDBNull(3) ? "Gregorian" : reader.GetString(3);
                    // Unrecognised values fall back to index 0, Gregorian.
                    cmbCalendarType.SelectedIndex = cal == "Hijri" ? 1 : cal == "Both" ? 2 : 0;

                    string fd = reader.IsDBNull(4) ? "Sunday" : reader.GetString(4);
                    // Unrecognised values fall back to index 0, Sunday.
                    cmbFirstDay.SelectedIndex = fd == "Monday" ? 1 : fd == "Saturday" ? 2 : 0;

                    string currCode = reader.IsDBNull(5) ? "QAR" : reader.GetString(5);
                    // Matches the stored code as the item prefix, so 'KWD' selects the KWD entry;
                    // an unknown code leaves the default.
                    SelectByStart(cmbCurrency, currCode);

                    // The column is read as a 16-bit integer; values above 3 are capped to the
                    // last item, so 4 selects index 3.
                    int dp = reader.IsDBNull(6) ? 2 : reader.GetInt16(6);
                    cmbDecimalPlaces.SelectedIndex = Math.Min(dp, 3);

                    string decSep = reader.IsDBNull(7) ? "." : reader.GetString(7);
                    cmbDecimalSep.SelectedIndex = decSep == "," ? 1 : 0;

                    string thSep = reader.IsDBNull(8) ? "," : reader.GetString(8);
                    // Maps '.', ' ' and '' to indexes 1 to 3; any other value, ',' included,
                    // selects index 0.
                    cmbThousandSep.SelectedIndex = thSep == "." ? 1 : thSep == " " ? 2 : thSep == "" ? 3 : 0;

                    string currPos = reader.IsDBNull(9) ? "before" : reader.GetString(9);
                    // Only the literal 'before' checks the box, and NULL defaults to 'before', so
                    // it also checks it.
                    chkCurrencyBefore.IsChecked = currPos == "before";

                    string lang = reader.IsDBNull(10) ? "ar" : reader.GetString(10);
                    // Only 'en' selects English; NULL or any other code selects Arabic.
                    cmbLanguage.SelectedIndex = lang == "en" ? 1 : 0;

                    string country = reader.IsDBNull(11) ? "QA" : reader.GetString(11);
                    // Trims and upper-cases the stored code and compares it with the code derived
                    // from each item's text; an unknown code leaves the default.
                    for (int i = 0; i < cmbCountry.Items.Count; i++)
                        if (ExtractCountryCode(cmbCountry.Items[i]?.ToString()) == country.Trim().ToUpperInvariant())
                        { cmbCountry.SelectedIndex = i; break; }

                    // The stored value is a Windows time zone Id; it is resolved to the zone's
                    // DisplayName because the combo holds display names.
                    string tzId = reader.IsDBNull(12) ? "Arab Standard Time" : reader.GetString(12);
                    try
                    {
                        // If the Id is unknown to the system, TimeZoneNotFoundException is caught
                        // and the Id text is searched for inside the display names instead.
                        var tz = TimeZoneInfo.FindSystemTimeZoneById(tzId);
                        for (int i = 0; i < cmbTimezone.Items.Count; i++)
                            if (cmbTimezone.Items[i]?.ToString() == tz.DisplayName)
                            { cmbTimezone.SelectedIndex = i; break; }
                    }
                    catch (TimeZoneNotFoundException) { SelectByContains(cmbTimezone, tzId); }

                    // NULL leaves both display flags unchecked.
                    chkShowHijri.IsChecked     = !reader.IsDBNull(13) ? reader.GetBoolean(13) : false;
                    chkArabicNumerals.IsChecked = !reader.IsDBNull(14) ? reader.GetBoolean(14) : false;

                    // OT settings
                    string rateMethod = reader.IsDBNull(15) ? "calculated" : reader.GetString(15);
                    // A case-insensitive 'fixed' selects index 1; everything else is treated as
                    // calculated.
                    cmbOTRateMethod.SelectedIndex = rateMethod.Equals("fixed", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                    decimal fixedRate = 0;
                    if (!reader.IsDBNull(16))
                    {
                        // GetDecimal throws when the column's provider type is not decimal, such
                        // as a float column, so the raw value is converted instead.
                        try { fixedRate = reader.GetDecimal(16); }
                        catch { fixedRate = Convert.ToDecimal(reader.GetValue(16)); }
                    }
                    // Invariant 'F2' formatting, so 12.5 shows as '12.50' and the invariant parse
                    // in save reads it back unchanged whatever the user's culture.
                    txtOTFixedRate.Text = fixedRate.ToString("F2", CultureInfo.InvariantCulture);
                    // Set explicitly because assigning an unchanged SelectedIndex raises no
                    // SelectionChanged, so the handler alone would not update the panel when the
                    // stored method is the default.
                    pnlFixedRate.Visibility = cmbOTRateMethod.SelectedIndex == 1
                        ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch { /* First run - no record */ }

            // ساعات العمل اليومية القياسية
            try
            {
                // Separate query so a failure here resets only this field; a stored 0 and NULL
                // both show as '0', meaning hours come from the shift.
                var dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT TOP 1 ISNULL(standard_daily_hours, 0) AS h
                       FROM regional_settings ORDER BY Id DESC");
                decimal std = dt.Rows.Count > 0 && dt.Rows[0]["h"] != DBNull.Value
                    ? Convert.ToDecimal(dt.Rows[0]["h"]) : 0m;
                // '0.##' drops trailing zeros: 8.50 shows as '8.5' and 9 as '9'.
                txtStdHours.Text = std.ToString("0.##", CultureInfo.InvariantCulture);
            }
            catch { txtStdHours.Text = "0"; }

            try
            {
                // Each flag is converted to text and lower-cased so bit values and stored
                // 'true'/'false' strings are both recognised. auto_overtime is on only for '1' or
                // 'true'; deduct_break works the other way and is on unless the value is '0' or
                // 'false', so NULL means deduct.
                var dt = DatabaseHelper.ExecuteQuery(@"
SELECT TOP 1
       CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), auto_overtime)), '0') IN ('1','true') THEN 1 ELSE 0 END AS a,
       ISNULL(min_ot_minutes, 0) AS m,
       CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), deduct_break)), '1') IN ('0','false') THEN 0 ELSE 1 END AS b
  FROM regional_settings ORDER BY Id DESC");
                // An empty table leaves these three controls untouched.
                if (dt.Rows.Count > 0)
                {
                    chkAutoOT.IsChecked   = Convert.ToInt32(dt.Rows[0]["a"]) == 1;
                    txtMinOT.Text         = Convert.ToInt32(dt.Rows[0]["m"])
                                              .ToString(CultureInfo.InvariantCulture);
                    chkDeductBreak.IsChecked = Convert.ToInt32(dt.Rows[0]["b"]) == 1;
                }
            }
            catch
            {
                // Defaults mirror the SQL: no automatic overtime, no minimum, break deducted.
                chkAutoOT.IsChecked      = false;
                txtMinOT.Text            = "0";
                chkDeductBreak.IsChecked = true;
            }

            // حد العمل الإضافي باليوم

            try { txtMaxOT.Text = (Services.GridColumnLayout.GetCompany("max_daily_ot_hours") ?? "0").Trim(); }
            catch { txtMaxOT.Text = "0"; }

            // تقريب الإضافي — جزء الساعة الذي يزيد على هذه الدقائق يُحسب ساعة كاملة

            try { txtRoundOT.Text = (Services.GridColumnLayout.GetCompany("ot_round_up_after_min") ?? "0").Trim(); }
            catch { txtRoundOT.Text = "0"; }

            // خصم يوم العمل المطلق من دون أي سجل حضور
            try
            {
                // Same text-normalising CASE as above, returned as a single int; any failure ends
                // in the catch, which unchecks the box.
                chkAbsentNoAtt.IsChecked = DatabaseHelper.ExecuteScalar<int>(@"
SELECT TOP 1 CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), absent_without_attendance)), '0') IN ('1','true') THEN 1 ELSE 0 END
  FROM regional_settings ORDER BY Id DESC") == 1;
            }
            catch { chkAbsentNoAtt.IsChecked = false; }

            try
            {
                // Sheet approval flag, read the same way and defaulting to off.
                chkSheetApproval.IsChecked = DatabaseHelper.ExecuteScalar<int>(@"
SELECT TOP 1 CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), sheet_import_approval)), '0') IN ('1','true') THEN 1 ELSE 0 END
  FROM regional_settings ORDER BY Id DESC") == 1;
            }
            catch { chkSheetApproval.IsChecked = false; }

            // حساب راتب الموظفين ذوي الشهر الجزئي بأيام الشهر الفعلية
            try
            {
                // Partial-month actual-days flag, read the same way and defaulting to off.
                chkActualDaysPartial.IsChecked = DatabaseHelper.ExecuteScalar<int>(@"
SELECT TOP 1 CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), partial_month_actual_days)), '0') IN ('1','true') THEN 1 ELSE 0 END
  FROM regional_settings ORDER BY Id DESC") == 1;
            }
            catch { chkActualDaysPartial.IsChecked = false; }

            // خصم الراحة الواقعة بين أيام غياب متتالية
            chkRestBetween.IsChecked = Services.RestBetweenAbsences.Enabled();

            // تجديد معاملات الحكومة تلقائيًا عند تشغيل البرنامج
            chkProAutoOpen.IsChecked = Services.ProSchema.AutoOpenEnabled();

            // قفل الرواتب بعد الاعتماد
            chkPayrollLock.IsChecked = Services.PayrollLock.Enabled();
            // Zero or a negative day from PayrollCutoff.Day() shows as an empty box, which save
            // stores as NULL for the calendar month.
            int cut = Services.PayrollCutoff.Day();
            txtPayCutoff.Text = cut <= 0 ? "" : cut.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Both project flags are read through ProjectDaySource, while save writes them as
            // project_by_assignment and release_on_project_end on this same row.
            chkProjByAsg.IsChecked = Services.ProjectDaySource.ByAssignment();
            chkReleaseOnEnd.IsChecked = Services.ProjectDaySource.ReleaseOnProjectEnd();

            // خصم العقد في المستخلصات وعدد مراحل الاعتماد
            try
            {
                // The claim and settlement combos are built here rather than in PopulateCombos,
                // with labels and items localised together; each item's Tag holds the value save
                // reads back.
                bool ar = _language != 1;
                lblClaimDisc.Text   = ar ? "خصم العقد في المستخلصات:" : "Contract discount in progress claims:";
                lblClaimStages.Text = ar ? "مراحل اعتماد المستخلص:" : "Claim approval stages:";

                cmbClaimDisc.Items.Clear();
                // The Tag, 'final' or 'proportional', is the stored claim_discount_mode.
                cmbClaimDisc.Items.Add(new ComboBoxItem { Content = ar ? "مرة واحدة في المستخلص الختامي" : "Once, in the final claim", Tag = "final" });
                cmbClaimDisc.Items.Add(new ComboBoxItem { Content = ar ? "نسبياً مع كل مستخلص" : "Proportionally with each claim", Tag = "proportional" });
                // Any mode other than 'proportional' selects 'final'.
                cmbClaimDisc.SelectedIndex = Services.ContractSchema.DiscountMode() == "proportional" ? 1 : 0;

                cmbClaimStages.Items.Clear();
                // Tags are boxed ints; save accepts only an int 2 as two stages and treats
                // anything else as one.
                cmbClaimStages.Items.Add(new ComboBoxItem { Content = ar ? "مرحلة واحدة (اعتماد نهائي)" : "One stage (final approval)", Tag = 1 });
                cmbClaimStages.Items.Add(new ComboBoxItem { Content = ar ? "مرحلتان (الاستشاري ثم الاعتماد النهائي)" : "Two stages (consultant then final)", Tag = 2 });
                cmbClaimStages.SelectedIndex = Services.ContractSchema.ApprovalStages() == 2 ? 1 : 0;

                // نموذج طباعة تسوية الإجازة ونهاية الخدمة
                lblSettleForm.Text = ar ? "نموذج طباعة تسوية الإجازة ونهاية الخدمة:" : "Leave & end-of-service settlement print form:";
                cmbSettleForm.Items.Clear();
                cmbSettleForm.Items.Add(new ComboBoxItem { Content = ar ? "نموذج 1 (الافتراضي)" : "Form 1 (default)", Tag = "" });
                cmbSettleForm.Items.Add(new ComboBoxItem { Content = ar ? "نموذج 2 (Final Settlement Report)" : "Form 2 (Final Settlement Report)", Tag = "fsr" });
                // Selection follows FinalSettlementReport.Enabled; save writes the company setting
                // only when the chosen form differs from it.
                cmbSettleForm.SelectedIndex = global::Reports.FinalSettlementReport.Enabled ? 1 : 0;
            }
            catch { }
            // ترحيل قيد الرواتب إلى QuickBooks
            chkQuickBooks.IsChecked = Services.QuickBooksJournal.Enabled;

            // سير الموافقات المتعدد الخطوات لكل نوع طلب
            try
            {
                // WorkflowSchema.EnsureLocal runs before the query that reads the five wf_*
                // columns, which all use the same '1'/'true' test and default to off.
                Services.WorkflowSchema.EnsureLocal();
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT TOP 1
                    CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), wf_leave_enabled)), '0') IN ('1','true') THEN 1 ELSE 0 END AS l,
                    CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), wf_overtime_enabled)), '0') IN ('1','true') THEN 1 ELSE 0 END AS o,
                    CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), wf_transfer_enabled)), '0') IN ('1','true') THEN 1 ELSE 0 END AS t,
                    CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), wf_resignation_enabled)), '0') IN ('1','true') THEN 1 ELSE 0 END AS r,
                    CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), wf_rejoin_enabled)), '0') IN ('1','true') THEN 1 ELSE 0 END AS j
                  FROM regional_settings ORDER BY Id DESC");
                if (dt.Rows.Count > 0)
                {
                    chkWfLeave.IsChecked       = Convert.ToInt32(dt.Rows[0]["l"]) == 1;
                    chkWfOvertime.IsChecked    = Convert.ToInt32(dt.Rows[0]["o"]) == 1;
                    chkWfTransfer.IsChecked    = Convert.ToInt32(dt.Rows[0]["t"]) == 1;
                    chkWfResignation.IsChecked = Convert.ToInt32(dt.Rows[0]["r"]) == 1;
                    chkWfRejoin.IsChecked      = Convert.ToInt32(dt.Rows[0]["j"]) == 1;
                }
            }
            catch { }

            // استثناء البصمات بمسح QR
            try
            {
                // Adds the bio_qr_override column when needed before reading it, so the read does
                // not fail on a table that lacks the column.
                EnsureBioQrColumn();
                chkBioQr.IsChecked = DatabaseHelper.ExecuteScalar<int>(@"
SELECT TOP 1 CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), bio_qr_override)), '0') IN ('1','true') THEN 1 ELSE 0 END
  FROM regional_settings ORDER BY Id DESC") == 1;
            }
            catch { chkBioQr.IsChecked = false; }
        }

        /// <summary>
        /// Schema step that can run repeatedly: adds a nullable BIT bio_qr_override column only
        /// when the table exists and COL_LENGTH reports the column absent, so on later calls the IF
        /// is false and nothing changes. Called from both load and save.
        /// </summary>
        private static void EnsureBioQrColumn()
        {
            const string sql = @"IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'bio_qr_override') IS NULL
    ALTER TABLE regional_settings ADD bio_qr_override BIT NULL;";

            DatabaseHelper.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Validates, writes and syncs the form. The guards and all validations run before any
        /// write, so a rejected input leaves the stored row untouched. After the main UPDATE or
        /// INSERT, each extra column group is written in its own try/catch, so a failure there is
        /// ignored and the next step still runs.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Either guard returns before any value is read or written.
            if (Services.UserProjectScope.BlockCompanyWide(App.Language)) return;
            if (Helpers.ReadOnlyUi.Blocked(this)) return;
            try
            {
                // This connection serves only the main UPDATE or INSERT; the follow-up writes go
                // through DatabaseHelper.
                using var conn = new SqlConnection(App.ConnectionString);
                conn.Open();

                // Reverses the index mappings used in LoadSettings; the date format item text is
                // stored as it is.
                string df = cmbDateFormat.SelectedItem?.ToString() ?? "dd/MM/yyyy";
                string tf = cmbTimeFormat.SelectedIndex == 1 ? "HH:mm" : "hh:mm tt";
                string ct = cmbCalendarType.SelectedIndex == 1 ? "Hijri"
                          : cmbCalendarType.SelectedIndex == 2 ? "Both" : "Gregorian";
                string fd = cmbFirstDay.SelectedIndex == 1 ? "Monday"
                          : cmbFirstDay.SelectedIndex == 2 ? "Saturday" : "Sunday";

                // Falls back to 'QAR' when nothing is selected, and the length check keeps
                // Substring from throwing on a short string.
                string? currItem = cmbCurrency.SelectedItem?.ToString() ?? "QAR";
                string cc = currItem.Length >= 3 ? currItem.Substring(0, 3) : "QAR";
                // For 'USD - $ (US Dollar)' this yields '$'.
                string cs = ExtractCurrencySymbol(currItem);
                // The index equals the decimal places, and no selection (-1) gives 2. Kept as
                // short so AddWithValue binds a 16-bit value, matching the GetInt16 read in
                // LoadSettings.
                short dp = (short)(cmbDecimalPlaces.SelectedIndex >= 0 ? cmbDecimalPlaces.SelectedIndex : 2);
                string ds = cmbDecimalSep.SelectedIndex == 1 ? "," : ".";
                // Index 1 gives '.', 2 gives ' ', 3 gives '' (none), and anything else ','.
                string ts = cmbThousandSep.SelectedIndex == 1 ? "." : cmbThousandSep.SelectedIndex == 2 ? " " : cmbThousandSep.SelectedIndex == 3 ? "" : ",";
                string cp = chkCurrencyBefore.IsChecked == true ? "before" : "after";
                string lang = cmbLanguage.SelectedIndex == 1 ? "en" : "ar";
                // The country code is derived from the item text and the timezone Id from its
                // display name; each falls back to 'QA' or 'Arab Standard Time'.
                string country = ExtractCountryCode(cmbCountry.SelectedItem?.ToString());
                string tz = ExtractTimezoneId(cmbTimezone.SelectedItem?.ToString());

                // OT settings
                string otRateMethod = cmbOTRateMethod.SelectedIndex == 1 ? "fixed" : "calculated";
                decimal otFixed = 0;
                // Tries invariant parsing first, then the user's culture. For example, '12,5'
                // fails the invariant Float style, which allows no group separators, but parses as
                // 12.5 in a comma-decimal culture; text that fails both becomes 0.
                if (!decimal.TryParse(txtOTFixedRate.Text, System.Globalization.NumberStyles.Float,
                        CultureInfo.InvariantCulture, out otFixed))
                    if (!decimal.TryParse(txtOTFixedRate.Text, System.Globalization.NumberStyles.Any,
                            CultureInfo.CurrentCulture, out otFixed)) otFixed = 0;

                // A zero or negative rate is rejected only for the fixed method; with the
                // calculated method the parsed value, even 0, is still saved.
                if (otRateMethod == "fixed" && otFixed <= 0)
                {
                    string errMsg = _language == 1
                        ? "❌ Fixed rate must be greater than zero"
                        : "❌ المعدل الثابت يجب أن يكون أكبر من صفر";
                    ShowStatus(errMsg, false);
                    txtOTFixedRate.Focus();
                    return;
                }

                decimal stdHours = 0;
                // Same two-step parse as the fixed rate; the 0–24 range check comes later, after
                // the cut-off check.
                if (!decimal.TryParse(txtStdHours.Text, System.Globalization.NumberStyles.Float,
                        CultureInfo.InvariantCulture, out stdHours))
                    if (!decimal.TryParse(txtStdHours.Text, System.Globalization.NumberStyles.Any,
                            CultureInfo.CurrentCulture, out stdHours)) stdHours = 0;

                bool autoOT    = chkAutoOT.IsChecked      == true;
                // '!= false' treats an indeterminate checkbox as on, matching the load default of
                // deducting breaks.
                bool deductBrk = chkDeductBreak.IsChecked != false;
                bool absentNoAtt = chkAbsentNoAtt.IsChecked == true;
                bool sheetApprove = chkSheetApproval.IsChecked == true;
                bool partialActualDays = chkActualDaysPartial.IsChecked == true;
                bool restBetween = chkRestBetween.IsChecked == true;
                bool proAutoOpen = chkProAutoOpen.IsChecked == true;
                bool payrollLock = chkPayrollLock.IsChecked == true;
                // 0 means no cut-off and is replaced only when the text box is not blank.
                int cutoff = 0;
                bool projBAsg = chkProjByAsg.IsChecked == true;
                bool relOnEnd = chkReleaseOnEnd.IsChecked == true;
                // Only the Tag 'proportional' gives proportional; no selection or any other Tag
                // gives 'final', so the value is one of two fixed literals when it is embedded in
                // SQL later.
                string claimDisc = (cmbClaimDisc.SelectedItem as ComboBoxItem)?.Tag?.ToString() == "proportional"
                    ? "proportional" : "final";
                // Pattern match on the boxed int Tag; any other Tag or no selection gives one
                // stage.
                int claimStages = (cmbClaimStages.SelectedItem as ComboBoxItem)?.Tag is int s && s == 2 ? 2 : 1;
                // Blank text keeps cutoff at 0, stored as NULL; otherwise the trimmed text must
                // parse as an integer from 1 to 28. For example, '31' fails the range test and
                // stops the save with a message.
                if (!string.IsNullOrWhiteSpace(txtPayCutoff.Text))
                {
                    if (!int.TryParse(txtPayCutoff.Text.Trim(), System.Globalization.NumberStyles.Integer,
                            System.Globalization.CultureInfo.InvariantCulture, out cutoff)
                        || cutoff < 1 || cutoff > 28)
                    {
                        ShowStatus(_language != 0
                            ? "❌ The payroll cut-off day must be between 1 and 28, or empty for the calendar month"
                            : "❌ يوم إقفال الرواتب يجب أن يكون بين 1 و28، أو اتركه فارغاً للشهر الميلادي", false);
                        return;
                    }
                }
                bool wfLeave    = chkWfLeave.IsChecked      == true;
                bool wfOvertime = chkWfOvertime.IsChecked   == true;
                bool wfTransfer = chkWfTransfer.IsChecked   == true;
                bool wfResign   = chkWfResignation.IsChecked == true;
                bool wfRejoin   = chkWfRejoin.IsChecked     == true;
                bool bioQrOn    = chkBioQr.IsChecked        == true;
                // Unparsable or out-of-range text is not reported and becomes 0, so '700' exceeds
                // the 600 bound and is saved as 0 minutes.
                int minOT  = int.TryParse(txtMinOT.Text?.Trim(),
                    System.Globalization.NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out var mOT) && mOT >= 0 && mOT <= 600 ? mOT : 0;

                // Checked after the cut-off, so an invalid cut-off message takes precedence.
                if (stdHours < 0 || stdHours > 24)
                {
                    ShowStatus(_language == 1
                        ? "❌ Standard daily hours must be between 0 and 24"
                        : "❌ ساعات العمل اليومية القياسية يجب أن تكون بين 0 و 24", false);
                    txtStdHours.Focus();
                    return;
                }

                // Captured before the INSERT assigns a new Id, so the sync step below can still
                // tell an insert from an update.
                bool isNew = _recordId <= 0;
                if (_recordId > 0)
                {
                    // Updates the row loaded earlier by Id, stamping modified_by and the server
                    // time.
                    using var cmd = new SqlCommand(
                        "UPDATE regional_settings SET " +
                        "date_format=@df, time_format=@tf, calendar_type=@ct, " +
                        "first_day_of_week=@fd, currency_code=@cc, currency_symbol=@cs, " +
                        "decimal_places=@dp, decimal_separator=@ds, thousand_separator=@ts, " +
                        "currency_position=@cp, system_language=@sl, country_code=@co, " +
                        "timezone_id=@tz, show_hijri=@sh, use_arabic_numerals=@an, " +
                        "ot_rate_method=@orm, ot_fixed_rate=@ofr, " +
                        "modified_by=@mb, modified_date=GETDATE() WHERE Id=@id", conn);
                    // AddParams binds the thirteen shared values plus the two display checkboxes;
                    // only the overtime, user and Id parameters are added here.
                    AddParams(cmd, df, tf, ct, fd, cc, cs, dp, ds, ts, cp, lang, country, tz);
                    cmd.Parameters.AddWithValue("@orm", otRateMethod);
                    cmd.Parameters.AddWithValue("@ofr", otFixed);
                    cmd.Parameters.AddWithValue("@mb",  App.UserCode);
                    cmd.Parameters.AddWithValue("@id",  _recordId);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // Inserts an active row for the current company and returns the new identity
                    // in the same batch through SCOPE_IDENTITY.
                    using var cmd = new SqlCommand(
                        "INSERT INTO regional_settings " +
                        "(date_format, time_format, calendar_type, first_day_of_week, " +
                        "currency_code, currency_symbol, decimal_places, decimal_separator, " +
                        "thousand_separator, currency_position, system_language, country_code, " +
                        "timezone_id, show_hijri, use_arabic_numerals, " +
                        "ot_rate_method, ot_fixed_rate, is_active, company_id, modified_by, modified_date, Iding, pc_nm) " +
                        "VALUES (@df, @tf, @ct, @fd, @cc, @cs, @dp, @ds, @ts, @cp, @sl, @co, @tz, " +
                        "@sh, @an, @orm, @ofr, 1, @cid, @mb, GETDATE(), @iding, @pcnm); SELECT SCOPE_IDENTITY()", conn);
                    AddParams(cmd, df, tf, ct, fd, cc, cs, dp, ds, ts, cp, lang, country, tz);
                    cmd.Parameters.AddWithValue("@orm", otRateMethod);
                    cmd.Parameters.AddWithValue("@ofr", otFixed);
                    cmd.Parameters.AddWithValue("@cid", App.CompanyId);
                    cmd.Parameters.AddWithValue("@mb",  App.UserCode);
                    cmd.Parameters.AddWithValue("@iding", App.UserCode);
                    cmd.Parameters.AddWithValue("@pcnm", Environment.MachineName);
                    // SCOPE_IDENTITY comes back as a numeric object and is converted to int; if
                    // ExecuteScalar returns null, _recordId stays 0 and every later '_recordId >
                    // 0' write is skipped.
                    var newId = cmd.ExecuteScalar();
                    if (newId != null) _recordId = Convert.ToInt32(newId);
                }
                // حفظ ساعات العمل اليومية القياسية
                try
                {
                    // Numbers are formatted with the invariant culture so the SQL text always uses
                    // a dot, 8.5 rather than '8,5'; zero is written as NULL, meaning hours come
                    // from the shift.
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET standard_daily_hours = " +
                            $"{(stdHours > 0 ? stdHours.ToString(CultureInfo.InvariantCulture) : "NULL")} " +
                            $"WHERE Id = {_recordId}");
                }
                catch { }

                // حفظ إعدادات العمل الإضافي
                try
                {
                    // Booleans are written as 1 or 0, which the load-side CASE recognises.
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET auto_overtime = " +
                            $"{(autoOT ? 1 : 0)}, min_ot_minutes = {minOT}, deduct_break = " +
                            $"{(deductBrk ? 1 : 0)} WHERE Id = {_recordId}");
                }
                catch { }

                // حفظ الحد الأقصى للعمل الإضافي في اليوم
                try
                {
                    // The TryParse result is ignored, so text that does not parse leaves maxOT at
                    // 0.
                    decimal.TryParse((txtMaxOT.Text ?? "").Trim(), System.Globalization.NumberStyles.Any,
                        CultureInfo.InvariantCulture, out var maxOT);
                    // Values outside 0–24 become 0, and 0 is passed to SetCompany as null.
                    if (maxOT < 0 || maxOT > 24) maxOT = 0;
                    // Stored as a company setting through GridColumnLayout rather than in
                    // regional_settings; the overtime settings cache is invalidated right after so
                    // the new limit is read again.
                    Services.GridColumnLayout.SetCompany("max_daily_ot_hours",
                        maxOT > 0 ? maxOT.ToString("0.##", CultureInfo.InvariantCulture) : null, _syncService, out _);
                    Attendance.OvertimeSettings.Invalidate();
                }
                catch { }

                // نموذج طباعة تسوية الإجازة ونهاية الخدمة
                try
                {
                    // Writes only when the choice differs from the current
                    // FinalSettlementReport.Enabled; Form 1 is written as null.
                    var mode = (cmbSettleForm.SelectedItem as ComboBoxItem)?.Tag as string;
                    bool wantFsr = mode == "fsr";
                    if (wantFsr != global::Reports.FinalSettlementReport.Enabled)
                        Services.GridColumnLayout.SetCompany("settlement_print_layout", wantFsr ? "fsr" : null, _syncService, out _);
                }
                catch { }

                // ترحيل قيد الرواتب إلى QuickBooks
                try
                {
                    bool wantQb = chkQuickBooks.IsChecked == true;
                    // Same change-only write for the QuickBooks flag: '1' when enabled, null
                    // otherwise.
                    if (wantQb != Services.QuickBooksJournal.Enabled)
                        Services.GridColumnLayout.SetCompany("qb_payroll_export", wantQb ? "1" : null, _syncService, out _);
                }
                catch { }

                // حفظ تقريب الإضافي — جزء الساعة الذي يزيد على هذه الدقائق يُحسب ساعة كاملة

                try
                {
                    // Unparsable text leaves roundMin at 0, values outside 0–59 are also reset to
                    // 0, and 0 is written as null.
                    int.TryParse((txtRoundOT.Text ?? "").Trim(), System.Globalization.NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out var roundMin);
                    if (roundMin < 0 || roundMin > 59) roundMin = 0;
                    Services.GridColumnLayout.SetCompany("ot_round_up_after_min",
                        roundMin > 0 ? roundMin.ToString(CultureInfo.InvariantCulture) : null, _syncService, out _);
                    Attendance.OvertimeSettings.Invalidate();
                }
                catch { }
                try
                {
                    // Both attendance flags share one statement, so they are written or fail
                    // together.
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET absent_without_attendance = " +
                            $"{(absentNoAtt ? 1 : 0)}, sheet_import_approval = {(sheetApprove ? 1 : 0)} " +
                            $"WHERE Id = {_recordId}");
                }
                catch { }
                try
                {
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET partial_month_actual_days = " +
                            $"{(partialActualDays ? 1 : 0)} WHERE Id = {_recordId}");
                }
                catch { }
                try
                {
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET rest_between_absences = " +
                            $"{(restBetween ? 1 : 0)} WHERE Id = {_recordId}");
                }
                catch { }
                try
                {
                    // ProSchema.EnsureLocal runs before the pro_auto_open update; LoadSettings
                    // reads the flag back through ProSchema.AutoOpenEnabled().
                    Services.ProSchema.EnsureLocal();
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET pro_auto_open = {(proAutoOpen ? 1 : 0)} WHERE Id = {_recordId}");
                }
                catch { }
                try
                {
                    // Written through PayrollLock.Save, and only when the checkbox differs from
                    // the current Enabled() value.
                    if (payrollLock != Services.PayrollLock.Enabled())
                        Services.PayrollLock.Save(payrollLock, _syncService, out _);
                }
                catch { }
                try
                {
                    // 0, from a blank box, is written as NULL; otherwise the validated day from 1
                    // to 28.
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET payroll_cutoff_day = " +
                            $"{(cutoff > 0 ? cutoff.ToString(CultureInfo.InvariantCulture) : "NULL")} " +
                            $"WHERE Id = {_recordId}");
                }
                catch { }
                try
                {
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET project_by_assignment = " +
                            $"{(projBAsg ? 1 : 0)}, release_on_project_end = " +
                            $"{(relOnEnd ? 1 : 0)} WHERE Id = {_recordId}");
                }
                catch { }
                try
                {
                    // ContractSchema.EnsureLocal runs before the claim columns update; claimDisc
                    // is always 'final' or 'proportional' and claimStages 1 or 2, as set above.
                    Services.ContractSchema.EnsureLocal();
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET claim_discount_mode = N'{claimDisc}', " +
                            $"claim_approval_stages = {claimStages} WHERE Id = {_recordId}");
                }
                catch { }
                try
                {
                    // EnsureLocal precedes the wf_* update, and ApprovalFlow.InvalidateSettings
                    // follows it so the new flags are read again.
                    Services.WorkflowSchema.EnsureLocal();
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET wf_leave_enabled = {(wfLeave ? 1 : 0)}, " +
                            $"wf_overtime_enabled = {(wfOvertime ? 1 : 0)}, " +
                            $"wf_transfer_enabled = {(wfTransfer ? 1 : 0)}, " +
                            $"wf_resignation_enabled = {(wfResign ? 1 : 0)}, " +
                            $"wf_rejoin_enabled = {(wfRejoin ? 1 : 0)} " +
                            $"WHERE Id = {_recordId}");
                    Services.ApprovalFlow.InvalidateSettings();
                }
                catch { }
                try
                {
                    // Same schema step as in LoadSettings, so the UPDATE finds the column.
                    EnsureBioQrColumn();
                    if (_recordId > 0)
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE regional_settings SET bio_qr_override = {(bioQrOn ? 1 : 0)} " +
                            $"WHERE Id = {_recordId}");
                }
                catch { }
                // The standard-hours and overtime caches are invalidated after all writes,
                // including when individual writes failed.
                Attendance.StandardHours.Invalidate();
                Work_Hub.Attendance.OvertimeSettings.Invalidate();
                // Change tracking runs only when a SyncService was created.
                if (_syncService != null)
                {
                    int cid = App.CompanyId;
                    // Copies the saved values into locals and then into an anonymous snapshot
                    // whose property names are what the sync service receives. The snapshot holds
                    // the values after validation and defaulting, so StandardDailyHours is null
                    // for 0 and PayrollCutoffDay is DBNull.Value for no cut-off.
                    string df0 = df, tf0 = tf, ct0 = ct, fd0 = fd, cc0 = cc, cs0 = cs;
                    int dp0 = dp; string ds0 = ds, ts0 = ts, cp0 = cp, lang0 = lang, country0 = country, tz0 = tz;
                    bool sh0 = chkShowHijri.IsChecked == true;
                    bool an0 = chkArabicNumerals.IsChecked == true;
                    string orm0 = otRateMethod; decimal ofr0 = otFixed;
                    decimal? std0 = stdHours > 0 ? stdHours : (decimal?)null;
                    bool auto0 = autoOT; int min0 = minOT;
                    bool ded0 = deductBrk;
                    bool anoa0 = absentNoAtt;
                    bool sha0 = sheetApprove;
                    bool pad0 = partialActualDays;
                    bool rb0 = restBetween;
                    bool pa0 = proAutoOpen;
                    object cut0 = cutoff > 0 ? (object)cutoff : DBNull.Value;
                    bool pbAsg0 = projBAsg;
                    bool relOn0 = relOnEnd;
                    bool wfLeave0 = wfLeave, wfOt0 = wfOvertime, wfTr0 = wfTransfer, wfRs0 = wfResign, wfRj0 = wfRejoin;
                    bool bioQr0 = bioQrOn;
                    string claimDisc0 = claimDisc; int claimStages0 = claimStages;
                    var snap = new
                    {
                        CompanyId = cid, DateFormat = df0, TimeFormat = tf0, CalendarType = ct0, FirstDay = fd0,
                        CurrencyCode = cc0, CurrencySymbol = cs0, DecimalPlaces = dp0, DecimalSeparator = ds0,
                        ThousandSeparator = ts0, CurrencyPosition = cp0, SystemLanguage = lang0, CountryCode = country0,
                        TimezoneId = tz0, ShowHijri = sh0, UseArabicNumerals = an0, OtRateMethod = orm0,
                        OtFixedRate = ofr0, StandardDailyHours = std0, AutoOvertime = auto0, MinOtMinutes = min0, DeductBreak = ded0,
                        AbsentNoAttendance = anoa0, SheetImportApproval = sha0, PartialMonthActualDays = pad0, RestBetweenAbsences = rb0,
                        ProAutoOpen = pa0, PayrollCutoffDay = cut0,
                        ProjectByAssignment = pbAsg0, ReleaseOnProjectEnd = relOn0,
                        WfLeave = wfLeave0, WfOvertime = wfOt0, WfTransfer = wfTr0, WfResignation = wfRs0, WfRejoin = wfRj0, BioQrOverride = bioQr0,
                        ClaimDiscountMode = claimDisc0, ClaimApprovalStages = claimStages0
                    };
                    // isNew selects TrackInsert for a row created in this call; for an update the
                    // same snapshot object is passed as both arguments.
                    if (!isNew) _syncService.TrackUpdate("regional_settings", _recordId, snap, snap);
                    else _syncService.TrackInsert("regional_settings", _recordId, snap);
                }
                // Shown after all writes; language changes are described as needing a restart,
                // since _language itself is not changed here.
                ShowStatus(_language == 1 ? "✅ Settings saved! Restart for language changes."
                                          : "✅ تم الحفظ! أعد تشغيل البرنامج لتغيير اللغة.", true);

                // تحذير عند تشغيل سير الموافقات لنوع لا يوجد له مسار مربوط
                try
                {
                    // After saving, collects each request type whose workflow flag is on but for
                    // which ApprovalFlow.HasLinkedWorkflow reports no linked workflow, and warns
                    // once listing all of them.
                    var missing = new List<string>();
                    bool ar = _language != 1;
                    if (wfLeave    && !Services.ApprovalFlow.HasLinkedWorkflow("Leave"))       missing.Add(ar ? "الإجازة" : "Leave");
                    if (wfOvertime && !Services.ApprovalFlow.HasLinkedWorkflow("Overtime"))    missing.Add(ar ? "كشف الإضافى" : "Overtime batch");
                    if (wfTransfer && !Services.ApprovalFlow.HasLinkedWorkflow("Transfer"))    missing.Add(ar ? "النقل بين المشاريع" : "Project transfer");
                    if (wfResign   && !Services.ApprovalFlow.HasLinkedWorkflow("Resignation")) missing.Add(ar ? "الاستقالة" : "Resignation");
                    if (wfRejoin   && !Services.ApprovalFlow.HasLinkedWorkflow("Rejoin"))      missing.Add(ar ? "مباشرة العمل بعد الإجازة" : "Rejoining after leave");
                    // The list is joined with the Arabic comma in Arabic and ', ' in English;
                    // nothing is shown when the list is empty.
                    if (missing.Count > 0)
                        Work_Hub.Tools.msgs.Show(ar
                            ? "⚠ سير الموافقات مفعّل، لكن لا يوجد مسار له خطوات مربوط بـ: " + string.Join("، ", missing)
                              + ".\nلن تمر هذه الطلبات بسير الموافقات حتى تفتح «مسارات الموافقات» وتختار المسار ثم تحدد النوع من «يُستعمل لـ» وتحفظ."
                            : "⚠ The approval workflow is enabled but no workflow with steps is linked for: " + string.Join(", ", missing)
                              + ".\nThese requests will not go through the workflow until you open «Approval Workflows», select the workflow, choose it in «Used for» and save.");
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Reached for failures in opening the connection, the main UPDATE or INSERT, or
                // any other unguarded step; the message includes the exception text.
                ShowStatus((_language == 1 ? "❌ Error: " : "❌ خطأ: ") + ex.Message, false);
            }

        }

        private void AddParams(SqlCommand cmd,
            string df, string tf, string ct, string fd, string cc, string cs,
            short dp, string ds, string ts, string cp, string sl, string co, string tz)
        {
            cmd.Parameters.AddWithValue("@df", df); cmd.Parameters.AddWithValue("@tf", tf);
            cmd.Parameters.AddWithValue("@ct", ct); cmd.Parameters.AddWithValue("@fd", fd);
            cmd.Parameters.AddWithValue("@cc", cc); cmd.Parameters.AddWithValue("@cs", cs);
            cmd.Parameters.AddWithValue("@dp", dp); cmd.Parameters.AddWithValue("@ds", ds);
            cmd.Parameters.AddWithValue("@ts", ts); cmd.Parameters.AddWithValue("@cp", cp);
            cmd.Parameters.AddWithValue("@sl", sl); cmd.Parameters.AddWithValue("@co", co);
            cmd.Parameters.AddWithValue("@tz", tz);
            // '== true' turns an unchecked or indeterminate box into false.
            cmd.Parameters.AddWithValue("@sh", chkShowHijri.IsChecked == true);
            cmd.Parameters.AddWithValue("@an", chkArabicNumerals.IsChecked == true);
        }

        /// <summary>
        /// Shared SelectionChanged handler for the date and time format combos.
        /// </summary>
        private void CmbFormat_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdatePreview();

        /// <summary>
        /// Formats the current local time with the selected date pattern, two spaces and the
        /// selected time pattern, so 'dd/MM/yyyy' with 'hh:mm tt' gives day/month/year then a
        /// 12-hour time with the AM/PM designator. Exceptions are swallowed, keeping the previous
        /// preview text.
        /// </summary>
        private void UpdatePreview()
        {
            try
            {
                string fmt  = cmbDateFormat.SelectedItem?.ToString() ?? "dd/MM/yyyy";
                string tfmt = cmbTimeFormat.SelectedIndex == 1 ? "HH:mm" : "hh:mm tt";
                // DateTime.ToString uses the current culture for names and designators.
                txtPreview.Text = DateTime.Now.ToString(fmt + "  " + tfmt);
            }
            catch { }
        }

        // Helpers
        private static string ExtractCurrencySymbol(string item)
        {
            // start is 1 when '- ' is absent (IndexOf returns -1, plus 2), which the 'start > 1'
            // test rejects; if ' (' is missing or comes before start, the fallback symbol is
            // returned.
            int start = item.IndexOf("- ") + 2;
            int end = item.IndexOf(" (");
            return start > 1 && end > start ? item.Substring(start, end - start).Trim() : "ر.ق";
        }

        /// <summary>
        /// Maps a country combo item to its two-letter code by checking whether the text contains
        /// an Arabic or English country name; null, empty or unmatched text gives 'QA'.
        /// </summary>
        private static string ExtractCountryCode(string? item)
        {
            if (string.IsNullOrEmpty(item)) return "QA";
            // Built on every call; each key is a substring of exactly one country item, so the
            // order of the checks does not change the result for the listed items.
            var map = new Dictionary<string, string>
            { { "قطر","QA" },{ "Qatar","QA" },{ "السعودية","SA" },{ "Saudi","SA" },
              { "الإمارات","AE" },{ "UAE","AE" },{ "الكويت","KW" },{ "Kuwait","KW" },
              { "البحرين","BH" },{ "Bahrain","BH" },{ "عُمان","OM" },{ "Oman","OM" },{ "Egypt","EG" } };
            foreach (var kv in map) if (item.Contains(kv.Key)) return kv.Value;
            return "QA";
        }

        /// <summary>
        /// Reverse of the timezone combo: finds the system zone whose DisplayName equals the
        /// selected text and returns its Id; no match or empty input returns 'Arab Standard Time'.
        /// </summary>
        private static string ExtractTimezoneId(string? display)
        {
            if (string.IsNullOrEmpty(display)) return "Arab Standard Time";
            foreach (var tz in TimeZoneInfo.GetSystemTimeZones())
                if (tz.DisplayName == display) return tz.Id;
            return "Arab Standard Time";
        }

        /// <summary>
        /// Selects the first item whose text starts with value and stops; with no match the current
        /// selection is kept. StartsWith(string) uses culture-sensitive comparison.
        /// </summary>
        private void SelectByStart(ComboBox cmb, string value)
        {
            for (int i = 0; i < cmb.Items.Count; i++)
                if (cmb.Items[i].ToString().StartsWith(value))
                { cmb.SelectedIndex = i; return; }
        }

        /// <summary>
        /// Like SelectByStart but with a substring test; used for the timezone fallback in
        /// LoadSettings.
        /// </summary>
        private void SelectByContains(ComboBox cmb, string value)
        {
            for (int i = 0; i < cmb.Items.Count; i++)
                if (cmb.Items[i].ToString().Contains(value))
                { cmb.SelectedIndex = i; return; }
        }

        /// <summary>
        /// Ignores indexes outside the list instead of passing them to the ComboBox.
        /// </summary>
        private void SelectByIndex(ComboBox cmb, int idx)
        {
            if (idx >= 0 && idx < cmb.Items.Count) cmb.SelectedIndex = idx;
        }

        /// <summary>
        /// Reports a result twice: as a toast, whose failures are ignored, and in the inline status
        /// border coloured from the theme's Success or Danger brushes. The casts need ApplyTheme to
        /// have stored SolidColorBrush values under those keys.
        /// </summary>
        private void ShowStatus(string message, bool success)
        {
            try { Work_Hub.Helpers.Toast.Status(this, message, success); } catch { }
            statusBorder.Visibility = Visibility.Visible;
            txtStatus.Text = message;
            if (success)
            {
                statusBorder.Background  = (SolidColorBrush)Resources["SuccessBg"];
                statusBorder.BorderBrush = (SolidColorBrush)Resources["SuccessBorder"];
                txtStatus.Foreground     = (SolidColorBrush)Resources["SuccessFg"];
            }
            else
            {
                statusBorder.Background  = (SolidColorBrush)Resources["DangerBg"];
                statusBorder.BorderBrush = (SolidColorBrush)Resources["DangerBorder"];
                txtStatus.Foreground     = (SolidColorBrush)Resources["DangerFg"];
            }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e) => ScreenHelp.Show(this);
        private void BtnClose_Click(object sender, RoutedEventArgs e) => ClosePage();
        private void BtnOK_Click(object sender, RoutedEventArgs e)    => ClosePage();

        /// <summary>
        /// Asks the hosting desktop window to close the current page; when the page sits in a plain
        /// ContentControl instead, clears its content. In any other host nothing happens.
        /// </summary>
        private void ClosePage()
        {
            if (Window.GetWindow(this) is Work_Hub.desktop mw)
            { mw.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Parses a '#RRGGBB' string through ColorConverter, which throws for text it cannot parse.
        /// </summary>
        private static SolidColorBrush Brush(string hex) =>
            new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString(hex));
        /// <summary>
        /// Same parsing, returning the Color itself for gradient stops.
        /// </summary>
        private static WpfColor Color(string hex) =>
            (WpfColor)ColorConverter.ConvertFromString(hex);
    }
}

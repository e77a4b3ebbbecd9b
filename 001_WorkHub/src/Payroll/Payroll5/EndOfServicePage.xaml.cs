/*
 * Computes end-of-service settlements and shows them in a grid. LoadData runs one employee query
 * and preloads per-employee lookups into an EosCache. For each employee it then works out service
 * days, gratuity through EOSCalculator, accrued leave, partial-month wages, overtime, notice pay,
 * advances, deductions and a net figure, and stores them in an EndOfServiceRow inside _allRows.
 * The selected row drives the summary panel, the Save and Approve inserts into eos_calculations,
 * and printing through FinalSettlementReport or the static SettlementForms fields. Date edits
 * inside grid cells go through RecalculateEosRow, which repeats the per-row math for that one row.
 * _empFilter and the _settingLastDay guard link the employee picker, the last-working-day box and
 * reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Reports;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll5
{
    public partial class EndOfServicePage : UserControl, IThemeable
    {
        // ✅ ثابت للاستخدام في الطباعة
        private static readonly string[] _NUnits = new[] { "", "ONE", "TWO", "THREE", "FOUR", "FIVE", "SIX", "SEVEN", "EIGHT", "NINE", "TEN", "ELEVEN", "TWELVE", "THIRTEEN", "FOURTEEN", "FIFTEEN", "SIXTEEN", "SEVENTEEN", "EIGHTEEN", "NINETEEN" };
        /// <summary>
        /// _NUnits above covers 0 to 19 and this table covers the tens digit. _NTW reads this table
        /// only for values from 20 to 99, so entries 0 and 1 are never used; index 2 is TWENTY.
        /// </summary>
        private static readonly string[] _NTens = new[] { "", "", "TWENTY", "THIRTY", "FORTY", "FIFTY", "SIXTY", "SEVENTY", "EIGHTY", "NINETY" };

        /// <summary>
        /// _language 0 selects Arabic text and right-to-left layout everywhere in this page; any
        /// other value selects English. _isDarkMode holds the last value passed to ApplyTheme and
        /// is reused for popups and preview windows.
        /// </summary>
        private int _language; private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws. SaveSelected
        /// then skips change tracking, and ChkNoLeaveDues_Click passes the null on to
        /// GridColumnLayout.SetCompany.
        /// </summary>
        private SyncService _syncService;
        private bool _loaded; // ✅ must exist BEFORE any LoadData can fire
        /// <summary>
        /// Holds every computed row of the last LoadData. The grid is given a copy of this list,
        /// but both lists refer to the same row objects, so RecalculateEosRow's in-place edits show
        /// in the grid after Items.Refresh. Stats, export and print all read from here.
        /// </summary>
        private readonly List<EndOfServiceRow> _allRows = new();
        /// <summary>
        /// emp_code of the employee chosen in the search popup, or empty for all employees. An
        /// empty value lets the mode filter apply and makes the picked last day fill only missing
        /// end dates; a non-empty value restricts the query to that one code.
        /// </summary>
        private string _empFilter = "";
        private bool _settingLastDay; // true while SetLastDayBox programmatically sets the date picker so its handler skips

        public EndOfServicePage()
        {
            // _loaded becomes true immediately, so any SelectionChanged raised by the steps below
            // can already reach LoadData.
            InitializeComponent();
            _language = App.Language; _loaded = true; _isDarkMode = App.IsDarkMode;
            // When access is denied the constructor stops here, so language, theme, employee list
            // and data are never set up for this instance.
            if (!PermissionGate.RequireAccess(this, "payroll", "EndOfServiceForm", true)) return;
            // Button permissions are applied in the Loaded event, so they run each time the
            // control enters the visual tree rather than only at construction.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "payroll", "EndOfServiceForm");
            // Any failure while creating the sync service is swallowed, and the page works without
            // sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage runs before LoadEmployees so the employee filter caption and column
            // headers already carry the chosen language when the list fills.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadEmployees();
            // The checkbox mirrors the company-wide EOSCalculator setting; only admins see it, but
            // the setting itself applies to every user's calculation.
            chkNoLeaveDues.IsChecked = EOSCalculator.NoLeaveDuesUnderYear;
            chkNoLeaveDues.Visibility = PermissionGate.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            // Assigning the selection raises CmbMode_Changed when it differs from the current
            // item. Because _loaded is already true, that call runs LoadData; no other constructor
            // step loads the grid.
            cmbMode.SelectedItem = modeActual; // ✅ default: actual terminated employees only
        }

        /// <summary>
        /// Refills the employee search list: a first entry with an empty code that means all
        /// employees, then one entry per employee, with terminated ones marked by a suffix. Any
        /// exception is swallowed, so the list can be left partly filled.
        /// </summary>
        private void LoadEmployees()
        {
            try
            {
                searchEmployee.Language = _language; searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                searchEmployee.AddItem(_language == 0 ? "— كل الموظفين —" : "— All Employees —", "");
                // The SQL falls back to full_name_ar when the English name column is null, so
                // English mode still shows a name.
                string nc = _language == 0 ? "full_name_ar" : "full_name_en";
                // Same pool as the grid (LoadData): every active employee plus every terminated one.
                // Terminated ones are flagged in the list.
                var dtAll = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.Id, e.emp_code, ISNULL(e.{nc}, e.full_name_ar) AS ename,
                           CASE WHEN ISNULL(e.is_active, 1) = 1 AND e.termination_date IS NULL
                                     AND NOT EXISTS (SELECT 1 FROM terminations t WHERE t.emp_id = e.emp_code AND t.termination_date IS NOT NULL)
                                THEN 0 ELSE 1 END AS is_term
                    FROM employees e
                    WHERE ISNULL(e.is_active, 1) = 1 OR e.termination_date IS NOT NULL
                       OR EXISTS (SELECT 1 FROM terminations t WHERE t.emp_id = e.emp_code AND t.termination_date IS NOT NULL)
                    ORDER BY ISNULL(e.{nc}, e.full_name_ar)");
                // The suffix is appended to the display text only; the item code stays the bare
                // emp_code.
                string term = _language == 0 ? "  (منتهي الخدمة)" : "  (terminated)";
                foreach (DataRow dr in dtAll.Rows)
                {
                    string code = dr["emp_code"]?.ToString()?.Trim() ?? "";
                    // In the query, is_term is 1 when the employee is inactive, has a
                    // termination_date on file, or has any terminations row with a date.
                    bool isTerm = Convert.ToInt32(dr["is_term"]) == 1;
                    // The shown number comes from EmployeeNoCache and falls back to the raw code
                    // when the cache returns empty. The item value stays the raw emp_code because
                    // LoadData filters on e.emp_code.
                    string displayCode = Work_Hub.Helpers.EmployeeNoCache.Get(code); if (displayCode == "") displayCode = code;
                    searchEmployee.AddItem($"{displayCode} - {dr["ename"]}{(isTerm ? term : "")}", code);
                }
            }
            catch { }
        }

        /// <summary>
        /// Opens the popup and the search list together; searchEmployee_SearchClosed closes the
        /// popup again when the search is dismissed.
        /// </summary>
        private void EmployeeFilter_Click(object sender, MouseButtonEventArgs e)
        { popupEmployee.IsOpen = true; searchEmployee.Open(); }

        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // A null code, like the first "all" entry, becomes an empty filter, which LoadData
            // treats as all employees.
            _empFilter = e.Code ?? "";
            // ✅ عرض القيمة المختارة في الفلتر
            txtEmployeeFilter.Text = string.IsNullOrEmpty(_empFilter)
                ? (_language == 0 ? "— كل الموظفين —" : "— All Employees —")
                : e.Name;
            // The popup is closed before the reload so it does not stay open while the query runs.
            popupEmployee.IsOpen = false;
            // a different employee (or "all"): let LoadData seed the new one's own "last working day", instead of
            // carrying the previous employee's date into this one. An isolated deliberate edit afterwards still wins
            // (DpLastDay_Changed re-LoadData -> _empFilter set -> keeps it).
            SetLastDayBox(null);
            LoadData();
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        { popupEmployee.IsOpen = false; }

        /// <summary>
        /// IsLoaded also keeps out changes raised before the control is in the visual tree, so only
        /// user edits after loading recalculate the grid.
        /// </summary>
        private void DpLastDay_Changed(object s, SelectionChangedEventArgs e)
        { if (_loaded && IsLoaded && !_settingLastDay) LoadData(); } // skip programmatic refreshes from SetLastDayBox (the real edit re-loads)

        /// <summary>programmatically set the "last working day" box without its SelectionChanged handler feeding
        /// back into a recalculation. <paramref name="d"/> null clears it back to the "today" default.</summary>
        private void SetLastDayBox(DateTime? d)
        {
            // Guards against a call before the date picker exists.
            if (dpLastDay == null) return;
            _settingLastDay = true;
            // The finally block resets the flag even if setting the date throws, so later user
            // edits still reach DpLastDay_Changed. d?.Date drops any time part.
            try { dpLastDay.SelectedDate = d?.Date; } finally { _settingLastDay = false; }
        }

        /// <summary>
        /// Switching between all, projection and actual reloads the grid; before the constructor
        /// sets _loaded nothing happens.
        /// </summary>
        private void CmbMode_Changed(object s, SelectionChangedEventArgs e) { if (_loaded) LoadData(); }

        /// <summary>
        /// Rebuilds every row from scratch: one employee query, one cache load, then a per-employee
        /// calculation. After that it binds the grid, updates the summary, stats and status, and
        /// may seed the last-day box. Any exception stops the rebuild and only shows the message in
        /// the status bar, leaving the grid empty.
        /// </summary>
        private void LoadData()
        {
            try
            {
                string selectedEmp = "";
                // The grid source is detached first so a failing query leaves an empty grid rather
                // than stale rows.
                dgMain.ItemsSource = null; _allRows.Clear();
                // Single quotes are doubled because the code is placed inside an N'...' literal in
                // empWhere.
                selectedEmp = _empFilter.Replace("'", "''");
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string empWhere = !string.IsNullOrEmpty(selectedEmp) ? $"AND e.emp_code = N'{selectedEmp}'" : "";
                // Mode filter, evaluated against the RESOLVED end date (termination row ?? employee file).
                string mode = (cmbMode?.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "all";
                // The resolved end date: the latest terminations row first, then the employee
                // file. Projection keeps rows where both are null, and actual keeps rows where
                // either exists.
                string effExpr = "COALESCE(t.termination_date, e.termination_date)";
                string modeWhere = mode switch
                {
                    "projection" => "AND " + effExpr + " IS NULL", // active — settlement still in progress
                    "actual"     => "AND " + effExpr + " IS NOT NULL", // under termination — actual
                    _            => "" // all + legacy
                };
                if (!string.IsNullOrEmpty(selectedEmp)) modeWhere = ""; // a specific employee overrides the mode

                // the "last working day" picked in the date box (null = none picked).
                DateTime? pickedLastDay = dpLastDay?.SelectedDate?.Date;
                // singleEmp decides below whether a picked last day replaces the end date or only
                // fills missing ones.
                bool singleEmp = !string.IsNullOrEmpty(selectedEmp);
                // One row per employee. The terminations subquery keeps only each employee's row
                // with the latest termination_date (rn = 1). For basic salary, NULLIF(...,0) makes
                // a zero fall through: allowances of type 1 summing to 0 with employee_salaries at
                // 3000 gives 3000. The end date takes last_working_day, then the termination date,
                // then the employee file. eos_status is the status of the highest-Id non-deleted
                // calculation.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT  e.Id, e.emp_code,
                            ISNULL(e.{nameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                            e.hire_date AS join_date,
                            -- ✅ Basic Salary بترتيب أولوية:
                            --    1) بدل النوع #1 (الراتب الأساسي) من employee_allowances
                            --    2) employee_salaries.basic_salary (payroll module)
                            --    3) employees.basic_salary (legacy)
                            ISNULL(NULLIF((SELECT SUM(amount) FROM employee_allowances ea
                                           WHERE ea.emp_id = e.emp_code
                                             AND ea.allowance_type_id = 1
                                             AND ISNULL(ea.is_active, 1) = 1
                                             AND ISNULL(ea.is_deleted, 0) = 0), 0),
                                   ISNULL(NULLIF(es.basic_salary, 0), ISNULL(e.basic_salary, 0))) AS basic_salary,
                            -- ✅ دولة قانون العمل المطبّق على الموظف (يدوس على دولة الشركة)
                            ISNULL(NULLIF(LTRIM(RTRIM(e.law_country)), ''), '') AS emp_law_country,
                            -- ✅ فئة العمالة (مهم للسعودية)
                            ISNULL(NULLIF(LTRIM(RTRIM(e.worker_category)), ''), 'Default') AS emp_worker_category,
                            -- ✅ override يدوي لأيام المكافأة/الإجازة بالسنة (NULL = حسب القانون)
                            e.eos_days_year AS eos_days_year,
                            e.leave_days_year AS leave_days_year,
                            -- #252 — آخر يوم عمل من قيد الإنهاء/الاستقالة أولاً، وإلا تاريخ الإنهاء، وإلا ملف الموظف (نفس ManpowerLeavers)
                            COALESCE(t.last_working_day, t.termination_date, e.termination_date) AS termination_date,
                            COALESCE(NULLIF(t.termination_type, ''),
                                     CASE WHEN e.termination_date IS NOT NULL THEN ISNULL(e.emp_status, '') ELSE '' END) AS termination_type,
                            ISNULL(t.reason, '') AS termination_reason,
                            ISNULL(t.notice_given, 0) AS notice_given,
                            ISNULL(t.notice_period_days, 0) AS notice_period_days,
                            -- ✅ آخر حالة EOS calculation (Draft / Approved / Paid)
                            ISNULL((SELECT TOP 1 status FROM eos_calculations
                                    WHERE emp_code = e.emp_code AND ISNULL(is_deleted,0) = 0
                                    ORDER BY Id DESC), '') AS eos_status
                    FROM employees e
                    LEFT JOIN employee_salaries es
                        ON e.emp_code = es.emp_id
                       AND es.is_current = 1
                    LEFT JOIN (
                        SELECT emp_id, termination_date, last_working_day, termination_type, reason,
                               notice_given, notice_period_days,
                               ROW_NUMBER() OVER (PARTITION BY emp_id ORDER BY termination_date DESC) AS rn
                        FROM terminations
                    ) t ON e.emp_code = t.emp_id AND t.rn = 1
                    WHERE  (ISNULL(e.is_active, 1) = 1 OR t.termination_date IS NOT NULL OR e.termination_date IS NOT NULL)
                      {empWhere}
                      {modeWhere}
                    ORDER BY e.{nameCol}");

                // ✅ One preloaded cache instead of several extra SELECTs per employee inside this loop.
                var C = EosCache.Load();
                bool noLeaveDuesBlocked = EOSCalculator.NoLeaveDuesUnderYear; // read once, not per row

                // Cleared again here because a stale row could otherwise remain if anything had
                // been added between the first clear and this loop.
                _allRows.Clear();
                foreach (DataRow dr in dt.Rows)
                {
                    string code = dr["emp_code"]?.ToString()?.Trim() ?? "";
                    // DBNull dates become null; a null join date later yields zero service days
                    // and the "—" service text.
                    DateTime? jDate = dr["join_date"] == DBNull.Value ? null : Convert.ToDateTime(dr["join_date"]);
                    DateTime? eDate = dr["termination_date"] == DBNull.Value ? null : Convert.ToDateTime(dr["termination_date"]);
                    // Only marks that the end date came from a resignation request, which chooses
                    // the note text; it does not change any amount.
                    bool eDateFromResign = false;
                    // an approved resignation supplies the Last Working Day when nothing else is recorded.
                    if (!eDate.HasValue && C.ResignLastDay.TryGetValue(code, out var resAppLwd))
                    { eDate = resAppLwd; eDateFromResign = true; }
                    // the picked "last working day" replaces the selected employee's end date;
                    // with all employees it only fills in those that have no end date.
                    if (pickedLastDay.HasValue && (singleEmp || !eDate.HasValue))
                    { eDate = pickedLastDay.Value; eDateFromResign = false; }
                    // A missing basic salary is taken as 0, which makes every salary-based amount
                    // below zero.
                    decimal salary = dr["basic_salary"] == DBNull.Value ? 0m : Convert.ToDecimal(dr["basic_salary"]);
                    string termType = dr["termination_type"]?.ToString() ?? "";
                    // Lower-cased so the misconduct keyword checks below match regardless of case.
                    string termReason = (dr["termination_reason"]?.ToString() ?? "").ToLowerInvariant();

                    // ✅ نهاية الحساب = آخر يوم عمل، وإلا اليوم (تقديري للنشطين)
                    DateTime endBase = eDate ?? DateTime.Today;

                    // ✅ احتساب أيام الخدمة: من تاريخ الالتحاق حتى نهاية الحساب
                    double serviceDays = jDate.HasValue
                        ? (endBase - jDate.Value).TotalDays + 1
                        : 0;

                    // ✅ أيام الإجازات غير المدفوعة خلال فترة الخدمة
                    int unpaidDays = 0;
                    // Unpaid leave is looked up only with a join date and a code. UnpaidDays
                    // counts only ranges lying fully inside join..end.
                    if (jDate.HasValue && !string.IsNullOrEmpty(code))
                        unpaidDays = C.UnpaidDays(code, jDate.Value.Date, endBase.Date);
                    // Example: join 2020-01-01 and end 2020-12-31 give 365 + 1 = 366 days; 10
                    // unpaid days leave 356.
                    serviceDays -= unpaidDays;
                    // Clamped so unpaid days exceeding the period never produce negative service.
                    if (serviceDays < 0) serviceDays = 0;

                    // non-accruing days: emergency (unaccruedOvr) and over-vacation (unaccrued).
                    // Over-vacation days are taken out of the service days as well.
                    decimal unaccrued = 0m, unaccruedOvr = 0m;
                    // The out order matters: emergency days land in unaccruedOvr and over-vacation
                    // days in unaccrued. A failure leaves both at 0.
                    try { C.Unaccrued(code, endBase, out unaccruedOvr, out unaccrued); } catch { }
                    // Only over-vacation days shorten the gratuity service; emergency days are
                    // taken from the leave accrual alone, further below.
                    serviceDays -= (double)unaccrued;
                    if (serviceDays < 0) serviceDays = 0;
                    // Years always divide by 365 with no leap-year adjustment: 356 days give about
                    // 0.975 years.
                    double years = serviceDays / 365.0;
                    // The same keyword list as IsMisconductReason, used by RecalculateEosRow; both
                    // lists must stay identical or edited rows and loaded rows would be judged
                    // differently.
                    bool isMisconduct = termReason.Contains("article 61") || termReason.Contains("art.61") ||
                                        termReason.Contains("art 61") || termReason.Contains("gross misconduct") ||
                                        termReason.Contains("مادة 61") || termReason.Contains("فصل تأديبي") ||
                                        termReason.Contains("خطأ جسيم");

                    // ✅✅ حدد دولة + نوع العمالة للموظف
                    string empCountry = dr["emp_law_country"]?.ToString() ?? "";
                    // The employee's own law country, upper-cased, wins; otherwise the regional
                    // country code, and "QA" when that is null.
                    empCountry = string.IsNullOrWhiteSpace(empCountry)
                        ? (Work_Hub.Helpers.RegionalHelper.CountryCode ?? "QA")
                        : empCountry.ToUpperInvariant();
                    // The SQL already returns 'Default' for a blank category; the fallback here
                    // covers only a null cell.
                    string empWorkerCat = dr["emp_worker_category"]?.ToString() ?? "Default";

                    // ✅ override يدوي لأيام المكافأة/الإجازة بالسنة (NULL = حسب القانون)
                    // ⚠️ intentional: the column is optional — a query omitting it must still load.
                    double? empDaysPerYearOverride = dr.Table.Columns.Contains("eos_days_year") && dr["eos_days_year"] != DBNull.Value ? Convert.ToDouble(dr["eos_days_year"]) : (double?)null;
                    // No value gives 0 for the leave override, and that 0 is passed as is to
                    // GetLeaveTierSegments below.
                    double empLeaveDaysOverride = dr.Table.Columns.Contains("leave_days_year") && dr["leave_days_year"] != DBNull.Value ? Convert.ToDouble(dr["leave_days_year"]) : 0;

                    // Gratuity amount, eligibility, note and law reference all come from
                    // EOSCalculator; this page only prepares its inputs.
                    var eosResult = EOSCalculator.Calculate(new EOSCalculator.EOSInput
                    {
                        BasicSalary = salary,
                        ServiceYears = years,
                        Country = empCountry,
                        WorkerCategory = empWorkerCat,
                        TerminationType = termType,
                        IsGrossMisconduct = isMisconduct,
                        EosDaysPerYearOverride = empDaysPerYearOverride
                    });
                    // Rounded to 2 decimals here; net_settlement and the print use this rounded
                    // amount.
                    decimal eosAmount = Math.Round(eosResult.Amount, 2);
                    // Rate shown in the summary formula: 0 when not eligible. Otherwise
                    // EffectiveRate works it from the amount, salary and years, with the
                    // per-employee days override or the rule's tier-1 days.
                    double termRate = eosResult.Eligibility == "NotEligible" ? 0
                        : EOSCalculator.EffectiveRate(eosAmount, salary, years,
                              empDaysPerYearOverride ?? EOSCalculator.GetRule(empCountry, empWorkerCat).EosTier1Days);

                    // The stored text is localized. BtnApprove_Click and SaveSelected map it back
                    // by looking for "Not"/the Arabic "not" word or "Review"/its Arabic word, so
                    // changing these wordings changes what gets saved.
                    string eligibility;
                    if (eosResult.Eligibility == "NotEligible") eligibility = _language == 0 ? "غير مستحق" : "Not Eligible";
                    else if (termType == "Dismissal" && !isMisconduct) eligibility = _language == 0 ? "مراجعة" : "Review";
                    else eligibility = _language == 0 ? "مستحق" : "Eligible";

                    // Note precedence: the calculator's not-eligible note, then the dismissal
                    // review warning, then resignation source, then projected versus actual
                    // depending on whether an end date exists.
                    string note = eosResult.Eligibility == "NotEligible" ? eosResult.Note
                        : (termType == "Dismissal" && !isMisconduct) ? (_language == 0 ? "تحقق من السبب (احتمال فصل تأديبي)" : "Verify reason (possible misconduct)")
                        : (eDateFromResign
                            ? (_language == 0 ? "حسب طلب الاستقالة المعتمد" : "Per approved resignation request")
                            : (eDate is null ? (_language == 0 ? "تقديري (نشط)" : "Projected (active)") : (_language == 0 ? "حساب فعلي" : "Actual")));

                    // ✅ رصيد الإجازة السنوية للسنة الحالية × (الأساسي ÷ 30)
                    decimal leaveBalDays = C.Get(C.LeaveBal, code);

                    // ✅ عدم احتساب مستحق الإجازة لمن لم يكمل سنة خدمة (إعداد الشركة).
                    bool leaveDuesBlocked = noLeaveDuesBlocked && years < 1;

                    // Balance days times the daily basic: 10 days at 3000 basic give 10 × 100 =
                    // 1000. This amount is saved and exported but is not part of net_settlement.
                    decimal leaveEncash = leaveDuesBlocked ? 0m : leaveBalDays * (salary / 30m);

                    // Missing notice data means 0 days and not given, which yields no notice pay.
                    int noticeDays = dr["notice_period_days"] == DBNull.Value ? 0 : Convert.ToInt32(dr["notice_period_days"]);
                    bool noticeGiven = dr["notice_given"] != DBNull.Value && Convert.ToBoolean(dr["notice_given"]);
                    decimal noticePay = 0m;
                    // Notice pay applies only when notice was not given, the period is positive,
                    // and the type is Dismissal or Terminated: 30 days at 3000 basic give 3000.
                    if (!noticeGiven && noticeDays > 0 && (termType == "Dismissal" || termType == "Terminated"))
                        noticePay = noticeDays * (salary / 30m);

                    // Allowances other than type 1 come from the cache; gross is basic plus those
                    // allowances.
                    decimal allowTotal = C.Get(C.Allow, code);
                    decimal grossSalary = salary + allowTotal;
                    // Wages cover day 1 through the end date's day of month; a row with no end
                    // date gets 0 of 30 days and so no wages.
                    int salaryDays = eDate.HasValue ? eDate.Value.Day : 0;
                    int monthDays = eDate.HasValue ? DateTime.DaysInMonth(eDate.Value.Year, eDate.Value.Month) : 30;
                    // Example: gross 4000 and end date 2024-02-15 give 4000 × 15 ÷ 29 = 2068.97.
                    decimal salaryDues = monthDays > 0 ? Math.Round(grossSalary * salaryDays / monthDays, 2) : 0;

                    // annual leave accrues continuously from the last return from leave (or joining)
                    // up to the calculation end, tier by tier.
                    string lc = empCountry;
                    // Leave days per year are looked up with worker category "Default", while the
                    // segments below use empWorkerCat.
                    int leaveDaysPerYear = EOSCalculator.GetAnnualLeaveDays(lc, years, "Default");
                    // A failure in the lookup leaves no return date, so accrual starts from
                    // joining.
                    DateTime? lastReturned = null; try { lastReturned = C.LastLeaveReturned(code); } catch { }
                    // Accrual base: the day after the last normal leave ended, else the join date,
                    // else the end date itself.
                    DateTime realBase = lastReturned ?? jDate.GetValueOrDefault(endBase);
                    // start is the join date when known; it is passed alongside realBase so the
                    // calculator can place tier boundaries by total service.
                    DateTime start = jDate.GetValueOrDefault(realBase);
                    // end is exclusive, one day after the last working day. If the return date
                    // falls after the end it is raised to realBase, giving an empty window.
                    DateTime end = endBase.AddDays(1); if (end < realBase) end = realBase;
                    // The over-vacation days are passed into the segment builder, which is where
                    // they are taken out of the leave accrual.
                    var segs = EOSCalculator.GetLeaveTierSegments(lc, empWorkerCat, start, realBase, end, empLeaveDaysOverride, (double)unaccrued);
                    // Emergency days reduce the first segment only.
                    EOSCalculator.DeductDaysFromFirstSegment(segs, (double)unaccruedOvr);
                    // Clearing the segments zeroes accrued days, accrued amount and the printed
                    // holiday lines together.
                    if (leaveDuesBlocked) segs.Clear(); // no annual-leave dues under a year
                    // Each segment adds days × yearly rate ÷ 365: 182.5 days at 21 days per year
                    // give 10.5 days.
                    double accruedLeaveSum = segs.Sum(s => s.Days * s.Rate / 365.0);
                    decimal accruedLeaveDays = (decimal)Math.Round(accruedLeaveSum, 2);
                    // The inclusive window from return to end minus emergency days; it is stored
                    // as open_leave_days and printed as total days worked.
                    double eosDays = (endBase - realBase).TotalDays + 1 - (double)unaccruedOvr;
                    if (eosDays < 0) eosDays = 0;
                    // Example: 10.5 accrued days at 3000 basic give 3000 × 10.5 ÷ 30 = 1050.
                    decimal accruedLeaveAmount = Math.Round(salary * (decimal)accruedLeaveSum / 30m, 2);

                    // Overtime is taken for the calendar month of the end date only, using the
                    // same code|year|month key the cache builds.
                    decimal otNotHours = 0m, otNotAmount = 0m, otFriHours = 0m, otFriAmount = 0m;
                    // ✅ preloaded instead of 4 per-employee SELECTs
                    if (C.Ot.TryGetValue($"{code.Trim()}|{endBase.Year}|{endBase.Month}", out var ot))
                    { otNotHours = ot.nh; otNotAmount = ot.na; otFriHours = ot.fh; otFriAmount = ot.fa; }

                    // Sum of the employee's non-rejected EOS advances, subtracted from the net.
                    decimal eosAdvTaken = C.Get(C.EosAdv, code);

                    // ✅ Deductions: recurring employee deductions still running in the settlement month.
                    var dq = C.DedFor(code, endBase);
                    // Item1 is the total of deductions still running in the settlement month, and
                    // Item2 the text detail shown in the summary and print.
                    decimal totalDeduct = dq.Item1;
                    string dedDetail = dq.Item2;

                    // Net is wages plus overtime, accrued leave, gratuity and notice, minus
                    // advances and deductions. Leave encashment is left out. Example: 2000 + 0 +
                    // 1050 + 7000 + 0 − 500 − 200 = 9350.
                    decimal netSettlement = Math.Round(salaryDues + otNotAmount + otFriAmount + accruedLeaveAmount + eosAmount + noticePay - eosAdvTaken - totalDeduct, 2);

                    // Both the resolved end date and the cut-off are kept. end_date can be null
                    // for projections, while calc_end always holds the date used.
                    _allRows.Add(new EndOfServiceRow
                    {
                        Id = Convert.ToInt32(dr["Id"]),
                        emp_code = code,
                        emp_name = dr["emp_name"]?.ToString()?.Trim() ?? "",
                        status = dr["eos_status"]?.ToString() ?? "",
                        join_date = jDate,
                        end_date = eDate,
                        service_years = FormatServiceYears(jDate, endBase, unpaidDays, _language),
                        years_num = years,
                        service_days = serviceDays,
                        calc_end = endBase, // calculation cut-off date
                        eos_rate = termRate,
                        last_salary = salary,
                        eos_amount = Math.Round(eosAmount, 2),
                        eos_days_override = empDaysPerYearOverride,
                        leave_days_override = empLeaveDaysOverride,
                        ot_not_hours = otNotHours, ot_not_amount = otNotAmount,
                        ot_fri_hours = otFriHours, ot_fri_amount = otFriAmount,
                        eligibility = eligibility,
                        termination_type = termType,
                        termination_reason = dr["termination_reason"]?.ToString() ?? "",
                        unpaid_leave_days = unpaidDays,
                        note = WithNoLeaveDuesNote(note, leaveDuesBlocked), // explain the zero column
                        law_reference = eosResult.LawReference,
                        leave_balance_days = Math.Round(leaveBalDays, 2),
                        leave_encashment = Math.Round(leaveEncash, 2),
                        notice_pay = Math.Round(noticePay, 2),
                        deductions = Math.Round(totalDeduct, 2),
                        deductions_detail = dedDetail,
                        eos_advance_taken = Math.Round(eosAdvTaken, 2),
                        net_settlement = netSettlement,
                        gross_salary = grossSalary,
                        total_allowances = allowTotal,
                        salary_days = salaryDays,
                        month_days = monthDays,
                        salary_dues = salaryDues,

                        // ✅✅ بيانات الإجازة المستحقة
                        accrued_leave_days_total = accruedLeaveDays,
                        accrued_leave_amount = accruedLeaveAmount,
                        leave_days_per_year = leaveDaysPerYear,
                        last_leave_returned = lastReturned, // report shows real rejoin date
                        open_leave_days = eosDays, // days in the leave window (settlement form)
                        over_vacation_days = Math.Round(unaccrued, 2),
                        emergency_days = Math.Round(unaccruedOvr, 2), // emergency leave — separate line in the print
                        unaccrued_days = Math.Round(unaccrued, 2),
                        leave_segments = segs
                    });
                }

                // A copy is bound so the grid's list is separate from _allRows, while the row
                // objects stay shared.
                dgMain.ItemsSource = _allRows.ToList();

                // With one row, selecting it raises DgMain_SelectionChanged, which renders the
                // summary. Otherwise the summary follows whatever is selected, which after
                // rebinding is usually nothing, and that hides the panel.
                if (_allRows.Count == 1)
                    dgMain.SelectedIndex = 0;
                else
                    RenderSummary(dgMain.SelectedItem as EndOfServiceRow);

                // موظف واحد: ضع آخر يوم عمل المحسوب في صندوق التاريخ = نفس القيمة في الجدول.
                if (!string.IsNullOrEmpty(_empFilter) && _allRows.Count == 1 && _allRows[0].end_date.HasValue)
                    SetLastDayBox(_allRows[0].end_date);

                // Stats are recomputed from _allRows after every load.
                UpdateStats();
                // The status is green unless deductions failed to load, in which case the net
                // figures lack deductions and the message says so.
                UpdateStatus(C.DedFailed
                    ? (_language == 0 ? "⚠️ تعذر تحميل الخصومات — الصافي لا يشمل الخصومات" : "⚠️ Deductions could not be loaded — net excludes deductions")
                    : (_language == 0 ? $"تم حساب {_allRows.Count} موظف" : $"Calculated {_allRows.Count} employees"), !C.DedFailed);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // note for the zero column when NoLeaveDuesUnderYear blocks the dues. The checkbox can be toggled
        // back and forth, so the note is restored/removed idempotently on EVERY LoadData.
        private string WithNoLeaveDuesNote(string note, bool blocked)
        {
            // The tag follows the current language, and notes are split and joined on " | ".
            string tag = _language == 0 ? "لا مستحقات إجازة: الخدمة أقل من سنة" : "No leave dues: service under 1 year";
            note ??= "";
            // Unblocked notes without the tag come back unchanged, which keeps the common path
            // cheap.
            if (!blocked && !note.Contains(tag)) return note;
            // Removing the tag first and then re-adding it when blocked keeps at most one copy:
            // "Actual" becomes "Actual | No leave dues: service under 1 year", and unblocking
            // restores "Actual".
            var parts = note.Split(" | ", StringSplitOptions.RemoveEmptyEntries).Where(p => p != tag).ToList();
            if (blocked) parts.Add(tag);
            return string.Join(" | ", parts);
        }

        private void ChkNoLeaveDues_Click(object s, RoutedEventArgs e)
        {
            // The checkbox has already toggled when Click fires, so on is the requested new state.
            bool on = chkNoLeaveDues.IsChecked == true;
            // The company setting gets "1" when on and null when off. On failure the checkbox is
            // flipped back so it still shows the stored state.
            if (!GridColumnLayout.SetCompany("eos_no_leave_dues_under_year", on ? "1" : null, _syncService, out string err))
            {
                chkNoLeaveDues.IsChecked = !on; // revert the click on failure
                UpdateStatus(err, false); return;
            }
            // Reloads so every row picks up the setting through
            // EOSCalculator.NoLeaveDuesUnderYear.
            LoadData();
        }

        /// <summary>A reason that marks dismissal for gross misconduct (Article 61) — the same words LoadData checks.</summary>
        private static bool IsMisconductReason(string reason)
        {
            // A null reason is treated as empty and so is never misconduct.
            var x = (reason ?? "").ToLowerInvariant();
            return x.Contains("article 61") || x.Contains("art.61") || x.Contains("art 61") || x.Contains("gross misconduct")
                || x.Contains("مادة 61") || x.Contains("فصل تأديبي") || x.Contains("خطأ جسيم");
        }

        /// <summary>Human-readable service length (years / months / days), less the unpaid days.</summary>
        private static string FormatServiceYears(DateTime? join, DateTime end, int unpaidDays, int language)
        {
            // Without a join date the service text is a dash.
            if (join == null) return "—";

            // Unpaid days move the end point earlier rather than the start, and the result is the
            // calendar gap from joining to that point.
            DateTime startEff = end.AddDays(-unpaidDays);
            // Clamped so unpaid days longer than the service give a zero span instead of a
            // negative one.
            if (startEff < join.Value) startEff = join.Value;

            // Example: join 2020-03-20, end 2024-02-10 gives y 4, m −1, d −10. d borrows January's
            // 31 days (d 21, m −2), then m borrows a year (y 3, m 10), so the text reads 3y 10m
            // 21d.
            int y = startEff.Year - join.Value.Year;
            int m = startEff.Month - join.Value.Month;
            int d = startEff.Day - join.Value.Day;
            if (d < 0) { m--; var prev = startEff.AddMonths(-1); d += DateTime.DaysInMonth(prev.Year, prev.Month); }
            if (m < 0) { y--; m += 12; }
            // An end before the join date shows all zeros.
            if (y < 0) { y = 0; m = 0; d = 0; }

            // English uses the compact y/m/d form; Arabic spells out the units.
            if (language != 0) return $"{y}y {m}m {d}d";
            return $"{y} سنة، {m} شهر، {d} يوم";
        }

        /// <summary>
        /// Every selection change, including a reset to none, rebuilds or hides the summary panel.
        /// </summary>
        private void DgMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
            => RenderSummary(dgMain.SelectedItem as EndOfServiceRow);

        /// <summary>ورقة الملخص تحت الجدول: سطر لكل بند من بنود التسوية ثم معادلات الحساب.</summary>
        private void RenderSummary(EndOfServiceRow r)
        {
            // Rows, columns and cells are rebuilt on each call, so nothing accumulates across
            // selections.
            gridSummary.Children.Clear(); gridSummary.RowDefinitions.Clear(); gridSummary.ColumnDefinitions.Clear();
            // No selected row hides the panel after clearing it.
            if (r == null) { pnlSummary.Visibility = Visibility.Collapsed; return; }
            pnlSummary.Visibility = Visibility.Visible;
            bool ar = _language == 0;
            lblSummaryTitle.Text = (ar ? "ملخص الحساب — " : "Calculation summary — ") + r.emp_name;

            // Five star-sized columns: item, from, to, days and amount, with the item and days
            // columns wider.
            foreach (double w in new double[] { 2.2, 1, 1, 2.4, 1.1 })
                gridSummary.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(w, GridUnitType.Star) });

            int row = 0;
            // Cell writes into the current value of row. Foreground is set as a resource
            // reference, so a later ApplyTheme that replaces the brushes recolours existing cells.
            void Cell(int col, string text, bool bold = false, bool right = false, string? brushKey = null)
            {
                var tb = new TextBlock { Text = text, FontSize = 12, Margin = new Thickness(0, 3, 10, 3), TextWrapping = TextWrapping.Wrap, FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal, TextAlignment = right ? TextAlignment.Right : TextAlignment.Left };
                tb.SetResourceReference(TextBlock.ForegroundProperty, brushKey ?? "ValueForegroundBrush");
                Grid.SetRow(tb, row); Grid.SetColumn(tb, col); gridSummary.Children.Add(tb);
            }
            // Sub adds one auto-height row, fills all five columns, and advances row. A null
            // amount shows a dash, and dates use dd/MM/yyyy.
            void Sub(string item, DateTime? from, DateTime? to, string days, decimal? amount, bool bold = false)
            {
                gridSummary.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Cell(0, item, bold); Cell(1, from?.ToString("dd/MM/yyyy") ?? ""); Cell(2, to?.ToString("dd/MM/yyyy") ?? ""); Cell(3, days);
                Cell(4, amount.HasValue ? amount.Value.ToString("N2") : "—", bold, true);
                row++;
            }
            // 1) header — same titles as the statement table
            row = 0; gridSummary.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Cell(0, ar ? "البند" : "Item", true, brushKey: "LabelForegroundBrush"); Cell(1, ar ? "من" : "From", true, brushKey: "LabelForegroundBrush"); Cell(2, ar ? "إلى" : "To", true, brushKey: "LabelForegroundBrush");
            Cell(3, ar ? "الأيام" : "Days", true, brushKey: "LabelForegroundBrush"); Cell(4, ar ? "المبلغ" : "Amount", true, true, "LabelForegroundBrush");
            row++;

            // 2) one row per settlement item
            DateTime? calcEnd = r.end_date ?? r.calc_end;
            // Builds text such as "Service 356 days (after 5 unpaid and 2.5 over-vacation)". The
            // bracket is opened by whichever deduction appears first and closed once at the end.
            string svcText = ar ? $"خدمة {r.service_days:N0} يوم" : $"Service {r.service_days:N0} days";
            if (r.unpaid_leave_days > 0)
                svcText += ar ? $" (بعد خصم {r.unpaid_leave_days} بدون أجر" : $" (after {r.unpaid_leave_days} unpaid";
            if (r.unaccrued_days > 0)
                svcText += (r.unpaid_leave_days > 0 ? (ar ? " و" : " and ") : (ar ? " (بعد خصم " : " (after ")) + (ar ? $"{r.unaccrued_days:0.##} زائدة" : $"{r.unaccrued_days:0.##} over-vacation");
            if (r.unpaid_leave_days > 0 || r.unaccrued_days > 0) svcText += ")";

            // Entitled days implied by the rate: 1825 service days at rate 21 give 1825 × 21 ÷ 365
            // = 105 days.
            double rateDays = r.service_days * r.eos_rate / 365.0;
            // A zero rate means not eligible, so the eligibility text replaces the entitled-days
            // part.
            Sub(ar ? "مكافأة نهاية الخدمة (Gratuity)" : "Gratuity (EOS)", r.join_date, calcEnd,
                r.eos_rate > 0 ? svcText + (ar ? $" · مستحق {rateDays:N2} يوم" : $" · Eligible {rateDays:N2} days")
                               : svcText + " · " + r.eligibility, r.eos_amount);

            // The leave line runs from the last return (or joining) to the end, and mentions
            // emergency days when they were deducted.
            Sub(ar ? "مستحقات الإجازة (Leave Salary)" : "Leave Salary", r.last_leave_returned ?? r.join_date, calcEnd,
                (ar ? $"مستحق {r.accrued_leave_days_total:N2} يوم" : $"Eligible {r.accrued_leave_days_total:N2} days")
                + (r.emergency_days > 0 ? (ar ? $" (بعد خصم {r.emergency_days:0.##} طارئة)" : $" (after {r.emergency_days:0.##} emergency)") : ""),
                r.accrued_leave_amount);

            // The wages row starts at calcEnd minus salary_days plus one, which is the first of
            // that month, and appears only when there are wage days.
            if (r.salary_days > 0 && calcEnd.HasValue)
                Sub(ar ? "أجر أيام العمل (Wages)" : "Wages (working days)", calcEnd.Value.AddDays(1 - r.salary_days), calcEnd,
                    $"{r.salary_days} / {r.month_days}", r.salary_dues);
            // Overtime is shown as one combined line only when the two amounts do not sum to zero.
            if (r.ot_not_amount + r.ot_fri_amount != 0)
                Sub(ar ? "العمل الإضافي" : "Overtime", null, null,
                    ar ? $"عادى {r.ot_not_hours:0.##} س · جمعة/عطلة {r.ot_fri_hours:0.##} س" : $"Normal {r.ot_not_hours:0.##} h · Fri/Holiday {r.ot_fri_hours:0.##} h",
                    r.ot_not_amount + r.ot_fri_amount);
            if (r.notice_pay != 0) Sub(ar ? "بدل الإنذار" : "Notice pay", null, null, "", r.notice_pay);
            // Advances and deductions are shown as negative amounts so the column reads as the net
            // breakdown.
            if (r.eos_advance_taken != 0) Sub(ar ? "سلف نهاية الخدمة" : "EOS advances", null, null, "", -r.eos_advance_taken);
            if (r.deductions != 0) Sub((ar ? "الخصومات" : "Deductions") + (r.deductions_detail.Length > 0 ? " — " + r.deductions_detail : ""), null, null, "", -r.deductions);
            // Net is printed in bold and comes from the row, not re-summed from the lines above.
            Sub(ar ? "الصافي" : "Net", null, null, "", r.net_settlement, true);

            // the math of the gratuity/leave amounts, below the table
            decimal dailyRate = Math.Round(r.last_salary / 30m, 3);
            // The formula text repeats daily rate × years × rate. For a not-eligible row it shows
            // zero with the note in brackets.
            string gratAmount = r.eos_rate > 0
                ? (ar ? $"المكافأة = {dailyRate:N3} × ({r.service_days:N0} ÷ 365) × {r.eos_rate:0.##} = {r.eos_amount:N2}" : $"Gratuity = {dailyRate:N3} × ({r.service_days:N0} ÷ 365) × {r.eos_rate:0.##} = {r.eos_amount:N2}")
                : (ar ? "المكافأة = 0 (غير مستحق" + (r.note.Length > 0 ? ": " + r.note : "") + ")" : "Gratuity = 0 (not eligible" + (r.note.Length > 0 ? ": " + r.note : "") + ")");
            // The leave formula uses the same three-decimal daily rate, though the amount itself
            // was computed from salary ÷ 30 without that rounding.
            string lvAmount = ar ? $"الإجازة = {dailyRate:N3} × {r.accrued_leave_days_total:N2} = {r.accrued_leave_amount:N2}" : $"Leave = {dailyRate:N3} × {r.accrued_leave_days_total:N2} = {r.accrued_leave_amount:N2}";
            // The wages part is added only when there are wage days, so projected rows without an
            // end date omit it.
            string wagAmount = r.salary_days > 0 ? (ar ? $"  ·  الأجر = {r.gross_salary:N2} × {r.salary_days} ÷ {r.month_days} = {r.salary_dues:N2}" : $"  ·  Wages = {r.gross_salary:N2} × {r.salary_days} ÷ {r.month_days} = {r.salary_dues:N2}") : "";
            txtSummaryFormula.Text = (ar ? $"اليومية = {r.last_salary:N2} ÷ 30 = {dailyRate:N3}  ·  " : $"Daily rate = {r.last_salary:N2} ÷ 30 = {dailyRate:N3}  ·  ")
                + gratAmount + "  ·  " + lvAmount + wagAmount;
        }

        /// <summary>
        /// Reads only _allRows, so rows edited in the grid count with their new values, but a
        /// failed load shows zeros.
        /// </summary>
        private void UpdateStats()
        {
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _allRows.Count.ToString();
            txtStat1.Text = _allRows.Sum(r => r.net_settlement).ToString("N0");
            // Counts employees whose service exceeds five years, using the unrounded years value.
            txtStat2.Text = _allRows.Count(r => r.years_num > 5).ToString();
            // The average is guarded because Average throws on an empty sequence.
            txtStat3.Text = _allRows.Any() ? _allRows.Average(r => r.net_settlement).ToString("N0") : "0";
            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} موظف" : $"{_allRows.Count} employees";
        }

        private void BtnCalculate_Click(object s, RoutedEventArgs e) => LoadData();
        /// <summary>
        /// Save stores the selected row as a Draft with no approver or approval date.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e) => SaveSelected("Draft");
        private void BtnApprove_Click(object s, RoutedEventArgs e)
        {
            var selected = dgMain.SelectedItem as EndOfServiceRow;
            if (selected == null) { UpdateStatus(_language == 0 ? "اختر موظف من القائمة" : "Select an employee", false); return; }

            // Not-eligible rows need an explicit Yes before approval; the check relies on the
            // localized eligibility text.
            if (selected.eligibility.Contains("غير") || selected.eligibility.Contains("Not"))
            {
                var confirm = MessageBox.Show(
                    _language == 0
                        ? $"⚠️ {selected.emp_name} غير مستحق للمكافأة.\n\nالسبب: {selected.note}\n\nتأكيد الاعتماد بـ صفر؟"
                        : $"⚠️ {selected.emp_name} is not eligible.\n\nReason: {selected.note}\n\nApprove with zero anyway?",
                    _language == 0 ? "تأكيد" : "Confirm",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (confirm != MessageBoxResult.Yes) return;
            }

            SaveSelected("Approved");
        }

        private void SaveSelected(string status)
        {
            try
            {
                // Only the selected grid row is saved, using the values already computed and
                // shown, without recalculating.
                var selected = dgMain.SelectedItem as EndOfServiceRow;
                if (selected == null)
                { UpdateStatus(_language == 0 ? "اختر موظف من القائمة" : "Select an employee", false); return; }

                if (string.IsNullOrEmpty(selected.emp_code))
                { UpdateStatus(_language == 0 ? "كود الموظف فارغ" : "Empty emp code", false); return; }

                // Each text value is quote-doubled because it is placed inside an N'...' literal
                // in the INSERT.
                var code = selected.emp_code.Replace("'", "''");
                var reason = (selected.termination_reason ?? "").Replace("'", "''");
                var note = (selected.note ?? "").Replace("'", "''");
                var lawRef = (selected.law_reference ?? "").Replace("'", "''");
                // Maps the localized eligibility text back to the stored codes NotEligible, Review
                // or Eligible.
                string elig = selected.eligibility.Contains("Not") || selected.eligibility.Contains("غير") ? "NotEligible"
                            : (selected.eligibility.Contains("Review") || selected.eligibility.Contains("مراجعة")) ? "Review" : "Eligible";

                // The saved law_country is the regional setting, not the employee's own
                // law_country that LoadData used for the calculation.
                var country = (Work_Hub.Helpers.RegionalHelper.CountryCode ?? "QA").Replace("'", "''");
                // Only approvals carry a timestamp; drafts store NULL.
                string approvalDate = status == "Approved" ? $"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" : "NULL";
                string jd = selected.join_date.HasValue ? $"'{selected.join_date.Value:yyyy-MM-dd}'" : "NULL";
                string ed = selected.end_date.HasValue ? $"'{selected.end_date.Value:yyyy-MM-dd}'" : "NULL";
                // Invariant culture keeps a period as the decimal separator in the SQL text
                // whatever the user's locale.
                var inv = System.Globalization.CultureInfo.InvariantCulture;

                // ✅ sequential code for eos_calculations + sync hook.
                // (كان MAX(Id)+1 من غير lock — اتنين تسوية متزامنين كانوا هياخدوا نفس الكود.)
                var calcCode = DatabaseHelper.GenerateSequentialCode("eos_calculations", "calc_code", "EOS-", 5,
                    $@"
                    INSERT INTO eos_calculations
                    (calc_code, emp_code, calc_date, join_date, end_date, service_years, unpaid_leave_days,
                     basic_salary, eos_amount, leave_balance_days, leave_encashment, notice_pay, deductions, net_settlement,
                     termination_type, termination_reason, eligibility, law_country, law_reference, note, status,
                     approved_by, approval_date,
                     gross_salary, total_allowances, salary_days, month_days, salary_dues,
                     accrued_leave_days_total, accrued_leave_amount, leave_days_per_year,
                     company_id, created_by, created_date, Iding, pc_nm)
                    VALUES
                    (@code, N'{code}', GETDATE(), {jd}, {ed},
                     {selected.years_num.ToString(inv)},
                     {selected.unpaid_leave_days},
                     {selected.last_salary.ToString(inv)},
                     {selected.eos_amount.ToString(inv)},
                     {selected.leave_balance_days.ToString(inv)},
                     {selected.leave_encashment.ToString(inv)},
                     {selected.notice_pay.ToString(inv)},
                     {selected.deductions.ToString(inv)},
                     {selected.net_settlement.ToString(inv)},
                     N'{(selected.termination_type ?? "").Replace("'", "''")}',
                     N'{reason}',
                     N'{elig}',
                     N'{country}',
                     N'{lawRef}',
                     N'{note}',
                     N'{status}',
                     {(status == "Approved" ? App.UserCode : 0)},
                     {approvalDate},
                     {selected.gross_salary.ToString(inv)},
                     {selected.total_allowances.ToString(inv)},
                     {selected.salary_days},
                     {selected.month_days},
                     {selected.salary_dues.ToString(inv)},
                     {selected.accrued_leave_days_total.ToString(inv)},
                     {selected.accrued_leave_amount.ToString(inv)},
                     {selected.leave_days_per_year},
                     {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')", 0, null);

                // The new Id is looked up by calc_code, taking the highest Id, so the sync record
                // points at the row just inserted.
                if (_syncService != null)
                {
                    int savedId = DatabaseHelper.ExecuteScalar<int>($"SELECT TOP 1 Id FROM eos_calculations WHERE calc_code = N'{$"{calcCode}".Replace("'", "''")}' ORDER BY Id DESC");
                    // The tracked payload mirrors the inserted columns, with dates as text and
                    // empty paid_date and payment_ref.
                    _syncService.TrackInsert("eos_calculations", savedId, new
                    {
                        calc_code = calcCode,
                        emp_code = selected.emp_code,
                        calc_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        join_date = selected.join_date?.ToString("yyyy-MM-dd") ?? "",
                        end_date = selected.end_date?.ToString("yyyy-MM-dd") ?? "",
                        service_years = selected.years_num,
                        unpaid_leave_days = selected.unpaid_leave_days,
                        basic_salary = selected.last_salary,
                        eos_amount = selected.eos_amount,
                        leave_balance_days = selected.leave_balance_days,
                        leave_encashment = selected.leave_encashment,
                        notice_pay = selected.notice_pay,
                        deductions = selected.deductions,
                        net_settlement = selected.net_settlement,
                        termination_type = selected.termination_type ?? "",
                        termination_reason = selected.termination_reason ?? "",
                        eligibility = elig,
                        law_country = RegionalHelper.CountryCode ?? "QA",
                        law_reference = selected.law_reference ?? "",
                        note = selected.note ?? "",
                        status = status,
                        approved_by = status == "Approved" ? App.UserCode : 0,
                        approval_date = status == "Approved" ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : "",
                        paid_date = "",
                        payment_ref = "",
                        gross_salary = selected.gross_salary,
                        total_allowances = selected.total_allowances,
                        salary_days = selected.salary_days,
                        month_days = selected.month_days,
                        salary_dues = selected.salary_dues,
                        accrued_leave_days_total = selected.accrued_leave_days_total,
                        accrued_leave_amount = selected.accrued_leave_amount,
                        leave_days_per_year = selected.leave_days_per_year
                    });
                }

                // Saves and approvals report the generated code, so the user can find the record
                // in the history page.
                UpdateStatus(_language == 0
                    ? (status == "Approved" ? $"✅ تم اعتماد {selected.emp_name} — كود {calcCode}" : $"💾 تم الحفظ — كود {calcCode}")
                    : (status == "Approved" ? $"✅ Approved {selected.emp_name} — {calcCode}" : $"💾 Saved — {calcCode}"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing needs at least one computed row.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // Use the selected row if any, otherwise take the first
                var selected = dgMain.SelectedItem as EndOfServiceRow;
                // Without a selection the first grid row is printed.
                var row = selected ?? _allRows[0];

                // ✅ جيب بيانات الموظف إضافية من DB (يشمل البدلات، في اللغتين)
                string dept = "", desig = "", sponsor = "", wps = "", iban = "";
                // Allowances are queried again here, excluding type 1, and are independent of the
                // row's total_allowances; the same sum is used for the printed gross.
                decimal totalAllowances = 0m;
                try
                {
                    // The code is quote-doubled for the N'...' literal below.
                    string printCode = (row.emp_code ?? "").Replace("'", "''");
                    // ✅ عرض اللغتين: عمود القسم/الوظيفة/الكفيل حسب الاختيار
                    string lp = _language == 0 ? "aname" : "ename";
                    // Department, title and sponsor names come from aname or ename depending on
                    // the language. Flags stored as bit or text are both handled by the
                    // LOWER(CONVERT(...)) checks.
                    var dtEmp = DatabaseHelper.ExecuteQuery(
                        $@"
                        SELECT  ISNULL((SELECT TOP 1 {lp} FROM departments    WHERE code = e.dept_id), '')      AS dept,
                                ISNULL((SELECT TOP 1 {lp} FROM job_titles     WHERE code = e.job_title_id), '') AS desig,
                                ISNULL((SELECT TOP 1 {lp} FROM sponsors       WHERE code = e.sponsor_id), '')   AS sponsor,
                                ISNULL(e.eid_wps,'') AS wps, ISNULL(e.iban,'') AS iban,
                                -- ✅ مجموع البدلات ما عدا #1 (الأساسي) عشان مايتعدش مرتين مع last_salary
                                ISNULL((SELECT SUM(amount) FROM employee_allowances WHERE emp_id = e.emp_code
                                          AND allowance_type_id <> 1
                                          AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')), 0) AS allow
                        FROM employees e WHERE e.emp_code = N'{printCode}'");
                    // When the employee row is missing the header fields stay empty and allowances
                    // stay 0.
                    if (dtEmp.Rows.Count > 0)
                    {
                        dept        = dtEmp.Rows[0]["dept"]?.ToString() ?? "";
                        desig       = dtEmp.Rows[0]["desig"]?.ToString() ?? "";
                        sponsor     = dtEmp.Rows[0]["sponsor"]?.ToString() ?? "";
                        wps         = dtEmp.Rows[0]["wps"]?.ToString() ?? "";
                        iban        = dtEmp.Rows[0]["iban"]?.ToString() ?? "";
                        totalAllowances = dtEmp.Rows[0]["allow"] != DBNull.Value
                            ? Convert.ToDecimal(dtEmp.Rows[0]["allow"]) : 0m;
                    }
                } catch { }

                // ✅✅ الراتب الإجمالي = بيسك + البدلات (لحساب اليومية والأجر الجزئي)
                decimal grossSal = row.last_salary + totalAllowances;

                // ✅✅ تقرير التسوية النهائية مُفعّل — يطبع بدل النموذج القديم
                if (FinalSettlementReport.Enabled)
                {
                    // When the newer report is enabled it handles the whole print and none of the
                    // SettlementForms fields below are set.
                    PrintFinalSettlementReport(row, grossSal);
                    return;
                }

                // ✅✅ حساب الأجر (Wages) — أيام الشهر الأخير
                int salDays = row.end_date.HasValue ? row.end_date.Value.Day : 0;
                // Wages are recomputed with the gross from this print query, so they can differ
                // from the row's salary_dues if allowances changed since loading.
                int monthDays = row.end_date.HasValue ? DateTime.DaysInMonth(row.end_date.Value.Year, row.end_date.Value.Month) : 30;
                decimal salDues = monthDays > 0 ? Math.Round(grossSal * salDays / monthDays, 2) : 0m;
                // Total dues before deductions; advances and deductions are subtracted later for
                // the final amount.
                decimal finalNetDisplay = salDues + row.ot_not_amount + row.ot_fri_amount + row.accrued_leave_amount + row.eos_amount + row.notice_pay;

                // Get shared header info (الإنجليزي للكشف)
                var hdr = SettlementForms.UseHeaderFor(row.emp_code ?? "");
                // A header warning is shown in the status bar but does not stop printing.
                if (hdr.Warning.Length > 0) UpdateStatus(hdr.Warning, false);

                // Shared header
                SettlementForms.settle_date    = DateTime.Today.ToString("dd-MMM-yy");
                // The three check marks flag this form as a final settlement, not a leave or
                // salary settlement.
                SettlementForms.chk_leave      = "_";
                SettlementForms.chk_salary     = "_";
                SettlementForms.chk_final      = "✓";
                SettlementForms.emp_no         = row.emp_code ?? "";
                SettlementForms.emp_name       = row.emp_name ?? "";
                SettlementForms.dept           = dept;
                SettlementForms.designation    = desig;
                SettlementForms.sponsor        = sponsor;
                SettlementForms.wps            = wps;
                SettlementForms.join_date      = row.join_date?.ToString("dd/MMM/yyyy") ?? "";
                SettlementForms.iban           = iban;
                SettlementForms.last_returned  = (row.last_leave_returned ?? row.join_date)?.ToString("dd/MMM/yyyy") ?? "";
                SettlementForms.last_working   = row.end_date?.ToString("dd/MMM/yyyy") ?? "";
                // The days-worked figure is the leave window (open_leave_days), rounded to a whole
                // number.
                SettlementForms.total_days_worked = ((int)Math.Round(row.open_leave_days)).ToString("N0") + " Days";
                SettlementForms.accrued_days      = row.accrued_leave_days_total.ToString("N2");
                SettlementForms.basic_salary      = row.last_salary.ToString("N2");
                SettlementForms.total_allowances  = totalAllowances.ToString("N2");
                SettlementForms.gross_salary      = grossSal.ToString("N2");
                SettlementForms.leave_per_year    = row.leave_days_per_year.ToString();
                SettlementForms.unaccrued         = row.unaccrued_days.ToString("N2");
                // emergency-leave days that do not accrue
                SettlementForms.unaccrued_em      = row.emergency_days.ToString("N2");

                // ✅ حساب المكافأة المطبوعة وأيام الخدمة الفعلية
                double actualServiceDays = (row.join_date != null && row.end_date != null)
                    ? (row.end_date.Value - row.join_date.Value).TotalDays + 1 - row.unpaid_leave_days - (double)row.unaccrued_days
                    : 0;
                // Service days here are join to end inclusive minus unpaid and over-vacation days,
                // clamped at zero, which matches RecalculateEosRow.
                if (actualServiceDays < 0) actualServiceDays = 0;

                SettlementForms.total_worked_days = ((int)Math.Round(actualServiceDays)).ToString("N0") + " Days";
                // Entitled gratuity days are worked back from the amount: 7000 at 3000 basic gives
                // 7000 × 30 ÷ 3000 = 70 days. With zero salary it falls back to 21 days per year.
                double accruedEosDays = row.last_salary > 0 ? (double)(row.eos_amount * 30m / row.last_salary) : actualServiceDays / 365.0 * 21.0;
                SettlementForms.accrued_days_eos  = accruedEosDays.ToString("N2");
                // Days per year are derived again from those entitled days: 70 × 365 ÷ 1825 = 14.
                // With no service days it uses the override or 21.
                SettlementForms.eos_per_year      = ((int)Math.Round(actualServiceDays > 0 ? accruedEosDays * 365.0 / actualServiceDays : (row.eos_days_override ?? 21.0))).ToString();
                SettlementForms.total_worked_years = row.years_num.ToString("N2") + " Year";

                // A — Wages Section
                SettlementForms.a_month  = row.end_date?.ToString("MMM.yyyy") ?? "";
                SettlementForms.a_gross  = grossSal.ToString("N2");
                SettlementForms.a_days   = salDays.ToString();
                SettlementForms.a_amount = salDues.ToString("N2");
                SettlementForms.a_ot_not_hours  = row.ot_not_hours.ToString("N1");
                // Zero overtime amounts print as a dash while the hours still print.
                SettlementForms.a_ot_not_amount = row.ot_not_amount > 0 ? row.ot_not_amount.ToString("N2") : "-";
                SettlementForms.a_ot_fri_hours  = row.ot_fri_hours.ToString("N1");
                SettlementForms.a_ot_fri_amount = row.ot_fri_amount > 0 ? row.ot_fri_amount.ToString("N2") : "-";
                SettlementForms.a_adj_reason    = "";
                SettlementForms.a_adj_amount    = "0";

                // ✅✅ B — Holiday Dues (العطلة السنوية) — سطر أو سطرين حسب شرائح الإجازة
                var segs = row.leave_segments ?? new List<EOSCalculator.LeaveTierSegment>();
                // Holiday dues print on one or two lines from the leave segments. With a single
                // segment the line ends on the end date and carries the whole accrued amount.
                if (segs.Count >= 1)
                {
                    SettlementForms.b_from   = segs[0].From.ToString("dd/MMM/yyyy");
                    SettlementForms.b_to     = (segs.Count == 1 && row.end_date.HasValue ? row.end_date.Value : segs[0].To).ToString("dd/MMM/yyyy");
                    SettlementForms.b_basic  = row.last_salary.ToString("N2");
                    SettlementForms.b_days   = segs[0].AccruedDays.ToString("N2");
                    // With two or more segments each line's amount comes from SegAmt, basic ×
                    // segment days ÷ 30.
                    SettlementForms.b_amount = segs.Count == 1 ? row.accrued_leave_amount.ToString("N2") : SegAmt(segs[0], row);
                }
                else
                {
                    // Without segments, either blocked or empty, one line uses the row totals from
                    // the last return or joining.
                    SettlementForms.b_from   = (row.last_leave_returned ?? row.join_date)?.ToString("dd/MMM/yyyy") ?? "";
                    SettlementForms.b_to     = row.end_date?.ToString("dd/MMM/yyyy") ?? "";
                    SettlementForms.b_basic  = row.last_salary.ToString("N2");
                    SettlementForms.b_days   = row.accrued_leave_days_total.ToString("N2");
                    SettlementForms.b_amount = row.accrued_leave_amount.ToString("N2");
                }
                // Only the first two segments are printed; the second line ends on the end date
                // when one exists.
                if (segs.Count >= 2)
                {
                    SettlementForms.b2_from   = segs[1].From.ToString("dd/MMM/yyyy");
                    SettlementForms.b2_to     = row.end_date?.ToString("dd/MMM/yyyy") ?? segs[1].To.ToString("dd/MMM/yyyy");
                    SettlementForms.b2_basic  = row.last_salary.ToString("N2");
                    SettlementForms.b2_days   = segs[1].AccruedDays.ToString("N2");
                    SettlementForms.b2_amount = SegAmt(segs[1], row);
                }
                else { SettlementForms.b2_from = ""; SettlementForms.b2_to = ""; SettlementForms.b2_basic = ""; SettlementForms.b2_days = ""; SettlementForms.b2_amount = ""; }

                // C — Terminal Gratuity Section
                SettlementForms.c_from   = row.join_date?.ToString("dd/MMM/yyyy") ?? "";
                SettlementForms.c_to     = row.end_date?.ToString("dd/MMM/yyyy") ?? "";
                SettlementForms.c_amount = row.eos_amount.ToString("N2");

                // Grand total
                SettlementForms.total_dues = finalNetDisplay.ToString("N2");
                // The printed deductions combine recurring deductions and EOS advances.
                SettlementForms.deductions = (row.deductions + row.eos_advance_taken).ToString("N2");
                decimal printNet = finalNetDisplay - row.deductions - row.eos_advance_taken;
                // The final amount is shown without decimals, and NumberToWords rounds the same
                // value, so figures and words agree.
                SettlementForms.final_dues = printNet.ToString("N0");
                SettlementForms.currency    = RegionalHelper.CurrencyCode ?? "QAR";
                SettlementForms.in_words    = NumberToWords(printNet) + " Only";

                // Remarks/deductions — when too long, the detail moves to the remarks line
                {
                    var dparts = new List<string>();
                    if (row.eos_advance_taken > 0) dparts.Add((_language == 0 ? "سلف نهاية الخدمة " : "EOS advances ") + row.eos_advance_taken.ToString("N2"));
                    if (!string.IsNullOrWhiteSpace(row.deductions_detail)) dparts.Add(row.deductions_detail);
                    string ded = string.Join(" + ", dparts);
                    // Detail text longer than 55 characters moves to the remarks line with a
                    // label, leaving the deductions detail field empty.
                    bool tooLong = ded.Length > 55;
                    SettlementForms.deductions_detail = tooLong ? "" : ded;
                    SettlementForms.remarks = tooLong ? (_language == 0 ? "الاستقطاعات: " : "Deductions: ") + ded : "";
                }

                // Preview first (print from inside the window only).
                App.ReportName = txtPageTitle.Text;
                // The preview window reads the SettlementForms fields set above, so they must be
                // filled before it opens.
                var pw = new Tools.PrintPreviewWindow("SettlementForms", txtPageTitle.Text); pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ✅ مبلغ شريحة الإجازة = الأساسي × أيامها ÷ 30
        private static string SegAmt(EOSCalculator.LeaveTierSegment s, EndOfServiceRow row)
            => Math.Round(row.last_salary * s.AccruedDays / 30m, 2).ToString("N2");

        /// <summary>تقرير التسوية النهائية (Stimulsoft) من بيانات الشاشة نفسها.</summary>
        private void PrintFinalSettlementReport(EndOfServiceRow row, decimal gross)
        {
            // LeavePerYear falls back to 21 when the row has none, and ExitType uses the reason
            // when no termination type exists.
            var d = new FinalSettlementReport.Data
            {
                IsLeave = false, EmpName = row.emp_name ?? "",
                Currency = RegionalHelper.CurrencyCode ?? "QAR",
                JoinDate = row.join_date, LeavingDate = row.end_date,
                Basic = row.last_salary,
                ExitType = !string.IsNullOrWhiteSpace(row.termination_type) ? row.termination_type : (row.termination_reason ?? ""),
                LeavePerYear = row.leave_days_per_year > 0 ? row.leave_days_per_year : 21
            };
            // FillEmployee completes the employee header, and any warning it sets is shown without
            // stopping the print.
            FinalSettlementReport.FillEmployee(d, row.emp_code ?? "", _language);
            if (d.Header != null && d.Header.Warning.Length > 0) UpdateStatus(d.Header.Warning, false);

            // GRATUITY — الأيام والمبالغ كما حسبتها الشاشة فلا يُعاد حساب المكافأة في التقرير بصيغة أخرى.
            // أيام الاستحقاق = قيمة المكافأة ÷ (الأساسي ÷ ٣٠).
            int unpaid = row.unpaid_leave_days;
            // The same service-day figure as the older form, clamped at zero.
            double serviceDays = (row.join_date != null && row.end_date != null)
                ? Math.Max(0, (row.end_date.Value - row.join_date.Value).TotalDays + 1 - row.unpaid_leave_days - (double)row.unaccrued_days) : 0;
            // Gratuity days come from the amount as on the older form (amount × 30 ÷ basic), so
            // the report shows the page's figure rather than recalculating it.
            double accruedGratDays = row.last_salary > 0 ? (double)(row.eos_amount * 30m / row.last_salary) : serviceDays / 365.0 * 21.0;
            d.GratFrom = row.join_date; d.GratTo = row.end_date; d.GratUnpaidDays = unpaid;
            d.GratDays = (decimal)Math.Round(accruedGratDays, 2); d.GratAmount = row.eos_amount;

            // LEAVE — نفس أرقام الشاشة.
            d.LeaveFrom = row.last_leave_returned ?? row.join_date; d.LeaveTo = row.end_date;
            // Emergency days print as leave unpaid days and over-vacation days as consumed days.
            d.LeaveUnpaidDays = row.emergency_days;
            d.LeaveConsumedDays = row.over_vacation_days;
            d.LeaveBalanceDays = row.accrued_leave_days_total;
            d.LeaveAmount = row.accrued_leave_amount;

            // SALARY — أيام الشهر الجزئي (من أول الشهر حتى آخر يوم عمل).
            int appliedDays = row.end_date?.Day ?? 0;
            // The salary period runs from the first of the end month to the end date.
            int monthDays = row.end_date != null ? DateTime.DaysInMonth(row.end_date.Value.Year, row.end_date.Value.Month) : 30;
            // The allowance part is the gross share minus the basic share: gross 4000 and basic
            // 3000 over 15 of 30 days give 2000 − 1500 = 500.
            decimal salAllow = monthDays > 0 ? Math.Round(gross * appliedDays / monthDays, 2) : 0;
            decimal salBasic = monthDays > 0 ? Math.Round(row.last_salary * appliedDays / monthDays, 2) : 0;
            d.SalaryFrom = row.end_date.HasValue ? new DateTime(row.end_date.Value.Year, row.end_date.Value.Month, 1) : null;
            d.SalaryTo = row.end_date; d.SalaryBasicPart = salBasic; d.SalaryAllowPart = salAllow - salBasic;

            // EARNINGS
            if (salBasic != 0) d.Earnings.Add(($"Basic Salary ({appliedDays} days)", salBasic));
            if (salAllow - salBasic != 0) d.Earnings.Add(($"Allowances ({appliedDays} days)", salAllow - salBasic));
            if (row.ot_not_amount != 0) d.Earnings.Add(($"Overtime - Normal ({row.ot_not_hours:0.#} hrs)", row.ot_not_amount));
            if (row.ot_fri_amount != 0) d.Earnings.Add(($"Overtime - Holiday ({row.ot_fri_hours:0.#} hrs)", row.ot_fri_amount));
            if (row.notice_pay != 0) d.Earnings.Add(("Notice Period", row.notice_pay));
            d.Earnings.Add(("Final Settlement - Gratuity Amount", row.eos_amount));
            d.Earnings.Add(("Final Settlement - Leave Amount", row.accrued_leave_amount));

            // DEDUCTIONS
            if (row.eos_advance_taken != 0) d.Deductions.Add(("End of Service Advances", row.eos_advance_taken));
            if (row.deductions != 0)
                d.Deductions.Add((string.IsNullOrWhiteSpace(row.deductions_detail) ? "Other Deduction" : row.deductions_detail, row.deductions));

            if (!string.IsNullOrWhiteSpace(row.note)) d.Note = row.note;

            // The report data is handed over through a static field that the preview reads, so it
            // must be set before the window opens.
            FinalSettlementReport.Current = d;
            App.ReportName = txtPageTitle.Text;
            var pw = new Tools.PrintPreviewWindow("FinalSettlement", txtPageTitle.Text); pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
        }

        private static string NumberToWords(decimal number)
        {
            // Exact zero returns immediately.
            if (number == 0) return "ZERO";
            // Math.Round on a decimal rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            long n = (long)Math.Round(number);
            // Values below 0.5 round to 0 and also give ZERO; negatives get a MINUS prefix.
            var r = n == 0 ? "ZERO" : n < 0 ? "MINUS " + _NTW(-n) : _NTW(n);
            return r.ToUpper().Trim();
        }
        /// <summary>
        /// Recursive spelling. 12345 gives TWELVE THOUSAND, then THREE HUNDRED, then FORTY FIVE.
        /// Values of a billion or more come back as digits.
        /// </summary>
        private static string _NTW(long n) {
            if (n == 0) return ""; if (n < 20) return _NUnits[n]; if (n < 100) return _NTens[n / 10] + (n % 10 > 0 ? " " + _NUnits[n % 10] : "");
            if (n < 1000) return _NUnits[n / 100] + " HUNDRED" + (n % 100 > 0 ? " " + _NTW(n % 100) : "");
            if (n < 1000000) return _NTW(n / 1000) + " THOUSAND" + (n % 1000 > 0 ? " " + _NTW(n % 1000) : "");
            if (n < 1000000000) return _NTW(n / 1000000) + " MILLION" + (n % 1000000 > 0 ? " " + _NTW(n % 1000000) : "");
            return n.ToString();
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // The currency code only labels the header columns.
                string cur = RegionalHelper.CurrencyCode ?? "QAR";
                var sb = new StringBuilder();
                sb.AppendLine($"Code,Employee,Join Date,End Date,Service Years,Unpaid Leave Days,Last Basic Salary ({cur}),EOS Amount ({cur}),Leave Balance Days,Leave Encashment ({cur}),Notice Pay ({cur}),Deductions ({cur}),Net Settlement ({cur}),Eligibility,Note");
                foreach (var r in _allRows)
                {
                    // Commas in names and notes become spaces so each record keeps the same number
                    // of columns; other fields are written as they are.
                    string name = (r.emp_name ?? "").Replace(",", " ");
                    string noteEx = (r.note ?? "").Replace(",", " ");
                    sb.AppendLine($"{r.emp_code},{name},{r.join_date:yyyy-MM-dd},{r.end_date:yyyy-MM-dd},{r.service_years},{r.unpaid_leave_days},{r.last_salary},{r.eos_amount},{r.leave_balance_days},{r.leave_encashment},{r.notice_pay},{r.deductions},{r.net_settlement},{r.eligibility},{noteEx}");
                }
                // The file goes to the desktop with the date in its name, so a second export on
                // the same day overwrites it.
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    $"EndOfService_{DateTime.Now:yyyyMMdd}.csv");
                // Written as UTF-8 so Arabic names and notes keep their characters.
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + path : "✅ Exported: " + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHistory_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Inside a ContentControl the history page replaces this page; otherwise it opens
                // in a modal window owned by this one.
                var h = new EOSHistoryPage();
                if (Parent is ContentControl cc) cc.Content = h;
                else { var w = new Window { Title = _language == 0 ? "سجل نهاية الخدمة" : "EOS History", Width = 1280, Height = 760, Content = h, Owner = Window.GetWindow(this) }; w.ShowDialog(); }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        // ============ ✅✅✅ دوال فتح منتقي التاريخ من خلايا الجدول ============

        // ✅ آخر يوم عمل - زرار 📅 داخل خلية الجدول
        private void DateBtn_EndDate_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the row of its cell; other senders or tags are ignored.
            if (!(sender is Button btn)) return;
            if (!(btn.Tag is EndOfServiceRow row)) return;
            ShowEosDatePopup(btn, row.end_date, picked =>
            {
                // The edit goes straight into the shared row object; the other rows and _allRows
                // entries are untouched.
                row.end_date = picked;
                // an isolated deliberate edit on the selected employee also moves the "last working day" box.
                if (!string.IsNullOrEmpty(_empFilter)) SetLastDayBox(picked);
                // ⚠️ defer past CommitEdit so the grid is not refreshed while the cell is still committing.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The recalculation, refresh and summary run later at Background priority, and
                    // errors only reach the status bar.
                    try { RecalculateEosRow(row); dgMain.Items.Refresh(); RenderSummary(dgMain.SelectedItem as EndOfServiceRow); }
                    catch (Exception ex) { UpdateStatus(ex.Message, false); }
                }), System.Windows.Threading.DispatcherPriority.Background);
            });
        }

        // ✅ آخر إجازة - زرار 📅 داخل خلية الجدول
        private void DateBtn_LastLeave_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the end-date button, but the accrual base changes instead of the end
            // date and the top date box is left alone.
            if (!(sender is Button btn)) return;
            if (!(btn.Tag is EndOfServiceRow row)) return;
            ShowEosDatePopup(btn, row.last_leave_returned, picked =>
            {
                // A picked return date replaces the cached one, so RecalculateEosRow starts leave
                // accrual from it.
                row.last_leave_returned = picked;
                // defer past CommitEdit (see DateBtn_EndDate_Click).
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try { RecalculateEosRow(row); dgMain.Items.Refresh(); RenderSummary(dgMain.SelectedItem as EndOfServiceRow); }
                    catch (Exception ex) { UpdateStatus(ex.Message, false); }
                }), System.Windows.Threading.DispatcherPriority.Background);
            });
        }

        // ✅ فتح Popup لاختيار التاريخ (موحّد)
        private void ShowEosDatePopup(FrameworkElement anchor, DateTime? current, Action<DateTime?> onPicked)
        {
            // The calendar opens on the current value, or today when there is none, and is forced
            // left-to-right even on the Arabic layout.
            var cal = new Calendar { SelectedDate = current, DisplayDate = current ?? DateTime.Today, FlowDirection = FlowDirection.LeftToRight };
            cal.Background = _isDarkMode ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B")) : Brushes.White;
            cal.Foreground = _isDarkMode ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E2E8F0")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
            var border = new Border { BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1")), BorderThickness = new Thickness(1), Background = cal.Background, Child = cal, Effect = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Opacity = 0.2 } };
            // StaysOpen false closes the popup on an outside click without calling onPicked.
            var popup = new System.Windows.Controls.Primitives.Popup { Child = border, PlacementTarget = anchor, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom, StaysOpen = false, AllowsTransparency = true, IsOpen = true };
            // Only a non-null selection closes the popup and reports back.
            cal.SelectedDatesChanged += (s, e) => { if (cal.SelectedDate.HasValue) { popup.IsOpen = false; onPicked(cal.SelectedDate); } };
        }

        // ✅ إعادة حساب صف EOS بعد تغيير التواريخ المعدلة يدوياً
        private void RecalculateEosRow(EndOfServiceRow row)
        {
            // Rows missing either date are left unchanged, so a projected row without an end date
            // needs an end date first.
            if (row.join_date == null || row.end_date == null) return;

            var end = row.end_date.Value;
            // The stored unpaid and over-vacation days are reused as they are, not recounted for
            // the new date range.
            double serviceDays = (end - row.join_date.Value).TotalDays + 1 - row.unpaid_leave_days - (double)row.unaccrued_days;
            if (serviceDays < 0) serviceDays = 0;
            double years = serviceDays / 365.0;
            row.years_num = years;
            // The text uses the same unpaid days as the service math.
            row.service_years = FormatServiceYears(row.join_date, end, row.unpaid_leave_days, _language);

            // ✅ تحديث القانون والأيام من DB (زي LoadData)
            string eosCountry = RegionalHelper.CountryCode ?? "QA";
            // The defaults apply when the employee lookup below fails or finds no row.
            string eosWorkerCategory = "Default";
            double? eosOvr = row.eos_days_override;
            double eosLvOvr = row.leave_days_override;
            try
            {
                string empCodeSafe = (row.emp_code ?? "").Replace("'", "''");
                // Law country, worker category and both overrides are re-read from the employee
                // file, as LoadData does, and written back to the row.
                var dtEmpLaw = DatabaseHelper.ExecuteQuery(
                    "SELECT ISNULL(NULLIF(LTRIM(RTRIM(law_country)), ''), '') AS lc, " +
                    "ISNULL(NULLIF(LTRIM(RTRIM(worker_category)), ''), 'Default') AS wc, " +
                    "eos_days_year AS eosx, leave_days_year AS lvx " +
                    "FROM employees WHERE emp_code = N'" + empCodeSafe + "'");
                // Without a matching row the regional country, "Default" and the row's stored
                // overrides stay in use.
                if (dtEmpLaw.Rows.Count > 0)
                {
                    var lc = dtEmpLaw.Rows[0]["lc"]?.ToString() ?? "";
                    if (!string.IsNullOrWhiteSpace(lc)) eosCountry = lc.ToUpperInvariant();
                    eosWorkerCategory = dtEmpLaw.Rows[0]["wc"]?.ToString() ?? "Default";
                    eosOvr = dtEmpLaw.Rows[0]["eosx"] == DBNull.Value ? (double?)null : Convert.ToDouble(dtEmpLaw.Rows[0]["eosx"]);
                    eosLvOvr = dtEmpLaw.Rows[0]["lvx"] != DBNull.Value ? Convert.ToDouble(dtEmpLaw.Rows[0]["lvx"]) : 0;
                    row.eos_days_override = eosOvr;
                    row.leave_days_override = eosLvOvr;
                }
            }
            catch { }

            try
            {
                // Same calculator input as LoadData, with the misconduct flag worked out from the
                // stored reason text.
                var eosResult = EOSCalculator.Calculate(new EOSCalculator.EOSInput
                {
                    BasicSalary = row.last_salary,
                    ServiceYears = years,
                    Country = eosCountry,
                    WorkerCategory = eosWorkerCategory,
                    TerminationType = row.termination_type ?? "",
                    IsGrossMisconduct = IsMisconductReason(row.termination_reason),
                    EosDaysPerYearOverride = eosOvr
                });
                row.service_days = serviceDays; // follows the edited service days
                row.calc_end = end; // keep the cut-off aligned with the edited last-working-day
                // Amount and rate are computed as in LoadData, so an edited row matches a freshly
                // loaded one for the same dates.
                row.eos_amount = Math.Round(eosResult.Amount, 2);
                row.eos_rate = eosResult.Eligibility == "NotEligible" ? 0
                    : EOSCalculator.EffectiveRate(row.eos_amount, row.last_salary, years, eosOvr ?? EOSCalculator.GetRule(eosCountry, eosWorkerCategory).EosTier1Days);

                int leaveDaysPerYear = EOSCalculator.GetAnnualLeaveDays(eosCountry, years, "Default");
                // A return date picked in the grid takes priority here, as the cached one does in
                // LoadData.
                var realBase = row.last_leave_returned ?? row.join_date.GetValueOrDefault(end);
                var start = row.join_date.GetValueOrDefault(realBase);
                var end2 = end.AddDays(1);
                // Same exclusive end and clamp as LoadData.
                if (end2 < realBase) end2 = realBase; // settlement cut-off terminates accrual (see LoadData)
                // Idempotent recompute: segments & dues come FROM the edited dates alone — never accumulated.
                var segs2 = EOSCalculator.GetLeaveTierSegments(eosCountry, eosWorkerCategory, start, realBase, end2, eosLvOvr, (double)row.unaccrued_days);
                // The row's stored emergency days reduce the first segment only.
                EOSCalculator.DeductDaysFromFirstSegment(segs2, (double)row.emergency_days);
                // حجب اختياري لمستحق الإجازة لمن لم يكمل سنة خدمة، مع تحديث الملاحظة
                bool noLeaveDues = EOSCalculator.NoLeaveDuesUnderYear;
                // Leave dues are blocked only with the company setting on and under one year of
                // recomputed service.
                bool blockLeave = noLeaveDues && years < 1;
                if (blockLeave) segs2.Clear();
                // Encashment is recomputed only while the setting is on; with it off the stored
                // value is kept.
                if (noLeaveDues)
                    row.leave_encashment = blockLeave ? 0m : Math.Round(row.leave_balance_days * (row.last_salary / 30m), 2);
                // The note tag is re-applied or removed on every recompute, so moving the date
                // across the one-year mark keeps the note correct.
                row.note = WithNoLeaveDuesNote(row.note, blockLeave); // keep the zero column explained
                // Segments are rebuilt from scratch, so repeated edits never add to earlier
                // results.
                double accruedSum = segs2.Sum(s => s.Days * s.Rate / 365.0);
                row.accrued_leave_days_total = (decimal)Math.Round(accruedSum, 2);
                // Same leave-window length as LoadData's eosDays, clamped at zero.
                double openN = (end - realBase).TotalDays + 1 - (double)row.emergency_days;
                if (openN < 0) openN = 0;
                row.accrued_leave_amount = Math.Round(row.last_salary * (decimal)accruedSum / 30m, 2);
                row.leave_days_per_year = leaveDaysPerYear;
                row.open_leave_days = openN; // عدد الأيام في فترة الإجازة (نموذج التسوية)
                row.leave_segments = segs2; // مُستبدَل بالكامل — لا يُضاف فوقه

                // ✅ نفس تقدير أجر أيام الشهر (العمل الإضافي يعاد من قاعدة البيانات) كي لا يبقى صف معدَّل
                // بالمنتقي على رقم قديم حتى إعادة التحميل.
                decimal rowGross = row.gross_salary > 0 ? row.gross_salary : row.last_salary + row.total_allowances;
                // Wages follow the edited end date's day of month. Gross falls back to basic plus
                // allowances when the stored gross is zero.
                int rowApplied = end.Day;
                int rowMonth = DateTime.DaysInMonth(end.Year, end.Month);
                row.salary_days = rowApplied;
                row.month_days = rowMonth;
                row.salary_dues = rowMonth > 0 ? Math.Round(rowGross * rowApplied / rowMonth, 2) : 0;
                try
                {
                    string oc = (row.emp_code ?? "").Replace("'", "''");
                    string od = end.ToString("yyyy-MM-dd");
                    // Overtime is read directly for the edited month instead of through the cache,
                    // with the same APPROVED status rule.
                    string otWhere = $@"FROM overtime_entries
                                       WHERE LTRIM(RTRIM(emp_id)) = N'{oc}'
                                         AND UPPER(LTRIM(RTRIM(ISNULL(status,'')))) = 'APPROVED'
                                       AND YEAR(ot_date) = YEAR('{od}') AND MONTH(ot_date) = MONTH('{od}')";
                    // Multipliers below 1.5 count as normal overtime and 1.5 or above as Friday or
                    // holiday; a null multiplier counts as 1.0.
                    row.ot_not_hours = DatabaseHelper.ExecuteScalar<decimal>("SELECT ISNULL(SUM(total_hours),0) " + otWhere + " AND ISNULL(multiplier,1.0) < 1.5");
                    row.ot_not_amount = DatabaseHelper.ExecuteScalar<decimal>("SELECT ISNULL(SUM(ot_amount),0) " + otWhere + " AND ISNULL(multiplier,1.0) < 1.5");
                    row.ot_fri_hours = DatabaseHelper.ExecuteScalar<decimal>("SELECT ISNULL(SUM(total_hours),0) " + otWhere + " AND ISNULL(multiplier,1.0) >= 1.5");
                    row.ot_fri_amount = DatabaseHelper.ExecuteScalar<decimal>("SELECT ISNULL(SUM(ot_amount),0) " + otWhere + " AND ISNULL(multiplier,1.0) >= 1.5");
                }
                catch { }
                // re-sum the recurring deductions against the edited end date
                try
                {
                    // Deductions are re-queried for this employee only and summed against the
                    // edited end month; a failure keeps the previous deductions.
                    var (expDed, expDetail) = EosCache.SumDeductions(EosCache.QueryDeductions(row.emp_code).TryGetValue(row.emp_code.Trim(), out var dl) ? dl : null, end);
                    row.deductions = Math.Round(expDed, 2);
                    row.deductions_detail = expDetail; // label reads from the model
                }
                catch { }
                // Same net formula as LoadData, recomputed after every edit. An exception before
                // this line leaves the row partly updated.
                row.net_settlement = Math.Round(row.salary_dues + row.ot_not_amount + row.ot_fri_amount + row.accrued_leave_amount + row.eos_amount + row.notice_pay - row.eos_advance_taken - row.deductions, 2);
            }
            catch { }
        }

        // ============ إصلاحات إضافية ============

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window follows the page's language and theme and is modal to this page's
            // window.
            var helpWin = new Windows.EndOfServiceHelpWindow(_language);
            helpWin.ApplyTheme(_isDarkMode);
            helpWin.Owner = Window.GetWindow(this);
            helpWin.ShowDialog();
        }

        /// <summary>
        /// Minimize only collapses the control; it stays loaded and keeps its rows.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e)
        { this.Visibility = Visibility.Collapsed; }

        /// <summary>
        /// In the main desktop window the page is closed through CloseCurrentPage; otherwise the
        /// hosting ContentControl is emptied.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // ✅ استخدام CloseCurrentPage بدلاً من MainContent
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // The toast is best effort; the status text and indicator are still updated if it
            // fails.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks failure, following the ok flag.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ============ IThemeable & Language ============
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored first so date popups and preview windows opened later use the same mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Replacing the page resources recolours every element that refers to these
                // brushes by resource reference, including summary cells.
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); // ✅ خلفية رمادي فاتحة جداً للصفحة
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#7F1D1D"); // ✅ بورجندي لهيدر الجريد في مكافأة نهاية الخدمة
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); // ✅ كحلي غامق للقيم
                Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); // ✅ خلفية حقول الفلتر/الفترة
                Resources["InputBorderBrush"] = TB("#CBD5E1");     // ✅ بوردر رمادي فاتح للـ inputs
            }
            // The filter card background is set directly instead of through a resource.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // The grid is refreshed so its rows and cells pick up the new brushes.
            dgMain.Items.Refresh();

            // ✅✅ ثيم قائمة البحث عن الموظف
            searchEmployee?.ApplyTheme(isDarkMode);
        }
        /// <summary>
        /// Builds a new brush from a hex string on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // The subtitle's country name and currency come from the regional settings, not from
            // any one employee's law country.
            string cname = EOSCalculator.CountryName(RegionalHelper.CountryCode, _language);
            var cur = RegionalHelper.CurrencyCode ?? "QAR";
            // ✅✅ قاعدة قانون العمل المطبّقة (الفئة الافتراضية) — تظهر مختصرة في التلميح
            var ehRule = EOSCalculator.GetRule(RegionalHelper.CountryCode ?? "QA", "Default");

            // Arabic also switches the whole page to right-to-left.
            if (_language == 0) // AR
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "مكافأة نهاية الخدمة";
                txtPageSubtitle.Text = $"حساب مكافأة نهاية الخدمة حسب قانون العمل — {cname} ({cur})";
                lblEmployee2.Text = "👤 الموظف:"; lblMode.Text = "📊 العرض:"; lblLastDay.Text = "📅 آخر يوم عمل:";
                dpLastDay.ToolTip = "للموظف المختار: يُعبَّأ تلقائيًا بآخر يوم عمل من قيد إنهاء الخدمة أو طلب الاستقالة المعتمد، وهو نفس «آخر يوم عمل» في الجدول؛ غيّره لحساب التسوية حتى تاريخ آخر، أو امسحه للرجوع إلى التاريخ المسجَّل.\nلكل الموظفين: يُطبَّق على النشطين الذين ليس لهم تاريخ مسجَّل (تسوية تقديرية حتى هذا التاريخ).\nإن لم يوجد تاريخ مسجَّل يُحسب حتى تاريخ اليوم.";
                txtCalcBtn.Text = "حساب"; txtSaveBtn.Text = "حفظ"; txtApproveBtn.Text = "اعتماد"; txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير"; txtHistoryBtn.Text = "السجل";
                // The filter caption is reset only when no employee is chosen, so a chosen name
                // survives a language change.
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "— كل الموظفين —";
                modeAll.Content = "الكل"; modeProjection.Content = "تقديري (نشطين)"; modeActual.Content = "فعلي (منتهي خدمتهم)";
                lblStat0.Text = "عدد الموظفين"; lblStat1.Text = "إجمالي التسويات (" + cur + ")"; lblStat2.Text = "أكثر من 5 سنوات"; lblStat3.Text = "متوسط الصافي (" + cur + ")";
                lblGridTitle.Text = "حساب نهاية الخدمة";
                colCode.Header = "كود"; colName.Header = "الموظف"; colJoinDate.Header = "تاريخ الالتحاق";
                colEndDate.Header = "آخر يوم عمل"; colLastLeave.Header = "آخر إجازة";
                colYears.Header = "سنوات الخدمة"; colLastSalary.Header = "آخر راتب (" + cur + ")";
                colEOS.Header = "المكافأة (" + cur + ")"; colLeaveEnc.Header = "مستحقات الإجازة (" + cur + ")";
                colSalaryDues.Header = "مستحقات الراتب (" + cur + ")"; colNoticePay.Header = "بدل إنذار (" + cur + ")";
                colNetSettlement.Header = "الصافي (" + cur + ")"; colEosAdvance.Header = "سلف ن.الخدمة"; colDeductions.Header = "الخصومات";
                colEligibility.Header = "الاستحقاق"; colStatus.Header = "الحالة"; colNote.Header = "ملاحظات";
                chkNoLeaveDues.Content = "عدم احتساب مستحقات الإجازة لمن لم يكمل سنة خدمة (للشركة)";
                chkNoLeaveDues.ToolTip = "عند التفعيل تصبح مستحقات الإجازة صفرًا لكل موظف خدمته أقل من سنة، وتُستبعد من الصافي ونموذج التسوية.\nالتسويات المحفوظة سابقًا لا تتغير إلا بإعادة حفظها.";
                txtStatus.Text = "جاهز";
                // ✅✅ تلميح معادلة المكافأة حسب قانون دولة العمل
                var ehHintAr = LawHelpText.EosTiersShort(ehRule, true);
                // The hint shows the tier summary of the regional default rule next to the
                // gratuity and net formulas.
                txtHint.Text = "💡 المكافأة = (الأساسي ÷ 30) × (أيام الخدمة ÷ 365) × " + ehHintAr + " | الصافي = مستحقات الراتب + الإجازة + المكافأة + الإنذار − السلف − الخصومات";
            }
            else // EN
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "End of Service";
                txtPageSubtitle.Text = $"Calculate EOS gratuity per Labor Law — {cname} ({cur})";
                lblEmployee2.Text = "👤 Employee:"; lblMode.Text = "📊 View:"; lblLastDay.Text = "📅 Last working day:";
                dpLastDay.ToolTip = "Selected employee: filled automatically with the last working day from the termination entry or the approved resignation request, and it is the same as 'Last Working Day' in the table. Change it to calculate up to another date, or clear it to return to the recorded date.\nAll employees: applied to active employees with no recorded date (projected settlement up to this date).\nWith no recorded date, the calculation runs up to today.";
                txtCalcBtn.Text = "Calculate"; txtSaveBtn.Text = "Save"; txtApproveBtn.Text = "Approve"; txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export"; txtHistoryBtn.Text = "History";
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "— All Employees —";
                modeAll.Content = "All"; modeProjection.Content = "Projection (active)"; modeActual.Content = "Actual (terminated)";
                lblStat0.Text = "Employees"; lblStat1.Text = "Total Settlement (" + cur + ")"; lblStat2.Text = "Over 5 Years"; lblStat3.Text = "Avg Net (" + cur + ")";
                lblGridTitle.Text = "End of Service Calculation";
                colCode.Header = "Code"; colName.Header = "Employee"; colJoinDate.Header = "Join Date";
                colEndDate.Header = "Last Working Day"; colLastLeave.Header = "Last Join Date";
                colYears.Header = "Service Years"; colLastSalary.Header = "Last Salary (" + cur + ")";
                colEOS.Header = "EOS Amount (" + cur + ")"; colLeaveEnc.Header = "Leave Dues (" + cur + ")";
                colSalaryDues.Header = "Salary Dues (" + cur + ")"; colNoticePay.Header = "Notice Pay (" + cur + ")";
                colNetSettlement.Header = "Net Settlement (" + cur + ")"; colEosAdvance.Header = "EOS Advances"; colDeductions.Header = "Deductions";
                colEligibility.Header = "Eligibility"; colStatus.Header = "Status"; colNote.Header = "Notes";
                chkNoLeaveDues.Content = "No leave dues for service under 1 year (company)";
                chkNoLeaveDues.ToolTip = "When enabled, Leave Dues become zero for any employee with less than one year of service and are excluded from the net and the settlement form.\nPreviously saved settlements change only if saved again.";
                txtStatus.Text = "Ready";
                var ehHintEn = LawHelpText.EosTiersShort(ehRule, false);
                txtHint.Text = "💡 EOS = (Basic ÷ 30) × (Service days ÷ 365) × " + ehHintEn + " | Net = Salary Dues + Leave Dues + EOS + Notice − Advances − Deductions";
            }
            // ✅✅ النص الكامل للتلميح يظهر كـ tooltip عند المرور عليه
            txtHint.ToolTip = txtHint.Text;
        }

        // ============ ✅ كاش محمَّل مرة واحدة لكل LoadData ============
        private sealed class EosCache
        {
            /// <summary>
            /// Treats is_deleted stored as bit or as text "true"/"1" as deleted, and a null as not
            /// deleted.
            /// </summary>
            private const string NotDel = "ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')";
            /// <summary>
            /// Keys compare case-insensitively and K trims them, so differently cased or padded
            /// codes from different tables match.
            /// </summary>
            private static readonly StringComparer Cmp = StringComparer.OrdinalIgnoreCase;

            /// <summary>
            /// Unpaid leave date ranges per employee, from approved requests and from history rows
            /// without a request.
            /// </summary>
            private readonly Dictionary<string, List<(DateTime, DateTime)>> _unpaid = new(Cmp);
            private readonly Dictionary<string, List<Hist>> _hist = new(Cmp);
            /// <summary>
            /// Only the first employee_leave_info row per employee is kept.
            /// </summary>
            private readonly Dictionary<string, DataRow> _info = new(Cmp);
            public readonly Dictionary<string, decimal> LeaveBal = new(Cmp);
            public readonly Dictionary<string, decimal> Allow = new(Cmp);
            public readonly Dictionary<string, decimal> EosAdv = new(Cmp);
            /// <summary>
            /// Keyed "code|year|month" with normal hours, normal amount, holiday hours and holiday
            /// amount.
            /// </summary>
            public readonly Dictionary<string, (decimal nh, decimal na, decimal fh, decimal fa)> Ot = new(Cmp);
            public readonly Dictionary<string, DateTime> ResignLastDay = new(Cmp);
            private readonly Dictionary<string, List<DedItem>> _ded = new(Cmp);
            /// <summary>
            /// Set only when loading deductions fails; LoadData uses it to warn that the net
            /// figures exclude deductions.
            /// </summary>
            public bool DedFailed;

            /// <summary>
            /// Trims any cell value into a key; null gives an empty key.
            /// </summary>
            private static string K(object o) => (o?.ToString() ?? "").Trim();

            /// <summary>
            /// An employee missing from the map counts as 0; the lookup code is trimmed like the
            /// keys.
            /// </summary>
            public decimal Get(Dictionary<string, decimal> d, string emp)
                => d.TryGetValue(emp.Trim(), out var v) ? v : 0m;

            // ✅ الخصومات المتكررة النشطة (لموظف واحد، أو للكل عند null)
            public static Dictionary<string, List<DedItem>> QueryDeductions(string emp)
            {
                // Deduction names use aname or ename depending on the language, falling back to
                // aname when the chosen one is blank.
                var map = new Dictionary<string, List<DedItem>>(Cmp);
                string nameCol = App.Language == 0 ? "aname" : "ename";
                // A blank code loads every employee's deductions; otherwise the query is limited
                // to that trimmed code.
                string empFilter = string.IsNullOrWhiteSpace(emp) ? "" : " AND LTRIM(RTRIM(ed.emp_id)) = N'" + emp.Trim().Replace("'", "''") + "'";
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
                    SELECT ed.emp_id, ISNULL(ed.amount, 0) AS amt, ed.effective_from, ed.effective_to,
                           ISNULL(NULLIF(LTRIM(RTRIM(dt.{nameCol})), ''), ISNULL(dt.aname, N'')) AS tname
                    FROM employee_deductions ed
                    LEFT JOIN deduction_types dt ON dt.code = ed.deduction_type_id
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), ed.is_active)), '1') IN ('1','true')
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), ed.is_deleted)), '0') NOT IN ('1','true')
                      AND ISNULL(ed.amount, 0) <> 0{empFilter}
                    ORDER BY ed.effective_from").Rows)
                {
                    // Rows are ordered by effective_from, so each employee's list and its detail
                    // text follow that order.
                    string k = K(r["emp_id"]);
                    if (!map.TryGetValue(k, out var list)) map[k] = list = new List<DedItem>();
                    list.Add(new DedItem
                    {
                        Amt = Convert.ToDecimal(r["amt"]),
                        From = r["effective_from"] != DBNull.Value ? Convert.ToDateTime(r["effective_from"]) : (DateTime?)null,
                        To = r["effective_to"] != DBNull.Value ? Convert.ToDateTime(r["effective_to"]) : (DateTime?)null,
                        Name = r["tname"]?.ToString()?.Trim() ?? ""
                    });
                }
                // Zero-amount and inactive or deleted deductions never reach the map.
                return map;
            }

            // ✅ مجموع الخصومات التي لم تنتهِ قبل شهر التسوية + تفصيلها
            public static (decimal, string) SumDeductions(List<DedItem> items, DateTime endDate)
            {
                // A null or empty list gives zero and an empty detail.
                if (items == null || items.Count == 0) return (0m, "");
                // Items whose effective_to falls before the first of the settlement month are
                // skipped. For an end date of 2024-05-20, an item ending 2024-04-30 is skipped and
                // one ending 2024-05-01 counts. effective_from is not checked.
                var monthStart = new DateTime(endDate.Year, endDate.Month, 1);
                decimal total = 0m;
                var parts = new List<string>();
                foreach (var it in items)
                {
                    if (it.To.HasValue && it.To.Value.Date < monthStart) continue;
                    total += it.Amt;
                    // An unnamed deduction is labelled with a generic word in the current
                    // language.
                    string name = string.IsNullOrWhiteSpace(it.Name) ? (App.Language == 0 ? "خصم" : "Deduction") : it.Name;
                    parts.Add($"{name} {it.Amt:N2}");
                }
                return (total, string.Join(" + ", parts));
            }

            /// <summary>
            /// Uses the preloaded map rather than querying again.
            /// </summary>
            public (decimal, string) DedFor(string emp, DateTime endDate)
                => SumDeductions(_ded.TryGetValue(emp.Trim(), out var list) ? list : null, endDate);

            /// <summary>
            /// Each lookup has its own try block, so one failing query leaves only its own map
            /// empty while the rest still load.
            /// </summary>
            public static EosCache Load()
            {
                var c = new EosCache();

                // unpaid approved leave requests
                try
                {
                    // Approved requests of leave types marked unpaid; a null is_paid counts as
                    // paid and is skipped.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery(@"
                        SELECT lr.emp_id, lr.start_date, lr.end_date
                        FROM leave_requests lr
                        INNER JOIN leave_types lt ON lr.leave_type_id = lt.code
                        WHERE ISNULL(lt.is_paid, 1) = 0 AND lr.status = 'Approved'
                          AND lr.start_date IS NOT NULL AND lr.end_date IS NOT NULL").Rows)
                    {
                        string k = K(r["emp_id"]);
                        if (!c._unpaid.TryGetValue(k, out var list)) c._unpaid[k] = list = new List<(DateTime, DateTime)>();
                        list.Add((Convert.ToDateTime(r["start_date"]), Convert.ToDateTime(r["end_date"])));
                    }
                }
                catch { }

                // leave history — older databases may lack pay_type and/or over_vacation_days
                DataTable hist = null;
                // Three attempts cope with schemas missing columns. A failing first query turns
                // off pay_type, and a failing second also turns off over_vacation_days; if all
                // three fail, no history is used.
                bool hasOv = true, hasPayType = true;
                try
                {
                    hist = DatabaseHelper.ExecuteQuery("SELECT emp_code, series_label, leave_type, travel_from, travel_to, total_days_taken, over_vacation_days, pay_type FROM leave_history WHERE " + NotDel);
                }
                catch { hasPayType = false; }
                if (hist == null)
                {
                    try
                    {
                        hist = DatabaseHelper.ExecuteQuery("SELECT emp_code, series_label, leave_type, travel_from, travel_to, total_days_taken, over_vacation_days FROM leave_history WHERE " + NotDel);
                    }
                    catch
                    {
                        hasOv = false;
                        try
                        {
                            hist = DatabaseHelper.ExecuteQuery("SELECT emp_code, series_label, leave_type, travel_from, travel_to, total_days_taken FROM leave_history WHERE " + NotDel);
                        }
                        catch { hist = null; }
                    }
                }
                // Rows without history data leave _hist empty, which sends emergency and
                // over-vacation lookups to employee_leave_info.
                if (hist != null)
                {
                    foreach (DataRow r in hist.Rows)
                    {
                        string k = K(r["emp_code"]);
                        if (!c._hist.TryGetValue(k, out var list)) c._hist[k] = list = new List<Hist>();
                        list.Add(new Hist
                        {
                            Series = r["series_label"] == DBNull.Value ? null : r["series_label"].ToString(),
                            Type = r["leave_type"] == DBNull.Value ? null : r["leave_type"].ToString(),
                            From = r["travel_from"] != DBNull.Value ? Convert.ToDateTime(r["travel_from"]) : (DateTime?)null,
                            To = r["travel_to"] != DBNull.Value ? Convert.ToDateTime(r["travel_to"]) : (DateTime?)null,
                            Taken = r["total_days_taken"] == DBNull.Value ? 0m : Convert.ToDecimal(r["total_days_taken"]),
                            Ov = hasOv && r["over_vacation_days"] != DBNull.Value ? Convert.ToDecimal(r["over_vacation_days"]) : 0m,
                            Unpaid = hasPayType && string.Equals(r["pay_type"]?.ToString()?.Trim(), "Unpaid", StringComparison.OrdinalIgnoreCase)
                        });
                    }
                }

                // unpaid leave recorded directly in the history (no request behind it)
                try
                {
                    // Unpaid history rows with no request code add their ranges too. A range
                    // already present, for example from a request, is not added again, so
                    // UnpaidDays does not count it twice.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery(@"
                        SELECT DISTINCT emp_code, travel_from, travel_to FROM leave_history
                        WHERE " + NotDel + @" AND pay_type = N'Unpaid' AND ISNULL(request_code, N'') = N''
                          AND travel_from IS NOT NULL AND travel_to IS NOT NULL").Rows)
                    {
                        string k = K(r["emp_code"]);
                        if (!c._unpaid.TryGetValue(k, out var list)) c._unpaid[k] = list = new List<(DateTime, DateTime)>();
                        var range = (Convert.ToDateTime(r["travel_from"]), Convert.ToDateTime(r["travel_to"]));
                        if (!list.Contains(range)) list.Add(range);
                    }
                }
                catch { }

                try
                {
                    // Every column is loaded; Unaccrued and LastLeaveReturned check for each
                    // column by name before reading it.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT * FROM employee_leave_info").Rows)
                    {
                        string k = K(r["emp_code"]);
                        if (!c._info.ContainsKey(k)) c._info[k] = r;
                    }
                }
                catch { }

                // annual paid leave balance of the current year
                try
                {
                    // Current-year remaining days of paid leave types whose names mark them as
                    // annual, summed per employee.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
                        SELECT lb.emp_id, ISNULL(SUM(lb.remaining_days), 0) AS v
                        FROM leave_balances lb
                        INNER JOIN leave_types lt ON lb.leave_type_id = lt.code
                        WHERE lb.balance_year = {DateTime.Today.Year}
                          AND ISNULL(lt.is_paid, 1) = 1
                          AND (lt.aname LIKE N'%سنوي%' OR lt.ename LIKE '%Annual%' OR lt.ename LIKE '%annual%')
                        GROUP BY lb.emp_id").Rows)
                        c.LeaveBal[K(r["emp_id"])] = Convert.ToDecimal(r["v"]);
                }
                catch { }

                // allowances other than #1 (basic)
                try
                {
                    // Type 1 is excluded because the page treats it as basic salary, already
                    // counted in basic_salary.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery(@"
                        SELECT emp_id, ISNULL(SUM(amount), 0) AS v
                        FROM employee_allowances
                        WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND " + NotDel + @"
                          AND allowance_type_id <> 1
                        GROUP BY emp_id").Rows)
                        c.Allow[K(r["emp_id"])] = Convert.ToDecimal(r["v"]);
                }
                catch { }

                // end-of-service advances not rejected
                try
                {
                    // Advances in any status other than Rejected are counted, including pending
                    // ones.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery(@"
                        SELECT emp_id, ISNULL(SUM(amount), 0) AS v
                        FROM eos_advances
                        WHERE " + NotDel + @" AND ISNULL(status, '') <> 'Rejected'
                        GROUP BY emp_id").Rows)
                        c.EosAdv[K(r["emp_id"])] = Convert.ToDecimal(r["v"]);
                }
                catch { }

                try
                {
                    // A failure here is the only one recorded, through DedFailed.
                    foreach (var kv in QueryDeductions(null))
                        c._ded[kv.Key] = kv.Value;
                }
                catch { c.DedFailed = true; }

                // approved overtime per employee / year / month
                try
                {
                    // Approved overtime is grouped per trimmed employee, year and month, split at
                    // multiplier 1.5 into normal and holiday hours and amounts.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery(@"
                        SELECT LTRIM(RTRIM(emp_id)) AS e, YEAR(ot_date) AS y, MONTH(ot_date) AS m,
                               ISNULL(SUM(CASE WHEN ISNULL(multiplier, 1.0) <  1.5 THEN total_hours END), 0) AS nh,
                               ISNULL(SUM(CASE WHEN ISNULL(multiplier, 1.0) <  1.5 THEN ot_amount   END), 0) AS na,
                               ISNULL(SUM(CASE WHEN ISNULL(multiplier, 1.0) >= 1.5 THEN total_hours END), 0) AS fh,
                               ISNULL(SUM(CASE WHEN ISNULL(multiplier, 1.0) >= 1.5 THEN ot_amount   END), 0) AS fa
                        FROM overtime_entries
                        WHERE UPPER(LTRIM(RTRIM(ISNULL(status, '')))) = 'APPROVED' AND ot_date IS NOT NULL
                        GROUP BY LTRIM(RTRIM(emp_id)), YEAR(ot_date), MONTH(ot_date)").Rows)
                        c.Ot[$"{K(r["e"])}|{Convert.ToInt32(r["y"])}|{Convert.ToInt32(r["m"])}"] =
                            (Convert.ToDecimal(r["nh"]), Convert.ToDecimal(r["na"]), Convert.ToDecimal(r["fh"]), Convert.ToDecimal(r["fa"]));
                }
                catch { }

                // last working day of the latest approved resignation
                try
                {
                    // Only the latest approved resignation per employee counts, newest
                    // requested_at first and then highest Id.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery(@"
                        SELECT emp_code, last_working_day FROM (
                            SELECT r.emp_code, r.last_working_day,
                                   ROW_NUMBER() OVER (PARTITION BY LTRIM(RTRIM(r.emp_code)) ORDER BY r.requested_at DESC, r.Id DESC) AS rn
                            FROM resignation_requests r
                            WHERE r.status = 'Approved' AND ISNULL(r.is_deleted, 0) = 0 AND r.last_working_day IS NOT NULL) x
                        WHERE x.rn = 1").Rows)
                        c.ResignLastDay[K(r["emp_code"])] = Convert.ToDateTime(r["last_working_day"]).Date;
                }
                catch { }

                return c;
            }

            // ✅ أيام الإجازات غير المدفوعة الواقعة بالكامل داخل الفترة
            public int UnpaidDays(string emp, DateTime from, DateTime to)
            {
                // Only ranges lying fully inside from..to count. A range from 1 to 10 March gives
                // 10 days, and one starting before the join date gives none.
                if (!_unpaid.TryGetValue(emp.Trim(), out var list)) return 0;
                int days = 0;
                foreach (var (s, e) in list)
                    if (s >= from && e <= to) days += (e.Date - s.Date).Days + 1;
                return days;
            }

            // ✅ الأيام غير المستحقة: الطارئة بعد آخر إجازة عادية + الأيام الزائدة (over-vacation)
            public void Unaccrued(string emp, DateTime endDate, out decimal emergency, out decimal overVacation)
            {
                // Both outputs start at zero, so a missing employee gives zero days.
                emergency = 0m; overVacation = 0m;
                _hist.TryGetValue(emp.Trim(), out var hist);
                hist ??= new List<Hist>();
                _info.TryGetValue(emp.Trim(), out var info);

                // The latest end date among paid, non-emergency leaves; with none, a 1900 date
                // lets every emergency entry count.
                DateTime lastNonEm = hist.Where(x => x.IsNonEm && x.To.HasValue).Select(x => x.To.Value)
                                         .DefaultIfEmpty(new DateTime(1900, 1, 1)).Max();
                // Counts emergency leaves that started after that date and before the end date,
                // grouped by series with null series sharing one group. Each group adds its
                // longest entry: inclusive days from dates, or Taken when a date is missing. Two
                // entries of 3 and 5 days in one series give 5.
                emergency = hist.Where(x => x.IsEm && x.From.HasValue && x.From.Value < endDate && x.From.Value > lastNonEm)
                                .GroupBy(x => x.Series ?? "\0")
                                .Sum(g => g.Max(x => !x.From.HasValue || !x.To.HasValue ? x.Taken : (decimal)((x.To.Value.Date - x.From.Value.Date).Days + 1)));
                // The stored emergency figure from employee_leave_info is used only when the
                // history holds no emergency entries at all.
                if (emergency == 0m && !hist.Any(x => x.IsEm))
                    emergency = InfoDec(info, "emergency_unaccrued_days");

                string source = info == null || !info.Table.Columns.Contains("unaccrued_source") || info["unaccrued_source"] == DBNull.Value
                    ? "" : info["unaccrued_source"].ToString() ?? "";
                // A Manual source in employee_leave_info makes its stored over-vacation figure win
                // over the history.
                bool manual = string.Equals(source, "Manual", StringComparison.OrdinalIgnoreCase);
                if (hist.Count > 0 && !manual)
                {
                    // Otherwise each series adds its largest over-vacation value among entries
                    // starting before the end date or undated.
                    overVacation = hist.Where(x => !x.From.HasValue || x.From.Value < endDate)
                                       .GroupBy(x => x.Series ?? "\0")
                                       .Sum(g => g.Max(x => x.Ov));
                    return;
                }
                overVacation = InfoDec(info, "over_vacation_unaccrued_days");
            }

            // ✅ تاريخ العودة من آخر إجازة عادية (اليوم التالي لنهايتها)، وإلا من بيانات الإجازة المسجلة
            public DateTime? LastLeaveReturned(string emp)
            {
                // Paid, non-emergency leaves give the day after the latest end; 31 March gives 1
                // April.
                if (_hist.TryGetValue(emp.Trim(), out var hist))
                {
                    var ends = hist.Where(x => x.IsNonEm && x.To.HasValue).Select(x => x.To.Value).ToList();
                    if (ends.Count > 0) return ends.Max().AddDays(1);
                }
                if (_info.TryGetValue(emp.Trim(), out var info))
                {
                    // Without such history, latest_rejoining_paid is used, then leave_to, both
                    // returned as stored without adding a day.
                    object v = info.Table.Columns.Contains("latest_rejoining_paid") ? info["latest_rejoining_paid"] : DBNull.Value;
                    if ((v == null || v == DBNull.Value) && info.Table.Columns.Contains("leave_to")) v = info["leave_to"];
                    if (v != null && v != DBNull.Value) return Convert.ToDateTime(v);
                }
                return null;
            }

            private static decimal InfoDec(DataRow info, string col)
            {
                // A missing row, a missing column or a null value all give 0.
                if (info == null || !info.Table.Columns.Contains(col) || info[col] == DBNull.Value) return 0m;
                return Convert.ToDecimal(info[col]);
            }

            private sealed class Hist
            {
                public string Series;
                public string Type;
                public DateTime? From;
                public DateTime? To;
                public decimal Taken;
                public decimal Ov;
                public bool Unpaid;
                /// <summary>
                /// Emergency is recognized from the Arabic word or "EMERGENCY" in any case.
                /// </summary>
                public bool IsEm => Type != null && (Type.Contains("طارئ") || Type.ToUpperInvariant().Contains("EMERGENCY"));
                /// <summary>
                /// Entries with no type are neither emergency nor normal, and unpaid entries never
                /// count as normal leave.
                /// </summary>
                public bool IsNonEm => Type != null && !IsEm && !Unpaid;
            }

            public sealed class DedItem
            {
                /// <summary>
                /// From is kept but SumDeductions reads only the amount, end date and name.
                /// </summary>
                public decimal Amt;
                public DateTime? From;
                public DateTime? To;
                public string Name = "";
            }
        }
    }
}

/*
 * Gathers payroll, manpower, attendance and project data from the database into the source objects
 * that the budget-comparison, costing and timesheet reports turn into workbook sheets. Build is
 * the public entry: it picks a report kind and calls BudgetCompare, Costing or Timesheet. Those
 * three reuse SalaryMaster, PeriodRange, DayProjects, HomeProjects and the lookup queries, so one
 * period is resolved the same way everywhere. Every query goes through Q, which turns a failure
 * into null so that a missing table or column gives an empty section instead of an error. Names
 * come from App.Language at query time.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>
/// يقرأ معطيات تقارير الرواتب من قاعدة البيانات ويبني أوراق <see cref="XlsxBook"/> لكل نوع تقرير.
/// الأسماء تتبع اللغة الجارية.
/// </summary>
public static class PayReportLoader
{
    /// <summary>
    /// Used for every number-to-text, text-to-number and date-to-text conversion, so SQL date
    /// literals and parsed amounts do not change with the user's regional settings.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Runs a query and swallows any exception, returning null; every caller checks for null and
    /// then skips that section, and Manpower and Timesheet chain calls with ?? so a failing query
    /// falls through to a narrower one.
    /// </summary>
    private static DataTable Q(string sql)
    {
        try { return DatabaseHelper.ExecuteQuery(sql); } catch { return null; }
    }

    /// <summary>
    /// Returns the column as trimmed text, or "" when the column is absent from the result or holds
    /// DBNull, so callers never have to test for null.
    /// </summary>
    private static string S(DataRow r, string c) =>
        r.Table.Columns.Contains(c) && r[c] != System.DBNull.Value
            ? System.Convert.ToString(r[c], Inv)?.Trim() ?? "" : "";

    /// <summary>
    /// Reads a numeric column through its invariant text form with NumberStyles.Float: a stored
    /// 12.50 gives 12.50m, while a missing column, DBNull or text that does not parse (such as a
    /// bool, which becomes "True") gives 0m.
    /// </summary>
    private static decimal M(DataRow r, string c) =>
        r.Table.Columns.Contains(c) && r[c] != System.DBNull.Value
        && decimal.TryParse(System.Convert.ToString(r[c], Inv), System.Globalization.NumberStyles.Float, Inv, out var v) ? v : 0m;

    /// <summary>
    /// Only a value that is already a DateTime counts; a date held as text, DBNull or a missing
    /// column all give null.
    /// </summary>
    private static System.DateTime? Dt(DataRow r, string c) =>
        r.Table.Columns.Contains(c) && r[c] != System.DBNull.Value && r[c] is System.DateTime v ? v : (System.DateTime?)null;

    /// <summary>تشكيلة بند الرواتب لفترة: ملخصات/توقيع/معلومات كل موظف + المسيرة + بنود الكشف.</summary>
    public static SalaryMasterReport.Source SalaryMaster(string period)
    {
        // The resulting source is always returned, even when every query fails; it then holds only
        // the resolved dates and empty collections.
        var src = new SalaryMasterReport.Source();
        // Single quotes are doubled because the period code is placed inside N'...' literals in
        // the queries below.
        var p = period.Replace("'", "''");

        // TOP 1 keeps only one row if several periods share the same code.
        var pr = Q($"SELECT TOP 1 pay_year, pay_month, start_date, end_date FROM pay_periods WHERE code = N'{p}'");
        if (pr != null && pr.Rows.Count > 0)
        {
            var rr = pr.Rows[0];
            // Year and Month stay 0 when the columns are missing or null, because M returns 0m in
            // that case.
            src.Year = (int)M(rr, "pay_year"); src.Month = (int)M(rr, "pay_month");
            var s = Dt(rr, "start_date"); var e = Dt(rr, "end_date");
            // Explicit start and end dates win, but only when both exist and end is not before
            // start; the time of day is dropped.
            if (s.HasValue && e.HasValue && e.Value >= s.Value) { src.From = s.Value.Date; src.To = e.Value.Date; }
            else if (src.Year > 0 && src.Month is >= 1 and <= 12)
            {
                // Fallback to the whole calendar month: day 1 through AddMonths(1).AddDays(-1), so
                // month 2 of a leap year ends on day 29.
                src.From = new System.DateTime(src.Year, src.Month, 1);
                src.To = src.From.AddMonths(1).AddDays(-1);
            }
        }
        // If neither the period row nor its year/month gave a range, the current calendar month is
        // used so later queries still have From and To.
        if (src.From == default) { src.From = new System.DateTime(System.DateTime.Today.Year, System.DateTime.Today.Month, 1); src.To = src.From.AddMonths(1).AddDays(-1); }
        // From and To as yyyy-MM-dd text, compared as inclusive bounds in the date-window queries
        // below.
        var fs = src.From.ToString("yyyy-MM-dd", Inv); var ts = src.To.ToString("yyyy-MM-dd", Inv);
        // بند الرواتب المصنّف على الشهر التقويمي (تصنيف المسيرة مبني على الشهر، لا على start_date)
        var monthKey = src.Year > 0 && src.Month > 0 ? $"{src.Year}-{src.Month:D2}-01" : $"{src.To:yyyy-MM}-01";

        // ملخصات الكشف
        var pslips = Q($@"SELECT emp_id, basic_salary, housing_allowance, transport_allowance, phone_allowance, other_allowances, total_allowances,
                                 overtime_hours, overtime_amount, bonus_amount, loan_deduction, advance_deduction, penalty_deduction, total_deductions,
                                 net_salary, working_days, actual_working_days, absent_days, leave_days
                          FROM payslips WHERE pay_period_id = N'{p}' AND ISNULL(is_deleted,0) = 0");
        // One Slip per non-deleted payslip row of the period; an employee with several rows gets
        // several slips.
        if (pslips != null) foreach (DataRow r in pslips.Rows)
        {
            // Each numeric field goes through M, so null payslip columns become 0.
            src.Slips.Add(new SalaryMasterReport.Slip
            {
                Emp = S(r, "emp_id"), Basic = M(r, "basic_salary"),
                Housing = M(r, "housing_allowance"), Transport = M(r, "transport_allowance"),
                Phone = M(r, "phone_allowance"), Other = M(r, "other_allowances"), TotalAllow = M(r, "total_allowances"),
                OtHours = M(r, "overtime_hours"), OtAmount = M(r, "overtime_amount"), Bonus = M(r, "bonus_amount"),
                Loan = M(r, "loan_deduction"), Advance = M(r, "advance_deduction"), Penalty = M(r, "penalty_deduction"),
                OtherDed = M(r, "total_deductions"), Net = M(r, "net_salary"),
                Days = M(r, "working_days"), Attended = M(r, "actual_working_days"),
                AbsentDays = M(r, "absent_days"), LeaveDays = M(r, "leave_days"),
            });
        }

        // بيانات الموظف (توقيع/هوية)
        bool ar = App.Language == 0;
        // Title and name expressions prefer the current language's column and use the other one
        // when it is NULL or empty, since NULLIF turns '' into NULL.
        string jt = ar ? "ISNULL(NULLIF(j.aname,N''), j.ename)" : "ISNULL(NULLIF(j.ename,N''), j.aname)";
        string nm = ar ? "ISNULL(NULLIF(e.full_name_ar,N''), e.full_name_en)" : "ISNULL(NULLIF(e.full_name_en,N''), e.full_name_ar)";
        // Only employees who have a non-deleted payslip in this period are loaded.
        var emps = Q($@"SELECT e.emp_code, {nm} AS nm, {jt} AS jt, e.hire_date, e.termination_date, e.employment_type, e.payment_method
                          FROM employees e LEFT JOIN job_titles j ON j.code = e.job_title_id
                          WHERE e.emp_code IN (SELECT emp_id FROM payslips WHERE pay_period_id = N'{p}' AND ISNULL(is_deleted,0) = 0)");
        if (emps != null) foreach (DataRow r in emps.Rows)
        {
            // Ee is filled only when EmpNoDisplay.Display changes the raw code; otherwise it stays
            // "".
            var raw = S(r, "emp_code"); var ee = EmpNoDisplay.Display(raw);
            // Keyed through SalaryMasterReport.K, so a later row with the same key replaces the
            // earlier one.
            src.Emps[SalaryMasterReport.K(raw)] = new SalaryMasterReport.Emp
            {
                Code = raw, Ee = ee != raw ? ee : "", Name = S(r, "nm"), Designation = S(r, "jt"),
                Hire = Dt(r, "hire_date"), Term = Dt(r, "termination_date"),
                EmpType = S(r, "employment_type"), PayMethod = S(r, "payment_method"),
            };
        }

        // المسيرة: التقسيم الأول (الأجر) — ثابت تقريبا خلال الشهر: أيهما أسبق
        //   (1) رصيد «البدل الشهري» المفتوح — حالة العقد؛ (2) بيانات العقد (employee_salaries + بدل سكن/مواصلات/هاتف/أخرى)
        var grosses = Q($@"SELECT e.emp_code,
                        ISNULL(NULLIF((SELECT SUM(amount) FROM employee_allowances ea WHERE ea.emp_id = e.emp_code AND ea.allowance_type_id = 1
                                       AND ISNULL(ea.is_active, 1) = 1 AND ISNULL(ea.is_deleted, 0) = 0), 0),
                               ISNULL(NULLIF(es.basic_salary, 0), ISNULL(e.basic_salary, 0))) AS basic,
                        ISNULL(es.housing_allowance, 0) AS housing, ISNULL(es.transport_allowance, 0) AS transport,
                        ISNULL(es.phone_allowance, 0) AS phone, ISNULL(es.other_allowance, 0) AS other
                    FROM employees e LEFT JOIN employee_salaries es ON e.emp_code = es.emp_id AND es.is_current = 1
                    WHERE e.emp_code IN (SELECT emp_id FROM payslips WHERE pay_period_id = N'{p}' AND ISNULL(is_deleted,0) = 0)");
        // Basic is the sum of active allowances of type 1 when that sum is non-zero, else the
        // current salary record's basic when non-zero, else the employee's own basic, else 0; each
        // NULLIF(...,0) makes a zero fall through to the next source.
        if (grosses != null) foreach (DataRow r in grosses.Rows)
        {
            // The four contract allowances come only from the current employee_salaries row and
            // are 0 when there is none.
            src.Gross[SalaryMasterReport.K(S(r, "emp_code"))] = new SalaryMasterReport.Gross
            {
                Basic = M(r, "basic"), Housing = M(r, "housing"), Transport = M(r, "transport"), Phone = M(r, "phone"), Other = M(r, "other"),
            };
        }

        // البدلات والحسميات الإضافية + الحقول والأسماء
        var at = Q("SELECT code, aname, ename FROM allowance_types");
        // Allowance-type names as (aname, ename) pairs keyed by code, for labelling the extra
        // allowance columns.
        if (at != null) foreach (DataRow r in at.Rows)
            src.AllowNames[S(r, "code")] = (S(r, "aname"), S(r, "ename"));
        // Type 1 is left out here because it already feeds Basic above; the date test keeps
        // allowances whose range overlaps the period, with a NULL bound counting as open.
        var ea = Q($@"SELECT ea.emp_id, ea.allowance_type_id, ea.amount, ISNULL(t.is_attendance_dependent, 1) AS att
                          FROM employee_allowances ea LEFT JOIN allowance_types t ON ea.allowance_type_id = t.code
                          WHERE ea.allowance_type_id <> 1 AND ISNULL(ea.is_active, 1) = 1 AND ISNULL(ea.is_deleted, 0) = 0
                            AND (ea.effective_from IS NULL OR ea.effective_from <= '{ts}') AND (ea.effective_to IS NULL OR ea.effective_to >= '{fs}')");
        // The attendance flag defaults to 1 through ISNULL when the type row is missing.
        if (ea != null) foreach (DataRow r in ea.Rows)
        {
            // A bit column reaches S as "True" or "False", so after lower-casing only "0" or
            // "false" mark the allowance as not depending on attendance.
            var att = S(r, "att").ToLowerInvariant();
            src.AddAllow(S(r, "emp_id"), S(r, "allowance_type_id"), M(r, "amount"), !(att == "0" || att == "false"));
        }
        // Deduction-type names, loaded the same way as the allowance names.
        var dt = Q("SELECT code, aname, ename FROM deduction_types");
        if (dt != null) foreach (DataRow r in dt.Rows)
            src.DedNames[S(r, "code")] = (S(r, "aname"), S(r, "ename"));
        // Uses the same overlap test as allowances, but requires is_active = 1 exactly, so a NULL
        // is_active row is not picked up.
        var ed = Q($@"SELECT emp_id, deduction_type_id, amount FROM employee_deductions
                          WHERE is_active = 1 AND (effective_from IS NULL OR effective_from <= '{ts}') AND (effective_to IS NULL OR effective_to >= '{fs}')");
        if (ed != null) foreach (DataRow r in ed.Rows)
            src.AddDed(S(r, "emp_id"), S(r, "deduction_type_id"), M(r, "amount"));

        // Approved, non-deleted overtime counts when it is tagged to this payroll month, or when
        // it is not yet applied and its date falls within From..To; the < DATEADD(DAY,1,To) test
        // keeps entries with a time on the last day. A missing type is reported as Normal.
        var ot = Q($@"SELECT emp_id, ISNULL(ot_type, N'Normal') AS ot_type, ISNULL(total_hours, 0) AS h, ISNULL(ot_amount, 0) AS a
                          FROM overtime_entries
                          WHERE status = N'Approved' AND ISNULL(is_deleted, 0) = 0
                            AND (payroll_month = '{monthKey}'
                                 OR (ISNULL(applied_to_payroll, 0) = 0 AND ot_date >= '{fs}' AND ot_date < DATEADD(DAY, 1, '{ts}')))");
        // Hours and amount are handed to AddOt per row, split by overtime type.
        if (ot != null) foreach (DataRow r in ot.Rows)
            src.AddOt(S(r, "emp_id"), S(r, "ot_type"), M(r, "h"), M(r, "a"));

        // Bonuses are matched by payroll month; AddExtra takes them in its first amount slot.
        var bn = Q($"SELECT emp_id, SUM(amount) AS t FROM bonuses WHERE payroll_month = '{monthKey}' AND status = N'Approved' GROUP BY emp_id");
        if (bn != null) foreach (DataRow r in bn.Rows) src.AddExtra(S(r, "emp_id"), M(r, "t"), 0m, 0m);
        // Awards are matched by their own date inside From..To and go to the second slot.
        var aw = Q($"SELECT emp_id, SUM(amount) AS t FROM awards WHERE award_date BETWEEN '{fs}' AND '{ts}' GROUP BY emp_id");
        if (aw != null) foreach (DataRow r in aw.Rows) src.AddExtra(S(r, "emp_id"), 0m, M(r, "t"), 0m);
        // Approved leave encashment for the payroll month goes to the third slot.
        var le = Q($"SELECT emp_id, SUM(total_amount) AS t FROM leave_encashment WHERE status = N'Approved' AND payroll_month = '{monthKey}' GROUP BY emp_id");
        if (le != null) foreach (DataRow r in le.Rows) src.AddExtra(S(r, "emp_id"), 0m, 0m, M(r, "t"));

        return src;
    }

    /// <summary>الأجر والبدلات الحالية لكل الموظفين (نشطين وموقوفين) في تاريخ معين.</summary>
    public static Dictionary<string, (decimal Basic, decimal Allow)> GrossAll(System.DateTime asOf)
    {
        // Covers every employee, not only those with payslips, keyed case-insensitively through
        // BudgetCompareReport.K.
        var d = new Dictionary<string, (decimal, decimal)>(System.StringComparer.OrdinalIgnoreCase);
        // The single date used as both the lower and upper bound of the allowance validity test.
        var asOfS = asOf.ToString("yyyy-MM-dd", Inv);
        // Basic uses the same three-step fallback as SalaryMaster; Allow adds the four current
        // contract allowances to every active non-type-1 allowance valid on asOf, so a housing 500
        // and transport 200 plus a valid extra 100 give Allow = 800.
        var grosses = Q($@"SELECT e.emp_code,
                        ISNULL(NULLIF((SELECT SUM(amount) FROM employee_allowances ea WHERE ea.emp_id = e.emp_code AND ea.allowance_type_id = 1
                                       AND ISNULL(ea.is_active, 1) = 1 AND ISNULL(ea.is_deleted, 0) = 0), 0),
                               ISNULL(NULLIF(es.basic_salary, 0), ISNULL(e.basic_salary, 0))) AS basic,
                        ISNULL(es.housing_allowance, 0) + ISNULL(es.transport_allowance, 0) + ISNULL(es.phone_allowance, 0) + ISNULL(es.other_allowance, 0)
                        + ISNULL((SELECT SUM(amount) FROM employee_allowances ea WHERE ea.emp_id = e.emp_code AND ea.allowance_type_id <> 1
                                   AND ISNULL(ea.is_active, 1) = 1 AND ISNULL(ea.is_deleted, 0) = 0
                                   AND (ea.effective_from IS NULL OR ea.effective_from <= '{asOfS}') AND (ea.effective_to IS NULL OR ea.effective_to >= '{asOfS}')), 0) AS allow
                    FROM employees e LEFT JOIN employee_salaries es ON e.emp_code = es.emp_id AND es.is_current = 1");
        // A repeated key keeps the last row read.
        if (grosses != null) foreach (DataRow r in grosses.Rows)
            d[BudgetCompareReport.K(S(r, "emp_code"))] = (M(r, "basic"), M(r, "allow"));
        return d;
    }

    /// <summary>
    /// Display code, name and designation for all employees, keyed like GrossAll so the two
    /// dictionaries can be joined.
    /// </summary>
    public static Dictionary<string, (string Ee, string Name, string Designation)> Employees()
    {
        // Case-insensitive keys, so codes that differ only by letter case collapse to one entry.
        var d = new Dictionary<string, (string, string, string)>(System.StringComparer.OrdinalIgnoreCase);
        bool ar = App.Language == 0;
        // Title and name expressions prefer the current language's column and fall back to the
        // other when it is empty.
        string jt = ar ? "ISNULL(NULLIF(j.aname,N''), j.ename)" : "ISNULL(NULLIF(j.ename,N''), j.aname)";
        string nm = ar ? "ISNULL(NULLIF(e.full_name_ar,N''), e.full_name_en)" : "ISNULL(NULLIF(e.full_name_en,N''), e.full_name_ar)";
        // Every employee row, with a LEFT JOIN so an employee without a job title still appears
        // with an empty designation.
        var emps = Q($"SELECT e.emp_code, {nm} AS nm, {jt} AS jt FROM employees e LEFT JOIN job_titles j ON j.code = e.job_title_id");
        // Each row adds or replaces one entry.
        if (emps != null) foreach (DataRow r in emps.Rows)
        {
            // Ee is left empty when the display form equals the stored code.
            var raw = S(r, "emp_code"); var ee = EmpNoDisplay.Display(raw);
            // Tuple order is (Ee, Name, Designation), matching the declared return type.
            d[BudgetCompareReport.K(raw)] = (ee != raw ? ee : "", S(r, "nm"), S(r, "jt"));
        }
        return d;
    }

    /// <summary>خطة القوى العاملة + إسنادات القوى العاملة الحية.</summary>
    public static void Manpower(BudgetCompareReport.Source s)
    {
        // معلمات الدوام (يومية / أسبوعية) إن وجدت الأعمدة، وإلا المخطط السابق بلا هذه الأعمدة
        var plans = Q(@"SELECT position_code, project_code, position_desc, ISNULL(headcount,0) AS hc, ISNULL(budgeted_salary,0) AS sal, ISNULL(budgeted_allowances,0) AS alw,
                                ISNULL(budgeted_normal_ot,0) AS nor, ISNULL(budgeted_holiday_ot,0) AS hol, ISNULL(contract_daily_hours,0) AS dh, ISNULL(contract_work_days,0) AS wd
                         FROM project_manpower_plan WHERE ISNULL(is_deleted,0) = 0")
            ?? Q(@"SELECT position_code, project_code, position_desc, ISNULL(headcount,0) AS hc, ISNULL(budgeted_salary,0) AS sal, ISNULL(budgeted_allowances,0) AS alw,
                                ISNULL(budgeted_normal_ot,0) AS nor, ISNULL(budgeted_holiday_ot,0) AS hol
                         FROM project_manpower_plan WHERE ISNULL(is_deleted,0) = 0")
            ?? Q(@"SELECT position_code, project_code, position_desc, ISNULL(headcount,0) AS hc, ISNULL(budgeted_salary,0) AS sal, ISNULL(budgeted_allowances,0) AS alw
                         FROM project_manpower_plan WHERE ISNULL(is_deleted,0) = 0");
        // DailyHours and WeekDays are read only when the result holds the dh and wd columns, that
        // is when the first, widest query succeeded; otherwise they stay 0.
        if (plans != null) foreach (DataRow r in plans.Rows)
            s.Plans.Add(new BudgetCompareReport.Plan
            {
                Code = S(r, "position_code"), Project = S(r, "project_code"), Desc = S(r, "position_desc"),
                Headcount = (int)M(r, "hc"), Sal = M(r, "sal"), Alw = M(r, "alw"), NorOt = M(r, "nor"), HolOt = M(r, "hol"),
                DailyHours = r.Table.Columns.Contains("dh") ? M(r, "dh") : 0m, WeekDays = r.Table.Columns.Contains("wd") ? (int)M(r, "wd") : 0,
            });
        // Only assignments with status Active, Transferred or Ended are loaded; other statuses and
        // blank ones are left out.
        var asg = Q(@"SELECT plan_code, project_code, emp_code, start_date, end_date, ISNULL(status,'') AS st, ISNULL(transfer_to_project,'') AS tr
                          FROM project_manpower_assign WHERE ISNULL(is_deleted,0) = 0 AND ISNULL(status,'') IN (N'Active', N'Transferred', N'Ended')");
        // Start and End stay null when the stored dates are null or not DateTime values.
        if (asg != null) foreach (DataRow r in asg.Rows)
            s.Assigns.Add(new BudgetCompareReport.Assign
            {
                Plan = S(r, "plan_code"), Project = S(r, "project_code"), Emp = S(r, "emp_code"),
                Start = Dt(r, "start_date"), End = Dt(r, "end_date"), Status = S(r, "st"), TransferTo = S(r, "tr"),
            });
        // Language 0 picks the aname column first and falls back to ename; other languages do the
        // reverse.
        bool ar = App.Language == 0;
        // Project names include deleted projects, so older assignments can still be labelled.
        var prs = Q($"SELECT code, ISNULL(NULLIF({(ar ? "aname" : "ename")},N''), {(ar ? "ename" : "aname")}) AS nm FROM projects");
        // A repeated project code keeps the last name read.
        if (prs != null) foreach (DataRow r in prs.Rows) s.ProjectNames[S(r, "code")] = S(r, "nm");
    }

    /// <summary>فترات الحساب (الكل أو التقفيلات التي فيها كشوف فعلا)، الأحدث أولا.</summary>
    public static List<(string Code, string Name)> PeriodsWithSlips(bool all = false)
    {
        // Each entry is (code, display name), in the query's newest-first order.
        var l = new List<(string, string)>();
        // The fallback in the query is always aname, so when aname itself is the chosen column an
        // empty name stays empty.
        var nameCol = App.Language == 0 ? "aname" : "ename";
        // Without all, only periods holding at least one non-deleted payslip are listed.
        var pr = Q($@"SELECT code, ISNULL(NULLIF({nameCol}, N''), aname) AS pname FROM pay_periods
                          {(all ? "" : @"WHERE EXISTS (SELECT 1 FROM payslips ps WHERE ps.pay_period_id = pay_periods.code AND ISNULL(ps.is_deleted,0)=0)")}
                          ORDER BY pay_year DESC, pay_month DESC");
        // Rows are added in the order the query returns them.
        if (pr != null) foreach (DataRow r in pr.Rows) l.Add((S(r, "code"), S(r, "pname")));
        return l;
    }

    /// <summary>
    /// Active projects as (code, name) pairs, ordered by code.
    /// </summary>
    public static List<(string Code, string Name)> Projects()
    {
        // Stays empty when the query fails.
        var l = new List<(string, string)>();
        // Language 0 picks the aname column first.
        bool ar = App.Language == 0;
        // Deleted projects are left out here, unlike the name lookup in Manpower.
        var pr = Q($"SELECT code, ISNULL(NULLIF({(ar ? "aname" : "ename")},N''), {(ar ? "ename" : "aname")}) AS nm FROM projects WHERE ISNULL(is_deleted,0) = 0 ORDER BY code");
        // One pair per row; duplicate codes are kept as separate entries.
        if (pr != null) foreach (DataRow r in pr.Rows) l.Add((S(r, "code"), S(r, "nm")));
        return l;
    }

    /// <summary>نطاق أيام فترة الحساب (start_date..end_date) مع السنة/الشهر.</summary>
    public static (System.DateTime From, System.DateTime To, int Year, int Month) PeriodRange(string period)
    {
        // Year and month stay 0 when the period row is missing.
        var from = default(System.DateTime); var to = default(System.DateTime); int y = 0, m = 0;
        // Same period resolution as in SalaryMaster, with the quote in the code doubled for the
        // SQL literal.
        var pd = Q("SELECT TOP 1 pay_year, pay_month, start_date, end_date FROM pay_periods WHERE code = N'" + period.Replace("'", "''") + "'");
        // Runs only when the period code matched a row.
        if (pd != null && pd.Rows.Count > 0)
        {
            // Only the first row is read.
            var rr = pd.Rows[0];
            // Year and month come through M, so null columns give 0.
            y = (int)M(rr, "pay_year"); m = (int)M(rr, "pay_month");
            // Start and end stay null unless stored as DateTime values.
            var s = Dt(rr, "start_date"); var e = Dt(rr, "end_date");
            // Explicit dates are used only when both exist and end is not before start.
            if (s.HasValue && e.HasValue && e.Value >= s.Value) { from = s.Value.Date; to = e.Value.Date; }
            else if (y > 0 && m is >= 1 and <= 12) { from = new System.DateTime(y, m, 1); to = from.AddMonths(1).AddDays(-1); }
        }
        // The current calendar month is the last fallback, so From and To are never default when
        // returned.
        if (from == default) { from = new System.DateTime(System.DateTime.Today.Year, System.DateTime.Today.Month, 1); to = from.AddMonths(1).AddDays(-1); }
        // Year and Month can still be 0 even though From and To are set.
        return (from, to, y, m);
    }

    /// <summary>المشروع المرجعي لكل موظف: إسناد القوى العاملة الحي ثم موقع عمله — احتياطا إن لم توجد معلومة يومية.</summary>
    private static Dictionary<string, string> HomeProjects()
    {
        // Maps an employee key to one fallback project.
        var home = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        // Newest active assignment first, so the latest start date wins for each employee.
        var a = Q(@"SELECT emp_code, project_code FROM project_manpower_assign WHERE ISNULL(is_deleted,0) = 0 AND status = N'Active' ORDER BY start_date DESC");
        // Each assignment row is considered in that newest-first order.
        if (a != null) foreach (DataRow r in a.Rows)
        {
            // Keys go through SalaryMasterReport.K.
            var k = SalaryMasterReport.K(S(r, "emp_code"));
            // Blank keys are skipped, and an employee already mapped is not overwritten.
            if (k.Length > 0 && !home.ContainsKey(k)) home[k] = S(r, "project_code");
        }
        // The work location's project is used only for employees without an active assignment,
        // because keys set above are not replaced.
        var w = Q(@"SELECT e.emp_code, w.project_code FROM employees e JOIN work_locations w ON w.code = e.work_location_id WHERE ISNULL(w.project_code, N'') <> N''");
        // Only locations with a non-empty project code are returned by the query.
        if (w != null) foreach (DataRow r in w.Rows)
        {
            // Same key form as the assignment pass.
            var k = SalaryMasterReport.K(S(r, "emp_code"));
            // First value per key is kept.
            if (k.Length > 0 && !home.ContainsKey(k)) home[k] = S(r, "project_code");
        }
        // Employees with neither source are absent from the map.
        return home;
    }

    /// <summary>مشروع كل يوم للموظف: موقع بصمة الدخول، أو إسناد القوى العاملة إن كان هو المصدر؛
    /// ومع allDays تُضاف كل أيام الإسناد في الفترة.</summary>
    private static void DayProjects(System.DateTime from, System.DateTime to, System.Action<string, System.DateTime, string> add, bool allDays = false)
    {
        // بعض الشركات تجدول حضور المشروع من الإسناد — اتساق مؤشر الحضور مع خانة اليوم في التقرير
        var byTable = ProjectDaySource.ByAssignment();
        // Assignment ranges are loaded only when ProjectDaySource.ByAssignment reports that mode;
        // otherwise rng stays null and is never read.
        AssignRanges rng = byTable ? ProjectDaySource.Load("") : null;
        // Only days with a check-in inside from..to are read; the project comes from the check-in
        // location and is '' when the location has none.
        var ph = Q($@"SELECT da.emp_id, da.attendance_date, ISNULL(w.project_code, N'') AS project_code
                          FROM daily_attendance da LEFT JOIN work_locations w ON w.code = da.check_in_location_id
                          WHERE da.attendance_date BETWEEN '{from:yyyy-MM-dd}' AND '{to:yyyy-MM-dd}' AND da.check_in IS NOT NULL");
        // Each punched day is checked in turn.
        if (ph != null) foreach (DataRow r in ph.Rows)
        {
            // Rows without a DateTime attendance date are skipped.
            var d = Dt(r, "attendance_date"); if (d == null) continue;
            // The raw employee id is passed on unchanged; the callback decides how to key it.
            var emp = S(r, "emp_id");
            // The project from the check-in location, '' when the location has none.
            var p = S(r, "project_code");
            // In assignment mode the assigned project for that day replaces the location's
            // project, which is kept only when ProjectOn returns null.
            if (byTable) p = rng.ProjectOn(emp, d.Value) ?? p;
            // Days that end with no project are not reported.
            if (p.Length > 0) add(emp, d.Value, p);
        }
        // With allDays, every day in the range where an assigned employee has a project is
        // reported too, including days without a punch, so a punched day can be passed to add
        // twice.
        if (byTable && allDays)
            foreach (var emp in rng.Employees)
                for (var d = from.Date; d <= to.Date; d = d.AddDays(1))
                {
                    // Null means no assignment covers that day.
                    var pr = rng.ProjectOn(emp, d);
                    // Only days with an assigned project are reported.
                    if (pr != null) add(emp, d, pr);
                }
    }

    /// <summary>
    /// Groups by code case-insensitively and keeps the first name, so a repeated project code
    /// cannot make ToDictionary throw.
    /// </summary>
    private static Dictionary<string, string> ProjectNames() =>
        Projects().GroupBy(p => p.Code, System.StringComparer.OrdinalIgnoreCase)
                  .ToDictionary(g => g.Key, g => g.First().Name, System.StringComparer.OrdinalIgnoreCase);

    /// <summary>تشكيلة مقارنة الميزانية (الرواتب + القوى العاملة) لفترة.</summary>
    public static BudgetCompareReport.Source BudgetCompare(string period)
    {
        // رواتب الكشوف — تلك نفسها تقريرا الكشوف الإجمالي والمصاريف الشهرية
        var ms = SalaryMaster(period);
        // The comparison reuses the payslip period's dates, year and month.
        var src = new BudgetCompareReport.Source { From = ms.From, To = ms.To, Year = ms.Year, Month = ms.Month };
        // Fills plans, assignments and project names into src.
        Manpower(src);
        // Display data covers every employee, not only those with payslips.
        src.Emps = Employees();
        // Current pay is taken as of the period's last day.
        src.Gross = GrossAll(ms.To);
        // Sums per employee over all salary lines, so two lines for the same employee add
        // together; normal and holiday overtime come from the line's ot_n and ot_h amounts, or 0
        // when absent.
        foreach (var ln in SalaryMasterReport.Lines(ms, App.Language == 0))
        {
            var k = BudgetCompareReport.K(ln.Slip.Emp);
            // The accumulator is created on the first line seen for each key.
            if (!src.Net.TryGetValue(k, out var acc)) src.Net[k] = acc = new BudgetCompareReport.Pay();
            // Basic and total allowances come straight from the payslip.
            acc.Basic += ln.Slip.Basic; acc.Allow += ln.Slip.TotalAllow;
            // Normal overtime amount, 0 when the line has no ot_n entry.
            acc.NorOt += ln.A.TryGetValue("ot_n", out var n) ? n : 0m;
            // Holiday overtime amount, 0 when the line has no ot_h entry.
            acc.HolOt += ln.A.TryGetValue("ot_h", out var h) ? h : 0m;
            // Net is the payslip net.
            acc.Net += ln.Slip.Net;
        }
        // ساعات عمل ومشروع المطابقة الفعلية (العمالة الحقيقية خلاف الميزانية المخططة)
        try { HoursInto(src, Timesheet(period)); } catch { }
        // If building the timesheet throws, HoursInto is skipped and HasHours stays at its initial
        // value.
        return src;
    }

    /// <summary>يضم ساعات العمل والإضافي لكل يوم فعلي للموظف من تقرير السجل اليومي إلى ملف المطابقة.</summary>
    public static void HoursInto(BudgetCompareReport.Source s, TimesheetReport.Source t)
    {
        // The hours window is the timesheet's own range, which can differ from the payslip period.
        s.HoursFrom = t.From; s.HoursTo = t.To; s.HasHours = true;
        // One pass per employee over that employee's daily cells.
        foreach (var (emp, days) in t.Cells)
        {
            // Per-day pairs of (work hours, overtime hours) for one employee.
            var m = new Dictionary<System.DateTime, (decimal, decimal)>();
            foreach (var (d, c) in days)
            {
                // Null cells and days outside the employee's service are ignored.
                if (c == null || !c.InService) continue;
                decimal w; var ws = (c.Work ?? "").Trim();
                // ساعات العمل الفعلية: قيمة رقمية كما هي (صفر = لم يعمل ولو كان سجّل في الجدول)؛
                // «P» = حضور كامل غير مكتوب الساعات فيُمثَّل بساعات الدوام اليومية — صفرها = متفرغ لا ساعات عمل
                w = decimal.TryParse(ws, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var wn) ? wn
                    : string.Equals(ws, "P", System.StringComparison.OrdinalIgnoreCase) ? t.StandardHours : 0m;
                // Normal and holiday overtime are added together.
                var ot = c.OtN + c.OtH;
                // Numeric text is taken as hours, "P" becomes StandardHours and any other text
                // gives 0: "8" with 2 normal OT gives (8, 2), while "A" with no overtime is not
                // stored.
                if (w != 0 || ot != 0) m[d.Date] = (w, ot);
            }
            // Employees with no stored day get no entry at all.
            if (m.Count > 0) s.Hours[BudgetCompareReport.K(emp)] = m;
        }
    }

    /// <summary>تشكيلة تقرير التكاليف حسب المشروع لفترة + سطور الرواتب.</summary>
    public static (CostingReport.Source Src, List<SalaryMasterReport.Line> Lines) Costing(string period)
    {
        // Costing starts from the same salary master data as the other payroll reports.
        var ms = SalaryMaster(period);
        // Provision settings are parsed from the company-level layout entry named
        // costing_provisions.
        var s = new CostingReport.Source { Sm = ms, Prov = CostingReport.Prov.Parse(GridColumnLayout.GetCompany("costing_provisions")) };
        // Provision errors are contained here so the rest of the costing still builds.
        try
        {
            // Month provisions are computed only when enabled, using the period's year and month
            // or those of To when they are 0; any error leaves Calc unset.
            if (ProvisionService.Current().UseInCosting)
                s.Calc = ProvisionService.MonthAmounts(ms.Year > 0 ? ms.Year : ms.To.Year, ms.Month > 0 ? ms.Month : ms.To.Month);
        }
        catch { }
        // مشروع كل يوم فعلي للموظف (البصمة أو الموقع) + المشروع المرجعي احتياطا؛ القوى الفعلية من تنقل المشروع داخل الشهر
        DayProjects(ms.From, ms.To, (e, d, p) => s.AddDay(e, p));
        // Fallback project per employee for days with no daily project.
        s.Home = HomeProjects();
        // الموظفون المستحقون لتذكرة سفر
        var tk = Q("SELECT emp_code, ticket_entitlement FROM employees WHERE ISNULL(ticket_entitlement, N'') <> N''");
        // An employee is marked eligible when CostingReport.HasTicket accepts that text.
        if (tk != null) foreach (DataRow r in tk.Rows) if (CostingReport.HasTicket(S(r, "ticket_entitlement"))) s.TicketEligible.Add(SalaryMasterReport.K(S(r, "emp_code")));
        // Names of active projects, first name per code.
        s.ProjectNames = ProjectNames();
        // The salary lines use App.Language, not the ar argument passed to Build.
        return (s, SalaryMasterReport.Lines(ms, App.Language == 0));
    }

    /// <summary>تشكيلة السجل اليومي (ساعات الدوام لكل موظف ولكل يوم) لنافذة حضور فترة الحساب.</summary>
    public static TimesheetReport.Source Timesheet(string period)
    {
        // Start from the resolved payslip period before widening it.
        var (from, to, y, m) = PeriodRange(period);
        // فترات البرنامج التقليدية (الفعلي/العادي) نافذة الحضور لا الكشف نفسه
        var win = PayrollCutoff.AttendanceWindow(y, m, from, to, false, null);
        // The attendance window replaces the payslip range for the whole timesheet.
        from = win.Item1; to = win.Item2;
        // Year and Month keep the payroll values, which may be 0.
        var t = new TimesheetReport.Source { From = from, To = to, Year = y, Month = m };
        // تجهيز مشهد الحضور لكل شهر تقويمي يقع في الفترة — نفس إعدادات تقرير الحضور الشهري في السياق الحالي
        try { var hd = Work_Hub.Attendance.StandardHours.Get(); if (hd > 0) t.StandardHours = hd; } catch { }
        // Builds one attendance sheet per calendar month touched by the window: a window from day
        // 26 of one month to day 25 of the next gives two builds.
        for (var mm = new System.DateTime(from.Year, from.Month, 1); mm <= to; mm = mm.AddMonths(1))
        {
            // All subsidiaries are included, with the current language.
            var bk = Work_Hub.Attendance.Attendance2.AttendanceSheetBuilder.Build(new Work_Hub.Attendance.Attendance2.AttendanceSheetBuilder.Options
            {
                Year = mm.Year, Month = mm.Month, Language = App.Language, Subsidiary = "All",
                // كل الموظفين نشطين و موقوفين — فترة الساعات تضم موظفين كانوا على رأس العمل ثم استقالوا بعدها
                IncludeInactive = true,
            });
            // Each row of the month's attendance sheet is one employee.
            foreach (var r in bk.Rows)
            {
                // Keys go through TimesheetReport.K.
                var k = TimesheetReport.K(r.EmpCode);
                // An employee is registered once, from the first month where they appear.
                if (!t.Emps.TryGetValue(k, out var e))
                {
                    // Ee is set only when the display form differs from the stored code.
                    var eeR = EmpNoDisplay.Display(r.EmpCode);
                    // Name and designation come from the first sheet row seen.
                    t.Emps[k] = e = new TimesheetReport.Emp { Code = r.EmpCode, Ee = eeR != r.EmpCode ? eeR : "", Name = r.EmpName, Desig = r.Designation };
                }
                // Every day of the built month is passed to SetCell, including days outside the
                // window, together with service and holiday flags.
                for (int d = 1; d <= bk.DaysInMonth; d++)
                    t.SetCell(r.EmpCode, new System.DateTime(mm.Year, mm.Month, d),
                              r.DayWork(d), r.DayOtNormal(d), r.DayOtHoliday(d), r.InService[d], bk.HolidayDays.Contains(d));
            }
        }
        // مشروع كل يوم فعلي: البصمة + موقع الإسناد ثم المشروع المرجعي — بما فيها أيام ساعات الدوام فقط دون بصمة
        DayProjects(from, to, t.SetDayProject, allDays: true);
        // Fallback project per employee.
        t.Home = HomeProjects();
        // Contract daily hours come from the assignment, else from its plan; if the
        // assignment-level column query fails, the second query uses only the plan value. Newest
        // start date first.
        var ch = Q("SELECT a.emp_code, ISNULL(a.contract_daily_hours, p.contract_daily_hours) AS contract_daily_hours FROM project_manpower_assign a\r\n                         JOIN project_manpower_plan p ON p.position_code = a.plan_code\r\n                         WHERE ISNULL(a.is_deleted,0) = 0 AND a.status = N'Active' AND ISNULL(a.contract_daily_hours, ISNULL(p.contract_daily_hours, 0)) > 0 ORDER BY a.start_date DESC")
                   ?? Q("SELECT a.emp_code, p.contract_daily_hours FROM project_manpower_assign a\r\n                         JOIN project_manpower_plan p ON p.position_code = a.plan_code\r\n                         WHERE ISNULL(a.is_deleted,0) = 0 AND a.status = N'Active' AND ISNULL(p.contract_daily_hours, 0) > 0 ORDER BY a.start_date DESC");
        // Each row is considered in newest-first order.
        if (ch != null) foreach (DataRow r in ch.Rows)
        {
            // Same key form as the employee entries.
            var k = TimesheetReport.K(S(r, "emp_code"));
            // Only the first row per employee is kept, which is its newest active assignment.
            if (!t.ContractHours.ContainsKey(k)) t.ContractHours[k] = M(r, "contract_daily_hours");
        }
        // Names of active projects, first name per code.
        t.ProjectNames = ProjectNames();
        // The source returned keeps the attendance window as its range.
        return t;
    }

    /// <summary>أوراق المصنف والاسم الافتراضي لملفه لنوع تقرير وفترة حساب ومشروع.</summary>
    public static (List<XlsxBook.Sheet> Sheets, string FileName) Build(string kind, string period, string project, bool ar)
    {
        // A null project becomes "", which is passed on to the report builders.
        project ??= "";
        // The kind text is matched exactly.
        switch (kind)
        {
            // Budget comparison of payroll against the manpower plan.
            case "budget":
            {
                // Loads all budget data for the period before any sheet is built.
                var s = BudgetCompare(period);
                // The file name comes from the filled source.
                return (BudgetCompareReport.Sheets(s, BudgetCompareReport.Lines(s, project, ar), project, ar), BudgetCompareReport.FileName(s));
            }
            // Costing by project.
            case "costing":
            {
                // Costing also needs the salary lines, which are passed to the report's line
                // builder.
                var (s, lines) = Costing(period);
                // ar here affects only the sheets, since the loaders read App.Language.
                return (CostingReport.Sheets(s, CostingReport.Lines(s, lines, project), ar), CostingReport.FileName(s));
            }
            // Daily attendance timesheet.
            case "timesheet":
            {
                // Uses the attendance window resolved for the period.
                var t = Timesheet(period);
                // Lines are filtered by the project text.
                return (TimesheetReport.Sheets(t, TimesheetReport.Lines(t, project), project, ar), TimesheetReport.FileName(t));
            }
            default:
                // An unknown kind gives no sheets and the name report.xlsx.
                return (new List<XlsxBook.Sheet>(), "report.xlsx");
        }
    }
}

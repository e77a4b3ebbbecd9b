/*
 * Computes monthly employee provisions for leave salary, end of service and air tickets, stores
 * them in employee_provisions, and maintains the air-ticket fare and claim tables. Compute takes
 * the previous month's saved rows as opening balances and sums this month's approved or paid usage
 * from leave settlements, encashments, end-of-service calculations and ticket claims. It then
 * fills one Input per employee and runs Calc. SaveMonth upserts the results under a code built
 * from employee, year and month. Because each month opens from the saved month before it, months
 * should be saved in order, and LaterMonths counts the saved months that a change would leave
 * stale. Settings are stored as a company value through GridColumnLayout. Claims paid through
 * payroll create a bonus, and the bonus becoming Paid later turns the claim to Paid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>
/// المخصصات الشهرية لكل موظف: بدل الإجازة (LS) ونهاية الخدمة (EOS) وتذكرة الطيران، برصيد افتتاحي (إقفال الشهر السابق)
/// ومخصص الشهر والمستخدَم والرصيد الختامي؛ مع أسعار التذاكر واستحقاقها وطلبات تعويضها.
///  • EOS: الختامي = أيام نهاية الخدمة المستحقة حتى آخر الشهر (شرائح قانون الدولة) × أجر اليوم (الأساس ÷ 30).
///  • LS: أيام الرصيد = الافتتاحي + استحقاق الشهر (أيام الإجازة السنوية ÷ 12 على أيام الخدمة) − المستخدَم؛ القيمة بأجر يوم الإجازة.
///  • التذكرة: سعر التذكرة ÷ مدة الاستحقاق بالأشهر على أيام الخدمة، والمستخدَم طلبات التعويض المعتمدة.
/// مخصص الشهر = الختامي − الافتتاحي + المستخدَم.
/// </summary>
public static class ProvisionService
{
    /// <summary>
    /// Invariant culture keeps numbers and dates written into SQL text in a fixed form, with a '.'
    /// decimal separator and yyyy-MM-dd dates, whatever the user's culture.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Key under which Settings are stored as a company value in ui_layouts.
    /// </summary>
    public const string SettingsKey = "provision_settings";
    /// <summary>
    /// Set only after the CREATE batch succeeds, so a failed attempt is retried on the next call
    /// for the rest of the process.
    /// </summary>
    private static bool _done;

    // ============================================================ schema

    private const string Sql = @"
IF OBJECT_ID(N'employee_provisions') IS NULL
    CREATE TABLE employee_provisions (
        code NVARCHAR(40) NOT NULL, emp_code NVARCHAR(20) NULL, prov_year INT NULL, prov_month INT NULL, source NVARCHAR(10) NULL,
        service_days DECIMAL(9,2) NULL, basic_salary DECIMAL(18,2) NULL, gross_salary DECIMAL(18,2) NULL,
        ls_days DECIMAL(9,2) NULL, ls_open DECIMAL(18,2) NULL, ls_month DECIMAL(18,2) NULL, ls_used DECIMAL(18,2) NULL, ls_close DECIMAL(18,2) NULL,
        eos_rate DECIMAL(9,2) NULL, eos_open DECIMAL(18,2) NULL, eos_month DECIMAL(18,2) NULL, eos_used DECIMAL(18,2) NULL, eos_close DECIMAL(18,2) NULL,
        tk_fare DECIMAL(18,2) NULL, tk_months INT NULL, tk_open DECIMAL(18,2) NULL, tk_month DECIMAL(18,2) NULL, tk_used DECIMAL(18,2) NULL, tk_close DECIMAL(18,2) NULL,
        calc_date DATETIME NULL, calc_by NVARCHAR(100) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'air_ticket_fares') IS NULL
    CREATE TABLE air_ticket_fares (
        code NVARCHAR(30) NOT NULL, emp_code NVARCHAR(20) NULL, nationality_id INT NULL, destination NVARCHAR(150) NULL,
        adult_fare DECIMAL(18,2) NULL, family_fare DECIMAL(18,2) NULL, effective_from DATE NULL, is_active BIT DEFAULT 1, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'air_ticket_claims') IS NULL
    CREATE TABLE air_ticket_claims (
        code NVARCHAR(30) NOT NULL, emp_code NVARCHAR(20) NULL, claim_date DATE NULL, travel_date DATE NULL, destination NVARCHAR(150) NULL,
        tickets INT NULL, amount DECIMAL(18,2) NULL, pay_mode NVARCHAR(12) NULL, payroll_month DATE NULL, bonus_code NVARCHAR(30) NULL,
        status NVARCHAR(12) NULL, approved_by NVARCHAR(100) NULL, approved_date DATETIME NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);";

    /// <summary>جداول المخصصات والتذاكر في القاعدة المحلية (مرة واحدة في الجلسة).</summary>
    public static void EnsureLocal()
    {
        // Each CREATE in the batch runs only when its table is absent, so the batch can be run
        // again. Errors are swallowed and leave _done false.
        if (_done) return;
        try { DatabaseHelper.ExecuteNonQuery(Sql); _done = true; } catch { }
    }

    /// <summary>
    /// Null, DBNull and unconvertible values all become 0, so bad data reads as zero instead of
    /// throwing.
    /// </summary>
    public static int I(object o) { if (o == null || o == DBNull.Value) return 0; try { return Convert.ToInt32(o, Inv); } catch { return 0; } }
    /// <summary>
    /// Null and DBNull become an empty string; anything else is trimmed.
    /// </summary>
    public static string T(object o) => o == null || o == DBNull.Value ? "" : (o.ToString() ?? "").Trim();
    private static decimal D(object o) { if (o == null || o == DBNull.Value) return 0; try { return Convert.ToDecimal(o, Inv); } catch { return 0; } }
    /// <summary>
    /// Only real DateTime values survive, with the time part dropped; strings and other types give
    /// null.
    /// </summary>
    private static DateTime? Dt(object o) => o is DateTime d ? d.Date : null;
    /// <summary>
    /// Null becomes an empty string before it is passed to DatabaseHelper.SafeString.
    /// </summary>
    private static string S(string v) => DatabaseHelper.SafeString(v ?? "");
    /// <summary>
    /// Rounds half away from zero to two places and prints at most two decimals: 12.345 gives
    /// "12.35" and 10.50 gives "10.5".
    /// </summary>
    private static string F(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero).ToString("0.##", Inv);
    /// <summary>
    /// Produces a quoted date literal for SQL text, or the bare word NULL when there is no date.
    /// </summary>
    private static string Ds(DateTime? d) => d.HasValue ? "'" + d.Value.ToString("yyyy-MM-dd", Inv) + "'" : "NULL";
    private static decimal R(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
    private const string NotDel = "ISNULL(is_deleted, 0) = 0";
    /// <summary>
    /// Falls back to "U" plus the user code when the user name is blank, for example "U12".
    /// </summary>
    private static string Who => !string.IsNullOrWhiteSpace(App.UserName) ? App.UserName : "U" + App.UserCode;
    /// <summary>
    /// Values for company_id, Iding and pc_nm, in that order, for the skeleton INSERT statements.
    /// </summary>
    private static string Meta => $"{App.CompanyId}, {App.UserCode}, N'{S(Environment.MachineName)}'";
    /// <summary>
    /// Hands the row, identified by its code, to ExcelImportHelper.PushRow together with the sync
    /// service, passing isNew through.
    /// </summary>
    private static void Push(SyncService? sync, string table, string code, bool isNew)
        => ExcelImportHelper.PushRow(sync, table, $"code = N'{S(code)}'", isNew, new Dictionary<string, object?> { ["code"] = code });

    // ============================================================ settings

    public sealed class Settings
    {
        /// <summary>أساس بدل الإجازة: basic = الأساسي، gross = الأساسي والبدلات الثابتة.</summary>
        public string LsBase = "basic";
        /// <summary>
        /// Same rule as LsBase: any value other than "gross" is treated as basic.
        /// </summary>
        public string EosBase = "basic";
        /// <summary>مدة استحقاق التذكرة بالأشهر لمن لا يحددها ملفه.</summary>
        public int TicketMonths = 24;
        /// <summary>
        /// Read by OnPayrollApproved to decide whether approving a payroll month saves that month's
        /// provisions.
        /// </summary>
        public bool AutoOnApprove = true;
        public bool UseInCosting;

        /// <summary>
        /// The defaults serialize to "ls=basic;eos=basic;tk=24;auto=1;costing=0".
        /// </summary>
        public string Serialize() => $"ls={LsBase};eos={EosBase};tk={TicketMonths};auto={(AutoOnApprove ? 1 : 0)};costing={(UseInCosting ? 1 : 0)}";

        /// <summary>
        /// Starts from the defaults, so missing or unknown keys keep their default values. Keys are
        /// matched case-insensitively, but values are compared exactly: "tk=18" gives 24, and
        /// "ls=Gross" gives basic.
        /// </summary>
        public static Settings Parse(string? payload)
        {
            var s = new Settings();
            foreach (var part in (payload ?? "").Split(';'))
            {
                // Parts without exactly one '=' are skipped, which includes the empty part left by
                // a trailing ';'.
                var kv = part.Split('=');
                if (kv.Length != 2) continue;
                var v = kv[1].Trim();
                switch (kv[0].Trim().ToLowerInvariant())
                {
                    case "ls": s.LsBase = v == "gross" ? "gross" : "basic"; break;
                    case "eos": s.EosBase = v == "gross" ? "gross" : "basic"; break;
                    case "tk": s.TicketMonths = v == "12" ? 12 : 24; break;
                    case "auto": s.AutoOnApprove = v == "1"; break;
                    case "costing": s.UseInCosting = v == "1"; break;
                }
            }
            return s;
        }
    }

    public static Settings Current()
    {
        // GetCompany already returns null on a database error, and Parse turns null into the
        // defaults; the catch covers anything else.
        try { return Settings.Parse(GridColumnLayout.GetCompany(SettingsKey)); } catch { return new Settings(); }
    }

    /// <summary>
    /// Saved as a company value with sync, so the settings reach every device that syncs.
    /// </summary>
    public static bool Save(Settings s, SyncService? sync, out string? error)
        => GridColumnLayout.SetCompany(SettingsKey, s.Serialize(), sync, out error);

    // ============================================================ monthly rows

    public sealed class Row
    {
        public string Emp = "", Ee = "", Name = "", Notes = "";
        public int Year, Month;
        /// <summary>
        /// True for rows loaded from the database, and set by Compute when a saved row already
        /// exists for that employee and month.
        /// </summary>
        public bool Exists;
        public decimal ServiceDays, Basic, Gross;
        public decimal LsDays, LsOpen, LsMonth, LsUsed, LsClose;
        public decimal EosRate, EosOpen, EosMonth, EosUsed, EosClose;
        public decimal TkFare; public int TkMonths;
        public decimal TkOpen, TkMonth, TkUsed, TkClose;
        /// <summary>
        /// Total provision charged for the month across leave salary, end of service and ticket.
        /// </summary>
        public decimal MonthTotal => LsMonth + EosMonth + TkMonth;
        /// <summary>
        /// Total balance carried at month end across the three provisions.
        /// </summary>
        public decimal CloseTotal => LsClose + EosClose + TkClose;
    }

    /// <summary>معطيات موظف لشهر (تُقرأ من القاعدة، والحساب في <see cref="Calc"/>).</summary>
    public sealed class Input
    {
        public DateTime? Hire, Term;
        public decimal Basic, Gross;
        public string LsBase = "basic", EosBase = "basic";
        /// <summary>
        /// Defaults only; Compute overwrites them from the EOSCalculator rule for the employee's
        /// country and category.
        /// </summary>
        public double EosDays1 = 21, EosDays2 = 30, EosChangeYears = 5;   // شرائح نهاية الخدمة (أيام/سنة)
        public double? EosDaysOverride;                                   // أيام/سنة من ملف الموظف
        public decimal LeaveDaysYear = 21;
        public bool Rate365;                                              // أجر يوم الإجازة على 365
        /// <summary>
        /// HasOpen tells "no saved previous month" apart from a saved month whose balances are
        /// zero.
        /// </summary>
        public bool HasOpen; public decimal OpenLsDays, OpenLs, OpenEos, OpenTk;
        public decimal UsedLsDays, UsedLs, UsedEos, UsedTk;
        /// <summary>
        /// When set, Calc zeroes the end-of-service and leave-day balances and stops the ticket
        /// accrual.
        /// </summary>
        public bool Settled;                                              // سُوّيت نهاية خدمته هذا الشهر
        public bool Ticket; public decimal Fare; public int TicketMonths = 24;
    }

    /// <summary>أيام الخدمة داخل الشهر (من التعيين حتى الإنهاء).</summary>
    public static int DaysInMonthServed(int y, int m, DateTime? hire, DateTime? term)
    {
        // Clamps the calendar month to the employment window and counts both end days. Example:
        // February 2024 with hire on the 10th and no termination gives 10 to 29, which is 20 days.
        // A termination date before the month start gives 0.
        var a = new DateTime(y, m, 1); var b = a.AddMonths(1).AddDays(-1);
        if (hire.HasValue && hire.Value.Date > a) a = hire.Value.Date;
        if (term.HasValue && term.Value.Date < b) b = term.Value.Date;
        return b < a ? 0 : (b - a).Days + 1;
    }

    /// <summary>سنوات الخدمة حتى تاريخ (أيام ÷ 365).</summary>
    public static double ServiceYears(DateTime? hire, DateTime asOf)
        => hire.HasValue && asOf >= hire.Value.Date ? ((asOf - hire.Value.Date).Days + 1) / 365.0 : 0;

    /// <summary>مخصصات موظف لشهر من معطياته.</summary>
    public static Row Calc(int y, int m, Input i)
    {
        // The end date is the month end, or the termination date when that is earlier. Years of
        // service are measured up to that date by ServiceYears, which counts both end days over
        // 365: hire 2020-01-01 and end 2020-12-31 gives 366 / 365, about 1.003.
        var end = new DateTime(y, m, DateTime.DaysInMonth(y, m));
        if (i.Term.HasValue && i.Term.Value.Date < end) end = i.Term.Value.Date;
        int served = DaysInMonthServed(y, m, i.Hire, i.Term);
        // Fraction of the month served, for example 20 / 29 for the February case above. It scales
        // both leave and ticket accrual.
        decimal share = (decimal)served / DateTime.DaysInMonth(y, m);
        double years = ServiceYears(i.Hire, end);
        decimal lsBasis = i.LsBase == "gross" ? i.Gross : i.Basic, eosBasis = i.EosBase == "gross" ? i.Gross : i.Basic;
        // The leave day rate is either a thirtieth of the monthly basis or the yearly basis over
        // 365. Example: basis 3000 gives 100 on the first method and about 98.63 on the second.
        decimal lsDay = i.Rate365 ? lsBasis * 12 / 365 : lsBasis / 30;
        var r = new Row { Year = y, Month = m, ServiceDays = served, Basic = i.Basic, Gross = i.Gross };

        // نهاية الخدمة: الالتزام الكامل حتى آخر الشهر
        double d1 = Math.Min(years, i.EosChangeYears), d2 = Math.Max(0, years - i.EosChangeYears);
        // A positive per-employee override multiplies all years, ignoring tiers. Otherwise years
        // up to the change point use tier 1 and years beyond it use tier 2. Example: 7 years,
        // change at 5, tiers 21 and 30 give 5 × 21 + 2 × 30 = 165 days.
        double eosDays = i.EosDaysOverride is > 0 ? years * i.EosDaysOverride.Value : d1 * i.EosDays1 + d2 * i.EosDays2;
        // Rate shown on the row: the override, or the tier in force at the end date.
        r.EosRate = (decimal)(i.EosDaysOverride is > 0 ? i.EosDaysOverride.Value : years < i.EosChangeYears ? i.EosDays1 : i.EosDays2);
        r.EosOpen = i.OpenEos;
        r.EosUsed = i.UsedEos;
        // The closing balance is the full liability to date at a day rate of the basis over 30.
        // For the 165-day example with basis 3000, that is 100 × 165 = 16500. After settlement it
        // is 0.
        r.EosClose = i.Settled ? 0 : R(eosBasis / 30 * (decimal)eosDays);
        // The charge is the change in balance plus what was paid out. Example: open 16000, close 0
        // after settlement and used 16500 give a charge of 500.
        r.EosMonth = R(r.EosClose - r.EosOpen + r.EosUsed);

        // بدل الإجازة: رصيد أيام يتدحرج من الشهر السابق
        decimal openDays = i.HasOpen ? i.OpenLsDays : 0;
        // When the previous row has an amount but no day count, as an imported Opening row does,
        // the days are rebuilt from the amount at the current day rate. Example: 2100 at 100 per
        // day gives 21 days.
        if (i.HasOpen && openDays == 0 && i.OpenLs != 0 && lsDay > 0) openDays = i.OpenLs / lsDay;
        // Days roll forward by LeaveDaysYear / 12 scaled by the share served, less days used,
        // floored at 0. Example: open 10, 21 / 12 × 1 = 1.75 accrued and 3 used give 8.75.
        r.LsDays = i.Settled ? 0 : Math.Round(Math.Max(0, openDays + i.LeaveDaysYear / 12 * share - i.UsedLsDays), 2);
        r.LsOpen = i.OpenLs;
        r.LsUsed = i.UsedLs;
        // The whole day balance is valued at this month's rate, so a salary change revalues the
        // old days too, and the difference shows up in LsMonth.
        r.LsClose = R(r.LsDays * lsDay);
        r.LsMonth = R(r.LsClose - r.LsOpen + r.LsUsed);

        // التذكرة: سعرها موزَّع على مدة الاستحقاق
        r.TkFare = i.Ticket ? i.Fare : 0;
        // Fare and months are zero for employees without a ticket entitlement.
        r.TkMonths = i.Ticket ? i.TicketMonths : 0;
        r.TkOpen = i.OpenTk;
        r.TkUsed = i.UsedTk;
        // Example: a 2400 fare over 24 months accrues 100 for a full month and 50 for half a
        // month. Nothing accrues without an entitlement, with a zero month count, or after
        // settlement.
        r.TkMonth = i.Ticket && i.TicketMonths > 0 && !i.Settled ? R(i.Fare / i.TicketMonths * share) : 0;
        // Unlike the other two provisions, the ticket balance is a running total of opening plus
        // accrual minus claims, and it is not floored at zero.
        r.TkClose = R(r.TkOpen + r.TkMonth - r.TkUsed);
        return r;
    }

    private static DataTable Employees(DateTime from, DateTime to, string emp)
    {
        var cols = ExcelImportHelper.Columns("employees");
        // Optional employee columns that are missing from the table are selected as a literal, so
        // the query still runs on databases without them.
        string C(string c, string def) => cols.Contains(c) ? "e." + c : def;
        bool ar = App.Language == 0;
        // Selects employees hired by the period end and not terminated before its start, who are
        // either active or terminated on or after the start. The basic salary prefers the current
        // salary row unless it is 0 or NULL. The allowances add the fixed salary-row allowances to
        // active employee_allowances effective on the period end, leaving out allowance type 1. A
        // non-empty emp limits the query to one employee.
        return DatabaseHelper.ExecuteQuery($@"
            SELECT e.emp_code, ISNULL(e.ee_no, N'') AS ee_no,
                   {(ar ? "ISNULL(NULLIF(e.full_name_ar, N''), e.full_name_en)" : "ISNULL(NULLIF(e.full_name_en, N''), e.full_name_ar)")} AS nm,
                   e.hire_date, e.termination_date, e.nationality_id,
                   {C("law_country", "NULL")} AS law_country, {C("worker_category", "NULL")} AS worker_category,
                   {C("eos_days_year", "NULL")} AS eos_days_year, {C("leave_days_year", "NULL")} AS leave_days_year,
                   {C("ticket_status", "NULL")} AS ticket_status, {C("ticket_entitlement", "NULL")} AS ticket_entitlement,
                   {C("family_status", "NULL")} AS family_status,
                   ISNULL(NULLIF(es.basic_salary, 0), ISNULL(e.basic_salary, 0)) AS basic,
                   ISNULL(es.housing_allowance, 0) + ISNULL(es.transport_allowance, 0) + ISNULL(es.phone_allowance, 0) + ISNULL(es.other_allowance, 0)
                   + ISNULL((SELECT SUM(amount) FROM employee_allowances ea WHERE ea.emp_id = e.emp_code AND ea.allowance_type_id <> 1
                             AND ISNULL(ea.is_active, 1) = 1 AND ISNULL(ea.is_deleted, 0) = 0
                             AND (ea.effective_from IS NULL OR ea.effective_from <= '{to:yyyy-MM-dd}') AND (ea.effective_to IS NULL OR ea.effective_to >= '{to:yyyy-MM-dd}')), 0) AS allow
              FROM employees e LEFT JOIN employee_salaries es ON es.emp_id = e.emp_code AND es.is_current = 1
             WHERE (e.hire_date IS NULL OR e.hire_date <= '{to:yyyy-MM-dd}')
               AND (e.termination_date IS NULL OR e.termination_date >= '{from:yyyy-MM-dd}')
               AND (ISNULL(e.is_active, 1) = 1 OR e.termination_date >= '{from:yyyy-MM-dd}')
               {(emp.Length > 0 ? $"AND e.emp_code = N'{S(emp)}'" : "")}
             ORDER BY e.emp_code");
    }

    /// <summary>
    /// Sums columns 1 and 2 of each result row per key in column 0, case-insensitively, so several
    /// rows for one employee add up. A blank key collects under "".
    /// </summary>
    private static Dictionary<string, (decimal Days, decimal Amt)> Used(string sql)
    {
        var d = new Dictionary<string, (decimal, decimal)>(StringComparer.OrdinalIgnoreCase);
        foreach (DataRow r in DatabaseHelper.ExecuteQuery(sql).Rows)
        {
            var k = T(r[0]);
            var v = d.TryGetValue(k, out var o) ? o : (0m, 0m);
            d[k] = (v.Item1 + D(r[1]), v.Item2 + D(r[2]));
        }
        return d;
    }

    /// <summary>
    /// A status of OneYear or TwoYears turns the ticket on. Only a blank status falls back to the
    /// entitlement flag ("1", "True" or "true"). Any other status means no ticket.
    /// </summary>
    private static bool TicketOn(DataRow e) =>
        T(e["ticket_status"]) is "OneYear" or "TwoYears" || (T(e["ticket_status"]).Length == 0 && T(e["ticket_entitlement"]) is "1" or "True" or "true");

    /// <summary>
    /// The employee's status fixes 12 or 24 months; otherwise the company setting applies.
    /// </summary>
    private static int TicketMonthsOf(DataRow e, Settings s) => T(e["ticket_status"]) switch { "OneYear" => 12, "TwoYears" => 24, _ => s.TicketMonths };

    /// <summary>يحتسب مخصصات الشهر (معاينة بلا حفظ) لكل الموظفين أو لموظف.</summary>
    public static List<Row> Compute(int y, int m, string emp)
    {
        // Preview only; nothing is written here. The month runs from its first to its last day,
        // and the dates are formatted for the SQL range filters.
        EnsureLocal();
        var s = Current();
        var from = new DateTime(y, m, 1); var to = from.AddMonths(1).AddDays(-1);
        string fs = from.ToString("yyyy-MM-dd", Inv), ts = to.ToString("yyyy-MM-dd", Inv);
        var prev = from.AddMonths(-1);
        // Previous-month rows, Opening imports included, become the opening balances. Rows are
        // ordered by employee, year and month, and Last keeps one row when an employee has
        // duplicates.
        var open = Rows($"p.prov_year = {prev.Year} AND p.prov_month = {prev.Month}").GroupBy(r => r.Emp, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Last(), StringComparer.OrdinalIgnoreCase);
        // Used only to flag rows that would overwrite an existing saved row.
        var saved = new HashSet<string>(Rows($"p.prov_year = {y} AND p.prov_month = {m}").Select(r => r.Emp), StringComparer.OrdinalIgnoreCase);
        // Leave settlements, encashments and the leave part of end-of-service calculations all
        // count as leave days and amounts used this month.
        var leave = Used($@"SELECT emp_code, ISNULL(accrued_leave_days, 0), ISNULL(accrued_leave_amount, 0) FROM leave_settlements
                            WHERE {NotDel} AND status IN (N'Approved', N'Paid') AND settle_date BETWEEN '{fs}' AND '{ts}'");
        var enc = Used($@"SELECT emp_id, ISNULL(days_encashed, 0), ISNULL(total_amount, 0) FROM leave_encashment
                          WHERE status IN (N'Approved', N'Paid') AND payroll_month BETWEEN '{fs}' AND '{ts}'");
        // The same end-of-service rows are read twice: here for the settled amount, below for
        // their leave part. Any approved or paid calculation in the month marks the employee as
        // settled.
        var eos = Used($@"SELECT emp_code, ISNULL(accrued_leave_days_total, 0), ISNULL(eos_amount, 0) FROM eos_calculations
                          WHERE {NotDel} AND status IN (N'Approved', N'Paid') AND ISNULL(end_date, calc_date) BETWEEN '{fs}' AND '{ts}'");
        var eosLeave = Used($@"SELECT emp_code, ISNULL(accrued_leave_days_total, 0), ISNULL(accrued_leave_amount, 0) FROM eos_calculations
                          WHERE {NotDel} AND status IN (N'Approved', N'Paid') AND ISNULL(end_date, calc_date) BETWEEN '{fs}' AND '{ts}'");
        // Ticket claims count as used by their claim date.
        var tk = Used($@"SELECT emp_code, ISNULL(tickets, 0), ISNULL(amount, 0) FROM air_ticket_claims
                         WHERE {NotDel} AND status IN (N'Approved', N'Paid') AND claim_date BETWEEN '{fs}' AND '{ts}'");
        // Fares are loaded once and filtered in memory for each employee.
        var fares = Fares();
        var list = new List<Row>();
        foreach (DataRow e in Employees(from, to, emp).Rows)
        {
            string code = T(e["emp_code"]);
            if (code.Length == 0) continue;
            // Years up to the month end, used only to look up the annual leave entitlement.
            double years = ServiceYears(Dt(e["hire_date"]), to);
            // A blank law country or worker category falls back to a fixed default before the rule
            // lookup.
            string country = T(e["law_country"]); if (country.Length == 0) country = "QA";
            string cat = T(e["worker_category"]); if (cat.Length == 0) cat = "Default";
            var rule = EOSCalculator.GetRule(country, cat);
            // o stays null when the employee has no saved row for the previous month, which sets
            // HasOpen false and zero openings.
            open.TryGetValue(code, out var o);
            (decimal Days, decimal Amt) U(Dictionary<string, (decimal, decimal)> d) => d.TryGetValue(code, out var v) ? v : (0m, 0m);
            // A positive eos_days_year on the employee overrides the tiers, and a positive
            // leave_days_year overrides the EOSCalculator lookup.
            var i = new Input
            {
                Hire = Dt(e["hire_date"]), Term = Dt(e["termination_date"]),
                Basic = D(e["basic"]), Gross = D(e["basic"]) + D(e["allow"]),
                LsBase = s.LsBase, EosBase = s.EosBase,
                EosDays1 = rule.EosTier1Days, EosDays2 = rule.EosTier2Days, EosChangeYears = rule.EosTierChangeYears,
                EosDaysOverride = D(e["eos_days_year"]) > 0 ? (double)D(e["eos_days_year"]) : null,
                LeaveDaysYear = D(e["leave_days_year"]) > 0 ? D(e["leave_days_year"]) : EOSCalculator.GetAnnualLeaveDays(country, years, cat),
                Rate365 = EOSCalculator.LeaveDailyRate365,
                HasOpen = o != null, OpenLsDays = o?.LsDays ?? 0, OpenLs = o?.LsClose ?? 0, OpenEos = o?.EosClose ?? 0, OpenTk = o?.TkClose ?? 0,
                UsedLsDays = U(leave).Days + U(enc).Days + U(eosLeave).Days, UsedLs = U(leave).Amt + U(enc).Amt + U(eosLeave).Amt,
                UsedEos = U(eos).Amt, Settled = eos.ContainsKey(code), UsedTk = U(tk).Amt,
                Ticket = TicketOn(e), TicketMonths = TicketMonthsOf(e, s),
            };
            // Family status "Family" selects the family fare; the lookup date is the month end.
            i.Fare = i.Ticket ? FareFor(fares, code, I(e["nationality_id"]), T(e["family_status"]) == "Family", to) : 0;
            var r = Calc(y, m, i);
            r.Emp = code; r.Ee = T(e["ee_no"]); r.Name = T(e["nm"]); r.Exists = saved.Contains(code);
            // Joins the missing-fare note and the settled note with " · ". The Trim below removes
            // the leading separator when only the settled note applies.
            r.Notes = (i.Ticket && i.Fare == 0 ? (App.Language == 0 ? "لا يوجد سعر تذكرة" : "No ticket fare") : "")
                      + (i.Settled ? (App.Language == 0 ? " · سُوّيت نهاية الخدمة" : " · EOS settled") : "");
            r.Notes = r.Notes.Trim(' ', '·');
            list.Add(r);
        }
        return list;
    }

    /// <summary>
    /// Orders rows by employee, year and month. Compute and Summary rely on that order when they
    /// take First and Last.
    /// </summary>
    private static List<Row> Rows(string where)
    {
        EnsureLocal();
        bool ar = App.Language == 0;
        var dt = DatabaseHelper.ExecuteQuery($@"SELECT p.*, ISNULL(e.ee_no, N'') AS ee_no,
                {(ar ? "ISNULL(NULLIF(e.full_name_ar, N''), e.full_name_en)" : "ISNULL(NULLIF(e.full_name_en, N''), e.full_name_ar)")} AS nm
            FROM employee_provisions p LEFT JOIN employees e ON e.emp_code = p.emp_code
            WHERE ISNULL(p.is_deleted, 0) = 0 AND {where} ORDER BY p.emp_code, p.prov_year, p.prov_month");
        return dt.Rows.Cast<DataRow>().Select(r => new Row
        {
            Emp = T(r["emp_code"]), Ee = T(r["ee_no"]), Name = T(r["nm"]), Notes = T(r["notes"]),
            Year = I(r["prov_year"]), Month = I(r["prov_month"]), Exists = true,
            ServiceDays = D(r["service_days"]), Basic = D(r["basic_salary"]), Gross = D(r["gross_salary"]),
            LsDays = D(r["ls_days"]), LsOpen = D(r["ls_open"]), LsMonth = D(r["ls_month"]), LsUsed = D(r["ls_used"]), LsClose = D(r["ls_close"]),
            EosRate = D(r["eos_rate"]), EosOpen = D(r["eos_open"]), EosMonth = D(r["eos_month"]), EosUsed = D(r["eos_used"]), EosClose = D(r["eos_close"]),
            TkFare = D(r["tk_fare"]), TkMonths = I(r["tk_months"]), TkOpen = D(r["tk_open"]), TkMonth = D(r["tk_month"]), TkUsed = D(r["tk_used"]), TkClose = D(r["tk_close"]),
        }).ToList();
    }

    /// <summary>الاحتساب المحفوظ لشهر.</summary>
    public static List<Row> LoadMonth(int y, int m) => Rows($"p.prov_year = {y} AND p.prov_month = {m}");

    /// <summary>عدد الشهور المحتسبة بعد هذا الشهر (تحتاج إعادة احتساب بعد تغييره).</summary>
    public static int LaterMonths(int y, int m)
    {
        // Months are compared as year × 100 + month, so March 2024 is 202403. Counts the distinct
        // saved months after (y, m), leaving out Opening rows.
        EnsureLocal();
        return DatabaseHelper.ExecuteScalar<int>($@"SELECT COUNT(DISTINCT prov_year * 100 + prov_month) FROM employee_provisions
            WHERE {NotDel} AND ISNULL(source, N'') <> N'Opening' AND prov_year * 100 + prov_month > {y * 100 + m}");
    }

    /// <summary>
    /// Example: employee "E5" in March 2024 gives "PV202403-E5", so each employee and month has
    /// exactly one code.
    /// </summary>
    private static string CodeOf(string emp, int y, int m) => $"PV{y}{m:D2}-{emp}";

    /// <summary>يحفظ صفوف الشهر (يستبدل المحفوظ لنفس الموظف والشهر) ويعيد عددها.</summary>
    public static int SaveMonth(SyncService? sync, List<Row> rows, string source)
    {
        // Upserts each row by its code. The source is stored on the row, and Summary and
        // LaterMonths ignore rows whose source is "Opening".
        EnsureLocal();
        int n = 0;
        foreach (var r in rows)
        {
            string code = CodeOf(r.Emp, r.Year, r.Month);
            // is_deleted = 0 revives a row that was soft-deleted earlier, and calc_date and
            // calc_by record who computed it.
            string vals = $@"emp_code = N'{S(r.Emp)}', prov_year = {r.Year}, prov_month = {r.Month}, source = N'{S(source)}',
                service_days = {F(r.ServiceDays)}, basic_salary = {F(r.Basic)}, gross_salary = {F(r.Gross)},
                ls_days = {F(r.LsDays)}, ls_open = {F(r.LsOpen)}, ls_month = {F(r.LsMonth)}, ls_used = {F(r.LsUsed)}, ls_close = {F(r.LsClose)},
                eos_rate = {F(r.EosRate)}, eos_open = {F(r.EosOpen)}, eos_month = {F(r.EosMonth)}, eos_used = {F(r.EosUsed)}, eos_close = {F(r.EosClose)},
                tk_fare = {F(r.TkFare)}, tk_months = {r.TkMonths}, tk_open = {F(r.TkOpen)}, tk_month = {F(r.TkMonth)}, tk_used = {F(r.TkUsed)}, tk_close = {F(r.TkClose)},
                calc_date = GETDATE(), calc_by = N'{S(Who)}', notes = N'{S(r.Notes)}', is_deleted = 0";
            // The existence check ignores is_deleted, so a deleted row is reused instead of
            // duplicated.
            bool isNew = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM employee_provisions WHERE code = N'{S(code)}'") == 0;
            if (isNew)
                DatabaseHelper.ExecuteNonQuery($"INSERT INTO employee_provisions (code, company_id, Iding, pc_nm) VALUES (N'{S(code)}', {Meta})");
            DatabaseHelper.ExecuteNonQuery($"UPDATE employee_provisions SET {vals} WHERE code = N'{S(code)}'");
            Push(sync, "employee_provisions", code, isNew);
            n++;
        }
        return n;
    }

    /// <summary>رصيد الفترة لكل موظف: افتتاحي أول شهر، مجموع مخصص الشهور والمستخدَم، ختامي آخر شهر.</summary>
    public static List<Row> Summary(int y1, int m1, int y2, int m2)
    {
        // Opening rows are left out, so the first month in range supplies the openings. Openings
        // come from the earliest month, closings from the latest, and charges and usage are
        // summed. Example: January opens leave at 100 and charges 50, February charges 40, so
        // LsOpen is 100, LsMonth is 90 and LsClose is February's.
        var all = Rows($"p.prov_year * 100 + p.prov_month BETWEEN {y1 * 100 + m1} AND {y2 * 100 + m2} AND ISNULL(p.source, N'') <> N'Opening'");
        return all.GroupBy(r => r.Emp, StringComparer.OrdinalIgnoreCase).Select(g =>
        {
            var first = g.First(); var last = g.Last();
            return new Row
            {
                Emp = first.Emp, Ee = last.Ee, Name = last.Name, Year = last.Year, Month = last.Month, Exists = true, Notes = last.Notes,
                ServiceDays = g.Sum(x => x.ServiceDays), Basic = last.Basic, Gross = last.Gross,
                LsDays = last.LsDays, LsOpen = first.LsOpen, LsMonth = g.Sum(x => x.LsMonth), LsUsed = g.Sum(x => x.LsUsed), LsClose = last.LsClose,
                EosRate = last.EosRate, EosOpen = first.EosOpen, EosMonth = g.Sum(x => x.EosMonth), EosUsed = g.Sum(x => x.EosUsed), EosClose = last.EosClose,
                TkFare = last.TkFare, TkMonths = last.TkMonths, TkOpen = first.TkOpen, TkMonth = g.Sum(x => x.TkMonth), TkUsed = g.Sum(x => x.TkUsed), TkClose = last.TkClose,
            };
        }).ToList();
    }

    /// <summary>مخصص الشهر المحفوظ لكل موظف (لتقرير تكلفة المشاريع).</summary>
    public static Dictionary<string, (decimal Ls, decimal Eos, decimal Tkt)> MonthAmounts(int y, int m)
        => LoadMonth(y, m).GroupBy(r => SalaryMasterReport.K(r.Emp))
            .ToDictionary(g => g.Key, g => (g.Sum(r => r.LsMonth), g.Sum(r => r.EosMonth), g.Sum(r => r.TkMonth)), StringComparer.OrdinalIgnoreCase);

    /// <summary>عند اعتماد/قفل مسير شهر: احتساب مخصصاته وحفظها إن كان الإعداد مفعّلاً.</summary>
    public static void OnPayrollApproved(SyncService? sync, int y, int m)
    {
        // Does nothing when the setting is off or the year or month is out of range. Otherwise an
        // empty employee filter computes every employee and saves the rows with source "Auto".
        if (!Current().AutoOnApprove || y < 1900 || m is < 1 or > 12) return;
        SaveMonth(sync, Compute(y, m, ""), "Auto");
    }

    // ============================================================ opening balances

    private static readonly string[] OpeningHeader = { "EE No", "LS", "EOS", "Air Ticket" };

    public static void WriteOpeningTemplate(string path)
    {
        // One row per active employee, using the EE number when present and the employee code
        // otherwise, with all three balances set to 0.
        var rows = DatabaseHelper.ExecuteQuery("SELECT emp_code, ISNULL(ee_no, N'') AS ee FROM employees WHERE is_active = 1 ORDER BY emp_code").Rows.Cast<DataRow>()
            .Select(r => new[] { T(r["ee"]).Length > 0 ? T(r["ee"]) : T(r["emp_code"]), "0", "0", "0" }).ToList();
        ExcelImportHelper.WriteTemplate(path, new[] { ("Opening", OpeningHeader, rows) });
    }

    /// <summary>يستورد الأرصدة كإقفال الشهر (y, m): صف «Opening» لكل موظف. يعيد العدد وسطور الأخطاء.</summary>
    public static (int, List<string>) ImportOpening(SyncService? sync, string path, int y, int m)
    {
        // Only closing balances are imported. Rows are saved for month (y, m) so that the month
        // after it opens from them.
        EnsureLocal();
        var missing = new List<string>();
        // Takes the first sheet that has at least one row below the header; without one, nothing
        // is imported.
        var sheet = ExcelImportHelper.ReadWorkbook(path).FirstOrDefault(x => x.Rows.Count > 1);
        if (sheet == null) return (0, missing);
        var h = sheet.Header;
        // Each column is found by header name, with aliases accepted for the EE and ticket
        // columns.
        int cEe = ExcelImportHelper.Col(h, "EE No", "EE", "emp_code", "Employee"), cLs = ExcelImportHelper.Col(h, "LS"),
            cEos = ExcelImportHelper.Col(h, "EOS"), cTk = ExcelImportHelper.Col(h, "Air Ticket", "Ticket");
        // The employee column is required; without it the import stops with a single error line.
        if (cEe < 0) { missing.Add(App.Language == 0 ? "عمود الرقم الوظيفي غير موجود" : "The EE No column is missing"); return (0, missing); }
        var byEe = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT emp_code, ISNULL(ee_no, N'') AS ee FROM employees").Rows)
        {
            // Both the employee code and the EE number map to the employee code. EE numbers are
            // added after codes, so an EE number equal to another employee's code takes over that
            // entry.
            byEe[T(r["emp_code"])] = T(r["emp_code"]);
            if (T(r["ee"]).Length > 0) byEe[T(r["ee"])] = T(r["emp_code"]);
        }
        var rows = new List<Row>();
        int line = 1;
        foreach (var x in sheet.Rows.Skip(1))
        {
            line++;
            if (ExcelImportHelper.IsBlank(x)) continue;
            var ee = ExcelImportHelper.Cell(x, cEe);
            if (!byEe.TryGetValue(ee, out var emp)) { missing.Add((App.Language == 0 ? $"سطر {line}: الرقم الوظيفي غير موجود " : $"Line {line}: unknown EE No ") + ee); continue; }
            // LsDays stays 0 here, so the next month's Calc rebuilds the day balance from LsClose.
            // Cells that are not numbers give 0.
            rows.Add(new Row
            {
                Emp = emp, Year = y, Month = m,
                LsClose = ExcelImportHelper.Num(ExcelImportHelper.Cell(x, cLs)) ?? 0,
                EosClose = ExcelImportHelper.Num(ExcelImportHelper.Cell(x, cEos)) ?? 0,
                TkClose = ExcelImportHelper.Num(ExcelImportHelper.Cell(x, cTk)) ?? 0,
            });
        }
        // Returns the number of rows saved together with the lines for unknown employees.
        return (SaveMonth(sync, rows, "Opening"), missing);
    }

    // ============================================================ air ticket fares

    public sealed class Fare
    {
        public string Code = "", Emp = "", Destination = "", Notes = "";
        public int Nationality;
        public decimal Adult, Family;
        public DateTime? From;
        public bool Active = true;
    }

    public static List<Fare> Fares()
    {
        EnsureLocal();
        // Ordered by destination, then newest effective date first.
        return DatabaseHelper.ExecuteQuery($"SELECT * FROM air_ticket_fares WHERE {NotDel} ORDER BY destination, effective_from DESC").Rows.Cast<DataRow>().Select(r => new Fare
        {
            Code = T(r["code"]), Emp = T(r["emp_code"]), Nationality = I(r["nationality_id"]), Destination = T(r["destination"]),
            Adult = D(r["adult_fare"]), Family = D(r["family_fare"]), From = Dt(r["effective_from"]), Active = T(r["is_active"]) is not ("0" or "False" or "false"),
            Notes = T(r["notes"]),
        }).ToList();
    }

    /// <summary>سعر تذكرة الموظف في تاريخ: سعره الخاص، وإلا سعر جنسيته — الأحدث سريانًا؛ سعر العائلة لمن له عائلة إن وُجد.</summary>
    public static decimal FareFor(List<Fare> fares, string emp, int nationality, bool family, DateTime asOf)
    {
        // A fare applies when it is active and has no start date or one on or before asOf. The
        // employee's own fare wins; otherwise a general fare for the nationality applies. Within
        // either group the latest start date wins, with undated fares sorting last.
        var live = fares.Where(f => f.Active && (!f.From.HasValue || f.From.Value <= asOf)).ToList();
        var f = live.Where(x => string.Equals(x.Emp, emp, StringComparison.OrdinalIgnoreCase)).OrderByDescending(x => x.From).FirstOrDefault()
                ?? live.Where(x => x.Emp.Length == 0 && nationality > 0 && x.Nationality == nationality).OrderByDescending(x => x.From).FirstOrDefault();
        // No matching fare gives 0. Family employees get the family fare only when it is positive;
        // otherwise they get the adult fare.
        return f == null ? 0 : family && f.Family > 0 ? f.Family : f.Adult;
    }

    public static void SaveFare(SyncService? sync, Fare f)
    {
        EnsureLocal();
        // An empty code means a new fare; its code is the prefix plus the current time to the
        // millisecond.
        bool isNew = f.Code.Length == 0;
        if (isNew)
        {
            f.Code = "ATF" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv);
            // A skeleton row is inserted first, and the UPDATE below fills every field for both
            // new and existing fares.
            DatabaseHelper.ExecuteNonQuery($"INSERT INTO air_ticket_fares (code, company_id, Iding, pc_nm) VALUES (N'{f.Code}', {Meta})");
        }
        // An empty employee and a nationality of 0 are stored as NULL, which marks a general fare
        // or one with no nationality.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE air_ticket_fares SET emp_code = {(f.Emp.Length > 0 ? $"N'{S(f.Emp)}'" : "NULL")},
                nationality_id = {(f.Nationality > 0 ? f.Nationality.ToString(Inv) : "NULL")}, destination = N'{S(f.Destination)}',
                adult_fare = {F(f.Adult)}, family_fare = {F(f.Family)}, effective_from = {Ds(f.From)}, is_active = {(f.Active ? 1 : 0)},
                notes = N'{S(f.Notes)}', is_deleted = 0 WHERE code = N'{S(f.Code)}'");
        Push(sync, "air_ticket_fares", f.Code, isNew);
    }

    public static void DeleteFare(SyncService? sync, string code)
    {
        // Soft delete, pushed to sync as an update.
        DatabaseHelper.ExecuteNonQuery($"UPDATE air_ticket_fares SET is_deleted = 1 WHERE code = N'{S(code)}'");
        Push(sync, "air_ticket_fares", code, false);
    }

    // ============================================================ ticket eligibility

    public sealed class Eligibility
    {
        public string Emp = "", Ee = "", Name = "", Rule = "", State = "";
        public DateTime? Hire, LastTicket, NextDue;
        public int DaysLeft;
        public decimal Fare, Balance;
    }

    /// <summary>حالة الاستحقاق من المدة وآخر تذكرة: مستحق / قريب / لم يحن، أو بلا سعر.</summary>
    public static string StateOf(decimal fare, int daysLeft, int soonDays)
        => fare <= 0 ? "NoFare" : daysLeft <= 0 ? "Due" : daysLeft <= soonDays ? "Soon" : "NotYet";

    /// <summary>
    /// Lists ticket-entitled employees employed on asOf, with the next due date, days left, the
    /// fare, and the ticket balance from saved provisions.
    /// </summary>
    public static List<Eligibility> TicketEligibility(DateTime asOf, int soonDays)
    {
        EnsureLocal();
        var s = Current();
        var fares = Fares();
        // Last ticket per employee is the latest approved or paid claim, preferring travel date
        // over claim date, on or before asOf.
        var last = DatabaseHelper.ExecuteQuery($@"SELECT emp_code, MAX(ISNULL(travel_date, claim_date)) AS d FROM air_ticket_claims
            WHERE {NotDel} AND status IN (N'Approved', N'Paid') AND ISNULL(travel_date, claim_date) <= '{asOf:yyyy-MM-dd}' GROUP BY emp_code")
            .Rows.Cast<DataRow>().ToDictionary(r => T(r["emp_code"]), r => Dt(r["d"]), StringComparer.OrdinalIgnoreCase);
        // Takes tk_close from each employee's latest saved month up to asOf's month, Opening rows
        // included. First keeps one value when that month has duplicates.
        var bal = DatabaseHelper.ExecuteQuery($@"SELECT p.emp_code, p.tk_close FROM employee_provisions p
            WHERE ISNULL(p.is_deleted, 0) = 0 AND p.prov_year * 100 + p.prov_month = (SELECT MAX(q.prov_year * 100 + q.prov_month) FROM employee_provisions q
                  WHERE q.emp_code = p.emp_code AND ISNULL(q.is_deleted, 0) = 0 AND q.prov_year * 100 + q.prov_month <= {asOf.Year * 100 + asOf.Month})")
            .Rows.Cast<DataRow>().GroupBy(r => T(r["emp_code"]), StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => D(g.First()["tk_close"]), StringComparer.OrdinalIgnoreCase);
        var list = new List<Eligibility>();
        // Passing asOf as both ends limits the list to employees employed on that day.
        foreach (DataRow e in Employees(asOf, asOf, "").Rows)
        {
            if (!TicketOn(e)) continue;
            string code = T(e["emp_code"]);
            int months = TicketMonthsOf(e, s);
            var hire = Dt(e["hire_date"]);
            var lt = last.TryGetValue(code, out var l) ? l : null;
            // Next due date is the last ticket, or else the hire date, plus the entitlement
            // months. With neither date it is null.
            var next = (lt ?? hire)?.AddMonths(months);
            var x = new Eligibility
            {
                Emp = code, Ee = T(e["ee_no"]), Name = T(e["nm"]), Hire = hire, LastTicket = lt, NextDue = next,
                Rule = months == 12 ? "OneYear" : "TwoYears",
                DaysLeft = next.HasValue ? (next.Value.Date - asOf.Date).Days : 0,
                Fare = FareFor(fares, code, I(e["nationality_id"]), T(e["family_status"]) == "Family", asOf),
                Balance = bal.TryGetValue(code, out var b) ? b : 0,
            };
            // With no fare the state is NoFare. Otherwise zero or fewer days left is Due, a count
            // within soonDays is Soon, and a larger count is NotYet. A missing due date leaves 0
            // days, so it shows as Due. Example with soonDays 30: -5 is Due, 20 is Soon, 45 is
            // NotYet.
            x.State = StateOf(x.Fare, x.DaysLeft, soonDays);
            list.Add(x);
        }
        // Most overdue first.
        return list.OrderBy(x => x.DaysLeft).ToList();
    }

    // ============================================================ ticket claims

    public sealed class Claim
    {
        /// <summary>
        /// New claims default to one ticket, payroll payment and Pending status.
        /// </summary>
        public string Code = "", Emp = "", Destination = "", PayMode = "Payroll", BonusCode = "", Status = "Pending", ApprovedBy = "", Notes = "";
        public DateTime? ClaimDate, TravelDate, PayrollMonth, ApprovedDate;
        public int Tickets = 1;
        public decimal Amount;
    }

    public static List<Claim> Claims()
    {
        EnsureLocal();
        return DatabaseHelper.ExecuteQuery($"SELECT * FROM air_ticket_claims WHERE {NotDel} ORDER BY claim_date DESC, code DESC").Rows.Cast<DataRow>().Select(r => new Claim
        {
            Code = T(r["code"]), Emp = T(r["emp_code"]), ClaimDate = Dt(r["claim_date"]), TravelDate = Dt(r["travel_date"]), Destination = T(r["destination"]),
            Tickets = I(r["tickets"]), Amount = D(r["amount"]), PayMode = T(r["pay_mode"]), PayrollMonth = Dt(r["payroll_month"]),
            BonusCode = T(r["bonus_code"]), Status = T(r["status"]), ApprovedBy = T(r["approved_by"]), ApprovedDate = Dt(r["approved_date"]), Notes = T(r["notes"]),
        }).ToList();
    }

    public static void SaveClaim(SyncService? sync, Claim c)
    {
        EnsureLocal();
        // An empty code means a new claim; its code is the prefix plus the current time to the
        // millisecond, followed by a skeleton insert and a full update.
        bool isNew = c.Code.Length == 0;
        if (isNew)
        {
            c.Code = "ATC" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv);
            DatabaseHelper.ExecuteNonQuery($"INSERT INTO air_ticket_claims (code, company_id, Iding, pc_nm) VALUES (N'{c.Code}', {Meta})");
        }
        // approved_date keeps its time of day, while the other dates are stored as dates only.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE air_ticket_claims SET emp_code = N'{S(c.Emp)}', claim_date = {Ds(c.ClaimDate)}, travel_date = {Ds(c.TravelDate)},
                destination = N'{S(c.Destination)}', tickets = {c.Tickets}, amount = {F(c.Amount)}, pay_mode = N'{S(c.PayMode)}',
                payroll_month = {Ds(c.PayrollMonth)}, bonus_code = {(c.BonusCode.Length > 0 ? $"N'{S(c.BonusCode)}'" : "NULL")}, status = N'{S(c.Status)}',
                approved_by = N'{S(c.ApprovedBy)}', approved_date = {(c.ApprovedDate.HasValue ? "'" + c.ApprovedDate.Value.ToString("yyyy-MM-dd HH:mm:ss", Inv) + "'" : "NULL")},
                notes = N'{S(c.Notes)}', is_deleted = 0 WHERE code = N'{S(c.Code)}'");
        Push(sync, "air_ticket_claims", c.Code, isNew);
    }

    public static void DeleteClaim(SyncService? sync, string code)
    {
        // Soft delete of the claim row only, pushed to sync as an update.
        DatabaseHelper.ExecuteNonQuery($"UPDATE air_ticket_claims SET is_deleted = 1 WHERE code = N'{S(code)}'");
        Push(sync, "air_ticket_claims", code, false);
    }

    /// <summary>
    /// اعتماد طلب: الدفع عبر المسير يضيف مكافأة معتمدة لشهر المسير (تُصرف مع الكشف وتصبح مدفوعة عند القفل)،
    /// والدفع النقدي يجعل الطلب مدفوعاً مباشرة.
    /// </summary>
    public static void ApproveClaim(SyncService? sync, Claim c)
    {
        // Approver and time are stamped before the payment branch, and SaveClaim at the end
        // persists them with the new status.
        c.ApprovedBy = Who; c.ApprovedDate = DateTime.Now;
        if (c.PayMode == "Payroll")
        {
            // A missing payroll month defaults to today, and the month is always set to its first
            // day.
            var pm = c.PayrollMonth ?? DateTime.Today;
            c.PayrollMonth = new DateTime(pm.Year, pm.Month, 1);
            // A bonus is created only once, so approving a claim again keeps its existing bonus
            // code.
            if (c.BonusCode.Length == 0)
            {
                c.BonusCode = "TKT" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv);
                // The bonus is inserted as Approved, non-taxable and not yet applied to payroll.
                // It is dated by the claim date (today when empty), carries the claim code as its
                // reason, and is due in the payroll month.
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO bonuses (bonus_code, emp_id, bonus_type, bonus_date, amount, reason, is_taxable, status,
                        applied_to_payroll, payroll_month, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{c.BonusCode}', N'{S(c.Emp)}', N'AirTicket', {Ds(c.ClaimDate ?? DateTime.Today)}, {F(c.Amount)}, N'{S(c.Code)}', 0, N'Approved',
                        0, {Ds(c.PayrollMonth)}, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Environment.MachineName)}')");
                ExcelImportHelper.PushRow(sync, "bonuses", $"bonus_code = N'{c.BonusCode}'", true, new Dictionary<string, object?> { ["bonus_code"] = c.BonusCode });
            }
            c.Status = "Approved";
        }
        else c.Status = "Paid";
        // Writes the status, approver and any new bonus code back to the claim row and pushes it
        // to sync.
        SaveClaim(sync, c);
    }

    /// <summary>الطلبات المصروفة مع مسير مقفل (مكافأتها صارت مدفوعة) تصبح مدفوعة.</summary>
    public static void RefreshPaidClaims(SyncService? sync)
    {
        EnsureLocal();
        // Picks approved claims whose linked bonus has reached Paid status.
        var codes = DatabaseHelper.ExecuteQuery($@"SELECT c.code FROM air_ticket_claims c JOIN bonuses b ON b.bonus_code = c.bonus_code
            WHERE ISNULL(c.is_deleted, 0) = 0 AND c.status = N'Approved' AND b.status = N'Paid'").Rows.Cast<DataRow>().Select(r => T(r["code"])).ToList();
        foreach (var code in codes)
        {
            // Each claim is updated and pushed to sync on its own.
            DatabaseHelper.ExecuteNonQuery($"UPDATE air_ticket_claims SET status = N'Paid' WHERE code = N'{S(code)}'");
            Push(sync, "air_ticket_claims", code, false);
        }
    }
}

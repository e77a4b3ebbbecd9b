/*
 * Builds an HR report for one company and one period in several stages. BuildFactsAsync runs SQL
 * through the injected query delegate and packs the results into a JSON facts document, with
 * project and department names swapped for short codes. Parse takes a language model's JSON reply,
 * checks every number in it against the facts, and decodes the codes back into names. SaveAsync,
 * HistoryAsync, LoadAsync and DeleteAsync keep reports in the ai_reports table, and ToText and
 * ToHtml render a report. Codes and _rev are reset by each BuildFactsAsync call and read later by
 * Parse, so both calls must use the same instance.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Work_Hub.Services;

/// <summary>
/// «تقرير موارد بشرية بالذكاء الاصطناعى».
///
/// الأرقام كلها يحسبها البرنامج من قاعدة البيانات: القوى العاملة والالتحاق
/// والانفصال، الغياب والتأخير لكل مشروع، الأوفر تايم، الأجازات، مسيرات
/// الرواتب، صلاحية المستندات، الطلبات المعلقة، الشواغر، قضايا الصوت الموحّد،
/// والعجز/الفائض فى المشاريع.
///
/// بعدها يكتب نموذج لغوى نصاً منظماً من هذه الحقائق فقط، ويُمرَّر النص كله
/// بفاحص أرقام: أى رقم فى الرد لا يوجد فى الحقائق يُعلَّم.
/// </summary>
public sealed class HrReportCore
{
    public const string Module = "workhub.hr_report";
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Keys understood by PeriodName and Range. Range treats any other key, including null, as
    /// last_month, while PeriodName echoes an unknown key back as its label.
    /// </summary>
    public static readonly string[] Periods = { "last_month", "this_month", "last_30_days", "last_quarter", "this_year" };

    /// <summary>
    /// Query delegate taking SQL and the number of selected columns; each returned row maps
    /// "f1".."fn" to column text, which is what F reads.
    /// </summary>
    private readonly Func<string, int, Task<List<Dictionary<string, string>>>> _q;
    /// <summary>
    /// Command delegate for INSERT and UPDATE statements; its bool result is passed straight back
    /// by SaveAsync and DeleteAsync.
    /// </summary>
    private readonly Func<string, Task<bool>> _x;
    /// <summary>
    /// Company code with single quotes already doubled at construction, so Co can wrap it in quotes
    /// without escaping it again.
    /// </summary>
    private readonly string _co;
    private readonly string _user;
    private readonly bool _ar;

    // الموظف «حىّ»: غير محذوف ومفعّل وليس انتهاءً نهائياً
    private const string LiveE = "COALESCE(e.is_deleted::text,'false') NOT IN ('1','true','t') AND COALESCE(e.is_active::text,'true') IN ('1','true','t','True') AND COALESCE(e.emp_status,'Active') IN ('Active','OnLeave','')";

    /// <summary>
    /// Null company code and user become empty strings, and arabic chooses the language for labels,
    /// name columns and the lang field in facts.
    /// </summary>
    public HrReportCore(Func<string, int, Task<List<Dictionary<string, string>>>> query,
        Func<string, Task<bool>> exec, string companyCode, bool arabic, string user)
    { _q = query; _x = exec; _co = (companyCode ?? "").Replace("'", "''"); _ar = arabic; _user = user ?? ""; }

    /// <summary>
    /// Reset to empty at the start of BuildFactsAsync; nothing shown here assigns it any other
    /// value.
    /// </summary>
    public string LastError { get; private set; } = "";

    /// <summary>كل اسم تظهره للنموذج يُبدَل بكود، وترجعه قبل العرض.</summary>
    public Dictionary<string, string> Codes { get; } = new();
    /// <summary>
    /// Reverse map from "prefix|name" to code, so the same name requested twice gets the same code.
    /// </summary>
    private readonly Dictionary<string, string> _rev = new();
    /// <summary>
    /// Picks the Arabic or English text according to the language chosen at construction.
    /// </summary>
    private string A(string ar, string en) => _ar ? ar : en;
    /// <summary>
    /// Wraps a value as a SQL string literal, doubling single quotes; null becomes ''.
    /// </summary>
    private static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
    /// <summary>
    /// Reads column i (1-based) of a row, trimmed; a missing key or null value gives "".
    /// </summary>
    private static string F(Dictionary<string, string> r, int i) => r.TryGetValue("f" + i, out var v) ? (v ?? "").Trim() : "";
    /// <summary>
    /// Parses with invariant culture and returns 0 for text that is empty or not a number, so a
    /// failed or NULL aggregate shows up as 0 in the facts.
    /// </summary>
    private static decimal Dm(string s) => decimal.TryParse(s, NumberStyles.Any, Inv, out var d) ? d : 0m;
    /// <summary>
    /// Formats a date as a quoted yyyy-MM-dd literal for comparing against date columns.
    /// </summary>
    private static string D(DateTime d) => "'" + d.ToString("yyyy-MM-dd", Inv) + "'";
    private string Co => "'" + _co + "'";
    /// <summary>
    /// Soft-delete filter for any table alias; a NULL flag counts as not deleted.
    /// </summary>
    private static string Live(string a) => "COALESCE(" + a + ".is_deleted::text,'false') NOT IN ('1','true','t')";

    /// <summary>
    /// Display name for alias a: the name in the current language first, then the other language,
    /// then the code as text.
    /// </summary>
    private string Nm(string a) => _ar ? $"COALESCE(NULLIF({a}.aname,''), {a}.ename, {a}.code::text)" : $"COALESCE(NULLIF({a}.ename,''), {a}.aname, {a}.code::text)";
    private static string Cut(string s, int n) => (s ?? "").Length > n ? s[..n] : (s ?? "");
    /// <summary>
    /// Percentage of a over b to one decimal, with 0 when b is 0. Example: 7 over 200 gives 3.5.
    /// </summary>
    private static decimal Pct(decimal a, decimal b) => b == 0 ? 0m : Math.Round(a * 100m / b, 1);
    /// <summary>
    /// Rounds to whole units, used for money amounts.
    /// </summary>
    private static decimal R0(decimal d) => Math.Round(d, 0);

    /// <summary>مؤشر اتجاه: فرق يقل عن 5٪ يعتبر «مستقراً».</summary>
    private static string Trend(decimal now, decimal prev)
        => prev == 0 ? (now == 0 ? "flat" : "up") : now > prev * 1.05m ? "up" : now < prev * 0.95m ? "down" : "flat";

    // ------------------------------------------------------------ الحقائق
    /// <summary>
    /// المشروع الحاضر لكل موظف: الموظفون الموزّعون يُحسبون فى مشروعهم
    /// الحالى، لا فى المشروع القديم.
    /// </summary>
    private string CurAssign => $@"SELECT DISTINCT ON (a.emp_code) a.emp_code::text AS emp_code, a.project_code::text AS project_code
            FROM project_manpower_assign a WHERE a.company_code::text = {Co} AND {Live("a")}
              AND COALESCE(a.start_date, CURRENT_DATE) <= CURRENT_DATE AND (a.end_date IS NULL OR a.end_date >= CURRENT_DATE)
              AND COALESCE(a.status,'Active') NOT IN ('Ended','Transferred','Cancelled','Terminated')
            ORDER BY a.emp_code, a.start_date DESC NULLS LAST";

    /// <summary>اسم مستعار يُرجَع بالاسم فى القائمة المعروضة.</summary>
    private string Code(string prefix, string name)
    {
        // Cache key joins prefix and name, so the same text used as a project and as a department
        // gets separate codes.
        var key = prefix + "|" + name;
        // A name that was already coded returns its existing code.
        if (_rev.TryGetValue(key, out var c)) return c;
        // The number is one more than the codes already issued with this prefix, so the first
        // project becomes [P1] and the second [P2]. These bracketed forms are the ones NumbersIn
        // removes before checking numbers.
        c = $"[{prefix}{Codes.Keys.Count(k => k.StartsWith("[" + prefix)) + 1}]";
        // Both directions are stored: Codes feeds Decode and Parse, and _rev feeds later calls to
        // Code.
        _rev[key] = c; Codes[c] = name; return c;
    }

    /// <summary>يرجع الأكواد أسماءً، وبالأطول أولاً حتى لا يُكسَر اسم داخل اسم.</summary>
    public string Decode(string text)
    {
        var r = text ?? "";
        // Replaces longer codes before shorter ones, so [P12] is handled as one code before [P1]
        // is tried.
        foreach (var kv in Codes.OrderByDescending(k => k.Key.Length))
            r = r.Replace(kv.Key, kv.Value);
        return r;
    }

    public string PeriodName(string k) => k switch
    {
        "last_month" => A("الشهر الماضى", "Last month"),
        "this_month" => A("هذا الشهر حتى اليوم", "This month to date"),
        "last_30_days" => A("آخر 30 يوماً", "Last 30 days"),
        "last_quarter" => A("الربع الماضى", "Last quarter"),
        "this_year" => A("هذا العام حتى اليوم", "This year to date"),
        _ => k
    };

    /// <summary>
    /// Returns an inclusive from/to pair that ends today, except for last_month and last_quarter,
    /// which are whole past months.
    /// </summary>
    public (DateTime from, DateTime to) Range(string k)
    {
        var today = DateTime.Today;
        var monthStart = new DateTime(today.Year, today.Month, 1);
        return k switch
        {
            "this_month" => (monthStart, today),
            "last_30_days" => (today.AddDays(-29), today),
            "last_quarter" => NewQ(today),
            "this_year" => (new DateTime(today.Year, 1, 1), today),
            _ => (monthStart.AddMonths(-1), monthStart.AddDays(-1)) // last_month
        };
        static (DateTime, DateTime) NewQ(DateTime t)
        {
            // Finds the first month of the current quarter and steps back three months. Example:
            // in month 5, (5-1)/3*3+1 = 4, minus three gives month 1, and the range ends the day
            // before month 4 starts.
            var qStart = new DateTime(t.Year, ((t.Month - 1) / 3) * 3 + 1, 1).AddMonths(-3);
            return (qStart, qStart.AddMonths(3).AddDays(-1));
        }
    }

    /// <summary>
    /// Turns a null result from the query delegate into an empty list, so callers can use Count and
    /// Select directly.
    /// </summary>
    private async Task<List<Dictionary<string, string>>> Rows(string sql, int n)
        => await _q(sql, n) ?? new List<Dictionary<string, string>>();

    /// <summary>
    /// First row or null. Callers treat null as "skip this section".
    /// </summary>
    private async Task<Dictionary<string, string>?> One(string sql, int n)
    {
        var r = await _q(sql, n);
        return r != null && r.Count > 0 ? r[0] : null;
    }

    /// <summary>يبنى كل حقائق الفترة بصيغة رقمية جاهزة سلفاً.</summary>
    public async Task<(string? json, string period, string err)> BuildFactsAsync(string periodKey)
    {
        LastError = "";
        // Codes are rebuilt for every facts build, so codes from an earlier period never leak into
        // this one.
        Codes.Clear(); _rev.Clear();
        var (from, to) = Range(periodKey);
        // Day count includes both ends. The comparison period has the same length and ends the day
        // before from. Example: a 30-day period gives pf = from minus 30 and pt = from minus 1.
        var days = (int)(to - from).TotalDays + 1;
        var pf = from.AddDays(-days); var pt = from.AddDays(-1);
        var label = $"{PeriodName(periodKey)} ({from:yyyy-MM-dd} → {to:yyyy-MM-dd})";
        var f = new Dictionary<string, object> { ["lang"] = _ar ? "ar" : "en", ["period"] = label, ["days"] = days };
        int sections = 0;
        // Counts the sections that actually got data; if none did, the method returns an error
        // instead of JSON.
        void Set(string k, object v) { f[k] = v; sections++; }

        // 1) القوى العاملة — الثبات والالتحاق والانفصال
        var head = await One($@"SELECT COUNT(*)::text FROM employees e WHERE e.company_code::text = {Co} AND {LiveE}", 1);
        // Join and leave counts for the current and the previous period, filtered only by soft
        // delete and not by LiveE, so employees who have since left are still counted.
        var turn = await One($@"SELECT SUM(CASE WHEN e.hire_date BETWEEN {D(from)} AND {D(to)} THEN 1 ELSE 0 END)::text,
                        SUM(CASE WHEN e.termination_date BETWEEN {D(from)} AND {D(to)} THEN 1 ELSE 0 END)::text,
                        SUM(CASE WHEN e.hire_date BETWEEN {D(pf)} AND {D(pt)} THEN 1 ELSE 0 END)::text,
                        SUM(CASE WHEN e.termination_date BETWEEN {D(pf)} AND {D(pt)} THEN 1 ELSE 0 END)::text
                    FROM employees e WHERE e.company_code::text = {Co} AND {Live("e")}", 4);
        // Headcount of the six largest departments; an employee whose department does not match
        // gets '-'.
        var depts = await Rows($@"SELECT COALESCE({Nm("d")}, '-'), COUNT(*)::text FROM employees e LEFT JOIN departments d ON d.company_code::text = e.company_code::text AND d.code::text = e.dept_id::text
                    WHERE e.company_code::text = {Co} AND {LiveE} GROUP BY 1 ORDER BY COUNT(*) DESC LIMIT 6", 2);
        if (head != null && turn != null)
            Set("workforce", new
            {
                headcount = Dm(F(head, 1)),
                joined = Dm(F(turn, 1)), left = Dm(F(turn, 2)),
                prev_joined = Dm(F(turn, 3)), prev_left = Dm(F(turn, 4)),
                net = Dm(F(turn, 1)) - Dm(F(turn, 2)),
                turnover_pct = Pct(Dm(F(turn, 2)), Dm(F(head, 1))),
                by_dept = depts.Select(r => new { dept = Code("D", F(r, 1)), count = Dm(F(r, 2)) })
            });

        // 2) الحضور — نسبة الغياب والتأخير، والمشاريع الأعلى غياباً
        var att = $"FROM daily_attendance a WHERE a.company_code::text = {Co} AND {Live("a")}";
        // Per-range attendance totals: records, absences, late records (status Late or any late
        // minutes), and total late minutes.
        async Task<Dictionary<string, string>?> Att(DateTime a, DateTime b) => await One($@"SELECT COUNT(*)::text, SUM(CASE WHEN a.status='Absent' THEN 1 ELSE 0 END)::text,
                        SUM(CASE WHEN a.status='Late' OR COALESCE(a.late_minutes,0)>0 THEN 1 ELSE 0 END)::text, COALESCE(SUM(COALESCE(a.late_minutes,0)),0)::text
                    {att} AND a.attendance_date BETWEEN {D(a)} AND {D(b)}", 4);
        var a_cur = await Att(from, to); var a_prev = await Att(pf, pt);
        // The attendance section is added only when the current period has at least one attendance
        // record.
        if (a_cur != null && Dm(F(a_cur, 1)) > 0)
        {
            decimal recs = Dm(F(a_cur, 1));
            decimal absc = Dm(F(a_cur, 2));
            // Previous absence rate, or 0 when the previous-period query returned no row.
            decimal pres = a_prev == null ? 0 : Pct(Dm(F(a_prev, 2)), Dm(F(a_prev, 1)));
            // Absence by the employee's current project, as found through CurAssign, not the
            // project of the day. HAVING COUNT >= 20 drops projects with too few records, and the
            // rest are ranked by absence ratio.
            var byProj = await Rows($@"SELECT COALESCE({Nm("pr")}, '-'), COUNT(*)::text, SUM(CASE WHEN a.status='Absent' THEN 1 ELSE 0 END)::text
                        FROM daily_attendance a LEFT JOIN ({CurAssign}) ca ON ca.emp_code = a.emp_id::text
                        LEFT JOIN projects pr ON pr.company_code::text = a.company_code::text AND pr.code::text = ca.project_code
                        WHERE a.company_code::text = {Co} AND {Live("a")} AND a.attendance_date BETWEEN {D(from)} AND {D(to)}
                        GROUP BY 1 HAVING COUNT(*) >= 20 ORDER BY SUM(CASE WHEN a.status='Absent' THEN 1 ELSE 0 END)::numeric / COUNT(*) DESC LIMIT 5", 3);
            Set("attendance", new
            {
                records = recs, absences = absc, absence_pct = Pct(absc, recs),
                prev_absence_pct = pres, absence_trend = Trend(Pct(absc, recs), pres),
                lates = Dm(F(a_cur, 3)), late_minutes = Dm(F(a_cur, 4)), prev_lates = a_prev == null ? 0 : Dm(F(a_prev, 3)),
                by_project = byProj.Select(r => new { project = Code("P", F(r, 1)), records = Dm(F(r, 2)), absence_pct = Pct(Dm(F(r, 3)), Dm(F(r, 2))) })
            });
        }

        // 3) الأوفر تايم المعتمد ومقارنته بالفترة السابقة
        {
            // Totals of approved overtime hours and amount plus distinct employees for a date
            // range.
            async Task<Dictionary<string, string>?> Ot(DateTime a, DateTime b) => await One($@"SELECT COALESCE(SUM(o.total_hours),0)::text, COALESCE(SUM(o.ot_amount),0)::text, COUNT(DISTINCT o.emp_id)::text
                    FROM overtime_entries o WHERE o.company_code::text = {Co} AND {Live("o")} AND o.status = 'Approved' AND o.ot_date BETWEEN {D(a)} AND {D(b)}", 3);
            var o_cur = await Ot(from, to); var o_prev = await Ot(pf, pt);
            // Pending overtime is counted with no date filter, so it reflects the whole open queue
            // and not just this period.
            var pend = await One($"SELECT COUNT(*)::text FROM overtime_entries o WHERE o.company_code::text = {Co} AND {Live("o")} AND o.status = 'Pending'", 1);
            if (o_cur != null)
            {
                // The five projects with the most approved overtime hours in the period, grouped
                // by current assignment.
                var byOvPrj = await Rows($@"SELECT COALESCE({Nm("pr")}, '-'), COALESCE(SUM(o.total_hours),0)::text, COALESCE(SUM(o.ot_amount),0)::text
                        FROM overtime_entries o LEFT JOIN ({CurAssign}) ca ON ca.emp_code = o.emp_id::text
                        LEFT JOIN projects pr ON pr.company_code::text = o.company_code::text AND pr.code::text = ca.project_code
                        WHERE o.company_code::text = {Co} AND {Live("o")} AND o.status = 'Approved' AND o.ot_date BETWEEN {D(from)} AND {D(to)}
                        GROUP BY 1 ORDER BY SUM(o.total_hours) DESC LIMIT 5", 3);
                decimal cur = Dm(F(o_cur, 1)); decimal prev = o_prev == null ? 0 : Dm(F(o_prev, 1));
                Set("overtime", new
                {
                    hours = cur, amount = R0(Dm(F(o_cur, 2))), employees = Dm(F(o_cur, 3)),
                    prev_hours = prev, prev_amount = o_prev == null ? 0 : R0(Dm(F(o_prev, 2))),
                    trend = Trend(cur, prev), pending_requests = pend == null ? 0 : Dm(F(pend, 1)),
                    by_project = byOvPrj.Select(r => new { project = Code("P", F(r, 1)), hours = Dm(F(r, 2)), amount = R0(Dm(F(r, 3))) })
                });
            }
        }

        // 5) الأجازات المعتمدة والمعلقة
        var lv = await One($@"SELECT COUNT(*)::text, COALESCE(SUM(GREATEST(0, LEAST(l.end_date, {D(to)}::date) - GREATEST(l.start_date, {D(from)}::date) + 1)),0)::text, COUNT(DISTINCT l.emp_id)::text
                    FROM leave_requests l WHERE l.company_code::text = {Co} AND {Live("l")} AND l.status = 'Approved' AND l.start_date <= {D(to)} AND l.end_date >= {D(from)}", 3);
        // Pending leave is counted regardless of dates.
        var lvPend = await One($"SELECT COUNT(*)::text FROM leave_requests l WHERE l.company_code::text = {Co} AND {Live("l")} AND l.status = 'Pending'", 1);
        // Leave days per type, top five; type names go into the facts as plain text and are not
        // replaced with codes.
        var byType = await Rows($@"SELECT COALESCE({Nm("t")}, '-'), COALESCE(SUM(GREATEST(0, LEAST(l.end_date, {D(to)}::date) - GREATEST(l.start_date, {D(from)}::date) + 1)),0)::text
                    FROM leave_requests l LEFT JOIN leave_types t ON t.company_code::text = l.company_code::text AND t.code::text = l.leave_type_id::text
                    WHERE l.company_code::text = {Co} AND {Live("l")} AND l.status = 'Approved' AND l.start_date <= {D(to)} AND l.end_date >= {D(from)} GROUP BY 1 ORDER BY 2 DESC LIMIT 5", 2);
        if (lv != null)
            Set("leave", new
            {
                requests = Dm(F(lv, 1)), days = Dm(F(lv, 2)), employees = Dm(F(lv, 3)),
                pending_requests = lvPend == null ? 0 : Dm(F(lvPend, 1)),
                by_type = byType.Select(r => new { type = F(r, 1), days = Dm(F(r, 2)) })
            });

        // 6) الرواتب — مقارنة آخر مسيرين
        var pays = await Rows($@"SELECT COALESCE(pay_period_id::text,''), COALESCE(total_employees,0)::text, COALESCE(total_net,0)::text, COALESCE(status,'')
                    FROM payroll_runs x WHERE x.company_code::text = {Co} AND {Live("x")} ORDER BY x.pay_period_id DESC NULLS LAST, x.modified_at DESC LIMIT 2", 4);
        if (pays.Count > 0)
        {
            decimal cur = R0(Dm(F(pays[0], 3)));
            // With only one run, previous is null and change and change_pct are 0.
            decimal prev = pays.Count > 1 ? R0(Dm(F(pays[1], 3))) : 0;
            Set("payroll", new
            {
                current = new { period = F(pays[0], 1), employees = Dm(F(pays[0], 2)), net = cur, status = F(pays[0], 4) },
                previous = pays.Count > 1 ? new { period = F(pays[1], 1), employees = Dm(F(pays[1], 2)), net = prev, status = F(pays[1], 4) } : null,
                change = pays.Count > 1 ? cur - prev : 0m,
                change_pct = pays.Count > 1 ? Pct(cur - prev, prev) : 0m
            });
        }

        // 7) المستندات التى قاربت الانتهاء وانتهت — وفق ما تمسكه ملفات الموظفين
        string Doc(string col, string key) => $@"SELECT {Q(key)}, SUM(CASE WHEN e.{col} < CURRENT_DATE THEN 1 ELSE 0 END)::text, SUM(CASE WHEN e.{col} BETWEEN CURRENT_DATE AND CURRENT_DATE + 30 THEN 1 ELSE 0 END)::text
                    FROM employees e WHERE e.company_code::text = {Co} AND {LiveE} AND e.{col} IS NOT NULL";
        // The four kinds are joined with UNION ALL, so each kind returns its own row.
        var docs = await _q(Doc("national_id_expiry", "national_id") + " UNION ALL " + Doc("passport_expiry", "passport")
            + " UNION ALL " + Doc("health_card_expiry", "health_card") + " UNION ALL " + Doc("prof_license_expiry", "professional_licence"), 3);
        // Open and overdue government-relations transactions, with no date filter.
        var ctr = await One($@"SELECT SUM(CASE WHEN t.status IN ('Open','InProgress','OnHold') THEN 1 ELSE 0 END)::text, SUM(CASE WHEN t.status IN ('Open','InProgress','OnHold') AND t.due_date < CURRENT_DATE THEN 1 ELSE 0 END)::text
                    FROM pro_transactions t WHERE t.company_code::text = {Co} AND {Live("t")}", 2);
        // The compliance section depends only on the document query; missing transaction counts
        // fall back to 0.
        if (docs != null)
            Set("compliance", new
            {
                documents = docs.Select(r => new { kind = F(r, 1), expired = Dm(F(r, 2)), expiring_30d = Dm(F(r, 3)) }),
                total_expired = docs.Sum(r => Dm(F(r, 2))), total_expiring_30d = docs.Sum(r => Dm(F(r, 3))),
                pro_open = ctr == null ? 0 : Dm(F(ctr, 1)), pro_overdue = ctr == null ? 0 : Dm(F(ctr, 2))
            });

        // 8) طلبات الخدمة الذاتية وطلبات تحويل المشروع المعلقة
        var pe = await One($@"SELECT (SELECT COUNT(*) FROM request_instances x WHERE x.company_code::text = {Co} AND {Live("x")} AND x.status = 'Pending')::text,
                    (SELECT COUNT(*) FROM project_transfer_requests x WHERE x.company_code::text = {Co} AND {Live("x")} AND x.status = 'Pending')::text", 2);
        if (pe != null)
            Set("requests", new { service_pending = Dm(F(pe, 1)), transfer_pending = Dm(F(pe, 2)) });

        // 9) الشواغر المفتوحة والمتقدمون لها
        var vac = await One($@"SELECT COUNT(*)::text, COALESCE(SUM(COALESCE(p.vacancies,0)),0)::text,
                    (SELECT COUNT(*) FROM job_applications a JOIN job_postings p2 ON p2.company_code::text = a.company_code::text AND p2.posting_code::text = a.posting_id::text
                       WHERE a.company_code::text = {Co} AND COALESCE(p2.status,'') NOT IN ('Cancelled','Closed','Filled'))::text
                    FROM job_postings p WHERE p.company_code::text = {Co} AND {Live("p")} AND COALESCE(p.status,'') NOT IN ('Cancelled','Closed','Filled')", 3);
        // Recruitment is reported only when at least one posting is open.
        if (vac != null && Dm(F(vac, 1)) > 0)
            Set("recruitment", new { open_positions = Dm(F(vac, 1)), head_count = Dm(F(vac, 2)), candidates = Dm(F(vac, 3)) });

        // 10) قضايا الصوت الموحّد — شكاوى العمال والمقترحات خلال الفترة، ورأى الذكاء الاصطناعى فيها
        var cases = await One($@"SELECT SUM(CASE WHEN c.kind = 'Complaint' THEN 1 ELSE 0 END)::text, SUM(CASE WHEN c.kind <> 'Complaint' THEN 1 ELSE 0 END)::text,
                        (SELECT COUNT(*) FROM ev_cases x WHERE x.company_code = {Co} AND {Live("x")} AND x.status IN ('New','InReview'))::text
                    FROM ev_cases c WHERE c.company_code = {Co} AND {Live("c")} AND c.created_at::date BETWEEN {D(from)} AND {D(to)}", 3);
        if (cases != null)
        {
            // AI analysis rows for cases created in the period; sentiment, urgency and
            // '|'-separated themes come back as text.
            var ai = await Rows($@"SELECT COALESCE(a.sentiment,''), COALESCE(a.urgency,''), COALESCE(a.themes,'') FROM ev_case_ai a JOIN ev_cases c ON c.company_code = a.company_code AND c.code = a.case_code
                        WHERE a.company_code = {Co} AND {Live("c")} AND c.created_at::date BETWEEN {D(from)} AND {D(to)}", 3);
            // Themes are split on '|', trimmed, grouped without regard to case, and the five most
            // frequent are kept with their counts.
            var themes = ai.SelectMany(r => F(r, 3).Split('|').Select(z => z.Trim()).Where(z => z.Length > 0))
                .GroupBy(z => z, StringComparer.OrdinalIgnoreCase).OrderByDescending(g => g.Count()).Take(5).Select(g => new { theme = g.Key, count = g.Count() }).ToList();
            Set("voice", new
            {
                complaints = Dm(F(cases, 1)), feedback = Dm(F(cases, 2)), open = Dm(F(cases, 3)),
                analysed = ai.Count, negative = ai.Count(x => F(x, 1) == "negative"), high_urgency = ai.Count(x => F(x, 2) == "high"), top_themes = themes
            });
        }

        // 11) المشاريع — العجز والفائض ضد الخطة، من الأكبر إلى الأصغر
        var prj = await Rows($@"SELECT COALESCE({Nm("pr")}, pl.project_code::text), COALESCE(SUM(pl.headcount),0)::text,
                        (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.company_code::text = pl.company_code::text AND a.project_code::text = pl.project_code::text AND {Live("a")}
                           AND COALESCE(a.start_date, CURRENT_DATE) <= CURRENT_DATE AND (a.end_date IS NULL OR a.end_date >= CURRENT_DATE)
                           AND COALESCE(a.status,'Active') NOT IN ('Ended','Transferred','Cancelled','Terminated'))::text
                    FROM project_manpower_plan pl LEFT JOIN projects pr ON pr.company_code::text = pl.company_code::text AND pr.code::text = pl.project_code::text
                    WHERE pl.company_code::text = {Co} AND {Live("pl")} GROUP BY 1, pl.project_code, pl.company_code", 3);
        if (prj.Count > 0)
        {
            // Tuple list with name, plan and actual, used for the totals and the ranking.
            var rows = prj.Select(r => (name: F(r, 1), plan: Dm(F(r, 2)), act: Dm(F(r, 3)))).ToList();
            Set("projects", new
            {
                count = rows.Count, plan = rows.Sum(r => r.plan), actual = rows.Sum(r => r.act),
                shortfall = rows.Sum(r => r.act - r.plan),
                biggest = rows.Where(r => r.act != r.plan).OrderByDescending(r => Math.Abs(r.act - r.plan)).Take(5)
                    .Select(r => new { project = Code("P", r.name), plan = r.plan, actual = r.act, variance = r.act - r.plan })
            });
        }

        if (sections == 0) return (null, label, A("تعذّرت قراءة بيانات الفترة.", "Could not read the data for the period."));
        // Serialized with the relaxed encoder so Arabic text stays readable in the JSON sent to
        // the model and stored with the report.
        return (JsonSerializer.Serialize(f, Js), label, "");
    }

    // ------------------------------------------------------------ النموذج والفحص
    public sealed class Report
    {
        /// <summary>
        /// Code, CreatedAt and CreatedBy are filled only by SaveAsync or LoadAsync.
        /// </summary>
        public string Title = "", Summary = "", Period = "", Code = "", CreatedAt = "", CreatedBy = "";
        /// <summary>
        /// Each section is a heading plus its bullet points, in the order the model gave them.
        /// </summary>
        public List<(string Heading, List<string> Points)> Sections = new();
        /// <summary>
        /// Unverified holds the text of numbers found in the report that did not match any fact.
        /// </summary>
        public List<string> Risks = new(), Recommendations = new(), Unverified = new();
    }

    /// <summary>
    /// Returns null when the reply has no JSON object, has neither a summary nor any sections, or
    /// fails to parse.
    /// </summary>
    public Report? Parse(string modelText, string factsJson, string periodLabel)
    {
        try
        {
            var t = modelText ?? "";
            // Takes the text from the first '{' to the last '}', so prose or code fences around
            // the JSON are ignored.
            int a = t.IndexOf('{'), b = t.LastIndexOf('}');
            if (a < 0 || b <= a) return null;
            using var doc = JsonDocument.Parse(t[a..(b + 1)]);
            var root = doc.RootElement;

            // Reads a string property trimmed; a missing property or one that is not a string
            // gives "".
            string Str(JsonElement e, string n) => e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.String ? (v.GetString() ?? "").Trim() : "";
            // Collects only non-empty string items; numbers, objects and blank strings in the
            // array are skipped.
            List<string> Arr(JsonElement e, string n)
            {
                var o = new List<string>();
                if (e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.Array)
                    foreach (var x in v.EnumerateArray()) if (x.ValueKind == JsonValueKind.String && (x.GetString() ?? "").Trim().Length > 0) o.Add(x.GetString()!.Trim());
                return o;
            }

            // The period label comes from the caller, not from the model.
            var rep = new Report { Title = Str(root, "title"), Summary = Str(root, "summary"), Period = periodLabel,
                Risks = Arr(root, "risks"), Recommendations = Arr(root, "recommendations") };
            if (root.TryGetProperty("sections", out var secs) && secs.ValueKind == JsonValueKind.Array)
                foreach (var s in secs.EnumerateArray())
                    if (s.ValueKind == JsonValueKind.Object) rep.Sections.Add((Str(s, "heading"), Arr(s, "points")));
            // A reply with only a title, risks or recommendations is rejected.
            if (rep.Summary.Length == 0 && rep.Sections.Count == 0) return null;

            // ---------------- فحص الأرقام: لب الدقة
            var known = KnownNumbers(factsJson);
            // Every visible text field is checked: title, summary, headings, points, risks and
            // recommendations.
            var all = new List<string> { rep.Title, rep.Summary };
            foreach (var s in rep.Sections) { all.Add(s.Heading); all.AddRange(s.Points); }
            all.AddRange(rep.Risks); all.AddRange(rep.Recommendations);
            // The check runs on the coded text, before Decode, so digits inside real project or
            // department names are not flagged. Repeated texts are listed once and the list stops
            // at 30.
            rep.Unverified = all
                .SelectMany(NumbersIn)
                .Where(n => !Known(known, n.Value))
                .Select(n => n.Text).Distinct().Take(30).ToList();

            // فك الأسماء المستعارة قبل العرض والحفظ (مشاريع وأقسام)
            rep.Title = Decode(rep.Title); rep.Summary = Decode(rep.Summary);
            rep.Sections = rep.Sections.Select(x => (Decode(x.Heading), x.Points.Select(Decode).ToList())).ToList();
            rep.Risks = rep.Risks.Select(Decode).ToList();
            rep.Recommendations = rep.Recommendations.Select(Decode).ToList();
            // A title is supplied only when the model gave none.
            if (rep.Title.Length == 0) rep.Title = A("تقرير الموارد البشرية", "HR report");
            return rep;
        }
        catch { return null; }
    }

    /// <summary>يحوّل الأرقام المشرقية إلى لاتينية.</summary>
    private static string Latin(string s)
    {
        // Maps Arabic-Indic and Extended Arabic-Indic digits to 0-9, and the Arabic thousands and
        // decimal separators to ',' and '.', so the number regex and the invariant parse can read
        // them.
        var sb = new StringBuilder(s.Length);
        foreach (var c in s)
            sb.Append(c switch
            {
                >= '\u0660' and <= '\u0669' => (char)('0' + (c - '\u0660')),
                >= '\u06F0' and <= '\u06F9' => (char)('0' + (c - '\u06F0')),
                '\u066C' => ',', '\u066B' => '.', _ => c
            });
        return sb.ToString();
    }
    /// <summary>
    /// The first branch matches comma-grouped numbers such as 1,250.5; the second matches plain
    /// numbers. The lookbehind skips digits right after a letter, digit, underscore or '['.
    /// </summary>
    private static readonly Regex Num = new(@"(?<![\w\[])-?\d{1,3}(?:,\d{3})+(?:\.\d+)?|(?<![\w\[])-?\d+(?:\.\d+)?", RegexOptions.Compiled);
    public static IEnumerable<(string Text, decimal Value)> NumbersIn(string text)
    {
        // Codes such as [P3] are blanked before matching, so their digits are not read as numbers.
        var t = Regex.Replace(Latin(text ?? ""), @"\[[A-Z]\d+\]", " ");
        foreach (Match m in Num.Matches(t))
            if (decimal.TryParse(m.Value.Replace(",", ""), NumberStyles.Any, Inv, out var v))
                yield return (m.Value, v);
    }

    /// <summary>
    /// يجمع كل الأرقام الواردة فى الحقائق، ومنها الأرقام داخل النصوص.
    /// </summary>
    private static HashSet<decimal> KnownNumbers(string factsJson)
    {
        // The set holds every number the model is allowed to use.
        var set = new HashSet<decimal>();
        try
        {
            // If the facts JSON cannot be parsed, the empty catch leaves the set empty and every
            // number in the report ends up unverified.
            using var doc = JsonDocument.Parse(factsJson);
            void Walk(JsonElement e)
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.Number:
                        // Numbers that do not fit in a decimal are skipped.
                        if (e.TryGetDecimal(out var d)) set.Add(d);
                        break;
                    case JsonValueKind.String:
                        // Numbers inside strings, such as the dates in the period label or numbers
                        // in names, also count as known.
                        foreach (var (_, v) in NumbersIn(e.GetString() ?? "")) set.Add(v);
                        break;
                    case JsonValueKind.Object:
                        foreach (var p in e.EnumerateObject()) Walk(p.Value);
                        break;
                    case JsonValueKind.Array:
                        foreach (var p in e.EnumerateArray()) Walk(p);
                        break;
                }
            }
            Walk(doc.RootElement);
        }
        catch { }
        return set;
    }

    /// <summary>يعتمد الرقم إن طابق حقيقة أو قيمتها المطلقة أو تدويرها، فلا يُحسب نص سليم خطأً لمجرد تدوير خانة.</summary>
    private static bool Known(HashSet<decimal> known, decimal v)
        => known.Contains(v) || known.Contains(Math.Abs(v)) || known.Contains(-v)
           || known.Any(k => Math.Round(k, 1) == v || Math.Round(k, 0) == v || Math.Round(Math.Abs(k), 1) == Math.Abs(v));

    // ------------------------------------------------------------ الحفظ والسجل
    private sealed class Stored
    {
        /// <summary>
        /// Lowercase property names match the JSON keys written by SaveAsync and read by LoadAsync;
        /// renaming a property would break reading reports already stored.
        /// </summary>
        public string title { get; set; } = "";
        public string summary { get; set; } = "";
        public string period { get; set; } = "";
        public List<Sec> sections { get; set; } = new();
        public List<string> risks { get; set; } = new();
        public List<string> recommendations { get; set; } = new();
        public List<string> unverified { get; set; } = new();
    }
    private sealed class Sec { public string heading { get; set; } = ""; public List<string> points { get; set; } = new(); }

    /// <summary>
    /// Returns the generated code even when the insert fails; ok says whether it was stored.
    /// </summary>
    public async Task<(bool ok, string code)> SaveAsync(Report r, string periodKey, string factsJson)
    {
        var (from, to) = Range(periodKey);
        // Code from the local clock to the second, with the prefix AIR-.
        string code = "AIR-" + DateTime.Now.ToString("yyyyMMddHHmmss", Inv);
        var stored = new Stored
        {
            title = r.Title, summary = r.Summary, period = r.Period,
            sections = r.Sections.Select(s => new Sec { heading = s.Heading, points = s.Points }).ToList(),
            risks = r.Risks, recommendations = r.Recommendations, unverified = r.Unverified
        };
        // Title is cut to 300 characters and the unverified list, joined with " · ", to 1000. The
        // stored JSON and the facts are saved so the report can be reopened later without
        // rebuilding it.
        var sql = $@"INSERT INTO ai_reports (company_code, code, kind, period_key, period_from, period_to, lang, title, report_json, facts_json, unverified, created_at, created_by)
                VALUES ({Co}, {Q(code)}, 'hr', {Q(periodKey)}, {D(from)}, {D(to)}, {Q(_ar ? "ar" : "en")}, {Q(Cut(r.Title, 300))}, {Q(JsonSerializer.Serialize(stored, Js))}, {Q(factsJson)},
                        {Q(Cut(string.Join(" · ", r.Unverified), 1000))}, NOW(), {Q(_user)})";
        bool ok = await _x(sql);
        // Report metadata is set only after a successful insert.
        if (ok) { r.Code = code; r.CreatedBy = _user; r.CreatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm", Inv); }
        return (ok, code);
    }

    public sealed class Item
    {
        public string Code = "", Title = "", Period = "", CreatedAt = "", CreatedBy = "";
        public int Unverified;
    }

    /// <summary>
    /// The latest 100 live HR reports for the company, newest id first; returns null when the query
    /// delegate returns null.
    /// </summary>
    public async Task<List<Item>?> HistoryAsync()
    {
        var rows = await _q($@"SELECT code, COALESCE(title,''), COALESCE(period_from::text,'') || ' → ' || COALESCE(period_to::text,''), COALESCE(to_char(created_at,'YYYY-MM-DD HH24:MI'),''),
                    COALESCE(created_by,''), COALESCE(unverified,'')
                FROM ai_reports x WHERE x.company_code = {Co} AND x.kind = 'hr' AND {Live("x")} ORDER BY x.id DESC LIMIT 100", 6);
        return rows?.Select(x =>
        {
            var uv = F(x, 6);
            return new Item { Code = F(x, 1), Title = F(x, 2), Period = F(x, 3), CreatedAt = F(x, 4), CreatedBy = F(x, 5),
                Unverified = uv.Length == 0 ? 0 : uv.Split(" · ").Length };
        }).ToList();
    }

    /// <summary>
    /// Looks up by company and code only and rebuilds the Report from report_json; the number check
    /// is not run again.
    /// </summary>
    public async Task<Report?> LoadAsync(string code)
    {
        var rows = await _q($"SELECT COALESCE(report_json,''), COALESCE(to_char(created_at,'YYYY-MM-DD HH24:MI'),''), COALESCE(created_by,'') FROM ai_reports WHERE company_code = {Co} AND code = {Q(code)} LIMIT 1", 3);
        if (rows == null || rows.Count == 0) return null;
        try
        {
            // Deserialized with default options, which read property names case-sensitively and so
            // depend on the lowercase names in Stored.
            var s = JsonSerializer.Deserialize<Stored>(F(rows[0], 1));
            if (s == null) return null;
            return new Report
            {
                Code = code, Title = s.title, Summary = s.summary, Period = s.period, Risks = s.risks, Recommendations = s.recommendations, Unverified = s.unverified,
                Sections = s.sections.Select(x => (x.heading, x.points)).ToList(),
                CreatedAt = F(rows[0], 2), CreatedBy = F(rows[0], 3)
            };
        }
        catch { return null; }
    }

    /// <summary>
    /// Soft delete: the row stays in the table and the Live filter hides it from HistoryAsync.
    /// </summary>
    public Task<bool> DeleteAsync(string code)
        => _x($"UPDATE ai_reports SET is_deleted = TRUE WHERE company_code = {Co} AND code = {Q(code)}");

    // ------------------------------------------------------------ النص والمعاينة
    public string ToText(Report r)
    {
        // Plain-text layout: title, period, summary, sections with bullets, risks,
        // recommendations, and finally the number-check note.
        var sb = new StringBuilder();
        sb.AppendLine(r.Title);
        sb.AppendLine(r.Period);
        sb.AppendLine();
        if (r.Summary.Length > 0) { sb.AppendLine(r.Summary); sb.AppendLine(); }
        foreach (var s in r.Sections)
        {
            sb.AppendLine(s.Heading);
            foreach (var p in s.Points) sb.AppendLine("• " + p);
            sb.AppendLine();
        }
        if (r.Risks.Count > 0) { sb.AppendLine(A("المخاطر", "Risks")); foreach (var p in r.Risks) sb.AppendLine("• " + p); sb.AppendLine(); }
        if (r.Recommendations.Count > 0) { sb.AppendLine(A("التوصيات", "Recommendations")); foreach (var p in r.Recommendations) sb.AppendLine("• " + p); sb.AppendLine(); }
        sb.AppendLine(UnverifiedNote(r));
        return sb.ToString();
    }

    /// <summary>
    /// Counts entries in Unverified, which holds each distinct text once, up to 30.
    /// </summary>
    public string UnverifiedNote(Report r)
        => r.Unverified.Count == 0
            ? A("✓ فحص الأرقام: كل الأرقام الواردة فى النص موجودة فى بيانات البرنامج.", "✓ Number check: every number in the text exists in the program's data.")
            : A($"⚠ فحص الأرقام: {r.Unverified.Count} رقم غير موجود فى بيانات البرنامج — راجعه قبل اعتماد التقرير: ", $"⚠ Number check: {r.Unverified.Count} numbers are not in the program's data — review them before using the report: ")
              + string.Join("، ", r.Unverified);

    /// <summary>
    /// HTML-encodes text; null becomes "".
    /// </summary>
    private static string H(string s) => WebUtility.HtmlEncode(s ?? "");

    public string ToHtml(Report r, string company)
    {
        // الأرقام غير الموثقة تعلَّم فى النص نفسه حتى ترى مكانها فى الجملة.
        string Mark(string m)
        {
            // Encodes first and then wraps the encoded form of each unverified number in mark, so
            // the inserted tags are not escaped.
            var safe = H(m);
            // Longer numbers are wrapped first. Example: marking "25" before "250" would split
            // "250" into a marked "25" followed by "0".
            foreach (var bad in r.Unverified.OrderByDescending(x => x.Length))
                safe = safe.Replace(H(bad), $"<mark title=\"{H(A("غير موجود فى البيانات", "Not in the data"))}\">{H(bad)}</mark>");
            return safe;
        }

        var sb = new StringBuilder();
        sb.Append($"<!DOCTYPE html><html lang=\"{(_ar ? "ar" : "en")}\" dir=\"{(_ar ? "rtl" : "ltr")}\"><head><meta charset=\"utf-8\"><title>{H(r.Title)}</title>");
        sb.Append("<style>body{font-family:Segoe UI,Tahoma,Arial,sans-serif;max-width:860px;margin:30px auto;color:#1e293b;line-height:1.7;padding:0 16px}h1{color:#5b21b6;font-size:24px;margin-bottom:2px}h2{color:#6d28d9;font-size:17px;margin:18px 0 4px;border-bottom:1px solid #e2e8f0}.muted{color:#64748b;font-size:13px}mark{background:#fde68a}.chk{padding:8px 12px;border-radius:8px;margin-top:20px;font-size:13px}.ok{background:#dcfce7}.bad{background:#fef3c7}</style></head><body>");
        // The creation time is shown only for saved or loaded reports, the only ones where
        // CreatedAt is set.
        sb.Append($"<h1>{H(r.Title)}</h1><div class=\"muted\">{H(company)} · {H(r.Period)}{(r.CreatedAt.Length > 0 ? " · " + H(r.CreatedAt) : "")}</div>");
        if (r.Summary.Length > 0) sb.Append($"<p>{Mark(r.Summary)}</p>");
        foreach (var s in r.Sections)
        {
            // Headings are encoded but not marked, even though their numbers were part of the
            // check.
            sb.Append($"<h2>{H(s.Heading)}</h2><ul>");
            foreach (var p in s.Points) sb.Append($"<li>{Mark(p)}</li>");
            sb.Append("</ul>");
        }
        if (r.Risks.Count > 0) { sb.Append($"<h2>{H(A("المخاطر", "Risks"))}</h2><ul>"); foreach (var p in r.Risks) sb.Append($"<li>{Mark(p)}</li>"); sb.Append("</ul>"); }
        if (r.Recommendations.Count > 0) { sb.Append($"<h2>{H(A("التوصيات", "Recommendations"))}</h2><ul>"); foreach (var p in r.Recommendations) sb.Append($"<li>{Mark(p)}</li>"); sb.Append("</ul>"); }
        // Green box when nothing is unverified, yellow when something is.
        sb.Append($"<div class=\"chk {(r.Unverified.Count == 0 ? "ok" : "bad")}\">{H(UnverifiedNote(r))}</div>");
        sb.Append($"<p class=\"muted\">{H(A("الأرقام يحسبها البرنامج من بيانات الشركة؛ النص يكتبه الذكاء الاصطناعى من هذه الأرقام فقط.", "The program computes the numbers from the company's data; the AI writes the text from these numbers only."))}</p>");
        sb.Append("</body></html>");
        return sb.ToString();
    }

    private static readonly JsonSerializerOptions Js = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
}

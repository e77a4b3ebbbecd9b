/*
 * Builds a monthly cost and revenue projection for one project from SQL run through a query
 * function supplied by the host, then exchanges that table with an AI model and renders it all as
 * text. BuildAsync runs three queries in order: the project header, plan versus assignments per
 * position, and a month-by-month history. It returns null as soon as any of them returns null,
 * with LastError set. The complete months of history feed a least-squares fit that projects cost
 * and revenue three months ahead. AiInput masks the project name before the model sees the report,
 * ParseAdvice restores it and keeps only advice that matches the report, and ToText formats Report
 * and Advice in the language chosen at construction.
 */
using System.Globalization;
using System.Text;

namespace Work_Hub.Services;

/// <summary>
/// Project intelligence: for one project, combines what the system already
/// records (manpower plan vs assignments, approved overtime, daily attendance,
/// claims, receipt vouchers, the contract) into a monthly projection — cost,
/// cost forecast, revenue, margin and the monthly budget — and packages that
/// table for the AI, whose advice on hiring, reducing and cost risk is parsed
/// back against it. The AI layer is optional: without it the projection itself
/// is still produced.
///
/// The host supplies the query function: it runs a SELECT and returns the rows
/// keyed f1..fn with every column as text, or null on any error.
/// </summary>
public sealed class ProjectIntelCore
{
    public const string Module = "workhub.project_intel";

    /// <summary>
    /// Takes the SQL text and the number of columns expected, and returns rows keyed f1..fn, or
    /// null on failure.
    /// </summary>
    private readonly Func<string, int, Task<List<Dictionary<string, string>>?>> _q;
    /// <summary>
    /// Quotes are escaped here once, so Co can splice the code straight into every query as a
    /// literal.
    /// </summary>
    private readonly string _co;   // company code, quotes escaped
    private readonly bool _ar;

    public string LastError { get; private set; } = "";

    public ProjectIntelCore(Func<string, int, Task<List<Dictionary<string, string>>?>> query,
                     string companyCode, bool arabic)
    {
        _q = query;
        // Doubling single quotes keeps a code such as O'Neil inside its SQL literal, and a null
        // code becomes an empty literal.
        _co = (companyCode ?? "").Replace("'", "''");
        _ar = arabic;
    }

    /// <summary>
    /// Picks the Arabic or English text of a message from the flag set at construction.
    /// </summary>
    private string A(string ar, string en) => _ar ? ar : en;
    /// <summary>
    /// Wraps any value as a SQL string literal, with single quotes doubled; the project code goes
    /// into the queries only through this.
    /// </summary>
    private static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
    /// <summary>
    /// A missing column or a null value reads as an empty string, so callers never see null and
    /// always get trimmed text.
    /// </summary>
    private static string F(Dictionary<string, string> r, int i)
        => r.TryGetValue("f" + i, out var v) ? (v ?? "").Trim() : "";
    /// <summary>
    /// Any text that does not parse reads as zero, including an empty string, so a NULL aggregate
    /// becomes 0m instead of an error. Invariant culture keeps a value like 1234.5 from being read
    /// with a comma decimal separator.
    /// </summary>
    private static decimal Dm(string s) =>
        decimal.TryParse(s, System.Globalization.NumberStyles.Any, Inv, out var d) ? d : 0m;
    private string Co => "'" + _co + "'";
    /// <summary>Live-row predicate.</summary>
    private static string Live(string a) =>
        "COALESCE(" + a + ".is_deleted::text,'false') NOT IN ('1','true','t')";
    /// <summary>
    /// Uses the name in the active language, falls back to the other language when that one is
    /// empty, and then to the code, so every row has some label.
    /// </summary>
    private string Nm(string a) => _ar
        ? $"COALESCE(NULLIF({a}.aname,''), {a}.ename, {a}.code::text)"
        : $"COALESCE(NULLIF({a}.ename,''), {a}.aname, {a}.code::text)";
    /// <summary>
    /// Every query goes through here, so any failure leaves a localised LastError for callers that
    /// stop and return null.
    /// </summary>
    private async Task<List<Dictionary<string, string>>?> Rows(string sql, int n)
    {
        var r = await _q(sql, n);
        if (r == null) LastError = A("تعذّرت قراءة البيانات.", "Could not read the data.");
        return r;
    }

    /*─────────────────────────────── query building ───────────────────────────*/

    /// <summary>Active projects of the workspace.</summary>
    public async Task<List<ProjectItem>?> ProjectsAsync()
    {
        // Projects whose is_active is NULL count as active, and the list is ordered by the display
        // name (column 2). The result is null if the query failed.
        var r = await Rows(
            $@"SELECT p.code::text, {Nm("p")} FROM projects p WHERE p.company_code::text = {Co} AND {Live("p")}
                AND COALESCE(p.is_active::text,'true') IN ('1','true','t','True') ORDER BY 2", 2);
        return r?.Select(x =>
            new ProjectItem { Code = F(x, 1), Name = F(x, 2) }).ToList();
    }

    /// <summary>Build the whole report for one project (months = trailing months).</summary>
    public async Task<Report?> BuildAsync(string projectCode, int months)
    {
        // Keeps the history window between 3 and 24 months: a request for 1 becomes 3 and one for
        // 36 becomes 24.
        months = Math.Clamp(months, 3, 24);
        var pc = Q(projectCode);

        // ---- header: project, budget + contract value -------------------------
        var r = new Report { Code = projectCode };
        // The contract value sums every live contract of the project that is not Cancelled or
        // Rejected. A nonzero revised_value replaces contract_value, so a contract of 100000
        // revised to 120000 counts as 120000.
        var his = await Rows(
            $@"SELECT {Nm("p")}, COALESCE(p.client_name,''), COALESCE(p.start_date::text,''), COALESCE(p.end_date::text,''), COALESCE(p.budget,0)::text,
                    COALESCE((SELECT SUM(COALESCE(NULLIF(c.revised_value,0), c.contract_value, 0)) FROM project_contracts c WHERE c.company_code::text = p.company_code::text
                              AND c.project_code::text = p.code::text AND {Live("c")} AND COALESCE(c.contract_status,'') NOT IN ('Cancelled','Rejected')),0)::text
                FROM projects p WHERE p.company_code::text = {Co} AND p.code::text = {pc} LIMIT 1", 6);
        // A null means the query itself failed and Rows has already set LastError. An empty result
        // means the project code matched no row.
        if (his == null) return null;
        if (his.Count == 0) { LastError = A("المشروع غير موجود.", "Project not found."); return null; }
        r.Name = F(his[0], 1);
        r.Client = F(his[0], 2);
        // Start and end are kept as text cut to their first ten characters, which drops any time
        // part after the yyyy-MM-dd date.
        r.Start = Sd(F(his[0], 3));
        r.End = Sd(F(his[0], 4));
        r.Budget = Dm(F(his[0], 5));
        r.ContractValue = Dm(F(his[0], 6));

        // Local today drives both the month boundaries and the partial flag, while the SQL uses
        // the database's CURRENT_DATE.
        var today = DateTime.Today;
        // the last FULL month (the one in progress is shown partial, never used for forecasting).
        var thisMonth = new DateTime(today.Year, today.Month, 1);
        var lastFull = thisMonth.AddMonths(-1);
        var prevFull = lastFull;                 // alias: previous complete month
        // This is the last day of the last complete month, so the overtime window in the position
        // query is that whole month from its first to its last day.
        var skipPreviousFull = lastFull.AddMonths(1).AddDays(-1);
        r.LastFullMonth = lastFull.ToString("yyyy-MM", Inv);

        // ---- 1) Planned vs Actual, per position ------------------------------
        // planned = headcount on the official manpower plan; actual = live staff
        // assigned to that plan-line code (a live assignment counts while its
        // period has not ended).
        const string liveAssign =
            "COALESCE(a.start_date, CURRENT_DATE) <= CURRENT_DATE AND (a.end_date IS NULL OR a.end_date >= CURRENT_DATE) AND COALESCE(a.status,'Active') NOT IN ('Ended','Transferred','Cancelled','Terminated')";
        // One row per live plan line, with nine columns: label, headcount, live assignment count,
        // daily hours, work days, budget per head, average actual_total, approved overtime hours
        // in the last full month, and a "count|absents" pair for the last 30 days. Overtime counts
        // only for employees whose assignment to that line covered the overtime date.
        var pos = await Rows(
            $@"SELECT COALESCE(NULLIF({Nm("j")}, ''), pl.position_desc, pl.position_code::text), COALESCE(pl.headcount,0)::text,
                    (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.company_code::text = pl.company_code::text AND a.plan_code::text = pl.position_code::text AND {Live("a")} AND {liveAssign})::text,
                    COALESCE(pl.contract_daily_hours,0)::text, COALESCE(pl.contract_work_days,0)::text, COALESCE(pl.budgeted_total,0)::text,
                    (SELECT COALESCE(AVG(a.actual_total),0) FROM project_manpower_assign a WHERE a.company_code::text = pl.company_code::text AND a.plan_code::text = pl.position_code::text AND {Live("a")} AND {liveAssign})::text,
                    (SELECT COALESCE(SUM(o.total_hours),0) FROM overtime_entries o WHERE o.company_code::text = pl.company_code::text AND {Live("o")} AND o.status = 'Approved'
                        AND o.ot_date BETWEEN {D(prevFull)} AND {D(skipPreviousFull)}
                        AND o.emp_id::text IN (SELECT a.emp_code::text FROM project_manpower_assign a WHERE a.company_code::text = pl.company_code::text AND a.plan_code::text = pl.position_code::text AND {Live("a")}
                            AND COALESCE(a.start_date, '1900-01-01') <= o.ot_date AND COALESCE(a.end_date, '2999-12-31') >= o.ot_date))::text,
                    (SELECT COUNT(*)::text || '|' || SUM(CASE WHEN d.status = 'Absent' THEN 1 ELSE 0 END)::text FROM daily_attendance d WHERE d.company_code::text = pl.company_code::text AND {Live("d")}
                        AND d.attendance_date BETWEEN CURRENT_DATE - 29 AND CURRENT_DATE
                        AND d.emp_id::text IN (SELECT a.emp_code::text FROM project_manpower_assign a WHERE a.company_code::text = pl.company_code::text AND a.plan_code::text = pl.position_code::text AND {Live("a")} AND {liveAssign}))
                FROM project_manpower_plan pl LEFT JOIN job_titles j ON j.company_code::text = pl.company_code::text AND j.code::text = pl.job_title_id::text
                WHERE pl.company_code::text = {Co} AND {Live("pl")} AND pl.project_code::text = {pc} ORDER BY 1", 9);
        // Any failed query ends the whole build, so a Report is never returned half-filled.
        if (pos == null) return null;
        foreach (var rr in pos)
        {
            var p = new Position
            {
                Name = F(rr, 1), Planned = Dm(F(rr, 2)), Actual = Dm(F(rr, 3)),
                DailyHours = Dm(F(rr, 4)), WeekDays = Dm(F(rr, 5)),
                BudgetPerHead = Dm(F(rr, 6)),
                ActualAvg = Math.Round(Dm(F(rr, 7)), 0),
                OtHours = Dm(F(rr, 8))
            };
            // A negative gap means fewer people are assigned than planned: 3 assigned against 5
            // planned gives -2.
            p.Gap = p.Actual - p.Planned;
            // Monthly hours per head are daily hours × days per week × 52 weeks / 12 months, with
            // 8 hours and 6 days used when the plan leaves them at zero. The defaults give 8 × 6 ×
            // 52 / 12 = 208.0.
            p.MonthHours = Math.Round((p.DailyHours > 0 ? p.DailyHours : 8m)
                * (p.WeekDays > 0 ? p.WeekDays : 6m) * 52 / 12m, 1);
            // overtime the plan does not have, expressed as the FTE it equals
            p.OtFte = p.MonthHours > 0 ? Math.Round(p.OtHours / p.MonthHours, 1) : 0;
            // The attendance column is "total|absent", for example "30|3", which gives 3 × 100 /
            // 30 = 10.0 percent. If no rows exist, SUM yields NULL and the concatenation yields
            // NULL, so both parts read as zero.
            var ab = F(rr, 9).Split('|');
            var workingDays = ab.Length > 0 ? Dm(ab[0]) : 0;
            var absents = ab.Length > 1 ? Dm(ab[1]) : 0;
            p.AbsencePct = workingDays > 0 ? Math.Round(absents * 100 / workingDays, 1) : 0;
            r.Positions.Add(p);
        }
        r.Planned = r.Positions.Sum(p => p.Planned);
        r.Actual = r.Positions.Sum(p => p.Actual);
        // Monthly manpower budget is planned headcount times budget per head, summed over
        // positions: 5 planned at 4000 gives 20000 for that line.
        r.BudgetMonthly = r.Positions.Sum(p => p.Planned * p.BudgetPerHead);

        // ---- 2) history: cost, margin, collections per month ------------------
        // Cost per month = TWO ledgers summed:
        //   (a) each assignment's actual_total, prorated by the days it was live
        //       in that month;
        //   (b) the amounts of approved overtime.
        var from = new DateTime(today.Year, today.Month, 1).AddMonths(-(months - 1));
        // Doubled braces survive interpolation as {0} and {1}. string.Format later fills them with
        // the date column of the overtime or attendance row, so only employees whose assignment on
        // this project covered that date are counted.
        var emps =
            $"SELECT a.emp_code::text FROM project_manpower_assign a WHERE a.company_code::text = {Co} AND {Live("a")} AND a.project_code::text = {pc} AND COALESCE(a.start_date, '1900-01-01') <= {{0}} AND COALESCE(a.end_date, '2999-12-31') >= {{1}}";
        // generate_series gives one row per month from the start month through the current month,
        // so 6 requested months yields 6 rows, the last one in progress. Salary prorates each
        // assignment's actual_total by the days it was live in the month, clipped to the month and
        // to today. For example, 3000 live 10 days of a 30-day month contributes 1000, and
        // GREATEST(0, …) stops a non-overlapping span from going negative.
        var hist = await Rows(
            $@"WITH m AS (SELECT gs::date AS ms, (gs + interval '1 month - 1 day')::date AS me FROM generate_series({D(from)}::date, date_trunc('month', CURRENT_DATE), interval '1 month') gs)
                SELECT to_char(m.ms,'YYYY-MM'),
                  COALESCE((SELECT SUM(COALESCE(a.actual_total,0) * GREATEST(0, LEAST(COALESCE(a.end_date, CURRENT_DATE), m.me, CURRENT_DATE) - GREATEST(COALESCE(a.start_date, m.ms), m.ms) + 1)::numeric
                                       / EXTRACT(DAY FROM m.me)::numeric)
                            FROM project_manpower_assign a WHERE a.company_code::text = {Co} AND {Live("a")} AND a.project_code::text = {pc}
                              AND COALESCE(a.start_date, m.ms) <= m.me AND COALESCE(a.end_date, CURRENT_DATE) >= m.ms), 0)::text,
                  COALESCE((SELECT SUM(COALESCE(o.ot_amount,0)) || '|' || SUM(COALESCE(o.total_hours,0)) FROM overtime_entries o WHERE o.company_code::text = {Co} AND {Live("o")} AND o.status = 'Approved'
                              AND o.ot_date BETWEEN m.ms AND m.me AND o.emp_id::text IN ({string.Format(emps, "o.ot_date", "o.ot_date")})), '0|0'),
                  COALESCE((SELECT SUM(COALESCE(c.current_gross,0)) FROM project_claims c WHERE c.company_code::text = {Co} AND {Live("c")} AND c.project_code::text = {pc}
                              AND c.claim_status IN ('Approved','ConsultApproved') AND c.claim_date BETWEEN m.ms AND m.me), 0)::text,
                  COALESCE((SELECT SUM(COALESCE(v.amount_base, v.amount, 0)) FROM project_receipt_vouchers v WHERE v.company_code::text = {Co} AND {Live("v")} AND v.project_code::text = {pc}
                              AND COALESCE(v.status,'') NOT IN ('Cancelled') AND v.voucher_date BETWEEN m.ms AND m.me), 0)::text,
                  COALESCE((SELECT COUNT(*)::text || '|' || SUM(CASE WHEN d.status = 'Absent' THEN 1 ELSE 0 END)::text FROM daily_attendance d WHERE d.company_code::text = {Co} AND {Live("d")}
                              AND d.attendance_date BETWEEN m.ms AND LEAST(m.me, CURRENT_DATE) AND d.emp_id::text IN ({string.Format(emps, "d.attendance_date", "d.attendance_date")})), '0|0'),
                  (SELECT COUNT(DISTINCT a.emp_code) FROM project_manpower_assign a WHERE a.company_code::text = {Co} AND {Live("a")} AND a.project_code::text = {pc}
                              AND COALESCE(a.start_date, m.ms) <= LEAST(m.me, CURRENT_DATE) AND COALESCE(a.end_date, CURRENT_DATE) >= LEAST(m.me, CURRENT_DATE))::text
                FROM m ORDER BY m.ms", 7);
        // Each history row holds month, prorated salary, "overtime amount|hours", approved claims
        // gross, receipts collected, "attendance count|absent" and headcount. Headcount counts
        // employees live on the month's last day, or on today for the current month.
        if (hist == null) return null;
        foreach (var hr in hist)
        {
            var ab = F(hr, 3).Split('|');
            var ats = F(hr, 6).Split('|');
            var m = new Month
            {
                Ym = F(hr, 1),
                Salary = Math.Round(Dm(F(hr, 2)), 0),
                OtAmount = Math.Round(ab.Length > 0 ? Dm(ab[0]) : 0, 0),
                OtHours = ab.Length > 1 ? Dm(ab[1]) : 0,
                Revenue = Math.Round(Dm(F(hr, 4)), 0),
                Collected = Math.Round(Dm(F(hr, 5)), 0),
                Headcount = Dm(F(hr, 7))
            };
            var working = ats.Length > 0 ? Dm(ats[0]) : 0;
            var absent = ats.Length > 1 ? Dm(ats[1]) : 0;
            m.AbsencePct = working > 0 ? Math.Round(absent * 100 / working, 1) : 0;
            // Cost is the two ledgers added: prorated salary plus approved overtime amounts.
            // Margin compares that cost with approved claims, not with cash collected.
            m.Cost = m.Salary + m.OtAmount;
            m.Margin = m.Revenue - m.Cost;
            // Only the month matching today's year and month is partial. It is still shown and
            // totalled, but it is left out of the trend fit.
            m.Partial = m.Ym == today.ToString("yyyy-MM", Inv);
            r.Months.Add(m);
        }
        r.CostTotal = r.Months.Sum(m => m.Cost);
        r.RevenueTotal = r.Months.Sum(m => m.Revenue);
        r.CollectedTotal = r.Months.Sum(m => m.Collected);

        // ---- 3) forecast: ordinary least-squares on the full months ----------
        var fit = r.Months.Where(m => !m.Partial).ToList();
        if (fit.Count >= 3)
        {
            var cost = Fit(fit.Select(m => m.Cost).ToList());
            var rev = Fit(fit.Select(m => m.Revenue).ToList());
            for (var step = 1; step <= 3; step++)
            {
                // Complete months sit at x = 1..n in the fit and the month in progress would be n
                // + 1. Step 1, which is next month, is therefore x = n + 2, matching the month
                // label built below from this month plus step.
                var x = fit.Count + 1 + step;             // past the month in progress
                // A falling trend is floored at zero, and the forecast margin is taken from these
                // floored values.
                var cFc = Math.Max(0, Math.Round(cost.a + cost.b * x, 0));
                var rFc = Math.Max(0, Math.Round(rev.a + rev.b * x, 0));
                r.Forecasts.Add(new Forecast
                {
                    Ym = new DateTime(today.Year, today.Month, 1).AddMonths(step).ToString("yyyy-MM", Inv),
                    Cost = cFc, Revenue = rFc, Margin = rFc - cFc
                });
            }
            r.Method = A($"اتجاه خطى (المربعات الصغرى) على {fit.Count} أشهر كاملة",
                         $"linear trend (least squares) over {fit.Count} complete months");
        }
        else r.Method = A("لا يكفى التاريخ للتوقّع (أقل من 3 أشهر كاملة)",
                          "not enough history to forecast (fewer than 3 complete months)");

        return r;
    }

    /// <summary>
    /// Ordinary least squares of y against x = 1..n, returning intercept a and slope b. For costs
    /// 100, 200, 300, b = 100 and a = 0, so x = 5 projects 500. If the denominator is zero the
    /// slope is zero and the line is flat at the mean.
    /// </summary>
    private static (decimal a, decimal b) Fit(List<decimal> y)
    {
        var n = y.Count;
        decimal sx = 0, sy = 0, sxx = 0, sxy = 0;
        for (var i = 0; i < n; i++)
        {
            var x = i + 1;
            sx += x; sy += y[i]; sxx += x * x; sxy += x * y[i];
        }
        var den = n * sxx - sx * sx;
        var b = den == 0 ? 0 : (n * sxy - sx * sy) / den;
        return ((sy - b * sx) / n, b);
    }
    /// <summary>
    /// Formats a date as a quoted yyyy-MM-dd literal for the SQL.
    /// </summary>
    private static string D(DateTime d) => "'" + d.ToString("yyyy-MM-dd", Inv) + "'";
    private static string Sd(string s) => s.Length >= 10 ? s[..10] : s;

    /*──────────────────────────────── AI advice ───────────────────────────────*/

    /// <summary>The numbers packaged for the model: nothing here the DB has not already proven.</summary>
    public object AiInput(Report r) => new
    {
        language = _ar ? "ar" : "en",
        project = "[P1]",
        contract = new { budget = r.Budget, contractValue = r.ContractValue, budgetMonthly = r.BudgetMonthly, costTotal = r.CostTotal, revenueTotal = r.RevenueTotal, collectedTotal = r.CollectedTotal },
        positions = r.Positions.Select(p => new { name = p.Name, planned = p.Planned, actual = p.Actual, gap = p.Gap, dailyHours = p.DailyHours, monthHoursEach = p.MonthHours, otHoursMonth = p.OtHours, otAsFte = p.OtFte, absencePct = p.AbsencePct, budgetPerHead = p.BudgetPerHead, actualAvgTotal = p.ActualAvg }),
        months = r.Months.Select(m => new { ym = m.Ym, partial = m.Partial, cost = m.Cost, otCost = m.OtAmount, revenue = m.Revenue, collected = m.Collected, margin = m.Margin, otHours = m.OtHours, absencePct = m.AbsencePct, headcount = m.Headcount }),
        forecast = new { method = r.Method, months = r.Forecasts.Select(f => new { ym = f.Ym, cost = f.Cost, revenue = f.Revenue, margin = f.Margin }) },
        lastFullMonth = r.LastFullMonth
    };

    /// <summary>Parses the model's JSON. Only positions of the report are kept, and
    /// a count that matches none of that position's figures is dropped.</summary>
    public Advice? ParseAdvice(string? text, Report r)
    {
        // Every piece of free text from the model passes through this, turning "[P1]" back into
        // the project's name and trimming it.
        string Repair(string? t) => (t ?? "").Replace("[P1]", r.Name).Trim();
        try
        {
            var s = text ?? "";
            // Only the span from the first '{' to the last '}' is parsed, so prose or code fences
            // around the JSON are ignored. Any text without such a span, or JSON that is not an
            // object, gives null.
            var start = s.IndexOf('{');
            var end = s.LastIndexOf('}');
            if (start < 0 || end <= start) return null;
            var o = System.Text.Json.Nodes.JsonNode.Parse(s[start..(end + 1)]) as System.Text.Json.Nodes.JsonObject;
            if (o == null) return null;

            var adv = new Advice
            {
                Summary = Repair(o["summary"]?.ToString())
            };

            // manpower recommendations — keep the model's count only when the
            // number agrees with the table it was shown.
            if (o["manpower"] is System.Text.Json.Nodes.JsonArray mc)
                foreach (var n in mc.OfType<System.Text.Json.Nodes.JsonObject>())
                {
                    var pos = n["position"]?.ToString() ?? "";
                    var act = (n["action"]?.ToString() ?? "keep").ToLowerInvariant();
                    // A count that is missing or not a number reads as zero, which later means no
                    // count is shown.
                    var cnt = decimal.TryParse(n["count"]?.ToString(), System.Globalization.NumberStyles.Any, Inv, out var c) ? c : 0m;
                    // Positions are matched by exact name, ignoring case; advice for a name that
                    // is not in the report is skipped.
                    var p = r.Positions.FirstOrDefault(x => string.Equals(x.Name, pos, StringComparison.OrdinalIgnoreCase));
                    if (p == null) continue;
                    // A nonzero count survives only if its absolute value equals the gap, the
                    // overtime FTE, or that FTE rounded. With a gap of -2 and an FTE of 1.4, the
                    // kept counts are 2, 1.4 and 1, and anything else becomes 0. Math.Round on a
                    // decimal rounds halves to even, so an FTE of 2.5 also accepts 2.
                    if (cnt != 0 && Math.Abs(cnt) != Math.Abs(p.Gap)
                                 && Math.Abs(cnt) != p.OtFte
                                 && Math.Abs(cnt) != Math.Round(p.OtFte)) cnt = 0;
                    // Any action outside the four known ones, including a missing one, falls back
                    // to keep.
                    if (act is not ("hire" or "reduce" or "keep" or "rebalance")) act = "keep";
                    adv.Manpower.Add((p.Name, act, Math.Abs(cnt),
                        Repair(n["reason"]?.ToString())));
                }
            adv.Cost = Lst(o, "cost");
            adv.Risks = Lst(o, "risks");
            adv.Actions = Lst(o, "actions");

            // A key that is missing or not an array gives an empty list. Otherwise blank entries
            // are dropped and at most six are kept.
            List<string> Lst(System.Text.Json.Nodes.JsonObject x, string k)
            {
                if (x[k] is not System.Text.Json.Nodes.JsonArray a) return [];
                return a.Select(v => Repair(v?.ToString())).Where(v => v.Length > 0).Take(6).ToList();
            }
            return adv;
        }
        catch { return null; }
    }

    /// <summary>Name an action for the table, localised.</summary>
    public string ActionName(string a) => a switch
    {
        "hire"      => A("تعيين", "Hire"),
        "reduce"    => A("تخفيض", "Reduce"),
        "rebalance" => A("إعادة توزيع", "Rebalance"),
        _           => A("إبقاء", "Keep")
    };

    /// <summary>The whole report as text, for the export box.</summary>
    public string ToText(Report r, Advice? adv)
    {
        // Formats with thousands separators and up to two decimals in invariant culture, so
        // 12345.678 prints as 12,345.68.
        string N(decimal d) => d.ToString("#,0.##", Inv);
        var sb = new StringBuilder();
        sb.AppendLine(A("ذكاء المشاريع — ", "Project intelligence — ") + r.Code + " " + r.Name);
        sb.AppendLine(A($"الميزانية {N(r.Budget)} · قيمة العقد {N(r.ContractValue)} · الميزانية الشهرية للعمالة {N(r.BudgetMonthly)}",
                        $"Budget {N(r.Budget)} · Contract value {N(r.ContractValue)} · Monthly manpower budget {N(r.BudgetMonthly)}"));
        sb.AppendLine();
        sb.AppendLine(A("الوظيفة\tالمخطط\tالفعلى\tالفجوة\tساعات الإضافى\tالإضافى كعمال\tالغياب %", "Position\tPlanned\tActual\tGap\tOT hours\tOT as FTE\tAbsence %"));
        foreach (var p in r.Positions)
            sb.AppendLine($"{p.Name}\t{N(p.Planned)}\t{N(p.Actual)}\t{N(p.Gap)}\t{N(p.OtHours)}\t{N(p.OtFte)}\t{N(p.AbsencePct)}");
        sb.AppendLine();
        sb.AppendLine(A("الشهر\tالتكلفة\tالإيراد\tالهامش\tالتحصيل", "Month\tCost\tRevenue\tMargin\tCollected"));
        foreach (var m in r.Months)
            sb.AppendLine($"{m.Ym}{(m.Partial ? "*" : "")}\t{N(m.Cost)}\t{N(m.Revenue)}\t{N(m.Margin)}\t{N(m.Collected)}");
        foreach (var f in r.Forecasts)
            sb.AppendLine($"{f.Ym} ({A("توقّع", "forecast")})\t{N(f.Cost)}\t{N(f.Revenue)}\t{N(f.Margin)}\t");
        sb.AppendLine(r.Method);
        if (adv != null)
        {
            sb.AppendLine();
            sb.AppendLine(adv.Summary);
            foreach (var t in adv.Manpower)
                sb.AppendLine($"- {t.position}: {ActionName(t.action)}" +
                              (t.count > 0 ? " " + N(t.count) : "") + $" — {t.reason}");
            void Sec(string title, List<string> items)
            {
                // Sections with no items print no heading at all.
                if (items.Count == 0) return;
                sb.AppendLine(title + ":");
                foreach (var i in items) sb.AppendLine("- " + i);
            }
            Sec(A("التكلفة", "Cost"), adv.Cost);
            Sec(A("المخاطر", "Risks"), adv.Risks);
            Sec(A("الإجراءات", "Actions"), adv.Actions);
        }
        return sb.ToString();
    }

    /*──────────────────────────────── models ──────────────────────────────────*/

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public sealed class ProjectItem
    {
        public string Code = "", Name = "";
        /// <summary>
        /// Shows "code - name", which is what a list control displays for each project.
        /// </summary>
        public override string ToString() => Code + " - " + Name;
    }
    public sealed class Position
    {
        public string Name = "";
        /// <summary>
        /// WeekDays holds contract_work_days and is used as days per week in the monthly hours
        /// formula; Gap, MonthHours, OtFte and AbsencePct are derived in BuildAsync.
        /// </summary>
        public decimal Planned, Actual, Gap, DailyHours, WeekDays, MonthHours,
                       OtHours, OtFte, AbsencePct, BudgetPerHead, ActualAvg;
    }
    public sealed class Month
    {
        public string Ym = "";
        public bool Partial;
        /// <summary>
        /// Cost is Salary plus OtAmount; Partial marks the current month and keeps it out of the
        /// forecast.
        /// </summary>
        public decimal Salary, OtAmount, Cost, Revenue, Collected, Margin,
                       OtHours, AbsencePct, Headcount;
    }
    public sealed class Forecast
    {
        public string Ym = "";
        public decimal Cost, Revenue, Margin;
    }
    public sealed class Report
    {
        public string Code = "", Name = "", Client = "", Start = "", End = "";
        /// <summary>
        /// Planned, Actual and BudgetMonthly are totals over Positions, and the three totals span
        /// every month including the partial one.
        /// </summary>
        public decimal Budget, ContractValue, BudgetMonthly, Planned, Actual,
                       CostTotal, RevenueTotal, CollectedTotal;
        public List<Position> Positions = [];
        public List<Month> Months = [];
        public List<Forecast> Forecasts = [];
        public string Method = "", LastFullMonth = "";
    }
    public sealed class Advice
    {
        public string Summary = "";
        /// <summary>
        /// Count is always stored as a non-negative value, already checked against the position's
        /// figures.
        /// </summary>
        public List<(string position, string action, decimal count, string reason)> Manpower = [];
        public List<string> Cost = [], Risks = [], Actions = [];
    }
}

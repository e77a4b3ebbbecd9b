/*
 * Answers a fixed set of HR questions for one company: it builds PostgreSQL text, runs it through
 * the injected query delegate and shapes the rows into bilingual Answer tables, with Arabic or
 * English chosen once at construction. RunLookupAsync maps a question key to one lookup.
 * BuildAdviseAsync and BuildFactsAsync instead return JSON facts for a language model, in which
 * project, department, position and employee names are swapped for placeholders such as [P1] that
 * are kept in Codes. AdviseAnswer must be called on the same instance after the model replies: it
 * reads the model's advice for each item, turns placeholders back into names with Decode and lines
 * the advice up with the program's own findings. Parameters arrive as a JSON string read by
 * Prm.Parse, and named filters are resolved to codes through Match and Filters before any counting
 * query runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Work_Hub.Services;

/// <summary>The deterministic half of data AI — counting is the program's job, the model only words.</summary>
public sealed class WorkHubAskCore
{
    public const int CatalogVersion = 2;

    /// <summary>
    /// Parameters for one question, read from the JSON that comes with it. Every text field is
    /// trimmed and falls back to "", and Top is always left inside 0..100.
    /// </summary>
    public sealed class Prm
    {
        /// <summary>
        /// Each filter starts as "", so callers test Length &gt; 0 instead of checking for null.
        /// </summary>
        public string Period = "", From = "", To = "", Project = "", Dept = "", Employee = "", Position = "", Nationality = "";
        public int Top;

        /// <summary>
        /// Parse never throws. Bad JSON, or a root that is not an object, leaves every field blank.
        /// Only properties whose value is a JSON string are taken, so {"dept": 5} leaves Dept as
        /// "".
        /// </summary>
        public static Prm Parse(string json)
        {
            var p = new Prm();
            try
            {
                // Blank input is read as an empty object, which gives all defaults without raising
                // an exception.
                using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(json) ? "{}" : json);
                var r = doc.RootElement;
                // Local reader used for every text field. It returns "" when the root is not an
                // object, when the key is missing, or when the value is not a string.
                string S(string k) => r.ValueKind == JsonValueKind.Object && r.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String
                    ? (v.GetString() ?? "").Trim() : "";
                p.Period = S("period"); p.From = S("from"); p.To = S("to");
                p.Project = S("project"); p.Dept = S("dept"); p.Employee = S("employee");
                p.Position = S("position"); p.Nationality = S("nationality");
                // top may be a JSON integer or a numeric string: {"top":15} and {"top":"15"} both
                // give 15. A non-integer number such as 2.5, or a boolean, reaches GetString,
                // which throws. The empty catch then keeps the fields already read, and Top stays
                // 0.
                if (r.ValueKind == JsonValueKind.Object && r.TryGetProperty("top", out var t))
                    p.Top = t.ValueKind == JsonValueKind.Number && t.TryGetInt32(out int n) ? n : int.TryParse(t.GetString(), out int m) ? m : 0;
            }
            catch { }
            // The clamp runs after the try, so it applies even when parsing failed. {"top":"250"}
            // gives 100, and {"top":-3} gives 0.
            p.Top = Math.Clamp(p.Top, 0, 100);
            return p;
        }
    }

    /// <summary>
    /// Result of one lookup. When Ok is false, Text carries the message and Columns and Rows stay
    /// empty. Otherwise every row in Rows has one cell for each entry in Columns, and Note carries
    /// the period and filter label.
    /// </summary>
    public sealed class Answer
    {
        public bool Ok = true;
        public string Title = "", Text = "", Note = "";
        public List<string> Columns = new();
        public List<string[]> Rows = new();
    }

    /// <summary>
    /// One finding offered to the model for advice. Impact decides its rank, Numbers is what gets
    /// serialised for the model, Finding is the program's own sentence shown next to the advice,
    /// and Id is set only after ranking.
    /// </summary>
    public sealed class Opp
    {
        public int Id;
        public decimal Impact;
        public string Type = "", Finding = "";
        public Dictionary<string, object> Numbers = new();
    }

    /// <summary>
    /// Query delegate: it takes the SQL text and the number of selected columns, and returns rows
    /// whose values are read by position through the keys f1, f2 and so on (see F). Rows treats a
    /// null result as a failure.
    /// </summary>
    readonly Func<string, int, Task<List<Dictionary<string, string>>>> _q;
    /// <summary>
    /// Company code with its single quotes already doubled, so that Co can place it inside a SQL
    /// string literal as it stands.
    /// </summary>
    readonly string _co;
    readonly bool _ar;
    /// <summary>
    /// The language and the company are fixed for the life of the instance, so one instance answers
    /// for one company in one language.
    /// </summary>
    public WorkHubAskCore(Func<string, int, Task<List<Dictionary<string, string>>>> query, string companyCode, bool arabic)
    {
        // A null company code becomes "", which then matches only rows whose company_code text is
        // empty.
        _q = query; _co = (companyCode ?? "").Replace("'", "''"); _ar = arabic;
    }

    /// <summary>
    /// Picks the Arabic or the English text depending on the language chosen at construction.
    /// </summary>
    string A(string ar, string en) => _ar ? ar : en;
    /// <summary>
    /// Makes a SQL string literal by doubling quotes inside the value. For example, O'Neil becomes
    /// 'O''Neil', and null becomes ''.
    /// </summary>
    static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
    /// <summary>
    /// Reads the i-th selected column from a result row. A missing key or a null value gives "", so
    /// the number parsers below see 0.
    /// </summary>
    static string F(Dictionary<string, string> r, int i) => r.TryGetValue("f" + i, out var v) ? (v ?? "").Trim() : "";
    /// <summary>
    /// Parses invariantly with NumberStyles.Any and falls back to 0, so "1,234.5" gives 1234.5 and
    /// "" gives 0.
    /// </summary>
    static decimal Dm(string s) => decimal.TryParse(s, NumberStyles.Any, Inv, out var d) ? d : 0;
    /// <summary>
    /// Tries a plain integer first, then rounds the decimal form: "-3" gives -3, "2.6" gives 3, and
    /// unreadable text gives 0.
    /// </summary>
    static int In(string s) => int.TryParse(s, NumberStyles.Any, Inv, out var d) ? d : (int)Math.Round(Dm(s));
    /// <summary>
    /// Formats a number for display with thousands separators and no decimals when it is whole.
    /// 1234 gives "1,234", 1234.5 gives "1,234.5" and 1234.567 gives "1,234.57".
    /// </summary>
    static string N(decimal d) => d == Math.Round(d) ? d.ToString("#,0", Inv) : d.ToString("#,0.##", Inv);
    string Co => "'" + _co + "'";
    /// <summary>
    /// Soft-delete test for any aliased table. is_deleted is compared as text, so NULL counts as
    /// live, and 1, true and t all count as deleted.
    /// </summary>
    static string Live(string a) => "COALESCE(" + a + ".is_deleted::text,'false') NOT IN ('1','true','t')";
    /// <summary>
    /// Employee display name in the chosen language, then in the other language, then the code.
    /// Only the preferred name is passed through NULLIF, so an empty preferred name still falls
    /// through to the next one.
    /// </summary>
    string NameE => _ar ? "COALESCE(NULLIF(e.full_name_ar,''), e.full_name_en, e.emp_code::text)"
                        : "COALESCE(NULLIF(e.full_name_en,''), e.full_name_ar, e.emp_code::text)";
    /// <summary>
    /// Same fallback for lookup tables that have aname, ename and code columns; the argument is the
    /// table alias used in the query.
    /// </summary>
    string Nm(string a) => _ar ? $"COALESCE(NULLIF({a}.aname,''), {a}.ename, {a}.code::text)"
                               : $"COALESCE(NULLIF({a}.ename,''), {a}.aname, {a}.code::text)";

    /// <summary>
    /// Stricter than Live("e"): the employee must also be active (NULL counts as active) and have
    /// status Active, OnLeave, empty or NULL. Headcount and document queries use this; the joiner
    /// and leaver queries use only Live("e"), so people who have left are still found.
    /// </summary>
    const string LiveE = "COALESCE(e.is_deleted::text,'false') NOT IN ('1','true','t') AND COALESCE(e.is_active::text,'true') IN ('1','true','t','True') AND COALESCE(e.emp_status,'Active') IN ('Active','OnLeave','')";

    /// <summary>Each employee's current project — the most recent live assignment that is in
    /// force today. A person with none has no row, so they stop matching any project filter.</summary>
    string CurAssign => $@"SELECT DISTINCT ON (a.emp_code) a.emp_code::text AS emp_code, a.project_code::text AS project_code
            FROM project_manpower_assign a WHERE a.company_code::text = {Co} AND {Live("a")}
              AND COALESCE(a.start_date, CURRENT_DATE) <= CURRENT_DATE AND (a.end_date IS NULL OR a.end_date >= CURRENT_DATE)
              AND COALESCE(a.status,'Active') NOT IN ('Ended','Transferred','Cancelled','Terminated')
            ORDER BY a.emp_code, a.start_date DESC NULLS LAST";

    /// <summary>
    /// Every query goes through here. A null from the delegate sets LastError to a fixed localised
    /// message and is passed on, so each caller checks for null and returns Fail(LastError).
    /// </summary>
    async Task<List<Dictionary<string, string>>?> Rows(string sql, int n)
    {
        var r = await _q(sql, n);
        if (r == null) LastError = A("تعذّرت قراءة البيانات.", "Could not read the data.");
        return r;
    }

    /// <summary>
    /// Set only by Rows and never cleared, so after one failed query it keeps its message for the
    /// rest of this instance's life.
    /// </summary>
    public string LastError { get; private set; } = "";

    /// <summary>Placeholder codes handed to the model in place of names, and the names they stand for.</summary>
    public Dictionary<string, string> Codes { get; } = new();
    /// <summary>
    /// Reverse map from "prefix|name" to placeholder, so that the same name always gets the same
    /// code within one instance.
    /// </summary>
    readonly Dictionary<string, string> _rev = new();

    /// <summary>(from, to, label) for a period word, an explicit range, or a default.</summary>
    public (DateTime from, DateTime to, string label) Range(Prm p, string def)
    {
        // An empty Period falls back to the default that the caller passes in, such as "today" or
        // "this_month".
        var today = DateTime.Today; var per = p.Period.Length > 0 ? p.Period : def;
        // Start of the week is Sunday, because DayOfWeek counts Sunday as 0. On Wednesday the 10th
        // this gives Sunday the 7th, so last_week runs from the 31st of the previous month through
        // Saturday the 6th.
        var sow = today.AddDays(-(int)today.DayOfWeek);
        switch (per)
        {
            case "yesterday": return (today.AddDays(-1), today.AddDays(-1), A("أمس", "yesterday"));
            case "this_week": return (sow, today, A("هذا الأسبوع", "this week"));
            case "last_week": return (sow.AddDays(-7), sow.AddDays(-1), A("الأسبوع الماضى", "last week"));
            case "this_month": return (new DateTime(today.Year, today.Month, 1), today, A("هذا الشهر", "this month"));
            case "last_month":
                // First day of the previous month. Its end is one day before the first of this
                // month, so on 15 March the range is 1 February to 28 or 29 February.
                var lm = new DateTime(today.Year, today.Month, 1).AddMonths(-1);
                return (lm, lm.AddMonths(1).AddDays(-1), A("الشهر الماضى", "last month"));
            case "this_year": return (new DateTime(today.Year, 1, 1), today, A("هذا العام", "this year"));
            case "last_year": return (new DateTime(today.Year - 1, 1, 1), new DateTime(today.Year - 1, 12, 31), A("العام الماضى", "last year"));
            // Both rolling windows include today: today minus 6 days through today is 7 days, and
            // minus 29 days is 30 days.
            case "last_7_days": return (today.AddDays(-6), today, A("آخر 7 أيام", "last 7 days"));
            case "last_30_days": return (today.AddDays(-29), today, A("آخر 30 يوماً", "last 30 days"));
            // Both dates must be exact yyyy-MM-dd. If either one fails, the switch breaks out and
            // the range falls back to today.
            case "range":
                if (DateTime.TryParseExact(p.From, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var f)
                 && DateTime.TryParseExact(p.To, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var t))
                {
                    // Reversed dates are swapped rather than rejected, so from <= to always holds
                    // for every caller.
                    if (t < f) (f, t) = (t, f);
                    return (f, t, $"{f:yyyy-MM-dd} → {t:yyyy-MM-dd}");
                }
                break;
        }
        // Reached for "today", for any unknown word and for a range that did not parse.
        return (today, today, A("اليوم", "today"));
    }

    /// <summary>
    /// SQL date literal in the invariant yyyy-MM-dd form. Callers add ::date where the type
    /// matters.
    /// </summary>
    static string D(DateTime d) => "'" + d.ToString("yyyy-MM-dd", Inv) + "'";

    // ---------------------------------------------------------------- filter resolvers

    /// <summary>Resolve a named project, department or nationality to its codes, by the exact
    /// code or by part of either name.</summary>
    async Task<(List<string> codes, string label)> Match(string table, string text)
    {
        // A blank request gives an empty code list and an empty label. Callers only call this when
        // the text is non-empty.
        if (string.IsNullOrWhiteSpace(text)) return (new(), "");
        var t = text.Trim();
        // % and _ are removed so the user's text cannot act as a LIKE wildcard, and the remainder
        // is wrapped for a contains match. "A_1%" becomes "%A1%".
        var like = "%" + t.Replace("%", "").Replace("_", "") + "%";
        // Matches the exact code or part of either name. Sorting on the boolean DESC puts an exact
        // code match first, then the rest by display name, up to 20 rows.
        var hit = await Rows($@"SELECT x.code::text, {Nm("x")} FROM {table} x WHERE x.company_code::text = {Co} AND {Live("x")}
                AND (x.code::text = {Q(t)} OR x.aname ILIKE {Q(like)} OR x.ename ILIKE {Q(like)}) ORDER BY (x.code::text = {Q(t)}) DESC, 2 LIMIT 20", 2);
        // When nothing matches, or the query fails, the result is a one-element list holding this
        // marker, with the raw text as the label. Callers check for exactly that list and answer
        // NoMatch, so a failed query is reported as no match.
        if (hit == null || hit.Count == 0) return (new List<string> { "\x01none" }, t);   // asked for, but no match
        // Codes of every hit, up to 20. The label names the first three and adds an ellipsis when
        // there are more: five hits give "A, B, C…", with the Arabic comma when _ar is set.
        return (hit.Select(r => F(r, 1)).ToList(),
                string.Join(A("، ", ", "), hit.Take(3).Select(r => F(r, 2))) + (hit.Count > 3 ? "…" : ""));
    }

    /// <summary>
    /// Resolves one employee by exact emp_code, exact ee_no or part of either name. The exact
    /// emp_code sorts first, and only the first row is used. Blank text, no hit or a failed query
    /// all give ("", "").
    /// </summary>
    async Task<(string emp, string name)> MatchEmp(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return ("", "");
        var t = text.Trim();
        var like = "%" + t.Replace("%", "").Replace("_", "") + "%";
        var hit = await Rows($@"SELECT e.emp_code::text, {NameE} FROM employees e WHERE e.company_code::text = {Co} AND {Live("e")}
                AND (e.emp_code::text = {Q(t)} OR e.ee_no::text = {Q(t)} OR e.full_name_ar ILIKE {Q(like)} OR e.full_name_en ILIKE {Q(like)})
                ORDER BY (e.emp_code::text = {Q(t)}) DESC, 2 LIMIT 2", 2);
        return hit == null || hit.Count == 0 ? ("", "") : (F(hit[0], 1), F(hit[0], 2));
    }

    // ---------------------------------------------------------------- the lookups

    public async Task<Answer?> RunLookupAsync(string q, string paramsJson)
    {
        // Parameters are parsed once here, so a malformed JSON string simply behaves as if no
        // filters were given.
        var p = Prm.Parse(paramsJson);
        try
        {
            // Dispatch on the question key. Keys are matched exactly and are case-sensitive, and
            // any key not listed gets a Fail answer.
            switch (q)
            {
                case "hc.total": return await HcTotal(p);
                case "hc.by_dept": return await HcGroup(p, "dept");
                case "hc.by_project": return await HcGroup(p, "project");
                case "hc.by_nationality": return await HcGroup(p, "nat");
                case "hc.joiners": return await Movers(p, true);
                case "hc.leavers": return await Movers(p, false);
                case "att.absent": return await Absent(p);
                case "att.late": return await Late(p);
                case "att.summary": return await AttSummary(p);
                case "ot.hours": return await OtHours(p);
                case "leave.on_leave": return await OnLeave(p);
                case "leave.balance": return await LeaveBalance(p);
                case "docs.expiring": return await DocsExpiring(p);
                case "payroll.last": return await PayrollLast();
                case "payroll.by_project": return await PayrollByProject();
                case "emp.info": return await EmpInfo(p);
                case "project.manpower": return await Manpower(p);
                case "requests.pending": return await Pending();
                case "pro.overdue": return await ProOverdue();
                case "voice.open": return await VoiceOpen();
                case "project.cost": return await ProjectCost(p);
                case "recruit.pipeline": return await RecruitPipeline();
                default: return Fail(A("هذا السؤال غير مدعوم فى هذه النسخة من البرنامج.", "This question is not supported in this version of the program."));
            }
        }
        catch (Exception ex) { return Fail(A("تعذّر تنفيذ السؤال: ", "Could not run the question: ") + ex.Message); }
    }

    /// <summary>
    /// Join condition between two aliased tables: the same company, and column ka of alias a equal
    /// to column kb of alias b, both compared as text.
    /// </summary>
    string PJ(string a, string b, string ka, string kb) => $"{a}.company_code::text = {b}.company_code::text AND {a}.{ka}::text = {b}.{kb}::text";

    /// <summary>
    /// Every funnel count is a correlated subquery tied to the posting through PJ. Postings that
    /// are Cancelled, Closed or Filled are left out, and at most the 100 newest are read.
    /// </summary>
    async Task<Answer?> RecruitPipeline()
    {
        // Each open posting with how many were asked for against how many have moved down the
        // pipeline: applied, interviewed, offered, accepted and hired.
        var rows = await Rows($@"SELECT p.posting_code::text, {(_ar ? "COALESCE(NULLIF(p.job_title_ar,''), p.job_title, p.posting_code::text)" : "COALESCE(NULLIF(p.job_title,''), p.job_title_ar, p.posting_code::text)")}, COALESCE(p.status,''), COALESCE(p.vacancies,0)::text,
                    (SELECT COUNT(*) FROM job_applications a WHERE {PJ("a", "p", "posting_id", "posting_code")})::text,
                    (SELECT COUNT(DISTINCT i.candidate_id) FROM interviews i WHERE {PJ("i", "p", "posting_id", "posting_code")} AND COALESCE(i.status,'') <> 'Cancelled')::text,
                    (SELECT COUNT(*) FROM job_offers o WHERE {PJ("o", "p", "posting_id", "posting_code")} AND COALESCE(o.status,'') IN ('Draft','Pending','Sent','Negotiating'))::text,
                    (SELECT COUNT(*) FROM job_offers o WHERE {PJ("o", "p", "posting_id", "posting_code")} AND o.status = 'Accepted')::text,
                    (SELECT COUNT(*) FROM job_applications a JOIN candidates c ON {PJ("c", "a", "candidate_code", "candidate_id")} WHERE {PJ("a", "p", "posting_id", "posting_code")} AND c.status = 'Hired')::text,
                    COALESCE(p.posting_date::text,'')
                FROM job_postings p WHERE p.company_code::text = {Co} AND {Live("p")} AND COALESCE(p.status,'') NOT IN ('Cancelled','Closed','Filled')
                ORDER BY p.posting_date DESC NULLS LAST LIMIT 100", 10);
        // null means the query failed. An empty list is a normal result, and here it gets its own
        // message.
        if (rows == null) return Fail(LastError);
        if (rows.Count == 0) return Fail(A("لا توجد إعلانات توظيف مفتوحة.", "There are no open job postings."));

        var ans = new Answer { Title = A("التوظيف الجارى", "Recruitment pipeline") };
        ans.Columns.AddRange(new[] { A("الإعلان", "Posting"), A("الوظيفة", "Position"), A("الحالة", "Status"), A("الشواغر", "Vacancies"), A("المتقدمون", "Applicants"), A("قوبلوا", "Interviewed"), A("عروض جارية", "Open offers"), A("عروض مقبولة", "Accepted"), A("عُيّنوا", "Hired"), A("تاريخ النشر", "Posted") });
        // The posting date is cut to its date part by Sd. Every other count is shown as the
        // database returned it.
        foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1), F(r, 2), F(r, 3), F(r, 4), F(r, 5), F(r, 6), F(r, 7), F(r, 8), F(r, 9), Sd(F(r, 10)) });

        // Totals for the sentence cover only the rows read (at most 100): vacancies, applicants
        // and hired, from the fourth, fifth and ninth columns.
        var v = rows.Sum(x => Dm(F(x, 4))); var c = rows.Sum(x => Dm(F(x, 5))); var h = rows.Sum(x => Dm(F(x, 9)));
        ans.Text = A($"{rows.Count} إعلان مفتوح بـ {N(v)} شاغر، و{N(c)} متقدم، و{N(h)} معيَّن حتى الآن.",
                     $"{rows.Count} open postings with {N(v)} vacancies, {N(c)} applicants and {N(h)} hired so far.");
        return ans;
    }

    async Task<Answer?> ProjectCost(Prm p)
    {
        // With no period given, cost is measured for the current month up to today.
        var (from, to, pl) = Range(p, "this_month");
        var w = "";
        var lbl = "";
        // The project filter is optional. Without it, every live project that has any salary,
        // overtime or budget is included.
        if (p.Project.Length > 0)
        {
            var (codes, m) = await Match("projects", p.Project);
            // A named project that matches nothing stops here instead of silently showing all
            // projects.
            if (codes.Count == 1 && codes[0] == "\x01none") return NoMatch(A("مشروعاً", "project"));
            // All matched codes (up to 20) go into the IN list, so a partial name can cover
            // several projects.
            w = " AND pr.code::text IN (" + string.Join(",", codes.Select(Q)) + ")"; lbl = m;
        }
        // A project's headcount plan carries the monthly figure per worker and how many workers
        // are planned, and a month is the unit a payslip is written in — so the period's budget
        // is the planned monthly total × days/30.
        var days = (decimal)(to - from).Days + 1;
        // c and d are the period start and end as date literals, placed inside the query several
        // times.
        string c = $"{D(from)}::date", d = $"{D(to)}::date";
        // Salaries: each assignment that overlaps the period adds actual_total × overlapping days
        // ÷ 30, where overlap = min(end or d, d) − max(start or c, c) + 1, floored at 0. For a
        // March period and an assignment from 20 March with no end and 3,000 per month, that is 12
        // days, so 1,200. Overtime counts approved amounts of employees assigned to the project on
        // that overtime date. The budget is the sum of headcount × budgeted_total. Projects with
        // no cost and no budget are dropped, and at most 60 are kept.
        var rows = await Rows($@"SELECT x.nm, x.sal::text, x.ot::text, x.bud::text, x.hc::text FROM (
                SELECT {Nm("pr")} AS nm,
                  COALESCE((SELECT SUM(COALESCE(a.actual_total,0) * GREATEST(0, LEAST(COALESCE(a.end_date, {d}), {d}) - GREATEST(COALESCE(a.start_date, {c}), {c}) + 1)::numeric / 30.0)
                     FROM project_manpower_assign a WHERE a.company_code::text = pr.company_code::text AND a.project_code::text = pr.code::text AND {Live("a")}
                       AND COALESCE(a.start_date, {c}) <= {d} AND COALESCE(a.end_date, {d}) >= {c} AND COALESCE(a.status,'Active') <> 'Cancelled'), 0) AS sal,
                  COALESCE((SELECT SUM(COALESCE(o.ot_amount,0)) FROM overtime_entries o WHERE o.company_code::text = pr.company_code::text AND {Live("o")} AND o.status = 'Approved'
                       AND o.ot_date BETWEEN {c} AND {d}
                       AND o.emp_id::text IN (SELECT a.emp_code::text FROM project_manpower_assign a WHERE a.company_code::text = pr.company_code::text AND a.project_code::text = pr.code::text AND {Live("a")}
                            AND COALESCE(a.start_date, '1900-01-01') <= o.ot_date AND COALESCE(a.end_date, '2999-12-31') >= o.ot_date)), 0) AS ot,
                  COALESCE((SELECT SUM(COALESCE(m.headcount,0) * COALESCE(m.budgeted_total,0)) FROM project_manpower_plan m
                       WHERE m.company_code::text = pr.company_code::text AND m.project_code::text = pr.code::text AND {Live("m")}), 0) AS bud,
                  (SELECT COUNT(DISTINCT a.emp_code) FROM project_manpower_assign a WHERE a.company_code::text = pr.company_code::text AND a.project_code::text = pr.code::text AND {Live("a")}
                       AND COALESCE(a.start_date, {c}) <= {d} AND COALESCE(a.end_date, {d}) >= {c} AND COALESCE(a.status,'Active') <> 'Cancelled') AS hc
                FROM projects pr WHERE pr.company_code::text = {Co} AND {Live("pr")}{w}) x
                WHERE x.sal + x.ot + x.bud > 0 ORDER BY x.sal + x.ot DESC LIMIT 60", 5);
        // A failed query and an empty result get different messages; the empty one names the
        // period.
        if (rows == null) return Fail(LastError);
        if (rows.Count == 0) return Fail(A("لا توجد تكلفة عمالة مسجّلة خلال " + pl + ".", "No labour cost is recorded in " + pl + "."));

        // The note starts with the period label and adds the matched project names when a filter
        // was used.
        var ans = new Answer { Title = A("تكلفة عمالة المشاريع", "Project labour cost"), Note = pl + (lbl.Length > 0 ? " · " + lbl : "") };
        ans.Columns.AddRange(new[] { A("المشروع", "Project"), A("الرواتب", "Salaries"), A("الإضافى", "Overtime"), A("الإجمالى", "Total"), A("الميزانية للفترة", "Budget for period"), A("الفرق", "Variance"), A("الموظفون", "Employees") });
        // Running totals are built from the rounded figures, so the sentence agrees with the sum
        // of the displayed cells.
        decimal tot = 0, bud = 0;
        foreach (var r in rows)
        {
            // Salary and overtime are rounded to whole units before they are added together.
            var sal = Math.Round(Dm(F(r, 2)), 0); var ot = Math.Round(Dm(F(r, 3)), 0); var all = sal + ot;
            // The monthly planned total is scaled to the period length: a budget of 90,000 over a
            // 15-day range gives 45,000.
            var budget = Math.Round(Dm(F(r, 4)) * days / 30m, 0);
            tot += all; bud += budget;
            // Without a budget, both the budget cell and the variance cell show a dash. Variance
            // is budget minus actual, so a positive value means spending stayed under budget.
            ans.Rows.Add(new[] { F(r, 1), N(sal), N(ot), N(all), budget > 0 ? N(budget) : "—", budget > 0 ? N(budget - all) : "—", F(r, 5) });
        }
        // The wording depends on whether any listed project has a budget at all.
        ans.Text = bud > 0
            ? A($"تكلفة العمالة خلال {pl}: {N(tot)} مقابل ميزانية {N(bud)} — الفرق {N(bud - tot)}.",
                $"Labour cost in {pl}: {N(tot)} against a budget of {N(bud)} — variance {N(bud - tot)}.")
            : A($"تكلفة العمالة خلال {pl}: {N(tot)}. لا توجد ميزانية عمالة فى خطط هذه المشاريع.",
                $"Labour cost in {pl}: {N(tot)}. These projects have no manpower budget in their plans.");
        // The formula and the sign convention are added to the note so that readers can check the
        // figures.
        ans.Note += A(" · الرواتب = إجمالى التعيين الشهرى × أيام التعيين ÷ 30 · الفرق الموجب = تحت الميزانية",
                      " · salaries = monthly assignment total × assigned days ÷ 30 · positive variance = under budget");
        return ans;
    }

    async Task<Answer?> ProOverdue()
    {
        // The transaction type is LEFT JOINed, so a type code with no row in the type table still
        // shows as its raw code.
        var typeName = _ar ? "COALESCE(NULLIF(ty.aname,''), ty.ename, t.type_code)" : "COALESCE(NULLIF(ty.ename,''), ty.aname, t.type_code)";
        // Only transactions that are Open, InProgress or OnHold and whose due date is before today
        // are counted, oldest due date first, up to 300. Days late is CURRENT_DATE − due_date, a
        // whole number of days.
        var rows = await Rows($@"SELECT t.code, {typeName}, COALESCE(t.emp_code::text,''), COALESCE(t.due_date::text,''), (CURRENT_DATE - t.due_date)::text, COALESCE(t.status,'')
                FROM pro_transactions t LEFT JOIN pro_transaction_types ty ON ty.company_code::text = t.company_code::text AND ty.code = t.type_code
                WHERE t.company_code::text = {Co} AND {Live("t")} AND t.status IN ('Open','InProgress','OnHold') AND t.due_date < CURRENT_DATE ORDER BY t.due_date LIMIT 300", 6);
        // An empty result is still Ok and gives the sentence with a count of 0.
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = A("المعاملات الحكومية المتأخرة", "Overdue government transactions") };
        ans.Columns.AddRange(new[] { A("المعاملة", "Transaction"), A("النوع", "Type"), A("الموظف", "Employee"), A("المهلة", "Due"), A("أيام التأخير", "Days late") });
        foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1), F(r, 2), F(r, 3), Sd(F(r, 4)), F(r, 5) });
        ans.Text = A($"{rows.Count} معاملة تجاوزت مهلتها.", $"{rows.Count} transactions are past their due date.");
        return ans;
    }

    async Task<Answer?> VoiceOpen()
    {
        // Counts per kind and category for cases still New or InReview, largest group first.
        var rows = await Rows($@"SELECT COALESCE(kind,''), COALESCE(category,''), COUNT(*)::text FROM ev_cases x
                WHERE x.company_code::text = {Co} AND {Live("x")} AND x.status IN ('New','InReview') GROUP BY 1, 2 ORDER BY COUNT(*) DESC", 3);
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = A("الاقتراحات والشكاوى المفتوحة", "Open suggestions and complaints"), Columns = { A("النوع", "Type"), A("التصنيف", "Category"), A("العدد", "Count") } };
        // Only the kind "Complaint" is shown as a complaint; any other kind, including empty, is
        // shown as a suggestion.
        foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1) == "Complaint" ? A("شكوى", "Complaint") : A("اقتراح", "Suggestion"), Cat(F(r, 2)), F(r, 3) });
        // The total is the sum of the group counts, not the number of groups.
        ans.Text = A(N(rows.Sum(x => Dm(F(x, 3)))) + " حالة تنتظر المعالجة.", N(rows.Sum(x => Dm(F(x, 3)))) + " cases are waiting to be handled.");
        return ans;
    }

    /// <summary>
    /// Maps a stored category key to display text. Keys not listed, including "", fall to Other, so
    /// several raw keys can share that label.
    /// </summary>
    string Cat(string k) => k switch
    {
        "Work" => A("بيئة العمل", "Work environment"), "Accommodation" => A("السكن", "Accommodation"),
        "Transport" => A("النقل", "Transport"), "Salary" => A("الرواتب والمستحقات", "Salary and dues"),
        "Safety" => A("السلامة", "Safety"), "Management" => A("الإدارة والإشراف", "Management"),
        "Food" => A("الطعام", "Food"), _ => A("أخرى", "Other")
    };

    // ---- 1. headcount ----

    async Task<Answer?> HcTotal(Prm p)
    {
        // Filters turns the project, department and nationality parameters into extra AND clauses
        // on alias e. none is set when any named filter matched nothing.
        var (w, lbl, none) = await Filters(p, withNat: true);
        if (none) return NoMatch(A("مطابقة", "match"));
        // A single COUNT over current employees (LiveE) plus the filter clauses. It always returns
        // exactly one row.
        var rows = await Rows($"SELECT COUNT(*)::text FROM employees e WHERE e.company_code::text = {Co} AND {LiveE}{w}", 1);
        if (rows == null) return Fail(LastError);
        // The filter label goes to the note, so "Active employees: 42" can be read against the
        // filters that produced it.
        return new Answer { Title = A("عدد الموظفين", "Headcount"), Text = A("عدد الموظفين الفعّالين: " + N(Dm(F(rows[0], 1))), "Active employees: " + N(Dm(F(rows[0], 1)))), Note = lbl };
    }

    async Task<Answer?> HcGroup(Prm p, string by)
    {
        // When grouping by nationality, the nationality filter is left off (withNat false), so
        // every nationality group is still shown.
        var (w, lbl, none) = await Filters(p, withNat: by != "nat");
        if (none) return NoMatch(A("مطابقة", "match"));
        // LEFT JOINs keep employees with no department, project or nationality under a localised
        // fallback label. Project means the current assignment (CurAssign), and any by value other
        // than dept or project groups by nationality.
        var sql = by switch
        {
            "dept" => $"SELECT COALESCE({Nm("d")}, {Q(A("بلا قسم", "No department"))}), COUNT(*)::text FROM employees e\r\n                    LEFT JOIN departments d ON d.company_code::text = e.company_code::text AND d.code::text = e.dept_id::text\r\n                    WHERE e.company_code::text = {Co} AND {LiveE}{w} GROUP BY 1 ORDER BY COUNT(*) DESC",
            "project" => $"SELECT COALESCE({Nm("pr")}, {Q(A("بلا مشروع", "No project"))}), COUNT(*)::text FROM employees e\r\n                    LEFT JOIN ({CurAssign}) ca ON ca.emp_code = e.emp_code::text\r\n                    LEFT JOIN projects pr ON pr.company_code::text = e.company_code::text AND pr.code::text = ca.project_code\r\n                    WHERE e.company_code::text = {Co} AND {LiveE}{w} GROUP BY 1 ORDER BY COUNT(*) DESC",
            _ => $"SELECT COALESCE({Nm("n")}, {Q(A("غير محددة", "Not set"))}), COUNT(*)::text FROM employees e\r\n                    LEFT JOIN nationalities n ON n.company_code::text = e.company_code::text AND n.code::text = e.nationality_id::text\r\n                    WHERE e.company_code::text = {Co} AND {LiveE}{w} GROUP BY 1 ORDER BY COUNT(*) DESC"
        };
        var rows = await Rows(sql, 2);
        if (rows == null) return Fail(LastError);
        // Title and first column header follow the same three-way choice as the query.
        var ans = new Answer { Title = by == "dept" ? A("الموظفون حسب القسم", "Headcount by department") : by == "project" ? A("الموظفون حسب المشروع", "Headcount by project") : A("الموظفون حسب الجنسية", "Headcount by nationality"), Note = lbl };
        ans.Columns.AddRange(new[] { by == "dept" ? A("القسم", "Department") : by == "project" ? A("المشروع", "Project") : A("الجنسية", "Nationality"), A("العدد", "Count") });
        foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1), N(Dm(F(r, 2))) });
        // The total is the sum of the group counts, which equals the filtered headcount because
        // every employee falls into exactly one group.
        ans.Text = A($"الإجمالى {N(rows.Sum(x => Dm(F(x, 2))))} موظف فى {rows.Count} مجموعة.", $"Total {N(rows.Sum(x => Dm(F(x, 2))))} employees in {rows.Count} groups.");
        return ans;
    }

    async Task<Answer?> Movers(Prm p, bool joiners)
    {
        // Joiners and leavers default to this month.
        var (from, to, pl) = Range(p, "this_month");
        var (w, lbl, none) = await Filters(p, withNat: true);
        if (none) return NoMatch(A("مطابقة", "match"));
        // The same query serves both lists; only the date column tested and shown changes.
        var col = joiners ? "e.hire_date" : "e.termination_date";
        var rows = await Rows($@"SELECT e.emp_code::text, {NameE}, COALESCE({Nm("d")}, ''), COALESCE({col}::text,''), COALESCE(e.termination_reason,'')
                FROM employees e LEFT JOIN departments d ON d.company_code::text = e.company_code::text AND d.code::text = e.dept_id::text
                WHERE e.company_code::text = {Co} AND {Live("e")} AND {col} BETWEEN {D(from)} AND {D(to)}{w} ORDER BY {col}", 5);
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = joiners ? A("المعيّنون الجدد", "New joiners") : A("منتهو الخدمة", "Leavers"), Note = pl + (lbl.Length > 0 ? " · " + lbl : "") };
        ans.Columns.AddRange(joiners ? new[] { A("الرقم", "No."), A("الاسم", "Name"), A("القسم", "Department"), A("تاريخ التعيين", "Hire date") }
                                     : new[] { A("الرقم", "No."), A("الاسم", "Name"), A("القسم", "Department"), A("تاريخ الانتهاء", "End date"), A("السبب", "Reason") });
        // Leavers get a fifth column with the termination reason; joiners stop at the hire date.
        foreach (var r in rows) ans.Rows.Add(joiners ? new[] { F(r, 1), F(r, 2), F(r, 3), Sd(F(r, 4)) } : new[] { F(r, 1), F(r, 2), F(r, 3), Sd(F(r, 4)), F(r, 5) });
        ans.Text = joiners ? A($"{rows.Count} موظف بدأوا العمل خلال {pl}.", $"{rows.Count} employees joined in {pl}.") : A($"{rows.Count} موظف انتهت خدمتهم خلال {pl}.", $"{rows.Count} employees left in {pl}.");
        return ans;
    }

    /// <summary>
    /// Keeps the first ten characters, the yyyy-MM-dd part of a date or timestamp text. Shorter
    /// text, such as "", is returned unchanged.
    /// </summary>
    static string Sd(string s) => s.Length >= 10 ? s.Substring(0, 10) : s;

    // ---- 2. attendance ----

    string AttJoin => "FROM daily_attendance a JOIN employees e ON e.company_code::text = a.company_code::text AND e.emp_code::text = a.emp_id::text WHERE a.company_code::text = " + Co + " AND " + Live("a");

    async Task<Answer?> Absent(Prm p)
    {
        // Absences default to today, which makes the single-day branch below the usual path.
        var (from, to, pl) = Range(p, "today");
        var (w, lbl, none) = await Filters(p, withNat: true);
        if (none) return NoMatch(A("مطابقة", "match"));
        var ans = new Answer { Title = A("الغياب", "Absences"), Note = pl + (lbl.Length > 0 ? " · " + lbl : "") };
        // A single day lists everyone absent; a longer range switches to a ranking by days absent
        // plus overall totals.
        if (from == to)
        {
            // AttJoin contains exactly one WHERE, so Replace inserts the department join just
            // before it, and the date and status conditions follow as ANDs.
            var rows = await Rows($@"SELECT e.emp_code::text, {NameE}, COALESCE({Nm("d")}, '') {AttJoin.Replace("WHERE", "LEFT JOIN departments d ON d.company_code::text = e.company_code::text AND d.code::text = e.dept_id::text WHERE")}
                    AND a.attendance_date = {D(from)} AND a.status = 'Absent'{w} ORDER BY 2", 3);
            if (rows == null) return Fail(LastError);
            ans.Columns.AddRange(new[] { A("الرقم", "No."), A("الاسم", "Name"), A("القسم", "Department") });
            foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1), F(r, 2), F(r, 3) });
            ans.Text = A($"عدد الغائبين {pl}: {rows.Count}.", $"Absent {pl}: {rows.Count}.");
            return ans;
        }
        // Top has already been clamped to 0..100 by Parse. 0 means not given, which falls back to
        // 20 rows.
        var n = p.Top > 0 ? p.Top : 20;
        // Up to n employees ranked by days absent, with ties broken by name.
        var top = await Rows($@"SELECT e.emp_code::text, {NameE}, COUNT(*)::text {AttJoin} AND a.attendance_date BETWEEN {D(from)} AND {D(to)} AND a.status = 'Absent'{w}
                GROUP BY 1, 2 ORDER BY COUNT(*) DESC, 2 LIMIT {n}", 3);
        // Totals are counted separately, so the sentence covers everyone absent and not only the
        // listed top n.
        var sum = await Rows($@"SELECT COUNT(*)::text, COUNT(DISTINCT a.emp_id)::text {AttJoin} AND a.attendance_date BETWEEN {D(from)} AND {D(to)} AND a.status = 'Absent'{w}", 2);
        // If either query fails, the whole answer fails; one table is never shown without its
        // totals.
        if (top == null || sum == null) return Fail(LastError);
        ans.Columns.AddRange(new[] { A("الرقم", "No."), A("الاسم", "Name"), A("أيام الغياب", "Absent days") });
        foreach (var r in top) ans.Rows.Add(new[] { F(r, 1), F(r, 2), F(r, 3) });
        ans.Text = A($"{N(Dm(F(sum[0], 1)))} يوم غياب لـ {N(Dm(F(sum[0], 2)))} موظف خلال {pl}. الجدول: الأكثر غياباً.", $"{N(Dm(F(sum[0], 1)))} absence days for {N(Dm(F(sum[0], 2)))} employees in {pl}. Table: most absent.");
        return ans;
    }

    async Task<Answer?> Late(Prm p)
    {
        var (from, to, pl) = Range(p, "today");
        var (w, lbl, none) = await Filters(p, withNat: true);
        if (none) return NoMatch(A("مطابقة", "match"));
        // A day counts as late when its status is Late or when it has late minutes. The ranking is
        // by total minutes, not by number of days.
        var n = p.Top > 0 ? p.Top : 20;
        var rows = await Rows($@"SELECT e.emp_code::text, {NameE}, COUNT(*)::text, COALESCE(SUM(COALESCE(a.late_minutes,0)),0)::text {AttJoin}
                AND a.attendance_date BETWEEN {D(from)} AND {D(to)} AND (a.status = 'Late' OR COALESCE(a.late_minutes,0) > 0){w}
                GROUP BY 1, 2 ORDER BY SUM(COALESCE(a.late_minutes,0)) DESC LIMIT {n}", 4);
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = A("التأخير", "Late arrivals"), Note = pl + (lbl.Length > 0 ? " · " + lbl : "") };
        ans.Columns.AddRange(new[] { A("الرقم", "No."), A("الاسم", "Name"), A("مرات التأخير", "Late days"), A("دقائق التأخير", "Late minutes") });
        foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1), F(r, 2), F(r, 3), N(Dm(F(r, 4))) });
        // The employee count and the minute total in the sentence cover only the listed rows, at
        // most n.
        ans.Text = A($"{rows.Count} موظف تأخروا خلال {pl}، بإجمالى {N(rows.Sum(x => Dm(F(x, 4))))} دقيقة.", $"{rows.Count} employees were late in {pl}, {N(rows.Sum(x => Dm(F(x, 4))))} minutes in total.");
        return ans;
    }

    async Task<Answer?> AttSummary(Prm p)
    {
        var (from, to, pl) = Range(p, "today");
        var (w, lbl, none) = await Filters(p, withNat: true);
        if (none) return NoMatch(A("مطابقة", "match"));
        // One row per attendance status, with its record count and its number of distinct
        // employees.
        var rows = await Rows($@"SELECT COALESCE(a.status,''), COUNT(*)::text, COUNT(DISTINCT a.emp_id)::text {AttJoin}
                AND a.attendance_date BETWEEN {D(from)} AND {D(to)}{w} GROUP BY 1 ORDER BY COUNT(*) DESC", 3);
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = A("ملخص الحضور", "Attendance summary"), Note = pl + (lbl.Length > 0 ? " · " + lbl : "") };
        ans.Columns.AddRange(new[] { A("الحالة", "Status"), A("السجلات", "Records"), A("الموظفون", "Employees") });
        foreach (var r in rows) ans.Rows.Add(new[] { StatusName(F(r, 1)), N(Dm(F(r, 2))), N(Dm(F(r, 3))) });
        // Late and EarlyLeave records are counted as present. Holiday, Weekend and other statuses
        // appear in the table but not in the sentence.
        var presents = rows.Where(x => F(x, 1) is "Present" or "Late" or "EarlyLeave").Sum(x => Dm(F(x, 2)));
        var absents = rows.Where(x => F(x, 1) == "Absent").Sum(x => Dm(F(x, 2)));
        var leave = rows.Where(x => F(x, 1) == "OnLeave").Sum(x => Dm(F(x, 2)));
        ans.Text = A($"حضور: {N(presents)} · غياب: {N(absents)} · إجازة: {N(leave)} سجل خلال {pl}.", $"Present: {N(presents)} · Absent: {N(absents)} · On leave: {N(leave)} records in {pl}.");
        return ans;
    }

    /// <summary>
    /// Known statuses are translated, empty becomes Not set, and any other value is shown as
    /// stored.
    /// </summary>
    string StatusName(string s) => s switch
    {
        "Present" => A("حاضر", "Present"), "Late" => A("متأخر", "Late"), "EarlyLeave" => A("انصراف مبكر", "Early leave"),
        "Absent" => A("غائب", "Absent"), "OnLeave" => A("إجازة", "On leave"), "Holiday" => A("عطلة", "Holiday"),
        "Weekend" => A("راحة أسبوعية", "Weekend"), "" => A("غير محددة", "Not set"), _ => s
    };

    // ---- 3. overtime ----

    async Task<Answer?> OtHours(Prm p)
    {
        // Approved overtime only, from the start of this month by default.
        var (from, to, pl) = Range(p, "this_month");
        var (w, lbl, none) = await Filters(p, withNat: true);
        if (none) return NoMatch(A("مطابقة", "match"));
        // Overtime is credited to each employee's current project from CurAssign, not to where it
        // was worked, and people with no current project fall under No project. The note below
        // says this.
        var rows = await Rows($@"SELECT COALESCE({Nm("pr")}, {Q(A("بلا مشروع", "No project"))}), COALESCE(SUM(o.total_hours),0)::text, COALESCE(SUM(o.ot_amount),0)::text, COUNT(DISTINCT o.emp_id)::text
                FROM overtime_entries o JOIN employees e ON e.company_code::text = o.company_code::text AND e.emp_code::text = o.emp_id::text
                LEFT JOIN ({CurAssign}) ca ON ca.emp_code = e.emp_code::text
                LEFT JOIN projects pr ON pr.company_code::text = o.company_code::text AND pr.code::text = ca.project_code
                WHERE o.company_code::text = {Co} AND {Live("o")} AND o.status = 'Approved' AND o.ot_date BETWEEN {D(from)} AND {D(to)}{w}
                GROUP BY 1 ORDER BY SUM(o.total_hours) DESC", 4);
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = A("ساعات العمل الإضافى المعتمدة", "Approved overtime hours"), Note = pl + (lbl.Length > 0 ? " · " + lbl : "") };
        ans.Columns.AddRange(new[] { A("المشروع", "Project"), A("الساعات", "Hours"), A("المبلغ", "Amount"), A("الموظفون", "Employees") });
        foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1), N(Dm(F(r, 2))), N(Dm(F(r, 3))), F(r, 4) });
        ans.Text = A($"إجمالى الإضافى المعتمد خلال {pl}: {N(rows.Sum(x => Dm(F(x, 2))))} ساعة بمبلغ {N(rows.Sum(x => Dm(F(x, 3))))}.", $"Approved overtime in {pl}: {N(rows.Sum(x => Dm(F(x, 2))))} hours, amount {N(rows.Sum(x => Dm(F(x, 3))))}.");
        ans.Note += A(" · المشروع حسب التعيين الحالى للموظف", " · project = the employee's current assignment");
        return ans;
    }

    // ---- 4. leave ----

    async Task<Answer?> OnLeave(Prm p)
    {
        // Leave defaults to today.
        var (from, to, pl) = Range(p, "today");
        var (w, lbl, none) = await Filters(p, withNat: true);
        if (none) return NoMatch(A("مطابقة", "match"));
        // Counts approved leave that overlaps the period (start <= to and end >= from) and that
        // has no actual return date recorded, ending soonest first.
        var rows = await Rows($@"SELECT e.emp_code::text, {NameE}, COALESCE({Nm("t")}, ''), l.start_date::text, l.end_date::text, COALESCE(l.total_days,0)::text
                FROM leave_requests l JOIN employees e ON e.company_code::text = l.company_code::text AND e.emp_code::text = l.emp_id::text
                LEFT JOIN leave_types t ON t.company_code::text = l.company_code::text AND t.code::text = l.leave_type_id::text
                WHERE l.company_code::text = {Co} AND {Live("l")} AND l.status = 'Approved' AND l.start_date <= {D(to)} AND l.end_date >= {D(from)}
                  AND l.actual_return_date IS NULL{w} ORDER BY l.end_date", 6);
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = A("الموظفون فى إجازة", "Employees on leave"), Note = pl + (lbl.Length > 0 ? " · " + lbl : "") };
        ans.Columns.AddRange(new[] { A("الرقم", "No."), A("الاسم", "Name"), A("النوع", "Type"), A("من", "From"), A("إلى", "To"), A("الأيام", "Days") });
        foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1), F(r, 2), F(r, 3), Sd(F(r, 4)), Sd(F(r, 5)), N(Dm(F(r, 6))) });
        ans.Text = A($"{rows.Count} موظف فى إجازة معتمدة خلال {pl}.", $"{rows.Count} employees on approved leave in {pl}.");
        return ans;
    }

    async Task<Answer?> LeaveBalance(Prm p)
    {
        // The balance needs a specific employee, so a missing name fails before any query runs.
        if (p.Employee.Length == 0) return Fail(A("حدّد الموظف بالاسم أو الرقم الوظيفى.", "Name the employee or give the employee number."));
        // Only the best single match is used, even when the text fits several people.
        var (code, name) = await MatchEmp(p.Employee);
        if (code.Length == 0) return NoMatch(A("موظفاً", "employee"));
        // Balances for the current calendar year only, one row per leave type, sorted by type
        // name.
        var rows = await Rows($@"SELECT COALESCE({Nm("t")}, b.leave_type_id::text), COALESCE(b.entitled_days,0)::text, COALESCE(b.carried_forward,0)::text, COALESCE(b.taken_days,0)::text,
                    COALESCE(b.pending_days,0)::text, COALESCE(b.remaining_days,0)::text
                FROM leave_balances b LEFT JOIN leave_types t ON t.company_code::text = b.company_code::text AND t.code::text = b.leave_type_id::text
                WHERE b.company_code::text = {Co} AND {Live("b")} AND b.emp_id::text = {Q(code)} AND b.balance_year = {DateTime.Today.Year} ORDER BY 1", 6);
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = A("رصيد الإجازات", "Leave balance"), Note = $"{code} - {name} · {DateTime.Today.Year}" };
        ans.Columns.AddRange(new[] { A("النوع", "Type"), A("المستحق", "Entitled"), A("المرحَّل", "Carried"), A("المأخوذ", "Taken"), A("قيد الاعتماد", "Pending"), A("المتبقى", "Remaining") });
        foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1), N(Dm(F(r, 2))), N(Dm(F(r, 3))), N(Dm(F(r, 4))), N(Dm(F(r, 5))), N(Dm(F(r, 6))) });
        // The sentence quotes the first type alphabetically, not a total across types.
        ans.Text = rows.Count == 0 ? A("لا يوجد رصيد مسجّل لهذا الموظف للعام الحالى.", "No balance is recorded for this employee this year.") : A($"المتبقى من {F(rows[0], 1)}: {N(Dm(F(rows[0], 6)))} يوم.", $"Remaining {F(rows[0], 1)}: {N(Dm(F(rows[0], 6)))} days.");
        return ans;
    }

    // ---- 5. documents ----

    async Task<Answer?> DocsExpiring(Prm p)
    {
        var (w, lbl, none) = await Filters(p, withNat: true);
        if (none) return NoMatch(A("مطابقة", "match"));
        // There is no lower bound, so documents that have already expired are listed as well as
        // those expiring within 30 days from today.
        var lim = D(DateTime.Today.AddDays(30));
        // Builds one SELECT for a single expiry column: a fixed document label, the expiry date
        // and the days left, which are negative once the date has passed.
        string ExpiryRows(string col, string ar, string en) => $"SELECT e.emp_code::text, {NameE}, {Q(A(ar, en))}, e.{col}::text, (e.{col} - CURRENT_DATE)::text FROM employees e WHERE e.company_code::text = {Co} AND {LiveE} AND e.{col} IS NOT NULL AND e.{col} <= {lim}{w}";
        // The four document columns are joined with UNION ALL and ordered by expiry date, so the
        // most overdue come first, up to 300 rows.
        var rows = await Rows($@"SELECT * FROM ({ExpiryRows("national_id_expiry", "البطاقة الشخصية", "QID")} UNION ALL {ExpiryRows("passport_expiry", "جواز السفر", "Passport")}
                UNION ALL {ExpiryRows("health_card_expiry", "البطاقة الصحية", "Health card")} UNION ALL {ExpiryRows("prof_license_expiry", "الرخصة المهنية", "Professional licence")}) x ORDER BY 4 LIMIT 300", 5);
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = A("المستندات المنتهية أو القريبة من الانتهاء", "Expired or expiring documents"), Note = A("خلال 30 يوماً", "within 30 days") + (lbl.Length > 0 ? " · " + lbl : "") };
        ans.Columns.AddRange(new[] { A("الرقم", "No."), A("الاسم", "Name"), A("المستند", "Document"), A("الانتهاء", "Expiry"), A("الأيام", "Days") });
        foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1), F(r, 2), F(r, 3), Sd(F(r, 4)), F(r, 5) });
        // Negative days count as expired. A document that expires today has 0 days and counts as
        // expiring, and one dated yesterday (−1) counts as expired.
        var expired = rows.Count(x => In(F(x, 5)) < 0);
        ans.Text = A($"{rows.Count} مستند: {expired} منتهٍ و{rows.Count - expired} ينتهى خلال 30 يوماً.", $"{rows.Count} documents: {expired} expired and {rows.Count - expired} expiring within 30 days.");
        return ans;
    }

    // ---- 6. payroll ----

    async Task<Answer?> PayrollLast()
    {
        // The latest run is the highest pay_period_id, with modified_at breaking ties. Runs with
        // no period sort last.
        var rows = await Rows($@"SELECT run_code::text, COALESCE(pay_period_id::text,''), COALESCE(total_employees,0)::text, COALESCE(total_basic,0)::text, COALESCE(total_net,0)::text, COALESCE(status,'')
                FROM payroll_runs x WHERE x.company_code::text = {Co} AND {Live("x")} ORDER BY x.pay_period_id DESC NULLS LAST, x.modified_at DESC LIMIT 1", 6);
        if (rows == null) return Fail(LastError);
        if (rows.Count == 0) return Fail(A("لا يوجد مسير رواتب بعد.", "There is no payroll run yet."));
        var r = rows[0];
        var ans = new Answer { Title = A("آخر مسير رواتب", "Latest payroll run") };
        ans.Columns.Add(A("المسير", "Run")); ans.Columns.Add(A("الفترة", "Period")); ans.Columns.Add(A("الموظفون", "Employees"));
        ans.Columns.Add(A("الأساسى", "Basic")); ans.Columns.Add(A("الصافى", "Net")); ans.Columns.Add(A("الحالة", "Status"));
        ans.Rows.Add(new[] { F(r, 1), F(r, 2), F(r, 3), N(Dm(F(r, 4))), N(Dm(F(r, 5))), F(r, 6) });
        ans.Text = A($"آخر مسير ({F(r, 1)}): صافى {N(Dm(F(r, 5)))} لـ {F(r, 3)} موظف.", $"Latest run ({F(r, 1)}): net {N(Dm(F(r, 5)))} for {F(r, 3)} employees.");
        return ans;
    }

    async Task<Answer?> PayrollByProject()
    {
        // The lr CTE picks the latest run the same way as PayrollLast. Payslips of that run are
        // then grouped by each employee's current project.
        var rows = await Rows($@"WITH lr AS (SELECT run_code::text AS rc FROM payroll_runs x WHERE x.company_code::text = {Co} AND {Live("x")} ORDER BY x.pay_period_id DESC NULLS LAST, x.modified_at DESC LIMIT 1)
                SELECT COALESCE({Nm("pr")}, {Q(A("بلا مشروع", "No project"))}), COUNT(*)::text, COALESCE(SUM(s.net_salary),0)::text, (SELECT rc FROM lr)
                FROM payslips s LEFT JOIN ({CurAssign}) ca ON ca.emp_code = s.emp_id::text
                LEFT JOIN projects pr ON pr.company_code::text = s.company_code::text AND pr.code::text = ca.project_code
                WHERE s.company_code::text = {Co} AND {Live("s")} AND s.payroll_run_id::text = (SELECT rc FROM lr) GROUP BY 1 ORDER BY SUM(s.net_salary) DESC", 4);
        if (rows == null) return Fail(LastError);
        if (rows.Count == 0) return Fail(A("لا توجد كشوف رواتب فى آخر مسير.", "The latest run has no payslips."));
        // Every row carries the run code in its fourth column, so the first row is enough for the
        // note.
        var ans = new Answer { Title = A("صافى الرواتب حسب المشروع", "Net payroll by project"), Note = A("آخر مسير: ", "Latest run: ") + F(rows[0], 4) + A(" · المشروع حسب التعيين الحالى", " · project = current assignment") };
        ans.Columns.AddRange(new[] { A("المشروع", "Project"), A("الموظفون", "Employees"), A("الصافى", "Net") });
        foreach (var r in rows) ans.Rows.Add(new[] { F(r, 1), F(r, 2), N(Dm(F(r, 3))) });
        ans.Text = A($"الإجمالى {N(rows.Sum(x => Dm(F(x, 3))))} موزّعاً على {rows.Count} مجموعة.", $"Total {N(rows.Sum(x => Dm(F(x, 3))))} across {rows.Count} groups.");
        return ans;
    }

    // ---- 7. employee ----

    async Task<Answer?> EmpInfo(Prm p)
    {
        if (p.Employee.Length == 0) return Fail(A("حدّد الموظف بالاسم أو الرقم الوظيفى.", "Name the employee or give the employee number."));
        // The matched name is discarded, because the detail query reads it again together with the
        // other fields.
        var (code, _) = await MatchEmp(p.Employee);
        if (code.Length == 0) return NoMatch(A("موظفاً", "employee"));
        // The employee is read by exact code with no status filter, and every descriptive field is
        // LEFT JOINed, so a missing link shows as "" instead of dropping the row.
        var rows = await Rows($@"SELECT e.emp_code::text, {NameE}, COALESCE({Nm("j")}, ''), COALESCE({Nm("d")}, ''), COALESCE({Nm("pr")}, ''), COALESCE(e.hire_date::text,''), COALESCE(e.emp_status,''), COALESCE({Nm("n")}, '')
                FROM employees e
                LEFT JOIN job_titles j ON j.company_code::text = e.company_code::text AND j.code::text = e.job_title_id::text
                LEFT JOIN departments d ON d.company_code::text = e.company_code::text AND d.code::text = e.dept_id::text
                LEFT JOIN nationalities n ON n.company_code::text = e.company_code::text AND n.code::text = e.nationality_id::text
                LEFT JOIN ({CurAssign}) ca ON ca.emp_code = e.emp_code::text
                LEFT JOIN projects pr ON pr.company_code::text = e.company_code::text AND pr.code::text = ca.project_code
                WHERE e.company_code::text = {Co} AND e.emp_code::text = {Q(code)} LIMIT 1", 8);
        // An empty result falls back to a generic message when no query error was recorded.
        if (rows == null || rows.Count == 0) return Fail(LastError.Length > 0 ? LastError : A("لا توجد بيانات.", "No data."));
        var r = rows[0];
        var ans = new Answer { Title = A("بيانات الموظف", "Employee details"), Columns = { A("البند", "Field"), A("القيمة", "Value") } };
        ans.Rows.Add(new[] { A("الرقم", "No."), F(r, 1) });
        ans.Rows.Add(new[] { A("الاسم", "Name"), F(r, 2) });
        ans.Rows.Add(new[] { A("المسمى", "Job title"), F(r, 3) });
        ans.Rows.Add(new[] { A("القسم", "Department"), F(r, 4) });
        ans.Rows.Add(new[] { A("المشروع الحالى", "Current project"), F(r, 5) });
        ans.Rows.Add(new[] { A("تاريخ التعيين", "Hire date"), Sd(F(r, 6)) });
        ans.Rows.Add(new[] { A("الحالة", "Status"), F(r, 7) });
        ans.Rows.Add(new[] { A("الجنسية", "Nationality"), F(r, 8) });
        ans.Text = F(r, 2) + " — " + F(r, 3);
        return ans;
    }

    // ---- 8. manpower ----

    async Task<Answer?> Manpower(Prm p)
    {
        // b holds the optional project clause on the plan alias pl, and lbl holds the matched
        // names for the note.
        string b = "", lbl = "";
        if (p.Project.Length > 0)
        {
            var (codes, m) = await Match("projects", p.Project);
            if (codes.Count == 1 && codes[0] == "\x01none") return NoMatch(A("مشروعاً", "project"));
            b = " AND pl.project_code::text IN (" + string.Join(",", codes.Select(Q)) + ")"; lbl = m;
        }
        // Actual is the number of current live assignments whose plan_code equals the plan row's
        // position_code. The position label falls back from job title to position_desc to
        // position_code.
        var rows = await Rows($@"SELECT COALESCE({Nm("pr")}, pl.project_code::text), COALESCE(NULLIF({Nm("j")}, ''), pl.position_desc, pl.position_code::text), COALESCE(pl.headcount,0)::text,
                    (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.company_code::text = pl.company_code::text AND a.plan_code::text = pl.position_code::text AND {Live("a")}
                       AND COALESCE(a.start_date, CURRENT_DATE) <= CURRENT_DATE AND (a.end_date IS NULL OR a.end_date >= CURRENT_DATE)
                       AND COALESCE(a.status,'Active') NOT IN ('Ended','Transferred','Cancelled','Terminated'))::text
                FROM project_manpower_plan pl
                LEFT JOIN projects pr ON pr.company_code::text = pl.company_code::text AND pr.code::text = pl.project_code::text
                LEFT JOIN job_titles j ON j.company_code::text = pl.company_code::text AND j.code::text = pl.job_title_id::text
                WHERE pl.company_code::text = {Co} AND {Live("pl")}{b} ORDER BY 1, 2 LIMIT 500", 4);
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = A("خطة العمالة مقابل الفعلى", "Manpower plan vs actual"), Note = lbl };
        ans.Columns.AddRange(new[] { A("المشروع", "Project"), A("الوظيفة", "Position"), A("المخطط", "Planned"), A("الفعلى", "Actual"), A("الفجوة", "Gap") });
        decimal plan = 0, act = 0;
        foreach (var r in rows)
        {
            // Gap is actual − planned, so a negative value means the position is short of staff:
            // planned 10 with 7 assigned gives −3.
            var hc = Dm(F(r, 3)); var got = Dm(F(r, 4)); plan += hc; act += got;
            ans.Rows.Add(new[] { F(r, 1), F(r, 2), N(hc), N(got), N(got - hc) });
        }
        ans.Text = A($"المخطط {N(plan)} والفعلى {N(act)} — الفجوة {N(act - plan)}.", $"Planned {N(plan)}, actual {N(act)} — gap {N(act - plan)}.");
        return ans;
    }

    // ---- 9. pending ----

    async Task<Answer?> Pending()
    {
        // Four sources are combined with UNION ALL. Workflow requests are grouped per category, so
        // each category gives its own row tagged "req:" plus the category.
        var rows = await Rows($@"SELECT 'leave', COUNT(*)::text FROM leave_requests x WHERE x.company_code::text = {Co} AND {Live("x")} AND x.status = 'Pending'
                UNION ALL SELECT 'ot', COUNT(*)::text FROM overtime_entries x WHERE x.company_code::text = {Co} AND {Live("x")} AND x.status = 'Pending'
                UNION ALL SELECT 'req:' || COALESCE(x.category,''), COUNT(*)::text FROM request_instances x WHERE x.company_code::text = {Co} AND {Live("x")} AND x.status = 'Pending' GROUP BY x.category
                UNION ALL SELECT 'transfer', COUNT(*)::text FROM project_transfer_requests x WHERE x.company_code::text = {Co} AND {Live("x")} AND x.status = 'Pending'", 2);
        if (rows == null) return Fail(LastError);
        var ans = new Answer { Title = A("الطلبات المعلّقة", "Pending requests"), Columns = { A("النوع", "Type"), A("العدد", "Count") } };
        // Zero counts are hidden from the table. The total sums every row, and zeros add nothing
        // to it.
        foreach (var r in rows.Where(x => Dm(F(x, 2)) > 0))
        {
            var k = F(r, 1);
            // Keys longer than four characters are "req:" followed by a category, and that
            // category is shown. A bare "req:" from an empty category is shown as other.
            var label = k switch { "leave" => A("طلبات إجازة", "Leave requests"), "ot" => A("عمل إضافى", "Overtime entries"), "transfer" => A("تنقلات بين المشاريع", "Project transfers"), _ => A("سير موافقات: ", "Workflow: ") + (k.Length > 4 ? k.Substring(4) : A("أخرى", "other")) };
            ans.Rows.Add(new[] { label, N(Dm(F(r, 2))) });
        }
        ans.Text = A("الإجمالى " + N(rows.Sum(x => Dm(F(x, 2)))) + " طلب ينتظر الاعتماد.", N(rows.Sum(x => Dm(F(x, 2)))) + " requests are waiting for approval.");
        return ans;
    }

    // ---------------------------------------------------------------- filters

    async Task<(string where, string label, bool none)> Filters(Prm p, bool withNat = true)
    {
        // Every clause is written against employee alias e, so callers must join employees as e. A
        // filter that matches nothing still adds its clause and sets none, and callers are
        // expected to stop on none.
        var sb = new System.Text.StringBuilder(); var lbl = new List<string>(); bool none = false;
        if (p.Project.Length > 0)
        {
            var (codes, m) = await Match("projects", p.Project);
            if (codes.Count == 1 && codes[0] == "\x01none") none = true;
            // Through the assignment table, by each employee's current project.
            sb.Append($" AND e.emp_code::text IN (SELECT emp_code FROM ({CurAssign}) ca WHERE ca.project_code IN ({InList(codes)}))"); lbl.Add(A("المشروع: ", "Project: ") + m);
        }
        // Department is compared through dept_id as text against the matched codes.
        if (p.Dept.Length > 0)
        {
            var (codes, m) = await Match("departments", p.Dept);
            if (codes.Count == 1 && codes[0] == "\x01none") none = true;
            sb.Append($" AND e.dept_id::text IN ({InList(codes)})"); lbl.Add(A("القسم: ", "Department: ") + m);
        }
        // Nationality is skipped when withNat is false, which HcGroup uses while grouping by
        // nationality.
        if (withNat && p.Nationality.Length > 0)
        {
            var (codes, m) = await Match("nationalities", p.Nationality);
            if (codes.Count == 1 && codes[0] == "\x01none") none = true;
            sb.Append($" AND e.nationality_id::text IN ({InList(codes)})"); lbl.Add(A("الجنسية: ", "Nationality: ") + m);
        }
        // The labels are joined with middle dots, for example "Project: A · Department: B".
        return (sb.ToString(), string.Join(" · ", lbl), none);
    }

    /// <summary>
    /// Comma-separated SQL literals for an IN clause. Matched lists always have at least one
    /// element, so the clause is never empty.
    /// </summary>
    static string InList(List<string> codes) => string.Join(",", codes.Select(Q));
    /// <summary>
    /// Failure answer: Ok is false and the message goes into Text.
    /// </summary>
    Answer Fail(string msg) => new() { Ok = false, Text = msg };
    /// <summary>
    /// Failure answer for a named filter or person that was not found, with the noun supplied by
    /// the caller.
    /// </summary>
    Answer NoMatch(string what) => new() { Ok = false, Text = A("لم أجد " + what + " بهذا الاسم.", "I could not find a " + what + " with that name.") };

    // ---------------------------------------------------------------- advice

    public async Task<(string? facts, string error, string note, List<Opp> opps)> BuildAdviseAsync(string q, string paramsJson)
    {
        // Advice looks at the last 30 days by default, and the same project, department and
        // nationality filters apply as for lookups.
        var p = Prm.Parse(paramsJson);
        try
        {
            var (from, to, pl) = Range(p, "last_30_days");
            var (w, lbl, none) = await Filters(p, withNat: true);
            if (none) return (null, A("لم أجد مطابقة للمشروع أو القسم.", "No matching project or department."), "", new List<Opp>());
            // A null list means either an unknown advice key or a failed query; the two are told
            // apart below through LastError.
            List<Opp>? opps = q switch
            {
                "advise.ot" => await OppsOt(from, to, w),
                "advise.absence" => await OppsAbsence(from, to, w),
                _ => null
            };
            // A recorded query error takes precedence over the unsupported-key message.
            if (opps == null)
                return (null, LastError.Length > 0 ? LastError : A("هذه الاقتراحات غير مدعومة فى هذه النسخة من البرنامج.", "These suggestions are not supported in this version of the program."), "", new List<Opp>());
            if (opps.Count == 0)
                return (null, A("لم يجد البرنامج فرصاً واضحة خلال " + pl + ".", "The program found no clear opportunities in " + pl + "."), "", new List<Opp>());
            // Only the ten findings with the highest Impact are kept, and they are numbered 1..n
            // in that order. The model is expected to return advice keyed by these ids.
            opps = opps.OrderByDescending(o => o.Impact).Take(10).ToList();
            for (int i = 0; i < opps.Count; i++) opps[i].Id = i + 1;
            // The facts hold ids, types, numbers and impacts but not the Finding sentences. Any
            // names inside Numbers have already been replaced by placeholder codes.
            var facts = JsonSerializer.Serialize(new
            {
                lang = _ar ? "ar" : "en",
                period = pl,
                items = opps.Select(o => new { id = o.Id, type = o.Type, numbers = o.Numbers, impact = o.Impact })
            });
            // The ranked findings are returned as well, so the caller can later pass the same list
            // to AdviseAnswer.
            return (facts, "", pl + (lbl.Length > 0 ? " · " + lbl : ""), opps);
        }
        catch (Exception ex) { return (null, ex.Message, "", new List<Opp>()); }
    }

    public Answer AdviseAnswer(string modelText, List<Opp> opps, string note)
    {
        // Advice text keyed by finding id. Ids that are missing or invalid are simply left out.
        var advice = new Dictionary<int, string>();
        try
        {
            var s = modelText ?? "";
            // Everything from the first { to the last } is taken, so prose or code fences around
            // the model's JSON are ignored.
            int start = s.IndexOf('{'), end = s.LastIndexOf('}');
            if (start >= 0 && end > start)
            {
                using var doc = JsonDocument.Parse(s.Substring(start, end - start + 1));
                if (doc.RootElement.TryGetProperty("items", out var items) && items.ValueKind == JsonValueKind.Array)
                {
                    foreach (var it in items.EnumerateArray())
                    {
                        // The id may be a number or numeric text. A non-integer number makes
                        // GetInt32 throw, which the catch absorbs; advice read before that point
                        // is kept.
                        int id = it.TryGetProperty("id", out var iv) ? iv.ValueKind == JsonValueKind.Number ? iv.GetInt32() : In(iv.ToString()) : 0;
                        var text = it.TryGetProperty("advice", out var av) ? av.GetString() ?? "" : "";
                        // Only a positive id with non-empty advice is stored, after placeholder
                        // codes are turned back into names. A repeated id keeps the last advice
                        // given for it.
                        if (id > 0 && text.Length > 0) advice[id] = Decode(text);
                    }
                }
            }
        }
        catch { }
        // The note tells readers which parts come from the program and which from the model.
        var ans = new Answer { Title = A("💡 اقتراحات", "💡 Suggestions"), Note = note + A(" · الأرقام من البرنامج، والصياغة من الذكاء الاصطناعى", " · numbers from the program, wording from AI") };
        ans.Columns.AddRange(new[] { "#", A("الملاحظة", "Finding"), A("الاقتراح", "Suggestion") });
        // Every finding gets a row even when the model said nothing about it, and a dash marks the
        // missing advice.
        foreach (var o in opps) ans.Rows.Add(new[] { o.Id.ToString(Inv), o.Finding, advice.TryGetValue(o.Id, out var t) ? t : "—" });
        // When no advice could be read at all, the text says so, and the program's findings still
        // stand on their own.
        ans.Text = advice.Count == 0
            ? A("تعذّرت قراءة الاقتراحات؛ الملاحظات أدناه من البرنامج.", "The suggestions could not be read; the findings below are from the program.")
            : A($"{opps.Count} ملاحظة و{advice.Count} اقتراحاً.", $"{opps.Count} findings and {advice.Count} suggestions.");
        return ans;
    }

    async Task<List<Opp>?> OppsOt(DateTime from, DateTime to, string w)
    {
        // The comparison period has the same length and ends the day before from: for 10–19 June
        // (10 days) it runs from 31 May to 9 June.
        var days = (to - from).Days + 1;
        var pf = from.AddDays(-days); var pt = from.AddDays(-1);
        // 208 hours is taken as one full-time month and scaled to the period length, so a 15-day
        // period gives 104.
        var monthHours = 208m * days / 30m;
        // Shared FROM and WHERE for approved overtime in a window. The filter clauses w refer to
        // alias e, which this join provides.
        string OtFrom(DateTime f, DateTime t) => $@"FROM overtime_entries o JOIN employees e ON e.company_code::text = o.company_code::text AND e.emp_code::text = o.emp_id::text
                WHERE o.company_code::text = {Co} AND {Live("o")} AND o.status = 'Approved' AND o.ot_date BETWEEN {D(f)} AND {D(t)}{w}";

        // Replace inserts the current-assignment and project joins before the WHERE. The last
        // column counts every current assignee of that project, and only the five projects with
        // the highest amounts are kept.
        var byProj = await Rows($@"SELECT COALESCE({Nm("pr")}, '-'), COALESCE(SUM(o.total_hours),0)::text, COALESCE(SUM(o.ot_amount),0)::text, COUNT(DISTINCT o.emp_id)::text,
                    (SELECT COUNT(*) FROM ({CurAssign}) c2 WHERE c2.project_code = ca.project_code)::text
                {OtFrom(from, to).Replace("WHERE o.company_code", "LEFT JOIN (" + CurAssign + ") ca ON ca.emp_code = e.emp_code::text LEFT JOIN projects pr ON pr.company_code::text = o.company_code::text AND pr.code::text = ca.project_code WHERE o.company_code")}
                GROUP BY 1, ca.project_code HAVING SUM(o.total_hours) > 0 ORDER BY SUM(o.ot_amount) DESC NULLS LAST LIMIT 5", 5);
        // The hour threshold scales as 20 hours per 30 days, so 30 days gives 20 and 15 days gives
        // 10. D0 writes it to one decimal as plain invariant text.
        var byEmp = await Rows($@"SELECT {NameE}, COALESCE(SUM(o.total_hours),0)::text, COUNT(DISTINCT o.ot_date)::text, COALESCE(SUM(o.ot_amount),0)::text {OtFrom(from, to)}
                GROUP BY e.emp_code, 1 HAVING SUM(o.total_hours) >= {D0(20m * days / 30m)} ORDER BY SUM(o.total_hours) DESC LIMIT 5", 4);
        var tot = await Rows("SELECT COALESCE(SUM(o.total_hours),0)::text, COALESCE(SUM(o.ot_amount),0)::text " + OtFrom(from, to), 2);
        var prev = await Rows("SELECT COALESCE(SUM(o.total_hours),0)::text, COALESCE(SUM(o.ot_amount),0)::text " + OtFrom(pf, pt), 2);
        // Pending entries whose overtime date is more than seven days before today. The period is
        // not applied here, but the filters are.
        var pending = await Rows($@"SELECT COUNT(*)::text, COALESCE(SUM(o.total_hours),0)::text FROM overtime_entries o JOIN employees e ON e.company_code::text = o.company_code::text AND e.emp_code::text = o.emp_id::text
                WHERE o.company_code::text = {Co} AND {Live("o")} AND o.status = 'Pending' AND o.ot_date < CURRENT_DATE - 7{w}", 2);
        // Any failed query gives null, and BuildAdviseAsync then reports LastError instead of
        // offering partial findings.
        if (byProj == null || byEmp == null || tot == null || prev == null || pending == null) return null;

        var list = new List<Opp>();
        decimal hours = Dm(F(tot[0], 1)), amount = Dm(F(tot[0], 2)), hoursPrev = Dm(F(prev[0], 1)), amountPrev = Dm(F(prev[0], 2));
        // A trend finding appears only when there were hours this period. Its impact is the
        // increase in amount, floored at 0 when spending fell.
        if (hours > 0)
        {
            list.Add(new Opp
            {
                Type = "overtime_trend", Impact = Math.Max(0m, amount - amountPrev),
                Numbers = new() { ["ot_hours"] = hours, ["ot_hours_prev"] = hoursPrev, ["ot_amount"] = Math.Round(amount, 0), ["ot_amount_prev"] = Math.Round(amountPrev, 0), ["trend"] = Trend(hours, hoursPrev) },
                Finding = A($"إجمالى الإضافى المعتمد {N(hours)} ساعة بمبلغ {N(Math.Round(amount, 0))} (الفترة السابقة {N(hoursPrev)} ساعة بمبلغ {N(Math.Round(amountPrev, 0))}).",
                            $"Total approved overtime {N(hours)} hours, amount {N(Math.Round(amount, 0))} (previous period {N(hoursPrev)} hours, {N(Math.Round(amountPrev, 0))}).")
            });
        }
        foreach (var r in byProj)
        {
            var h = Dm(F(r, 2)); var amt = Math.Round(Dm(F(r, 3)), 0);
            // Hours divided by the scaled month, to one decimal. 312 hours over 30 days is 1.5
            // workers, and anything under 0.5 is skipped.
            var fte = monthHours > 0 ? Math.Round(h / monthHours, 1) : 0m;
            if (fte < 0.5m) continue;
            list.Add(new Opp
            {
                Type = "project_overtime", Impact = amt,
                Numbers = new() { ["project"] = Code("P", F(r, 1)), ["ot_hours"] = h, ["ot_amount"] = amt, ["employees_with_ot"] = Dm(F(r, 4)), ["headcount"] = Dm(F(r, 5)), ["full_time_equivalent"] = fte },
                Finding = A($"{F(r, 1)}: {N(h)} ساعة إضافى بمبلغ {N(amt)} من {F(r, 4)} موظف، أى ما يعادل {N(fte)} عامل بدوام كامل.",
                            $"{F(r, 1)}: {N(h)} overtime hours, amount {N(amt)}, by {F(r, 4)} employees — equal to {N(fte)} full-time workers.")
            });
        }
        foreach (var r in byEmp)
        {
            var h = Dm(F(r, 2)); var amt = Math.Round(Dm(F(r, 4)), 0);
            list.Add(new Opp
            {
                Type = "employee_overtime", Impact = amt,
                Numbers = new() { ["employee"] = Code("E", F(r, 1)), ["ot_hours"] = h, ["ot_days"] = Dm(F(r, 3)), ["ot_amount"] = amt },
                Finding = A($"{F(r, 1)}: {N(h)} ساعة إضافى فى {F(r, 3)} يوم بمبلغ {N(amt)}.",
                            $"{F(r, 1)}: {N(h)} overtime hours on {F(r, 3)} days, amount {N(amt)}.")
            });
        }
        // Stale approvals get an impact of 0, so they rank last and are the first to be cut when
        // there are more than ten findings.
        var waiting = Dm(F(pending[0], 1));
        if (waiting > 0)
        {
            list.Add(new Opp
            {
                Type = "pending_overtime_approvals", Impact = 0,
                Numbers = new() { ["pending_entries_older_than_7_days"] = waiting, ["pending_hours"] = Dm(F(pending[0], 2)) },
                Finding = A(N(waiting) + " طلب إضافى (" + N(Dm(F(pending[0], 2))) + " ساعة) ينتظر الاعتماد منذ أكثر من 7 أيام.",
                            N(waiting) + " overtime entries (" + N(Dm(F(pending[0], 2))) + " hours) have waited more than 7 days for approval.")
            });
        }
        return list;
    }

    async Task<List<Opp>?> OppsAbsence(DateTime from, DateTime to, string w)
    {
        // Counts Absent records inside a larger grouping, so one query can give both the total
        // records and the absences.
        const string absentSum = "SUM(CASE WHEN a.status='Absent' THEN 1 ELSE 0 END)";
        var days = (to - from).Days + 1;
        var pf = from.AddDays(-days); var pt = from.AddDays(-1);
        // Shared attendance FROM and WHERE for a window, with the filter clauses appended.
        string AttFrom(DateTime f, DateTime t) => $"{AttJoin} AND a.attendance_date BETWEEN {D(f)} AND {D(t)}{w}";

        var tot = await Rows("SELECT COUNT(*)::text, " + absentSum + "::text, COALESCE(SUM(COALESCE(a.late_minutes,0)),0)::text " + AttFrom(from, to), 3);
        var prev = await Rows("SELECT COUNT(*)::text, " + absentSum + "::text " + AttFrom(pf, pt), 2);
        // Projects need at least 20 records to count, and are ranked by absence rate; only the top
        // four are kept.
        var byProj = await Rows($@"SELECT COALESCE({Nm("pr")}, '-'), COUNT(*)::text, {absentSum}::text
                {AttFrom(from, to).Replace("WHERE a.company_code", "LEFT JOIN (" + CurAssign + ") ca ON ca.emp_code = e.emp_code::text LEFT JOIN projects pr ON pr.company_code::text = e.company_code::text AND pr.code::text = ca.project_code WHERE a.company_code")}
                GROUP BY 1 HAVING COUNT(*) >= 20 ORDER BY {absentSum}::numeric / COUNT(*) DESC LIMIT 4", 3);
        // Employees absent on at least three days in the period, most absent first, up to five.
        var byEmp = await Rows($"SELECT {NameE}, COUNT(*)::text {AttFrom(from, to)} AND a.status = 'Absent' GROUP BY e.emp_code, 1 HAVING COUNT(*) >= 3 ORDER BY COUNT(*) DESC LIMIT 5", 2);
        // Absences and records for each ISO weekday (1 = Monday … 7 = Sunday) across the period.
        var byDow = await Rows($"SELECT EXTRACT(ISODOW FROM a.attendance_date)::int::text, {absentSum}::text, COUNT(*)::text {AttFrom(from, to)} GROUP BY 1", 3);
        var late = await Rows($@"SELECT {NameE}, COUNT(*)::text, COALESCE(SUM(COALESCE(a.late_minutes,0)),0)::text {AttFrom(from, to)} AND COALESCE(a.late_minutes,0) > 0
                GROUP BY e.emp_code, 1 HAVING COUNT(*) >= 3 ORDER BY SUM(COALESCE(a.late_minutes,0)) DESC LIMIT 4", 3);
        // Any failed query gives null, and the caller reports LastError.
        if (tot == null || prev == null || byProj == null || byEmp == null || byDow == null || late == null) return null;

        var list = new List<Opp>();
        var records = Dm(F(tot[0], 1)); var absent = Dm(F(tot[0], 2));
        // Pct gives 0 when the denominator is 0, so these lines are safe to run before the
        // no-records check.
        var pct = Pct(absent, records); var pctPrev = Pct(Dm(F(prev[0], 2)), Dm(F(prev[0], 1)));
        // With no attendance records at all, an empty list goes back, and the caller reports that
        // no opportunities were found.
        if (records == 0) return list;
        // The overall finding is added only when there is at least one absence, with impact equal
        // to the number of absent days.
        if (absent > 0)
        {
            list.Add(new Opp
            {
                Type = "absence_trend", Impact = absent,
                Numbers = new() { ["attendance_records"] = records, ["absent_days"] = absent, ["absent_pct"] = pct, ["absent_pct_prev"] = pctPrev, ["trend"] = Trend(pct, pctPrev) },
                Finding = A($"نسبة الغياب {N(pct)}% ({N(absent)} يوم من {N(records)} سجل)، وكانت {N(pctPrev)}% فى الفترة السابقة.",
                            $"Absence rate {N(pct)}% ({N(absent)} days out of {N(records)} records); it was {N(pctPrev)}% in the previous period.")
            });
        }
        foreach (var r in byProj)
        {
            var recs = Dm(F(r, 2)); var abs = Dm(F(r, 3)); var rate = Pct(abs, recs);
            // A project is reported only when its absence rate is strictly above the overall rate.
            if (abs == 0 || rate <= pct) continue;
            list.Add(new Opp
            {
                Type = "project_absence", Impact = abs,
                Numbers = new() { ["project"] = Code("P", F(r, 1)), ["attendance_records"] = recs, ["absent_days"] = abs, ["absent_pct"] = rate, ["company_absent_pct"] = pct },
                Finding = A($"{F(r, 1)}: نسبة الغياب {N(rate)}% ({N(abs)} يوم) مقابل {N(pct)}% للشركة.",
                            $"{F(r, 1)}: absence rate {N(rate)}% ({N(abs)} days) against {N(pct)}% company-wide.")
            });
        }
        foreach (var r in byEmp)
        {
            var abs = Dm(F(r, 2));
            list.Add(new Opp
            {
                Type = "repeated_absence", Impact = abs,
                Numbers = new() { ["employee"] = Code("E", F(r, 1)), ["absent_days"] = abs },
                Finding = A(F(r, 1) + ": غياب " + N(abs) + " يوم خلال الفترة.", F(r, 1) + ": absent " + N(abs) + " days in the period.")
            });
        }
        // Weekdays with fewer than 20 records are dropped. A pattern is looked for only when at
        // least three weekdays remain.
        var dows = byDow.Select(x => (dow: In(F(x, 1)), abs: Dm(F(x, 2)), recs: Dm(F(x, 3)))).Where(x => x.recs >= 20).ToList();
        if (dows.Count >= 3)
        {
            var top = dows.OrderByDescending(x => Pct(x.abs, x.recs)).First();
            var topPct = Pct(top.abs, top.recs);
            // The peak weekday needs at least 5 absences and a rate of at least 1.3 times the
            // overall rate: with 4% overall, the peak must reach 5.2%.
            if (top.abs >= 5 && topPct >= pct * 1.3m)
            {
                // The finding names the day in the display language, while Numbers always carries
                // the English name.
                var day = DayName(top.dow);
                list.Add(new Opp
                {
                    Type = "weekday_pattern", Impact = top.abs,
                    Numbers = new() { ["weekday"] = DayName(top.dow, false), ["absent_days"] = top.abs, ["absent_pct"] = topPct, ["company_absent_pct"] = pct },
                    Finding = A($"يتركّز الغياب يوم {day}: {N(topPct)}% مقابل {N(pct)}% فى المتوسط.",
                                $"Absence peaks on {day}: {N(topPct)}% against {N(pct)}% on average.")
                });
            }
        }
        foreach (var r in late)
        {
            var minutes = Dm(F(r, 3));
            list.Add(new Opp
            {
                Type = "repeated_lateness", Impact = Math.Round(minutes / 480m, 1),
                Numbers = new() { ["employee"] = Code("E", F(r, 1)), ["late_days"] = Dm(F(r, 2)), ["late_minutes"] = minutes },
                Finding = A($"{F(r, 1)}: تأخّر {F(r, 2)} مرة بإجمالى {N(minutes)} دقيقة.",
                            $"{F(r, 1)}: late {F(r, 2)} times, {N(minutes)} minutes in total.")
            });
        }
        return list;
    }

    /// <summary>
    /// Maps an ISO weekday to its name. Values outside 1..7 give "", and the local form is Arabic
    /// only when local is true and _ar is set.
    /// </summary>
    string DayName(int isoDow, bool local = true)
    {
        var ar = new[] { "", "الاثنين", "الثلاثاء", "الأربعاء", "الخميس", "الجمعة", "السبت", "الأحد" };
        var en = new[] { "", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
        var i = isoDow >= 1 && isoDow <= 7 ? isoDow : 0;
        return local && _ar ? ar[i] : en[i];
    }

    /// <summary>
    /// Rounds to one decimal in invariant form, for placing a number straight into SQL text.
    /// </summary>
    static string D0(decimal d) => Math.Round(d, 1).ToString(Inv);

    /// <summary>A stable placeholder such as [P1] for a name, so names need not be sent to the model.</summary>
    string Code(string prefix, string name)
    {
        // The key joins prefix and name, so the same name under different prefixes gets separate
        // codes.
        var key = prefix + "|" + name;
        if (_rev.TryGetValue(key, out var code)) return code;
        // The number is one more than the count of existing codes with this prefix: the first
        // project is [P1] and the second [P2], and asking again for the first still gives [P1].
        code = $"[{prefix}{Codes.Keys.Count(k => k.StartsWith("[" + prefix)) + 1}]";
        _rev[key] = code;
        Codes[code] = name;
        return code;
    }

    /// <summary>
    /// Turns placeholder codes in model text back into the names they stand for.
    /// </summary>
    public string Decode(string text)
    {
        var s = text ?? "";
        // Longer codes are replaced first, so [P12] is not turned into the name for [P1] followed
        // by a stray 2.
        foreach (var c in Codes.OrderByDescending(k => k.Key.Length)) s = s.Replace(c.Key, c.Value);
        return s;
    }

    /// <summary>
    /// A 5% band counts as flat. With a previous value of 100, 106 is up, 95 to 105 is flat and 94
    /// is down; from a previous 0, any other value is up.
    /// </summary>
    static string Trend(decimal now, decimal prev)
    {
        if (prev == 0) return now == 0 ? "flat" : "up";
        if (now > prev * 1.05m) return "up";
        if (now < prev * 0.95m) return "down";
        return "flat";
    }

    /// <summary>
    /// Percentage to one decimal, and 0 when the denominator is 0: 3 out of 40 gives 7.5.
    /// </summary>
    static decimal Pct(decimal a, decimal b) => b == 0 ? 0 : Math.Round(a * 100m / b, 1);

    // ---------------------------------------------------------------- analysis facts

    public async Task<(string? facts, string error, string note)> BuildFactsAsync(string q, string paramsJson)
    {
        // Same pattern as RunLookupAsync: parse once, dispatch on the exact key, and turn any
        // exception into an error text.
        var p = Prm.Parse(paramsJson);
        try
        {
            switch (q)
            {
                case "analyze.attendance": return await FactsAttendance(p);
                case "analyze.workforce": return await FactsWorkforce(p);
                case "analyze.project": return await FactsProject(p);
                default: return (null, A("هذا التحليل غير مدعوم فى هذه النسخة من البرنامج.", "This analysis is not supported in this version of the program."), "");
            }
        }
        catch (Exception ex) { return (null, ex.Message, ""); }
    }

    async Task<(string? facts, string error, string note)> FactsAttendance(Prm p)
    {
        // The default window is the last 30 days, compared with the same number of days just
        // before it.
        var (from, to, pl) = Range(p, "last_30_days");
        var days = (to - from).Days + 1;
        var pf = from.AddDays(-days); var pt = from.AddDays(-1);
        var (w, lbl, none) = await Filters(p, withNat: true);
        if (none) return (null, A("لم أجد مطابقة للمشروع أو القسم.", "No matching project or department."), "");

        // A failed or empty totals query gives zeros, so a failure shows up as "no records"
        // instead of an error.
        async Task<(decimal records, decimal absent, decimal lateDays, decimal lateMinutes, decimal employees)> Totals(DateTime f, DateTime t)
        {
            var r = await Rows($@"SELECT COUNT(*)::text, SUM(CASE WHEN a.status='Absent' THEN 1 ELSE 0 END)::text, SUM(CASE WHEN a.status='Late' OR COALESCE(a.late_minutes,0)>0 THEN 1 ELSE 0 END)::text,
                        COALESCE(SUM(COALESCE(a.late_minutes,0)),0)::text, COUNT(DISTINCT a.emp_id)::text {AttJoin} AND a.attendance_date BETWEEN {D(f)} AND {D(t)}{w}", 5);
            return r == null || r.Count == 0
                ? (0m, 0m, 0m, 0m, 0m)
                : (Dm(F(r[0], 1)), Dm(F(r[0], 2)), Dm(F(r[0], 3)), Dm(F(r[0], 4)), Dm(F(r[0], 5)));
        }

        var now = await Totals(from, to);
        var prev = await Totals(pf, pt);
        // Only the current window must have records. An empty previous window just gives 0% and an
        // "up" or "flat" trend.
        if (now.records == 0) return (null, A("لا توجد سجلات حضور خلال " + pl + ".", "There are no attendance records in " + pl + "."), "");

        // Breakdowns that fail fall back to empty lists, so the facts are still produced without
        // them. Groups with fewer than 20 records are dropped.
        var byProj = await Rows($@"SELECT COALESCE({Nm("pr")}, '-'), COUNT(*)::text, SUM(CASE WHEN a.status='Absent' THEN 1 ELSE 0 END)::text {AttJoin.Replace("WHERE", "LEFT JOIN (" + CurAssign + ") ca ON ca.emp_code = e.emp_code::text LEFT JOIN projects pr ON pr.company_code::text = e.company_code::text AND pr.code::text = ca.project_code WHERE")}
                AND a.attendance_date BETWEEN {D(from)} AND {D(to)}{w} GROUP BY 1 HAVING COUNT(*) >= 20 ORDER BY SUM(CASE WHEN a.status='Absent' THEN 1 ELSE 0 END)::numeric / COUNT(*) DESC LIMIT 6", 3) ?? new();
        var byDept = await Rows($@"SELECT COALESCE({Nm("d")}, '-'), COUNT(*)::text, SUM(CASE WHEN a.status='Absent' THEN 1 ELSE 0 END)::text {AttJoin.Replace("WHERE", "LEFT JOIN departments d ON d.company_code::text = e.company_code::text AND d.code::text = e.dept_id::text WHERE")}
                AND a.attendance_date BETWEEN {D(from)} AND {D(to)}{w} GROUP BY 1 HAVING COUNT(*) >= 20 ORDER BY SUM(CASE WHEN a.status='Absent' THEN 1 ELSE 0 END)::numeric / COUNT(*) DESC LIMIT 6", 3) ?? new();
        var topAbsent = await Rows($@"SELECT {NameE}, COUNT(*)::text {AttJoin} AND a.attendance_date BETWEEN {D(from)} AND {D(to)} AND a.status = 'Absent'{w}
                GROUP BY 1 ORDER BY COUNT(*) DESC LIMIT 5", 2) ?? new();

        // Rates for both windows use the same Pct rounding, so the trend compares the same kind of
        // value.
        var pctNow = Pct(now.absent, now.records); var pctPrev = Pct(prev.absent, prev.records);
        // scope only says whether filters were used. Names for projects, departments and employees
        // are sent as P, D and E placeholders.
        var facts = JsonSerializer.Serialize(new
        {
            lang = _ar ? "ar" : "en",
            period = pl,
            scope = lbl.Length > 0 ? "filtered" : "all",
            attendance_records = now.records,
            employees = now.employees,
            absent_days = now.absent,
            absent_pct = pctNow,
            absent_pct_prev = pctPrev,
            absence_trend = Trend(pctNow, pctPrev),
            late_days = now.lateDays,
            late_minutes = now.lateMinutes,
            late_trend = Trend(now.lateDays, prev.lateDays),
            by_project = byProj.Select(x => new { project = Code("P", F(x, 1)), records = Dm(F(x, 2)), absent_pct = Pct(Dm(F(x, 3)), Dm(F(x, 2))) }),
            by_department = byDept.Select(x => new { department = Code("D", F(x, 1)), records = Dm(F(x, 2)), absent_pct = Pct(Dm(F(x, 3)), Dm(F(x, 2))) }),
            most_absent = topAbsent.Select(x => new { employee = Code("E", F(x, 1)), absent_days = Dm(F(x, 2)) })
        });
        return (facts, "", pl + (lbl.Length > 0 ? " · " + lbl : ""));
    }

    async Task<(string? facts, string error, string note)> FactsWorkforce(Prm p)
    {
        // The workforce picture defaults to this month, which is used for joiners, leavers and
        // overtime.
        var (from, to, pl) = Range(p, "this_month");
        var (w, lbl, none) = await Filters(p, withNat: true);
        if (none) return (null, A("لم أجد مطابقة للمشروع أو القسم.", "No matching project or department."), "");

        // Current headcount uses LiveE, while the joiner and leaver counts below use only
        // Live("e"), so people who have left are counted as leavers.
        var hc = await Rows($"SELECT COUNT(*)::text FROM employees e WHERE e.company_code::text = {Co} AND {LiveE}{w}", 1);
        var dept = await Rows($@"SELECT COALESCE({Nm("d")}, '-'), COUNT(*)::text FROM employees e LEFT JOIN departments d ON d.company_code::text = e.company_code::text AND d.code::text = e.dept_id::text
                WHERE e.company_code::text = {Co} AND {LiveE}{w} GROUP BY 1 ORDER BY COUNT(*) DESC LIMIT 8", 2) ?? new();
        var proj = await Rows($@"SELECT COALESCE({Nm("pr")}, '-'), COUNT(*)::text FROM employees e LEFT JOIN ({CurAssign}) ca ON ca.emp_code = e.emp_code::text
                LEFT JOIN projects pr ON pr.company_code::text = e.company_code::text AND pr.code::text = ca.project_code
                WHERE e.company_code::text = {Co} AND {LiveE}{w} GROUP BY 1 ORDER BY COUNT(*) DESC LIMIT 8", 2) ?? new();
        var mv = await Rows($@"SELECT SUM(CASE WHEN e.hire_date BETWEEN {D(from)} AND {D(to)} THEN 1 ELSE 0 END)::text, SUM(CASE WHEN e.termination_date BETWEEN {D(from)} AND {D(to)} THEN 1 ELSE 0 END)::text
                FROM employees e WHERE e.company_code::text = {Co} AND {Live("e")}{w}", 2);
        var ot = await Rows($@"SELECT COALESCE({Nm("pr")}, '-'), COALESCE(SUM(o.total_hours),0)::text FROM overtime_entries o JOIN employees e ON e.company_code::text = o.company_code::text AND e.emp_code::text = o.emp_id::text
                LEFT JOIN ({CurAssign}) ca ON ca.emp_code = e.emp_code::text LEFT JOIN projects pr ON pr.company_code::text = o.company_code::text AND pr.code::text = ca.project_code
                WHERE o.company_code::text = {Co} AND {Live("o")} AND o.status = 'Approved' AND o.ot_date BETWEEN {D(from)} AND {D(to)}{w} GROUP BY 1 ORDER BY SUM(o.total_hours) DESC LIMIT 8", 2) ?? new();
        // Only the headcount and movement queries are required; the breakdowns fall back to empty
        // lists when they fail.
        if (hc == null || mv == null) return (null, LastError, "");

        // Turnover is leavers as a percentage of current headcount: 3 leavers among 120 gives 2.5.
        var headcount = Dm(F(hc[0], 1)); var joiners = Dm(F(mv[0], 1)); var leavers = Dm(F(mv[0], 2));
        var facts = JsonSerializer.Serialize(new
        {
            lang = _ar ? "ar" : "en",
            period = pl,
            headcount,
            joiners,
            leavers,
            turnover_pct = Pct(leavers, headcount),
            by_department = dept.Select(x => new { department = Code("D", F(x, 1)), headcount = Dm(F(x, 2)) }),
            by_project = proj.Select(x => new { project = Code("P", F(x, 1)), headcount = Dm(F(x, 2)) }),
            overtime_by_project = ot.Select(x => new { project = Code("P", F(x, 1)), ot_hours = Dm(F(x, 2)) })
        });
        return (facts, "", pl + (lbl.Length > 0 ? " · " + lbl : ""));
    }

    async Task<(string? facts, string error, string note)> FactsProject(Prm p)
    {
        // A project analysis needs a named project before any query runs.
        if (p.Project.Length == 0) return (null, A("حدّد المشروع بالاسم أو الكود.", "Name the project or give its code."), "");
        var (codes, plbl) = await Match("projects", p.Project);
        if (codes.Count == 1 && codes[0] == "\x01none") return (null, A("لم أجد مشروعاً بهذا الاسم.", "I could not find a project with that name."), "");
        // Only the first match is analysed, which is the exact code when there is one and
        // otherwise the first by name.
        var pc = codes[0];
        var (from, to, pl) = Range(p, "last_30_days");
        var days = (to - from).Days + 1;
        var pf = from.AddDays(-days); var pt = from.AddDays(-1);

        // One row per plan position, with planned headcount, current live assignments and contract
        // daily hours.
        var plan = await Rows($@"SELECT COALESCE(NULLIF({Nm("j")}, ''), pl.position_desc, pl.position_code::text), COALESCE(pl.headcount,0)::text,
                    (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.company_code::text = pl.company_code::text AND a.plan_code::text = pl.position_code::text AND {Live("a")}
                       AND COALESCE(a.start_date, CURRENT_DATE) <= CURRENT_DATE AND (a.end_date IS NULL OR a.end_date >= CURRENT_DATE)
                       AND COALESCE(a.status,'Active') NOT IN ('Ended','Transferred','Cancelled','Terminated'))::text,
                    COALESCE(pl.contract_daily_hours,0)::text
                FROM project_manpower_plan pl LEFT JOIN job_titles j ON j.company_code::text = pl.company_code::text AND j.code::text = pl.job_title_id::text
                WHERE pl.company_code::text = {Co} AND {Live("pl")} AND pl.project_code::text = {Q(pc)} ORDER BY 1", 4) ?? new();
        // The project's employees are its current assignees, and the same set is used for both
        // windows.
        var emps = "SELECT emp_code FROM (" + CurAssign + ") ca WHERE ca.project_code = " + Q(pc);

        // Attendance and approved overtime for those employees in one window. Failed queries give
        // zeros.
        async Task<(decimal records, decimal absent, decimal otHours)> Totals(DateTime f, DateTime t)
        {
            var att = await Rows($@"SELECT COUNT(*)::text, SUM(CASE WHEN a.status='Absent' THEN 1 ELSE 0 END)::text FROM daily_attendance a
                    WHERE a.company_code::text = {Co} AND {Live("a")} AND a.attendance_date BETWEEN {D(f)} AND {D(t)} AND a.emp_id::text IN ({emps})", 2);
            var ot = await Rows($@"SELECT COALESCE(SUM(o.total_hours),0)::text FROM overtime_entries o WHERE o.company_code::text = {Co} AND {Live("o")} AND o.status = 'Approved'
                    AND o.ot_date BETWEEN {D(f)} AND {D(t)} AND o.emp_id::text IN ({emps})", 1);
            return (att == null || att.Count == 0 ? 0m : Dm(F(att[0], 1)),
                    att == null || att.Count == 0 ? 0m : Dm(F(att[0], 2)),
                    ot == null || ot.Count == 0 ? 0m : Dm(F(ot[0], 1)));
        }

        var now = await Totals(from, to);
        var prev = await Totals(pf, pt);
        // Planned and actual are summed over the plan rows, and gap = actual − planned, so a
        // negative gap means the project is short of staff.
        var planned = plan.Sum(x => Dm(F(x, 2)));
        var actual = plan.Sum(x => Dm(F(x, 3)));
        var pctNow = Pct(now.absent, now.records); var pctPrev = Pct(prev.absent, prev.records);
        var facts = JsonSerializer.Serialize(new
        {
            lang = _ar ? "ar" : "en",
            period = pl,
            project = Code("P", plbl),
            planned,
            actual,
            gap = actual - planned,
            positions = plan.Select(x => new { position = Code("J", F(x, 1)), planned = Dm(F(x, 2)), actual = Dm(F(x, 3)), gap = Dm(F(x, 3)) - Dm(F(x, 2)), contract_daily_hours = Dm(F(x, 4)) }),
            attendance_records = now.records,
            absent_pct = pctNow,
            absent_pct_prev = pctPrev,
            absence_trend = Trend(pctNow, pctPrev),
            ot_hours = now.otHours,
            ot_hours_prev = prev.otHours,
            ot_trend = Trend(now.otHours, prev.otHours)
        });
        return (facts, "", pl + " · " + plbl);
    }

    /// <summary>
    /// Invariant culture for every parse and format here, so SQL literals and number reading do not
    /// depend on the machine's regional settings.
    /// </summary>
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
}

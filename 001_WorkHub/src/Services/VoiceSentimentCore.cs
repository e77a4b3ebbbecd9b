/*
 * Sends customer feedback cases and open survey answers to an AI service in batches, stores a
 * sentiment tag for each text plus one combined summary per scope, and builds an insight digest
 * from the stored tags. AnalyzeCasesAsync and AnalyzeSurveyAsync each read up to 150 rows, split
 * them into batches of 30, and send redacted text under short positional keys. Parse turns each
 * reply into Tag entries, the keys are mapped back to database codes, and Values builds the upsert
 * rows. The joined summaries go through SaveOverall, and the pending count is returned so the
 * caller can run again. InsightAsync and InsightText later read the stored tags back without
 * calling the service, and LastError is shared state that each analysis run resets first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Work_Hub.Services;

/// <summary>
/// تحليل آراء العملاء التلقائى بالذكاء الاصطناعى:
/// - الملاحظات الواردة تُصنَّف وتُقرأ جملة جملة.
/// - الاستبيانات: الأسئلة المفتوحة تٌحلَّل إجابةً إجابة (الاختيارات ليست مجالاً أصلاً).
/// النتائج تُسجَّل دفعة دفعة (30 نصاً فى الطلب) بعد حجب البيانات الشخصية، ويُعاد
/// عدد ما تبقَّى. WPF يُغذّي الدوال بجسور قاعدة البيانات وخدمة
/// الذكاء الاصطناعى القائمة.
/// </summary>
public sealed class VoiceSentimentCore
{
    /// <summary>
    /// Passed as the first argument to the AI delegate on every batch request, for both cases and
    /// surveys.
    /// </summary>
    public const string Module = "workhub.voice_sentiment";
    /// <summary>
    /// Rows per AI request: a full run of 150 rows becomes 5 requests, and a run of 31 rows becomes
    /// one request of 30 and one of 1.
    /// </summary>
    public const int Batch = 30;
    /// <summary>
    /// Used as the SQL LIMIT, so one analysis call never handles more than 150 rows; the returned
    /// remaining count tells the caller whether another call is needed.
    /// </summary>
    public const int MaxPerRun = 150;

    private readonly Func<string, int, Task<List<Dictionary<string, string>>?>> _q;
    private readonly Func<string, Task<bool>> _x;
    private readonly Func<string, string, Task<(bool Ok, string Text, string Err)>> _ai;
    private readonly string _co;
    private readonly string _user;
    private readonly bool _ar;

    public string LastError { get; private set; } = "";

    public VoiceSentimentCore(Func<string, int, Task<List<Dictionary<string, string>>?>> query,
        Func<string, Task<bool>> exec, Func<string, string, Task<(bool, string, string)>> ai,
        string companyCode, bool arabic, string user)
    {
        _q = query; _x = exec; _ai = ai;
        // The company code is quote-doubled once here and wrapped in quotes by Co, because it is
        // inlined into SQL text as a literal; for example O'Neil is stored as O''Neil.
        _co = (companyCode ?? "").Replace("'", "''");
        _ar = arabic; _user = user ?? "";
    }

    /// <summary>
    /// Picks the Arabic or the English text according to the language flag given to the
    /// constructor.
    /// </summary>
    private string A(string ar, string en) => _ar ? ar : en;
    /// <summary>
    /// Builds a single-quoted SQL literal and doubles any inner quote; null becomes the empty
    /// literal ''.
    /// </summary>
    private static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
    /// <summary>
    /// Reads column i of a result row from the key "f" + i, so the first selected column is "f1"; a
    /// missing key or a null value gives "" and other values are trimmed.
    /// </summary>
    private static string F(Dictionary<string, string> r, int i)
        => r.TryGetValue("f" + i, out var v) ? (v ?? "").Trim() : "";
    /// <summary>
    /// Parses with the invariant culture and any number style; null or unparsable text gives 0, so
    /// a count returned as "17" becomes 17.
    /// </summary>
    private static decimal Dm(string? s) => decimal.TryParse(s, NumberStyles.Any, Inv, out var d) ? d : 0m;
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private string Co => "'" + _co + "'";
    /// <summary>
    /// Compares is_deleted as text so that boolean and numeric columns both work; null counts as
    /// live, and only '1', 'true' and 't' exclude a row.
    /// </summary>
    private static string Live(string a) => "COALESCE(" + a + ".is_deleted::text,'false') NOT IN ('1','true','t')";

    // ---------------------------------------------------------------- حجب البيانات الشخصية

    private static readonly Regex Email = new(@"[\w.+-]+@[\w-]+(\.[\w-]+)+", RegexOptions.Compiled);
    /// <summary>
    /// Matches an optional '+', then a Western or Arabic-Indic digit, at least four digits, spaces
    /// or hyphens, then a closing digit, so the shortest match is six characters: "123456" becomes
    /// [#] while "12345" is left as it is.
    /// </summary>
    private static readonly Regex LongDigits = new(@"\+?[0-9٠-٩][0-9٠-٩\s\-]{4,}[0-9٠-٩]", RegexOptions.Compiled);

    /// <summary>
    /// Replaces emails before digit runs, then collapses whitespace, and cuts last, so the length
    /// limit is measured on the redacted text.
    /// </summary>
    public static string Redact(string? s, int max)
    {
        var t = Email.Replace(s ?? "", "[email]");
        t = LongDigits.Replace(t, "[#]");
        t = Regex.Replace(t, @"\s+", " ").Trim();
        return Cut(t, max);
    }

    /// <summary>
    /// Truncates to the first n characters; null becomes "".
    /// </summary>
    private static string Cut(string? s, int n) => (s ?? "").Length > n ? (s ?? "").Substring(0, n) : (s ?? "");

    // ---------------------------------------------------------------- تحليل الردّ (JSON)

    public sealed class Tag
    {
        public string Sentiment = "";   // positive|neutral|negative
        public decimal Score;           // [-1, 1]
        public string Urgency = "";     // low|medium|high
        public string Themes = "";      // موضوعات مفصولة بـ |
        public string Summary = "";     // جملة نظيفة حتى 480 حرفاً
        /// <summary>
        /// Filled only by CaseTagsAsync with a YYYY-MM-DD date; tags built by Parse leave it empty.
        /// </summary>
        public string At = "";
    }

    /// <summary>يقتنص كائن JSON من ردّ الخدمة (حتى لو أحاطته بنصّ/علامات) ويبنى الوسوم.</summary>
    private static Parsed? Parse(string? text)
    {
        try
        {
            var t = text ?? "";
            // Takes the span from the first '{' to the last '}', so prose or code fences around
            // the object are dropped; with no brace, or a '}' before the first '{', the result is
            // null.
            int a = t.IndexOf('{'), b = t.LastIndexOf('}');
            if (a < 0 || b <= a) return null;
            using var doc = JsonDocument.Parse(t.Substring(a, b - a + 1));
            var res = new Parsed();
            var root = doc.RootElement;
            // The overall summary is optional and capped at 2000 characters.
            if (root.TryGetProperty("overall", out var ov) && ov.ValueKind == JsonValueKind.String)
                res.Overall = Cut(ov.GetString(), 2000);
            // Without an items array the result holds only Overall and no items, which the callers
            // treat as a batch with nothing to save.
            if (!root.TryGetProperty("items", out var items) || items.ValueKind != JsonValueKind.Array) return res;
            foreach (var it in items.EnumerateArray())
            {
                string Str(string n) => it.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.String
                    ? (v.GetString() ?? "").Trim() : "";
                // A string id is kept as written and any other id kind goes through ToString, so a
                // numeric 5 becomes "5" and is dropped later because it matches none of the C1/S1
                // keys; an empty id is skipped.
                var id = it.TryGetProperty("id", out var ivv) ? (ivv.ValueKind == JsonValueKind.String ? ivv.GetString() ?? "" : ivv.ToString()) : "";
                if (string.IsNullOrEmpty(id)) continue;
                decimal sc = 0;
                // Accepts a JSON number or numeric text; anything else parses to 0 through Dm.
                if (it.TryGetProperty("score", out var sv))
                    sc = sv.ValueKind == JsonValueKind.Number ? sv.GetDecimal() : Dm(sv.ToString());
                var themes = new List<string>();
                // Keeps only non-empty string themes, swaps '|' for '/' because '|' is the stored
                // separator, and cuts each theme to 40 characters.
                if (it.TryGetProperty("themes", out var th) && th.ValueKind == JsonValueKind.Array)
                    foreach (var x in th.EnumerateArray())
                        if (x.ValueKind == JsonValueKind.String && (x.GetString() ?? "").Trim().Length > 0)
                            themes.Add(Cut(x.GetString()!.Trim().Replace("|", "/"), 40));
                string s1 = Str("sentiment").ToLowerInvariant();
                string u1 = Str("urgency").ToLowerInvariant();
                // A repeated id overwrites the earlier entry. An unknown sentiment falls back to
                // neutral and an unknown urgency to low, and the score is rounded then clamped:
                // 1.234 gives 1.23 and 1.7 gives 1. Only the first three themes are joined.
                res.Items[id] = new Tag
                {
                    Sentiment = s1 is "positive" or "neutral" or "negative" ? s1 : "neutral",
                    Urgency = u1 is "low" or "medium" or "high" ? u1 : "low",
                    Score = Math.Clamp(Math.Round(sc, 2), -1m, 1m),
                    Themes = Cut(string.Join(" | ", themes.Take(3)), 290),
                    Summary = Cut(Str("summary"), 480)
                };
            }
            return res;
        }
        catch { return null; }
    }

    /// <summary>
    /// Holds the reply's tags keyed by the id the service echoed back, together with its optional
    /// overall text.
    /// </summary>
    private sealed class Parsed
    {
        public Dictionary<string, Tag> Items = new();
        public string Overall = "";
    }

    /// <summary>
    /// In survey mode k is the survey code, q the response code and a the question code; in case
    /// mode k is the case code and q and a are not written. Scores are formatted with the invariant
    /// culture so the decimal point is always '.', and the timestamp comes from the database's
    /// NOW().
    /// </summary>
    private string Values(IEnumerable<(string k, string q, string a, Tag t)> rows, bool survey)
        => string.Join(",", rows.Select(r => survey
            ? $"({Co}, {Q(r.k)}, {Q(r.q)}, {Q(r.a)}, {Q(r.t.Sentiment)}, {r.t.Score.ToString(Inv)}, {Q(r.t.Urgency)}, {Q(r.t.Themes)}, {Q(r.t.Summary)}, NOW(), {Q(_user)})"
            : $"({Co}, {Q(r.k)}, {Q(r.t.Sentiment)}, {r.t.Score.ToString(Inv)}, {Q(r.t.Urgency)}, {Q(r.t.Themes)}, {Q(r.t.Summary)}, NOW(), {Q(_user)})"));

    /// <summary>
    /// An empty summary returns true without writing anything; otherwise the upsert on
    /// (company_code, scope) keeps only the latest summary for each scope.
    /// </summary>
    private async Task<bool> SaveOverall(string scope, string overall, int items)
        => string.IsNullOrEmpty(overall) ? true : await _x($@"INSERT INTO ev_ai_overall (company_code, scope, overall, items, analyzed_at, analyzed_by)
            VALUES ({Co}, {Q(scope)}, {Q(overall)}, {items}, NOW(), {Q(_user)})
            ON CONFLICT (company_code, scope) DO UPDATE SET overall = EXCLUDED.overall, items = EXCLUDED.items, analyzed_at = EXCLUDED.analyzed_at, analyzed_by = EXCLUDED.analyzed_by");

    // ================================================================ الحالات (الملاحظات)

    /// <summary>عدد الملاحظات التى لم تُحلَّل بعد (-1 عند تعذّر القراءة).</summary>
    public async Task<int> PendingCasesAsync()
    {
        // Uses the same filter as AnalyzeCasesAsync with onlyNew set: live cases with a subject or
        // a body and no row in ev_case_ai.
        var rows = await _q($@"SELECT COUNT(*)::text FROM ev_cases c LEFT JOIN ev_case_ai a ON a.company_code = c.company_code AND a.case_code = c.code
                WHERE c.company_code = {Co} AND {Live("c")} AND a.case_code IS NULL AND (COALESCE(c.subject,'') <> '' OR COALESCE(c.body,'') <> '')", 1);
        // A null or empty result gives -1 so the caller can tell "unknown" apart from zero.
        return rows == null || rows.Count == 0 ? -1 : (int)Dm(F(rows[0], 1));
    }

    /// <summary>عدد إجابات الاستبيان غير المحلَّلة بعد.</summary>
    public async Task<int> PendingSurveyAsync(string survey)
    {
        // Counts answers with non-empty text that have no ev_survey_ai row for their response and
        // question pair.
        var rows = await _q($@"SELECT COUNT(*)::text FROM ev_answers an JOIN ev_responses rs ON rs.company_code = an.company_code AND rs.code = an.response_code
                LEFT JOIN ev_survey_ai a ON a.company_code = an.company_code AND a.response_code = an.response_code AND a.question_code = an.question_code
                WHERE an.company_code = {Co} AND rs.survey_code = {Q(survey)} AND COALESCE(an.answer_text,'') <> '' AND a.response_code IS NULL", 1);
        return rows == null || rows.Count == 0 ? -1 : (int)Dm(F(rows[0], 1));
    }

    /// <summary>
    /// يحلّل دفعة من الملاحظات (30 فى الطلب). onlyNew يقصرها على ما لم يُحلَّل بعد.
    /// الإرجاع: (عدد تمّ، ما تبقَّى أو -1، خطأ).
    /// </summary>
    public async Task<(int done, int remaining, string err)> AnalyzeCasesAsync(bool onlyNew)
    {
        // Cleared first so that an error from an earlier run is not reported again.
        LastError = "";
        // Newest cases come first. Without onlyNew, already-tagged cases are sent again and their
        // tags are overwritten by the upsert.
        var rows = await _q($@"SELECT c.code, COALESCE(c.kind,''), COALESCE(c.category,''), COALESCE(c.subject,''), COALESCE(c.body,'')
                FROM ev_cases c LEFT JOIN ev_case_ai a ON a.company_code = c.company_code AND a.case_code = c.code
                WHERE c.company_code = {Co} AND {Live("c")} AND (COALESCE(c.subject,'') <> '' OR COALESCE(c.body,'') <> '')
                {(onlyNew ? " AND a.case_code IS NULL" : "")}
                ORDER BY c.id DESC LIMIT {MaxPerRun}", 5);
        if (rows == null) return (0, -1, A("تعذّرت قراءة الحالات.", "Could not read the cases."));
        if (rows.Count == 0) return (0, 0, "");
        int done = 0;
        var overall = new List<string>();
        // Chunk yields arrays of up to 30 rows, and the last array holds the remainder.
        foreach (var chunk in rows.Chunk(Batch))
        {
            var map = new Dictionary<string, string>();
            var items = new List<object>();
            for (int i = 0; i < chunk.Length; i++)
            {
                // The keys are positional within each chunk (C1 to C30), so case codes are never
                // sent to the service and the map translates the reply back to them.
                var key = "C" + (i + 1).ToString(Inv);
                map[key] = F(chunk[i], 1);
                // The subject and the body are joined with " — " only when both are present, then
                // redacted and capped at 1200 characters.
                var q1 = Redact(F(chunk[i], 4) + (F(chunk[i], 4).Length > 0 && F(chunk[i], 5).Length > 0 ? " — " : "") + F(chunk[i], 5), 1200);
                items.Add(new { id = key, kind = F(chunk[i], 2), category = F(chunk[i], 3), q = q1 });
            }
            var p = await _ai(Module, JsonSerializer.Serialize(new { lang = _ar ? "ar" : "en", mode = "cases", items }));
            // A failed request stops all later chunks; chunks that were already saved stay saved,
            // and done counts only those.
            if (!p.Ok) { LastError = p.Err; break; }
            var parsed = Parse(p.Text);
            if (parsed == null) { LastError = A("ردّ غير صالح من خدمة الذكاء الاصطناعى.", "Invalid response from the AI service."); break; }
            // Only ids present in this chunk's map are kept, so ids the service invents are
            // dropped; texts it leaves out stay untagged and show up in the remaining count.
            var good = parsed.Items.Where(k => map.ContainsKey(k.Key)).Select(k => (map[k.Key], "", "", k.Value)).ToList();
            // A chunk with nothing usable is skipped without setting an error.
            if (good.Count == 0) continue;
            var ok = await _x($@"INSERT INTO ev_case_ai (company_code, case_code, sentiment, score, urgency, themes, summary, analyzed_at, analyzed_by)
                    VALUES " + Values(good, false) + @"
                    ON CONFLICT (company_code, case_code) DO UPDATE SET sentiment = EXCLUDED.sentiment, score = EXCLUDED.score, urgency = EXCLUDED.urgency,
                        themes = EXCLUDED.themes, summary = EXCLUDED.summary, analyzed_at = EXCLUDED.analyzed_at, analyzed_by = EXCLUDED.analyzed_by");
            if (!ok) { LastError = A("تعذّر حفظ نتائج التحليل.", "Could not save the analysis results."); break; }
            done += good.Count;
            // Each chunk's summary is collected, then joined with spaces and capped at 2000
            // characters under the "cases" scope, with done as the item count.
            if (parsed.Overall.Length > 0) overall.Add(parsed.Overall);
        }
        if (overall.Count > 0) await SaveOverall("cases", Cut(string.Join(" ", overall), 2000), done);
        // The remaining count is recomputed after saving and is -1 if the count query fails.
        var rem = await PendingCasesAsync();
        return (done, rem, LastError);
    }

    /// <summary>وسوم تحليل الحالات (مفتاح = رمز الحالة).</summary>
    public async Task<Dictionary<string, Tag>> CaseTagsAsync()
    {
        var dict = new Dictionary<string, Tag>();
        // Reads every stored case tag for the company; analyzed_at is reduced to a date.
        var rows = await _q(@"SELECT case_code, COALESCE(sentiment,''), COALESCE(score,0)::text, COALESCE(urgency,''), COALESCE(themes,''), COALESCE(summary,''), COALESCE(to_char(analyzed_at,'YYYY-MM-DD'),'')
                FROM ev_case_ai WHERE company_code = " + Co, 7);
        if (rows == null) return dict;
        foreach (var r in rows)
            dict[F(r, 1)] = new Tag { Sentiment = F(r, 2), Score = Dm(F(r, 3)), Urgency = F(r, 4), Themes = F(r, 5), Summary = F(r, 6), At = F(r, 7) };
        return dict;
    }

    // ================================================================ الاستبيانات (الإجابات)

    public async Task<(int done, int remaining, string err)> AnalyzeSurveyAsync(string survey, bool onlyNew)
    {
        LastError = "";
        // Prefers the question text in the current language, falls back to the other language, and
        // gives '' when both are missing.
        string ques = _ar ? "COALESCE(NULLIF(qs.text_ar,''), qs.text_en, '')" : "COALESCE(NULLIF(qs.text_en,''), qs.text_ar, '')";
        var rows = await _q($@"SELECT an.response_code, an.question_code, {ques}, an.answer_text
                FROM ev_answers an JOIN ev_responses rs ON rs.company_code = an.company_code AND rs.code = an.response_code
                LEFT JOIN ev_questions qs ON qs.company_code = an.company_code AND qs.code = an.question_code
                LEFT JOIN ev_survey_ai a ON a.company_code = an.company_code AND a.response_code = an.response_code AND a.question_code = an.question_code
                WHERE an.company_code = {Co} AND rs.survey_code = {Q(survey)} AND COALESCE(an.answer_text,'') <> ''
                {(onlyNew ? " AND a.response_code IS NULL" : "")}
                ORDER BY an.id DESC LIMIT {MaxPerRun}", 4);
        if (rows == null) return (0, -1, A("تعذّرت قراءة الإجابات.", "Could not read the answers."));
        if (rows.Count == 0) return (0, 0, "");
        int done = 0;
        var overall = new List<string>();
        foreach (var chunk in rows.Chunk(Batch))
        {
            var map = new Dictionary<string, (string r, string qq)>();
            var items = new List<object>();
            for (int i = 0; i < chunk.Length; i++)
            {
                // Positional S keys per chunk keep response and question codes out of the request,
                // just as the case path does.
                var key = "S" + (i + 1).ToString(Inv);
                map[key] = (F(chunk[i], 1), F(chunk[i], 2));
                // The question text is cut to 200 characters without redaction; only the answer
                // goes through Redact.
                items.Add(new { id = key, q = Cut(F(chunk[i], 3), 200), answer = Redact(F(chunk[i], 4), 1200) });
            }
            var p = await _ai(Module, JsonSerializer.Serialize(new { lang = _ar ? "ar" : "en", mode = "survey", items }));
            if (!p.Ok) { LastError = p.Err; break; }
            var parsed = Parse(p.Text);
            if (parsed == null) { LastError = A("ردّ غير صالح من خدمة الذكاء الاصطناعى.", "Invalid response from the AI service."); break; }
            // The tuple order matches Values in survey mode: survey code, response code, question
            // code, tag.
            var good = parsed.Items.Where(k => map.ContainsKey(k.Key)).Select(k => (survey, map[k.Key].r, map[k.Key].qq, k.Value)).ToList();
            if (good.Count == 0) continue;
            var ok = await _x($@"INSERT INTO ev_survey_ai (company_code, survey_code, response_code, question_code, sentiment, score, urgency, themes, summary, analyzed_at, analyzed_by)
                    VALUES " + Values(good, true) + @"
                    ON CONFLICT (company_code, response_code, question_code) DO UPDATE SET sentiment = EXCLUDED.sentiment, score = EXCLUDED.score, urgency = EXCLUDED.urgency,
                        themes = EXCLUDED.themes, summary = EXCLUDED.summary, analyzed_at = EXCLUDED.analyzed_at, analyzed_by = EXCLUDED.analyzed_by");
            if (!ok) { LastError = A("تعذّر حفظ نتائج التحليل.", "Could not save the analysis results."); break; }
            done += good.Count;
            if (parsed.Overall.Length > 0) overall.Add(parsed.Overall);
        }
        // The scope key "survey:" plus the code is the same form that InsightAsync reads back.
        if (overall.Count > 0) await SaveOverall("survey:" + survey, Cut(string.Join(" ", overall), 2000), done);
        int rem = await PendingSurveyAsync(survey);
        return (done, rem, LastError);
    }

    // ================================================================ لوحة الرؤى المجمّعة

    public sealed class Insight
    {
        /// <summary>
        /// Total counts every stored tag in scope; High counts high urgency regardless of
        /// sentiment.
        /// </summary>
        public int Total;
        public int Positive, Neutral, Negative, High;
        public decimal AvgScore;
        public List<(string theme, int n, int neg)> Themes = new();
        public List<(string summary, string sent, string urg)> Attention = new(); // سلبى/عاجل
        public string Overall = "";
        public string OverallAt = "";
    }

    /// <summary>رؤى ظاهرية من ذاكرة التحليل (بلا استدعاء خدمة). scope: cases | survey:CODE؛ days=0 بلا حدّ زمنى.</summary>
    public async Task<Insight?> InsightAsync(string scope, int days = 0)
    {
        // "cases" joins live cases and applies the days filter on created_at. Any other scope is
        // read as a survey, taking the code after its first 7 characters (the length of
        // "survey:"), so "survey:S12" gives S12; days is not applied to surveys.
        string sql = scope == "cases"
            ? $@"SELECT COALESCE(a.sentiment,''), COALESCE(a.urgency,''), COALESCE(a.themes,''), COALESCE(a.score,0)::text, COALESCE(a.summary,'')
                    FROM ev_case_ai a JOIN ev_cases c ON c.company_code = a.company_code AND c.code = a.case_code
                    WHERE a.company_code = {Co} AND {Live("c")}{(days > 0 ? $" AND c.created_at >= CURRENT_DATE - {days}" : "")}"
            : @"SELECT COALESCE(a.sentiment,''), COALESCE(a.urgency,''), COALESCE(a.themes,''), COALESCE(a.score,0)::text, COALESCE(a.summary,'')
                    FROM ev_survey_ai a WHERE a.company_code = " + Co + " AND a.survey_code = " + Q(scope.Length > 7 ? scope.Substring(7) : "");
        var rows = await _q(sql, 5);
        if (rows == null) { LastError = A("تعذّرت قراءة نتائج التحليل.", "Could not read the analysis results."); return null; }
        var ins = new Insight { Total = rows.Count };
        // Theme counting ignores case, and the first spelling seen becomes the key.
        var th = new Dictionary<string, (int n, int neg)>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in rows)
        {
            var s1 = F(r, 1); var u1 = F(r, 2);
            // Anything other than positive or negative, including an empty value, is counted as
            // neutral.
            if (s1 == "positive") ins.Positive++; else if (s1 == "negative") ins.Negative++; else ins.Neutral++;
            if (u1 == "high") ins.High++;
            // Themes are deduplicated within a row, so one text adds at most one to each theme.
            foreach (var raw in F(r, 3).Split('|').Select(z => z.Trim()).Where(z => z.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                th.TryGetValue(raw, out var c0);
                th[raw] = (c0.n + 1, c0.neg + (s1 == "negative" ? 1 : 0));
            }
            // Negative or high-urgency texts with a summary are collected, up to 200 entries,
            // before sorting.
            if ((u1 == "high" || s1 == "negative") && F(r, 5).Length > 0 && ins.Attention.Count < 200)
                ins.Attention.Add((F(r, 5), s1, u1));
        }
        // Averages over every row, including zeros: scores of 0.5, -1 and 0 give -0.17.
        ins.AvgScore = rows.Count == 0 ? 0 : Math.Round(rows.Average(x => Dm(F(x, 4))), 2);
        // Keeps the 12 most frequent themes, with ties ordered by theme name.
        ins.Themes = th.OrderByDescending(k => k.Value.n).ThenBy(k => k.Key).Take(12).Select(k => (k.Key, k.Value.n, k.Value.neg)).ToList();
        // OrderBy is stable, so high-urgency entries move to the front while the rest keep their
        // read order; then 15 are kept.
        ins.Attention = ins.Attention.OrderBy(a => a.urg == "high" ? 0 : 1).Take(15).ToList();
        // الصورة العامة المحفوظة
        var ov = await _q("SELECT COALESCE(overall,''), COALESCE(to_char(analyzed_at,'YYYY-MM-DD HH24:MI'),'') FROM ev_ai_overall WHERE company_code = " + Co + " AND scope = " + Q(scope), 2);
        if (ov != null && ov.Count > 0) { ins.Overall = F(ov[0], 1); ins.OverallAt = F(ov[0], 2); }
        return ins;
    }

    /// <summary>نصّ تخزينى متعدّد الأسطر للوحة الرؤى.</summary>
    public string InsightText(Insight i, string title)
    {
        // Sections with no themes, no summary or no attention items are left out; the counts line
        // and the average line are always written.
        var sb = new StringBuilder();
        sb.AppendLine(title);
        sb.AppendLine(A($"النصوص المحلَّلة: {i.Total} · إيجابى {i.Positive} ({Pct(i.Positive, i.Total)}%) · محايد {i.Neutral} ({Pct(i.Neutral, i.Total)}%) · سلبى {i.Negative} ({Pct(i.Negative, i.Total)}%) · عالية الأهمية {i.High}",
                        $"Texts analysed: {i.Total} · positive {i.Positive} ({Pct(i.Positive, i.Total)}%) · neutral {i.Neutral} ({Pct(i.Neutral, i.Total)}%) · negative {i.Negative} ({Pct(i.Negative, i.Total)}%) · high urgency {i.High}"));
        sb.AppendLine(A("متوسط الدرجة (من -1 إلى 1): " + i.AvgScore.ToString(Inv), "Average score (-1 to 1): " + i.AvgScore.ToString(Inv)));
        if (i.Themes.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(A("أكثر الموضوعات تكراراً:", "Most frequent themes:"));
            foreach (var t in i.Themes) sb.AppendLine(A($"• {t.theme}: {t.n} (منها {t.neg} سلبية)", $"• {t.theme}: {t.n} ({t.neg} negative)"));
        }
        if (i.Overall.Length > 0)
        {
            sb.AppendLine();
            sb.AppendLine(A("الصورة العامة (الذكاء الاصطناعى):", "Overall picture (AI):"));
            sb.AppendLine(i.Overall);
        }
        if (i.Attention.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(A("تحتاج انتباهاً:", "Needs attention:"));
            foreach (var a in i.Attention) sb.AppendLine($"• {UrgencyText(a.urg)} {SentimentText(a.sent)} — {a.summary}");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Rounds a × 100 / b to a whole number and gives "0" when b is 0. Rounding is to even: 1 of 8
    /// is 12.5 and gives 12, while 2 of 3 gives 67.
    /// </summary>
    public static string Pct(int a, int b) => b == 0 ? "0" : Math.Round(a * 100m / b, 0).ToString(Inv);

    /// <summary>
    /// An unknown value gives "", so a stored empty sentiment shows no label.
    /// </summary>
    public string SentimentText(string s) => s switch
    {
        "positive" => A("🙂 إيجابى", "🙂 Positive"),
        "negative" => A("🙁 سلبى", "🙁 Negative"),
        "neutral" => A("😐 محايد", "😐 Neutral"),
        _ => ""
    };

    /// <summary>
    /// An unknown urgency also gives "", leaving only the sentiment label and the summary on the
    /// attention line.
    /// </summary>
    public string UrgencyText(string u) => u switch
    {
        "high" => A("🔴 عالية", "🔴 High"),
        "medium" => A("🟡 متوسطة", "🟡 Medium"),
        "low" => A("🟢 منخفضة", "🟢 Low"),
        _ => ""
    };
}

/*
 * Reads and writes the employee-voice tables on the company server by building SQL text and
 * handing it to ServerSyncHelper. It covers surveys and their questions, answers rolled up into
 * per-question results and a department breakdown, complaint and suggestion cases, a public
 * web-link token, and dashboard counts. Every statement is scoped to the current company through
 * Co, and string values are turned into literals by Q. Multi-statement writes go through Exec,
 * which sends them as one batch or in groups of four. A survey is created as a draft by
 * SaveSurveyAsync, opened with notifications by OpenAsync, read back by ResultsAsync and exported
 * by ResultsCsv.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// "صوت الموظف" (Employee Voice) — the data + rules behind surveys, anonymous
    /// complaints / suggestions, targeted audiences, and the result/sentiment view.
    /// Labels come as an Arabic/English pair and the caller picks by language.
    /// </summary>
    public static class EmployeeVoiceService
    {
        /// <summary>
        /// Dates, codes and numbers are formatted and parsed with this culture, so the yyMMddHHmmss
        /// survey codes and "0.00" averages do not change with the machine's regional settings.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// A row counts as live unless is_deleted, read as text, is '1', 'true' or 't'; a NULL flag
        /// becomes 'false' and stays live. Queries over an aliased table rewrite the column name
        /// with Replace, for example to s.is_deleted.
        /// </summary>
        private const string Live = "COALESCE(is_deleted::text,'false') NOT IN ('1','true','t')";
        /// Below this many employees no breakdown is shown, so a small division can
        /// never read like an individual's score.
        public const int MinGroup = 5;
        /// <summary>
        /// The company id as invariant text; it always reaches SQL wrapped by Q.
        /// </summary>
        private static string Co => App.CompanyId.ToString(Inv);
        /// <summary>
        /// Builds a SQL string literal: null becomes '' and each single quote is doubled, so O'Neil
        /// becomes 'O''Neil'.
        /// </summary>
        private static string Q(string s) => "'" + (s ?? "").Replace("'", "''") + "'";
        /// <summary>
        /// Falls back to "U" plus the user code when the name is blank, e.g. code 7 gives U7;
        /// stored in created_by and replied_by.
        /// </summary>
        private static string Who => !string.IsNullOrWhiteSpace(App.UserName) ? App.UserName : ("U" + App.UserCode);

        /// One row field by position, trimmed.
        private static string F(Dictionary<string, string> r, int i) => r.TryGetValue("f" + i, out var v) ? (v ?? "").Trim() : "";
        /// <summary>
        /// Any other text, including "", is false.
        /// </summary>
        private static bool B(string s) => s == "true" || s == "t" || s == "1" || s == "True";

        /// Sync markers (modified_at, modified_by_device) stamped on each write.
        private static string Meta => "NOW(), " + Q("desktop-" + Environment.MachineName);

        /// Runs a batch against the company server — as one batch when the server
        /// supports it, otherwise in groups of four statements so older servers
        /// still work.
        private static async Task<(bool ok, string msg)> Exec(List<string> sql)
        {
            // The batch helper sets notSupported when the server cannot take a batch; only then
            // does the grouped fallback run, otherwise its result is returned as is.
            var (ok, msg, notSupported) = await ServerSyncHelper.ExecuteBatchOnServerAsync(sql);
            if (!notSupported) return (ok, msg);
            // Sends four statements per call and pads the empty slots with "", so six statements
            // go as (0,1,2,3) and then (4,5,"",""). It stops at the first failed group, and groups
            // sent before it stay applied.
            for (int i = 0; i < sql.Count; i += 4)
            {
                var (a, m) = await ServerSyncHelper.ExecuteOnServerAsync(sql[i],
                    i + 1 < sql.Count ? sql[i + 1] : "", i + 2 < sql.Count ? sql[i + 2] : "", i + 3 < sql.Count ? sql[i + 3] : "");
                if (!a) return (false, m);
            }
            return (true, "");
        }

        // ------------------------------------------------------------ names

        /// <summary>Label for a code in the chosen language; the code itself when unknown.</summary>
        public static string L((string code, string ar, string en)[] list, string key, bool ar)
        {
            // A miss yields the default tuple, whose null code is how the lookup detects it.
            var t = list.FirstOrDefault(x => x.code == key);
            // For example, L(CaseStatuses, "InReview", false) gives "In review", and an unknown
            // "Foo" comes back as "Foo".
            return t.code != null ? (ar ? t.ar : t.en) : key;
        }
        /// <summary>
        /// These codes are the values of Question.Type. ResultsAsync fills Stars for Rating, Counts
        /// for YesNo and Choice, and Texts for anything else, Text included.
        /// </summary>
        public static readonly (string code, string ar, string en)[] QTypes =
        {
            ("Rating", "تقييم من 1 إلى 5", "Rating 1–5"),
            ("YesNo", "نعم / لا", "Yes / No"),
            ("Choice", "اختيار من متعدد", "Multiple choice"),
            ("Text", "نص حر", "Free text"),
        };
        /// <summary>
        /// Category codes paired with their labels, resolved through L.
        /// </summary>
        public static readonly (string code, string ar, string en)[] Categories =
        {
            ("Work", "بيئة العمل", "Work environment"), ("Accommodation", "السكن", "Accommodation"), ("Transport", "النقل", "Transport"),
            ("Salary", "الرواتب والمستحقات", "Salary and dues"), ("Safety", "السلامة", "Safety"), ("Management", "الإدارة والإشراف", "Management and supervision"),
            ("Food", "الطعام", "Food"), ("Other", "أخرى", "Other"),
        };
        /// <summary>
        /// New and InReview count as open in CasesAsync and KpisAsync; Resolved, Closed and
        /// Rejected set closed_at in UpdateCaseAsync.
        /// </summary>
        public static readonly (string code, string ar, string en)[] CaseStatuses =
        {
            ("New", "جديد", "New"), ("InReview", "قيد المراجعة", "In review"), ("Resolved", "تمت المعالجة", "Resolved"),
            ("Closed", "مغلق", "Closed"), ("Rejected", "مرفوض", "Rejected"),
        };

        // ------------------------------------------------------------ surveys

        public sealed class Survey
        {
            /// <summary>
            /// An empty code marks an unsaved survey, which SaveSurveyAsync inserts instead of
            /// updating.
            /// </summary>
            public string Code = "";
            public string TitleAr = "";
            public string TitleEn = "";
            public string Intro = "";
            public bool Anonymous = true;
            public string Audience = "All";          // All | Dept
            public string AudienceIds = "";          // csv of dept ids when Dept
            public string Start = "";                // yyyy-MM-dd ("" = none)
            public string End = "";
            public string Status = "Draft";          // Draft | Open | Closed
            /// <summary>
            /// Filled by SurveysAsync from sub-selects. A Responses value above zero makes
            /// SaveSurveyAsync refuse the save.
            /// </summary>
            public int Questions;
            public int Responses;
            public int Done;
        }

        /// <summary>
        /// Column n of the SELECT is read as F(r, n) from 1 to 13. On a failed query the list is
        /// empty and ok is false with the message.
        /// </summary>
        public static async Task<(bool ok, List<Survey> surveys, string msg)> SurveysAsync()
        {
            // The question count skips deleted questions. The response and done counts count every
            // row for the survey code.
            var (ok, rows, msg) = await ServerSyncHelper.QueryFromServerAsync(
                $@"SELECT s.code, COALESCE(s.title_ar,''), COALESCE(s.title_en,''), COALESCE(s.intro,''), COALESCE(s.anonymous,true)::text,
                    COALESCE(s.audience,'All'), COALESCE(s.audience_ids,''), COALESCE(s.start_date::text,''), COALESCE(s.end_date::text,''), COALESCE(s.status,'Draft'),
                    (SELECT COUNT(*) FROM ev_questions q WHERE q.company_code = s.company_code AND q.survey_code = s.code AND COALESCE(q.is_deleted::text,'false') NOT IN ('1','true','t'))::text,
                    (SELECT COUNT(*) FROM ev_responses r WHERE r.company_code = s.company_code AND r.survey_code = s.code)::text,
                    (SELECT COUNT(*) FROM ev_survey_done d WHERE d.company_code = s.company_code AND d.survey_code = s.code)::text
                FROM ev_surveys s WHERE s.company_code = {Q(Co)} AND {Live.Replace("is_deleted", "s.is_deleted")} ORDER BY s.id DESC", 13);
            // Start and End are cut to their date part by Short.
            var list = new List<Survey>();
            if (ok && rows != null)
                foreach (var r in rows)
                    list.Add(new Survey
                    {
                        Code = F(r, 1), TitleAr = F(r, 2), TitleEn = F(r, 3), Intro = F(r, 4), Anonymous = B(F(r, 5)),
                        Audience = F(r, 6), AudienceIds = F(r, 7), Start = Short(F(r, 8)), End = Short(F(r, 9)), Status = F(r, 10),
                        Questions = int.TryParse(F(r, 11), out var q) ? q : 0,
                        Responses = int.TryParse(F(r, 12), out var rr) ? rr : 0,
                        Done = int.TryParse(F(r, 13), out var dn) ? dn : 0,
                    });
            return (ok, list, msg);
        }

        /// <summary>
        /// Keeps the first ten characters, the yyyy-MM-dd part of a date rendered with a time;
        /// shorter text, "" included, is returned unchanged.
        /// </summary>
        private static string Short(string d) => d.Length >= 10 ? d.Substring(0, 10) : d;
        /// <summary>
        /// Turns user date text into a quoted yyyy-MM-dd literal, or the bare NULL keyword when it
        /// does not parse, so "" stores no date.
        /// </summary>
        private static string D(string d)
        {
            return DateTime.TryParse(d, Inv, System.Globalization.DateTimeStyles.None, out var x) ? Q(x.ToString("yyyy-MM-dd", Inv)) : "NULL";
        }

        // ------------------------------------------------------------ questions

        public sealed class Question
        {
            public string Code = "";
            /// <summary>
            /// A 1-based position. SaveSurveyAsync renumbers it from the list order, so a value set
            /// by the caller is not kept.
            /// </summary>
            public int No;
            public string TextAr = "";
            public string TextEn = "";
            public string Type = "Rating";
            public string Options = "";              // "|"-separated, for Choice
            public bool Required = true;
        }

        /// <summary>
        /// Returns the live questions of one survey, ordered by sort_no with id breaking ties.
        /// </summary>
        public static async Task<(bool ok, List<Question> qs, string msg)> QuestionsAsync(string survey)
        {
            var (ok, rows, msg) = await ServerSyncHelper.QueryFromServerAsync(
                $@"SELECT code, COALESCE(sort_no,0)::text, COALESCE(text_ar,''), COALESCE(text_en,''), COALESCE(qtype,'Rating'), COALESCE(options,''), COALESCE(required,true)::text
                FROM ev_questions WHERE company_code = {Q(Co)} AND survey_code = {Q(survey)} AND {Live} ORDER BY sort_no, id", 7);
            var list = new List<Question>();
            if (ok && rows != null)
                foreach (var r in rows)
                    list.Add(new Question { Code = F(r, 1), No = int.TryParse(F(r, 2), out var n) ? n : 0, TextAr = F(r, 3), TextEn = F(r, 4), Type = F(r, 5), Options = F(r, 6), Required = B(F(r, 7)) });
            return (ok, list, msg);
        }

        /// <summary>Creates (code empty) or saves a survey and its questions. Once a
        /// survey has answers the questions are frozen — editing them would garble
        /// the results — so an existing survey with responses cannot be saved.</summary>
        public static async Task<(bool ok, string code, string msg)> SaveSurveyAsync(Survey s, List<Question> qs, bool ar)
        {
            // A title in either language is enough.
            if (string.IsNullOrWhiteSpace(s.TitleAr) && string.IsNullOrWhiteSpace(s.TitleEn))
                return (false, "", ar ? "اكتب عنوان الاستبيان" : "Enter the survey title");
            // An empty question list is rejected here, so the multi-row INSERT below never gets an
            // empty VALUES list.
            if (qs.Count == 0) return (false, "", ar ? "أضف سؤالاً واحداً على الأقل" : "Add at least one question");
            if (qs.Any(q => string.IsNullOrWhiteSpace(q.TextAr) && string.IsNullOrWhiteSpace(q.TextEn)))
                return (false, "", ar ? "يوجد سؤال بلا نص" : "A question has no text");
            // Options are split on | with blanks and spaces dropped: "A| |B" has two options and
            // passes, "A||" has one and fails.
            if (qs.Any(q => q.Type == "Choice" && q.Options.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length < 2))
                return (false, "", ar ? "سؤال الاختيار من متعدد يحتاج خيارين على الأقل مفصولين بـ |" : "A multiple-choice question needs at least two options separated by |");

            bool isNew = s.Code.Length == 0;
            // This uses the response count loaded with the survey. The UPDATE and DELETE below
            // also carry a NOT EXISTS check on ev_responses, which the server evaluates when they
            // run.
            if (!isNew && s.Responses > 0)
                return (false, "", ar ? "لا يمكن تعديل استبيان وصلته ردود" : "A survey that has responses cannot be edited");

            // A new code is SV followed by the local time as yyMMddHHmmss.
            string code = isNew ? "SV" + DateTime.Now.ToString("yyMMddHHmmss", Inv) : s.Code;
            var sql = new List<string>();
            // A new survey is always inserted as Draft whatever s.Status holds; only OpenAsync and
            // CloseAsync change the status afterwards.
            if (isNew)
                sql.Add($@"INSERT INTO ev_surveys (company_code, code, title_ar, title_en, intro, anonymous, audience, audience_ids, start_date, end_date, status, created_by, created_at, is_deleted, modified_at, modified_by_device)
                    VALUES ({Q(Co)}, {Q(code)}, {Q(s.TitleAr.Trim())}, {Q(s.TitleEn.Trim())}, {Q(s.Intro.Trim())}, {(s.Anonymous ? "TRUE" : "FALSE")}, {Q(s.Audience)}, {Q(s.AudienceIds)},
                            {D(s.Start)}, {D(s.End)}, 'Draft', {Q(Who)}, NOW(), FALSE, {Meta})");
            else
                sql.Add($@"UPDATE ev_surveys SET title_ar = {Q(s.TitleAr.Trim())}, title_en = {Q(s.TitleEn.Trim())}, intro = {Q(s.Intro.Trim())}, anonymous = {(s.Anonymous ? "TRUE" : "FALSE")},
                    audience = {Q(s.Audience)}, audience_ids = {Q(s.AudienceIds)}, start_date = {D(s.Start)}, end_date = {D(s.End)}, modified_at = NOW()
                    WHERE company_code = {Q(Co)} AND code = {Q(code)} AND NOT EXISTS (SELECT 1 FROM ev_responses r WHERE r.company_code = {Q(Co)} AND r.survey_code = {Q(code)})");

            // Replace the questions wholesale (an unanswered survey only — see above).
            sql.Add($"DELETE FROM ev_questions WHERE company_code = {Q(Co)} AND survey_code = {Q(code)} AND NOT EXISTS (SELECT 1 FROM ev_responses r WHERE r.company_code = {Q(Co)} AND r.survey_code = {Q(code)})");
            // Collects one VALUES tuple per question; no counts from 1 in list order.
            var sb = new StringBuilder(); int no = 0;
            foreach (var q in qs)
            {
                no++;
                if (sb.Length > 0) sb.Append(',');
                // Choice options are stored normalized, so " A | B |" becomes "A|B"; other types
                // store "".
                var opts = q.Type == "Choice" ? string.Join("|", q.Options.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) : "";
                // Each question code is the survey code plus -Q and a two-digit number, e.g.
                // <code>-Q03 for the third question; from 100 on it has three digits.
                sb.Append($"({Q(Co)}, {Q(code + "-Q" + no.ToString("00", Inv))}, {Q(code)}, {no}, {Q(q.TextAr.Trim())}, {Q(q.TextEn.Trim())}, {Q(q.Type)}, {Q(opts)}, {(q.Required ? "TRUE" : "FALSE")}, FALSE, {Meta})");
            }
            sql.Add($@"INSERT INTO ev_questions (company_code, code, survey_code, sort_no, text_ar, text_en, qtype, options, required, is_deleted, modified_at, modified_by_device) VALUES {sb}");

            // The order matters: the survey row first, then deleting the old questions, then
            // inserting the new set, so re-saving replaces the questions instead of adding to
            // them.
            var (ok, msg) = await Exec(sql);
            // The code is returned on success so the caller learns the code generated for a new
            // survey.
            return ok ? (true, code, "") : (false, "", msg);
        }

        /// <summary>Filter for the active employees in a survey's audience.</summary>
        public static string AudienceWhere(string audience, string ids)
        {
            // The base filter matches rows of the current company that are not deleted, whose
            // is_active is true or NULL, and whose emp_status is Active, OnLeave, empty or NULL.
            // It expects the employees table under alias e.
            var where = "e.company_code::text = " + Q(Co) + " AND COALESCE(e.is_deleted::text,'false') NOT IN ('1','true','t') AND COALESCE(e.is_active::text,'true') IN ('1','true','t','True') AND COALESCE(e.emp_status,'Active') IN ('Active','OnLeave','')";
            // Splits the id list on commas with blanks trimmed, e.g. "3, 7," gives IN ('3','7'). A
            // Dept audience with no ids falls back to the whole company.
            var d = (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (audience == "Dept" && d.Length > 0)
                where += " AND e.dept_id::text IN (" + string.Join(",", d.Select(Q)) + ")";
            return where;
        }

        /// <summary>
        /// Returns 0 both when nobody matches and when the query fails.
        /// </summary>
        public static async Task<int> TargetCountAsync(Survey s)
        {
            var (ok, rows, _) = await ServerSyncHelper.QueryFromServerAsync("SELECT COUNT(*)::text FROM employees e WHERE " + AudienceWhere(s.Audience, s.AudienceIds), 1);
            return ok && rows?.Count > 0 && int.TryParse(F(rows[0], 1), out var n) ? n : 0;
        }

        /// <summary>Opens the survey and notifies the chosen audience, one
        /// notification row per employee.</summary>
        public static async Task<(bool ok, string msg)> OpenAsync(Survey s)
        {
            // Prefers the Arabic title for the notification text.
            string title = s.TitleAr.Length > 0 ? s.TitleAr : s.TitleEn;
            // The message adds the end date only when one is set, and the anonymity sentence only
            // for anonymous surveys.
            string msg = "استبيان جديد بعنوان «" + title + "»" + (s.End.Length > 0 ? " متاح حتى " + s.End : "") +
                (s.Anonymous ? ". إجاباتك مجهولة الهوية." : ".") + " افتح «صوت الموظف» فى التطبيق للمشاركة.";
            // Runs three statements in order: the status change, then one notification row per
            // employee matched by the audience filter, then the notifications sync signal.
            return await Exec(new List<string>
                {
                    "UPDATE ev_surveys SET status = 'Open', start_date = COALESCE(start_date, CURRENT_DATE), modified_at = NOW() WHERE company_code = " + Q(Co) + " AND code = " + Q(s.Code),
                    $@"INSERT INTO notifications (company_code, emp_code, title, message, notification_type, module, reference_type, is_read, created_date, is_deleted, modified_at, modified_by_device)
                   SELECT {Q(Co)}, e.emp_code, {Q("استبيان جديد")}, {Q(msg)}, 'Survey', 'employees', 'Voice', '0', NOW(), '0', {Meta} FROM employees e WHERE {AudienceWhere(s.Audience, s.AudienceIds)}",
                    // One sync signal for the notifications table, however many rows were added.
                    $@"INSERT INTO sync_signal (company_code, table_name, modified_at, modified_by_device) VALUES ({Q(Co)}, 'notifications', {Meta})
                   ON CONFLICT (company_code, table_name) DO UPDATE SET modified_at = NOW(), modified_by_device = EXCLUDED.modified_by_device",
                });
        }

        /// <summary>
        /// Sent as a single statement; an existing end_date is kept, otherwise it becomes today.
        /// </summary>
        public static async Task<(bool ok, string msg)> CloseAsync(Survey s) =>
            await ServerSyncHelper.ExecuteOnServerAsync("UPDATE ev_surveys SET status = 'Closed', end_date = COALESCE(end_date, CURRENT_DATE), modified_at = NOW() WHERE company_code = " + Q(Co) + " AND code = " + Q(s.Code));

        /// <summary>
        /// A soft delete: the row stays, and SurveysAsync stops listing it through the Live filter.
        /// Questions and responses are not touched.
        /// </summary>
        public static async Task<(bool ok, string msg)> DeleteAsync(Survey s) =>
            await ServerSyncHelper.ExecuteOnServerAsync("UPDATE ev_surveys SET is_deleted = TRUE, modified_at = NOW() WHERE company_code = " + Q(Co) + " AND code = " + Q(s.Code));

        // ------------------------------------------------------------ results

        /// <summary>One question's result: rating counts and average, choice
        /// counts, or the free-text answers.</summary>
        public sealed class QResult
        {
            public Question Q = new Question();
            /// <summary>
            /// Counts only answers that fit the question type, e.g. ratings within 1 to 5 or a
            /// non-empty choice.
            /// </summary>
            public int Answered;
            public double Avg;
            public int[] Stars = new int[6];                 // 1..5 counts
            /// <summary>
            /// Choice names in first-seen order, followed by any options that were never chosen,
            /// added with 0.
            /// </summary>
            public List<(string name, int count)> Counts = new List<(string, int)>();
            /// <summary>
            /// Holds at most 300 texts, while Answered keeps counting past that.
            /// </summary>
            public List<string> Texts = new List<string>();
        }

        /// <summary>
        /// A row for one department with at least MinGroup responses, or the merged row for the
        /// smaller departments.
        /// </summary>
        public sealed class DeptRow
        {
            public string Dept = "";
            public int Responses;
            public double Avg;
        }

        /// <summary>
        /// Starts from the question set, tallies every answer of the survey onto it, then adds the
        /// department breakdown.
        /// </summary>
        public static async Task<(bool ok, List<QResult> res, List<DeptRow> depts, string msg)> ResultsAsync(string survey, bool ar)
        {
            // Question set first: it is the grid of possible answers.
            var (ok0, qs, m0) = await QuestionsAsync(survey);
            // Without the questions there is nothing to tally against, so their failure ends the
            // call.
            if (!ok0) return (false, new List<QResult>(), new List<DeptRow>(), m0);

            // Fetches the answers of every response to this survey, across all questions.
            var (ok1, rows, m1) = await ServerSyncHelper.QueryFromServerAsync(
                $@"SELECT a.question_code, COALESCE(a.rating::text,''), COALESCE(a.choice,''), COALESCE(a.answer_text,'')
                FROM ev_answers a WHERE a.company_code = {Q(Co)} AND a.response_code IN (SELECT r.code FROM ev_responses r WHERE r.company_code = {Q(Co)} AND r.survey_code = {Q(survey)})", 4);
            if (!ok1) return (false, new List<QResult>(), new List<DeptRow>(), m1);

            // One result per question, in question order; answers whose question code matches none
            // are skipped below.
            var res = qs.Select(q => new QResult { Q = q }).ToList();
            foreach (var r in rows ?? new List<Dictionary<string, string>>())
            {
                var r0 = res.FirstOrDefault(z => z.Q.Code == F(r, 1)); if (r0 == null) continue;
                var num = F(r, 2); var choice = F(r, 3); var txt = F(r, 4);
                switch (r0.Q.Type)
                {
                    case "Rating":
                        // A non-numeric rating or one outside 1 to 5 is ignored and does not count
                        // toward Answered.
                        if (int.TryParse(num, out var st) && st >= 1 && st <= 5) { r0.Stars[st]++; r0.Answered++; }
                        break;
                    case "YesNo":
                    case "Choice":
                        if (choice.Length == 0) break;
                        r0.Answered++;
                        int ix = r0.Counts.FindIndex(c => c.name == choice);
                        if (ix < 0) r0.Counts.Add((choice, 1));
                        else r0.Counts[ix] = (choice, r0.Counts[ix].count + 1);
                        break;
                    default:
                        // Text, and any type not handled above, collects its non-empty answers
                        // here.
                        if (txt.Length > 0) { r0.Answered++; if (r0.Texts.Count < 300) r0.Texts.Add(txt); }
                        break;
                }
            }
            // Weighted mean of the star counts: with one 2, two 4s and one 5, the sum is 2+8+5=15
            // over 4 answers, giving 3.75.
            foreach (var x in res.Where(z => z.Q.Type == "Rating" && z.Answered > 0))
                x.Avg = (double)Enumerable.Range(1, 5).Sum(i => i * x.Stars[i]) / x.Answered;
            // Any choice not yet answered still belongs on the chart as 0.
            foreach (var x in res.Where(z => z.Q.Type == "Choice"))
                foreach (var o in x.Q.Options.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    if (!x.Counts.Any(c => c.name == o)) x.Counts.Add((o, 0));

            // Department breakdown — groups under MinGroup are folded together so
            // no individual can be picked out of a tiny division.
            var (ok2, drows, _) = await ServerSyncHelper.QueryFromServerAsync(
                $@"SELECT COALESCE(NULLIF(d.{(ar ? "aname" : "ename")},''), d.aname, r.dept_id, ''), COUNT(DISTINCT r.code)::text, COALESCE(AVG(a.rating),0)::text
                FROM ev_responses r JOIN ev_answers a ON a.company_code = r.company_code AND a.response_code = r.code AND a.rating IS NOT NULL
                LEFT JOIN departments d ON d.company_code::text = r.company_code AND d.code::text = r.dept_id
                WHERE r.company_code = {Q(Co)} AND r.survey_code = {Q(survey)} GROUP BY 1 ORDER BY 1", 3);
            // small and sw accumulate the folded groups: their total responses and their
            // response-weighted rating sum.
            var depts = new List<DeptRow>(); int small = 0; double sw = 0;
            foreach (var r in ok2 && drows != null ? drows : new List<Dictionary<string, string>>())
            {
                int n = int.TryParse(F(r, 2), out var v) ? v : 0;
                double a = double.TryParse(F(r, 3), System.Globalization.NumberStyles.Any, Inv, out var av) ? av : 0;
                // A blank label becomes "No department". Groups below MinGroup go to the pool
                // instead: groups of 3 at 4.0 and 2 at 3.0 give small=5 and sw=12+6=18.
                if (n >= MinGroup) depts.Add(new DeptRow { Dept = F(r, 1).Length > 0 ? F(r, 1) : (ar ? "بلا قسم" : "No department"), Responses = n, Avg = a });
                else { small += n; sw += a * n; }
            }
            // The pooled row is shown only when it reaches MinGroup itself; with the numbers above
            // its average is 18/5=3.6. A smaller pool is left out.
            if (small >= MinGroup) depts.Add(new DeptRow { Dept = ar ? $"أقسام أخرى (أقل من {MinGroup} ردود لكل منها)" : $"Other departments (fewer than {MinGroup} responses each)", Responses = small, Avg = sw / small });

            // A failed department query only leaves depts empty; the call still reports success.
            return (true, res, depts, "");
        }

        /// <summary>
        /// Writes the survey title line, one row per question, and an optional department section
        /// as CSV text.
        /// </summary>
        public static string ResultsCsv(Survey s, List<QResult> res, List<DeptRow> depts, bool ar)
        {
            // Every cell is quoted and inner quotes are doubled, so commas, line breaks and quotes
            // inside answers stay in one cell.
            static string C(string v) => "\"" + (v ?? "").Replace("\"", "\"\"") + "\"";
            var sb = new StringBuilder();
            // Uses the Arabic title only when ar is set and it is non-empty, otherwise the English
            // title, then the Arabic one as a last fallback.
            sb.AppendLine(C(s.TitleAr.Length > 0 && ar ? s.TitleAr : (s.TitleEn.Length > 0 ? s.TitleEn : s.TitleAr)));
            sb.AppendLine(string.Join(",", new[] { ar ? "السؤال" : "Question", ar ? "النوع" : "Type", ar ? "عدد الإجابات" : "Answers", ar ? "المتوسط" : "Average", ar ? "التفصيل" : "Breakdown" }.Select(C)));
            foreach (var x in res)
            {
                string name = ar && x.Q.TextAr.Length > 0 ? x.Q.TextAr : (x.Q.TextEn.Length > 0 ? x.Q.TextEn : x.Q.TextAr);
                // The breakdown text depends on the type: star counts such as 1★=0 · 2★=3 for
                // Rating, answers joined with " | " for Text, and name=count pairs otherwise.
                string dist = x.Q.Type == "Rating" ? string.Join(" · ", Enumerable.Range(1, 5).Select(i => $"{i}★={x.Stars[i]}"))
                            : x.Q.Type == "Text" ? string.Join(" | ", x.Texts)
                            : string.Join(" · ", x.Counts.Select(c => $"{c.name}={c.count}"));
                // The Average cell stays empty for types other than Rating.
                sb.AppendLine(string.Join(",", new[] { name, L(QTypes, x.Q.Type, ar), x.Answered.ToString(Inv), x.Q.Type == "Rating" ? x.Avg.ToString("0.00", Inv) : "", dist }.Select(C)));
            }
            // The department section follows a blank line, and only when there are department
            // rows.
            if (depts.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine(string.Join(",", new[] { ar ? "القسم" : "Department", ar ? "الردود" : "Responses", ar ? "متوسط التقييم" : "Average rating" }.Select(C)));
                foreach (var d in depts) sb.AppendLine(string.Join(",", new[] { d.Dept, d.Responses.ToString(Inv), d.Avg.ToString("0.00", Inv) }.Select(C)));
            }
            return sb.ToString();
        }

        /// <summary>Builds the sentiment service bound to the current company and user.</summary>
        public static VoiceSentimentCore Sentiment(bool ar) => new VoiceSentimentCore(
            async (sql, n) => { var (ok, rows, _) = await ServerSyncHelper.QueryFromServerAsync(sql, n); return !ok ? null : rows ?? new List<Dictionary<string, string>>(); },
            async sql => (await ServerSyncHelper.ExecuteOnServerAsync(sql)).ok,
            async (module, input) => { var res = await WorkHubAi.RunTextAsync(module, input); return (res.Ok, res.Text, res.Message); },
            Co, ar, Who);

        // ------------------------------------------------------------ cases

        public sealed class Case
        {
            public string Code = "";
            /// <summary>
            /// Compared with "Complaint" and "Suggestion" in UpdateCaseAsync and KpisAsync.
            /// </summary>
            public string Kind = "";
            public string Category = "";
            public string Subject = "";
            public string Body = "";
            /// <summary>
            /// Anonymous cases never get a reply notification.
            /// </summary>
            public bool Anonymous;
            public string Emp = "";
            public string EmpName = "";
            public string Dept = "";
            public string Photo = "";                // photo path, "" if none
            public string Status = "";
            public string Priority = "";
            public string AssignedTo = "";
            public string Note = "";
            public string Reply = "";
            public string RepliedBy = "";
            public string RepliedAt = "";
            public string Created = "";
            public string Channel = "";
        }

        /// <summary>
        /// An empty kind matches all kinds. A status of "open" means New or InReview, "" matches
        /// any status, and any other value must match exactly. Returns at most the 1000 newest
        /// cases.
        /// </summary>
        public static async Task<(bool ok, List<Case> cases, string msg)> CasesAsync(string kind, string status, bool ar)
        {
            string w = "";
            if (kind.Length > 0) w += " AND c.kind = " + Q(kind);
            if (status == "open") w += " AND c.status IN ('New','InReview')";
            else if (status.Length > 0) w += " AND c.status = " + Q(status);
            // Employee and department names come in the chosen language, falling back to the
            // Arabic column when that is empty.
            string namecol = ar ? "full_name_ar" : "full_name_en", dcol = ar ? "aname" : "ename";
            var (ok, rows, msg) = await ServerSyncHelper.QueryFromServerAsync(
                $@"SELECT c.code, COALESCE(c.kind,''), COALESCE(c.category,''), COALESCE(c.subject,''), COALESCE(c.body,''), COALESCE(c.anonymous,false)::text,
                    COALESCE(c.emp_code,''), COALESCE(NULLIF(e.{namecol},''), e.full_name_ar, ''), COALESCE(NULLIF(d.{dcol},''), d.aname, c.dept_id, ''), COALESCE(c.photo_path,''), COALESCE(c.status,'New'),
                    COALESCE(c.priority,''), COALESCE(c.assigned_to,''), COALESCE(c.internal_note,''), COALESCE(c.reply,''), COALESCE(c.replied_by,''),
                    COALESCE(to_char(c.replied_at,'YYYY-MM-DD HH24:MI'),''), COALESCE(to_char(c.created_at,'YYYY-MM-DD HH24:MI'),''), COALESCE(c.channel,'')
                FROM ev_cases c
                LEFT JOIN employees e ON e.company_code::text = c.company_code AND e.emp_code::text = c.emp_code
                LEFT JOIN departments d ON d.company_code::text = c.company_code AND d.code::text = c.dept_id
                WHERE c.company_code = {Q(Co)} AND {Live.Replace("is_deleted", "c.is_deleted")}{w} ORDER BY c.id DESC LIMIT 1000", 19);
            var list = new List<Case>();
            if (ok && rows != null)
                foreach (var r in rows)
                    list.Add(new Case
                    {
                        Code = F(r, 1), Kind = F(r, 2), Category = F(r, 3), Subject = F(r, 4), Body = F(r, 5), Anonymous = B(F(r, 6)),
                        Emp = F(r, 7), EmpName = F(r, 8), Dept = F(r, 9), Photo = F(r, 10), Status = F(r, 11), Priority = F(r, 12),
                        AssignedTo = F(r, 13), Note = F(r, 14), Reply = F(r, 15), RepliedBy = F(r, 16), RepliedAt = F(r, 17), Created = F(r, 18), Channel = F(r, 19),
                    });
            return (ok, list, msg);
        }

        /// <summary>Updates a case and, when there is a new reply on a named case,
        /// sends the employee a notification.</summary>
        public static async Task<(bool ok, string msg)> UpdateCaseAsync(Case c, string status, string priority, string assigned, string note, string reply)
        {
            // A reply counts as new only when it is non-blank after trimming and differs from the
            // stored reply, so clearing the box leaves the stored reply and replied_at as they
            // were.
            bool replyChanged = reply.Trim().Length > 0 && reply.Trim() != c.Reply;
            var sql = new List<string>();
            // closed_at keeps its first value while the case stays in a closed status and is reset
            // to NULL when the case is reopened.
            sql.Add($@"UPDATE ev_cases SET status = {Q(status)}, priority = {Q(priority)}, assigned_to = {Q(assigned.Trim())}, internal_note = {Q(note.Trim())}
                    {(replyChanged ? $", reply = {Q(reply.Trim())}, replied_by = {Q(Who)}, replied_at = NOW()" : "")}
                    {(status is "Resolved" or "Closed" or "Rejected" ? ", closed_at = COALESCE(closed_at, NOW())" : ", closed_at = NULL")}, modified_at = NOW()
                   WHERE company_code = {Q(Co)} AND code = {Q(c.Code)}");
            // The notification and its sync signal are sent only for a new reply on a case that is
            // not anonymous and has an employee code.
            if (replyChanged && !c.Anonymous && c.Emp.Length > 0)
            {
                // Chooses the complaint or suggestion wording for the notification.
                string kind = c.Kind == "Complaint" ? "شكواك" : "اقتراحك";
                sql.Add($@"INSERT INTO notifications (company_code, emp_code, title, message, notification_type, module, reference_type, is_read, created_date, is_deleted, modified_at, modified_by_device)
                    VALUES ({Q(Co)}, {Q(c.Emp)}, {Q("رد على " + kind)}, {Q($"وصل رد على {kind} «{c.Subject}». افتح «صوت الموظف» فى التطبيق لقراءته.")}, 'Voice', 'employees', 'Voice', '0', NOW(), '0', {Meta})");
                sql.Add($@"INSERT INTO sync_signal (company_code, table_name, modified_at, modified_by_device) VALUES ({Q(Co)}, 'notifications', {Meta})
                    ON CONFLICT (company_code, table_name) DO UPDATE SET modified_at = NOW(), modified_by_device = EXCLUDED.modified_by_device");
            }
            return await Exec(sql);
        }

        // ------------------------------------------------------------ web link + KPIs

        /// <summary>The active public link, built on the company server address
        /// (or the master URL when that is unavailable).</summary>
        public static async Task<(bool ok, string url, string msg)> WebLinkAsync()
        {
            // Takes the newest active token only.
            var (ok, rows, msg) = await ServerSyncHelper.QueryFromServerAsync("SELECT token FROM ev_links WHERE company_code = " + Q(Co) + " AND active ORDER BY id DESC LIMIT 1", 1);
            if (!ok) return (false, "", msg);
            // No active token gives ok true with an empty url.
            string tok = rows?.Count > 0 ? F(rows[0], 1) : "";
            return (true, tok.Length == 0 ? "" : await BaseAsync() + "/voice/" + tok, "");
        }
        private static async Task<string> BaseAsync()
        {
            string u = "";
            // The lookup is best-effort; on failure the master URL is used.
            try { u = ((await ServerSyncHelper.GetCompanyServerUrlAsync()) ?? "").Trim().TrimEnd('/'); } catch { }
            if (u.Length == 0) u = MasterDb.BaseUrl;
            return u.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? u : "https://" + u;
        }

        /// <summary>Creates a fresh link and disables the previous one.</summary>
        public static async Task<(bool ok, string url, string msg)> NewWebLinkAsync()
        {
            // The token is 12 random bytes written as 24 lowercase hex characters. The secret is
            // 32 bytes, or 64 hex characters, and is stored without being returned.
            string tok = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
            string secret = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            // Deactivating every link before the insert leaves the new link as the only active one
            // for the company.
            var (ok, msg) = await Exec(new List<string>
                {
                    "UPDATE ev_links SET active = FALSE WHERE company_code = " + Q(Co),
                    $@"INSERT INTO ev_links (company_code, token, secret, active, created_at, created_by) VALUES ({Q(Co)}, {Q(tok)}, {Q(secret)}, TRUE, NOW(), {Q(Who)})",
                });
            return ok ? (true, (await BaseAsync()) + "/voice/" + tok, "") : (false, "", msg);
        }

        /// <summary>
        /// Leaves no active link, so WebLinkAsync then returns an empty url.
        /// </summary>
        public static async Task<(bool ok, string msg)> DisableWebLinkAsync() =>
            await ServerSyncHelper.ExecuteOnServerAsync("UPDATE ev_links SET active = FALSE WHERE company_code = " + Q(Co));

        public sealed class Kpi
        {
            public int OpenSurveys;
            public int OpenCases;
            public int NewCases;
            public int Complaints30;
            public int Suggestions30;
        }

        /// <summary>
        /// Returns null when the query fails or returns no row, so callers must check before
        /// reading the counts.
        /// </summary>
        public static async Task<Kpi> KpisAsync()
        {
            var (ok, rows, _) = await ServerSyncHelper.QueryFromServerAsync(
                $@"SELECT
                    (SELECT COUNT(*) FROM ev_surveys WHERE company_code = {Q(Co)} AND {Live} AND status = 'Open')::text,
                    (SELECT COUNT(*) FROM ev_cases WHERE company_code = {Q(Co)} AND {Live} AND status IN ('New','InReview'))::text,
                    (SELECT COUNT(*) FROM ev_cases WHERE company_code = {Q(Co)} AND {Live} AND status = 'New')::text,
                    (SELECT COUNT(*) FROM ev_cases WHERE company_code = {Q(Co)} AND {Live} AND kind = 'Complaint' AND created_at >= NOW() - INTERVAL '30 days')::text,
                    (SELECT COUNT(*) FROM ev_cases WHERE company_code = {Q(Co)} AND {Live} AND kind = 'Suggestion' AND created_at >= NOW() - INTERVAL '30 days')::text", 5);
            if (!ok || rows == null || rows.Count == 0) return null;
            // A missing or non-numeric count reads as 0.
            int I(int i) => int.TryParse(F(rows[0], i), out var n) ? n : 0;
            return new Kpi { OpenSurveys = I(1), OpenCases = I(2), NewCases = I(3), Complaints30 = I(4), Suggestions30 = I(5) };
        }
    }
}

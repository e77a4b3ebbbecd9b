/*
 * Builds one of three employee-voice screens from a section value: survey management, per-survey
 * results, or suggestion and complaint cases. The constructor registers that section's action
 * buttons, a Load delegate that fills a DataTable and, where used, a Summary line, then calls
 * Start. Every data operation goes through EmployeeVoiceService. The page keeps the last loaded
 * surveys, results, department rows, cases and KPIs in fields, so buttons work on what the most
 * recent load returned. Survey editing turns a free-text block, one question per line, into
 * question objects and keeps the other language's text of unchanged questions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Work_Hub.Addons;
using Work_Hub.Services;
using Voice = Work_Hub.Services.EmployeeVoiceService;

namespace Work_Hub.Employee.EmployeeVoice
{
    /// <summary>
    /// The member order must match the Sections array, which is indexed by this enum's integer
    /// value.
    /// </summary>
    public enum EmployeeVoiceSection { Surveys, Results, Cases }

    /// <summary>Employee voice: surveys, their results, and suggestions/complaints — over EmployeeVoiceService.</summary>
    public class EmployeeVoicePage : AddonPage
    {
        /// <summary>
        /// Each entry holds a form name followed by the Arabic and English titles; entry 0 is
        /// Surveys, 1 is Results and 2 is Cases.
        /// </summary>
        private static readonly (string Form, string Ar, string En)[] Sections =
        {
            ("VoiceSurveysForm", "📋 الاستبيانات", "📋 Surveys"),
            ("VoiceResultsForm", "📊 نتائج الاستبيانات", "📊 Survey Results"),
            ("VoiceCasesForm", "💬 الاقتراحات والشكاوى", "💬 Suggestions & Complaints"),
        };

        /// <summary>
        /// Null means no surveys have been loaded yet; the Results load uses this to fill its
        /// picker only once.
        /// </summary>
        private List<Voice.Survey>? _surveys;
        private List<Voice.Case> _cases = new List<Voice.Case>();
        private List<Voice.QResult> _res = new List<Voice.QResult>();
        private List<Voice.DeptRow> _depts = new List<Voice.DeptRow>();
        /// <summary>
        /// Set while the survey picker is filled in code, so its SelectionChanged handler does not
        /// start a refresh.
        /// </summary>
        private bool _filling;
        /// <summary>
        /// Filled by the Cases load and read by its Summary; it stays null until the first load.
        /// </summary>
        private Voice.Kpi? _kpi;

        public EmployeeVoicePage(EmployeeVoiceSection section)
        {
            // Casts the enum to an index, e.g. Results (1) selects the survey-results entry.
            var s = Sections[(int)section];
            var help = Ar
                ? new[] { ("الاستبيانات", "أنشئ الاستبيان وأسئلته (سطر لكل سؤال: النوع؛ النص؛ الخيارات مفصولة بـ |)، ثم افتحه فيصل إشعار لكل موظف فى الجمهور المختار."),
                          ("النتائج", "متوسط التقييم وتوزيع الإجابات لكل سؤال؛ والأقسام التى ردودها أقل من 5 تُجمع معاً حتى لا يُعرف صاحب الرأى."),
                          ("الاقتراحات والشكاوى", "الرد على حالة باسم صاحبها يرسل له إشعاراً، والحالة المجهولة لا تُنسب لأحد.") }
                : new[] { ("Surveys", "Create the survey and its questions (one line each: type; text; options separated by |), then open it: everyone in the audience is notified."),
                          ("Results", "Average rating and answer breakdown per question; departments with fewer than 5 responses are folded together so no one can be singled out."),
                          ("Suggestions and complaints", "A reply on a named case notifies its sender; an anonymous case is never tied to anyone.") };
            // If Open returns false, the constructor stops before any action, Load or Start is set
            // up.
            if (!Open(null, "employees", s.Form, Ar ? s.Ar : s.En, help)) return;

            switch (section)
            {
                case EmployeeVoiceSection.Surveys:
                    Act("btnAdd", "➕ استبيان جديد", "➕ New survey", "#16A34A", () => EditSurvey(new Voice.Survey()));
                    // Edit does nothing when no row is selected and returns an already completed
                    // task.
                    Act("btnEdit", "✏️ تعديل", "✏️ Edit", "#2563EB", () => Sel() is { } sv ? EditSurvey(sv) : Task.CompletedTask);
                    Act("btnUpdateOpen", "📢 فتح وإرسال", "📢 Open & notify", "#0D9488", async () =>
                    {
                        if (Sel() is not { } sv) return;
                        // The target count is fetched before confirming, so the prompt can name
                        // how many employees will be notified.
                        int n = await Voice.TargetCountAsync(sv);
                        if (!Confirm($"فتح الاستبيان وإرسال إشعار إلى {n} موظف؟", $"Open the survey and notify {n} employees?")) return;
                        var (ok, msg) = await Voice.OpenAsync(sv);
                        await Done(ok ? (Ar ? "✅ فُتح الاستبيان" : "✅ Survey opened") : msg, ok);
                    });
                    Act("btnUpdateEnd", "⏹ إغلاق", "⏹ Close", "#B45309", async () =>
                    {
                        if (Sel() is not { } sv || !Confirm("إغلاق الاستبيان؟", "Close the survey?")) return;
                        var (ok, msg) = await Voice.CloseAsync(sv);
                        await Done(ok ? (Ar ? "✅ أُغلق الاستبيان" : "✅ Survey closed") : msg, ok);
                    });
                    Act("btnDelete", "🗑 حذف", "🗑 Delete", "#DC2626", async () =>
                    {
                        if (Sel() is not { } sv || !Confirm("حذف الاستبيان؟", "Delete the survey?")) return;
                        var (ok, msg) = await Voice.DeleteAsync(sv);
                        await Done(ok ? (Ar ? "✅ حُذف الاستبيان" : "✅ Survey deleted") : msg, ok);
                    });
                    Load = async () =>
                    {
                        await LoadSurveys();
                        // Columns are given as "key|Arabic|English". The "code" column has only a
                        // key; Sel reads it through Picked("code").
                        var dt = Cap(new DataTable(), "code", "title|العنوان|Title", "status|الحالة|Status", "audience|الجمهور|Audience", "anon|مجهول الهوية|Anonymous",
                            "start|البداية|Start", "end|النهاية|End", "qs|الأسئلة|Questions", "resp|الردود|Responses");
                        // LoadSurveys throws on failure, so _surveys is set when the loop runs.
                        foreach (var x in _surveys!)
                            dt.Rows.Add(x.Code, Title(x), StatusText(x.Status), x.Audience == "Dept" ? (Ar ? "أقسام: " : "Departments: ") + x.AudienceIds : (Ar ? "كل الموظفين" : "All employees"),
                                x.Anonymous ? "✓" : "", x.Start, x.End, x.Questions, x.Responses);
                        return dt;
                    };
                    break;

                case EmployeeVoiceSection.Results:
                    // Items are LookupOption objects, so SelectedValue is the survey Code and the
                    // shown text is the title plus status.
                    var pick = Pick("الاستبيان:", "Survey:", new ComboBox { DisplayMemberPath = "Name", SelectedValuePath = "Id", MinWidth = 260 }, false);
                    pick.SelectionChanged += async (_, _) => { if (!_filling) await Refresh(); };
                    Act("btnDepts", "🏢 حسب القسم", "🏢 By department", "#475569", () =>
                    {
                        var dt = Cap(new DataTable(), "dept|القسم|Department", "n|الردود|Responses", "avg|متوسط التقييم|Average rating");
                        foreach (var d in _depts) dt.Rows.Add(d.Dept, d.Responses, d.Avg.ToString("0.00", CultureInfo.InvariantCulture));
                        ShowTable(Ar ? "النتائج حسب القسم" : "Results by department", dt);
                    });
                    Act("btnExport", "📤 تصدير CSV", "📤 Export CSV", "#0F766E", () =>
                    {
                        // Export needs a survey that can be found in the cached list and at least
                        // one result row; otherwise it returns silently.
                        var sv = _surveys?.FirstOrDefault(x => x.Code == Convert.ToString(pick.SelectedValue));
                        if (sv == null || _res.Count == 0) return;
                        var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "CSV|*.csv", FileName = "Survey_" + sv.Code + ".csv" };
                        if (dlg.ShowDialog() != true) return;
                        // Writes UTF-8 with a byte-order mark.
                        System.IO.File.WriteAllText(dlg.FileName, Voice.ResultsCsv(sv, _res, _depts, Ar), new System.Text.UTF8Encoding(true));
                        Status(Ar ? "✅ حُفظ الملف" : "✅ File saved", true);
                    });
                    if (AddonGate.IsActive(AddonGate.Keys.Ai))
                        Act("btnAi", "🤖 تحليل الإجابات النصية", "🤖 Analyse text answers", "#7C3AED",
                            () => Convert.ToString(pick.SelectedValue) is { Length: > 0 } sc ? Sentiment("survey:" + sc) : Task.CompletedTask);
                    Load = async () =>
                    {
                        // The survey list is loaded and the picker filled only on the first
                        // Results load; later loads reuse them.
                        if (_surveys == null)
                        {
                            await LoadSurveys();
                            _filling = true;
                            pick.ItemsSource = _surveys!.Select(x => new LookupOption { Id = x.Code, Name = Title(x) + " — " + StatusText(x.Status) }).ToList();
                            // Selects the first survey, or nothing when the list is empty, while
                            // _filling keeps the handler from refreshing again.
                            pick.SelectedIndex = _surveys!.Count > 0 ? 0 : -1;
                            _filling = false;
                        }
                        var dt = Cap(new DataTable(), "q|السؤال|Question", "type|النوع|Type", "n|عدد الإجابات|Answers", "avg|المتوسط|Average", "dist|التفصيل|Breakdown");
                        string code = Convert.ToString(pick.SelectedValue) ?? "";
                        // Results are cleared first, so export and the department view never show
                        // data from a previously picked survey when no code is picked or the fetch
                        // fails.
                        _res = new List<Voice.QResult>(); _depts = new List<Voice.DeptRow>();
                        if (code.Length == 0) return dt;
                        var (ok, res, depts, msg) = await Voice.ResultsAsync(code, Ar);
                        if (!ok) throw new Exception(msg);
                        _res = res; _depts = depts;
                        foreach (var x in res)
                        {
                            // For a rating question the breakdown reads stars 1 to 5, e.g. "1★=0 ·
                            // 2★=3 · 3★=5 · 4★=2 · 5★=1". A text question lists at most its first
                            // 20 answers, and any other type lists option=count pairs.
                            string dist = x.Q.Type == "Rating" ? string.Join(" · ", Enumerable.Range(1, 5).Select(i => $"{i}★={x.Stars[i]}"))
                                        : x.Q.Type == "Text" ? string.Join(" | ", x.Texts.Take(20))
                                        : string.Join(" · ", x.Counts.Select(c => $"{c.name}={c.count}"));
                            // Question text falls back: Arabic when the UI is Arabic and Arabic
                            // text exists, otherwise English if present, otherwise Arabic.
                            dt.Rows.Add(Ar && x.Q.TextAr.Length > 0 ? x.Q.TextAr : (x.Q.TextEn.Length > 0 ? x.Q.TextEn : x.Q.TextAr), Voice.L(Voice.QTypes, x.Q.Type, Ar),
                                x.Answered, x.Q.Type == "Rating" && x.Answered > 0 ? x.Avg.ToString("0.00", CultureInfo.InvariantCulture) : "", dist);
                        }
                        return dt;
                    };
                    Summary = _ =>
                    {
                        var sv = _surveys?.FirstOrDefault(x => x.Code == Convert.ToString(pick.SelectedValue));
                        return sv == null ? "" : Ar ? $"الردود: {sv.Responses} · الحالة: {StatusText(sv.Status)}" : $"Responses: {sv.Responses} · status: {StatusText(sv.Status)}";
                    };
                    break;

                case EmployeeVoiceSection.Cases:
                    // The empty value means every kind; Kind renders it as "All".
                    var kind = Pick("النوع:", "Kind:", Choice(Opts(new[] { "", "Complaint", "Suggestion" }, Kind)));
                    // The pseudo status "open" comes first, then "" for all statuses, then the
                    // service's own case status codes.
                    var st = Pick("الحالة:", "Status:", Choice(Opts(new[] { "open", "" }.Concat(Voice.CaseStatuses.Select(c => c.code)),
                        x => x == "open" ? (Ar ? "المفتوحة" : "Open") : x == "" ? (Ar ? "الكل" : "All") : Voice.L(Voice.CaseStatuses, x, Ar))));
                    Act("btnUpdate", "✏️ معالجة / رد", "✏️ Handle / reply", "#2563EB", async () =>
                    {
                        // The action needs a picked row whose code is still in the last loaded
                        // case list.
                        if (!Picked("code", out var code) || _cases.FirstOrDefault(c => c.Code == code) is not { } c) return;
                        var f = new AddonForm(Ar ? "معالجة الحالة" : "Handle the case", Ar)
                            .Pick("st", Ar ? "الحالة" : "Status", Opts(Voice.CaseStatuses.Select(x => x.code), x => Voice.L(Voice.CaseStatuses, x, Ar)), c.Status)
                            .Pick("pri", Ar ? "الأولوية" : "Priority", Opts(new[] { "Low", "Normal", "High" }, x => x), c.Priority, true)
                            .Text("to", Ar ? "مُسندة إلى" : "Assigned to", c.AssignedTo).Text("note", Ar ? "ملاحظة داخلية" : "Internal note", c.Note, true)
                            .Text("reply", Ar ? "الرد على الموظف" : "Reply to the employee", c.Reply, true);
                        if (!f.Ask()) return;
                        // All five form values are sent together, so fields the user left
                        // untouched are sent with their prefilled current values.
                        var (ok, msg) = await Voice.UpdateCaseAsync(c, f.S("st"), f.S("pri"), f.S("to"), f.S("note"), f.S("reply"));
                        await Done(ok ? (Ar ? "✅ حُدِّثت الحالة" : "✅ Case updated") : msg, ok);
                    });
                    if (AddonGate.IsActive(AddonGate.Keys.Ai))
                        Act("btnAi", "🤖 تحليل الملاحظات", "🤖 Analyse cases", "#7C3AED", () => Sentiment("cases"));
                    Act("btnLink", "🔗 الرابط العام", "🔗 Public link", "#0F766E", async () => Link(await Voice.WebLinkAsync()));
                    Act("btnUpdateRenew", "🔄 رابط جديد", "🔄 New link", "#0D9488", async () =>
                    {
                        if (Confirm("إنشاء رابط جديد وإيقاف الرابط الحالى؟", "Create a new link and disable the current one?")) Link(await Voice.NewWebLinkAsync());
                    });
                    Act("btnUpdateDisable", "⛔ إيقاف الرابط", "⛔ Disable link", "#DC2626", async () =>
                    {
                        if (!Confirm("إيقاف الرابط العام؟", "Disable the public link?")) return;
                        var (ok, msg) = await Voice.DisableWebLinkAsync();
                        Status(ok ? (Ar ? "✅ أُوقف الرابط" : "✅ Link disabled") : msg, ok);
                    });
                    Load = async () =>
                    {
                        // The kind and status filters are passed as their selected codes, with ""
                        // when nothing is selected.
                        var (ok, cases, msg) = await Voice.CasesAsync(Convert.ToString(kind.SelectedValue) ?? "", Convert.ToString(st.SelectedValue) ?? "", Ar);
                        if (!ok) throw new Exception(msg);
                        _cases = cases;
                        // KPIs are refreshed after the cases, so the Summary delegate shows counts
                        // from the same load.
                        _kpi = await Voice.KpisAsync();
                        var dt = Cap(new DataTable(), "code", "created|التاريخ|Date", "kind|النوع|Kind", "cat|التصنيف|Category", "subject|الموضوع|Subject", "body|النص|Text",
                            "from|المرسل|From", "dept|القسم|Department", "status|الحالة|Status", "pri|الأولوية|Priority", "to|مُسندة إلى|Assigned to", "reply|الرد|Reply", "channel|القناة|Channel");
                        foreach (var c in cases)
                            dt.Rows.Add(c.Code, c.Created, Kind(c.Kind), Voice.L(Voice.Categories, c.Category, Ar), c.Subject, c.Body,
                                c.Anonymous ? (Ar ? "🕶 مجهول" : "🕶 Anonymous") : c.EmpName, c.Anonymous ? "" : c.Dept, Voice.L(Voice.CaseStatuses, c.Status, Ar),
                                c.Priority, c.AssignedTo, c.Reply, c.Channel);
                        return dt;
                    };
                    Summary = _ => _kpi == null ? "" : Ar
                        ? $"استبيانات مفتوحة: {_kpi.OpenSurveys} · حالات مفتوحة: {_kpi.OpenCases} · جديدة: {_kpi.NewCases} · آخر 30 يوماً: {_kpi.Complaints30} شكوى، {_kpi.Suggestions30} اقتراح"
                        : $"Open surveys: {_kpi.OpenSurveys} · open cases: {_kpi.OpenCases} · new: {_kpi.NewCases} · last 30 days: {_kpi.Complaints30} complaints, {_kpi.Suggestions30} suggestions";
                    break;
            }
            Start();
        }

        /// <summary>
        /// Known kinds get an icon and label, "" becomes "All", and any other value is shown
        /// unchanged.
        /// </summary>
        private string Kind(string k) => k == "Complaint" ? (Ar ? "📣 شكوى" : "📣 Complaint") : k == "Suggestion" ? (Ar ? "💡 اقتراح" : "💡 Suggestion") : k.Length == 0 ? (Ar ? "الكل" : "All") : k;

        /// <summary>The public link for suggestions and complaints, shown so it can be copied (Ctrl+C).</summary>
        private void Link((bool ok, string url, string msg) r)
        {
            // A failed call shows the service message. A successful call with an empty URL is
            // reported as having no active link.
            if (!r.ok || r.url.Length == 0) { Status(r.ok ? (Ar ? "لا يوجد رابط مفعّل." : "No active link.") : r.msg, false); return; }
            System.Windows.MessageBox.Show(r.url, Ar ? "الرابط العام" : "Public link");
        }

        /// <summary>
        /// Uses the title in the UI language when it has one, otherwise the other language's title.
        /// </summary>
        private string Title(Voice.Survey s) => Ar ? (s.TitleAr.Length > 0 ? s.TitleAr : s.TitleEn) : (s.TitleEn.Length > 0 ? s.TitleEn : s.TitleAr);

        /// <summary>
        /// Any status other than "Open" or "Closed" is shown as Draft.
        /// </summary>
        private string StatusText(string s) => s switch
        {
            "Open" => Ar ? "🟢 مفتوح" : "🟢 Open", "Closed" => Ar ? "⏹ مغلق" : "⏹ Closed", _ => Ar ? "📝 مسودة" : "📝 Draft"
        };

        /// <summary>AI sentiment of the free texts (scope "cases" or "survey:CODE"): new texts analysed, then the insight shown.</summary>
        private async Task Sentiment(string scope)
        {
            Status(Ar ? "⏳ جارٍ التحليل…" : "⏳ Analysing…", true);
            var core = Voice.Sentiment(Ar);
            // Substring(7) drops the 7-character "survey:" prefix to get the survey code, e.g.
            // "survey:S12" becomes "S12".
            var (done, _, err) = scope == "cases" ? await core.AnalyzeCasesAsync(true) : await core.AnalyzeSurveyAsync(scope.Substring(7), true);
            // The insight is requested even when analysis reported an error. Only a null insight
            // aborts, and it shows the core's LastError.
            var ins = await core.InsightAsync(scope);
            if (ins == null) { Status(core.LastError, false); return; }
            // An analysis error replaces the success count as the status message and marks it as
            // failed.
            Status(err.Length > 0 ? err : (Ar ? $"✅ حُلِّل {done} نصاً جديداً" : $"✅ {done} new texts analysed"), err.Length == 0);
            var title = Ar ? "تحليل الآراء" : "Sentiment";
            System.Windows.MessageBox.Show(core.InsightText(ins, title), title);
        }

        private async Task LoadSurveys()
        {
            var (ok, list, msg) = await Voice.SurveysAsync();
            // Failure is raised as an exception, so a Load that calls this stops instead of
            // building a table from stale data.
            if (!ok) throw new Exception(msg);
            _surveys = list;
        }

        /// <summary>
        /// Returns null when no row is picked or the picked code is not in the cached surveys.
        /// </summary>
        private Voice.Survey? Sel() => Picked("code", out var code) ? _surveys?.FirstOrDefault(x => x.Code == code) : null;

        /// <summary>New or unanswered survey: header fields and one line per question "type; text; option|option".</summary>
        private async Task EditSurvey(Voice.Survey sv)
        {
            // An existing survey (non-empty Code) has its questions loaded to prefill the text
            // box; a new survey starts with none.
            var old = sv.Code.Length > 0 ? (await Voice.QuestionsAsync(sv.Code)).qs : new List<Voice.Question>();
            // Each question is written back as "type; text" plus "; options" when it has options,
            // using the same language choice as the matching below.
            string lines = string.Join(Environment.NewLine, old.Select(q =>
                q.Type + "; " + (Ar && q.TextAr.Length > 0 || q.TextEn.Length == 0 ? q.TextAr : q.TextEn) + (q.Options.Length > 0 ? "; " + q.Options : "")));
            var f = new AddonForm(Ar ? "الاستبيان" : "Survey", Ar)
                .Text("ar", Ar ? "العنوان بالعربى" : "Arabic title", sv.TitleAr).Text("en", Ar ? "العنوان بالإنجليزى" : "English title", sv.TitleEn)
                .Text("intro", Ar ? "مقدمة" : "Introduction", sv.Intro, true).Check("anon", Ar ? "مجهول الهوية" : "Anonymous", sv.Anonymous)
                .Pick("aud", Ar ? "الجمهور" : "Audience", Opts(new[] { "All", "Dept" }, x => x == "All" ? (Ar ? "كل الموظفين" : "All employees") : (Ar ? "أقسام محددة" : "Selected departments")), sv.Audience)
                .Text("ids", Ar ? "أكواد الأقسام (مفصولة بفاصلة)" : "Department codes (comma separated)", sv.AudienceIds)
                .Date("start", Ar ? "البداية" : "Start", DateTime.TryParse(sv.Start, CultureInfo.InvariantCulture, DateTimeStyles.None, out var a) ? a : null)
                .Date("end", Ar ? "النهاية" : "End", DateTime.TryParse(sv.End, CultureInfo.InvariantCulture, DateTimeStyles.None, out var b) ? b : null)
                .Text("qs", Ar ? "الأسئلة — سطر لكل سؤال: النوع (Rating / YesNo / Choice / Text)؛ النص؛ الخيارات أ|ب|ج"
                               : "Questions — one per line: type (Rating / YesNo / Choice / Text); text; options a|b|c", lines, true);
            if (!f.Ask()) return;
            sv.TitleAr = f.S("ar"); sv.TitleEn = f.S("en"); sv.Intro = f.S("intro"); sv.Anonymous = f.B("anon"); sv.Audience = f.S("aud"); sv.AudienceIds = f.S("ids");
            // Dates are saved as invariant "yyyy-MM-dd", or "" when the picker is cleared.
            sv.Start = f.D("start")?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? ""; sv.End = f.D("end")?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "";
            var qs = new List<Voice.Question>();
            // Splitting on '\n' and trimming also drops the '\r' of Windows line ends, and blank
            // lines are skipped.
            foreach (var line in f.S("qs").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                // At most three parts are made, so any further ';' stays in the options. For
                // example, "Choice; Preferred shift?; Morning|Evening" gives type, text and
                // options.
                var p = line.Split(';', 3, StringSplitOptions.TrimEntries);
                bool typed = Voice.QTypes.Any(t => t.code == p[0]);
                // A line whose first part is not a known type becomes a Rating question, and the
                // whole line is its text. For example, "How satisfied are you?" becomes a rating
                // question with that text.
                var q = new Voice.Question { Type = typed ? p[0] : "Rating" };
                string text = typed ? (p.Length > 1 ? p[1] : "") : line;
                // Finds the old question with identical displayed text, so its other-language text
                // is kept. Any edit to the wording loses that translation.
                var prev = old.FirstOrDefault(o => (Ar && o.TextAr.Length > 0 || o.TextEn.Length == 0 ? o.TextAr : o.TextEn).Trim() == text);
                // Only the current UI language's text comes from the form; the other language
                // comes from the matched old question or is left empty.
                q.TextAr = Ar ? text : prev?.TextAr ?? ""; q.TextEn = Ar ? prev?.TextEn ?? "" : text;
                q.Options = typed && p.Length > 2 ? p[2] : "";
                qs.Add(q);
            }
            // The survey header and the full rebuilt question list are saved together.
            var (ok, _, msg) = await Voice.SaveSurveyAsync(sv, qs, Ar);
            await Done(ok ? (Ar ? "✅ حُفظ الاستبيان" : "✅ Survey saved") : msg, ok);
        }
    }
}

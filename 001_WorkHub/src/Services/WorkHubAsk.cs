/*
 * Client for the "ask about my data" assistant on the master server. Core hands WorkHubAskCore a
 * delegate that runs SQL through ServerSyncHelper, together with the current company id. AskAsync
 * posts a question to ask-data and gets back a classification, parameters, a log id and quota.
 * AnalyzeAsync posts extracted facts with a q and logId like those from AskAsync. ChipsAsync
 * fetches the ready questions. All three calls go through Send for the device token and headers,
 * read fields case-insensitively, and report failures as a reason string instead of throwing.
 * ReasonText falls back to WorkHubAi.ReasonText for any reason it does not list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>
/// يضبط عميل «اسألني عن بياناتي» على الخادم الرئيسي.
/// </summary>
public static class WorkHubAsk
{
    /// <summary>
    /// Send appends paths to this host without trimming a trailing slash, so every path passed in
    /// starts with '/'.
    /// </summary>
    private const string MASTER = "https://www.master-server.example";

    /// <summary>
    /// The local Query returns null when the server query fails, and an empty list when it succeeds
    /// with no rows, so the core can tell a failure from an empty result.
    /// </summary>
    public static WorkHubAskCore Core(bool ar)
    {
        static async Task<List<Dictionary<string, string>>?> Query(string sql, int n)
        {
            var (ok, rows, _) = await ServerSyncHelper.QueryFromServerAsync(sql, n);
            return ok ? (rows ?? new List<Dictionary<string, string>>()) : null;
        }

        return new WorkHubAskCore(Query, App.CompanyId.ToString(), ar);
    }

    // ---------- بوابة الخادم + هوية الجهاز ----------
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(120) };

    /// <summary>
    /// If no device token can be obtained, this returns (401, null) without contacting the server,
    /// and the caller reports "http_401". A body that is not JSON gives the real status with a null
    /// document. The caller owns the returned JsonDocument and disposes it. Network exceptions
    /// propagate to the callers' catch blocks.
    /// </summary>
    private static async Task<(int status, JsonDocument? doc)> Send(
        HttpMethod m, string path, object? body)
    {
        if (!await WhisperClient.EnsureTokenAsync(MASTER))
            return (401, null);
        using var req = new HttpRequestMessage(m, MASTER + path);
        req.Headers.Add("X-Whisper-App", "workhub");
        var tok = WhisperClient.TokenIfAny(MASTER);
        if (!string.IsNullOrEmpty(tok))
            req.Headers.Add("X-Whisper-Token", tok);
        if (body != null)
        {
            req.Content = new StringContent(
                JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        }
        // No cancellation token is passed, so the request is bounded only by the 120-second client
        // timeout. The resulting exception reaches callers as its message, not as "timeout".
        using var resp = await Http.SendAsync(req);
        var raw = await resp.Content.ReadAsStringAsync();
        try { return ((int)resp.StatusCode, JsonDocument.Parse(raw)); }
        catch { return ((int)resp.StatusCode, null); }
    }

    /// <summary>
    /// Takes the first name match, ignoring case. Values that are not strings come back as raw JSON
    /// text: true becomes "true", 7 becomes "7", and an object becomes its JSON. This is why
    /// callers compare ok with "true" and can receive params as an object. The input must be a JSON
    /// object.
    /// </summary>
    private static string S(JsonElement r, string n)
    {
        foreach (var p in r.EnumerateObject())
            if (string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase))
                return p.Value.ValueKind == JsonValueKind.String
                    ? (p.Value.GetString() ?? "") : p.Value.ToString();
        return "";
    }

    private static JsonElement? O(JsonElement r, string n)
    {
        foreach (var p in r.EnumerateObject())
            if (string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase))
                return p.Value;
        return null;
    }

    /// <summary>
    /// Values are overwritten only when quota is an object. For example,
    /// {"quota":{"remaining":7,"limit":"20"}} gives Remaining 7 and Limit 20. A missing or
    /// non-numeric value gives -1.
    /// </summary>
    private static void ReadQuota(JsonElement r, AskResult a)
    {
        var q = O(r, "quota");
        if (q is { ValueKind: JsonValueKind.Object })
        {
            a.Remaining = int.TryParse(S(q.Value, "remaining"), out var rem) ? rem : -1;
            a.Limit = int.TryParse(S(q.Value, "limit"), out var lim) ? lim : -1;
        }
    }

    /// <summary>يرسل السؤال للخادم ويقرأ التصنيف والمعاملات والحصّة.</summary>
    public static async Task<AskResult> AskAsync(string question, bool ar)
    {
        var a = new AskResult();
        try
        {
            var (status, doc) = await Send(HttpMethod.Post, "/ai/v1/ask-data",
                new { question, lang = ar ? "ar" : "en", v = 2, channel = "AiAssistantForm" });
            // A failed token check therefore yields "http_401", which ReasonText maps to the
            // device-verification message.
            if (doc == null) { a.Reason = "http_" + status; return a; }
            using (doc)
            {
                var root = doc.RootElement;
                // Accepts either the JSON literal true or the string "true".
                a.Ok = S(root, "ok").Equals("true", StringComparison.OrdinalIgnoreCase);
                a.State = S(root, "state");
                a.Reason = S(root, "reason");
                a.Q = S(root, "q");
                a.Kind = S(root, "kind");
                // An empty value becomes "{}" so later parsing always gets JSON object text.
                a.Params = S(root, "params"); if (a.Params.Length == 0) a.Params = "{}";
                // The log id is 0 when missing or not numeric.
                a.LogId = long.TryParse(S(root, "logId"), out var lid) ? lid : 0;
                a.Units = int.TryParse(S(root, "units"), out var u) ? u : 0;
                ReadQuota(root, a);
            }
        }
        catch (Exception ex)
        {
            a.Reason = ex.Message;
        }
        return a;
    }

    /// <summary>يطلب من الخادم تحليل الحقائق المستخرجة للسؤال.</summary>
    public static async Task<(bool ok, string text, string reason, int remaining)>
        AnalyzeAsync(string q, string question, string facts, long logId, bool ar)
    {
        try
        {
            var (status, doc) = await Send(HttpMethod.Post, "/ai/v1/analyze-data",
                new { q, question, lang = ar ? "ar" : "en", facts, logId, v = 2 });
            if (doc == null) return (false, "", "http_" + status, -1);
            using (doc)
            {
                var root = doc.RootElement;
                // This throwaway AskResult exists only so ReadQuota can be reused. Its Remaining
                // stays -1 if the response has no quota.
                var aq = new AskResult();
                ReadQuota(root, aq);
                return (S(root, "ok").Equals("true", StringComparison.OrdinalIgnoreCase), S(root, "text"),
                        S(root, "reason"), aq.Remaining);
            }
        }
        catch (Exception ex) { return (false, "", ex.Message, -1); }
    }

    /// <summary>قائمة الأسئلة الجاهزة من الخادم (أو قائمة فارغة لو تعذّر).</summary>
    public static async Task<(List<Chip> chips, bool freeText, int remaining)> ChipsAsync(bool ar)
    {
        var list = new List<Chip>();
        try
        {
            var (st, doc) = await Send(HttpMethod.Get,
                $"/ai/v1/ask-chips?lang={(ar ? "ar" : "en")}&v={2}", null);
            if (doc == null) return (list, false, -1);
            using (doc)
            {
                var root = doc.RootElement;
                var arr = O(root, "chips");
                // If chips is not an array, the list stays empty, but freeText and quota are still
                // read. If an element is not an object, S throws, and the catch returns the chips
                // added before it.
                if (arr is { ValueKind: JsonValueKind.Array })
                    foreach (var c in arr.Value.EnumerateArray())
                        list.Add(new Chip { Text = S(c, "text"), Q = S(c, "q"),
                            Params = S(c, "params") is { Length: > 0 } pp ? pp : "{}" });
                AskResult aq = new();
                ReadQuota(root, aq);
                return (list, S(root, "freeText").Equals("true", StringComparison.OrdinalIgnoreCase),
                        aq.Remaining);
            }
        }
        catch { return (list, false, -1); }
    }

    /// <summary>رسالة مفهومة حسب سبب الخادم.</summary>
    public static string ReasonText(string reason, bool ar) => (reason ?? "") switch
    {
        "feature_off" => ar ? "المساعد الذكى غير مفعّل لشركتك على الخادم." : "The AI assistant is not enabled for your company on the server.",
        "analysis_off" => ar ? "التحليل غير مفعّل لشركتك؛ الأسئلة الرقمية متاحة." : "Analysis is not enabled for your company; numeric questions are available.",
        "quota_exhausted" => ar ? "نفد رصيد الأسئلة لهذه الفترة." : "The question balance for this period is used up.",
        "trial_exhausted" => ar ? "انتهى رصيد التجربة." : "The trial balance is used up.",
        "no_catalog" or "schema" => ar ? "المساعد الذكى لم يُهيّأ بعد على الخادم." : "The AI assistant is not set up on the server yet.",
        "auth" or "http_401" => ar ? "تعذّر التحقق من هوية الجهاز لدى الخادم." : "The server could not verify this device.",
        "no_match" => ar ? "لم أفهم السؤال. جرّب صياغة أخرى أو اختر سؤالاً جاهزاً." : "I did not understand the question. Try other wording or pick a ready question.",
        "general" => ar ? "هذا سؤال عام لا يخص بيانات شركتك؛ المساعد يجيب عن بيانات الشركة فقط." : "This is a general question; the assistant answers about your company's data only.",
        _ => WorkHubAi.ReasonText(reason ?? "")
    };

    /// <summary>
    /// Remaining and Limit use -1 to mean unknown, and Params defaults to an empty JSON object.
    /// </summary>
    public sealed class AskResult
    {
        public bool Ok;
        public long LogId;
        public int Units;
        public string State = "";
        public string Reason = "";
        public string Q = "";
        public string Kind = "";
        public string Params = "{}";
        public int Remaining = -1;
        public int Limit = -1;
    }

    public sealed class Chip
    {
        public string Text = "";
        public string Q = "";
        public string Params = "{}";
    }
}

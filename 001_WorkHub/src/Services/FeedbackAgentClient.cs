/*
 * Sends support tickets, direct questions and module runs to one remote support server and turns
 * each JSON reply into a result object, so callers get a reason string instead of an exception.
 * Before every request the code awaits WhisperClient.EnsureTokenAsync and stops with reason
 * "no_token" if it returns false. It then adds an app header and, when TokenIfAny returns a
 * non-empty value, a token header. Triage, reply, unseen and result calls go through SendAsync and
 * Parse into TriageResult, while RunAsync and AskAsync build their own requests. Reply fields are
 * looked up ignoring case and fall back to empty, zero or false when missing or of another JSON
 * type.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// عميل الوكيل الذكي للدعم: يرسل البلاغات والأسئلة إلى خادم الدعم ويقرأ الردود.
    /// يُجلب التوكن عند أول استخدام (WhisperClient.EnsureTokenAsync) ويُرسل مع كل طلب إن وُجد.
    ///
    /// يصبح الرد <c>answered</c> إن لم يحدد الخادم حالة وكان ناجحاً، وإلا <c>error</c>.
    /// </summary>
    public static class FeedbackAgentClient
    {
        /// <summary>
        /// One client is shared by every call. Its 120-second timeout applies to each request, and
        /// a timeout arrives as an OperationCanceledException, which the methods report as
        /// "canceled".
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
        /// <summary>
        /// Every path is appended to this base, and it is also the key passed to EnsureTokenAsync
        /// and TokenIfAny.
        /// </summary>
        private const string MASTER = "https://www.support-server.example";

        /// <summary>أرسل البلاغ إلى الفرّاز.</summary>
        public static Task<TriageResult> TriageAsync(string ticket, CancellationToken ct = default)
            => PostAsync("/ai/v1/feedback-triage", "{\"Ticket\":\"" + Esc(ticket) + "\"}", ct);

        /// <summary>اسأل عن حل بلاغ سابق (للتكملة).</summary>
        public static Task<TriageResult> ReplyAsync(string ticket, CancellationToken ct = default)
            => SendAsync(HttpMethod.Get, "/ai/v1/feedback-reply?ticket=" + Uri.EscapeDataString(ticket ?? "") , null, ct);

        /// <summary>بلاغات تنتظر عودتك (حسب هذا الجهاز).</summary>
        public static Task<TriageResult> UnseenAsync(string deviceId, CancellationToken ct = default)
            => SendAsync(HttpMethod.Get, "/ai/v1/feedback-unseen" + (string.IsNullOrWhiteSpace(deviceId) ? "" : "?device=" + Uri.EscapeDataString(deviceId)), null, ct);

        /// <summary>أخبر الخادم أن الحل نجح أو أخفق يدوياً.</summary>
        public static async Task<bool> ResultAsync(string ticket, bool solved, CancellationToken ct = default)
            => (await SendAsync(HttpMethod.Post, "/ai/v1/feedback-result?ticket=" + Uri.EscapeDataString(ticket ?? "") + "&result=" + (solved ? "solved" : "failed"), null, ct)).Ok;

        // ── عام: نفس الوكيل كمحرك استدلال ────────────────────────────────
        /// <summary>كبسولة ردّ الوكيل (/ai/v1/run).</summary>
        public class RunResult
        {
            /// <summary>
            /// Read from the reply's "ok" field, where either JSON true or the string "true" counts
            /// as true.
            /// </summary>
            public bool Ok;
            /// <summary>
            /// Overwritten with the server's "reason" when the body parses, so a reply without that
            /// field leaves it empty and Capped false.
            /// </summary>
            public string Reason = "";
            /// <summary>daily_cap/company_cap = بلغ السقف — اعرض «رد الغد»، لا تعرض خطأ.</summary>
            public bool Capped => Reason == "daily_cap" || Reason == "company_cap";
            public string Text = "";
            public string Provider = "";
            public string Model = "";
            /// <summary>
            /// Zero when the reply lacks these fields or they do not fit in 32 bits.
            /// </summary>
            public int UsedToday, Cap;
        }

        /// <summary>أرسل الوحدة والمدخل إلى وكيل الوحدة.</summary>
        public static async Task<RunResult> RunAsync(string module, string input, CancellationToken ct = default)
        {
            var res = new RunResult { Reason = "error" };
            // A blank module or input returns before any token or network work.
            if (string.IsNullOrWhiteSpace(module) || string.IsNullOrWhiteSpace(input)) { res.Reason = "bad_request"; return res; }
            try
            {
                if (!await WhisperClient.EnsureTokenAsync(MASTER)) { res.Reason = "no_token"; return res; }
                // JsonSerializer escapes module and input here, whereas AskAsync builds its JSON
                // by hand with Esc.
                string json = System.Text.Json.JsonSerializer.Serialize(new { module, input });
                using var req = new HttpRequestMessage(HttpMethod.Post, MASTER + "/ai/v1/run");
                req.Headers.Add("X-Whisper-App", "workhub");
                // Errors while fetching the token are swallowed, and the request then goes out
                // without the token header.
                string t = ""; try { t = WhisperClient.TokenIfAny(MASTER); } catch { } if (!string.IsNullOrEmpty(t)) req.Headers.Add("X-Whisper-Token", t);
                req.Content = new StringContent(json, Encoding.UTF8, "application/json");
                // The status code is not checked, so an error reply whose body is valid JSON is
                // still read field by field.
                using var resp = await _http.SendAsync(req, ct);
                string body = await resp.Content.ReadAsStringAsync(ct);
                // If the body is not JSON, Reason becomes http_<status>; for example, an HTML
                // error page with status 502 gives "http_502".
                try
                {
                    using var doc = JsonDocument.Parse(body);
                    var rootE = doc.RootElement;
                    res.Ok = B(rootE, "ok");
                    res.Reason = S(rootE, "reason");
                    res.Text = S(rootE, "text");
                    res.Provider = S(rootE, "provider");
                    res.Model = S(rootE, "model");
                    res.UsedToday = I(rootE, "usedToday");
                    res.Cap = I(rootE, "cap");
                }
                catch { res.Reason = $"http_{(int)resp.StatusCode}"; }
                return res;
            }
            catch (OperationCanceledException) { res.Reason = "canceled"; return res; }
            catch (Exception ex) { res.Reason = ex.Message; return res; }
        }

        // ── اسأل مباشرة ───────────────────────────────────────────────────
        /// <summary>
        /// كبسولة «اسأل مباشرة» (/ai/v1/ask): سؤال المستخدم مع اسم البرنامج والشاشة.
        /// إن لم يحدد الخادم الحالة تصبح <c>answered</c> عند النجاح وإلا <c>error</c>.
        /// </summary>
        public class AskResult
        {
            public bool Ok;
            public string State = "";
            public string Reason = "";
            public string Answer = "";
            public string Source = "";
            public int Confidence;
            public long SolutionId;
            public long LogId;
        }

        /// <summary>
        /// Only a blank question is refused with bad_request, and a null program or screen is sent
        /// as an empty string. Unlike RunAsync, a non-JSON body throws from JsonDocument.Parse into
        /// the general catch, so Reason becomes that exception's message.
        /// </summary>
        public static async Task<AskResult> AskAsync(string program, string screen, string question, CancellationToken ct = default)
        {
            var res = new AskResult { State = "error", Reason = "error" };
            if (string.IsNullOrWhiteSpace(question)) { res.Reason = "bad_request"; return res; }
            try
            {
                if (!await WhisperClient.EnsureTokenAsync(MASTER)) { res.Reason = "no_token"; return res; }
                // Esc covers backslash, quote, CR, LF and tab, and other control characters pass
                // through unescaped.
                string json = "{\"Program\":\"" + Esc(program ?? "") + "\",\"Screen\":\"" + Esc(screen ?? "") + "\",\"Question\":\"" + Esc(question) + "\"}";
                using var req = new HttpRequestMessage(HttpMethod.Post, MASTER + "/ai/v1/ask");
                req.Headers.Add("X-Whisper-App", "workhub");
                string t = ""; try { t = WhisperClient.TokenIfAny(MASTER); } catch { } if (!string.IsNullOrEmpty(t)) req.Headers.Add("X-Whisper-Token", t);
                req.Content = new StringContent(json, Encoding.UTF8, "application/json");
                using var resp = await _http.SendAsync(req, ct);
                string body = await resp.Content.ReadAsStringAsync(ct);
                using var doc = JsonDocument.Parse(body);
                var e = doc.RootElement;
                res.Ok = B(e, "ok");
                res.State = S(e, "state");
                res.Reason = S(e, "reason");
                res.Answer = S(e, "answer");
                res.Source = S(e, "source");
                res.Confidence = I(e, "confidence");
                res.SolutionId = L(e, "solutionId");
                res.LogId = L(e, "logId");
                // With no "state" in the reply, {"ok":true} yields State "answered" and
                // {"ok":false} yields "error".
                if (res.State.Length == 0) res.State = res.Ok ? "answered" : "error";
                return res;
            }
            catch (OperationCanceledException) { res.Reason = "canceled"; return res; }
            catch (Exception ex) { res.Reason = ex.Message; return res; }
        }

        /// <summary>أخبر الخادم أن الإجابة نجحت أو أخفقت.</summary>
        public static async Task<bool> AskRateAsync(long logId, bool helpful, CancellationToken ct = default)
        {
            // Ids of zero or less, which AskAsync leaves when the reply had no logId, return false
            // without a request.
            if (logId <= 0) return false;
            try
            {
                if (!await WhisperClient.EnsureTokenAsync(MASTER)) return false;
                using var req = new HttpRequestMessage(HttpMethod.Post,
                    MASTER + "/ai/v1/ask-rate?id=" + logId + "&result=" + (helpful ? "solved" : "failed"));
                req.Headers.Add("X-Whisper-App", "workhub");
                string t = ""; try { t = WhisperClient.TokenIfAny(MASTER); } catch { } if (!string.IsNullOrEmpty(t)) req.Headers.Add("X-Whisper-Token", t);
                using var resp = await _http.SendAsync(req, ct);
                // Only the status decides the result, and the response body is never read.
                return resp.IsSuccessStatusCode;
            }
            catch { return false; }
        }

        /// <summary>
        /// Wraps SendAsync with a POST and a JSON body; TriageAsync is its only caller.
        /// </summary>
        private static Task<TriageResult> PostAsync(string path, string json, CancellationToken ct)
            => SendAsync(HttpMethod.Post, path, json, ct);

        /// <summary>
        /// This is the shared path for the four ticket calls. Failures before parsing leave State
        /// "error" with Reason set to no_token, http_&lt;status&gt;, canceled or the exception
        /// message.
        /// </summary>
        private static async Task<TriageResult> SendAsync(HttpMethod method, string path, string? json, CancellationToken ct)
        {
            // Trial keeps its default of true on these early-failure results, because only Parse
            // assigns it.
            var res = new TriageResult { State = "error" };
            try
            {
                if (!await WhisperClient.EnsureTokenAsync(MASTER)) { res.Reason = "no_token"; return res; }
                using var req = new HttpRequestMessage(method, MASTER + path);
                req.Headers.Add("X-Whisper-App", "workhub");
                string t = ""; try { t = WhisperClient.TokenIfAny(MASTER); } catch { } if (!string.IsNullOrEmpty(t)) req.Headers.Add("X-Whisper-Token", t);
                // The GET calls pass null, so they send no content.
                if (json != null) req.Content = new StringContent(json, Encoding.UTF8, "application/json");
                using var resp = await _http.SendAsync(req, ct);
                string body = await resp.Content.ReadAsStringAsync(ct);
                // On a non-success status the body has been read but is discarded; a 404, for
                // example, gives Reason "http_404".
                if (!resp.IsSuccessStatusCode)
                {
                    res.Reason = $"http_{(int)resp.StatusCode}"; return res;
                }
                return Parse(body);
            }
            catch (OperationCanceledException) { res.Reason = "canceled"; return res; }
            catch (Exception ex) { res.Reason = ex.Message; return res; }
        }

        /// <summary>
        /// Builds a new result from the body, so the "error" state set in SendAsync does not carry
        /// over.
        /// </summary>
        private static TriageResult Parse(string body)
        {
            var r = new TriageResult();
            try
            {
                // JsonDocument.Parse is the only step here that can throw, because the helpers
                // check value kinds first, so bad_json means the body was not valid JSON.
                using var doc = JsonDocument.Parse(body);
                var root = doc.RootElement;
                r.Ok = B(root, "ok");
                r.State = S(root, "state");
                r.Reason = S(root, "reason");
                r.Verdict = S(root, "verdict");
                r.Confidence = I(root, "confidence");
                // Assigned on every successful parse, so a reply without "trial" sets it to false,
                // overriding the default of true.
                r.Trial = B(root, "trial");
                r.Solution = S(root, "solution");
                r.Source = S(root, "source");
                r.SolutionId = L(root, "solutionId");
                // Falls back as in AskAsync: an ok reply without a state counts as answered, and
                // anything else counts as error.
                if (string.IsNullOrEmpty(r.State)) r.State = r.Ok ? "answered" : "error";
            }
            catch { r.State = "error"; r.Reason = "bad_json"; }
            return r;
        }

        public class TriageResult
        {
            public bool Ok;
            public string State = "";
            public string Reason = "";
            public string Verdict = "";
            public int Confidence;
            /// <summary>هل الرد تجريبي؟ يُقرأ من حقل trial في رد الخادم.</summary>
            public bool Trial = true;
            public string Solution = "";
            public string Source = "";
            public long SolutionId;
            /// <summary>هل يوجد حل صريح قابل للعرض (answered وبلا فارغ)؟</summary>
            public bool HasAnswer => State == "answered" && !string.IsNullOrWhiteSpace(Solution);
            public bool IsEscalated => State == "escalated";
        }

        // ── مساعدات JSON بلا حساسية للأحرف الكبيرة ──
        private static string Esc(string s)
            => (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");

        /// <summary>
        /// Scans the properties in order and returns the first name that matches ignoring case, and
        /// a root that is not an object matches nothing.
        /// </summary>
        private static bool Find(JsonElement root, string name, out JsonElement v)
        {
            v = default;
            if (root.ValueKind != JsonValueKind.Object) return false;
            foreach (var p in root.EnumerateObject())
                if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) { v = p.Value; return true; }
            return false;
        }

        /// <summary>
        /// A present value of another kind, such as a number, reads as empty.
        /// </summary>
        private static string S(JsonElement root, string n)
            => Find(root, n, out var v) && v.ValueKind == JsonValueKind.String ? (v.GetString() ?? "") : "";

        /// <summary>
        /// Any other value, including 1 or "True", reads as false because the string comparison is
        /// exact.
        /// </summary>
        private static bool B(JsonElement root, string n)
            => Find(root, n, out var v) && (v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.String && v.GetString() == "true"));

        /// <summary>
        /// A fractional or out-of-range number, such as 3.5 or 5000000000, reads as 0.
        /// </summary>
        private static int I(JsonElement root, string n)
            => Find(root, n, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : 0;

        /// <summary>
        /// Same rule with 64-bit range; a missing solutionId or logId reads as 0.
        /// </summary>
        private static long L(JsonElement root, string n)
            => Find(root, n, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out var i) ? i : 0;
    }
}

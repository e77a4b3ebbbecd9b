using System;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>
/// عميل الذكاء الاصطناعي على الخادم الرئيسي:
/// POST {الخادم}/ai/v1/run مع هوية الجهاز في رؤوس الطلب (X-Whisper-App:workhub
/// ورمز الدخول X-Whisper-Token عند توفّره). الخادم يعيد غلافاً موحّداً: {ok,text,reason,provider,model}.
///
/// الوحدات (الأسماء المحجوزة):
///   • "workhub.cv_parse" — استخراج حقول السيرة الذاتية من نص CV (JSON).
///   • "workhub.cv_match" — تقييم ملاءمة مرشح/عدّة مرشحين لمتطلبات وظيفة (JSON).
///   • "workhub.name_split" — تقسيم اسم موظف عربي إلى أجزائه (JSON).
///
/// الأخطاء تُؤخذ من <c>reason</c> بالغلاف — من بينها: module_disabled, route_not_ready,
/// no_prompt, trial_exhausted, daily_cap, company_cap, too_large, no_token, timeout, empty.
/// </summary>
public static class WorkHubAi
{
    // دائماً الخادم الرئيسي — حتى لو تغيّر خادم الشركة ذاتياً لاحقاً.
    private const string MASTER = "https://www.master-server.example";

    public const string CvParse = "workhub.cv_parse";
    public const string CvMatch = "workhub.cv_match";
    public const string NameSplit = "workhub.name_split";
    public const string ImportColumns = "workhub.import_columns";
    public const string ImportLookupMatch = "workhub.import_lookup_match";
    public const string ImportLookupTranslate = "workhub.import_lookup_translate";
    public const string ImportEnrichRow = "workhub.import_enrich_row";
    public const string ImportBatch = "workhub.import_batch";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(300) };

    public sealed class Result
    {
        public bool Ok;
        /// <summary>الرسالة المعرّبة حسب سبب العجز (العقد: ok:false + reason).</summary>
        public string Message => !Ok ? ReasonText(Reason) : "";
        public string Text = "";
        public string Reason = "";
        public string Provider = "";
        public string Model = "";
    }

    /// <summary>استدعاء وحدة بمدخل كائن (يُترجَم لـ JSON نصّاً).</summary>
    public static Task<Result> RunAsync(string module, object input, CancellationToken ct = default)
        => RunTextAsync(module, JsonSerializer.Serialize(input, new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        }), ct);

    /// <summary>استدعاء الخادم. فشل الشبكة/الخادم لا يرمي — يعيد Ok=false.</summary>
    public static async Task<Result> RunTextAsync(string module, string input, CancellationToken ct = default)
    {
        var res = new Result { Reason = "error" };
        if (string.IsNullOrWhiteSpace(module) || string.IsNullOrWhiteSpace(input))
        {
            res.Reason = "bad_request";
            return res;
        }
        // بعض الوحدات تتطلب مقعد AI مفعّلاً.
        if (NeedsSeat(module) && !AiSeat.Has)
        {
            res.Reason = "no_seat";
            return res;
        }
        try
        {
            if (!await WhisperClient.EnsureTokenAsync(MASTER))
            {
                res.Reason = "no_token";
                return res;
            }
            using var req = new HttpRequestMessage(HttpMethod.Post, MASTER.TrimEnd('/') + "/ai/v1/run");
            req.Headers.Add("X-Whisper-App", "workhub");
            var tok = WhisperClient.TokenIfAny(MASTER);
            if (!string.IsNullOrEmpty(tok)) { req.Headers.Add("X-Whisper-Token", tok); }
            req.Content = new StringContent(
                JsonSerializer.Serialize(new { module, input }), System.Text.Encoding.UTF8, "application/json");
            using var resp = await Http.SendAsync(req, ct);
            var raw = await resp.Content.ReadAsStringAsync(ct);
            try
            {
                using var doc = JsonDocument.Parse(raw);
                var root = doc.RootElement;
                res.Ok = Bool(root, "ok");
                res.Reason = Str(root, "reason");
                res.Text = Clean(Str(root, "text"));
                res.Provider = Str(root, "provider");
                res.Model = Str(root, "model");
                if (!res.Ok && res.Reason.Length == 0) { res.Reason = $"http_{(int)resp.StatusCode}"; }
                if (res.Ok && res.Text.Length == 0) { res.Ok = false; res.Reason = "empty"; }
            }
            catch (JsonException)
            {
                res.Ok = false;
                res.Reason = $"http_{(int)resp.StatusCode}";
            }
            return res;
        }
        catch (OperationCanceledException)
        {
            res.Reason = "timeout";
            return res;
        }
        catch (Exception ex)
        {
            res.Reason = ex.Message;
            return res;
        }
    }

    /// <summary>بعض النماذج تلفّ الرد بأسوار ```json — ننزعها قبل الإسناد.</summary>
    private static string Clean(string t)
        => (t ?? "").Replace("```json", "").Replace("```", "").Trim();

    /// <summary>الوحدات التي تستلزم مقعد AI: السيرة الذاتية/المطابقة والمشاعر
    /// والتقرير الذكي ووحدات المشاريع.</summary>
    public static bool NeedsSeat(string module)
        => module == CvParse || module == CvMatch || module == "workhub.voice_sentiment"
           || module == "workhub.hr_report"
           || (module ?? "").StartsWith("workhub.project", StringComparison.OrdinalIgnoreCase);

    /// <summary>رسالة عربية للأخطاء المعروفة في العقد.</summary>
    public static string ReasonText(string reason)
    {
        return (reason ?? "") switch
        {
            "module_disabled" => "خدمة الذكاء الاصطناعي لهذه الميزة غير مفعّلة على الخادم.",
            "route_not_ready" or "no_prompt" => "خدمة الذكاء الاصطناعي لهذه الميزة لم تُهيّأ بعد على الخادم (لم يُحدَّد الموديل).",
            "daily_cap" or "company_cap" => "تم بلوغ الحد اليومي لاستخدام الذكاء الاصطناعي — حاول غداً.",
            "too_large" => "المدخل أكبر من الحد المسموح لخدمة الذكاء الاصطناعي.",
            "no_token" => "تعذّر التحقق من هوية الجهاز لدى الخادم.",
            "timeout" => "انتهت مهلة الاتصال بخدمة الذكاء الاصطناعي.",
            "empty" => "لم تُرجع خدمة الذكاء الاصطناعي أي نتيجة.",
            "http_401" or "auth" => "رُفض رمز الدخول لدى خدمة الذكاء الاصطناعي.",
            "no_seat" => AiSeat.NoSeatText(true),
            "trial_exhausted" => "انتهى رصيد التجربة لخدمة الذكاء الاصطناعي.",
            _ => "تعذّر الاتصال بخدمة الذكاء الاصطناعي: " + reason
        };
    }

    private static bool Find(JsonElement root, string name, out JsonElement v)
    {
        v = default;
        if (root.ValueKind != JsonValueKind.Object) { return false; }
        foreach (var x in root.EnumerateObject())
        {
            if (string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)) { v = x.Value; return true; }
        }
        return false;
    }

    private static string Str(JsonElement r, string n)
        => Find(r, n, out var v) && v.ValueKind == JsonValueKind.String ? (v.GetString() ?? "") : "";

    private static bool Bool(JsonElement r, string n)
        => Find(r, n, out var v) && v.ValueKind == JsonValueKind.True;
}

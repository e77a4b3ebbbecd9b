/*
 * Sends employee-import data to a remote AI service through WorkHubAi.RunAsync and turns its JSON
 * replies into typed results. Every public operation except the connection test goes through
 * CallAsync. CallAsync retries transient failures and returns an empty string once it gives up.
 * Each caller then strips markdown code fences, parses the reply with System.Text.Json.Nodes, and
 * falls back to an empty map or null when the reply is empty or cannot be parsed. The batch path
 * cleans the rows, drops the remarks column and tags each row with row_id so that returned objects
 * can be matched back; lenient readers then map each object onto ProcessedEmployee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Work_Hub.Models;

namespace Work_Hub.Services;

/// <summary>
/// وضع استيراد العمالة الشامل: AI يقرأ ويترجم ويتحقق ويطبّع الأعمدة في خطوة واحدة.
/// </summary>
public static class EmployeeImportAI
{
    /// <summary>
    /// Optional progress sink for retry and failure messages. It is invoked only through Log, so an
    /// exception thrown by a subscriber never reaches the import code.
    /// </summary>
    public static Action<string>? OnLog;
    /// <summary>
    /// Shared by all calls: TestConnectionAsync and CallAsync overwrite it on every completion. It
    /// is cleared on success, so it reflects only the most recently finished call.
    /// </summary>
    public static string LastError = "";
    public static bool HasApiKey => true; // المفتاح مدمج بالخادم

    private static void Log(string msg)
    {
        // Subscriber exceptions are swallowed so that a faulty UI handler cannot abort a retry
        // loop or an import.
        try { OnLog?.Invoke(msg); } catch { }
    }

    /// <summary>
    /// Makes a single call with a one-column payload and no retries, so a cold or unreachable
    /// server reports failure at once. The server's message is kept in LastError for display.
    /// </summary>
    public static async Task<bool> TestConnectionAsync()
    {
        var r = await WorkHubAi.RunAsync("workhub.import_columns",
            new { user = new[] { "Name" }, template = new[] { "full_name_en" } });
        LastError = r.Ok ? "" : r.Message;
        return r.Ok;
    }

    // ═══════════════════════════════════════════════════════
    // خادم Work Hub
    // ═══════════════════════════════════════════════════════
    private static async Task<string> CallAsync(string module, object input)
    {
        // ngrok المجاني قد يرجع 503/502 ثابت لو الخادم وقت ما اشتغل قبل ما يفعّل الـ tunnel.
        // 3 محاولات بفواصل 3 ثم 10 ثوانٍ — أفضل على cold start.
        int[] waitMs = { 3000, 10000 }; // عدد المحاولات = length+1
        // Trace with two waits: attempt 1 fails transiently and waits 3000 ms; attempt 2 fails and
        // waits 10000 ms; attempt 3 fails, 3 > 2, so the method gives up. That makes at most three
        // calls in total.
        int attempt = 1;
        while (true)
        {
            var r = await WorkHubAi.RunAsync(module, input);
            // A success clears any error left by an earlier attempt, so callers never see a stale
            // message after a retry works.
            if (r.Ok) { LastError = ""; return r.Text; }
            LastError = r.Message;
            // Timeouts, HTTP 5xx, provider-side reasons and the generic "error" reason count as
            // retryable. Any other reason, such as a 4xx, fails immediately without waiting.
            bool transient = r.Reason == "timeout" || r.Reason.StartsWith("http_5") || r.Reason.StartsWith("provider") || r.Reason == "error";
            // Returning an empty string is the failure signal that every caller checks with
            // IsNullOrEmpty; the detail stays in LastError.
            if (!transient || attempt > waitMs.Length)
            {
                Log($"   ❌ {r.Message}");
                return "";
            }
            // On the first retry this logs "2/3 after 3 seconds"; the index into waitMs is attempt
            // minus one.
            Log($"   ⏳ {r.Message} — محاولة {attempt + 1}/{waitMs.Length + 1} بعد {waitMs[attempt - 1] / 1000} ثانية...");
            await Task.Delay(waitMs[attempt - 1]);
            attempt++;
        }
    }

    // ═══════════════════════════════════════════════════════
    // المرحلة 1: ربط الأعمدة
    // ═══════════════════════════════════════════════════════
    public static async Task<Dictionary<string, string>> MapColumnsAsync(List<string> userColumns, List<string> templateColumns)
    {
        // Keys are looked up case-insensitively, so a caller asking for "name" finds a reply key
        // "Name".
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (!HasApiKey) return result;

        var response = await CallAsync("workhub.import_columns", new { user = userColumns, template = templateColumns });
        if (string.IsNullOrEmpty(response)) return result;

        try
        {
            // Replies may be wrapped in markdown code fences. Removing them first lets
            // JsonNode.Parse see bare JSON; the same cleanup is repeated in every parser below.
            response = response.Replace("```json", "").Replace("```", "").Trim();
            var obj = JsonNode.Parse(response) as JsonObject;
            if (obj != null)
            {
                foreach (var kv in obj)
                {
                    var val = kv.Value?.ToString() ?? "";
                    // Unmapped columns may come back as JSON null, as an empty string or as the
                    // literal text "null". All three are dropped, so only real mappings reach the
                    // result.
                    if (!string.IsNullOrEmpty(val) && val != "null")
                        result[kv.Key] = val;
                }
            }
        }
        catch { }
        // If the call or the parse fails, the map is empty rather than null, so callers can treat
        // failure as "nothing mapped".
        return result;
    }

    // ═══════════════════════════════════════════════════════
    // المرحلة 2: مطابقة القوائم
    // ═══════════════════════════════════════════════════════
    public static async Task<Dictionary<string, string>> MatchLookupsAsync(
        string lookupType, List<string> existing, List<string> wanted)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Nothing is sent when either list is empty, because there is nothing to match and the
        // request would be wasted.
        if (!HasApiKey || existing.Count == 0 || wanted.Count == 0) return result;

        // The request carries at most the first 80 existing values and the first 40 wanted values.
        // Items beyond those caps are never matched and are simply missing from the result.
        var response = await CallAsync("workhub.import_lookup_match", new { type = lookupType, existing = existing.Take(80), wanted = wanted.Take(40) });

        if (string.IsNullOrEmpty(response)) return result;
        try
        {
            response = response.Replace("```json", "").Replace("```", "").Trim();
            var obj = JsonNode.Parse(response) as JsonObject;
            if (obj != null)
            {
                foreach (var kv in obj)
                {
                    var val = kv.Value?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(val) && val != "null")
                        result[kv.Key] = val;
                }
            }
        }
        catch { }
        return result;
    }

    // ═══════════════════════════════════════════════════════
    // ترجمة ثنائية اللغة (عربي + إنجليزي) لقائمة قيم خدمية
    // (الجنسيات، المدن، الجنس/الحالة الاجتماعية...) — مفيدة لما العميل ما عنده قائمة من عنده بالعربي
    // كـ {"Sales":("المبيعات","Sales")}
    // ═══════════════════════════════════════════════════════
    public static async Task<Dictionary<string, (string ar, string en)>> TranslateLookupsBilingualAsync(
        string lookupType, List<string> values)
    {
        // Each entry maps an original value to its Arabic and English forms. Keys are
        // case-insensitive, like the other lookup maps.
        var result = new Dictionary<string, (string Ar, string En)>(StringComparer.OrdinalIgnoreCase);
        if (!HasApiKey || values.Count == 0) return result;

        var response = await CallAsync("workhub.import_lookup_translate",
            new { type = lookupType, values = values.Take(60) });

        if (string.IsNullOrEmpty(response)) return result;
        try
        {
            response = response.Replace("```json", "").Replace("```", "").Trim();
            var obj = JsonNode.Parse(response) as JsonObject;
            if (obj != null)
            {
                foreach (var kv in obj)
                {
                    // Only object-shaped entries such as {"ar":..,"en":..} are used; a plain
                    // string value for a key is skipped.
                    if (kv.Value is not JsonObject row) continue;
                    // A missing side falls back to the original key. For example,
                    // {"Sales":{"en":"Sales"}} yields ("Sales","Sales").
                    string ar = row["ar"]?.ToString() ?? kv.Key;
                    string en = row["en"]?.ToString() ?? kv.Key;
                    result[kv.Key] = (ar, en);
                }
            }
        }
        catch { }
        return result;
    }

    // ═══════════════════════════════════════════════════════
    // تقسيم + ترجمة ثنائية للأسماء الـ 5 (عربي → إنجليزي)
    // ═══════════════════════════════════════════════════════
    public static async Task<NameSplit?> SplitAndTranslateNameAsync(string fullNameAr, string fullNameEn)
    {
        if (!HasApiKey) return null;
        // No request is made when both names are blank, since there is nothing to split. A name
        // that is blank on one side only is still sent.
        if (string.IsNullOrWhiteSpace(fullNameAr) && string.IsNullOrWhiteSpace(fullNameEn)) return null;

        // Null arguments are sent as empty strings, so the payload always contains both keys.
        var response = await CallAsync("workhub.name_split",
            new { ar = fullNameAr ?? "", en = fullNameEn ?? "" });

        if (string.IsNullOrEmpty(response)) return null;

        try
        {
            response = response.Replace("```json", "").Replace("```", "").Trim();
            var json = JsonNode.Parse(response);
            if (json == null) return null;

            // Any part missing from the reply becomes an empty string rather than null, so
            // consumers can concatenate the parts directly.
            return new NameSplit
            {
                FirstAr = json["first_ar"]?.ToString() ?? "", SecondAr = json["second_ar"]?.ToString() ?? "",
                ThirdAr = json["third_ar"]?.ToString() ?? "", FourthAr = json["fourth_ar"]?.ToString() ?? "",
                LastAr = json["last_ar"]?.ToString() ?? "", FirstEn = json["first_en"]?.ToString() ?? "",
                SecondEn = json["second_en"]?.ToString() ?? "", ThirdEn = json["third_en"]?.ToString() ?? "",
                FourthEn = json["fourth_en"]?.ToString() ?? "", LastEn = json["last_en"]?.ToString() ?? "",
                FullNameAr = json["full_name_ar"]?.ToString() ?? "", FullNameEn = json["full_name_en"]?.ToString() ?? ""
            };
        }
        catch { return null; }
    }

    // ═══════════════════════════════════════════════════════
    // إثراء صف (تنسيق أسماء + تواريخ + هواتف + إيميل)
    // ═══════════════════════════════════════════════════════
    public static async Task<EnrichedRow?> EnrichRowAsync(Dictionary<string, string> row)
    {
        if (!HasApiKey) return null;

        // Unlike the batch path, the row is sent as given, without quote stripping or removal of
        // the remarks column.
        var response = await CallAsync("workhub.import_enrich_row", row);

        if (string.IsNullOrEmpty(response)) return null;

        try
        {
            response = response.Replace("```json", "").Replace("```", "").Trim();
            var json = JsonNode.Parse(response);
            if (json == null) return null;

            // EmailValid defaults to true when the key is absent. If the reply holds a non-boolean
            // value such as the string "true", GetValue<bool> throws and the whole method returns
            // null.
            return new EnrichedRow
            {
                FullNameAr = json["full_name_ar"]?.ToString() ?? "",
                FullNameEn = json["full_name_en"]?.ToString() ?? "",
                BirthDate = json["birth_date"]?.ToString() ?? "",
                HireDate = json["hire_date"]?.ToString() ?? "",
                Phone = json["phone"]?.ToString() ?? "",
                Mobile = json["mobile"]?.ToString() ?? "",
                Email = json["email"]?.ToString() ?? "",
                EmailValid = json["email_valid"]?.GetValue<bool>() ?? true
            };
        }
        catch { return null; }
    }

    // ═══════════════════════════════════════════════════════
    // ★ معالجة كاملة لمجموعة صفوف في طلب AI واحد (الدفعات)
    // ترجع قائمة بالصفوف المقروءة، أو null لو فشل.
    // ═══════════════════════════════════════════════════════
    public static async Task<List<ProcessedEmployee>?> ProcessEmployeesBatchAsync(
        List<string> headers, List<Dictionary<string, string>> rows)
    {
        // An empty batch returns null, the same signal as a failed call, so callers cannot tell
        // the two apart.
        if (!HasApiKey || rows.Count == 0) return null;

        // تنقية مسبقة: نشيل الاقتباسات/علامات التنصيص (وأي أحرف مشابهة) من الصفوف قبل إرسالها للذكاء الاصطناعي
        var sanitized = SanitizeRowsForAi(rows);

        // نستثني عمود الملاحظات من إرسال الـ headers أيضاً (مو بس من الصفوف) عشان ما يحس الذكاء الاصطناعي إنه أصلاً موجود
        var sanitizedHeaders = headers.Where(h => !string.Equals(h, "remarks", StringComparison.OrdinalIgnoreCase)).ToList();

        // نضمن إن كل صف عنده row_id ثابت حتى نقدر نربط الرد بالصف الصحيح (الردود أحياناً ترجع مرتبة غلط)
        for (int i = 0; i < sanitized.Count; i++)
            if (!sanitized[i].ContainsKey("row_id")) sanitized[i]["row_id"] = i.ToString();

        // The headers and rows are both cleaned copies; the caller's rows and header list are left
        // unchanged.
        var input = new { headers = sanitizedHeaders, rows = sanitized };

        // count carries the number of rows in the batch alongside the payload.
        var response = await CallAsync("workhub.import_batch", new { count = rows.Count, input });
        if (string.IsNullOrEmpty(response)) return null;

        try
        {
            response = response.Replace("```json", "").Replace("```", "").Trim();
            // Parse just the JSON array between [ and ]
            var start = response.IndexOf('[');
            var end = response.LastIndexOf(']');
            // Only the span from the first '[' to the last ']' is kept, so prose before or after
            // the array is dropped. If no such span exists, the text is parsed as it stands and
            // will usually fail.
            if (start >= 0 && end > start) response = response.Substring(start, end - start + 1);

            var arr = JsonNode.Parse(response) as JsonArray;
            if (arr == null) return null;

            var results = new List<ProcessedEmployee>();
            foreach (var item in arr)
            {
                // Non-object array items are ignored rather than failing the batch.
                if (item is not JsonObject obj) continue;
                // A row that throws while being mapped is logged to the debugger and skipped, so
                // one malformed object does not discard the rest of the batch.
                try { results.Add(ParseProcessedEmployee(obj)); }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Batch row parse error: {ex.Message} | obj={obj.ToJsonString()}");
                }
            }
            // The list may be shorter than the input or in a different order; callers should match
            // entries by RowId, not by position.
            return results;
        }
        catch (Exception ex)
        {
            // The raw reply is cut to 500 characters so that large replies do not flood the debug
            // output.
            System.Diagnostics.Debug.WriteLine($"Batch fail: {ex.Message} | raw={(response.Length > 500 ? response.Substring(0, 500) : response)}");
            return null;
        }
    }

    // ═══════════════════════════════════════════════════════
    // تنقية الصفوف قبل الإرسال للذكاء الاصطناعي:
    // - نشيل عمود الملاحظات (العميل طلب إلغاؤه نهائياً)
    // - نحوّل علامات التنصيص الذكية لمستقيمة ثم نحذف كل علامات التنصيص من القيم
    //   (مستقيم: " ' وذكي: “ ” ‘ ’ وغيرها) حتى لا تخرب الـ JSON
    // - نستبدل الباكسلاش بـ / حتى لا يُعتبر بداية سلسلة هروب
    // ═══════════════════════════════════════════════════════
    private static List<Dictionary<string, string>> SanitizeRowsForAi(List<Dictionary<string, string>> rows)
    {
        // New dictionaries are built for every row, so adding row_id later never mutates the
        // caller's data.
        var cleaned = new List<Dictionary<string, string>>(rows.Count);
        foreach (var original in rows)
        {
            // The copy is case-insensitive, so source keys that differ only in case collapse into
            // one entry, and the later value wins. This also lets the row_id check match any
            // casing of that key.
            var newRow = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in original)
            {
                if (string.Equals(kv.Key, "remarks", StringComparison.OrdinalIgnoreCase)) continue; // العميل طلب إلغاء الملاحظات نهائياً
                newRow[kv.Key] = SanitizeValueForAi(kv.Value);
            }
            cleaned.Add(newRow);
        }
        return cleaned;
    }

    private static string SanitizeValueForAi(string? v)
    {
        // Null and empty values both become "", so every value sent is a non-null string.
        if (string.IsNullOrEmpty(v)) return "";
        var s = v;

        // 1) أي سطر جديد/تاب/كاريدج → مسافة واحدة (عشان التاب ما يصير فاصل أعمدة وهمي والسطر الجديد ما يخرب الجدول)
        s = s.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Replace("\t", " ");

        // 2) أي نوع من علامات التنصيص الذكية → علامة مستقيمة، ثم نحذف العلامات المستقيمة نهائياً من القيم
        s = s.Replace('\u2018', '\'').Replace('\u2019', '\'')   // ‘ ’ → '
             .Replace('\u201C', '"').Replace('\u201D', '"')     // “ ” → "
             .Replace('\u2032', '\'').Replace('\u2033', '"')     // ′ ″ → ' و "
             .Replace("\"", "").Replace("'", "");                // أي علامة تنصيص عادية → نحذفها نهائياً من القيم

        // 3) الباكسلاش ممنوع تماماً — نستبدله بـ / حتى لا يُعتبر بداية سلسلة هروب
        s = s.Replace("\\", "/");

        // 4) مسافات متكررة تخرب بدون معنى
        while (s.Contains("  ")) s = s.Replace("  ", " ");

        // Worked example: "  O’Neil<tab>\"A\\B\"  " becomes "  O’Neil \"A\\B\"  " after step 1,
        // then "  ONeil A\\B  " after step 2, then "  ONeil A/B  " after step 3; collapsing spaces
        // and trimming give "ONeil A/B".
        return s.Trim();
    }

    /// <summary>
    /// Most text fields become "" when absent, but EeNo, BloodType and Religion stay null. Amounts
    /// become 0, lookups become null unless one side has text, EmpStatus falls back to "Active",
    /// and Remarks is always "".
    /// </summary>
    private static ProcessedEmployee ParseProcessedEmployee(JsonObject obj)
    {
        return new ProcessedEmployee
        {
            RowId = TryGetInt(obj, "row_id"),
            EeNo = Get(obj, "ee_no"),
            FullNameAr = Get(obj, "full_name_ar") ?? "",
            FullNameEn = Get(obj, "full_name_en") ?? "",
            FirstNameAr = Get(obj, "first_name_ar") ?? "", SecondNameAr = Get(obj, "second_name_ar") ?? "",
            ThirdNameAr = Get(obj, "third_name_ar") ?? "", LastNameAr = Get(obj, "last_name_ar") ?? "",
            FirstNameEn = Get(obj, "first_name_en") ?? "", SecondNameEn = Get(obj, "second_name_en") ?? "",
            ThirdNameEn = Get(obj, "third_name_en") ?? "", LastNameEn = Get(obj, "last_name_en") ?? "",
            Gender = Get(obj, "gender") ?? "", BirthDate = Get(obj, "birth_date") ?? "",
            NationalId = Get(obj, "national_id") ?? "", NationalIdExpiry = Get(obj, "national_id_expiry") ?? "",
            Phone = Get(obj, "phone") ?? "", Mobile = Get(obj, "mobile") ?? "",
            Email = Get(obj, "email") ?? "", Address = Get(obj, "address") ?? "",
            Country = TryGetDict(obj, "country"), City = TryGetDict(obj, "city"),
            Nationality = TryGetDict(obj, "nationality"),
            Department = TryGetDict(obj, "department"), Subsidiary = TryGetDict(obj, "subsidiary"),
            JobTitle = TryGetDict(obj, "job_title"),
            JobGrade = TryGetDict(obj, "job_grade"), Qualification = TryGetDict(obj, "qualification"),
            MaritalStatus = TryGetDict(obj, "marital_status"), BloodType = Get(obj, "blood_type"), Religion = Get(obj, "religion"),
            HireDate = Get(obj, "hire_date") ?? "", ContractType = Get(obj, "contract_type") ?? "",
            ContractStart = Get(obj, "contract_start") ?? "", ContractEnd = Get(obj, "contract_end") ?? "",
            LaborContractType = Get(obj, "labor_contract_type") ?? "",
            BasicSalary = TryGetDecimal(obj, "basic_salary"), CurrencyCode = Get(obj, "currency_code") ?? "",
            PaymentMethod = Get(obj, "payment_method") ?? "",
            AllowHousing = TryGetDecimal(obj, "allow_housing"), AllowTransport = TryGetDecimal(obj, "allow_transport"),
            AllowFood = TryGetDecimal(obj, "allow_food"), AllowIncentive = TryGetDecimal(obj, "allow_incentive"),
            AllowMobile = TryGetDecimal(obj, "allow_mobile"), AllowFixedOt = TryGetDecimal(obj, "allow_fixed_ot"),
            AllowNatureDuty = TryGetDecimal(obj, "allow_nature_duty"), AllowSocial = TryGetDecimal(obj, "allow_social"),
            AllowCustody = TryGetDecimal(obj, "allow_custody"), AllowOthers = TryGetDecimal(obj, "allow_others"),
            BankAccountNo = Get(obj, "bank_account_no") ?? "", Iban = Get(obj, "iban") ?? "",
            BankShortName = Get(obj, "bank_short_name") ?? "",
            PassportNo = Get(obj, "passport_no") ?? "", PassportIssueDate = Get(obj, "passport_issue_date") ?? "",
            PassportExpiry = Get(obj, "passport_expiry") ?? "",
            VisaNo = Get(obj, "visa_no") ?? "", SponsorCode = Get(obj, "sponsor_code") ?? "",
            EidWps = Get(obj, "eid_wps") ?? "",
            ProfessionQid = TryGetDict(obj, "profession_qid"),
            HealthCardNo = Get(obj, "health_card_no") ?? "", HealthCardExpiry = Get(obj, "health_card_expiry") ?? "",
            Insurance = Get(obj, "insurance") ?? "", ExitPermit = Get(obj, "exit_permit") ?? "",
            WorkLocation = Get(obj, "work_location") ?? "",
            AnnualLeaveDays = TryGetInt(obj, "annual_leave_days"), TicketEntitlement = Get(obj, "ticket_entitlement") ?? "",
            ManagerEmpCode = Get(obj, "manager_emp_code") ?? "",
            EmpStatus = Get(obj, "emp_status") ?? "Active",
            // الملاحظات ملغاة نهائياً
            Remarks = ""
        };
    }

    /// <summary>
    /// A JSON string yields its unquoted text and a number yields its digits. An absent key or a
    /// JSON null yields null.
    /// </summary>
    private static string? Get(JsonObject obj, string key) => obj[key]?.ToString();
    private static decimal TryGetDecimal(JsonObject obj, string key)
    {
        // Any number style is read with the invariant culture, so "1,500.50" gives 1500.50 and
        // "(250)" gives -250. A missing or unreadable value gives 0, which cannot be told apart
        // from a real zero.
        return decimal.TryParse(obj[key]?.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
    }
    private static int? TryGetInt(JsonObject obj, string key)
    {
        // Uses the current culture with integer style only, so "30" gives 30, while "30.5" or a
        // missing key gives null.
        return int.TryParse(obj[key]?.ToString(), out var v) ? v : null;
    }
    private static (string Ar, string En)? TryGetDict(JsonObject obj, string key)
    {
        if (obj[key] is not JsonObject d) return null;
        var ar = d["ar"]?.ToString() ?? "";
        var en = d["en"]?.ToString() ?? "";
        if (string.IsNullOrEmpty(ar) && string.IsNullOrEmpty(en)) return null;
        // Each side falls back to the other: {"ar":"","en":"Sales"} gives ("Sales","Sales"). Only
        // when both sides are empty is the result null.
        return (string.IsNullOrEmpty(ar) ? en : ar, string.IsNullOrEmpty(en) ? ar : en);
    }
}

/// <summary>
/// The result of EnrichRowAsync: normalized names, dates, phones and email as text. Missing fields
/// are empty strings.
/// </summary>
public class EnrichedRow
{
    public string FullNameAr { get; set; } = "";
    public string FullNameEn { get; set; } = "";
    public string BirthDate { get; set; } = "";
    public string HireDate { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Mobile { get; set; } = "";
    public string Email { get; set; } = "";
    public bool EmailValid { get; set; } = true;
}

/// <summary>
/// One employee as read from a batch reply by ParseProcessedEmployee. Field defaults here match the
/// fallbacks used when the reply omits a key.
/// </summary>
public class ProcessedEmployee
{
    /// <summary>
    /// Echoes the row_id sent with the batch, or the row's position when no row_id was present. It
    /// is null if the reply omitted the value or it was not an integer.
    /// </summary>
    public int? RowId { get; set; }
    public string FullNameAr { get; set; } = "";
    public string FullNameEn { get; set; } = "";
    public string FirstNameAr { get; set; } = "";
    public string SecondNameAr { get; set; } = "";
    public string ThirdNameAr { get; set; } = "";
    public string LastNameAr { get; set; } = "";
    public string FirstNameEn { get; set; } = "";
    public string SecondNameEn { get; set; } = "";
    public string ThirdNameEn { get; set; } = "";
    public string LastNameEn { get; set; } = "";
    /// <summary>
    /// Nullable, unlike most text fields, so an absent employee number can be told apart from an
    /// empty one.
    /// </summary>
    public string? EeNo { get; set; }
    public string Gender { get; set; } = "";
    public string BirthDate { get; set; } = "";
    public string NationalId { get; set; } = "";
    public string NationalIdExpiry { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Mobile { get; set; } = "";
    public string Email { get; set; } = "";
    public string Address { get; set; } = "";
    /// <summary>
    /// Lookup values carry both languages. When present, both parts are non-empty because
    /// TryGetDict copies one side into the other.
    /// </summary>
    public (string Ar, string En)? Country { get; set; }
    public (string Ar, string En)? City { get; set; }
    public (string Ar, string En)? Nationality { get; set; }
    public (string Ar, string En)? Department { get; set; }
    public (string Ar, string En)? Subsidiary { get; set; }
    public (string Ar, string En)? JobTitle { get; set; }
    public (string Ar, string En)? JobGrade { get; set; }
    public (string Ar, string En)? Qualification { get; set; }
    public (string Ar, string En)? MaritalStatus { get; set; }
    public string? BloodType { get; set; }
    public string? Religion { get; set; }
    public string HireDate { get; set; } = "";
    public string ContractType { get; set; } = "";
    public string ContractStart { get; set; } = "";
    public string ContractEnd { get; set; } = "";
    public string LaborContractType { get; set; } = "";
    /// <summary>
    /// Amounts are 0 when the reply omits them or they cannot be parsed.
    /// </summary>
    public decimal BasicSalary { get; set; }
    public string CurrencyCode { get; set; } = "";
    public string PaymentMethod { get; set; } = "";
    public decimal AllowHousing { get; set; }
    public decimal AllowTransport { get; set; }
    public decimal AllowFood { get; set; }
    public decimal AllowIncentive { get; set; }
    public decimal AllowMobile { get; set; }
    public decimal AllowFixedOt { get; set; }
    public decimal AllowNatureDuty { get; set; }
    public decimal AllowSocial { get; set; }
    public decimal AllowCustody { get; set; }
    public decimal AllowOthers { get; set; }
    public string BankAccountNo { get; set; } = "";
    public string Iban { get; set; } = "";
    public string BankShortName { get; set; } = "";
    public string PassportNo { get; set; } = "";
    public string PassportIssueDate { get; set; } = "";
    public string PassportExpiry { get; set; } = "";
    public string VisaNo { get; set; } = "";
    public string SponsorCode { get; set; } = "";
    public string EidWps { get; set; } = "";
    public (string Ar, string En)? ProfessionQid { get; set; }
    public string HealthCardNo { get; set; } = "";
    public string HealthCardExpiry { get; set; } = "";
    public string Insurance { get; set; } = "";
    public string ExitPermit { get; set; } = "";
    public string WorkLocation { get; set; } = "";
    /// <summary>
    /// Null when the reply omits the value or it is not a plain integer.
    /// </summary>
    public int? AnnualLeaveDays { get; set; }
    public string TicketEntitlement { get; set; } = "";
    public string ManagerEmpCode { get; set; } = "";
    /// <summary>
    /// Defaults to "Active" both here and in ParseProcessedEmployee when the reply has no status.
    /// </summary>
    public string EmpStatus { get; set; } = "Active";
    /// <summary>
    /// Always set to "" by ParseProcessedEmployee; remarks are never sent to or read from the
    /// service.
    /// </summary>
    public string Remarks { get; set; } = "";
}

/// <summary>
/// The result of SplitAndTranslateNameAsync: five name parts per language plus the full names.
/// Missing parts are empty strings.
/// </summary>
public class NameSplit
{
    public string FirstAr { get; set; } = "";
    public string SecondAr { get; set; } = "";
    public string ThirdAr { get; set; } = "";
    public string FourthAr { get; set; } = "";
    public string LastAr { get; set; } = "";
    public string FirstEn { get; set; } = "";
    public string SecondEn { get; set; } = "";
    public string ThirdEn { get; set; } = "";
    public string FourthEn { get; set; } = "";
    public string LastEn { get; set; } = "";
    public string FullNameAr { get; set; } = "";
    public string FullNameEn { get; set; } = "";
}

/*
 * Talks to the file server over HTTP. Uploads, from a path or a byte array, post multipart form
 * data with the file, a per-company email, a category and a company storage path, then parse the
 * JSON reply into FileUploadResult. Downloads stream the body into memory while reporting bytes
 * received. Uploads and downloads throw on failure, while delete and usage queries return false or
 * 0 on any error. The base URL comes from App.ServerUrl with a built-in fallback host, and the
 * storage path comes from a stored setting that is checked and normalised before every call that
 * sends it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Work_Hub.Services
{
    /// <summary>
    /// خدمة التعامل مع سيرفر الملفات
    /// دعم رفع/تحميل/حذف الملفات مع الأمان
    /// </summary>
    public class FileStorageService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public FileStorageService()
        {
            // Each instance owns its own client. The five-minute timeout covers every request,
            // including a whole upload or download.
            _http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
            // استخدم الـ ServerUrl من الإعدادات
            string srv = string.IsNullOrEmpty(App.ServerUrl) ? "https://www.files-server.example" : App.ServerUrl.TrimEnd('/');
            if (!srv.StartsWith("http")) srv = "https://" + srv;
            _baseUrl = srv;
        }

        // ==================== Helpers for Company-scoped endpoints ====================

        /// <summary>
        /// الإيميل الموحد للشركة
        /// يستخدم للـ isolation في كل endpoint
        /// </summary>
        private static string GetCompanyEmail(int companyId)
            => $"wh_{companyId}@workhub.local";

        /// <summary>
        /// رابط التخزين الخاص بالشركة الحالية (من ServerSyncHelper.GetStorageUrl).
        /// </summary>
        private static string GetCompanyStoragePath()
        {
            // أولاً: حاول قراءة الـ URL المخزن
            string storageUrl = (Work_Hub.Helpers.ServerSyncHelper.GetStorageUrl() ?? "").Trim();
            // A missing or blank setting yields the default path built from App.CompanyId.
            if (string.IsNullOrWhiteSpace(storageUrl))
                return DefaultStoragePath();

            // الـ storage_url ممكن يكون:
            //   1) full URL: "https://www.files-server.example/Jalnetor/workhub/6"
            //   2) path فقط: "/Jalnetor/workhub/6"
            string path;
            // A full URL is cut down to its path part, so its host is ignored and _baseUrl alone
            // decides the server. A string that Uri cannot parse falls back to the default path.
            if (storageUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || storageUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var uri = new Uri(storageUrl);
                    path = uri.AbsolutePath; // "/Jalnetor/workhub/6"
                }
                catch { return DefaultStoragePath(); }
            }
            else
            {
                // A relative value gets a leading slash, so "x/y" and "/x/y" are handled the same.
                path = storageUrl.StartsWith("/") ? storageUrl : "/" + storageUrl;
            }

            // Security check: لازم يبدأ بـ /Jalnetor ويحتوي workhub
            path = path.TrimEnd('/');
            // The path must start with the fixed root prefix and contain the app segment
            // somewhere, compared case-insensitively. Anything else is replaced by the default
            // path. The trailing slash is trimmed first so the id check below compares cleanly.
            if (!path.StartsWith("/Jalnetor", StringComparison.OrdinalIgnoreCase) ||
                path.IndexOf("workhub", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return DefaultStoragePath();
            }

            // تأكد إن الـ URL ينتهي بـ CompanyId
            string companyIdStr = App.CompanyId.ToString();
            // The check is ordinal and includes the slash. For company 6, ".../workhub" becomes
            // ".../workhub/6", and ".../workhub/6" stays as it is. A path ending in "/16" does not
            // end with "/6", so it becomes ".../16/6".
            if (!path.EndsWith("/" + companyIdStr, StringComparison.Ordinal))
                path = path + "/" + companyIdStr;

            return path;
        }

        /// <summary>
        /// مسار الشركة النسبي (بدون الدومين)
        /// مثال: "/Jalnetor/workhub/6"
        /// </summary>
        public static string CompanyStoragePath() => GetCompanyStoragePath();

        private static string DefaultStoragePath()
            => $"/Jalnetor/workhub/{App.CompanyId}";

        /// <summary>
        /// رفع ملف للسيرفر — /api/files/upload
        /// يستخدم الـ user email + storage_path للـ isolation
        /// </summary>
        /// <param name="filePath">المسار المحلي للملف</param>
        /// <param name="category">نوع الملف (customer, video, sale, etc)</param>
        /// <param name="companyId">معرف الشركة (يُمرر للايميل)</param>
        /// <param name="entityId">معرف العنصر المرتبط (اختياري)</param>
        public async Task<FileUploadResult> UploadAsync(string filePath, string category, int companyId,
                                                        string entityId = "",
                                                        IProgress<double>? progress = null)
        {
            // The whole file is read into memory before the single POST. Progress therefore jumps
            // from 0.1 to 0.9 to 1.0 around the request instead of tracking bytes.
            if (!File.Exists(filePath))
                throw new FileNotFoundException("File not found", filePath);

            using var content = new MultipartFormDataContent();
            var fileBytes = await File.ReadAllBytesAsync(filePath);
            var fileContent = new ByteArrayContent(fileBytes);
            // The MIME type is chosen only from the file extension, and unknown extensions are
            // sent as application/octet-stream.
            fileContent.Headers.ContentType = new MediaTypeHeaderValue(GetContentType(filePath));

            string fileName = Path.GetFileName(filePath);
            content.Add(fileContent, "file", fileName);

            // Isolation fields
            content.Add(new StringContent(GetCompanyEmail(companyId)), "email");
            content.Add(new StringContent(category ?? "general"), "category");

            // Storage path الخاص بالشركة
            string storagePath = GetCompanyStoragePath();
            if (!string.IsNullOrEmpty(storagePath))
                content.Add(new StringContent(storagePath), "storage_path");

            // Progress reporting (approximate — full read first, then send)
            progress?.Report(0.1);

            HttpResponseMessage response;
            response = await _http.PostAsync($"{_baseUrl}/api/files/upload", content);
            progress?.Report(0.9);

            // A non-success status throws with the status code and the server's body text.
            // FileUploadHelper shows that message to the user.
            if (!response.IsSuccessStatusCode)
            {
                string errText = await response.Content.ReadAsStringAsync();
                throw new Exception($"Upload failed ({response.StatusCode}): {errText}");
            }

            var responseText = await response.Content.ReadAsStringAsync();
            // Names are matched case-insensitively, so "path" or "Path" in the reply both fill
            // FileUploadResult.Path. A JSON literal null deserialises to null and is turned into
            // an exception.
            var result = JsonSerializer.Deserialize<FileUploadResult>(responseText, JsonOpts());
            if (result is null) throw new Exception("Invalid server response");
            progress?.Report(1.0);

            return result;
        }

        /// <summary>
        /// رفع من بيانات byte (للصور والاستخدامات الأخرى بدون ملف مسبق)
        /// </summary>
        public async Task<FileUploadResult> UploadBytesAsync(byte[] data, string fileName, string category, int companyId,
                                                             string entityId = "")
        {
            // Works the same as UploadAsync but takes bytes already in memory, reports no
            // progress, and uses a shorter error text without the status code.
            using var content = new MultipartFormDataContent();
            var fileContent = new ByteArrayContent(data);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue(GetContentTypeFromName(fileName));
            content.Add(fileContent, "file", fileName);

            // Isolation fields
            content.Add(new StringContent(GetCompanyEmail(companyId)), "email");
            content.Add(new StringContent(category ?? "general"), "category");
            // Storage path الخاص بالشركة
            string storagePath = GetCompanyStoragePath();
            if (!string.IsNullOrEmpty(storagePath))
                content.Add(new StringContent(storagePath), "storage_path");

            var response = await _http.PostAsync($"{_baseUrl}/api/files/upload", content);
            if (!response.IsSuccessStatusCode)
            {
                string errText = await response.Content.ReadAsStringAsync();
                throw new Exception("Upload failed: " + errText);
            }

            var responseText = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<FileUploadResult>(responseText, JsonOpts());
            if (result is null) throw new Exception("Invalid server response");
            return result;
        }

        /// <summary>
        /// تحميل ملف من السيرفر
        /// </summary>
        public Task<byte[]> DownloadAsync(string serverPath)
            => DownloadAsync(serverPath, null, CancellationToken.None);

        /// <summary>
        /// تحميل ملف من السيرفر مع progress + cancel.
        /// الـ progress بيرجع bytes مستقبلة فعلاً.
        /// total ممكن يطلع null لو الـ server مبعتش Content-Length.
        /// </summary>
        public async Task<byte[]> DownloadAsync(string serverPath,
                                                IProgress<(long bytesReceived, long? totalBytes)>? progress,
                                                CancellationToken ct)
        {
            if (string.IsNullOrEmpty(serverPath))
                throw new ArgumentException("serverPath is empty");

            // The server path is escaped into the query string, so slashes and spaces in it
            // survive as one parameter value.
            string url = $"{_baseUrl}/api/files/download?path={Uri.EscapeDataString(serverPath)}";
            // ResponseHeadersRead returns once the headers arrive, so the body can be copied chunk
            // by chunk below with progress and cancellation. Cancellation surfaces as an
            // exception, not a partial array.
            using var resp = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
            if (!resp.IsSuccessStatusCode)
                throw new Exception($"Download failed ({resp.StatusCode}): {serverPath}");

            long? total = resp.Content.Headers.ContentLength;
            using var src = await resp.Content.ReadAsStreamAsync(ct);
            // The buffer is pre-sized when Content-Length is known, positive and fits in an int,
            // which avoids regrowth. For example, a length of 200,000 gives that capacity.
            // Otherwise a growable stream is used.
            using var ms = total.HasValue && total.Value > 0 && total.Value < int.MaxValue
                ? new MemoryStream((int)total.Value)
                : new MemoryStream();
            // Reads at most 81,920 bytes at a time and reports cumulative bytes with the
            // possibly-null total. A 200,000-byte body might report 81,920, then 163,840, then
            // 200,000, though a single read can return less than a full chunk.
            var buf = new byte[81920];
            long done = 0;
            int n;
            while ((n = await src.ReadAsync(buf.AsMemory(0, buf.Length), ct)) > 0)
            {
                ms.Write(buf, 0, n);
                done += n;
                progress?.Report((done, total));
            }
            return ms.ToArray();
        }

        /// <summary>
        /// حذف ملف من السيرفر
        /// </summary>
        public async Task<bool> DeleteAsync(string serverPath)
        {
            try
            {
                // Any exception or non-success status gives false. The caller cannot tell a
                // missing file from a network error.
                string url = $"{_baseUrl}/api/files/delete?path={Uri.EscapeDataString(serverPath)}";
                var response = await _http.DeleteAsync(url);
                return response.IsSuccessStatusCode;
            }
            catch { return false; }
        }

        /// <summary>
        /// جلب المساحة المستخدمة — يحسب من السيرفر بناءً على الايميل + storage_path
        /// </summary>
        public async Task<long> GetUsedStorageMBAsync(int companyId)
        {
            try
            {
                // Usage is looked up by the company email plus the storage path. Either "used_mb"
                // or "usedMB" in the reply is accepted. A non-integer value such as 12.5 makes
                // GetInt64 throw, which is caught and reported as 0.
                string url = $"{_baseUrl}/api/files/usage?email={Uri.EscapeDataString(GetCompanyEmail(companyId))}";
                string storagePath = GetCompanyStoragePath();
                if (!string.IsNullOrEmpty(storagePath))
                    url += $"&storage_path={Uri.EscapeDataString(storagePath)}";

                var response = await _http.GetAsync(url);
                if (!response.IsSuccessStatusCode) return 0;

                var json = await response.Content.ReadAsStringAsync();
                using var doc = JsonDocument.Parse(json);
                if (doc.RootElement.TryGetProperty("used_mb", out var mb))
                    return mb.GetInt64();
                if (doc.RootElement.TryGetProperty("usedMB", out var mb2))
                    return mb2.GetInt64();
                return 0;
            }
            catch { return 0; }
        }

        // ==================== Helpers ====================

        private static JsonSerializerOptions JsonOpts() => new()
        {
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Only the file name is used, so the directory part of the path never affects the result.
        /// </summary>
        public static string GetContentType(string filePath)
            => GetContentTypeFromName(Path.GetFileName(filePath));

        public static string GetContentTypeFromName(string fileName)
        {
            // Lower-casing makes ".PDF" and ".pdf" map alike. A name with no extension gives an
            // empty string and falls through to application/octet-stream.
            var ext = Path.GetExtension(fileName).ToLowerInvariant();
            return ext switch
            {
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".bmp" => "image/bmp",
                ".webp" => "image/webp",
                ".pdf" => "application/pdf",
                ".doc" => "application/msword",
                ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                ".xls" => "application/vnd.ms-excel",
                ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                ".ppt" => "application/vnd.ms-powerpoint",
                ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
                ".txt" => "text/plain",
                ".csv" => "text/csv",
                ".zip" => "application/zip",
                _ => "application/octet-stream"
            };
        }
    }

    /// <summary>
    /// Filled from the upload reply. Path is the value callers store and later pass to download and
    /// delete. FileUploadHelper treats a null string or a Size of 0 as absent and substitutes local
    /// values.
    /// </summary>
    public class FileUploadResult
    {
        public string? FileName { get; set; }
        public string? OriginalFileName { get; set; }
        public string? Path { get; set; }
        public long Size { get; set; }
        public string? ContentType { get; set; }
        public string? Category { get; set; }
        public DateTime UploadedAt { get; set; }
    }
}

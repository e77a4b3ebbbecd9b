/*
 * Wraps FileStorageService for the WPF screens. It lets the user pick a file, enforces an optional
 * size cap and the storage quota, and uploads. After a successful upload it copies the file into
 * the local cache, records it through FileStorageRegistry, and invalidates the quota cache. Most
 * upload failures are shown through msgs in Arabic or English according to App.Language and
 * returned as an UploadResult with Success false rather than thrown. Deleting removes the server
 * file first and cleans up the cache, registry and quota only after the server confirms. The
 * dialog filter strings also follow the current language.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Services
{
    /// <summary>
    /// مساعد لرفع الملفات للـ cloud server
    /// يتعامل مع OpenFileDialog + رفع + حذف
    /// </summary>
    public static class FileUploadHelper
    {
        /// <summary>
        /// نتيجة الرفع — ServerPath فيه المسار اللي هيتخزن في الـ DB
        /// </summary>
        public class UploadResult
        {
            public bool Success { get; set; }
            /// <summary>
            /// Holds the server's path only when Success is true. It stays empty on every failure.
            /// </summary>
            public string ServerPath { get; set; } = "";
            public string OriginalFileName { get; set; } = ""; // الاسم الأصلي
            public long SizeBytes { get; set; }
            public string ContentType { get; set; } = "";
            public string? ErrorMessage { get; set; }
            /// <summary>
            /// Set only when the dialog is dismissed. Success stays false in that case, so callers
            /// must check Cancelled to tell it apart from an error.
            /// </summary>
            public bool Cancelled { get; set; }
            /// <summary>
            /// Filled only by UploadLocalFileAsync. The byte upload leaves it empty.
            /// </summary>
            public string LocalSourcePath { get; set; } = "";
        }

        /// <summary>
        /// فتح نافذة اختيار ملف + رفع تلقائي
        /// </summary>
        public static async Task<UploadResult> PickAndUploadAsync(
            string filter,
            string title,
            string category,
            string entityId = "",
            long maxSizeBytes = 0)
        {
            // ShowDialog returns a nullable bool, so "!= true" treats both false and null as a
            // cancel.
            var ofd = new OpenFileDialog { Filter = filter, Title = title };
            if (ofd.ShowDialog() != true)
                return new UploadResult { Cancelled = true };

            var localFile = ofd.FileName;
            return await UploadLocalFileAsync(localFile, category, entityId, maxSizeBytes);
        }

        /// <summary>
        /// رفع ملف موجود بالفعل (مسار محلي)
        /// </summary>
        public static async Task<UploadResult> UploadLocalFileAsync(
            string localPath,
            string category,
            string entityId = "",
            long maxSizeBytes = 0)
        {
            try
            {
                if (!System.IO.File.Exists(localPath))
                    return new UploadResult { Success = false, ErrorMessage = "File not found" };

                // Size check
                var fileInfo = new System.IO.FileInfo(localPath);
                // A maxSizeBytes of 0 or less means no cap. The message shows whole MiB truncated:
                // a cap of 5,242,880 shows 5, and a cap of 1,500,000 shows 1.
                if (maxSizeBytes > 0 && fileInfo.Length > maxSizeBytes)
                {
                    msgs.Show(App.Language == 0
                        ? $"❌ حجم الملف أكبر من {maxSizeBytes / (1024 * 1024)} ميجا"
                        : $"❌ File size exceeds {maxSizeBytes / (1024 * 1024)} MB");
                    return new UploadResult { Success = false, ErrorMessage = "Too large" };
                }

                // Quota check — منع الرفع لو المساحة ممتلئة
                var (canUpload, used, limit, plan) = await StorageQuotaService.CanUploadAsync(fileInfo.Length);
                // The quota is checked against the local file size before any bytes are sent.
                // used, limit and plan are used only to build the message.
                if (!canUpload)
                {
                    msgs.Show(StorageQuotaService.GetQuotaExceededMessage(used, limit, plan, App.Language));
                    return new UploadResult { Success = false, ErrorMessage = "Quota exceeded" };
                }

                var storage = new FileStorageService();
                FileUploadResult result;
                // Upload errors are shown here with the "Upload failed" prefix and returned, so
                // the outer catch does not show them a second time.
                try
                {
                    result = await storage.UploadAsync(localPath, category, App.CompanyId, entityId);
                }
                catch (Exception ex)
                {
                    msgs.Show((App.Language == 0 ? "❌ فشل الرفع: " : "❌ Upload failed: ") + ex.Message);
                    return new UploadResult { Success = false, ErrorMessage = ex.Message };
                }

                // لو السيرفر مرجعش مسار، الرفع يعتبر فاشل عشان ميتخزنش مسار بايظ
                if (string.IsNullOrEmpty(result.Path))
                {
                    // An empty path is treated as failure so that no row with a blank server_path
                    // ever reaches the registry.
                    msgs.Show(App.Language == 0
                        ? "❌ السيرفر لم يرجع المسار"
                        : "❌ Server didn't return file path");
                    return new UploadResult { Success = false, ErrorMessage = "No path" };
                }

                // ── Desktop cache copy — الملف متاح فوراً على الجهاز الحالي ──
                try
                {
                    // A cache failure is ignored, and the upload still counts as successful.
                    var cache = new FileCacheService(storage);
                    cache.CacheUploadedFile(result.Path, localPath);
                }
                catch { }

                // ── Registry INSERT (file code fresh + tracking + audit) ──
                try
                {
                    // Server values win, with local fallbacks: a Size of 0 becomes the local file
                    // length, and a null name or type becomes the local file name or its
                    // extension-based type. Registry errors are ignored here and inside Insert.
                    FileStorageRegistry.Insert(
                        result.Path,
                        result.OriginalFileName ?? fileInfo.Name,
                        category,
                        entityId,
                        result.Size > 0 ? result.Size : fileInfo.Length,
                        result.ContentType ?? FileStorageService.GetContentType(localPath));
                }
                catch { }

                // Runs only on the success path, after the cache and registry steps, so failed
                // uploads leave the quota cache alone.
                StorageQuotaService.InvalidateCache();
                return new UploadResult
                {
                    Success = true,
                    ServerPath = result.Path,
                    OriginalFileName = result.OriginalFileName ?? fileInfo.Name,
                    SizeBytes = result.Size > 0 ? result.Size : fileInfo.Length,
                    ContentType = result.ContentType ?? FileStorageService.GetContentType(localPath),
                    LocalSourcePath = localPath
                };
            }
            catch (Exception ex)
            {
                msgs.Show((App.Language == 0 ? "خطأ: " : "Error: ") + ex.Message);
                return new UploadResult { Success = false, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// رفع بايتات مباشرة (للصور من clipboard أو مصادر أخرى)
        /// </summary>
        public static async Task<UploadResult> UploadBytesAsync(
            byte[] data, string fileName, string category, string entityId = "")
        {
            // Unlike the file version, there is no size cap, and a missing path fails without any
            // message. A null data array throws at data.Length and lands in the outer catch.
            try
            {
                // Quota check
                var (canUpload, used, limit, plan) = await StorageQuotaService.CanUploadAsync(data.Length);
                if (!canUpload)
                {
                    msgs.Show(StorageQuotaService.GetQuotaExceededMessage(used, limit, plan, App.Language));
                    return new UploadResult { Success = false, ErrorMessage = "Quota exceeded" };
                }

                var storage = new FileStorageService();
                // Exceptions from the upload are not caught locally. They reach the outer catch
                // and are shown with the "Error:" prefix instead of "Upload failed".
                var result = await storage.UploadBytesAsync(data, fileName, category, App.CompanyId, entityId);
                if (string.IsNullOrEmpty(result.Path))
                    return new UploadResult { Success = false, ErrorMessage = "No path" };

                // ── Desktop cache copy ──
                try
                {
                    var cache = new FileCacheService(storage);
                    // Caches from the in-memory bytes, since there is no local source file to
                    // copy.
                    cache.CacheUploadedFile(result.Path, data);
                }
                catch { }

                // ── Registry INSERT (file code fresh + tracking + audit) ──
                try
                {
                    FileStorageRegistry.Insert(
                        result.Path,
                        result.OriginalFileName ?? fileName,
                        category,
                        entityId,
                        result.Size > 0 ? result.Size : data.Length,
                        result.ContentType ?? FileStorageService.GetContentTypeFromName(fileName));
                }
                catch { }

                StorageQuotaService.InvalidateCache();
                return new UploadResult
                {
                    Success = true,
                    ServerPath = result.Path,
                    OriginalFileName = result.OriginalFileName ?? fileName,
                    SizeBytes = result.Size > 0 ? result.Size : data.Length,
                    ContentType = result.ContentType ?? FileStorageService.GetContentTypeFromName(fileName)
                };
            }
            catch (Exception ex)
            {
                msgs.Show((App.Language == 0 ? "خطأ: " : "Error: ") + ex.Message);
                return new UploadResult { Success = false, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// حذف ملف من السيرفر
        /// </summary>
        public static async Task<bool> DeleteAsync(string serverPath)
        {
            // An empty path counts as already deleted and returns true without contacting the
            // server.
            if (string.IsNullOrEmpty(serverPath)) return true;
            try
            {
                var storage = new FileStorageService();
                bool ok = await storage.DeleteAsync(serverPath);

                // The cache, registry and quota are touched only after the server confirms, so a
                // failed server delete leaves the registry row live. RemoveFromCache is outside an
                // inner try, so if it throws the method returns false even though the server file
                // is gone.
                if (ok)
                {
                    // إزالة النسخة المحلية من الكاش أيضاً
                    var cache = new FileCacheService(storage);
                    cache.RemoveFromCache(serverPath);

                    // ── Registry SOFT DELETE (is_deleted=1) ──
                    try { FileStorageRegistry.SoftDelete(serverPath); } catch { }

                    StorageQuotaService.InvalidateCache();
                }
                return ok;
            }
            catch { return false; }
        }

        // Common filters
        public static string ImagesFilter() => App.Language == 0
            ? "صور|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.webp|كل الملفات|*.*"
            : "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.webp|All files|*.*";

        /// <summary>
        /// Each filter is made of label|pattern pairs joined by "|", with patterns separated by
        /// ";", in the form OpenFileDialog expects. Only the labels change with the language.
        /// </summary>
        public static string DocumentsFilter() => App.Language == 0
            ? "مستندات|*.pdf;*.doc;*.docx;*.jpg;*.jpeg;*.png;*.xls;*.xlsx|كل الملفات|*.*"
            : "Documents|*.pdf;*.doc;*.docx;*.jpg;*.jpeg;*.png;*.xls;*.xlsx|All files|*.*";

        /// <summary>
        /// Both languages give the same string, and there is no all-files entry, so only .pdf files
        /// can be picked.
        /// </summary>
        public static string PdfFilter() => App.Language == 0
            ? "PDF|*.pdf"
            : "PDF|*.pdf";

        /// <summary>
        /// Limits picks to PDF and Word formats, with an all-files fallback entry.
        /// </summary>
        public static string CvFilter() => App.Language == 0
            ? "السير الذاتية|*.pdf;*.doc;*.docx|كل الملفات|*.*"
            : "CV files|*.pdf;*.doc;*.docx|All files|*.*";

        /// <summary>
        /// عنوان نافذة الاختيار — يحترم لغة التطبيق
        /// </summary>
        public static string PickerTitle(string ar, string en)
            => App.Language == 0 ? ar : en;
    }
}

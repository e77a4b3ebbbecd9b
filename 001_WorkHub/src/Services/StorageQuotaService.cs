using System;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// خدمة التحقق من حصة التخزين قبل رفع أي ملف
    /// </summary>
    public static class StorageQuotaService
    {
        public static async System.Threading.Tasks.Task<(bool allowed, long usedMB, long maxMB, long fileMB)> CanUploadAsync(long fileSizeBytes)
        {
            long fileMB = (fileSizeBytes + 1_048_576 - 1) / 1_048_576; // أي جزء من الميجابايت يُحسب 1 MB
            var (_, maxMB) = SubscriptionHelper.GetLimits(App.SubscriptionPlan);
            long usedMB = await GetUsedStorageMBAsync();

            bool allowed = (usedMB + fileMB) <= maxMB;
            return (allowed, usedMB, maxMB, fileMB);
        }

        // Cache لتجنب الاستعلام في كل رفع ملف
        private static long _cachedUsedMB = -1;
        private static DateTime _cacheTime = DateTime.MinValue;
        private static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(2);

        /// <summary>
        /// يجلب المساحة المستخدمة فعلياً من قاعدة البيانات (مع Cache 2 دقيقة)
        /// </summary>
        public static async System.Threading.Tasks.Task<long> GetUsedStorageMBAsync(bool forceRefresh = false)
        {
            if (!forceRefresh && _cachedUsedMB >= 0 && DateTime.Now - _cacheTime < CacheLifetime)
                return _cachedUsedMB;

            try
            {
                var storageService = new FileStorageService();
                long dbMB = await storageService.GetUsedStorageMBAsync(App.CompanyId);

                // احتياطي: لو DB غير متاح استخدم الـ Registry المحلي
                if (dbMB == 0)
                {
                    long localMB = FileStorageRegistry.GetUsedStorageMB();
                    if (localMB > 0) dbMB = localMB;
                }

                _cachedUsedMB = dbMB;
                _cacheTime    = DateTime.Now;
                return _cachedUsedMB;
            }
            catch
            {
                // في حالة فشل DB — استخدم الـ Registry المحلي كـ fallback
                try
                {
                    long localMB = FileStorageRegistry.GetUsedStorageMB();
                    _cachedUsedMB = localMB;
                    _cacheTime    = DateTime.Now;
                    return _cachedUsedMB;
                }
                catch { return _cachedUsedMB > 0 ? _cachedUsedMB : 0; }
            }
        }

        /// <summary>
        /// يُبطل الـ Cache بعد رفع أو حذف ملف
        /// </summary>
        public static void InvalidateCache()
        {
            _cachedUsedMB = -1;
            _cacheTime    = DateTime.MinValue;
        }

        /// <summary>
        /// يبني رسالة الخطأ
        /// </summary>
        public static string GetQuotaExceededMessage(long usedMB, long maxMB, long fileMB, int language)
        {
            if (language == 0)
                return $"❌ تم تجاوز الحد الأقصى للتخزين\n\n" +
                       $"المستخدم: {usedMB} MB / {maxMB} MB\n" +
                       $"حجم الملف: {fileMB} MB\n" +
                       $"المتاح: {Math.Max(0, maxMB - usedMB)} MB\n\n" +
                       $"يرجى ترقية الباقة أو حذف بعض الملفات.";
            else
                return $"❌ Storage quota exceeded\n\n" +
                       $"Used: {usedMB} MB / {maxMB} MB\n" +
                       $"File size: {fileMB} MB\n" +
                       $"Available: {Math.Max(0, maxMB - usedMB)} MB\n\n" +
                       $"Please upgrade your plan or delete some files.";
        }

        /// <summary>
        /// نسبة الاستخدام (0-100)
        /// </summary>
        public static double GetUsagePercent(long usedMB, long maxMB)
        {
            if (maxMB == 0) return 0;
            return Math.Min(100.0, (double)usedMB / maxMB * 100.0);
        }

        /// <summary>
        /// يعرض المساحة بشكل مقروء (MB أو GB)
        /// </summary>
        public static string FormatUsageDisplay(long usedMB, long maxMB)
        {
            static string Format(long mb) =>
                mb >= 1024 ? $"{mb / 1024.0:F1} GB" : $"{mb} MB";

            return $"{Format(usedMB)} / {Format(maxMB)}";
        }
    }
}

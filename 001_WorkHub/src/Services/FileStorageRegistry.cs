/*
 * Keeps a SQL table of uploaded files in step with the file server. Insert adds a row with a
 * generated file code and queues the same data for sync. SoftDelete marks matching rows deleted
 * and queues a delete entry. The read methods list, sum or count only rows not marked deleted.
 * Text values are placed into the SQL as N'...' literals after single quotes are doubled, and the
 * user, company and machine come from App. Every public method swallows its own exceptions: writes
 * fail silently, and reads fall back to an empty table or zero.
 */
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    public static class FileStorageRegistry
    {
        /// <summary>
        /// The server path is the key SoftDelete later matches on, so it must be the exact string
        /// the server returned. fileSize is written as a bare number. uploaded_by, created_by and
        /// Iding all take App.UserCode, and both timestamps come from the database clock.
        /// </summary>
        public static void Insert(string serverPath, string originalName, string category,
                                  string entityId, long fileSize, string mimeType)
        {
            try
            {
                // كود الملف بصيغة FILE-YYYYMMDD-XXXXXX
                string fileCode = GenerateFileCode();
                // Doubles single quotes so that a name like it's.pdf becomes it''s.pdf inside the
                // N'...' literal. A null argument becomes an empty string, not SQL NULL.
                string safe(string s) => (s ?? "").Replace("'", "''");

                DatabaseHelper.ExecuteNonQuery($@"
                    INSERT INTO file_storage
                        (file_code, server_path, original_name, category, entity_id,
                         file_size, mime_type, uploaded_by, uploaded_at,
                         company_id, created_by, created_date,
                         Iding, pc_nm)
                    VALUES
                        (N'{safe(fileCode)}',
                         N'{safe(serverPath)}',
                         N'{safe(originalName)}',
                         N'{safe(category)}',
                         N'{safe(entityId)}',
                         {fileSize},
                         N'{safe(mimeType)}',
                         {App.UserCode}, GETDATE(),
                         {App.CompanyId}, {App.UserCode}, GETDATE(),
                         {App.UserCode}, N'{safe(System.Environment.MachineName)}')");

                // ── Track للـ sync queue (offline-first) ──
                try
                {
                    // Sync tracking runs only when a connection string is set. The row id passed
                    // is 0 because the inserted Id is never read back, so the payload carries
                    // file_code alongside the other columns. A failure here is ignored and leaves
                    // the database row in place.
                    if (!string.IsNullOrEmpty(App.dbConns))
                    {
                        var syncSvc = new SyncService(App.dbConns);
                        var fileData = new
                        {
                            file_code = fileCode,
                            server_path = serverPath,
                            original_name = originalName,
                            category = category,
                            entity_id = entityId,
                            file_size = fileSize,
                            mime_type = mimeType,
                            uploaded_by = App.UserCode,
                            uploaded_at = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        };
                        syncSvc.TrackInsert("file_storage", 0, fileData);
                    }
                }
                catch { /* سجل السيرفر موجود بالفعل — sync به نسخة احتياطية */ }
            }
            catch { /* سجل فشل في تسجيل الملف */ }
        }

        /// <summary>
        /// Matches on server_path, so every live row with that path is marked deleted. The
        /// affected-row count then decides whether a sync delete entry is queued.
        /// </summary>
        public static void SoftDelete(string serverPath)
        {
            try
            {
                string safe(string s) => (s ?? "").Replace("'", "''");
                // حذف منطقي (is_deleted = 1) بنفس فلتر GetByEntity/GetUsedStorage
                int deleted = DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE file_storage SET is_deleted = 1, modified_date = GETDATE(), modified_by = {App.UserCode} " +
                    $"WHERE server_path = N'{safe(serverPath)}' " +
                    "AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");

                // ── Track delete للـ sync queue بس لو الـ update فعلاً حصل ──
                if (deleted > 0 && !string.IsNullOrEmpty(App.dbConns))
                {
                    try
                    {
                        var syncSvc = new SyncService(App.dbConns);
                        // This lookup has no is_deleted filter and no ORDER BY, so it picks one
                        // row with that path, possibly the row just marked. Its Id and file_code
                        // go into the delete entry. A DBNull Id throws in Convert.ToInt32 and is
                        // caught below.
                        var dt = DatabaseHelper.ExecuteQuery(
                            "SELECT TOP 1 file_code, Id FROM file_storage WHERE server_path = N'" + safe(serverPath) + "'");
                        if (dt.Rows.Count > 0)
                        {
                            string fc = dt.Rows[0]["file_code"]?.ToString() ?? "";
                            int fId = System.Convert.ToInt32(dt.Rows[0]["Id"]);
                            syncSvc.TrackDelete("file_storage", fId, new { file_code = fc });
                        }
                    }
                    catch { /* سجل الحذف موجود — الـ sync مش ضروري هنا */ }
                }
            }
            catch { }
        }

        public static DataTable GetByEntity(string category, string entityId)
        {
            try
            {
                string safe(string s) => (s ?? "").Replace("'", "''");
                // The is_deleted test turns the column into lowercase text, with NULL treated as
                // '0'. So a bit 1 gives '1' and is excluded, a text 'True' gives 'true' and is
                // excluded, and NULL or 0 counts as live. Results come newest first.
                return DatabaseHelper.ExecuteQuery($@"SELECT file_code, server_path, original_name, file_size, mime_type, uploaded_at
                       FROM file_storage
                       WHERE category = N'{safe(category)}' AND entity_id = N'{safe(entityId)}' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                       ORDER BY uploaded_at DESC");
            }
            catch { return new DataTable(); }
        }

        /// <summary>
        /// إجمالي الحجم الفعلي (MB) من جدول file_storage مباشرة.
        /// </summary>
        public static long GetUsedStorageMB()
        {
            try
            {
                // ISNULL turns the SUM over no rows into 0, so an empty table returns a row
                // holding zero rather than NULL.
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT ISNULL(SUM(file_size), 0) AS total_bytes FROM file_storage " +
                    "WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                if (dt.Rows.Count > 0 && dt.Rows[0]["total_bytes"] != System.DBNull.Value)
                {
                    long bytes = System.Convert.ToInt64(dt.Rows[0]["total_bytes"]);
                    // Integer division truncates to whole MiB. For example, 5,500,000 bytes /
                    // 1,048,576 = 5, and anything under 1,048,576 bytes reports 0.
                    return bytes / (1024 * 1024);
                }
                return 0;
            }
            catch { return 0; }
        }

        /// <summary>
        /// عدد الملفات
        /// </summary>
        public static int GetFileCount()
        {
            try
            {
                // Uses the same live-row filter as the other reads, so soft-deleted files are not
                // counted.
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT COUNT(*) AS cnt FROM file_storage WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                if (dt.Rows.Count > 0)
                    return System.Convert.ToInt32(dt.Rows[0]["cnt"]);
                return 0;
            }
            catch { return 0; }
        }

        /// <summary>
        /// يولد كود ملف بصيغة FILE-YYYYMMDD-XXXXXX
        /// </summary>
        private static string GenerateFileCode()
        {
            // The date part uses the local clock, so two machines in different time zones can
            // stamp different days at the same moment.
            var now = System.DateTime.Now;
            string datePart = now.ToString("yyyyMMdd");
            // 6 hex characters من GUID عشوائي = 16.7M combinations
            string randomPart = System.Guid.NewGuid().ToString("N")[..6].ToUpper();
            return $"FILE-{datePart}-{randomPart}";
        }
    }
}

/*
 * Uploads files that database rows still point to by local or network path, then rewrites each row
 * to hold the server path. All candidate rows are collected first, so TotalRows is known before
 * any upload starts. Each upload also registers the file, caches an encrypted copy and queues a
 * sync update. A failing row is counted and logged without stopping the run, and cancellation is
 * checked before each row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// نقل الملفات المحلية القديمة (مسارات على الجهاز أو الشبكة) إلى سيرفر الملفات وتحديث مساراتها في قاعدة البيانات.
    /// Uploads the files that rows still point at on disk, then stores the server path in the row. Local files stay.
    /// </summary>
    public class FileMigrationService
    {
        public class MigrationProgress
        {
            /// <summary>
            /// The same instance is reported again and again, so a listener sees it change between
            /// reports.
            /// </summary>
            public int TotalRows, ProcessedRows, Uploaded, Skipped, Failed;
            public string CurrentItem = "";
        }

        public class MigrationResult
        {
            public int Uploaded, Skipped, Failed;
            public List<string> Errors { get; } = new();
        }

        // (table, path column, upload category)
        private static readonly (string Table, string Column, string Category)[] Targets =
        {
            ("employees", "photo_path", "employee_photo"), ("employee_documents", "file_path", "employee_document"),
            ("employment_contracts", "attachment_path", "contract"), ("employment_contracts", "document_path", "contract"),
            ("employee_certifications", "document_path", "certificate"), ("awards", "document_path", "award"),
            ("warnings", "document_path", "warning"), ("promotions", "document_path", "promotion"),
            ("terminations", "document_path", "termination"), ("leave_requests", "attachment_path", "leave_attachment"),
            ("general_requests", "attachment_path", "request_attachment"), ("candidates", "cv_path", "cv"),
            ("candidates", "photo_path", "candidate_photo"), ("job_offers", "document_path", "offer"),
            ("training_enrollments", "certificate_path", "certificate"), ("company_documents", "file_path", "company_document"),
            ("company_policies", "file_path", "company_policy"), ("company_branding", "logo_path", "logo"),
            ("sponsors", "logo_path", "logo"), ("site_photos", "file_path", "site_photo"),
            ("project_attachments", "file_path", "project_attachment"),
        };

        public async Task<MigrationResult> MigrateAllAsync(IProgress<MigrationProgress> progress, CancellationToken ct)
        {
            var result = new MigrationResult();
            var p = new MigrationProgress();
            var work = new List<(string Table, string Column, string Category, DataTable Rows)>();
            foreach (var t in Targets)
            {
                // A target is skipped silently unless its table, its path column and an Id column
                // all exist.
                if (DatabaseHelper.ExecuteScalar<int>($"SELECT CASE WHEN OBJECT_ID(N'{t.Table}') IS NOT NULL AND COL_LENGTH(N'{t.Table}', N'{t.Column}') IS NOT NULL " +
                    $"AND COL_LENGTH(N'{t.Table}', N'Id') IS NOT NULL THEN 1 ELSE 0 END") != 1) continue;
                // Rows are read once up front, so paths written after this point are not seen.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT Id, [{t.Column}] AS path FROM [{t.Table}] WHERE ISNULL([{t.Column}], N'') <> N''");
                work.Add((t.Table, t.Column, t.Category, dt));
                p.TotalRows += dt.Rows.Count;
            }
            progress?.Report(p);

            var storage = new FileStorageService();
            var sync = string.IsNullOrEmpty(App.dbConns) ? null : new SyncService(App.dbConns);
            foreach (var w in work)
            {
                foreach (DataRow r in w.Rows.Rows)
                {
                    ct.ThrowIfCancellationRequested();
                    int id = Convert.ToInt32(r["Id"]);
                    string path = r["path"].ToString().Trim();
                    p.CurrentItem = $"{w.Table} #{id}: {Path.GetFileName(path)}";
                    progress?.Report(p);
                    // Paths starting with "/" or "http" in any case count as already uploaded. For
                    // example, "/files/a.pdf" is skipped and "C:\docs\a.pdf" is uploaded.
                    if (path.StartsWith("/") || path.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    { result.Skipped++; p.Skipped++; }    // already on the server
                    else
                    {
                        try
                        {
                            if (!File.Exists(path)) throw new FileNotFoundException("الملف غير موجود / file not found");
                            var up = await storage.UploadAsync(path, w.Category, App.CompanyId, id.ToString());
                            // An empty server path fails the row before the database changes, so
                            // the row keeps its local path.
                            if (string.IsNullOrEmpty(up.Path)) throw new Exception("السيرفر لم يرجع المسار / no server path");
                            // The row is updated with a parameter and only after a successful
                            // upload. The local file is left in place.
                            DatabaseHelper.ExecuteNonQuery($"UPDATE [{w.Table}] SET [{w.Column}] = @p WHERE Id = {id}",
                                new Dictionary<string, object> { ["@p"] = up.Path });
                            // Size falls back to the local file length and content type to the one
                            // GetContentType gives from the path.
                            FileStorageRegistry.Insert(up.Path, up.OriginalFileName ?? Path.GetFileName(path), w.Category, id.ToString(),
                                up.Size > 0 ? up.Size : new FileInfo(path).Length, up.ContentType ?? FileStorageService.GetContentType(path));
                            // The cache is filled from the local file, so the first open does not
                            // download it again.
                            new FileCacheService(storage).CacheUploadedFile(up.Path, path);
                            sync?.TrackUpdate(w.Table, id, null, new Dictionary<string, object> { [w.Column] = up.Path });
                            result.Uploaded++; p.Uploaded++;
                        }
                        catch (Exception ex)
                        {
                            // Errors read "table #id (path): message".
                            result.Failed++; p.Failed++;
                            result.Errors.Add($"{w.Table} #{id} ({path}): {ex.Message}");
                        }
                    }
                    p.ProcessedRows++;
                    progress?.Report(p);
                }
            }
            // Runs once, after every row, and is not reached when cancellation throws.
            StorageQuotaService.InvalidateCache();
            return result;
        }
    }
}

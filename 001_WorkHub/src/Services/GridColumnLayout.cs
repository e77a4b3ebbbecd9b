/*
 * Stores and reads text values by key in the ui_layouts table, used for saved grid column layouts
 * and for other company or user settings. A company value sits under the bare key, and a user
 * value under the key plus "@u" and App.UserCode, so both live in one table and Effective tries
 * the user row before the company row. Write looks the key up to choose between update and insert,
 * treats a null value as a soft delete, and records the change for sync only when a SyncService is
 * passed. SetCompany passes one; SetUser passes none. Read and both setters catch database errors,
 * so callers get null or false instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.Json;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// تخطيط الأعمدة المحفوظ + إعدادات الشركة/المستخدم (مفتاح ← قيمة) في جدول ui_layouts
    /// (layout_key + payload). إعداد الشركة يصل لكل الأجهزة مع المزامنة؛ إعداد المستخدم
    /// يُحفظ بمفتاح خاص به ويتقدّم على إعداد الشركة. القيمة null = حذف الإعداد.
    /// </summary>
    public static class GridColumnLayout
    {
        /// <summary>
        /// Table name handed to the sync tracker; the SQL text below spells the same name, so the
        /// two must change together.
        /// </summary>
        private const string Table = "ui_layouts";

        /// <summary>
        /// Company value under the bare key; null when there is no live row, when the payload is
        /// NULL, or when the query throws.
        /// </summary>
        public static string GetCompany(string key) => Read(key);

        public static string GetUser(string key) => Read(UserKey(key));

        /// <summary>
        /// On success error is empty and the result is true; any exception from Write gives false
        /// with the exception message in error.
        /// </summary>
        public static bool SetCompany(string key, string value, SyncService sync, out string error)
        {
            error = "";
            try
            {
                Write(key, value, sync);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The user row is written without a sync service, so it is never tracked for sync, and any
        /// failure is silently dropped.
        /// </summary>
        public static void SetUser(string key, string value)
        {
            try { Write(UserKey(key), value, null); }
            catch { }
        }

        /// <summary>الأعمدة المختارة (مفتاح ← ظاهر) بترتيبها، نصاً للحفظ.</summary>
        public static string Serialize(Dictionary<string, bool> selection)
            => JsonSerializer.Serialize(selection ?? new Dictionary<string, bool>());

        /// <summary>التخطيط الفعلي: تخطيط المستخدم إن وُجد، وإلا تخطيط الشركة، وإلا فارغ.</summary>
        public static Dictionary<string, bool> Effective(string key)
        {
            // Case-insensitive keys, so column keys that differ only in case collapse into one
            // entry. The user value wins whenever it is non-null, even if it is empty: a user
            // payload of "{}" yields an empty layout, not the company one. Only a missing or
            // soft-deleted user row falls through to the company row.
            var result = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            string raw = GetUser(key) ?? GetCompany(key);
            if (string.IsNullOrWhiteSpace(raw)) return result;
            try
            {
                // Malformed JSON throws from Parse and is caught below, which leaves an empty
                // result. Properties whose value is not true or false are skipped.
                using var doc = JsonDocument.Parse(raw);
                foreach (var p in doc.RootElement.EnumerateObject())
                    if (p.Value.ValueKind == JsonValueKind.True || p.Value.ValueKind == JsonValueKind.False)
                        result[p.Name] = p.Value.GetBoolean();
            }
            catch { }
            return result;
        }

        /// <summary>
        /// For key "grid" and user code 7 this gives "grid@u7".
        /// </summary>
        private static string UserKey(string key) => key + "@u" + App.UserCode;

        private static string Read(string key)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 payload FROM ui_layouts WHERE layout_key = @k AND ISNULL(is_deleted, 0) = 0",
                    new SqlParameter("@k", key));
                if (dt.Rows.Count == 0 || dt.Rows[0]["payload"] == DBNull.Value) return null;
                return dt.Rows[0]["payload"].ToString();
            }
            catch { return null; }
        }

        /// <summary>
        /// A null value marks the row deleted instead of removing it, so the deletion can travel
        /// through sync like any other change.
        /// </summary>
        private static void Write(string key, string value, SyncService sync)
        {
            bool deleted = value == null;
            // This existence check ignores is_deleted, so a soft-deleted key is revived by the
            // UPDATE and no duplicate row is inserted.
            bool exists = DatabaseHelper.ExecuteQuery(
                "SELECT TOP 1 Id FROM ui_layouts WHERE layout_key = @k",
                new SqlParameter("@k", key)).Rows.Count > 0;
            // Deleting a key that was never stored does nothing and sends no sync record.
            if (deleted && !exists) return;

            if (exists)
                DatabaseHelper.ExecuteNonQuery(
                    "UPDATE ui_layouts SET payload = @v, is_deleted = @d, pc_nm = @pc WHERE layout_key = @k",
                    new SqlParameter("@v", (object)value ?? DBNull.Value), new SqlParameter("@d", deleted),
                    new SqlParameter("@pc", Environment.MachineName), new SqlParameter("@k", key));
            else
                DatabaseHelper.ExecuteNonQuery(
                    @"INSERT INTO ui_layouts (layout_key, payload, is_deleted, company_id, Iding, pc_nm)
                      VALUES (@k, @v, 0, @c, @u, @pc)",
                    new SqlParameter("@k", key), new SqlParameter("@v", value),
                    new SqlParameter("@c", App.CompanyId), new SqlParameter("@u", App.UserCode),
                    new SqlParameter("@pc", Environment.MachineName));

            // The tracked row holds only key, payload and the delete flag, with 0 passed as the
            // id. On update the same object is given as both the old and the new image.
            if (sync != null)
            {
                var row = new { layout_key = key, payload = value, is_deleted = deleted };
                if (exists) sync.TrackUpdate(Table, 0, row, row);
                else sync.TrackInsert(Table, 0, row);
            }
        }
    }
}

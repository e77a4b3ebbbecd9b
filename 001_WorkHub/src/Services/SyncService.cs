/*
 * Records local row changes in the local_change table and drives their upload. Each TrackInsert,
 * TrackUpdate or TrackDelete call writes one unsynced row (is_synced '0') and then restarts a
 * shared 3-second timer whose expiry calls SyncEngine.Instance.PushNow. The queue is read
 * oldest-first through GetPendingChanges, and rows are flagged afterwards with MarkAsSynced or
 * MarkAsFailed; a run can be bracketed by StartSyncLog and EndSyncLog, which open and close one
 * sync_log row by its Id. Configuration comes from sync_config, and two cleanup methods trim
 * synced changes and old logs by age. Database work opens a fresh connection per call from the
 * stored connection string, except LogSyncFailure, which goes through RawDb.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    /// <summary>
    /// Syncs local changes to cloud server
    /// Local → Server Push Service
    /// </summary>
    public class SyncService
    {
        /// <summary>
        /// Used for every per-call SqlConnection in this class; LogSyncFailure and the static push
        /// timer do not use it.
        /// </summary>
        private readonly string _connectionString;

        public SyncService(string connectionString)
        {
            _connectionString = connectionString;
        }

        #region Change Tracking

        /// <summary>
        /// Track a local change
        /// </summary>
        public void TrackChange(
            string tableName,
            int recordId,
            string actionType, // INSERT, UPDATE, DELETE
            object oldData = null,
            object newData = null)
        {
            // Any failure here, whether in the insert, in JSON serialization or in reading
            // App.UserCode, is caught and written through LogSyncFailure, so callers never get an
            // exception from tracking.
            try
            {
                // change_date comes from the server clock through GETDATE(), and new rows start
                // unsynced as the string '0', matching the '0'/'1' string comparisons used by the
                // queue and mark methods.
                string query = @"
                    INSERT INTO local_change 
                    (table_name, record_id, action_type, change_date, old_data, new_data, 
                     is_synced, user_code, pc_nm)
                    VALUES 
                    (@table_name, @record_id, @action_type, GETDATE(), @old_data, @new_data, 
                     '0', @user_code, @pc_nm)";

                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@table_name", tableName);
                        cmd.Parameters.AddWithValue("@record_id", recordId);
                        cmd.Parameters.AddWithValue("@action_type", actionType);
                        // old_data is always stored as NULL and only newData is serialized, which
                        // is why TrackDelete passes the deleted data in the newData slot.
                        cmd.Parameters.AddWithValue("@old_data", DBNull.Value);
                        // newData is serialized with System.Text.Json default options, so an
                        // anonymous object such as { new_pct = 75 } is stored as {"new_pct":75}; a
                        // null newData becomes a database NULL.
                        cmd.Parameters.AddWithValue("@new_data", 
                            newData != null ? System.Text.Json.JsonSerializer.Serialize(newData) : (object)DBNull.Value);
                        cmd.Parameters.AddWithValue("@user_code", App.UserCode);
                        // Tags the row with the workstation that made the change, alongside the
                        // signed-in user code.
                        cmd.Parameters.AddWithValue("@pc_nm", Environment.MachineName);

                        cmd.ExecuteNonQuery();
                    }
                }

                // Best-effort fine-grain audit log (silent on failure — never breaks the op).
                try { ActivityLog.TryLog(tableName, actionType, recordId, newData ?? oldData); }
                catch { /* audit must never break the operation */ }
            }
            catch (Exception ex)
            {
                // Route through the sync error log so a failed local insert is visible instead of silent.
                LogSyncFailure("TrackChange:" + tableName + ":" + actionType, ex.Message);
            }
        }

        /// <summary>
        /// Record a sync/connection failure into sync_log (status=ERROR).
        /// </summary>
        public static void LogSyncFailure(string source, string message)
        {
            try
            {
                // Single quotes are doubled because the text is spliced into an N'...' literal
                // instead of being passed as a parameter; the message is then cut to its first 450
                // characters.
                string m = (message ?? string.Empty).Replace("'", "''");
                if (m.Length > 450) m = m.Substring(0, 450);
                // The source is cut to 40 characters after escaping; for example
                // 'TrackChange:project_tasks:UPDATE' is 32 characters and fits whole, while a
                // longer table name would lose its action suffix.
                string s = (source ?? string.Empty).Replace("'", "''");
                if (s.Length > 40) s = s.Substring(0, 40);
                // The row is written already closed, with start and end both GETDATE(), status
                // ERROR and error_count 1, and its message reads like '[source] message'. Going
                // through RawDb is what lets this static method run without an instance connection
                // string.
                RawDb.ExecuteNonQuery(
                    $@"INSERT INTO sync_log (sync_start, sync_end, sync_type, direction, status, error_count, error_message, user_code, pc_nm)
                       VALUES (GETDATE(), GETDATE(), 'TRACK', 'LOCAL', 'ERROR', 1, N'[{s}] {m}', {App.UserCode}, N'{Environment.MachineName}')");
            }
            catch { /* logging must never throw */ }
        }

        /// <summary>
        /// Track INSERT operation
        /// </summary>
        public void TrackInsert(string tableName, int recordId, object newData)
        {
            // TrackChange swallows its own failures, so the push is still scheduled even when the
            // local insert failed.
            TrackChange(tableName, recordId, "INSERT", null, newData);
            SchedulePush(); // 3s debounce coalesces batches into one push
        }

        /// <summary>
        /// Track UPDATE operation
        /// </summary>
        public void TrackUpdate(string tableName, int recordId, object oldData, object newData)
        {
            TrackChange(tableName, recordId, "UPDATE", oldData, newData);
            SchedulePush();
        }

        /// <summary>
        /// Track DELETE operation
        /// </summary>
        public void TrackDelete(string tableName, int recordId, object oldData)
        {
            // oldData goes in both slots because TrackChange serializes only the new_data column,
            // so the deleted record's content still lands in local_change.
            TrackChange(tableName, recordId, "DELETE", oldData, oldData);
            SchedulePush();
        }

        /// <summary>
        /// Static, so every SyncService instance shares one debounce window and one pending push.
        /// </summary>
        static System.Timers.Timer _pushTimer;

        /// <summary>
        /// Debounced (3s) push so a batch of changes costs ONE push.
        /// </summary>
        private void SchedulePush()
        {
            // Stopping the previous timer before replacing it is what debounces: five changes
            // tracked one second apart give a single push about three seconds after the fifth, not
            // five pushes.
            _pushTimer?.Stop();
            // AutoReset false makes each timer fire once and then stay idle until the next change
            // replaces it.
            _pushTimer = new System.Timers.Timer(3000) { AutoReset = false };
            // Elapsed runs on a thread-pool thread, and an async lambda on an event handler is
            // async void, so an exception escaping it would be raised on the thread pool; the
            // catch keeps PushNow failures from getting that far.
            _pushTimer.Elapsed += async (s, e) =>
            {
                try { await Work_Hub.Helpers.SyncEngine.Instance.PushNow(); }
                catch { /* never break the UI */ }
            };
            _pushTimer.Start();
        }

        #endregion

        #region Sync Queue

        /// <summary>
        /// Get pending changes to sync
        /// </summary>
        public DataTable GetPendingChanges()
        {
            // Oldest first, so changes replay in the order they were made; rows marked failed keep
            // is_synced '0' and are returned again on every read.
            string query = @"
                SELECT * FROM local_change 
                WHERE is_synced = '0' 
                ORDER BY change_date ASC";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var adapter = new SqlDataAdapter(query, conn))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Get pending changes for specific table
        /// </summary>
        public DataTable GetPendingChanges(string tableName)
        {
            // Same unsynced filter and oldest-first order as the unfiltered overload, limited to
            // one table_name.
            string query = @"
                SELECT * FROM local_change 
                WHERE is_synced = '0' AND table_name = @table_name
                ORDER BY change_date ASC";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@table_name", tableName);
                    using (var adapter = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        adapter.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// Get count of pending changes
        /// </summary>
        public int GetPendingCount()
        {
            string query = "SELECT COUNT(*) FROM local_change WHERE is_synced = '0'";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    // COUNT(*) always yields a row, so an empty queue returns 0 rather than null.
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        #endregion

        #region Mark Synced

        /// <summary>
        /// Mark a change as synced
        /// </summary>
        public void MarkAsSynced(int changeId)
        {
            // Clearing sync_error means a row that failed earlier and later succeeded carries no
            // stale error text.
            string query = @"
                UPDATE local_change 
                SET is_synced = '1', sync_date = GETDATE(), sync_error = NULL
                WHERE Id = @id";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@id", changeId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Mark a change as failed
        /// </summary>
        public void MarkAsFailed(int changeId, string errorMessage)
        {
            // is_synced stays '0', so a failed row remains in the pending queue; retry_count grows
            // by one per call, so three failed pushes starting from 0 leave it at 3.
            string query = @"
                UPDATE local_change 
                SET sync_error = @error, retry_count = retry_count + 1
                WHERE Id = @id";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@id", changeId);
                    cmd.Parameters.AddWithValue("@error", errorMessage);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Mark all as synced (after full sync)
        /// </summary>
        public void MarkAllAsSynced()
        {
            // Flags every unsynced row across all tables at once, and unlike MarkAsSynced it
            // leaves sync_error untouched.
            string query = @"
                UPDATE local_change 
                SET is_synced = '1', sync_date = GETDATE()
                WHERE is_synced = '0'";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Sync Log

        /// <summary>
        /// Start a new sync session
        /// </summary>
        public int StartSyncLog(string syncType, string direction)
        {
            // OUTPUT INSERTED.Id returns the new identity in the same statement; the caller keeps
            // it for EndSyncLog. The row starts as RUNNING with no sync_end.
            string query = @"
                INSERT INTO sync_log 
                (sync_start, sync_type, direction, status, user_code, pc_nm)
                OUTPUT INSERTED.Id
                VALUES 
                (GETDATE(), @sync_type, @direction, 'RUNNING', @user_code, @pc_nm)";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@sync_type", syncType);
                    cmd.Parameters.AddWithValue("@direction", direction);
                    cmd.Parameters.AddWithValue("@user_code", App.UserCode);
                    cmd.Parameters.AddWithValue("@pc_nm", Environment.MachineName);

                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// End sync session
        /// </summary>
        public void EndSyncLog(int logId, string status, int totalRecords, int successCount, int errorCount, string errorMessage = null)
        {
            // Overwrites the counts instead of adding to them, so call it once per session with
            // the final totals; an unknown logId matches no row and raises no error.
            string query = @"
                UPDATE sync_log 
                SET sync_end = GETDATE(), 
                    status = @status, 
                    total_records = @total,
                    success_count = @success,
                    error_count = @errors,
                    error_message = @error_msg
                WHERE Id = @id";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@id", logId);
                    cmd.Parameters.AddWithValue("@status", status);
                    cmd.Parameters.AddWithValue("@total", totalRecords);
                    cmd.Parameters.AddWithValue("@success", successCount);
                    cmd.Parameters.AddWithValue("@errors", errorCount);
                    cmd.Parameters.AddWithValue("@error_msg", errorMessage ?? (object)DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Get sync configuration value
        /// </summary>
        public string GetConfig(string key)
        {
            // A missing key, an inactive key, a missing table and a connection failure all return
            // an empty string, so callers cannot tell these cases apart.
            try
            {
                string query = "SELECT config_value FROM sync_config WHERE config_key = @key AND is_active = '1'";

                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@key", key);
                        var result = cmd.ExecuteScalar();
                        return result?.ToString() ?? "";
                    }
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Set sync configuration value
        /// </summary>
        public void SetConfig(string key, string value)
        {
            // Only updates an existing key; a key not yet present in sync_config is not created,
            // and no error is raised.
            string query = @"
                UPDATE sync_config 
                SET config_value = @value, last_updated = GETDATE()
                WHERE config_key = @key";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@key", key);
                    cmd.Parameters.AddWithValue("@value", value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Check if sync is enabled
        /// </summary>
        public bool IsSyncEnabled()
        {
            // Needs an exact "1": values such as "true" or " 1", or a failed read, all count as
            // disabled.
            return GetConfig("SYNC_ENABLED") == "1";
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Clean up old synced changes (older than X days)
        /// </summary>
        public void CleanupOldChanges(int daysToKeep = 30)
        {
            // Only synced rows older than the cutoff are deleted, and pending or failed rows are
            // kept whatever their age; with the default of 30, a row synced 31 days ago is
            // removed.
            string query = @"
                DELETE FROM local_change 
                WHERE is_synced = '1' 
                AND sync_date < DATEADD(DAY, -@days, GETDATE())";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@days", daysToKeep);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Clean up old sync logs
        /// </summary>
        public void CleanupOldLogs(int daysToKeep = 90)
        {
            // Age is measured from sync_start, so a session still marked RUNNING past the cutoff
            // is deleted too; the default keeps 90 days.
            string query = @"
                DELETE FROM sync_log 
                WHERE sync_start < DATEADD(DAY, -@days, GETDATE())";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@days", daysToKeep);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Check if sync tracking tables exist
        /// </summary>
        public bool IsTrackingEnabled()
        {
            try
            {
                // Looks for a user table (xtype 'U') named local_change in the sysobjects catalog;
                // any exception, such as no connection, reports false.
                string query = @"SELECT COUNT(*) FROM sysobjects WHERE name='local_change' AND xtype='U'";
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(query, conn))
                    {
                        return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}

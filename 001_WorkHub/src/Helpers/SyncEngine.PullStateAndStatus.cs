/*
 * Tracks per-table pull watermarks and one-time marker rows in the local sync_status table, and
 * offers manual pull entry points that take the sync guard, ensure the server schema, call
 * PullServerChanges and release the guard in a finally block. sync_status serves as both the
 * watermark store and a flag store: ordinary rows are keyed by table name, and flag rows use names
 * starting with "__". The rest keeps pending and failed counts of local_change rows, builds
 * server-side maintenance SQL for heartbeat gaps and unique constraints, and supplies logging, SQL
 * quoting and device-id helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Work_Hub.Services;

namespace Work_Hub.Helpers;

public partial class SyncEngine : IDisposable
{
    private int _pushBatchSize = 32;
    /// <summary>
    /// Filled only through MarkTableNoUpsert, which logs a fallback to DELETE+INSERT for tables
    /// with no matching unique constraint; the comparer makes "Employees" and "employees" the same
    /// entry.
    /// </summary>
    private readonly HashSet<string> _noUpsertTables = new(StringComparer.OrdinalIgnoreCase);
    private DateTime _lastHeartbeatScan = DateTime.MinValue;
    /// <summary>
    /// RequestFullScan sets this back to MinValue, the same value it starts with.
    /// </summary>
    private DateTime _lastFullScan = DateTime.MinValue;
    private DateTime _lastFailedReset = DateTime.MinValue;
    public DateTime LastSyncTime { get; private set; } = DateTime.MinValue;
    /// <summary>
    /// A single-slot semaphore, so at most one holder at a time.
    /// </summary>
    private readonly SemaphoreSlim _pgSchemaLock = new SemaphoreSlim(1, 1);
    private DateTime _lastAttSanitize = DateTime.MinValue;
    private DateTime _lastOtAutoApprove = DateTime.MinValue;
    private DateTime _lastOtAutoCalc = DateTime.MinValue;
    private DateTime _lastOtDedupe = DateTime.MinValue;
    private DateTime _lastOtPricing = DateTime.MinValue;
    internal string LastOtPricingError { get; private set; } = "";
    /// <summary>
    /// Holds "table|where" keys so LogAdminShieldOnce writes each pair to the log only once for the
    /// life of this engine.
    /// </summary>
    private readonly HashSet<string> _adminShieldLogged = new(StringComparer.OrdinalIgnoreCase);

        #region Server Change Tracking Helpers
        /// <summary>
        /// The stored text is cast to datetime and reformatted as 'yyyy-MM-dd HH:mm:ss'. Rows with
        /// an empty value are filtered out, so a watermark cleared by ResetPullWatermark yields
        /// null. A stored value that fails TRY_CAST still returns a row, and DBNull's ToString
        /// gives an empty string rather than null.
        /// </summary>
        private string GetLastPullTimestamp(string tableName)
        {
            try
            {
                var table = RawDb.ExecuteQuery($"SELECT FORMAT(TRY_CAST(last_server_timestamp AS datetime), 'yyyy-MM-dd HH:mm:ss') AS last_server_timestamp  FROM sync_status WHERE table_name = N'{SafeLocal(tableName)}' and last_server_timestamp<>'' ");
                if (table.Rows.Count > 0)
                    return table.Rows[0]["last_server_timestamp"]?.ToString();
            }
            catch { }
            return null; // null = full pull
        }

        /// <summary>
        /// Updates the existing row or inserts one with rows_synced 0, using the server-local
        /// GETDATE. Errors are swallowed, so a failed save leaves the previous watermark in place
        /// for the next pull.
        /// </summary>
        private void SaveLastPullTimestamp(string tableName, string timestamp)
        {
            try
            {
                RawDb.ExecuteNonQuery($@"
IF EXISTS (SELECT 1 FROM sync_status WHERE table_name = N'{SafeLocal(tableName)}')
    UPDATE sync_status SET last_sync_at = GETDATE(), last_server_timestamp = N'{SafeLocal(timestamp)}'
    WHERE table_name = N'{SafeLocal(tableName)}'
ELSE
    INSERT INTO sync_status (table_name, last_sync_at, last_server_timestamp, rows_synced)
    VALUES (N'{SafeLocal(tableName)}', GETDATE(), N'{SafeLocal(timestamp)}', 0)");
            }
            catch { }
        }

        /// <summary>إعادة سحب ملء لجدول معيّن — للتطهير بعد اكتشاف بيانات فاسدة محلية</summary>
        public void ResetPullWatermark(string tableName)
        {
            try
            {
                // An empty value is exactly what GetLastPullTimestamp filters out, so the next
                // pull of this table is a full one. If the table has no row yet, nothing changes,
                // and that case already reads as null.
                RawDb.ExecuteNonQuery(
                    $"UPDATE sync_status SET last_server_timestamp = '' WHERE table_name = N'{SafeLocal(tableName)}'");
            }
            catch { }
        }

        /// <summary>يطلب من دورة السحب التالية إجراء فحص كامل — لالتقاط الحذف</summary>
        public void RequestFullScan()
        {
            _lastFullScan = DateTime.MinValue;
        }

        /// <summary>سحب فوري من السيرفر (للتشخيص) — يتحقق من الاتصال قبل إرجاع النتيجة</summary>
        public async Task<bool> ForcePullAsync()
        {
            // With no company selected there is nothing to pull, and the status is left untouched.
            if (App.CompanyId <= 0) return false;
            // When another sync already holds the guard, this returns false without setting any
            // status.
            if (!TryEnterSync()) return false;
            SetStatus(SyncStatus.Syncing);
            try
            {
                if (string.IsNullOrEmpty(_deviceId)) _deviceId = GetDeviceId();
                // The schema check runs before the pull; passing null asks PullServerChanges for
                // every table, unlike PullTablesAsync, which passes a filter set.
                await EnsurePgSchemaOnceAsync();
                var pullSuccess = await PullServerChanges(null);
                // This records the time of the attempt, whether or not the pull succeeded.
                LastSyncTime = DateTime.Now;
                SetStatus(pullSuccess ? SyncStatus.Connected : SyncStatus.Disconnected);
                return pullSuccess;
            }
            catch (Exception ex)
            {
                // The exception message goes to OnSyncError, and the finally block below releases
                // the guard on every path.
                OnSyncError?.Invoke(ex.Message);
                SetStatus(SyncStatus.Error);
                return false;
            }
            finally { ExitSync(); }
        }

        /// <summary>
        /// سحب فوري لجداول محدّدة فقط، بدون تشغيل PullServerChanges كاملة.
        /// </summary>
        public async Task<bool> PullTablesAsync(params string[] tables)
        {
            // Unlike ForcePullAsync, this never calls SetStatus, and any exception becomes a plain
            // false.
            if (App.CompanyId <= 0 || tables == null || tables.Length == 0) return false;
            if (!TryEnterSync()) return false;
            try
            {
                if (string.IsNullOrEmpty(_deviceId)) _deviceId = GetDeviceId();
                await EnsurePgSchemaOnceAsync();
                var tableSet = new HashSet<string>(tables, StringComparer.OrdinalIgnoreCase);
                return await PullServerChanges(tableSet);
            }
            catch { return false; }
            finally { ExitSync(); }
        }

        /// <summary>مرة واحدة فقط: يعيد رفع صف الإعدادات الوحيد لكل جدول إعدادات غائب صفّه عن السيرفر.</summary>
        private async Task RepushSingleRowSettingsOnceAsync()
        {
            // Once the marker row below exists, this method returns at once on every later call.
            int already = RawDb.ExecuteScalar<int>("SELECT COUNT(*) FROM sync_status WHERE table_name = N'__repush_single_row_v1'");
            if (already > 0) return;

            int cc = App.CompanyId;
            if (cc <= 0) return;

            var singleRowTables = new[] { "regional_settings", "email_settings", "company_branding", "attendance_liveness_settings", "sd_settings" };
            foreach (var tbl in singleRowTables)
            {
                var def = GetSyncTables().FirstOrDefault(d => d.TableName.Equals(tbl, StringComparison.OrdinalIgnoreCase));
                if (def == null) continue;
                int localCount;
                // A table missing locally throws here and is skipped.
                try { localCount = RawDb.ExecuteScalar<int>($"SELECT COUNT(*) FROM [{tbl}]"); }
                catch { continue; }
                // Only tables with exactly one local row qualify; zero or several rows are left
                // alone.
                if (localCount != 1) continue;
                // does the server already have a row for this company?
                var (cok, crows, _) = await ServerSyncHelper.QueryFromServerAsync(
                    $"SELECT COUNT(*)::text FROM {tbl} WHERE company_code::text = '{cc}'", 1);
                // Returns before the marker is written, so the whole check runs again on a later
                // call.
                if (!cok) return; // server unreachable — next startup will retry
                // A null or empty result is read as "0", which means a row is missing and gets
                // pushed.
                var srv = (crows != null && crows.Count > 0)
                    ? (crows[0].GetValueOrDefault("f1", "0") ?? "0")
                    : "0";
                // A count other than zero means the server already holds the company's row.
                if (srv.Trim() != "0") continue;
                // server is missing the row — hand it back
                var (pushed, failed) = await ForcePushTableAsync(tbl, null, null);
                LogSync("SingleRowRepush", $"{tbl}: رُفع صف الإعدادات الغائب عن السيرفر (✅ {pushed} ❌ {failed})", "INFO");
                // A failed push also stops before the marker is written, so the remaining tables
                // and this one are retried later.
                if (failed > 0) return; // next startup will retry
            }
            // The marker is written only after the loop finishes without an early return; IF NOT
            // EXISTS keeps it to a single row.
            RawDb.ExecuteNonQuery("\nIF NOT EXISTS (SELECT 1 FROM sync_status WHERE table_name = N'__repush_single_row_v1')\n    INSERT INTO sync_status (table_name, last_sync_at, last_server_timestamp, rows_synced)\n    VALUES (N'__repush_single_row_v1', GETDATE(), '', 0)");
        }

        /// <summary>مرة واحدة فقط: إعادة سحب كاملة لجدولي خطة القوى العاملة وإسنادها.</summary>
        private void RepullDecimalFixOnce()
        {
            // Clearing the two watermarks makes the next pull of these tables a full one. The
            // marker row then stops this from repeating.
            if (RawDb.ExecuteScalar<int>("SELECT COUNT(*) FROM sync_status WHERE table_name = N'__repull_decimal_fix_v1'") > 0)
                return;
            foreach (var tbl in new[] { "project_manpower_plan", "project_manpower_assign" })
                ResetPullWatermark(tbl);
            RawDb.ExecuteNonQuery("\nIF NOT EXISTS (SELECT 1 FROM sync_status WHERE table_name = N'__repull_decimal_fix_v1')\n    INSERT INTO sync_status (table_name, last_sync_at, last_server_timestamp, rows_synced)\n    VALUES (N'__repull_decimal_fix_v1', GETDATE(), '', 0)");
        }

        #endregion

        /// <summary>يضع علامة أن سحباً أولياً معلّق على هذه القاعدة.</summary>
        public static void MarkInitialPullPending()
        {
            // The flag is a sync_status row with a reserved name; IF NOT EXISTS makes repeated
            // calls harmless.
            try { RawDb.ExecuteNonQuery("\nIF NOT EXISTS (SELECT 1 FROM sync_status WHERE table_name = N'__initial_pull_pending')\n    INSERT INTO sync_status (table_name, last_sync_at, last_server_timestamp, rows_synced)\n    VALUES (N'__initial_pull_pending', GETDATE(), '', 0)"); } catch { }
        }

        /// <summary>يمسح علامة السحب الأولي المعلّق.</summary>
        public static void ClearInitialPullPending()
        {
            try { RawDb.ExecuteNonQuery("DELETE FROM sync_status WHERE table_name = N'__initial_pull_pending'"); } catch { }
        }

        public static bool IsInitialPullPending()
        {
            try
            {
                // Reads the flag row's count; any error reads as not pending.
                var t = RawDb.ExecuteQuery("SELECT COUNT(*) FROM sync_status WHERE table_name = N'__initial_pull_pending'");
                return t.Rows.Count > 0 && Convert.ToInt32(t.Rows[0][0]) > 0;
            }
            catch { return false; }
        }

        #region Private Methods
        private void SetStatus(SyncStatus status)
        {
            // The handler runs synchronously on the calling thread, after CurrentStatus has been
            // updated.
            CurrentStatus = status;
            OnStatusChanged?.Invoke(status);
        }

        private void UpdatePendingCount()
        {
            try
            {
                // الفاشلة نهائياً (retry_count >= 5) لا تُحسب ضمن المعلّقة
                var table = RawDb.ExecuteQuery(@"
                    SELECT SUM(CASE WHEN retry_count < 5 THEN 1 ELSE 0 END) AS pending,
                           SUM(CASE WHEN retry_count >= 5 THEN 1 ELSE 0 END) AS failed
                    FROM local_change WHERE is_synced = '0'");
                int pending = 0, failed = 0;
                if (table.Rows.Count > 0)
                {
                    pending = table.Rows[0]["pending"] != DBNull.Value ? Convert.ToInt32(table.Rows[0]["pending"]) : 0;
                    failed = table.Rows[0]["failed"] != DBNull.Value ? Convert.ToInt32(table.Rows[0]["failed"]) : 0;
                }
                PendingCount = pending;
                // The pending event fires on every call, even when the count is unchanged.
                OnPendingCountChanged?.Invoke(PendingCount);

                // The failed event and the warning fire only when the count changes, and the
                // warning only when it is above zero.
                if (failed != FailedCount)
                {
                    FailedCount = failed;
                    OnFailedCountChanged?.Invoke(failed);
                    if (failed > 0)
                        OnSyncError?.Invoke($"⚠️ {failed} تغيير فشل رفعه نهائياً — افتح شاشة المزامنة اليدوية للتفاصيل وإعادة المحاولة");
                }
            }
            catch { }
        }

        /// <summary>عدد التغييرات العالقة بعد 5 محاولات رفع فاشلة</summary>
        public int FailedCount { get; private set; }
        public event Action<int> OnFailedCountChanged;

        /// <summary>يعيد ضبط عدّاد المحاولات للتغييرات الفاشلة نهائياً ويعيد عددها</summary>
        public int ResetFailedChanges()
        {
            try
            {
                // The rows are counted before the reset, because afterwards they no longer match
                // retry_count >= 5.
                var reset = RawDb.ExecuteQuery("SELECT COUNT(*) FROM local_change WHERE is_synced = '0' AND retry_count >= 5");
                var count = reset.Rows.Count > 0 ? Convert.ToInt32(reset.Rows[0][0]) : 0;
                if (count > 0)
                    RawDb.ExecuteNonQuery("UPDATE local_change SET retry_count = 0 WHERE is_synced = '0' AND retry_count >= 5");
                // Refreshes both counts and raises their events.
                UpdatePendingCount();
                return count;
            }
            catch { return 0; }
        }
        #endregion

        private async Task DetectHeartbeatGapsAsync()
        {
            int cc = App.CompanyId;
            if (cc <= 0) return;
            // Runs one server batch that records a NoHeartbeat gap for each employee whose
            // liveness job and company settings are enabled and whose last beat is older than the
            // platform threshold: 30 minutes for iOS and 15 otherwise, with a null platform
            // counted as Android. NOT EXISTS keeps one gap for each silence. Example: an Android
            // beat at 10:00 and a scan at 10:20 insert a gap of 20 minutes started at 10:00; a
            // scan at 10:25 finds that gap (started_at >= last_beat_at) and adds none. gap_code is
            // 'HB', a 12-digit timestamp and the last 4 characters of the employee code, cut to 20
            // characters. The appended SignalUpsertSql runs in the same batch.
            var (ok, err) = await ServerSyncHelper.ExecuteOnServerAsync($@"
INSERT INTO attendance_presence_gap
    (company_code, gap_code, emp_code, job_title_id, gap_date, started_at, minutes, trigger_rule,
     last_lat, last_lng, last_distance_m, battery_pct_at_last_beat, device_platform, was_rebooted,
     alerts_sent, response_status, review_status, deducted_minutes, notes,
     is_deleted, modified_at, modified_by_device)
SELECT
    ps.company_code,
    LEFT('HB' || to_char(NOW(), 'YYMMDDHH24MISS') || RIGHT(ps.emp_code, 4), 20),
    ps.emp_code,
    e.job_title_id,
    CURRENT_DATE,
    ps.last_beat_at,
    FLOOR(EXTRACT(EPOCH FROM (NOW() - ps.last_beat_at)) / 60),
    'NoHeartbeat',
    ps.last_lat, ps.last_lng, COALESCE(ps.last_distance_m, 0),
    ps.battery_pct, ps.device_platform, FALSE,
    0, 'Missed', 'Pending', 0,
    'انقطعت النبضة — التطبيق توقف أو أُغلق قسرياً',
    FALSE, NOW(), '{_deviceId}'
FROM emp_presence_state ps
JOIN employees e
     ON e.emp_code = ps.emp_code AND e.company_code = ps.company_code
JOIN attendance_liveness_job j
     ON j.job_title_id = e.job_title_id AND j.company_code = ps.company_code
    AND COALESCE(j.is_deleted, FALSE) = FALSE AND COALESCE(j.is_enabled, FALSE) = TRUE
JOIN attendance_liveness_settings s
     ON s.company_code = ps.company_code
    AND COALESCE(s.is_deleted, FALSE) = FALSE
    AND COALESCE(s.is_enabled, FALSE) = TRUE
    AND COALESCE(s.rule_heartbeat_enabled, TRUE) = TRUE
WHERE ps.company_code = '{cc}'
  AND COALESCE(ps.is_deleted, FALSE) = FALSE
  AND ps.last_beat_at IS NOT NULL
  AND ps.last_beat_at < NOW() - (CASE WHEN LOWER(COALESCE(ps.device_platform, 'android')) LIKE 'ios%'
                                      THEN COALESCE(s.gap_threshold_ios_minutes, 30)
                                      ELSE COALESCE(s.gap_threshold_android_minutes, 15) END) * INTERVAL '1 minute'
  AND NOT EXISTS (
        SELECT 1 FROM attendance_presence_gap g
        WHERE g.company_code = ps.company_code
          AND g.emp_code = ps.emp_code
          AND g.trigger_rule = 'NoHeartbeat'
          AND COALESCE(g.is_deleted, FALSE) = FALSE
          AND g.started_at >= ps.last_beat_at
  ); {SignalUpsertSql(cc, "attendance_presence_gap")}");
            // Failures are logged only when the server returned a non-blank message.
            if (!ok && !string.IsNullOrWhiteSpace(err)) LogSync("HeartbeatScan", err, "ERROR");
        }

        /// <summary>
        /// يبني أوامر السيرفر التي تُسقط القيود الفريدة التي لا تشمل company_code وتضيف قيداً فريداً على
        /// (company_code + مفاتيح الجدول)، مع إشارة في sync_signal عند وجود تكرار أو فشل.</summary>
        private List<string> BuildUniqueConstraintStatements()
        {
            // Produces two DO blocks for each table that has key columns: the first drops older
            // unique constraints, the second adds the company-scoped one.
            var list = new List<string>();
            foreach (var def in GetSyncTables())
            {
                if (def.KeyColumns == null || def.KeyColumns.Length == 0) continue;
                var table = def.TableName;
                if (string.IsNullOrWhiteSpace(table)) continue;
                // company_code always comes first. The keys are trimmed, lowercased and
                // deduplicated, so {"Emp_Code", "company_code"} gives [company_code, emp_code].
                var keyCols = new List<string> { "company_code" };
                foreach (var k in def.KeyColumns)
                {
                    var c = (k ?? "").Trim().ToLowerInvariant();
                    if (c.Length > 0 && !keyCols.Contains(c)) keyCols.Add(c);
                }
                // The list is sorted ordinally to match the server's array_agg ORDER BY ...
                // COLLATE "C", so the array comparisons below see identical orderings.
                string litList = string.Join(", ", keyCols.OrderBy(c => c, StringComparer.Ordinal).Select(c => "'" + c + "'"));

                // (أ) إسقاط كل قيد فريد لا يشمل company_code وأعمدته كلها ضمن المفاتيح
                list.Add($@"DO $$
DECLARE r record;
BEGIN
  IF to_regclass('{table}') IS NULL THEN RETURN; END IF;
  FOR r IN
    SELECT c.conname AS nm,
           (SELECT array_agg(a.attname::text ORDER BY a.attname::text COLLATE ""C"")
              FROM unnest(c.conkey) k(n)
              JOIN pg_attribute a ON a.attrelid = c.conrelid AND a.attnum = k.n) AS cols
      FROM pg_constraint c WHERE c.conrelid = '{table}'::regclass AND c.contype = 'u'
  LOOP
    IF r.cols IS NOT NULL AND NOT ('company_code' = ANY(r.cols))
       AND r.cols <@ ARRAY[{litList}]::text[] THEN
      BEGIN
        EXECUTE format('ALTER TABLE {table} DROP CONSTRAINT %I', r.nm);
        INSERT INTO sync_signal (company_code, table_name, modified_at, modified_by_device)
        VALUES ('0', left('!dropuq_{table}', 64), NOW(), left(r.nm, 64))
        ON CONFLICT (company_code, table_name) DO UPDATE SET modified_at = NOW(), modified_by_device = EXCLUDED.modified_by_device;
      EXCEPTION WHEN others THEN NULL;
      END;
    END IF;
  END LOOP;
END $$;");

                // (ب) إضافة القيد الفريد إن لم يوجد قيد مطابق، وتسجيل إشارة عند وجود صفوف مكررة أو فشل الإضافة
                string colsEcho = string.Join(", ", keyCols);
                // Does nothing if a constraint with exactly these columns exists. If duplicate key
                // groups exist, it records 'dups=' plus their count and skips the ADD, since
                // adding would fail. Any other error records 'err=' plus the SQLSTATE under '!uq_'
                // plus the table name.
                list.Add($@"DO $$
DECLARE v_dups bigint;
BEGIN
  IF to_regclass('{table}') IS NULL THEN RETURN; END IF;
  IF EXISTS (SELECT 1 FROM pg_constraint c WHERE c.conrelid = '{table}'::regclass AND c.contype = 'u'
             AND (SELECT array_agg(a.attname::text ORDER BY a.attname::text COLLATE ""C"")
                    FROM unnest(c.conkey) k(n)
                    JOIN pg_attribute a ON a.attrelid = c.conrelid AND a.attnum = k.n)
                 = ARRAY[{litList}]::text[]) THEN RETURN; END IF;
  EXECUTE 'SELECT count(*) FROM (SELECT 1 FROM {table} GROUP BY {colsEcho} HAVING count(*) > 1) d' INTO v_dups;
  IF v_dups > 0 THEN
    INSERT INTO sync_signal (company_code, table_name, modified_at, modified_by_device)
    VALUES ('0', '!uq_{table}', NOW(), 'dups=' || v_dups)
    ON CONFLICT (company_code, table_name) DO UPDATE SET modified_at = NOW(), modified_by_device = EXCLUDED.modified_by_device;
    RETURN;
  END IF;
  EXECUTE 'ALTER TABLE {table} ADD CONSTRAINT uqsync_{table} UNIQUE ({colsEcho})';
EXCEPTION WHEN others THEN
  BEGIN
    INSERT INTO sync_signal (company_code, table_name, modified_at, modified_by_device)
    VALUES ('0', '!uq_{table}', NOW(), 'err=' || SQLSTATE)
    ON CONFLICT (company_code, table_name) DO UPDATE SET modified_at = NOW(), modified_by_device = EXCLUDED.modified_by_device;
  EXCEPTION WHEN others THEN NULL;
  END;
END $$;");
            }
            return list;
        }

        private static bool LooksLikeMissingConflictTarget(string err)
        {
            if (string.IsNullOrWhiteSpace(err)) return false;
            // 42P10 is the PostgreSQL SQLSTATE raised when ON CONFLICT names columns that no
            // unique or exclusion constraint covers. The two phrases catch the same error when
            // only its message text is available.
            return err.Contains("42P10", StringComparison.OrdinalIgnoreCase)
                || err.Contains("no unique or exclusion constraint", StringComparison.OrdinalIgnoreCase)
                || err.Contains("ON CONFLICT specification", StringComparison.OrdinalIgnoreCase);
        }

        private void LogAdminShieldOnce(string table, string where, string what)
        {
            try
            {
                var key = table + "|" + where;
                // HashSet.Add returns false for a key already seen, and that ends the call.
                if (!_adminShieldLogged.Add(key)) return;
                LogSync("AdminShield", what + " — مُنِع. (" + where + ")", "INFO");
            }
            catch { }
        }

        private void MarkTableNoUpsert(string table, string err)
        {
            if (string.IsNullOrWhiteSpace(table)) return;
            // The log line is written only the first time a table is added.
            if (_noUpsertTables.Add(table))
                LogSync("NoUpsert:" + table, "لا يوجد قيد فريد مطابق — الرجوع لـ DELETE+INSERT. " + Trim(err), "INFO");
        }

        private void LogSync(string source, string message, string status = "ERROR")
        {
            try
            {
                // Quotes are doubled before truncation, so the 400, 60 and 20 limits count the
                // escaped text.
                var msg = (message ?? "").Replace("'", "''");
                if (msg.Length > 400) msg = msg.Substring(0, 400);
                var src = (source ?? "").Replace("'", "''");
                if (src.Length > 60) src = src.Substring(0, 60);
                var st = (status ?? "ERROR").Replace("'", "''");
                if (st.Length > 20) st = st.Substring(0, 20);
                // Only status "ERROR", in any case, sets error_count to 1; "INFO" gives 0.
                int errorCount = string.Equals(st, "ERROR", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                // Every entry is stored as type 'ENGINE' and direction 'PULL', with the source in
                // brackets before the message.
                RawDb.ExecuteNonQuery($@"INSERT INTO sync_log (sync_start, sync_end, sync_type, direction, status, error_count, error_message, user_code, pc_nm)
                       VALUES (GETDATE(), GETDATE(), 'ENGINE', 'PULL', N'{st}', {errorCount}, N'[{src}] {msg}', {App.UserCode}, N'{SafeLocal(Environment.MachineName)}')");
            }
            catch { }
        }

        public string DeviceId
        {
            get
            {
                // The ID is computed once and then cached in _deviceId.
                if (!string.IsNullOrEmpty(_deviceId)) return _deviceId;
                return _deviceId = GetDeviceId();
            }
        }

        private string GetDeviceId()
        {
            try
            {
                // Machine name, user name and OS version make the ID stable across runs as long as
                // all three stay the same.
                var raw = $"{Environment.MachineName}_{Environment.UserName}_{Environment.OSVersion}";
                using (var sha = SHA256.Create())
                {
                    // ToHexString gives 64 uppercase hex characters; keeping 16 of them keeps the
                    // first 8 bytes of the hash.
                    return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(raw))).Substring(0, 16);
                }
            }
            catch { return Environment.MachineName; }
        }

        /// <summary>
        /// Doubles single quotes for embedding in N'...' literals; null becomes an empty string.
        /// </summary>
        private string SafeLocal(string t) => t?.Replace("'", "''") ?? "";

        /// <summary>
        /// Same quoting as SafeLocal, with the whitespace trimmed after escaping.
        /// </summary>
        private string SafePg(string t) => t?.Replace("'", "''").Trim() ?? "";

        public void Dispose()
        {
            // Stops the engine first, then clears the static _instance.
            Stop();
            _instance = null;
        }
}

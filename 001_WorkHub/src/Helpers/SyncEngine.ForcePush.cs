/*
 * Sends locally held data to the web server outside the normal change queue. Two one-time jobs are
 * each gated by a row in the local db_schema_version table. They read local columns, send UPDATE
 * or INSERT statements through ServerSyncHelper.ExecuteOnServerAsync, and write their marker only
 * after every chunk succeeds. The force-push methods read a whole table or filtered rows and turn
 * each row into a JSON dictionary for BuildUpsertSql. They send the results in batches of
 * ForcePushBatch through ExecBatchAsync, which retries row by row when a batch fails.
 * IsRateLimited and Throttle keep the backoff state in _throttleStreak and _throttleUntil.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Helpers
{
    public partial class SyncEngine : IDisposable
    {
        /// <summary>
        /// One-time push of HR columns to the web server.
        ///
        /// Gated on the <c>db_schema_version</c> marker. Columns that do not
        /// exist locally are skipped, and <c>COALESCE</c> keeps an existing
        /// web value, so an empty local value never wipes it. Statements are
        /// sent in chunks of 100. The marker is inserted last, so a failure
        /// retries on the next run.
        /// </summary>
        private async Task PushHrExtrasOnce()
        {
            try
            {
                // In a read-only session nothing is written, not even the marker, so the job stays
                // pending for a later session.
                if (ReadOnlyGate.Enabled) return;

                // The query yields 1, meaning skip, when the marker table is missing or the
                // hr_extra_push row exists; only 0 lets the push run. Without the table, the
                // closing INSERT could not record completion.
                var gate = RawDb.ExecuteScalar<int>(@"
                    SELECT CASE WHEN OBJECT_ID(N'db_schema_version') IS NULL THEN 1
                                WHEN EXISTS (SELECT 1 FROM db_schema_version WHERE component = N'hr_extra_push') THEN 1
                                ELSE 0 END");
                if (gate == 1) return;

                // Each entry gives a table, the key columns that match a local row to its server
                // row, and the columns to copy. Keys can be composite, as in training_attendance
                // with course_id, emp_id and session_date.
                var tables = new (string Table, string[] Keys, string[] Cols)[]
                {
                    ("candidates", new[] { "candidate_code" },
                     new[] { "nationality_id","current_employer","current_title","expected_salary","ai_parsed",
                             "cv_blob_url","tags","created_date","modified_date" }),
                    ("job_postings", new[] { "posting_code" },
                     new[] { "created_date","modified_date" }),
                    ("interviews", new[] { "interview_code" },
                     new[] { "application_id","overall_rating","recommendation","feedback","created_date" }),
                    ("job_offers", new[] { "offer_code" },
                     new[] { "application_id","contract_duration_months","candidate_response",
                             "response_date","document_path","created_date" }),
                    ("onboarding", new[] { "onboard_code" },
                     new[] { "buddy_emp_id","completion_date","created_date" }),
                    ("job_applications", new[] { "application_code" },
                     new[] { "application_date","cover_letter","screening_score","notes" }),
                    ("employee_goals", new[] { "goal_code" }, new[] { "created_date" }),
                    ("department_goals", new[] { "goal_code" }, new[] { "created_date" }),
                    ("review_cycles", new[] { "cycle_code" }, new[] { "created_date" }),
                    ("performance_reviews", new[] { "review_code" },
                     new[] { "template_id","strengths","improvements","manager_comments",
                             "employee_comments","development_plan","submitted_date",
                             "acknowledged_by_emp","acknowledged_date","created_date","modified_date" }),
                    ("goal_progress_log", new[] { "log_code" }, new[] { "goal_code","log_date","created_date" }),
                    ("training_courses", new[] { "course_code" },
                     new[] { "venue_id","trainer_name","start_time","end_time","enrolled_count",
                             "total_cost","currency_code","description","objectives","prerequisites",
                             "certification_provided","notes","rating","created_date" }),
                    ("training_enrollments", new[] { "course_id","emp_id" },
                     new[] { "enrollment_date","certificate_no","certificate_path","feedback","rating" }),
                    ("training_requests", new[] { "request_code" },
                     new[] { "request_date","approved_by","approval_date","rejection_reason","created_date" }),
                    ("training_attendance", new[] { "course_id","emp_id","session_date" }, new[] { "notes" }),
                };

                int companyCode = App.CompanyId;
                // totalStmts counts the statements sent across all tables and lookups, and it is
                // stored as the marker's version value.
                int totalStmts = 0;
                const int ChunkSize = 100;

                foreach (var t in tables)
                {
                    // When LocalColumnsOf returns nothing, the table is skipped.
                    var localCols = LocalColumnsOf(t.Table);
                    if (localCols.Count == 0) continue;
                    // A row cannot be matched on the server without every key column, so a missing
                    // key skips the whole table, while a missing data column is only dropped from
                    // the list.
                    if (!t.Keys.All(k => localCols.Contains(k))) continue;
                    var presentCols = t.Cols.Where(localCols.Contains).ToArray();
                    if (presentCols.Length == 0) continue;

                    // Only rows with all keys set and at least one copy column non-NULL are read.
                    // For training_attendance the filter is [course_id] IS NOT NULL AND [emp_id]
                    // IS NOT NULL AND [session_date] IS NOT NULL AND ([notes] IS NOT NULL).
                    var dt = RawDb.ExecuteQuery(
                        "SELECT " + string.Join(", ", t.Keys.Concat(presentCols).Select(c => "[" + c + "]")) +
                        " FROM [" + t.Table + "] WHERE " +
                        string.Join(" AND ", t.Keys.Select(k => "[" + k + "] IS NOT NULL")) +
                        " AND (" + string.Join(" OR ", presentCols.Select(c => "[" + c + "] IS NOT NULL")) + ")");

                    var stmts = new List<string>();
                    foreach (DataRow r in dt.Rows)
                    {
                        // DBNull values and strings that trim to empty are left out of the SET
                        // list. A row whose only non-NULL value is '  ' therefore produces no
                        // statement.
                        var sets = presentCols
                            .Where(c => r[c] != DBNull.Value && !(r[c] is string s && s.Trim().Length == 0))
                            .Select(c => $"{c} = COALESCE(t.{c}, {PgLiteral(r[c])})")
                            .ToList();
                        if (sets.Count == 0) continue;
                        // DateTime keys compare against a DATE literal formatted with the
                        // invariant culture, so any time part is dropped. Other keys cast the
                        // server value to text and trim it before comparing with the local
                        // ToString(), so a local int 42 matches server 42 as '42'.
                        var whereKeys = string.Join(" AND ", t.Keys.Select(k =>
                            r[k] is DateTime d ? $"t.{k} = DATE '{d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'"
                                               : $"TRIM(t.{k}::text) = '{SafePg(r[k]?.ToString() ?? "")}'"));
                        // With company 3 and candidate_code 'C-7', the statement ends WHERE
                        // t.company_code::text = '3' AND TRIM(t.candidate_code::text) = 'C-7'.
                        stmts.Add($"UPDATE {t.Table} t SET {string.Join(", ", sets)} " +
                                  $"WHERE t.company_code::text = '{companyCode}' AND {whereKeys}");
                    }

                    // Up to 100 statements joined by ';' go in one request, so 250 statements are
                    // sent as 100, 100 and 50. The SignalUpsertSql text for this table is passed
                    // with each chunk.
                    for (int i = 0; i < stmts.Count; i += ChunkSize)
                    {
                        var (ok, err) = await ServerSyncHelper.ExecuteOnServerAsync(
                            string.Join(";\n", stmts.Skip(i).Take(ChunkSize)),
                            SignalUpsertSql(companyCode, t.Table));
                        // A failed chunk abandons the whole job before the marker insert, so the
                        // next run starts again from the first table. Re-sent updates leave
                        // already-filled server values unchanged.
                        if (!ok) return;
                    }
                    totalStmts += stmts.Count;
                }

                // The lookup tables are inserted rather than updated: a code is added for this
                // company only when the server has no row with that code, so existing server rows
                // are never altered.
                var lookups = new[] { "employment_types", "kpi_categories" };
                foreach (var t in lookups)
                {
                    var localCols = LocalColumnsOf(t);
                    // aname and ename are selected without a check. If either is missing locally,
                    // the query throws, the outer catch swallows the error, and the marker is not
                    // written.
                    if (localCols.Count == 0 || !localCols.Contains("code")) continue;
                    var dt = RawDb.ExecuteQuery(
                        $"SELECT code, aname, ename, {(localCols.Contains("is_active") ? "ISNULL(is_active, 1)" : "1")} AS a " +
                        $"FROM [{t}] WHERE code IS NOT NULL");
                    // Codes are converted to Int32 and written with the invariant culture, both as
                    // the inserted value and in the NOT EXISTS check. New rows get is_deleted
                    // FALSE, the server's NOW(), and _deviceId as modified_by_device.
                    var stmts = dt.Rows.Cast<DataRow>().Select(r =>
                        $"INSERT INTO {t} (company_code, code, aname, ename, is_active, is_deleted, modified_at, modified_by_device) " +
                        $"SELECT '{companyCode}', {Convert.ToInt32(r["code"]).ToString(System.Globalization.CultureInfo.InvariantCulture)}, '{SafePg((r["aname"] ?? "").ToString() ?? "")}', " +
                        $"'{SafePg((r["ename"] ?? "").ToString() ?? "")}', {(Convert.ToBoolean(r["a"]) ? "TRUE" : "FALSE")}, FALSE, NOW(), '{_deviceId}' " +
                        $"WHERE NOT EXISTS (SELECT 1 FROM {t} x WHERE x.company_code::text = '{companyCode}' AND x.code::text = '{Convert.ToInt32(r["code"]).ToString(System.Globalization.CultureInfo.InvariantCulture)}')"
                    ).ToList();
                    // Uses the same 100-statement chunking and abort-on-failure rule as the table
                    // updates above.
                    for (int i = 0; i < stmts.Count; i += ChunkSize)
                    {
                        var (ok, _) = await ServerSyncHelper.ExecuteOnServerAsync(
                            string.Join(";\n", stmts.Skip(i).Take(ChunkSize)), SignalUpsertSql(companyCode, t));
                        if (!ok) return;
                    }
                    totalStmts += stmts.Count;
                }

                // Reached only when every chunk has succeeded; after this the gate query returns
                // 1. The machine name has its quotes doubled because it sits inside an N''
                // literal.
                RawDb.ExecuteNonQuery($@"
                    INSERT INTO db_schema_version (component, version, applied_by)
                    VALUES (N'hr_extra_push', N'{totalStmts}', N'{Environment.MachineName.Replace("'", "''")}')");
            }
            catch (Exception)
            {
                // Local schema drift must never block the user's session.
            }
        }

        /// <summary>
        /// One-time push of the parent_code column on org_chart.
        /// Marker-gated on db_schema_version (component=org_parent_push) so it
        /// runs once per install, and only when both the table and the column
        /// exist locally. Sets parent_code on the server only when it is
        /// currently NULL.
        /// </summary>
        private async Task PushOrgParentCodeOnce()
        {
            try
            {
                // A read-only session skips the job without writing the marker.
                if (ReadOnlyGate.Enabled) return;

                // Skip when the marker exists or prerequisites are missing.
                bool gate = RawDb.ExecuteScalar<int>(@"
                    SELECT CASE WHEN OBJECT_ID(N'db_schema_version') IS NULL THEN 1
                                WHEN OBJECT_ID(N'org_chart') IS NULL THEN 1
                                WHEN COL_LENGTH(N'org_chart', N'parent_code') IS NULL THEN 1
                                WHEN EXISTS (SELECT 1 FROM db_schema_version WHERE component = N'org_parent_push') THEN 1
                                ELSE 0 END") == 1;
                if (gate) return;

                // Pull valid parent_code rows and push them in batches of 200,
                // one UPDATE per batch. Filters out 0/NULL parents.
                var dt = RawDb.ExecuteQuery(
                    "SELECT node_code, parent_code FROM org_chart WHERE node_code IS NOT NULL AND ISNULL(parent_code, 0) > 0");
                int companyCode = App.CompanyId;
                // The rows are materialized so they can be paged with Skip/Take and counted for
                // the marker.
                var rows = dt.Rows.Cast<DataRow>().ToList();
                const int chunk = 200;
                // With 450 rows, three UPDATE statements go out, carrying 200, 200 and 50 VALUES
                // tuples.
                for (int i = 0; i < rows.Count; i += chunk)
                {
                    // Both codes go through Convert.ToInt32 with the invariant culture, so a tuple
                    // reads like (15, 3). A value outside the Int32 range throws, and the outer
                    // catch then leaves the marker unwritten.
                    var sql = string.Join(", ", rows.Skip(i).Take(chunk).Select(r =>
                        $"({Convert.ToInt32(r["node_code"]).ToString(System.Globalization.CultureInfo.InvariantCulture)}, {Convert.ToInt32(r["parent_code"]).ToString(System.Globalization.CultureInfo.InvariantCulture)})"));
                    // UPDATE ... FROM (VALUES); only fills in NULL.
                    var (ok, err) = await ServerSyncHelper.ExecuteOnServerAsync(
                        $"UPDATE org_chart t SET parent_code = v.p FROM (VALUES {sql}) AS v(n, p) " +
                        $"WHERE t.company_code::text = '{companyCode}' AND t.node_code::text = v.n::text AND t.parent_code IS NULL",
                        SignalUpsertSql(companyCode, "org_chart"));
                    // A failed batch stops the job before the marker. Earlier batches stay
                    // applied, and re-running them changes nothing because only NULL parents are
                    // filled.
                    if (!ok) return;
                }

                // version records how many rows were pushed, for example '450'.
                RawDb.ExecuteNonQuery($@"
                    INSERT INTO db_schema_version (component, version, applied_by)
                    VALUES (N'org_parent_push', N'{rows.Count}', N'{Environment.MachineName.Replace("'", "''")}')");
            }
            catch (Exception) { /* best-effort */ }
        }

        /// <summary>
        /// Queue a change for the next sync: table, action, and a data payload.
        /// </summary>
        private void QueueRecurringChange(string table, string action, Dictionary<string, object> data)
        {
            try
            {
                // The JSON payload, table and action have their single quotes doubled because all
                // three sit inside N'' literals of the INSERT.
                var payload = System.Text.Json.JsonSerializer.Serialize(data).Replace("'", "''");
                var safeTable = (table ?? "").Replace("'", "''");
                var safeAction = (action ?? "").Replace("'", "''");
                // record_id is fixed at 0 and is_synced at '0'. App.UserCode is inserted without
                // quotes, so it must render as a numeric literal.
                RawDb.ExecuteNonQuery($@"
                    INSERT INTO local_change
                        (table_name, record_id, action_type, change_date, new_data, is_synced, user_code, pc_nm)
                    VALUES
                        (N'{safeTable}', 0, N'{safeAction}', GETDATE(), N'{payload}', '0', {App.UserCode}, N'{Environment.MachineName.Replace("'", "''")}')");
            } catch (Exception) { /* best-effort queue insert */ }
        }

        #region Public APIs for Force Sync UI
        public async Task PushNow()
        {
            if (ReadOnlyGate.Enabled) return;   // view-only staff: no queue/INSERT
            // If the sync guard is already taken, the call returns at once. ExitSync runs in
            // finally, so the guard is released even when PushLocalChanges throws, and it runs
            // only after a successful TryEnterSync.
            if (!TryEnterSync()) return;
            try
            {
                await PushLocalChanges();
                // LastSyncTime moves forward only when PushLocalChanges completes without
                // throwing.
                LastSyncTime = DateTime.Now;
            }
            catch { /* best-effort */ }
            finally { ExitSync(); }
        }

        /// <summary>
        /// The names come from the same GetSyncTables list in which the force-push methods require
        /// a definition.
        /// </summary>
        public IReadOnlyList<string> GetSyncableTableNames()
            => GetSyncTables().Select(t => t.TableName).ToList();

        public async Task<(int ok, int fail)> ForcePushTableAsync(string tableName, Action<string> log = null, Action<int, int> progress = null)
        {
            // The definition is matched case-insensitively, and its KeyColumns are used only to
            // label rows in log lines. An unknown table logs a warning and reports (0, 0).
            var def = GetSyncTables().FirstOrDefault(t => t.TableName.Equals(tableName, StringComparison.OrdinalIgnoreCase));
            if (def == null) { log?.Invoke($"⚠️ لا يوجد تعريف مزامنة للجدول: {tableName}"); return (0, 0); }

            int companyCode = App.CompanyId;
            DataTable dt;
            // A read failure is reported as a single failure, (0, 1), whatever the row count.
            try { dt = RawDb.ExecuteQuery($"SELECT * FROM {tableName}"); }
            catch (Exception ex) { log?.Invoke($"❌ تعذّر قراءة البيانات: {ex.Message}"); return (0, 1); }

            int total = dt.Rows.Count;
            log?.Invoke($"📦 عدد الصفوف: {total}");
            // An empty table reports progress (0, 0) and returns without contacting the server.
            if (total == 0) { progress?.Invoke(0, 0); return (0, 0); }

            // done counts every handled row, including rows whose SQL could not be built, so
            // progress still reaches total when some rows fail.
            int ok = 0, fail = 0, done = 0;
            var batch = new List<(string Sql, string Key)>();

            foreach (DataRow r in dt.Rows)
            {
                string display = BuildRowKeyDisplay(def, r);
                var data = new Dictionary<string, object>();
                foreach (DataColumn c in dt.Columns)
                {
                    // Iding and pc_nm are left out of the JSON given to BuildUpsertSql. DBNull
                    // becomes null so that it serializes as JSON null.
                    if (c.ColumnName.Equals("Iding", StringComparison.OrdinalIgnoreCase)) continue;
                    if (c.ColumnName.Equals("pc_nm", StringComparison.OrdinalIgnoreCase)) continue;
                    data[c.ColumnName] = r[c] == DBNull.Value ? null : r[c];
                }
                string sql;
                // Record id 0 is passed with the serialized row. A throw or an empty result counts
                // the row as failed without sending it.
                try { sql = BuildUpsertSql(companyCode, tableName, 0, System.Text.Json.JsonSerializer.Serialize(data)); }
                catch (Exception ex) { sql = null; log?.Invoke($"❌ [{display}] بناء الأمر فشل: {ex.Message}"); }
                if (string.IsNullOrEmpty(sql)) { fail++; done++; progress?.Invoke(done, total); continue; }
                batch.Add((Sql: sql, Key: display));

                // A batch is sent as soon as it holds ForcePushBatch rows. Ten rows go out as 4, 4
                // and then 2 in the flush below, with progress at 4, 8 and 10.
                if (batch.Count == ForcePushBatch)
                {
                    var (b1, b2) = await ExecBatchAsync(batch, log);
                    ok += b1; fail += b2; done += batch.Count;
                    progress?.Invoke(done, total);
                    batch.Clear();
                }
            }
            // Sends the remaining rows that did not fill a whole batch.
            if (batch.Count > 0)
            {
                var (b1, b2) = await ExecBatchAsync(batch, log);
                ok += b1; fail += b2; done += batch.Count;
                progress?.Invoke(done, total);
            }
            log?.Invoke($"الإجمالي: ✅ {ok} نجح، ❌ {fail} فشل");
            return (ok, fail);
        }

        /// <summary>
        /// Push only rows matching <paramref name="whereSql"/> (e.g. "emp_id IN (42, 117)")
        /// with an optional in-memory tweak per row before upsert. Used when the caller
        /// wants to repair specific records without re-pushing the whole table.
        /// </summary>
        public async Task<(int ok, int fail)> ForcePushRowsAsync(
            string tableName,
            string whereSql,
            Action<DataRow, Dictionary<string, object>> tweak = null,
            Action<string> log = null,
            Action<int, int> progress = null)
        {
            var def = GetSyncTables().FirstOrDefault(t => t.TableName.Equals(tableName, StringComparison.OrdinalIgnoreCase));
            if (def == null) { log?.Invoke($"⚠️ لا يوجد تعريف مزامنة للجدول: {tableName}"); return (0, 0); }

            int companyCode = App.CompanyId;
            DataTable dt;
            // whereSql goes into the query text as is, so it must be a valid condition for the
            // local database.
            try { dt = RawDb.ExecuteQuery($"SELECT * FROM {tableName} WHERE {whereSql}"); }
            catch (Exception ex) { log?.Invoke($"❌ تعذّر قراءة البيانات: {ex.Message}"); return (0, 1); }

            int total = dt.Rows.Count;
            int ok = 0, fail = 0, done = 0;
            // Progress starts at (0, total) even when nothing matches. With zero rows the method
            // returns (0, 0) without calling the server.
            progress?.Invoke(0, total);
            var batch = new List<(string Sql, string Key)>();
            foreach (DataRow r in dt.Rows)
            {
                string display = BuildRowKeyDisplay(def, r);
                var data = new Dictionary<string, object>();
                foreach (DataColumn c in dt.Columns)
                {
                    if (c.ColumnName.Equals("Iding", StringComparison.OrdinalIgnoreCase)) continue;
                    if (c.ColumnName.Equals("pc_nm", StringComparison.OrdinalIgnoreCase)) continue;
                    data[c.ColumnName] = r[c] == DBNull.Value ? null : r[c];
                }
                // tweak sees the source DataRow and may change, add or remove entries before
                // serialization. If it throws, the error is ignored and the row is pushed with
                // whatever edits were made before the throw.
                if (tweak != null) { try { tweak(r, data); } catch { } }
                string sql;
                try { sql = BuildUpsertSql(companyCode, tableName, 0, System.Text.Json.JsonSerializer.Serialize(data)); }
                catch (Exception ex) { sql = null; log?.Invoke($"❌ [{display}] بناء الأمر فشل: {ex.Message}"); }
                if (string.IsNullOrEmpty(sql)) { fail++; done++; progress?.Invoke(done, total); continue; }
                batch.Add((Sql: sql, Key: display));

                if (batch.Count == ForcePushBatch)
                {
                    var (b1, b2) = await ExecBatchAsync(batch, log);
                    ok += b1; fail += b2; done += batch.Count;
                    progress?.Invoke(done, total);
                    batch.Clear();
                }
            }
            if (batch.Count > 0)
            {
                var (b1, b2) = await ExecBatchAsync(batch, log);
                ok += b1; fail += b2; done += batch.Count;
                progress?.Invoke(done, total);
            }
            // Unlike ForcePushTableAsync, no totals line is logged; the caller receives only the
            // counts.
            return (ok, fail);
        }

        // Rows per server batch for forced pushes; kept small so a bulk push
        // stays under the server's request rate limit.
        private const int ForcePushBatch = 4;

        /// <summary>
        /// Push a batch of UPSERT statements to the server in one request.
        /// On batch failure, falls back to per-row to isolate bad rows and to
        /// report each failure.
        /// </summary>
        private async Task<(int ok, int fail)> ExecBatchAsync(List<(string Sql, string Key)> batch, Action<string> log)
        {
            var sqls = batch.Select(b => b.Sql).ToList();
            // The server call takes four statement slots, and unused slots get empty strings. A
            // statement past the fourth would not be sent, so ForcePushBatch must stay at 4 or
            // below.
            var (okB, errB) = await ServerSyncHelper.ExecuteOnServerAsync(
                sqls.Count > 0 ? sqls[0] : "",
                sqls.Count > 1 ? sqls[1] : "",
                sqls.Count > 2 ? sqls[2] : "",
                sqls.Count > 3 ? sqls[3] : "");
            // On success every row in the batch counts as pushed; errB is never logged.
            if (okB) return (batch.Count, 0);

            int ok = 0, fail = 0;
            // After a batch failure, each statement is resent alone, so one bad row no longer
            // fails the others, and its trimmed error is logged under its key. A failed batch of 4
            // thus costs five requests.
            foreach (var b in batch)
            {
                var (o1, e1) = await ServerSyncHelper.ExecuteOnServerAsync(b.Sql);
                if (o1) ok++; else { fail++; log?.Invoke($"❌ [{b.Key}] {Trim(e1)}"); }
            }
            return (ok, fail);
        }

        /// <summary>
        /// The label is built from the definition's key columns found in the row. Keys course_id
        /// and emp_id with values 5 and 12 give "course_id=5,emp_id=12". With no key present, or on
        /// any error, the label is "row".
        /// </summary>
        private static string BuildRowKeyDisplay(SyncTableDef def, DataRow r)
        {
            try
            {
                var parts = new List<string>();
                foreach (var k in def.KeyColumns) if (r.Table.Columns.Contains(k)) parts.Add($"{k}={r[k]}");
                return parts.Count > 0 ? string.Join(",", parts) : "row";
            }
            catch { return "row"; }
        }

        /// <summary>
        /// Errors longer than 300 characters are cut to their first 300 plus an ellipsis, and a
        /// null or empty error becomes a fixed Arabic message.
        /// </summary>
        private static string Trim(string s) => string.IsNullOrEmpty(s) ? "خطأ غير معروف" : (s.Length > 300 ? s.Substring(0, 300) + "…" : s);
        #endregion

        // ---------------------------------------------------------------
        // Rate-limit backoff: on a 429 the streak grows and future pushes
        // are delayed by 60 s per step, up to 5 steps.
        // ---------------------------------------------------------------
        internal static bool IsRateLimited(string e)
        {
            // Checks three markers: "TooManyRequests" case-insensitively, "HTTP 429" as written,
            // and a fixed Arabic phrase. Null or empty input never counts as rate-limited.
            if (string.IsNullOrEmpty(e)) return false;
            return e.Contains("TooManyRequests", StringComparison.OrdinalIgnoreCase)
                || e.Contains("HTTP 429")
                || e.Contains("عدد الطلبات كبير");
        }

        private void Throttle(string err)
        {
            // The streak is capped at 5, so the delays run 60, 120, 180, 240 and 300 seconds, then
            // stay at 300; this method only ever raises the streak.
            _throttleStreak = Math.Min(_throttleStreak + 1, 5);
            int delaySec = 60 * _throttleStreak;
            // Each call sets the deadline afresh from now, so a second 429 during a wait replaces
            // the old deadline with a longer one.
            _throttleUntil = DateTime.Now.AddSeconds(delaySec);
            // Logged at INFO level under RateLimit, with the delay and the error cut to 300
            // characters.
            LogSync("RateLimit",
                $"السيرفر رفض لكثرة الطلبات (429) — إيقاف الرفع {delaySec} ثانية ثم المتابعة. {Trim(err ?? "")}",
                "INFO");
        }
    }
}

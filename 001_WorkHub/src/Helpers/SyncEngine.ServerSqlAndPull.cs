/*
 * Builds the PostgreSQL statements that replay local changes on the server, and pulls server rows
 * back into the local T-SQL database. BuildUpsertSql merges the payload of a change with the
 * current local row from ReadLocalRowAsJson, then emits either an ON CONFLICT upsert or a delete
 * followed by an insert. BuildServerSql is a simpler form keyed only by code.
 * GetChangedTablesAsync reads sync_signal, which SignalUpsertSql bumps, to learn which tables
 * moved. PullServerChanges pages through the allowed tables, upserts rows locally and advances
 * per-table watermarks. The engine's _deviceId, its _fullScanResume cursor and the stored
 * watermarks are shared by these paths.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Work_Hub.Models;
using Work_Hub.Services;
using Timer = System.Threading.Timer;

namespace Work_Hub.Helpers
{
    /// <summary>
    /// محرك المزامنة:
    /// - Pull: يسحب الجداول بترتيب الأولوية + يتتبع آخر وقت لكل جدول
    /// - يتجاهل التغييرات المرفوعة من نفس الجهاز
    /// </summary>
    public partial class SyncEngine : IDisposable
    {
        /// <summary>أول صف مطابق محلياً كـ JSON، بمفاتيح مأخوذة من keySource.
        /// كل خطأ ⇒ null.</summary>
        private Dictionary<string, JsonElement> ReadLocalRowAsJson(string tableName, SyncTableDef def, Dictionary<string, JsonElement> keySource)
        {
            // Without local columns to select or key columns to match on, no row can be
            // identified; null makes BuildUpsertSql keep the payload unchanged.
            if (def == null || def.LocalColumns == null || def.LocalColumns.Length == 0) return null;
            if (def.KeyColumns == null || def.KeyColumns.Length == 0) return null;

            try
            {
                var where = new List<string>();
                // An empty column set is treated as unknown, so company_code is then still
                // filtered on rather than skipped.
                var localCols = LocalColumnsOf(tableName);
                bool companyKeyMissingLocally = false;

                foreach (var key in def.KeyColumns)
                {
                    // A local table without company_code needs no filter on it.
                    if (key.Equals("company_code", StringComparison.OrdinalIgnoreCase) && localCols.Count > 0 && !localCols.Contains(key))
                    {
                        companyKeyMissingLocally = true;
                        continue;
                    }
                    // A key missing from the payload means the row cannot be pinned down.
                    // Non-string JSON values are inlined with their raw text; strings become N''
                    // Unicode literals passed through RawDb.SafeString.
                    if (!keySource.TryGetValue(key, out var keyValue)) return null;
                    where.Add(keyValue.ValueKind != JsonValueKind.String
                        ? "[" + key + "] = " + keyValue.GetRawText()
                        : $"[{key}] = N'{RawDb.SafeString(keyValue.GetString() ?? "")}'");
                }

                // Every key either adds a condition, is skipped as a locally missing company_code,
                // or ends the method, so an empty list here means all keys were that skipped
                // company_code.
                if (where.Count == 0)
                {
                    if (!companyKeyMissingLocally) return null;
                    // company_code is the only key: the row is unambiguous only in a single-row table.
                    if (RawDb.ExecuteScalar<int>("SELECT COUNT(*) FROM [" + tableName + "]") > 1) return null;
                    where.Add("1 = 1");
                }

                // Only the columns the definition lists as local are read back, each bracketed for
                // T-SQL.
                string selectCols = string.Join(", ", def.LocalColumns.Select(c => "[" + c + "]"));

                // Prefer live rows, then the newest one.
                var orderBy = new List<string>();
                // A NULL is_deleted counts as '0', so rows with no flag sort with the live ones.
                if (localCols.Contains("is_deleted"))
                    orderBy.Add("CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), [is_deleted])), '0') IN ('1','true') THEN 1 ELSE 0 END");
                if (localCols.Contains("Id"))
                    orderBy.Add("[Id] DESC");
                string orderSql = orderBy.Count > 0 ? " ORDER BY " + string.Join(", ", orderBy) : "";

                // With two matches, a deleted row with Id 9 and a live row with Id 5, the live row
                // with Id 5 is returned.
                var dt = RawDb.ExecuteQuery($"SELECT TOP 1 {selectCols} FROM [{tableName}] WHERE {string.Join(" AND ", where)}{orderSql}");
                if (dt.Rows.Count == 0) return null;

                var row = dt.Rows[0];
                var result = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
                foreach (var col in def.LocalColumns)
                {
                    // Columns listed in the definition but absent from the actual table are left
                    // out of the result.
                    if (!dt.Columns.Contains(col)) continue;

                    object value = row[col];
                    string json;
                    // Numbers use the invariant culture, so 12.5 is written 12.5 and never 12,5;
                    // DateTime becomes a string without fractional seconds; any other type becomes
                    // a JSON string.
                    if (value == null || value == DBNull.Value)
                        json = "null";
                    else if (value is bool flag)
                        json = flag ? "true" : "false";
                    else if (value is byte || value is short || value is int || value is long || value is decimal || value is double || value is float)
                        json = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "null";
                    else if (value is DateTime dateValue)
                        json = JsonSerializer.Serialize(dateValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                    else
                        json = JsonSerializer.Serialize(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");

                    // Clone detaches the element from its JsonDocument so it stays valid after the
                    // document is gone.
                    result[col] = JsonDocument.Parse(json).RootElement.Clone();
                }
                // A table whose listed columns all failed to match yields null rather than an
                // empty row.
                return result.Count > 0 ? result : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Turns one recorded change into server SQL, or null when the payload is empty,
        /// unparsable, lacks a key column, or anything throws. The values come from the live local
        /// row where one is found.
        /// </summary>
        private string BuildUpsertSql(int companyCode, string tableName, int recordId, string newDataJson)
        {
            try
            {
                if (string.IsNullOrEmpty(newDataJson)) return null;

                // A payload that is not a JSON object throws here and ends in the catch with null.
                var data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(newDataJson);
                if (data == null) return null;

                // def is null for a table not in the sync list; the statement then matches on code
                // = recordId and keeps every payload column.
                var def = GetSyncTables().FirstOrDefault(t => t.TableName.Equals(tableName, StringComparison.OrdinalIgnoreCase));
                // This runs before the local read, which takes its key values from the same data
                // dictionary.
                TryRecoverKeysFromLocalId(tableName, def, recordId, data);

                // The real local row is the source of the values; missing keys and clear markers come from the payload.
                var localRow = ReadLocalRowAsJson(tableName, def, data);
                // Local values win, payload columns missing locally are added, and CLEAR_MARKER
                // values always override. Payload {code:7, name:"A", note:CLEAR_MARKER} against
                // local {code:7, name:"B", note:"x"} gives name "B" and note CLEAR_MARKER.
                if (localRow != null)
                {
                    // A key such as company_code that the local table lacks is restored from the
                    // payload so the WHERE below can still be built.
                    if (def?.KeyColumns != null)
                    {
                        foreach (var key in def.KeyColumns)
                        {
                            if (!localRow.ContainsKey(key) && data.TryGetValue(key, out var keyValue))
                                localRow[key] = keyValue;
                        }
                    }
                    foreach (var kv in data)
                    {
                        if ((kv.Value.ValueKind == JsonValueKind.String && kv.Value.GetString() == CLEAR_MARKER) || !localRow.ContainsKey(kv.Key))
                            localRow[kv.Key] = kv.Value;
                    }
                    data = localRow;
                }

                // company_code is always the first condition and is written as a quoted literal.
                var where = new List<string> { $"company_code = '{companyCode}'" };
                if (def != null)
                {
                    foreach (var key in def.KeyColumns)
                    {
                        if (key.Equals("company_code", StringComparison.OrdinalIgnoreCase)) continue;
                        // Without every non-company key the statement cannot target one row, so
                        // nothing is sent.
                        if (!data.ContainsKey(key)) return null;

                        var keyValue = data[key];
                        if (keyValue.ValueKind == JsonValueKind.String)
                            where.Add(key + " = '" + SafePg(keyValue.GetString()) + "'");
                        else
                            where.Add(key + " = " + keyValue.GetRawText());
                    }
                }
                else
                {
                    where.Add($"code = {recordId}");
                }
                // This DELETE is used only when the upsert form is not chosen further down.
                string deleteSql = $"DELETE FROM {tableName} WHERE {string.Join(" AND ", where)}; ";

                var cols = new List<string> { "company_code" };
                var vals = new List<string> { $"'{companyCode}'" };
                // These local bookkeeping columns are dropped, except where KeepsEarliest marks a
                // table.column pair to keep.
                var skipCols = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "company_id", "Id", "Iding", "pc_nm", "modified_by", "modified_date", "created_by", "created_date"
                };
                // With a definition, only columns the server table is declared to have reach the
                // INSERT.
                var serverCols = def != null ? new HashSet<string>(def.ServerColumns, StringComparer.OrdinalIgnoreCase) : null;

                foreach (var kv in data)
                {
                    if (skipCols.Contains(kv.Key) && !KeepsEarliest(tableName, kv.Key)) continue;
                    if (serverCols != null && !serverCols.Contains(kv.Key)) continue;
                    // A payload column already in the list, such as company_code, is not added
                    // twice.
                    if (cols.Contains(kv.Key, StringComparer.OrdinalIgnoreCase)) continue;

                    // An empty or unparsable timestamp leaves the column out entirely, so an
                    // existing server value is not overwritten with NULL.
                    if (KeepsEarliest(tableName, kv.Key))
                    {
                        // Only a real timestamp is sent; the server keeps the earlier one.
                        string ts = SyncDateNormalizer.ToPgTimestampLiteral(kv.Value);
                        if (ts != "NULL")
                        {
                            cols.Add(kv.Key);
                            vals.Add(ts);
                        }
                        continue;
                    }

                    cols.Add(kv.Key);
                    // A column is checked as time-of-day first, then as datetime, then as date;
                    // the first match decides the literal format.
                    if (IsTimeOfDayColumn(tableName, kv.Key))
                        vals.Add(SyncDateNormalizer.ToPgTimeLiteral(kv.Value));
                    else if (IsDateTimeColumn(kv.Key))
                        vals.Add(SyncDateNormalizer.ToPgTimestampLiteral(kv.Value));
                    else if (IsDateColumn(kv.Key))
                        vals.Add(SyncDateNormalizer.ToPgDateLiteral(kv.Value));
                    else
                    {
                        switch (kv.Value.ValueKind)
                        {
                            case JsonValueKind.String:
                                string s = kv.Value.GetString();
                                // CLEAR_MARKER, an empty string and the text NULL in any case all
                                // become SQL NULL.
                                if (s == CLEAR_MARKER || string.IsNullOrEmpty(s) || s.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                                    vals.Add("NULL");
                                else
                                    vals.Add("'" + SafePg(s) + "'");
                                break;
                            // The raw number text is sent unchanged, so 3.50 stays 3.50.
                            case JsonValueKind.Number:
                                vals.Add(kv.Value.GetRawText());
                                break;
                            case JsonValueKind.True:
                                vals.Add("true");
                                break;
                            case JsonValueKind.False:
                                vals.Add("false");
                                break;
                            // JSON null, arrays and objects all become NULL.
                            default:
                                vals.Add("NULL");
                                break;
                        }
                    }
                }

                // modified_at comes from the server clock, which is what the pull filters compare
                // watermarks against.
                cols.Add("modified_at");
                vals.Add("NOW()");

                // An upsert that carries no is_deleted writes false, so a soft-deleted server row
                // becomes live again.
                if (def != null && def.ServerColumns.Contains("is_deleted", StringComparer.OrdinalIgnoreCase)
                    && !cols.Contains("is_deleted", StringComparer.OrdinalIgnoreCase))
                {
                    cols.Add("is_deleted");
                    vals.Add("false");
                }
                // Tagging the row with this device lets the pull query skip rows this device
                // pushed itself.
                if (def != null && def.ServerColumns.Contains("modified_by_device", StringComparer.OrdinalIgnoreCase))
                {
                    cols.Add("modified_by_device");
                    vals.Add("'" + _deviceId + "'");
                }

                string insertSql = $"INSERT INTO {tableName} ({string.Join(", ", cols)}) VALUES ({string.Join(", ", vals)})";

                // Tables in _noUpsertTables always take the delete-then-insert path.
                if (def != null && def.KeyColumns != null && def.KeyColumns.Length > 0 && !_noUpsertTables.Contains(tableName))
                {
                    // PostgreSQL accepts ON CONFLICT only when these columns match a unique index
                    // or constraint on the server table.
                    var conflictCols = new List<string> { "company_code" };
                    foreach (var key in def.KeyColumns)
                    {
                        if (!string.IsNullOrWhiteSpace(key) && !conflictCols.Contains(key, StringComparer.OrdinalIgnoreCase))
                            conflictCols.Add(key);
                    }
                    var keySet = new HashSet<string>(conflictCols, StringComparer.OrdinalIgnoreCase);
                    // Key columns are not updated; KeepsEarliest columns keep the smaller of the
                    // stored and incoming timestamps via LEAST, and every other column takes the
                    // incoming value.
                    var updates = cols
                        .Where(c => !keySet.Contains(c))
                        .Select(c => KeepsEarliest(tableName, c) ? $"{c} = LEAST({tableName}.{c}, EXCLUDED.{c})" : c + " = EXCLUDED." + c)
                        .ToList();
                    // When no non-key column is left to update, the delete-then-insert form below
                    // is used.
                    if (updates.Count > 0)
                        return $"{insertSql} ON CONFLICT ({string.Join(", ", conflictCols)}) DO UPDATE SET {string.Join(", ", updates)}";
                }

                // Both statements go back as one string separated by a semicolon.
                return deleteSql + insertSql;
            }
            catch { return null; }
        }

        /// <summary>
        /// Builds server SQL keyed only by company_code and code = recordId. It reads no local row,
        /// converts no dates, adds no is_deleted, and its INSERT has no conflict clause. Unknown
        /// actions, an empty payload for INSERT or UPDATE, or any exception give null.
        /// </summary>
        private string BuildServerSql(int companyCode, string tableName, int recordId, string action, string newDataJson)
        {
            try
            {
                // ToUpper makes the action case-insensitive, so "update" matches UPDATE.
                switch (action.ToUpper())
                {
                    case "INSERT":
                    case "UPDATE":
                        if (string.IsNullOrEmpty(newDataJson)) return null;
                        break;
                    case "DELETE":
                        // DELETE needs no payload; only the company and the record id are used.
                        return $"DELETE FROM {tableName} WHERE company_code = '{companyCode}' AND code = {recordId}";
                    default:
                        return null;
                }

                var data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(newDataJson);
                if (data == null) return null;

                // company_code and code come from the arguments; a code inside the payload is
                // skipped below.
                var cols = new List<string> { "company_code", "code" };
                var vals = new List<string> { $"'{companyCode}'", recordId.ToString() };
                var skipCols = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "company_id", "Id", "Iding", "pc_nm", "modified_by", "modified_date", "created_by", "created_date"
                };

                foreach (var kv in data)
                {
                    if (skipCols.Contains(kv.Key) || kv.Key.Equals("code", StringComparison.OrdinalIgnoreCase)
                        || cols.Contains(kv.Key, StringComparer.OrdinalIgnoreCase))
                        continue;

                    cols.Add(kv.Key);
                    switch (kv.Value.ValueKind)
                    {
                        case JsonValueKind.String:
                            string s = kv.Value.GetString();
                            // An empty string or the text NULL in any case is sent as SQL NULL.
                            if (string.IsNullOrEmpty(s) || s.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                                vals.Add("NULL");
                            else
                                vals.Add("'" + SafePg(s) + "'");
                            break;
                        case JsonValueKind.Number:
                            vals.Add(kv.Value.GetRawText());
                            break;
                        case JsonValueKind.True:
                            vals.Add("true");
                            break;
                        case JsonValueKind.False:
                            vals.Add("false");
                            break;
                        // JSON null, arrays and objects become NULL.
                        default:
                            vals.Add("NULL");
                            break;
                    }
                }

                cols.Add("modified_at");
                vals.Add("NOW()");

                // The definition is looked up only to decide whether modified_by_device exists on
                // the server table.
                var def = GetSyncTables().FirstOrDefault(t => t.TableName.Equals(tableName, StringComparison.OrdinalIgnoreCase));
                if (def != null && def.ServerColumns.Contains("modified_by_device", StringComparer.OrdinalIgnoreCase))
                {
                    cols.Add("modified_by_device");
                    vals.Add("'" + _deviceId + "'");
                }

                return $"INSERT INTO {tableName} ({string.Join(", ", cols)}) VALUES ({string.Join(", ", vals)})";
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Records a failed push on its local_change row, shortening the message to 3500 characters
        /// plus a suffix.
        /// </summary>
        private void MarkChangeFailed(int changeId, string error)
        {
            try
            {
                string msg = SafeLocal(error ?? "");
                if (msg.Length > 3500) msg = msg.Substring(0, 3500) + "...[truncated]";

                // A rate limit is not the change's fault: keep the message but don't spend a retry.
                if (IsRateLimited(error))
                {
                    RawDb.ExecuteNonQuery($"UPDATE local_change SET sync_error = N'{msg}' WHERE Id = {changeId}");
                    return;
                }
                RawDb.ExecuteNonQuery($"UPDATE local_change SET retry_count = retry_count + 1, sync_error = N'{msg}' WHERE Id = {changeId}");
            }
            catch
            {
                // If the first update throws, a fixed message is written and the retry is still
                // counted; a failure here is ignored.
                try
                {
                    RawDb.ExecuteNonQuery($"UPDATE local_change SET retry_count = retry_count + 1, sync_error = N'sync failed (see logs)' WHERE Id = {changeId}");
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the changed table names, an empty set when nothing changed, or null when the
        /// check itself failed.
        /// </summary>
        private async Task<HashSet<string>> GetChangedTablesAsync()
        {
            // Server-side pre-scan: one query against the change-signal table, returning just the
            // table names that changed since our last check, so a quiet cycle costs a single query.
            // Returns null on ANY anomaly (unreachable server, timeout, missing sync_signal table);
            // the caller then falls back to the full sweep.
            try
            {
                // The signal rows are filtered by the current company.
                int c = App.CompanyId;

                // wm is kept as stored, but we PARSE a copy for the date filter.
                string wm = GetLastPullTimestamp("__sync_signal__");
                // The watermark is stored under a reserved name alongside the per-table marks.
                string q = $"SELECT table_name, modified_at FROM sync_signal WHERE company_code = '{c}'";
                // A stored mark of 10:30:00 with an overlap of 5 minutes queries modified_at >
                // 10:25:00. An unparsable mark drops the filter, so every signal row for the
                // company is read.
                if (!string.IsNullOrEmpty(wm) && DateTime.TryParse(wm, CultureInfo.InvariantCulture, DateTimeStyles.None, out var sinceParsed))
                    q += $" AND modified_at > '{sinceParsed.AddMinutes(-PULL_OVERLAP_MINUTES).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}'";
                // The new high-water mark is computed on the CLIENT from the returned rows instead of MAX() on the server.
                q += " ORDER BY modified_at ASC";

                bool ok; List<Dictionary<string, string>> rows; string err;
                // The 2 is the column count; the rows come back keyed f1 and f2 in SELECT order.
                try { (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(q, 2); }
                catch { return null; }

                // Anomaly → null → caller falls back to the full sweep.
                if (!ok || rows == null) return null;

                var tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                string newWm = wm ?? ""; // compute NEW max watermark from returned rows, do not trust SQL MAX()
                foreach (var r in rows)
                {
                    // f1 is table_name and f2 is modified_at.
                    if (r.TryGetValue("f1", out var v) && !string.IsNullOrWhiteSpace(v)) tables.Add(v.Trim());
                    if (r.TryGetValue("f2", out var m) && !string.IsNullOrWhiteSpace(m))
                    {
                        // String-compare is format-safe as long as all are yyyy-MM-dd HH:mm:ss.
                        if (string.IsNullOrEmpty(newWm) || string.Compare(m, newWm, StringComparison.Ordinal) > 0) newWm = m;
                    }
                }
                // Rows at 10:31:00 and 10:40:00 move the mark to 10:40:00; an unchanged mark is
                // not rewritten.
                if (!string.IsNullOrEmpty(newWm) && newWm != wm) SaveLastPullTimestamp("__sync_signal__", newWm);

                return tables;
            }
            catch { return null; }
        }

        /// <summary>
        /// KeepEarliestCols holds entries of the form "table.column"; the match is whatever
        /// comparer that set uses.
        /// </summary>
        private static bool KeepsEarliest(string table, string col)
        {
            return KeepEarliestCols.Contains(table + "." + col);
        }

        /// <summary>
        /// Keeps one row per company and table in sync_signal, stamped with the server clock and
        /// this device, which is what GetChangedTablesAsync reads.
        /// </summary>
        private string SignalUpsertSql(int companyCode, string table)
        {
            return "INSERT INTO sync_signal (company_code, table_name, modified_at, modified_by_device) "
                + $"VALUES ('{companyCode}', '{SafePg(table)}', NOW(), '{_deviceId}') "
                + "ON CONFLICT (company_code, table_name) DO UPDATE SET modified_at = NOW(), modified_by_device = EXCLUDED.modified_by_device";
        }

        /// <summary>
        /// Returns whether any page query reached the server; false also when no table was listed
        /// or every query failed.
        /// </summary>
        private async Task<bool> PullServerChanges(HashSet<string> onlyTables = null)
        {
            int companyCode = App.CompanyId;
            // Without a company nothing is queried.
            if (companyCode <= 0) return false;

            bool serverReached = false;
            bool usersOrPermsChanged = false;
            var failedTables = new List<string>();

            // Filter to tables the current addon bundle can use.
            var allTables = GetSyncTables()
                .Where(d => onlyTables == null || onlyTables.Contains(d.TableName))
                .Where(d => Work_Hub.Services.AddonGate.TableAllowed(d.TableName))
                .ToList();
            // pass + user_permissions run first.
            var priority = allTables.Where(d => d.TableName == "pass").ToList();
            // pass comes before user_permissions, and both come before every other table.
            priority.AddRange(allTables.Where(d => d.TableName == "user_permissions"));
            // restDone counts the non-priority tables the loop has started on, for advancing the
            // cursor afterwards.
            var rest = allTables.Where(d => !priority.Any(p => p.TableName == d.TableName)).ToList(); int restDone = 0;

            // Round-robin rotation for FULL sweeps only, so late tables are not starved.
            // Selective syncs (onlyTables) keep their exact order.
            bool isFullScan = (onlyTables == null);
            int resume = 0;
            if (isFullScan && rest.Count > 0)
            {
                // With rest [A,B,C,D] and _fullScanResume 6, resume is 2 and the order becomes
                // [C,D,A,B].
                resume = _fullScanResume % rest.Count;
                if (resume > 0)
                    rest = rest.Skip(resume).Concat(rest.Take(resume)).ToList();
            }

            var tables = priority.Concat(rest).ToList();

            // ميزانية زمنية للسحب الشامل: لا نوقف الجدول الجارى، بل نتوقف بين الجداول بعد الأولوية؛
            // _fullScanResume يكمل من حيث توقفنا فى الدورة التالية.
            var pullDeadline = DateTime.UtcNow + PULL_TIME_BUDGET;

            int tableIndex = 0;
            foreach (var tableDef in tables)
            {
                tableIndex++;
                // The deadline is checked only before non-priority tables, so pass and
                // user_permissions are always pulled even when the budget is already spent.
                if (isFullScan && tableIndex > priority.Count && DateTime.UtcNow > pullDeadline)
                {
                    LogSync("PullBudget", $"وقف السحب بعد {tableIndex - 1} جدول من {tables.Count} — يكمل فى الدورة القادمة", "ERROR");
                    break;
                }
                // The count rises before the try, so a table that throws still counts as
                // processed.
                if (tableIndex > priority.Count) restDone++;
                try
                {
                    OnPullTableStart?.Invoke(tableDef.TableName, tableIndex, tables.Count);

                    int _pullGuard = 0;
                    int pulledSoFar = 0, pageSize = 50;
                    // lastSync is read once per table and not refreshed while paging, so the WHERE
                    // stays fixed and OFFSET keeps pointing into the same result set even though
                    // the watermark is saved after each page.
                    string lastSync = GetLastPullTimestamp(tableDef.TableName);

                    // Paging loop: OFFSET/LIMIT pages of pageSize rows, at most 2000 pages per table.
                    while (true)
                    {
                        // ترتيب الصفحة: modified_at مع NULLS FIRST ثم أعمدة المفتاح (KeyColumns)،
                        // فتبقى الصفحات مستقرة حين يتعادل modified_at لصفوف كثيرة.
                        string orderTail = tableDef.KeyColumns != null && tableDef.KeyColumns.Length > 0
                            ? ", " + string.Join(", ", tableDef.KeyColumns.Select(k => k + " ASC"))
                            : "";
                        // Selected columns follow ServerColumns, and each result row is keyed f1,
                        // f2 and so on in that order.
                        string q = $"SELECT {string.Join(", ", tableDef.ServerColumns)} FROM {tableDef.TableName} WHERE company_code = '{companyCode}'";
                        if (!string.IsNullOrEmpty(lastSync))
                        {
                            // A stored mark that fails to parse throws here and the table is
                            // reported as failed by the outer catch.
                            DateTime lastSyncDt = DateTime.Parse(lastSync, CultureInfo.InvariantCulture).AddMinutes(-PULL_OVERLAP_MINUTES);
                            string lastSyncPg = lastSyncDt.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                            // Rows with NULL modified_at match on every pull, because they can
                            // never be placed before or after a mark.
                            q += $" AND (modified_at > '{lastSyncPg}' OR modified_at IS NULL)";
                        }
                        // Exclude rows just pushed from THIS device (modified_by_device set by Push).
                        q += $" AND (modified_by_device IS NULL OR modified_by_device<>'{_deviceId}')";
                        q += $" ORDER BY modified_at ASC NULLS FIRST{orderTail} OFFSET {pulledSoFar} LIMIT {pageSize}";
                        // The column count tells the helper how many fN fields to read per row.
                        var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(q, tableDef.ServerColumns.Length);
                        if (ok) serverReached = true;
                        if (!ok)
                        {
                            // A failed query with no error text is treated as the end of the
                            // table, not as a failure.
                            if (string.IsNullOrEmpty(err)) break; // no error reported → just done paging
                            failedTables.Add(tableDef.TableName + ": " + Trim(err));
                            break; // failed mid-paging → move on to the next table
                        }
                        if (rows == null || rows.Count == 0) break;

                        // The watermark only moves to the highest modified_at actually pulled on this page.
                        int count = 0;
                        string maxPage = ""; // strings sort correctly as timestamps here

                        // Positions are 1-based to match the fN keys; a table without modified_at
                        // gets 0 and never moves its watermark. IndexOf compares case-sensitively.
                        int modifiedAtPos = Array.IndexOf(tableDef.ServerColumns, "modified_at") + 1;

                        int rejected = 0;
                        foreach (var row in rows)
                        {
                            // Ordinal string comparison picks the newest value as long as every
                            // value has the same fixed-width format.
                            if (modifiedAtPos > 0 && row.TryGetValue($"f{modifiedAtPos}", out var tv) && !string.IsNullOrWhiteSpace(tv))
                                { if (string.IsNullOrEmpty(maxPage) || string.Compare(tv, maxPage, StringComparison.Ordinal) > 0) maxPage = tv; }

                            // A row that throws is counted as rejected; only the first three per
                            // page are logged.
                            try { UpsertLocal(tableDef, row); count++; }
                            catch (Exception rowEx) { rejected++; if (rejected <= 3) LogSync("PullRow:" + tableDef.TableName, rowEx.Message, "ERROR"); }
                        }

                        // Advance the per-table watermark to the max modified_at ACTUALLY PULLED.
                        if (!string.IsNullOrEmpty(maxPage)) SaveLastPullTimestamp(tableDef.TableName, maxPage);

                        // OnDataUpdated fires once per page with the accepted row count, so a
                        // large table raises it several times.
                        if (count > 0)
                        {
                            OnDataUpdated?.Invoke(tableDef.TableName, count);
                            // Track permission table changes → must reload gate after the full cycle,
                            // otherwise permission edits made on the server (or pulled down from
                            // another desktop) never land in this device's UI.
                            if (tableDef.TableName == "pass" || tableDef.TableName == "user_permissions")
                                usersOrPermsChanged = true;
                        }

                        // The offset advances by every row returned, rejected ones included.
                        pulledSoFar += rows.Count;
                        // A page shorter than 50 rows is the last one.
                        if (rows.Count < pageSize) break;
                        // The cap allows at most 2000 pages of 50, that is 100,000 rows per table
                        // per call.
                        if (++_pullGuard >= 2000) break; // safety cap on pages per table
                    }
                }
                catch (Exception exT)
                {
                    // A table-level exception is recorded and the loop moves on to the next table.
                    failedTables.Add(tableDef.TableName + ": " + Trim(exT.Message));
                }
            }

            // Advance the round-robin cursor by the number of rest tables ACTUALLY processed
            // (restDone = position in THIS rotated list).
            if (isFullScan && rest.Count > 0)
                _fullScanResume = restDone >= rest.Count ? 0 : (resume + restDone) % rest.Count;

            // ⚠️ إبقاء: لا نخفي فشل السحب عن المستخدم. لو السيرفر وصلناه لكن جدول واحد فشل في السحب
            // (مثال: قاعدة بيانات ما فيها الجدول الجديد بعد أو CompanyCode ما زبط مع الجدول)،
            // لازم نظهر رسالة تحذير حتى ما يفكر المستخدم إن المزامنة كلها مكسورة.
            if (serverReached && failedTables.Count > 0)
            {
                // Up to five failures are listed, followed by a count of the rest.
                OnSyncError?.Invoke(
                    $"⚠️ فشل سحب {failedTables.Count} جدول من السيرفر:\n" +
                    string.Join("\n", failedTables.Take(5)) +
                    (failedTables.Count > 5 ? $"\n... و{failedTables.Count - 5} غيرهم" : ""));
            }

            // If this cycle pulled any user or permission rows, reload the gate now so
            // permission lists in any currently-open window reflect the changes without a restart.
            if (usersOrPermsChanged && App.UserCode > 0)
            {
                try
                {
                    // A NULL lev reads as '1'; only a trimmed '0' marks the user as admin.
                    var lvDt = Work_Hub.Services.RawDb.ExecuteQuery($"SELECT ISNULL(lev, '1') AS lev FROM pass WHERE code = N'{App.UserCode}'");
                    bool isAdm = lvDt.Rows.Count > 0 && (lvDt.Rows[0]["lev"]?.ToString()?.Trim() == "0");
                    // The gate is reloaded for the signed-in user and company, and
                    // OnPermissionsReloaded tells listeners to refresh.
                    Work_Hub.Services.PermissionGate.Load(App.UserCode, App.CompanyId, isAdm);
                    OnPermissionsReloaded?.Invoke();
                }
                catch { /* best-effort — never block the pull cycle on a gate refresh failure */ }
            }

            // Table failures do not change this result once any query has reached the server.
            return serverReached;
        }
    }
}

/*
 * Uploads pending rows from the local_change table to the server. Unsynced rows with fewer than
 * five retries are read in change order, and rows that touch the same record (matched by the
 * table's key columns) are merged into one group. Each group becomes one server statement: a
 * soft-delete UPDATE, an UPSERT or an UPDATE, with a signal upsert appended. Statements are sent
 * in windows, either as one batch request or as four statements per request. Synced ids are marked
 * done, and after a failed request each statement is retried alone. Rate-limit errors set a
 * throttle that ends this pass and blocks later passes until `_throttleUntil`, while
 * `_pushBatchSize` and the proof flags carry across calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Work_Hub.Services;

namespace Work_Hub.Helpers
{
    /// <summary>
    /// محرك المزامنة: يرفع تغييرات local_change إلى السيرفر.
    ///
    /// الآلية:
    ///   Push: INSERT → UPSERT، وDELETE → UPDATE is_deleted، والباقى UPDATE (أو UPSERT لو الصف موجود محليًا).
    /// </summary>
    public partial class SyncEngine : IDisposable
    {
        private async Task PushLocalChanges()
        {
            // While a throttle window set by Throttle is still open, the pass returns before
            // reading the queue at all.
            if (DateTime.Now < _throttleUntil) return;
            try
            {
                // Ordering by change_date and then Id makes later edits of a record merge over
                // earlier ones. Rows stop being picked up once retry_count reaches 5.
                var changes = Work_Hub.Services.RawDb.ExecuteQuery(@"SELECT Id, table_name, record_id, action_type, new_data 
              FROM local_change 
              WHERE is_synced = '0' AND retry_count < 5 
              ORDER BY change_date,Id");

                // An empty queue still refreshes the pending counter before returning.
                if (changes.Rows.Count == 0) { UpdatePendingCount(); return; }

                // The company code goes into every WHERE clause and UPSERT, so without it no
                // statement can target the right rows. The rows stay queued untouched.
                int companyCode = App.CompanyId;
                if (companyCode <= 0)
                {
                    // لو كود الشركة غير معروف (لم يُجلب بعد) لا نرفع بسجل فارغ — نؤجّل الرفع للدورة القادمة.
                    LogSync("Push", "تأجيل الرفع: كود الشركة غير معروف بعد", "INFO");
                    return;
                }

                // دمج تغييرات الصف الواحد فى مجموعة واحدة بمفتاح الصف.
                var groups = new Dictionary<string, (List<int> Ids, string TableName, int RecordId, string Action, bool HasInsert, Dictionary<string, JsonElement> Data)>();
                // Each group holds the ids of every merged change row, plus the table, record id
                // and action of the newest row. HasInsert stays true once any merged row was an
                // INSERT.
                foreach (DataRow row in changes.Rows)
                {
                    int rowId = Convert.ToInt32(row["Id"]);
                    string table = row["table_name"].ToString();
                    int recordId = Convert.ToInt32(row["record_id"]);
                    string actionType = row["action_type"].ToString();
                    // A DBNull new_data turns into an empty string here, so the IsNullOrEmpty
                    // check below treats it as no data.
                    string newDataJson = row["new_data"]?.ToString();

                    Dictionary<string, JsonElement> changeData = null;
                    try
                    {
                        if (!string.IsNullOrEmpty(newDataJson))
                        {
                            var raw = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(newDataJson);
                            if (raw != null)
                            {
                                // البيانات قد تحمل نفس الاسم بحالة أحرف مختلفة (TaskId + taskId) —
                                // نجمعها فى قاموس لا يفرّق بين الحالتين.
                                changeData = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
                                // Example: raw {"TaskId":5,"taskId":7} gives taskId=7, and raw
                                // {"taskId":7,"TaskId":5} also keeps 7, because an uppercase
                                // duplicate never replaces an existing entry.
                                foreach (var kv in raw)
                                {
                                    // المفتاح الذى يبدأ بحرف صغير يغلب عند التكرار.
                                    if (!changeData.ContainsKey(kv.Key) || char.IsLower(kv.Key[0])) changeData[kv.Key] = kv.Value;
                                }
                            }
                        }
                    }
                    catch { }

                    // When parsing failed, changeData is null and the key falls back to the change
                    // row id, so that row is never merged with another.
                    string groupKey = BuildChangeGroupKey(table, changeData, rowId);
                    if (groups.TryGetValue(groupKey, out var g))
                    {
                        g.Ids.Add(rowId);
                        if (changeData != null) MergeChangeData(g.Data, changeData);
                        // The tuple is a value, so it is written back with the newest action and
                        // record id. The Ids list and Data dictionary are shared references
                        // updated in place. Example: INSERT then UPDATE of the same key ends as
                        // Action UPDATE with HasInsert true, which is pushed as UPSERT.
                        groups[groupKey] = (g.Ids, table, recordId, actionType, g.HasInsert || actionType == "INSERT", g.Data);
                    }
                    else
                    {
                        // A group without data still gets an empty dictionary, so the later
                        // Data.Count checks need no null test.
                        groups[groupKey] = (new List<int> { rowId }, table, recordId, actionType,
                            actionType == "INSERT", changeData ?? new Dictionary<string, JsonElement>());
                    }
                }

                // نبنى الأوامر أولاً ثم نرفعها على دفعات
                var allGroups = groups.Values.ToList();
                // أمان ضد دورة لا تتقدّم: سقف صلب لعدد التكرارات.
                int pushGuard = 0; const int MaxPushGuard = 2000;
                // The offset moves forward by one window after each pass, except when the server
                // reports batches unsupported. In that case the same offset is retried with a
                // smaller window. pushGuard caps the loop at 2000 iterations even if the offset
                // stops advancing.
                for (int offset = 0; offset < allGroups.Count && pushGuard++ < MaxPushGuard; )
                {
                    // A window holds at least four groups. It is cut from allGroups on every
                    // iteration, so shrinking `_pushBatchSize` mid-pass regroups the remaining
                    // work without duplicates.
                    int take = Math.Max(4, _pushBatchSize);
                    var windowGroups = allGroups.Skip(offset).Take(take).ToList();
                    var sqls    = new List<string>();
                    // The lists below are parallel and indexed by statement position. They let a
                    // failed batch be retried and marked statement by statement.
                    var sqlIds  = new List<List<int>>();            // ids per SQL for selective mark on partial failure
                    var sqlTables = new List<string>();
                    var sqlRebuild = new List<Func<string>>();       // يعيد بناء أمر الصف كـ UPSERT عند الحاجة
                    var allIds  = new List<int>();
                    foreach (var g in windowGroups)
                    {
                        // jsonData is null when the merged group carries no fields.
                        string jsonData = g.Data.Count > 0 ? JsonSerializer.Serialize(g.Data) : null;
                        string sql;
                        // Deletes become soft deletes. With data, every non-company key column
                        // must be present, or no statement is built. Without data, the table's
                        // code column is matched against the record id. Any other case yields no
                        // statement.
                        if (g.Action == "DELETE")
                        {
                            // الحذف: نستهدف الصف بمفاتيحه المعرّفة من البيانات، وعند غياب البيانات نستعمل عمود code إن وُجد.
                            var timDef = GetSyncTables().FirstOrDefault(t => t.TableName.Equals(g.TableName, StringComparison.OrdinalIgnoreCase));
                            if (timDef != null && g.Data.Count > 0)
                            {
                                var whereParts = new List<string> { $"company_code = '{companyCode}'" };
                                bool keysMissing = false;
                                foreach (string key in timDef.KeyColumns)
                                {
                                    if (key.Equals("company_code", StringComparison.OrdinalIgnoreCase)) continue;
                                    // Each key is compared as text on the server. A string value
                                    // is used unquoted, while other kinds use their raw JSON, so
                                    // the number 12 becomes task_id::text = '12'.
                                    if (g.Data.TryGetValue(key, out JsonElement kv)) whereParts.Add($"{key}::text = '{SafePg(kv.ValueKind == JsonValueKind.String ? kv.GetString() ?? "" : kv.GetRawText())}'");
                                    else keysMissing = true;
                                }
                                // modified_by_device is set only when the server table has that
                                // column.
                                string delSet = timDef.ServerColumns.Contains("modified_by_device", StringComparer.OrdinalIgnoreCase)
                                    ? $"is_deleted = true, modified_at = NOW(), modified_by_device = '{SafePg(_deviceId)}'"
                                    : "is_deleted = true, modified_at = NOW()";
                                sql = keysMissing ? null : $"UPDATE {g.TableName} SET {delSet} WHERE {string.Join(" AND ", whereParts)}";
                            }
                            else if (timDef != null && timDef.ServerColumns.Contains("code", StringComparer.OrdinalIgnoreCase))
                                sql = $"UPDATE {g.TableName} SET is_deleted = true, modified_at = NOW() WHERE company_code = '{companyCode}' AND code::text = '{g.RecordId}'";
                            else
                                sql = null;
                        }
                        else if (g.HasInsert)
                        {
                            // Any group that saw an INSERT is pushed as UPSERT, even if later
                            // changes updated it, because the server may not have the row yet.
                            sql = BuildUpsertSql(companyCode, g.TableName, g.RecordId, jsonData);
                        }
                        else
                        {
                            var tDef = GetSyncTables().FirstOrDefault(
                                t => t.TableName.Equals(g.TableName, StringComparison.OrdinalIgnoreCase));
                            // لو السجل موجود محليًا نرفعه بـ UPSERT
                            bool localExists = tDef != null && ReadLocalRowAsJson(g.TableName, tDef, g.Data) != null;
                            // An existing local row is pushed whole as UPSERT. Otherwise a plain
                            // UPDATE is tried. If that cannot be built (unknown table, missing
                            // keys or nothing to set), UPSERT is the last resort.
                            sql = localExists ? BuildUpsertSql(companyCode, g.TableName, g.RecordId, jsonData) : null;
                            sql = sql ?? BuildUpdateSql(companyCode, g.TableName, g.RecordId, jsonData)
                                      ?? BuildUpsertSql(companyCode, g.TableName, g.RecordId, jsonData);
                        }
                        if (!string.IsNullOrEmpty(sql))
                        {
                            // The signal upsert travels in the same statement string, so it runs
                            // only in the request that carries the change.
                            sql = sql + "; " + SignalUpsertSql(companyCode, g.TableName);
                            sqls.Add(sql);
                            sqlIds.Add(g.Ids);
                            sqlTables.Add(g.TableName);
                            // Deletes cannot be rebuilt as UPSERT. The null placeholder keeps
                            // sqlRebuild aligned with sqls.
                            if (g.Action == "DELETE") sqlRebuild.Add(() => null);
                            else
                            {
                                var capG = g; var capJson = jsonData;
                                // The closure captures this group's table, record id and JSON, so
                                // the statement can be regenerated as UPSERT after a
                                // conflict-target error.
                                sqlRebuild.Add(() =>
                                {
                                    string s2 = BuildUpsertSql(companyCode, capG.TableName, capG.RecordId, capJson);
                                    return string.IsNullOrEmpty(s2) ? null : s2 + "; " + SignalUpsertSql(companyCode, capG.TableName);
                                });
                            }
                            // allIds only gathers ids whose statement was built. Ids that could
                            // not be built are marked failed in the else branch below.
                            allIds.AddRange(g.Ids);
                        }
                        else
                        {
                            // لا أمر يُولد (مفتاح ناقص/تعريف جدول غير معروف) — نسجّلها كفشل.
                            foreach (int idd in g.Ids) MarkChangeFailed(idd, "تعذر بناء أمر السيرفر — تحقق من تعريف الجدول (" + g.TableName + ") واكتمال مفاتيح السجل فى البيانات");
                        }
                    }
                    // When no group in the window produced a statement, the window is skipped
                    // without a server call.
                    if (sqls.Count == 0) { offset += take; continue; }

                    bool ok; string error;
                    if (_pushBatchSize > 4)
                    {
                        var br = await ServerSyncHelper.ExecuteBatchOnServerAsync(sqls);
                        // Both flags are one-time switches that only control the informational
                        // logs. The first logs a single batch of ten or more statements, and the
                        // second logs the first successful batch.
                        if (br.Ok && sqls.Count >= 10 && !_batchProvedUnderLoad) { _batchProvedUnderLoad = true; LogSync("PushBatch", $"📦 دفعة {sqls.Count} أمر فى طلب واحد — بدل {sqls.Count} طلب منفصل", "INFO"); }
                        if (br.Ok && !_batchProved)
                        {
                            _batchProved = true;
                            LogSync("PushBatch", $"✅ دفعة موسّعة ناجحة ({sqls.Count} أمر فى طلب واحد) — السيرفر يدعمها", "INFO");
                        }
                        if (br.Unsupported)
                        {
                            // السيرفر لا يدعم الدفعات الموسّعة — نرجع لأربعة أوامر لكل طلب.
                            _pushBatchSize = 4;
                            LogSync("PushBatch", "السيرفر لا يدعم الدفعات الموسّعة — الرجوع لأربعة أوامر لكل طلب", "ERROR");
                            // The offset is left unchanged, so the next iteration resends this
                            // window through the four-slot path with take now 4.
                            continue;
                        }
                        ok = br.Ok; error = br.Error;
                    }
                    else
                    {
                        (bool Success, string Error) r = await ServerSyncHelper.ExecuteOnServerAsync(sqls.Count > 0 ? sqls[0] : "", sqls.Count > 1 ? sqls[1] : "", sqls.Count > 2 ? sqls[2] : "", sqls.Count > 3 ? sqls[3] : "");
                        // Unused slots of the four-statement call get empty strings. At most four
                        // statements reach here because take is 4 whenever `_pushBatchSize` is 4
                        // or less.
                        ok = r.Success; error = r.Error;
                    }

                    // السيرفر يحدّ الطلبات — نؤجّل الرفع ونخرج.
                    if (!ok && IsRateLimited(error))
                    {
                        // A rate limit leaves every change of this and later windows pending, not
                        // failed, for a later pass.
                        Throttle(error);
                        break;
                    }

                    if (ok)
                    {
                        _throttleStreak = 0;   // نجحت دفعة — نعود للإيقاع الكامل.
                        string idList = string.Join(",", allIds);
                        // All ids of the window are marked synced in one local UPDATE, using the
                        // local database clock for sync_date.
                        Work_Hub.Services.RawDb.ExecuteNonQuery(
                            "UPDATE local_change SET is_synced = '1', sync_date = GETDATE() WHERE Id IN (" + idList + ")");
                        UpdatePendingCount();
                    }
                    else
                    {
                        // فشلت الدفعة كلها — نجرّب كل أمر على انفراد.
                        bool anyServerOk = false;
                        // The whole request failed, so each statement is sent alone. Statements
                        // that succeed are marked synced and the others are recorded as failures.
                        for (int si = 0; si < sqls.Count; si++)
                        {
                            (bool Success, string Error) single = await ServerSyncHelper.ExecuteOnServerAsync(sqls[si], "", "", "");
                            // A rate limit stops the per-statement retries. The remaining
                            // statements stay pending and are not counted as failures.
                            if (!single.Success && IsRateLimited(single.Error)) { Throttle(single.Error); break; }
                            if (single.Success)
                            {
                                anyServerOk = true;
                                string idL = string.Join(",", sqlIds[si]);
                                if (!string.IsNullOrEmpty(idL))
                                    Work_Hub.Services.RawDb.ExecuteNonQuery("UPDATE local_change SET is_synced = '1', sync_date = GETDATE() WHERE Id IN (" + idL + ")");
                            }
                            else
                            {
                                // هدف التعارض غير موجود على السيرفر — نعلّم الجدول ونعيد بناء الأمر ونرفعه مرة أخرى.
                                if (si < sqlTables.Count && LooksLikeMissingConflictTarget(single.Error))
                                {
                                    // The table is marked before the rebuild, and the rebuild
                                    // calls BuildUpsertSql again for this group's data. The index
                                    // checks guard the parallel lists.
                                    MarkTableNoUpsert(sqlTables[si], single.Error);
                                    string rebuiltSql = si < sqlRebuild.Count ? sqlRebuild[si]() : null;
                                    if (!string.IsNullOrEmpty(rebuiltSql))
                                    {
                                        (bool Success, string Error) aloneRetry = await ServerSyncHelper.ExecuteOnServerAsync(rebuiltSql, "", "", "");
                                        if (aloneRetry.Success)
                                        {
                                            anyServerOk = true;
                                            string idL = string.Join(",", sqlIds[si]);
                                            if (!string.IsNullOrEmpty(idL))
                                                Work_Hub.Services.RawDb.ExecuteNonQuery("UPDATE local_change SET is_synced = '1', sync_date = GETDATE() WHERE Id IN (" + idL + ")");
                                            // A successful rebuilt statement skips the failure
                                            // marking below.
                                            continue;
                                        }
                                        // نحتفظ برسالة الإعادة للتشخيص.
                                        single.Error = aloneRetry.Error;
                                    }
                                }

                                // Every change merged into the statement is recorded as failed
                                // with the last error seen, which may be the rebuilt statement's
                                // error.
                                foreach (int idd in sqlIds[si]) MarkChangeFailed(idd, single.Error);
                            }
                        }
                        UpdatePendingCount();
                        // A throttle set during the retries ends the pass, and later windows wait
                        // for the next pass.
                        if (DateTime.Now < _throttleUntil)
                        {
                            break;
                        }
                        else if (!anyServerOk)
                        {
                            // When no single statement got through, the batch error is reported
                            // and the pass stops. A partly successful window moves on to the next
                            // one.
                            OnSyncError?.Invoke("Push failed: " + error);
                            break;
                        }
                    }
                    offset += take;
                }
                // The final refresh reflects all marking done in this pass.
                UpdatePendingCount();
            }
            catch (Exception ex) { OnSyncError?.Invoke("Push: " + ex.Message); }
        }

        /// <summary>مفتاح دمج تغييرات نفس الصف محليًا.</summary>
        private string BuildChangeGroupKey(string table, Dictionary<string, JsonElement> data, int changeRowId)
        {
            try
            {
                // Without data or key definitions, the key is unique to the change row, so that
                // row is pushed on its own.
                if (data == null || data.Count == 0) return $"{table}|row{changeRowId}";
                var def = GetSyncTables().FirstOrDefault(
                    t => t.TableName.Equals(table, StringComparison.OrdinalIgnoreCase));
                if (def == null || def.KeyColumns == null || def.KeyColumns.Length == 0)
                    return $"{table}|row{changeRowId}";
                var parts = new List<string>();
                foreach (string k in def.KeyColumns)
                {
                    if (k.Equals("company_code", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!data.TryGetValue(k, out JsonElement kv))
                        return $"{table}|row{changeRowId}";
                    // The raw JSON text keeps string quotes. Example: key task_id with value 12
                    // gives "tasks|task_id=12", and code "A1" gives tasks|code="A1". Lookups use
                    // the data's own comparer, which is case-insensitive for dictionaries built in
                    // PushLocalChanges.
                    parts.Add(k + "=" + kv.GetRawText());
                }
                // A table whose only key is company_code gets one shared key, so all its changes
                // in a pass merge into one group.
                if (parts.Count == 0) return table + "|singleton";
                return table + "|" + string.Join("|", parts);
            }
            catch { return $"{table}|row{changeRowId}"; }
        }

        /// <summary>
        /// دمج src فوق target؛ القيم الفارغة لا تغلب قيمة موجودة.
        /// </summary>
        private static void MergeChangeData(Dictionary<string, JsonElement> target, Dictionary<string, JsonElement> src)
        {
            foreach (var kv in src)
            {
                // Example: target {name:"A"} merged with src {name:"", note:"x"} gives {name:"A",
                // note:"x"}. Empty or null values fill missing keys but never replace existing
                // ones.
                bool emptyString = kv.Value.ValueKind == JsonValueKind.String
                    && string.IsNullOrEmpty(kv.Value.GetString());
                bool undefined = kv.Value.ValueKind == JsonValueKind.Undefined
                    || kv.Value.ValueKind == JsonValueKind.Null;
                if (!(emptyString || undefined) || !target.ContainsKey(kv.Key))
                    target[kv.Key] = kv.Value;
            }
        }

        private string BuildUpdateSql(int companyCode, string tableName, int recordId, string newDataJson)
        {
            try
            {
                if (string.IsNullOrEmpty(newDataJson)) return null;
                // The JSON is parsed again into a fresh dictionary, which
                // TryRecoverKeysFromLocalId may extend with recovered keys.
                var data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(newDataJson);
                if (data == null) return null;

                var def = GetSyncTables().FirstOrDefault(
                    t => t.TableName.Equals(tableName, StringComparison.OrdinalIgnoreCase));
                // An unknown table yields null, so the caller falls back to UPSERT.
                if (def == null) return null;

                // البيانات قد تخلو من المفاتيح — نستعيدها من الصف المحلى (Id).
                TryRecoverKeysFromLocalId(tableName, def, recordId, data);

                var setClauses = new List<string>();
                var whereClauses = new List<string> { $"company_code = '{companyCode}'" };

                // Each non-company key must be present. String keys are quoted through SafePg,
                // while numbers and other kinds are written as raw JSON.
                foreach (string key in def.KeyColumns)
                {
                    if (key.Equals("company_code", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!data.ContainsKey(key)) return null; // مفتاح ناقص — لا أمر
                    var kv = data[key];
                    if (kv.ValueKind == JsonValueKind.String)
                        whereClauses.Add(key + " = '" + SafePg(kv.GetString()) + "'");
                    else
                        whereClauses.Add(key + " = " + kv.GetRawText());
                }

                // حقول لا تُكتب أبدًا كقيمة
                var keyCols = new HashSet<string>(def.KeyColumns, StringComparer.OrdinalIgnoreCase);
                // Protected and key columns are never set, except a column that KeepsEarliest
                // reports. That column passes through to the LEAST branch below.
                var protectedCols = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "company_id", "Id", "Iding", "pc_nm", "modified_by", "modified_date", "created_by", "created_date" };
                // تُكتب فقط الأعمدة الموجودة فى السيرفر
                var serverColSet = new HashSet<string>(def.ServerColumns, StringComparer.OrdinalIgnoreCase);

                foreach (var kv in data)
                {
                    if (keyCols.Contains(kv.Key)) continue;
                    if (protectedCols.Contains(kv.Key))
                    {
                        // العمود المحمى لا يُكتب، إلا العمود الذى يحتفظ بأقدم قيمة.
                        if (!KeepsEarliest(tableName, kv.Key)) continue;
                    }
                    // Fields with no matching server column are dropped, so extra local fields do
                    // not break the statement.
                    if (!serverColSet.Contains(kv.Key)) continue; // لا يوجد عمود بهذا الاسم فى الخادم أصلًا
                    string val;
                    if (KeepsEarliest(tableName, kv.Key))
                    {
                        // LEAST keeps the earlier of the server and incoming timestamps. Example:
                        // server 10:00 and incoming 09:00 gives 09:00, while incoming 11:00 leaves
                        // 10:00. An unparsable value is skipped.
                        string leastVal = SyncDateNormalizer.ToPgTimestampLiteral(kv.Value);
                        if (leastVal != "NULL") setClauses.Add($"{kv.Key} = LEAST({kv.Key}, {leastVal})");
                        continue;
                    }

                    // علامة المسح الصريح على أعمدة الوقت/التاريخ تُكتب NULL مباشرة.
                    if (kv.Value.ValueKind == JsonValueKind.String && kv.Value.GetString() == CLEAR_MARKER
                        && (IsTimeOfDayColumn(tableName, kv.Key) || IsDateTimeColumn(kv.Key) || IsDateColumn(kv.Key)))
                    { setClauses.Add(kv.Key + " = NULL"); continue; }
                    if (IsTimeOfDayColumn(tableName, kv.Key))
                    {
                        // Time, timestamp and date columns are normalized to PostgreSQL literals.
                        // A value that converts to NULL is skipped, so a blank local field keeps
                        // the server value.
                        string tv = SyncDateNormalizer.ToPgTimeLiteral(kv.Value);
                        // القيمة الفارغة لا تمسح القيمة الموجودة على السيرفر.
                        if (tv != "NULL") setClauses.Add(kv.Key + " = " + tv);
                        continue;
                    }
                    if (IsDateTimeColumn(kv.Key)) { string tsw = SyncDateNormalizer.ToPgTimestampLiteral(kv.Value); if (tsw != "NULL") setClauses.Add(kv.Key + " = " + tsw); continue; }
                    if (IsDateColumn(kv.Key)) { string d = SyncDateNormalizer.ToPgDateLiteral(kv.Value); if (d != "NULL") setClauses.Add(kv.Key + " = " + d); continue; }

                    // Strings that are empty or spell NULL are skipped. CLEAR_MARKER writes NULL.
                    // JSON objects, arrays and nulls are never written.
                    switch (kv.Value.ValueKind)
                    {
                        case JsonValueKind.String:
                            {
                                string sv = kv.Value.GetString();
                                if (sv == CLEAR_MARKER) val = "NULL";
                                else if (string.IsNullOrEmpty(sv) || sv.Equals("NULL", StringComparison.OrdinalIgnoreCase)) continue;
                                else val = "'" + SafePg(sv) + "'"; break;
                            }
                        case JsonValueKind.Number: val = kv.Value.GetRawText(); break;
                        case JsonValueKind.True: val = "true"; break;
                        case JsonValueKind.False: val = "false"; break;
                        default: continue;
                    }
                    setClauses.Add(kv.Key + " = " + val);
                }

                // لا حقول تستحق التحديث
                if (setClauses.Count == 0) return null;

                // modified_at and the device stamp are added only after at least one real field
                // made it into the SET list.
                setClauses.Add("modified_at = NOW()");
                if (serverColSet.Contains("modified_by_device"))
                    setClauses.Add("modified_by_device = '" + SafePg(_deviceId) + "'");

                // Example result: UPDATE tasks SET title = 'x', modified_at = NOW() WHERE
                // company_code = '7' AND task_id = 12.
                return $"UPDATE {tableName} SET {string.Join(", ", setClauses)} WHERE {string.Join(" AND ", whereClauses)}";
            }
            catch { return null; }
        }

        /// <summary>يستعيد مفاتيح الصف الناقصة من صفه المحلى (Id) إن كان موجودًا.</summary>
        private bool TryRecoverKeysFromLocalId(string tableName, SyncTableDef def, int recordId,
            Dictionary<string, JsonElement> data)
        {
            // Without key definitions or a positive local Id there is nothing to recover from.
            if (def?.KeyColumns == null || def.KeyColumns.Length == 0) return false;
            if (recordId <= 0) return false;

            // Only keys other than company_code that are absent from the data are recovered.
            var missing = def.KeyColumns
                .Where(k => !k.Equals("company_code", StringComparison.OrdinalIgnoreCase))
                .Where(k => !data.ContainsKey(k))
                .ToList();
            if (missing.Count == 0) return false; // لا حاجة

            try
            {
                // All local columns of the sync definition are read from the row with that Id.
                string cols = string.Join(", ", def.LocalColumns.Select(c => "[" + c + "]"));
                var rows = Work_Hub.Services.RawDb.ExecuteQuery(
                    $"SELECT TOP 1 {cols} FROM [{tableName}] WHERE [Id] = {recordId}");
                if (rows.Rows.Count == 0) return false;

                var row = rows.Rows[0];
                // نتأكد أن الصف المحلى هو نفسه: القيم النصية المشتركة غير الفارغة يجب أن تتطابق، ولابد من واحدة على الأقل.
                int local = 0, mismatch = 0;
                // Identity check: every string field in the data that also has a non-blank local
                // value must match that value, ignoring case and surrounding spaces. Numbers,
                // booleans and blank values are not compared.
                foreach (var kv in data)
                {
                    if (kv.Value.ValueKind != JsonValueKind.String || !row.Table.Columns.Contains(kv.Key)) continue;
                    object v = row[kv.Key];
                    if (v == null || v == DBNull.Value) continue;
                    string a = (Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? "").Trim();
                    string b = (kv.Value.GetString() ?? "").Trim();
                    if (a.Length == 0 || b.Length == 0) continue;
                    local++;
                    if (!string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) mismatch++;
                }
                // Any mismatch means the Id points at a different record, so no keys are taken
                // from it.
                if (mismatch > 0) return false; // الصف المحلى لا يطابق البيانات
                // At least one compared field is required, so an unconfirmed row never supplies
                // keys.
                if (local == 0) return false; // لا قيم مشتركة تؤكد الهوية

                foreach (string key in missing)
                {
                    // A missing column, a null value or an empty value aborts recovery. Keys
                    // filled before the abort stay in the data.
                    if (!row.Table.Columns.Contains(key)) return false;
                    object v = row[key];
                    if (v == null || v == DBNull.Value) return false;
                    string val = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? "";
                    if (val.Length == 0) return false;
                    // Recovered values are stored as JSON strings, so 42 becomes "42" and later
                    // produces key = '42'. Clone keeps the element valid after the parsed document
                    // is gone.
                    data[key] = JsonDocument.Parse(JsonSerializer.Serialize(val)).RootElement.Clone();
                }
                // Recovery is logged only when every missing key was filled.
                LogSync("Push", $"استُرجع مفتاح {tableName} من الصفّ المحلى (Id={recordId})", "INFO");
                return true;
            }
            catch { return false; }
        }

    }
}

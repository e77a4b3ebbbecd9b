using System;
using System.Data;
using System.Net.Http;
using System.Security;
using System.Text.Json;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO.Compression;
using DocumentFormat.OpenXml.Packaging;
using Work_Hub.Data;
using Work_Hub.Models;
using Work_Hub.Services;

namespace Work_Hub.Helpers
{
    public partial class SyncEngine : IDisposable
    {
        private static SyncEngine _instance;
        private int _fullScanResume = 0;       // شريط الـ scan الدوري

        // ── دفعات الـ push ──
        private bool _batchProved;             // أثبتت الدفعة نفسها على السيرفر
        private bool _batchProvedUnderLoad;
        private const int PUSH_BATCH_MIN = 4;  // الدفعة لا تقل عن نصف التصميم
        private System.Threading.Timer _syncTimer;
        private System.Threading.Timer _pushTimer; // فحص خفيف للدفع السريع
        private int _pullCycle;
        private bool _isRunning = false;
        private int _syncGate;                 // 0 = متاح · 1 = مزامنة جارية (منع التداخل)
        public const string CLEAR_MARKER = "__CLEAR__";
        private string _deviceId;
        private const int PULL_OVERLAP_MINUTES = 2;

        // مفتاح إعادة الدفع الكامل
        private const string ResyncRegPath = "Software\\Jalnetor\\Work_Hub_HR.13\\setting";
        private const string ResyncFlagName = "FullResyncAll";

        // Backfill لـ modified_at على السيرفر حيث modified_at IS NULL.
        private const string ModAtFixName = "ModifiedAtBackfillDone";

        // Schema revision — بدّل رقمها بعد أيّ ALTER في السكيمة.
        // يُدوَّن في HKCU\...\setting\SchemaMigrationDone بعد نجاح الترحيل على سيرفر الشركة.
        private const int PG_SCHEMA_REV = 109;

        private const string PG_SCHEMA_REV_MARKER = "__pg_schema_rev"; // صف في sync_status قيمته الـ rev المُثبَّت

        // هل فحص السكيمة دُوّن على السيرفر الحالي بنجاح (مرة لكل تشغيل).
        private bool _pgSchemaEnsured = false;
        public const string DevMachine = "JALNETOR"; // الآلة المصرّح لها بالتعديل

        // علامة «انصراف غير مسجَّل»
        private const string ATT_NOTE_FORGOT = "[انصراف غير مسجَّل — يُدخله المحاسب]";

        public static SyncEngine Instance
        {
            get
            {
                // The second null check inside the lock stops two threads that both passed the
                // first check from each building an instance; only the thread that takes the lock
                // first constructs it.
                if (_instance == null)
                    lock (_lock)
                        if (_instance == null) _instance = new SyncEngine();
                return _instance;
            }
        }

        // ─── دخول/خروج المزامنة (مرة في كل وقت) ───
        private bool TryEnterSync() => Interlocked.CompareExchange(ref _syncGate, 1, 0) == 0;
        /// <summary>
        /// This resets the gate without checking who holds it, so call it only from the finally of
        /// a caller whose TryEnterSync returned true. Otherwise it would let a second sync run
        /// alongside one still in progress.
        /// </summary>
        private void ExitSync() => Interlocked.Exchange(ref _syncGate, 0);

        public event Action<string, int> OnDataUpdated;
        public event Action<string, int, int> OnPullTableStart; // (table, index1based, total)
        public event Action<string> OnSyncError;
        public event Action OnPermissionsReloaded;

        public event Action<SyncStatus> OnStatusChanged;
        public event Action<int> OnPendingCountChanged;

        public SyncStatus CurrentStatus { get; private set; } = SyncStatus.Disconnected;
        public int PendingCount { get; private set; } = 0;

        public void Start(int intervalSeconds = 30, int pushSeconds = 5)
        {
            // In read-only mode _isRunning stays false and no timers are created.
            if (ReadOnlyGate.Enabled) return; // وضع القراءة: لا دفع ولا سحب — العرض من القرص المحلي
            if (_isRunning) return;
            _isRunning = true;
            _deviceId = GetDeviceId();
            // جاهزية المحلي قبل أوّل دفع/سحب — كل EnsureLocal idempotent.
            // كل استدعاء يبتلع استثناءه (الآلة قد تكون أوفلاين الآن).
            try { ContractSchema.EnsureLocal(); } catch { }
            try { ProSchema.EnsureLocal(); } catch { }
            try { ProvisionService.EnsureLocal(); } catch { }
            try { RequisitionSchema.EnsureLocal(); } catch { }
            try { RecruitFlowSchema.EnsureLocal(); } catch { }
            try { ItAssetsSchema.EnsureLocal(); } catch { }
            try { FleetSchema.EnsureLocal(); } catch { }
            try { CampSchema.EnsureLocal(); } catch { }
            try { WorkflowSchema.EnsureLocal(); } catch { }
            try { EnsureLocalSchema(); } catch { }
            try { ResetFailedChanges(); } catch { }   // 0244: إعادة تأهيل صفوف فشلت سابقاً

            // إثراء موحّد — الإقلاع: مرة واحدة (مع الـ backfill).
            try { EnsureFullPushOnce(); } catch { }
            try { BackfillServerModifiedAtOnce(); } catch { }   // backfill لـ modified_at للصفوف القديمة

            // دفعة فورية + حلقة fire-and-forget (المؤقّت لا ينتظر).
            _ = Task.Run(async () => await SyncNow());

            _syncTimer = new System.Threading.Timer(
                async _ => await SyncNow(),
                null, TimeSpan.FromSeconds(intervalSeconds),
                TimeSpan.FromSeconds(intervalSeconds));
            _pushTimer = new System.Threading.Timer(          // مسار الدفع السريع
                async _ => await QuickPush(),
                null, TimeSpan.FromSeconds(pushSeconds), TimeSpan.FromSeconds(pushSeconds));
        }

        /// <summary>
        /// Stop disposes the timers but does not cancel a sync that is already running. It also
        /// lets Start run again.
        /// </summary>
        public void Stop()
        {
            _isRunning = false;
            _syncTimer?.Dispose(); _syncTimer = null;
            _pushTimer?.Dispose(); _pushTimer = null;
            SetStatus(SyncStatus.Disconnected);
        }

        // ─── Quick push: فحص خفيف وإرسال فوري ───
        // لا ينتظر: إن كانت مزامنة جارية يتخطّى الدورة.
        private async Task QuickPush()
        {
            if (App.CompanyId <= 0) return;
            // The pending count is checked before taking the gate, so an empty queue never holds
            // the gate and never makes SyncNow skip its cycle.
            if (LocalPendingCount() <= 0) return;
            if (!TryEnterSync()) return;
            try
            {
                await PushLocalChanges();
                LastSyncTime = DateTime.Now;
            }
            catch { }
            finally { ExitSync(); }
        }

        // ─── هل توجد صفوف للدفع (فحص سريع) ───
        private int LocalPendingCount()
        {
            try
            {
                // Rows with retry_count of 5 or more are left out, so rows that have failed
                // repeatedly do not keep waking the quick push.
                var t = RawDb.ExecuteQuery("SELECT COUNT(*) FROM local_change WHERE is_synced = '0' AND retry_count < 5");
                // An empty result counts as 0. A failed query is also treated as 0, so QuickPush
                // then does nothing.
                return t.Rows.Count > 0 ? Convert.ToInt32(t.Rows[0][0]) : 0;
            }
            catch { return 0; }
        }

        // ─── إثراء موحّد مرة واحدة لكل مثبّت ───
        public void EnsureFullPushOnce()
        {
            string already;
            try
            {
                already = Microsoft.Win32.Registry
                    .GetValue(@"HKEY_CURRENT_USER\" + ResyncRegPath, ResyncFlagName, "")?.ToString() ?? "";
            }
            catch { already = ""; }
            // Only a trimmed "Y", in any case, counts as done. A missing value or a failed read
            // runs the job again. The flag is under HKCU, so it applies per Windows user.
            if (string.Equals(already.Trim(), "Y", StringComparison.OrdinalIgnoreCase)) return;

            _ = Task.Run(async () =>
            {
                try
                {
                    int inserted = 0;
                    foreach (var def in GetSyncTables())
                    {
                        try
                        {
                            string t = def.TableName;
                            string kc = (def.KeyColumns != null && def.KeyColumns.Length > 0)
                                        ? def.KeyColumns[0] : "code";
                            var cols = def.LocalColumns.Where(c => def.ServerColumns.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
                            // Every key column is added even if it is missing from either column
                            // list, so the queued JSON always carries the row's key.
                            foreach (var key in def.KeyColumns)
                                if (!cols.Contains(key, StringComparer.OrdinalIgnoreCase)) cols.Add(key);
                            if (cols.Count == 0) continue;
                            string colList = string.Join(", ", cols.Select(c => $"s.[{c}] AS [{c}]"));
                            // The IF skips tables or key columns that do not exist locally. NOT
                            // EXISTS skips rows that already have an unsynced change queued, so a
                            // rerun does not queue duplicates. Only the first key column becomes
                            // record_id.
                            string q = $@"
IF OBJECT_ID('{t}','U') IS NOT NULL AND COL_LENGTH('{t}','{kc}') IS NOT NULL
INSERT INTO local_change (table_name, record_id, action_type, change_date, new_data, is_synced, user_code, pc_nm)
SELECT N'{t}', s.[{kc}], 'INSERT', GETDATE(),
       (SELECT {colList} FOR JSON PATH, WITHOUT_ARRAY_WRAPPER),
       '0', {App.UserCode}, HOST_NAME()
FROM [{t}] s
WHERE NOT EXISTS (SELECT 1 FROM local_change lc
                  WHERE lc.table_name = N'{t}' AND lc.record_id = s.[{kc}] AND lc.is_synced = '0');";
                            inserted += RawDb.ExecuteNonQuery(q);
                        }
                        catch { }
                    }

                    // Mark done regardless of the push result — otherwise the job re-fires every startup.
                    try { Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\" + ResyncRegPath, ResyncFlagName, "Y"); } catch { }

                    // then push, and reset the pull watermarks for a full re-pull
                    if (inserted > 0)
                    {
                        // The push runs only if at least one row was queued. The watermark reset
                        // below runs either way.
                        try { await PushNow(); } catch { }
                    }

                    try
                    {
                        foreach (var s in GetSyncTables())
                            ResetPullWatermark(s.TableName);
                        // Sets the periodic full scan back to the first table, together with the
                        // cleared watermarks.
                        _fullScanResume = 0;
                        _lastFullScan = DateTime.MinValue;  // re-pull NOW, not in 30 minutes
                    }
                    catch { }
                }
                catch (Exception ex) { _ = ex; }
            });
        }

        // ─── تعبئة modified_at الفارغة على السيرفر مرة واحدة ───
        // الصفوف القديمة بلا modified_at لا يلتقطها السحب الجزئي؛ تُضبط على NOW() مرة واحدة.
        public void BackfillServerModifiedAtOnce()
        {
            string already;
            try
            {
                already = Microsoft.Win32.Registry
                    .GetValue(@"HKEY_CURRENT_USER\" + ResyncRegPath, ModAtFixName, "")?.ToString() ?? "";
            }
            catch { already = ""; }
            if (string.Equals(already.Trim(), "Y", StringComparison.OrdinalIgnoreCase)) return;
            // With no company the method returns before setting the flag, so the backfill is tried
            // again at the next start.
            if (App.CompanyId <= 0) return;

            _ = Task.Run(async () =>
            {
                try
                {
                    await EnsurePgSchemaOnceAsync();
                    int companyId = App.CompanyId;
                    var updates = new List<string>();
                    foreach (var def in GetSyncTables())
                    {
                        string table = def.TableName.ToLowerInvariant();
                        // Runs on the server with NOW(). Table names are lowercased, and the
                        // company id is compared as a quoted string.
                        updates.Add($"UPDATE {table} SET modified_at = NOW() WHERE company_code = '{companyId}' AND modified_at IS NULL");
                    }

                    // أربعة أوامر لكل طلب؛ العلامة تُدوَّن فقط إن نجحت كلها
                    bool allOk = true;
                    // Sends four statements per request, and empty strings pad a short final
                    // batch. For example, 10 tables make three requests: 0–3, 4–7, and then 8–9
                    // followed by two "".
                    for (int i = 0; i < updates.Count; i += 4)
                    {
                        string[] batch = updates.Skip(i).Take(4).ToArray();
                        try
                        {
                            var (ok, _) = await ServerSyncHelper.ExecuteOnServerAsync(
                                batch.Length > 0 ? batch[0] : "",
                                batch.Length > 1 ? batch[1] : "",
                                batch.Length > 2 ? batch[2] : "",
                                batch.Length > 3 ? batch[3] : "");
                            // Any failed batch leaves the flag unset, so the whole backfill
                            // repeats at the next start. Rerunning is harmless because only rows
                            // where modified_at IS NULL are touched.
                            if (!ok) allOk = false;
                        }
                        catch { allOk = false; }
                    }

                    if (allOk)
                    {
                        try { Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\" + ResyncRegPath, ModAtFixName, "Y"); } catch { }
                    }
                }
                catch (Exception) { }
            });
        }

        public async Task SyncNow()
        {
            if (App.CompanyId <= 0) return;
            // A cycle that finds the gate taken, by QuickPush or by another SyncNow, is dropped
            // rather than queued.
            if (!TryEnterSync()) return; // مزامنة جارية — تخطٍّ بدلاً من التداخل
            SetStatus(SyncStatus.Syncing);
            try
            {
                await EnsurePgSchemaOnceAsync();   // فحص السكيمة على السيرفر مرة لكل تشغيل
                if (DateTime.UtcNow - _lastFailedReset >= FAILED_RESET_EVERY)
                {
                    // The timestamp is stored before the reset, so a reset that throws still waits
                    // a full FAILED_RESET_EVERY before it is tried again.
                    _lastFailedReset = DateTime.UtcNow;
                    try
                    {
                        int fr = ResetFailedChanges();   // 0244: تنفيس الصفوف المتجمدة
                        if (fr > 0) LogSync("ResetFailedChanges", $"أُعيد تأهيل {fr} صف متجمد", "ERROR");
                    }
                    catch { }
                }

                await PushLocalChanges();
                try { await RepairTaskAssigneesOnceAsync(); } catch { } // إصلاح مسندي المهام (مرّة لكل جهاز)
                // إصلاح الأرقام العشرية — يعيد السحب من السيرفر (مرّة/جهاز)
                try { RepullDecimalFixOnce(); } catch { }
                // مزامنة السجل المفرد: دفع صف الإعدادات دفعة واحدة مرة واحدة
                try { await RepushSingleRowSettingsOnceAsync(); } catch { }
                // بنود الراتب الإضافية — الدفع
                await PushSalaryExtrasOnce();
                await PushTerminationNoticeOnce();
                await PushHrExtrasOnce();                // عنوان الوظيفة + أجر يومي
                // الجسر المشروع↔القسم
                await PushOrgParentCodeOnce();
                // رصد فجوات النبض — على فترات (HEARTBEAT_SCAN_EVERY)
                if (DateTime.UtcNow - _lastHeartbeatScan >= HEARTBEAT_SCAN_EVERY)
                {
                    // The timestamp is stored before the scan, so a failed scan is not retried
                    // until the next interval.
                    _lastHeartbeatScan = DateTime.UtcNow;
                    try { await DetectHeartbeatGapsAsync(); } catch { } // لا يُتلف دورة السحب
                }

                _pullCycle++;
                // سحب كامل على فترات أو عند انتظار السحب الأوّل؛ وإلّا سحب الجداول المتغيّرة فقط.
                if (DateTime.UtcNow - _lastFullScan >= FULL_SCAN_EVERY || IsInitialPullPending())
                {
                    // The timestamp is stored before pulling, so a full pull that throws falls
                    // back to changed-table pulls until FULL_SCAN_EVERY passes again.
                    _lastFullScan = DateTime.UtcNow;
                    await PullServerChanges();    // سحب كامل
                }
                else
                {
                    var _changedTables = await GetChangedTablesAsync();
                    // A null result means the changed tables could not be determined, which forces
                    // a full pull. An empty list means nothing changed, and nothing is pulled.
                    if (_changedTables == null)
                        await PullServerChanges();  // تعذّر تحديد المتغيّر: سحب كامل
                    else if (_changedTables.Count > 0)
                        await PullServerChanges(_changedTables);
                }

                // These steps run only when the cycle reaches this point without an exception.
                GenerateRecurringTasksOnce();
                PushWorkLocationProjectsOnce();
                await PushRepClientCreatedDatesOnce();
                FixFakePunchDatesOnce();
                SanitizeAttendanceRows();
                DedupeProcessingOvertime();
                AutoCalculateOvertime();
                AutoApproveOvertime();
                PriceMobileOvertime();

                LastSyncTime = DateTime.Now;
                SetStatus(SyncStatus.Connected);
            }
            catch (Exception ex)
            {
                OnSyncError?.Invoke(ex.Message);
                SetStatus(SyncStatus.Error);
            }
            finally
            {
                // The gate is released even after an error, so the next timer tick can run.
                ExitSync();
            }
        }

        /// <summary>
        /// Machine names are compared case-insensitively.
        /// </summary>
        public static bool IsDevMachine =>
            string.Equals(Environment.MachineName, DevMachine, StringComparison.OrdinalIgnoreCase);

        public static int SchemaRevision => PG_SCHEMA_REV;

        /// <summary>
        /// يشغّل ترحيلات السكيمة على سيرفر مُحدَّد (من جهاز التطوير فقط) ويعيد تقريراً بالنتيجة.
        /// تُدوَّن علامة الـ rev محلياً فقط إن كان السيرفر هو سيرفر الشركة ونجح كل شيء.
        /// </summary>
        public async Task<MigrationReport> RunMigrationsOnServerAsync(string serverUrl, bool includeMaster, Action<string> log, string legacyPgHost = null)
        {
            if (legacyPgHost != null && includeMaster)
            {
                // With the legacy gateway, the master schema is forced off and a log line says so.
                log?.Invoke("  ⚠ سكيمة الماستر تُتخطّى مع البوابة القديمة — شغّلها مع سيرفر آخر");
                includeMaster = false;
            }
            var rep = new MigrationReport { Server = serverUrl, IncludeMaster = includeMaster, Log = log };
            // A non-dev machine gets a report with an error and no server is contacted.
            if (!IsDevMachine)
            {
                rep.Errors.Add("جهاز غير مصرّح");
                return rep;
            }

            // The company URL is read before UseServer switches the target, so it reflects the
            // company's own server and not serverUrl.
            string own = (await ServerSyncHelper.GetCompanyServerUrlAsync()).TrimEnd('/');
            // A null resource in a using statement is allowed, so the legacy gateway scope applies
            // only when legacyPgHost is given. Both scopes end before the comparison below.
            using (ServerSyncHelper.UseServer(serverUrl))
            using (legacyPgHost != null ? ServerSyncHelper.UseLegacyGateway(legacyPgHost) : null)
            {
                if (legacyPgHost != null)
                    log?.Invoke("  ⚙ البوابة القديمة · قاعدة البيانات: "
                        + (legacyPgHost.Length > 0 ? legacyPgHost : "(عنوان السيرفر)")
                        + " · X-Admin-Key: "
                        + (ServerSyncHelper.HasLegacyAdminKey ? "موجود" : "غير موجود (WHISPER_ADMIN_KEY)"));

                // قياس زمن الاستجابة: الطلب الأوّل ثم طلب ثانٍ
                try
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var sw = System.Diagnostics.Stopwatch.StartNew();
                        var (ok, _, err) = await ServerSyncHelper.QueryFromServerAsync("SELECT 1", 1);
                        // The first timing includes connection setup and any error text. The
                        // second timing shows a warm request.
                        log?.Invoke(i != 0
                            ? $"  ping: {sw.ElapsedMilliseconds} ms لكل طلب"
                            : $"  ping (أول طلب): {sw.ElapsedMilliseconds} ms {(ok ? "" : "✖ " + err)}");
                    }
                }
                catch { }

                await RunPgSchemaAsync(true, rep);
            }

            string target = serverUrl.Trim().TrimEnd('/');
            bool isOwnServer =
                string.Equals(own, target, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(own.Replace("https://", "").Replace("http://", ""),
                              target.Replace("https://", "").Replace("http://", ""),
                              StringComparison.OrdinalIgnoreCase);
            if (isOwnServer && rep.ServerReached && rep.Failed == 0)
            {
                // If the master schema was requested, it must also have been reached before the
                // revision is recorded.
                if (!includeMaster || rep.MasterReached)
                    MarkSchemaRevisionDone();
            }
            return rep;
        }

        private void MarkSchemaRevisionDone()
        {
            // The revision is recorded both in the registry and in a sync_status row.
            // _pgSchemaEnsured also skips the check for the rest of this run.
            try { Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\" + ResyncRegPath, "SchemaMigrationDone", PG_SCHEMA_REV.ToString()); } catch { }
            _pgSchemaEnsured = true;
            try
            {
                // This is an upsert through IF EXISTS. The revision is stored as text in
                // last_server_timestamp.
                RawDb.ExecuteNonQuery($@"
IF EXISTS (SELECT 1 FROM sync_status WHERE table_name = N'{PG_SCHEMA_REV_MARKER}')
    UPDATE sync_status SET last_server_timestamp = N'{PG_SCHEMA_REV}', last_sync_at = GETDATE()
    WHERE table_name = N'{PG_SCHEMA_REV_MARKER}'
ELSE
    INSERT INTO sync_status (table_name, last_sync_at, last_server_timestamp, rows_synced)
    VALUES (N'{PG_SCHEMA_REV_MARKER}', GETDATE(), N'{PG_SCHEMA_REV}', 0)");
            }
            catch { }
        }

        private Task EnsurePgSchemaOnceAsync() => RunPgSchemaAsync(false, null);

        private bool _recurringChecked = false;
        private bool _phasesCleanupDone = false;

        private static int _throttleStreak;
        private bool _localSchemaEnsured = false;

        // رقم مخطّط المحلّي — يُغيَّر عند إضافة أيّ عمود لجدول محلّي
        private const string LocalSchemaVersion = "c";
        private const string LocalSchemaComponent = "local_schema";
        private const string SINGLE_ROW_REPUSH_MARKER = "__repush_single_row_v1";
        private const string DECIMAL_REPULL_MARKER = "__repull_decimal_fix_v1";
        private const string TASK_ASSIGNEE_REPAIR_MARKER = "__repair_task_assignee_v1";
        private bool _assigneeRepairQueued;
        private const string INITIAL_PULL_MARKER = "__initial_pull_pending";
    }
}

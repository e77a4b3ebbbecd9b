/*
 * Runs one-time data repairs and backfills for the sync engine, against the local SQL Server
 * database and the cloud PostgreSQL copy. Two kinds of guard keep each step from repeating: the
 * recurring-task and phase-cleanup steps set an in-memory flag on this engine instance, and the
 * remaining steps check and write a marker row in db_schema_version in the local database. Local
 * repairs record their changes through QueueRecurringChange. The Push methods instead send batched
 * UPDATE statements straight to the server through ServerSyncHelper.ExecuteOnServerAsync, and
 * write their marker only after every batch succeeds. Each method catches its own exceptions and
 * writes them to debug output.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Work_Hub;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Helpers
{
    public partial class SyncEngine : IDisposable
    {
        /// <summary>Generate this month's repeated-task instances locally: one instance per
        /// template per month, a notification for the target employee, and the template
        /// marked done for the month. Every change is queued for the cloud.</summary>
        private void GenerateRecurringTasksOnce()
        {
            // The flag is set before the try block, so a failed run is not retried by this engine
            // instance; a new instance will try again.
            if (_recurringChecked) return;
            _recurringChecked = true;
            try
            {
                // Generated instances and the template's last_generated_month are keyed by this
                // yyyy-MM string.
                var month = DateTime.Today.ToString("yyyy-MM");
                int today = DateTime.Today.Day;
                // A NULL is_active counts as active, and the text form is matched against '1' or
                // 'true' so that both bit and text columns work. A NULL day_of_month counts as 1.
                // With day_of_month 15, a template is skipped on days 1 to 14 and picked up from
                // day 15 on.
                var templates = RawDb.ExecuteQuery($@"
                    SELECT template_code, template_name, task_scope, target_emp_id, notes
                    FROM recurring_task_templates
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')
                      AND ISNULL(last_generated_month, '') <> '{month}'
                      AND ISNULL(day_of_month, 1) <= {today}");
                foreach (DataRow t in templates.Rows)
                {
                    string code = t["template_code"]?.ToString() ?? "";
                    // A template with no code is skipped without being marked, so it is selected
                    // again on every run.
                    if (string.IsNullOrEmpty(code)) continue;
                    // Single quotes are doubled because the code goes into SQL string literals.
                    // The raw code is still what gets queued.
                    string safeCode = code.Replace("'", "''");
                    string name = t["template_name"]?.ToString() ?? "";
                    string emp = t["target_emp_id"]?.ToString() ?? "";
                    string notes = t["notes"]?.ToString() ?? "";

                    // Dedup: one instance per template per month (any origin).
                    var dt = RawDb.ExecuteQuery($"SELECT COUNT(*) FROM recurring_task_instances " +
                        $"WHERE template_code = N'{safeCode}' AND task_month = '{month}'");
                    // Any existing instance for this template and month counts, whatever created
                    // it.
                    bool exists = dt.Rows.Count > 0 && Convert.ToInt32(dt.Rows[0][0]) > 0;

                    if (!exists)
                    {
                        // The code is "RT", a 12-digit local timestamp and a 3-digit suffix from
                        // the template code's hash. A hash of -123456 gives Abs 123456, then %
                        // 1000 gives 456, so the code ends in "456".
                        string instanceCode = $"RT{DateTime.Now:yyMMddHHmmss}{Math.Abs(code.GetHashCode()) % 1000:000}";
                        RawDb.ExecuteNonQuery($@"
                            INSERT INTO recurring_task_instances
                                (instance_code, template_code, task_name, target_emp_id, task_month,
                                 task_status, notes, company_id, created_date, modified_at)
                            VALUES
                                (N'{instanceCode}', N'{safeCode}', N'{name.Replace("'", "''")}',
                                 N'{emp.Replace("'", "''")}', '{month}', 'Pending',
                                 N'{notes.Replace("'", "''")}', {App.CompanyId}, GETDATE(), GETDATE())");

                        // The queued values are the raw, unescaped strings, because they travel in
                        // a dictionary rather than in SQL text.
                        QueueRecurringChange("recurring_task_instances", "INSERT",
                            new Dictionary<string, object>
                            {
                                ["instance_code"] = instanceCode,
                                ["template_code"] = code,
                                ["task_name"]     = name,
                                ["target_emp_id"] = emp,
                                ["task_month"]    = month,
                                ["task_status"]   = "Pending",
                                ["notes"]         = notes
                            });

                        // A notification is written only when the template names a target
                        // employee; the instance is created either way.
                        if (!string.IsNullOrEmpty(emp))
                        {
                            string ntTitle = "مهمة متكررة جديدة / New Recurring Task";
                            string ntMsg = $"{name} — شهر {month} / Month {month}";
                            if (!string.IsNullOrEmpty(notes)) ntMsg += " — " + notes;
                            // The timestamp uses the invariant culture, so the stored text and the
                            // queued created_date match whatever the machine's locale is.
                            string ntWhen = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss",
                                System.Globalization.CultureInfo.InvariantCulture);

                            // reference_id is left NULL and only reference_type links the
                            // notification to a recurring instance. created_by is App.UserCode,
                            // written unquoted.
                            RawDb.ExecuteNonQuery($@"
                                INSERT INTO notifications
                                    (emp_code, title, message, notification_type, module,
                                     reference_id, reference_type, is_read, created_date,
                                     is_deleted, company_id, created_by)
                                VALUES
                                    (N'{emp.Replace("'", "''")}',
                                     N'{ntTitle.Replace("'", "''")}',
                                     N'{ntMsg.Replace("'", "''")}',
                                     N'TaskAssigned', N'Tasks',
                                     NULL, N'recurring_task_instance',
                                     0, '{ntWhen}', 0, {App.CompanyId}, {App.UserCode})");

                            QueueRecurringChange("notifications", "INSERT",
                                new Dictionary<string, object>
                                {
                                    ["emp_code"]           = emp,
                                    ["title"]              = ntTitle,
                                    ["message"]            = ntMsg,
                                    ["notification_type"]  = "TaskAssigned",
                                    ["module"]             = "Tasks",
                                    ["reference_type"]     = "recurring_task_instance",
                                    ["is_read"]            = false,
                                    ["created_date"]       = ntWhen,
                                    ["is_deleted"]         = false
                                });
                        }
                    }

                    // The template is marked for the month even when an instance already existed.
                    // That stops the SELECT above from picking it up again this month.
                    RawDb.ExecuteNonQuery($"UPDATE recurring_task_templates SET last_generated_month = '{month}', " +
                        $"modified_date = GETDATE() WHERE template_code = N'{safeCode}'");
                    QueueRecurringChange("recurring_task_templates", "UPDATE",
                        new Dictionary<string, object>
                        {
                            ["template_code"] = code,
                            ["last_generated_month"] = month
                        });
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop. Templates handled before it stay marked and queued,
                // and the rest wait for a new engine instance.
                System.Diagnostics.Debug.WriteLine("RecurringTask local generation: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes duplicate project phases locally, renumbers the remaining phase codes per
        /// project, and queues the results. Step 1 must run before step 2, or the duplicates would
        /// take sequence numbers.
        /// </summary>
        private void CleanupProjectPhasesDuplicatesOnce()
        {
            if (_phasesCleanupDone) return;
            // This is an in-memory flag, unlike the db_schema_version markers used below, so the
            // cleanup runs again whenever a new engine instance is created.
            _phasesCleanupDone = true;
            try
            {
                // 1. Find and soft-delete duplicate phase rows:
                //    same project_id + same aname + same ename + same dates (any code) — keep the earliest.
                var dups = RawDb.ExecuteQuery(@"
WITH dups AS (
    SELECT Id, project_id, code,
           ROW_NUMBER() OVER (
               PARTITION BY project_id, ISNULL(aname,''), ISNULL(ename,''),
                            ISNULL(start_date,'1900-01-01'), ISNULL(end_date,'1900-01-01')
               ORDER BY Id
           ) AS dup_rank
    FROM project_phases
    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
       
)
SELECT Id, project_id, code FROM dups WHERE dup_rank > 1");

                // In the duplicate query, NULL names count as empty and NULL dates as 1900-01-01,
                // so two undated phases with equal names are duplicates. The lowest Id gets rank 1
                // and is kept. With Ids 5, 9 and 12 sharing a key, rows 9 and 12 are returned.
                if (dups?.Rows.Count > 0)
                {
                    foreach (DataRow d in dups.Rows)
                    {
                        int localId = Convert.ToInt32(d["Id"]);
                        string projId = d["project_id"]?.ToString()?.Replace("'", "''") ?? "";
                        string phCode = d["code"]?.ToString()?.Replace("'", "''") ?? "";

                        // This is a soft delete. The row stays, with a note appended, and is
                        // excluded by the is_deleted filters in the later steps.
                        RawDb.ExecuteNonQuery($@"
                            UPDATE project_phases
                            SET is_deleted = 1,
                                modified_date = GETDATE(),
                                notes = ISNULL(notes,'') + N' [Auto-cleaned: duplicate]'
                            WHERE Id = {localId}");

                        // The deleted phase is identified to the cloud by its code and project as
                        // they were before renumbering, because step 2 has not run yet.
                        QueueRecurringChange("project_phases", "UPDATE",
                            new Dictionary<string, object>
                            {
                                ["code"] = phCode,
                                ["project_id"] = projId,
                                ["is_deleted"] = true
                            });
                    }
                }

                // 2. Renumber remaining phases per project sequentially: PH-001, PH-002, ...
                //    ordered by sort_order then Id. Updates code only if it differs.
                RawDb.ExecuteNonQuery(@"
IF OBJECT_ID('tempdb..#phase_renumber') IS NOT NULL DROP TABLE #phase_renumber;

SELECT
    Id,
    project_id,
    code AS old_code,
    N'PH-' + RIGHT('000' + CAST(
        ROW_NUMBER() OVER (PARTITION BY project_id ORDER BY ISNULL(sort_order, 999), Id) AS NVARCHAR(10)
    ), 3) AS new_code
INTO #phase_renumber
FROM project_phases
WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
   

UPDATE p
SET p.code = r.new_code,
    p.modified_date = GETDATE()
FROM project_phases p
INNER JOIN #phase_renumber r ON r.Id = p.Id
WHERE p.code <> r.new_code;");

                // 3. Queue every remaining phase for the cloud.
                var renumbered = RawDb.ExecuteQuery(@"
SELECT Id, project_id, code, ISNULL(aname,'') AS aname, ISNULL(ename,'') AS ename,
       ISNULL(sort_order, 0) AS sort_order, ISNULL(phase_status,'Planned') AS phase_status
FROM project_phases
WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')  ");

                // The query re-reads the phases after renumbering, so the queued codes are the new
                // ones. In that renumbering, a NULL sort_order sorts as 999. Phases with
                // sort_order 2, NULL and 1 become PH-002, PH-003 and PH-001. Every non-deleted
                // phase is queued, including ones whose code did not change.
                if (renumbered?.Rows.Count > 0)
                {
                    foreach (DataRow r in renumbered.Rows)
                    {
                        // sort_order was already turned to 0 when NULL by the query, so
                        // Convert.ToInt32 below does not receive DBNull.
                        string code = r["code"]?.ToString() ?? "";
                        string projId = r["project_id"]?.ToString() ?? "";
                        QueueRecurringChange("project_phases", "UPDATE",
                            new Dictionary<string, object>
                            {
                                ["code"] = code,
                                ["project_id"] = projId,
                                ["aname"] = r["aname"]?.ToString() ?? "",
                                ["ename"] = r["ename"]?.ToString() ?? "",
                                ["sort_order"] = Convert.ToInt32(r["sort_order"]),
                                ["phase_status"] = r["phase_status"]?.ToString() ?? "Planned",
                                ["is_deleted"] = false
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure after step 1 leaves the deletions in place and may leave the
                // renumbering unqueued.
                System.Diagnostics.Debug.WriteLine("CleanupProjectPhasesDuplicatesOnce: " + ex.Message);
            }
        }

        /// <summary>Repair the "year 1900" punch dates: move every punch1..6 that is before 1950
        /// to NULL (a real punch is never that old). Guarded by the db_schema_version marker,
        /// so it runs once and never again.</summary>
        private void FixFakePunchDatesOnce()
        {
            try
            {
                // A result of 1 means skip: the marker table or the punch6 column does not exist
                // yet, or the fix is already recorded. In the first two cases no marker is
                // written, so the check repeats on later calls.
                if (RawDb.ExecuteScalar<int>(
                    "SELECT CASE WHEN OBJECT_ID(N'db_schema_version') IS NULL THEN 1 " +
                    "WHEN COL_LENGTH(N'daily_attendance', N'punch6') IS NULL THEN 1 " +
                    "WHEN EXISTS (SELECT 1 FROM db_schema_version WHERE component = N'punch_1900_fix') THEN 1 ELSE 0 END") == 1) return;
                // A NULL punch fails the < comparison, so it stays NULL. Only rows with at least
                // one pre-1950 punch are updated, and their later punches are kept. The returned
                // count is the number of rows changed.
                int fixed_ = RawDb.ExecuteNonQuery(
                    "UPDATE daily_attendance SET punch1 = CASE WHEN punch1 < '1950-01-01' THEN NULL ELSE punch1 END, " +
                    "punch2 = CASE WHEN punch2 < '1950-01-01' THEN NULL ELSE punch2 END, " +
                    "punch3 = CASE WHEN punch3 < '1950-01-01' THEN NULL ELSE punch3 END, " +
                    "punch4 = CASE WHEN punch4 < '1950-01-01' THEN NULL ELSE punch4 END, " +
                    "punch5 = CASE WHEN punch5 < '1950-01-01' THEN NULL ELSE punch5 END, " +
                    "punch6 = CASE WHEN punch6 < '1950-01-01' THEN NULL ELSE punch6 END " +
                    "WHERE punch1 < '1950-01-01' OR punch2 < '1950-01-01' OR punch3 < '1950-01-01' OR " +
                    "punch4 < '1950-01-01' OR punch5 < '1950-01-01' OR punch6 < '1950-01-01'");
                // The version column records how many attendance rows were fixed, and applied_by
                // records this machine's name.
                RawDb.ExecuteNonQuery(
                    "INSERT INTO db_schema_version (component, version, applied_by) VALUES (" +
                    $"N'punch_1900_fix', N'{fixed_}', N'{Environment.MachineName.Replace("'", "''")}')");
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("FixFakePunchDatesOnce: " + ex.Message); }
        }


        /// <summary>Queue every work location that has a mapped project for the cloud — once per device.</summary>
        private void PushWorkLocationProjectsOnce()
        {
            try
            {
                // The marker and column checks follow the same skip pattern as the punch fix: 1
                // means the schema is not ready or the push was already done.
                if (RawDb.ExecuteScalar<int>(
                    "SELECT CASE WHEN OBJECT_ID(N'db_schema_version') IS NULL THEN 1 " +
                    "WHEN COL_LENGTH(N'work_locations', N'project_code') IS NULL THEN 1 " +
                    "WHEN EXISTS (SELECT 1 FROM db_schema_version WHERE component = N'wl_project_push') THEN 1 ELSE 0 END") == 1) return;
                // Only work locations with a non-blank project_code are queued, and the payload
                // carries only the code.
                foreach (DataRow r in RawDb.ExecuteQuery(
                    "SELECT code FROM work_locations WHERE project_code IS NOT NULL AND LTRIM(RTRIM(project_code)) <> ''").Rows)
                    QueueRecurringChange("work_locations", "UPDATE",
                        new Dictionary<string, object> { ["code"] = r["code"] });
                // Queueing is local and cannot fail on the network, so the marker is written
                // straight away, even when no rows were found.
                RawDb.ExecuteNonQuery(
                    "INSERT INTO db_schema_version (component, version, applied_by) VALUES (" +
                    "N'wl_project_push', N'1', N'" + Environment.MachineName.Replace("'", "''") + "')");
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("PushWorkLocationProjectsOnce: " + ex.Message); }
        }

        /// <summary>Push every local rep_clients.created_date to the cloud where the cloud copy
        /// is missing or later, once per device.</summary>
        private async Task PushRepClientCreatedDatesOnce()
        {
            try
            {
                // In read-only mode the method returns before checking or writing the marker, so
                // the push happens on a later run once writes are allowed.
                if (ReadOnlyGate.Enabled) return;
                if (RawDb.ExecuteScalar<int>(
                    "SELECT CASE WHEN OBJECT_ID(N'db_schema_version') IS NULL THEN 1 " +
                    "WHEN OBJECT_ID(N'rep_clients') IS NULL THEN 1 " +
                    "WHEN COL_LENGTH(N'rep_clients', N'created_date') IS NULL THEN 1 " +
                    "WHEN EXISTS (SELECT 1 FROM db_schema_version WHERE component = N'rc_created_push') THEN 1 ELSE 0 END") == 1) return;
                // Style 120 gives "yyyy-mm-dd hh:mi:ss", 19 characters, which the server reads as
                // a TIMESTAMP literal. Placeholder dates before 1950 and rows without a code are
                // left out.
                var dt = RawDb.ExecuteQuery(
                    "SELECT code, CONVERT(VARCHAR(19), created_date, 120) AS d FROM rep_clients " +
                    "WHERE created_date IS NOT NULL AND created_date >= '1950-01-01' " +
                    "AND code IS NOT NULL AND LTRIM(RTRIM(code)) <> ''");
                int companyCode = App.CompanyId;
                var rows = dt.Rows.Cast<DataRow>().ToList();
                // Rows go in batches of 200 per server call. 450 rows take three calls, with 200,
                // 200 and 50 rows.
                for (int i = 0; i < rows.Count; i += 200)
                {
                    var values = rows.Skip(i).Take(200)
                        .Select(r => $"('{SafePg(r["code"]?.ToString() ?? "")}', TIMESTAMP '{r["d"]}')");
                    // The cloud date is replaced only when it is missing or later than the local
                    // one, so the earlier date wins. Re-sending a batch that was already applied
                    // changes nothing. The company and the code are compared as text.
                    var upd = await ServerSyncHelper.ExecuteOnServerAsync(
                        $"UPDATE rep_clients rc SET created_date = v.d, modified_at = NOW(), modified_by_device = '{_deviceId}' " +
                        $"FROM (VALUES {string.Join(", ", values)}) AS v(code, d) " +
                        $"WHERE rc.company_code::text = '{companyCode}' AND rc.code::text = v.code " +
                        $"AND (rc.created_date IS NULL OR rc.created_date > v.d)",
                        SignalUpsertSql(companyCode, "rep_clients"));
                    // Batches sent before a failure stay applied, and resending them later is
                    // harmless because of the later-than condition.
                    if (!upd.Item1) return;   // retry next startup if the cloud isn't reachable
                }
                // The version records the number of local rows sent, not the number the cloud
                // actually changed.
                RawDb.ExecuteNonQuery(
                    "INSERT INTO db_schema_version (component, version, applied_by) VALUES (" +
                    $"N'rc_created_push', N'{rows.Count}', N'{Environment.MachineName.Replace("'", "''")}')");
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("PushRepClientCreatedDatesOnce: " + ex.Message); }
        }


        /// <summary>Fill the cloud's empty salary structure, bank, account number, IBAN and
        /// notes from the local copies (never overwritten), once per device.</summary>
        private async Task PushSalaryExtrasOnce()
        {
            try
            {
                if (ReadOnlyGate.Enabled) return;
                if (RawDb.ExecuteScalar<int>(
                    "SELECT CASE WHEN OBJECT_ID(N'db_schema_version') IS NULL THEN 1 " +
                    "WHEN OBJECT_ID(N'employee_salaries') IS NULL THEN 1 " +
                    "WHEN COL_LENGTH(N'employee_salaries', N'notes') IS NULL THEN 1 " +
                    "WHEN EXISTS (SELECT 1 FROM db_schema_version WHERE component = N'sal_extra_push') THEN 1 ELSE 0 END") == 1) return;
                // NULLIF(ISNULL(x, 0), 0) turns both 0 and NULL into NULL, and blank text also
                // becomes NULL, so an empty local value never counts as data. A row is sent only
                // if at least one of the five fields has a value. Each row is matched by trimmed
                // emp_id and effective_date as yyyy-mm-dd.
                var dt = RawDb.ExecuteQuery(
                    "SELECT LTRIM(RTRIM(emp_id)) AS e, CONVERT(VARCHAR(10), effective_date, 120) AS d, " +
                    "CAST(NULLIF(ISNULL(salary_structure_id, 0), 0) AS VARCHAR(20)) AS s, " +
                    "CAST(NULLIF(ISNULL(bank_id, 0), 0) AS VARCHAR(20)) AS b, " +
                    "NULLIF(LTRIM(RTRIM(ISNULL(bank_account_no, ''))), '') AS a, " +
                    "NULLIF(LTRIM(RTRIM(ISNULL(iban, ''))), '') AS i, " +
                    "NULLIF(LTRIM(RTRIM(ISNULL(notes, ''))), '') AS n " +
                    "FROM employee_salaries " +
                    "WHERE emp_id IS NOT NULL AND LTRIM(RTRIM(emp_id)) <> '' AND effective_date IS NOT NULL " +
                    "AND (ISNULL(salary_structure_id, 0) <> 0 OR ISNULL(bank_id, 0) <> 0 OR ISNULL(bank_account_no, '') <> '' " +
                    "OR ISNULL(iban, '') <> '' OR ISNULL(notes, '') <> '')");
                int companyCode = App.CompanyId;
                var rows = dt.Rows.Cast<DataRow>().ToList();
                for (int i = 0; i < rows.Count; i += 200)
                {
                    // PgTextOrNull formats each optional value, so a missing field travels as NULL
                    // rather than as an empty string.
                    var values = rows.Skip(i).Take(200)
                        .Select(r => $"('{SafePg(r["e"]?.ToString() ?? "")}', DATE '{r["d"]}', {PgTextOrNull(r["s"])}, {PgTextOrNull(r["b"])}, {PgTextOrNull(r["a"])}, {PgTextOrNull(r["i"])}, {PgTextOrNull(r["n"])})");
                    // COALESCE(NULLIF(cloud, ''), local) keeps any non-empty cloud value. A cloud
                    // iban of '' with a local 'X' becomes 'X', while a cloud bank_id of '7' stays
                    // '7' even if the local one is '3'. The WHERE clause updates only rows where
                    // at least one field would actually be filled, so other rows keep their
                    // modified_at.
                    var upd = await ServerSyncHelper.ExecuteOnServerAsync(
                        "UPDATE employee_salaries es SET " +
                        "salary_structure_id = COALESCE(NULLIF(es.salary_structure_id, ''), v.s), " +
                        "bank_id = COALESCE(NULLIF(es.bank_id, ''), v.b), " +
                        "bank_account_no = COALESCE(NULLIF(es.bank_account_no, ''), v.a), " +
                        "iban = COALESCE(NULLIF(es.iban, ''), v.i), " +
                        "notes = COALESCE(NULLIF(es.notes, ''), v.n), " +
                        $"modified_at = NOW(), modified_by_device = '{_deviceId}' " +
                        $"FROM (VALUES {string.Join(", ", values)}) AS v(e, d, s, b, a, i, n) " +
                        $"WHERE es.company_code::text = '{companyCode}' AND TRIM(es.emp_id::text) = v.e AND es.effective_date::date = v.d " +
                        "AND ((NULLIF(es.salary_structure_id, '') IS NULL AND v.s IS NOT NULL) " +
                        "OR (NULLIF(es.bank_id, '') IS NULL AND v.b IS NOT NULL) " +
                        "OR (NULLIF(es.bank_account_no, '') IS NULL AND v.a IS NOT NULL) " +
                        "OR (NULLIF(es.iban, '') IS NULL AND v.i IS NOT NULL) " +
                        "OR (NULLIF(es.notes, '') IS NULL AND v.n IS NOT NULL))",
                        SignalUpsertSql(companyCode, "employee_salaries"));
                    // On failure, earlier batches stay applied. The fill-only rules make resending
                    // them on the next run harmless.
                    if (!upd.Item1) return;
                }
                // The version records how many local rows qualified for the push.
                RawDb.ExecuteNonQuery(
                    "INSERT INTO db_schema_version (component, version, applied_by) VALUES (" +
                    $"N'sal_extra_push', N'{rows.Count}', N'{Environment.MachineName.Replace("'", "''")}')");
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("PushSalaryExtrasOnce: " + ex.Message); }
        }

        /// <summary>Fill the cloud's empty termination notice fields from the local copies
        /// (never overwritten), once per device.</summary>
        private async Task PushTerminationNoticeOnce()
        {
            try
            {
                // As with the other pushes, read-only mode skips the method without writing a
                // marker.
                if (ReadOnlyGate.Enabled) return;
                if (RawDb.ExecuteScalar<int>(
                    "SELECT CASE WHEN OBJECT_ID(N'db_schema_version') IS NULL THEN 1 " +
                    "WHEN OBJECT_ID(N'terminations') IS NULL THEN 1 " +
                    "WHEN COL_LENGTH(N'terminations', N'notice_period_days') IS NULL THEN 1 " +
                    "WHEN EXISTS (SELECT 1 FROM db_schema_version WHERE component = N'term_notice_push') THEN 1 ELSE 0 END") == 1) return;
                // notice_given is sent as the bare words true or false. Unquoted in the VALUES
                // list, they become PostgreSQL booleans. A NULL or 0 notice_given locally is sent
                // as false.
                var dt = RawDb.ExecuteQuery(
                    "SELECT LTRIM(RTRIM(term_code)) AS c, CASE WHEN ISNULL(notice_given, 0) = 1 THEN 'true' ELSE 'false' END AS g, " +
                    "CONVERT(VARCHAR(10), notice_date, 120) AS d, notice_period_days AS n " +
                    "FROM terminations " +
                    "WHERE term_code IS NOT NULL AND LTRIM(RTRIM(term_code)) <> '' " +
                    "AND (ISNULL(notice_given, 0) = 1 OR notice_date IS NOT NULL OR ISNULL(notice_period_days, 0) <> 0)");
                int companyCode = App.CompanyId;
                var rows = dt.Rows.Cast<DataRow>().ToList();
                for (int i = 0; i < rows.Count; i += 200)
                {
                    // The typed NULLs (NULL::date, NULL::int) let PostgreSQL resolve the column
                    // types of the VALUES list even when a whole column is NULL. The day count is
                    // formatted in the invariant culture.
                    var values = rows.Skip(i).Take(200)
                        .Select(r => $"('{SafePg(r["c"]?.ToString() ?? "")}', {r["g"]}, {(r["d"] == DBNull.Value ? "NULL::date" : $"DATE '{r["d"]}'")}, {(r["n"] == DBNull.Value ? "NULL::int" : Convert.ToInt32(r["n"]).ToString(System.Globalization.CultureInfo.InvariantCulture))})");
                    // These fields are filled only where the cloud value is NULL. A local false
                    // never qualifies a row by itself, but once another field qualifies it,
                    // COALESCE also fills a NULL notice_given. A cloud row with NULL notice_given
                    // and NULL notice_date, and local values false and a date, ends up with the
                    // date and with notice_given set to false.
                    var upd = await ServerSyncHelper.ExecuteOnServerAsync(
                        "UPDATE terminations t SET " +
                        "notice_given = COALESCE(t.notice_given, v.g), " +
                        "notice_date = COALESCE(t.notice_date, v.d), " +
                        "notice_period_days = COALESCE(t.notice_period_days, v.n), " +
                        $"modified_at = NOW(), modified_by_device = '{_deviceId}' " +
                        $"FROM (VALUES {string.Join(", ", values)}) AS v(c, g, d, n) " +
                        $"WHERE t.company_code::text = '{companyCode}' AND TRIM(t.term_code::text) = v.c " +
                        "AND ((t.notice_given IS NULL AND v.g) OR (t.notice_date IS NULL AND v.d IS NOT NULL) " +
                        "OR (t.notice_period_days IS NULL AND v.n IS NOT NULL))",
                        SignalUpsertSql(companyCode, "terminations"));
                    // A failed batch ends the method before the marker is written, so the push is
                    // repeated on a later run.
                    if (!upd.Item1) return;
                }
                // The version records the number of termination rows sent.
                RawDb.ExecuteNonQuery(
                    "INSERT INTO db_schema_version (component, version, applied_by) VALUES (" +
                    $"N'term_notice_push', N'{rows.Count}', N'{Environment.MachineName.Replace("'", "''")}')");
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine("PushTerminationNoticeOnce: " + ex.Message); }
        }

    }
}

/*
 * Handles supervisor decisions on operator progress entries in task_progress and rolls the
 * approved ones up into project_tasks. SetRowStatus stamps one row Approved or Returned and
 * appends a return reason to its notes; DecideAllPending applies that to every Pending row of one
 * task and then calls ResyncTask once. ResyncTask recomputes the task's percentage, hours and
 * status only from rows passing ApprovedCond, which treats a NULL approval_status as Approved.
 * When a SyncService is passed in, each changed row is handed to TrackUpdate so the change is
 * queued for the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// Supervisor approval for operator progress. All state lives on the task_progress row
    /// (approval_status). Approved/Returned contributions are separated via ApprovedCond:
    /// rows with approval_status=NULL count as Approved.
    /// </summary>
    public static class TaskApproval
    {
        /// <summary>
        /// These strings are written into task_progress.approval_status and compared in SQL, so
        /// they must match the stored values exactly.
        /// </summary>
        public const string Pending = "Pending";
        public const string Approved = "Approved";
        public const string Returned = "Returned";

        /// <summary>Single truth clause for "hours/% count".</summary>
        public const string ApprovedCond = "ISNULL(approval_status, N'Approved') = N'Approved'";

        /// <summary>Supervisor/admin = lev 0 or 2. Admin passes via PermissionGate.IsAdmin, NOT pass.lev.</summary>
        public static bool IsApprover()
        {
            // Admins return early, before the database is queried.
            if (PermissionGate.IsAdmin) return true;
            try
            {
                // A missing pass row or a NULL lev both fall back to "1", and Trim handles padded
                // values, so only lev 0 or 2 approves; any query error means not an approver.
                var lev = (DatabaseHelper.ExecuteScalar<string>(
                           $"SELECT TOP 1 ISNULL(lev, '1') FROM pass WHERE code = N'{App.UserCode}'") ?? "1").Trim();
                return lev == "0" || lev == "2";
            }
            catch { return false; }
        }

        /// <summary>Stamp persisted on progress.approved_by.</summary>
        public static string ApproverStamp => $"U{App.UserCode}";

        /// <summary>
        /// Recompute the milestone rollup (completion_pct / actual_hours / task_status) from
        /// APPROVED progress rows.
        /// </summary>
        public static int ResyncTask(string projCode, string taskCode, SyncService sync)
        {
            // Null codes become empty strings before they are placed into the SQL text.
            string p = DatabaseHelper.SafeString(projCode ?? "");
            string c = DatabaseHelper.SafeString(taskCode ?? "");

            // One pass over the task's progress rows: hours sum only approved rows, max_pct is the
            // highest approved new_pct, and n_pending counts Pending rows; trimming task_id on the
            // table side lets padded stored codes match.
            DataTable agg = DatabaseHelper.ExecuteQuery($@"
                SELECT SUM(CASE WHEN {ApprovedCond} THEN hours_spent ELSE 0 END) AS tot_hours,
                       MAX(CASE WHEN {ApprovedCond} THEN new_pct END)              AS max_pct,
                       SUM(CASE WHEN approval_status = N'Pending' THEN 1 ELSE 0 END) AS n_pending
                FROM   task_progress
                WHERE  LTRIM(RTRIM(task_id)) = N'{c}' AND project_id = N'{p}' AND is_deleted = 0");
            DataTable cur = DatabaseHelper.ExecuteQuery(
                $"SELECT TOP 1 ISNULL(completion_pct, 0) AS pct FROM project_tasks WHERE LTRIM(RTRIM(code)) = N'{c}' AND project_id = N'{p}' AND is_deleted = 0");
            // With no live task row there is nothing to update, so 0 is returned and nothing is
            // written.
            if (cur.Rows.Count == 0) return 0;

            decimal totHours = 0;
            // maxPct starts from the task's current percentage, so a task with no approved entries
            // keeps the completion it already has.
            int maxPct = Convert.ToInt32(cur.Rows[0]["pct"]), nPending = 0;
            if (agg.Rows.Count > 0)
            {
                DataRow r = agg.Rows[0];
                if (r["tot_hours"] != DBNull.Value) totHours = Convert.ToDecimal(r["tot_hours"]);
                // No approved entry yet → keep the task's current %.
                if (r["max_pct"] != DBNull.Value) maxPct = Convert.ToInt32(r["max_pct"]);
                if (r["n_pending"] != DBNull.Value) nPending = Convert.ToInt32(r["n_pending"]);
            }
            string st = nPending > 0 ? "PendingApproval" : maxPct >= 100 ? "Done" : maxPct > 0 ? "InProgress" : "Todo";
            // ISNULL stamps the start or end date only the first time and keeps any earlier stamp.
            string extra = st == "Done" ? ", actual_end_date = ISNULL(actual_end_date, GETDATE())"
                         : st == "InProgress" ? ", actual_start_date = ISNULL(actual_start_date, GETDATE())" : "";
            // Invariant culture keeps the decimal point, so 7.5 is written as 7.5 and not as 7,5,
            // which would break the SQL text.
            string hrs = totHours.ToString(CultureInfo.InvariantCulture);

            int aff = DatabaseHelper.ExecuteNonQuery($@"
                UPDATE project_tasks SET completion_pct = {maxPct}, actual_hours = {hrs}, task_status = N'{st}'{extra},
                       modified_by = {App.UserCode}, modified_date = GETDATE()
                WHERE LTRIM(RTRIM(code)) = N'{c}' AND project_id = N'{p}' AND is_deleted = 0");
            // Nothing is queued when no task row was updated; record id 0 is passed, and the task
            // is identified by the codes in the payload, which fills both the old and new slots.
            if (aff > 0 && sync != null)
            {
                var d = new { task_id = taskCode, project_id = projCode, new_pct = maxPct, hours_spent = totHours, task_status = st };
                sync.TrackUpdate("project_tasks", 0, d, d);
            }
            return aff;
        }

        /// <summary>
        /// Flip ONE progress row. Returned rows keep their hours/% as immutable history; the
        /// rollup (ResyncTask) ignores them. The task/project ids in the sync payload are read
        /// FROM THE ROW, never from the caller.
        /// </summary>
        public static bool SetRowStatus(int rowId, bool approve, string reason, SyncService sync)
        {
            // Only a non-deleted row can be decided; an unknown or deleted Id returns false
            // without writing anything.
            DataTable r = DatabaseHelper.ExecuteQuery(
                $"SELECT task_id, project_id, progress_date, old_pct, new_pct, hours_spent, notes FROM task_progress WHERE Id = {rowId} AND is_deleted = 0");
            if (r.Rows.Count == 0) return false;
            DataRow row = r.Rows[0];

            string st = approve ? Approved : Returned;
            string notes = row["notes"]?.ToString() ?? "";
            // A return appends a line of the form "↩ yyyy-MM-dd: reason", joined with " | " when
            // notes already exist; an approval leaves the notes unchanged.
            if (!approve)
            {
                // The employee sees WHY when their hours don't count — audit trail append, in-place.
                string line = $"↩ {DateTime.Today:yyyy-MM-dd}: {reason}";
                notes = string.IsNullOrWhiteSpace(notes) ? line : notes + " | " + line;
                // Keeps the last 1000 characters and drops the oldest text, so the newest return
                // reason survives.
                if (notes.Length > 1000) notes = notes.Substring(notes.Length - 1000);
            }
            // The task rollup is not recomputed here; DecideAllPending calls ResyncTask after its
            // loop.
            DatabaseHelper.ExecuteNonQuery($@"
                UPDATE task_progress SET approval_status = N'{st}', approved_by = N'{ApproverStamp}',
                       notes = N'{DatabaseHelper.SafeString(notes)}', modified_by = {App.UserCode}, modified_date = GETDATE()
                WHERE Id = {rowId}");
            if (sync != null)
            {
                // Task and project ids come from the row just read and are trimmed, NULL numeric
                // columns are sent as 0, and progress_date must be non-NULL for
                // Convert.ToDateTime.
                var d = new
                {
                    task_id = row["task_id"]?.ToString()?.Trim() ?? "",
                    project_id = row["project_id"]?.ToString()?.Trim() ?? "",
                    progress_date = Convert.ToDateTime(row["progress_date"]).ToString("yyyy-MM-dd"),
                    old_pct = row["old_pct"] != DBNull.Value ? Convert.ToInt32(row["old_pct"]) : 0,
                    new_pct = row["new_pct"] != DBNull.Value ? Convert.ToInt32(row["new_pct"]) : 0,
                    hours_spent = row["hours_spent"] != DBNull.Value ? Convert.ToDecimal(row["hours_spent"]) : 0m,
                    notes = notes,
                    approval_status = st,
                    approved_by = ApproverStamp,
                    is_deleted = false,
                };
                sync.TrackUpdate("task_progress", 0, d, d);
            }
            return true;
        }

        /// <summary>Approve (or return) every pending row for one task and re-sync once.</summary>
        public static int DecideAllPending(string projCode, string taskCode, bool approve, string reason, SyncService sync)
        {
            string p = DatabaseHelper.SafeString(projCode ?? "");
            string c = DatabaseHelper.SafeString(taskCode ?? "");
            // Ids are read first and each row is decided on its own, in progress_date then Id
            // order, so every row gets its own sync entry and its own notes append.
            DataTable ids = DatabaseHelper.ExecuteQuery($@"SELECT Id FROM task_progress
                WHERE LTRIM(RTRIM(task_id)) = N'{c}' AND project_id = N'{p}'
                  AND is_deleted = 0 AND approval_status = N'Pending' ORDER BY progress_date, Id");
            int n = 0;
            foreach (DataRow d in ids.Rows)
                if (SetRowStatus(Convert.ToInt32(d["Id"]), approve, reason, sync)) n++;
            // The rollup runs once after the loop, even when no Pending rows were found, so the
            // task is refreshed either way.
            ResyncTask(projCode ?? "", taskCode ?? "", sync);
            // Counts only the rows that SetRowStatus found and updated.
            return n;
        }

        /// <summary>One-line preview of pending rows: "2024-06-05: 65% → 75% (10h)   ·   ...".</summary>
        public static string PendingSummary(string projCode, string taskCode, int lang)
        {
            try
            {
                string p = DatabaseHelper.SafeString(projCode ?? "");
                string c = DatabaseHelper.SafeString(taskCode ?? "");
                // Same filter and order as DecideAllPending, so the preview lists exactly the rows
                // a bulk decision would touch.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"SELECT progress_date, old_pct, new_pct, hours_spent FROM task_progress
                    WHERE LTRIM(RTRIM(task_id)) = N'{c}' AND project_id = N'{p}'
                      AND is_deleted = 0 AND approval_status = N'Pending' ORDER BY progress_date, Id");
                var parts = new System.Collections.Generic.List<string>();
                // Each entry reads like "yyyy-MM-dd: 65% → 75% (10h)". Hours appear only when
                // above zero, formatted with 0.# so 7.50 prints as 7.5, and lang 0 swaps the h
                // suffix for another unit string.
                foreach (DataRow r in dt.Rows)
                    parts.Add($"{Convert.ToDateTime(r["progress_date"]):yyyy-MM-dd}: {r["old_pct"]}% → {r["new_pct"]}%" +
                              (r["hours_spent"] != DBNull.Value && Convert.ToDecimal(r["hours_spent"]) > 0
                                  ? $" ({Convert.ToDecimal(r["hours_spent"]):0.#}{(lang == 0 ? " س" : "h")})"
                                  : ""));
                // Entries are joined with a spaced middle dot; no pending rows or any error gives
                // an empty string.
                return string.Join("   ·   ", parts);
            }
            catch { return ""; }
        }
    }
}

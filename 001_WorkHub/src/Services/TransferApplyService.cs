/*
 * Copies the new department and manager of due transfers onto the matching employees row, then
 * marks Approved transfers as Completed. ApplyOne looks up one transfer by its code, while
 * ReconcileDue sweeps every due Approved transfer. Both pass rows with the same five columns to
 * Apply, which writes the employee update and records each change through the SyncService when one
 * exists. Exceptions are caught, so callers get false or nothing instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>Applies approved transfers to employees.dept_id/manager_id without waiting for the background hooks.</summary>
    public static class TransferApplyService
    {
        /// <summary>
        /// Column list for ApplyOne's query. Apply reads these five names from each row, so
        /// ReconcileDue's inline list must keep the same columns.
        /// </summary>
        private const string Cols = "t.transfer_code, t.emp_id, t.new_dept_id, t.new_manager_id, t.status";

        /// <summary>
        /// Returns true only when Apply changed an employee row for a transfer with this code. The
        /// transfer must be Approved or Completed, not of type Initial, and its effective date, or
        /// its transfer date when that is null, must be today or earlier.
        /// </summary>
        public static bool ApplyOne(string transferCode, SyncService svc)
        {
            if (string.IsNullOrWhiteSpace(transferCode)) return false;
            try
            {
                // Doubling single quotes keeps the code inside the N'...' literal; for example,
                // O'Neil becomes O''Neil.
                var code = transferCode.Replace("'", "''");
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT TOP 1 {Cols} FROM transfers t
                    WHERE t.transfer_code = N'{code}'
                      AND t.status IN (N'Approved', N'Completed')
                      AND ISNULL(t.transfer_type, N'') <> N'Initial'
                      AND CAST(ISNULL(t.effective_date, t.transfer_date) AS DATE) <= CAST(GETDATE() AS DATE)");
                // A Completed row goes through Apply again, which rewrites dept_id/manager_id but
                // leaves the status alone.
                return dt.Rows.Count > 0 && Apply(dt.Rows[0], svc);
            }
            catch { return false; }
        }

        public static void ReconcileDue()
        {
            // Stays null when App.dbConns is empty or the constructor throws; Apply then updates
            // without tracking.
            SyncService svc = null;
            try { if (!string.IsNullOrEmpty(App.dbConns)) svc = new SyncService(App.dbConns); } catch { }
            try
            {
                // A transfer whose effective day equals its created day is left out, because it
                // has to fall strictly later. Ordering by emp_id, effective_date, Id applies each
                // employee's transfers oldest first, so the latest one's values are what remain.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT t.transfer_code, t.emp_id, t.new_dept_id, t.new_manager_id, t.status FROM transfers t
                    WHERE t.status = N'Approved'
                      AND ISNULL(t.transfer_type, N'') <> N'Initial'
                      AND t.effective_date IS NOT NULL
                      AND CAST(t.effective_date AS DATE) <= CAST(GETDATE() AS DATE)
                      AND CAST(t.effective_date AS DATE) > CAST(ISNULL(t.created_date, t.effective_date) AS DATE)
                    ORDER BY t.emp_id, t.effective_date, t.Id");
                foreach (DataRow r in dt.Rows)
                {
                    // Each row has its own try, so one failing transfer does not stop the rest of
                    // the sweep.
                    try { Apply(r, svc); } catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only the values present go into the SET list. With no usable department and a blank
        /// manager, it returns false without touching the database.
        /// </summary>
        private static bool Apply(DataRow r, SyncService svc)
        {
            var empId = r["emp_id"]?.ToString()?.Trim() ?? "";
            var code = r["transfer_code"]?.ToString()?.Trim() ?? "";
            if (empId.Length == 0) return false;
            // A null or non-numeric new_dept_id gives 0, which means no department change; "12"
            // gives dept_id = 12.
            int deptId = int.TryParse(r["new_dept_id"]?.ToString(), out var d) ? d : 0;
            var mgr = r["new_manager_id"]?.ToString()?.Trim() ?? "";
            if (deptId <= 0 && mgr.Length == 0) return false;

            var eid = empId.Replace("'", "''");
            var sets = new List<string>();
            var row = new Dictionary<string, object> { ["emp_code"] = empId };
            if (deptId > 0) { sets.Add($"dept_id = {deptId}"); row["dept_id"] = deptId; }
            if (mgr.Length > 0) { sets.Add($"manager_id = N'{mgr.Replace("'", "''")}'"); row["manager_id"] = mgr; }
            var n = DatabaseHelper.ExecuteNonQuery(
                $@"UPDATE employees SET {string.Join(", ", sets)}, modified_by = {App.UserCode}, modified_date = GETDATE() " +
                $@"WHERE emp_code = N'{eid}'");
            // No employee with this emp_code means zero rows changed, so tracking and the status
            // change are skipped.
            if (n <= 0) return false;
            // The same dictionary is passed as both arguments with 0 as the id. It holds emp_code
            // plus only the columns that were changed.
            try { svc?.TrackUpdate("employees", 0, row, row); } catch { }

            // A due Approved transfer is effective → mark it Completed.
            if (string.Equals(r["status"]?.ToString(), "Approved", StringComparison.OrdinalIgnoreCase) && code.Length > 0)
            {
                try
                {
                    DatabaseHelper.ExecuteNonQuery("UPDATE transfers SET status = N'Completed' WHERE transfer_code = N'" + code.Replace("'", "''") + "'");
                    var trow = new Dictionary<string, object> { ["transfer_code"] = code, ["status"] = "Completed" };
                    svc?.TrackUpdate("transfers", 0, trow, trow);
                }
                catch { }
            }
            return true;
        }
    }
}

/*
 * Backfills employment_contracts rows from the contract fields stored on employee records, and
 * later realigns those generated rows with the employee data. CountMissing and Create use the same
 * MissingWhere filter, so the count matches the set of employees that Create will try to insert.
 * CreateAndRefresh calls Create first and then updates the generated contracts, which it finds by
 * their note text. Both loops wrap each row in its own try, so a failing row is logged to debug
 * output and skipped. When a SyncService is passed in, each insert or update is also handed to it.
 */
using System;
using System.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// Re-runnable backfill: employees only hold contract DATA, so employees whose
    /// file was created with dates but whose Contracts dialog was never opened have nothing
    /// in employment_contracts and never appear in Daily Actions' Expiring-contracts badge.
    /// Creates the contract from that data (emp_id, code, type, status, dates, salary; the
    /// hire date is the start fallback).
    /// Create never overrides a contract that already exists for the employee code.
    /// </summary>
    public static class ContractsFromEmployees
    {
        // Missing-contract rule: a contract date OR a non-empty contract TYPE counts, so
        // employees whose file holds only a type still get a contract.
        const string MissingWhere = @"
            ISNULL(e.is_deleted, 0) = 0
            AND (e.contract_start IS NOT NULL OR e.contract_end IS NOT NULL OR NULLIF(LTRIM(RTRIM(ISNULL(e.contract_type, N''))), N'') IS NOT NULL)
            AND NOT EXISTS (SELECT 1 FROM employment_contracts c WHERE c.emp_id = e.emp_code)";
        /// <summary>
        /// These two note strings mark a contract as generated here. The refresh query matches
        /// either one, so rows created under either UI language are realigned.
        /// </summary>
        const string NoteAr = "أُنشئ من بيانات العقد فى ملف الموظف";
        const string NoteEn = "Created from the contract data in the employee file";

        /// <summary>
        /// Any query failure returns 0, so a database error looks the same as having nothing to
        /// backfill.
        /// </summary>
        public static int CountMissing()
        {
            try
            {
                return RawDb.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM employees e WHERE " + MissingWhere);
            }
            catch { return 0; }
        }

        /// <summary>Create the missing contracts, then RE-ALIGN the generated ones that already exist whose
        /// dates or type disagree with their employee's file, so the contracts badge mirrors the file.
        /// Each row is handled on its own, so one failing record can't sink the rest.
        /// Returns (created, aligned).</summary>
        public static (int created, int aligned) CreateAndRefresh(SyncService sync)
        {
            // Create runs first. Its rows are built from the same employee fields that the refresh
            // query compares against, so they should not be picked up again for realignment.
            int created = Create(sync);
            int aligned = 0;

            DataTable dt;
            try
            {
                // Each ISNULL with the 19000101 sentinel makes two NULL dates compare as equal,
                // while a NULL against a real date counts as a mismatch. The type is compared only
                // when the employee's type is non-blank, so a blank type in the file never forces
                // a realignment.
                dt = RawDb.ExecuteQuery(@"SELECT c.Id, c.contract_code, c.emp_id, e.contract_type, e.contract_start, e.contract_end, e.hire_date
                    FROM employment_contracts c JOIN employees e ON e.emp_code = c.emp_id
                    WHERE c.notes IN (N'" + NoteAr + @"', N'" + NoteEn + @"') AND ISNULL(c.is_active, 1) = 1
                      AND (ISNULL(c.end_date, '19000101') <> ISNULL(e.contract_end, '19000101')
                        OR ISNULL(c.start_date, '19000101') <> ISNULL(COALESCE(e.contract_start, e.hire_date), '19000101')
                        OR (NULLIF(LTRIM(RTRIM(ISNULL(e.contract_type, N''))), N'') IS NOT NULL AND ISNULL(c.contract_type, N'') <> e.contract_type))");
            }
            catch { return (created, 0); }

            // Dates are written as invariant yyyy-MM-dd literals, and null becomes an unquoted SQL
            // NULL.
            string D(DateTime? t) => t == null ? "NULL" : "'" + t.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "'";

            foreach (DataRow r in dt.Rows)
            {
                try
                {
                    // The start date falls back to hire_date. This matches the COALESCE in the
                    // selection query, so an aligned row no longer differs from the file.
                    DateTime? start = r["contract_start"] is DateTime v ? v : (r["hire_date"] is DateTime h ? h : (DateTime?)null);
                    DateTime? end = r["contract_end"] is DateTime e ? e : (DateTime?)null;
                    string type = (r["contract_type"]?.ToString() ?? "").Trim();
                    if (type.Length == 0) type = end != null ? "Fixed" : "Permanent";
                    // An end date of yesterday gives Expired. An end date of today or later, or no
                    // end date at all, gives Active.
                    string status = end != null && end.Value.Date < DateTime.Today ? "Expired" : "Active";
                    string code = r["contract_code"]?.ToString() ?? "";

                    // The row is matched by contract_code, not Id. Single quotes in the values are
                    // doubled before they are placed in the SQL text.
                    RawDb.ExecuteNonQuery($@"UPDATE employment_contracts SET contract_type = N'{type.Replace("'", "''")}', contract_status = N'{status}',
                        start_date = {D(start)}, end_date = {D(end)}, modified_by = {App.UserCode}, modified_date = GETDATE()
                        WHERE contract_code = N'{code.Replace("'", "''")}'");
                    if (sync != null)
                    {
                        var k = new { contract_code = code, emp_id = r["emp_id"]?.ToString(), contract_type = type, contract_status = status, start_date = start, end_date = end };
                        // The same anonymous object is passed as both the old and the new values.
                        sync.TrackUpdate("employment_contracts", Convert.ToInt32(r["Id"]), k, k);
                    }
                    aligned++;
                }
                catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[ContractsFromEmployees.Refresh] {r["emp_id"]}: {ex.Message}"); }
            }
            return (created, aligned);
        }

        public static int Create(SyncService sync)
        {
            string S(string x) => x.Replace("'", "''");

            DataTable dt;
            try
            {
                dt = RawDb.ExecuteQuery($@"SELECT e.emp_code, e.contract_type, e.contract_start, e.contract_end, e.hire_date,
                        e.basic_salary, e.currency_code, e.payment_method
                    FROM employees e WHERE {MissingWhere} ORDER BY e.emp_code");
            }
            catch { return 0; }
            if (dt.Rows.Count == 0) return 0;

            // The next number is the highest numeric suffix after the "CTR-" prefix. SUBSTRING
            // starts at position 5, the first character after that prefix. TRY_CAST turns
            // non-numeric suffixes into NULL, and MAX ignores them. For example, existing codes
            // CTR-00007 and CTR-00012 give 12, so the first new code is CTR-00013. With no
            // matching codes the result is 0.
            int next = RawDb.ExecuteScalar<int>(
                "SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(contract_code, 5, 50) AS INT)), 0) FROM employment_contracts WHERE contract_code LIKE N'CTR-%'");

            string D(DateTime? t) => t == null ? "NULL" : "'" + t.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "'";
            int n = 0;
            foreach (DataRow r in dt.Rows)
            {
                try
                {
                    string empId = r["emp_code"]?.ToString() ?? "";
                    // A blank employee code is skipped before ++next runs, so it does not use up a
                    // contract number.
                    if (empId.Length == 0) continue;

                    DateTime? start = r["contract_start"] is DateTime s ? s : (r["hire_date"] is DateTime h ? h : (DateTime?)null);
                    DateTime? end = r["contract_end"] is DateTime e ? e : (DateTime?)null;
                    string type = (r["contract_type"]?.ToString() ?? "").Trim();
                    // An empty contract type defaults to Fixed when there is an end date, Permanent otherwise.
                    if (type.Length == 0) type = end != null ? "Fixed" : "Permanent";
                    string status = end != null && end.Value.Date < DateTime.Today ? "Expired" : "Active";
                    // A NULL salary becomes 0. The same amount is written to both basic_salary and
                    // total_salary.
                    decimal salary = r["basic_salary"] == DBNull.Value ? 0 : Convert.ToDecimal(r["basic_salary"]);
                    string ccy = (r["currency_code"]?.ToString() ?? "").Trim();
                    string pay = (r["payment_method"]?.ToString() ?? "").Trim();
                    // D5 pads the number to five digits, so 13 becomes CTR-00013. Numbers wider
                    // than five digits are written in full.
                    string code = $"CTR-{++next:D5}";

                    // The salary is formatted with the invariant culture so the decimal separator
                    // is always a dot. NoteAr is stored when App.Language is 0, and NoteEn
                    // otherwise.
                    RawDb.ExecuteNonQuery(
                        $@"INSERT INTO employment_contracts
                        (contract_code, emp_id, contract_type, contract_status, start_date, end_date,
                         basic_salary, total_salary, currency_code, payment_method, notes,
                         company_id, created_by, created_date, is_active, Iding, pc_nm)
                        VALUES (N'{code}', N'{S(empId)}', N'{S(type)}', N'{status}', {D(start)}, {D(end)},
                         {salary.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {salary.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{S(ccy)}', N'{S(pay)}', N'{S(App.Language == 0 ? NoteAr : NoteEn)}',
                         {App.CompanyId}, {App.UserCode}, GETDATE(), 1, {App.UserCode}, N'{S(Environment.MachineName)}')");

                    if (sync != null)
                    {
                        // The new Id is read back by its just-generated contract code, taking the
                        // highest Id if more than one row has that code.
                        int newId = RawDb.ExecuteScalar<int>("SELECT MAX(Id) FROM employment_contracts WHERE contract_code = N'" + code + "'");
                        var k = new { contract_code = code, emp_id = empId, contract_type = type, contract_status = status,
                            start_date = start, end_date = end, total_salary = salary, basic_salary = salary,
                            currency_code = ccy, payment_method = pay, is_active = 1 };
                        sync.TrackInsert("employment_contracts", newId, k);
                    }
                    n++;
                }
                catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[ContractsFromEmployees.Create] {r["emp_code"]}: {ex.Message}"); }
            }
            // Only rows whose insert, and tracking call when a SyncService is given, finished
            // without an exception are counted.
            return n;
        }
    }
}

/*
 * Ensures the contract tables and columns exist locally and provides the shared helpers used to
 * read, write and sync contract data. Sql is one idempotent T-SQL batch that extends the pricing,
 * variation, progress and settings tables and creates the contract, BOQ, variation-line, claim and
 * claim-line tables. EnsureLocal runs it once per process after a success, and the settings
 * readers call it first so their columns exist. The conversion helpers turn database values into
 * decimals, strings, booleans and dates, falling back to zero, empty or null, and format values as
 * SQL literals. The write helpers change local rows and then call Push so the server receives the
 * same row by its code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// Project Contracts lifecycle (tender -> discount -> contract -> variation -> progress -> claim ->
    /// receivable) and its tables.
    /// </summary>
    public static class ContractSchema
    {
        /// <summary>
        /// Each ALTER first checks that the table exists and the column is missing, so rerunning
        /// the batch changes nothing and an absent base table is skipped rather than created. Each
        /// CREATE runs only when its table is missing, so editing a column list here does not reach
        /// databases that already have that table.
        /// </summary>
        public const string Sql = @"
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'pricing_mode') IS NULL ALTER TABLE pricing_header ADD pricing_mode NVARCHAR(10) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'tender_no') IS NULL ALTER TABLE pricing_header ADD tender_no NVARCHAR(60) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'discount_type') IS NULL ALTER TABLE pricing_header ADD discount_type NVARCHAR(10) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'discount_value') IS NULL ALTER TABLE pricing_header ADD discount_value DECIMAL(18,4) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'discount_amount') IS NULL ALTER TABLE pricing_header ADD discount_amount DECIMAL(18,2) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'gross_price') IS NULL ALTER TABLE pricing_header ADD gross_price DECIMAL(18,2) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'net_price') IS NULL ALTER TABLE pricing_header ADD net_price DECIMAL(18,2) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'revision_no') IS NULL ALTER TABLE pricing_header ADD revision_no INT NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'parent_quote_code') IS NULL ALTER TABLE pricing_header ADD parent_quote_code NVARCHAR(20) NULL;
IF OBJECT_ID(N'pricing_header') IS NOT NULL AND COL_LENGTH(N'pricing_header', N'contract_code') IS NULL ALTER TABLE pricing_header ADD contract_code NVARCHAR(20) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'section_no') IS NULL ALTER TABLE pricing_boq ADD section_no INT NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'section_name') IS NULL ALTER TABLE pricing_boq ADD section_name NVARCHAR(200) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'sort_order') IS NULL ALTER TABLE pricing_boq ADD sort_order INT NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'line_ref') IS NULL ALTER TABLE pricing_boq ADD line_ref NVARCHAR(30) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'drawing_ref') IS NULL ALTER TABLE pricing_boq ADD drawing_ref NVARCHAR(60) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'spec_text') IS NULL ALTER TABLE pricing_boq ADD spec_text NVARCHAR(2000) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'unit_text') IS NULL ALTER TABLE pricing_boq ADD unit_text NVARCHAR(30) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'sell_rate') IS NULL ALTER TABLE pricing_boq ADD sell_rate DECIMAL(18,4) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'sell_formula') IS NULL ALTER TABLE pricing_boq ADD sell_formula NVARCHAR(200) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'est_cost_rate') IS NULL ALTER TABLE pricing_boq ADD est_cost_rate DECIMAL(18,4) NULL;
IF OBJECT_ID(N'pricing_boq') IS NOT NULL AND COL_LENGTH(N'pricing_boq', N'is_lump_sum') IS NULL ALTER TABLE pricing_boq ADD is_lump_sum BIT NULL;
IF OBJECT_ID(N'cost_variation_orders') IS NOT NULL AND COL_LENGTH(N'cost_variation_orders', N'contract_code') IS NULL ALTER TABLE cost_variation_orders ADD contract_code NVARCHAR(20) NULL;
IF OBJECT_ID(N'cost_variation_orders') IS NOT NULL AND COL_LENGTH(N'cost_variation_orders', N'lines_applied') IS NULL ALTER TABLE cost_variation_orders ADD lines_applied BIT NULL;
IF OBJECT_ID(N'site_work_progress') IS NOT NULL AND COL_LENGTH(N'site_work_progress', N'contract_item_code') IS NULL ALTER TABLE site_work_progress ADD contract_item_code NVARCHAR(20) NULL;
IF OBJECT_ID(N'site_work_progress') IS NOT NULL AND COL_LENGTH(N'site_work_progress', N'qty_approved') IS NULL ALTER TABLE site_work_progress ADD qty_approved BIT NULL;
IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'claim_discount_mode') IS NULL ALTER TABLE regional_settings ADD claim_discount_mode NVARCHAR(12) NULL;
IF OBJECT_ID(N'regional_settings') IS NOT NULL AND COL_LENGTH(N'regional_settings', N'claim_approval_stages') IS NULL ALTER TABLE regional_settings ADD claim_approval_stages INT NULL;
IF OBJECT_ID(N'project_contracts') IS NULL
    CREATE TABLE project_contracts (
        code NVARCHAR(20) NOT NULL, contract_no NVARCHAR(60) NULL, project_code NVARCHAR(20) NULL, quote_code NVARCHAR(20) NULL,
        client_name NVARCHAR(200) NULL, contract_date DATE NULL, start_date DATE NULL, end_date DATE NULL,
        gross_value DECIMAL(18,2) DEFAULT 0, discount_amount DECIMAL(18,2) DEFAULT 0, contract_value DECIMAL(18,2) DEFAULT 0,
        revised_gross DECIMAL(18,2) DEFAULT 0, revised_value DECIMAL(18,2) DEFAULT 0,
        advance_amount DECIMAL(18,2) DEFAULT 0, retention_pct DECIMAL(9,4) DEFAULT 0, discount_mode NVARCHAR(12) NULL,
        advance_rcv_code NVARCHAR(20) NULL, retention_rcv_code NVARCHAR(20) NULL,
        contract_status NVARCHAR(20) DEFAULT N'Active', notes NVARCHAR(1000) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'contract_boq_items') IS NULL
    CREATE TABLE contract_boq_items (
        code NVARCHAR(20) NOT NULL, contract_code NVARCHAR(20) NOT NULL, section_no INT NULL, section_name NVARCHAR(200) NULL,
        sort_order INT NULL, line_ref NVARCHAR(30) NULL, drawing_ref NVARCHAR(60) NULL, item_desc NVARCHAR(500) NULL,
        spec_text NVARCHAR(2000) NULL, unit_text NVARCHAR(30) NULL, is_lump_sum BIT NULL,
        orig_qty DECIMAL(18,3) DEFAULT 0, revised_qty DECIMAL(18,3) DEFAULT 0, unit_rate DECIMAL(18,4) DEFAULT 0,
        orig_amount DECIMAL(18,2) DEFAULT 0, revised_amount DECIMAL(18,2) DEFAULT 0, est_cost_rate DECIMAL(18,4) DEFAULT 0,
        source NVARCHAR(10) NULL, vo_code NVARCHAR(20) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'contract_vo_lines') IS NULL
    CREATE TABLE contract_vo_lines (
        code NVARCHAR(20) NOT NULL, vo_code NVARCHAR(20) NOT NULL, contract_code NVARCHAR(20) NULL, item_code NVARCHAR(20) NULL,
        change_type NVARCHAR(10) NULL, section_name NVARCHAR(200) NULL, item_desc NVARCHAR(500) NULL, unit_text NVARCHAR(30) NULL,
        unit_rate DECIMAL(18,4) DEFAULT 0, old_qty DECIMAL(18,3) DEFAULT 0, new_qty DECIMAL(18,3) DEFAULT 0,
        delta_amount DECIMAL(18,2) DEFAULT 0, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'project_claims') IS NULL
    CREATE TABLE project_claims (
        code NVARCHAR(20) NOT NULL, contract_code NVARCHAR(20) NOT NULL, project_code NVARCHAR(20) NULL, claim_no INT NULL,
        claim_type NVARCHAR(10) DEFAULT N'Interim', claim_date DATE NULL, period_from DATE NULL, period_to DATE NULL,
        cum_gross DECIMAL(18,2) DEFAULT 0, prev_gross DECIMAL(18,2) DEFAULT 0, current_gross DECIMAL(18,2) DEFAULT 0,
        advance_recovery DECIMAL(18,2) DEFAULT 0, retention_amount DECIMAL(18,2) DEFAULT 0, discount_applied DECIMAL(18,2) DEFAULT 0,
        other_deductions DECIMAL(18,2) DEFAULT 0, other_ded_note NVARCHAR(300) NULL, net_due DECIMAL(18,2) DEFAULT 0,
        claim_status NVARCHAR(20) DEFAULT N'Draft', consult_by NVARCHAR(100) NULL, consult_date DATE NULL,
        approved_by NVARCHAR(100) NULL, approved_date DATE NULL, receivable_code NVARCHAR(20) NULL, notes NVARCHAR(1000) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
IF OBJECT_ID(N'project_claim_lines') IS NULL
    CREATE TABLE project_claim_lines (
        code NVARCHAR(30) NOT NULL, claim_code NVARCHAR(20) NOT NULL, contract_code NVARCHAR(20) NULL, item_code NVARCHAR(20) NULL,
        sort_order INT NULL, contract_qty DECIMAL(18,3) DEFAULT 0, unit_rate DECIMAL(18,4) DEFAULT 0,
        prev_qty DECIMAL(18,3) DEFAULT 0, current_qty DECIMAL(18,3) DEFAULT 0, cum_qty DECIMAL(18,3) DEFAULT 0,
        prev_amount DECIMAL(18,2) DEFAULT 0, current_amount DECIMAL(18,2) DEFAULT 0, cum_amount DECIMAL(18,2) DEFAULT 0,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);";

        /// <summary>
        /// Set only after the batch succeeds; a failure leaves it false so the next call retries.
        /// It is a plain static field with no locking.
        /// </summary>
        private static bool _done;

        public static void EnsureLocal()
        {
            if (_done) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery(Sql);
                _done = true;
            }
            catch { }
        }

        public static string DiscountMode()
        {
            // Runs the schema batch first so claim_discount_mode exists before it is selected.
            EnsureLocal();
            try
            {
                // Reads the setting from the regional_settings row with the highest Id; NULL
                // becomes an empty string before trimming.
                string m = (DatabaseHelper.ExecuteScalar<string>(
                    "SELECT TOP 1 ISNULL(claim_discount_mode, N'') FROM regional_settings ORDER BY Id DESC") ?? "").Trim();
                // Any value other than "proportional" (case-insensitive), including blank, maps to
                // "final", as does a failed query.
                return m.Equals("proportional", StringComparison.OrdinalIgnoreCase) ? "proportional" : "final";
            }
            catch { return "final"; }
        }

        public static int ApprovalStages()
        {
            EnsureLocal();
            try
            {
                int v = DatabaseHelper.ExecuteScalar<int>(
                    "SELECT TOP 1 ISNULL(claim_approval_stages, 1) FROM regional_settings ORDER BY Id DESC");
                // Only 2 survives; 0, 3 or any other stored value is reported as 1, and a NULL
                // setting is read as 1.
                return v == 2 ? 2 : 1;
            }
            catch { return 1; }
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator in SQL text, so 1234.5m is written
        /// as "1234.5" on every machine locale.
        /// </summary>
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public static string Dec(decimal d) => d.ToString(Inv);
        /// <summary>
        /// A null input is treated as an empty string before SafeString runs.
        /// </summary>
        public static string S(string v) => DatabaseHelper.SafeString(v ?? "");
        public static decimal D(object o)
        {
            // NULL and DBNull read as 0, and a value that cannot convert also gives 0 instead of
            // throwing.
            if (o == null || o == DBNull.Value) return 0m;
            try { return Convert.ToDecimal(o, Inv); } catch { return 0m; }
        }
        /// <summary>
        /// NULL and DBNull become an empty string; anything else is converted with ToString and
        /// trimmed.
        /// </summary>
        public static string T(object o) => (o == null || o == DBNull.Value) ? "" : (o.ToString() ?? "").Trim();
        public static bool B(object o) => DatabaseHelper.ToBool(o, false);
        public static DateTime? Dt(object o)
        {
            // Returns null for a missing or unconvertible value instead of throwing.
            if (o == null || o == DBNull.Value) return null;
            try { return Convert.ToDateTime(o); } catch { return null; }
        }
        /// <summary>
        /// Produces a quoted yyyy-MM-dd literal for a value and the bare keyword NULL otherwise,
        /// ready to splice into SQL.
        /// </summary>
        public static string DateSql(DateTime? d) => d.HasValue ? $"'{d.Value.ToString("yyyy-MM-dd", Inv)}'" : "NULL";

        /// <summary>Evaluated cell -> decimal; blanks and non-numbers are 0.</summary>
        public static decimal Num(string t) => TenderFormula.TryEval(t) ?? 0m;

        /// <summary>Pushes one row, identified by its code, to the server.</summary>
        public static void Push(SyncService sync, string table, string code, bool isNew)
        {
            // Nothing is pushed when there is no SyncService or no code.
            if (sync == null || string.IsNullOrEmpty(code)) return;
            // The row is selected on the server side by its code filter, with the code also passed
            // as the key value.
            ExcelImportHelper.PushRow(sync, table, "code = N'" + S(code) + "'", isNew,
                new Dictionary<string, object> { ["code"] = code });
        }

        /// <summary>Highest numeric suffix used by a prefixed sequential code in a table.</summary>
        public static int MaxNo(string table, string prefix, string scope = null)
        {
            try
            {
                // scope is raw SQL appended after AND, so callers pass a complete condition such
                // as a contract filter.
                string where = string.IsNullOrEmpty(scope) ? "" : " AND " + scope;
                // Takes everything after the prefix and TRY_CASTs it to int; non-numeric suffixes
                // become NULL, MAX ignores them, and no matches give 0. With prefix "RCV-" (length
                // 4), SUBSTRING starts at 5, so "RCV-0012" yields 12.
                return DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(code, {prefix.Length + 1}, 50) AS INT)), 0) FROM {table} WHERE code LIKE N'{S(prefix)}%'{where}");
            }
            catch { return 0; }
        }

        /// <summary>
        /// Zero-pads to width without truncating: Code("RCV-", 13, 4) is "RCV-0013", and 12345 at
        /// width 4 stays "12345".
        /// </summary>
        public static string Code(string prefix, int n, int width) => prefix + n.ToString("D" + width, Inv);

        /// <summary>
        /// Creates a pending entry in the receivables register and pushes it to the server; returns its code.
        /// </summary>
        public static string CreateReceivable(SyncService sync, string project, string client, DateTime due,
            decimal cert, decimal retention, decimal deductions, decimal net, string invoiceNo, string notes)
        {
            // The entry starts Pending with collected 0 and remaining equal to net, and records
            // the current user's name, user code and machine name. The code value is the @code
            // parameter, and the statement goes to GenerateSequentialCode with prefix RCV- and
            // width 4.
            string ins = $@"INSERT INTO project_receivables
                (code, project_code, client_name, due_date, certificate_amount, retention, deductions, net_due, collected, remaining, collection_date,
                 collection_status, invoice_no, responsible, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                VALUES (@code, N'{S(project)}', N'{S(client)}', {DateSql(due)}, {Dec(cert)}, {Dec(retention)}, {Dec(deductions)}, {Dec(net)}, 0, {Dec(net)}, NULL,
                 N'Pending', N'{S(invoiceNo)}', N'{S(App.UserName ?? "")}', N'{S(notes)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Environment.MachineName)}')";
            string code = DatabaseHelper.GenerateSequentialCode("project_receivables", "code", "RCV-", 4, ins, 0);
            // Pushed as a new row, using the code returned by GenerateSequentialCode.
            Push(sync, "project_receivables", code, true);
            return code;
        }

        /// <summary>Collected on the claim's receivable; 0 when there is none (a pending claim).</summary>
        public static decimal Collected(string rcv)
        {
            // An empty receivable code returns 0 without querying.
            if (string.IsNullOrEmpty(rcv)) return 0m;
            // The query excludes deleted receivables, and D turns a null or DBNull result into 0.
            try { return D(DatabaseHelper.ExecuteScalar("SELECT ISNULL(collected,0) FROM project_receivables WHERE code = N'" + S(rcv) + "' AND ISNULL(is_deleted,0)=0")); }
            catch { return 0m; }
        }

        public static void SoftDelete(SyncService sync, string table, string code)
        {
            if (string.IsNullOrEmpty(code)) return;
            // Rows are flagged is_deleted and stamped with the user and time, not removed, so they
            // still exist for the push that follows.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE {table} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code = N'{S(code)}'");
            Push(sync, table, code, false);
        }

        /// <summary>Revised gross of the live BOQ, laid onto the contract header.</summary>
        public static void RecalcContract(SyncService sync, string contract)
        {
            // Sums revised_amount over the contract's non-deleted BOQ lines; with no lines the sum
            // is NULL and ISNULL turns it into 0. Revised value subtracts the header discount:
            // lines of 600 and 400 with a discount of 50 give revised_gross 1000 and revised_value
            // 950.
            DatabaseHelper.ExecuteNonQuery($@"
UPDATE c SET revised_gross = x.g, revised_value = x.g - ISNULL(c.discount_amount,0), modified_by={App.UserCode}, modified_date=GETDATE()
FROM project_contracts c
CROSS APPLY (SELECT ISNULL(SUM(ISNULL(b.revised_amount,0)),0) AS g FROM contract_boq_items b
             WHERE b.contract_code = c.code AND ISNULL(b.is_deleted,0)=0) x
WHERE c.code = N'{S(contract)}'");
            // Pushed as an update to the existing header, after the local totals change.
            Push(sync, "project_contracts", contract, false);
        }
    }
}

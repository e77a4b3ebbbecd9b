/*
 * Moves employees on bank transfer who have no account anywhere to Cash, and gives the rest a
 * default transfer bank when the company has exactly one. Each change runs first on the local
 * database and then on the server for App.CompanyId. The Cash step comes first, so anyone it moves
 * no longer matches the bank-method test in the bank step. Only local row counts are returned;
 * server updates are not counted, and a failing step is swallowed so the following steps still
 * run.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// Keeps bank-account fields consistent. Employees paid by bank transfer with no IBAN, no account
    /// number and no current salary record that holds an account number are paid by Cash; everyone else
    /// stays where they are and, once the company has a single bank account, settles through it.
    /// </summary>
    public static class CompanyBankDefault
    {
        /// <summary>
        /// Lowercases payment_method and strips spaces before matching, so "Bank Transfer", "bank
        /// transfer" and "BankTransfer" all hit 'banktransfer'.
        /// </summary>
        private const string BankMethodLocal =
            "LOWER(REPLACE(ISNULL(e.payment_method,''),' ','')) IN ('banktransfer','bank','transfer','wps')";
        private const string BankMethodPg =
            "LOWER(REPLACE(COALESCE(e.payment_method,''),' ','')) IN ('banktransfer','bank','transfer','wps')";
        /// <summary>
        /// No account means both employee fields are blank after trimming and no current salary row
        /// for the same emp_code carries a non-blank bank_account_no.
        /// </summary>
        private const string NoAccountLocal =
            "LTRIM(RTRIM(ISNULL(e.iban,''))) = '' AND LTRIM(RTRIM(ISNULL(e.bank_account_no,''))) = '' " +
            "AND NOT EXISTS (SELECT 1 FROM employee_salaries es WHERE es.emp_id = e.emp_code AND es.is_current = 1 " +
            "AND LTRIM(RTRIM(ISNULL(es.bank_account_no,''))) <> '')";
        /// <summary>
        /// Unlike the local form, this also matches company_code, compares employee ids trimmed and
        /// case-insensitively, and accepts is_current stored as '1', 'true' or 't'.
        /// </summary>
        private const string NoAccountPg =
            "TRIM(COALESCE(e.iban,'')) = '' AND TRIM(COALESCE(e.bank_account_no,'')) = '' " +
            "AND NOT EXISTS (SELECT 1 FROM employee_salaries es WHERE es.company_code::text = e.company_code::text " +
            "AND UPPER(TRIM(es.emp_id::text)) = UPPER(TRIM(e.emp_code::text)) AND LOWER(COALESCE(es.is_current::text,'false')) IN ('1','true','t') " +
            "AND TRIM(COALESCE(es.bank_account_no,'')) <> '')";

        /// <summary>Code of the company's only active bank account, or 0 when there are zero or several.</summary>
        public static int SingleBank()
        {
            try
            {
                // Converting the flags to lowercase text accepts bit or text storage; a NULL
                // is_active counts as active and a NULL is_deleted as not deleted.
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT code FROM bank_accounts
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                // Only exactly one row with a non-null code yields a bank; two active accounts, or
                // none, give 0.
                return dt.Rows.Count == 1 && dt.Rows[0]["code"] != DBNull.Value
                    ? Convert.ToInt32(dt.Rows[0]["code"]) : 0;
            }
            catch
            {
                try
                {
                    // Simpler retry used when the first query throws; it checks is_active
                    // numerically and ignores is_deleted.
                    DataTable dt = DatabaseHelper.ExecuteQuery("SELECT code FROM bank_accounts WHERE ISNULL(is_active, 1) = 1");
                    return dt.Rows.Count == 1 && dt.Rows[0]["code"] != DBNull.Value
                        ? Convert.ToInt32(dt.Rows[0]["code"]) : 0;
                }
                catch { return 0; }
            }
        }

        /// <summary>Applies the rules above; returns how many local rows changed each way.</summary>
        public static async Task<(int toCash, int toBank)> ApplyAsync()
        {
            int toCash = 0;
            try
            {
                // The batch ends with SELECT @@ROWCOUNT, so the scalar is the number of rows the
                // UPDATE changed; a failure leaves toCash at 0.
                toCash = DatabaseHelper.ExecuteScalar<int>(
                    @"
                    UPDATE e SET payment_method = N'Cash'
                      FROM employees e
                     WHERE " + BankMethodLocal + @" AND " + NoAccountLocal + @";
                    SELECT @@ROWCOUNT;");
            }
            catch { }
            try
            {
                await ServerSyncHelper.ExecuteOnServerAsync(
                    "UPDATE employees e SET payment_method = 'Cash', modified_at = NOW(), modified_by_device = 'pg-fix' " +
                    $"WHERE e.company_code::text = '{App.CompanyId}' AND {BankMethodPg} AND {NoAccountPg}");
            }
            catch { }

            int bank = SingleBank();
            // With zero or several banks nobody is assigned, and toBank is reported as 0.
            if (bank <= 0) return (toCash, 0);
            int toBank = 0;
            try
            {
                // Only rows whose transfer_bank_id is NULL or 0 are filled, so an existing bank
                // choice is never overwritten; NOT(...) keeps only employees who do have an
                // account.
                toBank = DatabaseHelper.ExecuteScalar<int>(
                    $@"
                    UPDATE e SET transfer_bank_id = {bank}
                      FROM employees e
                     WHERE ISNULL(e.transfer_bank_id, 0) = 0 AND {BankMethodLocal} AND NOT ({NoAccountLocal});
                    SELECT @@ROWCOUNT;");
            }
            catch { }
            try
            {
                // The server column is compared as text, so NULL (via COALESCE to '') and '0' both
                // count as unset.
                await ServerSyncHelper.ExecuteOnServerAsync(
                    $"UPDATE employees e SET transfer_bank_id = {bank}, modified_at = NOW(), modified_by_device = 'pg-fix' " +
                    $"WHERE e.company_code::text = '{App.CompanyId}' AND COALESCE(e.transfer_bank_id::text,'') IN ('','0') AND {BankMethodPg} AND NOT ({NoAccountPg})");
            }
            catch { }
            return (toCash, toBank);
        }
    }
}

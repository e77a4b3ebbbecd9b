/*
 * Reserves a receipt-voucher number on the server by inserting a row into a reservation table, and
 * uses that table's unique constraint to spot numbers that are already claimed. ReserveAsync
 * either tries one exact number, or starts above the highest number seen on the server and locally
 * and steps upward after each clash. Any failure that is not a clash is reported as Offline, so
 * callers can switch to their offline path.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Work_Hub.Helpers;

namespace Work_Hub.Projects.Projects5
{
    /// <summary>
    /// Duplicate-safe receipt-voucher numbering (shared
    /// doc_number_reservations with doc_type = 'RV'; a duplicate-key
    /// violation means the number is taken).
    /// </summary>
    public static class VoucherNumbers
    {
        public const string DocType = "RV";
        /// <summary>
        /// Taken comes only from an exact request. Offline covers a missing server, an unreachable
        /// server, errors that are not duplicates, and running out of retries.
        /// </summary>
        public enum Result { Ok, Taken, Offline }
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static string Cc => App.CompanyId.ToString(Inv);
        /// <summary>
        /// Doubles single quotes so the value can sit inside an SQL string literal; null becomes
        /// empty.
        /// </summary>
        private static string Esc(string s) => (s ?? "").Replace("'", "''");

        /// <summary>
        /// Counts the error text as a clash if it holds PostgreSQL's unique-violation code 23505,
        /// the words duplicate or unique in any case, or the constraint name.
        /// </summary>
        private static bool IsDuplicate(string err)
        {
            if (err == null) err = "";
            return err.Contains("23505") || err.IndexOf("duplicate", StringComparison.OrdinalIgnoreCase) >= 0
                || err.IndexOf("unique", StringComparison.OrdinalIgnoreCase) >= 0
                || err.Contains("uq_doc_number_reservations");
        }

        /// <summary>
        /// localMax lets a number already used locally push the starting point past the server's
        /// maximum.
        /// </summary>
        public static async Task<(Result status, int number, string error)> ReserveAsync(int requested, bool exact, int localMax)
        {
            var url = App.ServerUrl ?? "";
            if (string.IsNullOrWhiteSpace(url))
                return (Result.Offline, 0, "no server");
            int candidate = requested;
            if (!exact)
            {
                // Authoritative max straight from PG: newest reservation for
                // the type vs the highest voucher row. GREATEST never goes
                // backwards, and nothing is reserved here.
                var (qok, qsuccess, rows, qerr) = await WhisperClient.QueryAsync(url,
                    $@"SELECT GREATEST(
                        COALESCE((SELECT MAX(doc_no) FROM doc_number_reservations WHERE company_code::text = '{Cc}' AND doc_type = '{DocType}'), 0),
                        COALESCE((SELECT MAX(voucher_no) FROM project_receipt_vouchers WHERE company_code::text = '{Cc}'), 0))", 1);
                if (!qok || !qsuccess || rows == null || rows.Count == 0)
                    return (Result.Offline, 0, qerr ?? "");
                rows[0].TryGetValue("f1", out var m);
                // If the value is missing or can't be parsed, server stays 0 and localMax alone
                // sets the start.
                int.TryParse(string.IsNullOrWhiteSpace(m) ? "0" : m, NumberStyles.Any, Inv, out int server);
                // For example, server 41 and localMax 45 give 46. A clash on 46 then tries 47, and
                // so on, for at most 20 inserts.
                candidate = Math.Max(server, localMax) + 1;
            }
            var dev = Esc(Environment.MachineName);
            var user = Esc(App.UserName ?? "");
            for (int attempt = 0; attempt < 20; attempt++)
            {
                var (ok, done, err) = await WhisperClient.ExecuteAsync(url,
                    $@"INSERT INTO doc_number_reservations (company_code, doc_type, doc_no, device, reserved_by)
                       VALUES ('{Cc}', '{DocType}', {candidate.ToString(Inv)}, '{dev}', '{user}')", "", "", "");
                if (!ok) return (Result.Offline, 0, err ?? "");   // PG unreachable → offline flow
                if (done) return (Result.Ok, candidate, "");
                if (!IsDuplicate(err)) return (Result.Offline, 0, err ?? "");
                // An exact request never moves on to another number; the caller gets the clashing
                // number back with Taken.
                if (exact) return (Result.Taken, candidate, "");
                candidate++;
            }
            return (Result.Offline, 0, "too many attempts");
        }
    }
}

/*
 * Records imported monthly attendance sheets as one batch row plus one row per employee, using the
 * two tables named by T_BATCH and T_ROWS. ApprovalRequired decides whether a new batch starts as
 * Pending or Imported. DaysText and OtText serialise an Emp's day maps into sorted text, and
 * ParseDays and ParseOt read that text back. ContentSig hashes that text so FindBySig can find an
 * earlier batch with the same month content. Create writes the batch before its rows and signs
 * each row through RowSig, so VerifyRow can check the stored text later. Decide moves a Pending
 * batch to Approved or Rejected, and MarkImported stamps it Imported; the read helpers swallow
 * database errors and return null, an empty table, 0 or false.
 */
using System;
using System.Data;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Work_Hub.Attendance.Attendance2;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// Attendance sheet import approval.
    ///
    /// When the setting is on, an imported monthly attendance sheet is stored as
    /// <c>Pending</c> until another user Approves or Rejects it. The requester cannot
    /// decide their own sheet.
    ///
    /// Sheets are content-fingerprinted per (year, month), so the same content resolves
    /// to the same batch. Rows are kept as the per-employee day codes + OT per day so an
    /// approved sheet can be applied without the original file, and so content can be
    /// compared. Employees without a code are excluded before storing.
    /// </summary>
    public static class AttendanceSheetBatches
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public const string T_BATCH = "attendance_sheet_batches";
        public const string T_ROWS = "attendance_sheet_rows";

        /// <summary>
        /// Reads only the newest regional_settings row (highest Id) and turns the flag into text,
        /// so a stored 1 or true counts as on and NULL counts as off; any exception returns false,
        /// which makes imports skip approval.
        /// </summary>
        public static bool ApprovalRequired()
        {
            // case-insensitive BIT check (Bit<->Boolean gotcha: read as 1/0)
            try
            {
                return DatabaseHelper.ExecuteScalar<int>(
                    @"SELECT TOP 1 CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), sheet_import_approval)), '0') IN ('1','true') THEN 1 ELSE 0 END
                                                            FROM regional_settings ORDER BY Id DESC") == 1;
            }
            catch { return false; }
        }

        /// <summary>
        /// Matches the exact stored status strings case-sensitively and picks the Arabic label when
        /// ar is true; any other value is returned unchanged.
        /// </summary>
        public static string StatusText(string s, bool ar)
            => s switch
            {
                "Pending" => ar ? "⏳ بانتظار الاعتماد" : "⏳ Pending approval",
                "Approved" => ar ? "✅ معتمد — لم يُستورد بعد" : "✅ Approved — not imported yet",
                "Rejected" => ar ? "❌ مرفوض" : "❌ Rejected",
                "Imported" => ar ? "⬆ مستورد" : "⬆ Imported",
                _ => s
            };

        // ---------------- content serialisation / fingerprint ----------------

        public sealed class Emp
        {
            /// <summary>
            /// An empty EmpCode marks an employee that ContentSig and Create leave out; Work is
            /// keyed by day of month and holds the raw day code.
            /// </summary>
            public string EmpCode = "", EeNo = "", Name = "";
            public Dictionary<int, string> Work = new();
            /// <summary>
            /// Per-day hour maps keyed by day of month; Create stores OtN as ot_normal_text and OtH
            /// as ot_holiday_text.
            /// </summary>
            public Dictionary<int, double> OtN = new(), OtH = new();
        }

        /// <summary>day=code;day=code</summary>
        public static string DaysText(Dictionary<int, string> d)
            => string.Join(";", d.OrderBy(k => k.Key).Select(k => $"{k.Key}={(k.Value ?? "").Replace(";", ",").Replace("=", "-").Trim()}"));

        /// <summary>
        /// Keeps only positive hours, sorts by day and writes at most two decimals in invariant
        /// form, so {3:1.5, 1:2, 5:0} becomes "1=2;3=1.5"; zero days are dropped, so maps that
        /// differ only by zeros give the same text and the same ContentSig.
        /// </summary>
        public static string OtText(Dictionary<int, double> d)
            => string.Join(";", d.Where(k => k.Value > 0).OrderBy(k => k.Key).Select(k => $"{k.Key}={k.Value.ToString("0.##", Inv)}"));

        /// <summary>
        /// Reverses DaysText by splitting at the first '=' of each ';' part; parts with no '=' or a
        /// non-integer day are skipped, and a repeated day keeps its last value. For example
        /// "1=P;x=A;3=" gives {1:"P", 3:""}, and null gives an empty map.
        /// </summary>
        public static Dictionary<int, string> ParseDays(string s)
        {
            var r = new Dictionary<int, string>();
            foreach (var part in (s ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && int.TryParse(part[..eq], out int d)) r[d] = part[(eq + 1)..];
            }
            return r;
        }

        /// <summary>
        /// Reuses ParseDays, then drops any value that does not parse as an invariant-culture
        /// number, so "2=1.5;4=x" gives {2:1.5}.
        /// </summary>
        public static Dictionary<int, double> ParseOt(string s)
        {
            var r = new Dictionary<int, double>();
            foreach (var kv in ParseDays(s))
                if (double.TryParse(kv.Value, NumberStyles.Float, Inv, out double v)) r[kv.Key] = v;
            return r;
        }

        /// <summary>
        /// Deterministic fingerprint of an imported month — independent of file format
        /// (PDF bytes, a re-save or source column order change the file hash, never this
        /// fingerprint). Order-independent: employees sorted by code first.
        /// </summary>
        public static string ContentSig(int year, int month, IEnumerable<Emp> emps)
        {
            // The header ties the hash to the period, with the month zero-padded (month 3 is
            // written "-03"), so identical rows in another month give a different signature.
            var sb = new StringBuilder($"{year}-{month:00}");
            // Rows with an empty code are skipped, and the case-insensitive sort together with the
            // upper-casing below makes "e1" and "E1" sign alike whatever order the input comes in.
            foreach (var e in emps.Where(x => x.EmpCode.Length > 0).OrderBy(x => x.EmpCode, StringComparer.OrdinalIgnoreCase))
            {
                sb.Append('\n').Append(e.EmpCode.ToUpperInvariant()).Append('|')
                  .Append(DaysText(e.Work)).Append('|')
                  .Append(OtText(e.OtN)).Append('|')
                  .Append(OtText(e.OtH));
            }
            using var sha = SHA256.Create();
            // SHA-256 gives 64 upper-case hex characters, and only the first 40 are kept; FileHash
            // truncates the same way.
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())))[..40];
        }

        /// <summary>
        /// Opens the file with FileShare.ReadWrite, so a file another program still holds open can
        /// be read; any failure, such as a missing file, returns "" instead of throwing.
        /// </summary>
        public static string FileHash(string path)
        {
            try
            {
                using var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                using var sha = SHA256.Create();
                return Convert.ToHexString(sha.ComputeHash(fs))[..40];
            }
            catch { return ""; }
        }

        // ---------------- row integrity ----------------

        private static string RowSig(string code, string emp, string days, string otn, string oth)
            => AttendanceIntegrity.Sign($"SHEET|{code}|{emp.ToUpperInvariant()}|{days}|{otn}|{oth}");

        /// <summary>
        /// Recomputes the signature from the stored batch_code, emp_code and three text columns and
        /// compares it case-insensitively with row_sig; a change to any of those columns without
        /// re-signing fails, while the count, name and total columns are not covered.
        /// </summary>
        public static bool VerifyRow(DataRow r) => string.Equals(
            RowSig(r["batch_code"]?.ToString() ?? "", r["emp_code"]?.ToString() ?? "",
                r["days_text"]?.ToString() ?? "", r["ot_normal_text"]?.ToString() ?? "", r["ot_holiday_text"]?.ToString() ?? ""),
            r["row_sig"]?.ToString() ?? "", StringComparison.OrdinalIgnoreCase);

        /// <summary>batch row for this month with the same content fingerprint, or null</summary>
        public static DataRow FindBySig(int year, int month, string sig)
        {
            try
            {
                // Ignores deleted batches and prefers the latest request, with Id breaking ties on
                // equal requested_at.
                var t = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 * FROM {T_BATCH}
                    WHERE ISNULL(is_deleted,0) = 0 AND period_year = {year} AND period_month = {month} AND content_sig = N'{(sig ?? "").Replace("'", "''")}'
                    ORDER BY requested_at DESC, Id DESC");
                // Null comes back both when nothing matches and when the query fails, so callers
                // cannot tell the two apart.
                return t.Rows.Count > 0 ? t.Rows[0] : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// pendingOnly lists every pending batch whatever its age; otherwise it lists batches of
        /// any status requested in the last 120 days. Pending ones sort first in both cases, newest
        /// first.
        /// </summary>
        public static DataTable List(bool pendingOnly)
        {
            try
            {
                return DatabaseHelper.ExecuteQuery($@"SELECT * FROM {T_BATCH} WHERE ISNULL(is_deleted,0) = 0
                    {(pendingOnly ? "AND status = N'Pending'" : "AND requested_at >= DATEADD(DAY, -120, GETDATE())")}
                    ORDER BY CASE WHEN status = N'Pending' THEN 0 ELSE 1 END, requested_at DESC");
            }
            catch { return new DataTable(); }
        }

        public static int CountPending()
        {
            try
            {
                return DatabaseHelper.ExecuteScalar<int>(
                    @"SELECT COUNT(*) FROM attendance_sheet_batches WHERE ISNULL(is_deleted,0) = 0 AND status = N'Pending'");
            }
            catch { return 0; }
        }

        /// <summary>
        /// A null code throws inside the try, so it yields an empty table, as a query error does.
        /// </summary>
        public static DataTable Rows(string code)
        {
            try
            {
                return DatabaseHelper.ExecuteQuery(
                    $"SELECT * FROM {T_ROWS} WHERE batch_code = N'{code.Replace("'", "''")}' AND ISNULL(is_deleted,0) = 0 ORDER BY emp_code");
            }
            catch { return new DataTable(); }
        }

        // ---------------- create / decide ----------------

        /// <summary>
        /// Record an imported sheet. status = Pending (approval on) or Imported (off).
        /// Skipped (unknown) employees must already be removed from <paramref name="emps"/>.
        /// </summary>
        public static string Create(int year, int month, string fileName, string fileHash, string sig,
            IEnumerable<Emp> emps, string status, string scopeNote, SyncService sync)
        {
            // Doubles single quotes for the SQL string literals, with null treated as empty.
            string Q(string s) => (s ?? "").Replace("'", "''");
            // Empty codes are filtered here again, although the caller is expected to have removed
            // unknown employees already.
            var list = emps.Where(e => e.EmpCode.Length > 0).ToList();
            string code;
            var rnd = new Random();
            // The code is "SHT-", the date, the hour and minute, and a random two-hex-digit
            // suffix; the loop retries until no batch uses it, which leaves 256 possible codes per
            // minute.
            do { code = $"SHT-{DateTime.Now:yyMMdd}-{DateTime.Now:HHmm}-{rnd.Next(0, 256):X2}"; }
            while (DatabaseHelper.ExecuteQuery($"SELECT 1 FROM {T_BATCH} WHERE batch_code = N'{code}'").Rows.Count > 0);

            double totHours = 0, totOt = 0;
            var rows = new List<(Emp e, string days, string otn, string oth, double present, double absent, double leave, double hours, double ot)>();
            foreach (var e in list)
            {
                double present = 0, absent = 0, leave = 0, hours = 0;
                foreach (var c in e.Work.Values)
                {
                    // Day codes that Interpret rejects are left out of every tally; accepted
                    // Present days add their hours, Absent days count as absent, and any other
                    // accepted kind counts as leave.
                    if (!ImportAttendanceSheetWindow.Interpret(c, out double h, out string kind, out _)) continue;
                    if (kind == "Present") { present++; hours += h; }
                    else if (kind == "Absent") absent++;
                    else leave++;
                }
                // Overtime sums every value in both maps, while the stored text keeps only
                // positive entries.
                double ot = e.OtN.Values.Sum() + e.OtH.Values.Sum();
                totHours += hours; totOt += ot;
                rows.Add((e, DaysText(e.Work), OtText(e.OtN), OtText(e.OtH), present, absent, leave, hours, ot));
            }

            // An Imported status fills the imported_* columns now; a Pending batch leaves them
            // NULL until MarkImported sets them.
            bool imported = status == "Imported";
            string q = Q(App.UserName ?? "");
            DatabaseHelper.ExecuteNonQuery($@"
                INSERT INTO {T_BATCH} (batch_code, period_year, period_month, file_name, file_hash, content_sig, emp_count, total_hours, total_ot,
                                       scope_note, status, requested_by, requested_by_name, requested_at,
                                       imported_by, imported_by_name, imported_at, is_deleted, company_id)
                VALUES (N'{code}', {year}, {month}, N'{Q(fileName)}', N'{Q(fileHash)}', N'{Q(sig)}', {rows.Count}, {totHours.ToString("0.##", Inv)}, {totOt.ToString("0.##", Inv)},
                        N'{Q(scopeNote)}', N'{Q(status)}', {App.UserCode}, N'{q}', GETDATE(),
                        {(imported ? App.UserCode.ToString(Inv) : "NULL")}, {(imported ? "N'" + q + "'" : "NULL")}, {(imported ? "GETDATE()" : "NULL")}, 0, {App.CompanyId})");
            // The sync entry is keyed by batch_code, and 0 is passed as the id.
            sync?.TrackInsert(T_BATCH, 0, new { batch_code = code });

            foreach (var r in rows)
            {
                // Putting the batch code into the signature ties each row to its batch, so a row
                // copied under another batch_code fails VerifyRow.
                string ros = RowSig(code, r.e.EmpCode, r.days, r.otn, r.oth);
                DatabaseHelper.ExecuteNonQuery($@"
                    INSERT INTO {T_ROWS} (batch_code, emp_code, ee_no, emp_name, days_text, ot_normal_text, ot_holiday_text,
                                          present_days, absent_days, leave_days, total_hours, total_ot, row_sig, is_deleted, company_id)
                    VALUES (N'{code}', N'{Q(r.e.EmpCode)}', N'{Q(r.e.EeNo)}', N'{Q(r.e.Name)}', N'{Q(r.days)}', N'{Q(r.otn)}', N'{Q(r.oth)}',
                            {r.present.ToString(Inv)}, {r.absent.ToString(Inv)}, {r.leave.ToString(Inv)}, {r.hours.ToString("0.##", Inv)}, {r.ot.ToString("0.##", Inv)},
                            N'{ros}', 0, {App.CompanyId})");
                sync?.TrackInsert(T_ROWS, 0, new { batch_code = code, emp_code = r.e.EmpCode });
            }

            // Pending batches log SHEET_SUBMIT and the rest log SHEET_IMPORT; a logging failure
            // does not undo the inserts or stop the return.
            try { ActivityLog.Add(status == "Pending" ? "SHEET_SUBMIT" : "SHEET_IMPORT", T_BATCH, code, $"{year}-{month:00} · {rows.Count} emp · {fileName}"); } catch { }
            return code;
        }

        /// <summary>Stamp an existing batch as applied (file-less apply path or legacy flow).</summary>
        public static void MarkImported(string code, SyncService sync)
        {
            // Updates the batch whatever its current status and records the current user as
            // importer.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE {T_BATCH} SET status = N'Imported', imported_by = {App.UserCode},
                imported_by_name = N'{(App.UserName ?? "").Replace("'", "''")}', imported_at = GETDATE() WHERE batch_code = N'{(code ?? "").Replace("'", "''")}'");
            sync?.TrackUpdate(T_BATCH, 0, new { batch_code = code }, new { batch_code = code });
            try { ActivityLog.Add("SHEET_IMPORT", T_BATCH, code, "approved sheet imported"); } catch { }
        }

        /// <summary>Approve / Reject a pending batch. Requester cannot decide their own.</summary>
        public static string Decide(string code, bool approve, string note, bool ar, SyncService sync)
        {
            // Returns "" on success or a message in the chosen language; the checks run in order:
            // the batch exists, it is still Pending, and the decider is not the requester.
            var t = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 status, requested_by FROM {T_BATCH} WHERE batch_code = N'{code.Replace("'", "''")}'");
            if (t.Rows.Count == 0) return ar ? "الكشف غير موجود" : "Sheet not found";
            if (t.Rows[0]["status"]?.ToString() != "Pending") return ar ? "تم البت فى هذا الكشف من قبل" : "This sheet was already decided";
            // A NULL requester becomes 0 before it is compared with the current user code.
            int req = t.Rows[0]["requested_by"] == DBNull.Value ? 0 : Convert.ToInt32(t.Rows[0]["requested_by"]);
            if (req == App.UserCode)
                return ar ? "لا يجوز أن يعتمد مقدِّم الطلب كشفه بنفسه — يعتمده مستخدم آخر"
                          : "The requester cannot decide their own sheet — another user must";
            DatabaseHelper.ExecuteNonQuery($@"UPDATE {T_BATCH} SET status = N'{(approve ? "Approved" : "Rejected")}', decided_by = {App.UserCode},
                decided_by_name = N'{(App.UserName ?? "").Replace("'", "''")}', decided_at = GETDATE(), decision_note = N'{(note ?? "").Replace("'", "''")}'
                WHERE batch_code = N'{code.Replace("'", "''")}'");
            sync?.TrackUpdate(T_BATCH, 0, new { batch_code = code }, new { batch_code = code });
            try { ActivityLog.Add(approve ? "SHEET_APPROVE" : "SHEET_REJECT", T_BATCH, code, note ?? ""); } catch { }
            // An empty string tells the caller the decision was saved.
            return "";
        }
    }
}

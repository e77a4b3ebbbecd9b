/*
 * Records and undoes moves of an employee between subsidiaries, keeps the employee's current
 * subsidiary in step, and splits a pay period into date segments by transfer. InPeriod loads the
 * active transfers of a period grouped per employee, and Segments walks one employee's ascending
 * list to build consecutive ranges, each tagged with the subsidiary held then. Record checks the
 * request, inserts a row, queues it for sync and calls SetEmpSub. UndoLast takes the newest row
 * from History, soft-deletes it and restores the previous subsidiary. The read methods and Record
 * first call TableExists and return an empty result, "" or a message when the table is absent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// نقل الموظف بين الشركات الفرعية مع حفظ سجل كل نقل في employee_subsidiary_transfers،
    /// وتقسيم فترات الحساب من تاريخ النقل بحيث يأخذ كل مقطع الشركة التي كان عليها الموظف وقتها.
    /// </summary>
    public static class SubsidiaryTransfers
    {
        public const string Table = "employee_subsidiary_transfers";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Any query error counts as "absent", so callers get an empty map, list or condition
        /// instead of an exception.
        /// </summary>
        private static bool TableExists()
        {
            try { return DatabaseHelper.ExecuteQuery($"SELECT 1 AS x WHERE OBJECT_ID(N'{Table}') IS NOT NULL").Rows.Count > 0; }
            catch { return false; }
        }

        /// <summary>
        /// From is "" when the employee had no subsidiary, because the insert stores NULL and the
        /// reads turn it back into "" with ISNULL.
        /// </summary>
        public sealed class Transfer
        {
            public string Code = "";
            public string Emp = "";
            public string From = "";
            public string To = "";
            public DateTime Date;
            public string Notes = "";
        }

        // ───────── قراءة السجل ─────────

        /// <summary>كل النقل (غير المحذوف حذفاً منطقياً) في الفترة (من - إلى]، مرتبة تصاعدياً لكل موظف.</summary>
        public static Dictionary<string, List<Transfer>> InPeriod(DateTime pf, DateTime pt)
        {
            // Keys ignore case, and Segments trims its lookup key, so an employee code still
            // matches whatever its casing.
            var map = new Dictionary<string, List<Transfer>>(StringComparer.OrdinalIgnoreCase);
            if (!TableExists()) return map;
            // The window is half-open (pf, pt]: a transfer dated exactly pf is left out. Ordering
            // by employee, date, then Id gives each list the ascending order that Segments depends
            // on.
            foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                $@"SELECT code, emp_code, ISNULL(from_subsidiary_id, N'') AS f, ISNULL(to_subsidiary_id, N'') AS t, transfer_date, ISNULL(notes, N'') AS notes
                FROM {Table} WHERE ISNULL(is_deleted, 0) = 0 AND transfer_date > '{pf:yyyy-MM-dd}' AND transfer_date <= '{pt:yyyy-MM-dd}'
                ORDER BY emp_code, transfer_date, Id").Rows)
            {
                var t = new Transfer
                {
                    Code = row["code"]?.ToString()?.Trim() ?? "",
                    Emp = row["emp_code"]?.ToString()?.Trim() ?? "",
                    From = row["f"]?.ToString()?.Trim() ?? "",
                    To = row["t"]?.ToString()?.Trim() ?? "",
                    Date = Convert.ToDateTime(row["transfer_date"]).Date,
                    Notes = row["notes"]?.ToString() ?? "",
                };
                // Rows without an employee code are dropped so the map never has an empty key.
                if (t.Emp.Length == 0) continue;
                if (!map.TryGetValue(t.Emp, out var list)) map[t.Emp] = list = new List<Transfer>();
                list.Add(t);
            }
            return map;
        }

        /// <summary>
        /// تقسيم فترة الحساب [pf; pt] لموظف حسب عمليات النقل الواقعة فيها:
        /// كل مقطع يحمل الشركة وقتها، ومن تاريخ النقل تبدأ الفترة الجديدة.
        /// prevDays = مجموع أيام المقاطع السابقة.
        /// لو لا يوجد نقل في الفترة: مقطع واحد على الشركة الحالية وprevDays = 0.
        /// </summary>
        public static List<Seg> Segments(string emp, string currentSub, DateTime pf, DateTime pt, Dictionary<string, List<Transfer>> map)
        {
            // A missing map or no transfers gives one unsplit segment for the whole period on
            // currentSub, with PrevDays 0.
            if (map == null || !map.TryGetValue((emp ?? "").Trim(), out var list) || list.Count == 0)
                return new List<Seg> { new Seg { From = pf, To = pt, Sub = currentSub ?? "", IsLast = true } };
            var segs = new List<Seg>();
            var start = pf;
            var prevDays = 0;
            foreach (var tr in list)
            {
                // A transfer on or before the current start opens no segment and leaves start
                // unchanged.
                if (tr.Date <= start) continue; // نقل في أول المقطع الحالي: لا مقطع جديد
                // The segment ends the day before the transfer and carries the subsidiary the
                // employee left. For a period of days 1–30 with a transfer on day 11, this gives
                // days 1–10 on From (10 days, PrevDays 0), and the final segment covers days 11–30
                // with PrevDays 10.
                var seg = new Seg { From = start, To = tr.Date.AddDays(-1), Sub = tr.From, Split = true, PrevDays = prevDays };
                segs.Add(seg);
                prevDays += seg.Days;
                start = tr.Date;
            }
            // The final segment takes the To of the newest transfer, or currentSub when that is
            // empty. Split is set only when earlier segments exist.
            var last = list[^1].To;
            segs.Add(new Seg { From = start, To = pt, Sub = string.IsNullOrEmpty(last) ? (currentSub ?? "") : last, Split = segs.Count > 0, IsLast = true, PrevDays = prevDays });
            return segs;
        }

        public sealed class Seg
        {
            /// <summary>هل هذا آخر مقطع في الفترة؟</summary>
            public bool IsLast;
            public DateTime From, To;
            public string Sub = "";
            public bool Split;
            public int PrevDays;
            /// <summary>
            /// Both ends count: From equal to To gives 1 day.
            /// </summary>
            public int Days => (int)(To - From).TotalDays + 1;
        }

        /// <summary>
        /// شرط SQL يشمل الموظفين الذين نُقلوا من الشركة أو إليها خلال الفترة.
        /// لو القيم فارغة أو الجدول غير موجود: "".
        /// </summary>
        public static string MovedSql(string sub, string pf, string pt, string alias = "e")
        {
            // Returning "" lets callers skip adding the condition. The date window matches
            // InPeriod's half-open range, and quotes are doubled before the values go into the SQL
            // text.
            if (string.IsNullOrEmpty(sub) || string.IsNullOrEmpty(pf) || string.IsNullOrEmpty(pt) || !TableExists()) return "";
            var s = sub.Replace("'", "''");
            var f = pf.Replace("'", "''"); var t2 = pt.Replace("'", "''");
            return $"{alias}.emp_code IN (SELECT t.emp_code FROM {Table} t WHERE ISNULL(t.is_deleted, 0) = 0 AND t.transfer_date > '{f}' AND t.transfer_date <= '{t2}' " +
                   $"AND (t.from_subsidiary_id = N'{s}' OR t.to_subsidiary_id = N'{s}'))";
        }

        /// <summary>السجل الظاهر للموظف مرتباً تنازلياً (الأحدث أولاً).</summary>
        public static List<Transfer> History(string emp)
        {
            // Newest first, with Id DESC breaking ties on the same date. Record and UndoLast read
            // element 0 as the latest active transfer. A null transfer_date becomes
            // DateTime.MinValue.
            var list = new List<Transfer>();
            if (!TableExists()) return list;
            foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                $@"SELECT code, emp_code, ISNULL(from_subsidiary_id, N'') AS f, ISNULL(to_subsidiary_id, N'') AS t, transfer_date, ISNULL(notes, N'') AS notes
                FROM {Table} WHERE ISNULL(is_deleted, 0) = 0 AND emp_code = N'{(emp ?? "").Replace("'", "''")}'
                ORDER BY transfer_date DESC, Id DESC").Rows)
                list.Add(new Transfer
                {
                    Code = row["code"]?.ToString()?.Trim() ?? "",
                    Emp = row["emp_code"]?.ToString()?.Trim() ?? "",
                    From = row["f"]?.ToString()?.Trim() ?? "",
                    To = row["t"]?.ToString()?.Trim() ?? "",
                    Date = row["transfer_date"] != DBNull.Value ? Convert.ToDateTime(row["transfer_date"]).Date : DateTime.MinValue,
                    Notes = row["notes"]?.ToString() ?? "",
                });
            return list;
        }

        // ───────── تسجيل النقل ─────────

        /// <summary>يسجّل النقل ويحدّث الموظف فوراً. يرجع "" عند النجاح وإلا رسالة.</summary>
        public static string Record(string emp, string toSub, DateTime date, string notes, SyncService sync, int language)
        {
            bool ar = language == 0;
            emp = (emp ?? "").Trim();
            toSub = (toSub ?? "").Trim();
            // The checks run in order: input, table, employee row, same company, date. The first
            // failure returns its message in the chosen language, and nothing is written.
            if (emp.Length == 0 || toSub.Length == 0) return ar ? "اختر الشركة الجديدة" : "Select the new company";
            if (!TableExists()) return ar ? "جدول النقل غير موجود — أعد تشغيل البرنامج لتحديث قاعدة البيانات" : "Transfer table missing — restart the program to update the database";
            string se = emp.Replace("'", "''");
            var cur = DatabaseHelper.ExecuteQuery($"SELECT ISNULL(CONVERT(NVARCHAR(50), subsidiary_id), N'') AS s FROM employees WHERE emp_code = N'{se}'");
            if (cur.Rows.Count == 0) return ar ? "الموظف غير موجود" : "Employee not found";
            // The current subsidiary becomes the From of the new row, and "" is stored as NULL.
            string from = cur.Rows[0]["s"]?.ToString()?.Trim() ?? "";
            // The comparison ignores case, so a value that differs only in casing counts as the
            // same company.
            if (string.Equals(from, toSub, StringComparison.OrdinalIgnoreCase)) return ar ? "الموظف تابع لهذه الشركة بالفعل" : "The employee already belongs to this company";
            var last = History(emp).FirstOrDefault();
            // The new date must be strictly later than the latest active transfer. This keeps the
            // history in ascending order for Segments and keeps "latest" unambiguous for UndoLast.
            if (last != null && date.Date <= last.Date) return ar ? $"تاريخ النقل يجب أن يكون بعد آخر نقل ({last.Date:yyyy-MM-dd})" : $"The transfer date must be after the last transfer ({last.Date:yyyy-MM-dd})";
            // The code is "ST-", the employee code and the date, cut to 40 characters. UndoLast
            // soft-deletes by this code.
            string code = ("ST-" + emp + "-" + date.ToString("yyyyMMdd"));
            if (code.Length > 40) code = code.Substring(0, 40);
            string notesV = (notes ?? "").Trim(); if (notesV.Length > 300) notesV = notesV.Substring(0, 300);
            DatabaseHelper.ExecuteNonQuery(
                $@"INSERT INTO {Table} (code, emp_code, from_subsidiary_id, to_subsidiary_id, transfer_date, notes, is_deleted, company_id, Iding, pc_nm)
                VALUES (N'{code.Replace("'", "''")}', N'{se}', {(from.Length > 0 ? "N'" + from.Replace("'", "''") + "'" : "NULL")}, N'{toSub.Replace("'", "''")}',
                        '{date:yyyy-MM-dd}', N'{notesV.Replace("'", "''")}', 0, {App.CompanyId}, {App.UserCode}, N'{System.Environment.MachineName.Replace("'", "''")}')");
            // The sync record carries the same values as the insert, with the date formatted
            // invariantly.
            if (sync != null)
                sync.TrackInsert(Table, 0, new { code, emp_code = emp, from_subsidiary_id = from, to_subsidiary_id = toSub, transfer_date = date.ToString("yyyy-MM-dd", Inv), notes = notesV, is_deleted = 0 });
            // The employee's current subsidiary changes only after the transfer row is inserted.
            SetEmpSub(emp, toSub);
            // A failure to write the activity log is ignored, so the transfer still succeeds.
            try { ActivityLog.Add("SUBSIDIARY_TRANSFER", "employees", emp, $"{from} → {toSub} | {date:yyyy-MM-dd}", ""); } catch { }
            return "";
        }

        /// <summary>يلغي آخر نقل (حذف منطقي) ويعيد الشركة السابقة.</summary>
        public static string UndoLast(string emp, SyncService sync, int language)
        {
            bool ar = language == 0;
            var last = History(emp).FirstOrDefault();
            if (last == null) return ar ? "لا يوجد نقل لإلغائه" : "No transfer to undo";
            // The soft delete is by code, so every row sharing that code is marked deleted.
            DatabaseHelper.ExecuteNonQuery($"UPDATE {Table} SET is_deleted = 1 WHERE code = N'{last.Code.Replace("'", "''")}'");
            if (sync != null)
                sync.TrackUpdate(Table, 0, new { code = last.Code },
                    new { code = last.Code, emp_code = last.Emp, from_subsidiary_id = last.From, to_subsidiary_id = last.To, transfer_date = last.Date.ToString("yyyy-MM-dd", Inv), notes = last.Notes, is_deleted = 1 });
            // When the undone transfer had no From, the employee keeps the subsidiary it moved to.
            if (last.From.Length > 0) SetEmpSub(last.Emp, last.From);
            try { ActivityLog.Add("SUBSIDIARY_TRANSFER_UNDO", "employees", last.Emp, $"{last.To} → {last.From} | {last.Date:yyyy-MM-dd}", ""); } catch { }
            return "";
        }

        /// <summary>
        /// The local update runs synchronously. The server update runs in the background without
        /// waiting, and its errors are swallowed. On the server, the employee is matched within
        /// App.CompanyId by trimmed, case-insensitive code.
        /// </summary>
        private static void SetEmpSub(string emp, string sub)
        {
            var se = emp.Replace("'", "''"); var ss = sub.Replace("'", "''");
            DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET subsidiary_id = N'{ss}', modified_date = GETDATE() WHERE emp_code = N'{se}'");
            // تحديث السيرفر في الخلفية دون انتظار
            _ = System.Threading.Tasks.Task.Run(async () => { try { await ServerSyncHelper.ExecuteOnServerAsync($"UPDATE employees SET subsidiary_id = '{ss}', modified_at = NOW(), modified_by_device = 'pg-fix' " + $"WHERE company_code::text = '{App.CompanyId}' AND UPPER(TRIM(emp_code::text)) = UPPER('{se}')"); } catch { } });
        }
    }
}

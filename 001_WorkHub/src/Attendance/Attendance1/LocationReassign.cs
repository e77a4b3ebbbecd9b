/*
 * Moves every reference to one work location code onto another, first on the server through one
 * Postgres DO block and then on the local T-SQL database in one transaction. CountUsage reports
 * how many local rows still point at a code. MoveAsync runs the ServerSql script and, only after
 * it succeeds, the LocalSql script. Both scripts walk the Plain table/column list, apply the same
 * three-step employee_sites sequence and skip columns the database lacks. The server script also
 * upserts sync_signal rows.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>
    /// نقل بيانات موقع عمل إلى موقع آخر قبل حذفه — فى الخادم أوّلاً ثم على الجهاز،
    /// والمزامنة الطبيعية تُنزّل الصفوف المنقولة إلى بقية الأجهزة تلقائياً
    /// (sync_signal للجداول المعدَّلة).
    ///
    ///  • أعمدة بسيطة تُحدَّث مباشرة.
    ///  • employee_sites: يُضاف للموظف الموقع الجديد (أو يُعاد تفعيله) ويُعلَّم القديم محذوفاً.
    /// </summary>
    public static class LocationReassign
    {
        // الأعمدة البسيطة — تُحدَّث مباشرة فى الخادم والجهاز.
        private static readonly (string Table, string Column)[] Plain =
        {
            ("employees", "work_location_id"),
            ("daily_attendance", "check_in_location_id"),
            ("daily_attendance", "check_out_location_id"),
            ("attendance_devices", "location_id"),
            ("attendance_geofence_events", "work_location_id"),
            ("erp_payroll_handoff_line", "work_location_id"),
        };

        /// <summary>
        /// Local reference counts for one location. Other sums the geofence and payroll handoff
        /// tables, and Any is true when the five counts add up to more than zero.
        /// </summary>
        public sealed class Counts
        {
            public int Employees, Attendance, Sites, Devices, Other;
            public bool Any => Employees + Attendance + Sites + Devices + Other > 0;
        }

        // ===================================================================
        //  استعلامات (مرنة تجاه غياب عمود فى داتابيز قديمة)
        // ===================================================================

        private static bool HasCol(string t, string c)
        {
            // COL_LENGTH is NULL when either the table or the column is absent, which gives 0. A
            // query error also reads as missing, so callers skip that column instead of failing.
            try
            {
                return DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT CASE WHEN COL_LENGTH(N'{t}', N'{c}') IS NULL THEN 0 ELSE 1 END") == 1;
            }
            catch { return false; }
        }

        /// <summary>
        /// Compares the column, converted to trimmed NVARCHAR text, with the code, so int and text
        /// columns both match. The extra filter is appended verbatim and must begin with " AND". A
        /// missing column or a query error gives 0.
        /// </summary>
        private static int CountLocal(string t, string c, int code, string extra = "")
        {
            if (!HasCol(t, c)) return 0;
            try
            {
                return DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT COUNT(*) FROM [{t}] WHERE LTRIM(RTRIM(CONVERT(NVARCHAR(50), [{c}]))) = N'{code}'{extra}");
            }
            catch { return 0; }
        }

        public static Counts CountUsage(int code)
        {
            // is_deleted may be bit, int or text, so it is compared as lowercased text. NULL
            // counts as '0', and only '1' or 'true' exclude an employee. Without the column no
            // filter is added.
            var activeSite = HasCol("employees", "is_deleted")
                ? " AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')"
                : "";
            var c = new Counts
            {
                Employees = CountLocal("employees", "work_location_id", code, activeSite),
                Sites     = CountLocal("employee_sites", "location_code", code, " AND ISNULL(is_deleted, 0) = 0"),
                Devices   = CountLocal("attendance_devices", "location_id", code, ""),
                Other     = CountLocal("attendance_geofence_events", "work_location_id", code, "")
                          + CountLocal("erp_payroll_handoff_line", "work_location_id", code, ""),
            };

            // سجل الحضور يُعدّ مرة واحدة إن طابق الدخول أو الخروج.
            if (HasCol("daily_attendance", "check_in_location_id")
                && HasCol("daily_attendance", "check_out_location_id"))
            {
                // If either column is missing or the query fails, Attendance stays 0 and the other
                // counts are kept.
                try
                {
                    c.Attendance = DatabaseHelper.ExecuteScalar<int>(
                        $@"SELECT COUNT(*) FROM daily_attendance
                        WHERE LTRIM(RTRIM(CONVERT(NVARCHAR(50), check_in_location_id))) = N'{code}'
                           OR LTRIM(RTRIM(CONVERT(NVARCHAR(50), check_out_location_id))) = N'{code}'");
                }
                catch { }
            }

            return c;
        }

        // ===================================================================
        //  SQL
        // ===================================================================

        /// <summary>منطق النقل ذاته بصيغة Postgres، يُبنى على قوائم الأعمدة الثابتة أعلاه.</summary>
        private static string ServerSql(string cc, int from, int to, string dev)
        {
            string f = from.ToString(), t = to.ToString();
            var simple = String.Join(", ", Plain.Select(p => $"('{p.Table}', '{p.Column}')"));
            // simple becomes VALUES rows such as ('employees', 'work_location_id') for the column
            // loop below. In signals, Distinct folds the two daily_attendance entries, so five
            // tables plus employee_sites give six sync_signal rows.
            var signals = String.Join(", ", Plain.Select(p => p.Table).Append("employee_sites").Distinct()
                .Select(x => "('" + x + "')"));

            var sb = new StringBuilder();
            sb.Append("DO $wh$\nDECLARE r record;\nBEGIN\n");
            // to_regclass is NULL for an absent table, so the employee_sites step is skipped
            // instead of raising an error.
            sb.Append("  IF to_regclass('employee_sites') IS NOT NULL THEN\n");
            // Order matters. First a soft-deleted target row is revived for each employee still
            // active on the source. Next a target row is inserted only where none exists at all,
            // and only then are the source rows soft-deleted; soft-deleting first would leave no
            // active source rows for the other two steps. Example: an employee on sites 3 and 5,
            // with 5 deleted, moved from 3 to 5 ends with 5 active and 3 deleted.
            sb.Append($"    UPDATE employee_sites y SET is_deleted = false, modified_at = NOW(), modified_by_device = '{dev}'\n"
                + "      FROM employee_sites x\n"
                + $"     WHERE y.company_code::text = '{cc}' AND x.company_code::text = '{cc}' AND x.emp_code = y.emp_code\n"
                + $"       AND x.location_code::text = '{f}' AND COALESCE(x.is_deleted, false) = false\n"
                + $"       AND y.location_code::text = '{t}' AND COALESCE(y.is_deleted, false) = true;\n"
                + "    INSERT INTO employee_sites (company_code, company_id, emp_code, location_code, is_deleted, modified_at, modified_by_device)\n"
                + $"    SELECT x.company_code, x.company_id, x.emp_code, {t}, false, NOW(), '{dev}'\n"
                + "      FROM employee_sites x\n"
                + $"     WHERE x.company_code::text = '{cc}' AND x.location_code::text = '{f}' AND COALESCE(x.is_deleted, false) = false\n"
                + $"       AND NOT EXISTS (SELECT 1 FROM employee_sites y WHERE y.company_code = x.company_code AND y.emp_code = x.emp_code AND y.location_code::text = '{t}');\n"
                + $"    UPDATE employee_sites SET is_deleted = true, modified_at = NOW(), modified_by_device = '{dev}'\n"
                + $"     WHERE company_code::text = '{cc}' AND location_code::text = '{f}' AND COALESCE(is_deleted, false) = false;\n");
            sb.Append("  END IF;\n");
            sb.Append($"  FOR r IN SELECT * FROM (VALUES {simple}) v(t, c) LOOP\n");
            sb.Append("    IF EXISTS (SELECT 1 FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = r.t AND column_name = r.c) THEN\n");
            sb.Append($"      EXECUTE format('UPDATE %I SET %I = %L, modified_at = NOW(), modified_by_device = %L WHERE company_code::text = %L AND TRIM(%I::text) = %L', r.t, r.c, '{t}', '{dev}', '{cc}', r.c, '{f}');\n");
            sb.Append("    END IF;\n  END LOOP;\n");
            // إشارة مزامنة لكل جدول معدَّل لتسحبه بقية الأجهزة.
            sb.Append($"  FOR r IN SELECT * FROM (VALUES {signals}) v(t) LOOP\n"
                + "    INSERT INTO sync_signal (company_code, table_name, modified_at, modified_by_device)\n"
                + $"    VALUES ('{cc}', r.t, NOW(), '{dev}')\n"
                + "    ON CONFLICT (company_code, table_name) DO UPDATE SET modified_at = NOW(), modified_by_device = EXCLUDED.modified_by_device;\n"
                + "  END LOOP;\n");
            sb.Append("END $wh$;");
            return sb.ToString();
        }

        /// <summary>النقل ذاته على قاعدة الجهاز داخل معاملة واحدة.</summary>
        private static string LocalSql(int from, int to)
        {
            // XACT_ABORT ON makes a runtime error roll back the whole transaction, so none of the
            // local changes stay half applied.
            var sb = new StringBuilder("SET XACT_ABORT ON;\nBEGIN TRAN;\n");
            foreach (var (table, column) in Plain)
            {
                // Columns are checked in C# while the script is built, so only existing ones get
                // an UPDATE. No modified_at or device stamp is written locally.
                if (HasCol(table, column))
                    sb.Append($"UPDATE [{table}] SET [{column}] = {to} WHERE LTRIM(RTRIM(CONVERT(NVARCHAR(50), [{column}]))) = N'{from}';\n");
            }
            if (HasCol("employee_sites", "location_code"))
            {
                // Same three-step order as on the server, but without a company filter and with
                // 0/1 for is_deleted.
                sb.Append($"UPDATE y SET is_deleted = 0 FROM employee_sites y JOIN employee_sites x ON x.emp_code = y.emp_code\n"
                    + $" WHERE x.location_code = {from} AND ISNULL(x.is_deleted, 0) = 0 AND y.location_code = {to} AND ISNULL(y.is_deleted, 0) = 1;\n"
                    + "INSERT INTO employee_sites (emp_code, location_code, is_deleted, company_id)\n"
                    + $"SELECT x.emp_code, {to}, 0, x.company_id FROM employee_sites x\n"
                    + $" WHERE x.location_code = {from} AND ISNULL(x.is_deleted, 0) = 0\n"
                    + $"   AND NOT EXISTS (SELECT 1 FROM employee_sites y WHERE y.emp_code = x.emp_code AND y.location_code = {to});\n"
                    + $"UPDATE employee_sites SET is_deleted = 1 WHERE location_code = {from} AND ISNULL(is_deleted, 0) = 0;\n");
            }
            sb.Append("COMMIT;");
            return sb.ToString();
        }

        /// <summary>ينقل بيانات الموقع from إلى to: الخادم أولاً، ثم الجهاز عند نجاحه.</summary>
        public static async Task<(bool, string)> MoveAsync(int from, int to)
        {
            // The second tuple item is empty on success, a short tag such as invalid or company,
            // or an error message.
            if (from <= 0 || to <= 0 || from == to)
                return (false, "invalid");

            int companyId = App.CompanyId;
            if (companyId <= 0)
                return (false, "company");

            // Quotes are doubled because the device id is spliced into SQL string literals.
            string dev = SyncEngine.Instance.DeviceId.Replace("'", "''");
            var (ok, err) = await ServerSyncHelper.ExecuteOnServerAsync(
                ServerSql(companyId.ToString(), from, to, dev), "", "", "");
            if (!ok)
                return (false, err);

            try
            {
                // By this point the server block has completed. A failure here returns false with
                // a "local: " message while the server rows already point at the new code.
                DatabaseHelper.ExecuteNonQuery(LocalSql(from, to));
            }
            catch (Exception ex)
            {
                return (false, "local: " + ex.Message);
            }
            return (true, "");
        }
    }
}

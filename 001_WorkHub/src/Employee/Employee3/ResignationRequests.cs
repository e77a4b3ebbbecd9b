/*
 * Records employee resignation requests, works out their notice periods and sends each request
 * into the "Resignation" approval workflow. Submit checks the dates, inserts a Pending row, reads
 * back its Id to report the insert to the optional sync service, and then calls StartFlow.
 * StartFlow stores the workflow's request code on the row through Set. EnsureStarted later retries
 * pending rows that still have no workflow, and Decide writes an approval result through the same
 * Set path. Every value placed into SQL text is first passed through S.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee3
{
    /// <summary>
    /// The resignation-request register and its approval step. The contract's
    /// notice period comes from employment_contracts.notice_period_days.
    /// Notice options: a number of days, or 1 / 2 / 3 months.
    /// </summary>
    public static class ResignationRequests
    {
        /// <summary>
        /// The invariant culture keeps the request code and the dates sent to sync in the same
        /// format on any machine locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Null becomes "" before DatabaseHelper.SafeString, and its result is placed inside the
        /// SQL string literals.
        /// </summary>
        private static string S(string v) => DatabaseHelper.SafeString(v ?? "");

        /// <summary>The employee's contract notice period (0 = none / not found).</summary>
        public static int ContractNoticeDays(string empCode)
        {
            // A query error returns 0, the same value as a contract with no notice period.
            try
            {
                // Active contracts sort first: is_active counts as active when it is NULL, 1 or
                // "true" in any case. Among them the newest start_date wins, and a NULL
                // notice_period_days reads as 0.
                return DatabaseHelper.ExecuteScalar<int>(
                    "SELECT TOP 1 ISNULL(notice_period_days, 0) FROM employment_contracts WHERE emp_id = N'" + S(empCode) + @"'
                    ORDER BY CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') THEN 0 ELSE 1 END, start_date DESC");
            }
            catch { return 0; }
        }

        /// <summary>The end date of a notice option: "1M/2M/3M" = 1/2/3 months,
        /// anything else = the given number of days, both added to the start date.</summary>
        public static DateTime LastDay(DateTime submit, string option, int days)
        {
            // The option match is case-sensitive. Month options clamp to the month's end, so 31
            // January plus "1M" gives the last day of February. Any other option adds days, and
            // negative days count as 0.
            switch (option)
            {
                case "1M": return submit.Date.AddMonths(1);
                case "2M": return submit.Date.AddMonths(2);
                case "3M": return submit.Date.AddMonths(3);
                default: return submit.Date.AddDays(Math.Max(0, days));
            }
        }

        /// <summary>The notice the employee owes, counted from the effective date.</summary>
        public static int RequiredDays(DateTime effective, string option, int days) =>
            (LastDay(effective, option, days) - effective.Date).Days;

        /// <summary>Notice balance: required minus given (floored at 0).</summary>
        public static int Balance(int required, int given) => Math.Max(0, required - given);

        /// <summary>Header-card summary.</summary>
        public static string NoticeSummary(int required, int given, bool ar)
        {
            // A negative given value means the last day falls before the effective date, so this
            // is checked before the required value.
            if (given < 0)
                return ar ? "⚠ آخر يوم عمل يسبق تاريخ السريان." : "⚠ The last working day is before the effective date.";
            if (required <= 0)
                return ar ? "⚠ أدخل مدة إنذار صحيحة." : "⚠ Enter a valid notice period.";
            // For example, required 30 and given 20 give a balance of 10 and "notice not
            // completed". Given 35 gives 0 and "completed".
            int remain = Balance(required, given);
            if (ar)
                return $"الإنذار المطلوب: {required} يوماً · المُقدَّم (من السريان حتى آخر يوم عمل): {given} يوماً · رصيد الإنذار: {remain} يوماً"
                    + (remain > 0 ? " — لم تكتمل مدة الإنذار" : " — مدة الإنذار مكتملة");
            return $"Required notice: {required} days · Given (effective date to last working day): {given} days · Notice balance: {remain} days"
                    + (remain > 0 ? " — notice not completed" : " — notice completed");
        }

        /// <summary>
        /// Uses the English name, falls back to the Arabic name when the English one is empty or
        /// NULL, and falls back to the employee code itself when no name is found.
        /// </summary>
        private static string EmpName(string emp) =>
            DatabaseHelper.ExecuteScalar<string>(
                "SELECT TOP 1 ISNULL(NULLIF(full_name_en,''), full_name_ar) FROM employees WHERE emp_code = N'" + S(emp) + "'") ?? emp;

        /// <summary>Submits a new pending request and starts its approval workflow.
        /// Returns an error message, or "" on success.</summary>
        public static string Submit(string emp, DateTime submit, DateTime effective, string option, int days,
                                    DateTime last, string reason, SyncService sync, int language)
        {
            // Language 0 selects the Arabic messages.
            bool ar = language == 0;
            WorkflowSchema.EnsureLocal();
            // Only one live Pending request is allowed per employee, and this check runs before
            // any date validation.
            if (DatabaseHelper.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM resignation_requests WHERE emp_code = N'" + S(emp) + @"' AND status = 'Pending' AND ISNULL(is_deleted,0) = 0") > 0)
                return ar ? "يوجد طلب استقالة معلّق لهذا الموظف بالفعل." : "There is already a pending resignation request for this employee.";

            // Dropping the time parts makes every comparison and subtraction below count whole
            // days.
            submit = submit.Date; effective = effective.Date; last = last.Date;
            if (effective < submit) return ar ? "تاريخ السريان لا يمكن أن يسبق تاريخ تقديم الاستقالة." : "The effective date cannot be before the submission date.";
            // Required notice counts from the effective date, not the submit date. An effective
            // date of 1 March with "2M" ends on 1 May, which gives 61 days. It is 0 or less only
            // for a day option with days ≤ 0.
            int required = RequiredDays(effective, option, days);
            if (required <= 0) return ar ? "أدخل مدة إنذار صحيحة." : "Enter a valid notice period.";
            if (last < effective) return ar ? "آخر يوم عمل لا يمكن أن يسبق تاريخ السريان." : "The last working day cannot be before the effective date.";

            // Given notice excludes the last day itself: an effective date of 1 March and a last
            // day of 21 March give 20.
            int given = (last - effective).Days;
            string code = "RSG-D" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv);
            string mine = ApprovalFlow.MyEmpCode();
            // The requester is the current user's employee code, or "U" plus the user code when
            // the user has no employee code.
            string by = mine.Length > 0 ? mine : "U" + App.UserCode;

            DatabaseHelper.ExecuteNonQuery(
                $@"INSERT INTO resignation_requests
                (code, emp_code, submit_date, effective_from, notice_option, required_notice_days, notice_days, last_working_day, reason, status, requested_by, requested_name, requested_at, is_deleted, company_id, modified_at, modified_by_device)
                VALUES (N'{code}', N'{S(emp)}', '{submit:yyyy-MM-dd}', '{effective:yyyy-MM-dd}', N'{S(option)}', {required}, {given}, '{last:yyyy-MM-dd}', N'{S(reason)}', 'Pending',
                        N'{S(by)}', N'{S(App.UserName)}', GETDATE(), 0, {App.CompanyId}, GETDATE(), N'{S(Environment.MachineName)}')");
            // The new row's Id is found by its code and passed to TrackInsert as the record key.
            int key = DatabaseHelper.ExecuteScalar<int>("SELECT TOP 1 Id FROM resignation_requests WHERE code = N'" + code + "'");
            // The tracked record repeats the inserted business columns but leaves out company_id
            // and the modified_* fields.
            sync?.TrackInsert("resignation_requests", key, new
            {
                code = code, emp_code = emp, submit_date = submit.ToString("yyyy-MM-dd", Inv), effective_from = effective.ToString("yyyy-MM-dd", Inv),
                notice_option = option, required_notice_days = required, notice_days = given, last_working_day = last.ToString("yyyy-MM-dd", Inv),
                reason = reason, status = "Pending", requested_by = by, requested_name = App.UserName ?? "",
                requested_at = DateTime.Now,
                is_deleted = false
            });

            // The StartFlow outcome is not checked. Submit returns "" even when no workflow
            // starts, and the row stays Pending.
            StartFlow(code, emp, given, last, sync);
            return "";
        }

        /// <summary>Starts the "Resignation" approval workflow for a request. A workflow that
        /// finishes at once is cancelled again, leaving the request pending.</summary>
        private static ApprovalFlow.Outcome StartFlow(string code, string emp, int nd, DateTime last, SyncService sync)
        {
            // NotConfigured is returned when the category is off, and EnsureStarted stops on that
            // outcome.
            if (!ApprovalFlow.Enabled("Resignation")) return ApprovalFlow.Outcome.NotConfigured;
            var (outcome, requestCode, _) = ApprovalFlow.Start("Resignation", code, emp, EmpName(emp) + " — " + code + " (" + nd + " d, " + last.ToString("yyyy-MM-dd") + ")", "", "", null);
            // When the workflow is Pending, its request code is saved, which keeps EnsureStarted
            // from picking the row again. When it is Final, it is cancelled, and the row stays
            // Pending with no request_code.
            if (outcome == ApprovalFlow.Outcome.Pending)
                Set(code, sync, ("request_code", requestCode));
            else if (outcome == ApprovalFlow.Outcome.Final && !string.IsNullOrEmpty(requestCode))
                ApprovalFlow.Cancel(requestCode);
            return outcome;
        }

        /// <summary>Starts the workflow for any pending request that has none yet.
        /// Does nothing while the category is off.</summary>
        public static void EnsureStarted(SyncService sync)
        {
            if (!ApprovalFlow.Enabled("Resignation")) return;
            try
            {
                // At most 100 rows are taken per call. A row is skipped if it already has a
                // request_code or a request_instances row for its code in this company.
                var rows = DatabaseHelper.ExecuteQuery(
                    $@"SELECT TOP 100 r.code, r.emp_code, ISNULL(r.notice_days,0) AS nd, r.last_working_day FROM resignation_requests r
                    WHERE r.status = 'Pending' AND ISNULL(r.is_deleted,0) = 0 AND ISNULL(r.request_code,'') = ''
                      AND NOT EXISTS (SELECT 1 FROM request_instances ri WHERE ri.category = N'Resignation' AND ri.ref_code = r.code AND ri.company_id = {App.CompanyId})");
                foreach (DataRow d in rows.Rows)
                {
                    // A missing last working day is replaced by today, and the date is used only
                    // in the workflow title.
                    var last = d["last_working_day"] != DBNull.Value ? Convert.ToDateTime(d["last_working_day"]) : DateTime.Today;
                    if (StartFlow(d["code"]?.ToString() ?? "", d["emp_code"]?.ToString() ?? "", Convert.ToInt32(d["nd"]), last, sync) == ApprovalFlow.Outcome.NotConfigured) break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds one UPDATE from the given pairs. Null becomes SQL NULL, a DateTime becomes
        /// 'yyyy-MM-dd HH:mm:ss', and every other value becomes an N'' string. modified_at is
        /// always refreshed as well.
        /// </summary>
        internal static void Set(string code, SyncService sync, params (string col, object val)[] cols)
        {
            // With no columns, neither the UPDATE nor the sync call runs.
            if (cols.Length == 0) return;
            string assign = string.Join(", ", Array.ConvertAll(cols, c => c.val == null ? $"{c.col} = NULL" : c.val is DateTime dt ? $"{c.col} = '{dt:yyyy-MM-dd HH:mm:ss}'" : $"{c.col} = N'{S(c.val?.ToString() ?? "")}'"));
            DatabaseHelper.ExecuteNonQuery($"UPDATE resignation_requests SET {assign}, modified_at = GETDATE() WHERE code = N'{S(code)}'");
            // The sync record holds the code and the new values, and it is passed with key 0 as
            // both record arguments.
            var rec = new Dictionary<string, object> { ["code"] = code };
            foreach (var c in cols) rec[c.col] = c.val;
            sync?.TrackUpdate("resignation_requests", 0, rec, rec);
        }

        /// <summary>
        /// Records the decision on the request. decided_by uses the same employee-code or
        /// "U"+user-code rule as Submit.
        /// </summary>
        internal static void Decide(string code, string status, string note, SyncService sync)
        {
            string mine = ApprovalFlow.MyEmpCode();
            var cols = new List<(string, object)>
            {
                ("status", status),
                ("decided_by", mine.Length > 0 ? mine : "U" + App.UserCode),
                ("decided_name", App.UserName ?? ""),
                ("decided_at", DateTime.Now)
            };
            // An empty note adds no column, so any earlier decision_note is left unchanged.
            if (note.Length > 0) cols.Add(("decision_note", note));
            Set(code, sync, cols.ToArray());
        }
    }
}

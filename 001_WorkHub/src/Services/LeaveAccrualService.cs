/*
 * Keeps yearly leave-balance periods in leave_balances, one active row per employee, leave type
 * and balance year. GetEntitledDays works out the yearly entitlement from leave_accrual_rules,
 * matched by service years and job grade, and falls back to the leave type's default_days.
 * CreateNextPeriod uses that entitlement, plus a capped carry-forward, to insert a one-year period
 * or reset an existing active one. OnReturnFromLeave deactivates the current active period and
 * then calls CreateNextPeriod from the return date, carrying over the remaining days and linking
 * the two periods through previous_period_id. When a SyncService is passed, each write is followed
 * by a TrackInsert or TrackUpdate of the affected row.
 */
using System;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// خدمة تراكم الإجازة السنوية: الأيام المستحقة حسب قواعد التراكم والدرجة،
    /// فترات الرصيد السنوية، وترحيل الرصيد المتبقي عند العودة من الإجازة (OnReturnFromLeave).
    /// </summary>
    public static class LeaveAccrualService
    {
        /// <summary>
        /// Returns 0 when the employee row is missing, when the hire date is null, or when any
        /// query throws. Otherwise it returns the best matching rule's days_per_period, and then
        /// the leave type's default_days.
        /// </summary>
        public static decimal GetEntitledDays(string empCode, string leaveTypeCode, DateTime asOfDate)
        {
            try
            {
                var empDt = DatabaseHelper.ExecuteQuery($@"
                    SELECT hire_date, job_grade_id FROM employees
                    WHERE emp_code = N'{empCode.Replace("'", "''")}'  ");
                if (empDt.Rows.Count == 0 || empDt.Rows[0]["hire_date"] == DBNull.Value) return 0;

                var hireDate = Convert.ToDateTime(empDt.Rows[0]["hire_date"]);
                // قاعدة الدرجة تخص موظفيها فقط — درجته أولاً، وبعدها القواعد العامة
                var gradeId = empDt.Rows[0]["job_grade_id"] != DBNull.Value ? Convert.ToInt32(empDt.Rows[0]["job_grade_id"]) : 0;
                // Service is counted in 365.25-day years. For example, 1978 days of service /
                // 365.25 = 5.42 years.
                double serviceYears = (asOfDate - hireDate).TotalDays / 365.25;
                // An as-of date earlier than the hire date is clamped to zero, so it matches the
                // bands that start at 0.
                if (serviceYears < 0) serviceYears = 0;

                // Floored to whole years and compared inclusively at both ends. With 5 years, a
                // 0–5 band and a 5–10 band both match. A null lower bound counts as 0 and a null
                // upper bound as 99.
                int serviceYearsInt = (int)Math.Floor(serviceYears);
                // The ORDER BY puts rules for the employee's own grade before general rules
                // (job_grade_id null or 0). Within each group, the rule with the highest
                // from_service_years wins, so overlapping bands resolve to the most specific one.
                // A null is_active counts as active, and both '1' and 'true' are accepted.
                var ruleDt = DatabaseHelper.ExecuteQuery($@"
                    SELECT TOP 1 days_per_period
                    FROM leave_accrual_rules
                    WHERE leave_type_id = N'{leaveTypeCode.Replace("'", "''")}'   -- ✅ (2026-11-02) شاشة القواعد بتحفظ كود نوع الإجازة مش leave_types.Id
                      
                      AND (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))
                      AND ISNULL(from_service_years, 0) <= {serviceYearsInt}
                      AND ISNULL(to_service_years, 99) >= {serviceYearsInt}
                      AND (ISNULL(job_grade_id, 0) = 0 OR job_grade_id = {gradeId})   -- #209: قاعدة الدرجة تخص موظفيها فقط
                    ORDER BY CASE WHEN ISNULL(job_grade_id, 0) = 0 THEN 1 ELSE 0 END, ISNULL(from_service_years, 0) DESC");

                // A matching rule whose days value is null falls through to the leave type's
                // default.
                if (ruleDt.Rows.Count > 0 && ruleDt.Rows[0][0] != DBNull.Value)
                    return Convert.ToDecimal(ruleDt.Rows[0][0]);

                // fallback: default_days من leave_types
                var defDays = DatabaseHelper.ExecuteScalar<object>($@"
                    SELECT default_days FROM leave_types
                    WHERE code = N'{leaveTypeCode.Replace("'", "''")}'  ");
                if (defDays != null && defDays != DBNull.Value)
                    return Convert.ToDecimal(defDays);

                return 0;
            }
            catch { return 0; }
        }

        /// <summary>
        /// يفتح فترة رصيد لمدة سنة تبدأ من <paramref name="periodStart"/>: الأيام المستحقة
        /// + الرصيد المرحّل (بحد max_carry_days لنوع الإجازة). لو فيه فترة لنفس الموظف والنوع والسنة
        /// بيعيد ضبطها ويحذف الصفوف المكررة بدل ما يضيف صف جديد.
        /// </summary>
        public static bool CreateNextPeriod(string empCode, string leaveTypeCode, DateTime periodStart, decimal carryForward, int previousPeriodId, SyncService syncSvc = null)
        {
            // Invariant culture keeps a dot as the decimal separator in the SQL text whatever the
            // machine's culture is. Plain ToString keeps the full decimal value without rounding.
            static string inv(decimal v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture); // ⚠ بلا تقريب عشوائي("RoundTo3Decimals") — كان يخلي المتبقي ٥٠٫١٠٠٠٠٠٥ بدل ٥٠٫١

            try
            {
                var emp = empCode.Replace("'", "''");
                var lt = leaveTypeCode.Replace("'", "''");
                // Entitlement is evaluated at the period start, so service years are counted up to
                // that day.
                decimal entitledDays = GetEntitledDays(empCode, leaveTypeCode, periodStart);
                // The period ends on the day before the one-year anniversary of its start, giving
                // a full year that includes both ends.
                DateTime periodEnd = periodStart.AddYears(1).AddDays(-1);

                // A carried-over balance never counts past the leave type's
                // max_carry_days (the column exists and is edited in the Leave Types screen).
                var maxCarry = DatabaseHelper.ExecuteScalar<object>($@"
                    SELECT max_carry_days FROM leave_types
                    WHERE code = N'{lt}'  ");
                // The cap applies only when max_carry_days is positive; null or 0 means no limit.
                // Example: carry 20 with a cap of 15 becomes 15, and carry 10 stays 10.
                if (maxCarry != null && maxCarry != DBNull.Value)
                {
                    decimal capDays = Convert.ToDecimal(maxCarry);
                    if (capDays > 0 && carryForward > capDays) carryForward = capDays;
                }
                // This clamp runs after the cap, so a negative carry always ends at 0.
                if (carryForward < 0) carryForward = 0; // متبقي سالب (استهلاك فائق) مايرحلش

                // The new period starts with nothing taken, pending or adjusted. Example: 21
                // entitled + 15 carried = 36 remaining.
                decimal remaining = entitledDays + carryForward;
                // The balance year is the calendar year of the start date. Together with employee
                // and leave type it forms the scope, which matches only active rows.
                int periodYear = periodStart.Year;

                // filter employee code as well, otherwise two employees could collide on year+type
                string scope = $"emp_id = N'{emp}' AND leave_type_id = N'{lt}' AND balance_year = {periodYear} AND ISNULL(is_active_period, 1) = 1";
                // The newest active row in the scope (highest Id) is the one kept if a period
                // already exists.
                var existRaw = DatabaseHelper.ExecuteScalar<object>(
                    "SELECT MAX(Id) FROM leave_balances WHERE " + scope);
                int existingId = existRaw != null && existRaw != DBNull.Value ? Convert.ToInt32(existRaw) : 0;
                // Reset branch: the other rows in the scope are deleted, and the kept row is
                // overwritten. Taken, pending and adjustment days go back to 0, and remaining is
                // set to the new total, so any consumption recorded on that row is replaced.
                if (existingId > 0)
                {
                    // الفترة تُصفّر مرة واحدة فقط؛ أي تكرار صفوف زائدة
                    // أو أرصدة مستنزفة من دورة ناقصة ما يقدرش ينفذ "يصفّر"
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM leave_balances WHERE {scope} AND Id <> {existingId}");
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE leave_balances SET entitled_days = {inv(entitledDays)}, carried_forward = {inv(carryForward)}, adjustment_days = 0, taken_days = 0, pending_days = 0,
                               remaining_days = {inv(remaining)}, period_start_date = '{periodStart:yyyy-MM-dd}', period_end_date = '{periodEnd:yyyy-MM-dd}',
                               is_active_period = 1, previous_period_id = {(previousPeriodId > 0 ? previousPeriodId.ToString() : "NULL")},
                               modified_by = {App.UserCode}, modified_date = GETDATE(), Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}'
                        WHERE Id = {existingId}");
                    // The full row image is pushed after the update, so the sync record carries
                    // the stored values.
                    if (syncSvc != null) PushFullBalance(existingId, syncSvc);
                    return true;
                }

                // Insert branch, used only when no active row exists for this employee, type and
                // year.
                DatabaseHelper.ExecuteNonQuery($@"
                    INSERT INTO leave_balances
                    (emp_id, leave_type_id, balance_year,
                     entitled_days, carried_forward, adjustment_days, taken_days, pending_days, remaining_days,
                     period_start_date, period_end_date, is_active_period, previous_period_id,
                     company_id, created_by, created_date, Iding, pc_nm)
                    VALUES
                    (N'{emp}', N'{lt}', {periodYear},
                     {inv(entitledDays)}, {inv(carryForward)},
                     0, 0, 0,
                     {inv(remaining)},
                     '{periodStart:yyyy-MM-dd}', '{periodEnd:yyyy-MM-dd}', 1,
                     {(previousPeriodId > 0 ? previousPeriodId.ToString() : "NULL")},
                     {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                if (syncSvc != null)
                {
                    // The new row's Id is read back as the highest Id in the same scope.
                    int inserted = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM leave_balances WHERE " + scope);
                    syncSvc.TrackInsert("leave_balances", inserted, new
                    {
                        emp_id = empCode, leave_type_id = leaveTypeCode, balance_year = periodYear,
                        entitled_days = entitledDays, carried_forward = carryForward, adjustment_days = 0m,
                        taken_days = 0m, pending_days = 0m, remaining_days = remaining,
                        period_start_date = periodStart.ToString("yyyy-MM-dd"), period_end_date = periodEnd.ToString("yyyy-MM-dd"),
                        is_active_period = true, previous_period_id = previousPeriodId
                    });
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>أول فترة رصيد لموظف مالهوش فترات (مثلاً وصل من سحب بيانات) — من إنشاء الموظف.</summary>
        public static bool InitialPeriod(string empCode, string leaveTypeCode, DateTime hireDate,
            SyncService syncSvc = null)
            => CreateNextPeriod(empCode, leaveTypeCode, hireDate, 0, 0, syncSvc);

        /// <summary>يدفع الصف الواحد بصورته الكاملة (بعد تعديل فترة).</summary>
        private static void PushFullBalance(int id, SyncService syncSvc)
        {
            // Reads the whole row back from the database and sends it as both arguments of
            // TrackUpdate. Null columns become 0, "" or false. Every failure is swallowed, so a
            // sync problem never undoes or fails the balance write that came before it.
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM leave_balances WHERE Id = {id}");
                if (dt.Rows.Count == 0) return;
                var r = dt.Rows[0];
                var data = new
                {
                    emp_id = r["emp_id"]?.ToString() ?? "",
                    leave_type_id = r["leave_type_id"]?.ToString() ?? "",
                    balance_year = r["balance_year"] != DBNull.Value ? Convert.ToInt32(r["balance_year"]) : 0,
                    entitled_days = r["entitled_days"] != DBNull.Value ? Convert.ToDecimal(r["entitled_days"]) : 0m,
                    carried_forward = r["carried_forward"] != DBNull.Value ? Convert.ToDecimal(r["carried_forward"]) : 0m,
                    adjustment_days = r["adjustment_days"] != DBNull.Value ? Convert.ToDecimal(r["adjustment_days"]) : 0m,
                    taken_days = r["taken_days"] != DBNull.Value ? Convert.ToDecimal(r["taken_days"]) : 0m,
                    pending_days = r["pending_days"] != DBNull.Value ? Convert.ToDecimal(r["pending_days"]) : 0m,
                    remaining_days = r["remaining_days"] != DBNull.Value ? Convert.ToDecimal(r["remaining_days"]) : 0m,
                    period_start_date = r["period_start_date"] != DBNull.Value ? Convert.ToDateTime(r["period_start_date"]).ToString("yyyy-MM-dd") : "",
                    period_end_date = r["period_end_date"] != DBNull.Value ? Convert.ToDateTime(r["period_end_date"]).ToString("yyyy-MM-dd") : "",
                    is_active_period = r["is_active_period"] != DBNull.Value && Convert.ToBoolean(r["is_active_period"]),
                    previous_period_id = r["previous_period_id"] != DBNull.Value ? Convert.ToInt32(r["previous_period_id"]) : 0
                };
                syncSvc.TrackUpdate("leave_balances", id, data, data);
            }
            catch { }
        }

        /// <summary>
        /// ينقل بداية فترة الرصيد (ونهايتها بعد سنة) من <paramref name="oldStart"/> إلى
        /// <paramref name="newStart"/> — لما يوم العودة الحقيقي يختلف عن التاريخ اللى اتفتحت بيه الفترة.
        /// </summary>
        public static bool ShiftPeriodStart(string empCode, string leaveTypeCode, DateTime oldStart, DateTime newStart,
            SyncService syncSvc = null)
        {
            // Finds the row by the date part of its start only, without checking is_active_period,
            // and takes the newest match. Returns false when no row has that start. Only the start
            // date, end date and audit columns change; counters and balance_year stay as they
            // were.
            try
            {
                var emp = empCode.Replace("'", "''");
                var lt = leaveTypeCode.Replace("'", "''");
                var idRaw = DatabaseHelper.ExecuteScalar<object>($@"
                    SELECT TOP 1 Id FROM leave_balances
                    WHERE emp_id = N'{emp}' AND leave_type_id = N'{lt}'
                      AND CAST(period_start_date AS DATE) = '{oldStart:yyyy-MM-dd}'
                    ORDER BY Id DESC");
                if (idRaw == null || idRaw == DBNull.Value) return false;
                int id = Convert.ToInt32(idRaw);

                // The new end is derived from the date part of the new start: the day before its
                // one-year anniversary.
                var newEnd = newStart.Date.AddYears(1).AddDays(-1);
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE leave_balances
                       SET period_start_date = '{newStart:yyyy-MM-dd}', period_end_date = '{newEnd:yyyy-MM-dd}',
                           modified_by = {App.UserCode}, modified_date = GETDATE(),
                           Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}'
                     WHERE Id = {id}");
                if (syncSvc != null) PushFullBalance(id, syncSvc);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// بعد الاسترداد: يقفل فترة الرصيد الحالية ويفتح فترة جديدة
        /// تبدأ من returnDate مع ترحيل الرصيد المتبقي.
        /// </summary>
        public static bool OnReturnFromLeave(string empCode, string leaveTypeCode, DateTime returnDate, SyncService syncSvc = null)
        {
            try
            {
                var emp = empCode.Replace("'", "''");
                var lt = leaveTypeCode.Replace("'", "''");

                // Takes the active period with the latest start date. A null start sorts as the
                // oldest, and ties are broken by balance year.
                var balDt = DatabaseHelper.ExecuteQuery($@"
                    SELECT TOP 1 Id, balance_year, entitled_days, carried_forward, adjustment_days,
                                 taken_days, pending_days, remaining_days
                    FROM leave_balances
                    WHERE emp_id = N'{emp}'
                      AND leave_type_id = N'{lt}'
                    
                      AND ISNULL(is_active_period, 1) = 1
                    ORDER BY ISNULL(period_start_date, '1900-01-01') DESC, balance_year DESC");

                // With no active period, a fresh one opens from the return date with no carry and
                // no previous link.
                if (balDt.Rows.Count == 0)
                {
                    return CreateNextPeriod(empCode, leaveTypeCode, returnDate, 0,
                        0, syncSvc);
                }

                var row = balDt.Rows[0];
                int balanceId = Convert.ToInt32(row["Id"]);
                // The stored remaining_days is used as it is, not recomputed from the other
                // columns. A null reads as 0. The cap and the negative clamp are applied later, in
                // CreateNextPeriod.
                decimal remaining = row["remaining_days"] != DBNull.Value
                    ? Convert.ToDecimal(row["remaining_days"]) : 0;

                // The old period is deactivated before the new one is created. Otherwise, a return
                // in the same calendar year would make CreateNextPeriod's active-row scope find
                // this row and reset it in place instead of chaining a new one.
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE leave_balances
                       SET is_active_period = 0,
                           modified_by = {App.UserCode},
                           modified_date = GETDATE(),
                           Iding = {App.UserCode},
                           pc_nm = N'{Environment.MachineName}'
                     WHERE Id = {balanceId}");
                if (syncSvc != null) PushFullBalance(balanceId, syncSvc);

                // فترة تبدأ من تاريخ استرداد الإجازة
                return CreateNextPeriod(empCode, leaveTypeCode, returnDate, remaining,
                    balanceId, syncSvc);
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns the active period with the latest start for the employee and type, or null when
        /// there is none or when the query fails.
        /// </summary>
        public static DataRow GetActivePeriod(string empCode, string leaveTypeCode)
        {
            try
            {
                var emp = empCode.Replace("'", "''");
                var lt = leaveTypeCode.Replace("'", "''");
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT TOP 1 *
                    FROM leave_balances
                    WHERE emp_id = N'{emp}'
                      AND leave_type_id = N'{lt}'
                       
                      AND ISNULL(is_active_period, 1) = 1
                    ORDER BY ISNULL(period_start_date, '1900-01-01') DESC");
                return dt.Rows.Count > 0 ? dt.Rows[0] : null;
            }
            catch { return null; }
        }
    }
}

/*
 * Locks, unlocks and prints one payroll period on this page. Locking first checks that the
 * period's stored dates agree with its pay month, then asks the user to confirm. It hands the
 * period to ErpPayrollHandoff, marks the period Closed, and settles overtime, penalties, bonuses,
 * leave encashment, salary advances, loans and payroll runs for that month, calling SyncFullRow
 * after each table change. Unlocking calls ErpPayrollHandoff.MarkReopened first and then reverses
 * the same tables. Both derive their month strings and attendance window the same way, through
 * CheckPeriodDates and PayrollCutoff.AttendanceWindow, and both end with LoadPayrollData. Printing
 * copies _filteredRows into App-wide report arrays and opens a modal preview.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Services;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using System.Windows.Markup;

namespace Work_Hub.Payroll.Payroll3
{
    public partial class PayrollProcessingPage : UserControl, IThemeable, IComponentConnector
    {
        // هل تواريخ الفترة متوافقة مع شهرها وصالحة؟ تُعيد سبب الرفض أو "" إن كانت صحيحة
        private string CheckPeriodDates(int periodId, out string from, out string to)
        {
            // Both outputs start empty, so every early return leaves them "". Callers test for an
            // empty "from" to tell that no usable dates were found.
            from = ""; to = "";
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT pay_year, pay_month, start_date, end_date FROM pay_periods WHERE code='{periodId}'");
                // A missing period is not a rejection: it returns "" with empty dates, and callers
                // then fall back to calendar-month bounds.
                if (dt.Rows.Count == 0) return "";
                var row = dt.Rows[0];
                // A NULL start or end date reads as DBNull rather than DateTime, so it is accepted
                // the same way, with no dates returned.
                if (!(row["start_date"] is DateTime start) || !(row["end_date"] is DateTime end))
                    return "";
                // The invariant yyyy-MM-dd format lets these strings serve as SQL date literals
                // and be parsed back later with InvariantCulture.
                string f = start.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                string t = end.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // Only the date parts are compared, so a time of day stored in either column
                // cannot cause a rejection.
                if (end.Date < start.Date)
                    return _language == 0
                        ? $"لا يمكن المتابعة: تاريخ نهاية الفترة ({t}) يسبق تاريخ بدايتها ({f}).\nصحّح الفترة من شاشة «فترات الدفع»."
                        : $"Cannot continue: the period end date ({t}) is before its start date ({f}).\nFix the period in the Pay Periods screen.";

                // A NULL year or month becomes 0, which no real date matches, so such a period is
                // rejected by the next check.
                int year = row["pay_year"] == DBNull.Value ? 0 : Convert.ToInt32(row["pay_year"]);
                int month = row["pay_month"] == DBNull.Value ? 0 : Convert.ToInt32(row["pay_month"]);
                // The period passes if either its start or its end falls in the recorded month.
                // For month 3/2024, dates 2024-02-26 to 2024-03-25 pass because the end is in
                // March. Dates 2024-04-01 to 2024-04-30 fail.
                if (!((start.Year == year && start.Month == month) || (end.Year == year && end.Month == month)))
                    return _language == 0
                        ? $"لا يمكن المتابعة: الفترة مسجّلة لشهر {month}/{year} بينما تاريخاها من {f} إلى {t}.\nلو استمر الحساب لاعتمد على بيانات شهر آخر.\nصحّح شهر الفترة أو تاريخيها من شاشة «فترات الدفع» ثم أعد المحاولة."
                        : $"Cannot continue: the period is recorded for month {month}/{year}, but its dates are {f} to {t}.\nCalculating it would use another month's data.\nFix the period month or dates in the Pay Periods screen and try again.";

                // The dates are handed out only after both checks pass, so a non-empty "from"
                // always means valid, month-consistent dates.
                from = f; to = t;
            }
            catch { }
            // Any query or conversion exception is swallowed and treated as "no problem" with
            // empty dates, so a failed lookup never blocks lock or unlock.
            return "";
        }

        // للحارس قبل التشغيل (Payroll3Page._runGuard): الفترة المختارة وسبب رفض تواريخها إن وُجد
        internal int RunPeriodId => GetPeriodId();
        /// <summary>
        /// Runs the same check the lock uses but discards the dates. "" means the dates are fine or
        /// could not be read.
        /// </summary>
        internal string PeriodDatesProblem() => CheckPeriodDates(GetPeriodId(), out _, out _);

        /// <summary>
        /// Lock flow: scope check, data check, status check, date check, confirmation, then all
        /// database changes. Once the confirmation passes, any exception inside the try ends the
        /// run with its message in the status bar.
        /// </summary>
        private void BtnLock_Click(object s, RoutedEventArgs e)
        {
            // BlockCompanyWide returning true stops the lock before anything is read or changed.
            if (Services.UserProjectScope.BlockCompanyWide(App.Language)) return;
            string code = GetPeriodCode();
            int periodId = GetPeriodId();
            // Rows must be loaded because the loan step below takes its employees from _allRows.
            if (periodId == 0 || _allRows.Count == 0)
            {
                UpdateStatus(_language == 0 ? "لا توجد بيانات للقفل" : "No data to lock", false);
                return;
            }
            string currentStatus;
            // A NULL status becomes "", so a period with no status counts as open. A query failure
            // aborts before anything changes.
            try { currentStatus = DatabaseHelper.ExecuteScalar<string>($"SELECT period_status FROM pay_periods WHERE code={periodId}") ?? ""; }
            catch (Exception ex) { UpdateStatus(ex.Message, false); return; }
            // Only the exact value "Closed" counts as locked; any other status may be locked
            // again.
            if (currentStatus == "Closed")
            {
                UpdateStatus(_language == 0 ? "الفترة مقفلة بالفعل" : "The period is already locked", false);
                return;
            }
            string lockFrom, lockTo;
            // The date check runs before the confirmation prompt, so an inconsistent period is
            // refused in a message box and in the status bar.
            string _lockCheck = CheckPeriodDates(periodId, out lockFrom, out lockTo);
            if (_lockCheck != "")
            {
                Tools.msgs.Show(_lockCheck);
                UpdateStatus(_lockCheck, false);
                return;
            }
            // Declining the prompt returns with nothing written.
            if (!Tools.msk_ask.Show(_language == 0
                ? "قفل الفترة؟ لن يمكن تعديلها بعد القفل.\nسيتم تحديث حالة الإضافي والعقوبات والقروض والسلف والمكافآت."
                : "Lock period? Cannot be modified after locking.\nOvertime, penalties, loans, advances and bonuses will be updated.")) return;
            try
            {
                // استخراج الشهر من الفترة لفلترة الإضافي والعقوبات والقروض والسلف
                var periodRow = DatabaseHelper.ExecuteQuery($"SELECT pay_year, pay_month FROM pay_periods WHERE code='{periodId}'");
                // payMonth, the first day of the pay month, is the tag written to payroll_month.
                // lockMonth and monEnd start as the calendar month bounds. All three stay empty if
                // the period row is missing, which skips the month-based steps below.
                string payMonth = "";  string monEnd = ""; string lockMonth = "";
                if (periodRow.Rows.Count > 0)
                {
                    // A NULL year or month makes Convert.ToInt32 throw here, before the hand-off
                    // or any update, and the outer catch reports it.
                    int y = Convert.ToInt32(periodRow.Rows[0]["pay_year"]);
                    int m = Convert.ToInt32(periodRow.Rows[0]["pay_month"]);
                    // Example: year 2024, month 3 gives payMonth "2024-03-01" and monEnd
                    // "2024-03-31".
                    payMonth = $"{y}-{m:D2}-01"; lockMonth = $"{y}-{m:D2}-01";
                    // DaysInMonth handles leap years: February 2024 gives "2024-02-29".
                    monEnd = $"{y}-{m:D2}-{DateTime.DaysInMonth(y, m):D2}";
                }
                string pf, pt;
                // When the period has valid dates, they replace the calendar bounds. Example:
                // 2024-02-26 to 2024-03-25 sets lockMonth "2024-02-26" and monEnd "2024-03-25",
                // while payMonth stays "2024-03-01".
                if (CheckPeriodDates(periodId, out pf, out pt) == "" && pf != "") { lockMonth = pf; monEnd = pt; }
                // نافذة الحضور الفعلية للدورة لتحديد الإضافي والعقوبات المرحّلة
                string windowFrom = lockMonth;
                // These defaults stay in place when either bound fails to parse.
                string windowTo = monEnd;
                // The length check keeps the Substring calls below in range for the year and month
                // parts of payMonth.
                if (payMonth.Length >= 7
                    && !string.IsNullOrEmpty(lockMonth)
                    && DateTime.TryParse(lockMonth, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var lockStart)
                    && DateTime.TryParse(monEnd, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var lockEnd))
                {
                    // The year and month come from payMonth and the bounds from the period. The
                    // window returned here decides which overtime and penalty dates are settled.
                    var (attendanceFrom, attendanceTo) = PayrollCutoff.AttendanceWindow(int.Parse(payMonth.Substring(0, 4)), int.Parse(payMonth.Substring(5, 2)), lockStart, lockEnd, false);
                    windowFrom = attendanceFrom.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    windowTo = attendanceTo.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                }

                // تسليم الفترة إلى النظام الخارجي قبل القفل الفعلي
                int erpHandoffs = ErpPayrollHandoff.WriteOnLock(periodId, _syncService, _language == 0);

                // قفل الفترة ومزامنتها
                try
                {
                    // The row is matched by the period code string, with single quotes doubled,
                    // and not by periodId. Iding and pc_nm record the current user code and the
                    // machine name.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE pay_periods SET
                        period_status=N'Closed',
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE code=N'{code?.Replace("'", "''")}'");
                }
                catch (Exception lockEx)
                {
                    // فشل الحفظ بعد التسليم → إعادة فتح الفترة في النظام الخارجي
                    try { ErpPayrollHandoff.MarkReopened(periodId, _syncService); }
                    catch (Exception rollbackEx) { throw new InvalidOperationException(lockEx.Message + " | " + rollbackEx.Message, lockEx); }
                    // If MarkReopened succeeded, the original lock error is rethrown. If it also
                    // failed, both messages are joined. In either case the outer catch reports the
                    // error and no settlement step runs.
                    throw;
                }
                // The period is synced only after the Closed update succeeded.
                SyncFullRow("pay_periods", "code", code, 0);

                // ترحيل الإضافي والعقوبات كسجلات كاملة للمزامنة
                if (!string.IsNullOrEmpty(lockMonth))
                {
                    // Only Approved, not-yet-applied overtime inside the window is tagged. The end
                    // bound uses "less than the next day", so entries with a time of day on the
                    // last day are included.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE overtime_entries SET
                        applied_to_payroll=1, payroll_month='{payMonth}',
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE status=N'Approved' AND ISNULL(applied_to_payroll,0)=0
                        AND ot_date >= '{windowFrom}' AND ot_date < DATEADD(DAY, 1, '{windowTo}')");
                    // Re-reads every row tagged with this month, including rows tagged earlier, so
                    // all of them are synced again.
                    var otRows = DatabaseHelper.ExecuteQuery($"SELECT ot_code FROM overtime_entries WHERE applied_to_payroll=1 AND payroll_month='{payMonth}'");
                    foreach (DataRow r in otRows.Rows)
                        SyncFullRow("overtime_entries", "ot_code", r["ot_code"]?.ToString() ?? "");
                }
                if (!string.IsNullOrEmpty(lockMonth))
                {
                    // Penalties have no status filter. They match by applied_to_payroll = 0 and a
                    // date between the inclusive window bounds.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE penalties SET
                        applied_to_payroll=1, payroll_month='{payMonth}',
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE applied_to_payroll=0
                        AND penalty_date BETWEEN '{windowFrom}' AND '{windowTo}'");
                    var pnRows = DatabaseHelper.ExecuteQuery($"SELECT penalty_code FROM penalties WHERE applied_to_payroll=1 AND payroll_month='{payMonth}'");
                    foreach (DataRow r in pnRows.Rows)
                        SyncFullRow("penalties", "penalty_code", r["penalty_code"]?.ToString() ?? "");
                }
                // ترحيل المكافآت المعتمدة لهذا الشهر كسجلات كاملة للمزامنة
                if (!string.IsNullOrEmpty(payMonth))
                {
                    // Bonuses are chosen by their payroll_month tag, not by a date window:
                    // Approved becomes Paid.
                    DatabaseHelper.ExecuteNonQuery($"UPDATE bonuses SET status=N'Paid' WHERE payroll_month='{payMonth}' AND status=N'Approved'");
                    // Syncs every Paid bonus of the month, including bonuses paid before this
                    // lock.
                    var bonusRows = DatabaseHelper.ExecuteQuery($"SELECT bonus_code FROM bonuses WHERE payroll_month='{payMonth}' AND status=N'Paid'");
                    foreach (DataRow r in bonusRows.Rows)
                        SyncFullRow("bonuses", "bonus_code", r["bonus_code"]?.ToString() ?? "");
                }
                // ترحيل إيداع الإجازات المعتمد لهذا الشهر كسجلات كاملة للمزامنة
                if (!string.IsNullOrEmpty(payMonth))
                {
                    // Encashments get the server's current time as paid_date. Unlock clears it
                    // again.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_encashment SET
                        status=N'Paid', paid_date=GETDATE(),
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE status=N'Approved' AND payroll_month='{payMonth}'");
                    var encRows = DatabaseHelper.ExecuteQuery($"SELECT encash_code FROM leave_encashment WHERE status=N'Paid' AND payroll_month='{payMonth}'");
                    foreach (DataRow r in encRows.Rows)
                        SyncFullRow("leave_encashment", "encash_code", r["encash_code"]?.ToString() ?? "");
                }

                // تسديد السلف المسحوبة في الفترة المقفلة كسجلات كاملة للمزامنة
                if (!string.IsNullOrEmpty(monEnd))
                {
                    // The same filter text feeds both the select and the update. It is further
                    // limited to employees whose payslip in this period carries a positive
                    // advance_deduction.
                    string advOpen = $@"{AdvanceOpenWhere(monEnd)}
                          AND emp_id IN (SELECT emp_id FROM payslips WHERE pay_period_id={periodId} AND ISNULL(advance_deduction,0) > 0)";
                    // The codes are captured before the update, because the update rewrites
                    // status, remaining_amount and paid_date.
                    var advRows = DatabaseHelper.ExecuteQuery($"SELECT advance_code FROM salary_advances WHERE {advOpen}");
                    // A NULL remaining_amount counts as the full amount. Example: with 300
                    // remaining and 100 due, the advance keeps 200 and stays Approved. With 100
                    // remaining and 100 due, it reaches 0 and becomes Paid. paid_date = monEnd is
                    // the marker unlock uses to find these rows.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE salary_advances SET
                        remaining_amount = ISNULL(remaining_amount, amount) - ({AdvanceDueSql}),
                        status = CASE WHEN ISNULL(remaining_amount, amount) - ({AdvanceDueSql}) <= 0 THEN N'Paid' ELSE N'Approved' END,
                        paid_date = '{monEnd}',
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE {advOpen}");
                    // Syncs exactly the advances selected before the update.
                    foreach (DataRow r in advRows.Rows)
                        SyncFullRow("salary_advances", "advance_code", r["advance_code"]?.ToString() ?? "");
                }

                // خصم قسط القروض وتزامنها
                foreach (var r in _allRows.Where(r => r.loan_deduction > 0))
                {
                    // Runs once per loaded row with a loan deduction, and rows with an empty
                    // emp_id are skipped.
                    string empId = r.emp_id;
                    if (empId == "") continue;
                    string empSql = empId?.Replace("'", "''");
                    // Every Active loan of the employee that started by monEnd gets one
                    // installment. The CASE expressions read the values from before the update.
                    // Example: 500 remaining with a 500 installment gives 0 and Completed. 800
                    // remaining gives 300, still Active.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE loans SET
                        paid_installments = paid_installments + 1,
                        remaining_amount = CASE WHEN remaining_amount - installment_amount <= 0 THEN 0 ELSE remaining_amount - installment_amount END,
                        status = CASE WHEN remaining_amount - installment_amount <= 0 THEN N'Completed' ELSE status END,
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE emp_id='{empSql}' AND status=N'Active'
                          AND (start_date IS NULL OR start_date <= '{monEnd}')");
                    // Syncs the employee's Active and Completed loans, so a loan completed just
                    // now is included.
                    var loanCodes = DatabaseHelper.ExecuteQuery($"SELECT loan_code FROM loans WHERE emp_id='{empSql}' AND (status=N'Active' OR status=N'Completed')");
                    foreach (DataRow lr in loanCodes.Rows)
                        SyncFullRow("loans", "loan_code", lr["loan_code"]?.ToString() ?? "");
                }
                // Every run of the period is closed, whatever its current status.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE payroll_runs SET status=N'Closed',
                    Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                    WHERE pay_period_id='{periodId}'");
                // إشعار النظام الخارجي — تزامن المسيرات بعد القفل
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT run_code FROM payroll_runs WHERE pay_period_id={periodId} ORDER BY run_code").Rows)
                {
                    // Runs are synced in run_code order, and blank codes are skipped.
                    string rc = r["run_code"]?.ToString() ?? "";
                    if (rc != "") SyncFullRow("payroll_runs", "run_code", rc);
                }

                // تحديث الاستحقاقات المدفوعة والمخصصات للشهر
                try
                {
                    // Provision errors are swallowed, so a failure here does not undo the lock or
                    // change the success message.
                    ProvisionService.RefreshPaidClaims(_syncService);
                    // The year and month again come from payMonth, and the guard keeps Substring
                    // in range.
                    if (payMonth.Length >= 7)
                        ProvisionService.OnPayrollApproved(_syncService, int.Parse(payMonth.Substring(0, 4)), int.Parse(payMonth.Substring(5, 2)));
                }
                catch { }

                // Reloads so the grid shows the period's new state.
                LoadPayrollData();
                // erpHandoffs is the count returned by WriteOnLock, shown here as the number of
                // employees.
                UpdateStatus(_language == 0
                    ? $"🔒 تم قفل الفترة وتحديث الإضافي والعقوبات والقروض والسلف — لقطة التسليم إلى نكست ERP: {erpHandoffs} موظف"
                    : $"🔒 Period locked — overtime, penalties, loans & advances updated — Next ERP hand-off: {erpHandoffs} employees", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Reverses BtnLock_Click: it reopens through ErpPayrollHandoff first and then undoes each
        /// table in the same order as the lock.
        /// </summary>
        private void BtnUnlock_Click(object s, RoutedEventArgs e)
        {
            if (Services.UserProjectScope.BlockCompanyWide(App.Language)) return;
            string code = GetPeriodCode();
            int periodId = GetPeriodId();
            // Only a selected period is required. If _allRows is empty, the loan step simply
            // reverses nothing.
            if (periodId == 0)
            {
                UpdateStatus(_language == 0 ? "اختر فترة أولاً" : "Select a period", false);
                return;
            }
            string unlockStatus;
            try { unlockStatus = DatabaseHelper.ExecuteScalar<string>($"SELECT period_status FROM pay_periods WHERE code={periodId}") ?? ""; }
            catch (Exception ex) { UpdateStatus(ex.Message, false); return; }
            // Only a period whose status is exactly "Closed" can be unlocked.
            if (unlockStatus != "Closed")
            {
                UpdateStatus(_language == 0 ? "الفترة غير مقفلة" : "The period is not locked", false);
                return;
            }
            // The prompt lists what will be reversed. Declining leaves everything unchanged.
            if (!Tools.msk_ask.Show(_language == 0
                ? "⚠️ فك الترحيل سيرجّع كل حركات الفترة:\n• الإضافي / العقوبات: غير مرحّل\n• المكافآت / إيداع الإجازات / السلف: معتمد بدل مدفوع\n• القروض: عكس آخر قسط\n• الفترة: مفتوحة للتعديل\n\nمتأكد؟"
                : "⚠️ Unlock will reverse all period actions:\n• Overtime / Penalties: not applied\n• Bonuses / Leave-encashment / Advances: back to Approved\n• Loans: reverse last installment\n• Period: reopened\n\nConfirm?")) return;
            try
            {
                // استخراج الشهر من الفترة لفك الترحيل
                var periodRow = DatabaseHelper.ExecuteQuery($"SELECT pay_year, pay_month FROM pay_periods WHERE code='{periodId}'");
                // Same derivation as the lock, so the month tag, monEnd and window match the
                // lock's values while the period and cutoff data are unchanged.
                string payMonth = "";  string monEnd = ""; string unlockMonth = "";
                if (periodRow.Rows.Count > 0)
                {
                    // A NULL year or month throws here, before MarkReopened, so nothing is
                    // reversed.
                    int y = Convert.ToInt32(periodRow.Rows[0]["pay_year"]);
                    int m = Convert.ToInt32(periodRow.Rows[0]["pay_month"]);
                    payMonth = $"{y}-{m:D2}-01"; unlockMonth = $"{y}-{m:D2}-01";
                    monEnd = $"{y}-{m:D2}-{DateTime.DaysInMonth(y, m):D2}";
                }
                string pfU, ptU;
                // Valid period dates replace the calendar bounds, as in the lock.
                if (CheckPeriodDates(periodId, out pfU, out ptU) == "" && pfU != "") { unlockMonth = pfU; monEnd = ptU; }
                // نافذة الحضور الفعلية للدورة لإعادة مزامنة الإضافي والعقوبات
                string windowFrom = unlockMonth, windowTo = monEnd;
                // The length check keeps the Substring calls on payMonth in range.
                if (payMonth.Length >= 7 && !string.IsNullOrEmpty(unlockMonth)
                    && DateTime.TryParse(unlockMonth, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var unlockStart)
                    && DateTime.TryParse(monEnd, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var unlockEnd))
                {
                    // The window computed here only selects which overtime and penalty rows are
                    // synced after the reversal.
                    var (attendanceFrom, attendanceTo) = PayrollCutoff.AttendanceWindow(int.Parse(payMonth.Substring(0, 4)), int.Parse(payMonth.Substring(5, 2)), unlockStart, unlockEnd, false);
                    windowFrom = attendanceFrom.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    windowTo = attendanceTo.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                }
                // إعادة فتح الفترة في النظام الخارجي أولاً — أي فشل يوقف العملية
                ErpPayrollHandoff.MarkReopened(periodId, _syncService);

                // إعادة الفترة لحالة المعالجة وتزامنها
                DatabaseHelper.ExecuteNonQuery($@"UPDATE pay_periods SET
                    period_status=N'Processed',
                    Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                    WHERE code=N'{code?.Replace("'", "''")}'");
                // MarkReopened ran just before the status update. If it throws, the period stays
                // Closed and no table is reverted.
                SyncFullRow("pay_periods", "code", code, 0);

                // عكس ترحيل الإضافي والعقوبات
                if (!string.IsNullOrEmpty(payMonth))
                {
                    // Reversal finds overtime by the month tag, not by date, so it undoes exactly
                    // what carries this payroll_month.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE overtime_entries SET
                        applied_to_payroll=0, payroll_month=NULL,
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE applied_to_payroll=1 AND payroll_month='{payMonth}'");
                    // The sync set is every overtime entry dated inside the window, whatever its
                    // applied state.
                    var otRows = DatabaseHelper.ExecuteQuery($"SELECT ot_code FROM overtime_entries WHERE ot_date BETWEEN '{windowFrom}' AND '{windowTo}'");
                    foreach (DataRow r in otRows.Rows)
                        SyncFullRow("overtime_entries", "ot_code", r["ot_code"]?.ToString() ?? "");
                }
                if (!string.IsNullOrEmpty(payMonth))
                {
                    // Penalties are untagged by payroll_month in the same way.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE penalties SET
                        applied_to_payroll=0, payroll_month=NULL,
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE applied_to_payroll=1 AND payroll_month='{payMonth}'");
                    // Syncs every penalty dated in the window.
                    var pnRows = DatabaseHelper.ExecuteQuery($"SELECT penalty_code FROM penalties WHERE penalty_date BETWEEN '{windowFrom}' AND '{windowTo}'");
                    foreach (DataRow r in pnRows.Rows)
                        SyncFullRow("penalties", "penalty_code", r["penalty_code"]?.ToString() ?? "");
                }
                // عكس ترحيل المكافآت المدفوعة لهذا الشهر وتزامنها
                if (!string.IsNullOrEmpty(payMonth))
                {
                    // Paid bonuses of the month return to Approved.
                    DatabaseHelper.ExecuteNonQuery($"UPDATE bonuses SET status=N'Approved' WHERE payroll_month='{payMonth}' AND status=N'Paid'");
                    // Syncs all bonuses of the month, whatever their status.
                    var bonusRows = DatabaseHelper.ExecuteQuery($"SELECT bonus_code FROM bonuses WHERE payroll_month='{payMonth}'");
                    foreach (DataRow r in bonusRows.Rows)
                        SyncFullRow("bonuses", "bonus_code", r["bonus_code"]?.ToString() ?? "");
                }
                // عكس ترحيل إيداع الإجازات المدفوع لهذا الشهر وتزامنه
                if (!string.IsNullOrEmpty(payMonth))
                {
                    // Encashments return to Approved and paid_date is cleared.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_encashment SET
                        status=N'Approved', paid_date=NULL,
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE status=N'Paid' AND payroll_month='{payMonth}'");
                    // Syncs every encashment tagged with the month.
                    var encRows = DatabaseHelper.ExecuteQuery($"SELECT encash_code FROM leave_encashment WHERE payroll_month='{payMonth}'");
                    foreach (DataRow r in encRows.Rows)
                        SyncFullRow("leave_encashment", "encash_code", r["encash_code"]?.ToString() ?? "");
                }

                // عكس تسديد السلف المقفولة في هذه الفترة كسجلات كاملة للمزامنة
                if (!string.IsNullOrEmpty(monEnd))
                {
                    // Advances are found by paid_date equal to monEnd, the value the lock wrote.
                    // They are selected before the update because the update clears paid_date.
                    var advRows = DatabaseHelper.ExecuteQuery($"SELECT advance_code FROM salary_advances WHERE paid_date = '{monEnd}'");
                    // Single-installment advances, or those with no installment amount, return to
                    // the full amount. A positive balance gets one installment back, capped at the
                    // amount. A zero balance gets back the size of the final installment. Example
                    // with amount 1000 and installment 300: remaining 0 becomes 1000 - 300×3 =
                    // 100, remaining 400 becomes 700, and remaining 800 is capped at 1000.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE salary_advances SET
                        remaining_amount = CASE
                            WHEN ISNULL(installments,1) <= 1 OR ISNULL(installment_amount,0) <= 0 THEN amount
                            WHEN ISNULL(remaining_amount,0) > 0 THEN
                                 CASE WHEN remaining_amount + installment_amount > amount THEN amount ELSE remaining_amount + installment_amount END
                            ELSE amount - installment_amount * (CEILING(amount / installment_amount) - 1)
                        END,
                        status = N'Approved', paid_date = NULL,
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE paid_date = '{monEnd}'");
                    // Syncs the advances captured before the update.
                    foreach (DataRow r in advRows.Rows)
                        SyncFullRow("salary_advances", "advance_code", r["advance_code"]?.ToString() ?? "");
                }

                // عكس خصم قسط القروض وتزامنها
                foreach (var r in _allRows.Where(r => r.loan_deduction > 0))
                {
                    // Uses the currently loaded rows with a loan deduction. Empty emp_id values
                    // are skipped.
                    string empId = r.emp_id;
                    if (empId == "") continue;
                    string empSql = empId?.Replace("'", "''");
                    // Each Active or Completed loan of the employee that started by monEnd loses
                    // one paid installment, never going below 0. Its remaining amount grows by one
                    // installment, with no cap, and its status becomes Active. Example: 0
                    // remaining with a 500 installment becomes 500, Active.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE loans SET
                        paid_installments = CASE WHEN paid_installments > 0 THEN paid_installments - 1 ELSE 0 END,
                        remaining_amount = remaining_amount + installment_amount,
                        status = N'Active',
                        Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE emp_id='{empSql}' AND (status=N'Active' OR status=N'Completed')
                          AND (start_date IS NULL OR start_date <= '{monEnd}')");
                    // Syncs every loan of the employee, whatever its status.
                    var loanCodes = DatabaseHelper.ExecuteQuery($"SELECT loan_code FROM loans WHERE emp_id='{empSql}'");
                    foreach (DataRow lr in loanCodes.Rows)
                        SyncFullRow("loans", "loan_code", lr["loan_code"]?.ToString() ?? "");
                }

                // إعادة المسيّرات لحالة معالجة — فقط لو كانت مقفلة
                DatabaseHelper.ExecuteNonQuery($@"UPDATE payroll_runs SET status=N'Processed',
                    Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                    WHERE pay_period_id={periodId} AND status=N'Closed'");
                // إشعار النظام الخارجي — تزامن المسيرات بعد الفك
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT run_code FROM payroll_runs WHERE pay_period_id={periodId} ORDER BY run_code").Rows)
                {
                    // Only runs that were Closed went back to Processed, but every run of the
                    // period is synced, in run_code order.
                    string rc = r["run_code"]?.ToString() ?? "";
                    if (rc != "") SyncFullRow("payroll_runs", "run_code", rc);
                }

                // Reloads so the grid reflects the reopened period.
                LoadPayrollData();
                UpdateStatus(_language == 0 ? "🔓 تم فك الترحيل — الفترة مفتوحة للتعديل" : "🔓 Period unlocked — open for editing", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the App-wide report fields and arrays, which the preview window reads, then shows
        /// it.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no visible rows, nothing is printed and the report fields are left
                // untouched.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                string ReportName = _language == 0 ? "مسير الرواتب" : "Payroll Master";
                
                // Header values live in static App fields, so they must be set before the preview
                // is created.
                App.rep_hed1 = ReportName;
                // The sub-header joins the selected period's display text with the current
                // on-screen employee count, basic total and net total.
                App.rep_sub_hed1 = $"{((cmbPeriod.SelectedItem as ComboBoxItem)?.Content)} | {lblStatEmp.Text}: {txtStatEmp.Text} | {lblStatBasic.Text}: {txtStatBasic.Text} | {lblStatNet.Text}: {txtStatNet.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // The shared column settings are reset before this report's values are written, so
                // settings left by an earlier report do not carry over.
                for (int i = 1; i <= 10; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 10; i++) App.rep_cols_h[i] = 0;
                for (int i = 11; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                App.doc_orin = "1";
                // Ten column widths: the name column is widest, and the eight amount columns are
                // equal.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 1.75; App.rep_cols_w[4] = 1.75;
                App.rep_cols_w[5] = 1.75; App.rep_cols_w[6] = 1.75; App.rep_cols_w[7] = 1.75; App.rep_cols_w[8] = 1.75;
                App.rep_cols_w[9] = 1.75; App.rep_cols_w[10] = 1.75;

                // Headers are read from the grid's columns, so the printed headers follow the
                // grid's current language.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colBasic.Header?.ToString() ?? "";
                App.rep_cols[4] = colAllow.Header?.ToString() ?? "";
                App.rep_cols[5] = colOvertime.Header?.ToString() ?? "";
                App.rep_cols[6] = colGross.Header?.ToString() ?? "";
                App.rep_cols[7] = colDeduct.Header?.ToString() ?? "";
                App.rep_cols[8] = colPenalty.Header?.ToString() ?? "";
                App.rep_cols[9] = colLoans.Header?.ToString() ?? "";
                App.rep_cols[10] = colNet.Header?.ToString() ?? "";

                // Each array has one slot more than there are rows, and the extra last slot is
                // left null.
                int n = _filteredRows.Count + 1;
                // All 26 data arrays are reallocated even though only the first ten are filled, so
                // no values from an earlier report remain.
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n];
                App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n];
                App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];

                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n];
                App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n];
                App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];

                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n];
                App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];

                // The colour arrays are left at default values.
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];

                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    // The cached employee number is shown when present; an empty cache result
                    // falls back to emp_code.
                    string empNo = EmployeeNoCache.Get(_filteredRows[i].emp_code);
                    App.data1[i] = empNo.Length > 0 ? empNo : _filteredRows[i].emp_code; App.data2[i] = _filteredRows[i].emp_name;
                    App.data3[i] = _filteredRows[i].basic_salary.ToString("N2"); App.data4[i] = _filteredRows[i].total_allowances.ToString("N2");
                    App.data5[i] = _filteredRows[i].overtime_amount.ToString("N2"); App.data6[i] = _filteredRows[i].gross_salary.ToString("N2");
                    App.data7[i] = _filteredRows[i].total_deductions.ToString("N2"); App.data8[i] = _filteredRows[i].penalty_deduction.ToString("N2");
                    // Column 9, under the Loans header, shows loan and advance deductions added
                    // together. "N2" formats with two decimals in the current culture.
                    App.data9[i] = (_filteredRows[i].loan_deduction + _filteredRows[i].advance_deduction).ToString("N2"); App.data10[i] = _filteredRows[i].net_salary.ToString("N2");
                }

                App.ReportName = ReportName;
                // The preview reads the App fields set above. ShowDialog blocks until the user
                // closes it.
                var preview = new Tools.PrintPreviewWindow("Store_code", ReportName);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

    }

}

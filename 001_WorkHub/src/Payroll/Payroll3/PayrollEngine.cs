/*
 * A static payroll calculator. Run reads one pay period and refuses to run when it is closed. It
 * then gathers totals for each employee with Sums, one query per component, keyed by employee
 * code. Each active employee who is not on payroll hold becomes an Input, which Compute turns into
 * a Slip, and an INSERT is written for it. All writes run in one transaction: the period's
 * existing slips are soft-deleted, a run header with totals is inserted, then the slips, and
 * finally the period is marked processed. Compute and ServiceDays are pure functions based on a
 * fixed 30-day month.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll3;

/// <summary>
/// حساب كشوف رواتب فترة: الأساسي والبدلات على أيام الاستحقاق (شهر 30 يوماً)، الإضافي والمكافآت،
/// والخصومات الثابتة والقروض والسلف والجزاءات والغياب، ثم الصافي. التشغيل يستبدل كشوف الفترة السابقة.
/// </summary>
public static class PayrollEngine
{
    /// <summary>
    /// Every month counts as 30 days whatever its calendar length; proration, service days and the
    /// value of a penalty day all divide by it.
    /// </summary>
    public const int MonthDays = 30;
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>معطيات موظف في الفترة (المبالغ الشهرية كاملة قبل التناسب).</summary>
    public sealed class Input
    {
        /// <summary>
        /// These are full monthly amounts; Compute prorates them by the days paid.
        /// </summary>
        public decimal Basic, Housing, Transport, Phone, Other, ExtraAllow;
        public int ServiceDays = MonthDays;     // أيام الخدمة داخل الفترة (التعيين/الإنهاء)
        public decimal AbsentDays;              // غياب بلا عذر
        public int SettleDays;                  // أيام صُرفت في تسوية إجازة
        /// <summary>
        /// Overtime, bonus and all deductions are taken as amounts for the period and are not
        /// prorated.
        /// </summary>
        public decimal OtHours, OtAmount, Bonus;
        public decimal FixedDed, Loan, Advance, Penalty, AbsenceDed;
    }

    /// <summary>
    /// Holds the prorated pay for the period and the paid-day count.
    /// </summary>
    public sealed class Slip
    {
        public int PaidDays;
        public decimal Basic, Housing, Transport, Phone, Other, TotalAllow, Earnings, Net;
    }

    /// <summary>الكشف من المعطيات: الأجر الثابت يتناسب مع أيام الاستحقاق، والصافي = الاستحقاقات − كل الخصومات.</summary>
    public static Slip Compute(Input i)
    {
        // Paid days are service days minus absences rounded up minus settled leave days, clamped
        // to 0..30; for example, 30 service days, 2.5 absent and 5 settled give 30−3−5 = 22.
        int paid = (int)Math.Max(0m, Math.Min(MonthDays, i.ServiceDays - Math.Ceiling(i.AbsentDays) - i.SettleDays));
        // Prorates a monthly amount to two decimals, rounding half away from zero; a basic of 4500
        // for 22 days gives 4500×22/30 = 3300.00.
        decimal P(decimal v) => Math.Round(v * paid / MonthDays, 2, MidpointRounding.AwayFromZero);
        var s = new Slip
        {
            PaidDays = paid,
            Basic = P(i.Basic), Housing = P(i.Housing), Transport = P(i.Transport), Phone = P(i.Phone), Other = P(i.Other),
        };
        // The extra allowance is prorated into the total but has no field of its own on the slip.
        s.TotalAllow = s.Housing + s.Transport + s.Phone + s.Other + P(i.ExtraAllow);
        s.Earnings = s.Basic + s.TotalAllow + i.OtAmount + i.Bonus;
        // Net is not floored, so deductions larger than earnings give a negative net.
        s.Net = s.Earnings - i.FixedDed - i.Loan - i.Advance - i.Penalty - i.AbsenceDed;
        return s;
    }

    /// <summary>أيام الخدمة داخل الفترة على أساس 30 يوماً: تُطرح الأيام قبل التعيين وبعد الإنهاء.</summary>
    public static int ServiceDays(DateTime from, DateTime to, DateTime? hire, DateTime? term)
    {
        // Counts the days in the period before hire; with a period from the 1st and a hire date on
        // the 11th, that is 10 days.
        int before = hire.HasValue && hire.Value.Date > from.Date ? (hire.Value.Date - from.Date).Days : 0;
        // Counts the days after termination; a termination on the 25th with the period ending on
        // the 31st gives 6, so the example gives 30−10−6 = 14.
        int after = term.HasValue && term.Value.Date < to.Date ? (to.Date - term.Value.Date).Days : 0;
        return Math.Max(0, MonthDays - before - after);
    }

    /// <summary>يحسب كشوف الفترة ويحفظها (مسيّر جديد)، ويعيد عدد الكشوف.</summary>
    public static int Run(int periodId)
    {
        // The period id is an int put straight into the SQL; a status that is NULL counts as Open.
        var pr = DatabaseHelper.ExecuteQuery($"SELECT pay_year, pay_month, start_date, end_date, ISNULL(period_status, N'Open') AS st FROM pay_periods WHERE code = {periodId}");
        if (pr.Rows.Count == 0) throw new InvalidOperationException(App.Language == 0 ? "الفترة غير موجودة" : "The period does not exist");
        var p = pr.Rows[0];
        if (p["st"]?.ToString() == "Closed")
            throw new InvalidOperationException(App.Language == 0 ? "الفترة مقفلة — فك الترحيل أولاً" : "The period is locked — unlock it first");
        int y = Convert.ToInt32(p["pay_year"]), m = Convert.ToInt32(p["pay_month"]);
        // When the period has no stored dates, it falls back to the calendar month of pay_year and
        // pay_month.
        DateTime start = p["start_date"] is DateTime sd ? sd.Date : new DateTime(y, m, 1);
        DateTime end = p["end_date"] is DateTime ed ? ed.Date : start.AddMonths(1).AddDays(-1);
        // Absences, leave days, overtime and penalties are filtered by this attendance window,
        // while allowances, deductions, loans and settlements use the period dates.
        var (wf, wt) = PayrollCutoff.AttendanceWindow(y, m, start, end, true);
        // monthKey is the first-of-month string matched against the payroll_month columns.
        string fs = D(start), es = D(end), af = D(wf), at = D(wt), monthKey = $"{y}-{m:D2}-01";

        // Takes active employees whose payroll_hold is neither '1' nor 'true' in any case, who
        // were hired by the period end and not terminated before its start; the basic comes from
        // the current salary row unless that is null or zero.
        var emps = DatabaseHelper.ExecuteQuery($@"
            SELECT e.emp_code, e.dept_id, e.subsidiary_id, e.hire_date, e.termination_date,
                   ISNULL(NULLIF(es.basic_salary, 0), ISNULL(e.basic_salary, 0)) AS basic,
                   ISNULL(es.housing_allowance, 0) AS housing, ISNULL(es.transport_allowance, 0) AS transport,
                   ISNULL(es.phone_allowance, 0) AS phone, ISNULL(es.other_allowance, 0) AS other,
                   es.payment_method, es.bank_id, es.bank_account_no, es.currency_code
              FROM employees e LEFT JOIN employee_salaries es ON es.emp_id = e.emp_code AND es.is_current = 1
             WHERE e.is_active = 1 AND ISNULL(LOWER(CONVERT(VARCHAR(10), e.payroll_hold)), '0') NOT IN ('1', 'true')
               AND (e.hire_date IS NULL OR e.hire_date <= '{es}') AND (e.termination_date IS NULL OR e.termination_date >= '{fs}')
             ORDER BY e.emp_code");

        // Sums active, non-deleted allowances whose effective dates overlap the period, leaving
        // out allowance_type_id 1.
        var extra = Sums($@"SELECT emp_id, SUM(ISNULL(amount, 0)) FROM employee_allowances
             WHERE allowance_type_id <> 1 AND ISNULL(is_active, 1) = 1 AND ISNULL(is_deleted, 0) = 0
               AND (effective_from IS NULL OR effective_from <= '{es}') AND (effective_to IS NULL OR effective_to >= '{fs}') GROUP BY emp_id");
        var fixedDed = Sums($@"SELECT emp_id, SUM(ISNULL(amount, 0)) FROM employee_deductions
             WHERE ISNULL(is_active, 1) = 1 AND ISNULL(is_deleted, 0) = 0
               AND (effective_from IS NULL OR effective_from <= '{es}') AND (effective_to IS NULL OR effective_to >= '{fs}') GROUP BY emp_id");
        // An unexcused absence row with no days_count counts as one day.
        var absDays = Sums($"SELECT emp_id, SUM(ISNULL(days_count, 1)) FROM absences WHERE ISNULL(is_excused, 0) = 0 AND absence_date BETWEEN '{af}' AND '{at}' GROUP BY emp_id");
        var absDed = Sums($"SELECT emp_id, SUM(ISNULL(deduction_amount, 0)) FROM absences WHERE ISNULL(is_excused, 0) = 0 AND absence_date BETWEEN '{af}' AND '{at}' GROUP BY emp_id");
        // Each approved leave counts only its days inside the window, both ends included, so a
        // leave from the 5th to the 12th against a window from the 10th gives 3; this total is
        // only stored in leave_days and does not change pay.
        var leaveDays = Sums($@"SELECT emp_id, SUM(DATEDIFF(DAY, CASE WHEN start_date > '{af}' THEN start_date ELSE '{af}' END,
                                                        CASE WHEN end_date < '{at}' THEN end_date ELSE '{at}' END) + 1)
             FROM leave_requests WHERE status = N'Approved' AND start_date <= '{at}' AND end_date >= '{af}' GROUP BY emp_id");
        // Overtime counts when it is approved and either tagged for this payroll month or not yet
        // applied and dated in the window; using < the next day also includes entries timed on the
        // last day.
        string otWhere = $@"status = N'Approved' AND (payroll_month = '{monthKey}'
                             OR (ISNULL(applied_to_payroll, 0) = 0 AND ot_date >= '{af}' AND ot_date < DATEADD(DAY, 1, '{at}')))";
        var otHours = Sums($"SELECT emp_id, SUM(ISNULL(total_hours, 0)) FROM overtime_entries WHERE {otWhere} GROUP BY emp_id");
        // When ot_amount is zero or null, the amount becomes hours × rate × multiplier, with the
        // multiplier defaulting to 1.
        var otAmount = Sums($"SELECT emp_id, SUM(ISNULL(NULLIF(ot_amount, 0), ISNULL(total_hours, 0) * ISNULL(hourly_rate, 0) * ISNULL(multiplier, 1))) FROM overtime_entries WHERE {otWhere} GROUP BY emp_id");
        var bonus = Sums($"SELECT emp_id, SUM(ISNULL(amount, 0)) FROM bonuses WHERE status = N'Approved' AND payroll_month = '{monthKey}' GROUP BY emp_id");
        // Approved leave encashment for the month is added into the bonus of the same employee.
        foreach (var kv in Sums($"SELECT emp_id, SUM(ISNULL(total_amount, 0)) FROM leave_encashment WHERE status = N'Approved' AND payroll_month = '{monthKey}' GROUP BY emp_id"))
            bonus[kv.Key] = (bonus.TryGetValue(kv.Key, out var b) ? b : 0m) + kv.Value;
        // Each active loan takes the smaller of its installment and what remains, so an
        // installment of 500 with 300 remaining takes 300.
        var loans = Sums($@"SELECT emp_id, SUM(CASE WHEN ISNULL(installment_amount, 0) < ISNULL(remaining_amount, 0) THEN ISNULL(installment_amount, 0) ELSE ISNULL(remaining_amount, 0) END)
             FROM loans WHERE status = N'Active' AND (start_date IS NULL OR start_date <= '{es}') GROUP BY emp_id");
        var advances = Sums($"SELECT emp_id, SUM({PayrollProcessingPage.AdvanceDueSql}) FROM salary_advances WHERE {PayrollProcessingPage.AdvanceOpenWhere(es)} GROUP BY emp_id");
        string penWhere = $"(payroll_month = '{monthKey}' OR (ISNULL(applied_to_payroll, 0) = 0 AND penalty_date BETWEEN '{af}' AND '{at}'))";
        var penAmount = Sums($"SELECT emp_id, SUM(ISNULL(deduction_amount, 0)) FROM penalties WHERE {penWhere} GROUP BY emp_id");
        var penDays = Sums($"SELECT emp_id, SUM(ISNULL(deduction_days, 0)) FROM penalties WHERE {penWhere} GROUP BY emp_id");
        string lsWhere = $"status IN (N'Approved', N'Paid') AND ISNULL(is_deleted, 0) = 0 AND last_working_date BETWEEN '{fs}' AND '{es}'";
        // Settlements are keyed by emp_code and match when the last working date falls in the
        // period.
        var settleDays = Sums($"SELECT emp_code, SUM(ISNULL(salary_days, 0)) FROM leave_settlements WHERE {lsWhere} GROUP BY emp_code");
        var settleAmt = Sums($"SELECT emp_code, SUM(ISNULL(salary_dues, 0)) FROM leave_settlements WHERE {lsWhere} GROUP BY emp_code");

        // The run number is the count of earlier runs plus one, so the third run of period 7 gets
        // the code RUN7-003.
        int runNo = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM payroll_runs WHERE pay_period_id = {periodId}") + 1;
        string runCode = $"RUN{periodId}-{runNo:D3}";
        string pc = Q(Environment.MachineName), who = App.UserCode.ToString(Inv);
        // Slips find their run header through this subquery, which works because the header insert
        // comes before them in the same transaction.
        string runId = $"(SELECT TOP 1 Id FROM payroll_runs WHERE run_code = N'{runCode}' ORDER BY Id DESC)";
        var slips = new List<string>();
        decimal tBasic = 0, tAllow = 0, tDed = 0, tOt = 0, tNet = 0;
        foreach (DataRow r in emps.Rows)
        {
            string emp = (r["emp_code"]?.ToString() ?? "").Trim();
            if (emp.Length == 0) continue;
            // Any employee missing from a lookup counts as 0 for that component.
            decimal V(Dictionary<string, decimal> d) => d.TryGetValue(emp, out var v) ? v : 0m;
            var i = new Input
            {
                Basic = N(r["basic"]), Housing = N(r["housing"]), Transport = N(r["transport"]), Phone = N(r["phone"]), Other = N(r["other"]),
                ExtraAllow = V(extra), ServiceDays = ServiceDays(start, end, r["hire_date"] as DateTime?, r["termination_date"] as DateTime?),
                AbsentDays = V(absDays), SettleDays = (int)V(settleDays),
                OtHours = V(otHours), OtAmount = Math.Round(V(otAmount), 2), Bonus = V(bonus),
                FixedDed = V(fixedDed), Loan = V(loans), Advance = V(advances), AbsenceDed = V(absDed),
            };
            // The penalty is the fixed amount plus penalty days valued at the full monthly basic ÷
            // 30; with 2 days and a basic of 3000, that adds 200.
            i.Penalty = Math.Round(V(penAmount) + V(penDays) * i.Basic / MonthDays, 2, MidpointRounding.AwayFromZero);
            var s = Compute(i);
            // Only fixed deductions go into other_deductions and total_deductions, while the run's
            // deduction total also adds loans, advances, penalties and absences.
            decimal ded = i.FixedDed;
            tBasic += s.Basic; tAllow += s.TotalAllow; tDed += ded + i.Loan + i.Advance + i.Penalty + i.AbsenceDed; tOt += i.OtAmount; tNet += s.Net;
            slips.Add($@"INSERT INTO payslips (payslip_code, payroll_run_id, emp_id, pay_period_id, basic_salary, housing_allowance, transport_allowance,
                    phone_allowance, other_allowances, total_allowances, overtime_hours, overtime_amount, bonus_amount, total_earnings,
                    loan_deduction, advance_deduction, penalty_deduction, absence_deduction, other_deductions, total_deductions, net_salary,
                    payment_method, bank_id, bank_account_no, payment_status, working_days, actual_working_days, absent_days, leave_days,
                    leave_settle_days, leave_settle_amount, dept_id, subsidiary_id, currency_code, company_id, created_date, Iding, pc_nm, is_deleted)
                VALUES (N'{Q(runCode + "-" + emp)}', {runId}, N'{Q(emp)}', {periodId}, {F(s.Basic)}, {F(s.Housing)}, {F(s.Transport)},
                    {F(s.Phone)}, {F(s.Other)}, {F(s.TotalAllow)}, {F(i.OtHours)}, {F(i.OtAmount)}, {F(i.Bonus)}, {F(s.Earnings)},
                    {F(i.Loan)}, {F(i.Advance)}, {F(i.Penalty)}, {F(i.AbsenceDed)}, {F(ded)}, {F(ded)}, {F(s.Net)},
                    {S(r["payment_method"])}, {(r["bank_id"] is DBNull ? "NULL" : Convert.ToInt32(r["bank_id"]).ToString(Inv))}, {S(r["bank_account_no"])}, N'Pending',
                    {MonthDays}, {s.PaidDays}, {F(i.AbsentDays)}, {F(V(leaveDays))},
                    {i.SettleDays}, {F(V(settleAmt))}, {(r["dept_id"] is DBNull ? "NULL" : Convert.ToInt32(r["dept_id"]).ToString(Inv))}, {S(r["subsidiary_id"])}, {S(r["currency_code"])},
                    {App.CompanyId}, GETDATE(), {who}, N'{pc}', 0)");
        }
        // The order matters: old slips are soft-deleted, then the header is inserted so runId can
        // resolve, then the slips, then the period status; ExecuteTransaction is given every
        // statement together.
        int count = slips.Count;
        var sql = new List<string> { $"UPDATE payslips SET is_deleted = 1 WHERE pay_period_id = {periodId} AND ISNULL(is_deleted, 0) = 0" };
        sql.Add($@"INSERT INTO payroll_runs (run_code, pay_period_id, run_date, total_employees, total_basic, total_allowances, total_deductions,
                    total_overtime, total_net, status, processed_by, company_id, created_by, created_date, Iding, pc_nm)
                VALUES (N'{runCode}', {periodId}, GETDATE(), {count}, {F(tBasic)}, {F(tAllow)}, {F(tDed)}, {F(tOt)}, {F(tNet)}, N'Processed',
                    {who}, {App.CompanyId}, {who}, GETDATE(), {who}, N'{pc}')");
        sql.AddRange(slips);
        sql.Add($"UPDATE pay_periods SET period_status = N'Processed', Iding = {who}, pc_nm = N'{pc}' WHERE code = {periodId}");
        DatabaseHelper.ExecuteTransaction(sql.ToArray());
        return count;
    }

    /// <summary>
    /// Each row gives a key from column 0, trimmed and matched case-insensitively, with an amount
    /// in column 1; repeated keys are added together and blank keys are skipped.
    /// </summary>
    private static Dictionary<string, decimal> Sums(string sql)
    {
        var d = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        foreach (DataRow r in DatabaseHelper.ExecuteQuery(sql).Rows)
        {
            string k = (r[0]?.ToString() ?? "").Trim();
            if (k.Length > 0) d[k] = (d.TryGetValue(k, out var v) ? v : 0m) + N(r[1]);
        }
        return d;
    }

    private static decimal N(object v) => v == null || v is DBNull ? 0m : Convert.ToDecimal(v, Inv);
    private static string D(DateTime d) => d.ToString("yyyy-MM-dd", Inv);
    /// <summary>
    /// Rounds to 2 decimals and formats with invariant culture so SQL always sees a dot; 12.50
    /// becomes "12.5".
    /// </summary>
    private static string F(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero).ToString("0.##", Inv);
    private static string Q(string s) => (s ?? "").Replace("'", "''");
    /// <summary>
    /// Blank or null values become the SQL literal NULL; other values are trimmed and written as
    /// N-quoted text with quotes doubled.
    /// </summary>
    private static string S(object v) => v == null || v is DBNull || v.ToString()!.Trim().Length == 0 ? "NULL" : "N'" + Q(v.ToString()!.Trim()) + "'";
}

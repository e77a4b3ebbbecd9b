using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll3;

/// <summary>
/// WHERP1 — payroll hand-off of a locked period to Next ERP.
///
/// When a payroll period is locked, a frozen snapshot of its payslips is written to
/// <c>erp_payroll_handoff</c> / <c>erp_payroll_handoff_line</c> for the ERP to pull.
/// The snapshot is never refreshed after lock; a reopen only moves the header to
/// <c>status = 'Reopened'</c>; the next lock writes a new <c>handoff_rev</c>.
///
/// Sync: every write is tracked with <c>TrackInsert</c> after the SQL transaction, with the
/// row's key columns included — <c>period_code</c> on the header and <c>period_code</c> +
/// <c>emp_code</c> on each line.
/// </summary>
internal static class ErpPayrollHandoff
{
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Currency code of the latest <c>regional_settings</c> row (by <c>Id DESC</c>), else the
    /// default <c>currencies</c> row; used when a payslip has no per-employee currency.
    /// </summary>
    internal static string DefaultCurrency()
    {
        // The o column makes regional_settings win over currencies. A blank or whitespace code is
        // turned into NULL and so falls through to the next source.
        var dt = DatabaseHelper.ExecuteQuery(@"
                SELECT TOP 1 x.c FROM (
                    SELECT a.c, 1 AS o FROM (SELECT TOP 1 NULLIF(LTRIM(RTRIM(currency_code)), N'') AS c FROM regional_settings ORDER BY Id DESC) a
                    UNION ALL
                    SELECT b.c, 2 AS o FROM (SELECT TOP 1 NULLIF(LTRIM(RTRIM(currency_code)), N'') AS c FROM currencies WHERE is_default = 1) b
                ) x WHERE x.c IS NOT NULL ORDER BY x.o");
        // Returns "" when neither source has a non-blank code.
        return dt.Rows.Count > 0 ? (dt.Rows[0][0]?.ToString() ?? "").Trim() : "";
    }

    /// <summary>One snapshot line: the payslip's component columns, rounded to 2 decimals.</summary>
    private sealed class Line
    {
        public string EmpCode = "", SubsidiaryId = "", ProjectCode = "", Currency = "";
        public int? DeptId, WorkLocationId;
        public decimal Basic, Housing, Transport, Phone, OtherAllow, FixedAllowOther, Overtime, Bonus,
                       TotalEarnings, FixedDed, LoanDed, AdvanceDed, PenaltyDed, Net;
    }

    // ------------------------------------------------------------------
    // Lock — write the snapshot from the ALREADY FROZEN payslips
    // ------------------------------------------------------------------
    public static int WriteOnLock(int periodId, SyncService? sync, bool ar)
    {
        var hdr = DatabaseHelper.ExecuteQuery(
            $"SELECT pay_year, pay_month FROM pay_periods WHERE code = {periodId}");
        if (hdr.Rows.Count == 0)
            throw new InvalidOperationException(ar
                ? $"الفترة {periodId} غير موجودة."
                : $"Period {periodId} was not found.");

        // A missing year or month is written as the SQL literal NULL, not as 0.
        var payYear  = hdr.Rows[0]["pay_year"]  != DBNull.Value ? Convert.ToInt32(hdr.Rows[0]["pay_year"]).ToString(Inv) : "NULL";
        var payMonth = hdr.Rows[0]["pay_month"] != DBNull.Value ? Convert.ToInt32(hdr.Rows[0]["pay_month"]).ToString(Inv) : "NULL";
        var defCur   = DefaultCurrency();

        // One live slip per employee, the latest by payslip_code / Id.
        // "Other fixed allowance" is the remainder of total_allowances after the named parts.
        var src = DatabaseHelper.ExecuteQuery($@"
                SELECT ps.emp_id,
                       COALESCE(NULLIF(ps.subsidiary_id, N''), e.subsidiary_id) AS sub_id,
                       COALESCE(ps.dept_id, e.dept_id) AS dept_id,
                       e.work_location_id,
                       wl.project_code,
                       COALESCE(NULLIF(ps.currency_code, N''), NULLIF(e.currency_code, N'')) AS cur,
                       ISNULL(ps.basic_salary, 0)        AS basic,
                       ISNULL(ps.housing_allowance, 0)   AS housing,
                       ISNULL(ps.transport_allowance, 0) AS transport,
                       ISNULL(ps.phone_allowance, 0)     AS phone,
                       ISNULL(ps.other_allowances, 0)    AS other_allow,
                       ISNULL(ps.total_allowances, 0)    AS total_allow,
                       ISNULL(ps.overtime_amount, 0)     AS ot,
                       ISNULL(ps.bonus_amount, 0)        AS bonus,
                       ISNULL(ps.total_earnings, 0)      AS earnings,
                       ISNULL(ps.total_deductions, 0)    AS fixed_ded,
                       ISNULL(ps.loan_deduction, 0)      AS loan_ded,
                       ISNULL(ps.advance_deduction, 0)   AS adv_ded,
                       ISNULL(ps.penalty_deduction, 0)   AS pen_ded,
                       ISNULL(ps.net_salary, 0)          AS net
                  FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                          FROM payslips p
                         WHERE p.pay_period_id = {periodId} AND ISNULL(p.is_deleted, 0) = 0) ps
                  LEFT JOIN employees e ON e.emp_code = ps.emp_id
                  LEFT JOIN work_locations wl ON wl.code = e.work_location_id
                 WHERE ps.rn = 1
                 ORDER BY ps.emp_id");

        var lines = new List<Line>();
        foreach (System.Data.DataRow r in src.Rows)
        {
            // A slip with a blank emp_id is skipped and never reaches the snapshot or the count.
            var ec = (r["emp_id"]?.ToString() ?? "").Trim();
            if (ec == "") continue;
            decimal housing   = D(r["housing"]),   transport = D(r["transport"]),
                    phone     = D(r["phone"]),      other     = D(r["other_allow"]);
            // When both the slip and the employee lack a currency, the default is used. The result
            // can still be empty if DefaultCurrency returns "".
            var cur = (r["cur"]?.ToString() ?? "").Trim();
            lines.Add(new Line
            {
                EmpCode = ec,
                SubsidiaryId = (r["sub_id"]?.ToString() ?? "").Trim(),
                DeptId = r["dept_id"] != DBNull.Value ? Convert.ToInt32(r["dept_id"]) : (int?)null,
                WorkLocationId = r["work_location_id"] != DBNull.Value ? Convert.ToInt32(r["work_location_id"]) : (int?)null,
                ProjectCode = (r["project_code"]?.ToString() ?? "").Trim(),
                Currency = cur != "" ? cur : defCur,
                Basic        = R(D(r["basic"])),
                Housing      = R(housing),
                Transport    = R(transport),
                Phone        = R(phone),
                OtherAllow   = R(other),
                FixedAllowOther = R(D(r["total_allow"]) - (housing + transport + phone + other)),
                Overtime     = R(D(r["ot"])),
                Bonus        = R(D(r["bonus"])),
                TotalEarnings= R(D(r["earnings"])),
                FixedDed     = R(D(r["fixed_ded"])),
                LoanDed      = R(D(r["loan_ded"])),
                AdvanceDed   = R(D(r["adv_ded"])),
                PenaltyDed   = R(D(r["pen_ded"])),
                Net          = R(D(r["net"])),
            });
        }

        // This throws before any statement is built, so a period with no usable payslips writes
        // nothing.
        if (lines.Count == 0)
            throw new InvalidOperationException(ar
                ? "لا توجد كشوف رواتب لهذه الفترة، فلا يمكن إنشاء لقطة التسليم إلى نكست ERP."
                : "There are no payslips for this period, so the Next ERP hand-off snapshot cannot be created.");

        // Deterministic order → same data ⇒ same sig.
        lines = lines.OrderBy(l => l.EmpCode, StringComparer.Ordinal).ToList();
        // The signature depends on the ordinal sort above. The same payslips in a different order
        // would give a different hash.
        var sig = ComputeSig(periodId, lines);

        // Totals are summed from the already rounded line values, so the header always equals the
        // sum of the stored lines.
        decimal totalGross = lines.Sum(l => l.TotalEarnings);
        decimal totalNet   = lines.Sum(l => l.Net);
        // Deductions here are the four line columns added together. For example, 100 + 50 + 25 + 0
        // gives 175.00.
        decimal totalDeds  = lines.Sum(l => l.FixedDed + l.LoanDed + l.AdvanceDed + l.PenaltyDed);

        // A mixed-currency period stores MULTI on the header; the lines carry their own currency.
        var curs = lines.Select(l => l.Currency).Where(c => c != "").Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // One distinct code goes to the header as is. No codes falls back to the default, and two
        // or more give MULTI. Codes that differ only in case count as one, and the first in
        // emp_code order is kept.
        var currency = curs.Count == 1 ? curs[0] : (curs.Count == 0 ? defCur : "MULTI");

        // Revision only moves forward: MAX + 1 keeps it strictly greater.
        var curMaxRev = DatabaseHelper.ExecuteScalar<int>(
            $"SELECT ISNULL(MAX(handoff_rev), 0) FROM erp_payroll_handoff WHERE period_code = {periodId}");

        // Lines already stored for this period — tracked below too, so the ones this lock
        // leaves out are sent as soft-deleted.
        var existing = new List<string>();
        // This query has no is_deleted filter, so lines soft-deleted by earlier locks are also
        // collected and tracked again on every relock.
        foreach (System.Data.DataRow er in DatabaseHelper.ExecuteQuery(
            $"SELECT DISTINCT emp_code FROM erp_payroll_handoff_line WHERE period_code = {periodId}").Rows)
        {
            var ec0 = (er[0]?.ToString() ?? "").Trim();
            if (ec0 != "") existing.Add(ec0);
        }

        // Local machine time is used, in a fixed culture-independent format.
        var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv);
        var pc  = Q(System.Environment.MachineName);
        var uName = Q(App.UserName ?? "");
        // The first lock of a period gets 1. If revisions 1 and 2 exist, the relock writes 3.
        int newRev = curMaxRev + 1;

        // The header uses an explicit IF EXISTS/ELSE upsert.
        var stmts = new List<string>
        {
            $@"IF EXISTS (SELECT 1 FROM erp_payroll_handoff WHERE period_code = {periodId})
                       UPDATE erp_payroll_handoff SET
                           pay_year = {payYear}, pay_month = {payMonth}, emp_count = {lines.Count},
                           total_gross = {F(totalGross)}, total_net = {F(totalNet)}, total_deductions_all = {F(totalDeds)},
                           currency_code = {S(currency)}, sig = N'{sig}', handoff_rev = {newRev},
                           locked_at = '{now}', locked_by = {App.UserCode}, locked_by_name = N'{uName}',
                           reopened_at = NULL, reopened_by = NULL, status = N'Closed', is_deleted = 0,
                           company_id = {App.CompanyId}, pc_nm = N'{pc}'
                        WHERE period_code = {periodId}
                   ELSE
                       INSERT INTO erp_payroll_handoff
                           (period_code, pay_year, pay_month, emp_count, total_gross, total_net, total_deductions_all,
                            currency_code, sig, handoff_rev, locked_at, locked_by, locked_by_name, status, is_deleted, company_id, pc_nm)
                       VALUES ({periodId}, {payYear}, {payMonth}, {lines.Count}, {F(totalGross)}, {F(totalNet)}, {F(totalDeds)},
                               {S(currency)}, N'{sig}', {newRev}, '{now}', {App.UserCode}, N'{uName}', N'Closed', 0, {App.CompanyId}, N'{pc}')",
            // A relock is a full new snapshot: soft-delete every line first, then upsert the
            // current ones back to is_deleted = 0.
            $"UPDATE erp_payroll_handoff_line SET is_deleted = 1 WHERE period_code = {periodId}"
        };

        foreach (var l in lines)
        {
            var ec = Q(l.EmpCode);
            // Every column is rewritten on an existing row as well, so a row soft-deleted by an
            // earlier lock gets its current values back when the relock re-adds it.
            var setCols = $"subsidiary_id = {S(l.SubsidiaryId)}, dept_id = {N(l.DeptId)}, work_location_id = {N(l.WorkLocationId)}, " +
                          $"project_code = {S(l.ProjectCode)}, currency_code = {S(l.Currency)}, " +
                          $"basic = {F(l.Basic)}, housing = {F(l.Housing)}, transport = {F(l.Transport)}, phone = {F(l.Phone)}, " +
                          $"other_allowances = {F(l.OtherAllow)}, fixed_allow_other = {F(l.FixedAllowOther)}, " +
                          $"overtime_amount = {F(l.Overtime)}, bonus_amount = {F(l.Bonus)}, total_earnings = {F(l.TotalEarnings)}, " +
                          $"fixed_deductions = {F(l.FixedDed)}, loan_deduction = {F(l.LoanDed)}, advance_deduction = {F(l.AdvanceDed)}, " +
                          $"penalty_deduction = {F(l.PenaltyDed)}, net_salary = {F(l.Net)}, is_deleted = 0, company_id = {App.CompanyId}";
            stmts.Add(
                $@"IF EXISTS (SELECT 1 FROM erp_payroll_handoff_line WHERE period_code = {periodId} AND emp_code = N'{ec}')
                       UPDATE erp_payroll_handoff_line SET {setCols}
                        WHERE period_code = {periodId} AND emp_code = N'{ec}'
                   ELSE
                       INSERT INTO erp_payroll_handoff_line
                           (period_code, emp_code, subsidiary_id, dept_id, work_location_id, project_code, currency_code,
                            basic, housing, transport, phone, other_allowances, fixed_allow_other, overtime_amount, bonus_amount,
                            total_earnings, fixed_deductions, loan_deduction, advance_deduction, penalty_deduction, net_salary,
                            is_deleted, company_id)
                       VALUES ({periodId}, N'{ec}', {S(l.SubsidiaryId)}, {N(l.DeptId)}, {N(l.WorkLocationId)}, {S(l.ProjectCode)}, {S(l.Currency)},
                               {F(l.Basic)}, {F(l.Housing)}, {F(l.Transport)}, {F(l.Phone)}, {F(l.OtherAllow)}, {F(l.FixedAllowOther)},
                               {F(l.Overtime)}, {F(l.Bonus)}, {F(l.TotalEarnings)}, {F(l.FixedDed)}, {F(l.LoanDed)}, {F(l.AdvanceDed)},
                               {F(l.PenaltyDed)}, {F(l.Net)}, 0, {App.CompanyId})");
        }

        // Statement order matters. The header comes first, then the blanket soft-delete, then the
        // per-line upserts. If the soft-delete ran after the upserts, every current line would end
        // up with is_deleted = 1. All statements share one transaction, so a failure leaves the
        // previous snapshot as it was.
        try { DatabaseHelper.ExecuteTransaction(stmts.ToArray()); }
        catch (Exception ex)
        {
            // The transaction did not commit, so the message states that nothing was locked. The
            // inner exception is kept.
            throw new InvalidOperationException(
                (ar ? "تعذّر حفظ لقطة التسليم إلى نكست ERP، ولم يُقفل شىء: "
                    : "Could not save the Next ERP hand-off snapshot; nothing was locked: ") + ex.Message, ex);
        }

        // Track the header and every line outside the transaction, key columns included.
        if (sync is not null)
        {
            // Rows are tracked by id 0 with their key columns, so the sync side has to locate them
            // by period_code (and emp_code).
            sync.TrackInsert("erp_payroll_handoff", 0, new Dictionary<string, object?>
            {
                ["period_code"] = periodId
            });
            // Lines dropped from this snapshot are tracked as well, so their soft-delete is
            // carried to the server.
            foreach (var ec in existing.Concat(lines.Select(l => l.EmpCode)).Distinct(StringComparer.OrdinalIgnoreCase))
                sync.TrackInsert("erp_payroll_handoff_line", 0, new Dictionary<string, object?>
                {
                    ["period_code"] = periodId,
                    ["emp_code"] = ec
                });
        }

        // The return value is never 0, because an empty snapshot throws earlier.
        return lines.Count;
    }

    /// <summary>Fingerprint: ordered emp_code + the money columns only. Decimals are formatted
    /// via <c>ToString("0.00", Inv)</c> so the result does not depend on the UI culture;
    /// the SHA-256 hash is returned as lowercase hex.</summary>
    private static string ComputeSig(int periodId, List<Line> ordered)
    {
        var sb = new StringBuilder();
        // The period id is part of the hashed text, so identical lines in two periods get
        // different signatures.
        sb.Append("WHERP1|").Append(periodId.ToString(Inv)).Append('\n');
        foreach (var l in ordered)
        {
            sb.Append(l.EmpCode);
            // Only emp_code and the money columns feed the hash. A change of subsidiary,
            // department, project or currency alone leaves sig unchanged.
            foreach (var v in new[] { l.Basic, l.Housing, l.Transport, l.Phone, l.OtherAllow, l.FixedAllowOther,
                                      l.Overtime, l.Bonus, l.TotalEarnings, l.FixedDed, l.LoanDed, l.AdvanceDed, l.PenaltyDed, l.Net })
                sb.Append('|').Append(v.ToString("0.00", Inv));
            sb.Append('\n');
        }
        // The SHA-256 digest is written as 64 lowercase hex characters.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString()))).ToLowerInvariant();
    }

    // ------------------------------------------------------------------
    // Reopen — mark the snapshot superseded (sticky; never cleared until a relock)
    // ------------------------------------------------------------------
    public static int MarkReopened(int periodId, SyncService? sync)
    {
        var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv);
        // A header that is already Reopened or soft-deleted is left alone, so reopened_at keeps
        // the first reopen time. The return value is 0 when there is no live header or it is
        // already reopened.
        int n = DatabaseHelper.ExecuteNonQuery(
            $@"UPDATE erp_payroll_handoff SET
                    status = N'Reopened', reopened_at = '{now}', reopened_by = {App.UserCode},
                    pc_nm = N'{Q(System.Environment.MachineName)}'
                 WHERE period_code = {periodId} AND ISNULL(status, N'') <> N'Reopened' AND ISNULL(is_deleted, 0) = 0");
        // Sync is only queued when a row actually changed, so a repeated reopen sends nothing.
        if (n > 0)
            sync?.TrackInsert("erp_payroll_handoff", 0, new Dictionary<string, object?> { ["period_code"] = periodId });
        // Lines are deliberately NOT stamped individually: the header status covers the whole
        // snapshot, and the next lock rewrites every line anyway.
        return n;
    }

    // ------------------------------------------------------------------
    // tiny helpers
    // ------------------------------------------------------------------
    private static decimal D(object? o) => o == null || o == DBNull.Value ? 0m : Convert.ToDecimal(o, Inv);
    /// <summary>
    /// Midpoints round away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35, where
    /// banker's rounding would give 2.34.
    /// </summary>
    private static decimal R(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
    /// <summary>
    /// The invariant culture keeps a dot as the decimal separator in the SQL text whatever the UI
    /// culture is. For example, 1234.5 is written as 1234.50.
    /// </summary>
    private static string F(decimal v) => v.ToString("0.00", Inv);
    private static string N(int? v) => v.HasValue ? v.Value.ToString(Inv) : "NULL";
    /// <summary>
    /// Each single quote is doubled so it stays inside the surrounding N'...' literal.
    /// </summary>
    private static string Q(string s) => (s ?? "").Replace("'", "''");
    /// <summary>
    /// Null, empty or whitespace-only values are written as SQL NULL. Other values are trimmed and
    /// quoted as N'...'.
    /// </summary>
    private static string S(string? s) => string.IsNullOrWhiteSpace(s) ? "NULL" : "N'" + Q(s.Trim()) + "'";
}

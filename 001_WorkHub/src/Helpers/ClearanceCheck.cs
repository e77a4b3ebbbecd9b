/*
 * Lists what an employee still owes or holds before final clearance by running three queries, for
 * assets, loans and salary advances, filtered by employee id. Each matching row becomes an
 * OutstandingItem in one ClearanceResult, which also keeps a count per category and a running
 * monetary total. A failed query is rethrown, so the caller gets either a full result or an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Helpers;

/// <summary>
/// فحص المستحقات على الموظف (العهد، السلف المالية، الـ سلف الراتب)
/// قبل منح إذن صرف نهائي للموظف المستقيل أو المنهي خدماته.
/// </summary>
public static class ClearanceCheck
{
    /// <summary>
    /// One outstanding row for display. In Check, Amount is preformatted text and stays empty for
    /// assets, and Date is set only for assets.
    /// </summary>
    public class OutstandingItem
    {
        public string     Category   { get; set; } = "";   // Asset, Loan, Advance
        public string     CategoryAr { get; set; } = "";
        public string     CategoryEn { get; set; } = "";
        public string     Code       { get; set; } = "";
        public string     Description{ get; set; } = "";
        public string     Amount     { get; set; } = "";
        public DateTime?  Date       { get; set; }
    }

    /// <summary>
    /// Check fills the three counts and the total alongside Items; they are not recomputed from
    /// Items.
    /// </summary>
    public class ClearanceResult
    {
        /// <summary>لا مستحقات</summary>
        public bool IsClear => Items.Count == 0;

        public List<OutstandingItem> Items { get; } = new();

        public int AssetsCount  { get; set; }
        public int LoansCount   { get; set; }
        public int AdvancesCount{ get; set; }
        /// <summary>
        /// Sum of remaining loan and advance balances only; an employee holding just assets has
        /// items but a total of zero.
        /// </summary>
        public decimal TotalOutstandingAmount { get; set; }
    }

    /// <summary>
    /// يفحص الموظف بحثاً عن أي عهد أو سلف مالية أو سلف راتب نشطة.
    /// </summary>
    public static ClearanceResult Check(string empId)
    {
        var result = new ClearanceResult();
        // A blank or missing id skips all queries and returns an empty result, which reports
        // IsClear as true.
        if (string.IsNullOrWhiteSpace(empId)) return result;

        // Doubling single quotes keeps the id inside the N'...' literal of each query, e.g. O'Neil
        // becomes O''Neil.
        string escaped = empId.Replace("'", "''");

        // ── العهد النشطة (لم تُرجع بعد) ──
        try
        {
            // An asset is listed if it has no return date or its status is InCustody, and a null
            // status reads as InCustody, so a returned asset with a null status still appears.
            var rows = DatabaseHelper.ExecuteQuery($@"
                    SELECT asset_code, asset_name, asset_type, assigned_date
                    FROM employee_assets
                    WHERE emp_id = N'{escaped}'
                      AND (returned_date IS NULL OR ISNULL(status,'InCustody') = 'InCustody')");

            foreach (DataRow r in rows.Rows)
            {
                result.Items.Add(new OutstandingItem
                {
                    Category    = "Asset",
                    CategoryAr  = "عُهدة",
                    CategoryEn  = "Asset",
                    Code        = r["asset_code"]?.ToString() ?? "",
                    Description = $"{r["asset_name"]} ({r["asset_type"]})",
                    Date        = r["assigned_date"] != DBNull.Value ? Convert.ToDateTime(r["assigned_date"]) : null
                });
                result.AssetsCount++;
            }
        }
        catch { throw; }

        // ── السلف المالية النشطة (الرصيد > 0 و الحالة ليست Closed) ──
        try
        {
            // A null status reads as Active and a null balance as zero, so a loan is listed only
            // when it is not Closed and has a positive balance.
            var rows = DatabaseHelper.ExecuteQuery($@"
                    SELECT loan_code, loan_type, loan_amount, remaining_amount,
                           paid_installments, installments
                    FROM loans
                    WHERE emp_id = N'{escaped}'
                      AND ISNULL(status,'Active') <> 'Closed'
                      AND ISNULL(remaining_amount, 0) > 0");

            foreach (DataRow r in rows.Rows)
            {
                decimal remaining = r["remaining_amount"] != DBNull.Value ? Convert.ToDecimal(r["remaining_amount"]) : 0;
                string loanType  = r["loan_type"]?.ToString() ?? "";
                string paid      = r["paid_installments"]?.ToString() ?? "0";
                string total     = r["installments"]?.ToString() ?? "0";

                // With type X and 3 of 12 installments paid, Description is "X — 3/12"; Amount
                // uses N2 in the current culture, e.g. 1234.5 becomes "1,234.50".
                result.Items.Add(new OutstandingItem
                {
                    Category    = "Loan",
                    CategoryAr  = "سُلفة",
                    CategoryEn  = "Loan",
                    Code        = r["loan_code"]?.ToString() ?? "",
                    Description = $"{loanType} — {paid}/{total}",
                    Amount      = remaining.ToString("N2")
                });
                result.LoansCount++;
                result.TotalOutstandingAmount += remaining;
            }
        }
        catch { throw; }

        // ── سلف الراتب النشطة (الرصيد > 0 و الحالة ليست Paid) ──
        try
        {
            // A null status reads as Pending, so an advance is listed while its balance is
            // positive and its status is not Paid.
            var rows = DatabaseHelper.ExecuteQuery($@"
                    SELECT advance_code, amount, remaining_amount, status, paid_date
                    FROM salary_advances
                    WHERE emp_id = N'{escaped}'
                      AND ISNULL(remaining_amount, 0) > 0
                      AND ISNULL(status,'Pending') <> 'Paid'");

            foreach (DataRow r in rows.Rows)
            {
                decimal remaining = r["remaining_amount"] != DBNull.Value ? Convert.ToDecimal(r["remaining_amount"]) : 0;
                string code     = r["advance_code"]?.ToString() ?? "";
                string status   = r["status"]?.ToString() ?? "";

                result.Items.Add(new OutstandingItem
                {
                    Category    = "Advance",
                    CategoryAr  = "سلفة راتب",
                    CategoryEn  = "Salary Advance",
                    Code        = code,
                    Description = status,
                    Amount      = remaining.ToString("N2")
                });
                result.AdvancesCount++;
                result.TotalOutstandingAmount += remaining;
            }
        }
        catch { throw; }

        // Example: a loan with 500 left and an advance with 250 left give LoansCount 1,
        // AdvancesCount 1 and a total of 750.
        return result;
    }
}

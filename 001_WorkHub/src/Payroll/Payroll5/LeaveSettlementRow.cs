using System;

namespace Work_Hub.Payroll.Payroll5
{
    // ── Row DTO ───────────────────────────────────────────────────────────────
    public class LeaveSettlementRow
    {
        public int       Id                { get; set; }
        public string    emp_code          { get; set; } = "";
        public string    emp_name          { get; set; } = "";
        // Read-only display label for the Status pill. Maps the stored
        // status (Draft|Approved|Paid|Cancelled) to the bilingual text
        // the UI shows. Any other value shows a dash.
        public string status_text => status switch
        {
            "Draft"     => App.Language != 0 ? "📝 Draft"     : "📝 مسودة",
            "Approved"  => App.Language != 0 ? "✓ Approved"  : "✓ معتمد",
            "Paid"      => App.Language != 0 ? "💰 Paid"      : "💰 مدفوع",
            "Cancelled" => App.Language != 0 ? "⊘ Cancelled" : "⊘ أُلغى اعتمادها",
            _           => "—",
        };
        public string    status            { get; set; } = "";
        public DateTime? join_date         { get; set; }
        public DateTime? last_leave_returned { get; set; }
        public DateTime? last_working_date { get; set; }
        public DateTime? expected_return_date { get; set; }
        public int       service_days_in_period { get; set; }
        public int       emergency_days         { get; set; }
        public int       unaccrued_days         { get; set; }
        public decimal   basic_salary       { get; set; }
        public decimal   total_allowances   { get; set; }
        public decimal   gross_salary       { get; set; }
        public int       salary_days        { get; set; }
        public int       month_days         { get; set; }
        public decimal   salary_dues        { get; set; }
        public decimal   ot_not_hours       { get; set; }
        public decimal   ot_not_amount      { get; set; }
        public decimal   ot_fri_hours       { get; set; }
        public decimal   ot_fri_amount      { get; set; }
        public decimal   ot_total_amount    => ot_not_amount + ot_fri_amount;
        public decimal   adjustment_amount  { get; set; }
        public string    adjustment_reason  { get; set; } = "";
        public decimal   accrued_leave_days { get; set; }
        public decimal   accrued_leave_amount { get; set; }
        public int       leave_days_per_year { get; set; } = 21;
        public double    leave_days_override { get; set; } = 0;

        // Requested-leave figures: the days the worker asks for and the
        // days approved now. When the request is capped, the days not
        // paid remain as leave balance.
        public decimal   requested_days             { get; set; } = 0;
        public decimal   approved_leave_days        { get; set; } = 0;
        public bool      requested_days_edited      { get; set; } = false;
        public bool      requested_capped           { get; set; } = false;
        public decimal   paid_leave_days            { get; set; } = 0;
        public decimal   remaining_leave_days       => requested_capped ? Math.Round(accrued_leave_days - paid_leave_days, 2) : 0m;
        public DateTime? leave_start                { get; set; }
        public DateTime? leave_end                  { get; set; }

        // Whether the employee's payroll for the month is already paid.
        public bool      payroll_paid      { get; set; } = false;
        public decimal   deductions        { get; set; }
        public string    deduction_reason  { get; set; } = "";
        public decimal   total_dues        { get; set; }
        public decimal   net_settlement    { get; set; }
        public string    note              { get; set; } = "";

        // Country whose labour law applies to the row.
        public string    law_country        { get; set; } = "QA";

        // Leave-request linkage: code, type and the number of days the
        // worker requested.
        public string    leave_request_code { get; set; } = "";
        public string    leave_type_name    { get; set; } = "";
        public decimal   leave_request_days { get; set; }
    }
}

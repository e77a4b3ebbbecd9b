/*
 * Holds one end-of-service settlement record as plain settable properties, and computes only two
 * values on read: salary_dues_total and status_text. Stored amounts such as eos_amount and
 * net_settlement keep whatever the caller assigns. String properties start empty and
 * leave_segments starts as an empty list, so readers need no null checks unless a caller assigns
 * null.
 */
using System;
using System.Collections.Generic;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll5
{
    public class EndOfServiceRow
    {
        public int Id { get; set; }
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        /// <summary>
        /// The dates are nullable, so an unset join or end date stays null rather than becoming
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? join_date { get; set; }
        public DateTime? end_date { get; set; }
        public double years_num { get; set; }
        public double service_days { get; set; }
        public double eos_rate { get; set; }
        public DateTime? calc_end { get; set; }
        public decimal last_salary { get; set; }
        public decimal eos_amount { get; set; }
        public string service_years { get; set; } = "";
        public double? eos_days_override { get; set; }
        public string eligibility { get; set; } = "";
        public string termination_type { get; set; } = "";
        public string termination_reason { get; set; } = "";
        public string note { get; set; } = "";

        public string law_reference { get; set; } = "";
        public decimal eos_advance_taken { get; set; }
        public double leave_days_override { get; set; }
        public decimal ot_not_hours { get; set; }
        public decimal ot_not_amount { get; set; }
        public decimal ot_fri_hours { get; set; }
        public decimal ot_fri_amount { get; set; }
        public int unpaid_leave_days { get; set; }
        public decimal leave_balance_days { get; set; }
        public decimal leave_encashment { get; set; }
        public decimal notice_pay { get; set; }
        public decimal deductions { get; set; }
        public string deductions_detail { get; set; } = "";
        public decimal net_settlement { get; set; }
        public string status { get; set; } = "";

        // Detail fields for print parity with salary voucher
        public decimal gross_salary { get; set; }
        public decimal total_allowances { get; set; }
        public int salary_days { get; set; }
        public int month_days { get; set; }

        // Salary-Dues for the final month
        public decimal salary_dues { get; set; }
        /// <summary>
        /// Recomputed from the three stored amounts on every read, so it cannot go stale; for
        /// example 1000 + 150 + 50 gives 1150.
        /// </summary>
        public decimal salary_dues_total => salary_dues + ot_not_amount + ot_fri_amount;

        // Leave summary
        public decimal accrued_leave_days_total { get; set; }
        public decimal accrued_leave_amount { get; set; }
        public DateTime? last_leave_returned { get; set; }
        public double open_leave_days { get; set; }
        // Year-by-year leave entitlement
        public List<Services.EOSCalculator.LeaveTierSegment> leave_segments { get; set; } = new();
        /// <summary>
        /// Stays 21 unless the caller that fills the row sets another value.
        /// </summary>
        public int leave_days_per_year { get; set; } = 21;
        public decimal over_vacation_days { get; set; }
        public decimal emergency_days { get; set; }
        public decimal unaccrued_days { get; set; }

        /// <summary>
        /// Only the exact, case-sensitive strings Draft, Approved and Paid get a label, in Arabic
        /// when App.Language is 0 and in English for any other value. Every other status, including
        /// the empty default, shows a dash.
        /// </summary>
        public string status_text => status switch
        {
            "Draft"    => App.Language == 0 ? "📝 مسودة" : "📝 Draft",
            "Approved" => App.Language == 0 ? "✓ معتمد"  : "✓ Approved",
            "Paid"     => App.Language == 0 ? "💰 مدفوع"  : "💰 Paid",
            _          => "—"
        };
    }
}

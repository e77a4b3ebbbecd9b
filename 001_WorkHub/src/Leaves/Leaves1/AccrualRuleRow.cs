/*
 * A plain mutable record of one accrual rule: typed numeric and boolean fields, then a block of
 * string fields, with no behaviour or validation of its own.
 */
namespace Work_Hub.Leaves.Leaves1
{
    public class AccrualRuleRow
    {
        /// <summary>
        /// The int, decimal and bool properties have no initializers, so a new row holds zeros and
        /// false until each is set.
        /// </summary>
        public int Id                       { get; set; }
        public int leave_type_id            { get; set; }
        public int policy_id                { get; set; }
        public int job_grade_id             { get; set; }
        public int from_service_years       { get; set; }
        public int to_service_years         { get; set; }
        /// <summary>
        /// Decimal keeps day counts such as 1.5 exact in base ten, with none of the binary rounding
        /// a double would add.
        /// </summary>
        public decimal days_per_period      { get; set; }
        public decimal max_accumulation     { get; set; }
        public bool is_prorated             { get; set; }
        public bool round_up                { get; set; }
        public bool is_active               { get; set; }

        /// <summary>
        /// Every string property starts as an empty string rather than null, so a fresh row can be
        /// read without null checks.
        /// </summary>
        public string code                  { get; set; } = "";
        public string rule_name             { get; set; } = "";
        public string leave_type_name       { get; set; } = "";
        public string grade_name            { get; set; } = "";
        public string from_years            { get; set; } = "";
        public string to_years              { get; set; } = "";
        public string accrual_days          { get; set; } = "";
        public string method_display        { get; set; } = "";
        public string prorate_icon          { get; set; } = "";
        public string active_icon           { get; set; } = "";
        public string aname                 { get; set; } = "";
        public string ename                 { get; set; } = "";
        public string calc_method           { get; set; } = "";
        public string frequency             { get; set; } = "";
        public string accrual_start         { get; set; } = "";
    }
}

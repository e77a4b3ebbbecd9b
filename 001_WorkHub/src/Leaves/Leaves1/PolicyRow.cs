/*
 * Holds one leave policy as shown in the grid and edited in the form. LoadData fills the display
 * strings and icons together with the raw column values that FillForm copies back into the inputs.
 */
namespace Work_Hub.Leaves.Leaves1
{
    public class PolicyRow
    {
        /// <summary>
        /// Database row Id, used only for sync calls; updates and deletes find the row by code.
        /// </summary>
        public int     Id                  { get; set; }
        public string  code                { get; set; } = "";
        public string  policy_name         { get; set; } = "";
        /// <summary>
        /// Holds a leave type code, or 0.
        /// </summary>
        public int     leave_type_id       { get; set; }
        public string  leave_type_name     { get; set; } = "";
        public decimal annual_entitlement  { get; set; }
        public string  entitlement_display { get; set; } = "";
        public string  accrual_method      { get; set; } = "";
        public string  accrual_frequency   { get; set; } = "";
        public string  accrual_display     { get; set; } = "";
        public bool    probation_allowed   { get; set; }
        public decimal carry_forward_max   { get; set; }
        public bool    encashment_allowed  { get; set; }
        public string  encash_icon         { get; set; } = "";
        public decimal encashment_max_days { get; set; }
        public int     min_service_months  { get; set; }
        public bool    is_active           { get; set; }
        public string  active_icon         { get; set; } = "";
        public string? aname { get; set; } = "";
        public string? ename { get; set; } = "";
        public string? notes { get; set; } = "";
    }
}

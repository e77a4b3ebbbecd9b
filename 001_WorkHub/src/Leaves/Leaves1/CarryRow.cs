/*
 * Holds one row of leave-type settings as plain settable properties with no logic of its own.
 * Several raw values sit beside a string field for showing them, and nothing here keeps each pair
 * in step.
 */
using System.Windows;
using System.Windows.Controls;
namespace Work_Hub.Leaves.Leaves1 {
    public class CarryRow {
        public int      Id                  { get; set; }
        public int      leave_type_id       { get; set; }
        /// <summary>
        /// Each string property starts as an empty string, so a new row reads "" rather than null
        /// until assigned.
        /// </summary>
        public string   leave_type_name     { get; set; } = "";
        public bool     is_allowed          { get; set; }
        /// <summary>
        /// This is not derived from is_allowed; a caller changing one must set the other.
        /// </summary>
        public string   allowed_icon        { get; set; } = "";
        public decimal  max_days            { get; set; }
        public string   max_display         { get; set; } = "";
        public int      expiry_months       { get; set; }
        public string   expiry_display      { get; set; } = "";
        public decimal  cap_pct             { get; set; }
        public int      year                { get; set; }
        /// <summary>
        /// This is held apart from the numeric year above and is not computed from it.
        /// </summary>
        public string   apply_year          { get; set; } = "";
        public bool     auto_process        { get; set; }
        public bool     notify_emp          { get; set; }
        public bool     notify_hr           { get; set; }
        public bool     is_active           { get; set; }
        public string   active_icon         { get; set; } = "";
        public string   carry_method        { get; set; } = "";
        public string   notes               { get; set; } = "";
    }
}

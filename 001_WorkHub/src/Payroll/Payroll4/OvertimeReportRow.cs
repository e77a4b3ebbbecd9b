/*
 * Carries one overtime report row as settable properties, pairing raw numbers and dates with
 * separate text fields, and holds no logic.
 */
using System;

namespace Work_Hub.Payroll.Payroll4
{
    public class OvertimeReportRow
    {
        public int          Id             { get; set; }
        public int          dept_id        { get; set; }
        public DateTime     ot_date        { get; set; }
        /// <summary>
        /// Decimal keeps hours, rates and amounts exact in base ten.
        /// </summary>
        public decimal      total_hours    { get; set; }
        public decimal      multiplier     { get; set; }
        public decimal      hourly_rate    { get; set; }
        public decimal      ot_amount      { get; set; }
        public bool         applied_to_payroll { get; set; }

        /// <summary>
        /// Text properties start empty, so a new row has no null text unless null is assigned.
        /// </summary>
        public string emp_code        { get; set; } = "";
        public string emp_name        { get; set; } = "";
        public string dept_name       { get; set; } = "";
        public string ot_date_display { get; set; } = "";
        public string ot_type         { get; set; } = "";
        public string status          { get; set; } = "";
        public string status_display  { get; set; } = "";
        public string applied_icon    { get; set; } = "";
        public string reason          { get; set; } = "";
    }
}

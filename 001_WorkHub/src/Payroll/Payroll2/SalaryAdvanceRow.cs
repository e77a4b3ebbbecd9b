/*
 * Holds one salary advance record as plain settable properties, with its status carried three
 * ways: a raw code, display text and a WPF brush pair.
 */
using System;

namespace Work_Hub.Payroll.Payroll2
{
    public class SalaryAdvanceRow
    {
        public int     Id                 { get; set; }
        /// <summary>
        /// The text fields start empty rather than null, though null can still be assigned.
        /// </summary>
        public string? emp_id             { get; set; } = "";
        public string? emp_code           { get; set; } = "";
        public string? emp_name           { get; set; } = "";
        public string? advance_code       { get; set; } = "";
        public decimal amount             { get; set; }
        public DateTime? request_date     { get; set; }
        public string? reason             { get; set; } = "";
        public string? repayment_method     { get; set; } = "";
        public int     installments         { get; set; }
        /// <summary>
        /// This class does nothing to keep this text in step with the numeric installments count.
        /// </summary>
        public string? installments_display { get; set; } = "";
        public decimal installment_amount   { get; set; }
        public decimal remaining_amount     { get; set; }
        public string? status             { get; set; } = "";
        public string? status_display     { get; set; } = "";
        /// <summary>
        /// Starts as gray; the shared Brushes instances are frozen, so assign a new brush rather
        /// than changing this one's Color.
        /// </summary>
        public System.Windows.Media.SolidColorBrush? status_bg { get; set; }
            = System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush? status_fg { get; set; }
            = System.Windows.Media.Brushes.White;
    }
}

/*
 * Holds one loan for display: raw amounts and installment counts sit beside ready-made text and
 * brush properties for the status column. Every member is a settable property; strings default to
 * empty.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Payroll.Payroll2
{
    public class LoanRow
    {
        public int Id { get; set; }
        public string emp_id { get; set; } = "";
        public string emp_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string loan_code { get; set; } = "";
        public string loan_type { get; set; } = "";
        public decimal loan_amount { get; set; }
        public decimal installment_amount { get; set; }
        public int installments { get; set; }
        public int paid_installments { get; set; }
        public decimal remaining_amount { get; set; }
        public string paid_display { get; set; } = "";
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        /// <summary>
        /// Until a status colour is assigned, the defaults show white text on a gray background.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
    }

}

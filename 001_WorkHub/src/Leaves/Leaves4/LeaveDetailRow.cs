/*
 * Holds one leave request as plain settable fields and derives display strings from them. String
 * fields start empty and the status brush starts gray, so an unfilled row shows blanks rather than
 * nulls. The read-only text properties are recomputed from the date and day fields on each read.
 */
using System;
using System.Windows.Media;

namespace Work_Hub.Leaves.Leaves4
{
    /// <summary>
    /// Row data for one leave request.
    /// </summary>
    public class LeaveDetailRow
    {
        public string Code { get; set; } = "";
        public string EmpCode { get; set; } = "";
        public string EmpNo { get; set; } = "";
        public string Name { get; set; } = "";
        public string Dept { get; set; } = "";
        public string Job { get; set; } = "";
        public string PayCat { get; set; } = "";
        public string Project { get; set; } = "";
        public string Location { get; set; } = "";
        public string LeaveType { get; set; } = "";

        public DateTime? Depart { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public decimal Days { get; set; }
        public DateTime? ExpReturn { get; set; }
        public DateTime? ActReturn { get; set; }

        public string StatusKey { get; set; } = "";
        public string StatusText { get; set; } = "";
        public SolidColorBrush StatusBrush { get; set; } = Brushes.Gray;
        public string ApprovalText { get; set; } = "";
        public string Notes { get; set; } = "";

        /// <summary>
        /// Dates print as year-month-day, and a null date yields an empty string.
        /// </summary>
        public string DepartText => Depart?.ToString("yyyy-MM-dd") ?? "";
        public string FromText => From?.ToString("yyyy-MM-dd") ?? "";
        public string ToText => To?.ToString("yyyy-MM-dd") ?? "";
        /// <summary>
        /// Invariant culture keeps a dot separator whatever the user's locale. For example, 2
        /// prints as "2" and 1.5 prints as "1.5", with at most one decimal place shown.
        /// </summary>
        public string DaysText => Days.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
        public string ExpReturnText => ExpReturn?.ToString("yyyy-MM-dd") ?? "";
        public string ActReturnText => ActReturn?.ToString("yyyy-MM-dd") ?? "";
    }
}

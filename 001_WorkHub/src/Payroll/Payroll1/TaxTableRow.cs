/*
 * Holds one record's values as settable properties with no logic; string properties start as empty
 * strings rather than null, numbers start at zero and is_active at false.
 */
namespace Work_Hub.Payroll.Payroll1
{
    /// <summary>
    /// صف في جدول الضرائب.
    /// </summary>
    public class TaxTableRow
    {
        public int Id { get; set; }
        public string code { get; set; } = "";
        public string aname { get; set; } = "";
        public string ename { get; set; } = "";
        /// <summary>
        /// Nothing in this class checks that from_amount stays at or below to_amount, or that
        /// tax_rate falls within any range.
        /// </summary>
        public decimal from_amount { get; set; }
        public decimal to_amount { get; set; }
        public decimal tax_rate { get; set; }
        public decimal fixed_amount { get; set; }
        public int tax_year { get; set; }
        public bool is_active { get; set; }
        public string active_icon { get; set; } = "";
    }
}

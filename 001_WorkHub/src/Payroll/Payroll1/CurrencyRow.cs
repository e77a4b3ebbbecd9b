/*
 * Holds one row of the currencies table for the grid: its columns, plus two text icons that
 * LoadData derives from the default and active flags.
 */
namespace Work_Hub.Payroll.Payroll1
{
    /// <summary>
    /// One row in the editable currencies grid.
    /// </summary>
    public class CurrencyRow
    {
        public int     Id              { get; set; }
        public string  currency_code   { get; set; } = "";
        public string  aname           { get; set; } = "";
        public string  ename           { get; set; } = "";
        public string  symbol          { get; set; } = "";
        /// <summary>
        /// The icon strings are set together with the flags; changing a flag alone leaves its icon
        /// unchanged.
        /// </summary>
        public string  default_icon    { get; set; } = "";
        public string  active_icon     { get; set; } = "";
        public decimal exchange_rate   { get; set; }
        public int     decimal_places  { get; set; }
        public bool    is_default      { get; set; }
        public bool    is_active       { get; set; }
    }
}

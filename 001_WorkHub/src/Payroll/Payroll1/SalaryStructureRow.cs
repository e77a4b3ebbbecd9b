/*
 * Holds one record as plain settable properties (an id, text fields, five decimals and an active
 * flag), with no logic, validation or shared state.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TextBox = System.Windows.Controls.TextBox;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using Path = System.IO.Path;

namespace Work_Hub.Payroll.Payroll1
{
    using DataTable = System.Data.DataTable;

    public class SalaryStructureRow
    {
        public int Id { get; set; }
        /// <summary>
        /// Text properties start empty rather than null.
        /// </summary>
        public string code { get; set; } = "";
        public string aname { get; set; } = "";
        public string ename { get; set; } = "";
        public string description { get; set; } = "";
        /// <summary>
        /// Nothing checks these five decimals' ranges or their sum.
        /// </summary>
        public decimal basic_pct { get; set; }
        public decimal housing_pct { get; set; }
        public decimal transport_pct { get; set; }
        public decimal food_pct { get; set; }
        public decimal other_pct { get; set; }
        public bool is_active { get; set; }
        /// <summary>
        /// Nothing keeps this string in step with is_active, so callers must set both.
        /// </summary>
        public string active_icon { get; set; } = "";
    }
}

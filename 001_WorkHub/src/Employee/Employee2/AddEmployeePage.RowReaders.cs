/*
 * Reads values from a data row into the page's controls and formats decimals with the invariant
 * culture.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using Work_Hub.Interfaces;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddEmployeePage : UserControl, IThemeable, IComponentConnector
    {
        /// <summary>
        /// The decimal separator is always "." whatever the current culture, so 1.5m gives "1.5".
        /// </summary>
        internal static string FormatInvariant(decimal d) =>
            d.ToString(System.Globalization.CultureInfo.InvariantCulture);

        private void SelectCity(DataRow row)
        {
            // A DBNull city leaves the combo box's current selection unchanged.
            if (row["city"] != DBNull.Value)
            {
                cmbCity.SelectedValue = Convert.ToInt32(row["city"]);
            }
        }

        private string ReadText(DataRow row, string c)
        {
            // A missing column or a DBNull value gives an empty string instead of throwing.
            if (!row.Table.Columns.Contains(c) || row[c] == DBNull.Value) return "";
            return (row[c]?.ToString() ?? "").Trim();
        }
    }
}

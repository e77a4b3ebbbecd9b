/*
 * A plain data holder that pairs an integer Code with a DisplayName, which starts as an empty
 * string.
 */
using System.Windows.Controls;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee1
{
    public class CountryComboItem
    {
        public int    Code        { get; set; }
        public string DisplayName { get; set; } = "";
    }
}

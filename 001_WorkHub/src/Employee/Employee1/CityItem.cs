/*
 * A DefinitionItem subclass that also carries an integer CountryCode.
 */
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee1
{
    public class CityItem : DefinitionItem
    {
        public int CountryCode { get; set; }
    }
}

/*
 * Declares an internal helper class in this namespace that has no members.
 */
namespace Work_Hub.Helpers
{
    internal class ApiHelper
    {
    }
}

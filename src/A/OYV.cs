/*
 * Joins four strings in order with +, treating null as empty.
 */
namespace A
{
    internal sealed class OYV
    {
        internal static string I(string first, string second, string third, string fourth)
        {
            return first + second + third + fourth;
        }
    }
}

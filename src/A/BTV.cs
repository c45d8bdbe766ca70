/*
 * Joins two strings with +, where a null operand counts as empty.
 */
namespace A
{
    internal sealed class BTV
    {
        internal static string I(string first, string second)
        {
            return first + second;
        }
    }
}

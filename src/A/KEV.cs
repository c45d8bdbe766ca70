/*
 * Joins a string array with string.Concat; null elements count as empty.
 */
namespace A
{
    internal sealed class KEV
    {
        internal static string I(string[] parts)
        {
            return string.Concat(parts);
        }
    }
}

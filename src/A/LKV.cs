/*
 * Casts a value to string using as, so a non-string yields null.
 */
namespace A
{
    internal sealed class LKV
    {
        internal static string I(object value)
        {
            return (string)(value as string);
        }
    }
}

/*
 * Casts a value to ERX using as, giving null on mismatch.
 */
namespace A
{
    internal sealed class AAV
    {
        internal static ERX I(object value)
        {
            return (value as ERX);
        }
    }
}

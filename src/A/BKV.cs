/*
 * Casts a value directly to ERX; unlike an as cast, a mismatch throws.
 */
namespace A
{
    internal sealed class BKV
    {
        internal static ERX I(object value)
        {
            return (ERX)value;
        }
    }
}

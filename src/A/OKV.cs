/*
 * Casts a value to UUX using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class OKV
    {
        internal static UUX I(object value)
        {
            return (UUX)(value as UUX);
        }
    }
}

/*
 * Casts a value to TUX using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class RYV
    {
        internal static TUX I(object value)
        {
            return (TUX)(value as TUX);
        }
    }
}

/*
 * Casts a value to FRX using as, giving null on mismatch.
 */
namespace A
{
    internal sealed class IAV
    {
        internal static FRX I(object value)
        {
            return (value as FRX);
        }
    }
}

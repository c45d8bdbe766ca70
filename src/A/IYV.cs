/*
 * Casts a value to HJW using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class IYV
    {
        internal static HJW I(object value)
        {
            return (HJW)(value as HJW);
        }
    }
}

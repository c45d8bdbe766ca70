/*
 * Casts a value to HUQ using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class SZV
    {
        internal static HUQ I(object value)
        {
            return (HUQ)(value as HUQ);
        }
    }
}

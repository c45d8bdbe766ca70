/*
 * Casts a value to JIP using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class FAV
    {
        internal static JIP I(object value)
        {
            return (JIP)(value as JIP);
        }
    }
}

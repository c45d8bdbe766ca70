/*
 * Casts a value to GWV using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class ETV
    {
        internal static GWV I(object value)
        {
            return (GWV)(value as GWV);
        }
    }
}

/*
 * Casts a value to SMV using as, so a mismatch yields null.
 */
using ZALRELIN.Device;

namespace A
{
    internal sealed class KGV
    {
        internal static SMV I(object value)
        {
            return (SMV)(value as SMV);
        }
    }
}

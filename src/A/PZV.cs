/*
 * Casts a value to DPB using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class PZV
    {
        internal static DPB I(object value)
        {
            return (DPB)(value as DPB);
        }
    }
}

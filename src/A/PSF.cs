/*
 * Casts an object to DKK, throwing InvalidCastException for incompatible values.
 */
namespace A
{
    internal sealed class PSF
    {
        internal static DKK I(object value)
        {
            return (DKK)value;
        }
    }
}

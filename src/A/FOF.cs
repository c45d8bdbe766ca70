/*
 * Casts an object to BKK, throwing InvalidCastException for incompatible values.
 */
namespace A
{
    internal sealed class FOF
    {
        internal static BKK I(object value)
        {
            return (BKK)value;
        }
    }
}

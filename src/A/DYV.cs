/*
 * Casts a value to XSV using as, so a mismatch yields null.
 */
namespace A
{
    internal sealed class DYV
    {
        internal static XSV I(object value)
        {
            return (XSV)(value as XSV);
        }
    }
}

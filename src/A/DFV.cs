/*
 * Returns a ZMV array's length as nuint; a null array throws.
 */
namespace A
{
    internal sealed class DFV
    {
        internal static nuint I(ZMV[] items)
        {
            return (nuint)items.Length;
        }
    }
}

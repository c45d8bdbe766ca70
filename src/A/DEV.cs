/*
 * Returns an object array's length as nuint; a null array throws.
 */
namespace A
{
    internal sealed class DEV
    {
        internal static nuint I(object[] items)
        {
            return (nuint)items.Length;
        }
    }
}

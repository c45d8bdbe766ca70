/*
 * Returns an MQV array's length as nuint; a null array throws.
 */
namespace A
{
    using ZALRELIN.Device;

    internal sealed class DHV
    {
        internal static nuint I(MQV[] items)
        {
            return (nuint)items.Length;
        }
    }
}

/*
 * Kinds of Core Foundation values, numbered from zero in declaration order.
 */
namespace ZALRELIN.Device.IOS.Interop
{
    public enum CFTypes
    {
        Boolean,
        Number,
        String,
        Data,
        Dictionary,
        Array
    }
}

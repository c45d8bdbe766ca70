/*
 * Casts a value directly to MQV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class LHV
    {
        internal static MQV I(object value)
        {
            return (MQV)value;
        }
    }
}

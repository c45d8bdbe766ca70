/*
 * Casts a value to SyncItemCompletedHandler; a mismatched type throws InvalidCastException.
 */
using ZALRELIN.Device;

namespace A
{
    internal sealed class AGV
    {
        internal static SyncItemCompletedHandler I(object value)
        {
            return (SyncItemCompletedHandler)value;
        }
    }
}

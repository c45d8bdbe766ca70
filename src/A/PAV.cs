/*
 * Casts a value directly to SyncCompletedHandler; a mismatch throws InvalidCastException.
 */
using ZALRELIN.Device;

namespace A
{
    internal sealed class PAV
    {
        internal static SyncCompletedHandler I(object value)
        {
            return (SyncCompletedHandler)value;
        }
    }
}

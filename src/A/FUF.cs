/*
 * Casts an object to EKF, throwing InvalidCastException on incompatible values.
 */
using ZALRELIN.Sync.Music;

namespace A
{
    internal sealed class FUF
    {
        internal static EKF I(object value)
        {
            return (EKF)value;
        }
    }
}

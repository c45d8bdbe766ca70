/*
 * Resets the referenced nullable DateTime to null, so it has no value.
 */
using System;

namespace A
{
    internal sealed class PPF
    {
        internal static void I(ref global::System.Nullable<global::System.DateTime> value)
        {
            value = default(global::System.Nullable<global::System.DateTime>);
        }
    }
}

/*
 * Resets a string-to-object pair to its default, with a null key and value.
 */
using System.Collections.Generic;

namespace A
{
    internal sealed class CHV
    {
        internal static void I(ref KeyValuePair<string, object> pair)
        {
            pair = new KeyValuePair<string, object>();
        }
    }
}

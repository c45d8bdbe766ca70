/*
 * Casts an object to a System.Data DataRow, throwing on a mismatch.
 */
using System.Data;

namespace A
{
    internal sealed class LQF
    {
        internal static System.Data.DataRow I(global::System.Object value)
        {
            return (System.Data.DataRow)value;
        }
    }
}

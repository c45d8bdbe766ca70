/*
 * Casts a value directly to DataRow; a mismatched type throws InvalidCastException.
 */
namespace A
{
    using System.Data;

    internal sealed class JHV
    {
        internal static DataRow I(object value)
        {
            return (DataRow)value;
        }
    }
}

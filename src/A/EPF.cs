/*
 * Casts an object to JLJ; incompatible values throw, unlike in OPF.
 */
namespace A
{
    internal sealed class EPF
    {
        internal static JLJ I(global::System.Object value)
        {
            return (JLJ)value;
        }
    }
}

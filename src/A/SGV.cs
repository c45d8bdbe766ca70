/*
 * Casts a value directly to PPV; a mismatched type throws InvalidCastException.
 */
namespace A
{
    internal sealed class SGV
    {
        internal static PPV I(object value)
        {
            return (PPV)value;
        }
    }
}

using System;

namespace A
{
     /// <summary>
     /// Unboxes or casts; a non-VMV argument throws InvalidCastException instead of returning null.
     /// </summary>
     sealed class TGV
    {
        internal static VMV I(Object I)
        {
            return (VMV)I;
        }
    }
}

using System;

namespace A
{
     sealed class VTV
    {
        internal static Object[] I(int I)
        {
            return new Object[I];
        }
    }
}

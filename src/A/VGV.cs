using System;

namespace A
{
     internal sealed class VGV
    {
        /// <summary>
        /// Returns the element count, not the byte size, of the long array.
        /// </summary>
        internal static UIntPtr I(long[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

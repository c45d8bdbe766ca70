using System;

namespace A
{
     sealed class WYV
    {
        /// <summary>
        /// Returns the element count of the RMV array as UIntPtr.
        /// </summary>
        internal static UIntPtr I(RMV[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

using System;

namespace A
{
     sealed class YGV
    {
        /// <summary>
        /// Returns the NVV array length widened to UIntPtr.
        /// </summary>
        internal static UIntPtr I(NVV[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

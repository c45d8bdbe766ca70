using System;

namespace A
{
     sealed class ZZV
    {
        /// <summary>
        /// Returns the XBV array length widened to UIntPtr.
        /// </summary>
        internal static UIntPtr I(YBV.XBV[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

using System;

namespace A
{
     sealed class XEV
    {
        /// <summary>
        /// Returns the PIV array length widened to UIntPtr.
        /// </summary>
        internal static UIntPtr I(PIV[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

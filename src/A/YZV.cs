using System;

namespace A
{
     sealed class YZV
    {
        /// <summary>
        /// Returns the VBV array length as UIntPtr; a null array throws.
        /// </summary>
        internal static UIntPtr I(YBV.VBV[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

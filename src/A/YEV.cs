using System;

namespace A
{
     sealed class YEV
    {
        /// <summary>
        /// Returns the CIV array length as UIntPtr; a null array throws.
        /// </summary>
        internal static UIntPtr I(CIV[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

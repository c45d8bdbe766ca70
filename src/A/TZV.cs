using System;

namespace A
{
     internal sealed class TZV
    {
        /// <summary>
        /// Returns the PBV array length widened to UIntPtr; a null array throws.
        /// </summary>
        internal static UIntPtr I(YBV.PBV[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

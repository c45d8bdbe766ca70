using System;

namespace A
{
    sealed class VZV
    {
        /// <summary>
        /// Returns the EQS array length widened to UIntPtr; a null array throws.
        /// </summary>
        internal static UIntPtr I(EQS[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

using System;

namespace A
{
     sealed class THV
    {
        /// <summary>
        /// Returns the array length as UIntPtr; a null array throws NullReferenceException.
        /// </summary>
        internal static UIntPtr I(ZMP[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

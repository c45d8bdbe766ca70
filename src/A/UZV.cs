using System;

namespace A
{
     sealed class UZV
    {
        /// <summary>
        /// Returns the uint array length as UIntPtr; a null array throws NullReferenceException.
        /// </summary>
        internal static UIntPtr I(uint[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

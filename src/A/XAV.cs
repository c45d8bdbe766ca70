using System;

namespace A
{
     sealed class XAV
    {
        /// <summary>
        /// Returns the string array length as UIntPtr; a null array throws.
        /// </summary>
        internal static UIntPtr I(String[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}

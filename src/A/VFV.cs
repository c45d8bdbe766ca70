using System;

namespace A
{
     sealed class VFV
    {
        /// <summary>
        /// Returns the Metrics array length as UIntPtr; a null array throws NullReferenceException.
        /// </summary>
        internal static UIntPtr I(global::ZALRELIN.Device.IOS.Protocols.ATCCommands.Metrics[] I)
        {
            return (UIntPtr)(uint)I.Length;
        }
    }
}
